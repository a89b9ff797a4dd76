// Stand-in for Unity: Transform and RectTransform (hierarchy, local and world space, no layout).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public class Transform : Component, IEnumerable
    {
        internal Vector3 localPositionValue;
        internal Quaternion localRotationValue = Quaternion.identity;
        internal Vector3 localScaleValue = Vector3.one;
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition { get { return localPositionValue; } set { localPositionValue = value; } }
        public Quaternion localRotation { get { return localRotationValue; } set { localRotationValue = value; } }
        public Vector3 localScale { get { return localScaleValue; } set { localScaleValue = value; } }

        public Vector3 position
        {
            get { return parentTransform == null ? localPositionValue : parentTransform.TransformPoint(localPositionValue); }
            set { localPositionValue = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotationValue : parentTransform.rotation * localRotationValue; }
            set { localRotationValue = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotationValue.eulerAngles; } set { localRotationValue = Quaternion.Euler(value); } }
        /// <summary>
        /// lossyScale here multiplies the parent's and own scales axis by axis and ignores
        /// rotation, whereas Unity's result also depends on rotation, so the two differ when a
        /// rotated parent is scaled unevenly.
        /// </summary>
        public Vector3 lossyScale { get { return parentTransform == null ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }

        public Transform root
        {
            get
            {
                Transform current = this;
                while (current.parentTransform != null)
                {
                    current = current.parentTransform;
                }
                return current;
            }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.Find(child => child.gameObjectField.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform current = this; current != null; current = current.parentTransform)
            {
                if (current == parent)
                {
                    return true;
                }
            }
            return false;
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, parentTransform))
            {
                return;
            }
            if (parent != null && parent.IsChildOf(this))
            {
                Debug.LogError("SetParent: '" + name + "' cannot be parented under its own child.");
                return;
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = gameObjectField.activeInHierarchy;
            bool wasAsset = gameObjectField.isAsset;
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                localScaleValue = parent == null ? worldScale : divide(worldScale, parent.lossyScale);
            }
            if (wasActive != gameObjectField.activeInHierarchy || wasAsset != gameObjectField.isAsset)
            {
                EngineHost.RefreshTree(gameObjectField);
            }
        }

        public void SetSiblingIndex(int index)
        {
            // A root transform has no sibling list here, so the call does nothing for it, whereas
            // Unity reorders root objects within their scene.
            if (parentTransform == null)
            {
                return;
            }
            List<Transform> siblings = parentTransform.children;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = localPositionValue + localRotationValue * Vector3.Scale(localScaleValue, point);
            return parentTransform == null ? local : parentTransform.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
            return divide(Quaternion.Inverse(localRotationValue) * (local - localPositionValue), localScaleValue);
        }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            rotate(Quaternion.Euler(eulers), relativeTo);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            rotate(Quaternion.AngleAxis(angle, axis), relativeTo);
        }

        private void rotate(Quaternion change, Space relativeTo)
        {
            if (relativeTo == Space.Self)
            {
                localRotationValue = localRotationValue * change;
            }
            else
            {
                rotation = change * rotation;
            }
        }

        public void LookAt(Vector3 worldPosition)
        {
            LookAt(worldPosition, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 direction = worldPosition - position;
            if (direction.sqrMagnitude > 1e-10f)
            {
                rotation = Quaternion.LookRotation(direction, worldUp);
            }
        }

        private static Vector3 divide(Vector3 value, Vector3 by)
        {
            return new Vector3(by.x == 0 ? 0 : value.x / by.x, by.y == 0 ? 0 : value.y / by.y, by.z == 0 ? 0 : value.z / by.z);
        }

        internal void copyLocalState(Transform source)
        {
            localPositionValue = source.localPositionValue;
            localRotationValue = source.localRotationValue;
            localScaleValue = source.localScaleValue;
            if (this is RectTransform rectTransform && source is RectTransform sourceRect)
            {
                rectTransform.sizeDeltaValue = sourceRect.sizeDeltaValue;
            }
        }

        internal void replaceWith(Transform replacement)
        {
            replacement.copyLocalState(this);
            replacement.parentTransform = parentTransform;
            if (parentTransform != null)
            {
                parentTransform.children[parentTransform.children.IndexOf(this)] = replacement;
            }
            replacement.children.AddRange(children);
            foreach (Transform child in children)
            {
                child.parentTransform = replacement;
            }
            GameObject owner = gameObjectField;
            replacement.gameObjectField = owner;
            owner.components[owner.components.IndexOf(this)] = replacement;
            owner.transformComponent = replacement;
            destroyed = true;
        }
    }

    public sealed class RectTransform : Transform
    {
        internal Vector2 sizeDeltaValue = new Vector2(100, 100);

        internal RectTransform()
        {
        }

        /// <summary>
        /// Anchors and pivot are not kept: anchoredPosition is simply the local x and y, and rect
        /// and the offsets assume a centred pivot. These match Unity only when the anchor point
        /// coincides with the parent's pivot and the pivot is at the centre.
        /// </summary>
        public Vector2 anchoredPosition { get { return new Vector2(localPositionValue.x, localPositionValue.y); } set { localPositionValue = new Vector3(value.x, value.y, localPositionValue.z); } }
        public Vector2 sizeDelta { get { return sizeDeltaValue; } set { sizeDeltaValue = value; } }
        public Rect rect { get { return new Rect(-sizeDeltaValue.x / 2, -sizeDeltaValue.y / 2, sizeDeltaValue.x, sizeDeltaValue.y); } }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - sizeDeltaValue / 2; }
            set
            {
                Vector2 max = offsetMax;
                sizeDeltaValue = max - value;
                anchoredPosition = value + sizeDeltaValue / 2;
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + sizeDeltaValue / 2; }
            set
            {
                Vector2 min = offsetMin;
                sizeDeltaValue = value - min;
                anchoredPosition = min + sizeDeltaValue / 2;
            }
        }
    }
}
