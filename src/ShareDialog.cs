/*
 * Presents a screenshot for saving or sharing, either of a single model, shown through its stored
 * icon, or of the world, shown as the watermarked texture itself. Each save or share action writes
 * watermarkTex as a PNG through saveScreenshot and records analytics events. It then hands the
 * file to the gallery or the native share sheet. When a model GameObject was given, the Facebook
 * button instead exports that object as a GLB for a 3D share. Closing destroys the dialog and runs
 * the optional close callback.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

using Gltf.Serialization;

public class ShareDialog : MonoBehaviour
{
    public Text titleText;

    public Image image;

    public GameObject worldButton;

    public Button shareFacebookButton;
    public Image shareFacebookButtonImage;
    public Sprite facebookNormalShareIcon;
    public Sprite facebook3DShareIcon;

    private ModelsManager.Model model;
    /// <summary>
    /// Passed unchanged to each model analytics event.
    /// </summary>
    private bool isNewModel;

    private Texture2D watermarkTex;

    /// <summary>
    /// When set, OnShareFacebookButtonClicked exports this object as a 3D file rather than sharing
    /// only the image.
    /// </summary>
    private GameObject modelGo;

    private Action closeCallback;

    public void Init(ModelsManager.Model model, bool isNewModel, Texture2D watermarkTex, GameObject modelGo = null, Action closeCallback = null)
    {
        this.model = model;
        this.isNewModel = isNewModel;
        this.watermarkTex = watermarkTex;

        this.modelGo = modelGo;

        this.closeCallback = closeCallback;

        // WORLD adds a model to the island, so it shows only when a model is shared.
        worldButton.SetActive(null != model);

        if(null != model)
        {
            shareFacebookButtonImage.sprite = facebook3DShareIcon;
            // A coroutine loads the thumbnail from the user model's icon file, so the image fills
            // in after Init returns.
            StartCoroutine(UtilsUnity.DownloadThumb(model.GetUserModelIconFileName(), image));
        }
        else
        {
            shareFacebookButtonImage.sprite = facebookNormalShareIcon;

            // The sprite covers the whole texture, with a centred pivot and 100 pixels per unit.
            Rect r = new Rect(0, 0, watermarkTex.width, watermarkTex.height);
            image.sprite = Sprite.Create(watermarkTex, r, new Vector2(0.5f, 0.5f), 100f);

            RectTransform imageTransform = image.GetComponent<RectTransform>();
            // For the world screenshot only, raises the image's bottom edge to 210 units above its
            // parent's bottom.
            imageTransform.offsetMin = new Vector2(imageTransform.offsetMin.x, 210f);

            LeanTween.alpha(image.GetComponent<RectTransform>(), 1f, 0.2f);
        }

        SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.PopupOpen);
    }

    public void OnSaveButtonClicked()
    {
        if(null != model) BOManager.GetInstance().OnModelEvent("ModelScreenshotSaved", model.id, isNewModel);
        else BOManager.GetInstance().OnWorldEvent("WorldScreenshotSaved", 1);

        // Saves to the gallery folder before closing. The pop-up is still created after Destroy is
        // called, because Unity destroys the object only at frame end.
        saveScreenshot(true);
        OnCloseButtonClicked();
        GameObject.Instantiate(Resources.Load<GameObject>("UI/PopupText")).GetComponent<PopupText>().Init("SAVED SUCCESSFULLY");
    }

    public void OnShareInstagramButtonClicked()
    {
        // A non-gallery save overwrites one fixed file, so every share hands the same path to the
        // share sheet.
        string path = saveScreenshot();
        if(null != model)
        {
            BOManager.GetInstance().OnModelEvent("ModelScreenshotShared", model.id, isNewModel);
        }
        else
        {
            BOManager.GetInstance().OnWorldEvent("WorldScreenshotShared", 1);
            EventsManager.GetInstance().OnEvent("ge_island_share", string.Empty, true);
        }
        EventsManager.GetInstance().OnEvent("share_used", "true", false);

        NativeShare.Share(string.Empty, path, string.Empty, string.Empty, "image/png", true, string.Empty);
        OnCloseButtonClicked();
    }

    public void OnShareFacebookButtonClicked()
    {
        string path = saveScreenshot();

        string shareText;
        if(null != model)
        {
            EventsManager.GetInstance().OnEvent("ge_share_fb_3d", model.id.ToString(), false);
            BOManager.GetInstance().OnModelEvent("fb_3d_share_used", model.id, isNewModel);

            shareText = "My cool " + GameManager.GetInstance().AppName + " model!";
        }
        else
        {
            BOManager.GetInstance().OnWorldEvent("world_share_used", 1);
            EventsManager.GetInstance().OnEvent("ge_island_share", string.Empty, true);

            shareText = "My cool " + GameManager.GetInstance().AppName + " farm!";
        }

        if(null != modelGo)
        {
            // The button stays disabled until the share callback returns, so a second tap cannot
            // start another export.
            shareFacebookButton.interactable = false;

            ProgressDialog dlg = GameObject.Instantiate(Resources.Load<GameObject>("UI/ProgressDialog")).GetComponent<ProgressDialog>();
            // The progress dialog is parented to this dialog, so destroying this dialog removes it
            // as well.
            dlg.Init("Sharing your 3D\nmodel with friends", transform);

            // Export writes VoxelModelToShare into persistentDataPath. The share call below reads
            // the .glb file of that name, so the two names must match.
            modelGo.Export(Application.persistentDataPath, "VoxelModelToShare", true,
                new ExportSettings(Newtonsoft.Json.Formatting.None, ImageFormat.JPG, false, Extensions.None));

            FBManager.GetInstance().ShareModelWithDialog(Path.Combine(Application.persistentDataPath, "VoxelModelToShare.glb"), path, shareText, (success, canceled) =>
            {
                // This dialog, and the progress dialog parented to it, may already be destroyed.
                if(null != shareFacebookButton) shareFacebookButton.interactable = true;
                if(null != dlg) Destroy(dlg.gameObject);

                // A cancel is only logged, and a failure is logged and also shows a message. A
                // success shows the success dialog and closes this dialog if it still exists.
                if(!success)
                {
                    if(canceled)
                    {
                        EventsManager.GetInstance().OnEvent("fb_3d_share_used_canceled", "true", false);
                        BOManager.GetInstance().OnModelEvent("fb_3d_share_used_canceled", model.id, isNewModel);
                    }
                    else
                    {
                        EventsManager.GetInstance().OnEvent("fb_3d_share_used_failed", "true", false);
                        BOManager.GetInstance().OnModelEvent("fb_3d_share_used_failed", model.id, isNewModel);

                        UtilsUnity.ShowMessageDialog("Something went wrong.");
                    }
                }
                else
                {
                    EventsManager.GetInstance().OnEvent("fb_3d_share_used_success", "true", false);
                    BOManager.GetInstance().OnModelEvent("fb_3d_share_used_success", model.id, isNewModel);

                    GameObject.Instantiate(Resources.Load<GameObject>("UI/FBShareSuccessDialog"));
                    if(null != this) OnCloseButtonClicked();
                }
            });
        }
        else
        {
            // Without a model object, the image and share text go to the native share sheet and
            // the dialog closes straight away.
            NativeShare.Share(shareText, path, string.Empty, string.Empty, "image/png", true, string.Empty);

            OnCloseButtonClicked();
        }
    }

    public void OnWorldButtonClicked()
    {
        // This is reachable only with a model, because Init hides the button otherwise.
        BOManager.GetInstance().OnModelEvent("ModelAddedToWorldFromShareDialog", model.id, isNewModel);

        GameManager.GetInstance().ShowWorld(model, false);
        OnCloseButtonClicked();
    }

    public void OnCloseButtonClicked()
    {
        SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.PopupClose);

        // Destroy takes effect at the end of the frame, so the callback runs while this dialog
        // still exists.
        Destroy(gameObject);
        if(null != closeCallback) closeCallback();
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
            OnCloseButtonClicked();
    }

    private string saveScreenshot(bool toGalleryFlag = false)
    {
        // Gallery saves are named from local time down to the second, so a second save within the
        // same second overwrites the first.
        string filename = System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".png";
        string dirPath;
        if(toGalleryFlag)
        {
            // Gallery saves go to a folder named after the app under a fixed Android camera path.
            // Other saves use a single fixed name in persistentDataPath.
            dirPath = "/mnt/sdcard/DCIM/Camera/" + GameManager.GetInstance().AppName;
        }
        else
        {
            dirPath = Application.persistentDataPath;
            filename = "screenshot.png";
        }
        // Creates the folder on first use.
        if(!Directory.Exists(dirPath)) Directory.CreateDirectory(dirPath);

        string path = Path.Combine(dirPath, filename);

        // Encode texture into PNG
        byte[] bytes = watermarkTex.EncodeToPNG();
        // WriteAllBytes replaces any file already at the path.
        System.IO.File.WriteAllBytes(path, bytes);

        // Asks Android's MediaScannerConnection to index the new file as image/png so gallery apps
        // list it. These Java calls work only in an Android player.
        var unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        var unityActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
        var Scanner = new AndroidJavaClass("android.media.MediaScannerConnection");
        Scanner.CallStatic("scanFile",unityActivity, new string[]{path},new string[]{"image/png"}, null);

        return path;
    }
}
