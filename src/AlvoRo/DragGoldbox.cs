/*
 * Polls the left mouse button every frame from a coroutine started on enable. When IsEnabled is
 * set and a press begins inside this RectTransform, it raises OnDrag each frame with the world
 * position and its change since the last frame, then raises OnDragEnded on release; presses that
 * start elsewhere are simply waited out. IsSwiping stays true for the whole press in both cases.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.EventSystems;

namespace AlvoRo
{
	public class DragGoldbox : MonoBehaviour
	{
		const float distanceToRecoginzeFlick = 5;
		
		public event Action<Vector3, Vector3> OnDrag = delegate(Vector3 v1, Vector3 v2) {};
		public event Action OnDragEnded = delegate() {};

		Camera mainCamera;
        private RectTransform rectTransform;


		public bool IsEnabled { get; set; }
		public bool IsSwiping { get; set; }

		
		private void Awake()
		{
			rectTransform = GetComponent<RectTransform>();
		}

        private void OnEnable()
		{
			StartCoroutine(ProcessCheckTouch());
		}

		IEnumerator ProcessCheckTouch()
		{
			var fingerLastPos = Vector3.zero;
			mainCamera = Camera.main;

			while (true)
			{
				if (Input.GetMouseButton(0) && IsEnabled)
				{
					IsSwiping = true;
					fingerLastPos = mainCamera.ScreenToWorldPoint(Input.mousePosition);                    
                    if (RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition, mainCamera))
					{
                    	while (Input.GetMouseButton(0) && IsEnabled)
						{
							yield return null;

							var newPos = mainCamera.ScreenToWorldPoint(Input.mousePosition);
							if (OnDrag != null) OnDrag(newPos, newPos - fingerLastPos);
							fingerLastPos = newPos;
						}
						
						// Skipped when IsEnabled was cleared mid-drag, so only a real release
						// reports the end.
						if(IsEnabled)OnDragEnded();
						IsSwiping = false;
					}
					else
					{
						while (Input.GetMouseButton(0) && IsEnabled) yield return null;
						IsSwiping = false;
					}
				}

				yield return null;
			}
		}
	}
}
