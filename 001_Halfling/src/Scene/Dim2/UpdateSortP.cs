/*
 * Wraps an int sort key as an immutable scene property with value equality, ordering, hashing and
 * implicit int conversions. Ordering is plain integer comparison, so a default sort of these
 * wrappers puts them in ascending key order.
 */
using System;

namespace Halfling.Scene.Dim2
{
    public class UpdateSortP : Property, IEquatable<UpdateSortP>, IComparable, IComparable<UpdateSortP>
    {
        public int Value
        {
            get;
            private set;
        }

        public UpdateSortP(int value)
        {
            Value = value;
        }

        /// <summary>
        /// The default key is 0; negative keys order before it and positive keys after.
        /// </summary>
        public static readonly UpdateSortP Default = new UpdateSortP(0);

        public override bool Equals(object obj)
        {
            return (obj is UpdateSortP) && Equals((UpdateSortP)obj);
        }

        public bool Equals(UpdateSortP updateSortP)
        {
            if (updateSortP == null)
            {
                return false;
            }
            return Value == updateSortP.Value;
        }

        int IComparable.CompareTo(object obj)
        {
            // For non-generic callers, other types throw InvalidCastException.
            return CompareTo((UpdateSortP)obj);
        }

        public int CompareTo(UpdateSortP updateSortP)
        {
            if (updateSortP == null)
            {
                // Null keys are rejected instead of being ordered.
                throw new ArgumentNullException("updateSortP");
            }
            // Int32 comparison: for example, -1 against 5 gives a negative result, so -1 comes
            // first in an ascending sort.
            return Value.CompareTo(updateSortP.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static bool operator ==(UpdateSortP updateSortP1, UpdateSortP updateSortP2)
        {
            if ((object)updateSortP1 != null)
            {
                return updateSortP1.Equals(updateSortP2);
            }
            else
            {
                // Two null operands are equal; null against a value is not.
                return (object)updateSortP2 == null;
            }
        }

        public static bool operator !=(UpdateSortP updateSortP1, UpdateSortP updateSortP2)
        {
            return !(updateSortP1 == updateSortP2);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static implicit operator UpdateSortP(int value)
        {
            return new UpdateSortP(value);
        }

        public static implicit operator int(UpdateSortP updateSortP)
        {
            // Converting a null wrapper throws NullReferenceException.
            return updateSortP.Value;
        }
    }
}
