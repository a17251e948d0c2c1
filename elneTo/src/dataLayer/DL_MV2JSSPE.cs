/*
 * Reads and writes the species rows that make up a discard record in the local SQL Server Compact
 * table MV2JSSPE, grouped by a progressive number PROGR that identifies one discard. The
 * progressive comes from App.GB.progressivoRigettoMultiplo when App.GB.caricaAggiornaRigetto is
 * set, and otherwise from DL_MV2J_DIS.selectProgrRigettoNonInviatoListaRigetti.
 * magageSpecieRigetto is the write entry point: it searches for an existing row through
 * cercaSpecieRigetto and then inserts or updates. Every method opens its own connection from
 * App.GB.connstr and closes it in finally. Errors are shown in a message box and turned into an
 * empty DataSet or false, except in restituisceMessaggio, which rethrows them.
 */
using System;
using System.Data.SqlServerCe;
using elneTo;
using elneTo.core;
using elneTo.dataLayer;
using System.Data;
using System.Windows;

namespace elneTo.dataLayer
{
    /// <summary>
    /// Stateless data-access class; each method builds its own connection and command, so instances
    /// can be created per call.
    /// </summary>
    class DL_MV2JSSPE
    {
        /// <summary>
        /// API per la ricerca di una specie per il rigetto
        /// </summary>
        /// <param name="codiceSpecie"></param>
        /// <returns></returns>
        public DataSet cercaSpecieRigetto(string codiceSpecie, string flag_sottotaglia, string ge)
        {
            DataSet ds = new DataSet();
            int numeProgr = -1;
            SqlCeConnection conn = null;

            try
            {
                DL_MV2J_DIS dis = new DL_MV2J_DIS();

                // Choosing the progressive here must match the rule in magageSpecieRigetto;
                // otherwise the search and the following insert or update would look at different
                // discards.
                if (App.GB.caricaAggiornaRigetto)
                {
                    // Parsed inside the try, so a non-numeric progressivoRigettoMultiplo becomes a
                    // FormatException that is shown in the message box, and an empty DataSet is
                    // returned.
                    numeProgr = Int32.Parse(App.GB.progressivoRigettoMultiplo);
                }
                else
                {
                    numeProgr = dis.selectProgrRigettoNonInviatoListaRigetti();
                }


                conn = new SqlCeConnection(App.GB.connstr);
                sqlString s1 = new sqlString();
                // The SQL text is loaded from the resource key SELECTSPECIERIGETTO through
                // sqlString; the four parameters below must match the names used in that text.
                string sqlString = s1.getSqlString(Resources.T_MV2SSPE.SELECTSPECIERIGETTO);
                SqlCeCommand cmd = new SqlCeCommand(sqlString, conn);

                cmd.Parameters.AddWithValue("@PROGR", numeProgr);
                cmd.Parameters.AddWithValue("@SN", codiceSpecie);
                cmd.Parameters.AddWithValue("@GE", ge);
                cmd.Parameters.AddWithValue("@FLAG_SOTTOTAGLIA", flag_sottotaglia);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = cmd;
                // On success the DataSet holds one table named MV2JSSPE, possibly with zero rows;
                // on any failure it has no tables at all, which callers test with Tables.Count.
                da.Fill(ds, "MV2JSSPE");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            finally
            {
                conn.Close();
            }
            return ds;
        }
        /// <summary>
        /// API per la ricerca delle specie di un rigetto
        /// </summary>
        /// <param name="progr"></param>
        /// <returns></returns>
        public DataSet selectListaSpecieRigetto(string progr)
        {
            DataSet ds = new DataSet();
            SqlCeConnection conn = null;

            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                // Implicit inner join on MV2JSPEC.CODE = MV2JSSPE.SN, so species rows whose code
                // has no entry in MV2JSPEC are left out. DESC_SOTTOTAGLIA is 'BMS - SOTTOTAGLIA'
                // only when FLAG_SOTTOTAGLIA is '1'; any other value, including NULL, yields 'LSC
                // - TAGLIA LEGALE ' (with the trailing space).
                SqlCeCommand cmd = new SqlCeCommand("SELECT MV2JSPEC.NAME,MV2JSSPE.WT,GE,FLAG_SOTTOTAGLIA , CASE FLAG_SOTTOTAGLIA WHEN '1' THEN 'BMS - SOTTOTAGLIA' ELSE 'LSC - TAGLIA LEGALE ' END AS DESC_SOTTOTAGLIA FROM MV2JSSPE,MV2JSPEC WHERE MV2JSSPE.PROGR=@PROGR AND MV2JSPEC.CODE=MV2JSSPE.SN", conn);

                cmd.Parameters.AddWithValue("@PROGR", progr);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();

                da.SelectCommand = cmd;
                da.Fill(ds, "SSPE");
            }
            catch (Exception ex)
            {
                // The error is only reported; the caller receives a DataSet with no "SSPE" table
                // and has to check for it.
                MessageBoxEx.Show("Errore nel recupero delle specie di rigetto.Impossibile proseguire\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            finally
            {
                conn.Close();
            }

            return ds;
        }
        /// <summary>
        /// metodo generico di management delle specie da rigettare
        /// </summary>
        /// <param name="codiceSpecie"></param>
        /// <param name="peso"></param>
        /// <returns></returns>
        public bool magageSpecieRigetto(string cf, string ir, string codiceSpecie, double peso, string ge, string flag_sottotaglia)
        {
            // Stays false when the search DataSet has no tables, so a failed search causes neither
            // an insert nor an update.
            bool esito = false;
            int numeProgr = -1;
            DL_MV2J_DIS dis = new DL_MV2J_DIS();

            // Int32.Parse is outside any try here, so an invalid progressivoRigettoMultiplo makes
            // this method throw instead of showing a message.
            if (App.GB.caricaAggiornaRigetto)
            {
                numeProgr = Int32.Parse(App.GB.progressivoRigettoMultiplo);
            }
            else
            {
                numeProgr = dis.selectProgrRigettoNonInviatoListaRigetti();
                // Stores the progressive it resolved so that later calls reading
                // progressivoRigettoMultiplo, such as getListaRigettiAggiorna, work on the same
                // discard.
                App.GB.progressivoRigettoMultiplo = numeProgr.ToString();
            }
            // cercaSpecieRigetto resolves the progressive again by the same rule. The search is
            // keyed on species, GE and FLAG_SOTTOTAGLIA, so the same species with a different flag
            // counts as a separate row.
            DataSet ds = cercaSpecieRigetto(codiceSpecie, flag_sottotaglia, ge);
            if (ds.Tables.Count > 0 && ds.Tables[0] != null)
            {
                // No matching row means a new row is inserted; one or more rows means an update.
                // For example, a first call for a species adds its weight as a new row, and a
                // second call with the same key updates that row.
                if (ds.Tables[0].Rows.Count == 0)
                {
                    esito = insertSpecieRigetto(numeProgr, ir, codiceSpecie, peso, ge, flag_sottotaglia);
                }
                else
                {
                    esito = updateSpecieRigetto(numeProgr, ir, codiceSpecie, peso, ge, flag_sottotaglia);
                }
            }
            return esito;
        }



        /// <summary>
        /// inserisce una nuova specie per il rigetto
        /// </summary>
        /// <param name="numeProgr"></param>
        /// <param name="ir"></param>
        /// <param name="codiceSpecie"></param>
        /// <param name="peso"></param>
        /// <param name="ge"></param>
        /// <param name="flag_sottotaglia"></param>
        /// <returns></returns>
        private bool insertSpecieRigetto(int numeProgr, string ir, string codiceSpecie, double peso, string ge, string flag_sottotaglia)
        {
            // Result is true unless an exception is thrown; the number of affected rows is not
            // part of the outcome.
            bool esito = true;

            int result = 0;
            SqlCeConnection conn = null;

            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();
                sqlString s1 = new sqlString();
                string sqlString = s1.getSqlString(Resources.T_MV2SSPE.INSERT);
                SqlCeCommand cmd = new SqlCeCommand(sqlString, conn);
                cmd.Parameters.AddWithValue("@IR", ir);
                cmd.Parameters.AddWithValue("@PROGR", numeProgr);
                cmd.Parameters.AddWithValue("@SN", codiceSpecie);
                cmd.Parameters.AddWithValue("@WT", peso);
                cmd.Parameters.AddWithValue("@GE", ge);
                cmd.Parameters.AddWithValue("@FLAG_SOTTOTAGLIA", flag_sottotaglia);
                // Binds IR, PROGR, SN, WT, GE and FLAG_SOTTOTAGLIA to the INSERT text from
                // resources; peso is passed as a double.
                result = cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero della barca partecipante. Err: " + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                esito = false;
                return esito;
            }
            finally
            {
                conn.Close();
            }
            return esito;
        }

        /// <summary>
        /// aggiorna una specie per il rigetto
        /// </summary>
        /// <param name="numeProgr"></param>
        /// <param name="ir"></param>
        /// <param name="codiceSpecie"></param>
        /// <param name="peso"></param>
        /// <param name="ge"></param>
        /// <param name="flag_sottotaglia"></param>
        /// <returns></returns>
        private bool updateSpecieRigetto(int numeProgr, string ir, string codiceSpecie, double peso, string ge, string flag_sottotaglia)
        {
            // Same outcome rule as the insert: true unless an exception is raised.
            bool esito = true;

            int result = 0;
            SqlCeConnection conn = null;

            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();
                sqlString s1 = new sqlString();
                string sqlString = s1.getSqlString(Resources.T_MV2SSPE.UPDATE);
                SqlCeCommand cmd = new SqlCeCommand(sqlString, conn);

                // The progressive is bound as @NUME_PROGR here, not @PROGR, so the UPDATE resource
                // text has to use that name.
                cmd.Parameters.AddWithValue("@NUME_PROGR", numeProgr);
                cmd.Parameters.AddWithValue("@GE", ge);
                cmd.Parameters.AddWithValue("@SN", codiceSpecie);
                cmd.Parameters.AddWithValue("@WT", peso);
                cmd.Parameters.AddWithValue("@FLAG_SOTTOTAGLIA", flag_sottotaglia);
                result = cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nell'aggiornamento della specie da rigettare. Impossibile Proseguire. Err: " + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                esito = false;
                return esito;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
            return esito;
        }
        /// <summary>
        /// recupera la lista dele specie da rigettare
        /// </summary>
        /// <returns></returns>
        public DataSet getListaRigetti()
        {
            int numeProgr = -1;
            DL_MV2J_DIS dis = new DL_MV2J_DIS();
           
            // Always uses the progressive from DL_MV2J_DIS and ignores
            // App.GB.caricaAggiornaRigetto; getListaRigettiAggiorna is the variant that reads the
            // stored progressive instead.
            numeProgr = dis.selectProgrRigettoNonInviatoListaRigetti();
            DataSet ds = new DataSet();
            SqlCeConnection conn = null;

            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString s1 = new sqlString();
                string sqlString = s1.getSqlString(Resources.T_MV2SSPE.GETLISTASPECIERIGETTO);
                SqlCeCommand cmd = new SqlCeCommand(sqlString, conn);

                cmd.Parameters.AddWithValue("@PROGR", numeProgr);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JSSPE");
            }
            catch (Exception ex)
            {
                // As in cercaSpecieRigetto, a failure yields a DataSet with no tables after the
                // message is shown.
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            finally
            {
                conn.Close();
            }
            return ds;
        }
        /// <summary>
        /// recupera la lista dele specie da rigettare
        /// </summary>
        /// <returns></returns>
        public DataSet getListaRigettiAggiorna()
        {
            int numeProgr = -1;
            DL_MV2J_DIS dis = new DL_MV2J_DIS();

            // Int32.Parse runs before the try, so a missing or non-numeric
            // progressivoRigettoMultiplo throws to the caller instead of showing the message box.
            numeProgr = Int32.Parse(App.GB.progressivoRigettoMultiplo);
            DataSet ds = new DataSet();
            SqlCeConnection conn = null;

            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString s1 = new sqlString();
                string sqlString = s1.getSqlString(Resources.T_MV2SSPE.GETLISTASPECIERIGETTO);
                SqlCeCommand cmd = new SqlCeCommand(sqlString, conn);

                cmd.Parameters.AddWithValue("@PROGR", numeProgr);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JSSPE");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            finally
            {
                conn.Close();
            }
            return ds;
        }

        /// <summary>
        /// elimina la specie dalla tabella se non confermato l'invio
        /// </summary>
        /// <returns></returns>
        public bool deleteSpecieTrasbordo(string progrRigettoDaEliminare, string codiSpecieDaEliminare)
        {
            bool esito = true;

            int result = 0;
            SqlCeConnection conn = null;

            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();
                sqlString s1 = new sqlString();
                string sqlString = s1.getSqlString(Resources.T_MV2SSPE.DELETE);
                SqlCeCommand cmd = new SqlCeCommand(sqlString, conn);

                // The progressive is passed as a string and SQL Server Compact converts it for the
                // PROGR comparison; only the species SN within that progressive is targeted.
                cmd.Parameters.AddWithValue("@PROGR", progrRigettoDaEliminare);
                cmd.Parameters.AddWithValue("@SN", codiSpecieDaEliminare);
               
                result = cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero della barca partecipante. Err: " + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                esito = false;
                return esito;
            }
            finally
            {
                conn.Close();
            }
            return esito;
        }

