/*
 * Reads and writes MV2JFSPE rows for a given PROGR, and the MV2JFSPESENS rows stored under the
 * same PROGR, in a SQL Server Compact database reached through App.GB.connstr. Each database
 * method creates its own connection and command and binds every value as a parameter. Some
 * statements are written inline; the others are read through sqlString.getSqlString from
 * Resources.T_MV2JFSPE. The restituisceMessaggio methods call the select methods and turn their
 * rows into semicolon-separated text wrapped in a tag chosen by the caller. The reads that feed
 * those messages log failures and rethrow them, while most other calls show the error in a message
 * box and return an empty or default result.
 */
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer.businessLayer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using System.Windows;

namespace elneTo.dataLayer
{
    /// <summary>
    /// Has no fields, so no state carries over between calls. Wherever a bool flag is taken,
    /// FLAG_SOTTOTAGLIA is bound as the text "1" or "0". PROGR is bound as the caller's string in
    /// the reads and deletes, but as a 32-bit integer in the inserts and updates.
    /// </summary>
    class DL_MV2JFSPE
    {
        public DataSet selectSpeciePesca(string progr)
        {
            DataSet ds_specie_pescata = new DataSet();
            try
            {
                // A new connection is built on every call from the shared connection string.
                // Nothing is pooled or kept in this class.
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();
                String strSel2 = sql.getSqlString(Resources.T_MV2JFSPE.SELECT);

                SqlCeCommand sqlcmd = new SqlCeCommand(strSel2, myConnection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                myConnection.Open();

                sqlcmd.Parameters.AddWithValue("@PROGR", progr);
                da.SelectCommand = sqlcmd;
                // Fill names the table "MV2JFSPE". Callers such as restituisceMessaggio read it as
                // Tables[0], which works because this DataSet is filled only once.
                da.Fill(ds_specie_pescata, "MV2JFSPE");

                myConnection.Close();
            }
            catch (Exception ex)
            {
                // The error is logged and then passed up unchanged. When restituisceMessaggio is
                // the caller, its own catch logs it a second time before rethrowing.
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
                throw ex;
            }
            return ds_specie_pescata;
        }

        /// <summary>
        /// Lists the MV2JFSPESENS rows for one PROGR, with a description for SN, STATO and AZIONE
        /// taken from three lookup tables. Left outer joins keep a row even when its code has no
        /// match; the description column is then NULL. In the text that
        /// restituisceMessaggioSensibili builds, such a NULL becomes an empty field.
        /// </summary>
        public DataSet selectSpecieSensibili(string progr)
        {
            DataSet ds_specie_pescata = new DataSet();
            try
            {
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);

                sqlString sql = new sqlString();
                // SN, STATO and AZIONE are each matched against a different table's CODE column.
                // The lookup NAME columns are renamed to NAME, STATO_DESC and AZIONE_DESC so they
                // do not clash in the result.
                String strSel2 = @"SELECT ID, PROGR, SN,  PESO,  NUMERO,  LUNGHEZZA,  STATO,  MV2JSPECSENS_STAT.NAME AS STATO_DESC,  TARGHETTA,  TARGHETTA_CODE, MV2JSPECSENS.NAME AS NAME, ZONA_FAO, AREA_GSA,TRAPLINE,  AZIONE,  MV2JSPECSENS_AZ.NAME AS AZIONE_DESC  FROM  MV2JFSPESENS  LEFT OUTER JOIN MV2JSPECSENS ON MV2JFSPESENS.SN = MV2JSPECSENS.CODE LEFT OUTER JOIN MV2JSPECSENS_STAT ON MV2JFSPESENS.STATO = MV2JSPECSENS_STAT.CODE  LEFT OUTER JOIN MV2JSPECSENS_AZ ON MV2JFSPESENS.AZIONE = MV2JSPECSENS_AZ.CODE  WHERE  (PROGR = @PROGR)";

                SqlCeCommand sqlcmd = new SqlCeCommand(strSel2, myConnection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                myConnection.Open();

                sqlcmd.Parameters.AddWithValue("@PROGR", progr);
                da.SelectCommand = sqlcmd;
                // The table is named "MV2JFSPESENS", but restituisceMessaggioSensibili reaches it
                // by index 0 rather than by this name.
                da.Fill(ds_specie_pescata, "MV2JFSPESENS");

                myConnection.Close();
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
                throw ex;
            }
            return ds_specie_pescata;
        }

        public DataSet selectSpeciePescaGroup(string progrValues, string gsa, string fao)
        {

            // progrList fixes how many placeholders are generated and which value each one gets.
            // The two loops below rely on it keeping the same length and order.
            string[] progrList = progrValues.Split(',');

            DataSet ds_specie_pescata = new DataSet();
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);


                // Costruisci la clausola IN dinamica
                string sql = @"SELECT
                                MV2JFSPE.SN,
                                MV2JFSPE.NF,
                                MV2JFSPE.WL,
                                MV2JFSPE.FL,
                                MV2JFSPE.NQ,
                                MV2JFSPE.NB,
                                SUM(MV2JFSPE.WT) AS WT,
                                MV2JFSPE.GE,
                                MV2JSPEC.NAME,
                                MV2JFSPE.FLAG_SOTTOTAGLIA,
                                CASE MV2JFSPE.FLAG_SOTTOTAGLIA WHEN '1' THEN 'BMS - Sottotaglia' ELSE ' LSC - Taglia legale ' END AS DESC_SOTTOTAGLIA, ZONA_FAO, AREA_GSA 
                            FROM
                                MV2JFSPE
                            LEFT OUTER JOIN
                                MV2JSPEC ON MV2JFSPE.SN = MV2JSPEC.CODE
                            WHERE
                                PROGR IN ({0})
                            GROUP BY
                                MV2JFSPE.SN, MV2JFSPE.NF, MV2JFSPE.WL, MV2JFSPE.FL, MV2JFSPE.NQ, MV2JFSPE.NB, MV2JFSPE.GE, MV2JSPEC.NAME, MV2JFSPE.FLAG_SOTTOTAGLIA,MV2JFSPE.ZONA_FAO, MV2JFSPE.AREA_GSA";

                // Aggiungi qui la clausola IN dinamica
                List<string> paramNames = new List<string>();
                for (int i = 0; i < progrList.Length; i++)
                {
                    // The names follow the index, @PROGR0, @PROGR1 and so on. This keeps them
                    // unique however many values are passed, and lets the later loop match
                    // paramNames[i] to progrList[i].
                    paramNames.Add("@PROGR" + i);
                }
                // Only the generated parameter names are formatted into the SQL, never the values
                // themselves. The SQL contains no other braces, so string.Format touches only the
                // {0} slot.
                sql = string.Format(sql, string.Join(", ", paramNames));

                SqlCeCommand cmd = new SqlCeCommand(sql, conn);

                // Aggiungi i parametri alla tua query
                for (int i = 0; i < progrList.Length; i++)
                {
                    // SqlCe parameters are matched by name. Each generated placeholder therefore
                    // gets the value at the same position in progrList.
                    cmd.Parameters.AddWithValue(paramNames[i], progrList[i]);
                }
                cmd.Parameters.AddWithValue("@ZONA_FAO", fao);
                cmd.Parameters.AddWithValue("@AREA_GSA", gsa);

                // Esegui la query e restituisci i risultati
                SqlCeDataAdapter da = new SqlCeDataAdapter(cmd);
                conn.Open();
                // The result table is named "MV2JFSPE", like the one from selectSpeciePesca.
                // restituisceMessaggioGroup reads it at index 0.
                da.Fill(ds_specie_pescata, "MV2JFSPE");
                conn.Close();

            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
                throw ex;
            }
            return ds_specie_pescata;
        }


