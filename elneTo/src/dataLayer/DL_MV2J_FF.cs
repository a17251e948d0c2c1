/*
 * Loads freshness codes into a DataSet table named MV2JFF, either through the query text from
 * sqlString or through an inline CODE and DENOM query that can be narrowed to one code. Each
 * method opens its own connection from App.GB.connstr. Any failure is shown in a message box, and
 * the DataSet is returned as it stands, possibly with no table.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;
using elneTo.core;
using elneTo.Resources;

namespace elneTo.dataLayer {
    /// <summary>
    /// Reads the freshness codes from MV2J_FF_.
    /// </summary>
    class DL_MV2J_FF {
        public DataSet select() {
            DataSet ds = new DataSet();
            try {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();

                string selectSQL = sql.getSqlString(T_MV2J_FF.SELECT);

                SqlCeCommand cmd = new SqlCeCommand(selectSQL, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JFF");
                conn.Close();
            } catch (Exception err) {
                MessageBoxEx.Show(err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return ds;
        }

        /// <summary>
        /// A null or empty codiceFiltro returns every code. Any other value keeps only the rows
        /// whose CODE equals it.
        /// </summary>
        public DataSet SelectWhere(string codiceFiltro = null) {
            DataSet ds = new DataSet();            
            try {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();

                string selectSQL = @"SELECT CODE, DENOM 
                            FROM MV2J_FF_ 
                            ";
                // This test and the one guarding @codice must stay identical, so the parameter
                // exists exactly when its placeholder does.
                if(!string.IsNullOrEmpty(codiceFiltro)) selectSQL += " WHERE CODE = @codice";
                // ORDER BY is appended after the optional WHERE, which keeps the clauses in valid
                // order.
                selectSQL += " ORDER BY DENOM";
                SqlCeCommand cmd = new SqlCeCommand(selectSQL, conn);
                cmd.Parameters.AddWithValue("@dataRif", App.GB.gpsLocalTime);
                if(!string.IsNullOrEmpty(codiceFiltro)) cmd.Parameters.AddWithValue("@codice", codiceFiltro);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JFF");
                conn.Close();
            } catch (Exception err) {
                MessageBoxEx.Show(err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return ds;
        }
       
    }


}
