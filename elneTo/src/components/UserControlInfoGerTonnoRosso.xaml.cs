/*
 * Collects the date, time and degree/minute/second position of a GER record for the current catch,
 * checks it, and inserts it before moving to the next page. The constructor subscribes
 * MessageHandler to the main view's message event, so the shared navigation buttons drive Conferma
 * and Indietro. On load, the date and time are prefilled from the last catch record and the
 * position from shared App.GB fields. Every field change reruns AbilitaConferma, which keeps the
 * main Continue button disabled until all fields hold something. Conferma then runs the full
 * checks in valida, inserts through DL_MV2JFGEA_GER and chooses the next page.
 */
using System;
using System.Data.OleDb;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.Resources;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Views;
using System.Threading.Tasks;
using NodaTime.Text;

namespace elneTo.components
{
    public partial class UserControlInfoGerTonnoRosso 
    {
        
        /// <summary>
        /// Guards the one-time switch of flag, so only the first focus event changes state.
        /// </summary>
        private bool latLongModificato = false;
        /// <summary>
        /// Starts at "0" and becomes "1" the first time any control wired to event_GotFocus gets
        /// focus; it is passed as the last argument of the insert.
        /// </summary>
        private String flag = "0";

        public UserControlInfoGerTonnoRosso()
        {
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Informazioni recupero", "", "");
        }

        /// <summary>
        /// Unrecognised messages fall through every branch and do nothing, the same as "Aux".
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
                // Detaches only when a parent page is set; otherwise the handler stays subscribed.
                if (App.GB.paginaPadre != null)
                    ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // When App.GB.pregressoViaggioAbilitato is set, the date and time are not prefilled.
            if (!App.GB.pregressoViaggioAbilitato)
                impostaDataGER();
            impostaCoordinateGER();
            // Runs after the prefill, so fully prefilled values enable Continue at once.
            AbilitaConferma();
        }

