using System;
using System.Xml;

namespace Halfling.Serialization {
	/// <summary>
	/// A plug-in that writes objects of the types it accepts into an XML node.
	/// </summary>
	public interface IXmlSerializer {
		bool CanSerialize(Serializer s, Type type);
		void Serialize(Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker);
	}
}
