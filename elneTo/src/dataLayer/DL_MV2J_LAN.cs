/*
 * Reads and writes rows of the MV2J_LAN table in a local SQL Server Compact database through
 * App.GB.connstr, and each database method opens its own connection. The query methods fill a
 * DataSet under the table name App.GB.tabellaSbarco. When a query fails they show a warning box
 * and return the DataSet without its results, while insert and update return row counts.
 * selectPesceABordo chains two queries on one connection: it first finds the highest sent PROGR
 * for a CF, then loads the fish data for that PROGR. restituisceMessaggio turns rows from
 * Utility.selectMessaggio into a semicolon-separated string wrapped in CR and DT tags and stores
 * it in a FlussiDichiarazione.
 */
using System;
using System.Data;
using System.Windows;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.Properties;
using System.Data.SqlServerCe;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;

namespace elneTo.dataLayer
{
    /// <summary>
    /// Holds no fields, so nothing is shared between calls except the App.GB settings, and each
    /// call builds its own connection and command.
    /// </summary>
    class DL_MV2J_LAN
    {
        /// <summary>
        /// SELECT MV2J_LAN LEFT JOIN MV2JPTUT srapa= E dati riguardanti lo sbarco: trip, operazione, ecc.
        /// </summary>
        /// <returns>I dati riguardanti lo sbarco a terra.</returns>
        public DataSet select(string ir, string cf)
        {

            DataSet ds = new DataSet();
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString sqlsQuery = new sqlString();
                // The SQL text is looked up in sqlString by the T_MV2J_LAN.SELECT key rather than
                // written inline, so its filter is only visible there; here only @CF and @IR are
                // supplied.
                string cmdString = sqlsQuery.getSqlString(T_MV2J_LAN.SELECT);
                SqlCeCommand cmd = new SqlCeCommand(cmdString, conn);
                cmd.Parameters.AddWithValue("@CF", cf);
                cmd.Parameters.AddWithValue("@IR", ir);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = cmd;
                // Fill adds the result table under the name App.GB.tabellaSbarco, so it can be
                // read by that name as well as by index.
                da.Fill(ds, App.GB.tabellaSbarco);
            }
            catch (Exception e)
            {
                // After the warning, ds is still returned, possibly with no tables, so the caller
                // gets an empty DataSet instead of an exception.
                MessageBoxEx.Show("Errore nel recupero dello sbarco." + "Impossibile proseguire." + "\n" + e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "");
            }
            finally
            {
                 conn.Close();
            }
            return ds;
        }

        /// <summary>
        /// Returns the highest PROGR in the whole table as text, with no filter. MAX over an empty
        /// table yields one row holding DBNull, whose ToString is an empty string, so an empty
        /// table and a failed query both give "".
        /// </summary>
        public string selectMaxProgr()
        {
            DataSet ds = new DataSet();
            string MaxProgr = "";

            try
            {
                using (SqlCeConnection conn = new SqlCeConnection(App.GB.connstr))
                {
                string cmdString = "SELECT MAX(PROGR) FROM MV2J_LAN";
                SqlCeCommand cmd = new SqlCeCommand(cmdString, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MAX");
                DataTable dt = ds.Tables["MAX"];
                // The row count check guards the Rows[0] index below.
                if (dt.Rows.Count != 0)
                {
                    MaxProgr = dt.Rows[0][0].ToString();
                }
                }

            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "");
            }
            return MaxProgr;
        }

