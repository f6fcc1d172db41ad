// The three scenes the game loads by name ("initial", "loader", "alvoro") and the prefabs it loads or
// instantiates, composed in code from the game's own MonoBehaviours with blank placeholders for the art.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using static AlvoRo.Host.Placeholders;

namespace AlvoRo.Host
{
	/// <summary>
	/// Builds the game's scenes and prefabs in code. Register fills AllSprites and clears Shared,
	/// then hands BuildPrefabs to EngineHost.Build and registers the three scene builders by name.
	/// </summary>
	public static class Scenes
	{
		static readonly Type[] menuTypes = {
			typeof(MainMenu), typeof(DebugMenu), typeof(QuestMenu), typeof(SettingsMenu), typeof(CreditsMenu),
			typeof(TotalProgressMenu), typeof(RateGameMenu), typeof(DailyRewardMenu), typeof(UpdateScreen),
			typeof(OpenGoldboxMenu), typeof(ShopMenu), typeof(SpaceshipMenu), typeof(ArsenalMenu), typeof(RaidMenu),
			typeof(MonsterInfoMenu), typeof(LoadingMapMenu), typeof(MapEventMenu), typeof(TerminalMenu),
			typeof(LoadingBattleMenu), typeof(SecondLifeMenu), typeof(LevelCompleteMenu), typeof(GameOverMenu),
			typeof(LoadingAdMenu), typeof(MercenarieMenu),
		};
		static readonly Type[] screenTypes = { typeof(WorldMapScreen), typeof(MapViewer), typeof(BattleViewer) };

		static List<CommonMenu> menus;
		static List<CommonScreen> screens;
		static GameObject analyticsPrefab;

		public static void Register()
		{
			// AllSprites must be filled before BuildPrefabs runs, because Raid takes the second
			// life's digit sprites from it.
			AllSprites = SpriteNames.All().Select(n => new Sprite { name = n }).ToList();
			// Shared maps a type to its one component, so anything left from an earlier run is
			// dropped here.
			Shared.Clear();
			EngineHost.Build(BuildPrefabs);
			EngineHost.RegisterScene("initial", Initial);
			EngineHost.RegisterScene("loader", LoaderScene);
			EngineHost.RegisterScene("alvoro", Alvoro);
		}

		/// <summary>
		/// The object is named after the last path segment and registered under the full path, so
		/// "Prefabs/DSPopup" gives an object named "DSPopup".
		/// </summary>
		static T Prefab<T>(string path) where T : Component
		{
			var c = Make<T>(null, path.Split('/').Last());
			EngineHost.RegisterPrefab(path, c.gameObject);
			return c;
		}

