/*
 * Decides which local reference archives need refreshing and builds the notice shown to the user.
 * AggiornaDBlocali compares a supplied list of archive versions with the stored ones and marks
 * newer archives through updateAggiornare. VerificaAggiornamenti then reads those marks back
 * through VerificaDBlocali, turns them into App.GB flags, adds checks for empty tables and
 * composes one message. VerificaDBlocali clears most App.GB flags and fills portiDaAggiornare, and
 * the VerificaDB helpers read and set those same flags, so VerificaDBlocali must run first.
 * Attrezzi, specie, specie sensibili and campagna are mandatory updates; porti, fattori, paesi and
 * the application are optional.
 */
using static elneTo.core.Request;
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
        /// <summary>
        /// Version-table accessor used by VerificaAggiornamenti; AggiornaDBlocali takes its own
        /// instance as a parameter instead.
        /// </summary>
        DL_MV2J_DB_VERSIONI versioni = new DL_MV2J_DB_VERSIONI();

        /// <summary>
        /// Marks each archive whose incoming version is strictly greater than the stored one. For
        /// example, a stored "3" with a listaDB version of 4 is marked, while a version of 3 or
        /// lower leaves it alone. Archives with no stored version are skipped. If anything throws,
        /// including int.Parse on a non-numeric stored version, it returns false with errMsg
        /// filled, and marks written before the exception stay.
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
                                case "AREE_GEO":
                                    break;
                                case "CAMPAGNA_TR":
                                    versioni.updateAggiornare("CAMPAGNA_TR", "True");
                                    break;
                                // Any other id is treated as a ports archive. The two characters
                                // at index 6 are passed to selectNomeByCode, so an id shorter than
                                // eight characters throws and ends the whole loop through the
                                // catch.
                                default:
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
        /// Runs every check and fills msg with what must be updated and what can be. Returns false
        /// when the checks complete and true only when an exception was caught, with error set; msg
        /// then holds whatever was built up to that point.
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
                // A failure here is only shown as a warning; the checks go on with whatever flags
                // VerificaDBlocali set before it failed.
                if (!VerificaDBlocali(versioni, out _errMsg))
                {
                    MessageBoxEx.Show(_errMsg, "Verifica aggiornamenti DB interni",
                                         MessageBoxButton.OK, MessageBoxImage.Warning,
                                         TextAlignment.Center, "", "", "");
                }

                // Reset before the helpers below because they set these flags to true; resetting
                // after them would erase their result.
                App.GB.deveAggiornare = false;
                App.GB.deveAggiornareMandatory = false;

                _mandatory = VerificaDBAttrezzi();
                _mandatory += VerificaDBSpecie();
                _mandatory += VerificaDBSpecieSens();
                // The campagna update counts only when the tonno rosso feature is enabled with
                // "S".
                if (App.GB.aggiornaDBinizioCampagna && App.GB.abilitazioneTonnoRosso == "S")
                    _mandatory += "\n- Aggiorna Campagna Tonno Rosso";

                // Uses portiDaAggiornare, filled by VerificaDBlocali, to list port names.
                _porti = VerificaDBPorti();

                if (App.GB.aggiornaDBfattore)
                    _porti += "\n- Fattori di conversione del Peso Vivo";
                if (App.GB.aggiornaDBpaesi)
                    _porti += "\n- Paesi";
                if (App.GB.versioneAggiornata != "S")
                    _porti += "\n- Applicazione";

                // For example, with only Specie mandatory and nothing optional, msg becomes "Per
                // proseguire ...:\n\n- Specie\n". When optional items also exist, the second block
                // uses the "inoltre" wording.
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

                // A count of zero or below adds nothing; exactly one uses the singular sentence.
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
        /// An empty first-access table or a pending flag makes attrezzi mandatory. The flag is set
        /// to true so later code knows to refresh the archive.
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

        /// <summary>
        /// Ports become an optional update when either port table is empty or VerificaDBlocali
        /// flagged them. The names collected in portiDaAggiornare are listed when present.
        /// </summary>
        private string VerificaDBPorti()
        {
            DL_MV2JPITA dl_pita = new DL_MV2JPITA();
            DL_MV2JPTUT dl_ptut = new DL_MV2JPTUT();
            DataSet ds_pita = dl_pita.select();
            DataSet ds_ptut = dl_ptut.select();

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

        /// <summary>
        /// Applies the same rule as VerificaDBAttrezzi, using the species first-access table.
        /// </summary>
        private string VerificaDBSpecie()
        {
            DL_MV2JSPEC dl_spec = new DL_MV2JSPEC();
            DataSet ds_spec = dl_spec.selectSpeciePrimoAccesso();

            if (ds_spec.Tables[0].Rows.Count == 0 || App.GB.aggiornaDBspecie)
            {
                App.GB.aggiornaDBspecie = true;
                App.GB.deveAggiornareMandatory = true;
                return "\n- Specie";
            }
            else
                return "";
        }

        /// <summary>
        /// Applies the same rule as VerificaDBAttrezzi, using the sensitive-species table.
        /// </summary>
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
        /// Reads the version table and turns each row whose AGGIORNAMENTO column is the string
        /// "True" into an App.GB flag. The port list and the listed flags are cleared first, so
        /// each call starts from the table's current marks. Each port row appends a "\n   - name"
        /// entry to portiDaAggiornare. On an exception it returns false with errMsg set, keeping
        /// the flags set up to that row.
        /// </summary>
        private bool VerificaDBlocali(DL_MV2J_DB_VERSIONI versioni, out string errMsg)
        {
            errMsg = "";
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
                // An empty result leaves the cleared flags as they are and returns true.
                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                {
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        // versioneDBspecie is recorded for the SPECIE row whether or not that row
                        // is marked.
                        if (ds.Tables[0].Rows[i]["IDDB"].ToString() == "SPECIE")
                            App.GB.versioneDBspecie = ds.Tables[0].Rows[i]["VERSIONE"].ToString();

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
                                    // Uses the same two-character code at index 6 as
                                    // AggiornaDBlocali; the resolved name feeds the port list that
                                    // VerificaDBPorti shows.
                                    string _nome = dl_paes.selectNomeByCode(ds.Tables[0].Rows[i]["IDDB"].ToString().Substring(6, 2));
                                    App.GB.aggiornaDBporti = true;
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
    }
}
