/*
 * Plays two endless DOTween loops on a UI item once Animate is called: the shine image spins and
 * the item icon bobs up and down. Both tweens are tagged with this gameObject and stored in fields
 * that their OnKill callbacks clear, so OnDestroy can stop them.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class FxAnimatedItem : MonoBehaviour
    {
        public Image parentEmptyImage;
        public Image itemIcon;
        public Image shine;

        private Tweener shineTweener;
        private Tweener itemTweener;

        public void Animate()
        {
            // Turns the shine half a turn every 3.8 s at constant speed and loops forever. OnKill
            // clears the field so OnDestroy skips a tween that is already gone.
            shineTweener = shine.transform.DOLocalRotate(new Vector3(0f, 0f, 180f), 3.8f).SetTarget(gameObject).
                SetEase(Ease.Linear).SetLoops(-1).OnKill(() => shineTweener = null);
            // Raises the icon 3 units first. The target 6 units below then makes the yoyo swing
            // evenly around the original spot; for example, y = 10 starts at 13 and moves to 7.
            itemIcon.transform.localPosition = new Vector3(itemIcon.transform.localPosition.x,
                itemIcon.transform.localPosition.y + 3f, itemIcon.transform.localPosition.z);
            Vector3 movePos = new Vector3(itemIcon.transform.localPosition.x,
                itemIcon.transform.localPosition.y - 6, itemIcon.transform.localPosition.z);
            itemTweener = itemIcon.transform.DOLocalMove(movePos, 0.7f).SetTarget(gameObject).SetEase(Ease.InOutQuad).
                SetLoops(-1, LoopType.Yoyo).OnKill(() => itemTweener = null);
        }

        private void OnDestroy()
        {
            if (shineTweener != null)
                shineTweener.Kill();

            if (itemTweener != null)
                itemTweener.Kill();

            // Catches any other tweens tagged with this gameObject through SetTarget.
            DOTween.Kill(gameObject);
        }
    }
}
