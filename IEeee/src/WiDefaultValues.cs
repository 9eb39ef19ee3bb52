using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace IEeee
{
    /// <summary>
    /// Edit the default values that a new work item of a type is given. On OK the non-empty
    /// values are kept in IEeeeConfig for that type and saved.
    /// </summary>
    public class WiDefaultValues : Form
    {
        private DataGridView grdFields;
        private DataGridViewTextBoxColumn colField;
        private DataGridViewTextBoxColumn colDefaultValue;
        private Button cmdOk;
        private Button cmdCancel;

        private WorkItemType m_WorkItemType;

        /// <summary>Creates the form and its controls</summary>
        public WiDefaultValues()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The type whose fields are listed, each with the default value saved for it
        /// </summary>
        public WorkItemType WorkItemType
        {
            get
            {
                return m_WorkItemType;
            }
            set
            {
                // This must be set before OK is clicked, because cmdOk_Click reads m_WorkItemType.
                m_WorkItemType = value;
                // A Hashtable gives null for a missing key, so a field without a saved default
                // shows an empty cell.
                Hashtable defaultValues = IEeeeConfig.Instance.GetFieldDefaultValues(value.Name);
                grdFields.Rows.Clear();
                foreach (FieldDefinition fieldDefinition in value.FieldDefinitions)
                {
                    grdFields.Rows.Add(fieldDefinition.Name, defaultValues[fieldDefinition.Name]);
                }
            }
        }

        /// <summary>
        /// Keep the entered values for the work item type and save them
        /// </summary>
        private void cmdOk_Click(object sender, EventArgs e)
        {
            // EndEdit commits the cell still being edited. Without it, a value typed just before
            // OK would be lost.
            grdFields.EndEdit();
            Hashtable defaultValues = IEeeeConfig.Instance.GetFieldDefaultValues(m_WorkItemType.Name);
            // The stored table is cleared and refilled rather than updated, so a value the user
            // emptied is removed.
            defaultValues.Clear();
            foreach (DataGridViewRow row in grdFields.Rows)
            {
                // Empty and non-string cells are not stored.
                string value = row.Cells[colDefaultValue.Index].Value as string;
                if (!string.IsNullOrEmpty(value))
                {
                    defaultValues[row.Cells[colField.Index].Value] = value;
                }
            }
            IEeeeConfig.Instance.Save();
        }

        /// <summary>
        /// Create and lay out the controls of the form
        /// </summary>
        private void InitializeComponent()
        {
            grdFields = new DataGridView();
            colField = new DataGridViewTextBoxColumn();
            colDefaultValue = new DataGridViewTextBoxColumn();
            cmdOk = new Button();
            cmdCancel = new Button();
            ((System.ComponentModel.ISupportInitialize)grdFields).BeginInit();
            SuspendLayout();
            // 
            // grdFields
            // 
            grdFields.AllowUserToAddRows = false;
            grdFields.AllowUserToDeleteRows = false;
            grdFields.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            grdFields.Columns.AddRange(new DataGridViewColumn[] { colField, colDefaultValue });
            grdFields.Location = new Point(12, 12);
            grdFields.Name = "grdFields";
            grdFields.RowHeadersVisible = false;
            grdFields.Size = new Size(410, 258);
            grdFields.TabIndex = 0;
            // 
            // colField
            // 
            colField.HeaderText = "Field";
            colField.Name = "colField";
            colField.ReadOnly = true;
            colField.Width = 150;
            // 
            // colDefaultValue
            // 
            colDefaultValue.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colDefaultValue.HeaderText = "Default value";
            colDefaultValue.Name = "colDefaultValue";
            // 
            // cmdOk
            // 
            cmdOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cmdOk.DialogResult = DialogResult.OK;
            cmdOk.Location = new Point(266, 276);
            cmdOk.Name = "cmdOk";
            cmdOk.Size = new Size(75, 23);
            cmdOk.TabIndex = 1;
            cmdOk.Text = "OK";
            cmdOk.UseVisualStyleBackColor = true;
            cmdOk.Click += new EventHandler(cmdOk_Click);
            // 
            // cmdCancel
            // 
            cmdCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cmdCancel.DialogResult = DialogResult.Cancel;
            cmdCancel.Location = new Point(347, 276);
            cmdCancel.Name = "cmdCancel";
            cmdCancel.Size = new Size(75, 23);
            cmdCancel.TabIndex = 2;
            cmdCancel.Text = "Cancel";
            cmdCancel.UseVisualStyleBackColor = true;
            // 
            // WiDefaultValues
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cmdCancel;
            ClientSize = new Size(434, 311);
            Controls.Add(cmdCancel);
            Controls.Add(cmdOk);
            Controls.Add(grdFields);
            MinimizeBox = false;
            Name = "WiDefaultValues";
            ShowInTaskbar = false;
            Text = "Default field values";
            ((System.ComponentModel.ISupportInitialize)grdFields).EndInit();
            ResumeLayout(false);
        }
    }
}
