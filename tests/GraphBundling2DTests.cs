/*
 * Exercises the CPU bundling form through its buttons and checkbox, reaching its private dataset
 * by reflection and checking both the polyline data and the painted picture. Painting happens off
 * screen: the picture box's OnPaint is called into a bitmap, and pixels of one colour are counted.
 * Spread measures how far apart the polylines lie near their crossing, so one bundling pass can be
 * compared with twenty. Each test creates, shows and disposes its own form.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GraphBundling2D;
using Xunit;

// Windows Forms and OpenGL want one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class GraphBundling2DTests
    {
        /// <summary>
        /// Reads the form's private dataSet field. The bundle test takes it before the click and
        /// reads both trajectory sets from it afterwards.
        /// </summary>
        static Database Data(Bundling2DForm form)
        {
            return (Database)typeof(Bundling2DForm).GetField("dataSet", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Controls[name] searches only the form's direct children, so a button placed inside a
        /// panel would not be found.
        /// </summary>
        static void Click(Form form, string button)
        {
            ((Button)form.Controls[button]).PerformClick();
        }

        /// <summary>Paints the picture box as Windows Forms does and counts the pixels of the given colour.</summary>
        static int PaintedPixels(Form form, Color color)
        {
            // The bitmap matches the box's size, so every client pixel is painted and counted.
            Control box = form.Controls["PictureBoxBundling"];
            using (Bitmap bmp = new Bitmap(box.Width, box.Height))
            {
                // A MethodInfo taken from Control still dispatches virtually, so the box's own
                // OnPaint override and its Paint handlers draw into the bitmap instead of the
                // screen.
                using (Graphics g = Graphics.FromImage(bmp))
                    typeof(Control).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(box, new object[] { new PaintEventArgs(g, box.ClientRectangle) });
                int count = 0;
                // Colours are compared as exact ARGB values, so anti-aliased pixels of a slightly
                // different shade are not counted.
                for (int x = 0; x < bmp.Width; x++)
                    for (int y = 0; y < bmp.Height; y++)
                        if (bmp.GetPixel(x, y).ToArgb() == color.ToArgb())
                            count++;
                return count;
            }
        }

        /// <summary>
        /// How far apart the polylines lie just below and just above their crossing: the sum of the
        /// widths they span at heights 0.4 and 0.6.
        /// </summary>
        static double Spread(Database db)
        {
            return new[] { 0.4, 0.6 }.Sum(y =>
            {
                double[] xs = db.getCurrentTraj().Select(line =>
                {
                    int k = 0;
                    // Advances to the first segment whose ends lie on opposite sides of y or touch
                    // it; the product of the two offsets is positive only when both ends are on
                    // the same side. For y = 0.4 and points at 0.3 and 0.5, (-0.1)(0.1) = -0.01
                    // stops the loop. Every line must cross y, or k runs past the end.
                    while ((line[k].getY() - y) * (line[k + 1].getY() - y) > 0)
                        k++;
                    Vertex a = line[k], b = line[k + 1];
                    // Linear interpolation along the segment: with a = (0.2, 0.3), b = (0.4, 0.5)
                    // and y = 0.4, x = 0.2 + 0.1 * 0.2 / 0.2 = 0.3.
                    return a.getX() + (y - a.getY()) * (b.getX() - a.getX()) / (b.getY() - a.getY());
                }).ToArray();
                return xs.Max() - xs.Min();
            });
        }

        [Fact]
        public void StartPaintsTheNineTestPolylinesWithRedPoints()
        {
            using (Bundling2DForm form = new Bundling2DForm())
            {
                form.Show();
                Assert.Equal("KDE Bundling CPU - test dataset", form.Text);
                Assert.Equal(9, Data(form).getCurrentTraj().Length);
                // Black pixels come from the drawn lines and red ones from the points; each count
                // only needs to be above zero.
                Assert.True(PaintedPixels(form, Color.Black) > 0);
                Assert.True(PaintedPixels(form, Color.Red) > 0);
            }
        }

        [Fact]
        public void BundleResamplesKeepsEndsAndMovesInnerPoints()
        {
            using (Bundling2DForm form = new Bundling2DForm())
            {
                form.Show();
                Database db = Data(form);
                Click(form, "bundleButton");

                Vertex[][] original = db.getOriginalTraj(), current = db.getCurrentTraj();
                for (int i = 0; i < original.Length; i++)
                {
                    // Bundling resamples, so every polyline ends up with more vertices than it
                    // started with, while its two end vertices stay in place.
                    Assert.True(current[i].Length > original[i].Length);
                    Assert.True(current[i][0].Equals(original[i][0]));
                    Assert.True(current[i][current[i].Length - 1].Equals(original[i][original[i].Length - 1]));
                    // Inner points have left the straight line between the two ends.
                    Vertex a = original[i][0], b = original[i][original[i].Length - 1];
                    // The cross product of (b - a) and (v - a) is zero on the straight line
                    // between the ends; a vertex beyond 1e-6 counts as moved. The ends themselves
                    // are searched too, but they give zero.
                    Assert.Contains(current[i], v => Math.Abs((b.getX() - a.getX()) * (v.getY() - a.getY()) - (b.getY() - a.getY()) * (v.getX() - a.getX())) > 1e-6);
                }
            }
        }

        [Fact]
        public void BundleTwentyTimesDrawsTheLinesTogetherFurtherThanOnePass()
        {
            // Each measure comes from its own new form, so both start from the unbundled test
            // dataset.
            double once, twenty;
            using (Bundling2DForm form = new Bundling2DForm())
            {
                form.Show();
                Click(form, "bundleButton");
                once = Spread(Data(form));
            }
            using (Bundling2DForm form = new Bundling2DForm())
            {
                form.Show();
                Click(form, "Bundle20Button");
                twenty = Spread(Data(form));
            }
            // Twenty passes must shrink the spread below 60% of a single pass; the message shows
            // both values if this fails.
            Assert.True(twenty < 0.6 * once, twenty + " vs " + once);
        }

        [Fact]
        public void ShowPointsHidesAndShowsTheRedPoints()
        {
            using (Bundling2DForm form = new Bundling2DForm())
            {
                form.Show();
                CheckBox showPoints = (CheckBox)form.Controls["ShowPointscheckBox"];
                // Once the box is unchecked, the next paint must have no red pixel at all but
                // still black lines, and checking it again brings the red back.
                showPoints.Checked = false;
                Assert.Equal(0, PaintedPixels(form, Color.Red));
                Assert.True(PaintedPixels(form, Color.Black) > 0);
                showPoints.Checked = true;
                Assert.True(PaintedPixels(form, Color.Red) > 0);
            }
        }
    }
}
