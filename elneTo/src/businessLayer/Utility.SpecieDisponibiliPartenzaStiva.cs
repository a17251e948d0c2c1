/*
 * Reads and writes per-species catch quantities in the local SQL Server Compact database, choosing
 * between a bluefin-tuna path and a general path by a string flag. The public specieDisponibili*
 * methods dispatch on that flag: "1" goes to the tuna routines, which rebuild the available
 * quantity from a base departure record plus later movements, and any other value goes to the Pri
 * routines. The insert and update methods each write one species row, turning absent inputs into
 * database nulls or placeholders and numeric strings into decimals. Every method opens its own
 * connection from App.GB.connstr and shows any exception in a warning box instead of passing it
 * on, so callers get an empty DataSet, a default date or no write.
 */
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using log4net;
using log4net.Core;
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;

namespace elneTo.businessLayer
{
    partial class Utility
    {
        /// <summary>
        /// Returns the tuna quantity available for departure. The penultimate departure PROGR from
        /// DL_MV2J_DEP sets both the base rows and the date from which later movements count. When
        /// there is no such PROGR, the query is skipped and the empty DataSet still goes through
        /// formattaDisponibiliTonnoRosso.
        /// </summary>
        private static DataSet specieDisponibiliPartenzaTonnoRosso(String data, String tonnoRosso)
        {
            DataSet ds = new DataSet();
            String progr = "";
            String dataPenultimaDep = "";
            SqlCeConnection cn = null;
            try
            {
                DL_MV2J_DEP dl = new DL_MV2J_DEP();
                // The whole query is keyed on this PROGR. An empty value leaves ds with no tables.
                progr = dl.selectProgrPenultimaDep(tonnoRosso);
                cn = new SqlCeConnection(App.GB.connstr);

                if (!Utility_di_validazione.isEmpty(progr))
                {
                    // The cut-off date comes from the first column of the last row returned for
                    // that PROGR. With no rows, dataPenultimaDep stays an empty string and is
                    // still bound to @DATA.
                    DataTable table = dl.selectConditionProgr(progr, tonnoRosso).Tables[App.GB.tabellaPartenza];
                    if (table.Rows.Count != 0)
                    {
                        object[] record = (object[])table.Rows[table.Rows.Count - 1].ItemArray;
                        dataPenultimaDep = getDataFormattata(record[0].ToString());
                    }

                    // Each UNION ALL branch yields signed per-species rows. DEP rows of the base
                    // PROGR and incoming FAR, TRA_P and TRAS_P rows tied to App.GB.ir add, while
                    // TRA_N, TRAS_N, DIS and LAN rows are negated. Movements count only when DA_TI
                    // is on or after @DATA, which is parsed with style 103 as day/month/year. The
                    // outer levels sum per species and source, then per species, and keep only
                    // 'BFT' with a positive weight total. For example, DEP 500, FAR 100, TRA_N
                    // -150 and LAN -200 give TOTALE 250 and one row, but LAN -450 gives 0 and no
                    // row.
                    SqlCeCommand QUERY = new SqlCeCommand("SELECT DEF.SN AS SN, DEF.NAME AS NAME , DEF.TOT  AS TOTALE, DEF.TOTNF AS TOTALENF , DEF.TOTNQ AS TOTALENQ, DEF.TOTNB AS TOTALENB, DEF.TOTS6 AS TOTALES6, DEF.TOTS8 AS TOTALES8 FROM ( SELECT A.SN, A.NAME, SUM(A.TOTALE) AS TOT, SUM(A.TOTALENF) AS TOTNF, SUM(A.TOTALENQ) AS TOTNQ, SUM(A.TOTALENB) AS TOTNB, SUM(A.TOTALES6) AS TOTS6, SUM(A.TOTALES8) AS TOTS8 FROM ( SELECT TOT.SN, SUM(TOT.WT ) as TOTALE, SUM(TOT.NF ) as TOTALENF, SUM(TOT.NQ ) as TOTALENQ, SUM(TOT.NB ) as TOTALENB, SUM(TOT.S6 ) as TOTALES6, SUM(TOT.S8 ) as TOTALES8, TOT.DENOM, MV2JSPEC.NAME FROM ( SELECT SN, WT,NF,NQ,NB,S6,S8, 'DEP' AS DENOM FROM MV2JDSPE WHERE (PROGR = @PROGR)" +
                        "UNION ALL SELECT SN, WT,NF,NQ,NB,S6,S8, 'FAR' AS DENOM FROM MV2JFJCI_SPE WHERE (PROGR IN (SELECT FAR.PROGR FROM MV2J_FAR AS FAR INNER JOIN MV2JFCVT AS CVT ON FAR.PROGR = CVT.PROGR WHERE (FAR.DA_TI >= CONVERT(DATETIME, @DATA, 103)) AND (CVT.IR_CVT = @IR) )) " +
                        "UNION ALL SELECT SN, WT,NF,NQ,NB,S6,S8, 'TRA_P' AS DENOM FROM MV2JTSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA WHERE (DA_TI >= CONVERT(DATETIME, @DATA, 103)) AND IRT = @IR)) " +
                        "UNION ALL SELECT SN, - SUM( WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'TRA_N' AS DENOM FROM MV2JTSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA WHERE DA_TI >= CONVERT(DATETIME, @DATA, 103) " +
                        "AND RF = @IR)) GROUP BY SN, NF, NQ, NB, S6, S8 " +
                        "UNION ALL SELECT SN, WT,NF,NQ,NB,S6,S8, 'TRAS_P' AS DENOM FROM MV2JRSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, @DATA, 103)) AND REC = @IR)) " +
                        "UNION ALL SELECT SN, - WT AS WT,-NF AS NF,-NQ AS NQ,-NB AS NB,-S6 AS S6,-S8 AS S8, 'TRAS_N' AS DENOM FROM MV2JRBTI_SPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, @DATA, 103) ))) " +
                        "UNION ALL SELECT SN, - WT AS WT,-NF AS NF,-NQ AS NQ,-NB AS NB,-S6 AS S6,-S8 AS S8, 'DIS' AS DENOM FROM MV2JSSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_DIS WHERE (DA_TI >= CONVERT(DATETIME, @DATA, 103)))) " +
                        "UNION ALL SELECT SN, - SUM( WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'LAN' AS DENOM FROM MV2JLSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_LAN WHERE (DA_TI >= CONVERT(DATETIME, @DATA, 103)))) GROUP BY SN, NF, NQ, NB, S6, S8)" +
                        "AS TOT, MV2JSPEC WHERE TOT.SN=MV2JSPEC.CODE GROUP BY TOT.SN, TOT.DENOM, MV2JSPEC.NAME) AS A GROUP BY A.SN, A.NAME) AS DEF WHERE DEF.TOT > 0 AND DEF.SN = 'BFT' "
                        , cn);
                    // The same @DATA and @IR values apply to every branch of the query that names
                    // them.
                    QUERY.Parameters.AddWithValue("@PROGR", progr);
                    QUERY.Parameters.AddWithValue("@DATA", dataPenultimaDep);
                    QUERY.Parameters.AddWithValue("@IR", App.GB.ir);
                    SqlCeDataAdapter da = new SqlCeDataAdapter();
                    cn.Open();
                    da.SelectCommand = QUERY;
                    // The result lands in the table named SPECIEDISPONIBILI of ds. It holds at
                    // most one row, since only SN 'BFT' passes the outer filter.
                    da.Fill(ds, "SPECIEDISPONIBILI");
                }  
            }
            catch (Exception ex)
            {
                // The error is shown rather than thrown. Execution continues to the return, so ds
                // may hold no table when it is formatted.
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                if (cn != null) cn.Close();
            }
            return formattaDisponibiliTonnoRosso(ds);
        }

