/*
 * Reads, writes and deletes rows of the MV2JPSPE table in a SQL Server Compact database, keyed by
 * a PROGR value, and turns the stored rows for one PROGR into text made of <CB> blocks. Each
 * method that touches the database opens its own connection from App.GB.connstr, and the class
 * keeps no fields, so no state passes between calls. The three-argument insert asks Utility for
 * the species totals to store and hands each row either to insertSpecie or to the wide insert,
 * which forwards to inserisci. restituisceMessaggio reads back through selectSpecieNotifica, so
 * rows for a PROGR must be written before its text is built. The read methods log and rethrow
 * errors, insertSpecie, both inserts, delete and inserisci show them in a message box and return
 * normally, and updateQuantita lets them propagate.
 */
using elneTo.businessLayer;
using elneTo.core;
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;

namespace elneTo.dataLayer
{
    class DL_MV2JPSPE
    {
    


        public DataSet selectSpecieNotifica(string progr)
        {
            var dataSet = new DataSet();
            try
            {
                var sqlConnection = new SqlCeConnection(App.GB.connstr);

                var sStr = new sqlString();
                var stringheSql = sStr.getSqlString(Resources.T_MV2JPSPE.SELECT);

                var cmd = new SqlCeCommand(stringheSql, sqlConnection);

                var da = new SqlCeDataAdapter();
                sqlConnection.Open();
                cmd.Parameters.AddWithValue("@PROGR", progr);

                da.SelectCommand = cmd;
                // Fill puts the rows in a table named MV2JPSPE, which restituisceMessaggio then
                // reads back as Tables[0].
                da.Fill(dataSet, "MV2JPSPE");
                sqlConnection.Close();

            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error);
                throw ex;

            }

            return dataSet;
        }


        /// <summary>
        /// Does the same read as selectSpecieNotifica, but its SQL is written inline. It joins
        /// MV2JSPEC on SN = CODE to add the NAME column and keeps only rows whose SN is 'BFT'.
        /// Because the join is a left outer join, a row with no matching MV2JSPEC code is still
        /// returned, and its NAME is null.
        /// </summary>
        public DataSet selectSpecieNotificaSoloTonno(string progr)
        {
            var dataSet = new DataSet();
            try
            {
                var sqlConnection = new SqlCeConnection(App.GB.connstr);

                var sStr = new sqlString();
                var stringheSql = "SELECT SN, WT, NF, WL, FL, NQ, NB, GE, MM, MV2JSPEC.NAME, PROGR, S6, S8, FLAG_SOTTOTAGLIA FROM MV2JPSPE LEFT OUTER JOIN MV2JSPEC ON MV2JPSPE.SN = MV2JSPEC.CODE WHERE (PROGR = @PROGR) AND SN = 'BFT'";

                var cmd = new SqlCeCommand(stringheSql, sqlConnection);

                var da = new SqlCeDataAdapter();
                sqlConnection.Open();
                cmd.Parameters.AddWithValue("@PROGR", progr);

                da.SelectCommand = cmd;
                da.Fill(dataSet, "MV2JPSPE");
                sqlConnection.Close();

            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error);
                throw ex;

            }

