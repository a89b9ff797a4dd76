// Stand-ins for the device plug-ins NativeShare, InAppBrowser and Vibration: each logs what it is asked.
using UnityEngine;

public static class NativeShare
{
    public static void Share(string body, string filePath, string url, string subject, string mimeType, bool chooser, string chooserText)
    {
        Debug.Log("NativeShare: Share \"" + body + "\" " + filePath + " " + mimeType + (string.IsNullOrEmpty(url) ? "" : " " + url));
    }
}

public static class InAppBrowser
{
    public static void OpenURL(string url)
    {
        Debug.Log("InAppBrowser: OpenURL " + url);
        Application.OpenURL(url);
    }
}

public static class Vibration
{
    public static void Vibrate(long milliseconds)
    {
        Debug.Log("Vibration: Vibrate " + milliseconds + " ms");
    }
}
