/*
 * Reads and writes the MV2JATT2 table, and reads the MV2JATT_SHAPE table, in a SQL Server Compact
 * database whose connection string is App.GB.connstr. Each method opens its own connection, runs a
 * single command, and closes it, so calls share no state except the global settings in App.GB.
 * Query methods fill a new DataSet under a fixed table name and return it. Every exception is
 * caught and shown in a warning message box instead of being rethrown, so callers get an empty
 * DataSet, false or zero when something fails. Some SQL is loaded by key through
 * sqlString.getSqlString and the rest is written inline.
 */
using System;
using System.Data;
using elneTo.core;
using System.Data.SqlServerCe;
using System.Windows.Controls;
using System.Data.SqlClient;
using elneTo.Resources;
using elneTo.businessLayer;
using System.Windows;

namespace elneTo.dataLayer
{
    /// <summary>
    /// Has no fields: each method builds everything it needs, so one instance can serve any number
    /// of calls in any order.
    /// </summary>
    class DL_MV2JATT2
    {
        /// <summary>
        /// Searches MV2JATT2 by name with the query stored under the SELECT resource key. The name
        /// is wrapped in percent signs before binding, so "rete" binds "%rete%"; a null or empty
        /// name binds "%%", because C# concatenation turns null into an empty string.
        /// </summary>
        public DataSet selectAttrezzo(String nomeAttrezzo)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection conn;
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString ss = new sqlString();
                String cmdstr = ss.getSqlString(Resources.T_MV2JATT2.SELECT);
                SqlCeCommand sda = new SqlCeCommand(cmdstr, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                // The parameter can be added after Open because the command runs only when Fill is
                // called below.
                sda.Parameters.AddWithValue("@NAME", "%" + nomeAttrezzo + "%");
                da.SelectCommand = sda;
                // Callers find the result in ds.Tables["MV2JATT2"]; this name must match what they
                // read.
                da.Fill(ds, "MV2JATT2");
                conn.Close();
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, TextAlignment.Center);
            }
            // After a caught failure the DataSet has no tables, so ds.Tables["MV2JATT2"] is null
            // rather than an empty table.
            return ds;
        }

        /// <summary>
        /// Returns every row and column of MV2JATT_SHAPE in a table of the same name, with no
        /// filter or parameter.
        /// </summary>
        public DataSet selectShape()
        {
            DataSet ds = new DataSet();
            SqlCeConnection conn = new SqlCeConnection();
            try
            {
                var connstr = new SqlCeConnectionStringBuilder();
                connstr.DataSource = App.GB.connstr;

                 conn = new SqlCeConnection();
                conn.ConnectionString = App.GB.connstr;
                
                sqlString ss = new sqlString();
                String cmdstr = "SELECT * FROM MV2JATT_SHAPE";
                SqlCeCommand sda = new SqlCeCommand(cmdstr, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();

                da.SelectCommand = sda;
                da.Fill(ds, "MV2JATT_SHAPE");
                conn.Close();
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, TextAlignment.Center);
            }
            return ds;
        }



        /// <summary>
        /// Exact match on CODE2, with no wildcards added; every matching row is returned, not just
        /// the first.
        /// </summary>
        public DataSet selectAtt2All(String CODE2)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection conn;
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString ss = new sqlString();
                String cmdstr = "SELECT * FROM MV2JATT2 WHERE CODE2 = @CODE2";
                SqlCeCommand sda = new SqlCeCommand(cmdstr, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                sda.Parameters.AddWithValue("@CODE2", CODE2);
                da.SelectCommand = sda;
                da.Fill(ds, "MV2JATT2");
                conn.Close();
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning,TextAlignment.Center);
            }
            return ds;
        }

        /// <summary>
        /// Returns the rows whose FLAG_ABIL_ITA equals the given value. The value is bound as the
        /// string passed in, with no conversion in this method.
        /// </summary>
        public DataSet selectAtt2AllItaliani(String flag)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection conn;
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString ss = new sqlString();
                String cmdstr = "SELECT * FROM MV2JATT2 WHERE FLAG_ABIL_ITA = @FLAG_ABIL_ITA";
                SqlCeCommand sda = new SqlCeCommand(cmdstr, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                sda.Parameters.AddWithValue("@FLAG_ABIL_ITA", flag);
                da.SelectCommand = sda;
                da.Fill(ds, "MV2JATT2");
                conn.Close();
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, TextAlignment.Center);
            }
            return ds;
        }

        /// <summary>
        /// Decides the answer from the first row whose CODE1 equals the code: true only when its
        /// flag_partecipante_jfo column reads exactly "S". Another value, a DBNull (whose ToString
        /// is an empty string), no matching row, or a caught exception all give false. The query
        /// has no ORDER BY, so when several rows share CODE1, only the first one the database
        /// returns counts.
        /// </summary>
        public bool IsJFO(String CODE)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection conn;
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString ss = new sqlString();
                String cmdstr = "SELECT * FROM MV2JATT2 WHERE CODE1 = @CODE";
                SqlCeCommand sda = new SqlCeCommand(cmdstr, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                sda.Parameters.AddWithValue("@CODE", CODE);
                da.SelectCommand = sda;
                // Filled under its own table name, which the next line reads back; the two names
                // must stay the same.
                da.Fill(ds, "MV2JATTJFO");
                DataTable dt = ds.Tables["MV2JATTJFO"];
                conn.Close();

                if (dt.Rows.Count != 0)
                {
                    if (dt.Rows[0]["flag_partecipante_jfo"].ToString() == "S")
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, TextAlignment.Center);
            }
            return false;
        }


        /// <summary>
        /// Searches by name for the search list. It returns only CODE2 and a display text built as
        /// attrezzo name, category name from MV2JATT1 (joined on CODE1) and code, separated by " -
        /// ". For example, names "A" and "B" with code "C" give "A - B - C". Each of the four
        /// variants keeps only rows with no DATA_FINE_VALIDITA, FLAG_ABIL_ITA = 1 and a matching
        /// name.
        /// </summary>
        public DataSet selectAttrezzoSpecie(String nomeAttrezzo)
        {
            DataSet ds = new DataSet();
            try
            {
                String cmdstr;
                SqlCeConnection conn;
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString ss = new sqlString();
                // Only the exact string "1" turns on the flag_tonno_rosso = 'S' filter; any other
                // value, including null, takes the else branch.
                if (App.GB.tonnoRosso == "1")
                {
                    // When cercaAttrezzoSpeciePartenza is true, the FLAG_LICENZA=1 condition is
                    // left out, so rows without that flag are listed as well.
                    if (App.GB.cercaAttrezzoSpeciePartenza)
                    {
                        cmdstr = @"SELECT ATT.CODE2, ATT.DENOM + ' - ' + DECO.DENOM + ' - ' + ATT.CODE2 AS DENOM
                    FROM MV2JATT2 AS ATT INNER JOIN
                    MV2JATT1 AS DECO ON ATT.CODE1 = DECO.CODE1
                    WHERE (ATT.DENOM LIKE @NAME) AND DATA_FINE_VALIDITA IS NULL AND ATT.FLAG_ABIL_ITA = 1 AND ATT.flag_tonno_rosso = 'S'";
                    }
                    else {
                       // Same as the query above, plus FLAG_LICENZA=1.
                       cmdstr = @"SELECT ATT.CODE2, ATT.DENOM + ' - ' + DECO.DENOM + ' - ' + ATT.CODE2 AS DENOM
                    FROM MV2JATT2 AS ATT INNER JOIN
                    MV2JATT1 AS DECO ON ATT.CODE1 = DECO.CODE1
                    WHERE (ATT.DENOM LIKE @NAME) AND DATA_FINE_VALIDITA IS NULL AND ATT.FLAG_ABIL_ITA = 1 AND ATT.FLAG_LICENZA=1 AND ATT.flag_tonno_rosso = 'S'";
                    }
                }else
                {
                    // Same pair of queries as above, without the flag_tonno_rosso filter.
                    if (App.GB.cercaAttrezzoSpeciePartenza)
                    {
                        cmdstr = @"SELECT ATT.CODE2, ATT.DENOM + ' - ' + DECO.DENOM + ' - ' + ATT.CODE2 AS DENOM
                        FROM MV2JATT2 AS ATT INNER JOIN
                        MV2JATT1 AS DECO ON ATT.CODE1 = DECO.CODE1
                        WHERE (ATT.DENOM LIKE @NAME) AND DATA_FINE_VALIDITA IS NULL AND ATT.FLAG_ABIL_ITA = 1";
                    }
                    else
                    {
                        cmdstr = @"SELECT ATT.CODE2, ATT.DENOM + ' - ' + DECO.DENOM + ' - ' + ATT.CODE2 AS DENOM
                        FROM MV2JATT2 AS ATT INNER JOIN
                        MV2JATT1 AS DECO ON ATT.CODE1 = DECO.CODE1
                        WHERE (ATT.DENOM LIKE @NAME) AND DATA_FINE_VALIDITA IS NULL AND ATT.FLAG_ABIL_ITA = 1 AND ATT.FLAG_LICENZA=1";
                    }
                }
                SqlCeCommand sda = new SqlCeCommand(cmdstr, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                // The name gets percent signs on both sides so the LIKE matches it anywhere in
                // ATT.DENOM; an empty name gives "%%", which matches every non-null name.
                sda.Parameters.AddWithValue("@NAME", "%" + nomeAttrezzo + "%");
                da.SelectCommand = sda;
                da.Fill(ds, "MV2JATT2");
                conn.Close();
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, TextAlignment.Center);
            }
            return ds;
        }

        /// <summary>
        /// Same search as selectAttrezzoSpecie, but FLAG_LICENZA=1 is always required and
        /// cercaAttrezzoSpeciePartenza is ignored. Only App.GB.tonnoRosso == "1" changes the query,
        /// by adding flag_tonno_rosso = 'S'.
        /// </summary>
        public DataSet selectAttrezzoSpeciePartenza(String nomeAttrezzo)
        {
            DataSet ds = new DataSet();
            try
            {
                String cmdstr;
                SqlCeConnection conn;
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString ss = new sqlString();
                if (App.GB.tonnoRosso == "1")
                {
                    cmdstr = @"SELECT ATT.CODE2, ATT.DENOM + ' - ' + DECO.DENOM + ' - ' + ATT.CODE2 AS DENOM
                    FROM MV2JATT2 AS ATT INNER JOIN
                    MV2JATT1 AS DECO ON ATT.CODE1 = DECO.CODE1
                    WHERE (ATT.DENOM LIKE @NAME) AND DATA_FINE_VALIDITA IS NULL AND ATT.FLAG_ABIL_ITA = 1 AND ATT.FLAG_LICENZA=1 AND ATT.flag_tonno_rosso = 'S'";

                }
                else
                {
                    cmdstr = @"SELECT ATT.CODE2, ATT.DENOM + ' - ' + DECO.DENOM + ' - ' + ATT.CODE2 AS DENOM
                    FROM MV2JATT2 AS ATT INNER JOIN
                    MV2JATT1 AS DECO ON ATT.CODE1 = DECO.CODE1
                    WHERE (ATT.DENOM LIKE @NAME) AND DATA_FINE_VALIDITA IS NULL AND ATT.FLAG_ABIL_ITA = 1 AND ATT.FLAG_LICENZA=1";
                }
    
                SqlCeCommand sda = new SqlCeCommand(cmdstr, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                sda.Parameters.AddWithValue("@NAME", "%" + nomeAttrezzo + "%");
                da.SelectCommand = sda;
                da.Fill(ds, "MV2JATT2");
                conn.Close();
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, TextAlignment.Center);
            }
            return ds;
        }
        public DataSet selectCodiceAtt2(String code2)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection conn;
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString ss = new sqlString();
                String cmdstr = ss.getSqlString(Resources.T_MV2JATT2.SELECTCODICE);
                SqlCeCommand sda = new SqlCeCommand(cmdstr, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                sda.Parameters.AddWithValue("@CODE2", code2);
                da.SelectCommand = sda;
                da.Fill(ds, "MV2JATT2");
                conn.Close();
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, TextAlignment.Center);
            }
            return ds;
        }

        /// <summary>
        /// Removes every row of MV2JATT2, since the DELETE has no WHERE clause. It returns true
        /// once the statement has run, or false after showing the error.
        /// </summary>
        public Boolean deleteCodiceAtt2()
        {
            // The log entry is written before the connection opens, so it appears even if the
            // delete then fails.
            Log.LogWrite("Elimino tabella attrezzi", Log.logType.debug);
            try {
                SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);
                cn.Open();
                sqlString ss = new sqlString();
                SqlCeCommand cmd = new SqlCeCommand("DELETE FROM [MV2JATT2]", cn);
                cmd.ExecuteNonQuery();
                cn.Close();
                return true;
            }catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, TextAlignment.Center);
                return false;
            }
        }

        /// <summary>
        /// Updates one attrezzo with the statement stored under the UPDATE resource key, binding
        /// sixteen parameters from its properties. Which columns are matched and which are set
        /// depends on that statement. DIM_AMI and TIPO_MAGLIE, which the insert sets, are not bound
        /// here.
        /// </summary>
        public int aggiornaCodiceAtt2(Attrezzo attrezzo)
        {
            // The logged text is whatever String.Format gets from the Attrezzo object's own string
            // form.
            Log.LogWrite(String.Format("Aggiorno in tabella attrezzi: {0}", attrezzo), Log.logType.debug);
            // Stays 0 when an exception is caught, so a failed update and an update that matched
            // no row give the same result.
            int res = 0;
            try
            {
                SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);
                cn.Open();
                sqlString ss = new sqlString();
                String cmdstr = ss.getSqlString(Resources.T_MV2JATT2.UPDATE);
                SqlCeCommand command = new SqlCeCommand(cmdstr, cn);
                command.Parameters.AddWithValue("@CODE1", attrezzo.Categoria);
                command.Parameters.AddWithValue("@CODE2", attrezzo.Codice);
                command.Parameters.AddWithValue("@DENOM_INGL", attrezzo.DenominazioneEN);
                command.Parameters.AddWithValue("@DENOM", attrezzo.Denominazione);
                command.Parameters.AddWithValue("@GES_GER", attrezzo.GesGer);
                command.Parameters.AddWithValue("@GIL", attrezzo.Gil);
                command.Parameters.AddWithValue("@LUNGHEZZA", attrezzo.PresLunghezza);
                command.Parameters.AddWithValue("@DIM_MAGLIE", attrezzo.PresMaglie);
                command.Parameters.AddWithValue("@NUM_AMI", attrezzo.PresNumAmi);
                command.Parameters.AddWithValue("@FLAG_ABIL_ITA", attrezzo.FlagAbiliITA);
                command.Parameters.AddWithValue("@FLAG_LICENZA", attrezzo.PresLicenza);
                command.Parameters.AddWithValue("@FLAG_PARTNER", attrezzo.FlagPartner);
                command.Parameters.AddWithValue("@FLAG_NUM_OPERAZIONI_JFO", attrezzo.Flag_num_operazioni_fo);
                command.Parameters.AddWithValue("@FLAG_DURATA_DU", attrezzo.Flag_durata_du);
                command.Parameters.AddWithValue("@FLAG_TONNO_ROSSO", attrezzo.Flag_tonno_rosso);
                command.Parameters.AddWithValue("@FLAG_PARTECIPANTE_JFO", attrezzo.Flag_partecipante_jfo);
                // ExecuteNonQuery returns the number of rows the UPDATE changed; this becomes the
                // method's result.
                res = command.ExecuteNonQuery();
                cn.Close();
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, TextAlignment.Center);
            }
            return res;
        }

        /// <summary>
        /// Inserts one attrezzo with the statement stored under the INSERT resource key. It binds
        /// eighteen parameters: the sixteen used by the update plus DIM_AMI and TIPO_MAGLIE. It
        /// returns nothing, so callers cannot tell whether the row was added.
        /// </summary>
        public void inserisciCodiceAtt2(Attrezzo attrezzo)
        {
            Log.LogWrite(String.Format("Inserisco in tabella attrezzi: {0}", attrezzo), Log.logType.debug);
            try
            {
                // The using block disposes the connection even when ExecuteNonQuery throws, before
                // the catch below runs.
                using (SqlCeConnection cn = new SqlCeConnection(App.GB.connstr))
                {
                sqlString ss = new sqlString();
                String cmdstr = ss.getSqlString(Resources.T_MV2JATT2.INSERT);
                SqlCeCommand command = new SqlCeCommand(cmdstr, cn);
                command.Parameters.AddWithValue("@CODE1", attrezzo.Categoria);
                command.Parameters.AddWithValue("@CODE2", attrezzo.Codice);
                command.Parameters.AddWithValue("@DENOM_INGL", attrezzo.DenominazioneEN);
                command.Parameters.AddWithValue("@DENOM", attrezzo.Denominazione);
                command.Parameters.AddWithValue("@GES_GER", attrezzo.GesGer);
                command.Parameters.AddWithValue("@GIL", attrezzo.Gil);
                command.Parameters.AddWithValue("@LUNGHEZZA", attrezzo.PresLunghezza);
                command.Parameters.AddWithValue("@DIM_MAGLIE", attrezzo.PresMaglie);
                command.Parameters.AddWithValue("@NUM_AMI", attrezzo.PresNumAmi);
                command.Parameters.AddWithValue("@FLAG_ABIL_ITA", attrezzo.FlagAbiliITA);
                command.Parameters.AddWithValue("@FLAG_LICENZA", attrezzo.PresLicenza);
                command.Parameters.AddWithValue("@FLAG_PARTNER", attrezzo.FlagPartner);
                command.Parameters.AddWithValue("@FLAG_NUM_OPERAZIONI_JFO", attrezzo.Flag_num_operazioni_fo);
                command.Parameters.AddWithValue("@FLAG_DURATA_DU", attrezzo.Flag_durata_du);
                command.Parameters.AddWithValue("@FLAG_TONNO_ROSSO", attrezzo.Flag_tonno_rosso);
                command.Parameters.AddWithValue("@FLAG_PARTECIPANTE_JFO", attrezzo.Flag_partecipante_jfo);
                command.Parameters.AddWithValue("@DIM_AMI", attrezzo.DimensioneAmi);
                command.Parameters.AddWithValue("@TIPO_MAGLIE", attrezzo.FormaMaglie);
                // The connection is opened only after all parameters are bound, so it stays open
                // only for the single statement.
                cn.Open();
                command.ExecuteNonQuery();
                cn.Close();
                }
            }catch(Exception e) {
                // Compares the exact runtime type, so only an exception whose type is exactly
                // SqlCeException reaches the error-code check; any other type shows the message
                // box.
                if (e.GetType() == typeof(System.Data.SqlServerCe.SqlCeException))
                {
                    SqlCeException e1 = (System.Data.SqlServerCe.SqlCeException)e;
                    // An SqlCeException with this NativeError is treated as a duplicate key in a
                    // unique index: it is only logged, with no message box, so reloading rows that
                    // already exist does not interrupt the user. Any other error code still shows
                    // a message box.
                    if (e1.NativeError == 25016)
                    {
                        Log.LogWrite("Impossibile inserire un valore duplicato in un indice univoco.", Log.logType.error);
                    }
                    else
                    {
                        MessageBoxEx.Show(e.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, TextAlignment.Center);
                    }
                }
                else
                {
                    MessageBoxEx.Show(e.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, TextAlignment.Center);
                }
            }
        }

        /// <summary>
        /// Returns all columns of every row with FLAG_LICENZA=1. Unlike the name searches, it does
        /// not filter on name, DATA_FINE_VALIDITA or FLAG_ABIL_ITA, and it does not join MV2JATT1.
        /// </summary>
        public DataSet selectAttrezziIniziale()
        {
            DataSet ds = new DataSet();
            try
            {
                String cmdstr;
                SqlCeConnection conn;
                conn = new SqlCeConnection(App.GB.connstr);
                // The query has no parameters, so the command needs nothing bound before Fill.
                cmdstr = @"SELECT  *  FROM MV2JATT2 AS ATT WHERE   ATT.FLAG_LICENZA=1 ";
                SqlCeCommand sda = new SqlCeCommand(cmdstr, conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = sda;
                da.Fill(ds, "MV2JATT2");
                conn.Close();
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, TextAlignment.Center);
            }
            return ds;
        }
    }
}