		static void BuildPrefabs()
		{
			var popup = Prefab<DSPopup>("Prefabs/DSPopup");
			popup.parent = null;
			foreach (var answer in new[] { "yes", "no" })
			{
				var rect = GetField<RectTransform>(popup, answer + "Button");
				rect.gameObject.AddComponent<Image>();
				// Each button passes its own answer, "yes" or "no", to onPopUpCallBack.
				rect.gameObject.AddComponent<Button>().onClick.AddPersistentListener(popup, "onPopUpCallBack", answer);
			}

			Prefab<ShopItem>("Prefabs/ShopItem");
			Prefab<ShopOffer>("Prefabs/ShopOffer");
			var offer = Prefab<OfferDetails>("Prefabs/OfferDetails");
			GetField<Button>(offer, "buyButton").onClick.AddPersistentListener(offer, "buyClicked");
			var arsenalCard = Prefab<ArsenalCard>("Prefabs/ArsenalCard");
			Handler(arsenalCard, "infoClicked", on: GetField<Image>(arsenalCard, "infoButtonImage"));
			var cardBack = Prefab<ArsenalCardBack>("Prefabs/ArsenalCardBack");
			Handler(cardBack, "UpgradeButtonPressed", on: GetField<UpgradeButton>(cardBack, "upgradeButton"));
			// One TitleDoubleValue child per stat line on the card back, named after the line.
			foreach (var line in new[] { "level", "damage", "targets", "rounds", "burst", "accuracy", "crit" })
				Make<TitleDoubleValue>(cardBack.transform, line);
			var mercBack = Prefab<MercenarieCardBack>("Prefabs/MercenarieCardBack");
			Handler(mercBack, "UpgradeButtonPressed", on: GetField<UpgradeButton>(mercBack, "button"));
			var mercCard = Prefab<MercenarieCard>("Prefabs/MercenarieCard");
			Nest(mercCard, "healBlock", "healButton");
			Handler(mercCard, "FightPressed", on: GetField<Button>(mercCard, "fightButton"));
			Handler(mercCard, "HealPressed", on: GetField<UpgradeButton>(mercCard, "healButton"));
			Handler(mercCard, "DoubleExpPressed", on: GetField<ButtonFeedback>(GetField<TimeBoostButtonBig>(mercCard, "doubleExpButton"), "button"));
			Handler(mercCard, "SpeedUpPressed", on: GetField<ButtonFeedback>(GetField<TimeBoostButtonBig>(mercCard, "speedUpButton"), "button"));
			Handler(mercCard, "infoClicked", on: GetField<Image>(mercCard, "infoButtonImage"));
			Handler(mercCard, "KillPressed");
			Prefab<PerkLine>("Prefabs/PerkLine");
			var capsule = Prefab<Animator>("Prefabs/Capsule");
			Make<Text>(capsule.transform, "Text");
			Prefab<SpriteHolder>("Prefabs/ReloadAmmo");
			Prefab<MonsterAnimation>("Prefabs/MonsterAnimation");
			Prefab<ParticleSystem>("Prefabs/ParticleSystem");
			var round = Prefab<RoundWithCount>("Prefabs/Round");
			round.gameObject.AddComponent<Animator>();
			// A Text child is added only when the round has none yet, inactive children included,
			// so the round never gets a second one.
			if (round.GetComponentInChildren<Text>(true) == null) Make<Text>(round.transform, "Text");

			// The loader instantiates this as DontDestroyOnLoad before it starts the integration (which it
			// null-checks), so Integration lives here and carries its callbacks on into the game scene.
			analyticsPrefab = Prefab<AlvoRo.Analytics.AnalyticsManager>("Prefabs/AnalyticsPrefab").gameObject;
			analyticsPrefab.AddComponent<Integration>();

			menus = new List<CommonMenu>();
			foreach (var type in menuTypes)
			{
				var menu = (CommonMenu)Make(type, null, type.Name);
				EngineHost.RegisterPrefab("Menus/" + type.Name, menu.gameObject);
				menus.Add(menu);
			}
			// Single throws unless exactly one menu of the type exists, so each type may appear
			// only once in menuTypes.
			var roster = GetField<MercenariesListViewer>(menus.OfType<MainMenu>().Single(), "mercenariesList");
			// One icon per MercType, in enum order.
			FillArray(roster, "mercIcons", Enum.GetNames(typeof(Mercenarie.MercType)));
			var spaceshipIcon = GetField<SpaceshipIcon>(menus.OfType<MainMenu>().Single(), "spaceshipIcon");
			Nest(spaceshipIcon, "bar", "timer");
			GetField<Button>(spaceshipIcon, "spaceshipTakeRewardButton").gameObject.SetActive(false);
			var spaceshipMenu = menus.OfType<SpaceshipMenu>().Single();
			// Six reward slots, named rewardBg1 to rewardBg6 and rewardIcon1 to rewardIcon6.
			FillArray(spaceshipMenu, "rewardBgs", Enumerable.Range(1, 6).Select(i => "rewardBg" + i));
			FillArray(spaceshipMenu, "rewardIcons", Enumerable.Range(1, 6).Select(i => "rewardIcon" + i));
			Nest(spaceshipMenu, "upgrade", "upgradeButton");
			Nest(spaceshipMenu, "explore", "exploreButton");
			Nest(spaceshipMenu, "normalState", "upgrade", "explore");
			// Nest takes list fields too, so each of the six backgrounds and icons moves under
			// takeRewardState.
			Nest(spaceshipMenu, "takeRewardState", "takeRewardButton", "rewardBgs", "rewardIcons");
			foreach (var panel in GetField<QuestPanel[]>(menus.OfType<QuestMenu>().Single(), "questPanels"))
				GetField<Button>(panel, "button").gameObject.name = panel.name;
			var goldbox = menus.OfType<OpenGoldboxMenu>().Single();
			FaceDown(goldbox);
			var cardPool = GetField<ObjectPool>(goldbox, "cardObjectPool");
			FillArray(cardPool, "objects", Enumerable.Range(1, 3).Select(i => "card" + i));
			// The three pooled cards each get a Card and start inactive.
			foreach (var card in GetField<List<GameObject>>(cardPool, "objects"))
			{
				AddTo(card, typeof(Card));
				card.SetActive(false);
			}
			// Registers the Card prefab that Raid later fetches for the world map's card pool.
			SetField(cardPool, "extendPref", Prefab<Card>("Prefabs/Card").gameObject);
			Handler(menus.OfType<SecondLifeMenu>().Single(), "OnHealButtonClicked");
			var update = menus.OfType<UpdateScreen>().Single();
			Handler(update, "Next");
			foreach (var part in new[] { "RewardImage", "RewardIcon", "RewardText" })
				GetField<Component>(update, part).transform.SetParent(GetField<Transform>(update, "window"), false);
			// The volume sliders run 0..10 (SettingsMenu's MaxVolumeSliderValue).
			foreach (var slider in new[] { "musicVolumeSlider", "soundVolumeSlider" })
				GetField<Slider>(menus.OfType<SettingsMenu>().Single(), slider).maxValue = 10;
			var credits = menus.OfType<CreditsMenu>().Single();
			Handler(credits, "TalrinixClicked");
			Handler(credits, "SupportClicked");
			var stats = menus.OfType<TotalProgressMenu>().Single();
			// StatType is a nonpublic nested enum, so it can only be reached through reflection.
			// If the name changes, GetNestedType returns null and Enum.GetNames throws.
			var statType = typeof(StatPanel).GetNestedType("StatType", BindingFlags.NonPublic);
			FillArray(stats, "statPanels", Enum.GetNames(statType));
			foreach (var panel in GetField<List<StatPanel>>(stats, "statPanels"))
			{
				// Enum.Parse works only while each panel is named after its StatType member, as
				// FillArray was given those names.
				SetField(panel, "statType", Enum.Parse(statType, panel.name));
				GetField<Text>(panel, "value").name = panel.name;
			}

			screens = new List<CommonScreen>();
			foreach (var type in screenTypes)
			{
				var screen = (CommonScreen)Make(type, null, type.Name);
				EngineHost.RegisterPrefab("Screens/" + type.Name, screen.gameObject);
				screens.Add(screen);
			}
			// Must run after the screens exist and after the Card prefab is registered, since Raid
			// reads both.
			Raid();
		}

