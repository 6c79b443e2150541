/*
 * Holds the serialization data for one type: an optional custom serializer for each of the
 * generic, binary, XML and tree formats and whether the type serializes itself in each. It also
 * keeps a per-format flag with field and property lists, and the fields, properties and self flag
 * used for locking.
 */
using System.Reflection;

namespace Halfling.Serialization {
    internal class SerializationInfo {
        public IGenericSerializer GenericSerializer;
        public IBinarySerializer BinarySerializer;
        public IXmlSerializer XmlSerializer;
        public ITreeSerializer TreeSerializer;
        public bool IsSelfGenericSerializable;
        public bool IsSelfBinarySerializable;
        public bool IsSelfXmlSerializable;
        public bool IsSelfTreeSerializable;
        public bool CanBinarySerialize;
        public FieldSerializationInfo[] BinarySerialFields;
        public PropertySerializationInfo[] BinarySerialProperties;
        public bool CanXmlSerialize;
        public FieldSerializationInfo[] XmlSerialFields;
        public PropertySerializationInfo[] XmlSerialProperties;
        public bool CanTreeSerialize;
        public FieldSerializationInfo[] TreeSerialFields;
        public PropertySerializationInfo[] TreeSerialProperties;
        public FieldInfo[] LockFields;
        public PropertyInfo[] LockProperties;
        public bool ShouldLockSelf;
    }
}
