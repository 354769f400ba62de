/*
 * Opens the browse form on the given table as a modal dialog and disposes it once it closes.
 */
using System.Data;
using System.Data.OleDb;
using PlatitoriTVA;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace Ecologic {
    public class Braudbf {

        public static void Braus(DataTable tabelbrow) {

            using fbraus braus = new fbraus(tabelbrow);
            braus.ShowDialog();
        }
    }
}
