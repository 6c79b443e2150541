/*
 * Wraps a Time as an immutable scene property with equality, ordering, hashing and implicit
 * conversions to and from Time. Equality, hash and ordering all defer to Time's own operator ==,
 * GetHashCode and CompareTo, so two wrappers are equal whenever Time's == says their times are.
 */
using Halfling.Timing;
using System;

namespace Halfling.Scene.Dim2
{
    public class StartTimeP : Property, IEquatable<StartTimeP>, IComparable, IComparable<StartTimeP>
    {
        public Time Value
        {
            get;
            private set;
        }

        public StartTimeP(Time value)
        {
            Value = value;
        }

        /// <summary>
        /// The start time is a Time built from 0.0. This instance is shared, which works because
        /// Value is assigned only in the constructor.
        /// </summary>
        public static readonly StartTimeP Default = new StartTimeP(new Time(0.0));

        public override bool Equals(object obj)
        {
            return (obj is StartTimeP) && Equals((StartTimeP)obj);
        }

        public bool Equals(StartTimeP startTimeP)
        {
            // This check goes through the overloaded == below, which casts to object first, so a
            // null argument yields false without recursing.
            if (startTimeP == null)
            {
                return false;
            }
            return Value == startTimeP.Value;
        }

        int IComparable.CompareTo(object obj)
        {
            // An argument that is not a StartTimeP throws InvalidCastException; a null one reaches
            // CompareTo and throws ArgumentNullException.
            return CompareTo((StartTimeP)obj);
        }

        public int CompareTo(StartTimeP startTimeP)
        {
            if (startTimeP == null)
            {
                throw new ArgumentNullException("startTimeP");
            }
            return Value.CompareTo(startTimeP.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static bool operator ==(StartTimeP startTimeP1, StartTimeP startTimeP2)
        {
            if ((object)startTimeP1 != null)
            {
                return startTimeP1.Equals(startTimeP2);
            }
            else
            {
                return (object)startTimeP2 == null;
            }
        }

        public static bool operator !=(StartTimeP startTimeP1, StartTimeP startTimeP2)
        {
            return !(startTimeP1 == startTimeP2);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static implicit operator StartTimeP(Time value)
        {
            return new StartTimeP(value);
        }

        public static implicit operator Time(StartTimeP startTimeP)
        {
            return startTimeP.Value;
        }
    }
}
