/*
 * Shows a subscription offer pop-up and keeps a single live instance, which GetInstance returns.
 * Init picks the logo, title and description for the offer type and fills the info text with
 * clickable links. When Init is given a model, it replaces the logo with a 3D voxel preview and
 * hides the home or world view behind the dialog. Scrolling the info text shrinks the logo, and
 * tapping a link opens it in the in-app browser. Each purchase or restore button passes the
 * request to IAPManager and closes the dialog at once; closing shows again whichever view
 * initModel hid.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class PurchaseDialog : MonoBehaviour, IPointerClickHandler
{
    public enum Type { None, UnlockEverything, YouDeserve, Amazing }

    /// <summary>
    /// Awake sets this and Destroy clears it. It is null whenever no dialog is open, so callers of
    /// GetInstance must check for null.
    /// </summary>
    private static PurchaseDialog instance = null;

    public RectTransform actionPanel;

    public RectTransform viewport;
    public RectTransform content;

    public GameObject voxelModelUIPrefab;

    public Image logoImage;

    public Text titleText;
    public Text descText;
    public TextMeshProUGUI infoText;

    public ScrollRect scrollRect;
    public GameObject arrowUp;
    public GameObject arrowDown;

    /// <summary>
    /// True once the info text has been scrolled away from its top. It stops the logo tween from
    /// restarting on every scroll event.
    /// </summary>
    private bool infoScrolledFlag = false;

    /// <summary>
    /// Non-null only when Init received a model. It decides whether the voxel preview is built and
    /// whether closing shows the home or world view again.
    /// </summary>
    private ModelsManager.Model model = null;

    private VoxelModelUI voxelModel;

    public static PurchaseDialog GetInstance() { return instance; }

    void Awake()
	{
        // A second dialog replaces the first: the older object is destroyed and the new one
        // becomes the instance.
        if(null != instance)
        {
            Debug.Log("Only one instance of PurchaseDialog is allowed!");
            Destroy(instance.gameObject);
        }
        instance = this;
    }

	public void Init(Type type, ModelsManager.Model model = null)
    {
        this.model = model;


        string titleMessage = "You deserve\nto go Premium";
        string descMessage = "Try it free now!\nUnlock tons of models\nand options.";

        // These defaults stand for Type.None, and each named type overrides all three values.
        AssetsManager.LogoType logoType = AssetsManager.LogoType.Unicorn;
        if(type == Type.Amazing)
        {
            logoType = AssetsManager.LogoType.Unicorn;

            titleMessage = "AMAZING!";
            descMessage = "Now try free,\n7 days Premium!\nUnlock tons of models\nand options.";
        }
        else if(type == Type.YouDeserve)
        {
            logoType = AssetsManager.LogoType.Star;

            titleMessage = "FREE PREMIUM";
            descMessage = "You deserve to go Premium, try it for free now! Unlock tons of models and options.";
        }
        else if(type == Type.UnlockEverything)
        {
            logoType = AssetsManager.LogoType.Monkey;

            titleMessage = "GET EVERY\nMODEL NOW";
            descMessage = "Unlock everything the app\nhas to offer.\n" +
                "Tons of models, free coloring.\n" +
                "Remove ads and watermark";
        }

        // The enum value indexes the manager's logo sprite array. A value past the end of the
        // array falls back to the first sprite.
        if((int)logoType < AssetsManager.GetInstance().logoImages.Length) logoImage.sprite = AssetsManager.GetInstance().logoImages[(int)logoType];
        else
        {
            Debug.Log("None existing logoType: " + logoType);
            logoImage.sprite = AssetsManager.GetInstance().logoImages[0];
        }

        // The English strings are lookup keys for LocalizationManager, so editing their wording
        // changes which translation is found.
        this.titleText.text = LocalizationManager.Get(titleMessage);
        this.descText.text = LocalizationManager.Get(descMessage);

        infoText.text = "You can subscribe for unlimited access to Voxel Island content.\n" +
            "The subscriptions are $4.99 weekly, $12.99 monthly, $49.99 yearly.\n" +
            "You'll be able to access unlimited coloring pages for the duration of your subscription and use it without ads.\n" +
            "Payment will be charged to your Google Play Account at confirmation of the purchase.\n" +
            "Subscription automatically renews unless auto-renew is turned off at least 24-hours before the end of the current period.\n" +
            "The account will be charged for renewal within 24-hours prior to the end of the chosen period at the current subscription price.\n" +
            "Subscriptions may be managed by the user and auto-renewal may be turned off by going to the user's Account Settings after purchase.\n" +
            "No cancellation of the current subscription is allowed during the active subscription period.\n" +
            "Any unused portion of a free trial period, if offered, will be forfeited when the user purchases a subscription to that content.\n\n";
        // The link tag's ID is what OnPointerClick reads back and opens, so the ID, not the
        // visible text, must hold the address.
        infoText.text += "Terms of Service\n<#0024FF><u><link=\"https://www.voxelstudio.example/Terms.htm\">https://www.voxelstudio.example/Terms.htm</link></u></color>\n\n";
        infoText.text += "Privacy Policy\n<#0024FF><u><link=\"https://www.voxelstudio.example/PrivacyPolicy.htm\">https://www.voxelstudio.example/PrivacyPolicy.htm</link></u></color>";

        // This runs after the texts are set. initModel hides the logo sprite and hangs the model
        // beneath it.
        if(null != model) initModel();

        SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.PopupOpen);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // FindIntersectingLink returns -1 when the pointer is over no link; otherwise it returns
        // an index into textInfo.linkInfo.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(infoText, eventData.position, eventData.pressEventCamera);
        if(linkIndex == -1)
        {
            return; // was not a link
        }
    
        TMP_LinkInfo linkInfo = infoText.textInfo.linkInfo[linkIndex];

        string linkId = linkInfo.GetLinkID();

        if(linkId != string.Empty)
        {
            InAppBrowser.OpenURL(linkId);
        }
    }

    public void OnScrollRectValueChanged()
    { 
        // A vertical normalized position of 1 is the top of the text. Below 0.975 the logo shrinks
        // to 70% over 0.25 s, and back above it the logo returns to full size over 0.35 s. Each
        // branch runs only when the flag changes, and cancel stops any running tween before the
        // new one starts.
        if(!infoScrolledFlag && scrollRect.verticalNormalizedPosition <= 0.975f)
        {
            infoScrolledFlag = true;

            LeanTween.cancel(logoImage.gameObject);
            LeanTween.scale(logoImage.gameObject, Vector3.one * 0.7f, 0.25f).setEase(LeanTweenType.easeInOutQuad);
        }
        else if(infoScrolledFlag && scrollRect.verticalNormalizedPosition > 0.975f)
        {
            infoScrolledFlag = false;

            LeanTween.cancel(logoImage.gameObject);
            LeanTween.scale(logoImage.gameObject, Vector3.one, 0.35f).setEase(LeanTweenType.easeInOutQuad);
        }
        // The down arrow is shown only while the view is near the top, as a hint that more text
        // follows.
        arrowDown.SetActive(!infoScrolledFlag);
        arrowUp.SetActive(false);   
    }

    /// <summary>
    /// IAPManager carries out the purchase; the dialog closes at once without waiting for the
    /// result.
    /// </summary>
    public void OnWeekButtonClicked()
    {
        IAPManager.GetInstance().BuySubscriptionWeek();
        OnCloseButtonClicked();
    }

    public void OnMonthButtonClicked()
    {
        IAPManager.GetInstance().BuySubscriptionMonth();
        OnCloseButtonClicked();
    }

    public void OnYearButtonClicked()
    {
        IAPManager.GetInstance().BuySubscriptionYear();
        OnCloseButtonClicked();
    }

    public void OnRestoreButtonClicked()
    {
        IAPManager.GetInstance().RestorePurchases();
        OnCloseButtonClicked();
    }

    public void OnCloseButtonClicked()
    {
        SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.PopupClose);

        // Only a dialog that built a model preview hid a view in initModel, so only then is a view
        // shown again. As in initModel, the home dialog takes priority over the world.
        if(null != model)
        {
            if(null != HomeDialog.GetInstance()) HomeDialog.GetInstance().Show(true);
            else WorldManager.GetInstance().Show(true);
        }

        Destroy();
    }

    public void Destroy()
    {
        // Clearing the static first makes GetInstance return null at once, even though Unity
        // removes the object only at the end of the frame.
        instance = null;
        Destroy(gameObject);
    }

    private void initModel()
    {
        if(null != HomeDialog.GetInstance())
            HomeDialog.GetInstance().Show(false);

        else WorldManager.GetInstance().Show(false);

        Canvas canvas = GetComponent<Canvas>();
        // Screen-space camera mode at 50 units from the main camera lets that camera draw the 3D
        // model parented inside this canvas.
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = Camera.main;
        canvas.planeDistance = 50f;

        // Moves the viewport's top edge down to 475 units below its parent's top, leaving room
        // above the info text for the model.
        viewport.offsetMax = new Vector2(viewport.offsetMax.x, -475f);

        voxelModel = GameObject.Instantiate(voxelModelUIPrefab).GetComponent<VoxelModelUI>();
        voxelModel.transform.SetParent(logoImage.transform);
        voxelModel.transform.localRotation = Quaternion.identity;
        // Scale and position are in the logo's local units: ten times its size, and 350 below its
        // centre.
        voxelModel.transform.localScale = Vector3.one * 10f;
        voxelModel.transform.localPosition = new Vector3(0f, -350f, -200f);

        voxelModel.Init(model, onModelMouseDown);

        // Disabling only the Image component hides the logo sprite, while the model parented under
        // it stays visible.
        logoImage.enabled = false;
    }
    private void onModelMouseDown(bool down)
    { 
        // While the model reports a press, the scroll rect is disabled, so dragging the model does
        // not also scroll the info text.
        scrollRect.enabled = !down;
    }

    void Update()
    {
        // In Unity, the Android back button also arrives as Escape, so it closes the dialog the
        // same way the close button does.
        if(Input.GetKeyDown(KeyCode.Escape))
            OnCloseButtonClicked();
    }
}
