/*
 * Reads one line of tree text into an attribute-marked class, checking that a member present in
 * the text is filled and an absent optional one takes its declared default.
 */
using Halfling.Serialization;
using Halfling.TreeData;
using Xunit;

namespace Tests.Engine
{
    /// <summary>
    /// The engine example of the README, kept compiling and true.
    /// </summary>
    public class ReadmeExampleTests
    {
        [AutoSerializable]
        public class Spec
        {
            [Serial] public string Name;
            [Serial, Optional(100)] public int Health;
        }

        [Fact]
        public void TreeTextReadsIntoAnAutoSerializableClass()
        {
            TreeFile file = new TreeFile();
            file.LocalChildren.Add("Name = \"Scout\";");
            // Health never appears in the text, so Optional(100) must supply 100.
            Spec spec = new Serializer().TreeDeserialize<Spec>(file);

            Assert.Equal("Scout", spec.Name);
            Assert.Equal(100, spec.Health);
        }
    }
}
