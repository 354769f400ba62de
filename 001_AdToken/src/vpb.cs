namespace AdToken
{
    /// <summary>
    /// Valorile comune ale programului: datele clientului OAuth2 la ANAF si tokenul curent.
    /// DateSalvare le citeste si le scrie in fisierul de token.
    /// </summary>
    public class vpb
    {
        public static string client_id = "<client-id>";
        public static string client_secret = "<client-secret>";
        public static string redirect_url = "<redirect-url>";
        public static string authorizationUrl = "https://logincert.anaf.ro/anaf-oauth2/v1/authorize";
        public static string token_url = "https://logincert.anaf.ro/anaf-oauth2/v1/token";
        public static string cToken = "";
        public static string oToken = "";
    }
}
