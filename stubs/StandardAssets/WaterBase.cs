// Stand-in for Unity Standard Assets' water (WaterBase): the component that Displace/GerstnerDisplace require.
using UnityEngine;

namespace UnityStandardAssets.Water
{
    public class WaterBase : MonoBehaviour
    {
    }
}
