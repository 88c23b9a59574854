/*
 * Rewrites URLs inside an HTML string against the URL of the current request, captured at
 * construction. ChangeAbsoluteURLsToRelative strips the current host prefix.
 * ChangeRelativeURLsToAbsolute resolves the href and src attributes of embed, img, script, a and
 * link tags. Without a request context both return the HTML unchanged.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;

namespace RichTextBoxControl.Common
{
    class RTBUrlReplacer
    {
        private Uri _currentUrl;
        /// <summary>
        /// Format template: {0} receives the attribute-name alternation, giving groups attr and
        /// value, with single-quoted, double-quoted or bare values.
        /// </summary>
        private static string _attributeValue = @"(?<attr>{0})\s*=\s*('(?<value>[^']*)'|""(?<value>[^""]*)""|(?<value>[^\s=>])*)";

        private bool IsLoaded
        {
            get { return _currentUrl != null; }
        }

        public string Host
        {
            get { return _currentUrl == null ? String.Empty : _currentUrl.Host; }
        }

        public int Port
        {
            get { return _currentUrl == null ? 80 : _currentUrl.Port; }
        }

        public RTBUrlReplacer(HttpContext current)
        {
            if (current != null)
                _currentUrl = current.Request.Url;
        }

        public string ChangeAbsoluteURLsToRelative(string html)
        {
            if (IsLoaded)
            {
                string res = "";
                if (Port == 80)
                {
                    res = Regex.Replace(html, "http://" + Host, "", RegexOptions.IgnoreCase);
                    res = Regex.Replace(res, "http://www." + Host, "", RegexOptions.IgnoreCase);
                    res = Regex.Replace(res, "https://" + Host, "", RegexOptions.IgnoreCase);
                }
                else
                {
                    res = Regex.Replace(html, "http://" + Host + ":" + Port, "", RegexOptions.IgnoreCase);
                    res = Regex.Replace(res, "https://" + Host + ":" + Port, "", RegexOptions.IgnoreCase);
                }
                return res;
            }
            else
            {
                return html;
            }
        }

        public string ChangeRelativeURLsToAbsolute(string html)
        {
            if (IsLoaded)
            {
                // Matches lazily from the tag name to the first href or src. The evaluator then
                // rewrites each such attribute inside that matched text.
                string pattern = string.Format("<((embed)|(img)|(script)|(a)|(link))\\s+.*?{0}", string.Format(_attributeValue, "(href)|(src)"));
                return Regex.Replace(html, pattern, new MatchEvaluator(Html_ChangeUrlToAbsolute), RegexOptions.IgnoreCase);
            }
            else
            {
                return html;
            }
        }

        #region Html_ChangeUrlToAbsolute

        private string Html_ChangeUrlToAbsolute(Match m)
        {
            string attributes = string.Format(_attributeValue, "(href)|(src)");
            return Regex.Replace(m.ToString(), attributes, new MatchEvaluator(Html_ChangeUrl), RegexOptions.IgnoreCase);
        }

        private string Html_ChangeUrl(Match m)
        {
            string url = m.Groups["value"].Value;
            string attrName = m.Groups["attr"].Value;
            return string.Format("{0}=\"{1}\"", attrName, ChangeUrl(url));
        }

        private string ChangeUrl(string old)
        {
            if (IsLoaded)
            {
                Uri newPath = new Uri(this._currentUrl, old);
                return newPath.AbsoluteUri;
            }
            else
            {
                return old;
            }

        }
        #endregion
    }
}
