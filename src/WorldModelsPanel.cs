/*
 * Runs the slide-out list of the user's models that are not yet placed in the world. Init builds
 * one item per model that is missing from WorldData. Show filters the items by location type and
 * slides the list in or out. OnItemClicked and AddItemToWorld hand a model to WorldManager. Each
 * item is removed from both collections once WorldManager accepts it. Clear resets everything, so
 * the next Show rebuilds the list through Init.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;


// ================================
public class WorldModelsPanel : MonoBehaviour
{
    public Text emptyListText;

    public Image openButtonImage;

    public RectTransform listPanel;

    public GameObject itemPrefab;
    public Transform itemsParent;

    RectTransform rt;

    static WorldModelsPanel instance = null;

    bool isVisible;
    bool isInit;
    /// <summary>
    /// The location that the open list serves. It is -1 while the list is closed or before its
    /// first opening.
    /// </summary>
    int locationId = -1;

    /// <summary>
    /// Guards against duplicate model ids. The list below holds the matching items so that they can
    /// be filtered and found.
    /// </summary>
    Dictionary<int, ModelsManager.Model> models = new Dictionary<int, ModelsManager.Model>();
    List<WorldModelsPanelItem> modelsItems = new List<WorldModelsPanelItem>();

    public static WorldModelsPanel GetInstance() { return instance; }

    //---------
    //Init
    void Awake()
    {
        instance = this;
        rt = GetComponent<RectTransform>();
    }

    //---------
    public void Init()
    {
        if(isInit)
        {
            // Calling again empties the list before rebuilding it, so no item is doubled.
            Clear();
        }

        int count = 0;

        var userModels = ModelsManager.GetInstance().GetUserModelsList();

        foreach(var model in userModels)
        {
            //Show only models that not exist in the world
            if(WorldData.GetInstance().IsItemExistInWorld(model.id))
            {
                continue;
            }

            count++;

            // Only the first three items get true as forceRedraw, so they load their thumbnails
            // even while off screen.
            AddItem(model, count<4);
        }

        isInit = true;
    }

    //---------
    public void Clear()
    {
        isInit = false;
        models.Clear();
        modelsItems.Clear();

        foreach(Transform t in itemsParent)
        {
            GameObject.Destroy(t.gameObject);
        }

        LeanTween.cancel(listPanel.gameObject);
        LeanTween.cancel(openButtonImage.gameObject);

        isVisible = false;
        // Puts the list back at its closed position and resets the button's rotation without
        // animation, matching the state reached by a close.
        listPanel.anchoredPosition = new Vector2(-900.0f, 0.0f);
        openButtonImage.gameObject.transform.rotation = Quaternion.identity;
    }

    //---------
    public bool IsVisible()
    {
        return isVisible;
    }

    //---------
    public void Show(bool show, ModelsManager.Model.WorldLocationType locationType = ModelsManager.Model.WorldLocationType.Grid, int locationId = 0)
    {
        // Shows the list lazily, building the items on the first call after Clear.
        if(false == isInit)
        {
            Init();
        }

        if(show)
        {
            //deselect item
            ItemPanel.GetInstance().SetItem(null);
        }

        // Repeating the same state does nothing (when open, only at the same location). A new
        // location while the panel is open refilters the list and replays the open animation.
        if(isVisible == show && (!show || this.locationId == locationId))
        {
            return;
        }

        isVisible = show;

        LeanTween.cancel(listPanel.gameObject);
        LeanTween.cancel(openButtonImage.gameObject);

        if(show)
        {
            this.locationId = locationId;

            // Only the items that fit the location type stay active. The message for an empty list
            // is chosen from the same type, with unknown types falling back to the island text.
            int visibleCount = showLocationModels(locationType);

            if(0 == visibleCount)
            {
                if(ModelsManager.Model.WorldLocationType.Grid == locationType)
                {
                    emptyListText.text = LocalizationManager.Get("Paint models to add them\nto the Island");
                }
                else if(ModelsManager.Model.WorldLocationType.Water == locationType)
                {
                    emptyListText.text = LocalizationManager.Get("Paint Water models to add them\nto the Water");
                }
                else if(ModelsManager.Model.WorldLocationType.Sky == locationType)
                {
                    emptyListText.text = LocalizationManager.Get("Paint Sky models to add them\nto the Sky");
                }
                else
                {
                    emptyListText.text = LocalizationManager.Get("Paint models to add them\nto the Island");
                }

                emptyListText.gameObject.SetActive(true);
            }
            else
            {
                emptyListText.gameObject.SetActive(false);
            }

            SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.PopupOpen);

            //animate panel in
            LeanTween.moveX(listPanel, -2.0f, 1.0f).setEase(LeanTweenType.easeInOutSine);

            //animate button rotation
            LeanTween.rotate(openButtonImage.GetComponent<RectTransform>(), -315.0f, 0.5f).setEase(LeanTweenType.easeOutCirc);
        }
        else
        {
            // Closing forgets the location, so AddItemToWorld then looks for a free location on
            // its own.
            this.locationId = -1;

            SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.PopupClose);

            //animate panel out
            LeanTween.moveX(listPanel, -900.0f, 0.5f).setEase(LeanTweenType.easeInOutSine);

            //animate button rotation
            LeanTween.rotate(openButtonImage.GetComponent<RectTransform>(), 315.0f, 0.5f).setEase(LeanTweenType.easeOutCirc);
        }
    }

    //--------
    //UI events
    public void OnOpenButtonClicked()
    {
        // Opens with the default Grid type and location 0, which shows every item.
        Show(!isVisible);
    }

    //---------
    public void Close()
    {
        Show(false, ModelsManager.Model.WorldLocationType.Grid, 0);
    }

    //---------
    public void AddItem(ModelsManager.Model model, bool forceRedraw = true)
    {
        // Hides the empty-list message as soon as any item is added, even a duplicate that is then
        // ignored.
        emptyListText.gameObject.SetActive(false);

        if(false == models.ContainsKey(model.id))
        {
            models.Add(model.id, model);

            WorldModelsPanelItem newItem = GameObject.Instantiate(itemPrefab).GetComponent<WorldModelsPanelItem>();
            newItem.Init(this, itemsParent, model, forceRedraw);

            modelsItems.Add(newItem);
        }
    }

    //-----------
    public void OnItemClicked(WorldModelsPanelItem item)
    {
        BOManager.GetInstance().OnModelEvent("ModelAddedToWorld", item.model.id, false);

        // The location is copied before Show(false) resets it to -1, so the delayed call still has
        // the location the list was opened for.
        var selectedLocationId = locationId;

        Show(false);

        //after show animation ends
        LeanTween.delayedCall(this.gameObject, 0.5f, ()=>
        {
            if(WorldManager.GetInstance().AddNewModel(item.model, selectedLocationId))
            {
                if(models.ContainsKey(item.model.id))
                {
                    models.Remove(item.model.id);
                    modelsItems.Remove(item);
                }

                Destroy(item.gameObject);
            }
        });
    }

    //---------
    public bool AddItemToWorld(ModelsManager.Model model)
    {
        BOManager.GetInstance().OnModelEvent("ModelAddedToWorld", model.id, false);

        int targetLocationId = locationId;

        // If the list is closed, there is no chosen location, so WorldManager picks a free one
        // that fits the model's location type.
        if(-1 == targetLocationId)
        {
            //find free location for model
            targetLocationId = WorldManager.GetInstance().GetFreeLocation(model.worldLocationType);
        }

        if(WorldManager.GetInstance().AddNewModel(model, targetLocationId))
        {
            // A model without a list item still returns true, because only the success of
            // WorldManager is reported.
            WorldModelsPanelItem item = findPanelItem(model);

            if(null != item)
            {
                if(models.ContainsKey(item.model.id))
                {
                    models.Remove(item.model.id);
                    modelsItems.Remove(item);

                    Destroy(item.gameObject);
                }
            }

            return true;
        }

        return false;
    }

    //--------
    WorldModelsPanelItem findPanelItem(ModelsManager.Model model)
    {
        foreach(var item in modelsItems)
        {
            if(item.model.id == model.id)
            {
                return item;
            }
        }

        return null;
    }

    //---------
    int showLocationModels(ModelsManager.Model.WorldLocationType locationType)
    {
        int visibleCount = 0;

        foreach(var item in modelsItems)
        {
            // The Grid type shows every item. Water or Sky shows only the items of that exact
            // type. The returned count drives the empty-list message.
            if(item.model.worldLocationType == locationType || ModelsManager.Model.WorldLocationType.Grid==locationType)//grid is main location, show all in this case
            {
                visibleCount++;
                item.gameObject.SetActive(true);
            }
            else
            {
                item.gameObject.SetActive(false);
            }
        }

        return visibleCount;
    }
}
