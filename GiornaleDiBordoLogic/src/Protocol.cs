/*
 * Turns the payloads of sync, position and center messages into typed fields by decoding them as
 * UTF-8 and splitting on '/'. Each FromResponse fills its object's properties in place. Timestamps
 * are read from fixed two-digit positions and built into a DateTime with the year offset by 2000.
 */
using System;
using System.Data;
using System.Text;

namespace GiornaleBordoWinServ 
{
    public class ResponseToSyncMessage
    {
        public string codice { get; set; }
        public DateTime DataOra { get; set; }
        public string ReturnCode { get; set; }
        public string ReturnCodeMINIC { get; set; }
        public string CreditoResiduo { get; set; }
        
        /// <summary>
        /// Field 0 is the code, field 1 the timestamp and fields 2 to 4 the return codes and
        /// credit. Too few fields throw out of this method, since only the timestamp is guarded.
        /// </summary>
        public void FromResponse (byte[] Resp)
        {
            string[] splitString = System.Text.Encoding.UTF8.GetString(Resp).Split('/');
            this.codice = splitString[0];
            try
            {
                // Positions 0-1 are hour, 2-3 minute, 4-5 second, 7-8 day, 9-10 month and 11-12
                // the year; index 6 is skipped. Any parse or range error leaves the default
                // DateTime.
                this.DataOra = new DateTime(2000 + Convert.ToInt32(splitString[1].Substring(11, 2)), Convert.ToInt32(splitString[1].Substring(9, 2)), Convert.ToInt32(splitString[1].Substring(7, 2)),
                                                    Convert.ToInt32(splitString[1].Substring(0, 2)), Convert.ToInt32(splitString[1].Substring(2, 2)), Convert.ToInt32(splitString[1].Substring(4, 2)));
            }
            catch
            {
                this.DataOra = new DateTime();
            }
            this.ReturnCode = splitString[2];
            this.ReturnCodeMINIC = splitString[3];
            this.CreditoResiduo = splitString[4];
        }
    }

    public class ResponseToPosDataMessage
    {
        public string codice { get; set; }
        public DateTime DataOra { get; set; }
        public string Valid { get; set; }
        public string latitudine { get; set; }
        public string tipoLatitudine { get; set; }
        public string longitudine { get; set; }
        public string tipoLongitudine { get; set; }
        public string velocita { get; set; }
        public string gradiRotta { get; set; }
        
        public void FromResponse (byte[] Resp)
        {
            string[] splitString = System.Text.Encoding.UTF8.GetString(Resp).Split('/');

            this.codice = splitString[0];
            try
            {
                // Unlike the sync response, the day starts at position 6 and the year at 10, and a
                // failure stores DateTime.MinValue. Fields 2 to 8 are copied as strings without
                // conversion.
                this.DataOra = new DateTime(2000 + Convert.ToInt32(splitString[1].Substring(10, 2)), Convert.ToInt32(splitString[1].Substring(8, 2)), Convert.ToInt32(splitString[1].Substring(6, 2)),
                                                    Convert.ToInt32(splitString[1].Substring(0, 2)), Convert.ToInt32(splitString[1].Substring(2, 2)), Convert.ToInt32(splitString[1].Substring(4, 2)));
            }
            catch
            {
                this.DataOra = DateTime.MinValue ;
            }   
            this.Valid = splitString[2];
            this.latitudine = splitString[3];
            this.tipoLatitudine = splitString[4];
            this.longitudine = splitString[5];
            this.tipoLongitudine = splitString[6];
            this.velocita = splitString[7];
            this.gradiRotta = splitString[8];
        }
    }

    public class MessageFromCenter
    {
        public string codice { get; set; }
        public string NumRifLes { get; set; }
        public string PlusChar { get; set; }
        public DateTime DataOra { get; set; }
        public string NumRif { get; set; }
        public string ReturnCode { get; set; }
        
        public void FromResponse(byte[] Resp)
        {
            string[] splitString = System.Text.Encoding.UTF8.GetString(Resp).Split('/');
            // Runs outside the try, so a first field shorter than 2 characters throws to the
            // caller.
            this.codice = splitString[0].Substring(0, 2);
            this.NumRifLes = splitString[0].Substring(2);
            // An error here is logged rather than thrown, and the properties after the failing one
            // keep their previous values.
            try
            {
                this.PlusChar = splitString[1];
                this.DataOra = new DateTime(2000 + Convert.ToInt32(splitString[2].Substring(10, 2)), Convert.ToInt32(splitString[2].Substring(8, 2)), Convert.ToInt32(splitString[2].Substring(6, 2)),
                                                    Convert.ToInt32(splitString[2].Substring(0, 2)), Convert.ToInt32(splitString[2].Substring(2, 2)), Convert.ToInt32(splitString[2].Substring(4, 2)));
                this.NumRif = splitString[3];
                this.ReturnCode = splitString[4];
            }
            catch (Exception e )
            {
                GlobalRoutines.WriteEventErrorMessage("Errore in parser BT" + e.Message);
            }
        }
    }
}
