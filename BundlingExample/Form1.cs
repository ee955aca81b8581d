/*
 * Shows a window whose Bundle button builds a synthetic set of line strips, runs the KDEBundling
 * bundler on it, and draws the bundler's current records in an OpenGL view. The GL views are
 * created in the Load handler, not in InitializeComponent, so the click handler relies on Load
 * having run first. Each click rebuilds the data and the bundler and redraws the whole frame.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using OpenTK;
using KDEBundling;
using OpenTK.Graphics;
using System.Drawing.Drawing2D;

namespace BundlingExample
{
    public class Form1 : Form
    {
        /// <summary>
        /// Nothing here assigns it, so it stays null and Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button button1;
        /// <summary>
        /// Replaced on every click and read only while drawing in button1_Click.
        /// </summary>
        private KDEBundling.KDEBundling TheKDEBundling;
        private GLControl ViewOriginalGraph;
        private GLControl ViewBundledGraph;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out only the button and hooks Load; the GL views are added later by Form1_Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(276, 330);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "Bundle";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(648, 366);
            this.Controls.Add(this.button1);
            this.Name = "Form1";
            this.Text = "Bundling example";
            this.Load += Form1_Load;
            this.ResumeLayout(false);
        }

        public Form1()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Each click builds fresh data and a new bundler, so no result carries over from an
            // earlier click.
            Record[][] Testset = CreateTestDataset();
            TheKDEBundling = new KDEBundling.KDEBundling();

            TheKDEBundling.SetData(Testset);
            TheKDEBundling.DoBundling();

            // GL calls go to whichever context is current, so this must come before any drawing.
            // The control exists only after Form1_Load.
            ViewBundledGraph.MakeCurrent();
            OpenTK.Graphics.OpenGL.GL.Viewport(0, 0, ViewBundledGraph.Width, ViewBundledGraph.Height);
            OpenTK.Graphics.OpenGL.GL.ClearColor(System.Drawing.Color.LightGray);
            // Clearing wipes the previous frame, so a second click redraws instead of drawing over
            // the old lines.
            OpenTK.Graphics.OpenGL.GL.Clear(OpenTK.Graphics.OpenGL.ClearBufferMask.ColorBufferBit);
            OpenTK.Graphics.OpenGL.GL.Color3(System.Drawing.Color.Black);
            foreach (Record[] records in TheKDEBundling.RecordsCurrent)
            {
                // One Begin/End pair per strip keeps each strip from joining the end of the one
                // before.
                OpenTK.Graphics.OpenGL.GL.Begin(OpenTK.Graphics.OpenGL.BeginMode.LineStrip);
                foreach (Record record in records)
                {
                    // Maps data in [0,1] onto OpenGL's [-1,1] clip range.
                    OpenTK.Graphics.OpenGL.GL.Vertex2(record.X * 2 - 1, record.Y * 2 - 1);
                }
                OpenTK.Graphics.OpenGL.GL.End();
            }
            // Shows the frame drawn into the back buffer.
            ViewBundledGraph.SwapBuffers();
        }

        /// <summary>
        /// Builds 10 strips of 10 records. Strip i starts at (i/10, 0) and steps toward (1 - i/10,
        /// 1), so every strip's sixth record lands on (0.5, 0.5). For i = 2 the x step is 0.06, and
        /// the last record is at (0.74, 0.9).
        /// </summary>
        private Record[][] CreateTestDataset()
        {
            int numberOfLines = 10;
            int numberOfDataPoints = 10;
            Record[][] set = new Record[numberOfLines][];
            for (int i = 0; i < numberOfLines; i++)
            {
                set[i] = new Record[numberOfDataPoints];
                for (int j = 0; j < numberOfDataPoints; j++)
                {
                    var y = 1.0 / numberOfDataPoints;
                    // The x step is (1 - 2i/10)/10: 0.1 for i = 0, 0 for i = 5 (a vertical line at
                    // x = 0.5), and -0.08 for i = 9, so strips past the middle run leftward.
                    var x = (1.0 - 2 * ((double)i / numberOfLines)) / numberOfDataPoints;

                    set[i][j] = new Record((i / (double)numberOfLines) + x * j, y * j, 1);
                }
            }
            return set;
        }

        /// <summary>
        /// The second view starts at x = 318, leaving 6 pixels after the first view, which ends at
        /// 312.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            // Created here rather than in InitializeComponent, so until Load runs,
            // ViewBundledGraph is null.
            ViewOriginalGraph = new GLControl();
            this.ViewOriginalGraph.Location = new System.Drawing.Point(12, 12);
            this.ViewOriginalGraph.Size = new System.Drawing.Size(300, 300);
            this.Controls.Add(this.ViewOriginalGraph);

            this.ViewBundledGraph = new GLControl();
            this.ViewBundledGraph.Location = new System.Drawing.Point(318, 12);
            this.ViewBundledGraph.Size = new System.Drawing.Size(300, 300);
            this.Controls.Add(this.ViewBundledGraph);


        }
    }
}
