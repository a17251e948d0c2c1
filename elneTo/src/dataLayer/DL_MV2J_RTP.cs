/*
 * Reads and writes MV2J_RTP return (rientro) rows and builds a tagged, semicolon-separated message
 * text from them. Queries either fill a table named by App.GB.tabellaRientro or return single
 * values, such as the highest PROGR and the port code stored for it; insert and update write rows
 * and return the affected count. Every method opens its own connection from App.GB.connstr. Most
 * methods show a message box on failure and return an empty DataSet, an empty string, 0 or false
 * rather than throwing; restituisceMessaggio instead logs and rethrows. The check methods combine
 * Utility lookups to decide whether the latest return's reason is LAN or TRA.
 */
using elneTo;
using elneTo.businessLayer;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.core;
using elneTo.Resources;
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;

namespace elneTo.dataLayer
{
    class DL_MV2J_RTP
    {
        /// <summary>
        /// Fills the rows matched by the T_MV2J_RTP.SELECT query for the given IR and CF values. On
        /// failure the message says the return data could not be read, and an empty DataSet is
        /// returned.
        /// </summary>
        public System.Data.DataSet select(string ir, string cf)
        {
            DataSet ds = new DataSet();
            SqlCeConnection con = null;
            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                sqlString sqlString = new sqlString();
                string sql = sqlString.getSqlString(T_MV2J_RTP.SELECT);
                SqlCeCommand comando = new SqlCeCommand(sql, con);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                con.Open();
                comando.Parameters.AddWithValue("@IR", ir);
                comando.Parameters.AddWithValue("@CF", cf);
                adapter.SelectCommand = comando;
                adapter.Fill(ds, App.GB.tabellaRientro);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero dei dati di rientro.Impossibile proseguire\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, System.Windows.TextAlignment.Center, "", "", "");
            }
            finally
            {
                con.Close();
            }
            return ds;
        }

        public System.Data.DataSet selectConditionProgr(string progr)
        {
            DataSet ds = new DataSet();
            SqlCeConnection con = null;
            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                sqlString sqlString = new sqlString();
                string sql = sqlString.getSqlString(T_MV2J_RTP.SELECTCONDITIONPROGR);
                SqlCeCommand comando = new SqlCeCommand(sql, con);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                con.Open();
                // Convert.ToInt32 turns "12" into 12 for an integer match. A null string becomes
                // 0, while non-numeric text throws FormatException, which is caught and leaves the
                // DataSet empty.
                comando.Parameters.AddWithValue("@PROGR",Convert.ToInt32(progr));
                adapter.SelectCommand = comando;
                adapter.Fill(ds, App.GB.tabellaRientro);
                con.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            finally
            {
                if (con != null)
                    con.Close();
            }
            return ds;
        }

        /// <summary>
        /// Returns every MV2J_RTP row carrying the highest PROGR, in two steps on one open
        /// connection: first MAX(PROGR), then a SELECT on that value. With an empty table the
        /// result is a DataSet with no tables.
        /// </summary>
        public System.Data.DataSet selectProgrMax()
        {
            DataSet ds = new DataSet();
            DataSet ds1 = new DataSet();
            string progr = "";
            SqlCeConnection con = null;
            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                con.Open();
                string sql1 = "SELECT MAX(PROGR) FROM MV2J_RTP";
                SqlCeCommand comando1 = new SqlCeCommand(sql1, con);
                SqlCeDataAdapter adapter1 = new SqlCeDataAdapter();
                adapter1.SelectCommand = comando1;
                adapter1.Fill(ds1, "MAX");

                DataTable table1 = ds1.Tables["MAX"];
                if (table1.Rows.Count != 0)
                {
                    // MAX always yields one row, so the last row is also the first. On an empty
                    // table its value is DBNull, whose ToString is an empty string, and the next
                    // check uses that to skip the second query.
                    object[] myArr1 = table1.Rows[table1.Rows.Count - 1].ItemArray;
                    progr = myArr1[0].ToString();
                    if (progr != "")
                    {
                        string sql = "SELECT * FROM MV2J_RTP WHERE (MV2J_RTP.PROGR = @PROGR)";

                        SqlCeCommand comando = new SqlCeCommand(sql, con);
                        SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                        // Here PROGR is bound as the string read from the MAX result, not
                        // converted to an integer as in selectConditionProgr.
                        comando.Parameters.AddWithValue("@PROGR", progr);
                        adapter.SelectCommand = comando;
                        adapter.Fill(ds, App.GB.tabellaRientro);
                        con.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            finally
            {
                if (con != null)
                    con.Close();
            }
            return ds;
        }

        /// <summary>
        /// Returns the highest PROGR in MV2J_RTP as text, for example "7". It returns an empty
        /// string when the table is empty (DBNull.ToString) or when the query fails; the two port
        /// lookups below depend on this value.
        /// </summary>
        public string selectProgrMaxSbarco()
        {
            DataSet ds1 = new DataSet();
            string progr = "";
            SqlCeConnection con = null;
            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                con.Open();
                string sql1 = "SELECT MAX(PROGR) FROM MV2J_RTP";
                SqlCeCommand comando1 = new SqlCeCommand(sql1, con);
                SqlCeDataAdapter adapter1 = new SqlCeDataAdapter();
                adapter1.SelectCommand = comando1;
                adapter1.Fill(ds1, "MAX");

                DataTable table1 = ds1.Tables["MAX"];
                if (table1.Rows.Count != 0)
                {
                    progr = ds1.Tables["MAX"].Rows[0][0].ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            finally
            {
                if (con != null)
                    con.Close();
            }
            return progr;
        }

        /// <summary>
        /// Finds the port code stored for the highest PROGR and returns its description from
        /// Utility.GetPorto. selectProgrMaxSbarco runs first on its own connection. If the port
        /// query returns no rows, Rows[0] throws, the error is shown and an empty string is
        /// returned.
        /// </summary>
        public string selectUltimoPorto()
        {
            elneTo.core.sqlString sqlString = new elneTo.core.sqlString();
            string sql = sqlString.getSqlString(T_MV2J_RTP.SELECTULTIMOPORTORIENTRO);
            DataSet ds = new DataSet();
            string codice = "";
            string desc = "";
            SqlCeConnection con = null;
            try
            {
                string maxProgr = selectProgrMaxSbarco();
                con = new SqlCeConnection(App.GB.connstr);
                con.Open();
                SqlCeCommand comando = new SqlCeCommand(sql, con);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                comando.Parameters.AddWithValue("@PROGR", maxProgr);
                adapter.SelectCommand = comando;
                adapter.Fill(ds, "PO");
                codice = ds.Tables["PO"].Rows[0][0].ToString();
                desc = Utility.GetPorto(codice);
                con.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            finally
            {
                if (con != null)
                    con.Close();
            }
            return desc;
        }

        /// <summary>
        /// Same lookup as selectUltimoPorto, but returns the raw port code and skips the query when
        /// isEmpty reports no PROGR, so an empty table gives an empty string without an error
        /// dialog. The connection is created before the try block, so the finally can close it
        /// without a null check.
        /// </summary>
        public string selectCodiceUltimoPorto()
        {
            elneTo.core.sqlString sqlString = new elneTo.core.sqlString();
            string sql = sqlString.getSqlString(T_MV2J_RTP.SELECTULTIMOPORTORIENTRO);
            DataSet ds = new DataSet();
            string codice = "";
            SqlCeConnection con = new SqlCeConnection(App.GB.connstr);
            try
            {
                con.Open();
                string maxProgr = selectProgrMaxSbarco();
                if (!Utility_di_validazione.isEmpty(maxProgr))
                {
                    SqlCeCommand comando = new SqlCeCommand(sql, con);
                    SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                    comando.Parameters.AddWithValue("@PROGR", maxProgr);
                    adapter.SelectCommand = comando;
                    adapter.Fill(ds, "PO");
                    codice = ds.Tables["PO"].Rows[0][0].ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            finally {
                 con.Close();
        }
            return codice;
        }

        /// <summary>
        /// Adds one MV2J_RTP row and returns the affected-row count, or 0 if anything fails. Dates
        /// are parsed by Convert.ToDateTime with the current culture. ID_TRIP is taken from
        /// App.GB.codiceUnivocoPartenza, so that value must be set before calling.
        /// </summary>
        public int insert(string ir, string da_ti, string po, string da_ti_fine, string cod_invio, string cf, string re,string flagTonnoRosso)
        {
            int rowsAdded = 0;
            elneTo.core.sqlString sqlString = new elneTo.core.sqlString();
            string sql = sqlString.getSqlString(T_MV2J_RTP.INSERT);
            SqlCeConnection con = null;
            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                con.Open();
                SqlCeCommand comando = new SqlCeCommand(sql, con);
                comando.Parameters.AddWithValue("@IR", ir);
                comando.Parameters.AddWithValue("@DA_TI", Convert.ToDateTime(da_ti));
                comando.Parameters.AddWithValue("@PO", po);
                // The literal string "NULL" marks a missing end date; the parameter is then
                // declared with an explicit DateTime type so that the database null is sent with
                // the column's type. Any other text must parse as a date, or the insert fails and
                // returns 0.
                if (da_ti_fine == "NULL")
                    comando.Parameters.Add("@DA_TI_FINE", System.Data.SqlDbType.DateTime).Value = DBNull.Value;
                else
                    comando.Parameters.AddWithValue("@DA_TI_FINE", Convert.ToDateTime(da_ti_fine));

                // Same sentinel rule for the send code: "NULL" stores a typed database null,
                // otherwise the text must parse as an integer, so "3" becomes 3.
                if (cod_invio == "NULL")
                    comando.Parameters.Add("@COD_INVIO", System.Data.SqlDbType.Int).Value = DBNull.Value;
                else
                    comando.Parameters.AddWithValue("@COD_INVIO", Convert.ToInt32(cod_invio));

                comando.Parameters.AddWithValue("@CF", cf);

                comando.Parameters.AddWithValue("@RE", re);

                comando.Parameters.AddWithValue("@FLAG_TONNOROSSO", flagTonnoRosso);

                comando.Parameters.AddWithValue("@ID_TRIP", App.GB.codiceUnivocoPartenza);
                rowsAdded = comando.ExecuteNonQuery();
                con.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            finally
            {
                if (con != null)
                    con.Close();
            }
            return rowsAdded;
        }

        /// <summary>
        /// Sets DA_TI, PO, RE and CF through the UPDATERIENTRO statement; which rows are touched
        /// depends on that statement's own condition. Returns the number of affected rows, or 0
        /// after an error.
        /// </summary>
        public int update(string da_ti, string po, string re, string cf)
        {
            int rowsAdded = 0;
            SqlCeConnection con = null;
            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                con.Open();
                elneTo.core.sqlString sqlString = new elneTo.core.sqlString();
                string sql = sqlString.getSqlString(T_MV2J_RTP.UPDATERIENTRO);
                SqlCeCommand comando = new SqlCeCommand(sql, con);
                comando.Parameters.AddWithValue("@DA_TI", Convert.ToDateTime(da_ti));
                comando.Parameters.AddWithValue("@PO", po);
                comando.Parameters.AddWithValue("@RE", re);
                comando.Parameters.AddWithValue("@CF", cf);
                rowsAdded = comando.ExecuteNonQuery();
                con.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            finally
            {
                if (con != null)
                    con.Close();
            }
            return rowsAdded;
        }

        /// <summary>
        /// Builds the message text for the rows returned by Utility.selectMessaggio for the return
        /// table: an optional &lt;CR&gt; correction block followed by a &lt;DT&gt; block. An empty
        /// result gives an empty string. Exceptions are logged and rethrown, so callers must handle
        /// them.
        /// </summary>
        public string restituisceMessaggio()
        {
            string message = "";
            try
            {
                // Degrees, minutes, seconds and orientation are concatenated with no separator,
                // and the same position is repeated on every <DT> entry.
                string latitudeSopra10Miglia = App.GB.gradiLat + App.GB.minutiLat + App.GB.secondiLat + App.GB.orientLat;
                string longitudeSopra10Miglia = App.GB.gradiLong + App.GB.minutiLong + App.GB.secondiLong + App.GB.orientLong;

                DataSet ds = elneTo.businessLayer.Utility.selectMessaggio(App.GB.tabellaRientro);
                // gestione messaggio di correzione
                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                {
                    // Only the first row decides whether a correction is reported. When its
                    // PROGR_COR is not null, the <CR> block carries that row's PROGR, DATA_COR and
                    // ID_TRIP, each terminated by a semicolon.
                    if (ds.Tables[0].Rows[0]["PROGR_COR"] != DBNull.Value)
                    {
                        message = message + "<CR>";
                        message = message + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[0]["PROGR"].ToString() + ";");
                        message = message + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(elneTo.businessLayer.Utility.getDataFormattata(ds.Tables[0].Rows[0]["DATA_COR"]) + ";");
                        message = message + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[0]["ID_TRIP"].ToString() + ";");
                        message = message + "</CR>";
                    }
                    message = message + "<DT>";
                    // Each row adds seven semicolon-terminated fields: PROGR, DA_TI, PO, RE,
                    // ID_TRIP, latitude and longitude, so two rows give fourteen fields inside one
                    // <DT> pair. The text fields pass through SostituisciCaratteriNonPermessiXml,
                    // while the formatted date and the coordinates are appended as they are.
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        message = message + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["PROGR"].ToString() + ";");
                        message = message + elneTo.businessLayer.Utility.getDataFormattata(ds.Tables[0].Rows[i]["DA_TI"]) + ";";
                        message = message + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["PO"].ToString() + ";");
                        message = message + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["RE"].ToString() + ";");
                        message = message + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["ID_TRIP"].ToString() + ";");
                        message = message + latitudeSopra10Miglia + ";";
                        message = message + longitudeSopra10Miglia + ";";
                    }
                    message = message + "</DT>";
                }
            }
            catch (Exception ex)
            {
                elneTo.core.Log.LogWrite(ex.Message, elneTo.core.Log.logType.error, "", "");
                throw ex;
            }
            return message;
        }

        /// <summary>
        /// Fills every MV2J_RTP row into the return table with no filter; on error it shows the
        /// same warning as the IR/CF query.
        /// </summary>
        public System.Data.DataSet select()
        {
            DataSet ds = new DataSet();
            SqlCeConnection con = null;
            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                string sql = "SELECT * FROM MV2J_RTP";
                SqlCeCommand comando = new SqlCeCommand(sql, con);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                con.Open();
                adapter.SelectCommand = comando;
                adapter.Fill(ds, App.GB.tabellaRientro);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero dei dati di rientro.Impossibile proseguire\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, System.Windows.TextAlignment.Center, "", "", "");
            }
            finally {
                con.Close();
            }
            return ds;
        }

        /// <summary>
        /// Controlla se il rientro e' da coppia sbarco
        /// </summary>
        /// <param name="flagTonnoRosso"></param>
        /// <returns></returns>
        public bool controlloNoCoppiaSbarcoRientroPerSbarco(string flagTonnoRosso)
        {
            // Returns true when the latest return declaration has reason LAN and
            // Utility.isDataMaggioreDichiarazione reports false for the latest landing date
            // against it. Both latest PROGR values are chosen with the same flagTonnoRosso.
            bool result = false;
            DateTime dataDichiarazione; // data dell'ultimo sbarco dichiarato
            string progrDich; //progressivo relativo all'ultimo rientro dichiarato

            // These Utility lookups run outside the try block, so an exception from them reaches
            // the caller instead of the message box.
            dataDichiarazione = Utility.selectData(Utility.maxProgr(flagTonnoRosso, App.GB.tabellaSbarco, "").ToString(), App.GB.tabellaSbarco);
            progrDich = Utility.maxProgr(flagTonnoRosso, App.GB.tabellaRientro, "").ToString();


            try
            {
                // DATA SBARCO SUCCESSIVA
                if (controlloMotivoRientroSbarco(progrDich) && !Utility.isDataMaggioreDichiarazione(dataDichiarazione, App.GB.tabellaRientro, progrDich))
                    result = true;
                else
                    result = false;

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }


            return result;
        }

        /// <summary>
        /// Controlla che alla coppia c'è sbarco
        /// </summary>
        /// <param name="progr"></param>
        /// <returns></returns>
        public bool controlloMotivoRientroSbarco(string progr)
        {
            bool result = false;

            // Reads the declaration with this PROGR from the return table. Only the first row is
            // checked, and a result with no tables or no rows gives false.
            System.Data.DataSet dataSet = Utility.dettaglioDichiarazione(progr, App.GB.tabellaRientro);

            if (dataSet.Tables.Count != 0)
            {
                if (dataSet.Tables[0].Rows.Count != 0)
                {
                    // The match is exact and case-sensitive, so "lan" or "LAN " does not count.
                    if (dataSet.Tables[0].Rows[0]["RE"].ToString().Equals("LAN"))
                        result = true;
                }
            }

            return result;
        }

		/// <summary>
		/// Controlla che alla coppia c'è trasbordo
		/// </summary>
		/// <param name="progr"></param>
		/// <returns></returns>
		public bool controlloMotivoRientroTrasbordo(string progr)
		{
			bool result = false;

			// Mirrors controlloMotivoRientroSbarco but tests the first row's RE for "TRA"; a
			// result with no tables or no rows gives false.
			System.Data.DataSet dataSet = Utility.dettaglioDichiarazione(progr, App.GB.tabellaRientro);

			if (dataSet.Tables.Count != 0)
			{
				if (dataSet.Tables[0].Rows.Count != 0)
				{
					if (dataSet.Tables[0].Rows[0]["RE"].ToString().Equals("TRA"))
						result = true;
				}
			}

			return result;
		}

	}
}
