// Second implementation of elneTo.businessLayer.Api, left out of the build
// (elneTo.csproj: <Compile Remove="src/businessLayer/excluded/**" />).
// Each block below is the text that stood in the file named above it. No caller uses these
// methods: the screens call the methods that send the SOAP requests (GB.API_*) and write the
// replies into this project's tables. These refer to classes and members that no part holds,
// so they do not compile.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using elneTo.core;
using static elneTo.core.Request;
using elneTo.dataLayer;
using elneTo.businessLayer.sensInt;
using elneTo.dataLayer.sensInt;

namespace elneTo.businessLayer
{
    partial class Api
    {
        // ---- from Api.cs: the methods under the names the screens used. They return fixed results
        //      without calling the server and read classes no part holds (DL_MV2J_AUTENTICAZIONE,
        //      DL_MV2J_VALIDAZIONE, DL_MV2J_PARAMETRI_AUTENTICATORE, DL_MV2JVMOA, DL_MV2JMAR, RECORD_PESCA,
        //      MV2JDGEA_REQUEST, App.ManagerApi, App.GB.Testmode, ...). Working methods: CheckBK,
        //      SendClos (Api.CheckBKSendClos), getListaWhiteList (Api.ListaWhiteList),
        //      ListaImbarcazioniArmatoreDinamico, VerificaPresenzaInWhiteListDinamico
        //      (Api.ImbarcazioniArmatoreWhiteList), associaArmatore (Api.ZoneFaoPaesiAssociaArmatore),
        //      MV_API_AGGIORNA_INT_CAMP_SFORZO (Api.AggiornaGsaCampagneSforzo), cerca_data_ora_corsa,
        //      verificaAggiornamenti (Api.DataOraCorsaVerificaAggiornamenti), aggiornaDBporti
        //      (Api.AggiornaPortiFattorePesoVivo), updateAttrezzi (Api.AggiornaAttrezziAziendeTonnoRosso),
        //      the enablement checks of Api.AbilitazioneEntrataUscitaPregresso and Api.AbilitazioneToRoTrapLine.
        /// <summary>
        /// GET Autenticazione Armatore
        /// </summary>
        /// <param name="ir"></param>
        /// <returns></returns>
        public async Task<RequestResult> AutenticazioneArmatore(string ir)
        {
            // The data object is built and executeSingle(ir) is called inside the try. The only
            // way to a failure result is an exception from either step. Whatever executeSingle
            // loads is not read afterwards.
            try
            {
                DL_MV2J_AUTENTICAZIONE autenticazione = new DL_MV2J_AUTENTICAZIONE();
                autenticazione.executeSingle(ir);
                // Code 1 marks success. The method contains no await, so it runs synchronously on
                // the caller's thread and the task is already complete when it is returned.
                return new RequestResult(1, "Autenticazione avvenuta con successo");
            }
            catch (Exception ex)
            {
                // Any exception becomes code -1 with the exception message as text. Callers
                // therefore always receive a result object, never a faulted task.
                return new RequestResult(-1, ex.Message.ToString());
            }
        }

        /// <summary>
        /// GET Validazione Armatore
        /// </summary>
        /// <param name="chiaveSw"></param>
        /// <returns></returns>
        public async Task<RequestResult> ValidazioneArmatore(string chiaveSw)
        {
            try
            {
                DL_MV2J_VALIDAZIONE validazione = new DL_MV2J_VALIDAZIONE();
                // Success depends only on executeSingle(chiaveSw) returning without an exception.
                // Nothing it loads is checked.
                validazione.executeSingle(chiaveSw);
                return new RequestResult(1, "Validazione avvenuta con successo");
            }
            catch (Exception ex)
            {
                // Same failure shape as the other methods here: code -1 and the exception message.
                return new RequestResult(-1, ex.Message.ToString());
            }
        }

        /// <summary>
        /// GET Altre informazioni usate per verificare lo status armatore
        /// </summary>
        /// <returns></returns>
        public async Task<RequestResult> VerificaAbilitazioneInsGdbPregressi()
        {
            try
            {
                // The answer is a flag string built one character at a time. It starts with a
                // fixed "0" and gains one digit per suspension bound.
                string result = "0";
                DL_MV2J_PARAMETRI_AUTENTICATORE parAut = new DL_MV2J_PARAMETRI_AUTENTICATORE();
                parAut.executeSingle();

                // A start-of-suspension value that is not null appends "1"; a null one appends
                // "0".
                if (parAut.datSospensioneDa != null)
                {
                        result += "1";
                    }
                else
                    result += "0";

                // The end-of-suspension bound is handled the same way. Example: start set and end
                // null gives "010"; both null gives "000"; both set gives "011".
                if (parAut.datSospensioneA != null)
                        result += "1";
                else
                    result += "0";

                // The three-character string goes back through the text-only constructor.
                return new RequestResult(result);
            }
            catch (Exception ex)
            {
                return new RequestResult(-1, ex.Message.ToString());
            }
        }

        /// <summary>
        /// The result text is "0" or "1". It depends on test mode and on a deadline _wdt derived
        /// from the section type and the section time.
        /// </summary>
        public async Task<RequestResult> VerificaSovrapposizioneViaggio(string data_ora_sezione, string tipo_sezione)
        {
            try
            {
                string result = null;
                DL_MV2JVMOA dl_MV2JVMOA = new DL_MV2JVMOA();
                DL_MV2JMAR dl_MV2JMAR = new DL_MV2JMAR();

                // _wdt and t1 start at the current local time, but every switch branch assigns
                // _wdt, so the starting value never reaches the comparison.
                DateTime _wdt = DateTime.Now;
                DateTime t1 = DateTime.Now;
                    switch (tipo_sezione)
                    {
                        // T0 ignores data_ora_sezione. The deadline is 10:00 tomorrow, built from
                        // today's date at midnight plus one day and ten hours.
                        case "T0":
                            t1 = DateTime.Today.Date;
                            _wdt = t1.AddDays(1).AddHours(10);
                            break;
                        // S1, V1 and V0 parse the given section time and allow ten days after it.
                        case "S1":
                        case "V1":
                        case "V0":
                            // DateTime.Parse reads the text with the current culture. Text it
                            // cannot read throws, and the method ends in the -1 result.
                            t1 = DateTime.Parse(data_ora_sezione);
                            _wdt = t1.AddDays(10);
                            break;
                        // Any other type, including an empty string, takes the parsed section time
                        // itself as the deadline.
                        default:
                            _wdt = DateTime.Parse(data_ora_sezione);
                            break;
                    }
                    // Outside test mode the answer is always "0". In test mode it is "0" once UTC
                    // plus one hour and one minute is past _wdt, and "1" before that. Example: S1
                    // with a section three days old gives a _wdt seven days ahead, so test mode
                    // returns "1".
                    result = ((DateTime.UtcNow.AddHours(1).AddMinutes(1) > _wdt && App.GB.Testmode == true) || App.GB.Testmode == false) ? "0" : "1";
                return new RequestResult(result);
            }
            catch (Exception ex)
            {
                return new RequestResult(-1, ex.Message.ToString());
            }
        }

