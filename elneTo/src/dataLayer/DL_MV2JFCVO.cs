/*
 * Reads and writes MV2JFCVO rows in the local SQL Server Compact database. Every method opens its
 * own connection from App.GB.connstr, and all but restituisceMessaggio load their SQL text through
 * sqlString from a T_MV2JFCVO resource key. Rows here are paired with DL_MV2JFCVO_SPE rows: insert
 * creates one child row linked by the new identity, while delete and deleteByProgrPescata remove
 * the child rows before the rows here. restituisceMessaggio walks the rows for a PROGR and wraps
 * each one around its children's fragment. Seven methods show errors in a message box and return a
 * default value; restituisceMessaggio and deleteByProgrPescata log the error and throw instead.
 */
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer.businessLayer;
using System;
using System.Data;
using System.Data.SqlServerCe;

namespace elneTo.dataLayer
{
    class DL_MV2JFCVO
    {
        /// <summary>
        /// Returns the new row's identity as a string. The value stays empty when any step up to
        /// the identity query throws, so callers should treat "" as failure; the message box has
        /// already been shown by then.
        /// </summary>
        public string insert(string ir, string rc, string na, string IN, string progr, string ir_cvo)
        {
            string _identity = "";

            try
            {
                SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);
                cn.Open();

                sqlString queries = new sqlString();
                string selectSQL = queries.getSqlString(Resources.T_MV2JFCVO.INSERT);

                SqlCeCommand cmd = new SqlCeCommand(selectSQL, cn);
                // IR and IR_CVO are stored upper-cased, and update upper-cases IR_CVO the same
                // way; the child insert below receives ir exactly as passed.
                cmd.Parameters.AddWithValue("@IR", ir.ToUpper());
                cmd.Parameters.AddWithValue("@RC", rc);
                cmd.Parameters.AddWithValue("@NA", na);
                cmd.Parameters.AddWithValue("@IN", IN);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                cmd.Parameters.AddWithValue("@IR_CVO", ir_cvo.ToUpper());

                cmd.ExecuteNonQuery();

                // @@IDENTITY gives the last identity generated on this connection, so it must run
                // on cn right after the insert and before any other insert on the same connection.
                SqlCeCommand comando = cn.CreateCommand();
                comando.CommandText = "SELECT @@IDENTITY";
                _identity = Convert.ToString(comando.ExecuteScalar());

                // The child row gets App.GB.progressivoPescata rather than the progr argument, and
                // the identity just read as its link to this row; the remaining arguments are
                // fixed literals and zeros.
                DL_MV2JFCVO_SPE jfcvoSpeDL = new DL_MV2JFCVO_SPE();
                jfcvoSpeDL.insert(ir,
                        App.GB.progressivoPescata,
                        _identity,
                        "BFT", 0, 0, 0, 0, "EST", 0, 0, 0, 0);

                cn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nell'inserimento della nave di cattura, impossibile proseguire.\n" + ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }

            return _identity;
        }

        /// <summary>
        /// Returns the affected-row count from ExecuteNonQuery, so 0 means either that the
        /// statement changed nothing or that it failed and the error was already shown.
        /// </summary>
        public int update(string rc, string na, string IN, string ir_cvo, string cont_cvo)
        {
            int ret = 0;
            try
            {
                SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);
                cn.Open();

                sqlString queries = new sqlString();
                string selectSQL = queries.getSqlString(Resources.T_MV2JFCVO.UPDATE);

                SqlCeCommand cmd = new SqlCeCommand(selectSQL, cn);
                cmd.Parameters.AddWithValue("@RC", rc);
                cmd.Parameters.AddWithValue("@NA", na);
                cmd.Parameters.AddWithValue("@IN", IN);
                cmd.Parameters.AddWithValue("@IR_CVO", ir_cvo.ToUpper());
                cmd.Parameters.AddWithValue("@CONT_CVO", cont_cvo);

                ret = cmd.ExecuteNonQuery();

                cn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nell'aggiornamento della barca partecipante.Impossibile proseguire.\n" + ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }

            return ret;
        }

