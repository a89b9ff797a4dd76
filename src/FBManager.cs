/*
 * Logs analytics events and shares 3D model files through the Facebook SDK from one scene object.
 * Awake keeps the first instance as the singleton and either initializes or activates the SDK.
 * ShareModel gets publish_actions permission if needed, uploads the model and screenshot to
 * me/asset3Ds, then posts the returned id to me/feed. ShareModelWithDialog uploads the model to
 * the game's own server and opens a share dialog for the returned link. Both paths keep their
 * inputs in shared fields, so a new share call replaces the pending call's files, text and
 * callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook;
using Facebook.Unity;
using SimpleJSON;
using System;
using System.Linq;
using System.IO;
using System.Security.Cryptography;

public class FBManager: MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so GetInstance returns null until the first FBManager has woken.
    /// </summary>
    private static FBManager instance = null;

    private string shareModelFile;
    private string shareScreenshot;
    private string shareText;
    /// <summary>
    /// The first flag means success and the second means cancelled. Only shareLinkCallback ever
    /// passes true as the second flag.
    /// </summary>
    private Action<bool, bool> shareCallback;

    /// <summary>
    /// The event logging methods return early when this is false. Nothing in this class sets it.
    /// </summary>
    public bool isInit = true;

    public static FBManager GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        // A later copy destroys its own GameObject, and returning stops it from calling Init a
        // second time.
        if (null != instance)
        {
            Debug.Log("Only one instance of FBManager is allowed!");
            Destroy(gameObject);
            return;
        }
        instance = this;

        // When the SDK is already initialized, the app is activated at once. Otherwise
        // initCallback activates it after Init finishes.
        if (!FB.IsInitialized)
        {
            FB.Init(initCallback , onHideUnity);
        }
        else
        {
            FB.ActivateApp();
        }
    }

    private void onHideUnity(bool isGameShown)
    {
        
    }

    public void OnProductPurchased(double price, string productId, string eventName)
    {
        if (!isInit) return;

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("currency", "USD");
        // Invariant culture keeps the decimal point fixed, so 1.99 becomes "1.99" rather than
        // "1,99" under comma-decimal locales.
        parameters.Add("revenue", price.ToString(System.Globalization.CultureInfo.InvariantCulture));
        parameters.Add("product_id", productId);

        // The price, cast to float?, is the event's value to sum. The revenue parameter carries
        // the same amount as text.
        FB.LogAppEvent(
            eventName,
            (float?) price,
            parameters
        );
    }
    
    public void OnTutorialOpened(TutorialsManager.Type type)
    {
        if (!isInit) return;

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("tutorial", type.ToString());

        FB.LogAppEvent(
            "complete_tutorial",
            null,
            parameters
        );
    }

    public void OnEvent(string name, string value)

    {
        if (!isInit) return;

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("value", value);

        FB.LogAppEvent(
            name,
            null,
            parameters
        );
    }

    public void ShareModelWithDialog(string shareModelFile, string shareScreenshot, string shareText, Action<bool, bool> shareCallback)
    {
        this.shareCallback = shareCallback;
        this.shareModelFile = shareModelFile;
        this.shareScreenshot = shareScreenshot;
        this.shareText = shareText;

        StartCoroutine(uploadModelToServer());
    }

    public void ShareModel(string shareModelFile, string shareScreenshot, string shareText, Action<bool, bool> shareCallback)
    {
        this.shareCallback = shareCallback;
        this.shareModelFile = shareModelFile;
        this.shareScreenshot = shareScreenshot;
        this.shareText = shareText;

        // Short-circuit evaluation means the token's permissions are only read when a user is
        // logged in.
        if (!FB.IsLoggedIn || !AccessToken.CurrentAccessToken.Permissions.Contains ("publish_actions"))
        {
            List<string> publishPermissions = new List<string>() {"publish_actions"};
            // The share continues in shareLoginCallback once the login dialog returns.
            FB.LogInWithPublishPermissions(publishPermissions, shareLoginCallback);
        }
        else
        {
            shareModel();
        }
    }
    private void initCallback()
    {
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
        }
        else
        {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    private void shareLoginCallback(ILoginResult result)
    {
        // The login result alone is not enough. A token must have been granted (a cancelled or
        // failed login leaves none), and it must include publish_actions before posting.
        if (result != null && null != AccessToken.CurrentAccessToken && AccessToken.CurrentAccessToken.Permissions.Contains ("publish_actions"))
        {
            shareModel();
        }
        else
        {
            Debug.Log("shareLoginCallback failed.");
            shareCallback(false, false);
        }
    }

    private void uploadModel()
    {
    }

    private void shareModel()
    {
        // Both files are read fully into memory. Their paths also serve as the file names in the
        // upload form.
        byte[] bufferModelFile = File.ReadAllBytes(shareModelFile);
        byte[] bufferScreenshot = File.ReadAllBytes(shareScreenshot);

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddBinaryData("file", bufferModelFile, shareModelFile);
        wwwForm.AddBinaryData("fallback_image", bufferScreenshot, shareScreenshot);
        wwwForm.AddField("message", shareText);
        
        // The response is handled by feedShareUploadCallback, which starts the second request.
        FB.API("me/asset3Ds", HttpMethod.POST, feedShareUploadCallback, wwwForm);
    }

    private void feedShareUploadCallback(IResult result)
    {
        if (result != null && string.IsNullOrEmpty(result.Error))
        {
            JSONNode json = JSON.Parse(result.RawResult);

            // A response without an id ends the share as a failure.
            if (null == json["id"])
            {
                Debug.Log("feedShareUpload response id is null.");
                shareCallback(false, false);
            }
            else
            {
                string id = json["id"];

                WWWForm wwwForm = new WWWForm();
                // The second request attaches the uploaded asset to a feed post together with a
                // fixed link.
                wwwForm.AddField("asset3d_id", id);
                wwwForm.AddField("link", "https://social.example/game-page");
                FB.API("me/feed", HttpMethod.POST, feedShareCallback, wwwForm);
            }
        }
        else
        {
            if (result != null) Debug.Log("feedShareUpload failed: " + result.Error);
            else Debug.Log("feedShareUpload failed.");
            shareCallback(false, false);
        }
    }

    private void feedShareCallback(IResult result)
    {
        if (result != null && string.IsNullOrEmpty(result.Error))
        {
            shareCallback(true, false);
        }
        else
        {
            if (result != null) Debug.Log("feedShare failed: " + result.Error);
            else Debug.Log("feedShare failed.");
            shareCallback(false, false);
        }
    }

    IEnumerator uploadModelToServer()
    {
        // Only the model file and the device identifier are sent on this path. The screenshot and
        // share text are not used here.
        byte[] fileBytes = File.ReadAllBytes(shareModelFile);
        
        WWWForm form = new WWWForm();
        form.AddField("uid", SystemInfo.deviceUniqueIdentifier);
        form.AddBinaryData("file", fileBytes, shareModelFile, "application/octet-stream");

        WWW www = new WWW(GameManager.GetInstance().Domain + "/fb_posts/upload.php", form);
        // The coroutine resumes on a later frame once the request has completed.
        yield return www;

        if (www.error != null)
        {
            Debug.Log(www.error);
            shareCallback(false, false);
        }
        else
        {
            Debug.Log(www.text);

            JSONNode json = JSON.Parse(www.text);

            // The server must return success equal to 1. A missing field or any other value, such
            // as 0, reports failure and logs the server's error field.
            if (null == json["success"] || 1 != json["success"].AsInt)
            {           
                Debug.Log("uploadModelToServer failed: " + (string)json["error"]);
                shareCallback(false, false);
            }
            else
            {
                // The link is relative. For example, "abc.html" becomes Domain +
                // "/fb_posts/abc.html" in the URI below.
                string link = json["link"];

                Debug.Log("uploadModelToServer response link: " + GameManager.GetInstance().Domain + "/fb_posts/" + link);

                // The dialog's title is built from the app name, with an empty description and no
                // photo. The outcome arrives in shareLinkCallback.
                FB.ShareLink (
                    new System.Uri(GameManager.GetInstance().Domain + "/fb_posts/" + link),
                    "My cool " + GameManager.GetInstance().AppName + " model!",
                    string.Empty,
                    null,
                    shareLinkCallback
                );
            }
        }
    }

    /// <summary>
    /// The dialog outcome is mapped onto the two flags: a cancel is checked before an error.
    /// </summary>
    private void shareLinkCallback(IShareResult result)
    {
        Debug.Log("shareLinkCallback: " + result.ToString());

        // Cancel is reported as (false, true) and an error as (false, false). Every other result
        // is passed on as a success.
        if (result.Cancelled)
        {
            shareCallback(false, true);
        }
        else if (!string.IsNullOrEmpty(result.Error))
        {
            shareCallback(false, false);
        }
        else
        {
            shareCallback(true, false);
        }
    }
}
