/*
 * Lists the user's models that are not yet in the world and have a saved file on disk. Tapping one
 * adds it to the world and closes the dialog. Update resizes the grid cells so that
 * constraintCount columns fill the panel width.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class SelectUserModelDialog : MonoBehaviour
{
    public Transform modelsItemsParent;

    public GameObject modelsPanel;
    public GameObject itemPrefab;

    /// <summary>
    /// The last width used for the cell size. It starts at 0, so the first positive width triggers
    /// a layout.
    /// </summary>
    private float modelsPanelWidth;

    void Start()
    {
        SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.PopupOpen);

        foreach(ModelsManager.Model model in ModelsManager.GetInstance().GetModelsList())
        {
            // Skips models already placed in the world and models whose file named by
            // GetPVFileName is not on disk.
            if(WorldData.GetInstance().IsItemExistInWorld(model.id)) continue;
            if(!File.Exists(model.GetPVFileName())) continue;

            HomeModelItem item = Instantiate(itemPrefab).GetComponent<HomeModelItem>();
            item.Init(this, modelsItemsParent, model.id, HomeModelItem.Type.UserModel, model, false);
        }
    }

    public void OnModelItemClicked(HomeModelItem item)
    {
        BOManager.GetInstance().OnModelEvent("ModelAddedToWorld", item.model.id, false);
        WorldManager.GetInstance().AddNewModel(item.model, 0);

        OnCloseButtonClicked();
    }

    public void OnCloseButtonClicked()
    {
        SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.PopupClose);

        Destroy(gameObject);
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
            OnCloseButtonClicked();

        float w = modelsPanel.GetComponent<RectTransform>().rect.width;
        // The width is 0 until layout has run, and cells are recomputed only when the width
        // changes. Example: a 1000-wide panel with left padding 20, three columns and spacing 10
        // gives cells of 980 / 3 - 10, about 316.7.
        if(w > 0f && w != modelsPanelWidth)
        {
            modelsPanelWidth = w;

            GridLayoutGroup grid = modelsItemsParent.gameObject.GetComponent<GridLayoutGroup>();
            w -= grid.padding.left;

            Vector2 cellSize = new Vector2(w / grid.constraintCount - grid.spacing.x, w / grid.constraintCount - grid.spacing.y);
            grid.cellSize = cellSize;
            modelsItemsParent.gameObject.GetComponent<GridLayoutGroup>().cellSize = cellSize;
        }
    }
}