        /// <summary>
        /// GET la data di ripristino del titolo abilitativo dopo una sospensione
        /// </summary>
        /// <returns></returns>
        public async Task<RequestResult> VerificaResiduoTitoloAbilitativo(bool testServer = false)
        {
            try
            {
                DL_MV2J_PARAMETRI_AUTENTICATORE parAut = new DL_MV2J_PARAMETRI_AUTENTICATORE();
                // The parameters are loaded, but none of their fields is read. Only an exception
                // from loading changes the outcome.
                parAut.executeSingle();

                // On success the result text is empty; the testServer argument does not affect it.
                return new RequestResult("");
            }
            catch (Exception ex)
            {
                return new RequestResult(-1, ex.Message.ToString());
            }
        }

        public async Task<RequestResult> VerificaAbilitazioneTonnoRosso()
        {
            try
            {
                string result = "0";
                DL_MV2JMAR dl_MV2JMAR = new DL_MV2JMAR();
                // The data layer's text is taken as the answer for bluefin tuna enablement.
                string r = dl_MV2JMAR.selectAbilitazioneTonnoRosso();

                // Empty text becomes "0"; any other text is passed through unchanged.
                result = r.ToString() == "" ? "0" : r.ToString();

                return new RequestResult(result);
            }
            catch (Exception ex)
            {
                return new RequestResult(-1, ex.Message.ToString());
            }
        }


        public async Task<RequestResult> VerificaAbilitazioneEntrataUscita()
        {
            try
            {
                string result = "0";
                DL_MV2J_PARAMETRI_AUTENTICATORE parAut = new DL_MV2J_PARAMETRI_AUTENTICATORE();
                parAut.executeSingle();

                // Gives a two-character answer: a fixed leading "0", then "1" only when
                // flgAttivitaEntrataUscita is exactly "S". Any other value, including lower-case
                // "s" or null, yields "00".
                result += parAut.flgAttivitaEntrataUscita == "S" ? "1" : "0";

                return new RequestResult(result);
            }
            catch (Exception ex)
            {
                return new RequestResult(-1, ex.Message.ToString());
            }
        }

        public async Task<RequestResult> VerificaAbilitazioneTrapLine()
        {
            try
            {
                string result = "0";
                DL_MV2J_PARAMETRI_AUTENTICATORE parAut = new DL_MV2J_PARAMETRI_AUTENTICATORE();
                parAut.executeSingle();

                // Same two-character scheme for flgAttivitaTrapLine: "01" when the flag is exactly
                // "S", otherwise "00".
                result += parAut.flgAttivitaTrapLine == "S" ? "1" : "0";

                return new RequestResult(result);
            }
            catch (Exception ex)
            {
                return new RequestResult(-1, ex.Message.ToString());
            }
        }

        /// <summary>
        /// GET Versioni DB Attivi su Server Cloud
        /// </summary>
        /// <returns></returns>
        public async Task<RequestResult> VerificaVersioniDB(List<DL_MV2J_DB_VERSIONI.ListaDB> listaDB)
        {
            try
            {
                // Picks the site letter from the first true flag, in the order isGiannutri,
                // isGargano, isGenova, isTivoli, isSan, giving "S", "N", "G", "T" or "E"; with
                // none true it is empty. Example: isGargano and isTivoli both true yields "N",
                // because the earlier test wins.
                string _isGiannutri = (bool)App.GB.isGiannutri == true ? "S" :
                                                                     (bool)App.GB.isGargano == true ? "N" :
                                                                     (bool)App.GB.isGenova == true ? "G" :
                                                                     (bool)App.GB.isTivoli == true ? "T" :
                                                                     (bool)App.GB.isSan == true ? "E" : "";

                // These values are read once, so every database in listaDB is sent the same access
                // date, app version, vessel code, GDB code and registration id. For the
                // isGiannutri entry, initGiannutri being true forces "S" whatever the cascade
                // above produced. The GDBpregressi bounds are always empty strings.
                var values = new Dictionary<string, string>
                {
                    { "ultimoAccesso", new RECORD_PESCA().getFirstDateRECORD_PESCA() },
                    { "versioneAttuale", Util.getFileVersion() },
                    { "cfPeschereccio", App.GB.cf_peschereccio },
                    { "codiceGDB", App.GB.codiceGDB },
                    { "GDBpregressi_da", "" },
                    { "GDBpregressi_a", "" },
                    { "gdbAttivo", (bool)App.GB.gdbAttivo == true ? "S" : "N" },
                    { "isGiannutri", (bool)App.GB.initGiannutri == true ? "S" : _isGiannutri },
                    { "registrationIdCloud", new DL_MV2J_CONFIGURAZIONE().selectValue("registrationIdCloud") },
                };

                // One version check is made per database entry. An empty list sends nothing and
                // still returns the success text.
                for (int i = 0; i < listaDB.Count; i++)
                {
                    // Joins nine fields with '#': access date, app version, database id, database
                    // version, vessel code, GDB code, active flag, current local time in the
                    // sortable yyyy-MM-ddTHH:mm:ss form, and registration id. DateTime.Now is read
                    // on each pass, so the entries can differ in that field.
                    string msg = string.Format("{0}#{1}#{2}#{3}#{4}#{5}#{6}#{7:s}#{8}",
                                                values["ultimoAccesso"],
                                                values["versioneAttuale"],
                                                listaDB[i].iddb,
                                                listaDB[i].versione.ToString(),
                                                values["cfPeschereccio"],
                                                values["codiceGDB"],
                                                values["gdbAttivo"],
                                                DateTime.Now,
                                                values["registrationIdCloud"]);

                    // The joined message is encoded as UTF-8 bytes and then as Base64 text.
                    byte[] textoBytes = Encoding.UTF8.GetBytes(msg);
                    string base64 = Convert.ToBase64String(textoBytes);

                    // The Base64 text is passed with its characters in reverse order; for example
                    // "ABCD" would be sent as "DCBA". The site letter and the two pregressi bounds
                    // travel as separate arguments, outside the encoded message.
                    App.ManagerApi.CheckVersion(values["isGiannutri"],
                                                values["GDBpregressi_da"],
                                                values["GDBpregressi_a"],
                                                listaDB[i].iddb,
                                                new string(base64.Reverse().ToArray()));
                }

                // This is reached once every entry has been passed on. The text does not reflect
                // anything CheckVersion reported.
                return new RequestResult("OK: RECORD INVIATO");
            }
            catch (Exception ex)
            {
                return new RequestResult(-1, ex.Message.ToString());
            }

        }

