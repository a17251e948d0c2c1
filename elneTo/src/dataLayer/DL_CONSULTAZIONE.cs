/*
 * Read-only queries behind the consultation page. Each method opens a SQL Server Compact
 * connection, runs a SELECT and returns the rows in a DataSet. On any exception it shows the
 * message in a MessageBoxEx dialog and returns whatever the DataSet holds at that point instead of
 * throwing. Send records (ID_INVIO, request time, send time, confirmation) come from the database
 * at App.GB.connstrFlussi, and declarations from the one at App.GB.connstr. The listing methods
 * chain: first the send codes in a date range are fetched, then each code is looked up across the
 * declaration tables, and the per-code DataSets are merged into one.
 */
using System;
using System.Globalization;
using log4net;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;
using System.Collections;

namespace elneTo.dataLayer
{
    /// <summary>
    /// Holds no fields, so each call builds its own connection and returns a fresh DataSet. Callers
    /// should check Tables.Count, since after an early error the DataSet may have no tables at all.
    /// </summary>
    class DL_CONSULTAZIONE
    {
        /*
        *   selectListaSpeciePesca()
        *   Metodo che seleziona le specie di pesca presenti in una mappatura
        */
        public DataSet selectListaSpeciePesca(Int32 progr)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                elneTo.core.sqlString sq = new elneTo.core.sqlString();
                // The SQL text comes from the CONSULTAZIONE resource through
                // sqlString.getSqlString and must contain the @PROGR placeholder bound below.
                String sqlString = sq.getSqlString(Resources.CONSULTAZIONE.SELECTSPECIEPESCA);
                SqlCeCommand cmd = new SqlCeCommand(sqlString, conn);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = cmd;
                // Fill names the result table CONSULTAZIONE; if an exception occurs before this
                // point, the returned DataSet has no tables.
                da.Fill(ds, "CONSULTAZIONE");
                conn.Close();
                return ds;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return ds;
            }
        }


        /*
         * selectDataInvio()
         * Metodo che seleziona la data e l'ora di invio selezionato dalla pagina di consultazione
         * in input riceve l'id dell'invio selezionato
         */
        public DataSet selectDataInvio(int id_invio)
        {
            DataSet ds = new DataSet();
            try
            {
                // Send dates are read from the flows database, hence connstrFlussi rather than
                // connstr.
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstrFlussi);
                elneTo.core.sqlString sq = new elneTo.core.sqlString();
                String sqlString = sq.getSqlString(Resources.CONSULTAZIONE.SELECTDATAINVIO);
                SqlCeCommand cmd = new SqlCeCommand(sqlString, conn);
                cmd.Parameters.AddWithValue("@ID_INVIO", id_invio);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "CONSULTAZIONE");
                conn.Close();
                return ds;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return ds;
            }
        }

        /*
        * selectListaCodInvio()
        * Metodo che restituisce i codici invio effettuati nell'intervallo di date
        * in input riceve gli estremi del range di date
        */
        #region
        // restituisce gli invii fatti in un solo giorno
        public DataSet selectListaCodInvio(string data)
        {
            string dataString = data;
            // ad alla data inserita un giorno per considerare anche i codici inviati a inizio
            // della giornata successiva
            DateTime giorno = Convert.ToDateTime(data);
            // Convert.ToDateTime parses the text with the current culture, while the result is
            // written with it-IT as dd/MM/yyyy to suit SQL style 103. AddDays handles month and
            // year ends, so the last day of a month becomes the first day of the next.
            giorno = giorno.AddDays(1);

            // The original text becomes the lower bound and the next day the inclusive upper
            // bound, so a row stamped exactly at midnight of the following day is returned too.
            return selectListaCodInvio(dataString, giorno.ToString("dd/MM/yyyy", new CultureInfo("it-IT")));
        }

        // restituisce gli invii fatti in un intervallo di date
        public DataSet selectListaCodInvio(string data1, string data2)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection conn;
                conn = new SqlCeConnection(App.GB.connstrFlussi);

                // DATA_RICHIESTA is returned as text: style 108 yields hh:mi:ss and nvarchar(5)
                // truncates it to hh:mi. DATA_INVIO and CONFERMA_INVIO come back unconverted. The
                // engine parses @DATA1 with style 103, so it must be written day first.
                String sqlString = "SELECT ID_INVIO,CONVERT(nvarchar(5), DATA_RICHIESTA, 108) as DATA_RICHIESTA, DATA_INVIO, CONFERMA_INVIO " +
                                                "FROM FLUSSI_OUT " +
                                                "WHERE (DATA_RICHIESTA >= CONVERT(DATETIME, @DATA1, 103)) ";
                // An empty data2 leaves the range open-ended, returning every send from data1
                // onward. The parameter is added only when its clause is, so the two checks must
                // stay in step. A null data2 throws here and ends in the catch.
                if (!data2.Equals(""))
                    sqlString += " AND (DATA_RICHIESTA <= CONVERT(DATETIME, @DATA2, 103))";
                SqlCeCommand cmd = new SqlCeCommand(sqlString, conn);
                cmd.Parameters.AddWithValue("@DATA1", data1);
                if (!data2.Equals(""))
                    cmd.Parameters.AddWithValue("@DATA2", data2);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "CONSULTAZIONE");
                conn.Close();
                return ds;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return ds;
            }
        }
        #endregion

        /*
         * selectListaDich()
         * Metodo che restituisce i dati delle dichiarazioni inviate in una data
         */
        #region
        // dichiarazioni in un giorno
        public DataSet selectListaDich(string data)
        {
            string dataString = data;
            // ad alla data inserita un giorno per considerare anche i codici inviati a inizio
            // della giornata successiva
            DateTime giorno = Convert.ToDateTime(data);
            giorno = giorno.AddDays(1);

            return selectListaDich(dataString, giorno.ToString("dd/MM/yyyy", new CultureInfo("it-IT")));
        }

        // dichiarazioni in un intervallo di giorni
        public DataSet selectListaDich(string data1, string data2)
        {
            DataSet listaProgr = new DataSet();
            DataSet listaCodInvio = new DataSet();
            DataSet ds = new DataSet();
            // Each send row supplies the code plus the request time, send time and confirmation
            // that selectDichDaInvio copies onto every declaration row of that send.
            listaCodInvio = selectListaCodInvio(data1, data2);
            // Tables[0] exists only if the query succeeded; after a failed query listaCodInvio has
            // no tables and an empty DataSet is returned.
            if (listaCodInvio.Tables.Count != 0 && listaCodInvio.Tables[0].Rows.Count != 0)
            {
                for (int i = 0; i < listaCodInvio.Tables[0].Rows.Count; i++)
                {
                    string id_invio = listaCodInvio.Tables[0].Rows[i]["ID_INVIO"].ToString();
                    string dataRichiesta = listaCodInvio.Tables[0].Rows[i]["DATA_RICHIESTA"].ToString();
                    string dataInvio = listaCodInvio.Tables[0].Rows[i]["DATA_INVIO"].ToString();
                    string confInvio = listaCodInvio.Tables[0].Rows[i]["CONFERMA_INVIO"].ToString();
                    listaProgr = selectDichDaInvio(id_invio, dataRichiesta, dataInvio, confInvio);
                    // Merge unions the per-send results: their tables share the name
                    // CONSULTAZIONE, so rows from every send land in one table, and columns
                    // present in only some results are added to its schema.
                    ds.Merge(listaProgr);
                }
            }
            return ds;
        }

        /// <summary>
        /// Looks up one send code in every table listed in App.GB.tabelleDichiarazioni, whose keys
        /// are bracketed table names and whose values become the TABELLA label. The connection is
        /// opened once and shared by every adapter, which leaves an already open connection open.
        /// </summary>
        public DataSet selectDichDaInvio(string codInvio, string dataRichiesta, string dataInvio, string conferma)
        {
            DataSet ds = new DataSet();
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();

                /* uso il dictionary delle tabelle e faccio scorrere ogni lemento all'interno di esso per
                    * ottenere ogni singola tabella delle dichiarazioni
                    */
                foreach (DictionaryEntry entry in App.GB.tabelleDichiarazioni)
                {
                    // inserisco la prima colonna che riporta la tabella di origine
                    SqlCeCommand cmd;

                    // There are three column shapes. MV2J_FAR labels a row 'Posizione in Mare'
                    // instead of its description when FLAG_POSIZIONE12 is 'SI'. MV2J_FAR and
                    // MV2J_IN_OUT return no FLAG_POSIZIONE12 column, while every other table gets
                    // a constant 'NO' one.
                    if (entry.Key.Equals("[MV2J_FAR]"))
                    {
                        cmd = new SqlCeCommand(
                        "SELECT CASE WHEN FLAG_POSIZIONE12 = 'SI' THEN 'Posizione in Mare' ELSE '" + entry.Value + "' END as TABELLA, " +
                        "PROGR, COD_INVIO, " +
                        "'" + dataRichiesta + "' as ORA_RICHIESTA, " +
                        "'" + dataInvio + "' as ORA_INVIO, " +
                        "'" + conferma + "' as CONFERMA_INVIO " +
                        "FROM " + entry.Key + " " +
                        "WHERE [COD_INVIO]=@COD_INVIO", conn);
                    }
                    else if (entry.Key.Equals("[MV2J_IN_OUT]"))
                    {
                        cmd = new SqlCeCommand(
                        "SELECT PROGR,COD_INVIO, '" + entry.Value + "' as TABELLA, " +
                        "'" + dataRichiesta + "' as ORA_RICHIESTA," +
                        "'" + dataInvio + "' as ORA_INVIO," +
                        "'" + conferma + "' as CONFERMA_INVIO " +
                        "FROM " + entry.Key + " " +
                        "WHERE [COD_INVIO]=@COD_INVIO", conn);
                    }
                    else
                    {
                        cmd = new SqlCeCommand(
                          "SELECT 'NO' as FLAG_POSIZIONE12, PROGR,COD_INVIO, '" + entry.Value + "' as TABELLA, " +
                            "'" + dataRichiesta + "' as ORA_RICHIESTA," +
                            "'" + dataInvio + "' as ORA_INVIO," +
                            "'" + conferma + "' as CONFERMA_INVIO " +
                            "FROM " + entry.Key + " " +
                            "WHERE [COD_INVIO]=@COD_INVIO", conn);
                    }
                    // Only the send code is bound as a parameter. The dictionary keys must already
                    // carry brackets, as the key comparisons above expect.
                    cmd.Parameters.AddWithValue("@COD_INVIO", codInvio);
                    SqlCeDataAdapter da = new SqlCeDataAdapter();
                    da.SelectCommand = cmd;
                    // Each Fill appends to the same CONSULTAZIONE table. If one table's query
                    // fails, the loop stops and the rows gathered so far are still returned.
                    da.Fill(ds, "CONSULTAZIONE");
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            finally
            {
                conn.Close();
            }

            return ds;
        }
        #endregion

        /*
         * selectListaDichPdf()
         * Metodo che restituisce i dati delle dichiarazioni inviate per ristampa pdf
         * in un intervallo di giorni
         */
        #region
        /*
       * selectDichPdf()
       * Metodo che restituisce i dati delle dichiarazioni inviate per ristampa pdf dato il codice invio
       */
        private DataSet selectDichPdf(string codInvio)
        {
            DataSet ds = new DataSet();
            SqlCeConnection conn = null;

            // The table list here comes from DL_UTILITY.selectListaDichiarazioni rather than
            // App.GB.tabelleDichiarazioni. The FROM clause uses its TABELLA value as stored, while
            // the output label wraps it in brackets.
            DL_UTILITY dl = new DL_UTILITY();

            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                DataSet tabelle;
                // recupero lista completa delle dichiarazioni inviabili
                tabelle = dl.selectListaDichiarazioni();
                if (tabelle.Tables.Count != 0)
                {
                    if (tabelle.Tables[0].Rows.Count != 0)
                    {
                        // The connection is opened only when at least one table is listed; with
                        // none, an empty DataSet is returned without querying.
                        conn.Open();
                        // inserisco la prima colonna che riporta la tabella di origine
                        for (int i = 0; i < tabelle.Tables[0].Rows.Count; i++)
                        {
                            string tabella = tabelle.Tables[0].Rows[i]["TABELLA"].ToString();
                            string descrizione = tabelle.Tables[0].Rows[i]["DESCRIZIONE"].ToString();
                            SqlCeCommand cmd = new SqlCeCommand(
                                    "SELECT PROGR, COD_INVIO, " +
                                    "'[" + tabella + "]' as TABELLA " +
                                    "FROM " + tabella + " " +
                                    "WHERE [COD_INVIO]=@COD_INVIO", conn);
                            cmd.Parameters.AddWithValue("@COD_INVIO", codInvio);
                            SqlCeDataAdapter da = new SqlCeDataAdapter();
                            // Rows go to a table named PDF and carry only PROGR, COD_INVIO and the
                            // source table label.
                            da.SelectCommand = cmd; da.Fill(ds, "PDF");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return ds;
        }

        // dichiarazioni in un intervallo di giorni
        public DataSet selectListaDichPdf(String data, String data2)
        {
            DataSet listaProgr = new DataSet();
            DataSet listaCodInvio = new DataSet();
            DataSet ds = new DataSet();
            // Follows the same chain as selectListaDich, but copies no times onto the rows; an
            // empty data2 again means no upper bound.
            listaCodInvio = selectListaCodInvio(data, data2);
            if (listaCodInvio.Tables.Count != 0 && listaCodInvio.Tables[0].Rows.Count != 0)
            {
                for (int i = 0; i < listaCodInvio.Tables[0].Rows.Count; i++)
                {
                    listaProgr = selectDichPdf(listaCodInvio.Tables[0].Rows[i]["ID_INVIO"].ToString());
                    // Merging by the shared table name PDF gathers the rows of every send into a
                    // single table.
                    ds.Merge(listaProgr);
                }
            }
            return ds;
        }
        #endregion


        /*
         * selectDich()
         * Metodo che restituisce i dati delle dichiarazioni inviate
         */
        #region

        // dichiarazioni da una data in poi
        public DataSet selectDichiarazioniInviate(string da_ti)
        {
            DataSet ds = new DataSet();
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();

                /* uso il dictionary delle tabelle e faccio scorrere ogni lemento all'interno di esso per
                    * ottenere ogni singola tabella delle dichiarazioni
                    */

                foreach (DictionaryEntry entry in App.GB.tabelleDichiarazioni)
                {
                    // Each table is filtered and displayed by DA_TI, except MV2J_PNO, which uses
                    // PD_PT. The output column is aliased DA_TI either way, so the merged table
                    // has one date column.
                    string dataColonna = "[DA_TI]";

                    if (entry.Key.Equals("[MV2J_PNO]"))
                        dataColonna = "[PD_PT]";

                    string sqlString = "";
                    if (entry.Key.Equals("[MV2J_FAR]"))
                    {
                        // Style 103 gives dd/mm/yyyy and style 14 gives hh:mi:ss:mmm in 24-hour
                        // form. SUBSTRING from 1 for 8 keeps hh:mi:ss, so a value reads as
                        // dd/mm/yyyy hh:mi:ss.
                        sqlString = "SELECT CASE WHEN FLAG_POSIZIONE12 = 'SI' THEN 'Posizione in Mare' ELSE '" + entry.Value + "' END as TABELLA, " +
                        "PROGR, COD_INVIO, CONVERT(nvarchar(16), " + dataColonna + ", 103) + ' ' + UPPER(SUBSTRING(CONVERT(nvarchar(16), " + dataColonna + ", 14), 1, 8)) as DA_TI " +
                        " FROM " + entry.Key;
                    }
                    else if (entry.Key.Equals("[MV2J_IN_OUT]"))
                    {
                        sqlString = "SELECT PROGR,COD_INVIO, '" + entry.Value + "' as TABELLA, CONVERT(nvarchar(16), " + dataColonna + ", 103) +' '+ UPPER(SUBSTRING(CONVERT(nvarchar(16), " + dataColonna + ", 14), 1, 8)) as DA_TI " +
                        " FROM " + entry.Key;
                    }
                    else
                    { 
                        sqlString = "SELECT 'NO' as FLAG_POSIZIONE12, PROGR,COD_INVIO, '" + entry.Value + "' as TABELLA, CONVERT(nvarchar(16), " + dataColonna + ", 103) +' '+ UPPER(SUBSTRING(CONVERT(nvarchar(16), " + dataColonna + ", 14), 1, 8)) as DA_TI " +
                        " FROM " + entry.Key;
                    }
                    // Only rows that already have a send code are listed, from the given day
                    // onward with no upper bound; @DA_TI is parsed day first by style 103.
                    sqlString += " WHERE [COD_INVIO] IS NOT NULL AND " + dataColonna + ">= CONVERT(DATETIME, @DA_TI, 103)";

                    SqlCeCommand cmd = new SqlCeCommand(sqlString, conn);
                    cmd.Parameters.AddWithValue("@DA_TI", da_ti);

                    SqlCeDataAdapter da = new SqlCeDataAdapter();
                    da.SelectCommand = cmd;
                    // Every table fills the one CONSULTAZIONE table; a failure stops the loop and
                    // returns the rows collected so far.
                    da.Fill(ds, "CONSULTAZIONE");
                }
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            finally
            {
                conn.Close();
            }

            return ds;
        }

        // dichiarazioni per trip
        public DataSet selectDichiarazioniInviateTrip(string trip)
        {
            DataSet ds = new DataSet();
            SqlCeConnection conn = null;
            try
            {

                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();

                /* uso il dictionary delle tabelle e faccio scorrere ogni lemento all'interno di esso per
                    * ottenere ogni singola tabella delle dichiarazioni
                    */

                foreach (DictionaryEntry entry in App.GB.tabelleDichiarazioni)
                {
                    string dataColonna = "[DA_TI]";

                    // In the trip listing, MV2J_PNO is dated by DATA_SEZ rather than PD_PT.
                    if (entry.Key.Equals("[MV2J_PNO]"))
                        dataColonna = "[DATA_SEZ]";

                    // MV2J_IN_OUT is left out of the trip listing entirely. The column shapes
                    // therefore reduce to the MV2J_FAR case and the constant 'NO' case.
                    if (entry.Key.Equals("[MV2J_IN_OUT]"))
                    {
                        continue;
                    }

                    string sqlString = "";
                    if (entry.Key.Equals("[MV2J_FAR]"))
                    {
                        sqlString = "SELECT CASE WHEN FLAG_POSIZIONE12 = 'SI' THEN 'Posizione in Mare' ELSE '" + entry.Value + "' END as TABELLA, " +
                        "PROGR, COD_INVIO, CONVERT(nvarchar(16), " + dataColonna + ", 103) + ' ' + UPPER(SUBSTRING(CONVERT(nvarchar(16), " + dataColonna + ", 14), 1, 8)) as DA_TI " +
                        " FROM " + entry.Key;
                    }
                    else
                    {
                        sqlString = "SELECT 'NO' as FLAG_POSIZIONE12, PROGR,COD_INVIO, '" + entry.Value + "' as TABELLA, CONVERT(nvarchar(16), " + dataColonna + ", 103) +' '+ UPPER(SUBSTRING(CONVERT(nvarchar(16), " + dataColonna + ", 14), 1, 8)) as DA_TI " +
                        " FROM " + entry.Key;
                    }
                    // The trip replaces the date bound, so every table queried here must have an
                    // ID_TRIP column; rows without a send code are still excluded.
                    sqlString += " WHERE [COD_INVIO] IS NOT NULL AND ID_TRIP = @ID_TRIP";

                    SqlCeCommand cmd = new SqlCeCommand(sqlString, conn);
                    cmd.Parameters.AddWithValue("@ID_TRIP", trip);

                    SqlCeDataAdapter da = new SqlCeDataAdapter();
                    da.SelectCommand = cmd;
                    da.Fill(ds, "CONSULTAZIONE");
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            finally
            {
                conn.Close();
            }

            return ds;
        }


        // inviate da una data in poi
        public DataSet selectListaDichichiarazioniInviate(String data1)
        {
            DataSet listaProgr = new DataSet();
            DataSet ds = new DataSet();
            // Delegates to selectDichiarazioniInviate and returns its DataSet unchanged; data1
            // must be a day-first date string.
            listaProgr = selectDichiarazioniInviate(data1);
            return listaProgr;
        }


        // inviate nel trip corrente
        public DataSet selectListaDichichiarazioniInviateTrip()
        {
            DataSet listaProgr = new DataSet();
            DataSet ds = new DataSet();
            // The trip id is read from Utility.getIdTrip at call time, so the result follows
            // whichever trip that method reports.
            listaProgr = selectDichiarazioniInviateTrip(elneTo.businessLayer.Utility.getIdTrip());
            return listaProgr;
        }
        #endregion
    }
}
