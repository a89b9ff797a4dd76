// Stand-in for the GuruTraff SDK: a cached video plays and succeeds a moment after it is shown; purchases are logged.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GuruTraffSDK
{
    public class AdError
    {
        public string message;

        public AdError(string message)
        {
            this.message = message;
        }

        public override string ToString()
        {
            return message;
        }
    }

    public static class GuruTraff
    {
        private static bool videoCached;

        public static event Action DidSuccessPlayVideo;
        public static event Action<AdError> DidFailToLoadVideo;
        public static event Action DidDisplayVideo;

        public static void Initialize(string appId)
        {
            Debug.Log("GuruTraff: Initialize " + appId);
            ServiceClock.Register(() =>
            {
                videoCached = false;
                DidSuccessPlayVideo = null;
                DidFailToLoadVideo = null;
                DidDisplayVideo = null;
            });
        }

        public static void CacheVideo()
        {
            Debug.Log("GuruTraff: CacheVideo");
            videoCached = true;
        }

        public static bool IsReadyVideo()
        {
            return videoCached;
        }

        public static void ShowVideo()
        {
            Debug.Log("GuruTraff: ShowVideo");
            if (!videoCached)
            {
                DidFailToLoadVideo?.Invoke(new AdError("No video cached"));
                return;
            }
            videoCached = false;
            DidDisplayVideo?.Invoke();
            ServiceClock.After(0.5f, () => DidSuccessPlayVideo?.Invoke());
        }

        public static void Purchase(double price, string currency, string productId, Dictionary<string, string> parameters)
        {
            Debug.Log("GuruTraff: Purchase " + productId + " " + price + " " + currency);
        }
    }
}
