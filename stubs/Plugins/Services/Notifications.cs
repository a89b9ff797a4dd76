// Stand-in for the Area730 Android notifications plug-in: scheduled notifications are kept in a static list and logged.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Area730.Notifications
{
    public class Notification
    {
        public int Id;
        public string Title;
        public string Body;
        public string Ticker;
        public TimeSpan Delay;

        public override string ToString()
        {
            return "#" + Id + " \"" + Title + "\" \"" + Body + "\" in " + Delay;
        }
    }

    public class NotificationBuilder
    {
        private readonly Notification notification;

        public NotificationBuilder(int id, string title, string body)
        {
            notification = new Notification { Id = id, Title = title, Body = body };
        }

        public NotificationBuilder setTicker(string ticker)
        {
            notification.Ticker = ticker;
            return this;
        }

        public NotificationBuilder setDelay(TimeSpan delay)
        {
            notification.Delay = delay;
            return this;
        }

        public Notification build()
        {
            return notification;
        }
    }

    public static class AndroidNotifications
    {
        // Notifications scheduled and not cancelled.
        public static readonly List<Notification> Scheduled = new List<Notification>();

        public static void scheduleNotification(Notification notification)
        {
            ServiceClock.Register(() => Scheduled.Clear());
            Scheduled.Add(notification);
            Debug.Log("AndroidNotifications: schedule " + notification);
        }

        public static void cancelAll()
        {
            Scheduled.Clear();
            Debug.Log("AndroidNotifications: cancelAll");
        }

        public static void clearAll()
        {
            Debug.Log("AndroidNotifications: clearAll");
        }
    }
}
