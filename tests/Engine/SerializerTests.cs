/*
 * Checks the Serializer's tree and binary forms against attribute-marked classes: Inner nests
 * inside Outer, Message has only readonly fields and a constructor with arguments, and
 * DerivedSettings hides a base member. Round-trip tests write with one call and read back with
 * another, comparing members through AssertSame, which also requires the after-deserialize hook to
 * have run. Other tests cover optional defaults, missing-member errors, culture-independent
 * numbers, byte compatibility with BinaryWriter, AbsolutePath stored as its string, filling an
 * existing object, and one instance per node.
 */
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using Halfling;
using Halfling.Serialization;
using Halfling.TreeData;
using Xunit;

namespace Tests.Engine
{
    public class SerializerTests
    {
        [AutoSerializable]
        public class Inner
        {
            [Serial]
            public int Count;
            [Serial, Optional("none")]
            public string Label;
        }

        [AutoSerializable]
        public class Outer : IAutoDeserializable
        {
            [Serial]
            public string Name;
            [Serial]
            public Inner Nested;
            [Serial, Optional(7)]
            public double Rate;
            [Serial, Optional]
            public int Kept = 42;
            [Serial, Optional, ProgressWeight(5)]
            public int[] Values;
            [Serial, Optional]
            public Point Spot;
            /// <summary>
            /// The setter is private, yet the value must come back after a round trip, as
            /// AssertSame checks.
            /// </summary>
            [Serial, Alias("Title"), Optional]
            public string Caption { get; private set; }

            /// <summary>
            /// Only the hook below sets this, so true after a read proves the serializer called it.
            /// </summary>
            public bool AfterCalled;

            void IAutoDeserializable.AfterAutoDeserialize(Serializer s)
            {
                AfterCalled = true;
            }

            public void SetCaption(string caption)
            {
                Caption = caption;
            }
        }

        /// <summary>
        /// Like a network message: readonly fields and no parameterless constructor.
        /// </summary>
        [AutoSerializable]
        public class Message
        {
            [Serial]
            public readonly int Id;
            [Serial]
            public readonly string Text;

            /// <summary>
            /// The only constructor takes arguments, so binary reading must build the object
            /// without a parameterless constructor.
            /// </summary>
            public Message(int id, string text)
            {
                Id = id;
                Text = text;
            }
        }

        /// <summary>
        /// Not marked AutoSerializable itself; DerivedSettings.Mode hides its Mode, and the fill
        /// test expects this one to keep "base".
        /// </summary>
        public class BaseSettings
        {
            [Serial, Optional]
            public string Mode = "base";
        }

        [AutoSerializable, DeserializeOnce]
        public class DerivedSettings : BaseSettings
        {
            /// <summary>
            /// Private and lowercase, and the fill test's tree text names it as level.
            /// </summary>
            [Serial]
            private int level;
            [Serial, Optional]
            public new int Mode = -1;

            public int Level { get { return level; } }
        }

        private static Outer MakeOuter()
        {
            // The name holds quotes that tree writing must escape, and every member gets a
            // non-default value, so a silent default on read would fail AssertSame.
            var outer = new Outer { Name = "tank \"one\"", Nested = new Inner { Count = 3, Label = "x" }, Rate = 1.5, Kept = 9, Values = new[] { 4, 5, 6 }, Spot = new Point(2, -3) };
            outer.SetCaption("cap");
            return outer;
        }

        private static void AssertSame(Outer expected, Outer actual)
        {
            Assert.Equal(expected.Name, actual.Name);
            Assert.Equal(expected.Nested.Count, actual.Nested.Count);
            Assert.Equal(expected.Nested.Label, actual.Nested.Label);
            Assert.Equal(expected.Rate, actual.Rate);
            Assert.Equal(expected.Kept, actual.Kept);
            Assert.Equal(expected.Values, actual.Values);
            Assert.Equal(expected.Spot, actual.Spot);
            Assert.Equal(expected.Caption, actual.Caption);
            Assert.True(actual.AfterCalled);
        }

