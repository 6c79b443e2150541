using System;
using Halfling.Geometry.Dim2;

namespace Halfling.Scene.Dim2 {
    /// <summary>
    /// Property encapsulating the camera lens size (in scene coordinates) of the <see cref="Camera"/>
    /// used to take snap shots of this <see cref="Primitive2"/>. Note: Generally you should not have
    /// to set this value since the <see cref="Camera"/> will set it automatically in its
    /// <see cref="Camera.Load"/> method to be equal to its current camera lens size.
    /// </summary>
    public class CameraLensSizeP : Property, IEquatable<CameraLensSizeP>, IComparable, IComparable<CameraLensSizeP> {
        #region PROPERTIES
        /// <summary>
        /// The underlying camera lens size value being encapsulated by this property.
        /// </summary>
        public Vector Value { get; private set; }
        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// Constructs a new <see cref="Halfling.Scene.Dim2.CameraLensSizeP"/> instance.
        /// </summary>
        /// <param name="value">the camera lens sieze value to be encapuslated by this property</param>
        public CameraLensSizeP(Vector value) {
            // Any vector is accepted without checks. Value has a private setter and is assigned
            // only here, so the hash code cannot change while an instance sits in a hash set or
            // dictionary.
            Value = value;
        }
        #endregion

        #region BASE METHODS
        /// <summary>
        /// Determines whether the given object is a <see cref="Halfling.Scene.Dim2.CameraLensSizeP"/>
        /// instance and has the same value as the encapsulated value.
        /// </summary>
        /// <param name="obj">the object to be compared to this one</param>
        /// <returns>true if the given object is a <see cref="Halfling.Scene.Dim2.CameraLensSizeP"/>
        /// instance and has the same value as the encapsulated value; false otherwise.</returns>
        public override bool Equals(object obj) {
            // The is test is false for null, so a null argument returns false without reaching the
            // typed overload.
            return obj is CameraLensSizeP && Equals((CameraLensSizeP)obj);
        }

        /// <summary>
        /// Determines whether the given <see cref="Halfling.Scene.Dim2.CameraLensSizeP"/> instance
        /// has the same value as the encapsulated value.
        /// </summary>
        /// <param name="camLensSizeP">the <see cref="Halfling.Scene.Dim2.CameraLensSizeP"/>
        /// instance to be compared to this one</param>
        /// <returns>true if the given <see cref="Halfling.Scene.Dim2.CameraLensSizeP"/> instance
        /// has the same value as the encapsulated value; false otherwise.</returns>
        public bool Equals(CameraLensSizeP camLensSizeP) {
            // The cast to object forces a reference null test. The overloaded == would call Equals
            // again and recurse.
            if ((object)camLensSizeP == null) { return false; }
            // Equality goes through Vector's == operator, so two separate instances with equal
            // lens sizes are equal.
            return (Value == camLensSizeP.Value);
        }

        /// <summary>
        /// Determines the order of this <see cref="Halfling.Scene.Dim2.CameraLensSizeP"/> relative
        /// to the given <see cref="object"/>.
        /// </summary>
        /// <param name="obj">the object to be compared to this one</param>
        /// <returns>an integer indicating the relative order of this instance and the given
        /// object</returns>
        /// <exception cref="System.InvalidCastException">if the given object is not a
        /// <see cref="Halfling.Scene.Dim2.CameraLensSizeP"/> instance</exception>
        /// <exception cref="System.ArgumentNullException">if the given object is null</exception>
        int IComparable.CompareTo(object obj) {
            // A null argument casts without error and reaches the typed overload, which throws
            // ArgumentNullException. A non-null object of another type throws InvalidCastException
            // here.
            return CompareTo((CameraLensSizeP)obj);
        }

        /// <summary>
        /// Determines the order of this <see cref="Halfling.Scene.Dim2.CameraLensSizeP"/> relative
        /// to the given <see cref="Halfling.Scene.Dim2.CameraLensSizeP"/> instance.
        /// </summary>
        /// <param name="camLensSizeP">the <see cref="Halfling.Scene.Dim2.CameraLensSizeP"/>
        /// instance to be compared to this one</param>
        /// <returns>an integer indicating the relative order of this instance and the given
        /// instance</returns>
        /// <exception cref="System.ArgumentNullException">if the given instance is null</exception>
        public int CompareTo(CameraLensSizeP camLensSizeP) {
            // This uses the overloaded ==. The check still terminates because Equals tests for
            // null by reference.
            if (camLensSizeP == (CameraLensSizeP)null) { throw new ArgumentNullException("camLensSizeP"); }
            // Ordering is whatever Vector.CompareTo defines. This type adds no rule of its own.
            return Value.CompareTo(camLensSizeP.Value);
        }

