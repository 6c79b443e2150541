/*
 * Holds the deserialization data for one type: an optional custom deserializer and a constructor
 * for each of the generic, binary, XML and tree formats, plus a per-format flag and field and
 * property lists.
 */
using System;
using System.Reflection;

namespace Halfling.Serialization {
	internal class DeserializationInfo {
		public IGenericDeserializer GenericDeserializer;
		public IBinaryDeserializer BinaryDeserializer;
		public IXmlDeserializer XmlDeserializer;
		public ITreeDeserializer TreeDeserializer;
		public ConstructorInfo GenericConstructor;
		public ConstructorInfo BinaryConstructor;
		public ConstructorInfo XmlConstructor;
		public ConstructorInfo TreeConstructor;
		public Type DeserializeAsType;
		public bool CanBinaryDeserialize;
		/// <summary>
		/// Each format keeps its own flag and member arrays, so the lists may differ between
		/// binary, XML and tree.
		/// </summary>
		public FieldDeserializationInfo[] BinarySerialFields;
		public PropertyDeserializationInfo[] BinarySerialProperties;
		public bool CanXmlDeserialize;
		public FieldDeserializationInfo[] XmlSerialFields;
		public PropertyDeserializationInfo[] XmlSerialProperties;
		public bool CanTreeDeserialize;
		public FieldDeserializationInfo[] TreeSerialFields;
		public PropertyDeserializationInfo[] TreeSerialProperties;
		public bool ImplementsAutoDeserializable;
		public bool Store;
	}
}
