/*
 * Shared helpers for the tests: finding the repository root, picking free ports, starting helper
 * servers from stubs/ and waiting until they accept connections, and copying folders into fresh
 * temporary ones so each test works on its own files. ServerWeb and ServerSql are xUnit fixtures
 * that start one server process per test class and kill it on Dispose. Ferestre finds and closes
 * dialog windows through a native user32 library loaded with libdl. Parallel runs are off for the
 * whole assembly because tests change the process-wide current directory and share static
 * settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Teste
{
    /// <summary>Locul depozitului, porturi libere si pornirea stand-in-urilor din stubs/.</summary>
    public static class Comun
    {
        public static readonly string Radacina = CautaRadacina();

        /// <summary>
        /// Walks up from the test binaries directory, one parent at a time, until a directory holds
        /// Contabilitate.slnx. The trailing '/' is trimmed first, because Path.GetDirectoryName of
        /// a path ending in a separator returns that same directory.
        /// </summary>
        static string CautaRadacina()
        {
            string d = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(d, "Contabilitate.slnx"))) d = Path.GetDirectoryName(d.TrimEnd('/'));
            return d;
        }

        public static int PortLiber()
        {
            // Port 0 makes the system pick an unused loopback port. The listener is stopped right
            // away so the server started next can bind that port.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Porneste un server (mono sau dotnet) si asteapta pana asculta pe port.</summary>
        public static Process PornesteServer(string program, string argumente, int port)
        {
            // Standard output is redirected and read by an empty handler, so the child's output is
            // drained and a full pipe cannot stall it.
            Process p = Process.Start(new ProcessStartInfo(program, argumente) { UseShellExecute = false, RedirectStandardOutput = true });
            p.OutputDataReceived += (o, e) => { };
            p.BeginOutputReadLine();
            // Tries to connect every 100 ms, 150 times, which gives a server about 15 seconds to
            // start listening. On success the process is returned still running.
            for (int i = 0; i < 150; i++)
            {
                try { new TcpClient("127.0.0.1", port).Close(); return p; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            // A server that never started listening is killed so it does not outlive the test run.
            p.Kill();
            throw new Exception("Serverul " + argumente + " nu a pornit.");
        }

        public static string CopieFolder(string sursa)
        {
            string d = TempFolder();
            foreach (string f in Directory.GetFiles(sursa, "*", SearchOption.AllDirectories))
            {
                // The relative part is cut after sursa plus one separator, so sursa must be given
                // without a trailing slash. Example: sursa /r/stubs/Firma with the file
                // /r/stubs/Firma/gest/x.dbf gives d/gest/x.dbf.
                string t = Path.Combine(d, f.Substring(sursa.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(t));
                File.Copy(f, t);
            }
            // The returned path ends in '/', so callers append names such as "gest/" directly.
            return d + "/";
        }

        public static string TempFolder()
        {
            // A GUID in the name keeps the folder of each call distinct.
            string d = Path.Combine(Path.GetTempPath(), "teste-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }
    }

    /// <summary>stubs/Web pornit pe un port liber, cu clientul "client-test" / "secret-test".</summary>
    public class ServerWeb : IDisposable
    {
        /// <summary>
        /// The port and the downloads folder are fixed when the fixture is built, and both are
        /// passed to the server on its command line.
        /// </summary>
        public readonly int Port = Comun.PortLiber();
        public readonly string Descarcari = Comun.TempFolder();
        readonly Process proces;

        public ServerWeb()
        {
            string firme = Path.Combine(Descarcari, "firme.txt");
            // Each line is cui;name;city;flag. The server answers VAT queries from this file, and
            // the tests expect 14399840 as a payer and 18547290 as a non-payer.
            File.WriteAllLines(firme, new[] { "14399840;FIRMA UNU SRL;BUCURESTI;da", "18547290;FIRMA DOI SRL;CLUJ;nu" });
            // Arguments in order: port, accepted client id, its secret, the companies file and the
            // downloads folder. Paths are quoted in case they contain spaces.
            proces = Comun.PornesteServer("mono", "\"" + Path.Combine(Comun.Radacina, "stubs/Web/bin/Debug/Web.exe") + "\" " + Port + " client-test secret-test \"" + firme + "\" \"" + Descarcari + "\"", Port);
        }

        public string Adresa { get { return "http://127.0.0.1:" + Port; } }

        public void Dispose() { proces.Kill(); }
    }
}

namespace Teste
{
    /// <summary>stubs/SqlServer pornit pe un port liber, in fata bazei appdb.example din PostgreSQL.</summary>
    public class ServerSql : IDisposable
    {
        public readonly int Port = Comun.PortLiber();
        readonly Process proces;

        public ServerSql()
        {
            proces = Comun.PornesteServer("dotnet", "\"" + Path.Combine(Comun.Radacina, "stubs/SqlServer/bin/Debug/SqlServer.dll") + "\" " + Port + " 127.0.0.1 appdb.example", Port);
        }

        public void Dispose() { proces.Kill(); }
    }

    /// <summary>Ferestrele de sub Xvfb, prin stand-in-ul user32 de langa Ecologic.exe (stubs/user32).</summary>
    public static class Ferestre
    {
        delegate IntPtr FindWindowFn(string clasa, string titlu);
        delegate IntPtr SendMessageFn(IntPtr fereastra, uint mesaj, IntPtr w, IntPtr l);
        [DllImport("libdl.so.2")] static extern IntPtr dlopen(string fisier, int mod);
        [DllImport("libdl.so.2")] static extern IntPtr dlsym(IntPtr lib, string nume);

        /// <summary>
        /// The static fields open the library and resolve its two functions once, on first use of
        /// Ferestre.
        /// </summary>
        static readonly IntPtr lib = dlopen(Path.Combine(Comun.Radacina, "002_Ecologic/bin/Debug/libuser32.dll.so"), 2);
        static readonly FindWindowFn FindWindow = Marshal.GetDelegateForFunctionPointer<FindWindowFn>(dlsym(lib, "FindWindow"));
        static readonly SendMessageFn SendMessage = Marshal.GetDelegateForFunctionPointer<SendMessageFn>(dlsym(lib, "SendMessage"));

        /// <summary>Asteapta fereastra cu titlul dat; IntPtr.Zero daca nu apare.</summary>
        public static IntPtr Gaseste(string titlu, int secunde)
        {
            // Polls ten times a second, so secunde 20 means 200 tries, about 20 seconds. The class
            // argument is null, so only the title is given.
            for (int i = 0; i < secunde * 10; i++)
            {
                IntPtr f = FindWindow(null, titlu);
                if (f != IntPtr.Zero) return f;
                Thread.Sleep(100);
            }
            return IntPtr.Zero;
        }

        /// <summary>Asteapta fereastra cu titlul dat si o inchide; false daca nu apare.</summary>
        public static bool Inchide(string titlu, int secunde = 30)
        {
            IntPtr f = Gaseste(titlu, secunde);
            // Sends message 0x0010 to close the window. The result tells only whether a window was
            // found, not whether it closed.
            if (f != IntPtr.Zero) SendMessage(f, 0x0010, IntPtr.Zero, IntPtr.Zero);
            return f != IntPtr.Zero;
        }
    }
}
