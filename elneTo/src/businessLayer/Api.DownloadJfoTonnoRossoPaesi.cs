/*
 * Downloads two reference tables from a SOAP service, the bluefin tuna JFO entries and the global
 * country list, and rewrites the matching local tables and their stored version numbers. Each
 * method follows the same path: send the request, parse the XML reply, read the esito, versione_db
 * and elemento_db children, then clear and refill the table through its data-layer class. Status
 * text goes to the caller's BackgroundWorker, and the wait cursor is shown while the method runs.
 * On success the global update flags and version records are changed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using log4net;
using System.ComponentModel;
using System.Xml;
using elneTo.core;
using elneTo.dataLayer;
using System.Windows.Input;
using System.Windows;

namespace elneTo.businessLayer
{        
    partial class Api
    {        
        /// <summary>
        /// Returns a RequestResult whose Error and ResultString describe the outcome; exceptions
        /// are caught and reported the same way rather than thrown. The worker must have
        /// WorkerReportsProgress enabled, or every ReportProgress call throws
        /// InvalidOperationException.
        /// </summary>
        public async Task<elneTo.core.Request.RequestResult> DownloadUpdateJfoTonnoRosso(BackgroundWorker bgw)
        {            
            var r = new core.Request.RequestResult();
            var r1 = new core.Request.RequestResult();

            r.ResultString = "";
            r.Ex = null;
            r.Error = false;

            Mouse.OverrideCursor = Cursors.Wait;

            // Percent is always 0 here; all progress is carried by the message text.
            bgw.ReportProgress(0, "Connessione in corso, attendere...");

            try
            {
                DL_MV2J_JFO_TONNO_ROSSO mv2j_JFO_TONNO_ROSSO = new DL_MV2J_JFO_TONNO_ROSSO();
                int num_versione = 0;               

                // The request body carries only the ir value from the global settings.
                dynamic req = new { ir = App.GB.ir };

                elneTo.core.Request Req = new elneTo.core.Request();

                // r1 holds the raw transport result, and r is what the caller receives. The
                // timeout setting is read as milliseconds.
                r1 = await Req.SoapRequest(App.GB.url, App.GB.API_AGGIORNA_JFO, req, TimeSpan.FromMilliseconds(App.GB.requestTimeout));

                // A transport failure returns at once, before any local data is deleted, with the
                // service's own message appended in brackets.
                if (r1.Error)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    r.ResultString = "Errore durante la verifica del JFO del Tonno Rosso, controllare la connessione di rete.\n(" + r1.ResultString + ")";
                    r.Error = true;

                    return r;
                }
                
                XmlDocument xmlDoc = new XmlDocument();           
                
                // A malformed reply makes LoadXml throw, which the catch below turns into an error
                // result.
                xmlDoc.LoadXml(r1.ResultString);           

                // The result starts as an error and is cleared only when an esito node arrives. A
                // reply with no esito therefore leaves the generic server error in place.
                r.Error = true;
                r.ResultString = "Errore dal Server, riprovare successivamente.";
                
                foreach (XmlNode childrenNode in xmlDoc.DocumentElement.ChildNodes)
                {
                    if (childrenNode.Name.Equals("esito"))
                    {
                        // "Dati non trovati" counts as success here, so an empty reply still
                        // clears the table and advances the version.
                        if ((childrenNode.InnerText != "ok") && (childrenNode.InnerText != "Dati non trovati"))
                        {
                            r.ResultString = childrenNode.InnerText;
                            r.Error = true;   
                            break;
                        }

                        r.Error = false;
                        r.ResultString = "";

                        // A true return from delete() is treated as failure and stops the loop.
                        if (mv2j_JFO_TONNO_ROSSO.delete())
                        {
                            r.ResultString = "Impossibile aggiornare il JFO, riprovare successivamente.";
                            r.Error = true;
                            break;
                        }
                    }

                    // num_versione stays 0 if versione_db is absent or empty. A non-numeric value
                    // makes int.Parse throw into the catch.
                    if (childrenNode.Name.Equals("versione_db"))
                    {   
                        if (!string.IsNullOrEmpty(childrenNode.InnerText))
                            num_versione = int.Parse(childrenNode.InnerText);
                    }

                    // Each element is inserted as soon as it is read. The old rows are therefore
                    // cleared first only when esito comes before the elemento_db nodes.
                    if (childrenNode.Name.Equals("elemento_db"))
                    {
                        DL_MV2J_JFO_TONNO_ROSSO.ListaDB listaDB = new DL_MV2J_JFO_TONNO_ROSSO.ListaDB();
                                                
                        // Children with other names are ignored, and fields that never appear keep
                        // the ListaDB defaults.
                        foreach (XmlNode childrenNode1 in childrenNode.ChildNodes)
                        {
                            if (childrenNode1.Name == "anno")
                                if (!string.IsNullOrEmpty(childrenNode.InnerText))
                                    listaDB.anno = childrenNode1.InnerText;
                                else
                                    listaDB.anno = "";

                            if (childrenNode1.Name == "iccat")
                                if (!string.IsNullOrEmpty(childrenNode.InnerText))
                                    listaDB.iccat = childrenNode1.InnerText;
                                else
                                    listaDB.iccat = "";

                            if (childrenNode1.Name == "id_radio")
                                if (!string.IsNullOrEmpty(childrenNode.InnerText))
                                    listaDB.id_radio = childrenNode1.InnerText;
                                else
                                    listaDB.id_radio = "";
                            
                            if (childrenNode1.Name == "nome")
                                if (!string.IsNullOrEmpty(childrenNode.InnerText))
                                    listaDB.nome = childrenNode1.InnerText;
                                else
                                    listaDB.nome = "";

                            if (childrenNode1.Name == "numero_JFO")
                                if (!string.IsNullOrEmpty(childrenNode.InnerText))
                                    listaDB.numero_JFO = childrenNode1.InnerText;
                                else
                                    listaDB.numero_JFO = "";

                            if (childrenNode1.Name == "num_ue")
                                if (!string.IsNullOrEmpty(childrenNode.InnerText))
                                    listaDB.num_ue = childrenNode1.InnerText;
                                else
                                    listaDB.num_ue = "";

                            // Reported once per child node, so an element with six children sends
                            // six identical messages.
                            bgw.ReportProgress(0, "Aggiorna JFO: " + listaDB.nome); 
                        }                        
                        
                        mv2j_JFO_TONNO_ROSSO.insert(listaDB.anno, listaDB.iccat, listaDB.id_radio, listaDB.nome, listaDB.numero_JFO, listaDB.num_ue);

                        listaDB = null;
                    }                    
                }

                // The cursor is restored and "Completato" is reported on both the success path and
                // the error-break path.
                Mouse.OverrideCursor = Cursors.Arrow;
                bgw.ReportProgress(0, "Completato");

                // The flags and the CAMPAGNA_TR version are changed only on success. A failed run
                // leaves the flags set, so the update is still pending.
                if (!r.Error)
                {
                    App.GB.aggiornaJFOTonnoRosso = false;
                    // The version is always updated, never inserted. This depends on a CAMPAGNA_TR
                    // row already existing.
                    versioni.update("CAMPAGNA_TR", num_versione, false.ToString());
                    
                    App.GB.aggiornaDBinizioCampagna = false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the request, the parse or the database all end here with the
                // exception message in brackets.
                Mouse.OverrideCursor = Cursors.Arrow;
                r.ResultString = "Errore durante il recupero dei dati, provare successivamente.\n\n(" + ex.Message + ")";
                r.Error = true;                
            }
            
            return r;
        }

        /// <summary>
        /// Follows the same protocol as the JFO download, but buffers every country in memory and
        /// writes them only after the whole reply has been read without an error.
        /// </summary>
        public async Task<elneTo.core.Request.RequestResult> DownloadUpdatePaesiGlobale(BackgroundWorker bgw)
        {            
            var r = new core.Request.RequestResult();
            var r1 = new core.Request.RequestResult();

            r.ResultString = "";
            r.Ex = null;
            r.Error = false;

            Mouse.OverrideCursor = Cursors.Wait;

            bgw.ReportProgress(0, "Connessione in corso, attendere...");

            try
            {
                DL_MV2J_PAES mv2j_PAES = new DL_MV2J_PAES();
                DL_MV2J_DB_VERSIONI mv2j_DB_VERSIONI = new DL_MV2J_DB_VERSIONI();
                string sigla;
                string code;
                string nome;
                string zone_fao;                        
                string flag_porti;
                string flag_solo_sovranita;
                int num_versione = 0;
                List<DL_MV2J_PAES.ListaGlobalePaesi> listaGlobalePaesi_TEMP = new System.Collections.Generic.List<DL_MV2J_PAES.ListaGlobalePaesi>();

                // This service takes an empty request body.
                dynamic req = new { };

                elneTo.core.Request Req = new elneTo.core.Request();

                r1 = await Req.SoapRequest(App.GB.url, App.GB.API_AGGIORNA_PAESI, req, TimeSpan.FromMilliseconds(App.GB.requestTimeout));

                if (r1.Error)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    r.ResultString = "Errore nell'aggiornamento dei Paesi, controllare che sia presente la connessione Internet.\n(" + r1.ResultString + ")";
                    r.Error = true;

                    return r;
                }

                XmlDocument xmlDoc = new XmlDocument();

                xmlDoc.LoadXml(r1.ResultString);

                // The count covers every child, including esito and versione_db. A reply with
                // esito, versione_db and three elements gives a total of 5, and the progress text
                // ends at "5 di 5".
                int num_record = xmlDoc.DocumentElement.ChildNodes.Count;
                int i = 0;

                // As in the JFO download, success must be signalled by an esito of "ok". A missing
                // esito leaves this generic error in place.
                r.Error = true;
                r.ResultString = "Errore dal Server, riprovare successivamente.";

                foreach (XmlNode childrenNode in xmlDoc.DocumentElement.ChildNodes)
                {
                    i++;
                    // The fields are reset on every node, so an element missing a child stores ""
                    // rather than the previous country's value.
                    sigla = "";
                    code = "";
                    nome = "";
                    zone_fao = "";
                    flag_porti = "";
                    flag_solo_sovranita = "";

                    if (childrenNode.Name.Equals("esito"))
                    {
                        // Only "ok" is accepted here; unlike the JFO download, "Dati non trovati"
                        // is treated as a server error.
                        if (childrenNode.InnerText != "ok")                        
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                            r.ResultString = "Errore dal Server: " + childrenNode.InnerText;
                            r.Error = true;

                            break;
                        }

                        r.Error = false;
                        r.ResultString = "";

                        // The table is emptied while the reply is still being read. A later
                        // exception therefore leaves it empty until a successful retry.
                        if (mv2j_PAES.delete())
                        {
                            r.ResultString = "Impossibile aggiornare i Paesi, riprovare successivamente.";
                            r.Error = true;

                            break;
                        }
                    }

                    if (childrenNode.Name.Equals("versione_db"))
                    {   
                        if (!string.IsNullOrEmpty(childrenNode.InnerText))
                            num_versione = int.Parse(childrenNode.InnerText);
                    }

                    if (childrenNode.Name.Equals("elemento_db"))
                    {
                        foreach (XmlNode childrenNode1 in childrenNode.ChildNodes)
                        {
                            if (childrenNode1.Name == "codice")
                                sigla = childrenNode1.InnerText;

                            if (childrenNode1.Name == "codice2")
                                code = childrenNode1.InnerText;

                            if (childrenNode1.Name == "nome")
                                nome = childrenNode1.InnerText;

                            if (childrenNode1.Name == "zone_fao")
                                zone_fao = childrenNode1.InnerText;

                            if (childrenNode1.Name == "flag_porti")
                                flag_porti = childrenNode1.InnerText;

                            // The element name must match exactly, including the accented final
                            // letter.
                            if (childrenNode1.Name == "flag_solo_sovranità")
                                flag_solo_sovranita = childrenNode1.InnerText;
                        }

                        listaGlobalePaesi_TEMP.Add(new DL_MV2J_PAES.ListaGlobalePaesi { sigla = sigla, code = code, nome = nome, zone_fao = zone_fao, flag_solo_sovranita = flag_solo_sovranita, flag_porti = flag_porti });
                    }
                    
                    // For non-element nodes nome is still "", so those steps show empty brackets.
                    bgw.ReportProgress(0, "Aggiorna Paesi " + i.ToString() + " di " + num_record.ToString() + " (" + nome + ")");                    
                }

                Mouse.OverrideCursor = Cursors.Arrow;
                bgw.ReportProgress(0, "Completato");

                // The buffered list is written only when esito was "ok" and delete() returned
                // false.
                if (!r.Error)
                {
                    bgw.ReportProgress(0, "Aggiorna DB, attendere...");
                    mv2j_PAES.inserisci(listaGlobalePaesi_TEMP);

                    bgw.ReportProgress(0, "Aggiorna versioni, attendere...");
                    // An empty id means no PAESI version row exists yet, so one is inserted.
                    // Otherwise the existing row is updated.
                    string id_versione = mv2j_DB_VERSIONI.selectID("PAESI");
                    
                    if (string.IsNullOrEmpty(id_versione))
                        mv2j_DB_VERSIONI.insert("PAESI", num_versione, false.ToString());
                    else
                        mv2j_DB_VERSIONI.update("PAESI", num_versione, false.ToString());

                    bgw.ReportProgress(0, "Completato");
                }
            }
            catch (Exception ex)
            {
                // Unlike the JFO download, the error is shown to the user here. ResultString keeps
                // whatever value it held before the exception.
                Mouse.OverrideCursor = Cursors.Arrow;

                MessageBoxEx.Show("Errore durante il recupero dei dati, provare successivamente.\n\n(" + ex.Message + ")", "Aggiornamento Paesi", MessageBoxButton.OK, MessageBoxImage.Stop, TextAlignment.Center);                

                r.Error = true;
            }
            
            return r;
        }
    }
}
