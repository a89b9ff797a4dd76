/*
 * Manages a single in-game advertising component that starts the ad data service, the IronSource
 * SDK and optionally the GuruTraff SDK, then routes rewarded videos and a top banner. ShowVideo
 * records the pending reward, then picks the source: a pending Normal ad from AdsDataManager
 * first, otherwise GuruTraff or IronSource. The SDK reward events and OnAdRewarded consume that
 * shared reward state once. Banner calls track isBannerVisible so late load events do not reveal a
 * hidden banner. Init must run before any banner or video call, since initThirdPartyFlag gates
 * them.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class AdsManager : MonoBehaviour
{
	/// <summary>
	/// Set by the first Awake; GetInstance returns null until then.
	/// </summary>
	private static AdsManager instance = null;

	public static AdsManager GetInstance()
	{
		return instance;
	}

	void Awake()
	{
		// A later copy destroys its own GameObject, so the first instance stays the one
		// GetInstance returns.
		if (null != instance)
		{
			log("Only one instance of AdsManager is allowed!");
			Destroy(gameObject);
			return;
		}
		instance = this;
	}

	public void Init()
	{
		appKey = "YOUR_IRONSOURCE_APP_KEY";
		// The flag is set true just before it is tested, so the IronSource block below runs on
		// every Init.
		initThirdPartyFlag = true;

		StartCoroutine(AdsDataManager.GetInstance().Init());

		if (initThirdPartyFlag)
		{
			log("IronSource.Agent.init: " + appKey);
			IronSource.Agent.init(appKey);

			log("IronSource.Agent.setUserId: " + SystemInfo.deviceUniqueIdentifier);
			IronSource.Agent.setUserId(SystemInfo.deviceUniqueIdentifier);

			// The event component is created only when none is assigned, and parented here so it
			// shares this object's lifetime.
			if (!ironSourceEventManager)
			{
				ironSourceEventManager = new GameObject().AddComponent<IronSourceEvents>();
				ironSourceEventManager.transform.SetParent(transform);
			}

			IronSourceEvents.onRewardedVideoAdRewardedEvent += IronSourceEvents_onRewardedVideoAdRewardedEvent;
			IronSourceEvents.onRewardedVideoAdShowFailedEvent += IronSourceEvents_onRewardedVideoAdShowFailedEvent;

			IronSourceEvents.onBannerAdLoadedEvent += IronSourceEvents_onBannerAdLoadedEvent;
			IronSourceEvents.onBannerAdLoadFailedEvent += IronSourceEvents_onBannerAdLoadFailedEvent;
			IronSourceEvents.onBannerAdClickedEvent += IronSourceEvents_onBannerAdClickedEvent;
			IronSourceEvents.onBannerAdScreenPresentedEvent += IronSourceEvents_onBannerAdScreenPresentedEvent;
			IronSourceEvents.onBannerAdScreenDismissedEvent += IronSourceEvents_onBannerAdScreenDismissedEvent;
			IronSourceEvents.onBannerAdLeftApplicationEvent += IronSourceEvents_onBannerAdLeftApplicationEvent;

			// Requested after the banner handlers are attached, so the loaded event finds them.
			LoadBanner();
		}

		if (useGuruTraff)
		{
			log("Init GuruTraff: YOUR_GURUTRAFF_APP_ID");
			GuruTraffSDK.GuruTraff.Initialize("YOUR_GURUTRAFF_APP_ID");
			GuruTraffSDK.GuruTraff.DidSuccessPlayVideo += GuruTraff_DidSuccessPlayVideo;
			GuruTraffSDK.GuruTraff.DidFailToLoadVideo += GuruTraff_DidFailToLoadVideo;
			GuruTraffSDK.GuruTraff.DidDisplayVideo += GuruTraff_DidDisplayVideo;

			log("GuruTraff.CacheVideo");
			GuruTraffSDK.GuruTraff.CacheVideo();
		}
	}

	void GuruTraff_DidDisplayVideo()
	{
		log("GuruTraff_DidDisplayVideo");
	}

	void GuruTraff_DidFailToLoadVideo(GuruTraffSDK.AdError obj)
	{
		log("GuruTraff_DidFailToLoadVideo: " + obj.ToString());
	}

	/// <summary>
	/// GuruTraff's counterpart of the IronSource rewarded handler; it also caches the next video so
	/// a later ShowVideo can use GuruTraff again.
	/// </summary>
	void GuruTraff_DidSuccessPlayVideo()
	{
		log("GuruTraff_DidSuccessPlayVideo");
		UserData.GetInstance().OnRewardedVideo();
		if (currentVideoRewardCallback != null)
		{
			currentVideoRewardCallback.Invoke();
			currentVideoRewardCallback = null;
		}
		if (currentVideoRewardType == RewardType.ColorBooster)
		{
			// The booster count is replaced by the reward value, not increased by it.
			UserData.GetInstance().colorBoostersCount = currentVideoRewardValue;
			currentVideoRewardType = RewardType.None;
			EventsManager.GetInstance().OnEvent("batch_coloring_ad", "true", true);
		}
		ShowBanner(true);
		GuruTraffSDK.GuruTraff.CacheVideo();
	}

	/// <summary>
	/// Written by ShowVideo and cleared after one reward, so a repeated reward event does not grant
	/// the callback twice.
	/// </summary>
	private RewardType currentVideoRewardType;
	private int currentVideoRewardValue;
	private Action currentVideoRewardCallback;

	private bool autoPopupsAdsEnabled;

	public void EnableAutoPopupAds(bool enable)
	{
		autoPopupsAdsEnabled = enable;
	}

	/// <summary>
	/// Grants the stored reward like the SDK handlers, but without counting the video, sending the
	/// analytics event or reshowing the banner.
	/// </summary>
	public void OnAdRewarded()
	{
		if (currentVideoRewardCallback != null)
		{
			currentVideoRewardCallback.Invoke();
			currentVideoRewardCallback = null;
		}
		if (currentVideoRewardType == RewardType.ColorBooster)
		{
			UserData.GetInstance().colorBoostersCount = currentVideoRewardValue;
			currentVideoRewardType = RewardType.None;
		}
	}

	public enum RewardType
	{
		None,
		ColorBooster,
		EnableModel
	}

	public bool IsVideoReady
	{
		get
		{
			// Only IronSource availability is checked, even when GuruTraff would be the source
			// actually shown.
			return initThirdPartyFlag && IronSource.Agent.isRewardedVideoAvailable();
		}
	}

	public void LoadBanner()
	{
		// Subscribed users get no banner request at all.
		if (!initThirdPartyFlag || UserData.GetInstance().IsSubscribed())
		{
			return;
		}
		log("IronSource.Agent.loadBanner");
		IronSource.Agent.loadBanner(IronSourceBannerSize.BANNER, IronSourceBannerPosition.TOP, "placement");
	}

	private float nextAutoPopupAdCheckTime;

	private bool isBannerVisible;

	public void ShowBanner(bool show)
	{
		if (!initThirdPartyFlag)
		{
			return;
		}

		if (show)
		{
			// Showing is blocked for subscribers, but hiding below is not, so a banner can still
			// be removed after subscribing.
			if (UserData.GetInstance().IsSubscribed())
			{
				log("IsSubscribed == true, ShowBanner ignored");
				return;
			}
			log("IronSource.Agent.displayBanner");
			isBannerVisible = true;
			IronSource.Agent.displayBanner();
		}
		else
		{
			log("IronSource.Agent.hideBanner");
			isBannerVisible = false;
			IronSource.Agent.hideBanner();
		}
	}

	public void ShowVideo(RewardType rewardType, int rewardValue, Action rewardCallback = null)
	{
		// Stored before choosing a source, so whichever source rewards later finds the same
		// reward.
		currentVideoRewardType = rewardType;
		currentVideoRewardValue = rewardValue;
		currentVideoRewardCallback = rewardCallback;

		// A pending Normal ad from AdsDataManager takes precedence, and the third-party readiness
		// check is skipped for it.
		if (AdsDataManager.GetInstance().HasPendingAd(AdsDataManager.Ad.AdType.Normal))
		{
			AdsDataManager.GetInstance().ShowPendingAd(AdsDataManager.Ad.AdType.Normal);
			return;
		}

		log("No pending ads, showing third-party...");

		if (!IsVideoReady)
		{
			UtilsUnity.ShowMessageDialog("Videos are not ready yet, please try again later.");
			return;
		}

		// GuruTraff is used on every tenth video: a count of 9 gives (9+1)%10 == 0, while 10 gives
		// 11 and uses IronSource. If GuruTraff is not ready, IronSource is used instead.
		if (useGuruTraff
			&& GuruTraffSDK.GuruTraff.IsReadyVideo()
			&& (UserData.GetInstance().GetRewardedVideosCount() + 1) % 10 == 0)
		{
			log("Show GuruTraff Video");
			GuruTraffSDK.GuruTraff.ShowVideo();
		}
		else
		{
			log("ShowVideo: " + currentVideoRewardType.ToString());
			IronSource.Agent.showRewardedVideo();
		}
	}

	/// <summary>
	/// Public, so a component can be assigned here in advance and Init then creates none.
	/// </summary>
	public IronSourceEvents ironSourceEventManager;

	void OnApplicationPause(bool isPaused)
	{
		// Forwarded even when Init was never called.
		IronSource.Agent.onApplicationPause(isPaused);
	}

	private string appKey;
	private bool initThirdPartyFlag;

	void Update()
	{
		if (autoPopupsAdsEnabled)
		{
			// Limits the pending-popup check to at most once per second of game time.
			if (nextAutoPopupAdCheckTime <= Time.time)
			{
				nextAutoPopupAdCheckTime = Time.time + 1;
				if (AdsDataManager.GetInstance().HasPendingAd(AdsDataManager.Ad.AdType.StartupPopup))
				{
					AdsDataManager.GetInstance().ShowPendingAd(AdsDataManager.Ad.AdType.StartupPopup);
				}
			}
		}
	}

	#region Interface
	void IronSourceEvents_onRewardedVideoAdShowFailedEvent(IronSourceError obj)
	{
		log("VideoAd failed: " + obj.ToString());
	}

	void IronSourceEvents_onRewardedVideoAdRewardedEvent(IronSourcePlacement obj)
	{
		log("VideoAd rewarded: " + obj.ToString());
		UserData.GetInstance().OnRewardedVideo();
		if (currentVideoRewardCallback != null)
		{
			currentVideoRewardCallback.Invoke();
			currentVideoRewardCallback = null;
		}
		if (currentVideoRewardType == RewardType.ColorBooster)
		{
			UserData.GetInstance().colorBoostersCount = currentVideoRewardValue;
			currentVideoRewardType = RewardType.None;
			EventsManager.GetInstance().OnEvent("batch_coloring_ad", "true", true);
		}

		ShowBanner(true);
	}

	void IronSourceEvents_onBannerAdLoadedEvent()
	{
		log("IronSourceEvents_onBannerAdLoadedEvent");
		// Keeps a freshly loaded banner hidden unless ShowBanner(true) was the last request.
		if (!isBannerVisible)
		{
			IronSource.Agent.hideBanner();
		}
	}
	void IronSourceEvents_onBannerAdLoadFailedEvent(IronSourceError error)
	{
		log("IronSourceEvents_onBannerAdLoadFailedEvent: " + error.ToString());
	}
	void IronSourceEvents_onBannerAdClickedEvent()
	{
		log("IronSourceEvents_onBannerAdClickedEvent");
	}
	void IronSourceEvents_onBannerAdScreenPresentedEvent()
	{
		log("IronSourceEvents_onBannerAdScreenPresentedEvent");
	}
	void IronSourceEvents_onBannerAdScreenDismissedEvent()
	{
		log("IronSourceEvents_onBannerAdScreenDismissedEvent");
	}
	void IronSourceEvents_onBannerAdLeftApplicationEvent()
	{
		log("IronSourceEvents_onBannerAdLeftApplicationEvent");
	}
	#endregion

	/// <summary>
	/// Public and therefore serialized, so a scene value can override this default.
	/// </summary>
	public bool useGuruTraff = true;

	/// <summary>
	/// Each message goes both to the Unity console and to the DevDialog text output.
	/// </summary>
	void log(string log)
	{
		Debug.Log(log);
		DevDialog.GetInstance().AddTextLine(log);
	}

}
