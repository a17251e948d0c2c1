/*
 * Drives the transshipment declaration form: date, hour and minute, place, port and vessel role,
 * kept in sync with the shared App.GB fields. On load it either reads an existing record keyed by
 * App.GB.progressivoTrasbordo, or prefills a new one from the last return port and the App.GB GPS
 * time, then restores a form saved before leaving for another screen. Commands come as strings
 * through MessageHandler, which the constructor subscribes to the main view's controller. Before
 * any navigation, popolaVariabiliGlobaliTrasbordo copies the form into App.GB, and popolaCampi
 * reads it back on return. Conferma validates asynchronously and then opens one of two vessel
 * screens, chosen by the ship-type combo.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using elneTo.Views;

namespace elneTo.components
{
    public partial class UserControlTrasbordo : UserControl
    {
        /// <summary>
        /// Subscribes to the main view's message event, sets up the page with its title, and copies
        /// App.GB.ViewState into App.GB.BackViewState; resetTrasbordo repeats that last copy after
        /// re-initialising.
        /// </summary>
        public UserControlTrasbordo()
        {
            InitializeComponent();

            (App.GB.pagina as MainView).AssegnaControllo().NewMessage += MessageHandler;
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Trasbordo", "", "");
            App.GB.BackViewState = App.GB.ViewState;
        }

        /// <summary>
        /// Compares command strings exactly, so case matters; "Aux" and any unknown string do
        /// nothing.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
                // Conferma is async void, so this handler returns before validation and navigation
                // have finished.
                Conferma();
            }
            else if (message == "Indietro")
            {
                Indietro();
            }
            else if (message == "Aux")
            {
            }
            else if (message == "Unload")
            {
                // Detaches from App.GB.paginaPadre's controller, not from App.GB.pagina used in
                // the constructor; when paginaPadre is null the handler stays attached.
                if (App.GB.paginaPadre != null)
                    (App.GB.paginaPadre as MainView).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        /// <summary>
        /// The date and time controls are editable only when App.GB.abilitazioneInWhiteList is
        /// exactly "S" or the pregresso mode is on. When locked, the values shown are those Loaded
        /// fills in from the GPS fields or from the stored record.
        /// </summary>
        private void AbilitaControlliWhiteList()
        {
            if (App.GB.abilitazioneInWhiteList == "S" || App.GB.pregressoViaggioAbilitato)
            {
                tbOra.IsEnabled = true;
                tbMinuti.IsEnabled = true;
                dataTrasbordo.IsEnabled = true;
            }
            else
            {
                tbOra.IsEnabled = false;
                tbMinuti.IsEnabled = false;
                dataTrasbordo.IsEnabled = false;
            }
        }

        /// <summary>
        /// Runs on every load, including the explicit call from resetTrasbordo. The enable state is
        /// set before any data is loaded, and an empty progressivoTrasbordo selects the
        /// new-declaration branch.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            lblGMT.Content = App.GB.GMT_DEP;

            AbilitaControlliWhiteList();

            if (
                !App
                    .GB
                    .progressivoTrasbordo
                    .Equals(
                        "")) //se è una modifica prelevo i dati altrimenti assegno i campi con la last port of entry
                CaricaTrasbordo();
            else
            {
                // A new declaration has no stored record yet, so there is nothing to delete.
                btnElimina.Visibility = Visibility.Hidden;

                // For a new record the editable ship-type combo is shown and the read-only label
                // hidden; the record-loading methods swap these two.
                tipoNave.Visibility = Visibility.Visible;
                tipoNaveMod.Visibility = Visibility.Collapsed;

                // The last return port is set first, so that popolaCampi below can still overwrite
                // it with a form saved earlier.
                impostaUltimoPortoRientro();

                // In pregresso mode the date and time are left for the user; otherwise they
                // default to the App.GB GPS local date, hour and minute.
                if (!App.GB.pregressoViaggioAbilitato)
                {
                    dataTrasbordo.SelectedDate =
                        App.GB.gpsLocalData;
                    tbOra.Text =
                        App.GB.gpsLocalTimeOra;
                    tbMinuti.Text =
                        App
                            .GB
                            .gpsLocalTimeMinuti;
                }

                // Back from the port search or the vessel screen, the form saved before leaving is
                // restored, with the port picked in the search.
                if (App.GB.isTrasbordoModificato)
                    popolaCampi();
            }
        }

        /// <summary>
        /// An existing record with no species rows counts as incomplete, and the user is asked
        /// whether to delete it. Answering No leaves the page open, and nothing is changed.
        /// </summary>
        private void Indietro()
        {
            if (!App.GB.progressivoTrasbordo.Equals("") && new DL_MV2JTSPE()
                .selectSpecieTrasbordo(App.GB.progressivoTrasbordo).Tables[0].Rows.Count == 0)
            {
                MessageBoxResult result = MessageBoxEx.Show(
                    "Dichiarazione di trasbordo non completa (inserire le specie trasbordate). Vuoi eliminare definitivamente la dichiarazione?",
                    "Conferma", MessageBoxButton.YesNo,
                    MessageBoxImage.Question, TextAlignment.Center);

                if (result == MessageBoxResult.Yes)
                {
                    // After deleting, both flags are cleared so that a later visit does not
                    // restore this form; the target screen depends on App.GB.tonnoRosso being "1".
                    new DL_MV2JTRA().deleteTrasbordo(App.GB.progressivoTrasbordo);

                    App.GB.isTrasbordoModificato = false;
                    App.GB.isPortoTrasbordoModificato = false;

                    if (App.GB.tonnoRosso.Equals("1"))
                        (ViewState.getInstance()).getViewState_STATIC(elneTo.Resources.path.DICHIARAZIONITONNOROSSO,
                            "GDB", "vs=", App.GB.pagina);
                    else
                        (ViewState.getInstance()).getViewState_STATIC(elneTo.Resources.path.DICHIARAZIONI, "GDB",
                            "vs=", App.GB.pagina);
                }
            }
            else
            {
                // A new record, or one that already has species, is left in place; the flags are
                // cleared and the same tonnoRosso-based navigation follows.
                App.GB.isTrasbordoModificato = false;
                App.GB.isPortoTrasbordoModificato = false;

                if (App.GB.tonnoRosso.Equals("1"))
                    (ViewState.getInstance()).getViewState_STATIC(elneTo.Resources.path.DICHIARAZIONITONNOROSSO,
                        "GDB", "vs=", App.GB.pagina);
                else
                    (ViewState.getInstance()).getViewState_STATIC(elneTo.Resources.path.DICHIARAZIONI, "GDB", "vs=",
                        App.GB.pagina);
            }
        }

        /// <summary>
        /// If validation fails, nothing is copied and the page stays. Otherwise the form goes into
        /// App.GB, and combo index 0 opens INFONAVERICTRASBORDO while any other index opens
        /// INFONAVECEDTRASBORDO.
        /// </summary>
        private async void Conferma()
        {
            if (await controllaCampiConferma())
            {
                // Must run before navigating, because the next screen and the return path through
                // popolaCampi read these App.GB fields.
                popolaVariabiliGlobaliTrasbordo();

                if (cbTipoNaveTrasbordo.SelectedIndex == 0)
                {
                    (ViewState.getInstance()).getViewState_STATIC(elneTo.Resources.path.INFONAVERICTRASBORDO, "GDB",
                        "vs=", App.GB.pagina);
                }
                else
                {
                    (ViewState.getInstance()).getViewState_STATIC(elneTo.Resources.path.INFONAVECEDTRASBORDO, "GDB",
                        "vs=", App.GB.pagina);
                }
            }
        }

        /// <summary>
        /// Both flags are set before any check, so they stay true even when the search is refused.
        /// On return, setLuogoTrasbordo then takes the port from App.GB.nomePorto and codicePorto
        /// instead of the saved form.
        /// </summary>
        private void cercaPorto(object sender, RoutedEventArgs e)
        {
            App.GB.isTrasbordoModificato = true;
            App.GB.isPortoTrasbordoModificato = true;

            // The whole form is saved first, so that Loaded can restore it after the port search
            // screen.
            popolaVariabiliGlobaliTrasbordo();

            if (nomePortoTrasbordo.Text.Equals(""))
                MessageBoxEx.Show("Inserire il nome del porto.", "Errore",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            else
            {
                if (controlloDatiCerca())
                {
                    // The typed text and the Italian/foreign port type go to the search screen
                    // through App.GB.
                    App.GB.portoInserito = nomePortoTrasbordo.Text;
                    App.GB.portoItalianoEstero = cbTipoPortoTrasbordo.Text;

                    (ViewState.getInstance()).getViewState_STATIC(elneTo.Resources.path.PORTO, "GDB", "vs=",
                        App.GB.pagina);
                }
            }
        }

        /// <summary>
        /// The port list is queried before the length check. The check uses the trimmed text: " a "
        /// trims to "a", which is 1 character and is refused. A result with no tables passes; only
        /// an empty first table is refused.
        /// </summary>
        private bool controlloDatiCerca()
        {
            DataSet portoInserito = Utility.listaPorti(
                nomePortoTrasbordo.Text);

            if (!Utility_di_validazione.LunghezzaTestoMin(nomePortoTrasbordo.Text.Trim(), 2))
            {
                MessageBoxEx.Show(
                    "Prima di effettuare la ricerca del porto è necessario inserire almeno due caratteri.", "Errore",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }
            else
            {
                if (portoInserito.Tables.Count != 0)
                {
                    if (portoInserito.Tables[0].Rows.Count == 0)
                    {
                        MessageBoxEx.Show("Non è stato trovato nessun porto. Riprovare la ricerca.", "Errore",
                            MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Restores the form saved by popolaVariabiliGlobaliTrasbordo. oraTrasbordo must contain a
        /// colon: "07:30" splits into "07" and "30". If an unsent transshipment exists (see
        /// verificaTrasbordoNonInviato), its stored values then replace the restored ones.
        /// </summary>
        private void popolaCampi()
        {
            dataTrasbordo.Text = App.GB.dataTrasbordo;
            tbOra.Text = App.GB.oraTrasbordo.Split(':')[0];
            tbMinuti.Text = App.GB.oraTrasbordo.Split(':')[1];
            // The place is always set to "Porto" here; which port fields are used depends only on
            // isPortoTrasbordoModificato.
            setLuogoTrasbordo(App.GB.luogoTrasbordo);

            cbTipoNaveTrasbordo.Text = App.GB.cbTipoNaveTrasbordo;

            // check se ci sono dei trasbordi non inviati (nel caso imposto la pagina con quei campi)
            if (verificaTrasbordoNonInviato())
                impostaTrasbordoNonInviato();
        }

        /// <summary>
        /// Copies every form field into App.GB. The time is stored as hour + ":" + minute without
        /// padding, so 9 and 5 become "9:5".
        /// </summary>
        private void popolaVariabiliGlobaliTrasbordo()
        {
            App.GB.dataTrasbordo = dataTrasbordo.Text;
            App.GB.oraTrasbordo = tbOra.Text + ":" + tbMinuti.Text;
            App.GB.luogoTrasbordo = cbLuogoTrasbordo.Text;

            App.GB.cbTipoNaveTrasbordo = cbTipoNaveTrasbordo.Text;

            // Reset on every copy. It becomes true, and the GPS flag is cleared, only when the GPS
            // flag was set, the place is "Mare", and either stored coordinate string differs from
            // the current GPS one.
            App.GB.flagPosizioneTrasbordo = false;
            if (App.GB.flagPosizioneGPSTrasbordo && App.GB.luogoTrasbordo.Equals("Mare"))
            {
                if (!App.GB.latitudineGradiMinSec.Equals(App.GB.latitudineTrasbordo) ||
                    !App.GB.longitudineGradiMinSec.Equals(App.GB.longitudineTrasbordo))
                {
                    App.GB.flagPosizioneTrasbordo = true;
                    App.GB.flagPosizioneGPSTrasbordo = false;
                }
            }

            App.GB.cbTipoPortoTrasbordo = cbTipoPortoTrasbordo.Text;
            App.GB.portoTrasbordo = nomePortoTrasbordo.Text;
            App.GB.codicePortoTrasbordo = codicePortoTrasbordo.Text;
        }

        /// <summary>
        /// Only popolaCampi calls this, to decide whether impostaTrasbordoNonInviato overrides the
        /// restored form; the query is scoped by App.GB.tonnoRosso.
        /// </summary>
        private bool verificaTrasbordoNonInviato()
        {
            DL_MV2JTRA modelloDATI_Trasbordo = new DL_MV2JTRA();

            return
                modelloDATI_Trasbordo.esisteTrasbordoNonInviato(
                    App
                        .GB
                        .tonnoRosso); // ritorna true o false se ci sono dati di trasbordo non inviati e non cancellati
        }

        /// <summary>
        /// Loads the first unsent transshipment row for App.GB.tonnoRosso. It overwrites
        /// App.GB.progressivoTrasbordo, so Indietro and the delete button then act on that record.
        /// </summary>
        private void impostaTrasbordoNonInviato()
        {
            DL_MV2JTRA modelloDATI_Trasbordo = new DL_MV2JTRA();

            DataSet dsTrasbordoInviato = modelloDATI_Trasbordo.selectTrasbordoNonInviato(
                App.GB.tonnoRosso);

            if (dsTrasbordoInviato.Tables.Count != 0)
            {
                if (dsTrasbordoInviato.Tables[0].Rows.Count != 0) // nel caso ci siano righe le assegno a delle variabili in APP
                {
                    App.GB.progressivoTrasbordo = dsTrasbordoInviato.Tables[0].Rows[0]["PROGR"].ToString();
                    codicePortoTrasbordo.Text = dsTrasbordoInviato.Tables[0].Rows[0]["PO"].ToString();
                    cbLuogoTrasbordo.Text = "Porto";
                    stackPannelPorto.Visibility = Visibility.Visible;
                    codicePortoTrasbordo.Text = dsTrasbordoInviato.Tables[0].Rows[0]["PO"].ToString();
                    nomePortoTrasbordo.Text = Utility.GetPorto(codicePortoTrasbordo.Text);
                    cbTipoPortoTrasbordo.Text = App.GB.portoItalianoEstero;

                    // If App.GB.ir equals the RF cell, the vessel is "Cedente"; any other value,
                    // including a DBNull cell, gives "Ricevente".
                    cbTipoNaveTrasbordo.Text = App.GB.ir.Equals(dsTrasbordoInviato.Tables[0].Rows[0]["RF"])
                        ? "Cedente"
                        : "Ricevente";
                    lbTipoNaveMod.Content = App.GB.ir.Equals(dsTrasbordoInviato.Tables[0].Rows[0]["RF"])
                        ? "Cedente"
                        : "Ricevente";

                    // A "Cedente" vessel fills the Ric fields from TC, IRT, TT and CODICE_IMO. A
                    // "Ricevente" vessel fills the Ced fields from FC, RF and TF.
                    if (cbTipoNaveTrasbordo.Text.Equals("Cedente"))
                    {
                        App.GB.codicePaeseRicTrasbordo = dsTrasbordoInviato.Tables[0].Rows[0]["TC"].ToString();
                        App.GB.IdUERicTrasbordo = dsTrasbordoInviato.Tables[0].Rows[0]["IRT"].ToString();
                        App.GB.IdRadioRicTrasbordo = dsTrasbordoInviato.Tables[0].Rows[0]["TT"].ToString();
                        App.GB.IdIMORicTrasbordo = dsTrasbordoInviato.Tables[0].Rows[0]["CODICE_IMO"].ToString();
                    }
                    else if (cbTipoNaveTrasbordo.Text.Equals("Ricevente"))
                    {
                        App.GB.codicePaeseCedTrasbordo = dsTrasbordoInviato.Tables[0].Rows[0]["FC"].ToString();
                        App.GB.IdUECedTrasbordo = dsTrasbordoInviato.Tables[0].Rows[0]["RF"].ToString();
                        App.GB.IdRadioCedTrasbordo = dsTrasbordoInviato.Tables[0].Rows[0]["TF"].ToString();
                    }

                    // For a stored record the role is shown read-only, in lbTipoNaveMod.
                    tipoNave.Visibility = Visibility.Collapsed;
                    tipoNaveMod.Visibility = Visibility.Visible;


                    // DA_TI must hold a DateTime; a DBNull cell makes the cast throw. The "HH" and
                    // "mm" formats give two-digit 24-hour parts, so 14:05 becomes "14" and "05".
                    DateTime dataORaTrasbordo = (DateTime) dsTrasbordoInviato.Tables[0].Rows[0]["DA_TI"];
                    dataTrasbordo.SelectedDate = dataORaTrasbordo.Date;
                    tbOra.Text =
                        dataORaTrasbordo.ToString("HH",
                            new CultureInfo("it-IT"));
                    tbMinuti.Text =
                        dataORaTrasbordo.ToString("mm",
                            new CultureInfo("it-IT"));
                }
            }
        }

        /// <summary>
        /// Reads the record named by App.GB.progressivoTrasbordo and maps the columns the same way.
        /// In both role branches, CODICE_IMO goes into the Ric or the Ced IMO field.
        /// </summary>
        private void CaricaTrasbordo()
        {
            DL_MV2JTRA modelloDATI_Trasbordo = new DL_MV2JTRA();

            DataSet dsTrasbordoInviato = modelloDATI_Trasbordo.selectTrasbordoModifica(
                App.GB.progressivoTrasbordo);

            if (dsTrasbordoInviato.Tables.Count != 0)
            {
                if (dsTrasbordoInviato.Tables[0].Rows.Count != 0) // nel caso ci siano righe le assegno a delle variabili in APP
                {
                    App.GB.progressivoTrasbordo = dsTrasbordoInviato.Tables[0].Rows[0]["PROGR"].ToString();
                    codicePortoTrasbordo.Text = dsTrasbordoInviato.Tables[0].Rows[0]["PO"].ToString();
                    cbLuogoTrasbordo.Text = "Porto";
                    stackPannelPorto.Visibility = Visibility.Visible;
                    codicePortoTrasbordo.Text = dsTrasbordoInviato.Tables[0].Rows[0]["PO"].ToString();
                    nomePortoTrasbordo.Text = Utility.GetPorto(codicePortoTrasbordo.Text);
                    cbTipoPortoTrasbordo.Text = App.GB.portoItalianoEstero;

                    // If App.GB.ir equals the RF cell, the vessel is "Cedente"; otherwise it is
                    // "Ricevente", and the read-only label repeats the same choice.
                    cbTipoNaveTrasbordo.Text = App.GB.ir.Equals(dsTrasbordoInviato.Tables[0].Rows[0]["RF"])
                        ? "Cedente"
                        : "Ricevente";
                    lbTipoNaveMod.Content = App.GB.ir.Equals(dsTrasbordoInviato.Tables[0].Rows[0]["RF"])
                        ? "Cedente"
                        : "Ricevente";

                    if (cbTipoNaveTrasbordo.Text.Equals("Cedente"))
                    {
                        App.GB.codicePaeseRicTrasbordo = dsTrasbordoInviato.Tables[0].Rows[0]["TC"].ToString();
                        App.GB.IdUERicTrasbordo = dsTrasbordoInviato.Tables[0].Rows[0]["IRT"].ToString();
                        App.GB.IdRadioRicTrasbordo = dsTrasbordoInviato.Tables[0].Rows[0]["TT"].ToString();
                        App.GB.IdIMORicTrasbordo = dsTrasbordoInviato.Tables[0].Rows[0]["CODICE_IMO"].ToString();
                    }
                    else if (cbTipoNaveTrasbordo.Text.Equals("Ricevente"))
                    {
                        App.GB.codicePaeseCedTrasbordo = dsTrasbordoInviato.Tables[0].Rows[0]["FC"].ToString();
                        App.GB.IdUECedTrasbordo = dsTrasbordoInviato.Tables[0].Rows[0]["RF"].ToString();
                        App.GB.IdRadioCedTrasbordo = dsTrasbordoInviato.Tables[0].Rows[0]["TF"].ToString();
                        App.GB.IdIMOCedTrasbordo = dsTrasbordoInviato.Tables[0].Rows[0]["CODICE_IMO"].ToString();
                    }

                    tipoNave.Visibility = Visibility.Collapsed;
                    tipoNaveMod.Visibility = Visibility.Visible;


                    // The date, hour and minute shown come from DA_TI. With a DBNull cell the cast
                    // throws before any of these fields is set.
                    DateTime dataORaTrasbordo = (DateTime) dsTrasbordoInviato.Tables[0].Rows[0]["DA_TI"];
                    dataTrasbordo.SelectedDate = dataORaTrasbordo.Date;
                    tbOra.Text =
                        dataORaTrasbordo.ToString("HH",
                            new CultureInfo("it-IT"));
                    tbMinuti.Text =
                        dataORaTrasbordo.ToString("mm",
                            new CultureInfo("it-IT"));
                }
            }
        }

        /// <summary>
        /// Prefills the port from the last return record. Both branches select place index 0 and
        /// show the port panel. When no code is found, the port type defaults to "Porto italiano"
        /// and the name stays blank.
        /// </summary>
        private void impostaUltimoPortoRientro()
        {
            DL_MV2J_RTP modelloDATI_Rientro = new DL_MV2J_RTP();

            // assegno il codice del porto
            codicePortoTrasbordo.Text = modelloDATI_Rientro.selectCodiceUltimoPorto();

            if (!Utility_di_validazione.isEmpty(codicePortoTrasbordo.Text))
            {
                cbLuogoTrasbordo.SelectedIndex = 0;
                stackPannelPorto.Visibility = Visibility.Visible;
                nomePortoTrasbordo.Text = Utility.GetPorto(codicePortoTrasbordo.Text);
                cbTipoPortoTrasbordo.Text = App.GB.portoItalianoEstero;
            }
            else
            {
                cbLuogoTrasbordo.SelectedIndex = 0;
                cbTipoPortoTrasbordo.Text = "Porto italiano";
                stackPannelPorto.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Fills the port from the unsent transshipment of the given cfComandante. When no code
        /// comes back, the place and port fields are left as they were.
        /// </summary>
        private void impostaUltimoPortoTrasbordo(string cfComandante)
        {
            DL_MV2JTRA modelloDATI_Trasbordo = new DL_MV2JTRA();

            // assegno il codice del porto
            codicePortoTrasbordo.Text =
                modelloDATI_Trasbordo.selectCodiPortoTrasbordoNonInviato(cfComandante);

            if (!Utility_di_validazione.isEmpty(codicePortoTrasbordo.Text))
            {
                cbLuogoTrasbordo.Text = "Porto";
                stackPannelPorto.Visibility = Visibility.Visible;
                nomePortoTrasbordo.Text = Utility.GetPorto(codicePortoTrasbordo.Text);
                cbTipoPortoTrasbordo.Text = App.GB.portoItalianoEstero;
            }
        }

        /// <summary>
        /// Ignores its argument; the port comes either from the search screen's
        /// App.GB.nomePorto/codicePorto or from the fields saved in App.GB, depending on
        /// isPortoTrasbordoModificato.
        /// </summary>
        private void setLuogoTrasbordo(string luogoTrasbordo)
        {
            cbLuogoTrasbordo.Text = "Porto";
            stackPannelPorto.Visibility = Visibility.Visible;

            if (App.GB.isPortoTrasbordoModificato)
            {
                cbTipoPortoTrasbordo.Text = App.GB.portoItalianoEstero;
                nomePortoTrasbordo.Text = App.GB.nomePorto;
                codicePortoTrasbordo.Text = App.GB.codicePorto;
            }
            else
            {
                cbTipoPortoTrasbordo.Text = App.GB.cbTipoPortoTrasbordo;
                nomePortoTrasbordo.Text = App.GB.portoTrasbordo;
                codicePortoTrasbordo.Text = App.GB.codicePortoTrasbordo;
            }
        }

        /// <summary>
        /// An empty hour or minute fails without a message. The port and ship-type checks both run,
        /// so both messages can appear. Date checks run only if both pass, in this order: format,
        /// after departure, after return, then pregresso or the 24-hour window.
        /// </summary>
        private async Task<bool> controllaCampiConferma()
        {
            bool check = true;

            // controlli obbligatorietà campi

            if (string.IsNullOrEmpty(tbOra.Text) || string.IsNullOrEmpty(tbMinuti.Text))
                return false;

            // A port is checked only when the place is "Porto"; the name must match a port of the
            // selected Italian or foreign type.
            if (cbLuogoTrasbordo.Text.Equals("Porto"))
            {
                bool portoEsiste = Utility.CercaPortoSelezionato(nomePortoTrasbordo.Text,
                    cbTipoPortoTrasbordo
                        .Text);

                if (!portoEsiste)
                {
                    MessageBoxEx.Show(
                        "Attenzione il porto inserito non esiste oppure non è un " +
                        cbTipoPortoTrasbordo.Text.ToLower(), "Errore", MessageBoxButton.OK,
                        MessageBoxImage.Exclamation, TextAlignment.Center);
                    check = false;
                }
            }

            if (Utility_di_validazione.isEmpty(cbTipoNaveTrasbordo.Text))
            {
                MessageBoxEx.Show(
                    "Attenzione tipo nave è un campo obbligatorio.", "Errore",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation,
                    TextAlignment.Center);
                check = false;
            }

            // Equivalent to check == true; reaching the end with check false returns false.
            if (check.CompareTo(true) == 0)
            {
                // Builds "dd/MM/yyyy" plus the unpadded hour and minute, e.g. "9" and "5" give a
                // time part of "9:5"; SelectedDate must be set here.
                string dateTransire = dataTrasbordo.SelectedDate.Value
                                          .ToString("dd/MM/yyyy", new CultureInfo("it-IT")) + " " +
                                      tbOra.Text + ":" + tbMinuti.Text;

                // A non-empty result is an error text, which is shown as it is.
                string verificaDatOra =
                    Utility_di_validazione.checkCorrettezzaDataOra(dateTransire,
                        tbOra.Text + ":" + tbMinuti.Text);
                if (!Utility_di_validazione.isEmpty(verificaDatOra))
                {
                    MessageBoxEx.Show(verificaDatOra, "Errore",
                        MessageBoxButton.OK, MessageBoxImage.Exclamation,
                        TextAlignment.Center);
                    return false;
                }

                string id_viaggio = Utility.getIdTrip();
                // Rejects a time earlier than the departure already saved for the current trip,
                // and quotes that trip's latest departure.
                if (Utility.isDataMinore("", dateTransire,
                    App.GB.tabellaPartenza, id_viaggio))
                {
                    MessageBoxEx.Show(
                        "Inserire una data successiva alla Partenza già compilata: " +
                        Utility.selectDataMax("",
                            App.GB.tabellaPartenza, id_viaggio).ToString(),
                        "Errore",
                        MessageBoxButton.OK, MessageBoxImage.Exclamation,
                        TextAlignment.Center);
                    return false;
                }

                // Here the condition is negated: the time must be later than the saved return;
                // otherwise the latest return is quoted.
                if (!Utility.isDataMaggiore("", dateTransire,
                    App.GB.tabellaRientro, id_viaggio))
                {
                    MessageBoxEx.Show(
                        "Inserire una data successiva al Rientro già compilato: " +
                        Utility.selectDataMax("",
                            App.GB.tabellaRientro, id_viaggio).ToString(), "Errore",
                        MessageBoxButton.OK, MessageBoxImage.Exclamation,
                        TextAlignment.Center);
                    return false;
                }

                // In pregresso mode the async check decides, with "RTP" and true; a false result
                // rejects without any message from this method.
                if (App.GB.pregressoViaggioAbilitato)
                {
                    if (!await Utility.isDataInPregresso(dateTransire, "RTP", true))
                            return false;
                }
                else
                {
                    // A non-empty result means the time is more than 24 hours from the system
                    // clock. The prompt is skipped when App.GB.correzione is set, and answering
                    // Yes accepts the time.
                    if (!Utility_di_validazione
                        .isMaggioreMinore24hDataOraOdierna(dateTransire).Equals("") &&
                        !App.GB.correzione)
                    {
                        if (MessageBoxEx.Show(
                            "La data impostata ha un valore che differisce di più di 24 ore da quella di sistema, continuare?",
                            "Verifica dati di Partenza",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Exclamation,
                            TextAlignment.Center) ==
                            MessageBoxResult.No)
                            return false;
                    }
                }

                return true;
            }

            return check;
        }

        /// <summary>
        /// Deletes only after a Yes, then rebuilds the page as a fresh form.
        /// </summary>
        private void btnElimina_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBoxEx.Show(
                "Si desidera eliminare definitivamente il trasbordo?", "Conferma eliminazione",
                MessageBoxButton.YesNo, MessageBoxImage.Question, TextAlignment.Center);

            if (result == MessageBoxResult.Yes)
            {
                DL_MV2JTRA modelloDATI_Trasbordo = new DL_MV2JTRA();

                modelloDATI_Trasbordo.deleteTrasbordo(App.GB.progressivoTrasbordo);

                resetTrasbordo(sender, e);
            }
        }

        /// <summary>
        /// Clears the ship-type and port fields and the shared transshipment variables, then
        /// re-initialises the component and reruns Loaded. Which Loaded branch then runs depends on
        /// the App.GB.progressivoTrasbordo value that resetVariabiliGlobaliTrasbordo leaves behind.
        /// </summary>
        private void resetTrasbordo(object sender, RoutedEventArgs e)
        {
            cbTipoNaveTrasbordo.IsHitTestVisible = true;
            cbTipoNaveTrasbordo.Focusable = true;
            cbTipoNaveTrasbordo.SelectedValue = "";

            tipoNave.Visibility = Visibility.Visible;
            tipoNaveMod.Visibility = Visibility.Hidden;
            tipoNaveMod.Visibility = Visibility.Collapsed;

            nomePortoTrasbordo.Text = "";
            codicePortoTrasbordo.Text = "";

            Utility.resetVariabiliGlobaliTrasbordo();

            InitializeComponent();
            App.GB.BackViewState = App.GB.ViewState;
            UserControl_Loaded(sender, e);
        }

        /// <summary>
        /// Accepts a keystroke only if the current text with the typed characters appended reads as
        /// 0 to 23: "1" then "9" gives 19 and is accepted, "2" then "5" gives 25 and is blocked.
        /// </summary>
        private void tbOra_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isNotNumeric = false;
            // A match means the typed text holds at least one non-digit. So isNotNumeric true leads to
            // rejection, and only all-digit input reaches the range check.
            Regex vNumere = new Regex("[^0-9]+");
            isNotNumeric = vNumere.IsMatch(e.Text);

            if (!isNotNumeric)
            {
                // The range is checked on the text with the new input at the end, whatever the
                // caret position.
                if (Convert.ToInt32(tbOra.Text + e.Text) > -1 &&
                    Convert.ToInt32(tbOra.Text + e.Text) < 24)
                {
                    e.Handled = false;
                    return;
                }
            }

            // Setting Handled stops the characters from reaching the box.
            e.Handled = true;
        }

        /// <summary>
        /// Same rule as the hour box with a limit of 59: "5" then "9" gives 59 and is accepted, "6"
        /// then "0" gives 60 and is blocked.
        /// </summary>
        private void tbMinuti_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isNotNumeric = false;
            Regex vNumere = new Regex("[^0-9]+");
            isNotNumeric = vNumere.IsMatch(e.Text);

            if (!isNotNumeric)
            {
                if (Convert.ToInt32(tbMinuti.Text + e.Text) > -1 &&
                    Convert.ToInt32(tbMinuti.Text + e.Text) < 60)
                {
                    e.Handled = false;
                    return;
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Turns the main view's Continua button off first and back on only when every check
        /// passes; the callers shown ignore the return value.
        /// </summary>
        private bool AbilitaConferma()
        {
            (App.GB.pagina as MainView).cmdContinua.IsEnabled = false;

            if (tbOra.Text == "") //1
                return false;
            if (tbMinuti.Text == "") //2
                return false;
            if (dataTrasbordo.Text == "") //3
                return false;
            // An index of -1 means no ship type is selected.
            if (cbTipoNaveTrasbordo.SelectedIndex == -1) //4    
                return false;
            if (dataTrasbordo.Text.Length == 0) //5
                return false;

            (App.GB.pagina as MainView).cmdContinua.IsEnabled = true;
            return true;
        }

        /// <summary>
        /// Each of these handlers only re-evaluates whether Continua should be enabled.
        /// </summary>
        private void nomePortoTrasbordo_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void dataTrasbordo_CalendarClosed(object sender, RoutedEventArgs e)
        {
            AbilitaConferma();
        }

        private void tbOra_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void tbMinuti_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void cbTipoNaveTrasbordo_DropDownClosed(object sender, EventArgs e)
        {
            AbilitaConferma();
        }
    }
}
