/*
 * Holds the form for adding or editing one species row of a departure declaration, driven by the
 * shared App.GB state and the host page's message bus. The constructor subscribes to the page's
 * "Continua"/"Indietro" messages, and UserControl_Loaded restores the fields from App.GB, loads
 * the FAO zones and the recent-species list. Every edit handler calls controlloDatiOk(false),
 * which enables the page's Continua button only when all checks pass. Conferma re-runs the checks
 * with messages on, then updates or inserts the row through Utility, clears the species and gear
 * globals, and navigates to the departure species list.
 */
namespace elneTo.components
{
    using elneTo.businessLayer;
    using elneTo.core;
    using elneTo.Resources;
    using elneTo.dataLayer;
    using elneTo.dataLayer.businessLayer;
    using System;
    using System.Data;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Logica di interazione per UserControlSpeciePartenza.xaml
    /// </summary>
    public partial class UserControlSpeciePartenza : UserControl
    {
        /// <summary>
        /// Recent species for this departure, bound to listBox1 in UserControl_Loaded.
        /// </summary>
        private DataSet ds;
        /// <summary>
        /// Data access used by Conferma to detect a duplicate species before inserting.
        /// </summary>
        private DL_MV2JDSPE dspe = new DL_MV2JDSPE();

        public UserControlSpeciePartenza()
        {
            this.InitializeComponent();
            // Remembers the view state current at construction; listBox1_SelectionChanged
            // navigates back to it after a pick.
            App.GB.BackViewState = App.GB.ViewState;
            // mi sottoscrivo al gestore dei messaggi della pagina
            ((elneTo.Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);

            // Only the exact string "1" selects the bluefin-tuna title; any other value, including
            // empty, gets the generic title.
            if (App.GB.tonnoRosso.Equals("1")) //isTonnoRosso
                elneTo.core.Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Partenza Tonno Rosso", "", "");
            else
                elneTo.core.Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Partenza", "", "");

            // The three mandatory fields start red; the TextChanged and LostFocus handlers switch
            // them to Navy once they hold text.
            tbPeso.BorderBrush = (System.Windows.Media.Brush)Brushes.Red;
            tbNomeSpecie.BorderBrush = (System.Windows.Media.Brush)Brushes.Red;
            tbAttrezzo.BorderBrush = (System.Windows.Media.Brush)Brushes.Red;
        }

        public void MessageHandler(String message)
        {
            // Dispatches the host page's button messages; "Aux" is accepted and ignored, and
            // unknown messages do nothing.
            if (message == "Continua")
            {
                this.Conferma();
            }
            else if (message == "Indietro")
            {
                this.Indietro();
            }
            else if (message == "Aux")
            {
                return;
            }
            else if (message == "Unload")
            {
                // mi sgancio dal gestore dei messaggi della pagina
                if (App.GB.paginaPadre != null) ((elneTo.Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
            }
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The FAO combo must be filled before SelectedValue is restored below, or the stored
            // code would match no item.
            DataSet ds1 = Utility.selectZoneFAO();

            popolaComboBoxFAO(this.cbZonaFAO, ds1);

            // These assignments fire the TextChanged handlers, which enable the search buttons;
            // the edit-mode block further down runs afterwards so its disabling wins.
            tbNomeSpecie.Text = App.GB.nomeSpecie;
            tbAttrezzo.Text = App.GB.nomeAttrezzo;
            tbPeso.Text = App.GB.pesoSpecie;

            // Index 1 is the undersized entry and index 0 the commercial-size one, matching the
            // text check in Conferma.
            if (App.GB.sottoTaglia)
                cbxSottoTaglia.SelectedIndex = 1;
            else
                cbxSottoTaglia.SelectedIndex = 0;

            numSpe.Text = App.GB.quantitaSpecie;

            //Controllo se sono arrivato dalla modifica di una specie per dare un valore alla Sotto taglia/Taglia Commerciale
            if (App.GB.isModificaPescata == false)
            {
                if (cbxSottoTaglia.SelectedIndex == -1)
                    cbxSottoTaglia.SelectedIndex = 0;
            }
            // FAO is restored before GSA because selecting FAO area 37 fires
            // cbZonaFAO_SelectionChanged, which loads the GSA items that the GSA SelectedValue has
            // to match.
            if (string.IsNullOrEmpty(App.GB.zonaFAOSpeciePartenza) == false)
                this.cbZonaFAO.SelectedValue = App.GB.zonaFAOSpeciePartenza;
            
            if (string.IsNullOrEmpty(App.GB.zonaGSASpeciePartenza) == false)
                this.cbZonaGSA.SelectedValue = App.GB.zonaGSASpeciePartenza;
            
            idTrip.Text = App.GB.IdTripSpeciePartenza;
            if (string.IsNullOrEmpty(idTrip.Text))
            {
                // With no stored trip id, the current one is cut to its first three dash-separated
                // parts plus a trailing dash, e.g. "AAA-BBB-CCC12345-12345-12345" becomes
                // "AAA-BBB-CCC12345-", leaving the last two groups for the user.
                if (string.IsNullOrEmpty(Utility.getIdTrip()) == false)
                {
                    idTrip.Text = Utility.getIdTrip();
                    string[] parts = idTrip.Text.Split('-');

                    idTrip.Text = String.Join("-", parts.Take(3).ToArray()) + "-";
                }
            }

            // The list is only bound when the query returned at least one table; otherwise
            // listBox1 keeps no DataContext.
            ds = Utility.selectUltimeSpecie("MV2JDSPE", App.GB.codicePartenza, true);
            if (ds.Tables.Count != 0)
            {
                listBox1.DataContext = ds;
            }


            // EDITING AREA
            if (App.GB.aggiornaSpecie)
            {

                // When editing an existing row, the species, gear, zone search and size selection
                // are locked so the row's key fields stay as they were.
                cmdCercaSpecie.IsEnabled = false;
                cmdCercaFAO.IsEnabled = false;
                cmdCercaAttrezzo.IsEnabled = false;
                listBox1.IsEnabled = false;
                cbxSottoTaglia.IsEnabled = false;

                if (App.GB.sottoTaglia)
                {
                    cbxSottoTaglia.SelectedIndex = 1;
                }
                else
                {
                    cbxSottoTaglia.SelectedIndex = 0;
                }
                cmdAnnullaAttrezzo.IsEnabled = false;
                cmdAnnullaSpecie.IsEnabled = false;
            }
            else
            {
                if (cbxSottoTaglia.SelectedIndex == -1)
                    cbxSottoTaglia.SelectedIndex = 0;
            }

            // Focus calls run in sequence and the last one wins, so the species-name block below
            // decides focus whenever it runs.
            if (tbAttrezzo.Text.Length > 0)
            {
                tbAttrezzo.IsEnabled = false;
                cmdCercaAttrezzo.IsEnabled = false;
                tbPeso.Focus();
            }
            else
            {
                tbAttrezzo.IsEnabled = true;
                tbAttrezzo.Focus();
            }

            if (tbPeso.Text.Length > 0 && tbNomeSpecie.IsEnabled == true) tbNomeSpecie.Focus();


            if (tbNomeSpecie.Text.Length > 0)
            {
                // A species already chosen locks the name and both search buttons;
                // cmdAnnullaSpecie_Click unlocks them.
                tbNomeSpecie.IsEnabled = false;
                cmdCercaSpecie.IsEnabled = false;
                cmdCercaFAO.IsEnabled = false;
                tbAttrezzo.Focus();
            }
            else
            {
                tbNomeSpecie.IsEnabled = true;
                tbNomeSpecie.Focus();
            }


            // The count field is shown only for these two exact display strings; for every other
            // species it stays as the XAML declares it.
            if (tbNomeSpecie.Text.Equals("Pesce spada - SWO") || tbNomeSpecie.Text.Equals("Tonno rosso - BFT"))
            {
                this.numSpeLabel.Visibility = Visibility.Visible;
                this.numSpe.Visibility = Visibility.Visible;
            }

            // Silent pass: sets Continua's enabled state without showing any message.
            this.controlloDatiOk(false);
        }

        //Abilito il pulsante Continua se tutti i campi sono validi
        private bool controlloDatiOk(bool noMute)
        {
            ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            // Checks run in a fixed order and the first failure returns false, so at most one
            // message appears per call and Continua stays disabled from the line above.
            if (App.GB.codiceSpecie.Equals(""))// specie non selz
            {

                // noMute true shows the reason to the user; false only updates the Continua
                // button.
                if (noMute)
                    MessageBoxEx.Show(
                    "Attenzione ricercare una Specie.",
                     "Inserimento Specie",
                     MessageBoxButton.OK,
                     MessageBoxImage.Exclamation,
                     TextAlignment.Center,
                     "",
                     "",
                     "");

                return false;
            }

            else if (App.GB.codiceAttrezzo.Equals(""))
            {
                if (noMute)
                    MessageBoxEx.Show(
                    "Attenzione ricercare un Attrezzo.",
                     "Inserimento Specie",
                     MessageBoxButton.OK,
                     MessageBoxImage.Exclamation,
                     TextAlignment.Center,
                     "",
                     "",
                     "");
                return false;

            }

            else if (!Utility_di_validazione.ValoreInteroPositivoMaggioreDiZero(tbPeso.Text.Trim()))
            {
                // Weight must be a positive integer greater than zero and, in the next check, at
                // most 10 characters long after trimming.
                if (noMute)
                    MessageBoxEx.Show(
                    "Inserire un numero intero positivo per il Peso.",
                     "Inserimento Specie",
                     MessageBoxButton.OK,
                     MessageBoxImage.Exclamation,
                     TextAlignment.Center,
                     "",
                     "",
                     "");
                return false;
            }
            else if (!Utility_di_validazione.LunghezzaTestoMax(tbPeso.Text.Trim(), 10))
            {
                if (noMute)
                    MessageBoxEx.Show(
                    "Inserire un valore numerico intero per il Peso che non superi i 10 caratteri.",
                     "Inserimento Specie",
                     MessageBoxButton.OK,
                     MessageBoxImage.Exclamation,
                     TextAlignment.Center,
                     "",
                     "",
                     "");
                return false;
            }
            else if (this.cbZonaFAO.SelectedItem == null)
            {
                if (noMute)
                    MessageBoxEx.Show(
                    "Selezionare la zona FAO.",
                     "Inserimento Specie",
                     MessageBoxButton.OK,
                     MessageBoxImage.Exclamation,
                     TextAlignment.Center,
                     "",
                     "",
                     "");
                return false;
            }
            else if (this.areaGSA.Visibility == Visibility.Visible && this.cbZonaGSA.Text == "")
            {
                if (noMute)
                    MessageBoxEx.Show(
                    "Selezionare la GSA.",
                     "Inserimento Specie",
                     MessageBoxButton.OK,
                     MessageBoxImage.Exclamation,
                     TextAlignment.Center,
                     "",
                     "",
                     "");
                return false;
            }
            else if (this.numSpe.Visibility == Visibility.Visible && this.numSpe.Text.Length == 0)
                return false;
            else if (!ValidateTextBox(this.idTrip.Text) && noMute)
            {
                MessageBoxEx.Show(
                    "Formato ID Viaggio non conforme. Utilizzare: AAA-BBB-CCC12345-12345-12345\"",
                     "Inserimento Specie",
                     MessageBoxButton.OK,
                     MessageBoxImage.Exclamation,
                     TextAlignment.Center,
                     "",
                     "",
                     "");
                return false;
            }
            else
            {
                ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
                return true;
            }
        }

        private bool ValidateTextBox(string input)
        {
            // Three uppercase letters twice, then three letters with 5 to 9 digits, then two
            // groups of exactly 5 digits, e.g. "AAA-BBB-CCC12345-12345-12345" matches, while the
            // prefix "AAA-BBB-CCC12345-" set in UserControl_Loaded does not until completed.
            string pattern = @"^[A-Z]{3}-[A-Z]{3}-[A-Z]{3}\d{5,9}-\d{5}-\d{5}$";

            return Regex.IsMatch(input, pattern);
        }

        private void cmdCercaSpecie_Click(object sender, RoutedEventArgs e)
        {
            // Both search buttons share CercaSpecie; this flag tells the species search whether it
            // was started from the FAO button.
            App.GB.specieRicercaFAO = false;
            this.CercaSpecie();
        }

        private void CercaSpecie()
        {
            // Weight is stored globally before navigating away so UserControl_Loaded can restore
            // it when the form comes back.
            App.GB.pesoSpecie = tbPeso.Text;

            // Searching needs at least two characters of the name; shorter input only shows a
            // message and stays on this form.
            if (!Utility_di_validazione.LunghezzaTestoMin(tbNomeSpecie.Text, 2))
                MessageBoxEx.Show(
                "Inserire almeno due caratteri per la ricerca della Specie.",
                 "Inserimento Specie",
                 MessageBoxButton.OK,
                 MessageBoxImage.Exclamation,
                 TextAlignment.Center,
                 "",
                 "",
                 "");
            else
            {
                App.GB.specieRicerca = tbNomeSpecie.Text;
                App.GB.paginaPrecedente = "Dichiarazione di Partenza";
                // Navigates to the species search view, which is expected to fill
                // App.GB.codiceSpecie and nomeSpecie for the return trip.
                ViewState.getInstance().getViewState_STATIC(path.SPECIE, "GDB", "vs=", App.GB.pagina);
            }
        }

        private void cmdCercaFAO_Click(object sender, RoutedEventArgs e)
        {
            App.GB.specieRicercaFAO = true;
            this.CercaSpecie();
        }

        private void Conferma()
        {
            // Zones are read before validation; with nothing selected recuperaZona returns empty
            // strings and recuperaZonaGSA returns null.
            ZonaFAO arrivoZoneFAO = this.recuperaZona(this.cbZonaFAO);
            string arrivoGSA = this.recuperaZonaGSA(this.cbZonaGSA);

            // The && short-circuits, so validaCampi only runs, and shows its own messages, when
            // the general checks passed.
            if (this.controlloDatiOk(true) && this.validaCampi(arrivoZoneFAO.getFa(), arrivoGSA))
            {

                // The size flag comes from the combo's visible text, and this literal uses an en
                // dash, so a differently typed label would always count as commercial size.
                if (cbxSottoTaglia.Text.Equals("BMS–Sottotaglia"))
                {
                    App.GB.sottoTaglia = true;
                }
                else
                {
                    App.GB.sottoTaglia = false;
                }
                // The count text is read even when its field is hidden, in which case it is
                // whatever the field holds, possibly empty.
                string quantitaSpecie = this.numSpe.Text;


                // Update mode rewrites the row for this departure and species, then leaves editing
                // mode so the next entry is an insert.
                if (App.GB.aggiornaSpecie)
                {
                    Utility.updateSpeciePartenza(App.GB.codicePartenza, App.GB.codiceSpecie, tbPeso.Text, quantitaSpecie,
                    null, null, null, null, App.GB.codiceAttrezzo, App.GB.sottoTaglia, arrivoZoneFAO.getCodice(), arrivoGSA, idTrip.Text);
                    App.GB.aggiornaSpecie = false;
                }
                else
                {
                    // A row is a duplicate when species, departure, size flag, gear and FAO code
                    // all match an existing one.
                    if (dspe.speciePresente(App.GB.codiceSpecie, App.GB.codicePartenza,
                    App.GB.sottoTaglia, App.GB.codiceAttrezzo, arrivoZoneFAO.getCodice()))
                        MessageBoxEx.Show(
                        "Attenzione non è possibile inserire due SPECIE uguali se queste hanno lo stesso ATTREZZO, TAGLIA e ZONA FAO.",
                         "Inserimento Specie",
                         MessageBoxButton.OK,
                         MessageBoxImage.Exclamation,
                         TextAlignment.Center,
                         "",
                         "",
                         "");
                    else
                    {
                        Utility.insertSpeciePartenza(App.GB.ir, App.GB.codicePartenza, App.GB.codiceSpecie, tbPeso.Text, quantitaSpecie, null, null, null, null, App.GB.codiceAttrezzo, null, null, null, App.GB.sottoTaglia, arrivoZoneFAO.getCodice(), arrivoGSA, idTrip.Text);
                    }
                }
                // These resets run after the duplicate message as well as after a save, and
                // navigation to the list follows in both cases.
                App.GB.nomeSpecie = "";
                App.GB.codiceSpecie = "";
                App.GB.codiceAttrezzo = "";
                App.GB.nomeAttrezzo = "";
                App.GB.pesoSpecie = "";

                ViewState.getInstance().getViewState_STATIC(path.LISTASPECIEPARTENZA, "GDB", "vs=", App.GB.pagina);
            }
        }

        private void Indietro()
        {
            // Besides the fields Conferma clears, Back also leaves editing mode so the next
            // opening of the form starts a fresh insert.
            App.GB.nomeSpecie = "";
            App.GB.codiceSpecie = "";
            App.GB.codiceAttrezzo = "";
            App.GB.nomeAttrezzo = "";
            App.GB.pesoSpecie = "";
            App.GB.aggiornaSpecie = false;
            ViewState.getInstance().getViewState_STATIC(path.LISTASPECIEPARTENZA, "GDB", "vs=", App.GB.pagina);
        }

        private void listBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list is bound to a DataSet, so the selected item is a DataRowView and the SN,
            // NAME and GE columns are read from it.
            DataRowView item = (DataRowView)listBox1.SelectedItem;
            if (item != null)
            {
                App.GB.codiceSpecie = item["SN"].ToString();
                App.GB.nomeSpecie = item["NAME"].ToString();
                App.GB.codiceAttrezzo = item["GE"].ToString();
                // Only the gear code is in the row; its description is looked up separately for
                // display.
                App.GB.nomeAttrezzo = new DL_UTILITY().getDescrizioneAttrezzo(item["GE"].ToString());
                tbNomeSpecie.Text = App.GB.nomeSpecie;
                tbAttrezzo.Text = App.GB.nomeAttrezzo;
                // Navigates back to the view state captured in the constructor with the picked
                // species and gear now in App.GB.
                ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
            }
        }

        private void cmdCercaAttrezzo_Click(object sender, RoutedEventArgs e)
        {
            // Weight is saved for the same reason as in CercaSpecie before leaving for the gear
            // search.
            App.GB.pesoSpecie = tbPeso.Text;

            if (!Utility_di_validazione.LunghezzaTestoMin(tbAttrezzo.Text, 2))
                MessageBoxEx.Show(
                "Inserire almeno due caratteri per la ricerca dell'Attrezzi.",
                 "Inserimento Specie",
                 MessageBoxButton.OK,
                 MessageBoxImage.Exclamation,
                 TextAlignment.Center,
                 "",
                 "",
                 "");
            else
            {
                // These flags tell the gear search view it was opened for a species line of a
                // departure and not for the departure itself.
                App.GB.paginaPrecedente = "Partenza";
                App.GB.flagAttrezzi = "Specie";
                App.GB.attrezzoRicerca = tbAttrezzo.Text;
                App.GB.cercaAttrezzoPartenza = false;
                App.GB.cercaAttrezzoSpeciePartenza = true;
                ViewState.getInstance().getViewState_STATIC(path.ATTREZZO, "GDB", "vs=", App.GB.pagina);
            }
        }

        //-------------------------------------------
        private void tbNomeSpecie_LostFocus(object sender, RoutedEventArgs e)
        {
            // Below two characters the field turns red and searching is disabled, matching the
            // minimum that CercaSpecie enforces.
            if (tbNomeSpecie.Text.Length < 2)
            {
                tbNomeSpecie.BorderBrush = (System.Windows.Media.Brush)Brushes.Red;
                cmdCercaSpecie.IsEnabled = false;
                cmdCercaFAO.IsEnabled = false;
            }
            else
            {
                // In editing mode a valid name leaves the border and buttons as they are, so the
                // locked search stays off.
                if (!App.GB.aggiornaSpecie)
                {
                    tbNomeSpecie.BorderBrush = (System.Windows.Media.Brush)Brushes.Navy;
                    cmdCercaSpecie.IsEnabled = true;
                    cmdCercaFAO.IsEnabled = true;
                }
            }
            this.controlloDatiOk(false);
        }

        private void tbNomeSpecie_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Unlike the LostFocus handler, this one does not consult aggiornaSpecie, so any text
            // of two or more characters re-enables the search buttons.
            if (tbNomeSpecie.Text.Length < 2)
            {
                tbNomeSpecie.BorderBrush = (System.Windows.Media.Brush)Brushes.Red;
                cmdCercaSpecie.IsEnabled = false;
                cmdCercaFAO.IsEnabled = false;
            }
            else
            {
                tbNomeSpecie.BorderBrush = (System.Windows.Media.Brush)Brushes.Navy;
                cmdCercaSpecie.IsEnabled = true;
                cmdCercaFAO.IsEnabled = true;
            }
            this.controlloDatiOk(false);
        }

        //-------------------------------------------
        private void tbAttrezzo_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same two-character rule as the species name, applied to the gear search.
            if (tbAttrezzo.Text.Length < 2)
            {
                tbAttrezzo.BorderBrush = (System.Windows.Media.Brush)Brushes.Red;
                cmdCercaAttrezzo.IsEnabled = false;
            }
            else
            {
                if (!App.GB.aggiornaSpecie)
                {
                    tbAttrezzo.BorderBrush = (System.Windows.Media.Brush)Brushes.Navy;
                    cmdCercaAttrezzo.IsEnabled = true;
                }
            }
            this.controlloDatiOk(false);
        }

