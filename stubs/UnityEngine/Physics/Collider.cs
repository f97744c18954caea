// Part of the engine stand-in: Collider and its shapes (BoxCollider, SphereCollider,
// CapsuleCollider, MeshCollider, CharacterController) and Rigidbody. Each shape knows its place in
// the world (from its transform) and its distance to a point, which is what Physics queries use.
// A MeshCollider counts as the box around its mesh. CharacterController.Move moves the transform
// and lands on a collider below it; Rigidbody keeps the velocity forces give it (nothing moves).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        static readonly List<Collider> all = new List<Collider>();

        public Collider()
        {
            lock (all) {
                all.Add(this);
            }
        }

        /// <summary>The colliders not destroyed yet, in creation order.</summary>
        internal static List<Collider> Live()
        {
            lock (all) {
                all.RemoveAll(c => !c);
                return new List<Collider>(all);
            }
        }

        public bool enabled { get; set; } = true;

        public bool isTrigger { get; set; }

        /// <summary>The world-space box around the collider.</summary>
        public Bounds bounds {
            // Unity gives the tight world-space axis-aligned box of the shape, but this stub gives
            // a cube whose side is twice the bounding radius, centred on the shape. A unit
            // BoxCollider at scale 1 has half-extents (0.5, 0.5, 0.5), whose magnitude is about
            // 0.866, so it reads about 1.73 on each side here instead of 1.
            get {
                float r = BoundingRadius();
                Vector3 c = WorldCenter();
                return new Bounds(c, new Vector3(2f * r, 2f * r, 2f * r));
            }
        }

        internal virtual Vector3 WorldCenter()
        {
            return transform.position;
        }

        internal virtual float BoundingRadius()
        {
            return 0f;
        }

        /// <summary>The point of the shape nearest to <paramref name="p"/> and the distance to it (negative inside).</summary>
        internal virtual float Distance(Vector3 p, out Vector3 closest)
        {
            closest = WorldCenter();
            return (p - closest).magnitude;
        }

        internal static float MaxAbs(Vector3 v)
        {
            return Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z)));
        }

        /// <summary>Distance from a point to a capsule given by its segment and radius.</summary>
        internal static float SegmentDistance(Vector3 p, Vector3 a, Vector3 b, float radius, out Vector3 closest)
        {
            Vector3 ab = b - a;
            float len2 = Vector3.Dot(ab, ab);
            float t = len2 > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2) : 0f;
            Vector3 axis = a + ab * t;
            Vector3 d = p - axis;
            float dist = d.magnitude;
            closest = dist > 1e-6f ? axis + d * (radius / dist) : axis + Vector3.up * radius;
            if (dist < radius) {
                closest = p;
            }
            return dist - radius;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        internal override Vector3 WorldCenter()
        {
            return transform.TransformPoint(center);
        }

        internal override float BoundingRadius()
        {
            return Math.Abs(radius) * MaxAbs(transform.lossyScale);
        }

        internal override float Distance(Vector3 p, out Vector3 closest)
        {
            Vector3 c = WorldCenter();
            float r = BoundingRadius();
            Vector3 d = p - c;
            float dist = d.magnitude;
            closest = dist < r ? p : (dist > 1e-6f ? c + d * (r / dist) : c + Vector3.up * r);
            return dist - r;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        internal override Vector3 WorldCenter()
        {
            return transform.TransformPoint(center);
        }

        internal virtual Vector3 HalfExtents()
        {
            Vector3 s = Vector3.Scale(size, transform.lossyScale) * 0.5f;
            return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
        }

        internal override float BoundingRadius()
        {
            return HalfExtents().magnitude;
        }

        internal override float Distance(Vector3 p, out Vector3 closest)
        {
            return BoxDistance(p, WorldCenter(), transform.rotation, HalfExtents(), out closest);
        }

        internal static float BoxDistance(Vector3 p, Vector3 c, Quaternion rotation, Vector3 half, out Vector3 closest)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (p - c);
            var q = new Vector3(Math.Abs(local.x) - half.x, Math.Abs(local.y) - half.y, Math.Abs(local.z) - half.z);
            var clamped = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
            closest = c + rotation * clamped;
            var outside = new Vector3(Math.Max(q.x, 0f), Math.Max(q.y, 0f), Math.Max(q.z, 0f));
            return outside.magnitude + Math.Min(Math.Max(q.x, Math.Max(q.y, q.z)), 0f);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        public float height { get; set; } = 2f;

        /// <summary>0 = X, 1 = Y, 2 = Z.</summary>
        public int direction { get; set; } = 1;

        internal override Vector3 WorldCenter()
        {
            return transform.TransformPoint(center);
        }

        internal void Segment(out Vector3 a, out Vector3 b, out float worldRadius)
        {
            CapsuleSegment(transform, center, radius, height, direction, out a, out b, out worldRadius);
        }

        internal static void CapsuleSegment(Transform t, Vector3 center, float radius, float height, int direction, out Vector3 a, out Vector3 b, out float worldRadius)
        {
            Vector3 scale = t.lossyScale;
            Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float axisScale = Math.Abs(direction == 0 ? scale.x : direction == 2 ? scale.z : scale.y);
            float radiusScale = direction == 0 ? Math.Max(Math.Abs(scale.y), Math.Abs(scale.z))
                : direction == 2 ? Math.Max(Math.Abs(scale.x), Math.Abs(scale.y))
                : Math.Max(Math.Abs(scale.x), Math.Abs(scale.z));
            worldRadius = Math.Abs(radius) * radiusScale;
            float half = Math.Max(0f, Math.Abs(height) * axisScale * 0.5f - worldRadius);
            Vector3 c = t.TransformPoint(center);
            Vector3 dir = (t.rotation * axis).normalized;
            a = c - dir * half;
            b = c + dir * half;
        }

        internal override float BoundingRadius()
        {
            Vector3 a, b;
            float r;
            Segment(out a, out b, out r);
            return (b - a).magnitude * 0.5f + r;
        }

        internal override float Distance(Vector3 p, out Vector3 closest)
        {
            Vector3 a, b;
            float r;
            Segment(out a, out b, out r);
            return SegmentDistance(p, a, b, r, out closest);
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        public bool convex { get; set; }

        Vector3 LocalCenter()
        {
            return sharedMesh != null ? sharedMesh.bounds.center : Vector3.zero;
        }

        Vector3 HalfExtents()
        {
            Vector3 e = sharedMesh != null ? Vector3.Scale(sharedMesh.bounds.extents, transform.lossyScale) : Vector3.zero;
            return new Vector3(Math.Abs(e.x), Math.Abs(e.y), Math.Abs(e.z));
        }

        internal override Vector3 WorldCenter()
        {
            return transform.TransformPoint(LocalCenter());
        }

        internal override float BoundingRadius()
        {
            return HalfExtents().magnitude;
        }

        internal override float Distance(Vector3 p, out Vector3 closest)
        {
            return BoxCollider.BoxDistance(p, WorldCenter(), transform.rotation, HalfExtents(), out closest);
        }
    }

    public class CharacterController : Collider
    {
        public float radius { get; set; } = 0.5f;

        public float height { get; set; } = 2f;

        public Vector3 center { get; set; }

        /// <summary>
        /// The skin width is fixed here, while in Unity skinWidth is a settable CharacterController
        /// property that only defaults to 0.08.
        /// </summary>
        const float skinWidth = 0.08f;

        public bool isGrounded { get; private set; }

        internal override Vector3 WorldCenter()
        {
            return transform.TransformPoint(center);
        }

        internal void Segment(out Vector3 a, out Vector3 b, out float worldRadius)
        {
            CapsuleCollider.CapsuleSegment(transform, center, radius, height, 1, out a, out b, out worldRadius);
        }

        internal override float BoundingRadius()
        {
            Vector3 a, b;
            float r;
            Segment(out a, out b, out r);
            return (b - a).magnitude * 0.5f + r;
        }

        internal override float Distance(Vector3 p, out Vector3 closest)
        {
            Vector3 a, b;
            float r;
            Segment(out a, out b, out r);
            return SegmentDistance(p, a, b, r, out closest);
        }

        /// <summary>Moves the transform by <paramref name="motion"/>; a downward move stops on the first solid collider below,
        /// which makes the controller grounded. Sideways moves pass through colliders.</summary>
        public void Move(Vector3 motion)
        {
            // Unity's Move returns CollisionFlags, but this one returns nothing. Unity's
            // controller is also stopped or slid by colliders met sideways or upward, not only by
            // one below.
            isGrounded = false;
            if (!enabled || transform == null) {
                return;
            }
            Vector3 a, b;
            float r;
            Segment(out a, out b, out r);
            Vector3 horizontal = new Vector3(motion.x, 0f, motion.z);
            Vector3 bottom = a.y <= b.y ? a : b;
            if (motion.y < 0f) {
                float reach = -motion.y + skinWidth;
                RaycastHit hit;
                if (Physics.Cast(new Ray(bottom + horizontal, Vector3.down), r, out hit, reach, Physics.DefaultRaycastLayers, this, true)) {
                    transform.position += horizontal + Vector3.down * Math.Max(0f, hit.distance - skinWidth);
                    isGrounded = true;
                    return;
                }
            }
            transform.position += motion;
        }
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Mass is fixed at 1 here, while Unity's Rigidbody.mass is a settable property that only
        /// defaults to 1.
        /// </summary>
        const float mass = 1f;

        internal Vector3 velocity;

        /// <summary>A continuous force over one physics step: velocity changes by force / mass * fixedDeltaTime.</summary>
        public void AddForce(Vector3 force)
        {
            // The velocity changes at once here, whereas Unity applies a continuous force during
            // the next physics step. Unity's AddForce also takes an optional ForceMode.
            velocity += force * (Time.fixedDeltaTime / Math.Max(mass, 1e-7f));
        }
    }
}
