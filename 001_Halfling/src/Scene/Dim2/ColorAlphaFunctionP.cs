using System;
using Halfling.Graphics;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// Immutable wrapper around a ColorFunction. It holds the same type as ColorFunctionP but is a
    /// separate class, so the two never compare equal to each other.
    /// </summary>
    public class ColorAlphaFunctionP : Property, IEquatable<ColorAlphaFunctionP>, IComparable, IComparable<ColorAlphaFunctionP>
    {
        /// <summary>
        /// Gets the default value associated with this Property.  The default is "Multiply".
        /// </summary>
        public static readonly ColorAlphaFunctionP Default = new ColorAlphaFunctionP(ColorFunction.Multiply);
        
        /// <summary>
        /// Gets the value.
        /// </summary>
        public ColorFunction Value
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ColorAlphaFunctionP"/> class.
        /// </summary>
        /// <param name="value">Constructs a new value.</param>
        public ColorAlphaFunctionP(ColorFunction value)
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
            // The is test rejects null and ColorFunctionP, even when both hold the same
            // ColorFunction.
            return obj is ColorAlphaFunctionP && Equals((ColorAlphaFunctionP)obj);
        }

        /// <summary>
        /// Determines whether the specified <see cref="Halfling.Scene.Dim2.ColorAlphaFunctionP"/> is equal to this instance.
        /// </summary>
        /// <param name="colorAlphaFunctionP">The <see cref="Halfling.Scene.Dim2.ColorAlphaFunctionP"/> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="Halfling.Scene.Dim2.ColorAlphaFunctionP"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public bool Equals(ColorAlphaFunctionP colorAlphaFunctionP)
        {
            // Reference check through object. The overloaded == would recurse back into Equals.
            if ((object)colorAlphaFunctionP == null)
                return false;
            return Value == colorAlphaFunctionP.Value;
        }

        /// <summary>
        /// Another type, including ColorFunctionP, throws InvalidCastException. Null throws later
        /// in CompareTo.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            return CompareTo((ColorAlphaFunctionP)obj);
        }
        /// <summary>
        /// Compares this instance to a specified <see cref="Halfling.Scene.Dim2.ColorAlphaFunctionP"/> object.
        /// </summary>
        /// <returns>An integer that indicates the relationship of this instance to <paramref name="colorAlphaFunctionP"/>.</returns>
        /// <param name="colorAlphaFunctionP">The object to compare to this instance.</param>
        public int CompareTo(ColorAlphaFunctionP colorAlphaFunctionP)
        {
            // A null argument throws rather than sorting first. The overloaded == used here
            // handles null.
            if (colorAlphaFunctionP == null)
                throw new ArgumentNullException("colorAlphaFunctionP");
            // The order is that of ColorFunction's CompareTo.
            return Value.CompareTo(colorAlphaFunctionP.Value);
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
        /// Equality operator returns a value indicating whether two instances of <see cref="Halfling.Scene.Dim2.ColorAlphaFunctionP"/> are equal.
        /// </summary>
        /// <param name="colorAlphaFunctionP1">The first value to compare.</param>
        /// <param name="colorAlphaFunctionP2">The second value to compare.</param>
        /// <returns><c>true</c> if <paramref name="colorAlphaFunctionP1"/> equals <paramref name="colorAlphaFunctionP2"/>; otherwise, <c>false</c>.</returns>
        public static bool operator ==(ColorAlphaFunctionP colorAlphaFunctionP1, ColorAlphaFunctionP colorAlphaFunctionP2)
        {
            // Both casts to object make this a reference test and avoid self-recursion.
            if (colorAlphaFunctionP1 == (object)null)
                return colorAlphaFunctionP2 == (object)null;
            return colorAlphaFunctionP1.Equals(colorAlphaFunctionP2);
        }
        /// <summary>
        /// Inequality operator returns a value indicating whether two instances of <see cref="Halfling.Scene.Dim2.ColorAlphaFunctionP"/> are not equal.
        /// </summary>
        /// <param name="colorAlphaFunctionP1">The first value to compare.</param>
        /// <param name="colorAlphaFunctionP2">The second value to compare.</param>
        /// <returns><c>true</c> if <paramref name="colorAlphaFunctionP1"/> does not equals <paramref name="colorAlphaFunctionP2"/>; otherwise, <c>false</c>.</returns>
        public static bool operator !=(ColorAlphaFunctionP colorAlphaFunctionP1, ColorAlphaFunctionP colorAlphaFunctionP2)
        {
            // Defined as the negation of == so the two operators cannot diverge.
            return !(colorAlphaFunctionP1 == colorAlphaFunctionP2);
        }
        
        
        /// <summary>
        /// Converts a <see cref="Halfling.Graphics.ColorFunction"/> to an instance of this Property.
        /// </summary>
        /// <param name="value">The <see cref="Halfling.Graphics.ColorFunction"/> converted to this Property type.</param>
        public static implicit operator ColorAlphaFunctionP(ColorFunction value)
        {
            // ColorFunctionP declares the same conversion. A bare ColorFunction passed to
            // overloads taking either property type is therefore ambiguous.
            return new ColorAlphaFunctionP(value);
        }
        /// <summary>
        /// Converts a value of this Property to a <see cref="Halfling.Graphics.ColorFunction"/>
        /// </summary>
        /// <param name="colorAlphaFunctionP">>The instance of this Property to be converted.</param>
        public static implicit operator ColorFunction(ColorAlphaFunctionP colorAlphaFunctionP)
        {
            // Throws NullReferenceException for null.
            return colorAlphaFunctionP.Value;
        }
    }
}
