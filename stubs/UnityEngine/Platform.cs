// Stand-in for UnityEngine's platform and asset classes: Application, Screen, PlayerPrefs (a real file in the
// save folder), Resources (text assets beside the program, prefabs the host registered, blank art and sound),
// and the components the game only configures (audio, animator, camera, canvas, particles).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, TizenPlayer = 33 }
	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
	public enum SystemLanguage { English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Korean = 23, Portuguese = 28, Russian = 30, Spanish = 34 }
	public enum ScreenOrientation { Portrait = 1, Landscape = 3, AutoRotation = 5 }
	public enum TextAnchor { MiddleCenter = 4 }
	public enum FontStyle { Normal = 0, Bold = 1 }

	public static class Application
	{
		/// <summary>
		/// This is always Android here, whatever the host runs on. Unity reports the platform the
		/// game is actually running on.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static string identifier => "com.alvoro.game";
		/// <summary>
		/// This is always English here. Unity reads the device's language setting.
		/// </summary>
		public static SystemLanguage systemLanguage => SystemLanguage.English;
		public static int targetFrameRate { get; set; } = 30;
		public static NetworkReachability internetReachability =>
			EngineHost.InternetReachable ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
		/// <summary>
		/// This only writes the URL to the console, while Unity opens it in the system browser.
		/// </summary>
		public static void OpenURL(string url) => Console.WriteLine("open URL " + url);
		public static void Quit() => EngineHost.Quit();
	}

	public static class Screen
	{
		public static int width => currentResolution.width;
		public static int height => currentResolution.height;
		public static Resolution currentResolution { get; private set; } = new Resolution { width = 1080, height = 1920, refreshRate = 60 };
		public static Resolution[] resolutions => new Resolution[0];
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static int sleepTimeout { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; }
		public static bool autorotateToLandscapeRight { get; set; }
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) =>
			currentResolution = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate };
	}

	public static class SleepTimeout { public const int NeverSleep = -1; }

	public static class SystemInfo
	{
		public static string deviceModel => "Host";
		public static string deviceName => Environment.MachineName;
		public static string operatingSystem => Environment.OSVersion.ToString();
		public static string processorType => "x64";
	}

	public static class AndroidJNIHelper { public static bool debug { get; set; } }

	public static class WWW { public static string EscapeURL(string s) => Uri.EscapeDataString(s); }

	/// <summary>Prefs kept in SaveDir/prefs.json: loaded on first use, written on Save() and at quit.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> data;
		static string FilePath => Path.Combine(EngineHost.SaveDir, "prefs.json");

		static Dictionary<string, string> Data
		{
			get
			{
				if (data == null)
					data = File.Exists(FilePath)
						? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
						: new Dictionary<string, string>();
				return data;
			}
		}

		internal static void Reload() => data = null;

		static string Get(string key, char type) =>
			Data.TryGetValue(key, out var v) && v.Length > 1 && v[0] == type ? v.Substring(2) : null;

		public static int GetInt(string key, int defaultValue = 0) => Get(key, 'i') is string v ? int.Parse(v) : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0f) =>
			Get(key, 'f') is string v ? float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;
		public static void SetInt(string key, int value) => Data[key] = "i:" + value;
		public static void SetFloat(string key, float value) => Data[key] = "f:" + value.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
		public static void SetString(string key, string value) => Data[key] = "s:" + value;
		public static bool HasKey(string key) => Data.ContainsKey(key);
		public static void DeleteKey(string key) => Data.Remove(key);
		public static void DeleteAll() => Data.Clear();

		public static void Save()
		{
			Directory.CreateDirectory(EngineHost.SaveDir);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Data, new JsonSerializerOptions { WriteIndented = true }));
		}
	}

	public static class Resources
	{
		public static Object Load(string path)
		{
			if (Engine.prefabs.TryGetValue(path, out var prefab)) return prefab;
			string dir = Path.Combine(EngineHost.ResourcesDir, Path.GetDirectoryName(path) ?? "");
			string file = Directory.Exists(dir)
				? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault()
				: null;
			if (file != null) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
			// When no file matches, Sounds/ and Sprites/ paths still give a blank clip or texture.
			// Unity returns null for an asset it cannot find.
			if (path.StartsWith("Sounds/")) return new AudioClip { name = Path.GetFileName(path) };
			if (path.StartsWith("Sprites/")) return new Texture2D { name = Path.GetFileName(path) };
			return null;
		}
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; }
	}

	/// <summary>A blank clip: two seconds of silence.</summary>
	public class AudioClip : Object { public float length => 2f; }

	public class Texture : Object { }
	public class Texture2D : Texture { }

	public class Sprite : Object
	{
		public Rect textureRect => new Rect(0, 0, 100, 100);
		public Texture2D texture => null;
	}

	public class Material : Object
	{
		public void SetTextureScale(string name, Vector2 value) { }
	}

	public class Font : Object
	{
		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size) => GetCharacterInfo(ch, out info, size, FontStyle.Normal);
		/// <summary>
		/// Every character is reported as present, with an advance of half the size. For example,
		/// size 15 gives 7 through integer division. Unity returns false for a character that is
		/// not in the font texture.
		/// </summary>
		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
		{
			info = new CharacterInfo { advance = size / 2 };
			return true;
		}
	}

	public struct CharacterInfo { public int advance { get; set; } }

	/// <summary>Plays nothing, but keeps time as if it did, so the music loop waits for the clip's end.</summary>
	public class AudioSource : Behaviour
	{
		float playStart;
		bool playing;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public float time => playing ? Time.unscaledTime - playStart : 0f;
		public bool isPlaying => playing && clip != null && time < clip.length;
		public void Play() { playing = true; playStart = Time.unscaledTime; }
		public void Stop() { playing = false; }
	}

	public class Animator : Behaviour
	{
		public void Play(string stateName) { }
		public void StopPlayback() { }
	}

	public class ParticleSystem : Component
	{
		public void Play() { }
		public void Clear() { }
	}

	public class Renderer : Component { public string sortingLayerName { get; set; } }
	public class PixelSnapping : MonoBehaviour { }

	/// <summary>Screen pixels and world units are the same here.</summary>
	public class Camera : Behaviour
	{
		static Camera current;
		public static Camera main
		{
			get
			{
				if (current == null) current = new GameObject("Main Camera").AddComponent<Camera>();
				return current;
			}
		}
		public Vector3 ScreenToWorldPoint(Vector3 position) => position;
		public Vector3 WorldToScreenPoint(Vector3 position) => position;
	}

	public class Canvas : Behaviour
	{
		public float scaleFactor { get; set; } = 1f;
		public Camera worldCamera { get; set; }
	}

	public class CanvasGroup : Behaviour
	{
		[SerializeField] private float m_Alpha = 1f;
		[SerializeField] private bool m_Interactable = true;
		[SerializeField] private bool m_BlocksRaycasts = true;
		public float alpha { get { return m_Alpha; } set { m_Alpha = value; } }
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
	}

	public static class RectTransformUtility
	{
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = screenPoint - (Vector2)rect.position;
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var p);
			// The rect is treated as centred on its position, with size sizeDelta, and cam is
			// ignored. Unlike Unity, pivot, anchors, scale and rotation play no part.
			return Math.Abs(p.x) <= rect.sizeDelta.x / 2 && Math.Abs(p.y) <= rect.sizeDelta.y / 2;
		}
	}
}
