using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Teste
{
    /// <summary>Locul depozitului, porturi libere si pornirea stand-in-urilor din stubs/.</summary>
    public static class Comun
    {
        public static readonly string Radacina = CautaRadacina();

        static string CautaRadacina()
        {
            string d = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(d, "Contabilitate.slnx"))) d = Path.GetDirectoryName(d.TrimEnd('/'));
            return d;
        }

        public static int PortLiber()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Porneste un program .exe cu mono si asteapta pana asculta pe port.</summary>
        public static Process PornesteServer(string exe, int port, string argumente)
        {
            Process p = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " " + argumente) { UseShellExecute = false, RedirectStandardOutput = true });
            for (int i = 0; i < 100; i++)
            {
                try { new TcpClient("127.0.0.1", port).Close(); return p; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            p.Kill();
            throw new Exception("Serverul " + exe + " nu a pornit.");
        }

        public static string TempFolder()
        {
            string d = Path.Combine(Path.GetTempPath(), "teste-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }
    }

    /// <summary>stubs/Web pornit pe un port liber, cu clientul "client-test" / "secret-test".</summary>
    public class ServerWeb : IDisposable
    {
        public readonly int Port = Comun.PortLiber();
        public readonly string Descarcari = Comun.TempFolder();
        readonly Process proces;

        public ServerWeb()
        {
            string firme = Path.Combine(Descarcari, "firme.txt");
            File.WriteAllLines(firme, new[] { "14399840;FIRMA UNU SRL;BUCURESTI;da", "18547290;FIRMA DOI SRL;CLUJ;nu" });
            proces = Comun.PornesteServer(Path.Combine(Comun.Radacina, "stubs/Web/bin/Debug/Web.exe"), Port, "client-test secret-test \"" + firme + "\" \"" + Descarcari + "\"");
        }

        public string Adresa { get { return "http://127.0.0.1:" + Port; } }

        public void Dispose() { proces.Kill(); }
    }
}
