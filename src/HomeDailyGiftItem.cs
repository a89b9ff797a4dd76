/*
 * Shows one day in the daily gifts panel and its state. Init asks ModelsManager for the day's
 * model only when the day is enabled. The day is marked as got when that model is owned, or as
 * missed when the day is past. The icon shows for enabled or past days, and the button works only
 * when enabled. A click hands off to the panel and marks the day as got when the panel returns
 * true.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class HomeDailyGiftItem : MonoBehaviour
{
    public Image image;
    public Text text;
    public Image missedImage;
    public Image gotItImage;
    public ModelsManager.Model model;

    private HomeDailyGiftsPanel parent;

    public void Init(int i, string name, Sprite sprite, HomeDailyGiftsPanel parent, string date, bool enabled, bool past, int dayNumberFromAppLaunch)
    {
        this.parent = parent;
        if (enabled)
        {
            model = ModelsManager.GetInstance().GetDailyModel(date, dayNumberFromAppLaunch);
        }
        else
        {
            model = null;
        }
        text.text = name;
        gotItImage.gameObject.SetActive(false);
        missedImage.gameObject.SetActive(false);
        // A disabled past day has a null model, so it always shows as missed.
        if ((past || enabled) && model != null && ModelsManager.GetInstance().HasModel(model.id))
        {
            gotItImage.gameObject.SetActive(true);
        }
        else if (past)
        {
            missedImage.gameObject.SetActive(true);
        }
        transform.SetParent(parent.transform, false);
        if (enabled || past)
        {
            image.sprite = sprite;
        }
        else
        {
            image.sprite = parent.dayIconDisabled;
        }
        GetComponent<Button>().interactable = enabled;
    }

    public void OnClicked()
    {
        if (parent.OnItemClicked(this))
        {
            gotItImage.gameObject.SetActive(true);
            missedImage.gameObject.SetActive(false);
        }
    }
}
