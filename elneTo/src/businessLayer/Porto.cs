/*
 * A string-only record that links a code and name to a CodicePaese. Every accessor is a direct
 * get/set with no checks.
 */
namespace elneTo.businessLayer
{
    public class Porto
    {
        private string codice;
        private string nome;
        private string codicePaese;
        private string dataFineValidita;


        public string Codice
        {
          get { return codice; }
          set { codice = value; }
        }

        public string Nome
        {
            get { return nome; }
            set { nome = value; }
        }

        public string CodicePaese
        {
            get { return codicePaese; }
            set { codicePaese = value; }
        }

        /// <summary>
        /// The end-of-validity date is held as a string. Filtering by date needs a parse, because
        /// comparing strings is ordinal and not chronological.
        /// </summary>
        public string DataFineValidita
        {
          get { return dataFineValidita; }
          set { dataFineValidita = value; }
        }
    }
}
