/*
 * Wraps the edit surface with a toolbar, passing the image, the modified image and the dirty flag
 * straight through to it. Each tool button click goes through the Mode property, which switches
 * the surface and rechecks the buttons. Zoom flows both ways: the combo box selection sets the
 * surface zoom, and the surface's ZoomChanged event, raised after a magnifier click, moves the
 * selection back. The loop ends after one round because the surface raises ZoomChanged only when
 * an image is set and the zoom actually changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EVRITOR.SimpleImageEditControl
{
    /// <summary>
    /// Toolbar plus edit surface. This class keeps the tool buttons and the zoom list in step with
    /// the surface.
    /// </summary>
    public class SimpleImageEditControl : UserControl
    {
        /// <summary>
        /// Setting a new image makes the surface recompute its fit scale at the next paint, but
        /// rectangles, highlights and the crop already drawn are kept in image pixels.
        /// </summary>
        public Image Image
        {
            get
            {
                return simpleImageEditSurface1.Image;
            }
            set
            {
                simpleImageEditSurface1.Image = value;
            }
        }

        private ToolStripButton cmdDrawRectangle;
        private ToolStripButton cmdHighlighter;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton cmdCrop;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton cmdMagnify;
        private ToolStripButton cmdHand;
        private ToolStripComboBox cmdZoom;
        private ToolStrip toolStrip1;
        private SimpleImageEditSurface simpleImageEditSurface1;
        private IContainer components = null;

        public SimpleImageEditControl()
        {
            InitializeComponent();
            // Index 0 is 1x. The resulting SelectedIndexChanged sets zoom 1, which the surface
            // ignores as unchanged.
            cmdZoom.SelectedIndex = 0;
        }

        /// <summary>
        /// Returns a new bitmap built by the surface, cut to the crop if one is set and with all
        /// markings drawn in; the caller owns and disposes it.
        /// </summary>
        public Image GetModifiedImage()
        {
            return simpleImageEditSurface1.GetModifiedImage();
        }

        /// <summary>
        /// True while a crop, rectangle or highlight exists, so a surface click in cropping mode
        /// that clears the crop can turn it back to false.
        /// </summary>
        public bool HasImageChanged
        {
            get
            {
                return simpleImageEditSurface1.IsDirty;
            }
        }

        /// <summary>
        /// Assigning BoxHighlighter throws inside the surface before any button's Checked state is
        /// touched, so the toolbar stays as it was.
        /// </summary>
        public SimpleImageEditSurface.Mode Mode
        {
            get
            {
                return simpleImageEditSurface1.CurrentMode;
            }
            set
            {
                // Setting every button leaves only the active tool checked, whatever CheckOnClick
                // toggled.
                simpleImageEditSurface1.CurrentMode = value;
                cmdHighlighter.Checked =
                    value == SimpleImageEditSurface.Mode.FreeHandHighlighter;
                cmdCrop.Checked = value == SimpleImageEditSurface.Mode.Cropping;
                cmdMagnify.Checked = value == SimpleImageEditSurface.Mode.Magnify;
                cmdDrawRectangle.Checked =
                    value == SimpleImageEditSurface.Mode.DrawingRectangles;
                cmdHand.Checked =
                    value == SimpleImageEditSurface.Mode.Scrolling;
            }
        }

        /// <summary>
        /// Clicking the active tool again keeps it selected, because the Mode setter reassigns the
        /// same mode and rechecks the button.
        /// </summary>
        private void cmdMagnify_Click(object sender, EventArgs e)
        {
            Mode = SimpleImageEditSurface.Mode.Magnify;
        }

        private void cmdCrop_Click(object sender, EventArgs e)
        {
            Mode = SimpleImageEditSurface.Mode.Cropping;
        }

        private void cmdHighlighter_Click(object sender, EventArgs e)
        {
            Mode = SimpleImageEditSurface.Mode.FreeHandHighlighter;
        }

        private void cmdHand_Click(object sender, EventArgs e)
        {
            Mode = SimpleImageEditSurface.Mode.Scrolling;
        }

        private void cmdDrawRectangle_Click(object sender, EventArgs e)
        {
            Mode = SimpleImageEditSurface.Mode.DrawingRectangles;
        }

        private void cmdZoom_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index i selects zoom 2^i, so the five entries give 1, 2, 4, 8 and 16, matching
            // MIN_ZOOM and MAX_ZOOM.
            simpleImageEditSurface1.ZoomFactor = 1 << cmdZoom.SelectedIndex;
        }

        /// <summary>
        /// Runs only when the surface's zoom actually changed and an image is set.
        /// </summary>
        private void simpleImageEditSurface1_ZoomChanged(object sender, int newLevel)
        {
            // Skips changes the combo box itself caused. Otherwise the zoom came from the
            // magnifier, and the list must follow.
            int prior = 1 << cmdZoom.SelectedIndex;
            if(prior != newLevel)
            {
                for (int i = 0; i < cmdZoom.Items.Count; i++)
                {
                    // True for the highest power of two not above newLevel, e.g. 8 >> 3 == 1
                    // selects "8 x Zoom". Setting it fires SelectedIndexChanged with the same
                    // zoom, which the surface ignores.
                    if ((newLevel >> i) == 1)
                    {
                        cmdZoom.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The surface and toolbar are child controls, so the base Dispose disposes them along
            // with this control.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// cmdDrawRectangle, unlike the other tool buttons, does not set CheckOnClick, so its check
        /// mark comes only from the Mode setter; the surface starts in DrawingRectangles mode at
        /// zoom 1.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SimpleImageEditControl));
            this.cmdDrawRectangle = new System.Windows.Forms.ToolStripButton();
            this.cmdHighlighter = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdCrop = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdMagnify = new System.Windows.Forms.ToolStripButton();
            this.cmdHand = new System.Windows.Forms.ToolStripButton();
            this.cmdZoom = new System.Windows.Forms.ToolStripComboBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.simpleImageEditSurface1 = new EVRITOR.SimpleImageEditControl.SimpleImageEditSurface();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmdDrawRectangle
            // 
            this.cmdDrawRectangle.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdDrawRectangle.Image = ((System.Drawing.Image)(resources.GetObject("cmdDrawRectangle.Image")));
            this.cmdDrawRectangle.ImageTransparentColor = System.Drawing.Color.White;
            this.cmdDrawRectangle.Name = "cmdDrawRectangle";
            this.cmdDrawRectangle.Size = new System.Drawing.Size(23, 22);
            this.cmdDrawRectangle.Text = "Draw Rectangles";
            this.cmdDrawRectangle.Click += new System.EventHandler(this.cmdDrawRectangle_Click);
            // 
            // cmdHighlighter
            // 
            this.cmdHighlighter.CheckOnClick = true;
            this.cmdHighlighter.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdHighlighter.Image = ((System.Drawing.Image)(resources.GetObject("cmdHighlighter.Image")));
            this.cmdHighlighter.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdHighlighter.Name = "cmdHighlighter";
            this.cmdHighlighter.Size = new System.Drawing.Size(23, 22);
            this.cmdHighlighter.Text = "Freehand Highlighter";
            this.cmdHighlighter.Click += new System.EventHandler(this.cmdHighlighter_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // cmdCrop
            // 
            this.cmdCrop.CheckOnClick = true;
            this.cmdCrop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdCrop.Image = ((System.Drawing.Image)(resources.GetObject("cmdCrop.Image")));
            this.cmdCrop.ImageTransparentColor = System.Drawing.Color.White;
            this.cmdCrop.Name = "cmdCrop";
            this.cmdCrop.Size = new System.Drawing.Size(23, 22);
            this.cmdCrop.Text = "Crop Image";
            this.cmdCrop.Click += new System.EventHandler(this.cmdCrop_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // cmdMagnify
            // 
            this.cmdMagnify.CheckOnClick = true;
            this.cmdMagnify.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdMagnify.Image = ((System.Drawing.Image)(resources.GetObject("cmdMagnify.Image")));
            this.cmdMagnify.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdMagnify.Name = "cmdMagnify";
            this.cmdMagnify.Size = new System.Drawing.Size(23, 22);
            this.cmdMagnify.Text = "Magnifier";
            this.cmdMagnify.ToolTipText = "Magnifier (Left click Zoom In, Right click Zoom Out)";
            this.cmdMagnify.Click += new System.EventHandler(this.cmdMagnify_Click);
            // 
            // cmdHand
            // 
            this.cmdHand.CheckOnClick = true;
            this.cmdHand.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdHand.Image = ((System.Drawing.Image)(resources.GetObject("cmdHand.Image")));
            this.cmdHand.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdHand.Name = "cmdHand";
            this.cmdHand.Size = new System.Drawing.Size(23, 22);
            this.cmdHand.Text = "Scrolling tool";
            this.cmdHand.Click += new System.EventHandler(this.cmdHand_Click);
            // 
            // cmdZoom
            // 
            this.cmdZoom.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmdZoom.Items.AddRange(new object[] {
            "1 x Zoom",
            "2 x Zoom",
            "4 x Zoom",
            "8 x Zoom",
            "16 x Zoom"});
            this.cmdZoom.Name = "cmdZoom";
            this.cmdZoom.Size = new System.Drawing.Size(75, 25);
            this.cmdZoom.ToolTipText = "Maginification level";
            this.cmdZoom.SelectedIndexChanged += new System.EventHandler(this.cmdZoom_SelectedIndexChanged);
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripMargin = new System.Windows.Forms.Padding(0);
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdDrawRectangle,
            this.cmdHighlighter,
            this.toolStripSeparator1,
            this.cmdCrop,
            this.toolStripSeparator2,
            this.cmdMagnify,
            this.cmdHand,
            this.cmdZoom});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(458, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // simpleImageEditSurface1
            // 
            this.simpleImageEditSurface1.AutoScroll = true;
            this.simpleImageEditSurface1.BackColor = System.Drawing.SystemColors.ControlDark;
            this.simpleImageEditSurface1.Crop = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.simpleImageEditSurface1.CurrentMode = EVRITOR.SimpleImageEditControl.SimpleImageEditSurface.Mode.DrawingRectangles;
            this.simpleImageEditSurface1.Cursor = System.Windows.Forms.Cursors.Cross;
            this.simpleImageEditSurface1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.simpleImageEditSurface1.Image = null;
            this.simpleImageEditSurface1.Location = new System.Drawing.Point(0, 25);
            this.simpleImageEditSurface1.Name = "simpleImageEditSurface1";
            this.simpleImageEditSurface1.Size = new System.Drawing.Size(458, 310);
            this.simpleImageEditSurface1.TabIndex = 1;
            this.simpleImageEditSurface1.ZoomFactor = 1;
            this.simpleImageEditSurface1.ZoomChanged += new EVRITOR.SimpleImageEditControl.SimpleImageEditSurface.ZoomChangedDelegate(this.simpleImageEditSurface1_ZoomChanged);
            // 
            // SimpleImageEditControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.Controls.Add(this.simpleImageEditSurface1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "SimpleImageEditControl";
            this.Size = new System.Drawing.Size(458, 335);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
