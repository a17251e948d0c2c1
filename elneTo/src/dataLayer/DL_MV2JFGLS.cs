/*
 * Reads and writes MV2JFGLS, the lost-gear records that belong to a catch PROGR and a gear code GE
 * and carry their own key PROGR_GEA. listaAttrezziPerduti gathers, through select, the records of
 * every catch DL_MV2J_FAR reports as unsent. selectAttrezziPerduti gets a similar list in one join
 * against catches with no COD_INVIO. restituisceMessaggio turns one catch's records into <BC>
 * blocks, and verificaPerditaAttrezzo tells whether a catch has any records. Each method opens its
 * own connection from App.GB.connstr; select and restituisceMessaggio log and rethrow errors,
 * while most others warn in a message box and return what they have.
 */
using System.Data.SqlServerCe;
using System.Data;
using System;
using elneTo.core;
using System.Windows;
using elneTo.businessLayer;
using elneTo.dataLayer.businessLayer;

namespace elneTo.dataLayer
{
    class DL_MV2JFGLS
    {

        /// <summary>
        /// Merges the select result of each unsent catch for this flag_tonnoRosso value into one
        /// DataSet. Because every select fills a table named ATTREZZO_PERDUTO, Merge appends all
        /// rows to that single table. Example: catches with two records and one record give one
        /// table of three rows. When there is no unsent catch, the DataSet has no tables.
        /// </summary>
        public DataSet listaAttrezziPerduti(string flag_tonnoRosso)
        {
            DataSet ds = new DataSet();
            try
            {
                DL_MV2J_FAR dlFar = new DL_MV2J_FAR();
                // DL_MV2J_FAR.selectPescataNonInviata decides which catches count as unsent; only
                // the PROGR column of its first table is used here.
                DataSet dsPescata = dlFar.selectPescataNonInviata(flag_tonnoRosso);
                if (dsPescata.Tables.Count > 0)
                {
                    DataTable dt = dsPescata.Tables[0];
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            // select logs and rethrows, so a failing catch ends the loop and
                            // triggers the warning below. Rows merged before the failure are still
                            // returned.
                            DataSet dsTemp = select(dr["PROGR"].ToString());
                            ds.Merge(dsTemp);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero dell'attrezzo perduto. Impossibile proseguire.\n" + ex.Message, "Errore", MessageBoxButton.OK,
                          MessageBoxImage.Warning, TextAlignment.Center);
            }
            return ds;
        }


        /// <summary>
        /// Fills ATTREZZO_PERDUTO with one catch's records using the stored SELECT text. Errors are
        /// logged and rethrown, leaving callers to decide how to report them.
        /// </summary>
        public DataSet select(string progr)
        {
            DataSet ds = new DataSet();
            SqlCeConnection sqlCeConnection = null;
            try
            {
                sqlCeConnection = new SqlCeConnection(App.GB.connstr);
                sqlString dictionary = new sqlString();
                string sql = dictionary.getSqlString(Resources.T_MV2JFGLS.SELECT);
                SqlCeCommand cmd = new SqlCeCommand(sql, sqlCeConnection);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                sqlCeConnection.Open();
                cmd.Parameters.AddWithValue("@PROGR", progr);
                adapter.SelectCommand = cmd;
                // The table name ATTREZZO_PERDUTO is shared with selectAttrezzoPerduto and
                // selectByProgrGea, and it is the name Merge matches on in listaAttrezziPerduti.
                adapter.Fill(ds, "ATTREZZO_PERDUTO");
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error);
                throw ex;
            }
            finally
            {
                sqlCeConnection.Close();
            }
            return ds;
        }


