using System;

namespace GraphBundling2D
{
    /// <summary>
    /// Minimal helper class to serve as a building block in methods requiring vectors
    /// Uses public fields for performance and easy object initialization
    /// </summary>
    public class Vector2
    {
        /// <summary>
        /// Horizontal coordinate
        /// </summary>
        public float X;

        /// <summary>
        /// Vertical coordinate
        /// </summary>
        public float Y;

        /// <summary>
        /// Normalizes the current vector to the unit vector
        /// </summary>
        public void Normalize()
        {
            // A zero-length vector divides by zero here and yields NaN, so ApplyGradient tests for
            // zero before calling.
            double d = Math.Sqrt(this.X * this.X + this.Y * this.Y);
            this.X = (float)(this.X / d);
            this.Y = (float)(this.Y / d);
        }//Normalize
    }//Vector2
}
