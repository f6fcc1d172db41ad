/*
 * Plain data for one playable location: identity, star count, room range, and chances for gold
 * boxes, terminals and unknown monsters. It also holds weighted lists of content, items and map
 * events. The constructor sets the scalar values; the lists and the monster range stay null or
 * zero until the matching Init methods are called.
 */
using System.Collections.Generic;
using AlvoRo;

namespace AlvoRo
{
    public class Location
    {
        public Location(int id, int starsCount, int minRooms, int maxRooms, int goldboxChance, int ammoTerminalChance,
            int healTerminalChance, int unknownMonsterChance)
        {
            Id = id;
            StarsCount = starsCount;

            MinRooms = minRooms;
            MaxRooms = maxRooms;

            GoldboxChance = goldboxChance;
            AmmoTerminalChance = ammoTerminalChance;
            HealTerminalChance = healTerminalChance;
            UnknownMonsterChance = unknownMonsterChance;
        }

        public int Id { get; private set; }

        public int StarsCount { get; private set; }

        /// <summary>
        /// Unlike the other values, the room range stays publicly settable after construction.
        /// </summary>
        public int MinRooms { get; set; }

        public int MaxRooms { get; set; }

        /// <summary>
        /// Stays at 0 until InitMonstersCount runs.
        /// </summary>
        public int MinMonstersInRoom { get; private set; }

        public int MaxMonstersInRoom { get; private set; }

        public int GoldboxChance { get; private set; }

        public int AmmoTerminalChance { get; private set; }

        public int HealTerminalChance { get; private set; }

        public int UnknownMonsterChance { get; private set; }



        /// <summary>
        /// Each entry pairs a float weight with a content name. The list is held by reference, so
        /// later changes by the caller show up here.
        /// </summary>
        public List<AlvoRo.Pair<float, string>> Content { get; private set; }

        public List<AlvoRo.Pair<float, IngameItem.ItType>> ItemsOnMap { get; private set; }

        public List<AlvoRo.Pair<float, IngameItem.ItType>> ItemsOnMonsters { get; private set; }

        public List<AlvoRo.Pair<float, MapEvent>> EventsOnMap { get; private set; }

        public void InitContent(List<AlvoRo.Pair<float, string>> content)
        {
            Content = content;
        }

        public void InitItems(List<AlvoRo.Pair<float, IngameItem.ItType>> items, List<AlvoRo.Pair<float, IngameItem.ItType>> monsterItems)
        {
            ItemsOnMap = items;
            ItemsOnMonsters = monsterItems;
        }

        public void InitEvents(List<AlvoRo.Pair<float, MapEvent>> events)
        {
            EventsOnMap = events;
        }

        public void InitMonstersCount(int min, int max)
        {
            MinMonstersInRoom = min;
            MaxMonstersInRoom = max;
        }
    }
}
