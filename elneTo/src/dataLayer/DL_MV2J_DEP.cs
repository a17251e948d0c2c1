/*
 * Reads and writes departure rows in the MV2J_DEP table of a SQL Server Compact database whose
 * connection string comes from App.GB.connstr. Rows are identified by PROGR, the identity value
 * that insert hands back. A null COD_INVIO marks a departure not yet sent, and FLAG_TONNOROSSO
 * splits the rows into two groups that most queries filter on. Apart from restituisceMessaggio,
 * which reads through Utility.selectMessaggio, each method opens its own connection and runs one
 * statement, either inline or loaded by sqlString.getSqlString from a Resources key. Most methods
 * catch every exception, show it in a MessageBoxEx warning and return an empty DataSet, "", 0 or
 * false, so callers cannot tell a missing row from a failed query.
 */
using elneTo.core;
using System;
using System.Data;
using System.Data.SqlServerCe;
using elneTo.businessLayer;

namespace elneTo.dataLayer
{
    /// <summary>
    /// Has no fields, so every call is independent and an instance can be created wherever it is
    /// needed; all shared values come from App.GB.
    /// </summary>
    class DL_MV2J_DEP
    {
        public DataSet select(string ir, string cf)
        {
            DataSet ds = new DataSet();

            // Declared outside the try so the finally block can reach it and close the connection
            // whether the fill succeeds or throws.
            SqlCeConnection _connection = null;
            try
            {
                _connection = new SqlCeConnection(App.GB.connstr);
                sqlString str = new sqlString();

                string _sqlStr = str.getSqlString(Resources.T_MV2J_DEP.SELECT);

                SqlCeCommand cmd = new SqlCeCommand(_sqlStr, _connection);

                cmd.Parameters.AddWithValue("@CF", cf);
                cmd.Parameters.AddWithValue("@IR", ir);

                SqlCeDataAdapter da = new SqlCeDataAdapter();

                // The connection is opened before Fill, so the adapter leaves it open afterwards;
                // the finally block is what closes it.
                _connection.Open();
                da.SelectCommand = cmd;
                // Results go into a table named by App.GB.tabellaPartenza, the same name the other
                // select methods use, so callers read every variant the same way.
                da.Fill(ds, App.GB.tabellaPartenza);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero della partenza.Impossibile proseguire.\n" + ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center);
            }
            finally
            {
                _connection.Close();
            }

            // On error the DataSet is still returned, just without the table, so callers should
            // check Tables.Count before indexing.
            return ds;
        }

        /// <summary>
        /// Loads the departure with the given PROGR, filtered by the red-tuna flag, using the SQL
        /// stored under SELECTCONDITIONPROGR; rows land in the App.GB.tabellaPartenza table.
        /// </summary>
        public DataSet selectConditionProgr(string progr, string tonnoRosso)
        {
            DataSet ds = new DataSet();
            sqlString str = new sqlString();

            string _sqlStr = str.getSqlString(Resources.T_MV2J_DEP.SELECTCONDITIONPROGR);

            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand command = new SqlCeCommand(_sqlStr, connection);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                connection.Open();
                
                // Parameters are added after Open but before Fill runs the command, which is all
                // the command needs.
                command.Parameters.AddWithValue("@PROGR", progr);
                command.Parameters.AddWithValue("@FLAG_TONNOROSSO", tonnoRosso);

                adapter.SelectCommand = command;
                adapter.Fill(ds, App.GB.tabellaPartenza);
                connection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center);
            }

