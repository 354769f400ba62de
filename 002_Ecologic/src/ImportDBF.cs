/*
 * Reads, inspects and writes Visual FoxPro tables through the VFPOLEDB provider, opening a new
 * connection on the given path for each call. Schema finds the table named after the path's file
 * and describes its columns. Import fills a DataTable from a query, and Export runs a block of
 * statements one line at a time. A failure to open becomes a fixed message that includes the path.
 * OLE DB errors in Import and Export close the connection and pass to TratezEroare, which always
 * throws a message built from the error text.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Data.OleDb;

namespace Ecologic {
    public class ImportDBF {

        public static DataTable Schema(string path, string cmdsql) {
            DataTable structdestab = null;
            OleDbConnection con = new OleDbConnection(GetConnection(path));

            try {
                con.Open();
            }
            catch {
                    throw new Exception("Nu a reusit deschiderea bazei de date!" + Environment.NewLine + "[" + path + "]");

            }
            if (con.State == ConnectionState.Open) {
                DataTable Table = con.GetSchema(OleDbMetaDataCollectionNames.Tables);
                // The appended "clienti" is dropped again: for "dir\tab.dbf" it joins the
                // extension and the name is "tab", while for a path ending in a separator it
                // becomes the whole name, "clienti".
                string filename = System.IO.Path.GetFileNameWithoutExtension(path + "clienti"); // "clienti" fictiv, vrei sa iei doar titlu fara extensie
                foreach (DataRow row in Table.Rows) {
                    // Names are compared ignoring case, and the loop stops at the first match; if
                    // nothing matches, the method returns null.
                    if (row["table_name"].ToString().ToUpper() == filename.ToUpper()) {       
                        // The restriction array limits the column schema to this table; its third
                        // slot holds the table name.
                        DataTable Columns = con.GetSchema(OleDbMetaDataCollectionNames.Columns, new string[] { null, null, row["table_name"].ToString(), null });
                        // Each schema row becomes one row of NAME, TYPE, TYPENO and DEC: the
                        // column name, OleDbType's name for the type code, the raw code and
                        // numeric_precision.
                        structdestab = GetColumnDataTable();
                        foreach (DataRow r in Columns.Rows) {
                            DataRow newrow = structdestab.NewRow();
                            newrow[0] = r["column_name"].ToString();
                            newrow[1] = ImportDBF.OleDbType(int.Parse(r["data_type"].ToString()));//VFP don't return data type, so I use Access DB Type
                            newrow[2] = r["data_type"].ToString();
                            newrow[3] = r["numeric_precision"].ToString();
                            structdestab.Rows.Add(newrow);
                        }
                        break;
                    }
                }
                con.Close();
            }


            return structdestab;
        }

        private static DataTable GetColumnDataTable() {
            //create the columns
            DataTable dt = new DataTable();
            dt.Columns.Add("NAME", typeof(string));
            dt.Columns.Add("TYPE", typeof(string));
            dt.Columns.Add("TYPENO", typeof(string));
            dt.Columns.Add("DEC", typeof(string));
            return dt;
        }


        /// <summary>
        /// Maps an OLE DB type code to a type name; several codes share one name (8, 129 and 200
        /// all give "String"), and any unlisted code gives "".
        /// </summary>
        public static string OleDbType(int type) {
            string strReturnValue;

            switch (type) {
                case 20:
                    strReturnValue = "BigInt";
                    break;
                case 128:
                    strReturnValue = "Byte";
                    break;
                case 11:
                    strReturnValue = "Boolean";
                    break;
                case 8:
                    strReturnValue = "String";
                    break;
                case 129:
                    strReturnValue = "String";
                    break;
                case 6:
                    strReturnValue = "Currency";
                    break;
                case 7:
                    strReturnValue = "DateTime";
                    break;
                case 133:
                    strReturnValue = "DateTime";
                    break;
                case 134:
                    strReturnValue = "TimeSpan";
                    break;
                case 135:
                    strReturnValue = "DateTime";
                    break;
                case 14:
                    strReturnValue = "Decimal";
                    break;
                case 5:
                    strReturnValue = "Double";
                    break;
                case 3:
                    strReturnValue = "Integer";
                    break;
                case 201:
                    strReturnValue = "String";
                    break;
                case 203:
                    strReturnValue = "String";
                    break;
                case 204:
                    strReturnValue = "Byte";
                    break;
                case 200:
                    strReturnValue = "String";
                    break;
                case 139:
                    strReturnValue = "Decimal";
                    break;
                case 202:
                    strReturnValue = "String";
                    break;
                case 130:
                    strReturnValue = "String";
                    break;
                case 131:
                    strReturnValue = "Decimal";
                    break;
                case 64:
                    strReturnValue = "DateTime";
                    break;
                default:
                    strReturnValue = "";
                    break;
            }


            return strReturnValue;
        }



        public static DataTable Import(string path, string cmdsql) {
            DataTable tb = new DataTable();
            OleDbConnection con = new OleDbConnection(GetConnection(path));
            
            try {
                con.Open();
            }
            catch {
                    throw new Exception("Nu a reusit deschiderea bazei de date!" + Environment.NewLine + "[" + path + "]");

            }
            if (con.State == ConnectionState.Open) {
                OleDbDataAdapter da = new OleDbDataAdapter();

                OleDbCommand comm = new OleDbCommand(cmdsql, con);
                da.SelectCommand = comm;
                try {
                    da.Fill(tb);
                }
                catch (OleDbException EX) {
                    // TratezEroare always throws, so its exception replaces the OleDbException;
                    // the connection is closed before it.
                    con.Close();
                    TratezEroare(EX.ToString());
                    throw;
                    
                }

                con.Close();
            }

            
            return tb;
        }


        public static bool Export(string path/*fisierul*/, string cmdsql/*sql*/) {

            OleDbConnection con = new OleDbConnection(GetConnection(path));
            try {
                con.Open();
            }
            catch {
                throw new Exception("Nu a reusit deschiderea bazei de date!" + Environment.NewLine + "[" + path + "]");

            }

            if (con.State == ConnectionState.Open) {
                try {
                     
                    // The three setup commands run first, on the same connection as the statements
                    // that follow.
                    using (OleDbCommand comm = con.CreateCommand()) {


                        comm.CommandText = "set exclusive off"; comm.ExecuteNonQuery();
                        comm.CommandText = "set null off"; comm.ExecuteNonQuery();
                        comm.CommandText = "flock()"; comm.ExecuteNonQuery();
                        comm.CommandText = cmdsql;

                        // Each non-blank line of cmdsql runs as its own command, in order; the
                        // first failing line stops the rest, and this code does not undo lines
                        // that already ran.
                        using (var reader = new System.IO.StringReader(cmdsql)) {
                            string line;
                            while ((line = reader.ReadLine()) != null) {
                                if (string.IsNullOrEmpty(line) || string.IsNullOrWhiteSpace(line)) {
                                    continue;
                                }
                                comm.CommandText = line; comm.ExecuteNonQuery();
                            }
                        }
                    }
                }
                catch (OleDbException EX) {
                    con.Close();
                    TratezEroare(EX.ToString());
                    throw;
                }

                con.Close();
                // Returns true once every line has run; false only when the connection did not
                // reach the Open state.
                return true;
            }
            else {
                return false;
            }

        }
        private static  string GetConnection(string path) {
            return "Provider = VFPOLEDB.1;Data Source = " + path + ";Collating Sequence = general;";
        }

        /// <summary>
        /// Always throws. The text between the first "(" and the next "):" picks the message: for
        /// "0x80040E37" the file name between "Cannot open file " and " at " is reported as locked,
        /// for "0x80004005" the sentence after "):" is checked for the in-use text, and any other
        /// code wraps the whole error text.
        /// </summary>
        private static void TratezEroare(string ExEroare) {

            string Xcode = Fsir.BucataSir(ExEroare, "(", "):").Trim();
            switch (Xcode) {
                case "0x80004005":
                    string MesEr = Fsir.BucataSir(ExEroare, "):", ".").Trim();
                    if(MesEr=="File is in use by another user") {
                        throw new Exception("Fisierul este folosit de alt utilizator!");
                    }
                    break;
                case "0x80040E37":
                    string Tab = Fsir.BucataSir(ExEroare, "(0x80040E37): Cannot open file ", " at ");
                    throw new Exception("Fisierul " + Tab + " este blocat!");
                default:
                    string mes = "Eroare tehnica!\r" + ExEroare;
                    throw new Exception(mes);

            }
            // Reached only for "0x80004005" errors other than the in-use case; the field name is
            // cut from between "Field " and " does not accept null values" and is empty when that
            // text is absent.
            string NUMECA = Fsir.BucataSir(ExEroare, "Field ", " does not accept null values");
            throw new Exception("Campul [" + NUMECA + "] nu accepta valori nule!" + Environment.NewLine + ExEroare);

        }
    }
}
