/*
 * Drives a fill bar with a text label, plus optional extra bars on the left and right that act
 * only when extraEnabled is set. InitBar sets the fill at once. initBarFromTo tweens the percent
 * property, whose setter moves the fill and, with extras on, moves the right bar. extraLeft and
 * extraRight tween their bars, and the right extra is capped so that percent plus extra stays at
 * most 1.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class RaidStatPanel : MonoBehaviour
    {
        [SerializeField] Image filledBar;
        public Image extraBarLeft;
        public Image extraBarRight;

        [SerializeField] Text barValue;

        public bool extraEnabled;
        float _percent;

        public void initBarFromTo(string text, float from, float to, float delay = 0)
        {
            barValue.text = text;

            // Gives the label a single hop of height 1 over 0.2 s, ending where it started.
            barValue.transform.DOLocalJump(barValue.transform.localPosition, 1, 1, 0.2f);

            // A negative start value updates only the text and skips the bar tween.
            if (from >= 0)
            {
                percent = from;

                // Removes an earlier bar tween on this object so two tweens don't fight over
                // percent.
                DOTween.Kill(this.gameObject);
                DOTween.To(() => percent, (v) => percent = v, to, 0.5f)
                    .SetEase(Ease.InQuint).SetDelay(delay)
                    .SetTarget(this.gameObject);
            }
        }

        public float percent
        {
            set
            {
                _percent = value;
                filledBar.fillAmount = value;

                if (extraEnabled)
                {
                    // Offset is width times min(1, value − 1): at 0.6 that is −0.4 × width, and at
                    // 1.5 it is 0.5 × width.
                    extraBarRight.rectTransform.anchoredPosition
                        = new Vector2(filledBar.rectTransform.sizeDelta.x * Mathf.Min(1, value - 1), 0);
                }
            }
            get { return _percent; }
        }

        public float extraLeft
        {
            set
            {
                if (extraEnabled)
                {
                    extraBarLeft.DOFillAmount(value, 0.5f);
                }
            }
        }

        public float extraRight
        {
            set
            {
                if (extraEnabled)
                {
                    // With percent 0.7, a request of 0.5 is cut to 0.3.
                    value = Mathf.Min(value, 1 - percent);

                    DOTween.Kill(extraBarRight);

                    Debug.Log("extraRight = " + value);
                    extraBarRight.DOFillAmount(value, 0.5f).SetTarget(extraBarRight);
                    // Target x is width × (percent + min(1, value − 1)): for percent 0.7 and value
                    // 0.3 that is width × (0.7 − 0.7) = 0.
                    extraBarRight.rectTransform.DOAnchorPosX(filledBar.rectTransform.sizeDelta.x * (percent + Mathf.Min(1, value - 1)), 0.5f).SetTarget(extraBarRight);
                }
            }
        }

        public void InitBar(int cur, int max)
        {
            // Formats the label as "cur/max", for example "3/4".
            InitBar(cur + "/" + max, cur, max);
        }

        public void InitBar(string text, int cur, int max)
        {
            barValue.text = text;

            // The bar may be unassigned, and the text still updates.
            if (filledBar != null)
            {
                // Equal values give a full bar, even when both are 0; otherwise float division
                // applies, so 3 of 4 fills 0.75.
                if (cur == max)
                    filledBar.fillAmount = 1;
                else
                    filledBar.fillAmount = (float)cur / max;
            }
        }

        void OnDestroy()
        {
            DOTween.Kill(this.gameObject);
        }
    }
}
