/*
 * Helpers that query the local SQL Server Compact database to check and compare declaration
 * records. Most of them open a connection from App.GB.connstr, run one SELECT, read a MAX or a row
 * count, and turn any exception into a message box plus a neutral return (false, 0, an unset
 * DateTime or an empty DataSet). selectDataMax and maxProgr are the building blocks for the date
 * checks, the sent/unsent status methods and the port lookup. Those lookups filter by the
 * FLAG_TONNOROSSO value and, optionally, by trip ID_TRIP. isDataInPregresso also awaits a remote
 * check through Api. Several methods read or write shared values on App.GB, so their result
 * depends on that global state being set first.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Windows;
using elneTo.core;
using static elneTo.core.Request;
using elneTo.dataLayer;
using System.Threading.Tasks;
using elneTo.dataLayer.businessLayer;

namespace elneTo.businessLayer
{
    partial class Utility
    {
        #region metodi pubblici

        #region presenza dichierazioni da inviare
        /// <summary>
        /// Returns true when at least one table listed in App.GB.tabelleDichiarazioni has a row
        /// with the given flag and a null COD_INVIO. A null COD_INVIO is the marker the other
        /// methods here also use for a declaration not yet sent.
        /// </summary>
        public static bool existDichiarazioniNonInviate(string flagTonnoRosso)
        {
            DataSet ds = new DataSet ();
            int numeroTabelleConDichiarazioniDaInviare = 0;
            try
            {
                using (SqlCeConnection conn = new SqlCeConnection(App.GB.connstr))
                {
                conn.Open();

                // The dictionary keys are used directly as table names in the SQL text, so each
                // key must name an existing table with COD_INVIO and FLAG_TONNOROSSO columns.
                foreach (System.Collections.DictionaryEntry de in App.GB.tabelleDichiarazioni)
                {
                    string sqlString = "SELECT COD_INVIO FROM " + de.Key.ToString() + " WHERE (FLAG_TONNOROSSO = @FLAG_TONNOROSSO ) AND COD_INVIO IS NULL";
                    SqlCeCommand myCommand = new SqlCeCommand(sqlString, conn);
                    myCommand.Parameters.AddWithValue("@FLAG_TONNOROSSO", flagTonnoRosso);
                    SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();
                    myDataAdapter.SelectCommand = myCommand;
                    myDataAdapter.Fill(ds, "DICH");
                    myDataAdapter.Dispose();
                    myCommand.Dispose();
                    DataTable table = ds.Tables["DICH"];
                    // Counts tables rather than rows; only whether the counter ends above zero
                    // matters to the result.
                    if (table.Rows.Count != 0)
                    {
                        
                        numeroTabelleConDichiarazioniDaInviare++;
                    }
                }
                }

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            // After a caught exception this still reports whatever the loop counted before the
            // failure, so tables checked earlier can still produce true.
            if (numeroTabelleConDichiarazioniDaInviare > 0) return true;
            else return false;
        }
        #endregion

        #region verifica caricati
        /// <summary>
        /// True when MV2JFCVT holds a row whose IR_CVT equals ir and whose PROGR equals progr.
        /// Returns false both when there is no match and when the query throws, after showing the
        /// error.
        /// </summary>
        public static bool isBarcaCVT(string ir, string progr)
        {
            DataSet ds = new DataSet();
            try
            {
                using (SqlCeConnection conn = new SqlCeConnection(App.GB.connstr))
                {
                conn.Open();
                string sqlString = "SELECT IR_CVT FROM MV2JFCVT WHERE (IR_CVT = @IR ) AND PROGR = @PROGR";

                SqlCeCommand myCommand = new SqlCeCommand(sqlString, conn);
                myCommand.Parameters.AddWithValue("@IR", ir);
                myCommand.Parameters.AddWithValue("@PROGR", progr);
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();
                myDataAdapter.SelectCommand = myCommand;
                myDataAdapter.Fill(ds, "CVT");
                DataTable table = ds.Tables["CVT"];
                // Returning inside the using block still disposes the connection before the value
                // leaves the method.
                if (table.Rows.Count != 0) return true;
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            return false;
        }

        /// <summary>
        /// Same lookup as isBarcaCVT but against MV2JFCVO and its IR_CVO column; false means either
        /// no row or an error already shown to the user.
        /// </summary>
        public static bool isBarcaCVO(string ir, string progr)
        {
            DataSet ds = new DataSet();
            try
            {
                using (SqlCeConnection conn = new SqlCeConnection(App.GB.connstr))
                {
                conn.Open();
                string sqlString = "SELECT IR_CVO FROM MV2JFCVO WHERE (IR_CVO = @IR ) AND PROGR = @PROGR";
                SqlCeCommand myCommand = new SqlCeCommand(sqlString, conn);
                myCommand.Parameters.AddWithValue("@IR", ir);
                myCommand.Parameters.AddWithValue("@PROGR", progr);
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();
                myDataAdapter.SelectCommand = myCommand;
                myDataAdapter.Fill(ds, "CVO");
                DataTable table = ds.Tables["CVO"];
                if (table.Rows.Count != 0) return true;
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            return false;
        }
        #endregion


        #region verifiche date
        /// <summary>
        /// Checks that a day-first date string is strictly later than the newest DA_TI in tabella
        /// for the flag, optionally limited to one trip. When the table has no dates, selectDataMax
        /// returns DateTime.MinValue, so any valid date passes.
        /// </summary>
        public static bool isDataMaggiore(string flagTonnoRosso,string data, string tabella, string viaggioInCorso = "")
        {
            try
            {
                DataSet ds = new DataSet();
                DateTime maxData = selectDataMax(flagTonnoRosso, tabella, viaggioInCorso);
                // The it-IT culture makes the parse day-first. An unparsable string throws, is
                // shown in the catch, and the method returns false.
                if (Convert.ToDateTime(data, new CultureInfo("it-IT")).CompareTo(maxData) > 0) return true;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            return false;
        }
        /// <summary>
        /// Accepts a date for back-filled data only if it lies inside the window from
        /// App.GB.pregressoDataInizio to App.GB.pregressoDataFine, or the window check is skipped.
        /// It must also not overlap a locally recorded trip and must not be flagged by the remote
        /// check. Every rejection shows its own message and returns false.
        /// </summary>
        public static async Task<bool> isDataInPregresso(string data, string tipo_sezione, bool saltaVerificaIntervallo)
        {
            Api update = new Api();
            RequestResult updateResult;

            try
            {
                // Parse failures of the window bounds or of data throw here and end in the catch,
                // which returns false.
                DateTime dataInizioPregresso = DateTime.Parse(App.GB.pregressoDataInizio, CultureInfo.CreateSpecificCulture("it-IT"));
                DateTime dataFinePregresso = DateTime.Parse(App.GB.pregressoDataFine, CultureInfo.CreateSpecificCulture("it-IT"));
                DateTime dataVerifica = DateTime.Parse(data, CultureInfo.CreateSpecificCulture("it-IT"));

                // The window is inclusive at both ends. Setting saltaVerificaIntervallo accepts
                // any date for the range test, but the two overlap checks below still run.
                if ((dataVerifica >= dataInizioPregresso && dataVerifica <= dataFinePregresso) | saltaVerificaIntervallo)
                {
                    DL_MV2J_DEP mv2j_dep = new DL_MV2J_DEP();

                    string db_data_partenza = "";
                    string db_data_rientro = "";
                    // A true result from VerificaDatePregresso is treated as a clash with the trip
                    // whose departure and return dates it writes to the out strings, and those
                    // strings are put into the message.
                    if (mv2j_dep.VerificaDatePregresso(App.GB.ir, App.GB.cf, data, out db_data_partenza, out db_data_rientro))
                    {
                        MessageBoxEx.Show("La dichiarazione non può sovrapporsi con il viaggio effettuato tra il " + db_data_partenza + " e " + db_data_rientro + ".", "Verifica dati pregresso", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return false;
                    }

                    // The remote check receives the date reformatted as text together with the
                    // section type; only the exact reply string "S" counts as a clash.
                    updateResult = await Api.cerca_data_ora_corsa(dataVerifica.ToString("dd/MM/yyy HH:mm"), tipo_sezione);
                    if ((updateResult.ResultString) == "S")
                    {
                        MessageBoxEx.Show("La dichiarazione non può sovrapporsi con un viaggio già effettuato.", "Verifica dati pregresso", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return false;
                    }
                    return true;
                }
                MessageBoxEx.Show("La data inserita per il pregresso deve essere compresa tra " + App.GB.pregressoDataInizio + " e " + App.GB.pregressoDataFine, "Verifica dati pregresso", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
        }

        /// <summary>
        /// Decides whether a day-first date falls inside the current trip, using the newest
        /// departure and return dates for the flag. Three tests are tried in order and the first
        /// that succeeds returns true. The first accepts a date after the last departure when no
        /// return exists. The second accepts a date before a return that is itself later than the
        /// last departure. The third defers to isViaggioInCorso.
        /// </summary>
        public static bool isDataNelViaggio(string  flagTonnoRosso, string data)
        {
            try
            {
                DataSet ds = new DataSet();
                DateTime maxDataPartenza = selectDataMax(flagTonnoRosso, App.GB.tabellaPartenza);
                DateTime maxDataRientro = selectDataMax(flagTonnoRosso, App.GB.tabellaRientro);
                // Example: last departure at 08:00 with no return rows, so maxProgr is 0, and a
                // declaration at 09:00 on the same day. The first test passes because 09:00 is
                // after 08:00.
                DateTime dataDich = Convert.ToDateTime(data, new CultureInfo("it-IT"));
                //se non ci sono  rientri
                if ((maxProgr(flagTonnoRosso, App.GB.tabellaRientro,"") == 0) && dataDich.CompareTo(maxDataPartenza) > 0) return true;
                //se la data del rientro e' valida e la data prescelta  e' minore (  contenuta nel viaggio)
                if ((maxDataRientro.CompareTo(maxDataPartenza) > 0) && maxDataRientro.CompareTo(dataDich) > 0) return true;
                //<-- if is in viaggio  --> era dichiarato un viaggio in mare
                if (isViaggioInCorso(flagTonnoRosso)) return true;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            return false;
        }

        /// <summary>
        /// True when the day-first date is strictly earlier than the newest DA_TI in tabella, or
        /// when the table has no date at all.
        /// </summary>
        public static bool isDataMinore(string flagTonnoRosso, string data, string tabella, string viaggioInCorso = "")
        {
            try
            {
                DataSet ds = new DataSet();
                DateTime maxData = selectDataMax(flagTonnoRosso, tabella, viaggioInCorso);
                // The string test matches the unset DateTime that selectDataMax returns for an
                // empty table, as rendered by DateTime.ToString in the current culture.
                if ((Convert.ToDateTime(data, new CultureInfo("it-IT")).CompareTo(maxData) < 0) || maxData.ToString() == "01/01/0001 00:00:00") return true;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            return false;
        }

        /// <summary>
        /// Compares a day-first date string with the date selectData returns for record progr of
        /// tabella; strictly later gives true. There is no try/catch here, so a parse error reaches
        /// the caller.
        /// </summary>
        public static bool isDataMaggioreDichiarazione(string data,string tabella, string progr)
        {
            
            if (Convert.ToDateTime(data, new CultureInfo("it-IT")).CompareTo(selectData(progr, tabella)) > 0) return true;
            return false;
        }
        /// <summary>
        /// DateTime overload of the comparison above; it skips parsing and compares directly with
        /// selectData(progr, tabella).
        /// </summary>
        public static bool isDataMaggioreDichiarazione(DateTime data, string tabella, string progr)
        {
            
            if (data.CompareTo(selectData(progr, tabella)) > 0) return true;
            return false;
        }
        #endregion

        #region dichiarazioni
        /// <summary>
        /// Returns the newest DA_TI in tabella, or DateTime.MinValue when there are no rows, all
        /// values are null, or the query fails. The flag filter is added only when
        /// Utility_di_validazione.isEmpty reports the flag as non-empty, and the ID_TRIP filter
        /// only when viaggioInCorso is not the empty string.
        /// </summary>
        public static DateTime selectDataMax(string flagTonnoRosso, string tabella, string viaggioInCorso= "")
        {
            DataSet ds = new DataSet();
            DateTime maxDateTime=new DateTime();
            try
            {
                using (SqlCeConnection conn = new SqlCeConnection(App.GB.connstr))
                {
                conn.Open();
                string sqlString = "";
                // Four query shapes arise from two choices: with or without the flag, and with or
                // without the trip. The parameters added below must follow exactly the same two
                // tests, or the command would reference an undefined parameter.
                if (elneTo.dataLayer.businessLayer.Utility_di_validazione.isEmpty(flagTonnoRosso))
                {
                    if ( viaggioInCorso == "") // dichiarazioni generiche
                        sqlString = "SELECT MAX(DA_TI) AS DATA FROM " + tabella; 
                    else // dichirazioni ultimo viaggio avviato
                        sqlString = "SELECT MAX(DA_TI) AS DATA FROM " + tabella +  " WHERE ID_TRIP = @ID_TRIP";

                }
                else
                {
                    if ( viaggioInCorso == "") // dichiarazioni generiche
                        sqlString = "SELECT MAX(DA_TI) AS DATA FROM " + tabella + " WHERE (FLAG_TONNOROSSO = @FLAG_TONNOROSSO)  ";
                    else // dichirazioni ultimo viaggio avviato
                        sqlString = "SELECT MAX(DA_TI) AS DATA FROM " + tabella + " WHERE (FLAG_TONNOROSSO = @FLAG_TONNOROSSO) AND ID_TRIP = @ID_TRIP";
                }
                SqlCeCommand myCommand = new SqlCeCommand(sqlString, conn);
                if (!elneTo.dataLayer.businessLayer.Utility_di_validazione.isEmpty(flagTonnoRosso)) myCommand.Parameters.AddWithValue("@FLAG_TONNOROSSO", flagTonnoRosso);
                if (viaggioInCorso != "") myCommand.Parameters.AddWithValue("@ID_TRIP", viaggioInCorso);
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();
                myDataAdapter.SelectCommand = myCommand;
                myDataAdapter.Fill(ds, "DATA");
                DataTable table = ds.Tables["DATA"];
                // MAX over zero rows still yields one row holding DBNull, so the DBNull test is
                // what leaves the unset value in place for an empty table.
                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                {
                    if (table.Rows[0][0] != null && !table.Rows[0][0].Equals(DBNull.Value))
                    {
                        // The direct cast requires DA_TI to come back as a DateTime column.
                        maxDateTime = (DateTime)table.Rows[0][0];
                    }
                }
                }

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            return maxDateTime;
        }
        /// <summary>
        /// Returns the highest PROGR in tabella, filtered the same way as selectDataMax, or 0 when
        /// there are no rows or on error. Callers treat 0 as "no declaration of this kind".
        /// </summary>
        public static int maxProgr(string flagTonnoRosso, string tabella, string viaggioInCorso="")
        {
            DataSet ds = new DataSet();
            int maxProgr = 0;
            try
            {
                using (SqlCeConnection conn = new SqlCeConnection(App.GB.connstr))
                {
                conn.Open();
                string sqlString = "";
                if (elneTo.dataLayer.businessLayer.Utility_di_validazione.isEmpty(flagTonnoRosso) )
                {
                    if (viaggioInCorso == "") // dichiarazioni generiche
                        sqlString = "SELECT MAX(PROGR) AS PROGR FROM " + tabella ; 
                    else // dichirazioni ultimo viaggio avviato
                        sqlString = "SELECT MAX(PROGR) AS PROGR FROM " + tabella + " WHERE ID_TRIP = @ID_TRIP";
                }
                else
                {
                    if (viaggioInCorso == "") // dichiarazioni generiche
                        sqlString = "SELECT MAX(PROGR) AS PROGR FROM " + tabella + " WHERE (FLAG_TONNOROSSO = @FLAG_TONNOROSSO ) ";
                    else // dichirazioni ultimo viaggio avviato
                        sqlString = "SELECT MAX(PROGR) AS PROGR FROM " + tabella + " WHERE (FLAG_TONNOROSSO = @FLAG_TONNOROSSO AND ID_TRIP = @ID_TRIP)";
                }
                SqlCeCommand myCommand = new SqlCeCommand(sqlString, conn);
                if (!elneTo.dataLayer.businessLayer.Utility_di_validazione.isEmpty(flagTonnoRosso)) myCommand.Parameters.AddWithValue("@FLAG_TONNOROSSO", flagTonnoRosso);
                if (viaggioInCorso != "") myCommand.Parameters.AddWithValue("@ID_TRIP", viaggioInCorso);
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();
                myDataAdapter.SelectCommand = myCommand;
                myDataAdapter.Fill(ds, "PROGRSBARCO");
                DataTable table = ds.Tables["PROGRSBARCO"];
                if (table.Rows.Count != 0)
                {
                    if (table.Rows[0]["PROGR"] != DBNull.Value)
                    {
                        // The cast requires PROGR to be an integer column; any other type throws
                        // here and the catch returns 0.
                        maxProgr = (int)table.Rows[0]["PROGR"];
                    }
                }
                return maxProgr;
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return maxProgr;
            }
        }

        /// <summary>
        /// Highest PROGR among rows already sent, meaning COD_INVIO is set. Unlike maxProgr, the
        /// flag filter is always applied, even when the flag is empty.
        /// </summary>
        public static int maxProgrInviato(string flagTonnoRosso, string tabella, string viaggoInCorso = "")
        {
            DataSet ds = new DataSet();
            int maxProgr = 0;
            try
            {
                using (SqlCeConnection conn = new SqlCeConnection(App.GB.connstr))
                {
                conn.Open();
                SqlCeCommand myCommand;
                // The trip filter and its parameter are added together in the same branch, so the
                // command text and the parameters always match.
                if (viaggoInCorso =="") {
                    myCommand = new SqlCeCommand("SELECT MAX(PROGR) AS PROGR FROM " + tabella + " WHERE (FLAG_TONNOROSSO = @FLAG_TONNOROSSO )  AND COD_INVIO IS NOT NULL", conn);
                }
                else
                {
                    myCommand = new SqlCeCommand("SELECT MAX(PROGR) AS PROGR FROM " + tabella + " WHERE (FLAG_TONNOROSSO = @FLAG_TONNOROSSO )  AND COD_INVIO IS NOT NULL AND ID_TRIP = @ID_TRIP", conn);
                    myCommand.Parameters.AddWithValue("@ID_TRIP", viaggoInCorso);
                }
                myCommand.Parameters.AddWithValue("@FLAG_TONNOROSSO", flagTonnoRosso);
                    
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();
                myDataAdapter.SelectCommand = myCommand;
                myDataAdapter.Fill(ds, "PROGRSBARCO");
                DataTable table = ds.Tables["PROGRSBARCO"];
                if (table.Rows.Count != 0)
                {
                    if (table.Rows[0]["PROGR"] != DBNull.Value)
                    {
                        maxProgr = (int)table.Rows[0]["PROGR"];
                    }
                }
                return maxProgr;
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return maxProgr;
            }
        }


        /// <summary>
        /// Compares the highest PROGR overall with the highest PROGR already sent. Example: sent 4
        /// and overall 4 gives true, sent 3 and overall 4 gives false. When neither exists, both
        /// are 0 and the result is also true.
        /// </summary>
        public static bool ultimaDichiarazioneInviata(string flagTonnoRosso,string tabella, string viaggioInCorso="")
        {
            int MaxProgrInviato = maxProgrInviato(flagTonnoRosso, tabella,viaggioInCorso);
            int MaxProgr = maxProgr(flagTonnoRosso, tabella, viaggioInCorso);
            // The first test needs at least one value to be non-zero; a table with no rows is
            // handled by the separate 0/0 case after it.
            if ((MaxProgrInviato != 0 || MaxProgr != 0) && MaxProgrInviato == MaxProgr) return true;
            else if (MaxProgrInviato == 0 && MaxProgr == 0) return true; // se non ci sono dichiarazioni di nessun tipo da inviare e' come se fosse inviata a tutti gli effetti
            else return false;
        }

        /// <summary>
        /// Same comparison as ultimaDichiarazioneInviata, but returns an enum. Equal non-zero
        /// values give PresenteInviata, 0 and 0 give NonPresente, and anything else gives
        /// PresenteNonInviata.
        /// </summary>
        public static StatusDichiarazione StatusUltimaDichiarazioneInviata(string flagTonnoRosso, string tabella, string viaggioInCorso = "")
        {
            int MaxProgrInviato = maxProgrInviato(flagTonnoRosso, tabella, viaggioInCorso);
            int MaxProgr = maxProgr(flagTonnoRosso, tabella, viaggioInCorso);
            if ((MaxProgrInviato != 0 || MaxProgr != 0) && MaxProgrInviato == MaxProgr) return StatusDichiarazione.PresenteInviata;
            else if (MaxProgrInviato == 0 && MaxProgr == 0) return StatusDichiarazione.NonPresente; // se non ci sono dichiarazioni di nessun tipo da inviare
            else return StatusDichiarazione.PresenteNonInviata;
        }

        /// <summary>
        /// True when a PROGR above the highest sent one exists, or when the table has no rows.
        /// Example: sent 2 and overall 5 gives true, while sent 5 and overall 5 gives false. An
        /// empty table gives true here and also true in ultimaDichiarazioneInviata.
        /// </summary>
        public static bool ultimaDichiarazioneNonInviata(string flagTonnoRosso, string tabella, string viaggioInCorso = "")
        {
            int MaxProgrInviato = maxProgrInviato(flagTonnoRosso, tabella, viaggioInCorso);
            int MaxProgr = maxProgr(flagTonnoRosso, tabella, viaggioInCorso);
            if (MaxProgr > MaxProgrInviato || MaxProgr == 0) return true;
            else return false;
        }

        /// <summary>
        /// Allows editing the latest declaration in tabella when the latest departure is later than
        /// that declaration's date, or when that declaration has not been sent yet. The two
        /// selectData lookups run outside the try, so their failures are not caught here.
        /// </summary>
        public static bool dichiarazioneModificabile(string flagTonnoRosso, string tabella)
        {
            DateTime dataPartenza = selectData(maxProgr(flagTonnoRosso, App.GB.tabellaPartenza).ToString(), App.GB.tabellaPartenza);
            DateTime dataDichiarazione = selectData(maxProgr(flagTonnoRosso, tabella).ToString(), tabella);
            try
            {
                //se la dichiarazione e' di arrivo e ci sono dichiarazioni di altro tipo per lo stesso viaggio 
                //  -> tolgo 5h alla data della dichiarazione di arrivo
                if (tabella.Equals(App.GB.tabellaNotificaRientro) && maxProgr(flagTonnoRosso, App.GB.tabellaNotificaRientro) != 0)
                {
                    // Example: a return notice dated 10:00 becomes 05:00, so a departure at 07:00
                    // the same day counts as later, and the notice becomes editable through the
                    // test below.
                    dataDichiarazione = dataDichiarazione.Subtract(TimeSpan.FromHours(5));
                }

                if (dataPartenza.CompareTo(dataDichiarazione) > 0) return true;
                // The unsent check ignores the trip filter because it always passes an empty
                // viaggioInCorso.
                if (ultimaDichiarazioneNonInviata( flagTonnoRosso,  tabella, "")) return true;
                else return false;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                
            }
            return false;
        }

        /// <summary>
        /// Loads every column of the record whose PROGR matches progr. The rows go into a DataSet
        /// table named after App.GB.tabellaPartenza whatever tabella is, so callers read the result
        /// by index through Tables[0].
        /// </summary>
        public static DataSet dettaglioDichiarazione(string progr, string tabella)
        {
            DataSet ds = new DataSet();

            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                string strsql = "SELECT * FROM " + tabella + " WHERE (PROGR=@PROGR)";
                SqlCeCommand cmd = new SqlCeCommand(strsql, conn);

                cmd.Parameters.AddWithValue("@PROGR", progr);

                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();
                conn.Open();
                myDataAdapter.SelectCommand = cmd;
                // On failure the error is shown and the DataSet comes back without the filled
                // table.
                myDataAdapter.Fill(ds, App.GB.tabellaPartenza);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Impossibile proseguire.\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            finally
            {
                // The finally block closes the connection on both the success and the failure
                // path.
                conn.Close();
            }
            return ds;
        }
        #endregion

        #region porto
        /// <summary>
        /// Finds the port of the most recent movement for App.GB.tonnoRosso. When the latest
        /// departure is newer than the latest return, it reads PO from the last departure;
        /// otherwise it reads PO from the last return. It stores the raw code in App.GB.codicePorto
        /// and returns the result of GetPorto.
        /// </summary>
        public static string ultimoPorto()
        {
            string porto = "";
            DateTime data_partenza = selectDataMax(App.GB.tonnoRosso, App.GB.tabellaPartenza);
            DateTime data_rientro = selectDataMax(App.GB.tonnoRosso, App.GB.tabellaRientro);
            // When both tables are empty, both dates are DateTime.MinValue and compare equal, so
            // the empty string is returned and App.GB.codicePorto is left unchanged.
            if (data_partenza.CompareTo(data_rientro) > 0)
            {
                DataSet tempdsCatturatoDich = dettaglioDichiarazione(maxProgr(App.GB.tonnoRosso, App.GB.tabellaPartenza).ToString(), App.GB.tabellaPartenza);

                DataTable table = tempdsCatturatoDich.Tables[0];
                // Rows[0] assumes the latest PROGR still has a record; an empty result throws here
                // because this method has no try/catch.
                string codPorto = table.Rows[0]["PO"].ToString();
                App.GB.codicePorto = codPorto;
                porto = GetPorto(codPorto);
            }
            else if (data_partenza.CompareTo(data_rientro) == 0) return porto;
            else { 

                DataSet tempdsCatturatoDich = dettaglioDichiarazione(maxProgr(App.GB.tonnoRosso, App.GB.tabellaRientro).ToString(), App.GB.tabellaRientro);
                
                DataTable table = tempdsCatturatoDich.Tables[0];
                string codPorto = table.Rows[0]["PO"].ToString();
                App.GB.codicePorto = codPorto;
                porto = GetPorto(codPorto);
            }
            return porto;
        }

        /// <summary>
        /// Same port lookup as ultimoPorto, but it passes null as the flag to selectDataMax and
        /// maxProgr instead of App.GB.tonnoRosso.
        /// </summary>
        public static string ultimoPortonNoDistinzione()
        {
            string porto = "";
            DateTime data_partenza = selectDataMax(null, App.GB.tabellaPartenza);
            DateTime data_rientro = selectDataMax(null, App.GB.tabellaRientro);
            if (data_partenza.CompareTo(data_rientro) > 0)
            {
                DataSet tempdsCatturatoDich = dettaglioDichiarazione(maxProgr(null, App.GB.tabellaPartenza).ToString(), App.GB.tabellaPartenza);
                DataTable table = tempdsCatturatoDich.Tables[0];
                string codPorto = table.Rows[0]["PO"].ToString();
                App.GB.codicePorto = codPorto;
                porto = GetPorto(codPorto);
            }
            else if (data_partenza.CompareTo(data_rientro) == 0) return porto;
            else { 

                DataSet tempdsCatturatoDich = dettaglioDichiarazione(maxProgr(null, App.GB.tabellaRientro).ToString(), App.GB.tabellaRientro);
                DataTable table = tempdsCatturatoDich.Tables[0];
                string codPorto = table.Rows[0]["PO"].ToString();
                App.GB.codicePorto = codPorto;
                porto = GetPorto(codPorto);
            }
            return porto;
        }

        #endregion

        /// <summary>
        /// Asks specieDisponibili for the stock on board at the given time and returns false when
        /// it yields no rows or when every relevant total is zero or less. The data is formatted
        /// with DateTime.ToString, so the text follows the current culture.
        /// </summary>
        public static bool haveSpecieABordo(DateTime data)
        {
            DataSet ds = specieDisponibili(data.ToString(), App.GB.tonnoRosso);
            bool haveSpecie = true;
            if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
            {
                // Only flag values "0" and "1" are checked; any other value with a non-empty
                // result keeps the initial true.
                if ( App.GB.tonnoRosso.Equals( "0")) //generica
                {
                    int totaleGenerica = Convert.ToInt32(ds.Tables[0].Rows[0]["TOTALE"]);
                    if (totaleGenerica == 0) haveSpecie = false;
                }
                else if (App.GB.tonnoRosso.Equals("1"))
                {
                    decimal totale = ConverteToDecimal(ds.Tables[0].Rows[0]["TOTALE"]);
                    int totalenf = Convert.ToInt32(ds.Tables[0].Rows[0]["TOTALENF"]);
                    decimal totaleNq = ConverteToDecimal(ds.Tables[0].Rows[0]["TOTALENQ"]);
                    int totaleNB = Convert.ToInt32(ds.Tables[0].Rows[0]["TOTALENB"]);
                    int totaleS6 = Convert.ToInt32(ds.Tables[0].Rows[0]["TOTALES6"]);
                    int totaleS8 = Convert.ToInt32(ds.Tables[0].Rows[0]["TOTALES8"]);
                    // With flag "1", a single positive total among the six is enough to keep true.
                    // For example, TOTALENB 3 with all the others 0 still reports species on
                    // board.
                    if (totale <= 0 && totalenf <= 0 && totaleNq <= 0 && totaleNB <= 0 && totaleS6 <= 0 && totaleS8 <= 0) haveSpecie = false;
                }
            }
            else
            {
                haveSpecie = false;
            }
            
            return haveSpecie;
        }

        /// <summary>
        /// Gathers the PROGR of every unsent row, where COD_INVIO is null, from each table in
        /// App.GB.tabelleDichiarazioni. Each row is tagged with its source table name in a TABELLA
        /// column. Nothing is caught, so a query failure reaches the caller.
        /// </summary>
        public static DataSet listaDichiarazioneDaInviare()
        {
            DataSet ds = new DataSet();
            using (SqlCeConnection conn = new SqlCeConnection(App.GB.connstr))
            {
            conn.Open();
            foreach (System.Collections.DictionaryEntry de in App.GB.tabelleDichiarazioni)
            {
                DataSet dsTemp = new DataSet();
                // The table name appears twice: as a string literal that becomes the TABELLA
                // value, and as the FROM target.
                string sqlString = "SELECT PROGR, " +
                "'" + de.Key.ToString() + "' AS TABELLA " +
               " FROM " + de.Key.ToString() +
                " WHERE (COD_INVIO IS NULL)";

                SqlCeCommand myCommand = new SqlCeCommand(sqlString, conn);
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();
                myDataAdapter.SelectCommand = myCommand;
                myDataAdapter.Fill(dsTemp, "DICH");
                // Each temporary DataSet names its table DICH, so Merge adds the rows into one
                // DICH table. When no table has unsent rows, the returned DataSet has no tables at
                // all.
                if (dsTemp.Tables[0].Rows.Count != 0) ds.Merge(dsTemp);
            }
            }

            return ds;
        }

        /// <summary>
        /// Reads the schema version from the first row of MV2J_VERSIONE. It returns 0 when that row
        /// is missing or its value is null, and also for the SqlCeException code tested in the
        /// catch.
        /// </summary>
        public static int getDbVersion()
        {
            using (DataSet ds = new DataSet())
           {
                int dbVersion = 0;
                SqlCeConnection conn = null;
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                DataTable table = null;
               
               
               try
                {

                    conn = new SqlCeConnection(App.GB.connstr);
                    conn.Open();
                    string strsql = "SELECT VERSIONE FROM MV2J_VERSIONE";
                    SqlCeCommand cmd = new SqlCeCommand(strsql, conn);
                    da.SelectCommand = cmd;
                    da.Fill(ds, "VERSIONE");
                    table = ds.Tables[0];
                    if (table.Rows.Count != 0)
                    {
                        if (table.Rows[0]["VERSIONE"] != DBNull.Value)
                        {
                            dbVersion = (int)table.Rows[0]["VERSIONE"];
                        }
                    }
                    return dbVersion;
                }
                catch (SqlCeException se)
                {
                    // A SqlCeException with any other code is swallowed without a message and ends
                    // at the final return with 0.
                    if (se.ErrorCode == -2147467259) return 0; //tabella non presente : db senza tabelle
                }
                catch (Exception ex)
                {
                    MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return dbVersion;
                }
                finally
                {
                    // The finally block runs on every path, including the early returns, and
                    // releases the connection, the adapter and the data objects.
                    if (conn != null) conn.Close();
                    if (ds != null) ds.Dispose();
                    da.Dispose();
                    if (table != null) table.Dispose();

                }
                return dbVersion;



           }

        }
        #endregion

        #region altre specie
        /// <summary>
        /// Loads the species rows of record progr from tabella, with WT renamed to WT_PRO. The LEFT
        /// OUTER JOIN keeps rows whose SN has no match in MV2JSPEC, with NAME left null. The result
        /// is a DataSet table named SPE, which is empty on error.
        /// </summary>
        public static DataSet selectSpecie(string progr, string tabella)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand myCommand = new SqlCeCommand("SELECT SN, WT as WT_PRO, NF, WL, FL, NQ, NB, GE, MM, MV2JSPEC.NAME, PROGR" +
                    "  FROM " + tabella + " LEFT OUTER JOIN "+
                    " MV2JSPEC ON " + tabella + ".SN = MV2JSPEC.CODE"+
                    "  WHERE (PROGR = @PROGR)"
                    , conn);
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();
                conn.Open();
                myCommand.Parameters.AddWithValue("@PROGR", progr);
                myDataAdapter.SelectCommand = myCommand;
                myDataAdapter.Fill(ds, "SPE");
                conn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            return ds;
        }

        /// <summary>
        /// Same query as selectSpecie, with one extra condition that drops SN 'BFT' when tonnoRosso
        /// is "1". A null tonnoRosso throws at Equals, and the error is shown by the catch.
        /// </summary>
        public static DataSet selectAltraSpecie(string progr, string tabella, string tonnoRosso)
        {
            DataSet ds = new DataSet();
            try
            {
                String myCommand = "SELECT SN, WT as WT_PRO, NF, WL, FL, NQ, NB, GE, MM, MV2JSPEC.NAME, PROGR" +
                    "  FROM " + tabella + " LEFT OUTER JOIN " +
                    " MV2JSPEC ON " + tabella + ".SN = MV2JSPEC.CODE" +
                    "  WHERE (PROGR = @PROGR) ";
                if (tonnoRosso.Equals("1"))
                {
                    // The condition is appended after the PROGR filter, so it narrows the same
                    // WHERE clause.
                    myCommand = myCommand + " AND SN <>'BFT' ";
                }
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand cmd = new SqlCeCommand(myCommand , conn);
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();
                conn.Open();
                cmd.Parameters.AddWithValue("@PROGR", progr);
                myDataAdapter.SelectCommand = cmd;
                myDataAdapter.Fill(ds, "SPE");
                conn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            return ds;
        }

        #endregion
        #region sens
        /// <summary>
        /// Loads the MV2JFSPESENS rows of record progr. It joins MV2JSPECSENS on SN to get the
        /// species NAME, and MV2JSPECSENS_STAT on STATO to get STATO_DESC. Both joins are outer, so
        /// unmatched codes still return a row with nulls. The result table is named MV2JFSPESENS.
        /// </summary>
        public static DataSet selectSpecieSens(string progr)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString sqls = new sqlString();
                // Both lookup tables have a NAME column, so each one is aliased to keep the two
                // values apart in the result.
                String strSql = "SELECT ID, PROGR, SN,  PESO,  NUMERO,  LUNGHEZZA,  STATO,  MV2JSPECSENS_STAT.NAME AS STATO_DESC,  TARGHETTA,  TARGHETTA_CODE, MV2JSPECSENS.NAME AS NAME, ZONA_FAO, AREA_GSA,TRAPLINE" +
                                "  FROM " +
                                " MV2JFSPESENS " +
                                " LEFT OUTER JOIN MV2JSPECSENS ON MV2JFSPESENS.SN = MV2JSPECSENS.CODE LEFT OUTER JOIN MV2JSPECSENS_STAT ON MV2JFSPESENS.STATO = MV2JSPECSENS_STAT.CODE " +
                                " WHERE " +
                                " (PROGR = @PROGR)";
                SqlCeCommand myCommand = new SqlCeCommand(strSql, conn);
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();
                conn.Open();
                myCommand.Parameters.AddWithValue("@PROGR", progr);
                myDataAdapter.SelectCommand = myCommand;
                myDataAdapter.Fill(ds, "MV2JFSPESENS");
                conn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            return ds;
        }
        #endregion
    }
}
