using System;

namespace Halfling.Scene.Dim2 {
    /// <summary>
    /// Property encapsulating the depth of this <see cref="Primitive2"/> within a
    /// <see cref="Scene2"/>. Note: The numeric value of the depth is irrelevant and only the
    /// relative ordering of primitives determines the order in which they are drawn within a scene.
    /// </summary>
    public class DepthP : Property, IEquatable<DepthP>, IComparable, IComparable<DepthP> {
        #region PROPERTIES
        /// <summary>
        /// The underlying depth value being encapsulated by this property.
        /// </summary>
        public float Value { get; private set; }
        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// Constructs a new <see cref="Halfling.Scene.Dim2.DepthP"/> instance.
        /// </summary>
        /// <param name="value">the depth value to be encapuslated by this property</param>
        public DepthP(float value) {
            // Any float is accepted, including NaN and the infinities. Only the relative order
            // against other depths matters, so no range is enforced.
            Value = value;
        }
        #endregion

        #region BASE METHODS
        /// <summary>
        /// Determines whether the given object is a <see cref="Halfling.Scene.Dim2.DepthP"/>
        /// instance and has the same value as the encapsulated value.
        /// </summary>
        /// <param name="obj">the object to be compared to this one</param>
        /// <returns>true if the given object is a <see cref="Halfling.Scene.Dim2.DepthP"/>
        /// instance and has the same value as the encapsulated value; false otherwise.</returns>
        public override bool Equals(object obj) {
            // The is test is false for null, so a null argument returns false.
            return obj is DepthP && Equals((DepthP)obj);
        }

        /// <summary>
        /// Determines whether the given <see cref="Halfling.Scene.Dim2.DepthP"/> instance
        /// has the same value as the encapsulated value.
        /// </summary>
        /// <param name="depthP">the <see cref="Halfling.Scene.Dim2.DepthP"/> instance to be
        /// compared to this one</param>
        /// <returns>true if the given <see cref="Halfling.Scene.Dim2.DepthP"/> instance has the
        /// same value as the encapsulated value; false otherwise.</returns>
        public bool Equals(DepthP depthP) {
            // The cast to object forces a reference null test. The overloaded == would call Equals
            // again and recurse.
            if ((object)depthP == null) { return false; }
            // This uses float ==, so a depth holding NaN is not equal even to itself. It also
            // means 0 and -0 compare equal.
            return (Value == depthP.Value);
        }

        /// <summary>
        /// Determines the order of this <see cref="Halfling.Scene.Dim2.DepthP"/> relative
        /// to the given <see cref="object"/>.
        /// </summary>
        /// <param name="obj">the object to be compared to this one</param>
        /// <returns>an integer indicating the relative order of this instance and the given
        /// object</returns>
        /// <exception cref="System.InvalidCastException">if the given object is not a
        /// <see cref="Halfling.Scene.Dim2.DepthP"/> instance</exception>
        /// <exception cref="System.ArgumentNullException">if the given object is null</exception>
        int IComparable.CompareTo(object obj) {
            // A null argument casts and then throws ArgumentNullException below. Another type
            // throws InvalidCastException here.
            return CompareTo((DepthP)obj);
        }

        /// <summary>
        /// Determines the order of this <see cref="Halfling.Scene.Dim2.DepthP"/> relative
        /// to the given <see cref="Halfling.Scene.Dim2.DepthP"/> instance.
        /// </summary>
        /// <param name="depthP">the <see cref="Halfling.Scene.Dim2.DepthP"/> instance to be
        /// compared to this one</param>
        /// <returns>an integer indicating the relative order of this instance and the given
        /// instance</returns>
        /// <exception cref="System.ArgumentNullException">if the given instance is null</exception>
        public int CompareTo(DepthP depthP) {
            // This goes through the overloaded ==, which stops because Equals tests for null by
            // reference.
            if (depthP == (DepthP)null) { throw new ArgumentNullException("depthP"); }
            // float.CompareTo places NaN below every other value and treats two NaNs as equal.
            // Sorting therefore stays consistent even where Equals says NaN differs.
            return Value.CompareTo(depthP.Value);
        }

