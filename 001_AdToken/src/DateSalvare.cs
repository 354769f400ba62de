/*
 * Keeps the shared values of vpb in Token.xml in the program's base directory so that they survive
 * a restart. initXmlToken creates the file from vpb's current values only when it is missing.
 * readXmlToken copies the file's values back into vpb, and updateXmlToken copies vpb into a new
 * instance and overwrites the file. Instances of the class exist only as the shape that
 * XmlSerializer reads and writes.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace AdToken
{
    /// <summary>
    /// Fisierul de token (Token.xml, langa program) cu toate valorile din vpb.
    /// </summary>
    public class DateSalvare
    {
        /// <summary>
        /// XmlSerializer writes each public field as an element of the same name. If a field is
        /// renamed, files saved earlier leave that field null when they are read.
        /// </summary>
        public string client_id, client_secret, redirect_url, authorizationUrl, token_url, cToken, oToken;

        static string FisierToken
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Token.xml"); }
        }

        public static void initXmlToken()
        {
            if (!File.Exists(FisierToken))
                updateXmlToken();
        }

        public static void readXmlToken()
        {
            DateSalvare d;
            // The StreamReader throws if Token.xml does not exist yet, so initXmlToken has to run
            // before the first read.
            using (StreamReader sr = new StreamReader(FisierToken))
                d = (DateSalvare)new XmlSerializer(typeof(DateSalvare)).Deserialize(sr);
            vpb.client_id = d.client_id;
            vpb.client_secret = d.client_secret;
            vpb.redirect_url = d.redirect_url;
            vpb.authorizationUrl = d.authorizationUrl;
            vpb.token_url = d.token_url;
            vpb.cToken = d.cToken;
            vpb.oToken = d.oToken;
        }

        public static void updateXmlToken()
        {
            DateSalvare d = new DateSalvare
            {
                client_id = vpb.client_id,
                client_secret = vpb.client_secret,
                redirect_url = vpb.redirect_url,
                authorizationUrl = vpb.authorizationUrl,
                token_url = vpb.token_url,
                cToken = vpb.cToken,
                oToken = vpb.oToken
            };
            // The StreamWriter replaces any existing file completely, so values in vpb that are
            // still null leave their elements out of the new file.
            using (StreamWriter sw = new StreamWriter(FisierToken))
                new XmlSerializer(typeof(DateSalvare)).Serialize(sw, d);
        }
    }
}
