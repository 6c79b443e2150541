/*
 * Wraps a byte stencil test mask as an immutable scene property with value equality, ordering,
 * hashing and implicit byte conversions. Value is set only by the constructor, so static instances
 * such as Default can be shared between scene objects.
 */
using System;

namespace Halfling.Scene.Dim2
{
    public class StencilTestMaskP : Property, IEquatable<StencilTestMaskP>, IComparable, IComparable<StencilTestMaskP>
    {
        public byte Value
        {
            get;
            private set;
        }

        public StencilTestMaskP(byte value)
        {
            Value = value;
        }

        /// <summary>
        /// The default mask is 255, with every bit of the byte set.
        /// </summary>
        public static readonly StencilTestMaskP Default = new StencilTestMaskP(255);

        public override bool Equals(object obj)
        {
            return (obj is StencilTestMaskP) && Equals((StencilTestMaskP)obj);
        }

        public bool Equals(StencilTestMaskP stencilTestMaskP)
        {
            // This null check runs through the overloaded == operator, which casts to object. It
            // therefore ends without recursion and returns false for null.
            if (stencilTestMaskP == null)
            {
                return false;
            }
            return Value == stencilTestMaskP.Value;
        }

        int IComparable.CompareTo(object obj)
        {
            return CompareTo((StencilTestMaskP)obj);
        }

        public int CompareTo(StencilTestMaskP stencilTestMaskP)
        {
            if (stencilTestMaskP == null)
            {
                throw new ArgumentNullException("stencilTestMaskP");
            }
            // Masks are ordered by numeric value; for example, 15 against 255 gives a negative
            // result.
            return Value.CompareTo(stencilTestMaskP.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static bool operator ==(StencilTestMaskP stencilTestMaskP1, StencilTestMaskP stencilTestMaskP2)
        {
            if ((object)stencilTestMaskP1 != null)
            {
                return stencilTestMaskP1.Equals(stencilTestMaskP2);
            }
            else
            {
                // When the left operand is null, the result is equal only if the right operand is
                // null too.
                return (object)stencilTestMaskP2 == null;
            }
        }

        public static bool operator !=(StencilTestMaskP stencilTestMaskP1, StencilTestMaskP stencilTestMaskP2)
        {
            return !(stencilTestMaskP1 == stencilTestMaskP2);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static implicit operator StencilTestMaskP(byte value)
        {
            return new StencilTestMaskP(value);
        }

        public static implicit operator byte(StencilTestMaskP stencilTestMaskP)
        {
            // Converting a null wrapper throws NullReferenceException.
            return stencilTestMaskP.Value;
        }
    }
}
