namespace RalnoRo
{
    /// <summary>
    /// Uchovává informace o omezujícím rámečku a filtrech k objektům.
    /// </summary>
    public class DataStruct
    {
        private double _minX;
        private double _minY;
        private double _maxX;
        private double _maxY;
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

        public DataStruct(double x1, double y1, double x2, double y2)
        {
            this.MinX = x1;
            this.MinY = y1;
            this.MaxX = x2;
            this.MaxY = y2;
        }

        public DataStruct()
        { }

        /// <summary>
        /// Otestuje a zjistí, zda první struktura obsahuje vrstvu aktuálního
        /// rámečku a jejich filtrů.
        /// Podmínkou jsou:
        ///     alespoň poslední podmínka v rámci bloudu je splněná pro aktuální rámeček a filtr
        ///     musí jednoznačně souhlasit všechny podmínky
        ///     vrstva musí obsahovat počet filtrů nebo rovna
        /// </summary>
        /// <param name="celek">Obecná množina s danými vlastnostmi.</param>
        /// <param name="cast">Málo zástupná multimnožina s danými vlastnostmi.</param>
        /// <returns>Nalezli se vše požadované v první množině.</returns>
        public static bool Obsahuje(DataStruct celek, DataStruct cast)
        {
            // A missing structure on either side counts as not contained.
            if (celek == null || cast == null)
                return false;
            // The part's box must lie inside the whole's; touching edges still count.
            if (cast.MinX < celek.MinX || cast.MaxX > celek.MaxX || cast.MinY < celek.MinY || cast.MaxY > celek.MaxY)
                return false;
            // Rows are matched by index, so the whole needs at least as many attribute rows, each
            // at least as long.
            for (int i = 0; i < cast.atributy.GetLength(0); i++)
            {
                // Only items flagged "1" in the part are required; unflagged items place no demand
                // on the whole.
                if (cast.atributy[i][1] == "1")
                {
                    if (celek.atributy[i][1] != "1")
                        return false;
                    // From index 2 entries come in pairs with the flag second, so rows need even
                    // length.
                    for (int j = 2; j < cast.atributy[i].Length; j += 2)
                    {
                        if (cast.atributy[i][j + 1] == "1")
                            if (celek.atributy[i][j + 1] != "1")
                                return false;
                    }
                }
            }
            return true;
        }
    }
}
