/*
 * A WPF page for one fishing operation, selected by App.GB.progressivoPescata. The constructor
 * subscribes to the main view's message bar, sets up the page header, and shifts the
 * back-navigation state. On load, the control asks the data layer which optional sections apply
 * and collapses the panels that don't. Bar messages go to Conferma or Indietro, which move to
 * other pages through ViewState, and "Unload" removes the subscription.
 */
using elneTo.core;
using elneTo.dataLayer;
using System.Windows;
using System.Windows.Controls;
using static elneTo.Resources.path;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlGestionePescata.xaml
    /// </summary>
    public partial class UserControlGestionePescata : UserControl
    {
        /// <summary>
        /// Data-layer object created in the constructor; UserControl_Loaded uses it for all of its
        /// queries.
        /// </summary>
        private dataLayer.DL_MV2J_FAR far;
        /// <summary>
        /// Set in UserControl_Loaded; this flag and the next one decide whether Indietro allows
        /// leaving.
        /// </summary>
        private bool navePartner = false;
        private bool navePartnerCompilata = false;
        private bool attrezzoGesGer = false;
        private bool attrezzoGil = false;
        /// <summary>
        /// Holds the back state that was current before this page replaced it.
        /// </summary>
        private string backPage = "";

        public UserControlGestionePescata()
        {
            InitializeComponent();

            ((elneTo.Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;

            elneTo.core.Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Operazione di Pesca", "Conferma", "");

            far = new DL_MV2J_FAR();
            // Read before the next line overwrites it, so the previous back state is kept.
            backPage = App.GB.BackViewState.ToString();

            App.GB.BackViewState = App.GB.ViewState;
        }

        /// <summary>
        /// Gestione dei messaggi sulla barra in basso a destra
        /// </summary>
        /// <param name="message"></param>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
                Conferma(); // INVIO PAGINA SUCCESSIVA
            }
            else if (message == "Indietro")
            {
                Indietro(); // INVIO PAGINA PRECEDENTE
            }
            else if (message == "Aux") // PULSANTE AUSILIO
            {
                // The auxiliary button does nothing on this page.
                return;
            }
            else if (message == "Unload") // UNLOAD USER CONTROL
            {
                /// RIMOZIONE LISTENER SULLA VIEW MAIN
                if (App.GB.paginaPadre != null) ((elneTo.Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            lbAttrezzo.Content = App.GB.nomeAttrezzoPescata;

            // Each query uses App.GB.progressivoPescata, so that value must already be set when
            // the control loads.
            navePartner = far.isPescataConNavePartner(App.GB.progressivoPescata);
            navePartnerCompilata = far.isPescataConNavePartnerCompilata(App.GB.progressivoPescata);
            attrezzoGesGer = far.isPescataConAttrezzoGesGer(App.GB.progressivoPescata);
            attrezzoGil = far.isPescataConOggettoGil(App.GB.progressivoPescata);


            if (!navePartner)
                pannelNavePartner.Visibility = Visibility.Collapsed;

            if (!(attrezzoGesGer))
                pannelGES_GER.Visibility = Visibility.Collapsed;

        }

        private void Indietro()
        {
            // If navePartner is true and navePartnerCompilata is false, a warning is shown and the
            // page stays; in any other case it returns to MODIFICAPESCATA.
            if (navePartner && !navePartnerCompilata)
            {
                MessageBoxEx.Show("Le informazioni sulla nave partner non sono state compilate. Compilarle prima di tornare indietro.",
               "Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            else
            {
                ViewState.getInstance().getViewState_STATIC(MODIFICAPESCATA, "GDB", "vs=", App.GB.pagina);
            }

        }

        private void buttonPartner_Click(object sender, RoutedEventArgs e)
        {
            ViewState.getInstance().getViewState_STATIC(LISTAPARTNER, "GDB", "vs=", App.GB.pagina);
        }

        private void buttonGES_GER_Click(object sender, RoutedEventArgs e)
        {
            ViewState.getInstance().getViewState_STATIC(LISTAPESCATEGESGER, "GDB", "vs=", App.GB.pagina);
        }


        /// <summary>
        /// Moves on to the species list with no checks.
        /// </summary>
        private void Conferma()
        {
            ViewState.getInstance().getViewState_STATIC(LISTASPECIEPESCA, "GDB", "vs=", App.GB.pagina);

        }


    }
}
