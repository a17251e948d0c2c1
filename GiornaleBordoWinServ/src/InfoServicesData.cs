/*
 * Status snapshot returned by GetServiceInfo; each property stays null unless that item had
 * something to report.
 */
namespace GiornaleBordoWinServ
{
    public class InfoServicesData 
    {
        public string DatiUltimaTrasmissione { get; set; }
        public string LastExceptionMessage { get; set; }

        public string LastExceptionStackTrace { get; set; }

        public string InfoMessage { get; set; }

        public string Release { get; set; }
    }
}
