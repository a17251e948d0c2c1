/*
 * Stores and reads one MV2JFCVO_SPE row per catch PROGR and CONT_CVO, keeps the totals handled by
 * DL_MV2JFJCI_SPE in step with those rows, and can turn the rows into a semicolon-separated
 * message. Most SQL text comes from sqlString by a T_MV2JFCVO_SPE key; only getContCvo and
 * restituisceMessaggio write their SQL inline. Every method opens its own connection from
 * App.GB.connstr. insert and updateQuantita run their statement in a transaction and then call
 * aggiungiQuantita. deleteBycontCVO calls sottraiQuantita and then deletes, committing only if
 * every step returns normally. Errors are shown in a dialog and swallowed everywhere except
 * getContCvo, which rethrows.
 */
namespace elneTo.dataLayer
{
    using elneTo.businessLayer;
    using elneTo.core;
    using elneTo.dataLayer.businessLayer;
    using elneTo.Resources;
    using System;
    using System.Data;
    using System.Data.SqlServerCe;

    /// <summary>
    /// Holds no fields, so each call creates its own helpers, connection and transaction and no
    /// state carries over between calls.
    /// </summary>
    internal class DL_MV2JFCVO_SPE
    {
        /// <summary>
        /// Inserts one row for the catch and vessel, then passes the same quantities to
        /// aggiungiQuantita. GE is not a parameter: it comes from codiceAttrezzoPescata for
        /// progressivoPescata.
        /// </summary>
        public void insert(string IR, string progressivoPescata, string cont_cvo, string SN, decimal WT, int NF, decimal NQ, int NB, string MM, int S6, int S8, decimal WT_TL, int NF_TL)
        {
            SqlCeConnection cn = null;
            SqlCeTransaction trans = null;
            DL_MV2JFJCI_SPE dL_MV2JFJCI_SPE = new elneTo.dataLayer.DL_MV2JFJCI_SPE();
            DL_MV2JFGEA dL_MV2JFGEA = new elneTo.dataLayer.DL_MV2JFGEA();
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);
                cn.Open();
                trans = cn.BeginTransaction();
                // Runs before the INSERT and is not given cn or trans; if it throws, the catch
                // rolls back a transaction that has done nothing yet.
                string codiceAttrezzo = dL_MV2JFGEA.codiceAttrezzoPescata(progressivoPescata);

                
                sqlString s = new sqlString();
                string _sql = s.getSqlString(T_MV2JFCVO_SPE.INSERT);

                SqlCeCommand sqlCmd = new SqlCeCommand(_sql, cn);
                // Binding the command to trans is what lets Rollback in the catch undo this
                // INSERT.
                sqlCmd.Transaction = trans;
                sqlCmd.Parameters.AddWithValue("@IR", IR);
                sqlCmd.Parameters.AddWithValue("@PROGR", progressivoPescata);
                sqlCmd.Parameters.AddWithValue("@CONT_CVO", cont_cvo);
                sqlCmd.Parameters.AddWithValue("@SN", SN);
                // WT and WT_TL also pass through Utility.ConverteToDecimal before binding, while
                // updateQuantita binds its decimals as given.
                sqlCmd.Parameters.AddWithValue("@WT", Utility.ConverteToDecimal(WT));
                sqlCmd.Parameters.AddWithValue("@NF", NF);
                // NQ goes through the same decimal conversion as WT.
                sqlCmd.Parameters.AddWithValue("@NQ", Utility.ConverteToDecimal(NQ));
                sqlCmd.Parameters.AddWithValue("@NB", NB);
                sqlCmd.Parameters.AddWithValue("@GE", codiceAttrezzo);
                sqlCmd.Parameters.AddWithValue("@MM", MM);
                sqlCmd.Parameters.AddWithValue("@S6", S6);
                sqlCmd.Parameters.AddWithValue("@S8", S8);
                sqlCmd.Parameters.AddWithValue("@WT_TL", Utility.ConverteToDecimal(WT_TL));
                sqlCmd.Parameters.AddWithValue("@NF_TL", NF_TL);
                sqlCmd.ExecuteNonQuery();


                // Receives the unconverted WT, NQ and WT_TL and is not given trans. Because it
                // comes after ExecuteNonQuery, a failing INSERT skips it.
                dL_MV2JFJCI_SPE.aggiungiQuantita(progressivoPescata, WT, NF, NQ, NB, S6, S8, WT_TL, NF_TL);

