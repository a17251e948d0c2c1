/*
 * Queries and maintains the MV2JSPEC table in the SQL Server Compact database named by
 * App.GB.connstr. Each method builds its own SqlCeConnection and takes its SQL either from
 * core.sqlString with a Resources.T_MV2JSPEC key or from an inline string, binding caller values
 * as parameters. DataSet readers fill a named table, show any exception through MessageBoxEx, and
 * still return the DataSet. The single-value lookups return null or 0 on failure without a
 * message. Two methods hand back a live reader whose connection closes with it, so callers must
 * close that reader. selectPosizione also reads four filter values from App.GB, so those must be
 * set before it runs.
 */
using System;
using System.Text.RegularExpressions;
using elneTo.businessLayer;
using System.Data.SqlServerCe;
using System.Data;
using System.Windows.Controls;

namespace elneTo.dataLayer
{
    class DL_MV2JSPEC
    {

        /// <summary>
        /// Binds nome_specie to NOME exactly as passed, adding no wildcards, and loads the rows of
        /// the SELECT resource query into a table named MV2JSPEC. On failure the exception text is
        /// shown and the DataSet is still returned, empty when Open or Fill threw before any row
        /// arrived.
        /// </summary>
        public DataSet select(String nome_specie)
        {
            DataSet ds = new DataSet();
            SqlCeConnection _connection = new SqlCeConnection();
            try
            {
                // Configura l'istanza della connessione, utilizzando la SqlCeConnectionStringBuilder
                SqlCeConnectionStringBuilder builder = new SqlCeConnectionStringBuilder();
                builder.DataSource = App.GB.connstr;

                _connection = new SqlCeConnection();
                _connection.ConnectionString = App.GB.connstr;

                core.sqlString s = new core.sqlString();

                String sql = s.getSqlString(Resources.T_MV2JSPEC.SELECT);

                SqlCeCommand cmd = new SqlCeCommand(sql, _connection);
                cmd.Parameters.AddWithValue("NOME", nome_specie);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                _connection.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JSPEC");
                _connection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            return ds;
        }

        /// <summary>
        /// Uses inline SQL rather than a resource entry and returns every column of the rows whose
        /// NAME matches nome_specie and whose FINE_VALIDITA is null. No % is added, so a value
        /// without wildcards matches only whole names: "ABC" finds NAME "ABC" but not "ABCD".
        /// </summary>
        public DataSet selectFlagImballaggio(String nome_specie)
        {
            DataSet ds = new DataSet();
            SqlCeConnection _connection = new SqlCeConnection();
            try
            {
                // Configura l'istanza della connessione, utilizzando la SqlCeConnectionStringBuilder
                SqlCeConnectionStringBuilder builder = new SqlCeConnectionStringBuilder();
                builder.DataSource = App.GB.connstr;

                _connection = new SqlCeConnection();
                _connection.ConnectionString = App.GB.connstr;

                core.sqlString s = new core.sqlString();

                String sql = "SELECT * FROM MV2JSPEC WHERE(NAME LIKE @NOME) AND FINE_VALIDITA is null";

                SqlCeCommand cmd = new SqlCeCommand(sql, _connection);
                cmd.Parameters.AddWithValue("NOME", nome_specie);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                _connection.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JSPEC");
                _connection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            return ds;
        }

        public DataSet selectPosizione(String progr, String tabella)
        {
            DataSet ds = new DataSet();
            SqlCeConnection _connection = new SqlCeConnection();
            try
            {
                // Configura l'istanza della connessione, utilizzando la SqlCeConnectionStringBuilder
                SqlCeConnectionStringBuilder builder = new SqlCeConnectionStringBuilder();
                builder.DataSource = App.GB.connstr;

                _connection = new SqlCeConnection();
                _connection.ConnectionString = App.GB.connstr;

                core.sqlString s = new core.sqlString();

                // The table name is concatenated into the SQL, because parameters can only carry
                // values, so it is checked first. It must be a letter or underscore followed by
                // letters, digits or underscores: FAOGSA passes, while "MV2JSPEC x" fails on the
                // space. The null test comes first because Regex.IsMatch throws on null input. The
                // ArgumentException is caught below, shown in the message box, and the method
                // returns an empty DataSet.
                if (tabella == null || !Regex.IsMatch(tabella, "^[A-Za-z_][A-Za-z0-9_]*$"))
                    throw new ArgumentException("Nome tabella non valido");

                String sql = "SELECT * FROM " + tabella + " WHERE PROGR LIKE @PROGR AND SN LIKE @SN AND WT LIKE @WT AND NF LIKE @NF AND GE LIKE @GE";

                SqlCeCommand cmd = new SqlCeCommand(sql, _connection);
                // Only progr comes from the caller. SN, WT, NF and GE are read from App.GB at call
                // time, so those globals must already hold the current values. Each value is used
                // in LIKE as given, with no wildcards added.
                cmd.Parameters.AddWithValue("PROGR", progr);
                cmd.Parameters.AddWithValue("SN", App.GB.codiceSpec);
                cmd.Parameters.AddWithValue("WT", App.GB.quantitaSpecie);
                cmd.Parameters.AddWithValue("NF", App.GB.numeroSpecieSbarco);
                cmd.Parameters.AddWithValue("GE", App.GB.codiceAttrezzo);


                SqlCeDataAdapter da = new SqlCeDataAdapter();
                _connection.Open();
                da.SelectCommand = cmd;
                // The result table is always named FAOGSA, whatever tabella was queried, so
                // callers must look it up under that name.
                da.Fill(ds, "FAOGSA");
                _connection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            return ds;
        }

        /// <summary>
        /// Loads the parameterless SELECT_NOME_CODICE resource query into a table named MV2JSPEC,
        /// with the same message-box handling as the other DataSet readers.
        /// </summary>
        public DataSet select()
        {
            DataSet ds = new DataSet();
            SqlCeConnection _connection = new SqlCeConnection();
            try
            {
                // Configura l'istanza della connessione, utilizzando la SqlCeConnectionStringBuilder
                SqlCeConnectionStringBuilder builder = new SqlCeConnectionStringBuilder();
                builder.DataSource = App.GB.connstr;

                _connection = new SqlCeConnection();
                _connection.ConnectionString = App.GB.connstr;

                core.sqlString s = new core.sqlString();

                String sql = s.getSqlString(Resources.T_MV2JSPEC.SELECT_NOME_CODICE);

                SqlCeCommand cmd = new SqlCeCommand(sql, _connection);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                _connection.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JSPEC");
                _connection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            return ds;
        }

        /// <summary>
        /// Removes every row of MV2JSPEC, since there is no WHERE clause. The return value reports
        /// failure: it is true only when an exception was caught and shown, and false when
        /// ExecuteNonQuery completed.
        /// </summary>
        public bool delete()
        {
            try
            {
                SqlCeConnection _connection = new SqlCeConnection(App.GB.connstr);

                String sql = "DELETE FROM MV2JSPEC";

                SqlCeCommand cmd = new SqlCeCommand(sql, _connection);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                _connection.Open();

                cmd.ExecuteNonQuery();

                _connection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "delete MV2JSPEC",
                 System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, System.Windows.TextAlignment.Center, "", "", "");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first column of the first row that SELECT_CODE yields for nome_specie. A
        /// DBNull value comes back as an empty string through ToString.
        /// </summary>
        public String restituisci_codice(String nome_specie)
        {
            DataSet ds = new DataSet();
            SqlCeConnection _connection = new SqlCeConnection();
            String codice = null;
            try
            {
                // Configura l'istanza della connessione, utilizzando la SqlCeConnectionStringBuilder
                SqlCeConnectionStringBuilder builder = new SqlCeConnectionStringBuilder();
                builder.DataSource = App.GB.connstr;

                _connection = new SqlCeConnection();
                _connection.ConnectionString = App.GB.connstr;

                _connection.Open();

                core.sqlString s = new core.sqlString();

                String sql = s.getSqlString(Resources.T_MV2JSPEC.SELECT_CODE);

                SqlCeCommand cmd = new SqlCeCommand(sql, _connection);
                cmd.Parameters.AddWithValue("NOME", nome_specie);

                SqlCeDataReader reader = cmd.ExecuteReader();
                // The result of Read is not tested. When no row matches, GetValue throws, the
                // empty catch swallows the exception, and the method returns null with no message.
                reader.Read();


                codice = reader.GetValue(0).ToString();

                reader.Close();
                _connection.Close();


            }
            catch (Exception e)
            {
            }
            return codice;
        }

        /// <summary>
        /// Reverse of restituisci_codice: binds codice_specie to CODICE for SELECT_NAME_VIA_CODE
        /// and returns the first column of the first row. The result is null when nothing matches
        /// or anything throws.
        /// </summary>
        public String restituisci_nome_via_codice(String codice_specie)
        {
            DataSet ds = new DataSet();
            SqlCeConnection _connection = new SqlCeConnection();
            String codice = null;
            try
            {
                // Configura l'istanza della connessione, utilizzando la SqlCeConnectionStringBuilder
                SqlCeConnectionStringBuilder builder = new SqlCeConnectionStringBuilder();
                builder.DataSource = App.GB.connstr;

                _connection = new SqlCeConnection();
                _connection.ConnectionString = App.GB.connstr;

                _connection.Open();

                core.sqlString s = new core.sqlString();

                String sql = s.getSqlString(Resources.T_MV2JSPEC.SELECT_NAME_VIA_CODE);

                SqlCeCommand cmd = new SqlCeCommand(sql, _connection);
                cmd.Parameters.AddWithValue("CODICE", codice_specie);

                SqlCeDataReader reader = cmd.ExecuteReader();
                reader.Read();


                codice = reader.GetValue(0).ToString();

                reader.Close();
                _connection.Close();


            }
            catch (Exception e)
            {
            }
            return codice;
        }

        /// <summary>
        /// Returns an open reader over the name query. The connection stays open so the caller can
        /// read, and closing the reader closes it too. The result is null if opening or
        /// executing failed.
        /// </summary>
        public SqlCeDataReader restituisci_nome()
        {
            SqlCeDataReader reader = null;
            SqlCeConnection _connection = new SqlCeConnection();
            try
            {
                // Configura l'istanza della connessione, utilizzando la SqlCeConnectionStringBuilder
                SqlCeConnectionStringBuilder builder = new SqlCeConnectionStringBuilder();
                builder.DataSource = App.GB.connstr;

                _connection = new SqlCeConnection();
                _connection.ConnectionString = App.GB.connstr;

                _connection.Open();

                core.sqlString s = new core.sqlString();

                String sql = s.getSqlString(Resources.T_MV2JSPEC.SELECT_NAME);

                SqlCeCommand cmd = new SqlCeCommand(sql, _connection);

                reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception e)
            {
                
            }

            return reader;
        }
        
        /// <summary>
        /// Has the same contract as restituisci_nome, for the SELECT_DISTINCT query. The reader
        /// owns its connection through CommandBehavior.CloseConnection, so the caller must close
        /// it. A null return means Open or ExecuteReader threw.
        /// </summary>
        public SqlCeDataReader restituisci_codici_senza_duplicati()
        {
            SqlCeDataReader reader = null;
            SqlCeConnection _connection = new SqlCeConnection();
            try
            {
                // Configura l'istanza della connessione, utilizzando la SqlCeConnectionStringBuilder
                SqlCeConnectionStringBuilder builder = new SqlCeConnectionStringBuilder();
                builder.DataSource = App.GB.connstr;

                _connection = new SqlCeConnection();
                _connection.ConnectionString = App.GB.connstr;

                _connection.Open();

                core.sqlString s = new core.sqlString();

                String sql = s.getSqlString(Resources.T_MV2JSPEC.SELECT_DISTINCT);

                SqlCeCommand cmd = new SqlCeCommand(sql, _connection);

                reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception e)
            {
            }

            return reader;

        }

        /// <summary>
        /// Returns the first column of the SELECT_SUM query, truncated to an int. It returns 0 if
        /// there are no rows, if the sum is DBNull, or if anything else throws.
        /// </summary>
        public int restituisci_somma_quantita(String codice)
        {
            int s = 0;
            SqlCeDataReader reader = null;
            SqlCeConnection _connection = new SqlCeConnection();
            try
            {
                // Configura l'istanza della connessione, utilizzando la SqlCeConnectionStringBuilder
                SqlCeConnectionStringBuilder builder = new SqlCeConnectionStringBuilder();
                builder.DataSource = App.GB.connstr;

                _connection = new SqlCeConnection();
                _connection.ConnectionString = App.GB.connstr;

                _connection.Open();

                core.sqlString str = new core.sqlString();

                String sql = str.getSqlString(Resources.T_MV2JSPEC.SELECT_SUM);

                SqlCeCommand cmd = new SqlCeCommand(sql, _connection);
                cmd.Parameters.AddWithValue("codice", codice);
                reader = cmd.ExecuteReader();
                reader.Read();
                // Convert.ToDecimal accepts any numeric type of sum, and the cast to int drops the
                // fraction toward zero: 12.9 becomes 12 and -3.7 becomes -3. A sum outside the int
                // range raises OverflowException, which also ends in 0.
                s = (int)Convert.ToDecimal(reader.GetValue(0));
            }
            catch (Exception e)
            {

            }
            finally
            {
                // The reader is still null when Open or ExecuteReader threw, so it is closed only
                // when it was created.
                if (reader != null) reader.Close();
                _connection.Close();
            }
            return s;
        }

        /// <summary>
        /// Deletes the rows with the given code. Any failure is ignored and the caller is not told;
        /// the connection is closed when it ends.
        /// </summary>
        public void elimina_via_codice(String codice)
        {       
            SqlCeConnection _connection = new SqlCeConnection();
            try
            {
                // Configura l'istanza della connessione, utilizzando la SqlCeConnectionStringBuilder
                SqlCeConnectionStringBuilder builder = new SqlCeConnectionStringBuilder();
                builder.DataSource = App.GB.connstr;

                _connection = new SqlCeConnection();
                _connection.ConnectionString = App.GB.connstr;

                _connection.Open();

                core.sqlString s = new core.sqlString();

                String sql = s.getSqlString(Resources.T_MV2JSPEC.DELETE_WHERE_CODE);

                SqlCeCommand cmd = new SqlCeCommand(sql, _connection);
                // The affected-row count from ExecuteNonQuery is discarded, so a code that matches
                // no rows looks the same to the caller as a completed delete.
                cmd.Parameters.AddWithValue("CODICE", codice);

                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
            }
            finally
            {
                _connection.Close();
            }

        }

        /// <summary>
        /// Builds the WHERE clause from constant fragments only, and the search text travels in the
        /// nome parameter. perCodiceFAO selects the CODE filter, otherwise the NAME filter. The
        /// returned NAME column is NAME and CODE joined by " - ".
        /// </summary>
        public DataSet selectSpecie(String nomeSpecie, String tonnorosso, bool perCodiceFAO)
        {

            DataSet ds = new DataSet();

            try
            {
                SqlCeConnection _connection = new SqlCeConnection(App.GB.connstr);

                String sql = "SELECT CODE, NAME + ' - ' + CODE AS NAME, FLAG_PREVISTA, FLAG_IMBALLAGGIO FROM MV2JSPEC WHERE ";

                if (perCodiceFAO)
                    sql += " CODE LIKE @nome ";
                else
                    sql += "(NAME LIKE @nome )";

                // tonnorosso must not be null, because Equals is called on it; a null throws
                // NullReferenceException, which the catch shows as a message. Only the exact
                // string "1" adds the exclusion of CODE 'BFT'.
                if (tonnorosso.Equals("1"))
                    sql += " AND CODE<>'BFT' ";

                // Every branch ends with this filter, so rows with an end date never appear. Its
                // leading AND depends on the CODE or NAME condition placed before it.
                sql += " AND FINE_VALIDITA IS NULL ";

                sql += " ORDER BY NAME";

                SqlCeCommand cmd = new SqlCeCommand(sql, _connection);
                // The search text is wrapped in % on both sides for a substring match: nomeSpecie
                // "TO" becomes "%TO%" and matches any NAME or CODE containing TO.
                cmd.Parameters.AddWithValue("nome", "%" + nomeSpecie + "%");

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                _connection.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JSPEC");
                _connection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            return ds;
        }

        /// <summary>
        /// Works as an existence check: it returns codice when a row with that CODE exists and ""
        /// otherwise, and on error it shows the message and also returns "". A null codice is sent
        /// as DBNull, and CODE=NULL matches no row. The loop keeps the last row read, which under
        /// the equality filter holds the same value as any other row.
        /// </summary>
        public String selectCodiceSpec(String codice)
        {
            String code = "";
            try
            {

                DataSet ds = new DataSet();
                SqlCeConnection _connection = new SqlCeConnection(App.GB.connstr);

                _connection.Open();
                String sql = "Select CODE From MV2JSPEC where CODE=@CODE";

                SqlCeCommand comm = new SqlCeCommand(sql, _connection);
                comm.Parameters.AddWithValue("@CODE", (object)codice ?? DBNull.Value);
                SqlCeDataReader reader = comm.ExecuteReader();

                if (reader != null)
                    while (reader.Read())
                    {
                        code = reader[0].ToString();
                    }
                _connection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            return code;
        }

        /// <summary>
        /// Returns the count from ExecuteNonQuery, so 0 means either no row had that CODE or the
        /// update threw and its message was shown.
        /// </summary>
        public int aggiornaCodiceSpec(Specie specie)
        {
            int i = 0;
            try
            {
                SqlCeConnection _connection = new SqlCeConnection(App.GB.connstr);
                _connection.Open();

                core.sqlString str = new core.sqlString();

                String sql = str.getSqlString(Resources.T_MV2JSPEC.UPDATE);
                SqlCeCommand command = new SqlCeCommand(sql, _connection);
                command.Parameters.AddWithValue("@CODE", specie.Code);
                command.Parameters.AddWithValue("@NAME_SCIENT", specie.NameScient);
                command.Parameters.AddWithValue("@NAME_INGL", specie.NameIngl);
                command.Parameters.AddWithValue("@NAME", specie.Name);   

                // A null or empty DataFineValidita is sent as a DateTime-typed DBNull, so
                // @FINEVALIDITA carries SQL NULL rather than an empty string. Any other value goes
                // through AddWithValue with its own type.
                if (specie.DataFineValidita != null && !specie.DataFineValidita.Equals(""))
                    command.Parameters.AddWithValue("@FINEVALIDITA", specie.DataFineValidita);
                else
                    command.Parameters.Add("@FINEVALIDITA", SqlDbType.DateTime).Value = DBNull.Value; 

                i = command.ExecuteNonQuery();
                _connection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            return i;
        }

        /// <summary>
        /// Returns nothing, so a failed insert is visible only through the message box.
        /// </summary>
        public void inserisciCodiceSpec(Specie specie)
        {
            try
            {
                SqlCeConnection _connection = new SqlCeConnection(App.GB.connstr);
                core.sqlString str = new core.sqlString();

                String sql;

                // The same test picks between the INSERT and INSERTNODATA texts here and, further
                // down, decides whether @FINE_VALIDITA is bound. The two must change together so
                // that the parameters match the chosen query. The name is spelled @FINE_VALIDITA
                // here, unlike @FINEVALIDITA in aggiornaCodiceSpec.
                if (specie.DataFineValidita != null && !specie.DataFineValidita.Equals(""))
                      sql = str.getSqlString(Resources.T_MV2JSPEC.INSERT);
                else
                      sql = str.getSqlString(Resources.T_MV2JSPEC.INSERTNODATA);
                

                SqlCeCommand command = new SqlCeCommand(sql, _connection);
                command.Parameters.AddWithValue("@CODE", specie.Code);
                command.Parameters.AddWithValue("@NAME_SCIENT", specie.NameScient);
                command.Parameters.AddWithValue("@NAME_INGL", specie.NameIngl);
                command.Parameters.AddWithValue("@NAME", specie.Name);
                command.Parameters.AddWithValue("@FLAG_IMBALLAGGIO", specie.Flag_imballaggio);
                command.Parameters.AddWithValue("@FLAG_PREVISTA", specie.Flag_prevista);

                if (specie.DataFineValidita != null && !specie.DataFineValidita.Equals(""))
                    command.Parameters.AddWithValue("@FINE_VALIDITA", specie.DataFineValidita);


                _connection.Open();
                command.ExecuteNonQuery();
                _connection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Loads every column of every MV2JSPEC row with no filter. Unlike selectSpecie, it also
        /// returns rows whose FINE_VALIDITA is set.
        /// </summary>
        public DataSet selectSpeciePrimoAccesso()
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection _connection = new SqlCeConnection(App.GB.connstr);

                String sql = "SELECT * FROM MV2JSPEC AS SPE";
                SqlCeCommand cmd = new SqlCeCommand(sql, _connection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                _connection.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JSPEC");
                _connection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            return ds;
        }
    }
}
