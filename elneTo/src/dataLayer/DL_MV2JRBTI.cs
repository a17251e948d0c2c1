/*
 * Reads and writes rows of the MV2JRBTI table in the SQL Server Compact database whose connection
 * string is App.GB.connstr. select, insert, update and delete each open their own connection,
 * fetch their SQL text from sqlString.getSqlString by a T_MV2JRBTI key, bind string parameters by
 * name, run once and close. Their failures are shown in a message box instead of being thrown.
 * restituisceMessaggio uses inline SQL instead, turns every row for a PROGR into a delimited text
 * block, and logs and rethrows its errors. The class keeps no state between calls, so the methods
 * can be called in any order.
 */
using elneTo;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using System;
using System.Data;
using System.Data.SqlServerCe;

namespace elneTo.dataLayer
{
    class DL_MV2JRBTI
    {
        /// <summary>
        /// Returns the rows selected for the IR and PROGR pair in a table named SELECT_BTI. On any
        /// error the message box is shown and the DataSet is still returned, possibly with no
        /// table, so a caller has to check Tables.Count before reading Tables[0].
        /// </summary>
        public DataSet select(string IR, string PROGR)
        {

            DataSet dataSet = new DataSet();

            try
            {
                SqlCeConnection sqlCeConnection = new SqlCeConnection(App.GB.connstr);

                sqlString sl = new sqlString();
                // The SQL text is kept outside this class, and the parameter names bound below
                // have to match its placeholders.
                string strSql = sl.getSqlString(T_MV2JRBTI.SELECT);
                SqlCeCommand cmd = new SqlCeCommand(strSql, sqlCeConnection);

                cmd.Parameters.AddWithValue("@IR", IR);
                cmd.Parameters.AddWithValue("@PROGR", PROGR);

                SqlCeDataAdapter daSQL = new SqlCeDataAdapter();
                sqlCeConnection.Open();
                daSQL.SelectCommand = cmd;
                // Fill runs the command on the connection already opened above, and SELECT_BTI is
                // the name the result table gets in the returned DataSet.
                daSQL.Fill(dataSet, "SELECT_BTI");
                sqlCeConnection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            return dataSet;
        }

        public void insert(string ir, string progr, string rc, string na, string IN, string lt, string lg,
            string na2, string in2, string fn, string fi, string flag, string mt_rimo)
        {

            try
            {
                SqlCeConnection sqlCeConnection = new SqlCeConnection(App.GB.connstr);

                sqlString sl = new sqlString();
                string strSql = sl.getSqlString(T_MV2JRBTI.INSERT);
                SqlCeCommand cmd = new SqlCeCommand(strSql, sqlCeConnection);

                cmd.Parameters.AddWithValue("@IR", ir);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                cmd.Parameters.AddWithValue("@rc", rc);
                cmd.Parameters.AddWithValue("@NA", na);
                cmd.Parameters.AddWithValue("@IN", IN);
                cmd.Parameters.AddWithValue("@LT", lt);
                cmd.Parameters.AddWithValue("@LG", lg);
                cmd.Parameters.AddWithValue("@FLAG_POSIZIONE", flag);
                cmd.Parameters.AddWithValue("@NA2", na2);
                cmd.Parameters.AddWithValue("@IN2", in2);
                cmd.Parameters.AddWithValue("@FN", fn);
                cmd.Parameters.AddWithValue("@FI", fi);
                cmd.Parameters.AddWithValue("@MT_RIMO", mt_rimo);

                sqlCeConnection.Open();
                cmd.ExecuteNonQuery();
                sqlCeConnection.Close();

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
        }

        public void update(string ir, string progr, string na, string IN, string fn, string fi, string lt, string lg,
            string flag, string mt_rimo)
        {
            try
            {
                SqlCeConnection sqlCeConnection = new SqlCeConnection(App.GB.connstr);

                sqlString sl = new sqlString();
                string strSql = sl.getSqlString(T_MV2JRBTI.UPDATE);
                SqlCeCommand cmd = new SqlCeCommand(strSql, sqlCeConnection);
                cmd.Parameters.AddWithValue("@IR", ir);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                cmd.Parameters.AddWithValue("@NA2", na);
                cmd.Parameters.AddWithValue("@IN2", IN);
                cmd.Parameters.AddWithValue("@FN", fn);
                cmd.Parameters.AddWithValue("@FI", fi);
                cmd.Parameters.AddWithValue("@LT", lt);
                cmd.Parameters.AddWithValue("@LG", lg);
                cmd.Parameters.AddWithValue("@FLAG_POSIZIONE", flag);
                cmd.Parameters.AddWithValue("@MT_RIMO", mt_rimo);

                sqlCeConnection.Open();
                cmd.ExecuteNonQuery();
                sqlCeConnection.Close();

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Removes the rows matching IR and PROGR. The parameters are attached after Open, which is
        /// enough because they only need to exist before ExecuteNonQuery runs.
        /// </summary>
        public void delete(string ir, string progr)
        {
            try
            {
                SqlCeConnection sqlCeConnection = new SqlCeConnection(App.GB.connstr);

                sqlString sl = new sqlString();
                string strSql = sl.getSqlString(T_MV2JRBTI.DELETE);
                SqlCeCommand cmd = new SqlCeCommand(strSql, sqlCeConnection);

                SqlCeDataAdapter daSQL = new SqlCeDataAdapter();


                sqlCeConnection.Open();
                cmd.Parameters.AddWithValue("@IR", ir);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                cmd.ExecuteNonQuery();
                sqlCeConnection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Builds one text block for every MV2JRBTI row whose PROGR matches, whatever its IR. Each
        /// row becomes &lt;FE&gt;, then LT, LG, NA2, IN2, FN, FI and MT_RIMO, each with a trailing
        /// ';' and passed through SostituisciCaratteriNonPermessiXml, then &lt;/FE&gt;. Rows are
        /// joined with no separator, and no rows gives an empty string.
        /// </summary>
        public string restituisceMessaggio(string progr)
        {
            string returnString = "";
            DataSet dataSet1 = new DataSet();

            SqlCeConnection sqlCeConnection = null;
            try
            {

                sqlCeConnection = new SqlCeConnection(App.GB.connstr);

                sqlCeConnection.Open();

                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM MV2JRBTI WHERE PROGR=@PROGR", sqlCeConnection);

                cmd.Parameters.AddWithValue("@PROGR", progr);


                SqlCeDataAdapter daSQL = new SqlCeDataAdapter();
                daSQL.SelectCommand = cmd;
                daSQL.Fill(dataSet1, "NAVE_TRASFERIMENTO");

                if (!(dataSet1.Tables.Count == 0))
                {
                    if (!(dataSet1.Tables[0].Rows.Count == 0))
                    {
                        for (int i = 0; i < dataSet1.Tables[0].Rows.Count; i++)
                        {
                            returnString += "<FE>";
                            // The ';' is appended before sanitizing, so the separator also passes
                            // through the replacement. Example: LT "45", LG "12" and the other
                            // five values empty yield <FE>45;12;;;;;;</FE>, provided the sanitizer
                            // leaves digits and ';' unchanged.
                            returnString += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataSet1.Tables[0].Rows[i]["LT"].ToString() + ";");
                            returnString += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataSet1.Tables[0].Rows[i]["LG"].ToString() + ";");
                            returnString += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataSet1.Tables[0].Rows[i]["NA2"].ToString() + ";");
                            returnString += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataSet1.Tables[0].Rows[i]["IN2"].ToString() + ";");
                            returnString += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataSet1.Tables[0].Rows[i]["FN"].ToString() + ";");
                            returnString += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataSet1.Tables[0].Rows[i]["FI"].ToString() + ";");
                            returnString += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataSet1.Tables[0].Rows[i]["MT_RIMO"].ToString() + ";");
                            returnString += "</FE>";
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Unlike the other methods, this one logs the error and rethrows it, so the caller
                // gets the exception and no partial string is returned.
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
                throw ex;

            }
            finally
            {
                // The null check covers a failure in the SqlCeConnection constructor, where there
                // is no connection to close.
                if (sqlCeConnection != null)
                    sqlCeConnection.Close();
            }


            return returnString;
        }

    }
}
