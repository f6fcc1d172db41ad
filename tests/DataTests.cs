// The shipped data read through the game's own parsers, and the ids one table names found in the table it
// points to.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace AlvoRo.Tests
{
	public class DataTests : IDisposable
	{
		public DataTests()
		{
			// Each run gets a save folder under the temp path named by a fresh Guid, so runs never
			// read one another's prefs. The prefs are then cleared and the managers booted as
			// OwnClassesTests does.
			EngineHost.SaveDir = Path.Combine(Path.GetTempPath(), "alvoro-data-" + Guid.NewGuid().ToString("N"));
			EngineHost.Reset();
			PlayerPrefs.DeleteAll();
			OwnClassesTests.BootManagers();
		}

		public void Dispose() => EngineHost.Reset();

		/// <summary>
		/// This is true when the text names a member of the enum. Enum.TryParse also accepts
		/// numeric text.
		/// </summary>
		static bool IsEnum<T>(string name) where T : struct, Enum => Enum.TryParse<T>(name, out _);

		[Fact]
		public void EveryIdATableNamesExistsInTheTableItPointsTo()
		{
			var monsters = Monsters.Instance.GetAll().Select(m => m.Type).ToHashSet();
			var items = Items.Instance.GetAll().Select(i => i.Type).ToHashSet();
			var weapons = WeaponsNew.Instance.GetAll().Select(w => w.Type).ToHashSet();
			var locations = Locations.Instance.GetAll().Select(l => l.Id).ToHashSet();

			Assert.Equal(Enumerable.Range(1, 10), locations.OrderBy(i => i));
			// Monsters that shed a shell or spawn minions name another monster through
			// GetDoubleShell, and that monster must be in the table.
			foreach (var mn in monsters.Where(m => Monsters.Instance.GetMonsterByType(m).Abilities
				.Any(a => a == Monster.AbilityType.DoubleShell || a == Monster.AbilityType.SpawnMinions)))
				Assert.Contains(Monsters.Instance.GetDoubleShell(mn), monsters);
			foreach (var location in Locations.Instance.GetAll())
				Assert.All(location.ItemsOnMap.Concat(location.ItemsOnMonsters), it => Assert.Contains(it.Y, items));
			foreach (var ammo in items.Where(it => IngameItem.GetItemKind(it) == IngameItem.ItKind.Ammo))
				Assert.True(AmmoTerminalData.Instance.AmmoCosts.ContainsKey(ammo), ammo + " has no ammo terminal row");
			foreach (var type in Enum.GetValues<Mercenarie.MercType>())
			{
				// Each mercenary type needs an axe named after it, the type name with Axe added,
				// as TrooperAxe is for the Trooper.
				Assert.Contains((Weapon.WpType)Enum.Parse(typeof(Weapon.WpType), type + "Axe"), weapons);
				Assert.NotNull(Offers.Instance.GetOfferInfoByMercType(type).weaponsCounts);
			}
			Assert.Contains(Weapon.WpType.Pistol1, weapons);
			Assert.Contains(Weapon.WpType.CyborgChaingun, weapons);
			Assert.All(Offers.Instance.offerInfos.SelectMany(o => o.weaponsCounts), w => Assert.Contains(w.X, weapons));
			// A level-complete pick grants credits, DNA and ammo (LevelCompleteMenu.ProcessHideMenu).
			Assert.All(Items.Instance.GetAll().Where(i => i.VictoryDropChance > 0), i => Assert.Contains(IngameItem.GetItemKind(i.Type),
				new[] { IngameItem.ItKind.Credits, IngameItem.ItKind.Dna, IngameItem.ItKind.Ammo }));

			// In #cards the id is column 0 and the kind column 1. In #mapcards the kind is column
			// 2 and the id column 3.
			var cards = OwnClassesTests.Rows("#cards").Select(r => (id: r[0], type: r[1]))
				.Concat(OwnClassesTests.Rows("#mapcards").Select(r => (id: r[3], type: r[2])));
			// Cards with the id "any" are skipped. A credits card holds a number or text starting
			// with Dna, and any kind not listed fails.
			foreach (var (id, type) in cards.Where(c => c.id != "any"))
				Assert.True(type switch
				{
					"mercenarie" => IsEnum<Mercenarie.MercType>(id),
					"location" => locations.Contains(int.Parse(id)),
					"monster" => Enum.TryParse<Monster.MnType>(id, out var mn) && monsters.Contains(mn),
					"item" => Enum.TryParse<IngameItem.ItType>(id, out var it) && items.Contains(it),
					"weapon" => Enum.TryParse<Weapon.WpType>(id, out var wp) && weapons.Contains(wp),
					"credits" => int.TryParse(id, out _) || id.StartsWith("Dna"),
					_ => false,
				}, type + " card " + id + " names nothing");
			// Raids past the last map-card raid are checked too, and a null boss list counts as
			// none.
			for (int raid = 1; raid <= MapCards.lastNod + 5; raid++)
				Assert.All(MapCards.GetBossesByLevel(raid) ?? new System.Collections.Generic.List<Monster>(), b => Assert.Contains(b.Type, monsters));

			// Localization keys are the first tab-separated field of each line.
			var keys = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "localization.txt")).Select(l => l.Split('\t')[0]).ToHashSet();
			Assert.All(OwnClassesTests.Rows("#quests"), r => Assert.Contains("quest." + r[0].ToLower(), keys));
			Assert.All(Store.Instance.GetProducts(), p => Assert.Contains("shop." + p.key, keys));
		}
	}
}
