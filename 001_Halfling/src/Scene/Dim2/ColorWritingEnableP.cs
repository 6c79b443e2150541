using System;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// Immutable wrapper around a flag. It holds the same type as ActiveP but is a separate class,
    /// so instances of the two never compare equal.
    /// </summary>
    public class ColorWritingEnableP : Property, IEquatable<ColorWritingEnableP>, IComparable, IComparable<ColorWritingEnableP>
    {
        /// <summary>
        /// Gets the default value associated with this Property.  The default is <c>true</c>.
        /// </summary>
        public static readonly ColorWritingEnableP Default = new ColorWritingEnableP(true);
        
        /// <summary>
        /// Gets the value.
        /// </summary>
        public bool Value
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ColorWritingEnableP"/> class.
        /// </summary>
        /// <param name="value"><c>true</c> if we should write color; otherwise, <c>false</c>.</param>
        public ColorWritingEnableP(bool value)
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
            // The is test rejects null and ActiveP, even when both hold the same flag.
            return obj is ColorWritingEnableP && Equals((ColorWritingEnableP)obj);
        }

        /// <summary>
        /// Determines whether the specified <see cref="Halfling.Scene.Dim2.ColorWritingEnableP"/> is equal to this instance.
        /// </summary>
        /// <param name="colorWritingEnableP">The <see cref="Halfling.Scene.Dim2.ColorWritingEnableP"/> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="Halfling.Scene.Dim2.ColorWritingEnableP"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public bool Equals(ColorWritingEnableP colorWritingEnableP)
        {
            // The cast to object forces a reference check. The overloaded == would recurse back
            // into Equals.
            if ((object)colorWritingEnableP == null)
                return false;
            return Value == colorWritingEnableP.Value;
        }

        /// <summary>
        /// Another type, including ActiveP, throws InvalidCastException. Null throws in CompareTo
        /// below.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            return CompareTo((ColorWritingEnableP)obj);
        }
        /// <summary>
        /// Compares this instance to a specified <see cref="Halfling.Scene.Dim2.ColorWritingEnableP"/> object.
        /// </summary>
        /// <returns>An integer that indicates the relationship of this instance to <paramref name="colorWritingEnableP"/>.</returns>
        /// <param name="colorWritingEnableP">The object to compare to this instance.</param>
        public int CompareTo(ColorWritingEnableP colorWritingEnableP)
        {
            // This uses the overloaded ==, which handles null. A null argument throws rather than
            // sorting first.
            if (colorWritingEnableP == null)
                throw new ArgumentNullException("colorWritingEnableP");
            // Boolean order puts false before true, so a disabled instance sorts first.
            return Value.CompareTo(colorWritingEnableP.Value);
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
            // Gives "True" or "False".
            return Value.ToString();
        }

        /// <summary>
        /// Equality operator returns a value indicating whether two instances of <see cref="Halfling.Scene.Dim2.ColorWritingEnableP"/> are equal.
        /// </summary>
        /// <param name="colorWritingEnableP1">The first value to compare.</param>
        /// <param name="colorWritingEnableP2">The second value to compare.</param>
        /// <returns><c>true</c> if <paramref name="colorWritingEnableP1"/> equals <paramref name="colorWritingEnableP2"/>; otherwise, <c>false</c>.</returns>
        public static bool operator ==(ColorWritingEnableP colorWritingEnableP1, ColorWritingEnableP colorWritingEnableP2)
        {
            // The casts to object make this a reference test and stop the operator calling itself.
            if (colorWritingEnableP1 == (object)null)
                return colorWritingEnableP2 == (object)null;
            return colorWritingEnableP1.Equals(colorWritingEnableP2);
        }
        /// <summary>
        /// Inequality operator returns a value indicating whether two instances of <see cref="Halfling.Scene.Dim2.ColorWritingEnableP"/> are not equal.
        /// </summary>
        /// <param name="colorWritingEnableP1">The first value to compare.</param>
        /// <param name="colorWritingEnableP2">The second value to compare.</param>
        /// <returns><c>true</c> if <paramref name="colorWritingEnableP1"/> does not equals <paramref name="colorWritingEnableP2"/>; otherwise, <c>false</c>.</returns>
        public static bool operator !=(ColorWritingEnableP colorWritingEnableP1, ColorWritingEnableP colorWritingEnableP2)
        {
            // Defined through == so the two operators cannot disagree.
            return !(colorWritingEnableP1 == colorWritingEnableP2);
        }
        
        
        /// <summary>
        /// Converts a <see cref="System.Boolean"/>
        /// to an instance of this Property.
        /// </summary>
        /// <param name="value">The <see cref="System.Boolean"/> converted to this Property type.</param>
        public static implicit operator ColorWritingEnableP(bool value)
        {
            // Allocates a new instance on every conversion. It still equals Default by value when
            // true.
            return new ColorWritingEnableP(value);
        }
        /// <summary>
        /// Converts a value of this Property to a
        /// <see cref="System.Boolean"/>
        /// </summary>
        /// <param name="colorWritingEnableP">>The instance of this Property to be converted.</param>
        public static implicit operator bool(ColorWritingEnableP colorWritingEnableP)
        {
            // A null instance throws NullReferenceException here.
            return colorWritingEnableP.Value;
        }
    }
}
