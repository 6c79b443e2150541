/*
 * Wraps a byte stencil write mask as an immutable scene property with value equality, ordering,
 * hashing and implicit byte conversions. Its members mirror StencilTestMaskP and
 * StencilReferenceP, differing only in type and default.
 */
using System;

namespace Halfling.Scene.Dim2
{
    public class StencilWriteMaskP : Property, IEquatable<StencilWriteMaskP>, IComparable, IComparable<StencilWriteMaskP>
    {
        public byte Value
        {
            get;
            private set;
        }

        public StencilWriteMaskP(byte value)
        {
            Value = value;
        }

        /// <summary>
        /// The default write mask is 255, with every bit set.
        /// </summary>
        public static readonly StencilWriteMaskP Default = new StencilWriteMaskP(255);

        public override bool Equals(object obj)
        {
            return (obj is StencilWriteMaskP) && Equals((StencilWriteMaskP)obj);
        }

        public bool Equals(StencilWriteMaskP stencilWriteMaskP)
        {
            if (stencilWriteMaskP == null)
            {
                return false;
            }
            // Byte equality: two wrappers are equal when they hold the same value from 0 to 255,
            // whether or not they are the same instance.
            return Value == stencilWriteMaskP.Value;
        }

        int IComparable.CompareTo(object obj)
        {
            return CompareTo((StencilWriteMaskP)obj);
        }

        public int CompareTo(StencilWriteMaskP stencilWriteMaskP)
        {
            if (stencilWriteMaskP == null)
            {
                // Null is not ordered; it raises ArgumentNullException naming this parameter.
                throw new ArgumentNullException("stencilWriteMaskP");
            }
            return Value.CompareTo(stencilWriteMaskP.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static bool operator ==(StencilWriteMaskP stencilWriteMaskP1, StencilWriteMaskP stencilWriteMaskP2)
        {
            if ((object)stencilWriteMaskP1 != null)
            {
                return stencilWriteMaskP1.Equals(stencilWriteMaskP2);
            }
            else
            {
                return (object)stencilWriteMaskP2 == null;
            }
        }

        public static bool operator !=(StencilWriteMaskP stencilWriteMaskP1, StencilWriteMaskP stencilWriteMaskP2)
        {
            // Negates ==, so two nulls are not unequal, and a null against a value is unequal.
            return !(stencilWriteMaskP1 == stencilWriteMaskP2);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static implicit operator StencilWriteMaskP(byte value)
        {
            // Creates a new wrapper on each conversion; it still equals other wrappers holding the
            // same byte.
            return new StencilWriteMaskP(value);
        }

        public static implicit operator byte(StencilWriteMaskP stencilWriteMaskP)
        {
            return stencilWriteMaskP.Value;
        }
    }
}