        /// <summary>
        /// Same shape as selectSpeciePesca, but the statement comes from the SELECTSBARCO resource
        /// entry. A failure is not thrown: it is shown in a message box, and the caller receives
        /// whatever the DataSet holds at that point, possibly no table at all.
        /// </summary>
        public DataSet selectSpeciePescaPerSbarco(string progr)
        {
            DataSet ds_specie_pescata = new DataSet();
            try
            {
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);

                sqlString sql = new sqlString();
                String strSel2 = sql.getSqlString(Resources.T_MV2JFSPE.SELECTSBARCO);

                SqlCeCommand sqlcmd = new SqlCeCommand(strSel2, myConnection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                myConnection.Open();

                sqlcmd.Parameters.AddWithValue("@PROGR", progr);
                da.SelectCommand = sqlcmd;
                da.Fill(ds_specie_pescata, "MV2JFSPE");

                myConnection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            return ds_specie_pescata;
        }

        public DataSet selectCodeNameSpecie(string progr)
        {
            DataSet ds_specie_pescata = new DataSet();
            try
            {
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);

                sqlString sql = new sqlString();
                String strSel2 = sql.getSqlString(Resources.T_MV2JFSPE.SELECTCODENAME);

                SqlCeCommand sqlcmd = new SqlCeCommand(strSel2, myConnection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                myConnection.Open();

                sqlcmd.Parameters.AddWithValue("@PROGR", progr);
                da.SelectCommand = sqlcmd;
                da.Fill(ds_specie_pescata, "MV2JFSPE");

                myConnection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            return ds_specie_pescata;
        }
        /// <summary>
        /// Returns the highest PROGR stored in MV2JFSPE as text. An empty string means either that
        /// the table has no rows or that the query failed and the error was already shown.
        /// </summary>
        public string selectProgrMax()
        {
            DataSet ds_MAX = new DataSet();
            string progr = "";
            try
            {
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                myConnection.Open();
                // MAX without GROUP BY returns exactly one row, even when the table is empty; the
                // value is then DBNull. For example, stored PROGR values 3 and 7 give "7", and an
                // empty table gives "".
                SqlCeCommand sqlcmd = new SqlCeCommand("SELECT MAX(PROGR) FROM MV2JFSPE", myConnection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                da.SelectCommand = sqlcmd;
                da.Fill(ds_MAX, "MAX");

                DataTable dataTable = ds_MAX.Tables["MAX"];
                if (dataTable.Rows.Count != 0)
                {
                    //se esiste almeno una riga allora estraggo il codice dello scarico
                    object[] values = dataTable.Rows[dataTable.Rows.Count - 1].ItemArray;
                    // DBNull.ToString() returns an empty string. The empty-table case therefore
                    // falls through to the same "" as a failure.
                    progr = values[0].ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            return progr;
        }

        /// <summary>
        /// Same as the parameterless overload, but limited to rows whose SN equals codSpecie. A
        /// species with no rows yields "" from the DBNull produced by MAX.
        /// </summary>
        public string selectProgrMax(string codSpecie)
        {
            DataSet ds_MAX = new DataSet();
            string progr = "";
            try
            {
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                myConnection.Open();
                SqlCeCommand sqlcmd = new SqlCeCommand("SELECT MAX(PROGR) FROM MV2JFSPE WHERE (SN = @SN)", myConnection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                sqlcmd.Parameters.AddWithValue("@SN", codSpecie);
                da.SelectCommand = sqlcmd;
                da.Fill(ds_MAX, "MAX");

                DataTable dataTable = ds_MAX.Tables["MAX"];
                if (dataTable.Rows.Count != 0)
                {
                    //se esiste almeno una riga allora estraggo il codice dello scarico
                    object[] values = dataTable.Rows[dataTable.Rows.Count - 1].ItemArray;
                    progr = values[0].ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            return progr;
        }

        /// <summary>
        /// Removes MV2JFSPE rows matching the PROGR, SN and flag triple, through the DELETE
        /// resource entry. flagSottotaglia arrives here as text rather than a bool. The caller must
        /// pass "1" or "0", the same text that insert and update write.
        /// </summary>
        public void delete(string progr, string sn, string flagSottotaglia)
        {
            try
            {
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();

                String sqlDel = sql.getSqlString(Resources.T_MV2JFSPE.DELETE);
                SqlCeCommand sqlcmd = new SqlCeCommand(sqlDel, myConnection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                myConnection.Open();
                sqlcmd.Parameters.AddWithValue("@PROGR", progr);
                sqlcmd.Parameters.AddWithValue("@SN", sn);
                sqlcmd.Parameters.AddWithValue("@FLAG_SOTTOTAGLIA", flagSottotaglia);
                // The number of affected rows is not checked, so a triple that matches nothing
                // completes silently.
                sqlcmd.ExecuteNonQuery();
                myConnection.Close();

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Deletes a single MV2JFSPESENS row. Both ID and PROGR must match, so an ID stored under a
        /// different PROGR is left in place.
        /// </summary>
        public void deleteSensibile(string ID, string progr)
        {
            try
            {
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();

                String sqlDel = "DELETE FROM MV2JFSPESENS WHERE (PROGR = @PROGR) AND (ID = @ID)";

                SqlCeCommand sqlcmd = new SqlCeCommand(sqlDel, myConnection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                myConnection.Open();
                sqlcmd.Parameters.AddWithValue("@PROGR", progr);
                sqlcmd.Parameters.AddWithValue("@ID", ID);

                sqlcmd.ExecuteNonQuery();
                myConnection.Close();

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }
        /// <summary>
        /// Removes every MV2JFSPESENS row for one PROGR. Unlike the single-row deletes, a failure
        /// is rethrown as a new Exception that carries only the original message text. The caller
        /// has to stop or handle it.
        /// </summary>
        public void deleteTutteSensibili(string progr)
        {

            try
            {
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();

                String sqlDel = "DELETE FROM  MV2JFSPESENS WHERE (PROGR = @PROGR) ";

                SqlCeCommand sqlcmd = new SqlCeCommand(sqlDel, myConnection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                sqlcmd.Parameters.AddWithValue("@PROGR", progr);
                myConnection.Open();
                sqlcmd.ExecuteNonQuery();
                myConnection.Close();

            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante l'eliminazione delle specie pescate. Impossibile proseguire. Err: " + ex.Message + " ");
            }
        }
        /// <summary>
        /// Removes every MV2JFSPE row for one PROGR through the inline statement in sqlDel2.
        /// Failures are rethrown with the same wording and handling as deleteTutteSensibili.
        /// </summary>
        public void deleteTutteSpecie(string progr)
        {
            try
            {
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();

                String sqlDel = sql.getSqlString(Resources.T_MV2JFSPE.DELETE);
                String sqlDel2 = "DELETE FROM  MV2JFSPE WHERE (PROGR = @PROGR) ";

                SqlCeCommand sqlcmd = new SqlCeCommand(sqlDel2, myConnection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                sqlcmd.Parameters.AddWithValue("@PROGR", progr);
                myConnection.Open();
                sqlcmd.ExecuteNonQuery();
                myConnection.Close();

            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante l'eliminazione delle specie pescate. Impossibile proseguire. Err: " + ex.Message + " ");
            }
        }

        /// <summary>
        /// Inserts one MV2JFSPE row through the INSERT resource entry. Each optional value is bound
        /// either as DBNull or as the caller's value, converted where shown. The bool flag becomes
        /// the text "1" or "0", matching what speciePresente and the group query's CASE compare
        /// against. Any failure is shown in a message box and nothing is returned, so the caller
        /// cannot tell from the result whether the row was written.
        /// </summary>
        public void insert(
            string IR, string PROGR, string SN, string WT, string NF, string WL, string FL, string NQ, string NB, string GE, string MM,
            bool flagSottotaglia, string ZONA_FAO, string AREA_GSA, string WT_TL, string NF_TL
        )
        {


            try
            {
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();

                String sqlDel = sql.getSqlString(Resources.T_MV2JFSPE.INSERT);
                SqlCeCommand sqlcmd = new SqlCeCommand(sqlDel, myConnection);

                sqlcmd.Parameters.AddWithValue("@IR", IR);
                sqlcmd.Parameters.AddWithValue("@SN", SN);

                // For WT, NF and WL, both null and "" become DBNull. Otherwise WT is passed
                // through Utility.ConverteToDecimal, while NF and WL are bound as the raw string.
                if (WT == null || WT.Equals(""))
                    sqlcmd.Parameters.Add("@WT", SqlDbType.Int).Value = System.DBNull.Value;
                else
                    sqlcmd.Parameters.AddWithValue("@WT", Utility.ConverteToDecimal(WT));

                if (NF == null || NF.Equals(""))
                    sqlcmd.Parameters.Add("@NF", SqlDbType.Int).Value = System.DBNull.Value;
                else
                    sqlcmd.Parameters.AddWithValue("@NF", NF);

                if (WL == null || WL.Equals(""))
                    sqlcmd.Parameters.Add("@WL", SqlDbType.Int).Value = System.DBNull.Value;
                else
                    sqlcmd.Parameters.AddWithValue("@WL", WL);

                // From here to MM, only null maps to DBNull. An empty string is bound as given;
                // for NQ it is handed to ConverteToDecimal.
                if (FL == null)
                    sqlcmd.Parameters.Add("@FL", SqlDbType.Int).Value = System.DBNull.Value;
                else
                    sqlcmd.Parameters.AddWithValue("@FL", FL);

                if (NQ == null)
                    sqlcmd.Parameters.Add("@NQ", SqlDbType.Int).Value = System.DBNull.Value;
                else
                    sqlcmd.Parameters.AddWithValue("@NQ", Utility.ConverteToDecimal(NQ));

                if (NB == null)
                    sqlcmd.Parameters.Add("@NB", SqlDbType.Int).Value = System.DBNull.Value;
                else
                    sqlcmd.Parameters.AddWithValue("@NB", NB);

                if (GE == null)
                    sqlcmd.Parameters.Add("@GE", SqlDbType.Int).Value = System.DBNull.Value;
                else
                    sqlcmd.Parameters.AddWithValue("@GE", GE);

                if (MM == null)
                    sqlcmd.Parameters.Add("@MM", SqlDbType.Int).Value = System.DBNull.Value;
                else
                    sqlcmd.Parameters.AddWithValue("@MM", MM);

                // The flag is stored as text, so any lookup by flag must compare against "1" or
                // "0" and not against a number.
                sqlcmd.Parameters.AddWithValue("@FLAG_SOTTOTAGLIA", flagSottotaglia ? "1" : "0");
                // Same 32-bit limit on PROGR as in the other write methods. A larger or
                // non-numeric value is reported and nothing is inserted.
                sqlcmd.Parameters.AddWithValue("@PROGR", SqlDbType.Int).Value = Convert.ToInt32(PROGR);
                // A null or empty ZONA_FAO or AREA_GSA is stored as DBNull. Any other value is
                // bound as the string it arrived as.
                if (string.IsNullOrEmpty(ZONA_FAO))
                    sqlcmd.Parameters.Add("@ZONA_FAO", SqlDbType.Int).Value = System.DBNull.Value;
                else
                    sqlcmd.Parameters.AddWithValue("@ZONA_FAO", ZONA_FAO);
                if (string.IsNullOrEmpty(AREA_GSA))
                    sqlcmd.Parameters.Add("@AREA_GSA", SqlDbType.Int).Value = System.DBNull.Value;
                else
                    sqlcmd.Parameters.AddWithValue("@AREA_GSA", AREA_GSA);



                // WT_TL follows the same rule as WT: null or "" gives DBNull, anything else goes
                // through ConverteToDecimal.
                if (WT_TL == null || WT_TL.Equals(""))
                    sqlcmd.Parameters.Add("@WT_TL", SqlDbType.Float).Value = System.DBNull.Value;
                else
                    sqlcmd.Parameters.AddWithValue("@WT_TL", Utility.ConverteToDecimal(WT_TL));

                if (string.IsNullOrEmpty(NF_TL))
                    sqlcmd.Parameters.Add("@NF_TL", SqlDbType.Int).Value = System.DBNull.Value;
                else
                    sqlcmd.Parameters.AddWithValue("@NF_TL", NF_TL);

                // The connection is opened only after every parameter is built. A conversion error
                // in PROGR, WT, NQ or WT_TL therefore throws before the database is touched.
                myConnection.Open();
                sqlcmd.ExecuteNonQuery();
                myConnection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }
        /// <summary>
        /// Inserts one MV2JFSPESENS row from an inline statement. Only PESO, NUMERO, LUNGHEZZA,
        /// ZONA_FAO and AREA_GSA can become DBNull. The other values are bound as given. Errors,
        /// including a null TARGHETTA_CODE, are shown in a message box and not thrown.
        /// </summary>
        public void insertSensibile(string IR,
                                    string PROGR,
                                    string SN,
                                    string PESO,
                                    string NUMERO,
                                    string LUNGHEZZA,
                                    string STATO,
                                    string TARGHETTA,
                                    string TARGHETTA_CODE,
                                    string ZONA_FAO,
                                    string AREA_GSA,
                                    string TRAPLINE,
                                    string AZIONE
          )
        {


            try
            {
                // restituisceMessaggioSensibili joins fields with ";". Turning semicolons in the
                // code into spaces keeps one TARGHETTA_CODE value from reading as several fields.
                // A null TARGHETTA_CODE throws here, before any connection exists.
                TARGHETTA_CODE = TARGHETTA_CODE.Replace(";", " ");
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();

                String sqlDel = @"INSERT INTO [MV2JFSPESENS]
           ([IR]
           ,[PROGR]
           ,[SN]
           ,[PESO]
           ,[NUMERO]
           ,[LUNGHEZZA]
           ,[STATO]
           ,[TARGHETTA]
           ,[TARGHETTA_CODE]
           ,[ZONA_FAO]
           ,[AREA_GSA]
           ,[TRAPLINE]
           ,[AZIONE])
     VALUES
           (@IR,
            @PROGR,
            @SN,
            @PESO,
            @NUMERO,
            @LUNGHEZZA,
            @STATO,
            @TARGHETTA,
            @TARGHETTA_CODE,
            @ZONA_FAO,
            @AREA_GSA,
            @TRAPLINE,
            @AZIONE);";


                SqlCeCommand sqlcmd = new SqlCeCommand(sqlDel, myConnection);


                sqlcmd.Parameters.AddWithValue("@IR", IR);
                sqlcmd.Parameters.AddWithValue("@SN", SN);
                // PROGR must parse as a 32-bit integer. Anything else throws,
                // and the error is shown in a message box, so no row is written.
                sqlcmd.Parameters.AddWithValue("@PROGR", SqlDbType.Int).Value = Convert.ToInt32(PROGR);

                // PESO, NUMERO and LUNGHEZZA are bound as the raw strings when present. They are
                // not parsed here, unlike in updateSensibile, which converts them with
                // Convert.ToInt32 first.
                if (PESO == null || PESO.Equals(""))
                    sqlcmd.Parameters.Add("@PESO", SqlDbType.Int).Value = System.DBNull.Value;
                else
                    sqlcmd.Parameters.AddWithValue("@PESO", PESO);

                if (NUMERO == null || NUMERO.Equals(""))
                    sqlcmd.Parameters.Add("@NUMERO", SqlDbType.Int).Value = System.DBNull.Value;
                else
                    sqlcmd.Parameters.AddWithValue("@NUMERO", NUMERO);

                if (LUNGHEZZA == null || LUNGHEZZA.Equals(""))
                    sqlcmd.Parameters.Add("@LUNGHEZZA", SqlDbType.Int).Value = System.DBNull.Value;
                else
                    sqlcmd.Parameters.AddWithValue("@LUNGHEZZA", LUNGHEZZA);


                // STATO, AZIONE, TARGHETTA and TRAPLINE have no empty-to-null rule. They are bound
                // exactly as received.
                sqlcmd.Parameters.AddWithValue("@STATO", STATO);
                sqlcmd.Parameters.AddWithValue("@AZIONE", AZIONE);
                sqlcmd.Parameters.AddWithValue("@TARGHETTA", TARGHETTA);
                sqlcmd.Parameters.AddWithValue("@TARGHETTA_CODE", TARGHETTA_CODE);
                if (string.IsNullOrEmpty(ZONA_FAO))
                    sqlcmd.Parameters.Add("@ZONA_FAO", SqlDbType.Int).Value = System.DBNull.Value;
                else
                    sqlcmd.Parameters.AddWithValue("@ZONA_FAO", ZONA_FAO);
                if (string.IsNullOrEmpty(AREA_GSA))
                    sqlcmd.Parameters.Add("@AREA_GSA", SqlDbType.Int).Value = System.DBNull.Value;
                else
                    sqlcmd.Parameters.AddWithValue("@AREA_GSA", AREA_GSA);
                sqlcmd.Parameters.AddWithValue("@TRAPLINE", TRAPLINE);

                myConnection.Open();
                sqlcmd.ExecuteNonQuery();
                myConnection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }
        /// <summary>
        /// Updates the MV2JFSPESENS row picked by PROGR and ID. Here the connection and command sit
        /// in using blocks, so they are disposed even when an exception escapes. Exceptions are
        /// sorted by type so the message box shows a prefix naming the kind of failure.
        /// </summary>
        public void updateSensibile(string ID,
                                    string PROGR,
                                    string SN,
                                    string PESO,
                                    string NUMERO,
                                    string LUNGHEZZA,
                                    string STATO,
                                    string TARGHETTA,
                                    string TARGHETTA_CODE,
                                    string ZONA_FAO,
                                    string AREA_GSA,
                                    string TRAPLINE,
                                    string AZIONE
            )
        {
            try
            {
                // This is the same semicolon replacement as in insertSensibile, so both paths
                // store TARGHETTA_CODE in the same form.
                TARGHETTA_CODE = TARGHETTA_CODE.Replace(";", " ");
                using (SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr))
                {
                    // Every listed column is overwritten on each call, so the caller must pass the
                    // full set of current values, not only the changed ones. A PROGR and ID pair
                    // that matches nothing changes no row and raises no error.
                    string sqlUpdate = @"
                UPDATE [MV2JFSPESENS] 
                SET [SN] = @SN, [PESO] = @PESO,
                    [NUMERO] = @NUMERO,
                    [LUNGHEZZA] = @LUNGHEZZA,
                    [STATO] = @STATO,
                    [TARGHETTA] = @TARGHETTA,
                    [TARGHETTA_CODE] = @TARGHETTA_CODE,
                    [AREA_GSA] = @AREA_GSA,
                    [ZONA_FAO] = @ZONA_FAO,
                    [TRAPLINE] = @TRAPLINE,
                    [AZIONE] = @AZIONE
                WHERE [PROGR] = @PROGR 
                  AND [ID] = @ID";

                    using (SqlCeCommand sqlcmd = new SqlCeCommand(sqlUpdate, myConnection))
                    {
                        // Impostare sempre un valore per ID, SN, PROGR, STATO, TARGHETTA, TARGHETTA_CODE
                        sqlcmd.Parameters.Add("@ID", SqlDbType.NVarChar).Value = ID;
                        sqlcmd.Parameters.Add("@SN", SqlDbType.NVarChar).Value = SN;
                        // Here PROGR is parsed as a 32-bit integer, as on insert.
                        sqlcmd.Parameters.Add("@PROGR", SqlDbType.Int).Value = Convert.ToInt32(PROGR);
                        sqlcmd.Parameters.Add("@STATO", SqlDbType.NVarChar).Value = STATO;
                        sqlcmd.Parameters.Add("@TARGHETTA", SqlDbType.NVarChar).Value = TARGHETTA;
                        sqlcmd.Parameters.Add("@TARGHETTA_CODE", SqlDbType.NVarChar).Value = TARGHETTA_CODE;
                        sqlcmd.Parameters.Add("@AZIONE", SqlDbType.NVarChar).Value = AZIONE;

                        // Impostare NULL per i campi che possono essere vuoti
                        if (string.IsNullOrEmpty(PESO))
                            sqlcmd.Parameters.Add("@PESO", SqlDbType.Int).Value = System.DBNull.Value;
                        else
                            sqlcmd.Parameters.Add("@PESO", SqlDbType.Int).Value = Convert.ToInt32(PESO);

                        if (string.IsNullOrEmpty(NUMERO))
                            sqlcmd.Parameters.Add("@NUMERO", SqlDbType.Int).Value = System.DBNull.Value;
                        else
                            sqlcmd.Parameters.Add("@NUMERO", SqlDbType.Int).Value = Convert.ToInt32(NUMERO);

                        if (string.IsNullOrEmpty(LUNGHEZZA))
                            sqlcmd.Parameters.Add("@LUNGHEZZA", SqlDbType.Int).Value = System.DBNull.Value;
                        else
                            sqlcmd.Parameters.Add("@LUNGHEZZA", SqlDbType.Int).Value = Convert.ToInt32(LUNGHEZZA);


                        // ZONA_FAO and AREA_GSA follow the same null-or-empty rule as on insert.
                        if (string.IsNullOrEmpty(ZONA_FAO))
                            sqlcmd.Parameters.Add("@ZONA_FAO", SqlDbType.Int).Value = System.DBNull.Value;
                        else
                            sqlcmd.Parameters.AddWithValue("@ZONA_FAO", ZONA_FAO);

                        if (string.IsNullOrEmpty(AREA_GSA))
                            sqlcmd.Parameters.Add("@AREA_GSA", SqlDbType.Int).Value = System.DBNull.Value;
                        else
                            sqlcmd.Parameters.AddWithValue("@AREA_GSA", AREA_GSA);

                        sqlcmd.Parameters.Add("@TRAPLINE", SqlDbType.NVarChar).Value = TRAPLINE;

                        // Open comes last, so every conversion above has already succeeded by the
                        // time the statement runs.
                        myConnection.Open();
                        int rowsAffected = sqlcmd.ExecuteNonQuery();
                    }
                }
            }
            catch (FormatException ex)
            {
                // This catch handles strings that are not numbers, such as "abc" in PESO or PROGR.
                MessageBoxEx.Show("Errore di conversione dei dati: " + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            catch (SqlCeException ex)
            {
                // This catch handles errors raised by the database engine while the UPDATE runs or
                // the connection opens.
                MessageBoxEx.Show("Errore database: " + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            catch (Exception ex)
            {
                // This catch handles everything else. That includes an OverflowException from a
                // number outside the Int32 range, such as "99999999999" in NUMERO, and a
                // NullReferenceException from a null TARGHETTA_CODE.
                MessageBoxEx.Show("Errore generico: " + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Updates MV2JFSPE through the UPDATE resource entry, binding SN, WT, the flag, PROGR, the
        /// zone values, NF, WT_TL and NF_TL. As in insert, errors appear only in a message box.
        /// </summary>
        public void update(string PROGR, string SN, string WT,
              bool flagSottotaglia, string ZONA_FAO, string AREA_GSA, string NF,
              string WT_TL, string NF_TL
        )
        {

            try
            {
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                sqlString sql = new sqlString();

                String sqlDel = sql.getSqlString(Resources.T_MV2JFSPE.UPDATE);
                SqlCeCommand sqlcmd = new SqlCeCommand(sqlDel, myConnection);

                sqlcmd.Parameters.AddWithValue("@SN", SN);
                // Unlike insert, WT has no null-or-empty branch. It always goes through
                // ConverteToDecimal, so whatever that method does with "" or null decides the
                // outcome.
                sqlcmd.Parameters.AddWithValue("@WT", Utility.ConverteToDecimal(WT));
                sqlcmd.Parameters.AddWithValue("@FLAG_SOTTOTAGLIA", flagSottotaglia ? "1" : "0");
                // Same 32-bit limit on PROGR as on insert.
                sqlcmd.Parameters.AddWithValue("@PROGR", SqlDbType.Int).Value = Convert.ToInt32(PROGR);
                if (string.IsNullOrEmpty(ZONA_FAO))
                    sqlcmd.Parameters.Add("@ZONA_FAO", SqlDbType.Int).Value = System.DBNull.Value;
                else
                    sqlcmd.Parameters.AddWithValue("@ZONA_FAO", ZONA_FAO);

                if (string.IsNullOrEmpty(AREA_GSA))
                    sqlcmd.Parameters.Add("@AREA_GSA", SqlDbType.Int).Value = System.DBNull.Value;
                else
                    sqlcmd.Parameters.AddWithValue("@AREA_GSA", AREA_GSA);

                // NF, WT_TL and NF_TL map null or "" to DBNull. A non-empty WT_TL is converted
                // like WT, while NF and NF_TL are bound as text.
                if (string.IsNullOrEmpty(NF))
                    sqlcmd.Parameters.Add("@NF", SqlDbType.Int).Value = System.DBNull.Value;
                else
                    sqlcmd.Parameters.AddWithValue("@NF", NF);


                if (WT_TL == null || WT_TL.Equals(""))
                    sqlcmd.Parameters.Add("@WT_TL", SqlDbType.Float).Value = System.DBNull.Value;
                else
                    sqlcmd.Parameters.AddWithValue("@WT_TL", Utility.ConverteToDecimal(WT_TL));

                if (string.IsNullOrEmpty(NF_TL))
                    sqlcmd.Parameters.Add("@NF_TL", SqlDbType.Int).Value = System.DBNull.Value;
                else
                    sqlcmd.Parameters.AddWithValue("@NF_TL", NF_TL);



                myConnection.Open();
                sqlcmd.ExecuteNonQuery();
                myConnection.Close();

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }


        /// <summary>
        /// Reports whether MV2JFSPE already has a row for this SN and PROGR with the given flag.
        /// The check is made per flag value, so a species stored with "0" does not count as present
        /// when asked with true. On error it shows the message and returns false.
        /// </summary>
        public bool speciePresente(string codSpecie, string progr, bool flagSottotaglia)
        {
            DataSet ds_codSpecie = new DataSet();
            try
            {
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);
                myConnection.Open();
                SqlCeCommand sqlcmd = new SqlCeCommand("SELECT SN FROM  MV2JFSPE WHERE (SN = @SN) AND (PROGR = @PROGR) AND (FLAG_SOTTOTAGLIA = @FLAG_SOTTOTAGLIA)", myConnection);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                sqlcmd.Parameters.AddWithValue("@SN", codSpecie);
                sqlcmd.Parameters.AddWithValue("@PROGR", progr);
                sqlcmd.Parameters.AddWithValue("@FLAG_SOTTOTAGLIA", flagSottotaglia ? "1" : "0");
                da.SelectCommand = sqlcmd;
                // Only the presence of rows matters. The SN values that come back are not read.
                da.Fill(ds_codSpecie, "CODICEPRESENTE");

                DataTable dataTable = ds_codSpecie.Tables["CODICEPRESENTE"];
                // The connection is closed before the early return. On success it is therefore
                // never left open, whichever result is returned.
                myConnection.Close();
                if (dataTable.Rows.Count != 0)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            return false;
        }

        /// <summary>
        /// Splits a dotted zone string into exactly six parts for the message fields. Missing parts
        /// are padded with "" and extra parts are dropped. For example, "A.B.C" gives A, B, C, "",
        /// "", "", and "1.2.3.4.5.6.7" loses the 7.
        /// </summary>
        private List<string> splitZonaFao(string zonaFao)
        {
            List<string> splitted = new List<string>();
            string[] splittedString = zonaFao.Split('.');

            // The loop always adds one entry per pass, so the list always has six entries. Callers
            // can read ElementAt(0) to ElementAt(5) without checking the count.
            for (int i = 0; i < 6; i++)
            {
                if (splittedString.Length >= (i + 1))
                {
                    splitted.Add(splittedString[i]);
                }
                else
                {
                    splitted.Add("");
                }
            }

            return splitted;
        }

        /// <summary>
        /// Builds one &lt;tag&gt;...&lt;/tag&gt; element per MV2JFSPE row of the given PROGR and
        /// concatenates them with no separator. Every field is followed by ";", so each element has
        /// 21 fields and ends with ";" just before its closing tag. With no rows it returns "". A
        /// read or formatting failure is logged and rethrown.
        /// </summary>
        public string restituisceMessaggio(string progr, string zonaFao, string tag)
        {
            string line = "";

            try
            {
                // Failures in selectSpeciePesca are rethrown, so they land in this method's catch
                // rather than producing an empty message.
                DataSet ds_specie_pescata = selectSpeciePesca(progr);
                string FAO, FAO1, FAO2, FAO3, FAO4, FAO5;
                // The else branch produces the same six empty strings that splitting "" would. The
                // check only saves the split.
                if (zonaFao != "")
                {
                    List<string> FAO_split = splitZonaFao(zonaFao);
                    FAO = FAO_split.ElementAt(0);
                    FAO1 = FAO_split.ElementAt(1);
                    FAO2 = FAO_split.ElementAt(2);
                    FAO3 = FAO_split.ElementAt(3);
                    FAO4 = FAO_split.ElementAt(4);
                    FAO5 = FAO_split.ElementAt(5);
                }
                else
                {
                    FAO = "";
                    FAO1 = "";
                    FAO2 = "";
                    FAO3 = "";
                    FAO4 = "";
                    FAO5 = "";
                }

                // This guards against both a DataSet without tables and a table with no rows,
                // returning "" in either case.
                if (ds_specie_pescata.Tables.Count != 0 && ds_specie_pescata.Tables[0].Rows.Count != 0)
                {

                    for (int i = 0; i < ds_specie_pescata.Tables[0].Rows.Count; i++)
                    {
                        // The tag name and the literal separators are added as they are. Only the
                        // field values, each with its trailing ";", pass through
                        // SostituisciCaratteriNonPermessiXml.
                        line += "<" + tag + ">";
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds_specie_pescata.Tables[0].Rows[i]["SN"].ToString() + ";");
                        // WT and NQ are formatted by ConverteDaObjectToStringaDecimal, while the
                        // other numeric columns use plain ToString. The two kinds can therefore
                        // differ in how they are written.
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.ConverteDaObjectToStringaDecimal(ds_specie_pescata.Tables[0].Rows[i]["WT"]) + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds_specie_pescata.Tables[0].Rows[i]["NF"].ToString() + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds_specie_pescata.Tables[0].Rows[i]["WL"].ToString() + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds_specie_pescata.Tables[0].Rows[i]["FL"].ToString() + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.ConverteDaObjectToStringaDecimal(ds_specie_pescata.Tables[0].Rows[i]["NQ"]) + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds_specie_pescata.Tables[0].Rows[i]["NB"].ToString() + ";");
                        // These two bare semicolons keep positions 8 and 9 as empty fields, so
                        // that GE lands in position 10.
                        line += ";";
                        line += ";";
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds_specie_pescata.Tables[0].Rows[i]["GE"].ToString() + ";");
                        // The fixed text EST fills position 11 in every row. The six zone parts
                        // then take positions 12 to 17.
                        line += "EST;";
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(FAO + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(FAO1 + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(FAO2 + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(FAO3 + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(FAO4 + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(FAO5 + ";");
                        // FLAG_SOTTOTAGLIA goes out as stored, "1" or "0". The empty field after
                        // it puts WT_TL in position 20 and NF_TL in position 21.
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds_specie_pescata.Tables[0].Rows[i]["FLAG_SOTTOTAGLIA"].ToString() + ";");
                        line += ";";
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.ConverteDaObjectToStringaDecimal(ds_specie_pescata.Tables[0].Rows[i]["WT_TL"]) + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds_specie_pescata.Tables[0].Rows[i]["NF_TL"].ToString() + ";");
                        line += "</" + tag + ">";
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
                throw ex;
            }

            return line;
        }

        /// <summary>
        /// Builds one tagged element per MV2JFSPESENS row of the PROGR. Each element has nine
        /// ";"-terminated fields: SN, STATO, NUMERO, PESO, LUNGHEZZA, TARGHETTA, TARGHETTA_CODE,
        /// TRAPLINE and AZIONE. The description columns from the joins are not used. Failures are
        /// logged and rethrown.
        /// </summary>
        public string restituisceMessaggioSensibili(string progr, string tag)
        {
            string line = "";

            try
            {
                // The query also returns ZONA_FAO, AREA_GSA and the joined names, but only the
                // codes listed below reach the text.
                DataSet ds_specie_pescata_sensibili = selectSpecieSensibili(progr);

                if (ds_specie_pescata_sensibili.Tables.Count != 0 && ds_specie_pescata_sensibili.Tables[0].Rows.Count != 0)
                {

                    for (int i = 0; i < ds_specie_pescata_sensibili.Tables[0].Rows.Count; i++)
                    {
                        line += "<" + tag + ">";
                        // NULL columns turn into empty fields through ToString, so a row missing
                        // PESO keeps its position with nothing between the semicolons.
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds_specie_pescata_sensibili.Tables[0].Rows[i]["SN"].ToString() + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds_specie_pescata_sensibili.Tables[0].Rows[i]["STATO"].ToString() + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds_specie_pescata_sensibili.Tables[0].Rows[i]["NUMERO"].ToString() + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds_specie_pescata_sensibili.Tables[0].Rows[i]["PESO"].ToString() + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds_specie_pescata_sensibili.Tables[0].Rows[i]["LUNGHEZZA"].ToString() + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds_specie_pescata_sensibili.Tables[0].Rows[i]["TARGHETTA"].ToString() + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds_specie_pescata_sensibili.Tables[0].Rows[i]["TARGHETTA_CODE"].ToString() + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds_specie_pescata_sensibili.Tables[0].Rows[i]["TRAPLINE"].ToString() + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds_specie_pescata_sensibili.Tables[0].Rows[i]["AZIONE"].ToString() + ";");

                        line += "</" + tag + ">";
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
                throw ex;
            }

            return line;
        }

        /// <summary>
        /// Builds the same element layout as restituisceMessaggio for the grouped rows of several
        /// PROGR values, from selectSpeciePescaGroup. Position 19 holds the row's AREA_GSA, and
        /// there are no WT_TL or NF_TL fields, so each element has 19 fields. progr uses the
        /// comma-separated form that selectSpeciePescaGroup expects.
        /// </summary>
        public string restituisceMessaggioGroup(string progr, string zonaFao, string tag, string gsa)
        {
            string line = "";

            try
            {

                // The arguments are passed as progr, gsa, zonaFao to match that method's
                // progrValues, gsa, fao order. Swapping the last two would change which value is
                // bound to each zone parameter.
                DataSet ds_specie_pescata = selectSpeciePescaGroup(progr, gsa, zonaFao);
                string FAO, FAO1, FAO2, FAO3, FAO4, FAO5;
                if (zonaFao != "")
                {
                    List<string> FAO_split = splitZonaFao(zonaFao);
                    FAO = FAO_split.ElementAt(0);
                    FAO1 = FAO_split.ElementAt(1);
                    FAO2 = FAO_split.ElementAt(2);
                    FAO3 = FAO_split.ElementAt(3);
                    FAO4 = FAO_split.ElementAt(4);
                    FAO5 = FAO_split.ElementAt(5);
                }
                else
                {
                    FAO = "";
                    FAO1 = "";
                    FAO2 = "";
                    FAO3 = "";
                    FAO4 = "";
                    FAO5 = "";

                }

                // As in restituisceMessaggio, an empty result yields "". Each grouped row becomes
                // one element, so the number of elements can be smaller than the number of stored
                // rows.
                if (ds_specie_pescata.Tables.Count != 0 && ds_specie_pescata.Tables[0].Rows.Count != 0)
                {

                    for (int i = 0; i < ds_specie_pescata.Tables[0].Rows.Count; i++)
                    {
                        line += "<" + tag + ">";
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds_specie_pescata.Tables[0].Rows[i]["SN"].ToString() + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.ConverteDaObjectToStringaDecimal(ds_specie_pescata.Tables[0].Rows[i]["WT"]) + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds_specie_pescata.Tables[0].Rows[i]["NF"].ToString() + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds_specie_pescata.Tables[0].Rows[i]["WL"].ToString() + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds_specie_pescata.Tables[0].Rows[i]["FL"].ToString() + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.ConverteDaObjectToStringaDecimal(ds_specie_pescata.Tables[0].Rows[i]["NQ"]) + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds_specie_pescata.Tables[0].Rows[i]["NB"].ToString() + ";");
                        line += ";";
                        line += ";";
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds_specie_pescata.Tables[0].Rows[i]["GE"].ToString() + ";");
                        line += "EST;";
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(FAO + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(FAO1 + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(FAO2 + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(FAO3 + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(FAO4 + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(FAO5 + ";");
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds_specie_pescata.Tables[0].Rows[i]["FLAG_SOTTOTAGLIA"].ToString() + ";");
                        // Here the GSA value comes from the row itself rather than from the gsa
                        // argument. Grouped rows with different AREA_GSA therefore produce
                        // separate elements, each carrying its own value.
                        line += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds_specie_pescata.Tables[0].Rows[i]["AREA_GSA"].ToString() + ";");
                        line += "</" + tag + ">";
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
                throw ex;
            }

            return line;
        }
    }
}
