// Stand-in for Unity's Camera, Physics and colliders (no Unity code; written from the game's calls).
// Perspective projection from the transform and the vertical field of view; raycasts hit active
// BoxColliders as oriented boxes in world space, nearest first. No renderer, no physics simulation.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public Color backgroundColor = new Color32(49, 77, 121, 5);
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public RenderTexture targetTexture;

        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.enabled && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }

        /// <summary>
        /// Only clears targetTexture to backgroundColor, whatever clearFlags says, and draws no
        /// objects. Without a target it does nothing, whereas Unity renders the scene to the
        /// screen.
        /// </summary>
        public void Render()
        {
            if (targetTexture != null)
            {
                targetTexture.fill(backgroundColor);
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = halfExtentsAt(local.z);
            float screenX = half.x != 0f ? (local.x / half.x + 1f) * 0.5f * pixelWidth : 0f;
            float screenY = half.y != 0f ? (local.y / half.y + 1f) * 0.5f * pixelHeight : 0f;
            return new Vector3(screenX, screenY, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector2 half = halfExtentsAt(position.z);
            Vector3 local = new Vector3((position.x / pixelWidth * 2f - 1f) * half.x, (position.y / pixelHeight * 2f - 1f) * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(origin, origin - transform.position);
        }

        private Vector2 halfExtentsAt(float distance)
        {
            float halfHeight = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * distance;
            return new Vector2(halfHeight * aspect, halfHeight);
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;

        /// <summary>
        /// Only BoxCollider overrides this, so any other collider type never reports a hit here.
        /// </summary>
        internal virtual bool raycast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override bool raycast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            Vector3 origin = transform.InverseTransformPoint(ray.origin);
            Vector3 direction = transform.InverseTransformPoint(ray.origin + ray.direction) - origin;
            Vector3 low = center - size * 0.5f, high = center + size * 0.5f;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int nearAxis = -1;
            float nearSign = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(direction[axis]) < 1e-12f)
                {
                    if (origin[axis] < low[axis] || origin[axis] > high[axis])
                    {
                        return false;
                    }
                    continue;
                }
                float first = (low[axis] - origin[axis]) / direction[axis];
                float second = (high[axis] - origin[axis]) / direction[axis];
                float sign = -1f;
                if (first > second)
                {
                    (first, second) = (second, first);
                    sign = 1f;
                }
                if (first > near)
                {
                    near = first;
                    nearAxis = axis;
                    nearSign = sign;
                }
                far = Math.Min(far, second);
            }
            if (nearAxis < 0 || near > far || near < 0f || near > maxDistance)
            {
                return false;
            }
            Vector3 localNormal = Vector3.zero;
            localNormal[nearAxis] = nearSign;
            hit.distance = near;
            hit.point = ray.GetPoint(near);
            hit.normal = (transform.rotation * localNormal).normalized;
            hit.collider = this;
            return true;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (collider.enabled && collider.gameObject.layer != 2 && collider.raycast(ray, maxDistance, out RaycastHit hit)
                    && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }
    }
}
