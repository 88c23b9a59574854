using System.IO;
using System.Web;
using RichTextBoxControl;
using Xunit;

namespace MelteTro.Tests
{
    public class RichTextBoxOutputTests
    {
        static RichTextBox Editor(string html)
        {
            HttpContext.Current = null;
            return new RichTextBox { ID = "Editor1", Text = html };
        }

        [Fact]
        public void TextPlainDropsTagsAndDecodesEntities()
        {
            var box = Editor("<p>Hello <b>world</b> &amp; you</p><p>Second</p>");
            Assert.Equal("Hello world & you\nSecond", box.TextPlain);
        }

        [Fact]
        public void TextXhtmlLowersNamesQuotesValuesAndClosesEmptyElements()
        {
            var box = Editor("<P ALIGN=center>One<BR><IMG SRC='a.gif' Border=0></P>");
            Assert.Equal("<p align=\"center\">One<br /><img src=\"a.gif\" border=\"0\" /></p>", box.TextXhtml);
        }

        [Fact]
        public void SevenBitOutputUsesNumericReferences()
        {
            var box = Editor("café €");
            Assert.Equal("caf&#233; &#8364;", box.Text);
            box.HtmlOutputUseNumericCharacterReferences = false;
            Assert.Equal("café €", box.Text);
        }

        [Fact]
        public void ScriptIsStrippedOnlyWhileTheSettingIsOn()
        {
            var box = Editor("<p onclick=\"steal()\">Hi<script>alert(1)</script><a href=\"javascript:go()\">x</a></p>");
            Assert.Equal("<p>Hi<a href=\"#\">x</a></p>", box.Text);
            box.HtmlOutputStripJavaScript = false;
            box.Text = "<p>Hi<script>alert(1)</script></p>";
            Assert.Contains("<script>alert(1)</script>", box.Text);
        }

        [Fact]
        public void AbsoluteUrlsOfThisSiteBecomeRelative()
        {
            var box = Editor("<img src=\"http://intranet.example:8080/x.png\"><a href=\"http://other.example/y\">y</a>");
            HttpContext.Current = new HttpContext(new HttpRequest("Default.aspx", "http://intranet.example:8080/Default.aspx", ""), new HttpResponse(new StringWriter()));
            try
            {
                Assert.Equal("<img src=\"/x.png\" /><a href=\"http://other.example/y\">y</a>", box.Text);
                box.HtmlOutputChangeAbsoluteURLsToRelative = false;
                Assert.Contains("src=\"http://intranet.example:8080/x.png\"", box.Text);
            }
            finally { HttpContext.Current = null; }
        }
    }
}
