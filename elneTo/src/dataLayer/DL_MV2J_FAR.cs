/*
 * Reads and writes fishing-operation records in the MV2J_FAR table of a local SQL Server Compact
 * database, and reaches the related tables through the other DL_ classes. Each public method opens
 * its own SqlCeConnection from App.GB.connstr and builds a command, either from inline SQL or from
 * a resource string loaded through core.sqlString. It then binds parameters and either fills a
 * DataSet or runs a non-query. The insert methods return the new PROGR read back with SELECT
 * @@IDENTITY and then create the linked gear row. The update methods take the record key from
 * App.GB.progressivoPescata rather than from a parameter, so that global must name the operation
 * being edited before they run. Most methods catch errors, show them with MessageBoxEx and return
 * a default value, while delete, both update methods and restituisceMessaggio throw instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using System.Windows;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;


namespace elneTo.dataLayer
{
    /// <summary>
    /// Has no fields, so instances are interchangeable. Every call reads its context from App.GB:
    /// the connection string, and where needed codiceUnivocoPartenza, progressivoPescata, ir and
    /// gpsLocalTime.
    /// </summary>
    class DL_MV2J_FAR
    {

        /// <summary>
        /// Returns every column of the rows whose PROGR matches, in a table named FAR. If the
        /// connection or query fails, the message is shown and the DataSet comes back without that
        /// table, so callers should check Tables.Count before indexing.
        /// </summary>
        public DataSet select(string progr)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection connect = new SqlCeConnection(App.GB.connstr);

                connect.Open();

                SqlCeCommand comando = new SqlCeCommand("SELECT * FROM MV2J_FAR WHERE (PROGR = @PROGR)", connect);
                SqlCeDataAdapter adp = new SqlCeDataAdapter();
                comando.Parameters.AddWithValue("@PROGR", progr);
                adp.SelectCommand = comando;
                // Fill creates the FAR table with its schema even when no row matches, so an
                // unknown PROGR gives an empty table rather than a missing one.
                adp.Fill(ds, "FAR");

            }
            catch (Exception e)
            {

                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }

            return ds;
        }

        public DataSet selectPescataNonInviata(string flag_tonnoRosso)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection connect = new SqlCeConnection(App.GB.connstr);
                core.sqlString s = new core.sqlString();
                String sqlSelectMEX = s.getSqlString(Resources.T_MV2J_FAR.SELECTMEX);

                SqlCeCommand comando = new SqlCeCommand(sqlSelectMEX, connect);
                comando.Parameters.AddWithValue("@FLAG_TONNOROSSO", flag_tonnoRosso);
                SqlCeDataAdapter adp = new SqlCeDataAdapter();
                connect.Open();
                adp.SelectCommand = comando;
                // The adapter finds the connection already open and leaves it open, which is why
                // it is closed explicitly right after the fill.
                adp.Fill(ds, "MV2JFAR");
                connect.Close();

            }
            catch (Exception e)
            {

                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            return ds;
        }

        /// <summary>
        /// Restituisce le operazioni di pesca non inviate relative al codice fiscale della nave
        /// </summary>
        /// <param name="cf"></param>
        /// <returns></returns>
        public DataSet selectPescateNonInviate(string cf)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection connect = new SqlCeConnection(App.GB.connstr);
                core.sqlString s = new core.sqlString();
                // A record counts as unsent while COD_INVIO is NULL. Both insert methods store
                // COD_INVIO as NULL, so every new operation of this vessel appears here until
                // something else fills that column. IS is bracketed because it is an SQL keyword
                // and would not otherwise parse as a column name.
                String sqlSelectMEX = "SELECT  PROGR, LR,[IS],DA_TI, LT, LG, FLAG_POSIZIONE, DA_TI_FINE FROM  MV2J_FAR WHERE (COD_INVIO IS NULL AND CF=@CF)";

                SqlCeCommand comando = new SqlCeCommand(sqlSelectMEX, connect);
                comando.Parameters.AddWithValue("@CF", cf);
                SqlCeDataAdapter adp = new SqlCeDataAdapter();
                connect.Open();
                adp.SelectCommand = comando;
                adp.Fill(ds, "MV2JFAR");
                connect.Close();

            }
            catch (Exception e)
            {

                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            return ds;
        }

        /// <summary>
        /// Restituisce le operazioni di pesca precedenti alla data indicata, filtrate per flag_tonnoRosso e per viaggio (o per l'ultimo progressivo se il viaggio non è indicato)
        /// </summary>
        /// <param name="flag_tonnoRosso"></param>
        /// <param name="id_trip"></param>
        /// <param name="data"></param>
        /// <returns></returns>
         public DataSet selectPescataInviata(string flag_tonnoRosso, string id_trip, string data)
        {
            // The highest PROGR in the whole table is read first. When the table is empty, MAX
            // yields NULL, selectMaxProgr turns it into an empty string, and this method returns a
            // DataSet with no tables without running its own query.
            string progr = this.selectMaxProgr();
            DataSet ds = new DataSet();
            if (progr == "")
            {
                return ds;
            }

            try
            {
                SqlCeConnection connect = new SqlCeConnection(App.GB.connstr);
                core.sqlString s = new core.sqlString();
                String sqlSelectMEX = "";
                // Without a trip, the search is narrowed to the single highest PROGR, which must
                // also match the flag and start before the date. With a trip, it covers every
                // operation of that trip that started before the date.
                if (String.IsNullOrEmpty(id_trip))
                {
                    sqlSelectMEX = @"SELECT PROGR, ZONA_FAO
                                    FROM MV2J_FAR
                                    WHERE(FLAG_TONNOROSSO = @FLAG_TONNOROSSO AND PROGR = @PROGR)
                                    AND da_ti<@DATE";
                }
                else
                {
                    sqlSelectMEX = @"SELECT PROGR, ZONA_FAO 
                                    FROM MV2J_FAR
                                    WHERE(FLAG_TONNOROSSO = @FLAG_TONNOROSSO AND id_trip = @ID_TRIP
                                    AND da_ti<@DATE)";
                }

                SqlCeCommand comando = new SqlCeCommand(sqlSelectMEX, connect);
                // All four parameters are bound in both branches. The @PROGR filter appears only
                // in the first query text and @ID_TRIP only in the second.
                comando.Parameters.AddWithValue("@FLAG_TONNOROSSO", flag_tonnoRosso);
                comando.Parameters.AddWithValue("@PROGR", progr);
                comando.Parameters.AddWithValue("@ID_TRIP", id_trip);
                // The date arrives as text, so its comparison with da_ti depends on the engine
                // converting that string to a date.
                comando.Parameters.AddWithValue("@DATE", data);
                SqlCeDataAdapter adp = new SqlCeDataAdapter();
                connect.Open();
                adp.SelectCommand = comando;
                // The result table is named MV2JFAR and holds only PROGR and ZONA_FAO.
                adp.Fill(ds, "MV2JFAR");
                connect.Close();

            }
            catch (Exception e)
            {

                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            return ds;
        }


        /// <summary>
        /// restituisce il progressivo della pesca più alta
        /// </summary>
        /// <returns></returns>
        public string selectMaxProgr()
        {

            DataSet ds = new DataSet();
            // Stays empty when the table has no rows or the query fails. selectPescataInviata
            // treats an empty value as "no operations at all".
            string progr = "";
            try
            {
                SqlCeConnection connect = new SqlCeConnection(App.GB.connstr);
                connect.Open();
                SqlCeCommand comando = new SqlCeCommand("SELECT MAX(PROGR) FROM MV2J_FAR", connect);
                SqlCeDataAdapter adp = new SqlCeDataAdapter();
                adp.SelectCommand = comando;
                adp.Fill(ds, "MAX");

                DataTable dt = ds.Tables["MAX"];

                // MAX always returns exactly one row, so this check only guards a fill that
                // produced nothing. An empty table gives DBNull in that row, and DBNull.ToString()
                // is the empty string.
                if (dt.Rows.Count != 0)
                {
                    progr = dt.Rows[0][0].ToString();
                }


            }
            catch (Exception e)
            {

                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            return progr;
        }

        /// <summary>
        /// Cancella il record corrispondente al parametro passato e tutti i dati correlati
        /// </summary>
        /// <param name="progr"></param>
        public void delete(string progr)
        {
            // The same progr is handed to each helper DAO in turn. The order is: GER and GES gear
            // details, the gear row, all species, partner records, the GLS, CVO, CVT and JCI
            // tables, and the sensitive species. Only after all of these does the MV2J_FAR row
            // itself go.
            SqlCeConnection connect = new SqlCeConnection(App.GB.connstr);
            try
            {
                connect = new SqlCeConnection(App.GB.connstr);

                //Cancella gear and gearUsed
                DL_MV2JFGEA_GER geaGer = new DL_MV2JFGEA_GER();
                geaGer.deleteGerByProgrPescata(progr);
                DL_MV2JFGEA_GES geaGes = new DL_MV2JFGEA_GES();
                geaGes.deleteGerByProgrPescata(progr);
                DL_MV2JFGEA gea = new DL_MV2JFGEA();
                gea.delete(progr);
                DL_MV2JFSPE spe = new DL_MV2JFSPE();
                spe.deleteTutteSpecie(progr);
                DL_MV2JFPFP pfp = new DL_MV2JFPFP();
                pfp.deleteByProgrPescata(progr);
                DL_MV2JFGLS gls = new DL_MV2JFGLS();
                gls.deleteByProgrPescata(progr);
                DL_MV2JFCVO cvo = new DL_MV2JFCVO();
                cvo.deleteByProgrPescata(progr);
                DL_MV2JFCVT cvt = new DL_MV2JFCVT();
                cvt.deleteByProgrPescata(progr);
                DL_MV2JFJCI jci = new DL_MV2JFJCI();
                jci.deleteByProgrPescata(progr);
                // A second DL_MV2JFSPE instance is used for the sensitive species. The ordinary
                // species of the same progr were already removed through deleteTutteSpecie.
                DL_MV2JFSPE spe1 = new DL_MV2JFSPE();
                spe1.deleteTutteSensibili(progr);


                core.sqlString s = new core.sqlString();
                // The main row is deleted last, through the DELETE resource statement, once every
                // dependent table has been cleared for this progr.
                String sqlSelectMEX = s.getSqlString(Resources.T_MV2J_FAR.DELETE);

                SqlCeCommand comando = new SqlCeCommand(sqlSelectMEX, connect);
                SqlCeDataAdapter adp = new SqlCeDataAdapter();
                connect.Open();
                comando.Parameters.AddWithValue("@PROGR", progr);
                // The affected row count is not checked, so deleting a progr that does not exist
                // completes without error.
                comando.ExecuteNonQuery();

            }

            catch (Exception e)
            {
                // Every failure, whether from a helper DAO or from the final DELETE, is rethrown
                // as a new Exception carrying only the original message text. Callers must catch
                // it.
                throw new Exception("Errore durante l'eliminazione della pescata. Impossibile proseguire. Err: " + e.Message);
            }
            finally
            {
                if (connect != null) //chiudo la connessione solo se è aperta
                {
                    connect.Close();
                }
            }


        }

        /// <summary>
        ///  Restituisce se è presente almeno un codice attrezzo o un codice specie corrispondente al progressivo della pescata
        /// </summary>
        /// <param name="progr"></param>
        /// <returns></returns>
        public bool attrezziOspeciePresenti(string progr)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection connect = new SqlCeConnection(App.GB.connstr);

                connect.Open();

                // The UNION ALL stacks gear codes from MV2JFGEA on top of species codes from
                // MV2JFSPE for the same PROGR. A single row from either side is enough for true.
                // For example, one gear row and no species gives one row and returns true.
                SqlCeCommand comando = new SqlCeCommand("SELECT MV2JFGEA.GE FROM MV2JFGEA WHERE (MV2JFGEA.PROGR = @PROGRFGEA) UNION ALL SELECT MV2JFSPE.SN FROM MV2JFSPE WHERE (MV2JFSPE.PROGR = @PROGRFSPE)", connect);
                SqlCeDataAdapter adp = new SqlCeDataAdapter();

                // Both parameters carry the same PROGR. One filters the gear side and the other
                // the species side of the UNION.
                comando.Parameters.AddWithValue("@PROGRFSPE", progr);
                comando.Parameters.AddWithValue("@PROGRFGEA", progr);
                adp.SelectCommand = comando;
                adp.Fill(ds, "CODICEPRESENTE");

                DataTable dt = ds.Tables["CODICEPRESENTE"];

                connect.Close();
                if (dt.Rows.Count != 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }



            }
            catch (Exception e)
            {

                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);

            }

            // Reached only after an exception and its message box, so a failed query reads the
            // same as an operation with no gear and no species.
            return false;
        }


        public void updateIspezione(Boolean ispezione)
        {

            try
            {
                SqlCeConnection connect = new SqlCeConnection(App.GB.connstr);
                core.sqlString s = new core.sqlString();
                String sqlSelectMEX = s.getSqlString(Resources.T_MV2J_FAR.UPDATEISPEZ);

                SqlCeCommand comando = new SqlCeCommand(sqlSelectMEX, connect);
                comando.Parameters.AddWithValue("@IS", (ispezione) ? "1" : "");
                connect.Open();

                comando.ExecuteNonQuery();
                connect.Close();

            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
        }
        
        /// <summary>
        /// Runs the SELECTULTIMAPESCATA resource query and returns true only when the first row's
        /// EXIST column is the text "1". No rows, any other value, or an error leave the result
        /// false.
        /// </summary>
        public Boolean verificaUltimaPescata()
        {
            Boolean trovato = false;
            SqlCeConnection connect = null;
            DataSet ds = new DataSet();
            try
            {
                connect = new SqlCeConnection(App.GB.connstr);
                core.sqlString s = new core.sqlString();
                String sqlSelectMEX = s.getSqlString(Resources.T_MV2J_FAR.SELECTULTIMAPESCATA);

                SqlCeCommand comando = new SqlCeCommand(sqlSelectMEX, connect);
                SqlCeDataAdapter adp = new SqlCeDataAdapter();
                connect.Open();

                adp.SelectCommand = comando;
                adp.Fill(ds, "EXIST");
                // Fill names the table EXIST, so Tables[0] is that table whenever the fill
                // succeeded.
                if (ds.Tables[0] != null)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        if (ds.Tables[0].Rows[0]["EXIST"].ToString().Equals("1"))
                            trovato = true;
                        else
                            trovato = false;
                    }

                }

                connect.Close();
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                connect.Close();
            }
            return trovato;
        }

        /// <summary>
        /// Builds the INSERT from the T_MV2J_FAR_NEW resource. insertNuovaPescataNoTr instead uses
        /// the T_MV2J_FAR one and also sets FLAG_POSIZIONE12. The new PROGR is returned as a
        /// string.
        /// </summary>
        public string insertNuovaPescata(string IR, DateTime DA_TI, string IS, Boolean flagUltimaPescata, string COD_INVIO, string CF, Boolean flagTonnoRosso, Boolean flagPartner, string PROGR_GEA, string durata, string numOperazioni, string LT, string LG, string flag, string areaGSA, string areaGFCM, string zonaFao)
        {
            // Becomes non-zero only once the insert and the identity read have both succeeded. An
            // error before that point makes the method return "0".
            int progressivoPesca = 0;

            SqlCeConnection connect = null;
            try
            {
                connect = new SqlCeConnection(App.GB.connstr);
                core.sqlString s = new core.sqlString();
                String sqlSelectMEX = s.getSqlString(Resources.T_MV2J_FAR_NEW.INSERT);

                SqlCeCommand comando = new SqlCeCommand(sqlSelectMEX, connect);
                comando.Parameters.AddWithValue("@IR", IR);
                comando.Parameters.AddWithValue("@DA_TI", DA_TI);
                comando.Parameters.AddWithValue("@FLAG_POSIZIONE", flag);
                // A value that passes this test is stored as given. Otherwise the parameter is
                // typed NVarChar and set to DBNull, so the column is written as NULL. The same
                // rule is repeated for the GFCM area and the FAO zone.
                if (!Utility_di_validazione.isEmpty(areaGSA) || !String.IsNullOrEmpty(areaGSA))
                {
                    comando.Parameters.AddWithValue("@AREA_GSA", areaGSA);
                }
                else
                {
                    comando.Parameters.Add("@AREA_GSA", SqlDbType.NVarChar).Value = DBNull.Value;
                }
                if (!Utility_di_validazione.isEmpty(areaGFCM) || !String.IsNullOrEmpty(areaGFCM))
                {
                    comando.Parameters.AddWithValue("@AREA_GFCM", areaGFCM);
                }
                else
                {
                    comando.Parameters.Add("@AREA_GFCM", SqlDbType.NVarChar).Value = DBNull.Value;
                }
                if (!Utility_di_validazione.isEmpty(zonaFao) || !String.IsNullOrEmpty(zonaFao))
                {
                    comando.Parameters.AddWithValue("@ZONA_FAO", zonaFao);
                }
                else
                {
                    comando.Parameters.Add("@ZONA_FAO", SqlDbType.NVarChar).Value = DBNull.Value;
                }

                // IS is stored as NULL on every new record, whatever value the caller passed in
                // the IS argument.
                comando.Parameters.Add("@IS", SqlDbType.DateTime).Value = DBNull.Value;
                if (flagUltimaPescata)
                {
                    comando.Parameters.AddWithValue("@LR", "1");
                }
                else
                {
                    comando.Parameters.AddWithValue("@LR", "0");
                }
                if (!Utility_di_validazione.isEmpty(durata))
                {
                    DateTime fine = DA_TI.AddHours(Convert.ToDouble(durata));
                    comando.Parameters.AddWithValue("@DA_TI_FINE", fine);
                }
                else
                {
                    comando.Parameters.Add("@DA_TI_FINE", SqlDbType.DateTime).Value = DBNull.Value;
                }
                // COD_INVIO starts NULL. That NULL is what selectPescateNonInviate uses to list
                // the operations not yet sent.
                comando.Parameters.Add("@COD_INVIO", SqlDbType.Int).Value = DBNull.Value;
                comando.Parameters.AddWithValue("@CF", CF);
                comando.Parameters.AddWithValue("@LT", LT);
                comando.Parameters.AddWithValue("@LG", LG);
                // The trip comes from App.GB.codiceUnivocoPartenza, so the current departure must
                // be set before inserting. selectPescataInviata and the noon queries filter on
                // this ID_TRIP.
                comando.Parameters.AddWithValue("@ID_TRIP", App.GB.codiceUnivocoPartenza);
                // Boolean flags are stored as the text "1" or "0". The isPescataCon... checks
                // compare against the same text.
                if (flagTonnoRosso)
                {
                    comando.Parameters.AddWithValue("@FLAG_TONNOROSSO", "1");
                }
                else
                {
                    comando.Parameters.AddWithValue("@FLAG_TONNOROSSO", "0");
                }
                if (flagPartner)
                {
                    comando.Parameters.AddWithValue("@FLAG_PARTNER", "1");
                }
                else
                {
                    comando.Parameters.AddWithValue("@FLAG_PARTNER", "0");
                }
                connect.Open();

                comando.ExecuteNonQuery();
                // SELECT @@IDENTITY has to run on this same open connection right after the
                // insert, because it reports the last identity value generated on that connection.
                // That value becomes the new PROGR.
                SqlCeCommand cmd = connect.CreateCommand();
                cmd.CommandText = "SELECT @@IDENTITY";
                progressivoPesca = Convert.ToInt32(cmd.ExecuteScalar());

                DL_MV2JFGEA daoGear = new DL_MV2JFGEA();

                // The gear row needs the freshly read PROGR, so it can only be created after the
                // identity is known. If this call throws, progressivoPesca already holds the new
                // value, and that value is still returned after the message.
                daoGear.inserisciAttrezzoPescata(IR, progressivoPesca, PROGR_GEA, durata, numOperazioni);

            }
            catch (SqlCeException sqlCeException)
            {
                // Only this specific ErrorCode produces the invalid-date message. Any other
                // SqlCeException is caught without a message, and the method returns whatever
                // progressivoPesca holds at that point.
                if (sqlCeException.ErrorCode == -2147467259)
                    MessageBoxEx.Show("La data inserita non è valida.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                //chiudo la connessione per poterne aprire un'altra all'iterno di questa funzione
                if (connect != null) //chiudo la connessione solo se è aperta
                {
                    connect.Close();
                }
            }


            // Callers get "0" when the insert itself did not complete, and a positive number
            // otherwise.
            return Convert.ToString(progressivoPesca);
        }

        /// <summary>
        /// Updates the operation named by App.GB.progressivoPescata through the T_MV2J_FAR_NEW
        /// UPDATE statement. Any exception, including those from the helper DAOs, is rethrown
        /// wrapped in a new Exception carrying the original message.
        /// </summary>
        public void updatePescata(DateTime DA_TI, Boolean flagUltimaPescata, Boolean flagPartner,
            string GE, string durata, string numeroOperazioni, Boolean flagGesGer, string cf, string flag, string areaGSA, string areaGFCM, string zonaFao)
        {
            int result = 0;

            SqlCeConnection connect = null;
            try
            {
                connect = new SqlCeConnection(App.GB.connstr);
                connect.Open();
                core.sqlString s = new core.sqlString();
                String sqlSelectMEX = s.getSqlString(Resources.T_MV2J_FAR_NEW.UPDATE);

                SqlCeCommand comando = new SqlCeCommand(sqlSelectMEX, connect);
                comando.Parameters.AddWithValue("@DA_TI", DA_TI);
                comando.Parameters.AddWithValue("@CF", cf);
                comando.Parameters.AddWithValue("@FLAG_POSIZIONE", flag);

                // Same rule as the inserts: a value that passes the test is stored, otherwise the
                // column is set to NULL.
                if (!Utility_di_validazione.isEmpty(areaGSA) || !String.IsNullOrEmpty(areaGSA))
                {
                    comando.Parameters.AddWithValue("@AREA_GSA", areaGSA);
                }
                else
                {
                    comando.Parameters.Add("@AREA_GSA", SqlDbType.NVarChar).Value = DBNull.Value;
                }
                if (!Utility_di_validazione.isEmpty(areaGFCM) || !String.IsNullOrEmpty(areaGFCM))
                {
                    comando.Parameters.AddWithValue("@AREA_GFCM", areaGFCM);
                }
                else
                {
                    comando.Parameters.Add("@AREA_GFCM", SqlDbType.NVarChar).Value = DBNull.Value;
                }
                if (!Utility_di_validazione.isEmpty(zonaFao) || !String.IsNullOrEmpty(zonaFao))
                {
                    comando.Parameters.AddWithValue("@ZONA_FAO", zonaFao);
                }
                else
                {
                    comando.Parameters.Add("@ZONA_FAO", SqlDbType.NVarChar).Value = DBNull.Value;
                }

                if (flagUltimaPescata)
                {
                    comando.Parameters.AddWithValue("@LR", "1");
                }
                else
                {
                    comando.Parameters.AddWithValue("@LR", "0");
                }

                // The end time is recomputed from the new start and durata. For example, a start
                // at 22:00 with durata "3" gives 01:00 on the following day.
                if (!Utility_di_validazione.isEmpty(durata))
                {
                    DateTime fine = DA_TI.AddHours(Convert.ToDouble(durata));
                    comando.Parameters.AddWithValue("@DA_TI_FINE", fine);
                }
                else
                {
                    comando.Parameters.Add("@DA_TI_FINE", SqlDbType.DateTime).Value = DBNull.Value;
                }
                if (flagPartner)
                {
                    comando.Parameters.AddWithValue("@FLAG_PARTNER", "1");
                }
                else
                {
                    comando.Parameters.AddWithValue("@FLAG_PARTNER", "0");
                }
                // The key comes from the global rather than from the arguments, so the global must
                // hold the operation shown in the editor.
                comando.Parameters.AddWithValue("@PROGR", App.GB.progressivoPescata);

                //Se è stato desellezionato "nave partner" verranno cancellati i rispettivi 
                //record da PFP!
                if (isPescataConNavePartner(App.GB.progressivoPescata) && !flagPartner)
                {
                    // The partner check runs before the UPDATE, which binds the new @FLAG_PARTNER,
                    // so it reads the flag stored before this edit. Partner rows are removed only
                    // when that stored flag was "1" and the caller now passes false.
                    DL_MV2JFPFP daoPFP = new DL_MV2JFPFP();
                    daoPFP.deleteByProgrPescata(App.GB.progressivoPescata);

                }

                // The row count is kept in result but does not change what the method does
                // afterwards.
                result = comando.ExecuteNonQuery();

                //Se è stato desellezionato "ges/ger" verranno cancellati i rispettivi 
                //record da geaGer e geaGes
                if (isPescataConAttrezzoGesGer(App.GB.progressivoPescata) && !flagGesGer)
                {
                    // This runs after the UPDATE. GES and GER detail rows are dropped when the
                    // stored GES_GER flag reads "1" and the caller passes flagGesGer as false.
                    DL_MV2JFGEA_GES daoGes = new DL_MV2JFGEA_GES();
                    daoGes.deleteGerByProgrPescata(App.GB.progressivoPescata);
                    DL_MV2JFGEA_GER daoGer = new DL_MV2JFGEA_GER();
                    daoGer.deleteGerByProgrPescata(App.GB.progressivoPescata);
                }

                DL_MV2JFGEA daoGear = new DL_MV2JFGEA();

                // Finally, the linked gear row receives the new number of operations and the new
                // duration for the same PROGR.
                daoGear.updateAttrezzoPescata(App.GB.progressivoPescata, numeroOperazioni, durata);


            }
            catch (Exception e)
            {
                throw new Exception("Errore nell'aggiornamento della specie da rigettare. Impossibile Proseguire. Err: " + e.Message);
            }
            finally
            {
                //chiudo la connessione per poterne aprire un'altra all'iterno di questa funzione
                if (connect != null) //chiudo la connessione solo se è aperta
                {
                    connect.Close();
                }
            }


        }

        /// <summary>
        /// isPescataConNavePartner, isPescataConAttrezzoGesGer and isPescataConOggettoGil all run
        /// the same SELECTINFOPERCONTROLLIPESCATA query and differ only in the column they test on
        /// its first row: FLAG_PARTNER, GES_GER or GIL. Each returns true only for the exact text
        /// "1". No rows, NULL, any other value, or an error give false.
        /// </summary>
        public Boolean isPescataConNavePartner(string progressivoPescata)
        {
            Boolean result = false;
            SqlCeConnection connect = null;
            DataSet ds = new DataSet();
            try
            {
                connect = new SqlCeConnection(App.GB.connstr);
                core.sqlString s = new core.sqlString();
                String sqlSelectMEX = s.getSqlString(Resources.T_MV2J_FAR_NEW.SELECTINFOPERCONTROLLIPESCATA);

                SqlCeCommand comando = new SqlCeCommand(sqlSelectMEX, connect);
                SqlCeDataAdapter adp = new SqlCeDataAdapter();
                connect.Open();
                comando.Parameters.AddWithValue("@PROGR", progressivoPescata);

                adp.SelectCommand = comando;
                adp.Fill(ds, "EXIST");
                if (ds.Tables[0] != null)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        if (ds.Tables[0].Rows[0]["FLAG_PARTNER"].ToString().Equals("1"))
                            result = true;
                        else
                            result = false;
                    }

                }

                connect.Close();
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                connect.Close();
            }
            return result;
        }

        /// <summary>
        /// Same query as isPescataConNavePartner, testing GES_GER. Both update methods call it
        /// after their UPDATE to decide whether GES and GER rows must go.
        /// </summary>
        public Boolean isPescataConAttrezzoGesGer(string progressivoPescata)
        {
            Boolean result = false;
            SqlCeConnection connect = null;
            DataSet ds = new DataSet();
            try
            {
                connect = new SqlCeConnection(App.GB.connstr);
                core.sqlString s = new core.sqlString();
                String sqlSelectMEX = s.getSqlString(Resources.T_MV2J_FAR_NEW.SELECTINFOPERCONTROLLIPESCATA);

                SqlCeCommand comando = new SqlCeCommand(sqlSelectMEX, connect);
                SqlCeDataAdapter adp = new SqlCeDataAdapter();
                connect.Open();
                comando.Parameters.AddWithValue("@PROGR", progressivoPescata);

                adp.SelectCommand = comando;
                adp.Fill(ds, "EXIST");
                if (ds.Tables[0] != null)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        if (ds.Tables[0].Rows[0]["GES_GER"].ToString().Equals("1"))
                            result = true;
                        else
                            result = false;
                    }

                }

                connect.Close();
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                connect.Close();
            }
            return result;
        }

        /// <summary>
        /// Same query again, this time testing the GIL column of the first row.
        /// </summary>
        public Boolean isPescataConOggettoGil(string progressivoPescata)
        {
            Boolean result = false;
            SqlCeConnection connect = null;
            DataSet ds = new DataSet();
            try
            {
                connect = new SqlCeConnection(App.GB.connstr);
                core.sqlString s = new core.sqlString();
                String sqlSelectMEX = s.getSqlString(Resources.T_MV2J_FAR_NEW.SELECTINFOPERCONTROLLIPESCATA);

                SqlCeCommand comando = new SqlCeCommand(sqlSelectMEX, connect);
                SqlCeDataAdapter adp = new SqlCeDataAdapter();
                connect.Open();
                comando.Parameters.AddWithValue("@PROGR", progressivoPescata);

                adp.SelectCommand = comando;
                adp.Fill(ds, "EXIST");
                if (ds.Tables[0] != null)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        if (ds.Tables[0].Rows[0]["GIL"].ToString().Equals("1"))
                            result = true;
                        else
                            result = false;
                    }

                }

                connect.Close();
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                connect.Close();
            }
            return result;
        }
        
        /// <summary>
        /// Returns true as soon as the T_MV2JFPFP SELECT finds any row for the PROGR. The row's
        /// content is not inspected, and no rows or an error give false.
        /// </summary>
        public Boolean isPescataConNavePartnerCompilata(string progressivoPescata)
        {
            Boolean result = false;
            SqlCeConnection connect = null;
            DataSet ds = new DataSet();
            try
            {
                connect = new SqlCeConnection(App.GB.connstr);
                core.sqlString s = new core.sqlString();
                String sqlSelectMEX = s.getSqlString(Resources.T_MV2JFPFP.SELECT);

                SqlCeCommand comando = new SqlCeCommand(sqlSelectMEX, connect);
                SqlCeDataAdapter adp = new SqlCeDataAdapter();
                connect.Open();
                comando.Parameters.AddWithValue("@PROGR", progressivoPescata);

                adp.SelectCommand = comando;
                adp.Fill(ds, "EXIST");
                if (ds.Tables[0] != null)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        result = true;
                    }

                }


            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                connect.Close();
            }

            return result;
        }

        /// <summary>
        /// Checks GER rows first, then GES rows, both for the PROGR and the App.GB.ir value. The
        /// result is true if either query returns at least one row.
        /// </summary>
        public Boolean isPescataConAttrezzoGesGerCompilata(string progressivoPescata)
        {
            Boolean result = false;
            SqlCeConnection connect = null;
            DataSet ds = new DataSet();
            try
            {
                connect = new SqlCeConnection(App.GB.connstr);
                core.sqlString s = new core.sqlString();
                String sqlSelectMEX = s.getSqlString(Resources.T_MV2JFGEA_GER.SELECT);

                SqlCeCommand comando = new SqlCeCommand(sqlSelectMEX, connect);
                SqlCeDataAdapter adp = new SqlCeDataAdapter();
                connect.Open();
                comando.Parameters.AddWithValue("@PROGR", progressivoPescata);
                comando.Parameters.AddWithValue("@IR", App.GB.ir);

                adp.SelectCommand = comando;
                adp.Fill(ds, "EXIST");
                if (ds.Tables[0] != null)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        result = true;
                    }

                }

                sqlSelectMEX = s.getSqlString(Resources.T_MV2JFGEA_GES.SELECT);

                // The second command reuses the connection already opened for the GER query. The
                // adapter leaves an already open connection open for it.
                SqlCeCommand comando1 = new SqlCeCommand(sqlSelectMEX, connect);
                SqlCeDataAdapter adp1 = new SqlCeDataAdapter();

                comando1.Parameters.AddWithValue("@PROGR", progressivoPescata);
                comando1.Parameters.AddWithValue("@IR", App.GB.ir);

                adp1.SelectCommand = comando1;
                // The second Fill appends to the same EXIST table, so Tables[0] now holds GER rows
                // plus GES rows. The count below is therefore the combined total, and a true set
                // by GER stays true.
                adp1.Fill(ds, "EXIST");
                if (ds.Tables[0] != null)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        result = true;
                    }

                }

            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                connect.Close();
            }

            return result;
        }

      
        /// <summary>
        /// Loads the operation being edited through SELECTPESCATABYPROGR into a table named
        /// MV2JFAR. Like the other list queries, it returns a DataSet without that table if the
        /// query fails.
        /// </summary>
        public DataSet selectPescataToUpdate(string progr)
        {
            DataSet dsFar = new DataSet();
            try
            {
                SqlCeConnection connect = new SqlCeConnection(App.GB.connstr);
                core.sqlString s = new core.sqlString();
                String sqlSelectMEX = s.getSqlString(Resources.T_MV2J_FAR_NEW.SELECTPESCATABYPROGR);

                SqlCeCommand comando = new SqlCeCommand(sqlSelectMEX, connect);
                SqlCeDataAdapter adp = new SqlCeDataAdapter();
                connect.Open();
                comando.Parameters.AddWithValue("@PROGR", progr);
                adp.SelectCommand = comando;
                adp.Fill(dsFar, "MV2JFAR");
                connect.Close();

            }
            catch (Exception e)
            {

                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            return dsFar;
        }

        /// <summary>
        /// Restituisce una stringa con i dati della pescata corrispondente al progressivo passato
        /// la sezione CR è presente se il campo PROGR_COR è valorizzato
        /// </summary>
        /// <returns></returns>
        public string restituisceMessaggio(string progr)
        {
            DataSet dsFar = new DataSet();
            string datiPescate = "";
            try
            {
                SqlCeConnection connect = new SqlCeConnection(App.GB.connstr);
                // Every column is read so that both the correction fields (PROGR_COR, DATA_COR)
                // and the operation fields are available to the string built below.
                SqlCeCommand comando = new SqlCeCommand("SELECT * FROM MV2J_FAR WHERE PROGR=@PROGR", connect);
                SqlCeDataAdapter adp = new SqlCeDataAdapter();
                comando.Parameters.AddWithValue("@PROGR", progr);
                connect.Open();
                adp.SelectCommand = comando;
                adp.Fill(dsFar, "OPERAZIONEPESCA");
                connect.Close();
            }
            catch (Exception exc)
            {
                core.Log.LogWrite(exc.Message, core.Log.logType.error);
                // Unlike most methods here, the error is logged through core.Log and rethrown
                // rather than shown, so the caller decides how a failed message build is handled.
                throw exc;
            }

            // No rows gives an empty string, with neither a CR nor a DT section.
            if ((dsFar.Tables.Count != 0) && (dsFar.Tables[0].Rows.Count != 0))
            {
                if (dsFar.Tables[0].Rows[0]["PROGR_COR"] != DBNull.Value)
                {
                    // The CR section uses the first row only: PROGR, DATA_COR, ZONA_FAO, AREA_GSA,
                    // AREA_GFCM and ID_TRIP. Each is passed through
                    // SostituisciCaratteriNonPermessiXml together with its trailing semicolon.
                    datiPescate += "<CR>";

                    datiPescate += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsFar.Tables[0].Rows[0]["PROGR"].ToString() + ";");
                    datiPescate += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(elneTo.businessLayer.Utility.getDataFormattata(dsFar.Tables[0].Rows[0]["DATA_COR"]) + ";");
                    datiPescate += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsFar.Tables[0].Rows[0]["ZONA_FAO"].ToString() + ";");
                    datiPescate += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsFar.Tables[0].Rows[0]["AREA_GSA"].ToString() + ";");
                    datiPescate += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsFar.Tables[0].Rows[0]["AREA_GFCM"].ToString() + ";");
                    datiPescate += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsFar.Tables[0].Rows[0]["ID_TRIP"].ToString() + ";");

                    datiPescate += "</CR>";
                }

                datiPescate += "<DT>";

                // Each row then adds 17 semicolon-terminated fields inside DT, with no other
                // separator between rows. The fields are PROGR, LR, IS, DA_TI, LT, LG,
                // FLAG_POSIZIONE, DA_TI_FINE, the six FAO parts, AREA_GSA, AREA_GFCM and ID_TRIP.
                for (int indiceRighe = 0; indiceRighe < dsFar.Tables[0].Rows.Count; indiceRighe++)
                {
                    var zonaFao = dsFar.Tables[0].Rows[indiceRighe]["ZONA_FAO"].ToString();
                    string faoCategoriaCattura, faoDivisione, faoSottodivisione, faoSottozona, faoUnitaFunzSt, faoSottounitaSt;
                    // A NULL ZONA_FAO also reads as an empty string through ToString. Both cases
                    // yield six empty parts, so every row keeps the same field count.
                    if (zonaFao != "")
                    {
                        var faoArray = splitZonaFao(zonaFao);
                        faoCategoriaCattura = faoArray.ElementAt(0);
                        faoDivisione = faoArray.ElementAt(1);
                        faoSottodivisione = faoArray.ElementAt(2);
                        faoSottozona = faoArray.ElementAt(3);
                        faoUnitaFunzSt = faoArray.ElementAt(4);
                        faoSottounitaSt = faoArray.ElementAt(5);
                    }
                    else
                    {
                        faoCategoriaCattura = "";
                        faoDivisione = "";
                        faoSottodivisione = "";
                        faoSottozona = "";
                        faoUnitaFunzSt = "";
                        faoSottounitaSt = "";
                    }

                    datiPescate += dsFar.Tables[0].Rows[indiceRighe]["PROGR"].ToString() + ";";
                    datiPescate += dsFar.Tables[0].Rows[indiceRighe]["LR"].ToString() + ";";
                    datiPescate += dsFar.Tables[0].Rows[indiceRighe]["IS"].ToString() + ";";
                    // getDataFormattata receives the raw column value, including DBNull when
                    // DA_TI_FINE was stored as NULL.
                    datiPescate += elneTo.businessLayer.Utility.getDataFormattata(dsFar.Tables[0].Rows[indiceRighe]["DA_TI"]) + ";";
                    datiPescate += dsFar.Tables[0].Rows[indiceRighe]["LT"].ToString() + ";";
                    datiPescate += dsFar.Tables[0].Rows[indiceRighe]["LG"].ToString() + ";";
                    datiPescate += dsFar.Tables[0].Rows[indiceRighe]["FLAG_POSIZIONE"].ToString() + ";";
                    datiPescate += elneTo.businessLayer.Utility.getDataFormattata(dsFar.Tables[0].Rows[indiceRighe]["DA_TI_FINE"]) + ";";
                    datiPescate += faoCategoriaCattura + ";";
                    datiPescate += faoDivisione + ";";
                    datiPescate += faoSottodivisione + ";";
                    datiPescate += faoSottozona + ";";
                    datiPescate += faoUnitaFunzSt + ";";
                    datiPescate += faoSottounitaSt + ";";
                    datiPescate += dsFar.Tables[0].Rows[indiceRighe]["AREA_GSA"].ToString() + ";";
                    datiPescate += dsFar.Tables[0].Rows[indiceRighe]["AREA_GFCM"].ToString() + ";";
                    datiPescate += dsFar.Tables[0].Rows[indiceRighe]["ID_TRIP"].ToString() + ";";

                }

                datiPescate += "</DT>";
            }
            return datiPescate;
        }

        /// <summary>
        /// Splits a dotted zone code into exactly six parts, padding missing ones with empty
        /// strings and dropping any beyond the sixth. For example, "a.b.c" gives a, b, c and three
        /// empty strings, and "a.b.c.d.e.f.g" loses g.
        /// </summary>
        private System.Collections.Generic.List<string> splitZonaFao(string zonaFao)
        {
            var zonaFaoArray = new System.Collections.Generic.List<string>();
            string[] tmp = zonaFao.Split('.');
            for (int i = 0; i < 6; i++)
            {
                // This is the same test as i < tmp.Length, so index i exists in the split array.
                if (tmp.Length >= i + 1)
                {
                    zonaFaoArray.Add(tmp[i]);
                }
                else
                {
                    zonaFaoArray.Add("");
                }
            }
            return zonaFaoArray;
        }

        public string insertNuovaPescataNoTr(string IR, DateTime DA_TI, string IS, Boolean flagUltimaPescata, string COD_INVIO, string CF, Boolean flagTonnoRosso, Boolean flagPartner, string progr_gea, string durata, string numOperazioni, string lt, string lg, string flagPosizione, string areaGSA, string areaGFCM, string zonaFao, Boolean oreDodici, string flagOre12)
        {
            int progressivoPesca = 0;

            SqlCeConnection connect = null;
            try
            {
                connect = new SqlCeConnection(App.GB.connstr);
                core.sqlString s = new core.sqlString();
                String sqlSelectMEX = s.getSqlString(Resources.T_MV2J_FAR.INSERT);

                SqlCeCommand comando = new SqlCeCommand(sqlSelectMEX, connect);
                comando.Parameters.AddWithValue("@IR", IR);
                comando.Parameters.AddWithValue("@DA_TI", DA_TI);
                comando.Parameters.Add("@IS", SqlDbType.DateTime).Value = DBNull.Value;
                if (flagUltimaPescata)
                {
                    comando.Parameters.AddWithValue("@LR", "1");
                }
                else
                {
                    comando.Parameters.AddWithValue("@LR", "0");
                }
                if (!Utility_di_validazione.isEmpty(durata))
                {
                    // The end time is start plus durata hours, as in the other insert. An empty
                    // durata leaves DA_TI_FINE NULL.
                    DateTime fine = DA_TI.AddHours(Convert.ToDouble(durata));
                    comando.Parameters.AddWithValue("@DA_TI_FINE", fine);
                }
                else
                {
                    comando.Parameters.Add("@DA_TI_FINE", SqlDbType.DateTime).Value = DBNull.Value;
                }
                comando.Parameters.Add("@COD_INVIO", SqlDbType.Int).Value = DBNull.Value;
                comando.Parameters.AddWithValue("@CF", CF);
                comando.Parameters.AddWithValue("@LT", lt);
                comando.Parameters.AddWithValue("@LG", lg);
                comando.Parameters.AddWithValue("@FLAG_POSIZIONE", flagPosizione);
                // The trip identifier again comes from App.GB.codiceUnivocoPartenza. The noon
                // queries match ID_TRIP against the trip their caller passes.
                comando.Parameters.AddWithValue("@ID_TRIP", App.GB.codiceUnivocoPartenza);
                if (!Utility_di_validazione.isEmpty(areaGSA) || !String.IsNullOrEmpty(areaGSA))
                {
                    comando.Parameters.AddWithValue("@AREA_GSA", areaGSA);
                }
                else
                {
                    comando.Parameters.Add("@AREA_GSA", SqlDbType.NVarChar).Value = DBNull.Value;
                }
                if (!Utility_di_validazione.isEmpty(areaGFCM) || !String.IsNullOrEmpty(areaGFCM))
                {
                    comando.Parameters.AddWithValue("@AREA_GFCM", areaGFCM);
                }
                else
                {
                    comando.Parameters.Add("@AREA_GFCM", SqlDbType.NVarChar).Value = DBNull.Value;
                }
                if (!Utility_di_validazione.isEmpty(zonaFao) || !String.IsNullOrEmpty(zonaFao))
                {
                    comando.Parameters.AddWithValue("@ZONA_FAO", zonaFao);
                }
                else
                {
                    comando.Parameters.Add("@ZONA_FAO", SqlDbType.NVarChar).Value = DBNull.Value;
                }
                if (flagTonnoRosso)
                {
                    comando.Parameters.AddWithValue("@FLAG_TONNOROSSO", "1");
                }
                else
                {
                    comando.Parameters.AddWithValue("@FLAG_TONNOROSSO", "0");
                }
                if (flagPartner)
                {
                    comando.Parameters.AddWithValue("@FLAG_PARTNER", "1");
                }
                else
                {
                    comando.Parameters.AddWithValue("@FLAG_PARTNER", "0");
                }
                // flagOre12 is stored exactly as given. dataPrimaOre12, dataDopoOre12 and
                // PrendeDataPrimaOre12 match FLAG_POSIZIONE12 = 'SI', so only that exact text
                // marks a noon position for them.
                comando.Parameters.AddWithValue("@FLAG_POSIZIONE12", flagOre12);
                connect.Open();

                comando.ExecuteNonQuery();
                SqlCeCommand cmd = connect.CreateCommand();
                cmd.CommandText = "SELECT @@IDENTITY";
                // The identity must be read on this connection right after the insert, before it
                // is closed in the finally block.
                progressivoPesca = Convert.ToInt32(cmd.ExecuteScalar());

                //se la posizione è quella di mezzogiorno non inserisco il gear
                //Il gear sarà inserito la prima volta nel momento in cui viene effettuato un calo!
                if (!oreDodici)
                {
                    DL_MV2JFGEA daoGear = new DL_MV2JFGEA();
                    // The gear row is tied to the new PROGR, as in insertNuovaPescata.
                    daoGear.inserisciAttrezzoPescata(IR, progressivoPesca, progr_gea, durata, numOperazioni);
                }
            }
            catch (SqlCeException sqlCeException)
            {
                // Only this ErrorCode shows the invalid-date message. Other SqlCeExceptions return
                // silently with the current progressivoPesca.
                if (sqlCeException.ErrorCode == -2147467259)
                    MessageBoxEx.Show("La data inserita non è valida.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                //chiudo la connessione per poterne aprire un'altra all'iterno di questa funzione
                if (connect != null) //chiudo la connessione solo se è aperta
                {
                    connect.Close();
                }
            }


            return Convert.ToString(progressivoPesca);
        }

        /// <summary>
        /// Same steps and error handling as updatePescata, but with the T_MV2J_FAR UPDATE
        /// statement, which also takes LT and LG.
        /// </summary>
        public void updatePescataNoTr(DateTime DA_TI, Boolean flagUltimaPescata, Boolean flagPartner,
string GE, string durata, string numeroOperazioni, Boolean flagGesGer, string lt, string lg, string flagPosizione, string cf, string areaGSA, string areaGFCM, string zonaFao)
        {
            int result = 0;

            SqlCeConnection connect = null;
            try
            {
                connect = new SqlCeConnection(App.GB.connstr);
                connect.Open();
                core.sqlString s = new core.sqlString();
                String sqlSelectMEX = s.getSqlString(Resources.T_MV2J_FAR.UPDATE);

                SqlCeCommand comando = new SqlCeCommand(sqlSelectMEX, connect);
                comando.Parameters.AddWithValue("@DA_TI", DA_TI);
                comando.Parameters.AddWithValue("@LT", lt);
                comando.Parameters.AddWithValue("@LG", lg);
                comando.Parameters.AddWithValue("@CF", cf);
                comando.Parameters.AddWithValue("@FLAG_POSIZIONE", flagPosizione);
                // Here the GSA and GFCM areas are tested only with String.IsNullOrEmpty. A null or
                // empty value stores NULL, and anything else, blanks included, is stored as given.
                if (!String.IsNullOrEmpty(areaGSA))
                {
                    comando.Parameters.AddWithValue("@AREA_GSA", areaGSA);
                }
                else
                {
                    comando.Parameters.Add("@AREA_GSA", SqlDbType.NVarChar).Value = DBNull.Value;

                }
                if (!String.IsNullOrEmpty(areaGFCM))
                {
                    comando.Parameters.AddWithValue("@AREA_GFCM", areaGFCM);
                }
                else
                {
                    comando.Parameters.Add("@AREA_GFCM", SqlDbType.NVarChar).Value = DBNull.Value;

                }
                if (!Utility_di_validazione.isEmpty(zonaFao) || !String.IsNullOrEmpty(zonaFao))
                {
                    comando.Parameters.AddWithValue("@ZONA_FAO", zonaFao);
                }
                else
                {
                    comando.Parameters.Add("@ZONA_FAO", SqlDbType.NVarChar).Value = DBNull.Value;
                }

                if (flagUltimaPescata)
                {
                    comando.Parameters.AddWithValue("@LR", "1");
                }
                else
                {
                    comando.Parameters.AddWithValue("@LR", "0");
                }
                if (!Utility_di_validazione.isEmpty(durata))
                {
                    DateTime fine = DA_TI.AddHours(Convert.ToDouble(durata));
                    comando.Parameters.AddWithValue("@DA_TI_FINE", fine);
                }
                else
                {
                    comando.Parameters.Add("@DA_TI_FINE", SqlDbType.DateTime).Value = DBNull.Value;
                }
                if (flagPartner)
                {
                    comando.Parameters.AddWithValue("@FLAG_PARTNER", "1");
                }
                else
                {
                    comando.Parameters.AddWithValue("@FLAG_PARTNER", "0");
                }

                // The key is App.GB.progressivoPescata, exactly as in updatePescata.
                comando.Parameters.AddWithValue("@PROGR", App.GB.progressivoPescata);

                //Se è stato desellezionato "nave partner" verranno cancellati i rispettivi 
                //record da PFP!
                if (isPescataConNavePartner(App.GB.progressivoPescata) && !flagPartner)
                {
                    // The partner check precedes the UPDATE so it still sees the stored
                    // FLAG_PARTNER. Partner rows go only when that flag was "1" and flagPartner is
                    // now false.
                    DL_MV2JFPFP daoPFP = new DL_MV2JFPFP();
                    daoPFP.deleteByProgrPescata(App.GB.progressivoPescata);

                }

                result = comando.ExecuteNonQuery();

                //Se è stato desellezionato "ges/ger" verranno cancellati i rispettivi 
                //record da geaGer e geaGes
                if (isPescataConAttrezzoGesGer(App.GB.progressivoPescata) && !flagGesGer)
                {
                    // Runs after the UPDATE and clears the GES and GER rows when the stored
                    // GES_GER flag is "1" and flagGesGer is false.
                    DL_MV2JFGEA_GES daoGes = new DL_MV2JFGEA_GES();
                    daoGes.deleteGerByProgrPescata(App.GB.progressivoPescata);
                    DL_MV2JFGEA_GER daoGer = new DL_MV2JFGEA_GER();
                    daoGer.deleteGerByProgrPescata(App.GB.progressivoPescata);
                }

                DL_MV2JFGEA daoGear = new DL_MV2JFGEA();

                // The gear row gets the new number of operations and the new duration last.
                daoGear.updateAttrezzoPescata(App.GB.progressivoPescata, numeroOperazioni, durata);


            }
            catch (Exception e)
            {
                throw new Exception("Errore nell'aggiornamento della specie da rigettare. Impossibile Proseguire. Err: " + e.Message);
            }
            finally
            {
                //chiudo la connessione per poterne aprire un'altra all'iterno di questa funzione
                if (connect != null) //chiudo la connessione solo se è aperta
                {
                    connect.Close();
                }
            }
        }

        /// <summary>
        /// Joins the operation to its gear rows, and through the gear code to MV2JATT2. Returns
        /// true only when the first joined row has CODE1 equal to "55".
        /// </summary>
        public Boolean isPescataConAttrezzoPalangaro(string progressivoPescata)
        {
            Boolean result = false;
            SqlCeConnection connect = null;
            DataSet ds = new DataSet();
            try
            {
                connect = new SqlCeConnection(App.GB.connstr);
                core.sqlString s = new core.sqlString();
                String sqlSelectMEX = "SELECT     ATT.CODE1 FROM         MV2J_FAR AS FAR INNER JOIN MV2JFGEA AS GEA ON FAR.PROGR = GEA.PROGR INNER JOIN MV2JATT2 AS ATT ON GEA.GE = ATT.CODE2 WHERE     (FAR.PROGR = @PROGR)";

                SqlCeCommand comando = new SqlCeCommand(sqlSelectMEX, connect);
                SqlCeDataAdapter adp = new SqlCeDataAdapter();
                connect.Open();
                comando.Parameters.AddWithValue("@PROGR", progressivoPescata);

                adp.SelectCommand = comando;
                adp.Fill(ds, "EXIST");
                if (ds.Tables[0] != null)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        // With several gear rows, only the first one returned is compared. No
                        // match or an error gives false.
                        if (ds.Tables[0].Rows[0]["CODE1"].ToString().Equals("55"))
                            result = true;
                        else
                            result = false;
                    }

                }

                connect.Close();
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                connect.Close();
            }
            return result;
        }

        /// <summary>
        /// Uses the same join as isPescataConAttrezzoPalangaro, but returns the DENOM text of the
        /// first matching row. Returns an empty string when there is none or the query fails.
        /// </summary>
        public string getAttrezzoByProgPescata(string progressivoPescata)
        {
            string result = "";
            SqlCeConnection connect = null;
            DataSet ds = new DataSet();
            try
            {
                connect = new SqlCeConnection(App.GB.connstr);
                core.sqlString s = new core.sqlString();
                String sqlSelectMEX = "SELECT     ATT.DENOM FROM         MV2J_FAR AS FAR INNER JOIN MV2JFGEA AS GEA ON FAR.PROGR = GEA.PROGR INNER JOIN MV2JATT2 AS ATT ON GEA.GE = ATT.CODE2 WHERE     (FAR.PROGR = @PROGR)";

                SqlCeCommand comando = new SqlCeCommand(sqlSelectMEX, connect);
                SqlCeDataAdapter adp = new SqlCeDataAdapter();
                connect.Open();
                comando.Parameters.AddWithValue("@PROGR", progressivoPescata);

                adp.SelectCommand = comando;
                adp.Fill(ds, "EXIST");
                if (ds.Tables[0] != null)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        result = ds.Tables[0].Rows[0]["DENOM"].ToString();
                    }

                }

                connect.Close();
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                connect.Close();
            }
            return result;
        }

        public DateTime dataPrimaPescataDelViaggio(string dataPartenza)
        {
            DataSet dsPescata = new DataSet();
            // Default result when no operation starts on or after dataPartenza, or when the query
            // fails: the current GPS local time plus one hour.
            DateTime data = App.GB.gpsLocalTime.AddHours(1);
            try
            {
                SqlCeConnection connect = new SqlCeConnection(App.GB.connstr);
                connect.Open();
                string statement = "";
                // Style 103 in CONVERT reads @DATA_PARTENZA as day/month/year text, so callers
                // must pass the date in that form. A null argument is bound as an empty string.
                statement = "SELECT MIN(DA_TI) AS DATA FROM MV2J_FAR WHERE DA_TI >= CONVERT(DATETIME, @DATA_PARTENZA, 103) ";
                SqlCeCommand cmd = new SqlCeCommand(statement, connect);
                cmd.Parameters.AddWithValue("@DATA_PARTENZA", dataPartenza ?? "");
                SqlCeDataAdapter adp = new SqlCeDataAdapter();
                adp.SelectCommand = cmd;
                adp.Fill(dsPescata, "DATA");

                DataTable dt = dsPescata.Tables["DATA"];
                if ((dsPescata.Tables.Count != 0) && (dsPescata.Tables[0].Rows.Count != 0))
                {
                    // MIN yields one row even when nothing matches, holding NULL. This check,
                    // rather than the row count, is what keeps the default.
                    if ((dt.Rows[0][0] != null) && (!dt.Rows[0][0].Equals(DBNull.Value)))
                    {
                        data = (DateTime)dt.Rows[0][0];
                    }
                }

            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            return data;
        }

        /// <summary>
        /// Returns true when the trip already has a noon-flagged operation at or before
        /// dataPartenza. No such row, or an error, gives false.
        /// </summary>
        public bool dataPrimaOre12(string dataPartenza, string viaggioInCorso)
        {
            DataSet dsPescata = new DataSet();
            string statement;
            try
            {
                SqlCeConnection connect = new SqlCeConnection(App.GB.connstr);
                connect.Open();
                statement = "";
                // Both bounds include equality. A noon row exactly at dataPartenza makes this
                // method true and dataDopoOre12 false.
                statement = "SELECT DA_TI AS DATA FROM MV2J_FAR WHERE DA_TI <= CONVERT(DATETIME, @DATA_PARTENZA, 103) AND FLAG_POSIZIONE12 = 'SI' AND ID_TRIP = @ID_TRIP";
                SqlCeCommand cmd = new SqlCeCommand(statement, connect);
                cmd.Parameters.AddWithValue("@DATA_PARTENZA", dataPartenza ?? "");
                cmd.Parameters.AddWithValue("@ID_TRIP", viaggioInCorso ?? "");
                SqlCeDataAdapter adp = new SqlCeDataAdapter();
                adp.SelectCommand = cmd;
                adp.Fill(dsPescata, "DATA");

                DataTable dt = dsPescata.Tables["DATA"];
                if ((dsPescata.Tables.Count != 0) && (dsPescata.Tables[0].Rows.Count != 0))
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            return false;
        }

        /// <summary>
        /// Opposite polarity to dataPrimaOre12: returns false when a noon-flagged operation of the
        /// trip exists at or after dataPartenza, and true when none does.
        /// </summary>
        public bool dataDopoOre12(string dataPartenza, string viaggioInCorso)
        {
            DataSet dsPescata = new DataSet();
            string statement;
            try
            {
                SqlCeConnection connect = new SqlCeConnection(App.GB.connstr);
                connect.Open();
                statement = "";
                statement = "SELECT DA_TI AS DATA FROM MV2J_FAR WHERE DA_TI >= CONVERT(DATETIME, @DATA_PARTENZA, 103) AND FLAG_POSIZIONE12 = 'SI' AND ID_TRIP = @ID_TRIP";
                SqlCeCommand cmd = new SqlCeCommand(statement, connect);
                cmd.Parameters.AddWithValue("@DATA_PARTENZA", dataPartenza ?? "");
                cmd.Parameters.AddWithValue("@ID_TRIP", viaggioInCorso ?? "");
                SqlCeDataAdapter adp = new SqlCeDataAdapter();
                adp.SelectCommand = cmd;
                adp.Fill(dsPescata, "DATA");

                DataTable dt = dsPescata.Tables["DATA"];
                if ((dsPescata.Tables.Count != 0) && (dsPescata.Tables[0].Rows.Count != 0))
                {
                    return false;
                }

            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            // Reached both when no row matched and after an error's message box, so a failed query
            // also yields true.
            return true;
        }

        /// <summary>
        /// Uses the same filter as dataPrimaOre12, but returns the DA_TI of the first row returned.
        /// </summary>
        public DateTime PrendeDataPrimaOre12(string dataPartenza, string viaggioInCorso)
        {
            DataSet dsPescata = new DataSet();
            // new DateTime() is DateTime.MinValue. It is what the method returns when nothing
            // matches, when the value is NULL, or when the query fails.
            DateTime data = new DateTime();
            try
            {
                SqlCeConnection connect = new SqlCeConnection(App.GB.connstr);
                connect.Open();
                string statement = "";
                statement = "SELECT DA_TI AS DATA FROM MV2J_FAR WHERE DA_TI <= CONVERT(DATETIME, @DATA_PARTENZA, 103) AND FLAG_POSIZIONE12 = 'SI' AND ID_TRIP = @ID_TRIP";
                SqlCeCommand cmd = new SqlCeCommand(statement, connect);
                cmd.Parameters.AddWithValue("@DATA_PARTENZA", dataPartenza ?? "");
                cmd.Parameters.AddWithValue("@ID_TRIP", viaggioInCorso ?? "");
                SqlCeDataAdapter adp = new SqlCeDataAdapter();
                adp.SelectCommand = cmd;
                adp.Fill(dsPescata, "DATA");

                DataTable dt = dsPescata.Tables["DATA"];
                if ((dsPescata.Tables.Count != 0) && (dsPescata.Tables[0].Rows.Count != 0))
                {
                    if ((dt.Rows[0][0] != null) && (!dt.Rows[0][0].Equals(DBNull.Value)))
                    {
                        data = (DateTime)dt.Rows[0][0];
                    }
                }

            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            return data;
        }


        /// <summary>
        /// Counts operations whose DA_TI is exactly noon of the current GPS local day. Any count
        /// other than "0" gives true. No ID_TRIP filter is applied, so a noon row from any trip
        /// counts.
        /// </summary>
        public bool isPescataConPosizioneDodici()
        {
            Boolean result = false;
            SqlCeConnection connect = null;
            DataSet ds = new DataSet();
            // The it-IT culture fixes the date separator to a slash, so the text matches the
            // day/month/year layout that style 103 expects, whatever the machine culture.
            string momentoAttuale = App.GB.gpsLocalTime.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT")) + " 12:00:00";
            try
            {
                connect = new SqlCeConnection(App.GB.connstr);
                // Equality means only a stored DA_TI of exactly 12:00:00 counts. A position saved
                // at 12:00:30 on the same day would give a count of 0.
                string statement = "SELECT COUNT(PROGR) AS PROGR FROM MV2J_FAR WHERE DA_TI = CONVERT(DATETIME, '" + momentoAttuale + "', 103) ";
                SqlCeCommand cmd = new SqlCeCommand(statement, connect);
                SqlCeDataAdapter adp = new SqlCeDataAdapter();
                connect.Open();

                adp.SelectCommand = cmd;
                adp.Fill(ds, "EXIST");
                if (ds.Tables[0] != null)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        // COUNT always returns one row, so the decision rests on its value. "0"
                        // means no noon operation today.
                        if (!ds.Tables[0].Rows[0]["PROGR"].ToString().Equals("0"))
                            result = true;

                    }

                }

                connect.Close();
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                connect.Close();
            }
            return result;
        }

    }
}
