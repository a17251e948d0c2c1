using elneTo.core;
using elneTo.dataLayer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;

namespace elneTo.businessLayer
{
    /// <summary>
    /// Messages from the authority to the vessel: fetches them from the remote service
    /// (caricamentoMessaggi), stores the new ones in MV2J_MESSAGGI as unread, confirms their receipt
    /// (registrazioneRicezioneMessaggi) and updates App.GB.messaggiNonLetti.
    /// </summary>
    public class ShortMessageService
    {
        /// <summary>
        /// Days from the date chosen on the messages screen to the GPS date, as the text the
        /// "giorni" request field takes; a date after the GPS date counts as 0.
        /// </summary>
        public static string CalcolaGiorni(DateTime dataDa, DateTime dataA)
        {
            int giorni = (dataA.Date - dataDa.Date).Days;
            return (giorni < 0 ? 0 : giorni).ToString();
        }

        /// <summary>New messages only.</summary>
        public Task<Request.RequestResult> VerificaMessaggi()
        {
            return VerificaMessaggi("", false);
        }

        /// <summary>
        /// giorni "" asks for the messages not yet delivered; a number of days asks again for those of
        /// the last days. With avvisa set, the number of unread messages is shown at the end.
        /// </summary>
        public async Task<Request.RequestResult> VerificaMessaggi(string giorni, bool avvisa)
        {
            Request.RequestResult res = new Request.RequestResult();
            res.ResultString = "";
            res.Ex = null;
            res.Error = false;

            try
            {
                dynamic parameters = new
                {
                    ir = App.GB.ir,
                    giorni = giorni
                };

                Request req = new Request();
                Request.RequestResult reqRes = await req.SoapRequest(App.GB.url, App.GB.API_AGGIORNA_MESSAGGI, parameters, TimeSpan.FromMilliseconds(App.GB.requestTimeout));
                if (reqRes.Error)
                {
                    res.ResultString = "Errore nella verifica dei messaggi, controllare che sia presente la connessione Internet." + "\n" + "(" + reqRes.ResultString + ")";
                    res.Error = true;
                    return res;
                }

                XmlDocument myResponse = new XmlDocument();
                myResponse.LoadXml(reqRes.ResultString);

                // A reply without "esito" = "ok" is a server error.
                res.Error = true;
                res.ResultString = "Errore dal Server, riprovare successivamente.";

                DL_MV2J_MESSAGGI dl_messaggi = new DL_MV2J_MESSAGGI();
                List<string> ricevuti = new List<string>();

                foreach (XmlNode node in myResponse.DocumentElement.ChildNodes)
                {
                    if (node.Name.Equals("esito"))
                    {
                        if (node.InnerText != "ok")
                        {
                            res.ResultString = "Errore dal Server: " + node.InnerText;
                            res.Error = true;
                            return res;
                        }
                        res.Error = false;
                        res.ResultString = "";
                    }

                    if (node.Name.Equals("elemento_db") && !res.Error)
                    {
                        string id_messaggio = node["id_messaggio"]?.InnerText ?? "";
                        if (id_messaggio == "")
                            continue;

                        // A message already stored keeps its read flag.
                        DataSet ds = dl_messaggi.selectID(id_messaggio);
                        if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                            continue;

                        dl_messaggi.insert(id_messaggio,
                            node["data_messaggio"]?.InnerText ?? "",
                            App.GB.gpsLocalTimeCompleta,
                            node["titolo"]?.InnerText ?? "",
                            node["corpo"]?.InnerText ?? "",
                            "False");
                        ricevuti.Add(id_messaggio);
                    }
                }

                if (res.Error)
                    return res;

                // Each new message is confirmed to the server as received.
                foreach (string id_messaggio in ricevuti)
                {
                    dynamic conferma = new
                    {
                        ir = App.GB.ir,
                        id_messaggio = id_messaggio,
                        data_ricevuto = App.GB.gpsLocalTimeCompleta
                    };
                    Request.RequestResult confRes = await req.SoapRequest(App.GB.url, App.GB.API_REGISTRA_MESSAGGI, conferma, TimeSpan.FromMilliseconds(App.GB.requestTimeout));
                    if (confRes.Error)
                    {
                        res.ResultString = "Errore nella registrazione della ricezione dei messaggi." + "\n" + "(" + confRes.ResultString + ")";
                        res.Error = true;
                        break;
                    }
                }

                DataSet nonLetti = dl_messaggi.selectLetti("False");
                if (nonLetti.Tables.Count != 0)
                    App.GB.messaggiNonLetti = nonLetti.Tables[0].Rows.Count;

                if (avvisa && !res.Error)
                {
                    if (App.GB.messaggiNonLetti == 1)
                        MessageBoxEx.Show("C'è 1 messaggio da leggere.", "Controllo Messaggi", MessageBoxButton.OK, MessageBoxImage.Information, TextAlignment.Center, "", "", "");
                    else if (App.GB.messaggiNonLetti > 1)
                        MessageBoxEx.Show($"Sono presenti {App.GB.messaggiNonLetti} messaggi da leggere.", "Controllo Messaggi", MessageBoxButton.OK, MessageBoxImage.Information, TextAlignment.Center, "", "", "");
                }
            }
            catch (Exception ex)
            {
                res.ResultString = "Errore nella verifica dei messaggi, riprovare successivamente." + "\n\n" + "Err. :  " + ex.Message;
                res.Ex = ex;
                res.Error = true;
            }

            return res;
        }
    }
}
