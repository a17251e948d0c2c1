/*
 * A string-only record with ten properties, each a direct get/set over its own field with no
 * validation. Numeric-looking values such as Gt, Lft and NumeroInstallazione are kept as text, so
 * any ordering or arithmetic needs an explicit parse. ToString returns the Ir value, so any list
 * that displays the object through ToString shows Ir.
 */
namespace elneTo.businessLayer
{
    public class Imbarcazione
    {
        private string ir;
        private string na;
        private string xr;
        private string rc;
        private string partita;
        private string imo; 
        /// <summary>
        /// Gt and Lft are strings, so comparing them orders them as text: for example "9" sorts
        /// after "10".
        /// </summary>
        private string gt;
        private string lft; 
        private string iccat; 
        private string numeroInstallazione;


        public string Ir
        {
          get { return ir; }
          set { ir = value; }
        }

        public string Na
        {
            get { return na; }
            set { na = value; }
        }

        public string Xr
        {
            get { return xr; }
            set { xr = value; }
        }

        public string Rc
        {
            get { return rc; }
            set { rc = value; }
        }

        public string Partita
        {
            get { return partita; }
            set { partita = value; }
        }

        public string Imo
        {
            get { return imo; }
            set { imo = value; }
        }

        public string Gt
        {
            get { return gt; }
            set { gt = value; }
        }

        public string Lft
        {
            get { return lft; }
            set { lft = value; }
        }

        public string Iccat
        {
            get { return iccat; }
            set { iccat = value; }
        }


        public string NumeroInstallazione
        {
            get { return numeroInstallazione; }
            set { numeroInstallazione = value; }
        }
        /// <summary>
        /// This returns null when Ir was never set, so such an item would show as blank.
        /// </summary>
        public override string ToString()
        {
            return ir;
        }
   }
}
