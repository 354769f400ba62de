/*
 * Checks that required SQL Server tables exist and opens connections in order. ExistaTabele checks
 * each comma-separated name through EsteTabel, which scans the connection's table schema, and
 * reports all missing names in one message. ConectareBaza opens the shared server connection
 * before the given database connection.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace Ecologic {
    public class Fbaze {

        public static bool ExistaTabele(string NumeTabele, SqlConnection ConexiuneBaza) {
            // Names are compared exactly as split, so a space after a comma stays part of the
            // name.
            string[] Tabel = NumeTabele.Split(',');
            string s = "";
            foreach (string tab in Tabel) {
                if (!Fbaze.EsteTabel(tab, ConexiuneBaza)) {
                    s += Fsir.Virgula(s, ",") + tab;
                }
            }
            if (!Fsir.IsEmpty(s)) {
                MessageBox.Show(@"Trebuie create tabelele: " + s);
                return false;
            }
            return true;
        }

        public static bool EsteTabel(string NumeTabel, SqlConnection ConexiuneBaza) {

            bool isTabel = false;
            // Column 2 of the "Tables" schema holds the table name; the schema is fetched again on
            // every call, and the match ignores case.
            DataTable tables = ConexiuneBaza.GetSchema("Tables");
            foreach (DataRow row in tables.Rows) {
                string tabela = row[2].ToString().ToLower();
                if (tabela == NumeTabel.ToLower()) {
                    isTabel = true;
                    break;
                }
            }
            return isTabel;
        }


        public static bool ConectareBaza(SqlConnection ConBaza) {
            if (!Fconect.OpenServer()) {
                return false;
            }
            if (!Fconect.OpenBaza(ConBaza)) {
                return false;
            }
            return true;
        }

    }
}
