/*
 * Reads and writes the installation record kept in the MV2JANAG table of the SQL Server Compact
 * database at App.GB.connstr. select loads the whole table into a DataSet, using SQL text that
 * core.sqlString resolves from a resource. Most update methods call select first, take the IR of
 * the first row, and then run an UPDATE filtered on that IR, so they write nothing when the table
 * is empty or the read fails. Each method opens its own connection and closes it after the command
 * succeeds. select and selectIdAssociazione show errors in a message box and return an empty
 * result, while the other methods rethrow a new Exception that carries the original error text.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Data;

namespace elneTo.dataLayer
{
    /// <summary>
    /// Incapsula le Stored Procedure dei dati Anagrafici relative ad una installazione
    /// </summary>
    class DL_MV2JANAG
    {       
        #region GET METHODS

        /// <summary>
        /// Restituisce tutti i dati Anagrafici relativi ad una installazione (Dataset)
        /// </summary>              
        public DataSet select()
        {
            // Created outside the try so the caller always gets a DataSet back. After a failure it
            // may hold no tables, which is why the update methods below test Tables.Count before
            // reading a row.
            DataSet result = new DataSet();
            try
            {
                SqlCeConnection connessione = new SqlCeConnection(App.GB.connstr);
                core.sqlString stringaSql = new core.sqlString();
                // The SELECT text is not written inline: core.sqlString resolves it from the
                // T_MV2JANAG.SELECT resource, so the columns returned are defined there.
                string sql = stringaSql.getSqlString(Resources.T_MV2JANAG.SELECT);
                SqlCeCommand comando = new SqlCeCommand(sql, connessione);
                SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();
                connessione.Open();
                dataAdapter.SelectCommand = comando;
                // The table is named MV2JANAG, but the update methods read it as Tables[0]; that
                // matches only while this is the only table filled into the DataSet.
                dataAdapter.Fill(result, "MV2JANAG");                
                connessione.Close();
            }
            catch (Exception e)
            {
                // The error is shown and not rethrown, so a failed read reaches the caller as a
                // DataSet with no tables.
                MessageBoxEx.Show(e.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);                
            }
            return result;
        }
        #endregion GET METHODS

        #region OTHER METHODS
        /// <summary>
        /// Inserisce i dati Anagrafici relativi ad una installazione
        /// </summary>
        public void insert(string IR, string RC, string XR, string NA, string IN, string IM, string PORTACOM, string PORTACOMTHRANE, string id_associazione,
            string abil_tonno_rosso, string white_list, string int_camp_sforzo, double lunghezza)
        {
            try
            {
                SqlCeConnection connessione = new SqlCeConnection(App.GB.connstr);
                core.sqlString stringaSql = new core.sqlString();
                string sql = stringaSql.getSqlString(Resources.T_MV2JANAG.INSERT);
                SqlCeCommand comando = new SqlCeCommand(sql, connessione);
                // Parameter names have to match the placeholders in the T_MV2JANAG.INSERT resource
                // text; all values except the length are sent as strings.
                comando.Parameters.AddWithValue("@IR", IR);
                comando.Parameters.AddWithValue("@RC", RC);
                comando.Parameters.AddWithValue("@XR", XR);
                comando.Parameters.AddWithValue("@NA", NA);
                comando.Parameters.AddWithValue("@IN", IN);
                comando.Parameters.AddWithValue("@IM", IM);
                // An explicit double-to-decimal cast: 12.5 becomes 12.5m, while NaN or a value
                // outside the decimal range raises OverflowException, which the catch below turns
                // into the insert error.
                decimal df = (decimal)lunghezza;
                // Added with an explicit SqlDbType.Decimal instead of AddWithValue, so @LFT is
                // sent with a decimal type whatever type AddWithValue would infer.
                comando.Parameters.Add("@LFT", SqlDbType.Decimal).Value = df;
                comando.Parameters.AddWithValue("@PORTACOM", PORTACOM);
                comando.Parameters.AddWithValue("@PORTACOMTHRANE", PORTACOMTHRANE);
                comando.Parameters.AddWithValue("@ID_ASSOCIAZIONE", id_associazione);
                comando.Parameters.AddWithValue("@ABIL_TONNO_ROSSO", abil_tonno_rosso);
                comando.Parameters.AddWithValue("@WHITE_LIST", white_list);
                comando.Parameters.AddWithValue("@INT_CAMP_SFORZO", int_camp_sforzo);
                connessione.Open();
                comando.ExecuteNonQuery();
                connessione.Close();
            }
            catch (Exception e)
            {
                // Only e.Message is copied into the new exception, so the original type and stack
                // trace are not carried to the caller, who must catch Exception.
                throw new Exception("Errore durante l'inserimento dei dati angrafici. Impossibile proseguire Err: " + e.Message);

            }
        }

        /// <summary>
        /// Aggiorna l'abilitazione Tonno Rosso dell'installazione
        /// </summary>
        public void updateAbilitazioneTonnoRosso(string valore)
        {
            try
            {
                #region recupero IR
                // IR keeps its empty default only when no row exists, and in that case the UPDATE
                // below is skipped, so an empty IR is never sent.
                string IR = "";
                // select shares no state with the instance, so reading through a new object gives
                // the same result as calling select on this one.
                DL_MV2JANAG d = new DL_MV2JANAG();
                DataSet db = new DataSet();
                db = d.select();
                // Both tests are needed. A failed select yields no tables, and a successful one
                // may yield an empty table. In either case the method returns without writing and
                // without raising an error, apart from the message box select may already have
                // shown.
                if (db.Tables.Count > 0)
                    if (db.Tables[0].Rows.Count > 0)
                    {
                        // Only the first row's IR is taken, and every row carrying that IR
                        // receives the new value.
                        IR = db.Tables[0].Rows[0]["IR"].ToString();
                #endregion
                        // The #region marker above is only an editor fold, so these statements
                        // still run inside the braces of the row test.
                        SqlCeConnection connessione = new SqlCeConnection(App.GB.connstr);
                        // valore is stored as given. The string is not checked or converted before
                        // it reaches ABIL_TONNO_ROSSO.
                        SqlCeCommand comando = new SqlCeCommand("UPDATE MV2JANAG SET ABIL_TONNO_ROSSO=@ABIL_TONNO_ROSSO WHERE IR=@IR ", connessione);
                        comando.Parameters.AddWithValue("@IR", IR);
                        comando.Parameters.AddWithValue("@ABIL_TONNO_ROSSO", valore);
                        connessione.Open();
                        comando.ExecuteNonQuery();
                        connessione.Close();
                    }
            }
            catch (Exception e)
            {
                // Both a failed connection and a failed UPDATE end here, wrapped with the message
                // text only.
                throw new Exception("Errore durante l'aggiornamento della licenza Tonno Rosso. Impossibile proseguire Err: " + e.Message);

            }
        }

        /// <summary>
        /// Aggiorna l'abilitazione della Trap Line dell'installazione
        /// </summary>
        public void updateAbilitazioneTrapLine(string valore)
        {
            // Follows the same read-then-update sequence as updateAbilitazioneTonnoRosso, writing
            // valore into ABIL_TRAP_LINE for the first row's IR. Nothing is written when MV2JANAG
            // has no rows.
            try
            {
                #region recupero IR
                string IR = "";
                DL_MV2JANAG d = new DL_MV2JANAG();
                DataSet db = new DataSet();
                db = d.select();
                if (db.Tables.Count > 0)
                    if (db.Tables[0].Rows.Count > 0)
                    {
                        IR = db.Tables[0].Rows[0]["IR"].ToString();
                #endregion
                        SqlCeConnection connessione = new SqlCeConnection(App.GB.connstr);
                        SqlCeCommand comando = new SqlCeCommand("UPDATE MV2JANAG SET ABIL_TRAP_LINE=@ABIL_TRAP_LINE WHERE IR=@IR ", connessione);
                        comando.Parameters.AddWithValue("@IR", IR);
                        comando.Parameters.AddWithValue("@ABIL_TRAP_LINE", valore);
                        connessione.Open();
                        comando.ExecuteNonQuery();
                        connessione.Close();
                    }
            }
            catch (Exception e)
            {
                // Any failure opening the connection or running the UPDATE is rethrown with the
                // original message appended.
                throw new Exception("Errore durante l'aggiornamento della licenza della Trap Line. Impossibile proseguire Err: " + e.Message);

            }
        }

        /// <summary>
        /// Writes valore into ABIL_ENTRATA_USCITA for the IR of the first MV2JANAG row. It uses the
        /// same read-then-update steps and leaves the table untouched when it is empty.
        /// </summary>
        public void updateAbilitazioneEntrataUscita(string valore)
        {
            try
            {
                #region recupero IR
                string IR = "";
                DL_MV2JANAG d = new DL_MV2JANAG();
                DataSet db = new DataSet();
                db = d.select();
                if (db.Tables.Count > 0)
                    if (db.Tables[0].Rows.Count > 0)
                    {
                        // The first row's IR selects which rows the UPDATE below reaches.
                        IR = db.Tables[0].Rows[0]["IR"].ToString();
                #endregion
                        SqlCeConnection connessione = new SqlCeConnection(App.GB.connstr);
                        SqlCeCommand comando = new SqlCeCommand("UPDATE MV2JANAG SET ABIL_ENTRATA_USCITA=@ABIL_ENTRATA_USCITA WHERE IR=@IR ", connessione);
                        comando.Parameters.AddWithValue("@IR", IR);
                        comando.Parameters.AddWithValue("@ABIL_ENTRATA_USCITA", valore);
                        connessione.Open();
                        comando.ExecuteNonQuery();
                        connessione.Close();
                    }
            }
            catch (Exception e)
            {
                throw new Exception("Errore durante l'aggiornamento dell'abilitazione della notifica di Entrata/Uscita. Impossibile proseguire Err: " + e.Message);

            }
        }

        /// <summary>
        /// Writes valore into APP_UPDATED for the first row's IR. If select returns no row, the
        /// call completes without writing anything.
        /// </summary>
        public void updateAggiornamentoApp(string valore)
        {
            try
            {
                #region recupero IR
                string IR = "";
                DL_MV2JANAG d = new DL_MV2JANAG();
                DataSet db = new DataSet();
                db = d.select();
                if (db.Tables.Count > 0)
                    if (db.Tables[0].Rows.Count > 0)
                    {
                        IR = db.Tables[0].Rows[0]["IR"].ToString();
                #endregion
                        SqlCeConnection connessione = new SqlCeConnection(App.GB.connstr);
                        SqlCeCommand comando = new SqlCeCommand("UPDATE MV2JANAG SET APP_UPDATED=@APP_UPDATED WHERE IR=@IR ", connessione);
                        comando.Parameters.AddWithValue("@IR", IR);
                        comando.Parameters.AddWithValue("@APP_UPDATED", valore);
                        connessione.Open();
                        comando.ExecuteNonQuery();
                        connessione.Close();
                    }
            }
            catch (Exception e)
            {
                // The wrapped message carries the original e.Message at its end.
                throw new Exception("Errore durante l'aggiornamento della licenza Tonno Rosso. Impossibile proseguire Err: " + e.Message);

            }
        }

        /// <summary>
        /// Aggiorna i dati del residuo titolo dell'installazione
        /// </summary>
        public void updateResiduoTitolo(string data_scadenza, string gg_residui, string invio_alert)
        {
            // Follows the same first-row IR lookup as the other update methods. The three values
            // are then written in a single UPDATE, so for that IR they change together or not at
            // all.
            try
            {
                #region recupero IR
                string IR = "";
                DL_MV2JANAG d = new DL_MV2JANAG();
                DataSet db = new DataSet();
                db = d.select();
                if (db.Tables.Count > 0)
                    if (db.Tables[0].Rows.Count > 0)
                    {
                        IR = db.Tables[0].Rows[0]["IR"].ToString();
                #endregion
                        SqlCeConnection connessione = new SqlCeConnection(App.GB.connstr);
                        // All three parameters are passed as strings, so any format the TIT_
                        // columns require has to be produced by the caller.
                        SqlCeCommand comando = new SqlCeCommand("UPDATE MV2JANAG SET TIT_DATA_SCADENZA=@TIT_DATA_SCADENZA, TIT_GG_RESIDUI=@TIT_GG_RESIDUI, TIT_ALERT=@TIT_ALERT WHERE IR=@IR ", connessione);
                        comando.Parameters.AddWithValue("@IR", IR);
                        comando.Parameters.AddWithValue("@TIT_DATA_SCADENZA", data_scadenza);
                        comando.Parameters.AddWithValue("@TIT_GG_RESIDUI", gg_residui);
                        comando.Parameters.AddWithValue("@TIT_ALERT", invio_alert);

                        connessione.Open();
                        comando.ExecuteNonQuery();
                        connessione.Close();
                    }
            }
            catch (Exception e)
            {
                // Wraps the original message; the type and stack trace of the failure are not
                // kept.
                throw new Exception("Errore durante l'aggiornamento dei dati del residuo titolo. Impossibile proseguire Err: " + e.Message);

            }
        }

        /// <summary>
        /// Aggiorna i dati del pregresso dell'installazione
        /// </summary>
        public void updatePregresso(string PREGRESSO_ENABLE, string PREGRESSO_DATA_INIZIO, string PREGRESSO_DATA_TERMINE)
        {
            // Reads the IR of the first MV2JANAG row and then sets the three PREGRESSO_ columns in
            // one statement, so the enable flag and both dates stay consistent with each other.
            try
            {
                #region recupero IR
                string IR = "";
                DL_MV2JANAG d = new DL_MV2JANAG();
                DataSet db = new DataSet();
                db = d.select();
                if (db.Tables.Count > 0)
                    if (db.Tables[0].Rows.Count > 0)
                    {
                        IR = db.Tables[0].Rows[0]["IR"].ToString();
                #endregion
                        SqlCeConnection connessione = new SqlCeConnection(App.GB.connstr);
                        // The two dates go to the database as the strings received. No parsing
                        // happens here, so their format is the caller's responsibility.
                        SqlCeCommand comando = new SqlCeCommand("UPDATE MV2JANAG SET PREGRESSO_ENABLE=@PREGRESSO_ENABLE, PREGRESSO_DATA_INIZIO=@PREGRESSO_DATA_INIZIO, PREGRESSO_DATA_TERMINE=@PREGRESSO_DATA_TERMINE WHERE IR=@IR ", connessione);
                        comando.Parameters.AddWithValue("@IR", IR);
                        comando.Parameters.AddWithValue("@PREGRESSO_ENABLE", PREGRESSO_ENABLE);
                        comando.Parameters.AddWithValue("@PREGRESSO_DATA_INIZIO", PREGRESSO_DATA_INIZIO);
                        comando.Parameters.AddWithValue("@PREGRESSO_DATA_TERMINE", PREGRESSO_DATA_TERMINE);

                        connessione.Open();
                        comando.ExecuteNonQuery();
                        connessione.Close();
                    }
            }
            catch (Exception e)
            {
                throw new Exception("Errore durante l'aggiornamento dei dati del pregresso. Impossibile proseguire Err: " + e.Message);

            }
        }


        /// <summary>
        /// Aggiorna lo stato del flag Rilevazione Tonno Rosso presente nella MV2JANAG
        /// </summary>
        public void updateTracciaturaTonnoRosso(string valore)
        {
            // Writes valore into TRACC_TONNO_ROSSO through the same select-then-update sequence,
            // keyed on the first row's IR.
            try
            {
                #region recupero IR
                string IR = "";
                DL_MV2JANAG d = new DL_MV2JANAG();
                DataSet db = new DataSet();
                db = d.select();
                if (db.Tables.Count > 0)
                    if (db.Tables[0].Rows.Count > 0)
                    {
                        IR = db.Tables[0].Rows[0]["IR"].ToString();
                #endregion
                        SqlCeConnection connessione = new SqlCeConnection(App.GB.connstr);
                        SqlCeCommand comando = new SqlCeCommand("UPDATE MV2JANAG SET TRACC_TONNO_ROSSO=@TRACC_TONNO_ROSSO WHERE IR=@IR ", connessione);
                        comando.Parameters.AddWithValue("@IR", IR);
                        comando.Parameters.AddWithValue("@TRACC_TONNO_ROSSO", valore);
                        connessione.Open();
                        comando.ExecuteNonQuery();
                        connessione.Close();
                    }
            }
            catch (Exception e)
            {
                // The same message text is used by updatePresenzaInWhiteList, updateIntCampSforzo
                // and update, so only the appended e.Message tells these methods apart.
                throw new Exception("Errore durante l'aggiornamento dei dati anagrafici. Impossibile proseguire Err: " + e.Message);

            }
        }

        /// <summary>
        /// Aggiorna lo stato del flag di presenza in White List presente nella MV2JANAG
        /// </summary>
        public void updatePresenzaInWhiteList(string valore)
        {
            // Stores valore in WHITE_LIST for the first row's IR, and does nothing when select
            // returns no rows.
            try
            {
                #region recupero IR
                string IR = "";
                DL_MV2JANAG d = new DL_MV2JANAG();
                DataSet db = new DataSet();
                db = d.select();
                if (db.Tables.Count > 0)
                    if (db.Tables[0].Rows.Count > 0)
                    {
                        IR = db.Tables[0].Rows[0]["IR"].ToString();
                #endregion
                        SqlCeConnection connessione = new SqlCeConnection(App.GB.connstr);
                        SqlCeCommand comando = new SqlCeCommand("UPDATE MV2JANAG SET WHITE_LIST=@WHITE_LIST WHERE IR=@IR ", connessione);
                        comando.Parameters.AddWithValue("@IR", IR);
                        comando.Parameters.AddWithValue("@WHITE_LIST", valore);
                        connessione.Open();
                        comando.ExecuteNonQuery();
                        connessione.Close();
                    }
            }
            catch (Exception e)
            {
                throw new Exception("Errore durante l'aggiornamento dei dati anagrafici. Impossibile proseguire Err: " + e.Message);

            }
        }


        /// <summary>
        /// Aggiorna lo stato del flag Rilevazione intensità campo sforzo presente nella tabella MV2JANAG
        /// </summary>
        public void updateIntCampSforzo(string valore)
        {
            // Stores valore in INT_CAMP_SFORZO for the first row's IR, using the same lookup as
            // the other single-column updates.
            try
            {
                #region recupero IR
                string IR = "";
                DL_MV2JANAG d = new DL_MV2JANAG();
                DataSet db = new DataSet();
                db = d.select();
                if (db.Tables.Count > 0)
                    if (db.Tables[0].Rows.Count > 0)
                    {
                        IR = db.Tables[0].Rows[0]["IR"].ToString();
                #endregion
                        SqlCeConnection connessione = new SqlCeConnection(App.GB.connstr);
                        SqlCeCommand comando = new SqlCeCommand("UPDATE MV2JANAG SET INT_CAMP_SFORZO=@INT_CAMP_SFORZO WHERE IR=@IR ", connessione);
                        comando.Parameters.AddWithValue("@IR", IR);
                        comando.Parameters.AddWithValue("@INT_CAMP_SFORZO", valore);
                        connessione.Open();
                        comando.ExecuteNonQuery();
                        connessione.Close();
                    }
            }
            catch (Exception e)
            {
                throw new Exception("Errore durante l'aggiornamento dei dati anagrafici. Impossibile proseguire Err: " + e.Message);

            }
        }


        /// <summary>
        /// Aggiorna i dati Anagrafici relativi all'installazione identificata da IRVECCHIO
        /// </summary>
        public void update(string IR, string RC, string XR, string NA, string IN, string IM, string IRVECCHIO, string PORTACOM, string PORTACOMTHRANE,
            string abil_tonno_rosso, string white_list, string int_camp_sforzo)
        {
            // Unlike the single-column updates, this method does not read the table first. The
            // caller supplies the current key as IRVECCHIO.
            try
            {
                SqlCeConnection connessione = new SqlCeConnection(App.GB.connstr);
                // The row is matched on IRVECCHIO and IR is overwritten, so the same call can
                // change the key. If IRVECCHIO matches no row, nothing changes and no error is
                // raised. IN is bracketed because it is an SQL keyword. The @LFT and
                // @ID_ASSOCIAZIONE values that insert sends are not touched here.
                SqlCeCommand comando = new SqlCeCommand("UPDATE MV2JANAG SET IR=@IR,RC=@RC,XR=@XR,NA=@NA,[IN]=@IN,IM=@IM,PORTACOM=@PORTACOM,PORTACOMTHRANE=@PORTACOMTHRANE,ABIL_TONNO_ROSSO=@ABIL_TONNO_ROSSO,WHITE_LIST=@WHITE_LIST,INT_CAMP_SFORZO=@INT_CAMP_SFORZO WHERE IR=@IRVECCHIO ", connessione);
                comando.Parameters.AddWithValue("@IR", IR);
                // @IRVECCHIO is the only value used to pick the row; @IR is the new value written
                // into that row.
                comando.Parameters.AddWithValue("@IRVECCHIO", IRVECCHIO);
                comando.Parameters.AddWithValue("@RC", RC);
                comando.Parameters.AddWithValue("@XR", XR);
                comando.Parameters.AddWithValue("@NA", NA);
                comando.Parameters.AddWithValue("@IN", IN);
                comando.Parameters.AddWithValue("@IM", IM);
                comando.Parameters.AddWithValue("@PORTACOM", PORTACOM);
                comando.Parameters.AddWithValue("@PORTACOMTHRANE", PORTACOMTHRANE);
                comando.Parameters.AddWithValue("@ABIL_TONNO_ROSSO", abil_tonno_rosso);
                comando.Parameters.AddWithValue("@WHITE_LIST", white_list);
                comando.Parameters.AddWithValue("@INT_CAMP_SFORZO", int_camp_sforzo);
                
                connessione.Open();
                comando.ExecuteNonQuery();
                connessione.Close();
            }
            catch (Exception e)
            {
                // Any failure is rethrown with only its message, like the other update methods.
                throw new Exception("Errore durante l'aggiornamento dei dati anagrafici. Impossibile proseguire Err: " + e.Message);

            }
        }

        /// <summary>
        /// Sets both COM port columns from the two arguments without reading IR first.
        /// </summary>
        public void aggiornaPorte(string PORTACOM, string PORTACOMTHRANE)
        {
            try
            {
                //legge la stringa di connessione
                SqlCeConnection connessione = new SqlCeConnection(App.GB.connstr);
                // The statement has no WHERE clause, so every row in MV2JANAG gets the same two
                // port values.
                SqlCeCommand comando = new SqlCeCommand("UPDATE MV2JANAG SET PORTACOM=@PORTACOM,PORTACOMTHRANE=@PORTACOMTHRANE", connessione);
                comando.Parameters.AddWithValue("@PORTACOM", PORTACOM);
                comando.Parameters.AddWithValue("@PORTACOMTHRANE", PORTACOMTHRANE);

                connessione.Open();
                comando.ExecuteNonQuery();
                connessione.Close();
            }
            catch (Exception e)
            {
                // Here e is concatenated whole, so the text includes the original exception's type
                // and stack trace. The methods above append only e.Message.
                throw new Exception("Errore durante l'aggiornamento dei dati anagrafici. Impossibile proseguire: " + e);
            }
        }

        /// <summary>
        /// Runs the ID_ASSOCIAZIONE query for ir without returning a value; selectIdAssociazione is
        /// the method that yields the value.
        /// </summary>
        public void findNumeroInstallazione(string ir)
        {
            try
            {
                SqlCeConnection connessione = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand comando = new SqlCeCommand("SELECT ID_ASSOCIAZIONE FROM MV2JANAG WHERE IR = @IR", connessione);
                comando.Parameters.AddWithValue("@IR", ir);
                connessione.Open();                
                comando.ExecuteNonQuery();
                connessione.Close();
            }
            catch (Exception e)
            {
                // Like aggiornaPorte, appends the full exception text rather than only its
                // message.
                throw new Exception("Errore durante l'aggiornamento dei dati anagrafici. Impossibile proseguire: " + e);
            }
        }

        /// <summary>
        /// Returns the ID_ASSOCIAZIONE of the first row whose IR equals ir, as text. It returns an
        /// empty string when no row matches or the query fails.
        /// </summary>
        public String selectIdAssociazione(string ir)
        {
            DataSet myDataSet = new DataSet();
            String idAssociazione = "";
            try
            {
                // The using block disposes the connection, which closes it even when an exception
                // leaves the block.
                using (SqlCeConnection connessione = new SqlCeConnection(App.GB.connstr))
                {
                connessione.Open();
                SqlCeCommand comando = new SqlCeCommand("SELECT ID_ASSOCIAZIONE FROM MV2JANAG WHERE IR = @IR", connessione);
                comando.Parameters.AddWithValue("@IR", ir);
                comando.ExecuteNonQuery();
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();
                myDataAdapter.SelectCommand = comando;
                // The connection is already open, so Fill leaves it open; the using block then
                // closes it.
                myDataAdapter.Fill(myDataSet, "ID_ASSOCIAZIONE");
                DataTable myDataTable = myDataSet.Tables["ID_ASSOCIAZIONE"];
        
                if (myDataTable.Rows.Count > 0)
                {
                    // Column 0 is the only column selected. A DBNull value turns into an empty
                    // string through ToString.
                    idAssociazione = myDataTable.Rows[0][0].ToString();
                }
                }
 

            }
            catch (Exception e)
            {
                // The error is shown and not rethrown, so a failure returns the empty string set
                // above.
                MessageBoxEx.Show(e.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
            return idAssociazione;
        }

        #endregion OTHER METHODS
    }
}
