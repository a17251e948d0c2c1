/*
 * Two async members of the partial Api class call SOAP endpoints and turn the XML reply into a
 * RequestResult instead of throwing. aggiornaZoneFaoPaesi sends no parameters and reads the
 * reply's children in document order. An "esito" of "ok" clears the local FAO/country table, and
 * each "elemento_db" is collected into a list that is inserted after the loop only if no error was
 * flagged. associaArmatore sends the app keys, version strings and a registration number, and
 * stores the returned id_associazione in the shared App.GB state. Both set the wait cursor first
 * and put the arrow back on the error and success paths.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using elneTo.core;
using elneTo.dataLayer;
using System.Threading.Tasks;
using System.ComponentModel;

namespace elneTo.businessLayer
{
    partial class Api
    {
        /// <summary>
        /// The BackgroundWorker must have WorkerReportsProgress enabled, since ReportProgress
        /// throws otherwise, and that first call sits outside the try block.
        /// </summary>
        public async Task<Request.RequestResult> aggiornaZoneFaoPaesi(BackgroundWorker bgw)
        {
            // The result starts as success and is only switched to an error by the checks below.
            Request.RequestResult result = new Request.RequestResult();
            result.ResultString = "";
            result.Ex = null;
            result.Error = false;

            // Set cursor.
            Mouse.OverrideCursor = Cursors.Wait;

            // Report progress.
            bgw.ReportProgress(0, "Connessione in corso, attendere...");

            // Errors inside this block come back as an error result carrying the exception
            // message, not as a throw. That covers malformed XML, a non-numeric versione_db and
            // failures from the data layer.
            try
            {
                DL_MV2J_FAO dbFAO = new DL_MV2J_FAO();
                List<DL_MV2J_FAO.ListaFaoPaes> listaFaoPaes = new List<DL_MV2J_FAO.ListaFaoPaes>();

                string faoString = "";
                string paeString = "";
                int versioneDb = 0;

                // An anonymous object with no members, so the request carries no fields.
                dynamic data = new
                {
                };

                // [01] -  Execute request.
                Request request = new Request();
                // The timeout setting is read as milliseconds.
                Request.RequestResult reqResult = await request.SoapRequest(
                    App.GB.url, 
                    App.GB.API_AGGIORNA_ZONE_FAO_PAESI, 
                    data, 
                    TimeSpan.FromMilliseconds(App.GB.requestTimeout));

                // [02] -  Verify response.
                if (reqResult.Error)
                {
                    // Set cursor.
                    Mouse.OverrideCursor = Cursors.Arrow;
                    // Report error.
                    result.ResultString = "Errore nell'aggiornamento delle Zone FAO/Paesi, controllare che sia presente la connessione Internet.\n(" + reqResult.ResultString + ")";
                    // The transport error text is appended to the message so the user sees its
                    // cause.
                    result.Error = true; 
                    return result;
                }

                XmlDocument xdoc = new XmlDocument();
                // LoadXml throws XmlException on a malformed body, which the catch below handles.
                xdoc.LoadXml(reqResult.ResultString);

                // [03] -  Recupero elementi inviati.
                int elenco = xdoc.DocumentElement.ChildNodes.Count;
                int cont = 0;

                // Default values in result.
                result.Error = true;
                // The default is an error, so a reply with no esito node leaves Error true and
                // nothing is inserted, even if elements were collected.
                result.ResultString = "Errore dal Server, riprovare successivamente.";

                foreach (XmlNode node in xdoc.DocumentElement.ChildNodes)
                {
                    cont++;

                    // Reset per node so a missing child never inherits the previous element's
                    // value, and non-element nodes report an empty country.
                    faoString = "";
                    paeString = "";

                    /* <response>
                     *      <esito>ok</esito>
                     *      <versione_db>0</versione_db>
                     *      <elemento_db>
                     *          <area_fao></area_fao>
                     *          <codice_paese></codice_paese>
                     *      </elemento_db>
                     * </response>
                     */

                    // Check if esito is ok.
                    if (node.Name.Equals("esito")) {
                        if (node.InnerText != "ok")
                        {
                            // Set cursor.
                            Mouse.OverrideCursor = Cursors.Arrow;
                            // Report error.
                            result.ResultString = "Errore dal Server: " + node.InnerText;
                            result.Error = true;

                            // Leaving the loop keeps the error message, and the check after the
                            // loop returns it without touching the database.
                            break;
                        }
                        else
                        {
                            result.Error = false;
                            result.ResultString = "";

                            // Cancel record.
                            if (dbFAO.deleteFaoPaes())
                            {
                                result.ResultString = "Impossibile aggiornare le Zone FAO PAESI, riprovare successivamente.";
                                result.Error = true;
                                break;
                            }
                        }
                    }

                    if (node.Name.Equals("versione_db")) {
                        if (!string.IsNullOrEmpty(node.InnerText))
                        {
                            // An empty value leaves versioneDb at 0. Non-numeric text throws
                            // FormatException, which ends in the catch.
                            versioneDb = int.Parse(node.InnerText);
                        }
                    }

                    if (node.Name.Equals("elemento_db")) {
                        foreach (XmlNode childnode in node.ChildNodes)
                        {
                            // If a child appears twice, the last one wins. A missing child stays
                            // as an empty string.
                            if (childnode.Name == "area_fao") { faoString = childnode.InnerText; }
                            if (childnode.Name == "codice_paese") { paeString = childnode.InnerText; }
                        }

                        // Add.
                        listaFaoPaes.Add(new DL_MV2J_FAO.ListaFaoPaes { code_fao = faoString, code_paes = paeString });
                    }

                    // Notificate.
                    bgw.ReportProgress(0, "Aggiorna Zone FAO PAESI " + cont.ToString() + " di " + elenco.ToString() + " (" + paeString + ")");
                }

                // Set cursor.
                Mouse.OverrideCursor = Cursors.Arrow;

                // Notificate.
                bgw.ReportProgress(0, "Completato");

                // Check for the error.
                if (result.Error)
                {
                    // Returning here skips inserisciFaoPaes, so the collected list is discarded on
                    // any flagged error.
                    return result;
                }

                // Notificate.
                bgw.ReportProgress(0, "Aggiorna DB, attendere...");

                // Add into DB.
                dbFAO.inserisciFaoPaes(listaFaoPaes);

                // Notificate.
                bgw.ReportProgress(0, "Completato");

            }
            catch (Exception e)
            {
                // Set cursor.
                Mouse.OverrideCursor = Cursors.Arrow;
                // Report error.
                result.ResultString = "Errore durante il recupero dei dati, provare successivamente.\n\n(" + e.Message + ")";
                // The cursor is reset before this point, because the exception may have skipped
                // the reset after the loop.
                result.Error = true;
            }

            return result;
        }

        /// <summary>
        /// The numeroRegistrazione is sent with the hardware and software keys. On success,
        /// App.GB.numeroInstallazione holds the id from the reply.
        /// </summary>
        public async Task<Request.RequestResult> associaArmatore(string numeroRegistrazione)
        {
            Request.RequestResult result = new Request.RequestResult();
            result.ResultString = "";
            result.Ex = null;
            result.Error = false;

            // Set cursor.
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                // The info field joins a fixed prefix and the software version. For example,
                // version "2.1" is sent as "A_W2.1".
                dynamic data = new
                {
                    chiaveHd = App.GB.chiaveHd,
                    chiaveSw = App.GB.chiaveSw,
                    numeroRegistrazione = numeroRegistrazione,
                    info = "A_W" + App.GB.versioneSoftware,
                    info2 = App.GB.versioneOS
                };

                // [01] -  Execute request.
                Request request = new Request();
                Request.RequestResult reqResult = await request.SoapRequest(
                    App.GB.url, 
                    App.GB.API_ASSOCIA_BARCA, 
                    data, 
                    TimeSpan.FromMilliseconds(App.GB.requestTimeout));

                // [02] -  Verify response.
                if (reqResult.Error)
                {
                    // Set cursor.
                    Mouse.OverrideCursor = Cursors.Arrow;
                    // Report error.
                    result.ResultString = "Errore nella Autenticazione dell'Armatore.\nControllare la connessione di rete.\n(" + reqResult.ResultString + ")";
                    result.Error = true;
                    return result;
                }

                // [03] -  Response is OK.
                XmlDocument xdoc = new XmlDocument();
                xdoc.LoadXml(reqResult.ResultString);

                // [04] -  Recupero elementi inviati.
                result.Error = true;
                // Stays an error unless an esito of "ok" is met, so a reply with only
                // id_associazione still reports failure.
                result.ResultString = "Errore dal Server, riprovare successivamente.";

                List<Imbarcazione> listaImbarcazioni = new List<Imbarcazione>();

                // Children are handled in document order. An esito other than ok returns at once,
                // but only after any earlier nodes have been processed.
                foreach (XmlNode node in xdoc.DocumentElement.ChildNodes)
                {
                    if (node.Name.Equals("esito"))
                    {
                        if (node.InnerText != "ok")
                        {
                            // Set cursor.
                            Mouse.OverrideCursor = Cursors.Arrow;
                            // Report error.
                            result.ResultString = "Errore dal Server: " + node.InnerText;
                            result.Error = true;
                            // Returning here skips any id_associazione that follows. One that came
                            // earlier has already been written to App.GB.
                            return result;
                        }
                        else
                        {
                            result.Error = false;
                            result.ResultString = "";
                        }
                    }

                    // [01] - Recupero ID_ASSOCIAZIONE.
                    if (node.Name.Equals("id_associazione"))
                    {
                        // Shared global state is written as soon as the node is read, whatever the
                        // final outcome. If the tag repeats, the last value stays.
                        App.GB.numeroInstallazione = node.InnerText;
                    }

                }

                // Set cursor.
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            catch (Exception e)
            {
                // Set cursor.
                Mouse.OverrideCursor = Cursors.Arrow;
                // Report error.
                result.ResultString = "Errore nell'autenticazione dell'Armatore, riprovare successivamente.\n(Err: " + e.Message + ")";
                // The same error shape as the transport failure, with the exception message in
                // place of the server text.
                result.Error = true;
            }

            return result;
        }
    }
}
