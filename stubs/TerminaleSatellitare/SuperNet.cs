// Stand-in for the SuperNet satellite terminal (a device): frames STX text '*' XOR-checksum ETX.
// ES/<id> -> BS sync reply; EP -> BP position; ET<n>/<message> -> LA<n>, and RA<terminal>/<n> on
// the first ER after a delay (--ritardo-ra seconds, default 2; unanswered RAs queue up); EA<n> is logged as acknowledged; with --bt a BT message from
// the fishing centre follows the first sync reply.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TerminaleSatellitare
{
    class SuperNet
    {
        private readonly Opzioni opzioni;
        private readonly Stream ingresso, uscita;
        private readonly StreamWriter log;
        private readonly List<KeyValuePair<DateTime, string>> raInAttesa = new List<KeyValuePair<DateTime, string>>();
        private bool btInviato;
        private int numeroBT;

        public SuperNet(Opzioni opzioni, Stream ingresso, Stream uscita, StreamWriter log)
        {
            this.opzioni = opzioni; this.ingresso = ingresso; this.uscita = uscita; this.log = log;
        }

        public static string Frame(string testo)
        {
            byte cs = 0;
            foreach (byte b in Encoding.ASCII.GetBytes(testo)) cs ^= b;
            return "\x02" + testo + "*" + cs.ToString("X2") + "\x03";
        }

        public void Esegui()
        {
            var frame = new List<byte>();
            int b;
            while ((b = ingresso.ReadByte()) >= 0)
            {
                if (b == 0x02) frame.Clear();
                frame.Add((byte)b);
                if (b != 0x03) continue;
                string grezzo = Encoding.ASCII.GetString(frame.ToArray());
                frame.Clear();
                int stella = grezzo.LastIndexOf('*');
                if (grezzo[0] != '\x02' || stella < 1 || stella + 4 != grezzo.Length)
                {
                    log.WriteLine("RX frame non valido");
                    continue;
                }
                string testo = grezzo.Substring(1, stella - 1);
                if (Frame(testo) != grezzo)
                {
                    log.WriteLine("RX checksum errato " + testo);
                    continue;
                }
                log.WriteLine("RX " + testo);
                Rispondi(testo);
            }
        }

        private void Invia(string testo)
        {
            byte[] dati = Encoding.ASCII.GetBytes(Frame(testo));
            uscita.Write(dati, 0, dati.Length);
            uscita.Flush();
            log.WriteLine("TX " + testo);
        }

        private void Rispondi(string testo)
        {
            DateTime ora = DateTime.Now;
            if (testo.StartsWith("ES/"))
            {
                Invia("BS/" + ora.ToString("HHmmss") + " " + ora.ToString("ddMMyy") + "/S00/M00/0150");
                if (opzioni.Presente("--bt") && !btInviato)
                {
                    btInviato = true;
                    numeroBT++;
                    Invia("BT" + numeroBT.ToString("D4") + "/+/" + ora.ToString("HHmmssddMMyy") + "/" + numeroBT.ToString("D6") + "/OK");
                }
            }
            else if (testo == "EP")
            {
                Invia("BP/" + ora.ToString("HHmmssddMMyy") + "/A/" + opzioni.Valore("--lat", "4051.123") + "/N/" + opzioni.Valore("--lon", "01415.456") + "/E/5.2/270");
            }
            else if (testo.StartsWith("ET") && testo.Length >= 9 && testo[8] == '/')
            {
                string numero = testo.Substring(2, 6);
                log.WriteLine("MESSAGGIO " + numero + " " + testo.Substring(9));
                if (opzioni.Presente("--no-la")) return;
                Invia("LA" + numero);
                raInAttesa.Add(new KeyValuePair<DateTime, string>(ora.AddSeconds(Convert.ToDouble(opzioni.Valore("--ritardo-ra", "2"))), numero));
            }
            else if (testo == "ER")
            {
                if (raInAttesa.Count > 0 && ora >= raInAttesa[0].Key)
                {
                    Invia("RA" + opzioni.Valore("--terminale", "123456") + "/" + raInAttesa[0].Value);
                    raInAttesa.RemoveAt(0);
                }
            }
            else if (testo.StartsWith("EA"))
            {
                log.WriteLine("ACK " + testo.Substring(2));
            }
        }
    }
}
