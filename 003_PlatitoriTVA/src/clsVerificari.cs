/*
 * Holds two UI-side helpers. braudbf.braus shows a DataTable in a modal fbraus dialog only when
 * ftest.LaMine() returns true. Erori.FErr appends an exception record to Erori.txt in the current
 * working directory and can also display it.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using PlatitoriTVA;
using Newtonsoft.Json;
using System.ServiceModel;

namespace PlatitoriTVA
{
	public class braudbf
	{
		
		public static void braus(DataTable tabelbrow)
		{
            if (ftest.LaMine())
            {
                using fbraus f = new fbraus(tabelbrow);
                f.ShowDialog();
            }

        }
		
	}

    public class Erori
    {

        public static void FErr(Exception eroare, bool CuMesaj)
        {
            string vErr  = eroare.Message;
            string stack = eroare.StackTrace;
            int iAt;
            int iIn;
            int iLn;
            iAt = stack.ToLower().IndexOf(" at ", 0);
            iIn = stack.ToLower().IndexOf(" in ", 0);
            iLn = stack.ToLower().IndexOf(":line ", 0);
            string vModul = "";
            string vClasa = "";
            string vLinie = "";

            if (iIn > 0) if (iLn > 0)
                {
                    vClasa = stack.Substring(iAt + 4, iIn - iAt - 4).Trim().Replace(".", "->");
                    vModul = stack.Substring(iIn + 4, iLn - iIn - 4).Trim();
                    vLinie = stack.Substring(iLn + 6);
                }

            StreamWriter swEx;
            string vSt = "";
            // Builds a 60-dash separator by padding an empty string to 60 spaces and then
            // replacing them.
            vSt = vSt.PadLeft(60).Replace(" ", "-");
            // The opening separator is written only when the file is created; after that, the
            // closing separator of each record divides it from the next.
            if (!File.Exists("Erori.txt"))
            {
                swEx = new StreamWriter("Erori.txt");
                swEx.WriteLine (vSt);
            }
            else
            {
                swEx = File.AppendText("Erori.txt");
            }

            swEx.WriteLine("Versiune ..: versiune xx");
            swEx.WriteLine("Modul .....: " + vClasa);
            swEx.WriteLine("Cauza .....: " + vErr);
            swEx.WriteLine("Linia .....: " + vLinie);
            swEx.WriteLine("Data ......: " + DateTime.Now.Date.ToShortDateString());
            swEx.WriteLine("Ora .......: " + DateTime.Now.ToShortTimeString());
            swEx.WriteLine(vSt);
            swEx.Close();
            // When CuMesaj is true, a type-and-message summary is passed to mbx.Afirm, and then
            // the full exception text is shown in a MessageBox.
            if (CuMesaj)
            {
                string vMsj = "      EROARE !!!      \r" +
                    "----------------------\r Tip   = " + eroare.GetType()?.ToString() +
                    "\r MesaJ = " + eroare.Message + "\r " +
                    "-------------------------------- ";

                mbx.Afirm(vMsj);
                MessageBox.Show(eroare.ToString());
            }
        }
    }
}
