/*
 * Styles a world map raid button as passed, actual or locked by comparing its raid id with the
 * actual raid id. Init stores the id and picks the style; the Make methods restyle later using the
 * stored id, and MakeActual also moves the shared arrow onto this button.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class WorldMapLevelButton : MonoBehaviour
    {
        [SerializeField] Image background     = null;
        [SerializeField] Text text		  = null;
        [SerializeField] FxArrow arrow = null;
        [SerializeField] Sprite passedRaidSprite = null;
        [SerializeField] Sprite actualRaidSprite = null;
        [SerializeField] Sprite lockedRaidSprite = null;

        int curRaidId;

        public bool IsActual(int actualRaidId)
        {
            return curRaidId == actualRaidId;
        }

        /// <summary>
        /// With worldPositionStays false and a zero local position, the arrow sits at this button's
        /// pivot; it has one parent, so the last button to call this holds it.
        /// </summary>
        public void MakeActual()
        {
            arrow.transform.SetParent(transform, false);
            arrow.transform.localPosition = Vector3.zero;

            background.sprite = actualRaidSprite;
            // The actual raid shows no number.
            text.text = string.Empty;
        }

        public void MakePassed()
        {
            background.sprite = passedRaidSprite;
            text.text = curRaidId.ToString();
        }

        public void MakeLocked()
        {
            background.sprite = lockedRaidSprite;
            text.text = curRaidId.ToString();
        }

        public void Init(int raidId, int actualRaidId)
        {
            curRaidId = raidId;

            // E.g. with actual raid 5: raid 3 shows as passed with "3", 5 as actual, 7 as locked
            // with "7".
            if (raidId == actualRaidId)
            {
                MakeActual();
            }
            else if (raidId < actualRaidId)
            {
                // Same result as MakePassed, since curRaidId was just set to raidId.
                background.sprite = passedRaidSprite;
                text.text = raidId.ToString();
            }
            else
            {
                background.sprite = lockedRaidSprite;
                text.text = raidId.ToString();
            }
        }

    }
}
