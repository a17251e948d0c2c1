/*
 * Answers questions about the current fishing trip from the local SQL Server Compact database
 * whose connection string is App.GB.connstr. It decides whether a trip is in progress by comparing
 * the latest departure and return timestamps, and reads the ID_TRIP, PROGR and DA_TI of the
 * MV2J_DEP row with the highest PROGR. It also checks whether the reference departure has a
 * confirmed transmission, and loads the declaration rows still to send or already sent. For
 * bluefin tuna ('BFT') it nets quantities from departure, other movements and landings into the
 * catch still on board. Each method opens and closes its own connection, and most turn errors into
 * a warning box and an empty or false result.
 */
using System;
using log4net;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;


namespace elneTo.businessLayer
{
    partial class Utility
    {

        /// <summary>
        /// Trip-in-progress check for one FLAG_TONNOROSSO value. An empty flag is treated as "0",
        /// and the trip is open only when DL_MV2J_DEP.isPartito accepts the flag and the latest
        /// departure is strictly later than the latest return.
        /// </summary>
        public static bool isViaggioInCorso(string flagTonnoRosso)
        {
            if (flagTonnoRosso.Equals(""))
                flagTonnoRosso = "0";

            DataSet ds = new DataSet();
            DataSet ds1 = new DataSet();
            DateTime dataPartenza = new DateTime();
            DateTime dataRientro = new DateTime();

            try
            {
                DL_MV2J_DEP dep = new DL_MV2J_DEP();
                // Checked first, so the two MAX queries run only after a departure has been
                // recorded for this flag.
                if (!dep.isPartito(flagTonnoRosso))
                {
                    return false;
                }

                using SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                myConnection.Open();

                SqlCeCommand myCommandPartenza = new SqlCeCommand("SELECT MAX(DA_TI) AS DATA FROM MV2J_DEP WHERE (FLAG_TONNOROSSO = @FLAG_TONNOROSSO )  ", myConnection);
                myCommandPartenza.Parameters.AddWithValue("@FLAG_TONNOROSSO", flagTonnoRosso);
                SqlCeDataAdapter partenzaSDA = new SqlCeDataAdapter();
                partenzaSDA.SelectCommand = myCommandPartenza;
                partenzaSDA.Fill(ds, "PARTENZA");

                DataTable tabellaPartenza = ds.Tables["PARTENZA"];
                // MAX over no rows gives one row holding NULL, so a missing departure leaves
                // dataPartenza at DateTime.MinValue.
                if (tabellaPartenza.Rows.Count != 0)
                {
                    if (tabellaPartenza.Rows[0]["DATA"] != DBNull.Value)
                    {
                        dataPartenza = ((DateTime)tabellaPartenza.Rows[0]["DATA"]);
                    }
                }

                SqlCeCommand myCommandRientro = new SqlCeCommand("SELECT MAX(DA_TI) AS DATA FROM MV2J_RTP WHERE (FLAG_TONNOROSSO = @FLAG_TONNOROSSO )  ", myConnection);
                myCommandRientro.Parameters.AddWithValue("@FLAG_TONNOROSSO", flagTonnoRosso);
                SqlCeDataAdapter rientroSDA = new SqlCeDataAdapter();
                rientroSDA.SelectCommand = myCommandRientro;
                rientroSDA.Fill(ds1, "RIENTRO");

                DataTable tabellaRientro = ds1.Tables["RIENTRO"];
                // A trip with no return yet keeps dataRientro at DateTime.MinValue, so any real
                // departure date compares as later.
                if (tabellaRientro.Rows.Count != 0)
                {
                    if (tabellaRientro.Rows[0]["DATA"] != DBNull.Value)
                    {
                        dataRientro = ((DateTime)tabellaRientro.Rows[0]["DATA"]);
                    }
                }

                // Worked case: departure 10 May 08:00 and return 8 May gives CompareTo > 0, so
                // true. A return on 12 May gives false, and equal timestamps also give false.
                if (dataPartenza.CompareTo(dataRientro) > 0)
                {
                    return true;
                }

            }
            catch (Exception ex)
            {
                // Errors, including a cast failure on DATA, are shown to the user and the method
                // falls through to false.
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return false;
        }


        /// <summary>
        /// Tells whether the departure with the given PROGR is a bluefin tuna trip. A null or empty
        /// PROGR returns false without touching the database.
        /// </summary>
        public static bool verificaTonno(string progr)
        {

            if (progr == null || progr.Equals(""))
                return false;

            DataSet dsTonnoRosso = new DataSet();
            DataSet ds = new DataSet();

            string flagTonnoRosso = "";
            try
            {
                DL_MV2J_DEP dep = new DL_MV2J_DEP();

                using SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                myConnection.Open();
                SqlCeCommand myCommandFlagTR = new SqlCeCommand("SELECT FLAG_TONNOROSSO FROM MV2J_DEP WHERE (PROGR = @PROGR )  ", myConnection);
                myCommandFlagTR.Parameters.AddWithValue("@PROGR", progr);
                SqlCeDataAdapter tonnoRossoSDA = new SqlCeDataAdapter();
                tonnoRossoSDA.SelectCommand = myCommandFlagTR;
                tonnoRossoSDA.Fill(dsTonnoRosso, "FLAG_TONNOROSSO");

                DataTable tabellaFlagTR = dsTonnoRosso.Tables["FLAG_TONNOROSSO"];
                // Only the first matching row is read. With no matching row or a NULL flag,
                // flagTonnoRosso stays "" and the result is false.
                if (tabellaFlagTR.Rows.Count != 0)
                {
                    if (tabellaFlagTR.Rows[0]["FLAG_TONNOROSSO"] != DBNull.Value)
                    {
                        flagTonnoRosso = tabellaFlagTR.Rows[0]["FLAG_TONNOROSSO"].ToString();
                    }
                }

                // Only the exact string "1" counts as bluefin; any other stored value returns
                // false.
                if (flagTonnoRosso.Equals("1"))
                {

                    return true;
                }
                else
                {
                    return false;
                }


            }
            catch (Exception ex)
            {
                // Unlike the other readers here, a failure is both shown and turned into an
                // explicit false.
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
        }


        /// <summary>
        /// Returns the PROGR of the MV2J_DEP row that sorts highest, or "" when the table is empty,
        /// the value is NULL or the query fails. Failures go only to the log, with no message box.
        /// </summary>
        public static string getUltimoProgrDep()
        {
            System.String lastProgr = "";
            try
            {
                using(SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr))
                {
                    myConnection.Open();
                    using(SqlCeCommand myCommand = new SqlCeCommand("SELECT TOP 1 PROGR FROM MV2J_DEP ORDER BY PROGR DESC", myConnection))
                    {
                        using(SqlCeDataAdapter mySDA = new SqlCeDataAdapter(myCommand))
                        {
                            DataSet ds = new DataSet();
                            mySDA.Fill(ds, "PROGR");
                            if (ds.Tables["PROGR"].Rows.Count > 0)
                            {
                                DataRow dr = ds.Tables["PROGR"].Rows[0];
                                if (dr["PROGR"] != DBNull.Value)
                                {
                                    lastProgr = dr["PROGR"].ToString();
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                elneTo.core.Log.LogWrite("Errore getUltimoProgrDep: " + ex.Message, elneTo.core.Log.logType.error);
            }
            return lastProgr;
        }

        /// <summary>
        /// Reads ID_TRIP from the same top-PROGR departure row that getUltimoProgrDep picks. It
        /// returns "" when there is no row, the value is NULL or an error has been shown.
        /// </summary>
        public static string getIdTrip()
        {
            System.String id_trip = "";
            DataSet ds = new DataSet();
            try
            {
                DL_MV2J_DEP dep = new DL_MV2J_DEP();

                using SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                myConnection.Open();

                SqlCeCommand myCommandIdTripDep = new SqlCeCommand("SELECT TOP 1 ID_TRIP FROM MV2J_DEP ORDER BY PROGR DESC", myConnection);
                SqlCeDataAdapter dmvDepSDA = new SqlCeDataAdapter();
                dmvDepSDA.SelectCommand = myCommandIdTripDep;
                dmvDepSDA.Fill(ds, "ID_TRIP");

                DataTable tabellaPartenza = ds.Tables["ID_TRIP"];
                if (tabellaPartenza.Rows.Count != 0)
                {
                    if (tabellaPartenza.Rows[0]["ID_TRIP"] != DBNull.Value)
                    {
                        id_trip = tabellaPartenza.Rows[0]["ID_TRIP"].ToString();
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return id_trip;
        }

        /// <summary>
        /// Returns DA_TI of the top-PROGR departure as text. Because the value goes through
        /// ToString, its format follows the current culture rather than a fixed pattern.
        /// </summary>
        public static string getDataTrip()
        {
            System.String dataPartenza = "";

            DataSet dsDataPartenza = new DataSet();
            try
            {
                DL_MV2J_DEP dep = new DL_MV2J_DEP();

                using SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                myConnection.Open();

                SqlCeCommand myCommandDaTi = new SqlCeCommand("SELECT TOP 1 DA_TI FROM MV2J_DEP ORDER BY PROGR DESC", myConnection);
                SqlCeDataAdapter mySdaDaTi = new SqlCeDataAdapter();
                mySdaDaTi.SelectCommand = myCommandDaTi;
                mySdaDaTi.Fill(dsDataPartenza, "DA_TI");

                DataTable tabellaPartenza = dsDataPartenza.Tables["DA_TI"];
                if (tabellaPartenza.Rows.Count != 0)
                {
                    if (tabellaPartenza.Rows[0]["DA_TI"] != DBNull.Value)
                    {
                        dataPartenza = tabellaPartenza.Rows[0]["DA_TI"].ToString();
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return dataPartenza;
        }


        //verifica se il precedente viaggio è stato trasmesso
        public static bool isTrasmesso()
        {
            DL_MV2J_DEP depManager = new DL_MV2J_DEP();
            DL_FLUSSI_OUT transmissionManager = new DL_FLUSSI_OUT();

            // The reference departure is the highest unsent PROGR for App.GB.tonnoRosso; only when
            // none exists does the highest already-sent PROGR take its place.
            string max_progrNotInvi = depManager.selectMaxProgrNotInvi(App.GB.tonnoRosso);
            if (max_progrNotInvi == "")
            {
                max_progrNotInvi = depManager.selectMaxProgrInvi(App.GB.tonnoRosso);
            }
            // An empty COD_INVIO means the reference departure has no transmission record yet, so
            // the method returns false.
            string cod_invio = depManager.selectCodInvioFromLastProgr(max_progrNotInvi);

            if (cod_invio != "")
            {
                DataSet ds = transmissionManager.infoInvio(cod_invio);

                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        // Only the first row of the first table returned by infoInvio is checked,
                        // and the trip counts as transmitted only when CONFERMA_INVIO reads "1".
                        // Exceptions from these lookups are not caught here and reach the caller.
                        string isInviato = ds.Tables[0].Rows[0]["CONFERMA_INVIO"].ToString();

                        if (isInviato == "1")
                        {
                            return true;
                        }

                    }

                }

            }

            return false;
        }


        /// <summary>
        /// Overload using the global settings: isPartito is called with an empty flag, and the
        /// latest dates come from selectDataMax on the departure and return tables named in App.GB.
        /// It uses the same strict later-than rule as the flag overload.
        /// </summary>
        public static bool isViaggioInCorso()
        {
            try
            {
                DL_MV2J_DEP manager = new DL_MV2J_DEP();
                if (manager.isPartito(""))
                {

                    DateTime dataPartenza = selectDataMax(App.GB.tonnoRosso, App.GB.tabellaPartenza, "");
                    DateTime dataRientro = selectDataMax(App.GB.tonnoRosso, App.GB.tabellaRientro, "");

                    // When isPartito is true but the departure is not later than the return,
                    // control leaves the if and reaches the final false.
                    if (dataPartenza.CompareTo(dataRientro) > 0)
                    {
                        return true;
                    }

                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return false;
        }

        /// <summary>
        /// Maps DL_MV2JDGEA.haveTrapLine to the "S"/"N" text codes.
        /// </summary>
        public static String isTrapLineLLD()
        {
            DL_MV2JDGEA daoMV2JDGEA=new DL_MV2JDGEA();

            if(daoMV2JDGEA.haveTrapLine()){
                return "S";
            }else
                
                return "N";
            
        }

        /*
         * torna il dettaglio dell'ultima dichiarazione di stato di pesca
         */
        public static DataSet dettaglioUltimaDichiarazione(string ir, string flagTonnoRosso, string tabella)
        {

            
            // Returns rows of the named table that have no COD_INVIO yet, for the given IR and
            // FLAG_TONNOROSSO.
            DataSet ds = new DataSet();
            SqlCeConnection myConnection = null;
            try
            {
                myConnection = new SqlCeConnection(App.GB.connstr);
                // Only the table name is joined into the SQL text; IR and the flag go in as
                // parameters.
                string sql = "SELECT * FROM " + tabella +
                    " WHERE (COD_INVIO is null and IR=@IR and FLAG_TONNOROSSO=@FLAG_TONNOROSSO)";
                SqlCeCommand myCommand = new SqlCeCommand(sql, myConnection);
                myCommand.Parameters.AddWithValue("@IR", ir);
                myCommand.Parameters.AddWithValue("@FLAG_TONNOROSSO", flagTonnoRosso);

                SqlCeDataAdapter mySDA = new SqlCeDataAdapter();
                myConnection.Open();
                mySDA.SelectCommand = myCommand;
                // The result table is always named App.GB.tabellaPartenza, whatever tabella is, so
                // callers read it under that name.
                mySDA.Fill(ds, App.GB.tabellaPartenza);

            }
            catch (Exception ex)
            {
                // On failure the user is warned and an empty DataSet is returned. The finally
                // block closes the connection in both cases.
                MessageBoxEx.Show("Errore nel recupero della tabella" + tabella + ".Impossibile proseguire.\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);

            }
            finally{
                if (myConnection != null) myConnection.Close();
            }
            return ds;

        }


        /*
        * torna il dettaglio dell'ultima dichiarazione di stato di pesca
        */
        public static DataSet dettaglioUltimaDichiarazioneInviata(string ir, string flagTonnoRosso, string tabella, string id_viaggio)
        {


            // Counterpart of dettaglioUltimaDichiarazione for rows that already carry a COD_INVIO,
            // narrowed to one ID_TRIP.
            DataSet ds = new DataSet();
            SqlCeConnection myConnection = null;
            try
            {
                myConnection = new SqlCeConnection(App.GB.connstr);
                string sql = "SELECT * FROM " + tabella +
                    " WHERE (COD_INVIO is not null and IR=@IR and FLAG_TONNOROSSO=@FLAG_TONNOROSSO and ID_TRIP=@ID_TRIP)";
                SqlCeCommand myCommand = new SqlCeCommand(sql, myConnection);
                myCommand.Parameters.AddWithValue("@IR", ir);
                myCommand.Parameters.AddWithValue("@FLAG_TONNOROSSO", flagTonnoRosso);
                myCommand.Parameters.AddWithValue("@ID_TRIP", id_viaggio);

                SqlCeDataAdapter mySDA = new SqlCeDataAdapter();
                myConnection.Open();
                mySDA.SelectCommand = myCommand;
                // This result table is also named App.GB.tabellaPartenza regardless of the table
                // queried.
                mySDA.Fill(ds, App.GB.tabellaPartenza);

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero della tabella" + tabella + ".Impossibile proseguire.\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);

            }
            finally{
                if (myConnection != null) myConnection.Close();
            }
            return ds;

        }

        /// <summary>
        /// Computes the bluefin balance still on board, split by GE and by the undersize flag
        /// FLAG_SOTTOTAGLIA. The result is passed through formattaDisponibiliTonnoRossoSottoTaglia.
        /// </summary>
        private static DataSet specieDisponibiliTonnoRossoSottoTaglia(string tonnoRosso)
        {
            DataSet ds = new DataSet();

            string max_progrNotInvi = "";
           
            string data = "";
           
            SqlCeConnection myConnection = null;
            try
            {
                DL_MV2J_DEP dep = new DL_MV2J_DEP();
                // As in isTrasmesso, the reference departure is the highest unsent PROGR, falling
                // back to the highest sent one.
                max_progrNotInvi = dep.selectMaxProgrNotInvi(tonnoRosso);

                myConnection = new SqlCeConnection(App.GB.connstr);
                if (Utility_di_validazione.isEmpty(max_progrNotInvi))
                {
                    max_progrNotInvi = dep.selectMaxProgrInvi(tonnoRosso);
                }
                // With no departure at all the query is skipped. The formatter then receives an
                // empty DataSet.
                if (!max_progrNotInvi.Equals(""))
                {

                    DataTable dtDataMaxProgrNotInvi = dep.selectConditionProgr(max_progrNotInvi, tonnoRosso).Tables[App.GB.tabellaPartenza];

                    
                    if (dtDataMaxProgrNotInvi.Rows.Count != 0)
                    {

                        // The start date is the first column of the last row returned for that
                        // PROGR, rewritten by getDataFormattata. It must come out in the form
                        // CONVERT style 103 reads (dd/mm/yyyy), because every dated branch filters
                        // DA_TI >= that date.
                        object[] arr = dtDataMaxProgrNotInvi.Rows[dtDataMaxProgrNotInvi.Rows.Count - 1].ItemArray;
                        data = getDataFormattata(arr[0].ToString());
                    }




                // Each UNION ALL branch adds or subtracts one source. The departure's own species
                // rows (DEP) count as added. Also added are FAR rows joined to MV2JFCVT with
                // IR_CVT = @IR, TRA_P with IRT = @IR, and TRAS_P with REC = @IR. Subtracted are
                // TRA_N with RF = @IR, plus TRAS_N, DIS and LAN since the date. The middle level
                // sums per source, and the outer level sums sources per species, name, GE and
                // flag. Only BFT groups with at least one positive total survive. Example: DEP WT
                // 100, TRA_N WT 30, LAN WT 50 gives TOTALE 20, kept. Raise LAN to 100 and TOTALE
                // is -30, so the group is dropped unless another total is positive.
                SqlCeCommand myCommand = new SqlCeCommand("SELECT DEF.SN AS SN, DEF.NAME AS NAME , DEF.TOT  AS TOTALE, DEF.TOTNF AS TOTALENF , DEF.TOTNQ AS TOTALENQ, DEF.TOTNB AS TOTALENB, DEF.TOTS6 AS TOTALES6, DEF.TOTS8 AS TOTALES8,DEF.GE AS GE, DEF.FLAG_SOTTOTAGLIA AS  FLAG_SOTTOTAGLIA FROM ( SELECT A.SN, A.NAME, SUM(A.TOTALE) AS TOT, SUM(A.TOTALENF) AS TOTNF, SUM(A.TOTALENQ) AS TOTNQ, SUM(A.TOTALENB) AS TOTNB, SUM(A.TOTALES6) AS TOTS6, SUM(A.TOTALES8) AS TOTS8,A.GE,A.FLAG_SOTTOTAGLIA FROM ( SELECT TOT.SN, SUM(TOT.WT ) as TOTALE, SUM(TOT.NF ) as TOTALENF, SUM(TOT.NQ ) as TOTALENQ, SUM(TOT.NB ) as TOTALENB, SUM(TOT.S6 ) as TOTALES6, SUM(TOT.S8 ) as TOTALES8, TOT.DENOM, MV2JSPEC.NAME,TOT.GE, TOT.FLAG_SOTTOTAGLIA FROM ( SELECT SN, WT,NF,NQ,NB,S6,S8, 'DEP' AS DENOM,GE,FLAG_SOTTOTAGLIA FROM MV2JDSPE WHERE (PROGR = @PROGR) UNION ALL SELECT SN, SUM(WT) AS WT, SUM(NF) AS NF, SUM(NQ) AS NQ, SUM(NB) AS NB, SUM(S6) AS S6, SUM(S8) AS S8, 'FAR' AS DENOM,GE,0 AS FLAG_SOTTOTAGLIA FROM MV2JFJCI_SPE WHERE (PROGR IN (SELECT FAR.PROGR FROM MV2J_FAR AS FAR INNER JOIN MV2JFCVT AS CVT ON FAR.PROGR = CVT.PROGR WHERE (FAR.DA_TI >= CONVERT(DATETIME, @DATA, 103)) AND (CVT.IR_CVT = @IR) )) GROUP BY SN, NF, NQ, NB, S6, S8,GE UNION ALL SELECT SN, WT,NF,NQ,NB,S6,S8, 'TRA_P' AS DENOM,GE, 0 AS FLAG_SOTTOTAGLIA FROM MV2JTSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA WHERE (DA_TI >= CONVERT(DATETIME, @DATA, 103)) AND IRT = @IR)) UNION ALL SELECT SN, - SUM( WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'TRA_N' AS DENOM,GE, 0 AS FLAG_SOTTOTAGLIA FROM MV2JTSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA WHERE DA_TI >= CONVERT(DATETIME, @DATA, 103) AND RF = @IR)) GROUP BY SN, NF, NQ, NB, S6, S8,GE UNION ALL SELECT SN, WT,NF,NQ,NB,S6,S8, 'TRAS_P' AS DENOM,GE, 0 AS FLAG_SOTTOTAGLIA FROM MV2JRSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, @DATA, 103)) AND REC = @IR)) UNION ALL SELECT SN, - SUM(WT) AS WT,-SUM(NF) AS NF,- SUM(NQ) AS NQ,- SUM(NB) AS NB, -SUM(S6) AS S6, -SUM(S8) AS S8, 'TRAS_N' AS DENOM,GE, 0 AS FLAG_SOTTOTAGLIA FROM MV2JRBTI_SPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, @DATA, 103))))  GROUP BY SN,GE UNION ALL SELECT SN, - WT AS WT,-NF AS NF,-NQ AS NQ,-NB AS NB,-S6 AS S6,-S8 AS S8, 'DIS' AS DENOM,GE, 0 AS FLAG_SOTTOTAGLIA FROM MV2JSSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_DIS WHERE (DA_TI >= CONVERT(DATETIME, @DATA, 103)))) UNION ALL SELECT SN, - SUM( WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'LAN' AS DENOM,GE, FLAG_SOTTOTAGLIA FROM MV2JLSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_LAN WHERE DA_TI >= CONVERT(DATETIME, @DATA, 103))) GROUP BY SN, GE, FLAG_SOTTOTAGLIA) AS TOT, MV2JSPEC WHERE TOT.SN=MV2JSPEC.CODE GROUP BY TOT.SN, TOT.DENOM, MV2JSPEC.NAME,TOT.GE,TOT.FLAG_SOTTOTAGLIA) AS A GROUP BY A.SN, A.NAME,A.GE, A.FLAG_SOTTOTAGLIA) AS DEF WHERE DEF.SN = 'BFT' AND (DEF.TOT > 0 OR DEF.TOTNF >0 OR DEF.TOTNQ > 0 OR DEF.TOTNB > 0 OR DEF.TOTS6 > 0 OR DEF.TOTS8 > 0 )", myConnection);
                // Only DEP and LAN rows carry their own FLAG_SOTTOTAGLIA. Every other branch
                // writes 0, so those quantities net against the flag-0 group only.
                myCommand.Parameters.AddWithValue("@PROGR", max_progrNotInvi);
                myCommand.Parameters.AddWithValue("@DATA", data);
                // IR comes from App.GB.ir, not from an argument, so the balance is always for the
                // current vessel's register.
                myCommand.Parameters.AddWithValue("@IR", App.GB.ir);
                SqlCeDataAdapter specieDisponibiliTonnoRossoTotali= new SqlCeDataAdapter();
                myConnection.Open();
                specieDisponibiliTonnoRossoTotali.SelectCommand = myCommand;
                specieDisponibiliTonnoRossoTotali.Fill(ds, "SPECIEDISPONIBILI");
            }

            }
            catch (Exception ex)
            {
                // After a failure the warning is shown and the formatter still runs on whatever ds
                // already holds, usually nothing.
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally{
                 if (myConnection != null) myConnection.Close();
            }
            return formattaDisponibiliTonnoRossoSottoTaglia(ds);


        }


        /// <summary>
        /// Same netting as specieDisponibiliTonnoRossoSottoTaglia, but grouped by GE, ZONA_FAO and
        /// AREA_GSA instead of the undersize flag. The result is passed through
        /// formattaDisponibiliTonnoRosso.
        /// </summary>
        private static DataSet specieDisponibiliTonnoRosso(string data, string tonnoRosso)
        {
            DataSet ds = new DataSet();

            string max_progrNotInvi = "";

            string dataPartenza = "";
           
            SqlCeConnection myConnection = null;
            try
            {
                DL_MV2J_DEP dep = new DL_MV2J_DEP();
                max_progrNotInvi = dep.selectMaxProgrNotInvi(tonnoRosso);

                myConnection = new SqlCeConnection(App.GB.connstr);
                if (Utility_di_validazione.isEmpty(max_progrNotInvi))
                {
                    max_progrNotInvi = dep.selectMaxProgrInvi(tonnoRosso);
                }
                if (!max_progrNotInvi.Equals(""))
                {

                    // The start date comes from the last row that selectConditionProgr returns for
                    // the reference PROGR, in the table named App.GB.tabellaPartenza.
                    DataTable dtDataMaxProgrNotInvi = dep.selectConditionProgr(max_progrNotInvi, tonnoRosso).Tables[App.GB.tabellaPartenza];

                    
                     if (dtDataMaxProgrNotInvi.Rows.Count != 0)
                    {

                        object[] arr = dtDataMaxProgrNotInvi.Rows[dtDataMaxProgrNotInvi.Rows.Count - 1].ItemArray;
                        // The date is rebuilt by getDataFormattata into the style-103 text that
                        // every dated branch of the query compares DA_TI against.
                        dataPartenza = getDataFormattata(arr[0].ToString());
                    }


                



                // Every branch carries ZONA_FAO and AREA_GSA through its grouping, so one species
                // is split into separate rows per fishing zone and GSA area. A NULL AREA_GSA is
                // output as an empty string. The positive-total filter on BFT works as in the
                // undersize version: a zone whose landings exceed its intake in every measure
                // disappears from the result.
                SqlCeCommand myCommand = new SqlCeCommand("SELECT DEF.SN AS SN, DEF.NAME AS NAME , DEF.TOT  AS TOTALE, DEF.TOTNF AS TOTALENF , DEF.TOTNQ AS TOTALENQ, DEF.TOTNB AS TOTALENB, DEF.TOTS6 AS TOTALES6, DEF.TOTS8 AS TOTALES8,DEF.GE AS GE,DEF.ZONA_FAO AS ZONA_FAO,COALESCE(DEF.AREA_GSA, '') AS AREA_GSA FROM ( SELECT A.SN, A.NAME, SUM(A.TOTALE) AS TOT, SUM(A.TOTALENF) AS TOTNF, SUM(A.TOTALENQ) AS TOTNQ, SUM(A.TOTALENB) AS TOTNB, SUM(A.TOTALES6) AS TOTS6, SUM(A.TOTALES8) AS TOTS8,A.GE,A.ZONA_FAO AS ZONA_FAO,COALESCE(A.AREA_GSA, '') AS AREA_GSA FROM ( SELECT TOT.SN, SUM(TOT.WT ) as TOTALE, SUM(TOT.NF ) as TOTALENF, SUM(TOT.NQ ) as TOTALENQ, SUM(TOT.NB ) as TOTALENB, SUM(TOT.S6 ) as TOTALES6, SUM(TOT.S8 ) as TOTALES8, TOT.DENOM, MV2JSPEC.NAME,TOT.GE,TOT.ZONA_FAO AS ZONA_FAO,COALESCE(TOT.AREA_GSA, '') AS AREA_GSA FROM ( SELECT SN, WT,NF,NQ,NB,S6,S8, 'DEP' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JDSPE WHERE (PROGR = @PROGR) UNION ALL SELECT SN, SUM(WT) AS WT, SUM(NF) AS NF, SUM(NQ) AS NQ, SUM(NB) AS NB, SUM(S6) AS S6, SUM(S8) AS S8, 'FAR' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JFJCI_SPE WHERE (PROGR IN (SELECT FAR.PROGR FROM MV2J_FAR AS FAR INNER JOIN MV2JFCVT AS CVT ON FAR.PROGR = CVT.PROGR WHERE (FAR.DA_TI >= CONVERT(DATETIME, @DATA, 103)) AND (CVT.IR_CVT = @IR) )) GROUP BY SN, NF, NQ, NB, S6, S8,GE,ZONA_FAO,AREA_GSA UNION ALL SELECT SN, WT,NF,NQ,NB,S6,S8, 'TRA_P' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JTSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA WHERE (DA_TI >= CONVERT(DATETIME, @DATA, 103)) AND IRT = @IR)) UNION ALL SELECT SN, - SUM( WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'TRA_N' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JTSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA WHERE DA_TI >= CONVERT(DATETIME, @DATA, 103) AND RF = @IR)) GROUP BY SN, NF, NQ, NB, S6, S8,GE,ZONA_FAO,AREA_GSA UNION ALL SELECT SN, WT,NF,NQ,NB,S6,S8, 'TRAS_P' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JRSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, @DATA, 103)) AND REC = @IR)) UNION ALL SELECT SN, - SUM(WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'TRAS_N' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JRBTI_SPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC WHERE (DA_TI >= CONVERT(DATETIME, @DATA, 103)))) GROUP BY SN,GE,ZONA_FAO,AREA_GSA  UNION ALL SELECT SN, - WT AS WT,-NF AS NF,-NQ AS NQ,-NB AS NB,-S6 AS S6,-S8 AS S8, 'DIS' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JSSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_DIS WHERE (DA_TI >= CONVERT(DATETIME, @DATA, 103)))) UNION ALL SELECT SN, - SUM( WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'LAN' AS DENOM,GE,ZONA_FAO,AREA_GSA FROM MV2JLSPE WHERE (PROGR IN (SELECT PROGR FROM MV2J_LAN WHERE DA_TI >= CONVERT(DATETIME, @DATA, 103))) GROUP BY SN,GE,ZONA_FAO,AREA_GSA ) AS TOT, MV2JSPEC WHERE TOT.SN=MV2JSPEC.CODE GROUP BY TOT.SN, TOT.DENOM, MV2JSPEC.NAME,TOT.GE,TOT.AREA_GSA,TOT.ZONA_FAO) AS A GROUP BY A.SN, A.NAME,A.GE,A.AREA_GSA,A.ZONA_FAO) AS DEF WHERE DEF.SN = 'BFT' AND (DEF.TOT > 0 OR DEF.TOTNF >0 OR DEF.TOTNQ > 0 OR DEF.TOTNB > 0 OR DEF.TOTS6 > 0 OR DEF.TOTS8 > 0 )", myConnection);
                myCommand.Parameters.AddWithValue("@PROGR", max_progrNotInvi);
                myCommand.Parameters.AddWithValue("@DATA", dataPartenza);
                myCommand.Parameters.AddWithValue("@IR", App.GB.ir);
                SqlCeDataAdapter specieDisponibiliTonnoRossoTotali= new SqlCeDataAdapter();
                myConnection.Open();
                specieDisponibiliTonnoRossoTotali.SelectCommand = myCommand;
                specieDisponibiliTonnoRossoTotali.Fill(ds, "SPECIEDISPONIBILI");
            }

            }
            catch (Exception ex)
            {
                // The error is shown and the connection is closed in finally. The possibly empty
                // DataSet still goes to formattaDisponibiliTonnoRosso.
                MessageBoxEx.Show(ex.Message , "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally{
                 if (myConnection != null) myConnection.Close();
            }
            return formattaDisponibiliTonnoRosso(ds);


        }
    }
}
