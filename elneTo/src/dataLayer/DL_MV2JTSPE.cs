/*
 * Reads and writes rows of the MV2JTSPE table in the SQL Server Compact database named by
 * App.GB.connstr. Rows are picked by PROGR and the species code SN, and the trasbordo methods also
 * use PROGR_SN. Every method opens its own connection, binds its arguments as parameters, runs its
 * command and closes the connection. Some methods take their SQL text from sqlString.getSqlString
 * under a T_MV2J_TSPE key, and others carry it inline. Errors are shown in a MessageBoxEx and
 * swallowed, so callers get an empty DataSet, "0" or nothing; only restituisceMessaggio logs and
 * rethrows.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;
using System.Windows.Media.Effects;
using Microsoft.Win32;
using elneTo.businessLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.core;
using elneTo.Resources;

namespace elneTo.dataLayer
{
    /// <summary>
    /// Has no fields: everything a call needs comes from its arguments and App.GB.connstr, so calls
    /// on the same instance do not affect each other.
    /// </summary>
    class DL_MV2JTSPE
    {
        /// <summary>
        /// Returns what the T_MV2J_TSPE.SELECT statement yields for one PROGR, in a table named
        /// MV2JTSPE. If the fill does not run, the DataSet comes back with no tables, so Tables[0]
        /// must not be read without checking Tables.Count.
        /// </summary>
        public DataSet select(int progr)
        {
            DataSet myDataSet = new DataSet();
            SqlCeConnection cn = new SqlCeConnection();
            try
            {
                SqlCeConnectionStringBuilder builder1 = new SqlCeConnectionStringBuilder();
                builder1.DataSource = App.GB.connstr;
                cn = new SqlCeConnection();
                cn.ConnectionString = App.GB.connstr;
                // The SQL text is looked up by key, and only PROGR is bound, so the statement
                // stored under SELECT can use no other parameter without failing at the fill.
                sqlString ss = new sqlString();
                string select = ss.getSqlString(T_MV2J_TSPE.SELECT);
                SqlCeCommand cmd = new SqlCeCommand(select, cn);
                cmd.Parameters.AddWithValue("PROGR", progr);
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();
                cn.Open();
                myDataAdapter.SelectCommand = cmd;
                // Fill creates the table named MV2JTSPE in the DataSet and loads the rows while
                // the connection is open.
                myDataAdapter.Fill(myDataSet, "MV2JTSPE");
                cn.Close();
            }
            catch (System.Exception ex)
            {
                // The error is only shown, not rethrown, so the method still returns the DataSet
                // built so far.
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            return myDataSet;
        }

        /// <summary>
        /// Same flow as select, but runs the SELECTLISTASPECIE statement; its result table is also
        /// named MV2JTSPE, so the two results cannot be told apart by table name.
        /// </summary>
        public DataSet selectListaSpecie(int progr)
        {
            DataSet myDataSet = new DataSet();
            SqlCeConnection cn = new SqlCeConnection();
            try
            {
                SqlCeConnectionStringBuilder builder1 = new SqlCeConnectionStringBuilder();
                builder1.DataSource = App.GB.connstr;
                cn = new SqlCeConnection();
                cn.ConnectionString = App.GB.connstr;
                sqlString ss = new sqlString();
                string select = ss.getSqlString(T_MV2J_TSPE.SELECTLISTASPECIE);
                SqlCeCommand cmd = new SqlCeCommand(select, cn);
                cmd.Parameters.AddWithValue("PROGR", progr);
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();
                cn.Open();
                myDataAdapter.SelectCommand = cmd;
                myDataAdapter.Fill(myDataSet, "MV2JTSPE");
                cn.Close();
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            return myDataSet;
        }

        /// <summary>
        /// Runs the SELECTSPECIE statement. Here PROGR arrives as a string and is bound as text,
        /// while select and selectListaSpecie bind an int.
        /// </summary>
        public DataSet selectSpecieTrasbordo(string progr)
        {
            DataSet myDataSet = new DataSet();
            SqlCeConnection cn = new SqlCeConnection();
            try
            {
                SqlCeConnectionStringBuilder builder1 = new SqlCeConnectionStringBuilder();
                builder1.DataSource = App.GB.connstr;
                cn = new SqlCeConnection();
                cn.ConnectionString = App.GB.connstr;
                sqlString ss = new sqlString();
                string select = ss.getSqlString(T_MV2J_TSPE.SELECTSPECIE);
                SqlCeCommand cmd = new SqlCeCommand(select, cn);
                cmd.Parameters.AddWithValue("PROGR", progr);
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();
                cn.Open();
                myDataAdapter.SelectCommand = cmd;
                myDataAdapter.Fill(myDataSet, "MV2JTSPE");
                cn.Close();
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            return myDataSet;
        }

        /// <summary>
        /// Runs the DELETE statement with PROGR and the species code bound to SN. Nothing is
        /// returned, so a caller cannot tell whether any row matched or whether the message box was
        /// shown.
        /// </summary>
        public void delete(int progr, string codiceSpecie)
        {
            SqlCeConnection cn = new SqlCeConnection();
            try
            {
                SqlCeConnectionStringBuilder builder1 = new SqlCeConnectionStringBuilder();
                builder1.DataSource = App.GB.connstr;
                cn = new SqlCeConnection();
                cn.ConnectionString = App.GB.connstr;
                sqlString ss = new sqlString();
                string delete = ss.getSqlString(T_MV2J_TSPE.DELETE);
                SqlCeCommand cmd = new SqlCeCommand(delete, cn);
                cmd.Parameters.AddWithValue("PROGR", progr);
                cmd.Parameters.AddWithValue("SN", codiceSpecie);
                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Runs the COUNTSPECIE statement for one PROGR and SN and hands back its result as a
        /// DataSet, not as a number. The value sits in the MV2JTSPE table of the result, and that
        /// table is absent when the query fails.
        /// </summary>
        public DataSet countSpecie(int progr, string codiceSpecie)
        {
            DataSet myDataSet = new DataSet();
            SqlCeConnection cn = new SqlCeConnection();
            try
            {
                SqlCeConnectionStringBuilder builder1 = new SqlCeConnectionStringBuilder();
                builder1.DataSource = App.GB.connstr;
                cn = new SqlCeConnection();
                cn.ConnectionString = App.GB.connstr;
                sqlString ss = new sqlString();
                string select = ss.getSqlString(T_MV2J_TSPE.COUNTSPECIE);
                SqlCeCommand cmd = new SqlCeCommand(select, cn);
                cmd.Parameters.AddWithValue("PROGR", progr);
                cmd.Parameters.AddWithValue("SN", codiceSpecie);
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();
                cn.Open();
                myDataAdapter.SelectCommand = cmd;
                myDataAdapter.Fill(myDataSet, "MV2JTSPE");
                cn.Close();
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            return myDataSet;
        }

        /// <summary>
        /// Adds a row through the INSERT statement with IR, PROGR, SN and WT. Any failure, such as
        /// a duplicate key rejected by the database, ends in the message box.
        /// </summary>
        public void insert(string IR, int PROGR, string SN, int WT)
        {
            try
            {
                SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);
                sqlString ss = new sqlString();
                string insert = ss.getSqlString(T_MV2J_TSPE.INSERT);
                SqlCeCommand cmd = new SqlCeCommand(insert, cn);

                cmd.Parameters.AddWithValue("@IR", IR);
                cmd.Parameters.AddWithValue("@PROGR", PROGR);
                cmd.Parameters.AddWithValue("@SN", SN);
                // WT arrives as an int and is cast to decimal before Utility.ConverteToDecimal, so
                // a weight passed here can only be a whole number.
                cmd.Parameters.AddWithValue("@WT", Utility.ConverteToDecimal((decimal)WT));

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Overload that runs the DELETEBYPROGR statement with PROGR as its only parameter, where
        /// the other delete also binds SN.
        /// </summary>
        public void delete(int progr)
        {
            try
            {
                SqlCeConnectionStringBuilder builder1 = new SqlCeConnectionStringBuilder();
                builder1.DataSource = App.GB.connstr;
                SqlCeConnection cn = new SqlCeConnection();
                cn = new SqlCeConnection();
                cn.ConnectionString = App.GB.connstr;
                sqlString ss = new sqlString();
                string delete = ss.getSqlString(T_MV2J_TSPE.DELETEBYPROGR);
                SqlCeCommand cmd = new SqlCeCommand(delete, cn);
                cmd.Parameters.AddWithValue("PROGR", progr);
                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
                
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Runs the UPDATEWT statement for one PROGR and SN with a signed weight. When tipoModifica
        /// is exactly "TRASBORDO" (case-sensitive), WTSPE is bound as given. Any other text negates
        /// it, so WTSPE 120 with "X" binds -120. A null tipoModifica throws at Equals, so the
        /// update is skipped and the message box is shown.
        /// </summary>
        public void updatePeso(int progr, string SN, int WTSPE, string tipoModifica)
        {
            try
            {
                SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);
                sqlString ss = new sqlString();
                string update = ss.getSqlString(T_MV2J_TSPE.UPDATEWT);
                SqlCeCommand cmd = new SqlCeCommand(update, cn);
                cmd.Parameters.AddWithValue("PROGR", progr);
                cmd.Parameters.AddWithValue("@SN", SN);
                if (tipoModifica.Equals("TRASBORDO"))
                {
                    cmd.Parameters.AddWithValue("@WTSPE", WTSPE);
                }
                else
                {
                    // Arithmetic is unchecked here, so int.MinValue times -1 stays int.MinValue
                    // instead of throwing.
                    cmd.Parameters.AddWithValue("@WTSPE", WTSPE*-1);
                }

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }

        }

        /// <summary>
        /// Runs the UPDATE statement with SN, WT and PROGR bound. As in insert, WT is cast from int
        /// to decimal before conversion, so fractions cannot be passed.
        /// </summary>
        public void update(int PROGR, string SN, int WT)
        {
            try
            {
                SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);
                sqlString ss = new sqlString();
                string insert = ss.getSqlString(T_MV2J_TSPE.UPDATE);
                SqlCeCommand cmd = new SqlCeCommand(insert, cn);

                cmd.Parameters.AddWithValue("@SN", SN);
                cmd.Parameters.AddWithValue("@WT", Utility.ConverteToDecimal((decimal)WT));

                cmd.Parameters.AddWithValue("@PROGR", PROGR);

                cn.Open();
                // ExecuteNonQuery returns the number of rows the statement changed.
                var righe = cmd.ExecuteNonQuery();
                cn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Builds the text block for one PROGR. For each MV2JTSPE row it writes
        /// &lt;HB&gt;&lt;DT&gt;, then SN, WT, NF, WL, FL, NQ, NB, S6, S8, GE, the literal WGH, FA,
        /// SA, ID, SD, UI, EZ, an empty field and AREA_GSA, each followed by ';'. It then writes
        /// &lt;/DT&gt;, the text DL_MV2JTSPE_PRO returns for that row, and &lt;/HB&gt;. With no
        /// matching rows it returns an empty string.
        /// </summary>
        public string restituisceMessaggio(string progr)
        {
            string Messaggio = "";

            DataSet myDataSet = new DataSet();
            // Declared outside the try so that the finally block can reach it and close it.
            SqlCeConnection cn = null;

            try
            {

                cn = new SqlCeConnection(App.GB.connstr);
                cn.Open();

                // Inline query rather than a sqlString key. With SELECT *, the loop reads columns
                // by name, so each name used below must exist in MV2JTSPE or the DataRow indexer
                // throws.
                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM MV2JTSPE WHERE PROGR=@PROGR", cn);
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();

                cmd.Parameters.AddWithValue("@PROGR", progr);

                myDataAdapter.SelectCommand = cmd;
                // The table is named SPECIETRASBORDO here, but the code below reads it only as
                // Tables[0].
                myDataAdapter.Fill(myDataSet, "SPECIETRASBORDO");

                // Guards the Tables[0] access. With no rows the loop is skipped and Messaggio
                // stays "".
                if (!(myDataSet.Tables.Count == 0) && !(myDataSet.Tables[0].Rows.Count == 0))
                {
                    for (int i = 0; i < myDataSet.Tables[0].Rows.Count; i++)
                    {
                        // PROGR_SN is passed with progr to DL_MV2JTSPE_PRO below, which ties the
                        // nested text to this particular row.
                        var progrPro = myDataSet.Tables[0].Rows[i]["PROGR_SN"].ToString();

                        Messaggio = Messaggio + "<HB>";
                        Messaggio = Messaggio + "<DT>";

                        // The ';' is appended before SostituisciCaratteriNonPermessiXml runs, so
                        // the function sees each value with its separator. For example, an SN of
                        // ABC is passed in as "ABC;".
                        Messaggio = Messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(myDataSet.Tables[0].Rows[i]["SN"].ToString() + ";");
                        // WT and NQ go through Utility.ConverteDaObjectToStringaDecimal instead of
                        // ToString, so their text follows that helper's formatting and not the
                        // default decimal format.
                        Messaggio = Messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.ConverteDaObjectToStringaDecimal(myDataSet.Tables[0].Rows[i]["WT"]) + ";");
                        Messaggio = Messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(myDataSet.Tables[0].Rows[i]["NF"].ToString() + ";");
                        Messaggio = Messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(myDataSet.Tables[0].Rows[i]["WL"].ToString() + ";");
                        Messaggio = Messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(myDataSet.Tables[0].Rows[i]["FL"].ToString() + ";");
                        Messaggio = Messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(Utility.ConverteDaObjectToStringaDecimal(myDataSet.Tables[0].Rows[i]["NQ"]) + ";");
                        Messaggio = Messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(myDataSet.Tables[0].Rows[i]["NB"].ToString() + ";");
                        Messaggio = Messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(myDataSet.Tables[0].Rows[i]["S6"].ToString() + ";");
                        Messaggio = Messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(myDataSet.Tables[0].Rows[i]["S8"].ToString() + ";");
                        Messaggio = Messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(myDataSet.Tables[0].Rows[i]["GE"].ToString() + ";");

                        // A fixed WGH field sits between GE and FA in every block; it does not
                        // come from the row.
                        Messaggio = Messaggio + "WGH;";

                        Messaggio = Messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(myDataSet.Tables[0].Rows[i]["FA"].ToString() + ";");
                        Messaggio = Messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(myDataSet.Tables[0].Rows[i]["SA"].ToString() + ";");
                        Messaggio = Messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(myDataSet.Tables[0].Rows[i]["ID"].ToString() + ";");
                        Messaggio = Messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(myDataSet.Tables[0].Rows[i]["SD"].ToString() + ";");
                        Messaggio = Messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(myDataSet.Tables[0].Rows[i]["UI"].ToString() + ";");
                        Messaggio = Messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(myDataSet.Tables[0].Rows[i]["EZ"].ToString() + ";");

                        // This bare ';' leaves the 18th field empty, so AREA_GSA is the 19th
                        // field, followed by a trailing ';'.
                        Messaggio = Messaggio + ";";
                        Messaggio = Messaggio + Utility_di_validazione.SostituisciCaratteriNonPermessiXml(myDataSet.Tables[0].Rows[i]["AREA_GSA"].ToString() + ";");

                        Messaggio = Messaggio + "</DT>";

                        // A new DL_MV2JTSPE_PRO is created for each row. Its text goes after </DT>
                        // and before </HB>, inside the same block.
                        DL_MV2JTSPE_PRO dlMV2J_TSPE_PRO = new DL_MV2JTSPE_PRO();
                        Messaggio = Messaggio + dlMV2J_TSPE_PRO.restituisceMessaggio(progr, progrPro);

                        Messaggio = Messaggio + "</HB>";
                    }

                }

            }
            catch (System.Exception ex)
            {
                // Unlike the other methods, a failure is logged and rethrown, so the caller
                // building the message must handle it. The finally block runs while the exception
                // leaves the method.
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
                throw ex;
            }
            finally
            {
                cn.Close();
            }

            return Messaggio;

        }

        /// <summary>
        /// Writes WT, NF, NQ, NB, MM, S6 and S8 with inline SQL. The WHERE clause has no PROGR_SN,
        /// so every row with that PROGR and SN gets the same values. WTSPE is written as given,
        /// with no sign change. The string fields are bound as text even when empty, whereas
        /// aggiornaSpecieTrasbordo turns empty values into NULL.
        /// </summary>
        public void updatePesoTonnoRosso(int progr, string SN, int WTSPE, string tipoModifica, string NF, string NQ, string NB, string MM,string S6,string S8)
        {
            try
            {
                SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);
                // Parameters are matched by name, so the order in which they are added below need
                // not follow their order in this text.
                string updatePesoTonnoRosso = "UPDATE [MV2JTSPE] SET     WT = @WTSPE, NF = @NF, NQ = @NQ, NB = @NB, MM=@MM, S6 = @S6, S8 = @S8  WHERE (PROGR=@PROGR) AND (SN = @SN)";
                SqlCeCommand cmd = new SqlCeCommand(updatePesoTonnoRosso, cn);
                cmd.Parameters.AddWithValue("PROGR", progr);
                cmd.Parameters.AddWithValue("@SN", SN);
                cmd.Parameters.AddWithValue("@MM", MM);
                cmd.Parameters.AddWithValue("@WTSPE", WTSPE);
                cmd.Parameters.AddWithValue("@NF", NF);
                cmd.Parameters.AddWithValue("@NQ", NQ);
                cmd.Parameters.AddWithValue("@NB", NB);
                cmd.Parameters.AddWithValue("@S6", S6);
                cmd.Parameters.AddWithValue("@S8", S8);

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Inserts one full MV2JTSPE row from string inputs and returns, as text, the identity
        /// value the insert produced. On any failure the message box is shown and the result is
        /// "0".
        /// </summary>
        public string inserisciSpecieTrasbordo(string IR, string PROGR, string SN, string WT, string NF, string WL, string FL, string NQ, string NB, string GE, string MM, string FA, string SA, string ID, string SD, string UI, string EZ,string S6,string S8,string zonaGsa,string zonaFao)
        {
            int progressivo = 0;
            SqlCeConnection cn = null;
            try
            {
                cn = new SqlCeConnection(App.GB.connstr);
                // PROGR_SN is not in the column list, and the method returns the identity value
                // read after the insert.
                SqlCeCommand cmd = new SqlCeCommand
                    ("INSERT INTO MV2JTSPE ([IR],[PROGR],[SN],[WT],[NF],[WL],[FL],[NQ],[NB],[GE],[MM],[FA],[SA],[ID],[SD],[UI],[EZ],[S6],[S8],[AREA_GSA],[ZONA_FAO]) VALUES (@IR, @PROGR, @SN, @WT, @NF, @WL, @FL, @NQ, @NB, @GE, @MM,@FA,@SA,@ID,@SD,@UI,@EZ, @S6, @S8,@AREA_GSA,@ZONA_FAO);", cn);
                cmd.Parameters.AddWithValue("@IR", IR);
                cmd.Parameters.AddWithValue("@SN", SN);

                // Each optional field follows one rule: null or "" becomes DBNull typed Int, and
                // anything else is bound as given. WT and NQ go through Utility.ConverteToDecimal
                // first. A blank such as " " is not empty by this test and is sent as text.
                if (WT == null || WT.Equals("")) cmd.Parameters.Add("@WT",SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@WT", Utility.ConverteToDecimal(WT));
                if (NF == null || NF.Equals("")) cmd.Parameters.Add("@NF", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@NF", NF);
                if (WL == null || WL.Equals("")) cmd.Parameters.Add("@WL", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@WL", WL);
                if (FL == null || FL.Equals("")) cmd.Parameters.Add("@FL", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@FL", FL);
                if (NQ == null || NQ.Equals("")) cmd.Parameters.Add("@NQ", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@NQ", Utility.ConverteToDecimal(NQ));
                if (NB == null || NB.Equals("")) cmd.Parameters.Add("@NB", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@NB", NB);
                if (GE == null || GE.Equals("")) cmd.Parameters.Add("@GE", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@GE", GE);
                if (MM == null || MM.Equals("")) cmd.Parameters.Add("@MM", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@MM", MM);
                if (FA == null || FA.Equals("")) cmd.Parameters.Add("@FA", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@FA", FA);
                if (SA == null || SA.Equals("")) cmd.Parameters.Add("@SA", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@SA", SA);
                if (ID == null || ID.Equals("")) cmd.Parameters.Add("@ID", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@ID", ID);
                if (SD == null || SD.Equals("")) cmd.Parameters.Add("@SD", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@SD", SD);
                if (UI == null || UI.Equals("")) cmd.Parameters.Add("@UI", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@UI", UI);
                if (EZ == null || EZ.Equals("")) cmd.Parameters.Add("@EZ", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@EZ", EZ);
                if (S6 == null || S6.Equals("")) cmd.Parameters.Add("@S6", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@S6", S6);
                if (S8 == null || S8.Equals("")) cmd.Parameters.Add("@S8", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@S8", S8);

                // The two zone fields use IsNullOrWhiteSpace instead, so a blank-only value also
                // becomes NULL, and their NULL is typed NVarChar.
                if (!string.IsNullOrWhiteSpace(zonaFao))
                {
                    cmd.Parameters.AddWithValue("@ZONA_FAO", zonaFao);
                }
                else
                {
                    cmd.Parameters.Add("@ZONA_FAO", SqlDbType.NVarChar).Value = DBNull.Value;
                }

                if (!string.IsNullOrWhiteSpace(zonaGsa))
                {
                    cmd.Parameters.AddWithValue("@AREA_GSA", zonaGsa);
                }
                else
                {
                    cmd.Parameters.Add("@AREA_GSA", SqlDbType.NVarChar).Value = DBNull.Value;
                }

                // The value passed to AddWithValue is replaced at once by the Int32 from PROGR.
                // Convert.ToInt32 throws for text that is not a number and for values outside
                // the Int32 range, and the insert is then skipped and "0" is returned.
                cmd.Parameters.AddWithValue("@PROGR", SqlDbType.Int).Value = Convert.ToInt32(PROGR);

                cn.Open();
                cmd.ExecuteNonQuery();

                // SELECT @@IDENTITY runs on the same open connection right after the insert, so it
                // reads the identity this insert generated. It must stay before the connection is
                // closed.
                SqlCeCommand maxProgr = cn.CreateCommand();
                maxProgr.CommandText = "SELECT @@IDENTITY";
                progressivo = Convert.ToInt32(maxProgr.ExecuteScalar());
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show("Errore nell'inserimento della specie trasbordata: "+ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");

            }
            finally
            {
                cn.Close();
            }
            return progressivo.ToString();
        }

        /// <summary>
        /// Returns the species rows of one PROGR, with NAME taken from MV2JSPEC by matching SN to
        /// CODE. The LEFT OUTER JOIN keeps rows whose SN has no match and gives them a null NAME.
        /// If several MV2JSPEC rows share a CODE, the species row appears once per match.
        /// </summary>
        public DataSet listaSpecieTrasbordo(int progr)
        {
            DataSet specieTrasbordo = new DataSet();
            SqlCeConnection connessione = null;
            try
            {
                connessione = new SqlCeConnection(App.GB.connstr);
                // PROGR_SN is selected along with the data columns, so a caller holding a row of
                // this result has all three keys that aggiornaSpecieTrasbordo and
                // cancellaSpecieTrasbordo need.
                SqlCeCommand cmd = new SqlCeCommand("SELECT        SN, WT, NF, WL, FL, NQ, NB, GE, MM, MV2JSPEC.NAME, PROGR ,S6 , S8, PROGR_SN "+
                                                    " FROM            MV2JTSPE LEFT OUTER JOIN "+
                                                                              " MV2JSPEC ON MV2JTSPE.SN = MV2JSPEC.CODE "+
                                                    " WHERE        (PROGR = @PROGR)", connessione);
                cmd.Parameters.AddWithValue("PROGR", progr);
                SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter();
                connessione.Open();
                myDataAdapter.SelectCommand = cmd;
                myDataAdapter.Fill(specieTrasbordo, "MV2JTSPE");
                connessione.Close();
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero specie trasbordate: " + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            return specieTrasbordo;
        }

        /// <summary>
        /// Updates only the row matching PROGR, SN and PROGR_SN. WL, FL, GE and MM are not in the
        /// SET list and keep their stored values. Empty values become NULL by the same rules as in
        /// inserisciSpecieTrasbordo: "" or null for the Int fields, blank or null for the zone
        /// fields.
        /// </summary>
        public void aggiornaSpecieTrasbordo(string PROGR,string PROGR_SN,string SN, string WT, string NF, string NQ, string NB, string FA, string SA, string ID, string SD, string UI, string EZ, string S6, string S8,string areaGsa,string zonaFao)
        {
            try
            {
                SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);
                string update = "UPDATE MV2JTSPE SET [WT] = @WT,  [NF] = @NF, [NQ] = @NQ, [NB] = @NB, [FA] = @FA, [SA] = @SA, [ID] = @ID , [SD]= @SD, [UI]= @UI, [EZ]= @EZ, [S6] = @S6, [S8] = @S8, [AREA_GSA] = @AREA_GSA, [ZONA_FAO] = @ZONA_FAO WHERE [PROGR] = @PROGR AND [SN] = @SN AND [PROGR_SN] = @PROGR_SN;";
                SqlCeCommand cmd = new SqlCeCommand(update, cn);
                cmd.Parameters.AddWithValue("@SN", SN);
                cmd.Parameters.AddWithValue("@PROGR_SN", PROGR_SN);
                // WT and NQ are converted through Utility.ConverteToDecimal, while the other
                // fields are bound as the strings received.
                if (WT == null || WT.Equals("")) cmd.Parameters.Add("@WT", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@WT", Utility.ConverteToDecimal(WT));
                if (NF == null || NF.Equals("")) cmd.Parameters.Add("@NF", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@NF", NF);
                if (NQ == null || NQ.Equals("")) cmd.Parameters.Add("@NQ", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@NQ", Utility.ConverteToDecimal(NQ));
                if (NB == null || NB.Equals("")) cmd.Parameters.Add("@NB", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@NB", NB);
                if (FA == null || FA.Equals("")) cmd.Parameters.Add("@FA", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@FA", FA);
                if (SA == null || SA.Equals("")) cmd.Parameters.Add("@SA", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@SA", SA);
                if (ID == null || ID.Equals("")) cmd.Parameters.Add("@ID", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@ID", ID);
                if (SD == null || SD.Equals("")) cmd.Parameters.Add("@SD", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@SD", SD);
                if (UI == null || UI.Equals("")) cmd.Parameters.Add("@UI", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@UI", UI);
                if (EZ == null || EZ.Equals("")) cmd.Parameters.Add("@EZ", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@EZ", EZ);
                if (S6 == null || S6.Equals("")) cmd.Parameters.Add("@S6", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@S6", S6);
                if (S8 == null || S8.Equals("")) cmd.Parameters.Add("@S8", SqlDbType.Int).Value = DBNull.Value; else cmd.Parameters.AddWithValue("@S8", S8);

                // A zone of only spaces counts as missing here and clears the stored zone to NULL.
                if (!string.IsNullOrWhiteSpace(zonaFao))
                {
                    cmd.Parameters.AddWithValue("@ZONA_FAO", zonaFao);
                }
                else
                {
                    cmd.Parameters.Add("@ZONA_FAO", SqlDbType.NVarChar).Value = DBNull.Value;
                }

                if (!string.IsNullOrWhiteSpace(areaGsa))
                {
                    cmd.Parameters.AddWithValue("@AREA_GSA", areaGsa);
                }
                else
                {
                    cmd.Parameters.Add("@AREA_GSA", SqlDbType.NVarChar).Value = DBNull.Value;
                }

                // As in the insert, PROGR must fit in an Int32, or the update is not run and only
                // a message is shown.
                cmd.Parameters.AddWithValue("@PROGR", SqlDbType.Int).Value = Convert.ToInt32(PROGR);

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Deletes the row picked by PROGR, SN and PROGR_SN. Rows with the same PROGR and SN but a
        /// different PROGR_SN are left in place.
        /// </summary>
        public void cancellaSpecieTrasbordo(int progr,string codiceSpecie,string PROGR_SN)
        {
            try
            {
                SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand cmdMaster = new SqlCeCommand("DELETE FROM MV2JTSPE WHERE PROGR = @PROGR AND SN = @SN AND PROGR_SN = @PROGR_SN", cn);
                cmdMaster.Parameters.AddWithValue("PROGR", progr);
                cmdMaster.Parameters.AddWithValue("SN", codiceSpecie);
                cmdMaster.Parameters.AddWithValue("PROGR_SN", PROGR_SN);
                
                cn.Open();
                // No count of deleted rows is kept, so a PROGR_SN that matches nothing passes
                // silently.
                cmdMaster.ExecuteNonQuery();
                cn.Close();

            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show("Errore durante la cancellazione della specie trasbordata: " + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
        }
    }
}
