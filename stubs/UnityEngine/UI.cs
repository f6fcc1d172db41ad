// Stand-in for UnityEngine.UI, UnityEngine.EventSystems and UnityEngine.Events: widgets that store what the
// game sets (the host reads Text and Button back for `look`), Button clicks, and events with the persistent
// (editor-bound) listeners that Instantiate carries over to the clone.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		/// <summary>Editor-bound listeners: a target and the name of a public method on it.</summary>
		internal readonly List<(Object target, string method, object arg)> persistent = new List<(Object, string, object)>();

		/// <summary>Binds a public method of target, called with arg when given, as the editor does.</summary>
		public void AddPersistentListener(Object target, string method, object arg = null) => persistent.Add((target, method, arg));
		public abstract void RemoveAllListeners();

		protected void InvokePersistent(object[] args)
		{
			foreach (var (target, method, arg) in persistent.ToList())
				if (target != null) target.GetType().GetMethod(method)?.Invoke(target, arg != null ? new[] { arg } : args);
		}

		internal UnityEventBase CloneFor(Func<Object, Object> remap)
		{
			var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
			foreach (var (target, method, arg) in persistent) copy.persistent.Add((remap(target), method, arg));
			return copy;
		}
	}

	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction call) => calls.Add(call);
		public void RemoveListener(UnityAction call) => calls.Remove(call);
		public override void RemoveAllListeners() => calls.Clear();
		public void Invoke()
		{
			InvokePersistent(null);
			foreach (var call in calls.ToList()) call();
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) => calls.Add(call);
		public override void RemoveAllListeners() => calls.Clear();
		public void Invoke(T0 arg)
		{
			InvokePersistent(new object[] { arg });
			foreach (var call in calls.ToList()) call(arg);
		}
	}
}

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	public class PointerEventData
	{
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		/// <summary>What the pointer is over: the object the host was told to press.</summary>
		public RaycastResult pointerCurrentRaycast { get; set; }
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}

	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }
	}

	public class EventTrigger : MonoBehaviour { }
}

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] private Color m_Color = Color.white;
		[SerializeField] private bool m_RaycastTarget = true;
		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
		public virtual Material material { get; set; }
		public RectTransform rectTransform => (RectTransform)transform;
	}

	public class Image : Graphic
	{
		[SerializeField] private Sprite m_Sprite;
		[SerializeField] private float m_FillAmount = 1f;
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		/// <summary>
		/// This stub reads and writes the same field for overrideSprite as for sprite. In Unity,
		/// overrideSprite is a separate field whose getter falls back to sprite, so setting it
		/// leaves sprite unchanged.
		/// </summary>
		public Sprite overrideSprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
		/// <summary>
		/// This does nothing here, whereas Unity resizes the RectTransform to the sprite's native
		/// pixel size.
		/// </summary>
		public void SetNativeSize() { }
	}

	public class RawImage : Graphic
	{
		public Texture texture { get; set; }
		public Rect uvRect { get; set; }
	}

	/// <summary>Text sizes come from a fixed glyph width: half the font size a character.</summary>
	public class Text : Graphic
	{
		[SerializeField] private string m_Text = "";
		[SerializeField] private int m_FontSize = 40;
		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
		public Font font { get; set; } = new Font();
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool supportRichText { get; set; } = true;
		public virtual float preferredWidth => m_Text.Split('\n').Max(l => l.Length) * m_FontSize / 2f;
		public virtual float preferredHeight => m_Text.Split('\n').Length * m_FontSize * 1.2f;
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		public enum Transition { None, ColorTint }
		[SerializeField] private bool m_Interactable = true;
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public Transition transition { get; set; } = Transition.ColorTint;
		public Image image => GetComponent<Image>();
		/// <summary>
		/// These are empty here, whereas Unity's Selectable records the press and runs its state
		/// transition on pointer down and up.
		/// </summary>
		public virtual void OnPointerDown(PointerEventData eventData) { }
		public virtual void OnPointerUp(PointerEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent { }
		[SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// The eventData is ignored here, whereas Unity's Button also returns without invoking
			// unless the click came from the left button.
			if (isActiveAndEnabled && interactable) m_OnClick.Invoke();
		}
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }
		[SerializeField] private float m_Value;
		[SerializeField] private float m_MinValue;
		[SerializeField] private float m_MaxValue = 1f;
		public SliderEvent onValueChanged { get; set; } = new SliderEvent();
		public float minValue { get { return m_MinValue; } set { m_MinValue = value; } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; } }
		/// <summary>Kept between minValue and maxValue.</summary>
		public float value
		{
			get { return m_Value; }
			set { value = Math.Clamp(value, m_MinValue, m_MaxValue); if (m_Value == value) return; m_Value = value; onValueChanged.Invoke(value); }
		}
	}

	public class InputField : Selectable { public string text { get; set; } = ""; }

	public class GridLayoutGroup : UIBehaviour
	{
		public Vector2 cellSize { get; set; } = new Vector2(300, 300);
		public Vector2 spacing { get; set; }
	}

	public class CanvasScaler : UIBehaviour { public float scaleFactor { get; set; } = 1f; }
}
