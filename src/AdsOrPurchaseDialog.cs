/*
 * Presents a popup that offers a rewarded video with a given reward type and value, or the
 * unlock-everything purchase. Init picks the logo sprite, localizes the title and description, can
 * hide the purchase button, and stores the reward. Each button closes the dialog first and then
 * starts the ad or opens the purchase dialog with no model.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdsOrPurchaseDialog : MonoBehaviour
{
    [Header("Main")]
    public Image logoImage;
    public Text titleText;
    public Text descText;
    public GameObject purchaseButton;
    public RectTransform adButton;

    private AdsManager.RewardType rewardType;
    private int rewardValue;
    private System.Action rewardCallback;

    public void Init(AssetsManager.LogoType logoType, string title, string desc, bool hidePurchaseButton, AdsManager.RewardType rewardType, int rewardValue, System.Action rewardCallback = null)
    {
        // A logo type past the end of the array falls back to the first sprite; for example, value
        // 5 with 3 sprites uses element 0.
        if ((int)logoType < AssetsManager.GetInstance().logoImages.Length)
        {
            logoImage.sprite = AssetsManager.GetInstance().logoImages[(int)logoType];
        }
        else
        {
            Debug.Log("None existing logoType: " + logoType);
            logoImage.sprite = AssetsManager.GetInstance().logoImages[0];
        }
        titleText.text = LocalizationManager.Get(title);
        descText.text = LocalizationManager.Get(desc);
        if (hidePurchaseButton)
        {
            purchaseButton.SetActive(false);
            // With the purchase button hidden, the ad button moves to y = -170 to take its place.
            adButton.anchoredPosition = new Vector2(0, -170);
        }
        this.rewardType = rewardType;
        this.rewardValue = rewardValue;
        this.rewardCallback = rewardCallback;
        SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.PopupOpen);
    }

    public void OnAdButtonClicked()
    {
        OnCloseButtonClicked();
        AdsManager.GetInstance().ShowVideo(rewardType, rewardValue, rewardCallback);
    }

    public void OnPurchaseButtonClicked()
    {
        OnCloseButtonClicked();
        UtilsUnity.OpenPurchaseDialog(PurchaseDialog.Type.UnlockEverything, null);
    }

    public void OnCloseButtonClicked()
    {
        SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.PopupClose);
        Destroy(gameObject);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnCloseButtonClicked();
        }
    }
}
