using System;
using System.IO;
using Quanotra;
using Xunit;

namespace Quanotra.Tests
{
    public class QuanotraDrvTests
    {
        private static readonly string folder = QuanotraDrv.GetProcessFolder();

        private static void ScrieSetari(string port, string licenta)
        {
            File.WriteAllText(Path.Combine(folder, "setari.ini"), "Port=" + port + "\nViteza=19200\nTimeout=4000\nIdentificator=1\nParola=000\nLicenta=" + licenta + "\n");
        }

        [Fact]
        public void IncarcaSetari_CitesteSetariIniDinFolderulBibliotecii()
        {
            ScrieSetari("COM3", "ABC");
            QuanotraDrv drv = new QuanotraDrv();

            Assert.True(drv.IncarcaSetari());
            Assert.Equal("COM3", drv.ComPort);
            Assert.Equal(19200, drv.Viteza);
            Assert.Equal("ABC", drv.Licenta);

            File.Delete(Path.Combine(folder, "setari.ini"));
            Assert.False(new QuanotraDrv().IncarcaSetari());
        }

        [Fact]
        public void AddFisierLaComenzi_CitesteDoarUnFisierCareExista()
        {
            QuanotraDrv drv = new QuanotraDrv();
            drv.Fisier = Path.Combine(folder, "cashfile.inp");
            File.WriteAllText(drv.Fisier, "X;\n");

            Assert.True(drv.AddFisierLaComenzi());

            drv.Fisier = Path.Combine(folder, "lipsa.inp");
            Assert.False(drv.AddFisierLaComenzi());
        }

        [Fact]
        public void LogError_AdaugaOLinieInEroriLog()
        {
            string log = Path.Combine(folder, "erori.log");
            File.Delete(log);

            QuanotraDrv.LogError("S", "Sale fail - 0");
            QuanotraDrv.LogError("P", "Payment fail - 0");

            string[] lines = File.ReadAllLines(log);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(" - P -> Payment fail - 0", lines[1]);
        }

        [Fact]
        public void QuanotraInstance_ADouaCopieEsteIsRunning()
        {
            string eveniment = "QuanotraTest" + Guid.NewGuid();

            using (QuanotraInstance prima = new QuanotraInstance(eveniment, "Quanotra"))
            using (QuanotraInstance aDoua = new QuanotraInstance(eveniment, "Quanotra"))
            {
                Assert.False(prima.IsRunning);
                Assert.True(aDoua.IsRunning);
            }
        }
    }
}
