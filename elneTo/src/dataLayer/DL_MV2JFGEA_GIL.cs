/*
 * Reads, writes and deletes rows of the MV2JFGEA_GIL table in the SQL Server Compact database
 * named by App.GB.connstr, and turns the rows of one PROGR into a text message. Every method opens
 * its own connection and closes it in a finally block, so no connection or state is shared between
 * calls. insert is the only writer: it takes GE, LT, LG and CONT_GER from the last row returned by
 * DL_MV2JFGEA_GER.select, and NN and NL from DL_MV2JFGEA.infoAttrezzoPescata, so those records
 * must exist before it is called. The three DataSet readers show a warning box on failure and
 * return whatever was filled. The two deleters report failure with a box and a false result, while
 * insert and restituisceMessaggio pass errors on to the caller.
 */
using System;
using System.Data.SqlServerCe;
using System.Data;
using elneTo.core;
using System.Windows;
using elneTo.dataLayer.businessLayer;

namespace elneTo.dataLayer
{
    class DL_MV2JFGEA_GIL
    {
        /// <summary>
        /// Adds one MV2JFGEA_GIL row built from the caller's IR, PROGR, FL, FD and ST plus values
        /// copied from two other lookups. When either lookup returns no rows, nothing is written
        /// and the method returns normally.
        /// </summary>
        public void insert(string IR, string PROGR, string FL, string FD, string ST)
        {
                       
                DL_MV2JFGEA DL_MV2JFGEA = new DL_MV2JFGEA();
                DL_MV2JFGEA_GER DL_MV2JFGEA_GER = new DL_MV2JFGEA_GER();
                // This lookup runs before the try block, so an exception from it reaches the
                // caller unchanged rather than being rewrapped below.
                DataSet ds = DL_MV2JFGEA_GER.select(IR, PROGR);

                SqlCeConnection cn = null;
                try
                {
                    cn = new SqlCeConnection(App.GB.connstr);

                    if (ds.Tables[0] != null)
                    {
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            int count = ds.Tables[0].Rows.Count;
                           
                            // Values come from the last row. With three rows, count is 3 and index
                            // 2 is read, so the latest row for this IR and PROGR wins over earlier
                            // ones.
                            string GE = ds.Tables[0].Rows[count - 1]["GE"].ToString();
                            string LT = ds.Tables[0].Rows[count - 1]["LT"].ToString();
                            string LG = ds.Tables[0].Rows[count - 1]["LG"].ToString();
                            string CONT_GER = ds.Tables[0].Rows[count - 1]["CONT_GER"].ToString();


                            DataSet ds1 = DL_MV2JFGEA.infoAttrezzoPescata(PROGR);

                            if (ds1.Tables[0] != null)
                            {
                                if (ds1.Tables[0].Rows.Count > 0)
                                {
                                    // Only the first row of the second lookup is used: its QG
                                    // column becomes the NN value and its TL column becomes the NL
                                    // value.
                                    string NN = ds1.Tables[0].Rows[0]["QG"].ToString();
                                    string NL = ds1.Tables[0].Rows[0]["TL"].ToString();


                                    sqlString sql = new sqlString();
                                    string cmd = sql.getSqlString(Resources.T_MV2JFGEA_GIL.INSERT);
                                    // The command is bound to the still-closed connection. Its
                                    // eleven parameters mix five caller values (IR, PROGR, FL, FD,
                                    // ST) with the six looked-up ones.
                                    SqlCeCommand insert = new SqlCeCommand(cmd, cn);
                                    insert.Parameters.AddWithValue("@IR", IR);
                                    insert.Parameters.AddWithValue("@PROGR", PROGR);
                                    insert.Parameters.AddWithValue("@GE", GE);
                                    insert.Parameters.AddWithValue("@NL", NL);
                                    insert.Parameters.AddWithValue("@NN", NN);
                                    insert.Parameters.AddWithValue("@FL", FL);
                                    insert.Parameters.AddWithValue("@FD", FD);
                                    insert.Parameters.AddWithValue("@ST", ST);
                                    insert.Parameters.AddWithValue("@LT", LT);
                                    insert.Parameters.AddWithValue("@LG", LG);
                                    insert.Parameters.AddWithValue("@CONT_GER", CONT_GER);
                                    // The connection is opened only here, after both lookups have
                                    // returned rows, so the empty-result paths never open it.
                                    cn.Open();
                                    insert.ExecuteNonQuery();
                                }
                            }
                        }
                    }                                   
                }
                catch (Exception e)
                {
                    // Any failure is rethrown as a new plain Exception that carries only the
                    // original message, so the caller sees neither the original exception type nor
                    // its stack trace.
                    throw new Exception(e.Message);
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
        /// Runs the command stored under T_MV2JFGEA_GES.SELECT with IR and PROGR and fills the
        /// result into a table named MV2JFGEA_GES. On failure a warning box is shown and the
        /// DataSet may come back without any table, so callers must check Tables.Count before
        /// reading Tables[0].
        /// </summary>
        public DataSet select(string ir, string progr)
        {

            DataSet ds = new DataSet();
            SqlCeConnection cn = null;
            
                try
                {
                    cn = new SqlCeConnection(App.GB.connstr);

                    sqlString sql = new sqlString();
                    string cmd = sql.getSqlString(Resources.T_MV2JFGEA_GES.SELECT);
                    SqlCeCommand select = new SqlCeCommand(cmd, cn);
                    select.Parameters.AddWithValue("@IR", ir);
                    select.Parameters.AddWithValue("@PROGR", progr);

                    SqlCeDataAdapter da = new SqlCeDataAdapter();
                    cn.Open();
                    da.SelectCommand = select;
                    da.Fill(ds, "MV2JFGEA_GES");
                   
                }
                catch (Exception e)
                {
                    MessageBoxEx.Show("Errore nel recupero delle calate effettuate.\n" + e.Message,
                        "Errore",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }
                finally
                {
                    cn.Close();
                }
                return ds;
        }

        /// <summary>
        /// seleziona da MV2JFGEA_GIL delle calate
        /// </summary>
        public DataSet selectCalate(string ir, string progr)
        {

                DataSet ds = new DataSet();
                SqlCeConnection cn = null;

                try
                {
                    cn = new SqlCeConnection(App.GB.connstr);
                    // Both PROGR and IR must match. The result table is named GIL, and on errors a
                    // warning box is shown and the DataSet is returned as filled so far.
                    string cmd = "SELECT * FROM MV2JFGEA_GIL WHERE PROGR=@PROGR AND IR=@IR";
                    SqlCeCommand select = new SqlCeCommand(cmd, cn);
                    select.Parameters.AddWithValue("@PROGR", progr);
                    select.Parameters.AddWithValue("@IR", ir);

                    SqlCeDataAdapter da = new SqlCeDataAdapter();
                    cn.Open();
                    da.SelectCommand = select;
                    da.Fill(ds, "GIL");

                }
                catch (Exception e)
                {
                    MessageBoxEx.Show("Errore nel recupero delle calate effettuate.\n" + e.Message,
                            "Errore",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                }
                finally
                {
                    cn.Close();
                }
                return ds;
        }

        /// <summary>
        /// Returns every MV2JFGEA_GIL row with the given CONT_GER in a table named GIL. On error a
        /// warning box is shown and the DataSet may have no table.
        /// </summary>
        public DataSet selectInfoGil(string cont_ger)
        {

            DataSet ds = new DataSet();
            SqlCeConnection cn = null;

            try
            {
                cn = new SqlCeConnection(App.GB.connstr);

                string cmd = "SELECT * FROM MV2JFGEA_GIL WHERE CONT_GER=@CONT_GER";
                SqlCeCommand select = new SqlCeCommand(cmd, cn);
                select.Parameters.AddWithValue("@CONT_GER", cont_ger);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cn.Open();
                da.SelectCommand = select;
                da.Fill(ds, "GIL");

            }
            catch (Exception e)
            {
                MessageBoxEx.Show("Errore nel recupero delle informazioni per la rete da imbrocco.\n" + e.Message,
                        "Errore",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
            }
            finally
            {
                cn.Close();
            }
            return ds;
        }

        /// <summary>
        /// Deletes the rows matching CONT_GER through the stored DELETEBYCONTGER command. The
        /// result is true even when no row matched, because the affected-row count kept in rows
        /// does not feed it. false comes only from an exception, after a warning box has been
        /// shown.
        /// </summary>
        public bool deleteByContGer(string contGer)
        {
            
            bool deleted = true;

            int rows = 0;
            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);
                // The connection opens before the command text is loaded, so a failure inside
                // getSqlString also lands in the catch and yields false.
                cn.Open();

                sqlString sql = new sqlString();
                string cmd = sql.getSqlString(Resources.T_MV2JFGEA_GIL.DELETEBYCONTGER);
                SqlCeCommand delete = new SqlCeCommand(cmd, cn);
                delete.Parameters.AddWithValue("@CONT_GER", contGer);
                rows = delete.ExecuteNonQuery();

               
            }
            catch (Exception e)
            {
                MessageBoxEx.Show("Errore nell'eliminazione del record. Impossibile Proseguire. Err: "+e.Message,
                            "Errore",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                deleted = false;                
                // The finally block still runs and closes the connection before this false reaches
                // the caller.
                return deleted;
            }
            finally
            {
              cn.Close();
             }
            return deleted;
        
        }

        /// <summary>
        /// Follows the same pattern as deleteByContGer but removes every row with the given PROGR
        /// through the DELETEBYPROGRFAR command. DL_MV2JFPFP.deleteByProgrPescata calls it before
        /// removing the partner rows for the same PROGR.
        /// </summary>
        public bool deleteByProgrPescata(string progr)
        {

            bool deleted = true;

            int rows = 0;
            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);
                cn.Open();

                sqlString sql = new sqlString();
                string cmd = sql.getSqlString(Resources.T_MV2JFGEA_GIL.DELETEBYPROGRFAR);
                SqlCeCommand delete = new SqlCeCommand(cmd, cn);
                delete.Parameters.AddWithValue("@PROGR", progr);
                rows = delete.ExecuteNonQuery();


            }
            catch (Exception e)
            {
                MessageBoxEx.Show("Errore nell'eliminazione del record. Impossibile Proseguire. Err: " + e.Message,
                            "Errore",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                deleted = false;
                return deleted;
            }
            finally
            {
                cn.Close();
            }
            return deleted;

        }

        /// <summary>
        /// Builds one &lt;BBC&gt;...&lt;/BBC&gt; element per MV2JFGEA_GIL row with the given PROGR.
        /// Each element holds NL, NN, FL, LT, LG, FD and ST in that order, each followed by a
        /// semicolon. Returns an empty string when no row matches.
        /// </summary>
        public string restituisceMessaggio(string progr)
        {
          string messaggio="";
          DataSet ds = new DataSet();
          SqlCeConnection cn = null;

                try
                {
                   cn = new SqlCeConnection(App.GB.connstr);

                    string cmd = "SELECT * FROM MV2JFGEA_GIL WHERE PROGR=@PROGR";
                    SqlCeCommand select = new SqlCeCommand(cmd, cn);
                    select.Parameters.AddWithValue("@PROGR", progr);
                    SqlCeDataAdapter da = new SqlCeDataAdapter();
                    cn.Open();
                    da.SelectCommand = select;
                    da.Fill(ds, "ATTREZZI");

                    if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                    {
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            messaggio += "<BBC>";
                            // The semicolon is appended before escaping, so it passes through
                            // SostituisciCaratteriNonPermessiXml together with the value. Example:
                            // a row with NL 3 and NN 12 starts as <BBC>3;12; and ends with the ST
                            // value followed by ;</BBC>.
                            messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["NL"].ToString()+";");
                            messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["NN"].ToString()+";");
                            messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["FL"].ToString()+";");
                            messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["LT"].ToString()+";");
                            messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["LG"].ToString()+";");
                            messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["FD"].ToString()+";");
                            messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["ST"].ToString()+";");
                            messaggio += "</BBC>";
                        }

                    }
                }
                catch (Exception e)
                {
                    // Errors are logged and then rethrown, unlike the readers above, which only
                    // show a box.
                    Log.LogWrite(e.Message, Log.logType.error, "", "");
                    throw e;                   
                }
                finally
                {
                    cn.Close();
                }
          
                return messaggio;
        }

    }
}
