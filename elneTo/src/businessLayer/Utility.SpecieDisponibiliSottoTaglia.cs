/*
 * Works out, per species, gear (GE), FAO zone and GSA area, the quantities still available from a
 * deposit record, using SQL Server Compact queries. Each query takes the deposit's own species
 * rows, adds later inbound movements and subtracts later outbound movements and landings, keeping
 * only movements dated on or after the deposit date and, for some sources, tied to App.GB.ir. Two
 * methods handle rows with FLAG_SOTTOTAGLIA '0' and two handle rows with '1'. In each pair, one
 * starts from the deposit chosen through DL_MV2J_DEP; the Partenza one starts from a given earlier
 * deposit and subtracts the latest deposit's rows. Each method opens a connection from
 * App.GB.connstr and fills a named table in the DataSet it returns. The sottotaglia and Partenza
 * methods can write into a DataSet the caller passes in, so one DataSet can hold both
 * SPECIEDISPONIBILI and SPECIEDISPONIBILISOTTOTAGLIA.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Globalization;
using Zen.Barcode;
using System.Windows;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using log4net.Repository.Hierarchy;

namespace elneTo.businessLayer
{
    partial class Utility
    {
        //restituisce tutte le specie
        public static DataSet specieDisponibiliTutteNonSottotaglia(string data, string flagTonnorosso, string progrDepStiva = "")
        {
            // Picks a deposit number, reads its date, then sums signed species rows from that date
            // into SPECIEDISPONIBILI of a new DataSet. That DataSet stays empty when no deposit
            // number is found.
            DataSet dtSet = new DataSet();
            string row = "";
            string progrDep = "";
            DL_MV2J_DEP dms = new DL_MV2J_DEP();
            SqlCeConnection cmdDep = null;
            // The connection exists before the try so the finally block can close it on every
            // path; Close on a connection that never opened does nothing.
            cmdDep = new SqlCeConnection(App.GB.connstr);
            try
            {
                //seleziona la data dell'ultimo deposito
                if (progrDepStiva.Equals(""))
                {
                    // With no progrDepStiva, the number from selectMaxProgrNotInvi is tried first,
                    // and selectMaxProgrInvi only when isEmpty rejects it; a caller-supplied value
                    // skips both lookups.
                    progrDep = dms.selectMaxProgrNotInvi(flagTonnorosso);

                    cmdDep = new SqlCeConnection(App.GB.connstr);
                    if (Utility_di_validazione.isEmpty(progrDep))
                    {
                        progrDep = dms.selectMaxProgrInvi(flagTonnorosso);
                    }
                }
                else
                { progrDep = progrDepStiva; }

                // progrDep is spliced into the SQL text rather than bound, so it must be a bare
                // number for the query to parse. An empty value skips the query, and a null would
                // throw inside the try and end in the warning box.
                if (!progrDep.Equals(""))
                {
                    // The deposit date is the first column of the last row of the
                    // App.GB.tabellaPartenza table; with no rows, row stays empty and the query
                    // still runs with an empty @dataDEP.
                    DataTable dtParziale = dms.selectConditionProgr(progrDep, flagTonnorosso).Tables[App.GB.tabellaPartenza];
                    {
                        if (dtParziale.Rows.Count != 0)
                        {
                            var x = dtParziale.Rows[dtParziale.Rows.Count - 1].ItemArray;

                            row = getDataFormattata(x[0].ToString());
                        }
                        // The innermost union lists signed contributions tagged in DENOM: the
                        // deposit's rows (DEP) and, from @dataDEP on, FAR rows linked to @ir
                        // through MV2JFCVT, FAR2 rows, TRA_P rows where IRT is @ir and negated
                        // TRA_N rows where RF is @ir. CONVERT style 103 reads the string as
                        // day/month/year.
                        string sql = "SELECT DEF.SN AS SN, DEF.NAME AS NAME , DEF.TOT  AS TOTALE," +
                                       "DEF.TOTNF AS TOTALENF , DEF.TOTNQ AS TOTALENQ, " +
                                        "DEF.TOTNB AS TOTALENB, DEF.TOTS6 AS TOTALES6, DEF.TOTS8 AS TOTALES8,DEF.GE AS GE," +
                                        "DEF.ZONA_FAO AS ZONA_FAO,COALESCE(DEF.AREA_GSA, '') AS AREA_GSA " +
                                        "FROM " +
                                        "( " +
                                        "SELECT A.SN, A.NAME, SUM(A.TOTALE) AS TOT, SUM(A.TOTALENF) AS TOTNF, SUM(A.TOTALENQ) AS TOTNQ, SUM(A.TOTALENB) AS TOTNB, SUM(A.TOTALES6) AS TOTS6, SUM(A.TOTALES8) AS TOTS8,A.GE,A.ZONA_FAO AS ZONA_FAO,COALESCE(A.AREA_GSA, '') AS AREA_GSA " +
                                        "FROM " +
                                        "( " +
                                        "SELECT TOT.SN, SUM(TOT.WT ) as TOTALE, SUM(TOT.NF ) as TOTALENF, SUM(TOT.NQ ) as TOTALENQ, SUM(TOT.NB ) as TOTALENB, SUM(TOT.S6 ) as TOTALES6, SUM(TOT.S8 ) as TOTALES8, TOT.DENOM, MV2JSPEC.NAME,TOT.GE,TOT.ZONA_FAO AS ZONA_FAO,COALESCE(TOT.AREA_GSA, '') AS AREA_GSA " +
                                        "FROM " +
                                        "( " +
                                        "SELECT SN, WT,NF,NQ,NB,S6,S8, 'DEP' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JDSPE WHERE (PROGR = " + progrDep + ") AND FLAG_SOTTOTAGLIA='0' " +
                                        "UNION ALL " +
                                        "SELECT SN, SUM(WT) AS WT, SUM(NF) AS NF, SUM(NQ) AS NQ, SUM(NB) AS NB, SUM(S6) AS S6, SUM(S8) AS S8, 'FAR' AS DENOM,GE,ZONA_FAO,AREA_GSA " +
                                        "FROM MV2JFJCI_SPE WHERE (PROGR IN (SELECT FAR.PROGR FROM MV2J_FAR AS FAR INNER JOIN MV2JFCVT AS CVT ON FAR.PROGR = CVT.PROGR WHERE (FAR.DA_TI >= CONVERT(DATETIME, @dataDEP, 103)) AND (CVT.IR_CVT = @ir) )) GROUP BY SN, NF, NQ, NB, S6, S8,GE,ZONA_FAO,AREA_GSA " +
                                        "UNION ALL " +
                                        "SELECT SN, SUM(WT) AS WT,SUM(NF) AS NF,SUM(NQ) AS NQ,SUM(NB) AS NB,0 AS S6,0 AS S8, 'FAR2' AS DENOM,GE,ZONA_FAO,AREA_GSA " +
                                        "FROM MV2JFSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_FAR WHERE (DA_TI >= CONVERT(DATETIME, @dataDEP, 103)) )) AND FLAG_SOTTOTAGLIA='0'  GROUP BY SN, NF, NQ, NB,GE,ZONA_FAO,AREA_GSA " +
                                        "UNION ALL " +
                                        "SELECT SN, WT,NF,NQ,NB,S6,S8,'TRA_P' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JTSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA WHERE (DA_TI >= CONVERT(DATETIME, @dataDEP, 103)) AND IRT = @ir)) " +
                                        "UNION ALL " +
                                        "SELECT SN, - SUM( WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'TRA_N' AS DENOM,GE,ZONA_FAO,AREA_GSA " +
                                        "FROM MV2JTSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA WHERE DA_TI >= CONVERT(DATETIME, @dataDEP, 103) AND RF = @ir)) GROUP BY SN, NF, NQ, NB, S6, S8,GE,ZONA_FAO,AREA_GSA ";

                        // The flag picks the negative transfer source. With '1', TRAS_N negates
                        // MV2JRBTI_SPE rows for every RLC record from the date, without an @ir
                        // filter. Otherwise TRAS_N negates MV2JRSPE rows whose DON is @ir. TRAS_P
                        // is the same in both branches.
                        if (flagTonnorosso.Equals("1"))
                        {
                            sql += "UNION ALL " +
                           "SELECT SN, WT,NF,NQ,NB,S6,S8, 'TRAS_P' AS DENOM,GE,ZONA_FAO,AREA_GSA " +
                           "FROM MV2JRSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, @dataDEP, 103)) AND REC = @ir)) " +
                            "UNION ALL " +
                           "SELECT SN, -SUM(WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'TRAS_N' AS DENOM,GE,ZONA_FAO,AREA_GSA " +
                           "FROM MV2JRBTI_SPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, @dataDEP, 103)))) GROUP BY SN,GE,ZONA_FAO,AREA_GSA ";


                        }
                        else
                        {
                            sql += "UNION ALL " +
                                "SELECT SN, WT,NF,NQ,NB,S6,S8, 'TRAS_P' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JRSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, @dataDEP, 103)) AND REC = @ir)) " +
                                "UNION ALL " +
                                "SELECT SN, - WT AS WT,-NF AS NF,-NQ AS NQ,-NB AS NB,-S6 AS S6,-S8 AS S8, 'TRAS_N' AS DENOM,GE,ZONA_FAO,AREA_GSA " +
                                "FROM MV2JRSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, @dataDEP, 103)) AND (DON = @ir))) ";

                        }
                        // LAN rows are always subtracted. The union is joined to MV2JSPEC on CODE,
                        // so species missing there drop out; it is summed per source, then across
                        // sources. A group survives if its weight or any count is above zero.
                        // Example: DEP 100, FAR 40, LAN -140 gives TOT 0 and, with all counts
                        // zero, is dropped; LAN -120 leaves TOT 20 and it is kept.
                        sql += "UNION ALL " +
                                "SELECT SN, - SUM( WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'LAN' AS DENOM,GE,ZONA_FAO,AREA_GSA " +
                                "FROM MV2JLSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_LAN WHERE DA_TI >= CONVERT(DATETIME, @dataDEP, 103))) AND FLAG_SOTTOTAGLIA='0' GROUP BY SN,GE,ZONA_FAO,AREA_GSA " +
                                ") AS TOT, MV2JSPEC " +
                                "WHERE TOT.SN=MV2JSPEC.CODE " +
                                "GROUP BY TOT.SN, TOT.DENOM, MV2JSPEC.NAME,TOT.GE,TOT.ZONA_FAO,TOT.AREA_GSA) AS A GROUP BY A.SN, A.NAME,A.GE,A.ZONA_FAO,A.AREA_GSA) AS DEF WHERE DEF.TOT > 0 OR (DEF.TOTNF >0 OR DEF.TOTNQ > 0 OR DEF.TOTNB > 0 OR DEF.TOTS6 > 0 OR DEF.TOTS8 > 0 )";


                        SqlCeCommand sqlCom1 = new SqlCeCommand(sql, cmdDep);
                        // @dataDEP is bound as the formatted string and converted by the query
                        // itself. A null ir becomes an empty string so the parameter always
                        // carries a value.
                        sqlCom1.Parameters.AddWithValue("@dataDEP", row);
                        sqlCom1.Parameters.AddWithValue("@ir", App.GB.ir ?? "");
                        SqlCeDataAdapter a = new SqlCeDataAdapter();
                        cmdDep.Open();
                        a.SelectCommand = sqlCom1;
                        // Fill creates SPECIEDISPONIBILI in dtSet, or adds rows to it if the table
                        // already exists.
                        a.Fill(dtSet, "SPECIEDISPONIBILI");

                    }

                }

            }
            catch (Exception ex)
            {
                // The exception is not rethrown. The user sees its message and the caller still
                // gets dtSet, possibly without the SPECIEDISPONIBILI table.
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                cmdDep.Close();
            }
            return dtSet;
        }
        //restituisce tutte le specie di partenza

        public static DataSet specieDisponibiliPartenzaTutteNonSottotaglia(string data, string flagTonnorosso, string progrDepPrecedente = "", DataSet dtSet = null)
        {
            // Starts from an earlier deposit: its FLAG_SOTTOTAGLIA '0' rows plus movements from
            // its date, minus the latest deposit's rows, go into SPECIEDISPONIBILI. A null dtSet
            // is replaced here, so callers may omit it or pass one to share.
            if (dtSet == null)
            {
                dtSet = new DataSet();
            }
            string row = "";
            string progrDep = "";
            DL_MV2J_DEP dms = new DL_MV2J_DEP();
            SqlCeConnection cmdDep = new SqlCeConnection(App.GB.connstr);
            try
            {
                // The latest deposit is looked up with App.GB.tonnoRosso rather than
                // flagTonnorosso, using the same two-step fallback; it is used only for the
                // subtraction below.
                progrDep = dms.selectMaxProgrNotInvi(App.GB.tonnoRosso);

                if (Utility_di_validazione.isEmpty(progrDep))
                {
                    progrDep = dms.selectMaxProgrInvi(App.GB.tonnoRosso);
                }

                // Without progrDepPrecedente, or when that deposit has no rows in
                // App.GB.tabellaPartenza, nothing is queried and dtSet comes back unchanged.
                if (!progrDepPrecedente.Equals(""))
                {
                    DataTable dtParziale = dms.selectConditionProgr(progrDepPrecedente, flagTonnorosso).Tables[App.GB.tabellaPartenza];
                    if (dtParziale.Rows.Count != 0)
                    {
                        var x1 = dtParziale.Rows[dtParziale.Rows.Count - 1].ItemArray;

                        row = getDataFormattata(x1[0].ToString());

                        // The union matches the first method's, but starts from progrDepPrecedente
                        // and compares DA_TI directly with a DateTime parameter instead of
                        // converting a string.
                        string sql = "SELECT SN, WT, NF, NQ, NB, S6, S8, 'DEP' AS DENOM, GE, ZONA_FAO, AREA_GSA FROM MV2JDSPE WHERE (PROGR = " + progrDepPrecedente + ") AND FLAG_SOTTOTAGLIA='0' " +
                        "UNION ALL " +
                        "SELECT SN, SUM(WT) AS WT, SUM(NF) AS NF, SUM(NQ) AS NQ, SUM(NB) AS NB, SUM(S6) AS S6, SUM(S8) AS S8, 'FAR' AS DENOM, GE, ZONA_FAO, AREA_GSA " +
                        "FROM MV2JFJCI_SPE WHERE (PROGR IN (SELECT FAR.PROGR FROM MV2J_FAR AS FAR INNER JOIN MV2JFCVT AS CVT ON FAR.PROGR = CVT.PROGR WHERE (FAR.DA_TI >= @dataDEP) AND (CVT.IR_CVT = @ir))) GROUP BY SN, NF, NQ, NB, S6, S8, GE, ZONA_FAO, AREA_GSA " +
                        "UNION ALL " +
                        "SELECT SN, SUM(WT) AS WT, SUM(NF) AS NF, SUM(NQ) AS NQ, SUM(NB) AS NB, 0 AS S6, 0 AS S8, 'FAR2' AS DENOM, GE, ZONA_FAO, AREA_GSA " +
                        "FROM MV2JFSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_FAR WHERE (DA_TI >= @dataDEP))) AND FLAG_SOTTOTAGLIA='0' GROUP BY SN, NF, NQ, NB, GE, ZONA_FAO, AREA_GSA " +
                        "UNION ALL " +
                        "SELECT SN, WT, NF, NQ, NB, S6, S8, 'TRA_P' AS DENOM, GE, ZONA_FAO, AREA_GSA " +
                        "FROM MV2JTSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA WHERE (DA_TI >= @dataDEP) AND IRT = @ir)) " +
                        "UNION ALL " +
                        "SELECT SN, -SUM(WT) AS WT, -SUM(NF) AS NF, -SUM(NQ) AS NQ, -SUM(NB) AS NB, -SUM(S6) AS S6, -SUM(S8) AS S8, 'TRA_N' AS DENOM, GE, ZONA_FAO, AREA_GSA " +
                        "FROM MV2JTSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA WHERE DA_TI >= @dataDEP AND RF = @ir)) GROUP BY SN, NF, NQ, NB, S6, S8, GE, ZONA_FAO, AREA_GSA ";

                        // Same flag-dependent choice of TRAS_N source as in the first method.
                        if (flagTonnorosso.Equals("1"))
                        {
                            sql += "UNION ALL SELECT SN, WT, NF, NQ, NB, S6, S8, 'TRAS_P' AS DENOM, GE, ZONA_FAO, AREA_GSA FROM MV2JRSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= @dataDEP) AND REC = @ir)) UNION ALL SELECT SN, -SUM(WT) AS WT, -SUM(NF) AS NF, -SUM(NQ) AS NQ, -SUM(NB) AS NB, -SUM(S6) AS S6, -SUM(S8) AS S8, 'TRAS_N' AS DENOM, GE, ZONA_FAO, AREA_GSA FROM MV2JRBTI_SPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= @dataDEP))) GROUP BY SN, GE, ZONA_FAO, AREA_GSA ";
                        }
                        else
                        {
                            sql += "UNION ALL SELECT SN, WT, NF, NQ, NB, S6, S8, 'TRAS_P' AS DENOM, GE, ZONA_FAO, AREA_GSA FROM MV2JRSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= @dataDEP) AND REC = @ir)) UNION ALL SELECT SN, -WT AS WT, -NF AS NF, -NQ AS NQ, -NB AS NB, -S6 AS S6, -S8 AS S8, 'TRAS_N' AS DENOM, GE, ZONA_FAO, AREA_GSA FROM MV2JRSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= @dataDEP) AND (DON = @ir))) ";
                        }

                        sql += "UNION ALL SELECT SN, -SUM(WT) AS WT, -SUM(NF) AS NF, -SUM(NQ) AS NQ, -SUM(NB) AS NB, -SUM(S6) AS S6, -SUM(S8) AS S8, 'LAN' AS DENOM, GE, ZONA_FAO, AREA_GSA FROM MV2JLSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_LAN WHERE DA_TI >= @dataDEP)) AND FLAG_SOTTOTAGLIA='0' GROUP BY SN, GE, ZONA_FAO, AREA_GSA ";

                        // Subtracting the latest deposit's rows leaves what is not found in it.
                        // Example: earlier DEP 200, LAN -50, latest DEP 120 gives TOT 30, which is
                        // kept. If both numbers name the same deposit, the two DEP parts cancel
                        // and only movements remain.
                        if (!String.IsNullOrEmpty(progrDep))
                        {
                            sql += "UNION ALL SELECT SN, -WT AS WT, -NF AS NF, -NQ AS NQ, -NB AS NB, -S6 AS S6, -S8 AS S8, 'DEP' AS DENOM, GE, ZONA_FAO, AREA_GSA FROM MV2JDSPE WHERE (PROGR = " + progrDep + ") AND FLAG_SOTTOTAGLIA='0' ";
                        }
                        // sql2 wraps the union in the same MV2JSPEC join, two-level grouping and
                        // positive-total filter as the first method; both DEP parts carry the DEP
                        // tag, so they are netted in the first grouping.
                        string sql2 = "SELECT DEF.SN AS SN, DEF.NAME AS NAME , DEF.TOT AS TOTALE, DEF.TOTNF AS TOTALENF , DEF.TOTNQ AS TOTALENQ, DEF.TOTNB AS TOTALENB, DEF.TOTS6 AS TOTALES6, DEF.TOTS8 AS TOTALES8, DEF.GE AS GE, DEF.ZONA_FAO AS ZONA_FAO, COALESCE(DEF.AREA_GSA, '') AS AREA_GSA FROM (  "
                            + " SELECT A.SN, A.NAME, SUM(A.TOTALE) AS TOT, SUM(A.TOTALENF) AS TOTNF, SUM(A.TOTALENQ) AS TOTNQ, SUM(A.TOTALENB) AS TOTNB, SUM(A.TOTALES6) AS TOTS6, SUM(A.TOTALES8) AS TOTS8, A.GE, A.ZONA_FAO AS ZONA_FAO, COALESCE(A.AREA_GSA, '') AS AREA_GSA  "
                            + " FROM (  "
                            + " SELECT TOT.SN, SUM(TOT.WT) as TOTALE, SUM(TOT.NF) as TOTALENF, SUM(TOT.NQ) as TOTALENQ, SUM(TOT.NB) as TOTALENB, SUM(TOT.S6) as TOTALES6, SUM(TOT.S8) as TOTALES8, TOT.DENOM, MV2JSPEC.NAME, TOT.GE, TOT.ZONA_FAO AS ZONA_FAO, COALESCE(TOT.AREA_GSA, '') AS AREA_GSA  "
                            + " FROM (" + sql + ") AS TOT, MV2JSPEC "
                            + " WHERE TOT.SN = MV2JSPEC.CODE  "
                            + "GROUP BY TOT.SN, TOT.DENOM, MV2JSPEC.NAME, TOT.GE, TOT.ZONA_FAO, TOT.AREA_GSA  ) AS A GROUP BY A.SN, A.NAME, A.GE, A.ZONA_FAO, A.AREA_GSA) AS DEF WHERE DEF.TOT > 0 OR (DEF.TOTNF > 0 OR DEF.TOTNQ > 0 OR DEF.TOTNB > 0 OR DEF.TOTS6 > 0 OR DEF.TOTS8 > 0 )";


                        SqlCeCommand sqlCom1 = new SqlCeCommand(sql2, cmdDep);
                        // ParseExact requires row in dd/MM/yyyy HH:mm:ss form. Any other form
                        // throws FormatException, which reaches the warning box before the table
                        // is filled.
                        DateTime dataDepMaggiore = DateTime.ParseExact(row, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                        sqlCom1.Parameters.AddWithValue("@dataDEP", dataDepMaggiore);
                        sqlCom1.Parameters.AddWithValue("@ir", App.GB.ir ?? "");

                        SqlCeDataAdapter a = new SqlCeDataAdapter();

                        cmdDep.Open();

                        a.SelectCommand = sqlCom1;
                        a.Fill(dtSet, "SPECIEDISPONIBILI");

                    }

                }

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                // Close is called only when the connection actually opened.
                if (cmdDep != null && cmdDep.State == ConnectionState.Open) cmdDep.Close();
            }
            return dtSet;
        }

        //restituisce tutte le specie

        public static DataSet specieDisponibiliTutteSottoTaglia(string data, string flagTonnorosso, DataSet dtSet,
            string progrDepStiva = "")
        {

            // Counterpart of the first method for FLAG_SOTTOTAGLIA '1' rows. Only the deposit,
            // FAR2 and LAN sources count, no source is filtered by @ir, and results go into
            // SPECIEDISPONIBILISOTTOTAGLIA of the caller's DataSet, which this method does not
            // create.
            string row = "";
            string progrDep = "";
            SqlCeConnection cmdDep = null;
            cmdDep = new SqlCeConnection(App.GB.connstr);
            DL_MV2J_DEP dms = new DL_MV2J_DEP();
            try
            {
                //seleziona la data dell'ultimo deposito

                if (progrDepStiva.Equals(""))
                {
                    // As in the first method, selectMaxProgrNotInvi is tried first and
                    // selectMaxProgrInvi only when isEmpty rejects its result.
                    progrDep = dms.selectMaxProgrNotInvi(flagTonnorosso);

                    if (Utility_di_validazione.isEmpty(progrDep))
                    {
                        progrDep = dms.selectMaxProgrInvi(flagTonnorosso);
                    }
                }
                else
                { progrDep = progrDepStiva; }


                // Repeats the fallback after both branches, so a progrDepStiva that isEmpty
                // rejects is also replaced by selectMaxProgrInvi's result.
                if (Utility_di_validazione.isEmpty(progrDep))
                {
                    progrDep = dms.selectMaxProgrInvi(flagTonnorosso);
                }

                if (!progrDep.Equals(""))
                {
                    // The deposit date comes from the last row of App.GB.tabellaPartenza, as in
                    // the first method; with no rows, @dataDEP is bound empty.
                    DataTable dtParziale = dms.selectConditionProgr(progrDep, flagTonnorosso).Tables[App.GB.tabellaPartenza];
                    {
                        if (dtParziale.Rows.Count != 0)
                        {
                            var x = dtParziale.Rows[dtParziale.Rows.Count - 1].ItemArray;

                            row = getDataFormattata(x[0].ToString());
                        }
                        // Three signed sources: the deposit's rows, FAR2 rows added and LAN rows
                        // subtracted from @dataDEP on. The join, grouping and positive filter
                        // match the ordinary query. Example: DEP 10 and LAN -4 leave TOT 6, which
                        // is kept.
                        string sql = "SELECT " +
                                       "DEF.SN AS SN, DEF.NAME AS NAME , DEF.TOT  AS TOTALE," +
                                       "DEF.TOTNF AS TOTALENF , DEF.TOTNQ AS TOTALENQ, " +
                                        "DEF.TOTNB AS TOTALENB, DEF.TOTS6 AS TOTALES6, DEF.TOTS8 AS TOTALES8,DEF.GE AS GE," +
                                        "DEF.ZONA_FAO AS ZONA_FAO,COALESCE(DEF.AREA_GSA, '') AS AREA_GSA " +
                                        "FROM " +
                                        "( " +
                                        "SELECT A.SN, A.NAME, SUM(A.TOTALE) AS TOT, SUM(A.TOTALENF) AS TOTNF, SUM(A.TOTALENQ) AS TOTNQ, SUM(A.TOTALENB) AS TOTNB, SUM(A.TOTALES6) AS TOTS6, SUM(A.TOTALES8) AS TOTS8,A.GE,A.ZONA_FAO AS ZONA_FAO,COALESCE(A.AREA_GSA, '') AS AREA_GSA " +
                                        "FROM " +
                                        "( " +
                                        "SELECT TOT.SN, SUM(TOT.WT ) as TOTALE, SUM(TOT.NF ) as TOTALENF, SUM(TOT.NQ ) as TOTALENQ, SUM(TOT.NB ) as TOTALENB, SUM(TOT.S6 ) as TOTALES6, SUM(TOT.S8 ) as TOTALES8, TOT.DENOM, MV2JSPEC.NAME,TOT.GE,TOT.ZONA_FAO AS ZONA_FAO,COALESCE(TOT.AREA_GSA, '') AS AREA_GSA " +
                                        "FROM " +
                                        "( " +
                                        "SELECT SN, WT,NF,NQ,NB,S6,S8, 'DEP' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JDSPE WHERE (PROGR = " + progrDep + ") AND FLAG_SOTTOTAGLIA='1' " +
                                        "UNION ALL " +
                                        "SELECT SN, SUM(WT) AS WT,SUM(NF) AS NF,SUM(NQ) AS NQ,SUM(NB) AS NB,0 AS S6,0 AS S8, 'FAR2' AS DENOM,GE,ZONA_FAO,AREA_GSA " +
                                        "FROM MV2JFSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_FAR WHERE (DA_TI >= CONVERT(DATETIME, @dataDEP, 103)) )) AND FLAG_SOTTOTAGLIA='1'  GROUP BY SN, NF, NQ, NB,GE,ZONA_FAO,AREA_GSA " +
                                        "UNION ALL " +
                                        "SELECT SN, - SUM( WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'LAN' AS DENOM,GE,ZONA_FAO,AREA_GSA " +
                                        "FROM MV2JLSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_LAN WHERE DA_TI >= CONVERT(DATETIME, @dataDEP, 103))) AND FLAG_SOTTOTAGLIA='1' GROUP BY SN, GE,ZONA_FAO,AREA_GSA" +
                                        ") AS TOT, MV2JSPEC " +
                                        "WHERE TOT.SN=MV2JSPEC.CODE " +
                                        "GROUP BY TOT.SN, TOT.DENOM, MV2JSPEC.NAME,TOT.GE,TOT.ZONA_FAO,TOT.AREA_GSA) AS A GROUP BY A.SN, A.NAME,A.GE,A.ZONA_FAO,A.AREA_GSA) AS DEF WHERE DEF.TOT > 0 OR (DEF.TOTNF >0 OR DEF.TOTNQ > 0 OR DEF.TOTNB > 0 OR DEF.TOTS6 > 0 OR DEF.TOTS8 > 0 )";




                        SqlCeCommand sqlCom1 = new SqlCeCommand(sql, cmdDep);
                        // Only @dataDEP is bound, still as a string for CONVERT style 103.
                        sqlCom1.Parameters.AddWithValue("@dataDEP", row);
                        SqlCeDataAdapter a = new SqlCeDataAdapter();

                        cmdDep.Open();

                        a.SelectCommand = sqlCom1;
                        // Writing into the caller's DataSet places the
                        // SPECIEDISPONIBILISOTTOTAGLIA table beside any SPECIEDISPONIBILI table
                        // already filled there.
                        a.Fill(dtSet, "SPECIEDISPONIBILISOTTOTAGLIA");

                    }

                }

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                cmdDep.Close();
            }
            return dtSet;
        }

        public static DataSet specieDisponibiliPartenzaTutteSottoTaglia(string data, string flagTonnorosso, DataSet dtSet, string progrDepPrecedente = "")
        {
            string row = "";
            string progrDep = "";
            SqlCeConnection cmdDep = new SqlCeConnection(App.GB.connstr);
            DL_MV2J_DEP dms = new DL_MV2J_DEP();
            try
            {
                // The latest deposit is looked up with App.GB.tonnoRosso, as in the other Partenza
                // method, and is used only for the subtraction.
                progrDep = dms.selectMaxProgrNotInvi(App.GB.tonnoRosso);
                if (Utility_di_validazione.isEmpty(progrDep))
                {
                    progrDep = dms.selectMaxProgrInvi(App.GB.tonnoRosso);
                }

                // Needs a non-empty progrDepPrecedente with at least one row in
                // App.GB.tabellaPartenza; otherwise dtSet is returned untouched.
                if (!progrDepPrecedente.Equals(""))
                {
                    DataTable dtParziale = dms.selectConditionProgr(progrDepPrecedente, flagTonnorosso).Tables[App.GB.tabellaPartenza];
                    if (dtParziale.Rows.Count != 0)
                    {


                        var x1 = dtParziale.Rows[dtParziale.Rows.Count - 1].ItemArray;

                        row = getDataFormattata(x1[0].ToString());

                        // Same three signed sources as specieDisponibiliTutteSottoTaglia, anchored
                        // on progrDepPrecedente and compared with a DateTime parameter.
                        string sql = "SELECT SN, WT, NF, NQ, NB, S6, S8, 'DEP' AS DENOM, GE, ZONA_FAO, AREA_GSA " +
                                     "FROM MV2JDSPE WHERE (PROGR = " + progrDepPrecedente + ") AND FLAG_SOTTOTAGLIA='1' " +
                                     "UNION ALL " +
                                     "SELECT SN, SUM(WT) AS WT, SUM(NF) AS NF, SUM(NQ) AS NQ, SUM(NB) AS NB, 0 AS S6, 0 AS S8, 'FAR2' AS DENOM, GE, ZONA_FAO, AREA_GSA " +
                                     "FROM MV2JFSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_FAR WHERE (DA_TI >= @dataDEP) )) AND FLAG_SOTTOTAGLIA='1' GROUP BY SN, NF, NQ, NB, GE, ZONA_FAO, AREA_GSA " +
                                     "UNION ALL " +
                                     "SELECT SN, -SUM(WT) AS WT, -SUM(NF) AS NF, -SUM(NQ) AS NQ, -SUM(NB) AS NB, -SUM(S6) AS S6, -SUM(S8) AS S8, 'LAN' AS DENOM, GE, ZONA_FAO, AREA_GSA " +
                                     "FROM MV2JLSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_LAN WHERE DA_TI >= @dataDEP )) AND FLAG_SOTTOTAGLIA='1' GROUP BY SN, GE, ZONA_FAO, AREA_GSA ";



                        if (!String.IsNullOrEmpty(progrDep))
                        {
                            // Example: earlier DEP 30, FAR2 5, LAN -10 and latest DEP 20 give TOT
                            // 5, which is kept; with a latest DEP of 25 the total is 0 and the row
                            // is dropped unless some count stays positive.
                            sql += "UNION ALL SELECT SN, -WT AS WT, -NF AS NF, -NQ AS NQ, -NB AS NB, -S6 AS S6, -S8 AS S8, 'DEP' AS DENOM, GE, ZONA_FAO, AREA_GSA FROM MV2JDSPE WHERE (PROGR = " + progrDep + ") AND FLAG_SOTTOTAGLIA='1' ";
                        }
                        string sql2 = "SELECT DEF.SN AS SN, DEF.NAME AS NAME , DEF.TOT AS TOTALE, DEF.TOTNF AS TOTALENF , DEF.TOTNQ AS TOTALENQ, DEF.TOTNB AS TOTALENB, DEF.TOTS6 AS TOTALES6, DEF.TOTS8 AS TOTALES8, DEF.GE AS GE, DEF.ZONA_FAO AS ZONA_FAO, COALESCE(DEF.AREA_GSA, '') AS AREA_GSA FROM (  "
                            + " SELECT A.SN, A.NAME, SUM(A.TOTALE) AS TOT, SUM(A.TOTALENF) AS TOTNF, SUM(A.TOTALENQ) AS TOTNQ, SUM(A.TOTALENB) AS TOTNB, SUM(A.TOTALES6) AS TOTS6, SUM(A.TOTALES8) AS TOTS8, A.GE, A.ZONA_FAO AS ZONA_FAO, COALESCE(A.AREA_GSA, '') AS AREA_GSA  "
                            + " FROM (  "
                            + " SELECT TOT.SN, SUM(TOT.WT) as TOTALE, SUM(TOT.NF) as TOTALENF, SUM(TOT.NQ) as TOTALENQ, SUM(TOT.NB) as TOTALENB, SUM(TOT.S6) as TOTALES6, SUM(TOT.S8) as TOTALES8, TOT.DENOM, MV2JSPEC.NAME, TOT.GE, TOT.ZONA_FAO AS ZONA_FAO, COALESCE(TOT.AREA_GSA, '') AS AREA_GSA  "
                            + " FROM (" + sql + ") AS TOT, MV2JSPEC "
                            + " WHERE TOT.SN = MV2JSPEC.CODE  "
                            + "GROUP BY TOT.SN, TOT.DENOM, MV2JSPEC.NAME, TOT.GE, TOT.ZONA_FAO, TOT.AREA_GSA  ) AS A GROUP BY A.SN, A.NAME, A.GE, A.ZONA_FAO, A.AREA_GSA) AS DEF WHERE DEF.TOT > 0 OR (DEF.TOTNF > 0 OR DEF.TOTNQ > 0 OR DEF.TOTNB > 0 OR DEF.TOTS6 > 0 OR DEF.TOTS8 > 0  )";

                        SqlCeCommand sqlCom1 = new SqlCeCommand(sql2, cmdDep);
                        // The date string must be in dd/MM/yyyy HH:mm:ss form, or FormatException
                        // ends in the warning box before anything is filled.
                        DateTime dataDepMaggiore = DateTime.ParseExact(row, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                        sqlCom1.Parameters.AddWithValue("@dataDEP", dataDepMaggiore);

                        SqlCeDataAdapter a = new SqlCeDataAdapter();

                        cmdDep.Open();

                        a.SelectCommand = sqlCom1;
                        // Rows are created in, or added to, SPECIEDISPONIBILISOTTOTAGLIA of the
                        // caller's DataSet.
                        a.Fill(dtSet, "SPECIEDISPONIBILISOTTOTAGLIA");

                    }

                }

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                // Close runs only for a connection that actually opened.
                if (cmdDep != null && cmdDep.State == ConnectionState.Open) cmdDep.Close();
            }
            return dtSet;
        }
    }
}
