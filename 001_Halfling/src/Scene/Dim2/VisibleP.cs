/*
 * Wraps a bool visibility flag as an immutable scene property with equality, ordering, hashing and
 * implicit bool conversions. Unlike the stencil flags here, its default is true.
 */
using System;

namespace Halfling.Scene.Dim2
{
    public class VisibleP : Property, IEquatable<VisibleP>, IComparable, IComparable<VisibleP>
    {
        public bool Value
        {
            get;
            private set;
        }

        public VisibleP(bool value)
        {
            Value = value;
        }

        /// <summary>
        /// A single shared instance, which works because Value is assigned only in the constructor.
        /// </summary>
        public static readonly VisibleP Default = new VisibleP(true);

        public override bool Equals(object obj)
        {
            return (obj is VisibleP) && Equals((VisibleP)obj);
        }

        public bool Equals(VisibleP visibleP)
        {
            if (visibleP == null)
            {
                return false;
            }
            return Value == visibleP.Value;
        }

        int IComparable.CompareTo(object obj)
        {
            return CompareTo((VisibleP)obj);
        }

        public int CompareTo(VisibleP visibleP)
        {
            if (visibleP == null)
            {
                // Null cannot be ordered and throws ArgumentNullException.
                throw new ArgumentNullException("visibleP");
            }
            // Boolean order puts false first, so a hidden wrapper compares below a visible one.
            return Value.CompareTo(visibleP.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static bool operator ==(VisibleP visibleP1, VisibleP visibleP2)
        {
            if ((object)visibleP1 != null)
            {
                // The object casts above prevent this operator from invoking itself; Equals then
                // handles a null right side.
                return visibleP1.Equals(visibleP2);
            }
            else
            {
                return (object)visibleP2 == null;
            }
        }

        public static bool operator !=(VisibleP visibleP1, VisibleP visibleP2)
        {
            return !(visibleP1 == visibleP2);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static implicit operator VisibleP(bool value)
        {
            return new VisibleP(value);
        }

        public static implicit operator bool(VisibleP visibleP)
        {
            // Converting a null wrapper throws NullReferenceException.
            return visibleP.Value;
        }
    }
}
