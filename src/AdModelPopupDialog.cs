/*
 * Shows a popup that offers a rewarded video or the unlock-everything purchase, and can also show
 * a 3D preview of one model. Init stores the reward callback and the model. When a model is given,
 * initModel hides the home panel, or the world view if there is no home dialog, and places a voxel
 * preview over the logo. All three buttons leave through close, which shows that hidden panel
 * again only when a model was passed; Destroy then clears the singleton and removes the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdModelPopupDialog : MonoBehaviour
{
    // Singleton instance.
    private static AdModelPopupDialog instance = null;

    [Header("Main")]
    public Image panelImage;
    public RectTransform actionPanel;
    public GameObject voxelModelUIPrefab;
    public Image logoImage;

    // Saved model and UI.
    private System.Action rewardCallback;
    private ModelsManager.Model model;
    private VoxelModelUI voxelModel;

    public static AdModelPopupDialog GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        // A newer dialog replaces the old one: the earlier instance is destroyed and this one
        // becomes the instance.
        if (null != instance)
        {
            Debug.Log("Only one instance of AdModelPopupDialog is allowed!");
            Destroy(instance.gameObject);
        }
        instance = this;
    }

    public void Init(System.Action rewardCallback = null, ModelsManager.Model model = null)
    {
        this.rewardCallback = rewardCallback;
        this.model = model;
        if (null != model)
        {
            initModel();
        }
        SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.PopupOpen);
    }

    public void OnAdButtonClicked()
    {
        // Closes first, so the popup and any preview are gone before the ad plays; the reward type
        // is None with value 0, so only the stored callback handles the reward.
        close();
        AdsManager.GetInstance().ShowVideo(AdsManager.RewardType.None, 0, rewardCallback);
    }

    public void OnPurchaseButtonClicked()
    {
        close();
        UtilsUnity.OpenPurchaseDialog(PurchaseDialog.Type.UnlockEverything, model);
    }

    public void OnCloseButtonClicked()
    {
        // Only the close button reports the cancel to UserData; the ad and purchase buttons call
        // close directly.
        UserData.GetInstance().OnAdModelCanceled();
        close();
    }

    private void close()
    {
        SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.PopupClose);
        // The home panel or world view was hidden only when Init got a model, so it is shown again
        // under the same condition.
        if (null != model)
        {
            // Return to home panel of the world, if came from model preview.
            if (null != HomeDialog.GetInstance())
            {
                HomeDialog.GetInstance().Show(true);
            }
            else
            {
                WorldManager.GetInstance().Show(true);
            }
        }
        Destroy();
    }

    public void Destroy()
    {
        // Cleared before the call because Unity destroys the object later in the frame; this way
        // GetInstance returns null at once.
        instance = null;
        Destroy(gameObject);
    }

    private void initModel()
    {
        // Hide home panel of the world for model preview.
        if (null != HomeDialog.GetInstance())
        {
            HomeDialog.GetInstance().Show(false);
        }
        else
        {
            WorldManager.GetInstance().Show(false);
        }

        Canvas canvas = GetComponent<Canvas>();
        // Camera-space mode lets the 3D voxel preview, which is parented under the logo, render
        // with the main camera in the canvas plane.
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = Camera.main;
        canvas.planeDistance = 50;

        // Lowers the action panel to y = -150 while the preview takes the logo area.
        actionPanel.anchoredPosition = new Vector2(0, -150);

        voxelModel = Instantiate(voxelModelUIPrefab).GetComponent<VoxelModelUI>();
        voxelModel.transform.SetParent(logoImage.transform);
        voxelModel.transform.localRotation = Quaternion.identity;
        voxelModel.transform.localScale = Vector3.one * 10f;
        voxelModel.transform.localPosition = new Vector3(0, 160, -200);
        voxelModel.Init(model, null);
        // Hides the logo so that only the preview shows in its place; the preview stays a child of
        // the logo transform.
        logoImage.enabled = false;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
        }
    }
}
