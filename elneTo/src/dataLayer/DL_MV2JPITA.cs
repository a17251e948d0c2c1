/*
 * Looks up and maintains Italian port records in the MV2JPITA table of the SQL Server Compact
 * database at App.GB.connstr. The lookups translate between port name and CODE. Some use SQL text
 * that core.sqlString takes from T_MV2JPITA resources, others use inline parameterised queries.
 * aggiornaIta and inserisciIta write the Nome, Codice and DataFineValidita of a businessLayer
 * Porto, using a different statement or a NULL when DataFineValidita is empty. Every method
 * catches its own errors and shows them in a message box, so a failure reaches callers only as an
 * empty or zero result, or, for inserisciIta, not at all.
 */
using System;
using System.Data.SqlServerCe;
using System.Data;
using elneTo.businessLayer;

namespace elneTo.dataLayer
{
    /// <summary>
    /// Incapsula le Stored Procedure dati anagrafici PORTI relative ad una installazione
    /// </summary>
    class DL_MV2JPITA
    {
        #region get
        /// <summary>
        /// Resistuisce il codice porto ITALIANO passando come parametro il nome porto
        /// </summary>              
        public DataSet selectPorti(string nomePorto)
        {
            // Created before the try so that a DataSet, possibly with no tables, is returned even
            // after an error.
            DataSet result = new DataSet();
            try
            {
                SqlCeConnection connessione = new SqlCeConnection(App.GB.connstr);
                core.sqlString stringaSql = new core.sqlString();
                string sql = stringaSql.getSqlString(Resources.T_MV2JPITA.SELECTPORTI);
                // Every ? in the template is replaced by the name as literal text, with each
                // single quote doubled and null treated as empty. For example, Sant'Elia is
                // inserted as Sant''Elia.
                string sql1 = sql.Replace("?", (nomePorto ?? "").Replace("'", "''"));
                SqlCeCommand comando = new SqlCeCommand(sql1, connessione);
                SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();
                connessione.Open();
                dataAdapter.SelectCommand = comando;
                // Fills a table named MV2JPITA. After an error the DataSet may hold no table at
                // all.
                dataAdapter.Fill(result, "MV2JPITA");
                connessione.Close();
            }
            catch (Exception e)
            {
                // The error is shown, not rethrown, so the caller receives whatever result holds
                // at that point.
                MessageBoxEx.Show(e.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);                
            }
            return result;
        }

        /// <summary>
        /// Restituisce tutte le informazioni relative ad uno o più porti
        /// </summary>              
        public DataSet select()
        {
            DataSet result = new DataSet();
            try
            {
                SqlCeConnection connessione = new SqlCeConnection(App.GB.connstr);
                core.sqlString stringaSql = new core.sqlString();
                // The query text comes from the T_MV2JPITA.SELECT resource, so which rows and
                // columns are returned is decided there.
                string sql = stringaSql.getSqlString(Resources.T_MV2JPITA.SELECT);
                SqlCeCommand comando = new SqlCeCommand(sql, connessione);
                SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();
                connessione.Open();
                dataAdapter.SelectCommand = comando;
                dataAdapter.Fill(result, "MV2JPITA");
                connessione.Close();
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);                
            }
            return result;
        }