        private void Indietro()
        {    
            // Goes back to the catch list without saving anything.
            ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATEGESGERTONNOROSSO, "GDB", "vs=", App.GB.pagina);
        }

        private async void Conferma()
        {
            // Passing false lets valida show message boxes and ask for confirmation.
            if (await valida(false))
            {
                try
                {
                    DL_MV2JFGEA_GER fgea_ger = new DL_MV2JFGEA_GER();

                    // Joins the raw texts without padding, so tbOra "9" and tbMinuti "5" end in "
                    // 9:5".
                    String dateTimePescata = dataGER.Text + " " + tbOra.Text + ":" + tbMinuti.Text;

                    // Degrees, minutes, seconds and hemisphere are joined with no separator, e.g.
                    // "45", "12", "30", "N" give "451230N".
                    String latitudineGER = tbGradiLatGER.Text + tbMinutiLatGER.Text + tbSecondiLatGER.Text + cbLatGER.Text;

                    String longitudineGER = tbGradiLongGER.Text + tbMinutiLongGER.Text + tbSecondiLongGER.Text + cbLongGER.Text;

                    // The row is keyed on App.GB.ir and App.GB.progressivoPescata.
                    fgea_ger.insert(App.GB.ir, App.GB.progressivoPescata, dateTimePescata, latitudineGER, longitudineGER, flag);
                }
                catch (Exception ex)
                {
                    MessageBoxEx.Show("Errore durante l'inserimento del recupero. Impossibile proseguire. Err: " + ex.Message, "Informazioni recupero", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    // A failed insert leaves the user on this page with the values still entered.
                    return;
                }

                // The next page depends on whether the current catch has an object as reported by
                // isPescataConOggettoGil.
                if (new DL_MV2J_FAR().isPescataConOggettoGil(App.GB.progressivoPescata))
                {
                    ViewState.getInstance().getViewState_STATIC(path.INFOGILTONNOROSSO, "GDB", "vs=", App.GB.pagina);
                }
                else
                {
                    ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATEGESGERTONNOROSSO, "GDB", "vs=", App.GB.pagina);
                }
            }
        }

        private void event_GotFocus(object sender, RoutedEventArgs e)
        {       
            // flag is never set back to "0" within this instance.
            if (!latLongModificato)
            {
                latLongModificato = true;
                flag = "1";
            }
        }

        /// <summary>
        /// Disables Continue first, so every early return leaves it disabled. Only emptiness is
        /// checked here; values and ranges are checked in valida. The returned bool is not used by
        /// the callers shown.
        /// </summary>
        private bool AbilitaConferma()
        {
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;

            if (tbGradiLatGER.Text == "")
                return false;

            if (tbGradiLongGER.Text == "")
                return false;

            if (tbMinutiLatGER.Text == "")
                return false;

            if (tbMinutiLongGER.Text == "")
                return false;

            if (tbSecondiLatGER.Text == "")
                return false;

            if (tbSecondiLongGER.Text == "")
                return false;

            if (cbLatGER.SelectedIndex == -1)
                return false;

            if (cbLongGER.SelectedIndex == -1)
                return false;

            if (tbOra.Text == "")
                return false;

            if (tbMinuti.Text == "")
                return false;

            if (dataGER.Text.Length == 0)
                return false;

            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            return true;
        }
        
        private async Task<Boolean> valida(Boolean muto)
        {
            if (String.IsNullOrEmpty(tbOra.Text) || String.IsNullOrEmpty(tbMinuti.Text))
            {
                lblErrore.Content = "Inserire data e ora corrette";
                return false;
            }
            
            // Formats with it-IT and dd/MM/yyyy for the trip-boundary checks; the other checks use
            // dataGER.Text as typed.
            String datetime = dataGER.SelectedDate.Value.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT")) + " " + tbOra.Text + ":" + tbMinuti.Text;

            // An empty message means the coordinates passed.
            String msgCoordinate = Utility_di_validazione.verificaCoordinateAree(tbGradiLatGER, tbMinutiLatGER, tbSecondiLatGER, cbLatGER, tbGradiLongGER, tbMinutiLongGER, tbSecondiLongGER, cbLongGER);

            if (!Utility_di_validazione.isEmpty(msgCoordinate))
            {
                if(!muto)
                    MessageBoxEx.Show(msgCoordinate, "Informazioni recupero", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                lblErrore.Content = msgCoordinate;
                return false;
            }

            String msgDataOra = Utility_di_validazione.checkCorrettezzaDataOra(dataGER.Text, tbOra.Text + ":" + tbMinuti.Text);

            if (!Utility_di_validazione.isEmpty(msgDataOra))
            {
                if (!muto)
                    MessageBoxEx.Show(msgDataOra, "Informazioni recupero", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                lblErrore.Content = msgDataOra;
                return false;
            }

            // Because of the trailing && !muto, this check is skipped entirely in silent mode.
            if (!Utility.isDataMaggioreDichiarazione(dataGER.Text + " " + tbOra.Text + ":" + tbMinuti.Text, App.GB.tabellaPesca, App.GB.progressivoPescata) && !muto)
            {
                if (!muto)
                    MessageBoxEx.Show("Inserire una data successiva alla pescata corrente: " + Utility.selectDataMax(App.GB.tonnoRosso, App.GB.tabellaPesca, "").ToString(), "Informazioni recupero", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                lblErrore.Content = "Inserire una data successiva alla pescata corrente";
                return false;
            }
            // The trip id selects the departure and return records for the next two checks.
            string id_viaggio = Utility.getIdTrip();
            
            // Fails when the date is before the departure already entered for this trip.
            if (Utility.isDataMinore("", datetime, App.GB.tabellaPartenza, id_viaggio))
            {
                if (!muto)
                    MessageBoxEx.Show("Inserire una data successiva alla Partenza già compilata: " + Utility.selectDataMax("", App.GB.tabellaPartenza, id_viaggio).ToString(), "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                lblErrore.Content = "Inserire una data successiva alla Partenza già compilata";
                return false;
            }

            // Fails unless the date is before the return already entered for this trip.
            if (!Utility.isDataMinore("", datetime, App.GB.tabellaRientro, id_viaggio))
            {
                if (!muto)
                    MessageBoxEx.Show("Inserire una data precedente al Rientro già compilato: " + Utility.selectDataMax("", App.GB.tabellaRientro, id_viaggio).ToString(), "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                lblErrore.Content = "Inserire una data precedente al Rientro già compilato";
                return false;
            }

            // With App.GB.pregressoViaggioAbilitato set, the range check uses isDataInPregresso
            // with "RTP". Otherwise a gap of more than 24 hours from the system clock asks the
            // user, unless App.GB.correzione is set, and only "No" rejects.
            if (App.GB.pregressoViaggioAbilitato && !muto)
            {
                if (!await Utility.isDataInPregresso(datetime, "RTP", true))
                    return false;
            }
            else
            {
                if (!muto)
                {
                    if (!Utility_di_validazione.isMaggioreMinore24hDataOraOdierna(datetime).Equals("") && !App.GB.correzione)
                        if (MessageBoxEx.Show("La data impostata ha un valore che differisce di più di 24 ore da quella di sistema, continuare?", "Verifica dati di Partenza", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "") == MessageBoxResult.No)
                            return false;
                }
            }
            // Clears any earlier error once every check has passed.
            lblErrore.Content = "";
            return true;
        }
        
        private void impostaDataGER()
        {
            // Adding one minute puts the default just after the last catch record, e.g. a last
            // record at 10:59 prefills 11:00.
            DateTime dataUltimo = Utility.getUltimaDaTi(App.GB.tabellaPesca).AddMinutes(1);
            dataGER.SelectedDate = dataUltimo;
            // HH and mm give two-digit 24-hour values, e.g. "08" and "05".
            tbOra.Text = dataUltimo.ToString("HH");
            tbMinuti.Text = dataUltimo.ToString("mm");
        }
        
        private void impostaCoordinateGER()
        {
            // In this mode the position fields and hemisphere boxes are left untouched.
            if (App.GB.pregressoViaggioAbilitato)
                return;
            
            // Prefills only when all eight shared strings are non-empty; orientLat and orientLong
            // are not checked.
            if (!App.GB.latitudineGradiMinSec.Equals("") && !App.GB.longitudineGradiMinSec.Equals("") &&
                !App.GB.gradiLat.Equals("") && !App.GB.minutiLat.Equals("") && !App.GB.secondiLat.Equals("") &&
                !App.GB.gradiLong.Equals("") && !App.GB.minutiLong.Equals("") && !App.GB.secondiLong.Equals(""))
            {
                // Set true whenever the shared position is copied into the fields.
                App.GB.flagPosizioneGPSRigetto = true;
                latitudineGER.Text = App.GB.latitudineGradiMinSec;
                tbGradiLatGER.Text = App.GB.gradiLat;
                tbMinutiLatGER.Text = App.GB.minutiLat;
                tbSecondiLatGER.Text = App.GB.secondiLat;
                cbLatGER.Text = App.GB.orientLat;
                longitudineGER.Text = App.GB.longitudineGradiMinSec;
                tbGradiLongGER.Text = App.GB.gradiLong;
                tbMinutiLongGER.Text = App.GB.minutiLong;
                tbSecondiLongGER.Text = App.GB.secondiLong;
                cbLongGER.Text = App.GB.orientLong;
            }
            else
            {
                // Without a full shared position, only the hemispheres get defaults and the
                // numeric fields stay empty.
                cbLatGER.Text = "N";
                cbLongGER.Text = "E";
            }
        }
        
        private void tbOra_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Boolean handled = false;
            // Any non-digit input is rejected outright.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            handled = regex.IsMatch(e.Text);

            if (handled == false)
            {
                // Tests the text that would result from appending the typed digits, ignoring caret
                // and selection: "2" then "3" gives 23 and is accepted, "2" then "4" gives 24 and
                // is rejected.
                if (Convert.ToInt32(this.tbOra.Text + e.Text) > -1 && Convert.ToInt32(this.tbOra.Text + e.Text) < 24)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        private void tbMinuti_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Boolean handled = false;
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            handled = regex.IsMatch(e.Text);

            if (handled == false)
            {
                // Same rule for minutes: "5" then "9" gives 59 and is accepted, "6" then "0" gives
                // 60 and is rejected.
                if (Convert.ToInt32(this.tbMinuti.Text + e.Text) > -1 && Convert.ToInt32(this.tbMinuti.Text + e.Text) < 60)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Each change handler below reruns AbilitaConferma, so Continue follows the current
        /// contents of every field.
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
        /// Reacts when the drop-down closes, so a hemisphere picked from the list updates Continue.
        /// </summary>
        private void cbLatGER_DropDownClosed(object sender, EventArgs e)
        {
            AbilitaConferma();
        }

        private void cbLongGER_DropDownClosed(object sender, EventArgs e)
        {
            AbilitaConferma();
        }

        private void dataGER_CalendarClosed(object sender, RoutedEventArgs e)
        {
            AbilitaConferma();
        }

    }
}
