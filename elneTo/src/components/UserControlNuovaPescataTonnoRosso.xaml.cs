/*
 * Implements a WPF form for recording one bluefin tuna fishing operation within the current trip,
 * driven by "Continua", "Indietro", "Aux" and "Unload" messages raised by the main view. Choosing
 * a gear in the combo runs ricarica, which loads the gear's flags into Flag_num_operazioni and
 * Flag_durata; AbilitaConferma and verificaDatiInseriti later read those flags to decide whether
 * the operations count and duration are required. On confirm, Conferma validates the inputs and
 * then fills areaGSA, areaGFCM and zonaFao through calculateAree. It then inserts the fishing
 * record, its detail row and a FCVT or FCVO row, and navigates to the next view. The
 * PreviewTextInput handlers restrict the time and coordinate boxes to digits within range, and
 * clear the area boxes so the areas are worked out again from the new position.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using System.Threading.Tasks;
using elneTo.businessLayer;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlNuovaPescataTonnoRosso.xaml
    /// </summary>
    public partial class UserControlNuovaPescataTonnoRosso : UserControl
    {
        // A seconda del tipo di attrezzo viene inserito o il flag della tabella FCVT o della FCVO
        private DL_MV2J_FAR far;
        /// <summary>
        /// Created in the constructor; Conferma inserts a FCVT row through it for palangaro gear
        /// and whenever the transshipment checkbox is checked.
        /// </summary>
        private DL_MV2JFCVT dlMv2jfcvt;
        /// <summary>
        /// Created in the constructor; Conferma uses it only for non-palangaro gear when the
        /// transshipment checkbox is unchecked.
        /// </summary>
        private DL_MV2JFCVO dlMv2jfcvo;
        /// <summary>
        /// Filled by calculateAree; stays "" when the FAO zone is outside the Mediterranean, and
        /// Conferma passes that value unchanged to the inserts.
        /// </summary>
        public String areaGSA;
        /// <summary>
        /// Set by calculateAree, either from the coordinates or from the manually entered code
        /// after it is checked.
        /// </summary>
        public String areaGFCM;
        /// <summary>
        /// Set by calculateAree; also copied into App.GB.zonaFAOSpeciePescata after a successful
        /// insert.
        /// </summary>
        public String zonaFao;
        /// <summary>
        /// "S" makes the operations count mandatory; read from the gear details in ricarica and
        /// kept from the previous gear if the details query returns no row.
        /// </summary>
        public String Flag_num_operazioni;
        /// <summary>
        /// "S" makes the duration mandatory; same source and lifetime as Flag_num_operazioni.
        /// </summary>
        public String Flag_durata;

        // Variabile booleanda utilizzata come flag, nella funzione "Conferma", per capire se almeno uno dei campi della latitudine / longitudine
        // è stato modificato. Di default ha valore 0, quindi la posizione deve essere ricalcolata
        // ad ogni nuova pescata
        private String flagPosizione = "0";

        /// <summary>
        /// Holds the gear-detail DataSet last loaded by ricarica.
        /// </summary>
        private DataSet ds;
        /// <summary>
        /// Used by ricarica for selectAtt2All; Jfo creates its own separate instance.
        /// </summary>
        private DL_MV2JATT2 att = new DL_MV2JATT2();

        #region MessageHandling

        public UserControlNuovaPescataTonnoRosso()
        {
            // InitializeComponent must run first, because the steps below and
            // AbilitaControlliWhiteList reach named controls.
            InitializeComponent();

            ((Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<String>(MessageHandler);

            // Configures the shared page frame with this form's title and a "CONFERMA" button
            // label.
            Webpart.SetupPagina(true, false, false, true, false, true,
                                "", "Dichiarazione di Operazioni di Pesca Tonno Rosso", "CONFERMA", "");

            // Keeps the current view state as the back state before this form takes over.
            App.GB.BackViewState = App.GB.ViewState;

            far = new DL_MV2J_FAR();
            dlMv2jfcvt = new DL_MV2JFCVT();
            dlMv2jfcvo = new DL_MV2JFCVO();

            // Called last so the enabled state set here is the one the user first sees.
            AbilitaControlliWhiteList();
        }

        /// <summary>
        /// Dispatches the page-level commands: "Continua" runs the full confirm flow, "Indietro"
        /// asks before leaving, "Aux" is ignored, and "Unload" detaches this handler.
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
                // Detaching only happens when a parent page is set; otherwise the subscription
                // stays in place.
                if (App.GB.paginaPadre != null)
                    ((Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -=
                        MessageHandler;
            }
        }

        #endregion

        private void AbilitaControlliWhiteList()
        {
            // Date, time and coordinates are editable only for whitelisted users ("S") or when
            // entering past-trip data; otherwise they stay read-only with the values filled in by
            // UserControl_Loaded.
            if (App.GB.abilitazioneInWhiteList == "S" || App.GB.pregressoViaggioAbilitato)
            {
                tbOra.IsEnabled = true;
                tbMinuti.IsEnabled = true;

                dataPescata.IsEnabled = true;

                tbGradiLat.IsEnabled = true;
                tbGradiLong.IsEnabled = true;
                tbMinutiLong.IsEnabled = true;
                tbSecondiLat.IsEnabled = true;
                tbSecondiLong.IsEnabled = true;
                cbLat.IsEnabled = true;
                cbLong.IsEnabled = true;
            }
            else
            {
                tbOra.IsEnabled = false;
                tbMinuti.IsEnabled = false;

                dataPescata.IsEnabled = false;

                tbGradiLat.IsEnabled = false;
                tbGradiLong.IsEnabled = false;
                tbMinutiLat.IsEnabled = false;
                tbMinutiLong.IsEnabled = false;
                tbSecondiLat.IsEnabled = false;
                tbSecondiLong.IsEnabled = false;
                cbLat.IsEnabled = false;
                cbLong.IsEnabled = false;
            }
        }

        #region Eventi Griglie
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The stored departure position is copied only when both combined strings and all six
            // degree/minute/second parts are non-empty; if any part is missing the boxes stay
            // blank and only the hemispheres get defaults.
            if (!App.GB.latitudineGradiMinSec.Equals("") && !App.GB.longitudineGradiMinSec.Equals("") &&
                (!App.GB.gradiLat.Equals("") && !App.GB.minutiLat.Equals("") && !App.GB.secondiLat.Equals("") &&
                !App.GB.gradiLong.Equals("") && !App.GB.minutiLong.Equals("") && !App.GB.secondiLong.Equals("")))
            {
                caricaLatitudineLongitudine(App.GB.gradiLat, App.GB.minutiLat, App.GB.secondiLat, App.GB.orientLat,
                                            App.GB.gradiLong, App.GB.minutiLong, App.GB.secondiLong, App.GB.orientLong);
            }
            else
            {
                // Default hemispheres are north and east when no stored position exists.
                cbLat.Text = "N";
                cbLong.Text = "E";
            }

            // GPS local date and time prefill the form only outside past-trip mode, where the user
            // types them in.
            if (!String.IsNullOrEmpty(App.GB.gpsLocalTimeCompleta))
            {
                if (!App.GB.pregressoViaggioAbilitato)
                {
                    dataPescata.SelectedDate = App.GB.gpsLocalData;
                    tbOra.Text = App.GB.gpsLocalTimeOra;
                    tbMinuti.Text = App.GB.gpsLocalTimeMinuti;
                }             
                    
            }
            

            // Starts with transshipment selected; ricarica checks the box again on every gear
            // change.
            cbxCvt.IsChecked = true;
        }

        /// <summary>
        /// %%%%%%%%%%%%%%%%% Verifica se è possibile utilizzare la rete a circuizione consentendo il trasbordo %%%%%%%%%%%%%  
        /// </summary>
        private Boolean Jfo(String cod_attrezzo)
        {
            // Asks the gear table whether this gear type allows a purse seine with transshipment;
            // the result only drives the visibility of cbxCvt in ricarica.
            DL_MV2JATT2 att = new DL_MV2JATT2();
            return att.IsJFO(cod_attrezzo);
        }

        #endregion

        /// <summary>
        /// Runs on every gear selection change, re-reading the selected row's GE, CODE1 and GES_GER
        /// columns, updating panels and mandatory markers, and finally re-evaluating the confirm
        /// button.
        /// </summary>
        private void ricarica(object sender, SelectionChangedEventArgs e)
        {
            DataRowView rowView = (DataRowView)cbListaAttrezzi.SelectedItem;
            String gesGer = rowView["GE"].ToString();
            String codTipoAttrezzo = rowView["CODE1"].ToString();

            // The operations and duration panel is shown only when GES_GER is "0";
            // verificaDatiInseriti and AbilitaConferma check those fields only while it is
            // visible.
            if (rowView["GES_GER"].ToString().Equals("0"))
            {
                infoPanel.Visibility = Visibility.Visible;
            }
            else
            {
                infoPanel.Visibility = Visibility.Hidden;
            }

            // For a JFO gear the transshipment checkbox is shown so the user can clear it; for
            // other gear it is hidden but still checked, so Conferma then picks the FCVT path.
            if (Jfo(codTipoAttrezzo))
            {
                cbxCvt.Visibility = Visibility.Visible;
                cbxCvt.IsChecked = true;
            }
            else
            {
                cbxCvt.Visibility = Visibility.Hidden;
                cbxCvt.IsChecked = true;
            }
        // Loads the gear details keyed by GE; the first row supplies the two mandatory-field
        // flags.
        ds = att.selectAtt2All(gesGer);

 if (ds.Tables.Count != 0)
{
    // With no detail row the user is warned, and the flags keep whatever values they had from the
    // previous gear (null on the first selection).
    if (ds.Tables[0].Rows.Count != 0)
    {
        Flag_num_operazioni = ds.Tables[0].Rows[0]["FLAG_NUM_OPERAZIONI_JFO"].ToString();
        Flag_durata = ds.Tables[0].Rows[0]["FLAG_DURATA_DU"].ToString();
    }
    else
    {
        MessageBoxEx.Show("Errore sulla ricerca dei dettagli dell'attrezzo",
                        "Attrezzi",
                        MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
    }

}

// The mandatory style and the trailing asterisk in the label mark the field as required; removing
// the style returns the box to its default look.
if (Flag_num_operazioni == "S")
{
    numOperazioni.Style = (Style) this.FindResource("TextBoxStyleMandatory");
    labelNumOp.Content = "Num Operazioni * ";
}
else
{
    numOperazioni.Style = null;
    labelNumOp.Content = "Num Operazioni";
}

if (Flag_durata == "S")
{
    durata.Style = (Style)this.FindResource("TextBoxStyleMandatory");
    labelDurata.Content = "Tempo pesca (ore) * ";
}
else
{
    durata.Style = null;
    labelDurata.Content = "Tempo pesca (ore)";
}
            // The mandatory flags may have changed, so the confirm button state is computed again.
            AbilitaConferma();
        }

        private async Task<Boolean> verificaDatiInseriti()
        {
            // Field checks further down set result to false without returning, so several messages
            // can appear in one pass; the date, time and coordinate checks above them return at
            // once.
            Boolean result = true;
            // The gear is read before any check, but its null case is only reported after the
            // date, time and coordinate checks pass.
            DataRowView data = (DataRowView)cbListaAttrezzi.SelectedItem;
            // Modifiche fuso orario
            String datetimeValue = dataPescata.SelectedDate.GetValueOrDefault().ToString("dd/MM/yyyy",
                                                                           System.Globalization.CultureInfo
                                                                                 .CreateSpecificCulture("it-IT")) + " " +
                                   tbOra.Text
                                   + ":" + tbMinuti.Text;

            // The date and time format check uses the raw picker text plus "HH:MM" and runs before
            // any comparison that relies on datetimeValue.
            String msg = Utility_di_validazione.checkCorrettezzaDataOra(dataPescata.Text, tbOra.Text + ":" + tbMinuti.Text);

            string controlloCoordinate = Utility_di_validazione.checkCorrettezzaCoordinateNew(tbGradiLat, tbMinutiLat, tbSecondiLat, cbLat, tbGradiLong,
                                                                        tbMinutiLong, tbSecondiLong, cbLong);

            if (!Utility_di_validazione.isEmpty(msg))
            {
                MessageBoxEx.Show(msg, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }

            // 1) Controlla ID_VIAGGIO
            String id_viaggio = Utility.getIdTrip();

            // Per the messages, the operation must fall after the departure already entered for
            // this trip and before the return; each failure shows the stored boundary from
            // selectDataMax.
            if (Utility.isDataMinore("", datetimeValue, App.GB.tabellaPartenza, id_viaggio))
            {
                MessageBoxEx.Show("Inserire una data successiva alla Partenza già compilata: " +
                                  Utility.selectDataMax("", App.GB.tabellaPartenza, id_viaggio).ToString(),
                                  "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }

            // 2) Controlla IR
            if (!Utility.isDataMinore("", datetimeValue, App.GB.tabellaRientro, id_viaggio))
            {
                MessageBoxEx.Show("Inserire una data precedente al Rientro già compilato: " +
                                  Utility.selectDataMax("", App.GB.tabellaRientro, id_viaggio).ToString(),
                                  "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }

            // In past-trip mode the date is checked against the past-trip window instead of the
            // 24-hour rule; that check can return false without a message from this method.
            if (App.GB.pregressoViaggioAbilitato)
            {
                if ( !await Utility.isDataInPregresso(datetimeValue, "RTP", true))
                    return false;
            }
            else
            {
                // A non-empty result means the entered time is more than 24 hours from the system
                // clock; in correction mode it is accepted silently, because short-circuiting
                // skips the prompt, and otherwise the user may choose to continue.
                if (!Utility_di_validazione.isMaggioreMinore24hDataOraOdierna(datetimeValue).Equals(""))
                {
                    if (!App.GB.correzione && MessageBoxEx.Show("La data impostata ha un valore che differisce di più di 24 ore da quella di sistema, continuare?",
                                         "Verifica dati di Partenza",
                                         MessageBoxButton.YesNo, MessageBoxImage.Exclamation, TextAlignment.Center) ==
                    MessageBoxResult.No)
                        return false;
                }

            }

            // The coordinate check result was computed at the top but is reported only here, after
            // the date checks.
            if (!Utility_di_validazione.isEmpty(controlloCoordinate))
            {
                MessageBoxEx.Show(controlloCoordinate, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                                  TextAlignment.Center);
                return false;
            }

            if (data == null)
            {
                MessageBoxEx.Show("Selezionare uno attrezzo con cui pescare", "Errore", MessageBoxButton.OK,
                                  MessageBoxImage.Exclamation, TextAlignment.Center);
                result = false;
            }
            else
            {
                
                    // The operations count and duration are validated only while the panel is
                    // visible, meaning the gear's GES_GER is "0".
                    if (infoPanel.Visibility == Visibility.Visible)
                    {
                        if (Flag_num_operazioni == "S")

                        {
                            // Mandatory path: must be non-empty, numeric, at most four characters,
                            // a positive integer and at least 1; for example "12345" fails on
                            // length and "abc" fails the numeric check.
                            if (!Utility_di_validazione.isEmpty(numOperazioni.Text))
                            {
                                if (!Utility_di_validazione.ValoreNumerico(numOperazioni.Text))
                                {
                                    MessageBoxEx.Show(
                                        "Attenzione: il campo numero operazioni è un campo numerico",
                                        "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                                    result = false;
                                }
                                else
                                {
                                    if (!Utility_di_validazione.LunghezzaTestoMax(numOperazioni.Text, 4))
                                    {
                                        MessageBoxEx.Show(
                                            "Attenzione: il campo numero operazioni può avere al massimo quattro cifre. ",
                                            "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                                            TextAlignment.Center);
                                        result = false;
                                    }

                                    else if (!Utility_di_validazione.ValoreInteroPositivo(numOperazioni.Text))
                                    {
                                        MessageBoxEx.Show(
                                            "Attenzione: il campo numero operazioni deve essere un numero intero positivo. ",
                                            "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                                            TextAlignment.Center);
                                        result = false;
                                    }

                                    // Reached only when the length and integer checks above passed.
                                    else if (int.Parse(numOperazioni.Text) < 1)
                                    {
                                        MessageBoxEx.Show(
                                            "Attenzione: il campo Numero Operazioni deve essere maggiore di 0.",
                                            "Verifica dati di Pescata",
                                            MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                                        result = false;
                                    }
                                }
                            }
                            else
                            {
                                MessageBoxEx.Show(
                                    "Per l'attrezzo di pescata scelto il campo numero operazioni è un campo obbligatorio",
                                    "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                                result = false;
                            }
                        }
                        else
                        {
                            // When not mandatory, an empty box is accepted and Conferma later
                            // stores it as "0".
                            if (!Utility_di_validazione.isEmpty(numOperazioni.Text))
                            {
                                // Optional fields are only checked when filled; text that is not a
                                // whole number, or is below 1 such as "0000", is rejected.
                                int numOp;
                                if (!int.TryParse(numOperazioni.Text, out numOp) || numOp < 1)
                                {
                                    MessageBoxEx.Show(
                                        "Attenzione: il campo Numero Operazioni deve essere maggiore di 0.",
                                        "Verifica dati di Pescata",
                                        MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                                    result = false;
                                }

                            }
                        }

                        // Duration follows the same rules as the operations count: four characters
                        // at most, a positive integer of at least 1 when mandatory, and only a
                        // minimum of 1 when optional and filled.
                        if (Flag_durata == "S")
                        {
                            if (!Utility_di_validazione.isEmpty(durata.Text))
                            {
                                if (!Utility_di_validazione.ValoreNumerico(durata.Text))
                                {
                                    MessageBoxEx.Show("Attenzione: il campo Tempo pesca è un campo numerico",
                                        "Errore",
                                        MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                                    result = false;
                                }
                                else
                                {
                                    if (!Utility_di_validazione.LunghezzaTestoMax(durata.Text, 4))
                                    {
                                        MessageBoxEx.Show(
                                            "Attenzione: il campo Tempo pesca può avere al massimo quattro cifre. ",
                                            "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                                            TextAlignment.Center);
                                        result = false;
                                    }

                                    else if (!Utility_di_validazione.ValoreInteroPositivo(durata.Text))
                                    {
                                        MessageBoxEx.Show(
                                            "Attenzione: il campo Tempo pesca deve essere un numero intero positivo. ",
                                            "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                                            TextAlignment.Center);
                                        result = false;
                                    }

                                    else if (int.Parse(durata.Text) < 1)
                                    {
                                        MessageBoxEx.Show(
                                            "Attenzione: il campo Tempo pesca deve essere maggiore di 0.",
                                            "Verifica dati di Pescata",
                                            MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                                        result = false;
                                    }
                                }
                            }
                            else
                            {
                                if (Flag_durata == "S")
                                {
                                    MessageBoxEx.Show(
                                        "Per l'attrezzo di pescata scelto il campo durata è un campo obbligatorio.",
                                        "Verifica dati di Pescata",
                                        MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                                    result = false;
                                }
                            }
                        }
                        else
                        {
                            if (!Utility_di_validazione.isEmpty(durata.Text))
                            {
                                int dur;
                                if (!int.TryParse(durata.Text, out dur) || dur < 1)
                                {
                                    MessageBoxEx.Show(
                                        "Attenzione: il campo Tempo Pesca deve essere maggiore di 0.",
                                        "Verifica dati di Pescata",
                                        MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                                    result = false;
                                }

                            }

                    }

                }
            }

            return result;
        }

        /// <summary>
        /// Fills the gear combo from the gear list for the trip, showing DESCRIZIONE and using
        /// PROGR_GEA as the selected value.
        /// </summary>
        private void listaAttrezzi_Loaded(object sender, RoutedEventArgs e)
        {
            DataSet ds = Utility.listaAttrezziPartenzaPescata();
            if (ds.Tables.Count != 0)
            {
                cbListaAttrezzi.ItemsSource = ds.Tables[0].DefaultView;
                cbListaAttrezzi.DisplayMemberPath = ds.Tables[0].Columns["DESCRIZIONE"].ToString();
                cbListaAttrezzi.SelectedValuePath = ds.Tables[0].Columns["PROGR_GEA"].ToString();

                // With several gears nothing is preselected so the user must choose one; with
                // exactly one it is selected automatically.
                if (cbListaAttrezzi.Items.Count > 1)
                    cbListaAttrezzi.SelectedIndex = -1;
                else if (cbListaAttrezzi.Items.Count == 1)
                    cbListaAttrezzi.SelectedIndex = 0;

                // The handler is attached after the initial selection, so selecting the only gear
                // here does not run ricarica; the flags and info panel stay as they were until the
                // user changes the selection.
                cbListaAttrezzi.SelectionChanged += new SelectionChangedEventHandler(ricarica);
            }
        }


        ///  <summary>
        /// Caricamento dei dati nelle corrispettive caselle
        /// </summary>
        ///  <param name="gLat"></param>
        ///  <param name="mLat"></param>
        ///  <param name="sLat"></param>
        ///  <param name="pLat"></param>
        ///  <param name="gLong"></param>
        ///  <param name="mLong"></param>
        ///  <param name="sLong"></param>
        ///  <param name="pLong"></param>
        private void caricaLatitudineLongitudine(String gLat, String mLat, String sLat, String pLat, String gLong,
                                                 String mLong, String sLong, String pLong)
        {
            // In past-trip mode the stored position is not copied, leaving the coordinate boxes
            // for manual entry.
            if (App.GB.pregressoViaggioAbilitato) return;

            tbGradiLat.Text = gLat;
            tbMinutiLat.Text = mLat;
            tbSecondiLat.Text = sLat;
            cbLat.Text = pLat;

            tbGradiLong.Text = gLong;
            tbMinutiLong.Text = mLong;
            tbSecondiLong.Text = sLong;
            cbLong.Text = pLong;
        }

        /// <summary>
        ///     calcola le aree con possibilità di override dei campi
        /// </summary>
        private Boolean calculateAree()
        {
            // For each area code an empty box means look it up from the coordinates, while a
            // filled box means validate the typed code; after that, a box that is still empty
            // makes the method fail and asks for manual entry.
            try
            {
                // The finally block below restores the arrow cursor on every exit path, including
                // the early returns.
                Mouse.OverrideCursor = Cursors.Wait;

                // The coordinates are checked again here because this method can also be reached
                // directly from the calculate button without verificaDatiInseriti.
                String controlloCoordinate = Utility_di_validazione.checkCorrettezzaCoordinateNew(tbGradiLat, tbMinutiLat, tbSecondiLat, cbLat,
                                                                                                  tbGradiLong, tbMinutiLong, tbSecondiLong, cbLong);

                // Clearing the fields first means a failed run leaves no stale area values for
                // Conferma.
                areaGSA = "";
                areaGFCM = "";
                zonaFao = "";

                if (!Utility_di_validazione.isEmpty(controlloCoordinate))


                {
                    MessageBoxEx.Show(controlloCoordinate, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                                      TextAlignment.Center);
                    return false;
                }

                // Each lookup receives degrees, minutes, seconds and hemisphere concatenated as
                // typed, with no separators or padding: latitude "43", "12", "30", "N" becomes
                // "431230N".
                var pU = new DL_PUNTI();
                if (textBoxZonaFao.Text.Equals(""))
                {
                    zonaFao = pU.getFAOFromCoordinates(tbGradiLat.Text + tbMinutiLat.Text + tbSecondiLat.Text + cbLat.Text,
                                                       tbGradiLong.Text + tbMinutiLong.Text + tbSecondiLong.Text +
                                                       cbLong.Text);
                    // A null lookup result is turned into "" so the empty-box check below catches
                    // it.
                    if (zonaFao == null)
                        zonaFao = "";
                    textBoxZonaFao.Text = zonaFao;
                }
                else
                {
                    // A manually typed FAO zone is accepted only if the table knows it; otherwise
                    // the box is cleared and focused.
                    if (!verificaZonaFAO(textBoxZonaFao.Text))
                    {
                        Mouse.OverrideCursor = Cursors.Arrow;
                        MessageBoxEx.Show("Inserire una Zona FAO valida.", "Errore Zona FAO", MessageBoxButton.OK,
                                          MessageBoxImage.Exclamation, TextAlignment.Center);
                        textBoxZonaFao.Text = "";
                        textBoxZonaFao.Focus();
                        return false;
                    }

                    zonaFao = textBoxZonaFao.Text;
                }
                // Covers a lookup that found nothing: the box is enabled so the user can type the
                // zone, and the method fails.
                if (textBoxZonaFao.Text.Equals(""))
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    MessageBoxEx.Show("Impossibile rilevare automaticamente la Zona FAO inserirla manualmente.",
                                      "Errore rilevazione Zona FAO", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                                      TextAlignment.Center);
                    textBoxZonaFao.Text = "";
                    textBoxZonaFao.Focus();
                    textBoxZonaFao.IsEnabled = true;
                    return false;
                }

                ////////////////////////////////// VERIFICA GFCM ////////////////////////////////
                if (textBoxCodiceGFCM.Text.Equals(""))
                {
                    areaGFCM = pU.getGFCMFromCoordinates(tbGradiLat.Text + tbMinutiLat.Text + tbSecondiLat.Text + cbLat.Text,
                                                         tbGradiLong.Text + tbMinutiLong.Text + tbSecondiLong.Text +
                                                         cbLong.Text);
                    if (areaGFCM == null)
                        areaGFCM = "";
                    textBoxCodiceGFCM.Text = areaGFCM;
                }
                else
                {
                    if (!verificaGFCM(textBoxCodiceGFCM.Text))
                    {
                        Mouse.OverrideCursor = Cursors.Arrow;
                        MessageBoxEx.Show("Inserire un Rettangolo Statistico valido.", "Errore Rettangolo Statistico",
                                          MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                        textBoxCodiceGFCM.Text = "";
                        textBoxCodiceGFCM.Focus();
                        return false;
                    }
                    areaGFCM = textBoxCodiceGFCM.Text;
                }
                if (textBoxCodiceGFCM.Text.Equals(""))
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    MessageBoxEx.Show("Impossibile rilevare automaticamente il Rettangolo Statistico, inserirlo manualmente.",
                                      "Errore rilevazione Rettangolo Statistico", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                                      TextAlignment.Center);
                    textBoxCodiceGFCM.Text = "";
                    textBoxCodiceGFCM.Focus();
                    textBoxCodiceGFCM.IsEnabled = true;
                    return false;
                }
                ////////////////////////////////// VERIFICA GFCM ////////////////////////////////

                ////////////////////////////////// VERIFICA GSA ////////////////////////////////
                if (new DL_PUNTI().inMediterraneo(zonaFao))
                {
                    if (textBoxCodideGSA.Text.Equals(""))
                    {
                        areaGSA = pU.getGSAFromCoordinates(tbGradiLat.Text + tbMinutiLat.Text + tbSecondiLat.Text + cbLat.Text,
                                                           tbGradiLong.Text + tbMinutiLong.Text + tbSecondiLong.Text + cbLong.Text);
                        if (areaGSA == null)
                        {
                            areaGSA = "";
                        }
                        textBoxCodideGSA.Text = areaGSA;
                    }
                    else
                    {
                        if (!verificaGSA(textBoxCodideGSA.Text))
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                            MessageBoxEx.Show("Inserire una GSA valida.", "Errore zona GSA", MessageBoxButton.OK,
                                              MessageBoxImage.Exclamation, TextAlignment.Center);
                            textBoxCodideGSA.Text = "";
                            textBoxCodideGSA.Focus();
                            return false;
                        }
                        areaGSA = textBoxCodideGSA.Text;
                    }
                    // If GSA lookup returns nothing, the box is enabled and focused before the
                    // message so the user can type it.
                    if (textBoxCodideGSA.Text.Equals(""))
                    {
                        textBoxCodideGSA.IsEnabled = true;
                        textBoxCodideGSA.Focus();
                        Mouse.OverrideCursor = Cursors.Arrow;
                        MessageBoxEx.Show("Impossibile rilevare automaticamente la Zona GSA, inserirla manualmente.",
                                          "Errore rilevazione zona GSA", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                                          TextAlignment.Center);
                        return false;
                    }
                }
                ////////////////////////////////// VERIFICA GSA ////////////////////////////////
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            return true;
        }


        /// <summary>
        /// Verifica che la Zona GSA inserita manualmente sia corretta
        /// </summary>
        ///  <param name="GSA"></param>
        ///  <returns></returns>

        private Boolean verificaGSA(String GSA)
        {
            // Checks a manually entered GSA code through a new DL_MV2J_GSA instance on each call.
            DL_MV2J_GSA gsa = new DL_MV2J_GSA();
            return gsa.VerificaGSA(GSA);
        }

        /// <summary>
        /// Verifica che la Zona GFCM inserita manualmente sia corretta
        /// </summary>
        ///  <param name="GFCM"></param>
        ///  <returns></returns>

        private Boolean verificaGFCM(String GFCM)
        {
            // Checks a manually entered GFCM code through the same data-layer class as GSA.
            DL_MV2J_GSA gsa = new DL_MV2J_GSA();
            return gsa.VerificaGFCM(GFCM);
        }

        /// <summary>
        /// Verifica che la Zona FAO inserita manualmente sia corretta
        /// </summary>
        ///  <param name="zonaFAO"></param>
        ///  <returns></returns>

        private Boolean verificaZonaFAO(String zonaFAO)
        {
            // Checks a manually entered FAO zone through the same data-layer class.
            DL_MV2J_GSA gsa = new DL_MV2J_GSA();
            return gsa.VerificaZonaFAO(zonaFAO);
        }

        private void calcolaAree_Click(object sender, EventArgs e)
        {
            // The boolean result is discarded; any problem has already been shown to the user by
            // calculateAree.
            calculateAree();
        }

        private void Indietro()
        {
            // Leaving without saving needs confirmation; on Yes the view switches to the bluefin
            // tuna fishing list.
            MessageBoxResult res = MessageBoxEx.Show("Tutte le eventuali modifiche apportate saranno perse, continuare?",
                                                   "Annulla modifiche",
                                                   MessageBoxButton.YesNo, MessageBoxImage.Question, TextAlignment.Center);
            if (res == MessageBoxResult.Yes)
            {
                ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATETONNOROSSO,
                    "GDB", "vs=", App.GB.pagina);
            }
        }

        /******************************************************
        * PROCEDURE
        *******************************************************/
        private async void Conferma()
        {
            // Runs as async void from the message handler: validation first, then area
            // computation, then the inserts and navigation; any failed step stops the flow with
            // nothing inserted.
            if (await verificaDatiInseriti())
            {
                if (!controlliAree())
                    return;
                // With GPS on, the effort zone is refreshed before saving; this happens before the
                // gear-type check below, so it runs even if that check later rejects the gear.
                if (App.GB.gpsON)
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    DL_MV2J_GSA zs = new DL_MV2J_GSA();
                    zs.AggiornaZonaDiSforzo(false, false);

                    Mouse.OverrideCursor = Cursors.Arrow;
                }

                // Coordinates are stored in the same concatenated degree-minute-second-hemisphere
                // form that calculateAree passes to the lookups.
                String latitudineGradiMinSec = tbGradiLat.Text + tbMinutiLat.Text + tbSecondiLat.Text + cbLat.Text;
                String longitudineGradiMinSec = tbGradiLong.Text + tbMinutiLong.Text + tbSecondiLong.Text + cbLong.Text;

                // modifiche fuso orario
                string da_ti = dataPescata.SelectedDate.Value.ToString("dd/MM/yyyy",
                                                                   System.Globalization.CultureInfo.CreateSpecificCulture(
                                                                       "it-IT")) + " " + tbOra.Text
                                       + ":" + tbMinuti.Text;

                // SelectedDate.Value is safe to read here only because verificaDatiInseriti has
                // already accepted the date; the string is parsed back with the Italian culture
                // that built it.
                DateTime daTi = Convert.ToDateTime(da_ti, System.Globalization.CultureInfo.CreateSpecificCulture("it-IT"));

                DataRowView data = (DataRowView)cbListaAttrezzi.SelectedItem;
                // Empty optional fields are written back as "0" so the insert always receives a
                // number string.
                if (Utility_di_validazione.isEmpty(numOperazioni.Text)) numOperazioni.Text = "0";
                if (Utility_di_validazione.isEmpty(durata.Text)) durata.Text = "0";

                // The first column of the selected gear row is taken as PROGR_GEA for the insert.
                String PROGR_GEA = data[0].ToString();
                App.GB.codiceAttrezzo = data["GE"].ToString();
                String codTipoAttrezzo = data["CODE1"].ToString();
                App.GB.codiceAttrezzoPescata = codTipoAttrezzo;

                // Only gear types "55" and "10" can be saved; per the message these are purse
                // seine and longline, and any other type is rejected after validation and area
                // checks have already run.
                if (codTipoAttrezzo.Equals("55") || codTipoAttrezzo.Equals("10"))
                {
                    DL_MV2JFJCI dlMv2jjci = new DL_MV2JFJCI();

                    // la posizione è diversa rispetto a quella inserita in partena
                    if (!latitudineGradiMinSec.Equals(App.GB.latitudineGradiMinSec) ||
                        !longitudineGradiMinSec.Equals(App.GB.longitudineGradiMinSec))
                    {
                        flagPosizione = "1";
                    }

                    // The new operation's progressive number is kept in App.GB, because the detail
                    // insert, the palangaro checks and the FCVT/FCVO inserts below all key on it.
                    App.GB.progressivoPescata = far.insertNuovaPescata(App.GB.ir, daTi, "", cbxLastPescata.IsChecked.Value, "", App.GB.cf, true, false,
                                                                       PROGR_GEA, durata.Text, numOperazioni.Text,
                                                                       latitudineGradiMinSec, longitudineGradiMinSec,
                                                                       flagPosizione, areaGSA, areaGFCM, zonaFao);

                    MessageBoxEx.Show("La nuova Pescata è stata inserita.", "Nuova pescata", MessageBoxButton.OK,
                                      MessageBoxImage.Information, TextAlignment.Center);

                    // aggiunta per il caso di seleziona specie
                    App.GB.zonaFAOSpeciePescata = zonaFao;
                    App.GB.areaGSASpeciePescata = areaGSA;

                    // Inserimento dei dettagli della pesca nella tabella JJFCI
                    dlMv2jjci.insert(App.GB.ir, App.GB.progressivoPescata, daTi, latitudineGradiMinSec, longitudineGradiMinSec,
                                     flagPosizione, areaGSA, areaGFCM, zonaFao);

                    // Estrae il codice di Rete 
                    DL_MV2JANAG dlMv2janag = new DL_MV2JANAG();
                    // Only the first registry row is read, supplying IR, RC, NA and the IN column
                    // passed as icaat; the same IR value is passed twice to the FCVT/FCVO inserts.
                    DataSet anag = dlMv2janag.select();
                    string ir = anag.Tables[0].Rows[0]["IR"].ToString();
                    string rc = anag.Tables[0].Rows[0]["RC"].ToString();
                    string na = anag.Tables[0].Rows[0]["NA"].ToString();
                    string icaat = anag.Tables[0].Rows[0]["IN"].ToString();

                    // Longline operations always get an FCVT row; GES_GER gear goes next to the
                    // GES_GER operations list, any other to the FCVT edit view.
                    if (far.isPescataConAttrezzoPalangaro(App.GB.progressivoPescata))
                    {
                        if (far.isPescataConAttrezzoGesGer(App.GB.progressivoPescata))
                        {
                            App.GB.contCVT = dlMv2jfcvt.insert(ir, rc, na, icaat, App.GB.progressivoPescata, ir);

                            ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATEGESGERTONNOROSSO,
                                "GDB", "vs=", App.GB.pagina);
                        }
                        else
                        {
                            App.GB.contCVT = dlMv2jfcvt.insert(ir, rc, na, icaat, App.GB.progressivoPescata, ir);

                            ViewState.getInstance().getViewState_STATIC(path.MODIFICATONNOROSSOCVT,
                                "GDB", "vs=", App.GB.pagina);
                        }
                    }
                    else
                    {
                        // Inserire il flag nella tabella FCVT se è stato selezionato il checkbox del trasbordo,
                        // altrimenti nella tabella FCVO
                        if (cbxCvt.IsChecked == true)
                        {
                            App.GB.contCVT = dlMv2jfcvt.insert(ir, rc, na, icaat, App.GB.progressivoPescata, ir);

                            ViewState.getInstance().getViewState_STATIC(path.MODIFICATONNOROSSOCVT,
                                "GDB", "vs=", App.GB.pagina);
                        }
                        else
                        {
                            App.GB.contCVO = dlMv2jfcvo.insert(ir, rc, na, icaat, App.GB.progressivoPescata, ir);

                            ViewState.getInstance().getViewState_STATIC(path.MODIFICATONNOROSSOCVO,
                                "GDB", "vs=", App.GB.pagina);
                        }
                    }
                }
                else
                {
                    MessageBoxEx.Show("Attenzione è consentito effettuare la pesca al Tonno Rosso solamente con attrezzi di tipo 'Circuizione' o 'Palangaro'.",
                        "Verifica dati di Pescata",
                        MessageBoxButton.OK,
                        MessageBoxImage.Exclamation,
                        TextAlignment.Center);
                }
            }
        }

        /// <summary>
        /// Thin wrapper that returns calculateAree's result for Conferma.
        /// </summary>
        private Boolean controlliAree()
        {
            if (!calculateAree())
                return false;
            return true;
        }
        #region Limitazione Input

        /// <summary>
        /// Each time and coordinate box accepts a keystroke only if it is made of digits and the
        /// current text with the new text appended stays in range; any accepted keystroke also
        /// clears the three area boxes so they are recomputed.
        /// </summary>
        private void tbOra_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();

            Boolean flag = false;
            var regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            flag = regex.IsMatch(e.Text);

            if (!flag)
            {
                // Hours must stay between 0 and 23: "2" followed by "3" gives 23 and is accepted,
                // while "2" followed by "5" gives 25 and is blocked.
                if ((Convert.ToInt32(tbOra.Text + e.Text) > -1) && (Convert.ToInt32(tbOra.Text + e.Text) < 24))
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        private void tbMinuti_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();

            var flag = false;
            var regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            flag = regex.IsMatch(e.Text);

            if (!flag)
            {
                // Minutes must stay between 0 and 59.
                if ((Convert.ToInt32(tbMinuti.Text + e.Text) > -1) && (Convert.ToInt32(tbMinuti.Text + e.Text) < 60))
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        private void tbGradiLat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();

            var flag = false;
            var regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            flag = regex.IsMatch(e.Text);

            if (!flag)
            {
                // Latitude degrees must stay between 0 and 90.
                if ((Convert.ToInt32(tbGradiLat.Text + e.Text) > -1) && (Convert.ToInt32(tbGradiLat.Text + e.Text) < 91))
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        private void tbMinutiLat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();

            var flag = false;
            var regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            flag = regex.IsMatch(e.Text);

            if (!flag)
            {
                if ((Convert.ToInt32(tbMinutiLat.Text + e.Text) > -1) && (Convert.ToInt32(tbMinutiLat.Text + e.Text) < 60))
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        private void tbSecondiLat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();

            var flag = false;
            var regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            flag = regex.IsMatch(e.Text);

            if (!flag)
            {
                // Latitude seconds must stay between 0 and 60.
                if ((Convert.ToInt32(tbSecondiLat.Text + e.Text) > -1) && (Convert.ToInt32(tbSecondiLat.Text + e.Text) < 61))
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        private void tbGradiLong_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();

            Boolean flag = false;
            var regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            flag = regex.IsMatch(e.Text);

            if (!flag)
            {
                // Longitude degrees must stay between 0 and 180, so "18" followed by "1" gives 181
                // and is blocked.
                if ((Convert.ToInt32(tbGradiLong.Text + e.Text) > -1) &&
                    (Convert.ToInt32(tbGradiLong.Text + e.Text) < 181))
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        private void tbMinutiLong_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();

            var flag = false;
            var regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            flag = regex.IsMatch(e.Text);

            if (!flag)
            {
                if ((Convert.ToInt32(tbMinutiLong.Text + e.Text) > -1) &&
                    (Convert.ToInt32(tbMinutiLong.Text + e.Text) < 60))
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        private void tbSecondiLong_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();

            var flag = false;
            var regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            flag = regex.IsMatch(e.Text);

            if (!flag)
            {
                // Longitude seconds use the same 0 to 60 limit as latitude seconds.
                if ((Convert.ToInt32(tbSecondiLong.Text + e.Text) > -1) &&
                    (Convert.ToInt32(tbSecondiLong.Text + e.Text) < 61))
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Duration and operations count only filter out non-digit keystrokes here; length and
        /// value rules are enforced in verificaDatiInseriti.
        /// </summary>
        private void durata_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Boolean flag = false;
            var regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            flag = regex.IsMatch(e.Text);
            e.Handled = flag;
        }

        private void numOperazioni_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Boolean flag = false;
            var regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            flag = regex.IsMatch(e.Text);
            e.Handled = flag;
        }

        #endregion

        /// <summary>
        /// The main view's Continua button is disabled first and turned back on only if every check
        /// below passes; any empty required box returns early and leaves it disabled.
        /// </summary>
        private void AbilitaConferma()
        {
            ((Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = false;

            if (tbGradiLat.Text.Length == 0)
                return;
            if (tbGradiLong.Text.Length == 0)
                return;
            if (tbMinuti.Text.Length == 0)
                return;
            if (tbMinutiLat.Text.Length == 0)
                return;
            if (tbMinutiLong.Text.Length == 0)
                return;
            if (tbOra.Text.Length == 0)
                return;
            if (tbSecondiLat.Text.Length == 0)
                return;
            if (tbSecondiLong.Text.Length == 0)
                return;
            
            // The operations and duration boxes count only while the panel is visible and the
            // matching flag is "S".
            if (infoPanel.Visibility == Visibility.Visible)
            {
                    if (Flag_num_operazioni == "S" && numOperazioni.Text.Length == 0)
                        return;
                    if (Flag_durata == "S" && durata.Text.Length == 0)
                        return;
            }

            ((Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
        }

        /// <summary>
        /// Re-evaluates the confirm button whenever a wired text box changes.
        /// </summary>
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        /// <summary>
        /// Clears the FAO, GSA and GFCM boxes so the next calculateAree run looks the areas up
        /// again from the coordinates instead of keeping codes tied to an older position.
        /// </summary>
        private void ResetCampi()
        {
            textBoxCodiceGFCM.Text = "";
            textBoxCodideGSA.Text = "";
            textBoxZonaFao.Text = "";
        }
    }
}
