/*
 * Gives each map object that the splitter reports a role: one start room, one finish room,
 * optional ammo and heal terminals, and random content for the rest. Init subscribes to
 * DetailSplitter.OnRoomCreated, which sorts object ids into pools by type and link count.
 * FillRooms can only run after the splitter has reported its objects. Content records and per-room
 * ambush monster lists are kept by room id, and each addition or change is announced through
 * OnContentAdded, OnContentChanged or OnRoomMonsterCountChanged. PrepareForNextUse clears the
 * pools, records and monster lists before the next map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AlvoRo
{
    public class ContentManager
    {
        /// <summary>
        /// The events start with empty handlers, so they can be raised with no subscriber and need
        /// no null check.
        /// </summary>
        public event Action<int, Content.CnType, string> OnContentAdded = (a, b, c) => { };
        public event Action<int, int, bool> OnRoomMonsterCountChanged = (a, b, c) => { };
        public event Action<int, Content.CnType, string> OnContentChanged = (a, b, c) => { };

        private DetailSplitter splitter;

        private List<Content> content;
        /// <summary>
        /// Has an entry only for rooms that FillTypicalRooms turned into ambushes. Every Ambush
        /// content record has a matching entry here.
        /// </summary>
        private Dictionary<int, List<Monster.MnType>> battleContent;

        /// <summary>
        /// Filled by OnRoomCreated. After UniteRoomsInCorridors, corridors holds every id still
        /// available for content, and the other four lists are no longer read.
        /// </summary>
        private List<int> singleRooms;
        private List<int> typicalRooms;
        private List<int> singleHalls;
        private List<int> typicalHalls;
        private List<int> corridors;
        private int startRoomId;
        private int finishRoomId;

        private RaidData raidData;
        

        public ContentManager ()
        {
            content = new List<Content>();
            battleContent = new Dictionary<int, List<Monster.MnType>>();

            singleRooms = new List<int>();
            typicalRooms = new List<int>();
            singleHalls = new List<int>();
            typicalHalls = new List<int>();
            corridors = new List<int>();
        }

        /// <summary>
        /// Each call adds one more handler to the splitter's OnRoomCreated, so the pools fill as
        /// the splitter reports objects.
        /// </summary>
        public void Init(DetailSplitter nSplitter, RaidData data)
        {
            splitter = nSplitter;
            raidData = data;
            splitter.OnRoomCreated += OnRoomCreated;
        }

        public void PrepareForNextUse()
        {
            startRoomId = 0;

            content.Clear();
            battleContent.Clear();

            singleRooms.Clear();
            typicalRooms.Clear();
            singleHalls.Clear();
            typicalHalls.Clear();
            corridors.Clear();
        }

        /// <summary>
        /// The order matters. The finish is chosen by distance from startRoomId, so the start must
        /// exist first. Start and finish leave the pools before they are merged into corridors, and
        /// each terminal leaves corridors before the remaining ids get random content.
        /// </summary>
        public void FillRooms(Configuration config)
        {
            CreateStart();
            CreateFinish();
            UniteRoomsInCorridors();

            if(config.NeedAmmoTerminal)
                CreateTerminal(Content.CnType.AmmoTerminal);
            
            if(config.NeedHealTerminal)
                CreateTerminal(Content.CnType.HealTerminal);

            FillTypicalRooms();

            // content.Count includes the start, finish and terminal records, not only the randomly
            // filled rooms.
            raidData.IncreaseRoomCount(content.Count);
        }

        /// <summary>
        /// Expects id to already have a content record. The new item is drawn from the location's
        /// ItemsOnMap drop table, and its type name becomes the content id.
        /// </summary>
        public void MakeRoomItem(int id)
        {
            Content roomContent = GetContent(id);
            IngameItem.ItType dropItem = DropManager<IngameItem.ItType>.GenerateDrop(raidData.CurrentLocation.ItemsOnMap);
            roomContent.MakeItem(dropItem.ToString());
            OnContentChanged(roomContent.RoomId, roomContent.Type, roomContent.ContentId);
        }

        public void MakeRoomEmpty(int id)
        {
            // The finish room keeps its content, so the exit stays on the map.
            if(id == finishRoomId)
                return;
            Content roomContent = GetContent(id);
            roomContent.MakeEmpty();
            OnContentChanged(roomContent.RoomId, roomContent.Type, roomContent.ContentId);
        }

        /// <summary>
        /// Reports again, for every ambush room, its monster count and whether any of its monsters
        /// is a quest monster.
        /// </summary>
        public void UpdateAmubshRoomLabels()
        {
            foreach(Content content in content)
            {
                if(content.Type == Content.CnType.Ambush)
                {
                    List<Monster.MnType> monsters = battleContent[content.RoomId];
                    bool killQuestMonster = false;
                    foreach(Monster.MnType monster in monsters)
                        killQuestMonster |= Singleton<Quests>.Instance.IsQuestMonster(monster);    

                    OnRoomMonsterCountChanged(content.RoomId, monsters.Count, killQuestMonster);
                }
            }
        }

        public Content GetContent(int id)
        {
            // Returns null for a room without a record. SingleOrDefault throws if two records
            // share a room id.
            return content.SingleOrDefault(c => c.RoomId == id);
        }

        public List<Monster.MnType> GetBattleContent(int id)
        {
            // Throws KeyNotFoundException for a room that is not an ambush.
            return battleContent[id];
        }
        
        #region Creating new
        /// <summary>
        /// Sorts one reported object by type and link count. A Room with one link goes to
        /// singleRooms and one with more goes to typicalRooms, while a Room with zero links goes to
        /// no pool. Inner rooms go to corridors whatever their links. Halls with exactly one link
        /// go to singleHalls and all others, zero links included, go to typicalHalls. Junctions and
        /// wide corridors match no branch, so they never receive content.
        /// </summary>
        private void OnRoomCreated(int id, ExplorableType type, int linksCount)
        {
            if(type == ExplorableType.Room && linksCount == 1)
                singleRooms.Add(id);
            
            if(type == ExplorableType.Room && linksCount > 1)
                typicalRooms.Add(id);

            if(type == ExplorableType.InnerRoom)
                corridors.Add(id);

            if(type == ExplorableType.RombHall || type == ExplorableType.Hall || type == ExplorableType.CenterHall || type == ExplorableType.SemiHall)
            {
                if(linksCount == 1)
                    singleHalls.Add(id);
                else
                    typicalHalls.Add(id);
            }
        }

        private void CreateFinish()
        {
            // Taken from the single rooms and halls farthest from the start room, or at random
            // when there are none.
            int finishId = GetFarestSingleRoomOrHall();

            // The id is removed from every pool, because the fallback in GetFarestSingleRoomOrHall
            // can pick from typicalRooms or corridors as well.
            singleHalls.Remove(finishId);
            typicalHalls.Remove(finishId);
            typicalRooms.Remove(finishId);
            singleRooms.Remove(finishId);
            corridors.Remove(finishId);
            finishRoomId = finishId;

            content.Add(new Content(finishId, Content.CnType.Finish, string.Empty));
            OnContentAdded(finishId, Content.CnType.Finish, string.Empty);
        }

        private void CreateStart() 
        {
            // Rooms with more than one link are preferred as the start, and one-link rooms are
            // used only when none exist. Either way at least one Room must have been reported.
            int startId = typicalRooms.Count == 0 ? 
                        singleRooms[UnityEngine.Random.Range(0, singleRooms.Count)] :
                        typicalRooms[UnityEngine.Random.Range(0, typicalRooms.Count)];

            typicalRooms.Remove(startId);
            singleRooms.Remove(startId);
            startRoomId = startId;

            content.Add(new Content(startId, Content.CnType.Start, string.Empty));
            OnContentAdded(startId, Content.CnType.Start, string.Empty);
        }

        private void UniteRoomsInCorridors()
        {
            // The merged list keeps inner rooms first, then typical rooms, single rooms, typical
            // halls and single halls. This order is the order in which FillTypicalRooms assigns
            // content.
            corridors.AddRange(typicalRooms);
            corridors.AddRange(singleRooms);

            corridors.AddRange(typicalHalls);
            corridors.AddRange(singleHalls);
        }

        private void CreateTerminal(Content.CnType terminalType)
        {
            // Draws uniformly from corridors. If the pick is the start or finish room, the method
            // calls itself to draw again.
            int roomId = corridors[UnityEngine.Random.Range(0, corridors.Count)];

            if(roomId == startRoomId || roomId == finishRoomId)
            {
                CreateTerminal(terminalType);
                return;
            }

            // Removing the id keeps FillTypicalRooms from giving the room more content and stops
            // the second terminal from landing on the same room.
            corridors.Remove(roomId);

            // Only an ammo terminal carries a random ammo type name as its content id. A heal
            // terminal's content id is empty.
            string terminalContent = terminalType == Content.CnType.AmmoTerminal ? 
                                        Singleton<Items>.Instance.GetRandomAmmo().Type.ToString() : 
                                        string.Empty;

            content.Add(new Content(roomId, terminalType, terminalContent));
            OnContentAdded(roomId, terminalType, terminalContent);   
        }

        private void FillTypicalRooms() 
        {
            // Each remaining id receives one category from GetContentForCorridor. A category other
            // than the four handled below leaves the room without a record.
            foreach (int id in corridors)
            {
                if(id == startRoomId || id == finishRoomId)
                    continue;

                string content = GetContentForCorridor();
                if(content == "monsters")
                {
                    List<Monster.MnType> monsters = BattleContentGenerator.Generate(raidData);
                    // The room's label is the lowercased type name of one randomly chosen monster
                    // from the generated group.
                    Monster.MnType monsterType = monsters[UnityEngine.Random.Range(0, monsters.Count)];
                    string label = monsterType.ToString().ToLower();
                    bool questLabel = false;

                    raidData.CountMonsterDifficultyForRoom(monsters);

                    foreach (Monster.MnType m in monsters)
                        questLabel |= Singleton<Quests>.Instance.IsQuestMonster(m);

                    raidData.IncreaseMonsterCount(monsters.Count);
                    // Add throws on a repeated id. Each id enters corridors from one pool only, so
                    // each id is visited once.
                    battleContent.Add(id, monsters);
                    this.content.Add(new Content(id, Content.CnType.Ambush, label));
                    OnContentAdded(id, Content.CnType.Ambush, label);   
                    OnRoomMonsterCountChanged(id, monsters.Count, questLabel);    
                }
                else if(content == "boxes")
                {
                    this.content.Add(new Content(id, Content.CnType.Box, "box2"));
                    OnContentAdded(id, Content.CnType.Box, "box2");
                   
                }
                else if(content == "items")
                {
                    string item = DropManager<IngameItem.ItType>.GenerateDrop(raidData.CurrentLocation.ItemsOnMap).ToString();
                    this.content.Add(new Content(id, Content.CnType.Item, item));
                    OnContentAdded(id, Content.CnType.Item, item);
                   
                }
                else if(content == "corpses")
                {
                    // The integer Random.Range excludes 9, so the sprite names run from corpse1 to
                    // corpse8.
                    string corpse = "corpse" + UnityEngine.Random.Range(1, 9);
                    this.content.Add(new Content(id, Content.CnType.Corpse, corpse));
                    OnContentAdded(id, Content.CnType.Corpse, corpse);
                   
                }
            }
        }
        #endregion

        /// <summary>
        /// Under Carnage or Boxes, Random.Range(0, 100) yields 0 to 99, and &lt;= 85 accepts 86 of
        /// those values. That gives 86% corpses or boxes and 14% monsters. Without those events the
        /// category comes from the location's weighted Content table.
        /// </summary>
        private string GetContentForCorridor()
        {
            if(raidData.CurrentMapEvent == MapEvent.Carnage)
            {
                if(UnityEngine.Random.Range(0, 100) <= 85)
                    return "corpses";
                else
                    return "monsters";
            }
            else if(raidData.CurrentMapEvent == MapEvent.Boxes)
            {
                if(UnityEngine.Random.Range(0, 100) <= 85)
                    return "boxes";
                else
                    return "monsters";
            }
            else return DropManager<string>.GenerateDrop(raidData.CurrentLocation.Content);
        }


        /// <summary>
        /// Measures the straight-line distance from the start room's anchor to each single room and
        /// hall and keeps the largest. The comparison is strictly greater, so a tie keeps the first
        /// one found, and a candidate at distance 0 is never chosen. The local finishRoomId hides
        /// the field of the same name; CreateFinish sets the field.
        /// </summary>
        private int GetFarestSingleRoomOrHall()
        {
            List<int> availableRooms = new List<int>();
            int finishRoomId = -1;
            float distance = 0f;
            availableRooms.AddRange(singleRooms);
            availableRooms.AddRange(singleHalls);
            
            foreach(int room in availableRooms)
            {
                float tempDistance = splitter.GetDistanceBetweenRooms(startRoomId, room);
                if(tempDistance > distance)
                {
                    distance = tempDistance;
                    finishRoomId = room;
                }
            }
            
            // The value -1 remains only when there were no single rooms or halls. The exit then
            // falls back to a random typical room, or else to a random entry of corridors.
            if(finishRoomId == -1)
            {
                Debug.Log("<color=orange> Выбор случайной комнаты для выхода </color>");
                if(typicalRooms.Count > 0)
                    return typicalRooms[UnityEngine.Random.Range(0, typicalRooms.Count)];
                else
                    return corridors[UnityEngine.Random.Range(0, corridors.Count)];
            }
            else
            {
                Debug.Log("<color=orange> найдена самая удаленная комната </color>" + finishRoomId);
                return finishRoomId;
            }
        }
    }
}
