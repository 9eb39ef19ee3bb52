using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using mshtml;
using SHDocVw;

namespace IEeee
{
    /// <summary>
    /// The add-in's toolbar command, the class Internet Explorer calls: SetSite hands it the
    /// browser, and Exec, the button's click, turns the page in front of the user into a work item.
    /// </summary>
    [ComVisible(true), Guid("7A0E26A6-285E-4D3A-BA59-2972E4B99B85"), ClassInterface(ClassInterfaceType.None)]
    public class IEeeeButton : IObjectWithSite, IOleCommandTarget
    {
        /// <summary>
        /// OLECMDF flags are bits, combined with | in QueryStatus.
        /// </summary>
        private const int S_OK = 0;
        private const uint OLECMDF_SUPPORTED = 1;
        private const uint OLECMDF_ENABLED = 2;

        private IWebBrowser2 m_WebBrowser;

        /// <summary>
        /// Fields of these types hold long text, so the description can be stored in them
        /// </summary>
        public static bool IsFieldSuitableToStoreDescription(FieldDefinition fieldDefinition)
        {
            return fieldDefinition.FieldType == FieldType.PlainText
                || fieldDefinition.FieldType == FieldType.Html
                || fieldDefinition.FieldType == FieldType.History;
        }

        public int SetSite(object pUnkSite)
        {
            // A site that is not a browser, or the null site the host passes on unload, leaves
            // m_WebBrowser null. The next Exec then fails inside CreateErrorReport and shows the
            // error.
            m_WebBrowser = pUnkSite as IWebBrowser2;
            return S_OK;
        }

        public int GetSite(ref Guid riid, out IntPtr ppvSite)
        {
            // GetIUnknownForObject adds a reference, which Release balances. QueryInterface adds
            // its own reference for the caller, and the result is returned unchanged.
            IntPtr site = Marshal.GetIUnknownForObject(m_WebBrowser);
            int result = Marshal.QueryInterface(site, ref riid, out ppvSite);
            Marshal.Release(site);
            return result;
        }

        /// <summary>The command is always enabled</summary>
        public int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            // Every command asked about is reported as both supported and enabled, so the button
            // never greys out.
            for (int i = 0; i < cCmds; i++)
            {
                prgCmds[i].cmdf = OLECMDF_SUPPORTED | OLECMDF_ENABLED;
            }
            return S_OK;
        }

        /// <summary>The button was clicked: create the error report, showing any error</summary>
        public int Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            // Exec always returns S_OK. A failure is shown to the user instead of reaching the
            // browser.
            try
            {
                CreateErrorReport();
            }
            catch (Exception ex)
            {
                IEeeeException.DisplayError(null, ex);
            }
            return S_OK;
        }

        /// <summary>
        /// Screenshot the browser, ask for the details, and on OK save a work item of the
        /// selected type with the chosen files of the page attached
        /// </summary>
        private void CreateErrorReport()
        {
            IHTMLDocument2 document = (IHTMLDocument2)m_WebBrowser.Document;
            // Each report gets its own random folder, so attachments from another report cannot
            // collide with it. The finally below deletes it on every path, including Cancel.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                string screenshotFileName = Path.Combine(folder, "Screenshot.png");
                // The bitmap is the browser's size in pixels. A width or height of 0 makes new
                // Bitmap throw.
                using (Bitmap screenshot = new Bitmap(m_WebBrowser.Width, m_WebBrowser.Height))
                {
                    using (Graphics graphics = Graphics.FromImage(screenshot))
                    {
                        // This copies what is on screen at the browser's rectangle, so any window
                        // lying over it is captured too.
                        graphics.CopyFromScreen(m_WebBrowser.Left, m_WebBrowser.Top, 0, 0, screenshot.Size);
                    }
                    // The bitmap is saved and disposed before the dialog opens, so the file is not
                    // locked when the form rewrites the edited image.
                    screenshot.Save(screenshotFileName, ImageFormat.Png);
                }

                using (BugDescription form = new BugDescription())
                {
                    form.SetScreenshotDetails(screenshotFileName, ImageFormat.Png);
                    form.BugTitle = document.title;
                    if (form.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }

                    WorkItem workItem = new WorkItem(IEeeeConfig.Instance.SelectedWorkItemType);
                    // Defaults go in first, so the title and description set below override a
                    // default for the same field. A key that is not a field name of the type
                    // throws.
                    if (form.ApplyFieldDefaultValues)
                    {
                        foreach (DictionaryEntry defaultValue in IEeeeConfig.Instance.GetFieldDefaultValues(workItem.Type.Name))
                        {
                            workItem.Fields[(string)defaultValue.Key].Value = defaultValue.Value;
                        }
                    }
                    workItem.Title = form.BugTitle;
                    string description = form.BugDetails;
                    if (form.IncludeBrowserDetails)
                    {
                        description += string.Format("\r\n\r\nURL: {0}\r\nUser agent: {1}", document.url, document.parentWindow.navigator.userAgent);
                    }
                    // This overwrites any default value for the chosen field.
                    workItem.Fields[form.WorkItemFieldName].Value = description;

                    Uri page = new Uri(document.url);
                    if (form.IncludeScreenShot)
                    {
                        workItem.Attachments.Add(new Attachment(screenshotFileName, "Screenshot"));
                    }
                    if (form.IncludeMainSourceFile)
                    {
                        AttachDownload(workItem, folder, page, "Page source");
                    }
                    if (form.IncludeScriptFiles)
                    {
                        foreach (IHTMLScriptElement script in document.scripts)
                        {
                            if (!string.IsNullOrEmpty(script.src))
                            {
                                AttachDownload(workItem, folder, new Uri(page, script.src), "Script file");
                            }
                        }
                    }
                    if (form.IncludeStyleSheets)
                    {
                        foreach (IHTMLStyleSheet styleSheet in document.styleSheets)
                        {
                            if (!string.IsNullOrEmpty(styleSheet.href))
                            {
                                AttachDownload(workItem, folder, new Uri(page, styleSheet.href), "Style sheet");
                            }
                        }
                    }
                    if (form.IncludeFrames)
                    {
                        for (int i = 0; i < document.frames.length; i++)
                        {
                            object index = i;
                            IHTMLWindow2 frame = (IHTMLWindow2)document.frames.item(ref index);
                            AttachDownload(workItem, folder, new Uri(frame.document.url), "Frame source");
                        }
                    }
                    // Save must come before the finally deletes the folder, because the
                    // attachments are read from the files in it.
                    workItem.Save();
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Download address into folder, under its own file name made unique, and attach it
        /// </summary>
        private static void AttachDownload(WorkItem workItem, string folder, Uri address, string comment)
        {
            // For an address ending in "/", the file name is empty and becomes index.html.
            string name = Path.GetFileName(address.LocalPath);
            if (string.IsNullOrEmpty(name))
            {
                name = "index.html";
            }
            string fileName = Path.Combine(folder, name);
            // Taken names get a number before the extension: "app.js" becomes "app2.js", then
            // "app3.js". This includes Screenshot.png, which already sits in the folder.
            for (int i = 2; File.Exists(fileName); i++)
            {
                fileName = Path.Combine(folder, Path.GetFileNameWithoutExtension(name) + i + Path.GetExtension(name));
            }
            using (WebClient client = new WebClient())
            {
                client.DownloadFile(address, fileName);
            }
            workItem.Attachments.Add(new Attachment(fileName, comment));
        }
    }
}
