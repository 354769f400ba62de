/*
 * Checks VAT registration from the command line and reports the result through its exit code. The
 * code is 1 when no argument is a valid fiscal code, 2 when the query or the reading of its answer
 * throws, and 0 otherwise. All valid codes are asked about for today's date in a single GetFirme
 * call. The table is filled only from the answers that actually come back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PlatitoriTVA;

namespace Exemplu
{
    /// <summary>
    /// Exemplul bibliotecii: verifica CUI-urile din linia de comanda (ftest.TestCIF), cere starea TVA
    /// a celor bune la ANAF (ANAFReTVA.GetFirme), o scrie (si CUI-urile negasite) si o arata cu braudbf.braus.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            List<Request> cereri = new List<Request>();
            string azi = DateTime.Today.ToString("yyyy-MM-dd");
            foreach (string cui in args)
            {
                // The code is reduced to its digits before it is parsed, so "RO1234" is asked
                // about as 1234. An argument given twice produces two requests.
                if (ftest.TestCIF(cui, true, false))
                    cereri.Add(new Request { cui = long.Parse(new string(cui.Where(char.IsDigit).ToArray())), data = azi });
                else
                    Console.WriteLine(cui + ": cod fiscal eronat");
            }
            if (cereri.Count == 0) return 1;
            DataTable tabel = new DataTable();
            tabel.Columns.Add("cui", typeof(long));
            tabel.Columns.Add("data", typeof(string));
            tabel.Columns.Add("tva", typeof(string));
            try
            {
                List<FirmaComplet> firme = ANAFReTVA.GetFirme(cereri);
                foreach (FirmaComplet f in firme)
                {
                    // Only the text "true", in any letter case, counts as registered. A null
                    // scptva throws here, and the catch below turns that into exit code 2.
                    string tva = f.inregistrare_scop_Tva.scptva.ToLower() == "true" ? "platitor TVA" : "neplatitor TVA";
                    Console.WriteLine(f.date_generale.cui + " " + f.date_generale.data + ": " + tva);
                    tabel.Rows.Add(f.date_generale.cui, f.date_generale.data, tva);
                }
                // Requests are matched to answers by the numeric code, so a valid code that ANAF
                // did not answer is listed here instead of in the table.
                foreach (Request r in cereri.Where(r => !firme.Any(f => f.date_generale.cui == r.cui)))
                    Console.WriteLine(r.cui + ": negasit la ANAF");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 2;
            }
            // This is reached only when the query succeeded, and the table is shown even if it has
            // no rows.
            braudbf.braus(tabel);
            return 0;
        }
    }
}