            return ds;
        }


        /// <summary>
        /// Same lookup by PROGR without the flag filter, with the column list inline: only DA_TI,
        /// PO, FLAG_TONNOROSSO and ID_TRIP are returned.
        /// </summary>
        public DataSet selectConditionProgr(string progr)
        {
            DataSet ds = new DataSet();

            string _sqlStr = "SELECT DA_TI,PO,FLAG_TONNOROSSO,ID_TRIP " +
                            " FROM MV2J_DEP " +
                            " WHERE (PROGR = @PROGR) ";

            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand command = new SqlCeCommand(_sqlStr, connection);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                connection.Open();
                
                command.Parameters.AddWithValue("@PROGR", progr);

                adapter.SelectCommand = command;
                // Uses the same table name as the other selects even though the column set is
                // narrower, so callers must not expect columns beyond these four.
                adapter.Fill(ds, App.GB.tabellaPartenza);
                connection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center);
            }

            return ds;
        }

        /// <summary>
        /// Interroga la tabella MV2J_DEP per recuperare l'ultimo progressivo inserito
        /// </summary>
        /// <returns></returns>
        public String selectProgrMax()
        {
            // Result holder named PROGR; progr stays "" when nothing is found or the query fails.
            DataSet ds = new DataSet();
            String progr = "";
            SqlCeConnection _connection = null;
            try
            {
                _connection = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand cmd = new SqlCeCommand("SELECT MAX(PROGR) as PROGR FROM MV2J_DEP", _connection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                // Fill runs while the connection is still closed, so the adapter opens and closes
                // it around the query by itself.
                da.Fill(ds, "PROGR");
                _connection.Open();
                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        // MAX over an empty table still yields one row holding DBNull, and
                        // DBNull.ToString() is "", so an empty table also returns "". Example:
                        // PROGR values 3 and 8 give "8".
                        progr = ds.Tables[0].Rows[0]["PROGR"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center);
            }
            finally
            {
                _connection.Close();
            }
            return progr;
        }

        /// <summary>
        /// Interroga la tabella MV2J_DEP per recuperare l'ultimo progressivo inserito
        /// </summary>
        /// <returns></returns>
        public string selectMaxProgrNotInvi(string tonnoRosso)
        {
            DataSet ds = new DataSet();
            string progr = "";

            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                SqlCeCommand command = new SqlCeCommand("SELECT MAX(PROGR) FROM MV2J_DEP WHERE COD_INVIO IS NULL AND FLAG_TONNOROSSO = @FLAG_TONNOROSSO ", connection);
                command.Parameters.AddWithValue("@FLAG_TONNOROSSO", tonnoRosso);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                adapter.SelectCommand = command;
                adapter.Fill(ds, "MAX");
                connection.Close();
                DataTable dt = ds.Tables["MAX"];

                // The aggregate always returns one row, so this check only guards the indexer; the
                // empty case is handled by the DBNull-to-"" conversion.
                if (dt.Rows.Count != 0)
                {
                    progr = dt.Rows[0][0].ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center);
            }
            return progr;
        }
        
        /// <summary>
        /// Returns the second-highest PROGR for the given flag, sent or not, falling back to the
        /// highest when only one row exists.
        /// </summary>
        public string selectProgrPenultimaDep(string tonnoRosso)
        {
            DataSet ds = new DataSet();
            string progr = "";
            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                // Fetches every PROGR for the flag in descending order, although only the first
                // two rows are read below.
                SqlCeCommand command = new SqlCeCommand("SELECT PROGR FROM MV2J_DEP WHERE FLAG_TONNOROSSO = @FLAG_TONNOROSSO ORDER BY PROGR DESC", connection);
                command.Parameters.AddWithValue("@FLAG_TONNOROSSO", tonnoRosso);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                adapter.SelectCommand = command;
                adapter.Fill(ds, "MAX");
                connection.Close();
                DataTable dt = ds.Tables["MAX"];

                if (dt.Rows.Count != 0)
                {
                    // Example: PROGR 7, 5, 3 give "5"; a single PROGR 4 gives "4"; no rows leaves
                    // "".
                    if (dt.Rows.Count == 1)
                    {
                        progr = dt.Rows[0][0].ToString();
                    }
                    else
                    {
                        progr = dt.Rows[1][0].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center);
            }
            return progr;
        }


        /// <summary>
        /// Highest PROGR among already sent departures (COD_INVIO IS NOT NULL) for the flag; ""
        /// when none, via the DBNull-to-"" conversion of MAX.
        /// </summary>
        public string selectMaxProgrInvi(string tonnoRosso)
        {
            DataSet ds = new DataSet();
            string progr = "";
            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                SqlCeCommand command = new SqlCeCommand("SELECT MAX(PROGR) FROM MV2J_DEP WHERE COD_INVIO IS NOT NULL AND FLAG_TONNOROSSO = @FLAG_TONNOROSSO ", connection);
                command.Parameters.AddWithValue("@FLAG_TONNOROSSO", tonnoRosso);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                adapter.SelectCommand = command;
                adapter.Fill(ds, "MAX");
                connection.Close();
                DataTable dt = ds.Tables["MAX"];

                if (dt.Rows.Count != 0)
                {
                    progr = dt.Rows[0][0].ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center);
            }
            return progr;
        }

        // Penultimo perchè non è sicuro di recuperare l'ultimo,
        // dato che se parte l'invio automatico arriverebbe una partenza delirium
        public string selectPenultimoProgrInvi(string tonnoRosso, out string idTrip)
        {

            DataSet ds = new DataSet();
            string progr = "";
            // An out parameter must be assigned before any exit, including the catch path, so it
            // is set to "" up front.
            idTrip = "";
            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                
                
                // The two highest PROGR values among the sent departures (COD_INVIO IS NOT NULL,
                // as in selectMaxProgrInvi) for the given flag. Rows[1] is the previous departure.
                string _sqlStr = "SELECT TOP 2 PROGR, ID_TRIP FROM MV2J_DEP WHERE COD_INVIO IS NOT NULL AND FLAG_TONNOROSSO = @FLAG_TONNOROSSO ORDER BY PROGR DESC";

                SqlCeCommand command = new SqlCeCommand(_sqlStr, connection);
                command.Parameters.AddWithValue("@FLAG_TONNOROSSO", tonnoRosso);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                adapter.SelectCommand = command;
                adapter.Fill(ds, "PROGR");
                connection.Close();

                DataTable dt = ds.Tables["PROGR"];
                // Row 0 is the most recent sent departure; it must exist and have a PROGR before
                // the previous one is considered.
                if(dt.Rows.Count > 0 && dt.Rows[0]["PROGR"] != DBNull.Value)
                {
                    // With only one sent departure there is no previous one, so both progr and
                    // idTrip stay "".
                    if (dt.Rows.Count == 1)
                    {
                        idTrip = "";
                    }
                    else
                    {
                        if (dt.Rows.Count >= 2 && dt.Rows[1]["PROGR"] != DBNull.Value)
                        {
                            // Concatenating with "" turns the value into a string, so a null
                            // ID_TRIP becomes "". Example: sent rows PROGR 9 (trip A) and 6 (trip
                            // B) return "6" with idTrip "B".
                            progr = "" + dt.Rows[1]["PROGR"];
                            idTrip = "" + dt.Rows[1]["ID_TRIP"];
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center);
            }
            return progr;
        }

        /// <summary>
        /// Same as selectMaxProgrInvi with the flag fixed to '1' in the SQL text instead of bound
        /// as a parameter.
        /// </summary>
        public string selectMaxProgrInviTonnoRosso()
        {
            DataSet ds = new DataSet();
            string progr = "";
            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                SqlCeCommand command = new SqlCeCommand("SELECT MAX(PROGR) FROM MV2J_DEP WHERE COD_INVIO IS NOT NULL AND FLAG_TONNOROSSO = '1' ", connection);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                adapter.SelectCommand = command;
                adapter.Fill(ds, "MAX");
                connection.Close();
                DataTable dt = ds.Tables["MAX"];

                if (dt.Rows.Count != 0)
                {
                    progr = dt.Rows[0][0].ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center);
            }
            return progr;
        }

        /// <summary>
        /// Inserts a departure with the SQL stored under Resources.T_MV2J_DEP.INSERT and returns
        /// the new PROGR, or 0 when the insert fails.
        /// </summary>
        public int insert(string ir, string cod_invio, string da_ti, string po, string cf, string flagTonnoRosso, bool modoPregresso, int gmt)
        {
            // Zero serves both as the placeholder bound to @PROGR below and as the result returned
            // on failure.
            int progr = 0;
            sqlString str = new sqlString();
            string _sqlStr = str.getSqlString(Resources.T_MV2J_DEP.INSERT);

            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                SqlCeCommand command = new SqlCeCommand(_sqlStr, connection);

                command.Parameters.AddWithValue("@IR", ir);
                // Passing the string "NULL" stores a database null in COD_INVIO, typed as Int,
                // which marks the departure as not yet sent for the IS NULL queries.
                if (cod_invio == "NULL") command.Parameters.Add("@COD_INVIO", SqlDbType.Int).Value = DBNull.Value;
                // Convert.ToDateTime parses with the current culture; text it cannot parse throws
                // FormatException, which the general catch shows as a message.
                command.Parameters.AddWithValue("@DA_TI", Convert.ToDateTime(da_ti));
                command.Parameters.AddWithValue("@PO", po);
                command.Parameters.AddWithValue("@CF", cf);
                command.Parameters.AddWithValue("@FLAG_TONNOROSSO", flagTonnoRosso);
                /*aggiunto questo campo perchè essendo un campo obbligatorio altrimenti andava in errore*/
                command.Parameters.AddWithValue("@PROGR", progr);
                // The mode is stored as "S" or "N"; SelectModoPregresso treats only "S" as true.
                if (modoPregresso) command.Parameters.AddWithValue("@PREGRESSO_ENABLE", "S");
                else command.Parameters.AddWithValue("@PREGRESSO_ENABLE", "N");
                command.Parameters.AddWithValue("@GMT", gmt);

                command.ExecuteNonQuery();

                // @@IDENTITY reports the last identity generated on this connection, so it must
                // run on the same open connection right after the insert and before Close.
                SqlCeCommand com = connection.CreateCommand();
                com.CommandText = "SELECT @@IDENTITY";
                // The identity value becomes the PROGR that the other methods use to address this
                // row.
                progr = Convert.ToInt32(com.ExecuteScalar());

                connection.Close();
            }
            catch (SqlCeException exs)
            {
                // Only this one SqlCe error code produces the invalid-date message; any other
                // SqlCeException is caught with no message and the method returns 0.
                if (exs.ErrorCode == -2147467259)
                    MessageBoxEx.Show("La data inserita non è valida.", "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center);
            }
            return progr;
        }

        /// <summary>
        /// Changes date, port and CF on every departure whose COD_INVIO is null, not on a single
        /// PROGR; example: two unsent rows are both updated and 2 is returned.
        /// </summary>
        public int update(string da_ti, string po, string cf)
        {
            int rows = 0;
            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                SqlCeCommand command = new SqlCeCommand("UPDATE MV2J_DEP SET DA_TI=@DA_TI,PO=@PO,CF=@CF WHERE COD_INVIO IS NULL", connection);
                command.Parameters.AddWithValue("@DA_TI", Convert.ToDateTime(da_ti));
                command.Parameters.AddWithValue("@PO", po);
                command.Parameters.AddWithValue("@CF", cf);
                // The affected row count is the result; it stays 0 when nothing matches or the
                // update fails.
                rows = command.ExecuteNonQuery();
                connection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center);
            }
            return rows;
        }

        /// <summary>
        /// Builds the outgoing text for the departure rows returned by Utility.selectMessaggio and
        /// wraps it, with the last PROGR read, in a FlussiDichiarazione.
        /// </summary>
        public FlussiDichiarazione restituisceMessaggio()
        {
            FlussiDichiarazione fd = new FlussiDichiarazione();

            string _messaggio = "";
            string _progr = "";
            // Degrees, minutes, seconds and orientation are joined with no separator, and the same
            // position is written for every row.
            string _latitudine = App.GB.gradiLat + App.GB.minutiLat + App.GB.secondiLat + App.GB.orientLat;
            string _longitudine = App.GB.gradiLong + App.GB.minutiLong + App.GB.secondiLong + App.GB.orientLong;

            try
            {
                DataSet ds = Utility.selectMessaggio(App.GB.tabellaPartenza);
                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                {
                    // The <CR> block appears only when the first row has a PROGR_COR; it takes
                    // PROGR and ID_TRIP from that row but the date from DATA_COR.
                    if (ds.Tables[0].Rows[0]["PROGR_COR"] != DBNull.Value)
                    {
                        _messaggio += "<CR>";
                        _messaggio += ds.Tables[0].Rows[0]["PROGR"].ToString() + ";";
                        _messaggio += Utility.getDataFormattata(ds.Tables[0].Rows[0]["DATA_COR"]) + ";";
                        _messaggio += ds.Tables[0].Rows[0]["ID_TRIP"].ToString() + ";";
                        _messaggio += "</CR>";
                    }

                    // Each row adds PROGR;date;PO;ID_TRIP;S-or-N;latitude;longitude; to one <DT>
                    // block, e.g. <DT>12;date;PO;TRIP;S;lat;long;</DT> for one row.
                    _messaggio += "<DT>";
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        // Overwritten on each pass, so fd ends up with the PROGR of the last row
                        // read.
                        _progr = ds.Tables[0].Rows[i]["PROGR"].ToString();
                        _messaggio += ds.Tables[0].Rows[i]["PROGR"].ToString() + ";";
                        _messaggio += Utility.getDataFormattata(ds.Tables[0].Rows[i]["DA_TI"]) + ";";
                        _messaggio += ds.Tables[0].Rows[i]["PO"].ToString() + ";";
                        _messaggio += ds.Tables[0].Rows[i]["ID_TRIP"].ToString() + ";";
                        // The S/N flag comes from the global App.GB.tonnoRosso, not from each
                        // row's FLAG_TONNOROSSO, so all rows get the same letter.
                        if (App.GB.tonnoRosso == "1")
                            _messaggio += "S;";
                        else
                            _messaggio += "N;";
                        _messaggio += _latitudine + ";";
                        _messaggio += _longitudine + ";";
                    }
                    _messaggio += "</DT>";

                    // When the query returns no rows these setters are never called and fd is
                    // returned as freshly constructed.
                    fd.setMessaggio(_messaggio);
                    fd.setProgr(_progr);
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error);
                // Unlike the other methods this one logs and rethrows, so callers must handle the
                // exception themselves.
                throw ex;
            }
            return fd;
        }

        /// <summary>
        /// True when at least one departure exists, counting all rows when tonnoRosso is empty and
        /// only rows with that flag otherwise.
        /// </summary>
        public Boolean isPartito(string tonnoRosso)
        {
            DataSet ds = new DataSet();
            Boolean partito = false;
            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                SqlCeCommand command;
                // The empty check picks between counting the whole table and binding the flag as a
                // parameter.
                if (dataLayer.businessLayer.Utility_di_validazione.isEmpty(tonnoRosso))
                {
                    command = new SqlCeCommand("SELECT count(*) as NUM_PARTENZE FROM MV2J_DEP ", connection);
                }
                else
                {
                    command = new SqlCeCommand("SELECT count(*) as NUM_PARTENZE FROM MV2J_DEP WHERE FLAG_TONNOROSSO = @FLAG_TONNOROSSO ", connection);
                    command.Parameters.AddWithValue("@FLAG_TONNOROSSO", tonnoRosso);
                }
                SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();
                dataAdapter.SelectCommand = command;
                dataAdapter.Fill(ds, "DEP");
                connection.Close();
                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        string count = ds.Tables[0].Rows[0]["NUM_PARTENZE"].ToString();
                        // A count of 0, or any failure caught below, leaves the result false.
                        if (Convert.ToInt32(count) > 0)
                        {
                            partito = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center);
            }
            return partito;
        }

        /// <summary>
        /// Removes a departure by PROGR, first clearing its related rows through
        /// DL_MV2JDSPE.deleteAll and then deleting the MV2J_DEP row itself.
        /// </summary>
        public void delete(string progr)
        {
            try
            {
                DL_MV2JDSPE dsE = new DL_MV2JDSPE();
                // Runs before the departure is removed, and the two steps share no transaction, so
                // a failure in the second step leaves the first already done.
                dsE.deleteAll(progr);

                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                SqlCeCommand command = new SqlCeCommand("DELETE FROM [MV2J_DEP] WHERE PROGR=@PROGR ", connection);
                command.Parameters.AddWithValue("@PROGR", progr);
                command.ExecuteNonQuery();
                connection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center);
            }
        }

        /// <summary>
        /// Loads the whole MV2J_DEP table into the App.GB.tabellaPartenza table, with the same open
        /// and close pattern as the filtered select.
        /// </summary>
        public DataSet select()
        {
            DataSet ds = new DataSet();

            SqlCeConnection _connection = null;
            try
            {
                _connection = new SqlCeConnection(App.GB.connstr);

                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM MV2J_DEP", _connection);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                _connection.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, App.GB.tabellaPartenza);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero della partenza.Impossibile proseguire.\n" + ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center);
            }
            finally
            {
                _connection.Close();
            }

            return ds;
        }

        /// <summary>
        /// Restituisce il COD_INVIO associato alla partenza e relativo all'ultimo invio
        /// </summary>
        /// <param name="nProgr"></param>
        /// <returns></returns>
        public string selectCodInvioFromLastProgr(string nProgr)
        {
            DataSet ds = new DataSet();
            string cod_invio = "";
            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                SqlCeCommand command = new SqlCeCommand("SELECT COD_INVIO FROM MV2J_DEP WHERE PROGR = @PROGR", connection);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                command.Parameters.AddWithValue("@PROGR", nProgr);
                adapter.SelectCommand = command;
                adapter.Fill(ds, "COD_INVIO");
                connection.Close();
                DataTable dt = ds.Tables["COD_INVIO"];
                if (dt.Rows.Count != 0)
                {
                    cod_invio = dt.Rows[0][0].ToString();
                }
            }
            catch (Exception)
            {
                return null;
            }
            return cod_invio;
        }

        /// <summary>
        /// Stores cod_univoco as the ID_TRIP of the departure with the given PROGR; a PROGR that
        /// matches no row changes nothing and raises no error.
        /// </summary>
        public void insertCodiceUnivoco(string cod_univoco, int progr)
        {
            sqlString str = new sqlString();
            string _sqlStr = str.getSqlString(Resources.T_MV2J_DEP.INSERT);

            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                SqlCeCommand command = new SqlCeCommand("UPDATE MV2J_DEP SET ID_TRIP = @ID_TRIP WHERE PROGR = @PROGR;", connection);

                command.Parameters.AddWithValue("@ID_TRIP", cod_univoco);
                command.Parameters.AddWithValue("@PROGR", progr);

                command.ExecuteNonQuery();

                connection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center);
            }
        }

        /// <summary>
        /// Restituisce il ID TRIP associato alla partenza di cui è stato comunicata la partenza e che è in viaggio
        /// </summary>
        /// <param name="progr"></param>
        /// <returns></returns>
        public string selectCodiceUnivocoPartenzaInViaggio(string progr)
        {
            DataSet ds = new DataSet();
            string cod_invio = "";
            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                SqlCeCommand command = new SqlCeCommand("SELECT ID_TRIP FROM MV2J_DEP WHERE PROGR = @PROGR", connection);

                command.Parameters.AddWithValue("@PROGR", progr);
                command.ExecuteNonQuery();

                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                adapter.SelectCommand = command;
                // The result is read through the adapter fill; its first column of the first row
                // is the ID_TRIP.
                adapter.Fill(ds, "ID_TRIP");
                connection.Close();
                DataTable dt = ds.Tables["ID_TRIP"];

                if (dt.Rows.Count != 0)
                {
                    cod_invio = dt.Rows[0][0].ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center);
            }
            return cod_invio;
        }

        /// <summary>
        /// Reads the GMT value stored by insert for the given PROGR; 0 is returned for a missing
        /// row, a null column or an error, the same as a real offset of 0.
        /// </summary>
        public int selectGMTPartenzaInViaggio(string progr)
        {
            int gmt = 0;
            try
            {
                // The using blocks dispose the command and connection even when ExecuteScalar
                // throws.
                using (SqlCeConnection connection = new SqlCeConnection(App.GB.connstr))
                {
                    connection.Open();
                    using (SqlCeCommand command = new SqlCeCommand("SELECT GMT FROM MV2J_DEP WHERE PROGR = @PROGR", connection))
                    {
                        command.Parameters.AddWithValue("@PROGR", progr);
                        object result = command.ExecuteScalar();
                        // ExecuteScalar returns null when no row matches and DBNull when the
                        // column is null; both leave gmt at 0.
                        if (result != null && result != DBNull.Value)
                        {
                            gmt = Convert.ToInt32(result);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center);
            }
            return gmt;
        }

        /// <summary>
        /// Reports whether the departure was saved in pregresso mode: true only when
        /// PREGRESSO_ENABLE is "S"; "N", a missing row or an error give false.
        /// </summary>
        public bool SelectModoPregresso(string progr)
        {
            DataSet ds = new DataSet();
            string modoPregress = "";
            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                SqlCeCommand command = new SqlCeCommand("SELECT PREGRESSO_ENABLE FROM MV2J_DEP WHERE PROGR = @PROGR", connection);
                command.Parameters.AddWithValue("@PROGR", progr);
                command.ExecuteNonQuery();

                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                adapter.SelectCommand = command;
                adapter.Fill(ds, "PREGRESSO_ENABLE");
                connection.Close();
                DataTable dt = ds.Tables["PREGRESSO_ENABLE"];

                if (dt.Rows.Count != 0)
                {
                    modoPregress = dt.Rows[0][0].ToString();
                }
                if (modoPregress == "S")
                    return true;
                return false;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center);
                return false;
            }
        }

        /// <summary>
        /// Returns the departure's DA_TI as DateTime.ToString() text, which follows the current
        /// culture, or "" when the row is missing or the query fails.
        /// </summary>
        public string SelectDataPartenza(string progr)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                SqlCeCommand command = new SqlCeCommand("SELECT DA_TI FROM MV2J_DEP WHERE PROGR = @PROGR", connection);
                command.Parameters.AddWithValue("@PROGR", progr);
                command.ExecuteNonQuery();

                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                adapter.SelectCommand = command;
                adapter.Fill(ds, "DA_TI");
                connection.Close();
                DataTable dt = ds.Tables["DA_TI"];

                if (dt.Rows.Count != 0)
                {
                    return dt.Rows[0][0].ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center);
            }
            return "";
        }

        /// <summary>
        /// Succeeds when a trip for the given IR and CF has a departure on or before data and a
        /// return (MV2J_RTP, joined on ID_TRIP) on or after it.
        /// </summary>
        public bool VerificaDatePregresso(string ir, string cf, string data, out string db_data_partenza, out string db_data_rientro)
        {
            DataSet ds = new DataSet();

            SqlCeConnection _connection = null;
            // Out parameters are cleared first so they are "" whenever the method returns false.
            db_data_partenza = "";
            db_data_rientro = "";
            try
            {
                _connection = new SqlCeConnection(App.GB.connstr);
                sqlString str = new sqlString();
                // Example: departure 1 March, return 10 March, data 5 March matches; data 12 March
                // finds no row and the method returns false.
                string _sqlStr = @"SELECT 
                                        dep.[DA_TI],
                                        rtp.[DA_TI]
                                    FROM 
                                        [MV2J_DEP] dep
                                    JOIN 
                                        [MV2J_RTP] rtp ON dep.[ID_TRIP] = rtp.[ID_TRIP]
                                    WHERE
                                            dep.CF = @CF AND 
                                            dep.IR = @IR AND 
                                            @data>= dep.DA_TI AND @data <= rtp.DA_TI;
                                    ";

                SqlCeCommand cmd = new SqlCeCommand(_sqlStr, _connection);

                cmd.Parameters.AddWithValue("@CF", cf);
                cmd.Parameters.AddWithValue("@IR", ir);
                cmd.Parameters.AddWithValue("@data", data);

                SqlCeDataAdapter da = new SqlCeDataAdapter();

                _connection.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "pregresso");

                DataTable dt = ds.Tables["pregresso"];

                if (dt.Rows.Count != 0)
                {
                    // Both columns are named DA_TI, so they are read by position: 0 is the
                    // departure date, 1 is the return date of the first matching trip.
                    db_data_partenza = dt.Rows[0][0].ToString();
                    db_data_rientro = dt.Rows[0][1].ToString();
                    // In questo caso entrambi i controlli sono passati
                    // Quindi il pregresso passa
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nella verifica delle date del pregresso.Impossibile proseguire.\n" + ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center);
            }
            finally
            {
                // Also runs after the return true inside the try, so the connection is closed on
                // the success path too.
                _connection.Close();
            }

            return false;
        }


    }
}
