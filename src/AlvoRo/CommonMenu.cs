/*
 * Base behaviour for menu screens. Init hands in the menu manager and the shared blackboard, and
 * Awake pins any child named BackButton to the top-left corner. OnEnable plays the opening
 * animation: a background fade to 85% alpha plus a short scale pulse of the window. OnDisable and
 * OnDestroy kill tweens targeted at the GameObject, and subclasses that override these call the
 * base versions.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace AlvoRo
{
    public class CommonMenu : MonoBehaviour
    {
        #region serialized fields

        [SerializeField] private bool animatedFade = true;
        [SerializeField] private bool animatedWindow = true;

        [SerializeField] protected Image backgroundFade;
        [SerializeField] private Transform window;

        #endregion

        #region non serialized fields

        protected IMenuManager menuManager;
        protected Blackboard blackboard;

        Sequence openFeedbackSeq;
        #endregion

        #region properties

        /// <summary>
        /// True only on the frame Escape goes down.
        /// </summary>
        public bool IsBackButtonPressed { get { return Input.GetKeyDown(KeyCode.Escape); } }

        #endregion

        #region native methods

        public virtual void Init(IMenuManager manager, Blackboard board)
        {
            this.menuManager = manager;
            this.blackboard = board;
        }

        protected virtual void Awake()
        {
            var backButton = transform.Find("BackButton");
            if (backButton != null)
            {
                var backOnLeft = backButton.GetComponent<RectTransform>();
                // Anchors and pivot at (0, 1) place the button's top-left corner 5 units right of
                // and 6 units below the parent's top-left corner.
                var anchor = new Vector2(0, 1);
                var anchoredPosition = new Vector2(5f, -6f);
                backOnLeft.anchorMax = anchor;
                backOnLeft.anchorMin = anchor;
                backOnLeft.pivot = anchor;
                backOnLeft.anchoredPosition = anchoredPosition;
            }
        }

        /// <summary>
        /// Kills earlier tweens targeted at the transform, then builds a paused, non-auto-killed
        /// sequence that scales the window to 0.98 and back to 1, each half taking 0.095 s.
        /// Restart(true) plays it from the start, including delays.
        /// </summary>
        protected void StartSequenceOn(Transform transform)
        {
            DOTween.Kill(transform);

            this.openFeedbackSeq = DOTween.Sequence()
                .SetAutoKill(false)
                .Pause()
                .SetTarget(transform);

            this.openFeedbackSeq.Append(this.window.transform
                .DOScale(0.98f, openAnimationTime / 2)
                .SetTarget(transform));
            this.openFeedbackSeq.Append(this.window.transform
                .DOScale(1, openAnimationTime / 2)
                .SetTarget(transform));
            this.openFeedbackSeq.SetTarget(transform).Restart(true);
        }

        protected virtual Transform GetWindow
        {
            get { return window; }
        }

        /// <summary>
        /// Looks up the nearest Canvas on this object or its parents on every read.
        /// </summary>
        public Canvas canvas
        {
            get {return GetComponentInParent<Canvas>(); }
        }

        const float openAnimationTime = .19f;

        protected virtual void OnEnable()
        {
            if (animatedFade)
            {
                // Alpha is reset to 0 first, so every enable fades in from transparent.
                this.backgroundFade.color = new Color(1, 1, 1, 0);
                this.backgroundFade
                    .DOFade(0.85f, 0.2f)
                    .SetTarget(this.backgroundFade.gameObject);
            }
            else
            {
                this.backgroundFade.color = new Color(1, 1, 1, 0.85f);
            }

            if (animatedWindow)
            {
                // Starting at 1.1 makes the window go 1.1 → 0.98 → 1 over the two sequence steps.
                this.window.localScale = new Vector3(1.1f, 1.1f, 1);
                StartSequenceOn(window);
                this.openFeedbackSeq.SetTarget(this.transform).Restart(true);
            }
        }

        protected Transform getWindow
        {
            get
            {
                return window;
            }
        }

        protected virtual void OnDisable()
        {
            DOTween.Kill(this.gameObject);
        }

        protected virtual void OnDestroy()
        {
            DOTween.Kill(this.gameObject);
        }

        #endregion
    }
}
