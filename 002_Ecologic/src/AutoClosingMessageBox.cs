/*
 * Shows a modal message box that closes itself after a timeout and records in shared static state
 * whether the caller should go on. Show builds an instance whose constructor arms a one-shot timer
 * and then blocks in MessageBox.Show. If the timer fires first, its callback runs on a pool
 * thread, marks the close as forced and sends WM_CLOSE to the top-level window whose title equals
 * the caption. After the box returns, Continua is true when the box was forced shut or answered
 * OK. The static fields hold the result of the latest box only.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;


namespace Ecologic {
    public class AutoClosingMessageBox {
        static private bool continua;
        private readonly System.Threading.Timer _timeoutTimer;
        private readonly string _caption;
        private const int WM_CLOSE = 0x0010;
        static DialogResult dgresult;
        /// <summary>
        /// Set by the timer callback; a forced close counts as going on, whatever button result the
        /// close produced.
        /// </summary>
        static bool iesefortat;

        public static bool Continua {
            get {
                return continua;
            }
            set {
                continua = value;
            }
        }

        private AutoClosingMessageBox(string text, string caption, int timeout) {
            _caption = caption;
            iesefortat = false;
            // The due time is the timeout in milliseconds, and Timeout.Infinite as the period
            // makes the timer fire at most once.
            _timeoutTimer = new System.Threading.Timer(OnTimerElapsed, null, timeout, Timeout.Infinite);
            // "?" is tested first, so text holding both marks gets OK and Cancel buttons.
            if (text.Contains("?")) {

                dgresult = MessageBox.Show(text, caption, MessageBoxButtons.OKCancel);

            }
            else if (text.Contains("!")) {

                dgresult = MessageBox.Show(text, caption, MessageBoxButtons.OK);

            }
            else { 
                dgresult = MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            
            }

            // The box is closed: its timer must not fire on a later box with the same caption.
            // Used here, the timer also stays referenced, and so alive, while the box is shown.
            _timeoutTimer.Dispose();
            continua = iesefortat || (dgresult == DialogResult.OK);

        }

        public static void Show(string text, string caption, int timeout) {
            new AutoClosingMessageBox(text, caption, timeout);
        }

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

        void OnTimerElapsed(object state) {
            iesefortat = true; 
            IntPtr mbWnd = FindWindow(null, _caption);
            if (mbWnd != IntPtr.Zero)
                SendMessage(mbWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            _timeoutTimer.Dispose();
        }


    }

    



}
