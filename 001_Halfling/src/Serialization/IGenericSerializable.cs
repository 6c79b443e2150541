namespace Halfling.Serialization {
	/// <summary>
	/// Implemented by a type that writes itself through a SerialWriter; it is read back through
	/// its (Serializer, SerialReader, ProgressTracker) constructor.
	/// </summary>
	public interface IGenericSerializable {
		void Serialize(Serializer s, SerialWriter stream, ProgressTracker progressTracker);
	}
}
