using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using GiornaleBordoWinServ;
using Xunit;

namespace GiornaleDiBordo.Tests
{
    /// <summary>
    /// Queued declarations sent by the running service through the SuperNet stand-in terminal.
    /// </summary>
    public class SuperNetTests
    {
        /// <summary>
        /// Terminal log messages are base64 of gzip-compressed ASCII text.
        /// </summary>
        private static string Decomprimi(string base64)
        {
            using (var gz = new GZipStream(new MemoryStream(Convert.FromBase64String(base64)), CompressionMode.Decompress))
                return new StreamReader(gz, Encoding.ASCII).ReadToEnd();
        }

        private static Dictionary<string, string> Porta(AmbienteServizio amb)
        {
            return new Dictionary<string, string> { { "SuperNetCOMName", Path.Combine(amb.Cartella, "supernet") } };
        }

        [Fact]
        public void DueFlussiEsconoUnoDopoLAltroEIlCentroRiceveIlTesto()
        {
            using (var amb = new AmbienteServizio())
            {
                // The settings must be in place before AvviaServizio, since the service reads them
                // at start.
                AmbienteServizio.ScriviImpostazioni(Path.Combine(amb.Cartella, "GiornaleDiBordoLogic.dll.config"), Porta(amb));
                amb.AvviaTerminale("supernet", "--bt");
                // Both rows are queued before start, so the service finds two pending declarations
                // and has to send them in turn.
                int primo = amb.AccodaFlusso("<MSG><DT>1;PARTENZA</DT></MSG>", TipoTrasporto.SATELLITARE_SUPERNET);
                int secondo = amb.AccodaFlusso("<MSG><DT>2;SBARCO</DT></MSG>", TipoTrasporto.SATELLITARE_SUPERNET);
                amb.AvviaServizio();

                // Attendi polls until the condition holds or the seconds run out; the terminal log
                // becomes the failure message.
                Assert.True(AmbienteServizio.Attendi(() => AmbienteServizio.Intero(amb.Flusso(primo), "CONFERMA_INVIO") == 1
                                                        && AmbienteServizio.Intero(amb.Flusso(secondo), "CONFERMA_INVIO") == 1, 60), amb.LogTerminale("supernet"));
                var riga = amb.Flusso(primo);
                Assert.Equal("Trasmissione effettuata.", riga["MSG_CONFERMA_INVIO"]);
                Assert.True(Convert.ToDateTime(riga["DATA_INVIO"]) > DateTime.Now.AddMinutes(-5));

                string log = amb.LogTerminale("supernet");
                var testi = new List<string>();
                foreach (string l in log.Split('\n'))
                    if (l.StartsWith("MESSAGGIO ")) testi.Add(l.Substring(10, 6) + " " + Decomprimi(l.Substring(17).Trim()));
                Assert.Contains(primo.ToString("D6") + " <MSG><DT>1;PARTENZA</DT></MSG>", testi);
                Assert.Contains(secondo.ToString("D6") + " <MSG><DT>2;SBARCO</DT></MSG>", testi);
                // Sync request and reply, and the message from the fishing centre acknowledged.
                Assert.Contains("RX ES/" + AmbienteServizio.IR, log);
                Assert.Contains("TX BS/", log);
                Assert.Contains("ACK 0001", log);
                Assert.Contains("RX EP", log);
                Assert.Contains("Ricevuti dati di posizione: long01415.456 lat4051.123", amb.LogServizio);
                amb.FermaServizio();
            }
        }

        [Fact]
        public void SenzaLocalAcknowledgeIlFlussoNonEInviatoEITentativiCrescono()
        {
            using (var amb = new AmbienteServizio())
            {
                AmbienteServizio.ScriviImpostazioni(Path.Combine(amb.Cartella, "GiornaleDiBordoLogic.dll.config"), Porta(amb));
                // With --no-la the terminal withholds its local acknowledge, so the attempt is
                // counted but the row is never confirmed.
                amb.AvviaTerminale("supernet", "--no-la");
                int id = amb.AccodaFlusso("<MSG><DT>PESCA</DT></MSG>", TipoTrasporto.SATELLITARE_SUPERNET);
                amb.AvviaServizio();
                Assert.True(AmbienteServizio.Attendi(() => AmbienteServizio.Intero(amb.Flusso(id), "NUMERO_TENTATIVI_INVIO") >= 1, 40), amb.LogServizio);
                Assert.NotEqual(1, AmbienteServizio.Intero(amb.Flusso(id), "CONFERMA_INVIO"));
                amb.FermaServizio();
            }
        }

        [Fact]
        public void UnRemoteAcknowledgeTardivoSegnaInviatoIlFlussoGiaScaduto()
        {
            // The wait for the remote acknowledge is shortened, and --ritardo-ra makes the
            // terminal send it late.
            var impostazioni = new Dictionary<string, string> { { "RemoteAcknowledgeTimeout", "3000" } };
            using (var amb = new AmbienteServizio(impostazioni))
            {
                AmbienteServizio.ScriviImpostazioni(Path.Combine(amb.Cartella, "GiornaleDiBordoLogic.dll.config"), Porta(amb));
                amb.AvviaTerminale("supernet", "--ritardo-ra 10");
                int primo = amb.AccodaFlusso("<MSG><DT>A</DT></MSG>", TipoTrasporto.SATELLITARE_SUPERNET);
                int secondo = amb.AccodaFlusso("<MSG><DT>B</DT></MSG>", TipoTrasporto.SATELLITARE_SUPERNET);
                amb.AvviaServizio();
                // The first message sent times out waiting for its RA (one attempt counted); its RA
                // arrives while the next message waits, and is matched to the old row.
                Func<int, bool> scadutoPoiInviato = id => AmbienteServizio.Intero(amb.Flusso(id), "NUMERO_TENTATIVI_INVIO") == 1
                                                         && AmbienteServizio.Intero(amb.Flusso(id), "CONFERMA_INVIO") == 1;
                // Either row may be the one that times out, so the test accepts whichever ends
                // with one attempt and a confirmation.
                Assert.True(AmbienteServizio.Attendi(() => scadutoPoiInviato(primo) || scadutoPoiInviato(secondo), 60), amb.LogTerminale("supernet"));
                amb.FermaServizio();
            }
        }
    }
}
