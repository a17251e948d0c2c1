/*
 * Lets the user enter the number of operations and the fishing duration for one fishing gear, then
 * either updates that gear's row or inserts a new one through fgea, depending on
 * App.GB.aggiornaAttrezzi. The constructor subscribes MessageHandler to the main page's NewMessage
 * event, and the Continua and Indietro messages drive saving and going back; both paths end by
 * requesting the gear list view. Input is checked at three levels: a keystroke filter allowing
 * only digits, red or navy borders that also switch the shared Continua button while typing, and a
 * final check in controlloDatiOk before any write. All context, such as gear codes, edit mode and
 * prefilled values, is read from and reset in App.GB.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Text.RegularExpressions;


namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlAttrezzoPesca.xaml
    /// </summary>
    public partial class UserControlAttrezzoPesca : UserControl
    {
        /// <summary>
        /// Data-layer object kept for the life of the control; Continua calls its update in edit
        /// mode and its insert otherwise.
        /// </summary>
        elneTo.dataLayer.DL_MV2JFGEA fgea = new elneTo.dataLayer.DL_MV2JFGEA();

        public UserControlAttrezzoPesca()
        {
            InitializeComponent();
            App.GB.BackViewState = App.GB.ViewState;

            var pag = (elneTo.Views.MainView)App.GB.pagina;
            // Routes the main page's button messages to MessageHandler; the Unload message removes
            // it again, and removal with a new delegate works because delegates compare equal when
            // target and method match.
            pag.AssegnaControllo().NewMessage += new Action<string>(MessageHandler);

            elneTo.core.Webpart.SetupPagina(true, true, true, true, false, false, "", "Dichiarazione Operazione di Pesca: aggiorna utilizzo Attrezzo", "", "");
            // Both required fields start with a red border; the TextChanged and LostFocus handlers
            // turn them navy once they hold text.
            textBox1.BorderBrush = System.Windows.Media.Brushes.Red;
            textBox3.BorderBrush = System.Windows.Media.Brushes.Red;
            label2.Content = App.GB.nomeAttrezzo;

            if (App.GB.aggiornaAttrezzi)
            {
                //se abbiamo premuto sui pulsanti a fianco all'attrezzo allora riempiamo i textbox con i dati di quell'attrezzo
                //se abbiamo premuto su aggiungiattrezzi allora lasciamo i campi vuoti
                textBox1.Text = App.GB.nOperazioni;
                textBox3.Text = App.GB.durataPesca;
            }

        }

        public void MessageHandler(string message)
        {
            // Messages are matched by exact string; Aux is accepted and ignored, and any other
            // text falls through with no effect.
            if (message == "Continua")
            {
                Continua();
            }

            else if (message == "Indietro")
            {
                Indietro();
            }
            else if (message == "Aux")
            {
                return;
            }
            else if (message == "Unload")
            {
                // Detaches from the parent page's event only when App.GB.paginaPadre is set;
                // otherwise the subscription stays in place.
                if (App.GB.paginaPadre != null) ((elneTo.Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
            }
        }

        private void Continua()
        {
            //Prima bisogna fare il controllo sui dati inseriti nei campi
            if (controlloDatiOk())
            {
                if (App.GB.aggiornaAttrezzi == true)
                {
                    //l'utente aveva premuto su un attrezzo per aggiornarlo quindi qua facciamo la update
                    fgea.update(App.GB.progrAttrezzo, App.GB.codiceAttrezzo, textBox1.Text, textBox3.Text);
                    //e poi ritorniamo alla pagina precendente, ovvero aggiungi attrezzo alla lista
                    elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.LISTAATTREZZIPESCA, "GDB", "vs=", App.GB.pagina);
                    // Cleared after the list view is requested so the next opening of this control
                    // starts in insert mode.
                    App.GB.aggiornaAttrezzi = false;

                }
                else
                {
                    //se non dobbiamo aggiornare sicuro devono inserirlo quindi facciamo la insert
                    fgea.insert(App.GB.ir, App.GB.codicePescata, App.GB.codiceAttrezzo, null, textBox1.Text, textBox3.Text, null, null, "", "", "", "", "", "");


                    //e poi ritorniamo alla pagina precendente, ovvero aggiungi attrezzo alla lista
                    elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.LISTAATTREZZIPESCA, "GDB", "vs=", App.GB.pagina);
                }
            }
        }


        private void Indietro()
        {
            // Resets the shared edit context so a later opening of the control does not reuse this
            // gear's code or edit mode.
            App.GB.codiceAttrezzo = "";
            App.GB.aggiornaAttrezzi = false;
            //ritorniamo alla pagina aggiungi attrezzi
            elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.LISTAATTREZZIPESCA,
                                                                "GDB",
                                                                "vs=",
                                                                App.GB.pagina);

        }

        /// <summary>
        /// Checks run in order and stop at the first failure, which shows its own message and
        /// returns false. Example: an empty duration fails the first check, while operations
        /// '12345678901' (11 characters) fails the second even though every character is a digit.
        /// Text is trimmed only for the emptiness test.
        /// </summary>
        private bool controlloDatiOk()
        {
            if (textBox1.Text.Trim().Equals("") || textBox3.Text.Trim().Equals(""))
            {
                MessageBoxEx.Show ("Inserire i valori mancanti", "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
                return false;
            }

            // Checked again here besides the keystroke filter, so text that never went through
            // typing, such as values prefilled from App.GB, is still rejected before reaching the
            // data layer.
            if (!dataLayer.businessLayer.Utility_di_validazione.ValoreInteroPositivo(textBox1.Text) || !dataLayer.businessLayer.Utility_di_validazione.LunghezzaTestoMax(textBox1.Text, 10))
            {
                MessageBoxEx.Show ("Il numero delle operazioni deve essere un intero e non deve essere più grande di 10 caratteri", "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
                return false;
            }

            if (!dataLayer.businessLayer.Utility_di_validazione.ValoreInteroPositivo(textBox3.Text) || !dataLayer.businessLayer.Utility_di_validazione.LunghezzaTestoMax(textBox3.Text, 10))
            {
                MessageBoxEx.Show ("La durata della pesca deve essere un intero e non deve essere più grande di 10 caratteri", "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
                return false;
            }

            return true;
        }

        private void textBox1_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any character that is not an ASCII digit, and marking the event
            // handled discards the input: typing '7' passes, while '-' or ',' is dropped, so only
            // whole numbers without a sign can be typed.
            Regex re = new Regex("[^0-9]+");
            e.Handled = re.IsMatch(e.Text);
        }

        private void textBox3_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Same digit-only filter as the operations field.
            Regex re = new Regex("[^0-9]+");
            e.Handled = re.IsMatch(e.Text);
        }
        private void textBox1_TextChanged(object sender, TextChangedEventArgs e)
        {


             // An empty field gets a red border and any text, even only spaces, turns it navy; the
             // untrimmed length is used here, unlike in controlloDatiOk.
             TextBox textbox = (TextBox)sender;
             string lastname = textbox.Text;
              // Length of a string   
              if (lastname.Length < 1)
                   textbox.BorderBrush =System. Windows.Media.Brushes.Red;
             else
                   textbox.BorderBrush =System.Windows.Media.Brushes.Navy;
             // Recomputes the shared Continua button after every edit.
             AbilitaConferma();
        }
        private void textBox3_TextChanged(object sender, TextChangedEventArgs e)
        {
             TextBox textbox = (TextBox)sender;
             string lastname = textbox.Text;
                    // Length of a string   
            if (lastname.Length < 1)
                 textbox.BorderBrush =System. Windows.Media.Brushes.Red;
             else
                   textbox.BorderBrush =System.Windows.Media.Brushes.Navy;
            AbilitaConferma();

        }
        /// <summary>
        /// Repeats the border and button check when focus leaves, which also covers a field that
        /// was never edited.
        /// </summary>
        private void textBox1_LostFocus(object sender, RoutedEventArgs e)
        {
             TextBox textbox = (TextBox)sender;
             string lastname = textbox.Text;
            // Length of a string   
            if (lastname.Length < 1)
                textbox.BorderBrush = System.Windows.Media.Brushes.Red;
            else
                textbox.BorderBrush =System.Windows.Media.Brushes.Navy;
             AbilitaConferma();

        }
        private void textBox3_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textbox = (TextBox)sender;
            string lastname = textbox.Text;
            // Length of a string   
             if (lastname.Length < 1)
                textbox.BorderBrush = System.Windows.Media.Brushes.Red;
             else
                textbox.BorderBrush =System.Windows.Media.Brushes.Navy;
             AbilitaConferma();
        }
        /// <summary>
        /// Disables the main page's Continua button first and re-enables it only when both fields
        /// are non-empty, so every early return leaves it disabled.
        /// </summary>
        private void AbilitaConferma()
        {
            ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = false;

            if (textBox3.Text.Length == 0) return;
            if (textBox1.Text.Length == 0) return;

            ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            return;
        }
    }
}
