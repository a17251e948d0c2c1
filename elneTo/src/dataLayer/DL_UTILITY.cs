/*
 * Runs queries and writes against local SQL Server Compact databases. Each method that touches the
 * database opens its own connection from App.GB.connstr, or from App.GB.connstrFlussi for
 * FLUSSI_OUT, and closes it in finally. The read methods fill a DataSet, or return a bool or a
 * string. On an exception they show MessageBoxEx and fall back to an empty set, false or "N/A".
 * deleteRecordVecchi ties the reads and deletes together: it finds sends requested more than 365
 * days ago, then, for every declaration table, removes the rows linked to each send.
 * manageSpecieTonnoRosso counts the matching SN and PROGR rows to choose between the transactional
 * update and the insert.
 */
namespace elneTo.dataLayer
{
    using System;
    using System.Data;
    using System.Data.SqlServerCe;
    using System.Windows;

    /// <summary>
    /// Holds no fields, so calls share nothing but the databases and the App.GB values they read.
    /// </summary>
    class DL_UTILITY
    {

        /// <summary>
        /// Loads every row of MV2J_DI_ into a table named DICHIARAZIONI, whose TABELLA column tells
        /// deleteRecordVecchi which tables to purge. If the connection or query fails before Fill
        /// adds that table, the returned set has no tables, and the caller tests for that with
        /// Tables.Count.
        /// </summary>
        public DataSet selectListaDichiarazioni()
        {
            DataSet myDataSet = new DataSet();
            SqlCeConnection myConn = null;
            try
            {
                myConn = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand myCommand = new SqlCeCommand("SELECT * FROM MV2J_DI_", myConn);
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();

                myConn.Open();

                myDataAdapter.SelectCommand = myCommand;
                myDataAdapter.Fill(myDataSet, "DICHIARAZIONI");
            }
            catch (Exception ex)
            {
                // The error is shown and swallowed, not rethrown, so the caller gets whatever the
                // set holds at that point.
                MessageBoxEx.Show("Errore nel recupero della lista delle dichiarazioni. Impossibile proseguire\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            finally
            {
                if (myConn != null)
                {
                    myConn.Close();
                }
            }

            return myDataSet;

        }

        /// <summary>
        /// Reads from the database behind App.GB.connstrFlussi rather than App.GB.connstr, and
        /// returns ID_INVIO for each FLUSSI_OUT row old enough to purge, in a table named TODELETE.
        /// </summary>
        public DataSet selectInviiDaCancellare()
        {
            DataSet myDataSet = new DataSet();
            SqlCeConnection myConn = null;
            try
            {
                myConn = new SqlCeConnection(App.GB.connstrFlussi);
                // The inner select pairs each row with GETDATE() as SYSDATE. The outer filter adds
                // 365 days to DATA_RICHIESTA and keeps the row only if the result is still before
                // now. A request made 366 days ago is kept; one made 364 days ago is not.
                SqlCeCommand myCommand = new SqlCeCommand("SELECT INVII.ID_INVIO FROM  (SELECT GETDATE() AS SYSDATE, DATA_RICHIESTA, ID_INVIO     FROM FLUSSI_OUT AS OUT )AS INVII    WHERE DATEADD(dd,365,INVII.DATA_RICHIESTA)<INVII.SYSDATE", myConn);
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();

                myConn.Open();

                myDataAdapter.SelectCommand = myCommand;
                myDataAdapter.Fill(myDataSet, "TODELETE");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero della lista degli invii da cancellare. Impossibile proseguire\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            finally
            {
                if (myConn != null)
                {
                    myConn.Close();
                }
            }

            return myDataSet;
        }
        

        /// <summary>
        /// Returns the PROGR values of the given table whose COD_INVIO equals codInvio, in a table
        /// named PORGR. deleteRecordVecchi passes an ID_INVIO value here, so send ids are matched
        /// against COD_INVIO.
        /// </summary>
        public DataSet selectByCodinvio(string codInvio, string tabella)
        {
            DataSet myDataSet = new DataSet();
            SqlCeConnection myConn = null;
            try
            {
                myConn = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand myCommand = new SqlCeCommand(" select PROGR FROM " + tabella + " WHERE COD_INVIO=@COD_INVIO", myConn);
                myCommand.Parameters.AddWithValue("@COD_INVIO", codInvio);
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();

                myConn.Open();

                myDataAdapter.SelectCommand = myCommand;
                myDataAdapter.Fill(myDataSet, "PORGR");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero della lista dei progressivi. Impossibile proseguire\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            finally
            {
                if (myConn != null)
                {
                    myConn.Close();
                }
            }

            return myDataSet;

        }

        /// <summary>
        /// Deletes every row of the given table whose PROGR equals progr, however many match. A
        /// failure is shown and swallowed, so within deleteRecordVecchi the next delete in the
        /// chain still runs.
        /// </summary>
        public void deleteByProgr(string progr, string tabella)
        {

            SqlCeConnection myConn = null;
            try
            {
                myConn = new SqlCeConnection(App.GB.connstr);

                myConn.Open();

                SqlCeCommand myCommand = new SqlCeCommand("DELETE FROM " + tabella + " WHERE PROGR=@PROGR", myConn);
                myCommand.Parameters.AddWithValue("@PROGR", progr);
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();

                myCommand.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nell'eliminazione. Impossibile proseguire.\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            finally
            {
                myConn.Close();
            }
        }



        /// <summary>
        /// Purges the data linked to old sends. It does nothing unless the declaration query
        /// returned a table and the send query returned at least one row.
        /// </summary>
        public void deleteRecordVecchi()
        {
            DataSet dichiarazioni = selectListaDichiarazioni();
            DataSet invii = selectInviiDaCancellare();
            DataSet porgr = new DataSet();
            DL_FLUSSI_OUT flussiOut = new DL_FLUSSI_OUT();
            DL_MV2J_FAR mv2jFar = new DL_MV2J_FAR();

            if (dichiarazioni.Tables.Count != 0 && invii.Tables.Count != 0 && invii.Tables[0].Rows.Count != 0)
            {
                for (int i = 0; i < invii.Tables[0].Rows.Count; i++)
                {
                    string idInvio = invii.Tables[0].Rows[i]["ID_INVIO"].ToString();
                    // The send id goes to DL_FLUSSI_OUT.deleteByIdInvio before its declaration
                    // rows are looked up. The lookups below use only idInvio, so they do not
                    // depend on what that call leaves behind.
                    flussiOut.deleteByIdInvio(idInvio);
                    // This needs the declaration list to have loaded, which the check above
                    // ensures before any send is deleted.
                    for (int j = 0; j < dichiarazioni.Tables[0].Rows.Count; j++)
                    {

                        // Each declaration row names one table. The send's PROGR values are
                        // fetched from that table, and porgr is replaced on every pass.
                        string tab = dichiarazioni.Tables[0].Rows[j]["TABELLA"].ToString();
                        porgr= selectByCodinvio(idInvio, tab);
                        if (porgr.Tables.Count != 0 && porgr.Tables[0].Rows.Count != 0)
                        {
                            for (int k = 0; k < porgr.Tables[0].Rows.Count; k++)
                            {
                                string progr = porgr.Tables[0].Rows[k]["PROGR"].ToString();
                                // In every block below, the detail tables are deleted first and
                                // the table held in App.GB last. The checks are separate ifs
                                // rather than else-if, so if two App.GB values held the same name,
                                // each matching block would run for the same PROGR.
                                if (tab.Equals(App.GB.tabellaPartenza))
                                {
                                    deleteByProgr(progr, "MV2JDGEA");
                                    deleteByProgr(progr, "MV2JDSPE");
                                    deleteByProgr(progr, App.GB.tabellaPartenza);

                                }
                                if (tab.Equals(App.GB.tabellaPesca))
                                {
                                    // Rows for this table are removed through DL_MV2J_FAR.delete
                                    // instead of deleteByProgr.
                                    mv2jFar.delete(progr);
                                    
                                }
                                
                                if (tab.Equals(App.GB.tabellaNotificaRientro))
                                {
                                    deleteByProgr(progr, "MV2JPSPE");
                                    deleteByProgr(progr, App.GB.tabellaNotificaRientro);                                    

                                }
                                if (tab.Equals(App.GB.tabellaRientro))
                                {
                                    deleteByProgr(progr, App.GB.tabellaRientro);

                                }
                                if (tab.Equals(App.GB.tabellaSbarco))
                                {
                                    deleteByProgr(progr, "MV2JLSPE_PRO");
                                    deleteByProgr(progr, "MV2JLSPE");
                                    deleteByProgr(progr, App.GB.tabellaSbarco);
                                }
                                if (tab.Equals(App.GB.tabellaNotificaTraferimento))
                                {
                                    deleteByProgr(progr, "MV2JPNT_SPE");
                                    deleteByProgr(progr, App.GB.tabellaNotificaTraferimento);                                   

                                }

                                // The last three blocks compare TABELLA with the literal strings
                                // Trasferimento, Trasbordo and Rigetto, while the final delete in
                                // each one uses the App.GB table value.
                                if (tab.Equals("Trasferimento"))
                                {
                                    deleteByProgr(progr, "MV2JRSPE_PRO");
                                    deleteByProgr(progr, "MV2JRSPE");
                                    deleteByProgr(progr, "MV2JR_REC");
                                    deleteByProgr(progr, "MV2JR_DON");
                                    deleteByProgr(progr, App.GB.tabellaTrasferimento);

                                }
                                if (tab.Equals("Trasbordo"))
                                {
                                    deleteByProgr(progr, "MV2JTSPE_PRO");
                                    deleteByProgr(progr, "MV2JTSPE");
                                    deleteByProgr(progr, App.GB.tabellaTrasbordo);

                                }
                                if (tab.Equals("Rigetto"))
                                {                                    
                                    deleteByProgr(progr, "MV2JSSPE");
                                    deleteByProgr(progr, App.GB.tabellaRigetto);

                                }

                            }
                        }
                    }
                }
            }

        }
        

        /// <summary>
        /// Inserts one row into the given table inside its own transaction, which is committed only
        /// after ExecuteNonQuery succeeds. Any exception inside the try rolls the transaction back
        /// and is reported. Opening the connection and starting the transaction happen before the
        /// try, so a failure there reaches the caller.
        /// </summary>
        public void insertTonnoRosso(string IR, string PROGR, string SN, string NQ, string NB, string S6, string S8, string lt, string lg, string tabella)
        {
            SqlCeConnection myConn = new SqlCeConnection(App.GB.connstr);
            myConn.Open();
            SqlCeTransaction myTrans = myConn.BeginTransaction();
            SqlCeCommand myCommand = myConn.CreateCommand();
            myCommand.Transaction = myTrans;
            try
            {

                string querys =
                     "INSERT INTO " + tabella +
                     " ([IR],[PROGR],[SN],[NQ],[NB],[S6],[S8],[LT],[LG])" +
                     " VALUES (@IR,@PROGR,@SN,@NQ,@NB,@S6,@S8,@LT,@LG);";
                myCommand.CommandText = querys;



                myCommand.Parameters.AddWithValue("@IR", IR);
                myCommand.Parameters.AddWithValue("@SN", SN);
                myCommand.Parameters.AddWithValue("@NQ", NQ);
                // NB, S6 and S8 are bound as Int32. A non-numeric string such as "abc" throws
                // FormatException and the insert is rolled back, while a null string converts to
                // 0.
                myCommand.Parameters.AddWithValue("@NB", Convert.ToInt32(NB));
                myCommand.Parameters.AddWithValue("@S6", Convert.ToInt32(S6));
                myCommand.Parameters.AddWithValue("@S8", Convert.ToInt32(S8));
                myCommand.Parameters.AddWithValue("@LT", lt);
                myCommand.Parameters.AddWithValue("@LG", lg);
                // PROGR is converted to Int32, so values outside the Int32 range throw
                // OverflowException and the row is not inserted.
                myCommand.Parameters.AddWithValue("@PROGR", SqlDbType.Int).Value = Convert.ToInt32(PROGR);
                myCommand.ExecuteNonQuery();
                myTrans.Commit();




            }
            catch (Exception ex)
            {
                myTrans.Rollback();
                MessageBoxEx.Show("Attenzione errore sull'inserimento della specie in: " + tabella + " \n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            finally
            {
                myConn.Close();
            }
        }

        /// <summary>
        /// Updates the row keyed by SN and PROGR, changing only NQ, NB, S6, S8, LT and LG, so IR
        /// keeps the value it was inserted with. Like the insert, it runs in its own transaction
        /// and rolls back on any exception raised inside the try.
        /// </summary>
        public void updateTonnoRosso(string sn, string progr, string nq, string nb, string s6, string s8, string lt, string lg, string tabella)
        {
            SqlCeConnection myConn = new SqlCeConnection(App.GB.connstr);
            myConn.Open();
            SqlCeTransaction myTrans = myConn.BeginTransaction();
            SqlCeCommand myCommand = myConn.CreateCommand();
            myCommand.Transaction = myTrans;
            try
            {
                string querys =
                    "UPDATE " + tabella + " SET [NQ] = @NQ," +
                                    "[NB] = @NB," +
                                    "\t[S6] = @S6," +
                                    "\t[S8] = @S8," +
                                    "\t[LT]=@LT,[LG]=@LG" +
                                    " WHERE ([SN]= @SN AND PROGR=@PROGR)";
                myCommand.CommandText = querys;

                myCommand.Parameters.AddWithValue("@SN", sn);
                myCommand.Parameters.AddWithValue("@PROGR", progr);
                // NQ passes through businessLayer.Utility.ConverteToDecimal before binding, while
                // NB, S6 and S8 go through Convert.ToInt32 and throw on non-numeric text.
                myCommand.Parameters.AddWithValue("@NQ", elneTo.businessLayer.Utility.ConverteToDecimal(nq));
                myCommand.Parameters.AddWithValue("@NB", Convert.ToInt32(nb));
                myCommand.Parameters.AddWithValue("@S6", Convert.ToInt32(s6));
                myCommand.Parameters.AddWithValue("@S8", Convert.ToInt32(s8));
                myCommand.Parameters.AddWithValue("@LT", lt);
                myCommand.Parameters.AddWithValue("@LG", lg);

                // If no row matches SN and PROGR, nothing changes, and the commit still succeeds
                // without an error.
                myCommand.ExecuteNonQuery();
                myTrans.Commit();
            }
            catch (Exception ex)
            {
                myTrans.Rollback();
                MessageBoxEx.Show("Attenzione errore sull'aggiornamento della specie in: " + tabella + " \n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            finally
            {
                myConn.Close();
            }
        }


        /// <summary>
        /// Upserts one species row. For example, if a row with SN "A" and PROGR 7 already exists,
        /// the count is 1 and its values are updated; otherwise a new row is inserted carrying ir.
        /// The check also returns false after an error, so a failed check leads to an insert
        /// attempt.
        /// </summary>
        public void manageSpecieTonnoRosso(string ir, string numeProgr, string cf, string sn, string nq, string nb, string s6, string s8, string lt, string lg, string tabella)
        {

            if (selectTonnoDaAggiornare(sn, numeProgr, tabella))
            {
                updateTonnoRosso(sn, numeProgr, nq, nb, s6, s8, lt, lg, tabella);

            }
            else
            {
                insertTonnoRosso(ir, numeProgr, sn, nq, nb, s6, s8, lt, lg, tabella);
            }


        }


        /// <summary>
        /// Counts the rows in the given table with this SN and PROGR. It returns true only when the
        /// count is above zero; an empty result or an exception gives false.
        /// </summary>
        public bool selectTonnoDaAggiornare(string sn, string progr, string tabella)
        {


            DataSet myDataSet = new DataSet();
            SqlCeConnection myConn = null;
            try
            {
                myConn = new SqlCeConnection(App.GB.connstr);

                core.sqlString sql = new core.sqlString();

                string querys = "";

                querys = "SELECT  COUNT(*) " +
                            "FROM  " + tabella +
                           " WHERE SN = @SN and PROGR=@PROGR";

                SqlCeCommand myCommand = new SqlCeCommand(querys, myConn);
                myCommand.Parameters.AddWithValue("@SN", sn);
                myCommand.Parameters.AddWithValue("@PROGR", progr);
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();

                myConn.Open();

                myDataAdapter.SelectCommand = myCommand;

                myDataAdapter.Fill(myDataSet, "SPECIE");
                if (myDataSet.Tables.Count != 0)
                {
                    if (myDataSet.Tables[0].Rows.Count != 0)
                    {
                        // COUNT(*) comes back as an int in the first cell, so a count of 2 also
                        // yields true, and the caller then updates every matching row.
                        if ((int)myDataSet.Tables[0].Rows[0][0] > 0)
                        {
                            // Returning here still runs the finally block, which closes the
                            // connection.
                            return true;
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            finally
            {
                myConn.Close();
            }


            return false;
        }

        /// <summary>
        /// Returns the MV2JATT2 rows that have no DATA_FINE_VALIDITA and FLAG_ABIL_ITA equal to 1,
        /// in a table named ATTREZZI.
        /// </summary>
        public DataSet selectListaAttrezzi()
        {
            DataSet myDataSet = new DataSet();
            SqlCeConnection myConn = null;
            string querys;
            // When App.GB.tonnoRosso is exactly the string "1", rows must also have
            // flag_tonno_rosso equal to 'S'. Any other value, including null, selects the wider
            // query.
            if (App.GB.tonnoRosso == "1")
                querys = "SELECT * FROM MV2JATT2 WHERE DATA_FINE_VALIDITA IS NULL AND FLAG_ABIL_ITA=1 AND flag_tonno_rosso='S'";
            else
                querys = "SELECT * FROM MV2JATT2 WHERE DATA_FINE_VALIDITA IS NULL AND FLAG_ABIL_ITA=1";
            try
            {
                myConn = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand myCommand = new SqlCeCommand(querys, myConn);
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();

                myConn.Open();

                myDataAdapter.SelectCommand = myCommand;
                myDataAdapter.Fill(myDataSet, "ATTREZZI");


            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero della lista degli attrezzi. Impossibile proseguire\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            finally
            {
                if (myConn != null)
                {
                    myConn.Close();
                }
            }

            return myDataSet;

        }

        /// <summary>
        /// Looks up DENOM in MV2JATT2 for the given CODE2. The query has no ORDER BY, so if several
        /// rows share the code, whichever row the engine returns first is used. No match, or an
        /// exception, gives "N/A".
        /// </summary>
        public string getDescrizioneAttrezzo(string ge)
        {
            DataSet myDataSet = new DataSet();
            SqlCeConnection myConn = null;
            try
            {
                myConn = new SqlCeConnection(App.GB.connstr);

                core.sqlString sql = new core.sqlString();

                string querys = "";

                querys = "SELECT DENOM FROM MV2JATT2 WHERE CODE2 = @GE";

                SqlCeCommand myCommand = new SqlCeCommand(querys, myConn);
                myCommand.Parameters.AddWithValue("@GE", ge);

                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();

                myConn.Open();

                myDataAdapter.SelectCommand = myCommand;

                myDataAdapter.Fill(myDataSet, "ATTREZZO");

                if (myDataSet.Tables.Count != 0)
                {
                    if (myDataSet.Tables[0].Rows.Count != 0)
                    {
                        // The value comes back as a string through ToString, so a DBNull DENOM
                        // gives an empty string rather than "N/A"; the finally block still closes
                        // the connection.
                        return myDataSet.Tables[0].Rows[0]["DENOM"].ToString();

                    }
                }

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            finally
            {
                myConn.Close();
            }


            return "N/A";
        }



    }

}
