/*
 * Holds the painting screen's controls: a scrolling column of color buttons with per-color counts,
 * the hammer and erase tools, the hint and undo buttons, the cubify panel and the color booster
 * button. A static instance set in Awake gives other code access through GetInstance. Buttons are
 * created from a prefab into colorButtonsParent and tracked in colorButtons, which selection,
 * count updates and show/hide all walk. The booster state is a single flag mirrored in the button
 * sprite and tied to the charge count in UserData, and running out of charges opens an ads or
 * purchase dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PainterUI : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; GetInstance returns null before then.
    /// </summary>
    private static PainterUI instance = null;

    public GameObject colorButtonPrefab;
    public RectTransform colorButtonsParent;
    public RectTransform topPanel;
    public ScrollRect colorsPanelScrollrect;
    public GameObject colorsPanel;
    public Button shareButton;
    public RectTransform cubifyPanel;
    public Button cubifyButton;
    public Button showHintButton;
    public Text cubifyText;
    public Button undoButton;
    public RectTransform toolsPanel;
    public Image toolsPanelBg;
    public ToggleButton hammerButton;
    public ToggleButton eraseButton;
    public Image colorBoosterButtonImage;
    public Sprite colorBoosterSprite;
    public Sprite colorBoosterSelectedSprite;
    public Sprite colorBoosterEmptySprite;
    public Text colorBoosterButtonText;

    /// <summary>
    /// True while the booster is armed for its next use; cleared by any button selection and by
    /// ColorBoosterUsed.
    /// </summary>
    bool colorBoosterSelectedFlag = false;
    public GameObject screenShotOverlayCanvas;

    List<ColorButton> colorButtons = new List<ColorButton>();
    public ColorButton dummyHammerButton;
    public ColorButton dummyEraseButton;

    /// <summary>
    /// Tracks whether the cubify panel is slid in, so ShowCubifyPanel only animates on an actual
    /// change.
    /// </summary>
    bool cubifyPanelVisibleFlag = false;

    /// <summary>
    /// Fixed opaque palette used by AddCustomColorsButtons, one button per entry.
    /// </summary>
    static Color32[] defaultColors =
    {
        new Color32(0, 0, 0, 255),
        new Color32(128, 128, 128, 255),
        new Color32(255, 255, 255, 255),

        new Color32(230, 25, 75, 255),
        new Color32(60, 180, 75, 255),
        new Color32(255, 225, 25, 255),
        new Color32(0, 130, 200, 255),
        new Color32(245, 130, 48, 255),
        new Color32(145, 30, 180, 255),

        // 10
        new Color32(70, 240, 240, 255),
        new Color32(240, 50, 230, 255),
        new Color32(210, 245, 60, 255),
        new Color32(250, 190, 190, 255),
        new Color32(0, 128, 128, 255),
        new Color32(230, 190, 255, 255),
        new Color32(170, 110, 40, 255),
        new Color32(255, 250, 200, 255),
        new Color32(128, 0, 0, 255),
        new Color32(170, 255, 195, 255),
        new Color32(128, 128, 0, 255),
        new Color32(255, 215, 180, 255),
        new Color32(0, 0, 128, 255),
    };

    public static PainterUI GetInstance() { return instance; }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        UpdateColorBooster();
    }
    /// <summary>
    /// When showing, subscribers get the top panel at its anchor while others get it moved down 110
    /// units; any selection is cleared either way.
    /// </summary>
    public void Show(bool show)
    {
        if (show)
        {
            AdsManager.GetInstance().ShowBanner(true);
            if (UserData.GetInstance().IsSubscribed())
            {
                topPanel.anchoredPosition = Vector2.zero;
            }
            else
            {
                topPanel.anchoredPosition = new Vector2(0, -110);
            }
        }
        gameObject.SetActive(show);
        SetSelectedButton(null);
    }

    /// <summary>
    /// Every palette button gets id 0, so UpdateColorButtonCount(0, ...) reaches only the first of
    /// them. A hidden hammer-id button is appended after them.
    /// </summary>
    public void AddCustomColorsButtons()
    {
        for (byte i=0;i<defaultColors.Length;++i)
        {
            ColorButton btn = Instantiate(colorButtonPrefab).GetComponent<ColorButton>();
            btn.Init(colorButtonsParent, 0, defaultColors[i]);
            colorButtons.Add(btn);
        }
        dummyHammerButton = AddColorButton(ColorButton.HammerButtonId, new Color32(255, 255, 255, 255), true);
    }
    /// <summary>
    /// Destroys every tracked button, hammer-id one included, and leaves the list holding only a
    /// new hidden erase-id button.
    /// </summary>
    public void ResetColorButtons()
    {
        foreach(ColorButton btn in colorButtons)
        {
            Destroy(btn.gameObject);
        }
        colorButtons.Clear();
        dummyEraseButton = AddColorButton(ColorButton.EraseButtonId, new Color32(255, 255, 255, 255), true);
    }
    /// <summary>
    /// Shows or hides every button except the hammer-id one, and sizes the tools area: a 100x100
    /// hammer with background when colors show, 150x150 and raised 25 units without.
    /// </summary>
    public void ShowColorButtons(bool show)
    {
        colorBoosterButtonImage.gameObject.SetActive(show);
        colorsPanel.SetActive(show);
        float h = 0;
        foreach(ColorButton btn in colorButtons)
        {
            if(btn.id != ColorButton.HammerButtonId) btn.Show(show);
            // Row pitch h is taken from the first unselected button, its height plus 10; it stays
            // 0 if every button is selected or the list is empty.
            if(h == 0 && !btn.IsSelected())
            {
                h = btn.originSize.y + 10;
            }
        }
        if(PainterManager.GetInstance().GetModel().isImageModel)
        {
            showHintButton.gameObject.SetActive(false);
        }
        else
        {
            showHintButton.gameObject.SetActive(show);
        }
        undoButton.gameObject.SetActive(show);
        eraseButton.gameObject.SetActive(show);
        
        if (show)
        {
            hammerButton.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
            toolsPanel.anchoredPosition = new Vector2(0, 0);
            toolsPanelBg.enabled = true;

            // The column starts (Count - 2) * h above rest and slides to 0 over 3 s; with 12
            // buttons and h = 110 it starts at 1100. Scrolling stays disabled until the slide
            // completes so a drag cannot fight the tween.
            colorsPanelScrollrect.enabled = false;
            colorButtonsParent.anchoredPosition = new Vector2(0, (colorButtons.Count - 2) * h);
            LeanTween.cancel(colorButtonsParent.gameObject);
            LeanTween.moveY(colorButtonsParent, 0, 3)
                .setEase(LeanTweenType.easeInOutQuart)
                .setOnComplete(() => { colorsPanelScrollrect.enabled = true; });
        }
        else
        {
            hammerButton.GetComponent<RectTransform>().sizeDelta = new Vector2(150, 150);
            toolsPanel.anchoredPosition = new Vector2(0, 25);
            toolsPanelBg.enabled = false;
        }
    }

    /// <summary>
    /// Returns the first button in list order with a positive count, or null when all counts are
    /// zero.
    /// </summary>
    public ColorButton GetDefaultColorButton()
    {
        foreach(ColorButton btn in colorButtons)
        {
            if(btn.GetCount() > 0)
            {
                return btn;
            }
        }
        return null;
    }

    /// <summary>
    /// Clears the booster, both tools and every color button, then selects b. The hint button is
    /// usable only when b has between 1 and 6 left, e.g. 4 enables it while 7 or 0 disable it; null
    /// disables it.
    /// </summary>
    public void SetSelectedButton(ColorButton b)
    {
        UnselectColorBooster();

        eraseButton.SetSelected(false);
        hammerButton.SetSelected(false);
        foreach (ColorButton btn in colorButtons)
        {
            btn.SetSelected(false);
        }
        if(null != b)
        {
            b.SetSelected(true);
            showHintButton.interactable = (b.GetCount() <= 6 && b.GetCount() > 0);
        }
        else
        {
            showHintButton.interactable = false;
        }
    }

    /// <summary>
    /// Instantiates a button, parents and colors it through Init and tracks it; hidden buttons are
    /// deactivated but still counted and searched.
    /// </summary>
    public ColorButton AddColorButton(byte id, Color32 color, bool hidden = false)
    {
        ColorButton btn = Instantiate(colorButtonPrefab).GetComponent<ColorButton>();
        btn.Init(colorButtonsParent, id, color);
        colorButtons.Add(btn);
        if(hidden)
        {
            btn.gameObject.SetActive(false);
        }
        return btn;
    }

    /// <summary>
    /// Updates only the first button with this id, and reapplies the 1-to-6 hint rule if that
    /// button is selected.
    /// </summary>
    public void UpdateColorButtonCount(byte id, int count)
    {
        foreach (ColorButton btn in colorButtons)
        {
            if(btn.id == id)
            {
                btn.UpdateCount(count);
                if(btn.IsSelected())
                {
                    showHintButton.interactable = (btn.GetCount() <= 6 && btn.GetCount() > 0);
                }
                return;
            }
        }
    }

    public void ShowScreenShotOverlay(bool show)
    {
        screenShotOverlayCanvas.SetActive(show);
    }

    /// <summary>
    /// The cubify button is enabled once brokenCount reaches 5; on the change from disabled it
    /// tilts to -15 degrees, swings 30 there and back after a 0.5 s delay, then turns 15 to settle
    /// upright. The panel shows only if count is also positive, so brokenCount 5 with count 0
    /// leaves it hidden.
    /// </summary>
    public void SetCubifyCount(int brokenCount, int count)
    {
        if(brokenCount >= 5)
        {
            if(!cubifyButton.interactable)
            {
                cubifyButton.transform.localEulerAngles = new Vector3(0, 0, -15);
                LeanTween.rotateAroundLocal(cubifyButton.gameObject, Vector3.forward, 30, .15f)
                    .setLoopPingPong(1)
                    .setOnComplete(() => { LeanTween.rotateAroundLocal(cubifyButton.gameObject, Vector3.forward, 15, .15f); })
                    .setDelay(.5f);
            }
            cubifyButton.interactable = true;
        }
        else
        {
            cubifyButton.interactable = false;
        }
        cubifyText.text = count.ToString();
        ShowCubifyPanel(count > 0 && brokenCount >= 5);
    }

    /// <summary>
    /// Acts only when the visibility changes. Running tweens are cancelled first; the panel slides
    /// to x -195 when shown or 0 when hidden over 0.5 s, or snaps there with y -160 when animate is
    /// false.
    /// </summary>
    public void ShowCubifyPanel(bool show, bool animate = true)
    {
        if(cubifyPanelVisibleFlag != show)
        {
            cubifyPanelVisibleFlag = show;
            if (cubifyPanelVisibleFlag)
            {
                LeanTween.cancel(cubifyPanel.gameObject);
                if(animate)
                {
                    LeanTween.moveX(cubifyPanel, -195, .5f)
                        .setEase(LeanTweenType.easeOutCirc);
                }
                else
                {
                    cubifyPanel.anchoredPosition = new Vector2(-195, -160);
                }
            }
            else
            {
                LeanTween.cancel(cubifyPanel.gameObject);
                if (animate)
                {
                    LeanTween.moveX(cubifyPanel, 0, .5f)
                        .setEase(LeanTweenType.easeOutCirc);
                }
                else
                {
                    cubifyPanel.anchoredPosition = new Vector2(0, -160);
                }
            }
        }
    }

    public bool IsInCubifyMode()
    {
        return cubifyPanelVisibleFlag;
    }

    /// <summary>
    /// Explodes all cubify voxels in the current model, then slides the panel out.
    /// </summary>
    public void OnCubifyButtonClicked()
    {
        PainterManager.GetInstance().voxelModel.ExplodeAllCubifyVoxels();
        ShowCubifyPanel(false);
    }
    /// <summary>
    /// Shows the remaining charge count; at zero the count text is hidden and the empty sprite
    /// used. Any selected sprite is replaced, which is how UnselectColorBooster clears the visual.
    /// </summary>
    public void UpdateColorBooster()
    {
        int count = UserData.GetInstance().colorBoostersCount;
        colorBoosterButtonText.text = count.ToString();
        if(count == 0)
        {
            colorBoosterButtonText.gameObject.SetActive(false);
            colorBoosterButtonImage.sprite = colorBoosterEmptySprite;
        }
        else
        {
            colorBoosterButtonImage.sprite = colorBoosterSprite;
            colorBoosterButtonText.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// With charges left, each click toggles the armed state and its sprite; with none, an ads or
    /// purchase dialog opens, its text and last argument depending on subscription.
    /// </summary>
    public void OnColorBoosterButtonClicked()
    {
        PainterManager.GetInstance().ResetHint();
        TutorialsManager.GetInstance().StartTutorial(TutorialsManager.Type.ColorBooster);
        if (UserData.GetInstance().colorBoostersCount > 0)
        {
            colorBoosterSelectedFlag = !colorBoosterSelectedFlag;

            if (colorBoosterSelectedFlag)
            {
                colorBoosterButtonImage.sprite = colorBoosterSelectedSprite;
            }
            else
            {
                colorBoosterButtonImage.sprite = colorBoosterSprite;
            }
        }
        else if(UserData.GetInstance().IsSubscribed())
        {
            UtilsUnity.OpenAdsOrPurchaseDialog(AssetsManager.LogoType.Owl, AdsManager.RewardType.ColorBooster, 5, null, "NEED MORE?", "Watch an ad to get 5 charges NOW!\nYou get 1 free charge every hour.", true);
        }
        else
        {
            UtilsUnity.OpenAdsOrPurchaseDialog(AssetsManager.LogoType.Owl, AdsManager.RewardType.ColorBooster, 5, null, "Try Premium:", "Unlock all features,\nGet 1 free charge every\nhour with Premium.\n<color=#067161>Or go Premuim to get 1\ncharge per hour.</color>", false);
        }
    }

    public void UnselectColorBooster()
    {
        colorBoosterSelectedFlag = false;
        UpdateColorBooster();
    }
    public bool IsColorBoosterSelected()
    {
        return colorBoosterSelectedFlag;
    }

    /// <summary>
    /// Disarms the booster and spends one charge, telling UserData; at zero or below the ads or
    /// purchase dialog opens.
    /// </summary>
    public void ColorBoosterUsed()
    {
        colorBoosterSelectedFlag = false;
        colorBoosterButtonImage.sprite = colorBoosterSprite;
        UserData.GetInstance().colorBoostersCount--;
        UserData.GetInstance().OnColorBoosterUsed();
        if(UserData.GetInstance().colorBoostersCount <= 0)
        {
            if (UserData.GetInstance().IsSubscribed())
            {
                UtilsUnity.OpenAdsOrPurchaseDialog(AssetsManager.LogoType.Owl, AdsManager.RewardType.ColorBooster, 5, null, "NEED MORE?", "Watch an ad to get 5 charges NOW!\nYou get 1 free charge every hour.", true);
            }
            else
            {
                UtilsUnity.OpenAdsOrPurchaseDialog(AssetsManager.LogoType.Zombie, AdsManager.RewardType.ColorBooster, 5, null, "OH NO!", "All gone, BUT don't worry,\nwatch an add to get 5\nFree charges.\n<color=#067161>Or go Premuim to get 1\ncharge per hour.</color>", false);
            }
        }
    }
}
