/*
 * Reads and writes the MV2JINVI table in the SQL Server Compact database named by App.GB.connstr.
 * Each method opens its own connection inside a using block and loads its SQL text through
 * core.sqlString from a Resources.T_MV2JINVI entry. select fills a DataSet table named MV2JINVI.
 * insert and update bind the same three parameters and return the int that ExecuteScalar yields,
 * or 0 when anything throws.
 */
using System;
using System.Data.SqlServerCe;
using System.Data;
using elneTo.businessLayer;
using System.Windows.Controls;

namespace elneTo.dataLayer
{
    class DL_MV2JINVI { 
        
        /// <summary>
        /// On error it returns an empty DataSet and shows no message. The connection is closed afterwards.
        /// </summary>
        public DataSet select()
        {
            DataSet ds = new DataSet();
            try
            {
                using (SqlCeConnection _connection = new SqlCeConnection(App.GB.connstr))
                {
                core.sqlString s = new core.sqlString();

                String sql = s.getSqlString(Resources.T_MV2JINVI.SELECT);

                SqlCeCommand cmd = new SqlCeCommand(sql, _connection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                _connection.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JINVI");
                }
            }
            catch (Exception e)
            {
                               
            }
            return ds;
        }


        /// <summary>
        /// Both date strings go through Convert.ToDateTime with the current culture. One that
        /// doesn't parse throws FormatException, which the catch turns into a return of 0, so a
        /// result of 0 can mean failure as well as a scalar of 0.
        /// </summary>
        public int insert(string cf, String data_inizio, String data_fine)
        {
            int codice = 0;
            try
            {
                SqlCeConnection _connection = new SqlCeConnection();
                using (_connection = new SqlCeConnection(App.GB.connstr))
                {
                core.sqlString s = new core.sqlString();

                String sql = s.getSqlString(Resources.T_MV2JINVI.INSERT);

                SqlCeCommand cmd = new SqlCeCommand(sql, _connection);
                cmd.Parameters.AddWithValue("@CF", cf);
                cmd.Parameters.AddWithValue("@DA_INIZIO", Convert.ToDateTime(data_inizio));
                cmd.Parameters.AddWithValue("@DA_FINE", Convert.ToDateTime(data_fine));

                _connection.Open();
                // The (int) cast unboxes, so it succeeds only when the scalar is a boxed Int32. A
                // null or another numeric type throws, and the method returns 0.
                codice = (int)cmd.ExecuteScalar();

                return codice;
                }
            }
            catch (Exception e)
            {
                return codice;
            }
        }


        /// <summary>
        /// Binds the same three parameters as insert. If ExecuteScalar returns null, for example
        /// when the statement yields no value, the cast throws and codice stays 0.
        /// </summary>
        public int update(string cf, string data_inizio, string data_fine)
        {
            int codice = 0;

            try
            {
                SqlCeConnection _connection = new SqlCeConnection();
                using (_connection = new SqlCeConnection(App.GB.connstr))
                {
                core.sqlString s = new core.sqlString();

                String sql = s.getSqlString(Resources.T_MV2JINVI.UPDATE);

                SqlCeCommand cmd = new SqlCeCommand(sql, _connection);
                cmd.Parameters.AddWithValue("@CF", cf);
                cmd.Parameters.AddWithValue("@DA_INIZIO", Convert.ToDateTime(data_inizio));
                cmd.Parameters.AddWithValue("@DA_FINE", Convert.ToDateTime(data_fine));


                _connection.Open();
                codice = (int)cmd.ExecuteScalar();
                }
            }
            catch (Exception e)
            {

            }
            return codice;
        }


    }
}
