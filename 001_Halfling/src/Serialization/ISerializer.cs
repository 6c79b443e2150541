namespace Halfling.Serialization {
	/// <summary>
	/// A plug-in that writes its types in all three concrete formats: binary, XML and tree.
	/// </summary>
	public interface ISerializer : IBinarySerializer, IXmlSerializer, ITreeSerializer {
	}
}
