// Stand-in for the Facebook SDK (Facebook.Unity): initialises at once, logs app events, answers Graph calls with an empty result,
// shares links successfully and grants no login permissions.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface IGraphResult : IResult
    {
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    public class AccessToken
    {
        /// <summary>
        /// CurrentAccessToken is never assigned in this stub, so it stays null and IsLoggedIn stays
        /// false even after LogInWithPublishPermissions, whose result carries no token; the
        /// Facebook SDK sets the current token when a login succeeds.
        /// </summary>
        public static AccessToken CurrentAccessToken { get; private set; }

        public IEnumerable<string> Permissions { get; private set; } = new List<string>();
    }

    internal class FacebookResult : IGraphResult, ILoginResult, IShareResult
    {
        public string Error { get; set; }
        public string RawResult { get; set; }
        public bool Cancelled { get; set; }
        public AccessToken AccessToken { get; set; }
        public string PostId { get; set; }

        public override string ToString()
        {
            return "{Error: " + Error + ", Cancelled: " + Cancelled + ", RawResult: " + RawResult + "}";
        }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        /// <summary>
        /// onHideUnity is never called here, whereas the SDK calls it when its own views hide or
        /// show the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            Debug.Log("FB: Init");
            ServiceClock.Register(() => IsInitialized = false);
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp()
        {
            Debug.Log("FB: ActivateApp");
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            Debug.Log("FB: LogAppEvent " + logEvent + " " + valueToSum + " " + ServiceLog.Pairs(parameters));
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback = null)
        {
            Debug.Log("FB: LogInWithPublishPermissions " + string.Join(",", permissions));
            callback?.Invoke(new FacebookResult { RawResult = "{}" });
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, WWWForm formData = null)
        {
            Debug.Log("FB: API " + method + " " + query);
            callback?.Invoke(new FacebookResult { RawResult = "{}" });
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            Debug.Log("FB: ShareLink " + contentURL + " \"" + contentTitle + "\"");
            callback?.Invoke(new FacebookResult { RawResult = "{\"postId\":\"\"}", PostId = string.Empty });
        }
    }
}
