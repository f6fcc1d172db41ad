/*
 * Decides whether to show interstitial and rewarded video ads, and sends rewarded videos to Unity
 * Ads or Chartboost based on a shared counter. Start registers the Chartboost callbacks and wires
 * the Unity Ads controller's callbacks. Results from both networks go to OnRewardedVideoEnded and
 * then restore the music volume that was saved before showing. Each show path mutes music, waits
 * 0.3 s, requests the ad and advances the counter. Whether ads may appear depends on launch count,
 * the ads lock and the purchase count.
 */
using System.Collections;
using UnityEngine;
using ChartboostSDK;
using DG.Tweening;
using AlvoRo.Analytics;

namespace AlvoRo
{
    public class AdsManager : SingletonMonoBehaviour<AdsManager>
    {
        [SerializeField]
        private GameObject cb;

        [SerializeField]
        private UnityAdsController unityAds;

        public event System.Action OnRewardedVideoStart = delegate { };
        public event System.Action<bool> OnRewardedVideoEnded = delegate { };

        private ChartboostSDK.CBLocation rewardedLocation
        {
            get
            {
                return CBLocation.locationFromName("RewardedVideo");
            }
        }

        /// <summary>
        /// Rotation counter read by isUnityAds and advanced by both interstitial and rewarded
        /// shows.
        /// </summary>
        private int adsShowed = 3;
        private const int LaunchCountWithoutAds = 1;
        private const int ShowRateGameMenuRaidNum = 4;
        /// <summary>
        /// Session-only raid count, since it lives in a field and is not saved to the profile.
        /// </summary>
        private int currentRaidCount = 0;

        private static AdsManager _instance;

