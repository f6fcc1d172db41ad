/*
 * Shows a count badge: hidden for zero or negative values, visible with the number as text for
 * positive ones.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using AlvoRo;

namespace AlvoRo
{
    public class NotificationLabel : MonoBehaviour
    {
        #region Public Fields

        #endregion

        public void SetValue(int value)
        {
            // Negative values are treated like zero, so the badge never shows 0 or a minus sign.
            if (value <= 0)
            {
                gameObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(true);
                notificationValue.text = value.ToString();
            }
        }

        #region MonoBehaviour Methods

        #endregion

        #region Private Methods

        #endregion

        #region Serialized Fields

        [SerializeField]
        private Text notificationValue;

        #endregion
    }
}
