/*
 * Reads and writes rows of MV2JPTUT in the database at App.GB.connstr, looking rows up by port
 * name (NOME) or by CODE2. Each method opens its own connection, runs one statement and closes it,
 * so calls share no state beyond the connection string. Some statements come from the
 * Resources.T_MV2JPTUT text through sqlString.getSqlString and others are written inline. On
 * failure each method shows the message in MessageBoxEx and returns its starting value: an empty
 * DataSet, "" or 0. getCodicePorto reads only rows whose DATA_FINE_VALIDITA is null, and that is
 * what inserisciStr and aggiornaStr store when a Porto has an empty end date.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;
using elneTo.businessLayer;
using elneTo.core;

namespace elneTo.dataLayer
{
    /// <summary>
    /// Data access for the foreign ports table MV2JPTUT: lookup, insert and update. Errors are
    /// shown in a message box and a default value is returned.
    /// </summary>
    class DL_MV2JPTUT
    {
        /// <summary>
        /// Fills a table named MV2JPTUT with the rows that the SELECTPORTI resource query returns
        /// for the given name. Unlike the other methods, it opens the connection before the SQL is
        /// built. The close sits in finally, so an opened connection is closed whether Fill
        /// succeeds or throws.
        /// </summary>
        public DataSet selectPorti(string nomePorto)
        {
            DataSet ds = new DataSet();
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();
                elneTo.core.sqlString sq = new elneTo.core.sqlString();
                String sqlString = sq.getSqlString(Resources.T_MV2JPTUT.SELECTPORTI);
                // This query is built by replacing "?" in the resource SQL with the port name, not
                // by a parameter. Single quotes are doubled so a name such as "Porto d'Ascoli"
                // stays a valid literal; null is treated as an empty name. Every "?" in the
                // resource text is replaced.
                String final = sqlString.Replace("?", (nomePorto ?? "").Replace("'", "''"));

                SqlCeCommand cmd = new SqlCeCommand(final, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JPTUT");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero dei porti esteri. Impossibile proseguire." + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            finally
            {
                // conn is null if the constructor threw, and Close would then throw from the
                // finally block.
                conn.Close();
            }
            return ds;
        }

        public string selectNazione(string nomePorto)
        {
            DataSet ds = new DataSet();
            string val = "";
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                elneTo.core.sqlString sq = new elneTo.core.sqlString();
                String sqlString = sq.getSqlString(Resources.T_MV2JPTUT.SELECTPORTONAZIONE);
                SqlCeCommand cmd = new SqlCeCommand(sqlString, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                cmd.Parameters.AddWithValue("@NOME", nomePorto);
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JPTUT");
                // With no matching port, Rows[0] throws; the catch shows the error and "" is
                // returned.
                val = ds.Tables[0].Rows[0][0].ToString();
                conn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            return val;
        }

        /// <summary>
        /// Used as an existence check on CODE2. Because the query selects the same column it
        /// filters on, a non-empty result means a row with that code exists, and "" means none was
        /// found or the query failed.
        /// </summary>
        public String selectCodiceStr(string codice)
        {
            String var = "";
            try
            {
                DataSet ds = new DataSet();
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();

                String query = "Select CODE2 From MV2JPTUT where CODE2=@CODE2";

                SqlCeCommand cmd = new SqlCeCommand(query, conn);
                cmd.Parameters.AddWithValue("@CODE2", codice);
                SqlCeDataReader reader = cmd.ExecuteReader();
                
                if (reader != null)
                {
                    // If several rows match, the last one read wins; if none match, "" is
                    // returned.
                    while (reader.Read())
                    {
                        var = reader[0].ToString();
                    }
                }

                conn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            return var;
        }

        /// <summary>
        /// Runs the UPDATE resource statement and returns the row count from ExecuteNonQuery. A
        /// result of 0 covers both "no row matched" and "the update threw", because the catch
        /// leaves the initial value unchanged. Callers that need to tell these apart can only rely
        /// on the message box.
        /// </summary>
        public int aggiornaStr(Porto porto)
        {
            int numRecordAffetti = 0;
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();
                elneTo.core.sqlString sq = new elneTo.core.sqlString();
                string sqlString = sq.getSqlString(Resources.T_MV2JPTUT.UPDATE);
                SqlCeCommand cmd = new SqlCeCommand(sqlString, conn);

                // All four parameters are always added, so the UPDATE resource text must declare
                // @NOME, @CODE, @CODE2 and @DATAFINEVALIDITA, whichever way the date is set.
                cmd.Parameters.AddWithValue("@NOME", porto.Nome);
                cmd.Parameters.AddWithValue("@CODE", porto.CodicePaese);
                cmd.Parameters.AddWithValue("@CODE2", porto.Codice);
                // Both null and empty mean no end of validity and are stored as a typed DateTime
                // NULL. Passing DBNull through AddWithValue would give no usable type.
                if (!string.IsNullOrEmpty(porto.DataFineValidita))
                    cmd.Parameters.AddWithValue("@DATAFINEVALIDITA", porto.DataFineValidita);
                else
                    cmd.Parameters.Add("@DATAFINEVALIDITA", SqlDbType.DateTime).Value = DBNull.Value;

                numRecordAffetti = cmd.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            return numRecordAffetti;
        }

        /// <summary>
        /// Returns nothing, so a failed insert shows up only in the message box.
        /// </summary>
        public void inserisciStr(Porto porto)
        {
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                elneTo.core.sqlString sq = new elneTo.core.sqlString();
                string sqlString;
                // Both null and empty select INSERTNODATA, so no date is passed, as in
                // aggiornaStr.
                if (!string.IsNullOrEmpty(porto.DataFineValidita))
                    sqlString = sq.getSqlString(Resources.T_MV2JPTUT.INSERT);
                else
                    sqlString = sq.getSqlString(Resources.T_MV2JPTUT.INSERTNODATA);
                SqlCeCommand cmd = new SqlCeCommand(sqlString, conn);

                // The date parameter below is added under the same condition that chose INSERT.
                // This keeps the parameter list matched to the placeholders of the statement that
                // was picked.
                cmd.Parameters.AddWithValue("@CODE", porto.CodicePaese);
                cmd.Parameters.AddWithValue("@CODE2", porto.Codice);
                cmd.Parameters.AddWithValue("@NOME", porto.Nome);
                if (!string.IsNullOrEmpty(porto.DataFineValidita))
                    cmd.Parameters.AddWithValue("@DATAFINEVALIDITA", porto.DataFineValidita);

                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Fills MV2JPTUT with every row the SELECT resource query returns. After an error the
        /// DataSet has no tables, so Tables[0] on it would throw.
        /// </summary>
        public DataSet select()
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                elneTo.core.sqlString sq = new elneTo.core.sqlString();
                String sqlString = sq.getSqlString(Resources.T_MV2JPTUT.SELECT);
                SqlCeCommand cmd = new SqlCeCommand(sqlString, conn);

                SqlCeDataAdapter da = new SqlCeDataAdapter();

                conn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JPTUT");
                conn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            return ds;
        }

        /// <summary>
        /// Returns CODE, not CODE2, for the given name, and only from rows whose DATA_FINE_VALIDITA
        /// is null. Rows that have an end date are never read. If several open rows share the name,
        /// the last one read wins; with none, the result is "".
        /// </summary>
        public String getCodicePorto(string nomePorto)
        {
            DataSet ds = new DataSet();
            String val = "";
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();

                //prendo il codice del porto alla data più recente
                String query = "Select CODE From MV2JPTUT where NOME=@NOME and DATA_FINE_VALIDITA is null";

                SqlCeCommand cmd = new SqlCeCommand(query, conn);
                cmd.Parameters.AddWithValue("@NOME", nomePorto);
                SqlCeDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    val = reader[0].ToString();
                }

                conn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            return val;
        }

        /// <summary>
        /// Looks the name up by CODE2 and ignores DATA_FINE_VALIDITA, so it can return a name from
        /// a row that has an end date. It is not the inverse of getCodicePorto, which returns CODE.
        /// When several rows match, the last one read wins.
        /// </summary>
        public String getNomePorto(string codicePorto)
        {
            String var = "";
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();

                String query = "Select NOME From MV2JPTUT where CODE2=@CODE2";

                SqlCeCommand cmd = new SqlCeCommand(query, conn);
                cmd.Parameters.AddWithValue("@CODE2", codicePorto);
                SqlCeDataReader reader = cmd.ExecuteReader();

                if (reader != null)
                {
                    while (reader.Read())
                    {
                        var = reader[0].ToString();
                    }
                }

                conn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            return var;
        }
    }

}
