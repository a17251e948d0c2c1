/*
 * A string-only record that ties a stato, specie and presentazione to a conversion factor. Each
 * property simply reads or writes its own field.
 */
namespace elneTo.businessLayer
{
    public class Fattore
    {

        private string stato;
        private string specie;
        private string presentazione;
        private string fattore_conversione;


        public string Stato
        {
          get { return stato; }
          set { stato = value; }
        }

        public string Specie
        {
            get { return specie; }
            set { specie = value; }
        }

        public string Presentazione
        {
            get { return presentazione; }
            set { presentazione = value; }
        }

        /// <summary>
        /// The factor is kept as text, so any arithmetic needs a parse, and the result depends on
        /// the decimal separator in the stored string.
        /// </summary>
        public string Fattore_conversione
        {
            get { return fattore_conversione; }
            set { fattore_conversione = value; }
        }
    }
}
