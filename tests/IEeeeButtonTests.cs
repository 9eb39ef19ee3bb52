/*
 * Runs the add-in end to end against a small on-disk site and checks the bug work item it files.
 * The constructor writes a page that links a stylesheet, an external script, an inline script and
 * an iframe, sets a default Priority for bugs, and ties the browser's add-in button to the button
 * object's command. Report answers the bug dialog and reads back the saved work item XML, and the
 * tests check its fields and its ordered attachment list.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using SHDocVw;
using Xunit;

namespace IEeee.Tests
{
    /// <summary>The add-in started as the example host starts it, through the stand-in browser.</summary>
    public class IEeeeButtonTests : AddinTestBase
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own browser and
        /// button.
        /// </summary>
        private readonly InternetExplorer m_Browser = new InternetExplorer();

        public IEeeeButtonTests()
        {
            string site = Directory.CreateDirectory(Path.Combine(m_Folder, "site")).FullName;
            // The inline script has no src, so it adds no attachment; the expected list in the
            // first test has no entry for it.
            File.WriteAllText(Path.Combine(site, "index.html"), "<html><head><title>Shop</title><link rel=\"stylesheet\" href=\"site.css\">"
                + "<script src=\"app.js\"></script><script>var inline;</script></head><body><iframe src=\"frame.html\"></iframe></body></html>");
            File.WriteAllText(Path.Combine(site, "site.css"), "body { }");
            File.WriteAllText(Path.Combine(site, "app.js"), "var app;");
            File.WriteAllText(Path.Combine(site, "frame.html"), "<html><body>frame</body></html>");
            // The Priority field of the saved item is checked against this default.
            IEeeeConfig.Instance.GetFieldDefaultValues("Bug")["Priority"] = "1";

            IEeeeButton button = new IEeeeButton();
            ((IObjectWithSite)button).SetSite(m_Browser);
            m_Browser.AddinButton.Click += delegate
            {
                Guid commandGroup = Guid.Empty;
                ((IOleCommandTarget)button).Exec(ref commandGroup, 0, 0, IntPtr.Zero, IntPtr.Zero);
            };
            // Navigation comes before Show, so the page is loaded when the button is pressed.
            m_Browser.Navigate(Path.Combine(site, "index.html"));
            m_Browser.Show();
        }

        /// <summary>Clicks the toolbar button and OKs the dialog with a description; returns the saved work item.</summary>
        private XElement Report(string uncheck)
        {
            // Registered before the click because PerformClick blocks inside the dialog's modal
            // loop; the answer runs from a timer within that loop.
            Ui.WhenShown<BugDescription>(form =>
            {
                Ui.WaitFor(() => Ui.Field<Button>(form, "cmdOk").Enabled);
                Ui.Field<TextBox>(form, "txtDescription").Text = "Checkout fails";
                if (uncheck != null)
                {
                    Ui.Field<CheckBox>(form, uncheck).Checked = false;
                }
                Ui.Field<Button>(form, "cmdOk").PerformClick();
            });
            m_Browser.AddinButton.PerformClick();
            // Max picks the greatest path by string order among the saved XML files; each test
            // reports once.
            return XElement.Load(Directory.GetFiles(Path.Combine(m_Server, "First", "WorkItems"), "*.xml").Max());
        }

        private static string[] Attachments(XElement workItem)
        {
            return workItem.Elements("Attachment").Select(a => (string)a.Attribute("name")).ToArray();
        }

        [Fact]
        public void ButtonCreatesTheWorkItemWithThePageAttached()
        {
            XElement workItem = Report(null);

            // Single throws if the field is absent or appears twice.
            Func<string, string> field = name => (string)workItem.Elements("Field").Single(f => (string)f.Attribute("name") == name);
            Assert.Equal("Shop", field("Title"));
            Assert.Equal("1", field("Priority"));
            Assert.StartsWith("Checkout fails", field("Description"));
            Assert.Contains("index.html", field("Description"));
            Assert.Contains("stand-in browser", field("Description"));
            // Order matters: screenshot first, then the page, then its resources.
            Assert.Equal(new[] { "Screenshot.png", "index.html", "app.js", "site.css", "frame.html" }, Attachments(workItem));
            // Resource files are saved in a folder named by the item's id attribute.
            string saved = Path.Combine(m_Server, "First", "WorkItems", (string)workItem.Attribute("id"));
            Assert.Equal("var app;", File.ReadAllText(Path.Combine(saved, "app.js")));
        }

        [Fact]
        public void UncheckedItemIsLeftOut()
        {
            Assert.DoesNotContain("site.css", Attachments(Report("chkStyleSheets")));
        }
    }
}
