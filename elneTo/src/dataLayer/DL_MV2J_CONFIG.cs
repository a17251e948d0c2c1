/*
 * Reads and writes the label configuration kept in the MV2JCONFIG table of the local SQL Server
 * Compact database named by App.GB.connstr. select returns the stored configurations, insert adds
 * a new one, update rewrites one row by ID, and isSetupEtichettaEffettuato builds on select to
 * tell whether any configuration exists yet. Every method opens its own connection and closes it
 * before returning, so instances hold no state and calls need no particular order. Database errors
 * are caught inside each method and shown in a message box; callers get an empty or partial
 * DataSet, or a plain return, instead of an exception.
 */
using System;
using System.Windows;

namespace elneTo.dataLayer
{
    class DL_MV2J_CONFIG
    {
        /// <summary>
        /// Returns one row per distinct combination of the configuration columns, each with the
        /// highest ID seen for that combination.
        /// </summary>
        public System.Data.DataSet select()
        {
            System.Data.DataSet ret = new System.Data.DataSet();
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(App.GB.connstr);
                myConnection.Open();
                // Grouping by every column except ID folds duplicate configurations together; for
                // example, rows with ID 1 and 3 holding identical values and a row with ID 2
                // holding different values come back as two rows, with ID 3 and ID 2.
                string selectString = 
                    "SELECT MAX(ID) AS ID, " +
                    "FLAG_QR_CODE, " +
                    "NOME_FORNITORE, " +
                    "INDIRIZZO_FORNITORE, " +
                    "TIPOLOGIA_ETICHETTA, " +
                    "ALLINEAMENTO, " +
                    "NOTE " +
                    "FROM MV2JCONFIG " +
                    "GROUP BY " +
                    "FLAG_QR_CODE, " +
                    "NOME_FORNITORE, " +
                    "INDIRIZZO_FORNITORE, " +
                    "TIPOLOGIA_ETICHETTA, " +
                    "ALLINEAMENTO, " +
                    "NOTE";

                System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(selectString, myConnection);

                System.Data.SqlServerCe.SqlCeDataAdapter myDataAdapter = new System.Data.SqlServerCe.SqlCeDataAdapter();
                myDataAdapter.SelectCommand = myCommand;

                // The table is named MV2JCONFIG, so callers can reach it by that name or as
                // Tables[0]; isSetupEtichettaEffettuato relies on Tables[0].
                myDataAdapter.Fill(ret, "MV2JCONFIG");
            }
            catch (System.Exception ex)
            {
                // Although the text says work cannot continue, execution goes on and the DataSet
                // is returned to the caller as it stands.
                MessageBoxEx.Show("Errore nel recupero della configurazione etichetta. Impossibile proseguire." + 
                    ex.Message, "Errore",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "");
            }
            finally
            {
                myConnection.Close();
            }
            // If Fill never ran, the DataSet has no tables, which is the case
            // isSetupEtichettaEffettuato guards against.
            return ret;
        }

