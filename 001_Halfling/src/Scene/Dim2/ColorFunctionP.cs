using System;
using Halfling.Graphics;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// Immutable wrapper around a ColorFunction. It is distinct from ColorAlphaFunctionP, which
    /// holds the same type, so instances of the two never compare equal.
    /// </summary>
    public class ColorFunctionP : Property, IEquatable<ColorFunctionP>, IComparable, IComparable<ColorFunctionP>
    {
        /// <summary>
        /// Gets the default value associated with this Property.  The default is "Multiply".
        /// </summary>
        public static readonly ColorFunctionP Default = new ColorFunctionP(ColorFunction.Multiply);
        
        /// <summary>
        /// Gets the value.
        /// </summary>
        public ColorFunction Value
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ColorFunctionP"/> class.
        /// </summary>
        /// <param name="value">Constructs a new value.</param>
        public ColorFunctionP(ColorFunction value)
        {
            Value = value;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // The is test rejects null and ColorAlphaFunctionP, even when both hold the same
            // function.
            return obj is ColorFunctionP && Equals((ColorFunctionP)obj);
        }

        /// <summary>
        /// Determines whether the specified <see cref="Halfling.Scene.Dim2.ColorFunctionP"/> is equal to this instance.
        /// </summary>
        /// <param name="colorFunctionP">The <see cref="Halfling.Scene.Dim2.ColorFunctionP"/> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="Halfling.Scene.Dim2.ColorFunctionP"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public bool Equals(ColorFunctionP colorFunctionP)
        {
            // Reference check through object. Using the overloaded == here would call Equals again
            // without end.
            if ((object)colorFunctionP == null)
                return false;
            return Value == colorFunctionP.Value;
        }

        /// <summary>
        /// Any other type, ColorAlphaFunctionP included, throws InvalidCastException. Null throws
        /// in CompareTo below.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            return CompareTo((ColorFunctionP)obj);
        }
        /// <summary>
        /// Compares this instance to a specified <see cref="Halfling.Scene.Dim2.ColorFunctionP"/> object.
        /// </summary>
        /// <returns>An integer that indicates the relationship of this instance to <paramref name="colorFunctionP"/>.</returns>
        /// <param name="colorFunctionP">The object to compare to this instance.</param>
        public int CompareTo(ColorFunctionP colorFunctionP)
        {
            // A null argument throws rather than sorting first. The overloaded == used here
            // handles null.
            if (colorFunctionP == null)
                throw new ArgumentNullException("colorFunctionP");
            // The order is that of ColorFunction's CompareTo.
            return Value.CompareTo(colorFunctionP.Value);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // Hashes the same field that Equals compares, so equal instances always give equal
            // hash codes.
            return Value.GetHashCode();
        }
        /// <summary>
        /// Converts the numeric value of this instance to its equivalent string representation.
        /// </summary>
        /// <returns>The string representation of the value of this instance.</returns>
        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// Equality operator returns a value indicating whether two instances of <see cref="Halfling.Scene.Dim2.ColorFunctionP"/> are equal.
        /// </summary>
        /// <param name="colorFunctionP1">The first value to compare.</param>
        /// <param name="colorFunctionP2">The second value to compare.</param>
        /// <returns><c>true</c> if <paramref name="colorFunctionP1"/> equals <paramref name="colorFunctionP2"/>; otherwise, <c>false</c>.</returns>
        public static bool operator ==(ColorFunctionP colorFunctionP1, ColorFunctionP colorFunctionP2)
        {
            // The casts to object keep this a reference test, so the operator does not call
            // itself.
            if (colorFunctionP1 == (object)null)
                return colorFunctionP2 == (object)null;
            return colorFunctionP1.Equals(colorFunctionP2);
        }
        /// <summary>
        /// Inequality operator returns a value indicating whether two instances of <see cref="Halfling.Scene.Dim2.ColorFunctionP"/> are not equal.
        /// </summary>
        /// <param name="colorFunctionP1">The first value to compare.</param>
        /// <param name="colorFunctionP2">The second value to compare.</param>
        /// <returns><c>true</c> if <paramref name="colorFunctionP1"/> does not equals <paramref name="colorFunctionP2"/>; otherwise, <c>false</c>.</returns>
        public static bool operator !=(ColorFunctionP colorFunctionP1, ColorFunctionP colorFunctionP2)
        {
            // Negating == keeps both operators in agreement.
            return !(colorFunctionP1 == colorFunctionP2);
        }
        
        
        /// <summary>
        /// Converts a <see cref="Halfling.Graphics.ColorFunction"/> to an instance of this Property.
        /// </summary>
        /// <param name="value">The <see cref="Halfling.Graphics.ColorFunction"/> converted to this Property type.</param>
        public static implicit operator ColorFunctionP(ColorFunction value)
        {
            // Each conversion makes a new instance. ColorAlphaFunctionP declares the same
            // conversion, so overloads accepting both are ambiguous for a bare ColorFunction.
            return new ColorFunctionP(value);
        }
        /// <summary>
        /// Converts a value of this Property to a <see cref="Halfling.Graphics.ColorFunction"/>
        /// </summary>
        /// <param name="colorFunctionP">>The instance of this Property to be converted.</param>
        public static implicit operator ColorFunction(ColorFunctionP colorFunctionP)
        {
            // A null instance throws NullReferenceException.
            return colorFunctionP.Value;
        }
    }
}
