using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using GiornaleBordoWinServ;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GiornaleDiBordo.Tests
{
    /// <summary>
    /// A folder laid out as the service's ApplicationPath (service, logic library, settings and the
    /// two databases made from the schema scripts), the stand-in terminals on pseudo-terminals, and
    /// the service started with mono-service as the README does.
    /// </summary>
    sealed class AmbienteServizio : IDisposable
    {
        /// <summary>
        /// The one vessel row inserted into MV2JANAG, and the IR written on every row AccodaFlusso
        /// queues.
        /// </summary>
        public const string IR = "ITA000012345";
        /// <summary>
        /// The test assembly's folder, taken from CodeBase as a local path; the service files, the
        /// sql scripts, TerminaleSatellitare.exe and libptyshim.so are all read from here.
        /// </summary>
        public static readonly string Bin = Path.GetDirectoryName(new Uri(typeof(AmbienteServizio).Assembly.CodeBase).LocalPath);

        /// <summary>
        /// Eight hex characters of a new Guid give each environment its own folder; Dispose also
        /// passes this path to pkill -f.
        /// </summary>
        public readonly string Cartella = Path.Combine(Path.GetTempPath(), "gdb-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        public readonly int PortaWcf;
        /// <summary>
        /// Built on each read; it is the same file that the DatabaseName setting names.
        /// </summary>
        public string ConnessioneFlussi { get { return "Data Source=" + Path.Combine(Cartella, "GiornaleDiBordoFlussi.sdf"); } }
        private readonly List<Process> terminali = new List<Process>();
        /// <summary>
        /// The service's pid from the lock file; 0 means no service to stop, and FermaServizio and
        /// Dispose both check for it.
        /// </summary>
        private int pidServizio;

        /// <summary>
        /// A portaWcf of 0 picks a free port. Each key in impostazioni must already exist as an add
        /// element in the logic config, or ScriviImpostazioni throws.
        /// </summary>
        public AmbienteServizio(Dictionary<string, string> impostazioni = null, int portaWcf = 0)
        {
            Directory.CreateDirectory(Cartella);
            // File.Copy without overwrite throws if a file is missing from Bin; it cannot clash
            // here because the folder was just created.
            foreach (string f in new[] { "GiornaleBordoWinServ.exe", "GiornaleBordoWinServ.exe.config", "GiornaleDiBordoLogic.dll", "GiornaleDiBordoLogic.dll.config", "System.Data.SqlServerCe.dll", "log4net.dll" })
                File.Copy(Path.Combine(Bin, f), Path.Combine(Cartella, f));

            // For example, portaWcf 0 with PortaLibera returning 41234 makes the config read
            // localhost:41234 where it read localhost:8733.
            PortaWcf = portaWcf != 0 ? portaWcf : PortaLibera();
            string exeConfig = Path.Combine(Cartella, "GiornaleBordoWinServ.exe.config");
            // Both edits are plain text replacements, so they only apply if the config contains
            // those exact strings; otherwise the file is saved unchanged.
            File.WriteAllText(exeConfig, File.ReadAllText(exeConfig).Replace("localhost:8733", "localhost:" + PortaWcf).Replace("key=\"ApplicationPath\" value=\".\"", "key=\"ApplicationPath\" value=\"" + Cartella + "\""));

            var valori = new Dictionary<string, string>
            {
                { "DatabaseName", Path.Combine(Cartella, "GiornaleDiBordoFlussi.sdf") },
                { "DBGiornaleDiBordo", "Data Source=" + Path.Combine(Cartella, "GiornaleDiBordo.sdf") },
                { "SuperNetTimeWait", "500" }, { "LocalAckWaitTime", "3000" }, { "SuperNetSyncTimeout", "2000" }, { "RemoteAcknowledgeTimeout", "20000" },
                { "ThraneTimeWait", "500" }, { "ThraneInfraCommandWaitTime", "300" }, { "ThraneMaxTentativiEsecuzioneFase", "20" }
            };
            // Later values win, so a test can replace any default above, for example setting
            // SuperNetTimeWait to "2000".
            if (impostazioni != null) foreach (var kv in impostazioni) valori[kv.Key] = kv.Value;
            ScriviImpostazioni(Path.Combine(Cartella, "GiornaleDiBordoLogic.dll.config"), valori);

            CreaDatabase("GiornaleDiBordoFlussi.sdf", "schemaGiornaleDiBordoFlussi.sql");
            CreaDatabase("GiornaleDiBordo.sdf", "schemaGiornaleDiBordo.sql");
            Esegui("GiornaleDiBordo.sdf", "INSERT INTO MV2JANAG (IR, NA, PORTACOM, PORTACOMTHRANE) VALUES ('" + IR + "', 'SANTA MARIA', 1, 2)");
        }

        public static void ScriviImpostazioni(string file, Dictionary<string, string> valori)
        {
            XDocument doc = XDocument.Load(file);
            foreach (var kv in valori)
                doc.Descendants("add").Single(e => (string)e.Attribute("key") == kv.Key).SetAttributeValue("value", kv.Value);
            doc.Save(file);
        }

        private static int PortaLibera()
        {
            // Binding to port 0 lets the OS choose a free loopback port; the listener is stopped
            // at once so the service can bind that port.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int porta = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return porta;
        }

        private void CreaDatabase(string db, string schema)
        {
            using (var conn = new SqlCeConnection("Data Source=" + Path.Combine(Cartella, db)))
            {
                conn.Open();
                SqlCeCommand cmd = conn.CreateCommand();
                // Each non-blank line runs as its own command, so every statement in the schema
                // scripts must fit on one line.
                foreach (string riga in File.ReadAllLines(Path.Combine(Bin, "sql", schema)).Where(r => r.Trim() != ""))
                {
                    cmd.CommandText = riga;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private void Esegui(string db, string sql)
        {
            using (var conn = new SqlCeConnection("Data Source=" + Path.Combine(Cartella, db)))
            {
                conn.Open();
                // Runs unparameterised SQL, which the constructor uses only for its one fixed
                // INSERT.
                new SqlCeCommand(sql, conn).ExecuteNonQuery();
            }
        }

        /// <summary>Queues a message in FLUSSI_OUT as elneTo does, and returns its ID_INVIO.</summary>
        public int AccodaFlusso(string messaggio, TipoTrasporto trasporto)
        {
            using (var conn = new SqlCeConnection(ConnessioneFlussi))
            {
                conn.Open();
                var cmd = new SqlCeCommand("INSERT INTO FLUSSI_OUT (IR, DATA_RICHIESTA, TIPO_MSG, TIPO_TRASPORTO, CONFERMA_INVIO, MESSAGGIO) VALUES (@IR, @DATA, 1, @TIPO, 0, @MESSAGGIO)", conn);
                cmd.Parameters.AddWithValue("@IR", IR);
                cmd.Parameters.AddWithValue("@DATA", DateTime.Now);
                cmd.Parameters.AddWithValue("@TIPO", (int)trasporto);
                // Encoding.ASCII turns any non-ASCII character into '?' before it is stored.
                cmd.Parameters.AddWithValue("@MESSAGGIO", Encoding.ASCII.GetBytes(messaggio));
                cmd.ExecuteNonQuery();
                // @@IDENTITY on the same open connection returns the ID_INVIO of the insert just
                // made.
                return Convert.ToInt32(new SqlCeCommand("SELECT @@IDENTITY", conn).ExecuteScalar());
            }
        }

        public DataRow Flusso(int id)
        {
            using (var conn = new SqlCeConnection(ConnessioneFlussi))
            {
                // Fill opens and closes the connection itself. Rows[0] throws if no row has that
                // id.
                var ad = new SqlCeDataAdapter(new SqlCeCommand("SELECT * FROM FLUSSI_OUT WHERE ID_INVIO = @ID", conn));
                ad.SelectCommand.Parameters.AddWithValue("@ID", id);
                var dt = new DataTable();
                ad.Fill(dt);
                return dt.Rows[0];
            }
        }

        public static int Intero(DataRow riga, string colonna)
        {
            // A NULL column reads as 0, so NULL and a stored 0 look the same to callers.
            return riga[colonna] == DBNull.Value ? 0 : Convert.ToInt32(riga[colonna]);
        }

        public string LogTerminale(string tipo)
        {
            // "supernet" gives Cartella/supernet.log, the path AvviaTerminale passes as --log. A
            // missing file gives "", so a test can poll before the terminal writes anything.
            string f = Path.Combine(Cartella, tipo + ".log");
            if (!File.Exists(f)) return "";
            // FileShare.ReadWrite lets this read succeed while the terminal or service still holds
            // the file open for writing.
            using (var s = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(s).ReadToEnd();
        }

        /// <summary>
        /// Through LogTerminale this reads Cartella/Log/GiornaleBordoWinServ.log.
        /// </summary>
        public string LogServizio { get { return LogTerminale(Path.Combine("Log", "GiornaleBordoWinServ")); } }

        /// <summary>Starts a stand-in terminal on a pseudo-terminal whose other end is Cartella/tipo.</summary>
        public string AvviaTerminale(string tipo, string opzioni = "")
        {
            // One path serves two purposes: it is the symlink socat creates to the
            // pseudo-terminal, and, with .log added, the stub's log file.
            string porta = Path.Combine(Cartella, tipo);
            string exe = Path.Combine(Bin, "TerminaleSatellitare.exe");
            // opzioni is pasted inside the quoted EXEC argument, so it is passed on to the stub's
            // command line as written.
            var p = Process.Start(new ProcessStartInfo("socat", "PTY,link=" + porta + ",raw,echo=0 \"EXEC:mono " + exe + " " + tipo + " --log " + porta + ".log " + opzioni + "\"") { UseShellExecute = false });
            terminali.Add(p);
            // Waits up to 10 seconds for the symlink; if it never appears, the test fails here.
            Assert.True(Attendi(() => File.Exists(porta), 10), "pseudo-terminale non creato");
            return porta;
        }

        public void AvviaServizio()
        {
            // -l names the lock file the pid is read from, and -d sets the working directory to
            // Cartella.
            var psi = new ProcessStartInfo("mono-service", "-l:" + Path.Combine(Cartella, "servizio.lock") + " -d:" + Cartella + " " + Path.Combine(Cartella, "GiornaleBordoWinServ.exe")) { UseShellExecute = false };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(Bin, "libptyshim.so");
            Process.Start(psi).WaitForExit();
            Assert.True(Attendi(() => File.Exists(Path.Combine(Cartella, "servizio.lock")) && File.ReadAllText(Path.Combine(Cartella, "servizio.lock")).Trim() != "", 10), "servizio non avviato");
            // The lock file is read only after it is non-empty, so the pid is never parsed from an
            // empty string.
            pidServizio = Convert.ToInt32(File.ReadAllText(Path.Combine(Cartella, "servizio.lock")).Trim());
            // The service counts as ready only when its log contains "Logica avviata", within 20
            // seconds.
            Assert.True(Attendi(() => LogServizio.Contains("Logica avviata"), 20), "logica non avviata");
        }

        public void FermaServizio()
        {
            if (pidServizio == 0) return;
            // Sends SIGTERM, then waits up to 40 seconds for /proc/<pid> to disappear. The wait's
            // result is ignored and pidServizio is cleared anyway, so Dispose will not SIGKILL it
            // afterwards.
            Process.Start("kill", "-TERM " + pidServizio).WaitForExit();
            Attendi(() => !Directory.Exists("/proc/" + pidServizio), 40);
            pidServizio = 0;
        }

        public static bool Attendi(Func<bool> condizione, int secondi)
        {
            // Polls every 250 ms, and checks once more after the deadline. With 10 seconds that is
            // about 40 checks plus the last one, which still counts.
            DateTime fine = DateTime.Now.AddSeconds(secondi);
            while (DateTime.Now < fine)
            {
                if (condizione()) return true;
                Thread.Sleep(250);
            }
            return condizione();
        }

        public void Dispose()
        {
            // SIGKILL is sent only if FermaServizio has not already cleared the pid.
            if (pidServizio != 0) Process.Start("kill", "-KILL " + pidServizio).WaitForExit();
            foreach (var p in terminali)
                if (!p.HasExited) p.Kill();
            // pkill -f matches on the full command line, which also catches processes that carry
            // the folder path, such as the mono stub that socat started.
            Process.Start("pkill", "-f " + Cartella).WaitForExit();
            // Delete errors are swallowed, so a leftover file cannot make a test fail during
            // teardown.
            try { Directory.Delete(Cartella, true); } catch { }
        }
    }
}
