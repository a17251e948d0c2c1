/*
 * Runs a WPF form for the notification titled "Dichiarazione Notifica Preventiva di Rientro". The
 * form collects the current date-time, a Rientro date-time, an optional Sbarco date-time, a
 * bordata start date, a port and a stop reason, then saves them through DL_MV2J_PNO and
 * DL_MV2JPSPE. On load it fills the form either from the last stored declaration or, after
 * returning from the port search, from values kept in App.GB fields. The host MainView's
 * NewMessage event drives the flow: "Continua" runs the validation chain and then Conferma's
 * insert or update, while "Indietro" clears state and navigates back. The date strings built
 * during validation live in fields that Conferma reads afterwards, so validation must run before
 * saving.
 */
using elneTo.core;
using elneTo.Resources;
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using elneTo.businessLayer;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Views;
using System.Threading.Tasks;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlNotificaPreventiva.xaml
    /// </summary>
    public partial class UserControlNotificaPreventiva : UserControl
    {
        /// <summary>
        /// Used in Conferma: after a first insert it gets an insert keyed by the new notification
        /// code, and after an update it gets a delete then an insert for the same code.
        /// </summary>
        DL_MV2JPSPE pspe = new DL_MV2JPSPE();
        /// <summary>
        /// Inserts a new notification or updates the existing one. After an insert its int result
        /// becomes the notification code, and after an update progrUpdate supplies that code.
        /// </summary>
        DL_MV2J_PNO pno = new DL_MV2J_PNO();
        /// <summary>
        /// Rientro date-time as "dd/MM/yyyy HH:mm" text. It is set at the start of controlloDatiOk
        /// and read later by Conferma.
        /// </summary>
        string datetimeRientro = "";
        /// <summary>
        /// Sbarco date-time text, set in controlloDatiOk only while the Sbarco block is visible.
        /// Conferma blanks it when the block is collapsed, so a value from an earlier pass is not
        /// saved.
        /// </summary>
        string datetimeSbarco = "";
        /// <summary>
        /// Current date-time entered in datePicker, tbOra and tbMinuti. It is the reference point
        /// that the Rientro and Sbarco times must not precede.
        /// </summary>
        string datetimeNow_data_set = "";
        /// <summary>
        /// Bordata date text with a fixed " 23:59" suffix. Every comparison therefore uses the last
        /// minute of the chosen day.
        /// </summary>
        string datetimeBordata = "";

        /// <summary>
        /// Trip id read on load and passed to every per-trip date check against the departure and
        /// return tables.
        /// </summary>
        string id_viaggio;

        /// <summary>
        /// Latest date found in the departure table for this trip. On a first load with no stored
        /// declaration, and outside pregresso mode, it becomes the default bordata date.
        /// </summary>
        DateTime dataPartenza = new DateTime();

        /// <summary>
        /// Bordata date picked on load. AbilitaDataOra puts the picker back to this value whenever
        /// the Sbarco block is hidden outside pregresso mode.
        /// </summary>
        DateTime _datetimeBordata;
        /// <summary>
        /// Passed to the port correctness check. Nothing in this class assigns it.
        /// </summary>
        bool isPortoModificato = false;

        /// <summary>
        /// Sets up the control. BackViewState is copied from ViewState before SetupPagina runs, and
        /// the only difference between the two SetupPagina calls is the first flag, which depends
        /// on App.GB.correzione.
        /// </summary>
        public UserControlNotificaPreventiva()
        {
            InitializeComponent();
            // The handler is attached to the page in App.GB.pagina. The "Unload" branch detaches
            // it from App.GB.paginaPadre.
            App.GB.BackViewState = App.GB.ViewState;

            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;

            if (App.GB.correzione) Webpart.SetupPagina(false, false, false, true, false, false, "", "Dichiarazione Notifica Preventiva di Rientro", "PESCATO", "");
            else
                Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione Notifica Preventiva di Rientro", "PESCATO", "");
        }

        /// <summary>
        /// Dispatches the host page's commands: "Continua" validates and saves, and "Indietro"
        /// navigates back. "Aux" is ignored, and "Unload" detaches this handler when a parent page
        /// is set. Any other message does nothing.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
                // Conferma is async void, so this call returns at its first await and the save
                // finishes later on the UI thread.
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

        /// <summary>
        /// Fills the form when the control loads. App.GB.primoCaricamentoPagina picks the source:
        /// true reads the last stored declaration, and false restores the values that
        /// buttonCercaPorto_Click saved before leaving for the port search.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            lblGMT1.Content = App.GB.GMT_DEP;
            lblGMT2.Content = App.GB.GMT_DEP;
            lblGMT.Content = App.GB.GMT_DEP;

            // Runs before the fields are filled, so it only decides whether the current-time
            // fields can be edited.
            AbilitaControlliWhiteList();

            id_viaggio = Utility.getIdTrip();

            // dataPartenza is read before the branches below, because the no-rows path uses it as
            // the default bordata date.
            dataPartenza = Utility.selectDataMax("", App.GB.tabellaPartenza, id_viaggio);

            if (!App.GB.pregressoViaggioAbilitato)
            {
                // Outside pregresso mode the current-time fields start from the GPS-derived
                // values, and AbilitaControlliWhiteList may have locked them.
                tbOra.Text = App.GB.gpsLocalTimeOra;
                tbMinuti.Text = App.GB.gpsLocalTimeMinuti;
                datePicker.SelectedDate = App.GB.gpsLocalData;
            }

            // Marks a notification as in progress. Indietro clears this flag.
            App.GB.isDichiarazioneNotificaRientro = true;
            if (App.GB.primoCaricamentoPagina)
            {
                // An empty DataSet, one with no tables, counts as a retrieval failure and throws
                // below. A table with no rows means no earlier declaration exists, so defaults are
                // used.
                DataSet ds = Utility.dettaglioUltimaDichiarazione(App.GB.ir, App.GB.tonnoRosso, App.GB.tabellaNotificaRientro);
                if (ds.Tables.Count != 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        // Setting notificaInserita makes Conferma update this record instead of
                        // inserting a new one.
                        App.GB.notificaInserita = true;
                        App.GB.codiceNotificaPreventiva = ds.Tables[0].Rows[0]["PROGR"].ToString();

                        // Direct cast, so a DBNull in DS throws InvalidCastException here.
                        _datetimeBordata = (DateTime)ds.Tables[0].Rows[0]["DS"];

                        // When the text of DS matches the text of DateTime's default value, the
                        // code treats the date as absent and falls back to the departure
                        // date-time.
                        if (_datetimeBordata.ToString() != "01/01/0001 00:00:00")
                        {
                            datePickerBordata.SelectedDate = _datetimeBordata;
                        }
                        else
                        {
                            // Reads the departure date-time in it-IT format, day before month.
                            // Text that does not parse throws FormatException.
                            _datetimeBordata = Convert.ToDateTime(App.GB.datetimePartenza, new System.Globalization.CultureInfo("it-IT"));
                            datePickerBordata.SelectedDate = _datetimeBordata;
                        }

                        App.GB.codicePorto = ds.Tables[0].Rows[0]["PO"].ToString();
                        // The stored value is a port code. The textbox shows the name that
                        // Utility.GetPorto returns for it.
                        tbPorto.Text = Utility.GetPorto(App.GB.codicePorto);
                        cbTipoPorto.Text = App.GB.portoItalianoEstero;

                        // Kept only in App.GB. cbMotivoScalo_Loaded later selects this code in the
                        // combo.
                        App.GB.motivoScalo = ds.Tables[0].Rows[0]["PC"].ToString();
                    }
                    else
                    {
                        // In pregresso mode no default bordata date is given, so the user must
                        // pick one.
                        if (!App.GB.pregressoViaggioAbilitato)
                        {
                            _datetimeBordata = dataPartenza;
                            datePickerBordata.SelectedDate = _datetimeBordata;
                        }

                        // With no earlier declaration, the port defaults to Utility.ultimoPorto().
                        tbPorto.Text = Utility.ultimoPorto();
                        cbTipoPorto.Text = App.GB.portoItalianoEstero;
                    }
                }
                else throw new Exception("Errore nel recupero dei dati relativi alla notifica preventiva di rientro.");
            }
            // SE CI SONO DATI IN TABELLA 
            else
            {
                // Restore branch. The bordata date was saved as "dd/MM/yyyy" text by
                // buttonCercaPorto_Click and is parsed back in it-IT format. The picker is set
                // only when the parsed value's text differs from the default DateTime text.
                _datetimeBordata = Convert.ToDateTime(App.GB.datetimeInizioBordata, new System.Globalization.CultureInfo("it-IT"));
                if (_datetimeBordata.ToString() != "01/01/0001 00:00:00")
                    datePickerBordata.SelectedDate = _datetimeBordata;

                cbTipoPorto.Text = App.GB.portoItalianoEstero;
                tbPorto.Text = App.GB.nomePorto;
            }
        }

        /// <summary>
        /// The current-time fields are editable only when the white-list flag is "S" or pregresso
        /// mode is on. Otherwise they keep the GPS values set on load.
        /// </summary>
        private void AbilitaControlliWhiteList()
        {
            if (App.GB.abilitazioneInWhiteList == "S" || App.GB.pregressoViaggioAbilitato)
            {
                tbOra.IsEnabled = true;
                tbMinuti.IsEnabled = true;
                datePicker.IsEnabled = true;
            }
            else
            {
                tbOra.IsEnabled = false;
                tbMinuti.IsEnabled = false;
                datePicker.IsEnabled = false;
            }
        }

        private void tbPorto_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Saves the form into App.GB fields and opens the port search page. Setting
        /// primoCaricamentoPagina to false makes the next load restore these values instead of
        /// rereading the database.
        /// </summary>
        private void buttonCercaPorto_Click(object sender, RoutedEventArgs e)
        {
            // Stored before validation too, so the port type is kept even when the search is
            // refused.
            App.GB.portoItalianoEstero = cbTipoPorto.Text;
            if (controlloDatiCerca())
            {
                App.GB.paginaPrecedente = "Dichiarazione di Notifica preventiva di Rientro";
                App.GB.portoInserito = tbPorto.Text;
                App.GB.portoItalianoEstero = cbTipoPorto.Text;

                // Each date-time is saved only when its picker and both of its time fields are
                // filled. A missing part leaves the earlier App.GB value in place.
                if (!string.IsNullOrEmpty(tbOraRientro.Text) && !string.IsNullOrEmpty(tbMinutiRientro.Text) && datePickerRientro.SelectedDate.HasValue)
                    App.GB.datetimeRientroNotifica = datePickerRientro.SelectedDate.Value.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT")) + " " + tbOraRientro.Text + ":" + tbMinutiRientro.Text;

                if (!string.IsNullOrEmpty(tbOraSbarco.Text) && !string.IsNullOrEmpty(tbMinutiSbarco.Text) && datePickerSbarco.SelectedDate.HasValue)
                    App.GB.datetimeSbarcoNotifica = datePickerSbarco.SelectedDate.Value.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT")) + " " + tbOraSbarco.Text + ":" + tbMinutiSbarco.Text;

                // Only the day is saved, as "dd/MM/yyyy". The restore branch in UserControl_Loaded
                // parses this format with it-IT culture.
                if (datePickerBordata.SelectedDate.HasValue)
                    App.GB.datetimeInizioBordata = datePickerBordata.SelectedDate.Value.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT"));

                App.GB.primoCaricamentoPagina = false;

                // Saves the selected code, not the displayed text. cbMotivoScalo_Loaded selects it
                // again by value.
                if (!cbMotivoScalo.Text.Equals(""))
                    App.GB.motivoScalo = cbMotivoScalo.SelectedValue.ToString();

                ViewState.getInstance().getViewState_STATIC(path.PORTO, "GDB", "vs=", App.GB.pagina);
            }
        }

        /// <summary>
        /// Binds the reason combo to the MV2JSCAL rows, showing DENOM and using CODE as the value.
        /// It then preselects any saved reason and updates the Sbarco block and the Continue button
        /// to match.
        /// </summary>
        private void cbMotivoScalo_Loaded(object sender, RoutedEventArgs e)
        {
            DataSet ds = Utility.getElementFromDb("MV2JSCAL");

            if (ds.Tables.Count != 0)
            {
                if (ds.Tables[0].Rows.Count != 0)
                {
                    cbMotivoScalo.ItemsSource = ds.Tables[0].DefaultView;
                    // Columns["DENOM"].ToString() returns the column name, so this sets the
                    // binding path "DENOM".
                    cbMotivoScalo.DisplayMemberPath = ds.Tables[0].Columns["DENOM"].ToString();
                    cbMotivoScalo.SelectedValuePath = ds.Tables[0].Columns["CODE"].ToString();
                }
            }

            // A saved reason is selected by its code. With an empty string nothing is selected,
            // and AbilitaConferma then keeps Continue disabled.
            if (!"".Equals(App.GB.motivoScalo))
                cbMotivoScalo.SelectedValue = App.GB.motivoScalo;

            AbilitaConferma();
            AbilitaDataOra(cbMotivoScalo.Text);
        }

        /// <summary>
        /// Saves only when controlloDatiOk passes, because that method also builds the date strings
        /// used here. A first save inserts and records the new code. A later save updates the
        /// record and rebuilds the DL_MV2JPSPE rows for that code. A zero result leaves the user on
        /// the page.
        /// </summary>
        private async void Conferma()
        {
            if (await controlloDatiOk())
            {
                int result = 0;

                // Same value as datetimeNow_data_set, built again from the same controls.
                string data_sez = datePicker.SelectedDate.Value.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT")) + " " + tbOra.Text + ":" + tbMinuti.Text;

                if (stkDataOra.Visibility == Visibility.Collapsed)
                {
                    datetimeSbarco = "";
                }

                if (!App.GB.notificaInserita)
                {
                    // The returned int is stored as the notification code even when it is 0. The
                    // follow-up insert runs only for a non-zero result.
                    result = pno.insert(App.GB.ir, datetimeSbarco, App.GB.codicePorto, datetimeRientro, cbMotivoScalo.SelectedValue.ToString(), "NULL", App.GB.cf, App.GB.tonnoRosso, datetimeBordata, data_sez);
                    App.GB.codiceNotificaPreventiva = result.ToString();
                    if (result != 0)
                        pspe.insert(App.GB.codiceNotificaPreventiva, App.GB.ir, App.GB.tonnoRosso);
                }
                else
                {
                    // In the update path the code comes from progrUpdate, not from the update
                    // result. The delete and insert below run whatever the update returned.
                    result = pno.update(datetimeSbarco, datetimeRientro, App.GB.codicePorto, cbMotivoScalo.SelectedValue.ToString(), App.GB.cf, datetimeBordata, data_sez);
                    App.GB.codiceNotificaPreventiva = pno.progrUpdate();
                    pspe.delete(App.GB.codiceNotificaPreventiva);
                    pspe.insert(App.GB.codiceNotificaPreventiva, App.GB.ir, App.GB.tonnoRosso);
                }

                // Only a non-zero result clears the session values and moves on. Red-tuna
                // sessions, where tonnoRosso is "1", go to the TONNOROSSONOTIFICARIENTRO page, and
                // all others go to the species list page.
                if (result != 0)
                {
                    App.GB.nomePorto = "";
                    App.GB.primoCaricamentoPagina = true;

                    if (App.GB.tonnoRosso.Equals("1"))
                    {
                        Utility.resetVariabiliGlobaliNotificaPreventiva();
                        ViewState.getInstance().getViewState_STATIC(path.TONNOROSSONOTIFICARIENTRO, "GDB", "vs=", App.GB.pagina);
                    }
                    else
                    {
                        Utility.resetVariabiliGlobaliNotificaPreventiva();
                        ViewState.getInstance().getViewState_STATIC(path.LISTASPECIENOTIFICA, "GDB", "vs=", App.GB.pagina);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the session values and leaves. Correction mode goes to OPERAZIONI, red-tuna
        /// sessions go to DICHIARAZIONITONNOROSSO, and all others go to DICHIARAZIONI.
        /// </summary>
        private void Indietro()
        {
            App.GB.nomePorto = "";
            App.GB.primoCaricamentoPagina = true;
            App.GB.isDichiarazioneNotificaRientro = false;
            Utility.resetVariabiliGlobaliNotificaPreventiva();
            if (App.GB.correzione)
                ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
            else if (App.GB.tonnoRosso.Equals("1"))
            {
                ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
            }
            else
            {
                ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONI, "GDB", "vs=", App.GB.pagina);
            }
        }

        /// <summary>
        /// Gatekeeper for the port search. It refuses text that fails the two-character minimum
        /// check and refuses when the lookup returns a table with no rows. A lookup that returns no
        /// tables at all lets the search proceed.
        /// </summary>
        private bool controlloDatiCerca()
        {
            // The lookup runs before the length check, so the database is queried even when the
            // text will be refused.
            DataSet dsPorti = Utility.listaPorti(tbPorto.Text);

            if (!Utility_di_validazione.LunghezzaTestoMin(tbPorto.Text.Trim(), 2))
            {
                MessageBoxEx.Show("Prima di effettuare la ricerca del porto è necessario inserire minimo due caratteri.", "Verifica dati", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            if (dsPorti.Tables.Count != 0)
            {
                if (dsPorti.Tables[0].Rows.Count == 0)
                {
                    MessageBoxEx.Show("Non è stato trovato nessun porto. Riprovare la ricerca.", "Verifica dati", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Validates the whole form in order: current time, Rientro, Sbarco when visible, bordata,
        /// then port, date validity and reason. It stops at the first failure and returns false.
        /// Continue is disabled on entry and enabled again only on success, so after a failure it
        /// stays off until AbilitaConferma runs again.
        /// </summary>
        private async Task<bool> controlloDatiOk()
        {
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;

            // Nullable.Value throws if a picker has no date. The date-picker text checks in
            // AbilitaConferma are meant to stop that state from getting this far.
            datetimeRientro = datePickerRientro.SelectedDate.Value.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT")) + " " + tbOraRientro.Text + ":" + tbMinutiRientro.Text;
            // Bordata has no time field, so every bordata check below sees the chosen day at
            // 23:59.
            datetimeBordata = datePickerBordata.SelectedDate.Value.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT")) + "  23:59";
            datetimeNow_data_set = datePicker.SelectedDate.Value.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT")) + " " + tbOra.Text + ":" + tbMinuti.Text;

            string controlloDataOra = Utility_di_validazione.checkCorrettezzaDataOra(datetimeNow_data_set, tbOra.Text + ":" + tbMinuti.Text);
            if (!Utility_di_validazione.isEmpty(controlloDataOra))
            {
                MessageBoxEx.Show(controlloDataOra, "Verifica dati", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            // Against the trip's departure table a true result rejects the date. Against the
            // return table below a false result rejects it. The messages say the current time must
            // fall after the recorded departure and before the recorded return.
            if (Utility.isDataMinore("", datetimeNow_data_set, App.GB.tabellaPartenza, id_viaggio))
            {
                MessageBoxEx.Show("Inserire una data odierna successiva alla Partenza già compilata: " + Utility.selectDataMax("", App.GB.tabellaPartenza, id_viaggio), "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            if (!Utility.isDataMinore("", datetimeNow_data_set, App.GB.tabellaRientro, id_viaggio))
            {
                MessageBoxEx.Show("Inserire una data odierna precedente al Rientro già compilato: " + Utility.selectDataMax("", App.GB.tabellaRientro, id_viaggio), "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            // Pregresso mode awaits the archive check for kind "RTP". Otherwise a gap of more than
            // 24 hours from system time only asks for confirmation, and correction mode skips that
            // prompt.
            if (App.GB.pregressoViaggioAbilitato)
            {
                if (!await Utility.isDataInPregresso(datetimeNow_data_set, "RTP", true)) return false;
            }
            else
            {
                if (!Utility_di_validazione.isMaggioreMinore24hDataOraOdierna(datetimeNow_data_set).Equals("") && !App.GB.correzione)
                {
                    if (MessageBoxEx.Show("La data impostata ha un valore che differisce di più di 24 ore da quella di sistema, continuare?", "Verifica dati di Partenza", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                        return false;
                }
            }

            string controlloDataOraRientro = Utility_di_validazione.checkCorrettezzaDataOra(datetimeRientro, tbOraRientro.Text + ":" + tbMinutiRientro.Text);
            if (!Utility_di_validazione.isEmpty(controlloDataOraRientro))
            {
                MessageBoxEx.Show(controlloDataOraRientro, "Verifica dati", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            // Checked against the last departure across trips, using tonnoRosso and an empty trip
            // id. The two checks that follow use this trip only.
            if (!Utility.isDataMaggiore(App.GB.tonnoRosso, datetimeRientro, App.GB.tabellaPartenza, ""))
            {
                MessageBoxEx.Show("Inserire una data successiva all'ultima partenza: " + Utility.selectDataMax(App.GB.tonnoRosso, App.GB.tabellaPartenza, ""), "Verifica dati", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            if (Utility.isDataMinore("", datetimeRientro, App.GB.tabellaPartenza, id_viaggio))
            {
                datePickerRientro.Focus();
                MessageBoxEx.Show("Inserire una data successiva alla Partenza già compilata: " + Utility.selectDataMax("", App.GB.tabellaPartenza, id_viaggio), "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            if (!Utility.isDataMinore("", datetimeRientro, App.GB.tabellaRientro, id_viaggio))
            {
                datePickerRientro.Focus();
                MessageBoxEx.Show("Inserire una data precedente al Rientro già compilato: " + Utility.selectDataMax("", App.GB.tabellaRientro, id_viaggio), "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            // Both strings are parsed as dd/MM/yyyy HH:mm. For example, a current time of 14:30
            // and a Rientro of 14:00 on the same day is rejected, while a Rientro of 14:30 passes.
            if (Convert.ToDateTime(datetimeRientro, new System.Globalization.CultureInfo("it-IT")) < Convert.ToDateTime(datetimeNow_data_set, new System.Globalization.CultureInfo("it-IT")))
            {
                MessageBoxEx.Show("Inserire una data di Rientro successiva a quella odierna.", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            // The Sbarco checks, and the datetimeSbarco value itself, exist only while the Sbarco
            // block is shown, meaning the reason is "Sbarco".
            if (stkDataOra.Visibility == Visibility.Visible)
            {
                datetimeSbarco = datePickerSbarco.SelectedDate.Value.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT")) + " " + tbOraSbarco.Text + ":" + tbMinutiSbarco.Text;

                string controlloDataOraSbarco = Utility_di_validazione.checkCorrettezzaDataOra(datetimeSbarco, tbOraSbarco.Text + ":" + tbMinutiSbarco.Text);
                if (!Utility_di_validazione.isEmpty(controlloDataOraSbarco))
                {
                    MessageBoxEx.Show(controlloDataOraSbarco, "Verifica dati", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }

                if (!Utility.isDataMaggiore(App.GB.tonnoRosso, datetimeSbarco, App.GB.tabellaPartenza, ""))
                {
                    MessageBoxEx.Show("Inserire una data successiva all'ultima partenza: " + Utility.selectDataMax(App.GB.tonnoRosso, App.GB.tabellaPartenza, ""), "Verifica dati", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }

                if (Utility.isDataMinore("", datetimeSbarco, App.GB.tabellaPartenza, id_viaggio))
                {
                    datePickerSbarco.Focus();
                    MessageBoxEx.Show("Inserire una data successiva alla Partenza già compilata: " + Utility.selectDataMax("", App.GB.tabellaPartenza, id_viaggio), "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }

                if (!Utility.isDataMinore("", datetimeSbarco, App.GB.tabellaRientro, id_viaggio))
                {
                    datePickerSbarco.Focus();
                    MessageBoxEx.Show("Inserire una data precedente al Rientro già compilato: " + Utility.selectDataMax("", App.GB.tabellaRientro, id_viaggio), "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
                if (Convert.ToDateTime(datetimeSbarco, new System.Globalization.CultureInfo("it-IT")) < Convert.ToDateTime(datetimeNow_data_set, new System.Globalization.CultureInfo("it-IT")))
                {
                    MessageBoxEx.Show("Inserire una data di Sbarco successiva a quella odierna.", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
            }

            // Because of the 23:59 suffix, a bordata on the departure day itself lands after any
            // departure time that day.
            if (Utility.isDataMinore("", datetimeBordata, App.GB.tabellaPartenza, id_viaggio))
            {
                datePickerBordata.Focus();
                MessageBoxEx.Show("Inserire una data successiva alla Partenza già compilata: " + Utility.selectDataMax("", App.GB.tabellaPartenza, id_viaggio), "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            if (!Utility.isDataMinore("", datetimeBordata, App.GB.tabellaRientro, id_viaggio))
            {
                datePickerBordata.Focus();
                MessageBoxEx.Show("Inserire una data precedente al Rientro già compilato: " + Utility.selectDataMax("", App.GB.tabellaRientro, id_viaggio), "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            if (!Utility.isDataMaggiore(App.GB.tonnoRosso, datetimeBordata, App.GB.tabellaPartenza, ""))
            {
                MessageBoxEx.Show("Inserire una data successiva all'ultima partenza: " + Utility.selectDataMax(App.GB.tonnoRosso, App.GB.tabellaPartenza, ""), "Verifica dati", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            // The archive or 24-hour checks are repeated for each date. On failure focus moves to
            // the offending picker, with Sbarco included only while visible.
            if (App.GB.pregressoViaggioAbilitato)
            {
                if (!await Utility.isDataInPregresso(datetimeRientro, "RTP", true))
                {
                    datePickerRientro.Focus();
                    return false;
                }

                if (stkDataOra.Visibility == Visibility.Visible)
                {
                    if (!await Utility.isDataInPregresso(datetimeSbarco, "RTP", true))
                    {
                        datePickerSbarco.Focus();
                        return false;

                    }
                }

                if (!await Utility.isDataInPregresso(datetimeBordata, "RTP", true))
                {
                    datePickerBordata.Focus();
                    return false;
                }
            }
            else
            {
                if (!Utility_di_validazione.isMaggioreMinore24hDataOraOdierna(datetimeRientro).Equals("") && !App.GB.correzione)
                {
                    datePickerRientro.Focus();
                    if (MessageBoxEx.Show("La data impostata di rientro ha un valore che differisce di più di 24 ore da quella di sistema, continuare?", "Verifica dati di Partenza", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                        return false;
                }

                if (stkDataOra.Visibility == Visibility.Visible)
                {
                    if (!Utility_di_validazione.isMaggioreMinore24hDataOraOdierna(datetimeSbarco).Equals("") && !App.GB.correzione)
                    {
                        if (MessageBoxEx.Show("La data impostata di sbarco ha un valore che differisce di più di 24 ore da quella di sistema, continuare?", "Verifica dati di Partenza", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                            return false;
                    }
                }


                if (!Utility_di_validazione.isMaggioreMinore24hDataOraOdierna(datetimeBordata).Equals("") && !App.GB.correzione)
                {
                    datePickerBordata.Focus();
                    if (MessageBoxEx.Show("La data impostata di bordata ha un valore che differisce di più di 24 ore da quella di sistema, continuare?", "Verifica dati di Partenza", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                        return false;
                }
            }

            // Both port checks run before either result is looked at. The format message is shown
            // first, and the existence check then confirms that the name matches the chosen
            // Italian or foreign type.
            string controlloPorto = Utility_di_validazione.checkCorrettezzaPorto(tbPorto.Text, cbTipoPorto.Text, isPortoModificato);
            bool portoEsiste = Utility.CercaPortoSelezionato(tbPorto.Text, cbTipoPorto.Text);

            if (!Utility_di_validazione.isEmpty(controlloPorto))
            {
                MessageBoxEx.Show(controlloPorto, "Verifica dati", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            if (!portoEsiste)
            {
                MessageBoxEx.Show("Attenzione il porto inserito non esiste oppure non è un " + cbTipoPorto.Text.ToLower(), "Verifica dati", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            // Checks the bordata string, including its 23:59 suffix.
            if (!Utility_di_validazione.DataValida(datetimeBordata))
            {
                MessageBoxEx.Show("Attenzione inserita una data di inizio bordata non valida.", "Verifica dati", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            if (Utility_di_validazione.isEmpty(cbMotivoScalo.Text))
            {
                MessageBoxEx.Show("Scegliere il motivo dello scalo.", "Verifica dati", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;


            return true;
        }

        /// <summary>
        /// Keeps Continue enabled only while every required input has text: reason, port type, the
        /// current-time fields, Rientro and bordata, plus the Sbarco fields when that block is
        /// visible. The port name is not among them. Continue is disabled first and re-enabled only
        /// when all checks pass.
        /// </summary>
        private bool AbilitaConferma()
        {
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            if (cbMotivoScalo.Text == "") return false;
            else if (cbTipoPorto.Text == "") return false;
            else if (tbOraSbarco.Text == "" && stkDataOra.Visibility == Visibility.Visible) return false;
            else if (tbOraRientro.Text == "") return false;
            else if (tbMinutiRientro.Text == "") return false;
            else if (tbMinutiSbarco.Text == "" && stkDataOra.Visibility == Visibility.Visible) return false;
            else if (datePickerBordata.Text.Length == 0) return false;
            else if (datePickerRientro.Text.Length == 0) return false;
            else if (datePickerSbarco.Text.Length == 0 && stkDataOra.Visibility == Visibility.Visible) return false;
            else if (tbOra.Text == "") return false;
            else if (tbMinuti.Text == "") return false;
            else if (datePicker.Text.Length == 0) return false;
            else
            {
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
                return true;
            }
        }

        /// <summary>
        /// Accepts a keystroke only when it is all digits and the field's text with it appended
        /// reads as 0 to 23. For example, "2" then "3" gives 23 and is accepted, while "2" then "5"
        /// gives 25 and is refused. Any non-digit input is refused.
        /// </summary>
        private void tbOraRientro_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool handle = false;
            Regex regex = new Regex("[^0-9]+");
            handle = regex.IsMatch(e.Text);
            if (!handle)
            {
                if (Convert.ToInt32(tbOraRientro.Text + e.Text) > -1 && Convert.ToInt32(tbOraRientro.Text + e.Text) < 24)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;

        }

        /// <summary>
        /// Same rule for minutes, with a range of 0 to 59. "5" then "9" gives 59 and is accepted,
        /// while "6" then "0" gives 60 and is refused.
        /// </summary>
        private void tbMinutiRientro_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool handle = false;
            Regex regex = new Regex("[^0-9]+");
            handle = regex.IsMatch(e.Text);
            if (!handle)
            {
                if (Convert.ToInt32(tbMinutiRientro.Text + e.Text) > -1 && Convert.ToInt32(tbMinutiRientro.Text + e.Text) < 60)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Hour filter for the Sbarco time, same rule as tbOraRientro: appended value from 0 to 23,
        /// digits only.
        /// </summary>
        private void tbOraSbarco_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool handle = false;
            Regex regex = new Regex("[^0-9]+");
            handle = regex.IsMatch(e.Text);
            if (!handle)
            {
                if (Convert.ToInt32(tbOraSbarco.Text + e.Text) > -1 && Convert.ToInt32(tbOraSbarco.Text + e.Text) < 24)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Minute filter for the Sbarco time: appended value from 0 to 59, digits only.
        /// </summary>
        private void tbMinutiSbarco_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool handle = false;
            Regex regex = new Regex("[^0-9]+");
            handle = regex.IsMatch(e.Text);
            if (!handle)
            {
                if (Convert.ToInt32(tbMinutiSbarco.Text + e.Text) > -1 && Convert.ToInt32(tbMinutiSbarco.Text + e.Text) < 60)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Hour filter for the current time: appended value from 0 to 23, digits only.
        /// </summary>
        private void tbOra_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool handle = false;
            Regex regex = new Regex("[^0-9]+");
            handle = regex.IsMatch(e.Text);
            if (!handle)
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
        /// Minute filter for the current time: appended value from 0 to 59, digits only.
        /// </summary>
        private void tbMinuti_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool handle = false;
            Regex regex = new Regex("[^0-9]+");
            handle = regex.IsMatch(e.Text);
            if (!handle)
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
        /// Collapses each run of whitespace into one space. Search is enabled only when the trimmed
        /// text has three or more characters, and the Continue state is refreshed.
        /// </summary>
        private void tbPorto_TextChanged(object sender, TextChangedEventArgs e)
        {
            tbPorto.Text = System.Text.RegularExpressions.Regex.Replace(tbPorto.Text, @"\s+", " ");

            if (tbPorto.Text.Trim().Length > 2) buttonCercaPorto.IsEnabled = true;
            else buttonCercaPorto.IsEnabled = false;
            // Assigning Text moves the caret, so it is put back at the end to let typing continue
            // normally.
            tbPorto.SelectionStart = tbPorto.Text.Length;
            tbPorto.SelectionLength = 0;
            AbilitaConferma();
        }

        /// <summary>
        /// Shared TextChanged handler for the time fields. It only recalculates whether Continue is
        /// enabled.
        /// </summary>
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        /// <summary>
        /// A choice in the reason combo shows or hides the Sbarco block before Continue is
        /// recalculated. The order matters because AbilitaConferma reads the block's visibility.
        /// </summary>
        private void cbMotivoScalo_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            string motivo = cb.Text;
            AbilitaDataOra(motivo);
            AbilitaConferma();
        }

        /// <summary>
        /// Only the exact text "Sbarco" shows the Sbarco date-time block. Any other reason,
        /// including an empty one, hides it.
        /// </summary>
        private void AbilitaDataOra(string text)
        {
            if (text != "Sbarco")
            {
                stkDataOra.Visibility = Visibility.Collapsed;

                // Outside pregresso mode, hiding the block also puts the bordata picker back to
                // the date chosen on load, dropping any date the user picked.
                if (!App.GB.pregressoViaggioAbilitato) datePickerBordata.SelectedDate = _datetimeBordata;
            }
            else
            {
                stkDataOra.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Choosing a date in a calendar popup refreshes the Continue state. This handler and the
        /// ones below do it for their own pickers.
        /// </summary>
        private void datePickerRientro_CalendarClosed(object sender, RoutedEventArgs e)
        {
            AbilitaConferma();
        }

        private void datePickerBordata_CalendarClosed_1(object sender, RoutedEventArgs e)
        {
            AbilitaConferma();
        }

        private void datePickerSbarco_CalendarClosed(object sender, RoutedEventArgs e)
        {
            AbilitaConferma();
        }

        private void datePicker_CalendarClosed(object sender, RoutedEventArgs e)
        {
            AbilitaConferma();
        }
    }
}
