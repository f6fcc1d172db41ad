/*
 * Holds, per item type, two integers read from the "ammoterminal" config table: a value and a
 * cost. Clear creates the two dictionaries, so it must run before ParseLine, which fills both from
 * each row.
 */
using System;
using System.Collections.Generic;

namespace AlvoRo
{
    public class AmmoTerminalData : Singleton<AmmoTerminalData>, IConfigParser
    {
        public string TableKey { get; set; }

        public Dictionary<IngameItem.ItType, int> AmmoValues { get; private set; }

        public Dictionary<IngameItem.ItType, int> AmmoCosts { get; private set; }

        public void Clear()
        {
            AmmoValues = new Dictionary<IngameItem.ItType, int>();
            AmmoCosts = new Dictionary<IngameItem.ItType, int>();
        }

        public AmmoTerminalData()
        {
            InitTableKey("ammoterminal");
        }

        public void InitTableKey(string key)
        {
            TableKey = key;
        }

        /// <summary>
        /// Expects the columns type name, value and cost; a repeated type makes Dictionary.Add
        /// throw, and an unknown name makes Enum.Parse throw.
        /// </summary>
        public void ParseLine(string[] parsed, string currentHeader)
        {
            var itType = (IngameItem.ItType)Enum.Parse(typeof(IngameItem.ItType), parsed[0]);
            var value = Convert.ToInt32(parsed[1]);
            var cost = Convert.ToInt32(parsed[2]);

            AmmoValues.Add(itType, value);
            AmmoCosts.Add(itType, cost);
        }
    }
}