        /// <summary>
        /// Returns the records of one catch for one gear code. Errors show a warning and return the
        /// DataSet as it stands.
        /// </summary>
        public DataSet selectAttrezzoPerduto(string progr, string ge)
        {
            DataSet ds = new DataSet();
            SqlCeConnection sqlCeConnection = null;
            try
            {
                sqlCeConnection = new SqlCeConnection(App.GB.connstr);
                sqlCeConnection.Open();
                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM MV2JFGLS WHERE PROGR=@PROGR AND GE=@GE",
                                                    sqlCeConnection);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                cmd.Parameters.AddWithValue("@PROGR", progr);
                cmd.Parameters.AddWithValue("@GE", ge);
                adapter.SelectCommand = cmd;
                adapter.Fill(ds, "ATTREZZO_PERDUTO");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero dell'attrezzo perduto. Impossibile Proseguire. \n" + ex.Message, "Errore", MessageBoxButton.OK,
                         MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                sqlCeConnection.Close();
            }
            return ds;
        }

        /// <summary>
        /// Looks up the description DENOM in MV2J_MG_ for one reason code. An unknown code or an
        /// error gives the empty string.
        /// </summary>
        public string RitornaMotivoPerdita(string code)
        {
            DataSet ds = new DataSet();
            string res = "";
            SqlCeConnection sqlCeConnection = null;
            try
            {
                sqlCeConnection = new SqlCeConnection(App.GB.connstr);
                sqlCeConnection.Open();
                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM MV2J_MG_ WHERE COMBO=@COMBO",
                                                    sqlCeConnection);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                cmd.Parameters.AddWithValue("@COMBO", code);
                adapter.SelectCommand = cmd;
                adapter.Fill(ds, "MOTIVO_ATTREZZO_PERDUTO");

                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        // Only the first returned row is used, taken without any ORDER BY, so with
                        // duplicate COMBO values it is not fixed which DENOM comes back.
                        res = ds.Tables[0].Rows[0]["DENOM"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero del motivo della perdita attrezzo. Impossibile Proseguire. \n" + ex.Message, "Errore", MessageBoxButton.OK,
                         MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                sqlCeConnection.Close();
            }
            return res;
        }

        /// <summary>
        /// Adds one lost-gear record, storing parziale in FLAG_ATTREZZOPARZ. Failures only show a
        /// warning and nothing is returned.
        /// </summary>
        public void insert(string ir, string progr, string ge, string da_ti, string nn,
            string mg, string lt, string lg, string flag_posizione, int parziale)
        {
            SqlCeConnection sqlCeConnection = null;
            try
            {
                sqlCeConnection = new SqlCeConnection(App.GB.connstr);
                sqlCeConnection.Open();
                sqlString dictionary = new sqlString();

                string sql = dictionary.getSqlString(Resources.T_MV2JFGLS.INSERT);
                SqlCeCommand cmd = new SqlCeCommand(sql, sqlCeConnection);

                cmd.Parameters.AddWithValue("@IR", ir);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                cmd.Parameters.AddWithValue("@GE", ge);
                // Convert.ToDateTime parses da_ti with the current culture. Text it cannot parse
                // throws before ExecuteNonQuery, so nothing is inserted and only the warning
                // appears.
                cmd.Parameters.AddWithValue("@DA_TI", Convert.ToDateTime(da_ti));
                cmd.Parameters.AddWithValue("@NN", nn);
                cmd.Parameters.AddWithValue("@MG", mg);
                cmd.Parameters.AddWithValue("@LT", lt);
                cmd.Parameters.AddWithValue("@LG", lg);
                cmd.Parameters.AddWithValue("@FLAG_POSIZIONE", flag_posizione);
                cmd.Parameters.AddWithValue("@FLAG_ATTREZZOPARZ", parziale);

                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nell'inserimento dell'attrezzo perduto.Impossibile proseguire\n" + ex.Message, "Errore", MessageBoxButton.OK,
                          MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                sqlCeConnection.Close();
            }

        }

        /// <summary>
        /// Rewrites the record identified through PROGR_GEA, converting da_ti the same way insert
        /// does. No value for IR, PROGR or FLAG_ATTREZZOPARZ is passed to the statement.
        /// </summary>
        public void update(string progr_gea, string ge, string da_ti, string nn,
            string mg, string lt, string lg, string flag_posizione)
        {
            SqlCeConnection sqlCeConnection = null;
            try
            {
                sqlCeConnection = new SqlCeConnection(App.GB.connstr);
                sqlCeConnection.Open();
                sqlString dictionary = new sqlString();

                string sql = dictionary.getSqlString(Resources.T_MV2JFGLS.UPDATE);
                SqlCeCommand cmd = new SqlCeCommand(sql, sqlCeConnection);

                cmd.Parameters.AddWithValue("@PROGR_GEA", progr_gea);
                cmd.Parameters.AddWithValue("@GE", ge);
                cmd.Parameters.AddWithValue("@DA_TI", Convert.ToDateTime(da_ti));
                cmd.Parameters.AddWithValue("@NN", nn);
                cmd.Parameters.AddWithValue("@MG", mg);
                cmd.Parameters.AddWithValue("@LT", lt);
                cmd.Parameters.AddWithValue("@LG", lg);
                cmd.Parameters.AddWithValue("@FLAG_POSIZIONE", flag_posizione);

                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nell'aggiornamento dell'attrezzo selezionato. Impossibile proseguire.\n" + ex.Message, "Errore", MessageBoxButton.OK,
                          MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                sqlCeConnection.Close();
            }
        }

     
        /// <summary>
        /// Deletes the record with this PROGR_GEA only if it also has this IR. A mismatched pair
        /// deletes nothing and raises no error.
        /// </summary>
        public void delete(string ir, string progr_gea)
        {
            SqlCeConnection sqlCeConnection = null;
            try
            {
                sqlCeConnection = new SqlCeConnection(App.GB.connstr);
                sqlCeConnection.Open();
                SqlCeCommand cmd = new SqlCeCommand("DELETE FROM MV2JFGLS WHERE PROGR_GEA=@PROGR_GEA AND IR=@IR ",
                                                    sqlCeConnection);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                cmd.Parameters.AddWithValue("@PROGR_GEA", progr_gea);
                cmd.Parameters.AddWithValue("@IR", ir);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nell'eliminazione dell'attrezzo selezionato. Impossibile proseguire.\n" + ex.Message, "Errore", MessageBoxButton.OK,
                          MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                sqlCeConnection.Close();
            }
        }

        /// <summary>
        /// Builds one &lt;BC&gt;…&lt;/BC&gt; block per record of the catch returned by select. Each
        /// block holds eight fields, each followed by a semicolon: DA_TI formatted by
        /// Utility.getDataFormattata, then CODICE, NN, LT, LG, MG, FLAG_POSIZIONE and
        /// FLAG_ATTREZZOPARZ. Example: one record gives "&lt;BC&gt;d;c;n;lt;lg;m;f;p;&lt;/BC&gt;";
        /// no records give "".
        /// </summary>
        public string restituisceMessaggio(string progr)
        {
            string mess = "";
            try
            {
                DataSet ds = select(progr);
                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            mess += "<BC>";
                            // Each value is escaped together with its separator before it is
                            // appended, so only the <BC> and </BC> tags stay raw.
                            mess += (Utility_di_validazione.SostituisciCaratteriNonPermessiXml((elneTo.businessLayer.Utility.getDataFormattata(ds.Tables[0].Rows[i]["DA_TI"])) + ";"));
                            mess += (Utility_di_validazione.SostituisciCaratteriNonPermessiXml(((ds.Tables[0].Rows[i]["CODICE"].ToString()) + ";")));
                            mess += (Utility_di_validazione.SostituisciCaratteriNonPermessiXml(((ds.Tables[0].Rows[i]["NN"].ToString()) + ";")));
                            mess += (Utility_di_validazione.SostituisciCaratteriNonPermessiXml(((ds.Tables[0].Rows[i]["LT"].ToString()) + ";")));
                            mess += (Utility_di_validazione.SostituisciCaratteriNonPermessiXml(((ds.Tables[0].Rows[i]["LG"].ToString()) + ";")));
                            mess += (Utility_di_validazione.SostituisciCaratteriNonPermessiXml(((ds.Tables[0].Rows[i]["MG"].ToString()) + ";")));
                            mess += (Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[i]["FLAG_POSIZIONE"].ToString()) + ";"));
                            mess += (Utility_di_validazione.SostituisciCaratteriNonPermessiXml((ds.Tables[0].Rows[i]["FLAG_ATTREZZOPARZ"].ToString()) + ";"));
                            mess += "</BC>";
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // A failure in select, or a column missing from its result, is logged and
                // rethrown, and no partial message is returned.
                Log.LogWrite(ex.Message, Log.logType.error);
                throw ex;
            }
            return mess;
        }

        /// <summary>
        /// Returns true when the catch has at least one record. Errors from select are not caught
        /// here and pass to the caller.
        /// </summary>
        public bool verificaPerditaAttrezzo(string progressivoPescata)
        {

            DataSet ds = select(progressivoPescata);
            if (ds.Tables.Count != 0)
            {
                if (ds.Tables[0].Rows.Count != 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes all records of one catch by PROGR alone, whatever their IR. A failure only shows
        /// a warning, and the method returns nothing in either case.
        /// </summary>
        public void deleteByProgrPescata(string progr)
        {
            SqlCeConnection sqlCeConnection = null;
            try
            {
                sqlCeConnection = new SqlCeConnection(App.GB.connstr);
                sqlCeConnection.Open();
                SqlCeCommand cmd;
                cmd = new SqlCeCommand("DELETE FROM MV2JFGLS WHERE PROGR=@PROGR", sqlCeConnection);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                cmd.Parameters.AddWithValue("@PROGR", progr);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nell'eliminazione dell'attrezzo perduto. Impossibile proseguire.\n" + ex.Message, "Errore", MessageBoxButton.OK,
                          MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                sqlCeConnection.Close();
            }

        }



        /// <summary>
        /// Lists lost gear for catches with no COD_INVIO whose FLAG_TONNOROSSO equals
        /// App.GB.tonnoRosso, not a method argument. MV2JFGEA, MV2J_FAR and MV2JFGLS are joined on
        /// IR, PROGR and GE, and MV2JATT2 on CODE2. The joins are inner, so a record whose gear
        /// code has no MV2JATT2 row is left out.
        /// </summary>
        public DataSet selectAttrezziPerduti()
        {
            DataSet ds = new DataSet();
            SqlCeConnection sqlCeConnection = null;
            try
            {
                sqlCeConnection = new SqlCeConnection(App.GB.connstr);
                // DENOM is built from the description, " - " and the gear code: description "X"
                // with code "Y" gives "X - Y".
                string sel = "SELECT GEA.PROGR, GEA.GE, GEA.ME, GEA.QG, GEA.TL, ATT.DENOM + ' - ' + GEA.GE AS DENOM"
                    + ", GLS.PROGR_GEA, GLS.FLAG_ATTREZZOPARZ FROM MV2JFGEA AS GEA,MV2J_FAR AS FAR,MV2JATT2 AS ATT,MV2JFGLS AS GLS "
                    + " WHERE FAR.COD_INVIO IS NULL AND GEA.PROGR = FAR.PROGR AND GEA.IR = FAR.IR AND GEA.PROGR = GLS.PROGR"
                    + " AND GEA.IR = GLS.IR AND GEA.GE = GLS.GE AND ATT.CODE2=GEA.GE AND FAR.FLAG_TONNOROSSO=@TONNOROSSO ";

                SqlCeCommand cmd = new SqlCeCommand(sel, sqlCeConnection);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                sqlCeConnection.Open();
                cmd.Parameters.AddWithValue("@TONNOROSSO", App.GB.tonnoRosso);
                adapter.SelectCommand = cmd;
                adapter.Fill(ds, "AttrezziPerduti");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero degli attrezzi perduti. Impossibile Proseguire. \n" + ex.Message, "Errore", MessageBoxButton.OK,
                        MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                sqlCeConnection.Close();
            }
            return ds;
        }


        /// <summary>
        /// Reads one lost-gear record by PROGR_GEA for editing. The LEFT JOIN keeps the row even
        /// when the gear code has no description; NOME is then null.
        /// </summary>
        public DataSet selectByProgrGea(string progr_gea)
        {
            DataSet ds = new DataSet();
            SqlCeConnection sqlCeConnection = null;
            try
            {
                sqlCeConnection = new SqlCeConnection(App.GB.connstr);
                // GE is returned both as CODICE and as GE. FLAG_ATTREZZOPARZ is not selected. The
                // INNER JOIN drops the record when no MV2JFGEA row matches its PROGR and GE.
                string sel = "SELECT MV2JFGLS.PROGR, MV2JFGLS.GE AS CODICE, MV2JFGLS.GE, MV2JFGEA.ME, "
                              + "MV2JATT2.DENOM AS NOME,MV2JFGLS.DA_TI,MV2JFGLS.FLAG_POSIZIONE "
                              + ",MV2JFGLS.NN,MV2JFGLS.MG,MV2JFGLS.LT,MV2JFGLS.LG "
                              + "FROM MV2JFGLS LEFT OUTER JOIN MV2JATT2 ON MV2JFGLS.GE = MV2JATT2.CODE2 "
                              + "INNER JOIN MV2JFGEA ON MV2JFGEA.PROGR = MV2JFGLS.PROGR AND MV2JFGEA.GE = MV2JFGLS.GE WHERE (MV2JFGLS.PROGR_GEA = @PROGR_GEA)";

                SqlCeCommand cmd = new SqlCeCommand(sel, sqlCeConnection);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                sqlCeConnection.Open();
                cmd.Parameters.AddWithValue("@PROGR_GEA", progr_gea);
                adapter.SelectCommand = cmd;
                adapter.Fill(ds, "ATTREZZO_PERDUTO");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero dell'attrezzo perduto. Impossibile Proseguire. \n" + ex.Message, "Errore", MessageBoxButton.OK,
                        MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                sqlCeConnection.Close();
            }
            return ds;
        }



    }
}
