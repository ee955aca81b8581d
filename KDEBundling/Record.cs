/*
 * Holds one trail point: a position plus two time values that resampling carries over and
 * re-spaces.
 */
namespace KDEBundling
{
    public class Record
    {
        public double X;
        public double Y;
        public double Z;
        public double TimeNormelized;
        public double TimeInt;
        /// <summary>
        /// Copies all five values into a new instance, so moving the copy leaves r unchanged.
        /// </summary>
        public static Record Clone(Record r)
        {
            return new Record(r.X, r.Y, r.Z, r.TimeNormelized, r.TimeInt);
        }

        public Record(double x, double y, double z, double time, double timeInt)
        {
            X = x;
            Y = y;
            Z = z;
            TimeNormelized = time;
            TimeInt = timeInt;
        }
        /// <summary>
        /// Both time values start at zero.
        /// </summary>
        public Record(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
            TimeNormelized = 0.0d;
            TimeInt = 0.0d;
        }
    }
}
