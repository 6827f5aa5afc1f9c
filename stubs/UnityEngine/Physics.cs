// Stand-in for the Unity engine: physics components, which keep their state and simulate nothing; queries (ray, sphere and
// capsule casts, sphere overlaps) meet the enabled colliders of the active GameObjects: sphere, box, capsule, a mesh by its bounds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
    public enum PhysicMaterialCombine { Average = 0, Minimum = 2, Multiply = 1, Maximum = 3 }

    public class PhysicMaterial : Object
    {
        public float bounciness { get; set; }
        public float dynamicFriction { get; set; }
        public PhysicMaterialCombine frictionCombine { get; set; }
        public PhysicMaterialCombine bounceCombine { get; set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicMaterial material { get; set; }
        public PhysicMaterial sharedMaterial { get { return material; } set { material = value; } }
        public Bounds bounds { get { var b = new Bounds(transform.position, Vector3.zero); if (Shape(out var s)) b.SetMinMax(s.Min, s.Max); return b; } }
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            return Shape(out var s) && Physics.Cast(this, s, ray.origin, ray.origin, 0f, ray.direction, maxDistance, out hitInfo);
        }
        public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }

        // The collider in world space: a box (center, rotation, half extents), or the points within r of the segment a-b.
        internal virtual bool Shape(out PhysicsShape s) { s = new PhysicsShape(); return false; }
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        internal override bool Shape(out PhysicsShape s)
        {
            Vector3 k = transform.lossyScale;
            Vector3 c = transform.TransformPoint(center);
            s = new PhysicsShape { a = c, b = c, r = radius * Mathf.Max(Mathf.Abs(k.x), Mathf.Max(Mathf.Abs(k.y), Mathf.Abs(k.z))) };
            return true;
        }
    }
    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
        internal override bool Shape(out PhysicsShape s)
        {
            Vector3 k = transform.lossyScale;
            s = new PhysicsShape { box = true, a = transform.TransformPoint(center), rot = transform.rotation,
                ext = Vector3.Scale(size * 0.5f, new Vector3(Mathf.Abs(k.x), Mathf.Abs(k.y), Mathf.Abs(k.z))) };
            return true;
        }
    }
    public class CapsuleCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public Vector3 center { get; set; }
        public int direction { get; set; } = 1;
        internal override bool Shape(out PhysicsShape s)
        {
            Vector3 k = transform.lossyScale, axis = Vector3.zero;
            k = new Vector3(Mathf.Abs(k.x), Mathf.Abs(k.y), Mathf.Abs(k.z));
            axis[direction] = 1f;
            float r = radius * Mathf.Max(k[(direction + 1) % 3], k[(direction + 2) % 3]);
            Vector3 c = transform.TransformPoint(center), half = transform.rotation * axis * Mathf.Max(height * k[direction] * 0.5f - r, 0f);
            s = new PhysicsShape { a = c - half, b = c + half, r = r };
            return true;
        }
    }
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        internal override bool Shape(out PhysicsShape s)
        {
            s = new PhysicsShape();
            if (sharedMesh == null) return false;
            Bounds m = sharedMesh.bounds;
            Vector3 min = transform.TransformPoint(m.min), max = min;
            for (int i = 1; i < 8; i++)
            {
                Vector3 p = transform.TransformPoint(m.center + Vector3.Scale(m.extents, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1)));
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
            }
            s = new PhysicsShape { box = true, a = (min + max) * 0.5f, rot = Quaternion.identity, ext = (max - min) * 0.5f };
            return true;
        }
    }

    internal struct PhysicsShape
    {
        public bool box;
        public Vector3 a, b, ext;
        public float r;
        public Quaternion rot;

        public Vector3 Min { get { return box ? a - Reach : Vector3.Min(a, b) - Vector3.one * r; } }
        public Vector3 Max { get { return box ? a + Reach : Vector3.Max(a, b) + Vector3.one * r; } }
        Vector3 Reach
        {
            get
            {
                Vector3 x = rot * new Vector3(ext.x, 0f, 0f), y = rot * new Vector3(0f, ext.y, 0f), z = rot * new Vector3(0f, 0f, ext.z);
                return new Vector3(Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x), Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y), Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
            }
        }

        // The point of the shape's core (the box, or the segment a-b) nearest to p, and the way out from it towards p
        // (on a box's face, or with p inside it, the normal of the nearest face).
        public Vector3 Closest(Vector3 p, out Vector3 normal)
        {
            if (!box)
            {
                Vector3 ab = b - a;
                float len2 = Vector3.Dot(ab, ab);
                Vector3 q = len2 > 0f ? a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2) : a;
                normal = (p - q).normalized;
                return q;
            }
            Quaternion inv = Quaternion.Inverse(rot);
            Vector3 local = inv * (p - a), clamped = Vector3.Max(-ext, Vector3.Min(ext, local)), d = local - clamped;
            if (d.magnitude < 1e-5f)
            {
                int face = 0;
                for (int i = 1; i < 3; i++) if (Mathf.Abs(local[i]) - ext[i] > Mathf.Abs(local[face]) - ext[face]) face = i;
                d = Vector3.zero;
                d[face] = local[face] < 0f ? -1f : 1f;
            }
            normal = (rot * d).normalized;
            return a + rot * clamped;
        }

        // The nearest points of the segment p0-p1 and the shape's core (golden section along the segment: the distance is convex).
        public float Distance(Vector3 p0, Vector3 p1, out Vector3 onSegment, out Vector3 onShape, out Vector3 normal)
        {
            float lo = 0f, hi = 1f;
            if (p0 != p1)
                for (int i = 0; i < 40; i++)
                {
                    float m1 = hi - (hi - lo) * 0.618034f, m2 = lo + (hi - lo) * 0.618034f;
                    Vector3 q1 = Vector3.LerpUnclamped(p0, p1, m1), q2 = Vector3.LerpUnclamped(p0, p1, m2);
                    if ((q1 - Closest(q1, out _)).sqrMagnitude < (q2 - Closest(q2, out _)).sqrMagnitude) hi = m2; else lo = m1;
                }
            onSegment = Vector3.LerpUnclamped(p0, p1, (lo + hi) * 0.5f);
            onShape = Closest(onSegment, out normal);
            return (onSegment - onShape).magnitude;
        }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Vector3 relativeVelocity { get; internal set; }
    }

    public sealed class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        const float mass = 1f;
        public bool isKinematic { get; set; }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        public void AddForce(Vector3 force, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: velocity += force / mass * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                default: velocity += force; break;
            }
        }
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            angularVelocity += mode == ForceMode.Impulse || mode == ForceMode.VelocityChange ? torque : torque * Time.fixedDeltaTime;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        const int DefaultRaycastLayers = -5;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            return First(CastAll(origin, origin, 0f, direction, maxDistance, layerMask, q), out hitInfo);
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, q);
        }
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            return First(CastAll(origin, origin, radius, direction, maxDistance, layerMask, q), out hitInfo);
        }
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            return First(CastAll(point1, point2, radius, direction, maxDistance, layerMask, q), out hitInfo);
        }
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            return CastAll(origin, origin, radius, direction, maxDistance, layerMask, q);
        }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var found = new List<Collider>();
            foreach (var (c, s) in Colliders(layerMask, q))
                if (s.Distance(position, position, out _, out _, out _) <= s.r + radius) found.Add(c);
            return found.ToArray();
        }
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            Collider[] found = OverlapSphere(position, radius, layerMask, q);
            int n = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }

        static bool First(RaycastHit[] hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
            return hits.Length > 0;
        }

        // The enabled colliders of the active GameObjects on the mask's layers (triggers unless the query ignores them).
        static IEnumerable<(Collider, PhysicsShape)> Colliders(int layerMask, QueryTriggerInteraction q)
        {
            foreach (Collider c in Engine.FindObjects(typeof(Collider)))
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore) && c.Shape(out var s))
                    yield return (c, s);
        }

        // The hits of the segment p0-p1 swollen by radius, swept along direction up to maxDistance, nearest first.
        static RaycastHit[] CastAll(Vector3 p0, Vector3 p1, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            foreach (var (c, s) in Colliders(layerMask, q))
                if (Cast(c, s, p0, p1, radius, direction.normalized, maxDistance, out var hit)) hits.Add(hit);
            return hits.OrderBy(h => h.distance).ToArray();
        }

        // Newton's steps on the distance along the sweep: it is convex, so each step stops short of the first contact.
        // A shape that the swept one overlaps at the start is not hit, as in Unity.
        internal static bool Cast(Collider c, PhysicsShape s, Vector3 p0, Vector3 p1, float radius, Vector3 dir, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            float t = 0f;
            for (int i = 0; i < 64 && t <= maxDistance; i++)
            {
                float gap = s.Distance(p0 + dir * t, p1 + dir * t, out _, out Vector3 onShape, out Vector3 normal) - s.r - radius;
                if (gap <= 0f && i == 0) return false;
                if (gap <= 1e-4f)
                {
                    hit = new RaycastHit { point = onShape + normal * s.r, normal = normal, distance = t, collider = c };
                    return true;
                }
                float slope = Vector3.Dot(dir, normal);
                if (slope > -1e-6f) return false;
                t -= gap / slope;
            }
            return false;
        }
    }
}
