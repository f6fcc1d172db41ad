/*
 * Shows a game-over continue offer with a ten-second countdown; if it runs out or the player
 * declines, the menu closes and raises OnRestoredLife with false. Paying one DNA raises it with
 * true and closes the menu. Without enough DNA the heal button shakes, the countdown stops and a
 * shop opens, and closing the shop starts a fresh countdown. Tweens are targeted at the menu's
 * GameObject so OnDestroy can stop them all at once.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class SecondLifeMenu : CommonMenu
    {
        #region Actions

        /// <summary>
        /// The empty delegate default lets the event be raised with no subscribers.
        /// </summary>
        public event Action<bool> OnRestoredLife = delegate { };

        #endregion
        #region Inspector

        [SerializeField]
        private Button noButton;
        [SerializeField]
        private Button videoAdsButton;
        [SerializeField]
        private GameObject content;
        [SerializeField]
        private Image shine;
        [SerializeField]
        private Image title;
        [SerializeField]
        private Image digitImg;
        [SerializeField]
        private List<Sprite> sortedDigitSprites;
        [SerializeField]
        private SpriteHolder titleSpHolder;
        [SerializeField]
        private RectTransform healBlock;

        #endregion
        #region Fields

        private UpgradeButton healButton;
        private AdsManager adsManager;
        private Tweener shineTweener;
        /// <summary>
        /// Scale the title grows to; a native width of 200 gives 150 / 200 = 0.75 so it fits within
        /// 150 units.
        /// </summary>
        private float targetScale = 1;
        private bool startAds = false;

        #endregion

        #region Methods

        private void Start()
        {
            title.sprite = titleSpHolder.GetSprite("label_continue_" + LocalizationManager.Instance.CurrentLang.ToString().ToLower());
            title.SetNativeSize();
            if (title.rectTransform.sizeDelta.x > 150)
            {
                targetScale = 150 / title.rectTransform.sizeDelta.x;
            }
            else
            {
                targetScale = 1;
            }
            adsManager = blackboard.GetObject<AdsManager>();
            noButton.onClick.AddListener(OnNoButtonClicked);

            healButton = healBlock.GetComponentInChildren<UpgradeButton>();
            healButton.enableIcon(true);
            healButton.setText("1");

            SoundManager.Instance.GameOver();
            StartCoroutine(ProcessTimer());
        }

        private void OnDestroy()
        {
            // Stops every tween given SetTarget(gameObject), including the looping shine rotation,
            // then drops all subscribers.
            DOTween.Kill(gameObject);
            OnRestoredLife = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            AndroidInputManager.addEvent(OnNoButtonClicked);
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            AndroidInputManager.removeEvent(OnNoButtonClicked);
        }

        /// <summary>
        /// Counts down from 10, showing sprites 9 down to 0 one per second, then declines
        /// automatically unless startAds is set; sortedDigitSprites needs at least ten entries.
        /// </summary>
        private IEnumerator ProcessTimer()
        {
            title.transform.localScale = new Vector3(0, 0, 1);
            shine.color = new Color(1, 1, 1, 0);
            shine.DOFade(1, 0.9f).SetTarget(gameObject);
            shine.transform.localRotation = Quaternion.identity;
            // Kills the previous rotation first, since the countdown restarts after the shop
            // closes and two loops would otherwise run together.
            if (shineTweener != null)
                shineTweener.Kill();
            shineTweener = shine.transform.DOLocalRotate(new Vector3(0, 0, 180), 3.8f, RotateMode.Fast).SetTarget(gameObject).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental).OnKill(() => { shineTweener = null; });
            title.transform.DOScale(new Vector3(targetScale, targetScale, targetScale), 0.25f).SetTarget(gameObject);
            var count = 10;
            while (count > 0)
            {
                if (startAds)
                    break;

                digitImg.sprite = sortedDigitSprites[--count];
                digitImg.SetNativeSize();
                yield return new WaitForSeconds(1.0f); 
            }

            if (!startAds)
                OnNoButtonClicked();
        }

        private void OnNoButtonClicked()
        {
            menuManager.CloseMenu<SecondLifeMenu>();
            OnRestoredLife(false);
        }

        public void OnHealButtonClicked()
        {
            // Exactly one DNA is charged for the continue.
            if(Singleton<DNAs>.Instance.Value >= 1)
            {
                Singleton<DNAs>.Instance.SpendDna(1, "SecondLife");
                OnRestoredLife(true);
                menuManager.CloseMenu<SecondLifeMenu>();
                return;
            }

            // The button stays disabled until the shake ends, so repeated taps cannot stack
            // shakes.
            healButton.enable(false);

            SharedPanel.Instance.ShakeDnaBar();

            healButton.GetComponent<RectTransform>().DOShakePosition(0.5f, new Vector3(10, 0, 0), 15, 0, false, true).OnComplete(()=> {
                healButton.enable(true);
            });

            // Stops the countdown so it cannot decline while the shop is open; the restart begins
            // again from 10.
            StopAllCoroutines();
            ShopMenu.CreateFrom("SecondLifeMenu").OnClose = () => {
                StartCoroutine(ProcessTimer());
            };
        }

        #endregion
    }
}
