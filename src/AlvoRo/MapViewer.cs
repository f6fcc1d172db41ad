/*
 * Builds and runs the raid map screen. Init stores the splitter, content manager and raid data,
 * then subscribes to their events. Each created map object becomes a Room whose parts are moved
 * into shared layer parents, and the rooms together grow a bounding box. Once all objects exist,
 * that box sizes roomParent and positions offset. Later content, monster-count and explore events
 * find the Room by id in DisplayedObjects and change its visuals. Taps on the scroll map come back
 * out as OnRoomPressed with the room id.
 */
using AlvoRo.Analytics;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
namespace AlvoRo {
    public class MapViewer : CommonScreen {
        /// <summary>
        /// Tinted in OnAllMapObjectsCreated with the location's room colour at 0.75 alpha.
        /// </summary>
        [SerializeField] Image mapBackground = null;
        [SerializeField] IngameMercIcon ingameMercIcon = null;
        /// <summary>
        /// Full width is 46 units; OnPlayerHealthUpdated scales it by the health fraction.
        /// </summary>
        [SerializeField] Image heroHealthBar = null;
        [SerializeField] Image heroPoisonBar = null;
        [SerializeField] Text nymericHeroHealth = null;

        [SerializeField] Room roomPrefab = null;
        [SerializeField] RectTransform roomParent = null;
        /// <summary>
        /// Shifted in OnAllMapObjectsCreated so the map's left and top edges sit 48 units inside
        /// roomParent.
        /// </summary>
        [SerializeField] RectTransform offset = null;

        [SerializeField] RectTransform backgrounds = null;
        /// <summary>
        /// Each Room's icon, blick, content icon and labels are moved under these four parents, so
        /// each kind of piece is drawn in its own layer instead of per room.
        /// </summary>
        [SerializeField] Transform bgIconParent = null;
        [SerializeField] Transform blickParent = null;
        [SerializeField] Transform contentIconParent = null;
        [SerializeField] Transform labelParent = null;

        [SerializeField] ScrollMap scrollMap = null;

        [SerializeField] ParticleSystem bloodParticleSystem = null;
        [SerializeField] ParticleSystem boxParticleSystem = null;

        /// <summary>
        /// Both arrays are indexed by CurrentLocation.Id - 1, so location ids start at 1 and each
        /// array needs an entry for the highest id.
        /// </summary>
        [SerializeField] Color[] lightColors = null;
        [SerializeField] Color[] roomColors = null;

        /// <summary>
        /// The empty default handlers let these events be invoked without a null check.
        /// </summary>
        public event Action<bool> OnTerminalClosed = (a) => { };
        public event Action<int> OnRoomPressed = (a) => { };

        public Text difficultyText;

        private ContentManager contentManager;

        private DetailSplitter Splitter;
        private List<Room> DisplayedObjects;
        /// <summary>
        /// Bounding box of the map in roomParent-local units. Left and bottom start at 10000 so the
        /// first Min replaces them; right and top start at 0 and never drop below it.
        /// </summary>
        private int leftCorner = 10000;
        private int rightCorner;
        private int bottomCorner = 10000;
        private int topCorner;

        public RaidData raidData { get; private set; }

        public void StopFlying()
        {
            // Clears every object the FlyingObjsManager is currently animating.
            FlyingObjsManager.Instance.delAllFlying();
        }

