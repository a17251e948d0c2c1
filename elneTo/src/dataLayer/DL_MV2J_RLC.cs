/*
 * Reads and writes rows of the MV2J_RLC table in a local SQL Server Compact database, using the
 * connection string in App.GB.connstr, and turns selected rows into semicolon-delimited message
 * text wrapped in <CR> and <DT> tags. Every method that runs SQL creates its own connection, and
 * each query fills a new DataSet whose first table is what callers read. Most methods catch
 * errors, show them in a MessageBoxEx and return whatever was built so far. selectMessaggio and
 * restituisceMessaggio instead log and rethrow. Shared state lives in App.GB: insert reads
 * codiceUnivocoPartenza and writes codiceTrasferimento, and selectUltimaNotifica combines
 * App.GB.ir with selectMaxProgr.
 */
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;

namespace elneTo.dataLayer
{
    /// <summary>
    /// Has no fields, so an instance carries nothing between calls and can be created per use;
    /// every shared value comes from or goes to App.GB.
    /// </summary>
    class DL_MV2J_RLC
    {

        /// <summary>
        /// Runs the stored SELECTTONNOROSSO statement from sqlString and returns its rows for
        /// restituisceMessaggioTonnoRosso. On failure the error is shown and the DataSet is
        /// returned as it stands, possibly with no tables, which the caller checks through
        /// Tables.Count.
        /// </summary>
        public DataSet selectTrasferimentoTonnoRosso()
        {
            DataSet RLC = new DataSet();
            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();

                sqlString sql = new sqlString();
                string select = sql.getSqlString(T_MV2J_RLC.SELECTTONNOROSSO);

                SqlCeCommand cmd = new SqlCeCommand(select, connection);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                // The table is named after App.GB.tabellaTrasferimento rather than "RLC";
                // restituisceMessaggioTonnoRosso reaches it by index, so the name does not affect
                // that path.
                da.Fill(RLC, App.GB.tabellaTrasferimento);


                connection.Close();

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");

            }
            return RLC;

        }

        /// <summary>
        /// Returns rows for one flag value whose COD_INVIO is still NULL. The SQL matches
        /// selectMessaggio's, but here a failure is shown to the user and yields an empty DataSet
        /// instead of an exception.
        /// </summary>
        public DataSet select(string flagTonnoRosso)
        {
            DataSet RLC = new DataSet();
            SqlCeConnection connection = null;

            try
            {

                connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();

                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM MV2J_RLC WHERE FLAG_TONNOROSSO=@FLAG_TONNOROSSO AND COD_INVIO IS NULL", connection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                // The flag is bound as the given string, so the column is compared with text such
                // as "1", the form selectNave produces from its int.
                cmd.Parameters.AddWithValue("@FLAG_TONNOROSSO", flagTonnoRosso);
                
                da.SelectCommand = cmd;
                da.Fill(RLC, "RLC");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero del trasferimento.Impossibile proseguire\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            finally
            {
                connection.Close();

            }
            return RLC;
        }

        /// <summary>
        /// Looks up the row with the table-wide highest PROGR, restricted to App.GB.ir.
        /// selectMaxProgr ignores IR, so with rows (IR=A, PROGR=5) and (IR=B, PROGR=7) and
        /// App.GB.ir=A the query asks for IR=A and PROGR=7 and returns no rows.
        /// </summary>
        public DataSet selectUltimaNotifica()
        {
            string progr = selectMaxProgr();
            return selectNotifica(App.GB.ir, progr);
        }

        /// <summary>
        /// Fetches the rows for one IR/PROGR pair regardless of flag or COD_INVIO.
        /// </summary>
        public DataSet selectNotifica(string ir, string progr)
        {
            DataSet dataSet = new DataSet();
            SqlCeConnection connection = null;

            try
            {
                connection = new SqlCeConnection(App.GB.connstr);

                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM MV2J_RLC WHERE IR=@IR AND PROGR=@PROGR", connection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                cmd.Parameters.AddWithValue("@IR", ir);
                // selectMaxProgr returns "" for an empty table or after an error; "0" is
                // substituted so the query searches for PROGR 0 instead of binding an empty
                // string.
                cmd.Parameters.AddWithValue("@PROGR", progr.Equals("") ? "0" : progr);

                // The connection is opened after the parameters are set; Fill would also open a
                // closed connection itself, so the order only matters for the explicit Open.
                connection.Open();
                da.SelectCommand = cmd;
                da.Fill(dataSet, "RLC");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero della notifica di trasferimento.Impossibile proseguire\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");

            }
            finally
            {
                connection.Close();

            }
            return dataSet;
        }



        /// <summary>
        /// Returns the highest PROGR in the whole table as text. An aggregate without GROUP BY
        /// always yields one row, so row 0 exists even for an empty table; there MAX gives NULL and
        /// DBNull.ToString() gives "". A failure is shown and also returns "".
        /// </summary>
        public string selectMaxProgr()
        {
            DataSet RLC = new DataSet();
            string progr = "";

            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();

                SqlCeCommand cmd = new SqlCeCommand("SELECT max(PROGR) as PROGR FROM MV2J_RLC", connection);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(RLC, "RLC");
                progr = RLC.Tables[0].Rows[0]["PROGR"].ToString();

                connection.Close();

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");

            }
            return progr;

        }


