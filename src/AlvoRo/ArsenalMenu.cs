/*
 * Shows a horizontally scrolling row of weapon cards for one mercenary and equips the weapon whose
 * card is tapped. SetMerc must run before Start, which reads the inventory, builds one card per
 * non-axe weapon type, centres the equipped card and turns on its shine. Dragging sets a per-frame
 * velocity in delta. Update applies that velocity with decay, plays a click at each card step and
 * springs back past either end. When the velocity dies out, the nearest card is centred by a
 * DOTween move. A card's index, its position and its globalWeapons entry all share one order.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine.Events;

namespace AlvoRo
{
    public class ArsenalMenu : CommonMenu
        , IPointerDownHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        #region serialized fields

        [SerializeField] private Button backButton;
        [SerializeField] private Button altBackButton;
        [SerializeField] private RectTransform content;

        #endregion
        #region non serialized fields

        /// <summary>
        /// Read by InitWeapons and updateArsenalButton, so it must be set through SetMerc before
        /// Start runs.
        /// </summary>
        private Mercenarie currentMercenarie;
        /// <summary>
        /// X is the card index and Y the weapon type, in the inventory's ascending key order with
        /// axes left out; entry i describes card i.
        /// </summary>
        List<Pair<int, Weapon.WpType>> globalWeapons;
        Dictionary<Weapon.WpType, int> weaponIdByType;
        /// <summary>
        /// Index of the card whose shine is on; it stays -1 until InitWeapons finds a card for the
        /// equipped weapon.
        /// </summary>
        private int equipedIndex;
        /// <summary>
        /// Card width plus space gives the 104-unit step between card centres, used for layout,
        /// visibility and scroll clicks.
        /// </summary>
        private float cardWidth = 96;
        private float space = 8;

        [SerializeField]
        private UnityEngine.Object arsenalCardPrefab;
        List<ArsenalCard> arsenalCards;
        Dictionary<Weapon.WpType, ArsenalCard> firstCardsByType;

        private SortedDictionary<Weapon.WpType, int> currentWeapons;
        /// <summary>
        /// Scroll extent: content x runs from 0 (first card centred) down to -contentWidth (last
        /// card centred).
        /// </summary>
        private float contentWidth;
        /// <summary>
        /// Content x at the last scroll click; once Update has snapped it, it stays on a multiple
        /// of the card step.
        /// </summary>
        private float lastClickedPosition = 48;
        /// <summary>
        /// Distance of the closest card, written as a side effect of closestCard and read by
        /// centerClosest to set the tween time.
        /// </summary>
        private float checkDistance;
        #endregion

        #region inputs
        private const float DistanceBetweenElements = 106;
        /// <summary>
        /// Horizontal velocity in screen pixels per frame; OnDrag sets it and Update divides it by
        /// the canvas scale.
        /// </summary>
        private float delta = 0;
        private float canvasScaleFactor = 1;
        /// <summary>
        /// When true, closestCard adds delta squared to each card's distance.
        /// </summary>
        private bool predicting = true;

        public void SetMerc(Mercenarie merc)
        {
            currentMercenarie = merc;
        }

        private void Start()
        {
            backButton.onClick.AddListener(OnBackButtonClicked);
            altBackButton.onClick.AddListener(OnBackButtonClicked);
            canvasScaleFactor = canvas.scaleFactor;

            // Must exist before InitWeapons runs, because InitCards and getFirstCardByType read
            // it.
            this.firstCardsByType = new Dictionary<Weapon.WpType, ArsenalCard>();
            InitWeapons();

            updateArsenalButton();            
        }

        private void InitWeapons()
        {
            var globalWeaponsCount = 0;
            this.globalWeapons = new List<Pair<int, Weapon.WpType>>();
            this.equipedIndex = -1;
            currentWeapons = Singleton<GlobalInventory>.Instance.GetWeapons();
            Debug.Log("<color=white>Init weapons</color> " + equipedIndex + " globalWeapons.Count " + currentWeapons.Count());
            var defaultTypeWeapon = Singleton<Mercenaries>.Instance.GetDefaultWeaponTypeByMerc(currentMercenarie);
            // With an empty inventory the mercenary's default weapon type is added with a count of
            // 1, so a card can be built unless that type is an axe.
            if (currentWeapons.Count == 0)
            {
                Debug.Log("не было оружия");
                currentWeapons[defaultTypeWeapon] = 1;
            }

            // The dictionary keys are unique and sorted, so each type gets one entry and the
            // numbers run 0, 1, 2 in key order.
            foreach (var w in currentWeapons)
            {
                if (!Weapon.IsAxe(w.Key))
                    globalWeapons.Add(new Pair<int, Weapon.WpType>(globalWeaponsCount++, w.Key));
            }
            Debug.Log("инициировано оружия " + globalWeapons.Count() + "  = " + globalWeaponsCount);

            InitCards();

            UpdateWeapons();

            var equipedWeaponType = Singleton<GlobalInventory>.Instance.GetActualWeaponNew(currentMercenarie).Type;
            var eqippedCard = getFirstCardByType(equipedWeaponType);
            // If the equipped weapon has no card (an axe, for example), equipedIndex stays -1, no
            // shine is set and the content keeps its position.
            if (eqippedCard == null)
                return;

            this.equipedIndex = eqippedCard.index;

            // This call and UpdateSelection both enable the shine after 0.05 s;
            // UpdateSelection(false) also turns it off on every other card.
            DOVirtual.DelayedCall(.05f, () => { eqippedCard.enableShine(true, true); });

            UpdateSelection(false);

            // Negating the card's x puts that card at the centre that CorrectVisibility and
            // closestCard measure from; a card at 208 gives content x -208.
            content.anchoredPosition = new Vector2(-eqippedCard.x, 0);

            CorrectVisibility();
        }
        
        /// <summary>
        /// Orders entries by the integer colour index of their type, then by enum value; colour
        /// indices "3" and "1" return 2, so the second entry sorts first. int.Parse throws if a
        /// colour index is not numeric.
        /// </summary>
        private int comparison(KeyValuePair<Weapon.WpType, int> p1, KeyValuePair<Weapon.WpType, int> p2)
        {
            var o1 = int.Parse(ArsenalCard.GetColorIndexByWeaponType(p1.Key));
            var o2 = int.Parse(ArsenalCard.GetColorIndexByWeaponType(p2.Key));
            if (o1 == o2)
                return (int)p1.Key - (int)p2.Key;

            return o1 - o2;
        }

        private void InitCards()
        {
            this.arsenalCards = new List<ArsenalCard>();
            var globalWeaponsCount = globalWeapons.Count();
            var firstCardIndex = 0;
            for (int weaponIndex = 0; weaponIndex < globalWeaponsCount; weaponIndex++)
            {
                var type = globalWeapons[weaponIndex].Y;
                // Only the first occurrence of a type creates a card, and firstCardIndex counts
                // created cards, so indices stay dense.
                var existCard = getFirstCardByType(type);
                if(existCard == null)
                {
                    existCard = createArcenalCard();
                    firstCardsByType[type] = existCard;
                    existCard.index = firstCardIndex;
                    // Cards are laid out 104 units apart at y -5: index 0 sits at x 0 and index 3
                    // at x 312.
                    existCard.GetComponent<RectTransform>().anchoredPosition = new Vector2(firstCardIndex * (cardWidth + space), -5);
                    arsenalCards.Add(existCard);

                    // existCard is declared inside the loop, so each closure keeps its own card.
                    existCard.clickAction = () => {
                        cardClicked(existCard);
                    };
                    firstCardIndex++;
                }
            }

            // Distance from the first card centre to the last; 5 cards give 416 and 1 card gives
            // 0.
            contentWidth = (cardWidth + space) * (arsenalCards.Count - 1);
        }

        /// <summary>
        /// Keeps active only the cards within two card steps (208 units) of the centre. With
        /// content x -104, a card at 416 is 312 away and is hidden, while a card at 0 is 104 away
        /// and is shown. Active state changes only when it differs.
        /// </summary>
        private void CorrectVisibility()
        {
            foreach (var c in arsenalCards)
            {
                if (Mathf.Abs(c.x + content.anchoredPosition.x) > (cardWidth + space) * 2)
                {
                    if (c.gameObject.activeSelf)
                        c.gameObject.SetActive(false);
                }
                else
                    if (!c.gameObject.activeSelf)
                    c.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Plays the reload sound, equips the card's weapon type for the mercenary's type, then
        /// refreshes the arsenal button from what the inventory now reports.
        /// </summary>
        private void EquipWeaponFromCard(ArsenalCard card)
        {
            SingletonMonoBehaviour<SoundManager>.Instance.ReloadWeapon();
            Singleton<GlobalInventory>.Instance.EquipWeapon(currentMercenarie.Type, card.weapon.Type, true);
            updateArsenalButton();
        }

        private void OnEquipButtonClicked()
        {
            SingletonMonoBehaviour<SoundManager>.Instance.ReloadWeapon();
            updateArsenalButton();
        }

        private void updateArsenalButton()
        {
            // The weapon the inventory reports for the mercenary is passed to the shared
            // ArsenalButton instance.
            Weapon equipedWeapon = Singleton<GlobalInventory>.Instance.GetActualWeaponNew(currentMercenarie);

            ArsenalButton.Instance.Init(equipedWeapon, currentMercenarie, null, false);
        }

        /// <summary>
        /// Relies on card i matching globalWeapons[i], which holds because InitCards makes one card
        /// per entry in the same order; with doinit false the loop does nothing.
        /// </summary>
        private void UpdateWeapons(bool doinit = true)
        {
            for (int weaponIndex = 0; weaponIndex < arsenalCards.Count(); weaponIndex++)
            {
                var card = arsenalCards[weaponIndex];
                
                if (doinit)
                    card.Init(Singleton<WeaponsNew>.Instance.getWeaponCheckingLevel(globalWeapons[weaponIndex].Y), false, currentMercenarie, this);
            }
        }

        /// <summary>
        /// Turns the shine on only for the card at equipedIndex and off on the rest, each after a
        /// 0.05 s delay. card is declared per iteration, so each delayed call sees its own card.
        /// </summary>
        void UpdateSelection(bool animated = true)
        {
            for (var i = 0; i < arsenalCards.Count; i++)
            {
                var card = arsenalCards[i];
                DOVirtual.DelayedCall(.05f, ()=> {
                    card.enableShine(card.index == equipedIndex, animated);
                });
            }
        }

        /// <summary>
        /// Returns null when no card was made for the type.
        /// </summary>
        ArsenalCard getFirstCardByType(Weapon.WpType wpType)
        {
            ArsenalCard result = null;
            if(firstCardsByType.ContainsKey(wpType))
            {
                result = firstCardsByType[wpType];
            }
            return result;
        }
        #endregion

        #region native methods
        protected override void OnEnable()
        {
            base.OnEnable();
            // Registered here and removed in OnDisable, so the back handler runs only while the
            // menu is active.
            AndroidInputManager.addEvent(OnBackButtonClicked);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            AndroidInputManager.removeEvent(OnBackButtonClicked);
        }

        /// <summary>
        /// Current centring tween; null before the first centring and again once a drag begins.
        /// </summary>
        Tweener mover;

        private void Update()
        {
            // Inertia: the content moves by delta each frame and delta decays by 5% per frame, so
            // 20 becomes 19 and then 18.05. The decay depends on frame rate.
            this.content.anchoredPosition += new Vector2(delta / this.canvasScaleFactor, 0);
            this.delta *= 0.95f;

            var x = content.anchoredPosition.x;

            // When the content has travelled more than one step (104) from the last click point,
            // that point snaps to the nearest multiple of 104 and a click plays. Starting from 48,
            // x at -60 is 108 away, so the point becomes round(-0.58) × 104 = -104.
            if(Mathf.Abs(x - lastClickedPosition) > cardWidth + space)
            {
                lastClickedPosition = Mathf.Round(x / (cardWidth + space)) * (cardWidth + space);
                reclickArsenal();
            }
            
            // Free-motion logic runs only while the primary button is up and there is either no
            // tween or the tween is still active.
            if(!Input.GetMouseButton(0) && (mover == null || (mover != null && mover.IsActive())))
            {
                // Once the remaining velocity drops below one canvas scale unit, it is zeroed and
                // the nearest card is centred.
                if (Mathf.Abs(this.delta) != 0 && Mathf.Abs(this.delta) < this.canvasScaleFactor)
                {
                    this.delta = 0;
                    centerClosest();
                }
                
                if(Mathf.Abs(delta) > cardWidth + space)
                {
                    CorrectVisibility();
                }

                // Past the first card (x > 0), the velocity is pulled back by x/15 per frame; x 30
                // subtracts 2. Once delta falls below x, the closest card is centred with an
                // overshoot ease and its neighbours are shown.
                if (x > 0)
                {
                    delta -= (x) / 15;
                    if (delta < x)
                    {
                        centerClosest(Ease.OutBack,true);
                    }
                }
                else if (x < -contentWidth)
                {
                    // Past the last card, contentWidth + x is negative, so the same pull pushes
                    // delta positive; contentWidth 416 with x -446 adds 2 per frame.
                    delta -= (contentWidth + x) / 15;
                    if (delta > contentWidth + x)
                    {
                        centerClosest(Ease.OutBack, true);
                    }
                }
            }
        }

        /// <summary>
        /// Damps the velocity to 65% and plays the click at a level of |delta|/15 clamped to 0..1,
        /// using the damped value. Delta 30 becomes 19.5 and gives 1; delta 6 becomes 3.9 and gives
        /// 0.26.
        /// </summary>
        private void reclickArsenal()
        {
            this.delta *= .65f;
            SingletonMonoBehaviour<SoundManager>.Instance.ArsenaReclick(Mathf.Clamp01(Mathf.Abs(delta) / 15f));
            CorrectVisibility();
        }

        /// <summary>
        /// Replaces delta rather than adding to it, so while dragging the content follows the
        /// latest pointer movement.
        /// </summary>
        public void OnDrag(PointerEventData data)
        {
            this.delta = data.delta.x;
        }

        /// <summary>
        /// Pressing stops any remaining inertia.
        /// </summary>
        public void OnPointerDown(PointerEventData data)
        {
            this.delta = 0;
        }

        /// <summary>
        /// Kills tweens targeted at this GameObject, which includes the centring tween, so only the
        /// drag moves the content.
        /// </summary>
        public void OnBeginDrag(PointerEventData data)
        {
            DOTween.Kill(this.gameObject);
            mover.Kill();
            mover = null;
        }

        /// <summary>
        /// Refreshes which cards are active after the drag, since Update refreshes them only on
        /// fast motion or at a click step.
        /// </summary>
        public void OnEndDrag(PointerEventData data)
        {
            CorrectVisibility();
        }

        /// <summary>
        /// Falls back to the ArsenalCard prefab under Resources when none is assigned and keeps it
        /// for later calls. The instance is parented to content with unit scale at the origin, and
        /// InitCards then sets its anchored position.
        /// </summary>
        private ArsenalCard createArcenalCard()
        {
            if (this.arsenalCardPrefab == null)
            {
                this.arsenalCardPrefab = Resources.Load("Prefabs/ArsenalCard");
            }

            GameObject instance = UnityEngine.GameObject.Instantiate(this.arsenalCardPrefab as GameObject);
            instance.transform.SetParent(this.content);
            instance.transform.localScale = Vector3.one;
            instance.transform.localPosition = Vector3.zero;
            return instance.GetComponent<ArsenalCard>();
        }

        #endregion
        private void cardClicked(ArsenalCard card)
        {
            // equipedIndex is set before UpdateSelection so the tapped card gets the shine.
            this.equipedIndex = card.index;
            centerCard(card);
            UpdateSelection();
            EquipWeaponFromCard(card);
        }

        /// <summary>
        /// Does nothing while a centring tween is playing, which keeps Update from restarting the
        /// move every frame.
        /// </summary>
        void centerClosest(Ease ease = Ease.OutBack,bool showNeighbors = false)
        {
            if (mover != null && mover.IsPlaying())
                return;
            var card = closestCard;
            if (card != null)
            {
                CorrectVisibility();
                // Tween time is checkDistance/200 + 0.2, capped at 1 s: 60 units gives 0.5 s, and
                // 160 or more gives 1 s. closestCard is read again here, so checkDistance is fresh
                // when the time is computed.
                centerCard(closestCard,Mathf.Min(1, checkDistance / 200 + .2f), Ease.OutBack);
                closestCard.gameObject.SetActive(true);

                if (showNeighbors)
                {
                    showCardIndex(card.index - 1);
                    showCardIndex(card.index + 1);

                    // The first card has no left neighbour, so the card two places to the right is
                    // shown as well.
                    if (card.index == 0)
                    {
                        showCardIndex(card.index + 2);
                    }
                }             
            }
        }

        /// <summary>
        /// Ignores indices outside the card list.
        /// </summary>
        private void showCardIndex(int index = 0)
        {
            if (index < 0)
                return;

            if (index > arsenalCards.Count - 1)
                return;

            arsenalCards[index].gameObject.SetActive(true);
        }

        /// <summary>
        /// Zeroes the velocity and tweens the content so the card ends at the centre. The tween is
        /// targeted at this GameObject, so OnBeginDrag and OnDisable can kill it, and visibility is
        /// refreshed on completion. A click plays only if the card starts more than 16 units from
        /// the centre.
        /// </summary>
        public void centerCard(ArsenalCard card, float time = .25f, Ease ease = Ease.InOutCirc)
        {
            delta = 0;
            mover = content.transform.DOLocalMoveX(-card.x, time).SetEase(ease).SetTarget(this.gameObject).OnComplete(() => { CorrectVisibility(); });

            if (Mathf.Abs(content.anchoredPosition.x + card.x) > space * 2)
            {
                reclickArsenal();
            }
        }

        /// <summary>
        /// Returns the card with the smallest |x + content x|, keeping the earlier card on ties, or
        /// null when there are no cards. The predicting term adds the same delta squared to every
        /// card, so it changes checkDistance and the tween time but not which card wins. Distances
        /// 30 and 74 with delta 5 become 55 and 99, so the first card wins and checkDistance is 55.
        /// </summary>
        ArsenalCard closestCard
        {
            get
            {
                if (arsenalCards.Count < 1)
                    return null;

                checkDistance = 100000;
                var result = arsenalCards[0];
                for (int i = 0; i < arsenalCards.Count; i++)
                {
                    var card = arsenalCards[i];
                    var distance = Mathf.Abs(card.x + content.anchoredPosition.x);
                    if (predicting)
                    {
                        distance += delta * delta;
                    }
                    if (distance < checkDistance)
                    {
                        result = card;
                        checkDistance = distance;
                    }
                }

                return result;
            }
        }
        
        /// <summary>
        /// Closes this menu through the manager; both back buttons and the platform back handler
        /// call it.
        /// </summary>
        public void OnBackButtonClicked()
        {
            menuManager.CloseMenu<ArsenalMenu>();
        }
    }
}
