/*
 * Fans each game event out to the two manager singletons it calls, and echoes a line to DevDialog
 * first. Purchases may also go to GuruTraff, and generic events may also go to BOManager.
 */
using System;
using GuruTraffSDK;

public class EventsManager
{
	private static EventsManager instance = null;

	public EventsManager()
	{

	}

	public static EventsManager GetInstance()
	{
		if (instance == null)
		{
			instance = new EventsManager();
		}
		
		return instance;
	}

	public void OnProductPurchased(double price, string productId, string eventName)
	{
		DevDialog.GetInstance().AddTextLine("EventsManager.OnProductPurchased: " + eventName);
		
		AppsFlyerManager.GetInstance().OnProductPurchased(price, productId, eventName);
		FBManager.GetInstance().OnProductPurchased(price, productId, eventName);
		
		// The GuruTraff report depends on the AdsManager flag, and its currency is always fixed to
		// "USD".
		if(AdsManager.GetInstance().useGuruTraff)
		{
			GuruTraff.Purchase(price, "USD", productId, null);
		}
	}

	public void OnTutorialOpened(TutorialsManager.Type type)
	{
		DevDialog.GetInstance().AddTextLine("EventsManager.OnTutorialOpened: " + type);
		
		AppsFlyerManager.GetInstance().OnTutorialOpened(type);
		FBManager.GetInstance().OnTutorialOpened(type);
	}

	public void OnEvent(string name, string value, bool sendToBoToo = false)
	{
		// A null or empty value becomes "true", so flag-style events can be sent with just a name.
		if (string.IsNullOrEmpty(value))
		{
			value = "true";
		}

        DevDialog.GetInstance().AddTextLine("EventsManager.OnEvent: " + name + ", " + value);
		
		AppsFlyerManager.GetInstance().OnEvent(name, value);
		FBManager.GetInstance().OnEvent(name, value);

        // BOManager gets the event only when the caller opts in, because the parameter defaults to
        // false.
        if (sendToBoToo)
        {
            BOManager.GetInstance().OnEventFromEventsManager(name, value);
        }
	}
}
