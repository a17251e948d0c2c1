/*
 * Lets the user pick the vessel master by tax code. The typed code is normalised, validated and
 * stored in App.GB.cf and the registry, then looked up in MV2J_COM through the com data-layer
 * object. If a row exists, its fields are copied into the App.GB.*Comandante globals and the flow
 * goes to operations. Otherwise those globals are cleared and the master registry page opens. The
 * edit button opens that page after loading whatever row exists. Loading the control shows the
 * current master, and Continua and Indietro arrive through MessageHandler, attached to the main
 * page's message event in the constructor.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using elneTo.Views;

namespace elneTo.components
{
    /// <summary>
    /// Scelta del Comandante per codice fiscale (MV2J_COM). Un comandante già registrato diventa
    /// quello in uso (App.GB.cf, salvato nel registro) e si passa alle operazioni; uno nuovo, o la
    /// modifica dei dati, apre l'anagrafica (NUOVOCOMANDANTE), che legge i campi App.GB.*Comandante.
    /// </summary>
    public partial class UserControlComandante : UserControl
    {
        private DL_MV2J_COM com = new DL_MV2J_COM();
        private string titolo = "Comandante";

        public UserControlComandante()
        {
            InitializeComponent();
            // Stores the view state current at construction as the back target.
            App.GB.BackViewState = App.GB.ViewState;
            App.GB.modoDiUscita = App.GlobalData.modiDiUscita.esciMaChiedi;
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            // Indietro solo quando un comandante è già configurato.
            Webpart.SetupPagina(!Utility_di_validazione.isEmpty(App.GB.cf), false, false, true, false, false, "", titolo, "", "");
        }

        public void MessageHandler(string message)
        {
            if (message == "Continua") Conferma();
            else if (message == "Indietro") Indietro();
            else if (message == "Aux") return;
            else if (message == "Unload")
            {
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            tbCF.Text = App.GB.cf;
            cbStraniero.IsChecked = App.GB.comandanteStraniero;
            // The lookup runs only for a non-empty saved code. A saved code with no matching row
            // also shows "nessuno" and leaves the App.GB master fields as they were.
            if (!Utility_di_validazione.isEmpty(App.GB.cf) && caricaComandante(App.GB.cf))
                lblComandante.Content = App.GB.nomeComandante + " " + App.GB.cognomeComandante;
            else
                lblComandante.Content = "nessuno";
        }

        /// <summary>
        /// Copia in App.GB i dati del comandante con questo codice fiscale; false se non esiste.
        /// </summary>
        private bool caricaComandante(string cf)
        {
            DataSet ds = com.select(cf);
            // Only the first row is read. With no table or no rows, App.GB is left untouched and
            // the method returns false.
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return false;
            DataRow row = ds.Tables[0].Rows[0];
            App.GB.nomeComandante = row["NOME"].ToString();
            App.GB.cognomeComandante = row["COGNOME"].ToString();
            App.GB.indirizzoComandante = row["INDIRIZZO"].ToString();
            App.GB.comuneComandante = row["COMUNE"].ToString();
            App.GB.capComandante = row["CAP"].ToString();
            App.GB.statoComandante = row["STATO"].ToString();
            App.GB.numeroComandante = row["NUM"].ToString();
            return true;
        }

        private string controlloCF(string cf)
        {
            // Returns an error text, or "" when the code passes. A missing code is rejected first.
            // The 16-character length check applies only when the foreign checkbox is not ticked.
            // The 16-character maximum applies to every code, so a foreign code of 10 characters
            // is held only to the maximum.
            if (Utility_di_validazione.isEmpty(cf)) return "Inserire il codice fiscale del Comandante.";
            if (cbStraniero.IsChecked != true && !Utility_di_validazione.LunghezzaTestoOK(cf, 16)) return "Il codice fiscale deve essere di 16 caratteri.";
            if (!Utility_di_validazione.LunghezzaTestoMax(cf, 16)) return "Il codice fiscale non può essere composto da più di 16 caratteri.";
            return "";
        }

        /// <summary>
        /// Rende il codice fiscale inserito quello in uso e lo salva nel registro.
        /// </summary>
        private bool impostaComandante()
        {
            // The code is trimmed and upper-cased before validation, so " abc " is checked and
            // stored as "ABC".
            string cf = tbCF.Text.Trim().ToUpper();
            string msg = controlloCF(cf);
            if (!Utility_di_validazione.isEmpty(msg))
            {
                MessageBoxEx.Show(msg, titolo, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            // The code and foreign flag become current only after validation passes, and they go
            // to the registry at once, before any lookup. So a new, unregistered code is already
            // saved when the registry page opens.
            App.GB.cf = cf;
            App.GB.comandanteStraniero = cbStraniero.IsChecked == true;
            LocalData.SaveRegistry();
            return true;
        }

        private void Conferma()
        {
            if (!impostaComandante()) return;
            // Reloading from MV2J_COM for the code just set decides the destination. On success,
            // the main view's header is rebuilt from the vessel data and the master's surname
            // before leaving.
            if (caricaComandante(App.GB.cf))
            {
                ((MainView)App.GB.pagina).txtDatiNave.Text = App.GB.ir + "\n" + App.GB.nomeNave + "\n" + App.GB.targa + "\n(" + App.GB.cognomeComandante + ")";
                ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
            }
            else
            {
                // Comandante non ancora registrato: l'anagrafica parte vuota.
                App.GB.nomeComandante = "";
                App.GB.cognomeComandante = "";
                App.GB.indirizzoComandante = "";
                App.GB.comuneComandante = "";
                App.GB.capComandante = "";
                App.GB.statoComandante = "";
                App.GB.numeroComandante = "";
                // NUOVOCOMANDANTE reads these cleared fields, so it opens blank for the new code.
                ViewState.getInstance().getViewState_STATIC(path.NUOVOCOMANDANTE, "GDB", "vs=", App.GB.pagina);
            }
        }

        private void buttonModifica_Click(object sender, RoutedEventArgs e)
        {
            if (!impostaComandante()) return;
            // The result is ignored, so the registry page opens either way. When no row exists,
            // the App.GB master fields are not cleared here.
            caricaComandante(App.GB.cf);
            ViewState.getInstance().getViewState_STATIC(path.NUOVOCOMANDANTE, "GDB", "vs=", App.GB.pagina);
        }

        private void Indietro()
        {
            // Back goes to operations. It is offered only when a master was already set at
            // construction.
            ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
        }
    }
}
