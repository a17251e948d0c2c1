/*
 * Collects the time and position of a record (the dialogs call it "Informazioni calata") and
 * inserts it through DL_MV2JFGEA_GES. On load it prefills the date from the last catch plus one
 * minute and the coordinates from global GPS values, then keeps the main view's Continue button
 * enabled only while every field is filled. Commands arrive as strings through the main view's
 * NewMessage event: "Continua" runs the validation chain and then the insert, and "Indietro"
 * returns to the catch list. `flag` records whether the user has focused a field wired to
 * event_GotFocus, and it is stored with the record.
 */
using elneTo.core;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.businessLayer;
using elneTo.Resources;
using System.Windows.Threading;
using System.Windows.Automation.Provider;
using System.Windows.Controls.Primitives;
using elneTo.Views;
using System.Windows.Automation.Peers;
using System.Globalization;


namespace elneTo.components
{
    public partial class UserControlInfoGes : UserControl
    {
        /// <summary>
        /// Guards event_GotFocus so that `flag` is switched only on the first focus.
        /// </summary>
        private bool latLongModificato = false;
        /// <summary>
        /// Stays "0" while the coordinates are untouched prefill and becomes "1" after the first
        /// focus; it is passed as the last argument of insert.
        /// </summary>
        private string flag = "0";
        public UserControlInfoGes()
        {
            // Required to initialize variables
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            Webpart.SetupPagina(true, false, false, true, false, false, "","Informazioni calata","","");
        }

        #region messaggi operatore
        /// <summary>
        /// Matches the message by exact string; any other string falls through and does nothing.
        /// </summary>
        public void MessageHandler(String message)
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
                // When paginaPadre is null no unsubscribe happens and the handler stays attached.
                if (App.GB.paginaPadre != null)
                    ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }
        #endregion

        #region metodi generali - inizio