        /// <summary>
        /// The flag must equal "1" exactly to select the tuna path. Any other string, including "0"
        /// or " 1", takes the general path. A null flag throws NullReferenceException here, outside
        /// any try, so it reaches the caller.
        /// </summary>
        public static DataSet specieDisponibili(String data, String flagTonnoRosso)
        {
            if (flagTonnoRosso.Equals("1"))
            {
                return specieDisponibiliTonnoRosso(data, flagTonnoRosso);
            }
            else
            {
                // Only the general result is passed through formattaSpecieDisponibili here. The
                // tuna branch returns specieDisponibiliTonnoRosso's DataSet as it comes.
                return formattaSpecieDisponibili(specieDisponibiliPri(data, flagTonnoRosso));        
            }
        }

        /// <summary>
        /// Same "1" dispatch without a date. Only the general result is passed through
        /// formattaSpecieDisponibiliSottoTaglia.
        /// </summary>
        public static DataSet specieDisponibiliSottoTaglia(String flagTonnoRosso)
        {
            if (flagTonnoRosso.Equals("1"))
            {
                return specieDisponibiliTonnoRossoSottoTaglia(flagTonnoRosso);
            }
            else
            {
                return formattaSpecieDisponibiliSottoTaglia(specieDisponibiliPriSottoTaglia(flagTonnoRosso));
            }
        }

