/*
 * Plays a short heal effect at a given local position. A main image flashes in and out while two
 * groups of cross images drift upward. After 0.35 s the crosses are put back and the object is
 * hidden. IsRunning marks the label as busy so a pool can skip it until the effect ends.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class FxHealLabel : MonoBehaviour
    {
        [SerializeField] private Image main;
        [SerializeField] private Image[] bigCrosses;
        [SerializeField] private Image[] smallCrosses;

        /// <summary>
        /// Checked by FxLabelManager to find a free label; true from Show until the coroutine
        /// finishes.
        /// </summary>
        [HideInInspector] public bool IsRunning;

        public void Show(Vector3 startPosition)
        {
            gameObject.SetActive(true);
            IsRunning = true;
            transform.localPosition = startPosition;
            StartCoroutine(ProcessLabel());
        }

        private IEnumerator ProcessLabel()
        {
            main.color = new Color(1, 1, 1, 0);
            // Fades in for 0.15 s and, through the second yoyo loop, back out, for 0.3 s in all.
            main.DOColor(new Color(1, 1, 1, 1), 0.15f).SetLoops(2, LoopType.Yoyo);
            for (int i = 0; i < bigCrosses.Length; i++)
            {
                // Big crosses rise 8 units and small ones 4 units over the same 0.35 s that the
                // coroutine then waits.
                bigCrosses[i].transform.DOLocalMoveY(bigCrosses[i].transform.localPosition.y + 8, 0.35f);
            }

            for (int i = 0; i < smallCrosses.Length; i++)
            {
                smallCrosses[i].transform.DOLocalMoveY(smallCrosses[i].transform.localPosition.y + 4, 0.35f);
            }

            yield return new WaitForSeconds(0.35f);

            // Moves each cross back by the exact offset it rose, so the next Show starts from the
            // original layout. These offsets must stay equal to the +8 and +4 above.
            for (int i = 0; i < bigCrosses.Length; i++)
            {
                bigCrosses[i].transform.localPosition = new Vector3(bigCrosses[i].transform.localPosition.x,
                    bigCrosses[i].transform.localPosition.y - 8, bigCrosses[i].transform.localPosition.z);
            }

            for (int i = 0; i < smallCrosses.Length; i++)
            {
                smallCrosses[i].transform.localPosition = new Vector3(smallCrosses[i].transform.localPosition.x,
                    smallCrosses[i].transform.localPosition.y - 4, smallCrosses[i].transform.localPosition.z);
            }

            gameObject.SetActive(false);
            IsRunning = false;
        }
    }
}
