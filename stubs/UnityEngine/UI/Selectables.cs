// Stand-in for Unity's UI controls (Selectable, Button, Toggle, Slider, Dropdown, ScrollRect): they hold their state
// and raise their events as Unity does; input comes from the Player through ExecuteEvents.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public bool interactable = true;
        public Graphic targetGraphic;

        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            for (Transform current = transform; current != null; current = current.parent)
            {
                foreach (CanvasGroup group in current.GetComponents<CanvasGroup>())
                {
                    if (!group.enabled) continue;
                    if (!group.interactable) return false;
                    if (group.ignoreParentGroups) return true;
                }
            }
            return true;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }

        /// <summary>
        /// These are empty here. Unity's Selectable changes its transition state on them, such as
        /// tinting targetGraphic, so no visual state ever changes.
        /// </summary>
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
    }

    /// <summary>
    /// Unlike Unity's Button, this one has no ISubmitHandler, so only a left click fires onClick.
    /// </summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent onClickEvent = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return onClickEvent; }
            set { onClickEvent = value; }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            onClickEvent.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] private bool isOnValue;

        public bool isOn
        {
            get { return isOnValue; }
            set
            {
                if (isOnValue == value) return;
                isOnValue = value;
                onValueChanged.Invoke(isOnValue);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    /// <summary>
    /// Unlike Unity, no drag moves the slider here. value changes only through its properties.
    /// </summary>
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float minimum;
        [SerializeField] private float maximum = 1f;
        [SerializeField] private bool wholeNumbersValue;
        [SerializeField] private float current;
        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue
        {
            get { return minimum; }
            set { if (minimum != value) { minimum = value; set(current); } }
        }

        public float maxValue
        {
            get { return maximum; }
            set { if (maximum != value) { maximum = value; set(current); } }
        }

        public bool wholeNumbers
        {
            get { return wholeNumbersValue; }
            set { if (wholeNumbersValue != value) { wholeNumbersValue = value; set(current); } }
        }

        public float value
        {
            get { return wholeNumbersValue ? Mathf.Round(current) : current; }
            set { set(value); }
        }

        public float normalizedValue
        {
            get { return Mathf.Approximately(minimum, maximum) ? 0f : Mathf.InverseLerp(minimum, maximum, value); }
            set { this.value = Mathf.Lerp(minimum, maximum, value); }
        }

        private void set(float input)
        {
            float clamped = Mathf.Clamp(input, minimum, maximum);
            if (wholeNumbersValue) clamped = Mathf.Round(clamped);
            if (current == clamped) return;
            current = clamped;
            onValueChanged.Invoke(clamped);
        }
    }

    public class Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public Sprite image;

            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        public RectTransform template;
        public Text captionText;
        public Text itemText;
        [SerializeField] private List<OptionData> optionList = new List<OptionData>();
        [SerializeField] private int current;
        public DropdownEvent onValueChanged = new DropdownEvent();
        [NonSerialized] private GameObject list;

        public List<OptionData> options
        {
            get { return optionList; }
            set { optionList = value; RefreshShownValue(); }
        }

        public int value
        {
            get { return current; }
            set
            {
                if (value == current || optionList.Count == 0) return;
                current = Mathf.Clamp(value, 0, optionList.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(current);
            }
        }

        public void RefreshShownValue()
        {
            OptionData data = current >= 0 && current < optionList.Count ? optionList[current] : null;
            if (captionText != null) captionText.text = data != null && data.text != null ? data.text : "";
        }

        public void AddOptions(List<OptionData> options)
        {
            optionList.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options) optionList.Add(new OptionData(option));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            optionList.Clear();
            current = 0;
            RefreshShownValue();
        }

        // The open list is a child "Dropdown List" with its own Canvas, as in Unity; picking an option sets value, then Hide.
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || list != null) return;
            // Only an empty list with a Canvas is made. Unity also clones template into one item
            // per option.
            list = new GameObject("Dropdown List");
            list.transform.SetParent(transform, false);
            list.AddComponent<Canvas>();
        }

        public void Hide()
        {
            if (list != null) Destroy(list);
            list = null;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Show();
        }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public MovementType movementType = MovementType.Elastic;
        public bool inertia = true;
        public float scrollSensitivity = 1f;
        public Vector2 velocity;
        [SerializeField] private Vector2 position = new Vector2(0f, 1f);
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        // Without layout the position is state: 0..1 per axis (vertical 1 = top); content follows it when larger than the view.
        public Vector2 normalizedPosition
        {
            get { return position; }
            set
            {
                Vector2 clamped = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
                if (clamped == position) return;
                position = clamped;
                if (content != null)
                {
                    Vector2 range = scrollRange();
                    content.anchoredPosition = new Vector2(-position.x * range.x, (1f - position.y) * range.y);
                }
                onValueChanged.Invoke(position);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return position.x; }
            set { normalizedPosition = new Vector2(value, position.y); }
        }

        public float verticalNormalizedPosition
        {
            get { return position.y; }
            set { normalizedPosition = new Vector2(position.x, value); }
        }

        public void StopMovement()
        {
            velocity = Vector2.zero;
        }

        private Vector2 scrollRange()
        {
            RectTransform view = viewport != null ? viewport : transform as RectTransform;
            if (content == null || view == null) return Vector2.zero;
            return new Vector2(Mathf.Max(0f, content.rect.width - view.rect.width), Mathf.Max(0f, content.rect.height - view.rect.height));
        }

        private void moveBy(Vector2 delta)
        {
            Vector2 range = scrollRange();
            Vector2 next = position;
            if (horizontal && range.x > 0f) next.x -= delta.x / range.x;
            if (vertical && range.y > 0f) next.y -= delta.y / range.y;
            normalizedPosition = next;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            velocity = Vector2.zero;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            moveBy(eventData.delta);
        }

        /// <summary>
        /// Empty here: no velocity is kept after a drag, so inertia and elastic movement do
        /// nothing, unlike Unity.
        /// </summary>
        public virtual void OnEndDrag(PointerEventData eventData)
        {
        }

        public virtual void OnScroll(PointerEventData eventData)
        {
            if (!IsActive()) return;
            moveBy(new Vector2(eventData.scrollDelta.x, -eventData.scrollDelta.y) * scrollSensitivity);
        }
    }
}
