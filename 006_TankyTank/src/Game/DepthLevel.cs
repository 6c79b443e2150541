/*
 * Holds a depth level as an integer from -10 to 10, checked on construction, and precomputes a
 * float for rendering. Equality and hashing use only the integer, and serialization writes just
 * that int. The deserializing constructor passes through the checking constructor, so an
 * out-of-range stored value throws.
 */
using System;

using Halfling.Serialization;

namespace TankyTank.Game {
    [Halfling.PortableHashing.AutoPortableHashable()]
    public struct DepthLevel : IGenericSerializable {
        private const int minValue = -10;
        private const int maxValue = 10;
        public static readonly DepthLevel MinValue = new DepthLevel(DepthLevel.minValue);
        public static readonly DepthLevel MaxValue = new DepthLevel(DepthLevel.maxValue);

        [Halfling.PortableHashing.PortableHash()]
        private readonly int value;
        /// <summary>
        /// Cached so ToRenderable does no arithmetic; it takes no part in equality or hashing.
        /// </summary>
        private readonly float renderable;

        public DepthLevel(int value) {
            if(value < DepthLevel.minValue || value > DepthLevel.maxValue) {
                throw new ArgumentException("The specified DepthLevel must be between " + DepthLevel.MinValue + " and " + DepthLevel.MaxValue + ".");
            }
            this.value = value;
            // Linear map where -10 gives 0.9, 0 gives 0.55 and 10 gives 0.2, so higher levels get
            // smaller values.
            renderable = ((value - DepthLevel.minValue) / (float)(DepthLevel.maxValue - DepthLevel.minValue)) * -0.7f + 0.9f;
        }
        public DepthLevel(Serializer s, SerialReader stream, ProgressTracker progressTracker)
            : this(stream.Read<int>(s)) {
        }
        public override bool Equals(object obj) {
            return (obj is DepthLevel && this.Equals((DepthLevel)obj));
        }
        public bool Equals(DepthLevel dl) {
            return this.value == dl.value;
        }
        public override int GetHashCode() {
            return this.value.GetHashCode();
        }
        public override string ToString() {
            return this.value.ToString();
        }
        public float ToRenderable() {
            return this.renderable;
        }
        void IGenericSerializable.Serialize(Serializer s, SerialWriter stream, ProgressTracker progressTracker) {
            stream.Write(s, this.value, false, false, progressTracker);
        }

        public static implicit operator int(DepthLevel dl) {
            return dl.value;
        }
        /// <summary>
        /// Throws ArgumentException outside -10..10, unlike the implicit conversion to int, which
        /// cannot fail.
        /// </summary>
        public static explicit operator DepthLevel(int i) {
            return new DepthLevel(i);
        }
    }
}
