/*
 * Reads CODE and DENOM rows from MV2J_PS_ into a DataSet table named "MV2JPS", keeping only rows
 * whose DATA_FINE_VALIDITA is null or later than App.GB.gpsLocalTime, sorted by DENOM. select
 * returns every still-valid row, while SelectWhere can also narrow the result to one CODE. Each
 * call opens and closes its own connection. On error a message box is shown and the DataSet is
 * returned as is, possibly with no table.
 */
using elneTo;
using elneTo.businessLayer;
using elneTo.core;
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;

namespace elneTo.dataLayer
{
    class DL_MV2J_PS
    {
        /// <summary>
        /// select dalla tabella T_MV2J_PS
        /// </summary>
        /// <returns>DataSet</returns>
        public System.Data.DataSet select()
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);
                sqlString sqlString = new sqlString();

                // Query per filtrare solo porti di sbarco ancora validi alla data odierna
                string sql = @"SELECT CODE, DENOM 
                                   FROM MV2J_PS_ 
                                   WHERE DATA_FINE_VALIDITA IS NULL 
                                      OR @dataRif < DATA_FINE_VALIDITA
                                   ORDER BY DENOM";
                SqlCeCommand comando = new SqlCeCommand(sql, con);
                // The reference instant is App.GB.gpsLocalTime; for example, a row ending at 10:00
                // is kept only while that value is before 10:00.
                comando.Parameters.AddWithValue("@dataRif", App.GB.gpsLocalTime);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                con.Open();
                adapter.SelectCommand = comando;
                adapter.Fill(ds, "MV2JPS");
                con.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            return ds;
        }

        /// <summary>
        /// Select dalla tabella MV2J_PS_ dei porti di sbarco valdi alla data odierna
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

                // Parenthesising the OR makes the appended CODE test restrict both validity
                // branches. Dropping the parentheses would let every row with a null end date
                // through, whatever code is asked.
                string sql = @"SELECT CODE, DENOM 
                            FROM MV2J_PS_ 
                            WHERE (DATA_FINE_VALIDITA IS NULL 
                               OR @dataRif < DATA_FINE_VALIDITA)";

                if (!string.IsNullOrEmpty(codiceFiltro))
                {
                    sql += " AND CODE = @codice";
                }

                // ORDER BY is appended after the optional filter so that the clause stays at the
                // end of the statement.
                sql += " ORDER BY DENOM";

                SqlCeCommand comando = new SqlCeCommand(sql, con);
                comando.Parameters.AddWithValue("@dataRif", App.GB.gpsLocalTime);

                // The parameter is added only when the placeholder was appended, so this condition
                // must stay identical to the one above.
                if (!string.IsNullOrEmpty(codiceFiltro))
                {
                    comando.Parameters.AddWithValue("@codice", codiceFiltro);
                }

                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                con.Open();
                adapter.SelectCommand = comando;
                adapter.Fill(ds, "MV2JPS");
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
