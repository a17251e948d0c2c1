/*
 * Tests the service's WCF status interface in two ways: end to end, by starting the service and
 * querying it through the manager executable and a generated client, and in process, by calling
 * GioBoWCF directly against the static GlobalVariables. Each status reading clears the accumulated
 * messages, so the order of readings matters.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using GiornaleBordoWinServ;
using GiornaleBordoWinServManager.ServiceReference1;
using Xunit;

namespace GiornaleDiBordo.Tests
{
    /// <summary>
    /// The service's WCF status interface, read by the manager's client.
    /// </summary>
    public class WcfTests
    {
        /// <summary>
        /// Runs the manager executable under mono with the arguments joined by spaces. It returns
        /// the exit code, a newline, then the captured output, so assertions can check the leading
        /// "0\n" or "1\n".
        /// </summary>
        private static string Manager(params string[] argomenti)
        {
            var psi = new ProcessStartInfo("mono", Path.Combine(AmbienteServizio.Bin, "GiornaleBordoWinServManager.exe") + " " + string.Join(" ", argomenti))
            { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(psi))
            {
                // Output is read to the end before waiting, so the child cannot block on a full
                // redirected pipe while the test waits for it to exit.
                string uscita = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode + "\n" + uscita;
            }
        }

        [Fact]
        public void IlManagerLeggeLoStatoDelServizioAvviato()
        {
            // The manager's own settings point at the service's default address.
            using (var amb = new AmbienteServizio(null, 8733))
            {
                amb.AvviaServizio();
                string prima = Manager("stato");
                Assert.StartsWith("0\n", prima);
                Assert.Contains("Release: 1.0.0.0", prima);
                Assert.Contains("Logica avviata, release 1.0.0.0", prima);
                Assert.Contains("Comando: stato stato", prima);

                var client = new GioBoWCFClient(new BasicHttpBinding(), new EndpointAddress("http://localhost:8733/GioBoWCF"));
                var seconda = client.GetServiceInfo();
                Assert.Equal("1.0.0.0", seconda.Release);
                // What the first reading returned has been cleared: a later timer tick may log more.
                Assert.DoesNotContain("Logica avviata", seconda.InfoMessage ?? "");

                // Queues a flow for transmission, then polls until the last-transmission data is
                // non-null, with 20 passed as the limit. The last value read is kept in ultima for
                // the assertion.
                int id = amb.AccodaFlusso("<MSG/>", TipoTrasporto.SATELLITARE_SUPERNET);
                string ultima = null;
                Assert.True(AmbienteServizio.Attendi(() => (ultima = client.GetServiceInfo().DatiUltimaTrasmissione) != null, 20));
                Assert.Contains("id invio: " + id + " IR: " + AmbienteServizio.IR + " via SATELLITARE_SUPERNET", ultima);
                client.Close();
                amb.FermaServizio();
            }
            // By now the environment is disposed and the service is stopped, so the manager must
            // fail with exit code 1.
            string spento = Manager();
            Assert.StartsWith("1\n", spento);
            Assert.Contains("Servizio non raggiungibile", spento);
        }

        [Fact]
        public void GetServiceInfoTaglia8192CaratteriESvuotaIMessaggi()
        {
            // Both strings are 9000 characters, above the 8192 cap, so both must come back
            // truncated.
            GlobalVariables.InfoMessage = new string('m', 9000);
            GlobalVariables.InfoUltimaTrasmissione = new string('t', 9000);
            // An exception that was created but never thrown has no stack trace.
            GlobalVariables.LastException = new Exception("Timeout RA per messaggio: 42");
            // This reads the shared globals with no WCF host involved, and the read itself clears
            // them.
            GiornaleBordoWinServ.InfoServicesData dati = new GioBoWCF().GetServiceInfo();
            Assert.Equal(8192, dati.InfoMessage.Length);
            Assert.Equal(8192, dati.DatiUltimaTrasmissione.Length);
            Assert.EndsWith("Timeout RA per messaggio: 42", dati.LastExceptionMessage);
            Assert.Null(dati.LastExceptionStackTrace);
            Assert.Equal("", GlobalVariables.InfoMessage);
            Assert.Equal("", GlobalVariables.InfoUltimaTrasmissione);
            Assert.Null(GlobalVariables.LastException);
            // ExecuteCommand echoes its argument twice, separated by a space.
            Assert.Equal("x x", new GioBoWCF().ExecuteCommand("x"));
        }
    }
}
