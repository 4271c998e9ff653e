using System;
using System.Linq;
using RalnoRo;
using Xunit;
using static Testy.SpustenyServer;

namespace Testy
{
    [Collection("Server")]
    public class ServerTesty
    {
        [Fact]
        public void TestSpojeniUznaJenJmenoServeru()
        {
            Assert.True(RalnoRoProtokol.AcceptResponseConectionTest(Posli(RalnoRoProtokol.SendRequestConectionTest("LANDEVEXSERVER"))));
            Assert.False(RalnoRoProtokol.AcceptResponseConectionTest(Posli(RalnoRoProtokol.SendRequestConectionTest("DEMOSERVER"))));
        }

        [Fact]
        public void PozadavekOdeslanyPozdejiSeNeztrati()
        {
            byte[] odpoved = Posli(RalnoRoProtokol.SendRequestConectionTest("LANDEVEXSERVER"), 300);
            Assert.True(RalnoRoProtokol.AcceptResponseConectionTest(odpoved));
        }

        [Fact]
        public void SeznamVrstevObsahujeLokaciVrstvyARozsah()
        {
            DataKDispozici data = RalnoRoProtokol.AcceptResponseGetLayers(Posli(RalnoRoProtokol.SendRequestGetLayers()));
            string[] lokace = Assert.Single(data.atributy);
            Assert.Equal(Mesto, lokace[0]);
            Assert.Equal(new[] { Budovy, Silnice }, lokace.Skip(1).OrderBy(c => c));
            Assert.Equal(new[] { 0.0, 5, 100, 90 }, new[] { data.MinX, data.MinY, data.MaxX, data.MaxY });
        }

        [Fact]
        public void DataVraciJenVybraneVrstvyAObjektyVOblasti()
        {
            DataStruct dotaz = new DataStruct(0, 0, 50, 50);
            dotaz.atributy = new[] { new[] { Mesto, "1", Budovy, "1", Silnice, "1" } };
            MapDataSet data = RalnoRoProtokol.AcceptResponseGetData(Posli(RalnoRoProtokol.SendRequestGetData(dotaz)));
            Assert.Equal(new[] { Budovy, Silnice }, data.Vrstvy.Select(v => v.Nazev));
            Assert.All(data.Vrstvy[0].Objekty, o => Assert.Equal(TypObjektu.Polygon, o.TypObj));
            Assert.All(data.Vrstvy[1].Objekty, o => Assert.Equal(TypObjektu.Poly_line, o.TypObj));
            // Třetí budova, druhá silnice a druhý díl třetí silnice leží mimo oblast.
            Assert.Equal(new[] { 5, 5 }, data.Vrstvy[0].Objekty.Select(o => o.PocetBodu()));
            Assert.Equal(new[] { 3, 2 }, data.Vrstvy[1].Objekty.Select(o => o.PocetBodu()));

            dotaz.atributy[0][5] = "0";
            data = RalnoRoProtokol.AcceptResponseGetData(Posli(RalnoRoProtokol.SendRequestGetData(dotaz)));
            Assert.Equal(new[] { Budovy }, data.Vrstvy.Select(v => v.Nazev));
        }

        [Fact]
        public void VrstvaMimoMapyVraciChybu()
        {
            DataStruct dotaz = new DataStruct(0, 0, 50, 50);
            dotaz.atributy = new[] { new[] { Mesto, "1", "..", "1" } };
            byte[] odpoved = Posli(RalnoRoProtokol.SendRequestGetData(dotaz));
            Exception chyba = Assert.Throws<Exception>(() => RalnoRoProtokol.AcceptResponseGetData(odpoved));
            Assert.Equal("Vrstva není v adresáři s daty.", chyba.Message);
        }

        [Theory]
        [InlineData(new byte[] { 9 }, "Špatný požadavek.")]
        [InlineData(new byte[] { 2, 0 }, "Špatná velikost požadavku.")]
        [InlineData(new byte[] { 3, 99, 0, 0, 0 }, "Velikost dat nesouhlasí.")]
        public void PoskozenyPozadavekVraciChybu(byte[] pozadavek, string zprava)
        {
            byte[] odpoved = Posli(pozadavek);
            Exception chyba = Assert.Throws<Exception>(() => RalnoRoProtokol.AcceptResponseGetData(odpoved));
            Assert.StartsWith(zprava, chyba.Message);
        }
    }
}
