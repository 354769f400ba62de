/*
 * Tests the token refresh and token storage against the web server from the ServerWeb fixture,
 * which accepts only client-test with secret-test. The two address properties build the authorize
 * and token endpoints on that server. Tokens pass through the static fields of vpb, so each test
 * sets those fields first and reads them back after the call.
 */
using System;
using System.IO;
using AdToken;
using Xunit;

namespace Teste
{
    public class AdTokenTests : IClassFixture<ServerWeb>
    {
        readonly ServerWeb web;

        public AdTokenTests(ServerWeb web) { this.web = web; }

        string Authorize { get { return web.Adresa + "/anaf-oauth2/v1/authorize"; } }
        string TokenUrl { get { return web.Adresa + "/anaf-oauth2/v1/token"; } }

        /// <summary>
        /// Calls the synchronous RefreshToken and returns the message it fails with. Its errors
        /// arrive wrapped in an AggregateException, so the inner exception is rethrown.
        /// Assert.Throws matches the exact type, InvalidOperationException, and would fail on the
        /// wrapper.
        /// </summary>
        string Mesaj(string id, string secret, string autorizare)
        {
            return Assert.Throws<InvalidOperationException>(() =>
            {
                try { Principal.RefreshToken(id, secret, "http://localhost/cb", autorizare, TokenUrl); }
                catch (AggregateException ex) { throw ex.InnerException; }
            }).Message;
        }

        [Fact]
        public void RefreshToken_aduce_tokenul_nou_si_pastreaza_vechiul()
        {
            // Seeds an old token so the test can check that it moved to oToken once the new one
            // was fetched.
            vpb.cToken = "vechi";
            string nou = Principal.RefreshTokenAsync("client-test", "secret-test", "http://localhost/cb", Authorize, TokenUrl).Result;
            Assert.Equal(64, nou.Length);
            Assert.Equal(nou, vpb.cToken);
            Assert.Equal("vechi", vpb.oToken);
        }

        [Fact]
        public void RefreshToken_refuza_configuratia_lipsa_si_traduce_erorile()
        {
            // Each case changes one input. An empty id or a blank secret is reported as missing
            // configuration. A wrong secret and a wrong client id are refused with two different
            // messages. An address on a free port where nothing listens gives the communication
            // error.
            Assert.StartsWith("Lipseste configuratia", Mesaj("", "secret-test", Authorize));
            Assert.StartsWith("Lipseste configuratia", Mesaj("client-test", " ", Authorize));
            Assert.StartsWith("Autentificarea a fost respinsa", Mesaj("client-test", "alt-secret", Authorize));
            Assert.StartsWith("Cererea de autentificare a fost respinsa", Mesaj("alt-client", "secret-test", Authorize));
            Assert.StartsWith("Nu s-a putut comunica", Mesaj("client-test", "secret-test", "http://127.0.0.1:" + Comun.PortLiber() + "/x"));
        }

        [Fact]
        public void DateSalvare_scrie_fisierul_lipsa_si_il_citeste_inapoi()
        {
            // Token.xml sits in the base directory of the tests; deleting it first makes
            // initXmlToken take the path that creates the file.
            string fisier = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Token.xml");
            File.Delete(fisier);
            vpb.cToken = "tok-1";
            DateSalvare.initXmlToken();
            Assert.Contains("tok-1", File.ReadAllText(fisier));

            vpb.token_url = TokenUrl;
            vpb.cToken = "tok-2";
            vpb.oToken = "tok-1";
            DateSalvare.updateXmlToken();
            // Clearing all three fields shows that the values below come from the file.
            // initXmlToken is then called on the existing file and readXmlToken still gets tok-2,
            // so that call leaves the saved values as written.
            vpb.cToken = vpb.oToken = vpb.token_url = "";
            DateSalvare.initXmlToken();
            DateSalvare.readXmlToken();
            Assert.Equal("tok-2", vpb.cToken);
            Assert.Equal("tok-1", vpb.oToken);
            Assert.Equal(TokenUrl, vpb.token_url);
        }
    }
}
