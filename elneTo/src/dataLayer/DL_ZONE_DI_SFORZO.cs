using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using elneTo;
using elneTo.core;

namespace elneTo.dataLayer
{
    /// <summary>
    /// Classe dedicata alle operazioni di inserimento e selezione sul DB locale per l'entità 'Zone di sforzo'
    /// </summary>


    class DL_ZONE_DI_SFORZO
    {
        // Questa classe contiene le informazioni riguardanti una singola zona di sforzo estratta dalla web che deve essere inserita sul DB locale
        public class ListaZone
        {
            public string id_effort_zone { get; set; }
            public string code_effort_zone { get; set; }
            public string descr_effort_zone { get; set; }
        }

        // consente l'inserimento dei record contenuti nella lista 'listaInsert' sul DB locale sulla tabella MV2J_ZONE_DI_SFORZO
        public void inserisciZone(List<ListaZone> listaInsert)
        {
            // Each row is inserted with its own command inside one transaction. If one row fails,
            // the rows before it are rolled back, the rest are skipped, a message box is shown and
            // the error is rethrown to the caller.
            SqlCeTransaction tran = null;
            try{
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString s = new sqlString();

                conn.Open();
                String qry = "";
                SqlCeCommand comm = new SqlCeCommand(qry, conn);

                // Query di base obbligatoria per ogni riga da inserire sul database
                qry = @"INSERT INTO [MV2J_ZONE_DI_SFORZO]
		                    ([id]
		                    ,[codice]
		                    ,[descrizione])
	                    VALUES
		                    (@id
		                    ,@codice
		                    ,@descrizione);";

                tran = conn.BeginTransaction();
                // Inserimento di tutte le righe contenute nell'array "listaInsert" sul database locale sulla tabella MV2J_ZONE_DI_SFORZO
                for (int i = 0; i < listaInsert.Count; i++)
                {
                    // A fresh command per row keeps the parameter collection to exactly the three
                    // names in the query. Reusing one command with AddWithValue would keep adding
                    // duplicate names.
                    comm = new SqlCeCommand(qry, conn, tran);
                    comm.Parameters.AddWithValue("@id", listaInsert[i].id_effort_zone);
                    comm.Parameters.AddWithValue("@codice", listaInsert[i].code_effort_zone);
                    comm.Parameters.AddWithValue("@descrizione", listaInsert[i].descr_effort_zone);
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
        /// Clears every effort zone row. The return value is inverted: true means the delete failed
        /// and a message was shown, false means it succeeded.
        /// </summary>
        public Boolean deleteZone()
        {
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);

                // The statement has no WHERE clause, so the whole table is emptied before a fresh
                // load.
                String sql = "DELETE FROM MV2J_ZONE_DI_SFORZO";

                SqlCeCommand comm = new SqlCeCommand(sql, conn);

                SqlCeDataAdapter appo = new SqlCeDataAdapter();

                conn.Open();
                comm.ExecuteNonQuery();

                conn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Delete MV2J_ZONE_DI_SFORZO",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                // True signals failure here.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the links between sub-areas and effort zones. It returns true on failure and
        /// false on success, the same convention as deleteZone.
        /// </summary>
        public Boolean deleteSforzoGsa()
        {
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);

                String sql = "DELETE FROM MV2J_ZONE_DI_SFORZO_GSA";

                SqlCeCommand comm = new SqlCeCommand(sql, conn);

                SqlCeDataAdapter appo = new SqlCeDataAdapter();

                conn.Open();
                comm.ExecuteNonQuery();

                conn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Delete MV2J_ZONE_DI_SFORZO_GSA",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return true;
            }
            return false;
        }

        /// <summary>
        /// One link row between a sub-area code and an effort zone id, as received for
        /// MV2J_ZONE_DI_SFORZO_GSA.
        /// </summary>
        public class ListaZoneGsa
        {
            public string code_gsa { get; set; }
            public string id_effort_zone { get; set; }
        }
        /// <summary>
        /// Follows the same per-row pattern as inserisciZone. All rows share one transaction; a
        /// failure rolls back the rows, is reported through a message box and is rethrown.
        /// </summary>
        public void inserisciZoneGsa(List<ListaZoneGsa> listaInsert)
        {
            SqlCeTransaction tran = null;
            try{
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                sqlString s = new sqlString();

                conn.Open();
                String qry = "";
                SqlCeCommand comm = new SqlCeCommand(qry, conn);

                // Query di base obbligatoria per ogni riga da inserire sul database
                qry = @"INSERT INTO [MV2J_ZONE_DI_SFORZO_GSA]
		                    ([codice_gsa]
		                    ,[id_zona_sforzo])
	                    VALUES
		                    (@codice_gsa
		                    ,@id_zona_sforzo
                            );";

                tran = conn.BeginTransaction();
                // Inserimento delle righe contenute nell'array "listaInsert" sul database locale sulla tabella MV2J_ZONE_DI_SFORZO_GSA
                for (int i = 0; i < listaInsert.Count; i++)
                {
                    // A new command per row so each insert carries exactly its two parameters.
                    comm = new SqlCeCommand(qry, conn, tran);
                    comm.Parameters.AddWithValue("@codice_gsa", listaInsert[i].code_gsa);
                    comm.Parameters.AddWithValue("@id_zona_sforzo", listaInsert[i].id_effort_zone);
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

    }
}
