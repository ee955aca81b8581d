/*
 * A mutable point with X, Y, Z coordinates and a colour, used as a polyline vertex; bundling moves
 * vertices by setting X and Y in place.
 */
using System.Drawing;

namespace GraphBundling2D
{
    class Vertex
    {
        private double X;
        private double Y;
        private double Z;
        private Color color;

        public Vertex(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;                
            // Defaults to opaque black.
            color = Color.FromArgb(255, 0, 0, 0);
        }

        public Vertex(double x, double y, double z, Color col)
        {
            X = x;
            Y = y;
            Z = z;            
            color = col;
        }

        /// <summary>
        /// Copies all four fields into a new object; Color is a struct, so the clone shares no
        /// state with the source.
        /// </summary>
        public static Vertex CloneVertex(Vertex vertex)
        {
            return new Vertex( vertex.getX(), vertex.getY() , vertex.getZ() , vertex.getColor());
        }


        #region getter methods

        public double getX()
        {
            return X;
        }

        public double getY()
        {
            return Y;
        }

        public double getZ()
        {
            return Z;
        }

        public Color getColor()
        {
            return color;
        }
        #endregion

        #region setter methods
        public void setX(double x)
        {
            this.X = x;
        }

        public void setY(double y)
        {
            Y = y;
        }

        public void setZ(double z)
        {
            Z = z;
        }

        public void setColor(Color c)
        {
            color = c;
        }
        #endregion

        /// <summary>
        /// Compares the coordinates with exact double equality and the colours with ==. This
        /// overload does not override object.Equals, so collections using default equality still
        /// compare references.
        /// </summary>
        public bool Equals(Vertex vert)
        {
            if (X == vert.getX() && Y == vert.getY() && Z == vert.getZ() && color == vert.getColor())
            {
                return true;
            }
            else { return false; }
        }
    }    
}
