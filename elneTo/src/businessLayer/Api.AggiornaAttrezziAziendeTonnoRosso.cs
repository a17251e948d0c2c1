/*
 * Refreshes two local reference tables from a SOAP server: the gear list (Attrezzo rows) and the
 * Tonno Rosso company list. Each method sends a request through Request.SoapRequest using App.GB
 * settings and reads the XML reply, whose root children are esito, versione_db and elemento_db. An
 * accepted esito empties the local table, and each elemento_db is then inserted as one row.
 * Progress goes out through the BackgroundWorker while a wait cursor is shown, and failures come
 * back as a RequestResult with Error set rather than as exceptions. On success each method clears
 * its App.GB update flag; updateAttrezzi also records the server version under "ATTREZZI" and
 * shows a message box.
 */
using elneTo.core;
using elneTo.dataLayer;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Xml;

namespace elneTo.businessLayer {
    internal partial class Api {
        /// <summary>
        /// Downloads the gear list for the company identified by App.GB.ir and rebuilds the local
        /// table from it. The result carries Error and a user-facing Italian message, and
        /// exceptions inside the try become an error result instead of escaping. The worker must
        /// have WorkerReportsProgress enabled, because ReportProgress runs before the try and would
        /// otherwise throw InvalidOperationException out of the method.
        /// </summary>
        public static async Task<Request.RequestResult> updateAttrezzi(System.ComponentModel.BackgroundWorker bgw) {
            // Starts as a success with an empty message; later steps overwrite both fields.
            Request.RequestResult result = new Request.RequestResult();
            result.ResultString = "";
            result.Ex = null;
            result.Error = false;

            bgw.ReportProgress(0, "Connessione in corso, attendere...");
           
            // The wait cursor is set before the network call, and each exit path inside the try
            // and the catch sets the arrow back.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            try {
                DL_MV2JATT2 sqlDbAgg = new DL_MV2JATT2();
                DL_MV2J_DB_VERSIONI sqlDbAggVersions = new DL_MV2J_DB_VERSIONI();
                int database_version = 0;
                List<Attrezzo> lstAttrezzi = new List<Attrezzo>();

                dynamic param = new { piva = App.GB.ir };

                Request req = new Request();
                // App.GB.requestTimeout is read as milliseconds, so a value of 30000 gives a
                // 30-second limit.
                Request.RequestResult response = await req.SoapRequest(App.GB.url, App.GB.API_AGGIORNA_ATTREZZI, param, TimeSpan.FromMilliseconds(App.GB.requestTimeout));
                // A transport failure returns before the local table is touched, so the existing
                // rows stay in place.
                if (response.Error) {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    result.ResultString = "Errore durante l'aggiornamento degli Attrezzi. Controllare la connessione di rete.\n(" + response.ResultString + ")";
                    result.Error = true;
                    return result;
                }

                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // LoadXml throws XmlException on a malformed reply, which is handled by the catch
                // below.
                doc.LoadXml(response.ResultString);
                // Pessimistic default: unless an esito node reading "ok" is found, the method
                // reports a server error even after the loop ends.
                result.Error = true;
                result.ResultString = "Errore dal Server, riprovare successivamente.";
                // Root children are handled in document order, so esito has to come before the
                // elemento_db nodes. Rows inserted ahead of it would be wiped by the delete, and a
                // non-ok esito breaks the loop, skipping every node after it.
                foreach (System.Xml.XmlNode nodo in doc.DocumentElement.ChildNodes) {
                    if (nodo.Name.Equals("esito")) {
                        if (nodo.InnerText != "ok") {
                            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                            result.ResultString = "Errore dal Server: " + nodo.InnerText;
                            result.Error = true;
                            break;
                        } else {
                            result.Error = false;
                            result.ResultString = "";
                            // The whole table is cleared before reinsertion; if the delete reports
                            // failure, the loop stops and no new rows are added.
                            if (!sqlDbAgg.deleteCodiceAtt2()) {
                                result.ResultString = "Impossibile aggiornare gli Attrezzi, riprovare successivamente.";
                                result.Error = true;
                                break;
                            }
                        }
                    }

                    if (nodo.Name.Equals("versione_db")) {
                        // int.Parse throws on non-numeric text, which sends the method into the
                        // catch. Without this node the version stays 0, and 0 is what gets saved.
                        if (!string.IsNullOrEmpty(nodo.InnerText)) database_version = int.Parse(nodo.InnerText);
                    }

                    // Each elemento_db becomes one Attrezzo. Children with unrecognised names are
                    // ignored, and a field whose node is absent keeps the default that Attrezzo
                    // gives it.
                    if (nodo.Name.Equals("elemento_db")) {
                        Attrezzo row = new Attrezzo();

                        foreach (XmlNode node in nodo.ChildNodes) {
                            if (node.Name == "codice") row.Codice = node.InnerText;
                            if (node.Name == "categoria") row.Categoria = node.InnerText;
                            if (node.Name == "denominazione") {
                                // Empty text becomes "" for the two name fields but "0" for the
                                // presence and flag fields below, so an empty pres_maglie element
                                // stores "0".
                                if (!string.IsNullOrEmpty(node.InnerText)) row.Denominazione = node.InnerText;
                                else row.Denominazione = "";
                            }
                            if (node.Name == "denominazione_en") {
                                if (!string.IsNullOrEmpty(node.InnerText)) row.DenominazioneEN = node.InnerText;
                                else row.DenominazioneEN = "";
                            }
                            if (node.Name == "pres_maglie") {
                                if (!string.IsNullOrEmpty(node.InnerText)) row.PresMaglie = node.InnerText;
                                else row.PresMaglie = "0";
                            }
                            if (node.Name == "pres_lunghezza") {
                                if (!string.IsNullOrEmpty(node.InnerText)) row.PresLunghezza = node.InnerText;
                                else row.PresLunghezza = "0";
                            }
                            if (node.Name == "pres_num_ami") {
                                if (!string.IsNullOrEmpty(node.InnerText)) row.PresNumAmi = node.InnerText;
                                else row.PresNumAmi = "0";
                            }
                            if (node.Name == "flag_abili_ita") {
                                if (!string.IsNullOrEmpty(node.InnerText)) row.FlagAbiliITA = node.InnerText;
                                else row.FlagAbiliITA = "0";
                            }
                            if (node.Name == "pres_licenza") {
                                if (!string.IsNullOrEmpty(node.InnerText)) row.PresLicenza = node.InnerText;
                                else row.PresLicenza = "0";
                            }
                            if (node.Name == "ges_ger") {
                                if (!string.IsNullOrEmpty(node.InnerText)) row.GesGer = node.InnerText;
                                else row.GesGer = "0";
                            }
                            if (node.Name == "gil") {
                                if (!string.IsNullOrEmpty(node.InnerText)) row.Gil = node.InnerText;
                                else row.Gil = "0";
                            }
                            if (node.Name == "flag_partner") {
                                if (!string.IsNullOrEmpty(node.InnerText)) row.FlagPartner = node.InnerText;
                                else row.FlagPartner = "0";
                            }
                            if (node.Name == "flag_num_operazioni_fo") {
                                if (!string.IsNullOrEmpty(node.InnerText)) row.Flag_num_operazioni_fo = node.InnerText;
                                else row.Flag_num_operazioni_fo = "0";
                            }
                            if (node.Name == "flag_durata_du") {
                                if (!string.IsNullOrEmpty(node.InnerText)) row.Flag_durata_du = node.InnerText;
                                else row.Flag_durata_du = "0";
                            }
                            if (node.Name == "flag_tonno_rosso") {
                                if (!string.IsNullOrEmpty(node.InnerText)) row.Flag_tonno_rosso = node.InnerText;
                                else row.Flag_tonno_rosso = "0";
                            }
                            if (node.Name == "flag_partecipante_jfo") {
                                if (!string.IsNullOrEmpty(node.InnerText)) row.Flag_partecipante_jfo = node.InnerText;
                                else row.Flag_partecipante_jfo = "0";
                            }
                            if (node.Name == "pres_forma_maglie") {
                                if (!string.IsNullOrEmpty(node.InnerText)) row.FormaMaglie = node.InnerText;
                                else row.FormaMaglie = "0";
                            }
                            if (node.Name == "pres_dim_ami") {
                                if (!string.IsNullOrEmpty(node.InnerText)) row.DimensioneAmi = node.InnerText;
                                else row.DimensioneAmi = "0";
                            }

                            // Progress is reported once per child node rather than once per row. A
                            // row with 17 children therefore produces 17 messages, and those sent
                            // before denominazione is read show whatever Denominazione held at
                            // that point.
                            bgw.ReportProgress(0, "Aggiorna attrezzi: " + row.Denominazione);
                            
                        }

                        DataSet dsX = sqlDbAgg.selectCodiceAtt2(row.Codice);
                        // Rows are written one at a time as each is parsed, after the delete
                        // triggered by esito.
                        sqlDbAgg.inserisciCodiceAtt2(row);
                    }    
                }

                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                bgw.ReportProgress(0, "Completato");

                // On any error the version row and App.GB.aggiornaDBattrezzi are left as they
                // were.
                if (result.Error) return result;

                // Salvo ultima versione database
                bgw.ReportProgress(0, "Aggiorna versioni, attendere...");
                // The versions table is looked up by the name "ATTREZZI". An empty ID means no row
                // exists yet, so it is inserted; otherwise the existing row is updated.
                string dbID = sqlDbAggVersions.selectID("ATTREZZI");

                // Se non esiste lo inserisco
                if (string.IsNullOrEmpty(dbID)) sqlDbAggVersions.insert("ATTREZZI", database_version, "False");
                else sqlDbAggVersions.update("ATTREZZI", database_version, "False");

                // Rereads the freshly written table only to choose which success message to show;
                // zero rows still counts as success.
                DataSet dsAtt = new DL_MV2JATT2().selectAttrezziIniziale();
                if (dsAtt.Tables[0].Rows.Count > 0) MessageBoxEx.Show("Operazione terminata con successo", "Aggiornamento Attrezzi", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk, System.Windows.TextAlignment.Center,"", "", "");
                else MessageBoxEx.Show("Operazione terminata con successo. Non sono stati trovati attrezzi associati.", "Aggiornamento attrezzi", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk, System.Windows.TextAlignment.Center, "", "", "");

                // Cleared only on this success path.
                App.GB.aggiornaDBattrezzi = false;

                return result;

            } catch (Exception ex) {
                // The message includes the exception text, and result.Ex stays null.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                result.ResultString = "Errore durante il recupero dei dati, provare successivamente.\n\n(" + ex.Message;
                result.Error = true;
            }

