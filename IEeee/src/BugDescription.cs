/*
 * A dialog that collects a bug report's title, description and the choices of what extra material
 * to attach, such as the screenshot, page source, scripts, style sheets, frames and browser
 * details. The checkboxes are filled from the shared IEeeeConfig.Instance when the form loads.
 * When the form is first shown, it either opens the server settings dialog or starts an
 * asynchronous TFS connection. The connection callback moves back to the UI thread with Invoke and
 * runs SuccessfulConnection or UnsuccessfulConnection, which fill the field list and enable or
 * disable OK. Closing with OK writes the choices back to the config and saves it. The screenshot
 * can be edited only after SetScreenshotDetails has supplied its file and format.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Common;
using EVRITOR;

namespace IEeee
{
    /// <summary>
    /// Allow entry of some title and description, and options 
    /// for what additional information to include with a bug report
    /// </summary>
    public class BugDescription : Form
    {
        private Label label1;
        private TextBox txtTitle;
        private Label label2;
        private TextBox txtDescription;
        private GroupBox groupBox1;
        private CheckBox chkBrowserDetails;
        private CheckBox chkStyleSheets;
        private CheckBox chkScriptFiles;
        private CheckBox chkSourceFile;
        private CheckBox chkScreenShot;
        private Button cmdCancel;
        private Button cmdOk;
        private CheckBox chkFrames;
        private Label lblServerDetails;
        private Button cmdChange;
        private Timer m_ConfigTimer;
        /// <summary>
        /// Sits at the same position and size as the Change button, so one is shown in place of the
        /// other while connecting; FormClosing disposes it and sets the field to null.
        /// </summary>
        private PictureBox picStatusAnimation;
        private Button cmdEditImage;
        /// <summary>
        /// Empty until SuccessfulConnection fills it with the selected work item type's suitable
        /// field names; the chosen name is saved as the description field.
        /// </summary>
        private ComboBox cmbWorkItemFieldName;
        private LinkLabel linkLatestVersion;
        private Button cmdEditFieldDefaultValues;
        private CheckBox chkFieldDefaultValues;

        /// <summary>
        /// Owns the config timer; disposing the form disposes this container and the components in
        /// it.
        /// </summary>
        private IContainer components = null;

        /// <summary>Creates the form and its controls</summary>
        public BugDescription()
        {
            InitializeComponent();
        }

        /// <summary>Called if the screenshot is being saved with the work item</summary>
        /// <param name="imagefileName">The filename of the screenshot, e.g. "C:\Doc\1.png" (not null or empty)</param>
        /// <param name="saveChangeImageAs">The image format, e.g. if the imageFileName is "C:\Doc\1.png" then this would be ImageFormat.Png</param>
        public void SetScreenshotDetails(string imagefileName, ImageFormat saveChangeImageAs)
        {
            // Both arguments are checked before any state changes, so a bad call leaves the edit
            // button disabled.
            ArgTest.IsNotNullOrEmpty(imagefileName, "imagefileName");
            ArgTest.IsNotNull(saveChangeImageAs, "saveChangeImageAs");
            
            m_ImageFileName = imagefileName;
            m_SaveChangeImageAs = saveChangeImageAs;
            // The edit button starts disabled in the designer, and this call is the only place
            // that enables it, which guarantees m_ImageFileName is set before cmdEditImage_Click
            // can run.
            cmdEditImage.Enabled = true;
        }

        /// <summary>
        /// Path of the screenshot that cmdEditImage_Click opens and overwrites in place with
        /// m_SaveChangeImageAs.
        /// </summary>
        private string m_ImageFileName;
        private ImageFormat m_SaveChangeImageAs;

        /// <summary>
        /// Make sure on application exit that all of the form is cleaned up
        /// </summary>
        /// <param name="disposing">True if called by Dispose, false if called by the application closing</param>
        protected override void Dispose(bool disposing)
        {
            // The components container is only disposed on an explicit Dispose call; the base
            // class handles the rest in both cases.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Create and lay out the controls of the form
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(BugDescription));
            label1 = new Label();
            txtTitle = new TextBox();
            label2 = new Label();
            txtDescription = new TextBox();
            groupBox1 = new GroupBox();
            cmdEditFieldDefaultValues = new Button();
            chkFieldDefaultValues = new CheckBox();
            cmbWorkItemFieldName = new ComboBox();
            cmdEditImage = new Button();
            chkFrames = new CheckBox();
            chkBrowserDetails = new CheckBox();
            chkStyleSheets = new CheckBox();
            chkScriptFiles = new CheckBox();
            chkSourceFile = new CheckBox();
            chkScreenShot = new CheckBox();
            cmdCancel = new Button();
            cmdOk = new Button();
            lblServerDetails = new Label();
            cmdChange = new Button();
            m_ConfigTimer = new Timer(components);
            picStatusAnimation = new PictureBox();
            linkLatestVersion = new LinkLabel();
            groupBox1.SuspendLayout();
            ((ISupportInitialize)picStatusAnimation).BeginInit();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(13, 38);
            label1.Name = "label1";
            label1.Size = new Size(27, 13);
            label1.TabIndex = 0;
            label1.Text = "Title";
            // 
            // txtTitle
            // 
            txtTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtTitle.Location = new Point(13, 54);
            txtTitle.Name = "txtTitle";
            txtTitle.Size = new Size(542, 20);
            txtTitle.TabIndex = 0;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(13, 82);
            label2.Name = "label2";
            label2.Size = new Size(60, 13);
            label2.TabIndex = 2;
            label2.Text = "Description";
            // 
            // txtDescription
            // 
            txtDescription.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtDescription.Location = new Point(13, 99);
            txtDescription.Multiline = true;
            txtDescription.Name = "txtDescription";
            txtDescription.Size = new Size(542, 154);
            txtDescription.TabIndex = 1;
            // 
            // groupBox1
            // 
            groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            groupBox1.Controls.Add(cmdEditFieldDefaultValues);
            groupBox1.Controls.Add(chkFieldDefaultValues);
            groupBox1.Controls.Add(cmbWorkItemFieldName);
            groupBox1.Controls.Add(cmdEditImage);
            groupBox1.Controls.Add(chkFrames);
            groupBox1.Controls.Add(chkBrowserDetails);
            groupBox1.Controls.Add(chkStyleSheets);
            groupBox1.Controls.Add(chkScriptFiles);
            groupBox1.Controls.Add(chkSourceFile);
            groupBox1.Controls.Add(chkScreenShot);
            groupBox1.Location = new Point(13, 260);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(542, 117);
            groupBox1.TabIndex = 2;
            groupBox1.TabStop = false;
            groupBox1.Text = "Include in bug report";
            // 
            // cmdEditFieldDefaultValues
            // 
            cmdEditFieldDefaultValues.Enabled = false;
            cmdEditFieldDefaultValues.Image = (Image)resources.GetObject("cmdEditFieldDefaultValues.Image");
            cmdEditFieldDefaultValues.Location = new Point(150, 87);
            cmdEditFieldDefaultValues.Name = "cmdEditFieldDefaultValues";
            cmdEditFieldDefaultValues.Size = new Size(92, 23);
            cmdEditFieldDefaultValues.TabIndex = 11;
            cmdEditFieldDefaultValues.Text = "Edit";
            cmdEditFieldDefaultValues.TextAlign = ContentAlignment.MiddleRight;
            cmdEditFieldDefaultValues.TextImageRelation = TextImageRelation.ImageBeforeText;
            cmdEditFieldDefaultValues.UseVisualStyleBackColor = true;
            cmdEditFieldDefaultValues.Click += new EventHandler(cmdEditFieldDefaultValues_Click);
            // 
            // chkFieldDefaultValues
            // 
            chkFieldDefaultValues.AutoSize = true;
            chkFieldDefaultValues.Checked = true;
            chkFieldDefaultValues.CheckState = CheckState.Checked;
            chkFieldDefaultValues.Location = new Point(7, 91);
            chkFieldDefaultValues.Name = "chkFieldDefaultValues";
            chkFieldDefaultValues.Size = new Size(121, 17);
            chkFieldDefaultValues.TabIndex = 10;
            chkFieldDefaultValues.Text = "Apply default values";
            chkFieldDefaultValues.UseVisualStyleBackColor = true;
            // 
            // cmbWorkItemFieldName
            // 
            cmbWorkItemFieldName.BackColor = SystemColors.Window;
            cmbWorkItemFieldName.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbWorkItemFieldName.Enabled = false;
            cmbWorkItemFieldName.FormattingEnabled = true;
            cmbWorkItemFieldName.Location = new Point(387, 65);
            cmbWorkItemFieldName.Name = "cmbWorkItemFieldName";
            cmbWorkItemFieldName.Size = new Size(149, 21);
            cmbWorkItemFieldName.TabIndex = 9;
            // 
            // cmdEditImage
            // 
            cmdEditImage.Enabled = false;
            cmdEditImage.Image = (Image)resources.GetObject("cmdEditImage.Image");
            cmdEditImage.Location = new Point(150, 16);
            cmdEditImage.Name = "cmdEditImage";
            cmdEditImage.Size = new Size(92, 23);
            cmdEditImage.TabIndex = 6;
            cmdEditImage.Text = "Edit";
            cmdEditImage.TextAlign = ContentAlignment.MiddleRight;
            cmdEditImage.TextImageRelation = TextImageRelation.ImageBeforeText;
            cmdEditImage.UseVisualStyleBackColor = true;
            cmdEditImage.Click += new EventHandler(cmdEditImage_Click);
            // 
            // chkFrames
            // 
            chkFrames.AutoSize = true;
            chkFrames.Checked = true;
            chkFrames.CheckState = CheckState.Checked;
            chkFrames.Location = new Point(7, 67);
            chkFrames.Name = "chkFrames";
            chkFrames.Size = new Size(184, 17);
            chkFrames.TabIndex = 4;
            chkFrames.Text = "Source for any Frames or IFrames";
            chkFrames.UseVisualStyleBackColor = true;
            // 
            // chkBrowserDetails
            // 
            chkBrowserDetails.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            chkBrowserDetails.AutoSize = true;
            chkBrowserDetails.Checked = true;
            chkBrowserDetails.CheckState = CheckState.Checked;
            chkBrowserDetails.Location = new Point(276, 67);
            chkBrowserDetails.Name = "chkBrowserDetails";
            chkBrowserDetails.Size = new Size(105, 17);
            chkBrowserDetails.TabIndex = 5;
            chkBrowserDetails.Text = "Browsers details ";
            chkBrowserDetails.UseVisualStyleBackColor = true;
            // 
            // chkStyleSheets
            // 
            chkStyleSheets.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            chkStyleSheets.AutoSize = true;
            chkStyleSheets.Checked = true;
            chkStyleSheets.CheckState = CheckState.Checked;
            chkStyleSheets.Location = new Point(276, 44);
            chkStyleSheets.Name = "chkStyleSheets";
            chkStyleSheets.Size = new Size(88, 17);
            chkStyleSheets.TabIndex = 3;
            chkStyleSheets.Text = "Style Sheets ";
            chkStyleSheets.UseVisualStyleBackColor = true;
            // 
            // chkScriptFiles
            // 
            chkScriptFiles.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            chkScriptFiles.AutoSize = true;
            chkScriptFiles.Checked = true;
            chkScriptFiles.CheckState = CheckState.Checked;
            chkScriptFiles.Location = new Point(276, 20);
            chkScriptFiles.Name = "chkScriptFiles";
            chkScriptFiles.Size = new Size(133, 17);
            chkScriptFiles.TabIndex = 1;
            chkScriptFiles.Text = "Script files (if available)";
            chkScriptFiles.UseVisualStyleBackColor = true;
            // 
            // chkSourceFile
            // 
            chkSourceFile.AutoSize = true;
            chkSourceFile.Checked = true;
            chkSourceFile.CheckState = CheckState.Checked;
            chkSourceFile.Location = new Point(7, 44);
            chkSourceFile.Name = "chkSourceFile";
            chkSourceFile.Size = new Size(76, 17);
            chkSourceFile.TabIndex = 2;
            chkSourceFile.Text = "Source file";
            chkSourceFile.UseVisualStyleBackColor = true;
            // 
            // chkScreenShot
            // 
            chkScreenShot.AutoSize = true;
            chkScreenShot.Checked = true;
            chkScreenShot.CheckState = CheckState.Checked;
            chkScreenShot.Location = new Point(7, 20);
            chkScreenShot.Name = "chkScreenShot";
            chkScreenShot.Size = new Size(85, 17);
            chkScreenShot.TabIndex = 0;
            chkScreenShot.Text = "Screen Shot";
            chkScreenShot.UseVisualStyleBackColor = true;
            // 
            // cmdCancel
            // 
            cmdCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cmdCancel.DialogResult = DialogResult.Cancel;
            cmdCancel.Location = new Point(480, 383);
            cmdCancel.Name = "cmdCancel";
            cmdCancel.Size = new Size(75, 23);
            cmdCancel.TabIndex = 4;
            cmdCancel.Text = "Cancel";
            cmdCancel.UseVisualStyleBackColor = true;
            // 
            // cmdOk
            // 
            cmdOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cmdOk.DialogResult = DialogResult.OK;
            cmdOk.Enabled = false;
            cmdOk.Location = new Point(399, 383);
            cmdOk.Name = "cmdOk";
            cmdOk.Size = new Size(75, 23);
            cmdOk.TabIndex = 3;
            cmdOk.Text = "OK";
            cmdOk.UseVisualStyleBackColor = true;
            // 
            // lblServerDetails
            // 
            lblServerDetails.AutoSize = true;
            lblServerDetails.Location = new Point(12, 13);
            lblServerDetails.Name = "lblServerDetails";
            lblServerDetails.Size = new Size(269, 13);
            lblServerDetails.TabIndex = 7;
            lblServerDetails.Text = "This will create a {0} in the {1} project on the {2} server.";
            // 
            // cmdChange
            // 
            cmdChange.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            cmdChange.Location = new Point(480, 13);
            cmdChange.Name = "cmdChange";
            cmdChange.Size = new Size(75, 23);
            cmdChange.TabIndex = 5;
            cmdChange.Text = "Change ...";
            cmdChange.UseVisualStyleBackColor = true;
            cmdChange.Visible = false;
            cmdChange.Click += new EventHandler(cmdChange_Click);
            // 
            // m_ConfigTimer
            // 
            m_ConfigTimer.Interval = 1000;
            // 
            // picStatusAnimation
            // 
            picStatusAnimation.Image = global::IEeee.Properties.Resources.status_anim;
            picStatusAnimation.InitialImage = null;
            picStatusAnimation.Location = new Point(480, 13);
            picStatusAnimation.Name = "picStatusAnimation";
            picStatusAnimation.Size = new Size(75, 23);
            picStatusAnimation.TabIndex = 8;
            picStatusAnimation.TabStop = false;
            picStatusAnimation.Visible = false;
            // 
            // linkLatestVersion
            // 
            linkLatestVersion.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            linkLatestVersion.AutoEllipsis = true;
            linkLatestVersion.AutoSize = true;
            linkLatestVersion.ImageAlign = ContentAlignment.MiddleLeft;
            linkLatestVersion.LinkArea = new LinkArea(30, 30);
            linkLatestVersion.Location = new Point(13, 388);
            linkLatestVersion.Name = "linkLatestVersion";
            linkLatestVersion.Size = new Size(326, 17);
            linkLatestVersion.TabIndex = 9;
            linkLatestVersion.TabStop = true;
            linkLatestVersion.Text = "Latest version available from http://releases.example/latest";
            linkLatestVersion.UseCompatibleTextRendering = true;
            linkLatestVersion.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLatestVersion_LinkClicked);
            // 
            // BugDescription
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(567, 418);
            Controls.Add(linkLatestVersion);
            Controls.Add(picStatusAnimation);
            Controls.Add(cmdChange);
            Controls.Add(lblServerDetails);
            Controls.Add(cmdOk);
            Controls.Add(cmdCancel);
            Controls.Add(groupBox1);
            Controls.Add(txtDescription);
            Controls.Add(label2);
            Controls.Add(txtTitle);
            Controls.Add(label1);
            HelpButton = true;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "BugDescription";
            ShowInTaskbar = false;
            Text = "Create new error report";
            HelpButtonClicked += new CancelEventHandler(BugDescription_HelpButtonClicked);
            Shown += new EventHandler(BugDescription_Shown);
            FormClosing += new FormClosingEventHandler(BugDescription_FormClosing);
            Load += new EventHandler(BugDescription_Load);
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ((ISupportInitialize)picStatusAnimation).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Set intial control positions and initialise 
        /// controls to values from the saved configuration
        /// </summary>
        private void BugDescription_Load(object sender, EventArgs e)
        {
            // GroupBox is visually wider than its contents, so nudge the checkboxes to be lined up better
            chkScriptFiles.Left = chkStyleSheets.Left;
            chkBrowserDetails.Left = chkStyleSheets.Left;

            // These seven settings replace the designer's all-checked defaults, and FormClosing
            // writes the same seven back on OK, so the user's last choices carry over to the next
            // report.
            chkScreenShot.Checked = IEeeeConfig.Instance.IncludeScreenShot;
            chkSourceFile.Checked = IEeeeConfig.Instance.IncludeSourceHtml;
            chkScriptFiles.Checked = IEeeeConfig.Instance.IncludeScriptFiles;
            chkStyleSheets.Checked = IEeeeConfig.Instance.IncludeStyleSheets;
            chkBrowserDetails.Checked = IEeeeConfig.Instance.IncludeBrowserDetails;
            chkFrames.Checked = IEeeeConfig.Instance.IncludeFramesAndIFrames;
            chkFieldDefaultValues.Checked = IEeeeConfig.Instance.ApplyDefaultValues;
        }

        /// <summary>
        /// Get/set the title field
        /// </summary>
        public string BugTitle
        {
            get
            {
                return txtTitle.Text;
            }
            set
            {
                txtTitle.Text = value;
            }
        }

        /// <summary>
        /// Get the description field
        /// </summary>
        public string BugDetails
        {
            get
            {
                return txtDescription.Text;
            }
        }

        /// <summary>
        /// Each Include property returns the live checkbox state rather than a stored copy.
        /// </summary>
        public bool IncludeScreenShot
        {
            get
            {
                return this.chkScreenShot.Checked;
            }
        }

        public bool IncludeMainSourceFile
        {
            get
            {
                return this.chkSourceFile.Checked;
            }
        }

        public bool IncludeScriptFiles
        {
            get
            {
                return this.chkScriptFiles.Checked;
            }
        }

        public bool IncludeStyleSheets
        {
            get
            {
                return this.chkStyleSheets.Checked;
            }
        }

        public bool IncludeBrowserDetails
        {
            get
            {
                return this.chkBrowserDetails.Checked;
            }
        }

        public bool IncludeFrames
        {
            get
            {
                return this.chkFrames.Checked;
            }
        }

        public bool ApplyFieldDefaultValues
        {
            get
            {
                return this.chkFieldDefaultValues.Checked;
            }
        }

        /// <summary>
        /// Returns the field name chosen in the combo box, which only SuccessfulConnection fills.
        /// </summary>
        public string WorkItemFieldName
        {
            get
            {
                return this.cmbWorkItemFieldName.SelectedItem.ToString();
            }
        }

        /// <summary>
        /// Allow changing the TFS connection from a dialog
        /// </summary>
        private void cmdChange_Click(object sender, EventArgs e)
        {
            try
            {
                // The settings dialog updates IEeeeConfig.Instance itself; this form only checks
                // the connection flag afterwards to decide which UI state to show.
                using (ServerConfigForm form = new ServerConfigForm())
                {
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        // The form relies on the settings dialog having already connected when it
                        // returns OK, so no new asynchronous connection is started here.
                        if (IEeeeConfig.Instance.IsConnectedToSelectedTFS)
                        {
                            SuccessfulConnection();
                        }
                        else
                        {
                            UnsuccessfulConnection("No server selected");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IEeeeException.DisplayError(this, ex);
            }
        }

        /// <summary>
        /// Start the connect to the TFS server sequence, displaying the 
        /// connection animation whilst the network call is in progress,
        /// and hiding the 'Change' button.
        /// 
        /// The callback result is eventually processed by the 
        /// ConnectToTFSCallback method
        /// </summary>
        private void StartConnectionToSelectedServer()
        {
            try
            {
                // Overwrites the designer placeholder text; SuccessfulConnection or
                // UnsuccessfulConnection replaces it again when the attempt finishes.
                lblServerDetails.Text = string.Format("Connecting to {0} ...", IEeeeConfig.Instance.ServerName);
                // Hiding Change while the animation shows in its place keeps the user from opening
                // the settings dialog during a connection attempt.
                cmdChange.Visible = false;
                picStatusAnimation.Visible = true;
                
                // start the request off
                AsyncCallback callback = new AsyncCallback(ConnectToTFSCallback);
                // Returns at once; the result arrives in ConnectToTFSCallback, and the
                // UICredentialsProvider lets the connection prompt for credentials if needed.
                IEeeeConfig.Instance.BeginConnectToSelectedTFS(new UICredentialsProvider(), callback);
            }
            catch (Exception ex)
            {
                IEeeeException.DisplayError(this, ex);
            }
        }

        // allow using a string method with this.Invoke()
        private delegate void StringMethodInvoker(string arg);

        /// <summary>
        /// Callback from the connect to the TFS server sequence. We process
        /// the result of the connect attempt, and generate a message
        /// which will be posted to the main UI thread
        /// </summary>
        private void ConnectToTFSCallback(IAsyncResult result)
        {
            try
            {
                // The callback may run off the UI thread, so every control update below goes
                // through this.Invoke, which waits until the UI thread has run the method.
                if (IEeeeConfig.Instance.EndConnectToSelectedTFS(result))
                {
                    // call SuccessfulConnection() in the main UI thread
                    this.Invoke(new MethodInvoker(SuccessfulConnection));
                }
                else
                {
                    // call UnsuccessfulConnection() in the main UI thread
                    // with an empty error message
                    this.Invoke(new StringMethodInvoker(UnsuccessfulConnection), new object[] { "" });
                }
            }
            catch (Exception ex)
            {
                // The dialog was closed while connecting: no window is left to report to.
                if (!IsHandleCreated)
                {
                    return;
                }

                // The error is shown first, then the form is put into the failed state with the
                // exception text as the reason.
                this.Invoke(new IEeeeException.DisplayErrorInvoker(IEeeeException.DisplayError), new object[] { this, ex });

                // call UnsuccessfulConnection() in the main UI thread
                // with an error message
                this.Invoke(new StringMethodInvoker(UnsuccessfulConnection), new object[] { ex.Message });
            }
        }

        /// <summary>
        /// Restores from the 'connecting' state to accepting user input
        /// </summary>
        private void StopConnectionAnimation()
        {
            // Null is possible because FormClosing disposes the animation and clears the field
            // even when the close is then cancelled.
            if (picStatusAnimation != null)
            {
                picStatusAnimation.Visible = false;
                Controls.Remove(picStatusAnimation);
            }
            cmdChange.Visible = true;
        }

        /// <summary>
        /// The connection to TFS was successful, cleanup the UI state
        /// </summary>
        private void SuccessfulConnection()
        {
            StopConnectionAnimation();
            // Replaces the connecting text with the work item type, project and server names from
            // the config.
            lblServerDetails.Text = string.Format("This will create a {0} in the {1} project on {2}.", IEeeeConfig.Instance.SelectedWorkItemType.Name, IEeeeConfig.Instance.SelectedProject.Name, IEeeeConfig.Instance.SelectedServer.Name);

            // Add all of the work item field names to the combo box
            cmbWorkItemFieldName.Items.Clear();
            // Only fields that pass IsFieldSuitableToStoreDescription are offered, so the user
            // cannot choose a field that cannot hold the description.
            foreach (FieldDefinition fieldDefinition in IEeeeConfig.Instance.SelectedWorkItemType.FieldDefinitions)
            {
                if (IEeeeButton.IsFieldSuitableToStoreDescription(fieldDefinition))
                {
                    cmbWorkItemFieldName.Items.Add(fieldDefinition.Name);
                }
            }

            // Choose the Description field, or if it is not listed choose the first value in the combo box
            int descriptionIndex = cmbWorkItemFieldName.Items.IndexOf(IEeeeConfig.Instance.SelectedWorkItemType.FieldDefinitions[CoreField.Description].Name);
            // IndexOf gives -1 when the Description field was filtered out, and Math.Max turns
            // that into 0. For example, with items History and Description the index is 1; with
            // only History, -1 becomes 0, which selects History.
            cmbWorkItemFieldName.SelectedIndex = Math.Max(descriptionIndex, 0);

            // enable and highlight controls
            cmbWorkItemFieldName.Enabled = true;
            cmdChange.Visible = true;
            cmdChange.Enabled = true;
            // OK is enabled only here, after an item has been selected, so a report can be
            // submitted only after a successful connection; UnsuccessfulConnection turns it off
            // again.
            cmdOk.Enabled = true;
            cmdEditFieldDefaultValues.Enabled = true;
        }


        /// <summary>
        /// The connection to TFS was unsuccessful, cleanup the UI state
        /// </summary>
        private void UnsuccessfulConnection(string message)
        {
            // When EndConnectToSelectedTFS simply returns false, the message is empty and the
            // label reads just "Unable to connect: ".
            lblServerDetails.Text = "Unable to connect: " + message;
            StopConnectionAnimation();

            // enable and highlight controls
            cmdChange.Visible = true;
            cmdChange.Enabled = true;
            cmdOk.Enabled = false;
        }

        /// <summary>
        /// Ask for the server details if they are missing, otherwise start connecting.
        /// </summary>
        private void BugDescription_Shown(object sender, EventArgs e)
        {
            // Shown runs once, after the form is visible, so the animation and status text are on
            // screen while the connection starts.
            if (!IEeeeConfig.Instance.HasEnoughInfoToConnect)
            {
                cmdChange_Click(sender, e);
                // Cancelling that dialog connects nothing; the Change button lets the user try again.
                if (!IEeeeConfig.Instance.IsConnectedToSelectedTFS)
                {
                    UnsuccessfulConnection("No server selected");
                }
            }
            else
            {
                StartConnectionToSelectedServer();
            }
        }

        /// <summary>
        /// Handle closing of the popup. On OK button, save the
        /// data, on Cancel button prompt the user to ask 
        /// if they mean it
        /// </summary>
        private void BugDescription_FormClosing(object sender, FormClosingEventArgs e)
        {
            // on OK save form values to the settings
            if (DialogResult == DialogResult.OK)
            {
                // Only reached with DialogResult OK, which only the OK button sets, and that
                // button is only enabled after a successful connection.
                IEeeeConfig.Instance.IncludeScreenShot = chkScreenShot.Checked;
                IEeeeConfig.Instance.IncludeSourceHtml = chkSourceFile.Checked;
                IEeeeConfig.Instance.IncludeScriptFiles = chkScriptFiles.Checked;
                IEeeeConfig.Instance.IncludeStyleSheets = chkStyleSheets.Checked;
                IEeeeConfig.Instance.IncludeBrowserDetails = chkBrowserDetails.Checked;
                IEeeeConfig.Instance.IncludeFramesAndIFrames = chkFrames.Checked;
                IEeeeConfig.Instance.ApplyDefaultValues = chkFieldDefaultValues.Checked;
                // SuccessfulConnection selected an entry before enabling OK, so SelectedItem is
                // set here.
                IEeeeConfig.Instance.DescriptionFieldName = cmbWorkItemFieldName.SelectedItem.ToString();

                // Persists the updated settings so the next report starts with these choices.
                IEeeeConfig.Instance.Save();
            }
            else if (DialogResult == DialogResult.Cancel)
            {
                // Button2 is the dialog's Cancel button and is the default, so pressing Enter
                // keeps the unsaved report open rather than discarding it.
                DialogResult result = MessageBox.Show(this, "This bug report has not yet been saved.\nDo you want to discard the changes?", "Work Item", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                switch (result)
                {
                    case DialogResult.OK:
                        e.Cancel = false;
                        break;
                    case DialogResult.Cancel:
                        // Cancelling the close keeps the form and everything typed into it.
                        e.Cancel = true;
                        break;
                    default:
                        Debug.Assert(false, "Unexpected DialogResult: " + result.ToString());
                        break;
                }
            }

            // clean up in all cases
            if (picStatusAnimation != null)
            {
                // This cleanup runs whether or not the close was cancelled, so a form kept open
                // continues without the animation control.
                picStatusAnimation.Visible = false;
                Controls.Remove(picStatusAnimation);
                picStatusAnimation.Dispose();
                picStatusAnimation = null;
            }
        }

        /// <summary>
        /// Edit the screenshot, the changed image replaces the original file in the same format
        /// </summary>
        private void cmdEditImage_Click(object sender, EventArgs e)
        {
            Image modifiedImage = null;

            try
            {
                // Image.FromFile keeps the file open until the image is disposed, so the file is
                // deleted and rewritten only after this using block has released it.
                using (Image image = Image.FromFile(m_ImageFileName))
                {
                    using (ImageModifier form = new ImageModifier(image))
                    {
                        DialogResult result = form.ShowDialog(this);
                        // A changed image is kept only when the editor returns OK and reports a
                        // change; otherwise the file on disk is left untouched.
                        if (result == DialogResult.OK && form.HasImageChanged)
                        {
                            modifiedImage = form.GetModifiedImage();
                        }
                    }
                }

                if (modifiedImage != null)
                {
                    if (File.Exists(m_ImageFileName))
                    {
                        // The old file is removed before saving, so the new image replaces it
                        // under the same name and in the format given to SetScreenshotDetails.
                        File.Delete(m_ImageFileName);
                    }
                    modifiedImage.Save(m_ImageFileName, m_SaveChangeImageAs);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "An error occured while opening the screenshot image:\n  " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // The edited image is disposed here on every path, including when saving throws.
                if (modifiedImage != null)
                {
                    modifiedImage.Dispose();
                }
            }
        }

        /// <summary>
        /// Open browser to latest release version web page
        /// </summary>
        private void linkLatestVersion_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start("http://releases.example/latest/releases"); 
        }

        /// <summary>
        /// Launch the custom control that allows editing of default 
        /// field values in the selected work item
        /// </summary>
        private void cmdEditFieldDefaultValues_Click(object sender, EventArgs e)
        {
            try
            {
                using (WiDefaultValues form = new WiDefaultValues())
                {
                    // The editor works on the selected work item type from the config, which
                    // SuccessfulConnection needs to have set before this button is enabled.
                    form.WorkItemType = IEeeeConfig.Instance.SelectedWorkItemType;
                    form.ShowDialog(this);
                }
            }
            catch (Exception ex)
            {
                IEeeeException.DisplayError(this, ex); 
            }
        }

        /// <summary>
        /// Launch the help web site
        /// </summary>
        private void BugDescription_HelpButtonClicked(object sender, CancelEventArgs e)
        {
            // Cancelling the event stops the form's usual help-cursor mode; the help page opens in
            // the browser instead.
            e.Cancel = true;
            Process.Start("http://releases.example/help/bug-description"); 
        }
    }
}
