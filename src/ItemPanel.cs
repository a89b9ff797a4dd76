/*
 * Drives a slide-up panel for the selected world item: SetItem fills its name and its rotation and
 * scale sliders and animates it in, or slides it out on null, saving world data first when the
 * previous item was edited. Slider callbacks write changes back to the item and mark it changed,
 * and the delete button asks for confirmation before moving the model off the world. A single
 * instance is published in Awake for other code to reach through GetInstance.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemPanel : MonoBehaviour
{
    public Text itemNameText;
    public Slider rotationSlider;
    public Slider scaleSlider;

    private RectTransform rt;
    private WorldItem wi;

    private bool itemDataChangedFlag;
    private bool ignoreSlidersEventsFlag;

    private static ItemPanel instance = null;

    public static ItemPanel GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        instance = this;
        rt = gameObject.GetComponent<RectTransform>();
    }

    public bool IsVisible()
    {
        return null != wi;
    }

    public void SetItem(WorldItem wi)
    {
        //if item was changed save old one
        if (null != this.wi && itemDataChangedFlag)
        {
            WorldData.GetInstance().Save();
        }

        // Cancelling running tweens first keeps an unfinished open or close slide from fighting
        // the new one.
        LeanTween.cancel(gameObject);

        if (null != wi)
        {
            // The open sound plays only when the panel was hidden, so switching between items is
            // silent.
            if (null == this.wi)
            {
                SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.PopupOpen);
            }

            this.wi = wi;

            // Setting slider bounds and values raises their change events, and this flag makes
            // those handlers return, so loading an item is not counted as an edit.
            ignoreSlidersEventsFlag = true;

            itemNameText.text = wi.item.model.name;

            rotationSlider.minValue = wi.item.model.rotMin;
            rotationSlider.maxValue = wi.item.model.rotMax;
            // The slider is inverted against the stored rotation: rot 90 shows as 270, and reading
            // 270 back gives 360 - 270 = 90.
            rotationSlider.value = 360 - wi.item.rot;

            scaleSlider.minValue = wi.item.model.scaleMin;
            scaleSlider.maxValue = wi.item.model.scaleMax;
            scaleSlider.value = wi.item.scale;

            ignoreSlidersEventsFlag = false;

            LeanTween.moveY(rt, 0, 0.5f).setEase(LeanTweenType.easeOutCirc);
        }
        else
        {
            if (null != this.wi)
            {
                SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.PopupClose);
            }

            this.wi = null;

            LeanTween.moveY(rt, -rt.rect.height, 0.5f).setEase(LeanTweenType.easeOutCirc);
        }

        itemDataChangedFlag = false;
    }

    public void OnRotationSliderChanged()
    {
        if (ignoreSlidersEventsFlag)
        {
            return;
        }

        // The slider value is truncated to an int, so only whole-degree changes reach the item.
        if (wi.item.rot != 360 - (int)rotationSlider.value)
        {
            wi.item.rot = 360 - (int)rotationSlider.value;
            wi.UpdateRotation();
            WorldData.GetInstance().ItemChanged(wi.item);
            itemDataChangedFlag = true;
        }
    }

    public void OnScaleSliderChanged()
    {
        if (ignoreSlidersEventsFlag)
        {
            return;
        }

        if (Mathf.Approximately(wi.item.scale, scaleSlider.value) == false)
        {
            wi.item.scale = scaleSlider.value;
            wi.UpdateScale();
            WorldData.GetInstance().ItemChanged(wi.item);
            itemDataChangedFlag = true;
        }
    }

    public void OnEditButtonClicked()
    {
        GameManager.GetInstance().ShowPainter(wi.item.model);
    }

    public void OnDeleteButtonClicked()
    {
        MessageDialog md = GameObject.Instantiate(Resources.Load<GameObject>("UI/MessageDialog"))
            .GetComponent<MessageDialog>();

        md.Init("Are you sure you want to remove the model from the Island? You can always place it back again later.",
            () =>
            {
                // The callback reads the wi field when YES is pressed and uses it before
                // SetItem(null) clears it, so this order must stay.
                BOManager.GetInstance().OnModelEvent("ModelRemovedFromToWorld", wi.item.model.id, false);
                WorldManager.GetInstance().RemoveItem(wi);
                WorldModelsPanel.GetInstance().AddItem(wi.item.model, true);
                SetItem(null);
                SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.RemoveModelFromWorld);
            }, null, "YES", "NO");

    }

    public void OnCloseButtonClicked()
    {
        WorldManager.GetInstance().SelectItem(null);
    }
}