        /// <summary>
        /// Adds a new configuration row; ID is not supplied, so its value comes from the table's
        /// own definition, and a later select returns the new row unless its values match an
        /// existing row exactly.
        /// </summary>
        public void insert(
            string FLAG_QR_CODE,
            string NOME_FORNITORE, 
            string INDIRIZZO_FORNITORE, 
            string TIPOLOGIA_ETICHETTA, 
            string ALLINEAMENTO, 
            string NOTE)
        {
            try
            {
                System.Data.SqlServerCe.SqlCeConnection myConnection = new System.Data.SqlServerCe.SqlCeConnection(App.GB.connstr);

                string insertString = 
                    "INSERT INTO MV2JCONFIG (" +
                    "[FLAG_QR_CODE]," +
                    "[NOME_FORNITORE]," +
                    "[INDIRIZZO_FORNITORE]," +
                    "[TIPOLOGIA_ETICHETTA]," +
                    "[ALLINEAMENTO]," +
                    "[NOTE]) values (" +
                    "@FLAG_QR_CODE," +
                    "@NOME_FORNITORE," +
                    "@INDIRIZZO_FORNITORE," +
                    "@TIPOLOGIA_ETICHETTA," +
                    "@ALLINEAMENTO," +
                    "@NOTE)";
                System.Data.SqlServerCe.SqlCeCommand myInsertCommand = new System.Data.SqlServerCe.SqlCeCommand(insertString, myConnection);
                // Each argument is handled the same way: null becomes DBNull.Value typed as
                // NVarChar so the column stores NULL, and any other string is bound with
                // AddWithValue.
                if (FLAG_QR_CODE == null)
                {
                    myInsertCommand.Parameters.Add("@FLAG_QR_CODE", System.Data.SqlDbType.NVarChar).Value = System.DBNull.Value;
                }
                else
                {
                    myInsertCommand.Parameters.AddWithValue("@FLAG_QR_CODE", FLAG_QR_CODE);
                }
                if (NOME_FORNITORE == null)
                {
                    myInsertCommand.Parameters.Add("@NOME_FORNITORE", System.Data.SqlDbType.NVarChar).Value = System.DBNull.Value;
                }
                else
                {
                    myInsertCommand.Parameters.AddWithValue("@NOME_FORNITORE", NOME_FORNITORE);
                }
                if (INDIRIZZO_FORNITORE == null)
                {
                    myInsertCommand.Parameters.Add("@INDIRIZZO_FORNITORE", System.Data.SqlDbType.NVarChar).Value = System.DBNull.Value;
                }
                else
                {
                    myInsertCommand.Parameters.AddWithValue("@INDIRIZZO_FORNITORE", INDIRIZZO_FORNITORE);
                }
                if (TIPOLOGIA_ETICHETTA == null)
                {
                    myInsertCommand.Parameters.Add("@TIPOLOGIA_ETICHETTA", System.Data.SqlDbType.NVarChar).Value = System.DBNull.Value;
                }
                else
                {
                    myInsertCommand.Parameters.AddWithValue("@TIPOLOGIA_ETICHETTA", TIPOLOGIA_ETICHETTA);
                }
                if (ALLINEAMENTO == null)
                {
                    myInsertCommand.Parameters.Add("@ALLINEAMENTO", System.Data.SqlDbType.NVarChar).Value = System.DBNull.Value;
                }
                else
                {
                    myInsertCommand.Parameters.AddWithValue("@ALLINEAMENTO", ALLINEAMENTO);
                }
                if (NOTE == null)
                {
                    myInsertCommand.Parameters.Add("@NOTE", System.Data.SqlDbType.NVarChar).Value = System.DBNull.Value;
                }
                else
                {
                    myInsertCommand.Parameters.AddWithValue("@NOTE", NOTE);
                }

                // The connection is opened only after all parameters are bound, so it stays open
                // just for the one ExecuteNonQuery.
                myConnection.Open();
                myInsertCommand.ExecuteNonQuery();
                myConnection.Close();
            }
            catch (System.Exception ex)
            {
                // Only the raw exception text is shown here, without the context prefix used by
                // select.
                MessageBoxEx.Show(ex.Message, "Errore",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "");
            }
        }

