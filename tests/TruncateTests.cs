/*
 * Tests ExportHelper.TruncateWithBreaks: text within the limit returns unchanged, null becomes
 * empty, and longer text is split onto new lines, each continuation line indented by two spaces.
 */
using Brimerel.MIP.Reader.Reporting;
using Xunit;

namespace ReportingTests
{
    public class TruncateTests
    {
        [Fact]
        public void TextUpToTheLimitStaysAsItIs()
        {
            Assert.Equal("short name", ExportHelper.TruncateWithBreaks("short name", 10));
            Assert.Equal(string.Empty, ExportHelper.TruncateWithBreaks(null, 10));
        }

        [Fact]
        public void LongTextIsWrappedBetweenWordsWithAnIndent()
        {
            // Adding " gamma" to "alpha beta" would make 16 characters, over 12; the indent is not
            // counted, so "  gamma delta" is 13.
            string wrapped = ExportHelper.TruncateWithBreaks("alpha beta gamma delta", 12, false, false);

            Assert.Equal(new[] { "alpha beta", "  gamma delta" }, wrapped.Split(new[] { System.Environment.NewLine }, System.StringSplitOptions.None));
        }

        [Fact]
        public void WordsLongerThanTheLimitAreCut()
        {
            // A ten-letter word with no spaces is cut every four characters, giving abcd, efgh and
            // ij.
            string wrapped = ExportHelper.TruncateWithBreaks("abcdefghij", 4, false, false);

            Assert.Equal(string.Join(System.Environment.NewLine, "abcd", "  efgh", "  ij"), wrapped);
        }
    }
}
