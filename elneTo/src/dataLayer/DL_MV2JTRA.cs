/*
 * Reads and writes transshipment records in the MV2J_TRA table of a local SQL Server Compact
 * database, and turns unsent records into a delimited message for sending. Every method opens its
 * own connection from App.GB.connstr and closes it in a finally block. Most methods catch their
 * own errors, show them in a message box and return an empty result. manageTrasbordo is the single
 * write entry point: it updates the record whose number is held in App.GB.progressivoTrasbordo, or
 * inserts a new one and returns its identity value. Insert and update both clear COD_INVIO, and
 * the unsent-record queries and restituisceMessaggio select rows through that column or through
 * SQL text from sqlString.
 */
using elneTo.core;
using elneTo.Resources;
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;
using elneTo.dataLayer.businessLayer;
using elneTo.businessLayer;
using System.Data.SqlClient;


namespace elneTo.dataLayer
{
    /// <summary>
    /// Holds no state of its own. All the context it needs (connection string, current record
    /// number, trip code) is read from App.GB on each call.
    /// </summary>
    class DL_MV2JTRA
    {
        /// <summary>
        /// Returns the MV2J_TRA rows matching both IR and PROGR in a table named "TRA". On error
        /// the message box is shown and the DataSet comes back with no tables, so callers must
        /// check Tables.Count before indexing.
        /// </summary>
        public DataSet selectTrasbordo(string ir,string progr)
        {
            DataSet dtSet = new DataSet();
            SqlCeConnection con = null;
            try
            {
                con = new SqlCeConnection(App.GB.connstr);

                SqlCeCommand sqlCom = new SqlCeCommand("SELECT * FROM MV2J_TRA WHERE IR=@IR AND PROGR=@PROGR", con);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                sqlCom.Parameters.AddWithValue("@IR", ir);
                sqlCom.Parameters.AddWithValue("@PROGR", progr);
                

                con.Open();

                da.SelectCommand = sqlCom;
                // Fill creates the "TRA" table even when no row matches, so an empty result is a
                // table with zero rows, not a missing table.
                da.Fill(dtSet, "TRA");

            }
            catch (Exception ex)
            {
                // The exception is not rethrown. The caller receives whatever the DataSet held
                // when the failure happened, normally nothing.
                MessageBoxEx.Show("Errore nel recupero del trasbordo.Impossibile proseguire\n" + ex.Message, "Errore",
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            finally
            {
                con.Close();
            }
            return dtSet;

        }

        /// <summary>
        /// Same query as selectTrasbordo but filtered on PROGR alone, used to load a record for
        /// editing. The results go into a table named "TRA".
        /// </summary>
        public DataSet selectTrasbordoModifica(string progr)
        {
            DataSet dtSet = new DataSet();
            SqlCeConnection con = null;
            try
            {
                con = new SqlCeConnection(App.GB.connstr);

                SqlCeCommand sqlCom = new SqlCeCommand("SELECT * FROM MV2J_TRA WHERE PROGR=@PROGR", con);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                sqlCom.Parameters.AddWithValue("@PROGR", progr);


                con.Open();

                da.SelectCommand = sqlCom;
                da.Fill(dtSet, "TRA");

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero del trasbordo in modifica.Impossibile proseguire\n" + ex.Message, "Errore",
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            finally
            {
                con.Close();
            }
            return dtSet;

        }




        /// <summary>
        /// Loads the rows returned by the SELECTTRASBORDONONINVI statement for the given
        /// FLAG_TONNOROSSO value into table "MV2JTRA". esisteTrasbordoNonInviato uses this result
        /// to test for existence.
        /// </summary>
        public DataSet selectTrasbordoNonInviato(String FLAG_TONNOROSSO)
        {
            DataSet dtSet = new DataSet();
            SqlCeConnection con = null;
            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                sqlString sqlSt = new sqlString();
                // The SQL text comes from sqlString under the key
                // T_MV2J_TRA.SELECTTRASBORDONONINVI, and it must declare @FLAG_TONNOROSSO.
                // selectCodiTrasbordoNonInviato runs the same statement.
                string selectCom = sqlSt.getSqlString(T_MV2J_TRA.SELECTTRASBORDONONINVI);


                SqlCeCommand sqlCom = new SqlCeCommand(selectCom,con);
                sqlCom.Parameters.AddWithValue("@FLAG_TONNOROSSO", FLAG_TONNOROSSO);
                SqlCeDataAdapter da =  new SqlCeDataAdapter();

                
                
                con.Open();

                da.SelectCommand = sqlCom;
                da.Fill(dtSet, "MV2JTRA");

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore",
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            finally
            {
                con.Close();
            }
            return dtSet;

        }
        /// <summary>
        /// Runs the same statement as selectTrasbordoNonInviato but returns only one value as a
        /// string: the second column (index 1) of the first row. It returns "" when there are no
        /// rows or on error.
        /// </summary>
        public string selectCodiTrasbordoNonInviato(String tonnoRosso)
        {
            DataSet dtSet = new DataSet();
            String prt = "";
            SqlCeConnection con = null;
            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                sqlString sqlSt = new sqlString();
                string selectCom = sqlSt.getSqlString(T_MV2J_TRA.SELECTTRASBORDONONINVI);


                SqlCeCommand sqlCom = new SqlCeCommand(selectCom, con);
               
                sqlCom.Parameters.AddWithValue("@FLAG_TONNOROSSO", tonnoRosso);
                SqlCeDataAdapter da = new SqlCeDataAdapter();



                con.Open();

                da.SelectCommand = sqlCom;
                // With a single result set, Fill creates exactly one table, so Tables[0] checked
                // below and Tables["PROGR"] read afterwards are the same table.
                da.Fill(dtSet, "PROGR");
                /*verifico che abbia creato almeno una tabella e poi che abbia almento 1 risultato*/
                    if (dtSet.Tables.Count != 0)
                    {
                        // Only the first row is read. If several rows match, the rest are ignored,
                        // so the result depends on the row order the SQL text produces.
                        if (dtSet.Tables[0].Rows.Count != 0)
                        {
                            /*cosi prendo solo il numero di progressivo della prima istanza*/
                            prt = dtSet.Tables["PROGR"].Rows[0][1].ToString();
                        }
                    }

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore",
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            finally
            {
                con.Close();
            }
            return prt;
        }

        /// <summary>
        /// Returns the first column of the first row produced by SELECTCODIPORTOTRASBORDONONINVI
        /// for the given CF. It returns "" when nothing matches or on error.
        /// </summary>
        public string selectCodiPortoTrasbordoNonInviato(String cf)
        {
            DataSet dtSet = new DataSet();
            String prt = "";
            SqlCeConnection con = null;
            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                sqlString sqlSt = new sqlString();
                string selectCom = sqlSt.getSqlString(T_MV2J_TRA.SELECTCODIPORTOTRASBORDONONINVI);


                SqlCeCommand sqlCom = new SqlCeCommand(selectCom, con);

                sqlCom.Parameters.AddWithValue("@CF", cf);
                SqlCeDataAdapter da = new SqlCeDataAdapter();



                con.Open();

                da.SelectCommand = sqlCom;
                da.Fill(dtSet, "PO");
                /*verifico che abbia creato almeno una tabella e poi che abbia almento 1 risultato*/
                if (dtSet.Tables.Count != 0)
                {
                    // For example, if three rows come back, only Rows[0][0] is returned, converted
                    // with ToString, so a DBNull there also yields "".
                    if (dtSet.Tables[0].Rows.Count != 0)
                    {
                        /*cosi prendo solo il codice porto della prima istanza*/
                        prt = dtSet.Tables["PO"].Rows[0][0].ToString();
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore",
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            finally
            {
                con.Close();
            }
            return prt;
        }
        /// <summary>
        /// Loads the rows of SELECTLATLONGTRASBORDONONINVI for the given CF into table "MV2JTRA".
        /// The caller reads the coordinates from that table.
        /// </summary>
        public DataSet selectLatLongTrasbordoNonInviato(String cf)
        {
            DataSet dtSet = new DataSet();
            SqlCeConnection con = null;
            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                sqlString sqlSt = new sqlString();
                string selectCom = sqlSt.getSqlString(T_MV2J_TRA.SELECTLATLONGTRASBORDONONINVI);


                SqlCeCommand sqlCom = new SqlCeCommand(selectCom, con);

                sqlCom.Parameters.AddWithValue("@CF", cf);
                SqlCeDataAdapter da = new SqlCeDataAdapter();



                con.Open();

                da.SelectCommand = sqlCom;
                da.Fill(dtSet, "MV2JTRA");

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore",
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            finally
            {
                // Here the close is guarded, so a failure before the connection object exists does
                // not raise a second exception from the finally block.
                if (con != null)
                {
                    con.Close();
                }
            }
            return dtSet;

        }

        /// <summary>
        /// Returns true only when selectTrasbordoNonInviato gives back at least one table with at
        /// least one row. Because that method handles its own errors and returns an empty DataSet,
        /// a database failure shows up here as false rather than as an exception.
        /// </summary>
        public bool esisteTrasbordoNonInviato(String FLAG_TONNOROSSO)
        {
            /*restitusce un dataset da riempire con i dati*/
            Boolean esiste = false;
            try
            {
                /*metodo select specifico*/
                DataSet dt = selectTrasbordoNonInviato(FLAG_TONNOROSSO);

                // Both checks are needed: a failed query can leave the DataSet with no tables, and
                // a successful one can produce a table with zero rows.
                if (dt.Tables.Count != 0)
                {
                    if (dt.Tables[0].Rows.Count != 0)
                    {
                        esiste = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nella ricerca del trasbordo. Err: " + ex.Message.ToString(), "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            return esiste;
        }


        /// <summary>
        /// Saves the transshipment form. A non-empty App.GB.progressivoTrasbordo means a record is
        /// already being edited, so that record is updated and its number returned unchanged.
        /// Otherwise a new row is inserted and the identity from insertTrasbordo is returned, or ""
        /// if the insert failed. tonnorosso is written only on insert. Update and insert take the
        /// ship-role and country arguments in different positions, and each call here follows its
        /// own callee's order.
        /// </summary>
        public String manageTrasbordo(String ir, String cf, String dateTime, String codicePorto, String IdUETrasbordo,
            String IdRadioTrasbordo, String cbTipoNaveTrasbordo, String codicePaeseTrasbordo, String luogoTrasbordo,
            Boolean flagPosizione, String latitudineTrasbordo, String longitudineTrasbordo, String tonnorosso, String codiceImo)
        {
            String returnProgr = "";
            /*primo controllo se c'è un progr attivo */

            if (!(App.GB.progressivoTrasbordo == ""))
            {
                /*abbiamo il progressivo*/
                returnProgr = App.GB.progressivoTrasbordo;
                // An update returns nothing, so the caller gets back the stored number even if the
                // update failed and only showed a message.
                if (!Utility_di_validazione.isEmpty(returnProgr))
                {
                    /*update*/
                    updateTrasbordo(returnProgr, cf, dateTime, codicePorto, IdUETrasbordo.ToUpper(), IdRadioTrasbordo, cbTipoNaveTrasbordo, codicePaeseTrasbordo, luogoTrasbordo, flagPosizione, latitudineTrasbordo, longitudineTrasbordo, codiceImo);
                }
            }
            else
            {
                /*insert*/
                returnProgr = insertTrasbordo(cf, dateTime, codicePorto, IdUETrasbordo.ToUpper(), IdRadioTrasbordo, codicePaeseTrasbordo, cbTipoNaveTrasbordo, luogoTrasbordo, flagPosizione, latitudineTrasbordo, longitudineTrasbordo,tonnorosso, codiceImo);
            }
            return returnProgr;
        }

        /// <summary>
        /// Rewrites an existing record identified by numeProgr. Two strings select the path:
        /// cbTipoNaveTrasbordo must be "Cedente" or "Ricevente", and luogoTrasbordo must be "Mare"
        /// or "Porto". Both comparisons are exact and case-sensitive. Any other value shows an
        /// error and clears esito, so parameters are left incomplete but the command is never
        /// executed.
        /// </summary>
        private void updateTrasbordo(String numeProgr, String cf, String dateTime, String codicePorto, String IdUETrasbordo,
            String IdRadioTrasbordo, String cbTipoNaveTrasbordo, String codicePaeseTrasbordo, String luogoTrasbordo,
            Boolean flagPosizione, String latitudineTrasbordo, String longitudineTrasbordo, String codiceImo)
        {
            
            // esito gates the ExecuteNonQuery call. Every validation branch below sets it to false
            // instead of returning, so all parameters are still added before the decision is made.
            Boolean esito = true;
            int ret = 0;
            SqlCeConnection con = null;
            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                con.Open();

                sqlString sqlSt = new sqlString();
                String updateCom = "";

                // The ship role picks which sqlString statement is used, and later which
                // counterpart columns (@IRT/@TT/@TC or @RF/@TF/@FC) receive the form values. The
                // statement text and the parameter set must therefore agree on the columns.
                if (cbTipoNaveTrasbordo.Equals("Cedente"))
                {
                    updateCom = sqlSt.getSqlString(T_MV2J_TRA.UPDATENAVERICEVENTETRASBORDO);
                }
                else if(cbTipoNaveTrasbordo.Equals("Ricevente"))
                {
                    updateCom = sqlSt.getSqlString(T_MV2J_TRA.UPDATENAVECEDENTETRASBORDO);
                }
                else
                {
                    MessageBoxEx.Show("Errore nell'aggiornamento del trasbordo. Impossibile Proseguire. \n",
                        "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);


                    esito = false;
                }

                SqlCeCommand sqlCom = new SqlCeCommand(updateCom, con);
                // Convert.ToDateTime parses with the current culture. An unparseable string throws
                // FormatException, which the catch below turns into a message and no update.
                sqlCom.Parameters.AddWithValue("@DA_TI", Convert.ToDateTime(dateTime)); 
                // The position columns and the port are mutually exclusive. At sea, @LT and @LG
                // carry the coordinates, @PO is null and @FLAG_POSI is "1" only when flagPosizione
                // is true. In port, @PO gets the port code and the other three are null.
                if (luogoTrasbordo.Equals("Mare"))
                {
                    sqlCom.Parameters.AddWithValue("@LT", latitudineTrasbordo);
                    sqlCom.Parameters.AddWithValue("@LG", longitudineTrasbordo);
                    sqlCom.Parameters.Add("@PO", System.Data.SqlDbType.NVarChar).Value = DBNull.Value;
                    if (flagPosizione == true)
                    {
                        sqlCom.Parameters.AddWithValue("@FLAG_POSI", "1");
                    }
                    else
                    {
                        sqlCom.Parameters.Add("@FLAG_POSI", System.Data.SqlDbType.NVarChar).Value = DBNull.Value;

                    }
                }
                else if (luogoTrasbordo.Equals("Porto"))
                {
                    sqlCom.Parameters.AddWithValue("@PO", codicePorto);
                    sqlCom.Parameters.Add("@LT", System.Data.SqlDbType.NVarChar).Value = DBNull.Value;
                    sqlCom.Parameters.Add("@LG", System.Data.SqlDbType.NVarChar).Value = DBNull.Value;
                    sqlCom.Parameters.Add("@FLAG_POSI", System.Data.SqlDbType.NVarChar).Value = DBNull.Value;
                }
                else
                {
                    MessageBoxEx.Show("Errore nell'aggiornamento del trasbordo. Impossibile Proseguire. \n",
                        "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);


                    esito = false;
                }
                // Only the counterpart's identifiers are updated. The other side's columns are
                // left as the insert wrote them.
                if (cbTipoNaveTrasbordo.Equals("Cedente"))
                {
                    sqlCom.Parameters.AddWithValue("@IRT", IdUETrasbordo);
                    sqlCom.Parameters.AddWithValue("@TT", IdRadioTrasbordo);
                    sqlCom.Parameters.AddWithValue("@TC", codicePaeseTrasbordo);
                }
                else if(cbTipoNaveTrasbordo.Equals("Ricevente"))
                {
                    sqlCom.Parameters.AddWithValue("@RF", IdUETrasbordo.ToUpperInvariant());
                    sqlCom.Parameters.AddWithValue("@TF", IdRadioTrasbordo);
                    sqlCom.Parameters.AddWithValue("@FC", codicePaeseTrasbordo);
                }
                else
                {
                    MessageBoxEx.Show("Errore nell'aggiornamento del trasbordo. Impossibile Proseguire. \n",
                        "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);


                    esito = false;
                }
                /*per pulizia però se esisteva un codice di invio quando modifichiamo una trasbordo ce lo cancelliamo*/
                sqlCom.Parameters.Add("@COD_INVIO", System.Data.SqlDbType.NVarChar).Value = DBNull.Value;
                /*aggiungo codice IMO*/
                if (!string.IsNullOrWhiteSpace(codiceImo))
                {
                    sqlCom.Parameters.AddWithValue("@CODICE_IMO", codiceImo);
                }
                else
                {
                    sqlCom.Parameters.Add("@CODICE_IMO", System.Data.SqlDbType.NVarChar).Value = DBNull.Value;
                }
                // The record key is added last. With SQL Server Compact parameters are bound by
                // name, so the order of Add calls does not need to match the SQL text.
                sqlCom.Parameters.AddWithValue("@NUME_PROGR", numeProgr);

                // The row count in ret is not checked, so an update that matches no PROGR
                // completes silently.
                if (esito)
                {
                    ret = sqlCom.ExecuteNonQuery();
                }
                
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nell'aggiornamento del trasbordo. Impossibile Proseguire. \n"+ ex.Message,
                   "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

                
                esito = false;
            }
            finally
            {
                con.Close();
            }


        }


        /// <summary>
        /// Inserts a new transshipment and returns its identity value as a string, or "" on any
        /// failure. The own vessel's IR and RC come from the first row of DL_MV2JANAG.select(). The
        /// trip code comes from App.GB.codiceUnivocoPartenza. The counterpart data come from the
        /// form.
        /// </summary>
        private String insertTrasbordo(String cf, String dateTime, String codicePorto, String idUeTrasbordo,
            String idRadioTrasbordo, String codicePaeseTrasbordo, String cbTipoNaveTrasbordo, String luogoTrasbordo,
            Boolean flagPosizione, String latitudineTrasbordo, String longitudineTrasbordo,String flagTonnoRosso,String codiceImo)
        {
            string iraTx = "";
            string radTx = "";
            Boolean esito = true;
            SqlCeConnection con = null;
            int ret = -1;
            String id = "";
            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                sqlString sqlSt = new sqlString();

                string InsertCom = sqlSt.getSqlString(T_MV2J_TRA.INSERT);

                SqlCeCommand sqlCom = new SqlCeCommand(InsertCom, con);


                // If the registry has no row, iraTx and radTx stay "" and are written as empty
                // strings, not nulls.
                DL_MV2JANAG janag = new DL_MV2JANAG();
                DataSet dtSet = janag.select();
                if (dtSet.Tables.Count != 0)
                {
                    if (dtSet.Tables[0].Rows.Count != 0)
                    {
                        iraTx = dtSet.Tables[0].Rows[0]["IR"].ToString();
                        radTx = dtSet.Tables[0].Rows[0]["RC"].ToString();
                    }
                }


                // @IR is always the own vessel, whichever role it plays in the transshipment.
                sqlCom.Parameters.AddWithValue("@IR", iraTx);
                sqlCom.Parameters.AddWithValue("@DA_TI", Convert.ToDateTime(dateTime));
                sqlCom.Parameters.AddWithValue("@FLAG_TONNOROSSO", flagTonnoRosso );
                sqlCom.Parameters.AddWithValue("@ID_TRIP", App.GB.codiceUnivocoPartenza);
                
                // The role decides which side of the record is the own vessel. For example, with
                // "Cedente" and counterpart ABC123 from ESP, the row gets IRT=ABC123 and TC=ESP,
                // with the own IR in RF and FC="ITA". With "Ricevente" the two sides swap. The own
                // country is fixed to "ITA" in both cases.
                if (cbTipoNaveTrasbordo.Equals("Cedente"))
                {
                    sqlCom.Parameters.AddWithValue("@IRT", idUeTrasbordo);
                    sqlCom.Parameters.AddWithValue("@TT", idRadioTrasbordo);
                    sqlCom.Parameters.AddWithValue("@TC", codicePaeseTrasbordo);
                    sqlCom.Parameters.AddWithValue("@RF", iraTx.ToUpperInvariant());
                    sqlCom.Parameters.AddWithValue("@TF", radTx);
                    sqlCom.Parameters.AddWithValue("@FC", "ITA");
                }
                else if( cbTipoNaveTrasbordo.Equals("Ricevente"))
                {
                    sqlCom.Parameters.AddWithValue("@IRT", iraTx);
                    sqlCom.Parameters.AddWithValue("@TT", radTx);
                    sqlCom.Parameters.AddWithValue("@TC", "ITA");
                    sqlCom.Parameters.AddWithValue("@RF", idUeTrasbordo.ToUpperInvariant());
                    sqlCom.Parameters.AddWithValue("@TF", idRadioTrasbordo);
                    sqlCom.Parameters.AddWithValue("@FC", codicePaeseTrasbordo);
                }
                else
                {
                    MessageBoxEx.Show("Errore nell'aggiornamento del trasbordo. Impossibile Proseguire. \n",
                        "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);


                    esito = false;
                }
                // Same sea-or-port rule as in updateTrasbordo. Any other place value stops the
                // insert through esito.
                if (luogoTrasbordo.Equals("Mare"))
                {
                    sqlCom.Parameters.AddWithValue("@LT", latitudineTrasbordo);
                    sqlCom.Parameters.AddWithValue("@LG", longitudineTrasbordo);
                    sqlCom.Parameters.Add("@PO", System.Data.SqlDbType.NVarChar).Value = DBNull.Value;
                    if (flagPosizione == true)
                    {
                        sqlCom.Parameters.AddWithValue("@FLAG_POSI", "1");
                    }
                    else
                    {
                        sqlCom.Parameters.Add("@FLAG_POSI", System.Data.SqlDbType.NVarChar).Value = DBNull.Value;

                    }
                }
                else if(luogoTrasbordo.Equals("Porto"))
                {
                    sqlCom.Parameters.AddWithValue("@PO", codicePorto);
                    sqlCom.Parameters.Add("@LT", System.Data.SqlDbType.NVarChar).Value = DBNull.Value;
                    sqlCom.Parameters.Add("@LG", System.Data.SqlDbType.NVarChar).Value = DBNull.Value;
                    sqlCom.Parameters.Add("@FLAG_POSI", System.Data.SqlDbType.NVarChar).Value = DBNull.Value;
                }
                else
                {
                    MessageBoxEx.Show("Errore nell'aggiornamento del trasbordo. Impossibile Proseguire. \n",
                        "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);


                    esito = false;
                }


                sqlCom.Parameters.AddWithValue("@CF", cf);
                /*aggiungo codice IMO*/
                if (!string.IsNullOrWhiteSpace(codiceImo))
                {
                    sqlCom.Parameters.AddWithValue("@CODICE_IMO", codiceImo);
                }
                else
                {
                    sqlCom.Parameters.Add("@CODICE_IMO", System.Data.SqlDbType.NVarChar).Value = DBNull.Value;
                }
                /*per pulizia campo invio*/
                sqlCom.Parameters.Add("@COD_INVIO", System.Data.SqlDbType.NVarChar).Value = DBNull.Value;

                // The connection is opened only after all parameters are built, so a validation
                // failure above never touches the database.
                con.Open();

                if (esito)
                {
                    // The identity is read on the same open connection right after the insert,
                    // because @@IDENTITY reports the last identity generated on that connection.
                    // Running it after closing or on a new connection would not return this row's
                    // key.
                    ret = sqlCom.ExecuteNonQuery();
                    /*prendiamo la chiave identity restituitaci tramite la nuova query sul conto*/
                    SqlCeCommand vCmd1 = con.CreateCommand();
                    vCmd1.CommandText = "SELECT @@IDENTITY";
                     id =  Convert.ToString(vCmd1.ExecuteScalar());
                }

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nell'aggiornamento del trasbordo. Impossibile Proseguire. \n" + ex.Message,
                     "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

              
                esito = false;
                // Returning from the catch still runs the finally block. id is normally still ""
                // here, because it is assigned only after both commands succeed.
                return id;
            }
            finally
            {
                con.Close();
            }
            return id;

        }

        /// <summary>
        /// Deletes a transshipment by number, children first: DL_MV2JTSPE_PRO rows, then
        /// DL_MV2JTSPE rows, then the MV2J_TRA row itself. Reversing the order would try to remove
        /// the parent while dependent rows still exist.
        /// </summary>
        public void deleteTrasbordo(String progrDaCancellare)
        {
            /*gestione delle delete in cascata delle tabelle cooll*/
            try
            {
                // A non-numeric string throws FormatException here, before any table is touched,
                // and the error is only shown in a message.
                int progr = Convert.ToInt32(progrDaCancellare);

                // Each child delete is a separate call with its own error handling, so a failure
                // in one does not stop the next. There is no transaction spanning the three
                // deletes.
                DL_MV2JTSPE_PRO pro = new DL_MV2JTSPE_PRO();
                pro.delete(progr);

                DL_MV2JTSPE tspecoll = new DL_MV2JTSPE();
                tspecoll.delete(progr);
                /*dopo aver eliminato le chiavi primarie dalle tabelle children possiamo eliminare in toto, sulla mv2j_tra
                e' stato messo il delte cascade*/
                deleteMV2JTRA(progr);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore",
                   MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }

        }

        /// <summary>
        /// Executes the DELETE statement from sqlString for one PROGR. Only the second connection
        /// object, whose ConnectionString is set directly from App.GB.connstr, is the one opened
        /// and used by the command.
        /// </summary>
        private void deleteMV2JTRA(int progr)
        {
            SqlCeConnection con = null;
            try
            {
                con = new SqlCeConnection(App.GB.connstr);

                SqlCeConnectionStringBuilder strcon = new SqlCeConnectionStringBuilder();

                strcon.DataSource = App.GB.connstr;

                con = new SqlCeConnection();
                con.ConnectionString = App.GB.connstr;

                sqlString sqlSt = new sqlString();
                string deleteCom = sqlSt.getSqlString(T_MV2J_TRA.DELETE);
     
                SqlCeCommand sqlCom = new SqlCeCommand(deleteCom, con);


                sqlCom.Parameters.AddWithValue("PROGR", progr);

                con.Open();

                // The affected-row count is discarded, so deleting a number that does not exist is
                // not reported.
                sqlCom.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            finally
            {
                con.Close();
            }

        }

        // lettura trasbordo
        public FlussiDichiarazione restituisceMessaggio()
        {
            // Builds the send message from the rows returned by Utility.selectMessaggio for
            // App.GB.tabellaTrasbordo. Unlike the other methods, it lets exceptions propagate to
            // its caller. With no rows, it returns a FlussiDichiarazione on which neither setProgr
            // nor setMessaggio has been called.
            FlussiDichiarazione risultato = new FlussiDichiarazione();

            String messaggio = "";
            String progr = "" ;
            try
            {
                DataSet dtSet = Utility.selectMessaggio(App.GB.tabellaTrasbordo);

                if (dtSet.Tables.Count != 0 && dtSet.Tables[0].Rows.Count != 0)
                {
                    // Each row becomes one <H> block. It holds a <DT> element with the record's
                    // fields, each cleaned by SostituisciCaratteriNonPermessiXml and followed by
                    // ";", then the child lines from DL_MV2JTSPE. For example, a row with PROGR 12
                    // starts as "<H><DT>12;" followed by the formatted date.
                    for (int i = 0; i < dtSet.Tables[0].Rows.Count; i++)
                    {
                        //restituisce, ai fini di un messaggio di invio, il contenuto di un'istanza trasbordo.
                        messaggio += "<H>";
                        messaggio += "<DT>";
                        // progr is overwritten on every iteration. It serves both as the key for
                        // this row's child lines and, after the loop, as the value stored in the
                        // result.
                        progr = dtSet.Tables[0].Rows[i]["PROGR"].ToString();
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dtSet.Tables[0].Rows[i]["PROGR"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.getDataFormattata(dtSet.Tables[0].Rows[i]["DA_TI"]) + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dtSet.Tables[0].Rows[i]["PO"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dtSet.Tables[0].Rows[i]["IRT"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dtSet.Tables[0].Rows[i]["TT"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dtSet.Tables[0].Rows[i]["TC"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dtSet.Tables[0].Rows[i]["RF"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dtSet.Tables[0].Rows[i]["TF"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dtSet.Tables[0].Rows[i]["FC"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dtSet.Tables[0].Rows[i]["LT"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dtSet.Tables[0].Rows[i]["LG"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dtSet.Tables[0].Rows[i]["FLAG_POSIZIONE"].ToString() + ";");
                        /*aggiungo il campo codice IMO e ID_TRIP */
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dtSet.Tables[0].Rows[i]["ID_TRIP"].ToString() + ";");
                        messaggio += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dtSet.Tables[0].Rows[i]["CODICE_IMO"].ToString() + ";");
                        messaggio += "</DT>";

                        // The child message is requested per row with that row's PROGR, so each
                        // <H> block contains only its own lines.
                        DL_MV2JTSPE dt = new DL_MV2JTSPE();
                        messaggio += dt.restituisceMessaggio(progr);

                        messaggio += "</H>";
                    }
                    // Only the last row's PROGR is stored. With rows 5 and 7, the result carries
                    // progr "7" even though the message contains both records.
                    risultato.setProgr(progr);
                    risultato.setMessaggio(messaggio);
                }
            }
            catch (Exception ex)
            {
                // Rethrowing here hands the failure to the caller instead of showing a message box
                // as the other methods do.
                throw ex;
            }
            return risultato;
        }
        /*new fase invio trasbordo -- < VERSIONE 5>*/
        public DataSet selectTrasbordoNonInviato()
        {
            // Parameterless variant that selects every MV2J_TRA row whose COD_INVIO is null,
            // regardless of the tonno rosso flag. insertTrasbordo and updateTrasbordo both set
            // COD_INVIO to null, so new and edited records appear in this result.
            DataSet dtSet = new DataSet();
            SqlCeConnection con = null;
            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                // The column list is fixed here rather than taken from sqlString. Callers reading
                // the "MV2JTRA" table can use only these fifteen columns: ID_TRIP and CODICE_IMO
                // are not among them.
                String SELECTSTRING = "SELECT  IR, PROGR, DA_TI, PO, LT, LG, IRT, TT, TC, RF, TF, FC,FLAG_POSIZIONE,PROGR_COR,DATA_COR FROM  MV2J_TRA WHERE COD_INVIO is null  ";

                SqlCeCommand sqlCom = new SqlCeCommand(SELECTSTRING, con);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                

                con.Open();

                da.SelectCommand = sqlCom;
                da.Fill(dtSet, "MV2JTRA");

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore",
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            finally
            {
                con.Close();
            }
            return dtSet;

        }

    }
}
