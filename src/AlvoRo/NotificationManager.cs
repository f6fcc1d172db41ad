using System;

using UnityEngine;
using SA.CrossPlatform.Notifications;


namespace AlvoRo
{
    public class NotificationManager {
        static readonly string title = Singleton<LocalizationManager>.Instance.Get("notification.title");
        const string isOnPrefsKey = "NotificationManager.isEnabled";
        public static Texture2D notificationLargeIcon;
        static bool isAllowed = true;
        static int currentRequestId = 0;

        public static bool IsEnabled {
            get { return PlayerPrefsExtra.GetBool(isOnPrefsKey, true); }
            set { PlayerPrefsExtra.SetBool(isOnPrefsKey, value);
                if(!value) {
                    CancelAllNotifications();
                } else {
                    RequestAuth();
                }
            }
        }
        public static bool IsAllowed {
            get { return isAllowed; }
            set { isAllowed = value; }
        }

        static NotificationManager() {
            UnityEngine.Debug.Log("UM_NotificationCenter.Client.RemoveAllDeliveredNotifications");
            UM_NotificationCenter.Client.RemoveAllDeliveredNotifications();
        }

        public static void RequestAuth() {
        }

        public static void SendNotification(string messageKey, TimeSpan delay) {
            if (!IsEnabled || !isAllowed) {
                return;
            }

            var message = Singleton<LocalizationManager>.Instance.Get(messageKey);

            var seconds = (int) delay.TotalSeconds;
            UM_iNotificationsClient Client = UM_NotificationCenter.Client;
            Client.OnNotificationClick.AddListener((UM_NotificationRequest request) => {
            });

            var trigger = new UM_TimeIntervalNotificationTrigger(seconds);
            var notification = new UM_Notification();
            notification.SetTitle(title);
            notification.SetBody(message);
            notification.SetSmallIconName("notify_icon_small.png");
            notification.SetSoundName("notification_wav.wav");
            if (notificationLargeIcon == null){
                notificationLargeIcon = SA.Foundation.Utility.SA_IconManager.GetIconAtPath("Sprites/notification_large_icon");
            }
            notification.SetLargeIcon(notificationLargeIcon);
            
            UM_NotificationRequest notificationRequest = new UM_NotificationRequest(getNextRequestId, notification, trigger);
            
            Client.AddNotificationRequest(notificationRequest, (result) => {
                if (!result.IsSucceeded) {
                    var error = result.Error;
                    UnityEngine.Debug.Log(error.FullMessage);
                }
            });

        }

        static int getNextRequestId {
            get { return currentRequestId++; }
        }
        
        public static void CancelAllNotifications() {
            Debug.Log("CancelAllNotifications");
            for (int i = 0; i < currentRequestId; i++) {
                SA.Android.App.AN_NotificationManager.Unschedule(i);
            }
            UM_NotificationCenter.Client.RemoveAllDeliveredNotifications();
            UM_NotificationCenter.Client.RemoveAllPendingNotifications();
            currentRequestId = 0;

            #if UNITY_IOS
            SA.CrossPlatform.App.UM_Application.ClearAppBadge();
            #endif

        }
    }
}
