/*
 * Drives one palette button in the painter, which is a numbered color, the erase tool or the
 * hammer tool, told apart by id. Init sets the look for the id, SetSelected swaps the frame and
 * tool icons, and UpdateCount shows the remaining count or a check mark. A press is tracked by
 * storing its time and position on pointer down and polling the mouse in Update. A release near
 * the start point selects this button in PainterManager. Holding erase or hammer for more than
 * half a second starts its long-click action.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class ColorButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Ids 254 and 253 are reserved for the tools; id 0 shows neither a number nor an icon.
    /// </summary>
    public const byte EraseButtonId = 254;
    public const byte HammerButtonId = 253;

    public Sprite buttonFrameIcon;
    public Sprite buttonSelectedFrameIcon;

    public Sprite eraseIcon;
    public Sprite eraseSelectedIcon;

    public Sprite hammerIcon;
    public Sprite hammerSelectedIcon;

    public Image colorImage;
    public Image frameImage;
    public Image iconImage;
    public Text buttonText;
    public TextMeshProUGUI buttonTMText;
    public GameObject checkMarkIcon;
    public Text countText;

    public byte id;
    public Color32 color;
    public Vector2 originSize;

    private RectTransform rt;
    private bool selected;
    private float mouseDownStartTime;
    private Vector3 mouseDownPos;
    private int count;

    void Awake()
    {
        rt = GetComponent<RectTransform>();
        originSize = rt.sizeDelta;
    }

    public void Init(Transform parent, byte id, Color32 color)
    {
        transform.SetParent(parent);
        transform.localScale = Vector3.one;
        this.id = id;
        this.color = color;
        colorImage.color = color;
        if (id > 0)
        {
            if (id == EraseButtonId)
            {
                name = "Erase";
                iconImage.sprite = eraseIcon;
                buttonTMText.gameObject.SetActive(false);
            }
            else if (id == HammerButtonId)
            {
                name = "Hammer";
                iconImage.sprite = hammerIcon;
                buttonTMText.gameObject.SetActive(false);
            }
            else
            {
                name = id.ToString();
                buttonTMText.text = id.ToString();
                iconImage.gameObject.SetActive(false);
            }
        }
        else
        {
            buttonTMText.gameObject.SetActive(false);
            iconImage.gameObject.SetActive(false);
        }
        count = 0;
    }

    public int GetCount()
    {
        return count;
    }

    public void UpdateCount(int count)
    {
        this.count = count;
        // At zero the count text keeps its old value; the number label hides and the check mark
        // shows instead.
        if (count > 0)
        {
            countText.text = count.ToString();
        }
        buttonTMText.gameObject.SetActive(count > 0);
        checkMarkIcon.SetActive(count <= 0);
    }

    public void Show(bool show)
    {
        // The tool buttons stay active whatever is passed, so color filtering never hides erase or
        // hammer.
        if (id != HammerButtonId && id != EraseButtonId)
        {
            gameObject.SetActive(show);
        }
    }

    public bool IsSelected()
    {
        return selected;
    }

    public void SetSelected(bool flag)
    {
        selected = flag;
        if (selected)
        {
            frameImage.sprite = buttonSelectedFrameIcon;
            if (id == HammerButtonId)
            {
                iconImage.sprite = hammerSelectedIcon;
            }
            else if (id == EraseButtonId)
            {
                iconImage.sprite = eraseSelectedIcon;
            }
        }
        else
        {
            frameImage.sprite = buttonFrameIcon;
            if (id == HammerButtonId)
            {
                iconImage.sprite = hammerIcon;
            }
            else if (id == EraseButtonId)
            {
                iconImage.sprite = eraseIcon;
            }
        }
    }

    public void OnClicked()
    {
        SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.ChooseColor);
        PainterManager.GetInstance().SetSelectedButton(this);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        mouseDownStartTime = Time.time;
        mouseDownPos = Input.mousePosition;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
    }

    void Update()
    {
        // A zero start time means no press is tracked; it is reset on release or after a long
        // click, so each press acts once.
        if (mouseDownStartTime > 0)
        {
            if (!Input.GetMouseButton(0))
            {
                mouseDownStartTime = 0;
                // A release within 25 pixels of the press point counts as a click, so a drag
                // across the palette selects nothing.
                if (Vector3.Distance(Input.mousePosition, mouseDownPos) < 25)
                {
                    OnClicked();
                }
            }
            else if ((Time.time - mouseDownStartTime) > 0.5f)
            {
                // Only the tool buttons act after 0.5 s; a color button keeps tracking and can
                // still click on release.
                if (id == HammerButtonId)
                {
                    mouseDownStartTime = 0;
                    PainterManager.GetInstance().OnHammerButtonLongClick();
                }
                else if (id == EraseButtonId)
                {
                    mouseDownStartTime = 0;
                    PainterManager.GetInstance().OnEraseButtonLongClick();
                }
            }
        }
    }
}