        /// <summary>
        /// Returns the hash code value for this <see cref="Halfling.Scene.Dim2.CameraLensSizeP"/>
        /// instance.
        /// </summary>
        /// <returns>the hash code value for this <see cref="Halfling.Scene.Dim2.CameraLensSizeP"/>
        /// instance</returns>
        public override int GetHashCode() {
            // Equals and GetHashCode both read only Value, so instances that compare equal hash
            // alike as long as Vector keeps its own == and hash in step.
            return Value.GetHashCode();
        }

        /// <summary>
        /// Returns a string that represents this <see cref="Halfling.Scene.Dim2.CameraLensSizeP"/>
        /// instance.
        /// </summary>
        /// <returns>a string that represents this
        /// <see cref="Halfling.Scene.Dim2.CameraLensSizeP"/> instance</returns>
        public override string ToString() {
            // The text is the vector's text alone, so it reads the same as a bare Vector.
            return Value.ToString();
        }
        #endregion

        #region OPERATORS
        /// <summary>
        /// Determines whether the given <see cref="Halfling.Scene.Dim2.CameraLensSizeP"/> instances
        /// have the same value.
        /// </summary>
        /// <param name="camLensSizeP1">the first instance to be compared</param>
        /// <param name="camLensSizeP2">the second instance to be compared</param>
        /// <returns>true if the <see cref="Halfling.Scene.Dim2.CameraLensSizeP"/> instances have
        /// the same value; false otherwise</returns>
        public static bool operator ==(CameraLensSizeP camLensSizeP1, CameraLensSizeP camLensSizeP2) {
            // The object casts keep the null tests from re-entering this operator. A non-null left
            // side lets Equals handle a null right side.
            if ((object)camLensSizeP1 != null) { return camLensSizeP1.Equals(camLensSizeP2); }
            // Reached only when the left side is null. Two nulls are equal, and null against an
            // instance is not.
            return ((object)camLensSizeP2 == null);
        }

        /// <summary>
        /// Determines whether the given <see cref="Halfling.Scene.Dim2.CameraLensSizeP"/> instances
        /// do not have the same value.
        /// </summary>
        /// <param name="camLensSizeP1">the first instance to be compared</param>
        /// <param name="camLensSizeP2">the second instance to be compared</param>
        /// <returns>true if the <see cref="Halfling.Scene.Dim2.CameraLensSizeP"/> instances do not
        /// have the same value; false otherwise</returns>
        public static bool operator !=(CameraLensSizeP camLensSizeP1, CameraLensSizeP camLensSizeP2) {
            // Defined through == so the two operators can never disagree.
            return !(camLensSizeP1 == camLensSizeP2);
        }

        /// <summary>
        /// Builds a new <see cref="Halfling.Scene.Dim2.CameraLensSizeP"/> instance encapsulating
        /// the given <see cref="Halfling.Geometry.Dim2.Vector"/> value.
        /// </summary>
        /// <param name="value">the value to be encapsulated by the new
        /// <see cref="Halfling.Scene.Dim2.CameraLensSizeP"/> instance</param>
        /// <returns>the new <see cref="Halfling.Scene.Dim2.CameraLensSizeP"/> instance
        /// encapsulating the given <see cref="Halfling.Geometry.Dim2.Vector"/> value</returns>
        public static implicit operator CameraLensSizeP(Vector value) {
            // Each implicit conversion allocates a new instance. A Vector can be passed anywhere a
            // CameraLensSizeP is expected.
            return new CameraLensSizeP(value);
        }

        /// <summary>
        /// Gets the <see cref="Halfling.Geometry.Dim2.Vector"/> value being encapsulated
        /// by the given <see cref="Halfling.Scene.Dim2.CameraLensSizeP"/> instance.
        /// </summary>
        /// <param name="colorP">the instance to get the encapsulated value from</param>
        /// <returns>the <see cref="Halfling.Geometry.Dim2.Vector"/> value being encapsulated
        /// by the given <see cref="Halfling.Scene.Dim2.CameraLensSizeP"/> instance</returns>
        public static implicit operator Vector(CameraLensSizeP colorP) {
            // Converting a null instance throws NullReferenceException instead of yielding a
            // default vector.
            return colorP.Value;
        }
        #endregion

        #region INSTANCES
        /// <summary>
        /// Defualt camera lens size value used by a <see cref="Halfling.Scene.Dim2.CameraLensSizeP"/>
        /// instance if no value is given.
        /// </summary>
        public static readonly CameraLensSizeP Default = new CameraLensSizeP(new Vector(2d, 2d));
        #endregion
    } // CameraLensSizeP
} // Halfling.Scene.Dim2
