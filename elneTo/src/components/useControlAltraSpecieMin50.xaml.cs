/*
 * Lets the user declare one extra species for a landing: a species found by name or FAO search, a
 * fishing gear picked from a combo box, an integer weight of at most 55 kg and an undersize flag.
 * All state lives in the shared App.GB object, so values typed here survive the trip to the
 * species search page and are restored on Loaded. Every edit reruns controlloDatiOk silently,
 * which keeps the host page's Continue button enabled only while species code, gear code and
 * weight are all valid. The host page drives the control through string messages: Continua
 * confirms and moves on, Indietro resets the species and goes back, Unload detaches the handler.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using elneTo.businessLayer;
using elneTo.Views;
using System.Data;
using elneTo.core;
using elneTo.dataLayer.businessLayer;
using elneTo;
using elneTo.dataLayer;
using elneTo.Resources;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlAltraSpecieMin50.xaml
    /// </summary>
    public partial class UserControlAltraSpecieMin50 : UserControl
    {
        /// <summary>
        /// Recent species of the current landing, bound to listBox1 on Loaded.
        /// </summary>
        System.Data.DataSet ds;
        public UserControlAltraSpecieMin50()
        {
            InitializeComponent();
            // Remembers the view state active at construction; choosing a recent species in
            // listBox1 navigates back to it.
            App.GB.BackViewState = App.GB.ViewState;

            (App.GB.pagina as MainView).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Specie", "", "");
            // Red marks the required inputs; the species and gear handlers switch their own
            // borders to navy once they hold valid input.
            tbPeso.BorderBrush = Brushes.Red;
            tbNomeSpecie.BorderBrush = Brushes.Red;
            cbListaAttrezzi.BorderBrush = Brushes.Red;
        }

        /// <summary>
        /// Handles commands from the host page; Aux is ignored. Unload removes the handler with a
        /// new delegate, which works because delegate removal matches on target and method.
        /// </summary>
        public void MessageHandler(string message)
        {
            switch (message)
            {
                case "Continua":
                    Conferma();
                    break;
                case "Indietro":
                    Indietro();
                    break;
                case "Aux":
                    break;
                case "Unload":
                    if (App.GB.paginaPadre != null)
                        (App.GB.paginaPadre as MainView).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                    break;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Restores values saved in App.GB before navigating to the species search, so a
            // returning user finds name and weight as left. Setting the text raises TextChanged,
            // which can enable the search buttons, so the disabling below must come after it.
            tbNomeSpecie.Text = App.GB.nomeSpecie;
            tbPeso.Text = App.GB.pesoSpecie;
            if (cbxSottoTaglia.SelectedIndex == -1)
                cbxSottoTaglia.SelectedIndex = 0;
            // Loads the last species declared for the current landing code (codiceSbarco) into the
            // recent list.
            ds =  Utility.selectUltimeSpecie("MV2JLSPE",App.GB.codiceSbarco,true);
            if (ds.Tables.Count != 0)
                listBox1.DataContext = ds;
            if (tbPeso.Text.Length > 0 && tbNomeSpecie.IsEnabled)
                tbNomeSpecie.Focus();
            // A non-empty name means a species was already chosen, so the name and both searches
            // stay locked until cmdAnnullaSpecie unlocks the name.
            if (tbNomeSpecie.Text.Length > 0)
            {
                tbNomeSpecie.IsEnabled = false;
                cmdCercaSpecie.IsEnabled = false;                
                cmdCercaFAO.IsEnabled = false;
            }
            else
            {
                tbNomeSpecie.IsEnabled = true;
                tbNomeSpecie.Focus();
            }
            // Silent check that sets the initial state of Continue.
            controlloDatiOk(false);
        }

        /// <summary>
        /// Validates in a fixed order and stops at the first failure; noMute decides whether that
        /// failure is shown in a message box. Continue is disabled up front and re-enabled only on
        /// full success, so every early return leaves it off. Species and gear are checked through
        /// the codes in App.GB, not the visible text, so a typed name without a completed search
        /// fails.
        /// </summary>
        private bool controlloDatiOk(bool noMute)
        {
            (App.GB.pagina as MainView).cmdContinua.IsEnabled = false;
            //Controllo specie
            if (App.GB.codiceSpecie.Equals(""))
            {
                if (noMute)
                    MessageBoxEx.Show("Attenzione ricercare una Specie.", "Inserimento Specie", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }

            //Controllo attrezzo
            if (App.GB.codiceAttrezzo.Equals(""))
            {
                if (noMute)
                    MessageBoxEx.Show("Attenzione ricercare un Attrezzo.", "Inserimento Specie", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }

            //Controllo Peso
            if (!Utility_di_validazione.ValoreInteroPositivoMaggioreDiZero(tbPeso.Text.Trim()))
            {
                if (noMute)
                    MessageBoxEx.Show("Inserire un numero intero positivo per il Peso.", "Inserimento Specie", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }
            // Example: weight "60" passes the positive-integer check and the 10-character limit,
            // then fails the 55 kg cap below; "55" passes and enables Continue.
            if (!Utility_di_validazione.LunghezzaTestoMax(tbPeso.Text, 10))
            {
                if (noMute)
                    MessageBoxEx.Show("Inserire un valore numerico intero per il Peso che non superi i 10 caratteri.", "Inserimento Specie", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }
           else
            {
                if (Convert.ToInt32(tbPeso.Text.Trim()) > 55)
                {
                    if (noMute)
                        MessageBoxEx.Show("Impossibile inserire una quantità superiore a kg. 55 .", "Inserimento Specie", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    return false;
                }
                else 
                {
                    (App.GB.pagina as MainView).cmdContinua.IsEnabled = true;
                    return true;
                }
            }
        }

        private void cmdCercaSpecie_Click(object sender, RoutedEventArgs e)
        {
            // The FAO flag is the only difference between the two search buttons; the search
            // itself is shared in cerca.
            App.GB.specieRicercaFAO = false;
            cerca();
        }

        private void cerca()
        {
            // Saved before validation so the weight survives navigation to the search page.
            App.GB.pesoSpecie = tbPeso.Text;

            if (!Utility_di_validazione.LunghezzaTestoMin(tbNomeSpecie.Text, 2))
                MessageBoxEx.Show("Inserire almeno due caratteri per la ricerca della specie.", "Inserimento Specie", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            else
            {
                // When the tonnoRosso flag is "1", bluefin tuna is refused, matched
                // case-insensitively either as the exact code BFT or as any text containing TONNO
                // ROSSO; e.g. "tonno rosso atlantico" is refused.
                if (App.GB.tonnoRosso.Equals("1") && (tbNomeSpecie.Text.ToUpper().Equals("BFT") || tbNomeSpecie.Text.ToUpper().Contains("TONNO ROSSO")))
                {
                    MessageBoxEx.Show("BFT (Tonno rosso) = Specie non consentita in aggiunta allo sbarco.", "Inserimento Specie", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                }
                else
                {
                    // The search term and the name of this page are left in App.GB for the species
                    // page to read.
                    App.GB.specieRicerca = tbNomeSpecie.Text;
                    App.GB.paginaPrecedente = "Dichiarazione di Specie";
                    ViewState.getInstance().getViewState_STATIC(path.SPECIE, "GDB", "vs=", App.GB.pagina);
                }
            }
        }

        private void cmdCercaFAO_Click(object sender, RoutedEventArgs e)
        {
            App.GB.specieRicercaFAO = true;
            cerca();
        }

        public void Conferma()
        {
            // Undersize only when the combo text matches exactly, including its dash character;
            // any other item means regular size.
            bool sottoMisura = false;
            if (cbxSottoTaglia.Text.Equals("BMS–Sottotaglia"))
            {
                sottoMisura = true;
            }
            else
            {
                sottoMisura = false;
            }
            if (controlloDatiOk(true))
            {
                // On success copies the declared values into the App.GB fields read by the next
                // page, including the packaging flag looked up by species name.
                App.GB.nomeSpec = tbNomeSpecie.Text;
                App.GB.codiceSpec = App.GB.codiceSpecie;
                App.GB.quantitaSpecie = tbPeso.Text.Trim();
                App.GB.sottoTaglia = sottoMisura;
                App.GB.flagImballaggioSpecie = ricavaFlagImballaggio(App.GB.nomeSpec);
                App.GB.faoGsaLibere = true;
                ViewState.getInstance().getViewState_STATIC(path.PRESENTAZIONEALTROPESCESBARCO, "GDB", "vs=", App.GB.pagina);
            }
        }

        /// <summary>
        /// Returns FLAG_IMBALLAGGIO from the first row matching the species name, or an empty
        /// string when the query yields no table or no rows.
        /// </summary>
        private string ricavaFlagImballaggio(string nomeSpecie)
        {
            DL_MV2JSPEC spe = new DL_MV2JSPEC();
            DataSet ds;
            string imballaggio = "";

            ds = spe.selectFlagImballaggio(nomeSpecie);
            if (ds.Tables.Count != 0)
            {
                if (ds.Tables[0].Rows.Count > 0)
                    imballaggio = ds.Tables[0].Rows[0]["FLAG_IMBALLAGGIO"].ToString();
            }

            return imballaggio;
        }


        public void Indietro()
        {
            // Clears the species held in App.GB so a later visit starts empty, then returns to the
            // landing's list of other species.
            Utility.resettaVaribiliUltimaSpecie();
            App.GB.aggiornaSpecie = false;
            ViewState.getInstance().getViewState_STATIC(path.LISTAALTRASPECIESBARCO, "GDB", "vs=", App.GB.pagina);
        }

        private void listBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking a recent species sets code and name directly, skipping the search, and
            // reopens the view saved in the constructor.
            System.Data.DataRowView r = (System.Data.DataRowView)listBox1.SelectedItem;
            if (r != null)
            {
                App.GB.codiceSpecie = r["SN"].ToString();
                App.GB.nomeSpecie = r["NAME"].ToString();
                tbNomeSpecie.Text = App.GB.nomeSpecie;
                ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
            }
        }

        private void listaAttrezzi_Loaded(object sender, RoutedEventArgs e)
        {
            CaricaAttrezzi();
        }

        private void CaricaAttrezzi()
        {
            // Clearing the selection raises SelectionChanged with a null item, which that handler
            // ignores.
            cbListaAttrezzi.SelectedIndex = -1;
            DataSet ds;
            if (!App.GB.codiceSbarco.Equals("")) //Se arrivo dallo sbarco
            {
                // The checkbox chooses between the two gear lists; their code column differs, see
                // cbListaAttrezzi_SelectionChanged.
                if (TuttiGliAttrezzi.IsChecked.Value)
                    ds = Utility.listaAttrezziNoStivaSbarco();
                else
                    ds = Utility.listaAttrezziPartenzaPescata();

                if (ds.Tables.Count != 0)
                {
                    cbListaAttrezzi.DataContext = ds;
                }
            }
            else //... dalla pesca o dalla scelta delle specie da non sbarcare
            {
                // Outside a landing the previously chosen gear is preselected, and it is set again
                // after binding so the selection applies to the freshly bound items.
                if (!App.GB.codiceAttrezzo.Equals(""))
                    cbListaAttrezzi.SelectedValue = App.GB.codiceAttrezzo;

                if (TuttiGliAttrezzi.IsChecked.Value)
                    ds = Utility.listaAttrezziNoStivaSbarco();
                else
                    ds = Utility.listaAttrezziPartenzaPescata();

                if (ds.Tables.Count != 0)
                {
                    cbListaAttrezzi.DataContext = ds;
                }
                if (!App.GB.codiceAttrezzo.Equals(""))
                    cbListaAttrezzi.SelectedValue = App.GB.codiceAttrezzo;
            }
        }

        private void cbListaAttrezzi_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            System.Data.DataRowView r = (System.Data.DataRowView)cbListaAttrezzi.SelectedItem;
            if (r == null)
                return;

            // The all-gears list exposes the gear code as CODE2, the other list as GE.
            if (TuttiGliAttrezzi.IsChecked.Value)
            {
                App.GB.codiceAttrezzo = r["CODE2"].ToString();
            }
            else
            {
                App.GB.codiceAttrezzo = r["GE"].ToString();
            }
            cbListaAttrezzi.BorderBrush = Brushes.Navy;

            // Silent revalidation so Continue follows the new gear.
            controlloDatiOk(false);
        }

        private void tbNomeSpecie_LostFocus(object sender, RoutedEventArgs e)
        {
            if (tbNomeSpecie.Text.Length < 2)
            {
                tbNomeSpecie.BorderBrush = Brushes.Red;
                cmdCercaSpecie.IsEnabled = false;
                cmdCercaFAO.IsEnabled = false;
            }
            else
            {
                // While aggiornaSpecie is set, leaving the field does not re-enable the searches,
                // unlike TextChanged below.
                if (!App.GB.aggiornaSpecie)
                {
                    tbNomeSpecie.BorderBrush = Brushes.Navy;
                    cmdCercaSpecie.IsEnabled = true;
                    cmdCercaFAO.IsEnabled = true;
                }
            }

            controlloDatiOk(false);
        }

        private void tbNomeSpecie_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Fewer than two characters can't be searched, since cerca requires at least two, so
            // both searches are disabled.
            if (tbNomeSpecie.Text.Length < 2)
            {
                tbNomeSpecie.BorderBrush = Brushes.Red;
                cmdCercaSpecie.IsEnabled = false;
                cmdCercaFAO.IsEnabled = false;
            }
            else
            {
                tbNomeSpecie.BorderBrush = Brushes.Navy;
                cmdCercaSpecie.IsEnabled = true;
                cmdCercaFAO.IsEnabled = true;
            }

            controlloDatiOk(false);
        }

        private void tbPeso_TextChanged(object sender, TextChangedEventArgs e)
        {
            controlloDatiOk(false);
        }

        private void cmdAnnullaSpecie_Click(object sender, RoutedEventArgs e)
        {
            // The code is cleared before the text, so the TextChanged raised by clearing the text
            // revalidates with no species and disables Continue.
            App.GB.nomeSpecie = "";
            App.GB.codiceSpecie = "";
            App.GB.flagImballaggioSpecie = "";
            tbNomeSpecie.Text = "";
            tbNomeSpecie.IsReadOnly = false;
            tbNomeSpecie.IsEnabled = true;
        }

        private void tbPeso_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed chunk containing a non-digit, e.g. "5" is accepted while "," or
            // "-" are refused; range and length are still checked in controlloDatiOk.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void TuttiGliAttrezzi_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the gear list from the other source whenever the checkbox is toggled.
            CaricaAttrezzi();
        }
    }
}
