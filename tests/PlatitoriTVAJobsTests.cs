/*
 * Tests PlatitoriTVA library functions that show dialogs or write files in the current directory.
 * A background STA thread runs a message loop like a program's UI thread. CuDialoguri posts the
 * code under test to that thread, while another thread answers the dialogs one by one through
 * Ferestre or xdotool. For each such run the current directory is switched to the given folder and
 * restored afterwards. The ServerWeb fixture serves the download for the kit test.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using PlatitoriTVA;
using Xunit;

namespace Teste
{
    /// <summary>Lucrarile bibliotecii care deschid dialoguri sau scriu fisiere in folderul curent.</summary>
    public class PlatitoriTVAJobsTests : IClassFixture<ServerWeb>
    {
        readonly ServerWeb web;

        public PlatitoriTVAJobsTests(ServerWeb web) { this.web = web; }

        /// <summary>Firul de interfata al testelor, cu bucla lui de mesaje, ca al unui program.</summary>
        static readonly Control ui = PornesteUI();

        static Control PornesteUI()
        {
            // The control is created on the new thread, so that thread owns its handle and
            // BeginInvoke calls run there. gata is set once the handle exists; calls posted before
            // Application.Run starts wait in the queue until the loop pumps them.
            Control c = null;
            ManualResetEvent gata = new ManualResetEvent(false);
            // The thread is a background thread, so its endless loop does not keep the test
            // process alive.
            Thread t = new Thread(() => { c = new Control(); c.CreateControl(); gata.Set(); Application.Run(); }) { IsBackground = true };
            // Uses STA, which Windows Forms dialogs require.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            gata.WaitOne();
            return c;
        }

        /// <summary>Ruleaza actiunea pe firul de interfata, in folderul dat; un alt fir raspunde dialogurilor, pe rand.</summary>
        internal static bool[] CuDialoguri(string folder, Action actiune, params Func<bool>[] raspunsuri)
        {
            string vechi = Directory.GetCurrentDirectory();
            // The current directory is process-wide. Tests do not run in parallel, so changing it
            // here affects only this test.
            Directory.SetCurrentDirectory(folder);
            bool[] gasite = new bool[raspunsuri.Length];
            // Responders run one after another on their own thread, and each result is kept at its
            // index. Example: two responders give two results, each false if its window never
            // came.
            Thread t = new Thread(() => { for (int i = 0; i < raspunsuri.Length; i++) gasite[i] = raspunsuri[i](); });
            t.Start();
            try
            {
                Exception eroare = null;
                ManualResetEvent gata = new ManualResetEvent(false);
                // The action runs on the UI thread so its dialogs have a message loop while this
                // thread waits. An exception is kept and rethrown here so that it fails the test.
                ui.BeginInvoke((Action)(() =>
                {
                    try { actiune(); } catch (Exception e) { eroare = e; }
                    gata.Set();
                }));
                // Allows up to 60 seconds for the action, dialogs included.
                Assert.True(gata.WaitOne(60000), "actiunea nu s-a terminat");
                if (eroare != null) throw eroare;
            }
            finally
            {
                // Waits for the responders even when the action failed, since each one bounds its
                // own wait, and then restores the directory.
                t.Join();
                Directory.SetCurrentDirectory(vechi);
            }
            return gasite;
        }

        /// <summary>Raspunde "Yes" (butonul implicit) cu tasta Enter, prin xdotool, pana se inchide fereastra.</summary>
        static bool ApasaEnter(string titlu)
        {
            // Allows up to 20 seconds for the window to appear; each check after that waits up to
            // 1 second.
            IntPtr f = Ferestre.Gaseste(titlu, 20);
            // Presses Enter at most 40 times, every half second, while the same window handle is
            // still found.
            for (int i = 0; i < 40 && f != IntPtr.Zero && Ferestre.Gaseste(titlu, 1) == f; i++)
            {
                Process.Start(new ProcessStartInfo("xdotool", "key --window " + f + " Return") { UseShellExecute = false, RedirectStandardError = true }).WaitForExit();
                Thread.Sleep(500);
            }
            // Returns true only if the window appeared and then went away.
            return f != IntPtr.Zero && Ferestre.Gaseste(titlu, 1) != f;
        }

        [Fact]
        public void TestCIF_si_vercnp()
        {
            // CIF cases: RO prefix accepted, last digit changed, too long, and empty. CNP cases:
            // valid, last digit changed, 12 digits, surrounding spaces trimmed, and a letter
            // inside.
            Assert.True(ftest.TestCIF("RO14399840", true, false));
            Assert.False(ftest.TestCIF("14399841", true, false));
            Assert.False(ftest.TestCIF("143998401234", true, false));
            Assert.False(ftest.TestCIF("", true, false));
            Assert.True(ftest.vercnp("1800101420010"));
            Assert.False(ftest.vercnp("1800101420011"));
            Assert.False(ftest.vercnp("180010142001"));
            Assert.True(ftest.vercnp(" 1800101420010 "));
            Assert.False(ftest.vercnp("18001014200A0"));
        }

        [Fact]
        public void ImportDBF_scrie_si_citeste_un_tabel()
        {
            string folder = Comun.CopieFolder(Path.Combine(Comun.Radacina, "stubs/Firma/gest"));
            // Two inserts separated by a blank line in one call must both land, so reading back
            // gives DEJ and TURDA.
            Assert.True(PlatitoriTVA.ImportDBF.Export(folder, "insert into localit (codlocal, numelocal) values (7, 'TURDA')\n\ninsert into localit (codlocal, numelocal) values (8, 'DEJ')"));
            DataTable t = PlatitoriTVA.ImportDBF.Import(folder, "select numelocal from localit where codlocal > 6 order by numelocal");
            Assert.Equal(new[] { "DEJ", "TURDA" }, t.Rows.Cast<DataRow>().Select(r => r[0].ToString().TrimEnd()));
            // On a provider error Export shows it in a message box: here none may come.
            bool scris = false;
            // The update runs with the copied folder as current directory. scris records the
            // return value of Export, taken on the UI thread.
            Assert.Equal(new[] { false }, CuDialoguri(folder, () => scris = PlatitoriTVA.ImportDBF.Export(folder, "update localit set numelocal = 'GHERLA' where codlocal = 8"), () => Ferestre.Inchide("", 3)));
            Assert.True(scris);
            t = PlatitoriTVA.ImportDBF.Import(folder, "select codlocal, numelocal from localit where codlocal > 6 order by codlocal");
            Assert.Equal(new[] { "7 TURDA", "8 GHERLA" }, t.Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1].ToString().TrimEnd()));
        }

        [Fact]
        public void Braus_arata_tabelul_doar_din_folderul_Debug()
        {
            DataTable t = new DataTable();
            t.Columns.Add("cui");
            t.Rows.Add("14399840");
            string debug = Path.Combine(Comun.TempFolder(), "Debug");
            Directory.CreateDirectory(debug);
            // In a folder named Debug, the table window titled Tabel must appear and be closed.
            Assert.Equal(new[] { true }, CuDialoguri(debug, () => braudbf.braus(t), () => Ferestre.Inchide("Tabel", 20)));
            // No responder is given here, so the call must finish on its own within 60 seconds
            // without any window to close.
            CuDialoguri(Comun.TempFolder(), () => braudbf.braus(t));
        }

        [Fact]
        public void FErr_fara_mesaj_scrie_doar_in_Erori_txt()
        {
            string folder = Comun.TempFolder();
            Exception ex = null;
            try { throw new InvalidOperationException("Proba erorii"); }
            catch (Exception e) { ex = e; }
            // Two calls without a message: the check for an untitled window must find nothing in 3
            // seconds, and Erori.txt must be written in the current folder.
            Assert.Equal(new[] { false }, CuDialoguri(folder, () => { Erori.FErr(ex, false); Erori.FErr(ex, false); }, () => Ferestre.Inchide("", 3)));
            string[] linii = File.ReadAllLines(Path.Combine(folder, "Erori.txt"));
            // Two calls give two cause lines, and the file starts with a separator of 60 dashes.
            Assert.Equal(2, linii.Count(l => l == "Cauza .....: Proba erorii"));
            Assert.Equal(new string('-', 60), linii[0]);
        }

        [Fact]
        public void SetariRegionale_scrie_setarile_romanesti_si_cere_repornire()
        {
            bool rez = true;
            Assert.Equal(new[] { true }, CuDialoguri(Comun.TempFolder(), () =>
            {
                // SetariRegionale runs under en-GB. It must show an Atentie window, return false,
                // and write the Romanian date format and locale to the registry.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
                rez = fsys.SetariRegionale();
            }, () => Ferestre.Inchide("Atentie", 20)));
            Assert.False(rez);
            Assert.Equal("dd.MM.yyyy", Registry.GetValue(@"HKEY_CURRENT_USER\Control Panel\International", "sShortDate", null));
            Assert.Equal("ro-RO", Registry.GetValue(@"HKEY_CURRENT_USER\Control Panel\International", "LocaleName", null));
        }

        [Fact]
        public void IsInstalledVFPoledb_intreaba_si_descarca_kitul()
        {
            bool rez = true;
            // In the first call the Intrebare question is closed without an answer, and the
            // function returns false.
            Assert.Equal(new[] { true }, CuDialoguri(Comun.TempFolder(), () => rez = fsoft.IsInstalledVFPoledb(), () => Ferestre.Inchide("Intrebare", 20)));
            Assert.False(rez);

            string folder = Comun.TempFolder();
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // http_proxy points at the test web server, and the default proxy is rebuilt from the
            // system settings, so the kit download goes to that server. Both settings are restored
            // in finally.
            Environment.SetEnvironmentVariable("http_proxy", web.Adresa);
            WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
            try
            {
                // Yes; the site has no kit yet: the dialog says that the download failed.
                Assert.Equal(new[] { true, true }, CuDialoguri(folder, () => rez = fsoft.IsInstalledVFPoledb(), () => ApasaEnter("Intrebare"), () => Ferestre.Inchide("Atentie", 30)));
                Assert.False(rez);
                // Placing the kit under programe/ in the downloads folder lets the next download
                // succeed.
                Directory.CreateDirectory(Path.Combine(web.Descarcari, "programe"));
                File.WriteAllText(Path.Combine(web.Descarcari, "programe/VFPOLEDBSetup.msi"), "kit");
                // Yes; then the kit, which does not start here, gives an error message: not installed.
                Assert.Equal(new[] { true, true }, CuDialoguri(folder, () => rez = fsoft.IsInstalledVFPoledb(), () => ApasaEnter("Intrebare"), () => Ferestre.Inchide("", 30)));
            }
            finally
            {
                Environment.SetEnvironmentVariable("http_proxy", null);
                WebRequest.DefaultWebProxy = proxy;
            }
            Assert.False(rez);
            // The downloaded file must hold the content the server was given, "kit".
            Assert.Equal("kit", File.ReadAllText(folder + @"\VFPOLEDBSetup.msi"));
        }

        [Fact]
        public void TestMemorie_si_TestCPU()
        {
            Assert.Matches(@"^\d+ Mb$", ftest.TestMemorie());
            bool gata = false;
            // One spinning thread per processor keeps the CPU busy while TestCPU measures, so the
            // reading must not be 0%. Volatile makes the stop flag visible to the spinning
            // threads.
            Thread[] ocupate = Enumerable.Range(0, Environment.ProcessorCount).Select(i => new Thread(() => { while (!Volatile.Read(ref gata)) { } })).ToArray();
            foreach (Thread t in ocupate) t.Start();
            string cpu = ftest.TestCPU();
            Volatile.Write(ref gata, true);
            foreach (Thread t in ocupate) t.Join();
            Assert.Matches(@"^CPU Usage: \d+%$", cpu);
            Assert.NotEqual("CPU Usage: 0%", cpu);
        }

        [Fact]
        public void Functiile_de_siruri_si_date()
        {
            // BucataSir returns the text between the two markers, or an empty string when the
            // markers are absent.
            Assert.Equal("0x80004005", fsir.BucataSir("System.Data.OleDb.OleDbException (0x80004005): File", "(", "):"));
            Assert.Equal("", fsir.BucataSir("fara paranteze", "(", "):"));
            // Example: 05-MAR-15 becomes 05.03.2015, and an empty date becomes 01.01.9999.
            Assert.Equal("05.03.2015", fsir.DataChrToData("05-MAR-15"));
            Assert.Equal("01.01.9999", fsir.DataChrToData(""));
            Assert.Equal(new DateTime(2026, 12, 13), fsir.stod("20261213"));
            Assert.Equal("20261213", fsir.dtos(new DateTime(2026, 12, 13)));
            Assert.True(fsir.inlist("b", "a,b,c"));
            Assert.False(fsir.inlist("d", "a,b,c"));
            Assert.Equal(-1, fsir.PozChar("abc", 'x'));
            // Pads both sides: ab centred in a width of 6 with '*' gets two stars on each side.
            Assert.Equal("**ab**", fsir.CentrareText("ab", 6, '*'));
            Assert.True(fsir.EmailValabil("ana@firma.ro"));
            Assert.False(fsir.EmailValabil("ana firma.ro"));
        }
    }
}
