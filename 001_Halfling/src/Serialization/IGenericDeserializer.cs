using System;

namespace Halfling.Serialization {
	/// <summary>
	/// A plug-in that reads objects of the types it accepts through a SerialReader, so one routine
	/// serves every format.
	/// </summary>
	public interface IGenericDeserializer {
		bool CanDeserialize(Serializer s, Type type);
		object Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker);
	}
}
