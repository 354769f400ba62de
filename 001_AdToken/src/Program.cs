using System;
using System.Windows.Forms;

namespace AdToken
{
    internal static class Program
    {
        /// <summary>
        /// Punctul de intrare principal pentru aplicaţie.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Principal());
        }
    }
}
