/*
 * Reads the MV2J_TY lookup table from a SQL Server Compact database into a DataSet, either through
 * query text fetched from sqlString or through inline SQL with an optional code filter. Each call
 * builds its own connection from App.GB.connstr, fills a table named MV2JTY, and closes the
 * connection. On any exception the message is shown and the DataSet is returned as it stands. No
 * state is kept between calls.
 */
using elneTo.Resources;
using System;
using System.Data;
using System.Data.SqlServerCe;

namespace elneTo.dataLayer
{
    /// <summary>
    /// Data access for the MV2J_TY lookup table of type codes and names. Errors are shown in a
    /// message box and an empty DataSet is returned.
    /// </summary>
    internal class DL_MV2J_TY
    {
        /// <summary>
        /// Fills a table named MV2JTY with the query for T_MV2J_TY.SELECT. The connection is closed
        /// even if Fill throws.
        /// </summary>
        public DataSet select()
        {
            DataSet result = new DataSet();
            
            try
            {
               
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                elneTo.core.sqlString sString = new core.sqlString();
                String SQLstring = sString.getSqlString(T_MV2J_TY.SELECT);
                SqlCeCommand myCommand = new SqlCeCommand(SQLstring, myConnection);

                SqlCeDataAdapter adap = new SqlCeDataAdapter();

                myConnection.Open();

                adap.SelectCommand = myCommand;
                try
                {
                    // The rows land in a DataTable named MV2JTY inside result.
                    adap.Fill(result, "MV2JTY");
                }
                finally
                {
                    myConnection.Close();
                }

            }
            catch (Exception ex)
            {
                // Callers get the returned DataSet either way, so a failure is visible only
                // through this message box.
                MessageBoxEx.Show(ex.Message, "Errore",
                    System.Windows.MessageBoxButton.OK
                    , System.Windows.MessageBoxImage.Exclamation,
                    System.Windows.TextAlignment.Center); ;
            }


            return result;
        }

        public DataSet SelectWhere(string codiceFiltro = null)
        {
            DataSet result = new DataSet();

            try
            {

                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                elneTo.core.sqlString sString = new core.sqlString();

                String SQLstring = @"SELECT CODE, DENOM 
                            FROM MV2J_TY_ ";
                // The WHERE clause and the @codice binding use the same test, so the placeholder
                // appears exactly when its value is supplied.
                if (!string.IsNullOrEmpty(codiceFiltro))
                    SQLstring += " WHERE CODE = @codice";

                //add order by clausole _____________________________________________
                SQLstring += " ORDER BY DENOM";




                SqlCeCommand myCommand = new SqlCeCommand(SQLstring, myConnection);
                // The query text does not contain @dataRif.
                myCommand.Parameters.AddWithValue("@dataRif", App.GB.gpsLocalTime);

                if (!string.IsNullOrEmpty(codiceFiltro))
                {
                    myCommand.Parameters.AddWithValue("@codice", codiceFiltro);
                }

                SqlCeDataAdapter adap = new SqlCeDataAdapter();

                // If Open throws, the outer catch handles it; once Open succeeds, the finally
                // below closes the connection.
                myConnection.Open();

                adap.SelectCommand = myCommand;
                try
                {
                    adap.Fill(result, "MV2JTY");
                }
                finally
                {
                    myConnection.Close();
                }

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore",
                    System.Windows.MessageBoxButton.OK
                    , System.Windows.MessageBoxImage.Exclamation,
                    System.Windows.TextAlignment.Center);
            }


            return result;
        }
    }
}
