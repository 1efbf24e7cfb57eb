/*
 * Checks how command line arguments are wrapped in one pair of quotes, with inner quotes escaped
 * as backslash-quote.
 */
using Xunit;

namespace LorbeVan.CLProfiler.Tests
{
    public class UtilTests
    {
        [Fact]
        public void ProcessCmdLineArgsStrKeepsTextAfterLastQuote()
        {
            Assert.Equal("\"\\\"a b\\\" -v\"", Util.ProcessCmdLineArgsStr("\"a b\" -v"));
            Assert.Equal("\"-i \\\"x y\\\" -o \\\"z\\\" -n 3\"", Util.ProcessCmdLineArgsStr("-i \"x y\" -o \"z\" -n 3"));
            // With an unmatched quote nothing is escaped; the text after it is kept as is, and the
            // whole string is still wrapped.
            Assert.Equal("\"-a \"x y\"", Util.ProcessCmdLineArgsStr("-a \"x y"));
        }
    }
}
