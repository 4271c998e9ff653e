using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using RalnoRo;
using System.Windows.Forms;
using System.Drawing;

namespace GUIKlient
{
    /// <summary>
    /// Kontroluje komunikaci klienta.
    /// </summary>
    public class Controler
    {
        //Testovací server
        private const String MujServer = "LANDEVEXSERVER";
        public const int maxZoom = 10;
        private ServerData infoODatech;
        /// <summary>
        /// Informace o datech na serveru
        /// </summary>
        public ServerData InfoODatech
        {
            get { return infoODatech; }
            set { infoODatech = value; }
        }
        private MapDataSet data;
        /// <summary>
        /// Nejvrstvenější informace o datech, které má klient k dispozici
        /// </summary>
        public MapDataSet Data
        {
            get { return data; }
            set { data = value; }
        }
        private IPEndPoint bod;
        /// <summary>
        /// Bod, na kterém Klient očekává Server.
        /// </summary>
        public IPEndPoint Bod
        {
            private get { return bod; }
            set { bod = value; }
        }
        private DataStruct oblast;
        /// <summary>
        /// Zobrazovaná oblast
        /// </summary>
        public DataStruct Oblast
        {
            get { return oblast; }
            set { oblast = value; }
        }
        private DataStruct celkovaOblast;
        /// <summary>
        /// Nejvetší načtená oblast.
        /// </summary>
        public DataStruct CelkovaOblast
        {
            get { return celkovaOblast; }
            set { celkovaOblast = value; }
        }
        private Panel platno;
        /// <summary>
        /// Pedpis plátna na který se vykresluje.
        /// </summary>
        public Panel Platno
        {
            get { return platno; }
            set { platno = value; }
        }
        private DataKDispozici dataKDispozici;
        /// <summary>
        /// Data načtená od serveru.
        /// </summary>
        public DataKDispozici DataKDispozici
        {
            get { return dataKDispozici; }
            set { dataKDispozici = value; }
        }
        private int sirka;
        /// <summary>
        /// Šírka platno
        /// </summary>
        public int Sirka
        {
            get { return sirka; }
            set { sirka = value; }
        }
        private int vyska;
        /// <summary>
        /// Výška platna
        /// </summary>
        public int Vyska
        {
            get { return vyska; }
            set { vyska = value; }
        }
        private int zoom;
        /// <summary>
        /// Hodnota zoomu
        /// </summary>
        public int Zoom
        {
            get { return zoom; }
            set { zoom = value; }
        }
        private float pomerStran;
        /// <summary>
        /// Poměr stran platna.
        /// </summary>
        public float PomerStran
        {
            get { return pomerStran; }
            set { pomerStran = value; }
        }

        /// <summary>
        /// Vytvoří objekt byrokrata
        /// </summary>
        /// <param name="pl">Plátno</param>        
        public Controler(Panel pl)
        {
            // The default endpoint is the local machine on port 1234. Callers can replace it
            // through Bod.
            Bod = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 1234);
            Platno = pl;
            Zoom = 1;
        }
        /// <summary>
        /// Testuje spojení se serverem
        /// </summary>
        /// <returns>Zpráva o výsledku testu spojení.</returns>
        public String TestSpojeni()
        {
            Byte[] data;
            Byte[] answer;
            //Nové připojení
            using (var client = new TcpClient())
            {

                // Only SocketException is turned into "not found". The plain Exception thrown by
                // SendRequest and any other failure pass on to the caller.
                try
                {
                    //Připojení se serverem na danej bod.
                    client.Connect(Bod);
                    //Získání Požadavek Zadostosti
                    data = RalnoRoProtokol.SendRequestConectionTest(MujServer);
                    //Odešlání Požadavek Zadostosti
                    SendRequest(client, data);
                    //Čtení odpovědi od serveru
                    answer = ReadResponse(client);
                    //Vrátí informaci o dostupnosti serveru.
                    if (RalnoRoProtokol.AcceptResponseConectionTest(answer)) { return "Požadovaný server je k dispozici."; }
                    else { return "Požadovaný server nebyl nalezen."; }
                }
                catch (SocketException)
                {
                    return "Požadovaný server nebyl nalezen.";
                }
            }
        }

