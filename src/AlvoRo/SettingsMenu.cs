/*
 * Ties the settings screen's controls to the game's audio, notification, language, resolution and
 * account services. Start reads each current value into its control and then attaches handlers, so
 * later user changes are written back through SoundManager, NotificationManager,
 * LocalizationManager, PlayerPrefs and Screen. Volumes are shown on sliders as tenths of the
 * stored 0 to 1 level. Changing resolution fades a full-screen image in, switches resolution
 * behind it and fades it out again, hiding the money bars meanwhile. The Android back action is
 * registered only while the menu is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using SA.CrossPlatform.GameServices;

#pragma warning disable 0649, 0219

namespace AlvoRo
{
    public class SettingsMenu : CommonMenu
    {
        [SerializeField] private GameObject notifications = null;
        [SerializeField] private Button buttonBack = null;
        [SerializeField] private Button altBackButton = null;
        [SerializeField] private Button buttonLang = null;
        [SerializeField] private Button buttonLogout = null;
        [SerializeField] private Button buttonCredits = null;
        [SerializeField] private Button buttonStats = null;
        [SerializeField] private Image langIcon = null;
        [SerializeField] private SpriteHolder langIconSpHolder = null;
        [SerializeField] private ToggleButton notificationsToggle = null;
        [SerializeField] private ToggleButton resolutionsToggle = null;
        [SerializeField] private Slider musicVolumeSlider = null;
        [SerializeField] private Text musicVolumePercentText = null;
        [SerializeField] private Slider soundVolumeSlider = null;
        [SerializeField] private Text soundVolumePercentText = null;
        [SerializeField] private Image topFade = null;

        /// <summary>
        /// Scales a stored volume between 0 and 1 up to a slider position, and back down on change.
        /// </summary>
        private const float MaxVolumeSliderValue = 10f;
        /// <summary>
        /// Turns a slider position into the percent label: position 7 shows "70%".
        /// </summary>
        private const float StepVolumeSliderValue = 10f;
        /// <summary>
        /// Written by OnResolutionsToggled just before the coroutine that applies it, which reads
        /// it after its fade-in.
        /// </summary>
        private Vector2 targetResolution;

        private void Start()
        {
            // The listener is added before the value is set, so a changed value runs
            // OnMusicVolumeChanged and fills the percent label. A stored volume of 0.73 gives
            // position 7, which writes 0.7 back to SoundManager.
            musicVolumeSlider.onValueChanged.AddListener(OnMusicVolumeChanged);
            musicVolumeSlider.value = Mathf.RoundToInt(SingletonMonoBehaviour<SoundManager>.Instance.MusicVolume * MaxVolumeSliderValue);
            
            soundVolumeSlider.onValueChanged.AddListener(OnSoundVolumeChanged);
            soundVolumeSlider.value = Mathf.RoundToInt(SingletonMonoBehaviour<SoundManager>.Instance.SoundVolume * MaxVolumeSliderValue);

            buttonBack.onClick.AddListener(OnBackButtonClicked);
            altBackButton.onClick.AddListener(OnBackButtonClicked);
            buttonLang.onClick.AddListener(OnLangButtonClicked);
            buttonLogout.onClick.AddListener(OnLogoutButtonClicked);
            buttonCredits.onClick.AddListener(OnCreditsButtonClicked);
            buttonStats.onClick.AddListener(OnStatsButtonClicked);

            // Both toggles get their state before the handlers below are attached, so these
            // assignments reach no handler of this class.
            notificationsToggle.IsToggled = NotificationManager.IsEnabled;

            Debug.Log("Loader.defaultResolution " + Loader.defaultResolution);
            Debug.Log("Screen.currentResolution " + Screen.currentResolution);

            // Full resolution counts as on when the screen is at least as wide as the default
            // resolution.
            resolutionsToggle.IsToggled = Loader.defaultResolution.x <= Screen.currentResolution.width; // quick-n-dirty

            notificationsToggle.OnToggled += OnNotificationsToggled;
            resolutionsToggle.OnToggled += OnResolutionsToggled;

            // Builds the icon key from the lower-cased language name, such as "lang_english_icon"
            // for English.
            langIcon.sprite = langIconSpHolder.GetSprite("lang_" + LocalizationManager.Instance.CurrentLang.ToString().ToLower() + "_icon");
        }



        protected override void OnEnable()
        {
            base.OnEnable();

            // Registered here and removed in OnDisable, so the device back action closes this menu
            // only while it is enabled.
            AndroidInputManager.addEvent(OnBackButtonClicked);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            AndroidInputManager.removeEvent(OnBackButtonClicked);


        }

        private void OnBackButtonClicked()
        {
            menuManager.CloseMenu<SettingsMenu>();
        }

        /// <summary>
        /// Steps to the next language in enum order, wrapping from Korean back to English, then
        /// shows the matching icon.
        /// </summary>
        private void OnLangButtonClicked()
        {
            var lang = LocalizationManager.Instance.CurrentLang;
            if (lang == LocalizationManager.Lang.Korean) lang = LocalizationManager.Lang.English;
            else lang = lang + 1;
            LocalizationManager.Instance.ChangeLang(lang);
            langIcon.sprite = langIconSpHolder.GetSprite("lang_" + LocalizationManager.Instance.CurrentLang.ToString().ToLower() + "_icon");
        }

        private void OnLogoutButtonClicked()
        {
            // The popup shows the connection state before the check, so it appears even when
            // nothing is signed out.
            DSPopup.CreateSystem("logout", "Is Connected? "+ Integration.IsConnected.ToString(), true);
            if (!Integration.IsConnected) return;

            // The callback ignores the result and shows the "Disconnected" popup whatever the
            // sign-out outcome.
            UM_GameService.SignInClient.SingOut((SA.Foundation.Templates.SA_Result result) => 
            {
                buttonLogout.interactable = true;
                DSPopup.CreateSystem("Disconnected", "done", true);
            });
        }

        private void OnNotificationsToggled()
        {
            NotificationManager.IsEnabled = notificationsToggle.IsToggled;
        }

        private void OnResolutionsToggled()
        {
            var isOn = resolutionsToggle.IsToggled;
            // Off halves both sides of the default: 1920×1080 becomes 960×540.
            targetResolution = isOn ? Loader.defaultResolution : (Loader.defaultResolution)/2f;
            // Stores 1 for full and 0 for half resolution.
            PlayerPrefs.SetInt("Settings.FullResolution", isOn?1:0);
            StartCoroutine(changeResolutionRoutine());
        }
        /// <summary>
        /// Runs for about 0.4 seconds: a 0.1 s fade-in, the switch, a 0.2 s hold, then a 0.1 s
        /// fade-out. Setting the resolution only once the fade image is opaque hides the switch.
        /// </summary>
        private IEnumerator changeResolutionRoutine()
        {
            SharedPanel.Instance.setVisibleForMoneyBars(false, true, 0f, false);
            topFade.gameObject.SetActive(true);
            float time = 0.1f;
            // Waits one frame after activating the fade image before the tween starts.
            yield return new WaitForEndOfFrame();
            topFade.DOFade(1f, time);
            yield return new WaitForSeconds(time);
            // Always requests full screen at 60 Hz, casting the stored size to whole pixels.
            Screen.SetResolution((int)targetResolution.x, (int)targetResolution.y, true, 60);
            Debug.Log("<color=white>Set new resolution </color>"+ targetResolution);
            yield return new WaitForSeconds(time*2);
            topFade.DOFade(0, time);
            yield return new WaitForSeconds(time);
            topFade.gameObject.SetActive(false);
            SharedPanel.Instance.setVisibleForMoneyBars(true, true, 0f, false);
        }

        private void OnCreditsButtonClicked()
        {
            menuManager.OpenMenu<CreditsMenu>();
        }

        private void OnStatsButtonClicked()
        {
            menuManager.OpenMenu<TotalProgressMenu>();
        }

        /// <summary>
        /// The slider position maps to both the label and the level: 5 shows "50%" and sets a music
        /// volume of 0.5.
        /// </summary>
        private void OnMusicVolumeChanged(float volume)
        {
            musicVolumePercentText.text = Mathf.RoundToInt(volume * StepVolumeSliderValue) + "%";
            SingletonMonoBehaviour<SoundManager>.Instance.MusicVolume = volume / MaxVolumeSliderValue;
        }

        private void OnSoundVolumeChanged(float volume)
        {
            soundVolumePercentText.text = Mathf.RoundToInt(volume * StepVolumeSliderValue) + "%";
            SingletonMonoBehaviour<SoundManager>.Instance.SoundVolume = volume / MaxVolumeSliderValue;
        }
    }
}
