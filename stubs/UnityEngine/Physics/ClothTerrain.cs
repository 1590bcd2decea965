// Stand-in for UnityEngine's Cloth and Terrain: the settings the game writes are kept.
namespace UnityEngine
{
    public class Cloth : Component
    {
        public CapsuleCollider[] capsuleColliders { get; set; }
        public Vector3 externalAcceleration { get; set; }
        public Vector3 randomAcceleration { get; set; }
    }

    public class Terrain : Behaviour
    {
        public float detailObjectDensity { get; set; } = 1f;
        public float detailObjectDistance { get; set; } = 80f;
        public float treeDistance { get; set; } = 5000f;
    }
}
