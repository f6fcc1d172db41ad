/*
 * Moves a UI element along a quadratic Bezier curve from its current anchored position to a
 * destination. Init must run first: it caches the RectTransform, resets the scale, places the
 * element, stores the destination and marks the element in use. One of the two ProcessFlying
 * overloads, run as a coroutine, then provides the curve's control point, either random or given
 * by the caller, and ProcessFlyingLoop steps the element along the curve.
 */
using UnityEngine;
using System.Collections;
using System;

namespace AlvoRo
{
    public class CommonFxFlying : MonoBehaviour
    {
        public Vector2 destination;
        /// <summary>
        /// Init sets this to true; FlyingObjsManager only hands out elements where it is false.
        /// </summary>
        public bool IsUsing { get; protected set; }

        private RectTransform rect;

        public void Init(Vector2 startPosition, Vector2 destination)
        {
            IsUsing = true;

            rect = GetComponent<RectTransform>();
            transform.localScale = new Vector3(1, 1, 1);
            rect.anchoredPosition = startPosition;
            this.destination = destination;
        }

        public IEnumerator ProcessFlying(float flyingTime, float step)
        {
            var start = rect.anchoredPosition;
            Vector3 end = new Vector3(destination.x, destination.y, 0);
            // The control point is drawn per axis between start and end, so the arc stays inside
            // their bounding box. For example, start (0,0) and end (100,50) give a middle point
            // anywhere in that rectangle.
            Vector3 middle = new Vector3(UnityEngine.Random.Range(start.x, end.x), UnityEngine.Random.Range(start.y, end.y), 0);

            yield return StartCoroutine(ProcessFlyingLoop(flyingTime, start, middle, end, step));
        }

        public IEnumerator ProcessFlying(float flyingTime, Vector3 middle, float step)
        {
            var start = rect.anchoredPosition;
            Vector3 end = new Vector3(destination.x, destination.y, 0);

            yield return StartCoroutine(ProcessFlyingLoop(flyingTime, start, middle, end, step));
        }

        /// <summary>
        /// Evaluates (1-t)²·p0 + 2(1-t)t·p1 + t²·p2 with t clamped to [0,1]. For t=0.5 this is
        /// 0.25·p0 + 0.5·p1 + 0.25·p2.
        /// </summary>
        public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, float t) {
            t = Mathf.Clamp01(t);

            float oneMinusT = 1f - t;

            return oneMinusT * oneMinusT * p0 + 2f * oneMinusT * t * p1 + t * t * p2;
        }

        private IEnumerator ProcessFlyingLoop(float flyingTime, Vector3 start, Vector3 middle, Vector3 end, float step)
        {
            var progress = 0f;

            // With flyingTime 1 and step 0.1, about eleven points are visited, each held for 0.1
            // wall-clock seconds and at least one frame. The wait uses DateTime, so timeScale has
            // no effect on it. A step of zero never ends the loop.
            while (progress <= 1f)
            {
                rect.anchoredPosition = GetPoint(start, middle, end, progress);
                progress += step;

                var waitTime = flyingTime * step;
                var startTime = DateTime.Now;

                while ((DateTime.Now - startTime).TotalSeconds <= waitTime)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            // Snaps to the exact end, because the summed float steps can stop just short of 1.
            rect.anchoredPosition = end;
        }
    }
}
