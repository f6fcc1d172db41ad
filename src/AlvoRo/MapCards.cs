using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AlvoRo
{
	/// <summary>
	/// The world map cards and bosses per raid, read from the "mapcards" config tables. Card rows
	/// (Raid, Index, CardType, Value) fill card Index of a raid; rows under a header that also says
	/// "bosses" (Raid, Monsters) give a raid its bosses, monster type names separated by single
	/// spaces. Clear must run before ParseLine, and the monsters table must be read before the
	/// bosses are asked for.
	/// </summary>
	public class MapCards : Singleton<MapCards>, IConfigParser
	{
		/// <summary>
		/// The highest raid that hands out cards; a player past it gets everything at once.
		/// </summary>
		public static int lastNod;

		public string TableKey { get; set; }

		private Dictionary<int, Dictionary<int, MapCardInfo>> cards;
		private Dictionary<int, List<Monster.MnType>> bosses;

		public MapCards()
		{
			InitTableKey("mapcards");
		}

		public void InitTableKey(string key)
		{
			TableKey = key;
		}

		public void Clear()
		{
			cards = new Dictionary<int, Dictionary<int, MapCardInfo>>();
			bosses = new Dictionary<int, List<Monster.MnType>>();
			lastNod = 0;
		}

		public void ParseLine(string[] parsed, string currentHeader)
		{
			int raidId = Convert.ToInt32(parsed[0]);
			if (currentHeader.Contains("bosses"))
			{
				List<Monster.MnType> raidBosses = new List<Monster.MnType>();
				foreach (string name in parsed[1].Split(' '))
				{
					raidBosses.Add((Monster.MnType)Enum.Parse(typeof(Monster.MnType), name));
				}
				// A repeated raid throws.
				bosses.Add(raidId, raidBosses);
			}
			else
			{
				int index = Convert.ToInt32(parsed[1]);
				MapCardType cardType = (MapCardType)Enum.Parse(typeof(MapCardType), parsed[2]);
				string value = parsed[3];

				if (!cards.ContainsKey(raidId))
				{
					cards[raidId] = new Dictionary<int, MapCardInfo>();
				}
				// A repeated index throws.
				cards[raidId].Add(index, new MapCardInfo(cardType, value));
				lastNod = Mathf.Max(lastNod, raidId);
			}
		}

		/// <summary>
		/// Card indices run from 0 to this count minus one; 0 when the raid has no cards.
		/// </summary>
		public static int GetCardsCnt(int raidId)
		{
			Dictionary<int, MapCardInfo> raidCards;
			if (Instance.cards == null || !Instance.cards.TryGetValue(raidId, out raidCards) || raidCards.Count == 0)
			{
				return 0;
			}
			return raidCards.Keys.Max() + 1;
		}

		public bool haveCardsOnLevel(int raidId)
		{
			return GetCardsCnt(raidId) > 0;
		}

		/// <summary>
		/// Null when the raid has no card at that index.
		/// </summary>
		public MapCardInfo GetMapCard(int level, int nom)
		{
			Dictionary<int, MapCardInfo> raidCards;
			MapCardInfo card;
			if (cards == null || !cards.TryGetValue(level, out raidCards) || !raidCards.TryGetValue(nom, out card))
			{
				return null;
			}
			return card;
		}

		/// <summary>
		/// The raid's boss monsters, or null when it has none.
		/// </summary>
		public static List<Monster> GetBossesByLevel(int raidId)
		{
			List<Monster.MnType> raidBosses;
			if (Instance.bosses == null || !Instance.bosses.TryGetValue(raidId, out raidBosses))
			{
				return null;
			}
			return raidBosses.Select(t => Singleton<Monsters>.Instance.GetMonsterByType(t)).ToList();
		}
	}
}
