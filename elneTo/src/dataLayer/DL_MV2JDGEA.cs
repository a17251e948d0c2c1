/*
 * Reads and writes rows of the MV2JDGEA table in a SQL Server Compact database reached through
 * App.GB.connstr, and reads the MV2JATT2 table matched to it on GE = CODE2. Each method opens its
 * own connection and binds its inputs as parameters to one statement, either inline or taken from
 * sqlString by a T_MV2JDGEA key. It then returns a DataSet, a list, a string or a flag. Apart from
 * restituisceMessaggio and denominazioneAttrezzo, failures are shown through MessageBoxEx and the
 * method returns whatever it holds at that point. insertIniziale chains selectAttrezziPartenza and
 * insert, and several selects take PROGR from DL_MV2J_DEP.selectProgrMax.
 */
using elneTo.Resources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;

namespace elneTo.dataLayer
{
    /// <summary>
    /// Instances keep no connection or cached rows. The only state is the three public category
    /// fields, which are mutable and belong to each instance, so changing one on an instance
    /// changes how that instance's have* checks answer.
    /// </summary>
    class DL_MV2JDGEA
    {
        /// <summary>
        /// Values of the DIM_MAGLIE, LUNGHEZZA and NUM_AMI columns compared as strings: "1"
        /// optional, "2" required; any other value means the field is not used.
        /// </summary>
        public string[] arrayCategorieMaglie = { "1", "2" };
        /// <summary>
        /// Compared with Equals, an exact ordinal string match against each row's ToString text, so
        /// only a value that renders as "2" counts. A NULL column gives "" and never matches. Used
        /// by the three *Obbligatorio checks.
        /// </summary>
        public string categoriaObbligatorio = "2";
        /// <summary>
        /// Counterpart used by the three *Facoltativo checks, matched the same exact way against
        /// "1". With the default values, a row that satisfies either field also satisfies the
        /// matching array-based check.
        /// </summary>
        public string categoriaFacoltativo = "1";

        #region METODI SELECT
        //G.1 estrazione di tutti gli attrezzi collegati alla partenza selezionata
        public DataSet selectAttrezziPartenza(string progr)
        {
            // Created outside the try so that a DataSet is returned even after a failure. In that
            // case it may hold no table at all, and callers that index Tables["MV2JDGEA"] get
            // null.
            DataSet dsAttrezzi = new DataSet();

            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);
                
                elneTo.core.sqlString convSql = new elneTo.core.sqlString();
                string strSql = convSql.getSqlString(T_MV2JDGEA.SELECT);

                SqlCeCommand comando = new SqlCeCommand(strSql, con);                
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                
                con.Open();
                // The parameter is added after Open, which works because parameters are read only
                // when the adapter executes the command. Its type is inferred from the string
                // argument.
                comando.Parameters.AddWithValue("@PROGR", progr);

                da.SelectCommand = comando;

                // Fill finds the connection already open and leaves it open, so the Close that
                // follows is what releases it. The table is created even when no row matches.
                da.Fill(dsAttrezzi, "MV2JDGEA");

                con.Close();
               
            }
            catch (Exception EX)
            {
                // After the message the method falls through to the return, so callers get an
                // empty DataSet rather than an exception and cannot tell a failure from a PROGR
                // with no rows.
                MessageBoxEx.Show(EX.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
            return dsAttrezzi;
        }

        //G.3	Query per recuperare la lista degli attrezzi scelti in precedenza
        public DataSet selectAttrezziPartenzaPreferiti()
        {
            DataSet dsAttrezzi = new DataSet();

            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);

                // DATA_FINE_VALIDITA is not qualified by a table name, so it is resolved from
                // whichever of the two joined tables defines it.
                String strSql = "SELECT DISTINCT MV2JDGEA.GE, MV2JATT2.DENOM FROM MV2JDGEA LEFT OUTER JOIN MV2JATT2 ON MV2JDGEA.GE = MV2JATT2.CODE2 WHERE MV2JDGEA.FLAG_PERDITA IS NULL AND DATA_FINE_VALIDITA IS NULL";

                SqlCeCommand comando = new SqlCeCommand(strSql, con);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                con.Open();              

                da.SelectCommand = comando;

                da.Fill(dsAttrezzi, "MV2JDGEA");

                con.Close();

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
            return dsAttrezzi;
        }

        //G.7	Query per recuperare l’informazione tipo maglia attrezzo
        public bool haveDimMaglie(String codAttrezzo)
        {
            DataSet dsAttrezzi = new DataSet();

            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);

                String strSql = "SELECT MV2JATT2.DIM_MAGLIE FROM MV2JATT2 WHERE MV2JATT2.CODE2 = @GE";

                SqlCeCommand comando = new SqlCeCommand(strSql, con);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                con.Open();

                comando.Parameters.AddWithValue("@GE", codAttrezzo);

                da.SelectCommand = comando;

                da.Fill(dsAttrezzi, "MV2JDGEA");

                con.Close();