                // Reached only if both the INSERT and aggiungiQuantita returned; any exception
                // before this point goes to the catch and the INSERT is rolled back.
                trans.Commit();
            }
            catch (Exception ex)
            {
                // trans is still null when the constructor, Open or BeginTransaction failed, so
                // the check keeps Rollback from throwing inside the handler.
                if (trans != null)
                {
                    trans.Rollback();
                }
                // The exception is not rethrown, so the method returns normally and only the
                // dialog reports the failure.
                MessageBoxEx.Show("Errore durante l'inserimento delle quantità di Tonno Rosso per la barca catturante il pesce (DL_MV2JFCVO_SPE insert)\n" + ex.Message.ToString(), "Comandante", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, System.Windows.TextAlignment.Center, "", "", "");
            }
            finally
            {
                // cn is null only if the constructor threw; otherwise the connection is closed
                // after either commit or rollback.
                if (cn != null)
                {
                    cn.Close();
                }
            }
        }

        /// <summary>
        /// Overwrites the quantity columns of the row keyed by PROGR and CONT_CVO and then passes
        /// the same new values to aggiungiQuantita. Only the two keys and the quantities are bound;
        /// SN, MM and GE are not.
        /// </summary>
        public void updateQuantita(string progressivoPescata, string cont_cvo, decimal WT, int NF, decimal NQ, int NB, int S6, int S8, decimal WT_TL, int NF_TL)
        {
            SqlCeConnection cn = null;
            SqlCeTransaction trans = null;
            DL_MV2JFJCI_SPE dL_MV2JFJCI_SPE = new elneTo.dataLayer.DL_MV2JFJCI_SPE();
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);
                cn.Open();
                trans = cn.BeginTransaction();

                
                sqlString s = new sqlString();
                string _sql = s.getSqlString(T_MV2JFCVO_SPE.UPDATEQUANTITA);

                SqlCeCommand sqlCmd = new SqlCeCommand(_sql, cn);
                sqlCmd.Transaction = trans;
                sqlCmd.Parameters.AddWithValue("@PROGR", progressivoPescata);
                sqlCmd.Parameters.AddWithValue("@CONT_CVO", cont_cvo);
                // Bound directly, without the Utility.ConverteToDecimal step that insert applies.
                sqlCmd.Parameters.AddWithValue("@WT", WT);
                sqlCmd.Parameters.AddWithValue("@NF", NF);
                sqlCmd.Parameters.AddWithValue("@NQ", NQ);
                sqlCmd.Parameters.AddWithValue("@NB", NB);
                sqlCmd.Parameters.AddWithValue("@S6", S6);
                sqlCmd.Parameters.AddWithValue("@S8", S8);
                sqlCmd.Parameters.AddWithValue("@WT_TL", WT_TL);
                sqlCmd.Parameters.AddWithValue("@NF_TL", NF_TL);
                sqlCmd.ExecuteNonQuery();


                // Gets the new values just written; the row's previous values are not read
                // anywhere in this method.
                dL_MV2JFJCI_SPE.aggiungiQuantita(progressivoPescata, WT, NF, NQ, NB, S6, S8, WT_TL, NF_TL);

                trans.Commit();
            }
            catch (Exception ex)
            {
                if (trans != null)
                {
                    trans.Rollback();
                }
                // As in insert, the error is shown and swallowed after the rollback.
                MessageBoxEx.Show("Errore durante l'inserimento delle quantità di Tonno Rosso per la nave di cattura (DL_MV2JFCVO_SPE update)\n" + ex.Message.ToString(), "Comandante", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, System.Windows.TextAlignment.Center, "", "", "");
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }
            }
        }


        /// <summary>
        /// Returns CONT_CVO of the first row whose PROGR matches, or an empty string when there is
        /// none. The SQL has no ORDER BY, so with several rows the one picked depends on the row
        /// order the query returns.
        /// </summary>
        public string getContCvo(string progressivoPescata)
        {
            string contCVO = "";
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand sqlCmd = new SqlCeCommand("SELECT CONT_CVO FROM MV2JFCVO_SPE WHERE PROGR = @PROGR ", cn);
                sqlCmd.Parameters.AddWithValue("@PROGR", progressivoPescata);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cn.Open();
                da.SelectCommand = sqlCmd;
                // The table name MV2JFAR is only a label; the code reads Tables[0] whatever it is
                // called.
                da.Fill(ds, "MV2JFAR");

                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        // ToString turns a DBNull CONT_CVO into an empty string, the same result
                        // as no row at all.
                        contCVO = ds.Tables[0].Rows[0]["CONT_CVO"].ToString();
                    }
                }
                cn.Close();
            }
            catch (Exception ex)
            {
                // Unlike the other methods, errors are rethrown with a message prefix; the
                // original exception survives only as text, not as InnerException.
                throw new Exception("Errore durante il recupero delle informazioni sulla nave che pesca il pesce: " + ex.Message);

            }
            return contCVO;
        }


        /// <summary>
        /// Returns the rows for PROGR and CONT_CVO. On error it shows a dialog and returns ds as it
        /// stands, with no table if the failure came before Fill, which is why callers test
        /// Tables.Count.
        /// </summary>
        public DataSet select(string progressivoPescata, string contCVO)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);

                sqlString s = new sqlString();
                string _sql = s.getSqlString(T_MV2JFCVO_SPE.SELECT);

                SqlCeCommand sqlCmd = new SqlCeCommand(_sql, cn);
                sqlCmd.Parameters.AddWithValue("@PROGR", progressivoPescata);
                sqlCmd.Parameters.AddWithValue("@CONT_CVO", contCVO);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cn.Open();
                da.SelectCommand = sqlCmd;
                da.Fill(ds, "MV2JFAR");
                cn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore durante il recupero delle informazioni sulla nave di cattura (DL_MV2JFCVO_SPE select)\n" + ex.Message.ToString(), "Comandante", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, System.Windows.TextAlignment.Center, "", "", "");
            }
            return ds;
        }

        /// <summary>
        /// Subtracts the stored quantities of the row for PROGR and CONT_CVO through
        /// sottraiQuantita, then deletes inside the transaction opened here.
        /// </summary>
        public void deleteBycontCVO(string progressivoPescata, string contCVO)
        {
            SqlCeConnection cn = null;
            SqlCeTransaction trans = null;
            DL_MV2JFJCI_SPE dL_MV2JFJCI_SPE = new elneTo.dataLayer.DL_MV2JFJCI_SPE();
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);
                cn.Open();
                trans = cn.BeginTransaction();//INICIO LA TRANSAZIONE

                // select uses its own connection and does not see trans. It must run before the
                // DELETE so the quantities are still there to subtract.
                DataSet ds = select(progressivoPescata, contCVO);
                if (ds.Tables.Count != 0)
                {
                    // With no matching row the subtraction is skipped, but the DELETE below still
                    // runs.
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        decimal WT = Utility.ConverteToDecimal(ds.Tables[0].Rows[0]["WT"]);
                        // Integer columns go through ToString and Convert.ToInt32. A DBNull
                        // becomes an empty string, which throws FormatException, lands in the
                        // catch and rolls back before anything is deleted.
                        int NF = Convert.ToInt32(ds.Tables[0].Rows[0]["NF"].ToString());
                        decimal NQ = Utility.ConverteToDecimal(ds.Tables[0].Rows[0]["NQ"]);
                        int NB = Convert.ToInt32(ds.Tables[0].Rows[0]["NB"].ToString());
                        int S6 = Convert.ToInt32(ds.Tables[0].Rows[0]["S6"].ToString());
                        int S8 = Convert.ToInt32(ds.Tables[0].Rows[0]["S8"].ToString());
                        decimal WT_TL = Utility.ConverteToDecimal(ds.Tables[0].Rows[0]["WT_TL"]);
                        int NF_TL = Convert.ToInt32(ds.Tables[0].Rows[0]["NF_TL"].ToString());
                        // Only the first row returned by select is subtracted.
                        dL_MV2JFJCI_SPE.sottraiQuantita(progressivoPescata, WT, NF, NQ, NB, S6, S8, WT_TL, NF_TL);
                    }
                }

                //CANCELLO IL RECORD
                sqlString s = new sqlString();
                string _sql = s.getSqlString(T_MV2JFCVO_SPE.DELETEBYCONTCVO);

                SqlCeCommand sqlCmd = new SqlCeCommand(_sql, cn);
                sqlCmd.Transaction = trans;
                // Only @CONT_CVO is bound. PROGR is used for the lookup and the subtraction but is
                // not passed to the DELETE.
                sqlCmd.Parameters.AddWithValue("@CONT_CVO", contCVO);
                sqlCmd.ExecuteNonQuery();
                trans.Commit();
            }
            catch (Exception ex)
            {
                if (trans != null)
                    trans.Rollback();
                MessageBoxEx.Show("Errore durante l'inserimento delle quantità di Tonno Rosso per la barca catturante il pesce (deleteBycontCVO select)\n" + ex.Message.ToString(), "Comandante", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, System.Windows.TextAlignment.Center, "", "", "");
            }
            finally
            {
                if (cn != null)
                    cn.Close();
            }
        }


        /// <summary>
        /// Deletes by PROGR on a plain connection, with no transaction and no call to
        /// sottraiQuantita, so no totals are adjusted here.
        /// </summary>
        public void deleteByProgrPescata(string progrPescata)
        {
            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);
                cn.Open();

                sqlString s = new sqlString();
                string _sql = s.getSqlString(T_MV2JFCVO_SPE.DELETEBYPROGRPESCATA);

                SqlCeCommand sqlCmd = new SqlCeCommand(_sql, cn);
                sqlCmd.Parameters.AddWithValue("@PROGR", progrPescata);
                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nell'eliminazione del record. (deleteByProgrPescata select)\n" + ex.Message.ToString(), "Comandante", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, System.Windows.TextAlignment.Center, "", "", "");
            }
            finally
            {
                cn.Close();
            }
        }

        /// <summary>
        /// Builds one &lt;BGA&gt;...&lt;/BGA&gt; block per row for PROGR and CONT_CVO, joined with
        /// no separator. Returns an empty string when there are no rows or the query fails.
        /// </summary>
        public string restituisceMessaggio(string progr, string cont_cvo)
        {
            string msg = "";

            DataSet ds = new DataSet();
            SqlCeConnection con = null;
            try
            {


                con = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand sqlCmd = new SqlCeCommand("SELECT * " +
                    "FROM MV2JFCVO_SPE WHERE " +
                    "PROGR=@PROGR AND " +
                    "CONT_CVO=@CONT_CVO", con);
                sqlCmd.Parameters.AddWithValue("@PROGR", progr);
                sqlCmd.Parameters.AddWithValue("@CONT_CVO", cont_cvo);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                con.Open();
                da.SelectCommand = sqlCmd;
                da.Fill(ds, "FCVO_SPE");

                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        // Each block holds 11 column values in the fixed order SN, WT, NF, WL, FL,
                        // NQ, NB, S6, S8, GE, MM, each ending in a semicolon, followed by 7 empty
                        // fields, 18 fields in all.
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            msg = msg + "<BGA>";
                            // The semicolon is appended inside the call, so it passes through
                            // SostituisciCaratteriNonPermessiXml together with the value.
                            msg = msg + Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[i]["SN"].ToString()) + ";");
                            // WT and NQ are formatted by Utility.ConverteDaObjectToStringaDecimal.
                            // The other columns use plain ToString, which gives an empty field for
                            // DBNull.
                            msg = msg + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["WT"]) + ";");
                            msg = msg + Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[i]["NF"].ToString()) + ";");
                            msg = msg + Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[i]["WL"].ToString()) + ";");
                            msg = msg + Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[i]["FL"].ToString()) + ";");
                            msg = msg + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["NQ"]) + ";");
                            msg = msg + Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[i]["NB"].ToString()) + ";");
                            msg = msg + Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[i]["S6"].ToString()) + ";");
                            msg = msg + Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[i]["S8"].ToString()) + ";");
                            msg = msg + Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[i]["GE"].ToString()) + ";");
                            msg = msg + Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[i]["MM"].ToString()) + ";");
                            // These six semicolons plus the single one on the next line make the
                            // seven empty trailing fields after MM.
                            msg = msg + ";;;;;;";
                            msg = msg + ";";
                            msg = msg + "</BGA>";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After the dialog, msg is returned as built so far: empty if the failure came
                // before the loop, or holding the blocks and part-block already appended if it
                // came inside.
                MessageBoxEx.Show("Errore nella funzione (restituisceMessaggio select)\n" + ex.Message.ToString(), "Comandante", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, System.Windows.TextAlignment.Center, "", "", "");
            }
            finally
            {
                if (con != null)
                {
                    con.Close();
                }
            }

            return msg;
        }
    }
}
