/*
 * Stores and reads the per-species quantity rows of table MV2JFCVT_SPE, each keyed by a catch
 * progressive PROGR and a CONT_CVT value. Two builders turn the rows of one PROGR and CONT_CVT
 * into semicolon-separated text, one of them wrapping each row in a BFA element. insert,
 * updateQuantita and deleteBycontCVT change rows inside a local transaction and pass the same
 * quantities to DL_MV2JFJCI_SPE, adding them with aggiungiQuantita or subtracting them with
 * sottraiQuantita. Each of these three commits only after both its own statement and that call
 * have returned. Most SQL text comes from resource strings through core.sqlString, and every
 * method opens its own connection from App.GB.connstr.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using elneTo.dataLayer.businessLayer;

namespace elneTo.dataLayer
{
    /// <summary>
    /// Holds no fields, so an instance carries no state between calls and callers create one
    /// wherever they need it.
    /// </summary>
    class DL_MV2JFCVT_SPE
    {
        /// <summary>
        /// Builds one &lt;BFA&gt; block per species row of the vessel. It holds eleven values, each ending in ';',
        /// then seven further ';' for empty trailing fields.
        /// </summary>
        public string restituisceMessaggio(string progr, string cont_cvt)
        {
            // Starts empty, so a PROGR and CONT_CVT pair with no rows yields "" rather than null,
            // and callers can concatenate the result directly.
            string dati = "";
            DataSet ds = new DataSet();
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                // The query has no ORDER BY, so when several species rows share PROGR and
                // CONT_CVT, their blocks follow the order in which the engine returns the rows.
                string select = "SELECT * FROM MV2JFCVT_SPE WHERE PROGR=@PROGR AND CONT_CVT=@CONT_CVT ";
                SqlCeCommand command = new SqlCeCommand(select, conn);
                command.Parameters.AddWithValue("@PROGR", progr);
                command.Parameters.AddWithValue("@CONT_CVT", cont_cvt);

                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                conn.Open();
                adapter.SelectCommand = command;
                adapter.Fill(ds, "FCVT_SPE");
                // Both guards only skip the loop; an empty result leaves dati as the empty string.
                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            dati += "<BFA>";
                            // The ';' is appended before SostituisciCaratteriNonPermessiXml runs,
                            // so the separator also passes through the replacement. A DBNull
                            // column becomes "" through ToString, so a missing value still yields
                            // an empty field and keeps the field count fixed.
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["SN"].ToString() + ";");
                            // WT and NQ are formatted by ConverteDaObjectToStringaDecimal, while
                            // the other nine fields use the column's default ToString form.
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(elneTo.businessLayer.Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["WT"]) + ";");
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["NF"].ToString() + ";");
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["WL"].ToString() + ";");
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["FL"].ToString() + ";");
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(elneTo.businessLayer.Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["NQ"]) + ";");
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["NB"].ToString() + ";");
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["S6"].ToString() + ";");
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["S8"].ToString() + ";");
                            // GE holds the gear code that insert looked up from the catch, not a
                            // value supplied by the caller.
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["GE"].ToString() + ";");
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["MM"].ToString() + ";");
                            // Together with the eleven data separators, this gives 18 ';' per row;
                            // a row whose columns are all empty renders as "<BFA>" followed by 18
                            // ';' and "</BFA>".
                            dati += ";;;;;;";
                            dati += ";";
                            dati += "</BFA>";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged before the same exception object is thrown on to the
                // caller.
                elneTo.core.Log.LogWrite(ex.Message, elneTo.core.Log.logType.error);
                throw ex;
            }
            finally
            {
                // conn is null only when the connection constructor itself threw. Closing here
                // runs on both the success and the failure path.
                if (conn != null)
                {
                    conn.Close();
                }
            }
            return dati;
        }

        /// <summary>
        /// Runs the same query and writes the same 18-field layout as restituisceMessaggio, but
        /// without a BFA wrapper, so rows follow one another directly. With two rows, the second
        /// row's SN comes right after the first row's last ';'.
        /// </summary>
        public string restituisceMessaggioZonaDiSforzo(string progr, string cont_cvt)
        {
            string dati = "";
            DataSet ds = new DataSet();
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                string select = "SELECT * FROM MV2JFCVT_SPE WHERE PROGR=@PROGR AND CONT_CVT=@CONT_CVT ";
                SqlCeCommand command = new SqlCeCommand(select, conn);
                command.Parameters.AddWithValue("@PROGR", progr);
                command.Parameters.AddWithValue("@CONT_CVT", cont_cvt);

                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                conn.Open();
                adapter.SelectCommand = command;
                adapter.Fill(ds, "FCVT_SPE");
                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["SN"].ToString() + ";");
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(elneTo.businessLayer.Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["WT"]) + ";");
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["NF"].ToString() + ";");
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["WL"].ToString() + ";");
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["FL"].ToString() + ";");
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(elneTo.businessLayer.Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["NQ"]) + ";");
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["NB"].ToString() + ";");
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["S6"].ToString() + ";");
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["S8"].ToString() + ";");
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["GE"].ToString() + ";");
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["MM"].ToString() + ";");
                            // Same seven empty trailing fields as in restituisceMessaggio, so both
                            // outputs keep an identical field count per row.
                            dati += ";;;;;;";
                            dati += ";";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                elneTo.core.Log.LogWrite(ex.Message, elneTo.core.Log.logType.error);
                throw ex;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
            return dati;
        }

        /// <summary>
        /// Metodo di inserimento delle quantità per ciascun attrezzo impiegato
        /// </summary>
        /// <param name="IR"></param>
        /// <param name="progressivoPescata"></param>
        /// <param name="cont_cvt"></param>
        /// <param name="SN"></param>
        /// <param name="WT"></param>
        /// <param name="NF"></param>
        /// <param name="NQ"></param>
        /// <param name="NB"></param>
        /// <param name="MM"></param>
        public void insert(string IR, string progressivoPescata, string cont_cvt, string SN, decimal WT, int NF, decimal NQ, int NB, string MM, int S6, int S8, decimal WT_TL, int NF_TL)
        {
            // Saves one species row and adds the same quantities to the parent totals through
            // aggiungiQuantita. If anything throws, the insert made on this connection is rolled
            // back and the error is rethrown with an Italian prefix.
            SqlCeConnection conn = null;
            // Stays null until BeginTransaction succeeds, so the catch block rolls back only when
            // a transaction actually exists.
            SqlCeTransaction tr = null;

            DL_MV2JFJCI_SPE jciSpe = new DL_MV2JFJCI_SPE();
            DL_MV2JFGEA objDL = new DL_MV2JFGEA();

            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();
                //IMPORTANTE: transazione. Lo sfruttamento viene inserito solo se 
                //vengono inserite anche le quantità
                tr = conn.BeginTransaction();

                // The gear code is read by PROGR through DL_MV2JFGEA and stored in GE, so the row
                // records the gear the catch had at insert time.
                string codiceICIS = objDL.codiceAttrezzoPescata(progressivoPescata);

                elneTo.core.sqlString objM = new core.sqlString();
                // The parameter names added below must match the placeholders in the INSERT
                // resource text; a name missing on either side makes ExecuteNonQuery fail inside
                // the transaction.
                string sqlString = objM.getSqlString(elneTo.Resources.T_MV2JFCVT_SPE.INSERT);

                SqlCeCommand cmd = new SqlCeCommand(sqlString, conn);
                // Enlists the insert in tr, so the Rollback in the catch block undoes it when
                // aggiungiQuantita or Commit fails afterwards.
                cmd.Transaction = tr;
                cmd.Parameters.AddWithValue("@IR", IR);
                cmd.Parameters.AddWithValue("@PROGR", progressivoPescata);
                cmd.Parameters.AddWithValue("@CONT_CVT", cont_cvt);
                cmd.Parameters.AddWithValue("@SN", SN);
                cmd.Parameters.AddWithValue("@WT", WT);
                cmd.Parameters.AddWithValue("@NF", NF);
                cmd.Parameters.AddWithValue("@NQ", NQ);
                cmd.Parameters.AddWithValue("@NB", NB);
                cmd.Parameters.AddWithValue("@GE", codiceICIS);
                cmd.Parameters.AddWithValue("@MM", MM);
                cmd.Parameters.AddWithValue("@S6", S6);
                cmd.Parameters.AddWithValue("@S8", S8);
                cmd.Parameters.AddWithValue("@WT_TL", WT_TL);
                cmd.Parameters.AddWithValue("@NF_TL", NF_TL);
                // After this statement, aggiungiQuantita receives the same WT, NF, NQ, NB, S6, S8,
                // WT_TL and NF_TL values. It is given neither tr nor conn. Commit comes only after
                // that call returns.
                cmd.ExecuteNonQuery();

                //Aggiunta dell'inserimento delle quantità sul padre
                jciSpe.aggiungiQuantita(progressivoPescata, WT, NF, NQ, NB, S6, S8, WT_TL, NF_TL);

                //Chiudo la transazione solo se qui tutto è andato bene
                tr.Commit();
            }
            catch (Exception ex)
            {
                if (tr != null)
                {
                    tr.Rollback();
                }

                // The original exception is not kept as an inner exception; only its Message text
                // is carried in the new one.
                throw new Exception("Errore durante l'inserimento delle quantità di Tonno Rosso per la barca " +
                                    "catturante il pesce Err: " + ex.Message);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Metodo di aggiornamento delle quantità per ciascun attrezzo impiegato
        /// </summary>
        /// <param name="progressivoPescata"></param>
        /// <param name="cont_cvt"></param>
        /// <param name="WT"></param>
        /// <param name="NF"></param>
        /// <param name="NQ"></param>
        /// <param name="NB"></param>
        public void updateQuantita(string progressivoPescata, string cont_cvt, decimal WT, int NF, decimal NQ, int NB, int S6, int S8, decimal WT_TL, int NF_TL)
        {
            // Rewrites the quantity columns of the row identified by PROGR and CONT_CVT, then
            // passes the same values, as given, to aggiungiQuantita before committing. A failure
            // in either step rolls back this connection's update.
            SqlCeConnection conn = null;
            SqlCeTransaction tr = null;

            DL_MV2JFJCI_SPE jciSpe = new DL_MV2JFJCI_SPE();

            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();
                //IMPORTANTE: transazione. Lo sfruttamento viene aggiornato solo se 
                //vengono aggiornate anche le quantità
                tr = conn.BeginTransaction();

                elneTo.core.sqlString objM = new core.sqlString();
                // The UPDATEQUANTITA resource text uses @PROGR and @CONT_CVT as the row key and
                // the eight quantity parameters added below.
                string sqlString = objM.getSqlString(elneTo.Resources.T_MV2JFCVT_SPE.UPDATEQUANTITA);

                SqlCeCommand cmd = new SqlCeCommand(sqlString, conn);

                // Enlisting the command in tr lets the catch block undo the update if the later
                // parent call throws.
                cmd.Transaction = tr;
                cmd.Parameters.AddWithValue("@PROGR", progressivoPescata);
                cmd.Parameters.AddWithValue("@CONT_CVT", cont_cvt);
                cmd.Parameters.AddWithValue("@WT", WT);
                cmd.Parameters.AddWithValue("@NF", NF);
                cmd.Parameters.AddWithValue("@NQ", NQ);
                cmd.Parameters.AddWithValue("@NB", NB);
                cmd.Parameters.AddWithValue("@S6", S6);
                cmd.Parameters.AddWithValue("@S8", S8);
                cmd.Parameters.AddWithValue("@WT_TL", WT_TL);
                cmd.Parameters.AddWithValue("@NF_TL", NF_TL);

                cmd.ExecuteNonQuery();

                //Aggiunta dell'inserimento delle quantità sul padre
                jciSpe.aggiungiQuantita(progressivoPescata, WT, NF, NQ, NB, S6, S8, WT_TL, NF_TL);

                // Reached only when both the update and aggiungiQuantita returned without
                // throwing.
                tr.Commit();
            }
            catch (Exception ex)
            {
                if (tr != null)
                {
                    tr.Rollback();
                }

                throw new Exception("Errore durante l'aggiornamento delle quantità di Tonno Rosso per la barca " +
                                    "catturante il pesce. Err: " + ex.Message);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Metodo di selezione delle informazioni relative ad una riga inserita nella barca catturante il pesce: es WT, NQ, ecc.
        /// per permettere il successivo update
        /// </summary>
        /// <param name="progressivoPescata"></param>
        /// <param name="contCVT"></param>
        /// <returns></returns>
        public DataSet select(string progressivoPescata, string contCVT)
        {
            // Returns the row or rows matching PROGR and CONT_CVT in a table named "MV2JFAR".
            // deleteBycontCVT reads WT, NF, NQ, NB, S6, S8, WT_TL and NF_TL from it.
            DataSet ds = new DataSet();

            try
            {
                // Uses its own connection with no transaction, so a caller that has opened a
                // transaction elsewhere reads outside it.
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);

                elneTo.core.sqlString objM = new core.sqlString();
                string select = objM.getSqlString(elneTo.Resources.T_MV2JFCVT_SPE.SELECT);


                SqlCeCommand command = new SqlCeCommand(select, conn);
                command.Parameters.AddWithValue("@PROGR", progressivoPescata);
                command.Parameters.AddWithValue("@CONT_CVT", contCVT);

                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                conn.Open();
                adapter.SelectCommand = command;
                adapter.Fill(ds, "MV2JFAR");

                conn.Close();
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a new exception carrying only the original message
                // text.
                throw new Exception("Errore durante il recupero delle informazioni sulla " +
                                    "barca catturante il pesce. Err: " + ex.Message);
            }
            return ds;
        }

        /// <summary>
        /// Returns the CONT_CVT of the first row found for a PROGR, or "" when there is none;
        /// without an ORDER BY, the query does not fix which row comes first when several exist.
        /// </summary>
        public string getContCvt(string progressivoPescata)
        {
            string contCvt = "";
            DataSet ds = new DataSet();

            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand command = new SqlCeCommand("SELECT CONT_CVT FROM MV2JFCVT_SPE WHERE PROGR = @PROGR ", conn);

                command.Parameters.AddWithValue("@PROGR", progressivoPescata);

                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                conn.Open();
                adapter.SelectCommand = command;
                adapter.Fill(ds, "MV2JFAR");
                // The combined guard keeps the Rows[0] access from running on an empty result.
                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                {
                    contCvt = ds.Tables[0].Rows[0]["CONT_CVT"].ToString();
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante il recupero delle informazioni sulla " +
                                    "barca catturante il pesce: " + ex.Message);
            }
            return contCvt;
        }

        /// <summary>
        /// Subtracts the stored quantities of the row for PROGR and CONT_CVT from the parent
        /// totals, then deletes by CONT_CVT inside one transaction, so a failing delete or commit
        /// undoes the delete made on this connection.
        /// </summary>
        public void deleteBycontCVT(string progressivoPescata, string contCVT)
        {
            SqlCeConnection conn = null;
            SqlCeTransaction tr = null;

            DL_MV2JFJCI_SPE dl_mv2jfjci_spe = new DL_MV2JFJCI_SPE();

            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();
                //IMPORTANTE: transazione. Vengono sottratte le quantità
                //appartenenti alla barca che viene eliminata
                tr = conn.BeginTransaction();

                DataSet ds = new DataSet();
                // select opens a separate connection, so this read does not take part in tr.
                ds = select(progressivoPescata, contCVT);

                if (ds.Tables.Count != 0)
                {
                    // Only the first returned row is subtracted; when no row matches,
                    // sottraiQuantita is skipped and the delete below still runs.
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        decimal WT = elneTo.businessLayer.Utility.ConverteToDecimal(ds.Tables[0].Rows[0]["WT"]);
                        // The integer columns go through ToString and Convert.ToInt32, so a DBNull
                        // value becomes "" and throws FormatException, which the catch turns into
                        // a rollback and a wrapped error.
                        int NF = Convert.ToInt32(ds.Tables[0].Rows[0]["NF"].ToString());
                        decimal NQ = elneTo.businessLayer.Utility.ConverteToDecimal(ds.Tables[0].Rows[0]["NQ"]);
                        int NB = Convert.ToInt32(ds.Tables[0].Rows[0]["NB"].ToString());
                        int S6 = Convert.ToInt32(ds.Tables[0].Rows[0]["S6"].ToString());
                        int S8 = Convert.ToInt32(ds.Tables[0].Rows[0]["S8"].ToString());
                        decimal WT_TL = elneTo.businessLayer.Utility.ConverteToDecimal(ds.Tables[0].Rows[0]["WT_TL"]);
                        int NF_TL = Convert.ToInt32(ds.Tables[0].Rows[0]["NF_TL"].ToString());

                        // Runs before the delete, so if the subtraction throws, the row is never
                        // deleted.
                        dl_mv2jfjci_spe.sottraiQuantita(progressivoPescata, WT, NF, NQ, NB, S6, S8, WT_TL, NF_TL);
                    }
                }

                elneTo.core.sqlString objM = new core.sqlString();
                string sqlString = objM.getSqlString(elneTo.Resources.T_MV2JFCVT_SPE.DELETEBYCONTCVT);

                SqlCeCommand cmd = new SqlCeCommand(sqlString, conn);
                cmd.Transaction = tr;
                // DELETEBYCONTCVT is bound only to @CONT_CVT, so PROGR plays no part in choosing
                // the rows to delete.
                cmd.Parameters.AddWithValue("@CONT_CVT", contCVT);
                cmd.ExecuteNonQuery();

                tr.Commit();
            }
            catch (Exception ex)
            {
                if (tr != null)
                {
                    tr.Rollback();
                }

                throw new Exception("Errore durante l'eliminazione delle quantità di Tonno Rosso per la barca " +
                                    "catturante il pesce. Err: " + ex.Message);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Deletes every row of a PROGR with no transaction and without touching the parent totals
        /// held by DL_MV2JFJCI_SPE.
        /// </summary>
        public void deleteByProgrPescata(string progrPescata)
        {
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();

                elneTo.core.sqlString objM = new core.sqlString();
                string sqlString = objM.getSqlString(elneTo.Resources.T_MV2JFCVT_SPE.DELETEBYPROGRPESCATA);

                SqlCeCommand cmd = new SqlCeCommand(sqlString, conn);
                cmd.Parameters.AddWithValue("@PROGR", progrPescata);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // The thrown exception keeps only the message of the original error.
                throw new Exception("Errore nell'eliminazione del record. Impossibile Proseguire. Err: " + ex.Message);
            }
            finally
            {
                // conn is closed without a null check, unlike the other methods in this class.
                conn.Close();
            }
        }
    }
}
