/*
 * Edits the header of a landing declaration and then opens the species screens. Loading works like
 * the other header pages: the declaration under correction or the trip's latest unsent landing is
 * reopened, or else GPS local time and the last port are proposed. Values kept in App.GB are
 * restored after a port search. MessageHandler chooses the destination and Conferma validates,
 * resolves the port code, and updates or inserts the row. It then stores App.GB.codiceSbarco and
 * App.GB.dataSbarco and navigates.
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
    /// Testata della Dichiarazione di Sbarco: data e ora, porto. Inserisce la riga MV2J_LAN,
    /// oppure aggiorna quella non ancora inviata o in correzione, imposta App.GB.codiceSbarco e
    /// App.GB.dataSbarco che leggono le schermate delle specie sbarcate, e passa alla lista delle
    /// specie (Tonno Rosso: scheda del tonno, o con "ALTRE SPECIE" la lista delle altre specie).
    /// </summary>
    public partial class UserControlSbarco : UserControl
    {
        /// <summary>
        /// Data access for the landing rows: update, insert, and reading the latest progressive
        /// after an insert.
        /// </summary>
        private DL_MV2J_LAN lan = new DL_MV2J_LAN();
        private CultureInfo it = new CultureInfo("it-IT");
        private string titolo = "Dichiarazione di Sbarco";
        /// <summary>
        /// Trip identifier read on load and used to find the unsent landing and to compare with the
        /// departure date.
        /// </summary>
        private string idTrip = "";

        public UserControlSbarco()
        {
            InitializeComponent();
            App.GB.BackViewState = App.GB.ViewState;
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;

            bool tonnoRosso = App.GB.tonnoRosso.Equals("1");
            if (tonnoRosso) titolo += " Tonno Rosso";
            // The first flag is false when correcting; the fifth flag and the ALTRE SPECIE label
            // are set only in the Tonno Rosso flow, whose Aux message MessageHandler handles.
            Webpart.SetupPagina(!App.GB.correzione, false, false, true, tonnoRosso, false, "", titolo, "SPECIE", tonnoRosso ? "ALTRE SPECIE" : "");
        }

        public void MessageHandler(string message)
        {
            // Both buttons save through Conferma and differ only in where it navigates; in the
            // Tonno Rosso flow Continua opens the tuna page and Aux opens the list of other
            // species.
            if (message == "Continua")
            {
                if (App.GB.tonnoRosso.Equals("1")) Conferma(path.TONNOROSSOSBARCO);
                else Conferma(path.LISTASPECIESBARCO);
            }
            else if (message == "Indietro") Indietro();
            else if (message == "Aux")
            {
                // Outside the Tonno Rosso flow, Aux does nothing.
                if (App.GB.tonnoRosso.Equals("1")) Conferma(path.LISTAALTRASPECIESBARCO);
            }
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
            // Read first, because the lookup below and controlloDati filter by this trip.
            idTrip = Utility.getIdTrip();

            bool dataModificabile = App.GB.abilitazioneInWhiteList == "S" || App.GB.pregressoViaggioAbilitato;
            datePicker.IsEnabled = dataModificabile;
            tbOra.IsEnabled = dataModificabile;
            tbMinuti.IsEnabled = dataModificabile;

            if (App.GB.primoCaricamentoPagina)
            {
                // Lo sbarco in correzione, oppure l'ultimo del viaggio non ancora inviato, si
                // riapre in modifica.
                string progr = App.GB.correzione ? App.GB.codiceSbarco : "";
                if (!App.GB.correzione)
                {
                    int ultimo = Utility.maxProgr(App.GB.tonnoRosso, App.GB.tabellaSbarco, idTrip);
                    // Only an existing (greater than 0) and still unsent latest landing is
                    // reopened; otherwise progr stays empty and a new landing is proposed.
                    if (ultimo > 0 && Utility.ultimaDichiarazioneNonInviata(App.GB.tonnoRosso, App.GB.tabellaSbarco, idTrip)) progr = ultimo.ToString();
                }
                DataSet ds = Utility_di_validazione.isEmpty(progr) ? new DataSet() : Utility.dettaglioDichiarazione(progr, App.GB.tabellaSbarco);
                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                {
                    // sbarcoInserito decides between update and insert in Conferma.
                    App.GB.sbarcoInserito = true;
                    App.GB.codiceSbarco = progr;
                    impostaDataOra((DateTime)ds.Tables[0].Rows[0]["DA_TI"]);
                    App.GB.codicePorto = ds.Tables[0].Rows[0]["PO"].ToString();
                    App.GB.nomePorto = Utility.GetPorto(App.GB.codicePorto);
                    tbPorto.Text = App.GB.nomePorto;
                    cbTipoPorto.Text = App.GB.portoItalianoEstero;
                }
                else
                {
                    App.GB.sbarcoInserito = false;
                    datePicker.SelectedDate = App.GB.gpsLocalData;
                    tbOra.Text = App.GB.gpsLocalTimeOra;
                    tbMinuti.Text = App.GB.gpsLocalTimeMinuti;
                    // Il porto proposto è l'ultimo usato (di norma quello del rientro).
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
                if (DateTime.TryParse(App.GB.datetimeSbarco, it, DateTimeStyles.None, out dataOra)) impostaDataOra(dataOra);
                tbPorto.Text = App.GB.nomePorto;
                cbTipoPorto.Text = App.GB.portoItalianoEstero;
                App.GB.primoCaricamentoPagina = true;
            }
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
            App.GB.datetimeSbarco = dataOraInserita();
            App.GB.paginaPrecedente = titolo;
            App.GB.primoCaricamentoPagina = false;
            ViewState.getInstance().getViewState_STATIC(path.PORTO, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Returns the first failing check's message, or "" when valid; in correction mode the
        /// 24-hour window and the departure comparison are skipped.
        /// </summary>
        private string controlloDati(string dataOra)
        {
            if (Utility_di_validazione.isEmpty(dataOra)) return "Inserire la data di sbarco.";
            // SelectedDate has a value here because an empty dataOra has already returned.
            string msg = Utility_di_validazione.checkCorrettezzaDataOra(datePicker.SelectedDate.Value.ToString("dd/MM/yyyy", it), tbOra.Text + ":" + tbMinuti.Text);
            if (!Utility_di_validazione.isEmpty(msg)) return msg;
            if (!App.GB.correzione && !App.GB.pregressoViaggioAbilitato)
            {
                msg = Utility_di_validazione.isMaggioreMinore24hDataOraOdierna(dataOra);
                if (!Utility_di_validazione.isEmpty(msg)) return msg;
            }
            // Lo sbarco segue la partenza del viaggio.
            if (!App.GB.correzione && Utility.isDataMinore("", dataOra, App.GB.tabellaPartenza, idTrip))
                return "Inserire una data successiva alla Partenza già compilata: " + Utility.selectDataMax("", App.GB.tabellaPartenza, idTrip);
            if (!Utility.CercaPortoSelezionato(tbPorto.Text, cbTipoPorto.Text))
                return "Attenzione il porto inserito non esiste oppure non è un " + cbTipoPorto.Text.ToLower();
            return "";
        }

        /// <summary>
        /// destinazione is the page opened after a successful save; when validation or saving
        /// fails, nothing changes and no navigation happens.
        /// </summary>
        private void Conferma(string destinazione)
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

            // Update signals failure with a negative value and insert with 0; both failures return
            // before any global state changes.
            if (App.GB.sbarcoInserito)
            {
                // -1: aggiornamento non riuscito, il messaggio è già stato mostrato.
                if (lan.update(dataOra, App.GB.codicePorto, App.GB.cf) < 0) return;
            }
            else
            {
                // 0: inserimento non riuscito, il messaggio è già stato mostrato.
                if (lan.insert(App.GB.ir, "NULL", dataOra, App.GB.codicePorto, App.GB.cf, "", App.GB.tonnoRosso) == 0) return;
                // The new landing's code is taken from lan.selectMaxProgr, the highest progressive
                // right after the insert.
                App.GB.codiceSbarco = lan.selectMaxProgr();
            }

            // The species screens read dataSbarco and codiceSbarco; trasferimento is reset to
            // false before opening them.
            App.GB.dataSbarco = dataOra;
            App.GB.datetimeSbarco = dataOra;
            App.GB.trasferimento = false;
            // Clearing nomePorto and resetting primoCaricamentoPagina makes the next load read
            // from the database.
            App.GB.nomePorto = "";
            App.GB.primoCaricamentoPagina = true;
            ViewState.getInstance().getViewState_STATIC(destinazione, "GDB", "vs=", App.GB.pagina);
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
