/*
 * Credits screen: wires the back, music and programmer buttons, hides the support text in premium
 * builds and shows the localized version string on each enable. Each tap on the programmer button
 * spawns a floating smiley, and the tenth tap opens a confirmation that can delete the cloud save.
 * The tap counter resets whenever that popup reports any answer. Other handlers open an external
 * store search or a support email draft.
 */
using System.Collections;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace AlvoRo
{
    public class CreditsMenu : CommonMenu
    {
        #region serialized fields

        [SerializeField] private Text Support;
        [SerializeField] private Button buttonBack;
        [SerializeField] private Button altBackButton;
        [SerializeField] private Button buttonMusic;
        [SerializeField] private Button buttonProgrammer;
        [SerializeField] private Text version;

        #endregion

        #region native methods

        private void Start()
        {
            buttonBack.onClick.AddListener(OnBackButtonClicked);
            altBackButton.onClick.AddListener(OnBackButtonClicked);
            buttonMusic.onClick.AddListener(OnMusicButtonClicked);
            // Bound to pointer-down through ButtonFeedback rather than onClick, so it fires on
            // press.
            buttonProgrammer.GetComponent<ButtonFeedback>().pointerDownAction = OnProgrammerButtonClicked;
            if (BuildConfiguration.Premium)
            {                
                Support.gameObject.SetActive(false);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            version.text = string.Format(Singleton<LocalizationManager>.Instance.Get("ui.credits.version"), BuildConfiguration.CurrentVersionFull);
            
            AndroidInputManager.addEvent(OnBackButtonClicked);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            AndroidInputManager.removeEvent(OnBackButtonClicked);
        }

        private void OnBackButtonClicked()
        {
            menuManager.CloseMenu<CreditsMenu>();
        }

        private void OnMusicButtonClicked()
        {

            // On Android or Tizen premium builds the link is not opened; in every other case the
            // soundtrack page opens.
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.TizenPlayer)
            {
                if (BuildConfiguration.Premium)
                    return;
            }
            Application.OpenURL("https://calderel.bandcamp.com/album/alvoro-soundtrack");
        }

        int timesClicked;

        void OnProgrammerButtonClicked()
        {
            // Random.Range with ints excludes the maximum, so the smiley appears at x 50–64 and y
            // 64–70 relative to the music button. It is destroyed after 1.5 to 2.5 s.
            var round = RoundWithCount.CreateRound(buttonMusic.transform,
                    new Vector2(50 + UnityEngine.Random.Range(0, 15), 65 + UnityEngine.Random.Range(-1, 6)),
                    1,
                    false);
            
            round.instantStart = true;
            var smileys = new[] { ";)", ":)", "^_^", "=)", "*.*", "=]", "!!" };
            round.SetText(smileys[UnityEngine.Random.Range(0, smileys.Length)]);
            round.autoDestroyTimer =2 + UnityEngine.Random.Range(-.5f, .5f);

            timesClicked++;

            // Fires only on exactly the tenth tap; the prompt's AnyCallback sets the count back to
            // 0, so another ten taps are needed.
            if (timesClicked == 10)
                StartCoroutine(CloudResetPrompt());
        }

        IEnumerator CloudResetPrompt()
        {
            // Waits 0.05 s before creating the popup.
            yield return new WaitForSeconds(.05f);
            var popup = DSPopup.Create(
            Singleton<LocalizationManager>.Instance.Get("ATTENTION"),
            Singleton<LocalizationManager>.Instance.Get("This will clear Cloud Data for <color=#fed004ff>" + PlayerProfile.accountName + "</color>!\nDo you agree?\nYou still will be able to save your current progress into the cloud during this session."),
            Singleton<LocalizationManager>.Instance.Get("CLEAR"),
            Singleton<LocalizationManager>.Instance.Get("CANCEL"),
            false,
            SharedPanel.Canvas.transform);
            
            // Confirming deletes the cloud snapshot and shows a system notice.
            popup.YesCallback = () =>
            {
                Singleton<CloudSaver>.Instance.DeleteSnapshot();
                DSPopup.CreateSystem("DATA CLEARED", "Cloud data cleared");
            };

            popup.AnyCallback = () => timesClicked = 0;
        }
        #endregion

        /// <summary>
        /// Opens a market: scheme store search link; the empty check guards the call.
        /// </summary>
        public void TalrinixClicked()
        {
            var url = "";

            url = @"http://www.talrinix.com/games/"; // total fallback
            url = @"market://search?q=talrinix ltd";

            if (!string.IsNullOrEmpty(url))
            {
                Application.OpenURL(url);
            }
        }

        /// <summary>
        /// Builds a mailto link. The subject carries the full version and the body holds the OS,
        /// device name, model and processor, both escaped.
        /// </summary>
        public void SupportClicked()
        {
            var address = "support@talrinix.com";
            var subject = MyEscapeURL(@"AlvoRo Support " + BuildConfiguration.CurrentVersionFull);
            var sys = SystemInfo.operatingSystem + " " + SystemInfo.deviceName + " " + SystemInfo.deviceModel + " " + SystemInfo.processorType;
            var body = MyEscapeURL("...\n\n" + sys);
            Application.OpenURL("mailto:" + address + "?subject=" + subject + "&body=" + body);
        }

        private string MyEscapeURL(string url)
        {
            return WWW.EscapeURL(url).Replace("+", "%20");
        }
    }
}
