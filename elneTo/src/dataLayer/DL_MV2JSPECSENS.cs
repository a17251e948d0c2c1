/*
 * Reads and writes the species table MV2JSPECSENS on a SQL Server Compact database, along with two
 * lookup tables and per-code totals and deletes on MV2JFSPE. Each method opens its own connection
 * from App.GB.connstr, runs one statement and closes, so no state is shared between calls. The
 * name searches and the name list keep only rows whose FINE_VALIDITA is null, so setting that
 * column through aggiornaCodiceSpec removes a species from them. Methods that show a message box
 * on failure return whatever they had built, usually an empty DataSet. The restituisci_ and
 * elimina_ methods swallow errors and return null, 0 or nothing.
 */
using elneTo.core;
using System;
using System.Data;
using System.Data.SqlServerCe;

namespace elneTo.dataLayer
{
    class DL_MV2JSPECSENS
    {
        /// <summary>
        /// Returns active species whose NAME matches nome_specie with LIKE, as CODE plus a display
        /// NAME built as "NAME - CODE", so NAME "A" and CODE "X1" give "A - X1". The value is bound
        /// as given, so the caller supplies any % wildcards, and without them only exact names
        /// match. The DataSet table is named DL_MV2JSPECSENS, unlike the MV2JSPECSENS name used by
        /// the other species selects.
        /// </summary>
        public DataSet select(string nome_specie)
        {
            DataSet selqry = new DataSet();
            SqlCeConnection SQLConn = new SqlCeConnection();
            try
            {
                SqlCeConnectionStringBuilder cnStringBuilder = new SqlCeConnectionStringBuilder();
                cnStringBuilder.DataSource = App.GB.connstr;
                SQLConn = new SqlCeConnection();
                SQLConn.ConnectionString = App.GB.connstr;

                sqlString sql = new sqlString();
                // imposto la stringa di selezione
                string strSS = "SELECT CODE, NAME + ' - ' + CODE AS NAME  FROM MV2JSPECSENS WHERE (NAME LIKE @NAME) AND FINE_VALIDITA is null ORDER BY NAME";
                SqlCeCommand selQry = new SqlCeCommand(strSS, SQLConn);
                selQry.Parameters.AddWithValue("NAME", nome_specie);

                // eseguo la select
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                // apro la connessione e la faccio puntare al SELECT COMMAND dell'adapter
                SQLConn.Open();
                // The connection is already open when Fill runs, so Fill leaves it open and the
                // Close below is what releases it.
                adapter.SelectCommand = selQry;
                // riempiamo il dataset con i risultati della query
                adapter.Fill(selqry, "DL_MV2JSPECSENS");
                // chiudiamo la connessione
                SQLConn.Close();
            }
            catch (System.Exception ex)
            {
                // On any failure the user sees the message and the method returns the DataSet as
                // it stands, usually with no tables, so callers that index Tables[0] need a table
                // count check.
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            return (selqry);
        }

        /// <summary>
        /// Lists every active species (FINE_VALIDITA null), sorted by NAME, with the same "NAME -
        /// CODE" display column, into a table named MV2JSPECSENS.
        /// </summary>
        public DataSet select()
        {
            DataSet selqry = new DataSet();
            SqlCeConnection SQLConn = new SqlCeConnection();
            try
            {
                SqlCeConnectionStringBuilder cnStringBuilder = new SqlCeConnectionStringBuilder();
                cnStringBuilder.DataSource = App.GB.connstr;
                SQLConn = new SqlCeConnection();
                SQLConn.ConnectionString = App.GB.connstr;

                sqlString sql = new sqlString();
                // imposto la stringa di selezione
                string strSS = "SELECT CODE, NAME + ' - ' + CODE AS NAME FROM MV2JSPECSENS WHERE FINE_VALIDITA is null ORDER BY NAME";
                SqlCeCommand selQry = new SqlCeCommand(strSS, SQLConn);

                // eseguo la select
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                // apro la connessione e la faccio puntare al SELECT COMMAND dell'adapter
                SQLConn.Open();
                adapter.SelectCommand = selQry;
                // riempiamo il dataset con i risultati della query
                adapter.Fill(selqry, "MV2JSPECSENS");
                // chiudiamo la connessione
                SQLConn.Close();
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            return (selqry);
        }

        /// <summary>
        /// Loads the whole MV2JSPECSENS_STAT table with every column. There is no filter or ORDER
        /// BY, so row order is whatever the engine returns.
        /// </summary>
        public DataSet selectStato()
        {
            DataSet selqry = new DataSet();
            SqlCeConnection SQLConn = new SqlCeConnection();
            try
            {
                SqlCeConnectionStringBuilder cnStringBuilder = new SqlCeConnectionStringBuilder();
                cnStringBuilder.DataSource = App.GB.connstr;
                SQLConn = new SqlCeConnection();
                SQLConn.ConnectionString = App.GB.connstr;

                sqlString sql = new sqlString();
                // imposto la stringa di selezione
                string strSS = "SELECT * FROM MV2JSPECSENS_STAT";
                SqlCeCommand selQry = new SqlCeCommand(strSS, SQLConn);

                // eseguo la select
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                // apro la connessione e la faccio puntare al SELECT COMMAND dell'adapter
                SQLConn.Open();
                adapter.SelectCommand = selQry;
                // riempiamo il dataset con i risultati della query
                adapter.Fill(selqry, "MV2JSPECSENS_STAT");
                // chiudiamo la connessione
                SQLConn.Close();
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            return (selqry);
        }

        /// <summary>
        /// Loads the whole MV2JSPECSENS_AZ table, unfiltered and unordered, following the same
        /// pattern as selectStato.
        /// </summary>
        public DataSet selectAzione()
        {
            DataSet selqry = new DataSet();
            SqlCeConnection SQLConn = new SqlCeConnection();
            try
            {
                SqlCeConnectionStringBuilder cnStringBuilder = new SqlCeConnectionStringBuilder();
                cnStringBuilder.DataSource = App.GB.connstr;
                SQLConn = new SqlCeConnection();
                SQLConn.ConnectionString = App.GB.connstr;

                sqlString sql = new sqlString();
                // imposto la stringa di selezione
                string strSS = "SELECT * FROM MV2JSPECSENS_AZ";
                SqlCeCommand selQry = new SqlCeCommand(strSS, SQLConn);

                // eseguo la select
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                // apro la connessione e la faccio puntare al SELECT COMMAND dell'adapter
                SQLConn.Open();
                adapter.SelectCommand = selQry;
                // riempiamo il dataset con i risultati della query
                adapter.Fill(selqry, "MV2JSPECSENS_AZ");
                // chiudiamo la connessione
                SQLConn.Close();
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            return (selqry);
        }

        /// <summary>
        /// Removes every row of MV2JSPECSENS, active or expired. The result reads as an error flag:
        /// false after the delete has run, true when an exception was caught and shown.
        /// </summary>
        public bool delete()
        {
            try
            {
                SqlCeConnection SQLConn = new SqlCeConnection(App.GB.connstr);
                // imposto la stringa di selezione
                string strSS = "DELETE FROM MV2JSPECSENS";
                SqlCeCommand selQry = new SqlCeCommand(strSS, SQLConn);
             
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();

                //apro la connessione e la faccio puntare al SELECT COMMAND dell'adapter
                SQLConn.Open();
                selQry.ExecuteNonQuery();
                SQLConn.Close();
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "delete MV2JSPECSENS", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, System.Windows.TextAlignment.Center, "", "", "");
                return (true);
            }
            return (false);
        }

        /// <summary>
        /// Looks up CODE by exact NAME and ignores FINE_VALIDITA, so expired species resolve too.
        /// Pass the bare NAME column value, because the "NAME - CODE" strings produced by the
        /// selects are a different string from the stored NAME.
        /// </summary>
        public string restituisci_codice(string nome_specie)
        {
            DataSet selqry = new DataSet();
            SqlCeConnection SQLConn = new SqlCeConnection();
            string ret = null;
            try
            {
                SqlCeConnectionStringBuilder cnStringBuilder = new SqlCeConnectionStringBuilder();
                cnStringBuilder.DataSource = App.GB.connstr;
                SQLConn = new SqlCeConnection();
                SQLConn.ConnectionString = App.GB.connstr;
                SQLConn.Open();

                sqlString sql = new sqlString();
                // imposto la stringa di selezione
                string strSS = "SELECT CODE  FROM [MV2JSPECSENS] WHERE NAME = @NOME ";
                SqlCeCommand selQry = new SqlCeCommand(strSS, SQLConn);
                selQry.Parameters.AddWithValue("NOME", nome_specie);
                SqlCeDataReader dt = selQry.ExecuteReader();
                // With no match, Read returns false and GetValue throws, and the empty catch then
                // leaves ret null. With several rows of the same NAME, only the first row's CODE
                // comes back, and a NULL CODE becomes "" through DBNull's ToString.
                dt.Read();
                ret = dt.GetValue(0).ToString();
                dt.Close();

                SQLConn.Close();
            }
            catch (System.Exception ex)
            {
            }
            return (ret);
        }


        /// <summary>
        /// Works like restituisci_codice in the other direction, from exact CODE to NAME, and also
        /// ignores FINE_VALIDITA. It returns null when the code is absent or on any error.
        /// </summary>
        public string restituisci_nome_via_codice(string codice_specie)
        {
            DataSet selqry = new DataSet();
            SqlCeConnection SQLConn = new SqlCeConnection();
            string ret = null;
            try
            {
                SqlCeConnectionStringBuilder cnStringBuilder = new SqlCeConnectionStringBuilder();
                cnStringBuilder.DataSource = App.GB.connstr;
                SQLConn = new SqlCeConnection();
                SQLConn.ConnectionString = App.GB.connstr;
                SQLConn.Open();

                sqlString sql = new sqlString();
                // imposto la stringa di selezione
                string strSS = "SELECT NAME  FROM [MV2JSPECSENS] WHERE CODE = @CODICE ";
                SqlCeCommand selQry = new SqlCeCommand(strSS, SQLConn);
                selQry.Parameters.AddWithValue("CODICE", codice_specie);
                SqlCeDataReader dt = selQry.ExecuteReader();
                dt.Read();
                ret = dt.GetValue(0).ToString();
                dt.Close();

                SQLConn.Close();
            }
            catch (System.Exception ex)
            {
            }
            return (ret);
        }

        /// <summary>
        /// Returns an open reader over the NAME of each active species, in no set order.
        /// CommandBehavior.CloseConnection ties the connection to the reader, so the caller owns it
        /// and closing the reader closes the connection. A null return means the open or the query
        /// failed.
        /// </summary>
        public SqlCeDataReader restituisci_nome()
        {
            SqlCeDataReader ret = null;
            SqlCeConnection SQLConn = new SqlCeConnection();
            try
            {
                SqlCeConnectionStringBuilder cnStringBuilder = new SqlCeConnectionStringBuilder();
                cnStringBuilder.DataSource = App.GB.connstr;
                SQLConn = new SqlCeConnection();
                SQLConn.ConnectionString = App.GB.connstr;
                SQLConn.Open();

                sqlString sql = new sqlString();
                // imposto la stringa di selezione
                string strSS = "SELECT NAME  FROM [MV2JSPECSENS] WHERE FINE_VALIDITA is null";
                SqlCeCommand selQry = new SqlCeCommand(strSS, SQLConn);
                ret = selQry.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (System.Exception ex)
            {
            }
            return (ret);
        }

        /// <summary>
        /// Reads from MV2JFSPE, not the species table, and returns each distinct SN once. The
        /// result is an open reader that the caller must close, which also closes its connection,
        /// or null on failure.
        /// </summary>
        public SqlCeDataReader restituisci_codici_senza_duplicati()
        {
            SqlCeDataReader ret = null;
            SqlCeConnection SQLConn = new SqlCeConnection();
            try
            {
                SqlCeConnectionStringBuilder cnStringBuilder = new SqlCeConnectionStringBuilder();
                cnStringBuilder.DataSource = App.GB.connstr;
                SQLConn = new SqlCeConnection();
                SQLConn.ConnectionString = App.GB.connstr;
                SQLConn.Open();

                sqlString sql = new sqlString();
                // imposto la stringa di selezione
                string strSS = "SELECT DISTINCT SN FROM [MV2JFSPE]";
                SqlCeCommand selQry = new SqlCeCommand(strSS, SQLConn);
                ret = selQry.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (System.Exception ex)
            {
            }
            return (ret);
        }

        /// <summary>
        /// Total WT for one SN code, truncated to an int. With no matching rows SUM yields NULL,
        /// the conversion throws, and the result is 0.
        /// </summary>
        public int restituisci_somma_quantita(string codice)
        {
            int ret = 0;
            SqlCeDataReader dt = null;
            SqlCeConnection SQLConn = new SqlCeConnection();
            try
            {
                SqlCeConnectionStringBuilder cnStringBuilder = new SqlCeConnectionStringBuilder();
                cnStringBuilder.DataSource = App.GB.connstr;
                SQLConn = new SqlCeConnection();
                SQLConn.ConnectionString = App.GB.connstr;
                SQLConn.Open();

                sqlString sql = new sqlString();
                // imposto la stringa di selezione
                string strSS = "SELECT SUM(WT) AS SOMMA FROM [MV2JFSPE] WHERE SN = @codice ";
                SqlCeCommand selQry = new SqlCeCommand(strSS, SQLConn);
                selQry.Parameters.AddWithValue("codice", codice);
                dt = selQry.ExecuteReader();
                dt.Read();
                // Convert.ToDecimal takes the numeric sum, so WT values 2.5 and 3.75 give 6.25,
                // which the cast cuts to 6, and -3.9 would become -3. A sum outside int range
                // makes the cast throw OverflowException, and the result stays 0.
                ret = (int)Convert.ToDecimal(dt.GetValue(0));
            }
            catch (System.Exception ex)
            {
            }
            finally
            {
                // The finally block closes the reader and the connection whether or not the sum
                // succeeded. dt is still null when the failure came before ExecuteReader.
                if (dt != null)
                    dt.Close();
                SQLConn.Close();
            }
            return (ret);
        }

        /// <summary>
        /// Deletes every MV2JFSPE row with the given SN. Failures are swallowed, so the caller gets
        /// no sign that nothing was deleted, and finally closes the connection either way.
        /// </summary>
        public void elimina_via_codice(string codice)
        {
            SqlCeConnection SQLConn = new SqlCeConnection();
            try
            {
                SqlCeConnectionStringBuilder cnStringBuilder = new SqlCeConnectionStringBuilder();
                cnStringBuilder.DataSource = App.GB.connstr;
                SQLConn = new SqlCeConnection();
                SQLConn.ConnectionString = App.GB.connstr;
                SQLConn.Open();

                sqlString sql = new sqlString();
                // imposto la stringa di selezione
                string strSS = "DELETE FROM [MV2JFSPE] WHERE SN = @CODICE ";
                SqlCeCommand selQry = new SqlCeCommand(strSS, SQLConn);
                selQry.Parameters.AddWithValue("CODICE", codice);
                selQry.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
            }
            finally
            {
                SQLConn.Close();
            }
        }

        /// <summary>
        /// Searches active species for a substring: perCodiceFAO chooses CODE or NAME as the
        /// matched column, and nomeSpecie is wrapped in % on both sides. The result adds
        /// FLAG_PREVISTA and FLAG_IMBALLAGGIO to the usual CODE and display NAME.
        /// </summary>
        public DataSet selectSpecie(string nomeSpecie, string tonnorosso, bool perCodiceFAO)
        {
            DataSet selqry = new DataSet();
            try
            {
                SqlCeConnection SQLConn = new SqlCeConnection(App.GB.connstr); ;
                // imposto la stringa di selezione
                string strSS = "SELECT CODE, NAME + ' - ' + CODE AS NAME, FLAG_PREVISTA, FLAG_IMBALLAGGIO FROM MV2JSPECSENS WHERE ";
                if (perCodiceFAO)
                    strSS += " CODE LIKE @NOMESPECIE ";
                else
                    strSS += "(NAME LIKE @NOMESPECIE )";
                // When tonnorosso is "1", the BFT code is dropped from the results, and any other
                // string keeps it. A null tonnorosso throws here, which leads to the message box
                // and an empty DataSet.
                if (tonnorosso.Equals("1"))
                    strSS += " AND CODE<>'BFT' ";
                // With nomeSpecie "TU", perCodiceFAO true and tonnorosso "1", the text becomes
                // WHERE CODE LIKE @NOMESPECIE AND CODE<>'BFT' AND FINE_VALIDITA IS NULL ORDER BY
                // NAME, with @NOMESPECIE bound to "%TU%". Each branch appends a condition right
                // after WHERE, so the clause is never empty.
                strSS += " AND FINE_VALIDITA IS NULL ";
                strSS += " ORDER BY NAME";
                SqlCeCommand selQry = new SqlCeCommand(strSS, SQLConn);
                // An empty or null nomeSpecie yields "%%", which matches every non-null value of
                // the chosen column.
                selQry.Parameters.AddWithValue("@NOMESPECIE", "%" + nomeSpecie + "%");

                // eseguo la select
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                // apro la connessione e la faccio puntare al SELECT COMMAND dell'adapter
                SQLConn.Open();
                adapter.SelectCommand = selQry;
                // riempiamo il dataset con i risultati della query
                adapter.Fill(selqry, "MV2JSPECSENS");
                // chiudiamo la connessione
                SQLConn.Close();
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            return (selqry);
        }

        /// <summary>
        /// Checks whether a code exists: it returns the CODE when a row has CODE equal to codice,
        /// otherwise "". A null codice is bound as "", and expired rows count as existing because
        /// FINE_VALIDITA is not checked.
        /// </summary>
        public string selectCodiceSpec(string codice)
        {
            string ret = "";
            try
            {
                DataSet selqry = new DataSet();
                SqlCeConnection SQLConn = new SqlCeConnection(App.GB.connstr); ;
                SQLConn.Open();
                // imposto la stringa di selezione
                string strSS = "Select CODE From MV2JSPECSENS where CODE=@CODE";
                SqlCeCommand selQry = new SqlCeCommand(strSS, SQLConn);
                selQry.Parameters.AddWithValue("@CODE", codice ?? "");
                SqlCeDataReader dr = selQry.ExecuteReader();
                if (dr != null)
                {
                    // If several rows matched, the loop leaves the last row's CODE in ret.
                    while (dr.Read())
                    {
                        ret = dr[0].ToString();
                    }
                }
                // chiudiamo la connessione
                SQLConn.Close();
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            return (ret);
        }

        /// <summary>
        /// Rewrites NAME, NAME-SCIENT, NAME-INGL and FINE_VALIDITA of the row whose CODE equals
        /// specie.Code. It returns the row count from ExecuteNonQuery, which is 0 when no row has
        /// that code or when an error was shown.
        /// </summary>
        public int aggiornaCodiceSpec(elneTo.businessLayer.Specie specie)
        {
            int ret = 0;
            try
            {
                SqlCeConnection SQLConn = new SqlCeConnection(App.GB.connstr);
                SQLConn.Open();

                sqlString sql = new sqlString();
                // imposto la stringa di selezione
                string strSS = @"UPDATE [MV2JSPECSENS]
                                SET   [NAME]=@NAME,
                                [NAME-SCIENT]=@NAME_SCIENT,
                                [NAME-INGL]=@NAME_INGL,
                                [FINE_VALIDITA]=@FINEVALIDITA
                                WHERE [CODE] = @CODE";
                SqlCeCommand selQry = new SqlCeCommand(strSS, SQLConn);
                selQry.Parameters.AddWithValue("@CODE", specie.Code);
                selQry.Parameters.AddWithValue("@NAME_SCIENT", specie.NameScient);
                selQry.Parameters.AddWithValue("@NAME_INGL", specie.NameIngl);
                selQry.Parameters.AddWithValue("@NAME", specie.Name);
                // A null or empty DataFineValidita stores NULL, which puts the species back into
                // the lists filtered on FINE_VALIDITA is null. Any other value is bound as given
                // and hides the species from them.
                if (specie.DataFineValidita != null && !specie.DataFineValidita.Equals(""))
                    selQry.Parameters.AddWithValue("@FINEVALIDITA", specie.DataFineValidita);
                else
                    selQry.Parameters.Add("@FINEVALIDITA", SqlDbType.DateTime).Value = DBNull.Value;
                ret = selQry.ExecuteNonQuery();
                SQLConn.Close();
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            return (ret);
        }

        /// <summary>
        /// Inserts one species. FINE_VALIDITA is left out of the column list when DataFineValidita
        /// is null or empty, so the table decides what an omitted column holds. The SQL choice and
        /// the extra parameter use the same test, which keeps them in step.
        /// </summary>
        public void inserisciCodiceSpec(elneTo.businessLayer.Specie specie)
        {
            try
            {
                SqlCeConnection SQLConn = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();
                // imposto la stringa di inserimento
                string sqlIns;
                if (specie.DataFineValidita != null && !specie.DataFineValidita.Equals(""))
                    sqlIns = "INSERT INTO [MV2JSPECSENS]([CODE],[NAME-SCIENT],[NAME-INGL],[NAME],[FINE_VALIDITA])" +
                        "VALUES(@CODE,@NAME_SCIENT,@NAME_INGL,@NAME,@FINE_VALIDITA);";
                else
                    sqlIns = "INSERT INTO [MV2JSPECSENS]([CODE],[NAME-SCIENT],[NAME-INGL],[NAME])" +
                        "VALUES(@CODE,@NAME_SCIENT,@NAME_INGL,@NAME);";

                SqlCeCommand selQry = new SqlCeCommand(sqlIns, SQLConn);
                selQry.Parameters.AddWithValue("@CODE", specie.Code);
                selQry.Parameters.AddWithValue("@NAME_SCIENT", specie.NameScient);
                selQry.Parameters.AddWithValue("@NAME_INGL", specie.NameIngl);
                selQry.Parameters.AddWithValue("@NAME", specie.Name);
                if (specie.DataFineValidita != null && !specie.DataFineValidita.Equals(""))
                    selQry.Parameters.AddWithValue("@FINE_VALIDITA", specie.DataFineValidita);

                // Errors such as a rejected insert reach the catch and are only shown to the user,
                // and the caller gets no result to check.
                SQLConn.Open();
                selQry.ExecuteNonQuery();
                SQLConn.Close();
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Loads every species row with all columns, including expired ones, unlike the filtered
        /// selects.
        /// </summary>
        public DataSet selectSpeciePrimoAccesso()
        {
            DataSet selqry = new DataSet();
            try
            {
                SqlCeConnection SQLConn = new SqlCeConnection(App.GB.connstr); ;
                // imposto la stringa di selezione
                string strSS = "SELECT * FROM MV2JSPECSENS AS SPE";
                SqlCeCommand selQry = new SqlCeCommand(strSS, SQLConn);

                // eseguo la select
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                // apro la connessione e la faccio puntare al SELECT COMMAND dell'adapter
                SQLConn.Open();
                adapter.SelectCommand = selQry;
                // riempiamo il dataset con i risultati della query
                adapter.Fill(selqry, "MV2JSPECSENS");
                // chiudiamo la connessione
                SQLConn.Close();
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            return (selqry);
        }

    }

}
