/*
 * Both methods refresh a local copy of effort zone data from a SOAP service: each sends a request,
 * parses the XML reply, and walks the root's children in order. An "esito" child equal to "ok"
 * clears the local table, and every "elemento_db" child becomes a record. The collected records
 * are written only if no error flag is left at the end. Each method reports progress through the
 * given BackgroundWorker, shows a wait cursor while working, and returns failures as a
 * RequestResult with Error set and a message, rather than throwing.
 */
using elneTo.core;
using elneTo.dataLayer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Xml;

namespace elneTo.businessLayer
{
    partial class Api
    {
        /// <summary>
        /// Permette di aggiornare le infornazioni delle Zone di Sforzo dal server leggendole nell'xml ricevuto e salvandolo nella tabella LISTA_ZONE
        /// </summary>
        public async Task<Request.RequestResult> aggiornaZone(BackgroundWorker bgw)
        {
            // The result starts as success. Each failure path below overwrites the message and
            // sets Error, and this object is what the caller gets on every path.
            Request.RequestResult RequestRes = new Request.RequestResult();
            RequestRes.ResultString = "";
            RequestRes.Ex = null;
            RequestRes.Error = false;
            // The wait cursor is set outside the try block, so every exit path below resets it to
            // the arrow. ReportProgress throws InvalidOperationException if the worker does not
            // have WorkerReportsProgress enabled, and that exception would reach the caller
            // uncaught.
            Mouse.OverrideCursor = Cursors.Wait;
            bgw.ReportProgress(0, "Connessione in corso, attendere...");


            try
            {
                DL_ZONE_DI_SFORZO dl = new DL_ZONE_DI_SFORZO();
                List<DL_ZONE_DI_SFORZO.ListaZone> ListaZone = new List<DL_ZONE_DI_SFORZO.ListaZone>();
                String id = "";
                String code = "";
                String descr = "";
                int versioneDBServer = 0;

                dynamic objParams = new
                {
                };

                Request req = new Request();
                // No parameters are sent for this call. The timeout is converted from milliseconds
                // taken from the global settings.
                Request.RequestResult result = await req.SoapRequest(App.GB.url, App.GB.API_AGGIORNA_ZONE_SFORZO, objParams, TimeSpan.FromMilliseconds(App.GB.requestTimeout));
                // A transport or service failure returns before any XML is parsed, so the local
                // table is left untouched.
                if (result.Error)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    RequestRes.ResultString = "Errore nell'aggiornamento delle Zone di Sforzo, controllare che sia presente la connessione Internet.\n(" + result.ResultString + ")";
                    RequestRes.Error = true;
                    return await Task.FromResult(RequestRes);
                }

                XmlDocument doc = new XmlDocument();
                // A reply that is not well-formed XML makes LoadXml throw, which ends in the catch
                // block with the generic data-retrieval message.
                doc.LoadXml(result.ResultString);
                // The count includes every child of the root, not only records. For example, a
                // reply with esito, versione_db and three elemento_db children gives numRecord 5,
                // and the last progress message reads "5 di 5".
                int numRecord = doc.DocumentElement.ChildNodes.Count;
                int counter = 0;
                // The error is assumed until an "esito" child equal to "ok" clears it. A reply
                // with no esito node therefore returns this message, and nothing is inserted.
                RequestRes.Error = true;
                RequestRes.ResultString = "Errore dal Server, riprovare successivamente.";

                /*Acquisisco tutti i dati relativi all'elemento XML e li salvo nella tabella DL_ZONE_DI_SFORZO*/
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    counter++;
                    // The fields are reset for each node, so a record that lacks a child element
                    // gets an empty string instead of the previous record's value.
                    id = "";
                    code = "";
                    descr = "";

                    if (node.Name.Equals("esito"))
                    {
                        // Any text other than exactly "ok" stops the loop. Records gathered so far
                        // are discarded because Error stays set.
                        if (node.InnerText != "ok")
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                            RequestRes.ResultString = "Errore dal Server: " + node.InnerText;
                            RequestRes.Error = true;
                            break;
                        }
                        else
                        {
                            RequestRes.Error = false;
                            RequestRes.ResultString = "";

                            // The old rows are deleted as soon as the ok result is read, before
                            // any record is inserted. A true return from deleteZone is handled as
                            // a failure.
                            if (dl.deleteZone())
                            {
                                RequestRes.ResultString = "Impossibile aggiornare le Zone di Sforzo, riprovare successivamente.";
                                RequestRes.Error = true;
                                break;
                            }
                        }
                    }

