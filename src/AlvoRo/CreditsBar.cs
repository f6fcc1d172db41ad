/*
 * Shows the credits balance with space-grouped digits, sizes itself and its neighbours to the
 * text, and opens the shop when clicked. Start subscribes to Credits.OnChanged and shows the
 * current value. Each change plays a gain sound, animates the number through SetText and calls
 * updateRectSize, which copies the width to the DNA bar and click zone and moves the cloud save
 * status. Clicked creates the shop from the first open menu or else the first active screen, and
 * restores the arsenal button's visibility when the shop closes.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

namespace AlvoRo
{
    public class CreditsBar : MonoBehaviour
    {
        [SerializeField] Text counter = null;
        [SerializeField] RectTransform clickZone = null;
        [SerializeField] RectTransform cloudSaveStatusTransform = null;
        
        RectTransform iconRect = null;
        RectTransform selfRect = null;
        private RectTransform dnaBar = null;
        int displayValue = 0;
        Tweener tween = null;

        void Start()
        {
            selfRect = GetComponent<RectTransform>();
            iconRect = transform.Find("Icon").GetComponent<RectTransform>();

            Singleton<Credits>.Instance.OnChanged += OnCreditsChanged;
            SetText(Singleton<Credits>.Instance.Value);

            dnaBar = SharedPanel.Instance.GetDnaBar().GetComponent<RectTransform>();

            updateRectSize();
        }

        public RectTransform getIconRect()
        {
            return iconRect;
        }

        public void Clicked()
        {
            // Clicks are ignored while the enclosing CanvasGroup is faded below full opacity.
            if (GetComponentInParent<CanvasGroup>().alpha < 1)
                return;

            SingletonMonoBehaviour<SoundManager>.Instance.SwapWeapon();
            var menuMangager = FindObjectOfType<MenuManager>();
            var currentOpenMenu = menuMangager.GetOpenedMenus();
            // Captured before the shop opens so the close handler can restore it.
            bool ArsenalButtonVisible = SharedPanel.Instance.getVisibleForArsenalButton();

            if (currentOpenMenu.Count >= 1)
            {
                // The shop is created from the type name of the first open menu.
                var shop = ShopMenu.CreateFrom(currentOpenMenu.FirstOrDefault().GetType().ToString(), menuMangager);
                shop.OnClose = () => { SharedPanel.Instance.setVisibleForArsenalButton(ArsenalButtonVisible); };
            }
            else
            {
                var currentOpenScreen = FindObjectOfType<ScreenManager>().activeScreens;
                if (currentOpenScreen.Values.Count >= 1)
                {
                    var shop = ShopMenu.CreateFrom(currentOpenScreen.Values.FirstOrDefault().GetType().ToString(), menuMangager);
                    shop.OnClose = () => { SharedPanel.Instance.setVisibleForArsenalButton(ArsenalButtonVisible); };
                }
            }
        }

        void OnDestroy()
        {
            if (tween != null)
                tween.Kill();

            Singleton<Credits>.Instance.OnChanged -= OnCreditsChanged;
        }

        void OnCreditsChanged(int newValue, int delta)
        {
            // The sound plays only for gains while the bar is visible in the hierarchy.
            if (delta > 0 && gameObject.activeInHierarchy)
                SingletonMonoBehaviour<SoundManager>.Instance.MoneyGain();

            if (tween != null)
                tween.Kill();

            // As for ammo: a change of 0 or 1 is set at once, larger ones count over 0.5s, and
            // OnComplete resizes again once the final value is shown.
            if (Mathf.Abs(newValue - displayValue) <= 1)
                SetText(newValue);
            else
                tween = DOTween.To(() => displayValue, (v) => SetText(v), newValue, 0.5f).SetTarget(gameObject).SetEase(Ease.OutCubic).OnKill(() => tween = null).OnComplete(updateRectSize);

            // Resizes to the text as it is now, which is the final value only in the direct case.
            updateRectSize();
        }

        void updateRectSize()
        {
            // Width is the text's preferred width plus 28, at least 50; e.g. a preferred width of
            // 60 gives 88, a click zone of 98 and the cloud status at x = -108.
            float width = Mathf.Max(50, counter.preferredWidth + 28);

            selfRect.sizeDelta = new Vector2(width, selfRect.sizeDelta.y);
            dnaBar.sizeDelta = selfRect.sizeDelta;
            clickZone.sizeDelta = new Vector2(width + 10, clickZone.sizeDelta.y);
            cloudSaveStatusTransform.anchoredPosition = new Vector2(-clickZone.sizeDelta.x - 10, 0);
        }

        void SetText(int newValue)
        {
            displayValue = newValue;
            counter.text = FormatMoney(newValue);
        }

        string FormatMoney(int val)
        {
            var digits = val.ToString(CultureInfo.InvariantCulture);

            // One extra slot per full group of three after the first digit: 7 digits need 7 + 2 =
            // 9 characters.
            var output = new char[digits.Length + (digits.Length - 1) / 3];
            int j = 0;
            for (int i = 0; i < digits.Length; i++)
                if ((digits.Length - i) % 3 == 0 && i != 0)
                {
                    output[j++] = ' ';
                    output[j++] = digits[i];
                }
                else
                {
                    output[j++] = digits[i];
                }

            return new string(output);
        }
    }
}
