/*
 * Reads, writes and deletes rows of the MV2JFGEA_GER table in the local SQL Server Compact
 * database, and renders the rows for one PROGR as a text fragment of <BBB> elements. Each method
 * opens its own connection from App.GB.connstr and closes it in finally, so calls share no
 * connection state. insert takes GE from the gear rows that DL_MV2JFGEA.selectAttrezziPesca
 * returns for the same PROGR. Both delete methods remove the linked MV2JFGEA_GIL rows through
 * DL_MV2JFGEA_GIL before touching GER. Methods report failures differently: some rethrow, some
 * show a warning box.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using elneTo.core;
using elneTo.dataLayer.businessLayer;
namespace elneTo.dataLayer
{
    class DL_MV2JFGEA_GER
    {
        /// <summary>
        /// inserisce un nuovo record su tabella MV2JFGEA_GER relativo al recupero degli attrezzi
        /// </summary>
        public void insert(String IR, String PROGR, String PD_PT, String LT, String LG, String flag_posizione)
        {
            DL_MV2JFGEA dl_fgea = new DL_MV2JFGEA();

            // GE is not a parameter of insert, so it is looked up here for the same PROGR before
            // anything is written.
            DataSet ds1 = dl_fgea.selectAttrezziPesca(PROGR);

            SqlCeConnection conn = null;

            try
            {
                conn = new SqlCeConnection(App.GB.connstr);

                if (ds1.Tables[0] != null)
                {
                    // When PROGR has no gear rows, nothing is inserted and no error is raised, so
                    // the caller cannot tell this case from a successful insert.
                    if (ds1.Tables[0].Rows.Count > 0)
                    {
                        // Only the first gear row's GE is used, even when several rows exist for
                        // this PROGR.
                        String GE = ds1.Tables[0].Rows[0]["GE"].ToString();
                        sqlString sqlString = new sqlString();
                        String sql = sqlString.getSqlString(elneTo.Resources.T_MV2JFGEA_GER.INSERT);
                        SqlCeCommand cmd = new SqlCeCommand(sql, conn);
                        cmd.Parameters.AddWithValue("@IR", IR);
                        // PROGR is converted to int here but sent as a string in select and
                        // delete; a non-numeric PROGR throws a FormatException, which is caught
                        // and rethrown below.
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
                // Only the message is kept, so callers receive a plain Exception without the
                // original type or inner exception.
                throw new Exception(ex.Message);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Select su MV2JFGEA_GER dove IR e PROGR passati come param. in input
        /// </summary>
        public DataSet select(String ir, string progr)
        {
            DataSet ds = new DataSet();

            SqlCeConnection conn = null;

            try
            {
                conn = new SqlCeConnection(App.GB.connstr);

                sqlString sqlString = new sqlString();
                String sql = sqlString.getSqlString(elneTo.Resources.T_MV2JFGEA_GER.SELECT);
                SqlCeCommand cmd = new SqlCeCommand(sql, conn);
                cmd.Parameters.AddWithValue("@IR", ir);
                cmd.Parameters.AddWithValue("@PROGR", progr);

                SqlCeDataAdapter da1 = new SqlCeDataAdapter();

                conn.Open();

                da1.SelectCommand = cmd;
                // Fill runs on the connection already opened above and leaves it open, so the
                // finally block is what closes it.
                da1.Fill(ds, "MV2JFGEA_GER");
            }
            catch (Exception ex)
            {
                // This error is not rethrown. The user is warned and ds is returned as it stands,
                // possibly with no tables, so callers should check Tables.Count before indexing.
                MessageBoxEx.Show("Errore nel recupero del recupero effettuato.\n" + ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
            finally
            {
                conn.Close();
            }
            return ds;
        }

        /// <summary>
        /// Metodo che elimina dalle tabelle MV2JFGEA_GER e MV2JFGEA_GIL tutti i record relativi al recupero dell'attrezzo
        /// identificato dal CONT_GER passato come parametro.
        /// </summary>
        public Boolean deleteGer(String contGer)
        {
            Boolean flag = true;
            int rowEliminate = 0;

            SqlCeConnection conn = null;

            DL_MV2JFGEA_GIL dl_fgil = new DL_MV2JFGEA_GIL();
            try
            {
                //Prima cancello tutti i dati OGETTOL collegati a questa cala...
                dl_fgil.deleteByContGer(contGer);
                // Execution gets here only if the GIL deletion did not throw. If it did throw, the
                // GER row is kept and the method returns false.
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();
                sqlString sqlString = new sqlString();
                String sql = sqlString.getSqlString(elneTo.Resources.T_MV2JFGEA_GER.DELETE);
                SqlCeCommand cmd = new SqlCeCommand(sql, conn);
                cmd.Parameters.AddWithValue("@CONT_GER", contGer);
                // flag stays true whenever no exception occurs, even when no row matches contGer,
                // so true does not prove that a row was removed.
                rowEliminate = cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nell'eliminazione del recupero dell'attrezzo. Impossibile Proseguire. Err: " + ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                flag = false;
                // A return inside catch still runs the finally block, so the connection is closed
                // before false reaches the caller.
                return flag;
            }
            finally
            {
                // conn is still null when the GIL deletion throws, because the connection is
                // created after it, so this check is needed.
                if (conn != null)
                    conn.Close();
            }
            return flag;
        }

        /// <summary>
        /// Metodo che elimina dalle tabelle MV2JFGEA_GER e MV2JFGEA_GIL tutti i record relativi alla pescata
        /// identificata dal PROGR passato come parametro.
        /// </summary>
        public void deleteGerByProgrPescata(String progrPescata)
        {
            int rowEliminate = 0;

            SqlCeConnection conn = null;

            DL_MV2JFGEA_GIL dl_fgil = new DL_MV2JFGEA_GIL();

            try
            {
                //Prima cancello tutti i dati OGETTOL collegati a questa calata...
                dl_fgil.deleteByProgrPescata(progrPescata);
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();
                sqlString sqlString = new sqlString();
                String sql = sqlString.getSqlString(elneTo.Resources.T_MV2JFGEA_GER.DELETEBYPROGRFAR);
                SqlCeCommand cmd = new SqlCeCommand(sql, conn);
                cmd.Parameters.AddWithValue("@PROGR", progrPescata);
                rowEliminate = cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Unlike deleteGer, failure here is reported by throwing an exception with a
                // prefixed message, not by a warning box and a return value.
                throw new Exception("Errore nell'eliminazione del record. Impossibile Proseguire. Err: " + ex.Message);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
        }
        /// <summary>
        /// Builds one &lt;BBB&gt; element per GER row of progr, containing PD_PT formatted by
        /// Utility.getDataFormattata, then LT, LG and FLAG_POSIZIONE, each followed by ';'. For
        /// example, LT 43.5, LG 13.2 and flag S give &lt;BBB&gt;d;43.5;13.2;S;&lt;/BBB&gt;, where d
        /// is the formatted date. With no rows the result is an empty string. Only the values and
        /// their ';' pass through SostituisciCaratteriNonPermessiXml, not the tags.
        /// </summary>
        public String restituisceMessaggio(String progr)
        {
            String XML = "";
            try
            {
                // This is the single-argument overload, which logs and rethrows, so a query error
                // is logged there and again below before it reaches the caller.
                DataSet ds = select(progr);
                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            XML += "<BBB>";

                            XML += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(elneTo.businessLayer.Utility.getDataFormattata(ds.Tables[0].Rows[i]["PD_PT"]) + ";");
                            XML += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["LT"].ToString() + ";");
                            XML += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["LG"].ToString() + ";");
                            XML += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["FLAG_POSIZIONE"].ToString() + ";");
                            
                            XML += "</BBB>";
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
        /// Select su MV2JFGEA_GER dove PROGR passato come param. in input
        /// </summary>
        public DataSet select(String progr)
        {
            DataSet ds = new DataSet();

            SqlCeConnection conn = null;

            try
            {
                conn = new SqlCeConnection(App.GB.connstr);

                // Here the SQL is inline instead of loaded through sqlString, and it matches PROGR
                // alone, whatever the IR.
                String sql = "SELECT * FROM MV2JFGEA_GER WHERE PROGR = @PROGR";
                SqlCeCommand cmd = new SqlCeCommand(sql, conn);
                cmd.Parameters.AddWithValue("@PROGR", progr);

                SqlCeDataAdapter da1 = new SqlCeDataAdapter();

                conn.Open();

                da1.SelectCommand = cmd;
                da1.Fill(ds, "MV2JFGEA_GER");
            }
            catch (Exception ex)
            {
                // Unlike the two-argument overload, errors here are logged and rethrown instead of
                // shown to the user.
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
