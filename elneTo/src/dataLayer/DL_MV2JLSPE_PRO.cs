/*
 * Reads and writes rows of the SQL Server Compact table MV2JLSPE_PRO, mostly filtered by PROGR, SN
 * and PROGR_SN. Some reads also join MV2JLSPE and lookup tables. The class holds no state: each
 * method builds its own SqlCeConnection from App.GB.connstr, binds named parameters, and then
 * either fills a DataSet through a SqlCeDataAdapter or runs ExecuteNonQuery. Many statements come
 * from sqlString.getSqlString with a T_MV2JLSPE_PRO key, while the progressive lookups and several
 * of the ...Sbarco writes carry inline SQL. Most methods show a warning box and return an empty
 * result. The two update methods and the insert paths on NativeError 25016 throw a new Exception
 * instead, and restituisceMessaggio and restituisceSeScarto log the error and rethrow it.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Data.SqlServerCe;
using elneTo.core;
using elneTo.Resources;

namespace elneTo.dataLayer
{
    /// <summary>
    /// The class has no fields, so an instance can be created for a single call, and no method
    /// needs another to have run first.
    /// </summary>
    class DL_MV2JLSPE_PRO
    {
        /// <summary>
        /// Fills a table named "MV2JLSPE" with the rows of the SELECT statement for one PROGR. On
        /// an exception a warning box is shown and the DataSet comes back as far as it got,
        /// possibly with no tables, so a caller reading Tables[0] should check Tables.Count first.
        /// </summary>
        public DataSet select(int progr)
        {
            // Created before the try so that the same object can be returned on the error path.
            DataSet ds = new DataSet();
            SqlCeConnection connection = new SqlCeConnection();
            try
            {
                connection = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();
                // The statement text is taken from sqlString by its T_MV2JLSPE_PRO key, and only
                // the PROGR value is bound for it.
                string query = sql.getSqlString(T_MV2JLSPE_PRO.SELECT);
                SqlCeCommand command = new SqlCeCommand(query, connection);
                command.Parameters.AddWithValue("PROGR", progr);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                connection.Open();
                adapter.SelectCommand = command;
                // The table name given to Fill is the name callers use to find the rows in the
                // returned DataSet.
                adapter.Fill(ds, "MV2JLSPE");
                connection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return ds;
        }
        /// <summary>
        /// Seleziona tonni senza scarto
        /// </summary>
        /// <param name="progr"></param>
        /// <returns></returns>
        public DataSet selectSenzaScarti(int progr)
        {
            // Same flow as select, but the text comes from the SELECT_SENZASCARTO key. The result
            // table is still named "MV2JLSPE", so code that reads it by name works with either
            // method.
            DataSet ds = new DataSet();
            SqlCeConnection connection = new SqlCeConnection();
            try
            {
                connection = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();
                string query = sql.getSqlString(T_MV2JLSPE_PRO.SELECT_SENZASCARTO);
                SqlCeCommand command = new SqlCeCommand(query, connection);
                command.Parameters.AddWithValue("PROGR", progr);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                connection.Open();
                adapter.SelectCommand = command;
                adapter.Fill(ds, "MV2JLSPE");
                connection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return ds;
        }
        /// <summary>
        /// * Seleziona la testata della partita
        /// </summary>
        /// <param name="progr"></param>
        /// <returns></returns>
        public DataSet selectInEti(int progr)
        {
            DataSet ds = new DataSet();
            SqlCeConnection connection = new SqlCeConnection();
            try
            {
                connection = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();
                // Uses the SELECTINETI text with the same single PROGR parameter and the same
                // "MV2JLSPE" table name as select.
                string query = sql.getSqlString(T_MV2JLSPE_PRO.SELECTINETI);
                SqlCeCommand command = new SqlCeCommand(query, connection);
                command.Parameters.AddWithValue("PROGR", progr);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                connection.Open();
                adapter.SelectCommand = command;
                adapter.Fill(ds, "MV2JLSPE");
                connection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return ds;
        }
        /// <summary>
        /// For the species code specie, returns the MV2JLSPE_PRO rows with the highest PROGR_SN
        /// recorded for that SN across all PROGR values. Each row comes with its matching MV2JLSPE
        /// row and the MV2J_FAO CODICE. Example: if SN 'X' has rows with PROGR_SN 3 and 7, only
        /// rows with PROGR_SN 7 take part in the join. The result table is "CARATTERISTICHESPECIE".
        /// </summary>
        public DataSet selectUltimaPresentazione(string specie)
        {
            DataSet ds = new DataSet();
            // Declared outside the try so that the finally block can reach it.
            SqlCeConnection connection = null;
            try
            {
                connection = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();
                // The join to MV2J_FAO needs FA, SA, ID, SD and UI all to match. An MV2JLSPE row
                // with no MV2J_FAO entry for that combination drops out of the result instead of
                // showing an empty CODICE. @SN appears twice in the text and is bound once under
                // that single name.
                string query = "SELECT CF, NN, AW, PR, FF, PS, TY, F.CODICE FROM MV2JLSPE_PRO P,MV2JLSPE L, MV2J_FAO F WHERE P.SN=@SN AND (P.PROGR_SN IN "
                                +" (SELECT MAX(PRO.PROGR_SN) AS PROGR_SN FROM MV2JLSPE_PRO AS PRO WHERE PRO.SN=@SN)) AND L.PROGR_SN = P.PROGR_SN AND L.FA=F.FA AND L.SA=F.SA AND L.ID=F.ID AND L.SD=F.SD AND L.UI=F.UI";
                SqlCeCommand command = new SqlCeCommand(query, connection);
                command.Parameters.AddWithValue("SN", specie);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                connection.Open();
                adapter.SelectCommand = command;
                adapter.Fill(ds, "CARATTERISTICHESPECIE");

            }
            catch (Exception ex)
            {
                // The method name is prefixed to the message so that the box shows where the error
                // came from.
                MessageBoxEx.Show("Errore in selectUltimaPresentazione" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                // Closing in finally releases the connection on the error path too, after the
                // warning box has been shown.
                connection.Close();
            }
            return ds;
        }
        /// <summary>
        /// * Ottiene una specie di una determinata partita
        /// </summary>
        /// <param name="progr"></param>
        /// <param name="sn"></param>
        /// <param name="progrSn"></param>
        /// <returns></returns>
        public DataSet selectSpecie(string progr, string sn, string progrSn)
        {
            // Returns one presentation by its full key PROGR, SN and PROGR_SN, in a table named
            // "CARATTERISTICHESPECIE".
            DataSet ds = new DataSet();
            SqlCeConnection connection = null;
            try
            {
                connection = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();
                string query = sql.getSqlString(T_MV2JLSPE_PRO.SELECTSPECIE);
                // The values of FF, PS, PR and TY are replaced by the DENOM of their lookup
                // tables. The INNER JOIN on MV2JSPEC drops a row whose SN has no entry there. The
                // LEFT OUTER JOINs keep the row and give NULL descriptions for values missing from
                // their lookup table. WT_PRO, SCARTO and PARTITA come back as stored.
                SqlCeCommand command = new SqlCeCommand("SELECT	SPEC.NAME,PRES.DENOM AS PRESENTAZIONE, FRES.DENOM AS FRESCHEZZA, CONS.DENOM AS CONSERVAZIONE, IMB.DENOM  AS IMBALLAGGIO, PRO.CF, PRO.NN,PRO.AW, PRO.WT_PRO, PRO.PR, PRO.FF, PRO.PS, PRO.TY,PRO.SCARTO,PRO.PARTITA FROM MV2JLSPE_PRO AS PRO LEFT OUTER JOIN MV2J_FF_ AS FRES ON PRO.FF = FRES.CODE LEFT OUTER JOIN MV2J_PS_ AS CONS ON PRO.PS = CONS.CODE INNER JOIN MV2JSPEC AS SPEC ON PRO.SN = SPEC.CODE LEFT OUTER JOIN MV2J_PR_ AS PRES ON PRO.PR = PRES.CODE LEFT OUTER JOIN MV2J_TY_ AS IMB ON PRO.TY = IMB.CODE WHERE (PRO.PROGR = @PROGR) AND (PRO.SN = @SN) AND (PRO.PROGR_SN = @PROGR_SN)", connection);
                // All three keys are bound as strings with the @ prefix used in the text.
                command.Parameters.AddWithValue("@SN", sn);
                command.Parameters.AddWithValue("@PROGR", progr);
                command.Parameters.AddWithValue("@PROGR_SN", progrSn);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                connection.Open();
                adapter.SelectCommand = command;
                adapter.Fill(ds, "CARATTERISTICHESPECIE");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero delle caratteristiche della specie. Impossibile proseguire\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                connection.Close();
            }
            return ds;
        }
        /// <summary>
        /// * Verifica esistenza prodotto con stesse caratteristiche 
        /// </summary>
        /// <param name="progr"></param>
        /// <param name="sn"></param>
        /// <param name="pr"></param>
        /// <param name="ty"></param>
        /// <param name="ps"></param>
        /// <param name="ff"></param>
        /// <returns></returns>
        public DataSet selectSpecie(string progr, string sn, string pr, string ty, string ps, string ff)
        {
            // The overload takes pr, ty, ps and ff in that order. Binding below is by name, so the
            // order of the AddWithValue calls does not have to follow the signature.
            DataSet ds = new DataSet();
            SqlCeConnection connection = null;
            try
            {
                connection = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();
                // Uses the SELECTSPECIEPRE text with PROGR, SN, PR, TY, FF and PS bound. A
                // non-empty "CARATTERISTICHESPECIE" table means a row with those values already
                // exists.
                string query = sql.getSqlString(T_MV2JLSPE_PRO.SELECTSPECIEPRE);
                SqlCeCommand command = new SqlCeCommand(query, connection);
                command.Parameters.AddWithValue("@SN", sn);
                command.Parameters.AddWithValue("@PROGR", progr);
                command.Parameters.AddWithValue("@PR", pr);
                command.Parameters.AddWithValue("@TY", ty);
                command.Parameters.AddWithValue("@FF", ff);
                command.Parameters.AddWithValue("@PS", ps);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                connection.Open();
                adapter.SelectCommand = command;
                adapter.Fill(ds, "CARATTERISTICHESPECIE");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero delle caratteristiche della specie. Impossibile proseguire\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                connection.Close();
            }
            return ds;
        }
        /// <summary>
        /// * Ottiene il progrsivo se il tonno che si sta inserendo è identico al precedente solo come peso
        /// </summary>
        /// <param name="progr"></param>
        /// <param name="sn"></param>
        /// <param name="pr"></param>
        /// <param name="ty"></param>
        /// <param name="ps"></param>
        /// <param name="ff"></param>
        /// <param name="fa"></param>
        /// <param name="sa"></param>
        /// <param name="id"></param>
        /// <param name="sd"></param>
        /// <param name="ui"></param>
        /// <param name="ge"></param>
        /// <param name="flag_sottotaglia"></param>
        /// <param name="ez"></param>
        /// <returns></returns>
        public string progrPresentazione(string progr, string sn, string pr, string ty, string ps, string ff, string fa, string sa, string id, string sd, string ui, string ge, string flag_sottotaglia, string ez)
        {
            // Stays empty unless a matching row is found, so an empty return means either no match
            // or an error that was already shown.
            string _progrSn = "";
            DataSet ds = new DataSet();
            // Opened inside the try, so a failure to open is shown rather than thrown, and the
            // finally block closes the connection on every path.
            SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
            try
            {
                connection.Open();
                // The fixed part pairs each MV2JLSPE row with its MV2JLSPE_PRO row through PROGR,
                // IR, SN and PROGR_SN. It always requires equal PR, PROGR, SN, GE,
                // FLAG_SOTTOTAGLIA and EZ. WT_PRO, NN and AW are not compared, so a new entry that
                // differs from a stored one only in those values matches it.
                string query = "SELECT P.PROGR_SN "
                    + " FROM MV2JLSPE L,MV2JLSPE_PRO P "
                    + " WHERE L.PROGR=P.PROGR "
                    + " AND L.IR=P.IR "
                    + " AND L.SN=P.SN "
                    + " AND L.PROGR_SN=P.PROGR_SN "
                    + " AND P.PR=@PR "
                    + " AND L.PROGR=@PROGR "
                    + " AND L.SN=@SN "
                    + " AND L.GE=@GE "
                    + " AND L.FLAG_SOTTOTAGLIA=@FLAG_SOTTOTAGLIA "
                    + " AND L.EZ=@EZ ";
                // Each optional filter is added only when its argument is neither null nor empty,
                // so an omitted value accepts any stored value. Example: ff "A" with ty "" adds
                // only P.FF=@FF, and rows with any TY still match.
                if (fa != null && !fa.Equals(""))
                {
                    query = query + " AND L.FA=@FA";
                }
                if (ff != null && !ff.Equals(""))
                {
                    query = query + " AND P.FF=@FF";
                }
                if (ty != null && !ty.Equals(""))
                {
                    query = query + " AND P.TY=@TY";
                }
                if (ps != null && !ps.Equals(""))
                {
                    query = query + " AND P.PS=@PS";
                }
                if (sa != null && !sa.Equals(""))
                {
                    query = query + " AND L.SA=@SA";
                }
                if (id != null && !id.Equals(""))
                {
                    query = query + " AND L.ID=@ID";
                }
                if (sd != null && !sd.Equals(""))
                {
                    query = query + " AND L.SD=@SD";
                }
                if (ui != null && !ui.Equals(""))
                {
                    query = query + " AND L.UI=@UI";
                }
                if (ez != null && !ez.Equals(""))
                {
                    query = query + " AND L.EZ=@EZ";
                }

                // The text and the bound parameters must stay in step. A filter added to the text
                // without a bound value for its @ name makes the command fail when it runs, and
                // that error is only shown.
                SqlCeCommand command = new SqlCeCommand(query, connection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                command.Parameters.AddWithValue("@SN", sn);
                command.Parameters.AddWithValue("@FA", fa);
                command.Parameters.AddWithValue("@PR", pr);
                command.Parameters.AddWithValue("@PROGR", progr);
                command.Parameters.AddWithValue("@GE", ge);
                command.Parameters.AddWithValue("@FLAG_SOTTOTAGLIA", flag_sottotaglia);
                command.Parameters.AddWithValue("@EZ", ez);
                // These tests repeat the ones used to build the text, so an optional parameter is
                // bound exactly when its filter is present.
                if (ff != null && !ff.Equals("")) command.Parameters.AddWithValue("@FF", ff);
                if (ty != null && !ty.Equals("")) command.Parameters.AddWithValue("@TY", ty);
                if (ps != null && !ps.Equals("")) command.Parameters.AddWithValue("@PS", ps);
                if (sa != null && !sa.Equals("")) command.Parameters.AddWithValue("@SA", sa);
                if (id != null && !id.Equals("")) command.Parameters.AddWithValue("@ID", id);
                if (sd != null && !sd.Equals("")) command.Parameters.AddWithValue("@SD", sd);
                if (ui != null && !ui.Equals("")) command.Parameters.AddWithValue("@UI", ui);
                da.SelectCommand = command;
                da.Fill(ds, "COUNT");
                // Only the first filled row is used. The early return still runs the finally
                // block, so the connection is closed on this path as well.
                if (ds.Tables[0] != null && ds.Tables[0].Rows.Count != 0)
                {
                    _progrSn = ds.Tables[0].Rows[0]["PROGR_SN"].ToString();
                    return _progrSn;
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                connection.Close();
            }
            // Reached when no row matched or after an exception was shown, and returns the empty
            // string.
            return _progrSn;
        }
        /// <summary>
        /// * Ottiene il progr_sn con scarto
        /// </summary>
        /// <param name="progr"></param>
        /// <param name="sn"></param>
        /// <returns></returns>
        public string progrPresentazioneCheck(string progr, string sn, string ge)
        {
            // Looks for a row of the given PROGR, SN and GE whose MV2JLSPE_PRO.SCARTO is the text
            // '1'. It uses the same MV2JLSPE join as progrPresentazione but no value filters, and
            // returns its PROGR_SN or "" when there is none.
            string _progrSn = "";
            DataSet ds = new DataSet();
            SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
            try
            {
                connection.Open();
                string query = "SELECT P.PROGR_SN "
                    + " FROM MV2JLSPE L,MV2JLSPE_PRO P "
                    + " WHERE L.PROGR=P.PROGR "
                    + " AND L.IR=P.IR "
                    + " AND L.SN=P.SN "
                    + " AND L.PROGR_SN=P.PROGR_SN "
                     + " AND L.PROGR=@PROGR "
                    + " AND L.SN=@SN "
                    + " AND L.GE=@GE "
                    + " AND P.SCARTO='1' ";
                // Only three parameters are bound, matching the three @ names in the fixed text.
                SqlCeCommand command = new SqlCeCommand(query, connection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                command.Parameters.AddWithValue("@SN", sn);
                command.Parameters.AddWithValue("@PROGR", progr);
                command.Parameters.AddWithValue("@GE", ge);
                da.SelectCommand = command;
                da.Fill(ds, "COUNT");
                // As in progrPresentazione, only the first row counts, and finally still closes
                // the connection after the early return.
                if (ds.Tables[0] != null && ds.Tables[0].Rows.Count != 0)
                {
                    _progrSn = ds.Tables[0].Rows[0]["PROGR_SN"].ToString();
                    return _progrSn;
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                connection.Close();
            }
            return _progrSn;
        }
        /// <summary>
        /// * Inserisce presentazione
        /// </summary>
        /// <param name="IR"></param>
        /// <param name="PROGR"></param>
        /// <param name="FF"></param>
        /// <param name="PS"></param>
        /// <param name="PR"></param>
        /// <param name="TY"></param>
        /// <param name="NN"></param>
        /// <param name="AW"></param>
        /// <param name="CF"></param>
        /// <param name="SN"></param>
        /// <param name="WT_PRO"></param>
        public void insert(string IR, int PROGR, string FF, string PS, string PR, string TY, int NN, int AW, float CF, string SN, float WT_PRO)
        {
            try
            {
                // Each call opens a fresh connection and runs the INSERT text once. No PROGR_SN,
                // PARTITA or SCARTO value is passed here, unlike inserisciPresentazioneSbarco.
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();
                string query = sql.getSqlString(T_MV2JLSPE_PRO.INSERT);
                SqlCeCommand command = new SqlCeCommand(query, connection);
                command.Parameters.AddWithValue("@IR", IR);
                command.Parameters.AddWithValue("@PROGR", PROGR);
                command.Parameters.AddWithValue("@FF", FF);
                command.Parameters.AddWithValue("@PS", PS);
                command.Parameters.AddWithValue("@PR", PR);
                command.Parameters.AddWithValue("@TY", TY);
                command.Parameters.AddWithValue("@NN", NN);
                command.Parameters.AddWithValue("@AW", AW);
                command.Parameters.AddWithValue("@CF", CF);
                command.Parameters.AddWithValue("@SN", SN);
                command.Parameters.AddWithValue("@WT_PRO", WT_PRO);
                connection.Open();
                command.ExecuteNonQuery();
                connection.Close();
            }
            catch (SqlCeException ex)
            {
                // NativeError 25016 (a duplicate value in a unique index) is the only value treated
                // as an already existing presentation.
                int HR = ex.NativeError;
                if (HR == 25016)
                {
                    // A throw from inside a catch clause is not caught by the catch (Exception)
                    // clause below, so this message reaches the caller instead of a warning box.
                    // Any other SqlCeException is only shown, and the method returns normally.
                    throw new Exception("Presentazione già esistente per la specie richiesta, impossibile proseguire.");
                }
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// * Elimina presentazione
        /// </summary>
        /// <param name="progr"></param>
        /// <param name="codiceSpecie"></param>
        /// <param name="codicePresentazione"></param>
        /// <param name="codiceFreschezza"></param>
        /// <param name="codiceConservazione"></param>
        /// <param name="codiceImballaggio"></param>
        public void delete(int progr, string codiceSpecie, string codicePresentazione, string codiceFreschezza, string codiceConservazione, string codiceImballaggio)
        {
            SqlCeConnection connection = new SqlCeConnection();
            try
            {
                SqlCeConnectionStringBuilder builder = new SqlCeConnectionStringBuilder();
                builder.DataSource = App.GB.connstr;
                connection = new SqlCeConnection();
                connection.ConnectionString = App.GB.connstr;
                sqlString sql = new sqlString();
                // Runs the DELETE text with PROGR, SN, PR, FF, PS and TY bound from the six
                // arguments. The parameter names here carry no @ prefix.
                string query = sql.getSqlString(T_MV2JLSPE_PRO.DELETE);
                SqlCeCommand command = new SqlCeCommand(query, connection);
                command.Parameters.AddWithValue("PROGR", progr);
                command.Parameters.AddWithValue("SN", codiceSpecie);
                command.Parameters.AddWithValue("PR", codicePresentazione);
                command.Parameters.AddWithValue("FF", codiceFreschezza);
                command.Parameters.AddWithValue("PS", codiceConservazione);
                command.Parameters.AddWithValue("TY", codiceImballaggio);
                connection.Open();
                // The affected-row count from ExecuteNonQuery is dropped, so a call that matched
                // nothing looks the same to the caller as one that deleted rows.
                command.ExecuteNonQuery();
                connection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// * Cancellazione dei prodotti della specie
        /// </summary>
        /// <param name="progr"></param>
        /// <param name="codiceSpecie"></param>
        public void deleteBySpecie(int progr, string codiceSpecie)
        {
            SqlCeConnection connection = new SqlCeConnection();
            try
            {
                SqlCeConnectionStringBuilder builder = new SqlCeConnectionStringBuilder();
                builder.DataSource = App.GB.connstr;
                connection = new SqlCeConnection();
                connection.ConnectionString = App.GB.connstr;
                sqlString sql = new sqlString();
                // Runs the DELETEBYPROGR text with only PROGR and SN bound, so the rows affected
                // are chosen by those two values plus whatever the stored text adds.
                string query = sql.getSqlString(T_MV2JLSPE_PRO.DELETEBYPROGR);
                SqlCeCommand command = new SqlCeCommand(query, connection);
                command.Parameters.AddWithValue("PROGR", progr);
                command.Parameters.AddWithValue("SN", codiceSpecie);
                connection.Open();
                command.ExecuteNonQuery();
                connection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// * Conto numero righe: verifica se specie può essere cancellata dal popup
        /// </summary>
        /// <param name="progr"></param>
        /// <param name="codiceSpecie"></param>
        /// <returns></returns>
        public DataSet count(int progr, string codiceSpecie)
        {
            DataSet ds = new DataSet();
            SqlCeConnection connection = new SqlCeConnection();
            try
            {
                SqlCeConnectionStringBuilder builder = new SqlCeConnectionStringBuilder();
                builder.DataSource = App.GB.connstr;
                connection = new SqlCeConnection();
                connection.ConnectionString = App.GB.connstr;
                sqlString sql = new sqlString();
                // The rows returned depend on the COUNT text. They come back in a table named
                // "MV2JLSPE_PRO", or the DataSet comes back possibly without it after a shown
                // error.
                string query = sql.getSqlString(T_MV2JLSPE_PRO.COUNT);
                SqlCeCommand command = new SqlCeCommand(query, connection);
                command.Parameters.AddWithValue("PROGR", progr);
                command.Parameters.AddWithValue("SN", codiceSpecie);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                connection.Open();
                adapter.SelectCommand = command;
                adapter.Fill(ds, "MV2JLSPE_PRO");
                connection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return ds;
        }
        /// <summary>
        /// * Passata la presentazione restituisce la stringa
        /// </summary>
        /// <param name="progr"></param>
        /// <param name="progrSn"></param>
        /// <returns></returns>
        public string restituisceMessaggio(string progr, string progrSn)
        {
            // Starts empty, so a PROGR and PROGR_SN pair with no rows yields "" rather than null.
            string _messaggio = "";
            DataSet ds = new DataSet();
            SqlCeConnection connection = null;
            try
            {
                connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                // All columns are selected, but only nine are read below, by name.
                SqlCeCommand command = new SqlCeCommand("SELECT * FROM  MV2JLSPE_PRO WHERE PROGR_SN=@PROGR_SN AND PROGR=@PROGR", connection);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                command.Parameters.AddWithValue("@PROGR_SN", progrSn);
                command.Parameters.AddWithValue("@PROGR", progr);
                adapter.SelectCommand = command;
                adapter.Fill(ds, "CARATTERISTICHESPECIE");
                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                {
                    // Each row adds one <EBA>...</EBA> block holding FF, PS, PR, TY, NN, AW, CF,
                    // SCARTO and PARTITA, each followed by ';'. Example: FF "A", PS "B", PR "C",
                    // TY "D", NN 2, AW 10, CF 3, SCARTO "1" and PARTITA "P" give
                    // "<EBA>A;B;C;D;2;10;3;1;P;</EBA>". A NULL column becomes an empty field,
                    // because DBNull.ToString returns "". Non-integer values are formatted under
                    // the current culture.
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        _messaggio = _messaggio + "<EBA>";
                        _messaggio = _messaggio + ds.Tables[0].Rows[i]["FF"].ToString() + ";";
                        _messaggio = _messaggio + ds.Tables[0].Rows[i]["PS"].ToString() + ";";
                        _messaggio = _messaggio + ds.Tables[0].Rows[i]["PR"].ToString() + ";";
                        _messaggio = _messaggio + ds.Tables[0].Rows[i]["TY"].ToString() + ";";
                        _messaggio = _messaggio + ds.Tables[0].Rows[i]["NN"].ToString() + ";";
                        _messaggio = _messaggio + ds.Tables[0].Rows[i]["AW"].ToString() + ";";
                        _messaggio = _messaggio + ds.Tables[0].Rows[i]["CF"].ToString() + ";";
                        _messaggio = _messaggio + ds.Tables[0].Rows[i]["SCARTO"].ToString() + ";";
                        _messaggio = _messaggio + ds.Tables[0].Rows[i]["PARTITA"].ToString() + ";";
                        _messaggio = _messaggio + "</EBA>";

                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike most methods here, the error is logged and passed on, so the caller must
                // handle it. The finally block closes the connection while the exception unwinds.
                Log.LogWrite(ex.Message, Log.logType.error);
                throw ex;
            }
            finally
            {
                connection.Close();
            }
            return _messaggio;
        }
        /// <summary>
        /// * Passata la presentazione restituisce se è uno scarto
        /// </summary>
        /// <param name="progr"></param>
        /// <param name="progrSn"></param>
        /// <returns></returns>
        public bool restituisceSeScarto(string progr, string progrSn)
        {
            // Becomes true when any row of the PROGR and PROGR_SN pair has SCARTO equal to the
            // text "1". A NULL SCARTO turns into "", and any other value leaves the result false.
            bool _messaggio = false;
            DataSet ds = new DataSet();
            SqlCeConnection connection = null;
            try
            {
                connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                SqlCeCommand command = new SqlCeCommand("SELECT * FROM  MV2JLSPE_PRO WHERE PROGR_SN=@PROGR_SN AND PROGR=@PROGR", connection);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                command.Parameters.AddWithValue("@PROGR_SN", progrSn);
                command.Parameters.AddWithValue("@PROGR", progr);
                adapter.SelectCommand = command;
                adapter.Fill(ds, "CARATTERISTICHESPECIE");
                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                {
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        // The loop keeps scanning after a match, but once set to true the flag is
                        // never reset.
                        if (ds.Tables[0].Rows[i]["SCARTO"].ToString() == "1") _messaggio = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error);
                throw ex;
            }
            finally
            {
                connection.Close();
            }
            return _messaggio;
        }
        /// <summary>
        /// * Update della presentazione
        /// </summary>
        /// <param name="PROGR"></param>
        /// <param name="FF"></param>
        /// <param name="PS"></param>
        /// <param name="PR"></param>
        /// <param name="TY"></param>
        /// <param name="NN"></param>
        /// <param name="AW"></param>
        /// <param name="CF"></param>
        /// <param name="SN"></param>
        /// <param name="WT_PRO"></param>
        public void update(int PROGR, string FF, string PS, string PR, string TY, int NN, float AW, float CF, string SN, float WT_PRO)
        {
            try
            {
                // Runs the UPDATE text with ten bound values. Here AW is a float, while insert
                // takes it as an int.
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();
                string query = sql.getSqlString(T_MV2JLSPE_PRO.UPDATE);

                SqlCeCommand command = new SqlCeCommand(query, connection);
                command.Parameters.AddWithValue("@PROGR", PROGR);
                command.Parameters.AddWithValue("@FF", FF);
                command.Parameters.AddWithValue("@PS", PS);
                command.Parameters.AddWithValue("@PR", PR);
                command.Parameters.AddWithValue("@TY", TY);
                command.Parameters.AddWithValue("@NN", NN);
                command.Parameters.AddWithValue("@AW", AW);
                command.Parameters.AddWithValue("@SN", SN);
                command.Parameters.AddWithValue("@CF", CF);
                command.Parameters.AddWithValue("@WT_PRO", WT_PRO);
                connection.Open();
                command.ExecuteNonQuery();
                connection.Close();
            }
            catch (Exception ex)
            {
                // Any failure, including opening the connection, is turned into a new Exception
                // with the original message appended. No warning box is shown here, so the caller
                // must catch it.
                throw new Exception("Errore durante l'aggiornamento della specie. Err: " + ex.Message);
            }
        }

        /// <summary>
        /// Inserts one row with an explicit PROGR_SN, PARTITA and SCARTO through the INSERISCI
        /// text. It then records the partita through DL_MV2J_ETI.insertPartita, using values parsed
        /// from that partita.
        /// </summary>
        public void inserisciPresentazioneSbarco(string IR, int PROGR, string PROGR_SN, string FF, string PS, string PR, string TY, int NN, decimal AW, float CF, string SN, decimal WT_PRO, string partita, string partner, string scarto)
        {
            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();
                string query = sql.getSqlString(T_MV2JLSPE_PRO.INSERISCI);
                SqlCeCommand command = new SqlCeCommand(query, connection);
                command.Parameters.AddWithValue("@IR", IR);
                command.Parameters.AddWithValue("@PROGR", PROGR);
                command.Parameters.AddWithValue("@PROGR_SN", PROGR_SN);
                command.Parameters.AddWithValue("@FF", FF);
                command.Parameters.AddWithValue("@PS", PS);
                command.Parameters.AddWithValue("@PR", PR);
                command.Parameters.AddWithValue("@TY", TY);
                command.Parameters.AddWithValue("@NN", NN);
                command.Parameters.AddWithValue("@AW", AW);
                command.Parameters.AddWithValue("@CF", CF);
                command.Parameters.AddWithValue("@SN", SN);
                command.Parameters.AddWithValue("@WT_PRO", WT_PRO);
                command.Parameters.AddWithValue("@PARTITA", partita);
                // A null scarto is bound as DBNull with type NVarChar, so the column receives
                // NULL. AddWithValue is used only for a non-null value.
                if (scarto == null) command.Parameters.Add("@SCARTO", SqlDbType.NVarChar).Value = DBNull.Value; else command.Parameters.AddWithValue("@SCARTO", scarto);
                // partita must have at least three '/'-separated parts, with an integer in the
                // third. Example: "X/1.2/3" gives anno 3 and data "1/2". Parsing runs before the
                // connection opens, so a malformed or null partita raises an exception that the
                // last catch shows, and no row is inserted.
                string[] arr = partita.Split('/');
                int anno;
                string data = "";
                anno = Convert.ToInt32(arr[2]);
                data = arr[1].Replace('.', '/');
                connection.Open();
                command.ExecuteNonQuery();
                connection.Close();
                // Runs only after ExecuteNonQuery has succeeded, and no transaction spans both
                // writes. If insertPartita throws, the row inserted above stays, and the exception
                // goes to the catch clause that matches its type.
                new DL_MV2J_ETI().insertPartita(IR, data, anno, partita);
            }
            catch (SqlCeException ex)
            {
                int HR = ex.NativeError;
                if (HR == 25016)
                {
                    throw new Exception("Presentazione già esistente per la specie richiesta, impossibile proseguire.");
                }
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Inserts a row whose SCARTO is the literal '1', with empty strings for FF, PS, PR and TY.
        /// NN, AW, CF and PARTITA are not in the column list, so they take whatever the table gives
        /// omitted columns. restituisceSeScarto reports such a row as true.
        /// </summary>
        public void inserisciPresentazioneSbarcoCheck(string IR, int PROGR, string PROGR_SN, string SN, float WT_PRO)
        {
            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();
                string query = "INSERT into  MV2JLSPE_PRO (IR,PROGR,FF,PS,PR,TY,PROGR_SN,SN,WT_PRO,SCARTO)"
                    + "values(@IR,@PROGR,@FF,@PS,@PR,@TY,@PROGR_SN,@SN,@WT_PRO,'1')";
                SqlCeCommand command = new SqlCeCommand(query, connection);
                command.Parameters.AddWithValue("@IR", IR);
                command.Parameters.AddWithValue("@PROGR", PROGR);
                // Empty strings, not NULL, are stored in these four columns.
                command.Parameters.AddWithValue("@FF", "");
                command.Parameters.AddWithValue("@PS", "");
                command.Parameters.AddWithValue("@PR", "");
                command.Parameters.AddWithValue("@TY", "");
                command.Parameters.AddWithValue("@PROGR_SN", PROGR_SN);
                command.Parameters.AddWithValue("@SN", SN);
                command.Parameters.AddWithValue("@WT_PRO", WT_PRO);
                connection.Open();
                command.ExecuteNonQuery();
                connection.Close();
            }
            catch (SqlCeException ex)
            {
                int HR = ex.NativeError;
                if (HR == 25016)
                {
                    // As in insert, this exception bypasses the general catch below and reaches
                    // the caller. Other database errors are only shown.
                    throw new Exception("Presentazione già esistente per la specie richiesta, impossibile proseguire.");
                }
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Runs the AGGIORNA text with PROGR and PROGR_SN bound alongside the new values for the
        /// row.
        /// </summary>
        public void aggiornaPresentazioneSbarco(int PROGR, string PROGR_SN, string FF, string PS, string PR, string TY, int NN, float AW, float CF, string SN, float WT_PRO, string scarto)
        {
            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();
                string query = sql.getSqlString(T_MV2JLSPE_PRO.AGGIORNA);

                SqlCeCommand command = new SqlCeCommand(query, connection);
                command.Parameters.AddWithValue("@PROGR", PROGR);
                command.Parameters.AddWithValue("@PROGR_SN", PROGR_SN);
                // A null FF, PS, PR or TY, and a null scarto further down, is bound as a typed
                // DBNull, so NULL is written. An empty string is passed through as an empty
                // string.
                if (FF == null) command.Parameters.Add("@FF", SqlDbType.NVarChar).Value = DBNull.Value; else command.Parameters.AddWithValue("@FF", FF);
                if (PS == null) command.Parameters.Add("@PS", SqlDbType.NVarChar).Value = DBNull.Value; else command.Parameters.AddWithValue("@PS", PS);
                if (PR == null) command.Parameters.Add("@PR", SqlDbType.NVarChar).Value = DBNull.Value; else command.Parameters.AddWithValue("@PR", PR);
                if (TY == null) command.Parameters.Add("@TY", SqlDbType.NVarChar).Value = DBNull.Value; else command.Parameters.AddWithValue("@TY", TY);
                command.Parameters.AddWithValue("@NN", NN);
                command.Parameters.AddWithValue("@AW", AW);
                command.Parameters.AddWithValue("@SN", SN);
                command.Parameters.AddWithValue("@CF", CF);
                command.Parameters.AddWithValue("@WT_PRO", WT_PRO);
                if (scarto == null) command.Parameters.Add("@SCARTO", SqlDbType.NVarChar).Value = DBNull.Value; else command.Parameters.AddWithValue("@SCARTO", scarto);

                connection.Open();
                command.ExecuteNonQuery();
                connection.Close();
            }
            catch (Exception ex)
            {
                // Errors are wrapped and thrown as in update, with a slightly different message,
                // so no box is shown here.
                throw new Exception("Errore durante l'aggiornamento della specie: " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes the rows with the given PROGR, SN and PROGR_SN using inline SQL. A failure is
        /// shown, not thrown, so callers cannot tell from the call whether anything was removed.
        /// </summary>
        public void cancellaPresentazioneSbarco(int progr, string codiceSpecie, string PROGR_SN)
        {
            try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand command = new SqlCeCommand("DELETE FROM MV2JLSPE_PRO WHERE       PROGR = @PROGR AND SN = @SN AND PROGR_SN = @PROGR_SN", connection);

                command.Parameters.AddWithValue("PROGR", progr);
                command.Parameters.AddWithValue("SN", codiceSpecie);
                command.Parameters.AddWithValue("PROGR_SN", PROGR_SN);
                connection.Open();
                command.ExecuteNonQuery();
                connection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore durante la cancellazione della presentazione della specie sbarcata: " + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Selezione delle specie senza tonno rosso per la pagina consultazione
        /// </summary>
        /// <param name="progr"></param>
        /// <returns></returns>
        public DataSet selectSpecieSenzaTonnoRosso(int progr)
        {
            DataSet ds = new DataSet();
            SqlCeConnection connection = new SqlCeConnection();
            try
            {
                connection = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();
                // Same flow as select, using the SELECTCONSULTAZIONETONNO text. The result table
                // is again named "MV2JLSPE".
                string query = sql.getSqlString(T_MV2JLSPE_PRO.SELECTCONSULTAZIONETONNO);
                SqlCeCommand command = new SqlCeCommand(query, connection);
                command.Parameters.AddWithValue("PROGR", progr);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                connection.Open();
                adapter.SelectCommand = command;
                adapter.Fill(ds, "MV2JLSPE");
                connection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return ds;
        }

        /// <summary>
        /// Returns the PARTITA of the first row whose PROGR_SN equals progrSn, with no PROGR
        /// filter. It returns "" when there is no row, when the value is NULL, or after a shown
        /// error.
        /// </summary>
        public string selectPartita(int progrSn)
        {
            DataSet dataset = new DataSet();
            string npesca = "";
            SqlCeConnection connection = null;
            try
            {
                connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                string query = "select partita from mv2jlspe_pro WHERE progr_sn=@progr_sn";
                SqlCeCommand command = new SqlCeCommand(query, connection);
                command.Parameters.AddWithValue("progr_sn", progrSn);
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                adapter.SelectCommand = command;
                adapter.Fill(dataset, "lspepro");
                // The table is looked up by the same name passed to Fill just above.
                DataTable tabella = dataset.Tables["lspepro"];
                // The DBNull test keeps a NULL PARTITA from reaching ToString, leaving npesca as
                // "".
                if (tabella.Rows.Count != 0 && tabella.Rows[0][0] != DBNull.Value)
                {
                    npesca = tabella.Rows[0][0].ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                // The null check covers a failure in the SqlCeConnection constructor, before
                // connection was assigned.
                if (connection != null) connection.Close();
            }
            return npesca;
        }

        /// <summary>
        /// Same lookup as selectPartita, keyed by a string: the value passed as progr is compared
        /// with PROGR_SN. Without the DBNull test, a NULL PARTITA still becomes "" through
        /// ToString. On error a warning is shown and "" is returned.
        /// </summary>
        public string recuperaPartitaDb (string progr)
        {
            DataSet dataset = new DataSet();
            string npesca = "";
            SqlCeConnection connection = null;
            try
            {
                connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                SqlCeCommand command = new SqlCeCommand("SELECT PARTITA FROM mv2jlspe_pro WHERE PROGR_SN = @CODE2", connection);
                command.Parameters.AddWithValue("@CODE2", progr);
                command.ExecuteNonQuery();
                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                adapter.SelectCommand = command;
                // The rows read below come from this Fill into a table named "PROGR".
                adapter.Fill(dataset, "PROGR");
                DataTable tabella = dataset.Tables["PROGR"];
                // Only the first row's first column, PARTITA, is used when several rows share the
                // PROGR_SN.
                if(tabella.Rows.Count!=0)
                {
                    npesca = tabella.Rows[0][0].ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                if (connection != null) connection.Close();
            }
            return npesca;
        }

    }
}
