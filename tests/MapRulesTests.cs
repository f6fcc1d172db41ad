// The raid map's rules: generation gives one start and one finish on a connected map, and fills the other
// rooms by the location's weights (or the map event's). Maps are generated as RaidSession does, from seeds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace AlvoRo.Tests
{
	public class MapRulesTests : IDisposable
	{
		public MapRulesTests()
		{
			// Each test gets its own save folder, which Dispose removes. An IOException on delete
			// is ignored.
			EngineHost.SaveDir = Path.Combine(Path.GetTempPath(), "alvoro-map-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(EngineHost.SaveDir);
			EngineHost.Reset();
			PlayerPrefs.DeleteAll();
			Mercenaries.Instance.Init(true);
			OwnClassesTests.BootManagers();
		}

		public void Dispose()
		{
			EngineHost.Reset();
			try { Directory.Delete(EngineHost.SaveDir, true); } catch (IOException) { }
		}

		/// <summary>
		/// This collects what generation reports, keyed by id: each map object's type, each room's
		/// link count and each room's content. A later report for the same id overwrites an earlier
		/// one.
		/// </summary>
		class Generated
		{
			public Map Map;
			public readonly Dictionary<int, ExplorableType> Objects = new Dictionary<int, ExplorableType>();
			public readonly Dictionary<int, int> Links = new Dictionary<int, int>();
			public readonly Dictionary<int, Content.CnType> Contents = new Dictionary<int, Content.CnType>();
		}

		static Generated Generate(int location, int seed, MapEvent mapEvent = MapEvent.NONE)
		{
			var monsters = new[] { Monster.MnType.Maggot, Monster.MnType.Scorder, Monster.MnType.Ghost }
				.Select(t => new Pair<float, Monster>(100f, Monsters.Instance.GetAll().First(m => m.Type == t))).ToList();
			var raid = new RaidData(Locations.Instance.GetLocationById(location), Mercenaries.Instance.GetMerc(Mercenarie.MercType.Trooper), monsters);
			raid.mapEvent = mapEvent;
			var g = new Generated { Map = new Map() };
			g.Map.Init(ShellFormer.Instance, raid);
			g.Map.Splitter.OnMapObjectCreated += (id, type, position, size) => g.Objects[id] = type;
			g.Map.Splitter.OnRoomCreated += (id, type, links) => g.Links[id] = links;
			g.Map.Content.OnContentAdded += (id, type, contentId) => g.Contents[id] = type;
			// Handlers are attached and Random is seeded right before Generate, so each seed
			// yields the same map and every report of it is caught.
			UnityEngine.Random.InitState(seed);
			g.Map.Generate();
			return g;
		}

		[Fact]
		public void EveryRoomCanBeReachedFromTheStartAndTheFinishIsTheFarthestDeadEnd()
		{
			foreach (int location in new[] { 1, 5, 10 })
				for (int seed = 0; seed < 15; seed++)
				{
					var g = Generate(location, seed);
					// Single also checks the rule of one start and one finish, since it throws on
					// none or on two.
					var start = g.Contents.Single(c => c.Value == Content.CnType.Start).Key;
					var finish = g.Contents.Single(c => c.Value == Content.CnType.Finish).Key;
					Assert.Equal(ExplorableType.Room, g.Objects[start]);

					// As the player opens it: each entered room opens its neighbours; the finish ends the raid.
					var splitter = g.Map.Splitter;
					splitter.Open(start);
					// This opens rooms in passes until a pass opens nothing new. The finish is
					// never used to open neighbours, since reaching it ends a raid, so every room
					// must be reachable without passing through it.
					for (bool opened = true; opened;)
					{
						opened = false;
						foreach (var id in g.Contents.Keys.Where(id => id != finish && splitter.stateKeeper.IsRoomExplored(id)).ToList())
						{
							int before = g.Objects.Keys.Count(splitter.stateKeeper.IsRoomExplored);
							splitter.OpenNearby(id);
							opened |= g.Objects.Keys.Count(splitter.stateKeeper.IsRoomExplored) > before;
						}
					}
					Assert.All(g.Objects.Keys, id => Assert.True(splitter.stateKeeper.IsRoomExplored(id), $"location {location} seed {seed}: {id} not reached"));

					// A dead end is a room or hall-type object with one link, other than the
					// start. The finish must lie as far from the start as the farthest of them,
					// though others may share that distance.
					var deadEnds = g.Links.Where(l => l.Value == 1 && l.Key != start && (g.Objects[l.Key] == ExplorableType.Room || g.Objects[l.Key].ToString().EndsWith("Hall")))
						.Select(l => l.Key).ToList();
					if (deadEnds.Count > 0)
						Assert.Equal(deadEnds.Max(id => splitter.GetDistanceBetweenRooms(start, id)), splitter.GetDistanceBetweenRooms(start, finish));
				}
		}

		[Fact]
		public void ALargeVolumeBudgetGrowsTheLayoutUpToTheGridsEdge()
		{
			// A 400 by 400 volume budget and usage limits of 999 leave the rates to shape the
			// layout. The assert wants some cell in row 2 or row 97 filled anywhere across the
			// canvas width.
			var config = new Configuration().SetVolumeLimit(400, 400);
			config.SetUsageLimitation(Preset.Type.SmallRoom, 999).SetUsageLimitation(Preset.Type.Corridor, 999).SetUsageLimitation(Preset.Type.Hall, 999);
			config.SetUsageRate(Preset.Type.SmallRoom, 85).SetUsageRate(Preset.Type.Corridor, 20).SetUsageRate(Preset.Type.Hall, 10);
			UnityEngine.Random.InitState(1);
			ShellFormer.Instance.Generate(config);
			Assert.Contains(Enumerable.Range(0, ShellFormer.CanvasWidth), x => ShellFormer.Instance.Canvas[x, 2] != 0 || ShellFormer.Instance.Canvas[x, 97] != 0);
		}

		[Fact]
		public void APresetTurnedRightIsTheOneTurnedLeftTurnedBack()
		{
			// A room with its joints on top only.
			var plain = new Preset(0, 4, 3, Preset.Type.SmallRoom, 1);
			// The 12 characters fill a 4 by 3 body.
			plain.Parse(".++..22..22.");
			var left = new Preset(2, 3, 4, Preset.Type.SmallRoom, 1);
			// Turning left makes the 4 by 3 body 3 by 4, and turning right makes it 4 by 3 again,
			// so the bodies must match cell for cell.
			left.ImportAndRotateLeft(plain.Body, 4, 3);
			var back = new Preset(3, 4, 3, Preset.Type.SmallRoom, 1);
			back.ImportAndRotateRight(left.Body, 3, 4);
			Assert.Equal(plain.Body, back.Body);
		}

		[Fact]
		public void AWideCorridorAloneReportsNoLinks()
		{
			var former = ShellFormer.Instance;
			// This clears the shared canvas and draws one 6 by 2 block (x 50 to 55, y 49 to 50)
			// with nothing else beside it.
			Array.Clear(former.Canvas);
			for (int x = 50; x < 56; x++)
				for (int y = 49; y <= 50; y++) former.Canvas[x, y] = 4;
			var splitter = new DetailSplitter();
			splitter.Init(former);
			var links = new Dictionary<ExplorableType, int>();
			// The dictionary is keyed by type, so a second room of the same type overwrites the
			// first one's count.
			splitter.OnRoomCreated += (id, type, count) => links[type] = count;
			splitter.Split();
			Assert.Equal(0, links[ExplorableType.WideSmallCorridorHoriz]);
			Assert.Equal(0, links[ExplorableType.InnerRoom]);
		}

		[Fact]
		public void RoomsAreFilledByTheLocationWeightsOrTheMapEvent()
		{
			var weights = Locations.Instance.GetLocationById(1).Content.ToDictionary(p => p.Y, p => p.X);
			var kinds = new Dictionary<string, Content.CnType> { ["monsters"] = Content.CnType.Ambush, ["boxes"] = Content.CnType.Box,
				["items"] = Content.CnType.Item, ["corpses"] = Content.CnType.Corpse };
			var fill = new Func<MapEvent, Dictionary<Content.CnType, double>>(mapEvent =>
			{
				// This counts the four kinds over 100 seeds of location 1 and turns each count
				// into a share of their total, so the four shares sum to 1.
				var counts = Enumerable.Range(0, 100).SelectMany(seed => Generate(1, seed, mapEvent).Contents.Values)
					.Where(kinds.ContainsValue).ToList();
				return kinds.Values.ToDictionary(k => k, k => counts.Count(c => c == k) / (double)counts.Count);
			});

			var plain = fill(MapEvent.NONE);
			// Each share must lie within 0.05 of its weight over the sum of all the location's
			// content weights. For example, weights of 40, 30, 20 and 10 would expect 0.4, 0.3,
			// 0.2 and 0.1.
			foreach (var kind in kinds)
				Assert.InRange(plain[kind.Value], weights[kind.Key] / weights.Values.Sum() - 0.05, weights[kind.Key] / weights.Values.Sum() + 0.05);
			// Carnage and Boxes give corpses or boxes 86 times in 100, monsters otherwise.
			var carnage = fill(MapEvent.Carnage);
			Assert.InRange(carnage[Content.CnType.Corpse], 0.8, 0.92);
			// Under Carnage, corpses and ambushes together make up all four counted kinds to 6
			// decimal places, so no boxes or items appear.
			Assert.Equal(1, carnage[Content.CnType.Corpse] + carnage[Content.CnType.Ambush], 6);
			Assert.InRange(fill(MapEvent.Boxes)[Content.CnType.Box], 0.8, 0.92);
		}
	}
}
