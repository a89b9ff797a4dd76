// Stand-in for Unity's UnityEngine.EventSystems: the Player delivers UI input through ExecuteEvents; the pointer
// is over UI while EngineHost.PointerOverUI is set.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract Camera eventCamera { get; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance;
        public Vector2 screenPosition;
    }

    public class BaseEventData
    {
        private readonly EventSystem eventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        public bool used { get; private set; }
        public void Use() { used = true; }
        public void Reset() { used = false; }
        public GameObject selectedObject
        {
            get { return eventSystem == null ? null : eventSystem.currentSelectedGameObject; }
            set { if (eventSystem != null) eventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public InputButton button { get; set; }
        public int pointerId { get; set; }
        public int clickCount { get; set; }
        public bool dragging { get; set; }
        public bool useDragThreshold { get; set; } = true;
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public Camera enterEventCamera { get { return pointerCurrentRaycast.module == null ? null : pointerCurrentRaycast.module.eventCamera; } }
        public Camera pressEventCamera { get { return pointerPressRaycast.module == null ? null : pointerPressRaycast.module.eventCamera; } }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> enabledSystems = new List<EventSystem>();
        public int pixelDragThreshold = 10;
        private GameObject selected;

        public static EventSystem current
        {
            get
            {
                enabledSystems.RemoveAll(system => system == null);
                return enabledSystems.Count > 0 ? enabledSystems[0] : null;
            }
            set
            {
                enabledSystems.Remove(value);
                if (value != null) enabledSystems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject { get { return selected; } }

        protected virtual void OnEnable()
        {
            if (!enabledSystems.Contains(this)) enabledSystems.Add(this);
        }

        protected virtual void OnDisable()
        {
            enabledSystems.Remove(this);
        }

        /// <summary>
        /// This stub only stores the new selection, whereas Unity's EventSystem sends a deselect
        /// event to the old object and a select event to the new one.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            this.selected = selected;
        }

        /// <summary>
        /// The pointer event data is ignored, and no select or deselect events are sent, unlike
        /// Unity.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            this.selected = selected;
        }

        public bool IsPointerOverGameObject()
        {
            return EngineHost.PointerOverUI != null;
        }

        /// <summary>
        /// The pointer id is ignored in this stub, unlike Unity, which checks the pointer with that
        /// id.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            return IsPointerOverGameObject();
        }

        /// <summary>
        /// This stub gives at most one result, taken from EngineHost.PointerOverUI with distance
        /// left at 0. Unity instead asks every active raycaster and sorts all of their hits.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            GameObject over = EngineHost.PointerOverUI;
            if (over != null)
            {
                raycastResults.Add(new RaycastResult { gameObject = over, module = over.GetComponentInParent<BaseRaycaster>(), screenPosition = eventData.position });
            }
        }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if (!(data is T)) throw new ArgumentException("Invalid type: " + data.GetType() + " passed to event expecting " + typeof(T));
            return data as T;
        }

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (handler, data) => handler.OnPointerEnter(ValidateEventData<PointerEventData>(data));
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (handler, data) => handler.OnPointerExit(ValidateEventData<PointerEventData>(data));
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (handler, data) => handler.OnPointerDown(ValidateEventData<PointerEventData>(data));
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (handler, data) => handler.OnPointerUp(ValidateEventData<PointerEventData>(data));
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (handler, data) => handler.OnPointerClick(ValidateEventData<PointerEventData>(data));
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (handler, data) => handler.OnBeginDrag(ValidateEventData<PointerEventData>(data));
        public static EventFunction<IDragHandler> dragHandler { get; } = (handler, data) => handler.OnDrag(ValidateEventData<PointerEventData>(data));
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (handler, data) => handler.OnEndDrag(ValidateEventData<PointerEventData>(data));
        public static EventFunction<IScrollHandler> scrollHandler { get; } = (handler, data) => handler.OnScroll(ValidateEventData<PointerEventData>(data));

        private static List<T> getHandlers<T>(GameObject target) where T : IEventSystemHandler
        {
            List<T> handlers = new List<T>();
            if (target == null || !target.activeInHierarchy) return handlers;
            foreach (Component component in target.GetComponents<Component>())
            {
                Behaviour behaviour = component as Behaviour;
                if (component is T handler && (behaviour == null || behaviour.isActiveAndEnabled))
                {
                    handlers.Add(handler);
                }
            }
            return handlers;
        }

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<T> handlers = getHandlers<T>(target);
            foreach (T handler in handlers)
            {
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception exception)
                {
                    Debug.LogError(exception.ToString());
                }
            }
            return handlers.Count > 0;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (Transform current = root == null ? null : root.transform; current != null; current = current.parent)
            {
                if (Execute(current.gameObject, eventData, callbackFunction)) return current.gameObject;
            }
            return null;
        }

        public static bool CanHandleEvent<T>(GameObject target) where T : IEventSystemHandler
        {
            return getHandlers<T>(target).Count > 0;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform current = root == null ? null : root.transform; current != null; current = current.parent)
            {
                if (CanHandleEvent<T>(current.gameObject)) return current.gameObject;
            }
            return null;
        }
    }

    public enum EventTriggerType
    {
        PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5, Drop = 6, Scroll = 7,
        UpdateSelected = 8, Select = 9, Deselect = 10, Move = 11, InitializePotentialDrag = 12, BeginDrag = 13, EndDrag = 14,
        Submit = 15, Cancel = 16
    }

    /// <summary>
    /// Entries for Drop, Select, Deselect, UpdateSelected, Move, InitializePotentialDrag, Submit
    /// and Cancel never fire in this stub, because only these handler interfaces are implemented.
    /// Unity's EventTrigger also implements the handlers for those events.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler,
        IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] private List<Entry> delegates = new List<Entry>();

        public List<Entry> triggers
        {
            get { return delegates; }
            set { delegates = value; }
        }

        private void execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in delegates.ToArray())
            {
                if (entry.eventID == id && entry.callback != null) entry.callback.Invoke(eventData);
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { execute(EventTriggerType.PointerEnter, eventData); }
        public virtual void OnPointerExit(PointerEventData eventData) { execute(EventTriggerType.PointerExit, eventData); }
        public virtual void OnPointerDown(PointerEventData eventData) { execute(EventTriggerType.PointerDown, eventData); }
        public virtual void OnPointerUp(PointerEventData eventData) { execute(EventTriggerType.PointerUp, eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) { execute(EventTriggerType.PointerClick, eventData); }
        public virtual void OnBeginDrag(PointerEventData eventData) { execute(EventTriggerType.BeginDrag, eventData); }
        public virtual void OnDrag(PointerEventData eventData) { execute(EventTriggerType.Drag, eventData); }
        public virtual void OnEndDrag(PointerEventData eventData) { execute(EventTriggerType.EndDrag, eventData); }
        public virtual void OnScroll(PointerEventData eventData) { execute(EventTriggerType.Scroll, eventData); }
    }
}
