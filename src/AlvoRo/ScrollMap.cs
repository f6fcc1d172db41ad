using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace AlvoRo
{
	/// <summary>
	/// The raid map's touch area. Dragging moves the map content; a tap without a drag is reported
	/// through Tapped with the image the finger is on (a room icon among this object's children, whose
	/// tap is passed up to here), or this object itself when none is hit.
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
			GameObject tapped = eventData.pointerCurrentRaycast.gameObject;
			Tapped(tapped != null ? tapped : gameObject);
		}
	}
}
