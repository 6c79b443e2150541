using System;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// Immutable value wrapper. Value is set only in the constructor, so two instances with the
    /// same flag are interchangeable and compare equal.
    /// </summary>
    public class ActiveP : Property, IEquatable<ActiveP>, IComparable, IComparable<ActiveP>
    {
        /// <summary>
        /// Gets the default value associated with this Property.  The default is <c>true</c>.
        /// </summary>
        public static readonly ActiveP Default = new ActiveP(true);
        
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value><c>true</c> if the value is active; otherwise, <c>false</c>.</value>
        public bool Value
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ActiveP"/> class.
        /// </summary>
        /// <param name="value"><c>true</c> if the active property; otherwise, <c>false</c>.</param>
        public ActiveP(bool value)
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
            // The is test gives false for null and for other property types. An ActiveP never
            // equals a ColorWritingEnableP that holds the same flag.
            return obj is ActiveP && Equals((ActiveP)obj);
        }

        /// <summary>
        /// Determines whether the specified <see cref="Halfling.Scene.Dim2.ActiveP"/> is equal to this instance.
        /// </summary>
        /// <param name="activeP">The <see cref="Halfling.Scene.Dim2.ActiveP"/> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="Halfling.Scene.Dim2.ActiveP"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public bool Equals(ActiveP activeP)
        {
            // The cast to object forces a reference check. Using the overloaded == here would call
            // back into Equals without end.
            if ((object)activeP == null)
                return false;
            return Value == activeP.Value;
        }

        /// <summary>
        /// An argument of another type throws InvalidCastException from the cast. Null passes
        /// through the cast and then throws in CompareTo.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            return CompareTo((ActiveP)obj);
        }
        /// <summary>
        /// Compares this instance to a specified <see cref="Halfling.Scene.Dim2.ActiveP"/> object.
        /// </summary>
        /// <returns>An integer that indicates the relationship of this instance to <paramref name="activeP"/>.</returns>
        /// <param name="activeP">The object to compare to this instance.</param>
        public int CompareTo(ActiveP activeP)
        {
            // This uses the overloaded ==, which handles null without recursing. A null argument
            // throws rather than sorting first.
            if (activeP == null)
                throw new ArgumentNullException("activeP");
            // Boolean order puts false before true, so an inactive instance sorts ahead of an
            // active one.
            return Value.CompareTo(activeP.Value);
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
        /// Equality operator returns a value indicating whether two instances of <see cref="Halfling.Scene.Dim2.ActiveP"/> are equal.
        /// </summary>
        /// <param name="activeP1">The first value to compare.</param>
        /// <param name="activeP2">The second value to compare.</param>
        /// <returns><c>true</c> if <paramref name="activeP1"/> equals <paramref name="activeP2"/>; otherwise, <c>false</c>.</returns>
        public static bool operator ==(ActiveP activeP1, ActiveP activeP2)
        {
            // Both casts keep this a reference test. Without them the operator would call itself.
            if (activeP1 == (object)null)
                return activeP2 == (object)null;
            return activeP1.Equals(activeP2);
        }
        /// <summary>
        /// Inequality operator returns a value indicating whether two instances of <see cref="Halfling.Scene.Dim2.ActiveP"/> are not equal.
        /// </summary>
        /// <param name="activeP1">The first value to compare.</param>
        /// <param name="activeP2">The second value to compare.</param>
        /// <returns><c>true</c> if <paramref name="activeP1"/> does not equals <paramref name="activeP2"/>; otherwise, <c>false</c>.</returns>
        public static bool operator !=(ActiveP activeP1, ActiveP activeP2)
        {
            // Defined through == so the two operators can never disagree.
            return !(activeP1 == activeP2);
        }
        
        
        /// <summary>
        /// Converts a <see cref="System.Boolean"/>
        /// to an instance of this Property.
        /// </summary>
        /// <param name="value">The <see cref="System.Boolean"/> converted to this Property type.</param>
        public static implicit operator ActiveP(bool value)
        {
            // Allocates a new instance on every conversion, even for true. It still equals Default
            // by value.
            return new ActiveP(value);
        }
        /// <summary>
        /// Converts a value of this Property to a
        /// <see cref="System.Boolean"/>
        /// </summary>
        /// <param name="activeP">>The instance of this Property to be converted.</param>
        public static implicit operator bool(ActiveP activeP)
        {
            // A null instance throws NullReferenceException here.
            return activeP.Value;
        }
    }
}
