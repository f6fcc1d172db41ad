// The names of the sprites the game looks up in its SpriteHolders and of the second life's countdown digits
// (the art itself is missing: each name gets a blank sprite), made from the patterns of the GetSprite calls and the game's enums.
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlvoRo.Host
{
	static class SpriteNames
	{
		/// <summary>
		/// Turns enum member names into lowercase name parts, in the order Enum.GetNames gives
		/// them; for example, a member named Room yields "room".
		/// </summary>
		static IEnumerable<string> Lower<T>() where T : struct, Enum => Enum.GetNames(typeof(T)).Select(n => n.ToLower());
		/// <summary>
		/// Both ends are included, so Range("digit", 0, 9) gives ten names, digit0 to digit9. The
		/// count to - from + 1 must not be negative, or Enumerable.Range throws.
		/// </summary>
		static IEnumerable<string> Range(string prefix, int from, int to, string suffix = "") =>
			Enumerable.Range(from, to - from + 1).Select(i => prefix + i + suffix);

		/// <summary>
		/// Builds one list from fixed names, from prefixes joined with each enum member, and from
		/// numbered ranges, then returns each name once.
		/// </summary>
		public static IEnumerable<string> All()
		{
			var names = new List<string> {
				"credits2", "credits3", "item_medkit", "icon_health", "icon_target", "icon_credits", "icon_dna",
				"card_gold", "card_item", "card_credits", "card_monster", "card_mercenarie_button_i", "upgrade_button",
				"upgrade_button_i", "inactive_button", "information_pay_button", "upgrade_information_button",
				"red_wide_button", "arrow_green", "arrow_blue", "progress_bar_green", "progress_bar_blue",
				"credits1000", "credits3000", "credits7000", "dna10", "dna35", "dna70", "case1", "case3", "credits300dna", "credits1000dna",
			};
			names.AddRange(Lower<ExplorableType>());
			names.AddRange(new[] { "start", "finish", "box0", "box1", "box2", "ammoterminal", "healterminal", "label_quest", "label_monsters" });
			foreach (var b in new[] { "ammo", "corpse", "credits", "medkit", "monster", "poisonmonster", "freezemonster",
				"ressurectmonster", "doubleshellmonster", "minionspawnermonster" })
				names.Add("battlepanel_" + b);
			foreach (var mn in Lower<Monster.MnType>()) names.Add("unit_" + mn);
			foreach (var merc in Lower<Mercenarie.MercType>())
			{
				// For a type "x", this adds unit_x0 to unit_x4; the next line adds the bare unit_x
				// and its locked, perk and banner names.
				names.AddRange(Range("unit_" + merc, 0, 4));
				names.AddRange(new[] { "unit_" + merc, "unit_" + merc + "_locked", "perk_" + merc + "1", "perk_" + merc + "2", "banner_" + merc + "_start" });
			}
			foreach (var ab in Lower<Monster.AbilityType>()) names.Add("icon_ability_" + ab);
			// Ammo types below also add "icon_ammo_" names, so an item type and an ammo type with
			// the same name would give the same entry twice.
			foreach (var it in Lower<IngameItem.ItType>()) names.AddRange(new[] { "item_" + it, "icon_ammo_" + it });
			foreach (var ammo in Lower<IngameItem.AmmoType>())
			{
				names.AddRange(new[] { "item_" + ammo, "icon_ammo_" + ammo, "reloadammo_" + ammo });
				// Adds eight numbered icons for each ammo type, numbered 2 to 9.
				names.AddRange(Range("icon_ammo_" + ammo + "_", 2, 9));
			}
			names.AddRange(Lower<Weapon.WpType>());
			names.AddRange(Range("icon_target_", 2, 9));
			foreach (var lang in Lower<LocalizationManager.Lang>())
				names.AddRange(new[] { "label_crit_" + lang, "label_miss_" + lang, "label_continue_" + lang, "gameover_" + lang,
					"level_complete_" + lang, "lang_" + lang + "_icon" });
			// Ten card slots, 0 to 9, with four names each, make 40 names.
			for (int i = 0; i <= 9; i++)
				names.AddRange(new[] { "card_" + i, "card_" + i + "_information", "card_" + i + "_button_i", "card_" + i + "_level_bgr" });
			names.AddRange(Range("item_dna", 1, 9));
			names.AddRange(Range("digit", 0, 9));
			names.AddRange(Range("ch_", 0, 15));
			names.AddRange(Range("sector", 1, 10));
			// Uses the same sector numbers with "_mini" after the number, such as sector3_mini.
			names.AddRange(Range("sector", 1, 10, "_mini"));
			names.AddRange(Range("spaceship_level_", 0, 7));
			names.AddRange(Range("corpse", 1, 8));
			names.AddRange(Range("ground_", 0, 10));
			names.AddRange(Range("building_", 0, 10));
			// Repeats can come from the patterns above, such as a monster type and a mercenary
			// type both giving "unit_" plus the same name; Distinct keeps one copy.
			return names.Distinct();
		}
	}
}
