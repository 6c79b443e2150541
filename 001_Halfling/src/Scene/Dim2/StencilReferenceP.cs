/*
 * Wraps a byte stencil reference value (0 to 255) as an immutable scene property with value
 * equality, ordering, hashing and implicit byte conversions. Two wrappers are equal when their
 * bytes match, and the hash is the byte's own hash, so equal wrappers hash alike.
 */
using System;

namespace Halfling.Scene.Dim2
{
    public class StencilReferenceP : Property, IEquatable<StencilReferenceP>, IComparable, IComparable<StencilReferenceP>
    {
        public byte Value
        {
            get;
            private set;
        }

        public StencilReferenceP(byte value)
        {
            Value = value;
        }

        /// <summary>
        /// The default reference value is 0, the bottom of the byte range.
        /// </summary>
        public static readonly StencilReferenceP Default = new StencilReferenceP(0);

        public override bool Equals(object obj)
        {
            return (obj is StencilReferenceP) && Equals((StencilReferenceP)obj);
        }

        public bool Equals(StencilReferenceP stencilReferenceP)
        {
            if (stencilReferenceP == null)
            {
                return false;
            }
            return Value == stencilReferenceP.Value;
        }

        int IComparable.CompareTo(object obj)
        {
            return CompareTo((StencilReferenceP)obj);
        }

        public int CompareTo(StencilReferenceP stencilReferenceP)
        {
            // Null is rejected with ArgumentNullException rather than being ordered before or
            // after any value.
            if (stencilReferenceP == null)
            {
                throw new ArgumentNullException("stencilReferenceP");
            }
            // This is a numeric byte comparison: for example, 3 against 200 gives a negative
            // result, and 200 against 3 a positive one.
            return Value.CompareTo(stencilReferenceP.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static bool operator ==(StencilReferenceP stencilReferenceP1, StencilReferenceP stencilReferenceP2)
        {
            if ((object)stencilReferenceP1 != null)
            {
                return stencilReferenceP1.Equals(stencilReferenceP2);
            }
            else
            {
                return (object)stencilReferenceP2 == null;
            }
        }

        public static bool operator !=(StencilReferenceP stencilReferenceP1, StencilReferenceP stencilReferenceP2)
        {
            return !(stencilReferenceP1 == stencilReferenceP2);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// Lets a plain byte be passed wherever a StencilReferenceP is expected. Each conversion
        /// allocates a new wrapper.
        /// </summary>
        public static implicit operator StencilReferenceP(byte value)
        {
            return new StencilReferenceP(value);
        }

        public static implicit operator byte(StencilReferenceP stencilReferenceP)
        {
            // Converting a null wrapper to byte throws NullReferenceException.
            return stencilReferenceP.Value;
        }
    }
}