        /// <summary>
        /// Filters by flag, IR and PROGR without a COD_INVIO condition, so rows that already have a
        /// send code are returned too. The SQL and parameters are the same as selectTonnoRosso's.
        /// </summary>
        public DataSet selectTrasferimentoStampa(string flagTonnoRosso, string ir, string progr)
        {
            DataSet RLC = new DataSet();
            SqlCeConnection connection = null;

            try
            {
                connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();

                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM MV2J_RLC WHERE FLAG_TONNOROSSO=@FLAG_TONNOROSSO AND IR=@IR AND PROGR=@PROGR ", connection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                cmd.Parameters.AddWithValue("@FLAG_TONNOROSSO", flagTonnoRosso );
                cmd.Parameters.AddWithValue("@IR", ir);
                cmd.Parameters.AddWithValue("@PROGR", progr);

                da.SelectCommand = cmd;
                da.Fill(RLC, "RLC");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero del trasferimento.Impossibile proseguire\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            finally
            {
                connection.Close();

            }
            return RLC;
        }


        /// <summary>
        /// Same query and error handling as selectTrasferimentoStampa, so the two methods return
        /// the same rows for the same arguments.
        /// </summary>
        public DataSet selectTonnoRosso(string flagTonnoRosso, string ir, string progr)
        {
            DataSet RLC = new DataSet();
            SqlCeConnection connection = null;

            try
            {
                connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();

                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM MV2J_RLC WHERE FLAG_TONNOROSSO=@FLAG_TONNOROSSO AND IR=@IR AND PROGR=@PROGR ", connection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                cmd.Parameters.AddWithValue("@FLAG_TONNOROSSO", flagTonnoRosso);
                cmd.Parameters.AddWithValue("@IR", ir);
                cmd.Parameters.AddWithValue("@PROGR", progr);

                
                da.SelectCommand = cmd;
                da.Fill(RLC, "RLC");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero del trasferimento.Impossibile proseguire\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            finally
            {
                connection.Close();

            }
            return RLC;
        }

        /// <summary>
        /// Feeds restituisceMessaggio. It selects the rows for the flag that have no COD_INVIO, and
        /// unlike select it lets exceptions reach the caller after logging them.
        /// </summary>
        public DataSet selectMessaggio(string flagTonnorosso)
        {
            DataSet RLC = new DataSet();
            SqlCeConnection connection = null;

            try
            {

                connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();

                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM MV2J_RLC WHERE FLAG_TONNOROSSO=@FLAG_TONNOROSSO AND COD_INVIO IS NULL", connection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                // The cast to object lets ?? combine a string with DBNull.Value, so a null flag is
                // bound as a database NULL rather than a missing value.
                cmd.Parameters.AddWithValue("@FLAG_TONNOROSSO", (object)flagTonnorosso ?? DBNull.Value);

                da.SelectCommand = cmd;
                da.Fill(RLC, "RLC");

            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
                // The exception propagates to restituisceMessaggio, which logs it again before
                // rethrowing it to its own caller.
                throw ex;

            }
            finally
            {
                // Runs on both paths, so the connection is closed before a rethrown exception
                // leaves the method.
                connection.Close();
            }

            return RLC;

        }
        /// <summary>
        /// Adds the DENOM column from MV2J_RT_ to each row. Because the join is written as a WHERE
        /// equality, rows whose RT is NULL or has no matching CODE are left out of the result.
        /// </summary>
        public DataSet selectNave(string ir, string progr, int flag)
        {
            DataSet RLC = new DataSet();
            SqlCeConnection connection =null ;

            try
            {
                connection = new SqlCeConnection(App.GB.connstr);

                SqlCeCommand cmd = new SqlCeCommand("SELECT RLC.*, RT.DENOM FROM MV2J_RLC RLC, MV2J_RT_ RT WHERE IR=@IR AND PROGR=@PROGR AND RLC.RT = RT.CODE AND FLAG_TONNOROSSO=@FLAG_TONNOROSSO", connection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                cmd.Parameters.AddWithValue("@IR", ir);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                // The int flag is turned into text to match the string column, e.g. 1 becomes "1".
                cmd.Parameters.AddWithValue("@FLAG_TONNOROSSO", flag.ToString());

                connection.Open();

                da.SelectCommand = cmd;
                da.Fill(RLC, "RLC");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero del trasferimento.Impossibile proseguire\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            finally
            {
                connection.Close();

            }
            return RLC;
        }

        /// <summary>
        /// Selects every row with the given PROGR, across all IR values, flags and send states.
        /// </summary>
        public DataSet selectTrasferimento(string progr)
        {
            DataSet RLC = new DataSet();
            SqlCeConnection connection = null;

            try
            {
                connection = new SqlCeConnection(App.GB.connstr);

                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM MV2J_RLC WHERE PROGR=@PROGR", connection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                cmd.Parameters.AddWithValue("@PROGR", progr);
                connection.Open();

                da.SelectCommand = cmd;
                da.Fill(RLC, "RLC");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero del trasferimento.Impossibile proseguire\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            finally
            {
                connection.Close();

            }
            return RLC;
        }

        /// <summary>
        /// Returns the highest PROGR among rows of the given IR that have no COD_INVIO yet. For
        /// instance, rows with PROGR 2 and 3 unsent and PROGR 4 sent give "3". With no matching
        /// rows MAX yields NULL and the result is "", which is also returned after a shown error.
        /// </summary>
        public string recuperaProgr(string ir)
        {
            DataSet RLC = new DataSet();
            string progr = "";

            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();

                SqlCeCommand cmd = new SqlCeCommand("SELECT max(PROGR) as PROGR FROM MV2J_RLC WHERE IR=@IR AND COD_INVIO IS NULL ", connection);

                SqlCeDataAdapter da = new SqlCeDataAdapter();

                cmd.Parameters.AddWithValue("@IR", ir);

                da.SelectCommand = cmd;
                da.Fill(RLC, "RLC");
                // Row 0 always exists because the aggregate returns exactly one row.
                progr = RLC.Tables[0].Rows[0]["PROGR"].ToString();
                connection.Close();

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");

            }
            return progr;
        }

        /// <summary>
        /// Inserts one row using the stored INSERT statement. After the insert, the new identity
        /// value is saved in App.GB.codiceTrasferimento, and ID_TRIP is taken from
        /// App.GB.codiceUnivocoPartenza rather than from a parameter. Errors are shown and
        /// swallowed, so App.GB.codiceTrasferimento keeps its earlier value when the insert fails.
        /// </summary>
        public void insert(string ir,string da_ti,string rt,string lt,string lg,string cod_invio, string cf,string  flag_tonnoRosso, string rec, string don, string flag_posizione,string mt_gabbia)
        {
            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);

                sqlString sq = new sqlString();
                string insert = sq.getSqlString(T_MV2J_RLC.INSERT);

                SqlCeCommand cmd = new SqlCeCommand(insert, connection);

                
                cmd.Parameters.AddWithValue("@IR", ir);
                // Convert.ToDateTime parses with the current culture. Text it cannot parse throws
                // FormatException before any database work, so no row is written.
                cmd.Parameters.AddWithValue("@DA_TI", Convert.ToDateTime(da_ti));
                // A null rt is bound as a DBNull with an explicit NVarChar type, because DBNull
                // gives nothing to infer a type from; REC and DON below follow the same pattern.
                if (rt == null)
                    cmd.Parameters.Add("@RT", SqlDbType.NVarChar).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@RT",rt);

                cmd.Parameters.AddWithValue("@LT", lt);
                cmd.Parameters.AddWithValue("@LG", lg);
                // Only the literal text "NULL" adds @COD_INVIO, bound as an Int-typed DBNull; the
                // cod_invio value itself is never bound.
                if (cod_invio == "NULL")
                    cmd.Parameters.Add("@COD_INVIO",SqlDbType.Int).Value = DBNull.Value;
                cmd.Parameters.AddWithValue("@CF", cf);
                cmd.Parameters.AddWithValue("@FLAG_TONNOROSSO", flag_tonnoRosso);

                if (rec == null)
                    cmd.Parameters.Add("@REC",SqlDbType.NVarChar).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@REC", rec);

                if (don == null)
                    cmd.Parameters.Add("@DON", SqlDbType.NVarChar).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@DON", don);

                cmd.Parameters.AddWithValue("@FLAG_POSIZIONE", flag_posizione);
                cmd.Parameters.AddWithValue("@ID_TRIP", App.GB.codiceUnivocoPartenza);
                cmd.Parameters.AddWithValue("@MT_GABBIA", mt_gabbia);
                connection.Open();

                // Executes the insert on the open connection that the identity query below must
                // share.
                cmd.ExecuteNonQuery();

                SqlCeCommand Cmd2 = connection.CreateCommand();
                // @@IDENTITY reports the last identity generated on this connection, so it has to
                // run after ExecuteNonQuery and before Close to return the id of the row just
                // inserted.
                Cmd2.CommandText = "SELECT @@IDENTITY";
                App.GB.codiceTrasferimento = Convert.ToString(Cmd2.ExecuteScalar());



                connection.Close();

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Applies the stored UPDATE statement with new date, position, RT, CF and flag values. No
        /// key parameter is bound, so which rows change is decided entirely by that statement's
        /// text.
        /// </summary>
        public void update(string datetime, string rt, string lt, string lg,  string cf, string flag_posizione)
        {
            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);

                sqlString sq = new sqlString();
                string update = sq.getSqlString(T_MV2J_RLC.UPDATE);

                SqlCeCommand cmd = new SqlCeCommand(update, connection);

                // Parsed the same way as in insert; an unparsable datetime throws before the
                // connection opens, and the error is shown.
                cmd.Parameters.AddWithValue("@DA_TI", Convert.ToDateTime(datetime));
                cmd.Parameters.AddWithValue("@LT", lt);
                cmd.Parameters.AddWithValue("@LG", lg);
                // Bound as a typed NVarChar DBNull when rt is null, as in insert, so the column
                // receives NULL.
                if (rt == null)
                    cmd.Parameters.Add("@RT", SqlDbType.NVarChar).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@RT", rt);
                cmd.Parameters.AddWithValue("@CF", cf);
                cmd.Parameters.AddWithValue("@FLAG_POSIZIONE", flag_posizione);
              
                connection.Open();

                cmd.ExecuteNonQuery();

                connection.Close();

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning , TextAlignment.Center, "", "", "");
            }
        }



        /// <summary>
        /// Executes the stored DELETETONNO statement without parameters, so the rows removed are
        /// fixed by that statement alone. Errors are shown and swallowed.
        /// </summary>
        public void deleteTonno()
        {
            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);

                sqlString sq = new sqlString();
                string delete = sq.getSqlString(T_MV2J_RLC.DELETETONNO);

                SqlCeCommand cmd = new SqlCeCommand(delete, connection);

                SqlCeDataAdapter da = new SqlCeDataAdapter();

                connection.Open();

                cmd.ExecuteNonQuery();

                connection.Close();

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");

            }

        }

        /// <summary>
        /// Executes the stored DELETE statement without parameters; like deleteTonno, it shows
        /// failures and returns normally.
        /// </summary>
        public void delete()
        {
            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);

                sqlString sq = new sqlString();
                string delete = sq.getSqlString(T_MV2J_RLC.DELETE);

                SqlCeCommand cmd = new SqlCeCommand(delete, connection);

                SqlCeDataAdapter da = new SqlCeDataAdapter();

                connection.Open();

                cmd.ExecuteNonQuery();

                connection.Close();

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");

            }

        }


        /// <summary>
        /// Reports whether DL_MV2JRDON holds at least one row for progr. The Tables.Count check
        /// guards against a DataSet with no tables, in which case the answer is false.
        /// </summary>
        public bool isCedenteCompilato(string progr)
        {
            bool compilato = false;

            DL_MV2JRDON mv2jrdon = new DL_MV2JRDON();
            DataSet mv2jrdonds  = mv2jrdon.select(progr);
            if (mv2jrdonds.Tables.Count != 0)
            {
                if (mv2jrdonds.Tables[0].Rows.Count != 0)
                {
                    compilato = true;
                }
            }
            return compilato;

        }

        /// <summary>
        /// Same test as isCedenteCompilato, against DL_MV2JRREC.
        /// </summary>
        public bool isRiceventeCompilato(string progr)
        {
            bool compilato = false;

            DL_MV2JRREC mv2jrdon = new DL_MV2JRREC();
            DataSet mv2jrdonds = mv2jrdon.select(progr);
            if (mv2jrdonds.Tables.Count != 0)
            {
                if (mv2jrdonds.Tables[0].Rows.Count != 0)
                {
                    compilato = true;
                }
            }
            return compilato;

        }




        /// <summary>
        /// Builds the message from selectMessaggio's rows: an optional &lt;CR&gt; block from the
        /// first row, then one &lt;DT&gt; block holding eight ';'-terminated fields per row. The
        /// last row's PROGR is stored with the message. For rows with PROGR 3 and 4, &lt;DT&gt;
        /// holds 16 fields and progr becomes "4". With no rows, the FlussiDichiarazione is returned
        /// without setMessaggio or setProgr being called.
        /// </summary>
        public FlussiDichiarazione restituisceMessaggio(string flagTonnorosso)
        {

            FlussiDichiarazione flusso = new FlussiDichiarazione();
            string messaggio = "";
            string progr="";
            try
            {
                DataSet rlc = selectMessaggio(flagTonnorosso);
                if (rlc.Tables.Count != 0)
                {
                    if (rlc.Tables[0].Rows.Count != 0)
                    {
                        // Only row 0 is checked; when its PROGR_COR is set, a <CR> block with
                        // PROGR, formatted DATA_COR and ID_TRIP precedes the data.
                        if (rlc.Tables[0].Rows[0]["PROGR_COR"] != DBNull.Value)
                        {
                            messaggio += "<CR>";
                            // Each value is escaped together with its ';', while the tags are
                            // appended outside the escaping call, so they stay as literal tag
                            // text.
                            messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml((rlc.Tables[0].Rows[0]["PROGR"]).ToString() + ";");
                            messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.getDataFormattata(rlc.Tables[0].Rows[0]["DATA_COR"]) + ";");
                            messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml((rlc.Tables[0].Rows[0]["ID_TRIP"]).ToString() + ";");
                            messaggio += "</CR>";
                        }

                        messaggio += "<DT>";
                        for (int i = 0; i < rlc.Tables[0].Rows.Count; i++)
                        {

                            // Overwritten on every pass, so progr ends as the PROGR of whichever
                            // row comes last in the DataSet.
                            progr = rlc.Tables[0].Rows[i]["PROGR"].ToString();
                            messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml((rlc.Tables[0].Rows[i]["PROGR"]).ToString() + ";");
                            messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.getDataFormattata(rlc.Tables[0].Rows[i]["DA_TI"]) + ";");
                            messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml((rlc.Tables[0].Rows[i]["RT"]).ToString() + ";");
                            messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml((rlc.Tables[0].Rows[i]["LT"]).ToString() + ";");
                            messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml((rlc.Tables[0].Rows[i]["LG"]).ToString() + ";");
                            messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml((rlc.Tables[0].Rows[i]["FLAG_POSIZIONE"]).ToString() + ";");
                            messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml((rlc.Tables[0].Rows[i]["ID_TRIP"]).ToString() + ";");
                            messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml((rlc.Tables[0].Rows[i]["MT_GABBIA"]).ToString() + ";");

                        }
                        messaggio += "</DT>";

                        // Reached only when at least one row exists, which is what keeps empty
                        // results from setting a message.
                        flusso.setMessaggio(messaggio);
                        flusso.setProgr(progr);
                    }
                }

            }
            catch (Exception ex)
            {
                // Logs and rethrows; selectMessaggio has already logged the same error, so a query
                // failure appears twice in the log.
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
                throw ex;

            }

            return flusso;

        }

        // Legge il trasferimento di tonno rosso in tabella e ne compone il messaggio
        public string restituisceMessaggioTonnoRosso()
        {

            // Builds the same tag layout as restituisceMessaggio, but values are not passed
            // through SostituisciCaratteriNonPermessiXml. ID_TRIP is omitted, so the <CR> block
            // has two fields and each row adds seven.
            string messaggio = "";

           
            // selectTrasferimentoTonnoRosso shows and swallows its own errors, so a failed query
            // leaves this method with no tables and an empty string.
            DataSet rlc = selectTrasferimentoTonnoRosso();
            if (rlc.Tables.Count != 0)
            {
                if (rlc.Tables[0].Rows.Count != 0)
                {


                    // As in restituisceMessaggio, only the first row decides whether a <CR> block
                    // is written.
                    if (rlc.Tables[0].Rows[0]["PROGR_COR"] != DBNull.Value)
                    {
                        messaggio += "<CR>";
                        messaggio += rlc.Tables[0].Rows[0]["PROGR"].ToString() + ";";
                        messaggio += Utility.getDataFormattata(rlc.Tables[0].Rows[0]["DATA_COR"]) + ";";
                        messaggio += "</CR>";
                    }


                    // Each row's fields are appended with no separator between rows beyond the
                    // trailing ';'. Two rows therefore give 14 consecutive fields.
                    messaggio += "<DT>";
                    for (int i = 0; i < rlc.Tables[0].Rows.Count; i++)
                    {
                        messaggio += rlc.Tables[0].Rows[i]["PROGR"].ToString() + ";";
                        messaggio += Utility.getDataFormattata(rlc.Tables[0].Rows[i]["DA_TI"]) + ";";
                        messaggio += rlc.Tables[0].Rows[i]["RT"].ToString() + ";";
                        messaggio += rlc.Tables[0].Rows[i]["LT"].ToString() + ";";
                        messaggio += rlc.Tables[0].Rows[i]["LG"].ToString() + ";";
                        messaggio += rlc.Tables[0].Rows[i]["FLAG_POSIZIONE"].ToString() + ";";
                        messaggio += rlc.Tables[0].Rows[i]["MT_GABBIA"].ToString() + ";";
                    }
                    messaggio += "</DT>";
                }
            }
            return messaggio;

        }

        /// <summary>
        /// Removes every row whose PROGR matches, across all IR values. The connection is closed in
        /// finally, and failures are shown to the user rather than thrown.
        /// </summary>
        public void deleteByProgr(string progr)
        {
            SqlCeConnection connection = null;
            try
            {
                connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();

                SqlCeCommand cmd = new SqlCeCommand("DELETE FROM MV2J_RLC WHERE PROGR=@PROGR", connection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                cmd.Parameters.AddWithValue("@PROGR", progr);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nell'eliminazione dell'attrezzo perduto. Impossibile proseguire.\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            finally
            {
                connection.Close();
            }
        }
    }
}
