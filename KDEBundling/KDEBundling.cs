/*
 * Bundles a set of trails, each an array of Records, by pulling their points toward dense areas of
 * a square accumulation map and then smoothing and resampling them. DoBundling and
 * DoBundlingWithAccMapNormalization run a fixed schedule of stages. For each step, the map is
 * filled through TheFBOAcc, turned into a scaled gradient, applied to the inner points, smoothed,
 * and optionally resampled. The map size lives in the static AccTexSize, so every instance shares
 * it and the map, gradient arrays, index buffer and TheFBOAcc are rebuilt together when the width
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace KDEBundling
{
    public class KDEBundling
    {
        #region Iteration
        /// <summary>
        /// Settings for one stage of the schedule: Count steps at a square map of TextureWidth
        /// cells per side.
        /// </summary>
        private class Iteration
        {
            public int Count;
            public int TextureWidth;
            public int KernelSize;
            public double AttractionFactor;
            public double SmoothingFactor;
            public bool DoResampling;

            public Iteration(int count, int textureWidth, int kernelSize, double attractionFactor, double smoothingFactor, bool doResampling)
            {
                Count = count;
                TextureWidth = textureWidth;
                KernelSize = kernelSize;
                AttractionFactor = attractionFactor;
                SmoothingFactor = smoothingFactor;
                DoResampling = doResampling;
            }
        }

        #endregion

        #region fields
        private FBOAcc TheFBOAcc;
        private static int AccTexSize = 0;

        /// <summary>
        /// Working copy of the trails; bundling moves these records in place and resampling
        /// replaces the arrays.
        /// </summary>
        public Record[][] RecordsCurrent;

        private float[] AccMap;
        private float[] GradientX;
        private float[] GradientY;

        private VBO MyVBO;
        #endregion

        #region methods
        public KDEBundling()
        {
        }

        public void SetData(Record[][] data)
        {
            // The deep copy means the caller's records are never moved by bundling.
            RecordsCurrent = Clone(data);
        }

        private Record[][] Clone(Record[][] RecordsOriginal)
        {
            Record[][] copy = new Record[RecordsOriginal.Length][];

            for (int i = 0; i < RecordsOriginal.Length; i++)
            {
                copy[i] = new Record[RecordsOriginal[i].Length];
                for (int j = 0; j < RecordsOriginal[i].Length; j++)
                {
                    copy[i][j] = Record.Clone(RecordsOriginal[i][j]);
                }
            }

            return copy;
        }

        /// <summary>
        /// All three arrays hold width*width cells in row-major order, index = x + y * width.
        /// </summary>
        private void ChangeAccMapWidth(int width)
        {
            AccTexSize = width;
            AccMap = new float[AccTexSize * AccTexSize];
            GradientX = new float[AccTexSize * AccTexSize];
            GradientY = new float[AccTexSize * AccTexSize];
        }

        /// <summary>
        /// Builds four indices per grid cell, giving (AccTexSize-2)^2 quads; for width 100 that is
        /// 98*98 = 9604 quads and 38416 indices.
        /// </summary>
        private void InitVBO()
        {
            List<uint> IndArray = new List<uint>();
            for (int i = 0; i < AccTexSize - 2; i++)
                for (int j = 0; j < AccTexSize - 2; j++)
                {
                    IndArray.Add((uint)(i * AccTexSize + j));
                    IndArray.Add((uint)(i * AccTexSize + j + 1));
                    IndArray.Add((uint)((i + 1) * AccTexSize + j + 1));
                    IndArray.Add((uint)((i + 1) * AccTexSize + j));
                }

            // The buffer is created once and its indices are replaced on later size changes.
            if (MyVBO == null)
                MyVBO = new VBO(IndArray.ToArray());
            else
                MyVBO.UpdateIndexes(IndArray.ToArray());
        }

        public void DoBundling()
        {
            List<Iteration> iterations = new List<Iteration>();

            // The list is always empty here, so the three default stages are always used: coarse
            // at width 100, finer at 200, then weaker attraction with stronger smoothing.
            if (iterations.Count == 0)
            {
                iterations.Add(new Iteration(20, 100, 15, 1.0d, 0.05, true));
                iterations.Add(new Iteration(10, 200, 15, 1.0d, 0.05, true));
                iterations.Add(new Iteration(5, 200, 15, 0.3d, 0.1, true));
            }

            // Starting at 0 forces the map, buffer and TheFBOAcc to be built for the first stage;
            // stages two and three share width 200 and reuse them.
            int curW = 0;

            foreach (var iter in iterations)
            {
                if (curW != iter.TextureWidth)
                {
                    ChangeAccMapWidth(iter.TextureWidth);
                    InitVBO();
                    TheFBOAcc = new FBOAcc(iter.TextureWidth);
                    curW = iter.TextureWidth;
                }

                for (int i = 0; i < iter.Count; i++)
                {
                    DoBundling(RecordsCurrent, iter.SmoothingFactor, AccMap, iter.AttractionFactor, iter.KernelSize, 0.0d, iter.DoResampling);
                }
            }
        }
        /// <summary>
        /// Runs the same stage schedule as DoBundling, but fills the map with
        /// ComputeSplattingWithMapNormalization.
        /// </summary>
        public void DoBundlingWithAccMapNormalization()
        {
            List<Iteration> iterations = new List<Iteration>();

            if (iterations.Count == 0)
            {
                iterations.Add(new Iteration(20, 100, 15, 1.0d, 0.05, true));
                iterations.Add(new Iteration(10, 200, 15, 1.0d, 0.05, true));
                iterations.Add(new Iteration(5, 200, 15, 0.3d, 0.1, true));
            }

            int curW = 0;

            foreach (var iter in iterations)
            {
                if (curW != iter.TextureWidth)
                {
                    ChangeAccMapWidth(iter.TextureWidth);
                    InitVBO();
                    TheFBOAcc = new FBOAcc(iter.TextureWidth);
                    curW = iter.TextureWidth;
                }

                for (int i = 0; i < iter.Count; i++)
                {
                    DoBundlingWithNormalization(RecordsCurrent, iter.SmoothingFactor, AccMap, iter.AttractionFactor, iter.KernelSize, 0.0d, iter.DoResampling);
                }
            }
        }
        private void DoBundlingWithNormalization(Record[][] recs, double smoothingFactor, float[] accD, double attractionFactor, int kernelSize, double obstacleRadius, bool doResampling)
        {
            RecordsCurrent = recs;
            // accD is filled here and read back as the density map by the gradient step, so it
            // must have AccTexSize*AccTexSize cells.
            TheFBOAcc.ComputeSplattingWithMapNormalization(AccTexSize, kernelSize, RecordsCurrent, accD);
            ApplyGradient_Selrelia(RecordsCurrent, accD, AccTexSize, attractionFactor, obstacleRadius);
            SmoothTrails(RecordsCurrent, smoothingFactor);
            if (doResampling)
                RecordsCurrent = AddRemovePoints(RecordsCurrent, PointRemoveDistance, PointSplitDistant);
        }
        private void DoBundling(Record[][] recs, double smoothingFactor, float[] accD, double attractionFactor, int kernelSize, double obstacleRadius, bool doResampling)
        {
            RecordsCurrent = recs;
            TheFBOAcc.ComputeSplatting(AccTexSize, kernelSize, RecordsCurrent, accD);
            ApplyGradient_Selrelia(RecordsCurrent, accD, AccTexSize, attractionFactor, obstacleRadius);
            SmoothTrails(RecordsCurrent, smoothingFactor);
            if (doResampling)
                RecordsCurrent = AddRemovePoints(RecordsCurrent, PointRemoveDistance, PointSplitDistant);
        }
        /// <summary>
        /// Each normal is the cross product of forward differences taken 5 cells away along x and
        /// along y. Cells within 5 cells of the far edges get straight up (UnitZ).
        /// </summary>
        private void UpdateNormals(float[] accMap, int w, Vector3[] normals)
        {
            int step = 5;
            int ind = 0;
            for (int y = 0; y < w; y++)
                for (int x = 0; x < w; x++)
                    if (x < w - step && y < w - step)
                    {
                        ind = y * w + x;
                        Vector3 p0 = new Vector3((float)x / w, (float)y / w, accMap[ind]);
                        ind = (y) * w + (x + step);
                        Vector3 p1 = new Vector3((float)(x + step) / w, (float)y / w, accMap[ind]);
                        ind = (y + step) * AccTexSize + x;
                        Vector3 p2 = new Vector3((float)x / w, (float)(y + step) / w, accMap[ind]);
                        ind = y * w + x;
                        normals[ind] = Vector3.Cross(p1 - p0, p2 - p0);
                        normals[ind].Normalize();
                    }
                    else
                    {
                        ind = y * w + x;
                        normals[ind] = Vector3.UnitZ;
                    }
        }
        public float PointSplitDistant = 0.01f;
        public float PointRemoveDistance = 0.006f;
        /// <summary>
        /// Walks each trail from its last kept point p0. A gap wider than splitDist gets a midpoint
        /// inserted, and a point closer than reMoveDist is dropped. Each trail needs at least one
        /// record. Comparisons use squared distances to avoid square roots.
        /// </summary>
        private Record[][] AddRemovePoints(Record[][] data, double reMoveDist, double splitDist)
        {
            Record[][] resampledTrails = new Record[data.Length][];
            double reMoveDist2 = reMoveDist * reMoveDist;
            double splitDist2 = splitDist * splitDist;
            Parallel.For(0, data.Length, (i) =>
            {
                List<Record> line = new List<Record>();

                Record p0 = data[i][0];
                line.Add(p0);

                for (int j = 1; j < data[i].Length; j++)
                {
                    Record p1 = data[i][j];

                    double dist2 = (p0.X - p1.X) * (p0.X - p1.X) + (p0.Y - p1.Y) * (p0.Y - p1.Y);
                    if (dist2 > splitDist2)
                    {
                        line.Add(new Record((p0.X + p1.X) / 2.0d, (p0.Y + p1.Y) / 2.0d, (p0.Z + p1.Z) / 2.0d, p1.TimeNormelized, p1.TimeInt));
                        line.Add(p1);
                        p0 = p1;
                    }
                    else
                        if (dist2 > reMoveDist2)
                        {
                            line.Add(p1);
                            p0 = p1;
                        }
                }

                // The endpoint may have been dropped as too close; this compares references and
                // re-adds it so trails keep their ends.
                if (data[i][data[i].Length - 1] != line[line.Count - 1])
                    line.Add(data[i][data[i].Length - 1]);

                // TimeInt is re-spaced evenly between the first and last values, for example 0 to
                // 10 over 6 points gives steps of 2. Kept records are the same objects as in data,
                // so their TimeInt is changed in place.
                double timeIntS = line.First().TimeInt;
                double timeIntE = line.Last().TimeInt;
                double timesStep = (timeIntE - timeIntS) / (line.Count - 1);

                for (int j = 0; j < line.Count; j++)
                {
                    Record r = line[j];
                    r.TimeInt = timeIntS + timesStep * j;
                }

                resampledTrails[i] = line.ToArray();
            });

            return resampledTrails;
        }

        /// <summary>
        /// Runs 10 passes. Each inner point moves interp of the way toward the mean of up to 9
        /// neighbours, clipped at the ends, so with interp 0.05 the new value is 0.95*old +
        /// 0.05*mean. The first and last points stay fixed.
        /// </summary>
        private void SmoothTrails(Record[][] data, double interp)
        {
            Parallel.For(0, data.Length, (i) =>
            {
                Record[] line = data[i];
                int vCount = line.Length;
                Vector2[] interim = new Vector2[vCount];
                // Index 0 and the last index stay unset because only inner points are ever written
                // back.
                for (int j = 1; j < vCount - 1; j++)
                {
                    interim[j].X = (float)line[j].X;
                    interim[j].Y = (float)line[j].Y;
                }

                for (int g = 0; g < 10; g++)
                {
                    for (int j = 1; j < vCount - 1; j++)
                    {
                        Double avgX = 0.0;
                        Double avgY = 0.0;
                        int verticesUsed = 0;
                        for (int k = -4; k <= 4; k++)
                        {
                            int id = j + k;
                            if (id < 0 || id >= vCount)
                                continue;
                            avgX = avgX + line[id].X;
                            avgY = avgY + line[id].Y;
                            verticesUsed++;
                        }

                        avgX /= verticesUsed;
                        avgY /= verticesUsed;

                        interim[j].X = (float)(interim[j].X * (1.0 - interp) + (avgX) * (interp));
                        interim[j].Y = (float)(interim[j].Y * (1.0 - interp) + (avgY) * (interp));
                    }

                    // Writing back after each pass makes the next pass average the already
                    // smoothed positions.
                    for (int j = 1; j < vCount - 1; j++)
                    {
                        line[j].X = interim[j].X;
                        line[j].Y = interim[j].Y;
                    }
                }
            });
        }

        /// <summary>
        /// Uses forward differences to the right and lower neighbours, so the last row and column
        /// are never written and keep earlier values. Each nonzero gradient is normalized, so every
        /// point moves by exactly attractionFactor.
        /// </summary>
        public void ComputeGradient_selrelia(float[] accMap, int gradientW, float attractionFactor)
        {
            // Cells below the threshold count as flat and get a zero gradient.
            Parallel.For(0, gradientW - 1, y =>
            {
                int curLineOffs = y * gradientW;
                Parallel.For(0, gradientW - 1, x =>
                {
                    int ind = x + curLineOffs;
                    //compute acc map gradient
                    float p = accMap[ind];
                    float px = p - accMap[ind + 1];
                    float py = p - accMap[ind + gradientW];

                    Vector2 grad = new Vector2(px, py);

                    //normalize
                    if (grad.Length > 5e-06f)
                    {
                        grad.Normalize();
                        GradientX[ind] = grad.X * attractionFactor;
                        GradientY[ind] = grad.Y * attractionFactor;
                    }
                    else
                    {
                        GradientX[ind] = 0.0f;
                        GradientY[ind] = 0.0f;
                    }
                });
            });
        }

        /// <summary>
        /// Maps coordinates in [0,1] to a cell by truncation; for x = 0.5 and width 100,
        /// (int)(0.5*99) = 49.
        /// </summary>
        private int GetAccMapIndexNormalized(double x, double y, int texWidth)
        {
            int actX = (int)(x * (texWidth - 1));
            int actY = (int)(y * (texWidth - 1));
            return actX + actY * (texWidth);
        }

        private void ApplyGradient_Selrelia(Record[][] data, float[] accMap, int gradientW, double attractionFactor, double obstacleRadius)
        {
            // Dividing by 100 makes each step small: attraction 1.0 moves a point 0.01 of the unit
            // square, and 0.3 moves it 0.003.
            ComputeGradient_selrelia(accMap, gradientW, (float)attractionFactor / 100.0f);

            Parallel.For(0, data.Length, i =>
            {
                // Endpoints are not moved; they only take the map value as Z.
                data[i][0].Z = accMap[GetAccMapIndexNormalized(data[i][0].X, data[i][0].Y, gradientW)];

                for (int j = 1; j < data[i].Length - 1; j++)
                {
                    Record p0 = data[i][j];
                    int ind = GetAccMapIndexNormalized(p0.X, p0.Y, gradientW);
                    float zVal = accMap[ind];

                    // Subtracting (p - right, p - below) moves the point toward the neighbour with
                    // the higher map value.
                    double newX = p0.X - GradientX[ind];
                    double newY = p0.Y - GradientY[ind];
                    // A move that would leave the unit square is cancelled, which keeps later
                    // index lookups inside the map.
                    if (newX < 0.0d || newX > 1.0d || newY < 0.0d || newY > 1.0d)
                    {
                        newX = p0.X;
                        newY = p0.Y;
                    }

                    p0.X = newX;
                    p0.Y = newY;
                    // Inner points sit 0.02 above the map value, while endpoints sit exactly on
                    // it.
                    p0.Z = zVal + 0.02f;
                }
                data[i][data[i].Length - 1].Z = accMap[GetAccMapIndexNormalized(data[i][data[i].Length - 1].X, data[i][data[i].Length - 1].Y, gradientW)];
            });
        }

        #endregion
    }
}
