/*
 * Downloads two reference tables through SOAP requests, the tugs (Rimorchiatori) and the species
 * (Specie), and replaces the local copies through the dataLayer classes. Each method sends an
 * empty request, loads the reply as XML, and walks the root's children in document order. An
 * "esito" node decides whether the old rows are deleted, and each "elemento_db" node becomes one
 * inserted row. Progress text goes out through the caller's BackgroundWorker, and the wait cursor
 * stays set until an exit path resets it. A successful run clears the matching App.GB refresh
 * flag, so later code can tell the table is current.
 */
using elneTo.dataLayer;
using log4net;
using log4net.Repository.Hierarchy;
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Net.Http.Headers;
using Microsoft.Win32.TaskScheduler;
using elneTo.core;

namespace elneTo.businessLayer {
    internal partial class Api {
        /// <summary>
        /// Funzione che recupera i Rimorchiatori
        /// </summary>
        /// <param name="bgw"></param>
        /// <returns></returns>
        public static async Task<Request.RequestResult> WebinfoRimorchiatori(System.ComponentModel.BackgroundWorker bgw) {
            // The result starts as a success with an empty message, and the steps below switch it
            // to an error as they fail.
            Request.RequestResult returnVal = new Request.RequestResult();
            returnVal.ResultString = "";
            returnVal.Ex = null;
            returnVal.Error = false;

            Request.RequestResult requestResult;
            // The wait cursor is reset to Arrow on each exit path, including the early return and
            // the catch.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            bgw.ReportProgress(0, "Connessione in corso, attendere...");
            try {
                DL_MV2J_RIMORCHIATORI dL_MV2J_RIMORCHIATORI = new DL_MV2J_RIMORCHIATORI();

                Int32 versioneDati = 0;

                dynamic aree = new { };
                Request requestBase = new Request();
                requestResult = await requestBase.SoapRequest(App.GB.url, App.GB.API_AGGIORNA_RIMORCHIATORI, aree, TimeSpan.FromMilliseconds(App.GB.requestTimeout));

                // A transport failure returns before any XML is parsed, so the local table is left
                // as it was.
                if (requestResult.Error) {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    returnVal.ResultString = "Errore nell'aggiornamento dei Rimorchiatori, controllare che sia presente la connessione Internet.\n(" + requestResult.ResultString + ")";
                    returnVal.Error = true;
                    return returnVal;
                }

                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(requestResult.ResultString);
                // The result is set to an error before the loop, so a reply with no "esito" node,
                // or one whose esito is rejected, still comes back as an error.
                returnVal.Error = true;
                returnVal.ResultString = "Errore dal Server, riprovare successivamente.";

                // Children are handled in document order, so the code relies on "esito" coming
                // before the "elemento_db" nodes; rows inserted earlier would be removed by the
                // delete.
                foreach (XmlNode x in xDoc.DocumentElement.ChildNodes) {
                    if (x.Name.Equals("esito")) {
                        // "Dati non trovati" is accepted like "ok": the old rows are deleted and
                        // no new ones follow, leaving the table empty but the call successful.
                        if (x.InnerText != "ok" && x.InnerText != "Dati non trovati") {
                            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                            returnVal.ResultString = "Errore dal Server: " + x.InnerText;
                            returnVal.Error = true;
                            break;
                        }
                        // Only here can the result become a success, and only after an accepted
                        // esito.
                        returnVal.Error = false;
                        returnVal.ResultString = "";

                        //Cancello i vecchi dati
                        if (dL_MV2J_RIMORCHIATORI.delete()) {
                            // This branch runs when delete() returns true, which the code treats
                            // as failure; the break stops the loop before any rows are inserted.
                            returnVal.ResultString = "Impossibile aggiornare i Rimorchiatori, riprovare successivamente.";
                            returnVal.Error = true;
                            break;
                        }
                    }
                    if (x.Name.Equals("versione_db")) {
                        // Int32.Parse throws on non-numeric text, and the catch below turns that
                        // into an error result.
                        if (!String.IsNullOrEmpty(x.InnerText)) versioneDati = Int32.Parse(x.InnerText);
                    }

                    // Fields that are missing from the element stay at the ListaDB defaults and
                    // are passed to insert as they are.
                    if (x.Name.Equals("elemento_db")) {
                        DL_MV2J_RIMORCHIATORI.ListaDB itemDB = new DL_MV2J_RIMORCHIATORI.ListaDB();
                        foreach (XmlNode p in x.ChildNodes) {
                            if (p.Name == "anno") if (!String.IsNullOrEmpty(x.InnerText)) itemDB.anno = p.InnerText; else itemDB.anno = "";
                            if (p.Name == "iccat") if (!String.IsNullOrEmpty(x.InnerText)) itemDB.iccat = p.InnerText; else itemDB.iccat = "";
                            if (p.Name == "matricola") if (!String.IsNullOrEmpty(x.InnerText)) itemDB.matricola = p.InnerText; else itemDB.matricola = "";
                            if (p.Name == "nome") if (!String.IsNullOrEmpty(x.InnerText)) itemDB.nome = p.InnerText; else itemDB.nome = "";

                            // Progress is reported once per child node, so the message may show an
                            // empty or earlier name until "nome" has been read.
                            bgw.ReportProgress(0, "Aggiorna Rimorchiatori: " + itemDB.nome);
                        }
                        //Inserisco i nuovi dati
                        dL_MV2J_RIMORCHIATORI.insert(itemDB.anno, itemDB.iccat, itemDB.matricola, itemDB.nome);
                    }
                }

                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                bgw.ReportProgress(0, "Completato");

                // Error results return here, so App.GB.aggiornRimorchiatori stays set and the
                // refresh can be tried again.
                if (returnVal.Error) {
                    return returnVal;
                }

                App.GB.aggiornRimorchiatori = false;

                return returnVal;
            }
            catch(Exception ex) {
                Exception e = ex;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                // The exception message is appended, so the caller sees parse, database and format
                // errors all through ResultString.
                returnVal.ResultString = "Errore durante il recupero dei dati, provare successivamente.\n\n(" + e.Message + ")";
                returnVal.Error = true;
            }

            // This point is reached only after the catch, because both paths inside the try
            // return.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            return returnVal;
        }

