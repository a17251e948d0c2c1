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
    internal class Api
    {
        /// <summary>
        /// Downloads the full GSA list and replaces the local table. Progress text goes to bgw, so
        /// the caller must run it with progress reporting enabled.
        /// </summary>
        public async Task<RequestResult> MV_API_AGGIORNA_GSA(BackgroundWorker bgw)
        {
            RequestResult result, rr;
            result = new RequestResult { ResultString = "", Ex = null, Error = false };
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
                // Assume failure until an "esito" node says "ok". A reply with no "esito" node
                // therefore returns this server error and stores nothing.
                result.Error = true;
                result.ResultString = "Errore dal Server, riprovare successivamente.";
                foreach (XmlNode node in MV_API_AGGIORNA_GSA.DocumentElement.ChildNodes)
                {
                    n++;
                    // Reset for each child node, so progress lines for non-element nodes show an
                    // empty description.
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
                            // The local table is cleared as soon as "ok" arrives, before any
                            // element is read. A true return from delete() is treated as failure
                            // and stops the loop.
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
                        if (!string.IsNullOrEmpty(node.InnerText))
                            versione = int.Parse(node.InnerText);
                    }

                    if (node.Name.Equals("elemento_db"))
                    {
                        foreach (XmlNode elem in node.ChildNodes)
                        {
                            if (elem.Name == "code_gsa") code_gsa = elem.InnerText;
                            if (elem.Name == "descrizione") descrizione = elem.InnerText;
                        }

                        // Rows are only collected here. Nothing is written until the whole reply
                        // has been read without error.
                        ListaGsa.Add(new DL_MV2J_GSA.ListaGsa
                        {
                            CODICE = code_gsa,
                            DESCRIZIONE = descrizione
                        }); ;
                    }
                    // n counts every child of the root, not only elements. With 1 "esito", 1
                    // "versione_db" and 10 elements, the last line reads "12 di 12".
                    bgw.ReportProgress(0, $"Aggiorna GSA {n} di {ntot} ({descrizione})");
                }

                Mouse.OverrideCursor = Cursors.Arrow;
                bgw.ReportProgress(0, "Completato");
                // On a server error or a failed delete, the collected rows are discarded and
                // nothing is inserted.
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
        /// Reads the effort-zone sampling interval into the global setting and stores it locally.
        /// Unlike the other methods, it never sets the wait cursor itself.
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
                // Same rule as the GSA update: no "ok" esito means an error and nothing is stored.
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
                            return result;
                        }

                        result.Error = false;
                        result.ResultString = "";
                    }

                    if (node.Name.Equals("intervallo"))
                    {
                        // An empty value sets 0. A non-numeric value also ends up as 0, because
                        // TryParse writes 0 to its out argument on failure.
                        if (!string.IsNullOrEmpty(node.InnerText))
                            int.TryParse(node.InnerText, out App.GB.intervalloCampionamentoZonaSforzo);
                        else
                            App.GB.intervalloCampionamentoZonaSforzo = 0;
                    }
                }

                Mouse.OverrideCursor = Cursors.Arrow;
                if (result.Error) return result;

                // The value is saved only after an "ok" esito has been seen and no later esito
                // reported an error.
                var loc = new DL_MV2JANAG();
                loc.updateIntCampSforzo(App.GB.intervalloCampionamentoZonaSforzo.ToString());
            }
            catch (Exception ex)
            {
                // Any exception falls back to an interval of 15, even though the error is still
                // returned to the caller.
                App.GB.intervalloCampionamentoZonaSforzo = 15;
                Mouse.OverrideCursor = Cursors.Arrow;
                result.ResultString = $"Errore nella verifica dell'intervallo di campionamento della Zona di Sforzo, riprovare successivamente.\n\n({ex.Message})";
                result.Error = true;
            }

            return result;
        }

        /// <summary>
        /// Fetches bluefin tuna authorisations, sending the locally stored version. Each element is
        /// written as soon as it is read, then the stored effort-zone snapshots are rechecked.
        /// </summary>
        public async Task<RequestResult> MV_API_AGGIORNA_JFO_TONNO_ROSSO(BackgroundWorker bgw)
        {
            RequestResult result, rr;
            result = new RequestResult { ResultString = "", Ex = null, Error = false };
            try
            {
                var loc = new DL_MV2J_JFO_TONNO_ROSSO();
                // One ListaDB instance is reused for every element. A field missing from an
                // element keeps the value from the previous element.
                var ListaDB = new DL_MV2J_JFO_TONNO_ROSSO.ListaDB();
                var versione = loc.getVersione();
                var parametri = new { versione };
                var req = new Request();
                rr = await req.SoapRequest(App.GB.url, App.GB.API_AGGIORNA_JFO_TONNO_ROSSO, parametri, TimeSpan.FromMilliseconds(App.GB.requestTimeout));
                if (rr.Error)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    result.ResultString = $"Errore nell'aggiornamento delle JFO, controllare che sia presente la connessione Internet.\n({rr.ResultString})";
                    result.Error = true;
                    return result;
                }

                var AGGIORNA_JFO_TONNO_ROSSO = new XmlDocument();
                AGGIORNA_JFO_TONNO_ROSSO.LoadXml(rr.ResultString);
                result.Error = true;
                result.ResultString = "Errore dal Server, riprovare successivamente.";
                // Elements are inserted inside the loop. If an error esito comes after some
                // elements, those rows are already written when the loop breaks.
                foreach (XmlNode node in AGGIORNA_JFO_TONNO_ROSSO.DocumentElement.ChildNodes)
                {
                    if (node.Name.Equals("esito"))
                    {
                        if (node.InnerText != "ok")
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                            result.ResultString = "Errore dal Server: " + node.InnerText;
                            result.Error = true;
                            break;
                        }

                        result.Error = false;
                        result.ResultString = "";
                    }

                    if (node.Name.Equals("versione_db"))
                    {
                        if (!string.IsNullOrEmpty(node.InnerText))
                        {
                            ListaDB.VERSION = int.Parse(node.InnerText);
                            // Skips the remaining node-name checks once the version has been read.
                            continue;
                        }
                    }

                    if (node.Name.Equals("elemento_db"))
                    {
                        foreach (XmlNode elem in node.SelectNodes("mare"))
                        {
                            // Each value has the form "first;second". A value without ';' makes
                            // list[1] throw, and the catch below reports it as a generic error.
                            var list = elem.InnerText.Split(';').ToList();
                            ListaDB.numero = int.Parse(list[0]);
                            ListaDB.mare = list[1];
                        }

                        foreach (XmlNode elem in node.SelectNodes("attrezzo"))
                        {
                            var list = elem.InnerText.Split(';').ToList();
                            ListaDB.attrezzoA = list[0];
                            ListaDB.attrezzo = Calcola.DesAttrezzoA(list[0]);
                        }

                        foreach (XmlNode elem in node.SelectNodes("da_determinazione"))
                        {
                            var list = elem.InnerText.Split(';').ToList();
                            ListaDB.da_determinazione = DateTime.Parse(list[0]);
                            ListaDB.numero_determinazione = list[1];
                        }

                        foreach (XmlNode elem in node.SelectNodes("a_determinazione"))
                        {
                            var list = elem.InnerText.Split(';').ToList();
                            ListaDB.a_determinazione = DateTime.Parse(list[0]);
                            ListaDB.numero_determinazione_f = list[1];
                        }

                        // Insert first, so the permission lookup below can see this authorisation.
                        loc.inserisciJfo(ListaDB);

                        //- controllo se ricalcolare la zona di Sforzo
                        var dl = new DL_Dati();
                        // Every stored snapshot is re-evaluated for each element received, not
                        // only the snapshots touched by that element.
                        var ds = dl.getZonaSforzoQuery();
                        if (ds != null)
                        {
                            foreach (var item in ds)
                            {
                                var es = Calcola.EsistePermesso("JFO", item.imbarcazione, item.dataC);
                                // A missing permission result skips that snapshot after a warning,
                                // leaving it unchanged.
                                if (es == null)
                                {
                                    DialogBox.ShowWarning("Errore", $"Errore nel riscalcolo delle zone di Sforzo.");
                                    continue;
                                }

                                // A snapshot is rebuilt only when its stored permission differs
                                // from the current one. If both are "1", only the calculation date
                                // is refreshed.
                                if (es.PERM == "1")
                                {
                                    if (item.permesso != "1")
                                    {
                                        //- esistono jfo, cancello nastri e vari
                                        dl.deleteNastroZoneByID(item.id);
                                        // The zone tapes are deleted before the permission and
                                        // effort zone are rewritten, so no tapes computed under
                                        // the old permission remain.
                                        dl.UpdateSnapshotPermesso(item.id, es.PERM, es.EFFORT_ZONE, "", "", "");
                                        dl.UpdateSnapshotDateCalc(item.id);
                                        Log.Insert(LogDB.LogTypeEnum.LOG_ERROR, $"Aut. Ricalcolo/1: ZONA'zoneSforzoCheck ridef. per tutti gli eventi esistenti - {item.dataC}");
                                    }
                                    else
                                        dl.UpdateSnapshotDateCalc(item.id);
                                    continue;
                                }
                                else
                                {
                                    // The permission was lost: clear the zone data that was
                                    // computed while it was granted.
                                    if (item.permesso == "1")
                                    {
                                        //- cancello i nastri e vari
                                        dl.deleteNastroZoneByID(item.id);
                                        dl.UpdateSnapshotPermesso(item.id, es.PERM, es.EFFORT_ZONE, "", "", "");
                                        dl.UpdateSnapshotDateCalc(item.id);
                                        Log.Insert(LogDB.LogTypeEnum.LOG_ERROR, $"Aut. Ricalcolo/2: ZONA'zoneSforzoCheck ridef. per tutti gli eventi esistenti - {item.dataC}");
                                    }
                                }
                            }
                        }
                    }
                }

                Mouse.OverrideCursor = Cursors.Arrow;
                // With no error, execution falls through to the shared return below with an empty
                // result string.
                if (result.Error)
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                result.ResultString = $"Errore durante il recupero dei dati, provare successivamente.\n\n({ex.Message})";
                result.Error = true;
            }

            return result;
        }
    }
}
