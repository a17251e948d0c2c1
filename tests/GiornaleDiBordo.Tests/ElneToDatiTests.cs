/*
 * Runs elneTo's data-layer statements against this class's own ElneToDatabasi instance, reusing
 * Sql from ElneToDatabaseTests through a static import. The first test seeds a catch total for
 * PROGR 7 and inserts a species row inside an open transaction. While that transaction is open, it
 * updates the total from a second connection, then commits and reads both values back. The message
 * test inserts a message as text, marks it read with the data layer's update, and reads the dates
 * back as typed values. The consultation test queries two sends from two tables and merges the
 * per-send DataSets into one.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using System.Reflection;
using Xunit;
using static GiornaleDiBordo.Tests.ElneToDatabaseTests;

namespace GiornaleDiBordo.Tests
{
    /// <summary>
    /// elneTo's data-layer statements where SQL Server Compact gives the code what it expects: a
    /// write from a second connection inside a transaction, it-IT number and date text bound to
    /// typed columns, and the column types of empty results merged by the consultation.
    /// </summary>
    public class ElneToDatiTests : IClassFixture<ElneToDatabasi>
    {
        private const string IR = "ITA000012345";
        private readonly ElneToDatabasi db;

        public ElneToDatiTests(ElneToDatabasi db)
        {
            this.db = db;
        }

        /// <summary>
        /// Looks up the public static Utility.ConverteToDecimal(decimal) by name and returns its
        /// string, so weights are bound in the text form that method produces.
        /// </summary>
        private static string ConverteToDecimal(decimal valore)
        {
            MethodInfo m = typeof(elneTo.core.Request).Assembly.GetType("elneTo.businessLayer.Utility", true).GetMethod("ConverteToDecimal", new[] { typeof(decimal) });
            return (string)m.Invoke(null, new object[] { valore });
        }

        [Fact]
        public void TonnoRossoBarcaCatturante_PesoConDecimaliESommaDellaPescata()
        {
            using (var cn = new SqlCeConnection(db.Connstr))
            {
                cn.Open();
                // Seeds the total row for PROGR 7 with WT 0. The later update then has exactly one
                // row to change, and the expected total equals the weight of the inserted species
                // row.
                new SqlCeCommand("INSERT INTO MV2JFJCI_SPE (IR, PROGR, SN, WT) VALUES (@IR, 7, 'BFT', 0)", cn) { Parameters = { new SqlCeParameter("@IR", IR) } }.ExecuteNonQuery();
            }

            // DL_MV2JFCVO_SPE.insert: the row in a transaction, then DL_MV2JFJCI_SPE.aggiungiQuantita on its own connection.
            using (var cn = new SqlCeConnection(db.Connstr))
            {
                cn.Open();
                // The species row is inserted but stays uncommitted while the second connection
                // runs.
                SqlCeTransaction trans = cn.BeginTransaction();
                var sqlCmd = new SqlCeCommand(Sql("T_MV2JFCVO_SPE_INSERT.sql"), cn) { Transaction = trans };
                foreach (var (nome, valore) in new (string, object)[] { ("@IR", IR), ("@PROGR", "7"), ("@CONT_CVO", "1"), ("@SN", "BFT"), ("@WT", ConverteToDecimal(1200.5m)), ("@NF", 3),
                    ("@NQ", ConverteToDecimal(0m)), ("@NB", 0), ("@GE", "PS"), ("@MM", ""), ("@S6", 0), ("@S8", 0), ("@WT_TL", ConverteToDecimal(0m)), ("@NF_TL", 0) })
                    sqlCmd.Parameters.AddWithValue(nome, valore);
                sqlCmd.ExecuteNonQuery();

                // A separate connection changes the other table while the first transaction is
                // still open. The update must succeed and report one row before the commit below.
                using (var cn2 = new SqlCeConnection(db.Connstr))
                {
                    var cmd = new SqlCeCommand(Sql("T_MV2JFJCI_SPE_AGGIUNGIQUANTITA.sql"), cn2);
                    cmd.Parameters.AddWithValue("@PROGR", "7");
                    // Here the quantities are bound as decimals, while the insert used
                    // ConverteToDecimal strings; both must end up stored as 1200.5.
                    cmd.Parameters.AddWithValue("@WT", 1200.5m);
                    foreach (string nome in new[] { "@NF", "@NB", "@S6", "@S8", "@NF_TL" }) cmd.Parameters.AddWithValue(nome, nome == "@NF" ? 3 : 0);
                    cmd.Parameters.AddWithValue("@NQ", 0m);
                    cmd.Parameters.AddWithValue("@WT_TL", 0m);
                    cn2.Open();
                    Assert.Equal(1, cmd.ExecuteNonQuery());
                }
                trans.Commit();
            }

            using (var cn = new SqlCeConnection(db.Connstr))
            {
                cn.Open();
                // Both tables must read exactly 1200.5, whether the weight was bound as text or as
                // a decimal.
                Assert.Equal(1200.5m, Convert.ToDecimal(new SqlCeCommand("SELECT WT FROM MV2JFCVO_SPE WHERE PROGR = 7", cn).ExecuteScalar()));
                Assert.Equal(1200.5m, Convert.ToDecimal(new SqlCeCommand("SELECT WT FROM MV2JFJCI_SPE WHERE PROGR = 7", cn).ExecuteScalar()));
                Assert.Equal(3, Convert.ToInt32(new SqlCeCommand("SELECT NF FROM MV2JFJCI_SPE WHERE PROGR = 7", cn).ExecuteScalar()));
            }
        }

        [Fact]
        public void Messaggio_InseritoLettoEElencato()
        {
            // DL_MV2J_MESSAGGI.insert, then select() as the messages list reads it.
            using (var conn = new SqlCeConnection(db.Connstr))
            {
                conn.Open();
                // Every value, including the id and the dates, goes in as text; LETTO is the
                // string "False".
                var cmd = new SqlCeCommand(@"INSERT INTO[MV2J_MESSAGGI] ([id_messaggio],[data_messaggio],[data_ricevuto],[titolo],[corpo],[letto]) VALUES (@id_messaggio, @data_messaggio, @data_ricevuto, @titolo, @corpo, @letto);", conn);
                foreach (var (nome, valore) in new[] { ("@id_messaggio", "41"), ("@data_messaggio", "14/03/2030 18:15:00"), ("@data_ricevuto", "14/03/2030 18:20:00"), ("@titolo", "Avviso"), ("@corpo", "Testo"), ("@letto", "False") })
                    cmd.Parameters.AddWithValue(nome, valore);
                cmd.ExecuteNonQuery();
            }
            // The messages screen opens it: DL_MV2J_MESSAGGI.updateLetto(id, local time, "True").
            using (var conn = new SqlCeConnection(db.Connstr))
            {
                conn.Open();
                // The update text comes from ElneToSchemaTests.Letterale rather than from a
                // resource file.
                var cmd = new SqlCeCommand(ElneToSchemaTests.Letterale("DL_MV2J_MESSAGGI", "updateLetto", 3, "UPDATE"), conn);
                foreach (var (nome, valore) in new[] { ("@id_messaggio", "41"), ("@data_ricevuto", "15/03/2030 09:00:00"), ("@letto", "True") })
                    cmd.Parameters.AddWithValue(nome, valore);
                Assert.Equal(1, cmd.ExecuteNonQuery());
            }
            DataSet recordset = new DataSet();
            // The connection is left closed because Fill opens and closes it itself.
            using (var conn = new SqlCeConnection(db.Connstr))
                new SqlCeDataAdapter { SelectCommand = new SqlCeCommand("SELECT * FROM MV2J_MESSAGGI ORDER BY ID_MESSAGGIO DESC", conn) }.Fill(recordset, "MV2J_MESSAGGI");
            // ID_MESSAGGIO is compared through Convert.ToInt32 because it was bound as the text
            // "41".
            DataRow messaggio = recordset.Tables["MV2J_MESSAGGI"].Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["ID_MESSAGGIO"]) == 41);
            Assert.Equal(new DateTime(2030, 3, 14, 18, 15, 0), (DateTime)messaggio["DATA_MESSAGGIO"]);
            // The DATA_RICEVUTO written by the update has replaced the one from the insert.
            Assert.Equal(new DateTime(2030, 3, 15, 9, 0, 0), (DateTime)messaggio["DATA_RICEVUTO"]);
            // usercontrolmessaggi counts it as read only when it reads "True".
            Assert.Equal("True", messaggio["LETTO"].ToString());
        }

        [Fact]
        public void Consultazione_DueInvii()
        {
            using (var conn = new SqlCeConnection(db.Connstr))
            {
                conn.Open();
                // Only IR, COD_INVIO and one other column are set, and each row belongs to a
                // different send: 101 and 102.
                new SqlCeCommand("INSERT INTO MV2J_DEP (IR, COD_INVIO, PO) VALUES (@IR, 101, 'ITANC')", conn) { Parameters = { new SqlCeParameter("@IR", IR) } }.ExecuteNonQuery();
                new SqlCeCommand("INSERT INTO MV2J_FAR (IR, COD_INVIO, FLAG_POSIZIONE12) VALUES (@IR, 102, 'SI')", conn) { Parameters = { new SqlCeParameter("@IR", IR) } }.ExecuteNonQuery();
            }

            // DL_CONSULTAZIONE.selectListaDich: selectDichDaInvio for each send, merged into one DataSet.
            DataSet ds = new DataSet();
            foreach (string codInvio in new[] { "101", "102" })
            {
                // A fresh DataSet is built for each send and merged into the combined one
                // afterwards.
                DataSet listaProgr = new DataSet();
                using (var conn = new SqlCeConnection(db.Connstr))
                {
                    conn.Open();
                    foreach (var (tabella, descrizione) in new[] { ("[MV2J_DEP]", "Partenza"), ("[MV2J_FAR]", "Operazione di Pesca") })
                    {
                        // The two queries return their columns in different orders, and only the
                        // MV2J_DEP query outputs FLAG_POSIZIONE12. Fill matches columns by name
                        // and adds any new ones to the shared CONSULTAZIONE table.
                        string sql = tabella == "[MV2J_FAR]"
                            ? "SELECT CASE WHEN FLAG_POSIZIONE12 = 'SI' THEN 'Posizione in Mare' ELSE '" + descrizione + "' END as TABELLA, PROGR, COD_INVIO, "
                              + "'14/03/2030' as ORA_RICHIESTA, '14/03/2030' as ORA_INVIO, '1' as CONFERMA_INVIO FROM " + tabella + " WHERE [COD_INVIO]=@COD_INVIO"
                            : "SELECT 'NO' as FLAG_POSIZIONE12, PROGR,COD_INVIO, '" + descrizione + "' as TABELLA, "
                              + "'14/03/2030' as ORA_RICHIESTA,'14/03/2030' as ORA_INVIO,'1' as CONFERMA_INVIO FROM " + tabella + " WHERE [COD_INVIO]=@COD_INVIO";
                        var cmd = new SqlCeCommand(sql, conn);
                        cmd.Parameters.AddWithValue("@COD_INVIO", codInvio);
                        // For each send, one of the two queries returns no rows, yet Fill still
                        // adds its columns with the types the store reports for them.
                        new SqlCeDataAdapter { SelectCommand = cmd }.Fill(listaProgr, "CONSULTAZIONE");
                    }
                }
                // Merge throws when a column's type differs between the two DataSets. This line
                // therefore fails if an empty result gives a column a different type from a filled
                // one.
                ds.Merge(listaProgr);
            }
            // Send 101 contributes its departure as "Partenza". Send 102 contributes its operation
            // as "Posizione in Mare" because its FLAG_POSIZIONE12 is 'SI'. Sorting makes the check
            // independent of row order.
            Assert.Equal(new[] { "Partenza", "Posizione in Mare" }, ds.Tables["CONSULTAZIONE"].Rows.Cast<DataRow>().Select(r => (string)r["TABELLA"]).OrderBy(t => t).ToArray());
        }
    }
}
