/*
 * Reads CODE and DENOM rows from the MV2J_PR_ table through SQL Server Compact into a DataSet
 * table named "MV2JPR". Both methods open a fresh connection from App.GB.connstr, fill the DataSet
 * and close the connection. On any exception they show a message box and still return the DataSet,
 * which may then hold no table, so callers should check Tables.Count before indexing.
 */
using elneTo;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.Resources;
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;

namespace elneTo.dataLayer
{
    class DL_MV2J_PR
    {
        /// <summary>
        /// select dalla tabella T_MV2J_PR
        /// </summary>
        /// <returns>DataSet</returns>
        public System.Data.DataSet select()
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);
                sqlString sqlString = new sqlString();
                // The query text comes from the sqlString lookup keyed by T_MV2J_PR.SELECT; unlike
                // SelectWhere, this method binds no parameters.
                string sql = sqlString.getSqlString(T_MV2J_PR.SELECT);
                SqlCeCommand comando = new SqlCeCommand(sql, con);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                con.Open();
                adapter.SelectCommand = comando;
                adapter.Fill(ds, "MV2JPR");
                con.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            return ds;
        }

        /// <summary>
        /// Select dalla tabella MV2J_PR_ dei porti di rientro valdi alla data odierna
        /// oppure per uno specifico codice se passato come parametro
        /// </summary>
        /// <param name="codiceFiltro"></param>
        /// <returns>DataSet</returns>
        public System.Data.DataSet SelectWhere(string codiceFiltro = null)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);
                sqlString sqlString = new sqlString();

                // The parentheses make the optional CODE condition apply to both validity
                // branches. Without them, AND would bind only to the date comparison and rows with
                // a null end date would match whatever code is asked. The comparison is strict, so
                // a row whose end date equals the reference time is excluded.
                string sql = @"SELECT CODE, DENOM 
                            FROM MV2J_PR_ 
                            WHERE (DATA_FINE_VALIDITA IS NULL 
                               OR @dataRif < DATA_FINE_VALIDITA)";

                // Null and empty both mean no code filter. This test must stay identical to the
                // one guarding the @codice parameter below, or the placeholder and its value fall
                // out of step.
                if (!string.IsNullOrEmpty(codiceFiltro))
                {
                    sql += " AND CODE = @codice";
                }

                sql += " ORDER BY DENOM";

                SqlCeCommand comando = new SqlCeCommand(sql, con);
                comando.Parameters.AddWithValue("@dataRif", App.GB.gpsLocalTime);

                if (!string.IsNullOrEmpty(codiceFiltro))
                {
                    comando.Parameters.AddWithValue("@codice", codiceFiltro);
                }

                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                con.Open();
                adapter.SelectCommand = comando;
                adapter.Fill(ds, "MV2JPR");
                con.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            return ds;
        }
    }
}