        /// <summary>
        /// Resistuisce il codice porto ITALIANO passando come parametro il nome porto
        /// </summary>              
        public string getCodicePorto(string nomePorto)
        {
            // Stays empty when no current port has that name or when the query fails.
            string code = "";
            try
            {
                DataSet result = new DataSet();
                SqlCeConnection connessione = new SqlCeConnection(App.GB.connstr);
                connessione.Open();
                // Only rows whose DATA_FINE_VALIDITA is null are matched, so a port with an
                // end-of-validity date is not found by name.
                string sql = "Select CODE From MV2JPITA where NOME=@NOME and DATA_FINE_VALIDITA is null";
                SqlCeCommand comando = new SqlCeCommand(sql, connessione);
                // A null name is sent as an empty string, so the parameter always has a value.
                comando.Parameters.AddWithValue("@NOME", nomePorto ?? "");
                SqlCeDataReader myDataReader = comando.ExecuteReader();

                // If several current rows share the name, the loop keeps the CODE of the last row
                // read.
                while (myDataReader.Read())
                {
                    code = myDataReader[0].ToString();
                }
                connessione.Close();
                
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
            return code;
        }
        #endregion

        #region OTHER METHODS

        ///<summary>
        ///Aggiorna le informazioni di un porto ITALIANO.
        ///</summary>
        public int aggiornaIta(Porto porto)
        {
            // Stays 0 when the update fails or matches no row, so the return value tells the
            // caller whether anything changed.
            int rowsAffected = 0;
            try
            {
                SqlCeConnection connessione = new SqlCeConnection(App.GB.connstr);
                connessione.Open();
                core.sqlString stringaSql = new core.sqlString();
                string sql = stringaSql.getSqlString(Resources.T_MV2JPITA.UPDATE);
                SqlCeCommand cmd = new SqlCeCommand(sql, connessione);

                // These names have to match the placeholders in the T_MV2JPITA.UPDATE resource,
                // which also decides which column identifies the row.
                cmd.Parameters.AddWithValue("@NOME", porto.Nome);
                cmd.Parameters.AddWithValue("@CODE", porto.Codice);
                // An empty or null date is sent as a DateTime-typed DBNull, so the column becomes
                // NULL. A non-empty date is sent as the string itself.
                if (!string.IsNullOrEmpty(porto.DataFineValidita))
                    cmd.Parameters.AddWithValue("@DATAFINEVALIDITA", porto.DataFineValidita);
                else
                    cmd.Parameters.Add("@DATAFINEVALIDITA", SqlDbType.DateTime).Value = DBNull.Value;
                rowsAffected = cmd.ExecuteNonQuery();
                connessione.Close();

            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Update MV2JPITA", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            return rowsAffected;
        }

        ///<summary>
        ///Inserisce le informazioni di un nuovo porto ITALIANO.
        ///</summary>
        public void inserisciIta(Porto porto)
        {
            try
            {
                SqlCeConnection connessione = new SqlCeConnection(App.GB.connstr);
                core.sqlString stringaSql = new core.sqlString();
                //verifica se ci sono valori in data fine validità
                string sql;
                // INSERT is used when a date is present, and INSERTNODATA otherwise.
                // @DATAFINEVALIDITA below is added only in the first case, so only INSERT may use
                // that placeholder.
                if (!string.IsNullOrEmpty(porto.DataFineValidita))
                   sql  = stringaSql.getSqlString(Resources.T_MV2JPITA.INSERT);
                else
                    sql = stringaSql.getSqlString(Resources.T_MV2JPITA.INSERTNODATA);
                SqlCeCommand cmd = new SqlCeCommand(sql, connessione);


                cmd.Parameters.AddWithValue("@CODE", porto.Codice);
                cmd.Parameters.AddWithValue("@NOME", porto.Nome);
                if (!string.IsNullOrEmpty(porto.DataFineValidita))
                    cmd.Parameters.AddWithValue("@DATAFINEVALIDITA", porto.DataFineValidita);
                connessione.Open();
                cmd.ExecuteNonQuery();
                connessione.Close();

            }
            catch (Exception e)
            {
                // The error is shown and the method returns normally, so the caller cannot tell
                // that the insert failed.
                MessageBoxEx.Show(e.Message, "Insert MV2JPITA", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        ///<summary>
        ///Seleziona il codice porto corrispondente a quello passato come parametro in input.
        ///</summary>
        public string selectCodiceIta(string codice)
        {
            // Returns codice back when a row with that CODE exists, and an empty string otherwise,
            // so the result works as an existence check.
            string result = "";
            try
            {
                DataSet myDataSet = new DataSet();
                SqlCeConnection connessione = new SqlCeConnection(App.GB.connstr);
                connessione.Open();
                string sql = "Select CODE From MV2JPITA where CODE=@CODE";
                SqlCeCommand comando = new SqlCeCommand(sql, connessione);
                // A null code is sent as an empty string and so matches only a row whose CODE is
                // empty.
                comando.Parameters.AddWithValue("@CODE", codice ?? "");

                SqlCeDataReader myDataReader =  comando.ExecuteReader();
                if (myDataReader != null)
                {
                    while (myDataReader.Read())
                    {
                        result = myDataReader[0].ToString();
                    }
                }
                connessione.Close();

            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
            return result;
        }

        ///<summary>
        ///Seleziona il nome porto corrispondente a quello passato come parametro in input.
        ///</summary>
        public string getNomePorto(string codicePorto)
        {
            // Unlike getCodicePorto, there is no DATA_FINE_VALIDITA filter here. If several rows
            // share the CODE, the NOME of the last row read is returned; if none match, the result
            // is an empty string.
            string result = "";
            try
            {
                DataSet myDataSet = new DataSet();
                SqlCeConnection connessione = new SqlCeConnection(App.GB.connstr);
                connessione.Open();
                string sql = "Select NOME From MV2JPITA where CODE=@CODE";
                SqlCeCommand comando = new SqlCeCommand(sql, connessione);
                comando.Parameters.AddWithValue("@CODE", codicePorto ?? "");

                SqlCeDataReader myDataReader = comando.ExecuteReader();
                if (myDataReader != null)
                {
                    while (myDataReader.Read())
                    {
                        result = myDataReader[0].ToString();
                    }
                }
                connessione.Close();

            }
            catch (Exception e)
            {
                // The error is shown and the empty default is returned.
                MessageBoxEx.Show(e.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
            return result;
        }

        #endregion
    }
}
