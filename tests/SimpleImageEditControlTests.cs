/*
 * Exercises the image editor in a shown 500x300 form, with a white 400x200 bitmap loaded into it.
 * Each test gets a fresh form, editor and image, disposed afterwards through IDisposable. Tests
 * act on the private drawing surface with the Ui helper's synthetic mouse events, then check
 * HasImageChanged, the modified image's pixels or size, and the surface's zoom, crop, scaling and
 * scroll values. The zoom list is reached through its private combo box, so list and surface zoom
 * can be checked against each other.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EVRITOR.SimpleImageEditControl;
using Xunit;

namespace IEeee.Tests
{
    /// <summary>The image editor held in a shown form, as the add-in's dialog holds it.</summary>
    public class SimpleImageEditControlTests : IDisposable
    {
        private readonly Form m_Form = new Form();
        private readonly SimpleImageEditControl m_Editor = new SimpleImageEditControl();
        private readonly SimpleImageEditSurface m_Surface;

        public SimpleImageEditControlTests()
        {
            Bitmap image = new Bitmap(400, 200);
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(Color.White);
            }
            m_Form.ClientSize = new Size(500, 300);
            m_Editor.Dock = DockStyle.Fill;
            m_Form.Controls.Add(m_Editor);
            m_Editor.Image = image;
            m_Form.Show();
            // The surface is only reachable through the editor's private field.
            m_Surface = Ui.Field<SimpleImageEditSurface>(m_Editor, "simpleImageEditSurface1");
            // Refresh makes the surface repaint once before a test reads its values.
            m_Surface.Refresh();
        }

        public void Dispose()
        {
            m_Form.Dispose();
        }

        /// <summary>
        /// In these tests list indexes 1, 2 and 3 go with zoom factors 2, 4 and 8.
        /// </summary>
        private int ZoomListIndex
        {
            get { return Ui.Field<ToolStripComboBox>(m_Editor, "cmdZoom").SelectedIndex; }
            set { Ui.Field<ToolStripComboBox>(m_Editor, "cmdZoom").SelectedIndex = value; }
        }

        [Fact]
        public void DraggedRectangleMarksTheImageInRed()
        {
            Assert.False(m_Editor.HasImageChanged);
            // The default mode draws a rectangle; more than 100 pure red pixels shows the outline
            // reached the image.
            Ui.Drag(m_Surface, MouseButtons.Left, new Point(20, 20), new Point(60, 40), new Point(120, 90));

            Assert.True(m_Editor.HasImageChanged);
            using (Image modified = m_Editor.GetModifiedImage())
            {
                Assert.True(Ui.CountPixels(modified, c => c.R == 255 && c.G == 0 && c.B == 0) > 100);
            }
        }

        [Fact]
        public void CropSetsTheImageSizeAndAClickClearsIt()
        {
            m_Editor.Mode = SimpleImageEditSurface.Mode.Cropping;
            // The drag runs right to left and downward, so the crop must still come out with a
            // positive size; the bounds are loose because control points are scaled to image
            // pixels.
            Ui.Drag(m_Surface, MouseButtons.Left, new Point(100, 20), new Point(10, 80));

            Rectangle crop = m_Surface.Crop;
            Assert.True(crop.Width > 50 && crop.Height > 40);
            using (Image modified = m_Editor.GetModifiedImage())
            {
                Assert.Equal(crop.Size, modified.Size);
            }

            // A plain click in crop mode drops the crop, leaving the image unchanged.
            Ui.Click(m_Surface, MouseButtons.Left, new Point(50, 50));
            Assert.False(m_Editor.HasImageChanged);
            // In a scrolled view too.
            ZoomListIndex = 2;
            Ui.Click(m_Surface, MouseButtons.Left, new Point(50, 50));
            Assert.False(m_Editor.HasImageChanged);
            using (Image modified = m_Editor.GetModifiedImage())
            {
                Assert.Equal(new Size(400, 200), modified.Size);
            }
        }

        [Fact]
        public void ImageIsFittedToTheControlWhateverItsResolution()
        {
            // The 300 dpi resolution must not change the fit, which uses pixel counts only.
            Bitmap scan = new Bitmap(400, 200);
            scan.SetResolution(300, 300);
            m_Editor.Image = scan;
            m_Surface.Refresh();

            Size client = m_Surface.ClientSize;
            // Example: a 500x275 client gives min(1.25, 1.375), so 1.25.
            Assert.Equal(Math.Min(client.Width / 400f, client.Height / 200f), m_Surface.ScalingFactor);
        }

        [Fact]
        public void FreehandStrokeIsKept()
        {
            m_Editor.Mode = SimpleImageEditSurface.Mode.FreeHandHighlighter;
            Ui.Drag(m_Surface, MouseButtons.Left, new Point(30, 30), new Point(40, 30), new Point(80, 35), new Point(150, 40));

            Assert.True(m_Editor.HasImageChanged);
            using (Image modified = m_Editor.GetModifiedImage())
            {
                // Bright red and green with lower blue picks out the highlighter's yellowish
                // stroke.
                Assert.True(Ui.CountPixels(modified, c => c.R > 240 && c.G > 240 && c.B < 220) > 100);
            }
        }

        [Fact]
        public void MagnifierZoomsInAndOutAndTheZoomListFollows()
        {
            m_Editor.Mode = SimpleImageEditSurface.Mode.Magnify;
            // Each left click doubles the zoom, so two clicks take it to 4.
            Ui.Click(m_Surface, MouseButtons.Left, new Point(100, 100));
            Ui.Click(m_Surface, MouseButtons.Left, new Point(100, 100));
            Assert.Equal(4, m_Surface.ZoomFactor);
            Assert.Equal(2, ZoomListIndex);

            // A right click halves the zoom, and the list moves back by one.
            Ui.Click(m_Surface, MouseButtons.Right, new Point(100, 100));
            Assert.Equal(2, m_Surface.ZoomFactor);
            Assert.Equal(1, ZoomListIndex);
            // Zooming alone does not count as an edit.
            Assert.False(m_Editor.HasImageChanged);
        }

        [Fact]
        public void ZoomListSetsTheSurfaceZoom()
        {
            ZoomListIndex = 3;
            Assert.Equal(8, m_Surface.ZoomFactor);
        }

        [Fact]
        public void HandDragsTheViewAndStaysOnTheImage()
        {
            ZoomListIndex = 2;
            m_Editor.Mode = SimpleImageEditSurface.Mode.Scrolling;
            Size before = Ui.Field<Size>(m_Surface, "m_ScrolledOffset");

            // Moving 30 left and 10 up lowers the offset by exactly that amount.
            Ui.Drag(m_Surface, MouseButtons.Left, new Point(200, 100), new Point(170, 90));
            Assert.Equal(before - new Size(30, 10), Ui.Field<Size>(m_Surface, "m_ScrolledOffset"));

            // A drag far down and right is clamped, leaving the offset at zero.
            Ui.Drag(m_Surface, MouseButtons.Left, new Point(200, 100), new Point(5000, 5000));
            Assert.Equal(Size.Empty, Ui.Field<Size>(m_Surface, "m_ScrolledOffset"));
        }

        [Fact]
        public void OutOfRangeZoomAndBoxHighlighterAreRefused()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => m_Surface.ZoomFactor = SimpleImageEditSurface.MIN_ZOOM - 1);
            Assert.Throws<ArgumentOutOfRangeException>(() => m_Surface.ZoomFactor = SimpleImageEditSurface.MAX_ZOOM + 1);

            m_Editor.Mode = SimpleImageEditSurface.Mode.Cropping;
            // The refusal names Mode as its parameter and leaves the mode as it was.
            ArgumentException refused = Assert.Throws<ArgumentException>(() => m_Editor.Mode = SimpleImageEditSurface.Mode.BoxHighlighter);
            Assert.Equal("Mode", refused.ParamName);
            Assert.Equal(SimpleImageEditSurface.Mode.Cropping, m_Editor.Mode);
        }

        [Fact]
        public void DragBeforeAnyImageMarksNothing()
        {
            m_Editor.Image = null;
            // With no image the drag changes nothing.
            Ui.Drag(m_Surface, MouseButtons.Left, new Point(20, 20), new Point(60, 40));
            Assert.False(m_Editor.HasImageChanged);
        }
    }
}
