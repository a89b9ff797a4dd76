// Stand-in for the AppsFlyer SDK: logs its settings and events.
using System.Collections.Generic;
using UnityEngine;

public static class AppsFlyer
{
    public static void setIsDebug(bool debug)
    {
        Debug.Log("AppsFlyer: setIsDebug " + debug);
    }

    public static void setAppID(string appId)
    {
        Debug.Log("AppsFlyer: setAppID " + appId);
    }

    public static void init(string devKey)
    {
        Debug.Log("AppsFlyer: init " + devKey);
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        Debug.Log("AppsFlyer: trackRichEvent " + eventName + " " + ServiceLog.Pairs(eventValues));
    }
}
