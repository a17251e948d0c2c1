/*
 * Builds species catch and availability datasets for the Utility class from a local SQL Server
 * Compact database. Each query method first gets a reference progressive number through
 * DL_MV2J_DEP. It tries selectMaxProgrNotInvi, falls back to selectMaxProgrInvi when that is
 * empty, and runs no query when neither yields one. The three balance methods then take a start
 * date from the last row that selectConditionProgr returns, and sum species quantities across
 * movement tables from that date on, adding incoming rows and subtracting outgoing ones. Every
 * command binds its values through addParameter and reads App.GB.ir and App.GB.connstr.
 * Connections open just before Fill and close in finally, and errors go to a message box; only
 * faoGsaDisponibiliTutte rethrows.
 */
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;

namespace elneTo.businessLayer
{
    partial class Utility
    {
        /// <summary>
        /// Returns catch rows with species name, weight, specimen count, date and coordinates for
        /// fishing records whose DA_TI lies between data1 and data2 inclusive. Both dates are text
        /// read by CONVERT style 103, which is day/month/year. The progressive lookup only decides
        /// whether the query runs at all, because the SQL never references progr. An empty
        /// codSpecie returns every species; any other value keeps only that SN.
        /// </summary>
        public static DataSet speciePescateGeoLocalizzate(string data1, string data2, string tonnoRosso, string codSpecie)
        {
            DataSet dsSpecie = new DataSet();
            string progr = "";

            // Declared outside the try so the finally block can see it; it stays null until the
            // first lookup has returned.
            SqlCeConnection ceConnection = null;
            try
            {

                DL_MV2J_DEP dep = new DL_MV2J_DEP();
                // An empty flag becomes "0" before both lookups. A null flag throws here instead,
                // lands in the catch below, and the method returns an empty DataSet.
                if (tonnoRosso.Equals("")) tonnoRosso = "0";
                /*-------------------------------------------------
                /-RICERCA PROGRESSIVO DI SBARCO B                             -
                /-------------------------------------------------*/

                progr = dep.selectMaxProgrNotInvi(tonnoRosso);
                /*-------------------------------------------------
                 /-RICERCA PROGRESSIVO DI SBARCO B NELLA TABELLA DEI INVIATI                       -
                 /-------------------------------------------------*/

                ceConnection = new SqlCeConnection(App.GB.connstr);
                // When the unsent lookup gives nothing, the sent table is searched with the same
                // flag, so both lookups always agree on tonnoRosso.
                if (Utility_di_validazione.isEmpty(progr))
                {
                    progr = dep.selectMaxProgrInvi(tonnoRosso);
                }
                /*
                /* Eseguo le query */
                if (!progr.Equals(""))
                {
                    // Catches come from two tables merged with UNION, which drops exact duplicate
                    // rows. The first is MV2JFSPE rows whose PROGR has an MV2J_FAR record in
                    // range. The second is MV2JFJCI_SPE rows whose in-range FAR record also has an
                    // MV2JFCVT row with IR_CVT equal to @ir. For example, the same SN, WT, NF and
                    // PROGR present in both tables yields one row, not two. Each row is joined to
                    // MV2JSPEC for the name and to MV2J_FAR for DA_TI, LG and LT. Rows whose
                    // weight and count are both zero or below are dropped.
                    string mySql = "SELECT DEF.NAME AS NOMESPECIE, DEF.SN AS CODICESPECIE, DEF.TOT AS QUANTITA,DEF.TOTNF AS NUMERO_ESEMPLARI, DEF.DATA AS DATA, DEF.LG AS LONGITUDINE, DEF.LT AS LATITUDINE " +
                    "FROM (SELECT TOT.SN, TOT.WT AS TOT,TOT.NF AS TOTNF, MV2JSPEC.NAME, FAR.DA_TI AS DATA, FAR.LG AS LG, FAR.LT AS LT " +
                    "FROM  (SELECT SN, WT, NF, PROGR FROM MV2JFSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_FAR WHERE (DA_TI >= CONVERT(DATETIME, @data1, 103)) " +
                    "AND (DA_TI <= CONVERT(DATETIME, @data2, 103)))) " +
                    " UNION SELECT SN, WT, NF, PROGR FROM MV2JFJCI_SPE WHERE (PROGR IN (SELECT FAR.PROGR FROM MV2J_FAR AS FAR INNER JOIN MV2JFCVT AS CVT ON FAR.PROGR = CVT.PROGR WHERE (FAR.DA_TI >= CONVERT(DATETIME, @data1" +
                    ", 103)) AND (FAR.DA_TI <= CONVERT(DATETIME, @data2, 103)) AND " +
                    " (CVT.IR_CVT = @ir)))) " +
                    " AS TOT, MV2JSPEC, (SELECT DA_TI, PROGR, LG, LT FROM MV2J_FAR WHERE (PROGR IN " +
                    "(SELECT PROGR FROM MV2J_FAR " +
                    " WHERE (DA_TI >= CONVERT(DATETIME, @data1, 103)) AND (DA_TI <= CONVERT(DATETIME, @data2, 103))))) AS FAR " +
                    "WHERE TOT.SN = MV2JSPEC.CODE AND TOT.PROGR = FAR.PROGR) AS DEF WHERE " +
                    " (DEF.TOT > 0 OR DEF.TOTNF > 0) ";
                    // Appended after the fixed WHERE so it narrows the same filter. The matching
                    // @codSpecie parameter is added below under the same test, so the two must
                    // change together.
                    if (!codSpecie.Equals(""))
                        mySql += " AND DEF.SN = @codSpecie";
                    // ORDER BY has to follow every WHERE condition, so it is appended only after
                    // the optional species filter.
                    mySql += " ORDER BY DEF.NAME ";


                    SqlCeCommand objCmdSelect = new SqlCeCommand(mySql, ceConnection);
                    // @data1 and @data2 each appear several times in the SQL but are bound once by
                    // name.
                    addParameter(objCmdSelect, "@data1", data1);
                    addParameter(objCmdSelect, "@data2", data2);
                    // App.GB.ir is read at call time, so the IR_CVT filter follows whatever value
                    // is current when the method runs.
                    addParameter(objCmdSelect, "@ir", App.GB.ir);
                    if (!codSpecie.Equals(""))
                        addParameter(objCmdSelect, "@codSpecie", codSpecie);
                    SqlCeDataAdapter objAdapter = new SqlCeDataAdapter();


                    // Opened only after the command is built. Fill leaves an already open
                    // connection open, which is why the finally block closes it.
                    ceConnection.Open();
                    objAdapter.SelectCommand = objCmdSelect;
                    // Rows land in a table named SPECIEPESCATEGEOLOCALIZZATE, and callers must
                    // look them up under that name.
                    objAdapter.Fill(dsSpecie, "SPECIEPESCATEGEOLOCALIZZATE");

                }


            }
            catch (Exception e)
            {
                // The error is shown and swallowed, and execution falls through to the return.
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                // If the MV2J_DEP constructor or the first lookup throws, ceConnection is still
                // null when this runs, so Close is skipped.
                if (ceConnection != null) ceConnection.Close();
            }
            // If no progressive is found, or an error occurs before Fill, the returned DataSet has
            // no tables at all.
            return dsSpecie;
        }
        /// <summary>
        /// Computes the current balance per species and FLAG_SOTTOTAGLIA value, always using flag
        /// "1" for both lookups. It excludes SN 'BFT' and keeps only positive weights.
        /// </summary>
        public static DataSet specieDisponibiliAltreSpecieNoTonnoRosso()
        {
            DataSet dsSpecie = new DataSet();
            string progr = "";
            string dataProgr = "";
            SqlCeConnection ceConnection = null;
            try
            {

                DL_MV2J_DEP dep = new DL_MV2J_DEP();
                /*-------------------------------------------------
                /-RICERCA PROGRESSIVO DI SBARCO B ULTIMO CHIUSO-
                /-------------------------------------------------*/

                progr = dep.selectMaxProgrNotInvi("1");
                /*-------------------------------------------------
                 /-RICERCA PROGRESSIVO DI SBARCO B NELLA TABELLA DEI INVIATI ULTIMO VALIDATO-                       -
                 /-------------------------------------------------*/

                ceConnection = new SqlCeConnection(App.GB.connstr);
                if (Utility_di_validazione.isEmpty(progr))
                {
                    progr = dep.selectMaxProgrInvi("1");
                }
                if (!progr.Equals(""))
                {

                    // The lookup result is read from the table named by App.GB.tabellaPartenza.
                    // The first column of its last row becomes the start date for every movement
                    // branch.
                    DataTable tabellaProgr = dep.selectConditionProgr(progr, "1").Tables[App.GB.tabellaPartenza];
                    if (tabellaProgr.Rows.Count != 0)
                    {
                        // Rows.Count - 1 takes the last row in the order selectConditionProgr
                        // returns. An empty table leaves dataProgr as initialised, but the query
                        // still runs.
                        object[] items = tabellaProgr.Rows[tabellaProgr.Rows.Count - 1].ItemArray;
                        //formattazione data da 16/07/2016 08:48:55 a 16/07/2016
                        dataProgr = getDataFormattata(items[0].ToString());
                    }

                    // The DEP rows for @progr are the starting quantity. From dataProgr on, FAR
                    // catches, TRA rows with IRT = @ir and RLC rows with REC = @ir add to it. TRA
                    // rows with RF = @ir, RLC rows with DON = @ir, DIS and LAN rows subtract.
                    // UNION ALL keeps duplicate rows, so identical movements each count. Example:
                    // DEP 100, FAR 20, TRA_N 30 and LAN 50 give 40, which is kept; with LAN 150
                    // the total is -30 and the species is dropped, as is a zero total. Transfer
                    // and DIS rows carry flag 0, so they only offset a species' flag-0 group.
                    SqlCeCommand objCmdSelect = new SqlCeCommand("SELECT DEF.SN AS SN, DEF.NAME AS NAME , DEF.TOT  AS TOTALE, DEF.FLAG_SOTTOTAGLIA AS FLAG_SOTTOTAGLIA " +
    "FROM ( " +
    "SELECT A.SN, A.NAME, SUM(A.TOTALE) AS TOT, A.FLAG_SOTTOTAGLIA " +
    "FROM ( " +
    "SELECT TOT.SN, SUM(TOT.WT ) as TOTALE, TOT.DENOM, MV2JSPEC.NAME, TOT.FLAG_SOTTOTAGLIA " +
    "FROM ( " +
    "SELECT SN, WT, 'DEP' AS DENOM, FLAG_SOTTOTAGLIA FROM MV2JDSPE WHERE (PROGR = @progr) " +
    " UNION ALL " +
    " SELECT SN, SUM(WT) AS WT, 'FAR' AS DENOM, FLAG_SOTTOTAGLIA FROM MV2JFSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_FAR WHERE " +
    " (DA_TI >= CONVERT(DATETIME, @dataProgr, 103)) )) GROUP BY SN, FLAG_SOTTOTAGLIA " +
    " UNION ALL " +
    " SELECT SN, WT, 'TRA_P' AS DENOM, 0 AS FLAG_SOTTOTAGLIA FROM MV2JTSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA WHERE (DA_TI >= CONVERT(DATETIME, @dataProgr, 103)) AND IRT = @ir)) " +
    "UNION ALL " +
    "SELECT SN, - SUM(WT) AS WT, 'TRA_N' AS DENOM, 0 AS FLAG_SOTTOTAGLIA FROM MV2JTSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA WHERE DA_TI >= CONVERT(DATETIME, @dataProgr, 103) AND RF = @ir)) GROUP BY SN " +
    "UNION ALL " +
    "SELECT SN, WT, 'TRAS_P' AS DENOM, 0 AS FLAG_SOTTOTAGLIA FROM MV2JRSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, @dataProgr, 103)) AND REC = @ir)) " +
    "UNION ALL " +
    "SELECT SN, - WT AS WT, 'TRAS_N' AS DENOM, 0 AS FLAG_SOTTOTAGLIA FROM MV2JRSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, @dataProgr, 103)) AND (DON = @ir)))  " +
    "UNION ALL " +
    "SELECT SN, - WT AS WT, 'DIS' AS DENOM, 0 AS FLAG_SOTTOTAGLIA FROM MV2JSSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_DIS WHERE DA_TI >= CONVERT(DATETIME, @dataProgr, 103))) " +
    "UNION ALL " +
    "SELECT SN, - SUM(WT) AS WT, 'LAN' AS DENOM, FLAG_SOTTOTAGLIA FROM MV2JLSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_LAN WHERE (DA_TI >= CONVERT(DATETIME, @dataProgr, 103)))) GROUP BY SN, FLAG_SOTTOTAGLIA ) AS TOT, MV2JSPEC WHERE TOT.SN=MV2JSPEC.CODE GROUP BY TOT.SN, TOT.DENOM, MV2JSPEC.NAME, TOT.FLAG_SOTTOTAGLIA) " +
    "AS A GROUP BY A.SN, A.NAME, A.FLAG_SOTTOTAGLIA) AS DEF WHERE DEF.TOT > 0 AND DEF.SN <>'BFT' ", ceConnection);
                    // @progr is used only by the DEP branch; @dataProgr and @ir are shared by the
                    // movement branches.
                    addParameter(objCmdSelect, "@progr", progr);
                    addParameter(objCmdSelect, "@dataProgr", dataProgr);
                    addParameter(objCmdSelect, "@ir", App.GB.ir);
                    SqlCeDataAdapter objAdapter = new SqlCeDataAdapter();


                    ceConnection.Open();
                    objAdapter.SelectCommand = objCmdSelect;
                    // Stored as SPECIEDISPONIBILI, the same table name specieDisponibiliTutte and
                    // faoGsaDisponibiliTutte fill, so callers can read any of the three the same
                    // way.
                    objAdapter.Fill(dsSpecie, "SPECIEDISPONIBILI");



                }


            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                if (ceConnection != null) ceConnection.Close();
            }
            return dsSpecie;
        }
        /// <summary>
        /// Extends the balance above to group by species, GE, ZONA_FAO and AREA_GSA. It totals
        /// weight and the NF, NQ, NB, S6 and S8 counts. flagTonnorosso drives both progressive
        /// lookups and the choice of source for outgoing RLC transfers.
        /// </summary>
        public static DataSet specieDisponibiliTutte(string data, string flagTonnorosso)
        {
            DataSet dsSpecie = new DataSet();
            string progr = "";
            string dataProgr = "";
            SqlCeConnection ceConnection = null;
            try
            {

                DL_MV2J_DEP dep = new DL_MV2J_DEP();
                /*-------------------------------------------------
                /-RICERCA PROGRESSIVO DI SBARCO B ULTIMO CHIUSO-
                /-------------------------------------------------*/

                progr = dep.selectMaxProgrNotInvi(flagTonnorosso);
                /*-------------------------------------------------
                 /-RICERCA PROGRESSIVO DI SBARCO B NELLA TABELLA DEI INVIATI ULTIMO VALIDATO-                       -
                 /-------------------------------------------------*/

                ceConnection = new SqlCeConnection(App.GB.connstr);
                if (Utility_di_validazione.isEmpty(progr))
                {
                    progr = dep.selectMaxProgrInvi(flagTonnorosso);
                }
                if (!progr.Equals(""))
                {

                    // Same start-date rule as the previous method, except the lookup flag here is
                    // flagTonnorosso.
                    DataTable tabellaProgr = dep.selectConditionProgr(progr, flagTonnorosso).Tables[App.GB.tabellaPartenza];
                    if (tabellaProgr.Rows.Count != 0)
                    {
                        object[] items = tabellaProgr.Rows[tabellaProgr.Rows.Count - 1].ItemArray;
                        //formattazione data da 16/07/2016 08:48:55 a 16/07/2016
                        dataProgr = getDataFormattata(items[0].ToString());
                    }


                    // FAR sums MV2JFJCI_SPE rows whose catch has an MV2JFCVT row with IR_CVT =
                    // @ir. FAR2 sums MV2JFSPE rows with S6 and S8 set to 0. Those inner groups
                    // also include NF, NQ, NB, S6 and S8, so rows that differ in a count stay
                    // apart there. The outer SUM levels then merge them, so the totals are the
                    // same. TRA_P adds and TRA_N subtracts, as in the previous balance.
                    string query = "SELECT DEF.SN AS SN, DEF.NAME AS NAME , DEF.TOT  AS TOTALE, DEF.TOTNF AS TOTALENF , DEF.TOTNQ AS TOTALENQ, DEF.TOTNB AS TOTALENB, DEF.TOTS6 AS TOTALES6, DEF.TOTS8 AS TOTALES8,DEF.GE AS GE,DEF.ZONA_FAO AS ZONA_FAO," +
                   "COALESCE(DEF.AREA_GSA, '') AS AREA_GSA FROM ( SELECT A.SN, A.NAME, SUM(A.TOTALE) AS TOT, SUM(A.TOTALENF) AS TOTNF, SUM(A.TOTALENQ) AS TOTNQ, SUM(A.TOTALENB) AS TOTNB, SUM(A.TOTALES6) AS TOTS6, SUM(A.TOTALES8) AS TOTS8,A.GE,A.ZONA_FAO AS ZONA_FAO," +
                   "COALESCE(A.AREA_GSA, '') AS AREA_GSA FROM ( SELECT TOT.SN, SUM(TOT.WT ) as TOTALE, SUM(TOT.NF ) as TOTALENF, SUM(TOT.NQ ) as TOTALENQ, SUM(TOT.NB ) as TOTALENB, SUM(TOT.S6 ) as TOTALES6, SUM(TOT.S8 ) as TOTALES8, TOT.DENOM, MV2JSPEC.NAME,TOT.GE,TOT.ZONA_FAO AS ZONA_FAO," +
                   "COALESCE(TOT.AREA_GSA, '') AS AREA_GSA " +
                  "FROM( SELECT SN, WT,NF,NQ,NB,S6,S8, 'DEP' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JDSPE WHERE (PROGR = @progr) " +
                 "UNION ALL " +
                  "SELECT SN, SUM(WT) AS WT, SUM(NF) AS NF, SUM(NQ) AS NQ, SUM(NB) AS NB, SUM(S6) AS S6, SUM(S8) AS S8, 'FAR' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JFJCI_SPE WHERE " +
                  "(PROGR IN (SELECT FAR.PROGR FROM MV2J_FAR AS FAR INNER JOIN MV2JFCVT AS CVT ON FAR.PROGR = CVT.PROGR WHERE (FAR.DA_TI >= CONVERT(DATETIME, @dataProgr, 103)) AND (CVT.IR_CVT = @ir) )) " +
                   "GROUP BY SN, NF, NQ, NB, S6, S8,GE,ZONA_FAO,AREA_GSA " +
                   "UNION ALL " +
                  "SELECT SN, SUM(WT) AS WT,SUM(NF) AS NF,SUM(NQ) AS NQ,SUM(NB) AS NB,0 AS S6,0 AS S8, 'FAR2' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JFSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_FAR WHERE (DA_TI >= CONVERT(DATETIME, @dataProgr, 103)) )) GROUP BY SN, NF, NQ, NB,GE,ZONA_FAO,AREA_GSA " +
                   "UNION ALL " +
                  "SELECT SN, WT,NF,NQ,NB,S6,S8, 'TRA_P' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JTSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA WHERE (DA_TI >= CONVERT(DATETIME, @dataProgr, 103)) AND IRT = @ir)) " +
                   "UNION ALL " +
                  "SELECT SN, - SUM( WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'TRA_N' AS DENOM,GE,ZONA_FAO,AREA_GSA  " +
                    "FROM MV2JTSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA WHERE DA_TI >= CONVERT(DATETIME, @dataProgr, 103) AND RF = @ir)) GROUP BY SN, NF, NQ, NB, S6, S8,GE,ZONA_FAO,AREA_GSA ";
                    // With "1", outgoing transfers come from MV2JRBTI_SPE for every MV2J_RLC since
                    // dataProgr with no DON filter, summed per SN, GE, ZONA_FAO and AREA_GSA.
                    // Incoming transfers still require REC = @ir.
                    if (flagTonnorosso.Equals("1"))
                    {
                        query += "UNION ALL " +
                       "SELECT SN, WT,NF,NQ,NB,S6,S8, 'TRAS_P' AS DENOM,GE,ZONA_FAO,AREA_GSA  FROM MV2JRSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, @dataProgr, 103)) AND REC = @ir)) " +
                       "UNION ALL " +
                       "SELECT SN, - SUM(WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'TRAS_N' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JRBTI_SPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, @dataProgr, 103)))) GROUP BY SN,GE,ZONA_FAO,AREA_GSA ";
                    }
                    else
                    {
                        // Any other flag takes outgoing transfers from MV2JRSPE rows whose RLC has
                        // DON = @ir, negating each row without grouping.
                        query += "UNION ALL " +
                       "SELECT SN, WT,NF,NQ,NB,S6,S8, 'TRAS_P' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JRSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, @dataProgr, 103)) AND REC = @ir)) " +
                       "UNION ALL " +
                       "SELECT SN, - WT AS WT,-NF AS NF,-NQ AS NQ,-NB AS NB,-S6 AS S6,-S8 AS S8, 'TRAS_N' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JRSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, @dataProgr, 103)) AND (DON = @ir)))  ";
                    }

                    // LAN rows subtract. AREA_GSA is coalesced to '' before the A level groups on
                    // it, so NULL and empty areas merge there. A row survives when the weight or
                    // any count is positive. Example: weight -5 with NF 2 is kept; weight 0 with
                    // every count 0 is dropped.
                    query +=
                   "UNION ALL " +
                  "SELECT SN, - SUM( WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'LAN' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JLSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_LAN WHERE DA_TI >= CONVERT(DATETIME, @dataProgr, 103))) GROUP BY SN,GE,ZONA_FAO,AREA_GSA" +
                  ") AS TOT, MV2JSPEC WHERE TOT.SN=MV2JSPEC.CODE GROUP BY TOT.SN, TOT.DENOM, MV2JSPEC.NAME,TOT.GE,TOT.ZONA_FAO,TOT.AREA_GSA) AS A GROUP BY A.SN, A.NAME,A.GE,A.ZONA_FAO,A.AREA_GSA) AS DEF WHERE DEF.TOT > 0 OR (DEF.TOTNF >0 OR DEF.TOTNQ > 0 OR DEF.TOTNB > 0 OR DEF.TOTS6 > 0 OR DEF.TOTS8 > 0 )";
                    SqlCeCommand objCmdSelect = new SqlCeCommand(query, ceConnection);
                    addParameter(objCmdSelect, "@progr", progr);
                    addParameter(objCmdSelect, "@dataProgr", dataProgr);
                    addParameter(objCmdSelect, "@ir", App.GB.ir);
                    SqlCeDataAdapter objAdapter = new SqlCeDataAdapter();


                    ceConnection.Open();
                    objAdapter.SelectCommand = objCmdSelect;
                    // Filled into SPECIEDISPONIBILI, as in the other balance methods.
                    objAdapter.Fill(dsSpecie, "SPECIEDISPONIBILI");



                }


            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                if (ceConnection != null) ceConnection.Close();
            }
            return dsSpecie;
        }

