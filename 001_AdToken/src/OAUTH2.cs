/*
 * Gets an OAuth2 token in two HTTP steps. First it sends a GET to the authorization URL that
 * offers the current user's personal certificates, and it reads the code parameter from the
 * redirect's Location header. Then it posts that code, the client id and the secret as a form to
 * the token URL, and maps the JSON answer onto Token.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace AdToken
{
    /// <summary>
    /// Fluxul OAuth2 "authorization code" la ANAF: cererea de autorizare cu certificatele
    /// utilizatorului, codul din redirect, apoi schimbul codului pe token.
    /// </summary>
    public class OAUTH2
    {
        /// <summary>
        /// Members missing from the JSON answer leave their property null, or 0 for ExpiresIn. As
        /// OAuth2 defines it, expires_in counts seconds.
        /// </summary>
        public class Token
        {
            [JsonProperty("access_token")]
            public string AccessToken { get; set; }
            [JsonProperty("token_type")]
            public string TokenType { get; set; }
            [JsonProperty("expires_in")]
            public long ExpiresIn { get; set; }
            [JsonProperty("refresh_token")]
            public string RefreshToken { get; set; }
        }

        public static async Task<Token> GetAccesToken(string clientId, string clientSecret, string redirectUrl, string authorizationUrl, string tokenUrl)
        {
            HttpWebRequest cerere = (HttpWebRequest)WebRequest.Create(authorizationUrl
                + "?response_type=code&client_id=" + Uri.EscapeDataString(clientId)
                + "&redirect_uri=" + Uri.EscapeDataString(redirectUrl));
            // Without this, HttpWebRequest would follow the redirect itself, and the Location
            // header carrying the code would never be read.
            cerere.AllowAutoRedirect = false;
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            // Every certificate in the store is offered, and the TLS handshake picks the one the
            // server accepts.
            cerere.ClientCertificates.AddRange(store.Certificates);
            store.Close();

            string location;
            using (HttpWebResponse raspuns = (HttpWebResponse)await cerere.GetResponseAsync())
                location = raspuns.Headers[HttpResponseHeader.Location];
            string code = null;
            if (location != null && location.Contains("?"))
                foreach (string pereche in location.Substring(location.IndexOf('?') + 1).Split('&'))
                    if (pereche.StartsWith("code="))
                        code = Uri.UnescapeDataString(pereche.Substring(5));
            if (code == null)
                throw new InvalidOperationException("Serviciul de autentificare nu a trimis codul de autorizare.");

            // Each value is escaped so that a '&' or '=' inside the secret or the code cannot
            // split the form body.
            byte[] corp = Encoding.UTF8.GetBytes("grant_type=authorization_code&code=" + Uri.EscapeDataString(code)
                + "&redirect_uri=" + Uri.EscapeDataString(redirectUrl)
                + "&client_id=" + Uri.EscapeDataString(clientId)
                + "&client_secret=" + Uri.EscapeDataString(clientSecret));
            HttpWebRequest post = (HttpWebRequest)WebRequest.Create(tokenUrl);
            post.Method = "POST";
            post.ContentType = "application/x-www-form-urlencoded";
            using (Stream s = await post.GetRequestStreamAsync())
                await s.WriteAsync(corp, 0, corp.Length);
            // An error status from the token endpoint surfaces here as a WebException. Only a
            // successful body reaches the JSON mapping.
            using (WebResponse r = await post.GetResponseAsync())
            using (StreamReader sr = new StreamReader(r.GetResponseStream()))
                return JsonConvert.DeserializeObject<Token>(await sr.ReadToEndAsync());
        }
    }
}
