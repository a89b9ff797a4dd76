// Stand-in for the low-poly water asset's displacement query: a gentle wave around the sampled point's height.
using UnityEngine;

namespace LPWAsset
{
    public static class Displacement
    {
        public static float Get(Vector3 position, Material material)
        {
            float time = Time.time;
            return position.y + 0.05f * Mathf.Sin(time * 1.5f + position.x * 0.7f) + 0.03f * Mathf.Sin(time * 1.1f + position.z * 0.9f);
        }
    }
}
