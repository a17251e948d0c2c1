// Stand-in for the satellite terminals SuperNet and Thrane (devices). It speaks the terminal's side
// of the protocol on its standard input and output; socat joins those to one end of a
// pseudo-terminal pair, whose other end the service opens as its serial port.
//   mono TerminaleSatellitare.exe supernet --log FILE [--no-la] [--ritardo-ra 2] [--bt] [--terminale 123456]
//   mono TerminaleSatellitare.exe thrane --log FILE [--signal 5] [--sat 1] [--fail]
// FILE receives one line per message received and sent, so a run can show what went out.
using System;
using System.IO;

namespace TerminaleSatellitare
{
    static class Program
    {
        static int Main(string[] args)
        {
            var opzioni = new Opzioni(args);
            Stream ingresso = Console.OpenStandardInput();
            Stream uscita = Console.OpenStandardOutput();
            using (var log = new StreamWriter(opzioni.Valore("--log", "/dev/null"), true) { AutoFlush = true })
            {
                if (args.Length > 0 && args[0] == "supernet")
                    new SuperNet(opzioni, ingresso, uscita, log).Esegui();
                else if (args.Length > 0 && args[0] == "thrane")
                    new Thrane(opzioni, ingresso, uscita, log).Esegui();
                else
                {
                    Console.Error.WriteLine("uso: TerminaleSatellitare supernet|thrane --log FILE [opzioni]");
                    return 2;
                }
            }
            return 0;
        }
    }

    class Opzioni
    {
        private readonly string[] args;
        public Opzioni(string[] args) { this.args = args; }
        public bool Presente(string nome) { return Array.IndexOf(args, nome) >= 0; }
        public string Valore(string nome, string predefinito)
        {
            int i = Array.IndexOf(args, nome);
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : predefinito;
        }
    }
}
