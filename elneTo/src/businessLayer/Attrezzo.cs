/*
 * A property bag of string values, one property per backing field. No property validates or
 * converts its value, so flags, sizes and codes stay as raw text and null passes through
 * unchanged. ToString returns the FlagPartner value, so anything that shows the object through
 * ToString displays that value and not Denominazione or Codice.
 */
namespace elneTo.businessLayer
{
    /// <summary>
    /// Because the defaults are all null, any property not assigned by whoever fills the object
    /// reads back as null.
    /// </summary>
    public class Attrezzo
    {

        /// <summary>
        /// Flag-like values such as this one are kept as strings and not as bool, so the stored
        /// text (for example "S" or "N") must be compared as text.
        /// </summary>
        private string flagPartner;
        private string gil;
        private string gesGer;
        private string presLicenza;
        private string flagAbiliITA;
        private string presNumAmi;
        private string presLunghezza;
        private string presMaglie;
        private string denominazioneEN;
        private string denominazione;
        private string categoria;
        private string codice;
        private string flag_num_operazioni_fo;
        private string flag_durata_du;
        private string forma_maglie;
        private string dimensione_ami;
        private string flag_tonno_rosso;
        private string flag_partecipante_jfo;

        /// <summary>
        /// A plain pass-through accessor. Its value also drives ToString below.
        /// </summary>
        public string FlagPartner
        {
            get { return flagPartner; }
            set { flagPartner = value; }
        }

        public string Gil
        {
            get { return gil; }
            set { gil = value; }
        }

        public string GesGer
        {
            get { return gesGer; }
            set { gesGer = value; }
        }


        public string PresLicenza
        {
            get { return presLicenza; }
            set { presLicenza = value; }
        }

        public string FlagAbiliITA
        {
            get { return flagAbiliITA; }
            set { flagAbiliITA = value; }
        }


        public string PresNumAmi
        {
            get { return presNumAmi; }
            set { presNumAmi = value; }
        }


        public string PresLunghezza
        {
            get { return presLunghezza; }
            set { presLunghezza = value; }
        }

        public string PresMaglie
        {
            get { return presMaglie; }
            set { presMaglie = value; }
        }

        public string DenominazioneEN
        {
            get { return denominazioneEN; }
            set { denominazioneEN = value; }
        }

        public string Denominazione
        {
            get { return denominazione; }
            set { denominazione = value; }
        }

        public string Categoria
        {
            get { return categoria; }
            set { categoria = value; }
        }
        public string Codice
        {
            get { return codice; }
            set { codice = value; }
        }

        /// <summary>
        /// The property names mix naming styles (Flag_num_operazioni_fo next to FlagPartner). Any
        /// code that binds to these by name must use the exact spelling.
        /// </summary>
        public string Flag_num_operazioni_fo
        {
            get { return flag_num_operazioni_fo; }
            set { flag_num_operazioni_fo = value; }
        }

        public string Flag_durata_du
        {
            get { return flag_durata_du; }
            set { flag_durata_du = value; }
        }

        /// <summary>
        /// The property name is FormaMaglie but its field is forma_maglie, so a search by one name
        /// will not find the other.
        /// </summary>
        public string FormaMaglie
        {
            get { return forma_maglie; }
            set { forma_maglie = value; }
        }

        public string DimensioneAmi
        {
            get { return dimensione_ami; }
            set { dimensione_ami = value; }
        }

        public string Flag_tonno_rosso
        {
            get { return flag_tonno_rosso; }
            set { flag_tonno_rosso = value; }
        }
        /// <summary>
        /// Like every property here, the setter stores the value as given with no trimming or
        /// length check.
        /// </summary>
        public string Flag_partecipante_jfo
        {
            get { return flag_partecipante_jfo; }
            set { flag_partecipante_jfo = value; }
        }
        /// <summary>
        /// This returns null when FlagPartner was never set, so displays that use ToString show an
        /// empty entry.
        /// </summary>
        public override string ToString()
        {
            return flagPartner;
        }


    }

}
