/*
 * Downloads an XML list of ads from the game's domain and builds an Ad for each entry. Each Ad
 * keeps its view count and last view time in ZPlayerPrefs under keys built from its id. The
 * manager keeps at most one prepared ad per AdType in pendingAds. initNextAd picks the ad left
 * unseen longest that is still eligible and prepares its dialog. ShowPendingAd shows it and drops
 * it from pendingAds. When the dialog ends, OnViewEnded routes back through onViewEnded to prepare
 * the next ad of the same type. Init has to succeed before any preparation can happen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AdsDataManager
{
	public class Ad
	{
		public enum MediaType
		{
			Image = 1,
			Video
		}

		public enum AdType
		{
			None = 0,
			Normal,
			StartupPopup
		}

		public int id;
		public string mediaUrl;
		public string url;
		public int minSecondsToView = 5;
		public int viewsAmount = 1;
		public int cooldownIntervalMinutes = 1;
		public MediaType mediaType = MediaType.Image;
		public AdType adType;
		public bool dontShowAgainAfterClick = true;

		private int viewsCount;
		public DateTime? lastViewTime;

		private AdDialog adDialog;

		public Ad(int id, XMLNode n)
		{
			this.id = id;

			// Media Url
			UtilsUnity.GetXmlAttr(n, "mediaUrl", out mediaUrl, "Missing field in ad " + id + ":");
			if (mediaUrl.IndexOf("http://", StringComparison.OrdinalIgnoreCase) == -1 && mediaUrl.IndexOf ("https://", StringComparison.OrdinalIgnoreCase) == -1)
			{
				mediaUrl = "http://" + mediaUrl;
			}

			// Url
			UtilsUnity.GetXmlAttr(n, "url", out url, "Missing field in ad " + id + ":");
			if (url.IndexOf("http://", StringComparison.OrdinalIgnoreCase) == -1 && url.IndexOf ("https://", StringComparison.OrdinalIgnoreCase) == -1)
			{
				url = "http://" + url;
			}

			// Min Seconds To View
			UtilsUnity.GetXmlAttr(n, "minSecondsToView", out minSecondsToView, "Missing field in ad " + id + ":");

			// View Amount
			UtilsUnity.GetXmlAttr(n, "viewsAmount",  out viewsAmount, "Missing field in ad " + id + ":");

			// Cooldown Interval Minutes
			UtilsUnity.GetXmlAttr(n, "cooldownIntervalMinutes", out cooldownIntervalMinutes, "Missing field in ad " + id + ":");
			
			// Media Type
			if (n.attributes.ContainsKey("mediaType"))
			{
				// Unrecognised text makes Enum.Parse throw, which Init's catch reports together
				// with the entry number.
				mediaType = (MediaType) Enum.Parse(typeof(MediaType), n.attributes["mediaType"]);
			}

			// AdType
			if (n.attributes.ContainsKey("adType"))
			{
				adType = (AdType) Enum.Parse(typeof(AdType), n.attributes["adType"]);
			}

			if (n.attributes.ContainsKey("dontShowAgainAfterClick"))
			{
				// Only the value 1 turns the flag on; any other integer turns it off, and
				// non-numeric text throws.
				dontShowAgainAfterClick = int.Parse(n.attributes["dontShowAgainAfterClick"]) == 1;
			}

			// Views Count
			if (ZPlayerPrefs.HasKey("ad" + id + "ViewsCount"))
			{
				viewsCount = ZPlayerPrefs.GetInt ("ad" + id + "ViewsCount");
			}

			// Last View Time
			lastViewTime = UtilsUnity.GetDateTimeFromPlayerPrefs("ad" + id + "LastViewTime");
		}

		public void ResetViewsData()
		{
			ZPlayerPrefs.DeleteKey("ad" + id + "ViewsCount");
			ZPlayerPrefs.DeleteKey("ad" + id + "LastViewTime");
			viewsCount = 0;
			lastViewTime = null;
		}

		public void OnView()
		{
			// The time is stored as DateTime.ToBinary text under the same key the constructor
			// reads back.
			lastViewTime = DateTime.Now;
			ZPlayerPrefs.SetString("ad" + id + "LastViewTime", lastViewTime.Value.ToBinary().ToString());
			++viewsCount;
			ZPlayerPrefs.SetInt("ad" + id + "ViewsCount", viewsCount);
			BOManager.GetInstance().OnAdView(id);
		}

		public void OnClick()
		{
			log("OnClick " + id);

			// Setting viewsCount to viewsAmount keeps IsPendingView false until ResetViewsData
			// deletes the keys.
			if (dontShowAgainAfterClick)
			{
				lastViewTime = DateTime.Now;
				ZPlayerPrefs.SetString ("ad" + id + "LastViewTime", lastViewTime.Value.ToBinary ().ToString ());
				viewsCount = viewsAmount;
				ZPlayerPrefs.SetInt ("ad" + id + "ViewsCount", viewsCount);
			}

			BOManager.GetInstance().OnAdClick(id);
		}

		public bool IsPendingView()
		{
			// With viewsAmount 3, viewsCount 2, a 1-minute cooldown and a last view 30 seconds
			// ago, this returns false until 60 seconds have passed.
			return viewsCount < viewsAmount && (lastViewTime == null || ((DateTime.Now - lastViewTime.Value).TotalMinutes >= cooldownIntervalMinutes));
		}

		/// <summary>
		/// Every call instantiates a fresh dialog and overwrites the reference, so initNextAd
		/// releases the previously pending ad first.
		/// </summary>
		public void Prepare(bool showOnReady)
		{
			adDialog = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("UI/AdDialog")).GetComponent<AdDialog>();
			adDialog.Init(this, showOnReady);
		}

		public bool IsReady()
		{
			return null != adDialog && adDialog.IsReady();
		}

		public void Show()
		{
			adDialog.Show();
		}

		/// <summary>
		/// Drops a prepared dialog that was never shown.
		/// </summary>
		public void ReleasePrepared()
		{
			if (null != adDialog)
			{
				UnityEngine.Object.Destroy(adDialog.gameObject);
				adDialog = null;
			}
		}

		/// <summary>
		/// Clearing the reference makes IsReady false before the manager prepares the next ad of
		/// this ad's type.
		/// </summary>
		public void OnViewEnded()
		{
			adDialog = null;
			AdsDataManager.GetInstance().onViewEnded(this);
		}

		/// <summary>
		/// Never-viewed ads sort before viewed ones, and viewed ones oldest first, so an ascending
		/// sort puts the longest-unseen ad first.
		/// </summary>
		public int CompareLastViewDateTo(Ad other)
		{
			int res = 0;
			if (!lastViewTime.HasValue && !other.lastViewTime.HasValue)
			{
				res = 0;
			}
			else if (!lastViewTime.HasValue)
			{
				res = -1;
			}
			else if (!other.lastViewTime.HasValue)
			{
				res = 1;
			}
			else
			{
				res = lastViewTime.Value.CompareTo (other.lastViewTime.Value);
			}
			return res;
		}
	}

	/// <summary>
	/// ads is keyed by id for duplicate detection, and adsList holds the same ads in the order
	/// initNextAd sorts them.
	/// </summary>
	private Dictionary<int, AdsDataManager.Ad> ads = new Dictionary<int, AdsDataManager.Ad>();
	private List<AdsDataManager.Ad> adsList;
	private Dictionary<AdsDataManager.Ad.AdType, AdsDataManager.Ad> pendingAds = new Dictionary<AdsDataManager.Ad.AdType, AdsDataManager.Ad> ();

	public AdsDataManager()
	{
		
	}

	public static AdsDataManager GetInstance()
	{
		if (instance == null)
		{
			instance = new AdsDataManager();
		}

		return instance;
	}

	public IEnumerator Init()
	{
		string url = GameManager.GetInstance().Domain + "/Ads.xml";
		WWW www = new WWW(url);

		// Init is a coroutine and must run through StartCoroutine; it resumes here once the
		// download finishes.
		yield return www;

		if (string.IsNullOrEmpty(www.error))
		{
			ads.Clear();

			string xmlText = www.text;
			int line = 0;

			try
			{
				XMLReader reader = new XMLReader();
				// When the first child is the "?xml" declaration, the ad entries sit one level
				// deeper, under that node.
				XMLNode adsNode = (XMLNode)reader.read(xmlText).children[0];
				if (adsNode.tagName == "?xml")
				{
					adsNode = (XMLNode)((XMLNode)(reader.read(xmlText).children[0])).children[0];
				}

				foreach (XMLNode n in adsNode.children)
				{
					// line counts processed entries from 1. A throw before adsList is assigned on
					// a first load leaves adsList null.
					++line;

					// Id
					int id = int.Parse(n.attributes["id"]);

					// Create ad
					if (!ads.ContainsKey(id))
					{
						ads.Add(id, new AdsDataManager.Ad(id, n));
					}
					else
					{
						Debug.Log("Duplicate ad with id: " + id);
					}
				}

				adsList = new List<Ad>(ads.Values);

				// Both types are prepared with showOnReady false and wait for ShowPendingAd.
				initNextAd(AdsDataManager.Ad.AdType.Normal);
				initNextAd(AdsDataManager.Ad.AdType.StartupPopup);
			}
			catch (System.Exception e)
			{
				Debug.Log("Filed to load ads.xml at line " + line + " (" + e.Message + ")");
			}
		}
		else
		{
			Debug.Log("Failed to download ads.xml: " + www.error);
		}
	}

	public void ResetViewsData()
	{
		// Before a successful load there are no ads to reset.
		if (null == adsList)
		{
			return;
		}

		foreach (AdsDataManager.Ad ad in adsList)
		{
			ad.ResetViewsData();
		}

		// Only the Normal type is prepared again here; the StartupPopup slot keeps what it holds.
		initNextAd (AdsDataManager.Ad.AdType.Normal);
	}

	public int GetAdsCount()
	{
		return ads.Count;
	}

	public bool HasPendingAd(AdsDataManager.Ad.AdType adType)
	{
		if (pendingAds.ContainsKey (adType)) {
			return pendingAds [adType] != null && pendingAds[adType].IsReady ();
		} else {
			return false;
		}
	}

	public bool ShowPendingAd(AdsDataManager.Ad.AdType adType)
	{
		// The entry is removed right after Show, so the initNextAd that follows OnViewEnded does
		// not release the dialog being shown.
		if (pendingAds.ContainsKey (adType) && pendingAds [adType].IsReady ()) {
			pendingAds [adType].Show ();
			pendingAds.Remove (adType);
			return true;
		} else {
			return false;
		}
	}

	private void onViewEnded(Ad ad)
	{
		initNextAd (ad.adType);
	}

	private void initNextAd(AdsDataManager.Ad.AdType adType)
	{
		// Removed first so the Add below cannot throw on an existing key. The ad still pending
		// was never shown, so its prepared dialog goes with it.
		if (pendingAds.ContainsKey (adType))
		{
			pendingAds [adType].ReleasePrepared ();
			pendingAds.Remove (adType);
		}

		// List.Sort is unstable, so ads with equal last view times, such as several never-viewed
		// ones, can come out in any order.
		adsList.Sort (delegate(Ad a, Ad b) {
			return a.CompareLastViewDateTo(b);
		});

		foreach (AdsDataManager.Ad ad in adsList)
		{
			// When no ad of the type is eligible, the type stays absent and HasPendingAd returns
			// false.
			if (ad.adType == adType && ad.IsPendingView ())
			{
				ad.Prepare (false);
				pendingAds.Add (adType, ad);
				break;
			}
		}
	}

	private static AdsDataManager instance = null;
	private static void log(string log)
	{
		Debug.Log ("AdsDataManager: " + log);
		DevDialog.GetInstance().AddTextLine("AdsDataManager: " + log);
	}
}
