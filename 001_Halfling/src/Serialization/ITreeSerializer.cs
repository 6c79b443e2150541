using System;
using Halfling.TreeData;

namespace Halfling.Serialization {
	/// <summary>
	/// A plug-in that writes objects of the types it accepts into a data tree node, replacing it.
	/// </summary>
	public interface ITreeSerializer {
		bool CanSerialize(Serializer s, Type type);
		void Serialize(Serializer s, INode node, object obj, Type type, ProgressTracker progressTracker);
	}
}
