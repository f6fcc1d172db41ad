/*
 * Connects the generated map model to its viewer and the raid state. The constructor builds the
 * Map on the ShellFormer singleton. Init wires the viewer's room presses and terminal closes to
 * this controller, and this controller's events to the viewer. ShowMap generates the map and
 * pushes the player's health bars. Each room press is dispatched by content type: it may clear the
 * room, open its neighbours, count it as explored, grant an item, or raise events for battles and
 * terminals. Terminal and ambush room ids are remembered so the later callbacks know which room to
 * finish. Init subscribes to content additions, so it should run before ShowMap.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace AlvoRo
{
    public class MapController
    {
        private RaidData raidData;
        private Map Model;
        private MapViewer Viewer;
        /// <summary>
        /// Remaining hits for each box room, keyed by room id. Each entry starts at 2 when the box
        /// content is added and drops by one per press.
        /// </summary>
        private Dictionary<int, int> boxCapacityInfo;
        /// <summary>
        /// Parsed from the ammo terminal's content id when its room is pressed. It is read again
        /// when the terminal closes to pick the ammo amount and cost.
        /// </summary>
        private IngameItem.ItType terminalAmmo;
        /// <summary>
        /// Set when a terminal room is pressed and used by OnTerminalClosed, which receives no room
        /// id.
        /// </summary>
        private int lastTerminalRoomId;
        /// <summary>
        /// Set on an ambush press or a boss-less finish, and read by CompleteLastAmbushRoom after
        /// the battle.
        /// </summary>
        private int lastAmbushRoomId;

        /// <summary>
        /// Each event starts with an empty delegate, so Invoke works even when nobody has
        /// subscribed.
        /// </summary>
        public event Action<int, List<Monster.MnType>> OnBattleStarted = delegate { };
        public event Action<int, IngameItem.ItType> OnItemGained = delegate { };
        public event Action<int> OnCorpseSearched = delegate { };
        public event Action<int, string> OnBoxAttacked = delegate { };
        public event Action OnMapFinished = delegate { };

        public MapController(RaidData data)
        {
            raidData = data;
            Model = new Map();
            boxCapacityInfo = new Dictionary<int, int>();
            Model.Init(Singleton<ShellFormer>.Instance, data);
        }
        public void Init(MapViewer viewer)
        {
            Viewer = viewer;
            Viewer.Init(Model.Splitter, Model.Content, raidData);
            Viewer.OnRoomPressed += OnRoomPressed;
            Viewer.OnTerminalClosed += OnTerminalClosed;
            OnCorpseSearched += Viewer.OnCorpseSearched; 
            OnBoxAttacked += Viewer.OnBoxAttacked; 
            OnItemGained += Viewer.OnItemGained;

            Model.Content.OnContentAdded += OnContentAdded; 
        }
        public void ShowMap()
        {
            Model.Generate();
            // Health and toxicity are pushed after generation so the bars match the avatar when
            // the map appears.
            Viewer.OnPlayerHealthUpdated(raidData.CurrentAvatar.CurrentHealth, raidData.CurrentAvatar.MaxHealth);
            Viewer.OnPlayerPoisonLevelChanged(raidData.CurrentAvatar.ToxicLevel, raidData.CurrentAvatar.MaxHealth);
        }
        public void CompleteLastAmbushRoom()
        {
            // Runs after a won ambush battle. The room was already counted as explored at battle
            // start, so here it is only cleared, its neighbours opened and the ambush labels
            // refreshed.
            Model.Content.MakeRoomEmpty(lastAmbushRoomId);
            Model.Splitter.OpenNearby(lastAmbushRoomId);
            Model.Content.UpdateAmubshRoomLabels();
            Viewer.OnPlayerHealthUpdated(raidData.CurrentAvatar.CurrentHealth, raidData.CurrentAvatar.MaxHealth);
            Viewer.OnPlayerPoisonLevelChanged(raidData.CurrentAvatar.ToxicLevel, raidData.CurrentAvatar.MaxHealth);
        }

        private void OnContentAdded(int roomId, Content.CnType type, string contentId)
        {
            if(type == Content.CnType.Start)
            {
                // Start rooms are opened as soon as they are placed, giving the player a first
                // room to press.
                Model.Splitter.Open(roomId); 
            }
            if (type == Content.CnType.Box)
            {
                // Every box gets two points of capacity. Dictionary.Add throws if the same room id
                // is added again.
                boxCapacityInfo.Add(roomId, 2); 
            }
        }

        private void OnTerminalClosed(bool wasUsed)
        {
            // Runs for both outcomes: even an unused terminal empties its room, opens its
            // neighbours and counts as explored.
            var content = Model.Content.GetContent(lastTerminalRoomId);
            if (wasUsed)
            {
                if(content.Type == Content.CnType.HealTerminal)
                {
                    // Healing by MaxHealth fills health completely, and toxicity is reset at the
                    // same time.
                    raidData.CurrentAvatar.IncreaseHealth(raidData.CurrentAvatar.MaxHealth);
                    raidData.CurrentAvatar.RestoreToxicLevel();
                    Viewer.OnPlayerHealthUpdated(raidData.CurrentAvatar.CurrentHealth, raidData.CurrentAvatar.MaxHealth);
                    Viewer.OnPlayerPoisonLevelChanged(raidData.CurrentAvatar.ToxicLevel, raidData.CurrentAvatar.MaxHealth);
                    Singleton<DNAs>.Instance.SpendDna(Singleton<GlobalParamsManager>.Instance.HealTerminalDnaCost, "Terminal");
                    OnItemGained.Invoke(lastTerminalRoomId, IngameItem.ItType.Medkit);
                }
                if (content.Type == Content.CnType.AmmoTerminal)
                {
                    // First throws if no item has the stored ammo type.
                    var terminalItem = Singleton<Items>.Instance.GetAll().First(i => i.Type == terminalAmmo);
                    // The ammo amount and its credit cost come from the same lookup keyed by
                    // terminalAmmo.
                    Singleton<GlobalInventory>.Instance.AddAmmo(terminalItem.GetAmmoType(), Singleton<AmmoTerminalData>.Instance.AmmoValues[terminalAmmo]);
                    Singleton<Credits>.Instance.SpendCredits(Singleton<AmmoTerminalData>.Instance.AmmoCosts[terminalAmmo], "Terminal", false);
                    OnItemGained.Invoke(lastTerminalRoomId, terminalAmmo);
                }
            }
            raidData.IncreaseRoomsExplored();
            Model.Content.MakeRoomEmpty(lastTerminalRoomId);
            Model.Splitter.OpenNearby(lastTerminalRoomId);
        }
        private void OnRoomPressed(int roomId)
        {
            var content = Model.Content.GetContent(roomId);
            // A room without content does nothing.
            if (content == null) return;
            switch (content.Type)
            {
                case Content.CnType.Start:
                    Model.Content.MakeRoomEmpty(roomId);
                    Model.Splitter.OpenNearby(roomId);
                    raidData.IncreaseRoomsExplored();
                    break;
                case Content.CnType.Empty:
                    Model.Splitter.OpenNearby(roomId);
                    raidData.IncreaseRoomsExplored();
                    break;
                case Content.CnType.Finish:
                    raidData.IncreaseRoomsExplored();
                    // Unsubscribing here ignores any further room presses once the finish is
                    // reached.
                    Viewer.OnRoomPressed -= OnRoomPressed;
					// With no bosses, the raid ends at once and the finish room is stored as the
					// last ambush room. Otherwise the boss sequence runs on delays: the animation
					// at 0.2 s, the music restored at 1 s, and the battle started at 1.5 s.
					if (raidData.Bosses == null)
					{
						lastAmbushRoomId = roomId;
						OnMapFinished.Invoke();
					} 
					else {
						Viewer.StopFlying(); 
						
						// RaidSession.OnBattleEnded reads this flag to finish the raid instead of
						// returning to the map.
						raidData.bossRoomEntered = true;
						SingletonMonoBehaviour<SoundManager>.Instance.StopMusic(false);
						SingletonMonoBehaviour<SoundManager>.Instance.ReloadWeapon();
						SharedPanel.Instance.setVisibleForArsenalButton(true, false, 0f, 0f, false);
						
						Audio.PlaySound("boss", 0.25f, 0f, 1f);
						DOVirtual.DelayedCall(0.2f, delegate
						{
							Viewer.ShowBossAnimation(roomId);
						});
						DOVirtual.DelayedCall(1, delegate
						{
							SingletonMonoBehaviour<SoundManager>.Instance.RestoreMusic();
						});
						DOVirtual.DelayedCall(1.5f, delegate
						{
							OnBattleStarted.Invoke(roomId, raidData.bossesTypes);
						});
					}
                    break;
                case Content.CnType.Ambush:
                    Viewer.StopFlying();
                    lastAmbushRoomId = roomId;
                    OnBattleStarted.Invoke(roomId, Model.Content.GetBattleContent(roomId));
                    raidData.IncreaseRoomsExplored();
                    break;
                case Content.CnType.AmmoTerminal:
                    lastTerminalRoomId = roomId;
                    // Enum.Parse throws if the content id is not the name of an item type.
                    terminalAmmo = (IngameItem.ItType)Enum.Parse(typeof(IngameItem.ItType), content.ContentId);
                    Viewer.OpenAmmoTerminal(terminalAmmo);
                    break;
                case Content.CnType.HealTerminal:
                    lastTerminalRoomId = roomId;
                    Viewer.OpenHealTerminal();
                    break;
                case Content.CnType.Corpse:
                    // A searched corpse turns into an item room. It is not counted as explored and
                    // opens no neighbours until that item is picked up.
                    OnCorpseSearched.Invoke(roomId);
                    Singleton<Quests>.Instance.RegisterEvent(Quest.QtType.SearchCorpse, 1);
                    Singleton<AchievManager>.Instance.RegisterCorpseSearch();
                    Model.Content.MakeRoomItem(roomId);
                    break;
                case Content.CnType.Box:
                    {
                        // Trace: the entry starts at 2. The first press leaves 1 and label "box1".
                        // The second leaves 0 and "box0". The third gives -1, keeps the label at
                        // "box0", records the destruction and turns the room into an item.
                        int hp = boxCapacityInfo[roomId];
                        hp -= 1;
                        OnBoxAttacked.Invoke(roomId, "box" + (hp >= 0 ? hp : 0)); 
                        if(hp < 0) // box destroyed on this hit
                        {
                            Singleton<AchievManager>.Instance.RegisterBoxDestroy();
                            Singleton<Quests>.Instance.RegisterEvent(Quest.QtType.DestroyBox, 1);
                            Model.Content.MakeRoomItem(roomId); 
                        }
                        boxCapacityInfo[roomId] = hp;
                    }
                    break;
                case Content.CnType.Item:
                    var itemType = (IngameItem.ItType)Enum.Parse(typeof(IngameItem.ItType), content.ContentId);
                    var item = Singleton<Items>.Instance.GetAll().First(i => i.Type == itemType);
                    // The item kind decides whether the health bars need a refresh; only medkits
                    // change them here.
                    var kind = IngameItem.GetItemKind(itemType); 
                    raidData.CurrentAvatar.TakeItem(kind, item);
                    OnItemGained.Invoke(roomId, itemType); 
                    if(kind == IngameItem.ItKind.Medkit)
                    {
                        Viewer.OnPlayerHealthUpdated(raidData.CurrentAvatar.CurrentHealth, raidData.CurrentAvatar.MaxHealth);
                        Viewer.OnPlayerPoisonLevelChanged(raidData.CurrentAvatar.ToxicLevel, raidData.CurrentAvatar.MaxHealth);
                    }
                    raidData.IncreaseRoomsExplored();
                    Model.Content.MakeRoomEmpty(roomId);
                    Model.Splitter.OpenNearby(roomId);
                    break;
                default:
                    break;
            }
        }
    }
}
