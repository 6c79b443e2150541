/*
 * Wraps a TargetBlendMode enum value as an immutable scene property with value equality, ordering,
 * hashing and implicit conversions both ways. Ordering follows the enum members' underlying
 * numbers.
 */
using System;
using Halfling.Graphics;

namespace Halfling.Scene.Dim2
{
    public class TargetBlendModeP : Property, IEquatable<TargetBlendModeP>, IComparable, IComparable<TargetBlendModeP>
    {
        public TargetBlendMode Value
        {
            get;
            private set;
        }

        public TargetBlendModeP(TargetBlendMode value)
        {
            Value = value;
        }

        /// <summary>
        /// The default target blend mode is BlendAlpha, held in one shared instance.
        /// </summary>
        public static readonly TargetBlendModeP Default = new TargetBlendModeP(TargetBlendMode.BlendAlpha);

        public override bool Equals(object obj)
        {
            return (obj is TargetBlendModeP) && Equals((TargetBlendModeP)obj);
        }

        public bool Equals(TargetBlendModeP targetBlendModeP)
        {
            if (targetBlendModeP == null)
            {
                return false;
            }
            // Enum equality: the same member means equal, even for separately created wrappers.
            return Value == targetBlendModeP.Value;
        }

        int IComparable.CompareTo(object obj)
        {
            // Non-generic path: other types throw InvalidCastException, and null becomes
            // ArgumentNullException in CompareTo.
            return CompareTo((TargetBlendModeP)obj);
        }

        public int CompareTo(TargetBlendModeP targetBlendModeP)
        {
            if (targetBlendModeP == null)
            {
                throw new ArgumentNullException("targetBlendModeP");
            }
            return Value.CompareTo(targetBlendModeP.Value);
        }

        public override int GetHashCode()
        {
            // The hash comes from the enum value, so equal wrappers land in the same hash bucket.
            return Value.GetHashCode();
        }

        public static bool operator ==(TargetBlendModeP targetBlendModeP1, TargetBlendModeP targetBlendModeP2)
        {
            if ((object)targetBlendModeP1 != null)
            {
                // Casts to object keep this operator from calling itself. With a non-null left
                // side, the result is whatever Equals returns.
                return targetBlendModeP1.Equals(targetBlendModeP2);
            }
            else
            {
                return (object)targetBlendModeP2 == null;
            }
        }

        public static bool operator !=(TargetBlendModeP targetBlendModeP1, TargetBlendModeP targetBlendModeP2)
        {
            return !(targetBlendModeP1 == targetBlendModeP2);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static implicit operator TargetBlendModeP(TargetBlendMode value)
        {
            return new TargetBlendModeP(value);
        }

        public static implicit operator TargetBlendMode(TargetBlendModeP targetBlendModeP)
        {
            return targetBlendModeP.Value;
        }
    }
}
