/*
 * Entry form for one sensitive-species record tied to the current haul
 * (App.GB.progressivoPescata). The constructor subscribes to the main view's NewMessage, and its
 * "Continua", "Indietro" and "Unload" messages drive confirmation, going back and unsubscribing.
 * Loading fills the species, state and action combos and, in update mode, prefills every field
 * from App.GB. Most input events rerun AbilitaConferma, which toggles the main view's Continua
 * button. Conferma validates with controlloDatiOk, then inserts or updates through DL_MV2JFSPE
 * depending on App.GB.aggiornaSpecie, and navigates to the sensitive-species list. All shared
 * state lives in App.GB fields.
 */
using elneTo.core;
using elneTo.dataLayer;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;


namespace elneTo.components
{
    /// <summary>
    /// Interaction logic for UserControlSpecieSensibili.xaml
    /// </summary>
    public partial class UserControlSpecieSensibili : UserControl
    {
        private DataSet ds;
        /// <summary>
        /// fspe performs the insert or update in Conferma; fgea supplies the gear code of the haul
        /// for isLLD.
        /// </summary>
        private DL_MV2JFSPE fspe = new DL_MV2JFSPE();
        private DL_MV2JFGEA fgea = new DL_MV2JFGEA();

        public UserControlSpecieSensibili()
        {
            InitializeComponent();

            App.GB.BackViewState = App.GB.ViewState;

            ((elneTo.Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;

            Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Operazione di Pesca", "", "");

            // Red borders mark the three required combos as unselected; the SelectionChanged
            // handlers switch each border to Navy once a value is chosen.
            cbSpecie.BorderBrush = Brushes.Red;
            cbStato.BorderBrush = Brushes.Red;
            cbAzione.BorderBrush = Brushes.Red;
        }


        /// <summary>
        /// Any message other than the three listed is ignored.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
                this.Conferma();
            }
            else if (message == "Indietro")
            {
                this.Indietro();
            }
            else if (message == "Unload")
            {
                if (App.GB.paginaPadre != null)
                    ((elneTo.Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        /// <summary>
        /// The combos must be populated before the SelectedValue assignments below, because
        /// SelectedValue only matches an existing CODE in the bound list.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            PopolaCombo();

            if (App.GB.aggiornaSpecie)
            {
                if (!string.IsNullOrEmpty(App.GB.codiceSpecie))
                    cbSpecie.SelectedValue = App.GB.codiceSpecie;
                if(!string.IsNullOrEmpty(App.GB.statoSpecie))
                    cbStato.SelectedValue = App.GB.statoSpecie;
                if(!string.IsNullOrEmpty(App.GB.azioneSpecie))
                    cbAzione.SelectedValue = App.GB.azioneSpecie;

                // "S" selects index 0, which Conferma later reads back as the text "SI"; any other
                // value selects index 1.
                if (App.GB.targhettaSpecieSensibile.Equals("S"))
                    cbTarghetta.SelectedIndex = 0;
                else
                    cbTarghetta.SelectedIndex = 1;

                if(App.GB.trapLineSpecieSensibile.Equals("S"))
                    TrapLine.IsChecked = true;
                else
                    TrapLine.IsChecked = false;

                tbNumSpe.Text = App.GB.numEsemplariSpecieSensibile.ToString();
                tbLunghezza.Text = App.GB.lunghezzaSpecieSensibile.ToString();
                tbPeso.Text = App.GB.pesoSpecie.ToString();
                tbCodice.Text = App.GB.codiceTarghettaSpecieSensibile.ToString();
            }

            // Runs after prefilling so that Continua reflects the loaded data and not the empty
            // form.
            AbilitaConferma();

            // This follows the same rule as cbTarghetta_DropDownClosed. When the tag choice is
            // index 1, the code box is cleared, including a code just prefilled in update mode.
            if (cbTarghetta.SelectedIndex == 0)
            {
                tbCodice.IsEnabled = true;
            }
            else
            {
                tbCodice.IsEnabled = false;
                tbCodice.Text = "";
            }

            // The trap-line section is shown only when the gear allows trap lines and the gear
            // code of the current haul is exactly "LLD".
            if (App.GB.attrezzoConTrapline == "S" && isLLD())
            {
                sp4.Visibility = Visibility.Visible;
            }
            else
            {
                sp4.Visibility = Visibility.Collapsed;
            }

        }
        /// <summary>
        /// Queries the data layer on every call; any code other than "LLD", including null, gives
        /// false.
        /// </summary>
        private Boolean isLLD()
        {
            string id_attrezzo = fgea.codiceAttrezzoPescata(App.GB.progressivoPescata);
            if (id_attrezzo == "LLD")
                return true;
            else
                return false;
        }

        /// <summary>
        /// If any of the three queries returns a DataSet with no tables, it throws, and the
        /// exception propagates out of UserControl_Loaded. Each combo is left unselected so the
        /// user must choose explicitly.
        /// </summary>
        private void PopolaCombo()
        {
            DL_MV2JSPECSENS db = new DL_MV2JSPECSENS();
            DataSet dslocal = db.select();
            if (dslocal.Tables.Count != 0)
            {
                popolaComboBox(cbSpecie, dslocal);
                cbSpecie.SelectedIndex = -1;
            }
            else
            {
                throw new Exception("Errore durante il recupero delle informazioni sulla Specie Sensibili");
            }

            DataSet dslocal1 = db.selectStato();
            if (dslocal1.Tables.Count != 0)
            {
                popolaComboBox(cbStato, dslocal1);
                cbStato.SelectedIndex = -1;
            }
            else
            {
                throw new Exception("Errore durante il recupero delle informazioni sullo stato delle Specie Sensibili");
            }

            DataSet dslocal2 = db.selectAzione();
            if (dslocal2.Tables.Count != 0)
            {
                popolaComboBox(cbAzione, dslocal2);
                cbAzione.SelectedIndex = -1;
            }
            else
            {
                throw new Exception("Errore durante il recupero delle informazioni sull'azione delle Specie Sensibili");
            }

            // The tag combo also starts unselected, which keeps Continua disabled until a choice
            // is made.
            cbTarghetta.SelectedIndex = -1;
        }

        /// <summary>
        /// Binds the first table's DefaultView, showing the NAME column and using CODE as the
        /// selected value. If the table lacks either column, the Columns indexer returns null and
        /// the ToString call throws.
        /// </summary>
        private void popolaComboBox(ComboBox cb, DataSet ds)
        {
            cb.ItemsSource = ds.Tables[0].DefaultView;
            cb.DisplayMemberPath = ds.Tables[0].Columns["NAME"].ToString();
            cb.SelectedValuePath = ds.Tables[0].Columns["CODE"].ToString();
        }

        /// <summary>
        /// Disables Continua first, then re-enables it only if species, tag, state and action are
        /// selected and the count is non-empty. Weight, length and tag code are not required here.
        /// For example, if all combos are chosen but the count is blank, the button stays disabled.
        /// </summary>
        private void AbilitaConferma()
        {
            ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = false;

            if (cbSpecie.SelectedIndex == -1)
                return;

            if (cbTarghetta.SelectedIndex == -1)
                return;

            if (cbStato.SelectedIndex == -1)
                return;
            
            if (tbNumSpe.Text.Length == 0)
                return;

            if (cbAzione.SelectedIndex == -1)
                return;

            ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;

        }

        /// <summary>
        /// Returns the CODE of the selected row, or "" when nothing is selected, which
        /// controlloDatiOk treats as missing.
        /// </summary>
        private string recuperaCodice(ComboBox cb)
        {
            string recuperaCodice = "";
            DataRowView row = (DataRowView)cb.SelectedItem;
            if (row != null)
            {
                recuperaCodice = row["CODE"].ToString();
            }
            return recuperaCodice;
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure returns false; the message box
        /// appears only when noMute is true. Continua is disabled during the check and re-enabled
        /// only on success.
        /// </summary>
        private bool controlloDatiOk(bool noMute)
        {
            ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = false;

            string specie = recuperaCodice(cbSpecie);
            string stato = recuperaCodice(cbStato);
            string azione = recuperaCodice(cbAzione);

            if (specie.Equals(""))
            {
                if (noMute)
                    MessageBoxEx.Show("Attenzione selezionare una Specie Sensibile.", "Inserimento Specie", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }
            else if (stato.Equals(""))
            {
                if (noMute)
                    MessageBoxEx.Show("Attenzione selezionare la condizione della Specie Sensibile.", "Inserimento Specie", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }
            else if (!elneTo.dataLayer.businessLayer.Utility_di_validazione.LunghezzaTestoMax((tbCodice.Text).Trim(), 50))
            {
                if (noMute)
                    MessageBoxEx.Show("Inserire un valore per il Coddice Targhetta che non superi i 50 caratteri.", "Inserimento Specie", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }
            else
            {
                short nPeso;
                short nLung;
                // Weight and length are optional: blank text passes. Otherwise the value must
                // parse as Int16 and be greater than 0. For example, "0" is rejected, and "40000"
                // fails because it exceeds 32767.
                if (!string.IsNullOrWhiteSpace(tbPeso.Text) && (!Int16.TryParse(tbPeso.Text.Trim(), out nPeso) || nPeso <= 0))
                {
                    if (noMute)
                        MessageBoxEx.Show("Inserire un valore numerico valido per il Peso (>0).", "Inserimento Specie", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    return false;
                }
                else if (!string.IsNullOrWhiteSpace(tbLunghezza.Text) && (!Int16.TryParse(tbLunghezza.Text.Trim(), out nLung) || nLung <= 0))
                {
                    if (noMute)
                        MessageBoxEx.Show("Inserire un valore numerico valido per la Lunghezza (>0).", "Inserimento Specie", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    return false;
                }
                else if (azione.Equals(""))
                {
                    if (noMute)
                        MessageBoxEx.Show("Attenzione selezionare l'azione della Specie Sensibile.", "Inserimento Specie", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    return false;
                }
                else
                {
                    ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
                    return true;
                }
            }
        }

        /// <summary>
        /// If validation fails, nothing is saved and the screen stays open. Count, length and
        /// weight are passed to the data layer as raw text.
        /// </summary>
        private void Conferma()
        {
            if (controlloDatiOk(true))
            {
                string specie = recuperaCodice(cbSpecie);
                string stato = recuperaCodice(cbStato);
                string azione = recuperaCodice(cbAzione);
                string standBy = "";
                // The tag flag comes from the displayed text, not the index: "SI" maps to "S", and
                // anything else maps to "N".
                if (cbTarghetta.Text.Equals("SI"))
                    standBy = "S";
                else
                    standBy = "N";
                string codiceTarghetta = tbCodice.Text;
                string num_esemplari = tbNumSpe.Text;
                string lunghezza = tbLunghezza.Text;
                string trap_line = "N";
                // IsChecked is a nullable bool, so an indeterminate (null) state counts as "N".
                if (TrapLine.IsChecked == true)
                    trap_line = "S";


                // In update mode the species code comes from the combo, as in insert mode. The
                // flag is then cleared so the next opening of the screen starts a new
                // insert.
                if (App.GB.aggiornaSpecie)
                {
                    fspe.updateSensibile(App.GB.idSpecieSensibile, App.GB.progressivoPescata, specie, tbPeso.Text, num_esemplari, lunghezza, stato, standBy, codiceTarghetta, App.GB.zonaFAOSpeciePescata, App.GB.areaGSASpeciePescata, trap_line, azione);
                    App.GB.aggiornaSpecie = false;
                }
                else
                {
                    // An insert is keyed by App.GB.ir plus the haul; the update above uses
                    // App.GB.idSpecieSensibile for the existing row.
                    fspe.insertSensibile(App.GB.ir, App.GB.progressivoPescata, specie, tbPeso.Text, num_esemplari, lunghezza, stato, standBy, codiceTarghetta, App.GB.zonaFAOSpeciePescata, App.GB.areaGSASpeciePescata, trap_line, azione);
                }

                // Navigation happens only after a successful save.
                ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.LISTASPECIESENSIBILI, "GDB", "vs=", App.GB.pagina);
            }
        }

        /// <summary>
        /// Clears the selected species and the update flag so the next opening starts as an empty
        /// insert, then returns to the list without saving.
        /// </summary>
        private void Indietro()
        {
            App.GB.codiceSpecie = "";
            App.GB.nomeSpecie = "";

            App.GB.aggiornaSpecie = false;
            
            ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.LISTASPECIESENSIBILI, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// The border is red while nothing is selected and Navy otherwise; the species and action
        /// handlers below apply the same rule.
        /// </summary>
        private void cbStato_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            int i = cb.SelectedIndex;

            if (i < 0)
                cb.BorderBrush = Brushes.Red;
            else
                cb.BorderBrush = Brushes.Navy;

            AbilitaConferma();
        }

        private void cbSpecie_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            int i = cb.SelectedIndex;

            if (i < 0)
                cb.BorderBrush = Brushes.Red;
            else
                cb.BorderBrush = Brushes.Navy;

            AbilitaConferma();
        }

        private void cbAzione_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            int i = cb.SelectedIndex;

            if (i < 0)
                cb.BorderBrush = Brushes.Red;
            else
                cb.BorderBrush = Brushes.Navy;

            AbilitaConferma();
        }

        /// <summary>
        /// Index 0 enables code entry. Any other choice disables the box and clears it, so Conferma
        /// sends an empty tag code.
        /// </summary>
        private void cbTarghetta_DropDownClosed(object sender, EventArgs e)
        {
            if (cbTarghetta.SelectedIndex == 0)
            {
                tbCodice.IsEnabled = true;
            }
            else
            {
                tbCodice.IsEnabled = false;
                tbCodice.Text = "";
            }
            AbilitaConferma();
        }

        private void cbStato_DropDownClosed(object sender, EventArgs e)
        {
            AbilitaConferma();
        }

        private void cbTarghetta_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void tbLunghezza_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        /// <summary>
        /// Rejects any typed text that contains a non-digit, which blocks minus signs and decimal
        /// separators. The same filter is used for weight and count. controlloDatiOk still parses
        /// the values, so out-of-range numbers are caught at confirmation.
        /// </summary>
        private void tbLunghezza_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void tbPeso_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void tbPeso_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void tbNumSpe_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void tbNumSpe_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void tbCodice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            
        }

        private void tbCodice_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        /// <summary>
        /// A generic DropDownClosed handler that only re-evaluates Continua.
        /// </summary>
        private void DropDownClosed(object sender, EventArgs e)
        {
            AbilitaConferma();
        }
    }

    /// <summary>
    /// A value and display-name pair for one action entry.
    /// </summary>
    public class AzioneItem
    {
        public string Value { get; set; }
        public string DisplayName { get; set; }
    }
}
