// Stand-in for the IronSource ads SDK: a rewarded video is always available and rewards a moment after it is shown; banners only log.
using System;
using UnityEngine;

public enum IronSourceBannerPosition
{
    TOP,
    BOTTOM
}

public class IronSourceBannerSize
{
    public static readonly IronSourceBannerSize BANNER = new IronSourceBannerSize("BANNER");

    private readonly string description;

    public IronSourceBannerSize(string description)
    {
        this.description = description;
    }

    public override string ToString()
    {
        return description;
    }
}

public class IronSourcePlacement
{
    public string placementName;
    public string rewardName;
    public int rewardAmount;

    public IronSourcePlacement(string placementName, string rewardName, int rewardAmount)
    {
        this.placementName = placementName;
        this.rewardName = rewardName;
        this.rewardAmount = rewardAmount;
    }

    public override string ToString()
    {
        return placementName + " : " + rewardName + " : " + rewardAmount;
    }
}

public class IronSourceError
{
    public int code;
    public string description;

    public IronSourceError(int code, string description)
    {
        this.code = code;
        this.description = description;
    }

    public override string ToString()
    {
        return code + " : " + description;
    }
}

// The SDK's event object; the game adds one to its manager.
public class IronSourceEvents : MonoBehaviour
{
    /// <summary>
    /// Of these events the stub only ever raises the rewarded, closed and banner-loaded ones; show
    /// failures, banner load failures, clicks and screen events never fire, while the SDK raises
    /// each on its outcome.
    /// </summary>
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action onBannerAdLoadedEvent;
    public static event Action<IronSourceError> onBannerAdLoadFailedEvent;
    public static event Action onBannerAdClickedEvent;
    public static event Action onBannerAdScreenPresentedEvent;
    public static event Action onBannerAdScreenDismissedEvent;
    public static event Action onBannerAdLeftApplicationEvent;

    internal static void raiseRewarded(IronSourcePlacement placement)
    {
        onRewardedVideoAdRewardedEvent?.Invoke(placement);
        onRewardedVideoAdClosedEvent?.Invoke();
    }

    internal static void raiseBannerLoaded()
    {
        onBannerAdLoadedEvent?.Invoke();
    }

    internal static void clear()
    {
        onRewardedVideoAdRewardedEvent = null;
        onRewardedVideoAdShowFailedEvent = null;
        onRewardedVideoAdClosedEvent = null;
        onBannerAdLoadedEvent = null;
        onBannerAdLoadFailedEvent = null;
        onBannerAdClickedEvent = null;
        onBannerAdScreenPresentedEvent = null;
        onBannerAdScreenDismissedEvent = null;
        onBannerAdLeftApplicationEvent = null;
    }
}

public class IronSource
{
    private const float VideoSeconds = 0.5f;
    private static IronSource agent;

    public static IronSource Agent
    {
        get
        {
            if (agent == null)
            {
                agent = new IronSource();
            }
            return agent;
        }
    }

    public bool BannerVisible { get; private set; }

    public void init(string appKey)
    {
        Debug.Log("IronSource: init " + appKey);
        ServiceClock.Register(() => { IronSourceEvents.clear(); agent = null; });
    }

    public void setUserId(string userId)
    {
        Debug.Log("IronSource: setUserId " + userId);
    }

    public bool isRewardedVideoAvailable()
    {
        return true;
    }

    public void showRewardedVideo()
    {
        Debug.Log("IronSource: showRewardedVideo");
        ServiceClock.After(VideoSeconds, () =>
        {
            Debug.Log("IronSource: rewarded video watched");
            // The placement is fixed here, one "Reward" on the default placement, whereas the SDK
            // reports the placement and reward set up for the app.
            IronSourceEvents.raiseRewarded(new IronSourcePlacement("DefaultRewardedVideo", "Reward", 1));
        });
    }

    public void loadBanner(IronSourceBannerSize size, IronSourceBannerPosition position, string placementName)
    {
        Debug.Log("IronSource: loadBanner " + size + " " + position + " " + placementName);
        ServiceClock.After(0.1f, IronSourceEvents.raiseBannerLoaded);
    }

    public void displayBanner()
    {
        Debug.Log("IronSource: displayBanner");
        BannerVisible = true;
    }

    public void hideBanner()
    {
        Debug.Log("IronSource: hideBanner");
        BannerVisible = false;
    }

    public void onApplicationPause(bool paused)
    {
        Debug.Log("IronSource: onApplicationPause " + paused);
    }
}
