/*
 * Runs the home screen as a single instance reached through GetInstance. It builds two grids of
 * HomeModelItem cards: one for all models and one for models the user has painted, each tracked in
 * a dictionary keyed by model id. Init rebuilds both grids from ModelsManager, and
 * OnModelsXmlLoaded merges later additions and removals. OnModelItemChanged, OnModelReset and
 * AddNewModel keep the grids in step as models are painted, reset or gifted. Clicks go through
 * OnModelItemClicked, which gates premium and ad models for non-subscribers before handing the
 * card to PainterManager. Update slides the daily gifts panel with the scroll position and sizes
 * the grid cells to the panel width.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System.Xml.Serialization;

public class HomeDialog : MonoBehaviour
{
    static HomeDialog instance = null;

    public Camera mainCamera;
    public GameObject devButton;
    public GameObject panel;
    public RectTransform dailyGiftsParentPanel;
    public HomeDailyGiftsPanel dailyGiftsPanel;
    public RectTransform modelsContentRT;
    public RectTransform userModelsContentRT;
    public Sprite modelsTabSprite;
    public Sprite modelsTabSelectedSprite;
    public Image modelsTabButtonImage;
    public Sprite userModelsTabSprite;
    public Sprite userModelsTabSelectedSprite;
    public Image userModelsTabButtonImage;
    public GameObject itemPrefab;

    public GameObject modelsPanel;
    RectTransform modelsPanelRT;
    public Transform modelsItemsParent;
    public GameObject userModelsPanel;
    public Transform userModelsItemsParent;

    /// <summary>
    /// Cards on the user models tab, keyed by model id; each id appears at most once, since
    /// Dictionary.Add throws on a duplicate key.
    /// </summary>
    Dictionary<int, HomeModelItem> userModelsItems = new Dictionary<int, HomeModelItem>();
    /// <summary>
    /// Cards on the all models tab; a painted model also has a card here, so the same id can sit in
    /// both maps.
    /// </summary>
    Dictionary<int, HomeModelItem> modelsItems = new Dictionary<int, HomeModelItem>();

    /// <summary>
    /// Last models panel width for which cell sizes were applied; Update recomputes the sizes only
    /// when the width changes.
    /// </summary>
    float modelsPanelWidth;
    TabType selectedTab;

    Vector2 dailyGiftsPanelOpenPos;
    Vector2 dailyGiftsPanelClosedPos;

    int videoAdModelsClicksCount = 0;
    /// <summary>
    /// Card whose fly-to-tab animation waits for the next Show, because its model changed while the
    /// dialog was inactive.
    /// </summary>
    HomeModelItem pendingAnimateModelToUserModelsTabImage;

    public static HomeDialog GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        // The duplicate's GameObject is destroyed and it returns, so the first dialog stays the
        // instance.
        if (null != instance)
        {
            Debug.Log("Only one instance of HomeDialog is allowed!");
            GameObject.Destroy(this.gameObject);
            return;
        }

        instance = this;

        // The dev button is shown only in dev builds.
        devButton.SetActive(GameManager.GetInstance().DevBuild);
    }

    void Start()
    {
        dailyGiftsPanelOpenPos = dailyGiftsParentPanel.anchoredPosition;
        // Update lerps the gifts panel between this closed target and the open position captured
        // from the layout.
        dailyGiftsPanelClosedPos = new Vector2(0, 100);


        modelsPanelRT = modelsPanel.GetComponent<RectTransform>();
    }

    public void OnLoadingDialogClosed()
    {
        dailyGiftsPanel.OnLoadingDialogClosed();
    }

    public void Init()
    {
        dailyGiftsPanel.Init();

        // Destroy is deferred to the end of the frame, so the old children are still in the
        // hierarchy while the new cards are added.
        foreach (Transform t in modelsItemsParent.transform)
        {
            GameObject.Destroy(t.gameObject);
        }

        foreach (Transform t in userModelsItemsParent.transform)
        {
            GameObject.Destroy(t.gameObject);
        }

        userModelsItems.Clear();
        modelsItems.Clear();

        int modelsCount = 0;
        int userModelsCount = 0;

        List<ModelsManager.Model> userGeneratedModels = new List<ModelsManager.Model>();

        // Models still pending download are skipped. Any other model goes to the all tab unless
        // its PV file exists; in that case it counts as painted and goes to the user tab.
        foreach (ModelsManager.Model m in ModelsManager.GetInstance().GetModelsList())
        {
            if (m.pendingDownloadFlag)
                continue;

            GameObject itemObj = GameObject.Instantiate(itemPrefab);
            HomeModelItem item = itemObj.GetComponent<HomeModelItem>();

            if (!File.Exists(m.GetPVFileName()))
            {
                ++modelsCount;
                // Only the first ten cards of each tab load their image now; the rest set
                // pendingReloadFlag and load when scrolled into view.
                item.Init(this, modelsItemsParent, m.id, HomeModelItem.Type.Model, m, modelsCount <= 10);
                modelsItems.Add(m.id, item);
            }
            else
            {
                ++userModelsCount;
                userGeneratedModels.Add(m);

                item.Init(this, userModelsItemsParent, m.id, HomeModelItem.Type.UserModel, m, userModelsCount <= 10);
                userModelsItems.Add(m.id, item);
            }
        }

        // Painted models also get a card on the all tab, appended after the unpainted ones and
        // loaded lazily.
        foreach (ModelsManager.Model model in userGeneratedModels)
        {
            GameObject itemObj = GameObject.Instantiate(itemPrefab);
            HomeModelItem item = itemObj.GetComponent<HomeModelItem>();
            item.Init(this, modelsItemsParent, model.id, HomeModelItem.Type.UserModel, model, false);
            modelsItems.Add(model.id, item);
        }

        // With no unpainted models the user tab opens first; otherwise the all tab opens.
        if (modelsCount == 0)
        {
            OnUserModelsTabButtonClicked();
        }
        else
        {
            OnModelsTabButtonClicked();
        }
    }

    public void OnModelsXmlLoaded()
    {
        Debug.Log("OnModelsXmlLoaded");

        // Re-running Init refreshes the daily gift state; its Show call does nothing while the
        // gift button is already visible.
        dailyGiftsPanel.Init();

        // Add newly added models to the scene
        foreach (ModelsManager.Model m in ModelsManager.GetInstance().GetModelsList())
        {
            // Pending downloads are left out here as in Init, so they are picked up on a later
            // load.
            if(!modelsItems.ContainsKey(m.id) && !m.pendingDownloadFlag)
            {
                AddNewModel(m, true, false);
            }
        }

        // Keep track of models in the current Home dialog
        List<HomeModelItem> waitingListForDelete = new List<HomeModelItem>();
        // Removals are gathered first because a dictionary cannot be changed while it is being
        // enumerated.
        foreach (HomeModelItem item in modelsItems.Values)
        {
            if (ModelsManager.GetInstance().GetModel(item.model.id) == null)
            {
                waitingListForDelete.Add(item);
            }
        }

        // Delete the deleted models from the scene
        foreach (HomeModelItem item in waitingListForDelete)
        {
            Debug.Log("Removing model " + item.model.id + " From models lists...");

            // The same id may sit in both maps, so each map is checked and cleaned separately.
            if (userModelsItems.ContainsKey(item.model.id))
            {
                GameObject.Destroy(userModelsItems[item.model.id].gameObject);
                userModelsItems.Remove(item.model.id);
            }

            if (modelsItems.ContainsKey(item.model.id))
            {
                GameObject.Destroy(modelsItems[item.model.id].gameObject);
                modelsItems.Remove(item.model.id);
            }
        }
    }

    public void UpdatePremiumIcons()
    {
        foreach (HomeModelItem item in modelsItems.Values)
        {
            item.UpdatePremiumIcon();
        }

        foreach (HomeModelItem item in userModelsItems.Values)
        {
            item.UpdatePremiumIcon();
        }
    }

    public void AddNewModel(ModelsManager.Model model, bool moveToHeadOfList = true, bool openInPainter = false)
    {
        // Adds the card to the all tab as type Model with a lazy image load; the id must not
        // already have a card, or Dictionary.Add throws.
        GameObject itemObj = GameObject.Instantiate(itemPrefab);
        HomeModelItem item = itemObj.GetComponent<HomeModelItem>();
        item.Init(this, modelsItemsParent, model.id, HomeModelItem.Type.Model, model, false);

        if (moveToHeadOfList)
        {
            // Newly added models show first in the grid.
            item.transform.SetAsFirstSibling();
        }

        modelsItems.Add(model.id, item);

        // The daily gift claim passes true here, so the gifted model opens in the painter at once.
        if (openInPainter)
            openModel(item);
    }

    public void OnModelReset(ModelsManager.Model model)
    {
        // Resetting drops the painted card from the user tab and turns the all-tab card back into
        // a plain model, forcing its image to reload.
        if (userModelsItems.ContainsKey(model.id))
        {
            GameObject.Destroy(userModelsItems[model.id].gameObject);
            userModelsItems.Remove(model.id);
        }

        if (modelsItems.ContainsKey(model.id))
        {
            modelsItems[model.id].UpdateType(HomeModelItem.Type.Model);
            modelsItems[model.id].ReloadInfo(true);
        }

        // An empty user tab hands the view back to the all tab.
        if (userModelsItems.Count == 0)
            OnModelsTabButtonClicked();
    }

    public void OnModelItemChanged(ModelsManager.Model model, Texture2D newScreenshot)
    {
        // Finds the all-tab card for the model and hands it to the HomeModelItem overload; if no
        // card matches, the change is only logged.
        foreach (HomeModelItem item in modelsItems.Values)
        {
            if (item.model.id == model.id)
            {
                OnModelItemChanged(item, newScreenshot);
                return;
            }
        }

        Debug.Log("OnModelItemChanged: item " + model.id + " not found!");
    }

    public void OnModelItemChanged(HomeModelItem item, Texture2D newScreenshot)
    {
        // First paint of a model: the all-tab card becomes a UserModel card and a new card is
        // added to the user tab, which throws if that id already has one.
        if (item.type == HomeModelItem.Type.Model)
        {
            item.UpdateType(HomeModelItem.Type.UserModel);

            GameObject itemObj = GameObject.Instantiate(itemPrefab);
            HomeModelItem userModelItem = itemObj.GetComponent<HomeModelItem>();
            userModelItem.Init(this, userModelsItemsParent, item.model.id, HomeModelItem.Type.UserModel, item.model, false);
            userModelsItems.Add(item.model.id, userModelItem);

            // The screenshot goes to the all-tab card only; the new user-tab card loads its own
            // image lazily.
            if (newScreenshot && modelsItems.ContainsKey(item.model.id))
            {
                modelsItems[item.model.id].UpdateImage(newScreenshot);
            }

            // When the dialog is hidden, the card is saved and animated from Show instead of
            // through a delayed call now.
            if (base.gameObject.activeInHierarchy)
            {
                LeanTween.delayedCall(base.gameObject, 0.25f, () =>
                {
                    animateModelToUserModelsTabImage(item);
                });
            }
            else
            {
                pendingAnimateModelToUserModelsTabImage = item;
            }

        }
        else
        {
            // An already painted model: both of its cards take the new screenshot, if one was
            // given.
            if (newScreenshot)
            {
                if (userModelsItems.ContainsKey(item.model.id))
                {
                    userModelsItems[item.model.id].UpdateImage(newScreenshot);
                }

                if (modelsItems.ContainsKey(item.model.id))
                {
                    modelsItems[item.model.id].UpdateImage(newScreenshot);
                }
            }
        }
    }

    public void Show(bool show)
    {
        gameObject.SetActive(show);

        // A models grid with no children switches to the user tab; this check also runs when
        // hiding.
        if (modelsItemsParent.childCount == 0)
        {
            OnUserModelsTabButtonClicked();
        }

        if (show)
        {
            mainCamera.backgroundColor = Color.black;
            AdsManager.GetInstance().ShowBanner(false);
            SoundsManager.GetInstance().OnDialogOpened(SoundsManager.Dialog.HomeDialog);

            PurchaseDialog.Type type;
            // The pending flag is read and reset in one call, and the purchase dialog opens only
            // for non-subscribers.
            if (UserData.GetInstance().CheckAndResetPopupPurchaseDialogPending(out type) && !UserData.GetInstance().IsSubscribed())
            {
                UtilsUnity.OpenPurchaseDialog(type, null);
            }

            if (null != pendingAnimateModelToUserModelsTabImage)
            {
                LeanTween.delayedCall(base.gameObject, 0.25f, () =>
                {
                    // A second Show within the delay schedules another call, which finds it cleared.
                    if (null != pendingAnimateModelToUserModelsTabImage)
                    {
                        animateModelToUserModelsTabImage(pendingAnimateModelToUserModelsTabImage);
                        pendingAnimateModelToUserModelsTabImage = null;
                    }
                });
            }
        }
    }


    public void OnModelsTabButtonClicked()
    {
        setSelectedTab(TabType.Models);

        modelsPanel.SetActive(true);
        userModelsPanel.SetActive(false);
    }

    public void OnUserModelsTabButtonClicked()
    {
        setSelectedTab(TabType.UserModels);

        userModelsPanel.SetActive(true);
        modelsPanel.SetActive(false);
    }

    public void OnWorldTabButtonClicked()
    {
        GameManager.GetInstance().ShowWorld();
    }

    private void setSelectedTab(TabType tab)
    {
        selectedTab = tab;
        // Each tab button shows its selected sprite only when its own tab is the one chosen.
        modelsTabButtonImage.sprite = tab == TabType.Models ? modelsTabSelectedSprite : modelsTabSprite;
        userModelsTabButtonImage.sprite = tab == TabType.UserModels ? userModelsTabSelectedSprite : userModelsTabSprite;
    }


    public void OnModelItemClicked(HomeModelItem item)
    {
        // Subscribers open any model. For others, premium and ad models are gated only while the
        // card is of type Model, so painted copies open freely.
        if (!UserData.GetInstance().IsSubscribed())
        {
            if (item.model.type == ModelsManager.Model.Type.Premium && item.type == HomeModelItem.Type.Model)
            {
                UtilsUnity.OpenPurchaseDialog(PurchaseDialog.Type.UnlockEverything, item.model);
                return;
            }
            else if (item.model.type == ModelsManager.Model.Type.VideoAd && item.type == HomeModelItem.Type.Model)
            {
                // The ad popup opens the model only through its callback, and the click sound is
                // not played on this path.
                GameObject adPopupDialogObj = Instantiate(Resources.Load<GameObject>("UI/AdModelPopupDialog"));
                AdModelPopupDialog adPopupDialog = adPopupDialogObj.GetComponent<AdModelPopupDialog>();
                adPopupDialog.Init(() =>
                {
                    openModel(item);
                }, item.model);
                return;
            }
        }

        SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.ButtonClick);
        openModel(item);
    }

    void openModel(HomeModelItem item)
    {
        PainterManager.GetInstance().LoadModelItem(item);

        GameManager.GetInstance().ShowPainter();
    }

    /// <summary>
    /// Reparents the card's main panel to the dialog panel while keeping its world position. It
    /// then flies over the layout to the user tab button, shrinking to 15% and turning 45 degrees
    /// over half a second.
    /// </summary>
    void animateModelToUserModelsTabImage(HomeModelItem item)
    {
        float animationDuration = 0.5f;

        item.mainPanel.transform.SetParent(panel.transform, true);

        LeanTween.scale(item.mainPanel, Vector3.one * 0.15f, animationDuration).setEase(LeanTweenType.easeInOutSine);
        LeanTween.rotateAround(item.mainPanel, Vector3.forward, 45, animationDuration).setEase(LeanTweenType.easeInOutSine);
        LeanTween.move(item.mainPanel, userModelsTabButtonImage.transform.position, animationDuration).setEase(LeanTweenType.easeInOutSine).setOnComplete(() =>
        {
            // The card moves to the end of its grid, and its panel goes back under it with
            // rotation, scale and position reset; then the tab button pops to 1.3x and bounces
            // back to 1.
            item.transform.SetAsLastSibling();
            item.mainPanel.transform.SetParent(item.transform, true);
            item.mainPanel.transform.localEulerAngles = Vector3.zero;
            item.mainPanel.transform.localScale = Vector3.one;
            item.mainPanel.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;

            userModelsTabButtonImage.transform.localScale = Vector3.one * 1.3f;
            LeanTween.scale(userModelsTabButtonImage.gameObject, Vector3.one, 0.4f).setEase(LeanTweenType.easeOutBounce);
        });
    }

    void Update()
    {
        // On Android, Unity reports the back key as Escape. YES moves the task to the background
        // when that manager's isInit is set, and otherwise quits the app.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            GameObject messageDialogObject = Instantiate(UnityEngine.Resources.Load<GameObject>("UI/MessageDialog"));
            MessageDialog messageDialog = messageDialogObject.GetComponent<MessageDialog>();
            messageDialog.Init("Are you sure you want to stop coloring?", () =>
            {
                if (AppsFlyerManager.GetInstance().isInit)
                {
                    AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
                    currentActivity.Call<bool>("moveTaskToBack", true);
                }
                else {
                    Application.Quit();
                }
            }, null, "YES", "NO");
        }

        // Content scrolled 50 units or less pulls the gifts panel 20% of the way toward its open
        // spot each frame, and further scrolling pulls it toward the closed spot. Show is called
        // every frame but acts only on a change.
        if ((selectedTab == TabType.Models && modelsContentRT.anchoredPosition.y <= 50)
            || (selectedTab == TabType.UserModels && userModelsContentRT.anchoredPosition.y <= 50))
        {
            dailyGiftsParentPanel.anchoredPosition = Vector2.Lerp(dailyGiftsParentPanel.anchoredPosition, dailyGiftsPanelOpenPos, 0.2f);
            dailyGiftsPanel.Show(true);
        }
        else
        {
            dailyGiftsParentPanel.anchoredPosition = Vector2.Lerp(dailyGiftsParentPanel.anchoredPosition, dailyGiftsPanelClosedPos, 0.2f);
            dailyGiftsPanel.Show(false);
        }

        // This local shadows the field of the same name, which holds the last width applied.
        float modelsPanelWidth = modelsPanelRT.rect.width;

        if(modelsPanelWidth > 0 && modelsPanelWidth != this.modelsPanelWidth)
        {
            this.modelsPanelWidth = modelsPanelWidth;

            // Cell side = (width − left padding) / columns − spacing. For example, width 1000,
            // padding 20, 3 columns and spacing 10 give 980 / 3 ≈ 326.7, minus 10 ≈ 316.7. Both
            // grids take the models grid's size.
            modelsPanelWidth -= modelsItemsParent.gameObject.GetComponent<GridLayoutGroup>().padding.left;

            Vector2 newCellSize = new Vector2(modelsPanelWidth / modelsItemsParent.gameObject.GetComponent<GridLayoutGroup>().constraintCount - modelsItemsParent.gameObject.GetComponent<GridLayoutGroup>().spacing.x,
                modelsPanelWidth / modelsItemsParent.gameObject.GetComponent<GridLayoutGroup>().constraintCount - modelsItemsParent.gameObject.GetComponent<GridLayoutGroup>().spacing.y);

            modelsItemsParent.gameObject.GetComponent<GridLayoutGroup>().cellSize = newCellSize;
            userModelsItemsParent.gameObject.GetComponent<GridLayoutGroup>().cellSize = newCellSize;

            modelsItemsParent.gameObject.GetComponent<GridLayoutGroup>().cellSize = newCellSize;
        }
    }

    enum TabType
    {
        Models,
        UserModels
    }
}
