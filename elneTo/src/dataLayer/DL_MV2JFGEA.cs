/*
 * Reads and writes rows of the SQL Server Compact table MV2JFGEA. Each call opens its own
 * connection from App.GB.connstr, and most statement text comes from sqlString by a T_MV2JFGEA
 * key, the rest being written inline. Rows are addressed by PROGR and often filtered by GE, and
 * reads hand back DataSets. Several lookups are layered, such as descrizioneAttrezzoPescata and
 * codiceAttrezzoPescata on infoAttrezzoPescata, and inserisciAttrezzoPescata on insert. Failures
 * go three ways: a warning box with an empty or default result, a rethrow wrapped in a new
 * Exception, or a log entry followed by a rethrow, so callers must know which method they call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;

#region elneTo
using elneTo.Resources;
using elneTo.core;
using elneTo.dataLayer.businessLayer;
#endregion

namespace elneTo.dataLayer
    {
    /// <summary>
    /// The class has no fields, and every method builds and closes its own connection, so instances
    /// can be created per call and calls do not share state.
    /// </summary>
    class DL_MV2JFGEA
        {
        public DataSet selectAttrezziPesca(string progr)
            {
            DataSet ds = new DataSet();
            try
                {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);

                sqlString SS = new sqlString();
                String sqlbuilder = SS.getSqlString(T_MV2JFGEA.SELECT);

                SqlCeCommand cmd = new SqlCeCommand(sqlbuilder, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                conn.Open();
                cmd.Parameters.AddWithValue("@PROGR", progr);
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JFGEA");
                conn.Close();
                }
            catch (Exception e)
                {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            return ds;
            }

        /// <summary>
        /// Returns the MV2JDGEA row with the highest PROGR, together with its MV2JATT2 DENOM, as a
        /// table named MV2JDGEA. For example, if MV2JDGEA holds PROGR 3, 7 and 12, the first query
        /// yields 12 and the second selects the rows with PROGR = 12.
        /// </summary>
        public DataSet selectAttrezziPescaPartenza()
            {
            DataSet ds = new DataSet();
            DataSet dsProgr = new DataSet();
            String progrMax = "";

            try
                {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();

                /* su MV2JDGEA che viene impostata nel setup dei parametri non ci sono i record relativi alla pesca eliminata in quanto
                   la delete sui record è stata fatta fisica. Di conseguenza se viene inserita una pesca verrà prelevato il record 
                   che in MV2JDGEA ha il codice della pesca MAX.*/
                SqlCeCommand cmd = new SqlCeCommand("SELECT MAX(PROGR) FROM MV2JDGEA", conn);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dsProgr, "MAX");

                DataTable table = dsProgr.Tables["MAX"];

                // An aggregate without GROUP BY returns one row even on an empty table, with a
                // DBNull value, so this count test alone does not detect an empty MV2JDGEA.
                if (table.Rows.Count != 0)
                    {
                    // The single aggregate row is also the last row. DBNull.ToString() gives "",
                    // and the check below uses that to skip the second query when MV2JDGEA is
                    // empty.
                    object[] array = table.Rows[table.Rows.Count - 1].ItemArray;
                    progrMax = array[0].ToString();

                    if (progrMax != "")
                        {
                        // The LEFT OUTER JOIN keeps the MV2JDGEA row even when its GE has no
                        // matching CODE2 in MV2JATT2. In that case DENOM comes back as DBNull.
                        SqlCeCommand cmd2 = new SqlCeCommand("SELECT MV2JDGEA.PROGR, MV2JDGEA.GE, MV2JDGEA.FO, MV2JDGEA.DU, MV2JATT2.DENOM FROM            " +
                                                              "MV2JDGEA LEFT OUTER JOIN MV2JATT2 ON MV2JDGEA.GE = MV2JATT2.CODE2 WHERE        (MV2JDGEA.PROGR = @PROGR)", conn);


                        SqlCeDataAdapter da2 = new SqlCeDataAdapter();

                        cmd2.Parameters.AddWithValue("@PROGR", progrMax);
                        da2.SelectCommand = cmd2;
                        da2.Fill(ds, "MV2JDGEA");
                        conn.Close();
                        }
                    }


                }
            catch (Exception e)
                {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            // When MV2JDGEA is empty or a query fails, ds has no tables. Callers must check
            // Tables.Count before indexing.
            return ds;
            }

        /// <summary>
        /// Runs T_MV2JFGEA.UPDATE for the row with the given PROGR, setting GE, FO and DU. Empty FO
        /// and DU are sent as Int-typed DBNull. Any failure, including a PROGR conversion error, is
        /// shown as a warning and not rethrown.
        /// </summary>
        public void update(string PROGR, string GE, string FO, string DU)
            {
            try
                {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);

                sqlString SS = new sqlString();
                String sqlbuilder = SS.getSqlString(elneTo.Resources.T_MV2JFGEA.UPDATE);

                SqlCeCommand cmd = new SqlCeCommand(sqlbuilder, conn);

                cmd.Parameters.AddWithValue("@GE", GE);

                /* fail-safe SQL Server Compact. Questo controllo serve per evitare che compari errore sul dal fatto che c'è in una db compact
                      una stringa vuota.*/
                if (!Utility_di_validazione.isEmpty(FO))
                    cmd.Parameters.AddWithValue("@FO", FO);
                else
                    cmd.Parameters.Add("@FO", SqlDbType.Int).Value = DBNull.Value;

                if (!Utility_di_validazione.isEmpty(DU))
                    cmd.Parameters.AddWithValue("@DU", DU);
                else
                    cmd.Parameters.Add("@DU", SqlDbType.Int).Value = DBNull.Value;

                // This AddWithValue first stores the enum as the value, and then .Value replaces
                // it with an int. PROGR must parse within the Int32 range. A value outside it
                // throws OverflowException, which ends up in the message box, so
                // no row is updated.
                cmd.Parameters.AddWithValue("@PROGR", SqlDbType.Int).Value = Convert.ToInt32(PROGR);

                // The connection opens only after every parameter is built, so a failed PROGR
                // conversion never opens it.
                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
                }
            catch (Exception e)
                {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }

        /// <summary>
        /// Deletes through T_MV2JFGEA.DELETE with progr bound as text. Unlike update, a failure is
        /// rethrown as a new Exception whose message is prefixed with the Italian error text, so
        /// the caller has to handle it.
        /// </summary>
        public void delete(String progr)
            {
            try
                {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);

                sqlString SS = new sqlString();
                String sqlbuilder = SS.getSqlString(elneTo.Resources.T_MV2JFGEA.DELETE);

                SqlCeCommand cmd = new SqlCeCommand(sqlbuilder, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                conn.Open();

                cmd.Parameters.AddWithValue("@PROGR", progr);

                cmd.ExecuteNonQuery();
                conn.Close();
                }
            catch (Exception ex)
                {
                throw new Exception("Errore durante l'eliminazione dell'attrezzo utilizzato durante la pescata. Impossibile proseguire. Err: " + ex.Message + " ");
                }
            }

        /// <summary>
        /// Inserts one MV2JFGEA row through T_MV2JFGEA.INSERT. FO, DU, ME, QG, TL,
        /// LUN_BRACCIO_TRAP_LINE, NUM_TRAP_LINE, LARGH_AMI and LUNGH_AMI become DBNull when empty.
        /// Non-empty values are bound as strings, leaving conversion to the engine. Errors end in a
        /// warning box and are not rethrown, so callers such as inserisciAttrezzoPescata never see
        /// an exception from here.
        /// </summary>
        public void insert(String IR, String PROGR, String GE, String ME, String FO, String DU, String QG, String TL,
                            String TRAP_LINE, String LUN_BRACCIO_TRAP_LINE, String NUM_TRAP_LINE, String LARGH_AMI, String LUNGH_AMI, String TIPO_MAGLIA)
            {
            // conn is declared outside the try so the finally block can close it whether Open, the
            // conversion or ExecuteNonQuery failed.
            SqlCeConnection conn = null;
            try
                {
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString SS = new sqlString();
                String sqlbuilder = SS.getSqlString(T_MV2JFGEA.INSERT);

                SqlCeCommand cmd = new SqlCeCommand(sqlbuilder, conn);

                // IR and GE skip the isEmpty check and are bound exactly as passed.
                cmd.Parameters.AddWithValue("@IR", IR);
                cmd.Parameters.AddWithValue("@GE", GE);

                /* fail-safe SQL Server Compact. Questo controllo serve per evitare che compari errore sul dal fatto che c'è in una db compact
                 una stringa vuota.*/
                if (Utility_di_validazione.isEmpty(FO))
                    cmd.Parameters.Add("@FO", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@FO", FO);

                if (Utility_di_validazione.isEmpty(DU))
                    cmd.Parameters.Add("@DU", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@DU", DU);

                if (Utility_di_validazione.isEmpty(ME))
                    cmd.Parameters.Add("@ME", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@ME", ME);

                if (Utility_di_validazione.isEmpty(QG))
                    cmd.Parameters.Add("@QG", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@QG", QG);

                // The null for TL is typed Float, while every other optional parameter here uses
                // Int.
                if (Utility_di_validazione.isEmpty(TL))
                    cmd.Parameters.Add("@TL", SqlDbType.Float).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@TL", TL);

                // Same Int32 rule as in update. A PROGR outside the Int32 range or not numeric
                // aborts the insert before the connection opens.
                cmd.Parameters.AddWithValue("@PROGR", SqlDbType.Int).Value = Convert.ToInt32(PROGR);

                // TRAP_LINE has no empty check, so an empty string is stored as-is instead of as
                // DBNull. TIPO_MAGLIA below is treated the same way.
                cmd.Parameters.AddWithValue("@TRAP_LINE", TRAP_LINE);
                if (Utility_di_validazione.isEmpty(LUN_BRACCIO_TRAP_LINE))
                    cmd.Parameters.Add("@LUN_BRACCIO_TRAP_LINE", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@LUN_BRACCIO_TRAP_LINE", LUN_BRACCIO_TRAP_LINE);

                if (Utility_di_validazione.isEmpty(NUM_TRAP_LINE))
                    cmd.Parameters.Add("@NUM_TRAP_LINE", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@NUM_TRAP_LINE", NUM_TRAP_LINE);

                if (Utility_di_validazione.isEmpty(LARGH_AMI))
                    cmd.Parameters.Add("@LARGH_AMI", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@LARGH_AMI", LARGH_AMI);

                if (Utility_di_validazione.isEmpty(LUNGH_AMI))
                    cmd.Parameters.Add("@LUNGH_AMI", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@LUNGH_AMI", LUNGH_AMI);

                cmd.Parameters.AddWithValue("@TIPO_MAGLIA", TIPO_MAGLIA);

                // Open comes after all parameters are built, so a PROGR conversion failure aborts
                // before any connection is made.
                conn.Open();
                cmd.ExecuteNonQuery();
                }
            catch (Exception e)
                {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            finally
                {
                // conn is null only if the constructor threw. Otherwise the connection is closed
                // on both the success and failure paths.
                if (conn != null)
                    conn.Close();
                }
            }

        /// <summary>
        /// Returns true when at least one MV2JFGEA row has both this GE and this PROGR. For
        /// example, GE "A" with PROGR "5" matches only rows with both values, and a row with GE "A"
        /// and PROGR "6" does not count. On failure a warning is shown and false is returned, so
        /// false means either absent or failed.
        /// </summary>
        public Boolean attrezzoPresente(string codAttrezzo, string progr)
            {
            DataSet dsAttrezziPresenti = new DataSet();

            try
                {
                String strTestoQuery = "";

                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);

                conn.Open();

                // Both values are bound as parameters, not concatenated into the text, and only
                // the GE column is selected because only the row count is used.
                strTestoQuery = strTestoQuery + "SELECT GE FROM  MV2JFGEA WHERE (GE = @GE) AND (PROGR = @PROGR) ";

                SqlCeCommand cmd = new SqlCeCommand(strTestoQuery, conn);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cmd.Parameters.AddWithValue("@GE", codAttrezzo);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                da.SelectCommand = cmd;
                da.Fill(dsAttrezziPresenti, "CODICEPRESENTE");

                DataTable codiceDelleSpecieTable = dsAttrezziPresenti.Tables["CODICEPRESENTE"];
                conn.Close();

                // Duplicate matching rows make no difference: any count above zero gives true.
                int numeroDiElementi = codiceDelleSpecieTable.Rows.Count;

                if (numeroDiElementi != 0)
                    return true;
                else
                    return false;
                }
            catch (Exception e)
                {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            return false;
            }

        /// <summary>
        /// Fills a table named MV2JFGEA from the INFOATTREZZOPESCATA statement for PROGR.
        /// descrizioneAttrezzoPescata and codiceAttrezzoPescata read DENOM and GE from its first
        /// row. Errors are rethrown wrapped with an Italian prefix, not shown.
        /// </summary>
        public DataSet infoAttrezzoPescata(String PROGR)
            {
            DataSet ds = new DataSet();
            SqlCeConnection conn = null;
            try
                {
                conn = new SqlCeConnection(App.GB.connstr);

                sqlString SS = new sqlString();
                String sqlbuilder = SS.getSqlString(T_MV2JFGEA.INFOATTREZZOPESCATA);

                SqlCeCommand cmd = new SqlCeCommand(sqlbuilder, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                conn.Open();
                cmd.Parameters.AddWithValue("@PROGR", PROGR);
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JFGEA");

                conn.Close();
                }
            catch (Exception ex)
                {
                throw new Exception("Errore durante la verifica dell'attrezzo utilizzato nell'Operazione di Pesca. Impossibile proseguire. Err: " + ex.Message);
                }
            finally
                {
                // On success Close runs twice. Closing an already closed ADO.NET connection does
                // nothing, so this is harmless.
                if (conn != null)
                    conn.Close();

                }
            return ds;
            }

        /// <summary>
        /// Returns DENOM from the first row of the DENOMINAZIONEATTREZZO result. This requires at
        /// least one row for PROGR: Rows[0] is read after the try, so a missing row raises an
        /// exception that reaches the caller unwrapped. A DBNull DENOM yields "".
        /// </summary>
        public String denominazioneAttrezzo(String PROGR)
            {
            DataSet ds = new DataSet();
            SqlCeConnection conn = null;
            try
                {
                conn = new SqlCeConnection(App.GB.connstr);

                sqlString SS = new sqlString();
                String sqlbuilder = SS.getSqlString(T_MV2JFGEA.DENOMINAZIONEATTREZZO);

                SqlCeCommand cmd = new SqlCeCommand(sqlbuilder, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                conn.Open();
                cmd.Parameters.AddWithValue("@PROGR", PROGR);
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JFGEA");

                conn.Close();
                }
            catch (Exception ex)
                {
                throw new Exception("Errore durante la ricerca dell'attrezzo utilizzato nell'Operazione di Pesca. Impossibile proseguire. Err: " + ex.Message);
                }
            finally
                {
                if (conn != null)
                    conn.Close();
                }
            return ds.Tables[0].Rows[0]["DENOM"].ToString();

            }

        /// <summary>
        /// Returns the DENOM of the first infoAttrezzoPescata row, or "" when PROGR has no row.
        /// Exceptions from infoAttrezzoPescata pass through unchanged.
        /// </summary>
        public string descrizioneAttrezzoPescata(String PROGR)
            {
            String denominazione = "";
            DataSet dsInfoAttrezzoPescata = infoAttrezzoPescata(PROGR);

            // infoAttrezzoPescata either fills a table or throws, so Tables[0] exists here and the
            // row count is the real test.
            if (dsInfoAttrezzoPescata.Tables[0] != null)
                {
                if (dsInfoAttrezzoPescata.Tables[0].Rows.Count != 0)
                    {
                    denominazione = dsInfoAttrezzoPescata.Tables[0].Rows[0]["DENOM"].ToString();
                    }
                }

            return denominazione;
            }

        /// <summary>
        /// Works like descrizioneAttrezzoPescata but returns the GE code, giving "" when PROGR has
        /// no row or GE is DBNull.
        /// </summary>
        public string codiceAttrezzoPescata(String PROGR)
            {
            String codice = "";
            DataSet dsInfoAttrezzoPescata = infoAttrezzoPescata(PROGR);

            if (dsInfoAttrezzoPescata.Tables[0] != null)
                {
                if (dsInfoAttrezzoPescata.Tables[0].Rows.Count != 0)
                    {
                    codice = dsInfoAttrezzoPescata.Tables[0].Rows[0]["GE"].ToString();
                    }
                }

            return codice;
            }

        /// <summary>
        /// Inseriamo attrezzo pescata nello schema della tabella locale.
        /// </summary>
        public void inserisciAttrezzoPescata(String IR, Int32 PROGR, String PROGR_GEA, String DU, String FO)
            {
            // Copies GE, ME, QG, TL, TRAP_LINE, LUN_BRACCIO_TRAP_LINE, NUM_TRAP_LINE, LARGH_AMI,
            // LUNGH_AMI and TIPO_MAGLIA from the first row that DL_MV2JDGEA.dettaglioAttrezzo
            // returns for PROGR_GEA. It takes IR, FO and DU from the caller and inserts them under
            // the new PROGR. With no table or no row, nothing is inserted and no error is raised.
            DataSet ds = new DataSet();
            try
                {
                DL_MV2JDGEA dl = new DL_MV2JDGEA();
                ds = dl.dettaglioAttrezzo(PROGR_GEA);

                if (ds.Tables.Count != 0)
                    {
                    if (ds.Tables[0].Rows.Count != 0)
                        {
                        // ToString on a DBNull column gives "", which insert then passes through
                        // its isEmpty checks for the optional columns.
                        String GE = ds.Tables[0].Rows[0]["GE"].ToString();
                        String ME = ds.Tables[0].Rows[0]["ME"].ToString();
                        String QG = ds.Tables[0].Rows[0]["QG"].ToString();
                        String TL = ds.Tables[0].Rows[0]["TL"].ToString();

                        String TRAP_LINE = ds.Tables[0].Rows[0]["TRAP_LINE"].ToString();
                        String LUN_BRACCIO_TRAP_LINE = ds.Tables[0].Rows[0]["LUN_BRACCIO_TRAP_LINE"].ToString();
                        String NUM_TRAP_LINE = ds.Tables[0].Rows[0]["NUM_TRAP_LINE"].ToString();
                        String LARGH_AMI = ds.Tables[0].Rows[0]["LARGH_AMI"].ToString();
                        String LUNGH_AMI = ds.Tables[0].Rows[0]["LUNGH_AMI"].ToString();
                        String TIPO_MAGLIA = ds.Tables[0].Rows[0]["TIPO_MAGLIA"].ToString();

                        // insert expects PROGR as text and converts it back to Int32.
                        String PROGR_temp = Convert.ToString(PROGR);

                        // insert handles its own errors with a warning box, so the catch below
                        // sees only failures from the lookup or the column reads, such as a
                        // missing column name.
                        this.insert(IR, PROGR_temp, GE, ME, FO, DU, QG, TL,
                                    TRAP_LINE, LUN_BRACCIO_TRAP_LINE, NUM_TRAP_LINE, LARGH_AMI, LUNGH_AMI, TIPO_MAGLIA);
                        }
                    }
                }
            catch (Exception e)
                {
                // Only the message text is carried over, so callers receive a plain Exception
                // without the original type.
                throw new Exception(e.Message);
                }
            }

        /// <summary>
        /// Sets FO and DU through UPDATEATTREZZOPESCATA for rows with the given PROGR. Empty values
        /// become Int-typed DBNull. A failure, including a non-numeric PROGR, shows a warning and
        /// leaves the rows unchanged.
        /// </summary>
        public void updateAttrezzoPescata(String PROGR, String FO, String DU)
            {
            DataSet ds = new DataSet();
            SqlCeConnection conn = null;
            try
                {
                conn = new SqlCeConnection(App.GB.connstr);

                sqlString SS = new sqlString();
                String sqlbuilder = SS.getSqlString(T_MV2JFGEA.UPDATEATTREZZOPESCATA);

                SqlCeCommand cmd = new SqlCeCommand(sqlbuilder, conn);


                if (!Utility_di_validazione.isEmpty(FO))
                    cmd.Parameters.AddWithValue("@FO", FO);
                else
                    cmd.Parameters.Add("@FO", SqlDbType.Int).Value = DBNull.Value;

                if (!Utility_di_validazione.isEmpty(DU))
                    cmd.Parameters.AddWithValue("@DU", DU);
                else
                    cmd.Parameters.Add("@DU", SqlDbType.Int).Value = DBNull.Value;

                // PROGR must fit in Int32 here as well. Otherwise the update is not executed and
                // only a warning is shown.
                cmd.Parameters.AddWithValue("@PROGR", SqlDbType.Int).Value = Convert.ToInt32(PROGR);

                conn.Open();
                cmd.ExecuteNonQuery();

                }
            catch (Exception e)
                {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            finally
                {
                if (conn != null)
                    conn.Close();
                }
            }

        /// <summary>
        /// Returns the highest PROGR among MV2JFGEA rows with the given GE, as text. For example,
        /// GE rows with PROGR 4 and 9 give "9". Because MAX always yields one row, a GE with no
        /// rows produces a DBNull PROGR and therefore "". Errors give a warning and "".
        /// </summary>
        public String restituisceCodicePescata(string codiceAttrezzo)
            {
            DataSet dsCodQuad = new DataSet();
            String attrezzoPescata = "";

            try
                {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();

                SqlCeCommand cmd = new SqlCeCommand("SELECT MAX(PROGR) AS PROGR FROM  MV2JFGEA WHERE (GE = @GE)", conn);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cmd.Parameters.AddWithValue("@GE", codiceAttrezzo);
                da.SelectCommand = cmd;
                da.Fill(dsCodQuad, "CODICEPESCATA");

                DataTable codiceDelleSpecieTable = dsCodQuad.Tables["CODICEPESCATA"];
                conn.Close();

                int numeroDiElementi = codiceDelleSpecieTable.Rows.Count;

                // The count test is always true for this aggregate. The empty-result case is
                // handled by DBNull.ToString() giving "".
                if (numeroDiElementi != 0)
                    attrezzoPescata = dsCodQuad.Tables["CODICEPESCATA"].Rows[0]["PROGR"].ToString();
                }
            catch (Exception e)
                {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            return attrezzoPescata;
            }

        /// <summary>
        /// Builds a table of PROGR, CODICE and NOME. For each row of
        /// DL_MV2J_FAR.selectPescataNonInviata(flag), it reads that PROGR's first MV2JFGEA row,
        /// finds the latest PROGR for the same GE, and keeps the GE only if DL_MV2JFGLS.select on
        /// that PROGR returns no rows. Each input row costs several separate queries.
        /// </summary>
        public DataSet listaAttrezziABordo(string flag_tonnoRosso)
            {
            SqlCeConnection conn = null;
            DataSet dsAttrezzi = new DataSet();
            DataTable dtAttrezzi = new DataTable();
            // The columns are added without a type, so they hold strings. Rows are added
            // positionally as PROGR, CODICE, NOME.
            dtAttrezzi.Columns.Add("PROGR");
            dtAttrezzi.Columns.Add("CODICE");
            dtAttrezzi.Columns.Add("NOME");

            try
                {

                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();

                DL_MV2J_FAR dl = new DL_MV2J_FAR();
                DataSet ds = dl.selectPescataNonInviata(flag_tonnoRosso);

                if (ds.Tables.Count != 0)
                    {
                    DataTable dt = ds.Tables[0];

                    if (dt.Rows.Count != 0)
                        {
                        // List di supporto per verificare se c'è un attrezzo doppio nella selezione.
                        List<string> l = new List<string>();

                        foreach (DataRow row in dt.Rows)
                            {
                            DataSet dsResultAttrezzoPesca = selectAttrezziPesca(row["PROGR"].ToString());

                            if (dsResultAttrezzoPesca.Tables[0].Rows.Count != 0)
                                {
                                string codiceAttrezzo = dsResultAttrezzoPesca.Tables[0].Rows[0]["GE"].ToString();
                                string denominazione = dsResultAttrezzoPesca.Tables[0].Rows[0]["DENOM"].ToString();

                                // The stored PROGR is the latest one for the GE, not the current
                                // row's. For example, FAR rows 5 and 8 both with GE "A", where
                                // MV2JFGEA's highest PROGR for "A" is 8, yield a single row (8,
                                // "A", denomination).
                                string codiceAttrezzoPescata = restituisceCodicePescata(codiceAttrezzo);

                                DL_MV2JFGLS do2 = new DL_MV2JFGLS();
                                DataSet dsGLS = do2.select(codiceAttrezzoPescata);

                                if (dsGLS.Tables.Count != 0)
                                    {
                                    // A GE whose latest PROGR already has rows in MV2JFGLS is left
                                    // out of the list.
                                    if (dsGLS.Tables[0].Rows.Count != 0)
                                        {  //Record Scartato
                                        }
                                    else
                                        {
                                        // The first qualifying row for a GE wins. Later rows with
                                        // the same GE are skipped even if their denomination
                                        // differs.
                                        if (!l.Contains(codiceAttrezzo))
                                            {
                                            dtAttrezzi.Rows.Add(codiceAttrezzoPescata, codiceAttrezzo, denominazione);
                                            l.Add(codiceAttrezzo);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    // When the FAR query returned a table, the result always carries this table,
                    // even with zero rows. Only the else branch returns a DataSet with no tables.
                    dsAttrezzi.Tables.Add(dtAttrezzi);
                    }
                else
                    {
                    MessageBoxEx.Show("Errore durante il recupero degli attrezzi usati nelle operazioni di pesca.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            catch (Exception e)
                {
                MessageBoxEx.Show("Errore nel recupero degli attrezzi a bordo. Impossibile Proseguire. \n" + e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            finally
                {
                conn.Close();
                }

            return dsAttrezzi;
            }

        /// <summary>
        /// Builds one text block per MV2JFGEA row with this PROGR. GE, ME, FO, DU, QG and TL each
        /// go through SostituisciCaratteriNonPermessiXml with their trailing ';'. Ignoring that
        /// replacement, a row G1, 80, "", "", 2, "" with other GE gives
        /// "&lt;BB&gt;&lt;DT&gt;G1;80;;;2;;N;" followed by the three TIPO_MAGLIA, LUNGH_AMI and
        /// LARGH_AMI fields, "&lt;/DT&gt;", the auxiliary text and "&lt;/BB&gt;".
        /// </summary>
        public String restituisceMessaggio(String progr)
            {
            String messaggio = "";
            DataSet ds = new DataSet();
            SqlCeConnection conn = null;
            try
                {
                conn = new SqlCeConnection(App.GB.connstr);

                string sql = "SELECT * FROM MV2JFGEA WHERE PROGR=@PROGR";

                SqlCeCommand cmd = new SqlCeCommand(sql, conn);

                cmd.Parameters.AddWithValue("@PROGR", progr);

                SqlCeDataAdapter da = new SqlCeDataAdapter();

                conn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "ATTREZZI");

                if (ds.Tables.Count != 0)
                    {
                    if (ds.Tables[0].Rows.Count != 0)
                        {
                        // All rows share the same PROGR through the WHERE clause, and each
                        // produces its own <BB> block in table order.
                        for (int k = 0; k < ds.Tables[0].Rows.Count; k++)
                            {
                            messaggio = messaggio + "<BB><DT>";
                            messaggio = messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[k]["GE"].ToString() + ";"));
                            messaggio = messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[k]["ME"].ToString() + ";"));
                            messaggio = messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[k]["FO"].ToString() + ";"));
                            messaggio = messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[k]["DU"].ToString() + ";"));
                            messaggio = messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[k]["QG"].ToString() + ";"));
                            messaggio = messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[k]["TL"].ToString() + ";"));

                            // Only an exact, case-sensitive "LLD" takes the value from
                            // Utility.isTrapLineLLD(). That value is appended without the XML
                            // replacement, and every other GE gets the literal "N;".
                            if (ds.Tables[0].Rows[k]["GE"].ToString() == "LLD")
                                {
                                messaggio = messaggio + elneTo.businessLayer.Utility.isTrapLineLLD();
                                messaggio = messaggio + ";";
                                }
                            else
                                {
                                messaggio = messaggio + "N;";
                                }

                            messaggio = messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[k]["TIPO_MAGLIA"].ToString() + ";"));
                            messaggio = messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[k]["LUNGH_AMI"].ToString() + ";"));
                            messaggio = messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[k]["LARGH_AMI"].ToString() + ";"));
                            messaggio = messaggio + "</DT>";

                            //Gestione loggerhead: messaggi degli ausiliari
                            //GES: GEstioni ausiliari (Scarrucola, Reggiscatole, AstaSuperficie, AstaSommersa) nel dettaglio delle attrezzature in uso
                            DL_MV2JFGEA_GES dsLoggerhead = new DL_MV2JFGEA_GES();
                            // The auxiliary lookups use the method's progr, which equals every
                            // row's PROGR, so each block gets the same GES, GER and GIL text. The
                            // three queries run again for every row.
                            messaggio = messaggio + dsLoggerhead.restituisceMessaggio(progr);

                            //GER: GEstioni attrezzo in uso: valori rilevati dai sensori
                            DL_MV2JFGEA_GER dsropeIndication = new DL_MV2JFGEA_GER();
                            messaggio = messaggio + dsropeIndication.restituisceMessaggio(progr);

                            //GIL: Gear inclination
                            DL_MV2JFGEA_GIL dsGil = new DL_MV2JFGEA_GIL();
                            messaggio = messaggio + dsGil.restituisceMessaggio(progr);

                            messaggio = messaggio + "</BB>";
                            }
                        }
                    }
                }
            catch (Exception e)
                {
                // Unlike most methods here, the error is logged through core.Log and then rethrown
                // with its original type rather than shown or wrapped.
                core.Log.LogWrite(e.Message, core.Log.logType.error);
                throw e;
                }
            finally
                {
                if (conn != null)
                    conn.Close();
                }
            return messaggio;
            }

        /// <summary>
        /// Returns MV2JFGEA rows with FLAG_PERDITA null whose MV2J_FAR row, matched on PROGR and
        /// IR, has COD_INVIO null and FLAG_TONNOROSSO equal to App.GB.tonnoRosso. Each row is
        /// joined to MV2JATT2 for its name. DENOM is built as the MV2JATT2 name, " - " and GE, for
        /// example "Name - A".
        /// </summary>
        public DataSet listaAttrezziABordo()
            {
            DataSet dsAttrezzi = new DataSet();

            SqlCeConnection conn = null;

            try
                {
                conn = new SqlCeConnection(App.GB.connstr);
                String sql = "SELECT FAR.PROGR, GEA.GE, GEA.ME, GEA.QG, GEA.TL, ATT.DENOM + ' - ' + GEA.GE AS DENOM, GEA.TRAP_LINE, GEA.LUN_BRACCIO_TRAP_LINE, GEA.NUM_TRAP_LINE, GEA.LARGH_AMI, GEA.LUNGH_AMI, GEA.TIPO_MAGLIA FROM MV2JFGEA AS GEA,MV2J_FAR AS FAR,MV2JATT2 AS ATT WHERE GEA.FLAG_PERDITA IS NULL AND FAR.COD_INVIO IS NULL AND GEA.PROGR = FAR.PROGR AND GEA.IR = FAR.IR AND ATT.CODE2=GEA.GE AND FAR.FLAG_TONNOROSSO=@TONNOROSSO ";

                SqlCeCommand cmd = new SqlCeCommand(sql, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                conn.Open();

                // The filter value comes from the global App.GB.tonnoRosso, so results depend on
                // that setting at the time of the call.
                cmd.Parameters.AddWithValue("@TONNOROSSO", App.GB.tonnoRosso);

                da.SelectCommand = cmd;
                da.Fill(dsAttrezzi, "MV2JFGEA");

                conn.Close();
                }
            catch (Exception e)
                {
                // Concatenating e uses Exception.ToString(), so the new message includes the inner
                // exception's type and stack trace, not just its message.
                throw new Exception("Errore in listaAttrezziABordo " + e);
                }
            finally
                {
                if (conn != null)
                    conn.Close();
                }
            return dsAttrezzi;
            }
        /// <summary>
        /// Returns false when the first query, the same filter as listaAttrezziABordo() with fewer
        /// columns, finds no rows. Otherwise it runs a second query, and false from the first query
        /// is final.
        /// </summary>
        public Boolean AbilitaPerditaAttrezzi()
            {
            Boolean abilitaPerditaAttrezzi = false;
            DataSet dsAttrezzi = new DataSet();

            SqlCeConnection conn = null;

            try
                {
                conn = new SqlCeConnection(App.GB.connstr);
                String sql = "SELECT FAR.PROGR, GEA.GE, GEA.ME, GEA.QG, GEA.TL, ATT.DENOM + ' - ' + GEA.GE AS DENOM FROM MV2JFGEA AS GEA,MV2J_FAR AS FAR,MV2JATT2 AS ATT WHERE GEA.FLAG_PERDITA IS NULL AND FAR.COD_INVIO IS NULL AND GEA.PROGR = FAR.PROGR AND GEA.IR = FAR.IR AND ATT.CODE2=GEA.GE AND FAR.FLAG_TONNOROSSO=@TONNOROSSO ";

                SqlCeCommand cmd = new SqlCeCommand(sql, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                conn.Open();

                cmd.Parameters.AddWithValue("@TONNOROSSO", App.GB.tonnoRosso);

                da.SelectCommand = cmd;
                da.Fill(dsAttrezzi, "MV2JFGEA");

                if (dsAttrezzi.Tables[0].Rows.Count != 0)
                    abilitaPerditaAttrezzi = true;
                else
                    abilitaPerditaAttrezzi = false;

                conn.Close();

                if (abilitaPerditaAttrezzi)
                    {
                    //Controlliamo che l'attrezzo trovato non sia uno scartato.
                    conn = new SqlCeConnection(App.GB.connstr);
                    // This query needs a matching MV2JFGLS row on PROGR and IR and does not filter
                    // on FLAG_PERDITA. Its rows land in a second table, AttrezziPerduti, in the
                    // same DataSet.
                    String sql2 = "SELECT GEA.PROGR, GEA.GE, GEA.ME, GEA.QG, GEA.TL, ATT.DENOM + ' - ' + GEA.GE AS DENOM, GLS.PROGR_GEA, GLS.FLAG_ATTREZZOPARZ " +
                                    "FROM MV2JFGEA AS GEA,MV2J_FAR AS FAR,MV2JATT2 AS ATT,MV2JFGLS AS GLS  WHERE FAR.COD_INVIO IS NULL AND GEA.PROGR = FAR.PROGR AND GEA.IR = FAR.IR AND GEA.PROGR = GLS.PROGR AND GEA.IR = GLS.IR AND ATT.CODE2=GEA.GE AND FAR.FLAG_TONNOROSSO=@TONNOROSSO ";

                    SqlCeCommand cmd2 = new SqlCeCommand(sql2, conn);
                    SqlCeDataAdapter da2 = new SqlCeDataAdapter();

                    conn.Open();

                    cmd2.Parameters.AddWithValue("@TONNOROSSO", App.GB.tonnoRosso);

                    da2.SelectCommand = cmd2;
                    da2.Fill(dsAttrezzi, "AttrezziPerduti");

                    if (dsAttrezzi.Tables[0].Rows.Count == 0)
                        abilitaPerditaAttrezzi = false;

                    conn.Close();

                    }
                }
            catch (Exception e)
                {
                throw new Exception("Errore in listaAttrezziABordo " + e);
                }
            finally
                {
                if (conn != null)
                    conn.Close();
                }
            return abilitaPerditaAttrezzi;
            }

        /// <summary>
        /// Sets FLAG_PERDITA on rows matching both GE and PROGR. A null flag is stored as NVarChar
        /// DBNull, which brings the rows back into the FLAG_PERDITA IS NULL filters of
        /// listaAttrezziABordo() and AbilitaPerditaAttrezzi. Any non-null flag removes them. Errors
        /// show a warning.
        /// </summary>
        public void updateFlagPerdita(String codiceAttrezzoPerso, string cf, string ir, string flag, string me, string tl, string qg, string progr)
            {
            SqlCeConnection conn = null;
            try
                {
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();
                string sql = "UPDATE MV2JFGEA SET FLAG_PERDITA=@FLAG_PERDITA WHERE GE=@GE ";

                sql = sql + " AND MV2JFGEA.PROGR=@PROGR ";

                SqlCeCommand cmd = new SqlCeCommand(sql, conn);
                cmd.Parameters.AddWithValue("@GE", codiceAttrezzoPerso);
                cmd.Parameters.AddWithValue("@PROGR", progr);

                if (flag == null)
                    cmd.Parameters.Add("@FLAG_PERDITA", SqlDbType.NVarChar).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@FLAG_PERDITA", flag);

                cmd.ExecuteNonQuery();
                }
            catch (Exception e)
                {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            finally
                {
                conn.Close();
                }
            }
        public Boolean attrezzoUtilizzato(String ge, String me, String qg, String tl)
            {
            DataSet dsAttrezzi = new DataSet();
            SqlCeConnection conn = null;
            try
                {
                conn = new SqlCeConnection(App.GB.connstr);
                String sql = "SELECT COUNT(FAR.PROGR) FROM MV2JFGEA GEA,MV2J_FAR FAR WHERE FAR.COD_INVIO IS NULL AND GEA.PROGR = FAR.PROGR AND GEA.IR = FAR.IR AND GE=@GE";

                if (!me.Equals(""))
                    sql = sql + " AND ME= @ME";

                if (!tl.Equals(""))
                    sql = sql + " AND TL= @TL";

                if (!qg.Equals(""))
                    sql = sql + " AND QG= @QG";


                SqlCeCommand cmd = new SqlCeCommand(sql, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                conn.Open();

                // Each optional parameter is added under the same test that added its condition,
                // so the SQL text and the parameter list always stay in step.
                cmd.Parameters.AddWithValue("@GE", ge);

                if (!me.Equals(""))
                    cmd.Parameters.AddWithValue("@ME", me);

                if (!tl.Equals(""))
                    cmd.Parameters.AddWithValue("@TL", tl);

                if (!qg.Equals(""))
                    cmd.Parameters.AddWithValue("@QG", qg);

                da.SelectCommand = cmd;
                da.Fill(dsAttrezzi, "MV2JFGEA");

                conn.Close();

                // COUNT always returns exactly one row, so Rows[0][0] exists. Any count above zero
                // means the gear is in use.
                if (Convert.ToInt32(dsAttrezzi.Tables[0].Rows[0][0]) > 0)
                    return true;

                return false;
                }
            catch (Exception e)
                {
                throw new Exception("Errore in listaAttrezziABordo " + e);
                }
            finally
                {
                if (conn != null)
                    conn.Close();
                }
            }
        }
    }
