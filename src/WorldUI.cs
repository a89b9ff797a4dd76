/*
 * Controls the world screen's HUD, including the loading bar, the mouse-down progress ring and a
 * shadow toggle for the world light. Show places the top panel and the daily gift panel at 0 for
 * subscribers and 110 units lower for everyone else, and shows the banner. Hiding the HUD clears
 * the slide-out models panel.
 */
using UnityEngine;
using UnityEngine.UI;

// ================================
public class WorldUI : MonoBehaviour
{
    public GameObject devButton;
    public GameObject mainPanel;
    public GameObject watermarkImage;
    public RectTransform topPanel;
    public RectTransform worldDailyGiftButtonPanel;

    public GameObject loadingPanel;
    public Image loadingProgress;

    public WorldModelsPanel modelsPanel;

    public GameObject mouseDownProgressCanvas;
    public Image mouseDownProgressImage;

    public Light worldLight;
    public GameObject shadowButton;

    //------
    void Start()
    {
        shadowButton.SetActive(false);
        devButton.SetActive(GameManager.GetInstance().DevBuild);
    }

    //------------
    // UI events
    public void OnShadowButtonClicked()
    {
        // Switches between no shadows and soft shadows. Any other shadow mode is switched to none.
        if(worldLight.shadows == LightShadows.None)
        {
            worldLight.shadows = LightShadows.Soft;
        }
        else
        {
            worldLight.shadows = LightShadows.None;
        }
    }

    //---------
    public void Show(bool show)
    {
        if(show)
        {
            AdsManager.GetInstance().ShowBanner(true);

            if(UserData.GetInstance().IsSubscribed())
            {
                topPanel.anchoredPosition = Vector2.zero;
                worldDailyGiftButtonPanel.anchoredPosition = Vector2.zero;
            }
            else
            {
                topPanel.anchoredPosition = new Vector2(0.0f, -110.0f);
                worldDailyGiftButtonPanel.anchoredPosition = new Vector2(0.0f, -110.0f);
            }
        }
        else
        {
            //cleanup all
            modelsPanel.Clear();
        }

        mainPanel.SetActive(show);
    }

    //---------
    public void ShowWatermarek(bool show)
    {
        // The watermark appears only for users who are not subscribed. The main panel is always
        // set to the opposite of show.
        if(show && !UserData.GetInstance().IsSubscribed())
        {
            watermarkImage.SetActive(true);
        }
        else
        {
            watermarkImage.SetActive(false);
        }

        mainPanel.SetActive(!show);
    }

    //--------
    public void ShowLoadingPanel(bool show)
    {
        loadingPanel.SetActive(show);
        // Each call, opening or closing, resets the fill to 0.
        loadingProgress.fillAmount = 0.0f;
    }

    //--------
    public void UpdateLoadingProgress(float progress)
    {
        loadingProgress.fillAmount = progress;
    }

    public void ShowMouseDownProgressImage(bool show, Vector3 pos)
    {
        // The image is placed even when show is false.
        mouseDownProgressImage.transform.position = pos;
        mouseDownProgressCanvas.SetActive(show);
    }

    public void UpdateMouseDownProgress(float progress)
    {
        mouseDownProgressImage.fillAmount = progress;
    }
}
