/*
 * Runs the pre-raid slot screen. It rolls a random unlocked location and three monster types,
 * animates the slots and title while the roll runs, then derives an expected difficulty and room
 * count for that location. The roll and the paid-spin counter are kept in PlayerPrefs, so
 * reopening the menu restores the last result through InstSlots instead of rolling again in
 * ProcessSlots. isSlotsActive gates the spin, back and start handlers during the animation.
 * StartRaid packs the monsters, the adjusted location, the mercenary from SetMercenarie and the
 * level's bosses into RaidData, opens the world map and clears the saved roll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class RaidMenu : CommonMenu
    {
        [SerializeField]
        private SpriteHolder levelSpriteHolder;
        [SerializeField]
        private Button spinButton;
        [SerializeField]
        private Button backButton;
        [SerializeField]
        private Button altBackButton;
        [SerializeField]
        private Button startRaidButton;
        [SerializeField]
        private List<RaidContentSlot> slots;
        [SerializeField]
        private GameObject spin;
        [SerializeField]
        private GameObject start;
        [SerializeField]
        private Text levelCaption;
        [SerializeField]
        private Text spinCost;
        [SerializeField]
        private Image levelBackground;
        [SerializeField]
        private Image levelFade;
        [SerializeField]
        private Image windowBackground;
        /// <summary>
        /// Price of each paid re-roll, indexed by currentSpin; the last entry repeats for every
        /// later spin (see CurrentSpinCost).
        /// </summary>
        [SerializeField]
        private int[] repeatSpinCost;
        /// <summary>
        /// Window tint per location, indexed by locationId - 1 because location ids start at 1.
        /// </summary>
        [SerializeField]
        private Color[] roomColors;
        [SerializeField]
        private Image bossImage;
        [SerializeField]
        private RectTransform extraTransform;
        public Text debugText;

        /// <summary>
        /// True while a roll is being set up or animated; the button handlers return early while it
        /// is set, except StartRaid when forced.
        /// </summary>
        private bool isSlotsActive;
        private int locationId;
        /// <summary>
        /// Number of paid spins since the last raid start; persisted by Save and reset to 0 by
        /// StartRaid.
        /// </summary>
        private int currentSpin;
        private Mercenarie currentMerc;
        private ScreenManager screenManager;
        private AdsManager adsManager;
        /// <summary>
        /// Set by CountExpectedDifficulty and copied into RaidData when the raid starts.
        /// </summary>
        private int expectedDiff;
        /// <summary>
        /// Location fetched for locationId after CountExpectedDifficulty has written MinRooms and
        /// MaxRooms to it; handed to RaidData.
        /// </summary>
        private Location locationMod;
        /// <summary>
        /// Rolled monster types, one per slot; an empty list means no roll is stored, which makes
        /// Start roll a new one.
        /// </summary>
        private List<Monster.MnType> lastMonsters = new List<Monster.MnType>();
        private List<Monster> bosses;
        private MapEvent? mapEvent = null;

        /// <summary>
        /// Clamps the index to the last price: with prices {10, 20, 40} and currentSpin 5 the cost
        /// is 40.
        /// </summary>
        private int CurrentSpinCost
        {
            get
            {
                if (currentSpin < repeatSpinCost.Length)
                {
                    return repeatSpinCost[currentSpin];
                }
                else
                {
                    return repeatSpinCost[repeatSpinCost.Length - 1];
                }
            }
        }

        public void SetMercenarie(Mercenarie merc)
        {
            currentMerc = merc;
        }

        public void UpdateSlotMonsterNotification()
        {
            foreach (var s in slots)
            {
                s.UpdateMonsterNotification();
            }
        }

        private void Start()
        {
            extraTransform.gameObject.SetActive(false);
            bossImage.gameObject.SetActive(false);

            SharedPanel.Instance.setVisibleForMoneyBars(false, true, 0, false);
            SharedPanel.Instance.setVisibleForArsenalButton(false, true);

            screenManager = blackboard.GetObject<ScreenManager>();
            adsManager = blackboard.GetObject<AdsManager>();

            spinButton.onClick.AddListener(OnSpinButtonClicked);
            backButton.onClick.AddListener(OnBackButtonClicked);
            altBackButton.onClick.AddListener(OnBackButtonClicked);
            startRaidButton.onClick.AddListener(OnStartRaidButtonClicked);
            Load();
            Monsters.Instance.unlockMonsters1();
            Monsters.Instance.unlockMonsters2();
            Monsters.Instance.CheckConsistency();
            Loader.CheckConsistencyShort();
            // Slots are initialised before either branch below because both InstSlots and
            // ProcessSlots call into them.
            for (var i = 0; i < slots.Count; i++)
            {
                slots[i].Init(this, menuManager);
            }
            // A stored roll is restored as is, so closing and reopening the menu does not produce
            // a free re-roll.
            if (lastMonsters.Count > 0)
            {
                InstSlots();
            }
            else
            {
                StartCoroutine(ProcessSlots());
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            AndroidInputManager.addEvent(OnBackButtonClicked);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            AndroidInputManager.removeEvent(OnBackButtonClicked);
        }

        /// <summary>
        /// Rolls a new location and monster set, starts each slot's icon spin and the title
        /// shuffle, waits about 1.8 s, then shows the chosen location and enables the UI.
        /// </summary>
        private IEnumerator ProcessSlots()
        {
            spin.gameObject.SetActive(false);
            start.gameObject.SetActive(false);
            backButton.gameObject.SetActive(false);

            SharedPanel.Instance.setVisibleForMoneyBars(false, true, 0, false);
            SharedPanel.Instance.setVisibleForArsenalButton(false, true);

            // Blocks spin, back and start until InitUIElements clears it.
            isSlotsActive = true;

            levelFade.color = new Color(1, 1, 1, 1);
            windowBackground.color = new Color(1, 1, 1, 1);

            locationId = Locations.Instance.GetRandomUnlockedLocationIdConsideringWeightGen();

            lastMonsters.Clear();

            for (var i = 0; i < slots.Count; i++)
            {
                var m = Monsters.Instance.GetRandomUnlockedMonsterTypeConsideringWeightGen(PlayerProgressManager.Instance.CurrentRaidId);
                lastMonsters.Add(m);
                // Slot delays are 0.4, 1.0 and 1.6 s for three slots, so each stops within the 1.8
                // s title shuffle.
                StartCoroutine(slots[i].ProcessRotateIcons((i + 1) * 0.6f - 0.2f, m));
            }

            // Saving right after the roll keeps the result even if the menu is left before the
            // animation ends.
            Save();

            StartCoroutine(ProcessChangeTitle(1.8f));
            SoundManager.Instance.SlotRotate(1.8f);

            // Three 0.6 s waits measured in wall-clock time and polled once per fixed update, each
            // starting with a selection sound; together they match the 1.8 s shuffle.
            for (var i = 0; i < 3; i++)
            {
                SoundManager.Instance.SlotSelected();
                float waitTime = 0.6f;
                System.DateTime startTime = System.DateTime.Now;
                while ((System.DateTime.Now - startTime).TotalSeconds <= waitTime)
                {
                    yield return new WaitForFixedUpdate();
                }
            }

            levelCaption.text = LocalizationManager.Instance.Get("mission." + locationId + ".name");
            levelBackground.sprite = levelSpriteHolder.GetSprite("sector" + locationId + "_mini");
            windowBackground.DOColor(roomColors[locationId - 1], 0.25f);
            // The fade's completion also clears isSlotsActive, which InitUIElements below has
            // already done.
            levelFade.DOColor(new Color(levelFade.color.r, levelFade.color.g, levelFade.color.b, 0), 0.25f).OnComplete(()=> { isSlotsActive = false; });
            
            InitUIElements();
            Save();
        }

        /// <summary>
        /// Shows a restored roll immediately, with no animation and no new random choice.
        /// </summary>
        private void InstSlots()
        {
            spin.gameObject.SetActive(false);
            start.gameObject.SetActive(false);
            backButton.gameObject.SetActive(false);

            for (var i = 0; i < slots.Count; i++)
            {
                slots[i].SetMonster(lastMonsters[i]);
                slots[i].makeClickable(true);
            }

            levelCaption.text = LocalizationManager.Instance.Get("mission." + locationId + ".name");
            levelBackground.sprite = levelSpriteHolder.GetSprite("sector" + locationId + "_mini");
            windowBackground.color = roomColors[locationId - 1];
            levelFade.color = new Color(1, 1, 1, 0);
            
            InitUIElements();
        }

        /// <summary>
        /// The spin button appears only when credits cover the current spin cost;
        /// SuperUser.readyToStartRaid is raised once the UI is ready.
        /// </summary>
        private void InitUIElements()
        {
            spinCost.text = CurrentSpinCost.ToString();
            spin.gameObject.SetActive(Credits.Instance.Value >= CurrentSpinCost);
            start.gameObject.SetActive(true);
            backButton.gameObject.SetActive(true);

            SharedPanel.Instance.setVisibleForMoneyBars(true, true, 0, false);

            for (var i = 0; i < slots.Count; i++)
            {
                slots[i].makeClickable(true);
            }

            // Bosses are looked up by the current raid id, not the location; the boss image shows
            // only for a non-empty list.
            bosses = MapCards.GetBossesByLevel(PlayerProgressManager.Instance.CurrentRaidId);

            bossImage.gameObject.SetActive(bosses != null && bosses.Count > 0);

            CountExpectedDifficulty();

            isSlotsActive = false;
            SuperUser.readyToStartRaid = true;
        }

        /// <summary>
        /// Derives the target difficulty and room count. Example: highest unlocked difficulty 10
        /// and raid id 20 give floor(10 * 27 * 0.7) = 189; location 3 gives d_const 3.33; an
        /// average monster difficulty of 5 gives (int)(189 / 16.65) = 11 monster rooms; a 50%
        /// monster chance gives 22 rooms; heal plus ammo chances of 70 add (int)0.7 = 0, so
        /// MinRooms is 24 and MaxRooms 25.
        /// </summary>
        void CountExpectedDifficulty()
        {
            int raidId = PlayerProgressManager.Instance.CurrentRaidId;
            // raidId / 10f is a float division, so each raid id step raises the multiplier by 0.1.
            expectedDiff = Mathf.FloorToInt(CountMaxMonsterDifficulty() * (25f + (raidId / 10f)) * 0.7f);
            Location loc = Locations.Instance.GetLocationById(locationId);
            debugText.text = $"loc\t{loc.Id}\t";

            debugText.text += $"exp_d\t{expectedDiff}\t";

            // Indexed by locationId - 1, covering location ids 1 to 10.
            var d_const = new float[] { 2f, 2f, 3.33f, 3.33f, 4.5f, 4.5f, 5f, 6.33f, 6.33f, 8f }[locationId - 1];
            debugText.text += $"d_cnst\t{d_const}\t";

            if (lastMonsters.Count != 3)
            {
                Debug.LogError("ERROR, raid monsters != 3 " + lastMonsters.Count);
            }
            float d_m_avg = 0;
            foreach (Monster.MnType t in lastMonsters)
            {
                d_m_avg += Monsters.Instance.GetDifficultyByMonsterType(t);
            }
            d_m_avg = d_m_avg / lastMonsters.Count;
            debugText.text += $"d_m_avg\t{d_m_avg}\t";

            var rooms_w_monsters = (int)(expectedDiff / (d_m_avg * d_const));
            debugText.text += $"r_w_m\t{rooms_w_monsters}\t";

            // The monster percentage becomes a fraction, scaling the monster-room count up to a
            // total room count.
            var rooms = (int)(rooms_w_monsters / (Locations.Instance.getProbabilityForLocationId(locationId, "monsters") / 100f));
            debugText.text += $"r\t{rooms}\t";

            // Two rooms are always added, plus one more only when the heal and ammo chances
            // together reach 100 or more.
            var r_ttl = rooms + 2 + (int)((loc.HealTerminalChance + loc.AmmoTerminalChance) / 100f);
            debugText.text += $"r_ttl\t{r_ttl}\t";
            loc.MinRooms = r_ttl;
            loc.MaxRooms = loc.MinRooms + 1;
            locationMod = loc;
        }

        /// <summary>
        /// Highest difficulty among all unlocked monster types; 0 when none are unlocked.
        /// </summary>
        int CountMaxMonsterDifficulty()
        {
            int maxDifficulty = 0;
            foreach (Monster.MnType t in Monsters.Instance.GetAllUnlocked())
            {
                int d = Monsters.Instance.GetDifficultyByMonsterType(t);
                if (d > maxDifficulty)
                {
                    maxDifficulty = d;
                }
            }
            return maxDifficulty;
        }

        /// <summary>
        /// Shows a random location name for ids 1 to 10 (Range excludes 11) about every 0.1 s until
        /// the duration has passed in fixed time.
        /// </summary>
        private IEnumerator ProcessChangeTitle(float duration)
        {
            float startTime = Time.fixedTime;
            while (Time.fixedTime - startTime <= duration)
            {
                levelCaption.text = LocalizationManager.Instance.Get("mission." + UnityEngine.Random.Range(1, 11) + ".name");

                System.DateTime stTime = System.DateTime.Now;
                while ((System.DateTime.Now - stTime).TotalSeconds <= 0.1f)
                {
                    yield return new WaitForFixedUpdate();
                }
            }
        }

        /// <summary>
        /// Credits are spent before currentSpin grows, so this spin is charged at the current price
        /// and the next one at the following entry.
        /// </summary>
        private void OnSpinButtonClicked()
        {
            if (isSlotsActive)
            {
                return;
            }

            Credits.Instance.SpendCredits(CurrentSpinCost, "RaidSpinButton", false);
            for (var i = 0; i < slots.Count; i++)
            {
                slots[i].makeClickable(false);
            }

            currentSpin++;
            SoundManager.Instance.Spin();

            StartCoroutine(ProcessSlots());
        }

        /// <summary>
        /// Also bound to the Android back key in OnEnable; ignored while a roll is in progress.
        /// </summary>
        private void OnBackButtonClicked()
        {
            if (isSlotsActive)
            {
                return;
            }
            menuManager.CloseMenu<RaidMenu>();

            SharedPanel.Instance.setVisibleForMoneyBars(true, true, 0, true);
            SharedPanel.Instance.setVisibleForArsenalButton();
        }

        /// <summary>
        /// Writes exactly the first three monsters as space-separated enum names, or an empty
        /// string when no roll is stored.
        /// </summary>
        void Save()
        {
            PlayerPrefs.SetInt("RaidMenu.data1", locationId);
            var monsters = (lastMonsters.Count > 0) ? $"{lastMonsters[0]} {lastMonsters[1]} {lastMonsters[2]}" : string.Empty;
            PlayerPrefs.SetString("RaidMenu.monsters", monsters);
            PlayerPrefs.SetInt("RaidMenu.data3", currentSpin);
        }

        /// <summary>
        /// Reads what Save wrote; location defaults to 1 and the spin count to 0 when no key
        /// exists.
        /// </summary>
        void Load()
        {
            locationId = PlayerPrefs.GetInt("RaidMenu.data1", 1);
            currentSpin = PlayerPrefs.GetInt("RaidMenu.data3", 0);
            if (PlayerProfile.firstLaunchAfterUpdate10229)
            {
                PlayerPrefs.SetString("RaidMenu.data2", string.Empty);
                PlayerPrefs.DeleteKey("RaidMenu.data2");
            }
            var monsters = PlayerPrefs.GetString("RaidMenu.monsters", String.Empty);
            lastMonsters.Clear();
            // Expects the three space-separated names written by Save; Enum.Parse turns each back
            // into a monster type.
            if(!string.IsNullOrEmpty(monsters))
            {
                var data = monsters.Split(' ');
                lastMonsters.Add((Monster.MnType)Enum.Parse(typeof(Monster.MnType), data[0]));
                lastMonsters.Add((Monster.MnType)Enum.Parse(typeof(Monster.MnType), data[1]));
                lastMonsters.Add((Monster.MnType)Enum.Parse(typeof(Monster.MnType), data[2]));
            }
        }

        public void OnStartRaidButtonClicked()
        {
            StartRaid();
        }

        /// <summary>
        /// forced skips the isSlotsActive guard so a raid can start during the animation.
        /// </summary>
        public void StartRaid(bool forced = false)
        {
            if (!forced && isSlotsActive)
            {
                return;
            }

            // All four buttons are disabled so the raid cannot be started twice or the menu closed
            // while the world map opens.
            spinButton.interactable = altBackButton.interactable = backButton.interactable = startRaidButton.interactable = false;
            List<Pair<float, Monster>> monsters = new List<Pair<float, Monster>>();
            for (int i = 0; i < lastMonsters.Count; i++)
            {
                // A None slot is replaced by a fresh weighted random unlocked monster; every entry
                // gets weight 100.
                if (lastMonsters[i] == Monster.MnType.None)
                {
                    Monster.MnType randomMonster = Monsters.Instance.GetRandomUnlockedMonsterTypeConsideringWeightGen(PlayerProgressManager.Instance.CurrentRaidId);
                    monsters.Add(new Pair<float, Monster>(100f, Monsters.Instance.GetAll().First(m => m.Type == randomMonster)));
                }
                else
                {
                    monsters.Add(new Pair<float, Monster>(100f, Monsters.Instance.GetAll().First(m => m.Type == lastMonsters[i])));
                }
            }

            var raidData = new RaidData(locationMod, currentMerc, monsters, bosses);
            raidData.ExpectedDifficulty = expectedDiff;
            GameManager.Instance.InitSession(raidData);
            AndroidInputManager.Clear();

            (screenManager.ActivateScreen<WorldMapScreen>() as WorldMapScreen).Init(WorldMapScreen.WorkMode.StartRaid, $"unit_{currentMerc.Type.ToString().ToLower()}{currentMerc.spriteIndex}");

            // The saved roll is reset so the next opening rolls afresh and spin prices restart
            // from the first entry.
            locationId = 1;
            currentSpin = 0;
            lastMonsters.Clear();
            Save();

            menuManager.CloseMenu<RaidMenu>();
        }

        /// <summary>
        /// Cycles the special event: null becomes PLUSMAX1EXP, later calls step the enum by one and
        /// wrap to NONE once past PLUSMAX1EXP; then opens MapEventMenu with the result.
        /// </summary>
        public void rotateSpecialEvent()
        {
            if (mapEvent == null)
            {
                mapEvent = MapEvent.PLUSMAX1EXP;
            }
            else
            {
                mapEvent = mapEvent + 1;

                if (mapEvent > MapEvent.PLUSMAX1EXP)
                {
                    mapEvent = MapEvent.NONE;
                }
            }

            extraTransform.GetComponentInChildren<Text>().text = "event generated";
            var _menu = menuManager.OpenMenu<MapEventMenu>() as MapEventMenu;
            _menu.SetEvent(mapEvent.Value);
        }
    }
}
