/*
 * xUnit tests for QuanotraDrv and QuanotraInstance. They write setari.ini, command files,
 * erori.log and a journal into the folder from GetProcessFolder, so tests share these files on
 * disk. Some tests set PP7DEVICE_SERIAL and PP7DEVICE_JOURNAL and expect GetIdSerial and
 * TrimiteComenzi to use them.
 */
using System;
using System.IO;
using Quanotra;
using Xunit;

namespace Quanotra.Tests
{
    public class QuanotraDrvTests
    {
        /// <summary>
        /// Computed once, so every path in these tests joins to the same folder in which
        /// SetariDict.LoadFrom resolves a relative name.
        /// </summary>
        private static readonly string folder = QuanotraDrv.GetProcessFolder();

        private static void ScrieSetari(string port, string licenta)
        {
            // Only the port and licence vary between tests, and the other four keys stay fixed.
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

            // With only Licenta present, IncarcaSetari must still return true and use COM1 and
            // 9600 for the missing keys.
            File.WriteAllText(Path.Combine(folder, "setari.ini"), "Licenta=ABC\n");
            drv = new QuanotraDrv();
            Assert.True(drv.IncarcaSetari());
            Assert.Equal("COM1", drv.ComPort);
            Assert.Equal(9600, drv.Viteza);

            // With no settings file, IncarcaSetari is expected to return false rather than throw.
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

            // lipsa.inp is never created, so this checks the missing-file case.
            drv.Fisier = Path.Combine(folder, "lipsa.inp");
            Assert.False(drv.AddFisierLaComenzi());
        }

        [Fact]
        public void LogError_AdaugaOLinieInEroriLog()
        {
            string log = Path.Combine(folder, "erori.log");
            // Deleting first makes the line count exact: two calls must give exactly two lines,
            // the second ending in " - P -> Payment fail - 0".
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
            // A new GUID in the event name keeps this test apart from any other instance using a
            // fixed name.
            string eveniment = "QuanotraTest" + Guid.NewGuid();

            using (QuanotraInstance prima = new QuanotraInstance(eveniment, "Quanotra"))
            using (QuanotraInstance aDoua = new QuanotraInstance(eveniment, "Quanotra"))
            {
                // The first instance with a name reports not running, and the second reports
                // running while the first is still undisposed.
                Assert.False(prima.IsRunning);
                Assert.True(aDoua.IsRunning);
            }
        }

        [Fact]
        public void TestComm_AdevaratDoarCuPortInSetari()
        {
            ScrieSetari("COM1", "");
            QuanotraDrv drv = new QuanotraDrv();
            drv.IncarcaSetari();
            Assert.True(drv.TestComm());

            // Reloading on the same object with an empty port must make TestComm false, so
            // IncarcaSetari has to replace the earlier values.
            ScrieSetari("", "");
            drv.IncarcaSetari();
            Assert.False(drv.TestComm());
        }

        [Fact]
        public void GetIdSerial_DaSeriaFiscalaACasei()
        {
            ScrieSetari("COM1", "");
            QuanotraDrv drv = new QuanotraDrv();
            drv.IncarcaSetari();

            Environment.SetEnvironmentVariable("PP7DEVICE_SERIAL", "AB12345678");
            try
            {
                Assert.Equal("AB12345678", drv.GetIdSerial());
            }
            finally
            {
                // Clearing the variable in finally keeps the serial from leaking into later tests.
                Environment.SetEnvironmentVariable("PP7DEVICE_SERIAL", null);
            }
        }

        [Fact]
        public void TrimiteComenzi_FaraLicentaNuTrimiteComenzile()
        {
            string jurnal = Path.Combine(folder, "pp7device.journal");
            // The journal is deleted before its path goes into the environment, so the assertion
            // sees only this run's lines.
            File.Delete(jurnal);
            Environment.SetEnvironmentVariable("PP7DEVICE_JOURNAL", jurnal);

            ScrieSetari("COM1", "");
            QuanotraDrv drv = new QuanotraDrv();
            drv.IncarcaSetari();
            drv.Fisier = Path.Combine(folder, "cashfile.inp");
            // A sale, a payment and an X line are written, yet with an empty licence the journal
            // must hold only "17;".
            File.WriteAllText(drv.Fisier, "S;Paine;1;2.50;1\nP;0;250\nX;\n");
            drv.AddFisierLaComenzi();

            drv.TrimiteComenzi();

            Assert.Equal(new[] { "17;" }, File.ReadAllLines(jurnal));
        }
    }
}
