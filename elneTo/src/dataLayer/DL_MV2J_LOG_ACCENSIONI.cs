/*
 * Stores events with GPS position, battery level and trip id in MV2J_LOG_ACCENSIONI, and turns the
 * unsent ones into message text. InserisciLog writes one row, in which cod_invio may be null.
 * restituisceMessaggio collects every row whose cod_invio is null into <DT>…</DT> records inside a
 * FlussiDichiarazione. UpdateLog stamps all rows still null with a send code, which takes them out
 * of later messages. Database errors are only logged, while a failure while formatting the message
 * is logged and rethrown.
 */
using elneTo.core;
using elneTo.businessLayer;
using elneTo.dataLayer.businessLayer;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;

namespace elneTo.dataLayer
{
    class DL_MV2J_LOG_ACCENSIONI
    {
        public int progr { get; set; }
        public int tipo_evento { get; set; }
        public int stato { get; set; }
        public string GPS_timestamp { get; set; }
        public string latitudine { get; set; }
        public string longitudine { get; set; }
        public int batteria { get; set; }
        public string trip_id { get; set; }
        public int cod_invio { get; set; }

        /// <summary>
        /// Inserts one event row. The int arguments are bound as their string forms, and progr and
        /// cod_invio arrive as strings even though the same-named properties are ints. A null
        /// GPS_timestamp or cod_invio is bound as DBNull typed NVarChar, so the column gets SQL
        /// NULL. A row with null cod_invio is the kind that restituisceMessaggio collects.
        /// </summary>
        public void InserisciLog(string progr, int tipo_evento, int stato, string GPS_timestamp, string latitudine, string longitudine, int batteria, string trip_id, string cod_invio)
        {
            #region Start
            SqlCeConnection SQLConn = new SqlCeConnection(App.GB.connstr);
            sqlString st = new sqlString();
            #endregion
            try
            {
                #region Open Connection And Commit

                SQLConn.Open();

                #endregion
                #region SQL Detail
                string sqlIns = @"INSERT INTO [MV2J_LOG_ACCENSIONI]
		                    ([progr],
                             [tipo_evento],
                             [stato],
                             [GPS_timestamp],
                             [latitudine],
                             [longitudine],
                             [batteria],
                             [trip_id],
                             [cod_invio]
                             )
	                    VALUES
		                    (@progr,
                             @tipo_evento,
                             @stato,
                             @GPS_timestamp,
                             @latitudine,
                             @longitudine,
                             @batteria,
                             @trip_id,
                             @cod_invio
                             );";

                SqlCeCommand insQry = new SqlCeCommand(sqlIns, SQLConn);
                insQry.Parameters.AddWithValue("@progr", progr);
                insQry.Parameters.AddWithValue("@tipo_evento", tipo_evento.ToString());
                insQry.Parameters.AddWithValue("@stato", stato.ToString());
                insQry.Parameters.AddWithValue("@latitudine", latitudine);
                insQry.Parameters.AddWithValue("@longitudine", longitudine);
                insQry.Parameters.AddWithValue("@batteria", batteria.ToString());
                insQry.Parameters.AddWithValue("@trip_id", trip_id);
                if (GPS_timestamp == null)
                    insQry.Parameters.Add("@GPS_timestamp", SqlDbType.NVarChar).Value = DBNull.Value;
                else
                    insQry.Parameters.AddWithValue("@GPS_timestamp", GPS_timestamp);
                if (cod_invio == null)
                    insQry.Parameters.Add("@cod_invio", SqlDbType.NVarChar).Value = DBNull.Value;
                else
                    insQry.Parameters.AddWithValue("@cod_invio", cod_invio);

                insQry.ExecuteNonQuery();
                #endregion


            }
            catch (Exception ex)
            {
                // Failures are written to the log and not rethrown, so callers cannot tell whether
                // the event was stored. The finally block closes the connection in every case.
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
            }
            finally
            {
                #region Close Connection And Ending
                // chiudiamo la connessione
                SQLConn.Close();
                #endregion
            }
        }