        /// <summary>
        /// Funzione che recupera le specie
        /// </summary>
        /// <param name="bgw"></param>
        /// <returns></returns>
        public async Task<Request.RequestResult> WebinfoSpecie(System.ComponentModel.BackgroundWorker bgw) {
            Request.RequestResult returnVal = new Request.RequestResult();
            returnVal.ResultString = "";
            returnVal.Ex = null;
            returnVal.Error = false;

            Request.RequestResult requestResult;
            // Unlike the tug download, this method shows its failures in message boxes as well as
            // returning Error.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            bgw.ReportProgress(0, "Connessione in corso, attendere...");
            try {
                DL_MV2JSPEC dL_MV2JSPEC = new DL_MV2JSPEC();
                DL_MV2J_DB_VERSIONI dL_MV2J_DB_VERSIONI = new DL_MV2J_DB_VERSIONI();

                Int32 versioneDati = 0;

                dynamic specie = new { };
                Request requestBase = new Request();
                requestResult = await requestBase.SoapRequest(App.GB.url, App.GB.API_AGGIORNA_SPECIE, specie, TimeSpan.FromMilliseconds(App.GB.requestTimeout));

                if (requestResult.Error) {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    returnVal.ResultString = "Errore nell'aggiornamento delle Specie, controllare che sia presente la connessione Internet.\n(" + requestResult.ResultString + ")";
                    returnVal.Error = true;
                    return returnVal;
                }

                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(requestResult.ResultString);

                // The total counts every child, not only "elemento_db" nodes, so the progress
                // counter includes esito and versione_db.
                Int32 totNodi = xDoc.DocumentElement.ChildNodes.Count;
                Int32 nodiArrivati = 0;

                // The result starts as an error, so a reply without an "esito" node is reported as
                // a server error.
                returnVal.Error = true;
                returnVal.ResultString = "Errore dal Server, riprovare successivamente.";

                foreach (XmlNode x in xDoc.DocumentElement.ChildNodes) {
                    nodiArrivati++;
                    if (x.Name.Equals("esito")) {
                        // Only "ok" is accepted here, so "Dati non trovati" counts as a server
                        // error and the old species stay in place.
                        if (x.InnerText != "ok") {
                            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                            returnVal.ResultString = "Errore dal Server: " + x.InnerText;
                            returnVal.Error = true;
                            break;
                        }
                        returnVal.Error = false;
                        returnVal.ResultString = "";
                        //Cancello i vecchi dati
                        if (dL_MV2JSPEC.delete()) {
                            // A true result from delete() is treated as failure; the loop stops
                            // and no species are inserted.
                            MessageBoxEx.Show("Impossibile aggiornare le specie, riprovare successivamente.", "Aggiornamento Specie", MessageBoxButton.OK, MessageBoxImage.Hand);
                            returnVal.Error = true;
                            break;
                        }
                    }
                    if (x.Name.Equals("versione_db")) {
                        if (!String.IsNullOrEmpty(x.InnerText)) versioneDati = Int32.Parse(x.InnerText);
                    }

                    if (x.Name.Equals("elemento_db")) {
                        Specie item = new Specie();
                        foreach (XmlNode p in x.ChildNodes) {
                            if (p.Name == "code") item.Code = p.InnerText;
                            if (p.Name == "name_scient") item.NameScient = p.InnerText;
                            if (p.Name == "name_ingl") item.NameIngl = p.InnerText;
                            if (p.Name == "name") item.Name = p.InnerText;
                            // An empty fine_validita leaves DataFineValidita at its default
                            // instead of setting it to an empty string.
                            if (p.Name == "fine_validita") if (!String.IsNullOrEmpty(p.InnerText)) item.DataFineValidita = p.InnerText;
                            if (p.Name == "flag_prevista") item.Flag_prevista = p.InnerText;
                            if (p.Name == "flag_imballaggio") item.Flag_imballaggio = p.InnerText;
                        }
                        // Example: with esito, versione_db and eight elements, totNodi is 10 and
                        // the first element reports "3 di 10".
                        bgw.ReportProgress(0, "Aggiorna Specie " + nodiArrivati.ToString() + " di " + totNodi.ToString() + " (" + item.Name + ")");
                        dL_MV2JSPEC.inserisciCodiceSpec(item);
                    }
                }

                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                bgw.ReportProgress(0, "Completato");

                // The version row and the refresh flag are updated only after a clean run, so a
                // failed download leaves them unchanged.
                if (returnVal.Error) {
                    return returnVal;
                }

                bgw.ReportProgress(0, "Aggiorna versioni, attendere...");
                // An empty result means there is no "SPECIE" row yet, so the next step inserts one
                // instead of updating it.
                String versione = dL_MV2J_DB_VERSIONI.selectID("SPECIE");

                // The version parsed from versione_db is stored, or 0 if the reply had none,
                // together with the flag "False".
                if (String.IsNullOrEmpty(versione))
                    dL_MV2J_DB_VERSIONI.insert("SPECIE", versioneDati, "False"); else
                    dL_MV2J_DB_VERSIONI.update("SPECIE", versioneDati, "False");

                App.GB.aggiornaDBspecie = false;

                return returnVal;
            }
            catch (Exception ex) {
                Exception e = ex;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                // The message box shows the error, and the returned result carries only Error =
                // true with an empty ResultString.
                MessageBoxEx.Show("Errore durante il recupero dei dati, provare successivamente.\n\n(" + e.Message + ")", "Aggiornamento Specie", MessageBoxButton.OK, MessageBoxImage.Hand);
                returnVal.Error = true;
            }

            return returnVal;
        }
    }
}
