/*
 * Closes a share-success popup from its button or the Escape key: it plays the close sound and
 * destroys the popup's GameObject.
 */
using UnityEngine;

public class FBShareSuccessDialog : MonoBehaviour
{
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
