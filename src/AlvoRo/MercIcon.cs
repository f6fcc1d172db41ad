/*
 * Shows one mercenary portrait and its status. That status is a locked or unlocked unit sprite, a
 * new or level-up label with a spinning shine, and, while the mercenary is down, a capsule with a
 * respawn countdown that fades the portrait back in. Init picks the sprite, InitUnlocked and
 * InitLevelUp add the label and shine, and checkStatus chooses between them from the current
 * mercenary data. Setting isAlive switches modes: false builds the capsule and starts a timer
 * coroutine that re-runs every half second, and true, set by a caller or by the timer running out,
 * tears it down and rechecks status. Clicks raise OnPressed with the stored mercenary unless the
 * label animation is running.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class MercIcon : MonoBehaviour
    {
        private enum State : byte
        {
            Normal,
            Unlocked,
            New
        }

        [SerializeField]
        private SpriteHolder unitSpriteHolder;

        [SerializeField]
        private Button button;

        [SerializeField]
        private Image icon;

        [SerializeField]
        private Image shine;

        [SerializeField]
        private Image label;

        [SerializeField]
        private Sprite labelNewSprite;

        [SerializeField]
        private Sprite labelLevelUpSprite;

        public event System.Action<Mercenarie> OnPressed = (m) => { };

        private Tweener shineTweener;
        private Sequence labelSeq;
        /// <summary>
        /// Set for the duration of ProcessAnimate and blocks clicks meanwhile.
        /// </summary>
        private bool isAnimated = false;
        private bool alive = true;
        /// <summary>
        /// Toggled on every timer tick so the countdown separator alternates between a colon and a
        /// space, once per second.
        /// </summary>
        private string separator = ":";
        private Mercenarie merc;

        public Mercenarie.MercType MercenarieType
        {
            get; private set;
        }

        private RectTransform capsuleTransform;
        private Text timerText;
        private Tweener blinker;

        public void Init(Mercenarie merc, bool isUnlocked)
        {
            this.merc = merc;
            MercenarieType = merc.Type;

            // Troopers always get the unlocked sprite, whatever isUnlocked says.
            if (MercenarieType == Mercenarie.MercType.Trooper)
            {
                isUnlocked = true;
            }

            // Unlocked names append spriteIndex to unit_ plus the lower-cased type; locked names
            // append _locked instead of an index.
            var unlockedSpriteName = "unit_" + MercenarieType.ToString().ToLower() + merc.spriteIndex;
            icon.sprite = unitSpriteHolder.GetSprite(isUnlocked ? unlockedSpriteName : "unit_" + MercenarieType.ToString().ToLower() + "_locked");
            icon.SetNativeSize();
        }

        public void InitUnlocked(Mercenarie merc)
        {
            Init(merc, true);

            label.gameObject.SetActive(true);

            label.color = new Color(1, 1, 1, 1);
            label.transform.localPosition = new Vector3(0, 11);
            label.sprite = labelNewSprite;
            label.SetNativeSize();

            shine.gameObject.SetActive(true);
            // Rotation is reset to zero first, so the target below is always 90 degrees; with
            // incremental loops each 3.8 s loop adds another 90, giving an endless slow spin.
            shine.transform.localRotation = Quaternion.Euler(0, 0, 0);

            if (shineTweener != null) shineTweener.Kill();
            shineTweener = shine.transform.DOLocalRotate(new Vector3(0, 0, shine.transform.localRotation.eulerAngles.z + 90), 3.8f).SetEase(Ease.Linear)
                .SetLoops(-1, LoopType.Incremental).SetTarget(gameObject);
        }

        public void InitLevelUp(Mercenarie merc)
        {
            Init(merc, true);

            label.gameObject.SetActive(true);

            label.color = new Color(1, 1, 1, 1);
            label.transform.localPosition = new Vector3(0, 14);
            label.sprite = labelLevelUpSprite;
            label.SetNativeSize();

            shine.gameObject.SetActive(true);
            shine.transform.localRotation = Quaternion.identity;

            if (shineTweener != null) shineTweener.Kill();
            // The level-up shine turns 180 degrees per 3.8 s loop, twice the speed of the unlocked
            // one, and clears shineTweener when killed so later code sees no stale tweener.
            shineTweener = shine.transform.DOLocalRotate(new Vector3(0, 0, 180), 3.8f).SetEase(Ease.Linear)
                .SetLoops(-1, LoopType.Incremental).OnKill(() => { shineTweener = null; })
                .SetTarget(gameObject);
        }

        #region MonoBehaviour Methods

        private void Start()
        {
            button.onClick.AddListener(OnButtonClicked);

            // Built once and paused with auto-kill off, so ProcessAnimate can Restart it each
            // time: the label rises to y 28 over 0.8 s and fades out during the second half.
            labelSeq = DOTween.Sequence().SetAutoKill(false).Pause().SetTarget(gameObject);
            labelSeq.Insert(0, label.transform.DOLocalMoveY(28, 0.8f).SetTarget(gameObject));
            labelSeq.Insert(0.4f, label.DOFade(0, 0.4f).SetTarget(gameObject));
        }

        private void checkStatus()
        {
            if (merc == null) return;

            // Reloads the current mercenary of the same type, so the decision below uses live
            // level and experience rather than the object given to Init.
            merc = Singleton<Mercenaries>.Instance.getCurrentMercenarieByType(merc.Type);

            // Locked mercenaries return without touching labels; a fresh unlock (level 1, no
            // experience) is checked before level-up, and any other unlocked state hides the
            // labels.
            if (!merc.IsUnlocked)
            {
                return;
            }
            else if (merc.Level == 1 && merc.ExpCurrent == 0)
            {
                InitUnlocked(merc);
            }
            else if (merc.ExpCurrent >= merc.ExpToUpgrade)
            {
                InitLevelUp(merc);
            }
            else
            {
                removeLabels();
            }
        }

        private void OnButtonClicked()
        {
            if (isAnimated) return;

            SingletonMonoBehaviour<SoundManager>.Instance.ButtonClick();
            OnPressed.Invoke(merc);
        }

        private IEnumerator ProcessAnimate()
        {
            isAnimated = true;

            SingletonMonoBehaviour<SoundManager>.Instance.ButtonClick();
            SingletonMonoBehaviour<SoundManager>.Instance.Upgrade();

            // The shine fade and label sequence run together; waiting on both means the 1 s fade,
            // the longer of the two, sets the end, after which shine alpha is restored and its
            // spin killed.
            var tween = shine.DOFade(0, 1.0f).SetTarget(gameObject);
            labelSeq.Restart();
            yield return labelSeq.WaitForCompletion();
            yield return tween.WaitForCompletion();
            shine.color = new Color(1, 1, 1, 1);
            if (shineTweener != null) shineTweener.Kill();

            isAnimated = false;
        }

        #endregion

        public void incapsule()
        {
            startBlinking();
        }

        public bool isAlive
        {
            get
            {
                return alive;
            }
            set
            {
                alive = value;
                // Every assignment re-applies the state, even when the value does not change.
                updateLiveStatus();
            }
        }

        private void updateLiveStatus()
        {
            if (alive)
            {
                // The respawn countdown ends with the capsule it writes to.
                StopAllCoroutines();
                stopBlinking();
                removeCapsule();
                removeLabels();
                checkStatus();
                return;
            }
            else
            {
                // removeCapsule always nulls capsuleTransform, so the check below holds and a
                // fresh capsule is built each time the mercenary is marked dead.
                removeCapsule();
                removeLabels();
            }

            if (capsuleTransform == null)
            {
                capsuleTransform = (UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Capsule")) as GameObject).GetComponent<RectTransform>();
                capsuleTransform.name = "capsule";
                // The capsule becomes a child of the icon at unit scale and centred; its first
                // Text child receives the countdown.
                capsuleTransform.transform.SetParent(this.transform);
                capsuleTransform.transform.localScale = Vector3.one;
                capsuleTransform.transform.localPosition = Vector3.zero;

                timerText = capsuleTransform.GetComponentInChildren<Text>();

                startBlinking();
                startTimer();
            }
        }

        public void setCapsuleExtra(bool value)
        {
            // Does nothing while there is no capsule, that is while the mercenary is alive.
            if (capsuleTransform == null)
            {
                return;
            }

            var animator = capsuleTransform.GetComponent<Animator>();
            if (value)
            {
                animator.Play("Extra");
            }
            else
            {
                animator.Play("Normal");
            }
        }

        private void removeCapsule()
        {
            if (capsuleTransform != null)
            {
                Destroy(capsuleTransform.gameObject);
            }
            capsuleTransform = null;
        }

        private void removeLabels()
        {
            // Returns early when label is unassigned or destroyed, as reported by Unity's null
            // check.
            if (label == null) return;
            label.gameObject.SetActive(false);
            shine.gameObject.SetActive(false);
        }

        private void OnEnable()
        {
        }

        private void startTimer()
        {
            // Unity cannot start a coroutine on an inactive GameObject, so an inactive icon gets
            // no countdown.
            if (!gameObject.activeInHierarchy) return;
            StopAllCoroutines();
            StartCoroutine(updateTimerCoroutine());
        }

        float healProgress
        {
            set
            {
                // Adds only the difference in alpha, so the RGB channels stay as they are and
                // alpha ends up equal to value.
                icon.color += new Color(0, 0, 0, value - icon.color.a);
            }
        }

        IEnumerator updateTimerCoroutine()
        {
            int seconds = Singleton<Timers>.Instance.secondsTillRespawn(MercenarieType);

            // A negative count means the respawn is over: setting isAlive to true removes the
            // capsule and restores the icon.
            if (seconds < 0)
            {
                isAlive = true;
                StopAllCoroutines();
                yield break;
            }

            if (separator == ":")
            {
                separator = " ";
            }
            else
            {
                separator = ":";
            }
            timerText.text = MercenarieCard.getTimeStringBySeconds(seconds, separator);

            // Fades the portrait in as respawn nears; with RespawnTime 59 and 30 seconds left,
            // alpha is 1 - 30/60 = 0.5, and it reaches 1 at 0 seconds.
            healProgress = 1 - (seconds / (float)(Singleton<Mercenaries>.Instance.getCurrentMercenarieByType(MercenarieType).RespawnTime + 1));

            yield return new WaitForSeconds(0.5f);
            // Each tick waits half a second, then runs the next tick as a nested coroutine until
            // the count goes negative.
            yield return StartCoroutine(updateTimerCoroutine());
        }
        public void startBlinking()
        {
        }

        public void stopBlinking()
        {
            if (blinker != null)
            {
                blinker.Kill();
            }
            blinker = null;
            // Forces alpha back to 1 with the same add-the-difference step as healProgress.
            icon.color += new Color(0, 0, 0, 1 - icon.color.a);
        }

        private void OnDestroy()
        {
            DOTween.Kill(gameObject);
        }
    }
}
