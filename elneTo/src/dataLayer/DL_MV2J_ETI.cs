/*
 * Reads and writes rows of the MV2J_ETI and MV2J_PARTITA tables in a SQL Server Compact database,
 * using the connection string in App.GB.connstr. Each method opens its own connection and runs one
 * parameterised command: queries go through SqlCeDataAdapter into a DataSet, and writes go through
 * ExecuteNonQuery. On most failures a method shows the exception text in a MessageBoxEx warning
 * instead of throwing, then returns a default value. Row state lives in columns: N_STAMPE counts
 * prints, a null FLAG_CANCELLATA marks a live row, and rows with a null FLAG_INVIO are the ones
 * restituisceMessaggio and etichetteDaInviare pick up. Some methods chain, such as
 * cancellaEtichette calling isStampata and then aggiornaCancellazione, and inserisciEtichette
 * looping over inserisciEtichetta.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;
using elneTo.core;
using System.Linq;
using elneTo.businessLayer;


namespace elneTo.dataLayer
{
    /// <summary>
    /// The class has no fields, so no state carries over between calls. Every method builds and
    /// disposes of its own connection, and methods share nothing except the calls they make to one
    /// another.
    /// </summary>
    class DL_MV2J_ETI
    {
        /// <summary>
        /// The SQL text is not inline. It is loaded from the T_MV2J_ETI.SELECT resource through
        /// sqlString.getSqlString, and the id is bound as ID. On an error the message box is shown
        /// and the returned DataSet may lack a MV2J_ETI table, so callers should check for that
        /// table before indexing it.
        /// </summary>
        public DataSet select(int id)
        {
            DataSet ds = new DataSet();
            // This connection has no connection string and is never opened. It is replaced inside
            // the try by one built from App.GB.connstr.
            SqlCeConnection conn = new SqlCeConnection();

            try
            {
         
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();

                String strSql = sql.getSqlString(global::elneTo.Resources.T_MV2J_ETI.SELECT);

                SqlCeCommand cmd = new SqlCeCommand(strSql, conn);
                cmd.Parameters.AddWithValue("ID", id);


                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2J_ETI");
                conn.Close();
            }
            catch (Exception ex)
            {

                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);

            }


            return ds;
        }


        /// <summary>
        /// Returns the live rows (FLAG_CANCELLATA null) of one PROGR, joined to MV2J_FAO to get
        /// DESC_FAO. Because the join is inner, rows whose ZONA_FAO has no matching CODICE are
        /// dropped. An empty progr_sn means no PROGR_SN filter. An empty flagRistampa keeps only
        /// rows with N_STAMPE = 0, and any other value keeps only rows with N_STAMPE &gt; 0.
        /// Example: progr 12, progr_sn "" and flagRistampa "S" give WHERE PROGR = 12 AND
        /// FLAG_CANCELLATA IS NULL AND N_STAMPE &gt; 0.
        /// </summary>
        public DataSet selectListaEtichette(int progr, string progr_sn, string flagRistampa)
        {
            DataSet ds = new DataSet();
            SqlCeConnection conn = new SqlCeConnection();

            try
            {

                conn = new SqlCeConnection(App.GB.connstr);

                // DESC_SOTTOTAGLIA is 'Sottotaglia' only when FLAG_SOTTOTAGLIA is '1'. Every other
                // value, null included, yields a single space.
                String strSql = "SELECT  " +
                    "ETI.ID,ETI.IR,ETI.PROGR,ETI.SN,ETI.PROGR_SN " +
                     ",ETI.N_STAMPE,ETI.QTA,ETI.ZONA_FAO,ETI.FLAG_CANCELLATA,ETI.PROGR_ANNUALE " +
                     ",ETI.NOME_BARCA " +
                     ",ETI.DESCR_SN_ITA " +
                     ",ETI.DESCR_SN_SCIE " +
                     ",ETI.INIZIO_PERIODO " +
                     ",ETI.FINE_PERIODO " +
                     ",ETI.DATA_SBARCO " +
                     ",ETI.NOME_FORNITORE " +
                     ",ETI.INDIRIZZO_FORNITORE " +
                     ",ETI.CONSERV " +
                     ",ETI.ZONA_PESCA " +
                     ",ETI.DATA_CANC " +
                     ",ETI.MET_PROD " +
                     ",ETI.NUM_ESEMPLARI " +
                     ",ETI.FLAG_INVIO " +
                     ",ETI.TARGA " +
                     ",FAO.DESCRIZIONE AS DESC_FAO " +
                     ",ETI.DESC_MET_PROD " +
                     ",ETI.DESC_CONSERV " +
                     ",ETI.FLAG_PROD_ITA " +
                     ",ETI.DENOMINAZIONE_ATTREZZO " +
                     ",ETI.DATA_SCADENZA " +
                     ",ETI.FLAG_SOTTOTAGLIA " +
                     ", CASE ETI.FLAG_SOTTOTAGLIA WHEN '1' THEN 'Sottotaglia' ELSE ' ' END AS DESC_SOTTOTAGLIA " +
                    "FROM MV2J_ETI AS ETI INNER JOIN " +
                    "MV2J_FAO  AS FAO  ON ETI.ZONA_FAO = FAO.CODICE " +
                    "WHERE (ETI.PROGR = @PROGR) AND ETI.FLAG_CANCELLATA IS NULL ";

                // This clause and the PROGR_SN parameter added further down must use the same
                // condition, so that the command never carries an unbound @PROGR_SN or an extra
                // parameter.
                if (!progr_sn.Equals(""))
                    strSql += " AND (ETI.PROGR_SN = @PROGR_SN) ";

                // The print-state filter is appended after the PROGR_SN clause and before any
                // grouping. The leading space in each fragment keeps the concatenated SQL well
                // formed.
                if (flagRistampa.Equals(""))
                    strSql += " AND ETI.N_STAMPE = 0 ";
                else
                    strSql += " AND ETI.N_STAMPE > 0 ";

                SqlCeCommand cmd = new SqlCeCommand(strSql, conn);
                cmd.Parameters.AddWithValue("PROGR", progr);

                if (!progr_sn.Equals(""))
                    cmd.Parameters.AddWithValue("PROGR_SN", progr_sn);


                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2J_ETI");
                conn.Close();
            }
            catch (Exception ex)
            {

                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);

            }


            return ds;
        }

        /// <summary>
        /// Works like selectListaEtichette, but groups on every selected column except ID. Rows
        /// that differ only by ID collapse into one row, carrying SUBTOT = SUM(QTA) and NUM = the
        /// count of non-null QTA values. Example: three live rows of one PROGR_SN with QTA 5 and
        /// otherwise equal columns come back as one row with QTA 5, SUBTOT 15 and NUM 3.
        /// </summary>
        public DataSet selectListaEtichettePerQTA(int progr, string progr_sn, string flagRistampa)
        {
            DataSet ds = new DataSet();
            SqlCeConnection conn = new SqlCeConnection();

            try
            {

                conn = new SqlCeConnection(App.GB.connstr);

                String strSql = "SELECT DISTINCT ETI.QTA, ETI.IR, ETI.PROGR, ETI.SN, ETI.PROGR_SN, ETI.N_STAMPE, ETI.ZONA_FAO, ETI.FLAG_CANCELLATA, ETI.PROGR_ANNUALE, ETI.NOME_BARCA,  "+
                  "ETI.DESCR_SN_ITA, ETI.DESCR_SN_SCIE, ETI.INIZIO_PERIODO, ETI.FINE_PERIODO, ETI.DATA_SBARCO, ETI.NOME_FORNITORE, ETI.INDIRIZZO_FORNITORE, "+ 
                  "ETI.CONSERV, ETI.ZONA_PESCA, ETI.DATA_CANC, ETI.MET_PROD, ETI.NUM_ESEMPLARI, ETI.FLAG_INVIO, ETI.TARGA, FAO.DESCRIZIONE AS DESC_FAO,  "+
                  "ETI.DESC_MET_PROD, ETI.DESC_CONSERV, ETI.FLAG_PROD_ITA,ETI.DENOMINAZIONE_ATTREZZO,ETI.DATA_SCADENZA, SUM(ETI.QTA) AS SUBTOT, COUNT(ETI.QTA) AS NUM, " +
                  "ETI.FLAG_SOTTOTAGLIA, CASE FLAG_SOTTOTAGLIA WHEN '1' THEN 'Sottotaglia' ELSE ' ' END AS DESC_SOTTOTAGLIA " +
                  "FROM MV2J_ETI AS ETI INNER JOIN  "+
                  "     MV2J_FAO AS FAO ON ETI.ZONA_FAO = FAO.CODICE " +
                  "WHERE (ETI.PROGR = @PROGR) AND (ETI.FLAG_CANCELLATA IS NULL) ";

                if (!progr_sn.Equals(""))
                    strSql += " AND (ETI.PROGR_SN = @PROGR_SN) ";

                if (flagRistampa.Equals(""))
                    strSql += " AND ETI.N_STAMPE = 0 ";
                else
                    strSql += " AND ETI.N_STAMPE > 0 ";

                // The GROUP BY must list every non-aggregated column of the select list. A column
                // added to the SELECT above has to be added here too, or the query fails.
                strSql += "GROUP BY ETI.QTA, ETI.IR, ETI.PROGR, ETI.SN, ETI.PROGR_SN, ETI.N_STAMPE, ETI.ZONA_FAO, ETI.FLAG_CANCELLATA, ETI.PROGR_ANNUALE, ETI.NOME_BARCA, "+
                        "ETI.DESCR_SN_ITA, ETI.DESCR_SN_SCIE, ETI.INIZIO_PERIODO, ETI.FINE_PERIODO, ETI.DATA_SBARCO, ETI.NOME_FORNITORE, ETI.INDIRIZZO_FORNITORE, "+ 
                        "ETI.CONSERV, ETI.ZONA_PESCA, ETI.DATA_CANC, ETI.MET_PROD, ETI.NUM_ESEMPLARI, ETI.FLAG_INVIO, ETI.TARGA, FAO.DESCRIZIONE, " +
                        "ETI.DESC_MET_PROD, ETI.DESC_CONSERV, ETI.FLAG_PROD_ITA,ETI.DENOMINAZIONE_ATTREZZO,ETI.DATA_SCADENZA,ETI.FLAG_SOTTOTAGLIA";



                SqlCeCommand cmd = new SqlCeCommand(strSql, conn);
                cmd.Parameters.AddWithValue("PROGR", progr);

                if (!progr_sn.Equals(""))
                    cmd.Parameters.AddWithValue("PROGR_SN", progr_sn);


                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2J_ETI");
                conn.Close();
            }
            catch (Exception ex)
            {

                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);

            }


            return ds;
        }


        /// <summary>
        /// Totals QTA per PROGR_SN and its descriptive columns for one PROGR, with no PROGR_SN
        /// filter. The same print-state rule as the other list queries applies: an empty
        /// flagRistampa means N_STAMPE = 0, and anything else means N_STAMPE &gt; 0.
        /// </summary>
        public DataSet selectListaEtichettePerPartita(int progr, string flagRistampa)
        {
            DataSet ds = new DataSet();
            SqlCeConnection conn = new SqlCeConnection();

            try
            {

                conn = new SqlCeConnection(App.GB.connstr);


                String strSql =  "SELECT DISTINCT ETI.PROGR_SN, ETI.PROGR, ETI.SN, ETI.ZONA_FAO,  "+
                       "ETI.DESCR_SN_ITA, ETI.DESCR_SN_SCIE,  ETI.NUM_ESEMPLARI, FAO.DESCRIZIONE AS DESC_FAO, SUM(ETI.QTA) AS QTA , " +
                       "ETI.FLAG_SOTTOTAGLIA,  CASE FLAG_SOTTOTAGLIA WHEN '1' THEN 'Sottotaglia' ELSE ' ' END AS DESC_SOTTOTAGLIA  " +
                       "FROM MV2J_ETI AS ETI INNER JOIN "+
                       "MV2J_FAO AS FAO ON ETI.ZONA_FAO = FAO.CODICE " +
                       "WHERE (ETI.PROGR = @PROGR) AND (ETI.FLAG_CANCELLATA IS NULL) ";

                if (flagRistampa.Equals(""))
                    strSql += " AND ETI.N_STAMPE = 0 ";
                else
                    strSql += " AND ETI.N_STAMPE > 0 ";

                // QTA is summed, not grouped, so rows of one PROGR_SN that differ only in QTA or
                // ID merge into a single total.
                strSql += " GROUP BY ETI.PROGR_SN, ETI.PROGR, ETI.SN, ETI.ZONA_FAO, ETI.DESCR_SN_ITA, " +
                       "ETI.DESCR_SN_SCIE, ETI.NUM_ESEMPLARI, FAO.DESCRIZIONE, ETI.FLAG_SOTTOTAGLIA ";

             
                SqlCeCommand cmd = new SqlCeCommand(strSql, conn);
                cmd.Parameters.AddWithValue("PROGR", progr);
        

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2J_ETI");
                conn.Close();
            }
            catch (Exception ex)
            {

                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);

            }


            return ds;
        }




        /// <summary>
        /// Removes the rows of a PROGR_SN in two steps. Rows already printed are kept but flagged
        /// as cancelled by aggiornaCancellazione. Rows never printed are then physically deleted.
        /// The delete filters on N_STAMPE = 0, so the flagged rows survive it whichever step runs
        /// first.
        /// </summary>
        public void cancellaEtichette(string progr_sn)
        {

            try
            {
                // If isStampata fails, it shows its own message and returns false. The flagging
                // step is then skipped, but the delete below still runs.
                if (isStampata(progr_sn))
                    aggiornaCancellazione(progr_sn);


                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);

                SqlCeCommand cmd = new SqlCeCommand("DELETE FROM MV2J_ETI WHERE PROGR_SN = @PROGR_SN AND N_STAMPE = 0", conn);
                cmd.Parameters.AddWithValue("PROGR_SN", progr_sn);

                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception ex)
            {

                MessageBoxEx.Show("Errore cancellaEtichette: " + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);

            }



        }

        /// <summary>
        /// Returns true when at least one live row of the PROGR_SN has N_STAMPE &gt; 0. On an error
        /// it shows the message and falls through to false. The finally block closes the connection
        /// on every path, including the returns inside the try.
        /// </summary>
        public Boolean isStampata(string progr_sn)
        {
            DataSet ds = new DataSet();
            SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);

            try
            {

                conn.Open();

 

                // Only the presence of a row matters here, so the query selects just ID.
                String strSql = " SELECT ID " +
                                " FROM MV2J_ETI " +
                                " WHERE (PROGR_SN = @PROGR_SN) AND N_STAMPE > 0 " +
                                " AND (FLAG_CANCELLATA IS NULL) ";

                SqlCeCommand cmd = new SqlCeCommand(strSql, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                cmd.Parameters.AddWithValue("@PROGR_SN", progr_sn);

          
                da.SelectCommand = cmd;
                da.Fill(ds, "COUNT");



                if (ds.Tables[0] != null)
                {
                    System.Data.DataTable dt = ds.Tables["COUNT"];

                    if (dt.Rows.Count > 0)
                    {
                        return true;

                    }
                    else
                    {
                        return false;

                    }


                }
            }
            catch (Exception ex)
            {

                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }



            finally
            { conn.Close(); }


            return false;
        }

        /// <summary>
        /// Sets FLAG_CANCELLATA to '1' and DATA_CANC to the database server's current time on the
        /// printed live rows of a PROGR_SN. The FLAG_CANCELLATA IS NULL condition leaves rows
        /// cancelled earlier, and their DATA_CANC, untouched. Rows with N_STAMPE = 0 are not
        /// touched; cancellaEtichette deletes them.
        /// </summary>
        public void aggiornaCancellazione(string progr_sn)
        {

            try
            {
            
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);

                SqlCeCommand cmd = new SqlCeCommand("UPDATE MV2J_ETI SET FLAG_CANCELLATA='1', DATA_CANC =GETDATE()  WHERE PROGR_SN=@PROGR_SN AND N_STAMPE > 0 AND FLAG_CANCELLATA IS NULL", conn);
                cmd.Parameters.AddWithValue("@PROGR_SN", progr_sn);


                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception ex)
            {

                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);

            }
        }


        /// <summary>
        /// Returns, as a string, the next PROGR_ANNUALE after the highest one among MV2J_ETI rows
        /// whose DATA_SBARCO falls in the current year. Example: a maximum of 41 gives "42", and no
        /// rows this year gives a null MAX and so "1". On an error the starting value is unchanged
        /// and "0" is returned.
        /// </summary>
        public string selectMaxProgrAnnuale()
        {
            DataSet ds = new DataSet();
            int progrAnnuale = 0;
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();
                String strSql = "SELECT MAX(PROGR_ANNUALE) FROM MV2J_ETI WHERE DATEPART(YEAR,GETDATE())=DATEPART(YEAR,DATA_SBARCO)";

                SqlCeCommand cmd = new SqlCeCommand(strSql, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                da.SelectCommand = cmd;
                da.Fill(ds, "MAXANNUALE");
                DataTable dt = ds.Tables["MAXANNUALE"];

                // MAX without GROUP BY always yields exactly one row, so in practice the null
                // check below decides between max + 1 and 1.
                if (dt.Rows.Count > 0)
                {

                    if (!dt.Rows[0][0].Equals(DBNull.Value))
                    {
                        // The direct (int) cast needs the column to come back as Int32. Any other
                        // type throws, which is caught and results in "0".
                        progrAnnuale = (int)dt.Rows[0][0];
                        progrAnnuale = progrAnnuale + 1;
                    }
                    else
                        progrAnnuale = 1;

                }
                else
                {

                    progrAnnuale = 1;
                }

            }
            catch (Exception ex)
            {

                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);

            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
            return progrAnnuale.ToString();

        }


        /// <summary>
        /// Looks up the PROGR_ANNUALE stored in MV2J_PARTITA for the given PARTITA. It returns ""
        /// when there is no row, when the value is null, or on an error. If several rows match,
        /// only the first one read is used.
        /// </summary>
        public string selectProgrAnnuale(string partita)
        {
            DataSet ds = new DataSet();
            string progrAnnuale = "";
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();

                String strSql = "SELECT PROGR_ANNUALE FROM MV2J_PARTITA WHERE (PARTITA = @PARTITA)";

                SqlCeCommand cmd = new SqlCeCommand(strSql, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cmd.Parameters.AddWithValue("@PARTITA", partita);

                da.SelectCommand = cmd;
                da.Fill(ds, "MAXANNUALE");
                DataTable dt = ds.Tables["MAXANNUALE"];

                if (dt.Rows.Count > 0)
                {

                    if (!dt.Rows[0][0].Equals(DBNull.Value))
                    {
                        progrAnnuale = dt.Rows[0][0].ToString();

                    }

                }

            }
            catch (Exception ex)
            {

                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);

            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
            return progrAnnuale;

        }


        /// <summary>
        /// Inserts one MV2J_ETI row. Most values are bound as strings and left to the provider to
        /// convert. For FLAG_CANCELLATA, DATA_CANC, NUM_ESEMPLARI, FLAG_INVIO and DATA_SCADENZA, an
        /// empty string is stored as a database null. A SqlCeException always leaves this method,
        /// while any other exception is only shown in the message box. Binding is by parameter
        /// name, so DESC_CONSERV and DESC_MET_PROD land in the right columns even though their
        /// order in the signature differs from the column list.
        /// </summary>
        public void inserisciEtichetta(String IR, String PROGR, string SN, string PROGR_SN, string N_STAMPE, string QTA, string ZONA_FAO, string FLAG_CANCELLATA, string PROGR_ANNUALE, string NOME_BARCA, string DESCR_SN_ITA, string DESCR_SN_SCIE, string INIZIO_PERIODO, string FINE_PERIODO, string DATA_SBARCO, string NOME_FORNITORE, string INDIRIZZO_FORNITORE, string CONSERV, string ZONA_PESCA, string DATA_CANC, string MET_PROD, string NUM_ESEMPLARI, string FLAG_INVIO, string TARGA, string DESC_CONSERV, string DESC_MET_PROD, string FLAG_PROD_ITA, string DENOMINAZIONE_ATTREZZO, string DATA_SCADENZA, string PARTITA, string flagSottotaglia)
        {

            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);

                String strSql = "INSERT INTO MV2J_ETI " 
                   + "([IR],[PROGR],[SN],[PROGR_SN],[N_STAMPE],[QTA],[ZONA_FAO],[FLAG_CANCELLATA],[PROGR_ANNUALE],[NOME_BARCA],[DESCR_SN_ITA],[DESCR_SN_SCIE],[INIZIO_PERIODO],[FINE_PERIODO],[DATA_SBARCO],[NOME_FORNITORE],[INDIRIZZO_FORNITORE],[CONSERV],[ZONA_PESCA],[DATA_CANC],[MET_PROD],[NUM_ESEMPLARI],[FLAG_INVIO],[TARGA],[DESC_MET_PROD],[DESC_CONSERV],[FLAG_PROD_ITA],[DENOMINAZIONE_ATTREZZO],[DATA_SCADENZA],[PARTITA],[FLAG_SOTTOTAGLIA])"
                    + " values "
                    + "(@IR,@PROGR,@SN,@PROGR_SN,@N_STAMPE,@QTA,@ZONA_FAO,@FLAG_CANCELLATA,@PROGR_ANNUALE,@NOME_BARCA,@DESCR_SN_ITA,@DESCR_SN_SCIE,@INIZIO_PERIODO,@FINE_PERIODO,@DATA_SBARCO,@NOME_FORNITORE,@INDIRIZZO_FORNITORE,@CONSERV,@ZONA_PESCA,@DATA_CANC,@MET_PROD,@NUM_ESEMPLARI,@FLAG_INVIO,@TARGA,@DESC_MET_PROD,@DESC_CONSERV,@FLAG_PROD_ITA,@DENOMINAZIONE_ATTREZZO,@DATA_SCADENZA,@PARTITA,@FLAG_SOTTOTAGLIA)";
                


                SqlCeCommand cmd = new SqlCeCommand(strSql, conn);

                cmd.Parameters.AddWithValue("@IR", IR);
                cmd.Parameters.AddWithValue("@PROGR", PROGR);
                cmd.Parameters.AddWithValue("@SN", SN);
                cmd.Parameters.AddWithValue("@PROGR_SN", PROGR_SN);
                cmd.Parameters.AddWithValue("@N_STAMPE", N_STAMPE);
                cmd.Parameters.AddWithValue("@QTA", QTA);
                cmd.Parameters.AddWithValue("@ZONA_FAO", ZONA_FAO);


                // An empty FLAG_CANCELLATA becomes null, so the new row counts as live for every
                // query here that filters on FLAG_CANCELLATA IS NULL.
                if (FLAG_CANCELLATA.Equals(""))
                    cmd.Parameters.Add("@FLAG_CANCELLATA", SqlDbType.NVarChar).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@FLAG_CANCELLATA", FLAG_CANCELLATA);

                cmd.Parameters.AddWithValue("@PROGR_ANNUALE", PROGR_ANNUALE);
                cmd.Parameters.AddWithValue("@NOME_BARCA", NOME_BARCA);
                cmd.Parameters.AddWithValue("@DESCR_SN_ITA", DESCR_SN_ITA);
                cmd.Parameters.AddWithValue("@DESCR_SN_SCIE", DESCR_SN_SCIE);
                cmd.Parameters.AddWithValue("@INIZIO_PERIODO", INIZIO_PERIODO);
                cmd.Parameters.AddWithValue("@FINE_PERIODO", FINE_PERIODO);
                cmd.Parameters.AddWithValue("@DATA_SBARCO", DATA_SBARCO);
                cmd.Parameters.AddWithValue("@NOME_FORNITORE", NOME_FORNITORE);
                cmd.Parameters.AddWithValue("@INDIRIZZO_FORNITORE", INDIRIZZO_FORNITORE);
                cmd.Parameters.AddWithValue("@CONSERV", CONSERV);
                cmd.Parameters.AddWithValue("@ZONA_PESCA", ZONA_PESCA);

                if (DATA_CANC.Equals(""))
                    cmd.Parameters.Add("@DATA_CANC", SqlDbType.DateTime).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@DATA_CANC", DATA_CANC);

                cmd.Parameters.AddWithValue("@MET_PROD", MET_PROD);

                // A non-numeric NUM_ESEMPLARI or FLAG_INVIO makes Convert.ToInt32 throw a
                // FormatException. That is not a SqlCeException, so it is shown by the last catch
                // and nothing is inserted.
                if (NUM_ESEMPLARI.Equals(""))
                    cmd.Parameters.Add("@NUM_ESEMPLARI", SqlDbType.Int).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@NUM_ESEMPLARI", Convert.ToInt32(NUM_ESEMPLARI));

                if (FLAG_INVIO.Equals(""))

                    cmd.Parameters.Add("@FLAG_INVIO", SqlDbType.Int).Value = DBNull.Value;

                else
                    cmd.Parameters.AddWithValue("@FLAG_INVIO", Convert.ToInt32(FLAG_INVIO));


                cmd.Parameters.AddWithValue("@TARGA", TARGA);
                cmd.Parameters.AddWithValue("@DESC_MET_PROD", DESC_MET_PROD);
                cmd.Parameters.AddWithValue("@DESC_CONSERV", DESC_CONSERV);
                cmd.Parameters.AddWithValue("@FLAG_PROD_ITA", FLAG_PROD_ITA);
                cmd.Parameters.AddWithValue("@DENOMINAZIONE_ATTREZZO", DENOMINAZIONE_ATTREZZO);

                // Convert.ToDateTime parses the text with the current culture's date format before
                // binding.
                if (DATA_SCADENZA.Equals(""))
                    cmd.Parameters.Add("@DATA_SCADENZA", SqlDbType.DateTime).Value = DBNull.Value;
                else
                    cmd.Parameters.AddWithValue("@DATA_SCADENZA", Convert.ToDateTime(DATA_SCADENZA));

                cmd.Parameters.AddWithValue("@PARTITA", PARTITA);
                cmd.Parameters.AddWithValue("@FLAG_SOTTOTAGLIA", flagSottotaglia);


                // The connection is opened only after every parameter is bound, so a conversion
                // failure above returns before any connection is opened.
                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            }
            catch (SqlCeException ex)
            {
                int num = ex.NativeError;
                // 25016 is the native error of a duplicate value in a unique index, so only a
                // duplicate key is rethrown as the "label already exists" message.
                if (num == 25016)
                {
                    throw new Exception("Etichetta già esistente per la specie richiesta.");
                }
                // Any other SQL CE error is rethrown unchanged. Exceptions thrown from a catch
                // block are not handled by the sibling catch below, so the message box there is
                // skipped.
                throw;
            }
            catch (Exception ex)
            {

                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);

            }



        }

        /// <summary>
        /// Expands each row of QTA.Tables[0] into MV2J_ETI inserts. When N_ETI is 1, one row is
        /// inserted with QTA taken from the QTA column. For any other N_ETI, that many rows are
        /// inserted, each with QTA taken from CAP_CONT. NUM_ESEMPLARI always comes from N_ESE.
        /// Example: N_ETI 3 and CAP_CONT 10 insert three rows of QTA 10. N_ETI 0 or a negative
        /// value inserts nothing.
        /// </summary>
        public void inserisciEtichette(String IR, String PROGR, string SN, string PROGR_SN, string N_STAMPE, DataSet QTA, string ZONA_FAO, string FLAG_CANCELLATA, string PROGR_ANNUALE, string NOME_BARCA, string DESCR_SN_ITA, string DESCR_SN_SCIE, string INIZIO_PERIODO, string FINE_PERIODO, string DATA_SBARCO, string NOME_FORNITORE, string INDIRIZZO_FORNITORE, string CONSERV, string ZONA_PESCA, string DATA_CANC, string MET_PROD, string FLAG_INVIO, string TARGA, string DESC_CONSERV, string DESC_MET_PROD, string FLAG_PROD_ITA, string DENOMINAZIONE_ATTREZZO, string DATA_SCADENZA, string PARTITA, string flagSottotaglia)
        {

            // A duplicate-key or other SQL CE error thrown by inserisciEtichetta is caught here
            // and stops the loop. Rows inserted before it stay in the table.
            try
            {

                foreach (DataRow row in QTA.Tables[0].Rows)
                {

                    if (Convert.ToInt32( row["N_ETI"].ToString()) == 1){
                        inserisciEtichetta(IR, PROGR, SN, PROGR_SN, N_STAMPE, row["QTA"].ToString(), ZONA_FAO, FLAG_CANCELLATA, PROGR_ANNUALE, NOME_BARCA, DESCR_SN_ITA, DESCR_SN_SCIE, INIZIO_PERIODO, FINE_PERIODO, DATA_SBARCO, NOME_FORNITORE, INDIRIZZO_FORNITORE, CONSERV, ZONA_PESCA, DATA_CANC, MET_PROD, row["N_ESE"].ToString(), FLAG_INVIO, TARGA, DESC_CONSERV, DESC_MET_PROD, FLAG_PROD_ITA, DENOMINAZIONE_ATTREZZO, DATA_SCADENZA, PARTITA, flagSottotaglia);
                    
                    }else{

                        for(int i=0; i<Convert.ToInt32(row["N_ETI"].ToString()); i++){
                            inserisciEtichetta(IR, PROGR, SN, PROGR_SN, N_STAMPE, row["CAP_CONT"].ToString(), ZONA_FAO, FLAG_CANCELLATA, PROGR_ANNUALE, NOME_BARCA, DESCR_SN_ITA, DESCR_SN_SCIE, INIZIO_PERIODO, FINE_PERIODO, DATA_SBARCO, NOME_FORNITORE, INDIRIZZO_FORNITORE, CONSERV, ZONA_PESCA, DATA_CANC, MET_PROD, row["N_ESE"].ToString(), FLAG_INVIO, TARGA, DESC_CONSERV, DESC_MET_PROD, FLAG_PROD_ITA, DENOMINAZIONE_ATTREZZO, DATA_SCADENZA, PARTITA, flagSottotaglia);
                        }
                    
               
                    }
                
                }
            }
            catch (Exception ex)
            {

                MessageBoxEx.Show("Errore inserisciEtichette: " + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);

            }



        }

        /// <summary>
        /// Returns the total QTA of the live rows of a PROGR_SN. SUM over no rows is null, whose
        /// ToString is "", and that maps to 0. Example: live rows with QTA 5 and 7 give 12, and a
        /// cancelled row of 4 is not counted.
        /// </summary>
        public int selectQTAEtichettato(string progr_sn)
        {
            DataSet ds = new DataSet();
            string qtaEtichettato = "";
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();

                SqlCeCommand cmd = new SqlCeCommand("SELECT SUM(QTA) AS Expr1 FROM MV2J_ETI WHERE (PROGR_SN = @PROGR_SN) AND (FLAG_CANCELLATA IS NULL)", conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cmd.Parameters.AddWithValue("@PROGR_SN", progr_sn);

                da.SelectCommand = cmd;
                da.Fill(ds, "QTAETICHETTATO");
                DataTable dt = ds.Tables["QTAETICHETTATO"];

                if (dt.Rows.Count > 0)
                {

                    qtaEtichettato = dt.Rows[0][0].ToString();

                }

            }
            catch (Exception ex)
            {

                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);

            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
            return Convert.ToInt32((qtaEtichettato.Equals("")) ? "0" : qtaEtichettato);

        }

        /// <summary>
        /// Same pattern as selectQTAEtichettato, but over NUM_ESEMPLARI. Rows with a null
        /// NUM_ESEMPLARI are skipped by SUM, and an empty result or an error gives 0.
        /// </summary>
        public int selectNUMEtichettato(string progr_sn)
        {
            DataSet ds = new DataSet();
            string qtaEtichettato = "";
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();

                SqlCeCommand cmd = new SqlCeCommand("SELECT SUM(NUM_ESEMPLARI) AS Expr1 FROM MV2J_ETI WHERE (PROGR_SN = @PROGR_SN) AND (FLAG_CANCELLATA IS NULL)", conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cmd.Parameters.AddWithValue("@PROGR_SN", progr_sn);

                da.SelectCommand = cmd;
                da.Fill(ds, "NETICHETTATO");
                DataTable dt = ds.Tables["NETICHETTATO"];

                if (dt.Rows.Count > 0)
                {

                    qtaEtichettato = dt.Rows[0][0].ToString();

                }

            }
            catch (Exception ex)
            {

                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);

            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
            return Convert.ToInt32((qtaEtichettato.Equals("")) ? "0" : qtaEtichettato);

        }


        /// <summary>
        /// Raises N_STAMPE by one for each ID in the first table of the DataSet. Each row has its
        /// own try, so a failing row shows a message and the loop moves on to the next one.
        /// </summary>
        public void aggiornaNumeroStampe(DataSet dsEtichetteStampate)
        {

            foreach (DataRow row in dsEtichetteStampate.Tables[0].Rows)
            {

                string id = row["ID"].ToString();
                try
                {

                    SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);

                    // The increment is a read followed by a write. numeroStampe reads the current
                    // count on a separate connection, and the UPDATE stores that count plus one.
                    // Example: N_STAMPE 2 becomes 3. For a cancelled or missing ID, numeroStampe
                    // gives 0 and the UPDATE matches no row.
                    int numStampe = numeroStampe(id) + 1;

                    SqlCeCommand cmd = new SqlCeCommand("UPDATE MV2J_ETI SET N_STAMPE=@N_STAMPE  WHERE ID=@ID AND FLAG_CANCELLATA IS NULL", conn);
                    cmd.Parameters.AddWithValue("@N_STAMPE", numStampe);
                    cmd.Parameters.AddWithValue("@ID", id);



                    conn.Open();
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                catch (Exception ex)
                {


                    MessageBoxEx.Show(" AggiornaNumerostampe :" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);

                }


            }

        }
        /// <summary>
        /// Single-ID form of the method above, with the same read-then-write increment and the same
        /// live-row condition.
        /// </summary>
        public void aggiornaNumeroStampe(string id)
        {

            try
            {

                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);

                int numStampe = numeroStampe(id) + 1;

                SqlCeCommand cmd = new SqlCeCommand("UPDATE MV2J_ETI SET N_STAMPE=@N_STAMPE  WHERE ID=@ID AND FLAG_CANCELLATA IS NULL", conn);
                cmd.Parameters.AddWithValue("@N_STAMPE", numStampe);
                cmd.Parameters.AddWithValue("@ID", id);



                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception ex)
            {


                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);

            }



        }

        /// <summary>
        /// Reads N_STAMPE of the live row with this ID. It returns 0 when no row matches or on an
        /// error. A null N_STAMPE converts from "" and throws, which is also caught and yields 0.
        /// </summary>
        private int numeroStampe(string id)
        {
            DataSet ds = new DataSet();
            int numeroStampe = 0;
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();

                SqlCeCommand cmd = new SqlCeCommand("SELECT N_STAMPE FROM MV2J_ETI WHERE (ID = @ID) AND (FLAG_CANCELLATA IS NULL)", conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cmd.Parameters.AddWithValue("@ID", id);

                da.SelectCommand = cmd;
                da.Fill(ds, "NUMEROSTAMPE");
                DataTable dt = ds.Tables["NUMEROSTAMPE"];

                if (dt.Rows.Count > 0)
                {
                    numeroStampe = Convert.ToInt32(dt.Rows[0][0].ToString());

                }

            }
            catch (Exception ex)
            {

                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);

            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
            return numeroStampe;
        }


        /// <summary>
        /// Builds one string holding one &lt;ET&gt;&lt;DT&gt;…&lt;/DT&gt;&lt;/ET&gt; block per
        /// MV2J_ETI row with a null FLAG_INVIO, cancelled rows included. Fields are separated by
        /// ';' in a fixed order, and a ';' also follows the last field. No matching rows gives "".
        /// An exception part-way through returns whatever was appended before it.
        /// </summary>
        public string restituisceMessaggio()
        {

            string messaggio = "";
            DataSet ds = new DataSet();
            SqlCeConnection conn = null; ;

            try
            {

                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();

                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM  MV2J_ETI WHERE FLAG_INVIO IS NULL ", conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                da.SelectCommand = cmd;
                da.Fill(ds, "ETICHETTE");

                if (ds.Tables.Count > 0)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {

                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            // The field order below is positional, so any reader of this string
                            // depends on it. New fields must be appended, not inserted.
                            messaggio = messaggio + "<ET><DT>";
                            
                            
                            messaggio = messaggio + ds.Tables[0].Rows[i]["ID"].ToString().Trim() + ";";
                            messaggio = messaggio + ds.Tables[0].Rows[i]["IR"].ToString().Trim() + ";";
                            messaggio = messaggio + ds.Tables[0].Rows[i]["PROGR_SN"].ToString().Trim() + ";";
                            messaggio = messaggio + ds.Tables[0].Rows[i]["SN"].ToString().Trim() + ";";
                            messaggio = messaggio + ds.Tables[0].Rows[i]["N_STAMPE"].ToString().Trim() + ";";
                            messaggio = messaggio + ds.Tables[0].Rows[i]["QTA"].ToString().Trim() + ";";
                            messaggio = messaggio + ds.Tables[0].Rows[i]["ZONA_FAO"].ToString().Trim() + ";";
                            messaggio = messaggio + ds.Tables[0].Rows[i]["FLAG_CANCELLATA"].ToString().Trim() + ";";
                            messaggio = messaggio + ds.Tables[0].Rows[i]["PROGR_ANNUALE"].ToString().Trim() + ";";

                            // Only the first 10 characters of each date's string form reach
                            // Utility.getDataFormattata. These three columns therefore need values
                            // at least 10 characters long, or Substring throws and the build
                            // stops.
                            messaggio = messaggio + Utility.getDataFormattata( ds.Tables[0].Rows[i]["INIZIO_PERIODO"].ToString().Substring(0,10)) + ";";
                            messaggio = messaggio + Utility.getDataFormattata( ds.Tables[0].Rows[i]["FINE_PERIODO"].ToString().Substring(0,10)) + ";";
                            messaggio = messaggio + Utility.getDataFormattata(ds.Tables[0].Rows[i]["DATA_SBARCO"].ToString().Substring(0, 10)) + ";";

                            // Semicolons inside these free-text fields are replaced with spaces
                            // because ';' is the field separator. The other text fields are only
                            // trimmed.
                            messaggio = messaggio + ds.Tables[0].Rows[i]["NOME_FORNITORE"].ToString().Replace(';',' ').Trim() + ";";
                            messaggio = messaggio + ds.Tables[0].Rows[i]["INDIRIZZO_FORNITORE"].ToString().Replace(';', ' ').Trim() + ";";
                            messaggio = messaggio + ds.Tables[0].Rows[i]["CONSERV"].ToString().Trim() + ";";
                            messaggio = messaggio + ds.Tables[0].Rows[i]["ZONA_PESCA"].ToString().Replace(';', ' ').Trim() + ";";

                            // DATA_CANC and DATA_SCADENZA are passed as the raw column value, not
                            // cut to 10 characters, so a null reaches the helper as DBNull.
                            messaggio = messaggio + Utility.getDataFormattata(ds.Tables[0].Rows[i]["DATA_CANC"]) + ";";

                            messaggio = messaggio + ds.Tables[0].Rows[i]["MET_PROD"].ToString().Trim() + ";";
                            messaggio = messaggio + ds.Tables[0].Rows[i]["NUM_ESEMPLARI"].ToString().Trim() + ";";
                            messaggio = messaggio + ds.Tables[0].Rows[i]["FLAG_PROD_ITA"].ToString().Trim() + ";";
                            messaggio = messaggio + ds.Tables[0].Rows[i]["DENOMINAZIONE_ATTREZZO"].ToString().Trim() + ";";
                            messaggio = messaggio + Utility.getDataFormattata(ds.Tables[0].Rows[i]["DATA_SCADENZA"]) + ";";
                            messaggio = messaggio + ds.Tables[0].Rows[i]["PROGR"].ToString().Trim() + ";";
                            messaggio = messaggio + ds.Tables[0].Rows[i]["FLAG_SOTTOTAGLIA"].ToString() + ";";
                            
                            messaggio = messaggio + "</DT></ET>";


                        }
                    }
                }

            }
            catch (Exception ex)
            {

                MessageBoxEx.Show("Errore nel recupero delle etichette. Impossibile proseguire\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);


            }
            finally { conn.Close();}




            return messaggio;

        }

        /// <summary>
        /// Checks the same FLAG_INVIO IS NULL condition as restituisceMessaggio. It returns true
        /// when at least one such row exists, and false when none exists or on an error.
        /// </summary>
        public Boolean etichetteDaInviare()
        {
            Boolean presenzaEtichette = false;
            DataSet ds = new DataSet();
            SqlCeConnection conn = null; ;

            try
            {

                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();

                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM  MV2J_ETI WHERE FLAG_INVIO IS NULL ", conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                da.SelectCommand = cmd;
                da.Fill(ds, "ETICHETTE");

                if (ds.Tables.Count > 0)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        presenzaEtichette = true;
                    }
                }

            }
            catch (Exception ex)
            {

                MessageBoxEx.Show("Errore nel recupero delle etichette. Impossibile proseguire\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);


            }
            finally { conn.Close(); }




            return presenzaEtichette;

        }


        /// <summary>
        /// Returns the smallest ID among live rows matching PROGR, PROGR_SN and QTA, using the same
        /// print-state rule as the list queries. A non-empty idPrec keeps only IDs greater than it,
        /// so passing each result back in walks the IDs upward. Example: with IDs 4, 9 and 15, ""
        /// gives 4, "4" gives 9, "9" gives 15, and "15" gives a null MIN and so 0. A result of 0
        /// means none is left, or an error occurred.
        /// </summary>
        public int selectMinId(string progr, string progr_sn, string qta, string idPrec, string flagRistampa)
        {
            DataSet ds = new DataSet();
            int min_id = 0;
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();

                String strSql = "SELECT MIN(ID) FROM MV2J_ETI WHERE (PROGR = @PROGR) AND (FLAG_CANCELLATA IS NULL) AND (PROGR_SN = @PROGR_SN) AND QTA=@QTA ";

                if (flagRistampa.Equals(""))
                    strSql += " AND N_STAMPE = 0 ";
                else
                    strSql += " AND N_STAMPE > 0 ";

                // As with PROGR_SN in the list queries, this clause and the ID_PREC parameter use
                // the same condition.
                if (!idPrec.Equals(""))
                    strSql += " AND ID > @ID_PREC";

                SqlCeCommand cmd = new SqlCeCommand(strSql, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cmd.Parameters.AddWithValue("PROGR", progr);
                cmd.Parameters.AddWithValue("PROGR_SN", progr_sn);
                cmd.Parameters.AddWithValue("QTA", qta);

                if (!idPrec.Equals(""))
                    cmd.Parameters.AddWithValue("ID_PREC", idPrec);



                da.SelectCommand = cmd;
                da.Fill(ds, "MINID");
                DataTable dt = ds.Tables["MINID"];

                if (dt.Rows.Count > 0)
                {

                    if (!dt.Rows[0][0].Equals(DBNull.Value))
                    {
                        min_id = (int)dt.Rows[0][0];

                    }
                }


            }
            catch (Exception ex)
            {

                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);

            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
            return min_id;

        }


        /// <summary>
        /// Returns the next PROGR_ANNUALE from MV2J_PARTITA for the current year, with max + 1
        /// computed in SQL. Example: a maximum of 7 gives 8. With no partita this year the result
        /// is null and the default of 1 is kept, and an error also returns 1. The method reads a
        /// different table from selectMaxProgrAnnuale and returns an int, not a string.
        /// </summary>
        public int selectProgrAnnuale()
        {
            DataSet ds = new DataSet();
            int progrAnnuale = 1;
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();

                String strSql = "select max(progr_annuale)+1 as progAnnuale from mv2j_partita WHERE DATEPART(YEAR,GETDATE())=DATEPART(YEAR,DATA_SBARCO)";


                SqlCeCommand cmd = new SqlCeCommand(strSql, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();


                da.SelectCommand = cmd;
                da.Fill(ds, "MAXANNUALE");
                DataTable dt = ds.Tables["MAXANNUALE"];

                if (dt.Rows.Count > 0)
                {

                    if (!dt.Rows[0][0].Equals(DBNull.Value))
                    {
                        progrAnnuale = Convert.ToInt32(dt.Rows[0][0].ToString());
                    }

                }

 
            }
            catch (Exception ex)
            {

                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);

            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
            return progrAnnuale;

        }



        /// <summary>
        /// Inserts one MV2J_PARTITA row and returns the affected-row count: 1 on success, 0 on an
        /// error. dataSbarco is parsed with Convert.ToDateTime inside the try, so unparsable text
        /// also yields 0.
        /// </summary>
        public int insertPartita(string ir, string dataSbarco, int progrAnnuale, String partita)
        {
            int result = 0;
            sqlString sql = new sqlString();
            String strSql = "INSERT INTO MV2J_PARTITA ([IR], [DATA_SBARCO], [PROGR_ANNUALE], [PARTITA]) VALUES (@IR,@DATA_SBARCO,@PROGR_ANNUALE,@PARTITA)";

            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();

                SqlCeCommand cmd = new SqlCeCommand(strSql, conn);

                cmd.Parameters.AddWithValue("@IR", ir);
                cmd.Parameters.AddWithValue("@DATA_SBARCO", Convert.ToDateTime(dataSbarco));
                cmd.Parameters.AddWithValue("@PROGR_ANNUALE", progrAnnuale);
                cmd.Parameters.AddWithValue("@PARTITA", partita);

                result = cmd.ExecuteNonQuery();

                conn.Close();
            }

            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }


            return result;
        }


        /// <summary>
        /// Resolves the PARTITA value through DL_MV2JLSPE_PRO.selectPartita, with progr_sn
        /// converted to int, and deletes every MV2J_PARTITA row carrying that value. A non-numeric
        /// progr_sn throws in Convert.ToInt32 and is only shown in the message box.
        /// </summary>
        public void cancellaPartita(string progr_sn)
        {
            try
            {

                DL_MV2JLSPE_PRO dl = new DL_MV2JLSPE_PRO();

                string partita = dl.selectPartita(Convert.ToInt32(progr_sn));

                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand cmd = new SqlCeCommand("DELETE FROM MV2J_PARTITA WHERE PARTITA = @PARTITA ", conn);
                cmd.Parameters.AddWithValue("PARTITA", partita);

                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception ex)
            {

                MessageBoxEx.Show("Errore cancellaEtichette: " + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);

            }



        }


        /// <summary>
        /// Returns true only when MV2J_PARTITA holds exactly one row with a non-null partita, since
        /// COUNT(partita) skips nulls. Zero rows, two or more rows, or an error all give false.
        /// COUNT without GROUP BY always returns one row.
        /// </summary>
        public Boolean isPrimaPartita()
        {
            DataSet ds = new DataSet();

            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();

                SqlCeCommand cmd = new SqlCeCommand("SELECT count(partita) FROM MV2J_PARTITA", conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                da.SelectCommand = cmd;
                da.Fill(ds, "partita");
                DataTable dt = ds.Tables["partita"];

                if (dt.Rows.Count > 0)
                {

                    if (!dt.Rows[0][0].Equals(DBNull.Value) && (int)dt.Rows[0][0] == 1)
                        return true;

                }

                return false;
            }
            catch (Exception ex)
            {

                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);

            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
            return false;

        }



    }
}
