/*
 * Checks two paths of the logic. First, a flow queued before the service starts is handed to the
 * SuperNet channel, and the start and stop messages appear in the service log. Second, the
 * settings loader reads the config placed in GlobalVariables.LogDbPath, replaces bad numbers with
 * fixed values and reports them in GlobalVariables.InfoMessage. The release scan reads that same
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GiornaleBordoWinServ;
using Xunit;

namespace GiornaleDiBordo.Tests
{
    /// <summary>
    /// The service started and stopped with mono-service, and the settings rules of the logic.
    /// </summary>
    public class ServizioTests
    {
        [Fact]
        public void IlServizioAvviaLaLogicaCheprendeIFlussiInAttesaEAlloStopSiFerma()
        {
            // The using block disposes the environment even when an assertion throws.
            using (var amb = new AmbienteServizio())
            {
                // The flow is queued before the service starts, so this shows the logic picks up
                // flows that are already waiting.
                int id = amb.AccodaFlusso("<MSG><DT>partenza</DT></MSG>", TipoTrasporto.SATELLITARE_SUPERNET);
                amb.AvviaServizio();
                // Handed to the SuperNet channel: CONFERMA_INVIO -1, out of the to-send list.
                Assert.True(AmbienteServizio.Attendi(() => AmbienteServizio.Intero(amb.Flusso(id), "CONFERMA_INVIO") == -1, 20), amb.LogServizio);
                // This is checked after the wait, once the logic has run.
                Assert.Contains("LoadDllSettings: caricamento config", amb.LogServizio);
                amb.FermaServizio();
                Assert.Contains("Logica fermata, release 1.0.0.0", amb.LogServizio);
            }
        }

        [Fact]
        public void ImpostazioniDellaLogica()
        {
            // A random eight-character suffix keeps repeated runs from sharing a folder.
            string cartella = Path.Combine(Path.GetTempPath(), "gdb-impostazioni-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(cartella);
            string config = Path.Combine(cartella, "GiornaleDiBordoLogic.dll.config");
            // LogDbPath is static, so the old value is saved here and put back in finally.
            string percorsoPrecedente = GlobalVariables.LogDbPath;
            try
            {
                GlobalVariables.LogDbPath = cartella;

                File.Copy(Path.Combine(AmbienteServizio.Bin, "GiornaleDiBordoLogic.dll.config"), config, true);
                AmbienteServizio.ScriviImpostazioni(config, new Dictionary<string, string> { { "IntervalloPolling", "2" }, { "NumeroMassimoTentativi", "7" } });
                // Cleared so the Contains checks below see only messages from this test's loads.
                GlobalVariables.InfoMessage = "";
                DllSettings.LoadDllSettings();
                // 2 is too small, so 5000 is used and a message is added, while the valid 7 is
                // kept.
                Assert.Equal(5000, DllSettings.IntervallPolling);
                Assert.Equal(7, DllSettings.MaxTentativi);
                Assert.Contains("IntervalloPolling valore troppo piccolo [2]", GlobalVariables.InfoMessage);

                AmbienteServizio.ScriviImpostazioni(config, new Dictionary<string, string> { { "IntervalloPolling", "dieci" }, { "NumeroMassimoTentativi", "x" }, { "SuperNetCOMBaudRate", "4800" } });
                DllSettings.LoadDllSettings();
                Assert.Equal(5000, DllSettings.IntervallPolling);
                // "x" falls back to 200 rather than keeping the earlier 7, while the valid 4800 is
                // still read.
                Assert.Equal(200, DllSettings.MaxTentativi);
                Assert.Equal(4800, DllSettings.SuperNetCOMBaudRate);
                Assert.Contains("IntervalloPolling valore errato [dieci]", GlobalVariables.InfoMessage);

                // A key left out of the file is skipped, and the keys after it are still read.
                XDocument doc = XDocument.Load(config);
                doc.Descendants("add").Single(e => (string)e.Attribute("key") == "NumeroMassimoTentativi").Remove();
                doc.Save(config);
                AmbienteServizio.ScriviImpostazioni(config, new Dictionary<string, string> { { "ThraneCOMBaudRate", "2400" } });
                DllSettings.LoadDllSettings();
                Assert.Equal(2400, DllSettings.ThraneCOMBaudRate);

                // The releases saved in the same folder: the highest six-digit number before ".dll".
                File.WriteAllBytes(Path.Combine(cartella, "GiornaleDiBordo000003.dll"), new byte[0]);
                File.WriteAllBytes(Path.Combine(cartella, "GiornaleDiBordo000012.dll"), new byte[0]);
                // 000012 is higher than 000003, so 12 is returned.
                Assert.Equal(12, InstallationManager.GetMaxRelease());
            }
            finally
            {
                GlobalVariables.LogDbPath = percorsoPrecedente;
                Directory.Delete(cartella, true);
            }
        }
    }
}