        /// <summary>
        /// Unlike specieDisponibili, both branches here return their DataSet without a formatting
        /// step in this method.
        /// </summary>
        public static DataSet specieDisponibiliStiva(String data1, String data2, String flagTonnoRosso)
        {
            if (flagTonnoRosso.Equals("1"))
            {
                return specieDisponibiliTonnoRosso(data1, data2, flagTonnoRosso);
            }
            else
            {
                return specieDisponibiliPri(data1, data2, flagTonnoRosso);
            }
        }

        /// <summary>
        /// The tuna branch goes to specieDisponibiliPartenzaTonnoRosso above, which receives the
        /// flag as its tonnoRosso argument.
        /// </summary>
        public static DataSet specieDisponibiliPartenza(String data, String flagTonnoRosso)
        {
            if (flagTonnoRosso.Equals("1"))
            {
                return specieDisponibiliPartenzaTonnoRosso(data, flagTonnoRosso);
            }
            else
            {
                return specieDisponibiliPartenzaPri(data, flagTonnoRosso);
            }
        }

        /// <summary>
        /// Writes one row into tabella, which is placed into the SQL text as given, so it must name
        /// a table with all thirteen listed columns. Only NF treats an empty string as null. The
        /// other optional fields turn only null into DBNull, so an empty string reaches the
        /// provider as a string. WT and NQ pass through ConverteToDecimal, while the rest are bound
        /// as strings and left to the provider to convert.
        /// </summary>
        public static void insertSpecie(String IR, String PROGR, String SN, String WT, String NF, String WL, String FL, String NQ, String NB, String GE, String MM, String S6, String S8, String tabella)
        {
            try
            {
                // The connection opens only after every parameter is built and closes right after
                // ExecuteNonQuery. Errors end in the message box and the method returns normally,
                // so the caller cannot tell a failed insert from a successful one.
                SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);
                String sql = "INSERT INTO "+ tabella + " ([IR],[PROGR],[SN],[WT],[NF],[WL],[FL],[NQ],[NB],[GE],[MM],[S6],[S8]) VALUES (@IR, @PROGR, @SN, @WT, @NF, @WL, @FL, @NQ, @NB, @GE, @MM, @S6, @S8);";
                SqlCeCommand cmd = new SqlCeCommand(sql, cn);
                cmd.Parameters.AddWithValue("@IR", IR);
                cmd.Parameters.AddWithValue("@SN", SN);
                // WT has no null branch and always goes through ConverteToDecimal.
                cmd.Parameters.AddWithValue("@WT", ConverteToDecimal(WT));

                // For NF, both null and "" become a typed Int DBNull.
                if (NF == null || NF == "") {
                    cmd.Parameters.Add("@NF", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@NF", NF);
                }

                // WL, FL, NB, GE, MM, S6 and S8 follow the same pattern below: null becomes DBNull
                // and any other string is bound unchanged.
                if (WL == null) {
                    cmd.Parameters.Add("@WL", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@WL", WL);
                }

                if (FL == null) {
                    cmd.Parameters.Add("@FL", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@FL", FL);
                }

                if (NQ == null) {
                    cmd.Parameters.Add("@NQ", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    // NQ is converted to decimal like WT when present.
                    cmd.Parameters.AddWithValue("@NQ", ConverteToDecimal(NQ));
                }

                if (NB == null) {
                    cmd.Parameters.Add("@NB", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@NB", NB);
                }

                if (GE == null) {
                    cmd.Parameters.Add("@GE", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@GE", GE);
                }

                if (MM == null) {
                    cmd.Parameters.Add("@MM", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@MM", MM);
                }

                if (S6 == null) {
                    cmd.Parameters.Add("@S6", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@S6", S6);
                }

                if (S8 == null) {
                    cmd.Parameters.Add("@S8", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@S8", S8);
                }

                // PROGR must fit Convert.ToInt32, the Int32 range. Anything larger or
                // non-numeric throws, and the insert ends in the error box.
                cmd.Parameters.AddWithValue("@PROGR", System.Data.SqlDbType.Int).Value = Convert.ToInt32(PROGR);
                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Always inserts into MV2JDSPE, the table read by the DEP branch of the tuna queries, so a
        /// row added here counts toward availability for its PROGR. Beyond the insertSpecie
        /// columns, it stores the undersize flag, the FAO zone, the GSA area and the trip id.
        /// </summary>
        public static void insertSpeciePartenza(String IR, String PROGR, String SN, String WT, String NF, String WL, String FL, String NQ, String NB, String GE, String MM, String S6, String S8, Boolean flag_SottoTaglia, String zonaFAO, String zonaGSA, String idTrip)
        {
            try
            {
                SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);
                String sql = "INSERT INTO MV2JDSPE ([IR],[PROGR],[SN],[WT],[NF],[WL],[FL],[NQ],[NB],[GE],[MM],[S6],[S8],[FLAG_SOTTOTAGLIA],[ZONA_FAO], [AREA_GSA], [ID_TRIP])" +
                    " VALUES (@IR, @PROGR, @SN, @WT, @NF, @WL, @FL, @NQ, @NB, @GE, @MM, @S6, @S8, @FLAG_SOTTOTAGLIA, @zonaFao, @zonaGSA, @ID_TRIP);";
                SqlCeCommand cmd = new SqlCeCommand(sql, cn);
                cmd.Parameters.AddWithValue("@IR", IR);
                cmd.Parameters.AddWithValue("@SN", SN);
                cmd.Parameters.AddWithValue("@WT", ConverteToDecimal(WT));

                if (NF == null || NF == "") {
                    cmd.Parameters.Add("@NF", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@NF", NF);
                }

                if (WL == null) {
                    cmd.Parameters.Add("@WL", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@WL", WL);
                }

                if (FL == null) {
                    cmd.Parameters.Add("@FL", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@FL", FL);
                }

                if (NQ == null) {
                    cmd.Parameters.Add("@NQ", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@NQ", ConverteToDecimal(NQ));
                }

                if (NB == null) {
                    cmd.Parameters.Add("@NB", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@NB", NB);
                }

                if (GE == null) {
                    // A null GE is stored as a single space, not as DBNull as in insertSpecie.
                    cmd.Parameters.AddWithValue("@GE", " ");
                } else {
                    cmd.Parameters.AddWithValue("@GE", GE);
                }

                if (MM == null) {
                    cmd.Parameters.Add("@MM", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@MM", MM);
                }

                if (S6 == null) {
                    cmd.Parameters.Add("@S6", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@S6", S6);
                }

                if (S8 == null) {
                    cmd.Parameters.Add("@S8", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@S8", S8);
                }             

                // The boolean is stored as the string "1" or "0". updateSpeciePartenza builds its
                // match on the same encoding.
                if (flag_SottoTaglia) {
                    cmd.Parameters.AddWithValue("@FLAG_SOTTOTAGLIA", "1");
                } else {
                    cmd.Parameters.AddWithValue("@FLAG_SOTTOTAGLIA", "0");
                }

                cmd.Parameters.AddWithValue("@PROGR", System.Data.SqlDbType.Int).Value = Convert.ToInt32(PROGR);

                // A null or empty FAO zone is stored as a single space. A null or empty GSA area
                // becomes DBNull.
                if (String.IsNullOrEmpty(zonaFAO)) {
                    cmd.Parameters.AddWithValue("@zonaFao", " ");
                } else {
                    cmd.Parameters.AddWithValue("@zonaFao", zonaFAO);
                }

                if (String.IsNullOrEmpty(zonaGSA)) {
                    cmd.Parameters.Add("@zonaGSA", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@zonaGSA", zonaGSA);
                }

                // idTrip is bound as given, with no null branch.
                cmd.Parameters.AddWithValue("@ID_TRIP", idTrip);
                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Updates every row in tabella matching both PROGR and SN. If none match, nothing changes
        /// and no error is raised. WL, FL and MM are not touched, and tabella is inserted into the
        /// SQL text as in insertSpecie.
        /// </summary>
        public static void updateSpecie(String PROGR, String SN, String WT, String NF, String NQ, String NB, String S6, String S8, String GE, String tabella)
        {
            try
            {
                SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);
                String sql = "UPDATE " + tabella + " SET [WT] = @WT,  [NF] = @NF, [NQ] = @NQ, [NB] = @NB, [S6] = @S6, [S8] = @S8, [GE] = @GE WHERE [PROGR] = @PROGR AND [SN] = @SN;";
                SqlCeCommand cmd = new SqlCeCommand(sql, cn);
                cmd.Parameters.AddWithValue("@SN", SN);
                cmd.Parameters.AddWithValue("@WT", ConverteToDecimal(WT));

                if (NF == null || NF == "") {
                    cmd.Parameters.Add("@NF", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@NF", NF);
                }

                if (NQ == null) {
                    // A null NQ is typed Float here instead of Int as in the inserts. The stored
                    // value is DBNull either way.
                    cmd.Parameters.Add("@NQ", System.Data.SqlDbType.Float).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@NQ", ConverteToDecimal(NQ));
                }

                if (NB == null) {
                    cmd.Parameters.Add("@NB", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@NB", NB);
                }

                if (S6 == null) {
                    cmd.Parameters.Add("@S6", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@S6", S6);
                }

                if (S8 == null) {
                    cmd.Parameters.Add("@S8", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@S8", S8);
                }

                // GE has no null branch and is bound as given.
                cmd.Parameters.AddWithValue("@GE", GE);
                cmd.Parameters.AddWithValue("@PROGR", System.Data.SqlDbType.Int).Value = Convert.ToInt32(PROGR);
                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// FLAG_SOTTOTAGLIA appears in both SET and WHERE with the same parameter. So this only
        /// updates the row whose stored flag already matches and cannot move a row between the two
        /// flag values. For example, with flag_SottoTaglia true and only a "0" row stored for that
        /// PROGR and SN, no row changes.
        /// </summary>
        public static void updateSpeciePartenza(String PROGR, String SN, String WT, String NF, String NQ, String NB, String S6, String S8, String GE, Boolean flag_SottoTaglia, String zonaFAO, String zonaGSA, String idTrip)
        {
            try
            {
                SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);
                String sql = "UPDATE MV2JDSPE SET [WT] = @WT,  [NF] = @NF, [NQ] = @NQ, [NB] = @NB, [S6] = @S6, [S8] = @S8, [GE] = @GE, [FLAG_SOTTOTAGLIA] = @FLAG_SOTTOTAGLIA, [ZONA_FAO] = @ZONA_FAO, [AREA_GSA] = @ZONA_GSA, [ID_TRIP] = @ID_TRIP" +
                    " WHERE [PROGR] = @PROGR AND [SN] = @SN AND [FLAG_SOTTOTAGLIA] = @FLAG_SOTTOTAGLIA";

                SqlCeCommand cmd = new SqlCeCommand(sql, cn);
                cmd.Parameters.AddWithValue("@SN", SN);
                cmd.Parameters.AddWithValue("@WT", ConverteToDecimal(WT));

                if (NF == null || NF == "") {
                    cmd.Parameters.Add("@NF", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@NF", NF);
                }

                if (NQ == null) {
                    cmd.Parameters.Add("@NQ", System.Data.SqlDbType.Float).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@NQ", ConverteToDecimal(NQ));
                }

                if (NB == null) {
                    cmd.Parameters.Add("@NB", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@NB", NB);
                }

                if (S6 == null) {
                    cmd.Parameters.Add("@S6", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@S6", S6);
                }

                if (S8 == null) {
                    cmd.Parameters.Add("@S8", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@S8", S8);
                }

                // The same "1"/"0" encoding as insertSpeciePartenza is needed for the WHERE to
                // match rows it inserted.
                if (flag_SottoTaglia) {
                    cmd.Parameters.AddWithValue("@FLAG_SOTTOTAGLIA", "1");
                } else {
                    cmd.Parameters.AddWithValue("@FLAG_SOTTOTAGLIA", "0");
                }

                // An empty FAO zone is stored as DBNull here, while insertSpeciePartenza stores a
                // single space.
                if (String.IsNullOrEmpty(zonaFAO)) {
                    cmd.Parameters.Add("@ZONA_FAO", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@ZONA_FAO", zonaFAO);
                }

                if (String.IsNullOrEmpty(zonaGSA)) {
                    cmd.Parameters.Add("@ZONA_GSA", System.Data.SqlDbType.Int).Value = DBNull.Value;
                } else {
                    cmd.Parameters.AddWithValue("@ZONA_GSA", zonaGSA);
                }

                cmd.Parameters.AddWithValue("@GE", GE);
                cmd.Parameters.AddWithValue("@PROGR", System.Data.SqlDbType.Int).Value = Convert.ToInt32(PROGR);
                // ID_TRIP is overwritten with idTrip on every matched row.
                cmd.Parameters.AddWithValue("@ID_TRIP", idTrip);
                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Returns DA_TI of the first row whose PROGR matches in tabella. With no row, or on any
        /// error, it returns default(DateTime), which is midnight on 1 January of year 1. A null
        /// DA_TI makes the cast throw, which lands in the message box and also returns the default.
        /// </summary>
        public static DateTime selectData(string progr, string tabella)
        {
            DataSet ds = new DataSet();
            DateTime date = new DateTime();
            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);
                cn.Open();
                SqlCeCommand QUERY = new SqlCeCommand(
                    "SELECT DA_TI FROM " + tabella + " WHERE PROGR = @PROGR ", cn);
                QUERY.Parameters.AddWithValue("@PROGR", progr);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = QUERY;
                da.Fill(ds, "DATA");
                DataTable table = ds.Tables["DATA"];
                // Fill creates the DATA table even for an empty result, so the row count is what
                // decides whether a date is read.
                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                {
                    // Only the first row is used if several rows share the PROGR.
                    date = (DateTime)table.Rows[0][0];
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }
            }
            return date;
        }

        /// <summary>
        /// Computes the same tuna availability as specieDisponibiliPartenzaTonnoRosso, but on a
        /// different base and with two changes. The base is the highest PROGR from
        /// selectMaxProgrNotInvi, falling back to selectMaxProgrInvi when that is empty. The progr
        /// argument names one MV2J_RLC record whose outgoing TRAS_N rows are left out of the total.
        /// </summary>
        public static DataSet specieDisponibiliTonnoRossoAggiornamento(String data, String tonnoRosso, String progr)
        {
            DataSet ds = new DataSet();
            String progrMaxNotInvi = "";
            String dataMaxProgrNotInvi = "";
            SqlCeConnection cn = null;
            try
            {
                DL_MV2J_DEP dl = new DL_MV2J_DEP();
                progrMaxNotInvi = dl.selectMaxProgrNotInvi(tonnoRosso);
                cn = new SqlCeConnection(App.GB.connstr);

                if (Utility_di_validazione.isEmpty(progrMaxNotInvi))
                {
                    // The fallback runs only when no base PROGR comes from the first selection.
                    progrMaxNotInvi = dl.selectMaxProgrInvi(tonnoRosso);
                }

                // If both selections give an empty PROGR, the query is skipped and an empty
                // DataSet is formatted.
                if (!progrMaxNotInvi.Equals(""))
                {
                    DataTable table = dl.selectConditionProgr(progrMaxNotInvi, tonnoRosso).Tables[App.GB.tabellaPartenza];
                    if (table.Rows.Count != 0)
                    {
                        object[] record = (object[])table.Rows[table.Rows.Count - 1].ItemArray;
                        dataMaxProgrNotInvi = getDataFormattata(record[0].ToString());
                    }

                    // Compared with the departure query, FAR rows are summed per species and
                    // counts, and LAN rows are grouped by SN alone. TRAS_N rows are summed per SN
                    // and exclude the RLC record @PROGR_ESCLUSO. For example, if RLC record 12
                    // moved out 80 of BFT and progr is "12", those 80 are not subtracted, so the
                    // total is what was available before that record.
                    SqlCeCommand QUERY = new SqlCeCommand("SELECT DEF.SN AS SN, DEF.NAME AS NAME , DEF.TOT AS TOTALE, DEF.TOTNF AS TOTALENF , DEF.TOTNQ AS TOTALENQ, DEF.TOTNB AS TOTALENB, DEF.TOTS6 AS TOTALES6, DEF.TOTS8 AS TOTALES8 FROM ( SELECT A.SN, A.NAME, SUM(A.TOTALE) AS TOT, SUM(A.TOTALENF) AS TOTNF, SUM(A.TOTALENQ) AS TOTNQ, SUM(A.TOTALENB) AS TOTNB, SUM(A.TOTALES6) AS TOTS6, SUM(A.TOTALES8) AS TOTS8 FROM ( SELECT TOT.SN, SUM(TOT.WT ) as TOTALE, SUM(TOT.NF ) as TOTALENF, SUM(TOT.NQ ) as TOTALENQ, SUM(TOT.NB ) as TOTALENB, SUM(TOT.S6 ) as TOTALES6, SUM(TOT.S8 ) as TOTALES8, TOT.DENOM, MV2JSPEC.NAME FROM ( SELECT SN, WT,NF,NQ,NB,S6,S8, 'DEP' AS DENOM FROM MV2JDSPE WHERE (PROGR = @PROGR)" +
                        "UNION ALL SELECT SN, SUM(WT) AS WT, SUM(NF) AS NF, SUM(NQ) AS NQ, SUM(NB) AS NB, SUM(S6) AS S6, SUM(S8) AS S8, 'FAR' AS DENOM FROM MV2JFJCI_SPE WHERE (PROGR IN (SELECT FAR.PROGR FROM MV2J_FAR AS FAR INNER JOIN MV2JFCVT AS CVT ON FAR.PROGR = CVT.PROGR WHERE (FAR.DA_TI >= CONVERT(DATETIME, @DATA, 103)) AND (CVT.IR_CVT = @IR) )) GROUP BY SN, NF, NQ, NB, S6, S8 " +
                        "UNION ALL SELECT SN, WT,NF,NQ,NB,S6,S8, 'TRA_P' AS DENOM FROM MV2JTSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA WHERE (DA_TI >= CONVERT(DATETIME, @DATA, 103)) AND IRT = @IR)) " +
                        "UNION ALL SELECT SN, - SUM( WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'TRA_N' AS DENOM FROM MV2JTSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA WHERE DA_TI >= CONVERT(DATETIME, @DATA, 103) " +
                        "AND RF = @IR)) GROUP BY SN, NF, NQ, NB, S6, S8 " +
                        "UNION ALL SELECT SN, WT,NF,NQ,NB,S6,S8, 'TRAS_P' AS DENOM FROM MV2JRSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, @DATA, 103)) AND REC = @IR)) " +
                        "UNION ALL SELECT SN, - SUM(WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'TRAS_N' AS DENOM FROM MV2JRBTI_SPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, @DATA, 103)) and MV2J_RLC.PROGR <> @PROGR_ESCLUSO)) GROUP BY SN " +
                        "UNION ALL SELECT SN, - WT AS WT,-NF AS NF,-NQ AS NQ,-NB AS NB,-S6 AS S6,-S8 AS S8, 'DIS' AS DENOM FROM MV2JSSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_DIS WHERE (DA_TI >= CONVERT(DATETIME, @DATA, 103)))) " +
                        "UNION ALL SELECT SN, - SUM( WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'LAN' AS DENOM FROM MV2JLSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_LAN WHERE (DA_TI >= CONVERT(DATETIME, @DATA, 103)))) GROUP BY SN) " +
                        "AS TOT, MV2JSPEC WHERE TOT.SN=MV2JSPEC.CODE GROUP BY TOT.SN, TOT.DENOM, MV2JSPEC.NAME) AS A GROUP BY A.SN, A.NAME) AS DEF WHERE DEF.TOT > 0 AND DEF.SN = 'BFT' "
                        , cn);
                    QUERY.Parameters.AddWithValue("@PROGR", progrMaxNotInvi);
                    QUERY.Parameters.AddWithValue("@DATA", dataMaxProgrNotInvi);
                    QUERY.Parameters.AddWithValue("@IR", App.GB.ir);
                    // A null progr becomes an empty string, so the parameter always carries a
                    // value.
                    QUERY.Parameters.AddWithValue("@PROGR_ESCLUSO", progr ?? "");
                    SqlCeDataAdapter da = new SqlCeDataAdapter();
                    cn.Open();
                    da.SelectCommand = QUERY;
                    da.Fill(ds, "SPECIEDISPONIBILI");
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                if (cn != null) cn.Close();
            }
            // The result is formatted the same way as the departure variant, including when ds
            // holds no table.
            return formattaDisponibiliTonnoRosso(ds);
        }
    }
}
