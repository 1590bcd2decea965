// Stand-in for UnityEngine's 3D colliders: local shapes placed in the world by their Transform.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        internal virtual bool hasShape => true;
        internal virtual Shape shape => default;

        public Bounds bounds
        {
            // A collider with no shape gets bounds from a point at its transform's position; Unity
            // bounds a mesh collider by its mesh.
            get { var s = hasShape ? shape : Shape.Seg(transform.position, transform.position, 0); return new Bounds((s.lo + s.hi) * 0.5f, s.hi - s.lo); }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return enabled && hasShape && Physics.Cast(Shape.Seg(ray.origin, ray.origin, 0), ray.direction, maxDistance, this, true, ref hitInfo);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Shape shape
        {
            get { var t = transform; return Shape.Box(t.TransformPoint(center), Geo.Abs(Vector3.Scale(size, t.lossyScale)) * 0.5f, t.rotation); }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Shape shape
        {
            get
            {
                var t = transform; var s = Geo.Abs(t.lossyScale); var p = t.TransformPoint(center);
                return Shape.Seg(p, p, radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z)));
            }
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override Shape shape
        {
            get
            {
                var t = transform; var s = Geo.Abs(t.lossyScale);
                float along = direction == 0 ? s.x : direction == 2 ? s.z : s.y;
                float across = direction == 0 ? Mathf.Max(s.y, s.z) : direction == 2 ? Mathf.Max(s.x, s.y) : Mathf.Max(s.x, s.z);
                float r = radius * across, half = Mathf.Max(0f, height * along * 0.5f - r);
                var w = t.rotation * (direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up) * half;
                var c = t.TransformPoint(center);
                return Shape.Seg(c - w, c + w, r);
            }
        }
    }

    // No mesh data is kept by the game's calls: a MeshCollider has no shape to hit.
    public class MeshCollider : Collider
    {
        internal override bool hasShape => false;
    }

    public class PhysicMaterial : Object
    {
    }

    /// <summary>
    /// Carries only the other collider; Unity's Collision also gives contact points, impulse and
    /// relative velocity.
    /// </summary>
    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
    }
}
