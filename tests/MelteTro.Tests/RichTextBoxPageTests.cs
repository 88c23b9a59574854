/*
 * Drives the RichTextBox example web app over HTTP with three user agents and checks the markup,
 * scripts and files it produces. Send does a GET, or a POST when given a body, and returns the
 * status for the caller to check, while Get requires 200. PostBack and PostForm replay a page's
 * hidden fields with given pairs added or replaced, which is how postbacks are simulated, and
 * Upload builds a multipart image post on top of PostForm. Save and upload tests write into the
 * example folder that Example locates, and the upload tests delete their files again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace MelteTro.Tests
{
    /// <summary>
    /// RichTextBox and ImageUpload on the example web app (001_RichTextBoxControl/example) as
    /// scripts/web.sh serves it under Apache with mod_mono. Mono picks the rich editor by user agent.
    /// </summary>
    public class RichTextBoxPageTests
    {
        const string Site = "http://127.0.0.1:8081/";
        /// <summary>
        /// The IE and Gecko strings get the rich editor with their own toolbar script; the curl one
        /// gets a plain textarea.
        /// </summary>
        const string IE = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)";
        const string Gecko = "Mozilla/5.0 (Windows; U; Windows NT 5.1; en-US; rv:1.4) Gecko/20030624 Netscape/7.1";
        const string Plain = "curl/8.5";
        /// <summary>
        /// The folder the server serves from, so tests can read or delete files the server wrote.
        /// </summary>
        static readonly string Example = Web.RepositoryFile(Path.Combine("001_RichTextBoxControl", "example"));

        static string Send(string page, string agent, out int status, byte[] body = null, string contentType = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(Site + page);
            request.UserAgent = agent;
            request.Timeout = 120000;
            if (body != null)
            {
                request.Method = "POST";
                // A body is sent form-encoded unless a content type, such as Upload's multipart
                // one, is given.
                request.ContentType = contentType ?? "application/x-www-form-urlencoded";
                using (Stream s = request.GetRequestStream()) s.Write(body, 0, body.Length);
            }
            using (HttpWebResponse response = Web.Response(request))
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                // Status is returned, not asserted, so the refusal test can inspect 500 pages.
                status = (int)response.StatusCode;
                return reader.ReadToEnd();
            }
        }

        static string Get(string page, string agent)
        {
            string html = Send(page, agent, out int status);
            Assert.True(status == 200, html);
            return html;
        }

        /// <summary>Posts the form's hidden fields plus the given ones, url-encoded.</summary>
        static string PostBack(string page, string agent, params string[] nameValues)
        {
            return PostForm(page, agent, Get(page, agent), nameValues);
        }

        static string PostForm(string page, string agent, string form, params string[] nameValues)
        {
            var fields = HiddenFields(form);
            // nameValues holds name/value pairs at even and odd positions, so its length must be
            // even; a given name replaces a hidden field of the same name, such as __EVENTTARGET.
            for (int i = 0; i < nameValues.Length; i += 2) fields[nameValues[i]] = nameValues[i + 1];
            // Keys and values are percent-encoded separately, so "Wrap1$Editor1" is sent as
            // Wrap1%24Editor1.
            string body = string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)));
            string html = Send(page, agent, out int status, Encoding.UTF8.GetBytes(body));
            Assert.True(status == 200, html);
            return html;
        }

        static Dictionary<string, string> HiddenFields(string html)
        {
            var fields = new Dictionary<string, string>();
            // Only inputs written with type="hidden" in double quotes are read; values are
            // HTML-decoded, and a later duplicate name overwrites an earlier one.
            foreach (Match input in Regex.Matches(html, "<input [^>]*type=\"hidden\"[^>]*>"))
                fields[Regex.Match(input.Value, "name=\"([^\"]+)\"").Groups[1].Value] =
                    WebUtility.HtmlDecode(Regex.Match(input.Value, "value=\"([^\"]*)\"").Groups[1].Value);
            return fields;
        }

        /// <summary>The upload popup: the toolbar's first post, then the file posted as multipart.</summary>
        static string Upload(string fileName, int size)
        {
            // With an empty form, this first post carries only the three popup settings; its
            // response supplies the hidden fields that the multipart post then echoes.
            string form = PostForm("imageUpload.aspx", IE, "",
                "UploadFunction", "parent.opener.RTB_upload", "CancelFunction", "parent.opener.RTB_closeWin", "ImagePath", "~/uploadimg/");
            string boundary = "----rtb" + DateTime.Now.Ticks;
            var body = new MemoryStream();
            Action<string> write = text => { byte[] b = Encoding.UTF8.GetBytes(text); body.Write(b, 0, b.Length); };
            var fields = HiddenFields(form);
            // Naming the upload button in the form data makes the post act as a click on it.
            fields["Upload1$UploadButton"] = "Upload";
            foreach (var field in fields)
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
            write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"Upload1$ImageSelector\"; filename=\"" + fileName + "\"\r\nContent-Type: image/gif\r\n\r\n");
            byte[] gif = File.ReadAllBytes(Path.Combine(Example, "richtextbox_ssl.gif"));
            // The sample GIF is cut or zero-padded to the exact size, such as 500 bytes, or 100001
            // for the too-big case.
            Array.Resize(ref gif, size);
            body.Write(gif, 0, gif.Length);
            write("\r\n--" + boundary + "--\r\n");
            string html = Send("imageUpload.aspx", IE, out int status, body.ToArray(), "multipart/form-data; boundary=" + boundary);
            Assert.True(status == 200, html);
            return html;
        }

        static string Shown(string html, string id)
        {
            // Singleline lets the lazy match span line breaks inside the pre element; a missing id
            // yields an empty string.
            return WebUtility.HtmlDecode(Regex.Match(html, "<pre id=\"" + id + "\">(.*?)</pre>", RegexOptions.Singleline).Groups[1].Value);
        }

        /// <summary>Every script block of the page must parse as JavaScript (node --check).</summary>
        static void AssertScriptsParse(string html)
        {
            var blocks = Regex.Matches(html, "<script[^>]*>(.*?)</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            // More than 50 blocks are required, so a page that lost its scripts can't pass with
            // nothing to check.
            Assert.True(blocks.Count > 50, "script blocks: " + blocks.Count);
            foreach (Match block in blocks)
            {
                // Each block is checked alone and must parse on its own; the error text and the
                // block together form the failure message.
                string error = Web.Node(block.Groups[1].Value, out int exitCode, "--check ");
                Assert.True(exitCode == 0, error + block.Groups[1].Value);
            }
        }

        static void AssertRichEditor(string html)
        {
            Assert.Contains("<iframe id=\"Editor1_x5\"", html);
            Assert.Contains("id=\"Editor1\" name=\"Editor1\" type=\"hidden\"", html);
            foreach (string dialog in new[] { "RTB_linkDialog", "RTB_colorDialog", "RTB_tableDialog", "RTB_imageDialog", "RTB_FlashDialog", "RTB_MediaDialog" })
                Assert.Contains("<div id=\"" + dialog + "\"", html);
            Assert.Contains("function RTB_showDialog(editor, dialog, callback)", html);
            Assert.DoesNotContain("{Dialog_", html);
            // The backreference \1 requires the same variable name in both halves of the
            // conditional that reads a cell's height.
            Assert.Matches("getElementById\\('RTB_Cell_Height'\\)\\.value=(\\w+)\\.style\\.height!=''\\?\\1\\.style\\.height:", html);
            Assert.DoesNotContain("RTB_cell_", html);
            AssertScriptsParse(html);
            // Every RTB_ function that the page's script calls (comments left out) is defined on it.
            string code = Regex.Replace(html, @"/\*.*?\*/", "", RegexOptions.Singleline);
            var defined = new HashSet<string>(Regex.Matches(code, @"(?:function\s+|var\s+)(RTB_\w+)").Cast<Match>().Select(m => m.Groups[1].Value));
            // The lookbehind skips calls preceded by a dot or a word character, so method calls
            // like x.RTB_f( and names inside longer identifiers aren't checked.
            foreach (Match call in Regex.Matches(code, @"(?<![\w.])(RTB_\w+)\s*\("))
                Assert.True(defined.Contains(call.Groups[1].Value), call.Groups[1].Value + " is called but not defined");
            // Each distinct toolbar image is fetched once and must answer 200; Substring(1) drops
            // the leading slash because Site already ends in one.
            foreach (string image in Regex.Matches(html, "src=\"(/images/standard/\\w+\\.gif)\"").Cast<Match>().Select(m => m.Groups[1].Value).Distinct())
                Get(image.Substring(1), IE);
        }

        [Fact]
        public void InternetExplorerGetsTheRichEditorWithTheIEToolbar()
        {
            string html = Get("", IE);
            AssertRichEditor(html);
            Assert.Contains("globalDoc.selection.createRange()", html);
            Assert.Contains("id='Editor1_PasteBucket'", html);
            Get("richtextbox_ssl.gif", IE);
        }

        [Fact]
        public void GeckoGetsTheRichEditorWithTheGeckoToolbar()
        {
            string html = Get("", Gecko);
            AssertRichEditor(html);
            Assert.Contains("editor.getSelection()", html);
            Assert.DoesNotContain("PasteBucket", html);
        }

        [Fact]
        public void OtherBrowsersGetATextArea()
        {
            string html = Get("", Plain);
            Assert.Contains("<textarea id=\"Editor1\" name=\"Editor1\" wrap=\"virtual\" rows=\"20\" cols=\"100\"", html);
            Assert.DoesNotContain("<iframe", html);
        }

        [Fact]
        public void PostedTextComesBackAndRaisesTextChange()
        {
            string html = PostBack("", IE, "Editor1", "<p>Hello <b>world</b></p>", "Submit", "Submit");
            Assert.Contains("TextChange raised", html);
            Assert.Equal("<p>Hello <b>world</b></p>", Shown(html, "Text"));
            Assert.Equal("Hello world", Shown(html, "TextPlain"));
            // The hidden field echoes the posted HTML with < encoded as &lt; while > stays
            // literal.
            Assert.Contains("id=\"Editor1\" name=\"Editor1\" type=\"hidden\" value=\"&lt;p>Hello &lt;b>world&lt;/b>&lt;/p>\"", html);
        }

        [Fact]
        public void PagesThatTakeTypedTextDeclareUtf8()
        {
            foreach (string page in new[] { "", "FileEdit.aspx" })
                using (HttpWebResponse response = Web.Response((HttpWebRequest)WebRequest.Create(Site + page)))
                    Assert.Equal("text/html; charset=utf-8", response.ContentType);
        }

        [Fact]
        public void PostedTextIsFilteredOnOutput()
        {
            // Posted with the curl agent, the raw HTML is filtered on output: names lowered,
            // values quoted, BR and IMG closed, é as &#233;, the same-site URL made relative and
            // the script removed.
            string html = PostBack("", Plain, "Editor1", "<P ALIGN=center>Café<BR><IMG SRC=\"http://127.0.0.1:8081/x.png\"><script>alert(1)</script></P>", "Submit", "Submit");
            Assert.Equal("<p align=\"center\">Caf&#233;<br /><img src=\"/x.png\" /></p>", Shown(html, "Text"));
            Assert.Equal(Shown(html, "Text"), Shown(html, "TextXhtml"));
        }

        [Fact]
        public void WordCounterAndHtmlModeAreRendered()
        {
            string html = Get("", IE);
            Assert.Contains("isEnableWordsCounter=\"true\" WordsLimit=\"200\"", html);
            Assert.Contains("id=\"Editor1_wordCounter\"", html);
            Assert.Contains("Words: ", html);
            Assert.Matches("<input id=\"Editor1_ShowHTML\" type=\"checkbox\"[^>]*RTB_ChangeMode_Editor1", html);
            Assert.Contains("HTML mode", html);
            Assert.Contains("<textarea id=\"Editor1HtmlBox\" name=\"Editor1HtmlBox\"", html);
        }

        [Fact]
        public void SaveInsideAUserControlWritesTheFile()
        {
            string file = Path.Combine(Example, "content", "edit1.aspx");
            string form = Get("FileEdit.aspx", IE);
            // The save link raises a postback with the editor's name as target and Save as
            // argument; quotes appear as &#39; in the attribute.
            Assert.Contains("__doPostBack(document.getElementById(&#39;Wrap1_Editor1&#39;).name,&#39;Save&#39;)", form);
            Assert.Contains("id=\"Wrap1_Editor1\" name=\"Wrap1$Editor1\"", form);
            // Ticks make the text unique, so the file check below can't be satisfied by an earlier
            // save.
            string text = "<p>Saved at $$ " + DateTime.Now.Ticks + "</p>";
            // __EVENTTARGET and __EVENTARGUMENT carry what that __doPostBack call would send,
            // along with the new editor text.
            string html = PostBack("FileEdit.aspx", IE, "Wrap1$Editor1", text, "__EVENTTARGET", "Wrap1$Editor1", "__EVENTARGUMENT", "Save");
            Assert.Contains("Saved to content/edit1.aspx", html);
            Assert.Contains("<!-- RichTextBox content starts -->" + text + "<!-- RichTextBox content ends -->", File.ReadAllText(file));
            Assert.True(File.Exists(file + ".old"));
            Assert.Contains(text, Get("content/edit1.aspx", Plain));
        }

        [Fact]
        public void ImageUploadSavesTheFileAndHandsItsUrlToTheEditor()
        {
            string html = Upload("pic.gif", 500);
            // The saved name may gain digits before .gif, so the pattern accepts pic.gif or pic
            // followed by digits.
            string url = Regex.Match(html, "parent\\.opener\\.RTB_upload\\(&#39;(/uploadimg/pic\\d*\\.gif)&#39;,window\\)").Groups[1].Value;
            Assert.True(url.Length > 0, html);
            // The leading slash is dropped because Path.Combine would otherwise discard Example
            // and keep the rooted URL path.
            string file = Path.Combine(Example, url.Substring(1));
            try
            {
                Assert.Equal(500, new FileInfo(file).Length);
                Get(url.Substring(1), IE);
            }
            finally { File.Delete(file); }
            // A quote in the file name is escaped inside the handler's script string.
            html = Upload("it's.gif", 500);
            // These uploads are deleted before asserting, so a failed match still leaves no file
            // behind.
            foreach (string saved in Directory.GetFiles(Path.Combine(Example, "uploadimg"), "it's*.gif")) File.Delete(saved);
            Assert.Matches("RTB_upload\\(&#39;/uploadimg/it\\\\u0027s\\d*\\.gif&#39;,window\\)", html);
        }

        [Fact]
        public void PagesWithoutIdOrServerFormTooBigAndNonImageUploadsAreRefused()
        {
            // Page refusals answer 500 with the exception text; upload refusals return a message
            // in the popup and save no file.
            string html = Send("NoId.aspx", Plain, out int status);
            Assert.Equal(500, status);
            Assert.Contains("RichTextBoxException]: The RichTextBox control must have an ID.", html);
            html = Send("NoForm.aspx", IE, out status);
            Assert.Equal(500, status);
            Assert.Contains("must be placed inside a form tag with runat=server.", html);
            html = Upload("big.gif", 100001);
            Assert.Contains("File is too big", html);
            Assert.False(File.Exists(Path.Combine(Example, "uploadimg", "big.gif")));
            // A .txt name is refused even though the part carries GIF bytes typed image/gif.
            html = Upload("notes.txt", 500);
            Assert.Contains("Incorrect file type", html);
            Assert.False(File.Exists(Path.Combine(Example, "uploadimg", "notes.txt")));
        }
    }
}
