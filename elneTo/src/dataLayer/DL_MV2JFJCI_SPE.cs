/*
 * Reads and writes MV2JFJCI_SPE rows in the local SQL Server Compact database, each method opening
 * its own connection from App.GB.connstr. Apart from the inline SELECT in restituisceMessaggio,
 * the SQL is loaded through sqlString from T_MV2JFJCI_SPE resource keys. insert writes one full
 * row, while aggiungiQuantita, sottraiQuantita and updateQuantita bind the same nine quantity
 * values, keyed only by PROGR, to three different statements. restituisceMessaggio turns each row
 * for a PROGR into a semicolon-separated fragment and appends six zone parts that splitZonaFao
 * splits out of its zonaFao argument. insert and the quantity methods swallow errors after a
 * message box; the other methods throw.
 */
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer.businessLayer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;

namespace elneTo.dataLayer
{
    class DL_MV2JFJCI_SPE
    {
        /// <summary>
        /// Always returns exactly six entries from the dot-separated parts of zonaFao, so the
        /// caller's ElementAt(0) to ElementAt(5) never run past the end. For example, "A.B.C" gives
        /// A, B, C and three empty strings, while a seventh part and any after it are dropped.
        /// </summary>
        private List<string> splitZonaFao(string zonaFao)
        {
            List<string> retValue = new List<string>();
            string[] words = zonaFao.Split('.');

            // The loop bound is fixed at 6 rather than words.Length; this is what pads short
            // inputs and truncates long ones.
            for (int i = 0; i < 6; i++)
            {
                if (words.Length >= (i + 1))
                {
                    retValue.Add(words[i]);
                }
                else
                {
                    retValue.Add("");
                }
            }
            return retValue;
        }

