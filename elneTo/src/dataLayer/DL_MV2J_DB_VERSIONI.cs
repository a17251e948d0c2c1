/*
 * Reads and writes the MV2J_DB_VERSIONI table of a SQL Server Compact database, which keeps a
 * VERSIONE number and an AGGIORNAMENTO text for each IDDB key. Every method opens its own
 * connection from App.GB.connstr, runs one parameterised statement and closes the connection, so
 * calls share no state. Errors are not passed on: each method shows the exception message in a
 * MessageBoxEx titled with the method and table, then returns an empty DataSet, an empty string or
 * nothing. updateAggiornare combines selectID and insert so that it can be called for a key whose
 * row does not exist yet.
 */
using elneTo.core;
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;

namespace elneTo.dataLayer
{
    class DL_MV2J_DB_VERSIONI
    {
        /// <summary>
        /// Row shape for the table, with one property per column: iddb for IDDB, versione for
        /// VERSIONE and aggiornare for AGGIORNAMENTO.
        /// </summary>
        public class ListaDB
        {
            public string iddb { get; set; }
            public int versione { get; set; }
            public string aggiornare { get; set; }
        }

        /// <summary>
        /// Loads every row into a table named MV2J_DB_VERSIONI inside the returned DataSet. If
        /// opening or filling fails, the message box is shown and the DataSet may come back without
        /// tables, so callers should check Tables.Count before indexing.
        /// </summary>
        public DataSet select()
        {
            DataSet recordset = new DataSet();

            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString stringa = new sqlString();
                string select_command = "SELECT * FROM[MV2J_DB_VERSIONI]";
                SqlCeCommand command = new SqlCeCommand(select_command, conn);
                SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();
                conn.Open();
                dataAdapter.SelectCommand = command;
                dataAdapter.Fill(recordset, "MV2J_DB_VERSIONI");
                conn.Close();
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "select MV2J_DB_VERSIONI",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return recordset;
        }


        /// <summary>
        /// Returns the IDDB of the first matching row, which is the id itself, or "" when no row
        /// matches or the query fails. updateAggiornare reads "" as "row missing".
        /// </summary>
        public string selectID(string id)
        {
            DataSet recordset = new DataSet();
            string valore = "";
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString stringa = new sqlString();
                string select_command = "SELECT IDDB FROM MV2J_DB_VERSIONI WHERE IDDB=@ID";
                SqlCeCommand command = new SqlCeCommand(select_command, conn);
                command.Parameters.AddWithValue("@ID", id);

                SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();

                conn.Open();
                dataAdapter.SelectCommand = command;
                dataAdapter.Fill(recordset, "MV2J_DB_VERSIONI");
                // Both checks guard the indexer. A fill with no matching rows leaves Rows.Count at
                // zero, and valore keeps its "" default.
                if (recordset.Tables.Count != 0)
                {
                    if (recordset.Tables[0].Rows.Count != 0)
                    {
                        valore = recordset.Tables[0].Rows[0]["IDDB"].ToString();
                    }
                }
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "selectID MV2J_DB_VERSIONI",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                // Runs on success and on failure; conn is still null only if the constructor
                // threw.
                if (conn != null)
                    conn.Close();
            }
            return valore;
        }

        /// <summary>
        /// Returns AGGIORNAMENTO for the key as text. It returns "" when the key is missing, when
        /// the column is NULL (DBNull.ToString gives "") or when the query fails, so the caller
        /// cannot tell these three cases apart.
        /// </summary>
        public string selectAggiornamento(string id)
        {
            DataSet recordset = new DataSet();
            string valore = "";
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString stringa = new sqlString();
                string select_command = "SELECT AGGIORNAMENTO FROM MV2J_DB_VERSIONI WHERE IDDB=@ID";
                SqlCeCommand command = new SqlCeCommand(select_command, conn);
                command.Parameters.AddWithValue("@ID", id);

                SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();

                conn.Open();
                dataAdapter.SelectCommand = command;
                dataAdapter.Fill(recordset, "MV2J_DB_VERSIONI");
                if (recordset.Tables.Count != 0)
                {
                    if (recordset.Tables[0].Rows.Count != 0)
                    {
                        valore = recordset.Tables[0].Rows[0]["AGGIORNAMENTO"].ToString();
                    }
                }
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "selectVersione MV2J_DB_AGGIORNAMENTO",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
            return valore;
        }

