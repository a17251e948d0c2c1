/*
 * Holds one message as plain strings: an id, the message date, the received date, a title, a body
 * and a read marker. Each property only reads or writes its backing field, with no parsing,
 * validation or conversion, so the dates and the read marker keep whatever text callers assign.
 */
namespace elneTo.dataLayer
{
    class Sms
    {
        private string id_messaggio;

        public string Id_messaggio
        {
            get { return id_messaggio; }
            set { id_messaggio = value; }
        }
        private string data_messaggio;

        public string Data_messaggio
        {
            get { return data_messaggio; }
            set { data_messaggio = value; }
        }
        private string data_ricevuto;

        public string Data_ricevuto
        {
            get { return data_ricevuto; }
            set { data_ricevuto = value; }
        }
        private string titolo;

        public string Titolo
        {
            get { return titolo; }
            set { titolo = value; }
        }
        private string corpo;

        public string Corpo
        {
            get { return corpo; }
            set { corpo = value; }
        }
        private string letto;

        public string Letto
        {
            get { return letto; }
            set { letto = value; }
        }
    }
}
