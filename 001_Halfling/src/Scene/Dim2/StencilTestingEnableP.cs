/*
 * Wraps a bool flag for stencil testing as an immutable scene property with equality, ordering,
 * hashing and implicit bool conversions. Because of the implicit conversion to bool, an instance
 * can be used directly in a condition.
 */
using System;

namespace Halfling.Scene.Dim2
{
    public class StencilTestingEnableP : Property, IEquatable<StencilTestingEnableP>, IComparable, IComparable<StencilTestingEnableP>
    {
        public bool Value
        {
            get;
            private set;
        }

        public StencilTestingEnableP(bool value)
        {
            Value = value;
        }

        /// <summary>
        /// Stencil testing is off by default.
        /// </summary>
        public static readonly StencilTestingEnableP Default = new StencilTestingEnableP(false);

        public override bool Equals(object obj)
        {
            return (obj is StencilTestingEnableP) && Equals((StencilTestingEnableP)obj);
        }

        public bool Equals(StencilTestingEnableP stencilTestingEnableP)
        {
            if (stencilTestingEnableP == null)
            {
                return false;
            }
            return Value == stencilTestingEnableP.Value;
        }

        int IComparable.CompareTo(object obj)
        {
            // Any argument that is not a StencilTestingEnableP throws InvalidCastException here;
            // null is cast and then rejected below.
            return CompareTo((StencilTestingEnableP)obj);
        }

        public int CompareTo(StencilTestingEnableP stencilTestingEnableP)
        {
            if (stencilTestingEnableP == null)
            {
                throw new ArgumentNullException("stencilTestingEnableP");
            }
            // Boolean ordering puts false before true, so comparing false with true gives a
            // negative result.
            return Value.CompareTo(stencilTestingEnableP.Value);
        }

        public override int GetHashCode()
        {
            // Hashes only the flag, so all wrappers holding the same bool hash alike, matching
            // Equals.
            return Value.GetHashCode();
        }

        public static bool operator ==(StencilTestingEnableP stencilTestingEnableP1, StencilTestingEnableP stencilTestingEnableP2)
        {
            if ((object)stencilTestingEnableP1 != null)
            {
                // The object casts above keep this from calling the operator again. Equals treats
                // a null right side as unequal.
                return stencilTestingEnableP1.Equals(stencilTestingEnableP2);
            }
            else
            {
                return (object)stencilTestingEnableP2 == null;
            }
        }

        public static bool operator !=(StencilTestingEnableP stencilTestingEnableP1, StencilTestingEnableP stencilTestingEnableP2)
        {
            return !(stencilTestingEnableP1 == stencilTestingEnableP2);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static implicit operator StencilTestingEnableP(bool value)
        {
            return new StencilTestingEnableP(value);
        }

        public static implicit operator bool(StencilTestingEnableP stencilTestingEnableP)
        {
            return stencilTestingEnableP.Value;
        }
    }
}
