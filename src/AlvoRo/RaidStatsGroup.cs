/*
 * Animates the end-of-raid summary. Init parks each stat panel at x = -160. ShowPanels then fills
 * the monster and room bars, stores any bonus experience, and slides each panel in with a sound.
 * It then steps the experience bar through segments. The base segment always runs, and a perfect
 * raid and an active double-exp timer each add a segment marked by the X2 badge. The panels are
 * used by index: 0 monsters, 1 rooms, 2 experience.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace AlvoRo
{
    public class RaidStatsGroup : MonoBehaviour
    {
        [SerializeField] List<RaidStatPanel> panels;
        [SerializeField] RectTransform X2;

        public void Init()
        {
            foreach (var item in panels)
                item.transform.localPosition = new Vector3(-160, item.transform.localPosition.y);
        }

        public IEnumerator ShowPanels(RaidData raidData)
        {
            // Bosses count toward the monster total only when isBossPresented is set.
            panels[0].InitBar(raidData.MonstersKilled, raidData.MonstersCount + (raidData.isBossPresented ? raidData.Bosses.Count : 0));
            panels[1].InitBar(raidData.RoomsExplored, raidData.RoomsCount);

            var type = raidData.CurrentMerc.Type;

            var boostExp = Singleton<Timers>.Instance.doubleExpTimeLeft > 0;
            // A raid counts as perfect only when every monster is killed and every room explored.
            var perfectExp = raidData.MonstersKilled >= raidData.MonstersCount && raidData.RoomsExplored >= raidData.RoomsCount;

            List<Vector2> fromToArray = new List<Vector2>();

            // The code treats this stored value as already including the base ExpGained, so the
            // bar starts at current - x1Exp.
            float current = Singleton<Mercenaries>.Instance.GetExpCurrentForMercType(type);

            float x1Exp = raidData.ExpGained;
            // Each bonus doubles the experience. With ExpGained 100, a perfect raid and an active
            // boost give 400, and the extra 300 is added to the stored experience.
            float extraExp = x1Exp * (perfectExp ? 2 : 1) * (boostExp ? 2 : 1);
            float extraExpf = extraExp - x1Exp;

            // Clamped to at least 1 so the percent divisions below never divide by zero.
            float ExpToUpgrade = Mathf.Max(1, raidData.CurrentMerc.ExpToUpgrade);

            Debug.Log("<color=cyan>exp: current " + current + "  x1  " + x1Exp + " extra </color>" + extraExpf + " ExpToUpgrade=" + ExpToUpgrade);

            var expPanel = panels[2];
            if (expPanel.extraEnabled)
            {
                expPanel.extraBarRight.fillAmount = expPanel.extraBarLeft.fillAmount = 0;
            }

            expPanel.initBarFromTo((current - x1Exp).ToString(), 0, (current - x1Exp) / ExpToUpgrade);

            if (extraExpf != 0)
                Singleton<Mercenaries>.Instance.IncreaseExpCurrentForMercType(type, (int)extraExpf);

            foreach (var item in panels)
            {
                var tween = item.transform
                    .DOLocalMoveX(0, 0.3f)
                    .SetTarget(gameObject);

                SingletonMonoBehaviour<SoundManager>.Instance.QuestComplete();
                yield return tween.WaitForCompletion();
            }
            Vector2 fromToClear = new Vector2(current - x1Exp, current);
            fromToArray.Add(fromToClear);
            var last = fromToClear.y;

            if (perfectExp)
            {
                // The perfect segment adds one more ExpGained on top of the stored value.
                Vector2 fromToPerfect = new Vector2(last, current + x1Exp);
                last = fromToPerfect.y;
                fromToArray.Add(fromToPerfect);
            }

            if (boostExp)
            {
                // The boost segment ends at a fresh read of the stored experience, which now
                // includes extraExpf. With current 500, ExpGained 100 and both bonuses, the
                // segments run 400→500, 500→600 and 600→800.
                Vector2 fromToBoost = new Vector2(last,
                    Singleton<Mercenaries>.Instance.GetExpCurrentForMercType(type)
                    );
                last = fromToBoost.y;
                fromToArray.Add(fromToBoost);
            }

            float firstGreenPercent = 0;
            for (var i = 0; i < fromToArray.Count; i++)
            {
                var ft = fromToArray[i];
                float fromExp = ft.x;
                float toExp = ft.y;

                Vector2 percent = ft / ExpToUpgrade;

                Debug.Log("<color=white>from</color>:" + fromExp + " y:" + toExp);

                yield return new WaitForSeconds(0.5f);

                if (i > 0)
                {
                    // Deactivating and reactivating the badge re-triggers its enable each bonus
                    // step. Its text reads x2 for step 1 and x4 for step 2.
                    X2.gameObject.SetActive(false);
                    X2.gameObject.SetActive(true);
                    X2.GetComponentInChildren<Text>().text = "x" + (i * 2);
                    if (i == 2)
                    {
                        SingletonMonoBehaviour<SoundManager>.Instance.QuestComplete();
                    }
                    else
                    {
                        SingletonMonoBehaviour<SoundManager>.Instance.SearchItem();
                    }
                }
                else // normal mode
                {
                    firstGreenPercent = percent.x;
                }

                expPanel.initBarFromTo("+" + (toExp - (current - x1Exp)).ToString(),
                    -1, -1);

                // extraRight measures from the end of the base fill. With ExpToUpgrade 1000 the
                // first segment 400→500 sets firstGreenPercent to 0.4, and a later 500→600 step
                // gives 0.6 - 0.4 = 0.2. When the segment ends past a full bar, the larger of the
                // room left and that difference is used. When it also starts past a full bar,
                // extraRight is left unchanged.
                if (percent.y > 1)
                {
                    if (!(percent.x > 1))
                    {
                        expPanel.extraRight = Mathf.Max(1 - percent.x, percent.y - firstGreenPercent);
                    }
                }
                else {
                    expPanel.extraRight = percent.y - firstGreenPercent;
                }

                yield return new WaitForSeconds(0.5f);
            }

            if (fromToArray.Count >= 1)
            {
                yield return new WaitForSeconds(1f);
                // One second after the last step, the label switches from the gained amount to the
                // final total.
                expPanel.initBarFromTo(last.ToString(), -1, -1);
            }
            yield return null;
        }

        void OnDestroy()
        {
            DOTween.Kill(gameObject);
        }
    }
}
