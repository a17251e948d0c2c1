/*
 * A WPF view splits the weight still to be labelled into whole containers of equal capacity and
 * adds one row describing them to the shared label list. The constructor reads that list and the
 * remaining weight from App.GB. Every edit of the weight or capacity field re-runs controlloQta
 * quietly, and that result enables or disables the add button. On click the fields are checked
 * again with messages shown, and the number of labels is computed and confirmed. The list and the
 * reduced remaining weight are then written back to App.GB before returning to the label detail
 * view. Main-view commands arrive through NewMessage, and the handler detaches itself on "Unload".
 */
using System;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer.businessLayer;
using System.Windows.Input;

namespace elneTo.components
{
    public partial class UserControlEtichetteMultiple : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Points to the same DataSet as App.GB.dsLista once the constructor runs, so rows added
        /// here go straight into the shared list.
        /// </summary>
        private DataSet dsListaDettagli = new DataSet();
        private DataTable table = new DataTable();
        /// <summary>
        /// Weight available when the view opened. It caps the weight field and is restored into
        /// wtEtichettabile on cancel.
        /// </summary>
        private decimal wtProParziale;
        /// <summary>
        /// Weight from which the confirmed total is subtracted to get what remains for the next
        /// entry.
        /// </summary>
        private decimal wtEtichettabile;