                    if (node.Name.Equals("versione_db"))
                    {
                        // A non-numeric version text makes Int32.Parse throw, which the catch
                        // block turns into an error result.
                        if (!string.IsNullOrEmpty(node.InnerText))
                            versioneDBServer = Int32.Parse(node.InnerText);
                    }

                    // The child elements are matched by exact name. Unknown children are ignored,
                    // and when a name repeats, its last value wins.
                    if (node.Name.Equals("elemento_db"))
                    {
                        foreach (XmlNode node_aggiorna in node.ChildNodes)
                        {
                            if (node_aggiorna.Name == "id_effort_zone")
                                id = node_aggiorna.InnerText;

                            if (node_aggiorna.Name == "descr_effort_zone")
                                descr = node_aggiorna.InnerText;

                            if (node_aggiorna.Name == "code_effort_zone")
                                code = node_aggiorna.InnerText;
                        }

                        // Records seen before the esito node are still collected. The insert only
                        // depends on the final Error flag, not on where esito appears.
                        ListaZone.Add(new DL_ZONE_DI_SFORZO.ListaZone()
                        {
                            id_effort_zone = id,
                            code_effort_zone = code,
                            descr_effort_zone = descr
                        });
                    }
                    // This runs for every child, not only records. The text in parentheses is
                    // empty for non-record nodes because descr was just reset.
                    bgw.ReportProgress(0, "Aggiorna Zone di Sforzo " + counter + " di " + numRecord + " (" + descr + ")");
                }
                Mouse.OverrideCursor = Cursors.Arrow;
                bgw.ReportProgress(0, "Completato");

                // An error set inside the loop, either from the server or from the delete step,
                // skips the insert.
                if (RequestRes.Error)
                    return await Task.FromResult(RequestRes);

