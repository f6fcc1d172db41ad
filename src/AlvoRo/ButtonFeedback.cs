/*
 * A Button that reacts on pointer down: it plays a click sound, runs a squash-and-bounce scale
 * sequence and calls pointerDownAction. It then fires onClick either on the pointer click or 0.2
 * seconds after the press, whichever comes first. The waitingPointerUp flag and the kill of the
 * delayed call let only one of those paths fire per press. Every tween targets this component, so
 * DOTween.Kill(this) in OnPointerClick, OnDisable and OnDestroy stops both the scale sequence and
 * the pending delayed call.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace AlvoRo
{
    public class ButtonFeedback : Button
	{
        Sequence feedbackSeq;
        public bool useSoundFeedback = true;

        public Action pointerDownAction;

        UnityEngine.UI.Button.ButtonClickedEvent backupClickEvent;
        Vector3 defaultScaling;
        EventTrigger trigger;
        bool waitingPointerUp;

        protected override void Awake()
        {
            base.Awake();
            // Turns off the built-in color or sprite transition; the scale tween gives the visual
            // feedback instead.
            transition = Transition.None;

            trigger = GetComponent<EventTrigger>();

            if (trigger == null)
                trigger = gameObject.AddComponent<EventTrigger>();

            // The scale captured here is the base for every feedback step, so the sequence ends
            // exactly where it began.
            defaultScaling = transform.localScale;
        }

        protected override void Start()
        {
            // The same event as onClick, so listeners added or removed later still take part in
            // the clicks invoked through it.
            backupClickEvent = onClick;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);

            if (useSoundFeedback)
                SingletonMonoBehaviour<SoundManager>.Instance.ButtonClick();

            // Clears the sequence and pending delayed call of an earlier press. Scale goes to 0.9
            // in 0.125s, 1.05 in 0.09s and back to 1.0 in 0.05s, 0.265s in all.
            DOTween.Kill(this);
            feedbackSeq = DOTween.Sequence().SetAutoKill(true).SetTarget(this).Pause();
            feedbackSeq.Append(transform.DOScale(0.9f * defaultScaling, 0.125f).SetTarget(this));
            feedbackSeq.Append(transform.DOScale(1.05f * defaultScaling, 0.09f).SetTarget(this));
            feedbackSeq.Append(transform.DOScale(1f * defaultScaling, 0.05f).SetTarget(this));
            feedbackSeq.Restart(true);

            if (pointerDownAction != null)
                pointerDownAction();

            waitingPointerUp = true;
            // The final true makes the 0.2s delay ignore Time.timeScale.
            DOVirtual.DelayedCall(0.2f, () =>
            {
                waitingPointerUp = false;
                if (enabled && interactable)
                {
                    backupClickEvent.Invoke();
                }
            }, true).SetTarget(this);
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            // Also kills the pending delayed call and snaps the scale back, so a quick click fires
            // onClick here and the delayed path never runs.
            DOTween.Kill(this);
            transform.localScale = defaultScaling;

            // If the delayed call already fired, the click adds nothing.
            if (!waitingPointerUp)
                return;

            if (!enabled || !interactable)
                return;

            backupClickEvent.Invoke();
            waitingPointerUp = false;
        }

        private void OnDisable()
        {
            base.OnDisable();
            DOTween.Kill(this);
        }

        private void OnDestroy()
        {
            base.OnDestroy();
            if (feedbackSeq != null)
                DOTween.Kill(feedbackSeq);
            DOTween.Kill(this);
        }
    }
}
