/*
 * Shows a window that displays a stored access token, fetches a new one over OAuth2, or quits. On
 * load, DateSalvare.initXmlToken and readXmlToken run in that order, and the text box is then
 * filled from vpb.cToken. Fetching a token passes the client settings held in vpb to
 * OAUTH2.GetAccesToken, moves the current token into vpb.oToken and puts the new one in
 * vpb.cToken. RefreshTokenAsync and its blocking wrapper do the same exchange without the form and
 * turn HTTP failures into InvalidOperationException messages.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Net;
using System.IO;

using System.Xml.Serialization;
using Newtonsoft.Json;

using System.Security.Cryptography.X509Certificates;
namespace AdToken
{
    public class Principal : Form
    {
        private Button btGetToken;
        private System.ComponentModel.IContainer components = null;
        private TextBox txtCurrentToken;
        private Button btRenunt;
        private Label label1;
        private Button btMemoToken;

        public Principal()
        {
            InitializeComponent();
        }

 

        /// <summary>
        /// The box shows whatever vpb.cToken holds after readXmlToken, so the two DateSalvare calls
        /// must come before AfisezToken.
        /// </summary>
        private void Principal_Load(object sender, EventArgs e)
        {
            DateSalvare.initXmlToken();
            DateSalvare.readXmlToken();
            AfisezToken();
        }

        /// <summary>
        /// This is an async void handler, so every exception is caught here: one that escaped would
        /// be raised on the UI context with no caller to handle it.
        /// </summary>
        public async void btGetToken_Click(object sender, EventArgs e)
        {
            try
            {
                string folderCurent = Directory.GetCurrentDirectory();
                // The working-directory check only pops up a message when the path contains
                // bin\Debug; it does not change what follows.
                if (folderCurent.Contains(@"bin\Debug"))
                    MessageBox.Show("LA MINE");

                OAUTH2.Token Token;
                Token = await OAUTH2.GetAccesToken(
                    vpb.client_id,
                    vpb.client_secret,
                    vpb.redirect_url,
                    vpb.authorizationUrl,
                    vpb.token_url);

                // A null or empty token leaves vpb and the box unchanged. A null Token object
                // throws here, and the catch below shows that error.
                if (!string.IsNullOrEmpty(Token.AccessToken))
                {
                    // The outgoing token is copied to oToken first, so exactly one previous token
                    // is kept.
                    vpb.oToken = vpb.cToken;
                    vpb.cToken = Token.AccessToken;
                    MessageBox.Show(vpb.cToken);
                    txtCurrentToken.Text = vpb.cToken;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public static async Task<string> RefreshTokenAsync(
            string clientId,
            string clientSecret,
            string redirectUrl,
            string authorizeUrl,
            string tokenUrl)
        {
            // A null, empty or whitespace-only id or secret fails before any network call; the
            // redirect and endpoint URLs are not checked.
            if (string.IsNullOrWhiteSpace(clientId) ||
                string.IsNullOrWhiteSpace(clientSecret))
            {
                throw new InvalidOperationException(
                    "Lipseste configuratia de autentificare: Client ID sau Client Secret.");
            }

            try
            {
                OAUTH2.Token nToken = await OAUTH2.GetAccesToken(
                    clientId,
                    clientSecret,
                    redirectUrl,
                    authorizeUrl,
                    tokenUrl);

                // On failure vpb is left untouched, and this InvalidOperationException skips the
                // WebException catch below and reaches the caller unchanged.
                if (nToken == null || string.IsNullOrWhiteSpace(nToken.AccessToken))
                {
                    throw new InvalidOperationException(
                        "Nu s-a obtinut un token de acces. " +
                        "Autentificarea poate fi anulata sau raspunsul primit este incomplet.");
                }

                // Surrounding whitespace is trimmed, so " abc\n" is stored and returned as "abc".
                string tokenNou = nToken.AccessToken.Trim();

                vpb.oToken = vpb.cToken;
                vpb.cToken = tokenNou;

                return tokenNou;
            }
            catch (WebException ex)
            {
                // With no HTTP response, such as a timeout or a failed connection, the cast gives
                // null and the transport status picks the message instead.
                HttpWebResponse response = ex.Response as HttpWebResponse;

                string mesaj;
                if (response != null)
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.BadRequest:
                            mesaj =
                                "Cererea de autentificare a fost respinsa. " +
                                "Verificati configuratia aplicatiei si reluati autentificarea.";
                            break;
                        case HttpStatusCode.Unauthorized:
                            mesaj =
                                "Autentificarea a fost respinsa. " +
                                "Verificati Client ID si Client Secret, apoi reluati autentificarea.";
                            break;
                        case HttpStatusCode.Forbidden:
                            mesaj =
                                "Accesul a fost refuzat. " +
                                "Verificati drepturile aplicatiei si ale certificatului utilizat.";
                            break;
                        default:
                            // Other codes are reported by number, e.g. 500 gives "...eroare HTTP
                            // 500.".
                            mesaj =
                                "Serviciul de autentificare a returnat o eroare HTTP " +
                                ((int)response.StatusCode) + ".";
                            break;
                    }
                }
                else if (ex.Status == WebExceptionStatus.Timeout)
                {
                    mesaj =
                        "Serviciul de autentificare nu a raspuns in timpul alocat. " +
                        "Incercati din nou mai tarziu.";
                }
                else
                {
                    mesaj =
                        "Nu s-a putut comunica cu serviciul de autentificare. " +
                        "Verificati conexiunea la internet.";
                }

                // The original WebException is kept as InnerException.
                throw new InvalidOperationException(mesaj, ex);
            }
        }

        public static string RefreshToken(
            string clientId,
            string clientSecret,
            string redirectUrl,
            string authorizeUrl,
            string tokenUrl)
        {
            // Blocking on .Result wraps any failure, including the InvalidOperationExceptions
            // above, in an AggregateException.
            return RefreshTokenAsync(
                clientId, clientSecret, redirectUrl, authorizeUrl, tokenUrl).Result;
        }

        private void btRenunt_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        private void btMemoToken_Click(object sender, EventArgs e)
        {
            DateSalvare.updateXmlToken();
        }
        private void AfisezToken()
        {
            txtCurrentToken.Text = vpb.cToken;
        }      
       

        /// <summary>
        /// Releases the designer component container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls; Principal_Load only runs because the Load subscription is made at
        /// the end of this method.
        /// </summary>
        private void InitializeComponent()
        {
            this.btGetToken = new System.Windows.Forms.Button();
            this.txtCurrentToken = new System.Windows.Forms.TextBox();
            this.btRenunt = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.btMemoToken = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btGetToken
            // 
            this.btGetToken.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.btGetToken.Location = new System.Drawing.Point(63, 342);
            this.btGetToken.Name = "btGetToken";
            this.btGetToken.Size = new System.Drawing.Size(191, 42);
            this.btGetToken.TabIndex = 0;
            this.btGetToken.Text = "Obtinere Token SPV nou";
            this.btGetToken.UseVisualStyleBackColor = true;
            this.btGetToken.Click += new System.EventHandler(this.btGetToken_Click);
            // 
            // txtCurrentToken
            // 
            this.txtCurrentToken.Location = new System.Drawing.Point(63, 42);
            this.txtCurrentToken.Multiline = true;
            this.txtCurrentToken.Name = "txtCurrentToken";
            this.txtCurrentToken.Size = new System.Drawing.Size(515, 294);
            this.txtCurrentToken.TabIndex = 1;
            // 
            // btRenunt
            // 
            this.btRenunt.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.btRenunt.Location = new System.Drawing.Point(480, 342);
            this.btRenunt.Name = "btRenunt";
            this.btRenunt.Size = new System.Drawing.Size(99, 42);
            this.btRenunt.TabIndex = 2;
            this.btRenunt.Text = "Renunt";
            this.btRenunt.UseVisualStyleBackColor = true;
            this.btRenunt.Click += new System.EventHandler(this.btRenunt_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label1.Location = new System.Drawing.Point(63, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(50, 18);
            this.label1.TabIndex = 3;
            this.label1.Text = "Token";
            // 
            // btMemoToken
            // 
            this.btMemoToken.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.btMemoToken.Location = new System.Drawing.Point(281, 342);
            this.btMemoToken.Name = "btMemoToken";
            this.btMemoToken.Size = new System.Drawing.Size(170, 42);
            this.btMemoToken.TabIndex = 6;
            this.btMemoToken.Text = "Memorare Token nou";
            this.btMemoToken.UseVisualStyleBackColor = true;
            this.btMemoToken.Click += new System.EventHandler(this.btMemoToken_Click);
            // 
            // Principal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(664, 400);
            this.Controls.Add(this.btMemoToken);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btRenunt);
            this.Controls.Add(this.txtCurrentToken);
            this.Controls.Add(this.btGetToken);
            this.Name = "Principal";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Token SPV";
            this.Load += new System.EventHandler(this.Principal_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
    
}
