/*
 * Reads and writes rows of the MV2J_DIS table in a SQL Server Compact database, opening a new
 * connection from App.GB.connstr on each call. Query text is either written inline or fetched from
 * sqlString.getSqlString using a T_MV2J_DIS key. manageRigetto decides between the private
 * insertRigetto and updateRigetto by whether a progr string was given. delete first removes linked
 * rows through DL_MV2JSSPE and then deletes the record itself. restituisceMessaggio turns rows
 * from Utility.selectMessaggio into a delimited message with CR and DT sections, while most other
 * methods show errors in a warning box and return an empty or default result.
 */
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;

namespace elneTo.dataLayer
{
    class DL_MV2J_DIS
    {

        /// <summary>
        /// Fills a table named "MV2JDIS" using the query stored under the SELECTRIGETTONONINVI key.
        /// If the query fails, the error is shown and the DataSet is returned anyway, possibly with
        /// no tables. This is why callers such as esisteRigettoNonInviato check Tables.Count before
        /// reading rows.
        /// </summary>
        public DataSet selectRigettoNonInviato()
        {
            DataSet ds = new DataSet();

            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);

                sqlString ser = new sqlString();
                String sql = ser.getSqlString(T_MV2J_DIS.SELECTRIGETTONONINVI);
                SqlCeCommand cmd = new SqlCeCommand(sql, cn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                cn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JDIS");
                cn.Close();
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                cn.Close();
            }

            return ds;
        }

