/*
 * Runs the WPF form where the user enters the date, time and degree-minute-second position of a
 * rigetto, prefilled from the GPS values in App.GB or from a stored unsent record. The main view
 * sends plain text messages to this control. "Continua" validates the fields, copies them into
 * App.GB and saves them through DL_MV2J_DIS, then moves to the species list. "Indietro" clears the
 * rigetto globals and returns to the rigetto list. State is shared through App.GB, so the
 * constructor, Loaded handler and Conferma depend on values set by other pages.
 */
using elneTo.businessLayer;
using System;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using elneTo.Views;
using elneTo.dataLayer;
using elneTo.core;
using elneTo;
using System.Drawing.Printing;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlRigetto.xaml
    /// </summary>
    public partial class UserControlRigetto : UserControl
    {
        /// <summary>
        /// Subscribes MessageHandler to the current MainView's NewMessage event. In this control
        /// the subscription is removed only by the "Unload" message.
        /// </summary>
        public UserControlRigetto()
        {
            InitializeComponent();

            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler; //Abilitazione listener per gli eventi di MainView
            
            //Setup della pagina in funzione dell'utente e dell'architettura
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Operazione di Rigetto", "", ""); //Fai vedere il tasto Indietro

            // Saves the current view state into App.GB.BackViewState after SetupPagina has
            // configured the page title and buttons.
            App.GB.BackViewState = App.GB.ViewState;

            // Field enablement is decided once here. Nothing else in this control toggles it.
            AbilitaControlliWhiteList();
        }

        /// <summary>
        /// Dispatches on exact message text. "Aux" and any unrecognized message are ignored.
        /// </summary>
        public void MessageHandler(String message)
        {
            if (message == "Continua")
            {
                // Conferma is async void, so this handler returns before validation and saving
                // have finished.
                Conferma();
            }
            else if (message == "Indietro")
            {
                Indietro();
            }
            else if(message == "Aux"){ }
            else if (message == "Unload")
            {
                // Detaches from paginaPadre rather than pagina. If paginaPadre is null, the
                // handler stays subscribed.
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        /// <summary>
        /// The nine date, time and coordinate inputs are editable when abilitazioneInWhiteList is
        /// "S" or pregresso mode is on. Otherwise they are locked to the prefilled values. The N/S
        /// and E/W combo boxes are not touched here.
        /// </summary>
        private void AbilitaControlliWhiteList()
        {
            //Campi abilitati se sei in whitelist
            if (App.GB.abilitazioneInWhiteList == "S" || App.GB.pregressoViaggioAbilitato)
            {
                tbOra.IsEnabled = true;
                tbMinuti.IsEnabled = true;

                tbGradiLatRigetto.IsEnabled = true;
                tbGradiLongRigetto.IsEnabled = true;
                tbMinutiLatRigetto.IsEnabled = true;
                tbMinutiLongRigetto.IsEnabled = true;
                tbSecondiLatRigetto.IsEnabled = true;
                tbSecondiLongRigetto.IsEnabled = true;

                dataRigetto.IsEnabled = true;
            }
            //Campi disabilitati se non sei in whitelist
            else
            {
                tbOra.IsEnabled = false;
                tbMinuti.IsEnabled = false;

                tbGradiLatRigetto.IsEnabled = false;
                tbGradiLongRigetto.IsEnabled = false;
                tbMinutiLatRigetto.IsEnabled = false;
                tbMinutiLongRigetto.IsEnabled = false;
                tbSecondiLatRigetto.IsEnabled = false;
                tbSecondiLongRigetto.IsEnabled = false;
                dataRigetto.IsEnabled = false;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Shows the GMT offset before filling the fields.
            lblGMT.Content = App.GB.GMT_DEP;
            // Prefills from GPS first, so the stored record loaded below can overwrite those
            // values.
            popolaCampiRigetto();

            //Carica rigetti multipli non salvati (quando l'utente rientra all'interno della pagina)
            if (!App.GB.primoRigetto)
            {
                // On re-entry (primoRigetto false), the record identified by
                // progressivoRigettoMultiplo replaces the GPS prefill.
                impostaRigettoNonInviato(App.GB.progressivoRigettoMultiplo);
            }
        }

        private bool verificaRigettoNonInviato()
        {
            DL_MV2J_DIS DL_MV2J_DIS_Obj = new DL_MV2J_DIS();
            // Returns whatever the data layer reports about an existing unsent rigetto. It does
            // not load the record.
            return DL_MV2J_DIS_Obj.esisteRigettoNonInviato();
        }

        //Popolamento dati di Rigetto
        private void popolaCampiRigetto()
        {

            // In pregresso mode the date and time are not taken from the GPS clock and are left
            // for the user to type.
            if(!App.GB.pregressoViaggioAbilitato) impostaDataRigetto();
            impostaCoordinateRigetto();
        }

        /// <summary>
        /// Concatenates the field texts without separators. For example, degrees "45", minutes
        /// "30", seconds "15" and "N" become "453015N". The date is stored as the DatePicker's
        /// displayed text.
        /// </summary>
        private void popolaVariabiliGlobaliRigetto()
        {
            //Data
            App.GB.dataRigetto = dataRigetto.Text;

            //Ora
            App.GB.oraRigetto = tbOra.Text + ":" + tbMinuti.Text;

            //Latitudine (GDM)
            App.GB.latitudineRigetto = tbGradiLatRigetto.Text + tbMinutiLatRigetto.Text + tbSecondiLatRigetto.Text + cbLatRigetto.Text;

            //Longitudine (GDM)
            App.GB.longitudineRigetto = tbGradiLongRigetto.Text + tbMinutiLongRigetto.Text + tbSecondiLongRigetto.Text + cbLongRigetto.Text;

            //Flag differenza posizione
            App.GB.flagPosizioneRigetto = false;
            // Any difference from the GPS strings marks the position as manually changed and
            // clears the GPS-origin flag. This also happens when the GPS strings are empty. When
            // they match, flagPosizioneGPSRigetto keeps whatever impostaCoordinateRigetto set.
            if (!App.GB.latitudineGradiMinSec.Equals(App.GB.latitudineRigetto) || !App.GB.longitudineGradiMinSec.Equals(App.GB.longitudineRigetto))
            {
                App.GB.flagPosizioneRigetto = true;
                App.GB.flagPosizioneGPSRigetto = false;
            }

        }

        private void impostaDataRigetto()
        {
            //Data letta dal GPS inserita come valore di default
            DateTime dataTime = App.GB.gpsLocalTime;

            // Formats the time as two-digit 24-hour text, so 14:05 gives "14" and "05".
            tbOra.Text = dataTime.ToString("HH");
            tbMinuti.Text = dataTime.ToString("mm");
            dataRigetto.SelectedDate = dataTime.Date;
        }

        private void impostaCoordinateRigetto()
        {
            //imposta le coordinate nei particolare di dettaglio del viaggio
            if (!App.GB.latitudineGradiMinSec.Equals("") && !App.GB.longitudineGradiMinSec.Equals("") && ((!App.GB.gradiLat.Equals("")) && (!App.GB.minutiLat.Equals("")) && (!App.GB.secondiLat.Equals("")) && (!App.GB.gradiLong.Equals("")) && (!App.GB.minutiLong.Equals("")) && (!App.GB.secondiLong.Equals(""))))
            {
                // This flag is set even in pregresso mode, where caricaLatitudineLongitudine
                // returns without filling the fields.
                App.GB.flagPosizioneGPSRigetto = true;
                latitudineRigetto.Text = App.GB.latitudineGradiMinSec;
                longitudineRigetto.Text = App.GB.longitudineGradiMinSec;
                caricaLatitudineLongitudine(App.GB.gradiLat, App.GB.minutiLat, App.GB.secondiLat, App.GB.orientLat, App.GB.gradiLong, App.GB.minutiLong, App.GB.secondiLong, App.GB.orientLong);
            }
            else
            {
                // Without a usable GPS fix, only the hemispheres get defaults (N and E). The
                // numeric fields stay blank, which keeps Continue disabled.
                cbLatRigetto.Text = "N";
                cbLongRigetto.Text = "E";

            }
        }

        /// <summary>
        /// Loads a stored rigetto by progressivo. When a row exists, the form switches to edit mode
        /// (isNuovoRigetto false) and remembers the PROGR key used later by the save path.
        /// </summary>
        private void impostaRigettoNonInviato(string progressivo)
        {

            DL_MV2J_DIS DL_MV2J_DIS_Obj = new DL_MV2J_DIS();

            DataSet DS = DL_MV2J_DIS_Obj.selectRigettoSingolo(progressivo);

            //Campi di dettaglio dell'AI
            if (DS.Tables.Count != 0)
            {
                if (DS.Tables[0].Rows.Count != 0)
                {

                    App.GB.isNuovoRigetto = false;

                    App.GB.progressivoRigetto = DS.Tables[0].Rows[0]["PROGR"].ToString();

                    string LT = DS.Tables[0].Rows[0]["LT"].ToString();
                    string LG = DS.Tables[0].Rows[0]["LG"].ToString();

                    // Parses the stored coordinates by fixed position: LT is DDMMSSH (7
                    // characters) and LG is DDDMMSSH (8 characters). For example, "453015N" gives
                    // "45", "30", "15", "N", and "0123045E" gives "012", "30", "45", "E". Shorter
                    // strings make Substring throw ArgumentOutOfRangeException.
                    caricaLatitudineLongitudine(LT.Substring(0, 2), LT.Substring(2, 2), LT.Substring(4, 2), LT.Substring(6, 1), LG.Substring(0, 3), LG.Substring(3, 2), LG.Substring(5, 2), LG.Substring(7, 1));

                    //oretta
                    DateTime DA_TI = (DateTime)DS.Tables[0].Rows[0]["DA_TI"];
                    // The cast requires DA_TI to hold a DateTime. A DBNull value would throw
                    // InvalidCastException.
                    dataRigetto.SelectedDate = DA_TI.Date;
                    tbOra.Text = DA_TI.ToString("HH", new CultureInfo("it-IT"));
                    tbMinuti.Text = DA_TI.ToString("mm", new CultureInfo("it-IT"));
                }
            }
        }

        private void caricaLatitudineLongitudine(string gLat, string mLat, string sLat, string pLat, string gLong, string mLong, string sLong, string pLong)
        {
            // In pregresso mode neither GPS nor stored coordinates are written into the fields.
            if (App.GB.pregressoViaggioAbilitato) return;

            //AREE
            tbGradiLatRigetto.Text = gLat;
            tbMinutiLatRigetto.Text = mLat;
            tbSecondiLatRigetto.Text = sLat;
            cbLatRigetto.Text = pLat;

            tbGradiLongRigetto.Text = gLong;
            tbMinutiLongRigetto.Text = mLong;
            tbSecondiLongRigetto.Text = sLong;
            cbLongRigetto.Text = pLong;
        }

        private void Indietro()
        {
            //Ripristino le variabili di dettaglio rigetto e il contatore generale rigetti multipli
            Utility.resetVariabiliGlobaliRigetto();

            // Clears the multi-rigetto progress and reload flag before leaving, so a later visit
            // does not reuse this record's key.
            App.GB.primoRigetto = false;
            App.GB.progressivoRigettoMultiplo = "";
            App.GB.caricaAggiornaRigetto = false;
            // Navigates back to the rigetto list through the ViewState singleton.
            ViewState.getInstance().getViewState_STATIC(path.LISTARIGETTO, "GDB", "vs=", App.GB.pagina);
        }


        //Se è tutto ok
        private async void Conferma()
        {
            // The globals are filled only after every validation step passes, so a rejected form
            // leaves App.GB unchanged.
            if (await validaDatiInseriti())
            {

                popolaVariabiliGlobaliRigetto();
                DL_MV2J_DIS DL_MV2J_DIS_Obj = new DL_MV2J_DIS();
                // The date/time argument is the DatePicker text, a space and "HH:mm" built from
                // the two time fields.
                bool result = DL_MV2J_DIS_Obj.manageRigetto(App.GB.progressivoRigettoMultiplo, App.GB.cf, App.GB.dataRigetto + " " + App.GB.oraRigetto, App.GB.latitudineRigetto, App.GB.longitudineRigetto, App.GB.flagPosizioneRigetto, App.GB.ir);

                // When manageRigetto returns false, the user stays on this page with no message
                // from this method.
                if (result)
                {
                    ViewState.getInstance().getViewState_STATIC(path.LISTASPECIERIGETTO, "GDB", "test=ciao", App.GB.pagina);
                }
            }
        }

        /// <summary>
        /// Runs the checks in order and returns false at the first failure. Empty hour or minute
        /// fails silently. SelectedDate.Value assumes a date is chosen, and AbilitaConferma keeps
        /// Continue disabled while the date text is empty.
        /// </summary>
        private async Task<bool> validaDatiInseriti()
        {
            //CONTROLLO INSERIMENTO DATA/ORA
            if (String.IsNullOrEmpty(tbOra.Text) || String.IsNullOrEmpty(tbMinuti.Text)) return false;

            // Hours and minutes are not zero-padded. If the user typed "7" and "5", the string
            // ends in " 7:5".
            string datetime = dataRigetto.SelectedDate.Value.ToString("dd/MM/yyyy", new CultureInfo("it-IT")) + " " + tbOra.Text + ":" + tbMinuti.Text;

            string verificaDatOra = Utility_di_validazione.checkCorrettezzaDataOra(dataRigetto.SelectedDate.Value.ToString("dd/MM/yyyy", new CultureInfo("it-IT")), tbOra.Text + ":" + tbMinuti.Text);
            // An empty result means the date and time are valid. Otherwise the returned text is
            // shown as the error.
            if (!Utility_di_validazione.isEmpty(verificaDatOra))
            {
                MessageBoxEx.Show(verificaDatOra, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
                return false;
            }

            string id_viaggio = Utility.getIdTrip();

            // Rejects the entry when isDataMinore reports it against the departure table. The
            // message shows the latest departure date for this trip.
            if (Utility.isDataMinore("", datetime, App.GB.tabellaPartenza, id_viaggio))
            {
                MessageBoxEx.Show("Inserire una data successiva alla Partenza già compilata: " + Utility.selectDataMax("", App.GB.tabellaPartenza, id_viaggio), "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
                return false;
            }

            // Uses the opposite outcome for the return table: the entry must test as earlier than
            // the recorded rientro, or it is rejected.
            if (!Utility.isDataMinore("", datetime, App.GB.tabellaRientro, id_viaggio))
            {
                MessageBoxEx.Show("Inserire una data precedente al Rientro già compilato: " + Utility.selectDataMax("", App.GB.tabellaRientro, id_viaggio), "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
                return false;
            }

            //CTRL: Un viaggio non può essere in futuro
            if (App.GB.pregressoViaggioAbilitato)
            {
                // In pregresso mode the "RTP" check decides on its own whether to continue. This
                // method shows no message of its own for this case.
                if (!await Utility.isDataInPregresso(datetime, "RTP"/*Rigetto*/, true)) return false;
            }
            //Avviso se data è troppo distante da quella di sistema (+/- 24H)
            else
            {
                // A non-empty result means the entry differs from system time by more than 24
                // hours. The warning is skipped when App.GB.correzione is set, and answering Yes
                // continues.
                if (!Utility_di_validazione.isMaggioreMinore24hDataOraOdierna(datetime).Equals("") && !App.GB.correzione)
                {
                    if (MessageBoxEx.Show("La data impostata ha un valore che differisce di più di 24 ore da quella di sistema, continuare?", "Verifica dati di Partenza", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "") == MessageBoxResult.No) return false;
                }

            }

            // Checks the degree, minute, second and hemisphere controls together. A non-empty
            // message is shown as an error and blocks saving.
            string msg = Utility_di_validazione.verificaCoordinateAree(tbGradiLatRigetto, tbMinutiLatRigetto, tbSecondiLatRigetto, cbLatRigetto, tbGradiLongRigetto, tbMinutiLongRigetto, tbSecondiLongRigetto, cbLongRigetto);
            
            if (!Utility_di_validazione.isEmpty(msg))
            {
                MessageBoxEx.Show(msg, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
                return false;
            }

            return true;
        }

        //INPUT REGEX
        private void tbOra_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool validate = false;
            // Rejects any non-digit text. Otherwise it checks the current text with the typed text
            // appended. For example, "2" then "3" makes 23, which is allowed, while "2" then "4"
            // makes 24, which is rejected. Leading zeros pass because the value is compared
            // numerically.
            Regex regex = new Regex("[^0-9]+");
            validate = regex.IsMatch(e.Text);

            if (!validate)
            {
                if (Convert.ToInt32(tbOra.Text + e.Text) > -1 && Convert.ToInt32(tbOra.Text + e.Text) < 24)
                {
                    e.Handled = false;
                    return;
                }
            }

            e.Handled = true;

        }

        private void tbMinuti_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool validate = false;
            // Same filter as the hour field, with minutes limited to 0–59.
            Regex regex = new Regex("[^0-9]+");
            validate = regex.IsMatch(e.Text);

            if (!validate)
            {
                if (Convert.ToInt32(tbMinuti.Text + e.Text) > -1 && Convert.ToInt32(tbMinuti.Text + e.Text) < 60)
                {
                    e.Handled = false;
                    return;
                }
            }

            e.Handled = true;
        }




        private void tbGradiLatRigetto_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool validate = false;
            // Latitude degrees are limited to 0–90.
            Regex regex = new Regex("[^0-9]+");
            validate = regex.IsMatch(e.Text);

            if (!validate)
            {
                if (Convert.ToInt32(tbGradiLatRigetto.Text + e.Text) > -1 && Convert.ToInt32(tbGradiLatRigetto.Text + e.Text) < 91)
                {
                    e.Handled = false;
                    return;
                }
            }

            e.Handled = true;

        }

        private void tbMinutiLatRigetto_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool validate = false;
            // Latitude minutes are limited to 0–59.
            Regex regex = new Regex("[^0-9]+");
            validate = regex.IsMatch(e.Text);

            if (!validate)
            {
                if (Convert.ToInt32(tbMinutiLatRigetto.Text + e.Text) > -1 && Convert.ToInt32(tbMinutiLatRigetto.Text + e.Text) < 60)
                {
                    e.Handled = false;
                    return;
                }
            }

            e.Handled = true;
        }

        private void tbSecondiLatRigetto_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool validate = false;
            // Latitude seconds use an upper bound of 61, so 60 is accepted.
            Regex regex = new Regex("[^0-9]+");
            validate = regex.IsMatch(e.Text);

            if (!validate)
            {
                if (Convert.ToInt32(tbSecondiLatRigetto.Text + e.Text) > -1 && Convert.ToInt32(tbSecondiLatRigetto.Text + e.Text) < 61)
                {
                    e.Handled = false;
                    return;
                }
            }

            e.Handled = true;
        }

        private void tbGradiLongRigetto_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool validate = false;
            // Longitude degrees are limited to 0–180, so three digits such as "179" pass.
            Regex regex = new Regex("[^0-9]+");
            validate = regex.IsMatch(e.Text);

            if (!validate)
            {
                if (Convert.ToInt32(tbGradiLongRigetto.Text + e.Text) > -1 && Convert.ToInt32(tbGradiLongRigetto.Text + e.Text) < 181)
                {
                    e.Handled = false;
                    return;
                }
            }

            e.Handled = true;
        }

        private void tbMinutiLongRigetto_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool validate = false;
            // Longitude minutes are limited to 0–59.
            Regex regex = new Regex("[^0-9]+");
            validate = regex.IsMatch(e.Text);

            if (!validate)
            {
                if (Convert.ToInt32(tbMinutiLongRigetto.Text + e.Text) > -1 && Convert.ToInt32(tbMinutiLongRigetto.Text + e.Text) < 60)
                {
                    e.Handled = false;
                    return;
                }
            }

            e.Handled = true;

        }

        private void tbSecondiLongRigetto_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool validate = false;
            // Longitude seconds also accept 60.
            Regex regex = new Regex("[^0-9]+");
            validate = regex.IsMatch(e.Text);

            if (!validate)
            {
                if (Convert.ToInt32(tbSecondiLongRigetto.Text + e.Text) > -1 && Convert.ToInt32(tbSecondiLongRigetto.Text + e.Text) < 61)
                {
                    e.Handled = false;
                    return;
                }
            }

            
            e.Handled = true;
        }

        /// <summary>
        /// Disables Continue first, then re-enables it only when all nine text inputs and the date
        /// text are non-empty. The hemisphere combo boxes are not checked.
        /// </summary>
        private void AbilitaConferma(object sender, TextChangedEventArgs e)
        {
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;

            if (tbGradiLatRigetto.Text.Length == 0 || tbGradiLongRigetto.Text.Length == 0 || tbMinuti.Text.Length == 0 || tbMinutiLatRigetto.Text.Length == 0 ||
                tbMinutiLongRigetto.Text.Length == 0 || tbOra.Text.Length == 0 || tbSecondiLatRigetto.Text.Length == 0 || tbSecondiLongRigetto.Text.Length == 0 || dataRigetto.Text.Length == 0) return;

            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
        }
        /// <summary>
        /// RoutedEventArgs overload with the same check, so handlers for non-TextChanged events can
        /// share the logic.
        /// </summary>
        private void AbilitaConferma(object sender, RoutedEventArgs e)
        {
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;

            if (tbGradiLatRigetto.Text.Length == 0 || tbGradiLongRigetto.Text.Length == 0 || tbMinuti.Text.Length == 0 || tbMinutiLatRigetto.Text.Length == 0 ||
                tbMinutiLongRigetto.Text.Length == 0 || tbOra.Text.Length == 0 || tbSecondiLatRigetto.Text.Length == 0 || tbSecondiLongRigetto.Text.Length == 0 || dataRigetto.Text.Length == 0) return;

            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
        }
    }
}
