/*
 * Animates the world map between raids, driven by the WorkMode passed to Init. Init rebuilds the
 * map from a fresh WorldMapController and the player's current raid id, then places the mercenary
 * and skull markers and starts one coroutine for the mode. Start modes walk the mercenary to a
 * raid or farm button and open the loading menu. Complete modes mark the raid done and may hand
 * out map cards, scroll the map or walk back. They then black out the screen and return to the
 * main menu. The position within each group of three raids is kept in PlayerPrefs, and the farm
 * index and skull level are static, so they carry over between screen instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace AlvoRo
{
    public class WorldMapScreen : CommonScreen
    {
        /// <summary>
        /// StartRaid and StartFarmRaid end by opening LoadingMapMenu. CompleteRaid and
        /// CompleteFarmRaid end by returning to MainMenu.
        /// </summary>
        public enum WorkMode : byte
        {
            StartRaid,
            CompleteRaid,
            StartFarmRaid,
            CompleteFarmRaid
        }

        [SerializeField]
        private FxArrow actualRaidArrow;
        [SerializeField]
        private Image mercIcon;

        [SerializeField]
        private Image loadingFade;

        [SerializeField]
        private Transform backgroundsParent;
        [SerializeField]
        private Transform pointsParent;
        [SerializeField]
        private Transform buttonsParent;
        [SerializeField]
        private Transform farmButtonsParent;

        [SerializeField]
        private List<WorldMapBackground> backgrounds;
        [SerializeField]
        private List<Image> points;
        [SerializeField]
        private List<WorldMapLevelButton> buttons;

        [SerializeField]
        private ParticleSystem raidParticleSystem;

        [SerializeField]
        private Sprite normalPointSprite;
        [SerializeField]
        private Sprite startPointSprite;

        [SerializeField]
        private SpriteHolder mercSpriteHolder;

        [SerializeField]
        private Image shine;
        [SerializeField]
        private Image whitefade;

        [SerializeField]
        private List<ReversedCard> reversedCards;

        [SerializeField]
        private ObjectPool cardObjectPool;

        [SerializeField]
        private Image scull;
        [SerializeField]
        private Image scull_glow;
       

        /// <summary>
        /// This is the endless pulse on the skull glow. OnKill sets it back to null, so the null
        /// checks before Kill show whether the pulse is still running.
        /// </summary>
        private Tweener scullTweener = null;

        private WorkMode workMode;
        private WorldMapController worldMapController;

        /// <summary>
        /// Raid id of the skull button, computed by UpdateScullPosition. It is static, so it keeps
        /// its value across screen instances.
        /// </summary>
        private static int scullLevel = -1;

        /// <summary>
        /// Position (0, 1 or 2) of the current raid within its group of three. It is stored under a
        /// PlayerPrefs key by Save and read back by Load.
        /// </summary>
        private int moveCount;
        /// <summary>
        /// Set by ProcessStartFarmRaid and read again when a later instance runs in
        /// CompleteFarmRaid mode, so both modes use the same farm button.
        /// </summary>
        private static int currentFarmIndex;

        /// <summary>
        /// Raid id the screen acts on. In CompleteRaid it is the raid just finished; in the other
        /// modes it is the current raid.
        /// </summary>
        private int raidId = 1;

        /// <summary>
        /// Must run before any coroutine below, since it sets workMode, raidId and the controller
        /// they all read.
        /// </summary>
        public void Init(WorkMode mode, string mercSpName)
        {
            Load();
            SharedPanel.Instance.setVisibleForMoneyBars(false, true, 0f, false);

            worldMapController = new WorldMapController();

            workMode = mode;
            if (!string.IsNullOrEmpty(mercSpName))
            {
                mercIcon.sprite = mercSpriteHolder.GetSprite(mercSpName);
                mercIcon.SetNativeSize();
            }
            // In CompleteRaid the stored moveCount is kept as it is, because ProcessMoveToNextRaid
            // advances it itself.
            if (workMode != WorkMode.CompleteRaid)
            {
                worldMapController.TestCurrentPosition(PlayerProgressManager.Instance.CurrentRaidId);
                if (PlayerProgressManager.Instance.CurrentRaidId > 0)
                {
                    // For example, raid 5 gives (5 - 1) % 3 = 1, the second raid of the group made
                    // of raids 4 to 6.
                    var newMoveValue = (PlayerProgressManager.Instance.CurrentRaidId - 1) % 3;
                    if (moveCount != newMoveValue)
                    {
                        moveCount = newMoveValue;
                        Save();
                    }
                }
            }
            UpdateBackgrounds();
            // In CompleteRaid, progress has already moved past the finished raid, so that raid is
            // CurrentRaidId - 1.
            raidId = workMode == WorkMode.CompleteRaid
                ? PlayerProgressManager.Instance.CurrentRaidId - 1
                : PlayerProgressManager.Instance.CurrentRaidId;
            RecheckButtons(raidId);
            
            switch (workMode)
            {
               case WorkMode.StartRaid: 
               case WorkMode.StartFarmRaid: 
               case WorkMode.CompleteFarmRaid: 
                  // The -1 makes CompleteRaid place the skull from the finished raid. With
                  // CurrentRaidId 4, delta -1 gives skull 4, while delta 0 would give skull 7.
                  UpdateScullPosition(0);
                  break;
                case WorkMode.CompleteRaid:
                  UpdateScullPosition(-1);
                  break;
            }
            
            UpdateMercPosition();
            
            scull_glow.gameObject.SetActive(true);
            scull_glow.color = new Color(1, 1, 1, 0f);

            
            // Fades the glow's alpha from 0 to 1 in 0.5 seconds and back again, looping without
            // end until it is killed.
            scullTweener = scull_glow.DOFade(1f, 0.5f).OnKill(()=>
            {
               scullTweener = null;
            }).SetTarget(gameObject).SetLoops(-1, LoopType.Yoyo);

            switch (workMode)
            {
                case WorkMode.StartRaid:
                    menuManager.CloseMenu<MainMenu>();
                    StartCoroutine(ProcessStartCurrent());
                    break;
                case WorkMode.CompleteRaid:
                    StartCoroutine(ProcessMoveToNextRaid());
                    break;
                case WorkMode.StartFarmRaid:
                    menuManager.CloseMenu<MainMenu>();
                    StartCoroutine(ProcessStartFarmRaid());
                    break;
                case WorkMode.CompleteFarmRaid:
                    StartCoroutine(ProcessCompleteFarmRaid());
                    break;
                default:
                    break;
            }
        }

        private void Load()
        {
            // A non-numeric stored string would make Convert.ToInt32 throw. An empty or absent
            // value leaves moveCount unchanged.
            var data = PlayerPrefs.GetString("WorldMapMenu.data", string.Empty);
            if (!string.IsNullOrEmpty(data))
            {
                moveCount = Convert.ToInt32(data);
            }
        }

        private void Save()
        {
            PlayerPrefs.SetString("WorldMapMenu.data", moveCount.ToString());
        }

        private void Start()
        {
            SharedPanel.Instance.setVisibleForArsenalButton(false, true, 0f, 0.05f, true);
            StartCoroutine(ProcessShowFade());
        }

        /// <summary>
        /// Fades the overlay from opaque to clear in 0.5 seconds when the screen appears, then
        /// hides it so it stops covering the map.
        /// </summary>
        private IEnumerator ProcessShowFade()
        {
            loadingFade.gameObject.SetActive(true);
            loadingFade.color = new Color(1, 1, 1, 1);
            yield return loadingFade.DOFade(0, .5f).SetTarget(gameObject).WaitForCompletion();
            loadingFade.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Fades the overlay to opaque. The overlay stays active afterwards, because the screen is
        /// being left.
        /// </summary>
        private IEnumerator ProcessShowBlackout()
        {
            loadingFade.gameObject.SetActive(true);
            loadingFade.color = new Color(1, 1, 1, 0);
            yield return loadingFade.DOFade(1, .5f).SetTarget(gameObject).WaitForCompletion();
        }

        /// <summary>
        /// The 1.5-second pause lets the player see the mercenary at the raid before the loading
        /// menu opens.
        /// </summary>
        private IEnumerator ProcessStartCurrent()
        {
            yield return new WaitForSeconds(1.5f);
            if (scullTweener != null)
            {
               scullTweener.Kill();
            }
            menuManager.OpenMenu<LoadingMapMenu>();
        }

        private IEnumerator ProcessMoveToNextRaid()
        {
            actualRaidArrow.gameObject.SetActive(false);
            // Count - 1 means the last button in the list is never checked here.
            for (int i = 0; i < buttons.Count - 1; i++)
            {
                if (buttons[i].IsActual(raidId))
                {
                    SoundManager.Instance.LevelComplete();
                    ShowParticles(buttons[i].transform.position);
                    buttons[i].MakePassed();
                    const float waitTime = 0.75f;
                    // The wait is measured on wall-clock time with DateTime, not Unity's game
                    // clock, and the loop yields once per fixed update until 0.75 seconds have
                    // passed.
                    DateTime startTime = DateTime.Now;
                    while ((DateTime.Now-startTime).TotalSeconds <= waitTime)
                    {
                        yield return new WaitForFixedUpdate();
                    }
                    Save();
                    // A moveCount of 2 means the third raid of a group was just finished. The
                    // counter wraps to 0 and the map scrolls to the next group; otherwise the
                    // mercenary just walks to the next button.
                    if (moveCount == 2)
                    {
                        moveCount = 0;
                        Save();
                        yield return StartCoroutine(ProcessAnimate());
                        break;
                    }
                    moveCount++;
                    Save();
                    yield return StartCoroutine(ProcessMoveMercToNextRaid());
                    break;
                }
            }
            const float waitTime2 = 1f;
            DateTime startTime2 = DateTime.Now;
            while ((DateTime.Now-startTime2).TotalSeconds <= waitTime2)
            {
                yield return new WaitForFixedUpdate();
            }
            
            if (scullTweener != null)
            {
                scullTweener.Kill();
            }

            // LoadMainMenu calls DOTween.KillAll(true) right after this starts, which completes
            // the fade at once, so the overlay jumps to fully opaque.
            StartCoroutine(ProcessShowBlackout());
            LoadMainMenu();
        }

        /// <summary>
        /// Clear drops any particles left from an earlier burst before the new burst plays at the
        /// button.
        /// </summary>
        private void ShowParticles(Vector3 position)
        {
            raidParticleSystem.transform.position = position;
            raidParticleSystem.Clear();
            raidParticleSystem.Play();
        }

        private IEnumerator ProcessMoveMercToNextRaid()
        {
            Debug.Log("ProcessMoveMercToNextRaid "+raidId+"  "+PlayerProgressManager.Instance.CurrentScullId);
            
            // Map cards belong to the finished raid (raidId), and they are shown before the
            // mercenary moves.
            if (MapCards.Instance.haveCardsOnLevel(raidId))
            {
                Debug.Log("<color=yellow>есть карты для выдачи </color>");
               yield return StartCoroutine (ProcessGetCards ());
               
               // Restarts the glow pulse from alpha 0 once the card reveal is over.
               scull_glow.gameObject.SetActive(true);
               scull_glow.color = new Color(1, 1, 1, 0f);
            
               scullTweener = scull_glow.DOFade(1f, 0.5f).OnKill(()=>
               {
                  scullTweener = null;
               }).SetTarget(gameObject).SetLoops(-1, LoopType.Yoyo);
            }
            
            for (int i = 0; i < buttons.Count - 1; i++)
            {
                // The target is the button for CurrentRaidId, which in this flow is the raid after
                // the finished one.
                if (buttons[i].IsActual(PlayerProgressManager.Instance.CurrentRaidId))
                {
                    int nextId = i;
                    // The button shows as locked while the mercenary travels, and turns actual
                    // only after the 1-second move is complete.
                    buttons[nextId].MakeLocked();
                    Tweener tweener = mercIcon.transform.DOMove(
                        buttons[nextId].transform.position,
                        1f).SetTarget(gameObject);
                    yield return tweener.WaitForCompletion();
                    buttons[nextId].MakeActual();
                    break;
                }
            }
        }

        /// <summary>
        /// Scrolls to the next group of raids. The skull, mercenary and glow are moved under
        /// buttonsParent, keeping their world positions, so they scroll with the buttons.
        /// </summary>
        private IEnumerator ProcessAnimate()
        {
            var localMoveY = -300f;
            var time = 1f;
            var backgroundsParentPos = backgroundsParent.localPosition;
            var pointsParentPos = pointsParent.localPosition;
            var buttonsParentPos = buttonsParent.localPosition;
            
            var scullParent = scull.transform.parent;
            scull.transform.SetParent(buttonsParent, true);
            var mercParent = mercIcon.transform.parent;
            mercIcon.transform.SetParent(buttonsParent, true);
            
            var scull_glowParent = scull_glow.transform.parent;
            scull_glow.transform.SetParent(buttonsParent, true);

            // The three 300-unit drops run at the same time with the same 1-second length, so
            // waiting on them one after another ends when all have finished.
            Tweener t1 = backgroundsParent.DOLocalMoveY(localMoveY, time).SetTarget(gameObject);
            Tweener t2 = pointsParent.DOLocalMoveY(localMoveY, time).SetTarget(gameObject);
            Tweener t3 = buttonsParent.DOLocalMoveY(localMoveY, time).SetTarget(gameObject);
            yield return t1.WaitForCompletion();
            yield return t2.WaitForCompletion();
            yield return t3.WaitForCompletion();
            // The visual scroll is then replaced by real data. The controller moves 180 units,
            // backgrounds and buttons are laid out again, and the parents go back to their saved
            // local positions.
            worldMapController.MoveCurrentPosition(180);
            UpdateBackgrounds();
            RecheckButtons(PlayerProgressManager.Instance.CurrentRaidId);
            
            scull.transform.SetParent(scullParent, true);
            scull_glow.transform.SetParent(scull_glowParent, true);
            mercIcon.transform.SetParent(mercParent, true);
            
            backgroundsParent.localPosition = backgroundsParentPos;
            pointsParent.localPosition = pointsParentPos;
            buttonsParent.localPosition = buttonsParentPos;
            
            
            yield return StartCoroutine(ProcessMoveMercToNextRaid());
            
            if (scullTweener != null)
            {
               scullTweener.Kill();
            }
            // Once the group has moved on, the skull is hidden and its glow pulse is stopped.
            scull.gameObject.SetActive(false);
        }

        private IEnumerator ProcessStartFarmRaid()
        {
            // Picks one child of farmButtonsParent at random; Range with ints excludes the upper
            // bound. Stored in the static field for the later CompleteFarmRaid run.
            currentFarmIndex = UnityEngine.Random.Range(0, farmButtonsParent.childCount);
            var farmRaidButton = GetCurrentFarmRaidButton();
            farmRaidButton.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.75f);
            Tweener tween = mercIcon.transform.DOMove(farmRaidButton.transform.position, 1f).SetTarget(gameObject);
            yield return tween.WaitForCompletion();
            yield return StartCoroutine(ProcessStartCurrent());
        }

        private IEnumerator ProcessCompleteFarmRaid()
        {
            SoundManager.Instance.LevelComplete();
            ShowParticles(GetCurrentFarmRaidButton().transform.position);
            yield return new WaitForSeconds(0.75f);
            // Walks the mercenary from the farm button back to the button of the current raid.
            yield return mercIcon.transform.DOMove(GetCurrentRaidButton().transform.position, 1f).SetTarget(gameObject).WaitForCompletion();
            yield return new WaitForSeconds(1f);
            
            if (scullTweener != null)
            {
               scullTweener.Kill();
            }
            
            StartCoroutine(ProcessShowBlackout());
            LoadMainMenu();
        }
        
        private void LoadMainMenu()
        {
            // Passing true completes every running tween before killing it, so each one ends at
            // its final value.
            DOTween.KillAll(true);

            menuManager.OpenMenu<MainMenu>();
            CloudSaver.Instance.Save();
            screenManager.DeactivateScreen<WorldMapScreen>();
        }

        private WorldMapLevelButton GetCurrentFarmRaidButton()
        {
            return farmButtonsParent.GetChild(currentFarmIndex).GetComponent<WorldMapLevelButton>();
        }

        private WorldMapLevelButton GetCurrentRaidButton()
        {
            // Returns null when no button is actual for the current raid.
            return buttons.Find(b => b.IsActual(PlayerProgressManager.Instance.CurrentRaidId));
        }

        /// <summary>
        /// Sets where the mercenary starts. StartRaid and StartFarmRaid use the current raid,
        /// CompleteRaid uses the finished raid, and CompleteFarmRaid uses the farm button. If no
        /// button matches in CompleteRaid, the position stays at Vector3.zero.
        /// </summary>
        private void UpdateMercPosition()
        {
            Vector3 position = Vector3.zero;
            
            switch (workMode)
            {
               case WorkMode.StartRaid: 
               case WorkMode.StartFarmRaid: 
                  position = buttons.Find(b => b.IsActual(PlayerProgressManager.Instance.CurrentRaidId)).transform.position;
                  break;
               case WorkMode.CompleteRaid: 
                  try
                  {
                     var button = buttons.Find(b => b.IsActual(PlayerProgressManager.Instance.CurrentRaidId - 1));
                     
                     if (button == null)
                     {
                        Debug.Log("button is null");
                     }
                     else
                     {
                        position = button.transform.position;
                     }
                  }
                  catch (Exception e)
                  {
                      Debug.LogError("Setting position failed. RaidId = "+PlayerProgressManager.Instance.CurrentRaidId +"Error.message : "+ e.Message);
                  }
                  break;
               case WorkMode.CompleteFarmRaid: 
                  position = farmButtonsParent.GetChild(currentFarmIndex).position;
                  break;
            }
            
            mercIcon.transform.position = position;
        }

        /// <summary>
        /// A background section or point is placed at its map Position minus CurrentPosition, so
        /// raising CurrentPosition moves every element down. A point at Position 0 gets the start
        /// sprite.
        /// </summary>
        private void UpdateBackgrounds()
        {
            for (int s = 0; s < WorldMapController.SectionsMaxCount; s++)
            {
                backgrounds[s].Init(worldMapController.Sections[s], worldMapController.CurrentPosition);
            }
            for (int p = 0; p < WorldMapController.PointsMaxCount; p++)
            {
                points[p].sprite = worldMapController.Points[p].Position == 0
                    ? startPointSprite : normalPointSprite;
                points[p].transform.localPosition = new Vector3(0f, worldMapController.Points[p].Position
                    - worldMapController.CurrentPosition, 0f);
            }
        }

        /// <summary>
        /// Each button's slot is its location's Position divided by its Width; even slots sit at x
        /// 21 and odd slots at x -39. For example, Position 360 with Width 180 gives slot 2, x 21
        /// and raid 3. Every farm button is hidden, and only in CompleteFarmRaid is the stored one
        /// shown again.
        /// </summary>
        private void RecheckButtons(int currentRaidId)
        {
            for (int i = 0; i < WorldMapController.LocationsMaxCount; i++)
            {
                var raidWorldObject = worldMapController.Locations[i];
                var slot = raidWorldObject.Position / raidWorldObject.Width;
                buttons[i].transform.localPosition = new Vector3(slot % 2 == 0 ? 21 : -39, raidWorldObject.Position + 39
                     - worldMapController.CurrentPosition, 0f);
                int raidId = slot + 1;
                buttons[i].Init(raidId, currentRaidId);
            }
            
            for (int i = 0; i < farmButtonsParent.childCount; i++)
            {
                farmButtonsParent.GetChild(i).gameObject.SetActive(false);
            }
            if (workMode == WorkMode.CompleteFarmRaid)
            {
                farmButtonsParent.GetChild(currentFarmIndex).gameObject.SetActive(true);
            }
        }
        
        private void UpdateScullPosition(int delta)
        {
            Vector3 position = Vector3.zero;
            // The skull sits on the first raid after each group of three. CurrentRaidId 5 with
            // delta 0 gives (4 / 3) * 3 + 4 = 7, and CurrentRaidId 2 gives 4.
            scullLevel = ((PlayerProgressManager.Instance.CurrentRaidId-1 + delta)/3) * 3 + 4;
            position = buttons.Find(b => b.IsActual(scullLevel)).transform.position;
            scull.transform.position = position;
            scull.gameObject.SetActive(true);
            
            scull_glow.transform.position = position;
        }

        /// <summary>
        /// Card reveal. A rotating shine fades in, and a white flash covers the screen while pooled
        /// cards for raidId are created at zero width. The cards are sorted and handed to the
        /// reversed cards, and the coroutine polls each frame until every card object is inactive.
        /// A second flash covers the return of the cards to the pool.
        /// </summary>
        private IEnumerator ProcessGetCards()
        {
            List<Card> tempCards = new List<Card>();

            SoundManager.Instance.GoldboxOpen();

            shine.gameObject.SetActive(true);
            shine.color = new Color(1, 1, 1, 0);

            shine.DOFade(1, 0.9f).SetTarget(gameObject);
            shine.transform.localRotation = Quaternion.identity;

            var rotateTweener = shine.transform.DOLocalRotate(new Vector3(0f, 0f, 180f), 3.8f).SetEase(Ease.Linear).SetLoops(-1).SetTarget(gameObject);
            yield return new WaitForSeconds(0.3f);
            whitefade.gameObject.SetActive(true);
            // With two Yoyo loops the flash goes to white and back, which takes 0.5 seconds. The
            // 0.25-second wait below ends at full white, so the cards appear behind the flash.
            whitefade.DOFade(1, .25f).SetTarget(gameObject).SetLoops(2, LoopType.Yoyo).OnComplete(()=>
            {
               whitefade.gameObject.SetActive(false);
            });

            yield return new WaitForSeconds(0.25f);

            print($"<color=yellow>Выдача карт для уровня</color> {raidId}");
            int cardsIdsCount = MapCards.GetCardsCnt(raidId);
   
            // Needs at least as many reversedCards entries as the raid has cards, because the loop
            // below indexes them by card position.
            for (int i=cardsIdsCount-1;i>=0;i--)
            {
               Card card = GetMapCard(raidId, i);
               card.transform.localScale = new Vector3(0f, 1f, 1f);
               tempCards.Add(card);
            }

            tempCards.Sort((Card c1, Card c2)=>
            {
               return Card.comparison(c1, c2);
            });

            for (int i=tempCards.Count-1;i>=0;i--)
            {
                var c = tempCards[i];
                
                reversedCards[i].goToUnscale = c;
                reversedCards[i].cardRarity = c.CardRarity;
                reversedCards[i].gameObject.SetActive(true);
            }
            
            // The skull level is recorded in player progress while the cards are still shown.
            PlayerProgressManager.Instance.CurrentScullId = scullLevel;
            

            bool isAllClosed = false;
            do
            {
                isAllClosed = true;
                    
                foreach (var card in tempCards)
                    isAllClosed &= !card.gameObject.activeSelf;
                
                yield return null;
            }
            while (!isAllClosed); // ожидаем закрытия карт

            whitefade.gameObject.SetActive(true);
            whitefade.DOFade(1, .25f).SetTarget(gameObject).SetLoops(2, LoopType.Yoyo).OnComplete(()=>
            {
               whitefade.gameObject.SetActive(false);
            });

            yield return new WaitForSeconds(0.25f);
            
            // Cards go back to the pool only at the peak of the second flash, after they have all
            // been closed.
            foreach (var card in tempCards)
            {
                cardObjectPool.ReturnObject(card.gameObject);
            }

            rotateTweener.Kill();
            shine.gameObject.SetActive(false);
        }

        /// <summary>
        /// Builds a pooled card for entry nom of level, starting as Common with no arsenal refresh.
        /// Location, monster and weapon entries unlock or add their reward here as the card is
        /// built. Enum.Parse, Convert.ToInt32 and First throw if an entry's Type has no match.
        /// </summary>
        Card GetMapCard(int level, int nom)
        {
           Card card;
           MapCardInfo mpInfo = MapCards.Instance.GetMapCard(level, nom);
           card = cardObjectPool.Get().GetComponent<Card>();
           card.CardRarity = Card.Rarity.Common;
           card.needToRefreshArsenalButton = false;
           
           if (mpInfo.Id == MapCardType.mercenarie)
           {
               Debug.Log("попалась карта наемника " + mpInfo.Type);
               Mercenarie.MercType mtype = (Mercenarie.MercType)Enum.Parse(typeof(Mercenarie.MercType), mpInfo.Type);
               Debug.Log("наемник типа " + mtype);
               // A mercenary the player already has is turned into an "any" entry, so the player
               // gets a random common card instead.
               if (Mercenaries.Instance.IsUnlocked(mtype))
               {
                  mpInfo = new MapCardInfo(MapCardType.any, "any");
               }
               else
               {
                  CardInfo mercInfo = Cards.Instance.GetMercenarieCardInfoByType(mtype);
                  card = OpenGoldboxMenu.GetCardByCardInfo(card, mercInfo);
                  Debug.Log("карта типа " + card.CardType);
               }
           }
           if (mpInfo.Id == MapCardType.any)
           {
               Debug.Log("попалась карта ANY " + nom);
               // An "any" entry returns at once with a random common card built on the pooled one.
               card = OpenGoldboxMenu.GetRandomCard(Card.Rarity.Common, null, card, null);
               Debug.Log("карта типа " + card.CardType);
               return card;
           }
           if (mpInfo.Id == MapCardType.location)
           {
               int locId = System.Convert.ToInt32(mpInfo.Type);
               Location loc = Locations.Instance.GetAll().First(l => l.Id == locId);
               card.Init(loc);
               Locations.Instance.Unlock(loc.Id);
           }
           if (mpInfo.Id == MapCardType.monster)
           {
               Monster.MnType monsterType = (Monster.MnType)Enum.Parse(typeof(Monster.MnType), mpInfo.Type);
               Monster monster = Monsters.Instance.GetAll().First(m => m.Type == monsterType);
               card.Init(monster);
               Monsters.Instance.Unlock(monster.Type);
           }
           if (mpInfo.Id == MapCardType.item)
           {
               IngameItem.ItType itemType = (IngameItem.ItType)Enum.Parse(typeof(IngameItem.ItType), mpInfo.Type);
               IngameItem item = Items.Instance.GetAll().First(i => i.Type == itemType);
               // The item's kind decides the flag passed to InitItem: true for ammo, false for
               // anything else.
               if (IngameItem.GetItemKind(item.Type) == IngameItem.ItKind.Ammo)
               {
                  card.InitItem(item, true);
               }
               else
               {
                  card.InitItem(item, false);
               }
           }
           if (mpInfo.Id == MapCardType.weapon)
           {
               Weapon.WpType wpType = (Weapon.WpType)Enum.Parse(typeof(Weapon.WpType), mpInfo.Type);
               Weapon wp = WeaponsNew.Instance.getWeaponCheckingLevel(wpType);
               // Each weapon card adds one weapon of that type to the global inventory, and the
               // flag passed to InitWeapon is true only when the weapon has no endless ammo.
               GlobalInventory.Instance.AddWeapon(wpType, true, 1);
               if (!wp.EndlessAmmo)
               {
                  card.InitWeapon(wp, null, true);
               }
               else
               {
                  card.InitWeapon(wp, null, false);
               }
           }
           if (mpInfo.Id == MapCardType.credits)
           {
               int creditsCount = System.Convert.ToInt32(mpInfo.Type);
               card.InitCredits(creditsCount, true);
           }
           return card;
        }
    }
}