        public UserControlEtichetteMultiple()
        {
            InitializeComponent();
            // Stores the current view state as the back state before this view takes over.
            App.GB.BackViewState = App.GB.ViewState;
            ((elneTo.Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            elneTo.core.Webpart.SetupPagina(true, false, false, false, false, false, "", "Preparazione etichette multiple", "", "");
            dsListaDettagli = App.GB.dsLista;
            wtProParziale = Utility.ConverteToDecimal(App.GB.qtaEtichettabile);
            // Prefills the weight field with the whole labelable quantity.
            qta.Text = wtProParziale + "";
            wtEtichettabile = wtProParziale;
        }

        /// <summary>
        /// Only "Indietro" and "Unload" act here. "Unload" detaches this handler from the parent
        /// page's controller so it stops receiving commands.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
                return;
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
                if (App.GB.paginaPadre != null) ((elneTo.Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                return;
            }
        }

        private void Indietro()
        {
            // Returns to the label detail view without touching App.GB.dsLista or
            // App.GB.qtaEtichettabile.
            ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.DETTAGLIOETICHETTE, "GDB", "vs=", App.GB.pagina);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Shows the species and weight text that the calling view left in App.GB.
            textSpeciePeso.Content = App.GB.specieEtiMultipla;
        }

        private void aggiungiEtichettaMultipla_Click(object sender, RoutedEventArgs e)
        {
            // Validates with messages shown. On failure the click does nothing further.
            if (controlloQta(false))
            {
                try
                {
                    // Both fields are parsed with Italian culture, so a comma is the decimal
                    // separator. A bad format lands in the FormatException handler below.
                    double qtaModificata = double.Parse(qta.Text, new CultureInfo("it-IT"));
                    double qtaContModificata = double.Parse(qtaCont.Text, new CultureInfo("it-IT"));
                    // Math.Floor keeps only whole containers.
                    // Example: 100/30 = 3.33 gives 3 labels; 100/40 = 2.5 gives 2; 100/60 = 1.67
                    // gives 1.
                    int rapp = Convert.ToInt32(Math.Floor(qtaModificata / qtaContModificata));
                    // The capacity is read again as an integer. Example: weight 100, capacity 30
                    // gives rapp 3 and peso 90.
                    int peso = rapp * Convert.ToInt32(qtaCont.Text);
                    // The remainder comes from the whole labelable weight, not from the typed
                    // weight. Example: wtEtichettabile 120, peso 90 gives 30.
                    decimal pesoRimanente = wtEtichettabile - peso;
                    string etichette = (rapp > 1 ? "etichette" : "etichetta");
                    string esemplare = "";
                    MessageBoxResult result = MessageBoxResult.None;
                    result = MessageBoxEx.Show("Il sistema sta preparando " + rapp + " " + etichette + " da " + qtaCont.Text + " kg l'una per un totale di " + peso + " kg ?", "Conferma", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    if (result == MessageBoxResult.OK)
                    {
                        if (!esemplare.Equals("") && !esemplare.Equals("0"))
                        {
                            string esemplari = (Convert.ToInt32(esemplare) > 1 ? "esemplari" : "esemplare");
                            dsListaDettagli.Tables[0].Rows.Add(new Object[] { (rapp == 1 ? "" : rapp + " ") + etichette + " da " + qtaCont.Text + " kg per un totale di " + peso + " kg e" + esemplare + " " + esemplari, peso, esemplare, rapp, Convert.ToInt32(qtaCont.Text) });
                        }
                        else
                        {
                            // Row values in order: description, total weight, esemplare, label
                            // count, capacity. This order must match the column order of the
                            // shared list's first table.
                            dsListaDettagli.Tables[0].Rows.Add(new Object[] { (rapp == 1 ? "" : rapp + " ") + etichette + " da " + qtaCont.Text + " kg per un totale di " + peso + " kg", peso, esemplare, rapp, Convert.ToInt32(qtaCont.Text) });

                        }
                        // Writes back the list and stores the remainder as text, which the next
                        // construction of this view reads as its starting weight.
                        App.GB.dsLista = dsListaDettagli;
                        App.GB.qtaEtichettabile = pesoRimanente.ToString();
                        ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.DETTAGLIOETICHETTE, "GDB", "vs=", App.GB.pagina);
                    }
                    else
                    {
                        // On cancel the capacity is cleared, so the next validation fails on the
                        // empty capacity and the add button stays disabled.
                        wtEtichettabile = wtProParziale;
                        qtaCont.Text = "";
                    }
                }
                catch (FormatException)
                {
                    MessageBoxEx.Show("Controllare il formato dei numeri. Usare la virgola per i decimali.", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                }
            }
        }

        /// <summary>
        /// Quiet validation on each change, only to enable or disable the add button.
        /// </summary>
        private void qtaCont_TextChanged(object sender, TextChangedEventArgs e)
        {
            controlloQta(true);
        }

        private void qta_TextChanged(object sender, TextChangedEventArgs e)
        {
            controlloQta(true);
        }

        private void qta_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marks as handled any typed text containing a non-digit, so the character never
            // reaches the box.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void qtaCont_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Disables the add button first and re-enables it only when every check passes. muto hides
        /// the messages for missing or invalid fields. The two range checks always show their
        /// message and also reset a field.
        /// </summary>
        private bool controlloQta(Boolean muto)
        {
            aggiungiEtichettaMultipla.IsEnabled = false;
            //verifica quantità da etichettare
            if (Utility_di_validazione.isEmpty(qta.Text))
            {
                if (!muto)
                    MessageBoxEx.Show("Il campo 'peso da etichettare' è un campo obbligatorio.", "Etichettatura multipla", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }
            else if (!Utility_di_validazione.ValoreFloatPositivo(qta.Text))
            {
                if (!muto)
                    MessageBoxEx.Show("La quantità del campo 'peso da etichettare' deve essere un valore numerico intero positivo.", "Etichettatura multipla", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }
            else if (Utility.ConverteToDecimal(qta.Text) > wtProParziale)
            {
                // An over-limit weight is replaced with the current labelable amount.
                qta.Text = wtEtichettabile + "";
                MessageBoxEx.Show("La quantità delle etichette non deve superare la quantità della partita presentata da etichettare, ossia " + wtProParziale + " kg.", "Etichettatura multipla", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }

            //verifiche contenitori: la capacità non deve superare il peso da etichettare
            else if (Utility_di_validazione.isEmpty(qtaCont.Text))
            {
                if (!muto)
                    MessageBoxEx.Show("Il 'campo capacità' è un campo obbligatorio.", "Etichettatura multipla", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }
            else if (!Utility_di_validazione.ValoreFloatPositivo(qtaCont.Text))
            {
                if (!muto)
                    MessageBoxEx.Show("Il campo 'Capacità' accetta soltanto numeri interi e positivi.", "Etichettatura multipla", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }
            else if (Utility.ConverteToDecimal(qta.Text) < Utility.ConverteToDecimal(qtaCont.Text))
            {
                qtaCont.Text = "";
                MessageBoxEx.Show("La capacità del contenitore non deve superare la quantità della partita presentata da etichettare, ossia " + wtProParziale + " kg.", "Etichettatura multipla", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }

            //fine verifiche
            aggiungiEtichettaMultipla.IsEnabled = true;
            // All checks passed: the button is enabled again.
            return true;
        }
    }
}
