/*
 * Edits the header of a departure declaration, saves it, and then moves on to the gear list. On
 * first load it reopens either the declaration under correction or the latest unsent one.
 * Otherwise it proposes the GPS local date and time. Going to the port search stores the typed
 * values in App.GB and clears primoCaricamentoPagina, so the next load restores those values
 * instead of reading the database. Conferma validates the input, resolves the port code, and then
 * either updates the existing row or inserts a new one together with its trip identifier. It then
 * publishes the results through App.GB for the following screens.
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
    /// Testata della Dichiarazione di Partenza: data e ora, porto. Inserisce (o aggiorna, se non
    /// ancora inviata o in correzione) la riga MV2J_DEP e il suo ID_TRIP, poi passa agli attrezzi
    /// imbarcati (LISTAATTREZZIPARTENZA), che leggono App.GB.codicePartenza.
    /// </summary>
    public partial class UserControlPartenza : UserControl
    {
        /// <summary>
        /// Data access for the departure rows; this single instance serves the latest-unsent
        /// lookup, the insert, the update and the trip identifier write.
        /// </summary>
        private DL_MV2J_DEP dep = new DL_MV2J_DEP();
        /// <summary>
        /// Italian culture used for every date format and parse on this page, so the dd/MM/yyyy
        /// text built here parses back to the same moment.
        /// </summary>
        private CultureInfo it = new CultureInfo("it-IT");
        /// <summary>
        /// Also used as the message box caption and as App.GB.paginaPrecedente before the port
        /// search; the constructor appends the Tonno Rosso suffix.
        /// </summary>
        private string titolo = "Dichiarazione di Partenza";

        public UserControlPartenza()
        {
            InitializeComponent();
            // Keeps the state of the page being left as the back state before this control
            // registers for button messages.
            App.GB.BackViewState = App.GB.ViewState;
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;

            // tonnoRosso is the string "1" in the Tonno Rosso flow; any other value keeps the
            // plain title.
            if (App.GB.tonnoRosso.Equals("1")) titolo += " Tonno Rosso";
            // The two SetupPagina calls differ only in the first flag, which is false while a
            // declaration is being corrected.
            if (App.GB.correzione) Webpart.SetupPagina(false, false, false, true, false, false, "", titolo, "ATTREZZI", "");
            else Webpart.SetupPagina(true, false, false, true, false, false, "", titolo, "ATTREZZI", "");
        }

        public void MessageHandler(string message)
        {
            // Continua saves and moves on, Indietro leaves without saving, Aux does nothing here,
            // and any other message is ignored.
            if (message == "Continua") Conferma();
            else if (message == "Indietro") Indietro();
            else if (message == "Aux") return;
            else if (message == "Unload")
            {
                // Unload detaches this handler through the parent page's controller, since each
                // new instance subscribes in its constructor and a stale one would otherwise still
                // react to button messages.
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            lblGMT.Content = App.GB.GMT_DEP;
            // Un viaggio iniziato dal pulsante del pregresso è registrato in modo pregresso.
            if (App.GB.pregressoArrivaDa) App.GB.pregressoViaggioAbilitato = true;

            // Data e ora modificabili solo per chi è in White List o per un viaggio pregresso,
            // come nelle altre dichiarazioni.
            bool dataModificabile = App.GB.abilitazioneInWhiteList == "S" || App.GB.pregressoViaggioAbilitato;
            // The three controls share one rule; when they are disabled, the GPS date and time
            // proposed below are the values that get saved.
            datePicker.IsEnabled = dataModificabile;
            tbOra.IsEnabled = dataModificabile;
            tbMinuti.IsEnabled = dataModificabile;

            // primoCaricamentoPagina is true on a normal entry and false only when coming back
            // from the port search, which buttonCercaPorto_Click sets just before leaving.
            if (App.GB.primoCaricamentoPagina)
            {
                // La partenza corretta, oppure l'ultima non ancora inviata, si riapre in modifica.
                string progr = App.GB.correzione ? App.GB.codicePartenza : dep.selectMaxProgrNotInvi(App.GB.tonnoRosso);
                // An empty progr means there is nothing to reopen, so an empty DataSet leads to
                // the fresh-declaration branch without a query.
                DataSet ds = Utility_di_validazione.isEmpty(progr) ? new DataSet() : Utility.dettaglioDichiarazione(progr, App.GB.tabellaPartenza);
                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                {
                    // partenzaInserita makes Conferma update this row instead of inserting a new
                    // one.
                    App.GB.partenzaInserita = true;
                    App.GB.codicePartenza = progr;
                    impostaDataOra((DateTime)ds.Tables[0].Rows[0]["DA_TI"]);
                    App.GB.codicePorto = ds.Tables[0].Rows[0]["PO"].ToString();
                    App.GB.nomePorto = Utility.GetPorto(App.GB.codicePorto);
                    tbPorto.Text = App.GB.nomePorto;
                    // The port type is taken from App.GB, not from the database row.
                    cbTipoPorto.Text = App.GB.portoItalianoEstero;
                }
                else
                {
                    // Emptying the port code and name forces Conferma to resolve the port from the
                    // typed text.
                    App.GB.partenzaInserita = false;
                    App.GB.codicePorto = "";
                    App.GB.nomePorto = "";
                    datePicker.SelectedDate = App.GB.gpsLocalData;
                    tbOra.Text = App.GB.gpsLocalTimeOra;
                    tbMinuti.Text = App.GB.gpsLocalTimeMinuti;
                    cbTipoPorto.Text = "Porto italiano";
                }
            }
            else
            {
                // Ritorno dalla ricerca del porto: i valori sono quelli salvati prima della ricerca.
                DateTime dataOra;
                // The saved text has the dd/MM/yyyy HH:mm form built by dataOraInserita; if it was
                // empty because no date was picked, the parse fails and the controls keep their
                // current values.
                if (DateTime.TryParse(App.GB.datetimePartenza, it, DateTimeStyles.None, out dataOra)) impostaDataOra(dataOra);
                tbPorto.Text = App.GB.nomePorto;
                cbTipoPorto.Text = App.GB.portoItalianoEstero;
                // Set back to true so that any later load reads from the database again.
                App.GB.primoCaricamentoPagina = true;
            }
        }

        /// <summary>
        /// Splits a stored moment into the three controls using two-digit 24-hour parts, so 19:05
        /// becomes hour "19" and minutes "05".
        /// </summary>
        private void impostaDataOra(DateTime dataOra)
        {
            datePicker.SelectedDate = dataOra.Date;
            tbOra.Text = dataOra.ToString("HH", it);
            tbMinuti.Text = dataOra.ToString("mm", it);
        }

        /// <summary>
        /// Builds the text that is validated and saved, e.g. hour "07" and minutes "30" give the
        /// date followed by " 07:30"; without a picked date it returns "", which controlloDati
        /// reports first.
        /// </summary>
        private string dataOraInserita()
        {
            if (!datePicker.SelectedDate.HasValue) return "";
            return datePicker.SelectedDate.Value.ToString("dd/MM/yyyy", it) + " " + tbOra.Text + ":" + tbMinuti.Text;
        }

        private void buttonCercaPorto_Click(object sender, RoutedEventArgs e)
        {
            // The search needs at least two characters after trimming, so "  a " is rejected.
            if (!Utility_di_validazione.LunghezzaTestoMin(tbPorto.Text.Trim(), 2))
            {
                MessageBoxEx.Show("Prima di effettuare la ricerca del porto è necessario inserire minimo due caratteri.", titolo, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Everything typed is kept in App.GB because the port page replaces this control,
            // which is rebuilt afterwards; UserControl_Loaded reads these values back.
            App.GB.portoItalianoEstero = cbTipoPorto.Text;
            App.GB.portoInserito = tbPorto.Text;
            App.GB.datetimePartenza = dataOraInserita();
            App.GB.paginaPrecedente = titolo;
            App.GB.primoCaricamentoPagina = false;
            ViewState.getInstance().getViewState_STATIC(path.PORTO, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Returns the message of the first failing check, or "" when all pass; the order matters
        /// because the later checks assume a date is present.
        /// </summary>
        private string controlloDati(string dataOra)
        {
            if (Utility_di_validazione.isEmpty(dataOra)) return "Inserire la data di partenza.";
            // SelectedDate.Value can be read here because an empty dataOra, the only result of a
            // missing date, has already returned.
            string msg = Utility_di_validazione.checkCorrettezzaDataOra(datePicker.SelectedDate.Value.ToString("dd/MM/yyyy", it), tbOra.Text + ":" + tbMinuti.Text);
            if (!Utility_di_validazione.isEmpty(msg)) return msg;
            // The 24-hour window around the current date and time is skipped when correcting or
            // when entering a past trip.
            if (!App.GB.correzione && !App.GB.pregressoViaggioAbilitato)
            {
                msg = Utility_di_validazione.isMaggioreMinore24hDataOraOdierna(dataOra);
                if (!Utility_di_validazione.isEmpty(msg)) return msg;
            }
            if (!Utility.CercaPortoSelezionato(tbPorto.Text, cbTipoPorto.Text))
                return "Attenzione il porto inserito non esiste oppure non è un " + cbTipoPorto.Text.ToLower();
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
                // Each apostrophe in the name is doubled before the lookup.
                string nome = tbPorto.Text.Replace("'", "''");
                // Italian ports and all other ports are looked up through different data classes,
                // chosen by the text of the port type combo.
                App.GB.codicePorto = cbTipoPorto.Text.Equals("Porto italiano") ? new DL_MV2JPITA().getCodicePorto(nome) : new DL_MV2JPTUT().getCodicePorto(nome);
            }

            if (App.GB.partenzaInserita)
            {
                dep.update(dataOra, App.GB.codicePorto, App.GB.cf);
            }
            else
            {
                // The offset in seconds follows the active position source: the Windows location
                // value or the GNSS one.
                int gmt = App.GB.gnssSource == App.GlobalData.gnssTypeSource.WindowsLocation ? App.GB.GMT_SEC_WIN : App.GB.GMT_SEC_GNSS;
                // The trip identifier is passed as "NULL" here and written separately once the new
                // progressive number is known.
                int progr = dep.insert(App.GB.ir, "NULL", dataOra, App.GB.codicePorto, App.GB.cf, App.GB.tonnoRosso, App.GB.pregressoViaggioAbilitato, gmt);
                // 0: inserimento non riuscito, il messaggio è già stato mostrato.
                if (progr == 0) return;

                // Identificativo del viaggio che inizia con questa partenza: le dichiarazioni
                // seguenti lo leggono da MV2J_DEP (Utility.getIdTrip) o da codiceUnivocoPartenza.
                string idTrip = "ITA-TRP-" + App.GB.ir + "-" + Convert.ToDateTime(dataOra, it).ToString("yyyyMMddHHmm", it);
                // The identifier ends with the departure moment in yyyyMMddHHmm form, so hour 07
                // and minute 30 make it end in "0730"; it is stored against the row just inserted,
                // found by progr.
                dep.insertCodiceUnivoco(idTrip, progr);

                // Setting partenzaInserita makes a second Conferma on this page an update rather
                // than a second insert.
                App.GB.codicePartenza = progr.ToString();
                App.GB.codiceUnivocoPartenza = idTrip;
                App.GB.partenzaInserita = true;
            }

            // Set on both the update and insert paths, so the following screens see the saved
            // date, day and port code.
            App.GB.datetimePartenza = dataOra;
            App.GB.dataPartenza = datePicker.SelectedDate.Value.ToString("dd/MM/yyyy", it);
            App.GB.portoPartenza = App.GB.codicePorto;
            // Clearing nomePorto and resetting primoCaricamentoPagina makes the next load of a
            // header page start from the database.
            App.GB.nomePorto = "";
            App.GB.primoCaricamentoPagina = true;
            ViewState.getInstance().getViewState_STATIC(path.LISTAATTREZZIPARTENZA, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Discards the typed values and returns to the operations list when correcting, otherwise
        /// to the declaration menu of the current flow.
        /// </summary>
        private void Indietro()
        {
            App.GB.nomePorto = "";
            App.GB.primoCaricamentoPagina = true;
            if (App.GB.correzione)
                ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
            else if (App.GB.tonnoRosso.Equals("1"))
                ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
            else
                ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONI, "GDB", "vs=", App.GB.pagina);
        }
    }
}
