/*
 * Holds read-only drop data for one card: its id, drop chance, type string and minimum level,
 * which is 1 when not given.
 */
using System;
using UnityEngine;

namespace AlvoRo
{
    public class CardInfo
    {
        public string Id { get; private set; }
        public int DropChance { get; private set; }
        public string Type { get; private set; }
        public int MinLevel { get; private set; }

        public CardInfo(string id, int dropChance, string type, int minLevel = 1)
        {
            Id = id;
            DropChance = dropChance;
            Type = type;
            MinLevel = minLevel;
        }
    }
}
