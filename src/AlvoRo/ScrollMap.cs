using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AlvoRo
{
	/// <summary>
	/// The raid map's touch area. Dragging moves the map content; a tap without a drag is reported
	/// through Tapped with the topmost visible image under the finger among this object's children
	/// (the room icons), or this object itself when none is hit.
	/// </summary>
	public class ScrollMap : MonoBehaviour, IPointerDownHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public event Action<GameObject> Tapped = (tapped) => { };

		/// <summary>
		/// The moving map: MapViewer sizes it to the map and centres it on the start room.
		/// </summary>
		[SerializeField] private RectTransform content;

		private bool dragged;

		public void OnPointerDown(PointerEventData eventData)
		{
			dragged = false;
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			dragged = true;
		}

		public void OnDrag(PointerEventData eventData)
		{
			Vector3 position = content.localPosition + new Vector3(eventData.delta.x, eventData.delta.y, 0f);
			// The map may be pulled at most its own size away from its origin, which still lets any
			// room be brought to the middle of the screen.
			position.x = Mathf.Max(-content.sizeDelta.x, Mathf.Min(content.sizeDelta.x, position.x));
			position.y = Mathf.Max(-content.sizeDelta.y, Mathf.Min(content.sizeDelta.y, position.y));
			content.localPosition = position;
		}

		public void OnEndDrag(PointerEventData eventData)
		{
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (dragged)
			{
				return;
			}
			Tapped(FindTapped(eventData.position));
		}

		/// <summary>
		/// Children come in drawing order, so the last hit is the one on top.
		/// </summary>
		private GameObject FindTapped(Vector2 screenPoint)
		{
			Camera cam = SharedPanel.Canvas != null ? SharedPanel.Canvas.worldCamera : null;
			GameObject tapped = gameObject;
			foreach (Image image in GetComponentsInChildren<Image>())
			{
				if (image.gameObject == gameObject || !image.gameObject.activeInHierarchy || !image.raycastTarget)
				{
					continue;
				}
				if (RectTransformUtility.RectangleContainsScreenPoint(image.rectTransform, screenPoint, cam))
				{
					tapped = image.gameObject;
				}
			}
			return tapped;
		}
	}
}
