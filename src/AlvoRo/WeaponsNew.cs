using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AlvoRo
{
	/// <summary>
	/// The weapons, over ConfigLoaderNew's "Weapons" data: a base list with level 1 of every
	/// weapon in it, and the weapon at the level the player has reached. A weapon of a given type
	/// and level is built once and then shared, so list lookups by instance keep working.
	/// </summary>
	public class WeaponsNew : Singleton<WeaponsNew>
	{
		private List<Weapon> weapons = new List<Weapon>();
		private Dictionary<Weapon.WpType, Dictionary<int, Weapon>> weaponsByLevel = new Dictionary<Weapon.WpType, Dictionary<int, Weapon>>();

		public void Init()
		{
			Singleton<ConfigLoaderNew>.Instance.loadWeapons();

			weapons = new List<Weapon>();
			weaponsByLevel = new Dictionary<Weapon.WpType, Dictionary<int, Weapon>>();
			foreach (Weapon.WpType type in Enum.GetValues(typeof(Weapon.WpType)))
			{
				Weapon weapon = GetByLevel(type, 1);
				if (weapon != null)
				{
					weapons.Add(weapon);
				}
			}
			Debug.Log("WeaponsNew Init: " + weapons.Count + " weapons");
		}

		public IEnumerable<Weapon> GetAll()
		{
			return weapons;
		}

		/// <summary>
		/// Level 1 of the weapon.
		/// </summary>
		public Weapon Get(Weapon.WpType type)
		{
			return weapons.First(w => w.Type == type);
		}

		/// <summary>
		/// The weapon at the level the inventory holds for it (at least 1).
		/// </summary>
		public Weapon getWeaponCheckingLevel(Weapon.WpType type)
		{
			int level = Mathf.Max(1, Singleton<GlobalInventory>.Instance.getCurrentLevelForWeaponType(type));
			return GetByLevel(type, level);
		}

		/// <summary>
		/// The gun that replaces every weapon during the SuperArmor event.
		/// </summary>
		public Weapon GetCyborgWeapon()
		{
			return Get(Weapon.WpType.CyborgChaingun);
		}

		/// <summary>
		/// Null when the data has no such weapon.
		/// </summary>
		private Weapon GetByLevel(Weapon.WpType type, int level)
		{
			Dictionary<int, Weapon> levels;
			if (!weaponsByLevel.TryGetValue(type, out levels))
			{
				levels = new Dictionary<int, Weapon>();
				weaponsByLevel[type] = levels;
			}
			Weapon weapon;
			if (!levels.TryGetValue(level, out weapon))
			{
				try
				{
					weapon = Singleton<ConfigLoaderNew>.Instance.GetWeaponByTypeAndLevel(type, level);
				}
				catch (KeyNotFoundException)
				{
					// No entry for this type in the data.
					return null;
				}
				levels[level] = weapon;
			}
			return weapon;
		}
	}
}
