using System.Xml;

namespace Halfling.Serialization {
	/// <summary>
	/// Implemented by a type that writes itself into an XML node; it is read back through its
	/// (Serializer, XmlNode, ProgressTracker) constructor.
	/// </summary>
	public interface IXmlSerializable {
		void Serialize(Serializer s, XmlNode node, ProgressTracker progressTracker);
	}
}
