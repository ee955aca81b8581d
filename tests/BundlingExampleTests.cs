/*
 * Drives the two bundling forms through reflection on their private members and checks what they
 * produce. The first test shows the KDE bundling form, reads its original and bundled trail
 * arrays, and compares them with a freshly built test dataset. The second clicks the bundle button
 * of Form1, then reads the bundled records and the rendered pixels of its bundled-graph view. Both
 * tests show the form first, since GLControl creates and loads its OpenGL context when its handle
 * is created.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BundlingExample;
using KDEBundling;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Xunit;
using Record = KDEBundling.Record;

namespace Tests
{
    public class BundlingExampleTests
    {
        /// <summary>
        /// Looks up a private instance field by name and casts it to a jagged array of records; a
        /// misspelt name makes GetField return null, and the GetValue call then throws.
        /// </summary>
        static Record[][] Graph(KDEBundlingForm form, string name)
        {
            return (Record[][])typeof(KDEBundlingForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void StartBundlesTheTenTrailFanKeepingEndsAndTheOriginal()
        {
            using (KDEBundlingForm form = new KDEBundlingForm())
            {
                form.Show();
                Assert.Equal("KDE Bundling example", form.Text);
                Record[][] original = Graph(form, "OriginalGraph"), bundled = Graph(form, "BundledGraph");
                // Invokes the form's private dataset builder again, so the shown original can be
                // compared point by point with an untouched copy.
                Record[][] fresh = (Record[][])typeof(KDEBundlingForm).GetMethod("CreateTestDataset", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);

                // Anonymous types compare by value, so only X and Y are checked, and the trails
                // and points must come in the same order.
                Assert.Equal(fresh.SelectMany(t => t).Select(r => new { r.X, r.Y }), original.SelectMany(t => t).Select(r => new { r.X, r.Y }));
                // The loop reads index 9 of each original trail as its far end, so each of the ten
                // trails must have ten points.
                Assert.Equal(10, bundled.Length);
                for (int i = 0; i < 10; i++)
                {
                    Assert.Equal(new[] { original[i][0].X, original[i][0].Y, original[i][9].X, original[i][9].Y },
                        new[] { bundled[i][0].X, bundled[i][0].Y, bundled[i].Last().X, bundled[i].Last().Y });
                    // Inner points have moved off the straight original line through the two ends.
                    Record a = original[i][0], b = original[i][9];
                    // The cross product of (b - a) and (r - a) is zero for points on the line ab.
                    // For example, a = (0, 0), b = (1, 0) and r = (0.5, 0.1) give 1 * 0.1 - 0 *
                    // 0.5 = 0.1, which is above 0.01. Skip and Take leave out the two ends.
                    Assert.Contains(bundled[i].Skip(1).Take(bundled[i].Length - 2),
                        r => System.Math.Abs((b.X - a.X) * (r.Y - a.Y) - (b.Y - a.Y) * (r.X - a.X)) > 0.01);
                }
            }
        }

        [Fact]
        public void Form1BundleDrawsTheBundledTrailsOverAClearedView()
        {
            using (Form1 form = new Form1())
            {
                form.Show();
                ((Button)form.Controls["button1"]).PerformClick();
                // The bundling object sits in a private field of Form1; it is read after the
                // click, and its records are the trails to look for on screen.
                Record[][] bundled = ((KDEBundling.KDEBundling)typeof(Form1).GetField("TheKDEBundling", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).RecordsCurrent;
                ((GLControl)typeof(Form1).GetField("ViewBundledGraph", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).MakeCurrent();
                // One float per pixel of the red channel, for a 300 by 300 region counted from the
                // lower-left origin that OpenGL uses.
                float[] red = new float[300 * 300];
                // Mesa's software OpenGL keeps the swapped frame in the back buffer, which is read by default.
                GL.ReadPixels(0, 0, 300, 300, PixelFormat.Red, PixelType.Float, red);

                // More than half the pixels must match the red of LightGray (211 / 255, about
                // 0.83) within 0.01, which shows that the view was cleared to that colour.
                Assert.True(red.Count(v => System.Math.Abs(v - System.Drawing.Color.LightGray.R / 255f) < 0.01) > red.Length / 2);
                // Every bundled point lies on a drawn line: a dark pixel within one pixel of it.
                foreach (Record r in bundled.SelectMany(t => t))
                {
                    // Maps coordinates in 0..1 to pixels, so 0.5 becomes (int)149.5 = 149. Rows
                    // from ReadPixels start at the bottom, so Y maps upward without flipping.
                    int x = (int)(r.X * 299), y = (int)(r.Y * 299);
                    // k from 0 to 8 walks the 3 by 3 neighbourhood: k / 3 - 1 is the row offset
                    // and k % 3 - 1 the column offset, so k = 5 gives (0, +1). Both indices are
                    // clamped to 0..299 so that points on the border stay inside the array. A red
                    // value below 0.5 counts as dark.
                    Assert.Contains(Enumerable.Range(0, 9), k => red[System.Math.Min(299, System.Math.Max(0, y + k / 3 - 1)) * 300 + System.Math.Min(299, System.Math.Max(0, x + k % 3 - 1))] < 0.5f);
                }
            }
        }
    }
}
