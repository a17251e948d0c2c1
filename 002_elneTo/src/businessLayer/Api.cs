using elneTo.core.Request;
using elneTo.dataLayer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;

namespace elneTo.businessLayer
{
    partial class Api
    {
        DL_MV2J_DB_VERSIONI versioni = new DL_MV2J_DB_VERSIONI();

        /// <summary>
        /// Marks an archive for update when the server version in listaDB is higher than the local
        /// one. Rows with an empty local version are skipped. A non-numeric local version makes
        /// int.Parse throw, and rows flagged before that point stay flagged.
        /// </summary>
        public bool AggiornaDBlocali(DL_MV2J_DB_VERSIONI versioni, List<DL_MV2J_DB_VERSIONI.ListaDB> listaDB, out string errMsg)
        {
            errMsg = "";
            try
            {
                DL_MV2J_PAES dl_paes = new DL_MV2J_PAES();
                for (int i = 0; i < listaDB.Count; i++)
                {
                    string versione = versioni.selectVersione(listaDB[i].iddb);
                    if (!string.IsNullOrEmpty(versione))
                    {
                        if (listaDB[i].versione > int.Parse(versione))
                        {
                            switch (listaDB[i].iddb)
                            {
                                case "FATTORI_CONVERSIONE_PESO_VIVO":
                                    versioni.updateAggiornare("FATTORI_CONVERSIONE_PESO_VIVO", "True");
                                    break;
                                case "PAESI":
                                    versioni.updateAggiornare("PAESI", "True");
                                    break;
                                case "SPECIE":
                                    versioni.updateAggiornare("SPECIE", "True");
                                    break;
                                case "SPECIESENS":
                                    versioni.updateAggiornare("SPECIESENS", "True");
                                    break;
                                case "ATTREZZI":
                                    versioni.updateAggiornare("ATTREZZI", "True");
                                    break;
                                // AREE_GEO is never flagged here, even when the server version is
                                // newer.
                                case "AREE_GEO":
                                    break;
                                case "CAMPAGNA_TR":
                                    versioni.updateAggiornare("CAMPAGNA_TR", "True");
                                    break;
                                default:
                                    // Ids that match no named case take the two characters at
                                    // positions 6 and 7 as a country code; an id shorter than 8
                                    // characters throws and ends the loop.
                                    string _nome = dl_paes.selectNomeByCode(listaDB[i].iddb.Substring(6, 2));
                                    versioni.updateAggiornare(listaDB[i].iddb, "True");
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception error)
            {
                errMsg = "Errore nella verifica delle versioni degli aggiornamenti.\n\n" +
                         "Err. :  " + error.Message.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false when the check completes and true only when an exception was caught, which
        /// is then in error; msg is left empty when nothing needs updating and there are no unread
        /// messages.
        /// </summary>
        public bool VerificaAggiornamenti(out string msg, out Exception error)
        {
            string _porti = "";
            string _mandatory = "";
            string _errMsg = "";
            error = null;
            msg = "";

            try
            {
                // Must run before the VerificaDB* calls: it clears the update flags and reloads
                // them from the local version table, and those helpers read them. A failure only
                // warns, and the check goes on with whatever flags were set before the exception.
                if (!VerificaDBlocali(versioni, out _errMsg))
                {
                    MessageBoxEx.Show(_errMsg, "Verifica aggiornamenti DB interni",
                                         MessageBoxButton.OK, MessageBoxImage.Warning,
                                         TextAlignment.Center, "", "", "");
                }

                App.GB.deveAggiornare = false;
                App.GB.deveAggiornareMandatory = false;

                // Mandatory archives block the user; each helper returns "\n- Name" or "". The
                // campaign is added only when its flag is set and abilitazioneTonnoRosso is "S".
                _mandatory = VerificaDBAttrezzi();
                _mandatory += VerificaDBSpecie();
                _mandatory += VerificaDBSpecieSens();
                if (App.GB.aggiornaDBinizioCampagna && App.GB.abilitazioneTonnoRosso == "S")
                    _mandatory += "\n- Aggiorna Campagna Tonno Rosso";

                _porti = VerificaDBPorti();

                if (App.GB.aggiornaDBfattore)
                    _porti += "\n- Fattori di conversione del Peso Vivo";
                if (App.GB.aggiornaDBpaesi)
                    _porti += "\n- Paesi";
                if (App.GB.versioneAggiornata != "S")
                    _porti += "\n- Applicazione";

                // With only Specie mandatory and Paesi optional, the text is the mandatory header,
                // "\n- Specie\n", then "\n Sono inoltre disponibili..." followed by "\n- Paesi\n".
                if (_mandatory != "")
                {
                    App.GB.deveAggiornareMandatory = true;
                    msg = "Per proseguire è necessario obbligatoriamente aggiornare i seguenti archivi:\n" + _mandatory + "\n";
                }
                if (_porti != "")
                {
                    App.GB.deveAggiornare = true;
                    if (_mandatory != "")
                        msg += "\n Sono inoltre disponibili i seguenti aggiornamenti:\n" + _porti + "\n";
                    else
                        msg += "\n Sono disponibili i seguenti aggiornamenti:\n" + _porti + "\n";
                }

                // Zero unread messages adds nothing.
                if (App.GB.messaggiNonLetti == 1)
                {
                    msg += "\n C'è 1 messaggio da leggere.";
                }
                else if (App.GB.messaggiNonLetti > 1)
                {
                    msg += string.Format("\n Sono presenti {0} messaggi da leggere.", App.GB.messaggiNonLetti);
                }
                return false;
            }
            catch (Exception ex)
            {
                error = ex;
                return true;
            }
        }

        /// <summary>
        /// An empty table on first access forces a mandatory update. The flag is set so that the
        /// later update step also sees it.
        /// </summary>
        private string VerificaDBAttrezzi()
        {
            DL_MV2JDGEA dl_dgea = new DL_MV2JDGEA();
            DataSet ds_dgea = dl_dgea.selectAttrezziPrimoAccesso();
            if (ds_dgea.Tables[0].Rows.Count == 0 || App.GB.aggiornaDBattrezzi)
            {
                App.GB.aggiornaDBattrezzi = true;
                App.GB.deveAggiornareMandatory = true;
                return "\n- Attrezzi";
            }
            else
                return "";
        }

        private string VerificaDBPorti()
        {
            DL_MV2JPITA dl_pita = new DL_MV2JPITA();
            DL_MV2JPTUT dl_ptut = new DL_MV2JPTUT();
            DataSet ds_pita = dl_pita.select();
            DataSet ds_ptut = dl_ptut.select();

            // Ports are optional: either table being empty, or a flagged port archive, lists them,
            // with the country names when VerificaDBlocali collected any.
            if (ds_pita.Tables[0].Rows.Count == 0 || ds_ptut.Tables[0].Rows.Count == 0 || App.GB.aggiornaDBporti)
            {
                App.GB.aggiornaDBporti = true;
                App.GB.deveAggiornare = true;
                if (!string.IsNullOrEmpty(App.GB.portiDaAggiornare))
                    return "\n- Porti di: " + App.GB.portiDaAggiornare;
                else
                    return "\n- Porti";
            }
            else
                return "";
        }

        private string VerificaDBSpecie()
        {
            DL_MV2JSPEC dl_spec = new DL_MV2JSPEC();
            DataSet ds_spec = dl_spec.selectSpeciePrimoAccesso();

            // Same rule as gear: an empty table or a flagged archive makes the update mandatory.
            if (ds_spec.Tables[0].Rows.Count == 0 || App.GB.aggiornaDBspecie)
            {
                App.GB.aggiornaDBspecie = true;
                App.GB.deveAggiornareMandatory = true;
                return "\n- Specie";
            }
            else
                return "";
        }

        private string VerificaDBSpecieSens()
        {
            DL_MV2JSPECSENS dl_specSens = new DL_MV2JSPECSENS();
            DataSet ds_specSens = dl_specSens.selectSpeciePrimoAccesso();

            if (ds_specSens.Tables[0].Rows.Count == 0 || App.GB.aggiornaDBspecieSens)
            {
                App.GB.aggiornaDBspecieSens = true;
                App.GB.deveAggiornareMandatory = true;
                return "\n- Specie Sensibili";
            }
            else
                return "";
        }


        /// <summary>
        /// Rebuilds the update flags from the AGGIORNAMENTO column. With no tables or no rows,
        /// every flag it resets stays false and the method still returns true.
        /// </summary>
        private bool VerificaDBlocali(DL_MV2J_DB_VERSIONI versioni, out string errMsg)
        {
            errMsg = "";
            // Cleared because the default case below appends to it.
            App.GB.portiDaAggiornare = "";
            App.GB.aggiornaDBfattore = false;
            App.GB.aggiornaDBpaesi = false;
            App.GB.aggiornaDBspecie = false;
            App.GB.aggiornaDBspecieSens = false;
            App.GB.aggiornaDBareegeo = false;
            App.GB.aggiornaDBinizioCampagna = false;

            try
            {
                DL_MV2J_PAES dl_paes = new DL_MV2J_PAES();
                DataSet ds = versioni.select();
                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                {
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        // The species version is recorded whether or not that archive is flagged.
                        if (ds.Tables[0].Rows[i]["IDDB"].ToString() == "SPECIE")
                            App.GB.versioneDBspecie = ds.Tables[0].Rows[i]["VERSIONE"].ToString();

                        // Matches the "True" string written by updateAggiornare.
                        if (ds.Tables[0].Rows[i]["AGGIORNAMENTO"].ToString() == "True")
                        {
                            switch (ds.Tables[0].Rows[i]["IDDB"].ToString())
                            {
                                case "FATTORI_CONVERSIONE_PESO_VIVO":
                                    App.GB.aggiornaDBfattore = true;
                                    break;
                                case "PAESI":
                                    App.GB.aggiornaDBpaesi = true;
                                    break;
                                case "SPECIE":
                                    App.GB.aggiornaDBspecie = true;
                                    break;
                                case "SPECIESENS":
                                    App.GB.aggiornaDBspecieSens = true;
                                    break;
                                case "ATTREZZI":
                                    App.GB.aggiornaDBattrezzi = true;
                                    break;
                                case "AREE_GEO":
                                    break;
                                case "CAMPAGNA_TR":
                                    App.GB.aggiornaDBinizioCampagna = true;
                                    break;
                                default:
                                    // Same positions 6 and 7 as in AggiornaDBlocali; each such row
                                    // is a per-country port archive and adds its country name to
                                    // the list shown to the user.
                                    string _nome = dl_paes.selectNomeByCode(ds.Tables[0].Rows[i]["IDDB"].ToString().Substring(6, 2));
                                    App.GB.aggiornaDBporti = true;
                                    // With two flagged countries A and B the text is "\n   - A\n
                                    // - B", which is appended after "Porti di: ".
                                    App.GB.portiDaAggiornare += "\n   - " + _nome;
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception error)
            {
                errMsg = "Errore nella verifica degli archivi degli aggiornamenti.\n\n" +
                         "Err. :  " + error.Message.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// GET Autenticazione Armatore
        /// </summary>
        /// <param name="ir"></param>
        /// <returns></returns>
        public async Task<RequestResult> AutenticazioneArmatore(string ir)
        {
            // There is no await, so this runs synchronously and the returned Task is already
            // complete. Success only means executeSingle did not throw.
            try
            {
                DL_MV2J_AUTENTICAZIONE autenticazione = new DL_MV2J_AUTENTICAZIONE();
                autenticazione.executeSingle(ir);
                return new RequestResult(1, "Autenticazione avvenuta con successo");
            }
            catch (Exception ex)
            {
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
                validazione.executeSingle(chiaveSw);
                return new RequestResult(1, "Validazione avvenuta con successo");
            }
            catch (Exception ex)
            {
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
                string result = "0";
                DL_MV2J_PARAMETRI_AUTENTICATORE parAut = new DL_MV2J_PARAMETRI_AUTENTICATORE();
                parAut.executeSingle();

                // The result is three characters: a leading "0", then one digit per suspension
                // bound that is present. With only a start date set, this gives "010".
                if (parAut.datSospensioneDa != null)
                {
                        result += "1";
                    }
                else
                    result += "0";

                if (parAut.datSospensioneA != null)
                        result += "1";
                else
                    result += "0";

                return new RequestResult(result);
            }
            catch (Exception ex)
            {
                return new RequestResult(-1, ex.Message.ToString());
            }
        }

        public async Task<RequestResult> VerificaSovrapposizioneViaggio(string data_ora_sezione, string tipo_sezione)
        {
            try
            {
                string result = null;
                DL_MV2JVMOA dl_MV2JVMOA = new DL_MV2JVMOA();
                DL_MV2JMAR dl_MV2JMAR = new DL_MV2JMAR();

                DateTime _wdt = DateTime.Now;
                DateTime t1 = DateTime.Now;
                    // Sets the reference time. T0 uses tomorrow at 10:00 local time; S1, V1 and V0
                    // use the section time plus 10 days; any other type uses the section time
                    // itself. DateTime.Parse follows the current culture, and an unparsable string
                    // gives -1.
                    switch (tipo_sezione)
                    {
                        case "T0":
                            t1 = DateTime.Today.Date;
                            _wdt = t1.AddDays(1).AddHours(10);
                            break;
                        case "S1":
                        case "V1":
                        case "V0":
                            t1 = DateTime.Parse(data_ora_sezione);
                            _wdt = t1.AddDays(10);
                            break;
                        default:
                            _wdt = DateTime.Parse(data_ora_sezione);
                            break;
                    }
                    // Outside test mode this is always "0". In test mode it is "0" only when UTC
                    // now plus one hour and one minute is later than _wdt, otherwise "1".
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
                parAut.executeSingle();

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
                string r = dl_MV2JMAR.selectAbilitazioneTonnoRosso();

                // An empty value maps to "0", and any other value is passed through unchanged.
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

                // Gives "01" when the flag is "S" and "00" otherwise.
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

                // Gives "01" when the flag is "S" and "00" otherwise.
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
                // The first true flag decides the code, checked in the order S, N, G, T, E; if
                // none is set the code is empty, and initGiannutri overrides it to "S" below.
                string _isGiannutri = (bool)App.GB.isGiannutri == true ? "S" :
                                                                     (bool)App.GB.isGargano == true ? "N" :
                                                                     (bool)App.GB.isGenova == true ? "G" :
                                                                     (bool)App.GB.isTivoli == true ? "T" :
                                                                     (bool)App.GB.isSan == true ? "E" : "";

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

                for (int i = 0; i < listaDB.Count; i++)
                {
                    // The payload is positional, with no field names, so a field added or moved
                    // shifts every later one. Field 7 uses the sortable "s" format,
                    // yyyy-MM-ddTHH:mm:ss.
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

                    // Sent as UTF-8, then base64, then the base64 string reversed character by
                    // character, so "abcd" would go out as "dcba".
                    byte[] textoBytes = Encoding.UTF8.GetBytes(msg);
                    string base64 = Convert.ToBase64String(textoBytes);

                    // One call per archive, and the return value of CheckVersion is not read, so
                    // the "OK" result below only means every call completed without throwing.
                    App.ManagerApi.CheckVersion(values["isGiannutri"],
                                                values["GDBpregressi_da"],
                                                values["GDBpregressi_a"],
                                                listaDB[i].iddb,
                                                new string(base64.Reverse().ToArray()));
                }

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
                parAut.executeSingle();

                // Only the exact value "S" counts as listed.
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
                bgw.ReportProgress(0);

                DL_MV2JDGEA dl_dgea = new DL_MV2JDGEA();
                
                RequestResult resultAggiornamenti = new RequestResult();

                var data = new MV2JDGEA_REQUEST()
                {
                    patternRicercaCodice = "SIG"
                };

                // A null response skips the update and still returns the success text.
                var raw_result = await data.Get(cf_peschereccio: App.GB.cf_peschereccio);

                int i = 5;

                bgw.ReportProgress(i);

                if (raw_result != null)
                {
                    DataSet respDataSet = new DataSet();
                    List<Attrezzo> attrezzi = new List<Attrezzo>();

                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(raw_result);
                    // If the path is missing, problemiNode is null and the loop throws, which ends
                    // up in the catch.
                    XmlNode problemiNode = doc.SelectSingleNode("schemeResponse/listaDaInserire/problemi");
                    foreach (XmlNode problemNode in problemiNode.ChildNodes)
                    {
                        Attrezzo attrezzo = new Attrezzo();
                        foreach (XmlNode itemNode in problemNode.ChildNodes)
                        {

                            // Every child element name must match a public instance string
                            // property of Attrezzo. An unknown name gives a null property, and
                            // SetValue then throws.
                            string val = problemNode[itemNode.Name].InnerText;
                            var property = (typeof(Attrezzo)).GetProperty(itemNode.Name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                            property.SetValue(attrezzo, val, null);
                        }
                        attrezzi.Add(attrezzo);
                    }

                    var update = dl_dgea.updateStoredprocedure(true, respDataSet);

                    if (update == "OK")
                    {
                        var dtPrevioClone = new DataSet();
                        var dtPrevioAttAge = new DataSet();

                        // The snapshots are taken before deleteDataClone, so they hold the rows
                        // that existed before the refresh.
                        dtPrevioClone = dl_dgea.selectAll(new DL_MV2JDGEA());

                        DL_MV2JATT2 att2_old = new DL_MV2JATT2();
                        dtPrevioAttAge = att2_old.selectAll(App.GB.cf_peschereccio);

                        // The clone is deleted before insertClone runs; reversing the order would
                        // remove the rows just inserted.
                        dl_dgea.deleteDataClone();

                        bgw.ReportProgress(90);

                        string insert = dl_dgea.insertClone();

                        bgw.ReportProgress(100);
                    }

                    return new RequestResult("OK: TABELLA ATTREZZI AGGIORNATA");
                }
                else
                    return new RequestResult("OK: TABELLA ATTREZZI AGGIORNATA");
            }
            catch (Exception ex)
            {
                RequestResult r = new RequestResult();
                // Unlike the other methods, this uses a string code made of "-" followed by the
                // full exception text, including type and stack, instead of -1.
                r.code = "-" + ex;
                r.description = ex.Message;
                return r;
            }
        }
    }
}
