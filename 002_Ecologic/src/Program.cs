using System;
using System.Data.SqlClient;
using System.Text;
using System.Windows.Forms;

namespace Ecologic
{
    internal static class Program
    {
        /// <summary>
        /// Punctul de intrare principal pentru aplicaţie.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Any non-empty argument list is read as eight positional values, with no count check:
            // fewer than eight arguments throws IndexOutOfRangeException here, and extra ones are
            // ignored.
            if (args.Length != 0)
            {
                // The sentinel "9999" for the port is turned into an empty string before it is
                // stored, so it never reaches PortServer.
                if (args[1] == "9999") args[1] = "";
                Vpb.NumeServer = args[0];
                Vpb.PortServer = args[1];
                Vpb.UserServer = args[2];
                Vpb.ParolaServer = args[3];
                Vpb.WLU = args[4];
                Vpb.WAN = args[5];
                Vpb.bifaCliFaPla = args[6];
                Vpb.AdresaFirma = args[7];
            }
            else
            {
                try
                {
                    // When there are no arguments, the built-in defaults in Vpb are copied back
                    // into args, so the loop below always sees eight entries.
                    args = new string[] { Vpb.NumeServer, Vpb.PortServer, Vpb.UserServer, Vpb.ParolaServer, Vpb.WLU, Vpb.WAN, Vpb.bifaCliFaPla, Vpb.AdresaFirma };
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message); throw;
                }
            }
            try
            {
                StringBuilder stringBuilder = new StringBuilder();
                foreach (string txt in args)
                {
                    // A null entry makes ToString throw; the catch shows the message and startup
                    // continues.
                    stringBuilder.AppendLine(txt.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // Visual styles and text rendering must be set before the first window is created, so
            // these calls stay ahead of Application.Run.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Principal());
        }
    }
    /// <summary>
    /// These shared static connection and login settings are overwritten by command-line arguments
    /// in Main before the main window opens. The default login comes from Ecologic.exe.config.
    /// </summary>
    public class Vpb
    {
        public static SqlConnection ConexiuneServer;
        public static SqlConnection ConexiuneEcologic;
        public static string NumeServer = "db1.example";
        public static string UserServer = System.Configuration.ConfigurationManager.AppSettings["UserServer"];
        public static string PortServer = "1433";
        public static string ParolaServer = System.Configuration.ConfigurationManager.AppSettings["ParolaServer"];
        public static string BazaEco3r = "appdb.example";
        public static string AdresaFirma = @"d:\vb\vbfirme\ecam2018\";
        public static string WLU = "01";
        public static string WAN = "2026";
        public static string bifaCliFaPla = "111";
    }
}
