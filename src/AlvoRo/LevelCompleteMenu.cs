/*
 * Runs the end-of-level screen in two stages, tracked by currentState. Start and ProcessShowMenu
 * show the stats. The first continue press runs ProcessShowRewards, where ProcessAnimateReward
 * fills generatedItems with one item type per slot and spins the slots. Each slot click runs
 * ProcessShowSelectedReward, which appends the slot to clickedSlots and a drawn item to finalItems
 * at the same index; the reroll button then offers another pick through a rewarded video, or for 2
 * DNA when one item is left. The next continue press runs ProcessHideMenu, which grants the picks
 * in step, ends the session and opens the world map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Linq;
using AlvoRo.Analytics;

namespace AlvoRo
{
    public class LevelCompleteMenu : CommonEndRaidMenu
    {
        [SerializeField]
        private Button continueButton;

        [SerializeField] private Button rerollButton;

        [SerializeField]
        private GameObject content;

        [SerializeField]
        private Image shine;

        [SerializeField]
        private Image title;

        [SerializeField]
        private SpriteHolder titleSpHolder;

        [SerializeField]
        private Text spinCaption;

        [SerializeField]
        private GameObject rewardSlotsGroup;

        [SerializeField]
        private List<LevelCompleteSlot> rewardSlots;

        [SerializeField]
        private RaidStatsGroup raidStatsGroup;

        [SerializeField]
        private Sprite nextLevelSprite;

        [SerializeField]
        private Sprite startMenuSprite;
        
        [SerializeField]
        private int analyticsTutorialLevel;

        [SerializeField] private RectTransform X2;
        [SerializeField] private Image rerollImage;
        [SerializeField] private Text rerollText;
        [SerializeField] private Sprite adSprite;
        [SerializeField] private Sprite dnaSprite;

        private AdsManager adsManager;
        private ScreenManager screenManager;

        private MenuState currentState;

        private int goldboxChance;
        public void SetGoldboxChance(int chance){
            goldboxChance = chance;
        }

        private RaidData raidData;
        
        private enum MenuState
        {
            ShowStats,
            ShowReward
        }

        private void Start()
        {
            SharedPanel.Instance.setVisibleForMoneyBars(false, true, 0f, false);
            SharedPanel.Instance.setVisibleForArsenalButton(false, true, 0.0f, 0.05f, true);
            rerollButton.gameObject.SetActive(false);
            // The title sprite is looked up by "level_complete_" plus the lowercased current
            // language, so the holder needs one entry per supported language.
            title.sprite = titleSpHolder.GetSprite("level_complete_" + Singleton<LocalizationManager>.Instance.CurrentLang.ToString().ToLower());
            title.SetNativeSize();

            // Must come before SendAnalytics, which passes raidData to LevelEndEvent.
            raidData = GameManager.Instance.GetRaidData();
            Debug.Log("RaidData : " + raidData);

            SendAnalytics();

            adsManager = blackboard.GetObject<AdsManager>();
            screenManager = blackboard.GetObject<ScreenManager>();

            // Created here because ProcessAnimateReward, the reroll check and
            // getNextRandomGeneratedItem all read generatedItems without a null check.
            generatedItems = new  List<IngameItem.ItType>();
            foreach (var slot in rewardSlots)
            {
                slot.OnSlotClicked += OnRewardSlotClicked;
            }
            SingletonMonoBehaviour<SoundManager>.Instance.LevelComplete();

            currentState = MenuState.ShowStats;

            StartCoroutine(ProcessShowMenu());

            Singleton<Quests>.Instance.RegisterEvent(Quest.QtType.PassSector);

            Singleton<AchievManager>.Instance.RegisterRaidComplete();

            // Runs after analytics has been sent; tutorialGoldboxes reads the value after this
            // increment for the rest of this menu's life.
            Singleton<PlayerProgressManager>.Instance.CurrentRaidId++;
            
            X2.gameObject.SetActive(false);

            // Achievement sync is deferred three seconds, after the raid-complete registration
            // above.
            DOVirtual.DelayedCall(3f, ()=> {
                Singleton<AchievManager>.Instance.SyncAchievs();
            });
        }

        public void OnContinueButtonClicked()
        {
                if (IsAnimationActive)
                {
                    return;
                }

                // In ShowStats a press opens the reward stage; ProcessShowRewards switches the
                // state to ShowReward, so the next press closes the menu.
                if(currentState == MenuState.ShowStats)
                {
                    StartCoroutine(ProcessShowRewards());
                }
                else
                {
                    StartCoroutine(ProcessHideMenu());
                }
        }

        public void OnRerollButtonClicked() {
            if (IsAnimationActive)
                return;
            
            // With three generated items, one earlier pick gives 1 < 2 and takes the video path;
            // after two picks 2 < 2 fails and the DNA path is used.
            if (clickedSlots.Count < generatedItems.Count-1) {
                Debug.Log("<color=yellow> not </color> last slot");
                // Locks every slot, blocks Android input until RewardedVideoEnded and stops this
                // menu's running coroutines before the ad plays.
                foreach (var slot in rewardSlots) {
                    slot.IsAnimationActive = true;
                }
                AndroidInputManager.blockedManager = true;
                AdsManager.Instance.Clear();
                StopAllCoroutines();
                // Removing the handler before adding it keeps one subscription even when the
                // button is pressed again on a later pick.
                AdsManager.Instance.OnRewardedVideoEnded -= RewardedVideoEnded;
                AdsManager.Instance.OnRewardedVideoEnded += RewardedVideoEnded;
                AdsManager.Instance.ShowVideoAds(UnityAdsController.Placements.level_reward_rv);  
            } else {
                Debug.Log("<color=yellow>last slot</color>");
                // The DNA path does nothing unless dnaMode was set, which
                // ProcessShowSelectedReward does once exactly one generated item is unpicked.
                if (dnaMode) {
                    // Pays 2 DNA, then rolls each slot not yet picked and, half a second later,
                    // handles it as a click, so it goes through ProcessShowSelectedReward.
                    if (Singleton<DNAs>.Instance.Value >= 2) {
                        Singleton<DNAs>.Instance.SpendDna(2, "RewardRoll");
                        foreach (var slot in rewardSlots) {
                            slot.IsAnimationActive = true;
                            if (!clickedSlots.Contains(slot)) {
                                StartCoroutine(slot.ProcessRollSlot());
                                DOVirtual.DelayedCall(0.5f, () => OnRewardSlotClicked(slot));
                            }
                        }
                        rerollButton.gameObject.SetActive(false);
                    } else {
                        // Short of DNA: shows and shakes the DNA bar, then opens the shop after
                        // half a second; closing the shop sets IsAnimationActive to false.
                        SharedPanel.Instance.setVisibleForMoneyBars(true, false, 0f, true);
                        SharedPanel.Instance.ShakeDnaBar();
                        DOVirtual.DelayedCall(0.5f, () => ShopMenu.CreateFrom("RewardRoll", null, 0.75f).OnClose = () => IsAnimationActive = false);
                    }

                }
            }
        }

        private void RewardedVideoEnded(bool isSuccess)
        {
            // Input is unblocked on both outcomes; only a completed video gives another pick.
            AndroidInputManager.blockedManager = false;
            if (isSuccess) {
                // Because clickedSlots is no longer empty, ProcessAnimateReward keeps the existing
                // generatedItems and only re-presents the unpicked slots.
                StartCoroutine(ProcessShowRewards());
                Singleton<Analytics.AnalyticsWrapper>.Instance.LogEvent("AD_level_reward");
            }
        }

        private IEnumerator ProcessShowMenu()
        {
            IsAnimationActive = true;

            // The title starts at zero scale and grows to full size after the fade-out.
            title.transform.localScale = new Vector3(0f, 0f, 1f);
            HideContinueButton();
            raidStatsGroup.Init();
            rewardSlotsGroup.gameObject.SetActive(false);
            rerollButton.gameObject.SetActive(false);

            // Setup between here and the fade-out happens while the screen is covered.
            yield return ProcessShowFade(startMenuSprite);

            shine.color = new Color(1f, 1f, 1f, 0f);
            shine.DOFade(1f, 0.9f).SetTarget(gameObject);

            // Reset to no rotation, then turned by the looping rotation tween below.
            shine.transform.localRotation = Quaternion.identity;
            // Turns the shine 180 degrees every 3.8 seconds without end; OnKill clears the field
            // so ProcessHideMenu kills only a live tween.
            shineTweener = shine.transform.DOLocalRotate(new Vector3(0f, 0f, 180f), 3.8f, RotateMode.Fast)
                .SetEase(Ease.Linear)
                .SetLoops(-1)
                .SetTarget(gameObject)
                .OnKill(()=>shineTweener = null);
            shine.gameObject.SetActive(false);

            yield return ProcessHideFade();

            var scaleAnimation = title.transform.DOScale(new Vector3(1f, 1f, 1f), 0.25f).SetTarget(gameObject);

            yield return scaleAnimation.WaitForCompletion();

            // Not awaited, so the continue button appears about a second later while the stats
            // panels are still animating.
            StartCoroutine(ShowOkButton());

            // Cleared before the stats panels run, so continue can be pressed while they are still
            // showing.
            IsAnimationActive = false;
            
            yield return StartCoroutine(raidStatsGroup.ShowPanels(raidData));
        }

        private IEnumerator ShowOkButton()
        {
            yield return new WaitForSeconds(1.0f);

            StartCoroutine(ProcessShowContinueButton());
        }

        private IEnumerator ProcessShowRewards()
        {
            IsAnimationActive = true;

            yield return ProcessShowFade(startMenuSprite);

            HideContinueButton();
            raidStatsGroup.Init();
            rewardSlotsGroup.gameObject.SetActive(true);
            spinCaption.color = new Color(1f, 1f, 1f, 0f);

            // From here a continue press hides the menu instead of reopening the rewards.
            currentState = MenuState.ShowReward;

            ProcessHideFade();

            yield return StartCoroutine(ProcessAnimateReward());

            IsAnimationActive = false;
            // Only slots that have not been picked become clickable again.
            foreach (var slot in rewardSlots) {
                if (!isClickedThisSlot(slot))
                    slot.makeClickable();
            }
        }

        /// <summary>
        /// True while CurrentRaidId is at most 2; then the second slot is forced to a gold box,
        /// every pick yields a gold box, and no reroll is offered.
        /// </summary>
        bool tutorialGoldboxes {
            get{
                return Singleton<PlayerProgressManager>.Instance.CurrentRaidId <= 2;
            }
        }
        
        private List<IngameItem.ItType> generatedItems;

        private DG.Tweening.Tweener shineTweener;

        /// <summary>
        /// Draws a random item type and recurses until it draws one not yet in generatedItems, so
        /// Items must hold more distinct types than generatedItems already has.
        /// </summary>
        IngameItem.ItType generateSlotItem {
            get{
                IngameItem.ItType result = Singleton<Items>.Instance.GetRandomItem().Type;
                if (generatedItems.Contains(result))
                    return generateSlotItem;
                return result;
            }
        }

        private IEnumerator ProcessAnimateReward()
        {
            Debug.Log("ProcessAnimateReward");
            
            // Items are generated only on the first pass; after a pick the same generatedItems
            // stay, so rerolls draw from the original set.
            if (!isClickedSlot) {
                generatedItems.Clear();
                for (int i = 0; i < (rewardSlots.Count); i++) {
                    var currentSlot = rewardSlots[i];
                    currentSlot.IsAnimationActive = true;
                
                    IngameItem.ItType result;
                    // Outside the tutorial rule a roll has at most one gold box: once one is
                    // present, the remaining slots use generateSlotItem.
                    if (tutorialGoldboxes && i==1) {
                        result = IngameItem.ItType.Goldbox;
                    } else if (generatedItems.Contains(IngameItem.ItType.Goldbox)) {
                        result = generateSlotItem;
                    } else
                        result = UnityEngine.Random.Range(0, 100)  > goldboxChance ? generateSlotItem : IngameItem.ItType.Goldbox;
                    generatedItems.Add(result);
                    Debug.Log("<color=yellow> generated "+result+"</color>");
                    if (!isClickedThisSlot(currentSlot)) {
                        // The first argument grows with the slot index: 0.6, 1.2 and 1.8 for the
                        // first three slots.
                        StartCoroutine(currentSlot.ProcessRotateIcons((i+1)*0.6f, result));
                    }
                }

                SingletonMonoBehaviour<SoundManager>.Instance.SlotRotate(1.9f);
            } else {
                // On a reroll the slots are only reset in scale and the caption slides in from its
                // current y and gets a delayed vertical punch.
                foreach (var slot in rewardSlots)
                {
                    slot.resetScale();
                }
                spinCaption.rectTransform.DOAnchorPosY(spinCaption.rectTransform.anchoredPosition.y, 0.2f, true).From();
                spinCaption.transform.DOPunchScale(Vector3.up / 5, 0.4f, 1).SetDelay(1f);
            }

            if (!isClickedSlot) {
                // Three selection sounds 0.6 seconds apart, each played 0.15 seconds into its
                // interval, before the slots stop one by one in list order.
                for (int i = 0; i < 3; i++) {
                    DOVirtual.DelayedCall(0.15f, ()=>SingletonMonoBehaviour<SoundManager>.Instance.SlotSelected());
                    yield return new WaitForSeconds(0.6f);
                }

                foreach (var slot in rewardSlots)
                {
                    if (isClickedThisSlot(slot))
                        continue;
                    yield return StartCoroutine(slot.ProcessRollSlot());
                }
            }

            Tweener tweenerToWait = null;
            for (int i = 0; i < (rewardSlots.Count); i++)
            {
                var currentSlot = rewardSlots[i];
                if (isClickedThisSlot(currentSlot))
                    continue;
                // First pass gathers every unpicked slot at x = 0.
                var targetX = 0f;

                tweenerToWait = currentSlot.transform.DOLocalMoveX(targetX, 0.1f)
                    .SetTarget(gameObject);
            }
            // All moves last 0.1 seconds and start together, so waiting on the last one started
            // covers all of them.
            if (tweenerToWait!=null)
                yield return tweenerToWait.WaitForCompletion();
            yield return new WaitForSeconds(0.1f);
            for (int i = 0; i < rewardSlots.Count; i++)
            {
                var currentSlot = rewardSlots[i];
                if (isClickedThisSlot(currentSlot))
                    continue;
                // Second pass spreads them: index 0 goes to 38, index 1 to 0, index 2 to -38.
                var targetX = -38f*(i-1);

                tweenerToWait = currentSlot.transform.DOLocalMoveX(targetX, 0.1f)
                    .SetTarget(gameObject);
            }
            if (tweenerToWait!=null)
                yield return tweenerToWait.WaitForCompletion();

            var tweener = spinCaption.DOFade(1f, 0.1f).SetTarget(gameObject);
            yield return tweener.WaitForCompletion();
            foreach (var slot in rewardSlots)
            {
                if (isClickedThisSlot(slot))
                    continue;
                slot.makeClickable();
            }
            Debug.Log("Animations finished. Waiting for user's resounse");
        }

        private void OnRewardSlotClicked(LevelCompleteSlot clickedSlot)
        {
            // Each click starts its own coroutine; repeat clicks are held off only by the slots'
            // own IsAnimationActive flags.
            StartCoroutine(ProcessShowSelectedReward(clickedSlot));
        }

        /// <summary>
        /// Created on the first pick and kept in pick order; entry i pairs with finalItems[i] in
        /// ProcessHideMenu.
        /// </summary>
        private List<LevelCompleteSlot> clickedSlots;

        private void addClickedSlot(LevelCompleteSlot slot) {
            if (clickedSlots == null)
                clickedSlots = new List<LevelCompleteSlot>();
            clickedSlots.Add(slot);
        }
        
        private bool isClickedSlot {
            get{
                return clickedSlots !=null && clickedSlots.Count > 0;
            }
        }
        
        private bool isClickedThisSlot(LevelCompleteSlot slot) {
            return isClickedSlot && clickedSlots.Contains(slot);
        }
        
        /// <summary>
        /// Target point for the flying rewards, overwritten on each click, so every reward flies
        /// toward the last clicked slot.
        /// </summary>
        private float finalX;
        private float finalY;
        private List<IngameItem.ItType> finalItems;
        private void addFinalItem(IngameItem.ItType item) {
            if (finalItems == null)
                finalItems = new List<IngameItem.ItType>();
            Debug.Log("<color=cyan>adding item </color>"+item);
            finalItems.Add(item);
        }

        /// <summary>
        /// The item does not depend on which slot was clicked; in the tutorial it is always a gold
        /// box.
        /// </summary>
        IngameItem.ItType getNextRandomGeneratedItem() {
            IngameItem.ItType item  = tutorialGoldboxes ? IngameItem.ItType.Goldbox : generatedItems[UnityEngine.Random.Range(0, generatedItems.Count)];
            Debug.Log(generatedItems.Count +"  try:  "+item);
            // A repeat is replaced by the first unawarded entry from the start: generated [A, B,
            // C], awarded [A], random A gives B. If every entry is awarded, the repeat is
            // returned.
            if (finalItems != null && finalItems.Contains(item)) {
                for (int i = 0; i < generatedItems.Count; i++) {
                    var el = generatedItems[i];
                    Debug.Log("try2:"+ el);
                    if (!finalItems.Contains(el))
                        return el;
                }
            }
            return item;
        }
        
        private IEnumerator ProcessShowSelectedReward(LevelCompleteSlot clickedSlot)
        {
            spinCaption.color = new Color(1f, 1f, 1f, 0f);
            IsAnimationActive = true;
            // The target is the clicked slot shifted 16 units right, with its y converted into the
            // parent space by adding the group's y.
            finalX = clickedSlot.gameObject.transform.localPosition.x + 16f;
            finalY = rewardSlotsGroup.gameObject.transform.localPosition.y + clickedSlot.gameObject.transform.localPosition.y;
            // Drawn before addFinalItem, so the duplicate check sees only earlier awards.
            var result = getNextRandomGeneratedItem();
            addClickedSlot(clickedSlot);
            addFinalItem(result);

            foreach (var slot in rewardSlots)
            {
                slot.IsAnimationActive = true;
            }
            // Only the picked slots stay visible; blinking stops on all slots.
            foreach (var slot in rewardSlots)
            {
                if (!isClickedThisSlot(slot))
                    slot.HideSlot();
                slot.removeBlinking();
            }

            rerollText.text = "";
            yield return StartCoroutine(clickedSlot.ProcessSelectReward(finalItems.Last()));

            yield return ProcessShowContinueButton();

            // A reroll is offered only outside the tutorial, with internet, and while at least one
            // generated item is unpicked.
            if (!tutorialGoldboxes && InternetChecker.InternetIsON && clickedSlots.Count < generatedItems.Count) {
                rerollButton.gameObject.SetActive(true);
                // Exactly one item left switches the button to the DNA price; the caption comes
                // from the localized "ui.openmoredna" string with # turned into line breaks.
                if (clickedSlots.Count == generatedItems.Count-1) {
                    dnaMode = true;
                    rerollImage.sprite = dnaSprite;
                    rerollImage.SetNativeSize();
                    rerollText.text = "try again\nfor 2 DNA";
                    rerollText.text = String.Format(Singleton<LocalizationManager>.Instance.Get("ui.openmoredna"), 2.ToString());
                    rerollText.text = rerollText.text.Replace("#","\n");
                    SharedPanel.Instance.setVisibleForMoneyBars(true, true, 0f, false);
                } else {
                    // Otherwise the button starts 60 units lower and springs back to its y over
                    // half a second.
                    RectTransform rt = rerollButton.GetComponent<RectTransform>();
                    float yData = rt.anchoredPosition.y;
                    rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, yData - 60f);
                    rt.DOAnchorPosY(yData, 0.5f, true).SetDelay(0.1f).SetEase(Ease.OutBack);
                    // Either caption is chosen with even odds.
                    rerollText.text = Singleton<LocalizationManager>.Instance.Get(UnityEngine.Random.Range(0f, 1f) < 0.5f ? "ui.openmore" : "ui.openanother");
                }
            }

            IsAnimationActive = false;

            // Only the newest pick is examined here; the rewards themselves are granted in
            // ProcessHideMenu.
            if(finalItems.Last() == IngameItem.ItType.Goldbox) {
                Debug.Log("gold box"); 
                PlayerProfile.readyToShowRateWindow = true;
            } else {

                IngameItem item = Singleton<Items>.Instance.GetAll().First(it => it.Type == finalItems.Last());
                IngameItem.ItKind newItemKind = IngameItem.GetItemKind(item.Type);

                if (newItemKind == IngameItem.ItKind.Credits)
                {
                    SharedPanel.Instance.setVisibleForMoneyBars(true, true, 0f, false);
                }
                else if (newItemKind == IngameItem.ItKind.Ammo)
                {
                    // The arsenal button is set up with the weapon that uses the awarded ammo.
                    var wpType = getWpTypeFromAmmoType(item.GetAmmoType());
                    Weapon weapon = Singleton<WeaponsNew>.Instance.GetAll().First(w=>w.Type == wpType);
                    ArsenalButton.Instance.Init(weapon, null, null, true);
                }
            }
        }

        private IEnumerator ProcessHideMenu()
        {
            IsAnimationActive = true;
            rerollButton.gameObject.SetActive(false);
            HideContinueButton();

            // Picks are granted in the order they were made, pairing each slot with the finalItems
            // entry at the same index.
            for (int i = 0; i < clickedSlots.Count; i++)
            {
                var slot = clickedSlots[i];
                
                var finalItem = finalItems[i];
                Debug.Log("<color=yellow> slot "+slot.name+"</color>");
                if (finalItem == IngameItem.ItType.Goldbox) {
                    ++Singleton<GlobalInventory>.Instance.GoldBoxes;
                    slot.hideIcon();
                } else {
                    // The continue button is disabled and faded out as soon as any pick other than
                    // a gold box is granted.
                    continueButton.interactable = false;
                    foreach (var image in (continueButton.GetComponentsInChildren<Image>()))
                    {
                        image.DOFade(0f, 0.25f).SetTarget(gameObject);
                    }
                    slot.hideIcon();
                    Vector2 flyingPoint = Vector2.zero;
                    var canvas = SharedPanel.Canvas;
                    // The slot's world position is turned into a point on the shared canvas as the
                    // start of the flight.
                    var startPos = (Vector2)canvas.worldCamera.WorldToScreenPoint(slot.transform.position);
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.GetComponent<RectTransform>(), startPos, canvas.worldCamera, out flyingPoint);


                    IngameItem item = Singleton<Items>.Instance.GetAll().First(it => it.Type == finalItem);
                    IngameItem.ItKind newItemKind = IngameItem.GetItemKind(item.Type);

                if (newItemKind == IngameItem.ItKind.Credits || newItemKind == IngameItem.ItKind.Dna)
                {
                    SharedPanel.Instance.setVisibleForMoneyBars(true, true, 0f, false);
                        if (newItemKind == IngameItem.ItKind.Credits)
                        {
                            // Credits are added at once; the spawned coins only show the transfer.
                            Singleton<Credits>.Instance.Value += Singleton<Items>.Instance.GetMoneyValue(item.Type);
                            FlyingObjsManager.Instance.SpawnCredits(flyingPoint, new Vector2(finalX, finalY));
                        }
                        else
                        {
                            int dnaValue = Singleton<Items>.Instance.GetDnaValue(item.Type);
                            // DNA is added through setValue with the current value plus the item's
                            // DNA amount.
                            Singleton<DNAs>.Instance.setValue(Singleton<DNAs>.Instance.Value + dnaValue);
                            FlyingObjsManager.Instance.SpawnDna(flyingPoint, new Vector2(finalX, finalY), dnaValue);
                        }
                    }

                if (newItemKind == IngameItem.ItKind.Ammo)
                {
                    // Ammo is added first, so OnAmmoCntChanged receives the new total together
                    // with the amount gained.
                    Singleton<GlobalInventory>.Instance.AddAmmo(item.GetAmmoType(), Singleton<Items>.Instance.GetAmmoValue(item.Type));
                        ArsenalButton.Instance.OnAmmoCntChanged(Singleton<GlobalInventory>.Instance.GetAmmo(item.GetAmmoType()), Singleton<Items>.Instance.GetAmmoValue(item.Type));
                        FlyingObjsManager.Instance.SpawnAmmos(Singleton<Items>.Instance.GetAmmoValue(item.Type), flyingPoint, 
                            new Vector2(finalX, finalY), item.GetAmmoType());
                        SharedPanel.Instance.setVisibleForArsenalButton(true, true, 0f, 0.05f, false);
                        // Each ammo pick adds a quarter second before the next pick is granted.
                        yield return new WaitForSeconds(0.25f);
                }
                }    
                
            }
            yield return new WaitForSeconds(1.0f);
            
            // Fades to the next-level sprite; the session ends and the screens switch under the
            // fade.
            yield return ProcessShowFade(nextLevelSprite);

            // Built from raidData before EndSession runs.
            var mercenarieSpriteName = "unit_" + raidData.CurrentMerc.Type.ToString().ToLower() + raidData.CurrentMerc.spriteIndex;
            GameManager.Instance.EndSession();
            content.gameObject.SetActive(false);
            adsManager.IncreaseRaidCount();
            // Kills the endless shine rotation; OnKill sets shineTweener back to null.
            if (shineTweener != null)
                shineTweener.Kill();
            var worldMapScreen = screenManager.ActivateScreen<WorldMapScreen>() as WorldMapScreen;
            worldMapScreen.Init(WorldMapScreen.WorkMode.CompleteRaid, mercenarieSpriteName);

            MainMenu.lastMercenarie = raidData.CurrentMerc;
            menuManager.CloseMenu<LevelCompleteMenu>();
            IsAnimationActive = false;
        }

        private void SendAnalytics()
        {
            // Analytics is skipped when no manager exists, and any exception is logged so Start
            // continues.
            if (SingletonMonoBehaviour<AnalyticsManager>.Instance == null )
                return;
            try
            {
                SingletonMonoBehaviour<AnalyticsManager>.Instance.LevelEndEvent(true, raidData);
            }
            catch (Exception ex)
            {
                Debug.LogError("Level Complete Menu Analytics Failed. RaidData : " + raidData + " is null? Error.message : " + ex.Message);
            }
        }

        /// <summary>
        /// Maps an ammo type to the weapon the arsenal button shows; unlisted types fall back to
        /// ScoutAxe, as Melee does.
        /// </summary>
        Weapon.WpType getWpTypeFromAmmoType(IngameItem.AmmoType ammoType)
        {
            switch (ammoType)
            {
                case IngameItem.AmmoType.Melee:
                    return Weapon.WpType.ScoutAxe;
                case IngameItem.AmmoType.Fuel:
                    return Weapon.WpType.Chainsaw1;
                case IngameItem.AmmoType.PistolAmmo:
                    return Weapon.WpType.Pistol1;
                case IngameItem.AmmoType.Shrapnel:
                    return Weapon.WpType.Shotgun1;
                case IngameItem.AmmoType.ChaingunAmmo:
                    return Weapon.WpType.Chaingun1;
                case IngameItem.AmmoType.Rocket:
                    return Weapon.WpType.RocketLauncher1;
                case IngameItem.AmmoType.Plasma:
                    return Weapon.WpType.Bfg1;
                default:
                    return Weapon.WpType.ScoutAxe;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Unsubscribes so the ad manager's event no longer calls this destroyed menu.
            AdsManager.Instance.OnRewardedVideoEnded -= RewardedVideoEnded;
        }

        /// <summary>
        /// Set once one pick remains; makes the reroll button charge DNA instead of showing a
        /// video.
        /// </summary>
        private bool dnaMode;
    }
}
