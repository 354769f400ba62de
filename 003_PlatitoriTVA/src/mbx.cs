/*
 * Two modal message boxes. Afirm informs and offers only OK. Intreb asks a question and returns
 * true only when Yes is chosen.
 */
using System.Windows.Forms;

namespace PlatitoriTVA {
    public static class mbx {
        public static void Afirm(string Text) {
            MessageBox.Show(Text, "Atentie", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static bool Intreb(string Text) {
            return MessageBox.Show(Text, "Intrebare", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }
    }
}