        /// <summary>
        /// Loads one landing by PROGR, inner-joined to MV2JPITA on PO = CODE, to add the name NOME
        /// and ID_TRIP; a landing whose PO has no MV2JPITA row yields an empty table.
        /// </summary>
        public DataSet selectSbarcoPITA(string progr)
        {

            DataSet ds = new DataSet();

            try
            {
                // The connection is released when the using block ends.
                using (SqlCeConnection conn = new SqlCeConnection(App.GB.connstr))
                {
                sqlString sqlsQuery = new sqlString();
                SqlCeCommand cmd = new SqlCeCommand("SELECT PROGR, DA_TI, PO, ID_TRIP, MV2JPITA.NOME, FLAG_TONNOROSSO " +
		   "FROM MV2J_LAN, MV2JPITA "+
                    "WHERE PO = MV2JPITA.CODE AND(PROGR= @PROGR)",conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                // Adding the parameter after Open still works, because it is only read when Fill
                // runs the command.
                cmd.Parameters.AddWithValue("@PROGR", progr);
                da.SelectCommand = cmd;
                da.Fill(ds, App.GB.tabellaSbarco);
                }
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "");
            }
            return ds;

        }
        /// <summary>
        /// Same lookup as selectSbarcoPITA but joined to MV2JPTUT on CODE2 and without PO or
        /// ID_TRIP, so the two methods fill tables with different columns under the same name.
        /// </summary>
        public DataSet selectSbarcoPTUT(string progr)
        {

            DataSet ds = new DataSet();

            try
            {
                using (SqlCeConnection conn = new SqlCeConnection(App.GB.connstr))
                {
                sqlString sqlsQuery = new sqlString();
                SqlCeCommand cmd = new SqlCeCommand("SELECT PROGR, DA_TI, MV2JPTUT.NOME, FLAG_TONNOROSSO " +
                    "FROM MV2J_LAN, MV2JPTUT " +
                    "WHERE PO = MV2JPTUT.CODE2 AND(PROGR= @PROGR)",conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                cmd.Parameters.AddWithValue("@PROGR", progr);

                da.SelectCommand = cmd;
                da.Fill(ds, App.GB.tabellaSbarco);
                }
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "");
            }
            return ds;

        }

         /// <summary>
        /// INSERT INTO MV2J_LAN.
        /// </summary>
        /// <returns>Numero di righe inserite (0 in caso di errore).</returns>
        /// 
        public int insert(string ir, string cod_invio, string da_ti, string po, string cf, string ts, string flagTonnoRosso)
        {
            // ret stays 0 on any failure, which is how a caller can tell that no row was written.
            int ret = 0;

            sqlString sqlsQuery = new sqlString();
            string cmdString = sqlsQuery.getSqlString(T_MV2J_LAN.INSERT);

            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();

                SqlCeCommand cmd = new SqlCeCommand(cmdString, conn);
                cmd.Parameters.AddWithValue("@IR", ir);
                // Convert.ToDateTime parses da_ti with the current culture; text it cannot parse
                // throws a FormatException, which reaches the generic catch and shows its message.
                cmd.Parameters.AddWithValue("@DA_TI", Convert.ToDateTime(da_ti));
                cmd.Parameters.AddWithValue("@TS", ts);
                cmd.Parameters.AddWithValue("@PO", po);
                // The literal text "NULL", not a null reference, is what selects the database
                // null, typed as Int.
                if (cod_invio == "NULL")
                    cmd.Parameters.Add("@COD_INVIO", System.Data.SqlDbType.Int).Value = DBNull.Value;
                cmd.Parameters.AddWithValue("@CF", cf);
                cmd.Parameters.AddWithValue("@FLAG_TONNOROSSO", flagTonnoRosso);
                // ID_TRIP is not a parameter of the method but is read from
                // App.GB.codiceUnivocoPartenza, so that value must be set before insert is called.
                cmd.Parameters.AddWithValue("@ID_TRIP", App.GB.codiceUnivocoPartenza);

                ret = cmd.ExecuteNonQuery();
                conn.Close();
            }
            catch (SqlCeException e)
            {
                // Only a SqlCeException with this ErrorCode shows the date message; any other
                // SqlCeException shows nothing and insert returns 0.
                if (e.ErrorCode == -2147467259)
                {
                    MessageBoxEx.Show("La data inserita non è valida.","Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "");
                }
                
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "");
            }

