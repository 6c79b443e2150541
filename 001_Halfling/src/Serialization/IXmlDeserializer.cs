using System;
using System.Xml;

namespace Halfling.Serialization {
	/// <summary>
	/// A plug-in that reads objects of the types it accepts from an XML node.
	/// </summary>
	public interface IXmlDeserializer {
		bool CanDeserialize(Serializer s, Type type);
		object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker);
	}
}
