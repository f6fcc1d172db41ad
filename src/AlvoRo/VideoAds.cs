/*
 * Counts rewarded video watches of one ad type within a 24-hour window, keeping the count and the
 * last-watch time in PlayerPrefs under keys passed in by the caller. The constructor loads both
 * values, stamps the current time if no timestamp is stored yet, and resets the count once 24
 * hours have passed since the last watch. Purchase records a watch only while an internet
 * connection is reported.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;

namespace AlvoRo
{
    public class VideoAds
    {
        public VideoAdType VideoType;
        private string lastVideoPurchasedKey;
        private string videoPurchasedKey;

        private DateTime lastFreeVideoPurchased;
        private int videoPurchased;
        private int maxVideoPer24hours;

        public VideoAds(VideoAdType videoType, string lastVidKey, string vidKey, int maxVideo)
        {
            VideoType = videoType;
            lastVideoPurchasedKey = lastVidKey;
            videoPurchasedKey = vidKey;
            maxVideoPer24hours = maxVideo;

            if (PlayerPrefs.HasKey(lastVideoPurchasedKey))
            {
                // The time is stored as the string form of DateTime.ToBinary; a stored value that
                // is not numeric makes Convert.ToInt64 throw.
                lastFreeVideoPurchased = DateTime.FromBinary(Convert.ToInt64(PlayerPrefs.GetString(lastVideoPurchasedKey)));
            }
            else
            {
                lastFreeVideoPurchased = DateTime.Now;
                PlayerPrefs.SetString(lastVideoPurchasedKey, lastFreeVideoPurchased.ToBinary().ToString());
            }

            if (PlayerPrefs.HasKey(videoPurchasedKey))
            {
                videoPurchased = PlayerPrefs.GetInt(videoPurchasedKey);
            }

            // For example, a last watch 25 hours ago sets the count back to 0 and restarts the
            // window at the current time.
            if ((DateTime.Now - lastFreeVideoPurchased).TotalHours >= 24)
            {
                videoPurchased = 0;
                lastFreeVideoPurchased = DateTime.Now;
                PlayerPrefs.SetString(lastVideoPurchasedKey, lastFreeVideoPurchased.ToBinary().ToString());
                PlayerPrefs.SetInt(videoPurchasedKey, videoPurchased);
            }
        }

        public bool FreeVideoAvailable()
        {
            return InternetChecker.InternetIsON;
        }


        public void Purchase()
        {
            if (!FreeVideoAvailable())
                return;

            // Each watch moves the window start, so the reset happens 24 hours after the latest
            // watch rather than the first one.
            lastFreeVideoPurchased = DateTime.Now;
            PlayerPrefs.SetString(lastVideoPurchasedKey, lastFreeVideoPurchased.ToBinary().ToString());
            videoPurchased++;
            PlayerPrefs.SetInt(videoPurchasedKey, videoPurchased);
        }

    }
}
