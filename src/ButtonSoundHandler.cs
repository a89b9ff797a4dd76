/*
 * Plays the click sound for the Button on the same GameObject by adding a listener in Awake; if
 * there is no Button, it only logs.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonSoundHandler : MonoBehaviour
{
    public void OnClick()
    {
        SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.ButtonClick);
    }

    void Awake()
    {
        Button button = GetComponent<Button>();
        if (null != button)
        {
            button.onClick.AddListener(() => { OnClick(); });
        }
        else
        {
            Debug.Log("Failed to find Button to add clickHandle on GameObject " + gameObject.name);
        }
    }
}
