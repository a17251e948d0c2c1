/*
 * Drives a form for entering one caught species of a fishing operation: a species name, a weight,
 * a trap-line share of that weight, and fish counts for four particular species names. The
 * constructor subscribes MessageHandler to the main view's NewMessage event, so the host's
 * Continua, Indietro and Unload commands reach Conferma, Indietro and the unsubscription.
 * UserControl_Loaded fills the fields from App.GB values and sets editability and visibility.
 * Every text and focus handler then reruns controlloDatiOk(false), which quietly turns the main
 * view's Continua button on or off. Conferma runs the same check with messages shown, then updates
 * or inserts the row through fspe and navigates to the species list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using elneTo.dataLayer;

namespace elneTo.components
{
    public partial class UserControlSpeciePesca : UserControl
    {
        /// <summary>
        /// Data-layer object that Conferma uses for the update, the insert and the duplicate check.
        /// </summary>
        DL_MV2JFSPE fspe = new DL_MV2JFSPE();
        /// <summary>
        /// Recent species loaded in UserControl_Loaded; it becomes listBox1's DataContext only when
        /// the result has at least one table.
        /// </summary>
        System.Data.DataSet ds;

        public UserControlSpeciePesca()
        {
            InitializeComponent();
            
            // Saves the current view state so that listBox1_SelectionChanged can navigate back to
            // it after a recent species is picked.
            App.GB.BackViewState = App.GB.ViewState;
            (App.GB.pagina as Views.MainView).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            core.Webpart.SetupPagina(true, false, false, true, false, false,"", "Dichiarazione di Operazione di Pesca", "", "");
            // Both required fields start with a red border; tbPeso_TextChanged and
            // tbNomeSpecie_TextChanged switch them to navy once they hold text.
            tbPeso.BorderBrush = Brushes.Red;
            tbNomeSpecie.BorderBrush = Brushes.Red;
        }

        /// <summary>
        /// Maps host commands to actions. Aux is ignored, and Unload detaches this handler from the
        /// parent page's NewMessage event when a parent page is set; any other message does
        /// nothing.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua") Conferma();
            else if (message == "Indietro") Indietro();
            else if (message == "Aux") return;
            else if (message == "Unload")
              if (App.GB.paginaPadre != null)
                (App.GB.paginaPadre as Views.MainView).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
        }

        /// <summary>
        /// Fills the fields from App.GB values, then sets editability, focus and visibility, and
        /// ends with a silent validation so Continua matches the loaded values.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
		
		    tbNomeSpecie.Text = App.GB.nomeSpecie;
            tbPeso.Text = App.GB.pesoSpecie;
            tbPesoDiCui.Text = App.GB.pesoSpecieTL;
			numSpe.Text = App.GB.numeroSpecie;
            numSpeDiCui.Text = App.GB.numeroSpecieTL;
                        
            // When the catch is not being modified, the sub-size combo falls back to its first
            // entry if nothing is selected yet.
            if (!App.GB.isModificaPescata)
                if (cbxSottoTaglia.SelectedIndex == -1)          
                    cbxSottoTaglia.SelectedIndex = 0;

            // If the result has no tables, listBox1 keeps whatever DataContext it already had.
            ds = businessLayer.Utility.selectUltimeSpecie("MV2JFSPE", App.GB.tonnoRosso, false);
            if (ds.Tables.Count != 0)
                listBox1.DataContext = ds;
          
            // Updating an existing species locks the choice of species: the name, both search
            // buttons, the recent list, the cancel button and the sub-size combo stay fixed. The
            // combo shows the stored sottoTaglia flag, index 1 when true and 0 otherwise.
            if (App.GB.aggiornaSpecie)
            {
                tbNomeSpecie.IsReadOnly = true;
                cmdCercaSpecie.IsEnabled = false;
                cmdCercaFAO.IsEnabled = false;
                listBox1.Visibility = Visibility.Hidden;
                label4.Visibility = Visibility.Hidden;
                cbxSottoTaglia.IsEnabled = false;
                if (App.GB.sottoTaglia)
                    cbxSottoTaglia.SelectedIndex = 1;
                else cbxSottoTaglia.SelectedIndex = 0;
                cmdAnnullaSpecie.IsEnabled = false;
            }
            else
            {
                if (cbxSottoTaglia.SelectedIndex == -1) cbxSottoTaglia.SelectedIndex = 0; 
            }

            if (tbPeso.Text.Length>0 && tbNomeSpecie.IsEnabled)
                tbNomeSpecie.Focus();

            // A name that is already filled in means a species was chosen, so the name and search
            // buttons are disabled and focus goes to the weight. An empty name enables typing
            // again.
            if (tbNomeSpecie.Text.Length > 0)
            {
                tbNomeSpecie.IsEnabled = false;
                cmdCercaSpecie.IsEnabled = false;
                cmdCercaFAO.IsEnabled = false;
                tbPeso.Focus();
            }
            else
            {
                tbNomeSpecie.IsEnabled = true;
                tbNomeSpecie.Focus();            
            }

            // Counts are requested only for these four exact display strings. Any other text,
            // including a different spelling, collapses the count panel, and controlloDatiOk then
            // skips the count checks.
            if (tbNomeSpecie.Text.Equals("Pesce spada - SWO") || tbNomeSpecie.Text.Equals("Pesce spada")
                || tbNomeSpecie.Text.Equals("Tonno rosso - BFT") || tbNomeSpecie.Text.Equals("Tonno rosso"))
            {
                stackPanelNumSpe.Visibility = Visibility.Visible;
                // The trap-line count appears only when attrezzoConTrapline is "S" and the gear
                // code is "LLD". The same test below controls the trap-line weight field.
                if (App.GB.attrezzoConTrapline == "S" && App.GB.codiceAttrezzo == "LLD")
                {
                    numSpeLabel2.Visibility = Visibility.Visible;
                    numSpeDiCui.Visibility = Visibility.Visible;
                }
                    
                else
                {
                    numSpeLabel2.Visibility = Visibility.Collapsed;
                    numSpeDiCui.Visibility = Visibility.Collapsed;
                }
            }
            else
                stackPanelNumSpe.Visibility = Visibility.Collapsed;

            if (App.GB.attrezzoConTrapline == "S" && App.GB.codiceAttrezzo == "LLD")
            {
                lblDicui.Visibility = Visibility.Visible;
                tbPesoDiCui.Visibility = Visibility.Visible;
            }
            else
            {
                lblDicui.Visibility = Visibility.Collapsed;
                tbPesoDiCui.Visibility = Visibility.Collapsed;
            }
   
            controlloDatiOk(false);           
        }

        /// <summary>
        /// Runs the checks in order and returns false at the first failure, showing its message
        /// only when noMute is true. Continua is disabled on entry and enabled again only when
        /// every check passes. Example: weight 50 with trap-line weight 60 fails at the comparison
        /// and leaves Continua off.
        /// </summary>
        private bool controlloDatiOk(bool noMute)
        {
            (App.GB.pagina as Views.MainView).cmdContinua.IsEnabled = false;
           
            // The species code is what counts here, not the name box: the check fails until a
            // species has been picked through search or the recent list.
            if (App.GB.codiceSpecie.Equals(""))
            {
                if (noMute)
                    MessageBoxEx.Show("Attenzione ricercare una Specie.", "Inserimento Specie",
                                     MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }
            else if (!dataLayer.businessLayer.Utility_di_validazione.ValoreInteroPositivoMaggioreDiZero(tbPeso.Text.Trim()))
            {
                if (noMute) 
                    MessageBoxEx.Show("Inserire un numero intero positivo per il Peso.", "Inserimento Specie",
                                     MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }
            else if (!dataLayer.businessLayer.Utility_di_validazione.LunghezzaTestoMax(tbPeso.Text.Trim(), 10))
            {
                if (noMute) 
                    MessageBoxEx.Show("Inserire un valore per il peso che non superi i 10 caratteri.", "Inserimento Specie",
                                     MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }
            else if (tbPesoDiCui.Visibility==Visibility.Visible)
            {
                if (!dataLayer.businessLayer.Utility_di_validazione.ValoreInteroPositivo(tbPesoDiCui.Text.Trim()))
                {
                    if (noMute)
                       MessageBoxEx.Show("Inserire un numero intero positivo per il di cui del Peso con Trap Line.", "Inserimento Specie",
                                     MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    return false;
                }
                else if (!dataLayer.businessLayer.Utility_di_validazione.LunghezzaTestoMax(tbPesoDiCui.Text.Trim(), 10))
                {
                    if (noMute)
                        MessageBoxEx.Show("Inserire un valore per il peso di cui con Trap Line che non superi i 10 caratteri.", "Inserimento Specie",
                                     MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    return false;
                }
                else
                {
                    // The trap-line part must not exceed the total weight: 30 of 40 passes and 45
                    // of 40 fails.
                    if (Int32.Parse(tbPesoDiCui.Text) > Int32.Parse(tbPeso.Text))
                    {
                        if (noMute)
                            MessageBoxEx.Show("Il valore del peso catturato con Trap Line non può essere superiore al peso totale.", "Inserimento Specie",
                                         MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                        return false;
                    }
                }
               
            }
            

            //controllo di numSpe  
            if (stackPanelNumSpe.Visibility == Visibility.Visible)
            {
                // Empty or non-numeric count fields fail without a message, even when noMute is true.
                int numSpeInt;
                if (!Int32.TryParse(numSpe.Text, out numSpeInt)) return false;

                if (numSpeDiCui.Visibility == Visibility.Visible)
                {
                    int numSpeDiCuiInt;
                    if (!Int32.TryParse(numSpeDiCui.Text, out numSpeDiCuiInt))
                    {
                        return false;
                    }
                    else
                    {
                        // The count follows the same rule as the weight: the trap-line count may
                        // equal the total but not exceed it, so 5 of 5 passes and 6 of 5 fails.
                        if (numSpeDiCuiInt > numSpeInt)
                        {
                            if (noMute)
                                MessageBoxEx.Show("Il valore del peso catturato con Trap Line non può essere superiore al peso totale.", "Inserimento Specie",
                                             MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                            return false;
                        }
                    }
                }
            }



            (App.GB.pagina as Views.MainView).cmdContinua.IsEnabled = true;
            return true;
        }

        /// <summary>
        /// Plain name search. cmdCercaFAO_Click sets the FAO flag to true instead, and both go
        /// through cerca.
        /// </summary>
        private void cmdCercaSpecie_Click(object sender, RoutedEventArgs e)
        {
            App.GB.specieRicercaFAO = false;
            cerca();
        }

        /// <summary>
        /// Stores the search text and the page to return to, then navigates to the species search
        /// view. With fewer than two characters it only shows a warning and stays on this form.
        /// </summary>
        private void cerca()
        {
            if (!dataLayer.businessLayer.Utility_di_validazione.LunghezzaTestoMin(tbNomeSpecie.Text, 2))
                MessageBoxEx.Show("Inserire almeno due caratteri per la ricerca della specie.", "Inserimento Specie",
                                   MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            else
            {
                App.GB.specieRicerca = tbNomeSpecie.Text;
                App.GB.paginaPrecedente = "Operazione di Pesca";
                elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.SPECIE, "GDB", "vs=", App.GB.pagina);
            }
        }
        
        private void cmdCercaFAO_Click(object sender, RoutedEventArgs e)
        {
            App.GB.specieRicercaFAO = true;
            cerca();
        }

        /// <summary>
        /// Validates with messages shown. In every passing case it then navigates to the species
        /// list, including when the duplicate warning was shown.
        /// </summary>
        private void Conferma()
        {
            bool sottotaglia = false;
            if (controlloDatiOk(true))
            {
                // The sub-size flag depends on the combo's displayed text, so it must match this
                // exact string, dash character included.
                if (cbxSottoTaglia.Text.Equals("BMS–Sottotaglia")) sottotaglia = true; else sottotaglia = false;
                string numSpeVal = numSpe.Text;
                string numSpeDiCuiVal = numSpeDiCui.Text;
                // In update mode the existing row is written and the flag is cleared, so the next
                // entry starts as an insert.
                if (App.GB.aggiornaSpecie)
                {
                    fspe.update(App.GB.progressivoPescata, App.GB.codiceSpecie, tbPeso.Text, sottotaglia,
                        App.GB.zonaFAOSpeciePescata, App.GB.areaGSASpeciePescata, numSpe.Text, tbPesoDiCui.Text, numSpeDiCui.Text);
                        App.GB.aggiornaSpecie = false;                        
                }
                else
                {
                    // The duplicate check is given the species code, the catch number and the
                    // sub-size flag.
                    if (fspe.speciePresente(App.GB.codiceSpecie, App.GB.progressivoPescata, sottotaglia))
                        MessageBoxEx.Show("Attenzione specie già presente.", "Inserimento Specie",
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    else
                        fspe.insert(App.GB.ir, App.GB.progressivoPescata, App.GB.codiceSpecie,
                            tbPeso.Text, numSpeVal, null, null, null, null, App.GB.codiceAttrezzo, null, sottotaglia,
                            App.GB.zonaFAOSpeciePescata, App.GB.areaGSASpeciePescata,
                            tbPesoDiCui.Text, numSpeDiCuiVal);
                }
                elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.LISTASPECIEPESCA, "GDB", "vs=", App.GB.pagina);
            }
        }

        /// <summary>
        /// Clears the chosen species, its name and the update flag before going back to the species
        /// list.
        /// </summary>
        private void Indietro()
        {
            App.GB.codiceSpecie = "";
            App.GB.nomeSpecie = "";
            App.GB.aggiornaSpecie = false;
            elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.LISTASPECIEPESCA, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Picking a recent species sets the code and name, then reloads the view that the
        /// constructor saved in BackViewState. A null selection is ignored.
        /// </summary>
        private void listBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            System.Data.DataRowView dr = (System.Data.DataRowView)listBox1.SelectedItem;
            
            if (dr != null) 
            {
                App.GB.codiceSpecie = dr["SN"].ToString();
                App.GB.nomeSpecie = dr["NAME"].ToString();
                tbNomeSpecie.Text = App.GB.nomeSpecie;
                elneTo.core.ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
            }
        }

        /// <summary>
        /// Applies the same border and button rules as tbNomeSpecie_TextChanged, except in update
        /// mode, where a name of two or more characters leaves the border and buttons as they are.
        /// </summary>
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

        
        private void tbPeso_LostFocus(object sender, RoutedEventArgs e)
        {
            controlloDatiOk(false);
        }

        /// <summary>
        /// The border is red only while the box is empty; controlloDatiOk still decides whether
        /// Continua is enabled.
        /// </summary>
        private void tbPeso_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbPeso.Text.Length == 0)
                tbPeso.BorderBrush = Brushes.Red;
            else
                tbPeso.BorderBrush = Brushes.Navy;
            controlloDatiOk(false);
        }

        /// <summary>
        /// Drops the chosen species so that a new search is needed. Setting Text to "" fires
        /// tbNomeSpecie_TextChanged, and its silent check then fails on the empty code and disables
        /// Continua.
        /// </summary>
        private void cmdAnnullaSpecie_Click(object sender, RoutedEventArgs e)
        {
            App.GB.nomeSpecie = "";
            App.GB.codiceSpecie = "";
            tbNomeSpecie.Text = "";
            tbNomeSpecie.IsReadOnly = false;
            tbNomeSpecie.IsEnabled = true;
        }

        /// <summary>
        /// Rejects any typed text that contains a non-digit, so "-" or "." never reach the box. The
        /// numSpe, numSpeDiCui and tbPesoDiCui handlers apply the same rule.
        /// </summary>
        private void tbPeso_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Editing a count runs the silent check again so Continua follows it, as the other
        /// TextChanged and LostFocus handlers do.
        /// </summary>
        private void numSpe_TextChanged(object sender, TextChangedEventArgs e)
        {
            controlloDatiOk(false);
        }

        private void numSpe_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void numSpeDiCui_TextChanged(object sender, TextChangedEventArgs e)
        {
            controlloDatiOk(false);
        }

        private void tbPesoDiCui_TextChanged(object sender, TextChangedEventArgs e)
        {
            controlloDatiOk(false);
        }

        private void numSpeDiCui_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void tbPesoDiCui_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void tbPesoDiCui_LostFocus(object sender, RoutedEventArgs e)
        {
            controlloDatiOk(false);
        }
        
    }
}