        /// <summary>
        /// elimina la specie dalla tabella se non confermato l'invio
        /// </summary>
        /// <returns></returns>
        public bool deleteSpecieTrasbordoListaRigetto(string progrRigettoDaEliminare)
        {
            bool esito = true;

            int result = 0;
            SqlCeConnection conn = null;

            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();
                sqlString s1 = new sqlString();
                string sqlString = s1.getSqlString(Resources.T_MV2SSPE.DELETESPECIELISTARIGETTO);
                SqlCeCommand cmd = new SqlCeCommand(sqlString, conn);

                // Only @PROGR is bound, so the DELETESPECIELISTARIGETTO text works on a whole
                // progressive rather than on a single species.
                cmd.Parameters.AddWithValue("@PROGR", progrRigettoDaEliminare);

                result = cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // The message is shown and false is returned; the caller decides whether to go on.
                MessageBoxEx.Show("Errore nell'eliminazione della specie da rigettare. Impossibile Proseguire. Err: " + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                esito = false;
                return esito;
            }
            finally
            {
                conn.Close();
            }
            return esito;
        }

        /// <summary>
        /// Recupera la lista dei rigetti a mare da inviare con la message MV2DISC in base al progressivo passato come parametro
        /// </summary>
        /// <param name="progr"></param>
        /// <returns></returns>
        public string restituisceMessaggio(string progr)
        {
            // Stays empty when the progressive has no rows, so an empty string means no species
            // for that discard.
            string rigettiMV2DISC = "";
            DataSet dtResult = new DataSet();
            SqlCeConnection connection = null;
            try
            {
                connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                // No ORDER BY, so the order of the <LB> blocks is whatever order the query returns
                // the rows in.
                string sql = "SELECT * FROM MV2JSSPE WHERE PROGR=@PROGR";

                SqlCeCommand command = new SqlCeCommand(sql, connection);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                command.Parameters.AddWithValue("@PROGR", progr);
                adapter.SelectCommand = command;
                adapter.Fill(dtResult, "SPECIERIGETTO");
                // A successful Fill always creates the table, so the row count is what decides
                // whether any block is produced.
                if (dtResult.Tables.Count > 0)
                {
                    if (dtResult.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < dtResult.Tables[0].Rows.Count; i++)
                        {
                            // Each row becomes one <LB>…</LB> block of 18 fields, each ending in
                            // ';': SN;WT;NF;WL;FL;NQ;NB;S6;S8;GE;MM; then six empty fields, then
                            // FLAG_SOTTOTAGLIA;. A row with MM "A" and flag "1" therefore ends
                            // with "A;;;;;;;1;</LB>".
                            rigettiMV2DISC += "<LB>";
                            // The ';' separator is concatenated before the call, so it also passes
                            // through SostituisciCaratteriNonPermessiXml together with the value.
                            rigettiMV2DISC += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dtResult.Tables[0].Rows[i]["SN"].ToString() + ";");
                            // WT and NQ go through Utility.ConverteDaObjectToStringaDecimal, while
                            // the other columns use plain ToString, so a DBNull column there
                            // becomes an empty field.
                            rigettiMV2DISC += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(elneTo.businessLayer.Utility.ConverteDaObjectToStringaDecimal(dtResult.Tables[0].Rows[i]["WT"]) + ";");
                            rigettiMV2DISC += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dtResult.Tables[0].Rows[i]["NF"].ToString() + ";");
                            rigettiMV2DISC += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dtResult.Tables[0].Rows[i]["WL"].ToString() + ";");
                            rigettiMV2DISC += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dtResult.Tables[0].Rows[i]["FL"].ToString() + ";");
                            rigettiMV2DISC += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(elneTo.businessLayer.Utility.ConverteDaObjectToStringaDecimal(dtResult.Tables[0].Rows[i]["NQ"]) + ";");
                            rigettiMV2DISC += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dtResult.Tables[0].Rows[i]["NB"].ToString() + ";");
                            rigettiMV2DISC += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dtResult.Tables[0].Rows[i]["S6"].ToString() + ";");
                            rigettiMV2DISC += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dtResult.Tables[0].Rows[i]["S8"].ToString() + ";");
                            rigettiMV2DISC += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dtResult.Tables[0].Rows[i]["GE"].ToString() + ";");
                            rigettiMV2DISC += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dtResult.Tables[0].Rows[i]["MM"].ToString() + ";");
                            // Six bare separators, not passed through the character replacement,
                            // keep FLAG_SOTTOTAGLIA in its fixed position after the six empty
                            // fields.
                            rigettiMV2DISC += ";;;;;;";
                            rigettiMV2DISC += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dtResult.Tables[0].Rows[i]["FLAG_SOTTOTAGLIA"].ToString() + ";");
                            rigettiMV2DISC += "</LB>";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods, errors are not shown here; they go to the caller, and
                // the finally block still runs to close the connection.
                throw ex;
            }
            finally
            {
                connection.Close();
            }
            return rigettiMV2DISC;
        }
    }
}
