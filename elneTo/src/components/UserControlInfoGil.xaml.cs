/*
 * Collects three whole-number values for a net set, described by the page's messages as depth,
 * number of net sets and immersion time. The TextChanged handlers run valida silently, which keeps
 * the host's Continua button enabled only while all three values pass. Continua, delivered through
 * MessageHandler, runs valida with messages and then inserts FL_GIL, FD_GIL and ST_GIL with
 * App.GB.ir and App.GB.progressivoPescata. After a successful insert it navigates to one of two
 * catch lists, chosen by App.GB.tonnoRosso.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using elneTo.dataLayer;
using elneTo.Resources;
using elneTo.core;
using log4net;
using System.Text.RegularExpressions;
using elneTo.businessLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Views;

namespace elneTo.components
{
    /// <summary>
    /// Interaction logic for UserControlInfoGIL.xaml
    /// </summary>
    public partial class UserControlInfoGil
    {
        public UserControlInfoGil()
        {
            // Subscribes to the main page's command messages so that Continua reaches Conferma.
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;

            core.Webpart.SetupPagina(false, false, false, true, false, false, "", "Informazioni reti da imbrocco", "", "");
        }

        /// <summary>
        /// Only Continua acts; Indietro and Aux are ignored. Unload detaches the handler from the
        /// parent page when one is set.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
                Conferma();
            }
            else if (message == "Indietro")
            {
                return;
            }
            else if (message == "Aux")
            {
                return;
            }
            else if (message == "Unload")
            {
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The insert error is shown and the user stays on the screen.
        /// </summary>
        private void Conferma()
        {
            DL_MV2JFGEA_GIL dl_mv2jfgea_gil_obj = new DL_MV2JFGEA_GIL();
            // Validation runs with messages shown; on failure nothing is inserted and the screen
            // stays open.
            if (this.valida(false))
            {
                try
                {
                    // Values are passed as the typed text, in the order FL_GIL, FD_GIL, ST_GIL.
                    dl_mv2jfgea_gil_obj.insert(App.GB.ir, App.GB.progressivoPescata, this.FL_GIL.Text, this.FD_GIL.Text, this.ST_GIL.Text);
                }
                catch (Exception ex)
                {
                    MessageBoxEx.Show("Errore durante l'inserimento delle informazioni per la rete da imbrocco. Impossibile proseguire.\n\nErr.:"+ex.ToString(),"Informazioni reti da imbrocco",MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                    return;
                }
                // Only the exact string "1" selects the LISTAPESCATEGESGERTONNOROSSO list; any
                // other value goes to LISTAPESCATEGESGER.
                if (App.GB.tonnoRosso.Equals("1")) {
                    core.ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATEGESGERTONNOROSSO, "GDB", "vs=", App.GB.pagina);
                }
                else {
                    core.ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATEGESGER, "GDB", "vs=", App.GB.pagina);
                }
            }
        }

        /// <summary>
        /// Disables Continua, then checks FD_GIL, FL_GIL and ST_GIL in that order and stops at the
        /// first failure. Continua is enabled again only when all three pass. Each field must be
        /// non-empty and pass ValoreNumericoPositivo. FD_GIL is also limited to three characters
        /// and ST_GIL to two, while FL_GIL has no length limit, so ST_GIL "120" fails on length.
        /// With muto true, no message box appears and no other record of the reason is kept.
        /// </summary>
        private bool valida(Boolean muto)
        {
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            // Profondità insieme reti
            if (!Utility_di_validazione.isEmpty(FD_GIL.Text))
            {
                if (!Utility_di_validazione.ValoreNumericoPositivo(FD_GIL.Text))
                {
                    if (!muto) MessageBoxEx.Show("Attenzione: la profondità dell'insieme di reti calato è un campo numerico.", "Informazioni reti da imbrocco", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                    return false;
                }

                // lunghezza profondità insieme reti <= 3
                if (!Utility_di_validazione.LunghezzaTestoMax(FD_GIL.Text, 3))
                {
                    if (!muto) MessageBoxEx.Show("Attenzione: la profondità dell'insieme di reti calato può avere al massimo tre cifre. ", "Informazioni reti da imbrocco", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                    return false;
                }
            }
            else
            {
                if (!muto) MessageBoxEx.Show("La profondità dell'insieme di reti calato è un campo obbligatorio", "Informazioni reti da imbrocco", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                return false;
            }

            // Numero insieme reti
            if (!Utility_di_validazione.isEmpty(FL_GIL.Text))
            {
                if (!Utility_di_validazione.ValoreNumericoPositivo(FL_GIL.Text))
                {
                    if (!muto) MessageBoxEx.Show("Attenzione: il numero di insiemi di reti calato è un campo numerico", "Informazioni reti da imbrocco", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                    return false;
                }
            }
            else
            {
                if (!muto) MessageBoxEx.Show("Il numero di insiemi di reti calato è un campo obbligatorio", "Informazioni reti da imbrocco", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                return false;
            }

            // Tempo di immersione
            if (!Utility_di_validazione.isEmpty(ST_GIL.Text))
            {
                if (!Utility_di_validazione.ValoreNumericoPositivo(ST_GIL.Text))
                {
                    if (!muto) MessageBoxEx.Show("Attenzione: il tempo di immersione dell' insieme di reti calato è un campo numerico", "Informazioni reti da imbrocco", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                    return false;
                }

                // lunghezza tempo di immersione <= 2
                if (!Utility_di_validazione.LunghezzaTestoMax(ST_GIL.Text, 2))
                {
                    if (!muto) MessageBoxEx.Show("Attenzione: il tempo di immersione può avere al massimo due cifre. ", "Informazioni reti da imbrocco", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                    return false;
                }
            }
            else
            {
                if (!muto) MessageBoxEx.Show("Il tempo di immersione dell' insieme di reti calato è un campo obbligatorio", "Informazioni reti da imbrocco", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                return false;
            }
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            return true;
        }

        //***************************************** CAMPI***************************************************
        private void FL_GIL_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Silent validation on every edit keeps the Continua button in step with the fields.
            valida(true);
        }

        private void FD_GIL_TextChanged(object sender, TextChangedEventArgs e)
        {
            valida(true);
        }

        private void ST_GIL_TextChanged(object sender, TextChangedEventArgs e)
        {
            valida(true);
        }

        private void FL_GIL_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Blocks any typed text containing a non-digit; the length and value limits are left
            // to valida.
            Regex regexObj = new Regex("[^0-9]+");
            e.Handled = regexObj.IsMatch(e.Text);
        }

        private void FD_GIL_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regexObj = new Regex("[^0-9]+");
            e.Handled = regexObj.IsMatch(e.Text);
        }

        private void ST_GIL_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regexObj = new Regex("[^0-9]+");
            e.Handled = regexObj.IsMatch(e.Text);
        }
    }
}
