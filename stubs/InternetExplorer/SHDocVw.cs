// Stand-in for Internet Explorer (namespace SHDocVw), which can't run here: a plain window that
// loads a page from a file or a URL and shows its text without rendering it, with one toolbar
// button for the add-in. Only the members the add-in and its host call.
using System.Drawing;
using System.Windows.Forms;
using mshtml;

namespace SHDocVw
{
    /// <summary>The browser as an add-in sees it: its page and its place on the screen.</summary>
    public interface IWebBrowser2
    {
        object Document { get; }
        int Left { get; }
        int Top { get; }
        int Width { get; }
        int Height { get; }
    }

    /// <summary>The stand-in browser window.</summary>
    public class InternetExplorer : Form, IWebBrowser2
    {
        private ToolStrip toolStrip1;
        private ToolStripButton cmdAddin;
        private TextBox txtPage;
        private HTMLDocumentClass m_Document;

        public InternetExplorer()
        {
            toolStrip1 = new ToolStrip();
            cmdAddin = new ToolStripButton("Create error report");
            txtPage = new TextBox();
            toolStrip1.Items.Add(cmdAddin);
            txtPage.Dock = DockStyle.Fill;
            txtPage.Multiline = true;
            txtPage.ReadOnly = true;
            txtPage.ScrollBars = ScrollBars.Both;
            ClientSize = new Size(800, 600);
            Controls.Add(txtPage);
            Controls.Add(toolStrip1);
            Text = "Internet Explorer (stand-in)";
        }

        /// <summary>The add-in's toolbar button; the host joins its Click to the add-in.</summary>
        public ToolStripButton AddinButton
        {
            get { return cmdAddin; }
        }

        /// <summary>The page's IHTMLDocument2, null before the first Navigate.</summary>
        public object Document
        {
            get { return m_Document; }
        }

        /// <summary>Loads the page at URL, a file path or a URL.</summary>
        public void Navigate(string URL)
        {
            m_Document = new HTMLDocumentClass(URL);
            Text = m_Document.title + " - Internet Explorer (stand-in)";
            txtPage.Text = m_Document.Source.Replace("\r\n", "\n").Replace("\n", "\r\n");
        }
    }
}
