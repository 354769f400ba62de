/*
 * Runs integration tests for the Ecologic import, which runs as a separate mono process against
 * the SQL server from stubs/ and a copied company folder of DBF tables. The ImportRulat fixture
 * runs the import once per test class. The tests then read the resulting tables through
 * Ecologic.ImportDBF and compare them as text built by Randuri. Refuza runs the program on a
 * broken copy, expects a message window that Ferestre closes, and checks that nothing was
 * imported. Other tests check a message box timer through CuDialoguri and the SQL connection
 * helpers through the static Vpb settings.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Ecologic;
using Xunit;

namespace Teste
{
    /// <summary>Serverul SQL al testelor si un import rulat o data, ca de utilizatori, pe o copie a firmei din stubs/Firma.</summary>
    public class ImportRulat : IDisposable
    {
        /// <summary>
        /// Fields initialize before the constructor body, so the server is listening and the copy
        /// exists when the import starts.
        /// </summary>
        public readonly ServerSql Sql = new ServerSql();
        public readonly string Firma = Comun.CopieFolder(Path.Combine(Comun.Radacina, "stubs/Firma"));

        public ImportRulat() { Asteapta(Porneste(Sql.Port, Firma)); }

        /// <summary>Porneste Ecologic.exe ca utilizatorii, cu cele opt argumente.</summary>
        public static Process Porneste(int port, string firma, string parola = "eco")
        {
            // The program path and the eight arguments form one command line. The company path
            // comes last and ends in '/' when it comes from CopieFolder.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Comun.Radacina, "002_Ecologic/bin/Debug/Ecologic.exe") + "\" 127.0.0.1 " + port + " eco " + parola + " 01 2026 111 " + firma) { UseShellExecute = false };
            // Gives the child a fixed locale, so its run does not depend on the locale of the
            // caller.
            psi.EnvironmentVariables["LANG"] = "en_GB.UTF-8";
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(psi);
        }

        public static void Asteapta(Process p)
        {
            // Gives the program 90 seconds to exit and requires exit code 0, including for the
            // runs that Refuza expects to be refused.
            Assert.True(p.WaitForExit(90000), "Ecologic nu s-a oprit");
            Assert.Equal(0, p.ExitCode);
        }

        public void Dispose() { Sql.Dispose(); }
    }

    public class EcologicTests : IClassFixture<ImportRulat>
    {
        readonly ImportRulat import;
        readonly string firma;

        public EcologicTests(ImportRulat import) { this.import = import; firma = import.Firma; }

        static DataTable Tabel(string folder, string sql) { return Ecologic.ImportDBF.Import(folder, sql); }

        /// <summary>
        /// Joins the named columns of each row with '|' and the rows with newlines. Each value is
        /// trimmed because DBF character fields come padded with spaces. An empty field shows as
        /// nothing between two separators, as in the last two expected receipts.
        /// </summary>
        static string Randuri(DataTable t, params string[] coloane)
        {
            return string.Join("\n", t.Rows.Cast<DataRow>().Select(r => string.Join("|", coloane.Select(c => r[c].ToString().Trim()))));
        }

        /// <summary>
        /// Ordering by valoare as well keeps rows that share an id_incas in a fixed order.
        /// </summary>
        const string Incasari = "select id_incas, id_fact, valoare, codclinc from inca2026 order by id_incas, valoare";
        const string IncasariAsteptate = "a0000000-0000-0000-0000-000000000000|f0000000-0000-0000-0000-000000000005|400.00|\n"
            + "a0000000-0000-0000-0000-000000000001|f0000000-0000-0000-0000-000000000002|590.00|\n"
            + "a0000000-0000-0000-0000-000000000001|f0000000-0000-0000-0000-000000000001|1210.00|\n"
            + "a0000000-0000-0000-0000-000000000002|f0000000-0000-0000-0000-000000002504|300.00|\n"
            + "a0000000-0000-0000-0000-000000000003||700.00|5200\n"
            + "a0000000-0000-0000-0000-000000000004||150.00|4100";

        [Fact]
        public void Importul_adauga_clientii_noi_si_localitatile_lipsa()
        {
            Assert.Equal("2117|ALFA SRL|SECTOR 3|2|40|14399840\n4100|GAMA SA|CLUJ-NAPOCA|3|12|12345\n5200|BETA SRL|FLORESTI|4|12|18547290",
                Randuri(Tabel(firma, "select * from client order by codcli"), "codcli", "dencli", "localit", "codlocal", "codjudet", "nofisc"));
            // The import adds the localities missing from localit in the gest folder, and FLORESTI
            // is expected as the only one above code 3.
            Assert.Equal("4|FLORESTI", Randuri(Tabel(firma + "gest/", "select * from localit where codlocal > 3"), "codlocal", "numelocal"));
        }

        [Fact]
        public void Importul_adauga_facturile_si_liniile_lor()
        {
            // Sorting tipdoc in descending order lists SOLD before FDT, and FDT before FDR.
            Assert.Equal("2502|SOLD|D|605.00|N|2\n2503|SOLD|N|0.00|N|1\n2504|SOLD|N|0.00|N|3\n"
                + "1|FDT|D|1210.00|N|5\n2|FDT|D|500.00|N|6\n4|FDT|N|0.00|N|8\n5|FDT|D|400.00|N|4\n3|FDR|N|0.00|D|7",
                Randuri(Tabel(firma + "gest/", "select * from fact2026 order by tipdoc desc, nrfact"), "nrfact", "tipdoc", "achitat", "platit", "retur", "coddoc"));
            Assert.Equal("101|ctr. seria AB12 pentru ianuarie/2026|704|704.1|21|1000.00\n101||704|704.1|21|50.00\n102|ctr. seria CD34 pentru februarie|706|706.1|21|413.22\n"
                + "104||419||21|-1000.00\n102|ctr. seria EF56 pentru martie|706|706.1|21|20.00\n103||419||21|100.00\n101|ctr. seria AB12 pentru decembrie|704|704.1|21|330.58",
                Randuri(Tabel(firma + "gest/", "select * from lfac2026 order by id_fact, valoare"), "coddiv", "obsart", "contvenit", "anlvenit", "cotatva", "valoare"));
        }

        [Fact]
        public void Importul_aduce_incasarile_cu_plusul_pe_ultimul_rand_si_avansurile()
        {
            Assert.Equal(IncasariAsteptate, Randuri(Tabel(firma, Incasari), "id_incas", "id_fact", "valoare", "codclinc"));
        }

        [Fact]
        public void A_doua_rulare_nu_adauga_nimic()
        {
            // Takes a snapshot of each receipt's nrunic and id_incas before the second run, so
            // renumbered or re-added rows would show up as a difference.
            string randuriInca = Randuri(Tabel(firma, "select nrunic, id_incas from inca2026"), "nrunic", "id_incas");
            // Runs the import again on the same copy the fixture already imported.
            ImportRulat.Asteapta(ImportRulat.Porneste(import.Sql.Port, firma));
            // Incasarile din anul trecut raman, nesterse si neadaugate din nou.
            Assert.Equal(randuriInca, Randuri(Tabel(firma, "select nrunic, id_incas from inca2026"), "nrunic", "id_incas"));
            // The counts match the rows expected by the tests above (3 clients, 8 invoices, 7
            // lines), so those tests hold whether they run before or after this one.
            Assert.Equal(3, Tabel(firma, "select * from client").Rows.Count);
            Assert.Equal(8, Tabel(firma + "gest/", "select * from fact2026").Rows.Count);
            Assert.Equal(7, Tabel(firma + "gest/", "select * from lfac2026").Rows.Count);
            Assert.Equal(IncasariAsteptate, Randuri(Tabel(firma, Incasari), "id_incas", "id_fact", "valoare", "codclinc"));
        }

        /// <summary>Un mesaj cu titlul dat apare, e inchis, programul se opreste si nu a importat nimic.</summary>
        void Refuza(Action<string> strica, string titlu, string parola = "eco")
        {
            // Each call works on its own fresh copy, so a broken file reaches neither the
            // fixture's copy nor the next case.
            string firma = Comun.CopieFolder(Path.Combine(Comun.Radacina, "stubs/Firma"));
            strica(firma);
            Process p = ImportRulat.Porneste(import.Sql.Port, firma, parola);
            // Waits up to 60 seconds for the window and closes it. The program is expected to exit
            // only after that.
            Assert.True(Ferestre.Inchide(titlu, 60), "lipseste mesajul '" + titlu + "'");
            ImportRulat.Asteapta(p);
            // The client table still has a single row, as in the unchanged copy, which shows that
            // nothing was imported.
            Assert.Single(Tabel(firma, "select * from client").Rows);
        }

        [Fact]
        public void Importul_se_opreste_la_verificarile_de_inceput()
        {
            // The four cases are: the invoice table is missing; it is replaced by the lines table,
            // so its columns are wrong; divven keeps only code 101; and the password is wrong. The
            // first three messages have an empty title and the last one is titled Eroare.
            Refuza(f => File.Delete(f + "gest/fact2026.dbf"), "");
            Refuza(f => File.Copy(f + "gest/lfac2026.dbf", f + "gest/fact2026.dbf", true), "");
            Refuza(f => Ecologic.ImportDBF.Export(f + "gest/", "delete from divven where coddiv <> 101"), "");
            Refuza(f => { }, "Eroare", "gresita");
        }

        [Fact]
        public void Contul_implicit_al_serverului_e_in_config_nu_in_program()
        {
            string exe = Path.Combine(Comun.Radacina, "002_Ecologic/bin/Debug/Ecologic.exe");
            // Code page 28591 maps each byte to one character, so a substring search on the
            // decoded file is a byte search. The password is turned into its UTF-16 bytes before
            // the search.
            Encoding octeti = Encoding.GetEncoding(28591);
            Assert.DoesNotContain(octeti.GetString(Encoding.Unicode.GetBytes("<db-password>")), octeti.GetString(File.ReadAllBytes(exe)));
            // OpenExeConfiguration reads the config file of Ecologic.exe, where ParolaServer must
            // hold the password.
            Assert.Equal("<db-password>", System.Configuration.ConfigurationManager.OpenExeConfiguration(exe).AppSettings.Settings["ParolaServer"].Value);
        }

        [Fact]
        public void Mesajul_inchis_inainte_de_termen_nu_inchide_mesajul_urmator()
        {
            // user32 (stubs/user32) langa Ecologic.exe al testelor, pentru ceasul mesajului.
            File.Copy(Path.Combine(Comun.Radacina, "002_Ecologic/bin/Debug/libuser32.dll.so"), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libuser32.dll.so"), true);
            // The first box has a 3 s timer, and the first responder closes it soon after it
            // appears. The second box has a 60 s timer. The second responder waits 5 s, past the
            // first timer, and must then still find the second box within 1 s. If the first box's
            // leftover timer closed the second box, that responder would find nothing and return
            // false. Continua must be false for both boxes closed from outside.
            bool[] continua = { true, true };
            Assert.Equal(new[] { true, true }, PlatitoriTVAJobsTests.CuDialoguri(Comun.TempFolder(), () =>
            {
                AutoClosingMessageBox.Show("Continuati?", "Proba", 3000);
                continua[0] = AutoClosingMessageBox.Continua;
                AutoClosingMessageBox.Show("Continuati?", "Proba", 60000);
                continua[1] = AutoClosingMessageBox.Continua;
            }, () => Ferestre.Inchide("Proba", 20), () => { Thread.Sleep(5000); return Ferestre.Inchide("Proba", 1); }));
            Assert.Equal(new[] { false, false }, continua);
        }

        void Conecteaza(string parola)
        {
            // Points the static connection settings at the test SQL server before the Fconect
            // calls below.
            Vpb.NumeServer = "127.0.0.1";
            Vpb.PortServer = import.Sql.Port.ToString();
            Vpb.UserServer = "eco";
            Vpb.ParolaServer = parola;
            Vpb.ConexiuneServer = null;
        }

        [Fact]
        public void Serverul_SQL_refuza_parola_gresita_si_interogarea_gresita()
        {
            Conecteaza("gresita");
            // A wrong password must surface as an exception carrying the server's login refusal
            // text.
            Assert.Contains("Motiv : User incorect şi/sau parolă incorectă", Assert.ThrowsAny<Exception>(() => Fconect.OpenServer()).Message);
            Conecteaza("eco");
            SqlConnection con = Fconect.CreezConexiuneBaza();
            // With the right password an unknown column fails. The message names the column and
            // ends with "Eroare:", a carriage return and the query text.
            string eroare = Assert.ThrowsAny<Exception>(() => SqlTableLoader.MkDataTable("select nimic from gstn_Client", con)).Message;
            Assert.Contains("nimic", eroare);
            Assert.EndsWith("Eroare:\rselect nimic from gstn_Client", eroare);
            Fconect.CloseBaza(con);
        }
    }
}
