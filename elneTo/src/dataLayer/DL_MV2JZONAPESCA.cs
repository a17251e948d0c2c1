/*
 * Reads, adds and deletes fishing-zone rows in the MV2JZONAPESCA table of the local SQL Server
 * Compact database named by App.GB.connstr. Each method opens its own connection, runs one command
 * and closes it, so no state is shared between calls and they can run in any order. Failures are
 * caught inside each method and shown to the user in a message box rather than passed back to the
 * caller.
 */
using System;
using System.Windows;

namespace elneTo.dataLayer
{
    class DL_MV2JZONAPESCA
    {
        /// <summary>
        /// Returns a DataSet holding the ID and description of every zone; if the query fails, the
        /// error is shown and the DataSet comes back as far as Fill got, often with no tables at
        /// all.
        /// </summary>
        public System.Data.DataSet select()
        {
            System.Data.DataSet ret = new System.Data.DataSet();
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(App.GB.connstr);
                myConnection.Open();
                string selectString = "SELECT ID_ZONA, DESCR_ZONA FROM MV2JZONAPESCA";

                System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(selectString, myConnection);

                System.Data.SqlServerCe.SqlCeDataAdapter myDataAdapter = new System.Data.SqlServerCe.SqlCeDataAdapter();
                myDataAdapter.SelectCommand = myCommand;

                // The result table is named MV2JZONAPESCA, so callers can look it up by that name
                // or as Tables[0].
                myDataAdapter.Fill(ret, "MV2JZONAPESCA");
            }
            catch (System.Exception ex)
            {
                // The exception message is appended directly after the fixed text, so the user
                // sees both in one line.
                MessageBoxEx.Show("Errore nel recupero della descrizione dettaglio zona di pesca." + ex.Message, "Errore",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "");
            }
            finally
            {
                myConnection.Close();
            }
            return ret;
        }

        /// <summary>
        /// Adds one zone with the given description; ID_ZONA is not supplied here, so its value
        /// comes from the table's own definition.
        /// </summary>
        public void insert(string DESCR_ZONA)
        {
            try
            {
                System.Data.SqlServerCe.SqlCeConnection myConnection = new System.Data.SqlServerCe.SqlCeConnection(App.GB.connstr);

                string insertString = "INSERT INTO MV2JZONAPESCA ([DESCR_ZONA]) values (@DESCR_ZONA)";
                System.Data.SqlServerCe.SqlCeCommand myInsertCommand = new System.Data.SqlServerCe.SqlCeCommand(insertString, myConnection);
                // A null description is bound explicitly as DBNull.Value with an NVarChar type, so
                // the column receives a database NULL; a non-null string goes through
                // AddWithValue, which takes its type from the value.
                if (DESCR_ZONA == null)
                {
                    myInsertCommand.Parameters.Add("@DESCR_ZONA", System.Data.SqlDbType.NVarChar).Value = System.DBNull.Value;
                }
                else
                {
                    myInsertCommand.Parameters.AddWithValue("@DESCR_ZONA", DESCR_ZONA);
                }
                myConnection.Open();
                myInsertCommand.ExecuteNonQuery();
                myConnection.Close();
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "");
            }
        }

        /// <summary>
        /// Deletes the zone whose ID_ZONA equals idZona; if no row matches, the command simply
        /// affects nothing and no message is shown.
        /// </summary>
        public void cancellaSubArea(string idZona)
        {
            try
            {
                System.Data.SqlServerCe.SqlCeConnection myConnection = new System.Data.SqlServerCe.SqlCeConnection(App.GB.connstr);

                string deleteString = "DELETE FROM MV2JZONAPESCA WHERE ID_ZONA = @ID_ZONA";
                System.Data.SqlServerCe.SqlCeCommand myDeleteCommand = new System.Data.SqlServerCe.SqlCeCommand(deleteString, myConnection);
                // The id is bound as a parameter rather than concatenated into the SQL text, so
                // its content cannot change the statement.
                myDeleteCommand.Parameters.AddWithValue("ID_ZONA", idZona);
                myConnection.Open();
                myDeleteCommand.ExecuteNonQuery();
                myConnection.Close();
            }
            catch (System.Exception ex)
            {
                // The method name is put in the message so the user can tell this failure apart
                // from the other data-layer errors.
                MessageBoxEx.Show("Errore cancellaSubArea: " + ex.Message, "Errore",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "");
            }
        }
    }
}
