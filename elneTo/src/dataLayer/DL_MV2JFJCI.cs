/*
 * Manages the header rows of table MV2JFJCI for a catch PROGR, holding date, latitude, longitude,
 * position flag and three optional area codes. insert adds a header, reads its identity value back
 * on the same connection and creates a matching DL_MV2JFJCI_SPE row with zero quantities.
 * restituisceMessaggio renders each header as a BH element whose nested part comes from
 * DL_MV2JFJCI_SPE. deleteByProgrPescata removes the child rows first and then the header. select,
 * selectPescataToUpdate, update and the catch in insert show errors in a message box instead of
 * throwing.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using elneTo.dataLayer.businessLayer;

namespace elneTo.dataLayer
{
    /// <summary>
    /// Holds no fields; every method builds its own connection from App.GB.connstr.
    /// </summary>
    class DL_MV2JFJCI
    {
        /// <summary>
        /// Returns the identity of the new header as a string, or "" if the failure came before it
        /// was read. On any error, a message box is shown and the method returns normally.
        /// </summary>
        public string insert(string IR, string progressivoPescata, DateTime DA_TI, string lt, string lg, string flag, string areaGSA, string areaGFCM, string zonaFao)
        {
            string codiceICIS = "";
            SqlCeConnection conn = null;
            DL_MV2JFJCI_SPE dl_mv2jfjci_spe = new DL_MV2JFJCI_SPE();

            try
            {
                conn = new SqlCeConnection(App.GB.connstr);

                //Campi AREA_GSA, AREA_GFCM e ZONA_FAO
                elneTo.core.sqlString objM = new core.sqlString();
                // The INSERT resource text expects the AREA_GSA, AREA_GFCM and ZONA_FAO parameters
                // in addition to the position fields.
                string sqlString = objM.getSqlString(elneTo.Resources.T_MV2JFJCI.INSERT);

                SqlCeCommand cmd = new SqlCeCommand(sqlString, conn);
                cmd.Parameters.AddWithValue("@IR", IR);
                cmd.Parameters.AddWithValue("@DA_TI", DA_TI);
                cmd.Parameters.AddWithValue("@LT", lt);
                cmd.Parameters.AddWithValue("@LG", lg);
                cmd.Parameters.AddWithValue("@FLAG_POSIZIONE", flag);

                // The value is bound as given unless both Utility_di_validazione.isEmpty and
                // string.IsNullOrEmpty report it empty; only then does the column receive a DBNull
                // typed as NVarChar.
                if (!Utility_di_validazione.isEmpty(areaGSA) || !string.IsNullOrEmpty(areaGSA))
                {
                    cmd.Parameters.AddWithValue("@AREA_GSA", areaGSA);
                }
                else
                {
                    cmd.Parameters.Add("@AREA_GSA", SqlDbType.NVarChar).Value = DBNull.Value;
                }

                if (!Utility_di_validazione.isEmpty(areaGFCM) || !string.IsNullOrEmpty(areaGFCM))
                {
                    cmd.Parameters.AddWithValue("@AREA_GFCM", areaGFCM);
                }
                else
                {
                    cmd.Parameters.Add("@AREA_GFCM", SqlDbType.NVarChar).Value = DBNull.Value;
                }

                if (!Utility_di_validazione.isEmpty(zonaFao) || !string.IsNullOrEmpty(zonaFao))
                {
                    cmd.Parameters.AddWithValue("@ZONA_FAO", zonaFao);
                }
                else
                {
                    cmd.Parameters.Add("@ZONA_FAO", SqlDbType.NVarChar).Value = DBNull.Value;
                }

                // Parameters are added by name, so adding @PROGR last does not change how they
                // bind to the statement.
                cmd.Parameters.AddWithValue("@PROGR", progressivoPescata);

                conn.Open();
                cmd.ExecuteNonQuery();

                SqlCeCommand newHereCommand = conn.CreateCommand();
                // @@IDENTITY is read on the same open connection right after the insert, so it
                // returns the identity generated by that insert; any other insert run on this
                // connection in between would change the value.
                newHereCommand.CommandText = "SELECT @@IDENTITY";
                // The identity is converted to a string, and that string becomes the codiceICIS
                // value passed to the child row and returned to the caller.
                codiceICIS = Convert.ToString(newHereCommand.ExecuteScalar());

                DL_MV2JFGEA dl_mv2jfgea = new DL_MV2JFGEA();
                // The gear code of the catch is looked up here so that the child row created next
                // carries it.
                string arteGEA = dl_mv2jfgea.codiceAttrezzoPescata(progressivoPescata);

                //Insert degli SPE per questa tabella in modo da gestire anche i pesci transitati.
                dl_mv2jfjci_spe.insert(IR, progressivoPescata, codiceICIS, "BFT", 0, 0, 0, 0, arteGEA, "EST", 0, 0, areaGSA, areaGFCM, zonaFao, 0, 0);
            }
            catch (Exception ex)
            {
                // Once the identity has been read, a later failure, for example in the child
                // insert, still returns that identity.
                MessageBoxEx.Show(ex.Message, "Errore");
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
            return codiceICIS;
        }

        /// <summary>
        /// Emits one BH block per MV2JFJCI row of the PROGR: a DT part with the formatted DA_TI,
        /// LT, LG and FLAG_POSIZIONE, each ending in ';', followed by the nested text from
        /// DL_MV2JFJCI_SPE.
        /// </summary>
        public string restituisceMessaggio(string progr, string zonaFao)
        {
            string dati = "";
            DataSet ds = new DataSet();
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                string select = "SELECT * FROM MV2JFJCI WHERE PROGR=@PROGR ";
                SqlCeCommand command = new SqlCeCommand(select, conn);
                command.Parameters.AddWithValue("@PROGR", progr);

                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                conn.Open();
                adapter.SelectCommand = command;
                adapter.Fill(ds, "FJCI");
                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            dati += "<BH><DT>";
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(elneTo.businessLayer.Utility.getDataFormattata(ds.Tables[0].Rows[i]["DA_TI"]) + ";");
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["LT"].ToString() + ";");
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["LG"].ToString() + ";");
                            dati += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["FLAG_POSIZIONE"].ToString() + ";");
                            dati += "</DT>";

                            //Inserimento del contributo dello zoom SPE
                            DL_MV2JFJCI_SPE dl_mv2jfjci_spe = new DL_MV2JFJCI_SPE();
                            // The nested part depends only on progr and zonaFao, so several header
                            // rows of the same PROGR would each repeat identical nested text.
                            dati += dl_mv2jfjci_spe.restituisceMessaggio(progr, zonaFao);

                            dati += "</BH>";
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                elneTo.core.Log.LogWrite(ex.Message, elneTo.core.Log.logType.error);
                // Logs the message and rethrows the same exception object.
                throw ex;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
            return dati;
        }

        /// <summary>
        /// Deletes the child rows through DL_MV2JFJCI_SPE on their own connection first, then the
        /// header rows of the PROGR. The two deletes are not inside one transaction.
        /// </summary>
        public void deleteByProgrPescata(string progrPescata)
        {
            int ris = 0;
            SqlCeConnection conn = null;

            //IMPORTANTE: quando viene fatta la delete su MV2JFJCI viene eliminato anche il collegato MV2JFJCI_SPE
            //quindi non è necessario preoccuparsi di far eliminare prima le quantità collegate alla barca, le quantità
            //verranno eliminate dal trigger che scatta sulla delete di MV2JFJCI_SPE e che eliminerà le quantità collegate
            //al pesce
            DL_MV2JFJCI_SPE dL_mv2jfjci_spe = new DL_MV2JFJCI_SPE();
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                // Runs before this connection opens, so if the child delete throws, the header
                // delete is never attempted.
                dL_mv2jfjci_spe.deleteByProgrPescata(progrPescata);
                conn.Open();

                elneTo.core.sqlString objM = new core.sqlString();
                string sqlString = objM.getSqlString(elneTo.Resources.T_MV2JFJCI.DELETEBYPROGRPESCATA);

                SqlCeCommand cmd = new SqlCeCommand(sqlString, conn);
                cmd.Parameters.AddWithValue("@PROGR", progrPescata);
                ris = cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
                // The thrown exception carries no detail of the original error.
                throw new Exception("Errore nell'eliminazione del record. Impossibile Proseguire. \n");
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Returns the header rows of a PROGR in a table named "MV2JFJCI"; on error, a message box
        /// is shown and the DataSet returned may be empty.
        /// </summary>
        public DataSet select(string progr)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                string select = "SELECT * FROM MV2JFJCI WHERE PROGR=@PROGR ";
                SqlCeCommand command = new SqlCeCommand(select, conn);

                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                conn.Open();

                // The parameter is added after Open, which still works because it only has to
                // exist before Fill runs the command.
                command.Parameters.AddWithValue("@PROGR", progr);
                adapter.SelectCommand = command;
                adapter.Fill(ds, "MV2JFJCI");

                conn.Close();
            }

            catch (Exception error)
            {
                MessageBoxEx.Show(error.Message, "Errore");
            }
            return ds;
        }

        /// <summary>
        /// Loads catch data by PROGR using SQL from the T_MV2J_FAR_NEW resource into a table named
        /// "MV2JFAR"; errors are shown instead of thrown.
        /// </summary>
        public DataSet selectPescataToUpdate(string progr)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);

                elneTo.core.sqlString objM = new core.sqlString();
                string sqlString = objM.getSqlString(elneTo.Resources.T_MV2J_FAR_NEW.SELECTPESCATABYPROGR);


                SqlCeCommand cmd = new SqlCeCommand(sqlString, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();

                cmd.Parameters.AddWithValue("@PROGR", progr);

                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JFAR");
                conn.Close();


            }
            catch (System.Exception error)
            {
                MessageBoxEx.Show(error.Message, "Errore");
            }

            return ds;

        }

        /// <summary>
        /// Rewrites LT, LG, FLAG_POSIZIONE and the three area columns of every header with this
        /// PROGR; DA_TI is left as it is. Returns the number of rows affected, or 0 when an error
        /// is shown.
        /// </summary>
        public int update(string progr, string lt, string lg, string flag, string areaGSA, string areaGFCM, string zonaFao)
        {
            int result = 0;
            try
            {

                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();
                string select = "UPDATE MV2JFJCI SET [LT]=@LT,[FLAG_POSIZIONE]=@FLAG_POSIZIONE, [LG]=@LG , [AREA_GSA]=@AREA_GSA, [AREA_GFCM]=@AREA_GFCM,[ZONA_FAO]=@ZONA_FAO WHERE PROGR=@PROGR ";
                SqlCeCommand cmd = new SqlCeCommand(select, conn);

                cmd.Parameters.AddWithValue("@PROGR", progr);
                cmd.Parameters.AddWithValue("@LT", lt);
                cmd.Parameters.AddWithValue("@LG", lg);
                cmd.Parameters.AddWithValue("@FLAG_POSIZIONE", flag);


                // The same rule as in insert decides when an area value is written as a typed
                // NVarChar DBNull.
                if (!Utility_di_validazione.isEmpty(areaGSA) || !string.IsNullOrEmpty(areaGSA))
                {
                    cmd.Parameters.AddWithValue("@AREA_GSA", areaGSA);
                }
                else
                {
                    cmd.Parameters.Add("@AREA_GSA", SqlDbType.NVarChar).Value = DBNull.Value;
                }

                if (!Utility_di_validazione.isEmpty(areaGFCM) || !string.IsNullOrEmpty(areaGFCM))
                {
                    cmd.Parameters.AddWithValue("@AREA_GFCM", areaGFCM);
                }
                else
                {
                    cmd.Parameters.Add("@AREA_GFCM", SqlDbType.NVarChar).Value = DBNull.Value;
                }

                if (!Utility_di_validazione.isEmpty(zonaFao) || !string.IsNullOrEmpty(zonaFao))
                {
                    cmd.Parameters.AddWithValue("@ZONA_FAO", zonaFao);
                }
                else
                {
                    cmd.Parameters.Add("@ZONA_FAO", SqlDbType.NVarChar).Value = DBNull.Value;
                }

                // With one header per PROGR, result is 1; a PROGR with no header gives 0 without
                // any error.
                result = cmd.ExecuteNonQuery();
                conn.Close();
            }
            catch (System.Exception error)
            {
                MessageBoxEx.Show(error.Message, "Errore");
            }

            return result;

        }

    }
}
