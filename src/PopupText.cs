/*
 * Floating text popup that slides its panel from one position to another, optionally fading out,
 * and destroys itself when the move ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupText : MonoBehaviour
{
    public Text text;
    public RectTransform panel;
    public CanvasGroup canvasGroup;

    public void Init(string str)
    {
        // Defaults: from the anchor up 30 units over 1.5 s, fading to fully transparent.
        Init(str, Vector2.zero, new Vector2(0, 30), 1.5f, 0f);
    }

    public void Init(string str, Vector2 pos, Vector2 targetPos, float duration, float targetAlpha)
    {
        text.text = LocalizationManager.Get(str);
        panel.anchoredPosition = pos;
        LeanTween.move(panel, targetPos, duration).setOnComplete(() => { DestroyObject(gameObject); });
        if(targetAlpha < 1f)
        {
            LeanTween.value(gameObject, 1f, targetAlpha, duration).setEase(LeanTweenType.easeInCirc).setOnUpdate((float v) => { canvasGroup.alpha = v; });
        }
    }
}
