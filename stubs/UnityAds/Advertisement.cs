// Stands in for Unity Ads (UnityEngine.Advertisements). Instead of showing ads: supported everywhere, initialized
// once Initialize is called, and every Show reports ShowResult.Finished to resultCallback after one second of
// unscaled game time (the game sets Time.timeScale to 0 while an ad shows).
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        private const float AdSeconds = 1f;

        public static bool isSupported { get { return true; } }
        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId, bool testMode)
        {
            isInitialized = true;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            var result = isInitialized ? ShowResult.Finished : ShowResult.Failed;
            Debug.Log("Unity Ads: showing " + placementId);
            float due = Time.unscaledTime + (isInitialized ? AdSeconds : 0f);
            Action tick = null;
            tick = () =>
            {
                if (Time.unscaledTime < due) return;
                EngineHost.FrameTick -= tick;
                Debug.Log("Unity Ads: " + placementId + " " + result);
                if (showOptions != null && showOptions.resultCallback != null) showOptions.resultCallback(result);
            };
            EngineHost.FrameTick += tick;
        }
    }
}
