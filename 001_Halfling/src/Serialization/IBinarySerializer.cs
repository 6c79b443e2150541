using System;
using System.IO;

namespace Halfling.Serialization {
	/// <summary>
	/// A plug-in that writes objects of the types it accepts to a binary stream.
	/// </summary>
	public interface IBinarySerializer {
		bool CanSerialize(Serializer s, Type type);
		void Serialize(Serializer s, BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker);
	}
}
