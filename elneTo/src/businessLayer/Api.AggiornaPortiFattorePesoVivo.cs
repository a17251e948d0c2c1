/*
 * Downloads reference data from a SOAP service and copies it into local tables: port records for
 * one country, and live-weight conversion factors. Both methods follow one path. They call the
 * service, load the reply as XML and walk the root's child nodes, reading an "esito" status, a
 * "versione_db" number and any number of "elemento_db" records. Each record is written through the
 * data-layer objects. When the status was ok, the downloaded version is stored in the versions
 * table and a global update flag on App.GB is cleared. Progress text goes to the passed
 * BackgroundWorker, and the wait cursor is reset to the arrow on the service-error, exception and
 * completion paths.
 */
using elneTo.core;
using elneTo.dataLayer;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml;

namespace elneTo.businessLayer {
    partial class Api {
        #region Aggiorna Dati DB Porti
        /// <summary>
        /// Returns a RequestResult instead of throwing: exceptions inside the try become Error =
        /// true with a message. codicePaese is sent to the service and also picks the target tables
        /// and the version row name, e.g. "FR" gives "PORTI_FR".
        /// </summary>
        public async Task<Request.RequestResult> aggiornaDBporti(System.ComponentModel.BackgroundWorker bgw, string codicePaese) {
            var rr = new Request.RequestResult();
            rr.ResultString = "";
            rr.Ex = null;
            rr.Error = false;

            // The percentage is always 0; only the message text carries progress.
            bgw.ReportProgress(0, "Connessione in corso, attendere...");
            Mouse.OverrideCursor = Cursors.Wait;

            try {
                var dl_PITA = new DL_MV2JPITA();
                var dl_PTUTI = new DL_MV2JPTUT();
                var dl_dbv = new DL_MV2J_DB_VERSIONI();
                int versioneOnline = 0;

                dynamic parameters = new {
                    paese = codicePaese
                };
                Request r = new Request();
                // The timeout is App.GB.requestTimeout read as milliseconds.
                Request.RequestResult result = await r.SoapRequest(App.GB.url, App.GB.API_AGGIORNA_PORTI, parameters, System.TimeSpan.FromMilliseconds(App.GB.requestTimeout));
                if (result.Error) {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    rr.ResultString = "Errore durante l'aggiornamento degli Porti. Controllare la connessione di rete.\n(" + result.ResultString;
                    rr.Error = true;
                    return (Request.RequestResult)rr;
                } else {
                    var xmlDoc = new System.Xml.XmlDocument();
                    xmlDoc.LoadXml(result.ResultString);

                    // Counts every root child, including the esito and versione_db nodes, and
                    // r_cont increments for each of them too. With esito and versione_db first,
                    // the first port is shown as "3 of N".
                    int r_elementi = xmlDoc.DocumentElement.ChildNodes.Count;
                    int r_cont = 0;

                    // Starts as an error. Only an "esito" node with text "ok" clears it, so a
                    // reply without esito ends as an error and skips saving the version. Port
                    // records in that reply are still written.
                    rr.Error = true;
                    rr.ResultString = "Errore dal Server, riprovare successivamente.";
                    //cicla su tutti i nodi:
                    foreach (System.Xml.XmlNode xmlNode in xmlDoc.DocumentElement.ChildNodes) {
                        r_cont++;
                        // A non-ok esito stops the loop at that node. Records handled before it
                        // stay written.
                        if (xmlNode.Name.Equals("esito")) {
                            if (xmlNode.InnerText != "ok") {
                                Mouse.OverrideCursor = Cursors.Arrow;
                                rr.ResultString = "Errore dal Server: " + xmlNode.InnerText;
                                rr.Error = true;
                                break;
                            } else {
                                rr.Error = false;
                                rr.ResultString = "";
                            }
                        }
                        // Empty text leaves versioneOnline at 0. Non-numeric text makes int.Parse
                        // throw, which the outer catch turns into an error result.
                        if (xmlNode.Name.Equals("versione_db")) {
                            //recupero della versione e la salvo per poi salvarla alla fine
                            // dell'aggiornamento se tutto è andato bene
                            if (!string.IsNullOrEmpty(xmlNode.InnerText))
                                versioneOnline = int.Parse(xmlNode.InnerText);
                        }
                        if (xmlNode.Name.Equals("elemento_db")) {
                            Porto p = new Porto();
                            // Child names not listed here are ignored, and missing ones leave the
                            // Porto property at its default. The end-of-validity date is only
                            // assigned when its text is non-empty.
                            foreach (System.Xml.XmlNode node in xmlNode.ChildNodes) {
                                if (node.Name == "codice") p.Codice = node.InnerText;
                                if (node.Name == "nome") p.Nome = node.InnerText;
                                if (node.Name == "codice_paese") p.CodicePaese = node.InnerText;

                                if (node.Name == "fine_validita") {
                                    if (!string.IsNullOrEmpty(node.InnerText))
                                        p.DataFineValidita = node.InnerText;
                                }
                            }
                            bgw.ReportProgress(0, "Aggiorna Porti " + r_cont.ToString() + " di " + r_elementi.ToString() + " (" + p.Nome + ")");

                            // Upsert by code: a non-empty code from the select means the row
                            // exists and is updated, otherwise it is inserted. "IT" goes to the
                            // Ita methods and every other country to the Str methods.
                            if (codicePaese.Equals("IT")) {
                                string codice = dl_PITA.selectCodiceIta(p.Codice);
                                if (codice != null && !codice.Equals("")) {
                                    int o = dl_PITA.aggiornaIta(p);
                                } else {
                                    dl_PITA.inserisciIta(p);
                                }
                                codice = null;
                            } else {
                                string codice = dl_PTUTI.selectCodiceStr(p.Codice);
                                if (codice != null && !codice.Equals("")) {
                                    int o = dl_PTUTI.aggiornaStr(p);
                                } else {
                                    dl_PTUTI.inserisciStr(p);
                                }
                                codice = null;
                            }
                            p = null;                                
                        }
                    }
                    Mouse.OverrideCursor = Cursors.Arrow;

                    // On error, return before touching the versions table, so the stored version
                    // is not advanced.
                    if (rr.Error) {
                        return rr;
                    } else {
                        //se tutto è ok arriva a questo punto
                        //salvo la versione e aggiorno l'app
                        bgw.ReportProgress(0, "Aggiorna versioni, attendere...");
                        // selectID returning null or empty means no row for this name yet, so
                        // insert; otherwise update it with the new version.
                        string nomeDb = "PORTI_" + codicePaese;
                        String dbExist = dl_dbv.selectID(nomeDb);
                        if (String.IsNullOrEmpty(dbExist))
                            dl_dbv.insert(nomeDb, versioneOnline, "False");
                        else
                            dl_dbv.update(nomeDb, versioneOnline, "False");

                        // Cleared only after the version row is written.
                        App.GB.aggiornaDBporti = false;

                        bgw.ReportProgress(0, "Completato");
                    }
                    dl_PITA = null;
                    dl_PTUTI = null;
                    dl_dbv = null;
                    parameters = null;
                    r = null;
                    xmlDoc = null;
                }
            } catch (Exception ex) {
                // Catches failures from XML loading, parsing and the data layer. ResultString is
                // replaced with the exception message.
                Mouse.OverrideCursor = Cursors.Arrow;
                rr.ResultString = "Errore durante il recupero dei dati, provare successivamente.\n\n(" + ex.Message;
                rr.Error = true;
            }
            return (Request.RequestResult)rr;
        }
        #endregion

