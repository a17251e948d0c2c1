/*
 * Builds two throwaway SQL Server Compact databases and runs elneTo's embedded SQL against them.
 * ElneToDatabasi creates a unique temp folder and replays each schema script into its own .sdf
 * file. It records the first failure of each script instead of throwing, and deletes the folder on
 * disposal. xUnit gives each test class that asks for the fixture one instance shared by that
 * class's tests. Sql reads a script from the elneTo assembly's resources and is used by both the
 * fixture and the tests. The tests check the table count, run every non-schema script in a
 * rolled-back transaction, store and read back rows with the data layer's statements and
 * parameters, and end with a queued message read by the service's GestoreMessaggi.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace GiornaleDiBordo.Tests
{
    /// <summary>
    /// The two databases created from the schema scripts shipped in elneTo.exe, replayed line by line
    /// as Utility.aggiornaDB does at first installation.
    /// </summary>
    public sealed class ElneToDatabasi : IDisposable
    {
        /// <summary>
        /// Each fixture instance gets a fresh GUID-named folder, so test classes holding their own
        /// fixtures never share database files.
        /// </summary>
        public readonly string Cartella = Path.Combine(Path.GetTempPath(), "elneto-db-" + Guid.NewGuid().ToString("N"));
        public readonly string Connstr;
        public readonly string ConnstrFlussi;
        /// <summary>
        /// Holds at most one entry per schema script, because AggiornaDB stops at the first failing
        /// line. The constructor never throws on SQL errors, so Schema_CreaLeDueBasiDati is the
        /// test that reports them.
        /// </summary>
        public readonly List<string> Errori = new List<string>();

        public ElneToDatabasi()
        {
            Directory.CreateDirectory(Cartella);
            Connstr = "Data Source=" + Path.Combine(Cartella, "GiornaleDiBordo.sdf") + ";Persist Security Info=True;";
            ConnstrFlussi = "Data Source=" + Path.Combine(Cartella, "GiornaleDiBordoFlussi.sdf") + ";Persist Security Info=True;";
            // The logbook and flows databases are built independently, so a failure in the first
            // script does not stop the second.
            AggiornaDB("schemaGiornaleDiBordo.sql", Connstr);
            AggiornaDB("schemaGiornaleDiBordoFlussi.sql", ConnstrFlussi);
        }

        /// <summary>Utility.aggiornaDB: the script split on '\n', each non-empty line run on one command.</summary>
        private void AggiornaDB(string fileName, string connessione)
        {
            // Splitting on '\n' makes each line one command, so a statement written across several
            // lines of a script would be run in pieces.
            string[] righe = ElneToDatabaseTests.Sql(fileName).Split('\n');
            using (var conn = new SqlCeConnection(connessione))
            {
                conn.Open();
                SqlCeCommand cmd = conn.CreateCommand();
                foreach (string sql in righe)
                {
                    // Only lines that are exactly empty are skipped; a line holding only spaces is
                    // still sent as a command.
                    if (sql.Equals("")) continue;
                    try
                    {
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        Errori.Add(fileName + ": " + e.Message + " in " + sql);
                        // Abandons the rest of the script after the first error. Any later tables
                        // are then simply missing, and the table-count check shows the gap.
                        return;
                    }
                }
            }
        }

        public void Dispose()
        {
            // An IOException, such as one caused by a database file that is still open, leaves the
            // folder in the temp directory instead of failing the run.
            try { Directory.Delete(Cartella, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// elneTo's data layer on the SQL Server Compact replacement: the schema, every SQL file of the
    /// data layer, a departure, a fishing operation and a landing stored and read back through the
    /// statements and parameters of the DL classes, and a message queued in FLUSSI_OUT as the
    /// service reads it.
    /// </summary>
    public class ElneToDatabaseTests : IClassFixture<ElneToDatabasi>
    {
        private static readonly Assembly elneTo = typeof(elneTo.core.Request).Assembly;
        private static readonly CultureInfo italiano = new CultureInfo("it-IT");
        private const string IR = "ITA000012345";
        private const string CF = "RSSMRA80A01H501U";
        private readonly ElneToDatabasi db;

        public ElneToDatabaseTests(ElneToDatabasi db)
        {
            this.db = db;
        }

        /// <summary>sqlString.getSqlString: the embedded resource elneTo.sql.&lt;file&gt;.</summary>
        internal static string Sql(string file)
        {
            // Resource names are elneTo.sql. followed by the file name, so
            // Sql("T_MV2J_DEP_INSERT.sql") opens elneTo.sql.T_MV2J_DEP_INSERT.sql.
            using (Stream s = elneTo.GetManifestResourceStream("elneTo.sql." + file))
            {
                // Asserting here names the missing resource, instead of letting the test fail
                // later inside the StreamReader.
                Assert.True(s != null, "missing resource elneTo.sql." + file);
                using (var r = new StreamReader(s, Encoding.UTF8)) return r.ReadToEnd();
            }
        }

        [Fact]
        public void Schema_CreaLeDueBasiDati()
        {
            // Checked first so that a broken schema reports the failing statement rather than just
            // a wrong table count.
            Assert.Empty(db.Errori);
            foreach (var (connstr, script) in new[] { (db.Connstr, "schemaGiornaleDiBordo.sql"), (db.ConnstrFlussi, "schemaGiornaleDiBordoFlussi.sql") })
            {
                // The expected count is the number of script lines that start with CREATE TABLE,
                // ignoring leading whitespace and case. A table created in any other way would not
                // be counted.
                int attese = Sql(script).Split('\n').Count(l => l.TrimStart().StartsWith("CREATE TABLE", StringComparison.OrdinalIgnoreCase));
                // The store behind SqlCeConnection answers queries on sqlite_master. Names
                // starting with sqlite are left out so the engine's own tables do not inflate the
                // count.
                using (var conn = new SqlCeConnection(connstr))
                using (var cmd = new SqlCeCommand("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%'", conn))
                {
                    conn.Open();
                    Assert.Equal(attese, Convert.ToInt32(cmd.ExecuteScalar()));
                }
            }
        }

        [Fact]
        public void OgniFileSql_SiPreparaSulloSchema()
        {
            // Takes every resource under elneTo.sql. that ends in .sql, except the schema scripts.
            // The prefix is stripped so that Sql can load each one again by file name.
            string[] files = elneTo.GetManifestResourceNames()
                .Where(n => n.StartsWith("elneTo.sql.", StringComparison.Ordinal) && n.EndsWith(".sql", StringComparison.Ordinal) && !n.StartsWith("elneTo.sql.schema", StringComparison.Ordinal))
                .Select(n => n.Substring("elneTo.sql.".Length)).ToArray();
            // The lower bound guards against a change in resource naming that would leave the loop
            // with nothing to check, letting the test pass without testing anything.
            Assert.True(files.Length > 200, files.Length + " files");

            var errori = new List<string>();
            foreach (string file in files)
            {
                string sql = Sql(file);
                // FLUSSI_OUT lives in the flows database (App.GB.connstrFlussi), everything else in the logbook.
                using (var conn = new SqlCeConnection(Regex.IsMatch(sql, @"\bFLUSSI_OUT\b") ? db.ConnstrFlussi : db.Connstr))
                {
                    conn.Open();
                    // Every file runs inside a transaction that is always rolled back, so its
                    // inserts, updates and deletes leave the shared databases unchanged for the
                    // other tests.
                    SqlCeTransaction tx = conn.BeginTransaction();
                    try
                    {
                        var cmd = new SqlCeCommand(sql, conn, tx);
                        // Parameters are found by scanning the SQL text. The lookbehind skips both
                        // characters of @@IDENTITY: the first @ is followed by another @, and the
                        // second is preceded by one. Distinct ignores case, so @IR and @ir are
                        // bound only once. Every parameter is DBNull, so the run checks the
                        // statement against the schema rather than against any data.
                        foreach (string nome in Regex.Matches(sql, @"(?<!@)@\w+").Cast<Match>().Select(m => m.Value).Distinct(StringComparer.OrdinalIgnoreCase))
                            cmd.Parameters.AddWithValue(nome, DBNull.Value);
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        // Failures are collected instead of asserted, so one run lists every
                        // broken file.
                        errori.Add(file + ": " + e.Message);
                    }
                    finally
                    {
                        tx.Rollback();
                    }
                }
            }
            Assert.True(errori.Count == 0, string.Join("\n", errori));
        }

        [Fact]
        public void Partenza_InseritaERiletta()
        {
            // it-IT reads the day first, so 12/03/2030 is 12 March.
            DateTime daTi = Convert.ToDateTime("12/03/2030 06:30:00", italiano);
            int progr;
            // DL_MV2J_DEP.insert(ir, "NULL", da_ti, po, cf, "0", false, 3600)
            using (var connection = new SqlCeConnection(db.Connstr))
            {
                connection.Open();
                var command = new SqlCeCommand(Sql("T_MV2J_DEP_INSERT.sql"), connection);
                command.Parameters.AddWithValue("@IR", IR);
                // The "NULL" text that the data-layer call passes for COD_INVIO is bound here as a
                // typed DBNull. The read-back below expects DBNull for that column.
                command.Parameters.Add("@COD_INVIO", SqlDbType.Int).Value = DBNull.Value;
                command.Parameters.AddWithValue("@DA_TI", daTi);
                command.Parameters.AddWithValue("@PO", "ITANC");
                command.Parameters.AddWithValue("@CF", CF);
                command.Parameters.AddWithValue("@FLAG_TONNOROSSO", "0");
                // PROGR is passed as 0, and the real key is read afterwards from @@IDENTITY.
                command.Parameters.AddWithValue("@PROGR", 0);
                command.Parameters.AddWithValue("@PREGRESSO_ENABLE", "N");
                command.Parameters.AddWithValue("@GMT", 3600);
                Assert.Equal(1, command.ExecuteNonQuery());
                SqlCeCommand com = connection.CreateCommand();
                // @@IDENTITY is scoped to the connection, so it is queried on this same open
                // connection right after the insert and before the connection closes.
                com.CommandText = "SELECT @@IDENTITY";
                progr = Convert.ToInt32(com.ExecuteScalar());
                connection.Close();
            }
            Assert.True(progr > 0);

            // DL_MV2J_DEP.select(ir, cf)
            DataSet ds = new DataSet();
            using (var connection = new SqlCeConnection(db.Connstr))
            {
                var cmd = new SqlCeCommand(Sql("T_MV2J_DEP_SELECT.sql"), connection);
                cmd.Parameters.AddWithValue("@CF", CF);
                cmd.Parameters.AddWithValue("@IR", IR);
                connection.Open();
                new SqlCeDataAdapter { SelectCommand = cmd }.Fill(ds, "PARTENZA");
            }
            // The row is picked by the identity just read, so other departures for the same IR and
            // CF cannot make the check ambiguous.
            DataRow dep = ds.Tables["PARTENZA"].Rows.Cast<DataRow>().Single(r => (int)r["PROGR"] == progr);
            Assert.Equal(daTi, (DateTime)dep["DA_TI"]);
            Assert.Equal("ITANC", dep["PO"]);
            Assert.Equal(DBNull.Value, dep["COD_INVIO"]);
            Assert.Equal("N", dep["PREGRESSO_ENABLE"]);
            // Convert.ToInt32 accepts whichever integer type the GMT column comes back as.
            Assert.Equal(3600, Convert.ToInt32(dep["GMT"]));
        }

        [Fact]
        public void Pescata_InseritaERiletta()
        {
            DateTime daTi = new DateTime(2030, 3, 12, 10, 0, 0);
            // The duration is formatted with the current culture and parsed back with the same
            // culture. Whether the text is "2.5" or "2,5", it gives 2.5 hours, so the end time is
            // 10:00 + 2.5 h = 12:30.
            string durata = 2.5.ToString(CultureInfo.CurrentCulture);
            string progressivoPesca;
            // DL_MV2J_FAR.insertNuovaPescata(IR, DA_TI, "", true, "", CF, false, false, ..., durata, ..., LT, LG, "M", "GSA17", "", "37.2.1")
            using (var connect = new SqlCeConnection(db.Connstr))
            {
                var comando = new SqlCeCommand(Sql("T_MV2J_FAR_NEW_INSERT.sql"), connect);
                comando.Parameters.AddWithValue("@IR", IR);
                comando.Parameters.AddWithValue("@DA_TI", daTi);
                comando.Parameters.AddWithValue("@FLAG_POSIZIONE", "M");
                comando.Parameters.AddWithValue("@AREA_GSA", "GSA17");
                comando.Parameters.Add("@AREA_GFCM", SqlDbType.NVarChar).Value = DBNull.Value;
                comando.Parameters.AddWithValue("@ZONA_FAO", "37.2.1");
                comando.Parameters.Add("@IS", SqlDbType.DateTime).Value = DBNull.Value;
                comando.Parameters.AddWithValue("@LR", "1");
                comando.Parameters.AddWithValue("@DA_TI_FINE", daTi.AddHours(Convert.ToDouble(durata)));
                comando.Parameters.Add("@COD_INVIO", SqlDbType.Int).Value = DBNull.Value;
                comando.Parameters.AddWithValue("@CF", CF);
                comando.Parameters.AddWithValue("@LT", "430730N");
                comando.Parameters.AddWithValue("@LG", "0133000E");
                comando.Parameters.AddWithValue("@ID_TRIP", "ITA000012345-20300312");
                comando.Parameters.AddWithValue("@FLAG_TONNOROSSO", "0");
                comando.Parameters.AddWithValue("@FLAG_PARTNER", "0");
                connect.Open();
                comando.ExecuteNonQuery();
                SqlCeCommand cmd = connect.CreateCommand();
                cmd.CommandText = "SELECT @@IDENTITY";
                // The key is kept as text and is bound that way to @PROGR in the select, where the
                // store has to match it against the integer column.
                progressivoPesca = Convert.ToString(Convert.ToInt32(cmd.ExecuteScalar()));
            }

            // DL_MV2J_FAR.selectPescataToUpdate(progr)
            DataSet dsFar = new DataSet();
            using (var connect = new SqlCeConnection(db.Connstr))
            {
                var comando = new SqlCeCommand(Sql("T_MV2J_FAR_NEW_SELECTPESCATABYPROGR.sql"), connect);
                connect.Open();
                comando.Parameters.AddWithValue("@PROGR", progressivoPesca);
                new SqlCeDataAdapter { SelectCommand = comando }.Fill(dsFar, "MV2JFAR");
            }
            // Single with no filter relies on the select returning only the row with that PROGR.
            DataRow far = dsFar.Tables["MV2JFAR"].Rows.Cast<DataRow>().Single();
            Assert.Equal(Convert.ToInt32(progressivoPesca), (int)far["PROGR"]);
            Assert.Equal(daTi, (DateTime)far["DA_TI"]);
            Assert.Equal(new DateTime(2030, 3, 12, 12, 30, 0), (DateTime)far["DA_TI_FINE"]);
            Assert.Equal(DBNull.Value, far["IS"]);
            Assert.Equal(DBNull.Value, far["AREA_GFCM"]);
            Assert.Equal("37.2.1", far["ZONA_FAO"]);
            Assert.Equal("1", far["LR"]);
            Assert.Equal("430730N", far["LT"]);
            // No GE value is bound in the insert, and the stored row reads it back as NULL.
            Assert.Equal(DBNull.Value, far["GE"]);
        }

        [Fact]
        public void NotificaSbarcoEtichetta_InseriteERilette()
        {
            // DL_MV2J_PNO.insert: DS as UserControlNotificaPreventiva builds it ("dd/MM/yyyy" + "  23:59").
            using (var conn = new SqlCeConnection(db.Connstr))
            {
                conn.Open();
                var cmd = new SqlCeCommand(Sql("T_MV2J_PNO_INSERT.sql"), conn);
                cmd.Parameters.AddWithValue("@IR", IR);
                cmd.Parameters.AddWithValue("@PD_PT", Convert.ToDateTime("14/03/2030 18:00", italiano));
                cmd.Parameters.AddWithValue("@DA_TI", Convert.ToDateTime("14/03/2030 14:00", italiano));
                cmd.Parameters.AddWithValue("@PO", "ITANC");
                cmd.Parameters.AddWithValue("@PC", "LAN");
                // DS is bound as text, with two spaces before the time. It must come back as the
                // DateTime 12 March 2030 23:59, so the store has to parse it-IT text into the date
                // column.
                cmd.Parameters.AddWithValue("@DS", "12/03/2030  23:59");
                cmd.Parameters.AddWithValue("@FLAG_TONNOROSSO", "0");
                cmd.Parameters.AddWithValue("@ID_TRIP", "ITA000012345-20300312");
                cmd.Parameters.Add("@COD_INVIO", SqlDbType.Int).Value = DBNull.Value;
                cmd.Parameters.AddWithValue("@CF", CF);
                cmd.Parameters.AddWithValue("@DATA_SEZ", Convert.ToDateTime("12/03/2030", italiano));
                Assert.Equal(1, cmd.ExecuteNonQuery());
            }

            // DL_MV2J_LAN.insert(ir, "NULL", da_ti, po, cf, ts, "0")
            DateTime sbarco = Convert.ToDateTime("14/03/2030 18:10:00", italiano);
            using (var conn = new SqlCeConnection(db.Connstr))
            {
                conn.Open();
                var cmd = new SqlCeCommand(Sql("T_MV2J_LAN_INSERT.sql"), conn);
                cmd.Parameters.AddWithValue("@IR", IR);
                cmd.Parameters.AddWithValue("@DA_TI", sbarco);
                cmd.Parameters.AddWithValue("@TS", "1");
                cmd.Parameters.AddWithValue("@PO", "ITANC");
                cmd.Parameters.Add("@COD_INVIO", SqlDbType.Int).Value = DBNull.Value;
                cmd.Parameters.AddWithValue("@CF", CF);
                cmd.Parameters.AddWithValue("@FLAG_TONNOROSSO", "0");
                cmd.Parameters.AddWithValue("@ID_TRIP", "ITA000012345-20300312");
                Assert.Equal(1, cmd.ExecuteNonQuery());
            }

            // DL_MV2J_ETI.inserisciEtichetta: the periods and the landing date bound as it-IT text.
            const string etichetta = "INSERT INTO MV2J_ETI "
                + "([IR],[PROGR],[SN],[PROGR_SN],[N_STAMPE],[QTA],[ZONA_FAO],[FLAG_CANCELLATA],[PROGR_ANNUALE],[NOME_BARCA],[DESCR_SN_ITA],[DESCR_SN_SCIE],[INIZIO_PERIODO],[FINE_PERIODO],[DATA_SBARCO],[NOME_FORNITORE],[INDIRIZZO_FORNITORE],[CONSERV],[ZONA_PESCA],[DATA_CANC],[MET_PROD],[NUM_ESEMPLARI],[FLAG_INVIO],[TARGA],[DESC_MET_PROD],[DESC_CONSERV],[FLAG_PROD_ITA],[DENOMINAZIONE_ATTREZZO],[DATA_SCADENZA],[PARTITA],[FLAG_SOTTOTAGLIA])"
                + " values "
                + "(@IR,@PROGR,@SN,@PROGR_SN,@N_STAMPE,@QTA,@ZONA_FAO,@FLAG_CANCELLATA,@PROGR_ANNUALE,@NOME_BARCA,@DESCR_SN_ITA,@DESCR_SN_SCIE,@INIZIO_PERIODO,@FINE_PERIODO,@DATA_SBARCO,@NOME_FORNITORE,@INDIRIZZO_FORNITORE,@CONSERV,@ZONA_PESCA,@DATA_CANC,@MET_PROD,@NUM_ESEMPLARI,@FLAG_INVIO,@TARGA,@DESC_MET_PROD,@DESC_CONSERV,@FLAG_PROD_ITA,@DENOMINAZIONE_ATTREZZO,@DATA_SCADENZA,@PARTITA,@FLAG_SOTTOTAGLIA)";
            // The label statement is written out inline rather than loaded from a resource. Most
            // values, including numeric ones such as QTA and N_STAMPE, are bound as text, which
            // leaves the conversion to the column types.
            using (var conn = new SqlCeConnection(db.Connstr))
            {
                var cmd = new SqlCeCommand(etichetta, conn);
                var testi = new[] { ("@IR", IR), ("@PROGR", "1"), ("@SN", "HKE"), ("@PROGR_SN", "1"), ("@N_STAMPE", "1"), ("@QTA", "12"), ("@ZONA_FAO", "37.2.1") };
                foreach (var (nome, valore) in testi) cmd.Parameters.AddWithValue(nome, valore);
                cmd.Parameters.Add("@FLAG_CANCELLATA", SqlDbType.NVarChar).Value = DBNull.Value;
                // INIZIO_PERIODO, FINE_PERIODO and DATA_SBARCO go in as day-first text and are
                // read back below as DateTime values.
                foreach (var (nome, valore) in new[] { ("@PROGR_ANNUALE", "1"), ("@NOME_BARCA", "Nuova Speranza"), ("@DESCR_SN_ITA", "Nasello"), ("@DESCR_SN_SCIE", "Merluccius merluccius"),
                    ("@INIZIO_PERIODO", "12/03/2030"), ("@FINE_PERIODO", "14/03/2030"), ("@DATA_SBARCO", "14/03/2030 18:10"), ("@NOME_FORNITORE", "Rossi Mario"),
                    ("@INDIRIZZO_FORNITORE", "Ancona"), ("@CONSERV", "FRE"), ("@ZONA_PESCA", "37.2.1") })
                    cmd.Parameters.AddWithValue(nome, valore);
                cmd.Parameters.Add("@DATA_CANC", SqlDbType.DateTime).Value = DBNull.Value;
                cmd.Parameters.AddWithValue("@MET_PROD", "CAUGHT");
                cmd.Parameters.AddWithValue("@NUM_ESEMPLARI", Convert.ToInt32("30"));
                cmd.Parameters.Add("@FLAG_INVIO", SqlDbType.Int).Value = DBNull.Value;
                foreach (var (nome, valore) in new[] { ("@TARGA", "AN1234"), ("@DESC_MET_PROD", "Pescato"), ("@DESC_CONSERV", "Fresco"), ("@FLAG_PROD_ITA", "1"), ("@DENOMINAZIONE_ATTREZZO", "Reti a strascico") })
                    cmd.Parameters.AddWithValue(nome, valore);
                // Unlike the other label dates, DATA_SCADENZA is bound as a DateTime parsed with
                // it-IT, which gives 20 March 2030.
                cmd.Parameters.AddWithValue("@DATA_SCADENZA", Convert.ToDateTime("20/03/2030", italiano));
                cmd.Parameters.AddWithValue("@PARTITA", "L1");
                cmd.Parameters.AddWithValue("@FLAG_SOTTOTAGLIA", "0");
                conn.Open();
                Assert.Equal(1, cmd.ExecuteNonQuery());
            }

            // DL_MV2J_LAN.select(ir, cf); the notice and the label read back as dates.
            DataSet ds = new DataSet();
            using (var conn = new SqlCeConnection(db.Connstr))
            {
                var cmd = new SqlCeCommand(Sql("T_MV2J_LAN_SELECT.sql"), conn);
                cmd.Parameters.AddWithValue("@CF", CF);
                cmd.Parameters.AddWithValue("@IR", IR);
                conn.Open();
                new SqlCeDataAdapter { SelectCommand = cmd }.Fill(ds, "SBARCO");

                var pno = new SqlCeCommand(Sql("T_MV2J_PNO_SELECT.sql"), conn);
                pno.Parameters.AddWithValue("@IR", IR);
                pno.Parameters.AddWithValue("@CF", CF);
                new SqlCeDataAdapter { SelectCommand = pno }.Fill(ds, "PNO");

                // DATA_SBARCO is compared with a DateTime parameter, and the Single call below
                // requires exactly this one label, landed on 14 March at 18:10, to pass that
                // comparison.
                new SqlCeDataAdapter(new SqlCeCommand("SELECT INIZIO_PERIODO, DATA_SBARCO, DATA_SCADENZA FROM MV2J_ETI WHERE DATA_SBARCO >= @DA", conn)
                    { Parameters = { new SqlCeParameter("@DA", new DateTime(2030, 3, 14)) } }).Fill(ds, "ETI");
            }
            // Rows[0] is the only landing that this test class inserts.
            DataRow lan = ds.Tables["SBARCO"].Rows[0];
            Assert.Equal(sbarco, (DateTime)lan["DA_TI"]);
            Assert.Equal("ITANC", lan["PO"]);
            Assert.Equal("ITA000012345-20300312", lan["ID_TRIP"]);
            Assert.Equal(new DateTime(2030, 3, 12, 23, 59, 0), (DateTime)ds.Tables["PNO"].Rows[0]["DS"]);
            DataRow eti = ds.Tables["ETI"].Rows.Cast<DataRow>().Single();
            Assert.Equal(new DateTime(2030, 3, 12), (DateTime)eti["INIZIO_PERIODO"]);
            Assert.Equal(new DateTime(2030, 3, 14, 18, 10, 0), (DateTime)eti["DATA_SBARCO"]);
            Assert.Equal(new DateTime(2030, 3, 20), (DateTime)eti["DATA_SCADENZA"]);
        }

        [Fact]
        public void MessaggioInCoda_LettoDalServizio()
        {
            // Stored as it-IT text; the service has to read it back as 18:15 on 14 March.
            const string gpsLocalTimeCompleta = "14/03/2030 18:15:00";
            string xmlMessaggio = "<?xml version=\"1.0\"?><Dichiarazione><IR>" + IR + "</IR><LAN DA=\"2030-03-14\" TI=\"18:10\" PO=\"ITANC\"/></Dichiarazione>";
            string id_invio;
            // UserControlInvio.Invio: DL_FLUSSI_OUT.insert and inserisciMessaggio in one transaction.
            using (var conn = new SqlCeConnection(db.ConnstrFlussi))
            {
                conn.Open();
                // The row and its message are written in one transaction. CommitMode.Immediate
                // flushes the commit to the file before the service opens its own connection to
                // read it.
                SqlCeTransaction trans = conn.BeginTransaction();
                var cmd = new SqlCeCommand(Sql("T_FLUSSI_OUT_INSERT.sql"), conn, trans);
                cmd.Parameters.AddWithValue("@IR", IR);
                cmd.Parameters.AddWithValue("@CONFERMA_INVIO", "0");
                cmd.Parameters.AddWithValue("@TIPO_MSG", "1");
                cmd.Parameters.AddWithValue("@DATA_RICHIESTA", gpsLocalTimeCompleta);
                cmd.Parameters.AddWithValue("@DATA_GPS", gpsLocalTimeCompleta);
                cmd.ExecuteNonQuery();
                // This command is built from the insert script only to get one on the same
                // transaction. Its text is then replaced, so only SELECT @@IDENTITY runs,
                // returning the ID_INVIO of the row just added.
                var cmdIdentity = new SqlCeCommand(Sql("T_FLUSSI_OUT_INSERT.sql"), conn, trans);
                cmdIdentity.CommandText = "SELECT @@IDENTITY";
                id_invio = Convert.ToInt32(cmdIdentity.ExecuteScalar()).ToString();

                var upd = new SqlCeCommand(Sql("T_FLUSSI_OUT_UPDATE.sql"), conn, trans);
                upd.Parameters.AddWithValue("@ID_INVIO", id_invio);
                // The XML is stored as ASCII bytes, and the service has to turn them back into a
                // non-empty MESSAGGIO string.
                upd.Parameters.AddWithValue("@MESSAGGIO", Encoding.ASCII.GetBytes(xmlMessaggio));
                Assert.Equal(1, upd.ExecuteNonQuery());
                trans.Commit(CommitMode.Immediate);
            }

            var gestore = new GiornaleBordoWinServ.GestoreMessaggi(db.ConnstrFlussi);
            // OpenConnection reports success as a bool. CloseConnection runs in finally so the
            // flows database is released even when an assertion fails.
            Assert.True(gestore.OpenConnection());
            try
            {
                // The queue is filtered by the new ID_INVIO, so the check does not depend on which
                // other untransmitted rows it holds.
                GiornaleBordoWinServ.FlussiOut flusso = gestore.GetFlussiNonTrasmessi().Single(f => f.ID_INVIO.ToString() == id_invio);
                Assert.Equal(IR, flusso.IR);
                // TIPO_TRASPORTO is not bound by the insert, yet the service has to report
                // SATELLITARE_SUPERNET for this row.
                Assert.Equal(GiornaleBordoWinServ.TipoTrasporto.SATELLITARE_SUPERNET, flusso.TIPO_TRASPORTO);
                Assert.Equal(0, flusso.CONFERMA_INVIO);
                Assert.Equal(new DateTime(2030, 3, 14, 18, 15, 0), flusso.DATA_RICHIESTA);
                Assert.False(string.IsNullOrEmpty(flusso.MESSAGGIO));
            }
            finally
            {
                gestore.CloseConnection();
            }
        }
    }
}
