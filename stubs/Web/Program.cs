// Stand-in for ANAF's web services, which cannot be reached here: the OAuth2 login
// (anaf-oauth2/v1/authorize and /token) that AdToken uses, the VAT-payer service PlatitorTvaRest v8
// that PlatitoriTVA's ANAFReTVA.GetFirme asks, and the download site of fsoft.IsInstalledVFPoledb
// (any other GET: a file of the download folder, reached through http_proxy).
// A small HTTP/1.1 server on 127.0.0.1 (a plain TcpListener, so that a proxy's absolute request
// line is served too). Start: mono Web.exe <port> <client id> <client secret> <companies file> <download folder>
// Companies file: one line per company, "cui;name;address;da|nu" (VAT payer).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Web
{
    internal static class Program
    {
        static string clientId, clientSecret, fisierFirme, folderDescarcari;
        static readonly HashSet<string> coduri = new HashSet<string>();

        static void Main(string[] args)
        {
            clientId = args[1];
            clientSecret = args[2];
            fisierFirme = args[3];
            folderDescarcari = args[4];
            // The listener speaks plain HTTP on the loopback address, while the ANAF services are
            // reached over HTTPS.
            TcpListener server = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            server.Start();
            Console.WriteLine("Web: asculta pe 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = server.AcceptTcpClient();
                new Thread(() => Serveste(client)) { IsBackground = true }.Start();
            }
        }

        static void Serveste(TcpClient client)
        {
            using (client)
            using (NetworkStream ns = client.GetStream())
            {
                try
                {
                    string[] linie = CitesteLinie(ns).Split(' ');
                    int lungime = 0;
                    string h;
                    while ((h = CitesteLinie(ns)) != "")
                        if (h.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                            lungime = int.Parse(h.Substring(15).Trim());
                    byte[] corp = new byte[lungime];
                    for (int n = 0; n < lungime;) n += ns.Read(corp, n, lungime - n);
                    string tinta = linie[1];
                    if (tinta.StartsWith("http://")) tinta = tinta.Substring(tinta.IndexOf('/', 7));
                    string cale = tinta.Split('?')[0];
                    Dictionary<string, string> interogare = Formular(tinta.Contains("?") ? tinta.Substring(tinta.IndexOf('?') + 1) : "");
                    Raspunde(ns, Trateaza(linie[0], cale, interogare, Encoding.UTF8.GetString(corp)));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Web: " + ex.Message);
                }
            }
        }

        class Raspuns
        {
            public int Cod = 200;
            public string Tip = "application/json", Location;
            public byte[] Corp = new byte[0];
            public Raspuns(int cod, string text = "") { Cod = cod; Corp = Encoding.UTF8.GetBytes(text); }
        }

        static Raspuns Trateaza(string metoda, string cale, Dictionary<string, string> interogare, string corp)
        {
            if (metoda == "GET" && cale == "/anaf-oauth2/v1/authorize")
            {
                if (Valoare(interogare, "client_id") != clientId || Valoare(interogare, "response_type") != "code")
                    return new Raspuns(400, "{\"error\":\"invalid_client\"}");
                // A code is issued at once with a 302 and no login step, unlike ANAF's login,
                // which asks for the user's digital certificate before redirecting.
                string code = Guid.NewGuid().ToString("N");
                lock (coduri) coduri.Add(code);
                string redirect = Valoare(interogare, "redirect_uri");
                return new Raspuns(302) { Location = redirect + (redirect.Contains("?") ? "&" : "?") + "code=" + code };
            }
            if (metoda == "POST" && cale == "/anaf-oauth2/v1/token")
            {
                Dictionary<string, string> f = Formular(corp);
                if (Valoare(f, "client_id") != clientId || Valoare(f, "client_secret") != clientSecret)
                    return new Raspuns(401, "{\"error\":\"invalid_client\"}");
                bool emis;
                lock (coduri) emis = coduri.Remove(Valoare(f, "code") ?? "");
                // Only the authorization_code grant is accepted, so a refresh_token request gets
                // invalid_grant here, while the real token endpoint also renews tokens by
                // refresh_token.
                if (!emis || Valoare(f, "grant_type") != "authorization_code")
                    return new Raspuns(400, "{\"error\":\"invalid_grant\"}");
                return new Raspuns(200, JsonConvert.SerializeObject(new
                {
                    access_token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N"),
                    token_type = "Bearer",
                    expires_in = 7776000,
                    refresh_token = Guid.NewGuid().ToString("N")
                }));
            }
            if (metoda == "POST" && cale == "/PlatitorTvaRest/api/v8/ws/tva")
                return new Raspuns(200, VerificaTva(JArray.Parse(corp)));
            string fisier = Path.Combine(folderDescarcari, cale.TrimStart('/'));
            if (metoda == "GET" && !cale.Contains("..") && File.Exists(fisier))
                return new Raspuns(200) { Tip = "application/octet-stream", Corp = File.ReadAllBytes(fisier) };
            return new Raspuns(404, "{\"error\":\"not found\"}");
        }

        static string VerificaTva(JArray cerere)
        {
            Dictionary<long, string[]> firme = new Dictionary<long, string[]>();
            foreach (string l in File.ReadAllLines(fisierFirme))
            {
                string[] c = l.Split(';');
                if (c.Length >= 4) firme[long.Parse(c[0].Trim())] = c;
            }
            List<object> gasite = new List<object>();
            List<string> negasite = new List<string>();
            foreach (JToken t in cerere)
            {
                long cui = (long)t["cui"];
                string[] c;
                if (!firme.TryGetValue(cui, out c)) { negasite.Add(cui.ToString()); continue; }
                // Only these fields are filled, and the VAT flag ignores the requested data date.
                // The real v8 answer is given for that date and holds further sections, such as
                // VAT periods and inactive status.
                gasite.Add(new
                {
                    date_generale = new { cui, data = (string)t["data"], denumire = c[1].Trim(), adresa = c[2].Trim() },
                    inregistrare_scop_Tva = new { scpTVA = c[3].Trim().Equals("da", StringComparison.OrdinalIgnoreCase) }
                });
            }
            return JsonConvert.SerializeObject(new { cod = 200, message = "SUCCESS", found = gasite, notFound = negasite });
        }

        static void Raspunde(NetworkStream ns, Raspuns r)
        {
            string antet = "HTTP/1.1 " + r.Cod + " " + (r.Cod == 200 ? "OK" : r.Cod == 302 ? "Found" : r.Cod == 400 ? "Bad Request" : r.Cod == 401 ? "Unauthorized" : "Not Found") + "\r\n"
                + (r.Location != null ? "Location: " + r.Location + "\r\n" : "")
                + "Content-Type: " + r.Tip + "\r\nContent-Length: " + r.Corp.Length + "\r\nConnection: close\r\n\r\n";
            byte[] a = Encoding.ASCII.GetBytes(antet);
            ns.Write(a, 0, a.Length);
            ns.Write(r.Corp, 0, r.Corp.Length);
        }

        static string CitesteLinie(Stream s)
        {
            StringBuilder sb = new StringBuilder();
            int b;
            while ((b = s.ReadByte()) >= 0 && b != '\n')
                if (b != '\r') sb.Append((char)b);
            return sb.ToString();
        }

        static Dictionary<string, string> Formular(string text)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            foreach (string p in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int k = p.IndexOf('=');
                if (k > 0) d[Uri.UnescapeDataString(p.Substring(0, k).Replace('+', ' '))] = Uri.UnescapeDataString(p.Substring(k + 1).Replace('+', ' '));
            }
            return d;
        }

        static string Valoare(Dictionary<string, string> d, string cheie)
        {
            string v;
            return d.TryGetValue(cheie, out v) ? v : null;
        }
    }
}
