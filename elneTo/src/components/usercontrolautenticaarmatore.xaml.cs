/*
 * Lets the user enter a registration key and accept the privacy and terms boxes before moving on
 * to the setup view. The constructor subscribes MessageHandler to the main view's NewMessage
 * event, so the shared Continua button runs Conferma. AbilitaConferma enables that button only
 * while both boxes are ticked and the key is long enough. Conferma either builds one demo vessel
 * when the key matches the demo password, or awaits the server's vessel list for the key. On
 * success it calls vaiASetup, which stores the key in App.GB and switches view, and
 * aggiornamentoGrafica locks and unlocks the inputs around the wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using elneTo.businessLayer;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.core;
using elneTo.Views;
using System.Windows.Threading;
using elneTo.Resources;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlAutenticaArmatore.xaml
    /// </summary>
    public partial class UserControlAutenticaArmatore : UserControl
    {
        /// <summary>
        /// Selects what aggiornamentoGrafica does: start shows the panel and locks the inputs, stop
        /// hides it and unlocks them, and text only replaces the message.
        /// </summary>
        enum mode { start, stop, text};

        public UserControlAutenticaArmatore()
        {
            InitializeComponent();

            App.GB.modoDiUscita = App.GlobalData.modiDiUscita.esciMaChiedi;
            // Stores the current view as BackViewState before this control takes over.
            App.GB.BackViewState = App.GB.ViewState;

            //Nasconde la barra di avanzamento
            alertBorder.Visibility = System.Windows.Visibility.Hidden;

            //For handling commands from user.
            MainView m = ((MainView)App.GB.pagina);
            // This subscription routes the main view's Continua, Indietro, Aux and Unload messages
            // to MessageHandler, and the Unload branch removes a handler again.
            m.AssegnaControllo().NewMessage += new Action<String>(MessageHandler);

            Webpart.SetupPagina(false, false, false, true, false, false, "", "Autentica Armatore", "", "");

            //Controlla se è stata vuotata la chiave.
            //In quel caso verranno arbilitate le spunte ma non l'opzione di andare avanti
            if (App.GB.chiaveSw != "")
            {
                // When a key is already stored in App.GB, both checkboxes are pre-ticked so the
                // user does not have to tick them again.
                chkPrivacy.IsChecked = true;
                chkTermini.IsChecked = true;
                AbilitaConferma();
            }

            // Writing the stored key raises TextChanged when it differs from the current text, so
            // AbilitaConferma runs again with the key in place; the call above ran before the text
            // was set.
            txtChiave.Text = App.GB.chiaveSw;
        }

        //funzione necessaria per gestire i bottoni
        public void MessageHandler(String message)
        {
            // Only Continua does any work here; Indietro and Aux are ignored on this view.
            if (message == "Continua")
            {
                Conferma();
            }

            else if (message == "Indietro")
            {
                return;
            }

            else if (message == "Aux")
            {
                return;
            }

            else if (message == "Unload")
            {
                //Cancella l'handler precedente per evitare loop.
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
            }
        }

        private Boolean valida()
        {
            Boolean valido = true;

            // Rejects only an empty key; the length rule of more than four characters is enforced
            // by AbilitaConferma, not here.
            if (Utility_di_validazione.isEmpty(txtChiave.Text))
            {
                MessageBoxEx.Show("Inserire una chiave di registrazione", "Validazione", MessageBoxButton.OK, MessageBoxImage.Asterisk,
                TextAlignment.Center, "", "", "");

                valido = false;
            }

            return valido;
        }

        public void vaiASetup(String chiaveSw)
        {
            // Stores the key globally, then asks ViewState to load the SETUP view into the main
            // page.
            App.GB.chiaveSw = chiaveSw;
            ViewState.getInstance().getViewState_STATIC(path.SETUP,
                    "GDB", "vs=", App.GB.pagina);
        }

        public Boolean isDemo(String chiaveSw, List<Imbarcazione> listaImbarcazioni)
        {
            // string.Equals is ordinal, so case and spacing must match pswDemo exactly.
            if (chiaveSw.Equals(App.GB.pswDemo))
            {
                // Builds one fixed demo vessel in place of a server list, adds it to the list
                // passed in and also publishes that list as App.GB.listaImbarcazioni.
                Imbarcazione imb = new Imbarcazione();
                imb.Ir = App.GB.irDemo;
                imb.Na = "DEMO MELTAVIK";
                imb.Xr = "123456";
                imb.Rc = "123456";
                imb.Lft = "10";
                imb.Partita = "";

                listaImbarcazioni.Add(imb);
                App.GB.listaImbarcazioni = listaImbarcazioni;

                // Navigates before returning true, so a demo key never reaches the server call.
                vaiASetup(chiaveSw);
                return true;
            }
            else
                return false;
        }

        private void lblPrivacyLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Hands the configured link to the shell, which opens it with the default handler.
            System.Diagnostics.Process.Start(App.GB.privacyLink);
        }

        private void lblEulaLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(App.GB.eulaLink);
        }

        private void chkTermini_Click(object sender, RoutedEventArgs e)
        {
            AbilitaConferma();
        }

        private void chkPrivacy_Click(object sender, RoutedEventArgs e)
        {
            AbilitaConferma();
        }

        private void txtChiave_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A red border marks an empty key and a navy border a non-empty one; the Continua
            // state is re-evaluated on every edit.
            TextBox tb = (TextBox)sender;
            String text = tb.Text;

            if (text.Length < 1)
                tb.BorderBrush = Brushes.Red;
            else
                tb.BorderBrush = Brushes.Navy;

            AbilitaConferma();
        }

        private void txtChiave_LostFocus(object sender, RoutedEventArgs e)
        {
            // Repeats the TextChanged border and button logic when the box loses focus.
            TextBox tb = (TextBox)sender;
            String text = tb.Text;

            if (text.Length < 1)
                tb.BorderBrush = Brushes.Red;
            else
                tb.BorderBrush = Brushes.Navy;

            AbilitaConferma();
        }

        private void AbilitaConferma()
        {
            // IsChecked is bool?, so comparing with == true also treats an indeterminate (null)
            // state as unticked. The key needs more than four characters: "ABCD" keeps Continua
            // disabled, while "ABCDE" enables it.
            if (chkPrivacy.IsChecked == true && chkTermini.IsChecked == true && txtChiave.Text.Length > 4)
            {
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            }
            else
            {
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            }
        }

        /// <summary>
        /// Runs from the message handler on the UI thread, so the code after the await resumes
        /// there. aggiornamentoGrafica's text mode depends on this, because it writes to alert
        /// without going through the Dispatcher.
        /// </summary>
        private async void Conferma()
        {
            if (valida())
            {
                //Attiva la grafica che indica il caricamento
                aggiornamentoGrafica(mode.start, "Connessione in corso, attendere...");

                String chiaveSw = txtChiave.Text;
                Log.LogWrite("Autentica armatore", Log.logType.info, "", "");

                List<Imbarcazione> listaImbarcazioni = new List<Imbarcazione>();

                if (isDemo(chiaveSw, listaImbarcazioni))
                {
                    vaiASetup(chiaveSw);
                }
                else
                {
                    //Lancio chiave di registrazione per verificare che sia corretta
                    Api update = new Api();

                    aggiornamentoGrafica(mode.text, "Validazione Armatore, attendere...");
                    // While this call is awaited the window stays responsive, but the inputs stay
                    // locked from the start step.
                    Request.RequestResult updateResult = await update.ListaImbarcazioniArmatoreDinamico(chiaveSw);

                    //Le chiavi sono indipendenti dalla tipologia di Operazione sicchè non è escluso che la chiave che ho ricevuto in input possa permettermi di scaricare altre informazioni

                    //Verifico rchiave corretta e mostro un messaggio di errore altrimenti        
                    if (updateResult.Error)
                    {
                        // On error the server's message is shown, the inputs are unlocked and the
                        // method returns without navigating.
                        MessageBoxEx.Show(updateResult.ResultString,
                            "Validazione Armatore", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                            TextAlignment.Center, "", "", "");

                        aggiornamentoGrafica(mode.stop, "");
                        return;
                    }

                    //Finita l'acquisizione dei dati, vai alla prossima vista
                    vaiASetup(chiaveSw);
                }
            }

            // Reached after a failed validation and after navigation. The stop mode re-enables
            // Continua whatever the checkboxes say.
            aggiornamentoGrafica(mode.stop, "");
        }

        private void aggiornamentoGrafica(mode modo, String testo)
        {
            // After the chosen branch, an empty delegate is invoked at Background priority. The
            // dispatcher runs pending higher-priority layout and render work first, so the panel
            // change is drawn before the caller continues.
            if (modo == mode.start)
            {
                // Dispatcher.Invoke runs the block synchronously on the UI thread, and runs it
                // directly when the caller is already on that thread.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    alertBorder.Visibility = System.Windows.Visibility.Visible;

                    chkPrivacy.IsEnabled = false;
                    chkTermini.IsEnabled = false;
                    txtChiave.IsEnabled = false;
                    ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
                    alert.Text = testo;
                }));
            }
            else if (modo == mode.stop)
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    alertBorder.Visibility = System.Windows.Visibility.Hidden;

                    chkPrivacy.IsEnabled = true;
                    chkTermini.IsEnabled = true;
                    txtChiave.IsEnabled = true;
                    ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
                    alert.Text = testo;
                }));
            }
            else if (modo == mode.text)
            {
                //Setta esclusivamente il testo visualizzato
                alert.Text = testo;
            }

            //Sicchè la grafica possa essere refreshata
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }

    }
}
