// Stand-in for Unity: UnityEngine.Object with Unity's null semantics, Instantiate, Destroy and Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int nextInstanceId;
        private int instanceId = ++nextInstanceId;
        private string objectName = "";
        internal bool destroyed;

        public string name
        {
            get { return this is Component component && !ReferenceEquals(component.gameObjectField, null) ? component.gameObjectField.name : objectName; }
            set
            {
                if (this is Component component && !ReferenceEquals(component.gameObjectField, null))
                {
                    component.gameObjectField.name = value;
                }
                else
                {
                    objectName = value;
                }
            }
        }

        public override string ToString()
        {
            return destroyed ? "null" : name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            if (other is Object otherObject)
            {
                return this == otherObject;
            }
            return other == null && isNull(this);
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        private static bool isNull(Object target)
        {
            return ReferenceEquals(target, null) || target.destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = isNull(x);
            bool yNull = isNull(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return !isNull(exists);
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Cloner.Clone(original, parent, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, null, false, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Cloner.Clone(original, parent, false, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, null, false, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, false, position, rotation);
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            EngineHost.ScheduleDestroy(obj, t);
        }

        public static void DestroyObject(Object obj, float t = 0f)
        {
            EngineHost.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target as GameObject ?? (target as Component)?.gameObject;
            if (gameObject != null)
            {
                // The root of the given object is marked here, even when the object is a child,
                // whereas Unity only honours DontDestroyOnLoad for root objects and their
                // components and warns for any other.
                gameObject.transform.root.gameObject.dontDestroyOnLoad = true;
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] found = FindObjectsOfType<T>();
            return found.Length > 0 ? found[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>(false);
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            return Array.ConvertAll(findAll(typeof(T), includeInactive), item => (T)item);
        }

        private static Object[] findAll(Type type, bool includeInactive)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject gameObject in EngineHost.AllObjects)
            {
                if (gameObject.destroyed || !(includeInactive || gameObject.activeInHierarchy) || gameObject.isAsset)
                {
                    continue;
                }
                if (type.IsInstanceOfType(gameObject))
                {
                    found.Add(gameObject);
                }
                foreach (Component component in gameObject.components)
                {
                    if (type.IsInstanceOfType(component))
                    {
                        found.Add(component);
                    }
                }
            }
            return found.ToArray();
        }

        internal Object shallowCopy()
        {
            Object copy = (Object)MemberwiseClone();
            copy.destroyed = false;
            copy.instanceId = ++nextInstanceId;
            return copy;
        }
    }
}
