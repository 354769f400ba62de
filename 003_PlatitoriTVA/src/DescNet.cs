/*
 * Downloads one file asynchronously inside a small window. The constructor builds the URL and the
 * local path and hooks Shown, so the download starts only once the form is on screen. Progress
 * events move the bar. On completion the handler sets at most one of the two flags, shows a
 * message on failure and always closes the form. Both flags stay false after a successful
 * download, so they can be read once the form has closed.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Windows.Forms;

namespace PlatitoriTVA {
    /// <summary>
    /// Descarca site + folder + fisier in folderul de destinatie, cu bara de progres, si se inchide.
    /// PassNuiNet: site-ul nu poate fi contactat; PassDEsuat: descarcarea a esuat altfel; amandoua anuntate cu mbx.Afirm.
    /// </summary>
    public class DescNet : Form {
        public bool PassNuiNet;
        public bool PassDEsuat;
        private readonly ProgressBar progres = new ProgressBar();
        private readonly string adresa, destinatie, site, fisier;

        public DescNet(string Site, string Folder, string NumeFisier, string FolderDestinatie) {
            adresa = Site + Folder + NumeFisier;
            destinatie = FolderDestinatie + NumeFisier;
            site = Site; fisier = NumeFisier;
            progres.Dock = DockStyle.Fill;
            Controls.Add(progres);
            Text = "Descarcare " + NumeFisier;
            Size = new System.Drawing.Size(400, 80);
            StartPosition = FormStartPosition.CenterScreen;
            Shown += Descarc;
        }

        private void Descarc(object sender, EventArgs e) {
            WebClient wc = new WebClient();
            // Because the download is started from the Shown handler on the UI thread, WebClient
            // raises these events through that thread's synchronization context, and the bar can
            // be set directly.
            wc.DownloadProgressChanged += (s, a) => progres.Value = a.ProgressPercentage;
            wc.DownloadFileCompleted += Gata;
            wc.DownloadFileAsync(new Uri(adresa), destinatie);
        }

        private void Gata(object sender, AsyncCompletedEventArgs e) {
            if (e.Error != null) {
                WebException we = e.Error as WebException;
                // Only a failure with no response and a name-resolution or connect status counts
                // as "site unreachable". An HTTP error status or any other failure sets PassDEsuat
                // instead.
                if (we != null && we.Response == null && (we.Status == WebExceptionStatus.NameResolutionFailure || we.Status == WebExceptionStatus.ConnectFailure || we.Status == WebExceptionStatus.ProxyNameResolutionFailure))
                    PassNuiNet = true;
                else
                    PassDEsuat = true;
                mbx.Afirm(PassNuiNet ? "Nu se poate contacta site-ul [" + site + "] !" : "Descărcarea fişierului [" + fisier + "] a eşuat !");
            }
            // The form closes on success as well as on failure.
            Close();
        }
    }
}
