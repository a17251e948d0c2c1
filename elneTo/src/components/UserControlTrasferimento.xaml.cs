/*
 * Drives the header step of a transfer declaration. On load it finds the transfer to reopen (the
 * one in correction, or the last one for App.GB.ir) and either refills the form from that row with
 * the role locked, or prefills it from the GPS values in App.GB. Conferma validates through
 * controlloDati, then updates that row or inserts a new one, and only after a successful save
 * moves on to the other vessel's page. Commands reach the control as strings from the main view's
 * controller through MessageHandler.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using elneTo.Views;

namespace elneTo.components
{
    /// <summary>
    /// Testata della Dichiarazione di Trasferimento (non Tonno Rosso): data e ora, posizione GPS e
    /// ruolo dell'imbarcazione. Inserisce la riga MV2J_RLC (che imposta App.GB.codiceTrasferimento),
    /// oppure aggiorna quella non ancora inviata o in correzione, e passa ai dati dell'altra nave
    /// (NAVETRASFERIMENTO), che legge App.GB.tipoNaveTrasferimento e App.GB.datetimeTrasferimento.
    /// </summary>
    public partial class UserControlTrasferimento : UserControl
    {
        /// <summary>
        /// Shared by UserControl_Loaded, which looks up the row, and Conferma, which writes it.
        /// </summary>
        private DL_MV2J_RLC rlc = new DL_MV2J_RLC();
        private CultureInfo it = new CultureInfo("it-IT");
        private string titolo = "Dichiarazione di Trasferimento";
        /// <summary>
        /// Set by UserControl_Loaded; Conferma uses it to choose update over insert.
        /// </summary>
        private bool trasferimentoInserito = false;
        /// <summary>
        /// Read once on load, then used by controlloDati to compare the date with the trip's
        /// departure.
        /// </summary>
        private string idTrip = "";

        public UserControlTrasferimento()
        {
            InitializeComponent();
            App.GB.BackViewState = App.GB.ViewState;
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            Webpart.SetupPagina(!App.GB.correzione, false, false, true, false, false, "", titolo, "", "");
        }

        public void MessageHandler(string message)
        {
            // Only "Continua", "Indietro" and "Unload" trigger anything; "Aux" and unknown
            // messages do nothing.
            if (message == "Continua") Conferma();
            else if (message == "Indietro") Indietro();
            else if (message == "Aux") return;
            else if (message == "Unload")
            {
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            lblGMT.Content = App.GB.GMT_DEP;
            idTrip = Utility.getIdTrip();

            // Without these permissions the date, hour and minutes stay as the GPS gave them.
            bool dataModificabile = App.GB.abilitazioneInWhiteList == "S" || App.GB.pregressoViaggioAbilitato;
            datePicker.IsEnabled = dataModificabile;
            tbOra.IsEnabled = dataModificabile;
            tbMinuti.IsEnabled = dataModificabile;

            // Il trasferimento in correzione, oppure l'ultimo non ancora inviato, si riapre in
            // modifica; il ruolo non cambia più.
            string progr = App.GB.correzione ? App.GB.codiceTrasferimento : rlc.recuperaProgr(App.GB.ir);
            // An empty progr gives an empty DataSet, so the check below fails and the form starts
            // from the GPS values.
            DataSet ds = Utility_di_validazione.isEmpty(progr) ? new DataSet() : rlc.selectTrasferimento(progr);
            // A row is reopened only if its FLAG_TONNOROSSO equals the current App.GB.tonnoRosso,
            // so a transfer of the other kind is never edited here.
            if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0 && ds.Tables[0].Rows[0]["FLAG_TONNOROSSO"].ToString().Equals(App.GB.tonnoRosso))
            {
                DataRow row = ds.Tables[0].Rows[0];
                trasferimentoInserito = true;
                // Keeps codiceTrasferimento on this row for the update in Conferma and for the
                // next page.
                App.GB.codiceTrasferimento = progr;
                DateTime dataOra = (DateTime)row["DA_TI"];
                datePicker.SelectedDate = dataOra.Date;
                // Two-digit fields, e.g. 7:05 becomes "07" and "05".
                tbOra.Text = dataOra.ToString("HH", it);
                tbMinuti.Text = dataOra.ToString("mm", it);
                lblLatitudine.Content = row["LT"].ToString();
                lblLongitudine.Content = row["LG"].ToString();
                // DON holding this vessel's ir marks it as cedente; any other value is taken as
                // ricevente.
                if (row["DON"].ToString().Equals(App.GB.ir)) rbCedente.IsChecked = true;
                else rbRicevente.IsChecked = true;
                rbCedente.IsEnabled = false;
                rbRicevente.IsEnabled = false;
            }
            else
            {
                trasferimentoInserito = false;
                datePicker.SelectedDate = App.GB.gpsLocalData;
                tbOra.Text = App.GB.gpsLocalTimeOra;
                tbMinuti.Text = App.GB.gpsLocalTimeMinuti;
                lblLatitudine.Content = App.GB.latitudineGradiMinSec;
                lblLongitudine.Content = App.GB.longitudineGradiMinSec;
            }
        }

        private string controlloDati(string dataOra)
        {
            if (Utility_di_validazione.isEmpty(dataOra)) return "Inserire la data del trasferimento.";
            // controlloDati relies on dataOra being empty exactly when no date is selected, as
            // Conferma builds it. The first check returns before SelectedDate.Value is read.
            string msg = Utility_di_validazione.checkCorrettezzaDataOra(datePicker.SelectedDate.Value.ToString("dd/MM/yyyy", it), tbOra.Text + ":" + tbMinuti.Text);
            if (!Utility_di_validazione.isEmpty(msg)) return msg;
            // The 24-hour window around the current date is skipped for corrections and for
            // enabled past trips.
            if (!App.GB.correzione && !App.GB.pregressoViaggioAbilitato)
            {
                msg = Utility_di_validazione.isMaggioreMinore24hDataOraOdierna(dataOra);
                if (!Utility_di_validazione.isEmpty(msg)) return msg;
            }
            // Outside correction, the transfer may not come before the departure already filed for
            // this trip.
            if (!App.GB.correzione && Utility.isDataMinore("", dataOra, App.GB.tabellaPartenza, idTrip))
                return "Inserire una data successiva alla Partenza già compilata: " + Utility.selectDataMax("", App.GB.tabellaPartenza, idTrip);
            // Reached only when nothing is preselected, because a reopened row always checks one
            // of the two buttons.
            if (rbCedente.IsChecked != true && rbRicevente.IsChecked != true)
                return "Indicare se l'imbarcazione è cedente o ricevente.";
            return "";
        }

        private void Conferma()
        {
            // Built as "dd/MM/yyyy HH:mm" from the picker and the two text boxes. Hour and minutes
            // are used as typed, without padding.
            string dataOra = datePicker.SelectedDate.HasValue ? datePicker.SelectedDate.Value.ToString("dd/MM/yyyy", it) + " " + tbOra.Text + ":" + tbMinuti.Text : "";
            string msg = controlloDati(dataOra);
            if (!Utility_di_validazione.isEmpty(msg))
            {
                MessageBoxEx.Show(msg, titolo, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // The position is taken from the labels, so a reopened row keeps its stored
            // coordinates instead of the current GPS fix.
            string lt = lblLatitudine.Content == null ? "" : lblLatitudine.Content.ToString();
            string lg = lblLongitudine.Content == null ? "" : lblLongitudine.Content.ToString();
            bool cedente = rbCedente.IsChecked == true;

            if (trasferimentoInserito)
                rlc.update(dataOra, null, lt, lg, App.GB.cf, "0");
            else
            {
                // Clearing the code first lets an empty value after insert signal failure. The
                // previous code is then restored and the page stays put.
                string codicePrecedente = App.GB.codiceTrasferimento;
                App.GB.codiceTrasferimento = "";
                // insert imposta App.GB.codiceTrasferimento con il PROGR appena generato.
                rlc.insert(App.GB.ir, dataOra, null, lt, lg, "NULL", App.GB.cf, App.GB.tonnoRosso,
                    cedente ? null : App.GB.ir, cedente ? App.GB.ir : null, "0", "");
                if (Utility_di_validazione.isEmpty(App.GB.codiceTrasferimento))
                {
                    App.GB.codiceTrasferimento = codicePrecedente;
                    return;
                }
            }

            // Set only after a successful update or insert, so a failed save leaves these
            // untouched.
            App.GB.datetimeTrasferimento = dataOra;
            App.GB.tipoNaveTrasferimento = cedente ? "Cedente" : "Ricevente";
            ViewState.getInstance().getViewState_STATIC(path.NAVETRASFERIMENTO, "GDB", "vs=", App.GB.pagina);
        }

        private void Indietro()
        {
            // Back goes to the operations list in correction, otherwise to the declarations list
            // matching tonnoRosso ("1" for the Tonno Rosso list).
            if (App.GB.correzione)
                ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
            else if (App.GB.tonnoRosso.Equals("1"))
                ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
            else
                ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONI, "GDB", "vs=", App.GB.pagina);
        }
    }
}