            return result;
        }

        /// <summary>
        /// Instance method that runs the same download, wipe and reinsert cycle for the Tonno Rosso
        /// company list. Along with App.GB.ir it sends chiaveHd, os "W", the software version and
        /// the OS version. No version row is saved and no message box is shown here. As in
        /// updateAttrezzi, the worker must report progress because ReportProgress runs before the
        /// try.
        /// </summary>
        public async Task<Request.RequestResult> updateAziendeTonnoRosso(System.ComponentModel.BackgroundWorker bgw) {
            Request.RequestResult result = new Request.RequestResult();
            result.ResultString = "";
            result.Ex = null;
            result.Error = false;

            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            bgw.ReportProgress(0, "Connessione in corso, attendere...");

            try {
                DL_MV2J_AZIENDE_TONNO_ROSSO sqlDb = new DL_MV2J_AZIENDE_TONNO_ROSSO();
                int database_version = 0;

                // sw is the software version prefixed with "A_W", so a versioneSoftware of "2.1"
                // is sent as "A_W2.1".
                dynamic param = new { chiaveHd = App.GB.chiaveHd, piva = App.GB.ir, os = "W", sw = "A_W" + App.GB.versioneSoftware, os_version = App.GB.versioneOS };

                Request req = new Request();
                Request.RequestResult response = await req.SoapRequest(App.GB.url, App.GB.API_AGGIORNA_AZIENDE, param, TimeSpan.FromMilliseconds(App.GB.requestTimeout));
                if (response.Error) {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    result.ResultString = "Errore nell'aggiornamento delle Aziende del Tonno Rosso, controllare che sia presente la connessione Internet.\n(" + response.ResultString + ")";
                    result.Error = true;
                    return result;
                }

                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml(response.ResultString);
                // Same pessimistic default as updateAttrezzi: if no esito is accepted, the result
                // is an error.
                result.Error = true;
                result.ResultString = "Errore dal Server, riprovare successivamente.";
                foreach (System.Xml.XmlNode nodo in doc.DocumentElement.ChildNodes) {
                    if (nodo.Name.Equals("esito")) {
                        // "Dati non trovati" is accepted like "ok", so the table is still cleared
                        // and the method succeeds, leaving the table empty when no elemento_db
                        // follows. Any other esito text is returned verbatim as the message.
                        if (nodo.InnerText != "ok" && nodo.InnerText != "Dati non trovati") {
                            result.ResultString = nodo.InnerText;
                            result.Error = true;
                            break;
                        } else {
                            result.Error = false;
                            result.ResultString = "";
                            if (sqlDb.delete()) {
                                result.ResultString = "Impossibile aggiornare le Aziende Tonno Rosso, riprovare successivamente.";
                                result.Error = true;
                                break;
                            }
                        }
                    }

                    if (nodo.Name.Equals("versione_db")) {
                        if (!string.IsNullOrEmpty(nodo.InnerText)) database_version = int.Parse(nodo.InnerText);
                    }

                    // One record per elemento_db, filled from its anno, iccat and nome children
                    // and inserted straight away.
                    if (nodo.Name.Equals("elemento_db")) {
                        DL_MV2J_AZIENDE_TONNO_ROSSO.ListaDB aziendaTonnoRosso = new DL_MV2J_AZIENDE_TONNO_ROSSO.ListaDB();

                        foreach (XmlNode node in nodo.ChildNodes) {
                            if (node.Name == "anno") if (!string.IsNullOrEmpty(nodo.InnerText)) aziendaTonnoRosso.anno = node.InnerText; else aziendaTonnoRosso.anno = "";
                            if (node.Name == "iccat") if (!string.IsNullOrEmpty(nodo.InnerText)) aziendaTonnoRosso.iccat = node.InnerText; else aziendaTonnoRosso.iccat = "";
                            if (node.Name == "nome") if (!string.IsNullOrEmpty(nodo.InnerText)) aziendaTonnoRosso.nome = node.InnerText; else aziendaTonnoRosso.nome = "";
                            // Reported once per child node, as in updateAttrezzi.
                            bgw.ReportProgress(0, "Aggiorna Aziende: " + aziendaTonnoRosso.nome);
                        }
                        sqlDb.insert(aziendaTonnoRosso.anno, aziendaTonnoRosso.iccat, aziendaTonnoRosso.nome);
                    }
                }

                // This also restores the cursor after a rejected esito, because that branch breaks
                // out of the loop without resetting it.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                bgw.ReportProgress(0, "Completato");

                if (result.Error) return result;

                // Cleared only when esito was accepted and the refresh finished without an error.
                App.GB.aggiornaAziendeTonnoRosso = false;

                return result;

            } catch (Exception ex) {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                // The exception message is wrapped in parentheses after the user-facing text, and
                // result.Ex stays null.
                result.ResultString = "Errore durante il recupero dei dati, provare successivamente.\n(" + ex.Message + ")";
                result.Error = true;
            }

            return result;
        }
    }
}
