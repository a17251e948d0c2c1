/*
 * Reads and writes the local SQL Server Compact tables for GSA areas, FAO areas, effort-zone
 * tracking rows and sovereign-water in/out declarations, and most methods open a short-lived
 * connection from App.GB.connstr. Tracking and in/out rows are inserted with a NULL cod_invio. The
 * two message builders read those unsent rows and turn each one into a tagged block of
 * semicolon-separated fields with FAO detail and catch groups, and UpdateZoneDiSforzo later stamps
 * tracking rows with a send code. AggiornaZonaDiSforzo drives effort-zone tracking: it loads the
 * trip's latest tracking row, lets CalcolaSalvaZonaDiSforzo resolve the position into the shared
 * App.GB.zonaDiSforzo and write ENTRATA or USCITA rows, and clears the held zone when the vessel
 * is outside. The in/out methods chain NOTIFICA ENTRATA, ENTRATA and USCITA rows through
 * progr_gruppo, and the state queries use the last row per sovereign area to decide the next
 * allowed step.
 */
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer.businessLayer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Windows;


namespace elneTo.dataLayer
{
    /// <summary>
    /// Declares no fields, so an instance carries no state of its own. Its methods create further
    /// instances freely, as AggiornaZonaDiSforzo and CalcolaSalvaZonaDiSforzo do, and all shared
    /// state lives in App.GB.
    /// </summary>
    class DL_MV2J_GSA
    {
        /// <summary>
        /// On error the dataset comes back with no tables. Callers that index Tables[0] would then
        /// throw.
        /// </summary>
        public DataSet selectJoinGsaFao(string zona_fao)
        {
            DataSet ds = new DataSet();
            SqlCeConnection con = null;

            try
            {
                // A connection is built from App.GB.connstr and closed in finally, so nothing
                // stays open between calls.
                con = new SqlCeConnection(App.GB.connstr);
                con.Open();
                // Each row pairs the GSA code with a display label made as CODICE + ' - ' +
                // DESCRIZIONE. For example, a GSA with code A and description B gets the label 'A
                // - B', and the bare CODICE column is returned as well.
                string query = "SELECT F.CODICE_GSA, F.CODICE_FAO, CODICE + ' - ' + DESCRIZIONE AS DESCRIZIONE,CODICE " +
                    "FROM MV2J_FAO_GSA AS F INNER JOIN MV2J_GSA AS G ON F.CODICE_GSA = G.CODICE " +
                    "WHERE F.CODICE_FAO=@zona_fao";

                SqlCeCommand cmd = new SqlCeCommand(query, con);
                // The FAO code is bound as a parameter rather than joined into the SQL text, so
                // its content cannot change the query.
                cmd.Parameters.AddWithValue("@zona_fao", zona_fao);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                // Fill creates one DataTable under this label, and any rows are read from
                // Tables[0]. The label is only a name and does not choose which table is read.
                da.Fill(ds, "MV2J_GSA/FA0");
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error);
            }
            finally
            {
                con.Close();
            }

            return ds;
        }

