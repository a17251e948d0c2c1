/*
 * Reads and writes the MV2JDSPE table of a SQL Server Compact database, keyed by a progressive
 * value passed as progr. Each method builds its own SqlCeConnection from App.GB.connstr, binds
 * named parameters, then either fills a DataSet table named "MV2JDSPE" or runs a non-query. Every
 * method except insertInizialex and restituisceMessaggio catches its own exceptions and shows them
 * in a message box, so callers get an empty DataSet, false or nothing back instead of an
 * exception. restituisceMessaggio reuses selectSpeciePartenza and splitZonaFao to turn the rows
 * into <AC> text blocks. insertInizialex fills the table from species totals returned by
 * Utility.specieDisponibiliPartenza.
 */
using elneTo.core;
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using System.Collections.Generic;
using elneTo.businessLayer;
using System.Data.Common;

namespace elneTo.dataLayer
{
    /// <summary>
    /// Has no fields and keeps no state between calls; each method opens and closes its own
    /// connection, so the methods can be called in any order.
    /// </summary>
    internal class DL_MV2JDSPE
    {
        //questo metodo esegue una query di selezione che restituisce le specie di partenza
        public DataSet selectSpeciePartenza(string progr)
        {
            // The DataSet is created before the try so it can still be returned after a failure;
            // in that case it may have no tables, which is why callers check Tables.Count before
            // reading Tables[0].
            DataSet dataset = new DataSet();
            try
            {
                string selectString;
                SqlCeCommand myCommand;
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();
                elneTo.core.sqlString ss = new elneTo.core.sqlString();
                // The SQL text comes from the T_MV2JDSPE.SELECT resource through
                // sqlString.getSqlString; it has to use the parameter name @PROGR bound below.
                selectString = ss.getSqlString(elneTo.Resources.T_MV2JDSPE.SELECT);
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                myCommand = new SqlCeCommand(selectString, conn);
                conn.Open();
                // progr is bound as a string through AddWithValue, so the provider infers the type
                // from the string value; update instead binds PROGR as an Int32.
                myCommand.Parameters.AddWithValue("@PROGR", progr);
                myDataAdapter.SelectCommand = myCommand;
                // The filled table is named "MV2JDSPE", but callers in this class read it as
                // Tables[0].
                myDataAdapter.Fill(dataset, "MV2JDSPE");
                conn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center);
            }
            return dataset;
        }

