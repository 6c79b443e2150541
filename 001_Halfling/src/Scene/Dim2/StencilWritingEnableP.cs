/*
 * Wraps a bool flag for stencil writing as an immutable scene property with equality, ordering,
 * hashing and implicit conversions to and from bool. Equality and hash depend only on the flag, so
 * any two instances holding the same value behave the same as keys or in comparisons.
 */
using System;

namespace Halfling.Scene.Dim2
{
    public class StencilWritingEnableP : Property, IEquatable<StencilWritingEnableP>, IComparable, IComparable<StencilWritingEnableP>
    {
        public bool Value
        {
            get;
            private set;
        }

        public StencilWritingEnableP(bool value)
        {
            Value = value;
        }

        /// <summary>
        /// Stencil writing is off by default.
        /// </summary>
        public static readonly StencilWritingEnableP Default = new StencilWritingEnableP(false);

        public override bool Equals(object obj)
        {
            return (obj is StencilWritingEnableP) && Equals((StencilWritingEnableP)obj);
        }

        public bool Equals(StencilWritingEnableP stencilWritingEnableP)
        {
            if (stencilWritingEnableP == null)
            {
                // Returned for a null argument. The == check above resolves nulls through object
                // casts, so it ends after a bounded number of calls.
                return false;
            }
            return Value == stencilWritingEnableP.Value;
        }

        int IComparable.CompareTo(object obj)
        {
            return CompareTo((StencilWritingEnableP)obj);
        }

        public int CompareTo(StencilWritingEnableP stencilWritingEnableP)
        {
            if (stencilWritingEnableP == null)
            {
                throw new ArgumentNullException("stencilWritingEnableP");
            }
            // Boolean CompareTo orders false before true, so true compared with false is positive.
            return Value.CompareTo(stencilWritingEnableP.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static bool operator ==(StencilWritingEnableP stencilWritingEnableP1, StencilWritingEnableP stencilWritingEnableP2)
        {
            if ((object)stencilWritingEnableP1 != null)
            {
                return stencilWritingEnableP1.Equals(stencilWritingEnableP2);
            }
            else
            {
                // Two null operands are equal; a null left side and a non-null right side are not.
                return (object)stencilWritingEnableP2 == null;
            }
        }

        public static bool operator !=(StencilWritingEnableP stencilWritingEnableP1, StencilWritingEnableP stencilWritingEnableP2)
        {
            return !(stencilWritingEnableP1 == stencilWritingEnableP2);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static implicit operator StencilWritingEnableP(bool value)
        {
            return new StencilWritingEnableP(value);
        }

        public static implicit operator bool(StencilWritingEnableP stencilWritingEnableP)
        {
            // Converting a null wrapper to bool throws NullReferenceException.
            return stencilWritingEnableP.Value;
        }
    }
}