        private void tbAttrezzo_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbAttrezzo.Text.Length < 2)
            {
                tbAttrezzo.BorderBrush = (System.Windows.Media.Brush)Brushes.Red;
                cmdCercaAttrezzo.IsEnabled = false;
            }
            else
            {
                tbAttrezzo.BorderBrush = (System.Windows.Media.Brush)Brushes.Navy;
                cmdCercaAttrezzo.IsEnabled = true;
            }
            this.controlloDatiOk(false);
        }

        private void tbPeso_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only emptiness drives the colour here; the numeric and length rules are enforced by
            // controlloDatiOk.
            if (tbPeso.Text.Length == 0)
                tbPeso.BorderBrush = (System.Windows.Media.Brush)Brushes.Red;
            else
                tbPeso.BorderBrush = (System.Windows.Media.Brush)Brushes.Navy;
            this.controlloDatiOk(false);
        }

        private void tbPeso_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbPeso.Text.Length == 0)
                tbPeso.BorderBrush = (System.Windows.Media.Brush)Brushes.Red;
            else
                tbPeso.BorderBrush = (System.Windows.Media.Brush)Brushes.Navy;
            this.controlloDatiOk(false);
        }

        //-------------------------------------------

        private void cmdAnnullaSpecie_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the code as well as the text makes controlloDatiOk fail on the species
            // check until a new search succeeds.
            App.GB.nomeSpecie = "";
            App.GB.codiceSpecie = "";
            this.tbNomeSpecie.Text = "";
            // The field was disabled when a species was loaded, so it is re-enabled for a new
            // search.
            this.tbNomeSpecie.IsReadOnly = false;
            this.tbNomeSpecie.IsEnabled = true;
        }

        private void cmdAnnullaAttrezzo_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the gear code makes the gear check in controlloDatiOk fail until a new gear
            // is chosen.
            App.GB.nomeAttrezzo = "";
            App.GB.codiceAttrezzo = "";
            this.tbAttrezzo.Text = "";
            this.tbAttrezzo.IsReadOnly = false;
            this.tbAttrezzo.IsEnabled = true;
        }

        private void tbPeso_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed text containing a non-digit, e.g. "12a" is blocked while "125"
            // passes.
            var regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /*
        * 	Controllo obbligatorietà zona FAO e GSA
        */
        private bool validaCampi(string fao, string gsa)
        {
            bool ok = true;

            try
            {
                string cbArrivoZonaFAO = null;
                string cbArrivoIdGsa = null;

                // Codes are read straight from the selected rows, taking a blank CODICE value as
                // no selection.
                DataRowView itemZoneFAO = (DataRowView)cbZonaFAO.SelectedItem;
                if (itemZoneFAO != null && !string.IsNullOrWhiteSpace(itemZoneFAO["CODICE"].ToString()))
                {
                    cbArrivoZonaFAO = itemZoneFAO["CODICE"].ToString();
                }
                DataRowView itemGSA = (DataRowView)cbZonaGSA.SelectedItem;
                if (itemGSA != null && !string.IsNullOrWhiteSpace(itemGSA["CODICE"].ToString()))
                {
                    cbArrivoIdGsa = itemGSA["CODICE"].ToString();
                }

                // FAO is always mandatory; GSA becomes mandatory when the FAO code contains "37".
                if (Utility_di_validazione.isEmpty(cbArrivoZonaFAO))
                {
                    MessageBoxEx.Show(
                        "Il campo zona FAO è obbligatorio.",
                        "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                    ok = false;
                }
                else if (cbArrivoZonaFAO.Contains("37") && Utility_di_validazione.isEmpty(cbArrivoIdGsa))
                {
                    MessageBoxEx.Show(
                        "Il campo GSA è obbligatorio.",
                        "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                    ok = false;
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(
                    "Errore nei campi inseriti.\nErrore:" + ex.Message,
                    "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }

            return ok;
        }

        private string recuperaZonaGSA(ComboBox cb)
        {
            // Returns null rather than an empty string when nothing is selected, and that null is
            // what Conferma passes on as the GSA.
            string cbArrivoIDGSA = null;

            DataRowView item = (DataRowView)cb.SelectedItem;
            if (item != null)
            {
                cbArrivoIDGSA = item["CODICE"].ToString();
            }

            return cbArrivoIDGSA;
        }

        //*   Mi ritorna il codice
        private string recuperaCodice(ComboBox cb)
        {
            // Returns the CODE column of the selected row, or an empty string when nothing is
            // selected.
            string dc = "";

            DataRowView item = (DataRowView)cb.SelectedItem;
            if (item != null)
            {
                dc = item["CODE"].ToString();
            }

            return dc;
        }

        /*
        *   Popolo le combobox con il dataSet precedentemente ottenuto e gli assegno il nome
        */
        private void popolaComboBox(ComboBox cb, DataSet ds)
        {
            // Binding the table's DefaultView makes SelectedItem a DataRowView, which the recupera
            // methods cast to; a DataColumn's ToString gives its column name here.
            cb.ItemsSource = ds.Tables[0].DefaultView;
            cb.DisplayMemberPath = ds.Tables[0].Columns["DENOM"].ToString();
            cb.SelectedValuePath = ds.Tables[0].Columns["CODE"].ToString();
        }

        private void popolaComboBoxFAO(ComboBox cb, DataSet ds)
        {
            // FAO rows show DESCRIZIONE and select by CODICE, the value UserControl_Loaded
            // restores from App.GB.zonaFAOSpeciePartenza.
            cb.ItemsSource = ds.Tables[0].DefaultView;
            cb.DisplayMemberPath = ds.Tables[0].Columns["DESCRIZIONE"].ToString();
            cb.SelectedValuePath = ds.Tables[0].Columns["CODICE"].ToString();
        }

        private void popolaComboBoxGSA(ComboBox cb, DataSet ds)
        {
            // Same binding as the FAO combo, over the GSA rows returned for the chosen FAO code.
            cb.ItemsSource = ds.Tables[0].DefaultView;
            cb.DisplayMemberPath = ds.Tables[0].Columns["DESCRIZIONE"].ToString();
            cb.SelectedValuePath = ds.Tables[0].Columns["CODICE"].ToString();
        }

        private void cbZonaFAO_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Here the match is on the FA column being exactly "37", while validaCampi tests
            // whether the CODICE value contains "37".
            ZonaFAO itemZoneFAO = this.recuperaZona(this.cbZonaFAO);
            if (itemZoneFAO.getFa().Equals("37"))
            {
                // The GSA list is reloaded on each selection in area 37, limited to the GSAs
                // joined with the chosen FAO code.
                DL_MV2J_GSA dg = new DL_MV2J_GSA();
                DataSet ds = dg.selectJoinGsaFao(itemZoneFAO.getCodice());
                popolaComboBoxGSA(this.cbZonaGSA, ds);
                this.areaGSA.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden keeps the layout space, and clearing the selection stops a GSA from a
                // previous area 37 choice being saved with another area.
                this.areaGSA.Visibility = Visibility.Hidden;
                this.cbZonaGSA.SelectedIndex = -1;
            }
            this.controlloDatiOk(false);
        }

        private ZonaFAO recuperaZona(ComboBox cb)
        {
            // Without a selection every field is an empty string rather than null, so callers can
            // call Equals on getFa without a null check.
            ZonaFAO zone = new ZonaFAO();

            DataRowView item = (DataRowView)cb.SelectedItem;
            if (item != null)
            {
                // Copies six columns of the selected FAO row; only FA and CODICE are read
                // elsewhere in this control.
                zone.setFa(item["FA"].ToString());
                zone.setSa(item["SA"].ToString());
                zone.setId(item["ID"].ToString());
                zone.setSd(item["SD"].ToString());
                zone.setUi(item["UI"].ToString());
                zone.setCodice(item["CODICE"].ToString());
            }
            else
            {
                zone.setFa("");
                zone.setSa("");
                zone.setId("");
                zone.setSd("");
                zone.setUi("");
                zone.setCodice("");
            }
            return zone;
        }

        private void cbZonaGSA_DropDownClosed(object sender, EventArgs e)
        {
            this.controlloDatiOk(false);
        }

        private void cbZonaGSA_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbb = (ComboBox)sender;
            int selezione = cbb.SelectedIndex;
            // Index -1, which cbZonaFAO_SelectionChanged sets when leaving area 37, turns the
            // border red; any selection turns it Navy.
            if (selezione < 0) cbb.BorderBrush = (System.Windows.Media.Brush)Brushes.Red;
            else cbb.BorderBrush = (System.Windows.Media.Brush)Brushes.Navy;
            this.controlloDatiOk(false);
        }




        private void cbZonaFAO_DropDownClosed(object sender, EventArgs e)
        {
            this.controlloDatiOk(false);
        }

        private void numSpe_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.controlloDatiOk(false);
        }

        private void numSpe_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Same digits-only filter as the weight field, applied to the species count.
            var regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void idTrip_LostFocus(object sender, RoutedEventArgs e)
        {
            this.controlloDatiOk(false);
        }

        private void idTrip_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.controlloDatiOk(false);
        }
        private void idTrip_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Re-checks on each typed character, before the character reaches the text;
            // idTrip_TextChanged runs the check again afterwards.
            this.controlloDatiOk(false);
        }

        /// <summary>
        /// Holds six string columns of one selected FAO row, filled by recuperaZona through its
        /// setters; the fields stay null until set.
        /// </summary>
        private class ZonaFAO
        {
            private string fa;
            private string sa;
            private string sd;
            private string id;
            private string ui;
            private string codice;

            public void setCodice(string codice)
            {
                this.codice = codice;
            }

            public string getCodice()
            {
                return codice;
            }

            public void setFa(string fa)
            {
                this.fa = fa;
            }

            public string getFa()
            {
                return fa;
            }

            public void setSa(string sa)
            {
                this.sa = sa;
            }

            public string getSa()
            {
                return sa;
            }

            public void setSd(string sd)
            {
                this.sd = sd;
            }

            public string getSd()
            {
                return sd;
            }

            public void setId(string id)
            {
                this.id = id;
            }

            public string getId()
            {
                return id;
            }

            public void setUi(string ui)
            {
                this.ui = ui;
            }

            public string getUi()
            {
                return ui;
            }

            public ZonaFAO()
            {
            }
        }
    }
}