            return ret;
        }

        /// <summary>
        /// UPDATE MV2J_LAN
        /// </summary>
        /// <returns>Numero di righe aggiornate (=-1 KO).</returns>
        /// 
        public int update(string da_ti, string po, string cf)
        {

            // Any exception sets ret to -1, unlike insert, which stays at 0, so a caller can tell
            // a failed update from one that matched no rows.
            int ret = 0;
            SqlCeConnection conn = null;
            try
            {

                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();

                sqlString sqlsQuery = new sqlString();
                string cmdString = sqlsQuery.getSqlString(T_MV2J_LAN.UPDATE);

                SqlCeCommand cmd = new SqlCeCommand(cmdString,conn);
                // CF is passed along with the new DA_TI and PO; which rows change depends on the
                // UPDATE text that sqlString returns for T_MV2J_LAN.UPDATE.
                cmd.Parameters.AddWithValue("@DA_TI", Convert.ToDateTime(da_ti));
                cmd.Parameters.AddWithValue("@PO", po);
                cmd.Parameters.AddWithValue("@CF", cf);
             
                ret = cmd.ExecuteNonQuery();
                conn.Close();
            }
            catch (SqlCeException e)
            {
                if (e.ErrorCode == -2147467259)
                    MessageBoxEx.Show("La data inserita non è valida.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "");
                // -1 is set for every SqlCeException, even when the date message was not shown.
                ret = -1;
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "");
                ret = -1;
            }
            finally
            {
                // The state check lets the finally block close the connection whether the try
                // failed before Open or after it; on success Close has already run and the state
                // is no longer Open.
                if (conn != null && conn.State == System.Data.ConnectionState.Open)
                {
                    conn.Close();
                }
            }
            return ret;
        }
        /// <summary>
        /// Returns the fish data for the most recent sent landing of a CF, meaning the highest
        /// PROGR that has a COD_INVIO; the data is empty when there is no such landing or a query
        /// fails.
        /// </summary>
        public DataSet selectPesceABordo(string cf)
        {
            DataSet dsMax = new DataSet();
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString sqlsQuery = new sqlString();
                //Interrogo la MV2J_LAN per ricavarmi il PROGR più grande per il C.F. passato in ingresso e la presenza del codice invio altrimenti metto null
                var cmdStringMax = "SELECT MAX(PROGR) FROM MV2J_LAN WHERE CF = (@CF) AND COD_INVIO IS NOT NULL";
                var cmd = new SqlCeCommand(cmdStringMax, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                cmd.Parameters.AddWithValue("@CF", cf);
                da.SelectCommand = cmd;
                // dsMax is filled under the same table name as the final result but is read by
                // index as Tables[0].
                da.Fill(dsMax, App.GB.tabellaSbarco);

                //Se il dataset contenente il progr massimo ha alemno un row oltrepasso il test dell'if
                if (dsMax.Tables[0].Rows.Count != 0)
                {
                    //Acquisiscoe l'unico valore del DS e lo assegno ad una variabile
                    string maxProgr = dsMax.Tables[0].Rows[0][0].ToString();
                    //la variabile non risultà vuota?
                    if (!maxProgr.Equals(""))
                    {
                        //Costruisco la query di ricerca utilizzando il progr più grande para passato in ingresso il dal test
                        string cmdString = sqlsQuery.getSqlString(T_MV2JLSPE.SELECTPESCEABORDO);

                        // The second command reuses the connection left open by the first query,
                        // so no second Open is needed.
                        cmd = new SqlCeCommand(cmdString, conn);
                        da = new SqlCeDataAdapter();

                        // For example, if the CF's sent landings have PROGR 3, 9 and 17, maxProgr
                        // is "17"; with none, MAX gives DBNull, maxProgr is "" and this query is
                        // skipped.
                        cmd.Parameters.AddWithValue("@PROGR", maxProgr);
                        da.SelectCommand = cmd;
                        da.Fill(ds, App.GB.tabellaSbarco);
                    }
                }
                conn.Close();
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "");
            }
            // ds has no tables if the first query finds nothing or either query fails.
            return ds;
        }

        /// <summary>
        /// SELECT CORREZIONE per la costruzione del messaggio.
        /// </summary>
        /// <returns>Restituisce l'xml per l'invio al server-xml.</returns>
        public FlussiDichiarazione restituisceMessaggio()
        {
            // With no rows, fd is returned as newly constructed, and neither setMessaggio nor
            // setProgr is called.
            FlussiDichiarazione fd = new FlussiDichiarazione();
            string workString = "";
            string progrMax = "";

            // selectMessaggio runs outside the try, so an exception from it is not logged by this
            // method.
            DataSet ds = Utility.selectMessaggio(App.GB.tabellaSbarco);
            try
            {

                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                {
                    //Se l'ultimo messaggio restituito dalla query correzione è di correzione (ovvero ha progr_cor non vuota)
                    //inserisci nell'xml il codice di correzione
                    //E' di correzione se la prima sbarco(in ordine di data arrivo)ha il progr di correzione
                    if (ds.Tables[0].Rows[0]["PROGR_COR"] != DBNull.Value)
                    {
                        // The CR block uses only the first row: PROGR, DATA_COR formatted by
                        // Utility.getDataFormattata, and ID_TRIP, each followed by a semicolon.
                        workString = workString + "<CR>";
                        // The semicolon is appended before SostituisciCaratteriNonPermessiXml
                        // runs, so it also passes through the character replacement.
                        workString = workString + Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[0]["PROGR"]) + ";");
                        workString = workString + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.getDataFormattata(ds.Tables[0].Rows[0]["DATA_COR"]) + ";");
                        workString = workString + Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[0]["ID_TRIP"]) + ";");
                        workString = workString + "</CR>";
                    }
                    workString = workString + "<DT>";
                    // Each row appends five fields, and nothing separates rows except the trailing
                    // semicolons; two rows give "P1;D1;T1;O1;I1;P2;D2;T2;O2;I2;".
                    for (int index = 0; index < ds.Tables[0].Rows.Count; index++)
                    {
                        // Overwritten on every pass, progrMax ends as the PROGR of the last row,
                        // and that is the value setProgr records.
                        progrMax = ds.Tables[0].Rows[index]["PROGR"].ToString();
                        workString = workString + Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[index]["PROGR"]) + ";");
                        workString = workString + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.getDataFormattata(ds.Tables[0].Rows[index]["DA_TI"]) + ";");
                        workString = workString + Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[index]["TS"]) + ";");
                        workString = workString + Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[index]["PO"]) + ";");
                        workString = workString + Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[index]["ID_TRIP"]) + ";");
                    }
                    workString = workString + "</DT>";
                    fd.setMessaggio(workString);
                    fd.setProgr(progrMax);

                }
            }
            catch (Exception e)
            {
                Log.LogWrite(e.Message, Log.logType.error);
                // After the error is logged it is rethrown, so the caller decides how to report
                // it.
                throw e;
            }
            return fd;
        }

        /// <summary>
        /// Deletes the landing that matches IR and PROGR only while its COD_INVIO is NULL, so a
        /// landing that already has a send code is kept and the call ends without error.
        /// </summary>
        public void cancellaSbarco(string ir, string progr)
        {
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand cmd = new SqlCeCommand("DELETE FROM [MV2J_LAN]  WHERE COD_INVIO IS NULL AND IR=@IR AND PROGR=@PROGR", conn);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();

                cmd.Parameters.AddWithValue("@IR", ir);
                cmd.Parameters.AddWithValue("@PROGR", progr);

                // The affected row count is discarded, so the caller cannot tell whether a row was
                // deleted.
                cmd.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception e)
            {
                MessageBoxEx.Show("Errore nella cancellazione dello sbarco: " + e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "");
            }
        }
    }
}
