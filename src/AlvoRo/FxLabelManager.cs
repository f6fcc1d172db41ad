/*
 * Keeps small pools of crit/miss labels and heal labels and exposes a static Instance so other
 * effects can show them. Each Show method takes the first idle label in list order and starts it.
 * When every label is busy the request is dropped.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlvoRo
{
    public class FxLabelManager : MonoBehaviour
    {
        [SerializeField] private List<FxLabel> labels;
        [SerializeField] private FxHealLabel[] fxHealIcons;

        /// <summary>
        /// Crit and miss labels appear at this fixed x; callers supply only y.
        /// </summary>
        private const float critPosX = -44f;
        private const float missPosX = -44f;

        /// <summary>
        /// Set in Start and cleared in OnDestroy, so callers reaching it before Start or after
        /// destruction get null.
        /// </summary>
        public static FxLabelManager Instance { get; private set; }

        private void Start()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        public void ShowCrit(float y)
        {
            FxLabel freeLabel = GetFreeLabel();
            if (freeLabel != null)
                freeLabel.ShowLabel(FxLabel.LabelType.Crit, new Vector3(critPosX, y, 0));
        }

        public void ShowMiss(float y)
        {
            FxLabel freeLabel = GetFreeLabel();
            if (freeLabel != null)
                freeLabel.ShowLabel(FxLabel.LabelType.Miss, new Vector3(missPosX, y, 0));
        }

        /// <summary>
        /// Takes posY first; FxFlyingItem calls ShowHeal(-110, -56).
        /// </summary>
        public void ShowHeal(float posY, float posX = -61)
        {
            FxHealLabel freeLabel = GetFreeHealLabel();
            if (freeLabel != null)
                freeLabel.Show(new Vector3(posX, posY, 0));
        }

        /// <summary>
        /// Uses the Crit banner at the caller's position and keeps it up 1.5 s before fading.
        /// </summary>
        public void ShowSkillRepeat(Vector2 position)
        {
            FxLabel freeLabel = GetFreeLabel();
            if (freeLabel != null)
                freeLabel.ShowLabel(FxLabel.LabelType.Crit, position, 1.5f);
        }

        /// <summary>
        /// Returns the first label whose IsRunning is false, or null when all are busy.
        /// </summary>
        private FxLabel GetFreeLabel()
        {
            for (int i = 0; i < labels.Count; i++)
            {
                if (!labels[i].IsRunning)
                {
                    return labels[i];
                }
            }
            return null;
        }

        private FxHealLabel GetFreeHealLabel()
        {
            for (int i = 0; i < fxHealIcons.Length; i++)
            {
                if (!fxHealIcons[i].IsRunning)
                {
                    return fxHealIcons[i];
                }
            }
            return null;
        }
    }
}
