/*
 * Checks RichTextBox output in-process, with no server. One test joins the control's script
 * generators into a Node program with stub browser objects and compares what it prints. The others
 * read the FontColors and HyperlinkList converters and the Text, TextPlain and TextXhtml
 * properties under different HtmlOutput settings. Editor clears HttpContext.Current, and the one
 * test that needs a request sets it and restores null in finally.
 */
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Web;
using RichTextBoxControl;
using RichTextBoxControl.Common;
using Xunit;

namespace MelteTro.Tests
{
    public class RichTextBoxOutputTests
    {
        static RichTextBox Editor(string html)
        {
            // Clears any context left behind, so output filtering runs without a current request
            // unless a test sets one.
            HttpContext.Current = null;
            return new RichTextBox { ID = "Editor1", Text = html };
        }

        static string Script(string method)
        {
            // The script getters are non-public, static and parameterless, so they are found by
            // reflection and invoked with a null target.
            return (string)typeof(RichTextBoxScript).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        [Fact]
        public void ScriptsRenameEveryHandlerStopOnlyOnSeparatorsKeepThePortAndEscapeTheErrorText()
        {
            // The stubs give an editor limited to 3 words that already holds three, a window on
            // port 8081, and alert routed to console.log so RTB_Format's message is printed.
            string output = Web.Node("var navigator = {appVersion: '5.0'}, counter = {innerHTML: '3'}, document = {getElementById: function () { return counter; }};\n" +
                Script("GetScriptStripping") + Script("GetScript_WordsSetting") + Script("GetScript_WordCounter") +
                RichTextBoxScript.ChangeUrl(false) + RichTextBoxScript.Format("Can't format in HTML view") + @"
                function RTB_HtmlMode_Editor1() { return false; }
                var editor = {name: 'Editor1_x5', getAttribute: function (a) { return a == 'WordsLimit' ? '3' : 'true'; },
                    contentWindow: {document: {body: {innerHTML: 'one two three'}}}};
                var window = {location: {port: '8081', host: 'intranet:8081', href: 'http://intranet:8081/a/b.aspx', protocol: 'http:'}};
                var alert = console.log;
                console.log(RTB_stripScript('<img src=""a.gif"" onclick=""f()"" onload=""g()"">'));
                [115, 32].forEach(function (key) { RTB_GetWordsCount(editor, {which: key, preventDefault: function () { console.log('blocked ' + key); }}); });
                console.log(RTB_ChangeUrl('/uploadimg/a.gif'));
                RTB_Format(null, true, 'bold');", out _);
            // Each on-handler gains an X suffix; key 115 passes while key 32, a space, is blocked
            // at the limit; the relative URL gains protocol, host and port; and the apostrophe
            // text prints intact.
            Assert.Equal("<img src=\"a.gif\" onclickX=\"f()\" onloadX=\"g()\">\nblocked 32\nhttp://intranet:8081/uploadimg/a.gif\nCan't format in HTML view\n", output);
        }

        [Fact]
        public void ListAndColourPropertiesWriteAndReadBackAsText()
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(RichTextBox));
            TypeConverter colours = properties["FontColors"].Converter, list = properties["HyperlinkList"].Converter;
            Assert.True(colours.CanConvertTo(typeof(string)) && list.CanConvertTo(typeof(string)));
            // A named colour is written by name and any other as #RRGGBB; reading the text back
            // restores the same ARGB value.
            string text = colours.ConvertToString(new[] { Color.Red, Color.FromArgb(0x12, 0x34, 0x56) });
            Assert.Equal("Red,#123456", text);
            Assert.Equal(Color.FromArgb(0x12, 0x34, 0x56).ToArgb(), ((Color[])colours.ConvertFromString(text))[1].ToArgb());
            Assert.Equal("", list.ConvertTo(null, typeof(string)));
        }

        [Fact]
        public void TextPlainDropsTagsAndDecodesEntities()
        {
            var box = Editor("<p>Hello <b>world</b> &amp; you</p><p>Second</p>");
            // Tags are dropped, &amp; is decoded, and each paragraph ends up on its own line
            // joined by \n.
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
            // Non-ASCII characters become decimal references by default: é is 233 and € is 8364.
            Assert.Equal("caf&#233; &#8364;", box.Text);
            box.HtmlOutputUseNumericCharacterReferences = false;
            Assert.Equal("café €", box.Text);
        }

        [Fact]
        public void ScriptIsStrippedOnlyWhileTheSettingIsOn()
        {
            var box = Editor("<p onclick=\"steal()\">Hi<script>alert(1)</script><a href=\"javascript:go()\">x</a></p>");
            // With stripping on, the onclick attribute and the script element go, and the
            // javascript: link becomes href="#".
            Assert.Equal("<p>Hi<a href=\"#\">x</a></p>", box.Text);
            box.HtmlOutputStripJavaScript = false;
            box.Text = "<p>Hi<script>alert(1)</script></p>";
            Assert.Contains("<script>alert(1)</script>", box.Text);
        }

        [Fact]
        public void AbsoluteUrlsOfThisSiteBecomeRelative()
        {
            var box = Editor("<img src=\"http://intranet.example:8080/x.png\"><a href=\"http://other.example/y\">y</a>");
            // The context is set after the text, so the conversion runs when Text is read and
            // matches the request's host and port; the other host's link stays absolute.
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
