/*
 * Stores and reads MV2JFCVT rows, each tied to a catch number PROGR and identified by an
 * auto-numbered CONT_CVT, and keeps each row's dependent DL_MV2JFCVT_SPE rows in step with it.
 * insert adds a row, reads back its identity and at once creates a first dependent row for it;
 * delete and deleteByProgrPescata remove the dependent rows before the MV2JFCVT rows. The two
 * message builders walk the rows of one PROGR and ask DL_MV2JFCVT_SPE for the text of each
 * CONT_CVT, wrapping it in tags. Every method opens its own connection from App.GB.connstr; most
 * report failures in a message box and return a default, while the message builders and
 * deleteByProgrPescata log and throw.
 */
using System.Data.SqlServerCe;
using System.Data;
using System;
using elneTo.core;
using System.Windows;
using elneTo.businessLayer;
using elneTo.dataLayer.businessLayer;

namespace elneTo.dataLayer
{
    class DL_MV2JFCVT
    {

        /// <summary>
        /// Inserts one row and returns its new CONT_CVT as text. If a failure happens before the
        /// identity is read, the user is warned and the empty string is returned.
        /// </summary>
        public string insert(string ir, string rc, string na, string IN, string progr, string ir_cvt)
        {
            string cont_cvt = "";
            try
            {
                SqlCeConnection sqlCeConnection = new SqlCeConnection(App.GB.connstr);
                sqlCeConnection.Open();
                sqlString dictionary = new sqlString();

                string sql = dictionary.getSqlString(Resources.T_MV2JFCVT.INSERT);
                SqlCeCommand cmd = new SqlCeCommand(sql, sqlCeConnection);

                // IR and IR_CVT are stored upper-cased, while rc, na, IN and progr are stored
                // unchanged.
                cmd.Parameters.AddWithValue("@IR", ir.ToUpper());
                cmd.Parameters.AddWithValue("@RC", rc);
                cmd.Parameters.AddWithValue("@NA", na);
                cmd.Parameters.AddWithValue("@IN", IN);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                cmd.Parameters.AddWithValue("@IR_CVT", ir_cvt.ToUpper());

                cmd.ExecuteNonQuery();

                // @@IDENTITY is read on the same open connection right after the insert, because
                // it returns the last identity value generated on that connection; another insert
                // in between would change the value read.
                SqlCeCommand cmdId = sqlCeConnection.CreateCommand();
                cmdId.CommandText = "SELECT @@IDENTITY";
                cont_cvt = Convert.ToString(cmdId.ExecuteScalar());



                // Each new vessel row gets a first DL_MV2JFCVT_SPE row linked by the new CONT_CVT,
                // built from the literals "BFT" and "EST" and zeros. The catch number passed here
                // comes from App.GB.progressivoPescata, not from the progr argument.
                DL_MV2JFCVT_SPE dl = new DL_MV2JFCVT_SPE();
                dl.insert(ir, App.GB.progressivoPescata, cont_cvt, "BFT", 0, 0, 0, 0, "EST", 0, 0, 0, 0);

                sqlCeConnection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nell'inserimento della nave di cattura, impossibile proseguire.\n" + ex.Message, "Errore", MessageBoxButton.OK,
                          MessageBoxImage.Warning, TextAlignment.Center);
            }

            return cont_cvt;
        }

