/*
 * Reads, looks up, clears and fills the MV2J_AZIENDE_TONNO_ROSSO table of the SQL Server Compact
 * database whose connection string is App.GB.connstr. Each method opens its own connection and
 * runs one statement. Any exception is shown in an error dialog and not thrown, so on failure
 * callers get an empty DataSet, an empty name, a true flag from delete, or nothing from insert.
 * delete removes every row at once, and insert adds one row per call.
 */
using System;
using System.Data.SqlServerCe;
using System.Windows;

namespace elneTo.dataLayer
{
    class DL_MV2J_AZIENDE_TONNO_ROSSO
    {
        /// <summary>
        /// Holds one row as plain strings, the same three values that insert writes.
        /// </summary>
        public class ListaDB
        {
            public string anno { get; set; }
            public string iccat { get; set; }
            public string nome { get; set; }
        }

        /// <summary>
        /// Returns every row and column in a DataSet table named MV2J_AZIENDE_TONNO_ROSSO. After a
        /// shown error the DataSet may hold no tables, so callers should check Tables.Count before
        /// indexing it.
        /// </summary>
        public System.Data.DataSet select()
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            
            try
            {
                SqlCeConnection cn = new System.Data.SqlServerCe.SqlCeConnection(App.GB.connstr);
                elneTo.core.sqlString sql = new elneTo.core.sqlString();
                string selectCommand = @"SELECT * FROM[MV2J_AZIENDE_TONNO_ROSSO]";

                SqlCeCommand comm = new SqlCeCommand(selectCommand, cn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                // The connection is opened explicitly, so the adapter leaves it open after Fill
                // and the Close below is what releases it.
                cn.Open();
                da.SelectCommand = comm;
                da.Fill(ds, "MV2J_AZIENDE_TONNO_ROSSO");
                cn.Close();
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message.ToString(), "Select MV2J_AZIENDE_TONNO_ROSSO",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }

            return ds;
        }

        /// <summary>
        /// Returns the nome of the first row whose iccat and anno both equal the arguments, which
        /// are passed as parameters and not spliced into the SQL. With no match, or after a shown
        /// error, the result is the empty string, so the return value alone cannot tell the two
        /// cases apart.
        /// </summary>
        public string selectNome(string iccat, string anno)
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            string nome = "";
            
            SqlCeConnection cn = null;
            
            try
            {
                cn = new System.Data.SqlServerCe.SqlCeConnection(App.GB.connstr);
                elneTo.core.sqlString sql = new elneTo.core.sqlString();
                string selectCommand = @"SELECT nome FROM MV2J_AZIENDE_TONNO_ROSSO WHERE iccat=@iccat and anno=@anno";

                SqlCeCommand comm = new SqlCeCommand(selectCommand, cn);
                comm.Parameters.AddWithValue("@iccat", iccat);
                comm.Parameters.AddWithValue("@anno", anno);
                
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cn.Open();
                da.SelectCommand = comm;
                // The result is read back by position through Tables[0], not by the name passed to
                // Fill.
                da.Fill(ds, "MV2J_RIMORCHIATORI");

                // Both checks guard the index below. For example, iccat "A" with anno "2020" and
                // no such row gives a table with zero rows, and nome stays the empty string.
                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        // ToString turns a DBNull nome into an empty string, so a null name looks
                        // the same as a missing row.
                        nome = ds.Tables[0].Rows[0]["nome"].ToString();
                    }
                }
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message.ToString(), "SelectNome MV2J_AZIENDE_TONNO_ROSSO",
                       MessageBoxButton.OK,
                       MessageBoxImage.Error);
            }
            finally
            {
                // Closing in finally releases the connection whether Fill succeeded or threw; cn
                // is still null only if the constructor itself failed.
                if (cn != null) cn.Close();
            }

            return nome;

        }

        /// <summary>
        /// Removes all rows with no filter. The flag is true only when an exception was caught and
        /// shown, and false once the command has run, so a true result means the old rows may still
        /// be there.
        /// </summary>
        public bool delete()
        {
            try
            {
                SqlCeConnection cn = new System.Data.SqlServerCe.SqlCeConnection(App.GB.connstr);
                string deleteCommand = @"DELETE FROM MV2J_AZIENDE_TONNO_ROSSO";

                SqlCeCommand comm = new SqlCeCommand(deleteCommand, cn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cn.Open();
                comm.ExecuteNonQuery();
                cn.Close();
            }
            catch (Exception e)
            {

                MessageBoxEx.Show(e.Message.ToString(), "Delete MV2J_AZIENDE_TONNO_ROSSO",
                       MessageBoxButton.OK,
                       MessageBoxImage.Error);
                return true;
            }

            return false;

        }

        /// <summary>
        /// Adds one row from the three strings through parameters. Failures are shown and
        /// swallowed, so the caller gets no signal that the row was not written.
        /// </summary>
        public void insert(string anno, string iccat, string nome)
        {

            try
            {
                SqlCeConnection cn = new System.Data.SqlServerCe.SqlCeConnection(App.GB.connstr);
                elneTo.core.sqlString sql = new elneTo.core.sqlString();
                // No adapter is involved here, so the connection must be open before
                // ExecuteNonQuery runs.
                cn.Open();
                SqlCeCommand comm = new SqlCeCommand("INSERT INTO[MV2J_AZIENDE_TONNO_ROSSO] ([anno],[iccat],[nome]) VALUES (@anno, @iccat, @nome);", cn);
                comm.Parameters.AddWithValue("@anno", anno);
                comm.Parameters.AddWithValue("@iccat", iccat);
                comm.Parameters.AddWithValue("@nome", nome);
                comm.ExecuteNonQuery();
                cn.Close();
            }
            catch (Exception e)
            {

                MessageBoxEx.Show(e.Message.ToString(), "Inserisci MV2J_AZIENDE_TONNO_ROSSO",
                       MessageBoxButton.OK,
                       MessageBoxImage.Error);
            }

        }


    }
}