        /// <summary>
        /// Returns the hash code value for this <see cref="Halfling.Scene.Dim2.DepthP"/>
        /// instance.
        /// </summary>
        /// <returns>the hash code value for this <see cref="Halfling.Scene.Dim2.DepthP"/>
        /// instance</returns>
        public override int GetHashCode() {
            // The hash comes only from Value, matching what Equals compares.
            return Value.GetHashCode();
        }

        /// <summary>
        /// Returns a string that represents this <see cref="Halfling.Scene.Dim2.DepthP"/>
        /// instance.
        /// </summary>
        /// <returns>a string that represents this <see cref="Halfling.Scene.Dim2.DepthP"/>
        /// instance</returns>
        public override string ToString() {
            // float.ToString uses the current culture, so 0.5 may print as "0,5".
            return Value.ToString();
        }
        #endregion

        #region OPERATORS
        /// <summary>
        /// Determines whether the given <see cref="Halfling.Scene.Dim2.DepthP"/> instances have
        /// the same value.
        /// </summary>
        /// <param name="depthP1">the first instance to be compared</param>
        /// <param name="depthP2">the second instance to be compared</param>
        /// <returns>true if the <see cref="Halfling.Scene.Dim2.DepthP"/> instances have the same
        /// value; false otherwise</returns>
        public static bool operator ==(DepthP depthP1, DepthP depthP2) {
            // The object casts avoid re-entering this operator. A non-null left side lets Equals
            // handle a null right side.
            if ((object)depthP1 != null) { return depthP1.Equals(depthP2); }
            // Two nulls are equal, and null against an instance is not.
            return ((object)depthP2 == null);
        }

        /// <summary>
        /// Determines whether the given <see cref="Halfling.Scene.Dim2.DepthP"/> instances do not have
        /// the same value.
        /// </summary>
        /// <param name="depthP1">the first instance to be compared</param>
        /// <param name="depthP2">the second instance to be compared</param>
        /// <returns>true if the <see cref="Halfling.Scene.Dim2.DepthP"/> instances do not have the
        /// same value; false otherwise</returns>
        public static bool operator !=(DepthP depthP1, DepthP depthP2) {
            // Defined through == so the two operators stay complementary.
            return !(depthP1 == depthP2);
        }

        /// <summary>
        /// Builds a new <see cref="Halfling.Scene.Dim2.DepthP"/> instance encapsulating the given
        /// value.
        /// </summary>
        /// <param name="value">the value to be encapsulated by the new
        /// <see cref="Halfling.Scene.Dim2.DepthP"/> instance</param>
        /// <returns>the new <see cref="Halfling.Scene.Dim2.DepthP"/> instance encapsulating
        /// the given value</returns>
        public static implicit operator DepthP(float value) {
            // Each conversion allocates. An int converts to float first, so DepthP d = 3; also
            // compiles.
            return new DepthP(value);
        }

        /// <summary>
        /// Gets the value being encapsulated by the given
        /// <see cref="Halfling.Scene.Dim2.DepthP"/> instance.
        /// </summary>
        /// <param name="depthP">the instance to get the encapsulated value from</param>
        /// <returns>the value being encapsulated by the given
        /// <see cref="Halfling.Scene.Dim2.DepthP"/> instance</returns>
        public static implicit operator float(DepthP depthP) {
            // Converting a null instance throws NullReferenceException.
            return depthP.Value;
        }
        #endregion

        #region INSTANCES
        /// <summary>
        /// Defualt depth value used by a <see cref="Halfling.Scene.Dim2.DepthP"/> 
        /// instance if no value is given.
        /// </summary>
        public static readonly DepthP Default = new DepthP(0);
        #endregion
    } // DepthP
} // Halfling.Scene.Dim2
