using System.Drawing;
using System.Windows.Forms;
using EVRITOR.SimpleImageEditControl;

namespace IEeee
{
    /// <summary>
    /// Lets the user mark up or crop the screenshot; the caller reads the result after OK
    /// </summary>
    public class ImageModifier : Form
    {
        private SimpleImageEditControl simpleImageEditControl1;
        private Button cmdOk;
        private Button cmdCancel;

        /// <summary>Creates the dialog editing image, which the caller keeps and disposes</summary>
        public ImageModifier(Image image)
        {
            InitializeComponent();
            simpleImageEditControl1.Image = image;
        }

        /// <summary>True once anything is drawn on the image or it is cropped</summary>
        public bool HasImageChanged
        {
            get
            {
                return simpleImageEditControl1.HasImageChanged;
            }
        }

        /// <summary>A new image with the markings and the crop applied; the caller disposes it</summary>
        public Image GetModifiedImage()
        {
            return simpleImageEditControl1.GetModifiedImage();
        }

        /// <summary>
        /// Create and lay out the controls of the form
        /// </summary>
        private void InitializeComponent()
        {
            simpleImageEditControl1 = new SimpleImageEditControl();
            cmdOk = new Button();
            cmdCancel = new Button();
            SuspendLayout();
            // 
            // simpleImageEditControl1
            // 
            simpleImageEditControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            simpleImageEditControl1.Location = new Point(12, 12);
            simpleImageEditControl1.Name = "simpleImageEditControl1";
            simpleImageEditControl1.Size = new Size(660, 409);
            simpleImageEditControl1.TabIndex = 0;
            // 
            // cmdOk
            // 
            cmdOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cmdOk.DialogResult = DialogResult.OK;
            cmdOk.Location = new Point(516, 427);
            cmdOk.Name = "cmdOk";
            cmdOk.Size = new Size(75, 23);
            cmdOk.TabIndex = 1;
            cmdOk.Text = "OK";
            cmdOk.UseVisualStyleBackColor = true;
            // 
            // cmdCancel
            // 
            cmdCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cmdCancel.DialogResult = DialogResult.Cancel;
            cmdCancel.Location = new Point(597, 427);
            cmdCancel.Name = "cmdCancel";
            cmdCancel.Size = new Size(75, 23);
            cmdCancel.TabIndex = 2;
            cmdCancel.Text = "Cancel";
            cmdCancel.UseVisualStyleBackColor = true;
            // 
            // ImageModifier
            // 
            AcceptButton = cmdOk;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cmdCancel;
            ClientSize = new Size(684, 462);
            Controls.Add(cmdCancel);
            Controls.Add(cmdOk);
            Controls.Add(simpleImageEditControl1);
            MinimizeBox = false;
            Name = "ImageModifier";
            ShowInTaskbar = false;
            Text = "Edit screenshot";
            ResumeLayout(false);
        }
    }
}