        /// <summary>
        /// Vytvoří požadavek na vrstvy dat na serveru.
        /// </summary>
        /// <param name="lbox">Okno s checkboxami pro zobrazení</param>
        /// <param name="x">Textbox pro minimální souřadnici hodnoty x, která je na serveru k dispozici.</param>
        /// <param name="y">minimální souřadnici hodnoty y, která je na serveru k dispozici</param>
        /// <param name="xx">maximální souřadnici hodnoty x, která je na serveru k dispozici.</param>
        /// <param name="yy">maximální souřadnici hodnoty y, která je na serveru k dispozici</param>
        public void GetVrstvy(ref CheckedListBox lbox, ref TextBox x, ref TextBox y, ref TextBox xx, ref TextBox yy)
        {
            Byte[] data;
            Byte[] answer;
            using (var client = new TcpClient())
            {
                //Připojení se serverem na danej bod.
                client.Connect(Bod);
                //Získání Požadavek Zadostosti
                data = RalnoRoProtokol.SendRequestGetLayers();
                //Odešlání Požadavek Zadostosti
                SendRequest(client, data);
                //Čtení odpovědi od serveru
                answer = ReadResponse(client);
                //Data To Disp
                DataKDispozici = RalnoRoProtokol.AcceptResponseGetLayers(answer);               
                //Načtení datové struktury z prijatých dat;
                this.InfoODatech = new ServerData();
                this.InfoODatech.NactiData(this.DataKDispozici.atributy);
                //Vypsání rozsahu dat do Textboxů
                x.Text = this.DataKDispozici.MinX.ToString();
                y.Text = this.DataKDispozici.MinY.ToString();
                xx.Text = this.DataKDispozici.MaxX.ToString();
                yy.Text = this.DataKDispozici.MaxY.ToString();
                //Aktualizace seznamu vrstev a lokací
                AktualizujVrstvy(ref lbox);
            }
        }
        /// <summary>
        /// Sestaví požadavek na data ze serveru
        /// </summary>
        /// <param name="lx">Minimální souřadnice x</param>
        /// <param name="ly">Minimální souřadnice y</param>
        /// <param name="px">Maximální souřadnice x</param>
        /// <param name="py">Maximální souřadnice y</param>
        public void GetData(String lx, String ly, String px, String py)
        {
            // InfoODatech is set only by GetVrstvy, so layers must be loaded before data can be
            // requested.
            if (InfoODatech == null){MessageBox.Show("Nejsou vybrané žádné lokace a vrstvy dat.");return;}
            using (var client = new TcpClient())
            {
                try
                {
                    //Testování jestli jsou data ke stáhnutí dostupná
                    if (!(DataDostupna(lx, ly, px, py)))
                    {
                        //Získání požadavku na data
                        Byte[] data = RalnoRoProtokol.SendRequestGetData(Oblast);
                        //Připojení se serverem na danej bod.
                        client.Connect(Bod);
                        //Odešlání Požadavek Zadostosti
                        SendRequest(client, data);
                        //Čtení X bytů
                        Byte[] answer = ReadResponse(client);
                        //Načteni odpovědi
                        Data = RalnoRoProtokol.AcceptResponseGetData(answer);
                        // Records the area that was just downloaded, so later requests inside it
                        // are served from Data without contacting the server.
                        CelkovaOblast = Oblast;
                    }
                    // Repaints in both branches, so a view that needs no download is redrawn from
                    // the cached Data.
                    Platno.Invalidate();
                }
                catch (FormatException ex)
                {
                    MessageBox.Show(ex.Message, "Špatný formát dat");
                }
            }
        }
        /// <summary>
        /// Aktualizuje vrstvy v seznamu vlevo.
        /// </summary>
        /// <param name="lbox">CheckedListBox</param>
        public void AktualizujVrstvy(ref CheckedListBox lbox)
        {
            lbox.Items.Clear();
            if (InfoODatech != null)
            {
                foreach (ServerDataRecord item in InfoODatech)
                {
                    if (item.Lokace)
                    {
                        lbox.Items.Add(item.Cesta, item.Platny);
                    }
                    else
                    {
                        // Layers are indented with three spaces under their location. The shown
                        // text is therefore not always equal to Cesta.
                        lbox.Items.Add("   " + item.Cesta, item.Platny);
                    }
                }
            }
        }
        /// <summary>
        /// Metoda kreslení.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Vykreslit(Object sender, PaintEventArgs e)
        {
            // Drawing also uses InfoODatech and Oblast, and these are always set before Data in
            // GetVrstvy and GetData.
            if (Data == null) { return; }
            Graphics gd = e.Graphics;
            //prochází všechny položky načteného seznamu.
            foreach (var item in InfoODatech.Lokace)
            {
                foreach (var vrstva in item.Vrstvy)
                {
                    if (vrstva.Platny)
                    {
                        foreach (MapData mapdata in Data.Vrstvy)
                        {
                            // Layers are matched to downloaded map data by comparing the layer
                            // path with the map data's name exactly.
                            if (vrstva.Cesta.Equals(mapdata.Nazev))
                            {
                                foreach (var po in mapdata.Objekty)
                                {
                                    if (po.TypObj == TypObjektu.Polygon) { gd.DrawPolygon(Pens.Black, this.ToPoints(po.Souradnice, gd)); }
                                    if (po.TypObj == TypObjektu.Poly_line) { gd.DrawLines(Pens.Black, this.ToPoints(po.Souradnice, gd)); }                                   
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Metoda přepočítající poměry stran.
        /// </summary>
        /// <param name="sirka">Šířka</param>
        /// <param name="vyska">Výška</param>
        /// <param name="x">Souřadnice x</param>
        /// <param name="y">souřadnice y</param>
        /// <param name="zoom">hodnota zoomu</param>
        /// <returns></returns>
        public PointF NastavitPomer(int sirka, int vyska, String x, String y, int zoom)
        {
            this.Sirka = sirka;
            this.Vyska = vyska;
            // When vyska is 0, this produces infinity or NaN, and the value then affects
            // ZmenaOblasti.
            PomerStran = (float)sirka / vyska;
            return this.ZmenaOblasti(x, y, zoom);
        }
        /// <summary>
        /// Metoda pro změnu zobrazované oblasti.
        /// </summary>
        /// <param name="x">Souřadnice x</param>
        /// <param name="y">Souřadnice y</param>
        /// <param name="zoom">Hodnota zoomu</param>
        /// <returns></returns>
        public PointF ZmenaOblasti(String x, String y, int zoom)
        {
            PointF pos = this.TestSouradnic(x, y);
            PointF outPoint = new PointF();
            double xx = this.DataKDispozici.MaxX - pos.X;
            double yy = this.DataKDispozici.MaxY - pos.Y;
            // The x span is replaced by the y span times the panel's aspect ratio, so the returned
            // corner keeps the panel's proportions whatever the data extent is in x.
            xx = yy * this.PomerStran;
            // Y is counted down from DataKDispozici.MaxY in steps of yy/(maxZoom+1), so zoom 0
            // gives MaxY and zoom 10 leaves one step above pos.Y. Example: MaxY 100, pos.Y 0, zoom
            // 2 gives 100 - (100/11)*2 = 81.8, rounded to 82.
            outPoint.Y = (float)Math.Round((this.DataKDispozici.MaxY - (yy / (maxZoom + 1)) * zoom));
            // X runs the same way from pos.X + xx. Example: pos.X 0, yy 100, PomerStran 1.5 gives
            // xx 150, and zoom 2 gives 150 - (150/11)*2 = 122.7, rounded to 123.
            outPoint.X = (float)Math.Round((pos.X + xx - (xx / (maxZoom + 1)) * zoom));
            return outPoint;

        }
        /// <summary>
        /// Počítá jestli jsou zadané souřadnice nadměřitelné
        /// </summary>
        /// <param name="minX">Minimální x</param>
        /// <param name="minY">Minimální y</param>
        /// <param name="maxX">Maximální x</param>
        /// <param name="maxY">Maximální y</param>
        /// <returns>True = nadměřené</returns>
        public Boolean DataDostupna(String minX, String minY, String maxX, String maxY)
        {
            //Nastavení zobrazované oblasti.
            Oblast = this.TestSouradnic(minX, minY, maxX, maxY);
            // The layer and location selection is attached to the request, so the server sends
            // only the chosen layers.
            Oblast.atributy = this.InfoODatech.Export();
            // The download is skipped only when the new area falls inside the largest area already
            // loaded. On first use, CelkovaOblast is still the value it got when the object was
            // created.
            if (DataStruct.Obsahuje(CelkovaOblast, Oblast)) return true; else return false;
        }
        #region Funkce pro práci a čísly a převod konkrétních dat.

        /// <summary>
        /// Testuje četbu čísel.
        /// </summary>
        /// <param name="data">Data k testu</param>
        /// <returns>Co nejvěrnější reprezentaci data.</returns>
        private DataStruct TestSouradnic(String minX, String minY, String maxX, String maxY)
        {
            Double x1, y1, x2, y2;
            // TryParse uses the current culture, so the decimal separator must match the system
            // settings.
            if (!(Double.TryParse(minX, out x1) && Double.TryParse(minY, out y1) && Double.TryParse(maxX, out x2) && Double.TryParse(maxY, out y2)))
            {
                throw new FormatException("Špatně zadané souřadnice pro vykreslení.");
            }
            return new DataStruct(x1, y1, x2, y2);
        }
        /// <summary>
        /// Testuje četbu čísel.
        /// </summary>
        /// <param name="data">Data k testu</param>
        /// <returns>Co nejvěrnější reprezentaci data.</returns>
        private PointF TestSouradnic(String souradniceX, String souradniceY)
        {
            float x, y;
            if (!(float.TryParse(souradniceX, out x) && float.TryParse(souradniceY, out y)))
            {
                throw new FormatException("Špatně zadané souřadnice pro vykreslení.");
            }
            // Coordinates up to one unit outside the server's extent are allowed. Beyond that the
            // call throws ArgumentOutOfRangeException, which GetData's FormatException handler
            // does not catch.
            if (x < (this.DataKDispozici.MinX - 1) || x > (this.DataKDispozici.MaxX + 1) || y < (this.DataKDispozici.MinY - 1) || y > (this.DataKDispozici.MaxY + 1))
            {
                throw new ArgumentOutOfRangeException("Zadané souřadnice nejsou v povoleném rozsahu " + this.DataKDispozici.MinX + " x " + this.DataKDispozici.MinY + " až " + this.DataKDispozici.MaxX + " x " + this.DataKDispozici.MaxY);
            }
            return new PointF(x, y);
        }
        /// <summary>
        /// Odešle požadavek na server.
        /// </summary>
        /// <param name="client">Připojení</param>
        /// <param name="request">Požadavek</param>
        private void SendRequest(TcpClient client, Byte[] request)
        {
            // Connected only reflects the last socket operation. A failed Connect has already
            // thrown before this point.
            if (client.Connected) { client.GetStream().Write(request, 0, request.Length); }
            else throw new Exception("Připojení serveru se nezdařilo.");
        }
        /// <summary>
        /// Načte požadavek.
        /// </summary>
        /// <param name="client">Uživatel</param>
        /// <returns>Odpověď v podobě pole bytů.</returns>
        private Byte[] ReadResponse(TcpClient client)
        {
            List<Byte> answer = new List<Byte>();
            int actual;
            NetworkStream n = client.GetStream();
            while (true)
            {
                // The reply has no length prefix, so bytes are read until the server closes the
                // connection and ReadByte returns -1. A server that keeps the connection open
                // blocks this loop.
                actual = n.ReadByte();
                if (actual == -1) { break; }
                answer.Add((Byte)actual);
            }
            return answer.ToArray();
        }
        /// <summary>
        /// Převede pole bodů na pole bodů které se dávají vykreslit.
        /// </summary>
        /// <param name="data">Body</param>
        /// <param name="g">Graphic do kterého budou zapsány</param>
        /// <returns></returns>
        private Point[] ToPoints(PointD[] data, Graphics g)
        {
            Point[] outData = new Point[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // Maps the point to a percentage of Oblast's width, 0 at MinX and 100 at MaxX.
                // Example: MinX 10, MaxX 30, X 15 gives 25. If MaxX equals MinX, the divisor is
                // zero and the result is infinity or NaN.
                Double xx = (data[i].X - Oblast.MinX) / ((Oblast.MaxX - Oblast.MinX) / 100);
                Double yy = (data[i].Y - Oblast.MinY) / ((Oblast.MaxY - Oblast.MinY) / 100);
                // x = x1+(x2-x1)* ((px-Px1)/Px2-Px1) // y = y1+(y2-y1)* ((py-Py1)/Py2-Py1) 
                outData[i] = new Point((int)(g.VisibleClipBounds.Width / 100 * xx), (int)g.VisibleClipBounds.Height - (int)(g.VisibleClipBounds.Height / 100 * yy));

            }
            return outData;
        }

        #endregion
    }
}
