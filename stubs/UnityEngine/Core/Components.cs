// Stand-in for Unity: Component, Behaviour and MonoBehaviour (coroutines).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectField;

        public GameObject gameObject { get { return gameObjectField; } }
        public Transform transform { get { return gameObjectField?.transformComponent; } }
        public string tag { get { return gameObjectField.tag; } set { gameObjectField.tag = value; } }

        public bool CompareTag(string tag)
        {
            return gameObjectField.tag == tag;
        }

        public T GetComponent<T>()
        {
            return gameObjectField.GetComponent<T>();
        }

        public Component GetComponent(System.Type type)
        {
            return gameObjectField.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return gameObjectField.GetComponents<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return gameObjectField.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObjectField.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            return gameObjectField.GetComponentInParent<T>(includeInactive);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        internal bool awakeCalled;
        internal bool startCalled;
        internal bool live;
        internal bool startQueued;
        internal bool destroying;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag != value)
                {
                    enabledFlag = value;
                    EngineHost.Refresh(this);
                }
            }
        }

        public bool isActiveAndEnabled { get { return enabledFlag && gameObjectField != null && gameObjectField.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>
        /// Only the IEnumerator overload is offered, whereas Unity's StartCoroutine also accepts a
        /// method name.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (gameObjectField == null || !gameObjectField.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine);
        }

        /// <summary>
        /// Only this internal stop-all exists here, whereas Unity's MonoBehaviour also offers
        /// public StopCoroutine and StopAllCoroutines.
        /// </summary>
        internal void stopAllCoroutines()
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                coroutine.stop();
            }
        }
    }
}
