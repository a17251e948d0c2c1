/*
 * Runs the screen where a tonno rosso transfer is declared: the user picks a transfer type from a
 * database-loaded list, a date, an hour and minute, and latitude and longitude in degrees, minutes
 * and seconds. Commands from the main view arrive as strings in MessageHandler. Continua runs
 * controlloDatiOk and, if it passes, Conferma writes one row through the rlc field and moves to
 * the BARCATONNOROSSO view. The change handlers call AbilitaConferma, which keeps the main view's
 * Continua button enabled only while every required field is filled. Indietro and btnAnnulla_Click
 * delete the rows tied to App.GB.codiceTrasferimentoTonnoRosso, and all other shared state lives
 * on App.GB.
 */
using System;
using System.Data;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using elneTo.Views;
using static elneTo.core.ViewState;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlTrasferimentoTonno.xaml
    /// </summary>
    public partial class UserControlTrasferimentoTonno : UserControl
    {
        DL_MV2J_PNT pnt = new DL_MV2J_PNT();
        /// <summary>
        /// Shared data-access object for the insert, recuperaProgr and selectUltimaNotifica calls;
        /// Indietro and btnAnnulla_Click create their own instance instead.
        /// </summary>
        DL_MV2J_RLC rlc = new DL_MV2J_RLC();

        /// <summary>
        /// Gates btnAnnulla_Click: only when this is true does it offer to delete the transfer
        /// records.
        /// </summary>
        bool trasferimentoInserito = false;
        /// <summary>
        /// Transfer code to preselect in cbTrasferimento_Loaded; an empty value selects the first
        /// item instead.
        /// </summary>
        string barcaTrasferimento = "";

        /// <summary>
        /// Set once by event_GotFocus and never reset, so after any wired field has had focus, flag
        /// stays "1" for the rest of this control's life.
        /// </summary>
        bool latLongModificato = false;

        //flag: 1 Lat/Long modificato, 0 altrimenti
        string flag = "0";

        /// <summary>
        /// Subscribes MessageHandler to the main view's NewMessage so Continua and Indietro reach
        /// this control. It also stores the current view state as BackViewState and raises
        /// App.GB.trasferimentoTonnoRosso, which Indietro clears.
        /// </summary>
        public UserControlTrasferimentoTonno()
        {
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Trasferimento Tonno Rosso", "", "");
            App.GB.BackViewState = App.GB.ViewState;
            App.GB.trasferimentoTonnoRosso = true;
        }

        /// <summary>
        /// Dispatches main-view commands by exact string: "Continua" runs Conferma, "Indietro" runs
        /// Indietro, "Aux" does nothing and "Unload" detaches the handler. Any other text is
        /// ignored.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
                Conferma();
            }
            else
            {
                if (message == "Indietro")
                {
                    Indietro();
                }
                else
                {
                    if (message == "Aux")
                    {
                    }
                    else
                    {
                        if (message == "Unload")
                        {
                            // Detaches only when App.GB.paginaPadre is set; while it is null the
                            // subscription stays in place.
                            if(App.GB.paginaPadre != null){
                              ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Date, time and coordinate fields are editable only when App.GB.abilitazioneInWhiteList
        /// is "S" or App.GB.pregressoViaggioAbilitato is set. Otherwise they stay locked to
        /// whatever UserControl_Loaded filled in from App.GB. cbTrasferimento is not touched here.
        /// </summary>
        private void AbilitaControlliWhiteList()
        {
            if (App.GB.abilitazioneInWhiteList == "S" || App.GB.pregressoViaggioAbilitato)
            {
                this.tbOra.IsEnabled = true;
                this.tbMinuti.IsEnabled = true;
                this.tbGradiLat.IsEnabled = true;
                this.tbGradiLong.IsEnabled = true;
                this.tbMinutiLat.IsEnabled = true;
                this.tbMinutiLong.IsEnabled = true;
                this.tbSecondiLat.IsEnabled = true;
                this.tbSecondiLong.IsEnabled = true;
                this.cbLat.IsEnabled = true;
                this.cbLong.IsEnabled = true;
                this.datePicker1.IsEnabled = true;
            }
            else
            {
                this.tbOra.IsEnabled = false;
                this.tbMinuti.IsEnabled = false;
                this.tbGradiLat.IsEnabled = false;
                this.tbGradiLong.IsEnabled = false;
                this.tbMinutiLat.IsEnabled = false;
                this.tbMinutiLong.IsEnabled = false;
                this.tbSecondiLat.IsEnabled = false;
                this.tbSecondiLong.IsEnabled = false;
                this.cbLat.IsEnabled = false;
                this.cbLong.IsEnabled = false;
                this.datePicker1.IsEnabled = false;
            }
        }

        /// <summary>
        /// Disables Continua first and re-enables it only if every check passes, so any early
        /// return leaves the button off. The callers shown ignore the returned bool, so the button
        /// state is the effective result.
        /// </summary>
        private Boolean AbilitaConferma()
        {
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;

            if (this.tbGradiLat.Text == "")
                return false;
            if (this.tbGradiLong.Text == "")
                return false;
            if (this.tbMinuti.Text == "")
                return false;
            if (this.tbMinutiLat.Text == "")
                return false;
            if (this.tbMinutiLong.Text == "")
                return false;
            if (this.tbOra.Text == "")
                return false;
            if (this.tbSecondiLat.Text == "")
                return false;
            if (this.tbSecondiLong.Text == "")
                return false;
            if (this.datePicker1.Text == "")
                return false;
            // The cage field counts only while it is visible, which is while the item at index 1
            // is selected (see cbTrasferimento_DropDownClosed).
            if (this.gabbia.Visibility == Visibility.Visible)
            {
                if (this.mt_gabbia.Text == "")
                    return false;
            }
            if (this.datePicker1.Text.Length == 0)
                return false;
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            return true;
        }

        /// <summary>
        /// async void because MessageHandler cannot await it; nothing is written unless
        /// controlloDatiOk returns true.
        /// </summary>
        private async void Conferma()
        {
            if (await controlloDatiOk())
            {
                // A hidden cage field is cleared so that a value typed before switching to another
                // transfer option is not stored.
                if (gabbia.Visibility == Visibility.Collapsed)
                    mt_gabbia.Text = "";
                // Same string as in controlloDatiOk: the date as dd/MM/yyyy, a space, then hour
                // and minute exactly as typed, so 7 and 5 give " 7:5", not " 07:05". SelectedDate
                // must be set, because .Value throws otherwise.
                string datetime = datePicker1.SelectedDate.Value.ToString("dd/MM/yyyy", new CultureInfo("it-IT")) + " " + tbOra.Text + ":" + tbMinuti.Text;
                // Parts are joined with no separator: 45, 30, 12 and N give "453012N". Longitude
                // is built the same way.
                string latitudineGradiMinSec = this.tbGradiLat.Text + this.tbMinutiLat.Text + this.tbSecondiLat.Text + this.cbLat.Text;
                string longitudineGradiMinSec = this.tbGradiLong.Text + this.tbMinutiLong.Text + this.tbSecondiLong.Text + this.cbLong.Text;

                // The transfer code is cbTrasferimento's CODE column, bound in
                // cbTrasferimento_Loaded; SelectedValue.ToString() throws if nothing is selected.
                // flag is "1" once a field wired to event_GotFocus has had focus, and "0"
                // otherwise.
                rlc.insert(App.GB.ir, datetime, cbTrasferimento.SelectedValue.ToString(), latitudineGradiMinSec, longitudineGradiMinSec, "NULL", App.GB.cf, "1", null, null, flag, mt_gabbia.Text);
                // The progressive number read back for App.GB.ir goes into
                // codiceTrasferimentoTonnoRossoTrasferimento. That is a separate field from
                // codiceTrasferimentoTonnoRosso, which Indietro and btnAnnulla_Click use for their
                // deletes.
                string progr = rlc.recuperaProgr(App.GB.ir);

                App.GB.codiceTrasferimentoTonnoRossoTrasferimento = progr;

                // Navigation happens only after both the insert and the read-back.
                core.ViewState.getInstance().getViewState_STATIC(path.BARCATONNOROSSO, "GDB", "vs=", App.GB.pagina);
            }
        }

        /// <summary>
        /// With a transfer code set, deletes that transfer's CVT and SPE rows, then its RBTI rows,
        /// clears the code, calls deleteTonno and navigates. Then, with or without a code, it
        /// clears App.GB.trasferimentoTonnoRosso and navigates by the same rule:
        /// DICHIARAZIONITONNOROSSO when App.GB.tonnoRosso is "1", DICHIARAZIONI otherwise.
        /// </summary>
        private void Indietro()
        {
            // An empty code means no transfer rows are deleted, so only the flag reset and
            // navigation below run.
            if (App.GB.codiceTrasferimentoTonnoRosso != "")
            {
                DL_MV2JRBTI_CVT rbti_cvt = new DL_MV2JRBTI_CVT();
                rbti_cvt.delete(App.GB.ir, App.GB.codiceTrasferimentoTonnoRosso);

                DL_MV2JRBTI_SPE rbti_spe = new DL_MV2JRBTI_SPE();
                rbti_spe.delete(App.GB.ir, App.GB.codiceTrasferimentoTonnoRosso);

                DL_MV2JRBTI rbti = new DL_MV2JRBTI();
                rbti.delete(App.GB.ir, App.GB.codiceTrasferimentoTonnoRosso);

                App.GB.codiceTrasferimentoTonnoRosso = "";

                // A fresh instance, which shadows the rlc field within this block.
                DL_MV2J_RLC rlc = new DL_MV2J_RLC();
                rlc.deleteTonno();

                if (App.GB.tonnoRosso.Equals("1"))
                {
                    core.ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
                }
                else
                {
                    core.ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONI, "GDB", "vs=", App.GB.pagina);
                }
            }

            App.GB.trasferimentoTonnoRosso = false;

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
        /// Runs the lock/unlock first, then fills the coordinates and, outside
        /// App.GB.pregressoViaggioAbilitato, the GPS time and date from App.GB. Finally it sets
        /// Continua's state from the filled fields.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            AbilitaControlliWhiteList();

            // Coordinates are loaded only when both combined strings and all six
            // degree/minute/second parts are non-empty; orientLat and orientLong are not checked.
            if (!App.GB.latitudineGradiMinSec.Equals("") && !App.GB.longitudineGradiMinSec.Equals("") && (!App.GB.gradiLat.Equals("") && !App.GB.minutiLat.Equals("") && !App.GB.secondiLat.Equals("") && !App.GB.gradiLong.Equals("") && !App.GB.minutiLong.Equals("") && !App.GB.secondiLong.Equals("")))
                caricaLatitudineLongitudine(App.GB.gradiLat, App.GB.minutiLat, App.GB.secondiLat, App.GB.orientLat, App.GB.gradiLong, App.GB.minutiLong, App.GB.secondiLong, App.GB.orientLong);

            if(!App.GB.pregressoViaggioAbilitato)
            {
                tbOra.Text = App.GB.gpsLocalTimeOra;
                tbMinuti.Text = App.GB.gpsLocalTimeMinuti;
                datePicker1.SelectedDate = App.GB.gpsLocalData;
            }
            
            AbilitaConferma();
        }

        /// <summary>
        /// With App.GB.pregressoViaggioAbilitato set it returns without filling anything, leaving
        /// the fields as they are for manual entry, which AbilitaControlliWhiteList allows in that
        /// mode.
        /// </summary>
        private void caricaLatitudineLongitudine(string gLat, string mLat, string sLat, string pLat, string gLong, string mLong, string sLong, string pLong)
        {
            if (App.GB.pregressoViaggioAbilitato)
                return;
            this.tbGradiLat.Text = gLat;
            this.tbMinutiLat.Text = mLat;
            this.tbSecondiLat.Text = sLat;
            this.cbLat.Text = pLat;

            this.tbGradiLong.Text = gLong;
            this.tbMinutiLong.Text = mLong;
            this.tbSecondiLong.Text = sLong;
            this.cbLong.Text = pLong;
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure shows one message and returns false.
        /// The order is date/time format, coordinate areas, after departure, before return, then
        /// the past-trip or 24-hour check. The coordinate result is computed before the date check
        /// but reported after it.
        /// </summary>
        private async Task<bool> controlloDatiOk()
        {
            // Guards against an empty hour or minute only. The date is assumed selected, since
            // AbilitaConferma requires it before Continua is enabled.
            if (string.IsNullOrEmpty(tbOra.Text) || string.IsNullOrEmpty(tbMinuti.Text))
                return false;

            string datetime = datePicker1.SelectedDate.Value.ToString("dd/MM/yyyy", new CultureInfo("it-IT")) + " " + tbOra.Text + ":" + tbMinuti.Text;
            string controlloCoordinate = Utility_di_validazione.verificaCoordinateAree(tbGradiLat, tbMinutiLat, tbSecondiLat, cbLat, tbGradiLong, tbMinutiLong, tbSecondiLong, cbLong);
            string controlloDataOra = Utility_di_validazione.checkCorrettezzaDataOra(datetime, tbOra.Text + ":" + tbMinuti.Text);

            if (!Utility_di_validazione.isEmpty(controlloDataOra))
            {
                MessageBoxEx.Show(controlloDataOra, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (!Utility_di_validazione.isEmpty(controlloCoordinate))
            {
                MessageBoxEx.Show(controlloCoordinate, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            string id_viaggio = Utility.getIdTrip();

            // isDataMinore is used for both bounds. True against the departure table rejects the
            // date, and false against the return table rejects it. Going by the messages, an
            // accepted date lies after the departure and before the return of this trip.
            if (Utility.isDataMinore("", datetime, App.GB.tabellaPartenza, id_viaggio))
            {
                MessageBoxEx.Show("Inserire una data successiva alla Partenza già compilata: " + Utility.selectDataMax("", App.GB.tabellaPartenza, id_viaggio).ToString(),
                "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (!Utility.isDataMinore("", datetime, App.GB.tabellaRientro, id_viaggio))
            {
                MessageBoxEx.Show("Inserire una data precedente al Rientro già compilato: " + Utility.selectDataMax("", App.GB.tabellaRientro, id_viaggio).ToString(),
                "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (App.GB.pregressoViaggioAbilitato)
            {
                if (!await Utility.isDataInPregresso(datetime, "RTP", true)) return false;
            }
            else
            {
                // In normal mode, a date more than 24 hours from system time only asks for
                // confirmation: No stops, Yes continues. With App.GB.correzione set, the question
                // is skipped.
                if (!Utility_di_validazione.isMaggioreMinore24hDataOraOdierna(datetime).Equals("") && !App.GB.correzione)
                {
                    if (MessageBoxEx.Show("La data impostata ha un valore che differisce di più di 24 ore da quella di sistema, continuare?", "Verifica dati di Partenza",
                        MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Binds the list from MV2J_RT_ with DENOM shown and CODE as the value, then preselects an
        /// item. The last stored notification can then override that choice and fill the cage
        /// field.
        /// </summary>
        private void cbTrasferimento_Loaded(object sender, RoutedEventArgs e)
        {
            DataSet ds = Utility.getElementFromDb("MV2J_RT_");

            if (ds.Tables.Count != 0)
            {
                if (ds.Tables[0].Rows.Count != 0)
                {
                    this.cbTrasferimento.ItemsSource = ds.Tables[0].DefaultView;
                    this.cbTrasferimento.DisplayMemberPath = ds.Tables[0].Columns["DENOM"].ToString();
                    this.cbTrasferimento.SelectedValuePath = ds.Tables[0].Columns["CODE"].ToString();
                }
            }

            // An empty barcaTrasferimento picks the first item; otherwise the stored code is
            // matched against the CODE value.
            if (Utility_di_validazione.isEmpty(barcaTrasferimento))
                cbTrasferimento.SelectedIndex = 0;
            else
                cbTrasferimento.SelectedValue = barcaTrasferimento;

            string SelectedTrasferimento = "";
            string SelectedValueGabbia = "";
            DataSet dtSet = rlc.selectUltimaNotifica();

            if (dtSet.Tables.Count != 0)
            {
                if (dtSet.Tables[0].Rows.Count != 0)
                {
                    // The direct string casts need RT and MT_GABBIA to be non-null; a DBNull value
                    // throws InvalidCastException.
                    SelectedTrasferimento = (string)dtSet.Tables[0].Rows[0]["RT"];
                    SelectedValueGabbia = (string)dtSet.Tables[0].Rows[0]["MT_GABBIA"];
                    mt_gabbia.Text = SelectedValueGabbia;
                }

                // Compares the stored RT code with each row's CODE and selects the first match;
                // with no match, the earlier selection stays.
                if (!string.IsNullOrEmpty(SelectedTrasferimento))
                {
                    foreach (DataRowView item in cbTrasferimento.Items)
                    {
                        if (item.Row["CODE"].ToString() == SelectedTrasferimento)
                        {
                            cbTrasferimento.SelectedItem = item;
                            break;
                        }
                    }
                }

                // Only the item at index 1 shows the cage field, the same rule as in
                // cbTrasferimento_DropDownClosed. This runs only when selectUltimaNotifica returns
                // a table.
                if (cbTrasferimento.SelectedIndex == 1)
                {
                    gabbia.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Unlike Indietro, it leaves App.GB.codiceTrasferimentoTonnoRosso and
        /// App.GB.trasferimentoTonnoRosso unchanged, and it deletes and navigates only after a Yes.
        /// </summary>
        private void btnAnnulla_Click(object sender, RoutedEventArgs e)
        {
            if (trasferimentoInserito)
            {
                MessageBoxResult res = MessageBoxEx.Show("Vuoi eliminare definitivamente il trasferimento inserito?",
                    "Conferma", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (res == MessageBoxResult.Yes)
                {
                    DL_MV2JRBTI_CVT rbti_cvt = new DL_MV2JRBTI_CVT();
                    rbti_cvt.delete(App.GB.ir, App.GB.codiceTrasferimentoTonnoRosso);

                    DL_MV2JRBTI_SPE rbti_spe = new DL_MV2JRBTI_SPE();
                    rbti_spe.delete(App.GB.ir, App.GB.codiceTrasferimentoTonnoRosso);

                    DL_MV2JRBTI rbti = new DL_MV2JRBTI();
                    rbti.delete(App.GB.ir, App.GB.codiceTrasferimentoTonnoRosso);

                    DL_MV2J_RLC rlc = new DL_MV2J_RLC();
                    rlc.deleteTonno();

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
                MessageBoxEx.Show("Non è stato inserito nessun trasferimento.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Marks the coordinates as edited on first focus. Setting text from code in
        /// UserControl_Loaded gives no focus, so prefilled GPS values leave flag at "0".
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
        /// Rejects a keystroke unless it is digits and the current text with it appended lies
        /// between 0 and 23: "2" then "3" gives 23 and is accepted, "2" then "4" gives 24 and is
        /// blocked. The check always appends at the end, whatever the caret position or selection.
        /// </summary>
        private void tbOra_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isNotNumeric = false;
            System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex("[^0-9]+");
            isNotNumeric = rgx.IsMatch(e.Text);
            if (!isNotNumeric)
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
        /// Same rule for minutes, with range 0 to 59: "5" then "9" passes, while "6" then "0" gives
        /// 60 and is blocked.
        /// </summary>
        private void tbMinuti_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isNotNumeric = false;
            System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex("[^0-9]+");
            isNotNumeric = rgx.IsMatch(e.Text);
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

        /// <summary>
        /// Shows the cage field only for the item at index 1, so the rule depends on the row order
        /// MV2J_RT_ returns. It then re-runs AbilitaConferma because the cage field's requirement
        /// has changed.
        /// </summary>
        private void cbTrasferimento_DropDownClosed(object sender, EventArgs e)
        {
            if (cbTrasferimento.SelectedIndex == 1)
            {
                gabbia.Visibility = Visibility.Visible;
            }
            else
            {
                gabbia.Visibility = Visibility.Collapsed;
            }
            AbilitaConferma();
        }

        /// <summary>
        /// A cage value typed or cleared can turn Continua on or off while the field is required.
        /// </summary>
        private void mt_gabbia_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        /// <summary>
        /// Each change in a wired field re-checks the required fields, so Continua tracks the form.
        /// </summary>
        private void campi_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        /// <summary>
        /// Re-checks when the calendar closes, which covers a date picked there.
        /// </summary>
        private void datePicker1_CalendarClosed(object sender, RoutedEventArgs e)
        {
            AbilitaConferma();
        }
    }
}
