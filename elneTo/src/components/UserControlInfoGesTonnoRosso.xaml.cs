/*
 * Lets the user enter the time and position of a set, checks them against the trip's other records
 * and stores them as one row. The constructor subscribes MessageHandler to the main page's message
 * event, so the host's Continua and Indietro commands reach Conferma and Indietro. On load, the
 * date, hour and minutes are prefilled one minute after the last recorded catch, and the
 * coordinates are taken from global position values. Neither prefill happens when
 * App.GB.pregressoViaggioAbilitato is set. Each edit re-runs AbilitaConferma, which enables the
 * host's Continua button only while every field is filled. Conferma then runs valida with messages
 * shown and, if it passes, inserts the row and navigates back to the list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using elneTo.dataLayer;
using elneTo.Resources;
using elneTo.core;
using elneTo.businessLayer;
using elneTo.dataLayer.businessLayer;
using log4net;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using elneTo.Views;

namespace elneTo.components
{
    /// <summary>
    /// Interaction logic for UserControlInfoGesTonnoRosso.xaml
    /// </summary>
    public partial class UserControlInfoGesTonnoRosso {
        /// <summary>
        /// Becomes true on the first event_GotFocus and is never reset, so flag is switched only
        /// once per instance of the control.
        /// </summary>
        bool latLongModificato = false;
        /// <summary>
        /// Passed to the insert as its last value: "0" unless a control wired to event_GotFocus has
        /// received focus, then "1".
        /// </summary>
        string flag = "0";

        public UserControlInfoGesTonnoRosso()
        {
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;

            core.Webpart.SetupPagina(true, false, false, true, false, false, "", "Informazioni calata","", "");
        }

        /// <summary>
        /// Dispatches host commands by exact string. Continua validates and saves, Indietro returns
        /// to the list, Aux is ignored, and Unload detaches this handler from the parent page when
        /// one is set. Any other string does nothing.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
                Conferma();
            }
            else if (message == "Indietro")
            {
                Indietro();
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
            // The date is prefilled only outside pregresso mode; the button check runs last so it
            // sees the values just written.
            if (!App.GB.pregressoViaggioAbilitato) {
                impostaDataGES();
            }

            impostaCoordinateGES();
            AbilitaConferma();
        }

        private void Indietro()
        {
            // Goes back to the catch list without saving anything entered here.
            core.ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATEGESGERTONNOROSSO, "GDB", "vs=", App.GB.pagina);
        }
        private async void Conferma()
        {
            // valida(false) can show message boxes and a Yes/No prompt, so it is awaited before
            // anything is written. A false result leaves the user on the screen.
            if (await this.valida(false))
           
            {
                try {
                    DL_MV2JFGEA_GES dlMv2JfgeaGesObj = new DL_MV2JFGEA_GES();
                    // Built from dataGES.Text and the raw hour and minute text, so hour "7" and
                    // minute "5" give "<date> 7:5" with no zero padding.
                    string dateTimePescata = this.dataGES.Text+" "+this.tbOra.Text+":"+this.tbMinuti.Text;
                    // Coordinates are stored as degrees, minutes, seconds and hemisphere joined
                    // without separators: 43, 12, 30 and N give "431230N".
                    string latitudineGES = tbGradiLatGES.Text + tbMinutiLatGES.Text + tbSecondiLatGES.Text + cbLatGES.Text;
                    string longitudineGES = tbGradiLongGES.Text + tbMinutiLongGES.Text + tbSecondiLongGES.Text + cbLongGES.Text;
                    dlMv2JfgeaGesObj.insert(App.GB.ir, App.GB.progressivoPescata, dateTimePescata, latitudineGES, longitudineGES, flag);
                } catch (Exception ex) {
                    // On a failed insert the error is shown and the method returns, so no
                    // navigation happens and the entered values stay on screen.
                    MessageBoxEx.Show("Errore durante l'inserimento della calata. Impossibile proseguire.\n\nErr.:"+ex.ToString(),"Informazioni calata",MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                    return;
                }
                // Navigates back to the catch list once the insert has
                // succeeded.
                core.ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATEGESGERTONNOROSSO, "GDB", "vs=", App.GB.pagina);
            }
        }

        /// <summary>
        /// Only the first focus event changes anything; later ones find latLongModificato already
        /// true.
        /// </summary>
        private void event_GotFocus(object sender, RoutedEventArgs e) {
            if (!latLongModificato) {
                latLongModificato = true;
                flag = "1";
            }
        }

        /// <summary>
        /// Disables the host's Continua button first and re-enables it only when every check
        /// passes, so any empty field leaves it off. Checks run in this order: the six coordinate
        /// text boxes, both hemisphere combo boxes (SelectedIndex -1 means none chosen), hour,
        /// minutes and the date text. Only presence is tested; the values themselves are left to
        /// valida.
        /// </summary>
        private bool AbilitaConferma()
        {
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            if (this.tbGradiLatGES.Text == "")
            {
                return false;
            }
            else if (this.tbGradiLongGES.Text == "")
            {
                return false;
            }
            else if (this.tbMinutiLatGES.Text == "")
            {
                return false;
            }
            else if (this.tbMinutiLongGES.Text == "")
            {
                return false;
            }
            else if (this.tbSecondiLatGES.Text == "")
            {
                return false;
            }
            else if (this.tbSecondiLongGES.Text == "")
            {
                return false;
            }
            else if (this.cbLatGES.SelectedIndex == -1)
            {
                return false;
            }
            else if (this.cbLongGES.SelectedIndex == -1)
            {
                return false;
            }
            else if (this.tbOra.Text == "")
            {
                return false;
            }
            else if (this.tbMinuti.Text == "")
            {
                return false;
            }
            else if (dataGES.Text.Length == 0)
            {
                return false;
            }
            else
            {
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
                return true;
            }
        }
        /// <summary>
        /// muto suppresses message boxes and the Yes/No prompt, but lblErrore is still updated on
        /// most failures. The first failing check returns false. Checks run in order: hour and
        /// minutes present, coordinates, date and time format, after the current catch, after the
        /// departure, before the return, then the pregresso or 24-hour check.
        /// </summary>
        private async Task<Boolean> valida(Boolean muto)
        {

            if (string.IsNullOrEmpty(tbOra.Text) || string.IsNullOrEmpty(tbMinuti.Text))
            {
                this.lblErrore.Content = "Inserire data e ora corrette";
                return false;
            }
            // The date is reformatted as dd/MM/yyyy with the Italian culture, so the departure and
            // return comparisons below get a fixed-format string rather than the picker's display
            // text.
            string custom_format_date = dataGES.SelectedDate.Value.ToString("dd/MM/yyyy", new CultureInfo("it-IT"));
            string datetime = $"{custom_format_date} {tbOra.Text}:{tbMinuti.Text}";

            // A non-empty message from the helper means the coordinates were rejected; that
            // message is shown and copied into the label.
            string msgCoordinate = Utility_di_validazione.verificaCoordinateAree(tbGradiLatGES, tbMinutiLatGES, tbSecondiLatGES, cbLatGES, tbGradiLongGES, tbMinutiLongGES, tbSecondiLongGES, cbLongGES);
            if (!Utility_di_validazione.isEmpty(msgCoordinate))
            {
                if (!muto)
                    MessageBoxEx.Show(msgCoordinate, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                this.lblErrore.Content = msgCoordinate;
                return false;
            }

            // This check uses the picker's display text, not the reformatted date built above.
            string msgDataOra = Utility_di_validazione.checkCorrettezzaDataOra(this.dataGES.Text, tbOra.Text + ":" + tbMinuti.Text);
            if (!Utility_di_validazione.isEmpty(msgDataOra))
            {
                if (!muto)
                    MessageBoxEx.Show(msgDataOra, "Informazioni calata", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                this.lblErrore.Content = msgDataOra;
                return false;
            }

            string id_viaggio = businessLayer.Utility.getIdTrip();

            // Because the condition includes !muto, silent calls skip this check. Otherwise the
            // time must pass isDataMaggioreDichiarazione against App.GB.tabellaPesca for the
            // current progressivoPescata.
            if (!businessLayer.Utility.isDataMaggioreDichiarazione(this.dataGES.Text + " " + tbOra.Text + ":" + tbMinuti.Text, App.GB.tabellaPesca, App.GB.progressivoPescata) && !muto) {
                if (!muto) MessageBoxEx.Show("Inserire una data successiva alla pescata corrente: " + businessLayer.Utility.selectDataMax(App.GB.tonnoRosso, App.GB.tabellaPesca, "").ToString(), "Informazioni calata", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                this.lblErrore.Content = "Inserire una data successiva alla pescata corrente";
                return false;
            }

            // A true isDataMinore against the departure table fails here. Against the return table
            // below, the result is inverted, so together the two checks keep the time between the
            // departure and the return for the trip from getIdTrip.
            if (businessLayer.Utility.isDataMinore("", datetime, App.GB.tabellaPartenza, id_viaggio)) 
            {
                if (!muto) MessageBoxEx.Show("Inserire una data successiva alla Partenza già compilata: " + businessLayer.Utility.selectDataMax("", App.GB.tabellaPartenza, id_viaggio).ToString(),"Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                this.lblErrore.Content = "Inserire una data successiva alla Partenza già compilata";
                return false;
            }

            if (!businessLayer.Utility.isDataMinore("", datetime, App.GB.tabellaRientro, id_viaggio))
            {
                if (!muto) MessageBoxEx.Show("Inserire una data precedente al Rientro già compilato: " + businessLayer.Utility.selectDataMax("", App.GB.tabellaRientro, id_viaggio).ToString(), "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                this.lblErrore.Content = "Inserire una data precedente al Rientro già compilato";
                return false;
            }

            // In pregresso mode the helper alone decides, and a false result returns without
            // touching lblErrore. Silent calls fall to the else branch, where nothing runs.
            if (App.GB.pregressoViaggioAbilitato && !muto) {
                if (!await businessLayer.Utility.isDataInPregresso(datetime,"RTP", true)) return false;
                
            }else {
                if (!muto) {
                    // A non-empty result means the time is more than 24 hours from the system
                    // clock. The user may still continue, and the prompt is skipped when
                    // App.GB.correzione is set.
                    if (!Utility_di_validazione.isMaggioreMinore24hDataOraOdierna(datetime).Equals("") && !App.GB.correzione) {
                        if (MessageBoxEx.Show($"La data impostata ha un valore che differisce di più di 24 ore da quella di sistema, continuare?", "Verifica dati di Partenza", MessageBoxButton.YesNo, MessageBoxImage.Warning, TextAlignment.Center) == MessageBoxResult.No) return false;
                    }
                }
            }

            // The label is cleared only once every check has passed.
            this.lblErrore.Content = "";
            return true;
        }

        private void impostaDataGES() {
            // Sets the time one minute after the last time in the catch table: a last time of
            // 14:59 gives hour "15" and minutes "00". Writing these text boxes raises their
            // TextChanged handlers.
            DateTime dataAttuale = businessLayer.Utility.getUltimaDaTi(App.GB.tabellaPesca).AddMinutes(1);
            dataGES.SelectedDate = dataAttuale;
            tbOra.Text = dataAttuale.ToString("HH");
            tbMinuti.Text = dataAttuale.ToString("mm");
        }

        private void impostaCoordinateGES() {
            if (App.GB.pregressoViaggioAbilitato) return;
            // Copies the global position only when all eight string parts are non-empty; orientLat
            // and orientLong are not part of the test. Otherwise only the hemispheres are set, to
            // N and E.
            if (!App.GB.latitudineGradiMinSec.Equals("") && !App.GB.longitudineGradiMinSec.Equals("") && !App.GB.gradiLat.Equals("") && !App.GB.minutiLat.Equals("") && !App.GB.secondiLat.Equals("") && !App.GB.gradiLong.Equals("") && !App.GB.minutiLong.Equals("") && !App.GB.secondiLong.Equals(""))
            {
                // Set only on the path where the global position is copied into the fields.
                App.GB.flagPosizioneGPSRigetto = true;
                latitudineGES.Text = App.GB.latitudineGradiMinSec;
                tbGradiLatGES.Text = App.GB.gradiLat;
                tbMinutiLatGES.Text = App.GB.minutiLat;
                tbSecondiLatGES.Text = App.GB.secondiLat;
                cbLatGES.Text = App.GB.orientLat;
                longitudineGES.Text = App.GB.longitudineGradiMinSec;
                tbGradiLongGES.Text = App.GB.gradiLong;
                tbMinutiLongGES.Text = App.GB.minutiLong;
                tbSecondiLongGES.Text = App.GB.secondiLong;
                cbLongGES.Text = App.GB.orientLong;
            }
            else
            {
                cbLatGES.Text = "N";
                cbLongGES.Text = "E";
            }
        }

        /// <summary>
        /// Tests the value the text would have with the typed characters appended at the end. With
        /// "2" already present, "3" gives 23 and is allowed, while "5" gives 25 and is blocked.
        /// Setting e.Handled to true drops the keystroke.
        /// </summary>
        private void tbOra_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isNotNumeric = false;
            // The regex matches any non-digit, so isNotNumeric is true for rejected input.
            Regex regexObj = new Regex("[^0-9]+");
            isNotNumeric = regexObj.IsMatch(e.Text);

            if (!isNotNumeric)
                if (Convert.ToInt32(this.tbOra.Text + e.Text) > -1 && Convert.ToInt32(this.tbOra.Text + e.Text) < 24)
                {
                    e.Handled = false;
                    return;
                }
            e.Handled = true;
        }

        /// <summary>
        /// Same rule as the hour box with an upper bound of 59: "5" then "9" is allowed, while "6"
        /// then "0" gives 60 and is blocked.
        /// </summary>
        private void tbMinuti_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isNotNumeric = false;
            Regex regexObj = new Regex("[^0-9]+");
            isNotNumeric = regexObj.IsMatch(e.Text);

            if (!isNotNumeric)
                if (Convert.ToInt32(this.tbMinuti.Text + e.Text) > -1 && Convert.ToInt32(this.tbMinuti.Text + e.Text) < 60)
                {
                    e.Handled = false;
                    return;
                }
            e.Handled = true;
        }

        private void tbOra_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each edit re-evaluates whether Continua may be enabled.
            AbilitaConferma();
        }

        private void tbMinuti_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void campi_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void cbLatGES_DropDownClosed(object sender, EventArgs e)
        {
            // Hemisphere choices are re-checked when the drop-down closes.
            AbilitaConferma();
        }

        private void cbLongGES_DropDownClosed(object sender, EventArgs e)
        {
            AbilitaConferma();
        }

        private void dataGES_CalendarClosed(object sender, RoutedEventArgs e)
        {
        }
    }
}
