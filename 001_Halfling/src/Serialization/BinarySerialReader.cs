/*
 * Adapts a BinaryReader to the SerialReader interface by handing each read or fill straight to the
 * Serializer's binary methods with the wrapped stream.
 */
using System;
using System.IO;

namespace Halfling.Serialization {
    public class BinarySerialReader : SerialReader {
        private BinaryReader stream = null;

        public BinarySerialReader(BinaryReader stream) {
            this.stream = stream;
        }

        /// <summary>
        /// The id and forceNoOption arguments are not passed on; only the type, both skip flags and
        /// the tracker reach BinaryDeserialize.
        /// </summary>
        public override object Read(Serializer s, string id, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker) {
            return s.BinaryDeserialize(stream, type, skipCustomDeserializer, skipSelfDeserializer, progressTracker);
        }

        public override T Fill<T>(Serializer s, T target, string id, bool forceNoOption, ProgressTracker progressTracker) {
            return s.BinaryFill(target, stream, progressTracker);
        }
    }
}
