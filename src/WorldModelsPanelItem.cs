/*
 * An item in the slide-out list that shows a model's background color and its thumbnail. The
 * thumbnail is loaded once, when the item first has an x position strictly between 0 and the
 * screen width, or at once if forceRedraw is set. Its main panel is turned off while the item is
 * more than half its width beyond either screen edge.
 */
using UnityEngine;
using UnityEngine.UI;

// ================================
public class WorldModelsPanelItem : MonoBehaviour
{
    public GameObject mainPanel;
    public Image bgImage;
    public Image modelImage;

    public ModelsManager.Model model;

    RectTransform rt;
    WorldModelsPanel parent;
    bool pendingReloadFlag;
    bool forceRedraw;
    bool inViewport;

    //---------
    void Start()
    {
        rt = GetComponent<RectTransform>();
    }

    //---------
    public void Init(WorldModelsPanel parent, Transform panel, ModelsManager.Model model, bool forceRedraw = false)
    {
        transform.SetParent(panel, false);

        this.parent = parent;

        this.model = model;
        
        bgImage.color = model.bgColor;

        //hide thumb pic while loading
        modelImage.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

        // Marks the thumbnail as not yet requested. Update clears this flag after starting the
        // single download.
        pendingReloadFlag = true;

        this.forceRedraw = forceRedraw;
    }

    //---------
    // button click event
    public void OnClick()
    {
        parent.OnItemClicked(this);
    }

    //--------
    void Update()
    {
        // Because && binds tighter than ||, forceRedraw alone is enough to start the load.
        // Otherwise the item's x must be strictly between 0 and the screen width.
        if(forceRedraw || transform.position.x > 0.0f && transform.position.x < Screen.width)
        {
            if(pendingReloadFlag)
            {
                forceRedraw = false;
                pendingReloadFlag = false;

                //load thumbnail pic
                StartCoroutine(UtilsUnity.DownloadThumb(model.GetUserModelIconFileName(), modelImage, 0.0f, -1.0f, -1, null, "VoxModels/Icons/" + model.srcFileName));
            }

        }

        // Adds a half-width margin. For example, a width of 200 on a 1080-wide screen keeps the
        // panel active while x is between -100 and 1180. SetActive is called only when the state
        // changes.
        if(transform.position.x > -rt.rect.width/2.0f && transform.position.x < Screen.width + rt.rect.width/2.0f)
        {
            if(false == inViewport)
            {
                mainPanel.SetActive(true);
            }

            inViewport = true;
        }
        else
        {
            if(inViewport)
            {
                mainPanel.SetActive(false);
            }

            inViewport = false;
        }
    }
}
