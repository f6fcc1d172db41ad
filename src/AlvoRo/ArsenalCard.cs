/*
 * Builds and drives the front face of a weapon card in the arsenal UI. Init fills the picture,
 * caption, ammo and damage bars, colour-themed sprites, the upgrade-card progress and the level
 * badge from the weapon and from the inventory and mercenary singletons. A tap either runs
 * clickAction or, when the border shine is fully opaque, flips the card through infoClicked.
 * infoClicked spawns an ArsenalCardBack, collapses this face and gives the back callbacks to
 * restore the face on close and to re-run Init after an upgrade. Tweens are targeted at the card's
 * GameObject so DOTween.Kill(gameObject) stops them.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.EventSystems;


namespace AlvoRo
{
    public class ArsenalCard : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler{
        public Weapon weapon;
        [SerializeField]
        private Image cover;
        [SerializeField]
        private Image extraCover;
        [SerializeField]
        private Image mainImage;
        [SerializeField]
        private Text caption;
        [SerializeField]
        private NymericBar damageBar;
        [SerializeField]
        private NymericBar ammoBar;
        [SerializeField]
        private SpriteHolder cardCoverSpriteHolder;
        [SerializeField]
        private SpriteHolder itemSpriteHolder;
        [SerializeField]
        private Image borderShine;
        [SerializeField]
        private RectTransform levelBar;
        [SerializeField]
        private ProgressBar progressBar;
        [SerializeField]
        private Image infoButtonImage;
		private string colorIndex="";
		private Mercenarie currentMercenarie;
		public int index;
		public static float rotationTime = 0.15f;
		public static float extendedSize = 1.2f;
		private RectTransform rectT;
		public System.Action clickAction;
		private ArsenalMenu arsenalMenu;

		[SerializeField]
		private UnityEngine.Object arsenalCardBackPrefab;

        public void Init(Weapon weapon, bool isRare, Mercenarie currentMercenarie = null, ArsenalMenu menu = null)
        {
            this.weapon = weapon;

			if (currentMercenarie!= null) {
				
				// The stored mercenary is the instance looked up by the argument's type, so it can
				// differ from the argument; the bonus check below still tests the argument for
				// null and type.
				this.currentMercenarie = Singleton<Mercenaries>.Instance.getCurrentMercenarieByType (currentMercenarie.Type);
			}

			this.arsenalMenu = menu;

            mainImage.sprite = itemSpriteHolder.GetSprite(weapon.Type.ToString().ToLower());
            mainImage.SetNativeSize();

            caption.text = Singleton<LocalizationManager>.Instance.Get("item."+weapon.Type.ToString().ToLower());
            int currentAmmo = Singleton<GlobalInventory>.Instance.GetAmmo(weapon.AmmoType);
            // Two overloads are used: the first sets the icon, the second the text and colour;
            // endless-ammo weapons show "999".
            ammoBar.Init(ammoIconPathForWeapon(weapon));
            ammoBar.Init(weapon.EndlessAmmo ? "999" : currentAmmo.ToString(),Color.white);
            
            damageBar.Init(targetIconPathForWeapon(weapon));
			if (currentMercenarie!= null && Mercenarie.IsFavoriteWeapon(weapon.Type, currentMercenarie.Type)&& this.currentMercenarie.BonusDamage != 0) {

				// A favourite weapon with a nonzero bonus shows, for example, damage 40 and bonus
				// 5 as "40+5" in green-yellow.
				damageBar.Init(weapon.Damage + "+" + this.currentMercenarie.BonusDamage, new Color(0.72f, 0.97f, 0.09f));
			} else {
				damageBar.Init(weapon.Damage.ToString(), Color.white);
			}

			colorIndex = GetColorIndexByWeaponType(weapon.Type);
            cover.sprite =  cardCoverSpriteHolder.GetSprite("card_" + colorIndex);
            
			levelBar.GetComponentInChildren<Image>(true).sprite = cardCoverSpriteHolder.GetSprite("card_" + colorIndex + "_level_bgr");
			infoButtonImage.sprite = cardCoverSpriteHolder.GetSprite("card_" + colorIndex + "_button_i");
            int inventory = Singleton<GlobalInventory>.Instance.getCountByWeaponType(weapon.Type);

			// Shows cards owned against cards needed; tapping the bar flips the card just like the
			// info button.
			progressBar.Init(inventory, weapon.UpgradeCardsQuantity,"",1, true);
			progressBar.clickAction = infoClicked;
			// With enough cards, this replaces the info sprite set a few lines above with the
			// upgrade icon.
			if(inventory>= weapon.UpgradeCardsQuantity){

				infoButtonImage.sprite = cardCoverSpriteHolder.GetSprite("upgrade_button_i");
			}
            // The badge text is only set when the badge is shown, i.e. from level 2 up.
            if (weapon.Level > 1)
                levelBar.GetComponentInChildren<Text>(true).text = weapon.Level.ToString();            
            levelBar.gameObject.SetActive(weapon.Level > 1);

			// Cached for the x property, which returns 0 until Init has run once.
			if(rectT==null){

				rectT = GetComponent<RectTransform>();
			}
        }

		/// <summary>
		/// Uses the last character of the enum name, except that "3" becomes "2". A name ending in
		/// "1" gives "1", and one ending in "3" gives "2".
		/// </summary>
		public static string GetColorIndexByWeaponType(Weapon.WpType type){
			string colorIndex =  type.ToString().Substring(type.ToString().Length - 1);
			if (colorIndex == "3") {
				colorIndex = "2";
			}
			return colorIndex;
		}

        /// <summary>
        /// Disabling also hides the info button, not only its raycasts.
        /// </summary>
        public bool touchable
        {
            set
            {
                cover.raycastTarget = value;
                infoButtonImage.raycastTarget = value;
                progressBar.touchable = value;
                mainImage.raycastTarget = value;            
                infoButtonImage.gameObject.SetActive(value);
            }
        }

        public void SetAmmo(string ammoText)
        {
            ammoBar.Init(ammoText,Color.white);
        }

        public bool compact
        {
            set
            {
                progressBar.gameObject.SetActive(!value);
            }
        }

        public bool extra
        {
            set
            {
                extraCover.gameObject.SetActive(value);
            }
        }


        private void Start()
        {
            borderShine.gameObject.SetActive(false);
        }

        /// <summary>
        /// With BulletsPerShot 3 this gives "icon_ammo_&lt;type&gt;_3"; ammoMode always returns the
        /// plain icon.
        /// </summary>
        public static string ammoIconPathForWeapon(Weapon weapon, bool ammoMode = false)
        {
          
            string path = "icon_ammo_" + weapon.AmmoType.ToString().ToLower();
            if (weapon.BulletsPerShot > 1 && !ammoMode)
                path += "_" + weapon.BulletsPerShot.ToString();
                
            return path;
        }

        public static string targetIconPathForWeapon(Weapon weapon)
        {
            string path = "icon_target";
            // Only multi-target covers get a numbered icon, for example "icon_target_<n>".
            // Single-target weapons share the plain one.
            if (weapon.Cover > Weapon.CoverType.Single)
                path += "_" + ((int)weapon.Cover).ToString();

            return path;
        }

        public void OnPointerDown(PointerEventData data){
			
		}
		public void OnPointerUp(PointerEventData data){
		}
		public void OnPointerClick(PointerEventData data){
			// Only a fully opaque shine flips the card; while it is still fading, the tap goes to
			// clickAction.
			if(borderShine.gameObject.activeSelf && borderShine.color.a==1){

				infoClicked();

				return;
			}
			if (clickAction != null)
				clickAction();

			// Runs after clickAction and stops every tween targeting this card.
			DOTween.Kill (gameObject);
		}
		public float x{
			get{
				if(rectT==null){
					return 0;
				}
				return  rectT.anchoredPosition.x;
			}
		}

		/// <summary>
		/// Returns early only when asked to hide an already hidden shine. When animated, the object
		/// stays active even while hiding, so the fade can play. Shown means scale 1 and alpha 1;
		/// hidden means scale 1.1 and alpha 0. If the scale is already at the target, it first
		/// jumps to the other end so the tween still moves.
		/// </summary>
		public void enableShine(bool toEnable, bool animated = true){

			if (borderShine.gameObject.activeSelf == toEnable && toEnable == false) {

				return;
			}
			borderShine.gameObject.SetActive(toEnable || animated);
			RectTransform rt = borderShine.GetComponent<RectTransform>();
			float alpha = toEnable ? 1 : 0;
			float size = toEnable ? 1 : 1.1f;

			if (animated) {

				if (rt.localScale.x == size) {
					rt.localScale = Vector3.one * (toEnable ? 1.1f : 1f);
				}
				rt.DOScale (Vector3.one*size, 0.35f).SetTarget (gameObject);
				borderShine.DOFade (alpha, 0.25f).SetTarget (gameObject);
			} else {
				rt.localScale = Vector3.one * size;
				// Adding the difference sets alpha exactly to the target value.
				borderShine.color += new Color (0, 0, 0, alpha - borderShine.color.a);
			}
		}

		public void infoClicked(){

			if (arsenalMenu != null) {

				arsenalMenu.centerCard (this, 0.25f);
			}
				// Flip: the back is placed first, then this face squashes to zero width while
				// stretching vertically. On completion the height resets to 1 and the width stays
				// 0, leaving this face hidden.
				ArsenalCardBack back = createArcenalCardBack();
				back.Init(weapon, currentMercenarie, colorIndex);
				transform.DOScaleX(0, ArsenalCard.rotationTime).SetTarget(gameObject);
			transform.DOScaleY(ArsenalCard.extendedSize,ArsenalCard.rotationTime).OnComplete(()=>{
				transform.localScale = new Vector3(0,1,1);

			}).SetTarget(gameObject);

				// The delay of one rotationTime lets the back finish collapsing before this face
				// grows back to full size.
				back.closeAction = ()=>{
					transform.DOScale(Vector3.one,rotationTime).SetDelay(ArsenalCard.rotationTime).SetTarget(gameObject);
				};

			// Redraws this face with the upgraded weapon, keeping the same mercenary and menu.
			back.upgraded = (Weapon weapon)=>{
				Debug.Log("returned upgraded weapon "+weapon.Level);
				Init(weapon,false, currentMercenarie, arsenalMenu);
			};
				SingletonMonoBehaviour<SoundManager>.Instance.CardTouched();
		}

		/// <summary>
		/// Loads the prefab from Resources only if no prefab was assigned. The back is parented two
		/// levels up, at that parent's origin with unit scale.
		/// </summary>
		private ArsenalCardBack createArcenalCardBack(){
			
			if (arsenalCardBackPrefab == null) {

				arsenalCardBackPrefab = Resources.Load("Prefabs/ArsenalCardBack");
			}
			GameObject backGo = GameObject.Instantiate (arsenalCardBackPrefab as GameObject);
			backGo.transform.SetParent (transform.parent.parent);
			backGo.transform.localScale = Vector3.one;
			backGo.transform.localPosition = Vector3.zero;

			return backGo.GetComponent<ArsenalCardBack> ();
		}

		private void OnDestroy(){
			
			DOTween.Kill(gameObject);
		}
	}
}
