/*
 * One FLUSSI_OUT row. WorkClass.InviaFlussi routes each unsent row by TIPO_TRASPORTO and sends its
 * MESSAGGIO through the chosen antenna.
 */
using System;

namespace GiornaleBordoWinServ
{
    /// <summary>
    /// Una riga di FLUSSI_OUT, come la compone GestoreMessaggi.
    /// </summary>
    public class FlussiOut
    {
        public int ID_INVIO { get; set; }
        public string IR { get; set; }
        public DateTime? DATA_RICHIESTA { get; set; }
        public DateTime? DATA_CHIUSURA { get; set; }
        /// <summary>
        /// Unlike the other dates, this one is not nullable: InviaFlussi sets it to DateTime.Now
        /// when it hands the row to an antenna.
        /// </summary>
        public DateTime DATA_INVIO { get; set; }
        public DateTime? DATA_GPS { get; set; }
        public TipoMessaggio TIPO_MSG { get; set; }
        /// <summary>
        /// Only the two defined values are routed; a row with any other value is skipped.
        /// </summary>
        public TipoTrasporto TIPO_TRASPORTO { get; set; }
        public ModalitaInvio MOD_INVIO { get; set; }
        public int NUMERO_TENTATIVI_INVIO { get; set; }
        public int NUMERO_TENTATIVI_CHIUSURA { get; set; }
        public string MESSAGGIO { get; set; }
        public int CONFERMA_INVIO { get; set; }
        public int CHIUSURA_INVIO { get; set; }
        public string MSG_CHIUSURA_INVIO { get; set; }
        public string MSG_CONFERMA_INVIO { get; set; }
    }
}
