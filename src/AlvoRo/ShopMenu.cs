/*
 * Builds and scrolls the shop list: special-offer rows stacked above a grid of store products,
 * inside a part moved by hand-written drag physics. Opening waits on ShopHandler prices, building
 * the list at once and polling every second to build it again when prices arrive, re-initialising
 * the handler when online and the wait runs long. afterStart rebuilds offers first, then products,
 * because the product grid is placed below the offers' height and the scroll limit adds that
 * height. Drag events set a velocity in delta, which Update applies, damps and turns into snapping
 * tweens at either end. The static shoppingFrom records where the shop was opened from for the
 * visit event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;


#pragma warning disable 0649

namespace AlvoRo
{
    public class ShopMenu : CommonMenu, IPointerDownHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        [SerializeField] private Button backButton = null;
        [SerializeField] private Button altBackButton = null;
        [SerializeField] private GameObject tutorialShop = null;
        [SerializeField] private RectTransform storeItems = null;
        [SerializeField] private RectTransform specialOffers = null;
        [SerializeField] private RectTransform movingPart = null;
        [SerializeField] private RectTransform fg = null;
        [SerializeField] private Object prefab = null;
        [SerializeField] private SpriteHolder StaticShopProducts;
        /// <summary>
        /// Set by CreateFrom and turned into a starting scroll impulse by moveInitial.
        /// </summary>
        public float initialProgress = 0f;

        /// <summary>
        /// Starting values only: addStoreItems replaces both with the grid's cell height and
        /// vertical spacing.
        /// </summary>
        float lineHeight = 96;
        float space = 8;
        /// <summary>
        /// Row-aligned scroll position last passed, used by Update to damp the velocity once per
        /// row crossed.
        /// </summary>
        float lastClickedPosition = 48f;
        private List<ShopItem> shopItems;
        private float canvasScaleFactor = 1f;
        /// <summary>
        /// Counts online polls in CheckProductsReady; offline polls are not counted.
        /// </summary>
        private int attempts;

        /// <summary>
        /// Set once the handler's purchase callbacks have been set up again during a wait; it also
        /// makes the later rebuild play a sound.
        /// </summary>
        bool triedToReInitShopHandler = false;
        /// <summary>
        /// Keeps the back button listeners and the visit event from being added again when
        /// afterStart runs more than once.
        /// </summary>
        bool started = false;

        /// <summary>
        /// Static, so it is shared by every instance and remains set from the last CreateFrom call.
        /// </summary>
        public static string shoppingFrom = "";

        /// <summary>
        /// Finds a MenuManager in the scene if none is passed, opens the shop through it and
        /// returns its component. initialProgress is set after opening and is read later, when
        /// afterStart runs.
        /// </summary>
        public static ShopMenu CreateFrom(string from, MenuManager menuManager=null, float initialProgress = 0f)
        {
            if (menuManager == null) menuManager=GameObject.FindObjectOfType<MenuManager>();
            var shop = menuManager.OpenMenu<ShopMenu>().GetComponent<ShopMenu>();
            shoppingFrom = from;
            shop.initialProgress = initialProgress;
            return shop;
        }

        void Start()
        {

            if (gameObject.gameObject) StartCoroutine("StartingCoroutine");
        }

        IEnumerator StartingCoroutine()
        {
            // Without prices the list is built at once from what is available, while
            // CheckProductsReady polls and builds it again once prices come in.
            if (!ShopHandler.Instance.pricesAquired)
            {
                ShopHandler.Instance.Init();
                yield return new WaitForSeconds(0.1f);
                attempts = 0;
                triedToReInitShopHandler = false;
                StartCoroutine("CheckProductsReady");
                afterStart();
            }
            else afterStart();
        }

        IEnumerator CheckProductsReady()
        {
            // Polls once a second by starting a new copy of itself each time. While offline it
            // waits without counting; while online it counts up to 100 attempts, about 100
            // seconds, then restarts StartingCoroutine, which calls Init again and resets the
            // count.
            if (ShopHandler.Instance.pricesAquired)
            {
                // A later afterStart call only builds the list again: the back button listeners and
                // the visit event come from the first.
                afterStart();
                if (triedToReInitShopHandler)SingletonMonoBehaviour<SoundManager>.Instance.ArsenaReclick(1f);
            }
            else
            {
                yield return new WaitForSeconds(1f);
                if (!InternetChecker.InternetIsON)
                {
                    StartCoroutine("CheckProductsReady");
                }
                else
                {
                    if (!triedToReInitShopHandler)
                    {
                        // Only the first online poll that finds no prices sets up the purchase
                        // callbacks again and shows a popup; the flag stops repeats until
                        // StartingCoroutine resets it.
                        ShopHandler.Instance.SetupPurchaseCallbacks();
                        Debug.Log("<color=yellow> попытка ре-инициализировать ShopHandler</color>");
                        DSPopup.CreateSystem("Shop Menu", "Попытка ре-инициализировать ShopHandler", false);
                        triedToReInitShopHandler = true;
                    }
                    attempts++;
                    if (attempts < 100)
                    {
                        StartCoroutine("CheckProductsReady");
                    }
                    else
                    {
                        StartCoroutine("StartingCoroutine");
                    }
                }
                
            }
            
        }

        void afterStart()
        {
            if (!started)
            {
                backButton.onClick.AddListener(OnBackButtonClicked);
                altBackButton.onClick.AddListener(OnBackButtonClicked);
            }
            
            // Cached for Update, which divides drag deltas by it to turn screen pixels into canvas
            // units.
            canvasScaleFactor = canvas.scaleFactor;

            checkSpecialOffers();
            addStoreItems();
            SharedPanel.Instance.setVisibleForArsenalButton(false, true, 0f, 0.05f, true);
            SharedPanel.Instance.setVisibleForMoneyBars(true, true, 0f, true);
            if (!started) DOVirtual.DelayedCall(0.1f, sendAnalyticEvent).SetTarget(this);
            started = true;

            moveInitial();
        }

        /// <summary>
        /// Squares the progress into a starting velocity that Update then decays: 0.5 gives 28.75
        /// and 1 gives 115.
        /// </summary>
        void moveInitial()
        {
            delta = initialProgress * initialProgress*115f;
        }

        void sendAnalyticEvent()
        {
            AlvoRo.Analytics.AnalyticsWrapper.Instance.LogEvent("Shop_Visit", new Dictionary<string, object> { { "shop_from", shoppingFrom } }, true, true);
        }

        /// <summary>
        /// Collects the children before destroying any. Destroy takes effect at the end of the
        /// frame, so the old rows stay until then.
        /// </summary>
        void clearTransform(Transform t)
        {
            List<GameObject> children = new List<GameObject>();
            foreach (Transform child in t) children.Add(child.gameObject);
            children.ForEach(child => Destroy(child));
        }

        /// <summary>
        /// When prices are missing or the device is offline it returns before clearing, which
        /// leaves any offers from an earlier build in place.
        /// </summary>
        void checkSpecialOffers()
        {
            Debug.Log("<color=pink>checkSpecialOffers</color>");
            if (!ShopHandler.Instance.pricesAquired || !InternetChecker.InternetIsON) return;


            var unlockedOffers = Mercenaries.Instance.GetAllUnlocked();
            
            clearTransform(specialOffers);
            specialOffers.sizeDelta = new Vector2(specialOffers.sizeDelta.x, 0f);

            foreach (var m in unlockedOffers)
            {
                // DeltaScout is never offered; every other unlocked mercenary's offer is marked as
                // viewed, even when no row is shown for it.
                if (m.Type == Mercenarie.MercType.DeltaScout) continue;
                Mercenaries.Instance.ViewOffer(m.Type);

                if (Timers.Instance.IsFreshlyUnlocked(m.Type))
                {
                    if (Timers.Instance.timeLeftFresh(m.Type).TotalSeconds>0) createSpecialOffer(m.Type);
                }
            }
            // Pushes the product grid below the offer rows: two offers are 172 high, so the grid
            // starts 172 lower.
            storeItems.anchoredPosition = Vector2.down * specialOffers.sizeDelta.y;
        }

        Object specialOfferPrefab;
        public System.Action OnClose = null;

        ShopOffer createSpecialOffer(Mercenarie.MercType mType)
        {
            // The prefab is loaded from Resources on first use and cached for later offers.
            if(specialOfferPrefab==null) specialOfferPrefab = Resources.Load("Prefabs/ShopOffer");
            GameObject shopOffer = Instantiate(specialOfferPrefab as GameObject);
            shopOffer.transform.SetParent(specialOffers);
            shopOffer.transform.localScale = Vector3.one;
            shopOffer.transform.localPosition = Vector3.zero;
            // Each offer row adds 86 to the offers height, and refresh takes the same 86 off,
            // moving the product grid up to match.
            specialOffers.sizeDelta += Vector2.up * 86;

            ShopOffer so = shopOffer.GetComponent<ShopOffer>();
            so.keyWord = mType.ToString();
            var info = Offers.Instance.GetOfferInfoByMercType(mType);
            so.price.text = ShopHandler.Instance.GetProductCost(info.inapp);
            so.refresh = () => {
                specialOffers.sizeDelta -= Vector2.up * 86;
                storeItems.anchoredPosition = Vector2.down * specialOffers.sizeDelta.y;
            };
            return so;
        }

        void addStoreItems()
        {
            List<ProductDescription> productDescriptions = Store.Instance.GetProducts();

            clearTransform(storeItems);
            storeItems.anchoredPosition = Vector2.down * specialOffers.sizeDelta.y;

            shopItems = new List<ShopItem>();

            string productKeys = "";

            for (int i = 0; i < productDescriptions.Count; i++)
            {
                var pd = productDescriptions[i];
                // A product is left out only when it is presented, prices are missing and there is
                // no network.
                if (Store.isPresented(pd.inapp) && !ShopHandler.Instance.pricesAquired && Application.internetReachability == NetworkReachability.NotReachable) continue;

                ShopItem shopItem = createShopItem();
                productKeys += "shop." + pd.key + "\n";
                shopItem.setProductInfo(pd);
                shopItems.Add(shopItem);
                shopItem.clickAction = () => Debug.Log("shopitem " + shopItem);
            }

            Debug.Log(productKeys);
            var storage = storeItems.GetComponent<GridLayoutGroup>();
            lineHeight = storage.cellSize.y;
            space = storage.spacing.y;
            // Uses one row per two items (a last single item takes a row of its own), less two
            // visible rows. For example, 10 items with 96 height and 8 spacing give 312. Fewer
            // than 4 items give zero or a negative height.
            contentHeight = (lineHeight + space) * ((shopItems.Count + 1) / 2 - 2);
            // Bottom scroll limit: the product overflow plus the offer rows above it.
            border = contentHeight + specialOffers.sizeDelta.y;

        }

        ShopItem createShopItem()
        {
            // Used when the serialized prefab is left unset; the loaded object is kept in the same
            // field.
            if (prefab==null) prefab = Resources.Load("Prefabs/ShopItem");
            GameObject shopItem = Instantiate(prefab as GameObject);
            shopItem.transform.SetParent(storeItems);
            shopItem.transform.localScale = Vector3.one;
            shopItem.transform.localPosition = Vector3.zero;
            return shopItem.GetComponent<ShopItem>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Hides the shop tutorial object each time the menu is enabled.
            tutorialShop.SetActive(false);

            AndroidInputManager.addEvent(OnBackButtonClicked);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            AndroidInputManager.removeEvent(OnBackButtonClicked);

        }

        /// <summary>
        /// Runs the scroll each frame. delta is a velocity: it is damped by 0.95 per frame, plus
        /// 0.8 beyond either end (0.76 in all), then added to the moving part's Y.
        /// </summary>
        void Update()
        {
            float y = movingPart.anchoredPosition.y;
            // Past one row from the last aligned position, it aligns again to the nearest row and
            // damps the velocity. With rows of 104 and a last position of 48, a Y of 230 aligns to
            // 208.
            if (Mathf.Abs(y - lastClickedPosition) > lineHeight + space)
            {
                lastClickedPosition = Mathf.Round(y / (lineHeight + space)) * (lineHeight + space);
                reclickArsenal();
            }

            // edge is 0 above the top (Y below zero), 1 past border, and 0.5 in between.
            float edge = 0.5f;
            if (y < 0) edge = 0f;
            if (y > border) edge = 1f;
            if (edge <= 0f || edge >= 1f)
            {
                delta *= 0.8f;
            }

            delta *= 0.95f;

            movingPart.anchoredPosition += new Vector2(0f, delta / canvasScaleFactor);

            if (!Input.GetMouseButton(0))
            {
                // Snapping runs only after release, while no tween is playing and the velocity has
                // slowed below 10 (a list stopped past an end has none left).
                if (mover==null || (mover != null && mover.IsPlaying() == false))
                {
                    if (Mathf.Abs(delta) < 10f)
                    {
                        if (edge <= 0f)
                        {
                            // Overscroll at the top tweens the first item back into place, taking
                            // a second per 200 units: a Y of -100 takes 0.5 seconds.
                            centerItem(shopItems[0], -y / 200f, Ease.InOutSine);
                            return;
                        }
                        else
                        {
                            if (edge >= 1)
                            {
                                // Past the bottom, border minus Y is negative, so this pulls the
                                // velocity back upward. With border 400 and Y 500, delta becomes
                                // about -6.7, which is above -100, so a 0.5 s tween moves the list
                                // to 380, 20 short of border.
                                delta += (border - y) / 15f;
                                if (delta > border - y) moveContentY(contentHeight - 20f + specialOffers.sizeDelta.y, Mathf.Max(0.4f, (Mathf.Abs(border - y) / 200f)), Ease.InOutSine);
                                return;
                            }
                        }
                    }
                }
            }

        }

        void CorrectVisibility()
        {
        }

        void KillMover()
        {
            if (mover != null)
            {
                mover.Kill();
                mover = null;
            }
        }

        void reclickArsenal()
        {
            // Damps the velocity by a factor of 0.65 each time a row is crossed or a centering
            // tween starts from far away.
            delta *= 0.65f;
        }

        /// <summary>
        /// Stops the velocity and tweens the moving part so the item's row sits at its local Y. The
        /// tween completes through KillMover, which clears mover so Update can snap again.
        /// </summary>
        public void centerItem(ShopItem item, float time = 0.25f, Ease ease = Ease.InOutCirc)
        {
            delta = 0;
            mover=movingPart.DOLocalMoveY(-item.y - lineHeight/2f, time).SetEase(ease).SetTarget(gameObject).OnComplete(KillMover);
            // Damps only when the start is more than two spacings from the item.
            if (Mathf.Abs(movingPart.anchoredPosition.y + item.y) > space * 2) reclickArsenal();
        }

        public void moveContentY(float y, float time = 0.25f, Ease ease = Ease.InOutCirc)
        {
            delta = 0;
            mover=movingPart.DOLocalMoveY(y, time).SetEase(ease).SetTarget(gameObject).OnComplete(KillMover);
        }

        float delta;

        public void OnDrag(PointerEventData data)
        {
            // While dragging, the velocity is the pointer's movement in the last frame, so the
            // list follows the pointer. The final value on release becomes the fling speed.
            delta = data.delta.y;
        }

        public void OnPointerDown(PointerEventData data)
        {
            // A touch stops any fling in progress.
            delta = 0f;
        }
        public void OnBeginDrag(PointerEventData data)
        {
            // Kills every tween targeted at this object; the delayed analytics call is targeted at
            // the component, so it still fires.
            DOTween.Kill(gameObject);
            if (mover != null && mover.IsPlaying())
            {
                mover.Kill();
                mover = null;
            }
        }
        public void OnEndDrag(PointerEventData data)
        {
            // Clearing mover lets Update's snapping run again after release.
            mover = null;
        }

        float contentHeight;
        float border;
        Tweener mover;
        float checkDistance;

        private void OnBackButtonClicked()
        {
            menuManager.CloseMenu<ShopMenu>();
            // OnClose runs after the menu is closed, if a caller has set it.
            if (OnClose != null) OnClose();
        }
    }
}
