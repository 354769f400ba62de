/*
 * Runs a SQL query into a DataTable after making sure the server and database connections are
 * open. It returns null when they cannot be opened, appends the query text to any SqlException
 * message, and leaves the connection open.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace Ecologic {
    public class SqlTableLoader {
        public static DataTable MkDataTable(string cmdsql, SqlConnection ConBaza) {

            if (!Fbaze.ConectareBaza(ConBaza)) {
                return null;
            }

            DataTable tbrow = new DataTable();
            try {
                SqlDataAdapter sda = new SqlDataAdapter(cmdsql, ConBaza);
                sda.Fill(tbrow);
                sda.Dispose();
            }
            catch (SqlException EX) {
                throw new System.Exception(EX.ToString() + Environment.NewLine + "Eroare:\r" + cmdsql);
            }
            return tbrow;
        }
    }
}