        //questo metodo esegue una query di selezione che restituisce le specie di partenza con nome specie e descrizione attrezzo
        public DataSet selectListaSpeciePartenza(string progr)
        {
            DataSet dataset = new DataSet();
            try
            {
                string selectString;
                SqlCeCommand myCommand;
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();
                core.sqlString ss = new core.sqlString();
                // Both joins are LEFT OUTER, so a row whose SN has no match in MV2JSPEC, or whose
                // GE has no match in MV2JATT2, still appears with NAME or DESC_GE null. In the
                // CASE, FLAG_SOTTOTAGLIA '1' gives 'BMS - SOTTOTAGLIA' and any other value, NULL
                // included, gives the legal-size label with its trailing space.
                selectString = @"
                SELECT sn,wt,nf,wl,fl,nq,nb,ge,mm,MV2JSPEC.NAME,progr,s6,s8, zona_fao,area_gsa,flag_sottotaglia,MV2JATT2.DENOM AS DESC_GE, ID_TRIP,
                CASE flag_sottotaglia WHEN '1' THEN 'BMS - SOTTOTAGLIA' ELSE 'LSC - TAGLIA LEGALE ' END AS DESC_SOTTOTAGLIA
                FROM   mv2jdspe
                LEFT OUTER JOIN mv2jspec ON mv2jdspe.sn = mv2jspec.code
                LEFT OUTER JOIN MV2JATT2 ON MV2JDSPE.GE = MV2JATT2.CODE2
                WHERE
                (MV2JDSPE.PROGR = @PROGR);";
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                myCommand = new SqlCeCommand(selectString, conn);
                conn.Open();
                myCommand.Parameters.AddWithValue("@PROGR", progr);
                myDataAdapter.SelectCommand = myCommand;
                myDataAdapter.Fill(dataset, "MV2JDSPE");
                conn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center);
            }
            return dataset;
        }

        //questo metodo esegue una query di selezione che restituisce le righe di partenza relative al tonno
        public DataSet selectTonnoPartenza(string progr)
        {
            DataSet dataset = new DataSet();
            try
            {
                string selectString;
                SqlCeCommand myCommand;
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();
                core.sqlString ss = new core.sqlString();
                //devo selezionare da MV2JDSPE e fare la left outer join per il nome con MV2JSPEC
                selectString = "SELECT SN, WT, NF, WL, FL, NQ, NB, GE, MM, MV2JSPEC.NAME, PROGR, S6, S8, ZONA_FAO, AREA_GSA, FLAG_SOTTOTAGLIA, ID_TRIP, CASE FLAG_SOTTOTAGLIA WHEN '1' THEN 'BMS - SOTTOTAGLIA' ELSE 'LSC - TAGLIA LEGALE ' END AS DESC_SOTTOTAGLIA FROM MV2JDSPE LEFT OUTER JOIN MV2JSPEC ON MV2JDSPE.SN = MV2JSPEC.CODE WHERE (PROGR = @PROGR AND MV2JDSPE.SN = 'BFT')";
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                myCommand = new SqlCeCommand(selectString, conn);
                conn.Open();
                myCommand.Parameters.AddWithValue("@PROGR", progr);
                myDataAdapter.SelectCommand = myCommand;
                myDataAdapter.Fill(dataset, "MV2JDSPE");
                conn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center);
            }
            return dataset;
        }

        //questo metodo esegue una query di cancellazione dal database
        public void delete(string progr,string sn,string flag_sottoTaglia)
        {
            try
            {
                string deleteString;
                SqlCeCommand myCommand;
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();
                sqlString ss = new sqlString();
                // The statement comes from the DELETE resource and receives three parameters;
                // deleteSelect uses inline SQL that also matches GE and ZONA_FAO.
                deleteString = ss.getSqlString(elneTo.Resources.T_MV2JDSPE.DELETE);
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                myCommand = new SqlCeCommand(deleteString, conn);
                conn.Open();
                myCommand.Parameters.AddWithValue("@PROGR", progr);
                myCommand.Parameters.AddWithValue("@SN", sn);
                myCommand.Parameters.AddWithValue("@FLAG_SOTTOTAGLIA", flag_sottoTaglia);
                // The affected-row count is discarded, so a delete that matches nothing is not
                // reported.
                myCommand.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message,"Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center);
            }
        }

        //questo metodo esegue una query di cancellazione dal database della riga selezionata
        public void deleteSelect(string progr, string sn, string flag_sottoTaglia, string GE, string ZONA_FAO)
        {
            try
            {
                string deleteString;
                SqlCeCommand myCommand;
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();
                sqlString ss = new sqlString();
                // Matches the same five columns that speciePresente checks. flag_sottoTaglia is
                // passed as text here and must equal the stored value, for example "1" or "0" as
                // speciePresente writes them. Under SQL equality, a row whose GE or ZONA_FAO is
                // NULL never matches.
                deleteString = @"DELETE FROM MV2JDSPE WHERE (PROGR = @PROGR) AND (SN = @SN) AND (FLAG_SOTTOTAGLIA = @FLAG_SOTTOTAGLIA) AND (GE = @GE)AND (ZONA_FAO = @ZONA_FAO)";
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                myCommand = new SqlCeCommand(deleteString, conn);
                conn.Open();
                myCommand.Parameters.AddWithValue("@PROGR", progr);
                myCommand.Parameters.AddWithValue("@SN", sn);
                myCommand.Parameters.AddWithValue("@FLAG_SOTTOTAGLIA", flag_sottoTaglia);
                myCommand.Parameters.AddWithValue("@GE", GE);
                myCommand.Parameters.AddWithValue("@ZONA_FAO", ZONA_FAO);
                myCommand.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center);
            }
        }

        //questo metodo esegue una query di aggiornamento dei dati tabella nel database
        public void update(String PROGR, string SN, string WT)
        {
            try
            {
                string updateString;
                SqlCeCommand myCommand;
                sqlString ss = new sqlString();
                // The statement comes from the UPDATE resource; WT is turned into a decimal by
                // Utility.ConverteToDecimal before binding.
                updateString = ss.getSqlString(elneTo.Resources.T_MV2JDSPE.UPDATE);
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                myCommand = new SqlCeCommand(updateString, conn);
                myCommand.Parameters.AddWithValue("@SN", SN);
                myCommand.Parameters.AddWithValue("@WT", Utility.ConverteToDecimal(WT));
                // PROGR is converted with Convert.ToInt32. Text that is not a number, or is
                // outside the Int32 range, throws, and the catch below reports it.
                myCommand.Parameters.AddWithValue("@PROGR", System.Data.SqlDbType.Int).Value = Convert.ToInt32(PROGR);
                // All parameters are added before Open; the order of these steps does not matter
                // as long as everything is in place before ExecuteNonQuery.
                conn.Open();
                myCommand.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message,"Errore",System.Windows.MessageBoxButton.OK,System.Windows.MessageBoxImage.Exclamation,System.Windows.TextAlignment.Center);
            }
        }

        //serve per selezionare le specie di partenza per lo sbarco
        public DataSet selectSpeciePartenzaPerSbarco(string progr)
        {
            DataSet dataset = new DataSet();
            try
            {
                string selectString;
                SqlCeCommand myCommand;
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();
                core.sqlString ss = new core.sqlString();
                // Same pattern as selectSpeciePartenza, but the text comes from the SELECTSBARCO
                // resource.
                selectString = ss.getSqlString(elneTo.Resources.T_MV2JDSPE.SELECTSBARCO);
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                myCommand = new SqlCeCommand(selectString, conn);
                conn.Open();
                myCommand.Parameters.AddWithValue("@PROGR", progr);
                myDataAdapter.SelectCommand = myCommand;
                myDataAdapter.Fill(dataset, "MV2JDSPE");
                conn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center);
            }
            return dataset;
        }

        //passa il progressivo, cerca e inserisce le specie di partenza
        public void insertInizialex(string progr, string tonnoRosso)
        {
            // This method has no try/catch, so an exception from the lookup or the inserts reaches
            // the caller. The rows come from Utility.specieDisponibiliPartenza for
            // App.GB.dataPartenza, and tonnoRosso is passed along to it.
            DataSet dsSpecieUscita = Utility.specieDisponibiliPartenza(App.GB.dataPartenza, tonnoRosso);
            // Both guards are needed: the DataSet can have no tables, and an existing table can be
            // empty; in either case nothing is inserted.
            if (dsSpecieUscita.Tables.Count != 0)
            {
                if (dsSpecieUscita.Tables[0].Rows.Count != 0)
                {
                    foreach (DataRow drSpecie in dsSpecieUscita.Tables[0].Rows)
                    {
                        string sn = drSpecie["SN"].ToString();
                        // The weight inserted is the TOTALE column of the source row.
                        string wt = drSpecie["TOTALE"].ToString();
                        string nf = null;
                        string nq = null;
                        string nb = null;
                        string s6 = null;
                        string s8 = null;
                        // The count columns TOTALENF, TOTALENQ, TOTALENB, TOTALES6 and TOTALES8
                        // are read only when tonnoRosso is exactly "1"; otherwise nf, nq, nb, s6
                        // and s8 stay null.
                        if (tonnoRosso.Equals("1"))
                        {
                            nf = drSpecie["TOTALENF"].ToString();
                            nq = drSpecie["TOTALENQ"].ToString();
                            nb = drSpecie["TOTALENB"].ToString();
                            s6 = drSpecie["TOTALES6"].ToString();
                            s8 = drSpecie["TOTALES8"].ToString();
                        }
                        // DBNull.ToString() returns "", so a row with a null or empty SN or TOTALE
                        // is skipped. The insert receives App.GB.ir, the collected values, nulls
                        // in the other positions, false and three empty strings. It does not check
                        // speciePresente first.
                        if (!sn.Equals("") && !wt.Equals(""))
                            Utility.insertSpeciePartenza(App.GB.ir, progr, sn, wt, nf, null, null, nq, nb, null, null, s6, s8, false, "", "", "");
                    }
                }
            }
        }

        //esegue una query di selezione che verifica se una specie è già presente o meno nel database
        public Boolean speciePresente(string codSpecie, string progr, bool flag_sottoTaglia, string attrezzo, string zonafao)
        {
            try
            {
                DataSet dsSpeciePartenza = new DataSet();
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();
                // The five-column WHERE clause is the same combination that deleteSelect uses, so
                // a true result means deleteSelect with the same values would hit at least one
                // row.
                SqlCeCommand mySqlCommand = new SqlCeCommand("SELECT SN FROM  MV2JDSPE WHERE (SN = @SN) AND (PROGR = @PROGR) AND (FLAG_SOTTOTAGLIA = @FLAG_SOTTOTAGLIA) AND  (GE = @GE) AND (ZONA_FAO = @ZONA_FAO)", conn);
                SqlCeDataAdapter mySqldataAdapter = new SqlCeDataAdapter();
                mySqlCommand.Parameters.AddWithValue("@SN", codSpecie);
                mySqlCommand.Parameters.AddWithValue("@PROGR", progr);
                // The bool is mapped to the text "1" or "0", the same coding that the CASE in the
                // select queries tests against '1'.
                if (flag_sottoTaglia)
                {
                    mySqlCommand.Parameters.AddWithValue("@FLAG_SOTTOTAGLIA", "1");
                }
                else
                {
                    mySqlCommand.Parameters.AddWithValue("@FLAG_SOTTOTAGLIA", "0");
                }
                mySqlCommand.Parameters.AddWithValue("@GE", attrezzo);
                mySqlCommand.Parameters.AddWithValue("@ZONA_FAO", zonafao);
                mySqldataAdapter.SelectCommand = mySqlCommand;
                mySqldataAdapter.Fill(dsSpeciePartenza, "CODICEPRESENTE");
                DataTable dtCodicePresente = dsSpeciePartenza.Tables["CODICEPRESENTE"];
                conn.Close();
                // Any returned row, one or more, counts as present.
                if (dtCodicePresente.Rows.Count != 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch(Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center);
                // A failed query is shown to the user and then reported as "not present", so a
                // caller cannot tell an error from a missing row.
                return false;
            }
        }

        /// <summary>
        /// Always returns exactly six entries. Missing segments are padded with "" and segments
        /// after the sixth are dropped. For example, "1.2.3" gives ["1","2","3","","",""], and
        /// "1.2.3.4.5.6.7" keeps only the first six. A null argument would throw at Split, which is
        /// why restituisceMessaggio calls this only for non-empty values.
        /// </summary>
        private List<string> splitZonaFao(string zonaFao)
        {
            string[] zonafao = zonaFao.Split('.');
            var row = new List<string>();
            for (int i = 0; i < 6; i++)
            {
                // The test is the same as i < zonafao.Length: index i exists only when the array
                // has at least i + 1 items.
                if (!(zonafao.Length < (i + 1)))
                {
                    row.Add(zonafao[i]);
                }
                else
                {
                    row.Add("");
                }
            }
            return row;
        }

        //questo metodo costruisce una stringa che conterrà le informazioni relative alle righe di MV2JDSPE
        //ritorna la stringa con le righe
        public String restituisceMessaggio(string progr)
        {
            // Starts empty and stays "" when the DataSet has no table or no rows, so an empty
            // result means nothing was found.
            string messaggio = "";
            try
            {
                // selectSpeciePartenza handles its own errors, so a failed query shows a message
                // box and yields an empty string here rather than an exception.
                DataSet dsSpecie = selectSpeciePartenza(progr);
                if (dsSpecie.Tables.Count != 0 && dsSpecie.Tables[0].Rows.Count != 0)
                {
                    string fao1;
                    string fao2;
                    string fao3;
                    string sottoZona;
                    string divisione;
                    string sottoDivisione;
                    for (int i = 0; i < dsSpecie.Tables[0].Rows.Count; i++)
                    {
                        // A DBNull ZONA_FAO also converts to "", so it takes the else branch and
                        // gives six empty parts.
                        if (dsSpecie.Tables[0].Rows[i]["ZONA_FAO"].ToString() != "")
                        {
                            var listZonaFao8 = splitZonaFao(dsSpecie.Tables[0].Rows[i]["ZONA_FAO"].ToString());
                            fao1 = listZonaFao8.ElementAt(0);
                            fao2 = listZonaFao8.ElementAt(1);
                            fao3 = listZonaFao8.ElementAt(2);
                            sottoZona = listZonaFao8.ElementAt(3);
                            divisione = listZonaFao8.ElementAt(4);
                            sottoDivisione = listZonaFao8.ElementAt(5);
                        }
                        else
                        {
                            fao1 = "";
                            fao2 = "";
                            fao3 = "";
                            sottoZona = "";
                            divisione = "";
                            sottoDivisione = "";
                        }
                        // Each row becomes one <AC>…</AC> block of 22 fields, each ending in ';'.
                        // The order is fixed: SN, WT, NF, WL, FL, NQ, NB, S6, S8, GE, MM, the six
                        // zone parts, FLAG_SOTTOTAGLIA, AREA_GSA, two empty fields and ID_TRIP.
                        // Inserting or moving a field shifts every later position.
                        messaggio+="<AC>";
                        messaggio += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsSpecie.Tables[0].Rows[i]["SN"].ToString() + ";");                      //5  
                        // WT and NQ go through ConverteDaObjectToStringaDecimal instead of
                        // ToString; every value, together with its separator, passes through
                        // SostituisciCaratteriNonPermessiXml.
                        messaggio += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(elneTo.businessLayer.Utility.ConverteDaObjectToStringaDecimal(dsSpecie.Tables[0].Rows[i]["WT"]) + ";");     //N.11
                        messaggio += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsSpecie.Tables[0].Rows[i]["NF"].ToString() + ";");                        //R.1
                        messaggio += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsSpecie.Tables[0].Rows[i]["WL"].ToString() + ";");                         //S.2
                        messaggio += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsSpecie.Tables[0].Rows[i]["FL"].ToString() + ";");                         //T.1
                        messaggio += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(elneTo.businessLayer.Utility.ConverteDaObjectToStringaDecimal(dsSpecie.Tables[0].Rows[i]["NQ"]) + ";");        //U.1
                        messaggio += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsSpecie.Tables[0].Rows[i]["NB"].ToString() + ";");                        //V.2
                        messaggio += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsSpecie.Tables[0].Rows[i]["S6"].ToString() + ";");                         //X.1
                        messaggio += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsSpecie.Tables[0].Rows[i]["S8"].ToString() + ";");                         //Y.1
                        messaggio += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsSpecie.Tables[0].Rows[i]["GE"].ToString() + ";");                         //Z.1
                        messaggio += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsSpecie.Tables[0].Rows[i]["MM"].ToString() + ";");                         //AA.1
                        messaggio += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(fao1 + ";");                                                              //AB.1
                        messaggio += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(fao2 + ";");                                                              //AC.1
                        messaggio += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(fao3 + ";");                                                              //AD.1
                        messaggio += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(sottoZona + ";");                                                        //AE.1
                        messaggio += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(divisione + ";");                                                         //AF.1
                        messaggio += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(sottoDivisione + ";");                                                    //AG.1
                        messaggio += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsSpecie.Tables[0].Rows[i]["FLAG_SOTTOTAGLIA"].ToString() + ";");         //AH.1
                        // The ";;;" closes AREA_GSA and adds two empty fields. For example,
                        // AREA_GSA "17" and ID_TRIP "5" produce "17;;;5;".
                        messaggio += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsSpecie.Tables[0].Rows[i]["AREA_GSA"].ToString() + ";;;");               //AI.1
                        messaggio += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsSpecie.Tables[0].Rows[i]["ID_TRIP"].ToString() + ";");                 //AL.1
                        messaggio += "</AC>";
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods, the error is written to the log and rethrown instead
                // of shown, so the caller has to handle it.
                elneTo.core.Log.LogWrite(ex.Message,elneTo.core.Log.logType.error,"","");
                throw ex;
            }
            return messaggio;
        }

        //questo metodo esegue una query di cancellazione dal database di tutte le specie di partenza
        public void deleteAll(string progr)
        {
            try
            {
                string deleteString;
                SqlCeCommand myCommand;
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();
                elneTo.core.sqlString ss = new elneTo.core.sqlString();
                // The statement comes from the DELETEALL resource and is bound only to @PROGR, so
                // it is meant to clear every row for that progressive, whatever its species, gear
                // or zone.
                deleteString = ss.getSqlString(elneTo.Resources.T_MV2JDSPE.DELETEALL);
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                myCommand = new SqlCeCommand(deleteString, conn);
                conn.Open();
                myCommand.Parameters.AddWithValue("@PROGR", progr);
                myCommand.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center);
            }
        }
    }
}
