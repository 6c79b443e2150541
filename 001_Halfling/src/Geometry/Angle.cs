using System;
using System.Xml;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.TreeData;

namespace Halfling.Geometry
{
	/// <summary>
    /// Represents an angle. (Corresponds to <see cref="Point"/>)
    /// </summary>
    [AutoPortableHashable]
    public struct Angle :
        IGenericSerializable,
        IEquatable<Angle>, IComparable, IComparable<Angle>
    {
        /// <summary>
        /// An <see cref="Angle"/> of zero with an uninitialized center.
        /// </summary>
        public static readonly Angle Zero;

        /// <summary>
        /// A quarter turn in radians.
        /// </summary>
        public static readonly double RightAngleRadians = System.Math.PI / 2;

        [PortableHash]
        private readonly double _radians;

        /// <summary>
        /// Returns true iff the <see cref="Angle"/> is zero.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Only an exact 0 radians counts as empty; -0.0 is also equal to 0 under double
                // ==.
                return this == Zero;
            }
        }

        /// <summary>
        /// Make a new <see cref="Angle"/>.
        /// </summary>
        /// <param name="radians">The angle measured in radians.</param>
        public Angle(double radians)
        {
            _radians = radians;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="s">The Serializer.</param>
        /// <param name="node">The node in the Xml file containing the object.</param>
        /// <param name="progressTracker">The progress tracker.</param>
        public Angle(Serializer s, XmlNode node, ProgressTracker progressTracker)
        {
            String text = node.InnerText;
            // A trailing "d" means degrees and a trailing "r" means radians; a bare number is read
            // as radians. double.Parse uses the current culture and throws on malformed text.
            if (text.EndsWith("d"))
                this = Angle.FromDegrees(double.Parse(text.Substring(0, text.Length - 1)));
            else if (text.EndsWith("r"))
                this = ((Angle)double.Parse(text.Substring(0, text.Length - 1)));
            else
                this = ((Angle)double.Parse(text));
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="s">The serializer.</param>
        /// <param name="node">The node containing the object.</param>
        /// <param name="progressTracker">The progress tracker.</param>
        public Angle(Serializer s, INode node, ProgressTracker progressTracker)
        {
            String input = (String)s.TreeDeserialize(node, typeof(string));
            if (input.EndsWith("d"))
                this = Angle.FromDegrees(double.Parse(input.Substring(0, input.Length - 1)));
            else if (input.EndsWith("r"))
                this = ((Angle)double.Parse(input.Substring(0, input.Length - 1)));
            else
                this = ((Angle)double.Parse(input));
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="stream">The stream containing the angle.</param>
        /// <param name="progressTracker">The progress bar.</param>
        public Angle(Serializer s, SerialReader stream, 
            ProgressTracker progressTracker)
        {
            _radians = s.GenericDeserialize<double>(stream, "");
        }

        /// <summary>
        /// Compares this object to another for equality.
        /// </summary>
        /// <param name="obj">The other object.</param>
        /// <returns>True iff was the same.</returns>
        public override bool Equals(object obj)
        {
            return obj is Angle && Equals((Angle)obj);
        }

        /// <summary>
        /// Compares this object to another <see cref="Angle"/> for equality.
        /// </summary>
        /// <param name="a">The other <see cref="Angle"/>.</param>
        /// <returns>True iff the two angles are the same.</returns>
        public bool Equals(Angle a)
        {
            // Exact double comparison, so 360 degrees and 0 are different angles, and NaN is never
            // equal to itself.
            return _radians == a._radians;
        }

        /// <summary>
        /// Compares the angle to another angle.
        /// </summary>
        /// <param name="obj">The comparison angle.</param>
        /// <returns>-1 if this object is less than the added
        /// object. 0 if they are equal. 1 if this object is greater.</returns>
        int IComparable.CompareTo(Object obj)
        {
            // Throws InvalidCastException when obj is not an Angle, including when it is null.
            return CompareTo((Angle)obj);
        }

        /// <summary>
        /// Compares the angle to another angle.
        /// </summary>
        /// <param name="a">The comparison angle.</param>
        /// <returns>-1 if this object is less than the added
        /// object. 0 if they are equal. 1 if this object is greater.</returns>
        public int CompareTo(Angle a)
        {
            // When either value is NaN, neither test is true, so 0 is returned.
            if(_radians > a._radians)
                return 1;
            if(_radians < a._radians)
                return -1;
            return 0;
        }

        /// <summary>
        /// Gets a hash value from this angle.
        /// </summary>
        /// <returns>A hash lookup value.</returns>
        public override int GetHashCode()
        {
            return _radians.GetHashCode();
        }

        /// <summary>
        /// Converts the <see cref="Angle"/> to degrees.
        /// </summary>
        /// <returns>The number of degrees.</returns>
        public double ToDegrees()
        {
            return (_radians * 360) / (2 * System.Math.PI);
        }

        /// <summary>
        /// Gets the smaller angle between the two, in radians within [0, π], whole turns ignored.
        /// </summary>
        /// <param name="a">The other angle.</param>
        /// <returns>The angular distance.</returns>
        public double AngularDistanceTo(Angle a)
        {
            double d = System.Math.Abs(a._radians - _radians) % (2 * System.Math.PI);
            return d > System.Math.PI ? 2 * System.Math.PI - d : d;
        }

        /// <summary>
        /// Converts the angle to a string.
        /// </summary>
        /// <returns>The string.</returns>
        public override String ToString()
        {
            // Writes the raw radians with no suffix; the parsers read a bare number as radians.
            return _radians.ToString();
        }

        /// <summary>
        /// Serialize the angle.
        /// </summary>
        /// <param name="stream">The output stream.</param>
        /// <param name="progressTracker">The progress tracker.</param>
        /// <param name="s">The serializer.</param>
        public void Serialize(Serializer s, SerialWriter stream, ProgressTracker progressTracker)
        {
            s.GenericSerialize(stream, _radians, false, false, progressTracker);
        }

        /// <summary>
        /// Gets an Angle from degrees.
        /// </summary>
        /// <param name="degrees">The number of degrees.</param>
        /// <returns>The angle.</returns>
        public static Angle FromDegrees(double degrees)
        {
            // 360 is mapped straight to 2π so that it gives exactly that value, not a product that
            // might differ by rounding.
            if (degrees == 360)
                return 2 * System.Math.PI;
            return degrees * (System.Math.PI / 180);
        }

        /// <summary>
        /// Convert from angle to double.
        /// </summary>
        /// <param name="a">The <see cref="Angle"/>.</param>
        public static implicit operator double(Angle a)
        {
            return a._radians;
        }
        /// <summary>
        /// Implicit conversion from double to <see cref="Angle"/>.
        /// </summary>
        /// <param name="radians">The number of radians.</param>
        public static implicit operator Angle(double radians)
        {
            return new Angle(radians);
        }
        /// <summary>
        /// Conversion from a <see cref="Dim2.Direction"/>, keeping its radians.
        /// </summary>
        /// <param name="d">The direction.</param>
        public static explicit operator Angle(Dim2.Direction d)
        {
            return new Angle(d.Radians);
        }
    }
}
