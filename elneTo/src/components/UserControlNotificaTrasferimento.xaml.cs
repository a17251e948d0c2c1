/*
 * Drives a form that records a transfer notification: vessel details read from the data layer, a
 * departure date and time, a position in degrees, minutes, seconds and hemisphere, a count of
 * transport cages, and identifiers that are either picked from the JFO list or typed by hand. The
 * host MainView sends string messages to MessageHandler. "Continua" validates the form and inserts
 * a record, while "Indietro" leaves the page, first deleting a notification that was already
 * inserted. Each text change, mode switch or calendar close reruns AbilitaConferma, which keeps
 * the host's continue button enabled only while every required field is filled. Shared state lives
 * in App.GB: correction mode, whether a notification exists, GPS time and coordinates used to
 * prefill the form, and the page that navigation replaces.
 */
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using elneTo.Views;
using System;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlNotificaTrasferimento.xaml
    /// </summary>
    public partial class UserControlNotificaTrasferimento : UserControl
    {
        /// <summary>
        /// Data-layer object for the notification records; it reads the current notification,
        /// inserts new ones and deletes the last one.
        /// </summary>
        DL_MV2J_PNT pnt = new DL_MV2J_PNT();
        DL_MV2JRBTI_CVT rbti_cvt = new DL_MV2JRBTI_CVT();

        /// <summary>
        /// latLongModificato makes event_GotFocus change flag only once. flag starts at "0",
        /// becomes "1" after that first focus, is never reset for this instance, and is stored with
        /// each inserted record.
        /// </summary>
        bool latLongModificato = false;
        String flag = "0";
        public UserControlNotificaTrasferimento()
        {
            // InitializeComponent must run first because SetupPagina and the handlers below work
            // on the named controls. The handler is attached to the current MainView page, so host
            // buttons reach this control through string messages.
            InitializeComponent();

            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;

            // The two SetupPagina calls differ only in their first argument, which is false in
            // correction mode and true otherwise.
            if (App.GB.correzione)
                Webpart.SetupPagina(false, false, false, true, false, true, "", "Dichiarazione Notifica Trasferimento Tonno Rosso", "CONFERMA", "");
            else
                Webpart.SetupPagina(true, false, false, true, false, true, "", "Dichiarazione Notifica Trasferimento Tonno Rosso", "CONFERMA", "");

            // Saves the current view state as the back state before the user can navigate away.
            App.GB.BackViewState = App.GB.ViewState;


        }

        public void MessageHandler(string message)
        {
            // Messages are plain strings compared exactly. Any value other than the four handled
            // here is ignored.
            if (message == "Continua")
            {
                Conferma();
            }
            else
            {
                //se il messaggio arriva da MainWindow
                if (message == "Indietro")
                {
                    Indietro();
                }
                else
                {
                    if (message == "Aux")
                    {
                        // "Aux" has no action on this page.
                        return;
                    }
                    else
                    {
                        if (message == "Unload")
                        {
                            // Detaches the handler from the view in paginaPadre, and only when
                            // that reference is not null.
                            if (App.GB.paginaPadre != null)
                                ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
                        }
                    }
                }


            }






        }
        /// <summary>
        /// Nel caso in cui la navigazione passi per la whitelist i controlli vengono abilitati
        /// </summary>
        void AbilitaControlliWhiteList()
        {
            // Time, date and coordinate inputs are editable only when the whitelist flag is
            // exactly "S" or a past trip is enabled; otherwise all eleven controls are locked.
            if (App.GB.abilitazioneInWhiteList == "S" || App.GB.pregressoViaggioAbilitato)
            {
                tbOra.IsEnabled = true;
                tbMinuti.IsEnabled = true;
                tbGradiLat.IsEnabled = true;
                tbGradiLong.IsEnabled = true;
                tbMinutiLat.IsEnabled = true;
                tbMinutiLong.IsEnabled = true;
                tbSecondiLat.IsEnabled = true;
                tbSecondiLong.IsEnabled = true;
                cbLat.IsEnabled = true;
                cbLong.IsEnabled = true;
                datePicker1.IsEnabled = true;
            }
            else
            {
                tbOra.IsEnabled = false;
                tbMinuti.IsEnabled = false;
                tbGradiLat.IsEnabled = false;
                tbGradiLong.IsEnabled = false;
                tbMinutiLat.IsEnabled = false;
                tbMinutiLong.IsEnabled = false;
                tbSecondiLat.IsEnabled = false;
                tbSecondiLong.IsEnabled = false;
                cbLat.IsEnabled = false;
                cbLong.IsEnabled = false;
                datePicker1.IsEnabled = false;
            }
        }
        /// <summary>
        /// Funzione che permette di tornare allìultima pagina visualizzata, quindi la view Dichiarazioni
        /// </summary>
        private void Indietro()
        {
            // Clears the flag that UserControl_Loaded set, before leaving the page.
            App.GB.isDichiarazioneNotificaTrasferimento = false;
            // In correction mode the method returns straight to OPERAZIONI and deletes nothing.
            if (App.GB.correzione)
            {
                //Mi riporta nella pagina OPERAZIONI
                core.ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
                return;
            }
            else
            {
                if (App.GB.notificaTrasferimentoInserita)
                {
                    // A notification that was already inserted is removed before leaving: first
                    // its SPE rows for the current ir and notification code, then the most recent
                    // PNT record.
                    DL_MV2JPNT_SPE spe = new DL_MV2JPNT_SPE();
                    spe.delete(App.GB.ir, App.GB.codiceNotificaTrasferimento);

                    int idPnt = pnt.getLast();
                    pnt.deleteLast(idPnt);
                    if (App.GB.correzione)
                        core.ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
                    else
                        if (App.GB.tonnoRosso.Equals("1"))
                    {
                        core.ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
                    }
                    else
                    {
                        core.ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONI, "GDB", "vs=", App.GB.pagina);
                    }

                }
            }
            // The destination depends on tonnoRosso: "1" selects DICHIARAZIONITONNOROSSO and any
            // other value selects DICHIARAZIONI.
            if (App.GB.tonnoRosso.Equals("1"))
            {
                core.ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
            }
            else
            {
                core.ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONI, "GDB", "vs=", App.GB.pagina);
            }
        }

        /// <summary>
        /// Funzione eseguita al caricamento della pagina
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Marks that the notification page is open; Indietro sets this back to false.
            App.GB.isDichiarazioneNotificaTrasferimento = true;

            cbLat.Text = "";
            cbLong.Text = "";
            // Vessel labels are filled first because Conferma later stores labelNome and
            // labelICAAT in the new record.
            caricaDatiNave();
            if (App.GB.notificaTrasferimentoInserita)
            {
                string sGabbie;
                string sIdUE;
                string sNa;
                string sIcaat;
                // When a stored notification is found, the form is switched to manual entry.
                // VerificaModo clears naTb and icaatTb, so the stored values are written only
                // after that call; in the other order they would be wiped.
                if (pnt.getNotificaAttuale(out sGabbie, out sIdUE, out sNa, out sIcaat))
                {
                    CheckBoxManuale.IsChecked = true;
                    VerificaModo();
                    tbNumeroGabbie.Text = sGabbie;
                    IdUETb.Text = sIdUE;
                    naTb.Text = sNa;
                    icaatTb.Text = sIcaat;
                }
            }
            // Coordinates are prefilled only when both full strings and all six degree, minute and
            // second parts are non-empty; the hemisphere values are not checked. Each field is
            // dereferenced by Equals, so each must be non-null.
            if (!App.GB.latitudineGradiMinSec.Equals("") && !App.GB.longitudineGradiMinSec.Equals("") && !App.GB.gradiLat.Equals("") && !App.GB.minutiLat.Equals("") && !App.GB.secondiLat.Equals("") && !App.GB.gradiLong.Equals("") && !App.GB.minutiLong.Equals("") && !App.GB.secondiLong.Equals(""))
                caricaLatitudineLongitudine(App.GB.gradiLat, App.GB.minutiLat, App.GB.secondiLat, App.GB.orientLat, App.GB.gradiLong, App.GB.minutiLong, App.GB.secondiLong, App.GB.orientLong);


            // GPS time and date are copied only when no past trip is enabled.
            // caricaLatitudineLongitudine makes the same check, so a past trip leaves every
            // position and time field for the user to fill in.
            if (!App.GB.pregressoViaggioAbilitato)
            {
                tbOra.Text = App.GB.gpsLocalTimeOra;
                tbMinuti.Text = App.GB.gpsLocalTimeMinuti;
                datePicker1.SelectedDate = App.GB.gpsLocalData;
            }

        }

        /// <summary>
        /// Funzione che permette di caricare la Latitudine e la Longitudine nei campi della pagina
        /// </summary>
        private void caricaLatitudineLongitudine(String gLat, String mLat, String sLat, String pLat, String gLong, String mLong, String sLong, String pLong)
        {
            if (App.GB.pregressoViaggioAbilitato)
            {
                return;
            }
            // The values are copied as text without validation; controlloDatiOk checks them when
            // the form is confirmed.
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
        /// Funzione che permette di inserire manualmente la notifica di trasferimento, inserendo tutti i dati necessari
        /// </summary>
        private void Conferma()
        {
            // Nothing is saved and no feedback is given here if validation fails; controlloDatiOk
            // shows its own messages.
            if (controlloDatiOk())
            {
                // The parts are joined with no separator. For example, degrees "45", minutes "30",
                // seconds "12" and hemisphere "N" give "453012N".
                string latitudine = tbGradiLat.Text + tbMinutiLat.Text + tbSecondiLat.Text + cbLat.Text;
                string longitudine = tbGradiLong.Text + tbMinutiLong.Text + tbSecondiLong.Text + cbLong.Text;
                // The date is formatted dd/MM/yyyy with the it-IT culture. Hour and minute are
                // appended as typed, without padding, so hour "9" and minute "5" give "dd/MM/yyyy
                // 9:5".
                string dataPartenza = datePicker1.SelectedDate.Value.ToString("dd/MM/yyyy", new CultureInfo("it-IT")) + " " + tbOra.Text + ":" + tbMinuti.Text;
                int id = 0;
                // A collapsed JFO list means manual mode, so the EU id is read from IdUETb;
                // otherwise the display text of the selected JFO entry is used. The two inserts
                // are otherwise identical.
                if (cbListaJFO.Visibility == Visibility.Collapsed)
                {
                    id = pnt.insert(App.GB.ir, dataPartenza, latitudine, longitudine, labelNome.Content.ToString(), labelICAAT.Content.ToString(), tbNumeroGabbie.Text, flag, null, App.GB.cf, "NON_INVIATA", "1", IdUETb.Text, naTb.Text, icaatTb.Text);
                }
                else
                {
                    id = pnt.insert(App.GB.ir, dataPartenza, latitudine, longitudine, labelNome.Content.ToString(), labelICAAT.Content.ToString(), tbNumeroGabbie.Text, flag, null, App.GB.cf, "NON_INVIATA", "1", cbListaJFO.Text, naTb.Text, icaatTb.Text);
                }
                // A returned id of 0 counts as a failed insert and leaves the page unchanged
                // without a message. Any other id marks the notification as inserted and reloads
                // this same view.
                if (id != 0)
                {
                    App.GB.notificaTrasferimentoInserita = true;
                    core.ViewState.getInstance().getViewState_STATIC(path.TONNOROSSONOTIFICATRASFERIMENTO, "GDB", "vs=", App.GB.pagina);

                }
            }
        }
        /// <summary>
        /// Funzione che permette di abilitare il bottone "CONFERMA" quando tutti i dati sono stati inseriti correttamente
        /// </summary>
        private bool AbilitaConferma()
        {

            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;

            // The host's continue button is disabled before these checks, so any early return
            // leaves it disabled. It is enabled again only when every check passes.
            if (tbGradiLat.Text == "") return false;
            if (tbGradiLong.Text == "") return false;
            if (tbMinuti.Text == "") return false;
            if (tbMinutiLat.Text == "") return false;
            if (tbMinutiLong.Text == "") return false;
            if (tbNumeroGabbie.Text == "") return false;
            if (tbOra.Text == "") return false;
            if (tbSecondiLat.Text == "") return false;
            if (tbSecondiLong.Text == "") return false;
            // Both hemisphere combos need a selected item; typed text alone does not count.
            if (cbLat.SelectedIndex == -1) return false;
            if (cbLong.SelectedIndex == -1) return false;
            // The JFO list is required only when it is visible, that is, outside manual mode. Its
            // border turns red when it is empty and Navy once it has a value.
            if (cbListaJFO.Visibility == Visibility.Visible)
            {
                if (cbListaJFO.Text == "")
                {
                    cbListaJFO.BorderBrush = System.Windows.Media.Brushes.Red;
                    return false;
                }
                else
                {
                    cbListaJFO.BorderBrush = System.Windows.Media.Brushes.Navy;
                }
            }
            if (naTb.Text == "") return false;
            if (icaatTb.Text == "") return false;
            // The date is tested through the picker's text. This handler runs on CalendarClosed
            // and not on a text change.
            if (datePicker1.Text.Length == 0) return false;
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            return true;



        }
        /// <summary>
        /// Funzione che permette di controllare che i dati immessi dall'utente siano corretti
        /// </summary>
        private bool controlloDatiOk()
        {
            // Hour and minute are checked before the date string is built. SelectedDate.Value also
            // requires a selected date, otherwise it throws.
            if (String.IsNullOrEmpty(tbOra.Text) || String.IsNullOrEmpty(tbMinuti.Text))
                return false;
            string dataPartenza = datePicker1.SelectedDate.Value.ToString("dd/MM/yyyy", new CultureInfo("it-IT")) + " " + tbOra.Text + ":" + tbMinuti.Text;
            // Each validator returns an error message, and an empty result means the value is
            // valid. The coordinate result is computed here but reported only after the date
            // checks, so date errors are shown first.
            string contrCoordinate = Utility_di_validazione.verificaCoordinateAree(tbGradiLat, tbMinutiLat, tbSecondiLat, cbLat, tbGradiLong, tbMinutiLong, tbSecondiLong, cbLong);
            string contrCorrDataOra = Utility_di_validazione.checkCorrettezzaDataOra(dataPartenza, tbOra.Text + ":" + tbMinuti.Text);
            if (!Utility_di_validazione.isEmpty(contrCorrDataOra))
            {
                MessageBoxEx.Show(contrCorrDataOra, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            else if (!Utility_di_validazione.isMaggiore1hDataOdierna(dataPartenza).Equals(""))
            {
                MessageBoxEx.Show(Utility_di_validazione.isMaggiore1hDataOdierna(dataPartenza), "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            else if (!businessLayer.Utility.isDataMaggiore(App.GB.tonnoRosso, dataPartenza, App.GB.tabellaPartenza, ""))
            {
                MessageBoxEx.Show("Inserire una data successiva all'ultima partenza: " + businessLayer.Utility.selectDataMax(App.GB.tonnoRosso, App.GB.tabellaPartenza, "").ToString(), "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            if (!Utility_di_validazione.isEmpty(contrCoordinate))
            {
                MessageBoxEx.Show(contrCoordinate, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            // The cage count must be non-empty after trimming and a positive integer. Keyboard
            // filtering only limits input to digits, so a value like "0" is rejected here.
            if (Utility_di_validazione.isEmpty(tbNumeroGabbie.Text.Trim()))
            {
                MessageBoxEx.Show("Inserire il numero delle gabbie di trasporto", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            if (!Utility_di_validazione.ValoreInteroPositivo(tbNumeroGabbie.Text.Trim()))
            {
                MessageBoxEx.Show("Il numero delle gabbie deve essere un intero positivo", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the first focus on any control wired to this handler has an effect; later focus
        /// events change nothing.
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
        /// Funzione che permette di annullare la dichiarazione di trasferimento precedentemente inserita
        /// </summary>
        private void Annulla()
        {
            // Deleting is possible only after a notification has been inserted, and only after the
            // user answers Yes. Declining leaves everything unchanged.
            if (App.GB.notificaTrasferimentoInserita)
            {
                MessageBoxResult mbr = MessageBoxEx.Show("Vuoi eliminare definitivamente la notifica di trasferimento?", "Conferma", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (mbr == MessageBoxResult.Yes)
                {
                    // Uses the same deletion order as Indietro: first the SPE rows for the
                    // notification code, then the last PNT record.
                    DL_MV2JPNT_SPE spe = new DL_MV2JPNT_SPE();
                    spe.delete(App.GB.ir, App.GB.codiceNotificaTrasferimento);

                    int idPnt = pnt.getLast();
                    pnt.deleteLast(idPnt);
                    // In correction mode the user returns to OPERAZIONI; otherwise the tonnoRosso
                    // value chooses the declarations view, as in Indietro.
                    if (App.GB.correzione)
                        core.ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
                    else
                     if (App.GB.tonnoRosso.Equals("1"))
                    {
                        core.ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
                    }
                    else
                    {
                        core.ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONI, "GDB", "vs=", App.GB.pagina);
                    }
                }
            }
            else
                MessageBoxEx.Show("Non è stata inserita nessuna notifica.", "Verifica dati di Partenza", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Funzione che permette di caricare i dati della Nave nei campi della pagina
        /// </summary>
        private void caricaDatiNave()
        {

            // Only the first row of the first table is read, with columns NA, IR, RC and IN. An
            // empty result leaves the labels as they were.
            DL_MV2JANAG janag = new DL_MV2JANAG();
            DataSet ds_Janag = janag.select();
            if (ds_Janag.Tables.Count != 0)
            {
                if (ds_Janag.Tables[0].Rows.Count != 0)
                {
                    labelNome.Content = ds_Janag.Tables[0].Rows[0]["NA"].ToString();
                    labelIR.Content = ds_Janag.Tables[0].Rows[0]["IR"].ToString();
                    labelRadio.Content = ds_Janag.Tables[0].Rows[0]["RC"].ToString();
                    labelICAAT.Content = ds_Janag.Tables[0].Rows[0]["IN"].ToString();
                }
            }
        }
        /// <summary>
        /// Funzione che permette di inserire solo dati numerici minori di 24 nel formato ORE
        /// </summary>
        private void tbOra_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var isMatch = false;
            // Any non-digit character rejects the input. A digit is accepted only if the current
            // text plus the new text parses to 0 through 23, so "2" then "3" gives 23 and is
            // accepted, while "2" then "4" gives 24 and is blocked.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            isMatch = regex.IsMatch(e.Text);

            if (!isMatch)
            {
                if (Convert.ToInt32(tbOra.Text + e.Text) > -1 && Convert.ToInt32(tbOra.Text + e.Text) < 24)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Funzione che permette di inserire solo dati numerici minori di 60 nel formato MINUTI
        /// </summary>
        private void tbMinuti_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var isMatch = false;
            // Works like the hour filter with a limit of 0 through 59. "5" then "9" gives 59 and
            // is accepted, "6" then "0" gives 60 and is blocked, and "0" then "7" gives 7, so "07"
            // is allowed.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            isMatch = regex.IsMatch(e.Text);

            if (!isMatch)
            {
                if (Convert.ToInt32(tbMinuti.Text + e.Text) > -1 && Convert.ToInt32(tbMinuti.Text + e.Text) < 60)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Funzione che permette di inserire solo dati numerici nel campo del numero di gabbie
        /// </summary>
        private void tbNumeroGabbie_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only digits can be typed; controlloDatiOk checks that the value is positive.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Each text-change handler below reruns AbilitaConferma, so the continue button follows
        /// the state of the form after every edit.
        /// </summary>
        private void tbOra_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void tbMinuti_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void tbGradiLat_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void tbMinutiLat_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void tbSecondiLat_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void tbNumeroGabbie_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void tbGradiLong_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void tbMinutiLong_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void tbSecondiLong_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void btnAnnulla_Click(object sender, RoutedEventArgs e)
        {
            Annulla();
        }

        private void icaatTb_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void listaJFO_Loaded(object sender, RoutedEventArgs e)
        {
            // Loads the JFO entries and binds the first table's default view to the combo, showing
            // the nome column. The selection is cleared so that the user must choose an entry.
            DL_MV2J_JFO_TONNO_ROSSO jfo = new DL_MV2J_JFO_TONNO_ROSSO();
            DataSet ds = jfo.selectRimorchiatori();
            if (ds.Tables.Count != 0)
            {
                cbListaJFO.ItemsSource = ds.Tables[0].DefaultView;
                cbListaJFO.DisplayMemberPath = ds.Tables[0].Columns["nome"].ToString();
                cbListaJFO.SelectedIndex = -1;
            }
        }

        private void RicaricaJFO()
        {
            // Fills NA from the matricola column and ICCAT from the iccat column of the selected
            // row, or clears both when nothing is selected, then updates the button state.
            if (cbListaJFO.Text != "")
            {
                DataRowView drv = (DataRowView)cbListaJFO.SelectedItem;
                naTb.Text = drv["matricola"].ToString();
                icaatTb.Text = drv["iccat"].ToString();
            }
            else
            {
                naTb.Text = "";
                icaatTb.Text = "";
            }
            AbilitaConferma();
        }

        private void VerificaModo()
        {
            // Manual mode shows the EU id box and lets the user edit NA and ICCAT. List mode hides
            // the box, locks those fields and clears the list selection. Both branches then empty
            // NA and ICCAT, so changing mode always discards their values.
            if (CheckBoxManuale.IsChecked == true)
            {
                IdUETb.Visibility = Visibility.Visible;
                cbListaJFO.Visibility = Visibility.Collapsed;
                naTb.IsEnabled = true;
                icaatTb.IsEnabled = true;
            }
            else
            {
                IdUETb.Visibility = Visibility.Collapsed;
                cbListaJFO.Visibility = Visibility.Visible;
                naTb.IsEnabled = false;
                icaatTb.IsEnabled = false;
                cbListaJFO.SelectedIndex = -1;

            }
            naTb.Text = "";
            icaatTb.Text = "";
        }

        private void CheckBoxManuale_Click(object sender, RoutedEventArgs e)
        {
            // The mode is applied before AbilitaConferma because the JFO list's visibility decides
            // whether that list is required.
            VerificaModo();
            AbilitaConferma();
        }

        private void cbListaJFO_DropDownClosed(object sender, EventArgs e)
        {
            // The selection is read when the dropdown closes, not on each change while it is open.
            RicaricaJFO();
        }

        private void IdUETb_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void naTb_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void datePicker1_CalendarClosed(object sender, RoutedEventArgs e)
        {
            // A date picked from the calendar fires no TextChanged event on the text boxes, so the
            // button state is recomputed here.
            AbilitaConferma();
        }
    }
}
