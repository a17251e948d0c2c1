/*
 * Records outgoing sends in the FLUSSI_OUT store reached through App.GB.connstrFlussi, and stamps
 * the rows each send covers in the main store reached through App.GB.connstr. A send starts with
 * insert, which adds the tracking row and returns its identity as text. That id is then passed as
 * codInvio to inserisciMessaggio to save the message, and to infoInvio or deleteByIdInvio, all of
 * which bind it to @ID_INVIO. aggiornaCodInvio and aggiornaFlagInvioEtichette write a code only
 * into rows whose field is still NULL, so rows stamped by an earlier send are left as they are.
 * insert and inserisciMessaggio each come in two forms: one joins a connection and transaction
 * owned by the caller, the other opens its own connection.
 */
using elneTo.core;
using elneTo.Resources;
using System;
using System.Collections;
using System.Data;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Windows;

namespace elneTo.dataLayer
{
    class DL_FLUSSI_OUT
    {
        /// <summary>
        /// Metodo per creare un record nella tabella MV2J_FLUSSI_OUT per tener traccia
        /// di un invio effettuato al MIRT
        /// </summary>
        /// <param name="DATA_RICHIESTA"></param>
        /// <param name="CONFERMA_INVIO"></param>
        /// <param name="TIPO_MSG"></param>
        /// <param name="DATA_GPS"></param>
        /// <param name="IR"></param>
        /// <param name="tx"></param>
        /// <param name="conn"></param>
        /// <returns>stringa</returns>
        public string insert(string DATA_RICHIESTA,
            string CONFERMA_INVIO,
            string TIPO_MSG,
            string DATA_GPS,
            string IR,
            SqlCeTransaction tx,
            SqlCeConnection conn)
        {
            // The caller owns conn and tx: conn must already be open, and nothing here opens,
            // commits or closes it, so the new row and its identity stay inside the caller's
            // transaction until the caller commits or rolls back.
            int idInvio = 0;
            try
            {
                sqlString sqlS = new sqlString();
                string strSql = sqlS.getSqlString(T_FLUSSI_OUT.INSERT);

                SqlCeCommand cmd = new SqlCeCommand(strSql, conn, tx);
                cmd.Parameters.AddWithValue("@IR", IR);
                cmd.Parameters.AddWithValue("@CONFERMA_INVIO", CONFERMA_INVIO);
                cmd.Parameters.AddWithValue("@TIPO_MSG", TIPO_MSG);
                cmd.Parameters.AddWithValue("@DATA_RICHIESTA", DATA_RICHIESTA);
                // Null and empty text both store NULL in DATA_GPS, typed as DateTime; any other
                // text is passed as a string for the database to convert, so it must be in a form
                // the database reads as a date.
                if (DATA_GPS == null || DATA_GPS.Equals(""))
                {
                    cmd.Parameters.Add("@DATA_GPS", SqlDbType.DateTime).Value = DBNull.Value;
                }
                else
                {
                    cmd.Parameters.AddWithValue("@DATA_GPS", DATA_GPS);
                }
                cmd.ExecuteNonQuery();

                // SELECT @@IDENTITY on the same connection and transaction returns the identity
                // created by the INSERT just executed; strSql only seeds the command and is
                // replaced on the next line.
                SqlCeCommand cmdIdentity = new SqlCeCommand(strSql, conn, tx);
                cmdIdentity.CommandText = "SELECT @@IDENTITY";

                idInvio = Convert.ToInt32(cmdIdentity.ExecuteScalar());

                // The notice appears after the row is written but before the caller commits; in
                // demo mode, when ir equals irDemo, the user is told the send is only simulated,
                // yet the tracking row is still inserted.
                if (App.GB.ir.Equals(App.GB.irDemo))
                    MessageBoxEx.Show("L'invio dei dati nel modo di lavoro 'demo' è solo simulato.", "Invio", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                else
                    MessageBoxEx.Show("Il sistema sta procedendo all'invio.", "Invio", MessageBoxButton.OK, MessageBoxImage.Information, TextAlignment.Center);
            }
            catch (Exception err)
            {
                // The error is logged and then rethrown, so the caller sees the failure and can
                // roll back its transaction.
                Log.LogWrite(err.Message, Log.logType.error);
                throw err;
            }
            // The identity is returned as text, so identity 42 becomes "42", the form the other
            // methods take for @ID_INVIO.
            return idInvio.ToString();
        }

        /// <summary>
        /// Metodo per salvare il messaggio inviato nel record della tabella MV2J_FLUSSI_OUT
        /// </summary>
        /// <param name="codInvio"></param>
        /// <param name="messaggio"></param>
        /// <param name="tx"></param>
        /// <param name="conn"></param>
        /// <returns>numero di record aggiornati</returns>
        public int inserisciMessaggio(string codInvio
            , string messaggio
            , SqlCeTransaction tx
            , SqlCeConnection conn)
        {
            int retVal = 0;
            try
            {
                sqlString sqlS = new sqlString();
                string strSql = sqlS.getSqlString(T_FLUSSI_OUT.UPDATE);

                // Like the transactional insert, this runs on the caller's open connection and
                // transaction, so it is normally called with the id that insert returned inside
                // the same transaction.
                SqlCeCommand cmd = new SqlCeCommand(strSql, conn, tx);
                cmd.Parameters.AddWithValue("@ID_INVIO", codInvio);
                // The message is stored as ASCII bytes, so each character outside ASCII, such as
                // an accented letter, is saved as '?'.
                cmd.Parameters.AddWithValue("@MESSAGGIO", System.Text.Encoding.ASCII.GetBytes(messaggio));
                // This is the number of rows updated, which is 0 when codInvio matches no row.
                retVal = cmd.ExecuteNonQuery();
            }
            catch (Exception err)
            {
                Log.LogWrite(err.Message, Log.logType.error);
                throw err;
            }
            return retVal;
        }

        /// <summary>
        /// Metodo per selezionare dal database MV2JCODINVI
        /// </summary>
        /// <returns>DataSet</returns>
        public DataSet selectCodiInvi(string dataInvio)
        {
            DataSet dsCodiInvi = new DataSet();
            SqlCeConnection conn = null;
            try
            {
                // The connection is local to this call and is closed in finally whether or not
                // Fill succeeds.
                conn = new SqlCeConnection(App.GB.connstrFlussi);
                sqlString sqlS = new sqlString();
                string strSql = sqlS.getSqlString(T_FLUSSI_OUT.SELECTCODINVI);
                SqlCeCommand cmd = new SqlCeCommand(strSql, conn);
                // The second parameter is the day after dataInvio: the text is parsed with the
                // thread's current culture, moved forward one day and written as dd/MM/yyyy with
                // it-IT, while the first parameter keeps the caller's original text.
                DateTime tmpInvio = Convert.ToDateTime(dataInvio);
                tmpInvio = tmpInvio.AddDays(1);
                string dataInvio2 = tmpInvio.ToString("dd/MM/yyyy", new CultureInfo("it-IT"));
                cmd.Parameters.AddWithValue("@DATA_INVI", dataInvio);
                cmd.Parameters.AddWithValue("@DATA_INVI2", dataInvio2);
                SqlCeDataAdapter daMisSel = new SqlCeDataAdapter();
                conn.Open();
                daMisSel.SelectCommand = cmd;
                // Any failure, including a bad date, is logged and yields an empty DataSet.
                daMisSel.Fill(dsCodiInvi, "MV2JCODINVI");
            }
            catch (Exception err)
            {
                Log.LogWrite(err.Message, Log.logType.error);
            }
            finally
            {
                if (conn != null) conn.Close();
            }
            return dsCodiInvi;
        }

        /// <summary>
        /// Metodo che ritorna un dataset con la riga dell'invio riferita all'id
        /// </summary>
        /// <returns>DataSet</returns>
        public DataSet infoInvio(string codInvio)
        {
            DataSet ds = new DataSet();
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstrFlussi);
                sqlString sqlS = new sqlString();
                string strSql = sqlS.getSqlString(T_FLUSSI_OUT.SELECTINFOINVIO);
                SqlCeCommand cmd = new SqlCeCommand(strSql, conn);
                // codInvio is bound as text to @ID_INVIO, the same key that inserisciMessaggio
                // updates.
                cmd.Parameters.AddWithValue("@ID_INVIO", codInvio);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = cmd;
                // Returns the row for codInvio from the transmission store under connstrFlussi. On
                // error the message is logged and an empty set is returned.
                da.Fill(ds, "INVIO");
            }
            catch (Exception err)
            {
                Log.LogWrite(err.Message, Log.logType.error);
            }
            finally
            {
                if (conn != null) conn.Close();
            }
            return ds;
        }