		/// <summary>The raid loop's prefabs: the raid menu's re-spin prices, and its buttons in the groups it shows
		/// once the slots stop; the world map's route and milestone cards (face down until dealt); the map's rooms
		/// inside its scroll area (their taps reach ScrollMap); the battle's panel pool; the second life's countdown
		/// digits; the end menus' own continue (and reroll) buttons, and the level-complete slots inside their group.</summary>
		static void Raid()
		{
			var raidMenu = menus.OfType<RaidMenu>().Single();
			// Re-spin prices in order, for example 10 for the first re-spin and 50 for the third.
			SetField(raidMenu, "repeatSpinCost", new[] { 10, 20, 50 });
			foreach (var (button, group) in new[] { ("spinButton", "spin"), ("startRaidButton", "start") })
				GetField<Button>(raidMenu, button).transform.SetParent(GetField<GameObject>(raidMenu, group).transform, false);

			var world = screens.OfType<WorldMapScreen>().Single();
			foreach (var (parts, count) in new[] { ("backgrounds", 6), ("points", 4), ("buttons", 12), ("reversedCards", 4) })
				FillArray(world, parts, count);
			FaceDown(world);
			// Needs "Prefabs/Card", which BuildPrefabs registered before it called Raid.
			Pool(world, "cardObjectPool", EngineHost.GetPrefab("Prefabs/Card").GetComponent<Card>());

			var map = screens.OfType<MapViewer>().Single();
			var scroll = GetField<ScrollMap>(map, "scrollMap");
			var content = GetField<RectTransform>(map, "roomParent");
			// The hierarchy becomes scroll, then roomParent as its content, then offset, then the
			// four icon and label layers.
			content.SetParent(scroll.transform, false);
			// ScrollMap scrolls whatever its content field holds, so the field must point at the
			// moved roomParent.
			SetField(scroll, "content", content);
			var offset = GetField<RectTransform>(map, "offset");
			offset.SetParent(content, false);
			foreach (var layer in new[] { "bgIconParent", "blickParent", "contentIconParent", "labelParent" })
				GetField<Transform>(map, layer).SetParent(offset, false);
			var room = GetField<Room>(map, "roomPrefab");
			foreach (var part in new[] { "monstersLabel", "monstersCount" })
				GetField<Component>(room, part).transform.SetParent(room.labelsParent, false);
			// Without this, the room light would take taps meant for ScrollMap.
			GetField<FxRoomLight>(room, "roomLight").roomLight.raycastTarget = false;

			Pool(screens.OfType<BattleViewer>().Single(), "battlePanelObjectPool", Prefab<BattlePanel>("Assets/BattlePanel"));
			// Yields the ten sprites digit0 to digit9, in the order SpriteNames lists them.
			SetField(menus.OfType<SecondLifeMenu>().Single(), "sortedDigitSprites", AllSprites.Where(s => s.name.StartsWith("digit")).ToList());

			var levelComplete = menus.OfType<LevelCompleteMenu>().Single();
			Nest(levelComplete, "rewardSlotsGroup", "rewardSlots");
			foreach (var (button, handler) in new[] { ("continueButton", "OnContinueButtonClicked"), ("rerollButton", "OnRerollButtonClicked") })
				GetField<Button>(levelComplete, button).onClick.AddPersistentListener(levelComplete, handler);
			foreach (var menu in new CommonEndRaidMenu[] { levelComplete, menus.OfType<GameOverMenu>().Single() })
				GetField<Button>(menu, "continueButton").transform.SetParent(GetField<CanvasGroup>(menu, "continueButtonGroup").transform, false);
		}

