// The host's running game: sets the stand-in engine up, loads the first scene, steps the frames and turns
// typed commands into input. Program.cs reads the commands; the tests call the same methods.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AlvoRo.Host
{
	public static class Game
	{
		public const float FrameTime = 1f / 30f;
		static Vector3 pointer = new Vector3(540, 960, 0);

		/// <summary>Starts the game from the splash screen with its prefs and cloud saves in saveDir.</summary>
		public static void Start(string saveDir, bool offline = false, bool log = false)
		{
			EngineHost.SaveDir = Path.GetFullPath(saveDir);
			Directory.CreateDirectory(EngineHost.SaveDir);
			EngineHost.Reset();
			EngineHost.LogEnabled = log;
			EngineHost.InternetReachable = !offline;
			Scenes.Register();
			UnityEngine.SceneManagement.SceneManager.LoadScene("initial", UnityEngine.SceneManagement.LoadSceneMode.Single);
			Wait(FrameTime);
		}

		public static bool Quit => EngineHost.QuitRequested;

		/// <summary>Advances game time frame by frame.</summary>
		public static void Wait(float seconds)
		{
			int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
			for (int i = 0; i < frames && !EngineHost.QuitRequested; i++) EngineHost.Step(FrameTime);
		}

		/// <summary>Runs one typed command, then one second of game time. Returns what it printed.</summary>
		public static string Run(string line)
		{
			var output = new StringBuilder();
			var args = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (args.Length == 0) return "";
			try { output.Append(Execute(args)); }
			catch (Exception e) { output.AppendLine("error: " + (e.InnerException ?? e).Message); }
			if (args[0] != "quit") Wait(1f);
			return output.ToString();
		}

		static string Execute(string[] a)
		{
			switch (a[0])
			{
				case "look": return Look();
				case "click": return Click(a[1], a.Length > 2 ? int.Parse(a[2]) : 1);
				case "hold": return Hold(a[1], Float(a[2]));
				case "drag": return Drag(a[1], Float(a[2]), Float(a[3]));
				case "slide": return Slide(a[1], Float(a[2]));
				case "back": EngineHost.SetKeyDown(KeyCode.Escape); return "";
				case "wait": Wait(Float(a[1])); return "";
				case "pause": EngineHost.SendApplicationPause(true); return "";
				case "resume": EngineHost.SendApplicationPause(false); return "";
				case "offline": EngineHost.InternetReachable = false; return "";
				case "online": EngineHost.InternetReachable = true; return "";
				case "quit": EngineHost.Quit(); return "";
				default: return "unknown command: " + a[0] + "\n";
			}
		}

		static float Float(string s) => float.Parse(s, CultureInfo.InvariantCulture);

		static bool Visible(GameObject go)
		{
			if (!go.activeInHierarchy) return false;
			for (var t = go.transform; t != null; t = t.parent)
				if (t.localScale.x == 0 || t.localScale.y == 0) return false;
			foreach (var group in go.GetComponentsInParentAll<CanvasGroup>())
				if (group.alpha <= 0f) return false;
			return true;
		}

		static IEnumerable<Component> Components() =>
			EngineHost.Objects.Where(Visible).SelectMany(g => g.GetComponents<Component>());

		/// <summary>Objects that take a tap: buttons and anything with a pointer or drag handler, and the images
		/// inside the raid map's scroll area (the rooms), whose taps go up to it; none that the top menu covers.</summary>
		public static List<GameObject> Clickables()
		{
			var top = MenuManager.Instance == null || !MenuManager.Instance.IsAnyMenuOpened() ? null : MenuManager.Instance.GetOpenedMenus()
				.Where(m => m != null && m.gameObject.activeInHierarchy).OrderBy(m => m.transform.GetSiblingIndex()).LastOrDefault();
			return Components().Where(c => c is Behaviour b && b.enabled && (c is IPointerClickHandler || c is IPointerDownHandler || c is IBeginDragHandler
				|| c is DragGoldbox d && d.IsEnabled || c is Graphic g && g.raycastTarget && c.GetComponentInParent<ScrollMap>() != null)
				&& !(c is Selectable s && !s.interactable))
				.Select(c => c.gameObject).Distinct().Where(g => top == null || !Covered(g, top.transform)).ToList();
		}

		/// <summary>Whether the top menu is drawn over go: go lies outside it and, where their parents meet, comes
		/// before it (the screens, the menus beneath it); the shared panel and popups come after the menus.</summary>
		static bool Covered(GameObject go, Transform top)
		{
			var above = new List<Transform>();
			for (var t = top; t != null; t = t.parent) above.Add(t);
			for (Transform t = go.transform, child = null; t != null; child = t, t = t.parent)
			{
				int i = above.IndexOf(t);
				if (i >= 0) return i > 0 && child != null && child.GetSiblingIndex() < above[i - 1].GetSiblingIndex();
			}
			return false;
		}

		/// <summary>The names look shows and click takes where the game's own differ: the raid map's rooms (shape,
		/// what they hold, monster count) and the battle's cards (caption, icon) by their ids, as room7 and panel0.</summary>
		static Dictionary<GameObject, string> IdNames()
		{
			var names = new Dictionary<GameObject, string>();
			foreach (var go in EngineHost.Objects)
			{
				foreach (var room in go.GetComponents<Room>())
					foreach (var part in new Component[] { room.icon, room.contentIcon, Placeholders.GetField<Text>(room, "monstersCount") })
						names[part.gameObject] = "room" + room.RoomId;
				foreach (var panel in go.GetComponents<BattlePanel>())
					foreach (var part in new Component[] { panel, panel.contentIcon, Placeholders.GetField<Text>(panel, "caption") })
						names[part.gameObject] = "panel" + panel.Id;
			}
			return names;
		}

		static string Name(GameObject go, Dictionary<GameObject, string> names) => names.TryGetValue(go, out var name) ? name : go.name;

		/// <summary>The clickable objects by the names look lists and click takes.</summary>
		public static List<string> ClickableNames()
		{
			var names = IdNames();
			return Clickables().Select(g => Name(g, names)).ToList();
		}

		public static string Look()
		{
			var sb = new StringBuilder();
			var names = IdNames();
			var menus = MenuManager.Instance != null && MenuManager.Instance.IsAnyMenuOpened()
				? MenuManager.Instance.GetOpenedMenus().Where(m => m != null).Select(m => m.GetType().Name + (m.gameObject.activeSelf ? "" : " (hidden)"))
				: Enumerable.Empty<string>();
			var screens = UnityEngine.Object.FindObjectOfType<ScreenManager>()?.activeScreens?.Keys.Select(k => k.Name) ?? Enumerable.Empty<string>();
			var popups = EngineHost.Objects.Where(Visible).SelectMany(g => g.GetComponents<DSPopup>()).Select(p => "DSPopup");
			sb.AppendLine("menus: " + string.Join(", ", menus.Concat(popups)));
			sb.AppendLine("screens: " + string.Join(", ", screens));
			foreach (var text in Components().OfType<Text>())
				if (text.enabled && text.text.Trim().Length > 0)
					sb.AppendLine(Name(text.gameObject, names) + ": " + text.text.Replace("\n", " / "));
			var images = Components().OfType<Image>().Where(i => i.enabled && i.sprite != null && Placeholders.AllSprites.Contains(i.sprite))
				.Select(i => Name(i.gameObject, names) + ": " + i.sprite.name);
			sb.AppendLine("images: " + string.Join(", ", images));
			sb.AppendLine("buttons: " + string.Join(", ", ClickableNames()));
			return sb.ToString();
		}

		static GameObject Find(string name, int n)
		{
			var names = IdNames();
			var matches = Clickables().Where(g => Name(g, names) == name).ToList();
			if (matches.Count < n) throw new InvalidOperationException("nothing to click named " + name);
			return matches[n - 1];
		}

		static PointerEventData Pointer(Vector2 delta = default(Vector2), GameObject over = null) =>
			new PointerEventData { position = pointer, delta = delta, pointerCurrentRaycast = new RaycastResult { gameObject = over } };

		static void Send<T>(GameObject go, Action<T> call)
		{
			foreach (var handler in go.GetComponents<Component>().OfType<T>().ToList()) call(handler);
		}

		/// <summary>The object a tap on go reaches: go, or for a plain image the nearest parent that takes taps.</summary>
		static GameObject Taker(GameObject go)
		{
			for (var t = go.transform; t != null; t = t.parent)
				if (t.GetComponents<Component>().Any(c => c is IEventSystemHandler)) return t.gameObject;
			return go;
		}

		public static string Click(string name, int n = 1)
		{
			var over = Find(name, n);
			var go = Taker(over);
			EngineHost.SetMouseDown(pointer);
			Send<IPointerDownHandler>(go, h => h.OnPointerDown(Pointer(over: over)));
			Send<IPointerUpHandler>(go, h => h.OnPointerUp(Pointer(over: over)));
			Send<IPointerClickHandler>(go, h => h.OnPointerClick(Pointer(over: over)));
			EngineHost.SetMouse(false, pointer);
			return "";
		}

		/// <summary>Presses name for that much game time, paced in real time: the game times the pump by the clock.</summary>
		public static string Hold(string name, float seconds)
		{
			var go = Find(name, 1);
			EngineHost.SetMouseDown(pointer);
			Send<IPointerDownHandler>(go, h => h.OnPointerDown(Pointer()));
			int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
			for (int i = 0; i < frames; i++)
			{
				EngineHost.SetMouse(true, pointer);
				EngineHost.Step(FrameTime);
				System.Threading.Thread.Sleep(TimeSpan.FromSeconds(FrameTime));
			}
			Send<IPointerUpHandler>(go, h => h.OnPointerUp(Pointer()));
			EngineHost.SetMouse(false, pointer);
			return "";
		}

		public static string Drag(string name, float dx, float dy)
		{
			var go = Find(name, 1);
			var start = pointer;
			pointer = go.transform.position;
			EngineHost.SetMouseDown(pointer);
			Send<IPointerDownHandler>(go, h => h.OnPointerDown(Pointer()));
			Send<IBeginDragHandler>(go, h => h.OnBeginDrag(Pointer()));
			const int steps = 10;
			for (int i = 1; i <= steps; i++)
			{
				var delta = new Vector2(dx / steps, dy / steps);
				pointer += (Vector3)delta;
				EngineHost.SetMouse(true, pointer);
				Send<IDragHandler>(go, h => h.OnDrag(Pointer(delta)));
				EngineHost.Step(FrameTime);
			}
			Send<IEndDragHandler>(go, h => h.OnEndDrag(Pointer()));
			Send<IPointerUpHandler>(go, h => h.OnPointerUp(Pointer()));
			EngineHost.SetMouse(false, pointer);
			pointer = start;
			return "";
		}

		/// <summary>Moves a visible slider to value, as dragging its handle there would.</summary>
		public static string Slide(string name, float value)
		{
			var slider = Find(name, 1).GetComponent<Slider>() ?? throw new InvalidOperationException(name + " is no slider");
			slider.value = value;
			return "";
		}

		static IEnumerable<T> GetComponentsInParentAll<T>(this GameObject go)
		{
			for (var t = go.transform; t != null; t = t.parent)
				foreach (var c in t.GetComponents<T>()) yield return c;
		}
	}
}
