/*
 * Lets the user add or update one species caught in a fishing operation, entering its weight, its
 * count and the parts of each taken with trap line. State is shared through the global App.GB
 * object: UserControl_Loaded fills the boxes from it, the search buttons write the search text to
 * it before switching to the species search view, and Conferma reads the chosen species code, zone
 * and area from it. Every text edit reruns controlloDatiOk, which enables the main view's continue
 * button only while the data is valid. The main view's "Continua" and "Indietro" messages reach
 * MessageHandler, which the constructor subscribes.
 */
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using elneTo.Views;
using Newtonsoft.Json;
using System;
using System.Drawing.Printing;
using System.Net.Http;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Resources;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlTonnoRossoAltraSpeciePesca.xaml
    /// </summary>
    public partial class UserControlTonnoRossoAltraSpeciePesca : UserControl
    {
        /// <summary>
        /// Data-layer object used by Conferma for the duplicate check, the insert and the update.
        /// </summary>
        DL_MV2JFSPE fspe = new DL_MV2JFSPE();
        /// <summary>
        /// Base caption; the constructor appends "Tonno Rosso" when App.GB.tonnoRosso is "1", and
        /// the result is used as page title and as the caption of most warnings.
        /// </summary>
        string titolo = "Dichiarazione di Operazioni di Pesca ";
        public UserControlTonnoRossoAltraSpeciePesca()
        {
            InitializeComponent();

            if (App.GB.tonnoRosso.Equals("1" ))
                titolo += "Tonno Rosso";
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);

            // Sets up the host page with this control's title and "AGGIUNGI" as button text.
            Webpart.SetupPagina(true, false, false, true, false, false, "", titolo, "AGGIUNGI", "");
            // Keeps the current view state as the one to return to.
            App.GB.BackViewState = App.GB.ViewState;
        }

        /// <summary>
        /// Dispatches commands from the main view: "Continua" saves, "Indietro" goes back, "Aux" is
        /// ignored, and "Unload" detaches this handler from the parent page's controller.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
                Conferma();
                return;
            }
            else if (message == "Indietro")
            {
                Indietro();
                return;
            }
            else if (message == "Aux") { }
            else if (message == "Unload")
            {
                if (App.GB.paginaPadre != null)
                    ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
            }
        }

        /// <summary>
        /// Restores the name, weight and count values held in App.GB, which a search view or the
        /// species list may have set before this control opened.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            tbNomeSpecie.Text = App.GB.nomeSpecie;
            tbPeso.Text = App.GB.pesoSpecie;
            tbNSpe.Text = App.GB.numeroSpecie;

            tbPesoDiCui.Text = App.GB.pesoSpecieTL;
            numSpeDiCui.Text = App.GB.numeroSpecieTL;

            // In update mode the species cannot change, so the name box is locked, both search
            // buttons are hidden and the continue button reads "AGGIORNA SPECIE".
            if (App.GB.aggiornaSpecie)
            {
                tbNomeSpecie.IsReadOnly = true;
                cmdCerca.Visibility = Visibility.Hidden;
                cmdCercaFAO.Visibility = Visibility.Hidden;

                ((MainView)App.GB.pagina).cmdContinua.Content = "AGGIORNA SPECIE";
            }

            // A non-empty name means a species is already chosen, so name entry and search are
            // disabled; otherwise the cursor goes to the name box.
            if (tbNomeSpecie.Text.Length > 0)
            {
                tbNomeSpecie.IsEnabled = false;
                cmdCerca.IsEnabled = false;
                cmdCercaFAO.IsEnabled = false;
            }
            else
            {
                tbNomeSpecie.IsEnabled = true;
                tbNomeSpecie.Focus();
            }

            // The count panel appears only for swordfish, matched by exact text such as "Pesce
            // spada - SWO"; its visibility later decides whether controlloDatiOk checks the count.
            if (tbNomeSpecie.Text.Equals("Pesce spada - SWO") || tbNomeSpecie.Text.Equals("Pesce spada"))
            {
                stackPanelNumSpe.Visibility = Visibility.Visible;

                // The trap-line count is shown only when trap line is in use ("S") and the gear
                // code is "LLD".
                if (App.GB.attrezzoConTrapline == "S" && App.GB.codiceAttrezzo == "LLD")
                {
                    numSpeLabel2.Visibility = Visibility.Visible;
                    numSpeDiCui.Visibility = Visibility.Visible;
                }
                else
                {
                    numSpeLabel2.Visibility = Visibility.Hidden;
                    numSpeDiCui.Visibility = Visibility.Hidden;
                }
                    
            }
            else
            {
                stackPanelNumSpe.Visibility = Visibility.Hidden;
            }
            

            // The trap-line weight follows the same gear condition, whatever the species.
            if (App.GB.attrezzoConTrapline == "S" && App.GB.codiceAttrezzo == "LLD")
            {
                lblDicui.Visibility = Visibility.Visible;
                tbPesoDiCui.Visibility = Visibility.Visible;
            }
            else
            {
                lblDicui.Visibility = Visibility.Hidden;
                tbPesoDiCui.Visibility = Visibility.Hidden;
            }
                

            // Silent validation so the continue button starts in the right state.
            controlloDatiOk(false);
        }

        /// <summary>
        /// Disables the continue button, then runs the checks in order and returns false at the
        /// first failure, showing a warning only when noMute is true; every call in this file
        /// passes false, so it only drives the button. The button is re-enabled only when every
        /// check passes.
        /// </summary>
        private bool controlloDatiOk(bool noMute)
        {
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;

            

            // codiceSpecie stays empty until a species has been picked through the search view.
            if (App.GB.codiceSpecie.Equals(""))
            {
                if (noMute)
                    MessageBoxEx.Show("Attenzione ricercare una specie.",
                           titolo,
                           MessageBoxButton.OK,
                           MessageBoxImage.Warning,
                           TextAlignment.Center);
                return false;
            }
            else if (App.GB.codiceAttrezzo.Equals(""))
            {
                if (noMute)
                    MessageBoxEx.Show("Attenzione ricercare un attrezzo.",
                           titolo,
                           MessageBoxButton.OK,
                           MessageBoxImage.Warning,
                           TextAlignment.Center);
                return false;
            }
            else if (tbPeso.Text.Trim().Equals("") && tbNSpe.Text.Trim().Equals(""))
            {
                if (noMute)
                    MessageBoxEx.Show("Inserire un valore numerico per il peso o per il numero di specie.",
                           titolo,
                           MessageBoxButton.OK,
                           MessageBoxImage.Warning,
                           TextAlignment.Center);
                return false;
            }
            else if (!Utility_di_validazione.ValoreInteroPositivoMaggioreDiZero(tbPeso.Text.Trim()))
            {
                if(noMute)
                    MessageBoxEx.Show("Inserire un numero intero positivo per il peso.",
                           titolo,
                           MessageBoxButton.OK,
                           MessageBoxImage.Warning,
                           TextAlignment.Center);
                return false;
            }
            else if (!Utility_di_validazione.LunghezzaTestoMax(tbPeso.Text.Trim(), 10))
            {
                if (noMute)
                    MessageBoxEx.Show("Inserire un valore numerico intero per il peso che non superi i 10 caratteri.",
                                      titolo,
                                      MessageBoxButton.OK,
                                      MessageBoxImage.Warning,
                                      TextAlignment.Center);
                return false;
            }
            else
            {
                if (tbPesoDiCui.Visibility == Visibility.Visible)
                {
                    if (!Utility_di_validazione.ValoreInteroPositivo(tbPesoDiCui.Text.Trim()))
                    {
                        if (noMute)
                            MessageBoxEx.Show("Inserire un numero intero positivo per il di cui del Peso con Trap Line.",
                                   "Inserimento Specie",
                                   MessageBoxButton.OK,
                                   MessageBoxImage.Warning,
                                   TextAlignment.Center);
                        return false;
                    }
                    else if (!Utility_di_validazione.LunghezzaTestoMax(tbPesoDiCui.Text.Trim(), 10))
                    {
                        if (noMute)
                            MessageBoxEx.Show("Inserire un valore per il peso di cui con Trap Line che non superi i 10 caratteri.",
                                   "Inserimento Specie",
                                   MessageBoxButton.OK,
                                   MessageBoxImage.Warning,
                                   TextAlignment.Center);
                        return false;
                    } else if(int.Parse(tbPesoDiCui.Text) > int.Parse(tbPeso.Text))
                    {
                        if (noMute)
                            MessageBoxEx.Show("Il valore del peso catturato con Trap Line non può essere superiore al peso totale.",
                                   "Inserimento Specie",
                                   MessageBoxButton.OK,
                                   MessageBoxImage.Warning,
                                   TextAlignment.Center);
                        return false;
                    }
                }

                // Count checks run only while the swordfish count panel is visible.
                if (stackPanelNumSpe.Visibility == Visibility.Visible)
                {
                    // A blank count fails silently here, even when a weight has been given.
                    if (tbNSpe.Text.Length == 0) return false;
                    else if (!tbNSpe.Text.Trim().Equals(""))
                    {
                        // The count must be an integer of at most 10 characters.
                        if (!Utility_di_validazione.ValoreIntero(tbNSpe.Text) || !Utility_di_validazione.LunghezzaTestoMax(tbNSpe.Text, 10))
                        {
                            if (noMute)
                                MessageBoxEx.Show("Inserire un valore numerico intero per il numero di specie che non superi i 10 caratteri.",
                                                 titolo,
                                                 MessageBoxButton.OK,
                                                 MessageBoxImage.Warning,
                                                 TextAlignment.Center);
                            return false;
                        }
                        else if (Convert.ToInt32(tbNSpe.Text.Trim()) < 0)
                        {
                            if (noMute)
                                MessageBoxEx.Show("Impossibile inserire una quantità negativa per il numero di specie.",
                                                 titolo,
                                                 MessageBoxButton.OK,
                                                 MessageBoxImage.Warning,
                                                 TextAlignment.Center);
                            return false;
                        }
                    }

                    if (numSpeDiCui.Visibility == Visibility.Visible)
                    {
                        // An empty or non-numeric trap-line count also fails without a warning.
                        int numDiCui, numTot;
                        if(numSpeDiCui.Text.Length == 0)
                        {
                            return false;
                        }
                        else if(!int.TryParse(numSpeDiCui.Text, out numDiCui) || !int.TryParse(tbNSpe.Text, out numTot))
                        {
                            return false;
                        }
                        else if(numDiCui > numTot)
                        {
                            // Example: total count 5 with a trap-line count of 7 fails.
                            if (noMute)
                                MessageBoxEx.Show("Il valore del peso catturato con Trap Line non può essere superiore al peso totale.",
                                       "Inserimento Specie",
                                       MessageBoxButton.OK,
                                       MessageBoxImage.Warning,
                                       TextAlignment.Center);
                            return false;
                        }
                    }

                }

                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
                // All visible fields are valid; the continue button is now enabled.
                return true;
            }
        }

        /// <summary>
        /// Marks the search as by plain name before the shared search runs.
        /// </summary>
        private void cmdCerca_Click(object sender, RoutedEventArgs e)
        {
            // cerca specie
            App.GB.specieRicercaFAO = false;
            cerca();
        }

        /// <summary>
        /// Requires at least two characters, blocks bluefin tuna in tonno rosso mode, and otherwise
        /// stores the search text and the previous page label in App.GB before switching to the
        /// species search view.
        /// </summary>
        private void cerca()
        {
            if (!Utility_di_validazione.LunghezzaTestoMin(tbNomeSpecie.Text, 2))
                MessageBoxEx.Show(
                    "Inserire almeno due caratteri per la ricerca della specie.",
                    titolo,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning,
                    TextAlignment.Center);
            else
            {
                // ToUpper makes the match case-insensitive, so "bft" or "tonno rosso mediterraneo"
                // are both rejected.
                if (App.GB.tonnoRosso.Equals("1")  && (tbNomeSpecie.Text.ToUpper().Equals("BFT") || tbNomeSpecie.Text.ToUpper().Contains("TONNO ROSSO")))
                {
                    MessageBoxEx.Show(
                        "BFT (Tonno rosso) = Specie non consentita in aggiunta allo sbarco.",
                        titolo,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning,
                        TextAlignment.Center
                    );
                }
                else
                {
                    App.GB.specieRicerca = tbNomeSpecie.Text;
                    App.GB.paginaPrecedente = "Operazione di Pesca";
                    ViewState.getInstance().getViewState_STATIC(path.SPECIE, "GDB", "vs=", App.GB.pagina);
                }

            }
        }

        /// <summary>
        /// Same search as cmdCerca_Click, but flagged as a search by FAO name.
        /// </summary>
        private void cmdCercaFAO_Click(object sender, RoutedEventArgs e)
        {
            // cerca specie con nome FAO
            App.GB.specieRicercaFAO = true;
            cerca();
        }

        /// <summary>
        /// Saves only if the silent validation passes. Update mode rewrites the existing row;
        /// otherwise the species is inserted unless the duplicate check finds it. In every branch,
        /// including after the duplicate warning, the selection is cleared and the list view is
        /// shown.
        /// </summary>
        private void Conferma()
        {
            if (controlloDatiOk(false))
            {
                // The update passes the weight and count text as typed, plus the zone and area
                // held in App.GB.
                if (App.GB.aggiornaSpecie)
                {
                    // aggiornamento della specie
                    fspe.update(App.GB.progressivoPescata,
                                    App.GB.codiceSpecie,
                                    tbPeso.Text,
                                    false,
                                    App.GB.zonaFAOSpeciePescata,
                                    App.GB.areaGSASpeciePescata,
                                    tbNSpe.Text,
                                    tbPesoDiCui.Text,
                                    numSpeDiCui.Text
                                    );

                    // Leaves update mode so the next opening of this control starts as an insert.
                    App.GB.aggiornaSpecie = false;
                }
                else
                {
                    // controllo se la specie è gia presente
                    if (fspe.speciePresente(App.GB.codiceSpecie, App.GB.progressivoPescata, false))
                        MessageBoxEx.Show("Attenzione specie già presente",
                                           "Errore",
                                           MessageBoxButton.OK,
                                           MessageBoxImage.Warning,
                                           TextAlignment.Center
                                           );
                    else
                    {
                        // inseriamo la specie
                        fspe.insert(
                            App.GB.ir,
                            App.GB.progressivoPescata,
                            App.GB.codiceSpecie,
                            tbPeso.Text,
                            tbNSpe.Text,
                            null,
                            null,
                            null,
                            null,
                            App.GB.codiceAttrezzo,
                            null,
                            false,
                            App.GB.zonaFAOSpeciePescata,
                            App.GB.areaGSASpeciePescata,
                            tbPesoDiCui.Text,
                            numSpeDiCui.Text
                            );
                    }


                }
                // Clears the selection so the next Loaded does not show this species again.
                App.GB.codiceSpecie = "";
                App.GB.nomeSpecie = "";

                ViewState.getInstance().getViewState_STATIC(path.LISTASPECIEPESCATONNOROSSO, "GDB", "vs=", App.GB.pagina);

            }




        }

        /// <summary>
        /// Discards the selection and update mode, then returns to the species list without saving.
        /// </summary>
        private void Indietro()
        {
            App.GB.codiceSpecie = "";
            App.GB.nomeSpecie = "";

            App.GB.aggiornaSpecie = false;

            ViewState.getInstance().getViewState_STATIC(path.LISTASPECIEPESCATONNOROSSO, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Drops any typed input containing a character other than 0-9, which also blocks minus
        /// signs and decimal separators.
        /// </summary>
        private void tbPeso_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Same digit-only filter for the count.
        /// </summary>
        private void tbNSpe_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Clears the chosen species so another can be searched. Setting Text to "" fires
        /// tbNomeSpecie_TextChanged, which disables the search buttons and revalidates; because
        /// codiceSpecie was cleared first, the continue button ends up disabled.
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
        /// Marks names shorter than two characters in red and disables search. In update mode, a
        /// valid name leaves the border and buttons as they are.
        /// </summary>
        private void tbNomeSpecie_LostFocus(object sender, RoutedEventArgs e)
        {
            if (tbNomeSpecie.Text.Length < 2)
            {
                tbNomeSpecie.BorderBrush = Brushes.Red;
                cmdCerca.IsEnabled = false;
                cmdCercaFAO.IsEnabled = false;
            }
            else
            {
                if (!App.GB.aggiornaSpecie)
                {
                    tbNomeSpecie.BorderBrush = Brushes.Navy;
                    cmdCerca.IsEnabled = true;
                    cmdCercaFAO.IsEnabled = true;
                }
            }

            controlloDatiOk(false);
        }

        /// <summary>
        /// Same length rule as the lost-focus handler, but without the update-mode guard.
        /// </summary>
        private void tbNomeSpecie_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbNomeSpecie.Text.Length < 2)
            {
                tbNomeSpecie.BorderBrush = Brushes.Red;
                cmdCerca.IsEnabled = false;
                cmdCercaFAO.IsEnabled = false;
            }
            else
            {
                tbNomeSpecie.BorderBrush = Brushes.Navy;
                cmdCerca.IsEnabled = true;
                cmdCercaFAO.IsEnabled = true;
            }

            controlloDatiOk(false);
        }

        /// <summary>
        /// Each field edit revalidates so the continue button tracks the current input.
        /// </summary>
        private void tbPeso_TextChanged(object sender, TextChangedEventArgs e)
        {
            controlloDatiOk(false);
        }

        private void tbNSpe_TextChanged(object sender, TextChangedEventArgs e)
        {
            controlloDatiOk(false);
        }

        private void tbPesoDiCui_TextChanged(object sender, TextChangedEventArgs e)
        {
            controlloDatiOk(false);
        }

        /// <summary>
        /// Digit-only filter for the trap-line count.
        /// </summary>
        private void numSpeDiCui_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void numSpeDiCui_TextChanged(object sender, TextChangedEventArgs e)
        {
            controlloDatiOk(false);
        }

        /// <summary>
        /// Digit-only filter for the trap-line weight.
        /// </summary>
        private void tbPesoDiCui_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Revalidates when leaving the trap-line weight box.
        /// </summary>
        private void tbPesoDiCui_LostFocus(object sender, RoutedEventArgs e)
        {
            controlloDatiOk(false);
        }
    }
}
