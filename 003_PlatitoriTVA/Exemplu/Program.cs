using System;
using System.Collections.Generic;
using System.Data;
using PlatitoriTVA;

namespace Exemplu
{
    /// <summary>
    /// Exemplul bibliotecii: verifica CUI-urile din linia de comanda (ftest.TestCIF), cere starea TVA
    /// a celor bune la ANAF (ANAFReTVA.GetFirme), o scrie si o arata cu braudbf.braus.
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
                if (ftest.TestCIF(cui, true, false))
                    cereri.Add(new Request { cui = long.Parse(cui), data = azi });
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
                foreach (FirmaComplet f in ANAFReTVA.GetFirme(cereri))
                {
                    string tva = f.inregistrare_scop_Tva.scptva.ToLower() == "true" ? "platitor TVA" : "neplatitor TVA";
                    Console.WriteLine(f.date_generale.cui + " " + f.date_generale.data + ": " + tva);
                    tabel.Rows.Add(f.date_generale.cui, f.date_generale.data, tva);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 2;
            }
            braudbf.braus(tabel);
            return 0;
        }
    }
}