        /// <summary>
        /// The date prefill is skipped in pregresso mode. AbilitaConferma runs last so the button
        /// state reflects the prefilled values.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if(!App.GB.pregressoViaggioAbilitato)impostaDataGES();
            impostaCoordinateGES();
            AbilitaConferma();
        }

        private void Indietro()
        {
            // Leaves without saving; it uses the same navigation call as a successful Conferma.
            ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.LISTAPESCATEGESGER, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Declared async void so it can be fired from MessageHandler. If validation fails, nothing
        /// is inserted and the page stays open.
        /// </summary>
        private async void Conferma()
        {
            if (await valida(false))
            {

                try
                {
                    DL_MV2JFGEA_GES dlMv2jfgeaGes_obj = new DL_MV2JFGEA_GES();

                    // Uses the date picker's displayed text, not SelectedDate. For example, hour
                    // "7" and minutes "05" give "<date> 7:05".
                    string dateTimePescata = dataGES.Text + " " + tbOra.Text + ":" + tbMinuti.Text;
                    // The parts are joined without separators, so degrees "43", minutes "12",
                    // seconds "30" and "N" give "431230N"; the same applies to longitude.
                    String latitudineGES = tbGradiLatGES.Text + tbMinutiLatGES.Text + tbSecondiLatGES.Text + cbLatGES.Text;
                    String longitudineGES = tbGradiLongGES.Text + tbMinutiLongGES.Text + tbSecondiLongGES.Text + cbLongGES.Text;
                    
                    dlMv2jfgeaGes_obj.insert(App.GB.ir, 
                                                    App.GB.progressivoPescata, 
                                                    dateTimePescata, 
                                                    latitudineGES, 
                                                    longitudineGES,
                                                    flag);
                }
                catch (Exception ex)
                {
                    // Shows the full exception text and returns before navigating, so the user
                    // stays on this page.
                    MessageBoxEx.Show("Errore durante l'inserimento della calata. Impossibile proseguire.\n\nErr.:" + ex.ToString(), "Informazioni calata", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    return;
                }

                // Navigates back to the catch list once the insert has succeeded.
                ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.LISTAPESCATEGESGER, "GDB", "vs=", App.GB.pagina);
            }
        }

        /// <summary>
        /// The first focus permanently sets `flag` to "1" for this control instance.
        /// </summary>
        private void event_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!latLongModificato)
            {
                latLongModificato = true;
                flag = "1";
            }
        }

        /// <summary>
        /// Disables Continue first, so any empty field or unselected hemisphere leaves it disabled.
        /// Only the final branch turns it back on. Callers here ignore the returned bool.
        /// </summary>
        private bool AbilitaConferma()
        {
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            if (tbGradiLatGES.Text == "") return false;
            else if (tbGradiLongGES.Text == "") return false;
            else if (tbMinutiLatGES.Text == "") return false;
            else if (tbMinutiLongGES.Text == "") return false;
            else if (tbSecondiLatGES.Text == "") return false;
            else if (tbSecondiLongGES.Text == "") return false;
            else if (cbLatGES.SelectedIndex == -1) return false;
            else if (cbLongGES.SelectedIndex == -1) return false;
            else if (tbOra.Text == "") return false;
            else if (tbMinuti.Text == "") return false;
            else if (dataGES.Text.Length == 0) return false;
            else
            {
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
                return true;
            }
        }

        /// <summary>
        /// Runs the checks in order, and the first failure shows its own message and returns false.
        /// `muto` only suppresses the check against the current catch, and Conferma passes false.
        /// </summary>
        private async Task<bool> valida(bool muto)
        {
            //check corretteza data e ora
            if (string.IsNullOrEmpty(tbOra.Text) || string.IsNullOrEmpty(tbMinuti.Text))
            {
                MessageBoxEx.Show("Inserire data e ora corrette", "Informazioni calata", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }

            // Formats SelectedDate with it-IT "dd/MM/yyyy". This string feeds the departure,
            // return, pregresso and 24-hour checks, while the other checks use dataGES.Text.
            string datetime = dataGES.SelectedDate.Value.ToString("dd/MM/yyyy", new CultureInfo("it-IT")) + " " + tbOra.Text + ":" + tbMinuti.Text;
            //Verifico che il controllo delle aree sia andato a buon fine
            String msgCoordinate = Utility_di_validazione.verificaCoordinateAree(tbGradiLatGES,
                                                                                 tbMinutiLatGES,
                                                                                 tbSecondiLatGES,
                                                                                 cbLatGES,
                                                                                 tbGradiLongGES,
                                                                                 tbMinutiLongGES,
                                                                                 tbSecondiLongGES,
                                                                                 cbLongGES);

            // An empty message from verificaCoordinateAree means the coordinates passed the area
            // check.
            if (!Utility_di_validazione.isEmpty(msgCoordinate))
            {
                MessageBoxEx.Show(msgCoordinate, "Informazioni calata", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }

            String msgDataOra = Utility_di_validazione.checkCorrettezzaDataOra(dataGES.Text, tbOra.Text + ":" + tbMinuti.Text);
            if (!Utility_di_validazione.isEmpty(msgDataOra))
            {
                MessageBoxEx.Show(msgDataOra, "Informazioni calata", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }

            //Verifico che la data GES sia successiva alla partenza timone

            string id_viaggio = Utility.getIdTrip();

            // The date must not be earlier than the trip's recorded departure; the message shows
            // selectDataMax for that table.
            if (Utility.isDataMinore("", datetime, App.GB.tabellaPartenza, id_viaggio))
            {
                MessageBoxEx.Show("Inserire una data successiva alla Partenza già compilata: " + Utility.selectDataMax("", App.GB.tabellaPartenza, id_viaggio), "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }

            // The inverse test against the return table: the date must come before the recorded
            // return.
            if (!Utility.isDataMinore("", datetime, App.GB.tabellaRientro, id_viaggio))
            {
                MessageBoxEx.Show("Inserire una data precedente al Rientro già compilato: " + Utility.selectDataMax("", App.GB.tabellaRientro, id_viaggio), "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }
            // verifico che la data di inserimento sia successiva a quella della pescata corrente
            if (!Utility.isDataMaggioreDichiarazione(dataGES.Text + " " + tbOra.Text + ":" + tbMinuti.Text, App.GB.tabellaPesca, App.GB.progressivoPescata) && !muto)
            {
                // Reached when isDataMaggioreDichiarazione reports that the date is not later than
                // the current catch (progressivoPescata) and `muto` is false.
                MessageBoxEx.Show("Inserire una data successiva alla Pescata corrente: " + Utility.selectDataMax(App.GB.tonnoRosso, App.GB.tabellaPesca, "").ToString(), "Informazioni calata", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }

            // In pregresso mode the check is delegated entirely to isDataInPregresso with "RTP";
            // otherwise the 24-hour check against the system clock applies.
            if (App.GB.pregressoViaggioAbilitato)
            {
                if (!await Utility.isDataInPregresso(datetime, "RTP", true)) return false;
            }
            else
            {
                if (!Utility_di_validazione.isMaggioreMinore24hDataOraOdierna(datetime).Equals("") && !App.GB.correzione)
                {
                    // The user can still accept a date more than 24 hours from the system time.
                    // When App.GB.correzione is set, the question is skipped.
                    if (MessageBoxEx.Show("La data impostata ha un valore che differisce di più di 24 ore da quella di sistema, continuare?", "Verifica dati di Partenza", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, TextAlignment.Center) == MessageBoxResult.No)
                        return false;
                }
            }

            return true;
        }

        private void impostaDataGES()
        {
            // Adds one minute to the last catch time. For example, 14:59 becomes 15:00, and 23:59
            // rolls into the next day, which also moves SelectedDate.
            DateTime ultimaDatatime = Utility.getUltimaDaTi(App.GB.tabellaPesca);
            //aggiungo un minuto all'ultima data time
            DateTime ultimaDataTimePiuUno = ultimaDatatime.AddMinutes(1);
            dataGES.SelectedDate = ultimaDataTimePiuUno;
            tbOra.Text = ultimaDataTimePiuUno.ToString("HH");
            tbMinuti.Text = ultimaDataTimePiuUno.ToString("mm");
        }

        private void impostaCoordinateGES()
        {
            // In pregresso mode everything is left blank, including both hemisphere combos, so
            // Continue stays disabled until the user fills them.
            if (App.GB.pregressoViaggioAbilitato) return;
            // Prefills only when all eight coordinate strings are non-empty; orientLat and
            // orientLong are not tested.
            if (!App.GB.latitudineGradiMinSec.Equals("") &&
                        !App.GB.longitudineGradiMinSec.Equals("") &&
                            !App.GB.gradiLat.Equals("") &&
                                !App.GB.minutiLat.Equals("") &&
                                    !App.GB.secondiLat.Equals("") &&
                                        !App.GB.gradiLong.Equals("") &&
                                            !App.GB.minutiLong.Equals("") &&
                                                !App.GB.secondiLong.Equals(""))
            {
                // Raised only when the GPS values are copied into the fields.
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
                // Fallback hemispheres when no complete GPS position is available.
                cbLatGES.Text = "N";
                cbLongGES.Text = "E";
            }
        }
	
        /// <summary>
        /// Accepts a keystroke only if it is all digits and the existing text followed by the typed
        /// text parses to 0–23. For example, "2" then "3" gives 23 and is accepted, while "2" then
        /// "4" gives 24 and is rejected.
        /// </summary>
        private void tbOra_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isNotNumeric = false;

            Regex reg_expression_instance = new Regex(@"[^0-9]+");
            // IsMatch is true when the typed text contains any non-digit; the input is then rejected.
            isNotNumeric = reg_expression_instance.IsMatch(e.Text);

            if (!isNotNumeric)
            {
                // The concatenation is parsed only after the regex has confirmed it contains
                // digits only.
                if (Convert.ToInt32(tbOra.Text + e.Text) > -1 && Convert.ToInt32(tbOra.Text + e.Text) < 24)
                {
                    e.Handled = false;
                    return;
                }
            }
            // Setting Handled to true discards the keystroke, so the text stays unchanged.
            e.Handled = true;
        }

        /// <summary>
        /// The same rule for minutes with a range of 0–59. For example, "5" then "9" gives 59 and
        /// is accepted, while "6" then "0" gives 60 and is rejected.
        /// </summary>
        private void tbMinuti_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isNotNumeric = false;

            Regex reg_expression_instance = new Regex(@"[^0-9]+");
            isNotNumeric = reg_expression_instance.IsMatch(e.Text);

            if (!isNotNumeric)
            {
                if (Convert.ToInt32(tbMinuti.Text + e.Text) > -1 && Convert.ToInt32(tbMinuti.Text + e.Text) < 60)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        private void tbOra_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each change to the hour text re-evaluates whether Continue may be enabled.
            AbilitaConferma();
        }

        private void tbMinuti_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        /// <summary>
        /// A handler not tied to a single field; like the others, it only recomputes the Continue
        /// state.
        /// </summary>
        private void campi_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        /// <summary>
        /// Reacts to the calendar popup closing, so a date picked there updates the button state.
        /// </summary>
        private void dataGES_CalendarClosed(object sender, RoutedEventArgs e)
        {
            AbilitaConferma();
        }

        /// <summary>
        /// Combo selections do not raise TextChanged here, so closing the drop-down triggers the
        /// recheck.
        /// </summary>
        private void cbLatGES_DropDownClosed(object sender, EventArgs e)
        {
            AbilitaConferma();
        }

        private void cbLongGES_DropDownClosed(object sender, EventArgs e)
        {
            AbilitaConferma();
        }

        #endregion
    }
}
