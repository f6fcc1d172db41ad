/*
 * A Button that raises OnPressed when pressed and OnReleased when released, playing a scale bounce
 * on release. The sequence is built once in Awake with auto-kill off so it can be restarted on
 * every release, and it is killed in OnDestroy.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace AlvoRo
{
    public class UpdateSpaceshipButton : Button
    {
        public event Action OnPressed = () => { };
        public event Action OnReleased = () => { };

        Sequence feedbackSeq;

        protected override void Awake()
        {
            base.Awake();
            transition = Transition.None;

            feedbackSeq = DOTween.Sequence().SetAutoKill(false).Pause();
            // Absolute scales 0.9, 1.05 and 1, over 0.125s, 0.09s and 0.05s, not relative to the
            // starting scale.
            feedbackSeq.Append(transform.DOScale(0.9f, 0.125f));
            feedbackSeq.Append(transform.DOScale(1.05f, 0.09f));
            feedbackSeq.Append(transform.DOScale(1f, 0.05f));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            feedbackSeq.Kill();
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            OnPressed();
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            // Replays the bounce from its start even if the previous one is still running.
            feedbackSeq.Restart(true);
            OnReleased();
        }
    }
}