        /// <summary>
        /// Returns VERSIONE as a string; for example, a stored 3 gives "3". Callers must parse it
        /// and handle "" for a missing key or an error.
        /// </summary>
        public string selectVersione(string id)
        {

            DataSet recordset = new DataSet();
            string valore = "";
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString stringa = new sqlString();
                string select_command = "SELECT VERSIONE FROM MV2J_DB_VERSIONI WHERE IDDB=@ID";
                SqlCeCommand command = new SqlCeCommand(select_command, conn);
                command.Parameters.AddWithValue("@ID", id);

                SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();

                conn.Open();
                dataAdapter.SelectCommand = command;
                dataAdapter.Fill(recordset, "MV2J_DB_VERSIONI");
                if (recordset.Tables.Count != 0)
                {
                    if (recordset.Tables[0].Rows.Count != 0)
                    {
                        valore = recordset.Tables[0].Rows[0]["VERSIONE"].ToString();
                    }
                }
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "selectVersione MV2J_DB_VERSIONI",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
            return valore;
        }

        /// <summary>
        /// Overwrites VERSIONE and AGGIORNAMENTO of the row with the given IDDB. When no row
        /// matches, zero rows are affected, the count is discarded and no message appears, so
        /// update never creates a row.
        /// </summary>
        public void update(string iddb, int versione, string aggiornare)
        {
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString stringa = new sqlString();

                conn.Open();
                string select_command = @"UPDATE[MV2J_DB_VERSIONI] SET[VERSIONE] = @VERSIONE, [AGGIORNAMENTO] = @AGGIORNAMENTO WHERE[IDDB] = @IDDB;";
                SqlCeCommand cmd = new SqlCeCommand(select_command, conn);

                cmd.Parameters.AddWithValue("@IDDB", iddb);
                cmd.Parameters.AddWithValue("@VERSIONE", versione);
                cmd.Parameters.AddWithValue("@AGGIORNAMENTO", aggiornare);

                cmd.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "update MV2J_DB_VERSIONI",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public void updateAggiornare(string iddb, string aggiornare)
        {
            try
            {

                // An empty selectID result means there is no row, so one is inserted with VERSIONE
                // 0 and AGGIORNAMENTO "False" before the update. Example: with key "K" absent and
                // aggiornare "True", the insert gives (K, 0, False) and the update turns it into
                // (K, 0, True). selectID also returns "" after showing its own error, so a failed
                // lookup leads to an insert attempt too.
                if (string.IsNullOrEmpty(selectID(iddb)))
                    insert(iddb, 0, "False");

                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString stringa = new sqlString();

                // Opens a fresh connection after insert has closed its own, so the update finds
                // the inserted row.
                conn.Open();
                string select_command = @"UPDATE[MV2J_DB_VERSIONI] SET[AGGIORNAMENTO] = @AGGIORNAMENTO WHERE[IDDB] = @IDDB;";
                SqlCeCommand cmd = new SqlCeCommand(select_command, conn);

                cmd.Parameters.AddWithValue("@IDDB", iddb);
                cmd.Parameters.AddWithValue("@AGGIORNAMENTO", aggiornare);

                cmd.ExecuteNonQuery();
                conn.Close();

            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "updateAggiornare MV2J_DB_VERSIONI",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }


        /// <summary>
        /// Adds one row with the three values. If the statement throws, the message box is shown
        /// and the caller gets no signal that nothing was written.
        /// </summary>
        public void insert(string iddb, int versione, string aggiornare)
        {
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString stringa = new sqlString();

                conn.Open();

                string select_command = @"INSERT INTO[MV2J_DB_VERSIONI] ([IDDB],[VERSIONE],[AGGIORNAMENTO]) VALUES (@IDDB, @VERSIONE, @AGGIORNAMENTO);";
                SqlCeCommand cmd = new SqlCeCommand(select_command, conn);

                cmd.Parameters.AddWithValue("@IDDB", iddb);
                cmd.Parameters.AddWithValue("@VERSIONE", versione);
                cmd.Parameters.AddWithValue("@AGGIORNAMENTO", aggiornare);

                cmd.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "insert MV2J_DB_VERSIONI",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
