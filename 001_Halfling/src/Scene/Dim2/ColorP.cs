/*
 * Wraps an IntColor as a property value that supports value equality, ordering and implicit
 * conversion both ways. Equality, hashing, ordering and text all defer to the wrapped IntColor, so
 * two instances holding the same color compare equal and hash alike.
 */
using System;
using Halfling.Graphics;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// Properties that deals with Colors
    /// </summary>
    public class ColorP : Property, IEquatable<ColorP>, IComparable, IComparable<ColorP>
    {
        /// <summary>
        /// The Color value
        /// </summary>
        public IntColor Value { get; private set; }

        public ColorP(IntColor value)
        {
            this.Value = value;
        }
        #region Equality and Compare
        public override bool Equals(object obj)
        {
            // Returns false for null or for any object that is not a ColorP, rather than throwing.
            return obj is ColorP && this.Equals((ColorP)obj);
        }
        public bool Equals(ColorP colorP)
        {
            if (colorP == null)
                return false;

            return this.Value == colorP.Value;
        }
        int IComparable.CompareTo(object obj)
        {
            // A non-ColorP argument fails the cast, and a null argument reaches the typed
            // overload, which throws ArgumentNullException.
            return this.CompareTo((ColorP)obj);
        }
        public int CompareTo(ColorP colorP)
        {
            if (colorP == null)
                throw new System.ArgumentNullException("colorP");

            return this.Value.CompareTo(colorP.Value);
        }
        public override int GetHashCode()
        {
            return this.Value.GetHashCode();
        }

        public override string ToString()
        {
            return this.Value.ToString();
        }

        public static bool operator ==(ColorP colorP1, ColorP colorP2)
        {
            // The casts to object stop this operator from calling itself; two nulls are equal, and
            // exactly one null is unequal.
            if ((object)colorP1 == null)
                return ((object)colorP2 == null);

            return colorP1.Equals(colorP2);
        }
        public static bool operator !=(ColorP colorP1, ColorP colorP2)
        {
            return !(colorP1 == colorP2);
        }

        public static implicit operator ColorP(IntColor value)
        {
            return new ColorP(value);
        }
        public static implicit operator IntColor(ColorP colorP)
        {
            // A null colorP throws here, since its Value is read.
            return colorP.Value;
        }
        #endregion

        #region Static
        /// <summary>
        /// Default ColorP
        /// </summary>
        public static readonly ColorP Default = new ColorP(new IntColor(255, 255, 255, 255));
        #endregion

    }
}
