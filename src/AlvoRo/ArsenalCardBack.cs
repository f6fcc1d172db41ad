/*
 * Shows the back face of a weapon card: current stats, next-level stats, and a two-tap upgrade.
 * ArsenalCard.infoClicked instantiates it and calls Init at once; Start then plays the appear
 * animation after the front has collapsed. The first press on the upgrade button only shows the
 * price. The second press, with enough credits, raises the stored level, consumes cards, spends
 * credits, notifies the front through upgraded and saves; with too few credits it opens the shop
 * instead. A tap elsewhere on the back runs closeAction, animates out and destroys the object.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace AlvoRo
{
    public class ArsenalCardBack : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IDragHandler, IBeginDragHandler, IEndDragHandler {
     
		[SerializeField]
		private Image cover;
		[SerializeField]
		private Image bg;
		[SerializeField]
		private Text caption;
		[SerializeField]
		private SpriteHolder cardCoverSpriteHolder;
		[SerializeField]
		private SpriteHolder mercenariesHolder;
		[SerializeField]
		private UpgradeButton upgradeButton;
		[SerializeField]
		private Image mercenarieImage;

		/// <summary>
		/// The seven rows in child order: level, damage, targets, rounds, burst, accuracy, crit.
		/// Init needs at least seven TitleDoubleValue children.
		/// </summary>
		private TitleDoubleValue[] lines;
		/// <summary>
		/// Opacity the dimming background fades to when shown.
		/// </summary>
		private float bgAlpha = 0.75f;
		private Weapon weapon;
		private Mercenarie currentMercenarie;
		private string colorIndex;
		private Weapon weaponNextLevel;
		public int index;
		private RectTransform rectT;
        public System.Action closeAction;
        public System.Action<Weapon> upgraded;
		/// <summary>
		/// False: the button shows the localized upgrade label. True: it shows the price and the
		/// next press pays.
		/// </summary>
		private bool upgradeMode = false;

        private void Start()
        {
			// Delayed by rotationTime so it starts as the front face finishes collapsing.
			animate(true,ArsenalCard.rotationTime);
			upgradeButton.enableIcon(false);

        }
		/// <summary>
		/// On instantiation this runs before Init, while weapon is still null, so updateButton
		/// returns early.
		/// </summary>
		private void OnEnable(){
			updateButton ();
		}

		private void updateButton(){


			if (weapon == null) {
				
				return;
			}
			// In upgrade mode the button turns red when credits fall short of the price, and uses
			// the pay sprite otherwise.
			if (upgradeMode) {
				if (Singleton<Credits>.Instance.Value < weapon.UpgradePrice) {  

					upgradeButton.setSprite (cardCoverSpriteHolder.GetSprite ("red_wide_button"));
					return;
				} else {

					upgradeButton.setSprite (cardCoverSpriteHolder.GetSprite ("information_pay_button"));
				}
			} else {
				upgradeButton.setSprite (cardCoverSpriteHolder.GetSprite ("upgrade_information_button"));
			}
		}

		public void Init(Weapon weapon,Mercenarie currentMercenarie, string colorIndex){

            this.weapon = weapon;
			this.currentMercenarie = currentMercenarie;
			this.colorIndex = colorIndex;

			caption.text = Singleton<LocalizationManager>.Instance.Get("item."+weapon.Type.ToString().ToLower());

			cover.sprite =  cardCoverSpriteHolder.GetSprite("card_"+colorIndex+"_information");
			upgradeButton.setText( Singleton<LocalizationManager>.Instance.Get("ui.card.upgrade"));
			updateButton ();

			int inventory = Singleton<GlobalInventory>.Instance.getCountByWeaponType(weapon.Type);

			if(rectT==null){

				rectT = GetComponent<RectTransform>();
			}

			string divider = ":";
			lines = transform.GetComponentsInChildren<TitleDoubleValue>();
			lines[0].setTitle = Singleton<LocalizationManager>.Instance.Get("ui.card.level") + divider;
	        lines[1].setTitle = Singleton<LocalizationManager>.Instance.Get("ui.card.damage")+ divider;
			lines[2].setTitle = Singleton<LocalizationManager>.Instance.Get("ui.card.targets") + divider;
			lines[3].setTitle = Singleton<LocalizationManager>.Instance.Get("ui.card.rounds") + divider;
			lines[4].setTitle = Singleton<LocalizationManager>.Instance.Get("ui.card.burst") + divider;
			lines[5].setTitle = Singleton<LocalizationManager>.Instance.Get("ui.card.accur") + divider;
			lines[6].setTitle = Singleton<LocalizationManager>.Instance.Get("ui.card.crit") + divider;

		
			lines[0].setCurrent = this.weapon.Level.ToString();
			lines[1].setCurrent = this.weapon.Damage.ToString ();
			lines[2].setCurrent = ((int)this.weapon.Cover).ToString();
			lines[3].setCurrent = this.weapon.AmmoCapacity.ToString();
			lines[4].setCurrent = this.weapon.BulletsPerShot.ToString();
			// Accuracy is shown as the complement of the miss chance, e.g. MissChance 15 gives
			// "85%".
			lines[5].setCurrent = (100 - this.weapon.MissChance).ToString() + "%";
			lines[6].setCurrent = this.weapon.CritChance.ToString() + "%";

			// An upgrade is offered only below level 15 and with at least UpgradeCardsQuantity
			// cards. Otherwise the next column is cleared, and the damage row instead shows the
			// mercenary bonus ("+0" for a non-favourite weapon) beside the mercenary portrait.
			bool needToUpgrade = weapon.Level<15 && !(inventory<weapon.UpgradeCardsQuantity );
			mercenarieImage.gameObject.SetActive(!needToUpgrade);
		
			if (needToUpgrade) {
				// Kept in a field because UpgradeButtonPressed applies this level.
				weaponNextLevel = Singleton<ConfigLoaderNew>.Instance.GetWeaponByTypeAndLevel(weapon.Type, weapon.Level + 1);

				lines[0].setNext = weaponNextLevel.Level.ToString();
				lines[1].setNext = weaponNextLevel.Damage.ToString();
				lines[2].setNext = ((int)weaponNextLevel.Cover).ToString();
				lines[3].setNext = weaponNextLevel.AmmoCapacity.ToString();
				lines[4].setNext = weaponNextLevel.BulletsPerShot.ToString();
				lines[5].setNext = (100 - weaponNextLevel.MissChance).ToString() + "%";
				lines[6].setNext = weaponNextLevel.CritChance.ToString() + "%";
			} else {
				foreach (TitleDoubleValue value in  lines) {
					
					value.setNext = "";
				}
				int bonusDamage = 0;
				if (Mercenarie.IsFavoriteWeapon (weapon.Type, currentMercenarie.Type)) {
					bonusDamage += currentMercenarie.BonusDamage;
					Debug.Log (currentMercenarie.Level + " currentMercenarie.BonusDamage" + currentMercenarie.BonusDamage);
				}
				lines [1].setNext = "+" + bonusDamage.ToString ();
				mercenarieImage.sprite = mercenariesHolder.GetSprite ("unit_" + currentMercenarie.Type.ToString ().ToLower () + currentMercenarie.spriteIndex);
			}
			// This overrides the sprite chosen by updateButton above, and disables the button when
			// no upgrade is available.
			upgradeButton.setSprite(cardCoverSpriteHolder.GetSprite(needToUpgrade ? "upgrade_button" : "inactive_button"));
			upgradeButton.GetComponent<Button>().interactable = needToUpgrade;

			for (int i = 0; i < lines.Length; i++) {
			
				lines [i].index = i;
			}
        }

		/// <summary>
		/// Appearing resets the background to transparent and starts the cover at zero width and
		/// stretched height, then grows it to extendedSize on both axes. Disappearing starts the
		/// background at bgAlpha, fades it out, shrinks the width to 0 and returns the height to 1.
		/// Adding the alpha difference sets alpha exactly.
		/// </summary>
		private void animate(bool toAppear, float delay = 0){

			RectTransform rt = cover.GetComponent<RectTransform>();
			bg.color += new Color (0, 0, 0, toAppear? -bg.color.a:bgAlpha - bg.color.a );

			if (toAppear) {
			
				rt.localScale = new Vector3 (0, ArsenalCard.extendedSize, 1);
			}

			bg.DOFade(toAppear? bgAlpha:0, ArsenalCard.rotationTime).SetDelay(delay).SetTarget(gameObject);
			rt.DOScaleX(toAppear? ArsenalCard.extendedSize : 0,ArsenalCard.rotationTime).SetDelay(delay).SetTarget(gameObject);
			rt.DOScaleY(toAppear? ArsenalCard.extendedSize : 1,ArsenalCard.rotationTime).SetDelay(delay).SetTarget(gameObject);
		}

		public void OnPointerDown(PointerEventData data){
			
		}
		public void OnPointerUp(PointerEventData data){
		}
		public void OnDrag(PointerEventData data){
		}
		public void OnEndDrag(PointerEventData data){
		}
		public void OnBeginDrag(PointerEventData data){
		}
		/// <summary>
		/// closeAction goes first so the front's delayed restore is scheduled. The kill then stops
		/// this back's running tweens before close starts new ones.
		/// </summary>
		public void OnPointerClick(PointerEventData data){
			if (closeAction != null) {
				closeAction();
			}

			DOTween.Kill (gameObject);

			close ();
		}
			
		public float x{
			get{
				if(rectT==null){
					return 0;
				}
				return  rectT.anchoredPosition.x;
			}
		}

		public void UpgradeButtonPressed(){
		
			if (!upgradeMode) {
			
				upgradeMode = true;
				upgradeButton.setText(weapon.UpgradePrice.ToString());
				upgradeButton.setSprite(cardCoverSpriteHolder.GetSprite("information_pay_button"));
				upgradeButton.enableIcon(true);
				updateButton();

				return;
			}

			if (Singleton<Credits>.Instance.Value >= weapon.UpgradePrice) {
				upgradeMode = false;
				upgradeButton.setSprite(cardCoverSpriteHolder.GetSprite("upgrade_information_button"));
				upgradeButton.setText( Singleton<LocalizationManager>.Instance.Get("ui.card.upgrade"));	
				upgradeButton.enableIcon(false);
				// Init is delayed, so the weapon field still holds the current level for the price
				// and card count used below.
				DOVirtual.DelayedCall(0.1F,()=>{
					Init(weaponNextLevel, currentMercenarie, colorIndex);
				});
				addGoldCardEffect();
				addGoldCardEffect(0.3F);
				Singleton<GlobalInventory>.Instance.setLevelForWeaponType(weaponNextLevel.Type,weaponNextLevel.Level);
				// Removes one card fewer than the requirement; with UpgradeCardsQuantity 10, nine
				// are removed.
				Singleton<GlobalInventory>.Instance.RemoveWeapon(weapon.Type,weapon.UpgradeCardsQuantity-1);
				Singleton<Credits>.Instance.SpendCredits(weapon.UpgradePrice, "UpgradeWeapon");

				if (upgraded != null) {
					upgraded(weaponNextLevel);
				}
				SingletonMonoBehaviour<SoundManager>.Instance.Upgrade();
				Singleton<CloudSaver>.Instance.Save();
			} else {
				upgradeButton.setSprite(cardCoverSpriteHolder.GetSprite("red_wide_button"));
				// When the shop closes, the arsenal button is made visible again.
				ShopMenu menu = ShopMenu.CreateFrom("WeaponCardUpgrade");

				menu.OnClose = ()=>{
					SharedPanel.Instance.setVisibleForArsenalButton(true);
				};
			}
		}

		/// <summary>
		/// Builds a gold card image as the cover's first child, sized to the cover and starting
		/// transparent. It fades in over 0.15 s, fades out over the next 0.15 s, then destroys
		/// itself; two calls 0.3 s apart give a double flash.
		/// </summary>
		private void addGoldCardEffect(float delay=0){

			DOVirtual.DelayedCall(delay,()=>{
				Image effectImage = new GameObject().AddComponent<Image>();
				effectImage.sprite = cardCoverSpriteHolder.GetSprite("card_" + 4 + "_information");
				RectTransform rt2 = effectImage.GetComponent<RectTransform>();
				rt2.SetParent(cover.transform);
				rt2.SetAsFirstSibling();
				rt2.localPosition = Vector3.zero;
				rt2.localScale = Vector3.one;
				rt2.sizeDelta = cover.GetComponent<RectTransform>().sizeDelta;
				effectImage.color -= new Color(0,0,0,1);
				effectImage.DOFade(1,0.15F).SetEase(Ease.OutCirc).SetTarget(gameObject);
				effectImage.DOFade(0,0.15F).SetDelay(0.15F).SetEase(Ease.InCirc).OnComplete(()=>{

					GameObject.Destroy(effectImage.gameObject);
				}).SetTarget(gameObject);
			});
		}

		/// <summary>
		/// The destroy delay equals the animation length used by animate.
		/// </summary>
		private void close(){
			animate(false);

			DOVirtual.DelayedCall(ArsenalCard.rotationTime, ()=>{
				DOTween.Kill(gameObject);
				GameObject.Destroy(gameObject);
			});
		}

		/// <summary>
		/// Stops tweens targeting this object so none run on it after destruction.
		/// </summary>
		private void OnDestroy(){
			
			DOTween.Kill(gameObject);
		}
	}
}