                bgw.ReportProgress(0, "Aggiorna DB, attendere...");
                // All zones are inserted in one call after the loop, from the list built in
                // document order.
                dl.inserisciZone(ListaZone);
                bgw.ReportProgress(0, "Completato");
            }
            catch (Exception ex)
            {
                // Any exception in the request, parsing or database steps ends up here. The cursor
                // is reset and the message is returned; the exception is not stored in Ex.
                Mouse.OverrideCursor = Cursors.Arrow;
                RequestRes.ResultString = "Errore durante il recupero dei dati, provare successivamente.\n\n(" + ex.Message + ")";
                RequestRes.Error = true;
            }

            return await Task.FromResult(RequestRes);
        }

         
        /// <summary>
        /// Permette di aggiornare le infornazioni delle Zone di Sforzo (GSA) dal server leggendole nell'xml ricevuto e salvandolo nella tabella LISTA_ZONE_GSA
        /// </summary>
        public async Task<Request.RequestResult> aggiornaZoneGsa(BackgroundWorker bgw)
        {
            // The same flow as aggiornaZone, but it fills the GSA zone table with pairs of GSA
            // code and zone id.
            Request.RequestResult RequestRes = new Request.RequestResult();
            RequestRes.ResultString = "";
            RequestRes.Ex = null;
            RequestRes.Error = false;
            Mouse.OverrideCursor = Cursors.Wait;
            bgw.ReportProgress(0, "Connessione in corso, attendere...");


            try
            {
                DL_ZONE_DI_SFORZO dl = new DL_ZONE_DI_SFORZO();
                List<DL_ZONE_DI_SFORZO.ListaZoneGsa> ListaZoneGsa = new List<DL_ZONE_DI_SFORZO.ListaZoneGsa>();
                String code_gsa = "";
                String id = "";
                int versioneDBServer = 0;

                // Unlike the plain zone request, this call sends the global values chiaveHd, ir,
                // versioneSoftware (prefixed with "A_W"), versioneOS and a fixed tipo "W".
                dynamic objParams = new
                {
                    chk = App.GB.chiaveHd,
                    ir = App.GB.ir,
                    tipo = "W",
                    ver = "A_W" + App.GB.versioneSoftware,
                    os = App.GB.versioneOS
                };

                Request req = new Request();
                Request.RequestResult result = await req.SoapRequest(App.GB.url, App.GB.API_AGGIORNA_ZONE_SFORZO_GSA, objParams, TimeSpan.FromMilliseconds(App.GB.requestTimeout));
                if (result.Error)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    RequestRes.ResultString = "Errore nell'aggiornamento delle Zone di Sforzo/GSA, controllare che sia presente la connessione Internet.\n(" + result.ResultString + ")";
                    RequestRes.Error = true;
                    return await Task.FromResult(RequestRes);
                }

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(result.ResultString);
                int numRecord = doc.DocumentElement.ChildNodes.Count;
                int counter = 0;
                // As above, the error stays set unless an "esito" child reads "ok". A reply
                // without esito leaves the GSA table unchanged and returns this message.
                RequestRes.Error = true;
                RequestRes.ResultString = "Errore dal Server, riprovare successivamente.";

                /*Acquisisco tutti i dati relativi all'elemento XML e li salvo nella tabella DL_ZONE_DI_SFORZO*/
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    counter++;
                    code_gsa = "";
                    id = "";

                    if (node.Name.Equals("esito"))
                    {
                        if (node.InnerText != "ok")
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                            RequestRes.ResultString = "Errore dal Server: " + node.InnerText;
                            RequestRes.Error = true;
                            break;
                        }
                        else
                        {
                            RequestRes.Error = false;
                            RequestRes.ResultString = "";

                            // The GSA rows are cleared only after the ok result. A true return
                            // from deleteSforzoGsa is handled as a failure and stops the loop.
                            if (dl.deleteSforzoGsa())
                            {
                                RequestRes.ResultString = "Impossibile aggiornare le Zone di Sforzo/GSA, riprovare successivamente.";
                                RequestRes.Error = true;
                                break;
                            }
                        }
                    }

                    if (node.Name.Equals("versione_db"))
                    {
                        if (!string.IsNullOrEmpty(node.InnerText))
                            versioneDBServer = Int32.Parse(node.InnerText);
                    }

                    if (node.Name.Equals("elemento_db"))
                    {
                        foreach (XmlNode node_aggiorna in node.ChildNodes)
                        {
                            // Only code_gsa and id_effort_zone are read. Other children of
                            // elemento_db are ignored.
                            if (node_aggiorna.Name == "code_gsa")
                                code_gsa = node_aggiorna.InnerText;

                            if (node_aggiorna.Name == "id_effort_zone")
                                id = node_aggiorna.InnerText;
                        }

                        ListaZoneGsa.Add(new DL_ZONE_DI_SFORZO.ListaZoneGsa()
                        {
                            code_gsa = code_gsa,
                            id_effort_zone = id
                        });
                    }

                    // The GSA code shown here is empty for non-record nodes, since it is reset at
                    // the top of each iteration.
                    bgw.ReportProgress(0, "Aggiorna Zone di Sforzo Sforzo/GSA " + counter + " di " + numRecord + " (" + code_gsa + ")");
                }

                Mouse.OverrideCursor = Cursors.Arrow;
                bgw.ReportProgress(0, "Completato");

                if (RequestRes.Error)
                    return await Task.FromResult(RequestRes);

                bgw.ReportProgress(0, "Aggiorna DB, attendere...");
                // The insert runs only when the loop ended with Error cleared, meaning an ok esito
                // was found and the delete succeeded.
                dl.inserisciZoneGsa(ListaZoneGsa);
                bgw.ReportProgress(0, "Completato");
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                RequestRes.ResultString = "Errore durante il recupero dei dati, provare successivamente.\n\n(" + ex.Message + ")";
                RequestRes.Error = true;
            }

            return await Task.FromResult(RequestRes);
        }
    }
}