        /// <summary>
        /// Every map, content and explore handler below relies on DisplayedObjects and raidData,
        /// which are set here before the subscriptions.
        /// </summary>
        public void Init(DetailSplitter splitter, ContentManager nContentManager, RaidData data) {

            SharedPanel.Instance.setVisibleForArsenalButton(true, true, 0.6f, 0.35f, true);
            SharedPanel.Instance.setVisibleForMoneyBars(true, true, 1);

            Splitter = splitter;
            contentManager = nContentManager;
            raidData = data;

            DisplayedObjects = new List<Room>();

            scrollMap.Tapped += OnScrollTapped;

            Splitter.OnMapObjectCreated += OnMapObjectCreated;
            Splitter.stateKeeper.OnMapObjectExplored += OnMapObjectExplored;
            Splitter.OnAllMapObjectsCreated += OnAllMapObjectsCreated;

            contentManager.OnContentAdded += OnContentAdded;
            contentManager.OnContentChanged += OnContentChanged;
            contentManager.OnRoomMonsterCountChanged += OnRoomMonsterCountChanged;

            // The sprite key is "unit_" plus the lower-cased merc type plus its sprite index; the
            // second argument is true only under the SuperArmor map event.
            ingameMercIcon.Init("unit_" + data.CurrentMerc.Type.ToString().ToLower() + data.CurrentMerc.spriteIndex, raidData.CurrentMapEvent == MapEvent.SuperArmor);
            ingameMercIcon.mercenarie = raidData.CurrentMerc;    

            difficultyText.gameObject.SetActive(false);

            // Analytics and the difficulty popup run 0.1 s later through a DOTween delayed call,
            // not inside Init itself.
            DOVirtual.DelayedCall(0.1f, () =>
            {
                AnalyticsManager.Instance.LevelStartEvent(raidData);
                LogDifficulty();
            });
        }

        void LogDifficulty()
        {
            // Shows a popup with expected and real difficulty. It also writes both values,
            // tab-separated, to difficultyText, which Init hid.
            DSPopup.CreateSystem("Raid Created", "Expected Difficulty : " + raidData.ExpectedDifficulty + "\nreal difficulty : " + raidData.Difficulty, false);
            difficultyText.text = "expected" + '\t' + raidData.ExpectedDifficulty + '\t' + "real" + '\t' + raidData.Difficulty + '\t';
            
            SuperUser.readyToCollectData = true;
        }

        /// <summary>
        /// First throws if no item definition has this type. Items fly from the mouse position to
        /// canvas-local zero, except medkits, which fly to 5 pixels below the merc icon. Ammo
        /// flyers are spawned only when the ammo matches the current weapon's ammo type.
        /// </summary>
        public void OnItemGained(int roomId, IngameItem.ItType itType) {
            IngameItem item = Singleton<Items>.Instance.GetAll().First((i) => i.Type == itType);

            var canvas = SharedPanel.Canvas;

            Vector2 posFrom = Vector2.zero;
            Vector2 posTo = Vector2.zero;
            
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.GetComponent<RectTransform>(), Input.mousePosition, canvas.worldCamera, out posFrom);
            if (IngameItem.GetItemKind(itType) == IngameItem.ItKind.Medkit)
            {
                // WorldToScreenPoint returns a Vector3. Adding Vector3.down*5 and storing the
                // result in a Vector2 keeps x and y and drops z.
                Vector2 pos = canvas.worldCamera.WorldToScreenPoint(ingameMercIcon.transform.position) + Vector3.down*5;

                RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.GetComponent<RectTransform>(), pos, canvas.worldCamera, out posTo);
            }

            // Under SuperArmor the arsenal button shows a fixed weapon, so ammo pickups don't
            // refresh it.
            if (IngameItem.GetItemKind(itType) == IngameItem.ItKind.Ammo && raidData.CurrentMapEvent != MapEvent.SuperArmor)
            {
                ArsenalButton.Instance.UpdateInfo(null);
            }

            FlyingObjsManager.Instance.SpawnInGame(IngameItem.GetItemKind(itType), item.Type, posFrom, posTo);       

