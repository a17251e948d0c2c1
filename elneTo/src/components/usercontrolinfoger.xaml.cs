/*
 * Code-behind for a WPF form that records the time and degree/minute/second position of a recovery
 * linked to the current catch. On load it pre-fills the date from the last recorded catch and the
 * coordinates from global GPS values, then keeps the host page's Continue button enabled only
 * while every field is filled. The host page drives the form through text messages: "Continua"
 * runs validation, inserts the record and navigates onward, and "Indietro" restores the previous
 * view. Shared state lives in App.GB, which supplies the trip, catch number, table names and mode
 * flags.
 */
using DocumentFormat.OpenXml.ExtendedProperties;
using elneTo.core;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using elneTo.businessLayer;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlInfoGer.xaml
    /// </summary>
    public partial class UserControlInfoGer : UserControl
    {
        /// <summary>
        /// Set on the first focus of any field wired to event_GotFocus; it ensures the flag is
        /// switched only once.
        /// </summary>
        private Boolean latLongModificato = false;
        /// <summary>
        /// Stored with the record: "0" while coordinates stay as pre-filled, "1" once a field wired
        /// to event_GotFocus has received focus; it never returns to "0".
        /// </summary>
        private string flag = "0";
        public UserControlInfoGer()
        {
            // The subscription below needs the host MainView's controller, so the form must be
            // created while App.GB.pagina is a MainView.
            InitializeComponent();

            ((elneTo.Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;

            // Configures the host page chrome through Webpart and sets the title to "Informazioni
            // recupero".
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Informazioni recupero", "", "");
        }
        public void MessageHandler(string message)
        {
            // Dispatches the command strings raised by the host page's buttons; "Aux" is accepted
            // and ignored.
            switch (message)
            {
                case "Continua":
                    Conferma();
                    break;
                case "Indietro":
                    Indietro();
                    break;
                case "Aux":
                    break;
                case "Unload":
                    // On unload the handler is detached from the parent page's controller, and
                    // only when a parent page is set.
                    if (App.GB.paginaPadre != null)
                        ((elneTo.Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
                    break;

            }

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // In backlog mode the date is left for the user; otherwise it is derived from the last
            // catch.
            if (!App.GB.pregressoViaggioAbilitato)
                impostaDataGER();

            impostaCoordinateGER();

            // Sets the Continue button state right away, so a fully pre-filled form can proceed
            // without any edit.
            AbilitaConferma();
        }
        private void Indietro()
        {
            core.ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
        }
        private async void Conferma()
        {
            // Validation can show dialogs and ask for confirmation; the record is written only
            // when every check passes.
            if (await valida(false))
            {
                try
                {
                    dataLayer.DL_MV2JFGEA_GER FGEA_GER = new dataLayer.DL_MV2JFGEA_GER();

                    // The date part is the DatePicker's displayed text, not the SelectedDate
                    // formatted as in valida.
                    string dateTimePescata = dataGER.Text + " " + tbOra.Text + ":" + tbMinuti.Text;

                    // Parts are joined without separators, e.g. "45", "30", "15", "N" gives
                    // "453015N".
                    string latitudineGER = tbGradiLatGER.Text + tbMinutiLatGER.Text + tbSecondiLatGER.Text + cbLatGER.Text;

                    string longitudineGER = tbGradiLongGER.Text + tbMinutiLongGER.Text + tbSecondiLongGER.Text + cbLongGER.Text;

                    FGEA_GER.insert(App.GB.ir, App.GB.progressivoPescata, dateTimePescata, latitudineGER, longitudineGER, flag);
                }
                catch (Exception ex)
                {
                    // Any insert failure shows the exception and returns, so the page never
                    // navigates after a failed write.
                    MessageBoxEx.Show("Errore durante l'inserimento del recupero. Impossibile proseguire.\n\nErr.:" + ex.ToString(), "Informazioni recupero", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    return;
                }

                // The next view depends on the catch: if it has a GIL object the GIL info page
                // opens, otherwise a recovery list, with the bluefin tuna variant when
                // App.GB.tonnoRosso is "1".
                if (new dataLayer.DL_MV2J_FAR().isPescataConOggettoGil(App.GB.progressivoPescata))
                {
                    core.ViewState.getInstance().getViewState_STATIC(path.INFOGIL, "GDB", "vs=", App.GB.pagina);
                }
                else
                {
                    if (App.GB.tonnoRosso.Equals("1"))
                    {
                        core.ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATEGESGERTONNOROSSO, "GDB", "vs=", App.GB.pagina);
                    }
                    else
                    {
                        core.ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATEGESGER, "GDB", "vs=", App.GB.pagina);
                    }
                }

            }
        }
        private void event_GotFocus(object sender, RoutedEventArgs e)
        {
            // Any focus counts as a change, even when the value is left unchanged.
            if (!latLongModificato)
            {
                latLongModificato = true;
                flag = "1";
            }
        }

        /// <summary>
        /// Disables Continue first and re-enables it only if all eleven inputs (six coordinate
        /// parts, two hemisphere selections, hour, minute, date) are non-empty; the returned bool
        /// mirrors the button state.
        /// </summary>
        private bool AbilitaConferma()
        {
            ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            if ((tbGradiLatGER.Text == ""))
                return false;
            else if (tbGradiLongGER.Text == "")
                return false;
            else if (tbMinutiLatGER.Text == "")
                return false;
            else if (tbMinutiLongGER.Text == "")
                return false;
            else if (tbSecondiLatGER.Text == "")
                return false;
            else if (tbSecondiLongGER.Text == "")
                return false;
            else if (cbLatGER.SelectedIndex == -1)
                return false;
            else if (cbLongGER.SelectedIndex == -1)
                return false;
            else if (tbOra.Text == "")
                return false;
            else if (tbMinuti.Text == "")
                return false;
            else if (dataGER.Text.Length == 0)
                return false;
            else
            {
                ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
                return true;
            }
        }

        /// <summary>
        /// Runs checks in order and stops at the first failure: empty time, coordinate ranges,
        /// date/time format, after departure, before return, after the current catch, then the
        /// backlog or 24-hour check. With muto true, a date not after the current catch does not
        /// block, and the backlog and 24-hour steps are skipped.
        /// </summary>
        private async System.Threading.Tasks.Task<Boolean> valida(bool muto)
        {
            if (string.IsNullOrEmpty(tbOra.Text) || string.IsNullOrEmpty(tbMinuti.Text))
            {
                MessageBoxEx.Show("Inserire data e ora corrette", "Informazioni recupero", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }

            // Built with an Italian culture so the date is always dd/MM/yyyy, e.g. 5 March 2024 at
            // 9:07 gives "05/03/2024 9:07".
            string datetime = dataGER.SelectedDate.Value.ToString("dd/MM/yyyy", new CultureInfo("it-IT")) + " " + tbOra.Text + ":" + tbMinuti.Text;

            string msgCoordinate = Utility_di_validazione.verificaCoordinateAree(this.tbGradiLatGER, this.tbMinutiLatGER, this.tbSecondiLatGER, this.cbLatGER, this.tbGradiLongGER, this.tbMinutiLongGER, this.tbSecondiLongGER, this.cbLongGER);
            // The validation helpers return an empty string on success and the message to show
            // otherwise.
            if (!Utility_di_validazione.isEmpty(msgCoordinate))
            {
                MessageBoxEx.Show(msgCoordinate, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }

            string msgDataOra = Utility_di_validazione.checkCorrettezzaDataOra(dataGER.Text, tbOra.Text + ":" + tbMinuti.Text);
            if (!Utility_di_validazione.isEmpty(msgDataOra))
            {
                MessageBoxEx.Show(msgDataOra, "Informazioni recupero", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }

            string id_viaggio = businessLayer.Utility.getIdTrip();
            // The same helper is used twice: a true result against the departure table rejects the
            // date, and a false result against the return table rejects it.
            if (businessLayer.Utility.isDataMinore("", datetime, App.GB.tabellaPartenza, id_viaggio))
            {
                MessageBoxEx.Show("Inserire una data successiva alla Partenza già compilata: " + businessLayer.Utility.selectDataMax("", App.GB.tabellaPartenza, id_viaggio), "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }
            if (!businessLayer.Utility.isDataMinore("", datetime, App.GB.tabellaRientro, id_viaggio))
            {
                MessageBoxEx.Show("Inserire una data precedente al Rientro già compilato: " + businessLayer.Utility.selectDataMax("", App.GB.tabellaRientro, id_viaggio), "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }
            if (!(businessLayer.Utility.isDataMaggioreDichiarazione(dataGER.Text + " " + tbOra.Text + ":" + tbMinuti.Text, App.GB.tabellaPesca, App.GB.progressivoPescata)))
            {
                if (!muto)
                {
                    MessageBoxEx.Show("Inserire una data successiva alla Pescata corrente: " + businessLayer.Utility.selectDataMax(App.GB.tonnoRosso, App.GB.tabellaPesca, ""), "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    return false;
                }
            }
            if (App.GB.pregressoViaggioAbilitato && !muto)
            {
                if (!await businessLayer.Utility.isDataInPregresso(datetime, "RTP", true))
                    return false;
            }
            else
            {
                if (!muto)
                {
                    // A non-empty result means the time is more than 24 hours from the system
                    // clock; in correction mode this prompt is skipped, otherwise answering No
                    // cancels.
                    if (!Utility_di_validazione.isMaggioreMinore24hDataOraOdierna(datetime).Equals("") && !App.GB.correzione)
                    {
                        if (MessageBoxEx.Show("La data impostata ha un valore che differisce di più di 24 ore da quella di sistema, continuare?", "Verifica dati di Partenza", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "") == MessageBoxResult.No)
                            return false;
                    }
                }
            }

            lblErrore.Content = "";

            return true;
        }
        private void impostaDataGER()
        {
            // One minute after the latest catch time, e.g. a last catch at 14:59 gives 15:00,
            // shown as "15" and "00".
            DateTime ultimaData = businessLayer.Utility.getUltimaDaTi(App.GB.tabellaPesca).AddMinutes(1);
            dataGER.SelectedDate = ultimaData;
            tbOra.Text = ultimaData.ToString("HH");
            tbMinuti.Text = ultimaData.ToString("mm");
        }
        private void impostaCoordinateGER()
        {
            // In backlog mode all coordinate fields are left as they are, including the hemisphere
            // boxes.
            if (App.GB.pregressoViaggioAbilitato)
                return;
            //Recupero generico coordinate GPS iniziali
            if ((!App.GB.latitudineGradiMinSec.Equals("")) &&
                !App.GB.longitudineGradiMinSec.Equals("") &&
                !App.GB.gradiLat.Equals("") &&
                !App.GB.minutiLat.Equals("") &&
                !App.GB.secondiLat.Equals("") &&
                !App.GB.gradiLong.Equals("") &&
                !App.GB.minutiLong.Equals("") &&
                !App.GB.secondiLong.Equals("") &&
                !App.GB.pregressoViaggioAbilitato)
            {
                // GPS values are copied only when both full strings and all six parts are present;
                // flagPosizioneGPSRigetto marks that the GPS position was used.
                App.GB.flagPosizioneGPSRigetto = true;
                this.latitudineGER.Text = App.GB.latitudineGradiMinSec;
                this.tbGradiLatGER.Text = App.GB.gradiLat;
                this.tbMinutiLatGER.Text = App.GB.minutiLat;
                this.tbSecondiLatGER.Text = App.GB.secondiLat;
                this.cbLatGER.Text = App.GB.orientLat;
                this.longitudineGER.Text = App.GB.longitudineGradiMinSec;
                this.tbGradiLongGER.Text = App.GB.gradiLong;
                this.tbMinutiLongGER.Text = App.GB.minutiLong;
                this.tbSecondiLongGER.Text = App.GB.secondiLong;
                this.cbLongGER.Text = App.GB.orientLong;
            }
            else
            {
                // Without a complete GPS fix the hemispheres default to north and east and the
                // numeric parts stay empty.
                this.cbLatGER.Text = "N";
                this.cbLongGER.Text = "E";
            }
        }
        private void tbOra_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool nonNumerico = false;

            // Matches any non-digit, so pasted or typed text containing one is rejected whole.
            Regex regexObj = new Regex("[^0-9]+");

            nonNumerico = regexObj.IsMatch(e.Text);

            if (!nonNumerico)
            {
                Int32 valoreOra;
                // The candidate value appends the typed text to the current text, e.g. "2" then
                // "3" gives 23 and is accepted, while "2" then "5" gives 25 and is blocked.
                valoreOra = Convert.ToInt32(tbOra.Text + e.Text);
                if (valoreOra > -1 && valoreOra < 24)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        private void tbMinuti_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool nonNumerico = false;

            Regex regexObj = new Regex("[^0-9]+");

            nonNumerico = regexObj.IsMatch(e.Text);

            if (!nonNumerico)
            {
                Int32 valore;
                // Same rule as the hour box with a limit of 0 to 59, e.g. "5" then "9" is accepted
                // and "6" then "0" is blocked.
                valore = Convert.ToInt32(tbMinuti.Text + e.Text);
                if (valore > -1 && valore < 60)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Each handler below only recomputes the Continue button state after an input changes.
        /// </summary>
        private void tbOra_TextChanged(object sender, TextChangedEventArgs e)
        {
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

        /// <summary>
        /// Combo selections are rechecked when the drop-down closes rather than on every change.
        /// </summary>
        private void cbLatGER_DropDownClosed(object sender, EventArgs e)
        {
            AbilitaConferma();
        }

        private void cbLongGER_DropDownClosed(object sender, EventArgs e)
        {
            AbilitaConferma();
        }

        /// <summary>
        /// The date is rechecked when the calendar popup closes.
        /// </summary>
        private void dataGER_CalendarClosed(object sender, RoutedEventArgs e)
        {
            AbilitaConferma();
        }
    }
}
