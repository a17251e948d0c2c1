/*
 * Manages the partner rows of table MV2JFPFP, each tied to a PROGR and identified by CONT_PFP, in
 * the SQL Server Compact database named by App.GB.connstr. Each method opens and closes its own
 * connection, and nothing is kept between calls. The writers and three of the four readers report
 * failures in a warning box and return normally, so callers get no error signal from them.
 * selectListaNaviPartner, restituisceMessaggio and deleteByProgrPescata throw instead.
 * deleteByProgrPescata first clears the MV2JFGEA_GIL rows of the same PROGR through
 * DL_MV2JFGEA_GIL, and restituisceMessaggio reads its rows through selectListaNaviPartner.
 */
using System;
using System.Data.SqlServerCe;
using System.Data;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Forms;
using elneTo.core;
using elneTo.dataLayer.businessLayer;
using elneTo.dataLayer;

namespace elneTo.dataLayer
{
    class DL_MV2JFPFP
    {
        /// <summary>
        /// Inserts one partner row with the stored T_MV2JFPFP.INSERT command. The NOME, COGNOME,
        /// INDIRIZZO, CAP, COMUNE, STATO and NUMERO arguments are bound to parameters that carry
        /// the _COM suffix. The affected-row count is kept in rows but is not returned.
        /// </summary>
        public void insertNavePartner(string IR, string IR_PARTNER, string PROGR, string RC, string XR, string FS, string NA, string MA, string NOME, string COGNOME, string INDIRIZZO, string CAP, string COMUNE, string STATO, string NUMERO)
        {
            int rows = 0;
            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);
                cn.Open();

                sqlString sql = new sqlString();
                string cmd = sql.getSqlString(Resources.T_MV2JFPFP.INSERT);