            return dataSet;
        }



        /// <summary>
        /// Writes one row that carries only IR, SN, WT, PROGR and FLAG_SOTTOTAGLIA, using the
        /// INSERT text from resources. The bulk insert uses it for species stored with their weight
        /// alone. Any failure is shown in a message box and swallowed, so the caller cannot tell
        /// whether the row was written.
        /// </summary>
        public void insertSpecie(string PROGR, string IR, string SN, string WT, string FLAG_SOTTOTAGLIA)
        {
            try
            {
                var sqlConnection = new SqlCeConnection(App.GB.connstr);

                var sStr = new sqlString();
                var stringheSql = sStr.getSqlString(Resources.T_MV2JPSPE.INSERT);

                var cmd = new SqlCeCommand(stringheSql, sqlConnection);
                cmd.Parameters.AddWithValue("@IR", IR);
                cmd.Parameters.AddWithValue("@SN", SN);
                // WT is bound as the result of Utility.ConverteToDecimal, not as the raw string.
                cmd.Parameters.AddWithValue("@WT", Utility.ConverteToDecimal(WT));
                // PROGR goes through Convert.ToInt32, so it must be a number in the Int32 range.
                // A value outside that range, or text that is not a number, throws. The catch
                // below turns that into a message box and no row is written.
                cmd.Parameters.AddWithValue("@PROGR", SqlDbType.Int).Value = Convert.ToInt32(PROGR);
                cmd.Parameters.AddWithValue("@FLAG_SOTTOTAGLIA", FLAG_SOTTOTAGLIA);
                sqlConnection.Open();
                cmd.ExecuteNonQuery();
                sqlConnection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }



        /// <summary>
        ///  Metodo che inserisce le specie disponibili nella tabella pesi.
        /// </summary>
        public void insert(string PROGR, string IR, string flagTonnoRosso)
        {
            // What gets stored depends on two things: whether the under-size query returns rows,
            // and whether flagTonnoRosso equals exactly "1". With rows and "1", full rows are
            // written, followed by weight-only rows for the other species. With rows and any other
            // flag, only SN, WT, GE and flag are written. With no rows and "1", only the
            // weight-only rows are written. With no rows and any other flag, nothing is written.
            try
            {
                DL_MV2JLSPE dl_mv2JLSPE = new DL_MV2JLSPE();

                //Verifico se ci sono specie sottotaglia disponibili perche' pescate
                DataSet dataSetSpecieSottoTaglia = Utility.specieDisponibiliSottoTaglia(flagTonnoRosso);

                //Verifico se sono presenti specie sottotaglia e non solo tonno rosso
                if (dataSetSpecieSottoTaglia.Tables[0].Rows.Count != 0)
                {
                    // Inserisco prima il tonno rosso quando ci sono altre specie sottotaglia perche' il metodo
                    // addattaNomeSpeciePerNotifica prende il tonno rosso per ultimo e cosi non dobbiamo fare il reverse
                    // dei risultati
                    if (flagTonnoRosso.Equals("1"))
                    {
                        // Each under-size row becomes a full row. The TOTALE columns fill WT, NF,
                        // NQ, NB, S6 and S8, WL and FL stay null, and MM is set to "EST". Values
                        // go through ToString, so a DBNull column arrives as an empty string
                        // rather than null, and inserisci binds it as a value instead of NULL.
                        for (int i = 0; i < dataSetSpecieSottoTaglia.Tables[0].Rows.Count; i++)
                        {


                            // The wide insert catches its own errors, so a row that fails only
                            // shows a message and the loop still moves on to the next row.
                            insert(PROGR, IR, dataSetSpecieSottoTaglia.Tables[0].Rows[i]["SN"].ToString(),
                dataSetSpecieSottoTaglia.Tables[0].Rows[i]["TOTALE"].ToString(),
                dataSetSpecieSottoTaglia.Tables[0].Rows[i]["TOTALENF"].ToString(), null, null,
               dataSetSpecieSottoTaglia.Tables[0].Rows[i]["TOTALENQ"].ToString(),
                dataSetSpecieSottoTaglia.Tables[0].Rows[i]["TOTALENB"].ToString(),
                dataSetSpecieSottoTaglia.Tables[0].Rows[i]["GE"].ToString(), "EST",
                 dataSetSpecieSottoTaglia.Tables[0].Rows[i]["TOTALES6"].ToString(),
                dataSetSpecieSottoTaglia.Tables[0].Rows[i]["TOTALES8"].ToString(), dataSetSpecieSottoTaglia.Tables[0].Rows[i]["FLAG_SOTTOTAGLIA"].ToString());

                        }

                        // Verifico se ci sono anche altre specie di tonno senza sotto taglia
                        var specieDispoPefaltreSpecieNotonnoRosso = Utility.specieDisponibiliAltreSpecieNoTonnoRosso();
                        //Controllo le specie trovate
                        if (specieDispoPefaltreSpecieNotonnoRosso.Tables[0].Rows.Count != 0)
                        {
                            //Inserisco solo la specie e il peso
                            for (int i = 0; i < specieDispoPefaltreSpecieNotonnoRosso.Tables[0].Rows.Count; i++)
                            {
                                // These are weight-only rows for the other species. insertSpecie
                                // also catches its own errors, so one failed row does not stop the
                                // loop.
                                insertSpecie(PROGR, IR, specieDispoPefaltreSpecieNotonnoRosso.Tables[0].Rows[i]["SN"].ToString(), specieDispoPefaltreSpecieNotonnoRosso.Tables[0].Rows[i]["TOTALE"].ToString(),
                                specieDispoPefaltreSpecieNotonnoRosso.Tables[0].Rows[i]["FLAG_SOTTOTAGLIA"].ToString());

                            }
                        }
                    }
                    else
                    {
                        // Without the flag, each row supplies only SN, TOTALE as WT, GE and
                        // FLAG_SOTTOTAGLIA. The explicit nulls make inserisci bind NULL for NF,
                        // WL, FL, NQ, NB, MM, S6 and S8.
                        for (int i = 0; i < dataSetSpecieSottoTaglia.Tables[0].Rows.Count; i++)
                        {

                            insert(PROGR, IR, dataSetSpecieSottoTaglia.Tables[0].Rows[i]["SN"].ToString(),
                dataSetSpecieSottoTaglia.Tables[0].Rows[i]["TOTALE"].ToString(), null, null, null,null,null,
                dataSetSpecieSottoTaglia.Tables[0].Rows[i]["GE"].ToString(), null,
                null, null, dataSetSpecieSottoTaglia.Tables[0].Rows[i]["FLAG_SOTTOTAGLIA"].ToString());

                        }


                    }

                }
                else
                {
                    //Controllo se e' stato pescato solo tonno rosso
                    if (flagTonnoRosso.Equals("1"))
                    {
                        //Verifico che ci sono altre specie di tonno senza sotto taglia

                        var specieDispoPefaltreSpecieNotonnoRosso = Utility.specieDisponibiliAltreSpecieNoTonnoRosso();
                        //Controllo le specie trovate
                        if (specieDispoPefaltreSpecieNotonnoRosso.Tables[0].Rows.Count != 0)
                        {
                            //Inserisco solo la specie e il peso

                            for (int i = 0; i < specieDispoPefaltreSpecieNotonnoRosso.Tables[0].Rows.Count; i++)
                            {
                                // This is the same weight-only insert as in the first branch,
                                // reached here when the under-size query found no rows.
                                insertSpecie(PROGR, IR, specieDispoPefaltreSpecieNotonnoRosso.Tables[0].Rows[i]["SN"].ToString(), specieDispoPefaltreSpecieNotonnoRosso.Tables[0].Rows[i]["TOTALE"].ToString(),
                                    specieDispoPefaltreSpecieNotonnoRosso.Tables[0].Rows[i]["FLAG_SOTTOTAGLIA"].ToString());
                            }
                        }
                    }

                }



            }



            catch (Exception ex)
            {
                // Only errors raised outside the per-row inserts reach this catch: a failing
                // Utility query, a DataSet with no table, a missing column name, or a null
                // flagTonnoRosso, on which Equals throws. Each row is committed by its own
                // command, so rows written before the error stay in the table.
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }

        public void delete(string progr)
        {
            try
            {
                var sqlConnection = new SqlCeConnection(App.GB.connstr);

                var sStr = new sqlString();
                var stringheSql = sStr.getSqlString(Resources.T_MV2JPSPE.DELETE);

                var sqlCommand = new SqlCeCommand(stringheSql, sqlConnection);

                var dataAdapter = new SqlCeDataAdapter();
                sqlConnection.Open();
                sqlCommand.Parameters.AddWithValue("@PROGR", progr);
                sqlCommand.ExecuteNonQuery();
                sqlConnection.Close();

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

            }
        }


        /// <summary>
        /// Builds one &lt;CB&gt;...&lt;/CB&gt; block for each row returned by selectSpecieNotifica
        /// and joins them in row order. If there are no rows, the result is an empty string. Each
        /// block holds SN, WT, NF, WL, FL, NQ, NB, S6, S8, GE, MM, then six empty fields, then
        /// FLAG_SOTTOTAGLIA, and every field ends with a semicolon, so every block contains 18
        /// semicolons.
        /// </summary>
        public string restituisceMessaggio(string progr)
        {
            string Messaggiototale = "";
            try
            {

                var dsSpecieNotifica = selectSpecieNotifica(progr);
                // Both checks guard the indexing below. With no table or no rows, the loop is
                // skipped and the empty starting string is returned.
                if (dsSpecieNotifica.Tables.Count != 0)
                {
                    if (dsSpecieNotifica.Tables[0].Rows.Count != 0)
                    {
                        for (int i = 0; i < dsSpecieNotifica.Tables[0].Rows.Count; i++)
                        {
                            Messaggiototale = Messaggiototale + "<CB>";
                            // Each value goes through SostituisciCaratteriNonPermessiXml together
                            // with its trailing semicolon before it is appended.
                            Messaggiototale = Messaggiototale + businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsSpecieNotifica.Tables[0].Rows[i]["SN"].ToString() + ";");
                            // WT and NQ are formatted by ConverteDaObjectToStringaDecimal rather
                            // than ToString, so they follow that helper's decimal formatting. The
                            // other fields use plain ToString, which gives an empty string for
                            // DBNull.
                            Messaggiototale = Messaggiototale + businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.ConverteDaObjectToStringaDecimal(dsSpecieNotifica.Tables[0].Rows[i]["WT"]) + ";");
                            Messaggiototale = Messaggiototale + businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsSpecieNotifica.Tables[0].Rows[i]["NF"].ToString() + ";");
                            Messaggiototale = Messaggiototale + businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsSpecieNotifica.Tables[0].Rows[i]["WL"].ToString() + ";");
                            Messaggiototale = Messaggiototale + businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsSpecieNotifica.Tables[0].Rows[i]["FL"].ToString() + ";");
                            Messaggiototale = Messaggiototale + businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.ConverteDaObjectToStringaDecimal(dsSpecieNotifica.Tables[0].Rows[i]["NQ"]) + ";");
                            Messaggiototale = Messaggiototale + businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsSpecieNotifica.Tables[0].Rows[i]["NB"].ToString() + ";");
                            // S6 and S8 are written before GE and MM, which differs from the
                            // column order of the INSERT in inserisci. Anything that parses this
                            // text must follow the order used here.
                            Messaggiototale = Messaggiototale + businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsSpecieNotifica.Tables[0].Rows[i]["S6"].ToString() + ";");
                            Messaggiototale = Messaggiototale + businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsSpecieNotifica.Tables[0].Rows[i]["S8"].ToString() + ";");
                            Messaggiototale = Messaggiototale + businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsSpecieNotifica.Tables[0].Rows[i]["GE"].ToString() + ";");
                            Messaggiototale = Messaggiototale + businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsSpecieNotifica.Tables[0].Rows[i]["MM"].ToString() + ";");
                            // These are the six empty fields between MM and FLAG_SOTTOTAGLIA.
                            // Together with MM's own separator, they put seven semicolons in a
                            // row.
                            Messaggiototale = Messaggiototale + ";;;;;;";
                            Messaggiototale = Messaggiototale + businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsSpecieNotifica.Tables[0].Rows[i]["FLAG_SOTTOTAGLIA"].ToString() + ";");

                            Messaggiototale = Messaggiototale + "</CB>";


                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the read or from formatting are logged and rethrown, so no partial
                // text is returned.
                Log.LogWrite(ex.Message, Log.logType.error);
                throw ex;

            }
            return Messaggiototale;
        }






        /// <summary>
        /// This is the public entry for writing one full row. It passes every argument unchanged to
        /// inserisci.
        /// </summary>
        public void insert(string PROGR, string IR, string SN, string WT, string NF, string WL, string FL, string NQ, string NB, string GE,
        string MM, string S6, string S8, string FLAG_SOTTOTAGLIA)
        {

            inserisci(PROGR, IR, SN, WT, NF, WL, FL, NQ, NB, GE, MM, S6, S8, FLAG_SOTTOTAGLIA);
        }



        /// <summary>
        /// Inserts one row that sets all fourteen columns, using inline SQL. A null argument for a
        /// nullable field is bound as a DBNull typed Int, so the column gets NULL. Any other value,
        /// including an empty string, is bound as given. Errors are shown in a message box and
        /// swallowed.
        /// </summary>
        private void inserisci(string PROGR, string IR, string SN, string WT, string NF, string WL, string FL, string NQ, string NB, string GE,
        string MM, string S6, string S8, string FLAG_SOTTOTAGLIA)
        {
            try
            {
                var sqlConnection = new SqlCeConnection(App.GB.connstr);

                string stringheSql = "INSERT INTO [MV2JPSPE] ([IR],[PROGR],[SN],[WT],[NF],[WL],[FL],[NQ],[NB],[GE],[MM],[S6],[S8],[FLAG_SOTTOTAGLIA])"
                    + " VALUES (@IR,@PROGR, @SN, @WT, @NF, @WL, @FL, @NQ, @NB, @GE, @MM, @S6, @S8, @FLAG_SOTTOTAGLIA);";

                var sqlCommand = new SqlCeCommand(stringheSql, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@IR", IR);
                sqlCommand.Parameters.AddWithValue("@SN", SN);
                // WT has no null branch and always goes through ConverteToDecimal, whatever the
                // caller passed.
                sqlCommand.Parameters.AddWithValue("@WT", Utility.ConverteToDecimal(WT));

                // The type is set explicitly here because DBNull gives AddWithValue no value type
                // to infer.
                if (NF == null) { sqlCommand.Parameters.Add("@NF", SqlDbType.Int).Value = DBNull.Value; } else sqlCommand.Parameters.AddWithValue("@NF", NF);
                if (WL == null) { sqlCommand.Parameters.Add("@WL", SqlDbType.Int).Value = DBNull.Value; } else sqlCommand.Parameters.AddWithValue("@WL", WL);
                if (FL == null) { sqlCommand.Parameters.Add("@FL", SqlDbType.Int).Value = DBNull.Value; } else sqlCommand.Parameters.AddWithValue("@FL", FL);
                // NQ is the one nullable field converted to decimal, as WT is. NF, WL, FL, NB, GE,
                // MM, S6 and S8 are bound as strings.
                if (NQ == null) { sqlCommand.Parameters.Add("@NQ", SqlDbType.Int).Value = DBNull.Value; } else sqlCommand.Parameters.AddWithValue("@NQ", Utility.ConverteToDecimal(NQ));
                if (NB == null) { sqlCommand.Parameters.Add("@NB", SqlDbType.Int).Value = DBNull.Value; } else sqlCommand.Parameters.AddWithValue("@NB", NB);
                if (GE == null) { sqlCommand.Parameters.Add("@GE", SqlDbType.Int).Value = DBNull.Value; } else sqlCommand.Parameters.AddWithValue("@GE", GE);
                if (MM == null) { sqlCommand.Parameters.Add("@MM", SqlDbType.Int).Value = DBNull.Value; } else sqlCommand.Parameters.AddWithValue("@MM", MM);
                if (S6 == null) { sqlCommand.Parameters.Add("@S6", SqlDbType.Int).Value = DBNull.Value; } else sqlCommand.Parameters.AddWithValue("@S6", S6);
                if (S8 == null) { sqlCommand.Parameters.Add("@S8", SqlDbType.Int).Value = DBNull.Value; } else sqlCommand.Parameters.AddWithValue("@S8", S8);
                // FLAG_SOTTOTAGLIA has no null branch, so a null flag is passed straight to
                // AddWithValue.
                sqlCommand.Parameters.AddWithValue("@FLAG_SOTTOTAGLIA", FLAG_SOTTOTAGLIA);
                // AddWithValue creates the parameter and the assignment then replaces its value
                // with the Int32 conversion. The same range rule as in insertSpecie applies.
                sqlCommand.Parameters.AddWithValue("@PROGR", SqlDbType.Int).Value = Convert.ToInt32(PROGR);


                sqlConnection.Open();
                sqlCommand.ExecuteNonQuery();
                sqlConnection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }




        /// <summary>
        /// Adds the given WT to the stored WT of rows that match IR, PROGR, SN and GE, and returns
        /// how many rows changed. For example, a stored WT of 10 with a converted WT of 2.5 becomes
        /// 12.5. A null GE binds NULL, and in SQL [GE]=NULL is never true, so such calls match no
        /// rows and return 0. There is no try/catch, so conversion and database errors reach the
        /// caller.
        /// </summary>
        private int updateQuantita(string PROGR, string IR, string SN, string GE, string WT)
        {

            var sqlConnection = new SqlCeConnection(App.GB.connstr);

            string stringheSql = "UPDATE [MV2JPSPE] SET [WT] = [WT]+@WT  WHERE [IR]=@IR and [PROGR]=@PROGR and [SN]=@SN and [GE]=@GE;";

            var sqlCommand = new SqlCeCommand(stringheSql, sqlConnection);
            sqlCommand.Parameters.AddWithValue("@IR", IR);
            sqlCommand.Parameters.AddWithValue("@PROGR", SqlDbType.Int).Value = Convert.ToInt32(PROGR);
            sqlCommand.Parameters.AddWithValue("@SN", SN);
            sqlCommand.Parameters.AddWithValue("@WT", Utility.ConverteToDecimal(WT));
            if (GE == null) { sqlCommand.Parameters.Add("@GE", SqlDbType.Int).Value = DBNull.Value; } else sqlCommand.Parameters.AddWithValue("@GE", GE);
            sqlConnection.Open();
            int risultato = sqlCommand.ExecuteNonQuery();
            sqlConnection.Close();
            return risultato;


        }



    }
}
