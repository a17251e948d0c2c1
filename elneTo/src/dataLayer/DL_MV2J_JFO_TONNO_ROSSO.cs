/*
 * Serves the MV2J_JFO_TONNO_ROSSO table of the SQL Server Compact database at App.GB.connstr, and
 * also returns the full contents of MV2J_RIMORCHIATORI and MV2J_AZIENDE_TONNO_ROSSO. Every method
 * opens a fresh connection, runs one statement and catches every exception, showing its message in
 * an error dialog, so failures come back as empty results and are not thrown. selectNome is the
 * only filtered lookup: it finds a name by iccat, anno and one identifier that is matched against
 * two columns. delete empties only MV2J_JFO_TONNO_ROSSO, and insert adds one row per call.
 */
using System;
using System.Data.SqlServerCe;
using System.Windows;

namespace elneTo.dataLayer
{
    class DL_MV2J_JFO_TONNO_ROSSO
    {
        /// <summary>
        /// Holds one row's values as strings.
        /// </summary>
        public class ListaDB
        {
            public string anno { get; set; }
            public string iccat { get; set; }
            public string id_radio { get; set; }
            public string nome { get; set; }
            public string num_ue { get; set; }
            public string numero_JFO { get; set; }
            public string matricola { get; set; }
        }

        /// <summary>
        /// Returns all rows of MV2J_JFO_TONNO_ROSSO in a DataSet table of that name. After a shown
        /// error the DataSet may have no tables, so callers should check Tables.Count before
        /// indexing it.
        /// </summary>
        public System.Data.DataSet select()
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            
            try
            {
                SqlCeConnection cn = new System.Data.SqlServerCe.SqlCeConnection(App.GB.connstr);
                elneTo.core.sqlString sql = new elneTo.core.sqlString();
                string selectCommand = @"SELECT * FROM MV2J_JFO_TONNO_ROSSO";

                SqlCeCommand comm = new SqlCeCommand(selectCommand, cn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                // Because the connection is already open, Fill leaves it open and the explicit
                // Close releases it.
                cn.Open();
                da.SelectCommand = comm;
                da.Fill(ds, "MV2J_JFO_TONNO_ROSSO");
                cn.Close();
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message.ToString(), "Select MV2J_JFO_TONNO_ROSSO",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }

            return ds;
        }

