/*
 * Reads and writes rows of the MV2J_PNO table in a SQL Server Compact database, and builds the
 * outgoing return-notification text from those rows. Each method opens its own SqlCeConnection
 * from App.GB.connstr and runs one command. Some SQL text is inline, and some comes from
 * sqlString.getSqlString with a T_MV2J_PNO key. Database errors are mostly shown in a MessageBoxEx
 * and swallowed, so callers get an empty DataSet, 0 or nothing; restituisceMessaggio instead logs
 * and rethrows. The FLAG_NOTIFICA column ties the methods together: rows with a COD_INVIO are
 * flagged '1', selectNotificaInviata reads the newest flagged row, and a general reset puts every
 * flag back to '0'.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;
using elneTo.core;
using elneTo.Resources;
using elneTo.businessLayer;

namespace elneTo.dataLayer
{
    /// <summary>
    /// Holds no fields, so every call is independent and any instance can be used; all shared
    /// settings come from the static App.GB object.
    /// </summary>
    class DL_MV2J_PNO
    {
        /// <summary>
        /// Metodo che estrae i dati relativi alla notifica preventiva di rientro riferiti ad uno specifico treno.
        /// </summary>
        /// <param name="ir">identificativo ricezione.</param>
        /// <param name="cf">cf trasmittente</param>
        /// <returns>dataset notifica rientro</returns>
        public DataSet select(String ir, String cf)
        {
            // Returned even when the query fails, in which case it holds no tables and callers
            // must check Tables.Count before reading it.
            DataSet ds = new DataSet();
            // Declared outside the try so the finally block can reach it.
            SqlCeConnection sqlConnect = null;

            try
            {
                sqlConnect = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();
                // The SELECT text is looked up by key, and the @CF and @IR parameters added below
                // must match the placeholder names in that text.
                String sqlstr = sql.getSqlString(T_MV2J_PNO.SELECT);
                SqlCeCommand cmd = new SqlCeCommand(sqlstr, sqlConnect);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                sqlConnect.Open();
                cmd.Parameters.AddWithValue("@CF", cf);
                cmd.Parameters.AddWithValue("@IR", ir);
                da.SelectCommand = cmd;
                // The table is named from App.GB.tabellaNotificaRientro, so callers read the
                // result by that name rather than by index.
                da.Fill(ds, App.GB.tabellaNotificaRientro);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero dei dati relativi alla notifica preventiva di rientro. Impossibile proseguire\n" + ex.Message,
                                "Errore",
                                MessageBoxButton.OK,
                                MessageBoxImage.Exclamation,
                                TextAlignment.Center,
                        "",
                        "",
                        "");
            }
            finally
            {
                sqlConnect.Close();
            }
            return ds;
        }

        /// <summary>
        /// Returns every row whose ID_TRIP equals the given value, in a table named "PNO", which
        /// differs from the table name used by select.
        /// </summary>
        public DataSet getNotificaPreventiva(String id_trip)
        {
            DataSet ds = new DataSet();
            SqlCeConnection sqlConnect = null;

            try
            {
                sqlConnect = new SqlCeConnection(App.GB.connstr);
                // The trip id is bound as a parameter rather than concatenated into the SQL text.
                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM MV2J_PNO WHERE ID_TRIP=@id_trip", sqlConnect);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cmd.Parameters.AddWithValue("@id_trip", id_trip);
                sqlConnect.Open();
                da.SelectCommand = cmd;
                // With no matching rows the "PNO" table still exists but is empty; after an error
                // the DataSet has no tables at all.
                da.Fill(ds, "PNO");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero dei dati relativi alla notifica preventiva di rientro. Impossibile proseguire\n" + ex.Message,
                                "Errore",
                                MessageBoxButton.OK,
                                MessageBoxImage.Exclamation,
                                TextAlignment.Center,
                        "",
                        "",
                        "");
            }
            finally
            {
                sqlConnect.Close();
            }
            return ds;
        }

        /// <summary>
        /// Seleziona dalla tabella interna l'ultima notifica di rientro già trasmessa, relativamente
        /// ad un particolare treno.
        /// </summary>
        /// <param name="ir"></param>
        /// <param name="cf"></param>
        /// <returns></returns>
        public DataSet selectNotificaInviata(String ir, String cf)
        {
            DataSet ds = new DataSet();
            SqlCeConnection sqlConnect = null;

            try
            {
                sqlConnect = new SqlCeConnection(App.GB.connstr);
                // The subquery finds the highest PROGR among rows for this IR and CF whose flag is
                // '1', and the outer query returns the row with that PROGR. For example, with
                // PROGR 3, 5 and 7 flagged '1', '1' and '0', only row 5 is returned. If nothing is
                // flagged, MAX yields NULL, IN (NULL) matches nothing, and the table comes back
                // empty.
                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM MV2J_PNO WHERE (PROGR IN(SELECT MAX(PROGR) FROM MV2J_PNO WHERE IR=@IR AND CF=@CF AND FLAG_NOTIFICA='1'))", sqlConnect);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cmd.Parameters.AddWithValue("@IR", ir);
                cmd.Parameters.AddWithValue("@CF", cf);
                sqlConnect.Open();
                da.SelectCommand = cmd;
                // The result table is named "PNO", as in getNotificaPreventiva.
                da.Fill(ds, "PNO");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero dei dati relativi alla notifica preventiva di rientro. Impossibile proseguire\n" + ex.Message,
                                "Errore",
                                MessageBoxButton.OK,
                                MessageBoxImage.Exclamation,
                                TextAlignment.Center,
                        "",
                        "",
                        "");
            }
            finally
            {
                sqlConnect.Close();
            }
            return ds;
        }

        /// <summary>
        /// Metodo per aggiornare il flag relativo all’invio della notifica di rientro
        /// </summary>
        /// <param name="flag">valore flag</param>
        /// <param name="progr">progressivo riga</param>
        public void updateFlagInvioNotifica(String flag, String progr)
        {
            try
            {
                SqlCeConnection sqlConnect = new SqlCeConnection(App.GB.connstr);
                sqlConnect.Open();
                SqlCeCommand cmd = new SqlCeCommand("UPDATE MV2J_PNO SET FLAG_NOTIFICA=@FLAG WHERE PROGR=@PROGR", sqlConnect);
                // A null flag is written as an empty string, not as a database NULL, so that row
                // no longer matches FLAG_NOTIFICA='1' or '0'.
                cmd.Parameters.AddWithValue("@FLAG", flag ?? "");
                // progr is passed as a string, and the provider converts it to the column type
                // when the command runs.
                cmd.Parameters.AddWithValue("@PROGR", progr);
                cmd.ExecuteNonQuery();
                sqlConnect.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nell'aggiornamento del flag di notifica.Impossibile proseguire.\n" + ex.Message,
                                        "Errore",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Exclamation,
                                        TextAlignment.Center,
                                        "",
                                        "",
                                        "");
            }
        }

        /// <summary>
        /// Metodo per aggiornare il flag relativo all’invio della notifica rientro per tutta la tabella
        /// </summary>
        public void updateFlagNotificaInvioGenerale()
        {
            try
            {
                SqlCeConnection sqlConnect = new SqlCeConnection(App.GB.connstr);
                sqlConnect.Open();
                // Only rows currently flagged '1' change. Afterwards selectNotificaInviata finds
                // nothing until a flag is set to '1' again.
                SqlCeCommand cmd = new SqlCeCommand("UPDATE MV2J_PNO SET FLAG_NOTIFICA='0' WHERE FLAG_NOTIFICA='1'", sqlConnect);
                cmd.ExecuteNonQuery();
                sqlConnect.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nell'aggiornamento del flag di notifica.Impossibile proseguire.\n" + ex.Message,
                                        "Errore",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Exclamation,
                                        TextAlignment.Center,
                                        "",
                                        "",
                                        "");
            }
        }

        /// <summary>
        /// Metodo che restituisce la condizione di blocco relativa al progressivo
        /// </summary>
        /// <param name="progr">codice progressivo</param>
        /// <returns></returns>
        public DataSet selectConditionProgr(String progr)
        {
            DataSet ds = new DataSet();
            sqlString sql = new sqlString();
            // The SQL text is fetched before the try block, so an exception from getSqlString
            // reaches the caller instead of a message box.
            String sqlStr = sql.getSqlString(T_MV2J_PNO.SELECTCONDITIONPROGR);
            try
            {
                SqlCeConnection sqlConnect = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand cmd = new SqlCeCommand(sqlStr, sqlConnect);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                sqlConnect.Open();
                // The single @PROGR parameter must match the placeholder in the
                // SELECTCONDITIONPROGR text.
                cmd.Parameters.AddWithValue("@PROGR", progr);
                da.SelectCommand = cmd;
                // The result uses the same table name as select, so both results are read the same
                // way.
                da.Fill(ds, App.GB.tabellaNotificaRientro);
                sqlConnect.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message,
                                        "Errore",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Exclamation,
                                        TextAlignment.Center,
                                        "",
                                        "",
                                        "");
            }
            return ds;
        }

        /// <summary>
        /// Metodo che inserisce una notifica preventiva di rientro.
        /// </summary>
        /// <param name="ir">chiave tabella ir/cf</param>
        /// <param name="pd_pt">periodo di deposito presunto</param>
        /// <param name="da_ti">data ora provvedimento effettuazione ti</param>
        /// <param name="po">impianto di origine</param>
        /// <param name="pc">impianto di composizione</param>
        /// <param name="cod_invio">progressivo notifiche di rientro trasmesso con successo</param>
        /// <param name="cf">codice fiscale trasmittente</param>
        /// <param name="flagTonnoRosso">conferma se treno con tonnellaggio rosso</param>
        /// <returns></returns>
        public int insert(String ir, String pd_pt, String po, String da_ti, String pc, String cod_invio, String cf, String flagTonnoRosso, String ds, String data_sez)
        {
            // Stays 0 unless both the insert and the identity read succeed, so 0 is what a caller
            // receives after any failure.
            int key = 0;
            sqlString sql = new sqlString();
            String sqlStr = sql.getSqlString(T_MV2J_PNO.INSERT);
            try
            {
                SqlCeConnection sqlConnect = new SqlCeConnection(App.GB.connstr);
                sqlConnect.Open();

                SqlCeCommand cmd = new SqlCeCommand(sqlStr, sqlConnect);
                cmd.Parameters.AddWithValue("@IR", ir);
                // A null or empty pd_pt is stored as NULL. Any other value is parsed with
                // Convert.ToDateTime under the current culture, and a FormatException lands in the
                // general catch below.
                if (!string.IsNullOrEmpty(pd_pt))
                    cmd.Parameters.AddWithValue("@PD_PT", Convert.ToDateTime(pd_pt));
                else cmd.Parameters.AddWithValue("@PD_PT", DBNull.Value);

                // da_ti is not optional: an empty string throws FormatException, while a null
                // string converts to DateTime.MinValue and is inserted as that date.
                cmd.Parameters.AddWithValue("@DA_TI", Convert.ToDateTime(da_ti));
                cmd.Parameters.AddWithValue("@PO", po);
                cmd.Parameters.AddWithValue("@PC", pc);
                cmd.Parameters.AddWithValue("@DS", ds);
                cmd.Parameters.AddWithValue("@FLAG_TONNOROSSO", flagTonnoRosso);
                // ID_TRIP is not a parameter of this method. It is read from
                // App.GB.codiceUnivocoPartenza, so the row is tied to whatever trip is current in
                // the global state at call time.
                cmd.Parameters.AddWithValue("@ID_TRIP", App.GB.codiceUnivocoPartenza);
                // @COD_INVIO is added as an explicit Int DBNull when the caller passes the literal
                // string "NULL". Any other value is passed through as given.
                if (cod_invio == "NULL")
                    cmd.Parameters.Add("@COD_INVIO", SqlDbType.Int).Value = DBNull.Value;
                else cmd.Parameters.AddWithValue("@COD_INVIO", cod_invio);
                // Parameters are added by name, so their order does not matter as long as each
                // name appears in the INSERT text.
                cmd.Parameters.AddWithValue("@CF", cf);
                // data_sez follows the same parsing rule as da_ti: empty throws, null becomes
                // DateTime.MinValue.
                cmd.Parameters.AddWithValue("@DATA_SEZ", Convert.ToDateTime(data_sez));
                cmd.ExecuteNonQuery();

                // The identity query must run on the same open connection, right after the insert,
                // for @@IDENTITY to return the key the insert just generated.
                SqlCeCommand cmd1 = sqlConnect.CreateCommand();
                cmd1.CommandText = "SELECT @@IDENTITY";
                // The new row's identity value becomes the method's return value.
                key = Convert.ToInt32(cmd1.ExecuteScalar());
                sqlConnect.Close();
            }
            catch (SqlCeException ex)
            {
                // This specific SqlCe error code is reported as an invalid date. Any other
                // SqlCeException shows its own message, and the method returns 0.
                if (ex.ErrorCode == -2147467259)
                    MessageBoxEx.Show("La data inserita non è valida.", "Errore",
                                MessageBoxButton.OK,
                                MessageBoxImage.Exclamation,
                                TextAlignment.Center,
                        "",
                        "",
                        "");
                else
                    MessageBoxEx.Show(ex.Message, "Errore",
                                MessageBoxButton.OK,
                                MessageBoxImage.Exclamation,
                                TextAlignment.Center,
                        "",
                        "",
                        "");

            }
            catch (Exception ex)
            {
                // Catches non-SqlCe failures, such as date parsing errors from Convert.ToDateTime,
                // shows the message, and leaves key at 0.
                MessageBoxEx.Show(ex.Message,
                                    "Errore",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Exclamation,
                                    TextAlignment.Center,
                            "",
                            "",
                            "");
            }
            return key;
        }

        /// <summary>
        /// Metodo che modifica per intero una notifica di rientro in stato INVIATA
        /// </summary>
        /// <param name="pd_pt">pd_pt</param>
        /// <param name="da_ti">data ora provvedimento effettuazione ti</param>
        /// <param name="po">impianto origine</param>
        /// <param name="pc">impianto di composizione</param>
        /// <param name="cf">codice fiscale trasmittente</param>
        /// <returns></returns>
        public int update(String pd_pt, String da_ti, String po, String pc, String cf, String ds, String data_sez)
        {
            // Holds the number of rows the UPDATE changed. It is 0 both when no row matched and
            // when an error was shown.
            int key = 0;
            try
            {
                SqlCeConnection sqlConnect = new SqlCeConnection(App.GB.connstr);
                sqlConnect.Open();
                sqlString sql = new sqlString();
                // Which rows are changed depends on the WHERE clause of the UPDATE text, and no
                // identifying key is passed here besides the parameters below.
                String sqlStr = sql.getSqlString(T_MV2J_PNO.UPDATE);
                SqlCeCommand cmd = new SqlCeCommand(sqlStr, sqlConnect);

                // Same rule as in insert: a null or empty pd_pt clears the column to NULL, and
                // anything else must parse as a date.
                if (!string.IsNullOrEmpty(pd_pt))
                    cmd.Parameters.AddWithValue("@PD_PT", Convert.ToDateTime(pd_pt));
                else cmd.Parameters.AddWithValue("@PD_PT", DBNull.Value);

                cmd.Parameters.AddWithValue("@DA_TI", Convert.ToDateTime(da_ti));
                cmd.Parameters.AddWithValue("@PO", po);
                cmd.Parameters.AddWithValue("@PC", pc);
                cmd.Parameters.AddWithValue("@CF", cf);
                cmd.Parameters.AddWithValue("@DS", ds);
                // data_sez must parse as a date. Empty throws and shows a message box, while null
                // is stored as DateTime.MinValue.
                cmd.Parameters.AddWithValue("@DATA_SEZ", Convert.ToDateTime(data_sez));
                key = cmd.ExecuteNonQuery(); //ritorna il numero di righe di righe modificate
                sqlConnect.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message,
                                    "Errore",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Exclamation,
                                    TextAlignment.Center,
                            "",
                            "",
                            "");
            }
            return key;
        }

        /// <summary>
        /// Metodo che recupera il progressivo della notifica rientro da aggiornare
        /// </summary>
        /// <returns></returns>
        public String progrUpdate()
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection sqlConnect = new SqlCeConnection(App.GB.connstr);
                // MAX without GROUP BY returns exactly one row, giving the highest PROGR among
                // rows that have no COD_INVIO yet. If there are no such rows, that one value is
                // NULL.
                SqlCeCommand cmd = new SqlCeCommand("SELECT MAX(PROGR) FROM [MV2J_PNO] WHERE ([COD_INVIO] IS NULL)", sqlConnect);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                sqlConnect.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, App.GB.tabellaNotificaRientro);
                sqlConnect.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message,
                                    "Errore",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Exclamation,
                                    TextAlignment.Center,
                            "",
                            "",
                            "");
            }
            // A NULL maximum becomes an empty string through DBNull.ToString(), so callers receive
            // "" when no row is waiting to be sent.
            return ds.Tables[0].Rows[0][0].ToString();
        }

        /// <summary>
        /// Metodo per l'estrazione dei dati utili all'invio del messaggio di notifica di rientro.
        /// </summary>
        public FlussiDichiarazione restituisceMessaggio()
        {

            // Returned without a message or progressive set when the source data has no rows.
            FlussiDichiarazione flusso = new FlussiDichiarazione();
            string messaggio = "";
            string ultimoProgr = "";
            try
            {
                // Reads the data to send from the table named in App.GB.tabellaNotificaRientro.
                DataSet dsNotificaRientro = Utility.selectMessaggio(App.GB.tabellaNotificaRientro);

                // Both checks are needed: Tables[0] would fail on an empty DataSet, and Rows[0]
                // would fail on an empty table.
                if (dsNotificaRientro.Tables.Count != 0 && dsNotificaRientro.Tables[0].Rows.Count != 0)
                {
                    // The <CR> block is built from the first row only, and only when that row's
                    // PROGR_COR holds a value; otherwise the message starts directly with <DT>.
                    if (dsNotificaRientro.Tables[0].Rows[0]["PROGR_COR"] != DBNull.Value)
                    {
                        // The block holds PROGR, DATA_COR and ID_TRIP, each followed by a
                        // semicolon, between <CR> and </CR>.
                        messaggio += "<CR>";
                        messaggio += dsNotificaRientro.Tables[0].Rows[0]["PROGR"].ToString() + ";";
                        messaggio += Utility.getDataFormattata(dsNotificaRientro.Tables[0].Rows[0]["DATA_COR"]) + ";";
                        messaggio += dsNotificaRientro.Tables[0].Rows[0]["ID_TRIP"].ToString() + ";";
                        messaggio += "</CR>";
                    }
                    messaggio += "<DT>";
                    // Each row adds the same ten semicolon-terminated fields in a fixed order,
                    // with no row separator. Two rows with PROGR 4 and 5 give "<DT>4;…;5;…;</DT>".
                    for (int i = 0; i < dsNotificaRientro.Tables[0].Rows.Count; i++)
                    {
                        // Overwritten on every pass, so after the loop it holds the PROGR of the
                        // last row in the DataSet's order, and that is the value passed to
                        // setProgr.
                        ultimoProgr = dsNotificaRientro.Tables[0].Rows[i]["PROGR"].ToString();
                        messaggio += dsNotificaRientro.Tables[0].Rows[i]["PROGR"].ToString() + ";";
                        // Date columns go through Utility.getDataFormattata, while the other
                        // columns use plain ToString, so DBNull values in them become empty
                        // fields.
                        messaggio += Utility.getDataFormattata(dsNotificaRientro.Tables[0].Rows[i]["DA_TI"]) + ";";
                        messaggio += dsNotificaRientro.Tables[0].Rows[i]["PO"].ToString() + ";";
                        messaggio += Utility.getDataFormattata(dsNotificaRientro.Tables[0].Rows[i]["PD_PT"]) + ";";
                        messaggio += dsNotificaRientro.Tables[0].Rows[i]["LT"].ToString() + ";";
                        messaggio += dsNotificaRientro.Tables[0].Rows[i]["LG"].ToString() + ";";
                        messaggio += dsNotificaRientro.Tables[0].Rows[i]["PC"].ToString() + ";";
                        messaggio += Utility.getDataFormattata(dsNotificaRientro.Tables[0].Rows[i]["DS"]) + ";";
                        messaggio += dsNotificaRientro.Tables[0].Rows[i]["ID_TRIP"].ToString() + ";";
                        messaggio += Utility.getDataFormattata(dsNotificaRientro.Tables[0].Rows[i]["DATA_SEZ"]) + ";";
                    }
                    messaggio += "</DT>";
                    // The message and the progressive are set only here, after the whole <DT>
                    // block has been closed.
                    flusso.setMessaggio(messaggio);
                    flusso.setProgr(ultimoProgr);

                }

            }
            catch (Exception we)
            {
                // Unlike the other methods, a failure here is written to the log and rethrown, so
                // the caller must handle it.
                Log.LogWrite(we.Message, Log.logType.error, "", "");
                throw we;
            }
            return flusso;
        }

        /// <summary>
        /// Metodo per aggiornare il flag relativo all’invio della notifica di rientro
        /// </summary>
        public void updateFlagInvioNotifica()
        {
            try
            {
                SqlCeConnection sqlConnect = new SqlCeConnection(App.GB.connstr);
                sqlConnect.Open();
                // Every row with a COD_INVIO is marked '1', whatever its previous flag, while rows
                // inserted with a NULL COD_INVIO stay unflagged and remain visible to progrUpdate.
                SqlCeCommand cmd = new SqlCeCommand("UPDATE MV2J_PNO SET FLAG_NOTIFICA='1' WHERE COD_INVIO IS NOT NULL", sqlConnect);
                cmd.ExecuteNonQuery();
                sqlConnect.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nell'aggiornamento del flag di notifica.Impossibile proseguire.\n" + ex.Message,
                                        "Errore",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Exclamation,
                                        TextAlignment.Center,
                                        "",
                                        "",
                                        "");
            }
        }
    }
}
