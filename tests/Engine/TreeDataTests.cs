/*
 * Checks the tree-data text format end to end: parsing, navigating by slash paths through
 * inheritance, placeholders and list indexes, reporting parse errors with a position, editing
 * nodes in place, formatting and detecting broken inheritance. Each test builds a tree either from
 * a temporary file made by Temp or by adding text to an empty TreeFile through LocalChildren.
 * Values are then read back through Value. The first test also needs GetDefiningText and Save to
 * reproduce the parsed text exactly.
 */
using System;
using System.IO;
using System.Text;
using Halfling.TreeData;
using Xunit;

namespace Tests.Engine
{
    public class TreeDataTests
    {
        /// <summary>
        /// Uses CRLF line ends, comments of both kinds, escaped, @- and bare strings, a list with a
        /// trailing comma, an inheriting list element, a "?" placeholder, a nested list, a bare
        /// member and an absolute base path, so that one parse and write-back covers them all.
        /// </summary>
        private const string Sample =
            "// settings\r\n" +
            "Window { Caption = \"The \\\"Game\\\"\\tx\"; }\r\n" +
            "Defaults\r\n{\r\n\tSpeed = 10;   /* block ** comment **/\r\n\tArmor = @\"a \"\"b\"\"\r\nc\";\r\n}\r\n" +
            "Tanks = [\r\n\t: Defaults { Name = \"Light\"; Speed = \"20\" },\r\n\t{ Name = Heavy },\r\n\t?,\r\n\t[ a, b ],\r\n];\r\n" +
            "Empty;\r\n" +
            "Nested { Inner : /Defaults { Speed; } }\r\n";

