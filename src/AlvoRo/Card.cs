/*
 * Shows one reward or info card (item, credits, monster, weapon, DNA, location or mercenary) and
 * handles the player's click on it. An Init method fills the caption, main image, bars and cover
 * and sets CardType and CardRarity. Weapon and mercenary cards instead place a child prefab over
 * the card and hide the cover. A click plays a sound for the card type; collectable cards then run
 * a coroutine that adds their value to the game stores and spawns flying icons before sliding
 * away, and other cards slide away at once. reset clears click state and child prefabs so the same
 * object can take another Init, and comparison orders cards for display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AlvoRo;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
public class Card : MonoBehaviour
{   public enum CdType : byte {Item, Credits, Monster, Weapon, Dna, Location, Mercenarie}; 

	/// <summary>
	/// Its sprite is chosen by UpdateCover from the rarity. It is hidden for weapon and mercenary
	/// cards and shown again by reset.
	/// </summary>
	[SerializeField] Image cover;
	[SerializeField] Image mainImage;
	[SerializeField] Text caption;
	[SerializeField] Text desc;
	/// <summary>
	/// Filled in ability order by Init(Monster), one image per ability.
	/// </summary>
	[SerializeField] Image[] shields;
	/// <summary>
	/// bars[0] carries the main number (ammo, credits, DNA, damage or health), and its icon
	/// position is where flying objects start; bars[1] is used only for monster damage.
	/// </summary>
	[SerializeField] NymericBar[] bars;
	[SerializeField] Button button;
	[SerializeField] SpriteHolder cardCoverSpriteHolder;
	[SerializeField] SpriteHolder monsterSpriteHolder;
	[SerializeField] SpriteHolder itemSpriteHolder;
	[SerializeField] SpriteHolder locationSpriteHolder;
	[SerializeField] SpriteHolder abilitySpriteHolder;
	[SerializeField] SpriteHolder mercSpriteHolder;
	/// <summary>
	/// When set, OnEnable and OnDisable skip the button listener, so the card never reacts to
	/// clicks.
	/// </summary>
	[SerializeField] bool isMiniMode;

	private Monster.MnType monsterType;
	private Weapon.WpType weaponType;
	/// <summary>
	/// Marks a card whose click collects its value. Credits and DNA inits set it unconditionally,
	/// item and weapon inits only with flying, and the first click clears it.
	/// </summary>
	private bool isFlying = false;
    /// <summary>
    /// Amount collected on click: the credits or DNA value, the item table's ammo value, or the
    /// weapon's ammo capacity.
    /// </summary>
    private int count = 0;
    private IngameItem.AmmoType ammoType;
    private Weapon weapon = null;
    private Mercenarie merc = null;
    public bool needToRefreshArsenalButton = false;
    /// <summary>
    /// Loaded from Resources on first use and kept for later inits of this card.
    /// </summary>
    private UnityEngine.Object arsenalCardPrefab = null;
    private UnityEngine.Object mercenarieCardPrefab = null;
    private GameObject arsenalCardGameobject = null;
    private GameObject mercenarieCardGameobject = null;
    private IngameItem.ItKind itemKind;
    /// <summary>
    /// Guards against a second click while the collect coroutine runs.
    /// </summary>
    private bool clickedOnce = false;

	public Rarity CardRarity {get; set;}
	public CdType CardType { get; private set; }

    public enum Rarity : byte {Rare, Common}

    /// <summary>
    /// CardType, CardRarity, count, merc, texts, bars and shields are left as they are, so the next
    /// Init must set whatever it shows.
    /// </summary>
    public void reset()
    {
        isFlying = false;
        clickedOnce = false;
        weapon = null;
        // None is what refreshArsenalButton checks when deciding whether a non-weapon card shows
        // the arsenal button.
        ammoType = IngameItem.AmmoType.None;
        needToRefreshArsenalButton = false;
     
        // Weapon and mercenary inits hide the cover, so it is shown again before another card type
        // uses it.
        cover.gameObject.SetActive(true);

        if (arsenalCardGameobject != null)
        {
            Destroy(arsenalCardGameobject);
            arsenalCardGameobject = null;
        }
        if (mercenarieCardGameobject != null)
        {
            Destroy(mercenarieCardGameobject);
            mercenarieCardGameobject = null;
        }
    }



	/// <summary>
	/// This comparison returns a signed order value for two cards. It also changes the rarity of a
	/// new card as a side effect: a weapon the player owns at most once, or a level 1 fighter with
	/// no experience, becomes Rare and comes before any card that is not new. Two cards of the same
	/// weapon type put the Common one first. Other weapon pairs compare by weapon type. Every other
	/// case compares by card type in reverse enum order. Both cards are checked the same way, so
	/// swapping the arguments flips the sign and a card compared with itself gives 0.
	/// </summary>
	static public int comparison(Card c1, Card c2)
	{        
	    // Runs for both cards on every comparison, so a sort writes Rare into each new card even
	    // when the order is settled by a later rule.
	    static bool isNew(Card c) {
	        if (c.CardType == Card.CdType.Weapon) {
	            // GetWeapon returns the weapon InitWeapon was given.
	            int number =  Singleton<GlobalInventory>.Instance.getCountByWeaponType(c.GetWeapon().Type);
                // A count of 0 also counts as new.
                if (number <= 1) {
                    c.CardRarity = Rarity.Rare;
                    return true;
                }
            }

            if (c.CardType == CdType.Mercenarie) {
                Mercenarie mrc = c.GetMercenarie();

                if (mrc.ExpCurrent == 0 && mrc.Level == 1) {
            
                    c.CardRarity = Rarity.Rare;
                    return true;
                }    
            }
            return false;
        }

	    // A non-new c1 against a new c2 gives 1 - 0 = 1, so c1 sorts after c2 in ascending order;
	    // if both or neither are new the result is 0 and the type rules decide.
	    int newer = (isNew(c2) ? 1 : 0) - (isNew(c1) ? 1 : 0);
	    if (newer != 0) {
	        return newer;
	    }

	    // A weapon paired with another card type skips this block. For example, a Weapon c1 (3)
	    // against an Item c2 (0) gives 0 - 3 = -3, so the weapon comes first.
	    if (c2.CardType == Card.CdType.Weapon) {
            if (c1.CardType == Card.CdType.Weapon) {
                if (c1.GetWeapon().Type == c2.GetWeapon().Type) {
                    // Rare is 0 and Common 1, so a Common c1 against a Rare c2 gives 0 - 1 = -1.
                    return (int)c2.CardRarity - (int)c1.CardRarity;
                }
                else {
                    return c2.GetWeapon().Type - c1.GetWeapon().Type;
                }
            }
        }

        // Cast first: byte enums subtract as a byte, which wraps instead of going negative.
        return (int)c2.CardType - (int)c1.CardType;
	}
    

        /// <summary>
        /// Set by InitMercenarie, which is also the only place CardType becomes Mercenarie, so
        /// comparison only reads it on cards that went through that init.
        /// </summary>
        public Mercenarie GetMercenarie()
        {
            return merc;
        }

   /// <summary>
   /// The child card and the stored merc come from the mercenary Mercenaries currently holds for
   /// the passed type. The image name and caption come from the passed object.
   /// </summary>
   public void InitMercenarie(Mercenarie merc, bool showUpgrade)
    {
         if (mercenarieCardPrefab == null) {
                mercenarieCardPrefab = Resources.Load("Prefabs/MercenarieCard");
         }

         // Parented at unit scale and zero offset so it lies exactly over this card; reset
         // destroys it.
         mercenarieCardGameobject = Instantiate(mercenarieCardPrefab as GameObject);
         mercenarieCardGameobject.transform.SetParent(transform);
         mercenarieCardGameobject.transform.localScale = Vector3.one;
         mercenarieCardGameobject.transform.localPosition = Vector3.zero;

         MercenarieCard mercenarieCard = mercenarieCardGameobject.GetComponent<MercenarieCard>();

          Mercenarie currentMerc = Singleton<Mercenaries>.Instance.getCurrentMercenarieByType(merc.Type);
            this.merc = currentMerc;
            mercenarieCard.Init(currentMerc, false);
            mercenarieCard.touchable = false;
            cover.gameObject.SetActive(false);

        CardType = CdType.Mercenarie;
        CardRarity = Rarity.Rare;

        // A type whose name lowercases to "scout" with spriteIndex 2 gives "unit_scout2".
        string imgLink = "unit_"+merc.Type.ToString().ToLower()+merc.spriteIndex;
        mainImage.sprite = mercSpriteHolder.GetSprite(imgLink);
        mainImage.SetNativeSize();
        caption.text = Singleton<LocalizationManager>.Instance.Get("class." + merc.Type.ToString().ToLower());
      
        // With showUpgrade set, the description object keeps whatever state and text it already
        // had.
        if (!showUpgrade) {
            desc.gameObject.SetActive(true);
            desc.text = Singleton<LocalizationManager>.Instance.Get("ui.card.mercenarie");
        }
    }

	public void Init(Location location)
	{
		// Location Id 3 gives the sprite "sector3_mini" and the caption key "mission.3.name".
		string imgLink = "sector" + location.Id + "_mini";
	    CardType = CdType.Location;
        CardRarity = Rarity.Rare;
        mainImage.sprite = locationSpriteHolder.GetSprite(imgLink);
		mainImage.SetNativeSize();
        mainImage.transform.localScale = new Vector3(1,1,1);
        desc.gameObject.SetActive(true);
        caption.text = Singleton<LocalizationManager>.Instance.Get("mission."+ location.Id + ".name");

            desc.text = Singleton<LocalizationManager>.Instance.Get("ui.card.locationdesc");
     
        // Both names are the same, so the cover does not depend on rarity.
        UpdateCover("card_gold", "card_gold");
	}

	public void InitItem(IngameItem item, bool flying = false)
	{
		caption.text = Singleton<LocalizationManager>.Instance.Get("item."+item.Type.ToString().ToLower());
        mainImage.sprite = itemSpriteHolder.GetSprite("item_" + item.Type.ToString().ToLower());
        mainImage.SetNativeSize();
        CardType = CdType.Item;
        CardRarity = Rarity.Common;
        // Kept so refreshArsenalButton can tell the arsenal button that an ammo item was taken.
        itemKind = IngameItem.GetItemKind(item.Type);
        if (itemKind == IngameItem.ItKind.Medkit) {
            desc.gameObject.SetActive(true);
            desc.text = Singleton<LocalizationManager>.Instance.Get("ui.card."+item.Type.ToString().ToLower()+"desc");
        }
        if (itemKind == IngameItem.ItKind.Ammo) {
            bars[0].gameObject.SetActive(true);
            bars[0].Init("icon_ammo_"+item.GetAmmoType().ToString().ToLower(), Singleton<Items>.Instance.GetAmmoValue(item.Type).ToString(), Color.white);

           
            
            // Only with flying set does an ammo item become collectable. The ammo count comes from the
            // item table, and the weapon linked to it is stored so the arsenal button can be
            // refreshed.
            if (flying) {
                this.isFlying = true;
                this.ammoType = item.GetAmmoType();
                needToRefreshArsenalButton = true;
                this.count = Singleton<Items>.Instance.GetAmmoValue(item.Type);
                Weapon.WpType wpType = getWpTypeFromAmmoType(this.ammoType);
                // First throws if WeaponsNew holds no weapon of the mapped type.
                this.weapon = Singleton<WeaponsNew>.Instance.GetAll().First(w => w.Type == wpType);
            }
        }

        UpdateCover("card_item", "card_item");
	}

    /// <summary>
    /// Maps each ammo type to one base weapon. Any type not listed, including None, falls back to
    /// ScoutAxe.
    /// </summary>
    private Weapon.WpType getWpTypeFromAmmoType(IngameItem.AmmoType ammoType)
    {
        switch (ammoType)
        {
            case IngameItem.AmmoType.Melee: return Weapon.WpType.ScoutAxe;
            case IngameItem.AmmoType.Fuel: return Weapon.WpType.Chainsaw1;
            case IngameItem.AmmoType.PistolAmmo: return Weapon.WpType.Pistol1;
            case IngameItem.AmmoType.Shrapnel: return Weapon.WpType.Shotgun1;
            case IngameItem.AmmoType.ChaingunAmmo: return Weapon.WpType.Chaingun1;
            case IngameItem.AmmoType.Rocket: return Weapon.WpType.RocketLauncher1;
            case IngameItem.AmmoType.Plasma: return Weapon.WpType.Bfg1;
        }
        return Weapon.WpType.ScoutAxe;
    }

	/// <summary>
	/// Credits and DNA cards are always collectable. Their flying or animate arguments are never
	/// read.
	/// </summary>
	public void InitCredits(int value, bool flying = false)
	{
        isFlying = true;
        this.count = value;
		mainImage.sprite = itemSpriteHolder.GetSprite("credits3");
		mainImage.SetNativeSize();
		CardType= CdType.Credits;
		CardRarity = Rarity.Common;
		caption.text = Singleton<LocalizationManager>.Instance.Get("ui.card.credits");
		bars[0].gameObject.SetActive(true);
		bars[0].Init("icon_credits", value, Color.white);

        // Credits are Common and both cover names match.
        UpdateCover("card_credits", "card_credits");
	}

	public void InitDna(int value, bool animate = false)
	{
    	isFlying = true;
        this.count = value;
		// A value of 5 asks for the sprite "item_dna5".
		mainImage.sprite = itemSpriteHolder.GetSprite("item_dna"+value);
		mainImage.SetNativeSize();
		CardType= CdType.Dna;
		CardRarity = Rarity.Common;
		caption.text = Singleton<LocalizationManager>.Instance.Get("item.dna");
		bars[0].gameObject.SetActive(true);
		bars[0].Init("icon_dna", value, Color.white);

        // CardRarity is Common just above, so this picks "card_credits".
        UpdateCover("card_gold", "card_credits");
	}

    public Weapon GetWeapon() { return weapon; }
   

    public void InitWeapon(Weapon weapon, Mercenarie currentMercenarie = null, bool flying = false)
	{

        UnityEngine.Debug.Log("init weapon card "+weapon.Type);

         if (arsenalCardPrefab == null) {
                arsenalCardPrefab = Resources.Load("Prefabs/ArsenalCard");
         }

         arsenalCardGameobject = Instantiate(arsenalCardPrefab as GameObject);
         arsenalCardGameobject.transform.SetParent(transform);
         arsenalCardGameobject.transform.localScale = Vector3.one;
         arsenalCardGameobject.transform.localPosition = Vector3.zero;

         ArsenalCard arsenalCard = arsenalCardGameobject.GetComponent<ArsenalCard>();

            // The child card is not touchable, so clicks go to this card's own button.
            arsenalCard.Init(weapon, false, currentMercenarie, null);
            arsenalCard.touchable = false;
            cover.gameObject.SetActive(false);
        

		weaponType = weapon.Type;
		this.weapon = weapon;
		CardType= CdType.Weapon;
		// Rare when the weapon's colour index is "4" or the player owns at most one of its type,
		// otherwise Common; comparison reads this rarity for same-type weapons. No UpdateCover
		// call follows, since the cover is hidden.
		if (ArsenalCard.GetColorIndexByWeaponType(weaponType).Equals("4")
            || Singleton<GlobalInventory>.Instance.getCountByWeaponType(weaponType) <= 1) {
                CardRarity = Rarity.Rare;
        }
        else {
   
            CardRarity = Rarity.Common;
        }
		
        mainImage.sprite = itemSpriteHolder.GetSprite(weapon.Type.ToString().ToLower());
		mainImage.SetNativeSize();
		caption.text = Singleton<LocalizationManager>.Instance.Get("item."+weapon.Type.ToString().ToLower());
        string weaponAmmoStr = weapon.AmmoCapacity.ToString();

        // A favourite weapon of the given mercenary shows damage plus that mercenary's bonus,
        // tinted green.
        if (currentMercenarie!=null && Mercenarie.IsFavoriteWeapon(weapon.Type, currentMercenarie.Type)) {
		  bars[0].Init("icon_target", weapon.Damage+currentMercenarie.BonusDamage, new(0.72f, 0.97f, 0.09f, 1f));
        }
        else {
            bars[0].Init("icon_target", weapon.Damage, Color.white);
        }

        // The ammo type and the refresh flag make refreshArsenalButton re-init the arsenal button
        // with this weapon.
        if (flying) {
            this.isFlying = true;
            this.ammoType = weapon.AmmoType;
            needToRefreshArsenalButton = true;
            this.count = weapon.AmmoCapacity;
        }

	}

	/// <summary>
	/// CardRarity is not set here, so the cover uses whatever rarity the card last had.
	/// </summary>
	public void Init(Monster monster)
	{
	    mainImage.sprite = monsterSpriteHolder.GetSprite("unit_"+monster.Type.ToString().ToLower());
		mainImage.SetNativeSize();
        CardType = CdType.Monster;
        monsterType = monster.Type;
		caption.text = Singleton<LocalizationManager>.Instance.Get("monster."+monster.Type.ToString().ToLower());

		int i = 0;
		foreach (var ability in monster.Abilities)
		{
			shields[i].gameObject.SetActive(true);
			shields[i++].sprite = abilitySpriteHolder.GetSprite("icon_ability_"+ability.ToString().ToLower());
		}

        // The current raid id is used as the difficulty index, so the bars show health and damage
        // after DifficultyManager scales them.
        int difficultyIndex = Singleton<PlayerProgressManager>.Instance.CurrentRaidId; 

        bars[0].gameObject.SetActive(true);
        bars[0].Init("icon_health", Singleton<DifficultyManager>.Instance.ModifiedHealth(monster.Health, difficultyIndex), Color.white);  //health
        bars[1].gameObject.SetActive(true);
        bars[1].Init("icon_target",Singleton<DifficultyManager>.Instance.ModifiedDamage(monster.Damage, difficultyIndex), Color.white);

      

        UpdateCover("card_4", "card_monster");


	}

	/// <summary>
	/// Dna has no case and plays nothing here; its collect coroutine plays MoneyGain instead.
	/// </summary>
	public void SoundFeedback()
	{
		switch (CardType)
		{
		case CdType.Credits:
			SoundManager.Instance.MoneyGain();
			break;
		case CdType.Item:
			SoundManager.Instance.ReloadWeapon();
			break;
		case CdType.Location:
			SoundManager.Instance.QuestComplete();
			break;
		case CdType.Monster:
			SoundManager.Instance.MonsterDead(Monster.GetFamily(monsterType));
			break;
		case CdType.Weapon:
			SoundManager.Instance.WeaponAttack(weaponType);
			break;
        case CdType.Mercenarie:
            SoundManager.Instance.ActivePerk();
            break;
		}
	}

	void UpdateCover(string rareCover, string commonCover)
	{
		// Reads CardRarity at call time, so every Init sets rarity before calling this.
		cover.sprite = cardCoverSpriteHolder.GetSprite(CardRarity == Rarity.Rare ? rareCover : commonCover);
	}

	void OnEnable()
	{
		// Added on each enable and removed in OnDisable, so the listener is registered once while
		// the card is active.
		if (!isMiniMode && button != null)
		    button.onClick.AddListener(OnButtonClicked);

        // A zero-length move snaps x back to 0, undoing the -150 slide from an earlier dismissal.
        transform.DOLocalMoveX(0, 0).SetTarget(this.gameObject);
	}

    /// <summary>
    /// Activates the card and, for flying ammo or weapon cards, re-inits the arsenal button. After
    /// 0.01 seconds it shows the money bars for credits or DNA, and the arsenal button for weapons
    /// or any card with an ammo type.
    /// </summary>
    public void refreshArsenalButton() {
        
        gameObject.SetActive(true);
        if (needToRefreshArsenalButton) {
            ArsenalButton.Instance.Init(weapon, null,null,itemKind == IngameItem.ItKind.Ammo);
        }
        // Targeted at the card object, so DOTween.Kill on the card cancels it if the card goes
        // away first.
        DOVirtual.DelayedCall(0.01f, () => {
            if (CardType == Card.CdType.Credits || CardType == Card.CdType.Dna) {
                                SharedPanel.Instance.setVisibleForMoneyBars(true, true);
            }
            if (CardType == Card.CdType.Weapon || ammoType != IngameItem.AmmoType.None) {
                SharedPanel.Instance.setVisibleForArsenalButton(true, true, 0, 0.1f, false);
            }
        }).SetTarget(this.gameObject);
    }

	void OnDisable()
	{
		if (!isMiniMode && button != null)
		    button.onClick.RemoveListener(OnButtonClicked);
	}

	void OnButtonClicked()
	{

        // A click during collection stops further clicks and kills this card's tweens. It then
        // takes the else branch below and slides the card off.
        if (clickedOnce) {
            button.onClick.RemoveListener(OnButtonClicked);
            DOTween.Kill(this.gameObject);
        }

        Debug.Log((clickedOnce ? "<color=red>fastclick</color>" : "") + "<color=yellow> CardType = "+CardType+"  etoLetit "+ this.isFlying+" ammoType = "+this.ammoType+" ono </color>"+weapon);

        if (!clickedOnce)
		  SoundFeedback();
        // isFlying is cleared together with clickedOnce, so the collect coroutine starts once per
        // init.
        if (isFlying && !clickedOnce) {
           
            clickedOnce = true;
            isFlying = false;

            StartCoroutine(ProcessOnButtonClicked());
            


        }
        else {
			// Moves 150 units left over 0.25 seconds, then deactivates the card; OnEnable moves it
			// back.
			transform.DOLocalMoveX(-150, 0.25f).OnComplete(()=> {
            gameObject.SetActive(false);
        }).SetTarget(this.gameObject);
		}
	}
    private IEnumerator ProcessOnButtonClicked()
        {

            var time = 1.0f;//time for animation

            DOTween.Kill(gameObject);

            Canvas canvas = SharedPanel.Canvas;
            Vector2 position = Vector2.zero;
            Vector2 screenPoint;
            // The bars[0] icon is taken from world to screen to canvas-local coordinates, the
            // start point of the flying objects.
            screenPoint = new Vector2(bars[0].getIconX(), bars[0].getIconY());

            screenPoint = canvas.worldCamera.WorldToScreenPoint(screenPoint);

            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.GetComponent<RectTransform>(), screenPoint,
              canvas.worldCamera, out position);

            Vector2 zero = Vector2.zero;

            clickedOnce = true;

            time = 1.0f;
            if (CardType == CdType.Credits)
            {
                // The value is added before the animation starts, so the total is updated even if
                // the wait is cut short.
                Singleton<Credits> .Instance.Value += count;
                FlyingObjsManager.Instance.SpawnCredits(position, zero);
                // Waits one second so the flying animation plays before the card slides away.
                yield return new WaitForSeconds(time);
            }
            else if (CardType == CdType.Dna)
            {
                // The new DNA total is passed to setValue along with 0.5f.
                Singleton<DNAs>.Instance.setValue(Singleton<DNAs>.Instance.Value + count, 0.5f);
                SoundManager.Instance.MoneyGain();
                FlyingObjsManager.Instance.SpawnDna(position, zero, count);
                yield return new WaitForSeconds(time);
            }
            else if (CardType == CdType.Item)
            {
                Singleton<GlobalInventory>.Instance.AddAmmo(ammoType, count);
                var newAmmoCnt = Singleton<GlobalInventory>.Instance.GetAmmo(ammoType);

                // Gets both the new ammo total and the added amount.
                ArsenalButton.Instance.OnAmmoCntChanged(newAmmoCnt, count);

                RectTransform arButton = SharedPanel.Instance.GetArsenalButton().GetComponent<RectTransform>();
                // The ammo flies toward the arsenal button's anchored position, shifted by (18.5,
                // 6).
                FlyingObjsManager.Instance.SpawnAmmos(count, position, arButton.anchoredPosition + new Vector2(18.5f,6f), ammoType);
                yield return new WaitForSeconds(time);
            }

           // Weapon and other card types have no branch above and reach this slide without
           // waiting.
           transform.DOLocalMoveX(-150, 0.25f).OnComplete(()=> {
                gameObject.SetActive(false);
            }).SetTarget(this.gameObject);

        }
	void OnDestroy()
	{
		// Every tween in this class is targeted at the card object, so this kills all of them.
		DOTween.Kill(this.gameObject);
	}
}
}
