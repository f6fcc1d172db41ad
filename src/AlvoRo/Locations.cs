using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AlvoRo
{
	/// <summary>
	/// The raid locations, read from the "locations" config table, and which of them the player has
	/// unlocked. Row: Id, Stars, MinRooms, MaxRooms, Goldbox, AmmoTerm, HealTerm, UnknownMon,
	/// MinMon, MaxMon, Weight, Unlocked, Content, ItemsOnMap, ItemsOnMonsters, Events; the last four
	/// are "name:weight" pairs separated by single spaces. Unlocked 1 opens a location from the
	/// start. Unlocked ids are saved like the monsters': B64X of space-separated ints in the
	/// "Locations.data" pref (CloudSaver.locations). Init and Clear must run before ParseLine, and
	/// Load after the config.
	/// </summary>
	public class Locations : Singleton<Locations>, IConfigParser
	{
		public string TableKey { get; set; }

		private List<Location> locations;
		private Dictionary<int, int> weights;
		private List<int> unlockedLocations;

		private const string PATH_LOCATIONS = "Locations.data";
		private const string EncriptionPassword = "ENCRYPTION_PASSWORD_PLACEHOLDER";

		public void Init()
		{
			InitTableKey("locations");
			Clear();
		}

		public void InitTableKey(string key)
		{
			TableKey = key;
		}

		public void Clear()
		{
			locations = new List<Location>();
			weights = new Dictionary<int, int>();
			unlockedLocations = new List<int>();
		}

		public IEnumerable<Location> GetAll()
		{
			return locations;
		}

		public Location GetLocationById(int id)
		{
			return locations.First(l => l.Id == id);
		}

		public void Unlock(int id)
		{
			if (!unlockedLocations.Contains(id))
			{
				unlockedLocations.Add(id);
				Save();
			}
		}

		public void UnlockAll()
		{
			foreach (Location location in locations)
			{
				Unlock(location.Id);
			}
		}

		public int GetAllUnlockedCount()
		{
			return unlockedLocations.Count;
		}

		/// <summary>
		/// Weighted pick by the Weight column among the unlocked locations. With none unlocked it
		/// falls back to location 1, the first raid's.
		/// </summary>
		public int GetRandomUnlockedLocationIdConsideringWeightGen()
		{
			List<Pair<float, int>> drop = new List<Pair<float, int>>();
			foreach (Location location in locations)
			{
				if (unlockedLocations.Contains(location.Id))
				{
					drop.Add(new Pair<float, int>(weights[location.Id], location.Id));
				}
			}
			if (drop.Count == 0)
			{
				Debug.LogWarning("No unlocked location, taking location 1");
				return 1;
			}
			return DropManager<int>.GenerateDrop(drop);
		}

		/// <summary>
		/// The share, in percent, of the given content ("monsters", "boxes", "items", "corpses")
		/// among a location's room contents; 0 when it has none.
		/// </summary>
		public float getProbabilityForLocationId(int id, string content)
		{
			Location location = GetLocationById(id);
			float sum = 0f;
			float weight = 0f;
			foreach (Pair<float, string> pair in location.Content)
			{
				sum += pair.X;
				if (pair.Y == content)
				{
					weight += pair.X;
				}
			}
			if (sum <= 0f)
			{
				return 0f;
			}
			return weight * 100f / sum;
		}

		public void ParseLine(string[] parsed, string currentHeader)
		{
			int id = Convert.ToInt32(parsed[0]);
			int stars = Convert.ToInt32(parsed[1]);
			int minRooms = Convert.ToInt32(parsed[2]);
			int maxRooms = Convert.ToInt32(parsed[3]);
			int goldboxChance = Convert.ToInt32(parsed[4]);
			int ammoTerminalChance = Convert.ToInt32(parsed[5]);
			int healTerminalChance = Convert.ToInt32(parsed[6]);
			int unknownMonsterChance = Convert.ToInt32(parsed[7]);
			int minMonsters = Convert.ToInt32(parsed[8]);
			int maxMonsters = Convert.ToInt32(parsed[9]);
			int weight = Convert.ToInt32(parsed[10]);
			bool unlocked = Convert.ToInt32(parsed[11]) == 1;

			Location location = new Location(id, stars, minRooms, maxRooms, goldboxChance, ammoTerminalChance, healTerminalChance, unknownMonsterChance);
			location.InitMonstersCount(minMonsters, maxMonsters);
			location.InitContent(ParseWeights(parsed[12], s => s));
			location.InitItems(ParseWeights(parsed[13], ParseItem), ParseWeights(parsed[14], ParseItem));
			location.InitEvents(ParseWeights(parsed[15], s => (MapEvent)Enum.Parse(typeof(MapEvent), s)));

			// A repeated id throws here.
			weights.Add(id, weight);
			locations.Add(location);

			if (unlocked && !unlockedLocations.Contains(id))
			{
				unlockedLocations.Add(id);
			}
		}

		/// <summary>
		/// Appends the saved unlocks to the ones open from the start.
		/// </summary>
		public void Load()
		{
			string str = PlayerPrefs.GetString(PATH_LOCATIONS, string.Empty);
			if (string.IsNullOrEmpty(str))
			{
				return;
			}
			str = B64X.Decrypt(str, EncriptionPassword);
			foreach (int id in str.Split(' ').Select(l => Convert.ToInt32(l)))
			{
				if (!unlockedLocations.Contains(id))
				{
					unlockedLocations.Add(id);
				}
			}
			Debug.Log("Loaded Locations " + string.Join(" ", unlockedLocations.Select(l => l.ToString()).ToArray()));
		}

		private void Save()
		{
			PlayerPrefs.SetString(PATH_LOCATIONS, B64X.Encrypt(string.Join(" ",
				unlockedLocations.Select(l => l.ToString()).ToArray()), EncriptionPassword));
		}

		private static IngameItem.ItType ParseItem(string name)
		{
			return (IngameItem.ItType)Enum.Parse(typeof(IngameItem.ItType), name);
		}

		/// <summary>
		/// "a:60 b:40" becomes [(60, a), (40, b)]; an empty cell gives an empty list.
		/// </summary>
		private static List<Pair<float, T>> ParseWeights<T>(string cell, Func<string, T> parseName)
		{
			List<Pair<float, T>> result = new List<Pair<float, T>>();
			if (string.IsNullOrEmpty(cell))
			{
				return result;
			}
			foreach (string pair in cell.Split(' '))
			{
				string[] nameWeight = pair.Split(':');
				result.Add(new Pair<float, T>(Convert.ToInt32(nameWeight[1]), parseName(nameWeight[0])));
			}
			return result;
		}
	}
}
