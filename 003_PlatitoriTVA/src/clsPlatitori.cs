/*
 * Sends a list of tax code and date requests as JSON to the ANAF VAT-payer REST service and
 * returns the companies it recognises. GetFirme serializes the Request list, posts it, and
 * deserializes the reply into RootObject, whose found entries pair a FirmaDateGenerale with a
 * FirmaScopTva. Transport failures, replies without SUCCESS, and replies with neither found nor
 * unfound codes are all turned into exceptions carrying Romanian user-facing messages. A caller
 * therefore gets either a list or an exception whose message can be shown directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using PlatitoriTVA;
using Newtonsoft.Json;

namespace PlatitoriTVA
{
    /// <summary>
    /// One element of the JSON array that is posted; the property names serialize exactly as
    /// written, so cui and data become the JSON keys.
    /// </summary>
    public class Request
    {
        public long cui { get; set; }
        public string data { get; set; }
    }

    public class Raspuns
    {
        public long cod { get; set; }
        public string message { get; set; }
        public string correlationId { get; set; }
    }

    /// <summary>
    /// Shape of the service reply: message carries the status text, found the matched companies and
    /// notFound the codes that were not matched.
    /// </summary>
    public class RootObject
    {
        public long cod { get; set; }
        public string message { get; set; }
        public List<FirmaComplet> found { get; set; }
        public String[] notFound { get; set; }
    }

    public class FirmaDateGenerale
    {
        public long cui { get; set; }
        public string data { get; set; }
    }
    public class FirmaScopTva
    {
        public string scptva { get; set; }
    }
    public class FirmaComplet
    {
        public FirmaDateGenerale date_generale { get; set; }
        public FirmaScopTva inregistrare_scop_Tva { get; set; }
    }

    public class Firma
    {
        public long Cui { get; set; }
        public string Data { get; set; }
        public bool Tva { get; set; }
    }

    public static class ANAFReTVA
    {
        public static List<FirmaComplet> GetFirme(List<Request> firme)
        {
            try
            {
                string jsonInput = JsonConvert.SerializeObject(firme);

                // This is a process-wide setting, so it also applies to every later connection the
                // application opens.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                WebClient objNewWebClient = new WebClient();
                objNewWebClient.Headers.Add(HttpRequestHeader.ContentType, "application/json; charset=UTF-8");

                #region Message

                string sAnafBdOffline = "Servicul de verificare al persoanelor juridice de la ANAF este in memtenanta. Incercati mai târziu.";
                string sAnafOptQuit = "Servicul de verificare al persoanelor juridice de la ANAF nu functioneaza. Incercati mai târziu.";
                string sR = "";
                #endregion

                try
                {
                    // The endpoint comes from the AdresaAnafTva app setting, and the built-in
                    // address is used only when that key is absent; UploadString sends the JSON
                    // body as a POST.
                    sR = objNewWebClient.UploadString(System.Configuration.ConfigurationManager.AppSettings["AdresaAnafTva"] ?? "https://webservicesp.anaf.ro/PlatitorTvaRest/api/v8/ws/tva", jsonInput);
                }
                catch (Exception ea2)
                {
                    // Status is detected by matching the lowercased English exception text: 500 or
                    // 404 gives the connection message, 503 the unavailable message, and anything
                    // else the generic service-down message.
                    string sErr = ea2.Message;
                    if (sErr.ToLower().Contains("the remote server returned an error: (500) internal server error.") ||
                        sErr.ToLower().Contains("the remote server returned an error: (404) not found."))

                    {
                        sErr = "În acest moment nu poate fi stabilită conexiunea cu serverul ANAF!" + Environment.NewLine +
                            "Încercaţi mai târziu.";
                    }

                    else if (sErr.ToLower().Contains("the remote server returned an error: (503) server unavailable"))
                    {
                        sErr = "Servicul de verificare al persoanelor juridice de la ANAF este indisponibil!" + Environment.NewLine +
                            "Încercaţi mai târziu.";
                    }

                    else
                    {
                        sErr = sAnafOptQuit;
                    }

                    throw (new Exception(sErr));
                }
                finally
                {
                    // Runs on both the success and failure paths, before the reply is parsed.
                    objNewWebClient.Dispose();
                }

                RootObject root = JsonConvert.DeserializeObject<RootObject>(sR);

                // Anything other than exactly "SUCCESS" is an error, and a body containing
                // "mentenanta" is reported as maintenance.
                if (root.message != "SUCCESS")
                {
                    if (sR.ToLower().Contains("mentenanta"))
                    {
                        throw (new Exception(sAnafBdOffline));
                    }

                    else
                    {
                        throw (new Exception("Cerere nevalidata de server! Reincercati."));
                    }
                }
                else
                {
                    // The non-short-circuit & evaluates both Any calls, so a null found or
                    // notFound throws and the outer catch rewraps it; with found empty and
                    // notFound holding one code, the method returns an empty list.
                    if (!root.found.Any() & !root.notFound.Any())
                    {
                        throw (new Exception(sAnafOptQuit));
                    }
                    else
                    {
                        List<FirmaComplet> firmeDTO = new List<FirmaComplet>();

                        // Each entry is rebuilt as a new FirmaComplet, but the nested objects are
                        // the same instances from the deserialized reply.
                        foreach (FirmaComplet firma in root.found)
                        {


                            firmeDTO.Add(new FirmaComplet()
                            {
                                date_generale = firma.date_generale,
                                inregistrare_scop_Tva = firma.inregistrare_scop_Tva
                            });
                        }
                        return firmeDTO;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception, including the mapped ones above, is rethrown as a plain
                // Exception with only its message, so the original type and stack trace are
                // dropped.
                throw (new Exception(ex.Message));
            }

        }
    }
}
