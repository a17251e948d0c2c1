/*
 * Lets the user pick a start and end date and then either browse or print the declarations sent in
 * that range. The constructor presets both pickers to the date of App.GB.gpsLocalTime, resets
 * App.GB.consultazioneTonnoRosso to "0" and hides the progress banner. Search and print both run
 * validaDate first. They then query the range with the end date moved one day later, and stop with
 * a message when no rows come back. Search then opens the single-day or multi-day list from the
 * day count, while print builds a PDF for ranges of up to 10 days.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.pdf;
using elneTo.Resources;
using elneTo.Views;

namespace elneTo.components
{
    /// <summary>
    /// Interaction logic for UserControlConsultazione.xaml
    /// </summary>
    public partial class UserControlConsultazione : UserControl
    {
        public UserControlConsultazione()
        {
            InitializeComponent();

            // Both pickers start on the same day, so a search made without changes covers just
            // that day.
            datePicker1.Text = App.GB.gpsLocalTime.ToString("dd/MM/yyyy", new CultureInfo("it-IT"));
            datePicker2.Text = App.GB.gpsLocalTime.ToString("dd/MM/yyyy", new CultureInfo("it-IT"));

            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            Webpart.SetupPagina(true, false, false, false, false, false, "", "Consultazione dichiarazioni inviate", "", "");
            App.GB.consultazioneTonnoRosso = "0";
            alertBorder.Visibility = Visibility.Hidden;
        }

        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
            }
            else if (message == "Indietro")
            {
                Indietro();
            }
            else if (message == "Aux")
            {
            }
            else if (message == "Unload")
            {
                if (App.GB.paginaPadre != null)
                    ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }
        /// <summary>
        /// Validates the dates, checks that the range holds data, saves the chosen dates in App.GB,
        /// then navigates to a list view.
        /// </summary>
        private void buttonCerca_Click(object sender, RoutedEventArgs e)
        {
            String validazionedate;
            validazionedate = validaDate();
            if (validazionedate == "")
            {
                var cons = new DL_CONSULTAZIONE();
                // The query gets the day after the chosen end date as its upper bound, e.g. an end
                // of 10/03 is sent as 11/03.
                var ds = cons.selectListaDich((datePicker1.SelectedDate.Value).ToString("dd/MM/yyyy", new CultureInfo("it-IT")),
                    (datePicker2.SelectedDate.Value).AddDays(1).ToString("dd/MM/yyyy", new CultureInfo("it-IT")));
                // This query only decides whether there is anything to show; its rows are not used
                // here.
                if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                    MessageBoxEx.Show("Non è presente nessuna dichiarazione per il periodo selezionato, riprovare la ricerca.", "Consultazione", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                else
                {
                    // The saved bounds are the dates as chosen, without the extra day added for
                    // the query.
                    App.GB.dataConsultazione1 = (datePicker1.SelectedDate.Value).ToString("dd/MM/yyyy", new CultureInfo("it-IT"));
                    App.GB.dataConsultazione2 = (datePicker2.SelectedDate.Value).ToString("dd/MM/yyyy", new CultureInfo("it-IT"));
                    DateTime DataInizio = (datePicker1.SelectedDate.Value);
                    DateTime DataFine = (datePicker2.SelectedDate.Value).AddDays(1);
                    // Duration is measured up to the day after the end date, the same span the
                    // query used.
                    int Duration = Utility_di_validazione.calcolaGiorniIntervallo(DataInizio, DataFine);
                    // Exactly 1 opens the single-day list and also stores that day in
                    // dataConsultazione; 2 to 10 opens the per-day list; any other value,
                    // including 0, is refused with the 10-day message.
                    if (Duration == 1)
                    {
                        App.GB.dataConsultazione = (datePicker1.SelectedDate.Value).ToString("dd/MM/yyyy", new CultureInfo("it-IT"));
                        ViewState.getInstance().getViewState_STATIC(path.LISTACONSULTAZIONE, "GDB", "vs=", App.GB.pagina);
                    }
                    else if ((Duration > 1) && (Duration <= 10))
                    {
                        ViewState.getInstance().getViewState_STATIC(path.LISTACONSULTAZIONEGIORNI, "GDB", "vs=", App.GB.pagina);
                    }
                    else
                    {
                        MessageBoxEx.Show("Selezionare un periodo non superiore a 10 giorni.", "Consultazione", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    }
                }
            }
            else
            {
                MessageBoxEx.Show(validazionedate, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Runs the same validation and emptiness check as the search, then generates the PDF for
        /// the range.
        /// </summary>
        private void buttonStampa_Click(object sender, RoutedEventArgs e)
        {
            String validazionedate;
            String comunePdf;

            validazionedate = validaDate();
            if (validazionedate == "")
            {
                var cons = new DL_CONSULTAZIONE();
                var ds = cons.selectListaDich((datePicker1.SelectedDate.Value).ToString("dd/MM/yyyy", new CultureInfo("it-IT")),
                    (datePicker2.SelectedDate.Value).AddDays(1).ToString("dd/MM/yyyy", new CultureInfo("it-IT")));
                if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                    MessageBoxEx.Show("Non è presente nessuna dichiarazione per il periodo selezionato.", "Consultazione", MessageBoxButton.OK, MessageBoxImage.Asterisk, TextAlignment.Center, "", "", "");
                else
                {
                    /// CALCOLO IL DURATION 
                    DateTime DataInizio = (datePicker1.SelectedDate.Value);
                    DateTime DataFine = (datePicker2.SelectedDate.Value).AddDays(1);
                    int Duration = Utility_di_validazione.calcolaGiorniIntervallo(DataInizio, DataFine);

                    // Unlike the search, every count from 1 to 10 is handled the same way here, so
                    // one day and several days both print.
                    if ((Duration > 0) && (Duration <= 10))
                    {
                        // The banner is made visible just before generatePdf runs and hidden right
                        // after it returns.
                        alertBorder.Visibility = Visibility.Visible;
                        // The PDF gets App.GB.ir and App.GB.cf plus the same bounds as the query,
                        // again with the end moved one day later.
                        UtilityPdf pdf = new UtilityPdf(App.GB.ir, App.GB.cf, (datePicker1.SelectedDate.Value).ToString("dd/MM/yyyy", new CultureInfo("it-IT")),
                            (datePicker2.SelectedDate.Value).AddDays(1).ToString("dd/MM/yyyy", new CultureInfo("it-IT")));
                        comunePdf = pdf.generatePdf();

                        alertBorder.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        MessageBoxEx.Show("Selezionare un periodo non superiore a 10 giorni.", "Consultazione", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    }
                }
            }
            else
            {
                MessageBoxEx.Show(validazionedate, "Consultazione", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }


        /// <summary>
        /// Back leaves this search form for the consultations view at path.CONSULTAZIONI.
        /// </summary>
        public void Indietro()
        {
            ViewState.getInstance().getViewState_STATIC(path.CONSULTAZIONI, "GDB", "vs=", App.GB.pagina);
        }
        /// <summary>
        /// Returns an empty string when both dates pass, otherwise the first error message found,
        /// so callers test for "" rather than null.
        /// </summary>
        private String validaDate()
        {
            var retVal = "";
            String dt1;
            String dt2;
            String validazioneData;

            // Checks run in order: both dates chosen, each in a valid format, neither later than
            // the system time, then the interval rule; the first failure ends the check.
            if (datePicker1.SelectedDate.HasValue && datePicker2.SelectedDate.HasValue)
            {
                // The dates become dd/MM/yyyy text before any check, so only the day is compared,
                // never a time of day.
                dt1 = datePicker1.SelectedDate.Value.ToString("dd/MM/yyyy", new CultureInfo("it-IT"));
                dt2 = datePicker2.SelectedDate.Value.ToString("dd/MM/yyyy", new CultureInfo("it-IT"));
                if (!Utility_di_validazione.DataValidaFormato(dt1))
                {
                    return "Inserire una Data Inizio valida";
                }

                if (!Utility_di_validazione.DataValidaFormato(dt2))
                {
                    return "Inserire una Data Fine valida";
                }

                validazioneData = Utility_di_validazione.isMaggiore1hDataOdierna(dt1);
                if (validazioneData != "")
                    return "Inserire una Data Inizio minore di quella di sistema: " + App.GB.gpsLocalTime.ToString("dd/MM/yyyy HH:mm");

                validazioneData = Utility_di_validazione.isMaggiore1hDataOdierna(dt2);
                if (validazioneData != "")
                    return "Inserire una Data Fine minore di quella di sistema: " + App.GB.gpsLocalTime.ToString("dd/MM/yyyy HH:mm");

                // Whatever isIntervalloDate returns becomes the result, so its empty string means
                // the pair is valid.
                retVal = Utility_di_validazione.isIntervalloDate(dt1, dt2);
            }

            else
            {
                retVal = "Assicurarsi di aver selezionato sia la Data di Inizio che la Data di Fine Periodo";
            }
            return retVal;
        }
    }
}
