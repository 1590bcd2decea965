// Stand-in for UnityEngine's 2D colliders: box shapes whose world bounds are read.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        internal virtual Vector2 halfSize => Vector2.zero;

        public Bounds bounds
        {
            get
            {
                var t = transform; Vector3 lo = t.position, hi = lo; var h = halfSize;
                lo.x = lo.y = float.PositiveInfinity; hi.x = hi.y = float.NegativeInfinity;
                for (int i = 0; i < 4; i++)
                {
                    var p = t.TransformPoint(new Vector3(offset.x + (i % 2 == 0 ? -h.x : h.x), offset.y + (i < 2 ? -h.y : h.y), 0f));
                    lo.x = Mathf.Min(lo.x, p.x); lo.y = Mathf.Min(lo.y, p.y); hi.x = Mathf.Max(hi.x, p.x); hi.y = Mathf.Max(hi.y, p.y);
                }
                return new Bounds((lo + hi) * 0.5f, hi - lo);
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override Vector2 halfSize => size * 0.5f;
    }
}
