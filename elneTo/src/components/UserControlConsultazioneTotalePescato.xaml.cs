/*
 * Lets the user pick a start and end date for the total-catch query. The dates are stored as
 * dd/MM/yyyy strings in App.GB.dataConsultazione1/2, and then the result list opens. On load the
 * pickers are filled by parsing those same globals back, so returning from the list restores the
 * previous range. Today's date is used when a stored value is missing or does not parse.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using elneTo.core;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using elneTo.Views;

namespace elneTo.components
{
    /// <summary>
    /// Scelta del periodo per il totale pescato: imposta App.GB.dataConsultazione1/2, che
    /// LISTACONSULTAZIONETOTALEPESCATO legge.
    /// </summary>
    public partial class UserControlConsultazioneTotalePescato : UserControl
    {
        /// <summary>
        /// Italian culture is used both to parse the stored dates and to format new ones, so the
        /// round trip keeps one day/month order.
        /// </summary>
        private CultureInfo it = new CultureInfo("it-IT");

        public UserControlConsultazioneTotalePescato()
        {
            InitializeComponent();
            App.GB.BackViewState = App.GB.ViewState;
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            Webpart.SetupPagina(true, false, false, false, false, false, "", "Consultazione del totale pescato", "", "");
        }

        public void MessageHandler(string message)
        {
            if (message == "Continua") return;
            else if (message == "Indietro") Indietro();
            else if (message == "Aux") return;
            else if (message == "Unload")
            {
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Al ritorno dalla lista si ripropone il periodo già scelto.
            DateTime data;
            if (DateTime.TryParse(App.GB.dataConsultazione1, it, DateTimeStyles.None, out data)) datePicker1.SelectedDate = data;
            else datePicker1.SelectedDate = DateTime.Today;
            if (DateTime.TryParse(App.GB.dataConsultazione2, it, DateTimeStyles.None, out data)) datePicker2.SelectedDate = data;
            else datePicker2.SelectedDate = DateTime.Today;
        }

        private void buttonCerca_Click(object sender, RoutedEventArgs e)
        {
            // An empty date picker is rejected before any formatting.
            if (!datePicker1.SelectedDate.HasValue || !datePicker2.SelectedDate.HasValue)
            {
                MessageBoxEx.Show("Inserire la data di inizio e la data di fine.", "Consultazione", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            string data1 = datePicker1.SelectedDate.Value.ToString("dd/MM/yyyy", it);
            string data2 = datePicker2.SelectedDate.Value.ToString("dd/MM/yyyy", it);
            // The interval check is delegated. A non-empty return is an error text, shown as is,
            // and nothing is stored.
            string msg = Utility_di_validazione.isIntervalloDate(data1, data2);
            if (!Utility_di_validazione.isEmpty(msg))
            {
                MessageBoxEx.Show(msg, "Consultazione", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // The dates are stored only after validation, so a rejected range leaves the previous
            // values for the next load.
            App.GB.dataConsultazione1 = data1;
            App.GB.dataConsultazione2 = data2;
            ViewState.getInstance().getViewState_STATIC(path.LISTACONSULTAZIONETOTALEPESCATO, "GDB", "vs=", App.GB.pagina);
        }

        private void Indietro()
        {
            // Back returns to the consultations menu.
            ViewState.getInstance().getViewState_STATIC(path.CONSULTAZIONI, "GDB", "vs=", App.GB.pagina);
        }
    }
}
