using System.Linq;
using System.Reflection;
using BundlingExample;
using KDEBundling;
using Xunit;
using Record = KDEBundling.Record;

namespace Tests
{
    public class BundlingExampleTests
    {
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
                Record[][] fresh = (Record[][])typeof(KDEBundlingForm).GetMethod("CreateTestDataset", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);

                Assert.Equal(fresh.SelectMany(t => t).Select(r => new { r.X, r.Y }), original.SelectMany(t => t).Select(r => new { r.X, r.Y }));
                Assert.Equal(10, bundled.Length);
                for (int i = 0; i < 10; i++)
                {
                    Assert.Equal(new[] { original[i][0].X, original[i][0].Y, original[i][9].X, original[i][9].Y },
                        new[] { bundled[i][0].X, bundled[i][0].Y, bundled[i].Last().X, bundled[i].Last().Y });
                    // Inner points have moved off the straight original line through the two ends.
                    Record a = original[i][0], b = original[i][9];
                    Assert.Contains(bundled[i].Skip(1).Take(bundled[i].Length - 2),
                        r => System.Math.Abs((b.X - a.X) * (r.Y - a.Y) - (b.Y - a.Y) * (r.X - a.X)) > 0.01);
                }
            }
        }
    }
}
