/*
 * Reads and writes rows of the MV2JTSPE_PRO table in a SQL Server Compact database, keyed by lot
 * (PROGR), species (SN) and, in several methods, the PROGR_SN row number. Every method builds its
 * own connection from App.GB.connstr, runs exactly one command, and closes the connection again,
 * so no state is shared between calls. Statement text comes either from sqlString.getSqlString
 * with a key constant, or is written inline in the method. Error handling differs by method: some
 * show a message box and return an empty result, some wrap and rethrow, and the insert methods
 * turn native error 25016 into a descriptive exception.
 */
using elneTo.core;
using elneTo.Resources;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Windows;
using elneTo.dataLayer.businessLayer;

namespace elneTo.dataLayer {
    /// <summary>
    /// Has no fields, so instances are interchangeable and each method's result depends only on its
    /// arguments, App.GB.connstr and the database contents.
    /// </summary>
    class DL_MV2JTSPE_PRO {
        /// <summary>
        /// Removes the rows that match the lot and all five codes at once, using the DELETE
        /// statement text. The affected-row count from ExecuteNonQuery is discarded, so matching
        /// nothing looks the same to the caller as deleting rows.
        /// </summary>
        public void delete(int progr, string codiceSpecie, string codicePresentazione,
                                string codiceFreschezza, string codiceConservazione,
                                    string codiceImballaggio) {
            SqlCeConnection conn = new SqlCeConnection();
            try {
                SqlCeConnectionStringBuilder sb = new SqlCeConnectionStringBuilder();
                sb.DataSource = App.GB.connstr;

                conn = new SqlCeConnection();
                conn.ConnectionString = App.GB.connstr;

                sqlString sql = new sqlString();

                // The text is looked up by key, so the parameter names bound below have to match
                // the names used in the statement returned for DELETE.
                string selectSQL = sql.getSqlString(T_MV2J_TSPE_PRO.DELETE);

                SqlCeCommand cmd = new SqlCeCommand(selectSQL, conn);
                cmd.Parameters.AddWithValue("PROGR", progr);
                cmd.Parameters.AddWithValue("SN", codiceSpecie);
                cmd.Parameters.AddWithValue("PR", codicePresentazione);
                cmd.Parameters.AddWithValue("FF", codiceFreschezza);
                cmd.Parameters.AddWithValue("PS", codiceConservazione);
                cmd.Parameters.AddWithValue("TY", codiceImballaggio);
                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            } catch (Exception err) {
                // The exception is shown and then swallowed, so the method returns normally and
                // the caller cannot tell that the delete failed.
                MessageBoxEx.Show(err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Fills a table named CARATTERISTICHESPECIE with the rows that the SELECT statement
        /// returns for one lot.
        /// </summary>
        public DataSet select(string progr) {

            // Created before the try, so a DataSet is returned even when the query fails; in that
            // case it may have no tables, and callers should check Tables.Count before reading
            // Tables[0].
            DataSet ds = new DataSet();
            // Declared outside the try so that the finally block can reach it.
            SqlCeConnection conn = null;
            try {
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();

                string selectSQL = sql.getSqlString(T_MV2J_TSPE_PRO.SELECT);

                SqlCeCommand cmd = new SqlCeCommand(selectSQL, conn);
                cmd.Parameters.AddWithValue("@PROGR", progr);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                // Because the connection is already open, Fill leaves it open after reading, and
                // the finally block is what closes it.
                da.SelectCommand = cmd;
                da.Fill(ds, "CARATTERISTICHESPECIE");
            }
            catch (Exception err) {
                // On failure the user sees the message, and execution continues to return the
                // DataSet as it stands.
                MessageBoxEx.Show("Errore nel recupero delle caratteristiche della specie. Impossibile proseguire\n" + err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally {
                conn.Close();
            }
            return ds;
        }

        /// <summary>
        /// Returns the one presentation row identified by lot, species and PROGR_SN, together with
        /// readable names looked up from the code tables.
        /// </summary>
        public DataSet selectSpecie(string progr, string sn, string progrSn) {

            DataSet ds = new DataSet();
            SqlCeConnection conn = null;
            try {
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();

                string selectSQL = sql.getSqlString(T_MV2JLSPE_PRO.SELECTSPECIE);

                // The species table is INNER joined, so a row whose SN has no match in MV2JSPEC is
                // dropped. The four code tables are LEFT OUTER joined, so a missing FF, PS, PR or
                // TY code keeps the row with a null denomination.
                SqlCeCommand cmd = new SqlCeCommand("SELECT	" +
                                                        "SPEC.NAME,PRES.DENOM AS PRESENTAZIONE, FRES.DENOM AS FRESCHEZZA, " +
                                                        "CONS.DENOM AS CONSERVAZIONE, IMB.DENOM  AS IMBALLAGGIO, PRO.CF, " +
                                                        "PRO.NN,PRO.AW, PRO.WT_PRO, PRO.PR, PRO.FF, PRO.PS, PRO.TY " +
                                                        "FROM " +
                                                        "MV2JTSPE_PRO AS PRO LEFT OUTER JOIN " +
                                                        "MV2J_FF_ AS FRES ON PRO.FF = FRES.CODE " +
                                                        "LEFT OUTER JOIN MV2J_PS_ AS CONS ON " +
                                                        "PRO.PS = CONS.CODE INNER JOIN " +
                                                        "MV2JSPEC AS SPEC ON PRO.SN = SPEC.CODE LEFT OUTER JOIN " +
                                                        "MV2J_PR_ AS PRES ON PRO.PR = PRES.CODE LEFT OUTER JOIN " +
                                                        "MV2J_TY_ AS IMB ON PRO.TY = IMB.CODE " +
                                                        "WHERE (PRO.PROGR = @PROGR) AND (PRO.SN = @SN) AND (PRO.PROGR_SN = @PROGR_SN)"
                            , conn);
                // SqlCe parameters are matched by name, so the binding order here does not need to
                // follow the order in the WHERE clause.
                cmd.Parameters.AddWithValue("@SN", sn);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                cmd.Parameters.AddWithValue("@PROGR_SN", progrSn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = cmd;
                // Uses the same table name as the other select methods, so callers read
                // CARATTERISTICHESPECIE whichever overload they call.
                da.Fill(ds, "CARATTERISTICHESPECIE");
            }
            catch (Exception err) {
                MessageBoxEx.Show("Errore nel recupero delle caratteristiche della specie. Impossibile proseguire\n" + err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally {
                conn.Close();
            }
            return ds;
        }

        /// <summary>
        /// Looks up rows for a lot and species that also match all four codes PR, TY, FF and PS,
        /// using the SELECTSPECIEPRE statement; every code is bound, including empty ones.
        /// </summary>
        public DataSet selectSpecie(string progr, string sn, string pr, string ty, string ps, string ff) {
            DataSet ds = new DataSet();
            SqlCeConnection conn = null;
            try {
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();

                string selectSQL = sql.getSqlString(T_MV2J_TSPE_PRO.SELECTSPECIEPRE);

                SqlCeCommand cmd = new SqlCeCommand(selectSQL, conn);
                cmd.Parameters.AddWithValue("@SN", sn);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                cmd.Parameters.AddWithValue("@PR", pr);
                cmd.Parameters.AddWithValue("@TY", ty);
                cmd.Parameters.AddWithValue("@FF", ff);
                cmd.Parameters.AddWithValue("@PS", ps);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "CARATTERISTICHESPECIE");
            }
            catch (Exception err) {
                MessageBoxEx.Show("Errore nel recupero delle caratteristiche della specie. Impossibile proseguire\n" + err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally {
                conn.Close();
            }
            return ds;
        }

        /// <summary>
        /// Cerca la presentazione per la specie sulla lotto , restituisce una stringa vuota se non la trova una stringa PROGR_SN altrimenti 
        /// </summary>
        public string progrPresentazione(string progr, string sn, string pr, string ty, string ps, string ff, string fa, string sa, string id, string sd, string ui, string ge) {
            // Stays "" unless a matching row is found, so "" means both "not found" and "failed".
            string progrSn = "";
            DataSet count = new DataSet();
            // Created before the try and opened inside it, so the finally block can close it on
            // every path.
            SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
            try {
                conn.Open();

                // The join pairs each MV2JTSPE row with its MV2JTSPE_PRO rows on PROGR, IR, SN and
                // PROGR_SN. PR, PROGR, SN and GE are always filtered; the optional filters below
                // are appended after this fixed part.
                string selectSQL = "SELECT P.PROGR_SN " +
                                                " FROM MV2JTSPE L,MV2JTSPE_PRO P " +
                                                " WHERE L.PROGR=P.PROGR AND L.IR=P.IR AND L.SN=P.SN " +
                                                " AND L.PROGR_SN=P.PROGR_SN AND P.PR=@PR " +
                                                " AND L.PROGR=@PROGR AND L.SN=@SN AND L.GE=@GE ";

                // Each optional argument adds its filter only when it is neither null nor "", so
                // an empty value means "any value" rather than matching an empty column. For
                // example, fa = "" and ff = "F" with the rest empty appends only " AND P.FF= @FF".
                if (fa != null && !fa.Equals("")) {
                    selectSQL += " AND L.FA= @FA";
                }
                // Each appended condition has a matching guarded AddWithValue below. The two lists
                // have to stay in step: a filter without its parameter, or the reverse, makes the
                // command fail.
                if (ff != null && !ff.Equals("")) {
                    selectSQL += " AND P.FF= @FF";
                }
                if (ty != null && !ty.Equals("")) {
                    selectSQL += " AND P.TY= @TY";
                }
                if (ps != null && !ps.Equals("")) {
                    selectSQL += " AND P.PS= @PS";
                }
                if (sa != null && !sa.Equals("")) {
                    selectSQL += " AND L.SA= @SA";
                }
                if (id != null && !id.Equals("")) {
                    selectSQL += " AND L.ID= @ID";
                }
                if (sd != null && !sd.Equals("")) {
                    selectSQL += " AND L.SD= @SD";
                }
                if (ui != null && !ui.Equals("")) {
                    selectSQL += " AND L.UI= @UI";
                }


                SqlCeCommand cmd = new SqlCeCommand(selectSQL, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cmd.Parameters.AddWithValue("@SN", sn);
                // @FA is added only when the FA filter is part of the query text
                // above. pr and ge are never tested, so they always take part in the match.
                if (fa != null && !fa.Equals("")) cmd.Parameters.AddWithValue("@FA", fa);
                cmd.Parameters.AddWithValue("@PR", pr);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                cmd.Parameters.AddWithValue("@GE", ge);
                if (ff != null && !ff.Equals("")) cmd.Parameters.AddWithValue("@FF", ff);
                if (ty != null && !ty.Equals("")) cmd.Parameters.AddWithValue("@TY", ty);
                if (ps != null && !ps.Equals("")) cmd.Parameters.AddWithValue("@PS", ps);
                if (sa != null && !sa.Equals("")) cmd.Parameters.AddWithValue("@SA", sa);
                if (id != null && !id.Equals("")) cmd.Parameters.AddWithValue("@ID", id);
                if (sd != null && !sd.Equals("")) cmd.Parameters.AddWithValue("@SD", sd);
                if (ui != null && !ui.Equals("")) cmd.Parameters.AddWithValue("@UI", ui);
                da.SelectCommand = cmd;
                // The table is named COUNT, but it holds PROGR_SN values, not a count.
                da.Fill(count, "COUNT");

                // There is no ORDER BY, so when several rows match, which PROGR_SN comes first is
                // not fixed by the query.
                if (count.Tables[0] != null && count.Tables[0].Rows.Count != 0) {
                    progrSn = count.Tables[0].Rows[0]["PROGR_SN"].ToString();
                    // Returning from inside the try still runs the finally block, so the
                    // connection is closed on this path too.
                    return progrSn;
                }

            }
            catch (Exception err) {
                // After the message box, control falls through and returns "", the same value as
                // "not found".
                MessageBoxEx.Show(err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally {
                conn.Close();
            }
            return progrSn;
        }

        /// <summary>
        /// Fills a table named MV2JTSPE_PRO with whatever the COUNT statement returns for the lot
        /// and species; the caller reads the figure out of the DataSet.
        /// </summary>
        public DataSet count(int progr, string codiceSpecie) {
            DataSet ds = new DataSet();
            SqlCeConnection conn = new SqlCeConnection();
            try {
                SqlCeConnectionStringBuilder sb = new SqlCeConnectionStringBuilder();
                sb.DataSource = App.GB.connstr;

                conn = new SqlCeConnection();
                conn.ConnectionString = App.GB.connstr;

                sqlString sql = new sqlString();

                string selectSQL = sql.getSqlString(T_MV2J_TSPE_PRO.COUNT);

                SqlCeCommand cmd = new SqlCeCommand(selectSQL, conn);
                cmd.Parameters.AddWithValue("PROGR", progr);
                cmd.Parameters.AddWithValue("SN", codiceSpecie);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JTSPE_PRO");
                conn.Close();
            } catch (Exception err) {
                // On failure the message is shown and the DataSet is returned without the filled
                // table.
                MessageBoxEx.Show(err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return ds;
        }

        /// <summary>
        /// Returns every presentation row for a lot and species through the SELECTSPECIE statement,
        /// under the usual CARATTERISTICHESPECIE table name.
        /// </summary>
        public DataSet selectSpecie(string progr, string sn) {
            DataSet ds = new DataSet();
            SqlCeConnection conn = null;
            try {
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();

                string selectSQL = sql.getSqlString(T_MV2J_TSPE_PRO.SELECTSPECIE);

                SqlCeCommand cmd = new SqlCeCommand(selectSQL, conn);
                cmd.Parameters.AddWithValue("@SN", sn);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "CARATTERISTICHESPECIE");
            }
            catch (Exception err) {
                MessageBoxEx.Show("Errore nel recupero delle caratteristiche della specie. Impossibile proseguire\n" + err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally {
                conn.Close();
            }
            return ds;
        }

        /// <summary>
        /// Insert delle caratteristiche di una specie
        /// </summary>
        /// <param name="IR">Codice impianto</param>
        /// <param name="PROGR">Progressivo del singolo lotto</param>
        /// <param name="FF">Codice percettivo freschezza</param>
        /// <param name="PS">Codice percentivo conservazione</param>
        /// <param name="PR">Codice percettivo presentazione</param>
        /// <param name="TY">Codice percettivo imballaggio</param>
        /// <param name="NN">Numeri di pezzi che compongono la confezione</param>
        /// <param name="AW">Peso di un pezzo che compone la confezione</param>
        /// <param name="CF">Numeri di confezioni</param>
        /// <param name="SN">codice della specie</param>
        /// <param name="WT_PRO">Peso calcolato sulle confezioni</param>
        public void insert(String IR, int PROGR, string FF, string PS, string PR, string TY, int NN, int AW, float CF, String SN, float WT_PRO) {
            // Unlike inserisciPresentazioneTrasbordo, this method binds no @PROGR_SN; it binds IR,
            // lot, species, the four codes and the quantities.
            try {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();

                string selectSQL = sql.getSqlString(T_MV2J_TSPE_PRO.INSERT);

                SqlCeCommand cmd = new SqlCeCommand(selectSQL, conn);
                cmd.Parameters.AddWithValue("@IR", IR);
                cmd.Parameters.AddWithValue("@PROGR", PROGR);
                cmd.Parameters.AddWithValue("@FF", FF);
                cmd.Parameters.AddWithValue("@PS", PS);
                cmd.Parameters.AddWithValue("@PR", PR);
                cmd.Parameters.AddWithValue("@TY", TY);
                // AddWithValue infers the database type from the CLR type, so NN and AW go as
                // integers and CF and WT_PRO as floats. The trasbordo insert sends AW and WT_PRO
                // as decimals instead.
                cmd.Parameters.AddWithValue("@NN", NN);
                cmd.Parameters.AddWithValue("@AW", AW);
                cmd.Parameters.AddWithValue("@CF", CF);
                cmd.Parameters.AddWithValue("@SN", SN);
                cmd.Parameters.AddWithValue("@WT_PRO", WT_PRO);

                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            } catch (SqlCeException err) {
                // NativeError is the engine's own error number, checked here instead of the
                // exception message.
                int code = err.NativeError;
                // This error code escapes as a descriptive exception, and any other SqlCeException
                // is thrown back as it is. Any other failure that is not an
                // SqlCeException appears only as a message box, so the caller carries on as if the
                // insert had worked.
                if (code == 25016) {
                    // The new exception carries only the fixed text; the original SqlCeException
                    // is not attached as InnerException.
                    throw new Exception("Presentazione già esistente per la specie richiesta, impossibile proseguire.");
                }
                throw;
            }catch (Exception err) {
                MessageBoxEx.Show(err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }           
        }

        /// <summary>
        /// Aggiorna la caratteristiche di una specie
        /// </summary>
        /// <param name="PROGR">Progressivo del singolo lotto</param>
        /// <param name="FF">Codice percettivo freschezza</param>
        /// <param name="PS">Codice percentivo conservazione</param>
        /// <param name="PR">Codice percettivo presentazione</param>
        /// <param name="TY">Codice percettivo imballaggio</param>
        /// <param name="NN">Numeri di pezzi che compongono la confezione</param>
        /// <param name="AW">Peso di un pezzo che compone la confezione</param>
        /// <param name="CF">Numeri di confezioni</param>
        /// <param name="SN">codice della specie</param>
        /// <param name="WT_PRO">Peso calcolato sulle confezioni</param>
        public void update(int PROGR, string FF, string PS, string PR, string TY, int NN, int AW, float CF, String SN, float WT_PRO) {
            // Every failure, including a failure to open the connection, is rethrown as a new
            // Exception whose message ends with the original message. Callers must catch it,
            // because nothing is shown here.
            try {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();

                string selectSQL = sql.getSqlString(T_MV2J_TSPE_PRO.UPDATE);

                // IR is not bound here; which row gets updated is decided by how the UPDATE text
                // uses the bound PROGR, SN and code parameters.
                SqlCeCommand cmd = new SqlCeCommand(selectSQL, conn);
                cmd.Parameters.AddWithValue("@PROGR", PROGR);
                cmd.Parameters.AddWithValue("@FF", FF);
                cmd.Parameters.AddWithValue("@PS", PS);
                cmd.Parameters.AddWithValue("@PR", PR);
                cmd.Parameters.AddWithValue("@TY", TY);
                cmd.Parameters.AddWithValue("@NN", NN);
                cmd.Parameters.AddWithValue("@AW", AW);
                cmd.Parameters.AddWithValue("@SN", SN);
                cmd.Parameters.AddWithValue("@CF", CF);
                cmd.Parameters.AddWithValue("@WT_PRO", WT_PRO);

                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            } catch(Exception err) {
                throw new Exception("Errore durante l'aggiornamento della specie. Err: " + err.Message);
            }                
        }

        /// <summary>
        /// Removes every presentation row of a lot through the DELETEBYPROGR statement, whatever
        /// the species.
        /// </summary>
        public void delete(int progr) {
            SqlCeConnection conn = new SqlCeConnection();
            try {
                SqlCeConnectionStringBuilder sb = new SqlCeConnectionStringBuilder();
                sb.DataSource = App.GB.connstr;

                conn = new SqlCeConnection();
                conn.ConnectionString = App.GB.connstr;

                sqlString sql = new sqlString();

                string selectSQL = sql.getSqlString(T_MV2J_TSPE_PRO.DELETEBYPROGR);

                SqlCeCommand cmd = new SqlCeCommand(selectSQL, conn);
                cmd.Parameters.AddWithValue("PROGR", progr);
                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            } catch (Exception err) {
                // Failures are shown and swallowed, as in the six-key delete.
                MessageBoxEx.Show(err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }


        /// <summary>
        /// Builds one &lt;HBA&gt;…&lt;/HBA&gt; element for each row with the given lot and
        /// PROGR_SN. Each element holds FF, PS, PR, TY, NN, AW and CF, each followed by ";". For
        /// example, a row with A, B, C, D, 2, 10, 1.5 gives
        /// "&lt;HBA&gt;A;B;C;D;2;10;1.5;&lt;/HBA&gt;", provided the escaping leaves those
        /// characters unchanged.
        /// </summary>
        public string restituisceMessaggio(string progr, string progrSn) {
            // Stays "" when no row matches, so an empty string means no presentations.
            string result = "";
            DataSet ds = new DataSet();
            SqlCeConnection conn = null;
            try {
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();

                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM  MV2JTSPE_PRO WHERE PROGR_SN=@PROGR_SN AND PROGR=@PROGR", conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cmd.Parameters.AddWithValue("@PROGR_SN", progrSn);
                cmd.Parameters.AddWithValue("@PROGR", progr);

                da.SelectCommand = cmd;
                da.Fill(ds, "CARATTERISTICHESPECIE");

                // Guards against a DataSet without tables or rows; either case leaves the result
                // empty.
                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0) {
                    // Elements are concatenated in the order the rows come back, with no separator
                    // between them.
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++) {
                        result += "<HBA>";
                        // The ";" is appended before escaping, so the separator also passes
                        // through SostituisciCaratteriNonPermessiXml. The HBA tags are added
                        // outside it and stay as markup.
                        result += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["FF"].ToString() + ";");
                        result += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["PS"].ToString() + ";");
                        result += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["PR"].ToString() + ";");
                        result += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["TY"].ToString() + ";");
                        // Numeric columns are turned into text by ToString under the current
                        // culture, so the decimal separator in CF, for example, follows the
                        // machine's regional settings.
                        result += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["NN"].ToString() + ";");
                        result += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["AW"].ToString() + ";");
                        result += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["CF"].ToString() + ";");
                        result += "</HBA>";
                    }
                }
            } catch ( Exception err ) { 
                    // Unlike the select methods, failures are written to the log and propagated,
                    // not shown in a message box.
                    core.Log.LogWrite(err.Message, core.Log.logType.error);
                throw err;
            }
            finally {
                conn.Close();
            }
            return result;
        }

        /// <summary>
        /// A variant of insert that also binds an explicit PROGR_SN, takes AW and WT_PRO as
        /// decimals, and uses the INSERISCI statement. It keeps the same three-way error handling:
        /// error 25016 becomes a descriptive exception, other SqlCeExceptions propagate, and
        /// anything else only produces a message box.
        /// </summary>
        public void inserisciPresentazioneTrasbordo(String IR, int PROGR, String PROGR_SN, string FF, string PS, string PR, string TY, int NN, decimal AW, float CF, String SN, decimal WT_PRO) {
            try {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();

                string selectSQL = sql.getSqlString(T_MV2J_TSPE_PRO.INSERISCI);

                SqlCeCommand cmd = new SqlCeCommand(selectSQL, conn);
                cmd.Parameters.AddWithValue("@IR", IR);
                cmd.Parameters.AddWithValue("@PROGR", PROGR);
                cmd.Parameters.AddWithValue("@PROGR_SN", PROGR_SN);
                cmd.Parameters.AddWithValue("@FF", FF);
                cmd.Parameters.AddWithValue("@PS", PS);
                cmd.Parameters.AddWithValue("@PR", PR);
                cmd.Parameters.AddWithValue("@TY", TY);
                cmd.Parameters.AddWithValue("@NN", NN);
                cmd.Parameters.AddWithValue("@AW", AW);
                cmd.Parameters.AddWithValue("@CF", CF);
                cmd.Parameters.AddWithValue("@SN", SN);
                cmd.Parameters.AddWithValue("@WT_PRO", WT_PRO);

                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            } catch (SqlCeException err) {
                int code = err.NativeError;
                if (code == 25016) {
                    throw new Exception("Presentazione già esistente per la specie richiesta, impossibile proseguire.");
                }
                throw;
            } catch(Exception err) {
                // A failure that is not a SqlCeException ends here, and the caller continues as if
                // the row had been inserted.
                MessageBoxEx.Show(err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            
        }

        /// <summary>
        /// Updates the presentation row addressed by lot and PROGR_SN with the AGGIORNA statement,
        /// using decimal AW and WT_PRO as in the trasbordo insert.
        /// </summary>
        public void aggiornaPresentazioneTrasbordo(int PROGR, String PROGR_SN, string FF, string PS, string PR, string TY, int NN, decimal AW, float CF, String SN, decimal WT_PRO) {
            try {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();

                string selectSQL = sql.getSqlString(T_MV2J_TSPE_PRO.AGGIORNA);

                SqlCeCommand cmd = new SqlCeCommand(selectSQL, conn);
                cmd.Parameters.AddWithValue("@PROGR", PROGR);
                cmd.Parameters.AddWithValue("@PROGR_SN", PROGR_SN);
                cmd.Parameters.AddWithValue("@FF", FF);
                cmd.Parameters.AddWithValue("@PS", PS);
                cmd.Parameters.AddWithValue("@PR", PR);
                cmd.Parameters.AddWithValue("@TY", TY);
                cmd.Parameters.AddWithValue("@NN", NN);
                cmd.Parameters.AddWithValue("@AW", AW);
                cmd.Parameters.AddWithValue("@SN", SN);
                cmd.Parameters.AddWithValue("@CF", CF);
                cmd.Parameters.AddWithValue("@WT_PRO", WT_PRO);

                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            } catch (Exception err) {
                // All failures are wrapped into a new Exception with the original message
                // appended, so the caller has to handle them.
                throw new Exception("Errore durante l'aggiornamento della specie: " + err.Message);
            }
        }

        /// <summary>
        /// Deletes the single row identified by lot, species and PROGR_SN using inline SQL, not a
        /// keyed statement.
        /// </summary>
        public void cancellaPresentazioneTrasbordo(int progr, string codiceSpecie, String PROGR_SN) {
            try {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand cmd = new SqlCeCommand("DELETE FROM MV2JTSPE_PRO WHERE " +
                                                       "PROGR = @PROGR AND SN = @SN AND PROGR_SN = @PROGR_SN", conn);
                cmd.Parameters.AddWithValue("PROGR", progr);
                cmd.Parameters.AddWithValue("SN", codiceSpecie);
                cmd.Parameters.AddWithValue("PROGR_SN", PROGR_SN);
                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            } catch (Exception err) {
                // The error is shown and swallowed, so the caller cannot tell a failed delete from
                // a successful one.
                MessageBoxEx.Show("Errore durante la cancellazione della presentazione della specie trasbordata: " + err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }


}
