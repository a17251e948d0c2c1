/*
 * Refreshes two sets of reference data by calling SOAP endpoints with no parameters and parsing
 * their XML replies. The GSA refresh waits for an "ok" in the "esito" node, clears the local GSA
 * table, and collects code/description pairs from "elemento_db" nodes; it writes them to the
 * database only after the whole reply has been read without an error. The sampling-interval
 * refresh stores the server value in the shared App.GB global and then persists it. Both methods
 * report failure through the returned RequestResult's Error flag and message instead of throwing.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml;
using elneTo.core;
using static elneTo.core.Request;
using elneTo.dataLayer;

namespace elneTo.businessLayer
{
    internal partial class Api
    {
        /// <summary>
        /// Progress goes through the BackgroundWorker, always with percentage 0, so the caller
        /// shows only the text messages.
        /// </summary>
        public async Task<RequestResult> MV_API_AGGIORNA_GSA(BackgroundWorker bgw)
        {
            RequestResult result, rr;
            result = new RequestResult { ResultString = "", Ex = null, Error = false };
            // The wait cursor is set before the try block, and each path out of the try resets it
            // to Arrow.
            Mouse.OverrideCursor = Cursors.Wait;
            bgw.ReportProgress(0, "Connessione in corso, attendere...");

            try
            {
                var loc = new DL_MV2J_GSA();
                var ListaGsa = new List<DL_MV2J_GSA.ListaGsa>();
                var code_gsa = "";
                var descrizione = "";
                var versione = 0;
                dynamic parametri = new { };
                var req = new Request();
                rr = await req.SoapRequest(App.GB.url, App.GB.API_AGGIORNA_GSA, parametri, TimeSpan.FromMilliseconds(App.GB.requestTimeout));
                if (rr.Error)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    result.ResultString = $"Errore nell'aggiornamento delle GSA, controllare che sia presente la connessione Internet.\n({rr.ResultString})";
                    result.Error = true;
                    return result;
                }

                var MV_API_AGGIORNA_GSA = new XmlDocument();
                MV_API_AGGIORNA_GSA.LoadXml(rr.ResultString);
                int ntot = MV_API_AGGIORNA_GSA.DocumentElement.ChildNodes.Count, n = 0;
                // The result starts out as an error, so a reply with no children or no "esito"
                // node ends as a server error. Only an "ok" esito clears it.
                result.Error = true;
                result.ResultString = "Errore dal Server, riprovare successivamente.";
                foreach (XmlNode node in MV_API_AGGIORNA_GSA.DocumentElement.ChildNodes)
                {
                    n++;
                    // These are cleared for every node, so only "elemento_db" nodes show a
                    // description in the progress text; other nodes show empty parentheses.
                    code_gsa = string.Empty;
                    descrizione = string.Empty;
                    if (node.Name.Equals("esito"))
                    {
                        if (node.InnerText != "ok")
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                            result.ResultString = "Errore dal Server: " + node.InnerText;
                            result.Error = true;
                            break;
                        }
                        else
                        {
                            result.Error = false;
                            result.ResultString = "";
                            // A true return from delete is treated as failure and stops the loop.
                            // Any rows already collected are then discarded by the early return
                            // after the loop.
                            if (loc.delete())
                            {
                                result.ResultString = "Impossibile aggiornare le Zone GSA, riprovare successivamente.";
                                result.Error = true;
                                break;
                            }
                        }
                    }

                    if (node.Name.Equals("versione_db"))
                    {
                        // Text that is not numeric makes int.Parse throw, which ends in the outer
                        // catch with the generic retrieval error.
                        if (!string.IsNullOrEmpty(node.InnerText))
                            versione = int.Parse(node.InnerText);
                    }

                    if (node.Name.Equals("elemento_db"))
                    {
                        foreach (XmlNode elem in node.ChildNodes)
                        {
                            // A missing child leaves the field as the empty string set above. If a
                            // child name repeats, the last value wins.
                            if (elem.Name == "code_gsa") code_gsa = elem.InnerText;
                            if (elem.Name == "descrizione") descrizione = elem.InnerText;
                        }

                        ListaGsa.Add(new DL_MV2J_GSA.ListaGsa
                        {
                            CODICE = code_gsa,
                            DESCRIZIONE = descrizione
                        }); ;
                    }
                    // For example, a reply with 5 child nodes reports "Aggiorna GSA 3 di 5 (…)"
                    // while handling the third node, whatever its type.
                    bgw.ReportProgress(0, $"Aggiorna GSA {n} di {ntot} ({descrizione})");
                }

                Mouse.OverrideCursor = Cursors.Arrow;
                bgw.ReportProgress(0, "Completato");
                // If the reply was an error, the insert is skipped. When delete itself failed, the
                // table may already have been changed.
                if (result.Error) return result;

                bgw.ReportProgress(0, "Aggiorna DB, attendere...");
                loc.inserisciGsa(ListaGsa);

                bgw.ReportProgress(0, "Completato");
                return result;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                result.ResultString = $"Errore durante il recupero dei dati, provare successivamente.\n\n({ex.Message})";
                result.Error = true;
            }

            return result;
        }

        /// <summary>
        /// Unlike the GSA refresh, this method takes no BackgroundWorker and sets no wait cursor,
        /// but it still resets the cursor to Arrow on its exits.
        /// </summary>
        public async Task<RequestResult> MV_API_AGGIORNA_INT_CAMP_SFORZO()
        {
            RequestResult result, rr;
            result = new RequestResult { ResultString = "", Ex = null, Error = false };
            try
            {
                dynamic parametri = new { };
                var req = new Request();
                rr = await req.SoapRequest(App.GB.url, App.GB.API_AGGIORNA_INT_CAMP_SFORZO, parametri, TimeSpan.FromMilliseconds(App.GB.requestTimeout));
                if (rr.Error)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    result.ResultString = $"Errore nella verifica dell'intervallo di campionamento della Zona di Sforzo, controllare che sia presente la connessione Internet.\n({rr.ResultString})";
                    result.Error = true;
                    return result;
                }

                var MV_API_AGGIORNA_INT_CAMP_SFORZO = new XmlDocument();
                MV_API_AGGIORNA_INT_CAMP_SFORZO.LoadXml(rr.ResultString);
                // Same preset as the GSA refresh: the result stays an error unless an "esito" of
                // "ok" is found.
                result.Error = true;
                result.ResultString = "Errore dal Server, riprovare successivamente.";

                foreach (XmlNode node in MV_API_AGGIORNA_INT_CAMP_SFORZO.DocumentElement.ChildNodes)
                {
                    if (node.Name.Equals("esito"))
                    {
                        if (node.InnerText != "ok")
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                            result.ResultString = "Errore dal Server: " + node.InnerText;
                            result.Error = true;
                            // Returns at once instead of breaking, so nothing is persisted and any
                            // later "intervallo" node is ignored.
                            return result;
                        }

                        result.Error = false;
                        result.ResultString = "";
                    }

                    if (node.Name.Equals("intervallo"))
                    {
                        // TryParse writes 0 into the global when the text is not a valid integer,
                        // so empty and invalid values both give 0.
                        if (!string.IsNullOrEmpty(node.InnerText))
                            int.TryParse(node.InnerText, out App.GB.intervalloCampionamentoZonaSforzo);
                        else
                            App.GB.intervalloCampionamentoZonaSforzo = 0;
                    }
                }

                Mouse.OverrideCursor = Cursors.Arrow;
                // Without an "ok" esito, the interval may already be in the global but is not
                // written to the database.
                if (result.Error) return result;

                var loc = new DL_MV2JANAG();
                // The interval is persisted as its decimal string.
                loc.updateIntCampSforzo(App.GB.intervalloCampionamentoZonaSforzo.ToString());
            }
            catch (Exception ex)
            {
                // When an exception occurs, the global falls back to 15, but this value is not
                // saved to the database.
                App.GB.intervalloCampionamentoZonaSforzo = 15;
                Mouse.OverrideCursor = Cursors.Arrow;
                result.ResultString = $"Errore nella verifica dell'intervallo di campionamento della Zona di Sforzo, riprovare successivamente.\n\n({ex.Message})";
                result.Error = true;
            }

            return result;
        }
    }
}
