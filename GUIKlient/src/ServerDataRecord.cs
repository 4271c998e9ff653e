using System;
using System.Collections.Generic;

namespace GUIKlient
{
    /// <summary>
    /// Lokace nebo vrstva na serveru a informace, zda je vybraná.
    /// </summary>
    public class ServerDataRecord
    {
        private String cesta;
        /// <summary>
        /// Cesta tak, jak ji zaslal server.
        /// </summary>
        public String Cesta
        {
            get { return cesta; }
            set { cesta = value; }
        }
        private Boolean lokace;
        /// <summary>
        /// True pro lokaci, false pro vrstvu.
        /// </summary>
        public Boolean Lokace
        {
            get { return lokace; }
            set { lokace = value; }
        }
        private Boolean platny;
        /// <summary>
        /// Vybraná pro zobrazení.
        /// </summary>
        public Boolean Platny
        {
            get { return platny; }
            set { platny = value; }
        }
        private List<ServerDataRecord> vrstvy;
        /// <summary>
        /// Vrstvy lokace.
        /// </summary>
        public List<ServerDataRecord> Vrstvy
        {
            get { return vrstvy; }
            set { vrstvy = value; }
        }

        /// <summary>
        /// Vytvoří nevybraný záznam.
        /// </summary>
        /// <param name="cesta">Cesta ze serveru</param>
        /// <param name="lokace">True pro lokaci</param>
        public ServerDataRecord(String cesta, Boolean lokace)
        {
            Cesta = cesta;
            Lokace = lokace;
            Vrstvy = new List<ServerDataRecord>();
        }
    }
}
