/*
 * Shows a set of crossing lines before and after edge bundling, side by side. On load, two 300x300
 * OpenGL controls are added, a test dataset of ten ten-point lines is built, handed to the
 * bundling object and bundled, and its current records become the second graph. Each control's
 * Paint handler passes its own graph to a shared drawing routine. The paint handlers read graph
 * fields that Load fills.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using KDEBundling;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace BundlingExample
{
    public class KDEBundlingForm : Form
    {
        /// <summary>
        /// Kept as a field so its RecordsCurrent can be read once DoBundling has run.
        /// </summary>
        KDEBundling.KDEBundling TheKDEBundling;

        GLControl ViewOriginalGraph;
        GLControl ViewBundledGraph;
        /// <summary>
        /// Outer array holds one entry per line; the inner array holds that line's points in
        /// drawing order.
        /// </summary>
        Record[][] OriginalGraph;
        Record[][] BundledGraph;

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(629, 324);
            this.Name = "Form1";
            this.Text = "KDE Bundling example";
            this.Load += new System.EventHandler(this.KDEBundlingForm_Load);
            this.ResumeLayout(false);
        }

        public KDEBundlingForm()
        {
            InitializeComponent();
        }

        private void KDEBundlingForm_Load(object sender, EventArgs e)
        {
            ViewOriginalGraph = new GLControl();
            ViewOriginalGraph.Location = new System.Drawing.Point(12, 12);
            ViewOriginalGraph.Size = new System.Drawing.Size(300, 300);
            ViewOriginalGraph.Paint += ViewOriginalGraph_Paint;

            ViewBundledGraph = new GLControl();
            ViewBundledGraph.Location = new System.Drawing.Point(318, 12);
            ViewBundledGraph.Size = new System.Drawing.Size(300, 300);
            ViewBundledGraph.Paint += ViewBundledGraph_Paint;

            this.Controls.Add(ViewOriginalGraph);
            this.Controls.Add(ViewBundledGraph);

            OriginalGraph = CreateTestDataset();

            // SetData must come before DoBundling, and RecordsCurrent is read only after bundling
            // finishes.
            TheKDEBundling = new KDEBundling.KDEBundling();
            TheKDEBundling.SetData(OriginalGraph);
            TheKDEBundling.DoBundling();
            BundledGraph = TheKDEBundling.RecordsCurrent;
        }

        private Record[][] CreateTestDataset()
        {
            // These two counts fix the dataset at 10 lines of 10 points, so 100 records in all.
            int numberOfLines = 10;
            int numberOfPoints = 10;

            Record[][] graph = new Record[numberOfLines][];
            for (int i = 0; i < numberOfLines; i++)
            {
                graph[i] = new Record[numberOfPoints];
                for (int j = 0; j < numberOfPoints; j++)
                {
                    double yStep = 1.0 / numberOfPoints;
                    // Each line's x-step shrinks from 1/numberOfPoints toward -1/numberOfPoints as
                    // i grows, so the lines fan across one another. For i = 9, xStep = -0.08, and x
                    // runs from 0.9 down to 0.18.
                    double xStep = (1.0 - 2.0 * i / numberOfLines) / numberOfPoints;
                    // Line i starts at x = i/numberOfLines on y = 0, and y rises by 1/numberOfPoints
                    // per point, ending at y = 0.9. For i = 5, xStep is 0, so that line stays
                    // vertical at x = 0.5.
                    graph[i][j] = new Record((double)i / numberOfLines + xStep * j, yStep * j, 1);
                }
            }

            return graph;
        }

        private void ViewOriginalGraph_Paint(object sender, PaintEventArgs e)
        {
            DrawGraph(ViewOriginalGraph, OriginalGraph);
        }

        private void DrawGraph(OpenTK.GLControl view, Record[][] dataset)
        {
            // Each GLControl has its own context, so this must come first or the GL calls below
            // would draw into the other view.
            view.MakeCurrent();
            GL.Viewport(0, 0, ViewBundledGraph.Width, ViewBundledGraph.Height);
            GL.ClearColor(Color.LightGray);
            GL.Clear(ClearBufferMask.ColorBufferBit);
            GL.Color3(Color.Black);


            // Each inner array becomes its own line strip, so separate lines are never joined to
            // one another.
            foreach (var lrec in dataset)
            {
                GL.Begin(BeginMode.LineStrip);

                foreach (var rec in lrec)
                {
                    // Maps the unit square onto OpenGL's -1 to 1 clip range. For example, x = 0.5
                    // gives 0, the centre of the view.
                    GL.Vertex2(rec.X * 2 - 1, rec.Y * 2 - 1);
                }

                GL.End();
            }

            // Drawing went to the back buffer, so nothing appears until this swap.
            view.SwapBuffers();        
        }

        private void ViewBundledGraph_Paint(object sender, PaintEventArgs e)
        {
            DrawGraph(ViewBundledGraph, BundledGraph);
        }

    }
}
