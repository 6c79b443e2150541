using System;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// Immutable wrapper around a 32-bit unsigned mask. Value is assigned only in the constructor,
    /// and equality and order follow that number.
    /// </summary>
    public class CollisionMaskP : Property, IEquatable<CollisionMaskP>, IComparable, IComparable<CollisionMaskP>
    {
        /// <summary>
        /// Gets the default value associated with this Property.  The default is <c>0xFFFFFFFF</c>.
        /// </summary>
        public static readonly CollisionMaskP Default = new CollisionMaskP(uint.MaxValue);
        
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The 32-bit unsigned collision mask.</value>
        public uint Value
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CollisionMaskP"/> class.
        /// </summary>
        /// <param name="value">The 32-bit unsigned collision mask.</param>
        public CollisionMaskP(uint value)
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
            // False for null and for every other property type.
            return obj is CollisionMaskP && Equals((CollisionMaskP)obj);
        }

        /// <summary>
        /// Determines whether the specified <see cref="Halfling.Scene.Dim2.CollisionMaskP"/> is equal to this instance.
        /// </summary>
        /// <param name="collisionMaskP">The <see cref="Halfling.Scene.Dim2.CollisionMaskP"/> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="Halfling.Scene.Dim2.CollisionMaskP"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public bool Equals(CollisionMaskP collisionMaskP)
        {
            // Reference check via object. Using the overloaded == would recurse into Equals.
            if ((object)collisionMaskP == null)
                return false;
            return Value == collisionMaskP.Value;
        }

        /// <summary>
        /// A non-CollisionMaskP argument throws InvalidCastException. Null is passed on and throws
        /// in CompareTo.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            return CompareTo((CollisionMaskP)obj);
        }
        /// <summary>
        /// Compares this instance to a specified <see cref="Halfling.Scene.Dim2.CollisionMaskP"/> object.
        /// </summary>
        /// <returns>An integer that indicates the relationship of this instance to <paramref name="collisionMaskP"/>.</returns>
        /// <param name="collisionMaskP">The object to compare to this instance.</param>
        public int CompareTo(CollisionMaskP collisionMaskP)
        {
            // The overloaded == handles null here. A null argument throws rather than sorting
            // first.
            if (collisionMaskP == null)
                throw new ArgumentNullException("collisionMaskP");
            // Unsigned order applies, so 0x80000000 sorts above 0x7FFFFFFF. The default 0xFFFFFFFF
            // is the largest possible value.
            return Value.CompareTo(collisionMaskP.Value);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // A uint hashes to its bits read as an int, so the default mask hashes to -1.
            return Value.GetHashCode();
        }
        /// <summary>
        /// Converts the numeric value of this instance to its equivalent string representation.
        /// </summary>
        /// <returns>The string representation of the value of this instance.</returns>
        public override string ToString()
        {
            // Prints in decimal, so the default shows as 4294967295 rather than in hex.
            return Value.ToString();
        }

        /// <summary>
        /// Equality operator returns a value indicating whether two instances of <see cref="Halfling.Scene.Dim2.CollisionMaskP"/> are equal.
        /// </summary>
        /// <param name="collisionMaskP1">The first value to compare.</param>
        /// <param name="collisionMaskP2">The second value to compare.</param>
        /// <returns><c>true</c> if <paramref name="collisionMaskP1"/> equals <paramref name="collisionMaskP2"/>; otherwise, <c>false</c>.</returns>
        public static bool operator ==(CollisionMaskP collisionMaskP1, CollisionMaskP collisionMaskP2)
        {
            // The casts to object keep this a reference test and prevent self-recursion.
            if (collisionMaskP1 == (object)null)
                return collisionMaskP2 == (object)null;
            return collisionMaskP1.Equals(collisionMaskP2);
        }
        /// <summary>
        /// Inequality operator returns a value indicating whether two instances of <see cref="Halfling.Scene.Dim2.CollisionMaskP"/> are not equal.
        /// </summary>
        /// <param name="collisionMaskP1">The first value to compare.</param>
        /// <param name="collisionMaskP2">The second value to compare.</param>
        /// <returns><c>true</c> if <paramref name="collisionMaskP1"/> does not equals <paramref name="collisionMaskP2"/>; otherwise, <c>false</c>.</returns>
        public static bool operator !=(CollisionMaskP collisionMaskP1, CollisionMaskP collisionMaskP2)
        {
            // Defined as the negation of == so the two operators stay consistent.
            return !(collisionMaskP1 == collisionMaskP2);
        }
        
        
        /// <summary>
        /// Converts a <see cref="System.UInt32"/>
        /// to an instance of this Property.
        /// </summary>
        /// <param name="value">The <see cref="System.UInt32"/> converted to this Property type.</param>
        public static implicit operator CollisionMaskP(uint value)
        {
            // Creates a new instance on every conversion. Default is not reused.
            return new CollisionMaskP(value);
        }
        /// <summary>
        /// Converts a value of this Property to a
        /// <see cref="System.UInt32"/>
        /// </summary>
        /// <param name="collisionMaskP">>The instance of this Property to be converted.</param>
        public static implicit operator uint(CollisionMaskP collisionMaskP)
        {
            // Throws NullReferenceException for a null instance.
            return collisionMaskP.Value;
        }
    }
}
