using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// Windows Forms under Mono wants one UI thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IEeee.Tests
{
    /// <summary>
    /// Drives forms the way a user does: raises a control's mouse events in the order Windows
    /// sends them, pumps the message loop, and answers modal dialogs as they open.
    /// </summary>
    internal static class Ui
    {
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        private static void Raise(Control control, string handler, MouseButtons button, Point location)
        {
            typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(control, new object[] { new MouseEventArgs(button, 1, location.X, location.Y, 0) });
        }

        /// <summary>Press at from, move through the points, release at the last one.</summary>
        public static void Drag(Control control, MouseButtons button, Point from, params Point[] moves)
        {
            Raise(control, "OnMouseDown", button, from);
            Point at = from;
            foreach (Point move in moves)
            {
                Raise(control, "OnMouseMove", button, move);
                at = move;
            }
            // Windows raises the click before the release, after a drag too.
            Raise(control, "OnMouseClick", button, at);
            Raise(control, "OnMouseUp", button, at);
        }

        public static void Click(Control control, MouseButtons button, Point at)
        {
            Drag(control, button, at);
        }

        public static int CountPixels(Image image, Func<Color, bool> match)
        {
            int count = 0;
            Bitmap bitmap = (Bitmap)image;
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = 0; y < bitmap.Height; y++)
                    if (match(bitmap.GetPixel(x, y)))
                        count++;
            return count;
        }

        /// <summary>Pumps messages until the condition holds; fails after ten seconds.</summary>
        public static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < 10, "timed out");
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>Runs answer on the first modal dialog of type T that opens, from within its modal loop.</summary>
        public static void WhenShown<T>(Action<T> answer) where T : Form
        {
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form is T && form.Modal)
                    {
                        timer.Dispose();
                        answer((T)form);
                        return;
                    }
                }
            };
            timer.Start();
        }
    }
}