        /// <summary>
        /// Builds one fragment per MV2JFCVO row with the given PROGR, in the order the query
        /// returns them. For a row with NA "X", IN "7", IR_CVO "AB" and RC "R", it emits
        /// "&lt;BG&gt;&lt;DT&gt;X;7;AB;R;&lt;/DT&gt;", then the child fragment, then "&lt;/BG&gt;".
        /// No matching rows gives "". Each value and its semicolon pass through
        /// Utility_di_validazione.SostituisciCaratteriNonPermessiXml before being appended.
        /// </summary>
        public string restituisceMessaggio(string progr)
        {

            string ret = "";

            DataSet ds = new DataSet();
            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM MV2JFCVO WHERE PROGR=@PROGR ", cn);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "FCVO");
                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                {
                    for (int i_fcvo = 0; i_fcvo < ds.Tables[0].Rows.Count; i_fcvo++)
                    {
                        ret += "<BG>";
                        ret += "<DT>";
                        ret += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i_fcvo]["NA"].ToString() + ";");
                        ret += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i_fcvo]["IN"].ToString() + ";");
                        ret += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i_fcvo]["IR_CVO"].ToString() + ";");
                        ret += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i_fcvo]["RC"].ToString() + ";");
                        ret += "</DT>";

                        DL_MV2JFCVO_SPE spe = new DL_MV2JFCVO_SPE();
                        // Each row fetches its children by the same progr plus its own CONT_CVO,
                        // so CONT_CVO is what ties a row here to its child rows.
                        ret += spe.restituisceMessaggio(progr, ds.Tables[0].Rows[i_fcvo]["CONT_CVO"].ToString());

                        ret += "</BG>";
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown so the caller sees it; the finally block still
                // closes the connection if one was created.
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
                throw ex;
            }
            finally
            {
                if (cn != null)
                    cn.Close();
            }
            return ret;
        }

        /// <summary>
        /// Removes the child rows for the pair through DL_MV2JFCVO_SPE first, then this table's row
        /// by CONT_CVO inside a transaction on a fresh connection. Errors roll the transaction back
        /// and are shown, not thrown, so the caller cannot tell whether the delete happened.
        /// </summary>
        public void delete(string progressivoPescata, string contCVO)
        {
            SqlCeConnection _DB_CONNECTION_params = null;
            SqlCeTransaction _DB_TRANSACTION = null;
            DL_MV2JFCVO_SPE spe = new DL_MV2JFCVO_SPE();
            try
            {
                _DB_CONNECTION_params = new SqlCeConnection(App.GB.connstr);
                _DB_CONNECTION_params.Open();
                _DB_TRANSACTION = _DB_CONNECTION_params.BeginTransaction();
                spe.deleteBycontCVO(progressivoPescata, contCVO);

                sqlString queries = new sqlString();
                string selectSQL = queries.getSqlString(Resources.T_MV2JFCVO.DELETEBYCONTCVO);

                SqlCeCommand command = new SqlCeCommand(selectSQL, _DB_CONNECTION_params);
                // Enlisting the command in the transaction is what lets the rollback in the catch
                // undo this delete.
                command.Transaction = _DB_TRANSACTION;
                command.Parameters.AddWithValue("@CONT_CVO", contCVO);
                command.ExecuteNonQuery();

                _DB_TRANSACTION.Commit();
            }
            catch (Exception ex)
            {
                // The transaction is null when Open or BeginTransaction threw, and then there is
                // nothing to roll back.
                if (_DB_TRANSACTION != null)
                    _DB_TRANSACTION.Rollback();

                MessageBoxEx.Show("Errore nell'eliminazione della barca che trasferisce il pesce. Impossibile Proseguire. Err: " + ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            finally
            {
                if (_DB_CONNECTION_params != null)
                    _DB_CONNECTION_params.Close();
            }
        }

        /// <summary>
        /// Returns the rows matching both ir and progr in a DataSet table named "MV2JFCVO". On
        /// error the message box is shown and the DataSet may come back empty, so callers should
        /// check Tables.Count before indexing.
        /// </summary>
        public DataSet selectByProgr(string ir, string progr)
        {
            DataSet ds = new DataSet();
            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);

                sqlString queries = new sqlString();
                string selectSQL = queries.getSqlString(Resources.T_MV2JFCVO.SELECTBYPROGR);

                SqlCeCommand cmd = new SqlCeCommand(selectSQL, cn);
                cmd.Parameters.AddWithValue("@IR", ir);
                cmd.Parameters.AddWithValue("@PROGR", progr);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JFCVO");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero della lista delle navi da cattura.\n" + ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            finally
            {
                cn.Close();
            }
            return ds;
        }

        /// <summary>
        /// Same shape as selectByProgr but filtered by CONT_CVO alone, with the same possibly empty
        /// DataSet after an error.
        /// </summary>
        public DataSet selectByContCVO(string contCVO)
        {
            DataSet ds = new DataSet();
            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);

                sqlString queries = new sqlString();
                string selectSQL = queries.getSqlString(Resources.T_MV2JFCVO.SELECTBYCONTCVO);

                SqlCeCommand cmd = new SqlCeCommand(selectSQL, cn);
                cmd.Parameters.AddWithValue("@CONT_CVO", contCVO);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JFCVO");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero della barca partecipante. Err: " + ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            finally
            {
                cn.Close();
            }
            return ds;
        }

        public bool verificaCVOesistenteModifica(string ir, string progressivoPescata, string contCVO)
        {
            bool esiste = false;

            DataSet ds = new DataSet();
            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);

                sqlString queries = new sqlString();
                string selectSQL = queries.getSqlString(Resources.T_MV2JFCVO.VERIFICACVOESISTENTEMODIFICA);

                SqlCeCommand cmd = new SqlCeCommand(selectSQL, cn);
                cmd.Parameters.AddWithValue("@PROGR", progressivoPescata);
                cmd.Parameters.AddWithValue("@IR_CVO", ir);
                cmd.Parameters.AddWithValue("@CONT_CVO", contCVO);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JFCVO");

                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        esiste = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero della barca partecipante. Err: " + ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            finally
            {
                cn.Close();
            }

            return esiste;
        }

        /// <summary>
        /// Same check without CONT_CVO: true when any row matches PROGR and IR_CVO (bound from ir),
        /// and false after an error as well.
        /// </summary>
        public bool verificaCVOesistente(string ir, string progressivoPescata)
        {
            bool esiste = false;

            DataSet ds = new DataSet();
            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);

                sqlString queries = new sqlString();
                string selectSQL = queries.getSqlString(Resources.T_MV2JFCVO.VERIFICACVOESISTENTE);

                SqlCeCommand cmd = new SqlCeCommand(selectSQL, cn);
                cmd.Parameters.AddWithValue("@PROGR", progressivoPescata);
                cmd.Parameters.AddWithValue("@IR_CVO", ir);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JFCVO");

                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        esiste = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero della barca partecipante. Err: " + ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            finally
            {
                cn.Close();
            }

            return esiste;
        }

        /// <summary>
        /// Deletes the child rows for progrPescata through DL_MV2JFCVO_SPE before this connection
        /// is even opened, then this table's rows for the same PROGR. The two steps share no
        /// transaction, so a failure in the second leaves the children already deleted.
        /// </summary>
        public void deleteByProgrPescata(string progrPescata)
        {
            int ret = 0;

            SqlCeConnection cn = null;
            DL_MV2JFCVO_SPE dl = new DL_MV2JFCVO_SPE();
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);
                dl.deleteByProgrPescata(progrPescata);
                cn.Open();

                sqlString queries = new sqlString();
                string selectSQL = queries.getSqlString(Resources.T_MV2JFCVO.DELETEBYPROGRPESCATA);

                SqlCeCommand cmd = new SqlCeCommand(selectSQL, cn);
                cmd.Parameters.AddWithValue("@PROGR", progrPescata);
                ret = cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
                // The original message goes only to the log; callers receive this generic
                // exception instead.
                throw new Exception("Errore nell'eliminazione del record. Impossibile Proseguire. \n");
            }
            finally
            {
                cn.Close();
            }
        }
    }
}
