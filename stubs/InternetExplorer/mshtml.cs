// Stand-in for Internet Explorer's document object model (namespace mshtml), with only the members
// the add-in calls: a page's title, URL, scripts, style sheets, frames and the browser's user agent,
// read from the page's text without rendering it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace mshtml
{
    public interface IHTMLDocument2
    {
        string title { get; }
        string url { get; }
        IHTMLElementCollection scripts { get; }
        IHTMLStyleSheetsCollection styleSheets { get; }
        FramesCollection frames { get; }
        IHTMLWindow2 parentWindow { get; }
    }

    /// <summary>Enumerates IHTMLScriptElement items.</summary>
    public interface IHTMLElementCollection : IEnumerable
    {
    }

    public interface IHTMLScriptElement
    {
        /// <summary>The src attribute as written, empty for an inline script.</summary>
        string src { get; }
    }

    /// <summary>Enumerates IHTMLStyleSheet items.</summary>
    public interface IHTMLStyleSheetsCollection : IEnumerable
    {
    }

    public interface IHTMLStyleSheet
    {
        /// <summary>The link's href as written, empty for a style element.</summary>
        string href { get; }
    }

    /// <summary>The frames of a page, each an IHTMLWindow2.</summary>
    public interface FramesCollection
    {
        int length { get; }
        object item(ref object pvarIndex);
    }

    public interface IHTMLWindow2
    {
        IHTMLDocument2 document { get; }
        IOmNavigator navigator { get; }
    }

    public interface IOmNavigator
    {
        string userAgent { get; }
    }

    /// <summary>A page, downloaded from its URL; its frames are loaded when first asked for.</summary>
    public class HTMLDocumentClass : IHTMLDocument2
    {
        private readonly Uri m_Url;
        private readonly string m_Source;
        private readonly HTMLWindow2Class m_Window;
        private readonly ElementList m_Scripts = new ElementList();
        private readonly ElementList m_StyleSheets = new ElementList();
        private List<HTMLWindow2Class> m_Frames;

        public HTMLDocumentClass(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out m_Url))
            {
                m_Url = new Uri(Path.GetFullPath(url));
            }
            using (WebClient client = new WebClient())
            {
                m_Source = client.DownloadString(m_Url);
            }
            m_Window = new HTMLWindow2Class(this);
            foreach (Match tag in Tags("script"))
            {
                m_Scripts.Add(new HTMLElementClass(Attribute(tag, "src")));
            }
            foreach (Match tag in Tags("link"))
            {
                if (string.Equals(Attribute(tag, "rel"), "stylesheet", StringComparison.OrdinalIgnoreCase))
                {
                    m_StyleSheets.Add(new HTMLElementClass(Attribute(tag, "href")));
                }
            }
            foreach (Match tag in Tags("style"))
            {
                m_StyleSheets.Add(new HTMLElementClass(""));
            }
        }

        /// <summary>The page's text as downloaded.</summary>
        public string Source
        {
            get { return m_Source; }
        }

        public string title
        {
            get
            {
                Match match = Regex.Match(m_Source, @"<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                return WebUtility.HtmlDecode(match.Groups[1].Value.Trim());
            }
        }

        public string url
        {
            get { return m_Url.AbsoluteUri; }
        }

        public IHTMLElementCollection scripts
        {
            get { return m_Scripts; }
        }

        public IHTMLStyleSheetsCollection styleSheets
        {
            get { return m_StyleSheets; }
        }

        /// <summary>As in the browser, the frames collection is the page's window.</summary>
        public FramesCollection frames
        {
            get { return m_Window; }
        }

        public IHTMLWindow2 parentWindow
        {
            get { return m_Window; }
        }

        internal List<HTMLWindow2Class> Frames
        {
            get
            {
                if (m_Frames == null)
                {
                    m_Frames = new List<HTMLWindow2Class>();
                    foreach (Match tag in Tags("i?frame"))
                    {
                        m_Frames.Add(new HTMLDocumentClass(new Uri(m_Url, Attribute(tag, "src")).AbsoluteUri).m_Window);
                    }
                }
                return m_Frames;
            }
        }

        private MatchCollection Tags(string name)
        {
            return Regex.Matches(m_Source, @"<(" + name + @")\b[^>]*>", RegexOptions.IgnoreCase);
        }

        private static string Attribute(Match tag, string name)
        {
            Match match = Regex.Match(tag.Value, @"\s" + name + @"\s*=\s*(""([^""]*)""|'([^']*)'|([^\s>]*))", RegexOptions.IgnoreCase);
            return WebUtility.HtmlDecode(match.Groups[2].Value + match.Groups[3].Value + match.Groups[4].Value);
        }

        private class ElementList : ArrayList, IHTMLElementCollection, IHTMLStyleSheetsCollection
        {
        }
    }

    /// <summary>A script or style sheet element, with the address it loads from.</summary>
    public class HTMLElementClass : IHTMLScriptElement, IHTMLStyleSheet
    {
        private readonly string m_Address;

        public HTMLElementClass(string address)
        {
            m_Address = address;
        }

        public string src
        {
            get { return m_Address; }
        }

        public string href
        {
            get { return m_Address; }
        }
    }

    /// <summary>The window of a page or of a frame; also its frames and its navigator.</summary>
    public class HTMLWindow2Class : IHTMLWindow2, FramesCollection, IOmNavigator
    {
        private readonly HTMLDocumentClass m_Document;

        public HTMLWindow2Class(HTMLDocumentClass document)
        {
            m_Document = document;
        }

        public IHTMLDocument2 document
        {
            get { return m_Document; }
        }

        public IOmNavigator navigator
        {
            get { return this; }
        }

        public string userAgent
        {
            get { return "Mozilla/4.0 (compatible; MSIE 7.0; IEeee stand-in browser)"; }
        }

        public int length
        {
            get { return m_Document.Frames.Count; }
        }

        public object item(ref object pvarIndex)
        {
            return m_Document.Frames[(int)pvarIndex];
        }
    }
}
