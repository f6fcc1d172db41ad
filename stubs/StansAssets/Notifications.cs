// Stands in for Stan's Assets' local notifications (SA.CrossPlatform.Notifications, SA.Android.App
// AN_NotificationManager, SA.CrossPlatform.App UM_Application). Instead of scheduling on the device: each request
// is recorded in UM_NotificationCenter.Scheduled (a test can read it) and printed as
// notification <id> "<title>" in <seconds>s; the Remove*/Unschedule calls drop recorded ones.
using System;
using System.Collections.Generic;
using SA.Foundation.Events;
using SA.Foundation.Templates;
using UnityEngine;

namespace SA.CrossPlatform.Notifications
{
    public interface UM_iNotificationTrigger
    {
    }

    public class UM_TimeIntervalNotificationTrigger : UM_iNotificationTrigger
    {
        public UM_TimeIntervalNotificationTrigger(long seconds)
        {
            Seconds = seconds;
        }

        public long Seconds { get; }
    }

    public class UM_Notification
    {
        public UM_Notification() { }

        public string Title { get; private set; }
        public string Body { get; private set; }

        public void SetTitle(string title) { Title = title; }
        public void SetBody(string body) { Body = body; }
        public void SetSmallIconName(string name) { }
        public void SetSoundName(string name) { }
        public void SetLargeIcon(Texture2D icon) { }
    }

    public class UM_NotificationRequest
    {
        public UM_NotificationRequest(int identifier, UM_Notification content, UM_iNotificationTrigger trigger)
        {
            Identifier = identifier;
            Content = content;
            Trigger = trigger;
        }

        public int Identifier { get; }
        public UM_Notification Content { get; }
        public UM_iNotificationTrigger Trigger { get; }

        internal long Seconds
        {
            get
            {
                var interval = Trigger as UM_TimeIntervalNotificationTrigger;
                return interval != null ? interval.Seconds : 0;
            }
        }

        // Unscaled game time at which it was scheduled; it counts as delivered once its seconds have passed.
        internal float ScheduledAt;
    }

    public class UM_iNotificationsClient
    {
        private readonly SA_iEvent<UM_NotificationRequest> onNotificationClick = new SA_iEvent<UM_NotificationRequest>();

        public SA_iEvent<UM_NotificationRequest> OnNotificationClick { get { return onNotificationClick; } }

        public void AddNotificationRequest(UM_NotificationRequest request, Action<SA_Result> callback)
        {
            request.ScheduledAt = Time.unscaledTime;
            UM_NotificationCenter.Scheduled.Add(request);
            Console.WriteLine("notification " + request.Identifier + " \"" + (request.Content != null ? request.Content.Title : "") + "\" in " + request.Seconds + "s");
            if (callback != null) callback(new SA_Result());
        }

        public void RemoveAllPendingNotifications()
        {
            UM_NotificationCenter.Scheduled.RemoveAll(r => !IsDelivered(r));
        }

        public void RemoveAllDeliveredNotifications()
        {
            UM_NotificationCenter.Scheduled.RemoveAll(IsDelivered);
        }

        private static bool IsDelivered(UM_NotificationRequest request)
        {
            return Time.unscaledTime >= request.ScheduledAt + request.Seconds;
        }
    }

    public static class UM_NotificationCenter
    {
        private static readonly UM_iNotificationsClient client = new UM_iNotificationsClient();

        public static UM_iNotificationsClient Client { get { return client; } }

        // Every request the game has scheduled and not removed, in order.
        public static readonly List<UM_NotificationRequest> Scheduled = new List<UM_NotificationRequest>();
    }
}

namespace SA.Android.App
{
    public static class AN_NotificationManager
    {
        public static void Unschedule(int id)
        {
            SA.CrossPlatform.Notifications.UM_NotificationCenter.Scheduled.RemoveAll(r => r.Identifier == id);
        }
    }
}

namespace SA.CrossPlatform.App
{
    public static class UM_Application
    {
        // No app icon badge here.
        public static void ClearAppBadge() { }
    }
}
