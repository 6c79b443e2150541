using System;
using System.IO;

namespace Halfling.Serialization {
	/// <summary>
	/// A plug-in that reads objects of the types it accepts from a binary stream.
	/// </summary>
	public interface IBinaryDeserializer {
		bool CanDeserialize(Serializer s, Type type);
		object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker);
	}
}
