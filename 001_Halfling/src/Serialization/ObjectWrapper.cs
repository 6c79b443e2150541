/*
 * Wraps any object so it travels with its runtime type: Serialize writes the type under "Type" and
 * then the object under "Data", and the reading constructor reads them back in that order.
 */
using System;

namespace Halfling.Serialization {
	public class ObjectWrapper : IGenericSerializable {

		private object obj = null;

		public ObjectWrapper(object obj) {
			this.obj = obj;
		}

		public ObjectWrapper(Serializer s, SerialReader stream, ProgressTracker progressTracker) {
			// Type must be read first because its value is the type used to read Data; if the
			// entry is not a Type, the cast yields null.
			Type type = s.GenericDeserialize(stream, "Type", typeof(Type)) as Type;
			this.obj = s.GenericDeserialize(stream, "Data", type);
		}

		public void Serialize(Serializer s, SerialWriter stream, ProgressTracker progressTracker) {
			// obj must not be null here, since GetType is called on it.
			s.GenericSerialize(stream, "Type", obj.GetType());
			s.GenericSerialize(stream, "Data", obj);
		}

		public object Object { get { return obj; } }
	}
}
