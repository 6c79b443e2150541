using System;

namespace Halfling.Serialization {
	/// <summary>
	/// A plug-in that writes objects of the types it accepts through a SerialWriter, so one
	/// routine serves every format.
	/// </summary>
	public interface IGenericSerializer {
		bool CanSerialize(Serializer s, Type type);
		void Serialize(Serializer s, SerialWriter stream, object obj, Type type, ProgressTracker progressTracker);
	}
}
