/*
 * Data access for MV2JRDON rows by PROGR (delete also uses IR), plus a serializer that puts all
 * matching rows inside one <FD> block. select, insert, update and delete each open their own
 * connection from App.GB.connstr and get their SQL text from sqlString by resource key. These four
 * show any exception in a message box instead of throwing it. restituisceMessaggio uses an inline
 * query and rethrows errors without logging them. Its six output fields match DL_MV2JRREC field
 * for field; only the tag and how rows are grouped into blocks differ.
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
    class DL_MV2JRDON
    {
        /// <summary>
        /// Returns a DataSet with a table named MV2JRDON for progr. The connection is declared
        /// outside the try so the finally block can close it after both a successful and a failed
        /// Fill. The message shown puts a fixed notice in front of the exception text.
        /// </summary>
        public DataSet select(string progr)
        {
            DataSet ds = new DataSet();
            SqlCeConnection myConnection = null;
            try
            {
                #region connection setup section
                myConnection = new SqlCeConnection(App.GB.connstr);
                #endregion
                #region Selection section
                sqlString sql = new sqlString();
                string strSql = sql.getSqlString(Resources.T_MV2JRDON.SELECT);

                SqlCeCommand myCommand = new SqlCeCommand(strSql, myConnection);
                SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();
                myConnection.Open();
                myCommand.Parameters.AddWithValue("@PROGR", progr);
                dataAdapter.SelectCommand = myCommand;
                dataAdapter.Fill(ds, "MV2JRDON");
                
                #endregion
            }
            #region Connection Exceptions
            catch (Exception er)
            {
                MessageBoxEx.Show("Errore nel recupero della nave."+"Impossibile proseguire.\n"+er.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            finally
            {
                myConnection.Close();
            }
            #endregion
            return ds;
        }

        /// <summary>
        /// All eight arguments are bound as strings with no conversion. The connection is opened
        /// before the SQL text is fetched. na and fs come in that order but are bound by name, so
        /// the order in the calls does not matter.
        /// </summary>
        public void insert(string ir, string progr, string rc, string xr, string na, string fs, string ma, string irp)
        {
            try
            {
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                myConnection.Open();
                sqlString sql = new sqlString();
                string strSql = sql.getSqlString(Resources.T_MV2JRDON.INSERT);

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
        /// Removes rows through the DELETE resource query by ir and progr. Errors are shown, not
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
                string strSql = sql.getSqlString(Resources.T_MV2JRDON.DELETE);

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
        /// irp comes first and progr last, unlike insert. IR is not bound, so the UPDATE resource
        /// query can only use the seven parameters set here.
        /// </summary>
        public void update(string irp, string rc, string xr, string na, string fs, string ma, string progr)
        {
            try
            {
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                myConnection.Open();
                sqlString sql = new sqlString();
                string strSql = sql.getSqlString(Resources.T_MV2JRDON.UPDATE);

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
        /// Returns "" when no row matches. Otherwise it returns one &lt;FD&gt; tag, six
        /// ';'-terminated fields for each row written back to back, and one closing tag. For two
        /// rows that gives &lt;FD&gt;, twelve fields, then &lt;/FD&gt;, so a reader can only split
        /// rows by counting six fields. The finally block closes the connection on both paths.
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
                var command = new SqlCeCommand("SELECT * FROM MV2JRDON WHERE PROGR=@PROGR", connection);
                command.Parameters.AddWithValue("@PROGR", progr);
                var da = new SqlCeDataAdapter();
                da.SelectCommand = command;
                // The table name only labels the table; rows are read from Tables[0].
                da.Fill(ds, "NAVE");
                #region Construction of string

                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                {
                    // The tag is written once, outside the loop, so nothing marks where one row
                    // ends except the six-field width.
                    result = result + "<FD>";
                    for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                    {
                        // The fields are written in the order IRP, RC, XR, FS, NA, MA. IR is not
                        // written.
                        result = result + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[j]["IRP"].ToString() + ";");
                        result = result + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[j]["RC"].ToString() + ";");
                        result = result + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[j]["XR"].ToString() + ";");
                        result = result + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[j]["FS"].ToString() + ";");
                        result = result + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[j]["NA"].ToString() + ";");
                        result = result + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[j]["MA"].ToString() + ";");
                    }
                    result = result + "</FD>";
                }
                #endregion
            }
            catch (Exception er)
            {
                // Rethrown without logging, unlike the other two serializers.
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
