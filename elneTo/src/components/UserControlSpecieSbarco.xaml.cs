/*
 * Records the landed quantity of one species. The constructor hooks MessageHandler to the main
 * view's commands and shows the species name and weight taken from App.GB. Continua is enabled
 * whenever the box is non-empty, and the full checks run only in Conferma. Conferma reads the
 * stored weight of the species through lspe, subtracts the typed amount, writes both values back
 * and returns to the landing species list.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace elneTo.components
{
    public partial class UserControlSpecieSbarco : UserControl
    {
         dataLayer.DL_MV2JLSPE lspe = new dataLayer.DL_MV2JLSPE();
        public UserControlSpecieSbarco()
        {
            InitializeComponent();

            (App.GB.pagina as Views.MainView).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            elneTo.core.Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Sbarco", "AGGIUNGI SPECIE", "");
            // Saves the current view state in BackViewState, as the catch form does.
            App.GB.BackViewState = App.GB.ViewState;
            label2.Content = App.GB.nomeSpecie;
            textBox1.Text = App.GB.pesoSpecie;
        }

        /// <summary>
        /// Same dispatch as the catch form: Continua confirms, Indietro goes back, Aux is ignored,
        /// and Unload detaches from the parent page when one is set.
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
        /// Clears the chosen species and the update flag before returning to the landing species
        /// list.
        /// </summary>
        private void Indietro()
        {
            App.GB.codiceSpecie = "";
            App.GB.aggiornaSpecie = false;
            elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.LISTASPECIESBARCO, "GDB", "vs=", App.GB.pagina);
        }

        private void Conferma() 
        { 
            if (controlloDatiOk())
            {
                //bisogna recuperare peso tot e sottrarre peso sbarcato con peso pescato e aggiornare campo                     
                int pesoche= System.Convert.ToInt32(lspe.selectPesoSpecie(App.GB.codiceSbarco, App.GB.codiceSpecie));

                // The landed amount may not exceed the stored weight. Example: stored 100 with 30
                // typed saves 30 and a remainder of "70"; with 100 typed the remainder becomes
                // null; with 120 typed the warning is shown and nothing is saved.
                if (System.Convert.ToInt32(textBox1.Text) <= pesoche)
                {
                    int newpesoche = pesoche - System.Convert.ToInt32(textBox1.Text);
                    string tot;
                    if (newpesoche == 0)
                        tot = null;
                    else tot = newpesoche.ToString();
                    lspe.updateOLD(App.GB.codiceSbarco, App.GB.codiceSpecie, textBox1.Text, tot);
                    App.GB.codiceSpecie = "";
                    elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.LISTASPECIESBARCO, "GDB", "vs=", App.GB.pagina);
                }
                else
                    MessageBoxEx.Show("Attenzione non è possibile sbarcare una quantità di pesce superiore a quella pescata.", "Errore",
                                 MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure, each with its own message:
        /// empty, then not an integer or longer than 10 characters, then negative.
        /// </summary>
        private bool controlloDatiOk()
        {
            if (textBox1.Text.Trim().Equals(""))
            {
                MessageBoxEx.Show("Inserire un valore numerico per il peso", "Errore",
                                 MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }
            else if (!dataLayer.businessLayer.Utility_di_validazione.ValoreIntero(textBox1.Text)
                || !dataLayer.businessLayer.Utility_di_validazione.LunghezzaTestoMax(textBox1.Text, 10))
            {
                MessageBoxEx.Show("Inserire un valore numerico intero per il peso che non superi i 10 caratteri","Errore",
                                 MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }
            else if (System.Convert.ToInt32(textBox1.Text.Trim()) < 0)
            {
                MessageBoxEx.Show("Impossibile inserire una quantità negativa", "Errore",
                                 MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }
            else
            {
                return true;  
            }
        }

        /// <summary>
        /// Rejects typed text that contains a non-digit, so signs and decimal points can't be
        /// typed.
        /// </summary>
        private void textBox1_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Only emptiness is tested here; format and range are left to controlloDatiOk at
        /// confirmation.
        /// </summary>
        private void textBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (textBox1.Text.Length > 0)
                (App.GB.pagina as Views.MainView).cmdContinua.IsEnabled = true;
            else
                (App.GB.pagina as Views.MainView).cmdContinua.IsEnabled = false;

        }
    }
}
