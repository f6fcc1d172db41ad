/*
 * Twinkles a star image at random spots inside an area. After each random pause of 0.5 to 2 s it
 * steps through the sprite list one frame every 0.05 s, then hides, moves and waits again. The
 * loop starts again from the first sprite each time the object is enabled.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace AlvoRo
{
    public class StarEmitter : MonoBehaviour
    {
        [SerializeField] private List<Sprite> stars;
        [SerializeField] private Image activeStar;
        [SerializeField] private RectTransform spawnStarArea;


        private void OnEnable()
        {
            // Each enable starts a fresh loop, because Unity stops this object's coroutines when
            // it is disabled.
            StartCoroutine(ProcessAnimateStar());
        }

        IEnumerator ProcessAnimateStar()
        {
            int current = 0;
            ChangeStarPosToRandom();
            activeStar.gameObject.SetActive(false);

            yield return new WaitForSeconds(Random.Range(0.5f, 2f));

            activeStar.gameObject.SetActive(true);
            while (true)
            {
                // Post-increment: the sprite at current is shown before current is compared with
                // the list size.
                activeStar.sprite = stars[current++];
                // After the last index, the star is moved and hidden, the counter resets, and the
                // next pause begins.
                if (current == stars.Count)
                {
                    ChangeStarPosToRandom();
                    current = 0;
                    activeStar.gameObject.SetActive(false);

                    float waitTime = Random.Range(0.5f, 2f);
                    System.DateTime startTime = System.DateTime.Now;
                    // This pause is timed with the system clock, checked after each fixed update,
                    // instead of WaitForSeconds.
                    while ((System.DateTime.Now - startTime).TotalSeconds <= waitTime)
                    {
                        yield return new WaitForFixedUpdate();
                    }

                    activeStar.gameObject.SetActive(true);
                }
                else
                {
                    yield return new WaitForSeconds(0.05f);
                }
            }
        }

        void ChangeStarPosToRandom()
        {
            // Picks a random point within the area's width and height, shifted by -5 in x and -11
            // in y.
            activeStar.transform.localPosition = new Vector3(Random.Range(0, spawnStarArea.sizeDelta.x) - 5,
                Random.Range(0, spawnStarArea.sizeDelta.y) - 11, 0);
        }
    }
}
