/*
 * Drives a WPF form for declaring a notice of entry, an entry or an exit for a sovereignty code
 * chosen from a fixed list, alongside a grid of stored declarations that can be edited in a modal
 * panel or deleted. Picking a code asks the data layer (inOut) which event comes next and which
 * group and progr it belongs to, and these values are kept in fields until the main page's
 * Continua message calls Conferma. Conferma runs controlloDatiOk and then InserisciInOut, which
 * checks event order and time collisions within the group before inserting. Editing starts in
 * btnModifica_Click, which loads a row and stores its identifiers, and finishes in
 * SalvaEdit_Click, which validates the fields, rechecks order and collisions, and updates the row.
 * PreviewTextInput handlers keep the time and coordinate boxes numeric and within range.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Collections.Generic;
using elneTo.dataLayer;
using elneTo.core;
using elneTo.Resources;
using System.Globalization;
using System.Text.RegularExpressions;
using log4net;
using System.Threading.Tasks;
using elneTo.dataLayer.businessLayer;
using elneTo.businessLayer;
using elneTo.Views;



namespace elneTo.components
{
    public partial class UserControlIngressoUscita : UserControl
    {
        /// <summary>
        /// Data-layer object behind every read, insert, update, delete and validation query in this
        /// control.
        /// </summary>
        DL_MV2J_GSA inOut = new DL_MV2J_GSA();
        /// <summary>
        /// Group number returned for the code picked in cbSovranita; it is null until a code is
        /// selected, and while it is null InserisciInOut inserts without the order and collision
        /// checks.
        /// </summary>
        int? current_prog_gruppo_combo = null;
        /// <summary>
        /// Progr returned with that group; it is passed to IsSequenzaTemporaleValida so that record
        /// is skipped when comparing times.
        /// </summary>
        int current_progr_combo;
        /// <summary>
        /// Group of the row open in the edit modal, or the row's own progr when progr_gruppo is
        /// DBNull; set in btnModifica_Click and read by controlloDatiUpdate.
        /// </summary>
        int current_progr_gruppo_editing;
        /// <summary>
        /// Progr of the row being edited; it identifies the record to update and the row to skip in
        /// the order check.
        /// </summary>
        int current_progr_editing;
        /// <summary>
        /// Event type of the row being edited, taken from the grid's evento column.
        /// </summary>
        string tipoEventoEdit;
        /// <summary>
        /// Event type chosen by the radio buttons at insert time; set in InserisciInOut and kept
        /// between calls.
        /// </summary>
        string TipoEvento;
        /// <summary>
        /// Refreshed from the GPS local time at the start of each validation.
        /// </summary>
        DateTime da_tiDB = App.GB.gpsLocalTime;

        /// <summary>
        /// Saves the current view state as the back target, subscribes to the main page's messages
        /// and sets up the page header; Continua stays disabled until validation enables it.
        /// </summary>
        public UserControlIngressoUscita()
        {
            InitializeComponent();
            App.GB.BackViewState = App.GB.ViewState;
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;

            Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione Entrata/Uscita Acque Paesi Terzi", "CONFERMA", "");
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
        }

        /// <summary>
        /// Dispatches the main page's text commands: Continua starts the save, Indietro leaves the
        /// page, and Unload detaches this handler so a discarded control no longer receives
        /// messages.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
                Conferma();
            }
            if (message == "Indietro")
            {
                Indietro();
            }
            if (message == "Unload")
            {
                if (App.GB.paginaPadre != null)
                    ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }

        }
        /// <summary>
        /// Order on load: fill the timestamp, coordinates and code list, decide which fields are
        /// editable, then load the grid.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Impostazioni();
            AggiornaTimestamp();
            //Abilita controlli in caso di white list
            AbilitaControlliWhiteList();
            RefreshGrid();
        }
        /// <summary>
        /// Prefills the current time and GPS coordinates and rebuilds the code list; rebuilding
        /// clears the selection and hides the form sections, so Continua is disabled again.
        /// </summary>
        private void Impostazioni()
        {
            AggiornaTimestamp();
            caricaLatitudineLongitudine(App.GB.gradiLat, App.GB.minutiLat, App.GB.secondiLat, App.GB.orientLat, App.GB.gradiLong, App.GB.minutiLong, App.GB.secondiLong, App.GB.orientLong);
            popolaComboBox(cbSovranita);
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
        }

        /// <summary>
        /// Picks the GMT label from the configured GNSS source, using GMT_DEP when the source is
        /// neither GNSSConnector nor WindowsLocation, and copies it to the forecast label.
        /// </summary>
        private void AggiornaTimestamp()
        {
            lblGMT.Content = App.GB.GMT_DEP;
            if (App.GB.gnssSource == App.GlobalData.gnssTypeSource.GNSSConnector)
            {
                lblGMT.Content = App.GB.GMT_GNSS;
            }
            else if (App.GB.gnssSource == App.GlobalData.gnssTypeSource.WindowsLocation)
            {
                lblGMT.Content = App.GB.GMT_WIN;
            }
            lblGMTPrevista.Content = lblGMT.Content;

            // Date and time boxes are overwritten only when a full GPS time string exists;
            // otherwise whatever they already hold is kept.
            if (!String.IsNullOrEmpty(App.GB.gpsLocalTimeCompleta))
            {
                datePickerAttuale.SelectedDate = App.GB.gpsLocalData;
                txtOraAttuale.Text = App.GB.gpsLocalTimeOra;
                txtMinutiAttuale.Text = App.GB.gpsLocalTimeMinuti;
            }
        }

        /// <summary>
        /// Reloads all declarations into dgNotifiche from GetNotifichePerGrid; on failure a warning
        /// is shown and the grid keeps its previous source.
        /// </summary>
        public void RefreshGrid()
        {
            try
            {
                DataTable dt = inOut.GetNotifichePerGrid();
                dgNotifiche.ItemsSource = dt.DefaultView;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore caricamento dati notifiche: " + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        //Abilita controlli in caso di white list
        private void AbilitaControlliWhiteList()
        {
            // Date, time and coordinate boxes are editable only for a white-listed user (flag
            // value S) or when past trips may be entered; otherwise they are read-only and hold
            // the GPS values.
            if (App.GB.abilitazioneInWhiteList == "S" || App.GB.pregressoViaggioAbilitato)
            {
                txtOraAttuale.IsEnabled = true;
                txtMinutiAttuale.IsEnabled = true;
                datePickerAttuale.IsEnabled = true;
                tbGradiLat.IsEnabled = true;
                tbGradiLong.IsEnabled = true;
                tbMinutiLong.IsEnabled = true;
                tbMinutiLat.IsEnabled = true;
                tbSecondiLat.IsEnabled = true;
                tbSecondiLong.IsEnabled = true;
                cbLat.IsEnabled = true;
                cbLong.IsEnabled = true;
            }
            else
            {
                txtOraAttuale.IsEnabled = false;
                txtMinutiAttuale.IsEnabled = false;
                datePickerAttuale.IsEnabled = false;
                tbGradiLat.IsEnabled = false;
                tbGradiLong.IsEnabled = false;
                tbMinutiLat.IsEnabled = false;
                tbMinutiLong.IsEnabled = false;
                tbSecondiLat.IsEnabled = false;
                tbSecondiLong.IsEnabled = false;
            }
        }
        /// <summary>
        /// Binds the four fixed sovereignty entries, showing Etichetta and returning Codice as
        /// SelectedValue, which is the code passed to the data layer.
        /// </summary>
        private void popolaComboBox(ComboBox cb)
        {
            List<Sovranita> lista_sovranita = new List<Sovranita>()
            {
                new Sovranita {Etichetta = "MDG - Madagascar", Codice = "MDG"},
                new Sovranita {Etichetta = "MUS - Mauritius",  Codice = "MUS"},
                new Sovranita {Etichetta = "MYT - Mayotte",    Codice = "MYT"},
                new Sovranita {Etichetta = "SYC - Seychelles", Codice = "SYC"}
            };

            cb.DisplayMemberPath = "Etichetta";
            cb.SelectedValuePath = "Codice";
            cb.ItemsSource = lista_sovranita;
            // No preselection: the form stays hidden until the user picks a code, and
            // cbSovranita_SelectionChanged returns early on the null value this produces.
            cb.SelectedIndex = -1;
            initCombo();
        }
        /// <summary>
        /// The back command only navigates away; nothing on the form is saved.
        /// </summary>
        private void Indietro()
        {
            Esce();
        }

        private void Esce()
        {
            // Returns to the declarations list view through the shared ViewState helper; Conferma
            // makes the same call after a successful save.
            ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONI, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Full validation runs first, then the insert. Navigation happens only when both succeed,
        /// so any failure leaves the user on this form with the entered data intact.
        /// </summary>
        private async Task Conferma()
        {
            if (await controlloDatiOk(false))
            {
                if (InserisciInOut())
                {
                    ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONI, "GDB", "vs=", App.GB.pagina);
                }
            }
        }

        /// <summary>
        /// Returns true once inserisciInOutAcque has been called. It returns false when GPS is off,
        /// when an ENTRATA finds an earlier declaration still incomplete, or when the order or
        /// collision check fails.
        /// </summary>
        private bool InserisciInOut()
        {
            // With GPS off nothing is saved and false is returned, so Conferma stays on the
            // page.
            if (App.GB.gpsON)
            {
                string codesov, nome_sov;
                // Date and time are joined as dd/MM/yyyy HH:mm in Italian culture; PadLeft turns
                // an hour of 9 and minutes of 5 into 09:05, matching the ParseExact format used
                // below.
                string datetimeAttuale = datePickerAttuale.SelectedDate.Value.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT")) + " " + txtOraAttuale.Text.PadLeft(2, '0') + ":" + txtMinutiAttuale.Text.PadLeft(2, '0');
                string datetimePrevista = "";
                DateTime? da_prevDT = null;

                // SelectedValue is the Codice and Text is the Etichetta shown, so both the code
                // and its label are stored.
                codesov = cbSovranita.SelectedValue?.ToString();
                nome_sov = cbSovranita.Text;
                string latitudine = "";
                string longitudine = "";

                // For a notice, the forecast time is the one checked for order and collisions; for
                // ENTRATA and USCITA it is the current time. Coordinates are saved for all three
                // event types.
                if (opNotifica.IsChecked == true)
                {
                    datetimePrevista = datePickerPrevista.SelectedDate.Value.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT")) + " " + txtOraPrevista.Text.PadLeft(2, '0') + ":" + txtMinutiPrevista.Text.PadLeft(2, '0');
                    TipoEvento = "NOTIFICA ENTRATA";
                    // Coordinates are plain concatenations of the boxes with no padding or
                    // separator; btnModifica_Click reads them back at fixed positions, so each
                    // degree, minute and second part must already have its full digit count.
                    latitudine = tbGradiLat.Text + tbMinutiLat.Text + tbSecondiLat.Text + cbLat.Text;
                    longitudine = tbGradiLong.Text + tbMinutiLong.Text + tbSecondiLong.Text + cbLong.Text;
                    da_prevDT = DateTime.ParseExact(datetimePrevista, "dd/MM/yyyy HH:mm", new System.Globalization.CultureInfo("it-IT"));
                }
                else if (opEntrata.IsChecked == true)
                {
                    datetimePrevista = "";
                    TipoEvento = "ENTRATA";
                    latitudine = tbGradiLat.Text + tbMinutiLat.Text + tbSecondiLat.Text + cbLat.Text;
                    longitudine = tbGradiLong.Text + tbMinutiLong.Text + tbSecondiLong.Text + cbLong.Text;
                    // quando premo conferma imposto sto valore in memoria per la validazione di update
                    da_prevDT = DateTime.ParseExact(datetimeAttuale, "dd/MM/yyyy HH:mm", new System.Globalization.CultureInfo("it-IT"));
                }
                else if (opUscita.IsChecked == true)
                {
                    datetimePrevista = "";
                    TipoEvento = "USCITA";
                    latitudine = tbGradiLat.Text + tbMinutiLat.Text + tbSecondiLat.Text + cbLat.Text;
                    longitudine = tbGradiLong.Text + tbMinutiLong.Text + tbSecondiLong.Text + cbLong.Text;
                    // quando premo conferma imposto sto valore in memoria per la validazione di update
                    da_prevDT = DateTime.ParseExact(datetimeAttuale, "dd/MM/yyyy HH:mm", new System.Globalization.CultureInfo("it-IT"));
                }

                // in entra non posso dichiarare un ingresso se non è completo qulla precedente
                if (TipoEvento == "ENTRATA")
                {
                    // Only a new ENTRATA is refused while IsInOutCompleto returns false.
                    if (!inOut.IsInOutCompleto())
                    {
                        MessageBoxEx.Show("Impossibile dichiarare un nuovo INGRESSO.\nEsiste già una dichiarazione di ENTRATA attiva in un'altra zona. È necessario dichiarare l'USCITA dalla zona precedente prima di entrare in una nuova.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }

                // With a known group, the new event is checked against that group's events for
                // order and time; with no group, the insert goes straight through.
                if (current_prog_gruppo_combo.HasValue)
                {
                    // IsSequenzaTemporaleValida shows its own message on failure, so this path
                    // returns false without a further message.
                    if (IsSequenzaTemporaleValida(current_prog_gruppo_combo, current_progr_combo, da_prevDT, TipoEvento))
                    {
                        if (!inOut.EsisteCollisioneTemporale(current_prog_gruppo_combo, da_prevDT))
                        {
                            string progr_dep = elneTo.businessLayer.Utility.getUltimoProgrDep();
                            Mouse.OverrideCursor = Cursors.Wait;
                            inOut.inserisciInOutAcque("", progr_dep, TipoEvento, datetimeAttuale, datetimePrevista, App.GB.zonaDiSforzo.areaGSA, App.GB.zonaDiSforzo.zonaFao, codesov, longitudine, latitudine, null, App.GB.cf, nome_sov, current_prog_gruppo_combo);
                            Mouse.OverrideCursor = Cursors.Arrow;
                        }
                        else
                        {
                            MessageBoxEx.Show("La data/ora inserita è in conflitto con altri eventi già dichiarati.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // Same insert as the grouped path, with current_prog_gruppo_combo passed as
                    // null.
                    string progr_dep = elneTo.businessLayer.Utility.getUltimoProgrDep();
                    Mouse.OverrideCursor = Cursors.Wait;
                    inOut.inserisciInOutAcque("", progr_dep, TipoEvento, datetimeAttuale, datetimePrevista, App.GB.zonaDiSforzo.areaGSA, App.GB.zonaDiSforzo.zonaFao, codesov, longitudine, latitudine, null, App.GB.cf, nome_sov, current_prog_gruppo_combo);
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
            }
            else
            {
                MessageBoxEx.Show("GPS non attivo: impossibile salvare la dichiarazione.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the coordinate strings from the edit boxes the same way as at insert and
        /// updates the record identified by current_progr_editing; the result comes straight from
        /// updateInOutAcque.
        /// </summary>
        private bool UpdateInOut(DateTime datetimeDichiarazione, DateTime? datetimePrevista)
        {
            // Ricostruisco le stringhe delle coordinate dalla Edit
            string linea_lat = tbGradiLatEdit.Text + tbMinutiLatEdit.Text + tbSecondiLatEdit.Text + cbLatEdit.Text;
            string linea_long = tbGradiLongEdit.Text + tbMinutiLongEdit.Text + tbSecondiLongEdit.Text + cbLongEdit.Text;

            Mouse.OverrideCursor = Cursors.Wait;

            // Chiamata passando la Data/Ora dichiarazione e la data/ora Prevista
            bool result = inOut.updateInOutAcque(
                this.current_progr_editing,
                this.tipoEventoEdit,
                datetimeDichiarazione,   // Parametro su da_ti
                datetimePrevista,
                linea_lat,
                linea_long);

            Mouse.OverrideCursor = Cursors.Arrow;
            return result;
        }

        /// <summary>
        /// Parses the edited times, then runs the order check and the time-collision check for the
        /// edited record's group before updating. Any exception, for example from reading an empty
        /// date picker, is caught and shown as a save error.
        /// </summary>
        private bool controlloDatiUpdate()
        {
            try
            {
                string datetimeDichiarazione = datePickerEdit.SelectedDate.Value.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT")) + " " + txtOraEdit.Text.PadLeft(2, '0') + ":" + txtMinutiEdit.Text.PadLeft(2, '0');

                DateTime nuovaDataDichiarazione = DateTime.ParseExact(datetimeDichiarazione, "dd/MM/yyyy HH:mm", new System.Globalization.CultureInfo("it-IT"));

                DateTime? datetimePrevista = null;

                // A forecast is sent only when the forecast picker has a date; for rows without
                // da_prev, btnModifica_Click clears the picker, so null is passed.
                if (datePickerPrevEdit.SelectedDate != null)
                {
                    string datetimeObjParsed = datePickerPrevEdit.SelectedDate.Value.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT")) + " " + txtOraPrevEdit.Text.PadLeft(2, '0') + ":" + txtMinutiPrevEdit.Text.PadLeft(2, '0');
                    datetimePrevista = DateTime.ParseExact(datetimeObjParsed, "dd/MM/yyyy HH:mm", new System.Globalization.CultureInfo("it-IT"));
                }


                // VALIDAZIONE SEQUENZA TEMPORALE
                // Passiamo la nuova data di dichiarazione (quella che l'utente sta modificando) come parametro per il controllo
                if (IsSequenzaTemporaleValida(current_progr_gruppo_editing, current_progr_editing, nuovaDataDichiarazione, tipoEventoEdit))
                {
                    //CONTROLLO COLLISIONI (DB)
                    // Verifica che l'orario scelto non cada dentro un intervallo già occupato da altri eventi
                    if (!inOut.EsisteCollisioneTemporale(current_progr_gruppo_editing, nuovaDataDichiarazione))
                    {
                        return UpdateInOut(nuovaDataDichiarazione, datetimePrevista);
                    }
                    else
                    {
                        MessageBoxEx.Show("La data/ora inserita è in conflitto con altri eventi già dichiarati.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore salvataggio: " + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // Reached after a caught exception or a failed order check, both of which have already
            // shown a message.
            return false;
        }

        /// <summary>
        /// Compares a new or edited event with every other event of the group. The row whose progr
        /// equals progrCorrente is skipped, and the first broken rule shows a message and returns
        /// false. Equal times pass all three rules.
        /// </summary>
        public bool IsSequenzaTemporaleValida(int? progrSovrGruppo, int progrCorrente, DateTime? nuovaData, string tipoEvento)
        {
            // 1. Recupero tutti gli eventi del gruppo dal DB
            DataTable storicoEventi = inOut.GetNotifichePerGruppo(progrSovrGruppo);

            // 2. Scorro tutti gli eventi
            foreach (DataRow row in storicoEventi.Rows)
            {
                int currentRowProgr = Convert.ToInt32(row["progr"]);
                if (currentRowProgr == progrCorrente) continue;

                // A null nuovaData makes every comparison below false, so every rule passes.
                DateTime dataEsistente = Convert.ToDateTime(row["da_ti"]);
                string eventoEsistente = row["evento"].ToString();

                // REGOLA 1: Se sto modificando l'ENTRATA...
                if (tipoEvento == "ENTRATA")
                {
                    // A. L'entrata NON può precedere la Notifica
                    if (eventoEsistente == "NOTIFICA ENTRATA" && nuovaData < dataEsistente)
                    {
                        // Example: a notice at 09:00 and an entry at 08:45 end up here; an entry
                        // at exactly 09:00 is allowed.
                        MessageBoxEx.Show($"Data non valida: l'Entrata non può precedere la Notifica ({dataEsistente:dd/MM/yyyy HH:mm})",
                                          "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }

                    // B. L'entrata NON può seguire l'Uscita (REGOLA CRITICA)
                    if (eventoEsistente == "USCITA" && nuovaData > dataEsistente)
                    {
                        // Example: an existing exit at 10:00 and an entry at 10:30 fail here; an
                        // entry at 10:00 passes.
                        MessageBoxEx.Show($"La data di ENTRATA non può seguire l'Uscita ({dataEsistente:dd/MM/yyyy HH:mm})",
                                          "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }

                // REGOLA 2: Se sto modificando l'USCITA...
                if (tipoEvento == "USCITA")
                {
                    // A. L'uscita NON può precedere né la Notifica né l'Entrata (REGOLA CRITICA)
                    if (nuovaData < dataEsistente)
                    {
                        // This applies whatever the other event type is: an exit at 08:00 fails
                        // against an entry or notice at 08:30, and also against any later USCITA
                        // row in the same group.
                        MessageBoxEx.Show($"La data di USCITA non può precedere l'evento di {eventoEsistente} ({dataEsistente:dd/MM/yyyy HH:mm})",
                                          "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }

                // REGOLA 3: Se sto modificando la NOTIFICA
                if (tipoEvento == "NOTIFICA ENTRATA")
                {
                    // La notifica NON può stare dopo l'Entrata o l'Uscita (IN)
                    if (nuovaData > dataEsistente)
                    {
                        // This is also checked against every other event type, so a notice at
                        // 12:00 fails if the group holds any event at 11:00.
                        MessageBoxEx.Show($"La data d'INGRESSO della Notifica deve precedere l'evento di {eventoEsistente} ({dataEsistente:dd/MM/yyyy HH:mm})",
                                          "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }
            }
            // No other event conflicted, which includes the case of an empty group.
            return true;
        }

        /// <summary>
        /// Quick enable check run on text changes and calendar closes. Only emptiness is tested
        /// here; the full range, format and date checks run in controlloDatiOk when Conferma is
        /// pressed.
        /// </summary>
        private void AbilitaConferma()
        {
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;

            // The empty block leaves the button disabled when any date, time or coordinate field
            // is blank.
            if (tbGradiLat.Text.Length == 0 ||
                tbGradiLong.Text.Length == 0 ||
                tbMinutiLat.Text.Length == 0 ||
                tbMinutiLong.Text.Length == 0 ||
                tbSecondiLat.Text.Length == 0 ||
                tbSecondiLong.Text.Length == 0 ||
                string.IsNullOrEmpty(txtOraAttuale.Text) ||
                string.IsNullOrEmpty(txtMinutiAttuale.Text) ||
                string.IsNullOrEmpty(datePickerAttuale.Text))
            { }
            else
            {
                // The forecast fields count only while the notice panel is visible.
                if (timestampPrevisto.Visibility == Visibility.Visible)
                {
                    if (string.IsNullOrEmpty(txtOraPrevista.Text) ||
                        string.IsNullOrEmpty(txtMinutiPrevista.Text) ||
                        string.IsNullOrEmpty(datePickerPrevista.Text))
                    {
                        return;
                    }
                }
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            }
        }

        /// <summary>
        /// Full validation of the insert form. It disables Continua first and enables it again only
        /// at the very end, so any early false leaves it off. silentMode, used after a code change,
        /// hides the format, forecast-order and coordinate messages.
        /// </summary>
        private async Task<bool> controlloDatiOk(bool silentMode)
        {
            da_tiDB = App.GB.gpsLocalTime;

            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            // A missing date, hour or minutes returns false without any message, even when not
            // silent.
            if (datePickerAttuale.SelectedDate == null ||
                string.IsNullOrEmpty(txtOraAttuale.Text) ||
                string.IsNullOrEmpty(txtMinutiAttuale.Text))
            {
                return false;
            }
            string datetimeAttuale = datePickerAttuale.SelectedDate.Value.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT")) + " " + txtOraAttuale.Text.PadLeft(2, '0') + ":" + txtMinutiAttuale.Text.PadLeft(2, '0');

            // A non-empty result from checkCorrettezzaDataOra is the error text that is shown.
            string controlloDataOra = Utility_di_validazione.checkCorrettezzaDataOra(datetimeAttuale, txtOraAttuale.Text + ":" + txtMinutiAttuale.Text);
            if (!Utility_di_validazione.isEmpty(controlloDataOra))
            {
                if (!silentMode) MessageBoxEx.Show(controlloDataOra, "Verifica dati inseriti", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            DateTime dtAttuale = DateTime.ParseExact(datetimeAttuale, "dd/MM/yyyy HH:mm", new System.Globalization.CultureInfo("it-IT"));

            // The trip id is used for both departure comparisons: when isDataMinore reports the
            // time as earlier than the departure in tabellaPartenza, the save is refused and
            // selectDataMax supplies the time shown in the message.
            string id_viaggio = elneTo.businessLayer.Utility.getIdTrip();
            // Consideriamo valida una data precedente o uguale a quella di partenza
            if (elneTo.businessLayer.Utility.isDataMinore("", datetimeAttuale, App.GB.tabellaPartenza, id_viaggio))
            {
                MessageBoxEx.Show("Inserire una DATA e ORA attuale successiva alla Partenza già compilata: " + elneTo.businessLayer.Utility.selectDataMax("", App.GB.tabellaPartenza, id_viaggio).ToString(), "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // The remaining checks depend on the chosen event. A notice needs a valid forecast not
            // earlier than the current time, an entry needs valid coordinates, and an exit needs a
            // time after the code's last event plus valid coordinates. With no choice, validation
            // fails.
            if (opNotifica.IsChecked == true)
            {
                if (datePickerPrevista.SelectedDate == null ||
                    string.IsNullOrEmpty(txtOraPrevista.Text) ||
                    string.IsNullOrEmpty(txtMinutiPrevista.Text))
                {
                    return false;
                }
                // CONTROLLO TIMESTAMP PREVISTO
                string datetimePrevista = datePickerPrevista.SelectedDate.Value.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT")) + " " + txtOraPrevista.Text.PadLeft(2, '0') + ":" + txtMinutiPrevista.Text.PadLeft(2, '0');

                // The forecast is held to the same departure limit as the current time.
                if (elneTo.businessLayer.Utility.isDataMinore("", datetimePrevista, App.GB.tabellaPartenza, id_viaggio))
                {
                    MessageBoxEx.Show("Inserire una DATA e ORA prevista successiva alla Partenza già compilata: " + elneTo.businessLayer.Utility.selectDataMax("", App.GB.tabellaPartenza, id_viaggio).ToString(), "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                controlloDataOra = Utility_di_validazione.checkCorrettezzaDataOra(datetimePrevista, txtOraPrevista.Text + ":" + txtMinutiPrevista.Text);
                if (!Utility_di_validazione.isEmpty(controlloDataOra))
                {
                    if (!silentMode) MessageBoxEx.Show(controlloDataOra, "Verifica dati inseriti", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                // Controllo prevista deve essere SUCCESSIVA a dichiarazione
                DateTime dtPrevista = DateTime.ParseExact(datetimePrevista, "dd/MM/yyyy HH:mm", new System.Globalization.CultureInfo("it-IT"));
                // Equal times pass. Example: a current time of 10:00 and a forecast of 09:59 fail,
                // while a forecast of 10:00 passes.
                if (dtPrevista < dtAttuale)
                {
                    if (!silentMode) MessageBoxEx.Show("DATA e ORA prevista precedente a quella attuale.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

            }
            else if (opEntrata.IsChecked == true)
            {
                // CONTROLLO COORDINATE per ENTRATA
                string controlloCoordinate = Utility_di_validazione.checkCorrettezzaCoordinateNew
                (tbGradiLat, tbMinutiLat, tbSecondiLat, cbLat,
                 tbGradiLong, tbMinutiLong, tbSecondiLong, cbLong);

                if (!Utility_di_validazione.isEmpty(controlloCoordinate))
                {
                    if (!silentMode) MessageBoxEx.Show(controlloCoordinate, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            else if (opUscita.IsChecked == true)
            {
                // 1. CONTROLLO: DATA ATTUALE > PRECEDENTE (Notifica/Entrata)
                string sovSelected = cbSovranita.SelectedValue?.ToString();

                // Recupero lo stato attuale della sovranità dal DB
                DL_MV2J_GSA.StatoSovranita statoPrecedente = inOut.GetInfoStatoSovranita(sovSelected);

                // Se esiste un evento aperto (Notifica o Entrata)
                if (statoPrecedente.DataUltimoEvento != null)
                {
                    // La dichiarazione non può essere precedente o uguale alla precedente registrazione
                    if (dtAttuale <= statoPrecedente.DataUltimoEvento.Value)
                    {
                        // The exit must be strictly after DataUltimoEvento from
                        // GetInfoStatoSovranita: with a last event at 08:30, an exit at 08:30 is
                        // refused and 08:31 passes. A null date skips this check.
                        MessageBoxEx.Show("Inserire una DATA e ORA prevista successiva a quella della dichiarazione di Entrata: " + statoPrecedente.DataUltimoEvento.Value.ToString(), "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }

                // 2. CONTROLLO COORDINATE
                string controlloCoordinate = Utility_di_validazione.checkCorrettezzaCoordinateNew
                (tbGradiLat, tbMinutiLat, tbSecondiLat, cbLat,
                 tbGradiLong, tbMinutiLong, tbSecondiLong, cbLong);

                if (!Utility_di_validazione.isEmpty(controlloCoordinate))
                {
                    if (!silentMode) MessageBoxEx.Show(controlloCoordinate, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            else
            {
                return false; // Nessuna opzione selezionata
            }

            // Se abbiamo superato tutti i controlli, abilitiamo il pulsante Conferma
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            return true;
        }

        /// <summary>
        /// Validates the edit modal. It checks format and departure limit for the declaration time,
        /// then runs either the forecast checks when the forecast panel is shown or the coordinate
        /// checks when it is hidden, never both. Unlike controlloDatiOk, it does not touch the
        /// Continua button.
        /// </summary>
        private bool controlloEditDatiOk(bool silentMode)
        {
            da_tiDB = App.GB.gpsLocalTime;

            // An empty hour or minutes field returns false without a message.
            if (string.IsNullOrEmpty(txtOraEdit.Text) ||
                string.IsNullOrEmpty(txtMinutiEdit.Text))
            {
                return false;
            }
            else
            {
                string datetimeEdit = datePickerEdit.SelectedDate.Value.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT")) + " " + txtOraEdit.Text.PadLeft(2, '0') + ":" + txtMinutiEdit.Text.PadLeft(2, '0');
                string controlloDataOra = Utility_di_validazione.checkCorrettezzaDataOra(datetimeEdit, txtOraEdit.Text + ":" + txtMinutiEdit.Text);
                string id_viaggio;
                string datetimePrevista;
                if (!Utility_di_validazione.isEmpty(controlloDataOra))
                {
                    if (!silentMode) MessageBoxEx.Show(controlloDataOra, "Verifica dati inseriti", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                else
                {
                    var dtEdit = DateTime.ParseExact(datetimeEdit, "dd/MM/yyyy HH:mm", new System.Globalization.CultureInfo("it-IT"));
                    id_viaggio = elneTo.businessLayer.Utility.getIdTrip();
                    if (elneTo.businessLayer.Utility.isDataMinore("", datetimeEdit, App.GB.tabellaPartenza, id_viaggio))
                    {
                        MessageBoxEx.Show("Inserire una DATA e ORA attuale successiva alla Partenza già compilata: " + elneTo.businessLayer.Utility.selectDataMax("", App.GB.tabellaPartenza, id_viaggio).ToString(), "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }

                    // Panel visibility was set by btnModifica_Click according to whether the row
                    // has da_prev, so it decides which checks apply.
                    if (timestampPrevEdit.Visibility == Visibility.Visible)
                    {
                        if (string.IsNullOrEmpty(txtOraPrevEdit.Text) ||
                            string.IsNullOrEmpty(txtMinutiPrevEdit.Text))
                        {
                            return false;
                        }
                        // CONTROLLO TIMESTAMP PREVISTO EDIT
                        datetimePrevista = datePickerPrevEdit.SelectedDate.Value.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT")) + " " + txtOraPrevEdit.Text.PadLeft(2, '0') + ":" + txtMinutiPrevEdit.Text.PadLeft(2, '0');
                        if (elneTo.businessLayer.Utility.isDataMinore("", datetimePrevista, App.GB.tabellaPartenza, id_viaggio))
                        {
                            MessageBoxEx.Show("Inserire una DATA e ORA prevista successiva alla Partenza già compilata: " + elneTo.businessLayer.Utility.selectDataMax("", App.GB.tabellaPartenza, id_viaggio).ToString(), "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return false;
                        }
                        controlloDataOra = Utility_di_validazione.checkCorrettezzaDataOra(datetimePrevista, txtOraPrevEdit.Text + ":" + txtMinutiPrevEdit.Text);
                        if (!Utility_di_validazione.isEmpty(controlloDataOra))
                        {
                            if (!silentMode) MessageBoxEx.Show(controlloDataOra, "Verifica dati inseriti", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return false;
                        }
                        var dtPrevista = DateTime.ParseExact(datetimePrevista, "dd/MM/yyyy HH:mm", new System.Globalization.CultureInfo("it-IT"));
                        // As on insert, a forecast equal to the declaration time is accepted.
                        if (dtPrevista < dtEdit)
                        {
                            if (!silentMode) MessageBoxEx.Show("DATA e ORA PREVISTA precedente a quella della DICHIARAZIONE.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return false;
                        }
                    }
                    else
                    {
                        // Rows without a forecast have their coordinates checked with the same
                        // helper as the insert form.
                        string controlloCoordinate = Utility_di_validazione.checkCorrettezzaCoordinateNew
                        (tbGradiLatEdit, tbMinutiLatEdit, tbSecondiLatEdit, cbLatEdit,
                         tbGradiLongEdit, tbMinutiLongEdit, tbSecondiLongEdit, cbLongEdit);

                        if (!Utility_di_validazione.isEmpty(controlloCoordinate))
                        {
                            if (!silentMode) MessageBoxEx.Show(controlloCoordinate, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Copies GPS coordinates from the shared state into the boxes, except when past trips may
        /// be entered; in that case the boxes are left untouched for manual entry.
        /// </summary>
        private void caricaLatitudineLongitudine(string gLat, string mLat, string sLat, string pLat, string gLong, string mLong, string sLong, string pLong)
        {
            if (App.GB.pregressoViaggioAbilitato)
                return;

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
        /// Each PreviewTextInput handler tests the box's whole current text with the new characters
        /// appended. Non-digits are rejected, and the number must be in range, here 0 to 23.
        /// Example: typing 1 then 2 gives 12, which is accepted; typing 2 then 5 gives 25, which is
        /// refused. The caret position and any selection play no part.
        /// </summary>
        private void txtOra_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (isNotNumeric == false)
            {
                if (Convert.ToInt32(txtOraAttuale.Text + e.Text) > -1 && Convert.ToInt32(txtOraAttuale.Text + e.Text) < 24)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same rule for the current minutes, 0 to 59.
        /// </summary>
        private void txtMinuti_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (isNotNumeric == false)
            {
                if (Convert.ToInt32(txtMinutiAttuale.Text + e.Text) > -1 && Convert.ToInt32(txtMinutiAttuale.Text + e.Text) < 60)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Forecast hour, 0 to 23.
        /// </summary>
        private void txtOraPrevista_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (isNotNumeric == false)
            {
                if (Convert.ToInt32(txtOraPrevista.Text + e.Text) > -1 && Convert.ToInt32(txtOraPrevista.Text + e.Text) < 24)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Forecast minutes, 0 to 59.
        /// </summary>
        private void txtMinutiPrevista_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (isNotNumeric == false)
            {
                if (Convert.ToInt32(txtMinutiPrevista.Text + e.Text) > -1 && Convert.ToInt32(txtMinutiPrevista.Text + e.Text) < 60)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Latitude degrees accept 0 to 90.
        /// </summary>
        private void tbGradiLat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (isNotNumeric == false)
            {
                if (Convert.ToInt32(tbGradiLat.Text + e.Text) > -1 && Convert.ToInt32(tbGradiLat.Text + e.Text) < 91)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Latitude minutes accept 0 to 59.
        /// </summary>
        private void tbMinutiLat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (isNotNumeric == false)
            {
                if (Convert.ToInt32(tbMinutiLat.Text + e.Text) > -1 && Convert.ToInt32(tbMinutiLat.Text + e.Text) < 60)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Latitude seconds accept 0 to 60, one more than the minutes range.
        /// </summary>
        private void tbSecondiLat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (isNotNumeric == false)
            {
                if (Convert.ToInt32(tbSecondiLat.Text + e.Text) > -1 && Convert.ToInt32(tbSecondiLat.Text + e.Text) < 61)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Longitude degrees accept 0 to 180, so up to three digits.
        /// </summary>
        private void tbGradiLong_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (isNotNumeric == false)
            {
                if (Convert.ToInt32(tbGradiLong.Text + e.Text) > -1 && Convert.ToInt32(tbGradiLong.Text + e.Text) < 181)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Longitude minutes accept 0 to 59.
        /// </summary>
        private void tbMinutiLong_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (isNotNumeric == false)
            {
                if (Convert.ToInt32(tbMinutiLong.Text + e.Text) > -1 && Convert.ToInt32(tbMinutiLong.Text + e.Text) < 60)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Longitude seconds accept 0 to 60.
        /// </summary>
        private void tbSecondiLong_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (isNotNumeric == false)
            {
                if (Convert.ToInt32(tbSecondiLong.Text + e.Text) > -1 && Convert.ToInt32(tbSecondiLong.Text + e.Text) < 61)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Picking a date re-evaluates whether Continua may be enabled.
        /// </summary>
        private void datePicker_CalendarClosed(object sender, RoutedEventArgs e)
        {
            AbilitaConferma();
        }

        /// <summary>
        /// Every text change routed here re-runs the emptiness check behind the Continua button.
        /// </summary>
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        /// <summary>
        /// Hides the coordinate, forecast, timestamp and event-type sections so nothing can be
        /// filled in before a code is chosen.
        /// </summary>
        private void initCombo()
        {
            gps.Visibility = Visibility.Collapsed;
            timestampPrevisto.Visibility = Visibility.Collapsed;
            Timestamp.Visibility = Visibility.Collapsed; // Nascondi timestamp fino a selezione valida
            Tipo.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// On a code choice, asks the data layer which event comes next for that code and which
        /// group and progr it belongs to, then shows the form, preselects the radio button and runs
        /// a silent validation to set the Continua state.
        /// </summary>
        private void cbSovranita_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Null arrives when popolaComboBox clears the selection, and there is nothing to
            // compute then.
            if (cbSovranita.SelectedValue == null) return;

            AggiornaTimestamp();

            // 1. Calcolo dello stato (Query 1)
            DL_MV2J_GSA.StatoDichiarazione stato = inOut.GetProssimoStatoDichiarazione(cbSovranita.SelectedValue.ToString());

            // 2. Memorizzo il gruppo trovato per il salvataggio successivo (se sarà una entrata o notifica)
            current_prog_gruppo_combo = stato.Progr_gruppo;
            current_progr_combo = stato.Progr;

            string codiceSovranitaSelezionato = cbSovranita.SelectedValue.ToString();

            // Mostra form
            Timestamp.Visibility = Visibility.Visible;
            Tipo.Visibility = Visibility.Visible;

            // 3. Impostazione del prossimo evento da dichiarare
            switch (stato.ProssimoEvento)
            {
                // ENTRATA and USCITA are forced: the notice and entry radios are disabled and the
                // forecast panel is hidden. A NOTIFICA ENTRATA state preselects the notice but
                // leaves the entry radio enabled, so the user may declare the entry directly. Any
                // other value leaves the radios as they were.
                case "ENTRATA":
                    opEntrata.IsChecked = true;
                    opUscita.IsChecked = false;
                    opNotifica.IsEnabled = false;
                    opEntrata.IsEnabled = false;
                    gps.Visibility = Visibility.Visible;
                    timestampPrevisto.Visibility = Visibility.Collapsed;
                    break;

                case "USCITA":
                    opEntrata.IsChecked = false;
                    opUscita.IsChecked = true;
                    opNotifica.IsEnabled = false;
                    opEntrata.IsEnabled = false;
                    gps.Visibility = Visibility.Visible;
                    timestampPrevisto.Visibility = Visibility.Collapsed;
                    break;

                case "NOTIFICA ENTRATA":
                    opEntrata.IsChecked = false;
                    opUscita.IsChecked = false;
                    opNotifica.IsChecked = true;
                    opNotifica.IsEnabled = true;
                    opEntrata.IsEnabled = true;
                    gps.Visibility = Visibility.Visible;
                    timestampPrevisto.Visibility = Visibility.Visible;
                    break;
            }

            // Valida stato
            controlloDatiOk(true);
        }

        /// <summary>
        /// Deletes the selected row after confirmation, refusing rows marked as sent. The group
        /// falls back to the row's own progr when progr_gruppo is DBNull, the same rule used for
        /// editing.
        /// </summary>
        private void btnElimina_Click(object sender, RoutedEventArgs e)
        {
            if (dgNotifiche.SelectedItem is DataRowView row)
            {
                int progr = Convert.ToInt32(row["progr"]);
                int progr_gruppo = (row["progr_gruppo"] == DBNull.Value) ? progr : Convert.ToInt32(row["progr_gruppo"]);
                string evento = row["evento"].ToString();

                if ((string)row["inviata"] == "SI")
                {
                    MessageBoxEx.Show("Non è possibile eliminare una dichiarazione già inviata.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                string conferma = "Sei sicuro di voler eliminare questa dichiarazione?";

                // The confirmation wording depends on the event type being deleted.
                if (evento == "NOTIFICA ENTRATA")
                    conferma = "ATTENZIONE: Eliminando la Notifica verranno eliminate anche le eventuali dichiarazioni di Entrata e Uscita collegate. Procedere?";
                if (evento == "ENTRATA")
                    conferma = "ATTENZIONE: Eliminando la dichiarazione di Entrata sarà eliminata anche l'eventuale dichiarazione di Uscita collegata. Procedere?";

                var res = MessageBoxEx.Show(conferma, "Conferma Eliminazione", MessageBoxButton.YesNo, MessageBoxImage.Warning);

                if (res == MessageBoxResult.Yes)
                {
                    // After deleting, the grid is reloaded and the code list rebuilt, which clears
                    // the selection and hides the form, so the next event is recomputed only after
                    // a fresh choice.
                    inOut.EliminaInOutAcque(progr, progr_gruppo, evento);
                    RefreshGrid();
                    popolaComboBox(cbSovranita);
                }
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            }
        }

        /// <summary>
        /// Opens the edit modal for the selected row. It refuses sent rows, loads the row's times
        /// and coordinates into the edit boxes, and stores its event type, progr and group for
        /// controlloEditDatiOk and controlloDatiUpdate.
        /// </summary>
        private void btnModifica_Click(object sender, RoutedEventArgs e)
        {
            if (dgNotifiche.SelectedItem is DataRowView row)
            {
                // 1. CONTROLLO PRELIMINARE: SE GIA' INVIATA, BLOCCA
                // Controlliamo che la riga selezionata non sia già stata inviata a SISP
                if ((string)row["inviata"] == "SI")
                {
                    MessageBoxEx.Show("Non è possibile modificare una dichiarazione già inviata.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // 3. POPOLAMENTO CAMPI DATA E ORA
                if (row["da_ti"] != DBNull.Value)
                {
                    // Times are split into a date plus a two-digit hour and minutes; for example,
                    // 07:05 gives 07 and 05.
                    DateTime da_ti_value = Convert.ToDateTime(row["da_ti"]);
                    datePickerEdit.SelectedDate = da_ti_value;
                    txtOraEdit.Text = da_ti_value.ToString("HH");
                    txtMinutiEdit.Text = da_ti_value.ToString("mm");
                }

                // 4. POPOLAMENTO DATA E ORA PREVISTA (SE ESISTE)
                // Controlliamo se il campo 'da_prev' ha dei valori
                if (row["da_prev"] != DBNull.Value)
                {
                    // Forecast panel visibility follows da_prev, and it also decides which checks
                    // controlloEditDatiOk runs.
                    timestampPrevEdit.Visibility = Visibility.Visible; // Mostro il blocco del pannello
                    DateTime da_prev_value = Convert.ToDateTime(row["da_prev"]);
                    datePickerPrevEdit.SelectedDate = da_prev_value;
                    txtOraPrevEdit.Text = da_prev_value.ToString("HH");
                    txtMinutiPrevEdit.Text = da_prev_value.ToString("mm");
                }
                else
                {
                    // Without a forecast, the picker is cleared so controlloDatiUpdate passes
                    // null.
                    timestampPrevEdit.Visibility = Visibility.Collapsed; // Nascondo il blocco
                    datePickerPrevEdit.SelectedDate = null;
                    txtOraPrevEdit.Text = "00";
                    txtMinutiPrevEdit.Text = "00";
                }

                // 5. CARICAMENTO COORDINATE (LOGICA ENTRATA vs USCITA/NOTIFICA)
                tipoEventoEdit = (string)row["evento"];
                // The boxes and orientation combos are cleared first, so an empty or short stored
                // string leaves them blank instead of showing the previous row's values.
                tbGradiLatEdit.Text = tbMinutiLatEdit.Text = tbSecondiLatEdit.Text = "";
                tbGradiLongEdit.Text = tbMinutiLongEdit.Text = tbSecondiLongEdit.Text = "";
                cbLatEdit.SelectedIndex = cbLongEdit.SelectedIndex = -1;

                if (tipoEventoEdit != "NOTIFICA ENTRATA")
                {
                    // Both branches parse the coordinates the same way; they differ only in the
                    // date label.
                    gpsEdit.Visibility = Visibility.Visible;

                    // --- GESTIONE LATITUDINE ---
                    // Scomponiamo la stringa "DDMMSSX" in parti da bloccare nelle caselle
                    string lat = row["latitudine"].ToString();

                    // Verifico che non sia vuoto e abbia lunghezza minima (es. 7 caratteri)
                    if (!string.IsNullOrEmpty(lat) && lat.Length >= 7)
                    {
                        // Gradi: primi 2 caratteri (Index 0)
                        tbGradiLatEdit.Text = lat.Substring(0, 2);

                        // Minuti: caratteri 3 e 4 (Index 2)
                        tbMinutiLatEdit.Text = lat.Substring(2, 2);

                        // Secondi: caratteri 5 e 6 (Index 4)
                        tbSecondiLatEdit.Text = lat.Substring(4, 2);
                    }
                    // --- GESTIONE LONGITUDINE ---
                    string lng = row["longitudine"].ToString();
                    // Verifico che non sia vuoto e abbia lunghezza minima (es. 8 caratteri)
                    if (!string.IsNullOrEmpty(lng) && lng.Length >= 8)
                    {
                        // Gradi: primi 3 caratteri (Index 0)
                        tbGradiLongEdit.Text = lng.Substring(0, 3);

                        // Minuti: caratteri 4 e 5 (Index 3)
                        tbMinutiLongEdit.Text = lng.Substring(3, 2);

                        // Secondi: caratteri 6 e 7 (Index 5)
                        tbSecondiLongEdit.Text = lng.Substring(5, 2);
                    }
                    // Orientamenti (Nord/Sud, Est/West) dall'ultima lettera
                    // Index 0 = Nord/Est, Index 1 = Sud/West
                    if (lat.Length >= 7)
                        cbLatEdit.SelectedIndex = (lat.Substring(6, 1) == "N") ? 0 : 1;
                    // Example: latitude 451230N gives 45, 12, 30 and index 0; longitude 0091545W
                    // gives 009, 15, 45 and index 1. Any letter other than N or E selects index 1.
                    if (lng.Length >= 8)
                        cbLongEdit.SelectedIndex = (lng.Substring(7, 1) == "E") ? 0 : 1;

                    // Imposto Label specifica per Entrata/Uscita
                    if (tipoEventoEdit == "ENTRATA")
                        lblDatePickerEdit.Content = "Data e Ora di Ingresso *";
                    else
                        lblDatePickerEdit.Content = "Data e Ora di Uscita *";
                }
                else
                {
                    // Notice rows show the same coordinate panel, filled by the same
                    // fixed-position parse, with a general declaration label.
                    gpsEdit.Visibility = Visibility.Visible;

                    // --- GESTIONE LATITUDINE ---
                    // Scomponiamo la stringa "DDMMSSX" in parti da bloccare nelle caselle
                    string lat = row["latitudine"].ToString();

                    // Verifico che non sia vuoto e abbia lunghezza minima (es. 7 caratteri)
                    if (!string.IsNullOrEmpty(lat) && lat.Length >= 7)
                    {

                        // Gradi: primi 2 caratteri (Index 0)
                        tbGradiLatEdit.Text = lat.Substring(0, 2);

                        // Minuti: caratteri 3 e 4 (Index 2)
                        tbMinutiLatEdit.Text = lat.Substring(2, 2);

                        // Secondi: caratteri 5 e 6 (Index 4)
                        tbSecondiLatEdit.Text = lat.Substring(4, 2);

                    }
                    // --- GESTIONE LONGITUDINE ---
                    string lng = row["longitudine"].ToString();
                    // Verifico che non sia vuoto e abbia lunghezza minima (es. 8 caratteri)
                    if (!string.IsNullOrEmpty(lng) && lng.Length >= 8)
                    {
                        // Gradi: primi 3 caratteri (Index 0)
                        tbGradiLongEdit.Text = lng.Substring(0, 3);

                        // Minuti: caratteri 4 e 5 (Index 3)
                        tbMinutiLongEdit.Text = lng.Substring(3, 2);

                        // Secondi: caratteri 6 e 7 (Index 5)
                        tbSecondiLongEdit.Text = lng.Substring(5, 2);
                    }
                    // Orientamenti (Nord/Sud, Est/West) dall'ultima lettera
                    // Index 0 = Nord/Est, Index 1 = Sud/West
                    if (lat.Length >= 7)
                        cbLatEdit.SelectedIndex = (lat.Substring(6, 1) == "N") ? 0 : 1;
                    if (lng.Length >= 8)
                        cbLongEdit.SelectedIndex = (lng.Substring(7, 1) == "E") ? 0 : 1;

                    lblDatePickerEdit.Content = "Data e Ora Dichiarazione *";
                }

                // The group falls back to the row's own progr when progr_gruppo is DBNull; the
                // direct int casts require these columns to hold Int32 values.
                if (row["progr_gruppo"] != DBNull.Value)
                {
                    this.current_progr_gruppo_editing = (int)row["progr_gruppo"];
                }
                else
                {
                    this.current_progr_gruppo_editing = (int)row["progr"];
                }
                this.current_progr_editing = (int)row["progr"];

                // 8. MOSTRA FINESTRA MODALE
                ModalOverlay.Visibility = Visibility.Visible;
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            }
        }

        /// <summary>
        /// Modify and Delete are enabled only for a selected row whose inviata value, trimmed and
        /// upper-cased, is not SI; with no selection, both are disabled.
        /// </summary>
        private void dgNotifiche_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dgNotifiche.SelectedItem is DataRowView row)
            {
                // Controllo se la riga è stata inviata (Trim e ToUpper per sicurezza su spazi o minuscole)
                string stato = row["inviata"]?.ToString() ?? "";

                if (stato.Trim().ToUpper() != "SI")
                {
                    btnModifica.IsEnabled = true;
                    btnElimina.IsEnabled = true;
                }
                else
                {
                    btnModifica.IsEnabled = false;
                    btnElimina.IsEnabled = false;
                }
            }
            else
            {
                btnModifica.IsEnabled = false;
                btnElimina.IsEnabled = false;
            }
        }

        // 5. MODALE - ANNULLA
        private void AnnullaEdit_Click(object sender, RoutedEventArgs e)
        {
            // Chiude la finestra modale annullando le modifiche
            ModalOverlay.Visibility = Visibility.Collapsed;
            // Closing the modal re-evaluates the main form's Continua state, which
            // btnModifica_Click had disabled.
            AbilitaConferma();
        }

        // 6. MODALE - SALVA
        private void SalvaEdit_Click(object sender, RoutedEventArgs e)
        {
            // Validazione campi obbligatori
            if (controlloEditDatiOk(false))
            {
                // Eseguo l'Update sul database
                if (controlloDatiUpdate())
                {
                    // Ricarico la lista per mostrare i dati aggiornati
                    RefreshGrid();

                    // Chiudo la finestra modale
                    ModalOverlay.Visibility = Visibility.Collapsed;
                    // Reached only when both field validation and the database-side save succeed;
                    // on any failure the modal stays open with the entered values.
                    AbilitaConferma();
                }
            }
        }

        private void datePicker_EditCalendarClosed(object sender, RoutedEventArgs e)
        {
        }

        private void txtOraPrevista_PreviewTextEdit(object sender, TextCompositionEventArgs e)
        {
        }

        private void txtMinutiPrevista_PreviewTextEdit(object sender, TextCompositionEventArgs e)
        {
        }

        private void TextEditChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Choosing the notice shows the forecast panel, whose fields AbilitaConferma then also
        /// requires.
        /// </summary>
        private void opNotifica_Click(object sender, RoutedEventArgs e)
        {
            timestampPrevisto.Visibility = Visibility.Visible;
            AbilitaConferma();
        }

        /// <summary>
        /// Choosing the entry hides the forecast panel, so its fields no longer count toward
        /// enabling Continua.
        /// </summary>
        private void opEntrata_Click(object sender, RoutedEventArgs e)
        {
            timestampPrevisto.Visibility = Visibility.Collapsed;
            AbilitaConferma();

        }

        /// <summary>
        /// Edit-modal counterparts of the coordinate filters, with the same ranges: latitude
        /// degrees 0 to 90.
        /// </summary>
        private void tbGradiLatEdit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (isNotNumeric == false)
            {
                if (Convert.ToInt32(tbGradiLatEdit.Text + e.Text) > -1 && Convert.ToInt32(tbGradiLatEdit.Text + e.Text) < 91)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Latitude minutes accept 0 to 59.
        /// </summary>
        private void tbMinutiLatEdit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (isNotNumeric == false)
            {
                if (Convert.ToInt32(tbMinutiLatEdit.Text + e.Text) > -1 && Convert.ToInt32(tbMinutiLatEdit.Text + e.Text) < 60)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Latitude seconds accept 0 to 60.
        /// </summary>
        private void tbSecondiLatEdit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (isNotNumeric == false)
            {
                if (Convert.ToInt32(tbSecondiLatEdit.Text + e.Text) > -1 && Convert.ToInt32(tbSecondiLatEdit.Text + e.Text) < 61)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Longitude degrees accept 0 to 180.
        /// </summary>
        private void tbGradiLongEdit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (isNotNumeric == false)
            {
                if (Convert.ToInt32(tbGradiLongEdit.Text + e.Text) > -1 && Convert.ToInt32(tbGradiLongEdit.Text + e.Text) < 181)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Longitude minutes accept 0 to 59.
        /// </summary>
        private void tbMinutiLongEdit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (isNotNumeric == false)
            {
                if (Convert.ToInt32(tbMinutiLongEdit.Text + e.Text) > -1 && Convert.ToInt32(tbMinutiLongEdit.Text + e.Text) < 60)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Longitude seconds accept 0 to 60.
        /// </summary>
        private void tbSecondiLongEdit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (isNotNumeric == false)
            {
                if (Convert.ToInt32(tbSecondiLongEdit.Text + e.Text) > -1 && Convert.ToInt32(tbSecondiLongEdit.Text + e.Text) < 61)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }



        /// <summary>
        /// Combo item: Etichetta is the label displayed, and Codice is the value read back through
        /// SelectedValue.
        /// </summary>
        public class Sovranita
        {
            public string Etichetta { get; set; }
            public string Codice { get; set; }
        }
    }
}