                if(dsAttrezzi.Tables[0].Rows.Count > 0)
                {
                    // Rows are scanned in order and the first match returns at once. When CODE2
                    // repeats, one matching row is enough even if the others hold different
                    // values.
                    for (int i = 0; i < dsAttrezzi.Tables[0].Rows.Count; i++)
                    {
                        for (int j = 0; j < arrayCategorieMaglie.Length; j++)
                        {
                            // Tables[0] is the table Fill created under the name "MV2JDGEA", even
                            // though its rows come from MV2JATT2.
                            if(dsAttrezzi.Tables[0].Rows[i][0].ToString().Equals(arrayCategorieMaglie[j]))
                            {
                                return true;
                            }
                        }
                    }
                }
                 
                   
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
            return false;
        }

        //G.8	Query per recuperare il tipo di campo manualmente
        public bool haveDimMaglieObbligatorio(String codAttrezzo)
        {
            DataSet dsAttrezzi = new DataSet();

            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);

                String strSql = "SELECT MV2JATT2.DIM_MAGLIE FROM MV2JATT2 WHERE MV2JATT2.CODE2 = @GE";

                SqlCeCommand comando = new SqlCeCommand(strSql, con);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                con.Open();

                comando.Parameters.AddWithValue("@GE", codAttrezzo);

                da.SelectCommand = comando;

                da.Fill(dsAttrezzi, "MV2JDGEA");

                con.Close();

                if (dsAttrezzi.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < dsAttrezzi.Tables[0].Rows.Count; i++)
                    {                       
                            // One matching row is enough; the loop does not require every row for
                            // this code to agree.
                            if (dsAttrezzi.Tables[0].Rows[i][0].ToString().Equals(categoriaObbligatorio))
                            {
                                return true;
                            }
                        
                    }
                }


            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
            return false;
        }

        //G.9	Query per recuperare il tipo di campo manualmente
        public bool haveDimMaglieFacoltativo(String codAttrezzo)
        {
            DataSet dsAttrezzi = new DataSet();

            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);

                String strSql = "SELECT MV2JATT2.DIM_MAGLIE FROM MV2JATT2 WHERE MV2JATT2.CODE2 = @GE";

                SqlCeCommand comando = new SqlCeCommand(strSql, con);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                con.Open();

                comando.Parameters.AddWithValue("@GE", codAttrezzo);

                da.SelectCommand = comando;

                da.Fill(dsAttrezzi, "MV2JDGEA");

                con.Close();

                if (dsAttrezzi.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < dsAttrezzi.Tables[0].Rows.Count; i++)
                    {                        
                            // The comparison is case-sensitive and does not trim, so a stored " 1"
                            // or "1 " does not match.
                            if (dsAttrezzi.Tables[0].Rows[i][0].ToString().Equals(categoriaFacoltativo))
                            {
                                return true;                            
                            }
                        
                    }
                }


            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
            return false;
        }

        //G.14	Query per recuperare il tipo maglia del prefilling
        public List<String> GetTipoMaglie(String codAttrezzo)
        {
            List<String> listaTipoMaglia = new List<String>();

            try
            {
                // The using block disposes the connection on every path out of it, including when
                // an exception is thrown.
                using (SqlCeConnection con = new SqlCeConnection(App.GB.connstr))
                {
                    String strSql = "SELECT TIPO_MAGLIE FROM MV2JATT2 WHERE CODE2 = @GE";

                    SqlCeCommand comando = new SqlCeCommand(strSql, con);

                    comando.Parameters.AddWithValue("@GE", codAttrezzo);


                    con.Open();

                    // The reader is disposed before the connection, since its using block is
                    // nested inside the connection's.
                    using (SqlCeDataReader dsTipoMaglia = comando.ExecuteReader())
                    {
                        while (dsTipoMaglia.Read())
                        {
                            // The value is read by column name, so the name here must match the
                            // column selected in strSql.
                            listaTipoMaglia.Add(dsTipoMaglia["TIPO_MAGLIE"].ToString());

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
            return listaTipoMaglia;
        }

        //G.14	Query per recuperare la dimensione ami del prefilling
        public List<String> GetDimensioneAmi(String codAttrezzo)
        {
            List<String> listaTipoMaglia = new List<String>();

            try
            {
                using (SqlCeConnection con = new SqlCeConnection(App.GB.connstr))
                {
                    String strSql = "SELECT DIM_AMI FROM MV2JATT2 WHERE CODE2 = @GE";

                    SqlCeCommand comando = new SqlCeCommand(strSql, con);

                    comando.Parameters.AddWithValue("@GE", codAttrezzo);


                    con.Open();

                    using (SqlCeDataReader dsTipoMaglia = comando.ExecuteReader())
                    {
                        while (dsTipoMaglia.Read())
                        {
                            // A NULL DIM_AMI adds "" to the list, so an entry is not necessarily a
                            // non-empty size.
                            listaTipoMaglia.Add(dsTipoMaglia["DIM_AMI"].ToString());

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
            return listaTipoMaglia;
        }

        //G.15	Query per recuperare il tipo di campo manualmente
        public bool haveLungReti(String codAttrezzo)
        {
            DataSet dsAttrezzi = new DataSet();

            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);

                String strSql = "SELECT MV2JATT2.LUNGHEZZA FROM MV2JATT2 WHERE MV2JATT2.CODE2 = @GE";

                SqlCeCommand comando = new SqlCeCommand(strSql, con);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                con.Open();

                comando.Parameters.AddWithValue("@GE", codAttrezzo);

                da.SelectCommand = comando;

                da.Fill(dsAttrezzi, "MV2JDGEA");

                con.Close();

                if (dsAttrezzi.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < dsAttrezzi.Tables[0].Rows.Count; i++)
                    {
                        for (int j = 0; j < arrayCategorieMaglie.Length; j++)
                        {
                            if (dsAttrezzi.Tables[0].Rows[i][0].ToString().Equals(arrayCategorieMaglie[j]))
                            {
                                return true;
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
            return false;
        }

        //G.16	Query per recuperare il tipo di campo manualmente
        public bool haveLungRetiObbligatorio(String codAttrezzo)
        {
            DataSet dsAttrezzi = new DataSet();

            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);

                String strSql = "SELECT MV2JATT2.LUNGHEZZA FROM MV2JATT2 WHERE MV2JATT2.CODE2 = @GE";

                SqlCeCommand comando = new SqlCeCommand(strSql, con);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                con.Open();

                comando.Parameters.AddWithValue("@GE", codAttrezzo);

                da.SelectCommand = comando;

                da.Fill(dsAttrezzi, "MV2JDGEA");

                con.Close();

                if (dsAttrezzi.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < dsAttrezzi.Tables[0].Rows.Count; i++)
                    {
                        if (dsAttrezzi.Tables[0].Rows[i][0].ToString().Equals(categoriaObbligatorio))
                        {
                            return true;
                        }

                    }
                }


            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
            return false;
        }

        //G.17	Query per recuperare il tipo di campo manualmente
        public bool haveLungRetiFacoltativo(String codAttrezzo)
        {
            DataSet dsAttrezzi = new DataSet();

            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);

                String strSql = "SELECT MV2JATT2.LUNGHEZZA FROM MV2JATT2 WHERE MV2JATT2.CODE2 = @GE";

                SqlCeCommand comando = new SqlCeCommand(strSql, con);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                con.Open();

                comando.Parameters.AddWithValue("@GE", codAttrezzo);

                da.SelectCommand = comando;

                da.Fill(dsAttrezzi, "MV2JDGEA");

                con.Close();

                if (dsAttrezzi.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < dsAttrezzi.Tables[0].Rows.Count; i++)
                    {
                        if (dsAttrezzi.Tables[0].Rows[i][0].ToString().Equals(categoriaFacoltativo))
                        {
                            return true;
                        }

                    }
                }


            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
            return false;
        }

        //G.18	Query per recuperare il tipo di campo manualmente
        public bool haveNumAmi(String codAttrezzo)
        {
            DataSet dsAttrezzi = new DataSet();

            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);

                String strSql = "SELECT MV2JATT2.NUM_AMI FROM MV2JATT2 WHERE MV2JATT2.CODE2 = @GE";

                SqlCeCommand comando = new SqlCeCommand(strSql, con);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                con.Open();

                comando.Parameters.AddWithValue("@GE", codAttrezzo);

                da.SelectCommand = comando;

                da.Fill(dsAttrezzi, "MV2JDGEA");

                con.Close();

                if (dsAttrezzi.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < dsAttrezzi.Tables[0].Rows.Count; i++)
                    {
                        for (int j = 0; j < arrayCategorieMaglie.Length; j++)
                        {
                            if (dsAttrezzi.Tables[0].Rows[i][0].ToString().Equals(arrayCategorieMaglie[j]))
                            {
                                return true;
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
            return false;
        }

        //G.19	Query per recuperare il tipo di campo manualmente
        public bool haveNumAmiObbligatorio(String codAttrezzo)
        {
            DataSet dsAttrezzi = new DataSet();

            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);

                String strSql = "SELECT MV2JATT2.NUM_AMI FROM MV2JATT2 WHERE MV2JATT2.CODE2 = @GE";

                SqlCeCommand comando = new SqlCeCommand(strSql, con);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                con.Open();

                comando.Parameters.AddWithValue("@GE", codAttrezzo);

                da.SelectCommand = comando;

                da.Fill(dsAttrezzi, "MV2JDGEA");

                con.Close();

                if (dsAttrezzi.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < dsAttrezzi.Tables[0].Rows.Count; i++)
                    {
                        if (dsAttrezzi.Tables[0].Rows[i][0].ToString().Equals(categoriaObbligatorio))
                        {
                            return true;
                        }

                    }
                }


            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
            return false;
        }

        //G.20	Query per recuperare il tipo di campo manualmente
        public bool haveNumAmiFacoltativo(String codAttrezzo)
        {
            DataSet dsAttrezzi = new DataSet();

            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);

                String strSql = "SELECT MV2JATT2.NUM_AMI FROM MV2JATT2 WHERE MV2JATT2.CODE2 = @GE";

                SqlCeCommand comando = new SqlCeCommand(strSql, con);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                con.Open();

                comando.Parameters.AddWithValue("@GE", codAttrezzo);

                da.SelectCommand = comando;

                da.Fill(dsAttrezzi, "MV2JDGEA");

                con.Close();

                if (dsAttrezzi.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < dsAttrezzi.Tables[0].Rows.Count; i++)
                    {
                        if (dsAttrezzi.Tables[0].Rows[i][0].ToString().Equals(categoriaFacoltativo))
                        {
                            return true;
                        }

                    }
                }


            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
            return false;
        }

        //G.21	Query per recuperare il tipo di campo manualmente
        public bool haveTrapLine()
        {
            DataSet dsAttrezzi = new DataSet();

            try
            {
                // The connection is closed explicitly inside the using block and then disposed by
                // it; closing it twice raises no error.
                using (SqlCeConnection con = new SqlCeConnection(App.GB.connstr))
                {
                    String strSql = "SELECT TRAP_LINE FROM MV2JDGEA WHERE GE = 'LLD'";

                    SqlCeCommand comando = new SqlCeCommand(strSql, con);
                    SqlCeDataAdapter da = new SqlCeDataAdapter();

                    con.Open();

                    da.SelectCommand = comando;

                    da.Fill(dsAttrezzi, "MV2JDGEA");

                    con.Close();
                }

                // Tables.Count is checked first so that a missing table is never indexed, although
                // a successful Fill always adds one.
                if (dsAttrezzi.Tables.Count > 0 && dsAttrezzi.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < dsAttrezzi.Tables[0].Rows.Count; i++)
                    {
                        var val = dsAttrezzi.Tables[0].Rows[i][0];
                        // The DBNull test runs first. DBNull.ToString() would give "" and fail the
                        // "S" comparison anyway, so together the two conditions accept only the
                        // exact text "S".
                        if (val != DBNull.Value && val.ToString().Equals("S"))
                        {
                            return true;
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
            return false;
        }
        #endregion

        #region METODI DI ELIMINAZIONE

        /// <summary>
        /// Deletes gear ge from departure progr using the DELETE statement supplied by sqlString.
        /// </summary>
        public void delete(string progr, string ge)
        {
            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);
               
                elneTo.core.sqlString convSql = new elneTo.core.sqlString();
                // The statement text comes from sqlString under T_MV2JDGEA.DELETE and must use the
                // @PROGR and @GE names bound below. How many rows it removes depends on that text.
                string strSql = convSql.getSqlString(T_MV2JDGEA.DELETE);

                SqlCeCommand comando = new SqlCeCommand(strSql, con);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

              
                con.Open();
                comando.Parameters.AddWithValue("@PROGR", progr);
                comando.Parameters.AddWithValue("@GE", ge);

                // The affected-row count is discarded, so deleting a row that does not exist
                // completes silently.
                comando.ExecuteNonQuery();

                con.Close();

            }
            catch (Exception EX)
            {
                MessageBoxEx.Show(EX.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
        }

        /// <summary>
        /// Deletes the single gear row identified by PROGR_GEA, whatever its departure.
        /// </summary>
        public void delete(string progr_gea)
        {
            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);

                // Because the match is on PROGR_GEA alone, the row is removed whatever its PROGR
                // or GE.
                String strSql = "DELETE FROM MV2JDGEA WHERE (PROGR_GEA = @PROGR_GEA)";


                SqlCeCommand comando = new SqlCeCommand(strSql, con);
                SqlCeDataAdapter da = new SqlCeDataAdapter();


                con.Open();
                // progr_gea is bound as a string parameter. It is not passed through
                // Convert.ToInt32 as PROGR_GEA is in update.
                comando.Parameters.AddWithValue("@PROGR_GEA", progr_gea);

                // As in the other delete, zero affected rows is not reported.
                comando.ExecuteNonQuery();

                con.Close();
            }
            catch (Exception EX)
            {
                MessageBoxEx.Show(EX.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
        }

        #endregion

        #region METODI DI INSERIMENTO

        /// <summary>
        /// Adds one MV2JDGEA row through the INSERT statement from sqlString, and each optional
        /// field follows its own empty rule. ME and QG turn "" into NULL and throw on null. TL
        /// turns null or "" into NULL. FLAG_PERDITA goes by Utility_di_validazione.isEmpty.
        /// LARGH_AMI and LUNGH_AMI turn null or "" into NULL. FO, DU, the trap-line fields and
        /// TIPO_MAGLIA turn only null into NULL. Example: ME "12", QG "", TL null bind 12.0, NULL
        /// and NULL. Any exception is shown.
        /// </summary>
        public void insert(String IR, String PROGR, String GE, String ME, String FO, String DU, String QG, String TL, String flagPerdita, string trap_line, string lun_braccio_trap_line, string num_trap_line, string tipoMaglia, string larghAmi, string lunghAmi)
        {
            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);

                elneTo.core.sqlString convSql = new elneTo.core.sqlString();
                // The statement text comes from sqlString under T_MV2JDGEA.INSERT. A parameter
                // name it uses that is not bound below makes ExecuteNonQuery fail, and the error
                // is shown.
                string strSql = convSql.getSqlString(T_MV2JDGEA.INSERT);

                SqlCeCommand comando = new SqlCeCommand(strSql, con);

                // IR and GE are bound as given, with no empty check, so an empty GE is stored as
                // an empty string rather than NULL.
                comando.Parameters.AddWithValue("@IR", IR);
                comando.Parameters.AddWithValue("@GE", GE);                

                // SqlDbType is stated for the NULL branch because a DBNull value gives no type for
                // the parameter to infer.
                if (ME.Equals("")) comando.Parameters.Add("@ME", SqlDbType.Float).Value = DBNull.Value; else comando.Parameters.AddWithValue("@ME", Convert.ToDouble(ME));
                // QG is bound as the string itself, not parsed as ME and TL are. A null QG throws
                // at Equals before any parameter exists for it.
                if (QG.Equals("")) comando.Parameters.Add("@QG", SqlDbType.Int).Value = DBNull.Value; else comando.Parameters.AddWithValue("@QG", QG);
                if (string.IsNullOrEmpty(TL)) comando.Parameters.Add("@TL", SqlDbType.Float).Value = DBNull.Value; else comando.Parameters.AddWithValue("@TL", Convert.ToDouble(TL));
                // FO and DU treat "" as a value, not as NULL. insertIniziale passes null for both,
                // so copied rows always get NULL here.
                if (FO == null) comando.Parameters.Add("@FO", SqlDbType.Int).Value = DBNull.Value; else comando.Parameters.AddWithValue("@FO", FO);
                if (DU == null) comando.Parameters.Add("@DU", SqlDbType.Int).Value = DBNull.Value; else comando.Parameters.AddWithValue("@DU", DU);
                // Whether the loss flag counts as empty is decided by
                // Utility_di_validazione.isEmpty rather than by the direct null or "" tests used
                // for the other fields.
                if (elneTo.dataLayer.businessLayer.Utility_di_validazione.isEmpty(flagPerdita)) comando.Parameters.Add("@FLAG_PERDITA", SqlDbType.Int).Value = DBNull.Value; else comando.Parameters.AddWithValue("@FLAG_PERDITA", flagPerdita);

                // The three trap-line fields map only null to NULL. insertIniziale reads them with
                // ToString, so a NULL source column arrives as "" and is bound as an empty string.
                if (trap_line == null) comando.Parameters.Add("@TRAP_LINE", SqlDbType.Int).Value = DBNull.Value; else comando.Parameters.AddWithValue("@TRAP_LINE", trap_line);
                if (lun_braccio_trap_line == null) comando.Parameters.Add("@LUN_BRACCIO_TRAP_LINE", SqlDbType.Int).Value = DBNull.Value; else comando.Parameters.AddWithValue("@LUN_BRACCIO_TRAP_LINE", lun_braccio_trap_line);
                if (num_trap_line == null) comando.Parameters.Add("@NUM_TRAP_LINE", SqlDbType.Int).Value = DBNull.Value; else comando.Parameters.AddWithValue("@NUM_TRAP_LINE", num_trap_line);
                // The hook sizes treat null and "" alike, so a copied NULL LARGH_AMI or LUNGH_AMI
                // stays NULL. update maps only null for these fields.
                if (larghAmi == null || larghAmi == "") comando.Parameters.Add("@LARGH_AMI", SqlDbType.Int).Value = DBNull.Value; else comando.Parameters.AddWithValue("@LARGH_AMI", larghAmi);
                if (lunghAmi == null || lunghAmi == "") comando.Parameters.Add("@LUNGH_AMI", SqlDbType.Int).Value = DBNull.Value; else comando.Parameters.AddWithValue("@LUNGH_AMI", lunghAmi);
                // TIPO_MAGLIA maps only null, so "" is written as a value. attrezzoPresente later
                // compares this column with =.
                if (tipoMaglia == null) comando.Parameters.Add("@TIPO_MAGLIA", SqlDbType.Int).Value = DBNull.Value; else comando.Parameters.AddWithValue("@TIPO_MAGLIA", tipoMaglia);

                // This AddWithValue stores the enum SqlDbType.Int as the initial value, which is
                // immediately replaced by the Int32 conversion. PROGR must fit in Int32
                // or Convert.ToInt32 throws OverflowException.
                comando.Parameters.AddWithValue("@PROGR", SqlDbType.Int).Value = Convert.ToInt32(PROGR);

                // The connection opens only after every parameter is built, so a conversion error
                // in ME, TL or PROGR throws before it is opened.
                con.Open();

                // A failure here, such as a constraint violation, is caught below and shown, and
                // the row is not written.
                comando.ExecuteNonQuery();

                con.Close();
               

            }
            catch (Exception EX)
            {
                MessageBoxEx.Show(EX.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
        }
        #endregion

        #region METODI DI AGGIORNAMENTO

        /// <summary>
        /// Updates one gear row found by PROGR_GEA and GE together; a GE that does not match the
        /// row updates nothing and reports no error. ME, QG and TL map "" to NULL and throw on
        /// null; the other optional fields map only null to NULL, so "" is written as a value,
        /// unlike insert where the hook sizes also treat "" as NULL. FO, DU and FLAG_PERDITA are
        /// not changed.
        /// </summary>
        public void update(String PROGR_GEA, String GE, String ME, String QG, String TL, string trap_line, string lun_braccio_trap_line, string num_trap_line, string tipoMaglia, string larghAmi, string lunghAmi)
        {
            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);

                con.Open();

                // The SET list covers ME, QG, TL, the three trap-line columns, TIPO_MAGLIA,
                // LARGH_AMI and LUNGH_AMI. Every one of them is overwritten on each call, so a
                // caller that wants to keep a value must pass the current value back in.
                String strSql = "UPDATE [MV2JDGEA] " +
                           "SET  [ME] = @ME " +
                              ",[QG] = @QG  " +
                              ",[TL] = @TL, " +
                              "[TRAP_LINE] = @TRAP_LINE, [LUN_BRACCIO_TRAP_LINE] = @LUN_BRACCIO_TRAP_LINE," +
                              "[NUM_TRAP_LINE] = @NUM_TRAP_LINE, " +
                              "[TIPO_MAGLIA] = @TIPO_MAGLIA, " +
                              "[LARGH_AMI] = @LARGH_AMI, " +
                              "[LUNGH_AMI] = @LUNGH_AMI  " +
                         "WHERE [PROGR_GEA] = @PROGR_GEA "+
                         "AND [GE] = @GE;";

                SqlCeCommand comando = new SqlCeCommand(strSql, con);
                                
                // GE appears only in the WHERE clause, so update cannot change a row's GE; the
                // existing code must be passed to find the row.
                comando.Parameters.AddWithValue("@GE", GE);

                if (ME.Equals("")) comando.Parameters.Add("@ME", SqlDbType.Float).Value = DBNull.Value; else comando.Parameters.AddWithValue("@ME", Convert.ToDouble(ME));
                if (QG.Equals("")) comando.Parameters.Add("@QG", SqlDbType.Int).Value = DBNull.Value; else comando.Parameters.AddWithValue("@QG", QG);
                if (TL.Equals("")) comando.Parameters.Add("@TL", SqlDbType.Float).Value = DBNull.Value; else comando.Parameters.AddWithValue("@TL", Convert.ToDouble(TL));

                if (trap_line == null) comando.Parameters.Add("@TRAP_LINE", SqlDbType.Int).Value = DBNull.Value; else comando.Parameters.AddWithValue("@TRAP_LINE", trap_line);
                if (lun_braccio_trap_line == null) comando.Parameters.Add("@LUN_BRACCIO_TRAP_LINE", SqlDbType.Int).Value = DBNull.Value; else comando.Parameters.AddWithValue("@LUN_BRACCIO_TRAP_LINE", lun_braccio_trap_line);
                if (num_trap_line == null) comando.Parameters.Add("@NUM_TRAP_LINE", SqlDbType.Int).Value = DBNull.Value; else comando.Parameters.AddWithValue("@NUM_TRAP_LINE", num_trap_line);

                if (larghAmi == null) comando.Parameters.Add("@LARGH_AMI", SqlDbType.Int).Value = DBNull.Value; else comando.Parameters.AddWithValue("@LARGH_AMI", larghAmi);
                if (lunghAmi == null) comando.Parameters.Add("@LUNGH_AMI", SqlDbType.Int).Value = DBNull.Value; else comando.Parameters.AddWithValue("@LUNGH_AMI", lunghAmi);
                if (tipoMaglia == null) comando.Parameters.Add("@TIPO_MAGLIA", SqlDbType.Int).Value = DBNull.Value; else comando.Parameters.AddWithValue("@TIPO_MAGLIA", tipoMaglia);
                // As in insert, the value set here replaces the SqlDbType placeholder.
                comando.Parameters.AddWithValue("@PROGR_GEA", SqlDbType.Int).Value = Convert.ToInt32(PROGR_GEA);

                comando.ExecuteNonQuery();

                con.Close();                

            }
            catch (Exception EX)
            {
                MessageBoxEx.Show(EX.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
        }               

        #endregion

        #region ATTREZZO/IES GIA PRESENTE IN LISTA ATTREZZI PARTENZA

        /// <summary>
        /// True when departure progr already holds non-lost gear with this code and mesh type, and,
        /// if me is given, the same ME. qg and tl are accepted but do not take part in the match. A
        /// TIPO_MAGLIA stored as NULL never equals the parameter, so such rows are never reported
        /// as present. Returns false on any error after showing it.
        /// </summary>
        public bool attrezzoPresente(string codAttrezzo, string progr, string me, string qg, string tl,string TIPO_MAGLIA)
        {
            DataSet dsCodici = new DataSet();
            SqlCeConnection con;
            string strSql;
            SqlCeCommand comando;
            SqlCeDataAdapter da;
            DataTable tabellaCodiceIns;
            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                con.Open();
                // Example: codAttrezzo "ABC", progr "7", TIPO_MAGLIA "1" and me "" run "... WHERE
                // (GE = @GE) AND (PROGR = @PROGR) AND FLAG_PERDITA IS NULL AND (TIPO_MAGLIA =
                // @TIPO_MAGLIA)". With me "40", the text gains " AND ME=@ME" and @ME is bound to
                // 40.0.
                strSql = "SELECT GE FROM  MV2JDGEA WHERE (GE = @GE) AND (PROGR = @PROGR) AND FLAG_PERDITA IS NULL AND (TIPO_MAGLIA = @TIPO_MAGLIA)";
                // The ME condition is appended only when me is non-empty, so an empty me matches
                // any mesh size, including NULL.
                if (!me.Equals("")) strSql = strSql + " AND ME=@ME";

               
                comando = new SqlCeCommand(strSql, con);
                da = new SqlCeDataAdapter();
                comando.Parameters.AddWithValue("@GE", codAttrezzo);
                comando.Parameters.AddWithValue("@PROGR", progr);
                comando.Parameters.AddWithValue("@TIPO_MAGLIA", TIPO_MAGLIA);
                if (!me.Equals("")) comando.Parameters.AddWithValue("@ME", Convert.ToDouble(me));
                da.SelectCommand = comando;
                da.Fill(dsCodici, "CODICEPRESENTE");
                // The table is fetched by the name given to Fill, "CODICEPRESENTE".
                tabellaCodiceIns = dsCodici.Tables["CODICEPRESENTE"];
                con.Close();
                // Any count above zero means present; several matching rows give the same result
                // as one.
                if (tabellaCodiceIns.Rows.Count != 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception EX)
            {
                MessageBoxEx.Show(EX.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
            return false;
        }
        #endregion

        #region INSERIMENTO PARTENZA

        /// <summary>
        /// Prefills the gear of new departure progr by copying every gear row from the highest
        /// PROGR in MV2J_DEP that has a COD_INVIO, i.e. the last sent departure. Rows with a loss
        /// flag are skipped, so lost gear is not carried forward. FO and DU are passed as null and
        /// so are stored as NULL on the copies. If nothing has been sent yet, nothing is inserted.
        /// </summary>
        public void insertIniziale(string progr)
        {
            DataSet dsMax = new DataSet();
            DataSet ds;

            // Stays "" when MV2J_DEP has no row with COD_INVIO, and then the copy is skipped
            // entirely.
            string prmax = "";

            try
            {
                //recupero il progressivo di tutti gli attrezzi partenza dell'ultimo invio
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);

               
                // Rows without COD_INVIO are ignored, so a departure without one is never used as
                // the source, however high its PROGR.
                SqlCeCommand comando = new SqlCeCommand("SELECT MAX(PROGR) AS MAX FROM  MV2J_DEP WHERE COD_INVIO IS NOT NULL ", con);               
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                
                con.Open();
                da.SelectCommand = comando;
                da.Fill(dsMax, "MAX");
                con.Close();

                if(dsMax.Tables["MAX"].Rows.Count != 0 )
                {
                    // MAX over no rows still returns one row holding NULL, so the row count check
                    // alone does not mean a departure exists; ToString of that NULL gives "",
                    // which the next check catches.
                    prmax = dsMax.Tables["MAX"].Rows[0][0].ToString();

                    if (!prmax.Equals(""))
                    {
                        // selectAttrezziPartenza catches its own errors. If it failed, its DataSet
                        // has no "MV2JDGEA" table, Tables["MV2JDGEA"] is null, and the Rows access
                        // throws NullReferenceException, which is caught below, so two messages
                        // appear.
                        ds = selectAttrezziPartenza(prmax);
                        if(ds.Tables["MV2JDGEA"].Rows.Count != 0)
                        {
                            // Each insert opens its own connection and catches its own errors, and
                            // no transaction spans the loop. A failing row is shown and skipped,
                            // and the remaining rows are still copied.
                            for (int i = 0; i < ds.Tables["MV2JDGEA"].Rows.Count; i++)
                            {
                                String codice = ds.Tables["MV2JDGEA"].Rows[i]["GE"].ToString();
                                String me = ds.Tables["MV2JDGEA"].Rows[i]["ME"].ToString();
                                String qg = ds.Tables["MV2JDGEA"].Rows[i]["QG"].ToString();
                                String tl = ds.Tables["MV2JDGEA"].Rows[i]["TL"].ToString();
                                String denom = ds.Tables["MV2JDGEA"].Rows[i]["DENOM"].ToString();
                                // Every column is read as a string via ToString, so NULL database
                                // values arrive at insert as "" rather than null. For
                                // trap-line, tipoMaglia and the others, insert only maps null to
                                // NULL, so "" is passed on as a value; ME, QG, TL and the hook
                                // sizes do treat "" as NULL there.
                                String flagp = ds.Tables["MV2JDGEA"].Rows[i]["FLAG_PERDITA"].ToString();

                                string trap_line = ds.Tables["MV2JDGEA"].Rows[i]["trap_line"].ToString();
                                string lun_braccio_trap_line = ds.Tables["MV2JDGEA"].Rows[i]["lun_braccio_trap_line"].ToString();
                                string num_trap_line = ds.Tables["MV2JDGEA"].Rows[i]["num_trap_line"].ToString();
                                string tipoMaglia = ds.Tables["MV2JDGEA"].Rows[i]["TIPO_MAGLIA"].ToString();
                                string larghAmi = ds.Tables["MV2JDGEA"].Rows[i]["LARGH_AMI"].ToString();
                                string lunghAmi = ds.Tables["MV2JDGEA"].Rows[i]["LUNGH_AMI"].ToString();

                                // Only rows whose loss flag is empty are copied; flagp is
                                // therefore always empty when passed on, and insert stores it as
                                // NULL.
                                if (elneTo.dataLayer.businessLayer.Utility_di_validazione.isEmpty(flagp))
                                {
                                    // IR comes from App.GB.ir, not from the source row, so every
                                    // copy takes the current IR. Example: a source row with ME
                                    // NULL and QG 5 reaches insert as me "" and qg "5". It is
                                    // stored with ME NULL and QG bound as "5".
                                    insert(App.GB.ir, progr, codice, me, null, null, qg, tl, flagp, trap_line, lun_braccio_trap_line, num_trap_line, tipoMaglia, larghAmi, lunghAmi);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception EX)
            {
                MessageBoxEx.Show(EX.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
        }
        #endregion

        #region METODI NECESSARI PER LA DEPOSITAZIONE

        #region SELECT GENERICHE DA UTILIZZARE PER LE ALTRE SELECT
        //G.1.2 Query di estrazione tutti gli attrezzi della partenza pescata
        public DataSet selectAttrezziPartenzaPescata()
        {
            DataSet dsAttrezzi = new DataSet();
            SqlCeConnection con = null;
            try
            {
                DL_MV2J_DEP dep = new DL_MV2J_DEP();

                string progr = dep.selectProgrMax();
                if (elneTo.dataLayer.businessLayer.Utility_di_validazione.isEmpty(progr) == false)
                {
                    con = new SqlCeConnection(App.GB.connstr);

                    elneTo.core.sqlString convSql = new elneTo.core.sqlString();
                    string strSql = convSql.getSqlString(T_MV2JDGEA.LISTAATTREZZIPARTENZAPESCATA);

                    SqlCeCommand comando = new SqlCeCommand(strSql, con);                    
                    // progr is bound as the string that selectProgrMax returned, without
                    // conversion.
                    comando.Parameters.AddWithValue("@PROGR", progr);
                    SqlCeDataAdapter daAttrezziPartenza = new SqlCeDataAdapter();

                    con.Open();

                    daAttrezziPartenza.SelectCommand = comando;


                    daAttrezziPartenza.Fill(dsAttrezzi, "MV2JDGEA");
                }
                else
                {
                    MessageBoxEx.Show("Errore in selectAttrezziPartenzaPescata", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                }
            }
            catch (Exception EX)
            {
                MessageBoxEx.Show(EX.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
            return dsAttrezzi;
        }

        /// <summary>
        /// Runs the same statement as selectAttrezziPartenzaPescata, so the result is identical,
        /// including the error text shown.
        /// </summary>
        public DataSet selectAttrezziNoStivaSbarco()
        {
            DataSet dsAttrezzi = new DataSet();
            SqlCeConnection con = null;
            try
            {
                DL_MV2J_DEP dep = new DL_MV2J_DEP();

                string progr = dep.selectProgrMax();
                if (elneTo.dataLayer.businessLayer.Utility_di_validazione.isEmpty(progr) == false)
                {
                    con = new SqlCeConnection(App.GB.connstr);

                    elneTo.core.sqlString convSql = new elneTo.core.sqlString();
                    // Uses the same sqlString key as selectAttrezziPartenzaPescata, so editing
                    // that statement changes both results.
                    string strSql = convSql.getSqlString(T_MV2JDGEA.LISTAATTREZZIPARTENZAPESCATA);

                    SqlCeCommand comando = new SqlCeCommand(strSql, con);
                    comando.Parameters.AddWithValue("@PROGR", progr);
                    SqlCeDataAdapter daAttrezziPartenza = new SqlCeDataAdapter();

                    con.Open();

                    daAttrezziPartenza.SelectCommand = comando;


                    daAttrezziPartenza.Fill(dsAttrezzi, "MV2JDGEA");
                }
                else
                {
                    MessageBoxEx.Show("Errore in selectAttrezziPartenzaPescata", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                }
            }
            catch (Exception EX)
            {
                MessageBoxEx.Show(EX.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
            return dsAttrezzi;
        }

        //G.2	Query per prelevare gli attrezzi in prima utilizzazione con licenza = true
        public DataSet selectAttrezziPrimoAccesso()
        {
            DataSet dsAttrezzi = new DataSet();

            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);

                String strSql = "SELECT  *  FROM MV2JATT2 AS ATT WHERE   ATT.FLAG_LICENZA=1 ";

                SqlCeCommand comando = new SqlCeCommand(strSql, con);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                con.Open();

                da.SelectCommand = comando;

                da.Fill(dsAttrezzi, "MV2JDGEA");

                con.Close();

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return dsAttrezzi;
            }
            return dsAttrezzi;
        }

        //G.4    Query per recuperare il dettaglio di un attrezzo dell'ultima partenza   
        public DataSet dettaglioAttrezzoPartenza(String GE)
        {
            DataSet dsDatiAttrezzo = new DataSet();
            SqlCeConnection con = null;

            try
            {

                DL_MV2J_DEP dataLayerInizioOperazionePartenza = new DL_MV2J_DEP();

                string progr = dataLayerInizioOperazionePartenza.selectProgrMax();
                if (elneTo.dataLayer.businessLayer.Utility_di_validazione.isEmpty(progr) == false)
                {
                    con = new SqlCeConnection(App.GB.connstr);

                    elneTo.core.sqlString convSql = new elneTo.core.sqlString();
                    string strSql = convSql.getSqlString(T_MV2JDGEA.DETTAGLIOATTREZZOPARTENZA);

                    SqlCeCommand comando = new SqlCeCommand(strSql, con);                                       
                    comando.Parameters.AddWithValue("@PROGR", progr);                    
                    comando.Parameters.AddWithValue("@GE", GE);                    
                    SqlCeDataAdapter daDatiAttrezzoPartenza = new SqlCeDataAdapter();

                    con.Open();

                    daDatiAttrezzoPartenza.SelectCommand = comando;

                    daDatiAttrezzoPartenza.Fill(dsDatiAttrezzo, "MV2JDGEA");
                }
                else
                {
                    MessageBoxEx.Show("Errore durante il recupero del progressivo dell'ultima partenza. Inserire prima una partenza. ", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                }

            }
            catch (Exception EX)
            {
                MessageBoxEx.Show(EX.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }

            return dsDatiAttrezzo;
        }
        #endregion

        /// <summary>
        /// Marks (or clears, when flag is null) the loss flag on one gear row. The same optional
        /// filters are applied twice: once to the row being updated and once inside the
        /// MAX(PROGR_GEA) subquery, so only the newest matching row for this GE is touched. An
        /// empty me, tl or qg drops that filter entirely rather than matching NULL. When flag is
        /// null the filter "FLAG_PERDITA = 1" is added, so clearing only affects a row that is
        /// currently flagged. Parameters cf and ir are not used in the statement.
        /// </summary>
        public void updateFlagPerdita(String codiceAttrezzoPerso, String cf, String ir, String flag, String me, String tl, String qg)
        {
            SqlCeConnection con = null;
            try
            {
                con = new SqlCeConnection(App.GB.connstr);

                con.Open();
                // Example: me "10", tl "", qg "3", flag "1" give filtriAggiuntivi " AND ME= @ME
                // AND QG= @QG". The statement then becomes "UPDATE MV2JDGEA SET
                // FLAG_PERDITA=@FLAG_PERDITA WHERE GE=@GE  AND ME= @ME AND QG= @QG AND
                // MV2JDGEA.PROGR_GEA IN (SELECT MAX (PROGR_GEA) FROM MV2JDGEA WHERE GE=@GE  AND
                // ME= @ME AND QG= @QG) ".
                String filtriAggiuntivi = "";
                // Each appended fragment is reused verbatim in the subquery below, so the outer
                // row and the row chosen by MAX must satisfy identical conditions; adding a filter
                // in one place only would let MAX pick a row the outer WHERE then rejects,
                // updating nothing.
                if (me.Equals("") == false) filtriAggiuntivi = filtriAggiuntivi + " AND ME= @ME";
                if (tl.Equals("") == false) filtriAggiuntivi = filtriAggiuntivi + " AND TL= @TL";
                if (qg.Equals("") == false) filtriAggiuntivi = filtriAggiuntivi + " AND QG= @QG";
                // When flag is non-null, no FLAG_PERDITA filter is added, so an already flagged
                // row can still be chosen by MAX and have its flag overwritten.
                if (flag == null) filtriAggiuntivi = filtriAggiuntivi + " AND FLAG_PERDITA= 1";

                string strSql =  "UPDATE MV2JDGEA SET FLAG_PERDITA=@FLAG_PERDITA WHERE GE=@GE ";

                strSql = strSql + filtriAggiuntivi;
                // PROGR_GEA is taken as increasing with insertion order here, so MAX selects the
                // most recently inserted matching gear row across all departures, not just the
                // current one.
                strSql = strSql + " AND MV2JDGEA.PROGR_GEA IN (SELECT MAX (PROGR_GEA) FROM MV2JDGEA WHERE GE=@GE ";
                strSql = strSql + filtriAggiuntivi + ") ";


                SqlCeCommand comando = new SqlCeCommand(strSql, con);
                comando.Parameters.AddWithValue("@GE", codiceAttrezzoPerso);
                if (me.Equals("") == false) comando.Parameters.AddWithValue("@ME", Convert.ToDouble(me));
                if (tl.Equals("") == false) comando.Parameters.AddWithValue("@TL", Convert.ToDouble(tl));
                if (qg.Equals("") == false) comando.Parameters.AddWithValue("@QG", qg);
                // A null flag is written as a typed NVarChar DBNull because AddWithValue cannot
                // infer a type from a null value.
                if (flag == null) comando.Parameters.Add("@FLAG_PERDITA", SqlDbType.NVarChar).Value = DBNull.Value; else comando.Parameters.AddWithValue("@FLAG_PERDITA", flag);
                // The affected-row count is discarded. When the filters exclude every row, nothing
                // changes and nothing is reported.
                comando.ExecuteNonQuery();
            
            }
            catch (Exception EX)
            {
                MessageBoxEx.Show(EX.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            finally
            {
                // con is assigned before anything that can throw in the try block except the
                // constructor itself; if the constructor throws, con is still null here and Close
                // raises a NullReferenceException from the finally block.
                con.Close();
            }
        }

        /// <summary>
        /// restituisce il messaggio alla WebView temando conto degli attrezzi inseriti
        /// </summary>
        /// <param name="progr"></param>
        /// <returns></returns>
        public string restituisceMessaggio( String progr)
        {
            // Builds one "<AB>…</AB>" block per MV2JDGEA row with this PROGR, each holding twelve
            // ";"-terminated fields: GE, ME, FO, DU, QG, TL, three trap-line fields, TIPO_MAGLIA,
            // LUNGH_AMI and LARGH_AMI. No rows gives "". Example, with no characters replaced: GE
            // "ABC", ME 40, QG 2 and the other columns NULL give "<AB>ABC;40;;;2;;N;0;0;;;;</AB>".
            string strMessaggio = "";

            DataSet dsAttrezzi = new DataSet();
            SqlCeConnection con = null;
            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                con.Open();

                // SELECT * returns every column, and the loop reads them by name, so a renamed
                // column throws and reaches the catch below.
                SqlCeCommand comando = new SqlCeCommand("SELECT * FROM  MV2JDGEA WHERE PROGR=@PROGR", con);               
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                comando.Parameters.AddWithValue("@PROGR", progr);

                da.SelectCommand = comando;

                da.Fill(dsAttrezzi, "ATTREZZI");

                // A successful Fill always adds the "ATTREZZI" table, so Tables[0] here is that
                // table.
                if (dsAttrezzi.Tables.Count != 0)
                {
                    if (dsAttrezzi.Tables[0].Rows.Count != 0)
                    {
                        for (int i = 0; i < dsAttrezzi.Tables[0].Rows.Count; ++i)
                        {
                            strMessaggio += "<AB>";
                            // Each value is passed through the XML character replacement together
                            // with its trailing ";", so the separator is inside the escaped text.
                            // NULL columns become "" through ToString, giving an empty field such
                            // as "LLD;;".
                            strMessaggio += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsAttrezzi.Tables[0].Rows[i]["GE"].ToString() + ";");
                            strMessaggio += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsAttrezzi.Tables[0].Rows[i]["ME"].ToString() + ";");
                            strMessaggio += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsAttrezzi.Tables[0].Rows[i]["FO"].ToString() + ";");
                            strMessaggio += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsAttrezzi.Tables[0].Rows[i]["DU"].ToString() + ";");
                            strMessaggio += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsAttrezzi.Tables[0].Rows[i]["QG"].ToString() + ";");
                            strMessaggio += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsAttrezzi.Tables[0].Rows[i]["TL"].ToString() + ";");

                            // Only gear "LLD" carries real trap-line values; any other gear sends
                            // the fixed placeholders "N;0;0;" in the same three positions to keep
                            // the field count at twelve.
                            if (dsAttrezzi.Tables[0].Rows[i]["GE"].ToString() == "LLD")
                            {
                                strMessaggio += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsAttrezzi.Tables[0].Rows[i]["TRAP_LINE"].ToString() + ";");
                                strMessaggio += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsAttrezzi.Tables[0].Rows[i]["LUN_BRACCIO_TRAP_LINE"].ToString() + ";");
                                strMessaggio += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsAttrezzi.Tables[0].Rows[i]["NUM_TRAP_LINE"].ToString() + ";");

                                // Note the order is LUNGH_AMI before LARGH_AMI in the message, the
                                // reverse of the insert and update parameter order.
                                strMessaggio += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsAttrezzi.Tables[0].Rows[i]["TIPO_MAGLIA"].ToString() + ";");
                                strMessaggio += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsAttrezzi.Tables[0].Rows[i]["LUNGH_AMI"].ToString() + ";");
                                strMessaggio += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsAttrezzi.Tables[0].Rows[i]["LARGH_AMI"].ToString() + ";");
                            }
                            else
                            {
                                // The three placeholders are appended as literals and are not
                                // passed through the XML character replacement.
                                strMessaggio += "N;";
                                strMessaggio += "0;";
                                strMessaggio += "0;";
                                strMessaggio += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsAttrezzi.Tables[0].Rows[i]["TIPO_MAGLIA"].ToString() + ";");

                                strMessaggio += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsAttrezzi.Tables[0].Rows[i]["LUNGH_AMI"].ToString() + ";");
                                strMessaggio += elneTo.dataLayer.businessLayer.Utility_di_validazione.SostituisciCaratteriNonPermessiXml(dsAttrezzi.Tables[0].Rows[i]["LARGH_AMI"].ToString() + ";");
                            }
                            strMessaggio += "</AB>";
                        }
                    
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged through core.Log and rethrown. Unlike most methods here, no
                // message box is shown, and the caller receives the exception.
                core.Log.LogWrite(e.Message, core.Log.logType.error);
                // "throw e" resets the stack trace to this line; the log entry holds only the
                // message.
                throw e;
            }
            finally
            {
                // con is set before Open, so it is non-null here unless the constructor itself
                // threw.
                con.Close();
            }
            return strMessaggio;
        }

        /// <summary>
        /// true se master presente nell lista attrezzi partenza -> Tonno rosso
        /// </summary>
        /// <param name="progr"></param>
        /// <returns></returns>
        public bool pescaTonnoRossoConPalangaro(string progr)
        {
            DataSet dsCodiceAttrezzo = new DataSet();
            SqlCeConnection con = null;
            try
            {
                con = new SqlCeConnection(App.GB.connstr);
                con.Open();

                SqlCeCommand comando = new SqlCeCommand("SELECT ATT.CODE1 AS CODEATT FROM MV2JFGEA AS FGEA INNER JOIN MV2JATT2 AS ATT ON FGEA.GE = ATT.CODE2 WHERE (FGEA.PROGR = @PROGR)", con);               
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                comando.Parameters.AddWithValue("@PROGR", progr);

                da.SelectCommand = comando;

                da.Fill(dsCodiceAttrezzo, "CODICEATTREZZO");

                if (dsCodiceAttrezzo.Tables.Count != 0)
                {
                    for (int i = 0; i < dsCodiceAttrezzo.Tables[0].Rows.Count; i++)
                    {
                        // The comparison is on text, so a CODE1 stored as "055" or " 55" does not
                        // match.
                        if (dsCodiceAttrezzo.Tables[0].Rows[i]["CODEATT"].ToString().Equals("55")) return true;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception EX)
            {
                MessageBoxEx.Show(EX.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            finally
            {
                con.Close();
            }
            return false;
        }

        /// <summary>
        /// dettaglio attrezzo partenza
        /// </summary>
        /// <param name="progr_gea"></param>
        /// <returns></returns>
        public DataSet dettaglioAttrezzo(string progr_gea)
        {
            DataSet dsDatiAttrezzo = new DataSet();
            SqlCeConnection con = null;

            try
            {
                con = new SqlCeConnection(App.GB.connstr);

                String strSql = "SELECT GE,ME, QG, TL, TRAP_LINE, LUN_BRACCIO_TRAP_LINE, NUM_TRAP_LINE, LARGH_AMI, LUNGH_AMI, TIPO_MAGLIA FROM MV2JDGEA WHERE PROGR_GEA = @PROGR_GEA ";

                SqlCeCommand comando = new SqlCeCommand(strSql, con);
                comando.Parameters.AddWithValue("@PROGR_GEA", progr_gea);

                SqlCeDataAdapter daDatiAttrezzoPartenza = new SqlCeDataAdapter();

                con.Open();

                daDatiAttrezzoPartenza.SelectCommand = comando;

                daDatiAttrezzoPartenza.Fill(dsDatiAttrezzo, "MV2JDGEA");
            }
            catch (Exception EX)
            {
                MessageBoxEx.Show(EX.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            return dsDatiAttrezzo;
        }

        /// <summary>
        /// recupera gli attrezzi con licenza della partenza indicata
        /// </summary>
        /// <returns></returns>
        public DataSet selectAttrezzi( string progr)
        {
            DataSet dsAttrezzi = new DataSet();

            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);

                // PROGR_GEA is returned with each row; it is the key that dettaglioAttrezzo,
                // update and delete(progr_gea) take.
                String strSql = "SELECT GEA.GE, GEA.PROGR, GEA.ME, GEA.QG, GEA.TL,GEA.PROGR_GEA, ATT.DENOM + ' - ' + GEA.GE AS DENOM, GEA.trap_line, GEA.lun_braccio_trap_line, GEA.num_trap_line, GEA.largh_ami, GEA.lungh_ami, GEA.tipo_maglia FROM MV2JDGEA AS GEA,MV2JATT2 AS ATT WHERE GEA.PROGR=@PROGR AND ATT.FLAG_LICENZA=1 AND ATT.CODE2=GEA.GE ";

                SqlCeCommand comando = new SqlCeCommand(strSql, con);
                SqlCeDataAdapter da = new SqlCeDataAdapter();

                con.Open();

                comando.Parameters.AddWithValue("@PROGR", progr);

                da.SelectCommand = comando;

                da.Fill(dsAttrezzi, "MV2JDGEA");

                con.Close();
            }
            catch (Exception EX)
            {
                MessageBoxEx.Show(EX.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            return dsAttrezzi;
        }

        /// <summary>
        /// Returns DENOM of the first row from the DENOMINAZIONEATTREZZO statement for PROGR. Query
        /// errors are rethrown with an explanatory message; an empty result throws
        /// IndexOutOfRangeException at the return.
        /// </summary>
        public String denominazioneAttrezzo(String PROGR)
        {
            DataSet dsAttrezzo = new DataSet();
            SqlCeConnection con = null;
            try
            {

                con = new SqlCeConnection(App.GB.connstr);

                elneTo.core.sqlString convSql = new elneTo.core.sqlString();
                // The statement text comes from sqlString under T_MV2JDGEA.DENOMINAZIONEATTREZZO.
                // It must return a DENOM column, which is read by name at the return.
                string strSql = convSql.getSqlString(T_MV2JDGEA.DENOMINAZIONEATTREZZO);

                SqlCeCommand comando = new SqlCeCommand(strSql, con);                
                SqlCeDataAdapter daDenom = new SqlCeDataAdapter();

                con.Open();

                comando.Parameters.AddWithValue("@PROGR", PROGR);                

                daDenom.SelectCommand = comando;

                daDenom.Fill(dsAttrezzo, "MV2JDGEA");

                con.Close();

            }
            catch (Exception EX)
            {
                // Wrapping in a plain Exception keeps only the message text; the original
                // exception type and stack trace are not attached as InnerException.
                throw new Exception("Errore durante la ricerca dell'attrezzo utilizzato nell'operazione di partenza. Impossibile proseguire. Err: " + EX.Message);
            }
            finally
            {
                if (con != null)
                {
                    // Calling Close on a connection already closed raises no error, so closing
                    // twice on the success path is harmless.
                    con.Close();
                }
            }
            // Runs after the finally block. With one or more rows it returns DENOM of the first
            // row, and a NULL DENOM gives "".
            return dsAttrezzo.Tables[0].Rows[0]["DENOM"].ToString();

        }

        /// <summary>
        /// Returns the GE value of the first MV2JDGEA row whose code equals att, or "" when none.
        /// The command runs once through ExecuteNonQuery and again through Fill; only the Fill
        /// result is used.
        /// </summary>
        public string recuperaDescrAttGe(string att)
        {
            DataSet ds = new DataSet();
            string strMotExc = "";
            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);

                con.Open();


                // The WHERE compares GE with att, so any text returned is the stored GE that
                // compared equal to att. For example, att "ABC" gives "ABC" when present and ""
                // when absent.
                SqlCeCommand cmd = new SqlCeCommand("SELECT GE FROM MV2JDGEA WHERE GE = @CODE2", con);
                cmd.Parameters.AddWithValue("@CODE2", att);
                // The result of this ExecuteNonQuery is discarded; the adapter below runs the same
                // command again to get the rows.
                cmd.ExecuteNonQuery();

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                // The table is named "ME" although it holds GE values, and it is looked up by that
                // name next.
                da.Fill(ds, "ME");
                
                DataTable tabellaCodiceIns = ds.Tables["ME"];

                //Se la tabelle è vuota gestiecque l'errore in fase di invio
                if (tabellaCodiceIns.Rows.Count != 0)
                {
                    strMotExc = tabellaCodiceIns.Rows[0][0].ToString();
                }

            }
            catch (Exception EX)
            {
                // On failure the message is shown and "" is returned, the same value as for no
                // match.
                MessageBoxEx.Show(EX.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
            return strMotExc;
        }

        #endregion
    }
}
