/*
 * Reads, inserts, updates and deletes rows of the MV2JRSPE table in the SQL Server Compact
 * database named by App.GB.connstr, keyed by progr and, where given, the species code sn. Each
 * method opens its own connection, runs one command and closes it, so calls share no state and
 * need no order. Some statements are written inline; others come from sqlString.getSqlString by a
 * T_MV2JRSPE key. The query and write methods show any error in a message box and swallow it,
 * while restituisceMessaggio logs and rethrows and turns the rows for a progr into a
 * semicolon-separated text with one FB element per row.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;
using System.Windows.Controls;
using elneTo.Resources;
using elneTo.core;
using elneTo.dataLayer.businessLayer;
using elneTo.businessLayer;
using log4net;
using log4net.Config;

namespace elneTo.dataLayer
{
    /// <summary>
    /// Has no fields, so one instance can serve any number of calls.
    /// </summary>
    class DL_MV2JRSPE
    {        
        /// <summary>
        /// Seleziona le specie del battente identificato da "progr"
        /// </summary>
        public DataSet select(string progr)
        {
            // Created before the try so that, on failure, the caller gets an empty DataSet with no
            // tables instead of null.
            DataSet dsAttrezzo = new DataSet();
            try
            {
                SqlCeConnection sqlceconnection = new SqlCeConnection(App.GB.connstr);
                sqlceconnection.Open();

                // The implicit joins take the species name from MV2JSPEC by SN = CODE and the gear
                // description from MV2JATT2 by GE = CODE2, returned as ATTREZZO. A row whose SN or
                // GE has no match in those tables is left out of the result.
                SqlCeCommand cmd = new SqlCeCommand("SELECT SN,MV2JSPEC.NAME,WT,GE,DENOM AS ATTREZZO FROM MV2JRSPE,MV2JSPEC,MV2JATT2 WHERE GE=CODE2 AND PROGR=@PROGR AND  MV2JRSPE.SN = MV2JSPEC.CODE", sqlceconnection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cmd.Parameters.AddWithValue("@PROGR", progr);
                da.SelectCommand = cmd;
                // The rows go into a table named RSPE, so callers can read it by that name or as
                // table 0.
                da.Fill(dsAttrezzo, "RSPE");
                sqlceconnection.Close();

            }
            catch (Exception exc)
            {
                MessageBoxEx.Show(exc.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            return dsAttrezzo;
        }

        /// <summary>
        /// Seleziona il peso per la specie identificata da "sn" del battente identificato da "progr"
        /// </summary>
        public int selectPeso( string progr, string sn)
        {
            // Zero comes back both when no row matches and when any step throws, the same value as
            // a stored weight of zero.
            int peso = 0;
            DataSet dsAttrezzo = new DataSet();
            try
            {
                SqlCeConnection sqlceconnection = new SqlCeConnection(App.GB.connstr);
                sqlceconnection.Open();

                sqlString sqlNomeSql = new sqlString();
                // The statement text from sqlString has to use @PROGR and @SN and return a WT
                // column, which is read below.
                string cmdNomeSql = sqlNomeSql.getSqlString(T_MV2JRSPE.SELECTPESO);

                SqlCeCommand cmd = new SqlCeCommand(cmdNomeSql, sqlceconnection);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                cmd.Parameters.AddWithValue("@SN", sn);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dsAttrezzo, "MV2JRSPE");
                sqlceconnection.Close();

                // Only the first row is used. WT is turned into text and then into Int32, so a
                // DBNull (empty text) or non-integer text throws a FormatException, which the
                // catch shows as a message while 0 is returned.
                if (dsAttrezzo.Tables.Count != 0 && dsAttrezzo.Tables[0].Rows.Count != 0)
                    peso = Convert.ToInt32(dsAttrezzo.Tables[0].Rows[0]["WT"].ToString());
            }
            catch (Exception exc)
            {
                MessageBoxEx.Show(exc.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            return peso;
        }


        /// <summary>
        /// Cancella la specie sn relativa al battente progr
        /// </summary>
        public void delete(string progr, string sn)
        {
            try
            {
                SqlCeConnection sqlceconnection = new SqlCeConnection(App.GB.connstr);
                sqlceconnection.Open();

                sqlString sqlNomeSql = new sqlString();
                // The DELETE text from sqlString is bound with @PROGR and @SN, so it removes only
                // the row for that pair.
                string cmdNomeSql = sqlNomeSql.getSqlString(T_MV2JRSPE.DELETE);


                SqlCeCommand cmd = new SqlCeCommand(cmdNomeSql, sqlceconnection);

                cmd.Parameters.AddWithValue("@PROGR", progr);
                cmd.Parameters.AddWithValue("@SN", sn);

                // The count of affected rows is ignored, so deleting a pair that does not exist
                // passes silently.
                cmd.ExecuteNonQuery();
                sqlceconnection.Close();
            }
            catch (Exception exc)
            {
                MessageBoxEx.Show(exc.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Cancella le specie del battente progr
        /// </summary>
        public void deleteTutteSpecie(string progr)
        {
            try
            {
                SqlCeConnection sqlceconnection = new SqlCeConnection(App.GB.connstr);
                sqlceconnection.Open();

                // Removes every species row of the given progr in one statement; no matching rows
                // is not an error.
                SqlCeCommand cmd = new SqlCeCommand("DELETE FROM MV2JRSPE WHERE PROGR=@PROGR", sqlceconnection);

                cmd.Parameters.AddWithValue("@PROGR", progr);

                cmd.ExecuteNonQuery();
                sqlceconnection.Close();
            }
            catch (Exception exc)
            {
                MessageBoxEx.Show(exc.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Inserisce la specie per il battente progr
        /// </summary>
        public void insert(string IR, string PROGR, string SN, string WT, string NF, string WL, string FL, string NQ, string NB, string GE, string MM, string S6, string S8, string LT, string LG)
        {
            try
            {
                // The connection is opened only after all parameters are bound, just before the
                // command runs.
                SqlCeConnection sqlceconnection = new SqlCeConnection(App.GB.connstr);

                sqlString sqlNomeSql = new sqlString();
                string cmdNomeSql = sqlNomeSql.getSqlString(T_MV2JRSPE.INSERT);

                SqlCeCommand cmd = new SqlCeCommand(cmdNomeSql, sqlceconnection);

                // IR, SN and WT are bound as given, with no null check, unlike the optional fields
                // that follow.
                cmd.Parameters.AddWithValue("@IR", IR);
                cmd.Parameters.AddWithValue("@SN", SN);
                cmd.Parameters.AddWithValue("@WT", WT);
                // A null optional field is bound as a typed Int parameter holding DBNull.Value,
                // which ADO.NET sends as SQL NULL. A non-null value is passed as its string, and
                // the database converts it.
                if (NF == null) cmd.Parameters.Add("@NF", SqlDbType.Int).Value = DBNull.Value;
                else cmd.Parameters.AddWithValue("@NF", NF);
                if (WL == null) cmd.Parameters.Add("@WL", SqlDbType.Int).Value = DBNull.Value;
                else cmd.Parameters.AddWithValue("@WL", WL);
                if (FL == null) cmd.Parameters.Add("@FL", SqlDbType.Int).Value = DBNull.Value;
                else cmd.Parameters.AddWithValue("@FL", FL);
                if (NQ == null) cmd.Parameters.Add("@NQ", SqlDbType.Int).Value = DBNull.Value;
                else cmd.Parameters.AddWithValue("@NQ", NQ);
                if (NB == null) cmd.Parameters.Add("@NB", SqlDbType.Int).Value = DBNull.Value;
                else cmd.Parameters.AddWithValue("@NB", NB);
                if (GE == null) cmd.Parameters.Add("@GE", SqlDbType.Int).Value = DBNull.Value;
                else cmd.Parameters.AddWithValue("@GE", GE);
                if (MM == null) cmd.Parameters.Add("@MM", SqlDbType.Int).Value = DBNull.Value;
                else cmd.Parameters.AddWithValue("@MM", MM);
                if (S6 == null) cmd.Parameters.Add("@S6", SqlDbType.Int).Value = DBNull.Value;
                else cmd.Parameters.AddWithValue("@S6", S6);
                if (S8 == null) cmd.Parameters.Add("@S8", SqlDbType.Int).Value = DBNull.Value;
                else cmd.Parameters.AddWithValue("@S8", S8);
                // LT and LG, like IR, SN and WT, take no null branch.
                cmd.Parameters.AddWithValue("@LT", LT);
                cmd.Parameters.AddWithValue("@LG", LG);
                // The parameter ends up holding the Int32 from the assignment. PROGR must be
                // numeric and fit in Int32, or the conversion throws and the insert
                // is skipped with a message.
                cmd.Parameters.AddWithValue("@PROGR", SqlDbType.Int).Value = Convert.ToInt32(PROGR);

                // Opening here means a failure while building parameters never leaves an open
                // connection.
                sqlceconnection.Open();

                // All fifteen parameters must match the names in the INSERT text from sqlString.
                cmd.ExecuteNonQuery();
                sqlceconnection.Close();
            }
            catch (Exception exc)
            {
                MessageBoxEx.Show(exc.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }

        }


        /// <summary>
        /// Aggiorna il peso per la specie sn relativa al battente progr 
        /// </summary>
        public void update(string progr, string sn, string wt)
        {
            try
            {
                SqlCeConnection sqlceconnection = new SqlCeConnection(App.GB.connstr);

                sqlString sqlNomeSql = new sqlString();
                // The UPDATE text from sqlString changes only the weight. sn and progr pick out
                // the row, so the other fields stay as they were.
                string cmdNomeSql = sqlNomeSql.getSqlString(T_MV2JRSPE.UPDATE);

                SqlCeCommand cmd = new SqlCeCommand(cmdNomeSql, sqlceconnection);

                cmd.Parameters.AddWithValue("@SN", sn);
                cmd.Parameters.AddWithValue("@WT", wt);
                // The same Int32 rule as in insert applies to progr here.
                cmd.Parameters.AddWithValue("@PROGR", SqlDbType.Int).Value = Convert.ToInt32(progr);

                sqlceconnection.Open();

                // If no row matches progr and sn, nothing changes and no message is shown.
                cmd.ExecuteNonQuery();
                sqlceconnection.Close();

            }
            catch (Exception exc)
            {
                MessageBoxEx.Show(exc.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }


        }

        /// <summary>
        /// compone il messaggio xml da inviare ad una determinata stazione per poter salvare nella quarantena le specie del battente prog
        /// </summary>
        public string restituisceMessaggio(string progr)
        {
            // Starts empty, so a progr with no rows gives back an empty string.
            string elencoMsg = "";
            DataSet ds = new DataSet();

            // Declared outside the try so the finally block can dispose it whether or not the
            // query fails.
            SqlCeConnection sqlceconnection = null;
            try
            {
                sqlceconnection = new SqlCeConnection(App.GB.connstr);
                sqlceconnection.Open();
                SqlCeCommand cmd;

                // SELECT * is used, so the table must have the columns SN, WT, NF, WL, FL, NQ, NB,
                // S6, S8, GE and MM read below. Asking a DataRow for a missing column throws.
                cmd = new SqlCeCommand("SELECT * FROM MV2JRSPE WHERE PROGR=@PROGR", sqlceconnection);
                cmd.Parameters.AddWithValue("@PROGR", progr);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds, "SPECIE_TRASFERITE");

                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                {
                    // Each row gives "<FB>", then eleven fields each followed by a semicolon in
                    // the order SN, WT, NF, WL, FL, NQ, NB, S6, S8, GE, MM, then seven bare
                    // semicolons and "</FB>". That makes eighteen semicolons per row, and the rows
                    // follow each other with no separator.
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        elencoMsg += "<FB>";
                        // Each value is passed through SostituisciCaratteriNonPermessiXml together
                        // with its trailing semicolon. A DBNull column becomes an empty field,
                        // because its ToString is empty.
                        elencoMsg += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["SN"].ToString() + ";");
                        // WT and NQ go through Utility.ConverteDaObjectToStringaDecimal instead of
                        // ToString, which sets how those two fields are written as text.
                        elencoMsg += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["WT"]) + ";");
                        elencoMsg += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["NF"].ToString() + ";");
                        elencoMsg += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["WL"].ToString() + ";");
                        elencoMsg += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["FL"].ToString() + ";");
                        elencoMsg += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["NQ"]) + ";");
                        elencoMsg += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["NB"].ToString() + ";");
                        elencoMsg += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["S6"].ToString() + ";");
                        elencoMsg += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["S8"].ToString() + ";");
                        elencoMsg += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["GE"].ToString() + ";");
                        elencoMsg += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["MM"].ToString() + ";");
                        // Six empty fields come after MM. With the semicolon added next, each row
                        // has seven empty places before the closing tag.
                        elencoMsg += ";" + ";" + ";" + ";" + ";" + ";";
                        //ultimo campo sempre vuoto
                        elencoMsg += ";";
                        elencoMsg += "</FB>";
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods, a failure here shows no message box. It is written to
                // the log and thrown again, so the caller has to handle it.
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
                throw ex;
            }
            finally
            {
                // Disposing closes the connection on both the success path and the exception path.
                // The check covers a failure in the SqlCeConnection constructor itself.
                if (sqlceconnection != null)
                    sqlceconnection.Dispose();
            }
            return elencoMsg;
        }
        

    }
}