        /// <summary>
        /// The UTF-8 encoding without a byte-order mark keeps the file's content equal to Sample
        /// when it is read back. The caller deletes the file.
        /// </summary>
        private static string Temp(string text)
        {
            string path = Path.Combine(Path.GetTempPath(), "treedata-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, text, new UTF8Encoding(false));
            return path;
        }

        /// <summary>
        /// The cast throws if the path finds a group, list or placeholder rather than a field.
        /// </summary>
        private static string Value(INode node, string path)
        {
            return ((Field)node.FindAtPath(path)).Value;
        }

        [Fact]
        public void FileParsesNavigatesAndWritesBackUnchanged()
        {
            string path = Temp(Sample);
            var file = new TreeFile(path);

            // Strings, escapes, @-strings (multi-line, "" quotes) and bare words.
            Assert.Equal("The \"Game\"\tx", Value(file, "Window/Caption"));
            // The @-string keeps its raw CRLF, and each doubled quote reads as one quote.
            Assert.Equal("a \"b\"\r\nc", Value(file, "Defaults/Armor"));
            Assert.Equal("10", Value(file, "Defaults/Speed"));
            Assert.Equal("Heavy", Value(file, "Tanks/1/Name"));
            // List indexes start at 0, so Tanks/3 is [ a, b ] and its index 1 is b.
            Assert.Equal("b", Value(file, "Tanks/3/1"));

            // Inheritance: own members hide inherited ones, inherited ones are counted and found.
            var light = (Group)file.FindAtPath("Tanks/0");
            // The count is 3: own Name and Speed plus the inherited Armor. The own Speed hides the
            // inherited one, so Speed is counted once.
            Assert.Equal(3, light.Count);
            Assert.Equal("20", Value(light, "Speed"));
            // An inherited member reports the path where it is defined, not a path under Tanks/0.
            Assert.Equal("Defaults/Armor", light["Armor"].FullPath);
            Assert.IsType<GroupedDummy>(file.FindAtPath("Nested/Inner/Speed"));
            Assert.True(((Group)file.FindAtPath("Nested/Inner")).Contains("Armor"));

            // Placeholders and navigation.
            Assert.True(file["Empty"] is Dummy);
            // A "?" in a list is a Dummy that is also a listed node.
            Assert.True(file.FindAtPath("Tanks/2") is IListedNode && file.FindAtPath("Tanks/2") is Dummy);
            Assert.Equal("Tanks/3/1", file.FindAtPath("Tanks/3/1").FullPath);
            Assert.Same(file, file.FindAtPath("Tanks/0").FindAtPath("/"));
            INode missing;
            // Index 9 is past the four elements (0 to 3), and Caption is a field with no children.
            // Both give false here, while FindAtPath throws.
            Assert.False(file.TryFindAtPath("Tanks/9", out missing));
            Assert.False(file.TryFindAtPath("Window/Caption/X", out missing));
            Assert.Throws<TreeNavigateException>(() => file.FindAtPath("Nope"));

            // The text, spacing, comments and line ends come back exactly.
            Assert.Equal(Sample, file.GetDefiningText());
            file.Save();
            Assert.Equal(Sample, File.ReadAllText(path));
            File.Delete(path);
        }

        /// <summary>
        /// Positions are 1-based. For "A { B = 1;" the error is at char 11, one past the ten
        /// characters, where the missing '}' should be. For "L = [ a b ]" the error is at b, char
        /// 9. For "G : { }" it is at '{', char 5, where a base name is expected.
        /// </summary>
        [Fact]
        public void MalformedTextThrowsWithPosition()
        {
            // Unexpected token, newline inside a string, missing '}', duplicate name, missing comma.
            var cases = new[]
            {
                Tuple.Create("A {\n  B = x y\n}", 3, 1),
                Tuple.Create("A {\n  B = \"x\n\"}", 2, 9),
                Tuple.Create("A { B = 1;", 1, 11),
                Tuple.Create("A = 1;\nA = 2;", 2, 1),
                Tuple.Create("L = [ a b ]", 1, 9),
                Tuple.Create("G : { }", 1, 5),
            };
            foreach (var c in cases)
            {
                string path = Temp(c.Item1);
                var e = Assert.Throws<TreeParseException>(() => new TreeFile(path));
                Assert.Equal(c.Item2, e.Token.Position.Line);
                Assert.Equal(c.Item3, e.Token.Position.Char);
                // The exception carries the file's full path.
                Assert.Equal(Path.GetFullPath(path), (string)e.FilePath);
                File.Delete(path);
            }
            // Text added through LocalChildren is parsed in the same way and fails with the same
            // exception.
            Assert.Throws<TreeParseException>(() => new TreeFile().LocalChildren.Add("A = -1"));
        }

        [Fact]
        public void CommentsClosingWithSeveralStarsEndTheComment()
        {
            var file = new TreeFile();
            file.LocalChildren.Add("/* a ** b **/ A = 1 /***/ B = 2 // c\nC = 3 /**/");
            Assert.Equal("1", Value(file, "A"));
            Assert.Equal("2", Value(file, "B"));
            Assert.Equal("3", Value(file, "C"));
        }

        [Fact]
        public void EditsKeepTheOtherTextAndReadBack()
        {
            var file = new TreeFile();
            file.LocalChildren.Add("// top\nA { X = 1; /* keep */ Y = 2; }\nL = [ 1, 2 ];");
            Field.Replace(file.FindAtPath("A/X"), "new \"v\"");
            List.Replace(file.FindAtPath("A/Y"), 2);
            Group.Replace(file.FindAtPath("L/1"), new[] { "P", "Q" });
            Dummy.Replace(file.FindAtPath("L/0"));
            // MakeAtPath appends the missing groups as "M {N {}}" on a new line. A second call
            // returns the node it already made.
            var made = file.MakeAtPath("M/N");
            Assert.Equal("M/N", made.FullPath);
            Assert.Same(made, file.MakeAtPath("M/N"));
            Assert.Equal("// top\nA { X = \"new \\\"v\\\"\"; /* keep */ Y = [ ?, ? ]; }\nL = [ ?, { P; Q; } ];\nM {N {}}",
                file.GetDefiningText());

            var reread = new TreeFile();
            reread.LocalChildren.Add(file.GetDefiningText());
            Assert.Equal("new \"v\"", Value(reread, "A/X"));
            Assert.Equal(2, ((List)reread.FindAtPath("A/Y")).Count);

            // A parentless group is refilled in place.
            Assert.Same(file, Group.Replace(file, new[] { "Only" }));
            Assert.Equal("// top\nOnly;", file.GetDefiningText());
        }

        [Fact]
        public void NormalFormatterLaysOutMembersAndKeepsComments()
        {
            var file = new TreeFile();
            file.LocalChildren.Add("A={X=1 // note\n Y;}L[a,b]G=[{Z=\"z\"},?]B : A , /A{}");
            // The expected text shows the layout: tab indents, " = " and ";" added, lists of plain
            // values on one line, lists holding groups spread over lines, ", " between bases, the
            // comment kept after its member, and a final newline.
            file.Format(Formatters.Normal);
            Assert.Equal(
                "A {\n\tX = 1; // note\n\tY;\n}\nL = [ a, b ];\nG = [\n\t{\n\t\tZ = \"z\";\n\t},\n\t?\n];\nB : A, /A {}\n",
                file.GetDefiningText());
        }

        [Fact]
        public void InheritanceCyclesAndMissingBasesThrow()
        {
            var file = new TreeFile();
            // Parsing accepts the cycle and the missing base. The error comes only when members
            // are looked up, through Contains or Count.
            file.LocalChildren.Add("A : B { } B : A { } C : Nowhere { }");
            Assert.Throws<TreeNavigateException>(() => ((Group)file["A"]).Contains("X"));
            Assert.Throws<TreeNavigateException>(() => ((Group)file["C"]).Count);
        }
    }
}
