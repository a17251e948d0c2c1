/*
 * Reads and writes the rows of table MV2JLSPE in a SQL Server Compact database, where each row
 * holds one species with its weight and counts under a progressive PROGR. Every method creates its
 * own SqlCeConnection from App.GB.connstr. It then builds a command whose SQL is either written
 * inline or fetched with sqlString.getSqlString from a T_MV2JLSPE resource key, binds the
 * parameters, and runs it. select() merges the species of the highest MV2J_DEP progressive with
 * the species of catch records whose COD_INVIO is null (speciePescate and progressiviPescate),
 * then collapses repeated species with SumDupl. restituisceMessaggio turns one progressive's rows
 * into tagged, semicolon-separated text. Most methods show errors in MessageBoxEx and return an
 * empty or default value rather than throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Data.Sql;
using System.Linq;
using System.Windows;

using elneTo.businessLayer;
using elneTo.core;
using log4net.Repository.Hierarchy;
using System.Xml.Linq;


namespace elneTo.dataLayer
{
    /// <summary>
    /// Holds no fields or shared state, so instances are interchangeable.
    /// aggiornaAggiungiPesoTonnoRosso even creates a second instance just to call
    /// selectDettaglioSpecie.
    /// </summary>
    class DL_MV2JLSPE
    {

        /// <summary>
        /// recupera la select 
        /// </summary>
        /// <returns>DataSet con la select</returns>
        public DataSet selectSpecieSbarco(string progr)
        {
            // Created before the try so that the caller always gets a DataSet. On error it is
            // returned empty, with no "MV2JLSPE" table.
            DataSet dsInsPesc = new DataSet();
             try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                sqlString x= new sqlString();
                // The SELECT text comes from the T_MV2JLSPE.SELECT resource through sqlString. Its
                // only bound parameter is @PROGR.
                String strSql = x.getSqlString(elneTo.Resources.T_MV2JLSPE.SELECT);
                SqlCeCommand cmd = new SqlCeCommand(strSql, connection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                //Specifichiamo i parametri.
                connection.Open();                
                // The parameter may be added after Open because it is only read when Fill runs the
                // command.
                cmd.Parameters.AddWithValue("@PROGR", progr);

                da.SelectCommand = cmd;
                // Because the connection was opened explicitly, the adapter leaves it open after
                // Fill. That is why the Close on the next line is needed.
                da.Fill(dsInsPesc, "MV2JLSPE");
                connection.Close();

            }
            catch (Exception ex) // Errore generico
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            // restituisceMessaggio relies on this result. An empty DataSet leads to an empty
            // message string.
            return dsInsPesc;
        }

        /// <summary>
        /// recupero i progressivi della tabella MV2JFPE che sono stati usati per inserire sbarchi ma in questo database non sapiamo a chi sono associati
        /// sommo i pesi per singola specie dei diversi progressivi  <see cref="public static DataSet speciePescate(). "/>
        /// aggiogno le specie relative ai progressivi selezionati se la scheda è presente  <see cref="public DataSet selectSpeciePartenzaPerSbarco(String progr)"/>
        /// li unisco in modo da avere le specie pescate e quelle sbarcate in una unica tabella  <see cref="data.Merge(ds.Tables[0]);"/>
        /// ordino i record per la specie  <see cref="data.Tables["MV2JDSPE"].Select("", "SN DESC");"/>
        /// creo un dataset das dove ho i record della specie con il relativo peso sommato.  <see cref="DataSet data1 = SumDupl(dt);"/>
        /// </summary>
        /// <returns></returns>
        public DataSet select()
        {
            // Stays "" when MV2J_DEP has no progressive. That empty value is what selects the
            // fallback branch below.
            String maxProgr = "";
            DataSet ds = new DataSet();
            DataSet dtPeso = new DataSet();
            DataSet data = new DataSet();
            // Called outside the try, so an exception escaping speciePescate reaches the caller
            // instead of the message box.
            DataSet ros = speciePescate();
            DataTable dtSortedFish  = new DataTable();

            try
            {

                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                DL_MV2JFSPE sbarco_da = new DL_MV2JFSPE();
                DL_MV2JDSPE par_da= new DL_MV2JDSPE();

                // MAX over an empty table still returns one row, holding NULL. That row's value
                // becomes "" through ToString, so an empty table and a missing row both leave
                // maxProgr empty.
                SqlCeCommand cmd = new SqlCeCommand("SELECT MAX(MV2J_DEP.PROGR) AS MAXDSPE FROM MV2J_DEP", connection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds, "MAXDSPE");
                DataTable dt1 = ds.Tables["MAXDSPE"];

                // Guards the index on the next line. With a MAX query the table normally has
                // exactly one row.
                if (dt1.Rows.Count != 0)
                {
                    maxProgr = ds.Tables["MAXDSPE"].Rows[0][0].ToString();                   
                }
                // When there is no progressive, the else branch returns the unsent catch species
                // (ros) only if it has at least one row. Otherwise the empty DataSet created at
                // the start is returned.
                if (!(maxProgr.Equals("")))
                {
                    // Loads the species recorded for the highest departure progressive. The code
                    // then expects this DataSet to hold a table named "MV2JDSPE".
                    dtPeso = par_da.selectSpeciePartenzaPerSbarco(maxProgr);
                    // Assigns the same DataSet object rather than a copy. If the sort below finds
                    // no rows, the returned data already includes anything merged into dtPeso.
                    data = dtPeso;
                    // Adds the rows from the first table of the unsent catch species to the
                    // departure species table. Species can then appear more than once, for example
                    // once from each source.
                    if (ros.Tables.Count !=0) dtPeso.Tables["MV2JDSPE"].Merge(ros.Tables[0]);
                    dtPeso.Tables["MV2JDSPE"].Select("", "SN DESC");
                    // Sorts by SN descending so that every row of one species sits next to the
                    // others. SumDupl depends on that order to skip already summed rows.
                    System.Data.DataRow[] orderedFish = dtPeso.Tables["MV2JDSPE"].Select("", "SN DESC");
                    // CopyToDataTable throws on an empty row array, so the copy and sum only run
                    // when at least one row exists.
                    if (orderedFish.Count() != 0)
                    {
                        dtSortedFish = orderedFish.CopyToDataTable();
                        // Replaces the result with a new DataSet holding one row per species. Each
                        // row's WT is the total of all rows with that SN.
                        data = SumDupl(dtSortedFish);
                    }
                } 
                else if (ros.Tables.Count != 0 && ros.Tables[0].Rows.Count != 0)
                    data= ros;
            }
            catch (Exception ex) // Errore generico
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            // The caller gets one of four results: the summed species, the unsummed departure
            // rows, the unsent catch rows, or an empty DataSet.
            return data;
           
        }


        /// <summary>
        /// ciclo sulla tabella ordinata per specie
        /// per ogni specie seleziono tutte le righe con lo stesso codice specie
        /// sommo nella variabile tot il peso di quelle righe
        /// inserisco una sola riga per la specie con il peso totale
        /// salto le righe della stessa specie già considerate
        /// restituisco il dataset con la tabella elaborata
        /// </summary>
        /// <param name="OriginalData">DataTable</param>
        /// <returns></returns>
        public DataSet SumDupl(DataTable OriginalData)
        {

            // The clone copies only the schema, so dupledData starts with the same columns and no
            // rows. The two Clear calls leave it empty as well.
            DataTable dupledData;
            DataSet ds = new DataSet();
            dupledData = OriginalData.Clone();
            dupledData.Clear();
            dupledData.Rows.Clear();
            DataRow[] rows = null;
            decimal tot;
            tot = 0;
            
            try
            {
                Int32 maxRows = OriginalData.Rows.Count;
                // Walks the input by index so that the index can be advanced past a species once
                // its rows have been summed.
                for (Int32 i = 0; i <= maxRows - 1; i++)
                {

                    // Takes the first column of the current row as the species code, so column 0
                    // of the input must be SN for this filter to match.
                    rows = OriginalData.Select("SN='" + OriginalData.Rows[i][0].ToString() + "'");
                    // Only true when at least one row matched, which always holds because the
                    // current row matches its own code.
                    if ((rows.Length > 1 || rows.Length == 1))
                    {
                        //Somma il peso delle righe della stessa specie
                        foreach (System.Data.DataRow myRow in rows)
                        {
                            // Adds up the WT of every row with this SN, whatever its position in
                            // the table. For example, weights 10 and 5 give a tot of 15.
                            tot += Utility.ConverteToDecimal(myRow["WT"]);
                        }
                        // Keeps the first matching row as the single representative. All its other
                        // columns are taken from that row.
                        dupledData.ImportRow(rows[0]);
                        // Overwrites the imported row's WT with the sum. The row just imported is
                        // always the last one in dupledData.
                        dupledData.Rows[dupledData.Rows.Count-1]["WT"] = tot;

                        // Jumps over the other rows of this species, assuming they follow right
                        // after. Example: sorted SN values A, A, B with weights 10, 5, 7. At i=0,
                        // two rows match and tot is 15, so i becomes 1 and the loop increment
                        // moves it to 2. At i=2, B gives a total of 7. The result is two rows. If
                        // equal codes were not adjacent, rows would be skipped or repeated.
                        if (rows.Length > 1)
                            i = i + rows.Length-1;
                    }
                    // Resets the sum so each species starts from zero.
                    tot = 0;
                }
                // The result always holds exactly one table, possibly empty. select() returns it.
                ds.Tables.Add(dupledData);
            }
            catch (Exception)
            {
                // Unlike most methods here, errors are passed on to the caller, with their stack
                // trace kept, and no message box is shown.
                throw;
            }
            return ds;
        }

        /// <summary>
        /// Removes from dTable, in place, every row whose colName value has already been seen,
        /// keeping the first row for each value. It returns the same table object that was passed
        /// in.
        /// </summary>
        public DataTable RemoveDuplicateRows(DataTable dTable, string colName)
        {
            // Used as a set: only the keys matter, and the value stored with each key is an empty
            // string. A DBNull cell is a valid key, so all null rows count as one value and only
            // the first of them survives.
            Hashtable hTable = new Hashtable();
            ArrayList duplicateList = new ArrayList();

            //Add list of all the unique item value to hashtable, which stores combination of key, value pair.
            //And add duplicate item value in arraylist.
            foreach (DataRow drow in dTable.Rows)
            {
                // Duplicate rows are collected here and removed only in the second loop. Removing
                // rows from dTable.Rows while enumerating it with foreach would throw.
                if (hTable.Contains(drow[colName]))
                    duplicateList.Add(drow);
                else
                    hTable.Add(drow[colName], string.Empty);
            }

            //Removing a list of duplicate items from datatable.
            foreach (DataRow dRow in duplicateList)
                dTable.Rows.Remove(dRow);

            //Datatable which contains unique records will be return as output.
            return dTable;
        }


        /// <summary>
        /// Returns true as soon as at least one MV2JLSPE row has this SN and PROGR. It returns
        /// false when none exists or when the query fails after showing the error.
        /// </summary>
        public bool speciePresente(String codSpecie, String progr)
        {
            DataSet dsInsPesc = new DataSet();
             try
            {

                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                // Selects only SN because the method needs to know whether a row exists, not what
                // it contains.
                SqlCeCommand cmd = new SqlCeCommand("SELECT SN FROM  MV2JLSPE WHERE (SN = @SN) AND (PROGR = @PROGR) ", connection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();


                cmd.Parameters.AddWithValue("@SN", codSpecie);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                da.SelectCommand = cmd;
                da.Fill(dsInsPesc, "CODICEPRESENTE");
                System.Data.DataTable dt = dsInsPesc.Tables["CODICEPRESENTE"];
                connection.Close();
                // When the method returns true here, the connection has already been closed on the
                // line above.
                if (dt.Rows.Count != 0)
                {
                    return true;
                }

            }
            catch (Exception ex) // Errore generico
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                // A failed query is reported to the user and treated the same as "not present".
                return false;
            }
            return false;
        }


        /// <summary>
        /// Returns the TOTALEPESCE of the first row matching SN and PROGR as text. It returns ""
        /// when no row matches, when the value is NULL, or when the query fails.
        /// </summary>
        public String selectPesoSpecie(String progr, String codSpecie)
        {

            string pesoTotale = "";
            DataSet ds1 = new DataSet();
             try
            {

                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                // The parameter order in the call is (progr, codSpecie), while the SQL lists SN
                // first. Parameters are bound by name, so the order does not matter.
                SqlCeCommand cmd = new SqlCeCommand("SELECT TOTALEPESCE FROM  MV2JLSPE WHERE (SN = @SN) AND (PROGR = @PROGR) ", connection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();


                cmd.Parameters.AddWithValue("@SN", codSpecie);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                da.SelectCommand = cmd;
                da.Fill(ds1, "PESOSPECIE");
                connection.Close();
                // A NULL value becomes "" through ToString, the same result as no row.
                if (ds1.Tables[0].Rows.Count != 0)
                    pesoTotale = ds1.Tables[0].Rows[0][0].ToString();

            }
            catch (Exception ex) // Errore generico
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            return pesoTotale;
        }

        public void updateOLD(String PROGR, String SN, String WT, String RESTO)
        {
             try
            {

                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                sqlString x = new sqlString();
                // The SQL text for this update is not inline. It is fetched from the resources, so
                // its WHERE clause is defined there.
                String strSql = x.getSqlString(elneTo.Resources.T_MV2JLSPE.UPDATEOLD);

                SqlCeCommand cmd = new SqlCeCommand(strSql, connection);
                cmd.Parameters.AddWithValue("@SN", SN);
                // WT arrives as text and is converted to decimal by Utility before binding.
                cmd.Parameters.AddWithValue("@WT", Utility.ConverteToDecimal(WT));

                //Specifichiamo i parametri. Per il parametro di tipo intero specificato che il valore è NULL.
                if (RESTO == null)
                    cmd.Parameters.Add("@RESTO", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@RESTO", RESTO);


                // passiamo le variabili ai parametri.

                cmd.Parameters.AddWithValue("@PROGR", System.Data.SqlDbType.Int).Value = Convert.ToInt32(PROGR);


                connection.Open();
                // The affected row count is read but not used, so an update that matches no row
                // passes silently.
                int result = cmd.ExecuteNonQuery();
                connection.Close();
            }
            catch (Exception ex) // Errore generico
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
        }

        public void update(Int32 PROGR, string SN, Int32 WT)
        {
             try
            {

                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                sqlString x = new sqlString();
                String strSql = x.getSqlString(elneTo.Resources.T_MV2JLSPE.UPDATE);

                SqlCeCommand cmd = new SqlCeCommand(strSql, connection);
                cmd.Parameters.AddWithValue("@SN", SN);
                // The integer weight is passed through Utility.ConverteToDecimal so the parameter
                // is bound as a decimal, as in the other weight writes.
                cmd.Parameters.AddWithValue("@WT", Utility.ConverteToDecimal(WT));


                // passiamo le variabili ai parametri.

                cmd.Parameters.AddWithValue("@PROGR", PROGR);


                connection.Open();
                int result = cmd.ExecuteNonQuery();
                connection.Close();
            }
            catch (Exception ex) // Errore generico
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
        }

        /// <summary>
        /// Sets RESTO on every MV2JLSPE row with this SN, across all progressives, as long as its
        /// RESTO is not already NULL.
        /// </summary>
        public void updateResto(String SN, String RESTO)
        {

            try
            {

                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
               
                // The condition RESTO IS NOT NULL means that once RESTO has been set to NULL,
                // later calls no longer change that row. Rows whose RESTO is NULL are never filled
                // in by this method.
                SqlCeCommand cmd = new SqlCeCommand("UPDATE MV2JLSPE SET RESTO=@RESTO WHERE SN=@SN AND RESTO IS NOT NULL", connection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cmd.Parameters.AddWithValue("@SN", SN); 
                // A null RESTO is bound as a typed integer NULL. Any other value is passed as the
                // string it arrived as.
                if (RESTO == null)
                    cmd.Parameters.Add("@RESTO", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@RESTO", RESTO);
                connection.Open();
                cmd.ExecuteNonQuery();


                connection.Close();
            }
            catch (Exception ex) // Errore generico
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
        }


        /// <summary>
        /// recupero dalla tabella degli sbarchi il progressivo massimo
        /// </summary>
        /// <returns></returns>
        public String selectProgrMaxSbarco()
        {
            // The result is "" when MV2J_LAN is empty (MAX yields NULL) or when the query fails.
            DataSet ds1 = new DataSet();
            String maxProgr = "";
             try
            {

                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                // MAX returns a single row, so the last row read below is also the only row.
                SqlCeCommand cmd = new SqlCeCommand("SELECT MAX(PROGR) FROM MV2J_LAN", connection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds1, "MAX");
                System.Data.DataTable dt1 = ds1.Tables["MAX"];
                // Guards the index. An empty MAX result still has one row holding NULL.
                if (dt1.Rows.Count != 0)
                {
                    //recupero il progressivo (object)
                    object[] obj = dt1.Rows[dt1.Rows.Count - 1].ItemArray;
                    // DBNull.ToString() is "", which is how an empty table ends up as an empty
                    // string.
                    maxProgr = obj[0].ToString();
                }
            }
            catch (Exception ex) // Errore generico
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            return maxProgr;
        }


        /// <summary>
        /// recupero dalla tabella capocellatura i progressivi con il campo codice_invio nullo <see cref="progressiviPescate()"/>
        /// per ogni progressivo recupero il dettaglio delle specie pescate e lo unisco in un unico DataSet
        /// </summary>
        /// <returns></returns>
        public static DataSet speciePescate()
        {
            // Queries are delegated to DL_MV2JFSPE, one call for each progressive found.
            DL_MV2JFSPE sbarco_da = new DL_MV2JFSPE();
            DataSet coll = new DataSet();
            // The table "CODICEPRESENTE" holds the PROGR of every MV2J_FAR record with COD_INVIO
            // null.
            DataSet ds1 = progressiviPescate();
            // With no pending progressives, the loop is skipped and an empty DataSet with no
            // tables is returned. select() checks for this through Tables.Count.
            if (ds1.Tables["CODICEPRESENTE"].Rows.Count != 0)
            {                
                for (int i = 0; i < ds1.Tables["CODICEPRESENTE"].Rows.Count; i++)
                {
                    // Each result is merged into coll, so tables with the same name are combined
                    // into one. For three pending progressives, coll ends up with the species of
                    // all three.
                    coll.Merge(sbarco_da.selectSpeciePescaPerSbarco(ds1.Tables["CODICEPRESENTE"].Rows[i][0].ToString()));
                }
            }

            // select() only reads the first table of this DataSet.
            return coll;
        }

        /// <summary>
        /// recupero dalla tabella capocellatura i record dove il campo codice_invio è null, ho i progressivi
        /// </summary>
        /// <returns></returns>
        public static DataSet progressiviPescate()
        {

            DataSet ds1 = new DataSet();
             try
            {

                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                // Picks the catch records whose COD_INVIO is NULL. The only column returned is
                // PROGR.
                SqlCeCommand cmd = new SqlCeCommand("SELECT PROGR FROM MV2J_FAR WHERE (COD_INVIO IS NULL)", connection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                // The table name "CODICEPRESENTE" is what speciePescate looks up. If the query
                // fails, the table is never created.
                da.Fill(ds1, "CODICEPRESENTE");
                connection.Close();

            }
            catch (Exception ex) // Errore generico
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            return ds1;
        }


        /// <summary>
        /// cancella il sbarco/trasbordo con il progressivo specificato 
        /// </summary>
        /// <param name="progr">String</param>
        public void delete(String progr)
        {
             try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);

                // Removes every species row of the progressive at once, whatever its SN.
                SqlCeCommand cmd = new SqlCeCommand("DELETE FROM MV2JLSPE WHERE (PROGR = @PROGR)", connection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();


                connection.Open();
                // PROGR arrives as text and is bound as given, so the database does any needed
                // conversion when it compares.
                cmd.Parameters.AddWithValue("@PROGR", progr);
                cmd.ExecuteNonQuery();


                connection.Close();
            }
           
            catch (Exception ex) // Errore generico
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
        }


        /// <summary>
        /// seleziono la stringa che mi serve per creare il grid delle specie 
        /// nella pagina "DettagliPesca.xaml" e lo aggiungo al DataSet locale
        /// </summary>
        /// <param name="progr">progressivo della dichiarazione di pesca/sbarco</param>
        /// <param name="codiceSpecie">codice della specie per la quale devo sapere se è presente già nelle specie sbarcate</param>
        /// <returns></returns>
        public DataSet countSpecie(Int32 progr, String codiceSpecie)
        {
            // Returns the raw result of the COUNTSPECIE resource query for this progressive and
            // species code. contaSpecie runs the same query and reads the count from it.
            DataSet ds1 = new DataSet();
            SqlCeConnection connection = new SqlCeConnection();

            try
            {

                SqlCeConnectionStringBuilder str = new SqlCeConnectionStringBuilder();
                //qui si stabilisce la connessione al DB
                str.DataSource = App.GB.connstr;
                connection = new SqlCeConnection();
                connection.ConnectionString = App.GB.connstr;
                //riceviamo la query per recuperare, comprendendoli, anche i record depennati 
                sqlString x = new sqlString();
                // The query text comes from the COUNTSPECIE resource and is the same one
                // contaSpecie uses.
                String strSql = x.getSqlString(Resources.T_MV2JLSPE.COUNTSPECIE);
                SqlCeCommand cmd = new SqlCeCommand(strSql, connection);

                //passaggio parametri
                cmd.Parameters.AddWithValue("PROGR", progr);
                cmd.Parameters.AddWithValue("SN", codiceSpecie);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                connection.Open();

                // Filling stores the query result in ds1 under the table name "MV2JLSPE". On
                // error, ds1 is returned without that table.
                da.SelectCommand = cmd;
                //salva la query nel dataset locale 
                da.Fill(ds1, "MV2JLSPE");
                connection.Close();
            }

            catch (Exception ex) // Errore generico
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            return ds1;

        }
        /// <summary>
        /// conferma la specie dopo il controllo se è presente<see cref="public void insert(String SN, Int32 WT, Int32 PROGR)"/>
        /// </summary>
        /// <param name="IR">Identificativo della barca</param>
        /// <param name="PROGR">Progressivo della data dichiarazione</param>
        /// <param name="SN">Codice specie</param>
        /// <param name="WT">Peso</param>

        public void insert(String IR, Int32 PROGR, string SN, Int32 WT)
        {
             try
            {
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                sqlString x = new sqlString();
                // The INSERT text comes from the T_MV2JLSPE.INSERT resource. It binds @IR, @PROGR,
                // @SN and @WT.
                String strSql = x.getSqlString(elneTo.Resources.T_MV2JLSPE.INSERT);

                SqlCeCommand cmd = new SqlCeCommand(strSql, connection);

                //Passiamo la variabili ai parametri.
                cmd.Parameters.AddWithValue("@IR", IR);
                cmd.Parameters.AddWithValue("@PROGR", PROGR);
                cmd.Parameters.AddWithValue("@SN", SN);
                // The integer weight is bound as a decimal by passing it through
                // Utility.ConverteToDecimal.
                cmd.Parameters.AddWithValue("@WT", Utility.ConverteToDecimal(WT));

                connection.Open();
                cmd.ExecuteNonQuery();
                connection.Close();
            }
            catch (Exception ex) // Errore generico
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
        }


        /// <summary>
        /// cancello la specie con i parametri <progr> e <sn>
        /// </summary>
        /// <param name="progr">progressivo della capocellatura</param>
        /// <param name="sn">codice specie</param>
        public void delete(int progr, String sn)
        {
            try
            {

                // Apriamo la connessione al database.
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                sqlString x = new sqlString();
                // Deletes through the DELETE resource query, which takes @PROGR and @SN. This
                // overload removes a single species from a progressive.
                String strSql = x.getSqlString(elneTo.Resources.T_MV2JLSPE.DELETE);

                SqlCeCommand cmd = new SqlCeCommand(strSql, connection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                connection.Open();

                // passaggio dei valori ai parametri della query
                cmd.Parameters.AddWithValue("@PROGR", progr);
                cmd.Parameters.AddWithValue("@SN", sn);

                // The query runs with no check on how many rows were removed, so deleting a
                // species that is not present shows no error.
                cmd.ExecuteNonQuery();

                connection.Close();
            }
            catch (Exception ex) // Errore generico
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
        }

        /// <summary>
        /// aggiorno il peso della specie
        /// </summary>
        /// <param name="progr">progressivo capocellatura</param>
        /// <param name="SN">codice specie</param>
        /// <param name="WTSPE">peso specie sbarcata</param>
        /// <param name="tipoModifica">modifica o inserimento</param>
        public void updatePeso(int progr, String SN, Int32 WTSPE, string tipoModifica)
        {
            try
            {

                // Apriamo la connessione al database.
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                sqlString x = new sqlString();
                // The SQL comes from the UPDATEWT resource. It binds PROGR, @SN and @WTSPE.
                String strSql = x.getSqlString(elneTo.Resources.T_MV2JLSPE.UPDATEWT);

                SqlCeCommand cmd = new SqlCeCommand(strSql, connection);
                cmd.Parameters.AddWithValue("PROGR", progr);
                cmd.Parameters.AddWithValue("@SN", SN);
                // Only the exact text "SBARCO" sends the weight as given. Any other value sends it
                // negated. A null tipoModifica throws here, and the error goes to the message box.
                if (tipoModifica.Equals("SBARCO"))
                {
                    cmd.Parameters.AddWithValue("@WTSPE", WTSPE);
                }
                else
                {
                    // Example: WTSPE 50 with any tipoModifica other than "SBARCO" is bound as -50.
                    cmd.Parameters.AddWithValue("@WTSPE", WTSPE * (-1));
                }
                connection.Open();
                cmd.ExecuteNonQuery();
                connection.Close();
            }
            catch (Exception ex) // Errore generico
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
        }

        /// <summary>
        /// Builds one text block per species row of the progressive. Each block is
        /// &lt;EB&gt;&lt;DT&gt; followed by semicolon-terminated fields, then &lt;/DT&gt;, the
        /// nested text from DL_MV2JLSPE_PRO for that row, and &lt;/EB&gt;.
        /// </summary>
        public String restituisceMessaggio(string progr)
        {
            String str = "";

            try
            {
                // Any query error is already shown and swallowed inside selectSpecieSbarco. The
                // DataSet then has no tables, and the method returns "".
                DataSet dataset = selectSpecieSbarco(progr);
                // Both checks are needed: an error leaves no table, and a progressive with no
                // species leaves an empty one.
                if (dataset.Tables.Count!=0 && dataset.Tables[0].Rows.Count != 0)
                {
                    for (int i = 0; i < dataset.Tables[0].Rows.Count; i++)
                    {
                        // A new helper is created for each row. It is used both for the discard
                        // check and for the nested text of that row.
                        DL_MV2JLSPE_PRO mV2JLSPE_PRO = new DL_MV2JLSPE_PRO();
                        // PROGR_SN identifies the single row. It is passed to both helper calls,
                        // together with the outer progressive.
                        String progr_sn = dataset.Tables[0].Rows[i]["PROGR_SN"].ToString();
                        // Each field is passed through SostituisciCaratteriNonPermessiXml together
                        // with its trailing ";", and then appended. WT and NQ go through
                        // ConverteDaObjectToStringaDecimal first.
                        str += "<EB><DT>";
                        str += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataset.Tables[0].Rows[i]["SN"].ToString()+ ";");
                        str += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(elneTo.businessLayer.Utility.ConverteDaObjectToStringaDecimal(dataset.Tables[0].Rows[i]["WT"]) + ";");
                        str += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataset.Tables[0].Rows[i]["NF"].ToString() + ";");
                        str += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataset.Tables[0].Rows[i]["WL"].ToString() + ";");
                        str += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataset.Tables[0].Rows[i]["FL"].ToString() + ";");
                        str += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(elneTo.businessLayer.Utility.ConverteDaObjectToStringaDecimal(dataset.Tables[0].Rows[i]["NQ"]) + ";");
                        str += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataset.Tables[0].Rows[i]["NB"].ToString() + ";");
                        str += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataset.Tables[0].Rows[i]["S6"].ToString() + ";");
                        str += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataset.Tables[0].Rows[i]["S8"].ToString() + ";");
                        str += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataset.Tables[0].Rows[i]["GE"].ToString() + ";");
                        // A fixed literal written as the eleventh field, after the ten values SN,
                        // WT, NF, WL, FL, NQ, NB, S6, S8 and GE.
                        str += "WGH;";
                        // Both branches append exactly eight fields, so the field positions stay
                        // aligned whichever branch runs.
                        if (mV2JLSPE_PRO.restituisceSeScarto(progr, progr_sn))
                        {
                            // This branch writes five empty fields in place of FA, SA, ID, SD and
                            // UI. It then writes EZ and FLAG_SOTTOTAGLIA and ends with one more
                            // empty field in place of AREA_GSA.
                            str += ";";
                            str += ";";
                            str += ";";
                            str += ";";
                            str += ";";
                            str += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataset.Tables[0].Rows[i]["EZ"].ToString() + ";");
                            str += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataset.Tables[0].Rows[i]["FLAG_SOTTOTAGLIA"].ToString() + ";");
                            str += ";";
                        }
                        else
                        {
                            // Otherwise, this branch writes the full set: FA, SA, ID, SD, UI, EZ,
                            // FLAG_SOTTOTAGLIA and AREA_GSA.
                            str += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataset.Tables[0].Rows[i]["FA"].ToString() + ";");
                            str += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataset.Tables[0].Rows[i]["SA"].ToString() + ";");
                            str += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataset.Tables[0].Rows[i]["ID"].ToString() + ";");
                            str += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataset.Tables[0].Rows[i]["SD"].ToString() + ";");
                            str += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataset.Tables[0].Rows[i]["UI"].ToString() + ";");
                            str += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataset.Tables[0].Rows[i]["EZ"].ToString() + ";");
                            str += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataset.Tables[0].Rows[i]["FLAG_SOTTOTAGLIA"].ToString() + ";");
                            str += dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dataset.Tables[0].Rows[i]["AREA_GSA"].ToString()+";");
                        }
                        str += "</DT>";
                        // The nested text for this row comes from DL_MV2JLSPE_PRO. It sits between
                        // </DT> and </EB>.
                        str += mV2JLSPE_PRO.restituisceMessaggio(progr, progr_sn);
                        str += "</EB>";
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike most methods here, the error is only logged and then thrown again, so the
                // caller must handle it.
                elneTo.core.Log.LogWrite(ex.Message, elneTo.core.Log.logType.error,"","");
                throw ex;
            }
            return str;
        }

        /// <summary>
        /// update del peso del tonno rosso
        /// </summary>
        /// <param name="progr"></param>
        /// <param name="SN"></param>
        /// <param name="WTSPE"></param>
        /// <param name="tipoModifica"></param>
        /// <param name="NF"></param>
        /// <param name="NQ"></param>
        /// <param name="NB"></param>
        public void updatePesoTonnoRosso(int progr, String SN, Int32 WTSPE, string tipoModifica, String NF, String NQ, String NB,String MM,string S6,string S8)
        {
            try
            {

                // Apriamo la connessione al database.
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                // COALESCE keeps the stored WT when @WTSPE is NULL. The other listed columns are
                // always overwritten with the values passed in.
                string strSql = "UPDATE [MV2JLSPE] SET     WT =COALESCE(@WTSPE, WT), NF =@NF, NQ =@NQ, NB =@NB, MM=@MM, S6 =@S6, S8 =@S8  WHERE (PROGR=@PROGR) AND (SN = @SN)";
                SqlCeCommand cmd = new SqlCeCommand(strSql, connection);
                // The key parameters are bound by name together with @SN. The WHERE clause changes
                // only the row with this PROGR and SN.
                cmd.Parameters.AddWithValue("PROGR", progr);
                cmd.Parameters.AddWithValue("@SN", SN);
                cmd.Parameters.AddWithValue("@MM", MM);
                // @WTSPE carries the weight only for "SBARCO"; otherwise it is NULL and WT keeps
                // its stored value. The other parameters are always set.
                if (tipoModifica.Equals("SBARCO"))
                    cmd.Parameters.AddWithValue("@WTSPE", WTSPE);
                else
                    cmd.Parameters.Add("@WTSPE", SqlDbType.Int).Value = DBNull.Value;
                cmd.Parameters.AddWithValue("@NF", NF);
                cmd.Parameters.AddWithValue("@NQ", NQ);
                cmd.Parameters.AddWithValue("@NB", NB);
                cmd.Parameters.AddWithValue("@S6", S6);
                cmd.Parameters.AddWithValue("@S8", S8);
                connection.Open();
                cmd.ExecuteNonQuery();
                connection.Close();
            }
            catch (Exception ex) // Errore generico
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
        }


        /// <summary>
        /// restituisce il numero specie presenti riportate da una scheda di pesca
        /// creo il dataset 
        /// <ds1>DataSet</ds1>
        /// apro la connessione 
        /// <connection>sqlCeConnetion</connection>
        /// passo i parametri
        /// <cmd>cmd.Parameters.AddWithValue("PROGR", progr);cmd.Parameters.AddWithValue("SN", codiceSpecie);</cmd>
        /// </summary>
        /// <returns>int</returns>
        public int contaSpecie(int progr, String codiceSpecie)
        {
            DataSet ds1 = new DataSet();
            SqlCeConnection connection = new SqlCeConnection();
            // -1 is returned when the query fails or when the count cannot be read.
            int numeroSpecie = -1;

            try
            {

                SqlCeConnectionStringBuilder str = new SqlCeConnectionStringBuilder();
                //qui si stabilisce la connessione al DB
                str.DataSource = App.GB.connstr;
                connection = new SqlCeConnection(); connection.ConnectionString = App.GB.connstr;

                //riceviamo la query per recuperare, comprndendoli, anche i record depennati 
                sqlString x = new sqlString();
                // Same resource query as countSpecie. Here only the first cell of its result is
                // used.
                String strSql = x.getSqlString(Resources.T_MV2JLSPE.COUNTSPECIE);
                SqlCeCommand cmd = new SqlCeCommand(strSql, connection);

                //passaggio parametri
                cmd.Parameters.AddWithValue("PROGR", progr);
                cmd.Parameters.AddWithValue("SN", codiceSpecie);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                connection.Open();

                da.SelectCommand = cmd;
                //salva la query nel dataset locale 
                da.Fill(ds1, "MV2JLSPE");
                connection.Close();

                // This checks only that a table exists. If the table had no rows, Rows[0] would
                // throw, the error would show in the message box, and -1 would be returned.
                if (ds1.Tables.Count != 0)
                {
                    // The first cell is converted from text to Int32. Example: a result of "2"
                    // returns 2.
                    String num = ds1.Tables[0].Rows[0][0].ToString();
                    numeroSpecie = Convert.ToInt32(num);
                }

            }

            catch (Exception ex) // Errore generico
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            return numeroSpecie;

        }

        /// <summary>
        /// recupero la query che mi serve per sommare i pesi quando ho tonno  se la sp presente
        /// controllo se la specie è presente <see cref=" ds1.Tables[0].Rows.Count != 0" /> 
        /// recupero il peso della specie  <see cref= "WT = Convert.ToInt32(ds1.Tables[0].Rows[0]["WT"])"/> 
        /// pongo a zero l avariabile che contiene il peso della specie <see cref= "SommaWT = 0" />
        /// sommo le variabili che mi arrivano dal windows (WT,NF,NQ,NB)
        /// passo i parametri e mi connetto al database
        /// eseguo la query mettendo il nuovo peso per la specie
        /// </summary>
        /// <param name="progr">int</param>
        /// <param name="SN">String</param>
        /// <param name="WT">String</param>
        /// <param name="NF">String</param>
        /// <param name="NQ">String</param>
        /// <param name="NB">String</param>
        public void aggiornaAggiungiPesoTonnoRosso(int progr, String SN, String WT, String NF, String NQ, String NB, String S6, String S8)
        {
            try
            {
                DL_MV2JLSPE dL_MV2JLSPE = new DL_MV2JLSPE();

                // Reads the current row for this PROGR and SN so that the new values can be added
                // to the stored ones.
                DataSet ds1 = dL_MV2JLSPE.selectDettaglioSpecie(progr.ToString(), SN);
                Decimal WT1 = 0, SommaWT = 0;
                int NF1 = 0, SommaNF = 0, NB1 = 0, SommaNB = 0,SommaS8=0,S81=0,SommaS6=0,S61=0;
                decimal NQ1 = 0, SommaNQ = 0;

                // With no stored row, every starting value stays 0. The UPDATE below then matches
                // no row and changes nothing.
                if (ds1.Tables.Count != 0 && ds1.Tables[0].Rows.Count != 0)
                {
                    WT1 = Utility.ConverteToDecimal(ds1.Tables[0].Rows[0]["WT"]);
                    SommaWT = WT1;
                    // A NULL stored count counts as 0. For example, a stored NF of NULL plus an
                    // input of "4" gives 4.
                    NF1 = Convert.IsDBNull(ds1.Tables[0].Rows[0]["NF"]) ? 0 : Convert.ToInt32(ds1.Tables[0].Rows[0]["NF"]);
                    SommaNF = NF1;
                    NQ1 = Utility.ConverteToDecimal(ds1.Tables[0].Rows[0]["NQ"]);
                    SommaNQ = NQ1;
                    NB1 = Convert.IsDBNull(ds1.Tables[0].Rows[0]["NB"]) ? 0 : Convert.ToInt32(ds1.Tables[0].Rows[0]["NB"]);
                    SommaNB = NB1;
                    S61 = Convert.IsDBNull(ds1.Tables[0].Rows[0]["S6"]) ? 0 : Convert.ToInt32(ds1.Tables[0].Rows[0]["S6"]);
                    SommaS6 = S61;
                    S81 = Convert.IsDBNull(ds1.Tables[0].Rows[0]["S8"]) ? 0 : Convert.ToInt32(ds1.Tables[0].Rows[0]["S8"]);
                    SommaS8 = S81;
                }

                // Inputs that are null or empty leave the matching sum at its stored value. That
                // value is still written back unchanged by the UPDATE.
                if (WT != null && !WT.Equals(""))
                {
                    // The input is parsed as Int32 even though the sum is decimal. Text such as
                    // "30.5" throws, and no column is updated. Example: a stored WT of 120 and an
                    // input of "30" give 150.
                    decimal WT2 = Convert.ToInt32(WT);
                    SommaWT = WT1 + WT2;
                }
                if (NF != null && !NF.Equals(""))
                {
                    Int32 NF2 = Convert.ToInt32(NF);
                    SommaNF = NF1 + NF2;
                }
                if (NQ != null && !NQ.Equals(""))
                {
                    // NQ is stored as decimal, but the value added here must be a whole number.
                    Int32 NQ2 = Convert.ToInt32(NQ);
                    SommaNQ = NQ1 + NQ2;
                }
                if (NB != null && !NB.Equals(""))
                {
                    Int32 NB2 = Convert.ToInt32(NB);
                    SommaNB = NB1 + NB2;
                }
                if (S6 != null && !S6.Equals(""))
                {
                    Int32 S62 = Convert.ToInt32(S6);
                    SommaS6 = S61 + S62;
                }
                if (S8 != null && !S8.Equals(""))
                {
                    Int32 S82 = Convert.ToInt32(S8);
                    SommaS8 = S81 + S82;
                }



                // Apriamo la connessione al database.
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                // Writes all six sums in a single statement, so every column changes together or
                // none does if the statement fails.
                string strSql = "UPDATE [MV2JLSPE] SET     WT =@WT, NF =@NF, NQ =@NQ, NB =@NB, S6 =@S6, S8 =@S8  WHERE (PROGR=@PROGR) AND (SN = @SN)";
                SqlCeCommand cmd = new SqlCeCommand(strSql, connection);
                cmd.Parameters.AddWithValue("PROGR", progr);
                cmd.Parameters.AddWithValue("@SN", SN);
                cmd.Parameters.AddWithValue("@WT", Utility.ConverteToDecimal(SommaWT));
                cmd.Parameters.AddWithValue("@NF", SommaNF);
                cmd.Parameters.AddWithValue("@NQ", Utility.ConverteToDecimal(SommaNQ));
                cmd.Parameters.AddWithValue("@NB", SommaNB);
                cmd.Parameters.AddWithValue("@S6", SommaS6);
                cmd.Parameters.AddWithValue("@S8", SommaS8);
                connection.Open();
                cmd.ExecuteNonQuery();
                connection.Close();
            }
            catch (Exception ex) // Errore generico
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
        }

        /// <summary>
        /// Returns the whole MV2JLSPE row or rows for this SN and PROGR in a table named
        /// "PESOSPECIE". On error, the DataSet is returned with no tables.
        /// </summary>
        public DataSet selectDettaglioSpecie(String progr, String codSpecie)
        {

            DataSet ds1 = new DataSet();
             try
            {

                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                connection.Open();
                // SELECT * is used so that callers can read WT, NF, NQ, NB, S6 and S8 by name.
                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM  MV2JLSPE WHERE (SN = @SN) AND (PROGR = @PROGR) ", connection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();


                cmd.Parameters.AddWithValue("@SN", codSpecie);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                da.SelectCommand = cmd;
                da.Fill(ds1, "PESOSPECIE");
                connection.Close();


            }
            catch (Exception ex) // Errore generico
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            return ds1;
        }

        /// <summary>
        /// metodo che inserisce una specie sbarcata e ne restituisce l'id (identity) 
        /// </summary>
        /// <param name="IR"></param>
        /// <param name="PROGR"></param>
        /// <param name="SN"></param>
        /// <param name="WT"></param>
        /// <param name="NF"></param>
        /// <param name="WL"></param>
        /// <param name="FL"></param>
        /// <param name="NQ"></param>
        /// <param name="NB"></param>
        /// <param name="GE"></param>
        /// <param name="MM"></param>
        /// <param name="S6"></param>
        /// <param name="S8"></param>
        /// <returns></returns>
        public String inserisciSpecieSbarco(String IR, String PROGR, String SN, String WT, String NF, String WL, String FL, String NQ, String NB, String GE, String MM, String S6, String S8,String fa,String sa,String sd,String ui,String id,string ez, string flag_SottoTaglia, String codiceGSA)
        {
            // Stays 0 if the insert or the identity read fails, so the caller receives "0".
            Int64 identity = 0;
            SqlCeConnection connection = null;
            String strSql = "";
            try
            {
                connection = new SqlCeConnection(App.GB.connstr);
                // All twenty-two columns are listed, and each @ name below must be bound. Columns
                // given DBNull.Value are stored as NULL.
                strSql = ("INSERT INTO MV2JLSPE ([IR],[PROGR],[SN],[WT],[NF],[WL],[FL],[NQ],[NB],[GE],[MM],[S6],[S8],[FA],[SA],[SD],[UI],[ID],[EZ],[FLAG_SOTTOTAGLIA],[AREA_GSA],[ZONA_FAO]) VALUES (@IR, @PROGR, @SN, @WT, @NF, @WL, @FL, @NQ, @NB, @GE, @MM, @S6, @S8,@FA,@SA,@SD,@UI,@ID,@EZ,@FLAG_SOTTOTAGLIA,@AREA_GSA,@ZONA_FAO);");

                SqlCeCommand cmd = new SqlCeCommand(strSql, connection);

                //Passiamo le variabili ai parametri.

                cmd.Parameters.AddWithValue("@IR", IR);
                cmd.Parameters.AddWithValue("@SN", SN);
                cmd.Parameters.AddWithValue("@FLAG_SOTTOTAGLIA", flag_SottoTaglia);
                // Numeric fields that are null or empty are stored as NULL, bound as typed integer
                // NULLs. WT and NQ are converted to decimal, while NF, WL, FL, NB, GE, MM, S6 and
                // S8 are passed as text.
                if (WT == null || WT.Equals(""))
                    cmd.Parameters.Add("@WT", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@WT", Utility.ConverteToDecimal(WT));

                if (NF == null || NF.Equals(""))
                    cmd.Parameters.Add("@NF", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@NF", NF);

                if (WL == null || WL.Equals(""))
                    cmd.Parameters.Add("@WL", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@WL", WL);

                if (FL == null || FL.Equals(""))
                    cmd.Parameters.Add("@FL", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@FL", FL);

                if (NQ == null || NQ.Equals(""))
                    cmd.Parameters.Add("@NQ", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@NQ", Utility.ConverteToDecimal(NQ));

                if (NB == null || NB.Equals(""))
                    cmd.Parameters.Add("@NB", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@NB", NB);

                if (GE == null || GE.Equals(""))
                    cmd.Parameters.Add("@GE", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@GE", GE);

                if (MM == null || MM.Equals(""))
                    cmd.Parameters.Add("@MM", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@MM", MM);




                if (S6 == null || S6.Equals(""))
                    cmd.Parameters.Add("@S6", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@S6", S6);

                if (S8 == null || S8.Equals(""))
                    cmd.Parameters.Add("@S8", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@S8", S8);

                // For SA, FA, SD, UI, ID and EZ, only null becomes NULL. An empty string is stored
                // as an empty value.
                if (sa == null)
                    cmd.Parameters.Add("@SA", SqlDbType.NVarChar).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@SA", sa);

                if (fa == null)
                    cmd.Parameters.Add("@FA", SqlDbType.NVarChar).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@FA", fa);

                if (sd == null)
                    cmd.Parameters.Add("@SD", SqlDbType.NVarChar).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@SD", sd);

                if (ui == null)
                    cmd.Parameters.Add("@UI", SqlDbType.NVarChar).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@UI", ui);

                if (id == null)
                    cmd.Parameters.Add("@ID", SqlDbType.NVarChar).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@ID", id);

                if (ez == null)
                    cmd.Parameters.Add("@EZ", SqlDbType.NVarChar).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@EZ", ez);

                // AREA_GSA treats null and empty the same way and stores NULL for both.
                if (codiceGSA == null || codiceGSA.Equals(""))
                    cmd.Parameters.Add("@AREA_GSA", SqlDbType.NVarChar).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@AREA_GSA", codiceGSA);

                // ZONA_FAO is always derived from fa, sa and id through Utility.BuildZonaFao, even
                // when these are null. It is never taken directly from the caller.
                cmd.Parameters.AddWithValue("@ZONA_FAO", Utility.BuildZonaFao(fa,sa,id));

                // PROGR is converted to Int32, so text that is not a number or lies outside
                // the Int32 range throws and is reported in the message box.
                cmd.Parameters.AddWithValue("@PROGR", SqlDbType.Int).Value = Convert.ToInt32(PROGR);

                connection.Open();
                cmd.ExecuteNonQuery();
                // The identity must be read on the same open connection, right after the insert.
                // Closing first would lose it.
                SqlCeCommand identityCommand = connection.CreateCommand();
                
                // @@IDENTITY returns the last identity value generated on this connection, which
                // is the new row's id.
                identityCommand.CommandText = "SELECT @@IDENTITY";
                
                // ExecuteScalar returns the value as an object. It is converted to Int32 before
                // being stored in the Int64 field.
                identity = Convert.ToInt32(identityCommand.ExecuteScalar());


            }
            
           
            catch (Exception ex) // Errore generico
            {
                MessageBoxEx.Show("Errore nell'inserimento della specie sbarcata: " + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            finally
            {
                // Runs on both success and failure, so the connection is closed after the identity
                // read or after the error message.
                connection.Close();
            }

            // The caller gets the id as text, for example "57", or "0" when the insert failed.
            return identity.ToString();
        }

        /// <summary>
        /// ritorna la lista della spcie sbarcate con quel sbarco/trasbordo
        /// </summary>
        /// <param name="progr">progressivo sbarco/trasbordo</param>
        /// <returns>DataSet</returns>
        public DataSet listaSpecieSbarco(int progr)
        {
            DataSet ds = new DataSet();
            SqlCeConnection connection = null;

            try
            {
                connection = new SqlCeConnection(App.GB.connstr);
                // The LEFT OUTER JOIN keeps species with no MV2JSPEC entry. For those rows NAME is
                // NULL, so every row of the progressive is listed. PROGR_SN is included so that
                // callers can update or delete one exact row.
                SqlCeCommand cmd = new SqlCeCommand("SELECT        SN, WT, NF, WL, FL, NQ, NB, GE, MM, MV2JSPEC.NAME, PROGR ,S6 , S8, PROGR_SN  FROM            MV2JLSPE LEFT OUTER JOIN  MV2JSPEC ON MV2JLSPE.SN = MV2JSPEC.CODE  WHERE        (PROGR = @PROGR)", connection);

                //Passiamo le variabili ai parametri.
                cmd.Parameters.AddWithValue("PROGR", progr);
               
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                connection.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JLSPE");
                connection.Close();
            }


            catch (Exception ex) // Errore generico
            {
                MessageBoxEx.Show("Errore nel recupero specie sbarcate: " + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }

            return ds;
        }

        /// <summary>
        /// aggiorna una specie sbarcata a partire dal progr dello sbarco/trasbordo e dal codice della specie
        /// </summary>
        /// <param name="PROGR"></param>
        /// <param name="SN"></param>
        /// <param name="WT"></param>
        /// <param name="NF"></param>
        /// <param name="NQ"></param>
        /// <param name="NB"></param>
        /// <param name="S6"></param>
        /// <param name="S8"></param>
        public void aggiornaSpecieSbarco(String PROGR, String PROGR_SN, String SN, String WT, String NF, String NQ, String NB, String S6, String S8, String FA, String SA, String SD, String UI, String ID)
        {
            try
            {
                  // Apriamo la connessione al database.
                 SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                // The row is matched by PROGR, SN and PROGR_SN. WL, FL, GE, MM, EZ,
                // FLAG_SOTTOTAGLIA, AREA_GSA and ZONA_FAO are not in the SET list and keep their
                // stored values.
                String strSql = "UPDATE MV2JLSPE SET [WT] = @WT,  [NF] = @NF, [NQ] = @NQ, [NB] = @NB, [S6] = @S6, [S8] = @S8,  [FA] = @FA, [SA] = @SA, [SD] = @SD, [UI] = @UI, [ID] = @ID WHERE [PROGR] = @PROGR AND [SN] = @SN AND [PROGR_SN] = @PROGR_SN;";

        SqlCeCommand cmd = new SqlCeCommand(strSql, connection);
        
                // PROGR_SN is bound as the text received. PROGR is bound last, after conversion.
                cmd.Parameters.AddWithValue("@SN", SN);
                cmd.Parameters.AddWithValue("@PROGR_SN", PROGR_SN);

                if (WT == null || WT.Equals(""))
                    cmd.Parameters.Add("@WT", SqlDbType.Int).Value = DBNull.Value;
                else

                    cmd.Parameters.AddWithValue("@WT", Utility.ConverteToDecimal(WT));

                if (NF == null || NF.Equals(""))
                    cmd.Parameters.Add("@NF", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@NF", NF);

                if (NQ == null || NQ.Equals(""))
                    cmd.Parameters.Add("@NQ", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@NQ", Utility.ConverteToDecimal(NQ));

                if (NB == null || NB.Equals(""))
                    cmd.Parameters.Add("@NB", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@NB", NB);

                if (S6 == null || S6.Equals(""))
                    cmd.Parameters.Add("@S6", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@S6", S6);

                if (S8 == null || S8.Equals(""))
                    cmd.Parameters.Add("@S8", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@S8", S8);

                // As in the insert, the text fields become NULL only when null. Empty strings are
                // written as empty values.
                if (SA == null)
                    cmd.Parameters.Add("@SA", SqlDbType.NVarChar).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@SA", SA);

                if (FA == null)
                    cmd.Parameters.Add("@FA", SqlDbType.NVarChar).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@FA", FA);

                if (SD == null)
                    cmd.Parameters.Add("@SD", SqlDbType.NVarChar).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@SD", SD);

                if (UI == null)
                    cmd.Parameters.Add("@UI", SqlDbType.NVarChar).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@UI", UI);

                if (ID == null)
                    cmd.Parameters.Add("@ID", SqlDbType.NVarChar).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@ID", ID);

                // PROGR must fit in Int32, the same as in the insert.
                cmd.Parameters.AddWithValue("@PROGR", SqlDbType.Int).Value = Convert.ToInt32(PROGR);

                // The connection is opened only after every parameter is bound. If binding throws,
                // for example on a non-numeric PROGR, nothing is sent to the database.
                connection.Open();
                cmd.ExecuteNonQuery();
                connection.Close();
            }
            catch (Exception ex) // Errore generico
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
        }

        /// <summary>
        /// cancella una specie dallo sbarco/trasbordo a partire dal progressivo dello sbarco e dal codice della specie 
        /// </summary>
        /// <param name="progr">progressivo sbarco/trasbordo</param>
        /// <param name="codiceSpecie">codice specie</param>
        public void cancellaSpecieSbarco(int progr, String codiceSpecie, String PROGR_SN)
        {
            try
            {
                // Apriamo la connessione al database.
                SqlCeConnection connection = new SqlCeConnection(App.GB.connstr);
                // Requiring PROGR_SN as well as PROGR and SN removes only one row, even when the
                // same species appears more than once in the progressive.
                string strSql = "DELETE FROM MV2JLSPE WHERE PROGR = @PROGR AND SN = @SN AND PROGR_SN = @PROGR_SN";
                SqlCeCommand cmd = new SqlCeCommand(strSql, connection);
                cmd.Parameters.AddWithValue("PROGR", progr);
                cmd.Parameters.AddWithValue("SN", codiceSpecie);
                cmd.Parameters.AddWithValue("PROGR_SN", PROGR_SN);
                connection.Open();
                cmd.ExecuteNonQuery();
                connection.Close();
            }
            catch (Exception ex) // Errore generico
            {
                MessageBoxEx.Show("Errore durante la cancellazione della specie sbarcata: " + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
        }

    }
}
