/*
 * Loads JSON resources and groups their entries by enum type. loadWeapons and loadMercs parse the
 * "Weapons" and "Mercenaries" resources into sorted dictionaries whose lists keep the file order.
 * GetWeaponByTypeAndLevel builds a Weapon from the weapons dictionary, so loadWeapons must run
 * before it. An Id that is not a name in the enum makes Enum.Parse throw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using AlvoRo;
using Boomlagoon.JSON;

namespace AlvoRo
{
	[Serializable]
	public class ConfigLoaderNew : Singleton<ConfigLoaderNew>
	{
		#region Weapons
		JSONObject weaponsJson;

		SortedDictionary<Weapon.WpType,List<JSONObject>> jsonObjectsByWeaponType;
		#endregion

		#region Mercs

		JSONObject mercJson;

		public SortedDictionary<Mercenarie.MercType,List<JSONObject>> jsonObjectsByMercType;
		#endregion

		void Start () {
		}

		void Update () {
			Debug.Log("update");
		}

		/// <summary>
		/// Returns 0 for text that is not a valid integer, so a missing or malformed field reads as
		/// zero.
		/// </summary>
		public int stringToInt(string str)
		{
			int result = 0;
			Int32.TryParse (str, out result);
			return result;
		}

		/// <summary>
		/// Returns null when Resources holds no TextAsset of that name.
		/// </summary>
		public JSONObject loadAbstract(string assetName)
		{
			TextAsset configFile = Resources.Load(assetName) as TextAsset;
			if(configFile==null)
			{
				return null;
			}
			
			return JSONObject.Parse(configFile.text);
			
		}

		public void loadWeapons()
		{
			weaponsJson = loadAbstract ("Weapons");

			JSONArray weapons = weaponsJson.GetArray ("weapons");
			jsonObjectsByWeaponType = new SortedDictionary<Weapon.WpType, List<JSONObject>>();

			for (int i = 0; i < weapons.Length; ++i)
			{
				JSONObject weapon = weapons [i].Obj;

				Weapon.WpType wpType		=	(Weapon.WpType)System.Enum.Parse(typeof(Weapon.WpType), weapon.GetString ("Id"));

				// Entries with the same Id are appended in file order, which makes list position
				// the weapon level.
				if(!jsonObjectsByWeaponType.ContainsKey(wpType)){
					jsonObjectsByWeaponType[wpType]=new List<JSONObject>();
				}

				jsonObjectsByWeaponType[wpType].Add(weapon);
				
			}
		}

		/// <summary>
		/// Level counts from 1 and maps to list index level-1, so level 3 is the third entry of
		/// that type. Level 0 means no weapon and returns null.
		/// </summary>
		public Weapon GetWeaponByTypeAndLevel(Weapon.WpType wpType, int level){
			if(level == 0){
				return null;
			}
			JSONObject weapon = jsonObjectsByWeaponType[wpType][level-1];
			IngameItem.AmmoType	ammoType	=	(IngameItem.AmmoType)System.Enum.Parse(typeof(IngameItem.AmmoType), weapon.GetString ("AmmoType"));
			Weapon.CoverType	coverType	=	(Weapon.CoverType)System.Enum.Parse(typeof(Weapon.CoverType), weapon.GetString ("CoverType"));
				
			int damage 					= stringToInt(weapon.GetString ("damage"));
			int ammoCapacity 			= stringToInt(weapon.GetString ("ammoCapacity"));
			int missChance 				= stringToInt(weapon.GetString ("missChance"));
			int critChance 				= stringToInt(weapon.GetString ("critChance"));
			// The crit modifier is read as a whole number.
			int critModifier 			= stringToInt(weapon.GetString ("critModifier"));
			int bullets_per_shot 		= stringToInt(weapon.GetString ("bullets_per_shot"));
			int upgrade_cards_quantity 	= stringToInt(weapon.GetString ("upgrade_cards_quantity"));
			int upgrade_price 			= stringToInt(weapon.GetString ("upgrade_price"));
				
				
			return new Weapon(wpType, ammoType, coverType, damage, ammoCapacity, missChance, critChance, critModifier, level, bullets_per_shot, upgrade_cards_quantity, upgrade_price);
		}

		public void loadMercs()
		{
			mercJson = loadAbstract ("Mercenaries");

			JSONArray mercenaries = mercJson.GetArray ("mercenaries");
			Debug.Log("json mercenaries count = "+mercenaries.Length);
			jsonObjectsByMercType = new SortedDictionary<Mercenarie.MercType, List<JSONObject>>();

			for (int i = 0; i < mercenaries.Length; ++i)
			{
				JSONObject merc = mercenaries [i].Obj;
				Mercenarie.MercType mercType		=	(Mercenarie.MercType)System.Enum.Parse(typeof(Mercenarie.MercType), merc.GetString ("Id"));
				
				if(!jsonObjectsByMercType.ContainsKey(mercType)){
					jsonObjectsByMercType[mercType] = new List<JSONObject>();
				}
				
				jsonObjectsByMercType[mercType].Add(merc);
			}
		}


	}
}
