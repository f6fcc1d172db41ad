/*
 * Shows a mercenary's current weapon (or its reload ammo) and the ammo count on a button, and
 * opens the arsenal menu for that mercenary when pressed. Init fills the icons and count from the
 * global inventory, records the instance in a static list and subscribes to the menu manager's
 * MenuClosed event. UpdateInfo and OnMenuClosed both rerun Init to refresh the display, the latter
 * whenever an ArsenalMenu closes. OnAmmoCntChanged animates the shown count through SetText. Start
 * and OnDestroy attach and detach the click handler, and OnDestroy also drops the subscription and
 * tweens.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
	public class ArsenalButton : MonoBehaviour
	{
		[SerializeField] Button  button = null;
        [SerializeField] Image   weaponIcon  = null;
        [SerializeField] SpriteHolder weaponSpHolder = null;
        [SerializeField] SpriteHolder ammoTypeSpriteHolder = null;
		[SerializeField] SpriteHolder reloadAmmoTypeSpriteHolder = null;
		[SerializeField] Text    ammoCount   = null;
        [SerializeField] Image   ammoTypeIcon = null;

        int displayValue = 0;
        Tweener tween = null;
        /// <summary>
        /// Replaced on each Init by the Mercenaries entry matching the given merc's Type; a null
        /// merc keeps the previous value.
        /// </summary>
        private Mercenarie currentMercenarie;
		private IMenuManager menuManager;

        public bool IsInitilized { get; private set; }
        /// <summary>
        /// Static list shared by every instance, created by the first Init; the Contains check adds
        /// each instance only once however often Init runs.
        /// </summary>
        public static List<ArsenalButton> buttons;

        /// <summary>
        /// Looked up through SharedPanel on every access rather than stored.
        /// </summary>
        public static ArsenalButton Instance
        {
            get { return SharedPanel.Instance.GetArsenalButton(); }
        }

        public void Init(Weapon currentWeapon, Mercenarie currentMerc, IMenuManager manager, bool ammoMode = false)
        {
            if(currentMerc != null)
                currentMercenarie = Singleton<Mercenaries>.Instance.getCurrentMercenarieByType(currentMerc.Type);
            menuManager = manager;
            // Endless-ammo weapons show "999", but displayValue on the next line still takes the
            // real inventory count, so a later OnAmmoCntChanged animates from that count.
            ammoCount.text = currentWeapon.EndlessAmmo ? "999" : Singleton<GlobalInventory>.Instance.GetAmmo(currentWeapon.AmmoType).ToString();
            displayValue = Singleton<GlobalInventory>.Instance.GetAmmo(currentWeapon.AmmoType);
            ammoTypeIcon.sprite = ammoTypeSpriteHolder.GetSprite(ArsenalCard.ammoIconPathForWeapon(currentWeapon, ammoMode));
            
            if (!ammoMode)
            {
                // The sprite key is the lower-case weapon type name, e.g. a Type that prints as
                // Rifle looks up "rifle".
                weaponIcon.sprite = weaponSpHolder.GetSprite(currentWeapon.Type.ToString().ToLower());
            }
            else
            {
                if (reloadAmmoTypeSpriteHolder == null)
                {
                    // Loaded from the Resources prefab on first use and kept in the field for
                    // later Inits.
                    reloadAmmoTypeSpriteHolder = ((GameObject)Resources.Load("Prefabs/ReloadAmmo")).GetComponent<SpriteHolder>();
                }
                weaponIcon.sprite = reloadAmmoTypeSpriteHolder.GetSprite("reloadammo_" + currentWeapon.AmmoType.ToString().ToLower());
            }
            // Resizes the image to the pixel size of whichever sprite was chosen above.
            weaponIcon.SetNativeSize();
			IsInitilized = true;
            if (buttons == null)
            {
                buttons = new List<ArsenalButton>();
            }
            if (!buttons.Contains(this))
            {
                buttons.Add(this);
            }
            if (this.menuManager != null)
            {
                // Removing before adding keeps a single subscription when Init runs repeatedly, as
                // it does from UpdateInfo and OnMenuClosed.
                this.menuManager.MenuClosed -= this.OnMenuClosed;
                this.menuManager.MenuClosed += this.OnMenuClosed;
            }
        }

        public bool touchable
        {
            set { button.interactable = button.enabled = value; }
        }

        public void OnAmmoCntChanged(int newValue, int delta)
        {
            if (tween != null)
                tween.Kill();

            // A change of 0 or 1 is written at once; e.g. 10 to 11 sets the text directly, while
            // 10 to 20 counts up over one second with OutCubic easing. The previous tween is
            // killed first, so the new one starts from whatever value is currently shown.
            if (Mathf.Abs(newValue - displayValue) <= 1)
                SetText(newValue);
            else
                tween = DOTween.To(() => displayValue, (v) => SetText(v), newValue, 1f).SetTarget(gameObject).SetEase(Ease.OutCubic).OnKill(() => tween = null);
        }

        void SetText(int newValue)
        {
            displayValue = newValue;
            ammoCount.text = newValue.ToString();
        }

        /// <summary>
        /// Does nothing before the first Init. Without a weapon it asks the inventory for the
        /// current mercenary's weapon. Init runs without ammoMode, so the icon returns to weapon
        /// mode.
        /// </summary>
        public void UpdateInfo(Weapon weapon = null)
        {
            if (!IsInitilized)
                return;

            if (weapon != null)
            {
                Init(weapon, currentMercenarie, this.menuManager);
            }
            else
            {
                Init(Singleton<GlobalInventory>.Instance.GetActualWeaponNew(currentMercenarie), currentMercenarie, this.menuManager);
            }
        }

        private void Start()
		{
			button.onClick.AddListener(OnButtonClicked);
		}

		void OnDestroy()
		{
			button.onClick.RemoveListener(OnButtonClicked);
			if (this.menuManager != null)
			{
				this.menuManager.MenuClosed -= this.OnMenuClosed;
			}
			if (tween != null)
				tween.Kill();

			// Also stops the count tween, which targets this gameObject.
			DOTween.Kill(gameObject);
		}

		void OnButtonClicked()
		{
            Debug.Log("clicked " + this.menuManager);
			// Falls back to a MenuManager found in the scene when Init received none; it is kept
			// for later clicks, but only Init attaches OnMenuClosed.
			if (this.menuManager == null)
			{
				this.menuManager = FindObjectOfType<MenuManager>();
			}
			if (this.menuManager != null)
			{
                if (currentMercenarie == null)
                    return;

				// With weapons the arsenal menu opens for this mercenary unless it is already
				// open; without any, only the empty-attack sound plays.
				if (Singleton<GlobalInventory>.Instance.HaveWeapons(currentMercenarie.Type))
				{
                    if (this.menuManager.IsOpenedMenu<ArsenalMenu>())
						return;

                    var menu = this.menuManager.OpenMenu<ArsenalMenu>();
                    ((ArsenalMenu)menu).SetMerc(currentMercenarie);
                }
                else
                {
                    SingletonMonoBehaviour<SoundManager>.Instance.EmptyAttack();
                }
			}
		}
		
		private void OnMenuClosed(CommonMenu menu)
		{
			if (this.menuManager != null)
			{
                // Only an ArsenalMenu closing triggers a refresh, reloading whatever weapon the
                // inventory now reports for the mercenary.
                if (menu is ArsenalMenu)
                {                    
                    this.Init(Singleton<GlobalInventory>.Instance.GetActualWeaponNew(currentMercenarie), currentMercenarie, this.menuManager);                    
                }
			}
		}
	}
}
