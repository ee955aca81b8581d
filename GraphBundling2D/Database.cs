/*
 * Holds two sets of polylines: originalTraj and a deep copy in CurrentTraj that the bundling code
 * edits, so edits never reach the originals. The constructor fills both from a synthetic dataset,
 * and UpdateDatabase replaces both with copies of a given set.
 */
namespace GraphBundling2D
{
    class Database
    {
        public Vertex[][] CurrentTraj;
        public Vertex[][] originalTraj;

        public Database()
        {
            originalTraj = CreateTestDataset();
            CurrentTraj = CloneDataBase(originalTraj);
        }

        /// <summary>
        /// Creates new outer and inner arrays and a new Vertex per point, so moving vertices in the
        /// copy leaves the source untouched.
        /// </summary>
        private Vertex[][] CloneDataBase(Vertex[][] RecordsOriginal)
        {
            Vertex[][] CurrentRecords = new Vertex[RecordsOriginal.Length][];
            for (int i = 0; i < RecordsOriginal.Length; i++)
            {
                CurrentRecords[i] = new Vertex[RecordsOriginal[i].Length];
                for (int j = 0; j < RecordsOriginal[i].Length; j++)
                {
                    CurrentRecords[i][j] = Vertex.CloneVertex(RecordsOriginal[i][j]);
                }
            }
            return CurrentRecords;
        }

        private Vertex[][] CreateTestDataset()
        {
            int num = 9; //Number of polylines

            int vertCount = 9; //Number of vertices per polyline

            Vertex[][] vertices = new Vertex[num][];
            for (int i = 0; i < num; i++)
            {
                vertices[i] = new Vertex[vertCount];

                for (int j = 0; j < vertCount; j++)
                {
                    double yStep = 1.0 / vertCount;
                    double xStep = (1.0 - 2 * (i + 0.5) / num) / vertCount;

                    vertices[i][j] = new Vertex((double)i / num + xStep * (j + 0.5), yStep * (j + 0.5), 1);
                }
            }
            return vertices;
        }

        public Vertex[][] getOriginalTraj()
        {
            return originalTraj;
        }

        public Vertex[][] getCurrentTraj()
        {
            return CurrentTraj;
        }

        public void UpdateDatabase(Vertex[][] newVertices)
        {
            // Copies twice, so neither array shares Vertex objects with the caller's data or with
            // each other.
            originalTraj = CloneDataBase(newVertices);
            CurrentTraj = CloneDataBase(originalTraj);
        }
    }
}