        [Fact]
        public void AutoSerializableRoundTripsThroughTree()
        {
            var s = new Serializer();
            var tree = new TreeFile();
            var outer = MakeOuter();
            s.TreeSerialize(tree, "Data/Outer", outer);

            var tracker = new ProgressTracker();
            // The third false is forceNoOption, as a later test shows; the tracker must report
            // full progress once reading ends.
            var back = s.TreeDeserialize<Outer>(tree.FindAtPath("Data/Outer"), false, false, false, tracker);
            AssertSame(outer, back);
            Assert.Equal(1.0, tracker.GetProgress());

            // A null member is written as a placeholder and read back as null.
            outer.Nested.Label = null;
            s.TreeSerialize(tree, "Data/Outer", outer);
            Assert.Null(s.TreeDeserialize<Outer>(tree, "Data/Outer").Nested.Label);

            // A negative number reads back whatever minus sign the user's culture has.
            var culture = Thread.CurrentThread.CurrentCulture;
            // A clone of the invariant culture with "~" as the minus sign, set on the current
            // thread and restored in finally so that later tests keep their culture.
            var custom = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            custom.NumberFormat.NegativeSign = "~";
            Thread.CurrentThread.CurrentCulture = custom;
            try
            {
                outer.Nested.Count = -12;
                s.TreeSerialize(tree, "Data/Outer", outer);
                Assert.Equal(-12, s.TreeDeserialize<Outer>(tree, "Data/Outer").Nested.Count);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TreeReadAppliesOptionalRulesAndIgnoresUnknownChildren()
        {
            var s = new Serializer();
            var tree = new TreeFile();
            // Count is given as quoted text and must still parse to 12; Unknown matches no member
            // and must be skipped without error.
            tree.LocalChildren.Add("Outer { Name = \"a\"; Unknown = \"zzz\"; Nested { Count = \"12\"; } }");

            var outer = s.TreeDeserialize<Outer>(tree, "Outer");
            Assert.Equal("a", outer.Name);
            Assert.Equal(12, outer.Nested.Count);
            Assert.Equal("none", outer.Nested.Label);   // [Optional("none")]
            Assert.Equal(7.0, outer.Rate);              // [Optional(7)] converted to double
            Assert.Equal(42, outer.Kept);               // plain [Optional]: initializer kept
            Assert.Null(outer.Values);

            // forceNoOption makes the optional members required.
            Assert.Throws<DeserializeException>(() => s.TreeDeserialize<Outer>(tree.FindAtPath("Outer"), false, false, true, null));
        }

        [Fact]
        public void MissingRequiredMemberThrows()
        {
            var s = new Serializer();
            var tree = new TreeFile();
            tree.LocalChildren.Add("Outer { Name = \"a\"; Nested { Label = \"b\"; } }");

            // Nested lacks the required Count, and the message must name both the member and the
            // node path Outer/Nested.
            var e = Assert.Throws<DeserializeException>(() => s.TreeDeserialize<Outer>(tree, "Outer"));
            Assert.Contains("Count", e.Message);
            Assert.Contains("Outer/Nested", e.Message);
            // A path that finds no node throws rather than returning null.
            Assert.Throws<DeserializeException>(() => s.TreeDeserialize<string>(tree, "Outer/Missing"));
        }

        [Fact]
        public void AutoSerializableRoundTripsThroughBinary()
        {
            var s = new Serializer();
            var outer = MakeOuter();
            AssertSame(outer, s.BinaryDeserialize<Outer>(s.BinarySerialize(outer)));

            // Members go out in a fixed order with no names, and the class needs no
            // parameterless constructor.
            var message = s.BinaryDeserialize<Message>(s.BinarySerialize(new Message(5, "hi")));
            Assert.Equal(5, message.Id);
            Assert.Equal("hi", message.Text);

            // Text has no Optional, so a null value cannot be written and serializing throws.
            Assert.Throws<SerializeException>(() => s.BinarySerialize(new Message(1, null)));
        }

        [Fact]
        public void BinaryStringAndIntAreBinaryWriterBytes()
        {
            var s = new Serializer();
            var ms = new MemoryStream();
            var writer = new BinaryWriter(ms);
            // Reference bytes from BinaryWriter: a length-prefixed UTF-8 string, then a four-byte
            // little-endian int; the serializer must produce the same bytes.
            writer.Write("lobby é");
            writer.Write(-123456);
            writer.Flush();
            byte[] expected = ms.ToArray();

            var ms2 = new MemoryStream();
            var writer2 = new BinaryWriter(ms2);
            s.BinarySerialize(writer2, "lobby é");
            s.BinarySerialize(writer2, -123456);
            writer2.Flush();
            Assert.Equal(expected, ms2.ToArray());

            // Reading the reference bytes in the same order gives both values back.
            var reader = new BinaryReader(new MemoryStream(expected));
            Assert.Equal("lobby é", s.BinaryDeserialize<string>(reader));
            Assert.Equal(-123456, s.BinaryDeserialize<int>(reader));
        }

        [Fact]
        public void AbsolutePathIsStoredAsItsString()
        {
            var s = new Serializer();
            var path = new AbsolutePath("maps/desert.map");
            // The path writes exactly the bytes of its string cast, and those bytes read back as
            // an equal path.
            Assert.Equal(s.BinarySerialize((string)path), s.BinarySerialize(path));
            Assert.Equal(path, s.BinaryDeserialize<AbsolutePath>(s.BinarySerialize((string)path)));

            var tree = new TreeFile();
            tree.LocalChildren.Add("MapPath = \"maps/desert.map\";");
            // Tree text written as a plain string reads as a path, and a written path reads back
            // as that string.
            Assert.Equal(path, s.TreeDeserialize<AbsolutePath>(tree, "MapPath"));
            s.TreeSerialize(tree, "Copy", path);
            Assert.Equal((string)path, s.TreeDeserialize<string>(tree, "Copy"));
        }

        [Fact]
        public void FillUsesRuntimeTypeAndMostDerivedMemberWins()
        {
            var s = new Serializer();
            var tree = new TreeFile();
            tree.LocalChildren.Add("D { level = \"3\"; Mode = \"8\"; }");

            BaseSettings target = new DerivedSettings();
            // Fill is called through a BaseSettings reference, yet level and the derived Mode are
            // set, so members come from the runtime type; "8" goes to the derived int Mode while
            // the hidden string Mode keeps "base".
            s.TreeFill(target, tree, "D", false, null);
            Assert.Equal(3, ((DerivedSettings)target).Level);
            Assert.Equal(8, ((DerivedSettings)target).Mode);
            Assert.Equal("base", target.Mode);

            // [DeserializeOnce]: the same node gives the same instance.
            INode node = tree.FindAtPath("D");
            // Two reads of the same node must return the identical object, not merely an equal
            // copy.
            Assert.Same(s.TreeDeserialize<DerivedSettings>(node), s.TreeDeserialize<DerivedSettings>(node));
        }
    }
}
