/*
 * Accesses the MV2J_FCPVIVO table of a SQL Server Compact database, whose rows pair a stato,
 * specie and presentazione combination with a fattore_conversione value. Both lookups and update
 * address rows by that same three-column equality match. Each call opens, uses and closes its own
 * connection built from App.GB.connstr. Failures are caught and shown in a MessageBoxEx; the
 * lookups then return an empty DataSet or "", and delete reports the failure through its bool
 * result.
 */
using elneTo.core;
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;

namespace elneTo.dataLayer
{
    class DL_MV2J_FCPVIVO
    {
        /// <summary>
        /// Row shape with one property per column; fattore_conversione is a float here, while
        /// update and insert take it as a string.
        /// </summary>
        public class ListaDB
        {
            public string stato { get; set; }
            public string specie { get; set; }
            public string presentazione { get; set; }
            public float fattore_conversione { get; set; }
        }

        /// <summary>
        /// Loads all rows into a table named MV2J_FCPVIVO; on error the returned DataSet may hold
        /// no tables.
        /// </summary>
        public DataSet select()
        {
            DataSet recordset = new DataSet();

            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString stringa = new sqlString();
                string select_command = "SELECT * FROM[MV2J_FCPVIVO]";
                SqlCeCommand command = new SqlCeCommand(select_command, conn);
                SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();
                conn.Open();
                dataAdapter.SelectCommand = command;
                dataAdapter.Fill(recordset, "MV2J_FCPVIVO");
                conn.Close();
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Select MV2J_FCPVIVO",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return recordset;
        }

        /// <summary>
        /// Checks whether a combination exists. It returns the stored stato when a row matches all
        /// three values, and "" otherwise or on error. A different value in any one of the three
        /// columns is enough to give "".
        /// </summary>
        public string selectStato(string stato, string specie, string presentazione)
        {
            DataSet recordset = new DataSet();
            string valore = "";
            SqlCeConnection conn=null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString stringa = new sqlString();
                string select_command = "SELECT stato FROM MV2J_FCPVIVO WHERE stato=@STATO and specie=@SPECIE and presentazione=@PRESENTAZIONE";
                SqlCeCommand command = new SqlCeCommand(select_command, conn);
                command.Parameters.AddWithValue("@STATO", stato);
                command.Parameters.AddWithValue("@SPECIE", specie);
                command.Parameters.AddWithValue("@PRESENTAZIONE", presentazione);
                SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();

                conn.Open();
                dataAdapter.SelectCommand = command;
                dataAdapter.Fill(recordset, "MV2J_FCPVIVO");
                if (recordset.Tables.Count != 0)
                {
                    if (recordset.Tables[0].Rows.Count != 0)
                    {
                        valore = recordset.Tables[0].Rows[0]["stato"].ToString();
                    }
                }
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "SelectStato MV2J_FCPVIVO #2",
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
        /// Returns fattore_conversione of the first matching row as text. If the column holds a
        /// number, ToString formats it with the current culture, so 1.5 comes back as "1,5" under
        /// an Italian culture, and callers that parse it should use the same culture. "" means no
        /// row, a NULL value or an error.
        /// </summary>
        public string selectfattore(string stato, string specie, string presentazione)
        {
            DataSet recordset = new DataSet();
            string valore = "";
            SqlCeConnection conn=null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString stringa = new sqlString();

                string select_command = "SELECT fattore_conversione FROM MV2J_FCPVIVO WHERE stato=@STATO and specie=@SPECIE and presentazione=@PRESENTAZIONE";
                SqlCeCommand command = new SqlCeCommand(select_command, conn);
                command.Parameters.AddWithValue("@STATO", stato);
                command.Parameters.AddWithValue("@SPECIE", specie);
                command.Parameters.AddWithValue("@PRESENTAZIONE", presentazione);
                SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();

                conn.Open();
                dataAdapter.SelectCommand = command;
                dataAdapter.Fill(recordset, "MV2J_FCPVIVO");
                if (recordset.Tables.Count != 0)
                {
                    if (recordset.Tables[0].Rows.Count != 0)
                    {
                        valore = recordset.Tables[0].Rows[0]["fattore_conversione"].ToString();
                    }
                }
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "SelectStato MV2J_FCPVIVO #2",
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
        /// Removes every row of the table. The result is true when the statement threw, after the
        /// message box has been shown, and false when it completed.
        /// </summary>
        public bool delete()
        {
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                string select_command = "DELETE FROM MV2J_FCPVIVO";
                SqlCeCommand command = new SqlCeCommand(select_command, conn);
                SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();
                conn.Open();
                command.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Delete MV2J_FCPVIVO",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Changes only fattore_conversione of rows that match all three key columns; zero matched
        /// rows raise no error. The factor is bound as a string parameter, so converting it to the
        /// column's type is left to the database.
        /// </summary>
        public void update(string stato, string specie, string presentazione, string fattore_conversione)
        {
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString stringa = new sqlString();
                conn.Open();
                string select_command = "UPDATE[MV2J_FCPVIVO] SET[FATTORE_CONVERSIONE] = @FATTORE_CONVERSIONE WHERE [stato]= @STATO and [specie]= @SPECIE and [presentazione]=@PRESENTAZIONE;";
                SqlCeCommand cmd = new SqlCeCommand(select_command, conn);
                cmd.Parameters.AddWithValue("@STATO", stato);
                cmd.Parameters.AddWithValue("@SPECIE", specie);
                cmd.Parameters.AddWithValue("@PRESENTAZIONE", presentazione);
                cmd.Parameters.AddWithValue("@FATTORE_CONVERSIONE", fattore_conversione);
                cmd.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Update MV2J_FCPVIVO",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Adds a row with the given combination and factor, bound as a string as in update. Any
        /// failure is shown and then swallowed, so the caller cannot tell whether the row was
        /// written.
        /// </summary>
        public void insert(string stato, string specie, string presentazione, string fattore_conversione)
        {
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString stringa = new sqlString();

                conn.Open();

                string select_command = @"INSERT INTO[MV2J_FCPVIVO] ([stato],[specie],[presentazione],[fattore_conversione]) VALUES (@STATO, @SPECIE, @PRESENTAZIONE, @FATTORE_CONVERSIONE);";
                SqlCeCommand cmd = new SqlCeCommand(select_command, conn);
                
                cmd.Parameters.AddWithValue("@STATO", stato);
                cmd.Parameters.AddWithValue("@SPECIE", specie);
                cmd.Parameters.AddWithValue("@PRESENTAZIONE", presentazione);
                cmd.Parameters.AddWithValue("@FATTORE_CONVERSIONE", fattore_conversione);
                cmd.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Inserisci MV2J_FCPVIVO",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
