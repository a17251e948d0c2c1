/*
 * Stores, reads and deletes rows of the MV2JFGEA_GES table, and renders the rows for one PROGR as
 * <BBA> elements. The methods follow the same pattern as the GER data class: each opens its own
 * connection from App.GB.connstr and closes it in finally, and GE is looked up through
 * DL_MV2JFGEA.selectAttrezziPesca before an insert. Unlike the GER class, neither delete method
 * touches MV2JFGEA_GIL; they act on this table alone.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using elneTo.core;
using elneTo.dataLayer.businessLayer;
namespace elneTo.dataLayer
{
    class DL_MV2JFGEA_GES
    {
        /// <summary>
        /// inserisce un nuovo record su tabella MV2JFGEA_GES relativo alla calata degli attrezzi Ges
        /// </summary>
        public void insert(String IR, String PROGR, String PD_PT, String LT, String LG, String flag_posizione)
        {
            DL_MV2JFGEA dl_fgea = new DL_MV2JFGEA();

            DataSet ds1 = dl_fgea.selectAttrezziPesca(PROGR);

            SqlCeConnection conn = null;

            try
            {
                conn = new SqlCeConnection(App.GB.connstr);

                if (ds1.Tables[0] != null)
                {
                    // With no gear rows for PROGR, the method returns without inserting and
                    // without signalling it.
                    if (ds1.Tables[0].Rows.Count > 0)
                    {
                        // Only the first gear row supplies GE.
                        String GE = ds1.Tables[0].Rows[0]["GE"].ToString();
                        sqlString sqlString = new sqlString();
                        String sql = sqlString.getSqlString(elneTo.Resources.T_MV2JFGEA_GES.INSERT);
                        SqlCeCommand cmd = new SqlCeCommand(sql, conn);
                        cmd.Parameters.AddWithValue("@IR", IR);
                        // Convert.ToInt32 turns a null PROGR into 0 and throws for values outside
                        // the int range, such as 3000000000. Such a throw lands in the catch
                        // below.
                        cmd.Parameters.AddWithValue("@PROGR", Convert.ToInt32(PROGR));
                        cmd.Parameters.AddWithValue("@GE", GE);
                        cmd.Parameters.AddWithValue("@PD_PT", PD_PT);
                        cmd.Parameters.AddWithValue("@LT", LT);
                        cmd.Parameters.AddWithValue("@LG", LG);
                        cmd.Parameters.AddWithValue("@FLAG_POSIZIONE", flag_posizione);
                        conn.Open();
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here propagate to the caller, wrapped so that only
                // the message is kept.
                throw new Exception(ex.Message);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Select su MV2JFGEA_GES dove IR e PROGR passati come param. in input
        /// </summary>
        public DataSet select(String ir, string progr)
        {
            DataSet ds = new DataSet();

            SqlCeConnection conn = null;

            try
            {
                conn = new SqlCeConnection(App.GB.connstr);

                sqlString sqlString = new sqlString();
                String sql = sqlString.getSqlString(elneTo.Resources.T_MV2JFGEA_GES.SELECT);
                SqlCeCommand cmd = new SqlCeCommand(sql, conn);
                cmd.Parameters.AddWithValue("@IR", ir);
                cmd.Parameters.AddWithValue("@PROGR", progr);

                SqlCeDataAdapter da1 = new SqlCeDataAdapter();

                conn.Open();

                da1.SelectCommand = cmd;
                // The connection was opened before Fill, so Fill leaves it open for finally to
                // close.
                da1.Fill(ds, "MV2JFGEA_GES");
            }
            catch (Exception ex)
            {
                // The failure is shown to the user and not rethrown. The returned DataSet may then
                // have no tables.
                MessageBoxEx.Show("Errore nel recupero delle calate effettuate.\n" + ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
            finally
            {
                conn.Close();
            }
            return ds;
        }

        /// <summary>
        /// Metodo che elimina dalla tabella MV2JFGEA_GES il record della calata dell'attrezzo identificato
        /// dal CONT_GES passato come parametro.
        /// </summary>
        public Boolean deleteGes(String contGes)
        {
            Boolean flag = true;
            int rowEliminate = 0;

            SqlCeConnection conn = null;

            try
            {
                // Only the GES row with this CONT_GES is deleted; no rows in other tables are
                // removed first.
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();
                sqlString sqlString = new sqlString();
                String sql = sqlString.getSqlString(elneTo.Resources.T_MV2JFGEA_GES.DELETE);
                SqlCeCommand cmd = new SqlCeCommand(sql, conn);
                cmd.Parameters.AddWithValue("@CONT_GES", contGes);
                // The row count does not affect the result: flag stays true even when nothing
                // matched contGes.
                rowEliminate = cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nell'eliminazione della calata dell'attrezzo. Impossibile Proseguire. Err: " + ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                flag = false;
                // The early return in catch still runs finally, so the connection is closed before
                // false is returned.
                return flag;
            }
            finally
            {
                conn.Close();
            }
            
            return flag;
        }        

        /// <summary>
        /// Metodo che elimina dalla tabella MV2JFGEA_GES tutti i record relativi alla pescata identificata
        /// dal PROGR passato come parametro.
        /// </summary>
        public void deleteGerByProgrPescata(String progrPescata)
        {
            int rowEliminate = 0;

            SqlCeConnection conn = null;

            try
            {
                // Despite the method's name, this removes only MV2JFGEA_GES rows for the PROGR,
                // and it reports failure by throwing instead of returning a flag.
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();
                sqlString sqlString = new sqlString();
                String sql = sqlString.getSqlString(elneTo.Resources.T_MV2JFGEA_GES.DELETEBYPROGRFAR);
                SqlCeCommand cmd = new SqlCeCommand(sql, conn);
                cmd.Parameters.AddWithValue("@PROGR", progrPescata);
                rowEliminate = cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw new Exception("Errore nell'eliminazione del record. Impossibile Proseguire. Err: " + ex.Message);
            }
            finally
            {
                conn.Close();
            }
        }
        /// <summary>
        /// Builds one &lt;BBA&gt; element per GES row of progr, holding the formatted PD_PT, then
        /// LT, LG and FLAG_POSIZIONE, each followed by ';'. For example, LT 40.1, LG 9.8 and flag N
        /// give &lt;BBA&gt;d;40.1;9.8;N;&lt;/BBA&gt;, where d is the formatted date. With no rows
        /// the result is an empty string.
        /// </summary>
        public String restituisceMessaggio(String progr)
        {
            String XML = "";
            try
            {
                // The single-argument select logs and rethrows, so a query error is logged twice:
                // there and in the catch below.
                DataSet ds = select(progr);
                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            XML += "<BBA>";

                            XML += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(elneTo.businessLayer.Utility.getDataFormattata(ds.Tables[0].Rows[i]["PD_PT"]) + ";");
                            XML += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["LT"].ToString() + ";");
                            XML += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["LG"].ToString() + ";");
                            XML += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["FLAG_POSIZIONE"].ToString() + ";");

                            XML += "</BBA>";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
                throw ex;
            }

            return XML;
        }
        /// <summary>
        /// Select su MV2JFGEA_GES dove PROGR passato come param. in input
        /// </summary>
        public DataSet select(String progr)
        {
            DataSet ds = new DataSet();

            SqlCeConnection conn = null;

            try
            {
                conn = new SqlCeConnection(App.GB.connstr);

                // The SQL is inline and filters on PROGR alone, so rows with any IR are returned.
                String sql = "SELECT * FROM MV2JFGEA_GES WHERE PROGR = @PROGR";
                SqlCeCommand cmd = new SqlCeCommand(sql, conn);
                cmd.Parameters.AddWithValue("@PROGR", progr);

                SqlCeDataAdapter da1 = new SqlCeDataAdapter();

                conn.Open();

                da1.SelectCommand = cmd;
                da1.Fill(ds, "MV2JFGEA_GES");
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
                throw ex;
            }
            finally
            {
                conn.Close();
            }
            return ds;
        }
    }
}
