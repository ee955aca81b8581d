/*
 * Runs a kernel-density edge-bundling loop on a set of polylines held by Database, and draws them
 * in a picture box. Each Bundle press resamples every polyline and splats every vertex into a
 * 300×300 density grid with a cone kernel. It then moves each interior vertex one grid cell up the
 * local density gradient, and averages each interior vertex with its neighbours 50 times.
 * ComputeSplatting stores its grid in SplattedAccMap, which ApplyGradient reads, so splatting must
 * run first. Every step reads and changes dataSet.CurrentTraj in place, and the Paint handler
 * draws whatever state it currently holds.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace GraphBundling2D
{
    public partial class Bundling2DForm : Form
    {
        /// <summary>
        /// Created in the constructor and shared by every bundling step and by the drawing code.
        /// </summary>
        Database dataSet;

        private Color BackgroundColor = Color.White;
        /// <summary>
        /// With Zoom 0.5 and both pans 1, GetScreenCoordinates maps -1..1 onto 0..size: -1 gives
        /// 0.5*0*W = 0 and +1 gives 0.5*2*W = W, so the unit data square fills the picture box.
        /// </summary>
        private double PanX = 1, PanY = 1;
        private double Zoom = 0.5;
        /// <summary>
        /// Starts true to match the checkbox, which is checked at startup; the checkbox handler
        /// flips it.
        /// </summary>
        private bool ShowPoints = true;

        /// <summary>
        /// An 11-cell kernel reaches 5 grid cells on each side of its centre.
        /// </summary>
        private static int KernelSize = 11;
        /// <summary>
        /// Static initializers run in textual order, so KernelSize already holds 11 when GetKernel
        /// runs here.
        /// </summary>
        private static float[] Kernel = GetKernel(KernelSize);

        //Splatting
        float[] SplattedAccMap;

        //Splitting/Removing thresholds
        double splitDistance = 0.005;
        /// <summary>
        /// At 300 bins these thresholds are 1.5 and 0.75 grid cells.
        /// </summary>
        double removeDistance = 0.0025;

        //Number of bins for the discretized density map
        int AccResolution = 300;

        /** These are the global control parameters **/
        int GradientW = 15;
        /// <summary>
        /// ApplyGradient divides this by AccResolution, so 1.0 moves a vertex 1/300 of the unit
        /// square, one grid cell.
        /// </summary>
        double attractionFactor = 1.0;
        /// <summary>
        /// Number of neighbour-averaging passes after each gradient step.
        /// </summary>
        int smoothValue = 50;

        #region initialization
        public Bundling2DForm()
        {
            InitializeComponent();
            dataSet = new Database();

            // The handler is attached only after dataSet exists, so every repaint has data to
            // draw.
            PictureBoxBundling.Paint += new PaintEventHandler(PictureBoxBundling_Paint);
        }
        #endregion

        #region buttons

        private void bundle_Click(object sender, EventArgs e)
        {
            // Resampling comes first so that splatting and the moves act on the new vertex
            // spacing; splatting must precede ApplyGradient because it fills SplattedAccMap.
            Resample(splitDistance, removeDistance);
            ComputeSplatting();
            ApplyGradient(GradientW, attractionFactor, this.SplattedAccMap);

            for (int i = 0; i < smoothValue; i++)
            {
                SmoothTrajectories();
            }
            PictureBoxBundling.Invalidate();
        }

        private void bundle20Button_Click(object sender, EventArgs e)
        {
            // Each pass splats again, so the density map follows the vertices as they move.
            for (int i = 0; i < 20; i++)
            {
                bundle_Click(sender, e);
            }
        }
        #endregion

        #region Drawing

        /// <summary>
        /// Draws the polylines of the input dataset
        /// </summary>
        private void DrawData(Graphics g)
        {
            // Records is the live CurrentTraj, so the latest bundled state is drawn.
            Vertex[][] Records = dataSet.getCurrentTraj();

            foreach (Vertex[] trajPoints in Records)
            {
                foreach (Vertex vert in trajPoints)
                {

                    for (int i = 0; i < trajPoints.Length - 1; i++)
                    {
                        // Data values in 0..1 are mapped to -1..1 by 2v-1; for example x = 0.25
                        // becomes -0.5, which GetScreenCoordinates turns into 0.5*(0.5)*W = 0.25W.
                        // Y is not flipped, so larger data y is drawn lower.
                        PointF img_PtA = GetScreenCoordinates((float)(2 * trajPoints[i].getX() - 1), (float)(2 * trajPoints[i].getY() - 1));
                        PointF img_PtB = GetScreenCoordinates((float)(2 * trajPoints[i + 1].getX() - 1), (float)(2 * trajPoints[i + 1].getY() - 1));
                        g.DrawLine(Pens.Black, img_PtA, img_PtB);
                    }
                }
            }


            #region points
            if (ShowPoints)
            {

                // At the default Zoom of 0.5 the dots are 1.5 pixels wide.
                float pointSize = 1 + (float)this.Zoom;
                foreach (Vertex[] trajPoints in Records)
                {
                    foreach (Vertex vert in trajPoints)
                    {
                        PointF pt = GetScreenCoordinates((float)(2 * vert.getX() - 1), (float)(2 * vert.getY() - 1));
                        g.FillEllipse(Brushes.Red, pt.X, pt.Y, pointSize, pointSize);
                    }
                }
            }
            #endregion
        }
        #endregion
        #region Bundling

        /// <summary>
        /// Resampling procedure, splits and removes points to make the polyline uniformly sampled
        /// </summary>
        /// <param name="splitDist">split threshold</param>
        /// <param name="removeDist">remove threshold</param>
        private void Resample(double splitDist, double removeDist)
        {
            // Rebuilds each trajectory, always keeping the first vertex. A midpoint is inserted
            // for each edge longer than splitDist, and an edge's end vertex is dropped when the
            // edge is shorter than removeDist. Edge lengths are measured between original
            // neighbours, not from the last kept vertex.
            Vertex[][] trajectories = dataSet.getCurrentTraj();

            for (int i = 0; i < trajectories.Length; i++)
            {
                System.Collections.Generic.List<Vertex> resampled = new System.Collections.Generic.List<Vertex>();

                resampled.Add(trajectories[i][0]);

                for (int j = 0; j < trajectories[i].Length - 1; j++)
                {
                    Vertex p0 = trajectories[i][j];
                    Vertex p1 = trajectories[i][j + 1];

                    double edgeLength = Math.Sqrt(((p0.getX() - p1.getX()) * (p0.getX() - p1.getX()) + (p0.getY() - p1.getY()) * (p0.getY() - p1.getY())));

                    // With the defaults, an edge of length 0.006 gets a midpoint and keeps its
                    // end, while a non-final edge of 0.002 drops its end; the next edge still
                    // starts from that dropped vertex.
                    if (edgeLength > splitDist)
                    {
                        // The midpoint averages X, Y and Z and takes p0's colour.
                        resampled.Add(new Vertex((p0.getX() + p1.getX()) / 2, (p0.getY() + p1.getY()) / 2, (p0.getZ() + p1.getZ()) / 2, p0.getColor()));
                    }
                    // The j == Length - 2 test keeps the last vertex, so a polyline never loses
                    // its endpoint.
                    if (!(edgeLength < removeDist) || j == trajectories[i].Length - 2)
                    {
                        resampled.Add(p1);
                    }
                }
                // Existing Vertex objects are reused; only the midpoints are new objects.
                trajectories[i] = resampled.ToArray();
            }
            dataSet.CurrentTraj = trajectories;
        }//Resample

        /// <summary>
        /// Get a weighting kernel for the gradient
        /// </summary>
        private static float[] GetKernel(int KernSize)
        {
            // Builds a KernSize×KernSize cone stored row by row, where j steps by KernSize so
            // j/KernSize is the row. Weights fall linearly from 1 at the centre to 0 at distance
            // (KernSize-1)/2. With 11 the centre is cell 5, a cell 2.5 away weighs 0.5, and
            // corners about 7.07 away weigh 0.
            float[] Kernel = new float[KernSize * KernSize];

            for (int j = 0; j < KernSize * KernSize; j += KernSize)
            {
                for (int i = 0; i < KernSize; i++)
                {

                    float dist = (float)Math.Sqrt((i - (KernSize - 1) / 2f) * (i - (KernSize - 1) / 2f)
                        + ((float)j / KernSize - (KernSize - 1) / 2f) * ((float)j / KernSize - (KernSize - 1) / 2f));

                    Kernel[j + i] = Math.Max(0f, 1f - Math.Abs(2f / (KernSize - 1) * dist));

                }
            }

            return Kernel;
        }

        /// <summary>
        /// Compute the density map
        /// </summary>
        private void ComputeSplatting()
        {
            // Cell (row, column) sits at row*AccResolution + column, with row taken from
            // round(x*AccResolution) and column from round(y*AccResolution). Each vertex adds the
            // kernel centred on its cell; kernel cells that fall outside the grid are skipped, so
            // splats near the border are clipped.
            float[] accMap = new float[AccResolution * AccResolution];

            foreach (Vertex[] trajPoints in dataSet.CurrentTraj)
            {
                foreach (Vertex vert in trajPoints)
                {
                    for (int i = 0; i < Kernel.Length; i += KernelSize)
                        for (int j = 0; j < KernelSize; j++)
                            if ((Convert.ToInt32(vert.getX() * AccResolution)) * AccResolution + (i / KernelSize - KernelSize / 2) * AccResolution > 0
                                && (Convert.ToInt32(vert.getX() * AccResolution)) * AccResolution + (i / KernelSize - KernelSize / 2) * AccResolution < accMap.Length
                                && Convert.ToInt32(vert.getY() * AccResolution) + (j - KernelSize / 2) > 0
                                && Convert.ToInt32(vert.getY() * AccResolution) + (j - KernelSize / 2) < AccResolution)
                            {
                                // For example, a vertex at (0.5, 0.25) lands on row 150, column
                                // 75. The kernel cell at row offset -1, column offset +1 (i = 44,
                                // j = 6) adds Kernel[50] ≈ 0.717 to index 45075 - 300 + 1 = 44776.
                                accMap[(Convert.ToInt32(vert.getX() * AccResolution)) * AccResolution + Convert.ToInt32(vert.getY() * AccResolution) + (i / KernelSize - KernelSize / 2) * AccResolution + (j - KernelSize / 2)] += Kernel[i + j];
                            }
                }
            }
            // Replaces the previous map, so the density reflects only the current vertex
            // positions.
            SplattedAccMap = accMap;
        }

        /// <summary>
        /// Apply the density map gradient to move the edges
        /// </summary>
        /// <param name="gradientW">Size of the gradient filter</param>
        /// <param name="attracFactor">Attraction strength</param>
        /// <param name="AccMap">The density grid</param>
        private void ApplyGradient(int gradientW, double attracFactor, float[] AccMap)
        {
            // Only interior vertices move, so each polyline keeps its endpoints. Normalising keeps
            // only the direction, so the step is attracFactor/AccResolution in data units. A zero
            // gradient is left unnormalised because Normalize divides by the vector's length.
            foreach (Vertex[] trajPoints in dataSet.CurrentTraj)
            {

                for (int i = 1; i < trajPoints.Length - 1; i++)
                {
                    // Uses the same row/column indexing as ComputeSplatting, so the vertex reads
                    // the cell it was splatted into.
                    int pointIndex = (Convert.ToInt32(trajPoints[i].getX() * AccResolution)) * AccResolution + Convert.ToInt32(trajPoints[i].getY() * AccResolution);

                    Vector2 LocalGradient = GetLocalGradient(gradientW, AccMap, trajPoints[i], pointIndex);

                    if (LocalGradient.X != 0 || LocalGradient.Y != 0)
                        LocalGradient.Normalize();

                    trajPoints[i].setX(trajPoints[i].getX() + (attracFactor * LocalGradient.X) / AccResolution);
                    trajPoints[i].setY(trajPoints[i].getY() + (attracFactor * LocalGradient.Y) / AccResolution);

                }
            }
        }

        /// <summary>
        /// Get the gradient applied to a point from its neighborhood
        /// </summary>
        private Vector2 GetLocalGradient(int gradientW, float[] AccMap, Vertex pt, int pointIndex)
        {
            // Sums density times offset over a window centred on the vertex's cell. Row offsets
            // feed X and column offsets feed Y, matching rows being derived from x. For example, a
            // single cell of density 2 at row offset +3, column offset 0 gives (6, 0), pointing
            // toward it. Window cells outside the grid are skipped.
            Vector2 Gradient = new Vector2();

            for (int i = 0; i < gradientW; i++)
                for (int j = 0; j < gradientW; j++)
                {
                    int tmpIndex = (i - GradientW / 2) * AccResolution + j - GradientW / 2;
                    if ((pointIndex + tmpIndex) / AccResolution > 0
                        && (pointIndex + tmpIndex) / AccResolution < AccResolution
                        && pointIndex % AccResolution + j - GradientW / 2 > 0
                        && pointIndex % AccResolution + j - GradientW / 2 < AccResolution)
                    {
                        float currentValue = AccMap[pointIndex + tmpIndex];
                        float dx = i - GradientW / 2;
                        float dy = j - GradientW / 2;
                        Gradient.X += currentValue * dx;
                        Gradient.Y += currentValue * dy;
                    }
                }
            return Gradient;
        }//GetLocalGradient

        /// <summary>
        /// Smoothen the curve by a average filter
        /// </summary>
        private void SmoothTrajectories()
        {
            // Replaces each interior vertex with the mean of itself and its two neighbours,
            // working in place from start to end, so vertex i already sees the new value of i-1.
            // Endpoints stay fixed; for example, x values 0, 3, 0 become 0, 1, 0.
            foreach (Vertex[] trajPoints in dataSet.CurrentTraj)
            {
                for (int i = 1; i < trajPoints.Length - 1; i++)
                {
                    trajPoints[i].setX((trajPoints[i - 1].getX() + trajPoints[i].getX() + trajPoints[i + 1].getX()) / 3.0);
                    trajPoints[i].setY((trajPoints[i - 1].getY() + trajPoints[i].getY() + trajPoints[i + 1].getY()) / 3.0);
                }
            }
        }
        #endregion


        #region Coordinate system

        /// <summary>
        /// Maps a pixel to -1..1 with y flipped: pixel x 0 gives -1 and Width-1 gives +1, and the
        /// bottom row gives -1 while the top row gives +1.
        /// </summary>
        private PointF GetOpenTKMousePosition(Point mouseScreenPos)
        {
            return new PointF()
            {
                X = (float)mouseScreenPos.X / (PictureBoxBundling.Width - 1) * 2 - 1,
                Y = (float)(PictureBoxBundling.Height - 1 - mouseScreenPos.Y) / (PictureBoxBundling.Height - 1) * 2 - 1
            };
        }//GetOpenTKMousePosition

        /// <summary>
        /// Convert image coordinates to screen coordinates - i.e. perform scaling
        /// </summary>
        private PointF GetScreenCoordinates(float Xi, float Yi)
        {
            return new PointF(((float)Zoom * (Xi + (float)PanX) * PictureBoxBundling.Width), ((float)Zoom * (Yi + (float)PanY) * PictureBoxBundling.Height));
        }//GetScreenCoordinates

        /// <summary>
        /// Convert screen coordinates to image coordinates
        /// </summary>
        private PointF GetImageCoordinates(float Xs, float Ys)
        {
            return new PointF(Xs / (float)Zoom - (float)PanX, Ys / (float)Zoom - (float)PanY);
        }//GetImageCoordinates
        #endregion




        /// <summary>
        /// Callback for repaint, now using Graphics
        /// </summary>
        private void PictureBoxBundling_Paint(object sender, PaintEventArgs e)
        {
                DrawData(e.Graphics);
        }//PictureBoxBundling_Paint

        /// <summary>
        /// Show points checkbox event
        /// </summary>
        private void ShowPointscheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Flips the flag on each change; the flag starts true and the box starts checked, so
            // the two stay in step.
            if (ShowPoints)
                ShowPoints = false;
            else
                ShowPoints = true;
            PictureBoxBundling.Invalidate();
        }//ShowPointscheckBox_CheckedChanged
    }//Bundling2DForm
}
