// Stand-in for the Unity engine (UnityEngine): colliders, layers and the sphere/ray casts (axis-aligned boxes, no simulation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    [Serializable]
    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "NonTouchable" };

        public int value;

        public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }

        public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName ?? "\0"); }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            float length = float.IsInfinity(maxDistance) ? 1e6f : maxDistance;
            foreach (Object o in Object.FindObjectsOfType(typeof(BoxCollider)))
            {
                var box = (BoxCollider)o;
                if (!box.enabled || (layerMask & (1 << box.gameObject.layer)) == 0)
                    continue;
                Vector3 scale = box.transform.lossyScale;
                Vector3 c = box.transform.position + Vector3.Scale(box.center, scale);
                Vector3 half = Vector3.Scale(box.size, scale) * 0.5f;
                half = new Vector3(Math.Abs(half.x) + radius, Math.Abs(half.y) + radius, Math.Abs(half.z) + radius);
                // Each box is treated as axis-aligned, so its rotation is ignored. It is also
                // grown by the radius along every axis, so corners count as hits where Unity's
                // sphere sweep would miss. A cast that starts inside a box gets distance 0 and
                // point equal to origin, whereas Unity gives such hits the point Vector3.zero.
                if (SegmentHitsBox(origin - c, dir, length, half, out float t))
                    hits.Add(new RaycastHit { collider = box, distance = t, point = origin + dir * t });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        // Slab test of the segment p + d*t, t in [0, length], against the box [-half, half].
        static bool SegmentHitsBox(Vector3 p, Vector3 d, float length, Vector3 half, out float tHit)
        {
            float tMin = 0f, tMax = length;
            tHit = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (p[i] < -half[i] || p[i] > half[i])
                        return false;
                    continue;
                }
                float t1 = (-half[i] - p[i]) / d[i], t2 = (half[i] - p[i]) / d[i];
                if (t1 > t2)
                {
                    float s = t1;
                    t1 = t2;
                    t2 = s;
                }
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                    return false;
            }
            tHit = tMin;
            return true;
        }
    }
}
