/*
 * Shows one category row on the home screen: a localized title on the category color and up to six
 * model tiles in a grid. Init rebuilds the tiles from ModelsManager and records the first model
 * id. OnModelsXmlLoaded compares that id with fresh data to decide whether to rebuild, and
 * AddNewModel puts a new tile first while keeping six. modelsItems maps model ids to tiles, so the
 * change, reset, premium and world notifications touch only tiles that are shown. Update hides the
 * row when it is off screen and resizes the grid cells when the panel width changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CategoryItem : MonoBehaviour
{
    // Main.
    public GameObject mainPanel;
    public Text nameText;
    public Image nameBgImage;
    public GameObject itemPrefab;
    public Transform modelsPanel;
    /// <summary>
    /// Cached in Awake, like rt, so Update can read sizes every frame without calling GetComponent.
    /// </summary>
    private RectTransform modelsPanelRT;
    /// <summary>
    /// Width last used to size the cells; it starts at 0, so the first positive width causes a
    /// resize.
    /// </summary>
    private float modelsPanelWidth;
    private Canvas canvas;
    private Transform parentPanel;

    private int categoryId;
    private ModelsManager.Category category;
    /// <summary>
    /// Holds only the tiles that were created; models pending download get no entry, so
    /// notifications about them do nothing.
    /// </summary>
    private Dictionary<int, HomeModelItem> modelsItems = new Dictionary<int, HomeModelItem>();
    /// <summary>
    /// First model id at the last Init, or -1 for an empty category; OnModelsXmlLoaded compares
    /// against it.
    /// </summary>
    private int firstModelId = -1;
    private RectTransform rt;
    /// <summary>
    /// Whether the row was in view last frame, so mainPanel.SetActive runs only when that changes.
    /// </summary>
    private bool inViewport;

    private void Awake()
    {
        modelsPanelRT = modelsPanel.GetComponent<RectTransform>();
        rt = GetComponent<RectTransform>();
    }

    public void Init(Canvas canvas, Transform parentPanel, int categoryId, bool forceUpdate = false)
    {
        this.canvas = canvas;
        this.parentPanel = parentPanel;
        this.categoryId = categoryId;
        // worldPositionStays false keeps the prefab's local layout under the new parent.
        transform.SetParent(parentPanel, false);
        // Clears the old tiles and the map so that a repeated Init, such as from
        // OnModelsXmlLoaded, starts empty.
        foreach (Transform child in modelsPanel.transform)
        {
            Destroy(child.gameObject);
        }
        modelsItems.Clear();

        category = ModelsManager.GetInstance().GetCategory(categoryId);

        nameText.text = LocalizationManager.Get(category.name);
        nameBgImage.color = category.color;

        if (category.models.Count > 0)
        {
            firstModelId = category.models[0].id;
        }
        int startIndex = 0;
        // At most six tiles are built; for example, 10 models give indices 0 to 5 and 4 models
        // give 0 to 3.
        int endIndex = Mathf.Min(6, category.models.Count);
        for (int i = startIndex; i < endIndex; ++i)
        {
            ModelsManager.Model m = category.models[i];
            if (!modelsItems.ContainsKey(m.id))
            {
                // Models pending download are skipped without looking further, so the row can show
                // fewer than six tiles even when more models follow.
                if (!m.pendingDownloadFlag)
                {
                    HomeModelItem item = Instantiate(itemPrefab).GetComponent<HomeModelItem>();
                    // A model with a PV file on disk shows as a user model, otherwise as a plain
                    // model.
                    if (!System.IO.File.Exists(m.GetPVFileName()))
                    {
                        item.Init(canvas, WorldCategoriesPanel.GetInstance(), modelsPanel, m.id, HomeModelItem.Type.Model, m, forceUpdate);
                    }
                    else
                    {
                        item.Init(canvas, WorldCategoriesPanel.GetInstance(), modelsPanel, m.id, HomeModelItem.Type.UserModel, m, forceUpdate);
                    }
                    item.GetComponent<RectTransform>().sizeDelta = new Vector2(220, 220); // Fixed bug for iPad Pro.
                    modelsItems.Add(m.id, item);
                }
            }
            else
            {
                Debug.Log("Model " + m.id + " already exist in categoryId " + categoryId);
                DevDialog.GetInstance().AddTextLine("Model " + m.id + " already exist in categoryId " + categoryId);
            }
        }
    }

    public void AddNewModel(ModelsManager.Model model)
    {
        // The model joins this row if it belongs to the category, or if the row is a custom filter
        // that the model matches: new, sky or water location, 3D or 2D image model, or category 0
        // for Other.
        if (model.categoryId == categoryId ||
            (categoryId == ModelsManager.GetInstance().CustomCategoryIdNew && model.isNew) ||
            (categoryId == ModelsManager.GetInstance().CustomCategoryIdSky && model.worldLocationType == ModelsManager.Model.WorldLocationType.Sky) ||
            (categoryId == ModelsManager.GetInstance().CustomCategoryIdWater && model.worldLocationType == ModelsManager.Model.WorldLocationType.Water) ||
            (categoryId == ModelsManager.GetInstance().CustomCategoryId3D && !model.isImageModel) ||
            (categoryId == ModelsManager.GetInstance().CustomCategoryId2D && model.isImageModel) ||
            (categoryId == ModelsManager.GetInstance().CustomCategoryOther && model.categoryId == 0))
        {
            // Inserted at the front of the category list so the list order matches the tile order.
            category.models.Insert(0, model);
            // A full row of 6 drops its last item, so it keeps 6 once the new model is put first.
            if (modelsPanel.transform.childCount >= 6)
            {
                // The last child is the oldest visible tile; its id leaves the map before its
                // object is destroyed.
                HomeModelItem homeModelItem = modelsPanel.transform.GetChild(modelsPanel.transform.childCount - 1).GetComponent<HomeModelItem>();
                modelsItems.Remove(homeModelItem.model.id);
                Destroy(homeModelItem.gameObject);
            }
            HomeModelItem item = Instantiate(itemPrefab).GetComponent<HomeModelItem>();
            if (!System.IO.File.Exists(model.GetPVFileName()))
            {
                item.Init(canvas, WorldCategoriesPanel.GetInstance(), modelsPanel, model.id, HomeModelItem.Type.Model, model);
            }
            else
            {
                item.Init(canvas, WorldCategoriesPanel.GetInstance(), modelsPanel, model.id, HomeModelItem.Type.UserModel, model);
            }
            item.GetComponent<RectTransform>().sizeDelta = new Vector2(220, 220); // Fixed bug for iPad Pro.
            // Moves the new tile into the first grid cell, matching its place at the front of the
            // list.
            item.transform.SetAsFirstSibling();
            modelsItems.Add(model.id, item);
        }
    }

    public void OnModelsXmlLoaded()
    {
        // Rebuilds only when the first model id changed, so a reload that leaves the front
        // unchanged keeps the existing tiles; for example, stored 12 and fresh 15 calls Init.
        ModelsManager.Category category = ModelsManager.GetInstance().GetCategory(categoryId);
        int currentFirstModelId = -1;
        if (category.models.Count > 0)
        {
            currentFirstModelId = category.models[0].id;
        }
        if (currentFirstModelId != firstModelId)
        {
            // Refresh list.
            Init(canvas, parentPanel, categoryId);
        }
    }

    public void OnModelItemChanged(ModelsManager.Model model, Texture2D newScreenshot)
    {
        // Both overloads update only mapped tiles: the tile becomes a user model, and its image
        // changes only when a screenshot is given, because Unity treats a null or destroyed
        // texture as false.
        if (modelsItems.ContainsKey(model.id))
        {
            modelsItems[model.id].UpdateType(HomeModelItem.Type.UserModel);
            if (newScreenshot)
            {
                modelsItems[model.id].UpdateImage(newScreenshot);
            }
        }
    }

    public void OnModelItemChanged(HomeModelItem item, Texture2D newScreenshot)
    {
        if (modelsItems.ContainsKey(item.model.id))
        {
            modelsItems[item.model.id].UpdateType(HomeModelItem.Type.UserModel);
            if (newScreenshot)
            {
                modelsItems[item.model.id].UpdateImage(newScreenshot);
            }
        }
    }

    public void UpdatePremiumIcons()
    {
        foreach (HomeModelItem item in modelsItems.Values)
        {
            item.UpdatePremiumIcon();
        }
    }

    public void OnModelRemovedFromWorld(ModelsManager.Model model)
    {
        if (modelsItems.ContainsKey(model.id))
        {
            // Adding to and removing from the world both make the same call on the tile.
            modelsItems[model.id].InitAddToWorldButton();
        }
    }

    public void OnModelAddedToWorld(ModelsManager.Model model)
    {
        if (modelsItems.ContainsKey(model.id))
        {
            modelsItems[model.id].InitAddToWorldButton();
        }
    }

    public void OnModelReset(ModelsManager.Model model)
    {
        if (modelsItems.ContainsKey(model.id))
        {
            // A reset turns the tile back into a plain model tile and reloads its info.
            modelsItems[model.id].UpdateType(HomeModelItem.Type.Model);
            modelsItems[model.id].ReloadInfo(true);
        }
    }

    public void OnSeeAllButtonClicked()
    {
        // category stays null until Init has run.
        if (null != category)
        {
            SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.ButtonClick);
            WorldModelsListPanel.GetInstance().InitModels(category, true);
        }
        else
        {
            Debug.Log("category == NULL ?!");
        }
    }

    void Update()
    {
        // The row counts as visible while its screen y is above 0 and below the screen height plus
        // its pixel height (rect height times canvas scale); for example, height 600, scale 1.5
        // and screen 1920 give a range of 0 to 2820.
        if (rt.position.y > 0
            && rt.position.y < Screen.height + rt.rect.height * canvas.scaleFactor)
        {
            if (!inViewport)
            {
                mainPanel.SetActive(true);
            }
            inViewport = true;
        }
        else
        {
            if (inViewport)
            {
                mainPanel.SetActive(false);
            }
            inViewport = false;
        }

        float modelsPanelAvailableWidth = modelsPanelRT.rect.width;
        // Resizes only for a positive width that differs by more than 2 from the last one, so the
        // zero width before layout and small jitter are ignored.
        if (modelsPanelAvailableWidth > 0 &&
            Mathf.Abs(modelsPanelAvailableWidth - modelsPanelWidth) > 2f)
        {
            modelsPanelWidth = modelsPanelAvailableWidth;
            GridLayoutGroup gridLayoutGroup = modelsPanel.gameObject.GetComponent<GridLayoutGroup>();
            modelsPanelAvailableWidth -= gridLayoutGroup.padding.left;
            // Cell size is the width after left padding, divided by the column count, minus
            // spacing; for example, 1000 width, 40 padding, 3 columns and 20 spacing give 960 / 3
            // - 20 = 300.
            Vector2 cellSize = new Vector2(modelsPanelAvailableWidth / gridLayoutGroup.constraintCount - gridLayoutGroup.spacing.x,
                modelsPanelAvailableWidth / gridLayoutGroup.constraintCount - gridLayoutGroup.spacing.y);
            gridLayoutGroup.cellSize = cellSize;
            modelsPanel.gameObject.GetComponent<GridLayoutGroup>().cellSize = cellSize;
            // The row height fits two rows of cells plus two spacings and 80; for example, 300
            // cells with 20 spacing give 760.
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, cellSize.y * 2 + gridLayoutGroup.spacing.y * 2 + 80);
        }
    }
}
