/*
 * Drives one mercenary card in the UI. Init fills the sprites, caption, bars and level from a
 * Mercenarie, plays a short scale pulse, and then calls ResetCoroutines. ResetCoroutines restarts
 * the boost-timer loops and runs UpdateStatus, which uses Timers to decide whether the mercenary
 * is alive and shows or hides the fight, heal, timer and boost controls to match. While the
 * mercenary is dead, a per-second loop refreshes the respawn countdown and the heal price, and
 * calls Init again once the countdown reaches zero. The info button spawns a card-back prefab and
 * flips the cover away; the rewarded-ad buttons subscribe a handler to AdsManager and restart the
 * loops when the ad finishes. Every tween is targeted at the card's gameObject, so
 * DOTween.Kill(gameObject) on click, disable and destroy stops them all together.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;

namespace AlvoRo
{
    public class MercenarieCard : MonoBehaviour, IPointerDownHandler, IEventSystemHandler, IPointerUpHandler, IPointerClickHandler {

        /// <summary>
        /// Duration of the cover flip in infoClicked. It is also the delay before the cover and
        /// fight button grow back after the card back is clicked.
        /// </summary>
        public static float rotationTime = 0.15f;

        [SerializeField]
        private Image cover;
        [SerializeField]
        private Image mainImage;
        [SerializeField]
        private Text caption;
        [SerializeField]
        private NymericBar healthBar;
        [SerializeField]
        private NymericBar axeBar;
        [SerializeField]
        private SpriteHolder mercenariesSpriteHolder;
        [SerializeField]
        private SpriteHolder mercenarieCardsHolder;
        [SerializeField]
        private SpriteHolder ranksHolder;
        [SerializeField]
        private SpriteHolder spriteHolder;
        [SerializeField]
        private RectTransform levelBar;
        [SerializeField]
        private Image rankImage;
        [SerializeField]
        private ProgressBar progressBar;
        [SerializeField]
        private Image infoButtonImage;
        [SerializeField]
        private Button fightButton;
        [SerializeField]
        private RectTransform healBlock;
        [SerializeField]
        private UpgradeButton healButton;
        [SerializeField]
        private TimeBoostButtonBig speedUpButton;
        [SerializeField]
        private TimeBoostButtonBig doubleExpButton;
        [SerializeField]
        private RectTransform timeBar;
        [SerializeField]
        private Image ownFade;
        [SerializeField]
        private RectTransform killButton;
        //callbacked
        public Action OnClose;

        //location info
        private Mercenarie currentMercenarie;
        public int index;

        RectTransform rectT;
        /// <summary>
        /// Invoked by OnPointerClick before the card's tweens are killed.
        /// </summary>
        public Action clickAction;

        /// <summary>
        /// When true, the fight button, heal block and timer bar stay hidden, and the health bar is
        /// shown even for a dead mercenary.
        /// </summary>
        private bool explorerMode = false;

        private Text timerText;
        private Button fadeButton;

        [SerializeField]
        private UnityEngine.Object mercenarieCardBackPrefab;

        /// <summary>
        /// Flipped between ":" and " " on every updateTimer tick, so the colon in the countdown
        /// blinks once per second.
        /// </summary>
        private string separator = " ";
        /// <summary>
        /// Holds the price from the latest priceBySeconds call. HealPressed checks DNA against this
        /// cached value, so it reflects the last timer refresh.
        /// </summary>
        private int currentPrice = 1;

        private bool _touchable = true;

        private List<PerkLine> perkLines;


        /// <summary>
        /// Restores the cover and fight button to full size after infoClicked has shrunk them.
        /// </summary>
        public void reset()
        {
			cover.transform.localScale = new Vector3(1, 1, 1);
			fightButton.transform.localScale = new Vector3(1, 1, 1);
        }

        /// <summary>
        /// Starts with the fade and kill button hidden; the hasOwnFade setter shows the fade again.
        /// </summary>
        void Awake()
        {
            ownFade.gameObject.SetActive(false);
            killButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Called again after a heal, a finished respawn, closing or upgrading on the card back,
        /// and a kill, so it rebuilds every displayed value from the mercenary. The sequence is
        /// paused before it is built and then restarted: 0.98 scale over 0.095 s, then back to 1, a
        /// 0.19 s pulse in total.
        /// </summary>
        public void Init(Mercenarie mercenarie, bool _explorerMode = false)
        {
			Sequence sequence = DOTween.Sequence();
			sequence.SetAutoKill(true);
			sequence.Pause();
			sequence.SetTarget(gameObject);

			sequence.Append(transform.DOScale(0.98f, 0.095f).SetTarget(gameObject));
            sequence.Append(transform.DOScale(1, 0.095f).SetTarget(gameObject));
			sequence.Restart(true, -1);


            currentMercenarie = mercenarie;

            explorerMode = _explorerMode;

            mainImage.sprite = mercenariesSpriteHolder.GetSprite("unit_" + mercenarie.Type.ToString().ToLower() + mercenarie.spriteIndex);
            mainImage.SetNativeSize();

            caption.text = LocalizationManager.Instance.Get("class." + currentMercenarie.Type.ToString().ToLower());

            healthBar.Init(currentMercenarie.Health.ToString(), Color.white);
            axeBar.Init(currentMercenarie.AxeDamage.ToString(), Color.white);
            levelBar.GetComponentInChildren<Text>().text = currentMercenarie.Level.ToString();

            // Marks a pending upgrade when the stored experience has reached the threshold; it
            // only picks the info button icon. At max level it is forced false and the progress
            // bar is hidden.
            bool haveLevels = currentMercenarie.ExpCurrent >= currentMercenarie.ExpToUpgrade; 

            if (currentMercenarie.Level >= Mercenarie.MaxLevel)
            {
                progressBar.gameObject.SetActive(false);
                haveLevels = false;
            }

            rankImage.sprite = ranksHolder.GetSprite("ch_" + currentMercenarie.Level.ToString());

            infoButtonImage.sprite = mercenarieCardsHolder.GetSprite(haveLevels ? "upgrade_button_i" : "card_mercenarie_button_i");

            if (rectT == null)
            {
                rectT = GetComponent<RectTransform>();
            }

            ResetCoroutines();

        }

        /// <summary>
        /// SetActive(true) comes first because a coroutine cannot be started on an inactive object.
        /// If the object was inactive, SetActive fires OnEnable, which runs this method once more
        /// before it continues. StopAllCoroutines then clears the earlier round, so each timer loop
        /// and the respawn countdown exist only once afterwards.
        /// </summary>
        void ResetCoroutines()
        {

            //first enable gameobject if it's disabled
            gameObject.SetActive(true);
            StopAllCoroutines();
            // Started by name, the same way each loop restarts itself every second.
            StartCoroutine("checkSpeedUpTimer");
            StartCoroutine("checkDoubleExpTimer");

            UpdateStatus();
        }

        void OnEnable()
        {
            ResetCoroutines();
        }

        /// <summary>
        ///     Update button states
        /// </summary>
        void UpdateStatus()
        {

            //early return if something wrong
            if (currentMercenarie == null) return;

            // Alive state comes from Timers, not from the Mercenarie object. Fight needs alive,
            // not explorer mode and touchable. Heal block and timer need dead and not explorer
            // mode. The boost buttons need touchable plus internet: double experience when alive,
            // speed-up when dead.
            bool isAlive = Timers.Instance.isMercAlive(currentMercenarie.Type);

            fightButton.gameObject.SetActive(isAlive && !explorerMode && _touchable);
            healBlock.gameObject.SetActive(!isAlive && !explorerMode);
            timeBar.gameObject.SetActive(!isAlive && !explorerMode);
            
            healthBar.gameObject.SetActive(isAlive || explorerMode);
            var hasInternet = _touchable && InternetChecker.InternetIsON;
            doubleExpButton.gameObject.SetActive(isAlive && hasInternet);
            speedUpButton.gameObject.SetActive(!isAlive && hasInternet);

            if (currentMercenarie.Level < Mercenarie.MaxLevel)
            {
                // Experience is read from the Mercenaries registry for this type and drawn against
                // the cached mercenary's ExpToUpgrade.
                int currentExp = Mercenaries.Instance.GetExpCurrentForMercType(currentMercenarie.Type);
                progressBar.Init(currentExp, currentMercenarie.ExpToUpgrade, "K", 1000f, true);
            }

            healButton.enableIcon(!isAlive);

            //if alive - all is done
            if (isAlive)
            {
                healButton.enableIcon(false);

            }else{

                // Caches the timer label; updateTimer writes to it, so it must be fetched before
                // the countdown coroutine starts.
                timerText = timeBar.GetComponentInChildren<Text>();

                int secondsLeft = Timers.Instance.secondsTillRespawn(currentMercenarie.Type);

                Debug.Log("наемник мертв. секунд до восстановления : "+secondsLeft );

                timerText.text = getTimeStringBySeconds(secondsLeft, separator, true);

                // The countdown keeps running until respawn or until ResetCoroutines stops it.
                StartCoroutine(updateTimerCoroutine());

                healButton.enableIcon(true);
                healButton.setText(priceBySeconds(secondsLeft).ToString());

            }

            // Cover sits 30 units up while touchable and at 0 otherwise.
            updatePosition(_touchable);

        }

        /// <summary>
        /// Waits one second, then rereads the remaining time from Timers. At zero it calls Init,
        /// whose ResetCoroutines stops this chain and shows the alive state. Otherwise it refreshes
        /// the label and price and yields on a fresh copy of itself, so each tick nests one level
        /// deeper until the chain is stopped.
        /// </summary>
        IEnumerator updateTimerCoroutine()
        {
            yield return new WaitForSeconds(1.0f);
            int secondsLeft = Timers.Instance.secondsTillRespawn(currentMercenarie.Type);
            if (secondsLeft <= 0) {
                Init(currentMercenarie);
                yield break;
            }
            updateTimer(secondsLeft);
            yield return StartCoroutine(updateTimerCoroutine());
        }

        /// <summary>
        /// Toggles the separator before formatting, so the label alternates between forms such as
        /// "04:10" and "04 10".
        /// </summary>
        void updateTimer(int seconds){

            if (separator == ":")
                separator = " ";
            else
                separator = ":";

            timerText.text = getTimeStringBySeconds(seconds, separator, true);

            healButton.setText(priceBySeconds(seconds).ToString());

        }

        /// <summary>
        /// Charges one unit for each started 300-second block. Example: 650 s gives 650/300 = 2.17,
        /// floored to 2, plus 1 = 3. Any time from 0 to 299 s costs 1.
        /// </summary>
        int priceBySeconds(int seconds) {
            currentPrice = Mathf.FloorToInt(seconds / 300f) + 1;
            return currentPrice ;
        }

        /// <summary>
        /// An empty sep is replaced by ":" for even seconds and " " for odd ones. Under a minute:
        /// 45 s gives "00" + sep + "45". Under an hour: 125 s gives "02" + sep + "05". With hours,
        /// sep only goes before the seconds: 3725 s with full gives "01:02" + sep + "05", and
        /// without full "01:02". Hours come from TotalHours, so 90000 s shows "25:00".
        /// </summary>
        public static string getTimeStringBySeconds(int seconds, string sep = "", bool full=  false)
        {
            TimeSpan t = TimeSpan.FromSeconds(seconds);



            if (sep == "") {
                sep = seconds % 2 == 0 ? ":" : " ";
            }

            string str = "";
            if (Mathf.Floor((float)t.TotalMinutes) < 1)
            {
                str = string.Format("00"+sep+"{0:00}", t.TotalSeconds);
            }
            else if (Mathf.Floor((float)t.TotalHours) > 0)
            {
                if (!full)
                {
                    str = string.Format("{0:00}:{1:00}", Mathf.FloorToInt((float)t.TotalHours), t.Minutes);
                }
                else
                {
                    str = string.Format("{0:00}:{1:00}"+sep+"{2:00}", Mathf.FloorToInt((float)t.TotalHours), t.Minutes, t.Seconds);
                }         
            }
            else
            {
                str = string.Format("{0:00}"+sep+"{1:00}", Mathf.FloorToInt(t.Minutes), t.Seconds);
            }

            return str;
        }


        /// <summary>
        /// Write-only. Showing the fade makes sure it has a Button: if one already exists it is
        /// left untouched; otherwise one is added and wired to altExit.
        /// </summary>
        public bool hasOwnFade
        {
            set {
                ownFade.gameObject.SetActive(value);

                if (value == false) return;

                fadeButton = ownFade.gameObject.GetComponent<Button>();              
                if (fadeButton != null) return;
                fadeButton = ownFade.gameObject.AddComponent<Button>();

                fadeButton.onClick.AddListener(altExit);
            }
        }

        /// <summary>
        /// Destroying the card runs OnDestroy, which detaches the ad handlers and invokes OnClose.
        /// </summary>
        public void altExit() {
            Destroy(gameObject);
        }

        /// <summary>
        /// Write-only. It also turns off raycasts on the cover and info icon, so a non-touchable
        /// card ignores taps on them. The fight button rule matches UpdateStatus.
        /// </summary>
        public bool touchable {
            set {

                _touchable = value;

                cover.raycastTarget = value;
                infoButtonImage.raycastTarget = value;
                progressBar.touchable = value;
                
                fightButton.gameObject.SetActive(value && !explorerMode && Timers.Instance.isMercAlive(currentMercenarie.Type));

                cover.GetComponent<RectTransform>().anchoredPosition = Vector2.up * 30 * (value? 1:0);
                infoButtonImage.gameObject.SetActive(value);

                updatePosition(value);
                

                // A non-touchable card drops its altExit back-handler and hides both boost
                // buttons, even with internet.
                if (!value) {
                    AndroidInputManager.removeEvent(altExit);
                    doubleExpButton.gameObject.SetActive(false);
                    speedUpButton.gameObject.SetActive(false);
                }

            }
        }

        void updatePosition(bool offset = true)
        {
            cover.GetComponent<RectTransform>().anchoredPosition = Vector2.up * 30 * (offset ? 1 : 0);
        }

        public void OnPointerDown(PointerEventData data)
        {
        }

        public void OnPointerUp(PointerEventData data)
        {
        }

        /// <summary>
        /// Killing the tweens targeted at the card stops any running pulse or flip after the click
        /// handler runs.
        /// </summary>
        public void OnPointerClick(PointerEventData data)
        {
            if (clickAction != null) {
                clickAction();
            }

			DOTween.Kill(gameObject);

        }

        /// <summary>
        ///     Click on info button. Open mercenarie card back.
        /// </summary>
        public void infoClicked()
        {

            // Both closeAction and upgraded rebuild the front through Init, the second with the
            // mercenary the card back passes in.
            MercenarieCardBack cardBack = createCardBack();      

            cardBack.closeAction = () => {
				Init(currentMercenarie);
            };


            // Hides the arsenal button until the card back's clickAction shows it again.
            SharedPanel.Instance.setVisibleForArsenalButton(false);		

            cardBack.Init(currentMercenarie);

			// The cover squeezes to zero width while stretching to ArsenalCard.extendedSize in
			// height. On completion the height snaps back to 1 while the width stays at 0, so the
			// front stays hidden until clickAction or reset restores it.
			cover.transform.DOScaleX(0, rotationTime).SetTarget(gameObject);

			cover.transform.DOScaleY(ArsenalCard.extendedSize, rotationTime).OnComplete(() => {
				cover.transform.localScale = new Vector3(0, 1, 1);
			}).SetTarget(gameObject);

			RectTransform fightButtonRect = fightButton.GetComponent<RectTransform>();
			fightButtonRect.DOScale(Vector3.zero, 0.1f).SetTarget(gameObject);

            // The delay of rotationTime lets the card back turn away first; then the cover returns
            // over rotationTime and the fight button over 0.15 s.
            cardBack.clickAction = () => {

                cover.transform.DOScale(Vector3.one, rotationTime).SetDelay(rotationTime).SetTarget(this.gameObject);
				fightButtonRect.DOScale(Vector3.one, 0.15f).SetDelay(rotationTime).SetTarget(this.gameObject);

                SharedPanel.Instance.setVisibleForArsenalButton(true);

            };

            cardBack.upgraded = (Mercenarie merc) => {
                Init(merc);
            };


            SoundManager.Instance.CardTouched();

        }

        /// <summary>
        /// Loads the card-back prefab from Resources once and keeps it in the field; later calls
        /// reuse it.
        /// </summary>
        public void PreHeat() {
            if (mercenarieCardBackPrefab == null) {
                mercenarieCardBackPrefab = Resources.Load("Prefabs/ArsenalCardBack");
            }
        }

        /// <summary>
        /// The card back is parented to this card's grandparent, at local origin and unit scale, so
        /// it is not a child of the card being flipped.
        /// </summary>
        MercenarieCardBack createCardBack()
        {

            PreHeat();

            GameObject card = UnityEngine.Object.Instantiate(mercenarieCardBackPrefab as GameObject);
            card.transform.SetParent(transform.parent.parent);
            card.transform.localScale = Vector3.one;
            card.transform.localPosition = Vector3.zero;

            return card.GetComponent<MercenarieCardBack>();
            
        }




        /// <summary>
        ///  Внутренняя кнопка. Запускает меню рейда для текущего наемника.
        /// </summary>
        public void FightPressed(){

            Debug.Log("Fight Pressed");
            // Closes any open RaidMenu before opening a new one. The menu gets the registry's
            // current mercenary of this type rather than the cached object.
            MenuManager.Instance.CloseMenu<RaidMenu>();
            (MenuManager.Instance.OpenMenu<RaidMenu>() as RaidMenu).SetMercenarie( Mercenaries.Instance.getCurrentMercenarieByType(currentMercenarie.Type) );

        }

        /// <summary>
        ///  Внутренняя кнопка. Мгновенно лечит наемника за ДНК, а если ДНК не хватает, открывает магазин.
        /// </summary>
        public void HealPressed()
        {

            // The button stays disabled while the shake plays, so repeated taps cannot queue
            // several shop openings; OpenShop, or a paid heal, re-enables it.
            healButton.enable(false);

            // Pays the price cached by the last timer refresh. After paying, the death time is
            // stored as DateTime.MinValue and Init rereads the alive state from Timers.
            if (DNAs.Instance.Value >= currentPrice)
            {
                DNAs.Instance.SpendDna(currentPrice, "MercenarieFastHeal");
                Timers.Instance.setLastDeathTime(currentMercenarie.Type, DateTime.MinValue);
                healButton.enable(true);
                Init(currentMercenarie);
            }
            else
            {
                SoundManager.Instance.MissAttack();
                SharedPanel.Instance.ShakeDnaBar();
				// Shakes 10 units horizontally for 0.25 s; the shop opens only after the shake
				// completes.
				healButton.GetComponent<RectTransform>().DOShakePosition(0.25f, new Vector3(10, 0, 0), 15, 0, false, true).OnComplete(() => {
                    OpenShop();
				}).SetTarget(gameObject);
            }

        }

        /// <summary>
        ///  Внутренняя кнопка. Показывает рекламу за двойной опыт.
        /// </summary>
        public void DoubleExpPressed()
        {

            // Input blocking and the hidden arsenal button stay in place until adEnded. Both ad
            // handlers are removed before this one is added, so a repeated press or a pending
            // speed-up request cannot leave two handlers firing on this card.
            AndroidInputManager.blockedManager = true;

            SharedPanel.Instance.setVisibleForArsenalButton(false, true);

            AdsManager.Instance.Clear();
            StopAllCoroutines();
            AdsManager.Instance.OnRewardedVideoEnded -= SpeedUpVideoEnded;
            AdsManager.Instance.OnRewardedVideoEnded -= DoubleExpVideoEnded;
            AdsManager.Instance.OnRewardedVideoEnded += DoubleExpVideoEnded;
            // All timer loops were stopped above; adEnded restarts them.
            AdsManager.Instance.ShowVideoAds(UnityAdsController.Placements.double_experience_rv);

        }


        /// <summary>
        ///  Внутренняя кнопка. Показывает рекламу за ускорение восстановления.
        /// </summary>
        public void SpeedUpPressed()
        {

            AndroidInputManager.blockedManager = true;

            SharedPanel.Instance.setVisibleForArsenalButton(false, true);

            AdsManager.Instance.Clear();
            StopAllCoroutines();
            AdsManager.Instance.OnRewardedVideoEnded -= DoubleExpVideoEnded;
            AdsManager.Instance.OnRewardedVideoEnded -= SpeedUpVideoEnded;
            AdsManager.Instance.OnRewardedVideoEnded += SpeedUpVideoEnded;
            AdsManager.Instance.ShowVideoAds(UnityAdsController.Placements.double_cloning_speed_rv);

        }

        /// <summary>
        /// Результат просмотра рекламы за двойной опыт.
        /// </summary>
        private void DoubleExpVideoEnded(bool isSuccess)
        {
            // A successful view records the boost start time, and Timers derives the remaining
            // double-experience time from it.
            if (isSuccess)
            {
                Timers.Instance.setDoubleExpStartTime(DateTime.Now);
                Audio.PlaySound("UI/boost", SingletonMonoBehaviour<SoundManager>.Instance.SoundVolume);
                AlvoRo.Analytics.AnalyticsWrapper.Instance.LogEvent ("Ad_Double_Exp");
            }

            adEnded(isSuccess);
        }

        /// <summary>
        /// Результат просмотра рекламы за ускорение восстановления.
        /// </summary>
        private void SpeedUpVideoEnded(bool isSuccess)
        {
            if (isSuccess)
            {
                // Records the speed-up start time, which checkSpeedUpTimer reads back as remaining
                // seconds.
                Timers.Instance.setSpeedUpStartTime(DateTime.Now);
                AlvoRo.Analytics.AnalyticsWrapper.Instance.LogEvent ("Ad_Cloning_Speed");
            }

            adEnded(isSuccess);
        }

        /// <summary>
        /// Shared tail of both ad results. It restores the panel button, unblocks input, and
        /// restarts the loops so a newly granted boost shows at once.
        /// </summary>
        private void adEnded(bool isSuccess)
        {
            if (isSuccess)
            {
                Audio.PlaySound("UI/boost", SingletonMonoBehaviour<SoundManager>.Instance.SoundVolume);
            }

            SharedPanel.Instance.setVisibleForArsenalButton(true);

            AndroidInputManager.blockedManager = false;

            ResetCoroutines();
        }

        /// <summary>
        /// Секундный цикл за отображением таймера на кнопке двойного опыта.
        /// </summary>
        IEnumerator checkDoubleExpTimer()
        {
            // Each pass reads the remaining seconds, sets the button's activated state, and ends
            // when none are left. Otherwise it shows the seconds, waits one second, and starts a
            // fresh copy by name; the current copy then finishes, so only one runs at a time.
            int doubleTimeLeft = Timers.Instance.doubleExpTimeLeft;

            doubleExpButton.activated = doubleTimeLeft > 0;

            if (doubleTimeLeft <= 0) yield break;

            doubleExpButton.SetSeconds(doubleTimeLeft);

            yield return new WaitForSeconds(1.0f);

            StartCoroutine("checkDoubleExpTimer");
        }

        /// <summary>
        /// Секундный цикл за отображением таймера на кнопке ускорения восстановления.
        /// </summary>
        IEnumerator checkSpeedUpTimer()
        {
            // Same one-second, self-restarting pattern as the double-experience loop, for the
            // speed-up boost.
            int speedTimeLeft = Timers.Instance.speedTimeLeft;

            bool timeLeft = speedTimeLeft > 0;
            speedUpButton.activated = timeLeft;

            if (!timeLeft) yield break;

            Timers.Instance.cacheUpTimeNow();
            speedUpButton.SetSeconds(speedTimeLeft);

            yield return new WaitForSeconds(1.0f);

            StartCoroutine("checkSpeedUpTimer");
        }

        /// <summary>
        /// DEBUG : Press kill button.
        /// </summary>
        public void KillPressed()
        {
            // Records the death as happening now, then refreshes the buttons; the dead-state
            // branch starts a countdown.
            Timers.Instance.setLastDeathTime(currentMercenarie.Type, DateTime.Now);
            UpdateStatus();
        }

        /// <summary>
        /// Re-enables the heal button and opens the shop
        /// </summary>
        void OpenShop(){

            // Re-enables the heal button that HealPressed disabled. The arsenal button is shown
            // again only when the shop closes.
            healButton.enable(true);

            ShopMenu m = ShopMenu.CreateFrom("MercenarieCardUpgrade");

            m.OnClose = ()=> { 
                SharedPanel.Instance.setVisibleForArsenalButton(true);
            };

        }


        /// <summary>
        /// Stops this card's tweens; Unity halts the coroutines on disable by itself, and OnEnable
        /// restarts them.
        /// </summary>
        void OnDisable()
        {
			DOTween.Kill(gameObject);
        }

        void OnDestroy()
        {

            // Detaching both handlers keeps AdsManager from calling into a destroyed card.
            AdsManager.Instance.Clear();

            AdsManager.Instance.OnRewardedVideoEnded -= SpeedUpVideoEnded;
            AdsManager.Instance.OnRewardedVideoEnded -= DoubleExpVideoEnded;
           
            StopAllCoroutines();
            if (OnClose != null) OnClose();
			DOTween.Kill(gameObject);
        }


        /// <summary>
        /// Loads the shared PerkLine prefab once and destroys any earlier lines before building new
        /// ones. It creates two lines, one per perk index.
        /// </summary>
        public void addPerkLines() {

            if (MercenarieCard.prefab == null)
            {
                MercenarieCard.prefab = Resources.Load("Prefabs/PerkLine");
            }

            if (perkLines != null) { 
                foreach(PerkLine pl in perkLines)
                {
                    Destroy(pl.gameObject);
                }
            }
            perkLines = new List<PerkLine>();

            RectTransform cardRect = cover.GetComponent<RectTransform>();

            for (int i = 1; i <= 2; i++) {
				GameObject obj = UnityEngine.Object.Instantiate(prefab) as GameObject;      
                obj.transform.SetParent(transform);
                PerkLine perkLine = obj.GetComponent<PerkLine>();
                perkLines.Add(perkLine);
                RectTransform rect = obj.GetComponent<RectTransform>();
				rect.localScale = Vector3.one;
				// Target y is -(55 + 30·i): -85 for the first line and -115 for the second. Each
				// starts 140 lower and slides up over 0.25 s, with delays of 0.1 s and 0.2 s.
				Vector2 targetPosition = Vector2.down * (55 + i * 30);
				rect.anchoredPosition = targetPosition + Vector2.down * 140;
				rect.DOLocalMove(targetPosition, 0.25f).SetDelay(i * 0.1f).SetTarget(this.gameObject);
                perkLine.setSpriteName("perk_"+currentMercenarie.Type.ToString().ToLower()+i);
                perkLine.setDesc(LocalizationManager.Instance.Get("perk."+currentMercenarie.Type.ToString().ToLower()+i+".desc"));
            }
			// Lowers the cover to y 20 over ArsenalCard.rotationTime while the perk lines slide
			// in.
			cardRect.DOAnchorPosY(20, ArsenalCard.rotationTime).SetTarget(this.gameObject);
              
        }


        /// <summary>
        /// Static, so every card shares the one PerkLine prefab that addPerkLines loads.
        /// </summary>
        public static UnityEngine.Object prefab;

    }
}
