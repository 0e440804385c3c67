/*
 * Tests that StringUtil.GetCommonPrefix returns the longest run of whole separator-terminated
 * segments shared by every input string, or the empty string when there is no such run.
 */
using NUnit.Framework;

namespace RENNOTIX.Tools.G2Utility
{
    [TestFixture]
    public static class StringUtilTests
    {
        [Test]
        public static void CommonPrefix()
        {
            Assert.AreEqual(StringUtil.GetCommonPrefix(new[] { "ABC", "DEF" }, '_'), "");
            Assert.AreEqual(StringUtil.GetCommonPrefix(new[] { "A_BC", "DE_F" }, '_'), "");
            Assert.AreEqual(StringUtil.GetCommonPrefix(new[] { "A_BC", "D_EF" }, '_'), "");
            Assert.AreEqual(StringUtil.GetCommonPrefix(new[] { "A_BC", "A_EF" }, '_'), "A_");
            Assert.AreEqual(StringUtil.GetCommonPrefix(new[] { "A_B_C", "A_B_D" }, '_'), "A_B_");
            Assert.AreEqual(StringUtil.GetCommonPrefix(new[] { "A_B_C", "A_C_D" }, '_'), "A_");
            Assert.AreEqual(StringUtil.GetCommonPrefix(new[] { "B_B_C", "A_B_D" }, '_'), "");
            // Identical strings still lose their last segment unless it ends with the separator,
            // as the next case shows with "A_B_C_".
            Assert.AreEqual(StringUtil.GetCommonPrefix(new[] { "A_B_C", "A_B_C" }, '_'), "A_B_");
            // A segment counts only if it and its following separator match in all strings.
            // "A_B_C" and "A_B_CD" share the text "A_B_C", but only "A_B_" ends at a separator.
            Assert.AreEqual(StringUtil.GetCommonPrefix(new[] { "A_B_C", "A_B_CD" }, '_'), "A_B_");
            Assert.AreEqual(StringUtil.GetCommonPrefix(new[] { "A_B_CD", "A_B_CE" }, '_'), "A_B_");
            Assert.AreEqual(StringUtil.GetCommonPrefix(new[] { "A_B_C_", "A_B_C_" }, '_'), "A_B_C_");
            Assert.AreEqual(StringUtil.GetCommonPrefix(new[] { "A_B_CDE", "A_B_CGF" }, '_'), "A_B_");
            Assert.AreEqual(StringUtil.GetCommonPrefix(new[] { "A_B_C_DE", "A_B_CGF" }, '_'), "A_B_");
            // Without any separator in the inputs, the result is empty even though "ABC" is
            // shared.
            Assert.AreEqual(StringUtil.GetCommonPrefix(new[] { "ABCDE", "ABCGF" }, '_'), "");
        }
    }
}
