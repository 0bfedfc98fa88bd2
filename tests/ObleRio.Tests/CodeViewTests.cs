/*
 * Checks the RTF that KyCodeView produces for 1C and XML text, token by token, against exact
 * control-word sequences. Also checks ShowCode and FindNext on a control that has been placed in a
 * shown form.
 */
using System.Windows.Forms;
using Xunit;

namespace ObleRio.Tests
{
    public class CodeViewTests
    {
        /// <summary>
        /// A line break in the expected RTF: a \par control word followed by CRLF.
        /// </summary>
        const string Par = "\\par\r\n";

        [Fact]
        public void BslRtfColoursEachKindOfToken()
        {
            // The input mixes a directive, an & operator, a comment with braces, a backslash and a
            // Cyrillic letter, a tab, a string continued with "|", a number, a region and an
            // unterminated string.
            string r = KyCodeView.BslRtf("&AtServer\r\nIf a&b Then // {c}\\Я\r\n\tx = \"s\n |t\" + 1.5;\n#Region\n\"open");
            Assert.Contains("\\red" + Ky.Dark.R + "\\green" + Ky.Dark.G + "\\blue" + Ky.Dark.B + ";", r);
            // Skips past "\fs20 " (six characters) so that the match starts at the first token of
            // the body.
            Assert.StartsWith("\\cf5\\b &AtServer\\b0 \\cf1 " + Par + "\\cf2\\b If\\b0 ", r.Substring(r.IndexOf("\\fs20 ") + 6));
            Assert.Contains("\\cf1 a\\cf1 &\\cf1 b", r);
            Assert.Contains("\\cf3 // \\{c\\}\\\\\\u1071?\\cf1 " + Par + "\\tab ", r);
            Assert.Contains("\\cf4 \"s" + Par + " |t\"", r);
            Assert.Contains("\\cf6 1.5", r);
            Assert.Contains("\\cf5\\b #Region\\b0 ", r);
            // An unclosed string keeps its string colour up to the closing brace of the document.
            Assert.EndsWith("\\cf4 \"open}", r);
        }

        [Fact]
        public void BslRtfEndsAStringAtALineWithoutContinuation()
        {
            string r = KyCodeView.BslRtf("x = \"a\ny");
            // A newline whose next line does not start with "|" ends the string, so y goes back to
            // cf1.
            Assert.Contains("\\cf4 \"a" + Par + "\\cf1 y}", r);
        }

        [Fact]
        public void XmlRtfColoursTagsAttributesValuesAndComments()
        {
            string r = KyCodeView.XmlRtf("<a b=\"1\"><!-- x --></a>t<!-- c");
            Assert.Contains("\\cf2\\b <a\\b0 \\cf5  b=\\cf4 \"1\"\\cf5 >", r);
            Assert.Contains("\\cf3 <!-- x -->\\cf2\\b </a\\b0 \\cf5 >\\cf1 t", r);
            Assert.EndsWith("\\cf3 <!-- c}", r);
        }

        [Fact]
        public void ShowCodeFillsTheViewAndFindNextAnswers()
        {
            using (Form f = new Form())
            {
                KyCodeView v = new KyCodeView { Dock = DockStyle.Fill };
                f.Controls.Add(v);
                f.Show();
                v.ShowCode("Procedure Test()\nEndProcedure");
                Assert.Equal("Procedure Test()\nEndProcedure", v.Text);
                Assert.True(v.FindNext("test"));
                Assert.False(v.FindNext("Function"));
                // An empty search string is expected to report no match.
                Assert.False(v.FindNext(""));
                v.ShowCode("<a b=\"1\"/>", true);
                Assert.Equal("<a b=\"1\"/>", v.Text);
            }
        }
    }
}