        /// <summary>
        /// Runs the same join as selectJoinGsaFao, narrowed to one FAO code and one GSA code. An
        /// empty table means no link row exists for that pair. On error the dataset has no tables,
        /// as above.
        /// </summary>
        public DataSet selectGsaFao(string zona_fao, string zona_gsa)
        {
            DataSet ds = new DataSet();
            SqlCeConnection con = null;

            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                con.Open();
                string query = "SELECT F.CODICE_GSA, F.CODICE_FAO, CODICE + ' - ' + DESCRIZIONE AS DESCRIZIONE,CODICE " +
                    "FROM MV2J_FAO_GSA AS F INNER JOIN MV2J_GSA AS G ON F.CODICE_GSA = G.CODICE " +
                    "WHERE F.CODICE_FAO=@zona_fao AND G.CODICE=@zona_gsa";

                SqlCeCommand cmd = new SqlCeCommand(query, con);
                cmd.Parameters.AddWithValue("@zona_fao", zona_fao);
                cmd.Parameters.AddWithValue("@zona_gsa", zona_gsa);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2J_GSA/FA0");
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error);
            }
            finally
            {
                con.Close();
            }

            return ds;
        }

        /// <summary>
        /// Lists the effort zones linked to one GSA code through the link table.
        /// CalcolaSalvaZonaDiSforzo reads Tables[0] of this result directly, so when this lookup
        /// fails that caller's own catch logs the resulting exception.
        /// </summary>
        public DataSet VerificaZonaDiSforzo(string codice_GSA)
        {
            DataSet ds = new DataSet();
            SqlCeConnection con = null;

            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                con.Open();

                // The join returns both the link columns and the effort zone's id, codice and
                // descrizione. The caller copies these three into App.GB.zonaDiSforzo.
                string query = "SELECT G.CODICE_GSA, G.ID_ZONA_SFORZO, Z.id, Z.codice, Z.descrizione " +
                               "FROM MV2J_ZONE_DI_SFORZO_GSA AS G INNER JOIN MV2J_ZONE_DI_SFORZO AS Z " +
                               "ON G.ID_ZONA_SFORZO = Z.id " +
                               "WHERE G.CODICE_GSA=@CODICE_GSA";

                SqlCeCommand cmd = new SqlCeCommand(query, con);
                cmd.Parameters.AddWithValue("CODICE_GSA", codice_GSA);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2J_GSA");
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error);
            }
            finally
            {
                con.Close();
            }

            return ds;
        }

        /// <summary>
        /// Returns true when at least one MV2J_GSA row has this code, and false when none match.
        /// </summary>
        public bool VerificaGSA(string codice_GSA)
        {
            bool result = false;
            SqlCeConnection con = null;

            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                con.Open();

                // A lookup failure is logged and reported as "not found". The same holds for the
                // two checks below.
                string query = "SELECT COUNT(*) FROM MV2J_GSA AS G WHERE G.CODICE=@CODICE_GSA";

                SqlCeCommand cmd = new SqlCeCommand(query, con);
                cmd.Parameters.AddWithValue("CODICE_GSA", codice_GSA);

                // Convert.ToInt32 accepts the boxed COUNT(*) result whatever integer type the
                // provider returns it as.
                int count = Convert.ToInt32(cmd.ExecuteScalar());
                if (count > 0)
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error);
            }
            finally
            {
                con.Close();
            }

            return result;
        }

        /// <summary>
        /// Checks the code against CELLCODE in the statistical-area table. It returns false both
        /// when nothing matches and when the query fails, as VerificaGSA does.
        /// </summary>
        public bool VerificaGFCM(string codice_GFCM)
        {
            bool result = false;
            SqlCeConnection con = null;

            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                con.Open();

                string query = "SELECT COUNT(*) FROM MV2J_AREE_STAT AS G WHERE G.CELLCODE=@CODICE_GFCM";

                SqlCeCommand cmd = new SqlCeCommand(query, con);
                cmd.Parameters.AddWithValue("CODICE_GFCM", codice_GFCM);

                int count = Convert.ToInt32(cmd.ExecuteScalar());
                if (count > 0)
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error);
            }
            finally
            {
                con.Close();
            }

            return result;
        }

        /// <summary>
        /// Checks the FAO code against the FAO points table. Any number of matching points above
        /// zero counts as a valid code.
        /// </summary>
        public bool VerificaZonaFAO(string codice_ZonaFAO)
        {
            bool result = false;
            SqlCeConnection con = null;

            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                con.Open();

                string query = "SELECT COUNT(*) FROM MV2JPUNTI_FAO AS G WHERE G.CODICE_FAO=@CODICE_FAO";

                SqlCeCommand cmd = new SqlCeCommand(query, con);
                cmd.Parameters.AddWithValue("CODICE_FAO", codice_ZonaFAO);

                int count = Convert.ToInt32(cmd.ExecuteScalar());
                if (count > 0)
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error);
            }
            finally
            {
                con.Close();
            }

            return result;
        }

        /// <summary>
        /// Sets the given send code on every tracking row that has no code yet. Those rows then
        /// drop out of every 'cod_invio IS NULL' selection, including RestituisceZoneDiSforzo and
        /// restituisceMessaggioZoneDiSforzo, and can be found again through
        /// RestituisceZonaDiSforzoCodice. The WHERE clause tests only for NULL, so a row inserted
        /// after a message was built but before this runs is stamped as well. Errors are only
        /// logged.
        /// </summary>
        public void UpdateZoneDiSforzo(string cod_invio)
        {
            var connection = new SqlCeConnection(App.GB.connstr);
            try
            {
                // This matches only rows whose cod_invio is NULL, as inserisciZonaDiSforzo stores
                // them when passed null, the same rows the outgoing-message query selects.
                string sqlUpdate = "UPDATE MV2J_ZONE_DI_SFORZO_TRACCIATURA " +
                    " SET [cod_invio] = @cod_invio" +
                    " WHERE [cod_invio] IS NULL" +
                    ";";

                SqlCeCommand cmd = new SqlCeCommand(sqlUpdate, connection);
                cmd.Parameters.AddWithValue("@cod_invio", SqlDbType.Int).Value = cod_invio;
                connection.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error);
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Returns all unsent tracking rows. It is the same selection that
        /// restituisceMessaggioZoneDiSforzo builds its blocks from.
        /// </summary>
        public DataSet RestituisceZoneDiSforzo()
        {
            DataSet ds = new DataSet();
            SqlCeConnection con = null;

            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                con.Open();

                string query = "SELECT * FROM MV2J_ZONE_DI_SFORZO_TRACCIATURA WHERE cod_invio IS NULL";

                SqlCeCommand cmd = new SqlCeCommand(query, con);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                // The DataTable label does not match the table read and does not affect the
                // result.
                da.Fill(ds, "MV2J_GSA");

            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error);
            }
            finally
            {
                con.Close();
            }

            return ds;
        }

        /// <summary>
        /// Returns the tracking rows stamped with one send code, which are the rows marked together
        /// by one UpdateZoneDiSforzo call.
        /// </summary>
        public DataSet RestituisceZonaDiSforzoCodice(string cod_invio)
        {
            DataSet ds = new DataSet();
            SqlCeConnection con = null;

            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                con.Open();

                string query = "SELECT * FROM MV2J_ZONE_DI_SFORZO_TRACCIATURA WHERE cod_invio=@cod_invio";

                SqlCeCommand cmd = new SqlCeCommand(query, con);

                cmd.Parameters.AddWithValue("cod_invio", cod_invio);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2J_GSA");
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error);
            }
            finally
            {
                con.Close();
            }

            return ds;
        }

        /// <summary>
        /// Returns unsent in/out rows of every event type. restituisceMessaggioIngressiUsciteAcque,
        /// by contrast, splits them by event.
        /// </summary>
        public DataSet RestituisceInOut()
        {
            DataSet ds = new DataSet();
            SqlCeConnection con = null;

            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                con.Open();

                string query = "SELECT * FROM MV2J_IN_OUT WHERE cod_invio IS NULL";

                SqlCeCommand cmd = new SqlCeCommand(query, con);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2J_GSA");

            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error);
            }
            finally
            {
                con.Close();
            }
            return ds;
        }

        /// <summary>
        /// Looks up in/out rows by the progr key. The string is bound as given, so the database
        /// does the conversion to the column's type.
        /// </summary>
        public DataSet RestituisceInOutProgr(string progr)
        {
            DataSet ds = new DataSet();
            SqlCeConnection con = null;

            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                con.Open();

                string query = "SELECT * FROM MV2J_IN_OUT WHERE progr=@progr";

                SqlCeCommand cmd = new SqlCeCommand(query, con);
                cmd.Parameters.AddWithValue("progr", progr);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2J_GSA");
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error);
            }
            finally
            {
                con.Close();
            }
            return ds;
        }

        /// <summary>
        /// Returns the in/out rows that carry one send code.
        /// </summary>
        public DataSet RestituisceInOutCodice(string cod_invio)
        {
            DataSet ds = new DataSet();
            SqlCeConnection con = null;

            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                con.Open();

                string query = "SELECT * FROM MV2J_IN_OUT WHERE cod_invio=@cod_invio";

                SqlCeCommand cmd = new SqlCeCommand(query, con);

                cmd.Parameters.AddWithValue("cod_invio", cod_invio);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2J_GSA");
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error);
            }
            finally
            {
                con.Close();
            }
            return ds;
        }

        /// <summary>
        /// The outputs stay empty strings when no FAO row matches; the Rows[0] access throws and
        /// the error is only logged. ez holds flag_sovranita.
        /// </summary>
        public void PrendeDatiFAO(string codice, out string fa, out string sa, out string id, out string sd, out string ui, out string ez)
        {
            // Out parameters must be assigned before the method can return, and these empty
            // strings are what a failed or empty lookup leaves behind.
            fa = "";
            sa = "";
            id = "";
            sd = "";
            ui = "";
            ez = "";
            DataSet ds = new DataSet();
            SqlCeConnection con = null;

            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                con.Open();
                string query = "SELECT * FROM MV2J_FAO WHERE CODICE=@codice";
                SqlCeCommand cmd = new SqlCeCommand(query, con);

                cmd.Parameters.AddWithValue("codice", codice);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                // If more than one MV2J_FAO row shares the code, only the first row Fill returns
                // is read.
                da.Fill(ds, "MV2J_FAO");
                fa = ds.Tables[0].Rows[0]["fa"].ToString();
                sa = ds.Tables[0].Rows[0]["sa"].ToString();
                id = ds.Tables[0].Rows[0]["id"].ToString();
                sd = ds.Tables[0].Rows[0]["sd"].ToString();
                ui = ds.Tables[0].Rows[0]["ui"].ToString();
                ez = ds.Tables[0].Rows[0]["flag_sovranita"].ToString();
                ez = ds.Tables[0].Rows[0]["flag_sovranita"].ToString();
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error);
            }
            finally
            {
                con.Close();
            }
        }

        /// <summary>
        /// Builds one &lt;M&gt; block per unsent effort-zone row: semicolon-separated fields in
        /// &lt;DT&gt;, followed by any catch groups. A read error leaves an empty dataset, so the
        /// method returns an empty message rather than failing.
        /// </summary>
        public FlussiDichiarazione restituisceMessaggioZoneDiSforzo()
        {
            FlussiDichiarazione risultato = new FlussiDichiarazione();
            string strMessaggio = "";
            // The trip id is read once here and repeated as the last field of every block.
            string id_trip = Utility.getIdTrip();
            DataSet ds = new DataSet();
            SqlCeConnection con = null;
            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                con.Open();
                string query = "SELECT * FROM MV2J_ZONE_DI_SFORZO_TRACCIATURA WHERE cod_invio IS NULL";
                SqlCeCommand cmd = new SqlCeCommand(query, con);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                // This read uses its own connection, which finally closes before the loop.
                // PrendeDatiFAO and the catch lookups each open their own connections.
                da.Fill(ds, "MV2J_ZONE_DI_SFORZO_TRACCIATURA");
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error);
            }
            finally
            {
                con.Close();
            }
            // One catch-selection helper is reused for every row.
            DL_MV2J_FAR selezione = new DL_MV2J_FAR();
            try
            {
                // An empty or failed read skips the loop. strMessaggio then stays empty, and
                // setMessaggio receives an empty string.
                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            strMessaggio += "<M>";
                            strMessaggio += "<DT>";
                            string fa, sa, id, sd, ui, ez;
                            // FAO details are fetched per row from its codice_fao. A code missing
                            // from MV2J_FAO yields six empty fields, but the block keeps its full
                            // field count.
                            PrendeDatiFAO(ds.Tables[0].Rows[i]["codice_fao"].ToString(), out fa, out sa, out id, out sd, out ui, out ez);

                            // The ';' is appended before escaping, so the separator also passes
                            // through SostituisciCaratteriNonPermessiXml. The <DT> body has 15
                            // fields, each ending in ';': six from the row, six FAO values, the
                            // GSA, one empty field and the trip id.
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["progr"].ToString() + ";"); // PROGR DI
                            // The same formatted da_ti string later serves as the key for the
                            // catch lookup, so both depend on getDataFormattata producing the same
                            // text for the same value.
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.getDataFormattata(ds.Tables[0].Rows[i]["da_ti"]) + ";");    //DATA ORA INGRESSO IN ZONA DI SFORZO
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["id_zona_sforzo"].ToString() + ";"); // ZONA DI SFORZO
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["evento"].ToString() + ";"); // TIPO EVENTO
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["latitudine"].ToString() + ";"); // LATITUDINE
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["longitudine"].ToString() + ";"); // LONGITUDINE

                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(fa + ";"); // FAO AREA
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(sa + ";"); // FAO SUB AREA
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(id + ";"); // FAO DIVISIONE
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(sd + ";"); // FAO SUB DIVISIONE
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ui + ";"); // FAO UNITA STATISTICA
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ez + ";"); // FLAG SOVRANITA

                            // The GSA comes from the tracking row as stored, not from a fresh
                            // lookup.
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["codice_gsa"].ToString() + ";"); // AREA GSA
                            // This adds an empty field. Its place in the layout is kept so that
                            // the trip id lands in the expected position.
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(";");
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(id_trip + ";"); // ID TRIP

                            strMessaggio += "</DT>";
                            // Catches are looked up by the row's formatted timestamp. Their PROGR
                            // values are joined in reverse read order, for example rows 3, 5 and 7
                            // give "7,5,3".
                            DataSet ds2 = selezione.selectPescataInviata("0", App.GB.codiceUnivocoPartenza, Utility.getDataFormattata(ds.Tables[0].Rows[i]["da_ti"]));
                            // If the catch lookup fails or returns no rows, no group is added and
                            // the block holds only its <DT>.
                            if (ds2.Tables.Count != 0)
                            {
                                if (ds2.Tables[0].Rows.Count != 0)
                                {
                                    string strProgr = "";
                                    for (int j = 0; j < ds2.Tables[0].Rows.Count; j++)
                                    {
                                        if (strProgr == "")
                                            strProgr = ds2.Tables[0].Rows[j]["PROGR"].ToString();
                                        else
                                            strProgr = ds2.Tables[0].Rows[j]["PROGR"].ToString() + "," + strProgr;
                                    }
                                    DL_MV2JFSPE pescate = new DL_MV2JFSPE();
                                    // 'MA' is the group tag for effort-zone blocks; the in/out
                                    // builder passes 'PA' or 'QA' instead. The FAO and GSA codes
                                    // given to the group come from the tracking row.
                                    strMessaggio += pescate.restituisceMessaggioGroup(strProgr, ds.Tables[0].Rows[i]["codice_fao"].ToString(), "MA", ds.Tables[0].Rows[i]["codice_gsa"].ToString());
                                }
                            }
                            // Each row's block is closed after its optional catch group, so groups
                            // always sit inside their own <M>.
                            strMessaggio += "</M>";
                        }
                    }
                }
                // The message is set only after every row is built. An exception in the loop skips
                // this line, so no partial message reaches risultato.
                risultato.setMessaggio(strMessaggio);

            }
            catch (Exception ex)
            {
                // Unlike the read above, which only logs, errors while building the message are
                // logged and then passed on to the caller.
                Log.LogWrite(ex.Message, Log.logType.error);
                throw ex;
            }
            return risultato;
        }

        /// <summary>
        /// notifica selects NOTIFICA ENTRATA rows wrapped in &lt;Q&gt;, which carry the extra
        /// da_prev field. Otherwise ENTRATA and USCITA rows are wrapped in &lt;P&gt;. The two
        /// layouts differ by that one field.
        /// </summary>
        public FlussiDichiarazione restituisceMessaggioIngressiUsciteAcque(bool notifica)
        {
            FlussiDichiarazione risultato = new FlussiDichiarazione();
            string strMessaggio = "";
            string id_trip = Utility.getIdTrip();
            DataSet ds = new DataSet();
            SqlCeConnection con = null;
            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                con.Open();
                // The base filter keeps unsent rows, and the clause added next splits them into
                // the two kinds of message. A row whose evento matches neither clause is never
                // picked up by this method.
                string query = "SELECT * FROM MV2J_IN_OUT WHERE cod_invio IS NULL";
                if (notifica)
                {
                    query += " AND evento = 'NOTIFICA ENTRATA'";
                }
                else
                {
                    query += " AND evento IN ('ENTRATA', 'USCITA')";
                }
                SqlCeCommand cmd = new SqlCeCommand(query, con);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                // As in the effort-zone builder, a failed read leaves no tables and produces an
                // empty message.
                da.Fill(ds, "MV2J_IN_OUT");
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error);
            }
            finally
            {
                con.Close();
            }
            DL_MV2J_FAR selezione = new DL_MV2J_FAR();
            try
            {
                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            // The opening tag is chosen once per row from the same flag that chose
                            // the query, and the closing tag below mirrors it.
                            if (notifica)
                                strMessaggio += "<Q>";
                            else
                                strMessaggio += "<P>";
                            strMessaggio += "<DT>";
                            string fa, sa, id, sd, ui, ez;
                            PrendeDatiFAO(ds.Tables[0].Rows[i]["codice_fao"].ToString(), out fa, out sa, out id, out sd, out ui, out ez);

                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["progr"].ToString() + ";");
                            // With notifica the <DT> holds 16 fields, because da_prev follows
                            // da_ti. Otherwise it holds 15, with sov_water in the third position
                            // where the effort-zone layout has the zone id.
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.getDataFormattata(ds.Tables[0].Rows[i]["da_ti"]) + ";");

                            if (notifica)
                                strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.getDataFormattata(ds.Tables[0].Rows[i]["da_prev"]) + ";");

                            // sov_water fills the slot that the effort-zone message uses for
                            // id_zona_sforzo.
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["sov_water"].ToString() + ";");
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["evento"].ToString() + ";");
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["latitudine"].ToString() + ";");
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["longitudine"].ToString() + ";");

                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(fa + ";");
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(sa + ";");
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(id + ";");
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(sd + ";");
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ui + ";");
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ez + ";");

                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["codice_gsa"].ToString() + ";");
                            // The empty field keeps id_trip last, in the same position as in the
                            // effort-zone layout.
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(";");
                            strMessaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(id_trip + ";");

                            strMessaggio += "</DT>";
                            // Catches are matched by the same formatted entry time as in the
                            // effort-zone builder. A tracking row and an in/out row with equal
                            // da_ti therefore pick up the same catches.
                            DataSet pescate_date = selezione.selectPescataInviata("0", App.GB.codiceUnivocoPartenza, Utility.getDataFormattata(ds.Tables[0].Rows[i]["da_ti"]));
                            // One combined test does the work of the two nested checks in the
                            // other builder. No rows or no table means no group.
                            if (pescate_date.Tables.Count > 0 && pescate_date.Tables[0].Rows.Count > 0)
                            {
                                // The PROGR list is built newest-first, exactly as in
                                // restituisceMessaggioZoneDiSforzo.
                                string strProgr = "";
                                for (int j = 0; j < pescate_date.Tables[0].Rows.Count; j++)
                                {
                                    if (strProgr == "")
                                        strProgr = pescate_date.Tables[0].Rows[j]["PROGR"].ToString();
                                    else
                                        strProgr = pescate_date.Tables[0].Rows[j]["PROGR"].ToString() + "," + strProgr;
                                }
                                DL_MV2JFSPE pescate = new DL_MV2JFSPE();
                                // The group tag follows the block tag: 'QA' inside <Q> and 'PA'
                                // inside <P>.
                                if (notifica)
                                    strMessaggio += pescate.restituisceMessaggioGroup(strProgr, ds.Tables[0].Rows[i]["codice_fao"].ToString(), "QA", ds.Tables[0].Rows[i]["codice_gsa"].ToString());
                                else
                                    strMessaggio += pescate.restituisceMessaggioGroup(strProgr, ds.Tables[0].Rows[i]["codice_fao"].ToString(), "PA", ds.Tables[0].Rows[i]["codice_gsa"].ToString());
                            }

                            if (notifica)
                                strMessaggio += "</Q>";
                            else
                                strMessaggio += "</P>";
                        }
                    }
                }
                // As in the other builder, the message is set only once every row has been built.
                risultato.setMessaggio(strMessaggio);

            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error);
                throw ex;
            }
            return risultato;
        }

        /// <summary>
        /// Returns every tracking row of one trip, highest progr first, so Tables[0].Rows[0] is the
        /// latest recorded ENTRATA or USCITA. CalcolaSalvaZonaDiSforzo looks only at that first
        /// row.
        /// </summary>
        public DataSet GetUltimaZonaDiSforzo(string progr_viaggio)
        {
            DataSet ds = new DataSet();

            try
            {
                // The using blocks dispose the adapter, the command and the connection even when
                // Fill throws.
                using (SqlCeConnection con = new SqlCeConnection(App.GB.connstr))
                {
                    con.Open();

                    string query = "SELECT * FROM MV2J_ZONE_DI_SFORZO_TRACCIATURA WHERE progr_viaggio=@progr_viaggio ORDER BY progr DESC";

                    using (SqlCeCommand cmd = new SqlCeCommand(query, con))
                    {
                        // Gestione della possibilità che progr_viaggio sia null
                        cmd.Parameters.AddWithValue("progr_viaggio", (object)progr_viaggio ?? DBNull.Value);

                        using (SqlCeDataAdapter da = new SqlCeDataAdapter(cmd))
                        {
                            da.Fill(ds, "MV2J_GSA");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On error the dataset has no tables. CalcolaSalvaZonaDiSforzo reads
                // ultimaZs.Tables[0] only when departure and landing are both false.
                Log.LogWrite("GetUltimaZonaDiSforzo error: " + ex.Message, Log.logType.error);
            }

            return ds;
        }


        /// <summary>
        /// The progr argument is never written, because the INSERT lists no progr column and the
        /// key comes from the table. In this class every caller passes an empty progr and a null
        /// cod_invio. Failures are only logged, so callers cannot tell whether the row was stored.
        /// </summary>
        public void inserisciZonaDiSforzo(string progr, string progr_viaggio, string evento, string da_ti, string codice_gsa, string codice_fao, string id_zona_sforzo,
           string longitudine, string latitudine, string cod_invio)
        {
            // With the tonnoRosso setting on "1" and tracking set to "N", nothing is recorded.
            if (App.GB.tonnoRosso.Equals("1"))
                if (App.GB.abilitazioneTracciaturaZSTonnoRosso.Equals("N"))
                    return;

            var connection = new SqlCeConnection(App.GB.connstr);
            sqlString sql = new sqlString();
            try
            {
                connection.Open();

                string strSQL = "";

                SqlCeCommand cmd = new SqlCeCommand(strSQL, connection);
                strSQL = "INSERT INTO [MV2J_ZONE_DI_SFORZO_TRACCIATURA]" +
                        "([progr_viaggio]," +
                        "[evento]," +
                        "[da_ti]," +
                        "[codice_gsa]," +
                        "[codice_fao]," +
                        "[id_zona_sforzo]," +
                        "[latitudine]," +
                        "[longitudine]," +
	                    "[cod_invio])" +
	                    "VALUES" +
	                    "(@progr_viaggio," +
                        "@evento," +
                        "@da_ti," +
                        "@codice_gsa," +
                        "@codice_fao," +
                        "@id_zona_sforzo," +
                        "@latitudine," +
                        "@longitudine," +
                        "@cod_invio);";

                cmd = new SqlCeCommand(strSQL, connection);
                // Values are bound as the strings received, including coordinates and da_ti. The
                // database converts them to the column types.
                cmd.Parameters.AddWithValue("@progr_viaggio", progr_viaggio);
                cmd.Parameters.AddWithValue("@evento", evento);
                cmd.Parameters.AddWithValue("@da_ti", da_ti);
                cmd.Parameters.AddWithValue("@codice_gsa", codice_gsa);
                cmd.Parameters.AddWithValue("@codice_fao", codice_fao);
                cmd.Parameters.AddWithValue("@id_zona_sforzo", id_zona_sforzo);
                cmd.Parameters.AddWithValue("@latitudine", latitudine);
                cmd.Parameters.AddWithValue("@longitudine", longitudine);

                // A null cod_invio is stored as NULL. The outgoing-message queries select unsent
                // rows with "cod_invio IS NULL", so a null here marks the row as not yet sent.
                if (cod_invio == null)
                    cmd.Parameters.Add("@cod_invio", SqlDbType.NVarChar).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@cod_invio", cod_invio);

                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error);
            }
            finally
            {
                connection.Close();
            }

        }
        /// <summary>
        /// This always returns false, whatever the outcome. Callers must read App.GB.zonaDiSforzo
        /// for the result.
        /// </summary>
        public bool AggiornaZonaDiSforzo(bool partenza, bool sbarco)
        {
            try
            {
                // This is the trip key of the latest departure. It is used both to find the last
                // tracking row and as progr_viaggio for every row inserted.
                string progr = Utility.getUltimoProgrDep();

                // The parts are joined with no separator. For example, '41', '20', '15' and 'N'
                // give '412015N'. Longitude is built the same way.
                string lat = App.GB.gradiLat + App.GB.minutiLat + App.GB.secondiLat + App.GB.orientLat;
                string longi = App.GB.gradiLong + App.GB.minutiLong + App.GB.secondiLong + App.GB.orientLong;

                DL_MV2J_GSA mV2J_GSA = new DL_MV2J_GSA();
                // The last tracking row of the trip is loaded before the calculation.
                // CalcolaSalvaZonaDiSforzo needs it to detect a change of zone and close the
                // previous one.
                DataSet ultimaZs = new DL_MV2J_GSA().GetUltimaZonaDiSforzo(progr);
                // Besides returning the result, CalcolaSalvaZonaDiSforzo overwrites fields of
                // App.GB.zonaDiSforzo. Those fields are read right below.
                bool isInTonnoRosso = mV2J_GSA.CalcolaSalvaZonaDiSforzo(partenza, sbarco, progr, lat, longi, ultimaZs);
                if (!isInTonnoRosso)
                {
                    Log.LogWrite("Il Peschereccio non è in zona di sforzo.", Log.logType.info);
                    // id keeps the held zone until after the exit insert, so the USCITA row
                    // stores the zone just left as id_zona_sforzo.

                    // An exit is written only when a zone was held before, shown by a non-empty
                    // description. Otherwise leaving an unknown zone would log a spurious USCITA.
                    if (!string.IsNullOrEmpty(App.GB.zonaDiSforzo.descrizione))
                    {
                        // The exit row is written only while a trip is running, but the held zone
                        // is cleared either way.
                        if (Utility.isViaggioInCorso())
                        {
                            // id is still the zone held before this call. areaGSA and zonaFao,
                            // however, hold whatever CalcolaSalvaZonaDiSforzo last assigned, which
                            // can be the current position's values, including null.
                            mV2J_GSA.inserisciZonaDiSforzo("", progr, "USCITA", App.GB.gpsLocalTimeCompleta,
                                                        App.GB.zonaDiSforzo.areaGSA, App.GB.zonaDiSforzo.zonaFao, App.GB.zonaDiSforzo.id,
                                                        longi, lat, null);
                        }
                    }
                    // The held zone is cleared after the exit is written, because that insert
                    // reads areaGSA, zonaFao and id from the held zone.
                    App.GB.zonaDiSforzo.id = "-1";
                    // codice and descrizione are cleared with id. An empty descrizione is what the
                    // next call tests to decide that no zone is held.
                    App.GB.zonaDiSforzo.codice = "";
                    App.GB.zonaDiSforzo.descrizione = "";
                }
                else
                {
                    // When the position is inside, the held zone already holds the values
                    // CalcolaSalvaZonaDiSforzo just assigned, and nothing else is done here.
                    Log.LogWrite("Il Peschereccio è in zona di sforzo.", Log.logType.info);
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite($"VerificaZonaDiSforzo errore: {ex}", Log.logType.error);
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the position falls in the Mediterranean inside a GSA mapped to an
        /// effort zone. Bad coordinates, an unknown FAO area, or an unmapped GSA all return false,
        /// and the caller treats false as being outside a zone.
        /// </summary>
        public bool CalcolaSalvaZonaDiSforzo(bool partenza, bool sbarco, string progr, string latitudine, string longitudine, DataSet ultimaZs)
        {
            try
            {
                Log.LogWrite("Aggiorna Zona Di Sforzo", Log.logType.debug);
                // Validation reads the coordinate parts held in App.GB, not the latitudine and
                // longitudine strings passed in. A failed check returns before any field of
                // App.GB.zonaDiSforzo changes.
                if (!Utility_di_validazione.checkCorrettezzaCoordinateValue(App.GB.gradiLat, App.GB.minutiLat, App.GB.secondiLat, App.GB.orientLat,
                   App.GB.gradiLong, App.GB.minutiLong, App.GB.secondiLong, App.GB.orientLong))
                {
                    return false;
                }

                // zonaFao is overwritten on every call that passes validation, before any other
                // check. It therefore follows the current position even when the method then
                // returns false.
                App.GB.zonaDiSforzo.zonaFao = new DL_PUNTI().getFAOFromCoordinates(latitudine, longitudine);

                if (App.GB.zonaDiSforzo.zonaFao == null)
                    return false;

                DL_MV2J_GSA mV2J_GSA = new DL_MV2J_GSA();

                // areaGFCM is set for every position that has a FAO area, whether or not it lies
                // in the Mediterranean. Nothing else in this method reads it.
                App.GB.zonaDiSforzo.areaGFCM = new DL_PUNTI().getGFCMFromCoordinates(latitudine, longitudine);

                // Outside the Mediterranean the method falls through to return false, and areaGSA
                // keeps its previous value.
                if (new DL_PUNTI().inMediterraneo(App.GB.zonaDiSforzo.zonaFao))
                {
                    App.GB.zonaDiSforzo.areaGSA = new DL_PUNTI().getGSAFromCoordinates(latitudine, longitudine);
                    if (App.GB.zonaDiSforzo.areaGSA == null)
                        return false;

                    // VerificaZonaDiSforzo opens its own connection. If it fails, indexing
                    // Tables[0] on the next line throws, and the catch below logs the exception
                    // and returns false.
                    DataSet ds = new DL_MV2J_GSA().VerificaZonaDiSforzo(App.GB.zonaDiSforzo.areaGSA);

                    // Only the first mapped effort zone for the GSA is used.
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        // These are set before any insert, so the ENTRATA rows below store the new
                        // zone's id.
                        App.GB.zonaDiSforzo.id = ds.Tables[0].Rows[0]["id"].ToString();
                        App.GB.zonaDiSforzo.codice = ds.Tables[0].Rows[0]["codice"].ToString();
                        App.GB.zonaDiSforzo.descrizione = ds.Tables[0].Rows[0]["descrizione"].ToString();
                        // Departure always writes ENTRATA and landing always writes USCITA for the
                        // current zone, whatever the last recorded row says.
                        if (partenza)
                        {
                            // On departure the row is written without the trip-running check and
                            // without comparing to ultimaZs.
                            mV2J_GSA.inserisciZonaDiSforzo("", progr, "ENTRATA", App.GB.gpsLocalTimeCompleta,
                                                          App.GB.zonaDiSforzo.areaGSA, App.GB.zonaDiSforzo.zonaFao, App.GB.zonaDiSforzo.id,
                                                          longitudine, latitudine, null);
                            return true;
                        }
                        else if (sbarco)
                        {
                            // A landing inside a zone writes USCITA for the zone just resolved,
                            // again without the trip-running check.
                            mV2J_GSA.inserisciZonaDiSforzo("", progr, "USCITA", App.GB.gpsLocalTimeCompleta,
                                                        App.GB.zonaDiSforzo.areaGSA, App.GB.zonaDiSforzo.zonaFao, App.GB.zonaDiSforzo.id,
                                                        longitudine, latitudine, null);
                            return true;
                        }
                        else if (ultimaZs.Tables[0].Rows.Count > 0)
                        {
                            // The zone has changed compared with the latest tracking row. The old
                            // zone is closed using its own stored GSA, FAO and position, then the
                            // new zone is opened, both stamped with the current GPS time.
                            if (ds.Tables[0].Rows[0]["id"].ToString() != ultimaZs.Tables[0].Rows[0]["id_zona_sforzo"].ToString())
                            {
                                if (Utility.isViaggioInCorso())
                                {
                                    // The exit row reuses the last row's stored GSA, FAO, zone id
                                    // and coordinates, so it describes the zone being left rather
                                    // than the current position.
                                    mV2J_GSA.inserisciZonaDiSforzo("", progr, "USCITA", App.GB.gpsLocalTimeCompleta,
                                                        ultimaZs.Tables[0].Rows[0]["codice_gsa"].ToString(), ultimaZs.Tables[0].Rows[0]["codice_fao"].ToString(),
                                                        ultimaZs.Tables[0].Rows[0]["id_zona_sforzo"].ToString(), ultimaZs.Tables[0].Rows[0]["longitudine"].ToString(),
                                                        ultimaZs.Tables[0].Rows[0]["latitudine"].ToString(), null);

                                    // The entry row that follows uses the freshly resolved zone
                                    // and the current coordinates. The two inserts are separate
                                    // and not in one transaction.
                                    mV2J_GSA.inserisciZonaDiSforzo("", progr, "ENTRATA", App.GB.gpsLocalTimeCompleta,
                                                        App.GB.zonaDiSforzo.areaGSA, App.GB.zonaDiSforzo.zonaFao, App.GB.zonaDiSforzo.id,
                                                        longitudine, latitudine, null);
                                    return true;
                                }
                            }
                            // Staying in the same zone, or changing zone while no trip is running,
                            // writes nothing but still counts as inside.
                            return true;
                        }
                        else
                        {
                            // No tracking row exists yet for this trip, so the first in-zone fix
                            // opens the zone.
                            if (Utility.isViaggioInCorso())
                            {
                                mV2J_GSA.inserisciZonaDiSforzo("", progr, "ENTRATA", App.GB.gpsLocalTimeCompleta,
                                                        App.GB.zonaDiSforzo.areaGSA, App.GB.zonaDiSforzo.zonaFao, App.GB.zonaDiSforzo.id,
                                                        longitudine, latitudine, null);
                            }
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite($"AggiornaZonaDiSforzo errore: {ex}", Log.logType.error);
            }
            // This is also reached when the GSA maps to no effort zone. id, codice and descrizione
            // then keep their previous values until AggiornaZonaDiSforzo clears them.
            return false;
        }

        /// <summary>
        /// Note the inverted result: true means the delete failed.
        /// </summary>
        public bool delete()
        {
            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);

                // Removes every GSA row with no filter. inserisciGsa performs the same delete
                // inside its transaction before reloading.
                string strSQL = "DELETE FROM MV2J_GSA";
                SqlCeCommand cmd = new SqlCeCommand(strSQL, con);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                con.Open();

                cmd.ExecuteNonQuery();
                con.Close();
            }
            catch (Exception ex)
            {
                Log.LogWrite("Errore Delete MV2J_GSA: " + ex.Message, Log.logType.error);
                // Besides logging, the error is shown in a modal message box.
                MessageBoxEx.Show(ex.Message, "Delete MV2J_GSA", MessageBoxButton.OK, MessageBoxImage.Hand);
                return true;
            }
            return false;

        }

        /// <summary>
        /// Row shape that inserisciGsa expects: one GSA code and its description.
        /// </summary>
        public class ListaGsa
        {
            public string CODICE { get; set; }
            public string DESCRIZIONE { get; set; }
        }

        /// <summary>
        /// The whole table is wiped and then refilled row by row in one transaction. A failure
        /// partway through rolls it all back, so the old rows stay, and is rethrown.
        /// </summary>
        public void inserisciGsa(List<ListaGsa> listaInsert)
        {
            // tran is declared outside the try so the catch can roll it back.
            SqlCeTransaction tran = null;
            sqlString sql = new sqlString();
            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);

                con.Open();

                string strSQL = "DELETE FROM [MV2J_GSA]";

                tran = con.BeginTransaction();
                // The delete and every insert below share tran, so a rollback undoes the delete as
                // well.
                SqlCeCommand cmd = new SqlCeCommand(strSQL, con, tran);

                cmd.ExecuteNonQuery();

                strSQL = "INSERT INTO [MV2J_GSA]" +
                        "([CODICE]" +
                        ",[DESCRIZIONE])" +
                        "VALUES" +
                        "(@CODICE" +
                        ",@DESCRIZIONE" +
                        ");";

                // An empty list commits only the delete and leaves MV2J_GSA empty.
                for (int i = 0; i < listaInsert.Count; i++)
                {
                    // A new command per row gets fresh @CODICE and @DESCRIZIONE parameters, each
                    // bound to the same transaction.
                    cmd = new SqlCeCommand(strSQL, con, tran);

                    cmd.Parameters.AddWithValue("@CODICE", listaInsert[i].CODICE);
                    cmd.Parameters.AddWithValue("@DESCRIZIONE", listaInsert[i].DESCRIZIONE);

                    cmd.ExecuteNonQuery();
                }
                tran.Commit();
                con.Close();
            }
            catch (Exception ex)
            {
                // tran is null only when the failure came before BeginTransaction, for example
                // when Open fails, and then there is nothing to roll back.
                if (tran != null) tran.Rollback();
                Log.LogWrite("Errore inserisciGsa: " + ex.Message, Log.logType.error);
                MessageBoxEx.Show(ex.Message, "Errore");
                // The bare throw keeps the original stack trace. It rethrows after the user has
                // already seen the message box.
                throw;
            }
        }

        #region METODI E CLASSI PER ZONE DI SFORZO
        /// <summary>
        /// These are the event names stored in MV2J_IN_OUT.evento, and the state methods compare
        /// against them. Several SQL strings and EliminaInOutAcque and updateInOutAcque repeat the
        /// same text literally, so a rename has to change those too. This class uses Nessuno only
        /// as the 'no row found' value.
        /// </summary>
        public static class inOutEvento
        {
            public const string Entrata = "ENTRATA";
            public const string Uscita = "USCITA";
            public const string Notifica = "NOTIFICA ENTRATA";
            public const string Nessuno = "NESSUNO";
        }

        // Tabellonata delle notifiche (per la griglia)
        public DataSet GetNotifichePerCons(string progr_viaggio = "")
        {
            try
            {
                // An empty argument falls back to the latest departure's trip.
                if(string.IsNullOrEmpty(progr_viaggio))
                    progr_viaggio = Utility.getUltimoProgrDep();

                DataSet ds = new DataSet();
                // The connection is never opened explicitly. The data adapter opens it for Fill
                // and closes it afterwards.
                using (SqlCeConnection con = new SqlCeConnection(App.GB.connstr))
                {
                    string query = @"SELECT 
                            da_ti,
                            da_prev,
                            latitudine,
                            longitudine,
                            evento,
                            CASE 
                                WHEN cod_invio IS NULL OR cod_invio = '' THEN 'NO' 
                                ELSE 'SI' 
                            END AS inviata, 
                            sov_water_label, 
                            id_trip
                           FROM MV2J_IN_OUT  
                           WHERE progr_viaggio = @progr 
                           ORDER BY da_ti ASC";

                    using (SqlCeCommand cmd = new SqlCeCommand(query, con))
                    {
                        cmd.Parameters.AddWithValue("@progr", progr_viaggio);

                        using (SqlCeDataAdapter da = new SqlCeDataAdapter(cmd))
                        {
                            da.Fill(ds);
                        }
                    }
                }
                return ds;
            }
            catch (Exception ex)
            {
                // On error this returns null rather than an empty dataset, after a message box.
                // The log text matches the one in IsZonaOccupata.
                Log.LogWrite("Errore validazione zona: " + ex.Message, Log.logType.error);
                MessageBoxEx.Show("Errore validazione zona: " + ex.Message, "Errore");
                return null;
            }
        }

        /// <summary>
        /// Returns the same trip rows as GetNotifichePerCons for the latest departure only, as a
        /// bare DataTable. It adds progr and progr_gruppo, the keys that EliminaInOutAcque and
        /// GetNotifichePerGruppo take.
        /// </summary>
        public DataTable GetNotifichePerGrid()
        {
            try
            {
                string progr_viaggio = Utility.getUltimoProgrDep();
                DataTable dt = new DataTable();

                using (var conn = new SqlCeConnection(App.GB.connstr))
                {
                    string sql = @"SELECT 
                            progr,                            
                            da_ti, 
                            da_prev,
                            evento,
                            CASE 
                                WHEN cod_invio IS NULL OR cod_invio = '' THEN 'NO' 
                                ELSE 'SI' 
                            END AS inviata, 
                            sov_water_label, 
                            id_trip,
                            longitudine,
                            latitudine,
                            progr_gruppo
                           FROM MV2J_IN_OUT  
                           WHERE progr_viaggio = @progr 
                           ORDER BY  da_ti ASC";

                    using (var cmd = new SqlCeCommand(sql, conn))
                    {
                        cmd.Parameters.AddWithValue("@progr", progr_viaggio);
                        using (var da = new SqlCeDataAdapter(cmd))
                        {
                            // As in GetNotifichePerCons, Fill opens and closes the connection
                            // itself.
                            da.Fill(dt);
                        }
                    }
                }
                return dt;
            }
            catch (Exception ex)
            {
                Log.LogWrite("Errore GetNotifichePerGrid: " + ex.Message, Log.logType.error);
                MessageBoxEx.Show("Errore GetNotifichePerGrid: " + ex.Message);
                // Errors yield null after a message box. An empty result is a DataTable with no
                // rows.
                return null;
            }
        }

        // recupero di tutte le tratte dello specifico gruppo
        public DataTable GetNotifichePerGruppo(int? progr_gruppo)
        {
            try
            {
                DataTable dt = new DataTable();

                using (var conn = new SqlCeConnection(App.GB.connstr))
                {
                    string sql = @"SELECT 
                                    progr, 
                                    da_ti, 
                                    evento, 
                                    sov_water_label,
                                    latitudine,
                                    longitudine
                                FROM MV2J_IN_OUT
                                WHERE progr_gruppo = @progr_gruppo
                                ORDER BY progr ASC;";

                    using (var cmd = new SqlCeCommand(sql, conn))
                    {
                        cmd.Parameters.AddWithValue("@progr_gruppo", progr_gruppo);
                        using (var da = new SqlCeDataAdapter(cmd))
                        {
                            da.Fill(dt);
                        }
                    }
                }
                // No match returns an empty table, while an error returns null.
                return dt;
            }
            catch (Exception ex)
            {
                Log.LogWrite("Errore GetNotifichePerGruppo: " + ex.Message, Log.logType.error);
                MessageBoxEx.Show("Errore GetNotifichePerGruppo: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The user-visible checks below all work on the last departure's trip, taken from
        /// Utility.getUltimoProgrDep.
        /// </summary>
        public bool EsisteCollisioneTemporale(int? progr_gruppo, DateTime? dataDaVerificare)
        {
            // Returns true when the date falls inside the span of any ENTRATA of another group in
            // the trip. The span runs from the entry's da_ti to its group's USCITA da_ti, or to
            // the database's current time when the group has no exit yet. For example, an entry at
            // 10:00 with an exit at 12:00 collides with a date of 11:00 but not with 12:30.
            bool esiste = false;
            string progr_viaggio = Utility.getUltimoProgrDep();

            try
            {
                using (SqlCeConnection con = new SqlCeConnection(App.GB.connstr))
                {
                    con.Open();
                    // T1 = Notifiche/Ingressi esistenti
                    // T2 = Uscite legate a quelle notifiche
                    string query = @"
            SELECT COUNT(*) 
            FROM MV2J_IN_OUT T1
            LEFT OUTER JOIN MV2J_IN_OUT T2 ON 
                T1.progr_gruppo = T2.progr_gruppo AND T2.evento = 'USCITA'
            WHERE T1.progr_gruppo <> @pSovr 
              AND T1.progr_viaggio = @progr 
              AND T1.evento = 'ENTRATA'
              AND @data >= T1.da_ti
              AND @data <= COALESCE(T2.da_ti, GETDATE())";

                    // The LEFT OUTER JOIN keeps entries that have no exit in their group, and
                    // COALESCE then treats them as open until now. Only ENTRATA rows are tested,
                    // so a pending NOTIFICA ENTRATA on its own never causes a collision.
                    SqlCeCommand cmd = new SqlCeCommand(query, con);
                    // If progr_gruppo is null, "<> NULL" never evaluates true in SQL, so the query
                    // counts zero and no collision is reported.
                    cmd.Parameters.AddWithValue("@pSovr", progr_gruppo);
                    cmd.Parameters.AddWithValue("@data", dataDaVerificare);
                    cmd.Parameters.AddWithValue("@progr", progr_viaggio);

                    // A direct cast is used because COUNT(*) returns an int here; it would throw
                    // if the provider returned another type, and that is caught below.
                    int count = (int)cmd.ExecuteScalar();
                    if (count > 0) esiste = true;
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite("Errore EsisteCollisioneTemporale: " + ex.Message, Log.logType.error);
                // An error leaves esiste false, so a failed check reports no collision.
                MessageBoxEx.Show("Errore EsisteCollisioneTemporale: " + ex.Message);
            }
            return esiste;
        }


        /// <summary>
        /// Result of GetInfoStatoSovranita: the last stored event for an area, its time (null when
        /// none was read), and the event expected next.
        /// </summary>
        public class StatoSovranita
        {
            public string UltimoEvento { get; set; }
            public DateTime? DataUltimoEvento { get; set; }
            public string ProssimoStep { get; set; }
        }

        /// <summary>
        /// Same sequence as GetProssimoStatoDichiarazione, but it also returns the date of the last
        /// event. With no rows it keeps NESSUNO and a next step of NOTIFICA ENTRATA.
        /// </summary>
        public StatoSovranita GetInfoStatoSovranita(string sov_water)
        {
            string progr_viaggio = Utility.getUltimoProgrDep();
            // ProssimoStep is set again below in every case, so only the UltimoEvento default
            // matters.
            StatoSovranita risultato = new StatoSovranita { UltimoEvento = inOutEvento.Nessuno, ProssimoStep = inOutEvento.Notifica };

            // The catch sits inside the using block, so after an error whatever was read before
            // the throw still goes through the next-step rules below. For example, a row whose
            // da_ti is NULL still sets UltimoEvento.
            using (SqlCeConnection con = new SqlCeConnection(App.GB.connstr))
            {
                try
                {
                    con.Open();
                    // Recuperiamo l'ultimo evento in assoluto per quell'area
                    string query = @"SELECT TOP 1 evento, da_ti 
                           FROM MV2J_IN_OUT 
                           WHERE progr_viaggio = @progr AND sov_water = @sov 
                           ORDER BY progr DESC";

                    // 'Last' means highest progr here, the same rule GetProssimoStatoDichiarazione
                    // uses, so the two methods agree on which row is last.
                    SqlCeCommand cmd = new SqlCeCommand(query, con);
                    cmd.Parameters.AddWithValue("@progr", progr_viaggio);
                    cmd.Parameters.AddWithValue("@sov", sov_water);

                    using (SqlCeDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            risultato.UltimoEvento = reader["evento"].ToString();
                            // Convert.ToDateTime throws on a DBNull da_ti; the catch below turns
                            // that into a message box.
                            risultato.DataUltimoEvento = Convert.ToDateTime(reader["da_ti"]);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.LogWrite("Errore recupero info stato: " + ex.Message, Log.logType.error);
                    MessageBoxEx.Show("Errore recupero info stato: " + ex.Message);
                }
            }

            // Definiamo l'evento che deve fare l'utente DOPO quello che è stato fatto
            if (risultato.UltimoEvento == inOutEvento.Notifica) risultato.ProssimoStep = inOutEvento.Entrata;
            else if (risultato.UltimoEvento == inOutEvento.Entrata) risultato.ProssimoStep = inOutEvento.Uscita;
            else risultato.ProssimoStep = inOutEvento.Notifica;

            // The comparisons above are ordinal and case-sensitive. A stored event with different
            // casing falls through to the default step of NOTIFICA ENTRATA.
            return risultato;
        }

        /// <summary>
        /// Carries the next event, the group that event should join (null to start a new group),
        /// and the progr of the last row read, which is 0 when none was read.
        /// </summary>
        public class StatoDichiarazione
        {
            public string ProssimoEvento { get; set; }
            public int? Progr_gruppo { get; set; }
            public int Progr { get; set; }
        }

        /// <summary>
        /// Works out the next declaration step for one sovereign area from the last row by progr.
        /// NOTIFICA ENTRATA leads to ENTRATA, with the group set to the notification's own progr.
        /// ENTRATA leads to USCITA, keeping the entry's group. Anything else, including no row,
        /// starts a new cycle with a null group, and inserisciInOutAcque then assigns the group.
        /// </summary>
        public StatoDichiarazione GetProssimoStatoDichiarazione(string sov_water)
        {
            string progr_viaggio = Utility.getUltimoProgrDep();
            string ultimoEvento = string.Empty;
            // Stays 0 when no row is found or the read fails, so the default result then carries
            // Progr 0.
            int ultimoProgr = 0;
            int? ultimoProgrGruppo = null;

            using (SqlCeConnection con = new SqlCeConnection(App.GB.connstr))
            {
                try
                {
                    con.Open();
                    string sql = @"SELECT TOP 1 evento, progr, progr_gruppo 
                           FROM MV2J_IN_OUT 
                           WHERE progr_viaggio = @progr AND sov_water = @sov 
                           ORDER BY progr DESC";

                    SqlCeCommand cmd = new SqlCeCommand(sql, con);
                    cmd.Parameters.AddWithValue("@progr", progr_viaggio);
                    cmd.Parameters.AddWithValue("@sov", sov_water);

                    using (SqlCeDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            ultimoEvento = reader["evento"].ToString();
                            ultimoProgr = Convert.ToInt32(reader["progr"]);
                            // A DBNull group becomes null, because Convert.ToInt32 would throw on
                            // DBNull. A notification stored by inserisciInOutAcque with no group
                            // has progr_gruppo equal to its own progr, so for notification progr
                            // 12, reading either column gives group 12.
                            ultimoProgrGruppo = reader["progr_gruppo"] == DBNull.Value ? (int?)null : Convert.ToInt32(reader["progr_gruppo"]);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // After an error the locals keep any values already read. If nothing was read,
                    // the default branch below starts a new cycle.
                    Log.LogWrite("Errore recupero stato: " + ex.Message, Log.logType.error);
                    MessageBoxEx.Show("Errore recupero stato: " + ex.Message);
                }
            }

            // LOGICA DI ABBINAMENTO
            if (ultimoEvento == "NOTIFICA ENTRATA")
            {
                // Se ho solo la notifica, il prossimo passo (Entrata) erediterà il suo ID
                return new StatoDichiarazione
                {
                    ProssimoEvento = "ENTRATA",
                    Progr_gruppo = ultimoProgr, // Il gruppo è il numero della notifica stessa
                    Progr = ultimoProgr
                };
            }
            else if (ultimoEvento == "ENTRATA")
            {
                // Se ho l'entrata, il prossimo passo (Uscita) recupererà quell'ID
                return new StatoDichiarazione
                {
                    ProssimoEvento = "USCITA",
                    Progr_gruppo = ultimoProgrGruppo, // Eredita il gruppo dalla notifica base
                    Progr = ultimoProgr
                };
            }

            // Default (inizio nuovo ciclo)
            return new StatoDichiarazione
            {
                ProssimoEvento = "NOTIFICA ENTRATA",
                Progr_gruppo = null, // Niente ereditarietà
                Progr = ultimoProgr
            };
        }

        /// <summary>
        /// This orders by da_ti and then progr, unlike the state methods, which order by progr
        /// only. An edited da_ti can therefore make the two disagree about which row is last.
        /// </summary>
        public bool IsZonaOccupata(string sov_water)
        {
            // Works on the latest departure's trip, like the other state checks.
            string progr_viaggio = Utility.getUltimoProgrDep();
            string ultimoEvento = string.Empty;

            using (SqlCeConnection con = new SqlCeConnection(App.GB.connstr))
            {
                try
                {
                    con.Open();
                    // Recupera l'ultimo stato inserito per questo sov_water
                    string query = @"SELECT TOP 1 evento 
                           FROM MV2J_IN_OUT 
                           WHERE progr_viaggio = @progr AND sov_water = @sov 
                           ORDER BY da_ti DESC, progr DESC";

                    SqlCeCommand cmd = new SqlCeCommand(query, con);
                    cmd.Parameters.AddWithValue("@progr", progr_viaggio);
                    cmd.Parameters.AddWithValue("@sov", sov_water);

                    // ExecuteScalar returns null when no row matches. A DBNull evento would become
                    // an empty string through ToString and count as a free zone.
                    object result = cmd.ExecuteScalar();
                    if (result != null)
                    {
                        ultimoEvento = result.ToString();
                    }
                }
                catch (Exception ex)
                {
                    // The log text matches GetNotifichePerCons, so the message alone does not show
                    // which method failed.
                    Log.LogWrite("Errore validazione zona: " + ex.Message, Log.logType.error);
                    MessageBoxEx.Show("Errore validazione zona: " + ex.Message);
                    // On a read error the zone is reported as occupied, which blocks a new
                    // notification rather than allowing one.
                    return true;
                }
            }

            // Se non c'è nessun record, la zona è libera
            if (string.IsNullOrEmpty(ultimoEvento))
                return false;
            // Se l'ultimo evento è un'uscita, la zona è tornata libera
            if (ultimoEvento.Equals("uscita", StringComparison.OrdinalIgnoreCase))
                return false;

            // In tutti gli altri casi (Entrata, Notifica), la zona è considerata occupata
            return true;
        }


        /// <summary>
        /// NOTIFICA ENTRATA rows are ignored. Example: one area with 2 entries and 1 exit counts as
        /// one imbalance, so the method returns false. On error it also returns false.
        /// </summary>
        public bool IsInOutCompleto()
        {
            string progr_viaggio = Utility.getUltimoProgrDep();
            // Holds the number of areas whose entry and exit counts differ. Zero means every area
            // is balanced.
            int squilibri = 0;

            using (SqlCeConnection con = new SqlCeConnection(App.GB.connstr))
            {
                try
                {
                    con.Open();
                    // GESTIONE PIÙ NOTIFICHE SOVRANITÀ
                    // query che
                    // 1. aggrega per tutti i siti presenti nella tabella MV2J_IN_OUT 
                    // 2. calcola i totali degli eventi 'entrata' e 'uscita' per ognuno
                    // 3.quanti siti hanno il numero di entrate diverso dal numero di uscite
                    string query = @"
                SELECT COUNT(*) 
                FROM (
                    SELECT sov_water
                    FROM MV2J_IN_OUT
                    WHERE progr_viaggio = @progr
                    GROUP BY sov_water
                    HAVING COUNT(CASE WHEN evento = 'entrata' THEN 1 END) != 
                           COUNT(CASE WHEN evento = 'uscita' THEN 1 END)
                ) AS T";

                    // The literals 'entrata' and 'uscita' are lower case while the stored names
                    // are upper case, so matching depends on the database comparing text without
                    // regard to case.
                    SqlCeCommand cmd = new SqlCeCommand(query, con);
                    cmd.Parameters.AddWithValue("@progr", progr_viaggio);

                    // Se restituisce 0, significa che tutti i Sov_Water hanno chiuso il ciclo
                    squilibri = (int)cmd.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    Log.LogWrite("Errore verifica completamento (E/U): " + ex.Message, Log.logType.error);
                    MessageBoxEx.Show("Errore verifica completamento (E/U): " + ex.Message);
                    return false;
                }
            }

            // Ritorna true solo se non ci sono Sov_Water rimasti in sospeso
            return squilibri == 0;
        }

        /// <summary>
        /// Inserts one in/out row. The progr argument is never written, because the key comes from
        /// the table, and ID_TRIP comes from Utility.getIdTrip rather than from an argument. Both
        /// dates are parsed before the try, so a date that does not match 'dd/MM/yyyy HH:mm' throws
        /// straight to the caller instead of showing a message box.
        /// </summary>
        public void inserisciInOutAcque(string progr, string progr_viaggio, string evento, string da_ti, string da_prev, string codice_gsa,
                string codice_fao, string sov_water, string longitudine, string latitudine, string cod_invio, string cf,
                string sov_water_label, int? progr_gruppo)
        {
            // Conversione Stringhe in Date
            DateTime dataEntrata = DateTime.ParseExact(da_ti, "dd/MM/yyyy HH:mm", new CultureInfo("it-IT"));
            // Stays null for a blank forecast, which is then stored as NULL.
            DateTime? dataPrevista = null;
            if (!string.IsNullOrWhiteSpace(da_prev))
            {
                // An empty or blank da_prev is stored as NULL. A non-blank value must match the
                // same format as da_ti.
                dataPrevista = DateTime.ParseExact(da_prev, "dd/MM/yyyy HH:mm", new CultureInfo("it-IT"));
            }

            // The using block ensures the connection closes whether the insert, the identity read
            // or the group update fails.
            using (SqlCeConnection con = new SqlCeConnection(App.GB.connstr))
            {
                try
                {
                    con.Open();
                    string sql = @"INSERT INTO [MV2J_IN_OUT]
                ([progr_viaggio], [evento], [da_ti], [codice_gsa], [codice_fao], 
                 [sov_water], [latitudine], [longitudine], [cod_invio], [cf], 
                 [da_prev], [sov_water_label], [ID_TRIP], [progr_gruppo])
                VALUES
                (@progr_viaggio, @evento, @da_ti, @codice_gsa, @codice_fao, 
                 @sov_water, @latitudine, @longitudine, @cod_invio, @cf, 
                 @da_prev, @sov_water_label, @ID_TRIP, @progr_gruppo);";

                    using (SqlCeCommand cmd = new SqlCeCommand(sql, con))
                    {
                        // 1. Popolamento Parametri
                        cmd.Parameters.AddWithValue("@progr_viaggio", (object)progr_viaggio ?? DBNull.Value);
                        // Null strings become DBNull so the column stores NULL rather than the
                        // call failing on a null parameter value.
                        cmd.Parameters.AddWithValue("@evento", (object)evento ?? DBNull.Value);

                        // Passaggio dei campi data: @da_ti e @da_prev usano i valori già convertiti
                        cmd.Parameters.AddWithValue("@da_ti", dataEntrata);

                        cmd.Parameters.AddWithValue("@codice_gsa", (object)codice_gsa ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@codice_fao", (object)codice_fao ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@sov_water", (object)sov_water ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@latitudine", (object)latitudine ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@longitudine", (object)longitudine ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@cf", (object)cf ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@sov_water_label", (object)sov_water_label ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@ID_TRIP", (object)Utility.getIdTrip() ?? DBNull.Value);
                        // These three get explicit types so each parameter has a defined type even
                        // when its value is DBNull.
                        cmd.Parameters.Add("@da_prev", SqlDbType.DateTime).Value = (object)dataPrevista ?? DBNull.Value;
                        cmd.Parameters.Add("@cod_invio", SqlDbType.NVarChar).Value = (object)cod_invio ?? DBNull.Value;
                        cmd.Parameters.Add("@progr_gruppo", SqlDbType.Int).Value = (object)progr_gruppo ?? DBNull.Value;

                        // 2. Logging Debug
                        string logMsg = string.Format(
                            "Parametri INSERT: Viaggio={0}, Evento={1}, Data={2}, GSA={3}, FAO={4}, Sov={5}, Lat={6}, Lon={7}, Invio={8}, CF={9}, Prevista={10}, Label={11}, Trip={12}, Gruppo={13}",
                            progr_viaggio, evento, dataEntrata, codice_gsa, codice_fao, sov_water, latitudine, longitudine,
                            cod_invio ?? "NULL", cf, (dataPrevista.HasValue ? dataPrevista.Value.ToString() : "NULL"),
                            sov_water_label, Utility.getIdTrip(), progr_gruppo?.ToString() ?? "NULL");

                        // The line is written before the insert runs, so its presence in the log
                        // does not prove the row was stored.
                        Log.LogWrite(logMsg, Log.logType.info);

                        // 3. Esecuzione
                        cmd.ExecuteNonQuery();

                        // 4. Aggiornamento ID Gruppo (se NOTIFICA ENTRATA)
                        if (progr_gruppo == null)
                        {
                            // When no group was passed the new row starts its own group: its
                            // identity becomes its progr_gruppo, so a later ENTRATA and USCITA can
                            // point back to it. @@IDENTITY is read on the same open connection
                            // right after the insert, so it returns this row's key.
                            cmd.CommandText = "SELECT @@IDENTITY";
                            int lastId = Convert.ToInt32(cmd.ExecuteScalar());

                            // progr is the identity column, so matching it against the new id
                            // updates only the new row. For example, a notification stored as
                            // progr 12 gets progr_gruppo 12.
                            cmd.CommandText = "UPDATE [MV2J_IN_OUT] SET [progr_gruppo] = @lastId WHERE [progr] = @lastId";
                            // Clearing is needed because the command still holds the fourteen
                            // insert parameters; the UPDATE only uses @lastId.
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@lastId", lastId);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors after parsing, including a failed group update after a successful
                    // insert, are only logged and shown. In that case the row can remain with a
                    // NULL progr_gruppo.
                    Log.LogWrite("Errore inserisciInOutAcque: " + ex.Message, Log.logType.error);
                    MessageBoxEx.Show("Errore: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Deletes by event type: a whole group for a notification, the entry plus its group's exit
        /// for an entry, and otherwise one row. evento has to be the stored upper-case name, or the
        /// single-row branch is taken.
        /// </summary>
        public void EliminaInOutAcque(int progr, int progrGruppo, string evento)
        {
            using (SqlCeConnection con = new SqlCeConnection(App.GB.connstr))
            {
                try
                {
                    con.Open();
                    string sql = "";

                    // This must match the constants in inOutEvento exactly. Deleting a
                    // notification removes every row sharing its group, its exit included.
                    if (evento == "NOTIFICA ENTRATA")
                    {
                        // Se cancello la notifica, cancello tutto il gruppo (Notifica + eventuale Entrata)
                        sql = "DELETE FROM MV2J_IN_OUT WHERE progr_gruppo = @pGruppo";
                    }
                    else if (evento == "ENTRATA")
                    {
                        // Se cancello l'entrata, cancello la riga "ENTRATA" e quella "USCITA" collegata
                        sql = "DELETE FROM MV2J_IN_OUT WHERE (progr = @p) OR (progr_gruppo = @pGruppo AND evento = 'USCITA')";
                    }
                    else
                    {
                        // Cancellazione singola (es. Uscita)
                        sql = "DELETE FROM MV2J_IN_OUT WHERE progr = @p";
                    }

                    // For example, deleting the ENTRATA of group 12 removes that entry and group
                    // 12's USCITA but keeps the notification. GetProssimoStatoDichiarazione would
                    // then point to ENTRATA again for that area.
                    SqlCeCommand cmd = new SqlCeCommand(sql, con);
                    cmd.Parameters.AddWithValue("@p", progr);
                    // @pGruppo is bound even for the single-row delete, where the SQL does not use
                    // it.
                    cmd.Parameters.AddWithValue("@pGruppo", progrGruppo);

                    // The count covers every removed row. Deleting the notification of a complete
                    // group removes three.
                    int effettuate = cmd.ExecuteNonQuery();
                    Log.LogWrite(string.Format("Eliminazione completata. Record rimossi: {0}", effettuate), Log.logType.info);
                }
                catch (Exception ex)
                {
                    // Failures show a generic message to the user, while the log keeps the
                    // exception text.
                    Log.LogWrite("Errore durante l'eliminazione: " + ex.Message, Log.logType.error);
                    MessageBoxEx.Show("Errore durante l'eliminazione dei dati.");
                }
            }
        }

        /// <summary>
        /// Edits the time fields of one row, found by progr, and returns whether a row changed.
        /// evento only decides whether the coordinates are rewritten; the stored event itself is
        /// not updated.
        /// </summary>
        public bool updateInOutAcque(int progr, string evento, DateTime da_ti, DateTime? da_prev, string lat, string lon)
        {
            bool ok = false;
            using (SqlCeConnection con = new SqlCeConnection(App.GB.connstr))
            {
                try
                {
                    con.Open();
                    string query = "";
                    // For a notification the stored coordinates are kept, and @lat and @lon are
                    // not bound because that SQL lacks them.
                    if (evento == "NOTIFICA ENTRATA")
                    {
                        // Coordinate in posizione fissa: non le tocchiamo
                        query = @"UPDATE [MV2J_IN_OUT] 
                                SET [da_ti] = @da_ti, 
                                    [da_prev] = @da_prev 
                                WHERE [progr] = @progr";
                    }
                    else
                    {
                        // Negli altri eventi aggiorniamo anche lat/lon
                        query = @"UPDATE [MV2J_IN_OUT] 
                                SET [da_ti] = @da_ti, 
                                    [da_prev] = @da_prev, 
                                    [latitudine] = @lat, 
                                    [longitudine] = @lon 
                                WHERE [progr] = @progr";
                    }

                    using (SqlCeCommand cmd = new SqlCeCommand(query, con))
                    {
                        string logMsg = string.Format("UPDATE_DEBUG: Progr={0}, Evento={1}, Data={2}, Prev={3}, Lat={4}, Lon={5}",
                            progr, evento, da_ti, (da_prev.HasValue ? da_prev.Value.ToString() : "NULL"),
                            lat ?? "NULL", lon ?? "NULL");
                        Log.LogWrite(logMsg, Log.logType.info);

                        cmd.Parameters.AddWithValue("@progr", progr);
                        cmd.Parameters.AddWithValue("@da_ti", da_ti);
                        // A null da_prev clears the stored forecast time for any event type, not
                        // only for notifications.
                        cmd.Parameters.Add("@da_prev", SqlDbType.DateTime).Value = (object)da_prev ?? DBNull.Value;

                        if (evento != "NOTIFICA ENTRATA")
                        {
                            // Null coordinates are written as NULL, replacing the stored values.
                            cmd.Parameters.AddWithValue("@lat", (object)lat ?? DBNull.Value);
                            cmd.Parameters.AddWithValue("@lon", (object)lon ?? DBNull.Value);
                        }

                        int effettuate = cmd.ExecuteNonQuery();
                        // Zero affected rows, meaning the progr was not found, returns false just
                        // like an error does.
                        ok = (effettuate > 0);
                    }
                }
                catch (Exception ex)
                {
                    Log.LogWrite("Errore Update InOut: " + ex.Message, Log.logType.error);
                    // ok is set to false again here, so an exception after ExecuteNonQuery still
                    // returns false.
                    MessageBoxEx.Show("Errore Update InOut: " + ex.Message);
                    ok = false;
                }
            }
            return ok;
        }

        /// <summary>
        /// Despite the name, this takes every USCITA of the current trip across all sovereign
        /// areas. It returns null when there is none or when the read fails.
        /// </summary>
        public DateTime? GetMaxDataUscitaPaeseTerzo()
        {
            // Scopes the search to the latest departure's trip.
            string progr_viaggio = Utility.getUltimoProgrDep();
            DateTime? ultimaUscitaZT = null;

            using (SqlCeConnection con = new SqlCeConnection(App.GB.connstr))
            {
                try
                {
                    con.Open();
                    // Cerchiamo la data massima delle uscite per il viaggio corrente
                    string query = @"SELECT MAX(da_ti) 
                           FROM MV2J_IN_OUT 
                           WHERE progr_viaggio = @progr 
                             AND evento = 'USCITA'";

                    SqlCeCommand cmd = new SqlCeCommand(query, con);
                    cmd.Parameters.AddWithValue("@progr", progr_viaggio);

                    // MAX over no rows yields one row holding NULL, which arrives as DBNull. That
                    // is why DBNull is tested alongside null.
                    object result = cmd.ExecuteScalar();
                    if (result != DBNull.Value && result != null)
                    {
                        // The value is converted with Convert.ToDateTime. If it cannot be
                        // converted, the catch below logs the error and shows a message box, and
                        // the method returns null.
                        ultimaUscitaZT = Convert.ToDateTime(result);
                    }
                }
                catch (Exception ex)
                {
                    Log.LogWrite("Errore GetMaxDataUscita: " + ex.Message, Log.logType.error);
                    MessageBoxEx.Show("Errore GetMaxDataUscita: " + ex.Message);
                }
            }
            return ultimaUscitaZT;
        }

        #endregion
    }
}
