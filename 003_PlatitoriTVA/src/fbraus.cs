/*
 * Shows a DataTable read-only in a grid that fills an 800 by 500 window centred on the screen. The
 * grid is bound to the table itself, so it shows the table's current rows and columns.
 */
using System.Data;
using System.Windows.Forms;

namespace PlatitoriTVA {
    /// <summary>
    /// Dialogul care arata tabelul primit intr-un grid.
    /// </summary>
    public class fbraus : Form {
        public fbraus(DataTable tabelbrow) {
            DataGridView grid = new DataGridView();
            grid.Dock = DockStyle.Fill;
            grid.ReadOnly = true;
            grid.DataSource = tabelbrow;
            Controls.Add(grid);
            Text = "Tabel";
            Size = new System.Drawing.Size(800, 500);
            StartPosition = FormStartPosition.CenterScreen;
        }
    }
}
