using System.Collections.Generic;
using DevToDev.Analytics;

/// <summary>
/// Back-office event sink: every event is written to the dev log and sent to DevToDev as a custom
/// event.
/// </summary>
public class BOManager
{
    private static BOManager instance = null;

    public static BOManager GetInstance()
    {
        if (instance == null)
        {
            instance = new BOManager();
        }

        return instance;
    }

    public void OnAppLoaded()
    {
        sendEvent("AppLoaded", null);
    }

    public void OnModelEvent(string name, int modelId, bool isNew)
    {
        sendEvent(name, new Dictionary<string, string> { { "modelId", modelId.ToString() }, { "isNew", isNew ? "1" : "0" } });
    }

    public void OnWorldEvent(string name, int worldId)
    {
        sendEvent(name, new Dictionary<string, string> { { "worldId", worldId.ToString() } });
    }

    public void OnEventFromEventsManager(string name, string value)
    {
        sendEvent(name, new Dictionary<string, string> { { "value", value } });
    }

    public void OnAdView(int id)
    {
        sendEvent("AdView", new Dictionary<string, string> { { "adId", id.ToString() } });
    }

    public void OnAdClick(int id)
    {
        sendEvent("AdClick", new Dictionary<string, string> { { "adId", id.ToString() } });
    }

    public void OnTutorialOpened(TutorialsManager.Type type)
    {
        sendEvent("TutorialOpened", new Dictionary<string, string> { { "type", type.ToString() } });
    }

    private void sendEvent(string name, Dictionary<string, string> parameters)
    {
        string line = "BOManager: " + name;
        if (null != parameters)
        {
            foreach (KeyValuePair<string, string> parameter in parameters)
            {
                line += ", " + parameter.Key + "=" + parameter.Value;
            }
        }
        DevDialog.GetInstance().AddTextLine(line);
        DTDAnalytics.CustomEvent(name, parameters);
    }
}
