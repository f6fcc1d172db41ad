/*
 * Plays the click sound for each click on the assigned button, attaching in Awake and detaching in
 * OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class OnClickSound : MonoBehaviour
    {
        [SerializeField] Button cashedButton = null;

        private void Awake()
        {
            cashedButton.onClick.AddListener(OnBtnClicked);
        }

        private void OnDestroy()
        {
            cashedButton.onClick.RemoveListener(OnBtnClicked);
        }

        private void OnBtnClicked()
        {
            SingletonMonoBehaviour<SoundManager>.Instance.ButtonClick();
        }
    }
}
