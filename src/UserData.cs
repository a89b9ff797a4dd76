/*
 * Holds one lazily created player profile, with session counters, booster stock, subscription
 * state, sound settings and event counters, mirrored to ZPlayerPrefs. Init must run once at
 * startup: it reads the stored keys, counts the session, resets boosters on a new calendar day and
 * credits subscription refills, and until then fields hold their defaults. The booster and mute
 * setters and each On… method write their value through to ZPlayerPrefs immediately. The On…
 * methods also fire EventsManager events or permission requests when a counter hits fixed
 * thresholds. paintedVoxelsCount and finishedModelsCount are kept only in memory here and feed the
 * purchase-popup check.
 */
using System;
using UnityEngine;


public class UserData
{
	private static UserData instance = null;

    public int userId { get; set; }	
    public string userName { get; set; }	

    private int _colorBoostersCount;
    /// <summary>
    /// Every assignment, including those in Init and the refill code, passes through this setter.
    /// It clamps the value to 0..MaxColorBoosters (7 becomes 5, -1 becomes 0), writes the value to
    /// ZPlayerPrefs and refreshes the painter UI when a PainterUI instance exists.
    /// </summary>
    public int colorBoostersCount
    {
        get
        {
            return _colorBoostersCount;
        }
        set
        {
            _colorBoostersCount = Mathf.Clamp(value, 0, MaxColorBoosters);
            ZPlayerPrefs.SetInt("colorBoostersCount", _colorBoostersCount);

            if (PainterUI.GetInstance() != null)
            {
                PainterUI.GetInstance().UpdateColorBooster();
            }
        }
    }
    /// <summary>
    /// Upper bound used both by the setter clamp and by the refill logic.
    /// </summary>
    public int MaxColorBoosters = 5;

    public bool firstRunFlagForHomeDialog { get; set; }
    
    /// <summary>
    /// IsSubscribed treats any non-null end date as subscribed, and NeedPurchaseRestore compares
    /// the date with the current time.
    /// </summary>
    private DateTime? subscriptionEndDate = null;
    private DateTime? installDate = null;
    private DateTime? lastRunDate = null;
    /// <summary>
    /// Anchor time for the hourly booster refill. It is stored under its own key in the same
    /// ToBinary string form as the other dates.
    /// </summary>
    private DateTime? lastColorBoosterRefill = null;

    public int paintedVoxelsCount { get; set; }
    public int finishedModelsCount { get; set; }

    private bool _muteSound = false;
    public bool muteSound
    {
        get
        {
            return _muteSound;
        }
        set
        {
            _muteSound = value;
            ZPlayerPrefs.SetInt("muteSound", _muteSound ? 1 : 0);
        }
    }
    private bool _muteMusic = false;
    public bool muteMusic
    {
        get
        {
            return _muteMusic;
        }
        set
        {
            _muteMusic = value;
            ZPlayerPrefs.SetInt("muteMusic", _muteMusic ? 1 : 0);
        }
    }

    /// <summary>
    /// Incremented once per Init and compared with 2 in CheckAppsFlyerEvents.
    /// </summary>
    private int gameSessionsCount = 0;

    /// <summary>
    /// These counters only grow. The On… methods fire each event on exact equality with a
    /// threshold, so a given event fires once per stored count.
    /// </summary>
    private int finishedModelsCount4Events = 0;
    private int rewardedVideos4Events = 0;
    private int adModelChosen4Events = 0;
    private int adModelWatched4Events = 0;
    private int adModelCanceled4Events = 0;
    private int colorBoosterUses4Events = 0;
    private int collectedGiftsCount = 0;  
    /// <summary>
    /// These limit each purchase popup kind to once per calendar day.
    /// </summary>
    private DateTime? lastPaintedVoxelsPopupDate = null;
    private DateTime? lastFinishedModelsPopupDate = null;

    public UserData()
    {
        this.paintedVoxelsCount = 0;
        this.finishedModelsCount = 0;
    }

    public static UserData GetInstance()
    {
        if (UserData.instance == null)
        {
            UserData.instance = new UserData();
        }
        return UserData.instance;
    }

