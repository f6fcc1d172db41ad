// Stand-in for the Unity player loop: lifecycle messages found by reflection on the concrete type, the
// coroutine scheduler, deferred Destroy, Instantiate's cloning, scenes and simulated time. EngineHost is the
// face the host program drives; Engine holds the state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>What the host program uses to run the stand-in engine.</summary>
	public static class EngineHost
	{
		/// <summary>Raised once a frame, after Update and the coroutines (DOTween and the services advance on it).</summary>
		public static event Action FrameTick;
		public static string SaveDir { get; set; } = "save";
		public static string ResourcesDir { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static bool LogEnabled { get; set; }
		public static bool InternetReachable { get; set; } = true;
		public static bool QuitRequested { get; internal set; }
		/// <summary>Raised by Reset, a new start of the game: the service stand-ins drop what the last run set up in them.</summary>
		internal static event Action Restarted;

		/// <summary>Registers the code that builds a scene when it is loaded by name.</summary>
		public static void RegisterScene(string name, Action build) => Engine.sceneBuilders[name] = build;

		/// <summary>Registers an asset for Resources.Load; it and its children run no messages.</summary>
		public static void RegisterPrefab(string path, GameObject prefab)
		{
			prefab.assetRoot = true;
			Engine.prefabs[path] = prefab;
		}

		/// <summary>Builds objects with Awake/OnEnable held back until the whole group is wired, as a scene load does.</summary>
		public static void Build(Action build) => Engine.Build(build);

		/// <summary>Runs one frame of dt seconds of unscaled time.</summary>
		public static void Step(float dt) => Engine.Step(dt);

		public static void SetKeyDown(KeyCode key) => Input.keysDown.Add(key);
		public static void SetMouseDown(Vector3 position)
		{
			Input.mouseDown = Input.mouseHeld = true;
			Input.mousePosition = position;
		}
		public static void SetMouse(bool held, Vector3 position)
		{
			Input.mouseHeld = held;
			Input.mousePosition = position;
		}

		public static void SendApplicationPause(bool paused) => Engine.Broadcast("OnApplicationPause", paused);

		/// <summary>Sends OnApplicationQuit and writes the prefs, as quitting the player does.</summary>
		public static void Quit()
		{
			Engine.Broadcast("OnApplicationQuit", null);
			PlayerPrefs.Save();
			QuitRequested = true;
		}

		/// <summary>Every live object of the running game, in creation order.</summary>
		public static IEnumerable<GameObject> Objects => Engine.LiveObjects();

		public static GameObject GetPrefab(string path) => Engine.prefabs.TryGetValue(path, out var p) ? p : null;

		/// <summary>Forgets every object, scene, coroutine and time, and reloads the prefs from SaveDir.</summary>
		public static void Reset()
		{
			Engine.Reset();
			FrameTick = null;
			QuitRequested = false;
			Time.timeScale = 1;
			PlayerPrefs.Reload();
			Restarted?.Invoke();
		}

		internal static void RaiseFrameTick() => FrameTick?.Invoke();
	}

	internal static class Engine
	{
		internal const string DontDestroyScene = "DontDestroyOnLoad";
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<GameObject> pendingAwake = new List<GameObject>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		internal static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
		internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		internal static readonly List<AsyncOperation> sceneOps = new List<AsyncOperation>();
		static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
		internal static string activeScene = "";
		static string buildingScene;
		static int suspend, serials;
		static bool inEndOfFrame;

		internal static void Reset()
		{
			foreach (var go in objects.ToList())
				if (!go.destroyed && go.transform.parentT == null) DestroyNow(go);
			objects.Clear(); behaviours.Clear(); coroutines.Clear(); pendingAwake.Clear(); destroyQueue.Clear();
			sceneBuilders.Clear(); prefabs.Clear(); sceneOps.Clear();
			activeScene = ""; buildingScene = null; suspend = 0;
			Time.Reset();
			Input.ClearFrame();
		}

		internal static int Register(GameObject go)
		{
			go.scene = buildingScene ?? activeScene;
			objects.Add(go);
			return ++serials;
		}

		internal static IEnumerable<GameObject> LiveObjects() => objects.Where(g => !g.destroyed && !g.isAsset).ToList();

		internal static Component NewComponent(Type type, GameObject go)
		{
			var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
				?? type.GetConstructors().First(k => k.GetParameters().All(p => p.IsOptional));
			var c = (Component)ctor.Invoke(ctor.GetParameters().Select(p => p.DefaultValue).ToArray());
			c.go = go;
			return c;
		}

		internal static void Build(Action build)
		{
			suspend++;
			try { build(); }
			finally
			{
				if (--suspend == 0)
				{
					var pending = pendingAwake.ToList();
					pendingAwake.Clear();
					foreach (var go in pending) Activate(go);
				}
			}
		}

		// ---- lifecycle ----

		internal static MethodInfo FindMethod(Type type, string name, int argCount)
		{
			if (methodCache.TryGetValue((type, name), out var cached)) return cached;
			MethodInfo found = null;
			for (var t = type; t != null && t != typeof(object) && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount);
			return methodCache[(type, name)] = found;
		}

		internal static object Send(Component c, string message, object arg = null)
		{
			var m = FindMethod(c.GetType(), message, arg == null ? 0 : 1);
			if (m == null) return null;
			try { return m.Invoke(c, arg == null ? null : new[] { arg }); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
		}

		/// <summary>Awake and OnEnable for every component of the active part of go's hierarchy that needs them.</summary>
		internal static void Activate(GameObject go)
		{
			if (go.isAsset || go.destroyed || !go.activeInHierarchy) return;
			if (suspend > 0) { if (!pendingAwake.Contains(go)) pendingAwake.Add(go); return; }
			foreach (var c in go.components.ToList())
			{
				if (c.destroyed || !go.activeInHierarchy) continue;
				if (!c.awakened)
				{
					c.awakened = true;
					if (c is MonoBehaviour mb)
					{
						behaviours.Add(mb);
						Send(c, "Awake");
					}
				}
				if (c is Behaviour b && b.enabled && !c.enableCalled && !c.destroyed && go.activeInHierarchy)
				{
					c.enableCalled = true;
					Send(c, "OnEnable");
				}
			}
			foreach (var child in go.transform.children.ToList())
				Activate(child.gameObject);
		}

		static void Deactivate(GameObject go)
		{
			foreach (var c in go.components.ToList())
				if (c.enableCalled && !c.destroyed)
				{
					c.enableCalled = false;
					Send(c, "OnDisable");
				}
			foreach (var child in go.transform.children.ToList())
				if (child.gameObject.m_Active) Deactivate(child.gameObject);
		}

		internal static void HierarchyActiveChanged(GameObject go, bool wasActive)
		{
			bool now = go.activeInHierarchy;
			if (now == wasActive || go.isAsset) return;
			if (now) Activate(go);
			else
			{
				Deactivate(go);
				StopCoroutines(c => !c.owner.gameObject.activeInHierarchy);
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (!b.awakened || b.destroyed || !b.gameObject.activeInHierarchy) return;
			if (b.enabled && !b.enableCalled) { b.enableCalled = true; Send(b, "OnEnable"); }
			else if (!b.enabled && b.enableCalled) { b.enableCalled = false; Send(b, "OnDisable"); }
		}

		internal static void Broadcast(string message, object arg)
		{
			foreach (var mb in behaviours.ToList())
				if (!mb.destroyed && mb.gameObject.activeInHierarchy) Send(mb, message, arg);
		}

		// ---- destroy ----

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy) Deactivate(go);
				DestroyTree(go.transform);
				go.transform.parentT?.children.Remove(go.transform);
				go.transform.parentT = null;
			}
			else if (obj is Component c)
			{
				// Destroying a Transform destroys its whole GameObject here; Unity refuses to
				// destroy a Transform and logs an error.
				if (c is Transform) { DestroyNow(c.gameObject); return; }
				if (c.enableCalled) { c.enableCalled = false; Send(c, "OnDisable"); }
				if (c.awakened) Send(c, "OnDestroy");
				c.destroyed = true;
				c.gameObject.components.Remove(c);
			}
			else obj.destroyed = true;
			StopCoroutines(co => co.owner.destroyed);
		}

		static void DestroyTree(Transform t)
		{
			foreach (var child in t.children.ToList()) DestroyTree(child);
			foreach (var c in t.gameObject.components.ToList())
				if (c.awakened && c is MonoBehaviour) Send(c, "OnDestroy");
			foreach (var c in t.gameObject.components) c.destroyed = true;
			t.gameObject.destroyed = true;
		}

		static void ProcessDestroyQueue()
		{
			while (destroyQueue.Count > 0)
			{
				var obj = destroyQueue[0];
				destroyQueue.RemoveAt(0);
				DestroyNow(obj);
			}
			objects.RemoveAll(g => g.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
		}

		// ---- scenes ----

		internal static void ProcessSceneOps()
		{
			foreach (var op in sceneOps.ToList())
			{
				if (op.unload)
				{
					foreach (var go in objects.ToList())
						if (!go.destroyed && !go.isAsset && go.transform.parentT == null && go.scene == op.sceneName) DestroyNow(go);
					Finish(op);
				}
				else if (op.progress < 0.9f) op.progress = Math.Min(0.9f, op.progress + 0.3f);
				else if (op.allowSceneActivation)
				{
					LoadSceneNow(op.sceneName, op.mode);
					Finish(op);
				}
			}
		}

		static void Finish(AsyncOperation op)
		{
			op.progress = 1f;
			op.isDone = true;
			sceneOps.Remove(op);
		}

		internal static void LoadSceneNow(string name, LoadSceneMode mode)
		{
			if (!sceneBuilders.TryGetValue(name, out var build))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded");
				return;
			}
			if (mode == LoadSceneMode.Single)
			{
				foreach (var go in objects.ToList())
					if (!go.destroyed && !go.isAsset && go.transform.parentT == null && go.scene != DontDestroyScene) DestroyNow(go);
				activeScene = name;
			}
			string previous = buildingScene;
			buildingScene = name;
			try { Build(build); }
			finally { buildingScene = previous; }
		}

		// ---- frames ----

		static readonly System.Diagnostics.Stopwatch wallClock = System.Diagnostics.Stopwatch.StartNew();
		static double pacedSince = -1;
		static float pacedGameSince;

		internal static void Step(float dt)
		{
			// The game's waits that yield fixed updates loop on the wall clock (DateTime.Now): while one
			// runs, the frames keep pace with real time, as on a device.
			if (!coroutines.Any(co => !co.done && co.waitOn is WaitForFixedUpdate)) pacedSince = -1;
			else
			{
				if (pacedSince < 0) { pacedSince = wallClock.Elapsed.TotalSeconds; pacedGameSince = Time.unscaledTime; }
				double ahead = Time.unscaledTime - pacedGameSince - (wallClock.Elapsed.TotalSeconds - pacedSince);
				if (ahead > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(ahead));
			}
			Time.Advance(dt);
			ProcessSceneOps();
			RunStarts();
			// Update is the only per-frame message: LateUpdate and FixedUpdate are never sent
			// here, while Unity calls FixedUpdate on its physics steps and LateUpdate after every
			// Update.
			foreach (var mb in behaviours.ToList())
				if (mb.started && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) Send(mb, "Update");
			RunCoroutines(false);
			EngineHost.RaiseFrameTick();
			inEndOfFrame = true;
			RunCoroutines(true);
			inEndOfFrame = false;
			ProcessDestroyQueue();
			Input.ClearFrame();
		}

		static void RunStarts()
		{
			for (int guard = 0; guard < 100; guard++)
			{
				var todo = behaviours.Where(mb => !mb.started && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy).ToList();
				if (todo.Count == 0) return;
				foreach (var mb in todo)
				{
					if (mb.started || mb.destroyed || !mb.enabled || !mb.gameObject.activeInHierarchy) continue;
					mb.started = true;
					if (Send(mb, "Start") is IEnumerator routine) StartCoroutine(mb, routine, null);
				}
			}
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (owner.destroyed || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogWarning("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			coroutines.Add(co);
			Resume(co);
			return co;
		}

		internal static void StopCoroutines(Func<Coroutine, bool> which)
		{
			foreach (var co in coroutines.Where(which).ToList())
			{
				co.done = true;
				coroutines.Remove(co);
			}
		}

		static void Resume(Coroutine co)
		{
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (co.done) return;
			if (!more)
			{
				co.done = true;
				coroutines.Remove(co);
				return;
			}
			var y = co.routine.Current;
			co.waitOn = y;
			switch (y)
			{
				case WaitForSeconds w:
					co.waitKind = 1; co.resumeTime = Time.time + w.seconds; co.resumeFrame = Time.frameCount + 1; break;
				case WaitForEndOfFrame _:
					co.waitKind = 2; co.resumeFrame = inEndOfFrame ? Time.frameCount + 1 : Time.frameCount; break;
				case Coroutine _:
					co.waitKind = 3; break;
				case IEnumerator nested:
					co.waitKind = 3; co.waitOn = StartCoroutine(co.owner, nested, null); break;
				case CustomYieldInstruction _:
					co.waitKind = 4; co.resumeFrame = Time.frameCount + 1; break;
				case AsyncOperation _:
					co.waitKind = 5; break;
				// WaitForFixedUpdate, null and any other value resume on the next frame's first
				// coroutine pass; Unity resumes WaitForFixedUpdate after a FixedUpdate, of which a
				// frame may have several or none.
				default:
					co.waitKind = 0; co.resumeFrame = Time.frameCount + 1; break;
			}
		}

		static bool Ready(Coroutine co)
		{
			switch (co.waitKind)
			{
				case 1: return Time.frameCount >= co.resumeFrame && Time.time >= co.resumeTime;
				case 3: return co.waitOn == null || ((Coroutine)co.waitOn).done;
				case 4: return Time.frameCount >= co.resumeFrame && !((CustomYieldInstruction)co.waitOn).keepWaiting;
				case 5: return ((AsyncOperation)co.waitOn).isDone;
				default: return Time.frameCount >= co.resumeFrame;
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (var co in coroutines.ToList())
			{
				if (co.done || (co.waitKind == 2) != endOfFrame) continue;
				if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; coroutines.Remove(co); continue; }
				if (Ready(co)) Resume(co);
			}
		}

		// ---- Instantiate ----

		internal static Object Clone(Object original)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
			// An object that is neither a GameObject nor a Component is copied field by field with
			// MemberwiseClone, so its references stay shared; Unity instantiates such an object, a
			// ScriptableObject for one, through a full serialized copy.
			if (sourceGo == null) return original.ShallowCopy();
			var map = new Dictionary<Object, Object>();
			GameObject copy;
			suspend++;
			try
			{
				copy = CloneTree(sourceGo.transform, map);
				copy.name = sourceGo.name + "(Clone)";
				foreach (var pair in map.ToList())
					if (pair.Key is Component src) CopyFields(src, pair.Value, map);
			}
			finally { suspend--; }
			if (suspend == 0) Activate(copy);
			else pendingAwake.Add(copy);
			return map[original];
		}

		static GameObject CloneTree(Transform source, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.gameObject.name) { m_Active = source.gameObject.m_Active };
			map[source.gameObject] = go;
			map[source] = go.transform;
			foreach (var c in source.gameObject.components.Skip(1))
			{
				if (c.destroyed) continue;
				var nc = NewComponent(c.GetType(), go);
				go.components.Add(nc);
				map[c] = nc;
			}
			foreach (var child in source.children)
			{
				var cc = CloneTree(child, map);
				cc.transform.parentT = go.transform;
				go.transform.children.Add(cc.transform);
			}
			return go;
		}

		static bool Serialized(FieldInfo f) =>
			!f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
			&& !typeof(Delegate).IsAssignableFrom(f.FieldType);

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			for (var t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (Serialized(f)) f.SetValue(dst, CloneValue(f.GetValue(src), map));
		}

		static object CloneValue(object v, Dictionary<Object, Object> map)
		{
			switch (v)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out var m) ? m : o;
				case UnityEventBase e: return e.CloneFor(x => (Object)CloneValue(x, map));
				case string _: return v;
				case Array a:
					var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) arr.SetValue(CloneValue(a.GetValue(i), map), i);
					return arr;
				case IList list when v.GetType().IsGenericType:
					var copy = (IList)Activator.CreateInstance(v.GetType());
					foreach (var item in list) copy.Add(CloneValue(item, map));
					return copy;
			}
			// Any other value is returned as is, so an instance of a [Serializable] class ends up
			// shared by original and clone, whereas Unity's Instantiate gives the clone its own
			// copy of it.
			return v;
		}
	}

	public static class Time
	{
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// Mirrors time here; Unity's fixedTime moves in steps of Time.fixedDeltaTime as its
		/// physics loop runs.
		/// </summary>
		public static float fixedTime => time;
		/// <summary>
		/// Any value is accepted here; Unity rejects a scale below 0 or above 100 with an error.
		/// </summary>
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			// Not capped here: Step(2) at scale 1 gives deltaTime 2, where Unity would clamp it to
			// Time.maximumDeltaTime, a third of a second by default.
			deltaTime = dt * timeScale;
			time += deltaTime;
			unscaledTime += dt;
		}

		internal static void Reset() { time = unscaledTime = deltaTime = unscaledDeltaTime = 0; frameCount = 0; timeScale = 1; }
	}

	public enum KeyCode { None = 0, Escape = 27 }

	public static class Input
	{
		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		internal static bool mouseDown, mouseHeld;
		public static Vector3 mousePosition { get; internal set; }
		public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
		public static bool GetMouseButton(int button) => button == 0 && mouseHeld;
		public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
		/// <summary>
		/// A held left button counts as one touch here; Unity's touchCount counts only real
		/// touches, so it stays 0 with a mouse.
		/// </summary>
		public static int touchCount => mouseHeld ? 1 : 0;
		public static bool touchPressureSupported => false;
		/// <summary>
		/// Every index gives the same full-pressure touch here; Unity's GetTouch throws for an
		/// index past the current touches.
		/// </summary>
		public static Touch GetTouch(int index) => new Touch { pressure = 1, maximumPossiblePressure = 1 };

		internal static void ClearFrame()
		{
			keysDown.Clear();
			mouseDown = false;
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		internal string sceneName;
		internal LoadSceneMode mode;
		internal bool unload;
		public bool allowSceneActivation { get; set; } = true;
		public float progress { get; internal set; }
		public bool isDone { get; internal set; }
	}

	public static class Debug
	{
		/// <summary>
		/// Log and LogWarning print only while EngineHost.LogEnabled is set, but LogError always
		/// does; Unity logs every level by default.
		/// </summary>
		public static void Log(object message) { if (EngineHost.LogEnabled) Console.WriteLine(message); }
		public static void LogWarning(object message) { if (EngineHost.LogEnabled) Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
		public static void LogError(object message, Object context) => LogError(message);
		public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
		public static void LogException(Exception e) => Console.Error.WriteLine("Exception: " + e);
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public static class SceneManager
	{
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) =>
			Engine.sceneOps.Add(new AsyncOperation { sceneName = sceneName, mode = mode, progress = 0.9f });

		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		/// <summary>
		/// Progress here rises 0.3 per Step whatever the scene: 0.3, 0.6, then 0.9 on the third
		/// Step, and with allowSceneActivation true the scene is built and isDone set on the
		/// fourth; Unity's progress follows the real loading.
		/// </summary>
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			var op = new AsyncOperation { sceneName = sceneName, mode = mode };
			Engine.sceneOps.Add(op);
			return op;
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			var op = new AsyncOperation { sceneName = sceneName, unload = true };
			Engine.sceneOps.Add(op);
			return op;
		}
	}
}