        /// <summary>
        /// Returns the rows that match both IR and PROGR, in a table named "DIS". Both values are
        /// bound as strings through AddWithValue. On failure the error is shown and the DataSet may
        /// come back without a table.
        /// </summary>
        public DataSet selectRigetto(String ir, String progr)
        {
            DataSet ds = new DataSet();

            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM MV2J_DIS WHERE IR=@IR AND PROGR=@PROGR", cn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                cmd.Parameters.AddWithValue("@IR", ir);
                cmd.Parameters.AddWithValue("@PROGR", progr);

                cn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "DIS");
            }
            catch (Exception err)
            {
                MessageBoxEx.Show("Errore nel recupero del rigetto in mare.Impossibile proseguire\n" + err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                cn.Close();
            }

            return ds;
        }



        /// <summary>
        /// Works like selectRigetto but filters on PROGR alone, so rows with different IR values
        /// but the same PROGR are all returned.
        /// </summary>
        public DataSet selectRigettoSingolo(String progr)
        {
            DataSet ds = new DataSet();

            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM MV2J_DIS WHERE PROGR=@PROGR", cn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                cmd.Parameters.AddWithValue("@PROGR", progr);

                cn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "DIS");
            }
            catch (Exception err)
            {
                MessageBoxEx.Show("Errore nel recupero del rigetto in mare.Impossibile proseguire\n" + err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                cn.Close();
            }

            return ds;
        }


        /// <summary>
        /// Returns true only when selectRigettoNonInviato produced a table with at least one row. A
        /// query error has already been shown inside that method and leaves this one returning
        /// false.
        /// </summary>
        public Boolean esisteRigettoNonInviato()
        {
            Boolean esiste = false;

            try
            {

                DataSet ds = selectRigettoNonInviato();
                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        esiste = true;
                    }
                }
            }
            catch (Exception err)
            {
                MessageBoxEx.Show("Errore nel recupero della barca partecipante. Err: " + err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return esiste;
        }



        /// <summary>
        /// Runs the same query as selectRigettoNonInviato but reads the value in column index 1 of
        /// the first row, so the result depends on the column order of that SQL text. For example,
        /// a first row of ("A", "12", ...) returns 12. If there are no rows, the result stays -1.
        /// </summary>
        public int selectProgrRigettoNonInviato()
        {
            DataSet ds = new DataSet();
            int progr = -1;
            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);

                sqlString ser = new sqlString();
                String sql = ser.getSqlString(T_MV2J_DIS.SELECTRIGETTONONINVI);
                SqlCeCommand cmd = new SqlCeCommand(sql, cn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                cn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "PROGR");

                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        // A value that Convert.ToInt32 cannot parse raises an exception, which the
                        // catch block shows; the method then returns -1.
                        progr = Convert.ToInt32(ds.Tables["PROGR"].Rows[0][1].ToString());
                    }
                }


            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                cn.Close();
            }
            return progr;
        }

        /// <summary>
        /// Uses the query under the SELECTRIGETTONONINVIMAX key and reads column 0 of the first
        /// row. It returns -1 when there is no row. If that cell is DBNull, ToString gives "" and
        /// Convert.ToInt32 throws; the error is shown and the result stays -1.
        /// </summary>
        public int selectProgrRigettoNonInviatoListaRigetti()
        {
            DataSet ds = new DataSet();
            int progr = -1;
            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);

                sqlString ser = new sqlString();
                String sql = ser.getSqlString(T_MV2J_DIS.SELECTRIGETTONONINVIMAX);
                SqlCeCommand cmd = new SqlCeCommand(sql, cn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                cn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "PROGR");

                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        progr = Convert.ToInt32(ds.Tables["PROGR"].Rows[0][0].ToString());
                    }
                }


            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                cn.Close();
            }
            return progr;
        }

        /// <summary>
        /// Deletes in a set order: the linked rows are removed through
        /// DL_MV2JSSPE.deleteSpecieTrasbordoListaRigetto first, and only then is the MV2J_DIS row
        /// with the given PROGR deleted by the DELETE query. If the linked delete throws, the main
        /// delete is never reached.
        /// </summary>
        public void delete(String progr)
        {

            SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);
                DL_MV2JSSPE dls = new DL_MV2JSSPE();
                dls.deleteSpecieTrasbordoListaRigetto(progr);

                sqlString ser = new sqlString();
                String sql = ser.getSqlString(T_MV2J_DIS.DELETE);
                SqlCeCommand cmd = new SqlCeCommand(sql, cn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                cn.Open();
                cmd.Parameters.AddWithValue("@PROGR", progr);
                cmd.ExecuteNonQuery();
            }
            catch (Exception err)
            {
                // Any failure is wrapped in a new Exception that carries only the message text.
                // Callers must catch it, and the original exception object is not attached.
                throw new Exception("Errore durante l'eliminazione del rigetto. Impossibile proseguire. Err: " + err.Message);
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }

            }
        }


        /// <summary>
        /// An empty progr means a new record. In that case nProgr stays -1 and insertRigetto runs
        /// with flagTonnoRosso "0". Any other text is parsed and the matching row is updated. For
        /// example, "7" calls updateRigetto(7, ...), while "" and "-1" both lead to an insert. This
        /// method has no try block, so a non-numeric progr makes int.Parse throw to the caller.
        /// </summary>
        public Boolean manageRigetto(String progr, String cf,
                                    String dateTimeRigetto, String latitudineRigetto, String longitudineRigetto,
                                     Boolean flagPosizione, String ir)
        {


            Boolean ok = true;
            int nProgr = -1;
            if (!progr.Equals(""))
                nProgr = int.Parse(progr);



            if (nProgr != -1)
            {
                ok = updateRigetto(nProgr, dateTimeRigetto, latitudineRigetto, longitudineRigetto, flagPosizione, cf);

            }
            else
            {
                ok = insertRigetto(ir, dateTimeRigetto, latitudineRigetto, longitudineRigetto, flagPosizione, cf, "0");

            }



            return ok;
        }






        public DataSet selectrRigettoNonInviata(String flag_tonnoRosso)
        {
            DataSet ds = new DataSet();

            try
            {
                var cn = new SqlCeConnection(App.GB.connstr);
                sqlString ser = new sqlString();
                String sql = ser.getSqlString(T_MV2J_DIS.SELECTMEX);

                SqlCeCommand cmd = new SqlCeCommand(sql, cn);
                cmd.Parameters.AddWithValue("@FLAG_TONNOROSSO", flag_tonnoRosso);
                SqlCeDataAdapter da = new SqlCeDataAdapter();


                cn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2JDIS");
                cn.Close();
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return ds;
        }


        /// <summary>
        /// Builds the outgoing message from the rows that Utility.selectMessaggio returns for
        /// App.GB.tabellaRigetto. Every field is passed through SostituisciCaratteriNonPermessiXml
        /// and followed by ";". If the first row's PROGR_COR is not null, a CR section holding that
        /// row's PROGR, DATA_COR and ID_TRIP comes first. For example, two rows with PROGR 3 and 4
        /// and a null PROGR_COR give "&lt;DT&gt;3;…;4;…;&lt;/DT&gt;" and a progr of "4". When there
        /// are no rows, fd is returned without its setters being called.
        /// </summary>
        public FlussiDichiarazione restituisceMessaggio()
        {
            var fd = new FlussiDichiarazione();
            String message = "";
            String progr = "";
            try
            {
                DataSet ds = Utility.selectMessaggio(App.GB.tabellaRigetto);
                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        if (!ds.Tables[0].Rows[0]["PROGR_COR"].Equals(DBNull.Value))
                        {
                            // Only the first row is checked for a correction, so PROGR_COR values
                            // on later rows are ignored here.
                            message += "<CR>";
                            message += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[0]["PROGR"].ToString() + ";");
                            message += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.getDataFormattata(ds.Tables[0].Rows[0]["DATA_COR"]) + ";");
                            message += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[0]["ID_TRIP"].ToString() + ";");
                            message += "</CR>";
                        }

                        message += "<DT>";
                        // Each row adds six fields in this order: PROGR, formatted DA_TI, LT, LG,
                        // FLAG_POSIZIONE and ID_TRIP. The receiver depends on this order.
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            // progr is overwritten on every pass, so fd ends up with the PROGR of
                            // the last row.
                            progr = ds.Tables[0].Rows[i]["PROGR"].ToString();
                            message += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["PROGR"].ToString() + ";");
                            message += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.getDataFormattata(ds.Tables[0].Rows[i]["DA_TI"]) + ";");
                            message += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["LT"].ToString() + ";");
                            message += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["LG"].ToString() + ";");
                            message += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["FLAG_POSIZIONE"].ToString() + ";");
                            message += Utility_di_validazione.SostituisciCaratteriNonPermessiXml(ds.Tables[0].Rows[i]["ID_TRIP"].ToString() + ";");
                        }
                        message += "</DT>";

                        fd.setProgr(progr);


                        fd.setMessaggio(message);
                    }
                }
            }
            catch (Exception err)
            {
                // The error is written to the log and then rethrown, so callers still have to
                // handle it.
                core.Log.LogWrite(err.Message, core.Log.logType.error, "", "");
                throw err;
            }


            return fd;
        }




        /// <summary>
        /// Inserts a new row whose ID_TRIP is taken from App.GB.codiceUnivocoPartenza and whose
        /// COD_INVIO is always NULL. dateTimeRigetto goes through Convert.ToDateTime, which uses
        /// the current culture. Text that cannot be parsed makes the method show the error and
        /// return false.
        /// </summary>
        private Boolean insertRigetto(String ir, String dateTimeRigetto, String latitudineRigetto, String longitudineRigetto,
                                    Boolean flagPosizione, String cf, String flagTonnoRosso)
        {
            Boolean ok = true;

            int returnValore = 0;
            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);
                cn.Open();

                sqlString ser = new sqlString();
                String sql = ser.getSqlString(T_MV2J_DIS.INSERT);

                SqlCeCommand cmd = new SqlCeCommand(sql, cn);
                cmd.Parameters.AddWithValue("@IR", ir);
                cmd.Parameters.AddWithValue("@DA_TI", Convert.ToDateTime(dateTimeRigetto));
                cmd.Parameters.AddWithValue("@LT", latitudineRigetto);
                cmd.Parameters.AddWithValue("@LG", longitudineRigetto);
                cmd.Parameters.AddWithValue("@FLAG_TONNOROSSO", flagTonnoRosso);
                cmd.Parameters.AddWithValue("@ID_TRIP", App.GB.codiceUnivocoPartenza);

                // A true flagPosizione is stored as "1". A false one is stored as NULL rather than
                // "0".
                if (flagPosizione)
                {
                    cmd.Parameters.AddWithValue("@FLAG_POSI", "1");
                }
                else
                {
                    cmd.Parameters.Add("@FLAG_POSI", SqlDbType.NVarChar).Value = DBNull.Value;
                }

                cmd.Parameters.Add("@COD_INVIO", SqlDbType.NVarChar).Value = DBNull.Value;
                cmd.Parameters.AddWithValue("@CF", cf);

                returnValore = cmd.ExecuteNonQuery();
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                ok = false;
            }
            finally
            {
                cn.Close();
            }


            return ok;
        }

        /// <summary>
        /// Updates the row whose PROGR equals numeProgr, binding DA_TI, LT, LG, CF and FLAG_POSI.
        /// No IR, ID_TRIP or FLAG_TONNOROSSO parameter is given, so only these bound fields are
        /// supplied to the UPDATE. FLAG_POSI follows the same rule as in insertRigetto: "1" for
        /// true and NULL for false.
        /// </summary>
        private Boolean updateRigetto(int numeProgr, String dateTimeRigetto, String latitudineRigetto, String longitudineRigetto,
        Boolean flagPosizione, String cf)
        {
            Boolean ok = true;
            int returnValore = 0;
            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);
                cn.Open();

                sqlString ser = new sqlString();
                String sql = ser.getSqlString(T_MV2J_DIS.UPDATE);

                SqlCeCommand cmd = new SqlCeCommand(sql, cn);
                cmd.Parameters.AddWithValue("@DA_TI", Convert.ToDateTime(dateTimeRigetto));
                cmd.Parameters.AddWithValue("@LT", latitudineRigetto);
                cmd.Parameters.AddWithValue("@LG", longitudineRigetto);
                cmd.Parameters.AddWithValue("@CF", cf);

                if (flagPosizione)
                {
                    cmd.Parameters.AddWithValue("@FLAG_POSI", "1");
                }
                else
                {
                    cmd.Parameters.Add("@FLAG_POSI", SqlDbType.NVarChar).Value = DBNull.Value;
                }

                cmd.Parameters.AddWithValue("@NUME_PROGR", numeProgr);
                returnValore = cmd.ExecuteNonQuery();

            }
            catch (Exception err)
            {
                MessageBoxEx.Show("Errore nell'aggiornamento del trasbordo. Impossibile Proseguire. \n" + err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                ok = false;
                // The return inside catch still runs the finally block, so the connection is
                // closed before false is returned.
                return ok;
            }
            finally
            {
                cn.Close();
            }

            return ok;
        }

      

        /// <summary>
        /// Deletes only the MV2J_DIS row with this integer PROGR and does not touch the linked rows
        /// that delete removes through DL_MV2JSSPE. Unlike delete, a failure here is shown and not
        /// passed to the caller.
        /// </summary>
        public void eliminaRigetto(int progr)
        {
            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);
                cn.Open();
                SqlCeCommand cmd = new SqlCeCommand("DELETE FROM [MV2J_DIS] WHERE PROGR=@PROGR", cn);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                cmd.ExecuteNonQuery();
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            finally
            {
                cn.Close();
            }



        }
    }
}