        /// <summary>
        /// Metodo per cancellare un record dalla tabella FLUSSI_OUT
        /// </summary>
        /// <param name="idInvio"></param>
        public void deleteByIdInvio(string idInvio)
        {
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstrFlussi);
                conn.Open();
                // Only the FLUSSI_OUT row with the matching ID_INVIO is removed; an id with no row
                // deletes nothing and raises no error.
                SqlCeCommand cmd = new SqlCeCommand("DELETE FROM FLUSSI_OUT WHERE ID_INVIO=@ID_INVIO", conn);
                cmd.Parameters.AddWithValue("@ID_INVIO", idInvio);
                SqlCeDataAdapter daMisSel = new SqlCeDataAdapter();
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Errors go to a message box and are not rethrown, so the method returns normally
                // whether or not the delete succeeded.
                MessageBoxEx.Show("Errore nell'eliminazione. Impossibile proseguire.\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);

            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Metodo per impostare il flag di invio sulle etichette non ancora inviate
        /// </summary>
        /// <param name="codInvio"></param>
        public int aggiornaFlagInvioEtichette(string codInvio)
        {
            int retVal = 0;
            try
            {
                // This works on the main store through connstr, not on the transmission store that
                // holds FLUSSI_OUT.
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();
                // Only labels whose FLAG_INVIO is still NULL are stamped, so a second call returns
                // 0 unless new labels were added in between.
                SqlCeCommand cmd = new SqlCeCommand("UPDATE MV2J_ETI SET [FLAG_INVIO]=@FLAG_INVIO WHERE ([FLAG_INVIO] IS NULL)", conn);
                cmd.Parameters.AddWithValue("@FLAG_INVIO", codInvio);
                retVal = cmd.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception err)
            {
                // On error the user sees the message and the method returns 0.
                MessageBoxEx.Show(err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            return retVal;
        }

        /// <summary>
        /// Metodo per creare un record nella tabella MV2J_FLUSSI_OUT per tener traccia
        /// di un invio effettuato al MIRT - versione per vecchia interfaccia 2016
        /// </summary>
        /// <param name="DATA_RICHIESTA"></param>
        /// <param name="CONFERMA_INVIO"></param>
        /// <param name="TIPO_MSG"></param>
        /// <param name="DATA_GPS"></param>
        /// <param name="IR"></param>
        /// <returns>stringa</returns>
        public string insert(string DATA_RICHIESTA,
            string CONFERMA_INVIO,
            string TIPO_MSG,
            string DATA_GPS,
            string IR)
        {
            int idInvio = 0;
            SqlCeConnection conn = null;
            try
            {
                // This opens its own connection on the transmission store with no transaction, so
                // the row is committed as soon as ExecuteNonQuery runs, before the identity is
                // read.
                conn = new SqlCeConnection(App.GB.connstrFlussi);
                sqlString sqlS = new sqlString();
                string strSql = sqlS.getSqlString(T_FLUSSI_OUT.INSERT);

                SqlCeCommand cmd = new SqlCeCommand(strSql, conn);
                cmd.Parameters.AddWithValue("@IR", IR);
                cmd.Parameters.AddWithValue("@CONFERMA_INVIO", CONFERMA_INVIO);
                cmd.Parameters.AddWithValue("@TIPO_MSG", TIPO_MSG);
                cmd.Parameters.AddWithValue("@DATA_RICHIESTA", DATA_RICHIESTA);
                if (DATA_GPS == null || DATA_GPS.Equals(""))
                {
                    cmd.Parameters.Add("@DATA_GPS", SqlDbType.DateTime).Value = DBNull.Value;
                }
                else
                {
                    cmd.Parameters.AddWithValue("@DATA_GPS", DATA_GPS);
                }
                conn.Open();
                cmd.ExecuteNonQuery();

                // The command is created on the same open connection, which is what ties
                // @@IDENTITY to the INSERT above.
                SqlCeCommand cmdIdentity = conn.CreateCommand();
                cmdIdentity.CommandText = "SELECT @@IDENTITY";

                idInvio = Convert.ToInt32(cmdIdentity.ExecuteScalar());

                if (App.GB.ir.Equals(App.GB.irDemo))
                    MessageBoxEx.Show("L'invio dei dati nel modo di lavoro 'demo' è solo simulato.", "Invio", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                else
                    MessageBoxEx.Show("Il sistema sta procedendo all'invio.", "Invio", MessageBoxButton.OK, MessageBoxImage.Information, TextAlignment.Center);
            }
            catch (Exception err)
            {
                Log.LogWrite(err.Message, Log.logType.error);
                throw err;
            }
            finally
            {
                conn.Close();
            }
            return idInvio.ToString();
        }

        /// <summary>
        /// Metodo per salvare il messaggio inviato nel record della tabella MV2J_FLUSSI_OUT
        /// - Versione x vecchia mascherina 2016
        /// </summary>
        /// <param name="codInvio"></param>
        /// <param name="messaggio"></param>
        /// <returns>numero di record aggiornati</returns>
        public int inserisciMessaggio(string codInvio
            , string messaggio)
        {
            int retVal = 0;
            SqlCeConnection conn = null;
            try
            {
                // This does the same update as the transactional overload, on a connection of its
                // own that is closed in finally.
                conn = new SqlCeConnection(App.GB.connstrFlussi);
                sqlString sqlS = new sqlString();
                string strSql = sqlS.getSqlString(T_FLUSSI_OUT.UPDATE);
                conn.Open();
                SqlCeCommand cmd = new SqlCeCommand(strSql, conn);
                cmd.Parameters.AddWithValue("@ID_INVIO", codInvio);
                cmd.Parameters.AddWithValue("@MESSAGGIO", System.Text.Encoding.ASCII.GetBytes(messaggio));
                retVal = cmd.ExecuteNonQuery();
            }
            catch (Exception err)
            {
                Log.LogWrite(err.Message, Log.logType.error);
                throw err;
            }
            finally
            {
                conn.Close();
            }
            return retVal;
        }


        /// <summary>
        /// Metodo per aggiornare il campo COD_INVIO
        /// </summary>
        /// <param name="codInvio"></param>
        /// <returns></returns>
        public int aggiornaCodInvio(string codInvio)
        {
            int retVal = 0;
            SqlCeConnection conn = null;
            SqlCeTransaction tx = null;
            try
            {
                // Every update runs in one transaction on the main store, so either all tables are
                // stamped with codInvio or, on error, the rollback undoes them all.
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();
                tx = conn.BeginTransaction();
                SqlCeCommand cmd = conn.CreateCommand();
                cmd.Transaction = tx;

                //1 - Dichiarazioni:
                foreach (DictionaryEntry entry in App.GB.tabelleDichiarazioni)
                {
                    // Each key of App.GB.tabelleDichiarazioni is put into the SQL text as a table
                    // name, because a table name cannot be a parameter; the dictionary values are
                    // not read.
                    cmd = new SqlCeCommand(@"UPDATE " + entry.Key + " SET [COD_INVIO]=@COD_INVIO WHERE ([COD_INVIO] IS NULL)", conn, tx);
                    cmd.Parameters.AddWithValue("@COD_INVIO", codInvio);
                    // retVal is overwritten by every statement, so the method returns only the
                    // count from the last update. For example, with the log flag off, 5
                    // declaration rows and 2 zone rows stamped gives a result of 2.
                    retVal = cmd.ExecuteNonQuery();
                }

                //2 - Zone di sforzo
                cmd = new SqlCeCommand(@"UPDATE MV2J_ZONE_DI_SFORZO_TRACCIATURA SET [COD_INVIO]=@COD_INVIO WHERE ([COD_INVIO] IS NULL)", conn, tx);
                cmd.Parameters.AddWithValue("@COD_INVIO", codInvio);
                retVal = cmd.ExecuteNonQuery();

                //3 - Log Accensioni
                if (App.GB.deveInviareLOG)
                {
                    cmd = new SqlCeCommand(@"UPDATE MV2J_LOG_ACCENSIONI SET [COD_INVIO]=@COD_INVIO WHERE ([COD_INVIO] IS NULL)", conn, tx);
                    cmd.Parameters.AddWithValue("@COD_INVIO", codInvio);
                    retVal = cmd.ExecuteNonQuery();
                    // The flag is cleared once the log rows are stamped, so MV2J_LOG_ACCENSIONI is
                    // updated only on the first call after deveInviareLOG is set again.
                    App.GB.deveInviareLOG = false;
                }

                // CommitMode.Immediate writes the committed changes to the database file at commit
                // time instead of deferring the flush.
                tx.Commit(CommitMode.Immediate);
            }
            catch (Exception err)
            {
                //Rollback
                tx.Rollback();
                // The new exception carries only the message of the original error, not its type
                // or inner exception.
                throw new Exception(err.Message);
            }
            finally
            {
                conn.Close();
            }
            return retVal;
        }
    }
}
