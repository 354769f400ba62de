/*
 * Runs SQL against a data source opened through the VFPOLEDB OLE DB provider, with the given path
 * as Data Source. Import fills a DataTable from one query, while Export executes a multi-line
 * script one line at a time. Both assign a new connection to the shared static field, open it, and
 * close it in finally. Import sends failures through TratezEroare, which chooses a message from
 * the code found in the exception text. Export shows the raw exception and returns false.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Data.OleDb;
using System.IO;

namespace PlatitoriTVA
{
    public class ImportDBF
    {
        private static OleDbConnection con;

        public static DataTable Import(string path, string cmdsql)
        {
            DataTable dt = new DataTable();
            // Any exception returns null rather than an empty table, so callers tell failure
            // (null) apart from a query with no rows (empty table).
            try
            {                
                con = new OleDbConnection(GetConnection(path));
                con.Open();
                if (con.State == ConnectionState.Open)
                {
                    OleDbDataAdapter da = new OleDbDataAdapter();
                    OleDbCommand comm = new OleDbCommand(cmdsql, con);
                    da.SelectCommand = comm;
                    da.Fill(dt);
                }
            }
            catch (Exception ex)
            {
                TratezEroare(ex.ToString());
                return null;
            }
            finally
            {
                con.Close();
            }

            return dt;
        }

        public static bool Export(string path, string cmdsql)
        {
	        try 
	        {
                con = new OleDbConnection(GetConnection(path));
                con.Open();
                if (con.State != ConnectionState.Open) return false;

                using (OleDbCommand command = con.CreateCommand())
                {
                    command.CommandText = "set exclusive off"; command.ExecuteNonQuery();
                    command.CommandText = "set null off"; command.ExecuteNonQuery();
                    command.CommandText = "flock()"; command.ExecuteNonQuery();
                    using (StringReader reader = new StringReader(cmdsql))
                    {
                        string line;
                        // Each line of cmdsql is run as one statement and blank or whitespace-only
                        // lines are skipped, so a statement cannot span lines. The first failing
                        // line stops the loop and returns false, and lines already executed stay
                        // executed.
                        while ((line = reader.ReadLine()) != null)
                        {
                            if (fsir.vid(line)) continue;
                            command.CommandText = line;
                            command.ExecuteNonQuery();
                        }
                    }
                }
                return true;
	        }
	        catch (Exception ex)
	        {
		        MessageBox.Show(ex.ToString());
                return false;
	        }
            finally
            {
                con.Close();
            }
        }

        private static string GetConnection(string path)
        {
            return "Provider = VFPOLEDB.1;Data Source = " + path + ";Collating Sequence = MACHINE;";
        }

        private static void TratezEroare(string ExEroare)
        {
            // The code is the text between the first "(" and the next "):". If either marker is
            // missing, BucataSir returns "" and the default branch shows the whole text.
            string cErr = fsir.BucataSir(ExEroare, "(", "):").Trim();
            switch (cErr)
            {
	            case "0x80004005":
                    // For 0x80004005, text other than the in-use message is treated as a
                    // null-value error, and the field name is taken between "Field " and " does
                    // not accept null values" ("" if absent).
                    if (fsir.BucataSir(ExEroare, "):", ".").Trim() == "File is in use by another user")
                    {
                        mbx.Afirm("Fişierul este folosit de alt utilizator!"); return;
                    }
                    string col = fsir.BucataSir(ExEroare, "Field ", " does not accept null values");
                    mbx.Afirm("Campul ["+col+"] nu acceptă valori nule!");
                    MessageBox.Show(ExEroare);
		            break;
	            case "0x80040E37":
                    string filenameP = fsir.BucataSir(ExEroare, "Cannot open file ", "dbf.");
                    mbx.Afirm("Nu se poate scrie in fisierul [" + filenameP + "dbf]!");
                    MessageBox.Show(ExEroare);
		            return;
	            default:
                    MessageBox.Show("Eroare tehnica!\r" + ExEroare);
		            break;
            }
        }

    }
}
