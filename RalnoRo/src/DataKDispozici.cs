/*
 * Holds the extent and attribute table a server offers. SendResponseGetLayers writes it after the
 * attribute arrays, and AcceptResponseGetLayers rebuilds it from those bytes.
 */
namespace RalnoRo
{
    /// <summary>
    ///  Reaprezentuje hranice a filtry odeslaný serverem.
    /// </summary>
    public class DataKDispozici
    {
        private double _minX;
        private double _minY;
        private double _maxX;
        private double _maxY;
        /// <summary>
        /// SendResponseGetLayers reads its length directly, so it must be set before sending.
        /// </summary>
        private string[][] _atributy;

        public double MinX
        {
            get { return _minX; }
            set { _minX = value; }
        }

        public double MinY
        {
            get { return _minY; }
            set { _minY = value; }
        }

        public double MaxX
        {
            get { return _maxX; }
            set { _maxX = value; }
        }

        public double MaxY
        {
            get { return _maxY; }
            set { _maxY = value; }
        }

        public string[][] atributy
        {
            get { return _atributy; }
            set { _atributy = value; }
        }

        public DataKDispozici()
        {
            // Min above max marks an empty box: MinX = double.MaxValue and MaxX = double.MinValue
            // leave no X between them until real bounds are set.
            this.MaxX = this.MaxY = double.MinValue;
            this.MinX = this.MinY = double.MaxValue;
        }
    }
}
