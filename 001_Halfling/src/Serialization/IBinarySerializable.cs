using System.IO;

namespace Halfling.Serialization {
	/// <summary>
	/// Implemented by a type that writes itself to a binary stream; it is read back through its
	/// (Serializer, BinaryReader, ProgressTracker) constructor.
	/// </summary>
	public interface IBinarySerializable {
		void Serialize(Serializer s, BinaryWriter stream, ProgressTracker progressTracker);
	}
}