        /// <summary>
        /// Rewrites all six configuration columns of the row whose ID equals the given ID; every
        /// column is overwritten, so passing null for one clears it to NULL rather than leaving it
        /// unchanged.
        /// </summary>
        public int update(
            string ID,
            string FLAG_QR_CODE,
            string NOME_FORNITORE,
            string INDIRIZZO_FORNITORE,
            string TIPOLOGIA_ETICHETTA,
            string ALLINEAMENTO,
            string NOTE)
        {
            // retVal is not changed anywhere below, so the method returns 0 whether the update
            // succeeds, matches no row or fails.
            int retVal = 0;
            try
            {
                System.Data.SqlServerCe.SqlCeConnection myConnection = new System.Data.SqlServerCe.SqlCeConnection(App.GB.connstr);
                
                // The WHERE clause matches a single ID, so to change a configuration returned by
                // select the caller passes that row's ID, which is the highest ID of its group.
                string updateString =
                    "UPDATE [MV2JCONFIG] SET " +
                    "[FLAG_QR_CODE] = @FLAG_QR_CODE," +
                    "[NOME_FORNITORE] = @NOME_FORNITORE," +
                    "[INDIRIZZO_FORNITORE] = @INDIRIZZO_FORNITORE, " +
                    "[TIPOLOGIA_ETICHETTA] = @TIPOLOGIA_ETICHETTA," +
                    "[ALLINEAMENTO] = @ALLINEAMENTO," +
                    "[NOTE] = @NOTE " +
                    "WHERE ([ID]= @ID)";
                System.Data.SqlServerCe.SqlCeCommand myUpdateCommand = new System.Data.SqlServerCe.SqlCeCommand(updateString, myConnection);
                if (FLAG_QR_CODE == null)
                {
                    myUpdateCommand.Parameters.Add("@FLAG_QR_CODE", System.Data.SqlDbType.NVarChar).Value = System.DBNull.Value;
                }
                else
                {
                    myUpdateCommand.Parameters.AddWithValue("@FLAG_QR_CODE", FLAG_QR_CODE);
                }
                if (NOME_FORNITORE == null)
                {
                    myUpdateCommand.Parameters.Add("@NOME_FORNITORE", System.Data.SqlDbType.NVarChar).Value = System.DBNull.Value;
                }
                else
                {
                    myUpdateCommand.Parameters.AddWithValue("@NOME_FORNITORE", NOME_FORNITORE);
                }
                if (INDIRIZZO_FORNITORE == null)
                {
                    myUpdateCommand.Parameters.Add("@INDIRIZZO_FORNITORE", System.Data.SqlDbType.NVarChar).Value = System.DBNull.Value;
                }
                else
                {
                    myUpdateCommand.Parameters.AddWithValue("@INDIRIZZO_FORNITORE", INDIRIZZO_FORNITORE);
                }
                if (TIPOLOGIA_ETICHETTA == null)
                {
                    myUpdateCommand.Parameters.Add("@TIPOLOGIA_ETICHETTA", System.Data.SqlDbType.NVarChar).Value = System.DBNull.Value;
                }
                else
                {
                    myUpdateCommand.Parameters.AddWithValue("@TIPOLOGIA_ETICHETTA", TIPOLOGIA_ETICHETTA);
                }
                if (ALLINEAMENTO == null)
                {
                    myUpdateCommand.Parameters.Add("@ALLINEAMENTO", System.Data.SqlDbType.NVarChar).Value = System.DBNull.Value;
                }
                else
                {
                    myUpdateCommand.Parameters.AddWithValue("@ALLINEAMENTO", ALLINEAMENTO);
                }
                if (NOTE == null)
                {
                    myUpdateCommand.Parameters.Add("@NOTE", System.Data.SqlDbType.NVarChar).Value = System.DBNull.Value;
                }
                else
                {
                    myUpdateCommand.Parameters.AddWithValue("@NOTE", NOTE);
                }

                // ID is bound with AddWithValue as a string even when it is null; the comparison
                // with the ID column is left to the database.
                myUpdateCommand.Parameters.AddWithValue("@ID", ID);

                myConnection.Open();
                myUpdateCommand.ExecuteNonQuery();
                myConnection.Close();
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "");
            }
            // Errors have already been shown to the user by this point; the return value carries
            // no outcome.
            return retVal;
        }


        /// <summary>
        /// Reports whether at least one label configuration is stored, by running select and
        /// checking that its first table has a row.
        /// </summary>
        public bool isSetupEtichettaEffettuato()
        {
            System.Data.DataSet ds;

            // A new instance is used, but since the class keeps no fields this behaves the same as
            // calling select on this instance.
            ds = new DL_MV2J_CONFIG().select();

            // Tables.Count is zero when select failed before Fill, so a database error leads to
            // false rather than an index exception.
            if (ds.Tables.Count > 0)
            {
                // An empty MV2JCONFIG table still produces a table with zero rows, which also
                // yields false.
                if (ds.Tables[0].Rows.Count > 0)
                {
                    return true;
                }
            }            
            return false;
        }
    }
}
