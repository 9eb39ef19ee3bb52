using System;
using System.Windows.Forms;
using SHDocVw;

namespace IEeee.Example
{
    /// <summary>
    /// The host's part, which Internet Explorer plays for the add-in: creates the browser (here its
    /// stand-in) and the add-in's button, hands the one to the other, joins the toolbar click to
    /// the add-in, and opens the page named on the command line.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            InternetExplorer browser = new InternetExplorer();
            IEeeeButton button = new IEeeeButton();
            ((IObjectWithSite)button).SetSite(browser);
            browser.AddinButton.Click += delegate
            {
                Guid commandGroup = Guid.Empty;
                ((IOleCommandTarget)button).Exec(ref commandGroup, 0, 0, IntPtr.Zero, IntPtr.Zero);
            };
            if (args.Length > 0)
            {
                browser.Navigate(args[0]);
            }
            Application.Run(browser);
        }
    }
}
