/*
 * Tests the client's Controler and main window against the server that the Server collection
 * fixture starts on the Mesto sample with its Budovy and Silnice layers. NactenyControler loads
 * the layer list into this class's own list and boxes. Vyber then sets the selection by path
 * before GetData requests an area. An unreachable server is simulated by pointing Bod at
 * VolnyPort, so any request that really goes out throws SocketException.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using GUIKlient;
using RalnoRo;
using Xunit;
using static Testy.SpustenyServer;

namespace Testy
{
    /// <summary>
    /// Joining the Server collection gives the class the shared running server and keeps its tests
    /// from running in parallel with ServerTesty.
    /// </summary>
    [Collection("Server")]
    public class KlientTesty
    {
        private CheckedListBox seznam = new CheckedListBox();
        private TextBox minX = new TextBox();
        private TextBox minY = new TextBox();
        private TextBox maxX = new TextBox();
        private TextBox maxY = new TextBox();

        /// <summary>
        /// Works on the class fields, so after the call the tests read the list and the boxes
        /// directly.
        /// </summary>
        private Controler NactenyControler()
        {
            Controler controler = new Controler(new Panel());
            controler.GetVrstvy(ref seznam, ref minX, ref minY, ref maxX, ref maxY);
            return controler;
        }

        /// <summary>
        /// Sets every record and clears the ones not named, so each call replaces the whole
        /// selection instead of adding to it.
        /// </summary>
        private static void Vyber(Controler controler, params string[] cesty)
        {
            foreach (ServerDataRecord zaznam in controler.InfoODatech)
                zaznam.Platny = cesty.Contains(zaznam.Cesta);
        }

        [Fact]
        public void OknoNacteVrstvyZobraziVybranouVrstvuAPriblizi()
        {
            using (HlavniOkno okno = new HlavniOkno())
            {
                okno.Show();
                // Buttons are found by their caption, so changing a caption in HlavniOkno breaks
                // this lookup.
                okno.Controls.OfType<Button>().Single(b => b.Text == "Načíst vrstvy").PerformClick();
                CheckedListBox seznamOkna = okno.Controls.OfType<CheckedListBox>().Single();
                // Row 0 is the Mesto location; the layer row is located by its three-space indent.
                seznamOkna.SetItemChecked(0, true);
                seznamOkna.SetItemChecked(seznamOkna.Items.IndexOf("   " + Budovy), true);
                okno.Controls.OfType<Button>().Single(b => b.Text == "Zobrazit").PerformClick();
                // Only the checked layer comes back, and Silnice is absent.
                Assert.Equal(Budovy, Assert.Single(okno.Controler.Data.Vrstvy).Nazev);

                // Zoom 3 počítá horní okraj od MaxY 90 dolů: 90 - (85 / 11) * 3 = 66.8.
                okno.Controls.OfType<TrackBar>().Single().Value = 3;
                Assert.Equal(3, okno.Controler.Zoom);
                // The last TextBox in Controls is maxY because of the AddRange order in
                // HlavniOkno.
                Assert.Equal("67", okno.Controls.OfType<TextBox>().Last().Text);
                Assert.Equal(67, okno.Controler.Oblast.MaxY);
            }
        }

        [Fact]
        public void TestSpojeniNajdeJenBeziciServer()
        {
            Controler controler = new Controler(new Panel());
            // The default endpoint reaches the fixture's server; a port with no listener produces
            // the not-found message instead of an exception.
            Assert.Equal("Požadovaný server je k dispozici.", controler.TestSpojeni());
            controler.Bod = new IPEndPoint(IPAddress.Loopback, VolnyPort());
            Assert.Equal("Požadovaný server nebyl nalezen.", controler.TestSpojeni());
        }

        [Fact]
        public void GetVrstvyVypiseLokaceVrstvyARozsah()
        {
            NactenyControler();
            Assert.Equal(Mesto, seznam.Items[0]);
            Assert.Equal(new[] { "   " + Budovy, "   " + Silnice }, seznam.Items.Cast<string>().Skip(1).OrderBy(c => c));
            // This is the extent the server reports for the sample, the same values ServerTesty
            // checks.
            Assert.Equal(new[] { "0", "5", "100", "90" }, new[] { minX.Text, minY.Text, maxX.Text, maxY.Text });
        }

        [Fact]
        public void VykreslitKresliJenVybraneVrstvy()
        {
            Controler controler = NactenyControler();
            Vyber(controler, Mesto, Budovy, Silnice);
            // Both layers are loaded here; the second Vyber deselects Silnice without a new
            // request, so Vykreslit must filter by the current selection, not by what was loaded.
            controler.GetData("0", "0", "50", "50");
            Vyber(controler, Mesto, Budovy);
            using (Bitmap obraz = new Bitmap(100, 100))
            using (Graphics g = Graphics.FromImage(obraz))
            {
                g.Clear(Color.White);
                // Vykreslit is called directly with a 100 x 100 bitmap as its surface, and the
                // sender is null.
                controler.Vykreslit(null, new PaintEventArgs(g, new Rectangle(0, 0, 100, 100)));
                // Levý okraj budovy 10..20 leží na pixelu x 20, y 60..80; silnice vede bodem 50 x 50.
                Assert.True(Cerne(obraz, 20, 70));
                Assert.False(Cerne(obraz, 50, 50));
            }
        }

        /// <summary>
        /// Checks a 3 x 3 neighbourhood so that a stroke off by one pixel still counts. x and y
        /// must be at least 1 away from the bitmap edge, or GetPixel throws.
        /// </summary>
        private static bool Cerne(Bitmap obraz, int x, int y)
        {
            for (int i = x - 1; i <= x + 1; i++)
                for (int j = y - 1; j <= y + 1; j++)
                    if (obraz.GetPixel(i, j).ToArgb() == Color.Black.ToArgb())
                        return true;
            return false;
        }

        [Fact]
        public void GetDataVNacteneOblastiSeServeruNepta()
        {
            Controler controler = NactenyControler();
            Vyber(controler, Mesto, Budovy);
            controler.GetData("0", "0", "50", "50");
            MapDataSet data = controler.Data;
            // From here on, any request that reaches the network throws, so a call that does not
            // throw shows the data came from what was already loaded.
            controler.Bod = new IPEndPoint(IPAddress.Loopback, VolnyPort());

            controler.GetData("10", "10", "40", "40");
            Assert.Same(data, controler.Data);
            // Area 0..60 reaches past the loaded 0..50 in x, so the request goes out.
            Assert.Throws<SocketException>(() => controler.GetData("0", "0", "60", "50"));
            Vyber(controler, Mesto, Budovy, Silnice);
            // The area lies inside the loaded one, but the added Silnice layer still forces a
            // request.
            Assert.Throws<SocketException>(() => controler.GetData("10", "10", "40", "40"));
        }

        [Fact]
        public void NastavitPomerPocitaRohPodleZoomuAStran()
        {
            Controler controler = new Controler(new Panel());
            // The extent is set directly, so this test needs no server.
            controler.DataKDispozici = new DataKDispozici { MinX = 0, MinY = 0, MaxX = 200, MaxY = 100 };
            // Příklad z ZmenaOblasti: MaxY 100, y 0, poměr 1.5 a zoom 2 dávají 123 x 82.
            Assert.Equal(new PointF(123, 82), controler.NastavitPomer(150, 100, "0", "0", 2));
            // A negative min x is rejected with ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => controler.NastavitPomer(150, 100, "-5", "0", 2));
        }
    }
}
