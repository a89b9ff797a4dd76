/*
 * Drives the world screen's model browser, which has two grids built from one item prefab. One
 * grid holds the models of a single category, and the other is a catalog of the models that
 * already have a painting file. Each grid is keyed by model id, so the notification methods can
 * find and update the matching item in either grid. Painting an item in the category grid turns it
 * into a painted item and flies its image into the catalog tab button. If the panel is inactive,
 * that flight waits and plays in OnEnable. Update keeps both grids' cell sizes in step with the
 * panel width.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.IO;

// ================================
public class WorldModelsListPanel : MonoBehaviour
{
    public Camera mainCamera;
    public Text topPanelNameText;
    public Image topPanelNameBgImage;
    public GameObject closeButton;
    public GameObject closeUserModelsButton;

    public ScrollRect modelsScrollRect;
    public ScrollRect userModelsScrollRect;
    /// <summary>
    /// Starts as the category scroll rect in Awake.
    /// </summary>
    ScrollRect currentSelectedScrollRect;

    public GameObject itemPrefab;

    public GameObject modelsPanel;
    RectTransform modelsPanelRT;
    public Transform modelsItemsParent;

    public GameObject userModelsPanel;
    public Transform userModelsItemsParent;

    float modelsPanelWidth;
    /// <summary>
    /// Catalog items, keyed by model id.
    /// </summary>
    Dictionary<int, HomeModelItem> userModelsItems = new Dictionary<int, HomeModelItem>();
    /// <summary>
    /// Items of the category currently built by InitModels, keyed by model id. The grid is rebuilt
    /// only when the category id changes.
    /// </summary>
    Dictionary<int, HomeModelItem> modelsItems     = new Dictionary<int, HomeModelItem>();

    RectTransform rectTransform;

    static WorldModelsListPanel   instance = null;

    enum TabType { Models, UserModels }
    TabType selectedTab;

    int videoAdModelsClicksCount;

    static readonly Vector2 modelsListOpenedPos = new Vector2(0.0f, 1000.0f);
    static readonly Vector2 modelsListClosedPos = new Vector2(0.0f, 400.0f);
    Vector2 modelsListCurrentPos = modelsListClosedPos;

    /// <summary>
    /// Holds one item whose flight to the catalog tab is waiting for the panel to be enabled. A
    /// later change overwrites an earlier one.
    /// </summary>
    HomeModelItem pendingAnimateModelToUserModelsTabImage;
    bool modelsListOpenedFlag = false;

    bool mouseDownFlag;
    Vector3 lastMouseDownPos;
    //models category id
    int currentCategoryId = -1;

    Canvas canvas;
    bool isVisible;

    public static WorldModelsListPanel GetInstance() { return instance; }

    //---------
    //Init
    void Awake()
    {
        // A second copy destroys its own object and leaves the first one registered as the
        // instance.
        if(null != instance)
        {
            Debug.Log("Only one instance of WorldModelsListPanel is allowed!");
            Destroy(gameObject);
            return;
        }

        instance = this;

        rectTransform = GetComponent<RectTransform>();

        // Every item created here gets this canvas passed to its Init.
        canvas = WorldManager.GetInstance().worldUI.GetComponent<Canvas>();

        currentSelectedScrollRect = modelsScrollRect;
    }

    //---------
    private void Start()
    {
        modelsPanelRT = modelsPanel.GetComponent<RectTransform>();
    }

    //---------------------
    void OnEnable()
    {
        // A pending flight plays only if the category tab is still selected and the item is still
        // in the category grid. Otherwise it is dropped. The 0.25 s delay matches the delay used
        // when the panel is already active.
        if(null != pendingAnimateModelToUserModelsTabImage)
        {
            if(selectedTab == TabType.Models && modelsItems.ContainsKey(pendingAnimateModelToUserModelsTabImage.model.id))
            {
                LeanTween.delayedCall(this.gameObject, 0.25f, ()=>
                {
                    animateModelToUserModelsTabImage(pendingAnimateModelToUserModelsTabImage);
                    pendingAnimateModelToUserModelsTabImage = null;
                });
            }
            else
            {
                pendingAnimateModelToUserModelsTabImage = null;
            }
        }
    }

    //---------
    public void InitModels(ModelsManager.Category category, bool showFlag = true)
    { 
        // Calling again with the same category skips the rebuild. It still refreshes the header,
        // shows the category grid and scrolls it back to the top.
        if(currentCategoryId != category.id)
        {
            currentCategoryId = category.id;

            //add models for selected category
            foreach(Transform t in modelsItemsParent.transform)
            {
                GameObject.Destroy(t.gameObject);
            }

            modelsItems.Clear();

            // Counts only the unpainted items, so the first ten of them get true as the last Init
            // argument. For example, with 12 unpainted models, items 1–10 get true, and 11 and 12
            // get false.
            int count = 0;

            var updatedModels = new List<ModelsManager.Model>();

            foreach(var model in category.models)
            {
                // Models that are still waiting for a download get no item.
                if(false != model.pendingDownloadFlag)
                {
                    continue;
                }

                if(false == modelsItems.ContainsKey(model.id))
                {
                    // Models without a painting file become unpainted items straight away. Models
                    // with one are held back so that they come after all unpainted items.
                    if(false == File.Exists(model.GetPVFileName()))
                    {
                        var newItem = GameObject.Instantiate(itemPrefab).GetComponent<HomeModelItem>();

                        count++;

                        newItem.Init(canvas, WorldCategoriesPanel.GetInstance(), modelsItemsParent, model.id, HomeModelItem.Type.Model, model, count <= 10);

                        modelsItems.Add(model.id, newItem);
                    }
                    else
                    {
                        updatedModels.Add(model);
                    }
                }
                else
                {
                    Debug.Log("Duplicate model with id: " + model.id);
                }
            }

            // Painted models are added last, as painted items, and none of them gets the true
            // flag.
            foreach(var model in updatedModels)
            {
                var newItem = GameObject.Instantiate(itemPrefab).GetComponent<HomeModelItem>();

                newItem.Init(canvas, WorldCategoriesPanel.GetInstance(), modelsItemsParent, model.id, HomeModelItem.Type.UserModel, model, false);

                modelsItems.Add(model.id, newItem);
            }
        }

        //update top panel
        topPanelNameBgImage.color = category.color;
        // This block also runs when the category is unchanged.
        topPanelNameText.text = LocalizationManager.Get(category.name);

        modelsPanel.SetActive(true);
        userModelsPanel.SetActive(false);

        // A value of 1 puts the vertical scroll at the top of the list.
        modelsScrollRect.verticalNormalizedPosition = 1.0f;

        // With showFlag false, the grid is filled and the header is set, but the tab and the
        // visibility stay as they were.
        if(showFlag)
        {
            selectedTab = TabType.Models;
            Show(true);
        }
    }

    //----------
    public void InitUserModels()
    {
        // Rebuilds the whole catalog each time from the ModelsManager list. It keeps only models
        // that are not pending download and that have a painting file. The first ten get true as
        // the last Init argument.
        foreach(Transform t in userModelsItemsParent.transform)
        {
            GameObject.Destroy(t.gameObject);
        }

        userModelsItems.Clear();

        int count = 0;

        var userModels = ModelsManager.GetInstance().GetModelsList();

        foreach(var model in userModels)
        {
            if(model.pendingDownloadFlag)
            {
                continue;
            }

            if(false == userModelsItems.ContainsKey(model.id))
            {
                if(File.Exists(model.GetPVFileName()))
                {
                    var newItem = GameObject.Instantiate(itemPrefab).GetComponent<HomeModelItem>();

                    count++;

                    newItem.Init(canvas, WorldCategoriesPanel.GetInstance(), userModelsItemsParent, model.id, HomeModelItem.Type.UserModel, model, count <= 10);

                    userModelsItems.Add(model.id, newItem);
                }
            }
            else
            {
                Debug.Log("Duplicate model with id: " + model.id);
            }
        }
    }

    //---------
    public void ShowUserModels()
    {
        selectedTab = TabType.UserModels;

        // The catalog uses a fixed header color instead of a category color.
        topPanelNameBgImage.color = new Color32(64, 35, 142, 255);
        topPanelNameText.text     = LocalizationManager.Get("MY CATALOG");

        userModelsPanel.SetActive(true);
        modelsPanel.SetActive(false);

        Show(true, false);
    }

    //------
    public bool IsUserModelsTabSelected()
    {
        return selectedTab == TabType.UserModels;
    }

    //--------
    public bool IsVisible()
    {
        return isVisible;
    }

    //---------
    public void Show(bool show, bool animate = true)
    {
        // The visibility flag is set before anything else, so IsVisible reflects the request at
        // once.
        isVisible = show;

        closeButton.SetActive(selectedTab == TabType.Models);
        closeUserModelsButton.SetActive(selectedTab == TabType.UserModels);

        // This cancels every LeanTween on this object, including a flight to the catalog tab that
        // was queued with delayedCall and has not started yet.
        LeanTween.cancel(gameObject);

        animate = false;

        if(animate)
        {
            rectTransform.anchoredPosition = new Vector2(show ? rectTransform.rect.width : 0.0f, 0.0f);

            if(show)
            {
                SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.PopupOpen);

                gameObject.SetActive(true);

                LeanTween.moveX(rectTransform, 0.0f, 0.75f).setEase(LeanTweenType.easeInOutSine).setOnComplete(()=>
                {
                    WorldCategoriesPanel.GetInstance().ShowCategoriesPanel(false);
                });
            }
            else
            {
                SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.PopupClose);

                WorldCategoriesPanel.GetInstance().ShowCategoriesPanel(true);

                LeanTween.moveX(rectTransform, rectTransform.rect.width, 0.75f).setEase(LeanTweenType.easeInOutSine).setOnComplete(()=>
                {
                    gameObject.SetActive(false);
                });
            }
        }
        else
        {
            gameObject.SetActive(show);
            // The categories panel is shown whenever this panel is hidden, and hidden whenever
            // this panel is shown.
            WorldCategoriesPanel.GetInstance().ShowCategoriesPanel(!show);

            // When hidden, the panel sits one full panel width to the right of its shown position.
            rectTransform.anchoredPosition = new Vector2(show ? 0.0f : rectTransform.rect.width, 0.0f);
        }
    }

    //---------
    public void OnCloseButtonClicked()
    {
        SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.ButtonClick);

        Show(false, selectedTab==TabType.Models);
    }

    //---------
    public void OnCloseUserModelsButtonClicked()
    {
        SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.ButtonClick);

        // Closing from the catalog tab is handed to the categories panel and does not call Show
        // here.
        WorldCategoriesPanel.GetInstance().Show(false, true);
    }

    //---------
    public HomeModelItem AddNewModel(ModelsManager.Model model, bool moveToHeadOfList = true)
    {
        HomeModelItem newUserModelItem = null;

        //models tab
        if(model.categoryId == currentCategoryId)
        {
            var newItem = GameObject.Instantiate(itemPrefab).GetComponent<HomeModelItem>();

            newItem.Init(canvas, WorldCategoriesPanel.GetInstance(), modelsItemsParent, model.id, HomeModelItem.Type.Model, model, false);

            if(moveToHeadOfList)
            {
                // With moveToHeadOfList, the new item becomes the first child, so it appears first
                // in its grid.
                newItem.transform.SetAsFirstSibling();
            }

            modelsItems.Add(model.id, newItem);
        }

        //user models
        newUserModelItem = GameObject.Instantiate(itemPrefab).GetComponent<HomeModelItem>();

        // The catalog item is created with the unpainted Model type. OnModelItemChanged later
        // switches it to UserModel.
        newUserModelItem.Init(canvas, WorldCategoriesPanel.GetInstance(), userModelsItemsParent, model.id, HomeModelItem.Type.Model, model, false);

        if(moveToHeadOfList)
        {
            newUserModelItem.transform.SetAsFirstSibling();
        }

        userModelsItems.Add(model.id, newUserModelItem);

        return newUserModelItem;
    }

    //---------
    public void UpdatePremiumIcons()
    {
        foreach(var modelItem in modelsItems.Values)
        {
            modelItem.UpdatePremiumIcon();
        }

        foreach(var modelItem in userModelsItems.Values)
        {
            modelItem.UpdatePremiumIcon();
        }
    }

    //---------
    public void OnModelRemovedFromWorld(ModelsManager.Model model)
    {
        // Each grid is updated only where it holds an item for this model. Both handlers make the
        // same call, so the item sets its own button from the model's current state.
        if(modelsItems.ContainsKey(model.id))
        {
            modelsItems[model.id].InitAddToWorldButton();
        }

        if(userModelsItems.ContainsKey(model.id))
        {
            userModelsItems[model.id].InitAddToWorldButton();
        }
    }

    //---------
    public void OnModelAddedToWorld(ModelsManager.Model model)
    {
        if(modelsItems.ContainsKey(model.id))
        {
            modelsItems[model.id].InitAddToWorldButton();
        }

        if(userModelsItems.ContainsKey(model.id))
        {
            userModelsItems[model.id].InitAddToWorldButton();
        }
    }

    //---------
    public void OnModelReset(ModelsManager.Model model)
    {
        // A reset removes the model from the catalog. In the category grid, its item is turned
        // back into an unpainted item and its info is reloaded.
        if(userModelsItems.ContainsKey(model.id))
        {
            Destroy(userModelsItems[model.id].gameObject);
            userModelsItems.Remove(model.id);
        }

        if(modelsItems.ContainsKey(model.id))
        {
            modelsItems[model.id].UpdateType(HomeModelItem.Type.Model);
            modelsItems[model.id].ReloadInfo(true);
        }
    }

    //---------
    public void OnModelItemChanged(ModelsManager.Model model, Texture2D newScreenshot)
    {
        if(modelsItems.ContainsKey(model.id))
        {
            var item = modelsItems[model.id];

            // A null screenshot leaves the current image in place.
            if(newScreenshot)
            {
                item.UpdateImage(newScreenshot);
            }

            // Only an unpainted item starts the flight to the catalog tab. An item that is already
            // painted just has its image updated.
            if(item.type == HomeModelItem.Type.Model)
            {
                item.UpdateType(HomeModelItem.Type.UserModel);
                
                if(this.gameObject.activeInHierarchy)
                {
                    LeanTween.delayedCall(this.gameObject, 0.25f, ()=>
                    {
                        animateModelToUserModelsTabImage(item);
                    }); 
                }
                else
                {
                    pendingAnimateModelToUserModelsTabImage = item;
                }
            }
        }

        // A catalog item is created if missing. Otherwise it becomes a painted item (AddNewModel
        // makes a new model's item unpainted) and its image is refreshed.
        if(false == userModelsItems.ContainsKey(model.id))
        {
            var newItem = GameObject.Instantiate(itemPrefab).GetComponent<HomeModelItem>();

            newItem.Init(canvas, WorldCategoriesPanel.GetInstance(), userModelsItemsParent, model.id, HomeModelItem.Type.UserModel, model, false);

            userModelsItems.Add(model.id, newItem);
        }
        else
        {
            userModelsItems[model.id].UpdateType(HomeModelItem.Type.UserModel);

            if(newScreenshot)
            {
                userModelsItems[model.id].UpdateImage(newScreenshot);
            }
        }
    }

    //---------
    public void OnModelItemChanged(HomeModelItem item, Texture2D newScreenshot)
    {
        OnModelItemChanged(item.model, newScreenshot);
    }

    //---------
    void animateModelToUserModelsTabImage(HomeModelItem item)
    {
        // Lifts the item's main panel out of its grid cell and onto the catalog tab button,
        // keeping its world position. It shrinks to 0.15, turns 45 degrees and moves to the
        // button's center, all over 0.5 s.
        float animTime = 0.5f;

        item.mainPanel.transform.SetParent(WorldCategoriesPanel.GetInstance().userModelsTabButtonImage.transform, true);

        LeanTween.scale(item.mainPanel, Vector3.one * 0.15f, animTime).setEase(LeanTweenType.easeInOutSine);
        LeanTween.rotateAround(item.mainPanel, Vector3.forward, 45.0f, animTime).setEase(LeanTweenType.easeInOutSine);
        LeanTween.moveLocal(item.mainPanel, Vector3.zero, animTime).setEase(LeanTweenType.easeInOutSine).setOnComplete(()=>
        {
            // On arrival, the item moves to the end of the grid, where InitModels also places
            // painted models. Its main panel is then put back with its local transform reset.
            item.transform.SetAsLastSibling();
            item.mainPanel.transform.SetParent(item.transform, true);
            item.mainPanel.transform.localEulerAngles = Vector3.zero;
            item.mainPanel.transform.localScale = Vector3.one;
            item.mainPanel.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;

            // The tab button jumps to 1.3 times its size and bounces back to 1 over 0.4 s.
            WorldCategoriesPanel.GetInstance().userModelsTabButtonImage.transform.localScale = Vector3.one * 1.3f;
            LeanTween.scale(WorldCategoriesPanel.GetInstance().userModelsTabButtonImage.gameObject, Vector3.one, 0.4f).setEase(LeanTweenType.easeOutBounce);
        });
    }

    //--------
    void Update()
    {
        //update models grid items size
        float parentWidth = modelsPanelRT.rect.width;

        // A width of zero, before the layout is set up, is skipped. Changes of 2 units or less do
        // not trigger a resize, which stops the grid from recalculating on small jitter.
        if( parentWidth > 0 && Mathf.Abs(parentWidth - modelsPanelWidth) > 2.0f)
        {
            modelsPanelWidth = parentWidth;

            GridLayoutGroup gridLayoutGroup = modelsItemsParent.gameObject.GetComponent<GridLayoutGroup>();
            RectOffset padding      = gridLayoutGroup.padding;
            parentWidth             = parentWidth - padding.left - padding.right;

            // Builds square cells from the inner width. For example, a width of 1000 with padding
            // 20+20, 3 columns and spacing 10 gives 960/3 − 10 = 310 per side. The same size is
            // applied to the catalog grid.
            Vector2 cellSize = new Vector2(parentWidth/gridLayoutGroup.constraintCount - gridLayoutGroup.spacing.x, parentWidth/gridLayoutGroup.constraintCount -  gridLayoutGroup.spacing.y);

            gridLayoutGroup.cellSize = cellSize;

            userModelsItemsParent.gameObject.GetComponent<GridLayoutGroup>().cellSize = cellSize;
            modelsItemsParent.gameObject.GetComponent<GridLayoutGroup>().cellSize = cellSize;
        }
    }
}
