using System;
using System.IO;
using System.ServiceModel;
using System.Text.RegularExpressions;
using GiornaleBordoWinServManager.ServiceReference1;
using Xunit;

namespace GiornaleDiBordo.Tests
{
    /// <summary>
    /// Hot reload of the logic library under the running service, through InstallationManager's
    /// watcher on the ApplicationPath folder.
    /// </summary>
    public class RicaricaDllTests
    {
        [Fact]
        public void NuovaReleaseSostituitaStessaReleaseIgnorataDllGuastaRipristinata()
        {
            using (var amb = new AmbienteServizio())
            {
                string dll = Path.Combine(amb.Cartella, "GiornaleDiBordoLogic.dll");
                byte[] release2 = File.ReadAllBytes(Path.Combine(AmbienteServizio.Bin, "release2", "GiornaleDiBordoLogic.dll"));
                amb.AvviaServizio();
                var client = new GioBoWCFClient(new BasicHttpBinding(), new EndpointAddress("http://localhost:" + amb.PortaWcf + "/GioBoWCF"));
                Assert.Equal("1.0.0.0", client.GetServiceInfo().Release);

                // A new release: the old logic stops, the new one starts and becomes active.
                File.WriteAllBytes(dll, release2);
                File.SetLastWriteTime(dll, DateTime.Now);
                Assert.True(AmbienteServizio.Attendi(() => client.GetServiceInfo().Release == "9.9.9.9", 60), amb.LogServizio);
                Assert.Contains("Stoppata vecchia istanza release: 1.0.0.0", amb.LogServizio);
                Assert.Contains("Logica fermata, release 1.0.0.0", amb.LogServizio);

                // The same release again changes nothing (after the watcher's 10 s pause).
                System.Threading.Thread.Sleep(12000);
                File.SetLastWriteTime(dll, DateTime.Now);
                System.Threading.Thread.Sleep(10000);
                Assert.Single(Regex.Matches(amb.LogServizio, "Logica avviata, release 9.9.9.9"));
                Assert.Equal("9.9.9.9", client.GetServiceInfo().Release);

                // A broken library leaves the running logic and is replaced by the previous bytes.
                System.Threading.Thread.Sleep(6000);
                File.WriteAllBytes(dll, new byte[release2.Length + 4096]);
                File.SetLastWriteTime(dll, DateTime.Now);
                Assert.True(AmbienteServizio.Attendi(() => amb.LogServizio.Contains("Tentativo di restore effettuato"), 30), amb.LogServizio);
                Assert.Equal(release2, File.ReadAllBytes(dll));
                Assert.Equal("9.9.9.9", client.GetServiceInfo().Release);

                // A release that stops the running one but fails to start (its settings can't be read)
                // is not kept: the next restore writes back the last release that started.
                System.Threading.Thread.Sleep(12000);
                File.WriteAllText(Path.Combine(amb.Cartella, "GiornaleDiBordoLogic.dll.config"), "<configuration>");
                File.WriteAllBytes(dll, File.ReadAllBytes(Path.Combine(AmbienteServizio.Bin, "GiornaleDiBordoLogic.dll")));
                File.SetLastWriteTime(dll, DateTime.Now);
                Assert.True(AmbienteServizio.Attendi(() => amb.LogServizio.Contains("La nuova DLL non riesce ad effettuare lo start"), 60), amb.LogServizio);
                System.Threading.Thread.Sleep(12000);
                File.WriteAllBytes(dll, new byte[release2.Length + 4096]);
                File.SetLastWriteTime(dll, DateTime.Now);
                Assert.True(AmbienteServizio.Attendi(() => Regex.Matches(amb.LogServizio, "Tentativo di restore effettuato").Count == 2, 30), amb.LogServizio);
                Assert.Equal(release2, File.ReadAllBytes(dll));

                // The service's stop stops the active (reloaded) logic.
                client.Close();
                amb.FermaServizio();
                Assert.Contains("Logica fermata, release 9.9.9.9", amb.LogServizio);
            }
        }
    }
}
