// Part of the engine stand-in: Physics queries and RaycastHit. Nothing is simulated, but queries
// are answered for real against the live, enabled colliders of active objects (triggers included,
// as the engine does by default): rays and sphere casts are marched along each shape's distance,
// overlaps test the distance to each shape. Colliders the ray or sphere starts inside are skipped.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }

        public Transform transform {
            get { return collider != null ? collider.transform : null; }
        }
    }

    public static class Physics
    {
        internal const int DefaultRaycastLayers = ~(1 << 2);

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(ray, 0f, out hitInfo, maxDistance, layerMask, null, false);
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance)
        {
            return Cast(ray, radius, out hitInfo, maxDistance, DefaultRaycastLayers, null, false);
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask)
        {
            foreach (var c in Colliders(layerMask, null, false)) {
                Vector3 closest;
                if (c.Distance(position, out closest) <= radius) {
                    return true;
                }
            }
            return false;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            var result = new List<Collider>();
            foreach (var c in Colliders(layerMask, null, false)) {
                Vector3 closest;
                if (c.Distance(position, out closest) <= radius) {
                    result.Add(c);
                }
            }
            return result.ToArray();
        }

        static List<Collider> Colliders(int layerMask, Collider except, bool solidOnly)
        {
            var result = new List<Collider>();
            foreach (var c in Collider.Live()) {
                if (c == except || !c.enabled || (solidOnly && c.isTrigger) || c.gameObject == null || !c.gameObject.activeInHierarchy) {
                    continue;
                }
                int layer = c.gameObject.layer;
                if (layer < 0 || layer > 31 || (layerMask & (1 << layer)) == 0) {
                    continue;
                }
                result.Add(c);
            }
            return result;
        }

        /// <summary>The nearest collider a sphere of <paramref name="radius"/> (0 for a ray) meets moving along the ray.</summary>
        internal static bool Cast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask, Collider except, bool fromCharacter)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            float best = maxDistance;
            Vector3 dir = ray.direction;
            if (dir.sqrMagnitude < 1e-12f) {
                return false;
            }
            foreach (var c in Colliders(layerMask, except, fromCharacter)) {
                Vector3 closest;
                // skip shapes out of reach at once
                float toCenter = (c.WorldCenter() - ray.origin).magnitude;
                if (toCenter - c.BoundingRadius() - radius > best) {
                    continue;
                }
                float d0 = c.Distance(ray.origin, out closest) - radius;
                if (d0 <= 0f) {
                    if (fromCharacter) {
                        // the controller already rests on or in this collider
                        found = true;
                        best = 0f;
                        hitInfo = Hit(c, ray.origin, 0f);
                    }
                    continue;
                }
                float t = 0f;
                for (int i = 0; i < 256 && t <= best; ++i) {
                    Vector3 p = ray.origin + dir * t;
                    float d = c.Distance(p, out closest) - radius;
                    if (d < 1e-4f) {
                        if (t <= best) {
                            found = true;
                            best = t;
                            hitInfo = Hit(c, p, t);
                        }
                        break;
                    }
                    t += d;
                }
            }
            return found;
        }

        static RaycastHit Hit(Collider c, Vector3 at, float distance)
        {
            Vector3 closest;
            c.Distance(at, out closest);
            Vector3 n = at - closest;
            if (n.sqrMagnitude < 1e-10f) {
                // on the surface: the distance's gradient is the normal
                const float h = 1e-3f;
                Vector3 tmp;
                n = new Vector3(
                    c.Distance(at + new Vector3(h, 0f, 0f), out tmp) - c.Distance(at - new Vector3(h, 0f, 0f), out tmp),
                    c.Distance(at + new Vector3(0f, h, 0f), out tmp) - c.Distance(at - new Vector3(0f, h, 0f), out tmp),
                    c.Distance(at + new Vector3(0f, 0f, h), out tmp) - c.Distance(at - new Vector3(0f, 0f, h), out tmp));
            }
            return new RaycastHit { point = closest, normal = n.normalized, distance = distance, collider = c };
        }
    }
}
