/*
 * Image button that swaps sprites for a selected state and tells a tap from a long press.
 * OnPointerDown records the time and mouse position; Update then watches the left button. A
 * release within 25 pixels of the press point fires clickEvent, and holding longer than 0.5
 * seconds fires longClickEvent.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using UnityEngine.EventSystems;

public class ToggleButton : MonoBehaviour, IPointerDownHandler
{
    public Sprite normalSprite;
    public Sprite selectedSprite;

    public UnityEvent clickEvent;
    public UnityEvent longClickEvent;

    Image image;

    private float mouseDownStartTime;
    private Vector3 mouseDownPos;

    void Awake()
    {
        image = gameObject.GetComponent<Image>();
    }

    public void SetSelected(bool selected)
    {
        if (selected)
        {
            image.sprite = selectedSprite;
        }
        else
        {
            image.sprite = normalSprite;
        }
    }

    public void OnClick()
    {
        if(null != clickEvent)
        {
            clickEvent.Invoke();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        mouseDownStartTime = Time.time;
        mouseDownPos = Input.mousePosition;
    }

    void Update()
    {
        // Zero means no press is tracked; both branches reset it, so each press yields at most one
        // event.
        if (mouseDownStartTime > 0)
        {
            if (Input.GetMouseButton(0) == false)
            {
                mouseDownStartTime = 0;
                // A release further from the press point counts as a drag and fires nothing.
                if(Vector3.Distance(Input.mousePosition, mouseDownPos) < 25.0f)
                    OnClick();
            }
            else if (Time.time - mouseDownStartTime > 0.5f)
            {
                mouseDownStartTime = 0;
                if (null != longClickEvent)
                {
                    longClickEvent.Invoke();
                }
            }
        }
    }
}
