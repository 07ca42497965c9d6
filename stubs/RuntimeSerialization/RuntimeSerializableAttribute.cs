// Stand-in for VoxelBusters Runtime Serialization's RuntimeSerializable attribute (VoxelBusters.RuntimeSerialization).
using System;

namespace VoxelBusters.RuntimeSerialization
{
    /// <summary>Marks a type whose fields the runtime serializer writes, up to the given base type.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public class RuntimeSerializableAttribute : Attribute
    {
        public RuntimeSerializableAttribute(Type baseType, bool serializeAllPublicVariables, bool serializeAllNonPublicVariables = false)
        {
            BaseType = baseType;
            SerializeAllPublicVariables = serializeAllPublicVariables;
            SerializeAllNonPublicVariables = serializeAllNonPublicVariables;
        }

        public Type BaseType { get; private set; }
        public bool SerializeAllPublicVariables { get; private set; }
        public bool SerializeAllNonPublicVariables { get; private set; }
    }
}
