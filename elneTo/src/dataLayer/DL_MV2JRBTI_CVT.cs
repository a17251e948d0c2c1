/*
 * Inserts, deletes and serializes rows of MV2JRBTI_CVT, keyed by IR and PROGR. Each method opens
 * and closes its own connection from App.GB.connstr. insert and delete report failures only
 * through a warning box and return normally, while restituisceMessaggio logs and rethrows.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;
using elneTo.core;
using elneTo.dataLayer.businessLayer;
namespace elneTo.dataLayer
{
    class DL_MV2JRBTI_CVT
    {
        public void insert(string IR, string PROGR, string RC, string NA, string IN, string IM, string IR_CVT)
        {
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString sqlString = new sqlString();
                String sql = sqlString.getSqlString(elneTo.Resources.T_MV2JRBTI_CVT.INSERT);
                SqlCeCommand cmd = new SqlCeCommand(sql, conn);
                cmd.Parameters.AddWithValue("@IR", IR);
                // PROGR is bound as the given string, not converted to int as in the MV2JFGEA
                // insert methods.
                cmd.Parameters.AddWithValue("@PROGR", PROGR);
                cmd.Parameters.AddWithValue("@RC", RC);
                cmd.Parameters.AddWithValue("@NA", NA);
                cmd.Parameters.AddWithValue("@IN", IN);
                // A null IM is sent to @IM as DBNull; a non-null IM is bound with its value.
                if (IM == null)
                    cmd.Parameters.Add("@IM", SqlDbType.NVarChar).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@IM", IM);
                cmd.Parameters.AddWithValue("@IR_CVT", IR_CVT);
                conn.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // The error is shown but not rethrown, so the caller continues as if the row had
                // been written.
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                conn.Close();
            }
        }
        /// <summary>
        /// Removes every row that matches both IR and PROGR. Zero matches is not an error, and
        /// failures only produce a warning box.
        /// </summary>
        public void delete(String ir, String progr)
        {
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                String sql = "DELETE FROM MV2JRBTI_CVT WHERE IR=@IR AND PROGR=@PROGR";
                SqlCeCommand cmd = new SqlCeCommand(sql, conn);
                cmd.Parameters.AddWithValue("@IR", ir);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                conn.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nell'eliminazione della nave che effettua il trasferimento del Tonno Rosso. Impossibile proseguire.\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                conn.Close();
            }
        }
        /// <summary>
        /// Emits one &lt;FF&gt; element per row with NA, IN, IR_CVT and RC in that order, each
        /// followed by ';'. This differs from the order of the insert parameters. For example, NA
        /// X, IN 1, IR_CVT 7 and RC R give &lt;FF&gt;X;1;7;R;&lt;/FF&gt;, and no rows give an empty
        /// string.
        /// </summary>
        public String restituisceMessaggio(String progr)
        {
            String XML = "";

            DataSet ds = new DataSet();

            SqlCeConnection conn = null;

            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();
                SqlCeCommand cmdMan = new SqlCeCommand("SELECT * FROM MV2JRBTI_CVT WHERE PROGR=@PROGR", conn);
                SqlCeDataAdapter daMan = new SqlCeDataAdapter();
                cmdMan.Parameters.AddWithValue("@PROGR", progr);
                daMan.SelectCommand = cmdMan;
                daMan.Fill(ds, "SPECIETRASFERIMENTO");
                // ds is new, so the table filled as SPECIETRASFERIMENTO is its only table, and
                // Tables[0] refers to it.
                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            XML += "<FF>";

                            XML += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["NA"].ToString() + ";");
                            XML += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["IN"].ToString() + ";");
                            XML += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["IR_CVT"].ToString() + ";");
                            XML += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["RC"].ToString() + ";");

                            XML += "</FF>";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
                // The error is logged and then passed on, unlike in insert and delete, which only
                // show it to the user.
                throw ex;
            }
            finally
            {
                conn.Close();
            }

            return XML;
        }
    }
}