        /// <summary>
        /// Runs the stored UPDATE text with the five parameters and returns ExecuteNonQuery's
        /// affected-row count. 0 means either no row matched or the command failed, and in the
        /// failure case a warning has already been shown.
        /// </summary>
        public int update(string rc, string na, string IN, string ir_cvt, string progr)
        {
            int cont = 0;
            try
            {
                SqlCeConnection sqlCeConnection = new SqlCeConnection(App.GB.connstr);
                sqlCeConnection.Open();
                sqlString dictionary = new sqlString();

                string sql = dictionary.getSqlString(Resources.T_MV2JFCVT.UPDATE);
                SqlCeCommand cmd = new SqlCeCommand(sql, sqlCeConnection);
                cmd.Parameters.AddWithValue("@RC", rc);
                cmd.Parameters.AddWithValue("@NA", na);
                cmd.Parameters.AddWithValue("@IN", IN);
                cmd.Parameters.AddWithValue("@IR_CVT", ir_cvt.ToUpper());
                cmd.Parameters.AddWithValue("@PROGR", progr);

                cont = cmd.ExecuteNonQuery();
                sqlCeConnection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nell'aggiornamento della nave da cattura.Impossibile proseguire.\n" + ex.Message, "Errore", MessageBoxButton.OK,
                          MessageBoxImage.Warning, TextAlignment.Center);
            }
            return cont;
        }

        /// <summary>
        /// Fills the table "MV2JFCVT" with the rows for vessel ir in catch progr. On failure a
        /// warning is shown and the DataSet is returned as it stands, possibly with no tables.
        /// </summary>
        public DataSet selectByProgr(string ir, string progr)
        {
            DataSet ds = new DataSet();
            SqlCeConnection sqlCeConnection = null;
            try
            {
                sqlCeConnection = new SqlCeConnection(App.GB.connstr);
                sqlString dictionary = new sqlString();

                string sql = dictionary.getSqlString(Resources.T_MV2JFCVT.SELECTBYPROGR);
                SqlCeCommand cmd = new SqlCeCommand(sql, sqlCeConnection);
                cmd.Parameters.AddWithValue("@IR", ir);
                cmd.Parameters.AddWithValue("@PROGR", progr);

                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                sqlCeConnection.Open();
                adapter.SelectCommand = cmd;
                adapter.Fill(ds, "MV2JFCVT");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero delle calate effettuate.\n" + ex.Message, "Errore", MessageBoxButton.OK,
                          MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                sqlCeConnection.Close();
            }
            return ds;
        }

        /// <summary>
        /// Returns true only when selectByProgr yields at least one row. Both the table-less
        /// DataSet left by a failed query and an empty table give false.
        /// </summary>
        public bool esisteCvt(string ir, string progr)
        {
            bool esiste = false;
            DataSet ds = selectByProgr(ir, progr);

            if (ds.Tables.Count != 0)
            {
                if (ds.Tables[0].Rows.Count != 0)
                {
                    return true;
                }
            }
            return esiste;
        }


        /// <summary>
        /// Returns true when some MV2JFCVT row has this IR_CVT in catch progressivoPescata. Any
        /// error is shown to the user and gives false.
        /// </summary>
        public bool isNaveCatturaTrasferimento(string ir_cvt, string progressivoPescata)
        {
            DataSet ds = new DataSet();
            bool isNaveTrasferimento = false;

            try
            {

                SqlCeConnection sqlCeConnection = new SqlCeConnection(App.GB.connstr);
                sqlCeConnection.Open();

                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM MV2JFCVT WHERE IR_CVT=@IR_CVT and PROGR=@PROGR",
                              sqlCeConnection);

                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                cmd.Parameters.AddWithValue("@IR_CVT", ir_cvt);
                cmd.Parameters.AddWithValue("@PROGR", progressivoPescata);
                adapter.SelectCommand = cmd;
                adapter.Fill(ds, "FCVT");

                sqlCeConnection.Close();

                // When the query runs, Fill adds the named table even for zero rows, so Tables[0]
                // exists at this point.
                if (ds.Tables[0].Rows.Count != 0)
                    isNaveTrasferimento = true;

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show((ex.Message), "Errore", MessageBoxButton.OK,
                          MessageBoxImage.Warning, TextAlignment.Center);
            }

            return isNaveTrasferimento;


        }

        /// <summary>
        /// Builds one &lt;BF&gt;&lt;DT&gt;NA;IN;IR_CVT;RC;&lt;/DT&gt;...species...&lt;/BF&gt; block
        /// per vessel of the catch, each with the species of that vessel (CONT_CVT).
        /// </summary>
        public string restituisceMessaggio(string progr)
        {
            string mess = "";
            DataSet ds = new DataSet();
            SqlCeConnection sqlCeConnection = null;
            try
            {
                sqlCeConnection = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM MV2JFCVT WHERE PROGR=@PROGR", sqlCeConnection);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                sqlCeConnection.Open();

                adapter.SelectCommand = cmd;
                adapter.Fill(ds, "FCVT");

                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        // Worked example: one row with NA "A", IN "B", IR_CVT "C" and RC "D" adds
                        // "<BF><DT>A;B;C;D;</DT>", then that vessel's species text, then "</BF>".
                        // Zero rows leave mess as "".
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            mess += "<BF><DT>";
                            // The semicolon is appended before SostituisciCaratteriNonPermessiXml
                            // runs, so the separator passes through the same escaping as the
                            // value; only the tags added here stay raw.
                            mess += (Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[i]["NA"].ToString()) + ";"));
                            mess += (Utility_di_validazione.SostituisciCaratteriNonPermessiXml(((ds.Tables[0].Rows[i]["IN"].ToString()) + ";")));
                            mess += (Utility_di_validazione.SostituisciCaratteriNonPermessiXml(((ds.Tables[0].Rows[i]["IR_CVT"].ToString()) + ";")));
                            mess += (Utility_di_validazione.SostituisciCaratteriNonPermessiXml(((ds.Tables[0].Rows[i]["RC"].ToString()) + ";")));
                            mess += "</DT>";

                            DL_MV2JFCVT_SPE dlSpeciali = new DL_MV2JFCVT_SPE();
                            // Species text is requested for the same catch and this row's
                            // CONT_CVT, so each block holds only that vessel's species.
                            mess += dlSpeciali.restituisceMessaggio(progr, ds.Tables[0].Rows[i]["CONT_CVT"].ToString());

                            mess += "</BF>";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown, so the caller receives no partly built message.
                Log.LogWrite(ex.Message, Log.logType.error);
                throw ex;
            }
            finally
            {
                // The null check covers a failure in the connection constructor, which happens
                // before the variable is assigned.
                if (sqlCeConnection != null)
                {
                    sqlCeConnection.Close();
                }
            }
            return mess;

        }

        /// <summary>
        /// Emits one &lt;MA&gt;...&lt;/MA&gt; per vessel, each holding the effort-zone text of that
        /// vessel's species. With no vessels the result is empty.
        /// </summary>
        public string restituisceMessaggioZonaDiSforzo(string progr)
        {
            string mess = "";
            DataSet ds = new DataSet();
            SqlCeConnection sqlCeConnection = null;
            try
            {
                sqlCeConnection = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM MV2JFCVT WHERE PROGR=@PROGR", sqlCeConnection);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                sqlCeConnection.Open();

                adapter.SelectCommand = cmd;
                adapter.Fill(ds, "FCVT");

                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        // Each vessel contributes only "<MA>" + the text DL_MV2JFCVT_SPE returns
                        // for its CONT_CVT + "</MA>"; no vessel fields go into this message.
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            mess += "<MA>";

                            DL_MV2JFCVT_SPE dlSpeciali = new DL_MV2JFCVT_SPE();
                            mess += dlSpeciali.restituisceMessaggioZonaDiSforzo(progr, ds.Tables[0].Rows[i]["CONT_CVT"].ToString());

                            mess += "</MA>";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error);
                throw ex;
            }
            finally
            {
                if (sqlCeConnection != null)
                {
                    sqlCeConnection.Close();
                }
            }
            return mess;

        }

        /// <summary>
        /// Removes one vessel row by CONT_CVT after asking DL_MV2JFCVT_SPE to delete that
        /// CONT_CVT's rows in this catch. On failure the transaction is rolled back and the user is
        /// warned; nothing is returned either way.
        /// </summary>
        public void delete(string progressivoPescata, string contCVT)
        {
            SqlCeConnection sqlCeConnection = null;
            SqlCeTransaction transaction = null;
            DL_MV2JFCVT_SPE dlSpe = new DL_MV2JFCVT_SPE();
            try
            {
                sqlCeConnection = new SqlCeConnection(App.GB.connstr);
                sqlCeConnection.Open();

                transaction = sqlCeConnection.BeginTransaction();

                // Dependent rows are removed before their vessel row, the same order
                // deleteByProgrPescata uses. progressivoPescata is used only here; the MV2JFCVT
                // delete below is keyed by CONT_CVT alone.
                dlSpe.deleteBycontCVT(progressivoPescata, contCVT);
                sqlString dictionary = new sqlString();

                string sql = dictionary.getSqlString(Resources.T_MV2JFCVT.DELETEBYCONTCVT);
                SqlCeCommand cmd = new SqlCeCommand(sql, sqlCeConnection);
                // Enlisting cmd in the transaction lets the Rollback below undo this delete when
                // Commit is not reached.
                cmd.Transaction = transaction;
                cmd.Parameters.AddWithValue("@CONT_CVT", contCVT);

                cmd.ExecuteNonQuery();
                transaction.Commit();
            }
            catch (Exception ex)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                MessageBoxEx.Show(("Errore nell'eliminazione della barca che trasferisce il pesce. Impossibile Proseguire.Err: " + ex.Message), "Errore", MessageBoxButton.OK,
                      MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                if (sqlCeConnection != null)
                {
                    sqlCeConnection.Close();
                }
            }
        }

        /// <summary>
        /// Deletes every vessel row of one catch, first through
        /// DL_MV2JFCVT_SPE.deleteByProgrPescata and then by PROGR in MV2JFCVT. Any failure is
        /// logged and replaced by a new exception with a fixed message, so the original text
        /// reaches only the log.
        /// </summary>
        public void deleteByProgrPescata(string progrPescata)
        {
            int cont = 0;
            SqlCeConnection sqlCeConnection = null;
            DL_MV2JFCVT_SPE dlSpe = new DL_MV2JFCVT_SPE();
            try
            {
                sqlCeConnection = new SqlCeConnection(App.GB.connstr);
                dlSpe.deleteByProgrPescata(progrPescata);
                sqlCeConnection.Open();
                sqlString dictionary = new sqlString();

                string sql = dictionary.getSqlString(Resources.T_MV2JFCVT.DELETEBYPROGRPESCATA);
                SqlCeCommand cmd = new SqlCeCommand(sql, sqlCeConnection);
                cmd.Parameters.AddWithValue("@PROGR", progrPescata);
                cont = cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error);
                throw new Exception("Errore nell'eliminazione del record. Impossibile Proseguire. \n");
            }
            finally
            {
                sqlCeConnection.Close();
            }
        }

    }
}
