// Stand-in for Unity: GameObject with components, activation, tags and Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformComponent;
        internal bool activeSelfFlag = true;
        internal bool dontDestroyOnLoad;
        internal bool prefabAsset;

        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws when the tag is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored as the layer here, whereas Unity rejects values outside 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool withTransform)
        {
            this.name = name;
            if (withTransform)
            {
                transformComponent = new Transform();
                attach(transformComponent);
            }
            EngineHost.Register(this);
        }

        internal void attach(Component component)
        {
            component.gameObjectField = this;
            components.Add(component);
        }

        public Transform transform { get { return transformComponent; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfFlag; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform current = transformComponent; current != null; current = current.parentTransform)
                {
                    if (!current.gameObjectField.activeSelfFlag)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        internal bool isAsset { get { return transformComponent.root.gameObjectField.prefabAsset; } }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value)
            {
                return;
            }
            activeSelfFlag = value;
            EngineHost.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(transformComponent is RectTransform))
                {
                    transformComponent.replaceWith(new RectTransform());
                }
                return transformComponent;
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            attach(component);
            if (component is Behaviour behaviour)
            {
                EngineHost.Refresh(behaviour);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            return components.Find(type.IsInstanceOfType);
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            collect(this, found);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            collectChildren(transformComponent, includeInactive, found);
            return found.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform current = transformComponent; current != null; current = current.parentTransform)
            {
                if (includeInactive || current.gameObjectField.activeInHierarchy)
                {
                    T found = current.gameObjectField.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default(T);
        }

        private static void collect<T>(GameObject gameObject, List<T> found)
        {
            foreach (Component component in gameObject.components)
            {
                if (component is T item)
                {
                    found.Add(item);
                }
            }
        }

        private static void collectChildren<T>(Transform transform, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !transform.gameObjectField.activeInHierarchy)
            {
                return;
            }
            collect(transform.gameObjectField, found);
            foreach (Transform child in transform.children.ToArray())
            {
                collectChildren(child, includeInactive, found);
            }
        }

        public static GameObject Find(string name)
        {
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject gameObject in EngineHost.SceneObjects())
            {
                if (gameObject.activeInHierarchy && matchesPath(gameObject.transformComponent, parts, name.StartsWith("/")))
                {
                    return gameObject;
                }
            }
            return null;
        }

        private static bool matchesPath(Transform transform, string[] parts, bool fromRoot)
        {
            for (int index = parts.Length - 1; index >= 0; index--)
            {
                if (transform == null || transform.gameObjectField.name != parts[index])
                {
                    return false;
                }
                transform = transform.parentTransform;
            }
            return !fromRoot || transform == null;
        }
    }
}
