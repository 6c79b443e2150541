/*
 * Wraps single values (a time interval, a playing flag, a sort key, a shape, texture source
 * rectangles, a normal and a size) in immutable Property subclasses, so each setting has its own
 * type. Every class follows one pattern: a static Default instance, a Value with a private setter
 * that only the constructor assigns, equality that routes Equals(object), Equals(T), == and !=
 * through the typed Equals, and a hash taken from Value. Most classes add ordering through
 * CompareTo and implicit conversions both ways, so a raw Time, bool, int, Rect, Vec3, Vector or
 * Rect[] can be passed where the property is expected. ShapeP and Sources2P compare by reference
 * rather than by content.
 */
using System;
using Halfling.Geometry.Dim2;
using Halfling.Timing;
using Halfling.Graphics;

namespace Halfling.Scene.Dim2
{
    public class IntervalP : Property, IEquatable<IntervalP>,
        IComparable, IComparable<IntervalP>
    {
        /// <summary>
        /// One instance is shared wherever no interval is given; because Value can only be set in
        /// the constructor, sharing it lets no user change what another sees.
        /// </summary>
        public static readonly IntervalP Default = new IntervalP(new Time(1));

        public Time Value { get; private set; }

        public IntervalP(Time value)
        {
            Value = value;
        }

        public override bool Equals(object obj)
        {
            // Anything that is not an IntervalP, null included, gives false, because the is test
            // fails on null before the cast is reached.
            return obj is IntervalP ? Equals((IntervalP)obj) : false;
        }

        public bool Equals(IntervalP intervalP)
        {
            // The cast makes this a plain reference test; writing intervalP == null here would
            // call the overloaded == below, which calls Equals on a non-null left operand and
            // would recurse without end.
            if ((object)intervalP == null)
                return false;
            return Value == intervalP.Value;
        }

        int IComparable.CompareTo(object obj)
        {
            // A null obj passes the cast and reaches CompareTo, which throws
            // ArgumentNullException; an object of any other type throws InvalidCastException at
            // the cast.
            return CompareTo((IntervalP)obj);
        }

        public int CompareTo(IntervalP intervalP)
        {
            // The overloaded == is safe here: with intervalP null its left operand is null, so it
            // returns the reference test on the right and never calls Equals.
            if (intervalP == null)
                throw new ArgumentNullException("intervalP");
            return Value.CompareTo(intervalP.Value);
        }

        public override int GetHashCode()
        {
            // Equal instances have equal Value, so hashing Value keeps dictionaries and hash sets
            // consistent with Equals.
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static bool operator ==(IntervalP intervalP1, IntervalP intervalP2)
        {
            // Example: null == null is true, null == x is false, and x == y defers to x.Equals(y);
            // the object casts keep these null tests from re-entering this operator.
            return (object)intervalP1 != null ? intervalP1.Equals(intervalP2) : (object)intervalP2 == null;
        }

        public static bool operator !=(IntervalP intervalP1, IntervalP intervalP2)
        {
            return !(intervalP1 == intervalP2);
        }

        /// <summary>
        /// Each conversion allocates a new wrapper, which still equals any other wrapper built from
        /// the same Time.
        /// </summary>
        public static implicit operator IntervalP(Time value)
        {
            return new IntervalP(value);
        }

        /// <summary>
        /// Value is read directly, so converting a null IntervalP throws NullReferenceException.
        /// </summary>
        public static implicit operator Time(IntervalP intervalP)
        {
            return intervalP.Value;
        }
    }

    /// <summary>
    /// Same pattern over a bool with a default of true; ordering follows bool.CompareTo, so false
    /// sorts before true.
    /// </summary>
    public class PlayingP : Property, IEquatable<PlayingP>,
        IComparable, IComparable<PlayingP>
    {
        public static readonly PlayingP Default = new PlayingP(true);

        public bool Value { get; private set; }

        public PlayingP(bool value)
        {
            Value = value;
        }

        public override bool Equals(object obj)
        {
            return obj is PlayingP ? Equals((PlayingP)obj) : false;
        }

        public bool Equals(PlayingP playingP)
        {
            if ((object)playingP == null)
                return false;
            return Value == playingP.Value;
        }

        int IComparable.CompareTo(object obj)
        {
            return CompareTo((PlayingP)obj);
        }

        public int CompareTo(PlayingP playingP)
        {
            if (playingP == null)
                throw new ArgumentNullException("playingP");
            return Value.CompareTo(playingP.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static bool operator ==(PlayingP playingP1, PlayingP playingP2)
        {
            return (object)playingP1 != null ? playingP1.Equals(playingP2) : (object)playingP2 == null;
        }

        public static bool operator !=(PlayingP playingP1, PlayingP playingP2)
        {
            return !(playingP1 == playingP2);
        }

        public static implicit operator PlayingP(bool value)
        {
            return new PlayingP(value);
        }

        public static implicit operator bool(PlayingP playingP)
        {
            return playingP.Value;
        }
    }

    /// <summary>
    /// Wraps an int sort key with a default of 0; CompareTo follows int ordering, so for example -1
    /// sorts before 0 and 0 before 5.
    /// </summary>
    public class RenderSortP : Property, IEquatable<RenderSortP>,
        IComparable, IComparable<RenderSortP>
    {
        public static readonly RenderSortP Default = new RenderSortP(0);

        public int Value { get; private set; }

        public RenderSortP(int value)
        {
            Value = value;
        }

        public override bool Equals(object obj)
        {
            return obj is RenderSortP ? Equals((RenderSortP)obj) : false;
        }

        public bool Equals(RenderSortP renderSortP)
        {
            if ((object)renderSortP == null)
                return false;
            return Value == renderSortP.Value;
        }

        int IComparable.CompareTo(object obj)
        {
            return CompareTo((RenderSortP)obj);
        }

        public int CompareTo(RenderSortP renderSortP)
        {
            if (renderSortP == null)
                throw new ArgumentNullException("renderSortP");
            return Value.CompareTo(renderSortP.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static bool operator ==(RenderSortP renderSortP1, RenderSortP renderSortP2)
        {
            return (object)renderSortP1 != null ? renderSortP1.Equals(renderSortP2) : (object)renderSortP2 == null;
        }

        public static bool operator !=(RenderSortP renderSortP1, RenderSortP renderSortP2)
        {
            return !(renderSortP1 == renderSortP2);
        }

        public static implicit operator RenderSortP(int value)
        {
            return new RenderSortP(value);
        }

        public static implicit operator int(RenderSortP renderSortP)
        {
            return renderSortP.Value;
        }
    }

    /// <summary>
    /// Has no ordering and no implicit conversions. Two ShapeP values are equal only when they wrap
    /// the very same IBounded2DShape object, whatever that shape's own Equals would say.
    /// </summary>
    public class ShapeP : Property, IEquatable<ShapeP>
    {
        /// <summary>
        /// Built once, so every use of Default shares one polygon object and, under the reference
        /// equality below, equals only ShapeP values wrapping that object.
        /// </summary>
        public static readonly ShapeP Default = new ShapeP(new Rect(-1, -1, 2, 2).ToPolygon());

        public IBounded2DShape Value { get; private set; }

        public ShapeP(IBounded2DShape value)
        {
            Value = value;
        }

        public override bool Equals(object obj)
        {
            return obj is ShapeP ? Equals((ShapeP)obj) : false;
        }

        public bool Equals(ShapeP shapeP)
        {
            if ((object)shapeP == null)
                return false;
            return (object)Value == (object)shapeP.Value;
        }

        public override int GetHashCode()
        {
            // Reference-equal shapes always give the same hash, so this agrees with the reference
            // equality whether or not the shape overrides GetHashCode.
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static bool operator ==(ShapeP shapeP1, ShapeP shapeP2)
        {
            return (object)shapeP1 != null ? shapeP1.Equals(shapeP2) : (object)shapeP2 == null;
        }

        public static bool operator !=(ShapeP shapeP1, ShapeP shapeP2)
        {
            return !(shapeP1 == shapeP2);
        }
    }

    /// <summary>
    /// Wraps a source rectangle plus a flag for the full-texture case; any Rect passed in, by
    /// constructor or by implicit conversion, clears the flag.
    /// </summary>
    public class Source2P : Property, IEquatable<Source2P>,
        IComparable, IComparable<Source2P>
    {
        public static readonly Source2P Default = new Source2P();
        /// <summary>
        /// An alias of the same object rather than a second instance, so FullTexture and Default
        /// are reference-equal.
        /// </summary>
        public static readonly Source2P FullTexture = Default;

        public Rect Value { get; private set; }

        public bool UseFullTexture { get; private set; }

        /// <summary>
        /// Private, so outside code cannot build another instance with UseFullTexture set; it
        /// reaches that case only through Default.
        /// </summary>
        private Source2P()
        {
            Value = Rect.Zero;
            UseFullTexture = true;
        }

        public Source2P(Rect value)
        {
            Value = value;
            UseFullTexture = false;
        }

        public override bool Equals(object obj)
        {
            return obj is Source2P ? Equals((Source2P)obj) : false;
        }

        public bool Equals(Source2P source2P)
        {
            if ((object)source2P == null)
                return false;
            return Value == source2P.Value;
        }

        int IComparable.CompareTo(object obj)
        {
            return CompareTo((Source2P)obj);
        }

        public int CompareTo(Source2P source2P)
        {
            if (source2P == null)
                throw new ArgumentNullException("source2P");
            return Value.CompareTo(source2P.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static bool operator ==(Source2P source2P1, Source2P source2P2)
        {
            return (object)source2P1 != null ? source2P1.Equals(source2P2) : (object)source2P2 == null;
        }

        public static bool operator !=(Source2P source2P1, Source2P source2P2)
        {
            return !(source2P1 == source2P2);
        }

        public static implicit operator Source2P(Rect value)
        {
            return new Source2P(value);
        }

        public static implicit operator Rect(Source2P source2P)
        {
            return source2P.Value;
        }
    }

    /// <summary>
    /// Same layout as Source2P with its own marker default; the two classes are unrelated, so a
    /// SourceP never equals a Source2P, even over the same Rect, because the is test in
    /// Equals(object) fails.
    /// </summary>
    public class SourceP : Property, IEquatable<SourceP>,
        IComparable, IComparable<SourceP>
    {
        public static readonly SourceP Default = new SourceP();
        public static readonly SourceP FullTexture = Default;

        public Rect Value { get; private set; }

        public bool UseFullTexture { get; private set; }

        private SourceP()
        {
            Value = Rect.Zero;
            UseFullTexture = true;
        }

        public SourceP(Rect value)
        {
            Value = value;
            UseFullTexture = false;
        }

        public override bool Equals(object obj)
        {
            return obj is SourceP ? Equals((SourceP)obj) : false;
        }

        public bool Equals(SourceP sourceP)
        {
            if ((object)sourceP == null)
                return false;
            return Value == sourceP.Value;
        }

        int IComparable.CompareTo(object obj)
        {
            return CompareTo((SourceP)obj);
        }

        public int CompareTo(SourceP sourceP)
        {
            if (sourceP == null)
                throw new ArgumentNullException("sourceP");
            return Value.CompareTo(sourceP.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static bool operator ==(SourceP sourceP1, SourceP sourceP2)
        {
            return (object)sourceP1 != null ? sourceP1.Equals(sourceP2) : (object)sourceP2 == null;
        }

        public static bool operator !=(SourceP sourceP1, SourceP sourceP2)
        {
            return !(sourceP1 == sourceP2);
        }

        public static implicit operator SourceP(Rect value)
        {
            return new SourceP(value);
        }

        public static implicit operator Rect(SourceP sourceP)
        {
            return sourceP.Value;
        }
    }

    /// <summary>
    /// Wraps a Vec3 normal, defaulting to Vert.FlatNormal; it has equality and conversions but no
    /// IComparable, so it cannot be sorted by the default comparer.
    /// </summary>
    public class NormalP : Property, IEquatable<NormalP>
    {
        public static readonly NormalP Default = new NormalP(Vert.FlatNormal);

        public Vec3 Value { get; private set; }

        public NormalP(Vec3 value)
        {
            Value = value;
        }

        public override bool Equals(object obj)
        {
            return obj is NormalP ? Equals((NormalP)obj) : false;
        }

        public bool Equals(NormalP normalP)
        {
            if ((object)normalP == null)
                return false;
            return Value == normalP.Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static bool operator ==(NormalP normalP1, NormalP normalP2)
        {
            return (object)normalP1 != null ? normalP1.Equals(normalP2) : (object)normalP2 == null;
        }

        public static bool operator !=(NormalP normalP1, NormalP normalP2)
        {
            return !(normalP1 == normalP2);
        }

        public static implicit operator NormalP(Vec3 value)
        {
            return new NormalP(value);
        }

        public static implicit operator Vec3(NormalP normalP)
        {
            return normalP.Value;
        }
    }

    /// <summary>
    /// Wraps a Vector size defaulting to new Vector(2, 2); ordering is delegated entirely to
    /// Vector.CompareTo.
    /// </summary>
    public class SizeP : Property, IEquatable<SizeP>,
        IComparable, IComparable<SizeP>
    {
        public static readonly SizeP Default = new SizeP(new Vector(2, 2));

        public Vector Value { get; private set; }

        public SizeP(Vector value)
        {
            Value = value;
        }

        public override bool Equals(object obj)
        {
            return obj is SizeP ? Equals((SizeP)obj) : false;
        }

        public bool Equals(SizeP sizeP)
        {
            if ((object)sizeP == null)
                return false;
            return Value == sizeP.Value;
        }

        int IComparable.CompareTo(object obj)
        {
            return CompareTo((SizeP)obj);
        }

        public int CompareTo(SizeP sizeP)
        {
            if (sizeP == null)
                throw new ArgumentNullException("sizeP");
            return Value.CompareTo(sizeP.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static bool operator ==(SizeP sizeP1, SizeP sizeP2)
        {
            return (object)sizeP1 != null ? sizeP1.Equals(sizeP2) : (object)sizeP2 == null;
        }

        public static bool operator !=(SizeP sizeP1, SizeP sizeP2)
        {
            return !(sizeP1 == sizeP2);
        }

        public static implicit operator SizeP(Vector value)
        {
            return new SizeP(value);
        }

        public static implicit operator Vector(SizeP sizeP)
        {
            return sizeP.Value;
        }
    }

    /// <summary>
    /// Wraps an array of source rectangles, where a null array marks the full-texture case held by
    /// Default and its alias FullTextures.
    /// </summary>
    public class Sources2P : Property, IEquatable<Sources2P>
    {
        /// <summary>
        /// Passing null to the public constructor, or converting a null Rect[], also gives a value
        /// equal to Default, because Equals then compares two null references.
        /// </summary>
        public static readonly Sources2P Default = new Sources2P(null);
        public static readonly Sources2P FullTextures = Default;

        public Rect[] Value { get; private set; }

        public Sources2P(Rect[] value)
        {
            Value = value;
        }

        public override bool Equals(object obj)
        {
            return obj is Sources2P ? Equals((Sources2P)obj) : false;
        }

        public bool Equals(Sources2P sources2P)
        {
            if ((object)sources2P == null)
                return false;
            // Compares array references, not contents: two Sources2P built from separate arrays
            // holding the same Rects are unequal, while wrapping one array twice gives equal
            // values.
            return Value == sources2P.Value;
        }

        public override int GetHashCode()
        {
            // Null maps to 0 so the full-texture value can be hashed; otherwise the array's
            // reference-based hash matches the reference equality above.
            return Value != null ? Value.GetHashCode() : 0;
        }

        public override string ToString()
        {
            // A non-null array prints its type name rather than its rectangles, since arrays do
            // not override ToString.
            return Value != null ? Value.ToString() : "FullTextures";
        }

        public static bool operator ==(Sources2P sources2P1, Sources2P sources2P2)
        {
            return (object)sources2P1 != null ? sources2P1.Equals(sources2P2) : (object)sources2P2 == null;
        }

        public static bool operator !=(Sources2P sources2P1, Sources2P sources2P2)
        {
            return !(sources2P1 == sources2P2);
        }

        public static implicit operator Sources2P(Rect[] value)
        {
            return new Sources2P(value);
        }

        /// <summary>
        /// Hands back the stored array itself, not a copy; for Default or FullTextures this yields
        /// null.
        /// </summary>
        public static implicit operator Rect[](Sources2P sources2P)
        {
            return sources2P.Value;
        }
    }
}
