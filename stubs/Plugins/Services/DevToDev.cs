// Stand-in for the DevToDev SDK: push manager settings and analytics custom events, logged.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DevToDev
{
    public class PushMessage
    {
        public string ActionString;
        public IDictionary<string, string> Data = new Dictionary<string, string>();
    }

    public class ActionButton
    {
        public string Id;
        public string Text;
    }

    public static class PushManager
    {
        private static bool pushNotificationsEnabled;

        /// <summary>
        /// This stub never invokes these callbacks; the SDK calls them on push arrival, push
        /// opening and token success or failure.
        /// </summary>
        public static Action<IDictionary<string, string>> PushReceived;
        public static Action<PushMessage, ActionButton> PushOpened;
        public static Action<string> PushTokenFailed;
        public static Action<string> PushTokenReceived;

        public static bool PushNotificationsEnabled
        {
            get { return pushNotificationsEnabled; }
            set
            {
                pushNotificationsEnabled = value;
                Debug.Log("DevToDev: PushNotificationsEnabled " + value);
            }
        }
    }
}

namespace DevToDev.Analytics
{
    public static class DTDAnalytics
    {
        public static void CustomEvent(string eventName, Dictionary<string, string> parameters = null)
        {
            Debug.Log("DevToDev: CustomEvent " + eventName + " " + ServiceLog.Pairs(parameters));
        }
    }
}
