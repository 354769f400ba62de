/*
 * Opens and closes SQL Server connections built from the settings held in Vpb. OpenServer checks
 * the user and password settings, creates the shared server connection on first use and opens it,
 * turning connection failures into Romanian messages by matching text in the exception.
 * CreezConexiuneBaza builds an unopened connection to the database named in Vpb.BazaEco3r, which
 * OpenBaza opens. CloseServer, CloseBaza and DeconectareBaza report problems through a return
 * value or a message box instead of throwing.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;

namespace Ecologic {
    public class Fconect {

        public static bool OpenServer() {
            // Each missing setting adds its word, so when both are missing the text is
            // "userulparola", which the message turns into the joined wording.
            string lipsa = (Fsir.IsEmpty(Vpb.UserServer) ? "userul" : "") + (Fsir.IsEmpty(Vpb.ParolaServer) ? "parola" : "");
            if (lipsa != "") {
                MessageBox.Show("Nu aţi stabilit " + (lipsa.Contains("userulparola") ? "userul şi parola" : lipsa) + "\rîn setări iniţiale!");
                return false;
            }

            // The connection object is built only once and kept in Vpb, so later calls reopen that
            // same object with the settings it was built from.
            if (Vpb.ConexiuneServer == null) {
                string usrpar = !Fsir.IsEmpty(Vpb.UserServer) ? "User ID=" + Vpb.UserServer + ";Password=" + Vpb.ParolaServer : "Integrated Security=true;";
                Vpb.ConexiuneServer = new SqlConnection("Data Source = " + Vpb.NumeServer + (Fsir.IsEmpty(Vpb.PortServer) ? "" : "," + Vpb.PortServer) + ";" + usrpar);
            }
            if (Vpb.ConexiuneServer.State == ConnectionState.Closed) {
                try {
                    Vpb.ConexiuneServer.Open();
                }
                catch (SqlException EX) {
                    string Mess = "Nu poate fi stabilită conexiunea cu Server-ul SQL [" + Vpb.NumeServer + "]!)";

                    // The checks run in order and the first matching text wins, so the broad
                    // "(0x80131904):" test must stay last. An exception thrown here is not caught
                    // by the catch below, because sibling catch clauses only handle exceptions
                    // from the try block.
                    if (EX.ToString().Contains("(provider: Named Pipes Provider, error: 40 - Could not open a connection to SQL Server) (Microsoft SQL Server, Error: 53)")) {
                        throw new Exception(Mess);
                    }
                    if (EX.ToString().Contains("error: 26 - Error Locating Server/Instance Specified")) {
                        throw new Exception(Mess + Environment.NewLine + "Motiv : Posibil nume server incorect în setări iniţiale.");
                    }
                    if (EX.ToString().Contains("Login failed for user")) {
                        throw new Exception(Mess + Environment.NewLine + "Motiv : User incorect şi/sau parolă incorectă în setări iniţiale.");
                    }
                    if (EX.ToString().Contains("(0x80131904):")) {
                        throw new Exception(Mess + Environment.NewLine + "Motiv : Timpul de asteptare a expirat. Probabil nu vi s-a permis accesul la acest server");
                    }

                    throw new Exception(EX.ToString());
                }

                catch (Exception EX) {
                    throw new Exception(EX.ToString());
                }
            }
            return true;
        }


        public static bool CloseServer() {
            if (Vpb.ConexiuneServer != null) {
                if (Vpb.ConexiuneServer.State == ConnectionState.Open) {
                    try {
                        Vpb.ConexiuneServer.Close();
                    }
                    catch {
                        return false;
                    }
                }
            }
            return true;
        }




        public static SqlConnection CreezConexiuneBaza() {
            // Always uses a SQL login with the Vpb user and password and a 10-second connect
            // timeout; the port follows a comma only when it is set. The caller owns the returned
            // connection.
            string ConexiuneEco3r = "Data Source=" + Vpb.NumeServer + (Fsir.IsEmpty(Vpb.PortServer) ? "" : "," + Vpb.PortServer) + ";" + "Initial Catalog = " + Vpb.BazaEco3r + ";User ID=" + Vpb.UserServer + ";Password=" + Vpb.ParolaServer + "; Connect Timeout = 10;";
            SqlConnection ConEco3r = new SqlConnection(ConexiuneEco3r);
            return ConEco3r;
        }


        public static bool OpenBaza(SqlConnection ConexiuneBaza) {
            // Opens only a Closed connection; any other state returns true, and a failure is
            // replaced by a fixed message.
            if (ConexiuneBaza.State == ConnectionState.Closed) {
                try {
                    ConexiuneBaza.Open();
                }
                catch {
                    throw new Exception("Baza de date nu poate fi accesata!");
                }
            }
            return true;
        }

        public static bool CloseBaza(SqlConnection ConexiuneBaza) {
            // Null or not open counts as success; only a Close that throws yields false.
            bool ok = true;
            if (ConexiuneBaza != null) {
                if (ConexiuneBaza.State == ConnectionState.Open) {
                    try {
                        ConexiuneBaza.Close();
                    }
                    catch {
                        ok = false;
                    }
                }
            }
            return ok;
        }

        public static void DeconectareBaza() {
            // Baze holds the display name for the connection at the same index in ConBaze, so both
            // arrays must keep the same length and order.
            string[] Baze = new string[] { "database.example" };
            SqlConnection[] ConBaze = new SqlConnection[] { Vpb.ConexiuneEcologic };
            for (int w = 0; w < ConBaze.Length; w++) {
                if (ConBaze[w] != null) {
                    if (!CloseBaza(ConBaze[w])) {
                        MessageBox.Show("Nu am reuşit deconectarea bazei '" + Baze[w] + "' !");
                    }
                }
            }
            if (!CloseServer()) {
                MessageBox.Show("Nu am reuşit deconectarea server-ului '" + Vpb.NumeServer + "' !");
            }
        }
    }
}