        /// <summary>
        /// Reads every row of MV2J_RIMORCHIATORI, the table DL_MV2J_RIMORCHIATORI writes, into a
        /// DataSet table of the same name. Errors are handled the same way as in select.
        /// </summary>
        public System.Data.DataSet selectRimorchiatori()
        {
            System.Data.DataSet ds = new System.Data.DataSet();

            try
            {
                SqlCeConnection cn = new System.Data.SqlServerCe.SqlCeConnection(App.GB.connstr);
                elneTo.core.sqlString sql = new elneTo.core.sqlString();
                string selectCommand = @"SELECT * FROM MV2J_RIMORCHIATORI";

                SqlCeCommand comm = new SqlCeCommand(selectCommand, cn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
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
        /// Same pattern for MV2J_AZIENDE_TONNO_ROSSO. The result has the same table name and
        /// contents as DL_MV2J_AZIENDE_TONNO_ROSSO.select returns.
        /// </summary>
        public System.Data.DataSet selectAziende()
        {
            System.Data.DataSet ds = new System.Data.DataSet();

            try
            {
                SqlCeConnection cn = new System.Data.SqlServerCe.SqlCeConnection(App.GB.connstr);
                elneTo.core.sqlString sql = new elneTo.core.sqlString();
                string selectCommand = @"SELECT * FROM MV2J_AZIENDE_TONNO_ROSSO";

                SqlCeCommand comm = new SqlCeCommand(selectCommand, cn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cn.Open();
                da.SelectCommand = comm;
                da.Fill(ds, "MV2J_AZIENDE_TONNO_ROSSO");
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
        /// Looks up nome by iccat and anno plus one identifier, matricola, which may equal either
        /// the row's id_radio or its numero_JFO. For example, iccat "IT1", anno "2019" and
        /// matricola "R7" match a row whose id_radio is "R7" even if its numero_JFO differs. Only
        /// the first matching row is read, and no match or a shown error yields the empty string.
        /// </summary>
        public string selectNome(string iccat, string anno, string matricola)
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            string nome = "";
            
            SqlCeConnection cn = null;
            
            try
            {
                cn = new System.Data.SqlServerCe.SqlCeConnection(App.GB.connstr);
                elneTo.core.sqlString sql = new elneTo.core.sqlString();
                // The OR is in brackets so that the iccat and anno filters apply to both
                // alternatives. Without them AND binds first, and a numero_JFO match alone would
                // ignore iccat and anno.
                string selectCommand = @"SELECT nome FROM MV2J_JFO_TONNO_ROSSO WHERE iccat=@iccat and anno=@anno and (id_radio=@id_radio or numero_JFO=@numero_JFO)";

                SqlCeCommand comm = new SqlCeCommand(selectCommand, cn);
                comm.Parameters.AddWithValue("@iccat", iccat);
                comm.Parameters.AddWithValue("@anno", anno);
                // The text names two distinct parameters, so both must be supplied even though
                // they carry the same string.
                comm.Parameters.AddWithValue("@id_radio", matricola);
                comm.Parameters.AddWithValue("@numero_JFO", matricola);
                
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cn.Open();
                da.SelectCommand = comm;
                da.Fill(ds, "MV2J_JFO_TONNO_ROSSO");

                // Guards the index below. A missing table or zero rows leaves nome as the empty
                // string, and a DBNull nome also becomes empty through ToString.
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
                MessageBoxEx.Show(e.Message.ToString(), "SelectNome MV2J_JFO_TONNO_ROSSO",
                       MessageBoxButton.OK,
                       MessageBoxImage.Error);
            }
            finally
            {
                // Runs on success and on error; cn is null only if the constructor failed, which
                // would leave nothing to close.
                if (cn != null) cn.Close();
            }

            return nome;

        }

        /// <summary>
        /// Empties only MV2J_JFO_TONNO_ROSSO; the other two tables this class reads are untouched.
        /// Returns true only when an exception was caught, and false after the command ran.
        /// </summary>
        public bool delete()
        {
            try
            {
                SqlCeConnection cn = new System.Data.SqlServerCe.SqlCeConnection(App.GB.connstr);
                string deleteCommand = @"DELETE FROM MV2J_JFO_TONNO_ROSSO";

                SqlCeCommand comm = new SqlCeCommand(deleteCommand, cn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cn.Open();
                comm.ExecuteNonQuery();
                cn.Close();
            }
            catch (Exception e)
            {

                MessageBoxEx.Show(e.Message.ToString(), "Delete MV2J_JFO_TONNO_ROSSO",
                       MessageBoxButton.OK,
                       MessageBoxImage.Error);
                return true;
            }

            return false;

        }

        /// <summary>
        /// Writes one row from six strings through parameters. Errors are shown and swallowed and
        /// the method returns nothing, so callers cannot detect a failed insert.
        /// </summary>
        public void insert(string anno, string iccat, string id_radio, string nome, string numero_JFO, string num_UE)
        {

            try
            {
                SqlCeConnection cn = new System.Data.SqlServerCe.SqlCeConnection(App.GB.connstr);
                elneTo.core.sqlString sql = new elneTo.core.sqlString();
                cn.Open();
                SqlCeCommand comm = new SqlCeCommand("INSERT INTO[MV2J_JFO_TONNO_ROSSO] ([anno],[iccat],[id_radio],[nome],[numero_JFO],[num_UE]) VALUES (@anno, @iccat, @id_radio, @nome, @numero_JFO, @num_UE);", cn);
                comm.Parameters.AddWithValue("@anno", anno);
                comm.Parameters.AddWithValue("@iccat", iccat);
                comm.Parameters.AddWithValue("@id_radio", id_radio);
                comm.Parameters.AddWithValue("@nome", nome);
                comm.Parameters.AddWithValue("@num_UE", num_UE);
                comm.Parameters.AddWithValue("@numero_JFO", numero_JFO);
                comm.ExecuteNonQuery();
                cn.Close();
            }
            catch (Exception e)
            {

                MessageBoxEx.Show(e.Message.ToString(), "Inserisci MV2J_JFO_TONNO_ROSSO",
                       MessageBoxButton.OK,
                       MessageBoxImage.Error);
            }

        }


    }
}
