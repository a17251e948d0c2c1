using System;
using GiornaleBordoWinServManager.ServiceReference1;

namespace GiornaleBordoWinServManager
{
    /// <summary>
    /// Legge lo stato del servizio GestGioBordo attraverso la sua interfaccia WCF; con un
    /// argomento lo invia anche come comando e ne mostra la risposta.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            GioBoWCFClient client = null;
            try
            {
                client = new GioBoWCFClient();
                InfoServicesData info = client.GetServiceInfo();
                Console.WriteLine("Release: " + info.Release);
                Console.WriteLine("Ultima trasmissione: " + info.DatiUltimaTrasmissione);
                Console.WriteLine("Messaggi: " + info.InfoMessage);
                Console.WriteLine("Ultimo errore: " + info.LastExceptionMessage);
                Console.WriteLine("StackTrace: " + info.LastExceptionStackTrace);
                if (args.Length > 0)
                {
                    Console.WriteLine("Comando: " + client.ExecuteCommand(string.Join(" ", args)));
                }
                client.Close();
                return 0;
            }
            catch (Exception ex)
            {
                if (client != null) client.Abort();
                Console.WriteLine("Servizio non raggiungibile: " + ex.Message);
                return 1;
            }
        }
    }
}
