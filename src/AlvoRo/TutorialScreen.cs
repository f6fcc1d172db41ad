/*
 * A tutorial overlay that hides itself on the first left mouse click and then runs the callback
 * stored by SetAction. SetAction shows the overlay, hides the balloon, and shows the balloon again
 * after a 0.1-second DOTween delay bound to this GameObject. Disabling or destroying the overlay
 * kills that delay. If the overlay is hidden within the 0.1 seconds, the balloon stays hidden
 * until the next SetAction.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace AlvoRo
{
    public class TutorialScreen : MonoBehaviour
    {

        [SerializeField] private Image Fade;
        [SerializeField] private Image Balloon;
        [SerializeField] private Image Girl;
        public Text Description;
        [SerializeField] private bool IsClickable = true;

        void Start()
        {
        }

        /// <summary>
        /// Plays the glitch animation on the girl image, and does nothing if that image has no
        /// LogoGlitchController.
        /// </summary>
        public void animateGirl()
        {
            LogoGlitchController logoGlitchCtrl = Girl.GetComponent<LogoGlitchController>();
            if (logoGlitchCtrl != null)
            {
                logoGlitchCtrl.animate();
            }
        }

        void Update()
        {
            if (IsClickable)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    if (gameObject.activeSelf)
                    {
                        // Deactivation comes before the callback, so a callback that calls
                        // SetAction again shows the overlay once more.
                        gameObject.SetActive(false);
                        if (activeAction != null)
                        {
                            activeAction();
                        }
                    }
                }
            }
        }

        private System.Action activeAction = null;

        public void SetAction(System.Action action)
        {
            gameObject.SetActive(true);
            Balloon.gameObject.SetActive(false);
            activeAction = action;
            // SetTarget(gameObject) is what lets the DOTween.Kill calls in OnDisable and OnDestroy
            // cancel this pending reveal.
            DOVirtual.DelayedCall(0.1f, () =>
            {
                Balloon.gameObject.SetActive(true);
            }).SetTarget(gameObject);
        }

        void OnDisable()
        {
            DOTween.Kill(gameObject);
        }

        void OnDestroy()
        {
            DOTween.Kill(gameObject);
        }
    }
}
