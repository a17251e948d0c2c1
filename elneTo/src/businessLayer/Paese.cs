/*
 * A string-only code/name pair. Both properties are direct accessors over their own fields.
 */
namespace elneTo.businessLayer
{   
    public class Paese
    {

        private string codice;
        private string nome;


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

    }
}
