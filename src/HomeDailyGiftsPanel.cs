/*
 * Drives the home screen's daily gift button. Init looks up today's daily model from a date string
 * and a day count since AppStartDate, asks ModelsManager whether it is already owned, and sets the
 * sprite and message to match. Show pops the button in or out with a scale tween; HomeDialog calls
 * it every frame, so it acts only when visibility changes. While the gift is unclaimed and shown,
 * Update shakes the button every three seconds. A click bounces the button, then claims the model
 * into the user's list and opens it through HomeDialog.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Xml.Serialization;

public class HomeDailyGiftsPanel : MonoBehaviour
{
    public static readonly DateTime AppStartDate = new DateTime(2018, 1, 25);

    public Text messageText;
    public Button dailyGiftButton;
    public Image dailyGiftImage;
    public Sprite dailyGiftSprite;
    public Sprite dailyGiftDisabledSprite;
    public GameObject itemPrefab;
    public Sprite[] daysIcons;
    public Sprite dayIconDisabled;

    ModelsManager.Model model;
    bool hasGift;
    bool isVisible;
    float nextGiftShakeAnimationTime;

    void Awake()
    {

    }

    public void Init()
    {
        // The day index is the whole-day count from AppStartDate to now, so 40 days and 5 hours
        // gives 40; both it and the yyyy/MM/dd key go to GetDailyModel.
        model = ModelsManager.GetInstance().GetDailyModel(DateTime.Now.ToString("yyyy/MM/dd"), (DateTime.Now - AppStartDate).Days);

        // A null model falls to the else branch, so the button still looks claimable; the click
        // handler then reports the failure.
        if (model != null && ModelsManager.GetInstance().HasModel(model.id))
        {
            hasGift = false;
            dailyGiftImage.sprite = dailyGiftDisabledSprite;
        }
        else
        {
            hasGift = true;
            dailyGiftImage.sprite = dailyGiftSprite;
        }

        if (hasGift)
        {
            messageText.text = LocalizationManager.Get("Tap to claim your daily gift");
        }
        else
        {
            messageText.text = LocalizationManager.Get("Daily Gift Collected");
        }

        // Show does nothing if the button is already visible, so a repeat Init does not replay the
        // pop-in tween.
        Show(true);
    }

    public void OnLoadingDialogClosed()
    {
        // Moves the first shake to half a second after the loading dialog closes, replacing the
        // one-second wait that Show set.
        nextGiftShakeAnimationTime = Time.time + 0.5f;
    }

    public void Show(bool show)
    {
        // HomeDialog calls this every frame, so this guard keeps the tweens from restarting on
        // each frame.
        if(show != isVisible)
        {
            isVisible = show;
            // Cancelling first stops an in-flight pop-in, pop-out or shake from fighting the new
            // scale tween.
            LeanTween.cancel(dailyGiftButton.gameObject);

            if (isVisible)
            {
                LeanTween.scale(dailyGiftButton.gameObject, Vector3.one, 0.3f).setEase(LeanTweenType.easeOutBack).setDelay(0.4f);
                // The first shake waits one second, which is after the 0.4 s delay plus the 0.3 s
                // pop-in have run.
                nextGiftShakeAnimationTime = Time.time + 1;
            }
            else
            {
                LeanTween.scale(dailyGiftButton.gameObject, Vector3.zero, 0.25f).setEase(LeanTweenType.easeInBack);
            }
        }
    }

    public void OnGiftButtonClicked()
    {
        LeanTween.cancel(dailyGiftButton.gameObject);
        // The button jumps to half size and bounces back to full size; the claim runs only when
        // that tween completes.
        dailyGiftButton.transform.localScale = Vector3.one * 0.5f;
        LeanTween.scale(dailyGiftButton.gameObject, Vector3.one, 0.5f).setEase(LeanTweenType.easeOutBounce).setOnComplete(() => {

            // A missing model, or one whose download failed, is reported instead of claimed.
            if (model == null || model.downloadFailedFlag)
            {
                UtilsUnity.ShowMessageDialog("Something went wrong.");
            }
            else if (ModelsManager.GetInstance().AddDailyModel2UsersModels(model))
            {
                // A true result from AddDailyModel2UsersModels means the model was newly added, so
                // the panel switches to the collected state, the model goes to the head of the
                // home grid and opens in the painter, and UserData is told.
                hasGift = false;
                dailyGiftImage.sprite = dailyGiftDisabledSprite;
                messageText.text = LocalizationManager.Get("Daily Gift Collected");

                HomeDialog.GetInstance().AddNewModel(model, true, true);

                UserData.GetInstance().OnGiftCollected();
            }
            else
            {
                // A false result means the model already belongs to the user.
                UtilsUnity.ShowMessageDialog("You already got it. Come again tomorrow to get a new gift.");
            }
        });
    }

    public bool OnItemClicked(HomeDailyGiftItem item)
    {
        return false;
    }

    void Update()
    {
        // Each firing reschedules three seconds ahead, so the shake repeats for as long as the
        // gift stays unclaimed and shown.
        if (nextGiftShakeAnimationTime < Time.time && isVisible && hasGift)
        {
            nextGiftShakeAnimationTime = Time.time + 3;
            shakeDailyGiftButton();
        }
    }

    void shakeDailyGiftButton()
    {
        // Rotates the button 10 degrees about its local z axis over 0.05 s, ping-ponged 4 times.
        LeanTween.rotateAroundLocal(dailyGiftButton.gameObject, Vector3.forward, 10.0f, 0.05f).setLoopPingPong(4);
    }
}
