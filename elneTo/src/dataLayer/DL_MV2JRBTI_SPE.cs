/*
 * Reads and writes rows of MV2JRBTI_SPE in the SQL Server Compact database at App.GB.connstr,
 * keyed by PROGR and, for deletion, by IR as well. As in the MV2JRBTI data class, select, insert,
 * update and delete each open a fresh connection, take their SQL from sqlString.getSqlString by a
 * T_MV2JRBTI_SPE key, and report failures through a message box instead of throwing. insert and
 * update convert numeric text before the connection is opened, so a conversion error stops the
 * call before any SQL runs. restituisceMessaggio turns every row for a PROGR into <FG> blocks and
 * logs and rethrows its errors.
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
    class DL_MV2JRBTI_SPE
    {
        /// <summary>
        /// Returns the rows for PROGR in a table named RBIT_SPE. After an error the message box is
        /// shown and an empty or partly filled DataSet is returned, so Tables.Count needs checking.
        /// </summary>
        public DataSet select(string PROGR)
        {

            DataSet dataSet = new DataSet();

            try
            {
                SqlCeConnection sqlCeConnection = new SqlCeConnection(App.GB.connstr);

                sqlString sl = new sqlString();
                string strSql = sl.getSqlString(T_MV2JRBTI_SPE.SELECT);
                SqlCeCommand cmd = new SqlCeCommand(strSql, sqlCeConnection);

                cmd.Parameters.AddWithValue("@PROGR", PROGR);

                SqlCeDataAdapter daSQL = new SqlCeDataAdapter();
                sqlCeConnection.Open();
                daSQL.SelectCommand = cmd;
                daSQL.Fill(dataSet, "RBIT_SPE");
                sqlCeConnection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            return dataSet;
        }

        /// <summary>
        /// Inserts one row. WT and NQ go through Utility.ConverteToDecimal, and NB, S6 and S8 go
        /// through Convert.ToInt32, which turns null into 0 but throws FormatException for text
        /// such as "3,5" or "". Such a throw lands in the catch, and nothing is inserted.
        /// </summary>
        public void insert(string IR, string PROGR, string SN, string WT, string NF, string NQ, string NB, string S6, string S8, string lt, string lg, string ge, string zonafao, string areagsa)
        {

            try
            {
                SqlCeConnection sqlCeConnection = new SqlCeConnection(App.GB.connstr);

                sqlString sl = new sqlString();
                string strSql = sl.getSqlString(T_MV2JRBTI_SPE.INSERT);
                SqlCeCommand cmd = new SqlCeCommand(strSql, sqlCeConnection);

                cmd.Parameters.AddWithValue("@IR", IR);
                cmd.Parameters.AddWithValue("@SN", SN);
                cmd.Parameters.AddWithValue("@NQ", Utility.ConverteToDecimal(NQ));
                cmd.Parameters.AddWithValue("@WT", Utility.ConverteToDecimal(WT));
                cmd.Parameters.AddWithValue("@NF", NF);
                cmd.Parameters.AddWithValue("@NB", Convert.ToInt32(NB));
                cmd.Parameters.AddWithValue("@S6", Convert.ToInt32(S6));
                cmd.Parameters.AddWithValue("@S8", Convert.ToInt32(S8));
                cmd.Parameters.AddWithValue("@LT", lt);
                cmd.Parameters.AddWithValue("@LG", lg);
                // @MM is written as the fixed text EST on every insert, and update binds no @MM at
                // all.
                cmd.Parameters.AddWithValue("@MM", "EST");
                // AddWithValue takes SqlDbType.Int as the value here, and the following .Value
                // assignment replaces it. The key is parsed with Convert.ToInt32.
                cmd.Parameters.AddWithValue("@PROGR", SqlDbType.Int).Value = Convert.ToInt32(PROGR);
                // ge is accepted only on insert, because update has no ge argument.
                cmd.Parameters.AddWithValue("@GE", ge);
                cmd.Parameters.AddWithValue("@ZONA_FAO", zonafao);
                cmd.Parameters.AddWithValue("@AREA_GSA", areagsa);

                sqlCeConnection.Open();
                cmd.ExecuteNonQuery();
                sqlCeConnection.Close();

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
        }

        public void update(string progr, string WT, string NF, string NQ, string nb, string s6, string s8, string lt, string lg,  string zonafao,string areagsa)
        {
            try
            {
                SqlCeConnection sqlCeConnection = new SqlCeConnection(App.GB.connstr);

                sqlString sl = new sqlString();
                string strSql = sl.getSqlString(T_MV2JRBTI_SPE.UPDATE);
                SqlCeCommand cmd = new SqlCeCommand(strSql, sqlCeConnection);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                cmd.Parameters.AddWithValue("@WT", Utility.ConverteToDecimal(WT));
                cmd.Parameters.AddWithValue("@NF", NF);
                cmd.Parameters.AddWithValue("@NQ", Utility.ConverteToDecimal(NQ));
                // A null nb becomes 0, while empty or non-numeric text throws before Open, so the
                // row is left unchanged and the message box is shown.
                cmd.Parameters.AddWithValue("@NB", Convert.ToInt32(nb));
                cmd.Parameters.AddWithValue("@S6", Convert.ToInt32(s6));
                cmd.Parameters.AddWithValue("@S8", Convert.ToInt32(s8));
                cmd.Parameters.AddWithValue("@LT", lt);
                cmd.Parameters.AddWithValue("@LG", lg);
                cmd.Parameters.AddWithValue("@ZONA_FAO", zonafao);
                cmd.Parameters.AddWithValue("@AREA_GSA", areagsa);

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
        /// Removes the rows matching IR and PROGR. Adding the parameters after Open does not
        /// matter, because they only need to be present before ExecuteNonQuery runs.
        /// </summary>
        public void delete(string ir, string progr)
        {
            try
            {
                SqlCeConnection sqlCeConnection = new SqlCeConnection(App.GB.connstr);

                sqlString sl = new sqlString();
                string strSql = sl.getSqlString(T_MV2JRBTI_SPE.DELETE);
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
        /// Turns every MV2JRBTI_SPE row with the given PROGR into one &lt;FG&gt;...&lt;/FG&gt;
        /// block, with the blocks joined directly, and no rows gives an empty string. The WL and FL
        /// columns are read here, although neither insert nor update in this class writes them.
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

                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM MV2JRBTI_SPE WHERE PROGR=@PROGR", sqlCeConnection);
                SqlCeDataAdapter daSQL = new SqlCeDataAdapter();

                cmd.Parameters.AddWithValue("@PROGR", progr);



                daSQL.SelectCommand = cmd;
                daSQL.Fill(dataSet1, "SPECIETRASFERIMENTO");

                if (!(dataSet1.Tables.Count == 0))
                {
                    if (!(dataSet1.Tables[0].Rows.Count == 0))
                    {
                        for (int i = 0; i < dataSet1.Tables[0].Rows.Count; i++)
                        {
                            returnString += "<FG>";
                            returnString += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataSet1.Tables[0].Rows[i]["SN"].ToString() + ";");
                            // WT and NQ are formatted through
                            // Utility.ConverteDaObjectToStringaDecimal, so their text follows that
                            // helper's decimal format. The other columns use the default ToString,
                            // which gives an empty string for DBNull.
                            returnString += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.ConverteDaObjectToStringaDecimal(dataSet1.Tables[0].Rows[i]["WT"]) + ";");
                            returnString += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataSet1.Tables[0].Rows[i]["NF"].ToString() + ";");
                            returnString += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataSet1.Tables[0].Rows[i]["WL"].ToString() + ";");
                            returnString += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataSet1.Tables[0].Rows[i]["FL"].ToString() + ";");
                            returnString += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.ConverteDaObjectToStringaDecimal(dataSet1.Tables[0].Rows[i]["NQ"]) + ";");
                            returnString += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataSet1.Tables[0].Rows[i]["NB"].ToString() + ";");
                            returnString += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataSet1.Tables[0].Rows[i]["S6"].ToString() + ";");
                            returnString += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataSet1.Tables[0].Rows[i]["S8"].ToString() + ";");
                            returnString += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataSet1.Tables[0].Rows[i]["GE"].ToString() + ";");
                            returnString += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataSet1.Tables[0].Rows[i]["MM"].ToString() + ";");
                            // After the eleven sanitized fields, seven bare ';' are appended
                            // without sanitizing, so each block holds eighteen separators.
                            // Example: a row whose eleven values all render empty gives <FG>,
                            // eighteen ';' and </FG>, provided the sanitizer leaves ';' unchanged.
                            returnString += ";;;;;;";
                            returnString += ";";
                            returnString += "</FG>";
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown here, instead of the message box used by the rest
                // of the class, so the caller receives the exception.
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
                throw ex;

            }
            finally
            {
                // Runs on both the return path and the rethrow path, closing the connection opened
                // at the start of the try.
                sqlCeConnection.Close();
            }

            return returnString;
        }
    }
}
