/*
 * Tests the BugDescription dialog against the folder server that AddinTestBase builds for each
 * test. Most tests show the dialog, wait for its connection to end, drive its controls and any
 * dialog it opens, then check labels, button state, or settings reloaded with FreshConfig. The
 * last test works AddinConfig directly, through a subclass that opens up its protected members.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using EVRITOR;
using Microsoft.TeamFoundation.Client;
using Xunit;

namespace IEeee.Tests
{
    public class BugDescriptionTests : AddinTestBase
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets its own dialog;
        /// the base Dispose later disposes it with any other open form.
        /// </summary>
        private readonly BugDescription m_Form = new BugDescription();

        private T Control<T>(string name)
        {
            return Ui.Field<T>(m_Form, name);
        }

        /// <summary>Shows the dialog and waits until its connection has ended, either way.</summary>
        private void ShowAndConnect()
        {
            m_Form.Show();
            Ui.WaitFor(() => Control<Button>("cmdChange").Visible);
        }

        [Fact]
        public void ConnectsAndListsTheFieldsThatCanHoldTheDescription()
        {
            ShowAndConnect();

            ComboBox fields = Control<ComboBox>("cmbWorkItemFieldName");
            // Of the Bug type's four fields, only Description (PlainText) and Repro Steps (Html)
            // are expected; Title (String) and Priority (Integer) are not.
            Assert.Equal(new object[] { "Description", "Repro Steps" }, new ArrayList(fields.Items).ToArray());
            Assert.Equal("Description", m_Form.WorkItemFieldName);
            Assert.True(Control<Button>("cmdOk").Enabled);
            // First and Bug are the project and type that the base constructor stores in the
            // settings.
            Assert.Equal("This will create a Bug in the First project on " + m_Server + ".", Control<Label>("lblServerDetails").Text);
        }

        [Fact]
        public void ServerThatCannotBeReachedLeavesOkDisabled()
        {
            // The stub server's EnsureAuthenticated throws a WebException for a folder that
            // doesn't exist, and its message names the folder, which is how "missing" reaches the
            // label.
            IEeeeConfig.Instance.ServerName = Path.Combine(m_Folder, "missing");
            Ui.WhenShown<Form>(error => error.Close());
            ShowAndConnect();

            Assert.StartsWith("Unable to connect: ", Control<Label>("lblServerDetails").Text);
            Assert.Contains("missing", Control<Label>("lblServerDetails").Text);
            Assert.False(Control<Button>("cmdOk").Enabled);
        }

        [Fact]
        public void CancellingTheFirstServerDialogLeavesChangeToTryAgain()
        {
            // With no server name, the test expects a ServerConfigForm to appear; cancelling it
            // must end the connection without one.
            IEeeeConfig.Instance.ServerName = null;
            Ui.WhenShown<ServerConfigForm>(form => Ui.Field<Button>(form, "cmdCancel").PerformClick());
            ShowAndConnect();

            Assert.StartsWith("Unable to connect: ", Control<Label>("lblServerDetails").Text);
            Assert.False(Control<Button>("cmdOk").Enabled);
        }

        [Fact]
        public void ConnectionEndingAfterTheDialogClosedIsIgnored()
        {
            // The connection is started and finished outside the dialog, and the form is disposed
            // before the callback runs; the test passes if running the callback on the disposed
            // form doesn't throw.
            IAsyncResult connection = IEeeeConfig.Instance.BeginConnectToSelectedTFS(new UICredentialsProvider(), null);
            connection.AsyncWaitHandle.WaitOne();
            m_Form.Dispose();
            // The callback, called here because the test host ignores what a worker thread throws.
            typeof(BugDescription).GetMethod("ConnectToTFSCallback", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(m_Form, new object[] { connection });
        }

        [Fact]
        public void OkSavesTheChoicesForTheNextLoad()
        {
            ShowAndConnect();
            // Only these two options are changed, so the other five checked below must keep their
            // value of true.
            Control<CheckBox>("chkSourceFile").Checked = false;
            Control<CheckBox>("chkFieldDefaultValues").Checked = false;
            Control<ComboBox>("cmbWorkItemFieldName").SelectedItem = "Repro Steps";
            Control<Button>("cmdOk").PerformClick();
            m_Form.Close();

            IEeeeConfig config = FreshConfig();
            Assert.False(config.IncludeSourceHtml);
            Assert.False(config.ApplyDefaultValues);
            Assert.True(config.IncludeScreenShot && config.IncludeScriptFiles && config.IncludeStyleSheets
                && config.IncludeBrowserDetails && config.IncludeFramesAndIFrames);
            Assert.Equal("Repro Steps", config.DescriptionFieldName);
            Assert.Equal(m_Server, config.ServerName);
            // This holds because the base constructor set the server, project and type.
            Assert.True(config.HasEnoughInfoToConnect);
        }

        [Fact]
        public void ChangeSelectsAnotherProjectAndType()
        {
            ShowAndConnect();
            // Index 1 gives Second and Task, because the stub orders projects by folder path and
            // types by file path, so First and Bug come first.
            Ui.WhenShown<ServerConfigForm>(form =>
            {
                Ui.Field<Button>(form, "cmdConnect").PerformClick();
                Ui.Field<ComboBox>(form, "cmbProjects").SelectedIndex = 1;
                Ui.Field<ComboBox>(form, "cmbWorkItemTypes").SelectedIndex = 1;
                Ui.Field<Button>(form, "cmdOk").PerformClick();
            });
            Control<Button>("cmdChange").PerformClick();

            Assert.Equal("This will create a Task in the Second project on " + m_Server + ".", Control<Label>("lblServerDetails").Text);
            Assert.Equal("Second", FreshConfig().ProjectName);
        }

        [Fact]
        public void EditedImageReplacesTheScreenshotInTheGivenFormat()
        {
            // The file keeps its .png name, so the format check below reads RawFormat rather than
            // the extension.
            string fileName = Path.Combine(m_Folder, "screenshot.png");
            using (Bitmap screenshot = new Bitmap(300, 200))
            {
                screenshot.Save(fileName, ImageFormat.Png);
            }
            m_Form.SetScreenshotDetails(fileName, ImageFormat.Bmp);
            ShowAndConnect();
            Ui.WhenShown<ImageModifier>(form =>
            {
                Control surface = Ui.Field<Control>(Ui.Field<Control>(form, "simpleImageEditControl1"), "simpleImageEditSurface1");
                surface.Refresh();
                // The check below counts red pixels, so it relies on this drag from (10,10) to
                // (100,80) drawing in red.
                Ui.Drag(surface, MouseButtons.Left, new Point(10, 10), new Point(100, 80));
                Ui.Field<Button>(form, "cmdOk").PerformClick();
            });
            Control<Button>("cmdEditImage").PerformClick();

            using (Bitmap saved = new Bitmap(fileName))
            {
                Assert.Equal(ImageFormat.Bmp.Guid, saved.RawFormat.Guid);
                Assert.True(Ui.CountPixels(saved, c => c.ToArgb() == Color.Red.ToArgb()) > 100);
            }
        }

        [Fact]
        public void DefaultValuesAreSavedForTheirType()
        {
            ShowAndConnect();
            Ui.WhenShown<WiDefaultValues>(form =>
            {
                DataGridView grid = Ui.Field<DataGridView>(form, "grdFields");
                // One row for each of Bug's four fields; row 3 is Priority, the fourth in Bug.xml.
                Assert.Equal(4, grid.Rows.Count);
                grid.Rows[3].Cells[1].Value = "2";
                Ui.Field<Button>(form, "cmdOk").PerformClick();
            });
            Control<Button>("cmdEditFieldDefaultValues").PerformClick();

            IEeeeConfig config = FreshConfig();
            // Only the one edited value is stored, and only for Bug; Task gets none.
            Assert.Equal("2", config.GetFieldDefaultValues("Bug")["Priority"]);
            Assert.Single(config.GetFieldDefaultValues("Bug"));
            Assert.Empty(config.GetFieldDefaultValues("Task"));
        }

        /// <summary>
        /// Hides AddinConfig's protected Load and Properties with public members, so the test can
        /// call them.
        /// </summary>
        private class Settings : AddinConfig
        {
            public Settings(string name)
                : base(name)
            {
            }

            public new bool Load()
            {
                return base.Load();
            }

            public new Hashtable Properties
            {
                get { return base.Properties; }
            }
        }

        [Fact]
        public void MissingOrUnreadableSettingsLoadEmptyAndBadNamesAreRefused()
        {
            Settings settings = new Settings("test.config");
            Assert.False(settings.Load());

            settings.Properties["key"] = "value";
            settings.Save();
            Assert.True(new Settings("test.config").Load());
            // The settings file is found anywhere under m_Folder, because the base constructor put
            // XDG_CONFIG_HOME there.
            File.WriteAllText(Directory.GetFiles(m_Folder, "test.config", SearchOption.AllDirectories)[0], "not a table");
            Assert.False(settings.Load());
            // A file that fails to load leaves the table empty, not holding the earlier value.
            Assert.Empty(settings.Properties);

            Assert.Throws<ArgumentException>(() => new Settings(""));
            Assert.Throws<ArgumentException>(() => new Settings("a/b"));
        }
    }
}
