/*
 * Drives a WPF form for the Comandante's name, surname, address, town, postal code, number and
 * country, tied to the tax code in App.GB.cf. On load the fields are prefilled from App.GB and the
 * country combo is filled from DL_MV2J_PAES. Every edit reruns controlloCampi, which enables the
 * main view's Continua button only while the five required text fields are nonblank. The main view
 * forwards toolbar messages to MessageHandler, which calls Conferma or Indietro. Conferma runs
 * both validation passes, replaces the stored record through DL_MV2J_COM, updates shared state and
 * the ship header, and navigates to the operations page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using log4net;
using log4net.Core;

using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using System.Data;
using System.Globalization;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlNuovoComandante.xaml
    /// </summary>
    public partial class UserControlNuovoComandante : System.Windows.Controls.UserControl
    {

        public UserControlNuovoComandante()
        {
            InitializeComponent();
            // Sets the shared exit mode to esciMaChiedi while this form is shown.
            App.GB.modoDiUscita = App.GlobalData.modiDiUscita.esciMaChiedi;
            ((elneTo.Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            Webpart.SetupPagina(true, true, false, true, false, false, "", "Anagrafica Comandante", "", "");
        }
        /// <summary>
        /// Routes a toolbar message by its exact text; "Aux" and any unlisted message do nothing.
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
                    ((elneTo.Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
                    break;
            }
        }

        public void Indietro()
        {
            // Goes back to the COMANDANTE page without saving anything.
            ViewState.getInstance().getViewState_STATIC(path.COMANDANTE, "GDB", "vs=", App.GB.pagina);
        }

        public void Conferma()
        {
            // Holds the SIGLA of the selected country once both validation passes succeed.
            String esito = "NULL";
            // The basic check only tests for blank required fields; the advanced check then tests
            // lengths, the CAP and the tax code, and shows its own message for each failure.
            if ( controlloCampi() ) {
                if (controlloCampiAvanzato()) { 
                    esito = this.cbStato.SelectedValue.ToString();
                    // An empty SIGLA stops the save with no message.
                    if (!esito.Equals(""))
                    {
                        // i valori stringa che passerò dovranno essere le chiavi
                        // elimino prima un eventuale comandante precedente
                        DL_MV2J_COM mV2J_COM = new DL_MV2J_COM(); 
                        // Deleting by App.GB.cf before inserting keeps at most one stored
                        // Comandante per tax code.
                        mV2J_COM.delete(App.GB.cf);
                        // The date is formatted as dd/MM/yyyy with the it-IT culture, and the
                        // third argument is the literal text "NULL", not a null reference.
                        mV2J_COM.insert(App.GB.cf, App.GB.gpsLocalTime.ToString("dd/MM/yyyy",new CultureInfo("it-IT")), "NULL", txtNome.Text, txtCognome.Text, txtIndirizzo.Text, esito, txtComune.Text, txtCAP.Text, txtNumero.Text);

                        // Updates the shared surname so the ship header built on the next line
                        // shows it in brackets under the ship's ir, name and plate.
                        App.GB.cognomeComandante = txtCognome.Text;
                        ((elneTo.Views.MainView)App.GB.pagina).txtDatiNave.Text = App.GB.ir + "\n" + App.GB.nomeNave + "\n" + App.GB.targa + "\n(" + App.GB.cognomeComandante + ")";
                        ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
                    }
                }
            } else
            {
                MessageBoxEx.Show("Inserire i valori mancanti.", "Verifica parametri", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Checks the fields in a fixed order and stops at the first failure, so the user sees only
        /// one warning at a time. The order is name, surname, address, CAP, town, then the tax-code
        /// match.
        /// </summary>
        private bool controlloCampiAvanzato() {
            if ( !Utility_di_validazione.LunghezzaTestoMax(this.txtNome.Text, 40) ) { MessageBoxEx.Show("Il nome del Comandante non può essere composto da più di 40 caratteri", "Verifica parametri", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", ""); return false; }
            else if ( this.txtNome.Text.Length==0 ) { MessageBoxEx.Show("Il nome del Comandante è un parametro obbligatorio.", "Verifica parametri", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", ""); return false; }
            else if ( !Utility_di_validazione.LunghezzaTestoMax(this.txtCognome.Text, 40) ) { MessageBoxEx.Show("Il cognome del comandante non può essere composto da più di 40 caratteri", "Verifica parametri", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", ""); return false; }
            else if ( this.txtCognome.Text.Length==0 ) { MessageBoxEx.Show("Il cognome del Comandante è un parametro obbligatorio.", "Verifica parametri", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", ""); return false; }
            else if ( !Utility_di_validazione.LunghezzaTestoMax(this.txtIndirizzo.Text, 100) ) { MessageBoxEx.Show("L'indirizzo del comandante non può essere composto da più di 100 caratteri", "Verifica parametri", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", ""); return false; }
            else if ( this.txtIndirizzo.Text.Length==0 ) { MessageBoxEx.Show("L'indirizzo del Comandante è un parametro obbligatorio.", "Verifica parametri", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", ""); return false; }
            else if ( !Utility_di_validazione.LunghezzaTestoOK(this.txtCAP.Text, 5) ) { MessageBoxEx.Show("Il Cap deve essere di 5 caratteri", "Verifica parametri", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", ""); return false; }
            else if ( !Utility_di_validazione.Cap(this.txtCAP.Text.Trim()) ) { MessageBoxEx.Show("Carattere non valido nel CAP ", "Verifica parametri", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", ""); return false; }
            else if ( !Utility_di_validazione.LunghezzaTestoMax(this.txtComune.Text, 70) ) { MessageBoxEx.Show("Il Comune del comandante non può essere composto da più di 70 caratteri", "Verifica parametri", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", ""); return false; }
            else if ( this.txtComune.Text.Length==0 ) { MessageBoxEx.Show("Il Comune del Comandante è un parametro obbligatorio.", "Verifica parametri", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", ""); return false; }
            else if ( !App.GB.comandanteStraniero) { if ( !Utility_di_validazione.ControlloNomeCognomeCF(App.GB.cf, this.txtNome.Text, this.txtCognome.Text) ) { MessageBoxEx.Show("Mancata coerenza tra il CF ed il Nome e Cognome", "Verifica parametri", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", ""); return false; } }
            return true;

        }

        /// <summary>
        /// Runs on every edit and on load, so the Continua button always tracks the current field
        /// state. txtNumero and the country combo are not required here.
        /// </summary>
        private bool controlloCampi()
        {
            // Trimming means a field holding only spaces counts as empty.
            if (!this.txtNome.Text.Trim().Equals("") && !this.txtComune.Text.Trim().Equals("") && !this.txtCAP.Text.Trim().Equals("") && !this.txtCognome.Text.Trim().Equals("") && !this.txtIndirizzo.Text.Trim().Equals(""))
            {
                ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
                return true;
            }
            else
            {
                ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
                return false;
            }

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Appends the tax code to whatever the label already shows; a null Content gives the
            // tax code alone.
            this.lblCF.Content = this.lblCF.Content?.ToString() + App.GB.cf;
            this.txtNome.Text = App.GB.nomeComandante;
            this.txtCognome.Text = App.GB.cognomeComandante;
            this.txtIndirizzo.Text = App.GB.indirizzoComandante;
            this.txtComune.Text = App.GB.comuneComandante;
            this.txtCAP.Text = App.GB.capComandante;
            this.txtNumero.Text = App.GB.numeroComandante;
            // The country label and combo are made visible in every case.
            this.labelStato.Visibility = Visibility.Visible;
            this.cbStato.Visibility = Visibility.Visible;
            // controllo stato completo campi
            
            this.controlloCampi();
        }

        /// <summary>
        /// Binds the combo to the first table of the country query, showing NOME and returning
        /// SIGLA as SelectedValue.
        /// </summary>
        private void cbStato_Loaded(object sender, RoutedEventArgs e)
        {
            String esito;
            DL_MV2J_PAES paes = new DL_MV2J_PAES();
            esito = App.GB.statoComandante;
            DataSet dataSetPAES = paes.select();

            this.cbStato.ItemsSource = dataSetPAES.Tables[0].DefaultView;
            this.cbStato.DisplayMemberPath = dataSetPAES.Tables[0].Columns["NOME"].ToString();
            this.cbStato.SelectedValuePath = dataSetPAES.Tables[0].Columns["SIGLA"].ToString();
            // Selects the row whose SIGLA equals App.GB.statoComandante; if several rows match,
            // the last one wins.
            for (int i = 0; i < dataSetPAES.Tables[0].Rows.Count; i++)
            {
                if (dataSetPAES.Tables[0].Rows[i]["SIGLA"].ToString().Equals(esito)) cbStato.SelectedIndex = i;
            }
            // With no match, for example when statoComandante is empty, "ITA" is chosen as the
            // default value.
            if (cbStato.SelectedIndex == -1) cbStato.SelectedValue = "ITA";
        }


        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any run of non-digit characters. Typing "7" passes, while typing
            // "a" marks the input as handled and it is dropped.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void StringValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Drops the characters ';', '<' and '>' as they are typed; every other character
            // passes.
            if (e.Text == ";" || e.Text == "<" || e.Text == ">" )
            {
                e.Handled = true;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void txtNome_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t = (TextBox)sender;
            // Assigning Text raises this handler again, but on that pass the text is already upper
            // case, so nothing changes further.
            t.Text = t.Text.ToUpper();
            // Replacing Text moves the caret, so it is put back at the end to let typing continue
            // naturally.
            t.CaretIndex = t.Text.Length;
            controlloCampi();
        }

        private void txtComune_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t = (TextBox)sender;
            t.Text = t.Text.ToUpper();
            t.CaretIndex = t.Text.Length;
            controlloCampi();
        }

        /// <summary>
        /// The CAP is not converted to upper case; it only refreshes the button state.
        /// </summary>
        private void txtCAP_TextChanged(object sender, TextChangedEventArgs e)
        {
            controlloCampi();
        }

        private void txtCognome_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t = (TextBox)sender;
            t.Text = t.Text.ToUpper();
            t.CaretIndex = t.Text.Length;
            controlloCampi();
        }

        private void txtIndirizzo_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t = (TextBox)sender;
            t.Text = t.Text.ToUpper();
            t.CaretIndex = t.Text.Length;
            controlloCampi();
        }

        /// <summary>
        /// A country change only refreshes the button state, since the country is not among the
        /// fields controlloCampi tests.
        /// </summary>
        private void cbStato_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            controlloCampi();
        }

        /// <summary>
        /// txtNumero is converted to upper case like the other text fields, although controlloCampi
        /// does not require it.
        /// </summary>
        private void txtNumero_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t = (TextBox)sender;
            t.Text = t.Text.ToUpper();
            t.CaretIndex = t.Text.Length;
            controlloCampi();
        }
    }


}