        #region Aggiorna Dati DB Fattori Conversione Peso Vivo
        /// <summary>
        /// Same flow as the port update, with two differences. An ok esito wipes the whole factor
        /// table before records are inserted, so the data is replaced rather than upserted. This
        /// method also shows its own message boxes on success and on exception.
        /// </summary>
        public async Task<Request.RequestResult> aggiornaDBfattorePesoVivo(System.ComponentModel.BackgroundWorker bgw) {
            var rr = new Request.RequestResult();
            rr.ResultString = "";
            rr.Ex = null;
            rr.Error = false;
           
            Mouse.OverrideCursor = Cursors.Wait;
            bgw.ReportProgress(0, "Connessione in corso, attendere...");

            try {
                var dl_FP = new DL_MV2J_CF();
                var dl_dbv = new DL_MV2J_DB_VERSIONI();
                int versioneOnline = 0;

                // Empty anonymous object: the request carries no parameters.
                dynamic parameters = new {};
                Request r = new Request();
                Request.RequestResult result = await r.SoapRequest(App.GB.url, App.GB.API_AGGIORNA_FATTORI_CONV, parameters, System.TimeSpan.FromMilliseconds(App.GB.requestTimeout));
                if (result.Error) {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    rr.ResultString = "Errore nell'aggiornamento del Peso Vivo, controllare che sia presente la connessione Internet.\n(" + result.ResultString + ")";
                    rr.Error = true;

                    return (Request.RequestResult)rr;
                } else {
                    var xmlDoc = new System.Xml.XmlDocument();
                    xmlDoc.LoadXml(result.ResultString);
                    // Pessimistic default as in the port update: only an "ok" esito clears it.
                    rr.Error = true;
                    rr.ResultString = "Errore dal Server, riprovare successivamente.";

                    //cicla su tutti i nodi:
                    foreach (System.Xml.XmlNode xmlNode in xmlDoc.DocumentElement.ChildNodes) {
                        if (xmlNode.Name.Equals("esito")) {
                            if (xmlNode.InnerText != "ok") {
                                Mouse.OverrideCursor = Cursors.Arrow;

                                rr.ResultString = "Errore dal Server: " + xmlNode.InnerText;
                                rr.Error = true;
                                break;
                            } else {
                                rr.Error = false;
                                rr.ResultString = "";
                                //effettua una cancellazione dei dati per una riscrittura EX_NOVO
                                if (dl_FP.delete()) {
                                    MessageBoxEx.Show("Impossibile aggiornare i Fattori di Conversione del Peso Vivo, riprovare successivamente.", "Aggiornamento Fattori di Conversione del Peso Vivo", MessageBoxButton.OK, MessageBoxImage.Hand, System.Windows.TextAlignment.Center);
                                    rr.Error = true;
                                    break;
                                }
                            }                                
                        }
                        if (xmlNode.Name.Equals("versione_db")) {
                            //recupero della versione e la salvo per poi salvarla alla fine
                            // dell'aggiornamento se tutto è andato bene
                            if (!string.IsNullOrEmpty(xmlNode.InnerText))
                                versioneOnline = int.Parse(xmlNode.InnerText);
                        }
                        if (xmlNode.Name.Equals("elemento_db")) {
                            Fattore f = new Fattore();
                            foreach (System.Xml.XmlNode node in xmlNode.ChildNodes) {
                                if (node.Name == "stato") f.Stato = node.InnerText;
                                if (node.Name == "specie") f.Specie = node.InnerText;
                                if (node.Name == "presentazione") f.Presentazione = node.InnerText;
                                if (node.Name == "fattore_conversione") f.Fattore_conversione = node.InnerText;
                                // Runs once per child node, so a record with four fields reports
                                // four times. Specie stays at its default until the "specie" node
                                // has been read.
                                bgw.ReportProgress(0, "Aggiorna Peso Vivo: " + f.Specie);
                            }

                            // All four values are passed as the raw XML text, with no numeric
                            // conversion of the factor.
                            dl_FP.insert(f.Stato, f.Specie, f.Presentazione, f.Fattore_conversione);

                            f = null;                                
                        }
                    }
                    Mouse.OverrideCursor = Cursors.Arrow;
                    // Reported before the error check, so it also appears on the error path.
                    bgw.ReportProgress(0, "Completato");

                    if (rr.Error) {
                        return rr;
                    } else {
                        //se tutto è ok arriva a questo punto
                        //salvo la versione e aggiorno l'app
                        bgw.ReportProgress(0, "Aggiorna versioni, attendere...");
                        // One fixed version row covers the whole factor table, unlike the
                        // per-country port rows.
                        string nomeDb = "FATTORI_CONVERSIONE_PESO_VIVO";
                        String dbExist = dl_dbv.selectID(nomeDb);
                        if (String.IsNullOrEmpty(dbExist))
                            dl_dbv.insert(nomeDb, versioneOnline, "False");
                        else
                            dl_dbv.update(nomeDb, versioneOnline, "False");

                        MessageBoxEx.Show("Operazione  effettuata con successo", "Aggiornamento Fattori di Conversione del Peso Vivo", MessageBoxButton.OK, MessageBoxImage.Asterisk, System.Windows.TextAlignment.Center);
                        // Cleared only after the version row has been written and the success box
                        // closed.
                        App.GB.aggiornaDBfattore = false;
                    }
                }
            }catch(Exception ex) {
                // The message box shows the exception text. ResultString keeps whatever it held
                // when the exception was thrown, which may be "" or the server-error default.
                Mouse.OverrideCursor = Cursors.Arrow;
                MessageBoxEx.Show("Errore durante il recupero dei dati, provare successivamente.\n\n(" + ex.Message + ")", "Aggiornamento Peso Vivo", MessageBoxButton.OK, MessageBoxImage.Hand, System.Windows.TextAlignment.Center);
                rr.Error = true;
            }
            return (Request.RequestResult)rr;
        }
       #endregion

        
     }
}