		/// <summary>The face-down cards of a gold box or a milestone stay hidden until dealt.</summary>
		static void FaceDown(Component owner)
		{
			// Each face-down card is hidden, and its goToUnscale object is destroyed.
			foreach (var reversed in GetField<List<ReversedCard>>(owner, "reversedCards"))
			{
				reversed.gameObject.SetActive(false);
				UnityEngine.Object.Destroy(reversed.goToUnscale.gameObject);
			}
		}

		/// <summary>An empty object pool that makes its objects from prefab.</summary>
		static void Pool(Component owner, string field, Component prefab)
		{
			var pool = GetField<ObjectPool>(owner, field);
			// The pool starts empty and builds its objects from extendPref.
			SetField(pool, "objects", new List<GameObject>());
			SetField(pool, "extendPref", prefab.gameObject);
		}

		/// <summary>Puts the parts held in fields under the part held in parent, as the prefab nests them.</summary>
		static void Nest(Component c, string parent, params string[] fields)
		{
			// A field must hold a GameObject or a Component; anything else throws
			// InvalidCastException.
			Transform Part(object v) => v is GameObject g ? g.transform : ((Component)v).transform;
			var under = Part(GetField<object>(c, parent));
			foreach (var field in fields)
			{
				var v = GetField<object>(c, field);
				// A list field moves each of its elements, and any other field moves as one part.
				foreach (var part in v is System.Collections.IList list ? list.Cast<object>() : new[] { v })
					Part(part).SetParent(under, false);
			}
		}

