/*
 * Modal yes/no popup: Init fills in the localized title and button labels and stores the
 * callbacks, and each button, or the Escape key for the no path, plays a close sound, destroys the
 * dialog and then runs its callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MessageDialog : MonoBehaviour
{
    public Text titleText;
    public Button yesButton;
    public Text yesButtonText;
    public Button noButton;
    public Text noButtonText;

    Action yesCallback;
    Action noCallback;

    /// <summary>
    /// A null or empty label hides that button, so passing an empty yesButtonStr or noButtonStr
    /// gives a single-button dialog.
    /// </summary>
    public void Init(string text, Action yesCallback, Action noCallback = null, string yesButtonStr = "YES", string noButtonStr = "NO")
    {
        titleText.text = LocalizationManager.Get(text);
        this.yesCallback = yesCallback;
        this.noCallback = noCallback;
        if (!string.IsNullOrEmpty(yesButtonStr)) yesButtonText.text = LocalizationManager.Get(yesButtonStr);
        else yesButton.gameObject.SetActive(false);
        if (!string.IsNullOrEmpty(noButtonStr)) noButtonText.text = LocalizationManager.Get(noButtonStr);
        else noButton.gameObject.SetActive(false);
        SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.PopupOpen);
    }

    // Called when YES button is clicked
    public void OnYesButtonClicked()
    {
        SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.PopupClose);
        // Destroy is deferred to the end of the frame, so the callback below still runs.
        Destroy(gameObject);
        if(yesCallback != null) yesCallback();
    }

    // Called when NO button or back button is clicked
    public void OnCloseButtonClicked()
    {
        SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.PopupClose);
        Destroy(gameObject);
        if (noCallback != null) noCallback();
    }
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnCloseButtonClicked();
        }
    }
}
