// Plain stand-in for the Unity engine (not Unity's code): 2D physics on world bounds (colliders, queries, triggers, bodies).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct ContactFilter2D
    {
        public bool useTriggers;

        public bool IsFilteringTrigger(Collider2D collider) { return !useTriggers && collider.isTrigger; }
    }

    public struct RaycastHit2D
    {
        public Vector2 point;
        public Vector2 normal;
        public float distance;
        public float fraction;
        public Collider2D collider;

        // As in Unity: the transform of the collider's Rigidbody2D when it has one, else the collider's.
        public Transform transform { get { return rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null; } }
        public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset;
        public bool isTrigger;

        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

        // World-space box around the shape (z: the transform's, no depth).
        public abstract Bounds bounds { get; }

        public abstract bool OverlapPoint(Vector2 point);

        // Distance along the ray (direction normalized) where it enters the shape, or -1.
        internal abstract float RayEnter(Vector2 origin, Vector2 direction, float maxDistance, out Vector2 normal);

        internal Vector2 worldCenter { get { return transform.TransformPoint(offset); } }

        /// <summary>
        /// Ignores the attached body's simulated flag, so the colliders of a body with simulated
        /// set to false still take part in queries and triggers, while in Unity they drop out.
        /// </summary>
        internal bool Simulated { get { return isActiveAndEnabled && !destroyed; } }

        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            int n = 0;
            foreach (Collider2D other in Physics2D.Overlapping(this, contactFilter))
            {
                if (n >= results.Length) break;
                results[n++] = other;
            }
            return n;
        }

        public int OverlapCollider(ContactFilter2D contactFilter, List<Collider2D> results)
        {
            results.Clear();
            results.AddRange(Physics2D.Overlapping(this, contactFilter));
            return results.Count;
        }

        /// <summary>
        /// Measures the shapes at the moment of the call, while Unity answers from the contacts
        /// found at its last physics step.
        /// </summary>
        public bool IsTouching(Collider2D collider) { return Physics2D.Overlap(this, collider); }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        public override Bounds bounds
        {
            get
            {
                Vector2 h = size * 0.5f;
                Vector3 a = transform.TransformPoint(offset + new Vector2(-h.x, -h.y));
                Vector3 b = transform.TransformPoint(offset + new Vector2(h.x, -h.y));
                Vector3 c = transform.TransformPoint(offset + new Vector2(-h.x, h.y));
                Vector3 d = transform.TransformPoint(offset + new Vector2(h.x, h.y));
                Vector3 min = Vector3.Min(Vector3.Min(a, b), Vector3.Min(c, d));
                Vector3 max = Vector3.Max(Vector3.Max(a, b), Vector3.Max(c, d));
                float z = transform.position.z;
                return new Bounds(new Vector3((min.x + max.x) / 2f, (min.y + max.y) / 2f, z), new Vector3(max.x - min.x, max.y - min.y, 0f));
            }
        }

        public override bool OverlapPoint(Vector2 point)
        {
            Vector3 local = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
            return Math.Abs(local.x - offset.x) <= size.x / 2f && Math.Abs(local.y - offset.y) <= size.y / 2f;
        }

        /// <summary>
        /// The ray meets the world axis-aligned bounds, so a rotated box is hit where its larger
        /// enclosing box begins, while Unity tests the rotated box itself.
        /// </summary>
        internal override float RayEnter(Vector2 origin, Vector2 direction, float maxDistance, out Vector2 normal)
        {
            Bounds b = bounds;
            normal = -direction;
            float tMin = 0f, tMax = maxDistance;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = origin[axis], d = direction[axis], lo = b.min[axis], hi = b.max[axis];
                if (Math.Abs(d) < 1e-12f)
                {
                    if (o < lo || o > hi) return -1f;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                Vector2 n = Vector2.zero;
                n[axis] = -1f;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; n[axis] = 1f; }
                if (t1 > tMin) { tMin = t1; normal = n; }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) return -1f;
            }
            return tMin;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal float worldRadius
        {
            get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); }
        }

        public override Bounds bounds
        {
            get
            {
                Vector2 c = worldCenter;
                float r = worldRadius;
                return new Bounds(new Vector3(c.x, c.y, transform.position.z), new Vector3(2f * r, 2f * r, 0f));
            }
        }

        public override bool OverlapPoint(Vector2 point) { return (point - worldCenter).sqrMagnitude <= worldRadius * worldRadius; }

        internal override float RayEnter(Vector2 origin, Vector2 direction, float maxDistance, out Vector2 normal)
        {
            Vector2 c = worldCenter;
            float r = worldRadius;
            Vector2 m = origin - c;
            normal = -direction;
            float cc = Vector2.Dot(m, m) - r * r;
            if (cc <= 0f) return 0f;
            float b = Vector2.Dot(m, direction);
            if (b > 0f) return -1f;
            float disc = b * b - cc;
            if (disc < 0f) return -1f;
            float t = -b - (float)Math.Sqrt(disc);
            if (t > maxDistance) return -1f;
            normal = (origin + direction * t - c).normalized;
            return t;
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float gravityScale = 1f;
        public bool freezeRotation;
        public bool simulated = true;

        // Tied to the transform (z kept).
        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public float rotation
        {
            get { return transform.eulerAngles.z; }
            set { Vector3 e = transform.eulerAngles; transform.eulerAngles = new Vector3(e.x, e.y, value); }
        }

        // Moves at once (Unity moves at the next physics step).
        public void MovePosition(Vector2 position) { this.position = position; }
    }

    public class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool queriesHitTriggers = true;

        static bool InMask(Collider2D c, int layerMask) { return (layerMask & (1 << c.gameObject.layer)) != 0; }

        static List<Collider2D> Colliders()
        {
            var list = new List<Collider2D>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
                if (c.Simulated) list.Add(c);
            return list;
        }

        static bool CircleTouchesBox(Vector2 c, float r, Bounds b)
        {
            float x = Mathf.Clamp(c.x, b.min.x, b.max.x), y = Mathf.Clamp(c.y, b.min.y, b.max.y);
            return (new Vector2(x, y) - c).sqrMagnitude <= r * r;
        }

        // Two shapes overlap: circles as circles, boxes as their world bounds.
        internal static bool Overlap(Collider2D a, Collider2D b)
        {
            var ca = a as CircleCollider2D;
            var cb = b as CircleCollider2D;
            if (ca != null && cb != null)
            {
                float r = ca.worldRadius + cb.worldRadius;
                return (ca.worldCenter - cb.worldCenter).sqrMagnitude <= r * r;
            }
            if (ca != null) return CircleTouchesBox(ca.worldCenter, ca.worldRadius, b.bounds);
            if (cb != null) return CircleTouchesBox(cb.worldCenter, cb.worldRadius, a.bounds);
            // Unity tests a rotated box by its real outline, not by these enclosing bounds.
            Bounds ba = a.bounds, bb = b.bounds;
            return ba.min.x <= bb.max.x && ba.max.x >= bb.min.x && ba.min.y <= bb.max.y && ba.max.y >= bb.min.y;
        }

        // Colliders of the same body (or object) never touch each other.
        static bool SameBody(Collider2D a, Collider2D b)
        {
            if (a.gameObject == b.gameObject) return true;
            Rigidbody2D ra = a.attachedRigidbody;
            return ra != null && ra == b.attachedRigidbody;
        }

        internal static List<Collider2D> Overlapping(Collider2D self, ContactFilter2D filter)
        {
            var found = new List<Collider2D>();
            if (!self.Simulated) return found;
            foreach (Collider2D other in Colliders())
            {
                if (other == self || SameBody(self, other)) continue;
                if (filter.IsFilteringTrigger(other)) continue;
                if (Overlap(self, other)) found.Add(other);
            }
            return found;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) { return OverlapCircleAll(point, radius, DefaultRaycastLayers); }
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            var found = new List<Collider2D>();
            foreach (Collider2D c in Colliders())
            {
                if (!InMask(c, layerMask) || (c.isTrigger && !queriesHitTriggers)) continue;
                var circle = c as CircleCollider2D;
                // A box is tested by its world bounds here, so a rotated box reaches further than
                // it does in Unity.
                bool hit = circle != null
                    ? (circle.worldCenter - point).sqrMagnitude <= (circle.worldRadius + radius) * (circle.worldRadius + radius)
                    : CircleTouchesBox(point, radius, c.bounds);
                if (hit) found.Add(c);
            }
            return found.ToArray();
        }

        public static Collider2D OverlapPoint(Vector2 point) { return OverlapPoint(point, DefaultRaycastLayers); }
        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            foreach (Collider2D c in Colliders())
                if (InMask(c, layerMask) && (!c.isTrigger || queriesHitTriggers) && c.OverlapPoint(point)) return c;
            return null;
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) { return RaycastAll(origin, direction, float.PositiveInfinity, DefaultRaycastLayers); }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance) { return RaycastAll(origin, direction, distance, DefaultRaycastLayers); }

        // Every collider on the ray within the distance, nearest first.
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var hits = new List<RaycastHit2D>();
            Vector2 dir = direction.normalized;
            if (dir.sqrMagnitude == 0f) return hits.ToArray();
            foreach (Collider2D c in Colliders())
            {
                if (!InMask(c, layerMask) || (c.isTrigger && !queriesHitTriggers)) continue;
                Vector2 normal;
                float t = c.RayEnter(origin, dir, distance, out normal);
                if (t < 0f || t > distance) continue;
                hits.Add(new RaycastHit2D
                {
                    collider = c,
                    point = origin + dir * t,
                    normal = normal,
                    distance = t,
                    fraction = float.IsInfinity(distance) || distance == 0f ? 0f : t / distance
                });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return Raycast(origin, direction, float.PositiveInfinity, DefaultRaycastLayers); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) { return Raycast(origin, direction, distance, DefaultRaycastLayers); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D[] all = RaycastAll(origin, direction, distance, layerMask);
            return all.Length > 0 ? all[0] : new RaycastHit2D();
        }

        // Engine: trigger pairs that overlapped at the last pass.
        static List<KeyValuePair<Collider2D, Collider2D>> touching = new List<KeyValuePair<Collider2D, Collider2D>>();

        // Engine, once a frame after the Updates: OnTriggerEnter2D for new overlaps where one side is a trigger,
        // OnTriggerExit2D for pairs that stopped (or whose collider went away), to each side (and its body's object)
        // with the other collider.
        internal static void StepTriggers()
        {
            List<Collider2D> all = Colliders();
            var boxes = all.ConvertAll(c => c.bounds);
            var now = new List<KeyValuePair<Collider2D, Collider2D>>();
            var nowSet = new HashSet<KeyValuePair<Collider2D, Collider2D>>(PairComparer.Instance);
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider2D a = all[i], b = all[j];
                    // Pairs count here even when neither side has a Rigidbody2D, while Unity sends
                    // trigger messages only when at least one side of the pair has a body.
                    if (!a.isTrigger && !b.isTrigger) continue;
                    Bounds ba = boxes[i], bb = boxes[j];
                    if (ba.min.x > bb.max.x || ba.max.x < bb.min.x || ba.min.y > bb.max.y || ba.max.y < bb.min.y) continue;
                    if (SameBody(a, b) || !Overlap(a, b)) continue;
                    var pair = Ordered(a, b);
                    now.Add(pair);
                    nowSet.Add(pair);
                }
            var before = new HashSet<KeyValuePair<Collider2D, Collider2D>>(touching, PairComparer.Instance);
            var exits = touching.FindAll(p => !nowSet.Contains(p));
            var enters = now.FindAll(p => !before.Contains(p));
            // No OnTriggerStay2D is sent for pairs that keep overlapping, and pairs with no
            // trigger get no collision messages, unlike Unity.
            touching = now;
            foreach (var p in exits) { Notify(p.Key, p.Value, "OnTriggerExit2D"); Notify(p.Value, p.Key, "OnTriggerExit2D"); }
            foreach (var p in enters)
            {
                if (!p.Key.Simulated || !p.Value.Simulated) continue;
                Notify(p.Key, p.Value, "OnTriggerEnter2D");
                Notify(p.Value, p.Key, "OnTriggerEnter2D");
            }
        }

        static void Notify(Collider2D self, Collider2D other, string message)
        {
            if (ReferenceEquals(self, null) || self.destroyed) return;
            GameObject go = self.gameObject;
            if (go == null || !go.activeInHierarchy) return;
            Rigidbody2D body = self.attachedRigidbody;
            go.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            if (body != null && body.gameObject != go && body.gameObject.activeInHierarchy)
                body.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }

        static KeyValuePair<Collider2D, Collider2D> Ordered(Collider2D a, Collider2D b)
        {
            return a.GetInstanceID() <= b.GetInstanceID() ? new KeyValuePair<Collider2D, Collider2D>(a, b) : new KeyValuePair<Collider2D, Collider2D>(b, a);
        }

        sealed class PairComparer : IEqualityComparer<KeyValuePair<Collider2D, Collider2D>>
        {
            public static readonly PairComparer Instance = new PairComparer();
            public bool Equals(KeyValuePair<Collider2D, Collider2D> x, KeyValuePair<Collider2D, Collider2D> y)
            {
                return ReferenceEquals(x.Key, y.Key) && ReferenceEquals(x.Value, y.Value);
            }
            public int GetHashCode(KeyValuePair<Collider2D, Collider2D> p)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.Key) * 31 + System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.Value);
            }
        }

        // Engine, once a frame: bodies move by their velocity (no gravity, no collisions).
        internal static void StepBodies(float dt)
        {
            foreach (Rigidbody2D rb in Object.FindObjectsOfType<Rigidbody2D>())
            {
                if (!rb.simulated || rb.destroyed) continue;
                if (rb.velocity.x != 0f || rb.velocity.y != 0f) rb.position = rb.position + rb.velocity * dt;
                if (rb.angularVelocity != 0f && !rb.freezeRotation) rb.rotation = rb.rotation + rb.angularVelocity * dt;
            }
        }

        // Engine: forgets the trigger pairs (for a fresh start).
        internal static void ResetState() { touching = new List<KeyValuePair<Collider2D, Collider2D>>(); }
    }
}