        public async Task<RequestResult> NotificaPartenzaInDeroga()
        {
            try
            {
                // Returns the fixed text "OK" without reading or sending anything.
                return new RequestResult("OK");
            }
            catch (Exception ex)
            {
                return new RequestResult(-1, ex.Message.ToString());
            }
        }

        /// <summary>
        /// GET Verifica se il GDB è presente nella WhiteList
        /// </summary>
        /// <returns></returns>
        public async Task<RequestResult> VerificaWhiteList()
        {
            try
            {
                DL_MV2J_PARAMETRI_AUTENTICATORE parAut = new DL_MV2J_PARAMETRI_AUTENTICATORE();
                // Loads the authenticator parameters, whose inWhitelist field decides the answer.
                parAut.executeSingle();

                // Only the exact value "S" counts as listed. Anything else, null included, answers
                // "NO".
                if (parAut.inWhitelist == "S")
                    return new RequestResult("OK");
                else
                    return new RequestResult("NO");
            }
            catch (Exception ex)
            {
                return new RequestResult(-1, ex.Message.ToString());
            }
        }

        public async Task<RequestResult> VerificaAvvio()
        {
            try
            {
                // Returns a fixed text without reading any state.
                return new RequestResult("SIG!");
            }
            catch (Exception ex)
            {
                return new RequestResult(-1, ex.Message.ToString());
            }
        }


        public async Task<RequestResult> AggiornaPorti(BackgroundWorker bgw, string codicePaese)
        {
            try
            {
                int i = 0;

                // Progress jumps straight from 0 to 100. ReportProgress throws
                // InvalidOperationException when the worker does not have WorkerReportsProgress
                // set; the catch turns that into -1.
                bgw.ReportProgress(i);

                bgw.ReportProgress(100);

                return new RequestResult("OK");
            }
            catch (Exception ex)
            {
                return new RequestResult(-1, ex.Message.ToString());
            }
        }


        public async Task<RequestResult> AggiornaCampionamentoSforzo()
        {
            try
            {
                DL_MV2JDGEA dl_dgea = new DL_MV2JDGEA();

                // Code 0 is returned together with a fixed text. Only an exception while
                // constructing DL_MV2JDGEA can produce -1 here.
                return new RequestResult(0, "High-Five! OK");
            }
            catch (Exception ex)
            {
                return new RequestResult(-1, ex.Message.ToString());
            }
            }

