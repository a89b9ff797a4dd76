// Stand-in for Unity's Rect, Ray, Plane, Bounds and RaycastHit (no Unity code; written from the game's calls).
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// With a negative width or height these give the smaller and larger edge, whereas Unity's
        /// xMin is always x and xMax always x plus width. The two agree for sizes of zero or more,
        /// so for Rect(10, 0, -4, 1) this xMin is 6 but Unity's is 10.
        /// </summary>
        public float xMin { get { return Math.Min(x, x + width); } }
        public float yMin { get { return Math.Min(y, y + height); } }
        public float xMax { get { return Math.Max(x, x + width); } }
        public float yMax { get { return Math.Max(y, y + height); } }
        public bool Equals(Rect other) { return x.Equals(other.x) && y.Equals(other.y) && width.Equals(other.width) && height.Equals(other.height); }
        public override bool Equals(object other) { return other is Rect r && Equals(r); }
        public override int GetHashCode() { return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1); }
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
        }
    }

    public struct Ray
    {
        private Vector3 originValue;
        private Vector3 directionValue;

        public Ray(Vector3 origin, Vector3 direction)
        {
            originValue = origin;
            directionValue = direction.normalized;
        }

        public Vector3 origin { get { return originValue; } set { originValue = value; } }
        public Vector3 direction { get { return directionValue; } set { directionValue = value.normalized; } }

        public Vector3 GetPoint(float distance) { return originValue + directionValue * distance; }

        public override string ToString() { return "Origin: " + originValue + ", Dir: " + directionValue; }
    }

    public struct Plane
    {
        private Vector3 normalValue;
        private float distanceValue;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normalValue = inNormal.normalized;
            distanceValue = -Vector3.Dot(normalValue, inPoint);
        }

        public Plane(Vector3 inNormal, float d)
        {
            normalValue = inNormal.normalized;
            distanceValue = d;
        }

        public Vector3 normal { get { return normalValue; } set { normalValue = value; } }
        public float distance { get { return distanceValue; } set { distanceValue = value; } }

        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, normalValue);
            float toPlane = -Vector3.Dot(ray.origin, normalValue) - distanceValue;
            if (Mathf.Approximately(along, 0f))
            {
                enter = 0f;
                return false;
            }
            enter = toPlane / along;
            return enter > 0f;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }
}
