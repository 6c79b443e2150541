/*
 * Adapts a BinaryWriter to the SerialWriter interface by forwarding each write or dump to the
 * Serializer's binary methods with the wrapped stream.
 */
using System;
using System.IO;

namespace Halfling.Serialization {
    public class BinarySerialWriter : SerialWriter {
        private BinaryWriter stream = null;

        public BinarySerialWriter(BinaryWriter stream) {
            this.stream = stream;
        }

        /// <summary>
        /// The path and type arguments are not passed on, so BinarySerialize works from obj alone.
        /// </summary>
        public override void Write(Serializer s, string path, object obj, Type type, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker) {
            s.BinarySerialize(stream, obj, skipCustomSerializer, skipSelfSerializer, progressTracker);
        }

        public override void Dump(Serializer s, object obj, string path, ProgressTracker progressTracker) {
            // BinaryDump takes the object before the stream, the reverse of BinarySerialize.
            s.BinaryDump(obj, stream, progressTracker);
        }
    }
}