        /// <summary>
        /// Joins the non-empty parts in order with a dot and skips null or empty ones, so no
        /// leading, trailing or doubled dot appears. Examples: ("A","B","C") gives "A.B.C";
        /// ("A","","C") gives "A.C"; ("","B","C") gives "B.C"; all empty gives "".
        /// </summary>
        public static string BuildZonaFao(string fa, string sa, string id)
        {
            string zonaFao = "";
            if (!string.IsNullOrEmpty(fa))
            {
                zonaFao = zonaFao + fa;
            }

            if (!string.IsNullOrEmpty(sa))
            {
                //add a dot if zonaFao is not an empty string
                if (!string.IsNullOrEmpty(zonaFao))
                    zonaFao = zonaFao + ".";

                zonaFao = zonaFao + sa;
            }

            if (!string.IsNullOrEmpty(id))
            {
                //add a dot if zonaFao is not an empty string
                if (!string.IsNullOrEmpty(zonaFao))
                    zonaFao = zonaFao + ".";

                zonaFao = zonaFao + id;
            }

            return zonaFao;
        }

        public static DataSet faoGsaDisponibiliTutte(string data, string flagTonnorosso, string specie)
        {
            DataSet dsSpecie = new DataSet();
            string progr = "";
            string dataProgr = "";
            SqlCeConnection ceConnection = null;
            try
            {

                DL_MV2J_DEP dep = new DL_MV2J_DEP();
                /*-------------------------------------------------
                /-RICERCA PROGRESSIVO DI SBARCO B ULTIMO CHIUSO-
                /-------------------------------------------------*/

                progr = dep.selectMaxProgrNotInvi(flagTonnorosso);
                /*-------------------------------------------------
                 /-RICERCA PROGRESSIVO DI SBARCO B NELLA TABELLA DEI INVIATI ULTIMO VALIDATO-                       -
                 /-------------------------------------------------*/

                ceConnection = new SqlCeConnection(App.GB.connstr);
                if (Utility_di_validazione.isEmpty(progr))
                {
                    progr = dep.selectMaxProgrInvi(flagTonnorosso);
                }
                if (!progr.Equals(""))
                {

                    DataTable tabellaProgr = dep.selectConditionProgr(progr, flagTonnorosso).Tables[App.GB.tabellaPartenza];
                    if (tabellaProgr.Rows.Count != 0)
                    {
                        object[] items = tabellaProgr.Rows[tabellaProgr.Rows.Count - 1].ItemArray;
                        //formattazione data da 16/07/2016 08:48:55 a 16/07/2016
                        dataProgr = getDataFormattata(items[0].ToString());
                    }


                    // Filtering by SN inside each branch, before aggregation, gives the same
                    // totals as the matching species rows of specieDisponibiliTutte, because every
                    // grouping level includes SN.
                    string query = "SELECT DEF.SN AS SN, DEF.NAME AS NAME , DEF.TOT  AS TOTALE, DEF.TOTNF AS TOTALENF , DEF.TOTNQ AS TOTALENQ, DEF.TOTNB AS TOTALENB, DEF.TOTS6 AS TOTALES6, DEF.TOTS8 AS TOTALES8,DEF.GE AS GE,DEF.ZONA_FAO AS ZONA_FAO," +
                   "COALESCE(DEF.AREA_GSA, '') AS AREA_GSA FROM ( SELECT A.SN, A.NAME, SUM(A.TOTALE) AS TOT, SUM(A.TOTALENF) AS TOTNF, SUM(A.TOTALENQ) AS TOTNQ, SUM(A.TOTALENB) AS TOTNB, SUM(A.TOTALES6) AS TOTS6, SUM(A.TOTALES8) AS TOTS8,A.GE,A.ZONA_FAO AS ZONA_FAO," +
                   "COALESCE(A.AREA_GSA, '') AS AREA_GSA " +
                    "FROM ( SELECT TOT.SN, SUM(TOT.WT ) as TOTALE, SUM(TOT.NF ) as TOTALENF, SUM(TOT.NQ ) as TOTALENQ, SUM(TOT.NB ) as TOTALENB, SUM(TOT.S6 ) as TOTALES6, SUM(TOT.S8 ) as TOTALES8, TOT.DENOM, MV2JSPEC.NAME,TOT.GE,TOT.ZONA_FAO AS ZONA_FAO," +
                   "COALESCE(TOT.AREA_GSA, '') AS AREA_GSA " +
                     "FROM( SELECT SN, WT,NF,NQ,NB,S6,S8, 'DEP' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JDSPE WHERE (PROGR = @progr AND SN = @specie) " +
                 "UNION ALL " +
                  "SELECT SN, SUM(WT) AS WT, SUM(NF) AS NF, SUM(NQ) AS NQ, SUM(NB) AS NB, SUM(S6) AS S6, SUM(S8) AS S8, 'FAR' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JFJCI_SPE WHERE " +
                  "(PROGR IN (SELECT FAR.PROGR FROM MV2J_FAR AS FAR INNER JOIN MV2JFCVT AS CVT ON FAR.PROGR = CVT.PROGR WHERE (FAR.DA_TI >= CONVERT(DATETIME, @dataProgr, 103)) AND (CVT.IR_CVT = @ir) ) AND SN = @specie) " +
                   " GROUP BY SN, NF, NQ, NB, S6, S8,GE,ZONA_FAO,AREA_GSA " +
                   "UNION ALL " +
                  "SELECT SN, SUM(WT) AS WT,SUM(NF) AS NF,SUM(NQ) AS NQ,SUM(NB) AS NB,0 AS S6,0 AS S8, 'FAR2' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JFSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_FAR WHERE (DA_TI >= CONVERT(DATETIME, @dataProgr, 103)) ) AND SN = @specie) GROUP BY SN, NF, NQ, NB,GE,ZONA_FAO,AREA_GSA " +
                   "UNION ALL " +
                  "SELECT SN, WT,NF,NQ,NB,S6,S8, 'TRA_P' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JTSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA WHERE (DA_TI >= CONVERT(DATETIME, @dataProgr, 103)) AND IRT = @ir) AND SN = @specie) " +
                   "UNION ALL " +
                  "SELECT SN, - SUM( WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'TRA_N' AS DENOM,GE,ZONA_FAO,AREA_GSA  " +
                       "FROM MV2JTSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA WHERE DA_TI >= CONVERT(DATETIME, @dataProgr, 103) AND RF = @ir) AND SN = @specie) GROUP BY SN, NF, NQ, NB, S6, S8,GE,ZONA_FAO,AREA_GSA ";
                    // Same flag rule for outgoing transfers as specieDisponibiliTutte, now
                    // narrowed to @specie.
                    if (flagTonnorosso.Equals("1"))
                    {
                        query += "UNION ALL " +
                       "SELECT SN, WT,NF,NQ,NB,S6,S8, 'TRAS_P' AS DENOM,GE,ZONA_FAO,AREA_GSA  FROM MV2JRSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, @dataProgr, 103)) AND REC = @ir)  AND SN = @specie) " +
                       "UNION ALL " +
                       "SELECT SN, - SUM(WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'TRAS_N' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JRBTI_SPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, @dataProgr, 103))) AND SN = @specie) GROUP BY SN,GE,ZONA_FAO,AREA_GSA ";
                    }
                    else
                    {
                        query += "UNION ALL " +
                       "SELECT SN, WT,NF,NQ,NB,S6,S8, 'TRAS_P' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JRSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, @dataProgr, 103)) AND REC = @ir)  AND SN = @specie) " +
                       "UNION ALL " +
                       "SELECT SN, - WT AS WT,-NF AS NF,-NQ AS NQ,-NB AS NB,-S6 AS S6,-S8 AS S8, 'TRAS_N' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JRSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, @dataProgr, 103)) AND (DON = @ir)) AND SN = @specie) ";
                    }

                    query +=
                   "UNION ALL " +
                  "SELECT SN, - SUM( WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'LAN' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JLSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_LAN WHERE DA_TI >= CONVERT(DATETIME, @dataProgr, 103)) AND SN = @specie) GROUP BY SN,GE,ZONA_FAO,AREA_GSA" +
                  ") AS TOT, MV2JSPEC WHERE TOT.SN=MV2JSPEC.CODE GROUP BY TOT.SN, TOT.DENOM, MV2JSPEC.NAME,TOT.GE,TOT.ZONA_FAO,TOT.AREA_GSA) AS A GROUP BY A.SN, A.NAME,A.GE,A.ZONA_FAO,A.AREA_GSA) AS DEF WHERE DEF.TOT > 0 OR (DEF.TOTNF >0 OR DEF.TOTNQ > 0 OR DEF.TOTNB > 0 OR DEF.TOTS6 > 0 OR DEF.TOTS8 > 0 )";
                    SqlCeCommand objCmdSelect = new SqlCeCommand(query, ceConnection);
                    addParameter(objCmdSelect, "@progr", progr);
                    addParameter(objCmdSelect, "@dataProgr", dataProgr);
                    addParameter(objCmdSelect, "@ir", App.GB.ir);
                    // @specie is bound once by name although every branch of the union references
                    // it.
                    addParameter(objCmdSelect, "@specie", specie);
                    SqlCeDataAdapter objAdapter = new SqlCeDataAdapter();


                    ceConnection.Open();
                    objAdapter.SelectCommand = objCmdSelect;
                    objAdapter.Fill(dsSpecie, "SPECIEDISPONIBILI");

                }


            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                // The new exception carries only a fixed message with no inner exception. The
                // finally block still closes the connection before it propagates, so on failure
                // the caller gets this exception instead of a DataSet.
                throw new Exception("Errore durante il recupero delle specie disponibili");
            }
            finally
            {
                if (ceConnection != null) ceConnection.Close();
            }
            return dsSpecie;
        }

        /// <summary>
        /// Each value passes through Convert.ToString, so AddWithValue always receives a string and
        /// binds text parameters. Dates therefore reach the SQL as text and are parsed there by
        /// CONVERT, and a null object becomes an empty string instead of a null value.
        /// </summary>
        private static void addParameter(SqlCeCommand command, string name, object value)
        {
            command.Parameters.AddWithValue(name, Convert.ToString(value));
        }
    }




}
