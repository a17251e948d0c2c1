// Stand-in for the Thrane satellite terminal (a device): a line console with the prompt ':'.
// st -c / st -s / st -n report login, signal strength (--signal) and satellite (--sat); de deletes
// the upload file; tr <file> -b <n> uploads it; tx <file> -c <les> ... -e <sac> adds a
// transmission to the transmit log, whose status moves waiting -> pending -> deliver (or failed,
// with --fail) at each st -t.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Collections.Concurrent;
using System.Threading;

namespace TerminaleSatellitare
{
    class Thrane
    {
        private class Trasmissione
        {
            public string Les, Stato;
            public DateTime Ora;
            public int Byte, Riferimento, Passi;
        }

        private readonly Opzioni opzioni;
        private readonly Stream ingresso, uscita;
        private readonly StreamWriter log;
        private readonly List<Trasmissione> registro = new List<Trasmissione>();
        private readonly List<byte> riga = new List<byte>();
        private string fileCaricato;
        private int prossimoRiferimento = 100;
        private readonly BlockingCollection<int> ricevuti = new BlockingCollection<int>();

        public Thrane(Opzioni opzioni, Stream ingresso, Stream uscita, StreamWriter log)
        {
            this.opzioni = opzioni; this.ingresso = ingresso; this.uscita = uscita; this.log = log;
        }

        public void Esegui()
        {
            var lettore = new Thread(() =>
            {
                int letto;
                while ((letto = ingresso.ReadByte()) >= 0) ricevuti.Add(letto);
                ricevuti.CompleteAdding();
            });
            lettore.IsBackground = true;
            lettore.Start();
            foreach (int b in ricevuti.GetConsumingEnumerable())
            {
                if (b != '\r' && b != '\n') { riga.Add((byte)b); continue; }
                if (b == '\n' && riga.Count == 0 && ultimoFineRiga == '\r') { ultimoFineRiga = b; continue; }
                ultimoFineRiga = b;
                string comando = Encoding.UTF8.GetString(riga.ToArray()).Trim();
                riga.Clear();
                log.WriteLine("RX " + comando);
                Invia(Rispondi(comando) + ":");
            }
        }

        private int ultimoFineRiga;

        private void Invia(string testo)
        {
            byte[] dati = Encoding.UTF8.GetBytes(testo.Replace("\n", "\r\n"));
            uscita.Write(dati, 0, dati.Length);
            uscita.Flush();
        }

        private string Rispondi(string comando)
        {
            string[] parole = comando.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string c = comando.ToLowerInvariant();
            if (c == "") return "\n";
            if (c == "st -c")
                return "\nSoftware version 5.06\nSynchronization ok , serial number : 40123456\nLogged in : yes mobile number : 422123456\n";
            if (c == "st -s")
                return "\nSignal strength : (" + opzioni.Valore("--signal", "5") + ")\n";
            if (c == "st -n")
                return "\nChoose the LES:\n" + opzioni.Valore("--sat", "1") + " AOR-East\n";
            if (c == "se -fd 1") return "\nok\n";
            if (parole.Length >= 2 && parole[0].ToLowerInvariant() == "de")
            {
                fileCaricato = null;
                return "\nFile " + parole[1] + " deleted\n";
            }
            if (parole.Length >= 4 && parole[0].ToLowerInvariant() == "tr" && parole[2] == "-b")
            {
                fileCaricato = Carica(Convert.ToInt32(parole[3])).TrimStart('\n');
                log.WriteLine("CARICATO " + fileCaricato);
                return "\nUpload " + parole[1] + " ok\n";
            }
            if (parole.Length >= 2 && parole[0].ToLowerInvariant() == "tx")
            {
                if (fileCaricato == null) return "\nFile " + parole[1] + " not found\n";
                int c1 = Array.IndexOf(parole, "-c"), e1 = Array.IndexOf(parole, "-e");
                var t = new Trasmissione
                {
                    Les = c1 >= 0 && c1 + 1 < parole.Length ? parole[c1 + 1] : "?",
                    Stato = "waiting",
                    Ora = DateTime.Now,
                    Byte = Encoding.UTF8.GetByteCount(fileCaricato),
                    Riferimento = prossimoRiferimento++
                };
                registro.Add(t);
                log.WriteLine("TRASMESSO les=" + t.Les + " sac=" + (e1 >= 0 && e1 + 1 < parole.Length ? parole[e1 + 1] : "?") + " rif=" + t.Riferimento + " messaggio=" + fileCaricato);
                return "\nMessage queued, reference " + t.Riferimento + "\n";
            }
            if (c == "st -t")
            {
                var sb = new StringBuilder("\nTX log\nLES Type Pri Dest Date Time Bytes Ch Tries Status Ref\n--- ---- --- ---- -------- ----- ----- -- ----- ------- ---\n");
                foreach (var t in registro)
                {
                    sb.Append(t.Les + " msg 1 0 " + t.Ora.ToString("dd-MM-yy") + " " + t.Ora.ToString("HH:mm") + " " + t.Byte + " 0 6 " + t.Stato + " " + t.Riferimento + "\n");
                    Avanza(t);
                }
                sb.Append(registro.Count + " entries\n");
                return sb.ToString();
            }
            return "\nUnknown command\n";
        }

        private void Avanza(Trasmissione t)
        {
            t.Passi++;
            if (t.Stato == "waiting") t.Stato = "pending";
            else if (t.Stato == "pending") t.Stato = opzioni.Presente("--fail") ? "failed" : "deliver";
            log.WriteLine("STATO rif=" + t.Riferimento + " " + t.Stato);
        }

        /// <summary>
        /// Reads the upload: the announced byte count, or what arrives before a pause of half a
        /// second, whichever comes first.
        /// </summary>
        private string Carica(int attesi)
        {
            var dati = new List<byte>();
            int b;
            while (dati.Count < attesi && ricevuti.TryTake(out b, 500))
                dati.Add((byte)b);
            return Encoding.UTF8.GetString(dati.ToArray());
        }
    }
}
