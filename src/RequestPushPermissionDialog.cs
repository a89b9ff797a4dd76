/*
 * Shows a localized title and description with OK and close buttons. OK closes the dialog and then
 * runs the callback given to Init, while the close button or Escape only closes it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RequestPushPermissionDialog : MonoBehaviour
{
    public Text titleText;
    public Text descriptionText;

    private Action onOkCallback;

    public void Init(string title, string description, Action onOkCallback)
    {
        this.titleText.text = LocalizationManager.Get(title);
        this.descriptionText.text = LocalizationManager.Get(description);

        this.onOkCallback = onOkCallback;
    }

    public void OnOkButtonClicked()
    {
        OnCloseButtonClicked();

        // Unity destroys the object only at the end of the frame, so the callback still runs after
        // OnCloseButtonClicked. A null callback is skipped.
        if(null != onOkCallback) onOkCallback();
    }

    public void OnCloseButtonClicked()
    {
        SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.PopupClose);

        Destroy(gameObject);
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
            OnCloseButtonClicked();
    }
}
