// Stand-in for Unity: Instantiate's copy of a hierarchy with its serialised fields and remapped references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

#pragma warning disable SYSLIB0050

namespace UnityEngine
{
    internal sealed class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        private static readonly object skip = new object();
        private readonly Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObjectField;
            if (source == null)
            {
                Object copy = original.shallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Cloner cloner = new Cloner();
            GameObject clone = cloner.cloneTree(source, parent);
            clone.name = source.name + "(Clone)";
            Transform sourceTransform = source.transformComponent;
            Transform cloneTransform = clone.transformComponent;
            if (position.HasValue)
            {
                cloneTransform.position = position.Value;
                cloneTransform.rotation = rotation.Value;
            }
            else if (parent == null || worldPositionStays)
            {
                cloneTransform.position = sourceTransform.position;
                cloneTransform.rotation = sourceTransform.rotation;
            }
            foreach (KeyValuePair<Object, Object> pair in cloner.map)
            {
                if (pair.Key is Component component && !(component is Transform))
                {
                    cloner.copyFields(component, pair.Value, component.GetType(), 0);
                }
            }
            EngineHost.RefreshTree(clone);
            return cloner.map[original];
        }

        private GameObject cloneTree(GameObject source, Transform parent)
        {
            GameObject copy = new GameObject(source.name, false);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.activeSelfFlag = source.activeSelfFlag;
            map[source] = copy;
            foreach (Component component in source.components)
            {
                Component created;
                if (component is Transform transform)
                {
                    Transform copiedTransform = transform is RectTransform ? new RectTransform() : new Transform();
                    copiedTransform.copyLocalState(transform);
                    copy.transformComponent = copiedTransform;
                    if (parent != null)
                    {
                        copiedTransform.parentTransform = parent;
                        parent.children.Add(copiedTransform);
                    }
                    created = copiedTransform;
                }
                else
                {
                    created = (Component)Activator.CreateInstance(component.GetType(), true);
                    if (component is Behaviour behaviour)
                    {
                        ((Behaviour)created).enabledFlag = behaviour.enabledFlag;
                    }
                }
                copy.attach(created);
                map[component] = created;
            }
            foreach (Transform child in source.transformComponent.children)
            {
                cloneTree(child.gameObjectField, copy.transformComponent);
            }
            return copy;
        }

        private Object remap(Object target)
        {
            return target != null && map.TryGetValue(target, out Object mapped) ? mapped : target;
        }

        private void copyFields(object source, object target, Type type, int depth)
        {
            for (Type current = type; current != null && current != typeof(MonoBehaviour) && current != typeof(Behaviour) && current != typeof(Component) && current != typeof(object); current = current.BaseType)
            {
                foreach (FieldInfo field in serialisedFields(current))
                {
                    object value = copyValue(field.GetValue(source), depth);
                    if (value != skip)
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        private object copyValue(object value, int depth)
        {
            // A null plain-class field stays null in the copy, whereas Unity's serializer gives
            // the clone a new instance of the field's declared type.
            if (value == null)
            {
                return null;
            }
            if (value is Object unityObject)
            {
                return remap(unityObject);
            }
            // Arrays, lists and plain-class copies are built from this runtime type, so a subclass
            // instance stays a subclass; without SerializeReference, Unity serializes such a field
            // as its declared type and drops the subclass data.
            Type type = value.GetType();
            if (type.IsValueType || value is string)
            {
                return value;
            }
            if (value is UnityEventBase unityEvent)
            {
                return unityEvent.CloneRemapped(remap);
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int index = 0; index < array.Length; index++)
                {
                    copy.SetValue(copyValue(array.GetValue(index), depth + 1), index);
                }
                return copy;
            }
            if (value is IList list)
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                {
                    copy.Add(copyValue(item, depth + 1));
                }
                return copy;
            }
            if (depth > 10)
            {
                return null;
            }
            object instance = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            copyFields(value, instance, type, depth + 1);
            return instance;
        }

        private static FieldInfo[] serialisedFields(Type type)
        {
            if (!fieldCache.TryGetValue(type, out FieldInfo[] fields))
            {
                fields = Array.FindAll(type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                    field => !field.IsInitOnly && !field.IsNotSerialized && (field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && serialisable(field.FieldType, true));
                fieldCache[type] = fields;
            }
            return fields;
        }

        private static bool serialisable(Type type, bool allowCollection)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || typeof(UnityEventBase).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsArray)
            {
                return allowCollection && type.GetArrayRank() == 1 && serialisable(type.GetElementType(), false);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return allowCollection && serialisable(type.GetGenericArguments()[0], false);
            }
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract || type == typeof(object))
            {
                return false;
            }
            return type.IsValueType ? type.Assembly == typeof(Object).Assembly || type.IsSerializable : type.IsSerializable && type.Assembly != typeof(object).Assembly;
        }
    }
}
