/*
 * Pulses the room light image forever, fading its alpha to 1 over 1 s and back, and kills the
 * tween on destroy.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class FxRoomLight : MonoBehaviour
    {
        public Image roomLight;
        private Tweener lightTweener;
         void Start()
        {
            // The yoyo runs between the image's starting alpha and 1, so a fully opaque image
            // shows no pulse.
            lightTweener = roomLight.DOFade(1f, 1f).SetLoops(-1, LoopType.Yoyo).
                        OnKill(() => lightTweener = null);
        }

        private void OnDestroy()
        {
            if (lightTweener != null)
                lightTweener.Kill();
        }
    }
}
