/*
 * Keeps the MV2J_RIMORCHIATORI table of the SQL Server Compact database at App.GB.connstr. select
 * returns all rows, selectNome finds one name by iccat, anno and matricola, delete empties the
 * table and insert adds one row. Each call opens its own connection for a single statement and
 * turns exceptions into an error dialog. Callers therefore see empty results, a true flag from
 * delete, or silence from insert, never an exception.
 */
using System;
using System.Data.SqlServerCe;
using System.Windows;

namespace elneTo.dataLayer
{
    class DL_MV2J_RIMORCHIATORI
    {
        /// <summary>
        /// Holds one row as strings, the same four values that insert writes.
        /// </summary>
        public class ListaDB
        {
            public string anno { get; set; }
            public string iccat { get; set; }
            public string matricola { get; set; }
            public string nome { get; set; }
        }

        /// <summary>
        /// Returns every row in a DataSet table named MV2J_RIMORCHIATORI. After a shown error the
        /// DataSet may hold no tables.
        /// </summary>
        public System.Data.DataSet select()
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            
            try
            {
                SqlCeConnection cn = new System.Data.SqlServerCe.SqlCeConnection(App.GB.connstr);
                elneTo.core.sqlString sql = new elneTo.core.sqlString();
                string selectCommand = @"SELECT * FROM[MV2J_RIMORCHIATORI]";

                SqlCeCommand comm = new SqlCeCommand(selectCommand, cn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                // Opening first means Fill keeps the connection open, and the Close after it is
                // what releases it.
                cn.Open();
                da.SelectCommand = comm;
                da.Fill(ds, "MV2J_RIMORCHIATORI");
                cn.Close();
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message.ToString(), "Select MV2J_RIMORCHIATORI",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }

            return ds;
        }

        /// <summary>
        /// All three filters must match exactly. For example, iccat "A", anno "2021" and matricola
        /// "M1" find only a row holding those three values. Only the first row is read, so
        /// duplicates with different names return whichever row the query yields first. No match or
        /// a shown error returns the empty string.
        /// </summary>
        public string selectNome(string iccat, string anno, string matricola)
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            string nome = "";
            
            SqlCeConnection cn=null;
            
            try
            {
                cn = new System.Data.SqlServerCe.SqlCeConnection(App.GB.connstr);
                elneTo.core.sqlString sql = new elneTo.core.sqlString();
                string selectCommand = @"SELECT nome FROM MV2J_RIMORCHIATORI WHERE iccat=@iccat and anno=@anno and matricola=@matricola";

                SqlCeCommand comm = new SqlCeCommand(selectCommand, cn);
                comm.Parameters.AddWithValue("@iccat", iccat);
                comm.Parameters.AddWithValue("@anno", anno);
                comm.Parameters.AddWithValue("@matricola", matricola);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cn.Open();
                da.SelectCommand = comm;
                da.Fill(ds, "MV2J_RIMORCHIATORI");

                // Guards the index below. A missing table or zero rows leaves nome empty, and a
                // DBNull nome also becomes empty through ToString.
                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        nome = ds.Tables[0].Rows[0]["nome"].ToString();
                    }
                }
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message.ToString(), "SelectNome MV2J_RIMORCHIATORI",
                       MessageBoxButton.OK,
                       MessageBoxImage.Error);
            }
            finally
            {
                // Closing here covers both the success path and the catch; cn is null only if
                // construction failed.
                if (cn !=null) cn.Close();
            }
            
            return nome;

        }

        /// <summary>
        /// Deletes every row with no filter. The flag is true only when an exception was caught and
        /// shown, and false once the command has run.
        /// </summary>
        public bool delete()
        {
            try
            {
                SqlCeConnection cn = new System.Data.SqlServerCe.SqlCeConnection(App.GB.connstr);
                string deleteCommand = @"DELETE FROM MV2J_RIMORCHIATORI";

                SqlCeCommand comm = new SqlCeCommand(deleteCommand, cn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cn.Open();
                comm.ExecuteNonQuery();
                cn.Close();
            }
            catch (Exception e)
            {

                MessageBoxEx.Show(e.Message.ToString(), "Delete MV2J_RIMORCHIATORI",
                       MessageBoxButton.OK,
                       MessageBoxImage.Error);
                return true;
            }

            return false;

        }

        /// <summary>
        /// Adds one row from the four strings through parameters. AddWithValue types each parameter
        /// from its string argument. Errors are shown and swallowed, so nothing tells the caller
        /// that the insert failed.
        /// </summary>
        public void insert(string anno, string iccat, string matricola, string nome)
        {

            try
            {
                SqlCeConnection cn = new System.Data.SqlServerCe.SqlCeConnection(App.GB.connstr);
                elneTo.core.sqlString sql = new elneTo.core.sqlString();
                // The command runs directly with no adapter, so the connection must be opened
                // before ExecuteNonQuery.
                cn.Open();
                SqlCeCommand comm = new SqlCeCommand("INSERT INTO[MV2J_RIMORCHIATORI] ([anno],[iccat],[matricola],[nome]) VALUES (@anno, @iccat, @matricola, @nome);", cn);
                comm.Parameters.AddWithValue("@anno", anno);
                comm.Parameters.AddWithValue("@iccat", iccat);
                comm.Parameters.AddWithValue("@matricola", matricola);
                comm.Parameters.AddWithValue("@nome", nome);
                comm.ExecuteNonQuery();
                cn.Close();
            }
            catch (Exception e)
            {

                MessageBoxEx.Show(e.Message.ToString(), "Inserisci MV2J_RIMORCHIATORI",
                       MessageBoxButton.OK,
                       MessageBoxImage.Error);
            }

        }


    }
}
