/*
 * Holds one immutable bool as a Property that turns depth testing on or off, with value equality,
 * ordering, hashing, text output and implicit conversions to and from bool. Two instances are
 * equal when their Value matches, so distinct objects built from the same bool compare equal.
 */
namespace Halfling.Scene.Dim2 {
    public class DepthTestingEnableP : Property, System.IEquatable<DepthTestingEnableP>, System.IComparable, System.IComparable<DepthTestingEnableP> {
        public bool Value { get; private set; }

        public DepthTestingEnableP(bool value) {
            Value = value;
        }

        public override bool Equals(object obj) {
            return obj is DepthTestingEnableP && Equals((DepthTestingEnableP)obj);
        }

        public bool Equals(DepthTestingEnableP depthTestingEnableP) {
            // Casting to object makes this a reference null check, which avoids recursing into the
            // overloaded == operator, since that operator calls Equals.
            if ((object)depthTestingEnableP == null) {
                return false;
            }
            return Value == depthTestingEnableP.Value;
        }

        int System.IComparable.CompareTo(object obj) {
            // An argument of another type makes the cast throw InvalidCastException, while null
            // passes through and raises ArgumentNullException below.
            return CompareTo((DepthTestingEnableP)obj);
        }

        public int CompareTo(DepthTestingEnableP depthTestingEnableP) {
            if (depthTestingEnableP == (DepthTestingEnableP)null) {
                throw new System.ArgumentNullException("depthTestingEnableP");
            }
            // bool.CompareTo puts false before true, so comparing false with true yields a
            // negative number.
            return Value.CompareTo(depthTestingEnableP.Value);
        }

        public override int GetHashCode() {
            return Value.GetHashCode();
        }

        public override string ToString() {
            return Value.ToString();
        }

        public static bool operator ==(DepthTestingEnableP depthTestingEnableP1, DepthTestingEnableP depthTestingEnableP2) {
            // A null left operand equals only a null right operand.
            if ((object)depthTestingEnableP1 != null) {
                return depthTestingEnableP1.Equals(depthTestingEnableP2);
            }
            return (object)depthTestingEnableP2 == null;
        }

        public static bool operator !=(DepthTestingEnableP depthTestingEnableP1, DepthTestingEnableP depthTestingEnableP2) {
            return !(depthTestingEnableP1 == depthTestingEnableP2);
        }

        public static implicit operator DepthTestingEnableP(bool value) {
            return new DepthTestingEnableP(value);
        }

        public static implicit operator bool(DepthTestingEnableP depthTestingEnableP) {
            // A null reference throws NullReferenceException here because Value is read without a
            // check.
            return depthTestingEnableP.Value;
        }

        /// <summary>
        /// The shared default enables depth testing.
        /// </summary>
        public static readonly DepthTestingEnableP Default = new DepthTestingEnableP(true);
    }
}
