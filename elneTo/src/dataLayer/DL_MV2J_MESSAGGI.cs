/*
 * Stores and reads messages in the MV2J_MESSAGGI table of a SQL Server Compact database. Each
 * message has an id, a message date, a received date, a title, a body and a letto flag, all
 * handled as strings. Each method creates its own connection from App.GB.connstr, runs one
 * parameterised statement and closes the connection, so calls are independent and need no set
 * order. Lookups by id and by letto return a DataSet for the caller to inspect, while selectMaxID
 * and selectCorpo return a single string, with "" for no result. Every exception is shown in a
 * MessageBoxEx with a numbered title and is not rethrown.
 */
using elneTo.core;
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;

namespace elneTo.dataLayer
{
    class DL_MV2J_MESSAGGI
    {
        /// <summary>
        /// Row shape for a message, with one string property per column of the table.
        /// </summary>
        public class ListaDB
        {
            public string id_messaggio { get; set; }
            public string data_messaggio { get; set; }
            public string data_ricevuto { get; set; }
            public string titolo { get; set; }
            public string corpo { get; set; }
            public string letto { get; set; }
        }

        /// <summary>
        /// Loads every message into a table named MV2J_MESSAGGI, highest id_messaggio first; on
        /// error the returned DataSet may hold no tables.
        /// </summary>
        public DataSet select()
        {
            DataSet recordset = new DataSet();

            try 
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString stringa = new sqlString();
                string select_command = "SELECT * FROM MV2J_MESSAGGI ORDER BY ID_MESSAGGIO DESC";
                SqlCeCommand command = new SqlCeCommand(select_command, conn);
                SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();
                conn.Open();
                dataAdapter.SelectCommand = command;
                dataAdapter.Fill(recordset, "MV2J_MESSAGGI");
                conn.Close();
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Lettura MV2J_MESSAGGI #1",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return recordset;
        }

        /// <summary>
        /// Returns a DataSet holding only the id column for rows that match id, so it works as an
        /// existence check: zero rows in Tables[0] means no message with that id is stored.
        /// </summary>
        public DataSet selectID(string id)
        {
            DataSet recordset = new DataSet();
            SqlCeConnection conn=null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString stringa = new sqlString();
                string select_command = "SELECT id_messaggio FROM MV2J_MESSAGGI WHERE id_messaggio=@ID";
                SqlCeCommand command = new SqlCeCommand(select_command, conn);
                command.Parameters.AddWithValue("@ID", id);
                SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();
                conn.Open();
                dataAdapter.SelectCommand = command;
                dataAdapter.Fill(recordset, "MV2J_MESSAGGI");
                conn.Close();
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Lettura MV2J_MESSAGGI #2",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
            return recordset;
        }

