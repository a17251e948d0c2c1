/*
 * Collects three numeric values for the set of gillnets deployed (number of sets, depth, immersion
 * time), validates them and inserts them against App.GB.ir and App.GB.progressivoPescata. The
 * constructor subscribes MessageHandler to the main view's command messages, and a "Continua"
 * message runs Conferma. Conferma validates with message boxes, inserts through the data layer and
 * then navigates to the LISTAPESCATEGESGERTONNOROSSO view. Every text change reruns the same
 * validation silently, so the main view's Continua button is enabled only while all three fields
 * pass. Typed input in the three boxes is filtered to digits before it reaches them.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using log4net;
using elneTo.core;
using elneTo.dataLayer;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlInfoGilTonnoRosso.xaml
    /// </summary>
    public partial class UserControlInfoGilTonnoRosso : UserControl
    {
        public UserControlInfoGilTonnoRosso()
        {
            InitializeComponent();
            ((elneTo.Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            core.Webpart.SetupPagina(false, false, false, true, false, false, "", "Informazioni reti da imbrocco", "", "");
        }
        /// <summary>
        /// Only "Continua" does work here and "Unload" detaches the handler; "Indietro" and "Aux"
        /// return without action, and any other message is ignored.
        /// </summary>
        public void MessageHandler(String message)
        {
            if (message.Equals("Continua"))
            {
                Conferma();
            }
            if (message.Equals("Indietro"))
            {
                return;
            }
            if (message.Equals("Aux"))
            {
                return;
            }
            if (message.Equals("Unload"))
            {
                // If paginaPadre is null at unload time, the handler stays attached.
                if (App.GB.paginaPadre != null)
                    ((elneTo.Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void Conferma()
        {
            DL_MV2JFGEA_GIL datalayer = new DL_MV2JFGEA_GIL();
            // Validation with message boxes shows the first failing field's message; on failure
            // nothing is inserted and the page does not change.
            if (valida(false))
            {
                try
                {
                    // The arguments go in the order FL_GIL, FD_GIL, ST_GIL, which is not the order
                    // valida checks them in; the texts are passed as typed once valida has
                    // accepted them.
                    datalayer.insert(App.GB.ir, App.GB.progressivoPescata, FL_GIL.Text, FD_GIL.Text, ST_GIL.Text);
                }
                catch (Exception ex)
                {
                    // If the insert fails, this shows the message. The navigation below is then
                    // skipped, so the user stays on the screen.
                    MessageBoxEx.Show("Errore durante l'inserimento delle informazioni per la rete da imbrocco. Impossibile proseguire.\n\nErr.:" + ex.ToString(), "Informazioni reti da imbrocco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    return;
                }
                // This line is reached only after the insert succeeds.
                elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.LISTAPESCATEGESGERTONNOROSSO, "GDB", "vs=", App.GB.pagina);
            }
        }

        /// <summary>
        /// Checks depth (FD_GIL), then number of sets (FL_GIL), then immersion time (ST_GIL),
        /// returning false at the first failure; each must be non-empty and pass
        /// ValoreNumericoPositivo. Continua is disabled first and re-enabled only at the end, so
        /// any failing field leaves it off. When muto is true no message box is shown, which is how
        /// the TextChanged handlers call it.
        /// </summary>
        private bool valida(Boolean muto)
        {
            ((Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            if (!dataLayer.businessLayer.Utility_di_validazione.isEmpty(FD_GIL.Text))
            {
                if (!dataLayer.businessLayer.Utility_di_validazione.ValoreNumericoPositivo(FD_GIL.Text))
                {
                    if (!muto) MessageBoxEx.Show("Attenzione: la profondità dell'insieme di reti calato è un campo numerico.", "Informazioni reti da imbrocco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    return false;
                }
                else if (!dataLayer.businessLayer.Utility_di_validazione.LunghezzaTestoMax(FD_GIL.Text, 3))
                {
                    // Depth uses a LunghezzaTestoMax limit of 3, matching this message: "120"
                    // passes, "1200" stops here.
                    if (!muto) MessageBoxEx.Show("Attenzione: la profondità dell'insieme di reti calato può avere al massimo tre cifre.", "Informazioni reti da imbrocco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    return false;
                }
            }
            else
            {
                if (!muto) MessageBoxEx.Show("La profondità dell'insieme di reti calato è un campo obbligatorio.", "Informazioni reti da imbrocco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }
            // The number of sets has no length limit, unlike the other two fields.
            if (!dataLayer.businessLayer.Utility_di_validazione.isEmpty(FL_GIL.Text))
            {
                if (!dataLayer.businessLayer.Utility_di_validazione.ValoreNumericoPositivo(FL_GIL.Text))
                {
                    if (!muto) MessageBoxEx.Show("Attenzione: il numero di insiemi di reti calato è un campo numerico.", "Informazioni reti da imbrocco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    return false;
                }
            }
            else
            {
                if (!muto) MessageBoxEx.Show("Il numero di insiemi di reti calato è un campo obbligatorio.", "Informazioni reti da imbrocco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }
            if (!dataLayer.businessLayer.Utility_di_validazione.isEmpty(ST_GIL.Text))
            {
                if (!dataLayer.businessLayer.Utility_di_validazione.ValoreNumericoPositivo(ST_GIL.Text))
                {
                    if (!muto) MessageBoxEx.Show("Attenzione: il tempo di immersione dell' insieme di reti calato è un campo numerico.", "Informazioni reti da imbrocco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    return false;
                }
                else if (!dataLayer.businessLayer.Utility_di_validazione.LunghezzaTestoMax(ST_GIL.Text, 2))
                {
                    // Immersion time uses a LunghezzaTestoMax limit of 2, matching this message:
                    // "45" passes, "120" stops here.
                    if (!muto) MessageBoxEx.Show("Attenzione: il tempo di immersione può avere al massimo due cifre.", "Informazioni reti da imbrocco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    return false;
                }
            }
            else
            {
                if (!muto) MessageBoxEx.Show("Il tempo di immersione dell' insieme di reti calato è un campo obbligatorio.", "Informazioni reti da imbrocco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }
            ((Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            return true;
        }

        /// <summary>
        /// Each TextChanged handler reruns the silent validation only to keep the Continua button
        /// in step with the current text.
        /// </summary>
        private void FL_GIL_TextChanged(object sender, TextChangedEventArgs e)
        {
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
            // Setting Handled to true cancels the typed text, so a composition with any character
            // outside 0-9, such as "a" or "-", is rejected, while "7" goes through.
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }

        private void FD_GIL_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }

        private void ST_GIL_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }

    }
}
