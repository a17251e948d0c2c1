/*
 * A form for recording when, where and why an item was lost, either as a new record or as an edit
 * of an existing one. The constructor subscribes MessageHandler to the host page's button
 * messages. On load the fields are filled from the stored row when App.GB.progrAttrezzoPerdita
 * finds one, and otherwise from shared coordinates and GPS time. While the user types, each field
 * accepts only digits within its range, and the AbilitaConferma overloads enable the host's
 * Continua button only when every time and coordinate field has text. On Continua, controlloDatiOk
 * validates the input; Conferma then inserts or updates through fgls, depending on
 * App.GB.attrezzoPerditaInserito, and navigates back to the list.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using elneTo.Resources;
using elneTo.core;
using System.Data;
using Microsoft.Win32.TaskScheduler;
using System.Windows.Threading;
using System.Media;
using elneTo.dataLayer.businessLayer;
using elneTo.dataLayer;
using elneTo.businessLayer;
using elneTo.Views;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlPerditaAttrezzo.xaml
    /// </summary>
    public partial class UserControlPerditaAttrezzo : UserControl
    {
        /// <summary>
        /// Data object used both to read the row being edited (selectByProgrGea) and to insert or
        /// update the record in Conferma.
        /// </summary>
        private DL_MV2JFGLS fgls = new DL_MV2JFGLS();
        
        /// <summary>
        /// Date and time text in the form "dd/MM/yyyy HH:mm", built by controlloDatiOk and then
        /// read by Conferma, so validation must run before any save.
        /// </summary>
        private string datetime = "";
        /// <summary>
        /// Packed coordinate text: two digits for degrees, two for minutes, two for seconds, then
        /// the hemisphere letter; for example "453015N" means 45°30'15" N.
        /// </summary>
        private string latitudine = "";
        /// <summary>
        /// Same packing as latitudine but with three digits for degrees; for example "0123005E"
        /// means 012°30'05" E.
        /// </summary>
        private string longitudine = "";
        /// <summary>
        /// Reason code read from the stored row; cbMotivoPerdita_Loaded preselects it when it is
        /// non-empty.
        /// </summary>
        private string motivoPerdita = "";
        /// <summary>
        /// 1 for a partial loss and 0 for a full one; only the insert path passes it to the data
        /// layer.
        /// </summary>
        private int parziale = 0;
        /// <summary>
        /// Together with flag, records whether the user focused a coordinate field; nothing in this
        /// class sets either back to its start value, and flag is saved with the record.
        /// </summary>
        private Boolean latLongModificato = false;
        private string flag = "0";

        public UserControlPerditaAttrezzo()
        {
            InitializeComponent();

            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;

            Webpart.SetupPagina(true, false, false, true, false, true, "", "Dichiarazione di Perdita degli Attrezzi", "", "");

            lNomeAttrezzo.Content = App.GB.nomeAttrezzoPerdita;

            // When editing a stored record, the partial checkbox is locked to the saved value,
            // because Conferma reads it only for new inserts and the update call takes no partial
            // argument.
            if (App.GB.attrezzoPerditaInserito)
            {
                attrezzoParz.IsEnabled = false;
                if (App.GB.attrezzoParz.Equals("1"))
                    attrezzoParz.IsChecked = true;
                else
                    attrezzoParz.IsChecked = false;
            }
        }

        /// <summary>
        /// metodo per gestire le azioni dei bottoni indietro e avanti
        /// </summary>
        /// <param name="message"></param>
        public void MessageHandler(string message)
        {
            // The host page sends its button actions as strings; "Aux" is accepted but does
            // nothing here.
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
            }
            else if (message == "Unload")
            {
                // On "Unload" the handler is removed from the parent page's control, but only if a
                // parent page is set.
                if (App.GB.paginaPadre != null)
                    ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }


        /// <summary>
        /// metodo chiamato al caricamento dello User Control
        /// inserisce la data e l'ora attuale come default
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            lblGMT.Content = App.GB.GMT_DEP;

            // An empty DataSet has no tables, so when no key is set the check below falls through
            // to the new-record branch.
            DataSet ds = new DataSet();

            // An empty progressive key means a new declaration, so no lookup is made.
            if(!App.GB.progrAttrezzoPerdita.Equals(""))
                ds = fgls.selectByProgrGea(App.GB.progrAttrezzoPerdita);

            // A matching row switches the form into edit mode; setting attrezzoPerditaInserito
            // here is what later makes Conferma update instead of insert.
            if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
            {
                App.GB.attrezzoPerditaInserito = true;

                DateTime da_ti = (DateTime)ds.Tables[0].Rows[0]["DA_TI"];

                tbOra.Text = da_ti.ToString("HH");
                tbMinuti.Text = da_ti.ToString("mm");
                datePicker1.SelectedDate = da_ti;
                latitudine = ds.Tables[0].Rows[0]["LT"].ToString();
                longitudine = ds.Tables[0].Rows[0]["LG"].ToString();
                motivoPerdita = ds.Tables[0].Rows[0]["MG"].ToString();

                // Label reads NOME, a dash, GE, then " Dim maglie(mm): " and ME; this replaces the
                // name set in the constructor.
                lNomeAttrezzo.Content = ds.Tables[0].Rows[0]["NOME"].ToString()+ "-" + ds.Tables[0].Rows[0]["GE"].ToString() + " Dim maglie(mm): " + ds.Tables[0].Rows[0]["ME"].ToString();

                // Splits the packed strings by position; "453015N" gives 45, 30, 15, N, and
                // "0123005E" gives 012, 30, 05, E. The strings must have at least 7 and 8
                // characters.
                caricaLatitudineLongitudine(latitudine.Substring(0, 2), latitudine.Substring(2, 2), latitudine.Substring(4, 2), latitudine.Substring(6, 1), longitudine.Substring(0, 3), longitudine.Substring(3, 2), longitudine.Substring(5, 2), longitudine.Substring(7, 1));
            }
            else
            {
                // Shared coordinates are used only if both formatted strings and all six degree,
                // minute and second parts are non-empty; otherwise the hemispheres default to N
                // and E.
                if (!App.GB.latitudineGradiMinSec.Equals("") && !App.GB.longitudineGradiMinSec.Equals("") && !App.GB.gradiLat.Equals("") && !App.GB.minutiLat.Equals("") && !App.GB.secondiLat.Equals("") && !App.GB.gradiLong.Equals("") && !App.GB.minutiLong.Equals("") && !App.GB.secondiLong.Equals(""))
                {
                    caricaLatitudineLongitudine(App.GB.gradiLat, App.GB.minutiLat, App.GB.secondiLat, App.GB.orientLat, App.GB.gradiLong, App.GB.minutiLong, App.GB.secondiLong, App.GB.orientLong);
                }
                else
                {
                    cbLat.Text = "N";
                    cbLong.Text = "E";
                }

                // When pregressoViaggioAbilitato is set, the date and time are left blank for the
                // user to enter. caricaLatitudineLongitudine also returns early in that mode, so
                // the coordinate fields stay blank too.
                if (!App.GB.pregressoViaggioAbilitato)
                {

                    // Hour and minute come from the GPS local time; the picker receives only its
                    // date part.
                    DateTime dt = App.GB.gpsLocalTime;

                    tbOra.Text = dt.ToString("HH");
                    tbMinuti.Text = dt.ToString("mm");
                    datePicker1.SelectedDate = dt.Date;
                }
            }

            // Re-evaluates the Continua button after the fields have been filled in code.
            AbilitaConferma();
        }

        /// <summary>
        /// metodo che abilita la conferma nel caso in cui tutti i campi contengano del testo
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AbilitaConferma(object sender, TextChangedEventArgs e)
        {
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;

            // Each check returns early with Continua left disabled; the button is re-enabled only
            // if all nine fields have text. The hemisphere combos and the reason are not checked
            // here.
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

            if (datePicker1.Text.Length == 0)
                return;

            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
        }

        /// <summary>
        /// Parameterless form of the same check, called directly from UserControl_Loaded; all three
        /// overloads must keep the same field list.
        /// </summary>
        private void AbilitaConferma()
        {
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;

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

            if (datePicker1.Text.Length == 0)
                return;

            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
        }

        /// <summary>
        /// Routed-event form of the same check, for events that do not carry TextChangedEventArgs.
        /// </summary>
        private void AbilitaConferma(object sender, RoutedEventArgs e)
        {
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;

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

            if (datePicker1.Text.Length == 0)
                return;

            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
        }

        /// <summary>
        /// metodo che segnala la modifica delle coordinate
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void event_GotFocus(object sender, RoutedEventArgs e)
        {
            // Only the first focus event changes state, so later focus events leave flag at "1".
            if (!latLongModificato)
            {
                latLongModificato = true;
                 flag = "1";
            }
        }

        /// <summary>
        /// metodo per caricare i comboBox Latitudine e Longitudine con i valori recuperati dal database 
        /// </summary>
        /// <param name="gLat"></param>
        /// <param name="mLat"></param>
        /// <param name="sLat"></param>
        /// <param name="pLat"></param>
        /// <param name="gLong"></param>
        /// <param name="mLong"></param>
        /// <param name="sLong"></param>
        /// <param name="pLong"></param>
        private void caricaLatitudineLongitudine(string gLat, string mLat, string sLat, string pLat, string gLong, string mLong, string sLong, string pLong)
        {
            // When pregressoViaggioAbilitato is set, no field is filled, whichever source the
            // values come from.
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
        /// metodo di conferma che si prende carico di salvare i dati sul database
        /// </summary>
        private async void Conferma()
        {

            // async void because MessageHandler calls it without awaiting; validation also builds
            // datetime, which the saves below use.
            if (await controlloDatiOk())
            {
                // Repacks the fields in the stored layout; 45, 30, 15 and N become "453015N". No
                // zero-padding is added, so the text must already have the right width.
                latitudine = tbGradiLat.Text + tbMinutiLat.Text + tbSecondiLat.Text + cbLat.Text;
                longitudine = tbGradiLong.Text + tbMinutiLong.Text + tbSecondiLong.Text + cbLong.Text;

                // The partial-loss choice is made only for new records; in edit mode parziale
                // keeps its previous value and is not used.
                if (!App.GB.attrezzoPerditaInserito)
                {
                    if (attrezzoParz.IsChecked == true)
                    {
                        parziale = 1;
                    }
                    else
                    {
                        parziale = 0;

                        // For a full loss the user must confirm; Cancel returns before anything is
                        // saved.
                        if (MessageBoxEx.Show("Non è stata selezionata la perdita parziale dell'attrezzo. Confermando l'attrezzo non sarà più disponibile per altre pescate.", "Conferma", MessageBoxButton.OKCancel, MessageBoxImage.Warning, TextAlignment.Center, "", "", "") == MessageBoxResult.Cancel)
                            return;
                    }
                }


                if (!App.GB.attrezzoPerditaInserito)
                {
                    // Insert path: the selected reason code and the packed coordinates are saved
                    // with the flag and partial values.
                    fgls.insert(App.GB.ir, App.GB.codicePescataPerdita, App.GB.codiceAttrezzoPerdita, datetime, "1", cbMotivoPerdita.SelectedValue.ToString(), latitudine, longitudine, flag,parziale);

                    // Only a full loss calls updateFlagPerdita with "1" on two data objects,
                    // passing the first three entries of caratteristicheAttrezzoPerduto, which
                    // must hold at least three items.
                    if (parziale == 0)
                    {
                        new DL_MV2JDGEA().updateFlagPerdita(App.GB.codiceAttrezzoPerdita, App.GB.cf, App.GB.ir, "1", App.GB.caratteristicheAttrezzoPerduto[0], App.GB.caratteristicheAttrezzoPerduto[1], App.GB.caratteristicheAttrezzoPerduto[2]);

                        new DL_MV2JFGEA().updateFlagPerdita(App.GB.codiceAttrezzoPerdita, App.GB.cf, App.GB.ir, "1", App.GB.caratteristicheAttrezzoPerduto[0], App.GB.caratteristicheAttrezzoPerduto[1], App.GB.caratteristicheAttrezzoPerduto[2],App.GB.codicePescataPerdita);
                    }
                }
                else
                {
                    // Edit mode is cleared before the update so the next form opened starts as an
                    // insert.
                    App.GB.attrezzoPerditaInserito = false;
                    fgls.update(App.GB.progrAttrezzoPerdita, App.GB.codiceAttrezzoPerdita, datetime, "1", cbMotivoPerdita.SelectedValue.ToString(), latitudine, longitudine, flag);
                }

                // Clears the key so the next form opened does not load this row again; then
                // returns to the list page.
                App.GB.progrAttrezzoPerdita = "";
                ViewState.getInstance().getViewState_STATIC(path.LISTAPERDITAATTREZZI, "GDB", "vs=", App.GB.pagina);
            }
        }

        /// <summary>
        /// metodo che riporta alla pagina precedente
        /// non salva nessun dato
        /// </summary>
        private void Indietro()
        {
            // Leaves without saving and resets edit mode so the next form opened starts as a new
            // record.
            App.GB.attrezzoPerditaInserito = false;
            ViewState.getInstance().getViewState_STATIC(path.LISTAPERDITAATTREZZI, "GDB", "vs=", App.GB.pagina);
        }

        /* ##################### METODI PER IL CONTROLLO DELL'INSERIMENTO DELLA DATA E DELL'ORA ####################### */

        private void cbMotivoPerdita_Loaded(object sender, RoutedEventArgs e)
        {
            // Loads the reason list; the combo shows DENOM and selects by CODE. If no table comes
            // back, an exception is thrown.
            DataSet ds = Utility.getElementFromDb("MV2J_MG_");

            if (ds.Tables.Count != 0)
            {
                cbMotivoPerdita.ItemsSource = ds.Tables[0].DefaultView;

                cbMotivoPerdita.DisplayMemberPath = ds.Tables[0].Columns["DENOM"].ToString();
                cbMotivoPerdita.SelectedValuePath = ds.Tables[0].Columns["CODE"].ToString();

                // Preselects the stored reason when editing; otherwise the first entry is
                // selected.
                if (!"".Equals(motivoPerdita))
                    cbMotivoPerdita.SelectedValue = motivoPerdita;
                else
                    cbMotivoPerdita.SelectedIndex = 0;
            }
            else
                throw new Exception("Errore durante il recupero dei dati relativi al motivo della perdita");

        }

        private async Task<bool> controlloDatiOk()
        {
            // The date is always formatted with the Italian culture, so the result does not depend
            // on system settings; for example, hour "07" and minute "05" add " 07:05".
            // SelectedDate must have a value here.
            datetime = datePicker1.SelectedDate.Value.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT")) + " " + tbOra.Text + ":" + tbMinuti.Text;

            // The coordinate check is computed first but reported last, after all the date checks
            // pass.
            String controlloCoordinate = Utility_di_validazione.verificaCoordinateAree(tbGradiLat, tbMinutiLat, tbSecondiLat, cbLat, tbGradiLong, tbMinutiLong, tbSecondiLong, cbLong);
            String controlloDataOra = Utility_di_validazione.checkCorrettezzaDataOra(datetime, tbOra.Text + ":" + tbMinuti.Text);

            if (!Utility_di_validazione.isEmpty(controlloDataOra))
            {
                MessageBoxEx.Show(controlloDataOra, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                return false;
            }

            String id_viaggio = Utility.getIdTrip();

            // As the messages show, a time that is earlier than the departure is rejected, and so
            // is one that is not earlier than the return; both bounds apply to the current trip
            // id.
            if (Utility.isDataMinore("", datetime, App.GB.tabellaPartenza, id_viaggio))
            {
                MessageBoxEx.Show("Inserire una data successiva alla Partenza già compilata: " + Utility.selectDataMax("", App.GB.tabellaPartenza, id_viaggio), "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                return false;
            }
            if (!Utility.isDataMinore("", datetime, App.GB.tabellaRientro, id_viaggio))
            {
                MessageBoxEx.Show("Inserire una data precedente al Rientro già compilato: " + Utility.selectDataMax("", App.GB.tabellaRientro, id_viaggio), "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                return false;
            }

            // In pregresso mode the time must pass isDataInPregresso. Otherwise a gap of more than
            // 24 hours from the system time only asks for confirmation, and that prompt is skipped
            // when correzione is set.
            if (App.GB.pregressoViaggioAbilitato)
            {
                if (await Utility.isDataInPregresso(datetime, "RTP",true) == false) return false;
            }
            else
            {
                if (!Utility_di_validazione.isMaggioreMinore24hDataOraOdierna(datetime).Equals("") && !App.GB.correzione)
                {
                    if (MessageBoxEx.Show("La data impostata ha un valore che differisce di più di 24 ore da quella di sistema, continuare?", "Verifica dati di Partenza", MessageBoxButton.YesNo, MessageBoxImage.Warning, TextAlignment.Center, "", "", "") == MessageBoxResult.No)
                        return false;
                }
            }

            if (!Utility_di_validazione.isEmpty(controlloCoordinate))
            {
                MessageBoxEx.Show(controlloCoordinate, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                return false;
            }
           
            return true;
        }

        /// <summary>
        /// metodo di controllo per l'ora passata tramite popup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbOra_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The regex matches any non-digit, so isTextAllowed is true when the input must be
            // blocked. Digits are accepted only if the current text with the new input appended
            // stays in 0..23: "2" then "3" gives 23 and is accepted, "2" then "5" gives 25 and is
            // blocked.
            Boolean isTextAllowed = false;
            Regex regex = new Regex("[^0-9]+");
            isTextAllowed = regex.IsMatch(e.Text);

            if (!isTextAllowed)
            {
                if (Convert.ToInt32(tbOra.Text+e.Text) > -1 && Convert.ToInt32(tbOra.Text + e.Text) < 24)
                {
                    e.Handled = false;
                    return;
                }
            }

            e.Handled = true;
        }


        /// <summary>
        /// metodo di controllo per i minuti passati tramite popup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbMinuti_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Same digit filter for minutes, limit 0..59: "5" then "9" gives 59 and is accepted,
            // "6" then "0" gives 60 and is blocked.
            Boolean isTextAllowed = false;
            Regex regex = new Regex("[^0-9]+");
            isTextAllowed = regex.IsMatch(e.Text);

            if (!isTextAllowed)
            {
                if (Convert.ToInt32(tbMinuti.Text + e.Text) > -1 && Convert.ToInt32(tbMinuti.Text + e.Text) < 60)
                {
                    e.Handled = false;
                    return;
                }
            }

            e.Handled = true;
        }

        /* ##################### METODI PER IL CONTROLLO DELL'INSERIMENTO DELLA LATITUDINE ####################### */
        /// <summary>
        /// metodo per fare il controllo sulla digitazione dei gradi della latitudine
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbGradiLat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Latitude degrees accept 0..90, so "9" then "1" gives 91 and is blocked.
            Boolean isTextAllowed = false;
            Regex regex = new Regex("[^0-9]+");
            isTextAllowed = regex.IsMatch(e.Text);

            if (!isTextAllowed)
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
        /// metodo per fare il controllo sulla digitazione dei minuti della latitudine
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbMinutiLat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Latitude minutes accept 0..59, using the same appended-value check.
            Boolean isTextAllowed = false;
            Regex regex = new Regex("[^0-9]+");
            isTextAllowed = regex.IsMatch(e.Text);

            if (!isTextAllowed)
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
        /// metodo per fare il controllo sulla digitazione dei secondi della latitudine
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbSecondiLat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Latitude seconds accept 0..60 (limit below 61), so "6" then "0" gives 60 and is
            // accepted.
            Boolean isTextAllowed = false;
            Regex regex = new Regex("[^0-9]+");
            isTextAllowed = regex.IsMatch(e.Text);

            if (!isTextAllowed)
            {
                if (Convert.ToInt32(tbSecondiLat.Text + e.Text) > -1 && Convert.ToInt32(tbSecondiLat.Text + e.Text) < 61)
                {
                    e.Handled = false;
                    return;
                }
            }

            e.Handled = true;
        }

        /* ##################### METODI PER IL CONTROLLO DELL'INSERIMENTO DELLA LONGITUDINE ####################### */
        /// <summary>
        /// metodo per fare il controllo sulla digitazione dei gradi della longitudine
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbGradiLong_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Longitude degrees accept 0..180, checked on the text with the new input appended;
            // "18" then "1" gives 181 and is blocked.
            Boolean isTextAllowed = false;
            Regex regex = new Regex("[^0-9]+");
            isTextAllowed = regex.IsMatch(e.Text);

            if (!isTextAllowed)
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
        /// metodo per fare il controllo sulla digitazione dei minuti della longitudine
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbMinutiLong_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Longitude minutes accept 0..59, using the same digit filter.
            Boolean isTextAllowed = false;
            Regex regex = new Regex("[^0-9]+");
            isTextAllowed = regex.IsMatch(e.Text);

            if (!isTextAllowed)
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
        /// metodo per fare il controllo sulla digitazione dei secondi della longitudine
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbSecondiLong_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Longitude seconds accept 0..60, matching the latitude seconds limit.
            Boolean isTextAllowed = false;
            Regex regex = new Regex("[^0-9]+");
            isTextAllowed = regex.IsMatch(e.Text);

            if (!isTextAllowed)
            {
                if (Convert.ToInt32(tbSecondiLong.Text + e.Text) > -1 && Convert.ToInt32(tbSecondiLong.Text + e.Text) < 61)
                {
                    e.Handled = false;
                    return;
                }
            }

            e.Handled = true;
        }

    }
}
