// Stand-in for UnityEngine's object model: Object (with Unity's "fake null"), GameObject, Component,
// Transform/RectTransform, Behaviour and MonoBehaviour (coroutines). The lifecycle itself runs in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

	public class Object
	{
		[SerializeField] private string m_Name = "";
		internal bool destroyed;

		public virtual string name { get { return m_Name; } set { m_Name = value; } }

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);
		public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
		public override int GetHashCode() => base.GetHashCode();
		/// <summary>
		/// Gives the bare name here; Unity's Object.ToString also names the type, in parentheses
		/// after the name.
		/// </summary>
		public override string ToString() => name;
		internal Object ShallowCopy() => (Object)MemberwiseClone();

		/// <summary>Destroys at the end of the frame, as Unity does.</summary>
		public static void Destroy(Object obj) { if (!IsNull(obj)) Engine.destroyQueue.Add(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.scene = Engine.DontDestroyScene;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (var go in Engine.LiveObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (go is T t) return t;
				foreach (var c in go.components)
					if (c is T ct && !c.destroyed) return ct;
			}
			return null;
		}

		public static Object Instantiate(Object original) => Engine.Clone(original);
		public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original);
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		[SerializeField] internal bool m_Active = true;
		internal string scene;
		internal bool assetRoot;
		internal bool isAsset => transform.root.gameObject.assetRoot;
		internal readonly int serial;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			serial = Engine.Register(this);
			components.Add(Engine.NewComponent(typeof(RectTransform), this));
		}

		public Transform transform => (Transform)components[0];
		public GameObject gameObject => this;
		public bool activeSelf => m_Active;
		public bool activeInHierarchy
		{
			get
			{
				for (var t = transform; t != null; t = t.parent)
					if (!t.gameObject.m_Active) return false;
				return true;
			}
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			var c = Engine.NewComponent(type, this);
			components.Add(c);
			if (activeInHierarchy) Engine.Activate(this);
			return c;
		}

		public T GetComponent<T>() => transform.GetComponent<T>();
		public T[] GetComponents<T>() => transform.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);

		public void SetActive(bool value)
		{
			if (m_Active == value) return;
			bool was = activeInHierarchy;
			m_Active = value;
			Engine.HierarchyActiveChanged(this, was);
		}

		/// <summary>
		/// The whole string is compared with object names here, so "A/B" matches only an object
		/// named exactly that; Unity's GameObject.Find reads a '/' as a path through the hierarchy.
		/// </summary>
		public static GameObject Find(string name) => Engine.LiveObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
	}

	public class Component : Object
	{
		internal GameObject go;
		internal bool awakened, started, enableCalled;

		public GameObject gameObject => go;
		public Transform transform => go?.transform;
		public override string name { get { return go.name; } set { go.name = value; } }
		/// <summary>
		/// Each component keeps its own tag here, starting at "Untagged"; in Unity a component's
		/// tag is its GameObject's, so setting it on one component changes it for all of them.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public T GetComponent<T>()
		{
			foreach (var c in go.components)
				if (c is T t && !c.destroyed) return t;
			return default(T);
		}

		public T[] GetComponents<T>() => go.components.Where(c => !c.destroyed).OfType<T>().ToArray();

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			var all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var result = new List<T>();
			Collect(transform, includeInactive, result);
			return result.ToArray();
		}

		static void Collect<T>(Transform t, bool includeInactive, List<T> result)
		{
			if (!includeInactive && !t.gameObject.activeInHierarchy) return;
			foreach (var c in t.gameObject.components)
				if (c is T ct && !c.destroyed) result.Add(ct);
			foreach (var child in t.children.ToList())
				Collect(child, includeInactive, result);
		}

		public T GetComponentInParent<T>()
		{
			for (var t = transform; t != null; t = t.parent)
				if (t.gameObject.activeInHierarchy)
				{
					var c = t.GetComponent<T>();
					if (c != null) return c;
				}
			return default(T);
		}
	}

	/// <summary>Hierarchy node. World position is the sum of the local positions up the chain (no rotation or scale).</summary>
	public class Transform : Component, IEnumerable
	{
		internal Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();
		[SerializeField] private Vector3 m_LocalPosition;
		[SerializeField] private Quaternion m_LocalRotation = Quaternion.identity;
		[SerializeField] private Vector3 m_LocalScale = Vector3.one;

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
		/// <summary>
		/// Gives and sets the local rotation, with no parent rotations applied; Unity's rotation is
		/// the world rotation, the parents' rotations combined with this one.
		/// </summary>
		public Quaternion rotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
		public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }

		public Vector3 position
		{
			get { return parentT == null ? m_LocalPosition : parentT.position + m_LocalPosition; }
			set { m_LocalPosition = parentT == null ? value : value - parentT.position; }
		}

		public Transform parent { get { return parentT; } set { SetParent(value); } }
		public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];

		public void SetParent(Transform newParent) => SetParent(newParent, true);
		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (newParent == parentT) return;
			var world = position;
			bool was = go.activeInHierarchy;
			string oldScene = root.gameObject.scene;
			parentT?.children.Remove(this);
			parentT = newParent;
			newParent?.children.Add(this);
			if (newParent == null) go.scene = oldScene;
			if (worldPositionStays) position = world;
			Engine.HierarchyActiveChanged(go, was);
		}

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (var part in n.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}

		/// <summary>
		/// A root object always gives 0 here and ignores SetSiblingIndex, whereas Unity reports and
		/// changes a root's place among the root objects of its scene.
		/// </summary>
		public int GetSiblingIndex() => parentT == null ? 0 : parentT.children.IndexOf(this);
		public void SetSiblingIndex(int index)
		{
			if (parentT == null) return;
			parentT.children.Remove(this);
			parentT.children.Insert(Math.Min(Math.Max(index, 0), parentT.children.Count), this);
		}
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
	}

	/// <summary>Every GameObject here carries one; anchoredPosition is the local position's x and y.</summary>
	public sealed class RectTransform : Transform
	{
		[SerializeField] private Vector2 m_SizeDelta = new Vector2(100, 100);
		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
		/// <summary>
		/// These three start at (0, 0) here, where Unity's default anchors and pivot are (0.5,
		/// 0.5).
		/// </summary>
		public Vector2 anchorMin { get; set; }
		public Vector2 anchorMax { get; set; }
		public Vector2 pivot { get; set; }
	}

	public class Behaviour : Component
	{
		[SerializeField] private bool m_Enabled = true;
		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				Engine.EnabledChanged(this);
			}
		}
		public bool isActiveAndEnabled => m_Enabled && go.activeInHierarchy && awakened;
	}

	public class YieldInstruction { }

	public abstract class CustomYieldInstruction : YieldInstruction
	{
		public abstract bool keepWaiting { get; }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => predicate();
	}

	/// <summary>A running coroutine; yielding it waits until it ends.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool done;
		internal int waitKind;          // 0 next frame, 1 time, 2 end of frame, 3 coroutine, 4 custom, 5 async
		internal int resumeFrame;
		internal float resumeTime;
		internal object waitOn;
	}

	public class MonoBehaviour : Behaviour
	{
		public static void print(object message) => Debug.Log(message);

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);

		public Coroutine StartCoroutine(string methodName)
		{
			var m = Engine.FindMethod(GetType(), methodName, 0);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			return Engine.StartCoroutine(this, (IEnumerator)m.Invoke(this, null), methodName);
		}

		public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(c => c.owner == this && c.routine == routine);
		public void StopCoroutine(string methodName) => Engine.StopCoroutines(c => c.owner == this && c.methodName == methodName);
		public void StopAllCoroutines() => Engine.StopCoroutines(c => c.owner == this);
	}
}
