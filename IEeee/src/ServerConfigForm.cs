using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using EVRITOR;

namespace IEeee
{
    /// <summary>
    /// Choose the server, the project and the work item type that error reports are created as.
    /// On OK the choice is selected in IEeeeConfig, connected, and saved.
    /// </summary>
    public class ServerConfigForm : Form
    {
        private Label lblServer;
        private TextBox txtServer;
        private Button cmdConnect;
        private Label lblProject;
        private ComboBox cmbProjects;
        private Label lblWorkItemType;
        private ComboBox cmbWorkItemTypes;
        private Button cmdOk;
        private Button cmdCancel;

        /// <summary>Creates the form with the saved server name filled in</summary>
        public ServerConfigForm()
        {
            InitializeComponent();
            txtServer.Text = IEeeeConfig.Instance.ServerName;
        }

        /// <summary>
        /// Connect to the named server and list its projects
        /// </summary>
        private void cmdConnect_Click(object sender, EventArgs e)
        {
            // Both lists are cleared and OK is disabled first, so a failed connection leaves no
            // choice from an earlier server.
            cmbProjects.Items.Clear();
            cmbWorkItemTypes.Items.Clear();
            cmdOk.Enabled = false;
            try
            {
                foreach (Project project in IEeeeConfig.GetWorkItemStore(txtServer.Text, new UICredentialsProvider()).Projects)
                {
                    cmbProjects.Items.Add(new NamedWrapper<Project>(project, project.Name));
                }
                if (cmbProjects.Items.Count > 0)
                {
                    // Setting SelectedIndex raises SelectedIndexChanged, which fills the type list
                    // and enables OK.
                    cmbProjects.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                IEeeeException.DisplayError(this, ex);
            }
        }

        /// <summary>
        /// List the work item types of the chosen project
        /// </summary>
        private void cmbProjects_SelectedIndexChanged(object sender, EventArgs e)
        {
            cmbWorkItemTypes.Items.Clear();
            foreach (WorkItemType type in ((NamedWrapper<Project>)cmbProjects.SelectedItem).Item.WorkItemTypes)
            {
                cmbWorkItemTypes.Items.Add(new NamedWrapper<WorkItemType>(type, type.Name));
            }
            if (cmbWorkItemTypes.Items.Count > 0)
            {
                cmbWorkItemTypes.SelectedIndex = 0;
            }
            // OK stays disabled for a project without work item types.
            cmdOk.Enabled = cmbWorkItemTypes.SelectedItem != null;
        }

        /// <summary>
        /// Select and save the chosen work item type, with its project and server
        /// </summary>
        private void cmdOk_Click(object sender, EventArgs e)
        {
            // OK has DialogResult.OK, so the form closes after this handler. A selected type is
            // always present here, because OK is enabled only when one is selected.
            IEeeeConfig.Instance.SelectedWorkItemType = ((NamedWrapper<WorkItemType>)cmbWorkItemTypes.SelectedItem).Item;
            IEeeeConfig.Instance.Save();
        }

        /// <summary>
        /// Create and lay out the controls of the form
        /// </summary>
        private void InitializeComponent()
        {
            lblServer = new Label();
            txtServer = new TextBox();
            cmdConnect = new Button();
            lblProject = new Label();
            cmbProjects = new ComboBox();
            lblWorkItemType = new Label();
            cmbWorkItemTypes = new ComboBox();
            cmdOk = new Button();
            cmdCancel = new Button();
            SuspendLayout();
            // 
            // lblServer
            // 
            lblServer.AutoSize = true;
            lblServer.Location = new Point(12, 15);
            lblServer.Name = "lblServer";
            lblServer.Size = new Size(38, 13);
            lblServer.TabIndex = 0;
            lblServer.Text = "Server";
            // 
            // txtServer
            // 
            txtServer.Location = new Point(100, 12);
            txtServer.Name = "txtServer";
            txtServer.Size = new Size(200, 20);
            txtServer.TabIndex = 1;
            // 
            // cmdConnect
            // 
            cmdConnect.Location = new Point(306, 10);
            cmdConnect.Name = "cmdConnect";
            cmdConnect.Size = new Size(75, 23);
            cmdConnect.TabIndex = 2;
            cmdConnect.Text = "Connect";
            cmdConnect.UseVisualStyleBackColor = true;
            cmdConnect.Click += new EventHandler(cmdConnect_Click);
            // 
            // lblProject
            // 
            lblProject.AutoSize = true;
            lblProject.Location = new Point(12, 45);
            lblProject.Name = "lblProject";
            lblProject.Size = new Size(40, 13);
            lblProject.TabIndex = 3;
            lblProject.Text = "Project";
            // 
            // cmbProjects
            // 
            cmbProjects.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbProjects.Location = new Point(100, 42);
            cmbProjects.Name = "cmbProjects";
            cmbProjects.Size = new Size(281, 21);
            cmbProjects.TabIndex = 4;
            cmbProjects.SelectedIndexChanged += new EventHandler(cmbProjects_SelectedIndexChanged);
            // 
            // lblWorkItemType
            // 
            lblWorkItemType.AutoSize = true;
            lblWorkItemType.Location = new Point(12, 75);
            lblWorkItemType.Name = "lblWorkItemType";
            lblWorkItemType.Size = new Size(80, 13);
            lblWorkItemType.TabIndex = 5;
            lblWorkItemType.Text = "Work item type";
            // 
            // cmbWorkItemTypes
            // 
            cmbWorkItemTypes.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbWorkItemTypes.Location = new Point(100, 72);
            cmbWorkItemTypes.Name = "cmbWorkItemTypes";
            cmbWorkItemTypes.Size = new Size(281, 21);
            cmbWorkItemTypes.TabIndex = 6;
            // 
            // cmdOk
            // 
            cmdOk.DialogResult = DialogResult.OK;
            cmdOk.Enabled = false;
            cmdOk.Location = new Point(225, 108);
            cmdOk.Name = "cmdOk";
            cmdOk.Size = new Size(75, 23);
            cmdOk.TabIndex = 7;
            cmdOk.Text = "OK";
            cmdOk.UseVisualStyleBackColor = true;
            cmdOk.Click += new EventHandler(cmdOk_Click);
            // 
            // cmdCancel
            // 
            cmdCancel.DialogResult = DialogResult.Cancel;
            cmdCancel.Location = new Point(306, 108);
            cmdCancel.Name = "cmdCancel";
            cmdCancel.Size = new Size(75, 23);
            cmdCancel.TabIndex = 8;
            cmdCancel.Text = "Cancel";
            cmdCancel.UseVisualStyleBackColor = true;
            // 
            // ServerConfigForm
            // 
            AcceptButton = cmdConnect;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cmdCancel;
            ClientSize = new Size(393, 143);
            Controls.Add(cmdCancel);
            Controls.Add(cmdOk);
            Controls.Add(cmbWorkItemTypes);
            Controls.Add(lblWorkItemType);
            Controls.Add(cmbProjects);
            Controls.Add(lblProject);
            Controls.Add(cmdConnect);
            Controls.Add(txtServer);
            Controls.Add(lblServer);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ServerConfigForm";
            ShowInTaskbar = false;
            Text = "Work item server";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
