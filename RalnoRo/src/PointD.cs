/*
 * Mutable pair of double X and Y values used as vertices of map records. AcceptResponseGetData
 * fills each one through the parameterless constructor and setters.
 */
namespace RalnoRo
{
    /// <summary>
    /// Reprezonetuje bod v celkovém náhodném rozsahu s double-přesností.
    /// </summary>
    public class PointD
    {
        private double _x;
        private double _y;

        public double X
        {
            get { return _x; }
            set { _x = value; }
        }
        public double Y
        {
            get { return _y; }
            set { _y = value; }
        }

        public PointD(double x, double y)
        {
            X = x;
            Y = y;
        }

        public PointD()
        { }
    }
}