            if (IngameItem.GetItemKind(itType) == IngameItem.ItKind.Ammo && Singleton<GlobalInventory>.Instance.GetActualWeaponNew(raidData.CurrentMerc).AmmoType == item.GetAmmoType())
            {
                FlyingObjsManager.Instance.SpawnAmmos(Singleton<Items>.Instance.GetAmmoValue(item.Type), posFrom, posTo, item.GetAmmoType());
            }
        }

        public void OnCorpseSearched(int roomId) {
            // SingleOrDefault throws if two rooms share an id. For an unknown id it returns null,
            // and the next line then throws.
            Room room = DisplayedObjects.SingleOrDefault(r => r.RoomId == roomId);
            bloodParticleSystem.transform.localPosition = room.contentIcon.transform.localPosition;
            // Clear before Play restarts the burst at the new position, even if an earlier one is
            // still running.
            bloodParticleSystem.Clear();
            bloodParticleSystem.Play();
        }

        public void OnBoxAttacked(int roomId, string boxId) {
            Room room = DisplayedObjects.SingleOrDefault(r => r.RoomId == roomId);

            room.InitBox(boxId);

            boxParticleSystem.transform.localPosition = room.contentIcon.transform.localPosition;
            boxParticleSystem.Clear();
            boxParticleSystem.Play();
        }

        public void OnPlayerHealthUpdated(int currentHealth, int maxHealth) {
            nymericHeroHealth.text = currentHealth.ToString();
            // The float cast avoids integer division. For example, 30 of 60 health gives 46 * 0.5
            // = 23 units. A maxHealth of 0 yields an infinite or NaN width rather than an
            // exception.
            heroHealthBar.rectTransform.sizeDelta = new Vector2(46f * ((float)currentHealth / maxHealth), heroHealthBar.rectTransform.sizeDelta.y);
        }

        public void OnPlayerPoisonLevelChanged(int poisonLevel, int maxHealth)
        {
            // The poison bar is measured against maxHealth too, so it shares the health bar's
            // scale.
            heroPoisonBar.rectTransform.sizeDelta = new Vector2(46f * ((float)poisonLevel / maxHealth), heroPoisonBar.rectTransform.sizeDelta.y);
        }

        public void OpenAmmoTerminal(IngameItem.ItType ammoType) {
            // The subscription is removed in TerminalClosed, which looks up whichever TerminalMenu
            // is open at that moment.
            TerminalMenu terminal = menuManager.OpenMenu<TerminalMenu>() as TerminalMenu;
            terminal.InitAmmo(ammoType);
            terminal.OnTerminalClosed += TerminalClosed;
        }

        public void OpenHealTerminal() {
            TerminalMenu terminal = menuManager.OpenMenu<TerminalMenu>() as TerminalMenu;
            terminal.InitHeal();
            terminal.OnTerminalClosed += TerminalClosed;
        }		

        private void Start() {

        }

        private void OnEnable() {  
            // Runs on every enable, so the arsenal button is rebuilt each time the screen
            // reappears.
            StartCoroutine(updateArsenalButton());
        }

        private IEnumerator updateArsenalButton()
        {
            UnityEngine.Debug.Log("updateArsenalButton");
            yield return new WaitForSeconds(0.01f);

            // OnEnable can run before Init has set raidData. The coroutine waits at most two short
            // delays for it and gives up if it is still null.
            if (raidData == null)
            {
                yield return new WaitForSeconds(0.01f);
            }

            if (raidData == null)
            {
                yield break;
            }

            if (raidData.CurrentMapEvent == MapEvent.SuperArmor)
            {               
                // SuperArmor forces the CyborgChaingun onto the button and makes the button
                // untouchable, skipping the merc's own weapon.
                var w = Singleton<WeaponsNew>.Instance.Get(Weapon.WpType.CyborgChaingun);
                ArsenalButton.Instance.Init(w, raidData.CurrentMerc, menuManager, false);
                ArsenalButton.Instance.touchable = false;
                yield break;
            }


            var weapon = Singleton<GlobalInventory>.Instance.GetActualWeaponNew(raidData.CurrentMerc);
            UnityEngine.Debug.Log("актуальное оружие " + weapon.Type);

            ArsenalButton.Instance.Init(weapon, raidData.CurrentMerc, menuManager, false);
            // UpdateInfo runs a short delay after Init on the button, not straight after it.
            yield return new WaitForSeconds(0.01f);
            ArsenalButton.Instance.UpdateInfo(weapon);
        }

        private void TerminalClosed(bool isTerminalUsed) {
            // Listeners hear the result before the terminal is unsubscribed and closed.
            OnTerminalClosed.Invoke(isTerminalUsed);

            TerminalMenu terminal = (menuManager.GetOpenedMenu<TerminalMenu>() as TerminalMenu);
            terminal.OnTerminalClosed -= TerminalClosed;
            menuManager.CloseMenu<TerminalMenu>();
        }

        private void OnScrollTapped(GameObject tappedRoom) {
            foreach (Room room in DisplayedObjects) {
                // Only visible rooms count, and wide corridors and junctions never raise
                // OnRoomPressed. The loop stops at the first icon that matches the tapped object.
                if (room.gameObject.activeSelf && !room.IsWideCorridor && !room.IsJunction && room.icon.gameObject == tappedRoom) {
                    room.PressFeedback();
                    room.SoundPressFeedback();
                    OnRoomPressed(room.RoomId);
                    break;
                }
            }
        }

        private void OnMapObjectCreated(int id, ExplorableType type, Pair<int, int> position, Pair<int, int> size) {
            Room room = Instantiate(roomPrefab);

            var offset = GetRoomOffset(type);

            room.RoomId = id;
            room.Type = type;
            room.icon.color = roomColors[raidData.CurrentLocation.Id - 1];
            room.transform.SetParent(roomParent, false);
            room.InitVisual(type, lightColors[raidData.CurrentLocation.Id - 1]);
            // Grid cells are 16 units and Y is flipped around row 100. For example, a Hall at (3,
            // 10) with offset (16, 16) lands at x = 3*16+16 = 64, y = 90*16+16 = 1456.
            room.transform.localPosition = new Vector3(position.X * 16 + offset.X, (100 - position.Y) * 16 + offset.Y, 0);

            // SetParent with worldPositionStays false would move the icon, so its world position
            // is saved first and then restored.
            var pos = room.icon.transform.position;
            room.icon.transform.SetParent(bgIconParent, false);
            room.icon.transform.position = pos;

            room.contentIcon.transform.SetParent(contentIconParent);
            room.labelsParent.transform.SetParent(labelParent);
            room.blick.transform.SetParent(blickParent);

            // Inner rooms are left out of the bounding box, so they don't change the map's size.
            if (type != ExplorableType.InnerRoom) {
                var rt = ((RectTransform)room.icon.transform);
                leftCorner = Mathf.Min(leftCorner, (int)(rt.localPosition.x - rt.sizeDelta.x / 2));
                rightCorner = Mathf.Max(rightCorner, (int)(rt.localPosition.x + rt.sizeDelta.x / 2));
                topCorner = Mathf.Max(topCorner, (int)(rt.localPosition.y + rt.sizeDelta.y / 2));
                bottomCorner = Mathf.Min(bottomCorner, (int)(rt.localPosition.y - rt.sizeDelta.y / 2));
            }

            // Rooms start hidden; OnMapObjectExplored reveals them.
            room.HideRoom();

            DisplayedObjects.Add(room);
        }

        private void OnContentAdded(int roomId, Content.CnType type, string contentId) {
            Room room = DisplayedObjects.SingleOrDefault(r => r.RoomId == roomId);

            switch (type) {
                // Only the start room recentres the scroll view as well as setting its visual.
                case Content.CnType.Start: CentrateScrollOnRoom(room.icon.transform); room.InitStartRoom(); break;
                case Content.CnType.Box: room.InitBox(contentId); break;
                case Content.CnType.Finish: room.InitFinish(raidData.Bosses); break;
                case Content.CnType.Ambush: room.InitAmbush(contentId); break;
                case Content.CnType.Item: room.InitItem(contentId); break;
                case Content.CnType.Corpse: room.InitCorpse(contentId); break;
                case Content.CnType.AmmoTerminal:
                // Both terminal kinds share InitTerminal, which receives the type to tell them
                // apart.
                case Content.CnType.HealTerminal: room.InitTerminal(type); break;
            }
        }

        private void OnContentChanged(int roomId, Content.CnType type, string contentId) {
            Room room = DisplayedObjects.SingleOrDefault(r => r.RoomId == roomId);

            // Empty, Ambush, Corpse and Box all turn the room empty, and Item re-initialises it
            // with the new id. Other types are ignored.
            switch (type) {
                case Content.CnType.Empty:
                case Content.CnType.Ambush:
                case Content.CnType.Corpse:
                case Content.CnType.Box: room.InitEmpty(); break;
                case Content.CnType.Item: room.InitItem(contentId); break;
            }
        }

        private void OnRoomMonsterCountChanged(int roomId, int monstersCount, bool hasQuestMonsters) {
            Room room = DisplayedObjects.SingleOrDefault(r => r.RoomId == roomId);
            room.SetAmbushMonstersCount(monstersCount, hasQuestMonsters);
        }

        private void OnAllMapObjectsCreated() {
            foreach (Room room in DisplayedObjects) {
                if (room.Type == ExplorableType.JunctionHoriz || room.Type == ExplorableType.JunctionVert) {
                    // Moving junction icons to the last sibling draws them above the other room
                    // icons.
                    room.icon.transform.SetAsLastSibling();
                }
            }

            // 96 is a 48-unit margin on each side. For example, corners 0 and 320 give a width of
            // 416 and an offset x of 48.
            var width = rightCorner - leftCorner + 96;
            var height = topCorner - bottomCorner + 96;

            roomParent.sizeDelta = new Vector2(width, height);
            offset.transform.localPosition = new Vector3(-leftCorner + 48, -topCorner - 48, 0);

            mapBackground.color = roomColors[raidData.CurrentLocation.Id - 1];
            // The colour is assigned first so that only its alpha changes to 0.75.
            mapBackground.color = new Color(mapBackground.color.r, mapBackground.color.g, mapBackground.color.b, 0.75f);
        }

        private void OnMapObjectExplored(int roomId) {
            // Single throws when the id is missing, unlike the SingleOrDefault lookups in the
            // other handlers.
            Room room = DisplayedObjects.Single(r => r.RoomId == roomId);
            room.ShowRoom();
            room.ExploreFeedback();
        }

        private void CentrateScrollOnRoom(Transform room) {
            // Uses the magnitude of offset's position at call time minus the room's local
            // position, and places roomParent there.
            var roomLocalPosY = Mathf.Abs(offset.transform.localPosition.y) - room.localPosition.y;
            var roomLocalPosX = Mathf.Abs(offset.transform.localPosition.x) - room.localPosition.x;
            roomParent.transform.localPosition = new Vector3(roomLocalPosX, roomLocalPosY);
        }

        /// <summary>
        /// Returns a per-type shift in grid units added to the room position; 16 is one grid cell.
        /// Types not listed get (0, 0).
        /// </summary>
        private Pair<float, float> GetRoomOffset(ExplorableType roomType) {
            switch (roomType) {
                case ExplorableType.SemiHall: return new Pair<float, float>(8f, 8f);
                case ExplorableType.Hall:
                case ExplorableType.RombHall:
                case ExplorableType.CenterHall: return new Pair<float, float>(16f, 16f);
                case ExplorableType.JunctionHoriz: return new Pair<float, float>(-8f, 0f);
                case ExplorableType.JunctionVert: return new Pair<float, float>(0f, -8f);
                case ExplorableType.WideLittleCorridorHoriz: return new Pair<float, float>(16f, 0f);
                case ExplorableType.WideLittleCorridorVert: return new Pair<float, float>(0f, 16f);
                case ExplorableType.WideSmallCorridorHoriz: return new Pair<float, float>(32f, 0f);
                case ExplorableType.WideSmallCorridorVert: return new Pair<float, float>(0f, 32f);
                case ExplorableType.WideLargeCorridorHoriz: return new Pair<float, float>(48f, 0f);
                case ExplorableType.WideLargeCorridorVert: return new Pair<float, float>(0f, 48f);
            }
            return new Pair<float, float>(0f, 0f);
        }

        public void ShowBossAnimation(int roomId) {
            // Plays the room's splash effect, using the same id lookup as the other handlers.
            Room room = DisplayedObjects.SingleOrDefault(r => r.RoomId == roomId);
            room.Splash();
        }
    }
}
