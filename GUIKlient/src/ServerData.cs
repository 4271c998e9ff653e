using System;
using System.Collections;
using System.Collections.Generic;

namespace GUIKlient
{
    /// <summary>
    /// Lokace a vrstvy, které nabízí server, a jejich výběr.
    /// Výčet vrací každou lokaci a za ní její vrstvy.
    /// </summary>
    public class ServerData : IEnumerable<ServerDataRecord>
    {
        private List<ServerDataRecord> lokace = new List<ServerDataRecord>();
        /// <summary>
        /// Lokace se svými vrstvami.
        /// </summary>
        public List<ServerDataRecord> Lokace
        {
            get { return lokace; }
            set { lokace = value; }
        }

        /// <summary>
        /// Načte řádky od serveru ve tvaru [cesta lokace, cesta vrstvy, cesta vrstvy, ...].
        /// </summary>
        /// <param name="atributy">Řádky od serveru</param>
        public void NactiData(String[][] atributy)
        {
            Lokace = new List<ServerDataRecord>();
            foreach (String[] radek in atributy)
            {
                ServerDataRecord zaznam = new ServerDataRecord(radek[0], true);
                for (int i = 1; i < radek.Length; i++)
                {
                    zaznam.Vrstvy.Add(new ServerDataRecord(radek[i], false));
                }
                Lokace.Add(zaznam);
            }
        }

        /// <summary>
        /// Vytvoří filtr pro server ve tvaru [cesta lokace, "1"/"0", cesta vrstvy, "1"/"0", ...].
        /// </summary>
        /// <returns>Řádky filtru</returns>
        public String[][] Export()
        {
            String[][] vystup = new String[Lokace.Count][];
            for (int i = 0; i < Lokace.Count; i++)
            {
                List<String> radek = new List<String>();
                radek.Add(Lokace[i].Cesta);
                radek.Add(Lokace[i].Platny ? "1" : "0");
                foreach (ServerDataRecord vrstva in Lokace[i].Vrstvy)
                {
                    radek.Add(vrstva.Cesta);
                    radek.Add(vrstva.Platny ? "1" : "0");
                }
                vystup[i] = radek.ToArray();
            }
            return vystup;
        }

        public IEnumerator<ServerDataRecord> GetEnumerator()
        {
            foreach (ServerDataRecord zaznam in Lokace)
            {
                yield return zaznam;
                foreach (ServerDataRecord vrstva in zaznam.Vrstvy)
                {
                    yield return vrstva;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
