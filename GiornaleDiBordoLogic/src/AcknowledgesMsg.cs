/*
 * Decodes acknowledgement payloads as UTF-8 and splits them at fixed character positions: a local
 * one into a two-character code and a reference, and a remote one into code, number and reference.
 */
namespace GiornaleBordoWinServ
{
    public class LocalAcknowledge
    {
        public string codice { get; set; }
        public string NumRif { get; set; }

        public void FromResponse(byte[] Resp)
        {
            string value = System.Text.Encoding.UTF8.GetString(Resp);                        
            codice = value.Substring(0, 2);
            NumRif = value.Substring(2);
        }
    }

public class RemoteAcknowledge
    {
        public string codice { get; set; }
        public string NumImmarsat { get; set; }
        public string NumRif { get; set; }
        
        public void FromResponse(byte[] Resp)
        {
            string value = System.Text.Encoding.UTF8.GetString(Resp);
            codice = value.Substring(0, 2);
            NumImmarsat = value.Substring(2, 6);
            // Characters 9 to 14 are read and index 8 is not stored; a payload shorter than 15
            // characters makes Substring throw.
            NumRif = value.Substring(9,6);
        }
    }
}
