// Stand-in for Odin Inspector/Serializer (Sirenix): the serialized base classes as plain Unity bases, and the OdinSerialize attribute.
using System;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public abstract class SerializedMonoBehaviour : MonoBehaviour { }
    public abstract class SerializedScriptableObject : ScriptableObject { }
}

namespace Sirenix.Serialization
{
    public class OdinSerializeAttribute : Attribute { }
}
