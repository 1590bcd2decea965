// Stand-in for UnityEngine.Physics: shape queries, and a fixed step moving rigidbodies (resting on static colliders, with friction) and raising OnTrigger*/OnCollision*.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }

        public Transform transform
        {
            get
            {
                if (collider == null) return null;
                var rb = collider.attachedRigidbody;
                return rb != null ? rb.transform : collider.transform;
            }
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = ~IgnoreRaycastLayer, AllLayers = ~0;
        const float Inf = float.PositiveInfinity;
        const QueryTriggerInteraction Global = QueryTriggerInteraction.UseGlobal;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>();

        static bool Live(Collider c) => c != null && c.enabled && c.hasShape && c.gameObject.activeInHierarchy;

        static IEnumerable<Collider> Colliders(int mask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || q == Global && queriesHitTriggers;
            return EngineLoop.SceneComponents<Collider>().Where(c => Live(c) && ((1 << c.gameObject.layer) & mask) != 0 && (triggers || !c.isTrigger)).ToList();
        }

        internal static bool Cast(Shape a, Vector3 dir, float max, Collider c, bool ray, ref RaycastHit hit)
        {
            if (dir.sqrMagnitude < 1e-12f || !Geo.Sweep(a, dir.normalized, max, c.shape, ray, out var d, out var p, out var n)) return false;
            hit = new RaycastHit { point = p, normal = n, distance = d, collider = c };
            return true;
        }

        static List<RaycastHit> CastAll(Shape a, Vector3 dir, float max, int mask, QueryTriggerInteraction q, bool ray = false)
        {
            var hits = new List<RaycastHit>();
            var h = new RaycastHit();
            foreach (var c in Colliders(mask, q))
                if (Cast(a, dir, max, c, ray, ref h)) hits.Add(h);
            return hits;
        }

        static bool Nearest(List<RaycastHit> hits, out RaycastHit hit)
        {
            hit = default;
            for (int i = 0; i < hits.Count; i++)
                if (i == 0 || hits[i].distance < hit.distance) hit = hits[i];
            return hits.Count > 0;
        }

        static int Fill<T>(List<T> found, T[] results)
        {
            int n = System.Math.Min(found.Count, results.Length);
            found.CopyTo(0, results, 0, n);
            return n;
        }

        static List<Collider> Overlap(Shape s, int mask, QueryTriggerInteraction q) =>
            Colliders(mask, q).Where(c => Geo.Overlap(s, c.shape)).ToList();

        static Shape Point(Vector3 p) => Shape.Seg(p, p, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = Global) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = Global) =>
            Nearest(CastAll(Point(origin), direction, maxDistance, layerMask, queryTriggerInteraction, true), out hitInfo);

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = Global) =>
            Fill(CastAll(Point(origin), direction, maxDistance, layerMask, queryTriggerInteraction, true), results);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = Global) =>
            Nearest(CastAll(Shape.Seg(origin, origin, radius), direction, maxDistance, layerMask, queryTriggerInteraction, true), out hitInfo); // a collider the sphere starts in is not hit

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = Global) =>
            CastAll(Shape.Seg(origin, origin, radius), direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = Global) =>
            CastAll(Shape.Seg(point1, point2, radius), direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = Global) =>
            BoxCast(center, halfExtents, direction, out _, orientation, maxDistance, layerMask, queryTriggerInteraction);

        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = Global) =>
            Nearest(CastAll(Shape.Box(center, halfExtents, orientation), direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);

        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = Global) =>
            CastAll(Shape.Box(center, halfExtents, orientation), direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        public static int BoxCastNonAlloc(Vector3 center, Vector3 halfExtents, Vector3 direction, RaycastHit[] results, Quaternion orientation, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = Global) =>
            Fill(CastAll(Shape.Box(center, halfExtents, orientation), direction, maxDistance, layerMask, queryTriggerInteraction), results);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = Global) =>
            Overlap(Shape.Seg(position, position, radius), layerMask, queryTriggerInteraction).ToArray();

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = Global) =>
            Fill(Overlap(Shape.Seg(position, position, radius), layerMask, queryTriggerInteraction), results);

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = Global) =>
            Overlap(Shape.Box(center, halfExtents, orientation), layerMask, queryTriggerInteraction).ToArray();

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = Global) =>
            Overlap(Shape.Seg(point0, point1, radius), layerMask, queryTriggerInteraction).ToArray();

        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = Global) =>
            Fill(Overlap(Shape.Seg(point0, point1, radius), layerMask, queryTriggerInteraction), results);

        static (Collider, Collider) Key(Collider a, Collider b) => a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);

        /// <summary>
        /// The pair stays ignored here until this is called with false, even after a collider is
        /// deactivated, whereas Unity drops the ignore state then.
        /// </summary>
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) ignored.Add(Key(collider1, collider2)); else ignored.Remove(Key(collider1, collider2));
        }

        static bool Dynamic(Rigidbody rb) => rb != null && !rb.isKinematic;

        public static void HostFixedStep(float dt)
        {
            foreach (var rb in EngineLoop.SceneComponents<Rigidbody>().ToList())
                if (rb != null && rb.gameObject.activeInHierarchy) { rb.Step(dt); if (Dynamic(rb) && !rb.IsSleeping()) Rest(rb); rb.Settle(dt); }

            var cols = EngineLoop.SceneComponents<Collider>().Where(Live).ToList();
            var shapes = cols.Select(c => c.shape).ToList();
            var bodies = cols.Select(c => c.attachedRigidbody).ToList();
            var now = new Dictionary<(Collider, Collider), bool>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Rigidbody ra = bodies[i], rb = bodies[j];
                    bool trigger = cols[i].isTrigger || cols[j].isTrigger;
                    if (ra != null && ra == rb || (trigger ? ra == null && rb == null : !Dynamic(ra) && !Dynamic(rb))) continue;
                    var key = Key(cols[i], cols[j]);
                    if (!ignored.Contains(key) && Geo.Overlap(shapes[i], shapes[j])) now[key] = trigger;
                }
            var before = touching;
            touching = now;
            // Stay is sent every step for every overlapping pair, even while a body sleeps; Unity
            // sends no OnCollisionStay for sleeping rigidbodies.
            foreach (var p in now)
                Send(p.Key, p.Value, before.TryGetValue(p.Key, out var t) && t == p.Value ? "Stay" : "Enter");
            // A body that loses a contact wakes; as in Unity, a pair that ends because a collider was disabled, deactivated or destroyed raises no Exit.
            foreach (var p in before)
                if (!now.ContainsKey(p.Key)) foreach (var c in new[] { p.Key.Item1, p.Key.Item2 }) if (c != null && c.attachedRigidbody != null) c.attachedRigidbody.Wake();
            foreach (var p in before)
                if ((!now.TryGetValue(p.Key, out var t) || t != p.Value) && Live(p.Key.Item1) && Live(p.Key.Item2)) Send(p.Key, p.Value, "Exit");
        }

        const float Friction = 0.6f;

        // Resting contact: a dynamic body's solid collider sunk into a static solid one (not box against box) is pushed
        // back to touching, a hair inside so the collision stays reported, and loses its velocity into it; friction (Unity's
        // default material, 0.6) takes from its sideways velocity up to 0.6 times the velocity lost into the contact.
        static void Rest(Rigidbody rb)
        {
            foreach (var a in rb.GetComponentsInChildren<Collider>())
                if (Live(a) && !a.isTrigger && a.attachedRigidbody == rb)
                    foreach (var b in EngineLoop.SceneComponents<Collider>())
                    {
                        // Only static and kinematic colliders push a body back here, so two
                        // dynamic bodies pass into each other and just get their messages, whereas
                        // Unity's solver separates them.
                        if (!Live(b) || b.isTrigger || Dynamic(b.attachedRigidbody) || b.attachedRigidbody == rb || ignored.Contains(Key(a, b))) continue;
                        Shape sa = a.shape, sb = b.shape;
                        if (sa.box && sb.box || !Geo.Overlap(sa, sb)) continue;
                        float d = Geo.Dist(sa, sb, out var pa, out var pb), depth = sa.r + sb.r - d - 1e-3f;
                        if (d < 1e-6f || depth <= 0) continue;
                        var n = (pa - pb) / d;
                        rb.transform.position += n * depth;
                        float into = -Mathf.Min(0, Vector3.Dot(rb.velocity, n));
                        var side = rb.velocity - n * Vector3.Dot(rb.velocity, n);
                        float slide = side.magnitude;
                        rb.velocity += n * into - (slide > 0 ? side * Mathf.Min(1, Friction * into / slide) : Vector3.zero);
                    }
        }

        static void Send((Collider, Collider) pair, bool trigger, string phase)
        {
            var (a, b) = pair;
            To(a, trigger ? "OnTrigger" + phase : "OnCollision" + phase, trigger ? b : new Collision { collider = b });
            To(b, trigger ? "OnTrigger" + phase : "OnCollision" + phase, trigger ? a : new Collision { collider = a });
        }

        static void To(Collider c, string message, object arg)
        {
            if (c == null) return;
            var go = c.gameObject;
            go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            var rb = c.attachedRigidbody;
            if (rb != null && rb.gameObject != go) rb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}