                SqlCeCommand insert = new SqlCeCommand(cmd, cn);
                insert.Parameters.AddWithValue("@IR", IR);
                insert.Parameters.AddWithValue("@IR_PARTNER", IR_PARTNER);
                insert.Parameters.AddWithValue("@PROGR", PROGR);
                insert.Parameters.AddWithValue("@RC", RC);
                insert.Parameters.AddWithValue("@XR", XR);
                insert.Parameters.AddWithValue("@FS", FS);
                insert.Parameters.AddWithValue("@NA", NA);
                insert.Parameters.AddWithValue("@MA", MA);
                insert.Parameters.AddWithValue("@NOME_COM", NOME);
                insert.Parameters.AddWithValue("@COGNOME_COM", COGNOME);
                insert.Parameters.AddWithValue("@INDIRIZZO_COM", INDIRIZZO);
                insert.Parameters.AddWithValue("@COMUNE_COM", COMUNE);
                insert.Parameters.AddWithValue("@CAP_COM", CAP);
                insert.Parameters.AddWithValue("@STATO_COM", STATO);
                insert.Parameters.AddWithValue("@NUMERO_COM", NUMERO);
                rows = insert.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                // A failure only shows its message in a warning box. The method returns normally
                // either way, so the caller cannot tell a failed insert from a successful one.
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                cn.Close();
            }
        }

        /// <summary>
        /// Uses the same bindings as insertNavePartner, except that PROGR is not sent and CONT_PFP
        /// is. The stored UPDATE command therefore has CONT_PFP, but not PROGR, to work with.
        /// Errors again end in a warning box only.
        /// </summary>
        public void updateNavePartner(string IR, string IR_PARTNER, string RC, string XR, string FS, string NA, string MA, string CONT_PFP, string NOME, string COGNOME, string INDIRIZZO, string CAP, string COMUNE, string STATO, string NUMERO)
        {
            int rows = 0;
            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);
                cn.Open();
                sqlString sql = new sqlString();
                string cmd = sql.getSqlString(Resources.T_MV2JFPFP.UPDATE);

                SqlCeCommand update = new SqlCeCommand(cmd, cn);
                update.Parameters.AddWithValue("@IR", IR);
                update.Parameters.AddWithValue("@IR_PARTNER", IR_PARTNER);
                update.Parameters.AddWithValue("@RC", RC);
                update.Parameters.AddWithValue("@XR", XR);
                update.Parameters.AddWithValue("@FS", FS);
                update.Parameters.AddWithValue("@NA", NA);
                update.Parameters.AddWithValue("@MA", MA);
                update.Parameters.AddWithValue("@CONT_PFP", CONT_PFP);
                update.Parameters.AddWithValue("@NOME_COM", NOME);
                update.Parameters.AddWithValue("@COGNOME_COM", COGNOME);
                update.Parameters.AddWithValue("@INDIRIZZO_COM", INDIRIZZO);
                update.Parameters.AddWithValue("@COMUNE_COM", COMUNE);
                update.Parameters.AddWithValue("@CAP_COM", CAP);
                update.Parameters.AddWithValue("@STATO_COM", STATO);
                update.Parameters.AddWithValue("@NUMERO_COM", NUMERO);
                rows = update.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                cn.Close();
            }
        }

        /// <summary>
        /// seleziona dalla tabella MV2JFPFP delle navi partner
        /// </summary>
        /// <param name="progressivoPescata"></param>
        /// <returns></returns>
        public DataSet selectListaNaviPartner(string progressivoPescata)
        {
            DataSet ds = new DataSet();
            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();
                string cmd = sql.getSqlString(Resources.T_MV2JFPFP.SELECT);
                SqlCeCommand select = new SqlCeCommand(cmd, cn);
                select.Parameters.AddWithValue("@PROGR", progressivoPescata);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cn.Open();
                da.SelectCommand = select;
                da.Fill(ds, "MV2JFPFP");
                cn.Close();

            }
            catch (Exception e)
            {
                // Unlike the other readers in this class, this one logs and rethrows errors, so
                // restituisceMessaggio and any other caller receive the exception.
                Log.LogWrite(e.Message, Log.logType.error, "", "");
                throw e;
               
            }
            finally
            {
                cn.Close();
            }
            return ds;
        }

        /// <summary>
        /// Fetches the rows with the given CONT_PFP through the SELECTBYCONTFPFP command into a
        /// table named MV2JFPFP. On error a warning box is shown and the DataSet may hold no table,
        /// so check Tables.Count before use.
        /// </summary>
        public DataSet selectInfoNavePartner(string cont_pfp)
        {
            DataSet ds = new DataSet();
            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);

                sqlString sql = new sqlString();
                string cmd = sql.getSqlString(Resources.T_MV2JFPFP.SELECTBYCONTFPFP);
                SqlCeCommand select = new SqlCeCommand(cmd, cn);
                select.Parameters.AddWithValue("@CONT_PFP", cont_pfp);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cn.Open();
                da.SelectCommand = select;
                da.Fill(ds, "MV2JFPFP");
                cn.Close();
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                cn.Close();
            }
            return ds;
        }

        /// <summary>
        /// Deletes the partner row whose CONT_PFP matches, binding the value as an integer. A
        /// non-numeric string makes Convert.ToInt32 throw a FormatException, which lands in the
        /// catch and is shown in a warning box. A null string converts to 0.
        /// </summary>
        public void delete(string CONT_PFP)
        {
            int rows = 0;
            SqlCeConnection cn = new SqlCeConnection();
            try
            {
                SqlCeConnectionStringBuilder csb = new SqlCeConnectionStringBuilder();
                csb.DataSource = App.GB.connstr;
                cn = new SqlCeConnection();
                cn.ConnectionString = App.GB.connstr;

                sqlString sql = new sqlString();
                string cmd = sql.getSqlString(Resources.T_MV2JFPFP.DELETE);
                SqlCeCommand delete = new SqlCeCommand(cmd, cn);
                delete.Parameters.AddWithValue("CONT_PFP",Convert.ToInt32(CONT_PFP));
                cn.Open();
                rows = delete.ExecuteNonQuery();
                cn.Close();
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }

        /// <summary>
        /// Removes everything tied to one PROGR: first the MV2JFGEA_GIL rows, then the MV2JFPFP
        /// rows. Each step runs on its own connection with no shared transaction, so a failure in
        /// the second step leaves the first step's deletes in place.
        /// </summary>
        public void deleteByProgrPescata(string progrPescata)
        { 
            int rows=0;
            SqlCeConnection cn=null;
            DL_MV2JFGEA_GIL dl_mv2joegea_gil = new DL_MV2JFGEA_GIL();
            try
            {
                // The bool result is not checked. If the GIL delete fails, DL_MV2JFGEA_GIL has
                // already shown its own warning box and returned false, and the partner rows are
                // still deleted below.
                dl_mv2joegea_gil.deleteByProgrPescata(progrPescata);
                cn = new SqlCeConnection(App.GB.connstr);
                cn.Open();

                sqlString sql = new sqlString();
                string cmd = sql.getSqlString(Resources.T_MV2JFPFP.DELETEBYPROGRFAR);
                SqlCeCommand delete = new SqlCeCommand(cmd, cn);
                delete.Parameters.AddWithValue("@PROGR", progrPescata);
                rows = delete.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                // Errors are rethrown as a plain Exception whose message is the Italian prefix
                // plus the original message. The original exception type is not kept.
                throw new Exception("Errore nell'eliminazione delle navi partner associate all'Operazione di Pesca. Impossibile Proseguire. Err: "+e.Message + "");
            }
            finally
            {
                cn.Close();
            }
        }  

        /// <summary>
        /// Builds one &lt;BE&gt;...&lt;/BE&gt; element per partner row of the given PROGR. Each
        /// element holds 13 fields, each followed by a semicolon, in this order: IR_PARTNER, RC,
        /// XR, FS, NA, MA, then the _COM columns NOME, COGNOME, INDIRIZZO, COMUNE, CAP, STATO and
        /// NUMERO. An empty string means no rows matched.
        /// </summary>
        public string restituisceMessaggio(string progr)
        {
            string messaggio="";
            try
            { 
                
                DataSet ds = this.selectListaNaviPartner(progr);
                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                {
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        messaggio += "<BE>";
                        // Each value gets its semicolon before escaping. With two partner rows,
                        // the result is two consecutive <BE> elements, each ending in ;</BE>.
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["IR_PARTNER"].ToString()+";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["RC"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["XR"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["FS"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["NA"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["MA"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["NOME_COM"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["COGNOME_COM"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["INDIRIZZO_COM"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["COMUNE_COM"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["CAP_COM"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["STATO_COM"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["NUMERO_COM"].ToString() + ";");
                        messaggio += "</BE>";
                    }

                }
            }
            catch(Exception e)
            {
                // An exception from selectListaNaviPartner has already been logged there, so it is
                // logged a second time here before being rethrown.
                Log.LogWrite(e.Message, Log.logType.error, "", "");
                throw e;
               
            }

            return messaggio;

            
        }

        /// <summary>
        /// select dalla table MV2JFPFP
        /// </summary>
        /// <param name="progr"></param>
        /// <returns></returns>
        public DataSet selectUltimaNavePartner(string progr)
        {
            DataSet ds = new DataSet();
            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);

                sqlString sql = new sqlString();
                // The query returns every MV2JFPFP row with the given PROGR and has no ORDER BY.
                // Choosing the latest row is left to the caller, and the row order is not
                // guaranteed.
                string cmd = @"SELECT    * FROM         MV2JFPFP WHERE     (PROGR = @PROGR)"; 
                SqlCeCommand select = new SqlCeCommand(cmd, cn);
                select.Parameters.AddWithValue("@PROGR", progr);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cn.Open();
                da.SelectCommand = select;
                da.Fill(ds, "MV2JFPFP");
                cn.Close();
            }
            catch (Exception e)
            {
                // On error only a warning box is shown, and the returned DataSet may have no
                // table.
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                cn.Close();
            }

            return ds;

        
        
        }  
        
        /// <summary>
        /// select dalla table MV2JFPFP
        /// </summary>
        /// <param name="progressivoPescata"></param>
        /// <param name="irNavePartner"></param>
        /// <returns></returns>
        public bool selectControlloNavePartner(string progressivoPescata, string irNavePartner)
        {
            bool err = false;
            DataSet ds = new DataSet();
            SqlCeConnection cn = null;

                try
                {
                    cn = new SqlCeConnection(App.GB.connstr);

                    sqlString sql = new sqlString();
                    string cmd = @"SELECT    * FROM         MV2JFPFP WHERE     (PROGR = @PROGR) AND      (IR_PARTNER = @IR_PARTNER)"; 
                    SqlCeCommand select = new SqlCeCommand(cmd, cn);
                    select.Parameters.AddWithValue("@PROGR", progressivoPescata);
                    select.Parameters.AddWithValue("@IR_PARTNER", irNavePartner);
                    SqlCeDataAdapter da = new SqlCeDataAdapter();
                    cn.Open();
                    da.SelectCommand = select;
                    da.Fill(ds, "MV2JFPFP");
                    cn.Close();

                    // true means at least one row already pairs this IR_PARTNER with this PROGR.
                    // false means either that no row was found or that the query failed, because
                    // the catch shows a box and leaves err at false. So false alone does not prove
                    // that the partner is absent.
                    if (ds.Tables[0].Rows.Count > 0) err = true;

                }
                catch (Exception e)
                {
                    MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                finally
                {
                    cn.Close();
                }              

            return err;
        }      
        
    }
}
