using Halfling.TreeData;

namespace Halfling.Serialization {
	/// <summary>
	/// Implemented by a type that writes itself into a data tree node; it is read back through its
	/// (Serializer, INode, ProgressTracker) constructor.
	/// </summary>
	public interface ITreeSerializable {
		void Serialize(Serializer s, INode node, ProgressTracker progressTracker);
	}
}
