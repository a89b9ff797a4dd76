/*
 * Localizes the Text on its own object once, at Start, if one exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextLocalized : MonoBehaviour
{
    void Start()
    {
        Text text = gameObject.GetComponent<Text>();
        if(null != text) LocalizationManager.Set(text);
    }
}
