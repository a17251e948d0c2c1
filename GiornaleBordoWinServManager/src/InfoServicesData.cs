/*
 * Client-side copy of the status record the service returns. The DataContract Name and Namespace
 * must match the service's own contract, so that WCF maps the reply onto this class. Program
 * prints each of these string fields.
 */
using System.Runtime.Serialization;

namespace GiornaleBordoWinServManager.ServiceReference1
{
    /// <summary>
    /// Copia client del contratto dati GiornaleBordoWinServ.InfoServicesData del servizio.
    /// </summary>
    [DataContract(Name = "InfoServicesData", Namespace = "http://schemas.datacontract.org/2004/07/GiornaleBordoWinServ")]
    public class InfoServicesData
    {
        [DataMember]
        public string DatiUltimaTrasmissione { get; set; }
        [DataMember]
        public string InfoMessage { get; set; }
        [DataMember]
        public string LastExceptionMessage { get; set; }
        [DataMember]
        public string LastExceptionStackTrace { get; set; }
        [DataMember]
        public string Release { get; set; }
    }
}