    /// <summary>
    /// Returns true only when an end date is recorded and already in the past; a null date gives
    /// false. IsSubscribed alone does not separate this expired case, since it checks only for
    /// null.
    /// </summary>
    public bool NeedPurchaseRestore()
    {
        if ((subscriptionEndDate != null) && (((DateTime)subscriptionEndDate) < DateTime.Now))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The order matters. lastRunDate must be read before it is overwritten with the current time,
    /// or the new-day test would always compare today with today. The booster reset must come
    /// before the subscriber refill so that credited hours add to the fresh count.
    /// </summary>
    public void Init()
    {
        if (!ZPlayerPrefs.HasKey("installDate"))
        {
            installDate = DateTime.Now;
            // Dates are stored as the string of DateTime.ToBinary, the same form used for every
            // date key in this class.
            ZPlayerPrefs.SetString("installDate", ((DateTime)installDate).ToBinary().ToString());
            firstRunFlagForHomeDialog = true;
        }
        else
        {
            installDate = UtilsUnity.GetDateTimeFromPlayerPrefs("installDate");
        }

        if (ZPlayerPrefs.HasKey("gameSessionsCount"))
        {
            gameSessionsCount = ZPlayerPrefs.GetInt("gameSessionsCount", 0, true);
        }
        // The counter is incremented on every Init, so the first launch yields 1.
        gameSessionsCount += 1;
        ZPlayerPrefs.SetInt("gameSessionsCount", gameSessionsCount);

        subscriptionEndDate = UtilsUnity.GetDateTimeFromPlayerPrefs("subscriptionEndDate");
        lastRunDate = UtilsUnity.GetDateTimeFromPlayerPrefs("lastRunDate");
        ZPlayerPrefs.SetString("lastRunDate", DateTime.Now.ToBinary().ToString());
        // Boosters drop to 0 when no count is stored, no previous run is known, or the last run
        // fell on an earlier calendar day. For example, a last run at 23:50 followed by a launch
        // at 00:10 resets the count.
        if (!ZPlayerPrefs.HasKey("colorBoostersCount") || (lastRunDate == null) || (((DateTime)lastRunDate).Date < DateTime.Now.Date))
        {
            colorBoostersCount = 0;
        }
        else
        {
            colorBoostersCount = ZPlayerPrefs.GetInt("colorBoostersCount", 0, true);
        }

        lastColorBoosterRefill = UtilsUnity.GetDateTimeFromPlayerPrefs("lastColorBoosterRefill");

        // This is the catch-up refill for subscribers. The first time, boosters are filled to the
        // maximum. After that, elapsed hours are rounded and credited: 2.6 hours rounds to 3, so a
        // count of 1 becomes min(5, 4) = 4 and the anchor advances by 3 hours rather than to the
        // current time. An elapsed time of 0.4 hours rounds to 0 and changes nothing.
        if (IsSubscribed())
        {
            if (lastColorBoosterRefill == null)
            {
                colorBoostersCount = MaxColorBoosters;
                lastColorBoosterRefill = DateTime.Now;
            }
            else
            {
                // Excludes an anchor at or after the current time.
                if ((DateTime.Now - (DateTime)lastColorBoosterRefill).TotalHours > 0.0)
                {
                    int hoursPassed = Mathf.RoundToInt((float)(DateTime.Now - (DateTime)lastColorBoosterRefill).TotalHours);
                    colorBoostersCount = Math.Min(MaxColorBoosters, colorBoostersCount + hoursPassed);
                    lastColorBoosterRefill = ((DateTime)lastColorBoosterRefill).AddHours(hoursPassed);
                }
            }
            // Written on every subscribed start, whether or not the anchor moved.
            ZPlayerPrefs.SetString("lastColorBoosterRefill", ((DateTime)lastColorBoosterRefill).ToBinary().ToString());
        }

        lastPaintedVoxelsPopupDate = UtilsUnity.GetDateTimeFromPlayerPrefs("lastPaintedVoxelsPopupDate");
        lastFinishedModelsPopupDate = UtilsUnity.GetDateTimeFromPlayerPrefs("lastFinishedModelsPopupDate");

        // Assigned to the backing fields, so loading does not write the values back through the
        // setters.
        if (ZPlayerPrefs.HasKey("muteSound"))
        {
            _muteSound = ZPlayerPrefs.GetInt("muteSound") == 1;
        }
        if (ZPlayerPrefs.HasKey("muteMusic"))
        {
            _muteMusic = ZPlayerPrefs.GetInt("muteMusic") == 1;
        }

        if (ZPlayerPrefs.HasKey("finishedModelsCount4Events"))
        {
            finishedModelsCount4Events = ZPlayerPrefs.GetInt("finishedModelsCount4Events", 0, true);
        }
        if (ZPlayerPrefs.HasKey("rewardedVideos4Events"))
        {
            rewardedVideos4Events = ZPlayerPrefs.GetInt("rewardedVideos4Events", 0, true);
        }
        if (ZPlayerPrefs.HasKey("adModelChosen4Events"))
        {
            adModelChosen4Events = ZPlayerPrefs.GetInt("adModelChosen4Events", 0, true);
        }
        if (ZPlayerPrefs.HasKey("adModelWatched4Events"))
        {
            adModelWatched4Events = ZPlayerPrefs.GetInt("adModelWatched4Events", 0, true);
        }
        if (ZPlayerPrefs.HasKey("adModelCanceled4Events"))
        {
            adModelCanceled4Events = ZPlayerPrefs.GetInt("adModelCanceled4Events", 0, true);
        }
        if (ZPlayerPrefs.HasKey("colorBoosterUses4Events"))
        {
            colorBoosterUses4Events = ZPlayerPrefs.GetInt("colorBoosterUses4Events", 0, true);
        }
        if (ZPlayerPrefs.HasKey("collectedGiftsCount"))
        {
            collectedGiftsCount = ZPlayerPrefs.GetInt("collectedGiftsCount", 0, true);
        }
    }

    /// <summary>
    /// Sets the end date to now plus days and stores the day count, the purchase time and the end
    /// date before the premium icons are refreshed.
    /// </summary>
    public void OnSubscriptionPurchased(int days)
    {
        Debug.Log("OnSubscriptionPurchased: " + days);
		DevDialog.GetInstance().AddTextLine("OnSubscriptionPurchased: " + days);
        subscriptionEndDate = DateTime.Now.AddDays(days);
        
        ZPlayerPrefs.SetInt("subscriptionDays", days);
        ZPlayerPrefs.SetString("subscriptionPurchaseDate", DateTime.Now.ToBinary().ToString());
        ZPlayerPrefs.SetString("subscriptionEndDate", ((DateTime)subscriptionEndDate).ToBinary().ToString());

        WorldModelsListPanel.GetInstance().UpdatePremiumIcons();
    }

    /// <summary>
    /// Clears the in-memory end date, so IsSubscribed returns false at once unless devSubOverride
    /// is set, and deletes the three stored subscription keys.
    /// </summary>
    public void ResetSubscription()
    {
        Debug.Log("ResetSubscription");
		DevDialog.GetInstance().AddTextLine("ResetSubscription");

        subscriptionEndDate = null;

        ZPlayerPrefs.DeleteKey("subscriptionDays");
        ZPlayerPrefs.DeleteKey("subscriptionPurchaseDate");
        ZPlayerPrefs.DeleteKey("subscriptionEndDate");

        WorldModelsListPanel.GetInstance().UpdatePremiumIcons();
    }

    /// <summary>
    /// An override of -1 defers to the end date. An override of 1 forces true, and any other value,
    /// such as 0, forces false. The date itself is only checked for existence, not compared with
    /// the current time.
    /// </summary>
    public bool IsSubscribed()
    {
        if (devSubOverride != -1)
        {
            return devSubOverride == 1;
        }

        return subscriptionEndDate != null;
    }

    public int devSubOverride = -1;

    /// <summary>
    /// The finished-models check runs first and wins when both qualify. Whichever popup fires
    /// zeroes both counters, so a call reports at most one popup. For example, with 3 finished
    /// models and 500 voxels, Amazing is returned and YouDeserve needs another 300 voxels. If
    /// Amazing was already shown today, the check falls through to the voxel test.
    /// </summary>
    public bool CheckAndResetPopupPurchaseDialogPending(out PurchaseDialog.Type type)
    {
        type = PurchaseDialog.Type.None;

        if (finishedModelsCount >= 3)
        {
            if ((lastFinishedModelsPopupDate == null) || (((DateTime)lastFinishedModelsPopupDate).Date < DateTime.Now.Date))
            {
                lastFinishedModelsPopupDate = DateTime.Now;
                ZPlayerPrefs.SetString("lastFinishedModelsPopupDate", DateTime.Now.ToBinary().ToString());
                finishedModelsCount = 0;
                paintedVoxelsCount = 0;
                type = PurchaseDialog.Type.Amazing;
                return true;
            }
        }
        if (paintedVoxelsCount >= 300)
        {
            if ((lastPaintedVoxelsPopupDate == null) || (((DateTime)lastPaintedVoxelsPopupDate).Date < DateTime.Now.Date))
            {
                lastPaintedVoxelsPopupDate = DateTime.Now;
                ZPlayerPrefs.SetString("lastPaintedVoxelsPopupDate", DateTime.Now.ToBinary().ToString());
                finishedModelsCount = 0;
                paintedVoxelsCount = 0;
                type = PurchaseDialog.Type.YouDeserve;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Adds one booster per call when at least an hour has passed since the anchor and the count is
    /// below the maximum, then moves the anchor to the current time. A stock held at the maximum
    /// for hours refills one booster on the first call after a booster is used. A null anchor is
    /// set here but stored only once a refill happens.
    /// </summary>
    public void HandleColorBoosterRefill()
    {
        if (!IsSubscribed())
        {
            return;
        }

        if (lastColorBoosterRefill == null)
        {
            lastColorBoosterRefill = DateTime.Now;
        }
        if (((DateTime.Now - (DateTime)lastColorBoosterRefill).TotalHours >= 1.0) && (colorBoostersCount < MaxColorBoosters))
        {
            colorBoostersCount += 1;
            lastColorBoosterRefill = DateTime.Now;
            ZPlayerPrefs.SetString("lastColorBoosterRefill", ((DateTime)lastColorBoosterRefill).ToBinary().ToString());
        }
    }

    /// <summary>
    /// finishedModelsCount feeds the purchase popup and is reset there. The persisted event counter
    /// drives the one-time events at 1, 10 and 20.
    /// </summary>
    public void OnModelFinished()
    {
        ++finishedModelsCount;

        ++finishedModelsCount4Events;
        ZPlayerPrefs.SetInt("finishedModelsCount4Events", finishedModelsCount4Events);
        if (finishedModelsCount4Events == 1)
        {
            NotificationsManager.GetInstance().RequestPushNotificationsPermission("DON'T MISS NEW MODELS\nALLOW PUSH NOTIFICATION.", string.Empty);
            EventsManager.GetInstance().OnEvent("reached_level_1", "true");
        }
        else if (finishedModelsCount4Events == 10)
        {
            EventsManager.GetInstance().OnEvent("reached_level_10", "true");
        }
        else if (finishedModelsCount4Events == 20)
        {
            EventsManager.GetInstance().OnEvent("reached_level_20", "true");
        }
    }

	public int GetRewardedVideosCount() {
		return rewardedVideos4Events;
	}

    /// <summary>
    /// Events fire at exactly 1, 5, 10, 30 and 50 impressions.
    /// </summary>
    public void OnRewardedVideo()
    {
        ++rewardedVideos4Events;
        ZPlayerPrefs.SetInt("rewardedVideos4Events", rewardedVideos4Events);
        if (rewardedVideos4Events == 1)
        {
            EventsManager.GetInstance().OnEvent("rewarded_video_1_imp", "true");
        }
        else if (rewardedVideos4Events == 5)
        {
            EventsManager.GetInstance().OnEvent("rewarded_video_5_imp", "true");
        }
        else if (rewardedVideos4Events == 10)
        {
            EventsManager.GetInstance().OnEvent("rewarded_video_10_imp", "true");
        }
        else if (rewardedVideos4Events == 30)
        {
            EventsManager.GetInstance().OnEvent("rewarded_video_30_imp", "true");
        }
        else if (rewardedVideos4Events == 50)
        {
            EventsManager.GetInstance().OnEvent("rewarded_video_50_imp", "true");
        }
    }

    /// <summary>
    /// Events fire on the first and the fifth choice. The chosen, watched and canceled counters
    /// follow the same pattern.
    /// </summary>
    public void OnAdModelChosen()
    {
        ++adModelChosen4Events;
        ZPlayerPrefs.SetInt("adModelChosen4Events", adModelChosen4Events);
        if (adModelChosen4Events == 1)
        {
            EventsManager.GetInstance().OnEvent("ge_choose_free_ad_model", "true", true);
        }
        else if (adModelChosen4Events == 5)
        {
            EventsManager.GetInstance().OnEvent("ge_choose_free_ad_model_5", "true", true);
        }
    }

    public void OnAdModelWatched()
    {
        ++adModelWatched4Events;
        ZPlayerPrefs.SetInt("adModelWatched4Events", adModelWatched4Events);
        if (adModelWatched4Events == 1)
        {
            EventsManager.GetInstance().OnEvent("ge_ad_model_watched", "true", true);
        }
        else if (adModelWatched4Events == 5)
        {
            EventsManager.GetInstance().OnEvent("ge_ad_model_watched_5", "true", true);
        }
    }

    public void OnAdModelCanceled()
    {
        ++adModelCanceled4Events;
        ZPlayerPrefs.SetInt("adModelCanceled4Events", adModelCanceled4Events);
        if (adModelCanceled4Events == 1)
        {
            EventsManager.GetInstance().OnEvent("ge_ad_model_cancel", "true", true);
        }
        else if (adModelCanceled4Events == 5)
        {
            EventsManager.GetInstance().OnEvent("ge_ad_model_cancel_5", "true", true);
        }
    }

    /// <summary>
    /// An event fires only when the count reaches exactly 5.
    /// </summary>
    public void OnColorBoosterUsed()
    {
        ++colorBoosterUses4Events;
        ZPlayerPrefs.SetInt("colorBoosterUses4Events", colorBoosterUses4Events);
        if (colorBoosterUses4Events == 5)
        {
            EventsManager.GetInstance().OnEvent("batch_coloring_5", "true", true);
        }
    }

    /// <summary>
    /// The push-permission request repeats at the 1st, 3rd and 10th gift.
    /// </summary>
    public void OnGiftCollected()
    {
        ++collectedGiftsCount;
        ZPlayerPrefs.SetInt("collectedGiftsCount", collectedGiftsCount);
        if ((collectedGiftsCount == 1) || (collectedGiftsCount == 3) || (collectedGiftsCount == 10))
        {
            NotificationsManager.GetInstance().RequestPushNotificationsPermission("DON'T MISS ANOTHER\nFREE GIFT!", "allow push notifications\nso we can let you know\nwhen a free gift\nis available");
        }
    }

    /// <summary>
    /// Init must run first, since casting a null installDate throws InvalidOperationException. Days
    /// counts whole 24-hour spans, not calendar days: an install at 22:00 followed by a launch at
    /// 09:00 the next morning gives 0. Each retention event is guarded by its own _sent key, so it
    /// fires once. The install-day event has no key and relies on the session count being exactly
    /// 2.
    /// </summary>
    public void CheckAppsFlyerEvents()
    {
        int daysHavePassed = (DateTime.Now - (DateTime)installDate).Days;
        if (daysHavePassed == 0)
        {
            if (gameSessionsCount == 2)
            {
                EventsManager.GetInstance().OnEvent("2_sessions_on_install_day", "true");
            }
        }
        else if (daysHavePassed == 1)
        {
            if (!ZPlayerPrefs.HasKey("retention_d1_sent"))
            {
                ZPlayerPrefs.SetInt("retention_d1_sent", 1);
                EventsManager.GetInstance().OnEvent("retention_d1", "true");
            }
        }
        else if (daysHavePassed == 7)
        {
            if (!ZPlayerPrefs.HasKey("retention_d7_sent"))
            {
                ZPlayerPrefs.SetInt("retention_d7_sent", 1);
                EventsManager.GetInstance().OnEvent("retention_d7", "true");
            }
        }
        else if (daysHavePassed == 14)
        {
            if (!ZPlayerPrefs.HasKey("retention_d14_sent"))
            {
                ZPlayerPrefs.SetInt("retention_d14_sent", 1);
                EventsManager.GetInstance().OnEvent("retention_d14", "true");
            }
        }
        else if (daysHavePassed == 30)
        {
            if (!ZPlayerPrefs.HasKey("retention_d30_sent"))
            {
                ZPlayerPrefs.SetInt("retention_d30_sent", 1);
                EventsManager.GetInstance().OnEvent("retention_d30", "true");
            }
        }
    }
}