        /// <summary>
        /// Emits one "&lt;BHA&gt;...&lt;/BHA&gt;" fragment per MV2JFJCI_SPE row with the given
        /// PROGR: eleven row columns from SN to MM, then the six zone parts, each followed by a
        /// semicolon, plus one extra semicolon before the closing tag. The zone parts come from the
        /// argument, not the rows, so every fragment in one call carries the same six values.
        /// Returns "" when no row matches.
        /// </summary>
        public string restituisceMessaggio(string progr, string zonaFao)
        {

            string ret = "";

            DataSet ds = new DataSet();
            SqlCeConnection cn = null;
            try
            {
                string sottoArea, divisione, subDivisione, subUnit, unitaStatistica, ex_subArea;

                // An empty zonaFao skips the split and yields six empty parts. A null one is not
                // equal to "", so it reaches Split, which throws; the error is then logged and
                // rethrown below.
                if (zonaFao != "")
                {
                    List<string> splitZonaFao_ret = splitZonaFao(zonaFao);
                    sottoArea = splitZonaFao_ret.ElementAt(0);
                    divisione = splitZonaFao_ret.ElementAt(1);
                    subDivisione = splitZonaFao_ret.ElementAt(2);
                    subUnit = splitZonaFao_ret.ElementAt(3);
                    unitaStatistica = splitZonaFao_ret.ElementAt(4);
                    ex_subArea = splitZonaFao_ret.ElementAt(5);
                }
                else
                {
                    sottoArea = "";
                    divisione = "";
                    subDivisione = "";
                    subUnit = "";
                    unitaStatistica = "";
                    ex_subArea = "";
                }

                cn = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM MV2JFJCI_SPE WHERE PROGR=@PROGR ", cn);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "FJCI_SPE");
                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                {
                    for (int i_fcvo_spe = 0; i_fcvo_spe < ds.Tables[0].Rows.Count; i_fcvo_spe++)
                    {
                        ret += "<BHA>";
                        ret += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i_fcvo_spe]["SN"].ToString() + ";");
                        // WT and NQ go through Utility.ConverteDaObjectToStringaDecimal instead of
                        // ToString, so their text is whatever form that helper produces.
                        ret += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i_fcvo_spe]["WT"]) + ";");
                        ret += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i_fcvo_spe]["NF"].ToString() + ";");
                        ret += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i_fcvo_spe]["WL"].ToString() + ";");
                        ret += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i_fcvo_spe]["FL"].ToString() + ";");
                        ret += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i_fcvo_spe]["NQ"]) + ";");
                        ret += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i_fcvo_spe]["NB"].ToString() + ";");
                        ret += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i_fcvo_spe]["S6"].ToString() + ";");
                        ret += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i_fcvo_spe]["S8"].ToString() + ";");
                        ret += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i_fcvo_spe]["GE"].ToString() + ";");
                        ret += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i_fcvo_spe]["MM"].ToString() + ";");
                        // With zonaFao "A.B", the fragment continues after MM's separator as
                        // "A;B;;;;;;" once the extra separator below is added, and then closes
                        // with "</BHA>".
                        ret += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(sottoArea + ";");
                        ret += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(divisione + ";");
                        ret += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(subDivisione + ";");
                        ret += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(subUnit + ";");
                        ret += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(unitaStatistica + ";");
                        ret += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ex_subArea + ";");
                        // This separator is appended raw, without the character replacement and
                        // after ex_subArea's own semicolon, so every fragment ends in two
                        // semicolons before </BHA>.
                        ret += @";";
                        ret += @"</BHA>";

                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
                // Logged, then rethrown to the caller. The finally block closes the connection
                // only if it was created, which it is not when the split step throws first.
                throw ex;
            }
            finally
            {
                if (cn != null)
                    cn.Close();
            }

            return ret;
        }

        /// <summary>
        /// Writes one row. The only input normalised is areaGFCM, where null becomes ""; every
        /// other value is bound as given, with WT, NQ and WT_TL typed as double. Errors are shown
        /// in a message box and swallowed, so the void return gives the caller no signal of
        /// failure.
        /// </summary>
        public void insert(string IR, string progressivoPescata, string cont_jci, string SN, double WT, int NF, double NQ, int NB, string GE, string MM, int S6, int S8, string areaGSA, string areaGFCM, string zonaFao, double WT_TL, int NF_TL)
        {
            SqlCeConnection cn = null;

            if (areaGFCM == null) areaGFCM = "";

            try
            {
                cn = new SqlCeConnection(App.GB.connstr);

                sqlString queries = new sqlString();
                string selectSQL = queries.getSqlString(Resources.T_MV2JFJCI_SPE.INSERT);

                SqlCeCommand cmd = new SqlCeCommand(selectSQL, cn);
                cmd.Parameters.AddWithValue("@IR", IR);
                cmd.Parameters.AddWithValue("@PROGR", progressivoPescata);
                cmd.Parameters.AddWithValue("@CONT_JCI", cont_jci);
                cmd.Parameters.AddWithValue("@SN", SN);
                cmd.Parameters.AddWithValue("@WT", WT);
                cmd.Parameters.AddWithValue("@NF", NF);
                cmd.Parameters.AddWithValue("@NQ", NQ);
                cmd.Parameters.AddWithValue("@NB", NB);
                cmd.Parameters.AddWithValue("@GE", GE);
                cmd.Parameters.AddWithValue("@MM", MM);
                cmd.Parameters.AddWithValue("@S6", S6);
                cmd.Parameters.AddWithValue("@S8", S8);
                cmd.Parameters.AddWithValue("@AREAGSA", areaGSA);
                cmd.Parameters.AddWithValue("@AREAGFCM", areaGFCM);
                cmd.Parameters.AddWithValue("@ZONAFAO", zonaFao);
                cmd.Parameters.AddWithValue("@WT_TL", WT_TL);
                cmd.Parameters.AddWithValue("@NF_TL", NF_TL);

                // The connection is opened only after all parameters are bound, and the finally
                // block closes it whether or not the statement succeeded.
                cn.Open();

                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            finally
            {
                if (cn != null)
                    cn.Close();
            }
        }

        /// <summary>
        /// Binds the nine quantity values with PROGR only, with no IR or CONT_JCI, and runs the
        /// AGGIUNGIQUANTITA statement; the method does no arithmetic itself. Quantities arrive as
        /// decimal here, unlike insert and updateQuantita, which take double. Errors are shown and
        /// swallowed.
        /// </summary>
        public void aggiungiQuantita(string progressivoPescata, decimal WT, int NF, decimal NQ, int NB, int S6, int S8, decimal WT_TL, int NF_TL)
        {
            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);

                sqlString queries = new sqlString();
                string selectSQL = queries.getSqlString(Resources.T_MV2JFJCI_SPE.AGGIUNGIQUANTITA);

                SqlCeCommand cmd = new SqlCeCommand(selectSQL, cn);
                cmd.Parameters.AddWithValue("@PROGR", progressivoPescata);
                cmd.Parameters.AddWithValue("@WT", WT);
                cmd.Parameters.AddWithValue("@NF", NF);
                cmd.Parameters.AddWithValue("@NQ", NQ);
                cmd.Parameters.AddWithValue("@NB", NB);
                cmd.Parameters.AddWithValue("@S6", S6);
                cmd.Parameters.AddWithValue("@S8", S8);
                cmd.Parameters.AddWithValue("@WT_TL", WT_TL);
                cmd.Parameters.AddWithValue("@NF_TL", NF_TL);
                cn.Open();

                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            finally
            {
                if (cn != null)
                    cn.Close();
            }
        }

        /// <summary>
        /// Identical to aggiungiQuantita in parameters and error handling; only the resource key,
        /// SOTTRAIQUANTITA, differs. A change to the parameter list must therefore be made in both
        /// methods and in their SQL together.
        /// </summary>
        public void sottraiQuantita(string progressivoPescata, decimal WT, int NF, decimal NQ, int NB, int S6, int S8, decimal WT_TL, int NF_TL)
        {
            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);

                sqlString queries = new sqlString();
                string selectSQL = queries.getSqlString(Resources.T_MV2JFJCI_SPE.SOTTRAIQUANTITA);

                SqlCeCommand cmd = new SqlCeCommand(selectSQL, cn);
                cmd.Parameters.AddWithValue("@PROGR", progressivoPescata);
                cmd.Parameters.AddWithValue("@WT", WT);
                cmd.Parameters.AddWithValue("@NF", NF);
                cmd.Parameters.AddWithValue("@NQ", NQ);
                cmd.Parameters.AddWithValue("@NB", NB);
                cmd.Parameters.AddWithValue("@S6", S6);
                cmd.Parameters.AddWithValue("@S8", S8);
                cmd.Parameters.AddWithValue("@WT_TL", WT_TL);
                cmd.Parameters.AddWithValue("@NF_TL", NF_TL);

                cn.Open();

                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            finally
            {
                if (cn != null)
                    cn.Close();
            }
        }

        /// <summary>
        /// Binds the same nine values and PROGR key as aggiungiQuantita, but as double, and runs
        /// the T_MV2JFJCI_SPE.UPDATE statement.
        /// </summary>
        public void updateQuantita(string progressivoPescata, double WT, int NF, double NQ, int NB, int S6, int S8, double WT_TL, int NF_TL)
        {
            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);

                sqlString queries = new sqlString();
                string selectSQL = queries.getSqlString(Resources.T_MV2JFJCI_SPE.UPDATE);

                SqlCeCommand cmd = new SqlCeCommand(selectSQL, cn);
                cmd.Parameters.AddWithValue("@PROGR", progressivoPescata);
                cmd.Parameters.AddWithValue("@WT", WT);
                cmd.Parameters.AddWithValue("@NF", NF);
                cmd.Parameters.AddWithValue("@NQ", NQ);
                cmd.Parameters.AddWithValue("@NB", NB);
                cmd.Parameters.AddWithValue("@S6", S6);
                cmd.Parameters.AddWithValue("@S8", S8);
                cmd.Parameters.AddWithValue("@WT_TL", WT_TL);
                cmd.Parameters.AddWithValue("@NF_TL", NF_TL);

                cn.Open();

                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
            finally
            {
                if (cn != null)
                    cn.Close();
            }
        }

        /// <summary>
        /// Returns the rows for the given PROGR in a DataSet table named "MV2JFAR", so callers that
        /// read the table by name must use that name. Any failure is replaced by a new exception
        /// with a fixed message, and the original exception is dropped.
        /// </summary>
        public DataSet select(string progressivoPescata)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);

                sqlString queries = new sqlString();
                string selectSQL = queries.getSqlString(Resources.T_MV2JFJCI_SPE.SELECT);

                SqlCeCommand cmd = new SqlCeCommand(selectSQL, cn);
                cmd.Parameters.AddWithValue("@PROGR", progressivoPescata);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JFAR");
                cn.Close();
            }
            catch (Exception)
            {
                throw new Exception("Errore durante il recupero delle informazioni sul riepilogo del Tonno Rosso catturato");
            }
            return ds;
        }

        /// <summary>
        /// Deletes the rows for progrPescata without a transaction. Any failure surfaces as a new
        /// exception with a fixed message, and nothing is logged.
        /// </summary>
        public void deleteByProgrPescata(string progrPescata)
        {
            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);
                cn.Open();

                sqlString queries = new sqlString();
                string selectSQL = queries.getSqlString(Resources.T_MV2JFJCI_SPE.DELETEBYPROGRPESCATA);

                SqlCeCommand cmd = new SqlCeCommand(selectSQL, cn);
                cmd.Parameters.AddWithValue("@PROGR", progrPescata);
                cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
                throw new Exception("Errore nell'eliminazione del record. Impossibile Proseguire. \n");
            }
            finally
            {
                cn.Close();
            }
        }
    }
}
