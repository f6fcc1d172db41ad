/*
 * Bobs this object forever, moving it down by moveDistance and back up in 0.4 s each way, and
 * kills that tween when the object is destroyed.
 */
using DG.Tweening;
using UnityEngine;

namespace AlvoRo
{
    public class FxArrow : MonoBehaviour
    {
        public float moveDistance = 8f;

        private Tweener arrowTweener;

        // Use this for initialization
        void Start()
        {
            // Yoyo runs between the starting y and y minus moveDistance; with the default of 8, y
            // = 0 swings between 0 and -8.
            arrowTweener = transform.DOLocalMoveY(transform.localPosition.y - moveDistance, 0.4f).
                SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuad).OnKill(() => arrowTweener = null);
        }

        private void OnDestroy()
        {
            if (arrowTweener != null)
                arrowTweener.Kill();
        }
    }
}
