/*
 * Holds one immutable bool as a Property that turns depth writing on or off, using the same
 * equality, ordering, hashing and bool-conversion rules as the depth-testing flag. Equality and
 * hash codes follow Value alone, so any two instances wrapping true are interchangeable.
 */
namespace Halfling.Scene.Dim2 {
    public class DepthWritingEnableP : Property, System.IEquatable<DepthWritingEnableP>, System.IComparable, System.IComparable<DepthWritingEnableP> {
        public bool Value { get; private set; }

        public DepthWritingEnableP(bool value) {
            Value = value;
        }

        public override bool Equals(object obj) {
            return obj is DepthWritingEnableP && Equals((DepthWritingEnableP)obj);
        }

        public bool Equals(DepthWritingEnableP depthWritingEnableP) {
            // The object cast keeps this a reference check rather than a call to the overloaded
            // ==, which would call back into Equals.
            if ((object)depthWritingEnableP == null) {
                return false;
            }
            return Value == depthWritingEnableP.Value;
        }

        int System.IComparable.CompareTo(object obj) {
            return CompareTo((DepthWritingEnableP)obj);
        }

        public int CompareTo(DepthWritingEnableP depthWritingEnableP) {
            // This goes through the overloaded ==, which for a non-null argument calls
            // Equals(null) and gets false.
            if (depthWritingEnableP == (DepthWritingEnableP)null) {
                throw new System.ArgumentNullException("depthWritingEnableP");
            }
            return Value.CompareTo(depthWritingEnableP.Value);
        }

        public override int GetHashCode() {
            // Hashing only Value keeps hash codes consistent with Equals.
            return Value.GetHashCode();
        }

        public override string ToString() {
            return Value.ToString();
        }

        public static bool operator ==(DepthWritingEnableP depthWritingEnableP1, DepthWritingEnableP depthWritingEnableP2) {
            // Two nulls compare equal, and null never equals a non-null instance.
            if ((object)depthWritingEnableP1 != null) {
                return depthWritingEnableP1.Equals(depthWritingEnableP2);
            }
            return (object)depthWritingEnableP2 == null;
        }

        public static bool operator !=(DepthWritingEnableP depthWritingEnableP1, DepthWritingEnableP depthWritingEnableP2) {
            return !(depthWritingEnableP1 == depthWritingEnableP2);
        }

        public static implicit operator DepthWritingEnableP(bool value) {
            return new DepthWritingEnableP(value);
        }

        public static implicit operator bool(DepthWritingEnableP depthWritingEnableP) {
            // Converting a null reference throws NullReferenceException.
            return depthWritingEnableP.Value;
        }

        /// <summary>
        /// The shared default enables depth writing.
        /// </summary>
        public static readonly DepthWritingEnableP Default = new DepthWritingEnableP(true);
    }
}
