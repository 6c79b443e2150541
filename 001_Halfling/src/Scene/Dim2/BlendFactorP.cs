using System;
using Halfling.Graphics;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// Immutable wrapper around an IntColor. Equality, ordering and hashing all defer to IntColor's
    /// own ==, CompareTo and GetHashCode.
    /// </summary>
    public class BlendFactorP : Property, IEquatable<BlendFactorP>, IComparable, IComparable<BlendFactorP>
    {
        /// <summary>
        /// Gets the default value associated with this Property.  The default is "default".
        /// </summary>
        public static readonly BlendFactorP Default = new BlendFactorP(default(IntColor));
        
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public IntColor Value
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="BlendFactorP"/> class.
        /// </summary>
        /// <param name="value">The blending factor.</param>
        public BlendFactorP(IntColor value)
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
            // False for null and for any other property type, even one that wraps an equal
            // IntColor.
            return obj is BlendFactorP && Equals((BlendFactorP)obj);
        }

        /// <summary>
        /// Determines whether the specified <see cref="Halfling.Scene.Dim2.BlendFactorP"/> is equal to this instance.
        /// </summary>
        /// <param name="blendFactorP">The <see cref="Halfling.Scene.Dim2.BlendFactorP"/> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="Halfling.Scene.Dim2.BlendFactorP"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public bool Equals(BlendFactorP blendFactorP)
        {
            // Reference check through object. The overloaded == would recurse back into this
            // method.
            if ((object)blendFactorP == null)
                return false;
            return Value == blendFactorP.Value;
        }

        /// <summary>
        /// A non-BlendFactorP argument throws InvalidCastException. Null reaches CompareTo and
        /// throws there.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            return CompareTo((BlendFactorP)obj);
        }
        /// <summary>
        /// Compares this instance to a specified <see cref="Halfling.Scene.Dim2.BlendFactorP"/> object.
        /// </summary>
        /// <returns>An integer that indicates the relationship of this instance to <paramref name="blendFactorP"/>.</returns>
        /// <param name="blendFactorP">The object to compare to this instance.</param>
        public int CompareTo(BlendFactorP blendFactorP)
        {
            // A null argument throws rather than sorting first. The overloaded == used here
            // tolerates null.
            if (blendFactorP == null)
                throw new ArgumentNullException("blendFactorP");
            // The order is whatever IntColor.CompareTo defines.
            return Value.CompareTo(blendFactorP.Value);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // Stays consistent with Equals only while IntColor's GetHashCode agrees with its ==.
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
        /// Equality operator returns a value indicating whether two instances of <see cref="Halfling.Scene.Dim2.BlendFactorP"/> are equal.
        /// </summary>
        /// <param name="blendFactorP1">The first value to compare.</param>
        /// <param name="blendFactorP2">The second value to compare.</param>
        /// <returns><c>true</c> if <paramref name="blendFactorP1"/> equals <paramref name="blendFactorP2"/>; otherwise, <c>false</c>.</returns>
        public static bool operator ==(BlendFactorP blendFactorP1, BlendFactorP blendFactorP2)
        {
            // The casts to object keep these reference tests, so the operator does not call
            // itself.
            if (blendFactorP1 == (object)null)
                return blendFactorP2 == (object)null;
            return blendFactorP1.Equals(blendFactorP2);
        }
        /// <summary>
        /// Inequality operator returns a value indicating whether two instances of <see cref="Halfling.Scene.Dim2.BlendFactorP"/> are not equal.
        /// </summary>
        /// <param name="blendFactorP1">The first value to compare.</param>
        /// <param name="blendFactorP2">The second value to compare.</param>
        /// <returns><c>true</c> if <paramref name="blendFactorP1"/> does not equals <paramref name="blendFactorP2"/>; otherwise, <c>false</c>.</returns>
        public static bool operator !=(BlendFactorP blendFactorP1, BlendFactorP blendFactorP2)
        {
            // Written as the negation of == so both operators always agree.
            return !(blendFactorP1 == blendFactorP2);
        }
        
        
        /// <summary>
        /// Converts a <see cref="Halfling.Graphics.IntColor"/> to an instance of this Property.
        /// </summary>
        /// <param name="value">The <see cref="Halfling.Graphics.IntColor"/> converted to this Property type.</param>
        public static implicit operator BlendFactorP(IntColor value)
        {
            // Each conversion creates a new wrapper. Default is not reused.
            return new BlendFactorP(value);
        }
        /// <summary>
        /// Converts a value of this Property to a <see cref="Halfling.Graphics.IntColor"/>
        /// </summary>
        /// <param name="blendFactorP">>The instance of this Property to be converted.</param>
        public static implicit operator IntColor(BlendFactorP blendFactorP)
        {
            // Throws NullReferenceException when given null.
            return blendFactorP.Value;
        }
    }
}
