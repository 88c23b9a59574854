/*
 * Four independent static filters each turn an HTML string into another form, returning null for
 * null input and working on the raw text with regular expressions rather than a parsed document.
 * The patterns are compiled once as static fields and shared by every call. ProcessToPlainText and
 * StripJavaScript each chain several replacements, and the order matters: a later pattern expects
 * what the earlier one left behind. ProcessToXhtml rebuilds each tag from its captured parts,
 * while ProcessTo7Bit walks the string one UTF-16 unit at a time.
 */
namespace RichTextBoxControl {
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Net;

    /// <summary>
    /// The output filters behind the RichTextBox's TextPlain property and its HtmlOutput settings.
    /// </summary>
    public class HtmlProcessor {
        /// <summary>
        /// The backreference makes the closing tag match the opening name, and the lazy match stops
        /// at the first such close, so two script blocks are removed separately and the text
        /// between them stays.
        /// </summary>
        static readonly Regex _scriptBlocks = new Regex(@"<(script|style)\b[^>]*>.*?</\1\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        /// <summary>
        /// Only closing block tags and br count as breaks, so
        /// "&lt;p&gt;a&lt;/p&gt;&lt;p&gt;b&lt;/p&gt;" becomes "a\nb\n" before the final Trim.
        /// </summary>
        static readonly Regex _lineBreaks = new Regex(@"<br\b[^>]*>|</(p|div|li|tr|h[1-6])\s*>", RegexOptions.IgnoreCase);
        static readonly Regex _tags = new Regex(@"<[^>]*>", RegexOptions.Singleline);
        /// <summary>
        /// Groups: 1 is the closing slash, 2 the name, 3 the attributes (quoted values may hold
        /// "&gt;"), 4 a self-closing slash; comments and doctypes do not start with a letter and
        /// pass through unchanged.
        /// </summary>
        static readonly Regex _tag = new Regex(@"<(/?)([A-Za-z][A-Za-z0-9:]*)((?:[^>""']|""[^""]*""|'[^']*')*?)(/?)>", RegexOptions.Singleline);
        static readonly Regex _attribute = new Regex(@"([A-Za-z_:][-A-Za-z0-9_:.]*)(?:\s*=\s*(""[^""]*""|'[^']*'|[^\s""'>]+))?", RegexOptions.Singleline);
        static readonly Regex _eventAttributes = new Regex(@"\s+on[a-z]+\s*=\s*(""[^""]*""|'[^']*'|[^\s>]+)", RegexOptions.IgnoreCase);
        static readonly Regex _scriptUrls = new Regex(@"(href|src|action)\s*=\s*([""']?)\s*(java|vb)script:[^""'>]*\2", RegexOptions.IgnoreCase);
        static readonly string[] _emptyElements = { "br", "hr", "img", "input", "meta", "link", "area", "base", "col", "param", "embed" };

        /// <summary>
        /// The text alone: scripts and styles dropped, line-breaking tags turned into new lines,
        /// every other tag removed and entities decoded.
        /// </summary>
        public static string ProcessToPlainText(string html) {
            if (html == null) return null;
            string text = _scriptBlocks.Replace(html, "");
            // Breaks are turned into newlines before all tags are stripped, or they would vanish
            // with the rest.
            text = _lineBreaks.Replace(text, "\n");
            text = _tags.Replace(text, "");
            // Decoding comes last, so "&lt;b&gt;" survives as the text "<b>" instead of being
            // removed as a tag.
            return WebUtility.HtmlDecode(text).Trim();
        }

        /// <summary>
        /// XHTML: lower-case element and attribute names, quoted attribute values and closed
        /// empty elements.
        /// </summary>
        public static string ProcessToXhtml(string html) {
            if (html == null) return null;
            return _tag.Replace(html, delegate(Match tag) {
                string name = tag.Groups[2].Value.ToLowerInvariant();
                StringBuilder result = new StringBuilder("<").Append(tag.Groups[1].Value).Append(name);
                foreach (Match attribute in _attribute.Matches(tag.Groups[3].Value)) {
                    // A bare attribute takes its own name as value, so "checked" becomes
                    // checked="checked"; a value with a double quote inside, as in title='a"b', is
                    // written as title="a&quot;b".
                    string value = attribute.Groups[2].Success ? attribute.Groups[2].Value.Trim('"', '\'') : attribute.Groups[1].Value;
                    result.Append(' ').Append(attribute.Groups[1].Value.ToLowerInvariant())
                          .Append("=\"").Append(value.Replace("\"", "&quot;")).Append('"');
                }
                // Only opening tags can be closed: "<BR>" and "<img src=a.png>" become "<br />"
                // and "<img src="a.png" />".
                if (tag.Groups[1].Value.Length == 0 && (tag.Groups[4].Length > 0 || System.Array.IndexOf(_emptyElements, name) >= 0)) {
                    result.Append(" /");
                }
                return result.Append('>').ToString();
            });
        }

        /// <summary>
        /// 7-bit output: every character above ASCII becomes a numeric character reference.
        /// </summary>
        public static string ProcessTo7Bit(string html) {
            if (html == null) return null;
            StringBuilder result = new StringBuilder(html.Length);
            for (int i = 0; i < html.Length; i++) {
                if (html[i] < 128) {
                    result.Append(html[i]);
                } else if (char.IsHighSurrogate(html[i]) && i + 1 < html.Length && char.IsLowSurrogate(html[i + 1])) {
                    result.Append("&#").Append(char.ConvertToUtf32(html[i], html[++i])).Append(';');
                } else {
                    result.Append("&#").Append((int)html[i]).Append(';');
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Removes script elements, event handler attributes and javascript:/vbscript: URLs.
        /// </summary>
        public static string StripJavaScript(string html) {
            if (html == null) return null;
            string text = Regex.Replace(html, @"<script\b[^>]*>.*?</script\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // The leading whitespace is part of the match, so removing an onclick attribute also
            // removes the space before it.
            text = _eventAttributes.Replace(text, "");
            // The URL is replaced by "#" in the same quote style: href="javascript:x()" becomes
            // href="#", and the unquoted href=javascript:x becomes href=#.
            return _scriptUrls.Replace(text, "$1=$2#$2");
        }
    }
}
