// Stands in for the Chartboost SDK (ChartboostSDK). Instead of showing ads: a rewarded video is ready once
// CreateWithAppId has been called, and showRewardedVideo raises didCompleteRewardedVideo and then
// didCloseRewardedVideo after one second of unscaled game time (before that, it raises didFailToLoadRewardedVideo).
using System;
using UnityEngine;

namespace ChartboostSDK
{
    public enum CBImpressionError
    {
        NoAdFound
    }

    public enum CBPIDataUseConsent
    {
        YesBehavioral
    }

    public class CBLocation
    {
        private readonly string name;

        private CBLocation(string name) { this.name = name; }

        public static CBLocation locationFromName(string name) { return new CBLocation(name); }

        public override string ToString() { return name; }
    }

    public class Chartboost
    {
        private const float VideoSeconds = 1f;
        private const int Reward = 1;
        private static bool created;

        public static event Action<CBLocation, int> didCompleteRewardedVideo;
        public static event Action<CBLocation> didDismissRewardedVideo;
        public static event Action<CBLocation> didCloseRewardedVideo;
        public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;

        private Chartboost() { }

        // A new start of the game begins uncreated, with no listeners.
        static Chartboost()
        {
            EngineHost.Restarted += () =>
            {
                created = false;
                didCompleteRewardedVideo = null;
                didDismissRewardedVideo = null;
                didCloseRewardedVideo = null;
                didFailToLoadRewardedVideo = null;
            };
        }

        public static Chartboost CreateWithAppId(string appId, string appSignature)
        {
            created = true;
            return new Chartboost();
        }

        /// <summary>
        /// The consent is ignored here; the SDK stores it.
        /// </summary>
        public static void setPIDataUseConsent(CBPIDataUseConsent consent) { }

        /// <summary>
        /// Gives true at any location once CreateWithAppId has run; the Chartboost SDK gives true
        /// only when an ad is cached for that location.
        /// </summary>
        public static bool hasRewardedVideo(CBLocation location) { return created; }

        /// <summary>
        /// An empty body here; the SDK starts downloading an ad for the location.
        /// </summary>
        public static void cacheRewardedVideo(CBLocation location) { }

        public static void showRewardedVideo(CBLocation location)
        {
            bool ready = created;
            Debug.Log("Chartboost: showing rewarded video at " + location);
            float due = Time.unscaledTime + (ready ? VideoSeconds : 0f);
            Action tick = null;
            tick = () =>
            {
                if (Time.unscaledTime < due) return;
                EngineHost.FrameTick -= tick;
                if (!ready)
                {
                    if (didFailToLoadRewardedVideo != null) didFailToLoadRewardedVideo(location, CBImpressionError.NoAdFound);
                    return;
                }
                if (didCompleteRewardedVideo != null) didCompleteRewardedVideo(location, Reward);
                if (didCloseRewardedVideo != null) didCloseRewardedVideo(location);
            };
            EngineHost.FrameTick += tick;
        }
    }
}
