/*
 * Tests the VAT payer lookup, ANAFReTVA.GetFirme, against the web server from the ServerWeb
 * fixture or against a one-request HttpListener. The service address comes from the AdresaAnafTva
 * setting, so each call runs in a new AppDomain whose config file holds the address to use.
 * Results come back as one string, so the assertions compare plain text. The Exemplu program is
 * also run as its own process with its own config file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using PlatitoriTVA;
using Xunit;

namespace Teste
{
    public class PlatitoriTVATests : IClassFixture<ServerWeb>
    {
        readonly ServerWeb web;

        public PlatitoriTVATests(ServerWeb web) { this.web = web; }

        /// <summary>
        /// GetFirme intr-un AppDomain al carui .config are cheia AdresaAnafTva, ca .config-ul unui
        /// program (Mono nu reciteste appSettings in acelasi proces). Intoarce "cui=scptva;..." sau
        /// "!" + mesajul erorii.
        /// </summary>
        static string GetFirme(string adresa, params long[] cui)
        {
            // Writes a new config file for each call, so each AppDomain sees only its own address.
            string cfg = Path.Combine(Comun.TempFolder(), "anaf.config");
            File.WriteAllText(cfg, "<configuration><appSettings><add key=\"AdresaAnafTva\" value=\"" + adresa + "\"/></appSettings></configuration>");
            // The new domain loads the test assemblies from the same base directory.
            AppDomain d = AppDomain.CreateDomain("anaf", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = cfg });
            // Apel is created inside the new domain and called through a proxy. The domain is
            // unloaded even when the call fails.
            try { return ((Apel)d.CreateInstanceAndUnwrap(typeof(Apel).Assembly.FullName, typeof(Apel).FullName)).GetFirme(cui); }
            finally { AppDomain.Unload(d); }
        }

        /// <summary>
        /// Derives from MarshalByRefObject, so the call runs in the domain where the object was
        /// created and only the long array and the string result cross over.
        /// </summary>
        public class Apel : MarshalByRefObject
        {
            public string GetFirme(long[] cui)
            {
                try
                {
                    // Each CUI becomes a request for the same date, and each company found becomes
                    // cui=scptva@date, joined with ';'. Failures return as '!' plus the message,
                    // so no exception has to cross domains.
                    return string.Join(";", ANAFReTVA.GetFirme(cui.Select(c => new Request { cui = c, data = "2026-12-13" }).ToList())
                        .Select(f => f.date_generale.cui + "=" + f.inregistrare_scop_Tva.scptva + "@" + f.date_generale.data));
                }
                catch (Exception e) { return "!" + e.Message; }
            }
        }

        [Fact]
        public void GetFirme_intoarce_firmele_gasite_cu_starea_tva()
        {
            // 99999999 is not in firme.txt and is left out. The other two come back as payer and
            // non-payer, as flagged in that file.
            Assert.Equal("14399840=true@2026-12-13;18547290=false@2026-12-13", GetFirme(web.Adresa + "/PlatitorTvaRest/api/v8/ws/tva", 14399840, 99999999, 18547290));
        }

        [Fact]
        public void Exemplu_verifica_CUI_urile_si_le_arata_pe_cele_negasite()
        {
            string folder = Comun.CopieFolder(Path.Combine(Comun.Radacina, "003_PlatitoriTVA/Exemplu/bin/Debug"));
            File.WriteAllText(folder + "Exemplu.exe.config", "<configuration><appSettings><add key=\"AdresaAnafTva\" value=\"" + web.Adresa + "/PlatitorTvaRest/api/v8/ws/tva\"/></appSettings></configuration>");
            // Four arguments: one with the RO prefix, one with a wrong check digit, one the server
            // does not know, and one listed as non-payer.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "Exemplu.exe RO14399840 14399841 24681350 18547290") { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true };
            Process p = Process.Start(psi);
            // The output is read to the end before WaitForExit, so a full pipe cannot stall the
            // child.
            string iesire = p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(30000));
            // Companies found are printed with the date of the request, which is today.
            string azi = DateTime.Today.ToString("yyyy-MM-dd");
            Assert.Equal(new[] { "14399841: cod fiscal eronat", "14399840 " + azi + ": platitor TVA", "18547290 " + azi + ": neplatitor TVA", "24681350: negasit la ANAF" },
                iesire.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            Assert.Equal(0, p.ExitCode);
        }

        /// <summary>Raspunsul unui server al testului, cu codul si corpul date.</summary>
        static string EroareGetFirme(int cod, string corp)
        {
            // Listens on a free port and serves exactly one request with the given status and
            // body. The thread is then joined for up to 5 seconds and the listener is closed.
            int port = Comun.PortLiber();
            HttpListener l = new HttpListener();
            l.Prefixes.Add("http://127.0.0.1:" + port + "/");
            l.Start();
            Thread t = new Thread(() =>
            {
                HttpListenerContext c = l.GetContext();
                c.Response.StatusCode = cod;
                // .NET Framework's text for 503, which GetFirme looks for; Mono repeats the server's.
                if (cod == 503) c.Response.StatusDescription = "Server Unavailable";
                byte[] b = Encoding.UTF8.GetBytes(corp);
                c.Response.OutputStream.Write(b, 0, b.Length);
                c.Response.Close();
            });
            t.Start();
            try { return GetFirme("http://127.0.0.1:" + port + "/", 14399840); }
            finally { t.Join(5000); l.Close(); }
        }

        [Fact]
        public void GetFirme_explica_erorile_serviciului()
        {
            // 500 and 404 share the connection message, and 503 has its own. 403, and a 200 whose
            // JSON has cod 200 with an empty result, give the not-working message. A maintenance
            // message and a cod of 400 inside the JSON each give their own text.
            Assert.StartsWith("!În acest moment nu poate fi stabilită conexiunea", EroareGetFirme(500, ""));
            Assert.StartsWith("!În acest moment nu poate fi stabilită conexiunea", EroareGetFirme(404, ""));
            Assert.StartsWith("!Servicul de verificare al persoanelor juridice de la ANAF este indisponibil", EroareGetFirme(503, ""));
            Assert.EndsWith("nu functioneaza. Incercati mai târziu.", EroareGetFirme(403, ""));
            Assert.EndsWith("este in memtenanta. Incercati mai târziu.", EroareGetFirme(200, "{\"cod\":200,\"message\":\"Serviciul este in mentenanta\"}"));
            Assert.Equal("!Cerere nevalidata de server! Reincercati.", EroareGetFirme(200, "{\"cod\":400,\"message\":\"Eroare\"}"));
            Assert.EndsWith("nu functioneaza. Incercati mai târziu.", EroareGetFirme(200, "{\"cod\":200,\"message\":\"SUCCESS\",\"found\":[],\"notFound\":[]}"));
        }
    }
}
