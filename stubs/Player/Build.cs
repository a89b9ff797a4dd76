// Stand-in for the Unity editor's part: builds UI objects and prefabs in code (what a scene or prefab file would hold).
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

namespace VoxelPlayer
{
    public static class Build
    {
        private static Sprite blankSprite;

        public static Sprite BlankSprite
        {
            get
            {
                if (blankSprite == null)
                {
                    blankSprite = Sprite("Blank");
                }
                return blankSprite;
            }
        }

        // A blank 4x4 sprite that carries a name, as an imported sprite asset would.
        public static Sprite Sprite(string name)
        {
            Texture2D texture = new Texture2D(4, 4);
            texture.name = name;
            Sprite sprite = UnityEngine.Sprite.Create(texture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }

        public static GameObject Ui(string name, Transform parent, float x = 0, float y = 0, float width = 100, float height = 100)
        {
            GameObject gameObject = new GameObject(name, typeof(RectTransform));
            RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
            if (parent != null)
            {
                rectTransform.SetParent(parent, false);
            }
            Place(rectTransform, x, y, width, height);
            return gameObject;
        }

        public static T Place<T>(T component, float x, float y, float width, float height) where T : Component
        {
            RectTransform rectTransform = (RectTransform)component.transform;
            rectTransform.anchoredPosition = new Vector2(x, y);
            rectTransform.sizeDelta = new Vector2(width, height);
            return component;
        }

        public static GameObject Node(string name, Transform parent)
        {
            GameObject gameObject = new GameObject(name);
            if (parent != null)
            {
                gameObject.transform.SetParent(parent, false);
            }
            return gameObject;
        }

        // A root canvas centred on the screen, so on-screen UI has its position inside the screen.
        public static GameObject Canvas(string name)
        {
            GameObject gameObject = Ui(name, null, 0, 0, Screen.width, Screen.height);
            gameObject.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            gameObject.AddComponent<Canvas>();
            gameObject.AddComponent<CanvasScaler>();
            return gameObject;
        }

        public static Text Text(Transform parent, string name, string text = "")
        {
            Text component = Ui(name, parent, 0, 0, 400, 80).AddComponent<Text>();
            component.text = text;
            return component;
        }

        public static Image Image(Transform parent, string name)
        {
            Image image = Ui(name, parent).AddComponent<Image>();
            image.sprite = BlankSprite;
            return image;
        }

        // A control on an image of its own that is also its target graphic.
        private static T selectable<T>(Transform parent, string name) where T : Selectable
        {
            Image image = Image(parent, name);
            T result = image.gameObject.AddComponent<T>();
            result.targetGraphic = image;
            return result;
        }

        // A persistent listener as a scene file holds it: a component's method, called without the event's value.
        private static void listen(UnityEventBase unityEvent, UnityAction call)
        {
            if (call != null)
            {
                unityEvent.AddPersistentListener(call);
            }
        }

        public static Button Button(Transform parent, string name, UnityAction onClick = null)
        {
            Button button = selectable<Button>(parent, name);
            listen(button.onClick, onClick);
            return button;
        }

        public static Slider Slider(Transform parent, string name, float min, float max, UnityAction onChanged = null)
        {
            GameObject gameObject = Ui(name, parent, 0, 0, 400, 40);
            Slider slider = gameObject.AddComponent<Slider>();
            slider.minValue = min;
            slider.maxValue = max;
            slider.value = min;
            listen(slider.onValueChanged, onChanged);
            return slider;
        }

        public static Toggle Toggle(Transform parent, string name, UnityAction onChanged = null)
        {
            Toggle toggle = selectable<Toggle>(parent, name);
            toggle.graphic = Image(toggle.transform, "Checkmark");
            listen(toggle.onValueChanged, onChanged);
            return toggle;
        }

        public static Dropdown Dropdown(Transform parent, string name, UnityAction onChanged = null)
        {
            Dropdown dropdown = selectable<Dropdown>(parent, name);
            dropdown.captionText = Text(dropdown.transform, "Label");
            listen(dropdown.onValueChanged, onChanged);
            return dropdown;
        }

        // A vertical scroll view; its viewport and content start with the view's size.
        public static ScrollRect Scroll(Transform parent, string name, float x, float y, float width, float height, out RectTransform content)
        {
            GameObject gameObject = Ui(name, parent, x, y, width, height);
            gameObject.AddComponent<Image>().sprite = BlankSprite;
            ScrollRect scrollRect = gameObject.AddComponent<ScrollRect>();
            GameObject viewport = Ui("Viewport", gameObject.transform, 0, 0, width, height);
            content = Ui("Content", viewport.transform, 0, 0, width, height).GetComponent<RectTransform>();
            scrollRect.viewport = viewport.GetComponent<RectTransform>();
            scrollRect.content = content;
            scrollRect.horizontal = false;
            scrollRect.vertical = true;
            return scrollRect;
        }

        // A grid of a fixed number of columns, 10 apart.
        public static GridLayoutGroup Grid(GameObject gameObject, int columns)
        {
            GridLayoutGroup grid = gameObject.AddComponent<GridLayoutGroup>();
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = columns;
            grid.spacing = new Vector2(10, 10);
            return grid;
        }

        public static EventTrigger.Entry TriggerEntry(EventTriggerType type, UnityAction call)
        {
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = type;
            entry.callback.AddPersistentListener(call);
            return entry;
        }

        public static GameObject Prefab(string name)
        {
            GameObject prefab = EngineHost.CreatePrefab(name);
            prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
            return prefab;
        }

        /// <summary>
        /// In Unity, an object reference that a scene leaves unassigned stays null. Here, instead,
        /// each null public or [SerializeField] field of type GameObject, or of a UnityEngine
        /// component type, gets a new child object named after the field. The field then holds that
        /// child, its transform, or a component added to it. Graphic, Collider and Renderer fields
        /// get an Image, a BoxCollider and a MeshRenderer. A null array field gets an empty array.
        /// </summary>
        public static void FillNullFields(Component component)
        {
            Assembly engine = typeof(Component).Assembly;
            for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
                    {
                        continue;
                    }
                    Type fieldType = field.FieldType;
                    object value = field.GetValue(component);
                    if (fieldType.IsArray)
                    {
                        if (value == null)
                        {
                            field.SetValue(component, Array.CreateInstance(fieldType.GetElementType(), 0));
                        }
                        continue;
                    }
                    bool isGameObject = fieldType == typeof(GameObject);
                    if (!isGameObject && !(typeof(Component).IsAssignableFrom(fieldType) && fieldType.Assembly == engine))
                    {
                        continue;
                    }
                    if (value is UnityEngine.Object existing && existing != null)
                    {
                        continue;
                    }
                    Type componentType = fieldType;
                    if (componentType == typeof(Graphic) || componentType == typeof(MaskableGraphic))
                    {
                        componentType = typeof(Image);
                    }
                    else if (componentType == typeof(Collider))
                    {
                        componentType = typeof(BoxCollider);
                    }
                    else if (componentType == typeof(Renderer))
                    {
                        componentType = typeof(MeshRenderer);
                    }
                    if (!isGameObject && componentType.IsAbstract)
                    {
                        continue;
                    }
                    bool isUi = component.transform is RectTransform || componentType == typeof(RectTransform);
                    GameObject child = isUi ? Ui(field.Name, component.transform) : Node(field.Name, component.transform);
                    if (isGameObject)
                    {
                        field.SetValue(component, child);
                    }
                    else if (typeof(Transform).IsAssignableFrom(componentType))
                    {
                        field.SetValue(component, child.transform);
                    }
                    else
                    {
                        Component added = child.AddComponent(componentType);
                        if (added is Image image)
                        {
                            image.sprite = BlankSprite;
                        }
                        field.SetValue(component, added);
                    }
                }
            }
        }

        public static AudioClip Clip(string name, float seconds)
        {
            // The clip holds only silence: mono at 44100 Hz, with at least one sample. An imported
            // clip would hold recorded sound.
            return AudioClip.Create(name, Math.Max(1, (int)(seconds * 44100)), 1, 44100, false);
        }

        public static VideoClip VideoClip(string name, float seconds)
        {
            return new VideoClip(name, seconds);
        }
    }
}
