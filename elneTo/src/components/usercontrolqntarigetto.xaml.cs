/*
 * Drives a form that records a quantity for a species, with a gear choice, a "BMS–Sottotaglia"
 * option and, when App.GB.aggiungiSpecie is set, a species search. The host MainView sends
 * "Continua", "Indietro" and "Unload" messages to MessageHandler, so its buttons act on this form.
 * Values are carried between screens through App.GB fields, which Loaded reads and Conferma or
 * Indietro clear before navigating to the species list. Every input change re-runs
 * controlloDatiOk, which enables the host's Continua button only while the form is valid.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.Resources;
using elneTo.Views;
using elneTo.dataLayer.businessLayer;
using elneTo.dataLayer;
using System.Text.RegularExpressions;

namespace elneTo.components {
    /// <summary>
    /// Interaction logic for UserControlQntaRigetto.xaml
    /// </summary>
    public partial class UserControlQntaRigetto : UserControl {
        public UserControlQntaRigetto() {
            InitializeComponent();
            ((MainView) App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Rigetto", "", "");
            // Keeps the current view state as the back target before this form replaces it.
            App.GB.BackViewState = App.GB.ViewState;
        }

        //Gestione del messaggio inviato dalla pagina direttore alla componente.
        public void MessageHandler(string message) {
			if (message == "Continua") {
				Conferma();
            } else if (message == "Indietro") {
				Indietro();
            } else if (message == "Aux") {
				return;
            } else if (message == "Unload") {
				// The handler is detached through paginaPadre, and nothing is detached when
				// paginaPadre is null.
				if (App.GB.paginaPadre != null) ((MainView) App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            // Starts the quantity from the value left in App.GB, so a return from the species
            // search restores it.
            qntaRigetto.Text = App.GB.quantitaDispRigetto;
            DataSet dsAttrezzi = Utility.listaAttrezziPartenzaPescata();
            if (dsAttrezzi.Tables.Count != 0) {
                cbAttrezzo.DataContext = dsAttrezzi;
                // With several gears none is preselected, forcing a choice; a single gear is
                // selected automatically.
                if (cbAttrezzo.Items.Count > 1) {
                    cbAttrezzo.SelectedIndex = -1;
                } else if (cbAttrezzo.Items.Count == 1) {
                    cbAttrezzo.SelectedIndex = 0;
                }
            }
            if (cbxSottoTaglia.SelectedIndex == -1) {
                // Defaults the undersize combo to its second entry when nothing is selected yet.
                cbxSottoTaglia.SelectedIndex = 1;
            }
            if (App.GB.aggiungiSpecie == false) {
                aggiungiSpecie.Visibility = Visibility.Collapsed;
            } else {
                tbNomeSpecie.Text = App.GB.nomeSpecie;
                aggiungiSpecie.Visibility = Visibility.Visible;
            }
            // Runs after the automatic selection, so a gear code stored in App.GB overrides it; a
            // code not in the list leaves no selection.
            cbAttrezzo.SelectedValue = App.GB.codiceAttrezzo;
            // Setting tbNomeSpecie.Text above fires TextChanged, which re-enables the search
            // buttons, so they must be locked here afterwards once a species is already chosen.
            if (tbNomeSpecie.Text.Length > 0) {
                tbNomeSpecie.IsEnabled = false;
                cmdCerca.IsEnabled = false;
                cmdCercaFAO.IsEnabled = false;
            } else {
                tbNomeSpecie.IsEnabled = true;
                tbNomeSpecie.Focus();
            }
        }

        private void Indietro() {
            // Clears the carried species and quantity but keeps codiceAttrezzo, so the gear choice
            // survives going back.
            App.GB.quantitaDispRigetto = "";
            App.GB.nomeSpecie = "";
            App.GB.codiceSpecie = "";
            App.GB.codiceSpecieRigetto = "";
            ViewState.getInstance().getViewState_STATIC(path.LISTASPECIERIGETTO, "GDB", "vs=", App.GB.pagina);
        }

        private void Conferma() {
            DL_MV2JSSPE dO = new DL_MV2JSSPE();
            double pesoSpecieRigetto = 0;
            Boolean ret = false;
            Boolean sottotaglia = false;

            // Only this exact text, with its en dash, counts as undersize; any other selection
            // saves "0".
            if (cbxSottoTaglia.Text.Equals("BMS–Sottotaglia")) {
                sottotaglia = true;
            } else {
                sottotaglia = false;
            }

            // Validation runs silently here, so an invalid form makes "Continua" do nothing and
            // shows no message.
            if (controlloDatiOk(false)) {
                DataRowView dr = (DataRowView) cbAttrezzo.SelectedItem;
                // A newly searched species uses codiceSpecie; otherwise the species chosen from
                // the list, codiceSpecieRigetto, is saved.
                string specie = (App.GB.aggiungiSpecie) ? App.GB.codiceSpecie : App.GB.codiceSpecieRigetto;
                pesoSpecieRigetto = Convert.ToDouble(qntaRigetto.Text);
                App.GB.sottoTaglia = sottotaglia;
                // The gear is sent as the "GE" column of the selected row, and the undersize flag
                // as "1" or "0".
                ret = dO.magageSpecieRigetto(App.GB.cf, App.GB.ir, specie, pesoSpecieRigetto, dr["GE"].ToString(), App.GB.sottoTaglia ? "1" : "0");
                // A failed save has shown its message; the entry stays on screen to be saved again.
                if (!ret)
                    return;
                // After a successful save all carried fields, the gear included, are cleared so
                // the next entry starts empty.
                App.GB.quantitaDispRigetto = "";
                App.GB.nomeSpecie = "";
                App.GB.codiceSpecie = "";
                App.GB.codiceSpecieRigetto = "";
                App.GB.codiceAttrezzo = "";
                ViewState.getInstance().getViewState_STATIC(path.LISTASPECIERIGETTO, "GDB", "vs=", App.GB.pagina);
            }
        }

        private bool controlloDatiOk(Boolean noMute) {
            ((MainView) App.GB.pagina).cmdContinua.IsEnabled = false;
            if (App.GB.aggiungiSpecie && App.GB.codiceSpecie.Equals("")) {
                if (noMute) MessageBoxEx.Show("Attenzione ricercare una specie.", "Rigetto", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            } else if (qntaRigetto.Text.Trim().Equals("")) {
                if (noMute) MessageBoxEx.Show("Inserire un valore per il peso.", "Rigetto", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            } else if (!Utility_di_validazione.ValoreIntero(qntaRigetto.Text) || !Utility_di_validazione.LunghezzaTestoMax(qntaRigetto.Text, 10)) {
                if (noMute) MessageBoxEx.Show("Inserire un valore numerico per il peso che non superi i 10 caratteri.", "Rigetto", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            } else if (Convert.ToDouble(qntaRigetto.Text.Trim()) < 0) {
                if (noMute) MessageBoxEx.Show("Impossibile inserire una quantità negativa.", "Rigetto", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            } else {
                // Reached only when species and quantity pass; a missing gear is the last reason
                // to fail.
                DataRowView dr = (DataRowView) cbAttrezzo.SelectedItem;
                if (dr == null) {
                    if (noMute) MessageBoxEx.Show("Selezionare un attrezzo con il quale è stato la specie che stai rigettando.", "Rigetto", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                } else {
                    ((MainView) App.GB.pagina).cmdContinua.IsEnabled = true;
                    return true;
                }
            }
        }

        /// <summary>
        /// Applies only to species from the list: with App.GB.quantitaDispRigetto "5", a weight of
        /// 7 warns and returns false, while 5 passes; when adding a species every weight passes.
        /// </summary>
        private Boolean controlloQuantita(double pesoSpecieRigetto) {
            if (App.GB.aggiungiSpecie == false) {
                double kgDispRigetto = Convert.ToDouble(App.GB.quantitaDispRigetto);
                if (pesoSpecieRigetto > kgDispRigetto && pesoSpecieRigetto > 0) {
                    MessageBoxEx.Show("Quantità inserita errata: il numero deve essere compreso tra 1 e la quantità che si ha a disposizione.", "Rigetto", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            return true;
        }

        private void cmdCerca_Click(object sender, RoutedEventArgs e) {
            App.GB.specieRicercaFAO = false;
            cerca();
        }

        private void cmdCercaFAO_Click(object sender, RoutedEventArgs e) {
            App.GB.specieRicercaFAO=true;
            cerca();
        }

        /// <summary>
        /// Stores the typed weight in App.GB before leaving the screen for the species search.
        /// </summary>
        private void cerca() {
            App.GB.pesoSpecie = qntaRigetto.Text;
            if (Utility_di_validazione.LunghezzaTestoMin(tbNomeSpecie.Text, 2) == false)
                MessageBoxEx.Show("Inserire almeno due caratteri per la ricerca della specie.", "Rigetto", MessageBoxButton.OK, MessageBoxImage.Warning);
            else {
                App.GB.specieRicerca = tbNomeSpecie.Text;
                // This is the same title given to SetupPagina in the constructor.
                App.GB.paginaPrecedente = "Dichiarazione di Rigetto";
                ViewState.getInstance().getViewState_STATIC(path.SPECIE, "GDB", "vs=", App.GB.pagina);
            }
        }

        private void qntaRigetto_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // Any character that is not a digit cancels the keystroke, so signs and decimal
            // separators cannot be typed.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void tbNomeSpecie_LostFocus(object sender, RoutedEventArgs e) {
            if (tbNomeSpecie.Text.Length < 2) {
                tbNomeSpecie.BorderBrush = System.Windows.Media.Brushes.Red;
                cmdCerca.IsEnabled = false;
                cmdCercaFAO.IsEnabled = false;
            } else {
                // On focus loss the buttons are re-enabled only when App.GB.aggiornaSpecie is
                // false, unlike TextChanged, which always enables them.
                if (App.GB.aggiornaSpecie == false) {
                    tbNomeSpecie.BorderBrush = System.Windows.Media.Brushes.Navy;
                    cmdCerca.IsEnabled = true;
                    cmdCercaFAO.IsEnabled = true;
                }
            }
            controlloDatiOk(false);
        }

        private void tbNomeSpecie_TextChanged(object sender, TextChangedEventArgs e) {
            if (tbNomeSpecie.Text.Length < 2) {
                tbNomeSpecie.BorderBrush = System.Windows.Media.Brushes.Red;
                cmdCerca.IsEnabled = false;
                cmdCercaFAO.IsEnabled = false;
            } else {
                tbNomeSpecie.BorderBrush = System.Windows.Media.Brushes.Navy;
                cmdCerca.IsEnabled = true;
                cmdCercaFAO.IsEnabled = true;
            }
            // When a species is being added, this is what keeps Continua disabled while no species
            // code is set.
            controlloDatiOk(false);
        }

        private void cmdAnnullaSpecie_Click(object sender, RoutedEventArgs e) {
            App.GB.nomeSpecie = "";
            App.GB.codiceSpecie = "";
            // Emptying the text fires TextChanged, which turns the border red, disables the search
            // buttons and disables Continua.
            tbNomeSpecie.Text = "";
            tbNomeSpecie.IsReadOnly = false;
            tbNomeSpecie.IsEnabled = true;
        }

        private void qntaRigetto_TextChanged(object sender, TextChangedEventArgs e) {
            // Re-validates on every edit, so Continua follows the quantity as it is typed.
            controlloDatiOk(false);
        }

        private void cbxSottoTaglia_DropDownClosed(object sender, EventArgs e) {
            controlloDatiOk(false);
        }

        /// <summary>
        /// Re-validates when the gear list closes, since the gear is the last check in
        /// controlloDatiOk.
        /// </summary>
        private void cbAttrezzo_DropDownClosed(object sender, EventArgs e) {
            controlloDatiOk(false);
        }
    }
}//end namespace
