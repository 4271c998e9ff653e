using System;
using System.Collections.Generic;

namespace RalnoRo
{
    public class MapDataSet
    {
        /// <summary>
        /// Vrstvy mapy, uchovávají objekty a jejich informace o typu a a atributech.
        /// </summary>
        private List<MapData> _vrstvy;
        public MapDataSet()
        {
            this.Vrstvy = new List<MapData>();
        }
        public List<MapData> Vrstvy
        {
            get { return _vrstvy; }
            set { _vrstvy = value; }
        }

        /// <summary>
        /// Odstraňuje objekty, jejichž rozsah nezasahuje do ohraničení zaslaného od klienta.
        /// </summary>
        /// <param name="hranice">Hranice odeslaná od klienta</param>
        public void Optimalizovat(DataStruct hranice)
        {
            foreach (MapData vrstva in Vrstvy)
                vrstva.Optimalizovat(hranice);
        }
    }

    public class MapData
    {

        public MapData(string nazev)
        {
            this.Nazev = nazev;
            this.Objekty = new List<MapDataRecord>();
        }

        private string _nazev;
        private List<MapDataRecord> _objekty;

        public string Nazev
        {
            get { return _nazev; }
            set { _nazev = value; }
        }
        public List<MapDataRecord> Objekty
        {
            get { return _objekty; }
            set { _objekty = value; }
        }

        /// <summary>
        /// Odstraňuje objekty, jejichž rozsah nezasahuje do ohraničení zaslaného od klienta.
        /// </summary>
        /// <param name="hranice">Hranice odeslaná od klienta</param>
        internal void Optimalizovat(DataStruct hranice)
        {
            for (int i = Objekty.Count - 1; i >= 0; i--)
            {
                //Objekt, jehož rozsah leží celý mimo omezující rámeček, je odstraněn
                double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
                PointD[] souradnice = Objekty[i].Souradnice;
                for (int j = 0; j < Objekty[i].PocetBodu(); j++)
                {
                    minX = Math.Min(minX, souradnice[j].X);
                    minY = Math.Min(minY, souradnice[j].Y);
                    maxX = Math.Max(maxX, souradnice[j].X);
                    maxY = Math.Max(maxY, souradnice[j].Y);
                }
                if (maxX < hranice.MinX || minX > hranice.MaxX || maxY < hranice.MinY || minY > hranice.MaxY)
                    Objekty.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Reprezentuje základní typ objektu podle specifikace formátu "Shapefile"
    /// </summary>
    public enum TypObjektu :byte
    {
        Null_shape = 0,
        Point = 1,
        Poly_line = 3,
        Polygon = 5,
        Multi_point = 8,
        Pointz = 11,
        Poly_linez = 13,
        Polygonz = 15,
        Multi_pointz = 18,
        Pointm = 21,
        Poly_linem = 23,
        Polygonm = 25,
        Multi_pointm = 28,
        Multipatch = 31
    }

    /// <summary>
    /// Označuje, jak je geometrie objektu rozšířena.
    /// </summary>
    public enum NadTypObjektu :byte
    {
        /// <summary>
        /// Nelze zjistit znamená, že objekt má typ null_shape
        /// </summary>
        Nedefinovano = 0,
        /// <summary>
        /// Obsahuje pouze 2 souřadnice. Soubor je dvojrozměrný
        /// </summary>
        Jednoduche = 1,
        /// <summary>
        /// Obsahuje 2 souřadnice a u_proměnnou M. Soubor je místně třírozměrný
        /// </summary>
        Meritko = 2,
        /// <summary>
        /// Obsahuje 3 souřadnice a u_proměnnou M. Soubor je věrně třírozměrný
        /// </summary>
        Zetko = 3
    }

    /// <summary>
    /// Reprezentuje soubor .shp
    /// </summary>
    public class MapDataRecord
    {
        private TypObjektu _typObj;
        private NadTypObjektu _nadTypObj;
        private PointD[] _souradnice;
        private double[] _zSouradnice;
        private double[] _meritka;
        private double _minM;
        private double _maxM;

        public MapDataRecord(int pocetBodu, byte typObjektu)
        {
            Souradnice = new PointD[pocetBodu];
            TypObj = (TypObjektu)typObjektu;
            switch (TypObj)
            {
                case TypObjektu.Point:
                case TypObjektu.Poly_line:
                case TypObjektu.Polygon:
                case TypObjektu.Multi_point:
                    NadTypObj = NadTypObjektu.Jednoduche;
                    break;

                case TypObjektu.Pointm:
                case TypObjektu.Poly_linem:
                case TypObjektu.Polygonm:
                case TypObjektu.Multi_pointm:
                    NadTypObj = NadTypObjektu.Meritko;
                    Meritka = new double[pocetBodu];
                    break;

                case TypObjektu.Pointz:
                case TypObjektu.Poly_linez:
                case TypObjektu.Polygonz:
                case TypObjektu.Multi_pointz:
                    NadTypObj = NadTypObjektu.Zetko;
                    Meritka = new double[pocetBodu];
                    ZSouradnice = new double[pocetBodu];
                    break;
                default:
                    NadTypObj = NadTypObjektu.Nedefinovano;
                    break;
            }
        }

        /// <summary>
        /// Referencuje typ objektu aktuálního záznamu v rámci specifikace formátu Shapefile.
        /// </summary>
        public TypObjektu TypObj
        {
            get { return _typObj; }
            private set { _typObj = value; }
        }

        /// <summary>
        /// Znázorňuje, zda objekt má definované vlastnosti typu [s],[m] či [z].
        /// </summary>
        public NadTypObjektu NadTypObj
        {
            get { return _nadTypObj; }
            private set { _nadTypObj = value; }
        }

        /// <summary>
        /// Uchovává souřadnice jednotlivých bodů
        /// </summary>
        public PointD[] Souradnice
        {
            get { return _souradnice; }
            set { _souradnice = value; }
        }

        /// <summary>
        /// U_proměnná uchovávající relativní nadmořskou výšku objektu
        /// </summary>
        public double[] ZSouradnice
        {
            get { return _zSouradnice; }
            set { _zSouradnice = value; }
        }

        /// <summary>
        /// U_proměnná uchovávající obecný atribut objektu
        /// </summary>
        public double[] Meritka
        {
            get { return _meritka; }
            set { _meritka = value; }
        }

        /// <summary>
        /// Spodní pozorovaná hodnota M
        /// </summary>
        public double MinM
        {
            get { return _minM; }
            set { _minM = value; }
        }

        /// <summary>
        /// Horní pozorovaná hodnota M
        /// </summary>
        public double MaxM
        {
            get { return _maxM; }
            set { _maxM = value; }
        }

        public int PocetBodu()
        {
            return Souradnice.Length;
        }
    }
}
