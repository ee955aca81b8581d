/*
 * Tests the KDEBundling class and its FBOAcc splatting directly, without either example form. Each
 * test first opens a shown form holding a GLControl, whose handle creation makes an OpenGL context
 * current, and disposes the form at the end. Small hand-built trails go in through SetData, a
 * bundling call runs, and RecordsCurrent is checked for kept end points, added points and a
 * narrower middle. Further tests vary the resampling distances, pass an empty set, and check that
 * each splat starts from an empty density map.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using KDEBundling;
using OpenTK;
using Xunit;
using Record = KDEBundling.Record;

namespace Tests
{
    public class KDEBundlingTests
    {
        /// <summary>A shown form with a GLControl, whose context is then current.</summary>
        internal static Form GLForm()
        {
            Form form = new Form();
            form.Controls.Add(new GLControl());
            form.Show();
            return form;
        }

        /// <summary>Three vertical trails, 0.04 apart, of five points each.</summary>
        static Record[][] NearParallelTrails()
        {
            // X is 0.46, 0.50 and 0.54, and Y runs 0.1, 0.3, 0.5, 0.7, 0.9, with Z at zero. Each
            // call builds new arrays, so a test can call it again to get an untouched copy.
            return Enumerable.Range(0, 3).Select(i =>
                Enumerable.Range(0, 5).Select(j => new Record(0.46 + 0.04 * i, 0.1 + 0.2 * j, 0)).ToArray()).ToArray();
        }

        static double MiddleSpread(Record[][] trails)
        {
            // Index Length / 2 is the middle point for odd lengths. For the five-point input it is
            // index 2, at y 0.5, so the input spread is 0.54 - 0.46 = 0.08.
            double[] xs = trails.Select(t => t[t.Length / 2].X).ToArray();
            return xs.Max() - xs.Min();
        }

        static void AssertBundled(Record[][] input, Record[][] output)
        {
            Assert.Equal(input.Length, output.Length);
            for (int i = 0; i < input.Length; i++)
            {
                Record a = input[i][0], b = input[i][input[i].Length - 1];
                Assert.Equal(new[] { a.X, a.Y, b.X, b.Y }, new[] { output[i][0].X, output[i][0].Y, output[i].Last().X, output[i].Last().Y });
                Assert.True(output[i].Length > input[i].Length);
            }
            // The middle points must come at least 20% closer together; for an input spread of
            // 0.08 the output must be under 0.064.
            Assert.True(MiddleSpread(output) < 0.8 * MiddleSpread(input), MiddleSpread(output) + " vs " + MiddleSpread(input));
        }

        [Fact]
        public void DoBundlingDrawsTrailsTogetherKeepingEndsAndTheCallersRecords()
        {
            using (GLForm())
            {
                Record[][] input = NearParallelTrails();
                KDEBundling.KDEBundling bundling = new KDEBundling.KDEBundling();
                bundling.SetData(input);
                bundling.DoBundling();

                // Compares the result against a fresh copy, then checks that the passed-in array
                // still equals one, so DoBundling must not change the caller's records in place.
                AssertBundled(NearParallelTrails(), bundling.RecordsCurrent);
                Assert.Equal(NearParallelTrails().SelectMany(t => t).Select(r => new { r.X, r.Y, r.Z }),
                    input.SelectMany(t => t).Select(r => new { r.X, r.Y, r.Z }));
            }
        }

        [Fact]
        public void DoBundlingWithAccMapNormalizationBundles()
        {
            using (GLForm())
            {
                KDEBundling.KDEBundling bundling = new KDEBundling.KDEBundling();
                bundling.SetData(NearParallelTrails());
                bundling.DoBundlingWithAccMapNormalization();

                AssertBundled(NearParallelTrails(), bundling.RecordsCurrent);
            }
        }

        [Fact]
        public void ResamplingDistancesSetHowManyPointsATrailKeeps()
        {
            using (GLForm())
            {
                KDEBundling.KDEBundling fine = new KDEBundling.KDEBundling();
                fine.SetData(NearParallelTrails());
                fine.DoBundling();

                KDEBundling.KDEBundling coarse = new KDEBundling.KDEBundling();
                // With these split and removal distances, each trail must end with fewer than half
                // the points that the default settings leave it.
                coarse.PointSplitDistant = 0.05f;
                coarse.PointRemoveDistance = 0.03f;
                coarse.SetData(NearParallelTrails());
                coarse.DoBundling();

                for (int i = 0; i < 3; i++)
                    Assert.True(coarse.RecordsCurrent[i].Length < fine.RecordsCurrent[i].Length / 2);
            }
        }

        [Fact]
        public void EmptyDataSetStaysEmpty()
        {
            using (GLForm())
            {
                KDEBundling.KDEBundling bundling = new KDEBundling.KDEBundling();
                // An empty jagged array must go through bundling without error and come back
                // empty.
                bundling.SetData(new Record[0][]);
                bundling.DoBundling();
                Assert.Empty(bundling.RecordsCurrent);
            }
        }

        [Fact]
        public void EachSplatStartsFromAnEmptyMap()
        {
            using (GLForm())
            {
                // The 100 by 100 map is read as row * 100 + column, so a point at (0.25, 0.25)
                // lands at 25 * 100 + 25 = 2525.
                FBOAcc acc = new FBOAcc(100);
                float[] map = new float[100 * 100];
                acc.ComputeSplatting(100, 15, new[] { new[] { new Record(0.25, 0.25, 0) } }, map);
                Assert.Equal(1f, map[25 * 100 + 25], 2);

                acc.ComputeSplatting(100, 15, new[] { new[] { new Record(0.75, 0.75, 0) } }, map);
                // Nothing is left at the first point after the second call, so each call clears
                // the map before it splats instead of adding to the earlier result.
                Assert.Equal(0f, map[25 * 100 + 25]);
                Assert.Equal(1f, map[75 * 100 + 75], 2);

                // The normalization variant clears too, and its upload leaves the kernel sprite as it was.
                acc.ComputeSplattingWithMapNormalization(100, 15, new[] { new[] { new Record(0.25, 0.25, 0) } }, map);
                Assert.Equal(0f, map[75 * 100 + 75]);
                acc.ComputeSplattingWithMapNormalization(100, 15, new[] { new[] { new Record(0.75, 0.75, 0) } }, map);
                Assert.Equal(0f, map[25 * 100 + 25]);
                Assert.Equal(1f, map[75 * 100 + 75], 2);
            }
        }
    }
}