        /// <summary>
        /// Returns the largest id_messaggio as text. MAX yields one unnamed column, which is why
        /// the code reads index 0 instead of a column name.
        /// </summary>
        public string selectMaxID()
        {
            DataSet recordset = new DataSet();
            SqlCeConnection conn=null;
            string valore = "";
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString stringa = new sqlString();
                string select_command = "SELECT MAX(id_messaggio) FROM MV2J_MESSAGGI";
                SqlCeCommand command = new SqlCeCommand(select_command, conn);
                SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();
                conn.Open();
                dataAdapter.SelectCommand = command;
                dataAdapter.Fill(recordset, "MV2J_MESSAGGI");
                // On an empty table MAX still returns one row holding NULL, which ToString turns
                // into "", the same result as an error.
                if (recordset.Tables.Count != 0)
                {
                    if (recordset.Tables[0].Rows.Count != 0)
                    {
                        valore = recordset.Tables[0].Rows[0][0].ToString();
                    }
                }
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Lettura MV2J_MESSAGGI #3",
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
        /// Returns the corpo of the message with the given id. It returns "" when no message
        /// matches, when the body is NULL or when the query fails.
        /// </summary>
        public string selectCorpo(string id)
        {
            DataSet recordset = new DataSet();
            string valore = "";
            SqlCeConnection conn=null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString stringa = new sqlString();
                string select_command = "SELECT corpo FROM MV2J_MESSAGGI WHERE id_messaggio=@ID";
                SqlCeCommand command = new SqlCeCommand(select_command, conn);
                command.Parameters.AddWithValue("@ID", id);
                SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();
                conn.Open();
                dataAdapter.SelectCommand = command;
                dataAdapter.Fill(recordset, "MV2J_MESSAGGI");
                if (recordset.Tables.Count != 0)
                {
                    if (recordset.Tables[0].Rows.Count != 0)
                    {
                        valore = recordset.Tables[0].Rows[0]["corpo"].ToString();
                    }
                }
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Lettura MV2J_MESSAGGI #4",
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
        /// Returns, in a DataSet, the ids of the messages whose letto column equals the given
        /// value.
        /// </summary>
        public DataSet selectLetti(string letto)
        {
            DataSet recordset = new DataSet();
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString stringa = new sqlString();
                string select_command = "SELECT id_messaggio FROM MV2J_MESSAGGI WHERE letto=@letto";
                SqlCeCommand command = new SqlCeCommand(select_command, conn);
                command.Parameters.AddWithValue("@letto", letto);
                SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();
                conn.Open();
                dataAdapter.SelectCommand = command;
                dataAdapter.Fill(recordset, "MV2J_MESSAGGI");
                conn.Close();
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Lettura MV2J_MESSAGGI #5",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
            return recordset;
        }

        /// <summary>
        /// Sets only data_ricevuto and letto and leaves the message date, title and body unchanged.
        /// An id with no row changes nothing and reports nothing.
        /// </summary>
        public void updateLetto(string id_messaggio, string data_ricevuto, string letto)
        {
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString stringa = new sqlString();
                conn.Open();
                string select_command = "UPDATE[MV2J_MESSAGGI] SET[data_ricevuto] = @data_ricevuto, [letto] = @letto WHERE[id_messaggio] = @id_messaggio;";
                SqlCeCommand cmd2 = new SqlCeCommand(select_command, conn);
                cmd2.Parameters.AddWithValue("@id_messaggio", id_messaggio);
                cmd2.Parameters.AddWithValue("@data_ricevuto", data_ricevuto);
                cmd2.Parameters.AddWithValue("@letto", letto);
                cmd2.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Update MV2J_MESSAGGI #6",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Overwrites every column except id_messaggio for the message with that id. When no row
        /// has the id, zero rows are affected and no row is added, so new messages must go through
        /// insert.
        /// </summary>
        public void update(string id_messaggio, string data_messaggio, string data_ricevuto, string titolo, string corpo, string letto)
        {
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString stringa = new sqlString();
                conn.Open();
                string select_command = @"UPDATE[MV2J_MESSAGGI] SET [data_messaggio] = @data_messaggio, [data_ricevuto] = @data_ricevuto, [titolo] = @titolo, [corpo] = @corpo, [letto] = @letto where id_messaggio = @id_messaggio";
                SqlCeCommand cmd = new SqlCeCommand(select_command, conn);

                    cmd.Parameters.AddWithValue("@id_messaggio", id_messaggio);
                    cmd.Parameters.AddWithValue("@data_messaggio", data_messaggio);
                    cmd.Parameters.AddWithValue("@data_ricevuto", data_ricevuto);
                    cmd.Parameters.AddWithValue("@titolo", titolo);
                    cmd.Parameters.AddWithValue("@corpo", corpo);
                    cmd.Parameters.AddWithValue("@letto", letto);

                cmd.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Update MV2J_MESSAGGI #7",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Adds a new message with all six values, id included, bound as string parameters.
        /// Failures are shown in the message box and the caller is not told.
        /// </summary>
        public void insert(string id_messaggio, string data_messaggio, string data_ricevuto, string titolo, string corpo, string letto)
        {
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString stringa = new sqlString();
                conn.Open();
                string select_command = @"INSERT INTO[MV2J_MESSAGGI] ([id_messaggio],[data_messaggio],[data_ricevuto],[titolo],[corpo],[letto]) VALUES (@id_messaggio, @data_messaggio, @data_ricevuto, @titolo, @corpo, @letto);";
                SqlCeCommand cmd = new SqlCeCommand(select_command, conn);

                    cmd.Parameters.AddWithValue("@id_messaggio", id_messaggio);
                    cmd.Parameters.AddWithValue("@data_messaggio", data_messaggio);
                    cmd.Parameters.AddWithValue("@data_ricevuto", data_ricevuto);
                    cmd.Parameters.AddWithValue("@titolo", titolo);
                    cmd.Parameters.AddWithValue("@corpo", corpo);
                    cmd.Parameters.AddWithValue("@letto", letto);

                cmd.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Inserisci MV2J_MESSAGGI #8",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
