/*
 * Reads and updates outgoing message records in the FLUSSI_OUT table of a SQL Server Compact
 * database, and reads vessel settings from the MV2JANAG and MV2JSTAZ tables. The FLUSSI_OUT
 * methods share the sqlCeConnection field, so OpenConnection must run first and CloseConnection
 * last. The settings getters instead build their own connection from
 * DllSettings.DBGiornaleDiBordo. CONFERMA_INVIO works as a send state: GetFlussiNonTrasmessi picks
 * rows at 0, and SetTrasmesso, SetNonTrasmesso and SetSupernetPending write 1, 0 and -1. Most
 * FLUSSI_OUT methods record an exception in GlobalVariables.LastException and rethrow it, while
 * the settings getters record it and return null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;

namespace GiornaleBordoWinServ
{
    public class GestoreMessaggi
    {
        /// <summary>
        /// Column names of FLUSSI_OUT. They are spliced into the SQL text and also used as DataRow
        /// indexers by MapRowInFlussiOut.
        /// </summary>
        private const string ID_INVIO = "ID_INVIO";
        private const string IR = "IR";
        private const string DATA_RICHIESTA = "DATA_RICHIESTA";
        private const string DATA_CHIUSURA = "DATA_CHIUSURA";
        private const string DATA_INVIO = "DATA_INVIO";
        private const string DATA_GPS = "DATA_GPS";
        private const string TIPO_MSG = "TIPO_MSG";
        private const string TIPO_TRASPORTO = "TIPO_TRASPORTO";
        private const string MOD_INVIO = "MOD_INVIO";
        private const string NUMERO_TENTATIVI_INVIO = "NUMERO_TENTATIVI_INVIO";
        private const string NUMERO_TENTATIVI_CHIUSURA = "NUMERO_TENTATIVI_CHIUSURA";
        private const string MESSAGGIO = "MESSAGGIO";
        private const string CONFERMA_INVIO = "CONFERMA_INVIO";
        private const string CHIUSURA_INVIO = "CHIUSURA_INVIO";
        private const string MSG_CHIUSURA_INVIO = "MSG_CHIUSURA_INVIO";
        private const string MSG_CONFERMA_INVIO = "MSG_CONFERMA_INVIO";

        /// <summary>
        /// Opened by OpenConnection and used by every FLUSSI_OUT query and update; it is null
        /// before that call.
        /// </summary>
        public SqlCeConnection sqlCeConnection;

        #region ...... Properties ......

        private string ConnectionString { get; set; }

        #endregion ...... Properties ......

        /// <summary>
        /// Stores only the connection string; no connection is made until OpenConnection.
        /// </summary>
        public GestoreMessaggi(string ConnectionString)
        {
            this.ConnectionString = ConnectionString;
        }
        public bool OpenConnection()
        {
            try
            {
                // Clears any earlier error first, so after a successful open LastException stays
                // null until a later failure.
                GlobalVariables.LastException = null;
                sqlCeConnection = new SqlCeConnection(this.ConnectionString);
                sqlCeConnection.Open();
            }
            catch (Exception exc)
            {
                GlobalVariables.LastException = exc;
                // Rethrown after being recorded, so a failed open reaches the caller; the true
                // return only signals success.
                throw;
            }
            return true;
        }

        public bool CloseConnection()
        {
            try
            {
                // Skips a connection that was never opened or is already closed, so calling this
                // twice, or before OpenConnection, just returns true.
                if (sqlCeConnection != null && sqlCeConnection.State == ConnectionState.Open)
                {
                    // Close the database connection.
                    sqlCeConnection.Close();
                    sqlCeConnection.Dispose();
                }
            }
            catch (Exception exc)
            {
                GlobalVariables.LastException = exc;
                throw;
            }
            return true;
        }

        /// <summary>
        /// DataTable from sql query
        /// </summary>
        /// <param name="query"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private DataTable DataTableFromQuery(String query, params SqlCeParameter[] parameters)
        {
            // Runs the SELECT on the shared connection, which must already be open, and loads
            // every returned row into a new DataTable.
            SqlCeCommand command = new SqlCeCommand(query, sqlCeConnection);
            command.Parameters.AddRange(parameters);

            SqlCeDataAdapter adapter = new SqlCeDataAdapter();
            adapter.SelectCommand = command;
            DataTable data = new DataTable();
            adapter.Fill(data);
            return data;
        }

        private string ConvertTo121(DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }

        private string ConvertTo120(DateTime dt)
        {
            // In a .NET custom format the colon stands for the culture's time separator, so a
            // culture using a dot would give 14.07.09. The Replace turns that back into 14:07:09,
            // the hh:mi:ss form that SQL style 120 expects.
            return dt.ToString("yyyy-MM-dd HH:mm:ss").Replace(".", ":");
        }

        public int SetTrasmesso(string ir, int id_invio, DateTime DataInvio, TipoTrasporto tipoTrasporto)
        {
            int impactedRow = 0;
            try
            {
                // The timestamp goes into the SQL text as a style-120 literal, while IR is bound
                // as @ir; a null ir is bound as an empty string. The affected row count is
                // returned, which is 0 when no row has this ID_INVIO and IR.
                SqlCeCommand updateCommand = new SqlCeCommand(String.Format("UPDATE FLUSSI_OUT SET {0}=1, {3}=CONVERT (datetime,'{4}',120),{7}='{8}' WHERE {1}={2} AND {5}={6} ", CONFERMA_INVIO, ID_INVIO, id_invio, DATA_INVIO, ConvertTo120(DataInvio), IR, "@ir", MSG_CONFERMA_INVIO, "Trasmissione effettuata.", TIPO_TRASPORTO, tipoTrasporto), sqlCeConnection);
                updateCommand.Parameters.AddWithValue("@ir", ir ?? String.Empty);
                impactedRow = updateCommand.ExecuteNonQuery();

            }
            catch (Exception exc)
            {
                GlobalVariables.LastException = exc;
                throw;
            }
            return impactedRow;
        }
        public string GetCodiceTablet()
        {

            String Ir=null;
            try
            {

                // Uses its own connection rather than sqlCeConnection; the data adapter opens and
                // closes it around Fill, so OpenConnection is not needed here.
                SqlCeConnection connection = new SqlCeConnection(DllSettings.DBGiornaleDiBordo);
                var cmd = new SqlCeCommand("SELECT * FROM MV2JANAG", connection);

                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                adapter.SelectCommand = cmd;

                // Create a DataTable to store the query results.
                DataTable dbDataSet = new DataTable();

                // Fill the DataTable.
                adapter.Fill(dbDataSet);

                // Exactly one MV2JANAG row is expected. Zero rows or several rows raise an error,
                // and the catch turns it into a null result.
                if (dbDataSet.Rows.Count != 1)
                {
                    throw new Exception("NUMERO UE NATANTE NON TROVATO");
                }
                else
                {
                    Ir= dbDataSet.Rows[0][IR].ToString();
                }

                
            }
            catch (Exception exc)
            {
                GlobalVariables.LastException = exc;
                Ir = null;
            }

            return Ir;
        }
        public string GetPortaComTablet()
        {

            string comPort = null;


            try
            {

                SqlCeConnection connection = new SqlCeConnection(DllSettings.DBGiornaleDiBordo);
                var cmd = new SqlCeCommand("SELECT PORTACOM FROM MV2JANAG", connection);

                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                adapter.SelectCommand = cmd;

                // Create a DataTable to store the query results.
                DataTable dbDataSet = new DataTable();

                // Fill the DataTable.
                adapter.Fill(dbDataSet);

                if (dbDataSet.Rows.Count != 1)
                {
                    throw new Exception("PORTA COM DEL TABLET NON TROVATA");
                }
                else
                {
                    // Builds the port name from the numeric column, e.g. 3 becomes COM3. A DBNull
                    // value makes Convert.ToInt32 throw, which also ends in a null result.
                    comPort = "COM" + Convert.ToInt32(dbDataSet.Rows[0]["PORTACOM"]);
                }


            }
            catch (Exception exc)
            {
                GlobalVariables.LastException = exc;
              
            }

            return comPort;
        }
        public System.Collections.Hashtable GetSaclesTable()
        {

            var hashtable = new System.Collections.Hashtable();
            try
            {

                SqlCeConnection connection = new SqlCeConnection(DllSettings.DBGiornaleDiBordo);
                var cmd = new SqlCeCommand("SELECT CODICE_LES, CODICE_SAC FROM MV2JSTAZ", connection);

                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                adapter.SelectCommand = cmd;

                // Create a DataTable to store the query results.
                DataTable dbDataSet = new DataTable();

                // Fill the DataTable.
                adapter.Fill(dbDataSet);

                // An empty table is an error and yields null. A count other than four is only
                // logged as a warning, and the rows are still loaded.
                if (dbDataSet.Rows.Count == 0)
                {
                    throw new Exception("TABELLA DEI CODICI LES E SAC VUOTA O NON TROVATA");
                }
                else if (dbDataSet.Rows.Count != 4)
                {
                    GlobalRoutines.WriteEventWarningMessage("*** ATTENZIONE *** TABELLA DEI CODICI LES E SAC CON MUMERO DI RECORD INFERIORE O SUPERIORE A 4 [" + dbDataSet.Rows.Count.ToString() + "]");
                }

                for (var i = 0; i < dbDataSet.Rows.Count; i++)
                {
                    // Maps each CODICE_LES to its CODICE_SAC; if a CODICE_LES repeats, the value
                    // from the last row read wins.
                    hashtable[dbDataSet.Rows[i]["CODICE_LES"].ToString()] = dbDataSet.Rows[i]["CODICE_SAC"].ToString();
                }


            }
            catch (Exception exc)
            {
                GlobalVariables.LastException = exc;
                hashtable = null;
            }

            return hashtable;
        }
        public string GetPortaComThrane()
        {

            string comPort = null;


            try
            {

                SqlCeConnection connection = new SqlCeConnection(DllSettings.DBGiornaleDiBordo);
                var cmd = new SqlCeCommand("SELECT PORTACOMTHRANE FROM MV2JANAG", connection);

                SqlCeDataAdapter adapter = new SqlCeDataAdapter();
                adapter.SelectCommand = cmd;

                // Create a DataTable to store the query results.
                DataTable dbDataSet = new DataTable();

                // Fill the DataTable.
                adapter.Fill(dbDataSet);

                // Same rule as GetPortaComTablet: exactly one row, the number mapped to COMn, and
                // null on any failure.
                if (dbDataSet.Rows.Count != 1)
                {
                    throw new Exception("PORTA COM DELL'ANTENNA THRANE NON TROVATA");
                }
                else
                {
                    comPort = "COM" + Convert.ToInt32(dbDataSet.Rows[0]["PORTACOMTHRANE"]);
                }


            }
            catch (Exception exc)
            {
                GlobalVariables.LastException = exc;

            }

            return comPort;
        }
        public int SetNonTrasmesso(string ir, int id_invio, DateTime DataInvio, TipoTrasporto tipoTrasporto)
        {
            int impactedRow = 0;
            try
            {
                // Same update as SetTrasmesso, but CONFERMA_INVIO is set to 0, which puts the row
                // back among those GetFlussiNonTrasmessi selects.
                SqlCeCommand updateCommand = new SqlCeCommand(String.Format("UPDATE FLUSSI_OUT SET {0}=0, {3}=CONVERT (datetime,'{4}',120),{7}='{8}' WHERE {1}={2} AND {5}={6} ", CONFERMA_INVIO, ID_INVIO, id_invio, DATA_INVIO, ConvertTo120(DataInvio), IR, "@ir", MSG_CONFERMA_INVIO, "Trasmissione effettuata.", TIPO_TRASPORTO, tipoTrasporto), sqlCeConnection);
                updateCommand.Parameters.AddWithValue("@ir", ir ?? String.Empty);
                impactedRow = updateCommand.ExecuteNonQuery();

            }
            catch (Exception exc)
            {
                GlobalVariables.LastException = exc;
                throw;
            }
            return impactedRow;
        }

        public int SetSupernetPending(string ir, int id_invio, DateTime DataInvio, TipoTrasporto tipoTrasporto)
        {
            int impactedRow = 0;
            try
            {
                // Sets CONFERMA_INVIO to -1, a value GetFlussiNonTrasmessi does not select, so the
                // row stays out of the pending list until it is set back to 0.
                SqlCeCommand updateCommand = new SqlCeCommand(String.Format("UPDATE FLUSSI_OUT SET {0}=-1, {3}=CONVERT (datetime,'{4}',120),{7}='{8}' WHERE {1}={2} AND {5}={6} ", CONFERMA_INVIO, ID_INVIO, id_invio, DATA_INVIO, ConvertTo120(DataInvio), IR, "@ir", MSG_CONFERMA_INVIO, "Trasmissione effettuata.", TIPO_TRASPORTO, tipoTrasporto), sqlCeConnection);
                updateCommand.Parameters.AddWithValue("@ir", ir ?? String.Empty);
                impactedRow = updateCommand.ExecuteNonQuery();

            }
            catch (Exception exc)
            {
                GlobalVariables.LastException = exc;
                throw;
            }
            return impactedRow;
        }

        public FlussiOut GetFlussoById(string ir, int id_invio)
        {
            FlussiOut retFlusso = null;
            try
            {
                // Only a single match is mapped, so the result is null when no row matches and
                // also when several rows match.
                var dt = DataTableFromQuery(String.Format("SELECT * FROM FLUSSI_OUT WHERE {0}={1} and {2}={3} ", ID_INVIO, id_invio, IR, "@ir"), new SqlCeParameter("@ir", ir ?? String.Empty));
                if (dt.Rows.Count == 1)
                {
                    retFlusso = MapRowInFlussiOut(dt.Rows[0]);
                }


            }
            catch (Exception exc)
            {
                GlobalVariables.LastException = exc;
                throw;
            }
            return retFlusso;
        }

        public List<FlussiOut> GetFlussiNonTrasmessi()
        {
            var retlist = new List<FlussiOut>();

            // Takes at most ten rows with CONFERMA_INVIO at 0, highest ID_INVIO first, so older
            // pending rows wait for later calls. Exceptions are not caught here.
            var dt = DataTableFromQuery(String.Format("SELECT TOP 10 * FROM FLUSSI_OUT WHERE {0} =0 ORDER BY ID_INVIO DESC", CONFERMA_INVIO));
            if (dt.Rows.Count > 0)
            {
                // A count line is appended to GlobalVariables.InfoMessage through
                // GlobalRoutines.AddMax, and only when something is pending.
                GlobalVariables.InfoMessage = GlobalRoutines.AddMax(Environment.NewLine + String.Format("Flussi da inviare: {0}", dt.Rows.Count), GlobalVariables.InfoMessage, 8192, true);

                foreach (DataRow row in dt.Rows)
                {
                    retlist.Add(MapRowInFlussiOut(row));

                }
            }
            return retlist;
        }

        public int IncrementaTentativi(string ir, int id_invio)
        {
            // Stays -1 when the record is missing or the update touches no row, so callers can
            // tell a failure apart from a real count.
            int NumeroTentativi = -1;

            FlussiOut flusso = GetFlussoById(ir, id_invio);
            if (flusso != null)
            {

                // Writes back the stored count plus one, e.g. a stored 2 becomes 3.
                flusso.NUMERO_TENTATIVI_INVIO = flusso.NUMERO_TENTATIVI_INVIO + 1;
                // Keeps at most 50 characters of the last error message: a 120-character message
                // is cut to its first 50, a 30-character one is kept whole, and with no error the
                // length is 0 and the text is empty.
                var MaxLenerrorMessage = GlobalVariables.LastException == null ? 0 : (GlobalVariables.LastException.Message.Length > 50 ? 50 : GlobalVariables.LastException.Message.Length);

                // Single quotes become backticks so the message fits inside the quoted SQL
                // literal. Replace keeps the length, so the Substring bound computed above stays
                // valid.
                var updateCommand = new SqlCeCommand(String.Format("UPDATE FLUSSI_OUT SET {0}={1},{6}='{7}' WHERE {2}={3} and {4}={5}", NUMERO_TENTATIVI_INVIO, flusso.NUMERO_TENTATIVI_INVIO.ToString(), ID_INVIO, id_invio.ToString(), IR, "@ir", MSG_CONFERMA_INVIO, (GlobalVariables.LastException != null ? GlobalVariables.LastException.Message.Replace("'", "`").Substring(0, MaxLenerrorMessage) : "")), sqlCeConnection);
                updateCommand.Parameters.AddWithValue("@ir", ir ?? String.Empty);

                if (updateCommand.ExecuteNonQuery() > 0)
                {
                    NumeroTentativi = flusso.NUMERO_TENTATIVI_INVIO;
                }
            }
            return NumeroTentativi;
        }

        private FlussiOut MapRowInFlussiOut(DataRow row)
        {
            FlussiOut retFlusso = null;
            // A null row gives null. Otherwise DBNull columns fall back to defaults: 0 for numbers
            // and enum codes, an empty string for text, null for the nullable dates and
            // DateTime.MinValue for DATA_INVIO.
            if (row != null)
            {
                retFlusso = new FlussiOut();
                retFlusso.CONFERMA_INVIO = row[CONFERMA_INVIO] != DBNull.Value ? Convert.ToInt32((row[CONFERMA_INVIO])) : 0;
                retFlusso.DATA_GPS = (row[DATA_GPS] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(row[DATA_GPS]));
                retFlusso.DATA_INVIO = row[DATA_INVIO] != DBNull.Value ? Convert.ToDateTime((row[DATA_INVIO])) : new DateTime();
                retFlusso.DATA_CHIUSURA = row[DATA_CHIUSURA] != DBNull.Value ? (DateTime?)Convert.ToDateTime((row[DATA_CHIUSURA])) : null;
                retFlusso.DATA_RICHIESTA = row[DATA_RICHIESTA] != DBNull.Value ? (DateTime?)Convert.ToDateTime((row[DATA_RICHIESTA])) : null;
                retFlusso.ID_INVIO = row[ID_INVIO] != null ? Convert.ToInt32((row[ID_INVIO])) : 0;
                // MESSAGGIO is read as a byte array and turned into a string by
                // ComprDeCompr.Compress.
                retFlusso.MESSAGGIO = row[MESSAGGIO] != DBNull.Value ? ComprDeCompr.Compress((byte[])row[MESSAGGIO]) : String.Empty;
                // Enum columns are unboxed straight to the enum type, so the stored value must be
                // a boxed int; any other numeric type throws InvalidCastException.
                retFlusso.MOD_INVIO = (ModalitaInvio)((row[MOD_INVIO] != DBNull.Value ? (int)((ModalitaInvio)row[MOD_INVIO]) : 0));
                retFlusso.TIPO_TRASPORTO = (TipoTrasporto)((row[TIPO_TRASPORTO] != DBNull.Value ? (int)((TipoTrasporto)row[TIPO_TRASPORTO]) : 0));
                retFlusso.NUMERO_TENTATIVI_INVIO = row[NUMERO_TENTATIVI_INVIO] != DBNull.Value ? Convert.ToInt32((row[NUMERO_TENTATIVI_INVIO])) : 0;
                retFlusso.NUMERO_TENTATIVI_CHIUSURA = row[NUMERO_TENTATIVI_CHIUSURA] != DBNull.Value ? Convert.ToInt32((row[NUMERO_TENTATIVI_CHIUSURA])) : 0;
                retFlusso.TIPO_MSG = (TipoMessaggio)((row[TIPO_MSG] != DBNull.Value ? (int)((TipoMessaggio)row[TIPO_MSG]) : 0));
                retFlusso.CHIUSURA_INVIO = row[CHIUSURA_INVIO] != DBNull.Value ? Convert.ToInt32((row[CHIUSURA_INVIO])) : 0;
                retFlusso.MSG_CHIUSURA_INVIO = row[MSG_CHIUSURA_INVIO] != DBNull.Value ? row[MSG_CHIUSURA_INVIO].ToString() : String.Empty;
                retFlusso.MSG_CONFERMA_INVIO = row[MSG_CONFERMA_INVIO] != DBNull.Value ? row[MSG_CONFERMA_INVIO].ToString() : String.Empty;
                retFlusso.IR = row[IR] != DBNull.Value ? row[IR].ToString() : String.Empty;
            }

            return retFlusso;
        }

    }
}
