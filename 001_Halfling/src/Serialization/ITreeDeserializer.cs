using System;
using Halfling.TreeData;

namespace Halfling.Serialization {
	/// <summary>
	/// A plug-in that reads objects of the types it accepts from a data tree node.
	/// </summary>
	public interface ITreeDeserializer {
		bool CanDeserialize(Serializer s, Type type);
		object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker);
	}
}