        /// <summary>
        /// When the cached field is null, finds the scene object named "AdsManager"; if none
        /// exists, GetComponent on the null result throws.
        /// </summary>
        public static AdsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = GameObject.Find("AdsManager").GetComponent<AdsManager>();
                }
                return _instance;
            }
        }

        void Start()
        {
            DontDestroyOnLoad(gameObject);
            cb.gameObject.SetActive(true);

            Chartboost.CreateWithAppId("YOUR_CHARTBOOST_APP_ID", "YOUR_CHARTBOOST_APP_SIGNATURE");

            Chartboost.didCompleteRewardedVideo += didCompleteRewardedVideo;
            Chartboost.didDismissRewardedVideo += dismiss;
            Chartboost.didCloseRewardedVideo += dismiss;
            Chartboost.didFailToLoadRewardedVideo += didFailToLoadRewardedVideo;

            Chartboost.setPIDataUseConsent(CBPIDataUseConsent.YesBehavioral);


            // Checks and caches the rewarded video at the named location only after a five-second
            // delay.
            DOVirtual.DelayedCall(5f, () =>
            {
                if (Chartboost.hasRewardedVideo(rewardedLocation))
                {
                    Chartboost.cacheRewardedVideo(rewardedLocation);
                }
            });

            unityAds = SingletonMonoBehaviour<UnityAdsController>.Instance;
            // Plain assignment replaces any earlier handler instead of adding to it; Clear
            // reassigns this same handler.
            unityAds.OnRewardedVideoEnded = UnityAds_OnRewardedVideoShowed;
            unityAds.OnAnyAdClosed = delegate
            {
                SingletonMonoBehaviour<SoundManager>.Instance.RestoreMusicSoundVolume();
            };

            unityAds.Init();

            // A recorded purchase sets the persistent ads lock, which CanShowAds also honours.
            if (AnalyticsWrapper.count_purchases > 0)
                PlayerProfile.AdsLocked = true;
        }

        public void Clear()
        {
            unityAds.OnRewardedVideoEnded = UnityAds_OnRewardedVideoShowed;
        }

        public bool CanShowAds()
        {
            // Example: with LaunchCount 1, the check 1 > 1 is false, so no ads show on the first
            // launch.
            return PlayerProfile.LaunchCount > LaunchCountWithoutAds && !PlayerProfile.AdsLocked && AnalyticsWrapper.count_purchases == 0;
        }

        public bool NeedShowRateMenu()
        {
            // True only when the raid count is exactly 4, so it stops matching once more raids are
            // counted; it also requires that ads are blocked.
            return !PlayerProfile.GameWasRated && currentRaidCount == ShowRateGameMenuRaidNum && !CanShowAds();
        }

        public void IncreaseRaidCount()
        {
            currentRaidCount++;
        }

        public void ShowAds(int index)
        {
            var text = (isUnityAds ? "Chatrboost" : "UnityAds") +
                       "\nAdsLocked? " + PlayerProfile.AdsLocked +
                       "\nInternet is On? " + InternetChecker.InternetIsON +
                       "\nLaunchCount >? LaunchCountWithoutAds  "+ PlayerProfile.LaunchCount +">?"+ LaunchCountWithoutAds +
                       "\nCanShowAds? " + CanShowAds();

            Debug.Log("<color=yellow>TRY SHOW AD</color> " + text);

            DSPopup.CreateSystem("Trying to show ad " + (isUnityAds ? "Chatrboost" : "UnityAds"), text, false);        

            // The log and popup above are produced even when ads are blocked.
            if (!CanShowAds()) return;

            if (InternetChecker.InternetIsON)
                StartCoroutine("showAd");

            // Cleared whenever the ads checks pass, even if there is no connection and no ad
            // starts.
            PlayerProfile.readyToShowRateWindow = false;
        }

        /// <summary>
        /// Example: adsShowed starts at 3, and 3 % 4 = 3 gives Unity Ads; at 4 it is Chartboost,
        /// then Unity Ads for 5, 6 and 7, and Chartboost again at 8.
        /// </summary>
        private bool isUnityAds
        {
            get { return adsShowed % ShowRateGameMenuRaidNum!= 0; }
        }

        private IEnumerator showAd()
        {
            SingletonMonoBehaviour<SoundManager>.Instance.SaveMusicSoundVolume();
            SingletonMonoBehaviour<SoundManager>.Instance.SetMusicSoundVolumeTo0(false);

            yield return new WaitForSeconds(0.3f);

            // Interstitials always go through Unity Ads, yet they still shift the rewarded-video
            // rotation.
            unityAds.ShowInterstitial();
            adsShowed++;
        }

        public void ShowVideoAds(UnityAdsController.Placements placement)
        {
            if (InternetChecker.InternetIsON)
                StartCoroutine(showVideoAd(placement));

            PlayerProfile.readyToShowRateWindow = false;
        }

        private IEnumerator showVideoAd(UnityAdsController.Placements placement)
        {
            // Listeners are notified before the delay and before either network is asked to play.
            OnRewardedVideoStart();
            SingletonMonoBehaviour<SoundManager>.Instance.SaveMusicSoundVolume();
            SingletonMonoBehaviour<SoundManager>.Instance.SetMusicSoundVolumeTo0(false);

            yield return new WaitForSeconds(0.3f);

            if (isUnityAds)
            {
                unityAds.ShowPlacement(placement);
            }
            else
            {
                Chartboost.showRewardedVideo(rewardedLocation);
            }
            // Advanced when the show is requested, not when the video finishes.
            adsShowed++;
        }

        void OnDestroy()
        {            
            // Only the rewarded callback is detached; OnAnyAdClosed keeps its handler.
            unityAds.OnRewardedVideoEnded = null;
        }

        void adEnded()
        {
            SingletonMonoBehaviour<SoundManager>.Instance.RestoreMusicSoundVolume();
        }

        private void UnityAds_OnRewardedVideoShowed(bool isSuccess)
        {
            OnRewardedVideoEnded(isSuccess);
            adEnded();
        }

        void didCompleteRewardedVideo(CBLocation location, int reward)
        {
            Debug.Log("did complete Chartboost reward " + reward);

            OnRewardedVideoEnded(true);

            adEnded();            

        }

        void dismiss(CBLocation location)
        {
            Debug.Log("Chartboost dismiss");
            OnRewardedVideoEnded(false);
            adEnded();
        }

        void didFailToLoadRewardedVideo(CBLocation location, CBImpressionError error)
        {
            Debug.Log("Chartboost : didFailToLoadRewardedVideo: " + error);
            // A load failure is reported to listeners as an unsuccessful video and restores the
            // volume, then caching is retried if a video is available.
            dismiss(location);

            if (Chartboost.hasRewardedVideo(location))
            {
                Chartboost.cacheRewardedVideo(location);
            }
            else
            {
                Debug.Log("Chartboost !NO! hasRewardedVideo in " + location.ToString());
            }
        }
    }
}
