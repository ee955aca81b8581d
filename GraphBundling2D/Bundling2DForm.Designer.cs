namespace GraphBundling2D
{
    partial class Bundling2DForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button bundleButton;
        private System.Windows.Forms.Button Bundle20Button;
        private System.Windows.Forms.CheckBox ShowPointscheckBox;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.PictureBox PictureBoxBundling;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.bundleButton = new System.Windows.Forms.Button();
            this.Bundle20Button = new System.Windows.Forms.Button();
            this.ShowPointscheckBox = new System.Windows.Forms.CheckBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.PictureBoxBundling = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.PictureBoxBundling)).BeginInit();
            this.SuspendLayout();
            // 
            // bundleButton
            // 
            this.bundleButton.Location = new System.Drawing.Point(380, 100);
            this.bundleButton.Margin = new System.Windows.Forms.Padding(2);
            this.bundleButton.Name = "bundleButton";
            this.bundleButton.Size = new System.Drawing.Size(82, 26);
            this.bundleButton.TabIndex = 0;
            this.bundleButton.Text = "Bundle";
            this.bundleButton.UseVisualStyleBackColor = true;
            this.bundleButton.Click += new System.EventHandler(this.bundle_Click);
            // 
            // Bundle20Button
            // 
            this.Bundle20Button.Location = new System.Drawing.Point(380, 130);
            this.Bundle20Button.Margin = new System.Windows.Forms.Padding(2);
            this.Bundle20Button.Name = "Bundle20Button";
            this.Bundle20Button.Size = new System.Drawing.Size(82, 28);
            this.Bundle20Button.TabIndex = 1;
            this.Bundle20Button.Text = "Bundle 20x";
            this.Bundle20Button.UseVisualStyleBackColor = true;
            this.Bundle20Button.Click += new System.EventHandler(this.bundle20Button_Click);
            // 
            // ShowPointscheckBox
            // 
            this.ShowPointscheckBox.AutoSize = true;
            this.ShowPointscheckBox.Checked = true;
            this.ShowPointscheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ShowPointscheckBox.Location = new System.Drawing.Point(380, 162);
            this.ShowPointscheckBox.Margin = new System.Windows.Forms.Padding(2);
            this.ShowPointscheckBox.Name = "ShowPointscheckBox";
            this.ShowPointscheckBox.Size = new System.Drawing.Size(85, 17);
            this.ShowPointscheckBox.TabIndex = 2;
            this.ShowPointscheckBox.Text = "Show Points";
            this.ShowPointscheckBox.UseVisualStyleBackColor = true;
            this.ShowPointscheckBox.CheckedChanged += new System.EventHandler(this.ShowPointscheckBox_CheckedChanged);
            // 
            // textBox1
            // 
            this.textBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox1.Location = new System.Drawing.Point(12, 12);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(450, 71);
            this.textBox1.TabIndex = 3;
            this.textBox1.Text = "C. Obtabex, O. Peldalix, and A. Peldetor. 2012.\r\nGraph Bundling by Kernel Density Estimat" +
    "ion.\r\nComp. Graph. Forum 31, 3pt1 (June 2012), 865-874.";
            this.textBox1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // PictureBoxBundling
            // 
            this.PictureBoxBundling.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.PictureBoxBundling.Location = new System.Drawing.Point(12, 89);
            this.PictureBoxBundling.Name = "PictureBoxBundling";
            this.PictureBoxBundling.Size = new System.Drawing.Size(350, 351);
            this.PictureBoxBundling.TabIndex = 4;
            this.PictureBoxBundling.TabStop = false;
            // 
            // Bundling2DForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(469, 452);
            this.Controls.Add(this.PictureBoxBundling);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.ShowPointscheckBox);
            this.Controls.Add(this.Bundle20Button);
            this.Controls.Add(this.bundleButton);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "Bundling2DForm";
            this.Text = "KDE Bundling CPU - test dataset";
            ((System.ComponentModel.ISupportInitialize)(this.PictureBoxBundling)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