        public async Task<RequestResult> AggiornaAttrezzi(BackgroundWorker bgw)
        {
            try
            {
                // Progress goes 0, then 5 after the download, then 90 and 100 around the clone
                // rebuild. The same ReportProgress rule about WorkerReportsProgress applies.
                bgw.ReportProgress(0);

                DL_MV2JDGEA dl_dgea = new DL_MV2JDGEA();
                
                RequestResult resultAggiornamenti = new RequestResult();

                // The request is sent with patternRicercaCodice set. The vessel code goes to Get
                // as a named argument.
                var data = new MV2JDGEA_REQUEST()
                {
                    patternRicercaCodice = "SIG"
                };

                var raw_result = await data.Get(cf_peschereccio: App.GB.cf_peschereccio);

                int i = 5;

                bgw.ReportProgress(i);

                // A null reply skips every table change, yet the method still returns the same
                // text as a full update.
                if (raw_result != null)
                {
                    DataSet respDataSet = new DataSet();
                    List<Attrezzo> attrezzi = new List<Attrezzo>();

                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(raw_result);
                    // problemi is looked up by an absolute path from the root. If any step of
                    // schemeResponse/listaDaInserire/problemi is absent, SelectSingleNode returns
                    // null and reading ChildNodes throws into the catch.
                    XmlNode problemiNode = doc.SelectSingleNode("schemeResponse/listaDaInserire/problemi");
                    foreach (XmlNode problemNode in problemiNode.ChildNodes)
                    {
                        // Each child of problemi becomes one fresh Attrezzo. The Attrezzo objects
                        // are gathered in the list in reply order.
                        Attrezzo attrezzo = new Attrezzo();
                        foreach (XmlNode itemNode in problemNode.ChildNodes)
                        {

                            // problemNode[name] returns the first child with that name. Two
                            // sub-elements sharing a name both receive the first one's text.
                            string val = problemNode[itemNode.Name].InnerText;
                            // Each sub-element is copied by reflection into the public instance
                            // property with exactly the same, case-sensitive name. A name with no
                            // such property makes GetProperty return null and SetValue throw. A
                            // property that is not a string makes SetValue throw
                            // ArgumentException. Either way the catch runs.
                            var property = (typeof(Attrezzo)).GetProperty(itemNode.Name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                            property.SetValue(attrezzo, val, null);
                        }
                        attrezzi.Add(attrezzo);
                    }

                    // The stored-procedure update runs first. The clone rebuild happens only when
                    // it answers exactly "OK".
                    var update = dl_dgea.updateStoredprocedure(true, respDataSet);

                    if (update == "OK")
                    {
                        var dtPrevioClone = new DataSet();
                        var dtPrevioAttAge = new DataSet();

                        // The current DGEA rows, and the vessel's ATT2 rows below, are read into
                        // data sets before the clone is deleted.
                        dtPrevioClone = dl_dgea.selectAll(new DL_MV2JDGEA());

                        DL_MV2JATT2 att2_old = new DL_MV2JATT2();
                        dtPrevioAttAge = att2_old.selectAll(App.GB.cf_peschereccio);

                        // deleteDataClone runs before insertClone so the clone is rebuilt from
                        // scratch. The text insertClone returns is not checked.
                        dl_dgea.deleteDataClone();

                        bgw.ReportProgress(90);

                        string insert = dl_dgea.insertClone();

                        bgw.ReportProgress(100);
                    }

                    // The same text is returned whether or not the stored procedure answered "OK".
                    return new RequestResult("OK: TABELLA ATTREZZI AGGIORNATA");
                }
                else
                    return new RequestResult("OK: TABELLA ATTREZZI AGGIORNATA");
            }
            catch (Exception ex)
            {
                RequestResult r = new RequestResult();
                // The failure code is a minus sign followed by ex.ToString(), so it carries the
                // exception type, message and stack trace. The description field holds just the
                // message.
                r.code = "-" + ex;
                r.description = ex.Message;
                return r;
            }
        }

        // ---- from Api.AggiornaGsaCampagneSforzo.cs: MV_API_AGGIORNA_JFO_TONNO_ROSSO (DL_Dati, Calcola, DialogBox, LogDB,
        //      App.GB.API_AGGIORNA_JFO_TONNO_ROSSO). JFO list: DownloadUpdateJfoTonnoRosso (Api.DownloadJfoTonnoRossoPaesi).
        /// <summary>
        /// Fetches bluefin tuna authorisations, sending the locally stored version. Each element is
        /// written as soon as it is read, then the stored effort-zone snapshots are rechecked.
        /// </summary>
        public async Task<RequestResult> MV_API_AGGIORNA_JFO_TONNO_ROSSO(BackgroundWorker bgw)
        {
            RequestResult result, rr;
            // result starts as a success; rr receives the raw SOAP reply.
            result = new RequestResult { ResultString = "", Ex = null, Error = false };
            try
            {
                var loc = new DL_MV2J_JFO_TONNO_ROSSO();
                var ListaDB = new DL_MV2J_JFO_TONNO_ROSSO.ListaDB();
                // Only the locally stored version is sent, as a parameter named versione.
                var versione = loc.getVersione();
                var parametri = new { versione };
                var req = new Request();
                rr = await req.SoapRequest(App.GB.url, App.GB.API_AGGIORNA_JFO_TONNO_ROSSO, parametri, TimeSpan.FromMilliseconds(App.GB.requestTimeout));
                // A transport failure restores the arrow cursor and returns at once, before any
                // table is touched.
                if (rr.Error)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    result.ResultString = $"Errore nell'aggiornamento delle JFO, controllare che sia presente la connessione Internet.\n({rr.ResultString})";
                    result.Error = true;
                    return result;
                }

                var AGGIORNA_JFO_TONNO_ROSSO = new XmlDocument();
                AGGIORNA_JFO_TONNO_ROSSO.LoadXml(rr.ResultString);
                // Error is preset, so a reply with no esito node is reported as a server error. An
                // esito of "ok" clears the flag.
                result.Error = true;
                result.ResultString = "Errore dal Server, riprovare successivamente.";
                foreach (XmlNode node in AGGIORNA_JFO_TONNO_ROSSO.DocumentElement.ChildNodes)
                {
                    if (node.Name.Equals("esito"))
                    {
                        // Any esito other than "ok" stops the loop, and nothing after it is read.
                        // Nodes are handled in document order, so elements that came before it
                        // have already been written.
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
                        // A non-empty versione_db is parsed into ListaDB.VERSION, and int.Parse
                        // throws on non-numeric text. An empty one falls through the remaining
                        // name checks without effect.
                        if (!string.IsNullOrEmpty(node.InnerText))
                        {
                            ListaDB.VERSION = int.Parse(node.InnerText);
                            continue;
                        }
                    }

                    // ListaDB is a single object for the whole reply. Each element overwrites only
                    // the fields it carries; the others keep the values set by earlier elements.
                    if (node.Name.Equals("elemento_db"))
                    {
                        foreach (XmlNode elem in node.SelectNodes("mare"))
                        {
                            // Text is split on ';'. Example: "12;X" sets numero to 12 and mare to
                            // "X". With fewer than two parts, list[1] throws and the catch ends
                            // the update.
                            var list = elem.InnerText.Split(';').ToList();
                            ListaDB.numero = int.Parse(list[0]);
                            ListaDB.mare = list[1];
                        }

                        foreach (XmlNode elem in node.SelectNodes("attrezzo"))
                        {
                            var list = elem.InnerText.Split(';').ToList();
                            // attrezzoA keeps the raw first part, and attrezzo receives what
                            // Calcola.DesAttrezzoA returns for it.
                            ListaDB.attrezzoA = list[0];
                            ListaDB.attrezzo = Calcola.DesAttrezzoA(list[0]);
                        }

                        foreach (XmlNode elem in node.SelectNodes("da_determinazione"))
                        {
                            var list = elem.InnerText.Split(';').ToList();
                            // Both determination dates go through DateTime.Parse with the current
                            // culture. Each one's number is the second part after ';'.
                            ListaDB.da_determinazione = DateTime.Parse(list[0]);
                            ListaDB.numero_determinazione = list[1];
                        }

                        foreach (XmlNode elem in node.SelectNodes("a_determinazione"))
                        {
                            var list = elem.InnerText.Split(';').ToList();
                            ListaDB.a_determinazione = DateTime.Parse(list[0]);
                            ListaDB.numero_determinazione_f = list[1];
                        }

                        // Each element is written as soon as its fields are set, before the next
                        // node is read.
                        loc.inserisciJfo(ListaDB);

                        //- controllo se ricalcolare la zona di Sforzo
                        var dl = new DL_Dati();
                        // The snapshot query and the recheck below run again after every inserted
                        // element. A reply with three elements therefore rechecks all snapshots
                        // three times.
                        var ds = dl.getZonaSforzoQuery();
                        if (ds != null)
                        {
                            foreach (var item in ds)
                            {
                                // Each snapshot's vessel and date are checked again, using the JFO
                                // data written so far.
                                var es = Calcola.EsistePermesso("JFO", item.imbarcazione, item.dataC);
                                // A null result shows a warning dialog and leaves that snapshot
                                // unchanged. The dialog can appear once per snapshot for every
                                // element.
                                if (es == null)
                                {
                                    DialogBox.ShowWarning("Errore", $"Errore nel riscalcolo delle zone di Sforzo.");
                                    continue;
                                }

                                // Now permitted. A snapshot not yet at "1" has its zone ribbons
                                // deleted, its permission and effort zone rewritten, and its
                                // recalculation date stamped, and a log entry is made. A snapshot
                                // already at "1" only gets the date stamped.
                                if (es.PERM == "1")
                                {
                                    if (item.permesso != "1")
                                    {
                                        //- esistono jfo, cancello nastri e vari
                                        dl.deleteNastroZoneByID(item.id);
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
                                    // No longer permitted. A snapshot still at "1" is reset in the
                                    // same three steps and logged. One that was not "1" is left as
                                    // it is, date included.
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

                // The normal path resets the cursor here; each early exit and the catch reset it
                // as well.
                Mouse.OverrideCursor = Cursors.Arrow;
                // An error result returns here. Success falls through to the shared return at the
                // end.
                if (result.Error)
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                // Parse and data errors end here with the message appended. Rows written before
                // the exception stay in the tables.
                result.ResultString = $"Errore durante il recupero dei dati, provare successivamente.\n\n({ex.Message})";
                result.Error = true;
            }

            return result;
        }

        // ---- from Api.DownloadJfoTonnoRossoPaesi.cs: DownloadUpdateCFGlobale (App.GB.API_AGGIORNA_CF,
        //      App.GB.versioneGLOBALE_CARICAMENTI_FAO, Fattore.FA_*, an 8-argument DL_MV2J_CF.insert).
        //      Conversion factors: aggiornaDBfattorePesoVivo (Api.AggiornaPortiFattorePesoVivo).
        public async Task<elneTo.core.Request.RequestResult> DownloadUpdateCFGlobale(BackgroundWorker bgw)
        {            
            // r is the result handed back, and r1 holds the raw SOAP reply.
            var r = new core.Request.RequestResult();
            var r1 = new core.Request.RequestResult();

            r.ResultString = "";
            r.Ex = null;
            r.Error = false;

            // The wait cursor is set before the request and put back to the arrow on every way
            // out.
            Mouse.OverrideCursor = Cursors.Wait;

            bgw.ReportProgress(0, "Connessione in corso, attendere...");            

            try
            {
                DL_MV2J_CF mv2j_cf = new DL_MV2J_CF();
                DL_MV2J_DB_VERSIONI mv2j_DB_VERSIONI = new DL_MV2J_DB_VERSIONI();
                int num_versione = 0;

                dynamic req = new m();

                elneTo.core.Request Req = new elneTo.core.Request();

                r1 = await Req.SoapRequest(App.GB.url, App.GB.API_AGGIORNA_CF, req, TimeSpan.FromMilliseconds((int)App.GB.requestTimeout));

                if (r1.Error)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    r.ResultString = "Errore durante l'aggiornamento dei Caricamenti FAO, controllare la connessione di rete.\n(" + r1.ResultString + ")";
                    r.Error = true;

                    return r;
                }

                XmlDocument xmlDoc = new XmlDocument();

                xmlDoc.LoadXml(r1.ResultString);

                // Error is preset, so a reply with no esito node is reported as a server error.
                r.Error = true;
                r.ResultString = "Errore dal Server, riprovare successivamente.";

                // A single Fattore is used for every element. A sub-element missing from one
                // element keeps the previous element's value in that element's insert.
                Fattore fattore = new Fattore();                
                
                foreach (XmlNode childrenNode in xmlDoc.DocumentElement.ChildNodes)
                {
                    if (childrenNode.Name.Equals("esito"))
                    {
                        // Two esito texts count as success: "ok" and "Dati non trovati". Any other
                        // text becomes the result string unchanged, without the "Errore dal
                        // Server" prefix the other updates use.
                        if ((childrenNode.InnerText != "ok") && (childrenNode.InnerText != "Dati non trovati"))
                        {
                            r.ResultString = childrenNode.InnerText;
                            r.Error = true;

                            break;
                        }

                        r.Error = false;
                        r.ResultString = "";

                        // The table is cleared as soon as success is read. A true return from
                        // delete() is taken as a failure and stops the loop before any insert.
                        if (mv2j_cf.delete())
                        {
                            r.ResultString = "Errore cancellazione Caricamenti FAO.";
                            r.Error = true;

                            break;
                        }
                    }
                    
                    // num_versione keeps the last non-empty versione_db. With none it stays 0, and
                    // 0 is what gets saved as the version.
                    if (childrenNode.Name.Equals("versione_db"))
                    {   
                        if (!string.IsNullOrEmpty(childrenNode.InnerText))
                            num_versione = int.Parse(childrenNode.InnerText);
                    }

                    if (childrenNode.Name.Equals("elemento_db"))
                    {
                        // Children are matched by exact, case-sensitive name, and unknown children
                        // are ignored.
                        foreach (XmlNode childrenNode1 in childrenNode.ChildNodes)
                        {
                            if (childrenNode1.Name == "id")
                                fattore.FA_ID1 = childrenNode1.InnerText;

                            if (childrenNode1.Name == "cod_sigla")
                                fattore.FA_CODSIGLA = childrenNode1.InnerText;

                            if (childrenNode1.Name == "anno")
                                fattore.FA_ANNO = childrenNode1.InnerText;

                            if (childrenNode1.Name == "cod_paese")
                                fattore.FA_CODPAESE = childrenNode1.InnerText;

                            if (childrenNode1.Name == "divisioni")
                                fattore.FA_DIVISIONI = childrenNode1.InnerText;

                            if (childrenNode1.Name == "attrezzatura_id")
                                fattore.FA_ATTREZZID1 = childrenNode1.InnerText;

                            if (childrenNode1.Name == "tipo_area_id")
                                fattore.FA_TIPOAREA = childrenNode1.InnerText;

                            if (childrenNode1.Name == "data_campagna")
                                fattore.FA_DATACAMPAGNA = childrenNode1.InnerText;
                        }

                        // Each element is inserted as soon as its children are read, so rows
                        // written before a later exception remain.
                        mv2j_cf.insert(fattore.FA_ID1, fattore.FA_CODSIGLA, fattore.FA_ANNO, fattore.FA_CODPAESE, fattore.FA_DIVISIONI,
                                        fattore.FA_ATTREZZID1, fattore.FA_TIPOAREA, fattore.FA_DATACAMPAGNA);
                    }
                }

                Mouse.OverrideCursor = Cursors.Arrow;
                // "Completato" is reported even when an error stopped the loop; callers must check
                // r.Error.
                bgw.ReportProgress(0, "Completato");

                if (!r.Error)
                {
                    r.ResultString = "";

                    // The version row is written only when no error remains. It is inserted when
                    // selectID finds no id for the key and updated otherwise, with the flag text
                    // "False".
                    string id_versione = mv2j_DB_VERSIONI.selectID(App.GB.versioneGLOBALE_CARICAMENTI_FAO);
                    
                    if (string.IsNullOrEmpty(id_versione))
                        mv2j_DB_VERSIONI.insert(App.GB.versioneGLOBALE_CARICAMENTI_FAO, num_versione, false.ToString());
                    else
                        mv2j_DB_VERSIONI.update(App.GB.versioneGLOBALE_CARICAMENTI_FAO, num_versione, false.ToString());

                    
                    bgw.ReportProgress(0, "Caricamenti FAO Completato");
                }
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                // The exception message is appended to the network hint. Rows inserted before the
                // exception stay in the table.
                r.ResultString = "Errore durante l'aggiornamento dei Caricamenti FAO, verificare la connessione di rete.\n\n(" + ex.Message + ")";
                r.Error = true;
            }

            return r;
            
        }

        // ---- from Api.AggiornaPortiFattorePesoVivo.cs: aggiornaDBrimorchiatori (DL_MV2J_RIMORCHIATORI.deleteRimorchiatori /
        //      insertRimorchiatori, App.GB.aggiornaDBrimorchiatori). Tugs: WebinfoRimorchiatori (Api.WebinfoRimorchiatoriSpecie).
        #region Aggiorna Dati DB Rimorchiatori
        public async Task<Request.RequestResult> aggiornaDBrimorchiatori(System.ComponentModel.BackgroundWorker bgw) {
            // rr is the result handed back and starts as a success.
            var rr = new Request.RequestResult();
            rr.ResultString = "";
            rr.Ex = null;
            rr.Error = false;

            Mouse.OverrideCursor = Cursors.Wait;
            bgw.ReportProgress(0, "Connessione in corso, attendere...");

            try {
                var dl_MV2J_RIMORCHIATORI = new DL_MV2J_RIMORCHIATORI();
                DL_MV2J_RIMORCHIATORI.ListaDB ld = new DL_MV2J_RIMORCHIATORI.ListaDB();

                int versioneOnline = 0;

                // The request carries no parameters, only an empty anonymous object.
                dynamic parameters = new {};
                Request r = new Request();
                Request.RequestResult result = await r.SoapRequest(App.GB.url, App.GB.API_AGGIORNA_RIMORCHIATORI, parameters, System.TimeSpan.FromMilliseconds(App.GB.requestTimeout));
                // A transport failure restores the cursor and returns with the service text in
                // parentheses.
                if (result.Error) {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    rr.ResultString = "Errore durante l'aggiornamento degli Rimorchiatori. Controllare la connessione di rete.\n(" + result.ResultString + ")";
                    rr.Error = true;

                    return (Request.RequestResult)rr;
                } else {
                    var xmlDoc = new System.Xml.XmlDocument();
                    xmlDoc.LoadXml(result.ResultString);
                    // Error is preset, so a reply without esito is reported as a server error.
                    rr.Error = true;
                    rr.ResultString = "Errore dal Server, riprovare successivamente.";

                    //cicla su tutti i nodi:
                    foreach (System.Xml.XmlNode xmlNode in xmlDoc.DocumentElement.ChildNodes) {
                        if (xmlNode.Name.Equals("esito")) {
                            // A non-ok esito returns at once with the server's text.
                            if (xmlNode.InnerText != "ok") {

                                Mouse.OverrideCursor = Cursors.Arrow;
                                rr.ResultString = "Errore dal Server: " + xmlNode.InnerText;
                                rr.Error = true;

                                return (Request.RequestResult)rr;

                            } else {
                                // On "ok" the tugs table is emptied before any element is read, so
                                // the reply replaces every stored row.
                                rr.Error = false;
                                rr.ResultString = "";
                                //effettua una cancellazione dei dati per una riscrittura EX_NOVO
                                if (dl_MV2J_RIMORCHIATORI.deleteRimorchiatori())
                                    return (Request.RequestResult)rr;
                            }
                        }
                        // versioneOnline keeps the last non-empty versione_db and is saved only
                        // after a clean run; with none it is saved as 0.
                        if (xmlNode.Name.Equals("versione_db")) {
                            //recupero della versione e la salvo per poi salvarla alla fine
                            // dell'aggiornamento se tutto è andato bene

                            if (!string.IsNullOrEmpty(xmlNode.InnerText))
                                versioneOnline = int.Parse(xmlNode.InnerText);
                        }
                        if (xmlNode.Name.Equals("elemento_db")) {
                            // All ten fields start empty for each element, so a sub-element
                            // missing from the reply is inserted as an empty string and no value
                            // leaks from the previous element.
                            string codice = "", codice_paese="", descrizione="", bandiera="", imo="", callsign="",
                                signa="", tipo="", note="", fine_validita="";
                            // Matching is by exact, case-sensitive name; any other child is
                            // ignored.
                            foreach (System.Xml.XmlNode node in xmlNode.ChildNodes) {
                                if (node.Name == "codice") codice = node.InnerText;
                                if (node.Name == "codice_paese") codice_paese = node.InnerText;
                                if (node.Name == "descrizione") descrizione = node.InnerText;
                                if (node.Name == "bandiera") bandiera = node.InnerText;
                                if (node.Name == "imo") imo = node.InnerText;
                                if (node.Name == "callsign") callsign = node.InnerText;
                                if (node.Name == "signa") signa = node.InnerText;
                                if (node.Name == "tipo") tipo = node.InnerText;
                                if (node.Name == "note") note = node.InnerText;
                                if (node.Name == "fine_validita") fine_validita = node.InnerText;
                            }
                            bgw.ReportProgress(0, "Aggiorna Rimorchiatori " + descrizione);

                            // Each tug is inserted as soon as its element is read.
                            dl_MV2J_RIMORCHIATORI.insertRimorchiatori(codice, codice_paese, descrizione, bandiera, imo, callsign,
                                signa, tipo, note, fine_validita);

                            bgw.ReportProgress(0, "Aggiorna Rimorchiatori " + descrizione);
                        }
                    }
                    Mouse.OverrideCursor = Cursors.Arrow;


                    // An error here means no esito reported "ok". The version is then not saved
                    // and the update flag stays set.
                    if (rr.Error) {
                        return rr;
                    } else {
                        //se tutto è ok arriva a questo punto
                        //salvo la versione e aggiorno l'app
                        bgw.ReportProgress(0, "Aggiorna versioni, attendere...");
                        var dl_dbv = new DL_MV2J_DB_VERSIONI();
                        string nomeDb = "RIMORCHIATORI";
                        // The version row for "RIMORCHIATORI" is inserted when selectID finds no
                        // id, otherwise updated, with the flag text "False".
                        String dbExist = dl_dbv.selectID(nomeDb);
                        if (String.IsNullOrEmpty(dbExist))
                            dl_dbv.insert(nomeDb, versioneOnline, "False");
                        else
                            dl_dbv.update(nomeDb, versioneOnline, "False");

                        // The update flag is cleared only after the version row is saved.
                        App.GB.aggiornaDBrimorchiatori = false;

                        bgw.ReportProgress(0, "Completato");
                    }

                    dl_MV2J_RIMORCHIATORI = null;
                    ld = null;
                    parameters = null;
                    r = null;
                }
            } catch(Exception ex) {
                // The catch shows its own message box and sets Error, but ResultString stays
                // empty. Callers learn of the failure only through Error.
                Mouse.OverrideCursor = Cursors.Arrow;
                MessageBoxEx.Show("Errore durante il recupero dei dati, provare successivamente.\n\n(" + ex.Message + ")", "Recupero Dati Rimorchiatori", MessageBoxButton.OK, MessageBoxImage.Hand, System.Windows.TextAlignment.Justify);
                rr.Error = true;
            }
            return (Request.RequestResult)rr;
        }
       #endregion

        // ---- from Api.WebinfoRimorchiatoriSpecie.cs: WebinfoSpecieScienza (App.GB.API_AGGIORNA_SENSITIVITY, MatrixClient,
        //      SpecieScienza, DL_MV2JSPECSENS.deleteSpecieScienza / inserisciCodiceSpecSens).
        //      Sensitive species: aggiornaDBspecieSensibili (Api.AggiornaSpecieSensibiliZoneDiSforzo).
        /// <summary>
        /// Funzione che recupera le specie scienza
        /// </summary>
        /// <param name="bgw"></param>
        /// <returns></returns>
        public async Task<Request.RequestResult> WebinfoSpecieScienza(System.ComponentModel.BackgroundWorker bgw) {
            // returnVal is the result handed back; requestResult receives the raw reply.
            Request.RequestResult returnVal = new Request.RequestResult();
            returnVal.ResultString = "";
            returnVal.Ex = null;
            returnVal.Error = false;

            Request.RequestResult requestResult = new Request.RequestResult();
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            bgw.ReportProgress(0, "Connessione in corso, attendere...");
            try {
                DL_MV2JSPECSENS dL_MV2JSPECSENS = new DL_MV2JSPECSENS();
                DL_MV2J_DB_VERSIONI dL_MV2J_DB_VERSIONI = new DL_MV2J_DB_VERSIONI();

                Int32 versioneDati = 0;

                dynamic sens = new MatrixClient.M_API_AGGIORNA_SENSITIVITY();
                Request requestBase = new Request();
                requestResult = await requestBase.SoapRequest(App.GB.url, App.GB.API_AGGIORNA_SENSITIVITY, sens, TimeSpan.FromMilliseconds(App.GB.requestTimeout));

                // A transport failure restores the cursor and returns with the service text in
                // parentheses.
                if (requestResult.Error) {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    returnVal.ResultString = "Errore nell'aggiornamento delle Specie, controllare che sia presente la connessione Internet.\n(" + requestResult.ResultString + ")";
                    returnVal.Error = true;
                    return returnVal;
                }

                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(requestResult.ResultString);

                // totNodi counts every child of the root, esito and versione_db included, so
                // progress numbers are positions among all nodes. Example: esito, versione_db and
                // three elements give totNodi 5, and the first species shows as "3 di 5".
                Int32 totNodi = xDoc.DocumentElement.ChildNodes.Count;
                Int32 nodiArrivati = 0;

                // Error is preset, so a reply without esito is reported as a server error.
                returnVal.Error = true;
                returnVal.ResultString = "Errore dal Server, riprovare successivamente.";

                foreach (XmlNode x in xDoc.DocumentElement.ChildNodes) {
                    nodiArrivati++;
                    if (x.Name.Equals("esito")) {
                        // A non-ok esito stops the loop. Elements that came before it have already
                        // been inserted.
                        if (x.InnerText != "ok") {
                            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                            returnVal.ResultString = "Errore dal Server: " + x.InnerText;
                            returnVal.Error = true;
                            break;
                        }
                        // Old species are deleted as soon as "ok" is read. A true return from
                        // deleteSpecieScienza is taken as a failure: a message box is shown, Error
                        // is set while ResultString stays empty, and the loop stops.
                        returnVal.Error = false;
                        returnVal.ResultString = "";

                        //Cancello i vecchi dati
                        if (dL_MV2JSPECSENS.deleteSpecieScienza()) {
                            MessageBoxEx.Show("Impossibile aggiornare le specie scienza, riprovare successivamente.", "Aggiornamento Specie", MessageBoxButton.OK, MessageBoxImage.Hand);
                            returnVal.Error = true;
                            break;
                        }
                    }
                    if (x.Name.Equals("versione_db")) {
                        // Int32.Parse throws on non-numeric text, which leads to the catch.
                        if (!String.IsNullOrEmpty(x.InnerText)) versioneDati = Int32.Parse(x.InnerText);
                    }

                    if (x.Name.Equals("elemento_db")) {
                        // Each element gets a fresh SpecieScienza, so a field absent from one
                        // element keeps its default instead of the previous element's value.
                        SpecieScienza item = new SpecieScienza();

                        foreach (XmlNode p in x.ChildNodes) {
                            if (p.Name == "species_id") item.species_id = p.InnerText;
                            if (p.Name == "scientific_name") item.scientific_name = p.InnerText;
                            if (p.Name == "iccat_id") item.iccat_id = p.InnerText;
                            if (p.Name == "valid") item.valid = p.InnerText;
                            if (p.Name == "creation_time") item.creation_time = p.InnerText;
                        }

                        bgw.ReportProgress(0, "Aggiorna Specie " + nodiArrivati.ToString() + " di " + totNodi.ToString() + " (" + item.scientific_name + ")");
                        // Each species is written as soon as it is read.
                        dL_MV2JSPECSENS.inserisciCodiceSpecSens(item);
                    }
                }

                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                // "Completato" is reported before the error check, so it also appears on failure.
                bgw.ReportProgress(0, "Completato");

                if (returnVal.Error) {
                    return returnVal;
                }

                bgw.ReportProgress(0, "Aggiorna versioni, attendere...");
                // The version row for "SPECIESCIENZA" is inserted when selectID returns nothing,
                // otherwise updated.
                String versione = dL_MV2J_DB_VERSIONI.selectID("SPECIESCIENZA");

                if (String.IsNullOrEmpty(versione))
                    dL_MV2J_DB_VERSIONI.insert("SPECIESCIENZA", versioneDati, "False"); else
                    dL_MV2J_DB_VERSIONI.update("SPECIESCIENZA", versioneDati, "False");

                // The species update flag is cleared only on this success path.
                App.GB.aggiornaDBspecie = false;

                return returnVal;
            }
            catch (Exception ex) {
                Exception e = ex;
                // The catch informs the user itself and sets Error. ResultString keeps whatever it
                // held when the exception happened: empty, or the preset server-error text.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                MessageBoxEx.Show("Errore durante il recupero dei dati, provare successivamente.\n\n(" + e.Message + ")", "Aggiornamento Specie", MessageBoxButton.OK, MessageBoxImage.Hand);
                returnVal.Error = true;
            }

            // Only the catch reaches this point, because the success path returns earlier, after
            // saving the version.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            return returnVal;
        }

        // ---- from Api.AggiornaZone.cs: aggiornaFao (App.GB.API_AGGIORNA_CODICI_FAO, DL_MV2J_FAO.ListaFao fields
        //      the class does not have). FAO zones: AggiornaFAO (Api.AggiornaFaoGsa).
        /// <summary>
        /// Permette di aggiornare le infornazioni degli FAO dal server leggendole nell'xml ricevuto e salvandolo nella tabella LISTA_MV2J_FAO
        /// </summary>
        public async Task<Request.RequestResult> aggiornaFao(BackgroundWorker bgw)
        {
            // RequestRes is the result handed back and starts as a success.
            Request.RequestResult RequestRes = new Request.RequestResult();
            RequestRes.ResultString = "";
            RequestRes.Ex = null;
            RequestRes.Error = false;
            Mouse.OverrideCursor = Cursors.Wait;
            bgw.ReportProgress(0, "Connessione in corso, attendere...");


            try
            {
                DL_MV2J_FAO dl = new DL_MV2J_FAO();
                List<DL_MV2J_FAO.ListaFao> ListaFao = new List<DL_MV2J_FAO.ListaFao>();
                String code_fao = "";
                String code_unit_of_mes = "";
                String factor = "";
                string descr_it = "";
                string descr_us = "";
                string descr_es = "";
                string descr_de = "";
                string descr_fr = "";
                int versioneDBServer = 0;

                // The request sends App.GB.chiaveHd under the name chk, together with ir.
                dynamic objParams = new
                {
                    chk = App.GB.chiaveHd,
                    ir = App.GB.ir
                };

                Request req = new Request();
                Request.RequestResult result = await req.SoapRequest(App.GB.url, App.GB.API_AGGIORNA_CODICI_FAO, objParams, TimeSpan.FromMilliseconds(App.GB.requestTimeout));
                if (result.Error)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    RequestRes.ResultString = "Errore nell'aggiornamento dei FAO, controllare che sia presente la connessione Internet.\n(" + result.ResultString + ")";
                    RequestRes.Error = true;
                    // Awaiting Task.FromResult yields the same RequestRes object, just as a direct
                    // return would.
                    return await Task.FromResult(RequestRes);
                }

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(result.ResultString);
                // numRecord counts every child node, not just elements, and is used only in the
                // progress text.
                int numRecord = doc.DocumentElement.ChildNodes.Count;
                int counter = 0;
                // Error is preset, so a reply without esito reports a server error and nothing is
                // written.
                RequestRes.Error = true;
                RequestRes.ResultString = "Errore dal Server, riprovare successivamente.";

                /*Acquisisco tutti i dati relativi all'elemento XML e li salvo nella tabella DL_MV2J_FAO*/
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    counter++;
                    // Every field is reset at the start of each node. Each element starts empty,
                    // and non-element nodes show an empty description in the progress text.
                    code_fao = "";
                    code_unit_of_mes = "";
                    factor = "";
                    descr_it = "";
                    descr_us = "";
                    descr_es = "";
                    descr_de = "";
                    descr_fr = "";

                    if (node.Name.Equals("esito"))
                    {
                        // A non-ok esito stops the loop, and nothing gathered so far is written.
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

                            // The table is cleared when "ok" is read, but rows are written only
                            // after the loop. An exception between the two leaves the table empty.
                            // A true return from deleteFao is taken as a failure.
                            if (dl.deleteFao())
                            {
                                RequestRes.ResultString = "Impossibile aggiornare i FAO, riprovare successivamente.";
                                RequestRes.Error = true;
                                break;
                            }
                        }
                    }

                    if (node.Name.Equals("versione_db"))
                    {
                        // Int32.Parse throws on non-numeric text, which ends in the catch.
                        if (!string.IsNullOrEmpty(node.InnerText))
                            versioneDBServer = Int32.Parse(node.InnerText);
                    }

                    if (node.Name.Equals("elemento_db"))
                    {
                        foreach (XmlNode node_aggiorna in node.ChildNodes)
                        {
                            if (node_aggiorna.Name == "code_fao")
                                code_fao = node_aggiorna.InnerText;

                            if (node_aggiorna.Name == "code_unit_of_mes")
                                code_unit_of_mes = node_aggiorna.InnerText;

                            if (node_aggiorna.Name == "factor")
                                factor = node_aggiorna.InnerText;

                            if (node_aggiorna.Name == "descr_it")
                                descr_it = node_aggiorna.InnerText;

                            if (node_aggiorna.Name == "descr_us")
                                descr_us = node_aggiorna.InnerText;

                            if (node_aggiorna.Name == "descr_es")
                                descr_es = node_aggiorna.InnerText;

                            if (node_aggiorna.Name == "descr_de")
                                descr_de = node_aggiorna.InnerText;

                            if (node_aggiorna.Name == "descr_fr")
                                descr_fr = node_aggiorna.InnerText;
                        }

                        // Elements are gathered in reply order and written all together later.
                        ListaFao.Add(new DL_MV2J_FAO.ListaFao()
                        {
                            code_fao = code_fao,
                            code_unit_of_mes = code_unit_of_mes,
                            factor = factor,
                            descr_it = descr_it,
                            descr_us = descr_us,
                            descr_es = descr_es,
                            descr_de = descr_de,
                            descr_fr = descr_fr,
                        });
                    }

                    // Progress is reported for every node. Example: with 12 nodes the third reads
                    // "Aggiorna FAO 3 di 12 (...)" with that node's descr_it, or empty parentheses
                    // for esito and versione_db.
                    bgw.ReportProgress(0, "Aggiorna FAO " + counter + " di " + numRecord + " (" + descr_it + ")");
                }

                Mouse.OverrideCursor = Cursors.Arrow;
                bgw.ReportProgress(0, "Completato");

                // Any error returns before the insert, so a failed reply writes no FAO rows.
                if (RequestRes.Error)
                    return await Task.FromResult(RequestRes);

                bgw.ReportProgress(0, "Aggiorna DB, attendere...");
                // All gathered rows go to the table in one inserisciFao call.
                dl.inserisciFao(ListaFao);
                bgw.ReportProgress(0, "Completato");
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                // Exceptions from parsing or from the insert end here with the message appended.
                RequestRes.ResultString = "Errore durante il recupero dei dati, provare successivamente.\n\n(" + ex.Message + ")";
                RequestRes.Error = true;
            }

            return await Task.FromResult(RequestRes);
        }
    }
}
