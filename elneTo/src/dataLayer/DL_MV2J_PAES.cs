/*
 * Reads and rewrites the country table MV2JPAES in the main store reached through App.GB.connstr.
 * Each lookup fills a DataSet and returns one column of the first row, or empty text when no row
 * comes back or an error occurs. Errors in every method are shown in a message box rather than
 * thrown. selectSovranita joins countries to FAO zones through MV2JFAO_PAES. delete empties the
 * table, and inserisci adds one row for each ListaGlobalePaesi entry in the list it is given.
 */
using elneTo.core;
using elneTo.Resources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;

namespace elneTo.dataLayer
{
    class DL_MV2J_PAES
    {
        /// <summary>
        /// Metodo che esegue la Select della tabella Nazioni
        /// </summary>
        /// <returns>Data Set</returns>
        public DataSet select()
        {
            DataSet dsMV2JPAES = new DataSet();
            try
            {
                // All rows come back in a table named MV2JPAES; on error the message is shown and
                // the set may be empty or hold no table.
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString sqlS = new sqlString();
                string strSql = sqlS.getSqlString(T_MV2JPAES.SELECT);
                SqlCeCommand cmd = new SqlCeCommand(strSql, conn);
                SqlCeDataAdapter daMisSel = new SqlCeDataAdapter();
                conn.Open();
                daMisSel.SelectCommand = cmd;
                daMisSel.Fill(dsMV2JPAES, "MV2JPAES");
                conn.Close();
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            return dsMV2JPAES;
        }

        /// <summary>
        /// Metodo che esegue la Select della sigla del paese
        /// </summary>
        /// <param name="code">Code</param>
        /// <returns>Sigla Paese</returns>
        public string selectSigla(string code)
        {
            DataSet dsMV2JPAES = new DataSet();
            string ret = "";
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString sqlS = new sqlString();
                string strSql = sqlS.getSqlString(T_MV2JPAES.SELECTINFO);
                SqlCeCommand cmd = new SqlCeCommand(strSql, conn);
                // The argument is bound to @SIGLA, and the result is the SIGLA column of the first
                // row the query returns, or empty text when it returns none.
                cmd.Parameters.AddWithValue("@SIGLA", code);
                SqlCeDataAdapter daMisSel = new SqlCeDataAdapter();
                conn.Open();
                daMisSel.SelectCommand = cmd;
                daMisSel.Fill(dsMV2JPAES, "MV2JPAES");
                // Both checks guard the row access: ret stays empty unless a table with at least
                // one row came back.
                if (dsMV2JPAES.Tables.Count != 0)
                {
                    if (dsMV2JPAES.Tables[0].Rows.Count != 0)
                    {
                        ret = dsMV2JPAES.Tables[0].Rows[0]["SIGLA"].ToString();
                    }
                }
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
            return ret;
        }

        /// <summary>
        /// Metodo che esegue la Select del nome del paese dal suo codice
        /// </summary>
        /// <param name="code">Code</param>
        /// <returns>Nome Paese</returns>
        public string selectNomeByCode(string code)
        {
            DataSet dsDenomPaes = new DataSet();
            string ret = "";
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString sqlS = new sqlString();
                string strSql = "SELECT SIGLA, NOME FROM" +
                                "[MV2JPAES] " +
                                "WHERE CODE = @CODE";
                SqlCeCommand cmd = new SqlCeCommand(strSql, conn);
                // The filter is on the CODE column, and the first match supplies NOME; if nothing
                // matches, the result is empty text.
                cmd.Parameters.AddWithValue("@CODE", code);
                SqlCeDataAdapter daMisSel = new SqlCeDataAdapter();
                conn.Open();
                daMisSel.SelectCommand = cmd;
                daMisSel.Fill(dsDenomPaes, "MV2JPAES");
                if (dsDenomPaes.Tables.Count != 0)
                {
                    if (dsDenomPaes.Tables[0].Rows.Count != 0)
                    {
                        ret = dsDenomPaes.Tables[0].Rows[0]["NOME"].ToString();
                    }
                }
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
            return ret;
        }

        /// <summary>
        /// Metodo che esegue la Select dei codici del paese
        /// </summary>
        /// <param name="sigla">Sigla</param>
        /// <returns>Code del paese</returns>
        private string selectCode(string sigla)
        {
            DataSet dsPAES = new DataSet();
            string ret = "";
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString sqlS = new sqlString();
                string strSql = sqlS.getSqlString(T_MV2JPAES.SELECTCODE);
                SqlCeCommand cmd = new SqlCeCommand(strSql, conn);
                // This is the reverse lookup from a sigla to the country's CODE, with empty text
                // when no row matches or an error is shown.
                cmd.Parameters.AddWithValue("@SIGLA", sigla);
                SqlCeDataAdapter daMisSel = new SqlCeDataAdapter();
                conn.Open();
                daMisSel.SelectCommand = cmd;
                daMisSel.Fill(dsPAES, "MV2JPAES");
                if (dsPAES.Tables.Count != 0)
                {
                    if (dsPAES.Tables[0].Rows.Count != 0)
                    {
                        ret = dsPAES.Tables[0].Rows[0]["CODE"].ToString();
                    }
                }
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
            return ret;
        }

        /// <summary>
        /// Metodo per ottenere il nome del paese a partire dalla sigla
        /// </summary>
        /// <param name="sigla"></param>
        /// <returns>stringa</returns>
        public string selectNomeBySigla(string sigla)
        {
            DataSet ds = new DataSet();
            string ret = "";

            SqlCeConnection conn = null;
            try
            {
                // Apro una connessione con il database
                conn = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand cmd = new SqlCeCommand("SELECT NOME FROM MV2JPAES WHERE SIGLA=@SIGLA", conn);

                SqlCeDataAdapter da = new SqlCeDataAdapter();


                cmd.Parameters.AddWithValue("@SIGLA", sigla);

                conn.Open();

                da.SelectCommand = cmd;
                da.Fill(ds, "PAES");

                // If several rows share the sigla, only the first row's NOME is returned.
                if (ds.Tables.Count != 0)
                    if (ds.Tables[0].Rows.Count != 0)
                        ret = ds.Tables[0].Rows[0]["NOME"].ToString();
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            finally
            {
                //la connessione la devo sempre chiudere
                if (conn != null)
                    conn.Close();
            }

            return ret;
        }

        /// <summary>
        /// Metodo per ottenere i paesi per l'inserimento/modifica delle zone di sforzo
        /// </summary>
        /// <returns>DataSet</returns>
        public DataSet selectSovranita(string zonaFAO)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                // Only countries linked to zonaFAO in MV2JFAO_PAES are listed. CODE holds the
                // sigla itself and DENOM joins sigla and name with " - ", so sigla AB with name
                // Foo shows as "AB - Foo".
                SqlCeCommand cmd = new SqlCeCommand("SELECT  P.SIGLA AS CODE, P.SIGLA + ' - ' +  P.NOME AS DENOM " +
                    "FROM MV2JPAES P,MV2JFAO_PAES F " +
                    "WHERE P.SIGLA = F.CODE_PAES AND F.CODE_FAO=@zonaFAO", conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cmd.Parameters.AddWithValue("@zonaFAO", zonaFAO);
                conn.Open();
                da.SelectCommand = cmd;
                // An unknown zone gives a table with no rows rather than an error.
                da.Fill(ds, "MV2J_FAO");
                conn.Close();
            }
            catch (Exception errMsg)
            {
                MessageBoxEx.Show(errMsg.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            return ds;
        }

        /// <summary>
        /// Metodo che esegue la Delete delle tabella Nazioni
        /// </summary>
        /// <returns>bool</returns>
        public bool delete()
        {
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                // Every country row is removed; there is no filter.
                string strSql = "DELETE FROM MV2JPAES";
                SqlCeCommand cmd = new SqlCeCommand(strSql, conn);
                SqlCeDataAdapter daMisSel = new SqlCeDataAdapter();
                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Delete MV2JPAES", MessageBoxButton.OK, MessageBoxImage.Stop, TextAlignment.Center);
                // The return value is inverted: true means the delete failed, and false, returned
                // below, means it succeeded.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Metodo che inserisce i record nella tabella MV2JPAES
        /// </summary>
        /// <param name="listaInsert"></param>
        public void inserisci(List<ListaGlobalePaesi> listaInsert)
        {
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString sqlS = new sqlString();
                conn.Open();
                string strSql = sqlS.getSqlString(T_MV2JPAES.INSERT);
                SqlCeCommand myCommand = new SqlCeCommand(strSql, conn);
                // Each entry gets a fresh command on one open connection with no transaction. If
                // one insert fails, the earlier entries stay in the table and the later ones are
                // skipped. An empty list inserts nothing.
                for (int i = 0; i < listaInsert.Count; i++)
                {
                    myCommand = new SqlCeCommand(strSql, conn);
                    myCommand.Parameters.AddWithValue("@CODE", listaInsert[i].code);
                    myCommand.Parameters.AddWithValue("@NOME", listaInsert[i].nome);
                    myCommand.Parameters.AddWithValue("@SIGLA", listaInsert[i].sigla);
                    // The flags are written as the strings held in the entry, with no conversion
                    // here.
                    myCommand.Parameters.AddWithValue("@FLAG_PORTI", listaInsert[i].flag_porti);
                    myCommand.Parameters.AddWithValue("@FLAG_SOLO_SOVRANITA", listaInsert[i].flag_solo_sovranita);
                    myCommand.ExecuteNonQuery();
                }
                conn.Close();
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
        }

        /// <summary>
        /// One country entry for inserisci, which writes every property except zone_fao; all values
        /// are kept as strings.
        /// </summary>
        public class ListaGlobalePaesi
        {
            public string sigla { get; set; }
            public string code { get; set; }
            public string nome { get; set; }
            public string zone_fao { get; set; }
            public string flag_porti { get; set; }
            public string flag_solo_sovranita { get; set; }
        }
    }
}
