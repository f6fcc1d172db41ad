using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AlvoRo
{
	/// <summary>
	/// The gold box card pools, read from the "cards" config table. Row: Id, Type, DropChance,
	/// MinLevel, Pool, where Pool is "common" or "premium". Cards are drawn weighted by DropChance
	/// among those whose MinLevel the current raid has reached. Clear must run before ParseLine.
	/// </summary>
	public class Cards : Singleton<Cards>, IConfigParser
	{
		public string TableKey { get; set; }

		private List<CardInfo> commonCards;
		private List<CardInfo> premiumCards;

		public Cards()
		{
			InitTableKey("cards");
		}

		public void InitTableKey(string key)
		{
			TableKey = key;
		}

		public void Clear()
		{
			commonCards = new List<CardInfo>();
			premiumCards = new List<CardInfo>();
		}

		public void ParseLine(string[] parsed, string currentHeader)
		{
			string id = parsed[0];
			string type = parsed[1];
			int dropChance = Convert.ToInt32(parsed[2]);
			int minLevel = Convert.ToInt32(parsed[3]);
			string pool = parsed[4];

			CardInfo card = new CardInfo(id, dropChance, type, minLevel);
			if (pool == "premium")
			{
				premiumCards.Add(card);
			}
			else if (pool == "common")
			{
				commonCards.Add(card);
			}
			else
			{
				throw new FormatException("Card " + id + ": unknown pool '" + pool + "'");
			}
		}

		/// <summary>
		/// A premium gold box draws from the premium pool, any other from the common one; if the
		/// premium pool has nothing for this raid yet, the common pool is used. The table has no
		/// rarity column, so a rare draw takes from the same pools.
		/// </summary>
		public CardInfo GetRandomCard(bool rare, bool premium)
		{
			int raidId = Singleton<PlayerProgressManager>.Instance.CurrentRaidId;
			List<CardInfo> pool = premium ? premiumCards : commonCards;

			List<Pair<float, CardInfo>> drop = Available(pool, raidId);
			if (drop.Count == 0 && pool != commonCards)
			{
				Debug.LogWarning("No premium card for raid " + raidId + ", drawing a common one");
				drop = Available(commonCards, raidId);
			}
			if (drop.Count == 0)
			{
				Debug.LogError("No card to draw for raid " + raidId);
				return null;
			}
			return DropManager<CardInfo>.GenerateDrop(drop);
		}

		/// <summary>
		/// The mercenarie card of that type, from either pool; a type missing from the table gets a
		/// card of its own that never drops.
		/// </summary>
		public CardInfo GetMercenarieCardInfoByType(Mercenarie.MercType mercType)
		{
			string id = mercType.ToString();
			CardInfo card = commonCards.Concat(premiumCards).FirstOrDefault(c => c.Type == "mercenarie" && c.Id == id);
			if (card == null)
			{
				Debug.LogWarning("No mercenarie card for " + id);
				card = new CardInfo(id, 0, "mercenarie");
			}
			return card;
		}

		private static List<Pair<float, CardInfo>> Available(List<CardInfo> pool, int raidId)
		{
			List<Pair<float, CardInfo>> drop = new List<Pair<float, CardInfo>>();
			foreach (CardInfo card in pool)
			{
				if (card.MinLevel <= raidId)
				{
					drop.Add(new Pair<float, CardInfo>(card.DropChance, card));
				}
			}
			return drop;
		}
	}
}
