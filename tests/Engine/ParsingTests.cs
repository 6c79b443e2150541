/*
 * Checks how a command-line argument list parses slash-prefixed strings: name lookup ignores case
 * and surrounding spaces, a flag alone has no value, and a bare word fails.
 */
using System.Collections.Generic;
using Halfling.Parsing;
using Xunit;

namespace Tests.Engine
{
    public class ParsingTests
    {
        [Fact]
        public void CommandLineReadsNamesAndValues()
        {
            var args = new CmdLineArgumentList(new[] { "/port:10001", " / Verbose ", "/out: a:b" });
            Assert.Equal("10001", args.GetValue("PORT"));
            Assert.False(args.GetArgument("verbose").HasValue);
            // Only the first colon splits name from value, and the space after it stays in the
            // value.
            Assert.Equal(" a:b", args.GetValue("out"));
            Assert.Throws<KeyNotFoundException>(() => args.GetValue("verbose"));
            Assert.Throws<CmdLineArgumentParseException>(() => new CmdLineArgumentList(new[] { "port" }));
        }
    }
}
