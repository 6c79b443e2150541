namespace Halfling.Serialization {
	/// <summary>
	/// Called on an [AutoSerializable] object after the serializer has built it and filled its
	/// members, to repair or complete them. Fill alone does not call it.
	/// </summary>
	public interface IAutoDeserializable {
		void AfterAutoDeserialize(Serializer s);
	}
}
