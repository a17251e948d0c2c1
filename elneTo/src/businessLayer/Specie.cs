/*
 * A string-only record holding a code, several names, two flags and an end-of-validity date. Each
 * property reads or writes its own field with no conversion.
 */
namespace elneTo.businessLayer
{
    public class Specie
    {

        /// <summary>
        /// Only the field is named code; the public property is Code.
        /// </summary>
        private string code;
        private string nameScient;
        private string nameIngl;
        private string name;
        private string flag_prevista;
        private string flag_imballaggio;
        private string dataFineValidita;


        public string Code
        {
          get { return code; }
          set { code = value; }
        }

        public string NameScient
        {
            get { return nameScient; }
            set { nameScient = value; }
        }

        public string NameIngl {
            get { return nameIngl; }
            set { nameIngl = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Both flags are strings, so callers test them by text value, not as booleans.
        /// </summary>
        public string Flag_prevista
        {
            get { return flag_prevista; }
            set { flag_prevista = value; }
        }

        public string Flag_imballaggio
        {
            get { return flag_imballaggio; }
            set { flag_imballaggio = value; }
        }

        /// <summary>
        /// This class does not override ToString, so displaying an instance directly shows the
        /// fully qualified type name and not the species.
        /// </summary>
        public string DataFineValidita
        {
          get { return dataFineValidita; }
          set { dataFineValidita = value; }
        }
    }
}
