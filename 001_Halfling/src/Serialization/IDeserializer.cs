namespace Halfling.Serialization {
	/// <summary>
	/// A plug-in that reads its types from all three concrete formats: binary, XML and tree.
	/// </summary>
	public interface IDeserializer : IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer {
	}
}
