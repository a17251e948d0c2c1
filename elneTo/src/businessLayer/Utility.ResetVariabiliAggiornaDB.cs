/*
 * Builds per-species availability DataSets from the SQL Server Compact database, lists the species
 * already recorded, clears groups of App.GB global fields after each kind of operation, and runs
 * database update scripts or backs up the database file. The three availability queries share one
 * pattern: take a reference PROGR from DL_MV2J_DEP, read the date of that record, then UNION ALL
 * signed quantities from several tables dated on or after it, and keep only groups whose totals
 * are positive. A query failure shows a warning box and returns whatever the DataSet already
 * holds. aggiornaDB runs script statements in order and stops at the first failure.
 * aggiornaStrutturaDB, for a database at version 1, copies the database file inside a try whose
 * handler restores from that backup only for an exception whose message is "errorCopy".
 */
namespace elneTo.businessLayer
{
    using System;
    using System.Configuration;
    using System.Data;
    using System.Data.SqlServerCe;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using elneTo.core;
    using elneTo.dataLayer;
    using elneTo.dataLayer.businessLayer;
    internal partial class Utility
    {
        /// <summary>
        /// Permette di selezionare la prima specie e GE per la pesca in entrata
        /// </summary>
        /// <param name="data"></param>
        /// <param name="flagTonnorosso"></param>
        /// <param name="specie"></param>
        /// <returns></returns>
        public static DataSet faoGsaDisponibiliTutteNonSottotaglia(string data, string flagTonnorosso, string specie)
        {
            // The DataSet is returned even when no reference PROGR is found or the query fails, so
            // in those cases the caller gets a DataSet without a SPECIEDISPONIBILI table.
            DataSet dtSet = new DataSet();
            string progressivoMax = "";
            string dataUltimaOperazione = "";
            SqlCeConnection connection = null;
            try
            {
                DL_MV2J_DEP dataL = new DL_MV2J_DEP();
                // The reference PROGR comes first from selectMaxProgrNotInvi. Only when that
                // result is empty does the code fall back to selectMaxProgrInvi below.
                progressivoMax = dataL.selectMaxProgrNotInvi(flagTonnorosso);
                connection = new SqlCeConnection(App.GB.connstr);

                //Se sul tonnorosso non ho approdo non invialto leggo il max dell'invialto
                if(Utility_di_validazione.isEmpty(progressivoMax))
                {
                    progressivoMax = dataL.selectMaxProgrInvi(flagTonnorosso);
                }

                // When neither lookup yields a PROGR, no query runs and an empty DataSet is
                // returned.
                if (!progressivoMax.Equals(""))
                {
                    // The first column of the last row for that PROGR in the
                    // App.GB.tabellaPartenza table supplies dataUltimaOperazione. If there is no
                    // row, the date stays "" and that empty text is still placed in every CONVERT
                    // below.
                    DataTable dataTableProgrTemp = dataL.selectConditionProgr(progressivoMax, flagTonnorosso).Tables[App.GB.tabellaPartenza];
                    if (dataTableProgrTemp.Rows.Count != 0)
                    {
                        object[] rowValues = dataTableProgrTemp.Rows[dataTableProgrTemp.Rows.Count - 1].ItemArray;
                        dataUltimaOperazione = getDataFormattata(rowValues[0].ToString());
                    }
                    // The innermost UNION ALL builds signed rows tagged by DENOM. MV2JDSPE rows of
                    // the reference PROGR give the starting quantities. FAR, FAR2, TRA_P and
                    // TRAS_P add to them, and TRA_N, TRAS_N and LAN subtract. Each branch is
                    // limited to the requested SN and to records whose DA_TI is on or after the
                    // date; CONVERT style 103 reads that text as day/month/year. The DEP, FAR2 and
                    // LAN branches take only FLAG_SOTTOTAGLIA='0'. The upper levels sum per DENOM,
                    // then per SN, NAME, GE, ZONA_FAO and AREA_GSA, where null and empty AREA_GSA
                    // merge. Example: DEP WT 100, FAR 30 and LAN 50 give TOTALE 80, so the group
                    // is kept.
                    string selectQuery = "SELECT DEF.SN AS SN, DEF.NAME AS NAME , DEF.TOT  AS TOTALE, DEF.TOTNF AS TOTALENF , DEF.TOTNQ AS TOTALENQ, DEF.TOTNB AS TOTALENB, DEF.TOTS6 AS TOTALES6, DEF.TOTS8 AS TOTALES8,DEF.GE AS GE,DEF.ZONA_FAO AS ZONA_FAO,COALESCE(DEF.AREA_GSA, '') AS AREA_GSA FROM ( SELECT A.SN, A.NAME, SUM(A.TOTALE) AS TOT, SUM(A.TOTALENF) AS TOTNF, SUM(A.TOTALENQ) AS TOTNQ, SUM(A.TOTALENB) AS TOTNB, SUM(A.TOTALES6) AS TOTS6, SUM(A.TOTALES8) AS TOTS8,A.GE,A.ZONA_FAO AS ZONA_FAO,COALESCE(A.AREA_GSA, '') AS AREA_GSA FROM ( SELECT TOT.SN, SUM(TOT.WT ) as TOTALE, SUM(TOT.NF ) as TOTALENF, SUM(TOT.NQ ) as TOTALENQ, SUM(TOT.NB ) as TOTALENB, SUM(TOT.S6 ) as TOTALES6, SUM(TOT.S8 ) as TOTALES8, TOT.DENOM, MV2JSPEC.NAME,TOT.GE,TOT.ZONA_FAO AS ZONA_FAO,COALESCE(TOT.AREA_GSA, '') AS AREA_GSA FROM ( SELECT SN, WT,NF,NQ,NB,S6,S8, 'DEP' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JDSPE WHERE (PROGR = " +
                  progressivoMax + " AND SN = @specie) AND FLAG_SOTTOTAGLIA='0' " +
                  "UNION ALL SELECT SN, SUM(WT) AS WT, SUM(NF) AS NF, SUM(NQ) AS NQ, SUM(NB) AS NB, SUM(S6) AS S6, SUM(S8) AS S8, 'FAR' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JFJCI_SPE WHERE (PROGR IN (SELECT FAR.PROGR FROM MV2J_FAR AS FAR INNER JOIN MV2JFCVT AS CVT ON FAR.PROGR = CVT.PROGR WHERE (FAR.DA_TI >= CONVERT(DATETIME, '" +
                  dataUltimaOperazione + "', 103)) AND (CVT.IR_CVT = @ir) ) AND SN = @specie) GROUP BY SN, NF, NQ, NB, S6, S8,GE,ZONA_FAO,AREA_GSA " +
                  "UNION ALL SELECT SN, SUM(WT) AS WT,SUM(NF) AS NF,SUM(NQ) AS NQ,SUM(NB) AS NB,0 AS S6,0 AS S8, 'FAR2' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JFSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_FAR WHERE (DA_TI >= CONVERT(DATETIME, '" +
                  dataUltimaOperazione + "', 103)) )) AND FLAG_SOTTOTAGLIA='0' AND SN = @specie GROUP BY SN, NF, NQ, NB,GE,ZONA_FAO,AREA_GSA " +
                  "UNION ALL SELECT SN, WT,NF,NQ,NB,S6,S8, 'TRA_P' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JTSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA WHERE (DA_TI >= CONVERT(DATETIME, '" + dataUltimaOperazione + "', 103)) AND IRT = @ir) AND SN = @specie) " +
                  "UNION ALL SELECT SN, - SUM( WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'TRA_N' AS DENOM,GE,ZONA_FAO,AREA_GSA  FROM MV2JTSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA WHERE DA_TI >= CONVERT(DATETIME, '" + dataUltimaOperazione + "', 103) AND RF = @ir) AND SN = @specie) GROUP BY SN, NF, NQ, NB, S6, S8,GE,ZONA_FAO,AREA_GSA " +
                  ((flagTonnorosso.Equals("1")) ? "UNION ALL SELECT SN, WT,NF,NQ,NB,S6,S8, 'TRAS_P' AS DENOM,GE,ZONA_FAO,AREA_GSA  FROM MV2JRSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, '" + dataUltimaOperazione + "', 103)) AND REC = @ir) AND SN = @specie) " +
                  "UNION ALL SELECT SN, -SUM(WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'TRAS_N' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JRBTI_SPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, '" + dataUltimaOperazione + "', 103))) AND SN = @specie) GROUP BY SN,GE,ZONA_FAO,AREA_GSA " : //Tonno rosso
                  "UNION ALL SELECT SN, WT,NF,NQ,NB,S6,S8, 'TRAS_P' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JRSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, '" + dataUltimaOperazione + "', 103)) AND REC = @ir) AND SN = @specie) " +                               //Tutti gli atri
                  "UNION ALL SELECT SN, - WT AS WT,-NF AS NF,-NQ AS NQ,-NB AS NB,-S6 AS S6,-S8 AS S8, 'TRAS_N' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JRSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, '" + dataUltimaOperazione + "', 103)) AND (DON = @ir)) AND SN = @specie) ") +
                  "UNION ALL SELECT SN, - SUM( WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'LAN' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JLSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_LAN WHERE DA_TI >= CONVERT(DATETIME, '" + dataUltimaOperazione + "', 103)))  AND SN = @specie AND FLAG_SOTTOTAGLIA='0' GROUP BY SN,GE,ZONA_FAO,AREA_GSA ) AS TOT, MV2JSPEC WHERE TOT.SN=MV2JSPEC.CODE GROUP BY TOT.SN, TOT.DENOM, MV2JSPEC.NAME,TOT.GE,TOT.ZONA_FAO,TOT.AREA_GSA) AS A GROUP BY A.SN, A.NAME,A.GE,A.ZONA_FAO,A.AREA_GSA) AS DEF WHERE DEF.TOT > 0 OR (DEF.TOTNF >0 OR DEF.TOTNQ > 0 OR DEF.TOTNB > 0 OR DEF.TOTS6 > 0 OR DEF.TOTS8 > 0 )";

                    // In the text above, flagTonnorosso "1" makes TRAS_N subtract MV2JRBTI_SPE
                    // rows of every RLC record after the date, whatever its DON. Any other flag
                    // subtracts MV2JRSPE rows where DON = @ir.
                    SqlCeCommand selectCommand = new SqlCeCommand(selectQuery, connection);
                    // Species and vessel values are bound as parameters. A null species is
                    // compared as an empty string.
                    selectCommand.Parameters.AddWithValue("@specie", specie ?? "");
                    selectCommand.Parameters.AddWithValue("@ir", App.GB.ir ?? "");
                    SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                    // The connection is opened only here, just before Fill, after the query text
                    // has been built.
                    connection.Open();
                    adapter.SelectCommand = selectCommand;
                    adapter.Fill(dtSet, "SPECIEDISPONIBILI");

                }
            }
            catch (Exception err)
            {
                // Errors are reported to the user instead of thrown. The caller can tell a failure
                // from "no data" only by the missing table.
                MessageBoxEx.Show(err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                connection.Close();
            }
            return dtSet;
        }


        /// <summary>
        /// Permette di selezionare la prima specie e GE per la pesca in entrata
        /// </summary>
        /// <param name="data"></param>
        /// <param name="flagTonnorosso"></param>
        /// <param name="specie"></param>
        /// <returns></returns>
        public static DataSet faoGsaDisponibiliTutteSottoTaglia(string data, string flagTonnorosso, DataSet dtSet, string specie)
        {
            // This method fills the DataSet passed in rather than a new one. Passing the result of
            // faoGsaDisponibiliTutteNonSottotaglia puts SPECIEDISPONIBILI and
            // SPECIEDISPONIBILISOTTOTAGLIA side by side in one DataSet.
            string progressivoMax = "";
            string dataUltimaOperazione = "";
            SqlCeConnection connection = null;
            try
            {
                DL_MV2J_DEP dataL = new DL_MV2J_DEP();
                // This is the same reference PROGR and date lookup as the other method, so for the
                // same flag both tables measure from the same starting record.
                progressivoMax = dataL.selectMaxProgrNotInvi(flagTonnorosso);
                connection = new SqlCeConnection(App.GB.connstr);
                //Se sul tonnorosso non ho approdo non invialto leggo il max dell'invialto
                if(Utility_di_validazione.isEmpty(progressivoMax))
                {
                    progressivoMax = dataL.selectMaxProgrInvi(flagTonnorosso);
                }

                if (!progressivoMax.Equals(""))
                {
                    DataTable dataTableProgrTemp = dataL.selectConditionProgr(progressivoMax, flagTonnorosso).Tables[App.GB.tabellaPartenza];
                    if (dataTableProgrTemp.Rows.Count != 0)
                    {
                        object[] rowValues = dataTableProgrTemp.Rows[dataTableProgrTemp.Rows.Count - 1].ItemArray;
                        dataUltimaOperazione = getDataFormattata(rowValues[0].ToString());
                    }
                    // There are only three branches here: DEP rows of the reference PROGR, FAR2
                    // additions from MV2JFSPE, and LAN subtractions, each with
                    // FLAG_SOTTOTAGLIA='1'. No transfer branches appear, and flagTonnorosso does
                    // not change the text. Example: DEP WT 20, FAR2 5 and LAN 25 give TOTALE 0,
                    // and the group is dropped unless a count total is positive.
                    string selectQuery = "SELECT DEF.SN AS SN, DEF.NAME AS NAME , DEF.TOT  AS TOTALE, DEF.TOTNF AS TOTALENF , DEF.TOTNQ AS TOTALENQ, DEF.TOTNB AS TOTALENB, DEF.TOTS6 AS TOTALES6, DEF.TOTS8 AS TOTALES8,DEF.GE AS GE,DEF.ZONA_FAO AS ZONA_FAO,COALESCE(DEF.AREA_GSA, '') AS AREA_GSA FROM ( SELECT A.SN, A.NAME, SUM(A.TOTALE) AS TOT, SUM(A.TOTALENF) AS TOTNF, SUM(A.TOTALENQ) AS TOTNQ, SUM(A.TOTALENB) AS TOTNB, SUM(A.TOTALES6) AS TOTS6, SUM(A.TOTALES8) AS TOTS8,A.GE,A.ZONA_FAO AS ZONA_FAO,COALESCE(A.AREA_GSA, '') AS AREA_GSA FROM ( SELECT TOT.SN, SUM(TOT.WT ) as TOTALE, SUM(TOT.NF ) as TOTALENF, SUM(TOT.NQ ) as TOTALENQ, SUM(TOT.NB ) as TOTALENB, SUM(TOT.S6 ) as TOTALES6, SUM(TOT.S8 ) as TOTALES8, TOT.DENOM, MV2JSPEC.NAME,TOT.GE,TOT.ZONA_FAO AS ZONA_FAO,COALESCE(TOT.AREA_GSA, '') AS AREA_GSA FROM ( SELECT SN, WT,NF,NQ,NB,S6,S8, 'DEP' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JDSPE WHERE (PROGR = " +
                              progressivoMax + " AND SN = @specie) AND FLAG_SOTTOTAGLIA='1' " +
                              "UNION ALL SELECT SN, SUM(WT) AS WT,SUM(NF) AS NF,SUM(NQ) AS NQ,SUM(NB) AS NB,0 AS S6,0 AS S8, 'FAR2' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JFSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_FAR WHERE (DA_TI >= CONVERT(DATETIME, '" +
                              dataUltimaOperazione + "', 103)) ))  AND SN = @specie AND FLAG_SOTTOTAGLIA='1' GROUP BY SN, NF, NQ, NB,GE,ZONA_FAO,AREA_GSA " +
                              "UNION ALL SELECT SN, - SUM( WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'LAN' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JLSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_LAN WHERE DA_TI >= CONVERT(DATETIME, '" + dataUltimaOperazione + "', 103)))  AND SN = @specie AND FLAG_SOTTOTAGLIA='1' GROUP BY SN, GE,ZONA_FAO,AREA_GSA ) AS TOT, MV2JSPEC WHERE TOT.SN=MV2JSPEC.CODE GROUP BY TOT.SN, TOT.DENOM, MV2JSPEC.NAME,TOT.GE,TOT.ZONA_FAO,TOT.AREA_GSA) AS A GROUP BY A.SN, A.NAME,A.GE,A.ZONA_FAO,A.AREA_GSA) AS DEF WHERE DEF.TOT > 0 OR (DEF.TOTNF >0 OR DEF.TOTNQ > 0 OR DEF.TOTNB > 0 OR DEF.TOTS6 > 0 OR DEF.TOTS8 > 0 )";

                    SqlCeCommand selectCommand = new SqlCeCommand(selectQuery, connection);
                    // Only @specie is bound, because this query text has no @ir.
                    selectCommand.Parameters.AddWithValue("@specie", specie ?? "");
                    SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                    connection.Open();
                    adapter.SelectCommand = selectCommand;
                    // Fill adds rows to the table of that name in the given DataSet. Calling twice
                    // on the same DataSet appends to the existing table.
                    adapter.Fill(dtSet, "SPECIEDISPONIBILISOTTOTAGLIA");
                }
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                if (connection != null) connection.Close();
            }
            return dtSet;
        }

        public static DataSet selectUltimeSpecie(string tabella, string codiceDichiarazione, bool attrezzo)
        {
            // A new, empty DataSet is returned when tabella is empty.
            DataSet dtSet = new DataSet();
            SqlCeConnection connection = null;
            try
            {
                connection = new SqlCeConnection(App.GB.connstr);
                // tabella and codiceDichiarazione are pasted into the SQL text. tabella must name
                // a table with SN, WT and PROGR columns, plus GE when attrezzo is set. An empty
                // codiceDichiarazione leaves "<>)" in the text, and the query error ends in the
                // message box.
                if (!Utility_di_validazione.isEmpty(tabella))
                {

                    string selectQuery;
                    // With attrezzo, the query joins MV2JATT2 on CODE2 = GE and groups by GE as
                    // well, so a species appears once per gear code with that gear's DENOM as
                    // NOME_ATTREZZO. Otherwise there is one row per species. Both forms skip the
                    // given PROGR and code BFT, and sort by summed WT descending, so the first row
                    // is the heaviest species. NAME reads "name - code".
                    if (attrezzo)
                        selectQuery = "SELECT SUM(" + tabella + ".WT) AS PESOMAGGIORE, " + tabella + ".SN, MV2JSPEC.NAME + ' - ' + " + tabella + ".SN AS NAME,GE,A.DENOM AS NOME_ATTREZZO  FROM " + tabella + ",MV2JSPEC,MV2JATT2 A WHERE  A.CODE2=GE AND " + tabella + ".SN = MV2JSPEC.CODE AND (" + tabella + ".PROGR <>" + codiceDichiarazione +
                            ")  AND MV2JSPEC.CODE <> 'BFT' GROUP BY " + tabella + ".SN, MV2JSPEC.NAME,GE,A.DENOM ORDER BY PESOMAGGIORE DESC";
                    else
                        selectQuery = "SELECT SUM(" + tabella + ".WT) AS PESOMAGGIORE, " + tabella + ".SN, MV2JSPEC.NAME + ' - ' + " + tabella + ".SN AS NAME  FROM " + tabella + ",MV2JSPEC WHERE " + tabella + ".SN = MV2JSPEC.CODE AND (" + tabella + ".PROGR <>" + codiceDichiarazione +
                            ") AND MV2JSPEC.CODE <> 'BFT' GROUP BY " + tabella + ".SN, MV2JSPEC.NAME ORDER BY PESOMAGGIORE DESC";

                    SqlCeCommand selectCommand = new SqlCeCommand(selectQuery, connection);
                    SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                    connection.Open();
                    adapter.SelectCommand = selectCommand;
                    adapter.Fill(dtSet, "ULTIMESPECIE");
                }
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                connection.Close();
            }
            return dtSet;
        }

        private static DataSet specieDisponibiliPartenzaPri(string data, string tonnoRosso)
        {
            DataSet dtSet = new DataSet();
            string progressivoMax = "";
            string dataUltimaOperazione = "";
            SqlCeConnection connection = null;
            try
            {
                DL_MV2J_DEP dataL = new DL_MV2J_DEP();
                // The reference PROGR comes from selectProgrPenultimaDep with no fallback. An
                // empty result skips the query and returns an empty DataSet.
                progressivoMax = dataL.selectProgrPenultimaDep(tonnoRosso);
                connection = new SqlCeConnection(App.GB.connstr);
                if (!Utility_di_validazione.isEmpty(progressivoMax))
                {
                    DataTable dataTableProgrTemp = dataL.selectConditionProgr(progressivoMax, tonnoRosso).Tables[App.GB.tabellaPartenza];
                    if (dataTableProgrTemp.Rows.Count != 0)
                    {
                        object[] rowValues = dataTableProgrTemp.Rows[dataTableProgrTemp.Rows.Count - 1].ItemArray;
                        dataUltimaOperazione = getDataFormattata(rowValues[0].ToString());
                    }
                    // This uses the same signed UNION ALL scheme with WT only, grouped per SN and
                    // NAME with no GE, zone or FLAG_SOTTOTAGLIA distinction. An extra DIS branch
                    // subtracts MV2JSSPE rows, and TRAS_N always uses DON = @ir. Example: DEP 50,
                    // TRA_P 10 and DIS 15 give TOTALE 45, which is kept because it is above 0.
                    SqlCeCommand selectCommand = new SqlCeCommand("SELECT DEF.SN AS SN, DEF.NAME AS NAME , DEF.TOT  AS TOTALE FROM ( SELECT A.SN, A.NAME, SUM(A.TOTALE) AS TOT FROM ( SELECT TOT.SN, SUM(TOT.WT ) as TOTALE, TOT.DENOM, MV2JSPEC.NAME FROM ( SELECT SN, WT, 'DEP' AS DENOM FROM MV2JDSPE WHERE (PROGR = " + progressivoMax + ") " +
                    "UNION ALL SELECT SN, SUM(WT) AS WT, 'FAR' AS DENOM FROM MV2JFSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_FAR WHERE (DA_TI >= CONVERT(DATETIME, '" + dataUltimaOperazione + "', 103)) )) GROUP BY SN " +
                    "UNION ALL SELECT SN, WT, 'TRA_P' AS DENOM FROM MV2JTSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA WHERE (DA_TI >= CONVERT(DATETIME, '" + dataUltimaOperazione + "', 103)) AND IRT = @ir)) " +
                    "UNION ALL SELECT SN, - SUM(WT) AS WT, 'TRA_N' AS DENOM FROM MV2JTSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA WHERE (DA_TI >= CONVERT(DATETIME, '" + dataUltimaOperazione + "', 103)) AND (RF = @ir))) GROUP BY SN " +
                    "UNION ALL SELECT SN, WT, 'TRAS_P' AS DENOM FROM MV2JRSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, '" + dataUltimaOperazione + "', 103)) AND REC = @ir)) " +
                    "UNION ALL SELECT SN, - WT AS WT, 'TRAS_N' AS DENOM FROM MV2JRSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, '" + dataUltimaOperazione + "', 103)) AND (DON = @ir))) " +
                    "UNION ALL SELECT SN, - WT AS WT, 'DIS' AS DENOM FROM MV2JSSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_DIS WHERE (DA_TI >= CONVERT(DATETIME, '" + dataUltimaOperazione + "', 103)))) " +
                    "UNION ALL SELECT SN, - SUM(WT) AS WT, 'LAN' AS DENOM FROM MV2JLSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_LAN WHERE (DA_TI >= CONVERT(DATETIME, '" + dataUltimaOperazione + "', 103)))) GROUP BY SN ) AS TOT, MV2JSPEC WHERE TOT.SN=MV2JSPEC.CODE GROUP BY TOT.SN, TOT.DENOM, MV2JSPEC.NAME) AS A GROUP BY A.SN, A.NAME) AS DEF WHERE DEF.TOT > 0 ", connection);
                    // @ir is the only parameter in this text. A null App.GB.ir is bound as "".
                    selectCommand.Parameters.AddWithValue("@ir", App.GB.ir ?? "");
                    SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                    connection.Open();
                    adapter.SelectCommand = selectCommand;
                    adapter.Fill(dtSet, "SPECIEDISPONIBILI");
                }
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                if (connection != null) connection.Close();
            }
            return dtSet;
        }

        /// <summary>
        /// Prepends '0' until the length reaches n. Example: ("7", 3) gives "007". A value already
        /// n or more long, or any n of 0 or less, comes back unchanged. A null val throws on the
        /// Length read.
        /// </summary>
        public static string paddingLeft(string val, int n)
        {
            while (val.Length < n)
                val = '0' + val;
            return val;
        }

        /// <summary>
        /// Questo metodo si occupa di resettare i valori delle variabili globali dopo l'invio della sessione del trasbordo.
        /// </summary>
        public static void resetVariabiliGlobaliTrasbordo()
        {
            // Strings are cleared to "" and flags to false. The shared fields nomePorto,
            // codicePorto and codiceAttrezzo are cleared as well, so anything reading them
            // afterwards sees empty strings.
            App.GB.progressivoTrasbordo = "";
            App.GB.codicePortoTrasbordo = "";
            App.GB.portoTrasbordo = "";
            App.GB.isTrasbordoModificato = false;
            App.GB.isPortoTrasbordoModificato = false;
            App.GB.flagPosizioneGPSTrasbordo = false;
            App.GB.flagPosizioneTrasbordo = false;
            App.GB.cbTipoPortoTrasbordo = "";
            App.GB.luogoTrasbordo = "";
            App.GB.dataTrasbordo = "";
            App.GB.oraTrasbordo = "";
            App.GB.cbTipoNaveTrasbordo = "";
            App.GB.codicePaeseRicTrasbordo = "";
            App.GB.nomePaeseRicTrasbordo = "";
            App.GB.IdUERicTrasbordo = "";
            App.GB.IdIMORicTrasbordo = "";
            App.GB.IdRadioRicTrasbordo = "";
            App.GB.codicePaeseCedTrasbordo = "";
            App.GB.nomePaeseCedTrasbordo = "";
            App.GB.IdUECedTrasbordo = "";
            App.GB.IdIMOCedTrasbordo = "";
            App.GB.IdRadioCedTrasbordo = "";
            App.GB.latitudineTrasbordo = "";
            App.GB.longitudineTrasbordo = "";
            App.GB.nomeSpecieTrasbordo = "";
            App.GB.codiceSpecieTrasbordo = "";
            App.GB.quantitaTrasbordo = "";
            App.GB.nomePorto = "";
            App.GB.codicePorto = "";
            App.GB.codiceAttrezzo = "";
        }

        /// <summary>
        /// Metodo per resettare i valori di rigetto
        /// </summary>
        public static void resetVariabiliGlobaliRigetto()
        {
            // isNuovoRigetto is set to true rather than false, so the next discard entry starts as
            // new. The rest are cleared.
            App.GB.isNuovoRigetto = true;
            App.GB.isRigettoModificato = false;
            App.GB.flagPosizioneGPSRigetto = false;
            App.GB.flagPosizioneRigetto = false;
            App.GB.dataRigetto = "";
            App.GB.oraRigetto = "";
            App.GB.latitudineRigetto = "";
            App.GB.longitudineRigetto = "";
            App.GB.progressivoRigetto = "";
            App.GB.codiceSpecieRigetto = "";
            App.GB.nomeSpecieRigetto = "";
            App.GB.quantitaDispRigetto = "";
            App.GB.cancellaRigetto = false;

        }

        /// <summary>
        /// Metodo per resettare i valori di sbarco
        /// </summary>
        public static void resetVariabiliGlobaliSbarco()
        {
            App.GB.nomeSpec = "";
            App.GB.codiceSpec = "";
            App.GB.quantitaSpecie = "";
            App.GB.datetimeSbarco = "";
            App.GB.sbarcoInserito = false;
            // portoItalianoEstero is also cleared by the rientro, notifica and partenza resets.
            // Calling any of them wipes a value set during another of these operations.
            App.GB.portoItalianoEstero = "";
            App.GB.flagImballaggioSpecie = "";
            App.GB.codiceSbarco = "";

        }

        /// <summary>
        /// Metodo per resettare i valori di rientro
        /// </summary>
        public static void resetVariabiliGlobaliRientro()
        {
            // Both rientroInserito and rientroInviato go back to false, so the rientro counts as
            // neither entered nor sent.
            App.GB.codiceRientro = "";
            App.GB.datetimeRientro = "";
            App.GB.motivoRientro = "";
            App.GB.rientroInserito = false;
            App.GB.portoItalianoEstero = "";
            App.GB.rientroInviato = false;

        }

        /// <summary>
        /// Metodo per resettare i valori della notifica
        /// </summary>
        public static void resetVariabiliGlobaliNotificaPreventiva()
        {
            // This clears the notifica dates and reason and marks the notifica as not entered.
            App.GB.motivoScalo = "";
            App.GB.datetimeRientroNotifica = "";
            App.GB.datetimeSbarcoNotifica = "";
            App.GB.notificaInserita = false;
            App.GB.portoItalianoEstero = "";
        }

        /// <summary>
        /// Metodo per resettare i valori della partenza
        /// </summary>
        public static void resetVariabiliGlobaliPartenza()
        {

            // This clears the partenza date, port and code and marks it as not entered.
            App.GB.datetimePartenza = "";
            App.GB.portoPartenza = "";
            App.GB.partenzaInserita = false;
            App.GB.portoItalianoEstero = "";
            App.GB.codicePartenza = "";
        }
        /// <summary>
        /// Metodo per resettare le variabili globali della pescata
        /// </summary>
        public static void resetVariabiliGlobaliPescata()
        {
            // Only progressivoPescata is cleared; no other pescata field is touched here.
            App.GB.progressivoPescata = "";
        }

        /// <summary>
        /// Verifiche se ci sono modifiche al database da effettuare in base alla versione
        /// </summary>
        /// <param name="fileName">Il nome del file che contiene il codice sql da eseguire</param>
        /// <param name="connessione">La stringa di connessione del database (se manca, App.GB.connstr)</param>
        /// <returns></returns>
        public static bool aggiornaDB(string fileName, string connessione = null)

        {
            // getSqlStringLines turns the file into an array of statements. They run in array
            // order on one connection and one reused command.
            sqlString ss = new sqlString();
            string[] sqlstringArray = ss.getSqlStringLines(fileName);

            SqlCeConnection conn = null;
            // A null connessione falls back to App.GB.connstr. The Open call is outside any try,
            // so a failure to open reaches the caller as an exception instead of a false return.
            conn = new SqlCeConnection(connessione ?? App.GB.connstr);
            conn.Open();
            SqlCeCommand cmd = conn.CreateCommand();

            // Each statement takes effect on its own. Example: for statements A, B and C with B
            // failing, A stays applied, C never runs, and the method returns false.
            foreach (string sql in sqlstringArray)
            {
                // Only exact empty strings are skipped; any other string is sent to
                // ExecuteNonQuery.
                if (!sql.Equals(""))
                {
                    try
                    {
                        cmd.CommandText = sql;
                        // The statement is logged before it runs, so after a failure the last
                        // logged statement is the one that failed.
                        Log.LogWrite("ExecuteNonQuery:" + cmd.CommandText + " ", Log.logType.info);
                        cmd.ExecuteNonQuery();
                    }
                    catch(Exception eee)
                    {
                        Log.LogWrite("Errore aggiornaDB: " + eee.Message, Log.logType.error);
                        // The connection is closed before the early return, because the Close
                        // after the loop is not reached on this path.
                        conn.Close();
                        return false;
                    }
                }
            }
            conn.Close();

            return true;
        }
        /// <summary>
        /// Metodo che cerca di aggiornare la struttura del database
        /// </summary>
        /// <param name="versioneDB"></param>
        public static void aggiornaStrutturaDB(int versioneDB)
        {
            // Only versioneDB 1 starts the version-2 step (1 + 1 == 2). Any other value does
            // nothing.
            if (versioneDB +1  == 2)
            {
                updateToVersion2(versioneDB);
            }
        }

        /// <summary>
        ///  Metodo che aggiorna il database alla versione 2.0
        /// </summary>
        /// <param name="versioneDB"></param>
        private static void updateToVersion2(int versioneDB)
        {
            // Restore runs only when an exception from copyDB has the exact message "errorCopy".
            // Other exceptions are dropped without a message.
            try
            {
                copyDB(versioneDB);
            }
            catch (Exception ex)
            {
                try
                {
                    if (ex.Message.Equals("errorCopy"))
                    {
                        ripristinaDB(versioneDB);
                    }
                }
                catch (Exception e1)
                {
                    // Errors that ripristinaDB does not handle itself, such as non-IO exceptions,
                    // end up here as a warning box.
                    MessageBoxEx.Show(e1.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                }
            }
        }

        /// <summary>
        /// Metodo che crea una copia del database
        /// </summary>
        private static void copyDB(int versioneDB)
        {
            // The database folder comes from the pathPermanentDb app setting. The backup name
            // carries the version, e.g. version 1 gives GiornaleDiBordo_BACKUP_vers1.sdf in the
            // same folder.
            string pathPermanentDb = ConfigurationManager.AppSettings["pathPermanentDb"];
            string pathPermanentDbBg = pathPermanentDb + "\\GiornaleDiBordo_BACKUP_vers" + versioneDB + ".sdf";

            try
            {
                // File.Copy without overwrite throws when that backup file already exists from an
                // earlier run. That case lands in the catch below.
                File.Copy(pathPermanentDb + "\\GiornaleDiBordo.sdf", pathPermanentDbBg);
            }
            catch (Exception)
            {
                // A failed copy ends here with a warning box to the user.
                MessageBoxEx.Show("Errore durante il backup del database. Impossibile proseguire. " , "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
        }

        /// <summary>
        /// Metodo per ripristinare il database precedente nel caso in cui ci fossero errori
        /// </summary>
        private static void ripristinaDB(int versioneDBRipristino)
        {
            // The backup name is built the same way as in copyDB, so the same version number finds
            // the same file.
            string pathPermanentDb = ConfigurationManager.AppSettings["pathPermanentDb"];
            string pathPermanentDbBg = pathPermanentDb + "\\GiornaleDiBordo_BACKUP_vers" + versioneDBRipristino + ".sdf";
            string pathPermanentDb1 = pathPermanentDb + "\\GiornaleDiBordo.sdf";
            // Nothing happens when the live database file is missing.
            if (File.Exists(pathPermanentDb + "\\GiornaleDiBordo.sdf"))
                {

                    try
                    {
                        // Each step runs only if the previous one left the expected state. The
                        // live file is deleted, the backup is copied into its place, and the
                        // backup is deleted only once the new live file exists.
                        File.Delete(pathPermanentDb + "\\GiornaleDiBordo.sdf");
                        if (!File.Exists(pathPermanentDb + "\\GiornaleDiBordo.sdf"))
                        {
                            File.Copy(pathPermanentDbBg, pathPermanentDb + "\\GiornaleDiBordo.sdf");
                            if (File.Exists( pathPermanentDb + "\\GiornaleDiBordo.sdf"))
                            {
                                File.Delete(pathPermanentDbBg);
                            }
                        }
                    }
                    catch (IOException)
                    {
                        // Only IOException is handled here. Other exceptions propagate to the
                        // handler in updateToVersion2.
                        MessageBoxEx.Show("Errore ripristino db", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                    }
            }
        }

    }
}
