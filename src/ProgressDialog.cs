/*
 * Open-ended progress popup: Init parents it, sets a localized title and loops the loading image's
 * fill from empty to full each second until it is closed by the button or Escape.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ProgressDialog : MonoBehaviour
{
    public Image bgImage;
    public Image logoImage;
    public Text titleText;
    public Image loadingImage;

    Action closeCallback;

    public void Init(string title, Sprite sprite, Transform parent, Action closeCallback = null)
    {
        // Without a sprite the logo object is hidden.
        if (null != sprite)
        {
            logoImage.sprite = sprite;
        }
        else
        {
            logoImage.gameObject.SetActive(false);
        }
        Init(title, parent, closeCallback);
    }

    public void Init(string title, Transform parent, Action closeCallback = null)
    {
        transform.SetParent(parent);
        titleText.text = LocalizationManager.Get(title);
        LeanTween.value(gameObject, 0, 1, 1).setOnUpdate((float v) => { loadingImage.fillAmount = v; }).setLoopClamp();

        this.closeCallback = closeCallback;
    }
    /// <summary>
    /// Closing plays a sound and runs the callback, if any, before destroying the dialog.
    /// </summary>
    public void OnCloseButtonClicked()
    {
        SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.PopupClose);
        if (closeCallback != null) closeCallback();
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
