/*
 * Shows an image scaled to fit the control and lets the user zoom, pan, crop, draw red rectangles
 * and paint translucent highlighter strokes on it, then renders the result into a new bitmap.
 * Mouse down, move and up build a temporary shape in screen coordinates. On release, ScreenToImage
 * converts that shape to image pixels before it is stored, so stored markings follow later zoom
 * and scroll changes. OnPaint maps image to screen by scaling with ScalingFactor times ZoomFactor
 * and shifting by the scroll offset, while GetModifiedImage reuses DrawImageAndMarkings with only
 * a crop shift. ScalingFactor is refreshed lazily in OnPaint after the image or the control size
 * changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace EVRITOR.SimpleImageEditControl
{
    public class SimpleImageEditSurface : UserControl
    {
        /// <summary>
        /// Marking held in image pixel coordinates and drawn with a fresh pen of its colour at each
        /// render.
        /// </summary>
        private class DrawnRectangle
        {
            public Color Color;
            public Rectangle Coordinates;

            public DrawnRectangle(Color c, Rectangle r)
            {
                Color = c;
                Coordinates = r;
            }
        }

        public delegate void ZoomChangedDelegate(object sender, int newLevel);
        /// <summary>
        /// Raised by the ZoomFactor setter with the new level after the offset is recentred; it is
        /// not raised while no image is set.
        /// </summary>
        public event ZoomChangedDelegate ZoomChanged;

        public const int MAX_ZOOM = 16;

        public const int MIN_ZOOM = 1;
        /// <summary>
        /// Chooses what a press, drag or click does; it is set through CurrentMode, which also
        /// picks the cursor.
        /// </summary>
        public enum Mode
        {
            DrawingRectangles,
            Scrolling,
            Cropping,
            FreeHandHighlighter,
            BoxHighlighter,
            Magnify
        }

        public const int HIGHLIGHTERPEN_SIZE = 15;

        /// <summary>
        /// Multiplies ScalingFactor; the ZoomFactor setter keeps it between MIN_ZOOM and MAX_ZOOM.
        /// </summary>
        private int m_ZoomFactor = 1;

        private Image m_Image;

        /// <summary>
        /// Crop area in image pixels; Rectangle.Empty means nothing is cropped, which is the value
        /// IsDirty, OnPaint and GetModifiedImage test for.
        /// </summary>
        private Rectangle m_Crop = Rectangle.Empty;

        /// <summary>
        /// Fit-to-control factor, zero until the first paint with an image computes it.
        /// </summary>
        private float m_ScalingFactor;

        private Mode m_Mode;

        private List<DrawnRectangle> m_DrawnRectangles =
            new List<DrawnRectangle>();

        /// <summary>
        /// Rubber-band rectangle in screen coordinates during a drag and Empty otherwise; Min and
        /// Abs keep its Width and Height non-negative.
        /// </summary>
        private Rectangle m_TempDrawingRect;

        /// <summary>
        /// Screen position of the image's top-left corner; the clamping code keeps both parts at or
        /// below zero.
        /// </summary>
        private Size m_ScrolledOffset;

        /// <summary>
        /// Set when the image or size changes. OnPaint then recomputes m_ScalingFactor.
        /// </summary>
        private bool m_InvalidScale;

        /// <summary>
        /// Press point in screen coordinates; in Scrolling mode the offset at press time is
        /// subtracted so OnMouseMove can get the new offset as pointer minus this value.
        /// </summary>
        private Point m_MouseDown;

        /// <summary>
        /// Finished strokes as polylines in image coordinates, each with at least two points
        /// because DrawLines needs two.
        /// </summary>
        private List<Point[]> m_Highlights = new List<Point[]>();
        /// <summary>
        /// True only between a mouse down with an image set and the next mouse up; it gates the
        /// work in OnMouseMove and OnMouseUp.
        /// </summary>
        private bool IsDrawing;

        /// <summary>
        /// Screen points of the stroke in progress; null outside a freehand drag, which OnPaint
        /// checks before drawing it.
        /// </summary>
        private List<Point> m_TempHighlightPoints;

        private readonly Color m_HighlighterColor;
        private readonly Pen m_HighlighterPen;
        private readonly SolidBrush m_CroppedOutBrush;
        private readonly Pen m_CroppedBorderPen;
        private readonly Cursor m_CropCursor;

        private IContainer components = null;
        private readonly Cursor m_MagnifyCursor;

        public SimpleImageEditSurface()
        {
            InitializeComponent();
            // Alpha 75 of 255 makes the yellow translucent, so the image stays visible under a
            // stroke.
            m_HighlighterColor = Color.FromArgb(75, 255, 255, 0);
            m_HighlighterPen = new Pen(m_HighlighterColor, HIGHLIGHTERPEN_SIZE);
            // Translucent gray laid over the part of the image outside the crop.
            m_CroppedOutBrush = new SolidBrush(Color.FromArgb(100, 100, 100, 100));
            m_CroppedBorderPen = Pens.Yellow;
            // Cursor(Type, string) reads a cursor embedded as a manifest resource scoped to this
            // type's namespace.
            m_CropCursor = new Cursor(
                GetType(), "CropCursor.cur");
            m_MagnifyCursor = new Cursor(
                GetType(), "Magnify.cur");
        }

        /// <summary>
        /// Shifts the offset so pt moves to the control's centre, then relies on the ZoomFactor
        /// setter keeping the centre fixed while zooming. For example, with width 400 and pt.X 300,
        /// offset.Width drops by 100 before the zoom.
        /// </summary>
        public void ZoomOnPoint(int magnification, Point pt)
        {
            m_ScrolledOffset.Width -= (pt.X - (ClientRectangle.Width / 2));
            m_ScrolledOffset.Height -= (pt.Y - (ClientRectangle.Height / 2));
            ZoomFactor = magnification;
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            // Left click doubles and right click halves the zoom around the pointer, so 4 becomes
            // 8 or 2; nothing happens at MAX_ZOOM or MIN_ZOOM respectively.
            if (CurrentMode == Mode.Magnify)
            {
                if (e.Button == MouseButtons.Left)
                {
                    if (ZoomFactor < MAX_ZOOM)
                        ZoomOnPoint(ZoomFactor * 2, e.Location);
                }
                else if (e.Button == MouseButtons.Right)
                {
                    if (ZoomFactor > MIN_ZOOM)
                        ZoomOnPoint(ZoomFactor / 2, e.Location);
                }
            }
            else if (CurrentMode == Mode.Cropping)
            {
                m_Crop = Rectangle.Empty;
                Invalidate();
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Nothing can be drawn, cropped or scrolled before an image is set.
            if (m_Image == null)
                return;
            // Capture keeps move and up events coming to this control if the pointer leaves it
            // mid-drag.
            Capture = true;
            m_MouseDown = e.Location;
            IsDrawing = true;
            if (CurrentMode == Mode.FreeHandHighlighter)
            {
                m_TempHighlightPoints = new List<Point>();
            }
            else if (CurrentMode == Mode.Scrolling)
            {
                // Each move then yields offset = pointer - m_MouseDown, which is the old offset
                // plus the distance dragged.
                m_MouseDown.X -= m_ScrolledOffset.Width;
                m_MouseDown.Y -= m_ScrolledOffset.Height;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Shapes are committed in image coordinates so they stay on the same pixels when zoom
            // or scroll changes later.
            if (IsDrawing)
            {
                if (CurrentMode == Mode.DrawingRectangles)
                {
                    m_DrawnRectangles.Add(
                        new DrawnRectangle(Color.Red, ScreenToImage(m_TempDrawingRect)));
                }
                else if (CurrentMode == Mode.Cropping)
                {
                    m_Crop = ScreenToImage(m_TempDrawingRect);
                    // A plain click drags nothing, and no bitmap can be cut to a zero size.
                    if (m_Crop.Width == 0 || m_Crop.Height == 0)
                        m_Crop = Rectangle.Empty;
                }
                else if (CurrentMode == Mode.FreeHandHighlighter)
                {
                    // A one-point stroke is dropped, since DrawLines needs at least two points.
                    if (m_TempHighlightPoints.Count > 1)
                    {
                        m_Highlights.Add(
                            ScreenToImage(m_TempHighlightPoints.ToArray()));
                    }
                }
            }

            // This reset runs on every release, even when no drag began, clearing the temporary
            // shapes so OnPaint stops drawing them.
            IsDrawing = false;
            Capture = false;
            m_TempDrawingRect = Rectangle.Empty;
            m_TempHighlightPoints = null;
            m_MouseDown = Point.Empty;
            Invalidate();
        }

        /// <summary>
        /// Inverse of the OnPaint transform: image = (screen - offset) / (ScalingFactor *
        /// ZoomFactor), truncated. E.g. scale 0.5 at zoom 4 with offset -100 maps screen x 300 to
        /// image x 200.
        /// </summary>
        private Rectangle ScreenToImage(Rectangle screen)
        {
            var inverseScale = 1 / ScalingFactor;
            inverseScale /= ZoomFactor;
            return new Rectangle(
                  (int)((screen.X - m_ScrolledOffset.Width) * inverseScale),
                  (int)((screen.Y - m_ScrolledOffset.Height) * inverseScale),
                  (int)((screen.Width) * inverseScale),
                  (int)((screen.Height) * inverseScale));
        }

        /// <summary>
        /// Converts like the rectangle overload but overwrites the array in place and returns it;
        /// OnMouseUp passes a ToArray copy, so the point list is untouched.
        /// </summary>
        private Point[] ScreenToImage(Point[] screen)
        {
            var inverseScale = 1 / ScalingFactor;
            inverseScale /= ZoomFactor;
            for (int i = 0; i < screen.Length; i++)
            {
                screen[i].X = (int)((screen[i].X - m_ScrolledOffset.Width) * inverseScale);
                screen[i].Y = (int)((screen[i].Y - m_ScrolledOffset.Height) * inverseScale);
            }
            return screen;
        }

        /// <summary>
        /// Image size after fit and zoom, which is image size times ScalingFactor times ZoomFactor;
        /// an 800x600 image at scale 0.5 and zoom 2 gives 800x600. It needs m_Image set.
        /// </summary>
        private Size ImageSizeInScreenUnits
        {
            get
            {
                var inverseScale = 1 / ScalingFactor;
                inverseScale /= ZoomFactor;

                return new Size((int)(m_Image.Width / inverseScale),
                    (int)(m_Image.Height / inverseScale));
            }
        }

        /// <summary>
        /// Keeps the offset between panel size minus content size and zero so no gap opens at the
        /// right or bottom, and pins an axis to zero when the content is smaller than the panel.
        /// For example, panel 400 with content 1000 turns offset -700 into -600, and content 300
        /// wide gives 0.
        /// </summary>
        private void AdjustOffsetToRemainOnScreen()
        {
            var contentSize = ImageSizeInScreenUnits;
            var panelSize = ClientRectangle;
            if (m_ScrolledOffset.Width > 0)
                m_ScrolledOffset.Width = 0;
            if (m_ScrolledOffset.Height > 0)
                m_ScrolledOffset.Height = 0;
            //Right hand boundary
            if (panelSize.Width - m_ScrolledOffset.Width > contentSize.Width)
                m_ScrolledOffset.Width = panelSize.Width - contentSize.Width;
            //bottom bottom boundary
            if (panelSize.Height - m_ScrolledOffset.Height > contentSize.Height)
                m_ScrolledOffset.Height = panelSize.Height - contentSize.Height;

            //Left hand boundary
            if (contentSize.Width < panelSize.Width)
                m_ScrolledOffset.Width = 0;
            //Top hand boundary
            if (contentSize.Height < panelSize.Height)
                m_ScrolledOffset.Height = 0;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (IsDrawing)
            {
                // The pointer is clamped to 0..imageSize; an 800-pixel image at scale 0.5 and zoom
                // 1 gives 400, so x 450 becomes 400.
                Size imageSize = ImageSizeInScreenUnits;
                if (CurrentMode == Mode.DrawingRectangles
                    || CurrentMode == Mode.Cropping)
                {
                    var newDrawingPoint = new Point(e.X, e.Y);
                    if (newDrawingPoint.X < 0)
                        newDrawingPoint.X = 0;
                    if (newDrawingPoint.X > imageSize.Width)
                        newDrawingPoint.X = imageSize.Width;
                    if (newDrawingPoint.Y < 0)
                        newDrawingPoint.Y = 0;
                    if (newDrawingPoint.Y > imageSize.Height)
                        newDrawingPoint.Y = imageSize.Height;
                    // Min and Abs normalise the rectangle whichever way the drag runs, so dragging
                    // from x 100 to 40 gives X 40 and Width 60.
                    m_TempDrawingRect = new Rectangle(
                        Math.Min(m_MouseDown.X, newDrawingPoint.X),
                        Math.Min(m_MouseDown.Y, newDrawingPoint.Y),
                        Math.Abs(m_MouseDown.X - newDrawingPoint.X),
                        Math.Abs(m_MouseDown.Y - newDrawingPoint.Y));
                }
                else if (CurrentMode == Mode.FreeHandHighlighter)
                {
                    m_TempHighlightPoints.Add(new Point(e.X, e.Y));
                }
                else if (CurrentMode == Mode.Scrolling)
                {
                    m_ScrolledOffset = new Size(e.Location.X - m_MouseDown.X, e.Location.Y - m_MouseDown.Y);
                    AdjustOffsetToRemainOnScreen();
                }
                Invalidate();
            }
        }


        /// <summary>
        /// Each mode gets its own cursor. A value with no case, BoxHighlighter among them, throws
        /// before m_Mode is assigned, so the previous mode stays.
        /// </summary>
        public Mode CurrentMode
        {
            get
            {
                return m_Mode;
            }
            set
            {
                switch (value)
                {
                    case Mode.DrawingRectangles:
                        Cursor = Cursors.Cross;
                        break;
                    case Mode.Scrolling:
                        Cursor = Cursors.Hand;
                        break;
                    case Mode.Cropping:
                        Cursor = m_CropCursor;
                        break;
                    case Mode.FreeHandHighlighter:
                        Cursor = Cursors.IBeam;
                        break;
                    case Mode.Magnify:
                        Cursor = m_MagnifyCursor;
                        break;
                    default:
                        throw new System.ArgumentException("Invalid mode value", "Mode");

                }
                m_Mode = value;
            }
        }

        /// <summary>
        /// Applies the same zero ceiling and right and bottom limits as
        /// AdjustOffsetToRemainOnScreen, without pinning a small image to zero.
        /// </summary>
        private Size ScrollOffset
        {
            get
            {
                return m_ScrolledOffset;
            }
            set
            {
                if (value.Width > 0)
                    value.Width = 0;
                if (value.Height > 0)
                    value.Height = 0;
                var imageSize = ImageSizeInScreenUnits;
                if (ClientRectangle.Width - value.Width > imageSize.Width)
                    value.Width = ClientRectangle.Width - imageSize.Width;
                if (ClientRectangle.Height - value.Height > imageSize.Height)
                    value.Height = ClientRectangle.Height - imageSize.Height;

                m_ScrolledOffset = value;
            }
        }

        /// <summary>
        /// Equals min(client width / image width, client height / image height), computed in
        /// OnPaint.
        /// </summary>
        public float ScalingFactor
        {
            get { return m_ScalingFactor; }
        }

        public int ZoomFactor
        {
            get
            {
                return m_ZoomFactor;
            }
            set
            {
                // Out-of-range values are rejected before any state changes.
                if (value > MAX_ZOOM || value < MIN_ZOOM)
                    throw new System.ArgumentOutOfRangeException("ZoomFactor");
                if (value != m_ZoomFactor)
                {
                    // Scaling the offset by the ratio keeps the image point at the top-left fixed,
                    // and subtracting middle then keeps the centre fixed. For example, width 400
                    // and zoom 1 to 2 from offset 0 gives ratio 2, middle 200 and offset -200, and
                    // screen x 200 still shows image x 200/ScalingFactor.
                    float ratio = (float)value / m_ZoomFactor;
                    m_ZoomFactor = value;
                    if (m_Image != null)
                    {
                        m_ScrolledOffset.Width = (int)(m_ScrolledOffset.Width * ratio);
                        m_ScrolledOffset.Height = (int)(m_ScrolledOffset.Height * ratio);
                        var middle = new Size();
                        middle.Width = (int)(((ClientRectangle.Width - (ClientRectangle.Width / ratio)) / 2) * ratio);
                        middle.Height = (int)(((ClientRectangle.Height - (ClientRectangle.Height / ratio)) / 2) * ratio);
                        if (ratio > 0)
                        {
                            m_ScrolledOffset -= middle;
                        }
                        else
                        {
                            m_ScrolledOffset += middle;
                        }
                        // Recentring can push the image past an edge, so the offset is clamped
                        // afterwards.
                        AdjustOffsetToRemainOnScreen();
                        Invalidate();
                        if (ZoomChanged != null)
                            ZoomChanged(this, value);
                    }
                }
            }
        }

        public Rectangle Crop
        {
            get
            {
                return m_Crop;
            }
            set
            {
                // The value is taken as image pixels without checks; Rectangle.Empty removes the
                // crop.
                m_Crop = value;
                Invalidate();
            }
        }

        public Image Image
        {
            get
            {
                return m_Image;
            }

            set
            {
                m_Image = value;
                // ScalingFactor keeps its old value until the next paint recomputes it.
                RecalculateScale();
                Invalidate();
            }
        }

        /// <summary>
        /// Only flags the scale; OnPaint recomputes it when it next runs with an image to measure.
        /// </summary>
        private void RecalculateScale()
        {
            m_InvalidScale = true;
        }

        /// <summary>
        /// Needs m_Image set. Returns a new bitmap, owned by the caller, the size of the crop or of
        /// the whole image when there is no crop, holding the image with all markings.
        /// </summary>
        public Image GetModifiedImage()
        {
            var img = new Bitmap(m_Image, m_Crop == Rectangle.Empty ? m_Image.Size : m_Crop.Size);
            using (var grfx = Graphics.FromImage(img))
            {
                // Moving by the crop's negative corner puts that corner at the bitmap origin;
                // Empty's corner is 0,0, so with no crop nothing moves.
                grfx.TranslateTransform(-m_Crop.Left, -m_Crop.Top);
                DrawImageAndMarkings(grfx);
            }
            return img;
        }

        /// <summary>
        /// Draws in image pixel units and leaves placement to the caller's transform; the
        /// highlighter's width of 15 is in image pixels too, so strokes grow with zoom.
        /// </summary>
        private void DrawImageAndMarkings(Graphics grfx)
        {
            grfx.DrawImageUnscaledAndClipped(m_Image, new Rectangle(0, 0, m_Image.Width, m_Image.Height));
            foreach (DrawnRectangle r in m_DrawnRectangles)
            {
                using (var pen = new Pen(r.Color))
                {
                    grfx.DrawRectangle(pen, r.Coordinates);
                }
            }
            foreach (var pts in m_Highlights)
            {
                grfx.DrawLines(m_HighlighterPen, pts);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (m_Image != null)
            {
                if (m_InvalidScale)
                {
                    // A 1000x500 image in a 400x400 client gives min(0.4, 0.8) = 0.4, so the whole
                    // image fits.
                    var actualSize = m_Image.Size;
                    // The image is drawn one unit per pixel whatever its DPI, so the fit uses the
                    // pixel size.
                    //Just use the smartest scale
                    float widthrelativeScale = (float)ClientRectangle.Width / actualSize.Width;
                    float heightrelativeScale = (float)ClientRectangle.Height / actualSize.Height;
                    m_ScalingFactor = Math.Min(widthrelativeScale, heightrelativeScale);
                    m_InvalidScale = false;
                }

                //Scale control
                var scale = ScalingFactor * ZoomFactor;
                // With the default prepend order the scale applies first, so screen = image *
                // scale + offset, which ScreenToImage inverts.
                e.Graphics.TranslateTransform(m_ScrolledOffset.Width, m_ScrolledOffset.Height);
                e.Graphics.ScaleTransform(scale, scale);
                DrawImageAndMarkings(e.Graphics);
                if (m_Crop != Rectangle.Empty)
                {
                    // The whole image minus the crop, so only the part to be cut away is shaded.
                    var croppedOutRegion = new Region(new Rectangle(0, 0, m_Image.Width, m_Image.Height));
                    croppedOutRegion.Exclude(m_Crop);
                    e.Graphics.FillRegion(m_CroppedOutBrush, croppedOutRegion);
                    croppedOutRegion.Dispose();
                    e.Graphics.DrawRectangle(m_CroppedBorderPen, m_Crop);
                }
                if (m_TempHighlightPoints != null && (m_TempHighlightPoints.Count > 1))
                {
                    // Temporary shapes are in screen coordinates, so the transform is reset before
                    // drawing them, which is why they are drawn last.
                    e.Graphics.ResetTransform();
                    float inverseScale = 1 / ScalingFactor;
                    inverseScale /= ZoomFactor;
                    // Width 15 times the total scale makes the preview match the committed stroke,
                    // which is 15 image pixels drawn under that scale; scale 0.5 at zoom 2 gives
                    // 15.
                    using (var pen = new Pen(m_HighlighterColor, HIGHLIGHTERPEN_SIZE / inverseScale))
                    {
                        e.Graphics.DrawLines(pen, m_TempHighlightPoints.ToArray());
                    }
                }
                if (m_TempDrawingRect != Rectangle.Empty)
                {
                    e.Graphics.ResetTransform();
                    e.Graphics.DrawRectangle(Pens.Purple, m_TempDrawingRect);
                }
            }
        }

        protected override void OnSizeChanged(System.EventArgs e)
        {
            base.OnSizeChanged(e);
            // With no image there is no scale or content size to recompute against.
            if (m_Image != null)
            {
                RecalculateScale();
                AdjustOffsetToRemainOnScreen();
                Invalidate();
            }
        }

        /// <summary>
        /// True once any crop, rectangle or highlight exists.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return (m_Crop != Rectangle.Empty)
                    || (m_DrawnRectangles.Count > 0)
                    || m_Highlights.Count > 0;
            }
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The pen, brush and two cursors were created in the constructor and belong to this
            // control.
            if (disposing)
            {
                // m_CroppedBorderPen is a shared system pen, so it is not disposed here.
                m_HighlighterPen.Dispose();
                m_CroppedOutBrush.Dispose();
                m_CropCursor.Dispose();
                m_MagnifyCursor.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// DoubleBuffered avoids flicker from the Invalidate that each mouse move triggers during a
        /// drag.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SimpleImageEditSurface
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.ControlDark;
            this.DoubleBuffered = true;
            this.Name = "SimpleImageEditSurface";
            this.Size = new System.Drawing.Size(325, 285);
            this.ResumeLayout(false);

        }
    }
}
