/*
 * Keeps the player's stock: ammo per type, weapon counts, weapon levels, each mercenary's weapon
 * list and equipped weapon, and the gold box count. Each part is stored in PlayerPrefs as a
 * B64X-encrypted string of space-separated tokens, mostly "Key*Value", and each Save method writes
 * a whole collection at once. Init creates the collections and calls Load, so it must run before
 * any other member. Load reads gold boxes, ammo, mercenary data and weapons in that order, then
 * rewrites the weapon data. Equipped weapons are restored only by LoadPrevouslyEquippedWeapons,
 * which Load does not call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AlvoRo
{
	public class GlobalInventory : Singleton<GlobalInventory>
	{
		private const string EncriptionPassword = "ENCRYPTION_PASSWORD_PLACEHOLDER";

		/// <summary>
		/// Searched linearly by ammo type. AddAmmo changes a found pair in place, so each type
		/// appears at most once.
		/// </summary>
		private List<Pair<IngameItem.AmmoType, int>> ammo;
		/// <summary>
		/// Ordered by enum value. RemoveWeapon deletes a key once its count reaches zero or less.
		/// </summary>
		private SortedDictionary<Weapon.WpType, int> weaponsCounts;
		private SortedDictionary<Weapon.WpType, int> levelsByWeaponType;
		private SortedDictionary<Mercenarie.MercType, List<Weapon.WpType>> mercWeapons;
		private SortedDictionary<Mercenarie.MercType, Weapon.WpType> equippedWeaponTypes;

		/// <summary>
		/// Held encrypted in memory as well as in PlayerPrefs, and decrypted by GoldBoxes on every
		/// read; an empty string means zero.
		/// </summary>
		private string goldBoxes;
		
		public event Action<int> OnGoldBoxesChanged = (int a) => { return; };


		public void Init()
		{
			Debug.Log("GlobalInventory Init");
			ammo = new List<Pair<IngameItem.AmmoType, int>>();
			weaponsCounts = new SortedDictionary<Weapon.WpType, int>();
			mercWeapons = new SortedDictionary<Mercenarie.MercType, List<Weapon.WpType>>();
			equippedWeaponTypes = new SortedDictionary<Mercenarie.MercType, Weapon.WpType>();
			levelsByWeaponType = new SortedDictionary<Weapon.WpType, int>();
			Load();
		}

		/// <summary>
		/// Gets or sets the gold boxes.
		/// </summary>
		/// <value>The gold boxes.</value>
		public int GoldBoxes
		{
			get 
			{
				int ret;
				string source = goldBoxes;
				if (string.IsNullOrEmpty(source))
				{
					ret = 0;
				}
				else
				{
					string decrypted = B64X.Decrypt(source, EncriptionPassword);
					ret = Convert.ToInt32(decrypted);
				}
				return ret;
			}			
			set
			{
				// Encrypts the value, notifies listeners with the new count, then persists it, so
				// listeners run before the save.
				goldBoxes = B64X.Encrypt(value.ToString(), EncriptionPassword);
				OnGoldBoxesChanged(value);
				SaveGoldboxes();
			}
		}

		public SortedDictionary<Weapon.WpType, int> GetWeapons()
		{
			return weaponsCounts;
		}
		
		public int getCountByWeaponType(Weapon.WpType type)
		{
			if (weaponsCounts.ContainsKey(type) == false)
			{
				return 0;	
			}
			else
			{
				return weaponsCounts[type];
			}
			
		}

		public bool haveWeapon(Weapon.WpType wptype)
		{
			bool bresult = false;

			// Same result as a key lookup: true when the type has any entry in weaponsCounts.
			foreach (var wp in weaponsCounts.Keys)
			{
				if (wp == wptype)
				{
					bresult = true;
					break;
				}
			}


			return bresult;
		}

		public void EquipWeapon(Mercenarie.MercType merc, Weapon.WpType  weapon, bool saving = true)
		{
			// Replaces the mercenary's list with just this weapon instead of appending to it.
			mercWeapons[merc] = (new List<Weapon.WpType>() { weapon });
			equippedWeaponTypes[merc] = weapon;
			if (saving)
			{
				SaveMercsData();
			}
		}

		
		public void AddWeapon(Weapon.WpType type, bool saving = true, int count = 1)
		{
			Debug.Log("AddWeapon "+type);
			// A first copy also registers a new weapon with the achievement manager; later copies
			// only raise the count, e.g. a count of 2 plus AddWeapon(t, true, 3) gives 5.
			if (weaponsCounts.ContainsKey(type) == false)
			{
				Singleton<AchievManager>.Instance.RegisterNewWeapon();
				weaponsCounts.Add(type, count);
				Debug.Log("created");
			}
			else
			{
				Debug.Log("+"+count);
				weaponsCounts[type] += count;
			}

			if (saving)
			{
				SaveWeapon();
			}

		}

		public List<Weapon.WpType> GetAllWeaponsTypes(Mercenarie.MercType merc)
		{
			if (!mercWeapons.ContainsKey(merc))
			{
                return new List<Weapon.WpType>();                
			}
			return mercWeapons[merc];            
		}

		public bool HaveWeapons(Mercenarie.MercType mercType)
		{
			var weaponCounts = GetWeapons();

			// True when any weapon at all is owned, whatever the mercenary; otherwise true only
			// when this mercenary's list has more than one entry.
			if (weaponCounts.ToList().Count > 0)
			{
				return true;
			}

			var allWeaponsTypes = GetAllWeaponsTypes(mercType);

			if (allWeaponsTypes.Count > 1)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// When the mercenary has nothing equipped, the first owned weapon by enum order is
		/// equipped, in memory only. With nothing owned it returns null, and the caller gives the
		/// mercenary's axe.
		/// </summary>
		public Weapon.WpType? GetCurrentWeaponTypeForMercenarie(Mercenarie.MercType merc)
		{
			if (!equippedWeaponTypes.ContainsKey(merc))
			{
				Debug.Log("GetCurrentWeaponTypeForMercenarie " + merc+" no equipped");
				if (weaponsCounts.Count == 0) return null;
				Weapon.WpType type = weaponsCounts.First().Key;				
				equippedWeaponTypes.Add(merc, type);
				return type;
			}
			return equippedWeaponTypes[merc];			
		}

		public Weapon GetActualWeaponNew(Mercenarie merc)
		{
			return GetActualWeaponByMercType(merc.Type);
		}

		public Weapon GetActualWeaponByMercType(Mercenarie.MercType mType)
		{
			Weapon.WpType? wpType = GetCurrentWeaponTypeForMercenarie(mType);

			// With no owned weapon, the mercenary's axe type is looked up and returned at its
			// checked level.
			if (!wpType.HasValue)
			{
				Weapon.WpType axeWeapon = Singleton<Mercenaries>.Instance.getAxeForMercenarieType(mType);
				Debug.Log("<color=blue>GetActualWeaponNew</color> axeWeapon = "+axeWeapon);
				return Singleton<WeaponsNew>.Instance.getWeaponCheckingLevel(axeWeapon);
			}

			return Singleton<WeaponsNew>.Instance.getWeaponCheckingLevel(wpType.Value);
		}

		/// <summary>
		/// Picks the first weapon in the mercenary's list that needs ammo and has some, otherwise
		/// the last endless-ammo weapon. E.g. [Pistol with 0 ammo, Chainsaw endless, Rifle with 5]
		/// gives Rifle, and with Rifle at 0 it gives Chainsaw. An empty list, or one with no usable
		/// weapon, leaves the index at -1 and the indexer throws.
		/// </summary>
		public Weapon GetActualWeapon(Mercenarie.MercType merc)
		{
			List<Weapon> weapons = new List<Weapon>();
			List<Weapon.WpType> types = GetAllWeaponsTypes(merc);

			int withAmmoIndex = -1;
			int withEndlessAmmoIndex = -1;
			foreach (var type in types)
			{
				Weapon weap = Singleton<WeaponsNew>.Instance.getWeaponCheckingLevel(type);
				// Sets each weapon's Level from the stored levels, defaulting to 1.
				weap.Level = getCurrentLevelForWeaponType(type);

				int ammo = GetAmmo(weap.AmmoType);
				weapons.Add(weap);

				if (weap.EndlessAmmo)
				{
					withEndlessAmmoIndex = weapons.IndexOf(weap);
				}
				else
				{
					if ((withAmmoIndex == -1) && (ammo > 0))
					{
						withAmmoIndex = weapons.IndexOf(weap);
					}
				}								
			}

			return weapons[(withAmmoIndex != -1) ? (withAmmoIndex) : (withEndlessAmmoIndex)];
		}

		public void setLevelForWeaponType(Weapon.WpType type, int level)
		{
			// Changes memory only; the level reaches PlayerPrefs the next time SaveWeapon runs.
			levelsByWeaponType[type] = level;
		}

		public int getCurrentLevelForWeaponType(Weapon.WpType type)
		{
			if (levelsByWeaponType.ContainsKey(type))
			{
				return levelsByWeaponType[type];
			}
			else
			{
				return 1;
			}
		}

		public void AddAmmo(IngameItem.AmmoType ammoType, int count)
		{
			Pair<IngameItem.AmmoType, int> item = ammo.FirstOrDefault(i => i.X == ammoType);
			if (item == null)
			{
				ammo.Add(new Pair<IngameItem.AmmoType, int>(ammoType, count));
			}
			else
			{
				item.Y += count;
			}
			// Every call registers the added count with quests, then saves the whole ammo list.
			Singleton<Quests>.Instance.RegisterGatherAmmo(count, ammoType);
			SaveAmmo();
		}

		public int GetAmmo(IngameItem.AmmoType ammoType)
		{
			Pair<IngameItem.AmmoType, int> item = ammo.FirstOrDefault(i => i.X == ammoType);
			return item != null ? item.Y : 0;
		}
		public void DecAmmo(IngameItem.AmmoType ammoType, int count)
		{
			Pair<IngameItem.AmmoType, int> item = ammo.FirstOrDefault(i => i.X == ammoType);
			if (item != null)
			{
				// Clamped at zero, so 5 minus 8 leaves 0. An unknown type stays absent, but the
				// list is still saved.
				item.Y = Mathf.Max(item.Y - count, 0);
			}
			SaveAmmo();
		}

		public void RemoveWeapon(Weapon.WpType wpType, int quantity = 1)
		{
			if (weaponsCounts.ContainsKey(wpType))
			{
				weaponsCounts[wpType] -= quantity;

				// A count at or below zero removes the key, e.g. 2 minus 3 gives -1 and the weapon
				// is dropped. A missing type changes nothing, but the weapons are still saved.
				if (weaponsCounts[wpType] <= 0)
				{
					Debug.Log("<color=red> удаляем слишком много оружия. оружие "+wpType+" пропадает</color>");
					weaponsCounts.Remove(wpType);
				}
			}
			SaveWeapon();
		}

		public void RemoveWeapon(Mercenarie.MercType merc, Weapon.WpType weapon)
		{
			// Throws KeyNotFoundException if the mercenary has no list. Removing the equipped
			// entry makes GetCurrentWeaponTypeForMercenarie fall back to the first owned weapon.
			mercWeapons[merc].Remove(weapon);
			equippedWeaponTypes.Remove(merc);
			SaveMercsData();
		}

		public void UnlockAllWeapons(bool cardsOnly = true)
		{
			// Each name gets a number suffix, and the result must match a WpType member or
			// Enum.Parse throws.
			string[] types = { "Chainsaw", "Pistol", "Rifle", "Shotgun", "Chaingun", "RocketLauncher", "SniperRifle", "Plasmagun" };

			foreach (string eachBaseType in types)
			{
				for (int i = 1; i <= 4; i++)
				{
					// Variant 3 is never added. With cardsOnly, SniperRifle and Plasmagun get only
					// variant 1 and every other name gets 1, 2 and 4; without it, all names get 1,
					// 2 and 4. Weapons already owned are skipped, and each new one is saved as it
					// is added.
					if(i!=3)
					if ((!(cardsOnly)) || (i < 2) || ((!eachBaseType.Equals("SniperRifle")) && (!eachBaseType.Equals("Plasmagun"))))
					{
						Weapon.WpType wpType = (Weapon.WpType)Enum.Parse(typeof(Weapon.WpType), eachBaseType + i.ToString());
						if (!haveWeapon(wpType))
							AddWeapon(wpType);
					}
				}
			}
		}

		private void SaveGoldboxes()
		{
			PlayerPrefs.SetString("GlobalInventory.data1", goldBoxes);
		}

		private void SaveAmmo()
		{
			// Written before encryption as "Type*count" tokens joined by spaces, e.g. two types
			// give "A*12 B*3".
			PlayerPrefs.SetString(
				"GlobalInventory.data2",
				B64X.Encrypt(
							string.Join(" ", ammo.Select(i => i.X + "*" + i.Y).ToArray()),
							EncriptionPassword
							)
				);
		}

		public void SaveWeapon()
		{
			Debug.Log("<color=yellow>++++++++++++++++++++++++++сохранение открытого оружия и их уровней </color>");

			PlayerPrefs.SetString(
				"GlobalInventory.weapons",
				B64X.Encrypt(
							string.Join(" ", weaponsCounts.Select(i => i.Key + "*" + i.Value).ToArray()),
							EncriptionPassword
							)
				);


			// Every level token is followed by a space, which leaves a trailing space that the
			// loader skips.
			string knownLevelsStr = "";
			foreach (Weapon.WpType wType in levelsByWeaponType.Keys)
			{
				int level = levelsByWeaponType[wType];
				knownLevelsStr = knownLevelsStr + wType.ToString() + "*" + level.ToString()+" ";
			}

			PlayerPrefs.SetString(
			"GlobalInventory.levels",
			B64X.Encrypt(
					knownLevelsStr,
					EncriptionPassword
					)
				);

		}

		public void SaveMercsData()
		{
			Debug.Log("<color=yellow> ***************************** сохранение открытых наемников и выбранного оружия </color>"+mercWeapons.Count);
			List<string> preparedForSavingMercs = new List<string>();
			foreach (KeyValuePair<Mercenarie.MercType, List<Weapon.WpType>> keyValue in mercWeapons)
			{
				preparedForSavingMercs.Add(keyValue.Key.ToString());


				// Each mercenary's weapon list is stored under its own key, "GlobalInventory."
				// plus the lowercased type name. data4 then lists the mercenary names that load
				// uses to find those keys.
				PlayerPrefs.SetString(
					"GlobalInventory." + keyValue.Key.ToString().ToLower(),
					B64X.Encrypt(
						string.Join(" ", keyValue.Value.Select(w => w.ToString()).ToArray()),
						EncriptionPassword
					)
				);
			}

			PlayerPrefs.SetString(
				"GlobalInventory.data4",
				B64X.Encrypt(
					string.Join(" ", preparedForSavingMercs.ToArray()),
					EncriptionPassword
					)
				);
            
		    List<string> equippedWeaponsList = new List<string>();
		    foreach (var kvp in equippedWeaponTypes)
		    {
		        // Tokens are "Merc*Weapon", read back by LoadPrevouslyEquippedWeapons.
		        equippedWeaponsList.Add(kvp.Key + "*" + kvp.Value.ToString());
		    }
            PlayerPrefs.SetString(
		        "GlobalInventory.equipped",
                B64X.Encrypt(string.Join(" ", equippedWeaponsList.ToArray()), EncriptionPassword)
            );
		}


		public void Load()
		{
			string source = PlayerPrefs.GetString("GlobalInventory.data1", string.Empty);
			if (string.IsNullOrEmpty(source) == false)
			{
				// Kept as stored, still encrypted; the GoldBoxes getter decrypts it.
				goldBoxes = source;
			}
			else
			{
				goldBoxes = string.Empty;
			}
			LoadAmmo();
			// Mercenary data loads before weapons, so any counts it adds are overwritten by saved
			// counts in LoadWeapons. SaveWeapon then writes the merged result, including any
			// migration from the old format.
			LoadMercsData();
			LoadWeapons();//делаем из старого - новое оружие
			SaveWeapon();
		}

		private void LoadAmmo()
		{
			string source = PlayerPrefs.GetString("GlobalInventory.data2", string.Empty);
			if (string.IsNullOrEmpty(source) == false)
			{
				string decrypted = B64X.Decrypt(source, EncriptionPassword);
				string[] parsed = decrypted.Split(' ');
				foreach (string line in parsed)
				{
					string[] parts = line.Split('*');
					ammo.Add(
							new Pair<IngameItem.AmmoType, int>(
								(IngameItem.AmmoType)Enum.Parse(typeof(IngameItem.AmmoType), parts[0]),
								Convert.ToInt32(parts[1])
								)
					);
				}
			}
		}

		private void LoadMercsData()
		{
			string source = PlayerPrefs.GetString("GlobalInventory.data4", string.Empty);
			if (string.IsNullOrEmpty(source) == false)
			{
				string decrypted = B64X.Decrypt(source, EncriptionPassword);
				string[] parsed = decrypted.Split(' ');
				foreach (string line in parsed)
				{
					Mercenarie.MercType mercType = (Mercenarie.MercType)Enum.Parse(typeof(Mercenarie.MercType), line);
					// Each saved name gets an empty list unless it already has one; the weapons
					// are filled in afterwards.
					if (!mercWeapons.ContainsKey(mercType))
                        mercWeapons[mercType] = new List<Weapon.WpType>();
                }
			}
            Debug.Log( mercWeapons.Count);
			// The keys are copied first because LoadMercWeapons assigns into mercWeapons, and
			// assigning into a dictionary while enumerating its keys invalidates the enumerator.
			List<Mercenarie.MercType> keys = new List<Mercenarie.MercType>();						
			foreach (var k in mercWeapons.Keys)
			{
				keys.Add(k);
			}
			
			foreach (var k in keys)
			{
				LoadMercWeapons(k);
			}


		}

		private void LoadMercWeapons(Mercenarie.MercType merc)
		{
			string source = PlayerPrefs.GetString("GlobalInventory." + merc.ToString().ToLower(), string.Empty);
			Debug.Log(source);
			if (string.IsNullOrEmpty(source) == false)
			{
				string decrypted = B64X.Decrypt(source, EncriptionPassword);
				string[] parsed = decrypted.Split(' ');
				foreach (string line in parsed)
				{
					Debug.Log("currently parsing : "+line);
					Weapon.WpType weapon = (Weapon.WpType)Enum.Parse(typeof(Weapon.WpType), line);
					Debug.Log(mercWeapons[merc]);
					// A weapon not yet in the list replaces the whole list, so the list ends up
					// holding the last such weapon, e.g. tokens "A B" leave [B].
					if (mercWeapons[merc].Contains(weapon) == false)
					{
						mercWeapons[merc] = new List<Weapon.WpType> { weapon };
					}
					Debug.Log("weaponsCounts : "+weaponsCounts);
					var isWeaponContains = weaponsCounts.ContainsKey(weapon);
					Debug.Log(isWeaponContains);
					// A weapon listed for a mercenary but not owned is added with one copy and not
					// saved here; Load saves afterwards.
					if (!isWeaponContains)
					{
						AddWeapon(weapon, false, 1);
					}

				}
			}
		}
		/// <summary>
		/// Энумы хранятся по символьному типу. на основе списка наемников загружаем им привязанное оружие.
		/// </summary>
		public void LoadPrevouslyEquippedWeapons()
		{
			string source = PlayerPrefs.GetString("GlobalInventory.equipped", string.Empty);
		    Debug.Log("<color=green> Загрузка ранее выбранных типов оружия (новый способ) </color>"+source);
            if (string.IsNullOrEmpty(source) == false)
		    {
		        string decrypted = B64X.Decrypt(source, EncriptionPassword);
		        string[] parsed = decrypted.Split(' ');
		        // Each token is equipped without saving, and a single SaveMercsData after the loop
		        // writes them all. Equipping also resets that mercenary's weapon list to the
		        // equipped weapon.
		        foreach (var kvp in parsed)
		        {
		            string[] kvpParsed = kvp.Split('*');
		            Mercenarie.MercType merc = (Mercenarie.MercType)Enum.Parse(typeof(Mercenarie.MercType), kvpParsed[0]);
		            Weapon.WpType weapon = (Weapon.WpType)Enum.Parse(typeof(Weapon.WpType), kvpParsed[1]);
                    Debug.Log("<color=orange>mercType "+merc+ " wpType</color> "+weapon);
		            EquipWeapon(merc, weapon, false);
		        }
		        SaveMercsData();
		    } 
        }

		private void LoadWeapons()
		{
			string source = PlayerPrefs.GetString("GlobalInventory.data3", string.Empty);
			// A value under the older key data3 marks the old format and switches parsing to
			// migration mode.
			bool oldStyle = !source.Equals(string.Empty);

			Debug.Log("oldStyle " + oldStyle + "  " + source);

			string weaponsSource = oldStyle ? (source) : (PlayerPrefs.GetString("GlobalInventory.weapons", string.Empty));
			if (string.IsNullOrEmpty(weaponsSource) == false)
			{
				string decrypted = B64X.Decrypt(weaponsSource, EncriptionPassword);

				string[] parsed = decrypted.Split(' ');
				foreach (string line in parsed)
				{
					string[] ws = line.Split('*');

					int count = Convert.ToInt32(ws[1]);

					Weapon.WpType wt = (Weapon.WpType)Enum.Parse(typeof(Weapon.WpType), ws[0]);

					bool prevAdded = weaponsCounts.ContainsKey(wt);

					if (oldStyle)
					{
						// During migration, a weapon already added from mercenary data gets its
						// stored count plus one, e.g. a stored 2 becomes 3.
						if (prevAdded == true)
						{
							count++;
							weaponsCounts[wt] = count;
						}
					}

					if (prevAdded == false)
					{
						weaponsCounts.Add(wt, count);
					}
					// The parsed count replaces any count set earlier.
					weaponsCounts[wt] = count;
				}

				// After migrating, the old key is deleted and the method runs again in the new
				// format, which reads both the weapons and levels keys. The return keeps the
				// levels from being parsed twice.
				if (oldStyle)
				{
					PlayerPrefs.DeleteKey("GlobalInventory.data3");
					LoadWeapons();
					return;
				}
			}

			weaponsSource = PlayerPrefs.GetString("GlobalInventory.levels", string.Empty);

			if (string.IsNullOrEmpty(weaponsSource) == false)
			{
				string decrypted = B64X.Decrypt(weaponsSource, EncriptionPassword);

				string[] parsed = decrypted.Split(' ');
				foreach (string line in parsed)
				{
					// Skips the empty token left by the trailing space that SaveWeapon writes.
					if (line.Equals(""))
						continue;
					string[] ws = line.Split('*');

					
					Weapon.WpType wt = (Weapon.WpType)Enum.Parse(typeof(Weapon.WpType), ws[0]);
					int level = Convert.ToInt32(ws[1]);

					levelsByWeaponType[wt] = level;
				}
			}
		}
	}
}
