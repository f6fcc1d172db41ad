/*
 * Sets a label's background image by looking the given sprite name up in its sprite holder.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class RoomLabel : MonoBehaviour
    {
        #region Public Fields

        #endregion

        #region Public Properties
        #endregion

        #region Public Methods
        public void SetBg(string bg)
        {
            // The name is passed to the holder as given, with no prefix added.
            labelBg.sprite = labelSpHolder.GetSprite(bg);
        }
        #endregion

        #region MonoBehaviour Methods

        #endregion

        #region Private Methods

        #endregion

        #region Serialized Fields

        [SerializeField]
        private UnityEngine.UI.Image labelBg;

        [SerializeField]
        private SpriteHolder labelSpHolder;

        #endregion
    }
}