		static Canvas Root()
		{
			var canvas = Obj("Canvas").AddComponent<Canvas>();
			canvas.worldCamera = Camera.main;
			return canvas;
		}

		static void Initial()
		{
			// Each scene empties Shared before it builds, so no component from the previous scene
			// stays registered.
			Shared.Clear();
			var canvas = Root();
			Make<InitialLoader>(canvas.transform);
			Make<StartupBorders>(canvas.transform);
		}

		static void LoaderScene()
		{
			Shared.Clear();
			var canvas = Root();
			var loader = Make<Loader>(canvas.transform);
			// Uses the prefab from BuildPrefabs, so this scene can only be built after
			// EngineHost.Build has run.
			SetField(loader, "AnalyticsPrefab", analyticsPrefab);
			var intro = GetField<Transform>(loader, "introTransform");
			intro.gameObject.AddComponent<Animator>();
			intro.gameObject.AddComponent<Image>();
			intro.gameObject.AddComponent<Button>();
		}

		static T SharedMake<T>(Transform parent, string name = null) where T : Component
		{
			var c = Make<T>(parent, name);
			// One entry per type; a second SharedMake of the same type replaces the first.
			Shared[typeof(T)] = c;
			return c;
		}

		static void Alvoro()
		{
			Shared.Clear();
			var canvas = Root();
			var root = canvas.transform;
			var blackboard = SharedMake<Blackboard>(root);
			var ads = SharedMake<AdsManager>(root, "AdsManager");
			SharedMake<UnityAdsController>(root);
			SharedMake<SoundManager>(root);
			SharedMake<InternetChecker>(root);
			SharedMake<CloudSaveStatus>(root);
			var screenRoot = Obj("screenRoot", root);
			var menuRoot = Obj("menuRoot", root);
			var menuManager = Make<MenuManager>(root);
			SetField(menuManager, "menuRoot", menuRoot.transform);
			SetField(menuManager, "menuPrefabs", menus.ToArray());
			// The managers go into Shared only after their roots and prefab lists are set.
			Shared[typeof(MenuManager)] = menuManager;
			var screenManager = Make<ScreenManager>(root);
			SetField(screenManager, "screenRoot", screenRoot.transform);
			SetField(screenManager, "screenPrefabs", screens.ToArray());
			Shared[typeof(ScreenManager)] = screenManager;
			SetField(blackboard, "objects", new[] { ads.gameObject, screenManager.gameObject });
			var shared = SharedMake<SharedPanel>(root);
			var bars = GetField<RectTransform>(shared, "moneyBars");
			var creditsBar = Make<CreditsBar>(bars, "MoneyBar");
			Make<DnasBar>(bars, "DnaBar");
			// A tap on the money bar's touch zone reaches the credits bar's Clicked.
			GetField<Button>(shared, "moneyBardTouchZone").onClick.AddPersistentListener(creditsBar, "Clicked");
			SharedMake<FlyingObjsManager>(root);
			SharedMake<FxLabelManager>(root);
			var questNotification = SharedMake<QuestCompleteNotification>(root);
			SetField(questNotification, "shadowAppearTimeInSeconds", 0.25f);
			SetField(questNotification, "showTimeInSeconds", 0.5f);
			SetField(questNotification, "panelLifeTimeInSeconds", 3f);
			SetField(questNotification, "hideTimeInSeconds", 0.5f);
			// GameManager is made last, after every shared component and both managers exist.
			Make<GameManager>(root);
		}
	}
}
