/*
 * One card in a model grid, used by three hosts: HomeDialog, SelectUserModelDialog and
 * WorldCategoriesPanel. Each host sets up the card through its own Init overload, which records
 * the host and then calls the shared init. The card shows a tinted background, a thumbnail and
 * badges for new, premium, free, ad and world location, and it loads the thumbnail only when on
 * screen. Update tests each frame whether the card is on screen, hides its main panel while it is
 * off screen and runs any deferred ReloadInfo when it comes back. A tap is a pointer press
 * followed by a release nearby, and it is forwarded to the host that set up the card.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HomeModelItem : MonoBehaviour, IPointerDownHandler
{
    public GameObject mainPanel;
    public int id;
    public Image bgImage;
    public Image modelImage;
    public GameObject addToWorldButton;
    public GameObject newIconImage;
    public GameObject freeIconImage;
    public GameObject freeAdIconImage;
    public Image premiumIconImage;
    public Sprite waterIcon;
    public Sprite cloudIcon;
    public Image typeIconImage;
    public Type type;
    public ModelsManager.Model model;
    /// <summary>
    /// Set only by the WorldCategoriesPanel overload; its scaleFactor converts the card height to
    /// pixels in the on-screen test.
    /// </summary>
    Canvas canvas;

    HomeDialog homeDialogParent;
    SelectUserModelDialog selectUserModelParent;
    WorldCategoriesPanel worldCategoriesPanel;

    RectTransform rt;
    /// <summary>
    /// Whether the card was on screen in the last frame; mainPanel is toggled only when this value
    /// changes.
    /// </summary>
    bool inViewport;
    /// <summary>
    /// Set when the image load was deferred; it is cleared and acted on in the next frame the card
    /// is on screen.
    /// </summary>
    bool pendingReloadFlag;

    Vector3 mouseDownPos;
    /// <summary>
    /// Set on pointer down and cleared once Update sees mouse button 0 released.
    /// </summary>
    bool mouseDownFlag;

    public enum Type
    {
        Model,
        UserModel
    }

    public void Init(HomeDialog parent, Transform panel, int id, Type type, ModelsManager.Model model, bool forceUpdate = false)
    {
        homeDialogParent = parent;

        init(panel, id, type, model, forceUpdate);
    }
    public void Init(SelectUserModelDialog parent, Transform panel, int id, Type type, ModelsManager.Model model, bool forceUpdate = false)
    {
        selectUserModelParent = parent;

        init(panel, id, type, model, forceUpdate);
    }

    public void Init(Canvas canvas, WorldCategoriesPanel parent, Transform panel, int id, Type type, ModelsManager.Model model, bool forceUpdate = false)
    {
        this.canvas = canvas;

        worldCategoriesPanel = parent;

        init(panel, id, type, model, forceUpdate);

        InitAddToWorldButton();
    }

    public void InitAddToWorldButton()
    {
        // Shown only for painted models not yet in the world; UpdateType calls this on every type
        // change.
        addToWorldButton.SetActive(type == Type.UserModel && !WorldData.GetInstance().IsItemExistInWorld(model.id));
    }

    public void OnAddToWorldButtonClicked()
    {
        SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.ButtonClick);

        // The categories panel is hidden first and the add runs half a second later; the button
        // hides only when AddItemToWorld reports success.
        WorldCategoriesPanel.GetInstance().Show(false, true);

        LeanTween.delayedCall(this.gameObject, 0.5f, () =>
        {
            if(WorldModelsPanel.GetInstance().AddItemToWorld(model))
            {
                addToWorldButton.SetActive(false);
            }
        });
    }

    void init(Transform panel, int id, Type type, ModelsManager.Model model, bool forceUpdate = false)
    {
        // Passing false keeps the card's local layout values instead of its world position, as a
        // grid child needs.
        transform.SetParent(panel, false);

        this.id = id;
        this.type = type;
        this.model = model;

        // UpdateType reads model, so the fields must be set before it runs.
        UpdateType(type);

        // Update's on-screen test reads rt, so it must be set before the first frame.
        rt = gameObject.GetComponent<RectTransform>();

        // forceUpdate loads the image now even when the card is off screen; otherwise the load
        // waits until the card comes into view.
        if (forceUpdate)
        {
            ReloadInfo(forceUpdate);
        }
        else
        {
            pendingReloadFlag = true;
        }
    }

    public void UpdateType(Type type)
    {
        this.type = type;

        // Unpainted cards use a fixed light grey background, and painted ones use the model's own
        // bgColor.
        if (type == Type.UserModel)
        {
            bgImage.color = model.bgColor;
        }
        else
        {
            bgImage.color = new Color32(239, 239, 239, 255);
        }

        InitAddToWorldButton();
    }

    public void UpdateImage(Texture2D tex)
    {
        // The sprite covers the whole texture with a centred pivot at 100 pixels per unit; alpha
        // is set back to 1 because ReloadInfo may have made the image transparent while it loaded.
        Rect r = new Rect(0, 0, tex.width, tex.height);
        modelImage.sprite = Sprite.Create(tex, r, new Vector2(0.5f, 0.5f), 100);
        modelImage.color = new Color(1, 1, 1, 1);

        if (type == Type.UserModel)
        {
            bgImage.color = model.bgColor;
        }
        else
        {
            bgImage.color = new Color32(239, 239, 239, 255);
        }
    }

    public void UpdatePremiumIcon()
    {
        // Subscribers see no badges; others see the one badge that matches the model type, or none
        // for any other type.
        if (UserData.GetInstance().IsSubscribed())
        {
            premiumIconImage.gameObject.SetActive(false);
            freeIconImage.gameObject.SetActive(false);
            freeAdIconImage.gameObject.SetActive(false);
        }
        else
        {
            premiumIconImage.gameObject.SetActive(model.type == ModelsManager.Model.Type.Premium);
            freeIconImage.gameObject.SetActive(model.type == ModelsManager.Model.Type.Free);
            freeAdIconImage.gameObject.SetActive(model.type == ModelsManager.Model.Type.VideoAd);
        }
    }

    public void ReloadInfo(bool forceUpdate = false)
    {
        // A card without a model stays as it is.
        if (model == null)
            return;

        newIconImage.gameObject.SetActive(model.isNew);

        // Grid models show no location icon; Sky shows the cloud icon, and any other non-Grid
        // value shows the water icon.
        if (model.worldLocationType == ModelsManager.Model.WorldLocationType.Grid)
        {
            typeIconImage.gameObject.SetActive(false);
        }
        else
        {
            if (model.worldLocationType == ModelsManager.Model.WorldLocationType.Sky)
            {
                typeIconImage.sprite = cloudIcon;
            }
            else
            {
                typeIconImage.sprite = waterIcon;
            }

            typeIconImage.gameObject.SetActive(true);
        }

        UpdatePremiumIcon();

        if(forceUpdate)
        {
            // Clearing the sprite makes the load below run again; without forceUpdate, an image
            // that is already loaded is kept.
            modelImage.sprite = null;
        }

        if (inViewport || forceUpdate)
        {
            if (type == Type.Model)
            {
                // Unpainted cards load the stored icon file with the model's hueModifier, starting
                // transparent while DownloadThumb fills modelImage; if the file is missing, the
                // bundled resource icon shows at once.
                if (modelImage.sprite == null)
                {
                    if (System.IO.File.Exists(model.GetIconFileName()))
                    {
                        modelImage.color = new Color(1, 1, 1, 0);
                        AssetsManager.GetInstance().DownloadThumb(model.id, model.GetIconFileName(), modelImage, 0, model.hueModifier, false, "VoxModels/Icons/" + model.srcFileName);
                    }
                    else
                    {
                        Debug.Log("Missing model image " + model.GetIconFileName() + ", fallback to resource model icon");
                        modelImage.color = new Color(1, 1, 1, 1);
                        modelImage.sprite = Resources.Load<Sprite>("VoxModels/Icons/" + model.srcFileName);
                    }
                }
            }
            else
            {
                // Painted cards first try the user's icon file on the bgColor background with hue
                // -1; next the stock icon file on grey; last the bundled resource icon.
                if(modelImage.sprite == null)
                {
                    if (System.IO.File.Exists(model.GetUserModelIconFileName()))
                    {
                        bgImage.color = model.bgColor;
                        modelImage.color = new Color(1, 1, 1, 0);
                        AssetsManager.GetInstance().DownloadThumb(model.id, model.GetUserModelIconFileName(), modelImage, 0, -1, false, "VoxModels/Icons/" + model.srcFileName);
                    }
                    else if (System.IO.File.Exists(model.GetIconFileName()))
                    {
                        bgImage.color = new Color32(239, 239, 239, 255);
                        modelImage.color = new Color(1, 1, 1, 0);
                        AssetsManager.GetInstance().DownloadThumb(model.id, model.GetIconFileName(), modelImage, 0, model.hueModifier, false, "VoxModels/Icons/" + model.srcFileName);
                    }
                    else
                    {
                        Debug.Log("Missing User model image " + model.GetIconFileName() + ", fallback to resource model icon");
                        bgImage.color = new Color32(239, 239, 239, 255);
                        modelImage.color = new Color(1, 1, 1, 1);
                        modelImage.sprite = Resources.Load<Sprite>("VoxModels/Icons/" + model.srcFileName);
                    }
                }
            }
        }
        else
        {
            // Off screen and not forced, the load is deferred to Update.
            pendingReloadFlag = true;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        mouseDownFlag = true;
        mouseDownPos = Input.mousePosition;
    }

    void Update()
    {
        if(mouseDownFlag && !Input.GetMouseButton(0))
        {
            mouseDownFlag = false;

            // A release within 25 pixels of the press counts as a tap; a longer drag is ignored.
            if(Vector3.Distance(Input.mousePosition, mouseDownPos) < 25)
            {
                OnClicked();
            }
        }

        bool inViewportNow = false;

        // The card counts as on screen while its world y is above 0 and below screen height plus
        // one card height. For example, with a 1920 screen and a 300 card, y 2000 is on screen and
        // y 2300 is not; with no host set, it is never on screen.
        if (null != homeDialogParent || null != selectUserModelParent)
        {
            inViewportNow = transform.position.y > 0 && transform.position.y < Screen.height + rt.rect.height;
        }
        else if(null != worldCategoriesPanel)
        {
            if(null != canvas)
            {
                inViewportNow = transform.position.y > 0 && transform.position.y < Screen.height + rt.rect.height * canvas.scaleFactor;
            }
            else
            {
                inViewportNow = transform.position.y > 0 && transform.position.y < Screen.height + rt.rect.height;
            }
        }

        // Coming into view reactivates mainPanel and runs any deferred ReloadInfo without forcing,
        // so an existing sprite is kept.
        if (inViewportNow)
        {
            if (!inViewport)
            {
                mainPanel.SetActive(true);
            }

            inViewport = true;

            if(pendingReloadFlag)
            {
                pendingReloadFlag = false;
                ReloadInfo();
            }
        }
        else
        {
            // mainPanel is deactivated only in the frame the card leaves view.
            if(inViewport)
            {
                mainPanel.SetActive(false);
            }

            inViewport = false;
        }
    }

    public string GetVoxFileName()
    {
        return model.GetVoxFileName();
    }

    public string GetIconFileName()
    {
        return model.GetIconFileName();
    }

    public string GetPVFileName()
    {
        return model.GetPVFileName();
    }

    public void OnClicked()
    {
        // The event is logged before the tap is routed; each Init overload sets only one host, and
        // the checks below go to the first one found.
        EventsManager.GetInstance().OnEvent("ge_choose_model", model.id.ToString(), true);
        
        if (null != homeDialogParent)
        {
            homeDialogParent.OnModelItemClicked(this);
        }
        else if (null != selectUserModelParent)
        {
            selectUserModelParent.OnModelItemClicked(this);
        }
        else if (null != worldCategoriesPanel)
        {
            worldCategoriesPanel.OnModelItemClicked(this);
        }
    }
}
