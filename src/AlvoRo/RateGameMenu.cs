using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace AlvoRo
{
    public class RateGameMenu : CommonMenu
    {
        [SerializeField]
        private Image shine;
        [SerializeField]
        private Button notNowButton;
        [SerializeField]
        private Button rateNowButton;
        [SerializeField]
        private Button rateGreenButton;

        public static bool rateViewedThisSession = false;

        private void Start()
        {
            rateGreenButton.onClick.AddListener(OnRateNowPressed);
            notNowButton.onClick.AddListener(OnNotNowButtonPressed);

            shine.color = new Color(1, 1, 1, 0);
            shine.DOFade(1, 0.9f);
            shine.transform.localRotation = Quaternion.identity;
            rateViewedThisSession = true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            AndroidInputManager.addEvent(OnNotNowButtonPressed);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            AndroidInputManager.removeEvent(OnNotNowButtonPressed);
        }

        private void OnRateNowPressed()
        {
            PlayerProfile.GameWasRated = true;
            var url = "";
            #if UNITY_ANDROID
            url = "https://play.google.com/store/apps/details?id=com.example.game.free.alvoro"; 
            #elif UNITY_IPHONE
            url = "itms-apps://itunes.apple.com/app/idYOUR_APP_ID";
            #endif
            if (!string.IsNullOrEmpty(url))
                Application.OpenURL(url);
            OnNotNowButtonPressed();
        }

        private void OnNotNowButtonPressed()
        {
            menuManager.CloseMenu<RateGameMenu>();
        }
    }
}
