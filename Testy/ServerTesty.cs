/*
 * Tests the server over real TCP on the fixture's port, using RalnoRoProtokol to build requests
 * and parse replies. The tests cover connection-test names, requests that arrive late or in two
 * parts, the layer list with its extent, data filtered by selection and area, a layer path leading
 * out of the map directory, and malformed requests. Some tests hold a layer's data.shp open for
 * reading to show the server can still read it. The Z-line case creates mapy/Hory for its own use
 * and removes it again.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using RalnoRo;
using Xunit;
using static Testy.SpustenyServer;

namespace Testy
{
    /// <summary>
    /// Shares the fixture's running server and never runs in parallel with KlientTesty, which uses
    /// the same port.
    /// </summary>
    [Collection("Server")]
    public class ServerTesty
    {
        [Fact]
        public void TestSpojeniUznaJenJmenoServeru()
        {
            // Vlákno spojení s klientem, který odešel dřív, než dostal odpověď, doběhne bez
            // výjimky, která by server ukončila.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the OS pick a free port; the listener is needed only to obtain one
            // accepted connection to hand to the handler.
            listener.Start();
            TcpClient odchazejici = new TcpClient();
            odchazejici.Connect((IPEndPoint)listener.LocalEndpoint);
            TcpClient spojeni = listener.AcceptTcpClient();
            listener.Stop();
            // Linger enabled with a zero timeout makes Close reset the connection, so the handler
            // works on a socket whose peer is already gone.
            odchazejici.LingerState = new LingerOption(true, 0);
            odchazejici.Close();
            // The handler runs synchronously on the test thread; an exception escaping it would
            // come out of Invoke as TargetInvocationException and fail the test.
            Assembly.Load("Server").GetType("Server.Program").GetMethod("HandleClientThread", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { spojeni });
            // Only this name is confirmed; another name still gets a reply, which the fixture's
            // start-up loop relies on.
            Assert.True(RalnoRoProtokol.AcceptResponseConectionTest(Posli(RalnoRoProtokol.SendRequestConectionTest("LANDEVEXSERVER"))));
            Assert.False(RalnoRoProtokol.AcceptResponseConectionTest(Posli(RalnoRoProtokol.SendRequestConectionTest("DEMOSERVER"))));
        }

        [Fact]
        public void PozadavekOdeslanyPozdejiSeNeztrati()
        {
            // The whole request is sent after a 300 ms pause, because odeslatPredPauzou defaults
            // to 0.
            byte[] odpoved = Posli(RalnoRoProtokol.SendRequestConectionTest("LANDEVEXSERVER"), 300);
            Assert.True(RalnoRoProtokol.AcceptResponseConectionTest(odpoved));

            // Požadavek na data, jehož zbytek dorazí až po prvních bajtech, se přečte celý.
            DataStruct dotaz = new DataStruct(0, 0, 50, 50);
            dotaz.atributy = new[] { new[] { Mesto, "1", Budovy, "1" } };
            // The first 9 bytes go out immediately, and the rest follows 300 ms later.
            MapDataSet data = RalnoRoProtokol.AcceptResponseGetData(Posli(RalnoRoProtokol.SendRequestGetData(dotaz), 300, 9));
            // Both buildings inside 0..50 are returned.
            Assert.Equal(2, Assert.Single(data.Vrstvy).Objekty.Count);
        }

        [Fact]
        public void SeznamVrstevObsahujeLokaciVrstvyARozsah()
        {
            DataKDispozici data;
            // Vrstvu, kterou má otevřenou jiný čtenář, server přečte také.
            using (File.OpenRead(Path.Combine(Budovy, "data.shp")))
                data = RalnoRoProtokol.AcceptResponseGetLayers(Posli(RalnoRoProtokol.SendRequestGetLayers()));
            string[] lokace = Assert.Single(data.atributy);
            Assert.Equal(Mesto, lokace[0]);
            Assert.Equal(new[] { Budovy, Silnice }, lokace.Skip(1).OrderBy(c => c));
            Assert.Equal(new[] { 0.0, 5, 100, 90 }, new[] { data.MinX, data.MinY, data.MaxX, data.MaxY });
        }

        [Fact]
        public void DataVraciJenVybraneVrstvyAObjektyVOblasti()
        {
            DataStruct dotaz = new DataStruct(0, 0, 50, 50);
            // Each row lists a location path and then its layer paths, every path followed by "1"
            // or "0" for its selection.
            dotaz.atributy = new[] { new[] { Mesto, "1", Budovy, "1", Silnice, "1" } };
            MapDataSet data;
            using (File.OpenRead(Path.Combine(Budovy, "data.shp")))
                data = RalnoRoProtokol.AcceptResponseGetData(Posli(RalnoRoProtokol.SendRequestGetData(dotaz)));
            Assert.Equal(new[] { Budovy, Silnice }, data.Vrstvy.Select(v => v.Nazev));
            Assert.All(data.Vrstvy[0].Objekty, o => Assert.Equal(TypObjektu.Polygon, o.TypObj));
            Assert.All(data.Vrstvy[1].Objekty, o => Assert.Equal(TypObjektu.Poly_line, o.TypObj));
            // Třetí budova, druhá silnice a druhý díl třetí silnice leží mimo oblast.
            Assert.Equal(new[] { 5, 5 }, data.Vrstvy[0].Objekty.Select(o => o.PocetBodu()));
            // Silnice is cut the same way: the first part keeps 3 points and the second keeps 2.
            Assert.Equal(new[] { 3, 2 }, data.Vrstvy[1].Objekty.Select(o => o.PocetBodu()));

            // První budova obklopuje oblast 12..18 a první silnice jí prochází, žádný jejich bod v ní neleží.
            dotaz.MinX = dotaz.MinY = 12;
            dotaz.MaxX = dotaz.MaxY = 18;
            data = RalnoRoProtokol.AcceptResponseGetData(Posli(RalnoRoProtokol.SendRequestGetData(dotaz)));
            // Each layer still returns one object, so an object is kept when it crosses or
            // encloses the area even if none of its points lies inside.
            Assert.Equal(new[] { 1, 1 }, data.Vrstvy.Select(v => v.Objekty.Count));

            // Index 5 is Silnice's flag in the row [Mesto, "1", Budovy, "1", Silnice, "1"];
            // setting it to "0" drops that layer.
            dotaz.atributy[0][5] = "0";
            data = RalnoRoProtokol.AcceptResponseGetData(Posli(RalnoRoProtokol.SendRequestGetData(dotaz)));
            Assert.Equal(new[] { Budovy }, data.Vrstvy.Select(v => v.Nazev));

            // Záznamy linií se souřadnicí Z (typ 13) server přeskočí a vrstvu neztratí.
            string hory = Path.Combine("mapy", "Hory");
            string vrstevnice = Path.Combine(hory, "Vrstevnice");
            Directory.CreateDirectory(vrstevnice);
            // The layer's shapes are read from a file named data.shp inside the layer directory,
            // the same layout the Budovy checks open.
            File.Copy("Vrstevnice.shp", Path.Combine(vrstevnice, "data.shp"), true);
            try
            {
                dotaz.atributy = new[] { new[] { hory, "1", vrstevnice, "1" } };
                data = RalnoRoProtokol.AcceptResponseGetData(Posli(RalnoRoProtokol.SendRequestGetData(dotaz)));
                Assert.Empty(Assert.Single(data.Vrstvy).Objekty);
            }
            finally
            {
                // Removal is required because SeznamVrstevObsahujeLokaciVrstvyARozsah expects
                // Mesto to be the only location.
                Directory.Delete(hory, true);
            }
        }

        [Fact]
        public void VrstvaMimoMapyVraciChybu()
        {
            DataStruct dotaz = new DataStruct(0, 0, 50, 50);
            dotaz.atributy = new[] { new[] { Mesto, "1", "..", "1" } };
            byte[] odpoved = Posli(RalnoRoProtokol.SendRequestGetData(dotaz));
            // The server's error reply surfaces as a plain Exception carrying its message when the
            // reply is parsed.
            Exception chyba = Assert.Throws<Exception>(() => RalnoRoProtokol.AcceptResponseGetData(odpoved));
            Assert.Equal("Vrstva není v adresáři s daty.", chyba.Message);
        }

        /// <summary>
        /// The error message is checked with StartsWith, so the server may add text after it.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 9 }, "Špatný požadavek.")]
        [InlineData(new byte[] { (byte)TypOperace.Info, 0 }, "Špatná velikost požadavku.")]
        [InlineData(new byte[] { (byte)TypOperace.Data, 99, 0, 0, 0 }, "Velikost dat nesouhlasí.")]
        public void PoskozenyPozadavekVraciChybu(byte[] pozadavek, string zprava)
        {
            byte[] odpoved = Posli(pozadavek);
            Exception chyba = Assert.Throws<Exception>(() => RalnoRoProtokol.AcceptResponseGetData(odpoved));
            Assert.StartsWith(zprava, chyba.Message);
        }
    }
}
