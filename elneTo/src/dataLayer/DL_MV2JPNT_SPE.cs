/*
 * Reads and writes MV2JPNT_SPE rows in a local SQL Server Compact database by PROGR value, and
 * turns the rows for one PROGR into a tagged, ';'-separated text fragment. Each method builds its
 * own connection from App.GB.connstr. Every method except restituisceMessaggio gets its SQL text
 * from sqlString by a resource key; restituisceMessaggio uses an inline query. select, insert,
 * update and delete catch every exception and show it in a message box, so their callers never see
 * a failure. restituisceMessaggio logs and rethrows instead. selectSpecieUltimaNotifica asks
 * DL_MV2J_PNT for its highest PROGR and loads the species rows for it.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;

namespace elneTo.dataLayer
{
    /// <summary>
    /// Holds no fields; every call creates its own connection, so any instance can serve any call
    /// and instances can be created per use.
    /// </summary>
    class DL_MV2JPNT_SPE
    {
        /// <summary>
        /// Returns a DataSet whose table is named MV2JPNT_SPE, filled by the SELECT resource query
        /// for progr. On failure the message is shown and the DataSet is still returned, with no
        /// table if Fill was never reached, so callers should check Tables.Count before indexing.
        /// </summary>
        public DataSet select(string progr)
        {
            DataSet ds = new DataSet();
            try
            {
                #region connection setup section
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                #endregion
                #region Selection section
                sqlString sql = new sqlString();
                string strSql = sql.getSqlString(Resources.T_MV2JPNT_SPE.SELECT);

                SqlCeCommand myCommand = new SqlCeCommand(strSql, myConnection);
                SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();
                myConnection.Open();
                // The parameter only has to be bound before Fill, because Fill is where the
                // command runs; being added after Open has no effect on the result.
                myCommand.Parameters.AddWithValue("@PROGR", progr);
                dataAdapter.SelectCommand = myCommand;
                // Callers find the rows through the table name given here. The connection is
                // already open, so it stays open after Fill and is closed on the next line.
                dataAdapter.Fill(ds, "MV2JPNT_SPE");
                myConnection.Close();
                #endregion
            }
            #region Connection Exceptions
            catch (Exception er)
            {
                MessageBoxEx.Show(er.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            #endregion
            return ds;
        }

        /// <summary>
        /// Numeric fields arrive as strings and are converted before binding: WT and NQ go through
        /// Utility.ConverteToDecimal, and NB, S6, S8 and PROGR go through Convert.ToInt32.
        /// Convert.ToInt32 gives 0 for a null string but throws FormatException for "" or "12a".
        /// That exception is caught below and shown, and ExecuteNonQuery is never reached, so no
        /// row is written.
        /// </summary>
        public void insert(string IR, string PROGR, string SN, string WT, string NF, string NQ, string NB, string S6, string S8,string lt ,string lg, string GE, string zonafao, string areagsa
)       
        {
            try
            {
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();
                string strSql = sql.getSqlString(Resources.T_MV2JPNT_SPE.INSERT);
                SqlCeCommand myCommand = new SqlCeCommand(strSql, myConnection);
                myCommand.Parameters.AddWithValue("@IR",IR);
                myCommand.Parameters.AddWithValue("@SN", SN);
                myCommand.Parameters.AddWithValue("@WT",Utility.ConverteToDecimal(WT));
                myCommand.Parameters.AddWithValue("@NF",NF);
                myCommand.Parameters.AddWithValue("@NQ",Utility.ConverteToDecimal(NQ)); 
                myCommand.Parameters.AddWithValue("@NB",Convert.ToInt32(NB));
                myCommand.Parameters.AddWithValue("@S6",Convert.ToInt32(S6));
                myCommand.Parameters.AddWithValue("@S8",Convert.ToInt32(S8));
                myCommand.Parameters.AddWithValue("@LT",lt);
                myCommand.Parameters.AddWithValue("@LG",lg);
                // This overload reads SqlDbType.Int as the value, but the Value assignment
                // replaces it with PROGR converted to Int32.
                myCommand.Parameters.AddWithValue("@PROGR", SqlDbType.Int).Value = Convert.ToInt32(PROGR);
                myCommand.Parameters.AddWithValue("@GE", GE);
                myCommand.Parameters.AddWithValue("@AREA_GSA",areagsa);
                myCommand.Parameters.AddWithValue("@ZONA_FAO",zonafao);

                // The connection opens only after every parameter is bound, so a conversion
                // failure above happens before any connection is opened.
                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();
            }
            catch (Exception er)
            {
                MessageBoxEx.Show(er.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Uses the same conversions as insert, except that progr is bound as the raw string rather
        /// than an Int32. IR and GE are not bound here, so the UPDATE resource query can only use
        /// the twelve parameters set below.
        /// </summary>
        public int update(string sn,string progr, string WT, string NF, string NQ, string nb, string s6, string s8,string lt ,string lg  , string zonafao, string areagsa)
        {
            int val = 0;
            try
            {
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();
                string strSql = sql.getSqlString(Resources.T_MV2JPNT_SPE.UPDATE);
                SqlCeCommand myCommand = new SqlCeCommand(strSql, myConnection);
                myCommand.Parameters.AddWithValue("@SN", sn);
                // The value goes in as a string here, while insert binds PROGR as Int32.
                myCommand.Parameters.AddWithValue("@PROGR",progr);
                myCommand.Parameters.AddWithValue("@WT",Utility.ConverteToDecimal(WT));
                myCommand.Parameters.AddWithValue("@NF",NF);
                myCommand.Parameters.AddWithValue("@NQ",Utility.ConverteToDecimal(NQ));
                myCommand.Parameters.AddWithValue("@NB",Convert.ToInt32(nb));
                myCommand.Parameters.AddWithValue("@S6",Convert.ToInt32(s6));
                myCommand.Parameters.AddWithValue("@S8",Convert.ToInt32(s8));
                myCommand.Parameters.AddWithValue("@LT", lt);
                myCommand.Parameters.AddWithValue("@LG", lg);
                myCommand.Parameters.AddWithValue("@AREA_GSA",areagsa);
                myCommand.Parameters.AddWithValue("@ZONA_FAO",zonafao);

                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();
            }
            catch (Exception er)
            {
                MessageBoxEx.Show(er.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            return val;
        }

        /// <summary>
        /// Removes rows through the DELETE resource query, binding ir and progr as the strings
        /// given. Errors are shown, not thrown, so a failed delete looks the same to the caller as
        /// a successful one.
        /// </summary>
        public void delete(string ir, string progr)
        {
            try
            {
                #region connection setup section
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                #endregion
                #region Selection section
                sqlString sql = new sqlString();
                string strSql = sql.getSqlString(Resources.T_MV2JPNT_SPE.DELETE);

                SqlCeCommand myCommand = new SqlCeCommand(strSql, myConnection);
                SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();
                myConnection.Open();
                myCommand.Parameters.AddWithValue("@IR", ir);
                myCommand.Parameters.AddWithValue("@PROGR", progr);
                myCommand.ExecuteNonQuery();
                myConnection.Close();
                #endregion
            }
            #region Connection Exceptions
            catch (Exception er)
            {
                MessageBoxEx.Show(er.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            #endregion
        }

        /// <summary>
        /// Writes one &lt;GB&gt;...&lt;/GB&gt; block for each row with this PROGR, in the order the
        /// query returns them, and joins the blocks. With no rows it returns "". Failures are
        /// logged and rethrown, and the finally block disposes the connection on both paths.
        /// </summary>
        public string restituisceMessaggio(string progr)
        {
            string result = "";
            DataSet ds = new DataSet();
            SqlCeConnection connection = null;
            try
            {
               
                connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                var command = new SqlCeCommand("SELECT * FROM MV2JPNT_SPE WHERE PROGR=@PROGR", connection);
                command.Parameters.AddWithValue("@PROGR", progr);
                var da = new SqlCeDataAdapter();
                da.SelectCommand = command;
                // The table name only labels the table. The loop reads Tables[0], so the name is
                // never used to find it.
                da.Fill(ds, "TONNO_TRASFERITO");
                #region Construction of string

                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                {
                    for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                    {

                        result = result + "<GB>";
                        // The ';' is appended before SostituisciCaratteriNonPermessiXml runs, so
                        // the separator goes through that call as well. WL, FL and MM come from
                        // SELECT * and are not among the parameters that insert or update bind. A
                        // missing column makes the row indexer throw ArgumentException, which is
                        // then logged and rethrown.
                        result = result + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[j]["SN"].ToString() + ";");
                        // WT and NQ are formatted with ConverteDaObjectToStringaDecimal rather
                        // than ToString; they are the only fields here written that way.
                        result = result + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[j]["WT"]) + ";");
                        result = result + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[j]["NF"].ToString() + ";");
                        result = result + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[j]["WL"].ToString() + ";");
                        result = result + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[j]["FL"].ToString() + ";");
                        result = result + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[j]["NQ"]) + ";");
                        result = result + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[j]["NB"].ToString() + ";");
                        result = result + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[j]["S6"].ToString() + ";");
                        result = result + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[j]["S8"].ToString() + ";");
                        result = result + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[j]["GE"].ToString() + ";");
                        result = result + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[j]["MM"].ToString() + ";");
                        // Eleven field separators come first, then six here and one on the next
                        // line. Each block therefore holds 18 ';' in all, provided the replacement
                        // call leaves ';' unchanged.
                        result = result + ";;;;;;";
                        result = result + ";";
                        result = result + "</GB>";
                    }
                }
                #endregion
            }
            catch (Exception er)
            {
                Log.LogWrite(er.Message, Log.logType.error);
                throw er;
            }
            finally
            {
                if (connection != null)
                    connection.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Gets the highest PROGR from DL_MV2J_PNT.selectMaxProgr and returns the MV2JPNT_SPE rows
        /// for it. select reports its own errors, so an empty DataSet here can mean either no rows
        /// or a failure.
        /// </summary>
        public DataSet selectSpecieUltimaNotifica()
        {
            DL_MV2J_PNT dl_MV2J_PNT = new DL_MV2J_PNT();
            string maxProgr = dl_MV2J_PNT.selectMaxProgr();

            DataSet ds = select(maxProgr);

            return select(maxProgr);
        }

    }
}
