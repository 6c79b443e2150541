/*
 * Wraps a StencilComparison enum value as an immutable scene property with value equality,
 * ordering, hashing and implicit conversions both ways. Equality uses the enum's ==, and ordering
 * compares the members' underlying numbers, so sorting follows their declared values, not their
 * names.
 */
using System;
using Halfling.Graphics;

namespace Halfling.Scene.Dim2
{
    public class StencilComparisonP : Property, IEquatable<StencilComparisonP>, IComparable, IComparable<StencilComparisonP>
    {
        public StencilComparison Value
        {
            get;
            private set;
        }

        public StencilComparisonP(StencilComparison value)
        {
            Value = value;
        }

        /// <summary>
        /// The default stencil comparison is Greater. The instance is shared, which works since
        /// Value is set only in the constructor.
        /// </summary>
        public static readonly StencilComparisonP Default = new StencilComparisonP(StencilComparison.Greater);

        public override bool Equals(object obj)
        {
            return (obj is StencilComparisonP) && Equals((StencilComparisonP)obj);
        }

        public bool Equals(StencilComparisonP stencilComparisonP)
        {
            if (stencilComparisonP == null)
            {
                return false;
            }
            return Value == stencilComparisonP.Value;
        }

        int IComparable.CompareTo(object obj)
        {
            // Non-generic entry point: a different type throws InvalidCastException, and null
            // flows on to the ArgumentNullException below.
            return CompareTo((StencilComparisonP)obj);
        }

        public int CompareTo(StencilComparisonP stencilComparisonP)
        {
            if (stencilComparisonP == null)
            {
                throw new ArgumentNullException("stencilComparisonP");
            }
            // Enum CompareTo compares underlying values: negative when this member's number is
            // smaller, zero when equal, positive when larger.
            return Value.CompareTo(stencilComparisonP.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static bool operator ==(StencilComparisonP stencilComparisonP1, StencilComparisonP stencilComparisonP2)
        {
            // Casting to object avoids calling this operator again. A non-null left side defers to
            // Equals, which rejects null, and two nulls compare equal.
            if ((object)stencilComparisonP1 != null)
            {
                return stencilComparisonP1.Equals(stencilComparisonP2);
            }
            else
            {
                return (object)stencilComparisonP2 == null;
            }
        }

        public static bool operator !=(StencilComparisonP stencilComparisonP1, StencilComparisonP stencilComparisonP2)
        {
            return !(stencilComparisonP1 == stencilComparisonP2);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static implicit operator StencilComparisonP(StencilComparison value)
        {
            return new StencilComparisonP(value);
        }

        public static implicit operator StencilComparison(StencilComparisonP stencilComparisonP)
        {
            return stencilComparisonP.Value;
        }
    }
}
