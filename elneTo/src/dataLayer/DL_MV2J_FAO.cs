/*
 * Keeps local SQL Server Compact copies of FAO zone data. inserisciFao, inserisciFaoPaes and
 * inserisciFaoGsa each write a list of rows into their table in one transaction, and the matching
 * delete methods empty a whole table. Every method opens its own connection from App.GB.connstr,
 * so no connection or transaction is shared between calls. On the read side, one query joins the
 * FAO table to the species lots for one PROGR_SN, and descriptions are looked up by code, walking
 * up the dotted code hierarchy until one is found. Insert errors are shown and rethrown, while
 * delete errors are shown and reported through the return value.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Data;
using elneTo.core;
using elneTo;
using elneTo.Resources;

namespace elneTo.dataLayer
{
    /// <summary>
    /// Classe dedicata alle operazioni di inserimento e selezione sul DB locale per l'entità 'FAO'
    /// </summary>


    class DL_MV2J_FAO
    {
        // Questa classe contiene le informazioni riguardanti una singola zona FAO estratta dalla web che deve essere inserita sul DB locale
        public class ListaFao
        {
            /// <summary>
            /// Matched exactly by selectDescEtichetta; its dotted form is what
            /// descrizioneFaoSuperiore shortens to find parent zones.
            /// </summary>
            public string codice { get; set; }
            /// <summary>
            /// fa, sa, id, sd and ui are the five columns that selectSpeciePerEtichetta must match
            /// against MV2JLSPE to link a lot to this zone.
            /// </summary>
            public string fa { get; set; }
            public string sa { get; set; }
            public string id { get; set; }
            public string sd { get; set; }
            public string ui { get; set; }
            public string descrizione { get; set; }
            public string flag_sovranita { get; set; }
        }

        // consente l'inserimento dei record contenuti nella lista 'listaInsert' sul DB locale sulla tabella MV2J_FAO
        public void inserisciFao(List<ListaFao> listaInsert)
        {
            // Declared outside the try so the catch can roll it back; it stays null when the
            // failure comes before BeginTransaction, for example when Open fails, and then there
            // is nothing to roll back.
            SqlCeTransaction tran = null;
            try{
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString s = new sqlString();

                conn.Open();
                String qry = "";
                SqlCeCommand comm = new SqlCeCommand(qry, conn);

                // Query di base obbligatoria per ogni riga da inserire sul database
                qry = @"INSERT INTO [MV2J_FAO]
		                    ([CODICE]
		                    ,[FA]
		                    ,[SA]
		                    ,[ID]
		                    ,[SD]
		                    ,[UI]
		                    ,[DESCRIZIONE]
                            ,[FLAG_SOVRANITA])
	                    VALUES
		                    (@CODICE
		                    ,@FA
		                    ,@SA
		                    ,@ID
		                    ,@SD
		                    ,@UI
		                    ,@DESCRIZIONE
                            ,@FLAG_SOVRANITA);";

                // All rows share this transaction, so either every row of listaInsert is committed
                // or, after the first failing row, none are kept. An empty list commits a
                // transaction that holds no rows.
                tran = conn.BeginTransaction();
                // Inserimento di tutte le righe contenute nell'array "listaInsert" sul database locale sulla tabella MV2J_FAO
                for (int i = 0; i < listaInsert.Count; i++)
                {
                    // Building a new command for each row gives it exactly the eight parameters;
                    // adding them again to one reused command would leave duplicate names from the
                    // previous row.
                    comm = new SqlCeCommand(qry, conn, tran);
                    comm.Parameters.AddWithValue("@CODICE", listaInsert[i].codice);
                    comm.Parameters.AddWithValue("@FA", listaInsert[i].fa);
                    comm.Parameters.AddWithValue("@SA", listaInsert[i].sa);
                    comm.Parameters.AddWithValue("@ID", listaInsert[i].id);
                    comm.Parameters.AddWithValue("@SD", listaInsert[i].sd);
                    comm.Parameters.AddWithValue("@UI", listaInsert[i].ui);
                    comm.Parameters.AddWithValue("@DESCRIZIONE", listaInsert[i].descrizione);
                    comm.Parameters.AddWithValue("@FLAG_SOVRANITA", listaInsert[i].flag_sovranita);
                   
                    comm.ExecuteNonQuery();
                }

                tran.Commit();
                conn.Close();
            }catch(Exception e){
                if (tran != null) tran.Rollback();
                MessageBoxEx.Show(e.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                // The original exception reaches the caller after the user has already seen its
                // message here.
                throw;
            }
        }

        /// <summary>
        /// Empties MV2JFAO_PAES. The result is not a success flag: true means an exception was
        /// caught and shown, and false means the delete ran.
        /// </summary>
        public Boolean deleteFaoPaes()
        {
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);

                String sql = "DELETE FROM MV2JFAO_PAES";

                SqlCeCommand comm = new SqlCeCommand(sql, conn);

                SqlCeDataAdapter appo = new SqlCeDataAdapter();

                conn.Open();
                comm.ExecuteNonQuery();

                conn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Delete MV2JFAO_PAES",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Same contract as deleteFaoPaes, for MV2J_FAO: it returns true only when the delete
        /// threw.
        /// </summary>
        public Boolean deleteFao()
        {
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);

                String sql = "DELETE FROM MV2J_FAO";

                SqlCeCommand comm = new SqlCeCommand(sql, conn);

                SqlCeDataAdapter appo = new SqlCeDataAdapter();

                conn.Open();
                comm.ExecuteNonQuery();

                conn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Delete MV2J_FAO",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same contract again, for MV2J_FAO_GSA.
        /// </summary>
        public Boolean deleteFaoGsa()
        {
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);

                String sql = "DELETE FROM MV2J_FAO_GSA";

                SqlCeCommand comm = new SqlCeCommand(sql, conn);

                SqlCeDataAdapter appo = new SqlCeDataAdapter();

                conn.Open();
                comm.ExecuteNonQuery();

                conn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Delete MV2J_FAO_GSA",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return true;
            }
            return false;
        }

        public class ListaFaoPaes
        {
            public string code_fao { get; set; }
            public string code_paes { get; set; }
        }
        // consente l'inserimento dei record contenuti nella lista 'listaInsert' sul DB locale sulla tabella MV2JFAO_PAES
        public void inserisciFaoPaes(List<ListaFaoPaes> listaInsert)
        {
            // Same pattern as inserisciFao: one command per row in one shared transaction, with
            // rollback, a message and a rethrow on the first failing row.
            SqlCeTransaction tran = null;
            try{
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString s = new sqlString();

                conn.Open();
                String qry = "";
                SqlCeCommand comm = new SqlCeCommand(qry, conn);

                // Query di base obbligatoria per ogni riga da inserire sul database
                qry = @"INSERT INTO [MV2JFAO_PAES]
		                    ([CODE_FAO]
		                    ,[CODE_PAES])
	                    VALUES
		                    (@CODE_FAO
		                    ,@CODE_PAES
                            );";

                tran = conn.BeginTransaction();
                // Inserimento di tutte le righe contenute nell'array "listaInsert" sul database locale sulla tabella MV2JFAO_PAES
                for (int i = 0; i < listaInsert.Count; i++)
                {
                    comm = new SqlCeCommand(qry, conn, tran);
                    comm.Parameters.AddWithValue("@CODE_FAO", listaInsert[i].code_fao);
                    comm.Parameters.AddWithValue("@CODE_PAES", listaInsert[i].code_paes);

                    comm.ExecuteNonQuery();
                }

                tran.Commit();
                conn.Close();
            }catch(Exception e){
                if (tran != null) tran.Rollback();
                MessageBoxEx.Show(e.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                throw;
            }
        }

        /// <summary>
        /// The property names differ from the columns: inserisciFaoGsa writes code_gsa to
        /// CODICE_GSA and code_fao to CODICE_FAO.
        /// </summary>
        public class ListaFaoGsa
        {
            public string code_gsa { get; set; }
            public string code_fao { get; set; }
        }
        /// <summary>
        /// Same per-row pattern as the other inserts, in one transaction. A failure rolls back the
        /// rows, is shown in a message box and is rethrown.
        /// </summary>
        public void inserisciFaoGsa(List<ListaFaoGsa> listaInsert)
        {
            SqlCeTransaction tran = null;
            try{
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString s = new sqlString();

                conn.Open();
                String qry = "";
                SqlCeCommand comm = new SqlCeCommand(qry, conn);

                // Query di base obbligatoria per ogni riga da inserire sul database
                qry = @"INSERT INTO [MV2J_FAO_GSA]
		                    ([CODICE_GSA]
		                    ,[CODICE_FAO])
	                    VALUES
		                    (@CODICE_GSA
		                    ,@CODICE_FAO
                            );";

                tran = conn.BeginTransaction();
                // Inserimento delle righe contenute nell'array "listaInsert" sul database locale sulla tabella MV2J_FAO_GSA
                for (int i = 0; i < listaInsert.Count; i++)
                {
                    comm = new SqlCeCommand(qry, conn, tran);
                    comm.Parameters.AddWithValue("@CODICE_GSA", listaInsert[i].code_gsa);
                    comm.Parameters.AddWithValue("@CODICE_FAO", listaInsert[i].code_fao);
                    comm.ExecuteNonQuery();
                }

                tran.Commit();
                conn.Close();
            }catch(Exception e){
                if (tran != null) tran.Rollback();
                MessageBoxEx.Show(e.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                throw;
            }
        }




        /// <summary>
        /// Fills table CARATTERISTICHESPECIE with species, presentation, weight and FAO zone data
        /// for one lot. On error the message is shown, no exception reaches the caller, and the
        /// DataSet is returned as it stands.
        /// </summary>
        public DataSet selectSpeciePerEtichetta(String progrSn)
        {
            DataSet ds = new DataSet();
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                sqlString s = new sqlString();
                String sql = s.getSqlString(T_MV2JLSPE_PRO.SELECTSPECIE);
                // A lot is tied to its zone only when FA, SA, SD, UI and ID all match between
                // MV2J_FAO and MV2JLSPE. Because every join is inner, a lot with no matching zone,
                // presentation or species gives no row. PRES.DENOM is returned twice, as
                // PRESENTAZIONE and as DENOM_PR.
                SqlCeCommand comm = new SqlCeCommand("SELECT        SPEC.NAME,SPEC.[NAME-SCIENT] AS NAMESCIENT, PRES.DENOM AS PRESENTAZIONE, PRO.WT_PRO, PRO.PR, PRES.DENOM AS DENOM_PR, PRO.PS, FAO.CODICE, FAO.DESCRIZIONE AS DESC_FAO, LSPE.NF FROM   MV2J_FAO AS FAO INNER JOIN MV2JLSPE AS LSPE ON FAO.FA = LSPE.FA AND FAO.SA = LSPE.SA AND FAO.SD = LSPE.SD AND FAO.UI = LSPE.UI AND FAO.ID = LSPE.ID INNER JOIN  MV2JLSPE_PRO AS PRO INNER JOIN  MV2J_PR_ AS PRES ON PRO.PR = PRES.CODE INNER JOIN  MV2JSPEC AS SPEC ON PRO.SN = SPEC.CODE ON LSPE.PROGR_SN = PRO.PROGR_SN WHERE (PRO.PROGR_SN = @PROGR_SN)",
                    conn);
                comm.Parameters.AddWithValue("@PROGR_SN", progrSn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = comm;
                da.Fill(ds, "CARATTERISTICHESPECIE");

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero delle caratteristiche della specie. Impossibile proseguire\n" + ex.Message, 
                    "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
            finally
            {
                // Runs on both success and failure, so the connection opened above is closed on
                // either path.
                conn.Close();
            }
            return ds;
        }


        /// <summary>
        /// Returns the description of the nearest ancestor of a dotted code; the code itself is
        /// never looked up. For "27.3.d.28" it first tries "27.3.d", and while the result is empty
        /// it goes on to "27.3", then "27", then "". The result is "" when no ancestor has a
        /// description.
        /// </summary>
        public string descrizioneFaoSuperiore(String codice)
        {
            String descr = "";
            String codiceSuperiore = "";
            // codice must not be null, because Split runs before the empty check and would throw.
            String[] suddivisione1 = codice.Split('.');
            if (codice == "")
                return descr;
            
            // Joins every segment but the last, with a dot between segments and none at the end.
            // For [27, 3, d, 28], i runs from 0 to 2 and builds "27.3." and then "27.3.d". A code
            // with no dot gives "".
            for (int i = 0; i < suddivisione1.Length-1; i++)
            {
                if (i < suddivisione1.Length - 2)
                    codiceSuperiore = codiceSuperiore + suddivisione1[i] + ".";
                else
                    codiceSuperiore = codiceSuperiore + suddivisione1[i];        
            }
            descr = selectDescEtichetta(codiceSuperiore);
            // Split always returns at least one element, so the empty-code return at the top is
            // what ends the recursion. If "27" finds nothing, the next call gets "", and if that
            // lookup is also empty the call after it returns at once.
            if (descr.Equals("") && suddivisione1.Length >= 1)
                    descr = descrizioneFaoSuperiore(codiceSuperiore);
            return descr;
        }


        /// <summary>
        /// Returns DESCRIZIONE from the first MV2J_FAO row with exactly this CODICE. It returns ""
        /// when no row matches, when the column is NULL, or when the query fails, in which case the
        /// error is shown and not thrown. The using block closes the connection on every path.
        /// </summary>
        public String selectDescEtichetta(String codice)
        {
            DataSet ds = new DataSet();
            String descr = "";
            try
            {
                using (SqlCeConnection conn = new SqlCeConnection(App.GB.connstr))
                {
                conn.Open();
                String sql = "SELECT DESCRIZIONE FROM MV2J_FAO WHERE (CODICE = @CODICE) ";
                SqlCeCommand comm = new SqlCeCommand(sql, conn);
                comm.Parameters.AddWithValue("CODICE", codice);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = comm;
                da.Fill(ds, "DESCRIZIONEFAO");
                DataTable codTab = ds.Tables["DESCRIZIONEFAO"];
                if (codTab.Rows.Count != 0)
                {
                    // A NULL column comes back as DBNull.Value, which the cast to String would
                    // reject, so it is checked first.
                    if (!codTab.Rows[0][0].Equals(System.DBNull.Value))
                    {
                        descr = (String)codTab.Rows[0][0];
                    }
                }
                }
            }

            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message,
                    "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
            return descr;
        }


    }
}
