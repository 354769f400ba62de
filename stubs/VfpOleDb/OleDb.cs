// Stand-in for the Visual FoxPro OLE DB provider (VFPOLEDB) behind System.Data.OleDb, which Mono
// does not implement: compiled into Ecologic and PlatitoriTVA when not building on Windows. These
// internal types take precedence over System.Data's. Only the members the programs call are here;
// the tables are the .dbf files of the Data Source folder (DbfTabel.cs), the SQL is in FoxSql.cs.
using System.Collections.Generic;
using System.IO;

namespace System.Data.OleDb
{
    internal static class OleDbMetaDataCollectionNames
    {
        public const string Tables = "Tables";
        public const string Columns = "Columns";
    }

    internal class OleDbException : Exception
    {
        public readonly int Cod;

        public OleDbException(int cod, string mesaj) : base(mesaj) { Cod = cod; }

        public override string ToString()
        {
            return "System.Data.OleDb.OleDbException (0x" + Cod.ToString("X8") + "): " + Message + Environment.NewLine + StackTrace;
        }

        public const int Eroare = unchecked((int)0x80004005), NuSePoateDeschide = unchecked((int)0x80040E37), Sintaxa = unchecked((int)0x80040E14);
    }

    internal class OleDbConnection : IDisposable
    {
        private readonly string sursa;
        public ConnectionState State { get; private set; }
        internal string Folder { get { return sursa; } }

        public OleDbConnection(string connectionString)
        {
            foreach (string parte in connectionString.Split(';'))
            {
                int k = parte.IndexOf('=');
                if (k > 0 && parte.Substring(0, k).Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                    sursa = parte.Substring(k + 1).Trim().Replace('\\', Path.DirectorySeparatorChar);
            }
        }

        public void Open()
        {
            if (string.IsNullOrEmpty(sursa) || !Directory.Exists(sursa))
                throw new OleDbException(OleDbException.Eroare, "Invalid path or file name.");
            State = ConnectionState.Open;
        }

        public void Close() { State = ConnectionState.Closed; }
        public void Dispose() { Close(); }

        public OleDbCommand CreateCommand() { return new OleDbCommand(null, this); }

        public DataTable GetSchema(string colectie) { return GetSchema(colectie, new string[4]); }

        /// <summary>
        /// This works whether or not Open was called, unlike OleDbConnection.GetSchema, which
        /// throws on a closed connection. Any collection name other than Tables is answered as
        /// Columns, for the table at restriction index 2.
        /// </summary>
        public DataTable GetSchema(string colectie, string[] restrictii)
        {
            DataTable dt = new DataTable(colectie);
            dt.Columns.Add("table_name", typeof(string));
            if (colectie == OleDbMetaDataCollectionNames.Tables)
            {
                foreach (string f in Directory.GetFiles(sursa))
                    if (Path.GetExtension(f).Equals(".dbf", StringComparison.OrdinalIgnoreCase))
                        dt.Rows.Add(Path.GetFileNameWithoutExtension(f).ToLower());
                return dt;
            }
            dt.Columns.Add("column_name", typeof(string));
            dt.Columns.Add("data_type", typeof(int));
            dt.Columns.Add("numeric_precision", typeof(int));
            DbfTabel t = DbfTabel.Deschide(sursa, restrictii[2], false);
            foreach (DbfCamp c in t.Campuri)
                dt.Rows.Add(t.Nume, c.Nume, c.CodOleDb, c.Tip == 'N' || c.Tip == 'F' ? c.Lungime : 0);
            return dt;
        }
    }

    internal class OleDbCommand : IDisposable
    {
        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }

        public OleDbCommand() { }
        public OleDbCommand(string cmdText, OleDbConnection connection) { CommandText = cmdText; Connection = connection; }

        /// <summary>
        /// Connection State is not checked, so a command runs on a closed connection, where
        /// OleDbCommand throws InvalidOperationException.
        /// </summary>
        public int ExecuteNonQuery() { return new FoxSql(Connection.Folder, CommandText).Executa(); }
        internal DataTable Selecteaza() { return new FoxSql(Connection.Folder, CommandText).Selecteaza(); }
        public void Dispose() { }
    }

    internal class OleDbDataAdapter : IDisposable
    {
        public OleDbCommand SelectCommand { get; set; }

        public int Fill(DataTable dataTable)
        {
            DataTable rez = SelectCommand.Selecteaza();
            dataTable.Merge(rez);
            return rez.Rows.Count;
        }

        public void Dispose() { }
    }
}