        /// <summary>
        /// Builds the text in two phases: it reads every row with null cod_invio into a DataSet and
        /// closes the connection, then formats each row. A failure in the read is only logged,
        /// which leaves the DataSet empty and the message "".
        /// </summary>
        public FlussiDichiarazione restituisceMessaggio()
        {
            FlussiDichiarazione ret = new FlussiDichiarazione();
            string messaggio = "";
            #region Start
            DataSet sql = new DataSet();
            SqlCeConnection SQLConn = null;
            #endregion
            try
            {
                #region Open Connection
                SQLConn = new SqlCeConnection(App.GB.connstr);
                SQLConn.Open();
                #endregion

                #region SQL Detail
                // imposto la stringa di selezione
                string strSS = "SELECT * FROM MV2J_LOG_ACCENSIONI WHERE cod_invio is null";
                SqlCeCommand selQry = new SqlCeCommand(strSS, SQLConn);

                //eseguo la select
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                //apro la connessione e la faccio puntare al SELECT COMMAND dell'adapter
                adapter.SelectCommand = selQry;
                //riempiamo il dataset con i risultati della query
                adapter.Fill(sql, "MV2J_LOG_ACCENSIONI");
                #endregion


            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error, "", "");

            }
            finally
            {
                #region Close Connection And Ending
                //chiudiamo la connessione
                SQLConn.Close();
                #endregion
            }

            try
            {
                #region Insert Sql Detail
                if (sql.Tables.Count > 0 && sql.Tables[0].Rows.Count > 0)

                {
                    // Each row becomes <DT>, then progr, GPS_timestamp, tipo_evento, stato,
                    // batteria, latitudine, longitudine and trip_id, each followed by ';' and
                    // escaped by SostituisciCaratteriNonPermessiXml, then </DT>. For values the
                    // escape leaves as they are, progr 5, no timestamp, event 1, state 0, battery
                    // 80, lat 45.1, lon 12.3 and trip T1 give <DT>5;;1;0;80;45.1;12.3;T1;</DT>. A
                    // NULL column is DBNull, whose ToString is empty, so it leaves an empty field.
                    for (int i = 0; i < sql.Tables[0].Rows.Count; i++)
                    {
                        messaggio += "<DT>";
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(sql.Tables[0].Rows[i]["progr"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(sql.Tables[0].Rows[i]["GPS_timestamp"]?.ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(sql.Tables[0].Rows[i]["tipo_evento"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(sql.Tables[0].Rows[i]["stato"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(sql.Tables[0].Rows[i]["batteria"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(sql.Tables[0].Rows[i]["latitudine"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(sql.Tables[0].Rows[i]["longitudine"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(sql.Tables[0].Rows[i]["trip_id"].ToString() + ";");
                        messaggio += "</DT>";
                    }
                }
                #endregion
                #region Add Result
                // The message is set even when it is empty, because no unsent rows exist.
                ret.setMessaggio(messaggio);
                #endregion
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
                // Unlike a failure in the read phase, a failure while formatting is logged and
                // then thrown on to the caller.
                throw ex;
            }
            return ret;

        }

        /// <summary>
        /// Stamps events with the given cod_invio, selecting only rows whose cod_invio is
        /// null.
        /// </summary>
        public void UpdateLog(string cod_invio)
        {

            #region Start
            SqlCeConnection SQLConn = new SqlCeConnection(App.GB.connstr);
            #endregion
            try
            {

                #region SQL Detail
                // creiamo la stringa di update
                string strCOMM = "UPDATE MV2J_LOG_ACCENSIONI " +
                    " SET [cod_invio] = @cod_invio WHERE [cod_invio] is null;";

                SqlCeCommand updQry = new SqlCeCommand(strCOMM, SQLConn);
                // Assigning Value replaces what AddWithValue was given, so the parameter carries
                // the cod_invio string.
                updQry.Parameters.AddWithValue("@cod_invio", SqlDbType.Int).Value = cod_invio;
                SQLConn.Open();
                // Every row whose cod_invio is null at this moment is stamped, including rows
                // inserted after restituisceMessaggio read its set. Errors are only logged.
                updQry.ExecuteNonQuery();
                #endregion


            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error, "", "");

            }
            finally
            {
                #region Close Connection And Ending

                SQLConn.Close();
            }
            #endregion
        }
    }
}
