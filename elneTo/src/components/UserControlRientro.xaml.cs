/*
 * Edits a return-to-port declaration: date and time, port, and a reason picked from the MV2JSCAL
 * list. On load it fetches the current trip identifier. It then reopens the declaration under
 * correction or the trip's latest unsent return; otherwise it proposes the GPS local time and the
 * last port used. After a port search it restores the values kept in App.GB. Conferma validates
 * the input, including that the date is later than the trip's departure, and resolves the port
 * code. It then updates or inserts the row, confirms to the user, and returns to the menu, as
 * Indietro does without saving.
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
    /// Dichiarazione di Rientro in porto: data e ora, porto e motivo (MV2JSCAL). Inserisce la riga
    /// MV2J_RTP, oppure aggiorna quella non ancora inviata o in correzione, e torna al menù delle
    /// dichiarazioni.
    /// </summary>
    public partial class UserControlRientro : UserControl
    {
        /// <summary>
        /// Data access for the return rows, used for both update and insert.
        /// </summary>
        private DL_MV2J_RTP rtp = new DL_MV2J_RTP();
        private CultureInfo it = new CultureInfo("it-IT");
        private string titolo = "Dichiarazione di Rientro";
        /// <summary>
        /// Trip identifier read on load; it limits the search for an unsent return and the
        /// comparison with the departure date to this trip.
        /// </summary>
        private string idTrip = "";

        public UserControlRientro()
        {
            InitializeComponent();
            App.GB.BackViewState = App.GB.ViewState;
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;

            if (App.GB.tonnoRosso.Equals("1")) titolo += " Tonno Rosso";
            // Both setups leave the fourth label empty because saving ends on the menu; only the
            // first flag changes in correction mode.
            if (App.GB.correzione) Webpart.SetupPagina(false, false, false, true, false, false, "", titolo, "", "");
            else Webpart.SetupPagina(true, false, false, true, false, false, "", titolo, "", "");
        }

        public void MessageHandler(string message)
        {
            if (message == "Continua") Conferma();
            else if (message == "Indietro") Indietro();
            else if (message == "Aux") return;
            else if (message == "Unload")
            {
                // Unload detaches the handler through the parent page's controller, so an old
                // instance stops reacting to button messages.
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            lblGMT.Content = App.GB.GMT_DEP;
            // Read before anything else, since the first-load lookup below and controlloDati both
            // filter by it.
            idTrip = Utility.getIdTrip();

            // Date and time stay editable only for a White List user or a past trip; otherwise the
            // proposed GPS values are the ones saved.
            bool dataModificabile = App.GB.abilitazioneInWhiteList == "S" || App.GB.pregressoViaggioAbilitato;
            datePicker.IsEnabled = dataModificabile;
            tbOra.IsEnabled = dataModificabile;
            tbMinuti.IsEnabled = dataModificabile;

            if (App.GB.primoCaricamentoPagina)
            {
                // Il rientro in correzione, oppure l'ultimo del viaggio non ancora inviato, si
                // riapre in modifica.
                string progr = App.GB.correzione ? App.GB.codiceRientro : "";
                if (!App.GB.correzione)
                {
                    int ultimo = Utility.maxProgr(App.GB.tonnoRosso, App.GB.tabellaRientro, idTrip);
                    // The latest progressive is reopened only if it exists (greater than 0) and is
                    // still unsent; otherwise progr stays empty and a new return is proposed.
                    if (ultimo > 0 && Utility.ultimaDichiarazioneNonInviata(App.GB.tonnoRosso, App.GB.tabellaRientro, idTrip)) progr = ultimo.ToString();
                }
                // With no progressive there is no query, and the empty DataSet leads to the fresh
                // branch.
                DataSet ds = Utility_di_validazione.isEmpty(progr) ? new DataSet() : Utility.dettaglioDichiarazione(progr, App.GB.tabellaRientro);
                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                {
                    // rientroInserito makes Conferma update this row; the reason code RE is kept
                    // in App.GB so cbMotivo_Loaded can preselect it.
                    App.GB.rientroInserito = true;
                    App.GB.codiceRientro = progr;
                    impostaDataOra((DateTime)ds.Tables[0].Rows[0]["DA_TI"]);
                    App.GB.codicePorto = ds.Tables[0].Rows[0]["PO"].ToString();
                    App.GB.nomePorto = Utility.GetPorto(App.GB.codicePorto);
                    App.GB.motivoRientro = ds.Tables[0].Rows[0]["RE"].ToString();
                    tbPorto.Text = App.GB.nomePorto;
                    cbTipoPorto.Text = App.GB.portoItalianoEstero;
                }
                else
                {
                    App.GB.rientroInserito = false;
                    // An empty reason leaves the combo without a selection, so controlloDati makes
                    // the user choose one.
                    App.GB.motivoRientro = "";
                    datePicker.SelectedDate = App.GB.gpsLocalData;
                    tbOra.Text = App.GB.gpsLocalTimeOra;
                    tbMinuti.Text = App.GB.gpsLocalTimeMinuti;
                    // Il porto proposto è l'ultimo usato.
                    tbPorto.Text = Utility.ultimoPorto();
                    App.GB.nomePorto = tbPorto.Text;
                    // Reuses the port type kept in App.GB; when there is none, the Italian port
                    // type is the default.
                    cbTipoPorto.Text = Utility_di_validazione.isEmpty(App.GB.portoItalianoEstero) ? "Porto italiano" : App.GB.portoItalianoEstero;
                }
            }
            else
            {
                DateTime dataOra;
                // Restores the date and time saved before the port search; an empty or unreadable
                // string leaves the controls untouched.
                if (DateTime.TryParse(App.GB.datetimeRientro, it, DateTimeStyles.None, out dataOra)) impostaDataOra(dataOra);
                tbPorto.Text = App.GB.nomePorto;
                cbTipoPorto.Text = App.GB.portoItalianoEstero;
                App.GB.primoCaricamentoPagina = true;
            }
        }

        /// <summary>
        /// Fills the reasons from MV2JSCAL, showing DENOM and saving CODE, then preselects the
        /// stored code when there is one.
        /// </summary>
        private void cbMotivo_Loaded(object sender, RoutedEventArgs e)
        {
            DataSet ds = Utility.getElementFromDb("MV2JSCAL");
            if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
            {
                cbMotivo.ItemsSource = ds.Tables[0].DefaultView;
                cbMotivo.DisplayMemberPath = "DENOM";
                cbMotivo.SelectedValuePath = "CODE";
            }
            if (!Utility_di_validazione.isEmpty(App.GB.motivoRientro)) cbMotivo.SelectedValue = App.GB.motivoRientro;
        }

        private void impostaDataOra(DateTime dataOra)
        {
            datePicker.SelectedDate = dataOra.Date;
            tbOra.Text = dataOra.ToString("HH", it);
            tbMinuti.Text = dataOra.ToString("mm", it);
        }

        /// <summary>
        /// Produces the date as dd/MM/yyyy followed by the hour and minutes, e.g. hour "07" and
        /// minutes "30" end the text with " 07:30"; without a date it returns "".
        /// </summary>
        private string dataOraInserita()
        {
            if (!datePicker.SelectedDate.HasValue) return "";
            return datePicker.SelectedDate.Value.ToString("dd/MM/yyyy", it) + " " + tbOra.Text + ":" + tbMinuti.Text;
        }

        private void buttonCercaPorto_Click(object sender, RoutedEventArgs e)
        {
            if (!Utility_di_validazione.LunghezzaTestoMin(tbPorto.Text.Trim(), 2))
            {
                MessageBoxEx.Show("Prima di effettuare la ricerca del porto è necessario inserire minimo due caratteri.", titolo, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            App.GB.portoItalianoEstero = cbTipoPorto.Text;
            App.GB.portoInserito = tbPorto.Text;
            App.GB.datetimeRientro = dataOraInserita();
            // The chosen reason is kept too, because cbMotivo_Loaded reselects it from
            // App.GB.motivoRientro when this page is rebuilt.
            if (cbMotivo.SelectedValue != null) App.GB.motivoRientro = cbMotivo.SelectedValue.ToString();
            App.GB.paginaPrecedente = titolo;
            App.GB.primoCaricamentoPagina = false;
            ViewState.getInstance().getViewState_STATIC(path.PORTO, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Checks run in order and stop at the first message, and "" means valid; in correction
        /// mode both the 24-hour window and the departure comparison are skipped.
        /// </summary>
        private string controlloDati(string dataOra)
        {
            if (Utility_di_validazione.isEmpty(dataOra)) return "Inserire la data di rientro.";
            // SelectedDate has a value here because an empty dataOra has already returned.
            string msg = Utility_di_validazione.checkCorrettezzaDataOra(datePicker.SelectedDate.Value.ToString("dd/MM/yyyy", it), tbOra.Text + ":" + tbMinuti.Text);
            if (!Utility_di_validazione.isEmpty(msg)) return msg;
            if (!App.GB.correzione && !App.GB.pregressoViaggioAbilitato)
            {
                msg = Utility_di_validazione.isMaggioreMinore24hDataOraOdierna(dataOra);
                if (!Utility_di_validazione.isEmpty(msg)) return msg;
            }
            // Il rientro segue la partenza del viaggio.
            if (!App.GB.correzione && Utility.isDataMinore("", dataOra, App.GB.tabellaPartenza, idTrip))
                return "Inserire una data successiva alla Partenza già compilata: " + Utility.selectDataMax("", App.GB.tabellaPartenza, idTrip);
            if (!Utility.CercaPortoSelezionato(tbPorto.Text, cbTipoPorto.Text))
                return "Attenzione il porto inserito non esiste oppure non è un " + cbTipoPorto.Text.ToLower();
            // Checked last, so Conferma can read SelectedValue without a null check.
            if (cbMotivo.SelectedValue == null) return "Selezionare il motivo del rientro.";
            return "";
        }

        private void Conferma()
        {
            string dataOra = dataOraInserita();
            string msg = controlloDati(dataOra);
            if (!Utility_di_validazione.isEmpty(msg))
            {
                MessageBoxEx.Show(msg, titolo, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Il porto scritto a mano (senza ricerca) viene risolto qui nel suo codice.
            if (!tbPorto.Text.Equals(App.GB.nomePorto) || Utility_di_validazione.isEmpty(App.GB.codicePorto))
            {
                // Each apostrophe in the typed name is doubled before the port lookup.
                string nome = tbPorto.Text.Replace("'", "''");
                App.GB.codicePorto = cbTipoPorto.Text.Equals("Porto italiano") ? new DL_MV2JPITA().getCodicePorto(nome) : new DL_MV2JPTUT().getCodicePorto(nome);
            }

            // controlloDati has already ensured that a reason is selected.
            string motivo = cbMotivo.SelectedValue.ToString();
            int esito;
            if (App.GB.rientroInserito)
                esito = rtp.update(dataOra, App.GB.codicePorto, motivo, App.GB.cf);
            else
            {
                esito = rtp.insert(App.GB.ir, dataOra, App.GB.codicePorto, "NULL", "NULL", App.GB.cf, motivo, App.GB.tonnoRosso);
                // After a successful insert, the code is taken as the highest progressive in the
                // return table for the current flow.
                if (esito != 0) App.GB.codiceRientro = Utility.maxProgr(App.GB.tonnoRosso, App.GB.tabellaRientro).ToString();
            }
            // 0: salvataggio non riuscito, il messaggio è già stato mostrato.
            if (esito == 0) return;

            // Keeping the saved values and setting rientroInserito makes a later save in this
            // session an update.
            App.GB.datetimeRientro = dataOra;
            App.GB.motivoRientro = motivo;
            App.GB.rientroInserito = true;
            // Clearing nomePorto and resetting primoCaricamentoPagina makes the next load read
            // from the database.
            App.GB.nomePorto = "";
            App.GB.primoCaricamentoPagina = true;

            MessageBoxEx.Show("La 'Dichiarazione di Rientro' è stata correttamente inserita.", titolo, MessageBoxButton.OK, MessageBoxImage.Information);
            vaiAlMenu();
        }

        private void Indietro()
        {
            App.GB.nomePorto = "";
            App.GB.primoCaricamentoPagina = true;
            vaiAlMenu();
        }

        /// <summary>
        /// Shared by Conferma and Indietro: goes to the operations list when correcting, otherwise
        /// to the declaration menu of the Tonno Rosso or ordinary flow.
        /// </summary>
        private void vaiAlMenu()
        {
            if (App.GB.correzione)
                ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
            else if (App.GB.tonnoRosso.Equals("1"))
                ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
            else
                ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONI, "GDB", "vs=", App.GB.pagina);
        }
    }
}
