/*
 * Loads the "items" config table into a list of IngameItem objects plus a per-type integer value,
 * then answers lookups and random picks over that list. Clear creates both collections and must
 * precede ParseLine. The money, heal and ammo getters all read the same value column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlvoRo;
using UnityEngine;

namespace AlvoRo
{
    public class Items : Singleton<Items>, IConfigParser
    {
        private List<IngameItem> items;
        private Dictionary<IngameItem.ItType, int> itemValues;

        public string TableKey { get; set; }

        public void Clear()
        {
            items = new List<IngameItem>();
            itemValues = new Dictionary<IngameItem.ItType, int>();
        }

        public Items()
        {
            InitTableKey("items");
        }

        public IEnumerable<IngameItem> GetAll()
        {
            return items;
        }

        public void InitTableKey(string key)
        {
            TableKey = key;
        }

        /// <summary>
        /// The columns are type name, value, exploration chance and victory chance. The value goes
        /// to the dictionary and the chances go to the item; a repeated type makes Dictionary.Add
        /// throw.
        /// </summary>
        public void ParseLine(string[] parsed, string currentHeader)
        {
            var itType = (IngameItem.ItType)Enum.Parse(typeof(IngameItem.ItType), parsed[0]);
            var value = Convert.ToInt32(parsed[1]);
            var expDropChance = Convert.ToInt32(parsed[2]);
            var victoryDropChance = Convert.ToInt32(parsed[3]);

            items.Add(new IngameItem(itType, expDropChance, victoryDropChance));
            itemValues.Add(itType, value);
        }

        /// <summary>
        /// Throws KeyNotFoundException for a type that had no parsed row.
        /// </summary>
        public int GetMoneyValue(IngameItem.ItType type)
        {
            return itemValues[type];
        }

        /// <summary>
        /// Ignores the table and takes the last character of the enum name as the amount, so Dna1
        /// gives 1 and Dna2 gives 2. TryParse writes 0 when that character is not a digit, and
        /// non-Dna types return 0.
        /// </summary>
        public int GetDnaValue(IngameItem.ItType type)
        {
            string typeName = type.ToString();

            if (typeName.StartsWith("Dna"))
            {
                int value = 1;

                char c = typeName.LastOrDefault();

                int.TryParse(c.ToString(), out value);

                return value;
            }

            return 0;
        }

        public int GetHealValue(IngameItem.ItType type)
        {
            return itemValues[type];
        }

        public int GetAmmoValue(IngameItem.ItType type)
        {
            return itemValues[type];
        }

        /// <summary>
        /// Unity's integer Random.Range excludes its upper bound, so every ammo item is equally
        /// likely. With no ammo items the call gets index 0 of an empty list and throws.
        /// </summary>
        public IngameItem GetRandomAmmo()
        {
            List<IngameItem> ls = new List<IngameItem>();

            foreach (IngameItem it in items)
            {
                if (IngameItem.GetItemKind(it.Type) == IngameItem.ItKind.Ammo)
                    ls.Add(it);
            }

            return ls[UnityEngine.Random.Range(0, ls.Count)];
        }

        public IngameItem GetItemByAmmoType(IngameItem.AmmoType ammoType)
        {
            foreach (var item in items)
            {
                if (IngameItem.GetItemKind(item.Type) == IngameItem.ItKind.Ammo && item.GetAmmoType() == ammoType)
                    return item;
            }

            return null;
        }

        /// <summary>
        /// Weights each item by the chance that forExploration selects and hands the pairs to
        /// DropManager.
        /// </summary>
        public IngameItem GetRandomItem(bool forExploration = false)
        {
            var pairList = new List<Pair<float, IngameItem>>();

            foreach (var item in items)
            {
                pairList.Add(new Pair<float, IngameItem>(forExploration ? item.ExplorationDropChance : item.VictoryDropChance, item));
            }

            return DropManager<IngameItem>.GenerateDrop(pairList);
        }
    }
}
