/*
 * Data access for MV2JRREC rows by PROGR (delete also uses IR), with the same parameters and field
 * layout as DL_MV2JRDON. select, insert, update and delete each open their own connection from
 * App.GB.connstr and get their SQL from sqlString by resource key. These four show any exception
 * in a message box rather than throwing it. restituisceMessaggio runs an inline query, writes each
 * row as its own <FC> block, and logs and rethrows any error.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;

namespace elneTo.dataLayer
{
    class DL_MV2JRREC
    {
        /// <summary>
        /// Returns a DataSet whose table is named MV2J_REC, which is not the same as the database
        /// table name, so callers must look it up under MV2J_REC. On failure the message is shown
        /// and the DataSet comes back anyway, possibly with no table.
        /// </summary>
        public DataSet select(string progr)
        {
            DataSet ds = new DataSet();
            try
            {
                #region connection setup section
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                #endregion
                #region Selection section
                // Opened before the SQL is fetched; Fill keeps an already open connection open, so
                // the explicit Close below is what releases it on success.
                myConnection.Open();
                sqlString sql = new sqlString();
                string strSql = sql.getSqlString(Resources.T_MV2JRREC.SELECT);

                SqlCeCommand myCommand = new SqlCeCommand(strSql, myConnection);
                SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();

                myCommand.Parameters.AddWithValue("@PROGR", progr);
                dataAdapter.SelectCommand = myCommand;
                dataAdapter.Fill(ds, "MV2J_REC");
                myConnection.Close();
                #endregion
            }
            #region Connection Exceptions
            catch (Exception er)
            {
                MessageBoxEx.Show(er.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            #endregion
            return ds;
        }

        /// <summary>
        /// All eight values are bound as strings exactly as given. na and fs are passed in that
        /// order but bound by name.
        /// </summary>
        public void insert(string ir, string progr, string rc, string xr, string na, string fs, string ma, string irp)
        {
            try
            {
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                myConnection.Open();
                sqlString sql = new sqlString();
                string strSql = sql.getSqlString(Resources.T_MV2JRREC.INSERT);

                SqlCeCommand myCommand = new SqlCeCommand(strSql, myConnection);
                myCommand.Parameters.AddWithValue("@IR", ir);
                myCommand.Parameters.AddWithValue("@PROGR", progr);
                myCommand.Parameters.AddWithValue("@RC", rc);
                myCommand.Parameters.AddWithValue("@XR", xr);
                myCommand.Parameters.AddWithValue("@FS", fs);
                myCommand.Parameters.AddWithValue("@NA", na);
                myCommand.Parameters.AddWithValue("@MA", ma);
                myCommand.Parameters.AddWithValue("@IRP", irp);

                myCommand.ExecuteNonQuery();
                myConnection.Close();
            }
            catch (Exception er)
            {
                MessageBoxEx.Show(er.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// irp comes first and progr last. IR is not bound, so the UPDATE resource query works only
        /// with the seven parameters set below.
        /// </summary>
        public void update(string irp, string rc, string xr, string na, string fs, string ma, string progr)
        {
            try
            {
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                myConnection.Open();
                sqlString sql = new sqlString();
                string strSql = sql.getSqlString(Resources.T_MV2JRREC.UPDATE);

                SqlCeCommand myCommand = new SqlCeCommand(strSql, myConnection);
                myCommand.Parameters.AddWithValue("@RC", rc);
                myCommand.Parameters.AddWithValue("@XR", xr);
                myCommand.Parameters.AddWithValue("@FS", fs);
                myCommand.Parameters.AddWithValue("@NA", na);
                myCommand.Parameters.AddWithValue("@MA", ma);
                myCommand.Parameters.AddWithValue("@PROGR", progr);
                myCommand.Parameters.AddWithValue("@IRP", irp);

                myCommand.ExecuteNonQuery();
                myConnection.Close();
            }
            catch (Exception er)
            {
                MessageBoxEx.Show(er.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Removes rows by ir and progr through the DELETE resource query. Errors are shown, not
        /// thrown.
        /// </summary>
        public void delete(string ir, string progr)
        {
            try
            {
                #region connection setup section
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                #endregion
                #region Selection section
                sqlString sql = new sqlString();
                string strSql = sql.getSqlString(Resources.T_MV2JRREC.DELETE);

                SqlCeCommand myCommand = new SqlCeCommand(strSql, myConnection);
                SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();
                myConnection.Open();
                myCommand.Parameters.AddWithValue("@IR", ir);
                myCommand.Parameters.AddWithValue("@PROGR", progr);
                myCommand.ExecuteNonQuery();
                myConnection.Close();
                #endregion
            }
            #region Connection Exceptions
            catch (Exception er)
            {
                MessageBoxEx.Show(er.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            #endregion
        }

        /// <summary>
        /// Returns "" when no row matches. Otherwise it returns one &lt;FC&gt;...&lt;/FC&gt; block
        /// for each row, each holding six ';'-terminated fields. For two rows the result is
        /// &lt;FC&gt;f1;...;f6;&lt;/FC&gt;&lt;FC&gt;f1;...;f6;&lt;/FC&gt;. Errors are logged and
        /// rethrown, and the connection is closed in finally on both paths.
        /// </summary>
        public string restituisceMessaggio(string progr)
        {
            string result = "";
            DataSet ds = new DataSet();
            SqlCeConnection connection = null;
            try
            {

                connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                var command = new SqlCeCommand("SELECT * FROM MV2JRREC WHERE PROGR=@PROGR", connection);
                command.Parameters.AddWithValue("@PROGR", progr);
                var da = new SqlCeDataAdapter();
                da.SelectCommand = command;
                // The table name only labels the table; the loop reads Tables[0].
                da.Fill(ds, "NAVE");
                #region Construction of string

                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                {
                    for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                    {

                        // Unlike DL_MV2JRDON, the tag opens and closes inside the loop, so every
                        // row has its own block.
                        result = result + "<FC>";
                        result = result + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[j]["IRP"].ToString() + ";");
                        result = result + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[j]["RC"].ToString() + ";");
                        result = result + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[j]["XR"].ToString() + ";");
                        result = result + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[j]["FS"].ToString() + ";");
                        result = result + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[j]["NA"].ToString() + ";");
                        result = result + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[j]["MA"].ToString() + ";");
                        result = result + "</FC>";
                    }
                }
                #endregion
            }
            catch (Exception er)
            {
                Log.LogWrite(er.Message, Log.logType.error);
                throw er;
            }
            finally
            {
                if (connection != null)
                    connection.Close();
            }

            return result;
        }
    }
}
