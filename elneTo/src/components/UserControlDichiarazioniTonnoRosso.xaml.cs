/*
 * Hosts a menu of declaration buttons and decides, from stored trip and declaration state, which
 * of them may be opened; a dimmed button shows its blocking reason in a short-lived banner when
 * clicked. After Loaded, dispatcherTimer fires once after 10 ms to run gestisciSemaforo and
 * VerificaPulsanti, then switches to a 5-second interval that only refreshes the coloured status
 * message. VerificaPulsanti writes each button's Opacity and Tag, and every click handler reads
 * that Tag first: a non-null Tag blocks navigation and is passed to alertStart. Navigation goes
 * through ViewState.getViewState_STATIC with a path value, while the host page's Continua and
 * Indietro commands arrive through MessageHandler. The departure button also runs a chain of
 * awaited server checks, during which aggiornamentoGrafica dims the page and pauses the status
 * timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using elneTo.businessLayer;
using elneTo.dataLayer;
using elneTo.Views;
using elneTo.Resources;
using elneTo.core;

using System.Windows.Threading;
using System.Globalization;

namespace elneTo.components
{
    public partial class UserControlDichiarazioniTonnoRosso : System.Windows.Controls.UserControl
    {
        //--------------------------------------------------------------------------------------------
        //Gestione semaforo
        enum color
        {
            /// <summary>
            /// Status colours for the message area; assegnaImmagineSemaforo maps each member to its
            /// own packed background image, and gestisciSemaforo picks the member from the
            /// Utility.semaforo code.
            /// </summary>
            red,
            orange,
            green
        }

        /// <summary>
        /// Stays false until the first timer tick has run the full button check;
        /// dispatcherTimer_Tick reads it so that VerificaPulsanti runs only on that first tick, and
        /// later ticks just refresh the status colour.
        /// </summary>
        private bool controlliEffettuati = false;
        //--------------------------------------------------------------------------------------------

        DL_MV2J_DEP dep = new DL_MV2J_DEP();
        /// <summary>
        /// Data-layer objects reused by VerificaPulsanti: dep answers isPartito for the departure,
        /// landing and transshipment rules, far answers isPescataConPosizioneDodici for the
        /// position button, and rtp checks the return/landing pairing before a new departure is
        /// allowed.
        /// </summary>
        DL_MV2J_FAR far = new DL_MV2J_FAR();
        DL_MV2J_RTP rtp = new DL_MV2J_RTP();

        //--------------------------------------------------------------------------------------------



        //--------------------------------------------------------------------------------------------
        #region CONSTRUCTOR
        DispatcherTimer dispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// dispatcherTimer drives the status refresh started in UserControl_Loaded and paused by
        /// aggiornamentoGrafica; dispatcherAlert hides the alert banner two seconds after
        /// alertStart shows it.
        /// </summary>
        DispatcherTimer dispatcherAlert = new DispatcherTimer();
        public UserControlDichiarazioniTonnoRosso()
        {
            // InitializeComponent must run first, so that alertBorder and txtMessaggi exist before
            // they are hidden here or written by gestisciSemaforo at the end of the constructor.
            InitializeComponent();
            // The banner starts hidden and is shown on demand by alertStart and
            // aggiornamentoGrafica. The subscription that follows routes the host page's command
            // messages into MessageHandler until an Unload message detaches it.
            alertBorder.Visibility = System.Windows.Visibility.Hidden;

            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);

            // The two header setups differ only in the title text: 'Dichiarazioni pregresse' when
            // pregressoArrivaDa is set, 'Dichiarazioni' otherwise; the flags and the INVIO label
            // are the same in both calls.
            if (!App.GB.pregressoArrivaDa)
                Webpart.SetupPagina(true, true, true, true, false, true, "", "Dichiarazioni", "INVIO", "");
            else
                Webpart.SetupPagina(true, true, true, true, false, true, "", "Dichiarazioni pregresse", "INVIO", "");

            //Inizializzo lo stato
            App.GB.correzione = false;
            // The correction and transfer-notice flags are cleared on every construction of this
            // page, so each visit to the menu starts from false regardless of what an earlier form
            // left behind.
            App.GB.notificaTrasferimentoInserita = false;
            // The current ViewState is copied into BackViewState before anything else changes it,
            // and primoCaricamentoPagina then marks this as a fresh load rather than a return from
            // a form.
            App.GB.BackViewState = App.GB.ViewState;
            //Serve per sapere se è il primo caricamento o se si è tornati in questa finestra da una maschera
            App.GB.primoCaricamentoPagina = true;

            //--------------------------------------------------------------------------------------------
            //Gestione semaforo
            gestisciSemaforo();
            //--------------------------------------------------------------------------------------------
        }
        #endregion CONSTRUCTOR
        //--------------------------------------------------------------------------------------------



        //--------------------------------------------------------------------------------------------
        #region MessageHandler
        public void MessageHandler(string message)
        {
            // The checks are independent ifs, so each message is compared with every name; only
            // the four names handled here have any effect, and any other string is ignored.
            if (message == "Continua")
            {
                // Continua comes from the host's forward command, which VerificaPulsanti enables
                // only when Utility.dichiarazioniNonInviateStessoCF returns true for App.GB.cf.
                Invio();
            }
            if (message == "Indietro")
            {
                // Indietro itself refuses to navigate while the host's back command is dimmed.
                Indietro();
            }
            if (message == "Aux")
            {
                // Aux is acknowledged with no action.
                return;
            }
            if (message == "Unload")
            {
                // On Unload the handler is detached; removing a freshly created Action works
                // because two delegates with the same target and method compare equal. The null
                // check skips the removal when no parent page is recorded.
                if (App.GB.paginaPadre != null)
                    ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
            }
        }
        #endregion MessageHandler
        //--------------------------------------------------------------------------------------------







        //--------------------------------------------------------------------------------------------
        #region FUNCTION
        //--------------------------------------------------------------------------------------------
        void Invio()
        {
            // Jumps to the INVIO view; reached only through the Continua message from the host
            // page.
            ViewState.getInstance().getViewState_STATIC(path.INVIO, "GDB", "vs=", App.GB.pagina);
        }

        //--------------------------------------------------------------------------------------------
        void Indietro()
        {
            // Opacity serves as the enabled flag: aggiornamentoGrafica sets it to 0.5 while server
            // checks run and back to 1 when they end, so back navigation is refused in between.
            // The comparison is exact, so any value other than 1 also refuses.
            if (((MainView)App.GB.pagina).cmdIndietro.Opacity == 1) //Verifico che sia abilitato
                ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
        }

        //--------------------------------------------------------------------------------------------
        #region GESTIONE SEMAFORO
        void gestisciSemaforo()
        {
            // Utility.semaforo returns a status code: 1 gives the green message, 2 the orange
            // reminder, 3 the red block. Any other value leaves txtMessaggi's text and background
            // as they were, so the previous colour stays on screen.
            int semaforo = Utility.semaforo();
            if (semaforo == 1)
            {
                //caso in cui la partenza risulta ESEGUITA e INVIATA --> GREEN
                txtMessaggi.Text = "  La 'Dichiarazione di Partenza' risulta correttamente inviata e trasmessa";
                assegnaImmagineSemaforo(color.green);
            }

            if (semaforo == 2)
            {
                //partenza ancora da INVIARE --> ORANGE
                txtMessaggi.Text = " Si ricorda che, prima di lasciare il porto, e' necessario inserire la 'Dichiarazione di Partenza' ed effettuarne";
                assegnaImmagineSemaforo(color.orange);
            }

            if (semaforo == 3)
            {
                //partenza non ESEGUITA --> RED
                txtMessaggi.Text = " Non è possibile lasciare il porto! " +
                                   "La 'Dichiarazione di Partenza' non risulta ancora trasmessa al SIAN.";
                assegnaImmagineSemaforo(color.red);
            }
        }
        #endregion GESTIONE SEMAFORO
        //--------------------------------------------------------------------------------------------

        //--------------------------------------------------------------------------------------------
        #region ASSEGNA IMMAGINE SEMAFORO
        void assegnaImmagineSemaforo(color _color)
        {
            // BitmapImage properties such as UriSource may only be set between BeginInit and
            // EndInit; the image is loaded from the chosen URI when EndInit is called.
            BitmapImage imageSource = new BitmapImage();
            imageSource.BeginInit();

            // Each enum member selects its own image from the application's resources through a
            // pack URI; every call in this class passes one of the three members, so UriSource is
            // set before EndInit.
            switch (_color)
            {
                case color.red:
                    imageSource.UriSource = new Uri("pack://application:,,,/images/background/messaggio_red.png", UriKind.RelativeOrAbsolute);
                    break;
                case color.orange:
                    imageSource.UriSource = new Uri("pack://application:,,,/images/background/messaggio_orange.png", UriKind.RelativeOrAbsolute);
                    break;
                case color.green:
                    imageSource.UriSource = new Uri("pack://application:,,,/images/background/messaggio_green.png", UriKind.RelativeOrAbsolute);
                    break;
            }

            imageSource.EndInit();
            // The image becomes the message area's background through an ImageBrush, which by
            // default stretches the image to fill the control behind the text.
            txtMessaggi.Background = new System.Windows.Media.ImageBrush(imageSource);
        }
        #endregion ASSEGNA IMMAGINE SEMAFORO
        //--------------------------------------------------------------------------------------------
        #endregion FUNCTION
        //--------------------------------------------------------------------------------------------

        //--------------------------------------------------------------------------------------------
        #region BUTTON EVENT HANDLER

        //--------------------------------------------------------------------------------------------
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // First tick, 10 ms after UserControl_Loaded: the timer is stopped while its interval
            // changes to 5 seconds and the full check runs, then restarted, so the next tick comes
            // a full 5 seconds after the checks finish and takes the else branch.
            if (!controlliEffettuati)
            {
                dispatcherTimer.Stop();
                dispatcherTimer.Interval = new TimeSpan(0, 0, 5);

                gestisciSemaforo();
                // VerificaPulsanti queries the stored declarations, so it runs here only once and
                // again after each mode.stop in aggiornamentoGrafica, not on every 5-second tick.
                VerificaPulsanti();

                controlliEffettuati = true;
                dispatcherTimer.Start();
            }
            else
            {
                // Later ticks refresh only the coloured status message, picking up a departure
                // that becomes sent or transmitted while the menu is open.
                gestisciSemaforo();
            }
        }

        //--------------------------------------------------------------------------------------------
        private void dispatcherAlert_Tick(object sender, EventArgs e)
        {
            // Tick of the 2-second alert timer: it hides the banner and stops at once, so each
            // alertStart shows its message for a single interval.
            alertBorder.Visibility = Visibility.Hidden;
            dispatcherAlert.Stop();
        }

        //--------------------------------------------------------------------------------------------
        #region PARTENZA
        private async void btnPartenza_Click(object sender, RoutedEventArgs e)
        {
            // The whole departure sequence sits in the try so that any exception from the server,
            // whitelist, sampling or message calls restores the page through mode.stop in the
            // catch.
            try
            {
                // A non-null Tag is the blocking reason written by VerificaPulsanti; it is shown
                // instead of running any server check.
                if (btnPartenza.Tag != null)
                {
                    alertStart(btnPartenza.Tag.ToString());
                    return;
                }

                // partenzaInDeroga is reset on each attempt and set to true below only when the
                // server check returns not Ok while exit is not inhibited.
                App.GB.partenzaInDeroga = false;
                aggiornamentoGrafica(mode.start, "Connessione in corso, attendere...");
                //------
                //Mi serve per dare il tempo al pulsante di cambiare opacità, prima di arrivare ad inviare
                //se da fronte non arrivo a mandare il comando manda un eccezione e il pulsante non riesce a resettarsi
                System.Threading.Thread.Sleep(100);

                // CheckBK is static and called on the type; the update instance is used only for
                // the whitelist and sampling calls that follow.
                aggiornamentoGrafica(mode.text, "Verifica controlli formali di partenza da Server, attendere...");
                Api update = new Api();
                var updateResult = await Api.CheckBK();
                // mode.stop re-enables the page, restarts the status timer and re-runs
                // VerificaPulsanti before the result is examined, so the buttons are back to their
                // rule-based state even when the sequence returns here.
                aggiornamentoGrafica(mode.stop, "");
                // Error means the check itself could not complete: the message is shown centred
                // and nothing further happens, so the departure view does not open.
                if (updateResult.Error)
                {
                    MessageBoxEx.Show(updateResult.ResultString,
                "Controlli formali di partenza", MessageBoxButton.OK,
                MessageBoxImage.Exclamation, TextAlignment.Center);
                    return;
                }

                // A completed check with Ok false shows the server text left-aligned with the Hand
                // icon; uscitaInibita then decides. Example: Ok false and uscitaInibita false sets
                // partenzaInDeroga to true and the sequence continues to the whitelist step.
                if (!updateResult.Ok)
                {
                    MessageBoxEx.Show(updateResult.ResultString,
                "Controlli formali di partenza", MessageBoxButton.OK,
                updateResult.Ok ? MessageBoxImage.Information : MessageBoxImage.Hand, TextAlignment.Left);
                    if (App.GB.uscitaInibita)
                        return;
                    else
                        App.GB.partenzaInDeroga = true;
                }
                //-------------

                aggiornamentoGrafica(mode.start, "Verifica presenza in WhiteList, attendere...");
                // The whitelist and sampling-zone updates do not stop the departure: an Error only
                // puts the text in the banner and shows it in a dialog before the next step runs.
                updateResult = await update.getListaWhiteList();
                if (updateResult.Error)
                {
                    aggiornamentoGrafica(mode.start, updateResult.ResultString);
                    MessageBoxEx.Show(updateResult.ResultString,
                   "Verifica presenza in WhiteList", MessageBoxButton.OK,
                   MessageBoxImage.Exclamation, TextAlignment.Center);

                }
                //------------

                //-------------
                aggiornamentoGrafica(mode.start, "Aggiorna int. campionamento Zona di Sforzo, attendere...");
                updateResult = await update.MV_API_AGGIORNA_INT_CAMP_SFORZO();
                if (updateResult.Error)
                {
                    aggiornamentoGrafica(mode.start, updateResult.ResultString);
                    MessageBoxEx.Show(updateResult.ResultString,
                   "Aggiorna int. campionamento Zona di Sforzo", MessageBoxButton.OK,
                   MessageBoxImage.Exclamation, TextAlignment.Center);
                }
                // The banner text changes before the message check so the user sees which step is
                // running.
                aggiornamentoGrafica(mode.start, "Verifica presenza nuovi messaggi, attendere...");

                //Verifico lo stato dei messaggi
                ShortMessageService sms = new ShortMessageService();
                // Errors from VerificaMessaggi are shown without stopping the sequence.
                var smsResult = await sms.VerificaMessaggi("", false);
                if (smsResult.Error)
                {
                    MessageBoxEx.Show(smsResult.ResultString,
                    "Controllo Messaggi", MessageBoxButton.OK,
                    MessageBoxImage.Exclamation, TextAlignment.Center);
                }


                // Reached after every non-returning branch above, including a departure allowed
                // with partenzaInDeroga set to true.
                ViewState.getInstance().getViewState_STATIC(path.PARTENZA, "GDB", "vs=", App.GB.pagina);

            }

            catch (Exception exp)
            {
                // mode.stop restores the opacities, hides the banner and restarts the timer before
                // the exception text is shown.
                aggiornamentoGrafica(mode.stop, "");
                MessageBoxEx.Show("Errore nei Controlli formali di partenza, err:" + exp.Message,
                    "Controlli formali di partenza", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
        }
        #endregion PARTENZA

        //--------------------------------------------------------------------------------------------
        #region OPERAZIONI DI PESCA

        private void btnOperazionidipesca_Click(object sender, RoutedEventArgs e)
        {
            // A non-null Tag blocks as in the other handlers. Next, the date test prompts only
            // when gpsLocalTime minus 3 days is later than the latest departure date from
            // Utility.selectDataMax; example: GPS time on the 10th gives the 7th, so a departure
            // on the 5th prompts and one on the 8th passes silently. The dialog is shown only when
            // the date test holds, and only a No answer cancels.
            if (btnOperazionidipesca.Tag != null)
            {
                alertStart(btnOperazionidipesca.Tag.ToString());
                return;
            }

            //-------------
            //Se il viaggio è pregresso --o-- Pesca con partenza nei 3 giorni <= quella attuale (posso continuare normalmente) altrimenti, chiedo.
            if ((App.GB.gpsLocalTime.AddDays(-3).CompareTo(Utility.selectDataMax(App.GB.tonnoRosso, App.GB.tabellaPartenza, "")) > 0) && MessageBoxEx.Show("ATTENZIONE: si sta inserendo una bordata di pesca appartenente ad un viaggio iniziato più di 3 giorni fa. Vuoi proseguire nell’inserimento?",
                           "Pescata", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, TextAlignment.Center) == MessageBoxResult.No)
                return;
            //------------------

            //Verifico precedenti 'Notifiche di rientro'
            if (Utility.CheckNotificaPreventivaRientro(App.GB.codiceUnivocoPartenza))
            {
                // When Utility.CheckNotificaPreventivaRientro reports a return notice already sent
                // for the current departure code, the user must confirm; No cancels and the
                // fishing list does not open.
                if (MessageBoxEx.Show("ATTENZIONE: è già stata inviata una 'Notifica di Rientro', continuare?",
                                     "Pescata", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, TextAlignment.Center) == MessageBoxResult.No)
                    return;
            }
            //-----------------

            ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATETONNOROSSO, "GDB", "vs=", App.GB.pagina);
        }
        #endregion OPERAZIONI DI PESCA

        //--------------------------------------------------------------------------------------------
        #region POSIZIONE DI DODICI
        private void btnPosizione_Click(object sender, RoutedEventArgs e)
        {
            // Same Tag gate as the other buttons: a stored reason is shown for two seconds,
            // otherwise the POSIZIONEDODICI view opens.
            if (btnPosizione.Tag != null)
            {
                alertStart(btnPosizione.Tag.ToString());
                return;
            }
            else
                ViewState.getInstance().getViewState_STATIC(path.POSIZIONEDODICI, "GDB", "vs=", App.GB.pagina);
        }
        #endregion POSIZIONE

        //--------------------------------------------------------------------------------------------
        #region NOTIFICA TRASFERIMENTO
        private void btnNotificaTrasf_Click(object sender, RoutedEventArgs e)
        {
            // Opens the LISTATRASFERIMENTO list only when VerificaPulsanti has cleared the Tag.
            if (btnNotificaTrasf.Tag != null)
            {
                alertStart(btnNotificaTrasf.Tag.ToString());
                return;
            }
            else
                ViewState.getInstance().getViewState_STATIC(path.LISTATRASFERIMENTO, "GDB", "vs=", App.GB.pagina);
        }
        #endregion NOTIFICA TRASFERIMENTO

        //--------------------------------------------------------------------------------------------
        #region TRASFERIMENTO
        private void btnTrasferimento_Click(object sender, RoutedEventArgs e)
        {
            // Opens the LISTATRASF view only when no blocking reason is stored in the Tag.
            if (btnTrasferimento.Tag != null)
            {
                alertStart(btnTrasferimento.Tag.ToString());
                return;
            }
            else
                ViewState.getInstance().getViewState_STATIC(path.LISTATRASF, "GDB", "vs=", App.GB.pagina);
        }
        #endregion TRASFERIMENTO

        //--------------------------------------------------------------------------------------------
        #region NOTIFICA PREVENTIVA
        private void btnNotificaprevrientro_Click(object sender, RoutedEventArgs e)
        {
            // The notice view opens only when VerificaPulsanti found no notice already sent for
            // this trip and cleared the Tag.
            if (btnNotificaprevrientro.Tag != null)
            {
                alertStart(btnNotificaprevrientro.Tag.ToString());
                return;
            }
            else
                ViewState.getInstance().getViewState_STATIC(path.NOTIFICAPREVENTIVA, "GDB", "vs=", App.GB.pagina);
        }
        #endregion NOTIFICA PREVENTIVA

        //--------------------------------------------------------------------------------------------
        #region RIENTRO
        private void btnRientro_Click(object sender, RoutedEventArgs e)
        {
            // The RIENTRO view opens only when the return rules in VerificaPulsanti left no reason
            // in the Tag.
            if (btnRientro.Tag != null)
            {
                alertStart(btnRientro.Tag.ToString());
                return;
            }
            else
                ViewState.getInstance().getViewState_STATIC(path.RIENTRO, "GDB", "vs=", App.GB.pagina);
        }
        #endregion RIENTRO

        //--------------------------------------------------------------------------------------------
        #region SBARCO
        private void btnSbarco_Click(object sender, RoutedEventArgs e)
        {
            // The SBARCO view opens only after a sent return with motive LAN and no landing sent
            // yet, as checked in VerificaPulsanti.
            if (btnSbarco.Tag != null)
            {
                alertStart(btnSbarco.Tag.ToString());
                return;
            }
            else
                ViewState.getInstance().getViewState_STATIC(path.SBARCO, "GDB", "vs=", App.GB.pagina);
        }
        #endregion SBARCO

        //--------------------------------------------------------------------------------------------
        #region TRASBORDO
        private void btnTrasbordo_Click(object sender, RoutedEventArgs e)
        {
            // Opens the LISTATRASBORDI list when the transshipment rules cleared the Tag.
            if (btnTrasbordo.Tag != null)
            {
                alertStart(btnTrasbordo.Tag.ToString());
                return;
            }
            else
                ViewState.getInstance().getViewState_STATIC(path.LISTATRASBORDI, "GDB", "vs=", App.GB.pagina);
        }
        #endregion TRASBORDO

        //--------------------------------------------------------------------------------------------
        #region PERDITA DEGLI ATTREZZI
        private void btnPerditaAttrezzi_Click(object sender, RoutedEventArgs e)
        {
            // Opens the LISTAPERDITAATTREZZI list when the gear-loss rules cleared the Tag.
            if (btnPerditaAttrezzi.Tag != null)
            {
                alertStart(btnPerditaAttrezzi.Tag.ToString());
                return;
            }
            else
                ViewState.getInstance().getViewState_STATIC(path.LISTAPERDITAATTREZZI, "GDB", "vs=", App.GB.pagina);
        }
        #endregion PERDITA DEGLI ATTREZZI
        //--------------------------------------------------------------------------------------------

        #endregion BUTTON EVENT HANDLER
        //--------------------------------------------------------------------------------------------

        //--------------------------------------------------------------------------------------------
        #region VERIFICA PULSANTI
        private void VerificaPulsanti()
        {
            // Recomputes all buttons from stored state. Each section sets its own starting
            // _enable, writes a blocking reason into the button's Tag, and only when _enable
            // survives clears the Tag and sets Opacity to 1; otherwise the button stays at 0.3. A
            // later failing check replaces the GPS reason: with GPS off and no trip in progress,
            // the fishing Tag holds the departure message. At the end the host's forward command
            // is enabled, with its arrow animation, only when
            // Utility.dichiarazioniNonInviateStessoCF returns true.
            Boolean _enable = false;

            //Rendo tutti i pulsanti non selezionabili
            btnPartenza.Opacity = 0.3;
            btnOperazionidipesca.Opacity = 0.3;
            btnPosizione.Opacity = 0.3;
            btnNotificaTrasf.Opacity = 0.3;
            btnTrasferimento.Opacity = 0.3;
            btnNotificaprevrientro.Opacity = 0.3;
            btnRientro.Opacity = 0.3;
            btnSbarco.Opacity = 0.3;
            btnTrasbordo.Opacity = 0.3;
            btnPerditaAttrezzi.Opacity = 0.3;

            //Inizializzo variabili
            App.GB.tonnoRosso = "1";
            // tonnoRosso has just been set to "1", and every Utility and data-layer query below
            // receives it. motivo starts from the no-argument motive and is replaced by
            // RitornaMotivoRientroInviato in the departure, landing and transshipment sections.
            String motivo = Utility.RitornaMotivoRientro(null);
            Utility.StatusDichiarazione status;
            // idviaggio restricts the notice and return status queries to the current trip.
            String idviaggio = Utility.getIdTrip();
            // The departure section starts enabled, and only the checks that follow can clear it.
            _enable = true;

            #region PARTENZA
            //----------------Verifico Partenza-------------------
            //La 'Partenza' si può compilare se:
            #region VALIDAZIONE VIEW PARTENZA
            //-Se è acceso il GPS
            if (!App.GB.gpsON)
            {
                // Without GPS the departure is blocked, but a later check may replace this Tag
                // with its own reason while _enable stays false.
                btnPartenza.Tag = "Collegare un ricevitore GPS";
                _enable = false;
            }

            //-Se sono rispettati i vincoli dell'ultima Dichiarazione nel database
            //CASO 1: SE PRESENTE O STESSO PORTO DI RIENTRO    1 viaggio in corso + ultima dichiarazione inviata
            //CASO 2: SE LANDING                               1 viaggio in corso + ultima dichiarazione inviata
            //CASO 3: SE TRASBORDO                             1 viaggio in corso + ultima dichiarazione inviata + inserito almeno 1 Trasbordo
            //CASO 4: SE 1 VIAGGIO ESISTE E NON E' IN CORSO    1 Viaggio pregresso + 1 Rientro + ultima dichiarazione

            if (dep.isPartito(App.GB.tonnoRosso))
            {
                // With no departure on record only the GPS rule applies. Trip in progress and last
                // departure not sent: blocked only if isTrasmesso is false. Trip in progress with
                // the last departure sent: reaches the final else and is blocked until the trip is
                // concluded. Trip ended: the return, landing and transshipment rules below apply.
                if (Utility.isViaggioInCorso(App.GB.tonnoRosso) && !Utility.ultimaDichiarazioneInviata(App.GB.tonnoRosso, App.GB.tabellaPartenza, ""))
                {
                    if (!Utility.isTrasmesso())
                    {
                        btnPartenza.Tag = "Impossibile continuare se non si è inviato e trasmesso il Giornale di Bordo con la 'Dichiarazione di Partenza'";
                        _enable = false;
                    }
                }

                else if (!Utility.isViaggioInCorso(App.GB.tonnoRosso))
                {
                    // Trip ended: the last return must be sent, otherwise the inner else blocks
                    // with the return message.
                    if (Utility.ultimaDichiarazioneInviata(App.GB.tonnoRosso, App.GB.tabellaRientro, ""))
                    {
                        // When rtp reports a return for landing without its paired landing, the
                        // departure is blocked; a later branch may overwrite this Tag while
                        // _enable stays false.
                        if (rtp.controlloNoCoppiaSbarcoRientroPerSbarco(App.GB.tonnoRosso))
                        {
                            btnPartenza.Tag = "In caso di Rientro in porto per sbarco è necessario compilare una 'Dichiarazione di Sbarco'.";
                            _enable = false;
                        }

                        // The last landing must also be sent; once it is, the sent return motive
                        // decides whether a transshipment is needed.
                        if (!Utility.ultimaDichiarazioneInviata(App.GB.tonnoRosso, App.GB.tabellaSbarco, ""))
                        {
                            btnPartenza.Tag = "Impossibile compilare una nuova partenza, se non si è prima rientrati e non si è inviato l'ultimo Giornale di Bordo.";
                            _enable = false;
                        }
                        else if (!Utility.ultimaDichiarazioneInviata(App.GB.tonnoRosso, App.GB.tabellaRientro, ""))
                        {
                            btnPartenza.Tag = "Impossibile compilare una nuova 'Partenza', se non si è prima rientrati e non si è inviato l'ultimo Giornale di Bordo.";
                            _enable = false;
                        }
                        else
                        {
                            motivo = Utility.RitornaMotivoRientroInviato(App.GB.tonnoRosso);
                            // After a return with motive TRA a new departure needs a transshipment
                            // inserted and sent, per Utility.IsTrasbordoInseritoInviato; any other
                            // motive adds no condition here.
                            if (motivo == "TRA")
                            {
                                if (!Utility.IsTrasbordoInseritoInviato(App.GB.tonnoRosso))
                                {
                                    btnPartenza.Tag = "Impossibile compilare una nuova 'Partenza', se non si è concluso almeno un Trasbordo";
                                    _enable = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        btnPartenza.Tag = "Impossibile compilare una nuova 'Partenza', se non si è prima rientrati e non si è inviato l'ultimo Giornale di Bordo.";
                        _enable = false;
                    }
                }
                else
                {
                    btnPartenza.Tag = "Impossibile compilare una nuova 'Partenza', se non si è concluso il viaggio ed inviato il giornale di bordo";
                    _enable = false;
                }
            }
            #endregion

            // Enabling clears the Tag, which otherwise keeps its value between calls; a button
            // blocked on an earlier run would still show that reason without this reset.
            if (_enable)
            {
                btnPartenza.Tag = null;
                btnPartenza.Opacity = 1;
            }
            #endregion PARTENZA

            #region OPERAZIONI DI PESCA

            //------------Verifico Operazioni di Pesca------------
            //Le 'Operazioni di Pesca' si possono effettuare se:

            #region VALIDAZIONE VIEW PESCATA
            _enable = true;

            //-Se sonon rispettati i vincoli del database e dell'ultima Partenza Inseriesi nel database
            if (!App.GB.gpsON)
            {
                btnOperazionidipesca.Tag = "Collegare un ricevitore GPS";
                _enable = false;
            }

            // Fishing needs a trip in progress and, within it, a transmitted departure; this Tag
            // replaces the GPS one when both conditions fail.
            if (!Utility.isViaggioInCorso(App.GB.tonnoRosso))
            {
                btnOperazionidipesca.Tag = "Impossibile compilare la 'Dichiarazione di Pescata' se non si è inserita prima una nuova Partenza.";
                _enable = false;
            }
            else
            {
                if (!Utility.isTrasmesso())
                {
                    btnOperazionidipesca.Tag = "Impossibile continuare se non si è inviato e trasmesso il Giornale di Bordo con la 'Dichiarazione di Partenza'";
                    _enable = false;
                }
            }
            #endregion

            if (_enable)
            {
                btnOperazionidipesca.Tag = null;
                btnOperazionidipesca.Opacity = 1;
            }
            #endregion OPERAZIONI DI PESCA

            #region POSIZIONE DI DODICI

            //-----------Verifico Posizomne di 12mt---------------
            //La posizione di 12 miglia si compila se:
            #region VALIDAZIONE VIEW POSIZIONE

            _enable = false;
            // This section starts disabled and the GPS branch does not clear _enable; GPS is
            // required again in the final condition, so a missing receiver keeps the button dimmed
            // even when every other check passes.
            if (!App.GB.gpsON)
            {
                btnPosizione.Tag = "Collegare un ricevitore GPS";
            }

            if (!Utility.isViaggioInCorso(App.GB.tonnoRosso))
            {
                btnPosizione.Tag = "Impossibile compilare la 'Dichiarazione di Posizione' alle 12:00 se non si è inserita prima una Partenza.";
            }
            else
            {
                if (!Utility.isTrasmesso())
                {
                    btnPosizione.Tag = "Impossibile continuare se non si è inviato e trasmesso il Giornale di Bordo con la 'Dichiarazione di Partenza'";
                }
                else
                {
                    // Enabled only when far reports no 12:00 position for the day; otherwise the
                    // Tag names today's date from gpsLocalTime, formatted dd/MM/yyyy with the
                    // it-IT culture.
                    if (!far.isPescataConPosizioneDodici())
                        _enable = true;
                    else
                        btnPosizione.Tag = "Posizione in mare già inserita per il giorno " + App.GB.gpsLocalTime.ToString("dd/MM/yyyy",
                            new CultureInfo("it-IT")) + ", è possibile eliminarla in Operazioni di Pesca.";
                }
            }


            // Both _enable and GPS are required; every section that starts from false ends with
            // this same double test.
            if (_enable && App.GB.gpsON)
            {
                btnPosizione.Tag = null;
                btnPosizione.Opacity = 1; //Acccendo posizione di dodici
            }
            #endregion VALIDAZIONE VIEW POSIZIONE
            #endregion POSIZIONE DI DODICI

            #region NOTIFICA TRASFERIMENTO
            //---------------Verifica Notifica Trasferimento---------------
            //La 'Notifica Preventiva di Trasferimento' si può effettuare se:
            #region VALIDAZIONE VIEW NOTIFICA TRASFERIMENTO
            _enable = true;
            // Starts enabled: only GPS, a trip in progress and a transmitted departure are needed
            // for the transfer notice.
            if (!App.GB.gpsON)
            {
                btnNotificaTrasf.Tag = "Collegare un ricevitore GPS";
                _enable = false;
            }

            if (Utility.isViaggioInCorso(App.GB.tonnoRosso))
            {
                if (!Utility.isTrasmesso())
                {
                    btnNotificaTrasf.Tag = "Impossibile compilare la 'Dichiarazione di Notifica Preventiva di Trasferimento' se non si è inviato e trasmesso il Giornale di Bordo con la 'Dichiarazione di Partenza'";
                    _enable = false;
                }
            }
            else
            {
                btnNotificaTrasf.Tag = "Impossibile compilare la 'Dichiarazione di Notifica Preventiva di Trasferimento' se non si è inserita prima una Partenza.";
                _enable = false;
            }
            #endregion

            if (_enable)
            {
                btnNotificaTrasf.Tag = null;
                btnNotificaTrasf.Opacity = 1;
            }
            #endregion NOTIFICA TRASFERIMENTO

            #region TRASFERIMENTO
            //-------------------Verifica Trasferimento---------------
            //Il 'Trasferimento' si può compilare se:
            #region VALIDAZIONE VIEW TRASFERIMENTO
            _enable = false;
            // Starts disabled: only the species branches below can enable it, and GPS is tested
            // again at the end.
            if (!App.GB.gpsON)
            {
                btnTrasferimento.Tag = "Collegare un ricevitore GPS";
                _enable = false;
            }

            if (Utility.isViaggioInCorso(App.GB.tonnoRosso))
            {
                if (!Utility.isTrasmesso())
                {
                    btnTrasferimento.Tag = "Impossibile inserire un nuovo Trasferimento se non si è inviato e trasmesso il Giornale di Bordo con la 'Dichiarazione di Partenza'";
                }
                else
                {
                    //-se c'è a bordo una specie soggetta a notifica
                    if (Utility.haveSpecieABordo(App.GB.gpsLocalTime))
                    {
                        // With a notifiable species on board at the current GPS time, the last
                        // transfer notice from DL_MV2J_PNT must be compiled and sent; without such
                        // species no notice is required.
                        if (new DL_MV2J_PNT().ultimaNotificaCompilataInviata())
                            _enable = true;
                        else
                            btnTrasferimento.Tag = "E' necessario compilare e inviare la 'Notifica di Trasferimento' prima di inserire un nuovo Trasferimento";
                    }
                    else
                    {
                        _enable = true;
                    }
                }
            }
            else
            {
                btnTrasferimento.Tag = "Impossibile compilare la 'Dichiarazione di Trasferimento' se non si è inserita prima una partenza.";
            }


            if (_enable && App.GB.gpsON)
            {
                btnTrasferimento.Tag = null;
                btnTrasferimento.Opacity = 1;
            }
            #endregion VALIDAZIONE VIEW TRASFERIMENTO
            #endregion TRASFERIMENTO

            #region NOTIFICA PREVENTIVA
            #region VALIDAZIONE VIEW NOTIFICA PREVENTIVA
            //---------------------Verifica Notifica Preventiva di rientro-------------------
            //La 'Notifica Preventiva di Rientro' si compila se:
            _enable = false;
            if (!App.GB.gpsON)
            {
                btnNotificaprevrientro.Tag = "Collegare un ricevitore GPS";
                _enable = false;
            }


            // With a trip in progress and a transmitted departure, one notice is allowed per trip:
            // status PresenteInviata for this idviaggio blocks, any other status enables.
            if (Utility.isViaggioInCorso(App.GB.tonnoRosso))
            {
                if (!Utility.isTrasmesso())
                {
                    btnNotificaprevrientro.Tag = "Impossibile continuare se non si è inviato e trasmesso il Giornale di Bordo con la 'Dichiarazione di Partenza'";
                }
                else
                {
                    //Recupero stato dell'ultima dichiarazione di questo viaggio
                    status = Utility.StatusUltimaDichiarazioneInviata(App.GB.tonnoRosso, App.GB.tabellaNotificaRientro, idviaggio);
                    if (status == Utility.StatusDichiarazione.PresenteInviata)
                    {
                        btnNotificaprevrientro.Tag =
                            "Impossibile compilare una nuova 'Dichiarazione di Notifica Preventiva di Rientro' per questo viaggio, in quanto è già stata inviata";
                    }
                    else
                    {
                        _enable = true;
                    }
                }
            }
            else
            {
                btnNotificaprevrientro.Tag = "Impossibile compilare la 'Dichiarazione di Notifica Preventiva di Rientro' se non si è inserita prima una Partenza.";
            }


            if (_enable && App.GB.gpsON)
            {
                btnNotificaprevrientro.Tag = null;
                btnNotificaprevrientro.Opacity = 1;
            }
            #endregion VALIDAZIONE VIEW NOTIFICA PREVENTIVA
            #endregion NOTIFICA PREVENTIVA

            #region RIENTRO
            #region VALIDAZIONE VIEW RIENTRO
            //---------------------------Verifica Rientro---------------------------------------
            //Il 'Rientro' si può compilare se:
            _enable = false;
            if (!App.GB.gpsON)
            {
                btnRientro.Tag = "Collegare un ricevitore GPS";
                _enable = false;
            }


            if (Utility.isViaggioInCorso(App.GB.tonnoRosso))
            {
                if (!Utility.isTrasmesso())
                {
                    btnRientro.Tag = "Impossibile compilare una nuova 'Dichiarazione di Rientro' se non si è inviato e trasmesso il Giornale di Bordo con la 'Dichiarazione di Partenza'";
                }
                else
                {
                    //Recupero stato dell'ultima dichiarazione di questo viaggio
                    status = Utility.StatusUltimaDichiarazioneInviata(App.GB.tonnoRosso, App.GB.tabellaNotificaRientro, idviaggio);
                    // The return needs this trip's notice sent, so PresenteNonInviata or
                    // NonPresente blocks. With the notice sent, a return already sent for the same
                    // trip blocks; otherwise the button is enabled.
                    if (status == Utility.StatusDichiarazione.PresenteNonInviata || status == Utility.StatusDichiarazione.NonPresente)
                    {
                        btnRientro.Tag =
                            "Impossibile compilare una nuova 'Dichiarazione di Rientro' finchè non si compila e si invia una 'Notifica Preventiva'";
                    }
                    else
                    {
                        //Recuperao stato dell'ultimo rientro di questo viaggio
                        status = Utility.StatusUltimaDichiarazioneInviata(App.GB.tonnoRosso, App.GB.tabellaRientro, idviaggio);
                        if (status == Utility.StatusDichiarazione.PresenteInviata)
                            btnRientro.Tag = "Impossibile compilare una nuova 'Dichiarazione di Rientro' per questo viaggio, in quanto è già stata inviata";
                        else
                            _enable = true;

                    }
                }
            }
            else
            {
                // No trip in progress: a return is allowed only when the last return declaration
                // is not yet sent, queried with an empty trip id instead of idviaggio.
                if (!Utility.ultimaDichiarazioneInviata(App.GB.tonnoRosso, App.GB.tabellaRientro, ""))
                    _enable = true;
                else
                    btnRientro.Tag = "Impossibile compilare una nuova 'Dichiarazione di Rientro' per questo viaggio, in quanto è già stata inviata";
            }

            if (_enable && App.GB.gpsON)
            {
                btnRientro.Tag = null;
                btnRientro.Opacity = 1;
            }
            #endregion VALIDAZIONE VIEW RIENTRO
            #endregion RIENTRO

            #region SBARCO
            #region VALIDAZIONE VIEW SBARCO
            //---------------------------Verifica Sbarco---------------------------------------
            //Lo 'Sbarco' si può compilare se:
            _enable = false;
            if (!App.GB.gpsON)
            {
                btnSbarco.Tag = "Collegare un ricevitore GPS";
                _enable = false;
            }


            // Landing requires a departure on record and no trip in progress; then the sent return
            // motive must be LAN and no landing may have been sent yet.
            if (!Utility.isViaggioInCorso(App.GB.tonnoRosso) && dep.isPartito(App.GB.tonnoRosso))
            {
                //Lo sbarco è permesso solo se il rientro è gia stato compilato per sbarco (LAN)
                motivo = Utility.RitornaMotivoRientroInviato(App.GB.tonnoRosso);
                if (motivo == "LAN")
                {
                    if (Utility.IsSbarcoInseritoInviato(App.GB.tonnoRosso))
                        btnSbarco.Tag = "La 'Dichiarazione di Sbarco' è già stata inviata.";
                    else
                        _enable = true;
                }
                else
                {
                    btnSbarco.Tag = "Impossibile compilare la 'Dichiarazione di Sbarco' se non si è inserito prima un rientro per Sbarco.";
                }
            }
            else
            {
                // Otherwise the Tag names the missing precondition: no departure at all, a
                // departure not transmitted, or a trip still in progress.
                if (dep.isPartito(App.GB.tonnoRosso))
                    if (!Utility.isTrasmesso())
                        btnSbarco.Tag = "Impossibile compilare la 'Dichiarazione di Sbarco' se non si è inviato e trasmesso il Giornale di Bordo con la 'Dichiarazione di Partenza'";
                    else
                        btnSbarco.Tag = "Impossibile compilare la 'Dichiarazione di Sbarco', se non si è concluso il viaggio ed inviato il giornale di bordo";
                else
                    btnSbarco.Tag = "Impossibile compilare la 'Dichiarazione di Sbarco' se non si è inserita prima una Partenza.";

            }


            if (_enable && App.GB.gpsON)
            {
                btnSbarco.Tag = null;
                btnSbarco.Opacity = 1;
            }
            #endregion VALIDAZIONE VIEW SBARCO
            #endregion SBARCO

            #region TRASBORDO
            #region VALIDAZIONE VIEW TRASBORDO
            //---------------------------Verifica Trasbordo---------------------------------------
            //Il 'Trasbordo' si può compilare se:
            _enable = false;
            if (!App.GB.gpsON)
            {
                btnTrasbordo.Tag = "Collegare un ricevitore GPS";
                _enable = false;
            }


            // Transshipment needs a departure, no trip in progress and a sent return with motive
            // LAN or TRA.
            if (dep.isPartito(App.GB.tonnoRosso))
            {
                //Non deve esserci un viaggio in corso
                if (!Utility.isViaggioInCorso(App.GB.tonnoRosso))
                {
                    //Il trasbordo è permesso solo se il rientro precedente è gia stato compilato e inviato (TRA o LAN)
                    motivo = Utility.RitornaMotivoRientroInviato(App.GB.tonnoRosso);
                    // pregressoViaggioAbilitato then decides: false enables the button; true
                    // enables it only while the page was opened as pregresso with tonnoRosso "1",
                    // and otherwise the Tag says the declaration is compilable only from past
                    // declarations.
                    if (motivo == "LAN" || motivo == "TRA")
                    {
                        // Se non è abilitato il pregresso permetto di farlo
                        if(App.GB.pregressoViaggioAbilitato == false)
                        {
                            _enable = true;
                        }
                        // Se è abilitato e pregressoArrivaDa
                        else
                        {
                            // Se è il tonno rosso ok
                            if(App.GB.pregressoArrivaDa && App.GB.tonnoRosso == "1")
                            {
                                _enable = true;
                            }
                            else if (App.GB.pregressoViaggioAbilitato == false && App.GB.pregressoArrivaDa == false)
                            {
                                _enable = false;
                            }
                            else
                            {
                                btnTrasbordo.Tag = "La 'Dichiarazione di Trasbordo' è compilabile solo dalle dichiarazioni pregresse.";
                            }
                        }                        
                    }
                    else
                    {
                        btnTrasbordo.Tag = "Impossibile compilare la 'Dichiarazione di Trasbordo' se non si è inserito prima un rientro per Sbarco o Trasbordo.";
                    }
                }
                else
                {
                    // While a trip is in progress the Tag reports either the untransmitted
                    // departure or that transshipment waits for the return to port.
                    if (!Utility.isTrasmesso())
                        btnTrasbordo.Tag = "Impossibile compilare una nuova 'Dichiarazione di Trasbordo' se non si è inviato e trasmesso il Giornale di Bordo con la 'Dichiarazione di Partenza'";
                    else
                        btnTrasbordo.Tag = "La 'Dichiarazione di Trasbordo' è compilabile dopo essere rientrati in porto.";
                }
            }
            else
            {
                btnTrasbordo.Tag = "Impossibile compilare una 'Dichiarazione di Trasbordo' se non si è inserita prima una partenza.";
            }


            if (_enable && App.GB.gpsON)
            {
                btnTrasbordo.Tag = null;
                btnTrasbordo.Opacity = 1;
            }
            #endregion VALIDAZIONE VIEW TRASBORDO
            #endregion TRASBORDO

            #region PERDITA ATTREZZI
            #region VALIDAZIONE VIEW PERDITA ATTREZZI
            //---------------------------Verifica Perdita Attrezzi-------------------------
            //La 'Dichiarazione di Perdita degli Attrezzi' si può compilare se:
            _enable = false;
            if (!App.GB.gpsON)
            {
                btnPerditaAttrezzi.Tag = "Collegare un ricevitore GPS";
                _enable = false;
            }


            // Gear loss needs a trip in progress, a transmitted departure and
            // Utility.AbilitaPerditaAttrezzi returning true; otherwise the Tag names the first
            // missing condition.
            if (Utility.isViaggioInCorso(App.GB.tonnoRosso))
            {
                if (!Utility.isTrasmesso())
                {
                    btnPerditaAttrezzi.Tag = "Impossibile compilare la 'Dichiarazione di Perdita degli Attrezzi' se non si è inviato e trasmesso il Giornale di Bordo con la 'Dichiarazione di Partenza'";
                }
                else
                {
                    if (Utility.AbilitaPerditaAttrezzi())
                        _enable = true;
                    else
                    {
                        _enable = false;
                        btnPerditaAttrezzi.Tag = "Impossibile compilare la 'Dichiarazione di Perdita degli Attrezzi' se non c'è alcuna 'Operazione di Pesca' in corso.";
                    }
                }
            }
            else
            {
                btnPerditaAttrezzi.Tag = "Impossibile compilare la 'Dichiarazione di Perdita degli Attrezzi' se non si è inserita prima una Partenza.";
            }


            if (_enable && App.GB.gpsON)
            {
                btnPerditaAttrezzi.Tag = null;
                btnPerditaAttrezzi.Opacity = 1;
            }
            #endregion VALIDAZIONE VIEW PERDITA ATTREZZI
            #endregion PERDITA ATTREZZI


            #region AZIONE PULSANTE AVANTI
            // Verifico se i giornali non sono stati inviati allo stesso CF
            if (Utility.dichiarazioniNonInviateStessoCF(App.GB.cf))
            {
                ((MainView)App.GB.pagina).AnimazioneFreccia();
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            }
            else
            {
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            }
            #endregion AZIONE PULSANTE AVANTI

        }
        #endregion VERIFICA PULSANTI

        //--------------------------------------------------------------------------------------------
        #region UTILITY
        void alertStart(String msg)
        {
            // Shows msg in the banner, then dispatcherAlert hides it after one interval.
            alertBorder.Visibility = Visibility.Visible;
            alert.Text = msg;

            dispatcherAlert.Tick += new EventHandler(dispatcherAlert_Tick);
            // The 2-second interval is set before Start, so the banner stays up for one tick
            // before dispatcherAlert_Tick hides it and stops the timer.
            dispatcherAlert.Interval = new TimeSpan(0, 0, 2);
            dispatcherAlert.Start();
        }

        //--------------------------------------------------------------------------------------------
        private enum mode
        {
            /// <summary>
            /// start dims the page and pauses the status timer, stop restores it and re-checks the
            /// buttons, text changes only the banner message.
            /// </summary>
            start,
            stop,
            text
        }

        //--------------------------------------------------------------------------------------------
        void aggiornamentoGrafica(mode modo, String testo)
        {
            // Dispatcher.Invoke called from the UI thread runs the lambda synchronously, so the
            // opacities are applied before the timer is stopped. The 0.5 on cmdIndietro is what
            // Indietro reads to refuse back navigation.
            if (modo == mode.start)
            {
                Dispatcher.Invoke(() =>
                                             {
                                                 ((MainView)App.GB.pagina).cmdIndietro.Opacity = 0.5;
                                                 alertBorder.Visibility = Visibility.Visible;
                                                 alertBorder.InvalidateArrange();
                                                 btnPartenza.Opacity = 0.5;
                                                 btnOperazionidipesca.Opacity = 0.5;
                                                 btnPosizione.Opacity = 0.5;
                                                 btnNotificaTrasf.Opacity = 0.5;
                                                 btnTrasferimento.Opacity = 0.5;
                                                 btnNotificaprevrientro.Opacity = 0.5;
                                                 btnRientro.Opacity = 0.5;
                                                 btnSbarco.Opacity = 0.5;
                                                 btnTrasbordo.Opacity = 0.5;
                                                 btnPerditaAttrezzi.Opacity = 0.5;
                                                 alert.Text = testo;
                                             });
                // Stopping the timer keeps the 5-second status refresh from running between the
                // awaited server calls.
                dispatcherTimer.Stop();
            }
            else if (modo == mode.stop)
            {
                // Every button is first set to 1, then VerificaPulsanti puts each back to 0.3 or 1
                // by its rules, so the values here last only until that call returns.
                Dispatcher.Invoke(() =>
                                             {
                                                 ((MainView)App.GB.pagina).cmdIndietro.Opacity = 1;
                                                 alertBorder.Visibility = Visibility.Hidden;
                                                 btnPartenza.Opacity = 1;
                                                 btnOperazionidipesca.Opacity = 1;
                                                 btnPosizione.Opacity = 1;
                                                 btnNotificaTrasf.Opacity = 1;
                                                 btnTrasferimento.Opacity = 1;
                                                 btnNotificaprevrientro.Opacity = 1;
                                                 btnRientro.Opacity = 1;
                                                 btnSbarco.Opacity = 1;
                                                 btnTrasbordo.Opacity = 1;
                                                 btnPerditaAttrezzi.Opacity = 1;
                                                 alert.Text = testo;
                                                 VerificaPulsanti();
                                             });
                // The status timer resumes at whatever interval it had; after the first tick that
                // is 5 seconds.
                dispatcherTimer.Start();
            }
            else if (modo == mode.text)
            {
                // text mode changes only the banner message, leaving opacities and timer as they
                // are.
                alert.Text = testo;
            }


            // A synchronous Invoke of an empty delegate at Background priority returns only after
            // the dispatcher has processed pending higher-priority work such as layout and
            // rendering, so the new banner text and opacities appear on screen before the caller
            // continues to its next awaited call.
            Application.Current.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Background,
                    (Action) delegate ()
                    {

                    }
                    );
        }
        #endregion UTILITY

        //--------------------------------------------------------------------------------------------
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Both timers stop when the control is unloaded, so no further status refresh or
            // banner hide runs against this page after navigation.
            dispatcherTimer.Stop();
            dispatcherAlert.Stop();
        }

        //--------------------------------------------------------------------------------------------
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The button style follows the page mode: menuButtonPregresso for the pregresso flow,
            // menuButton otherwise; FindResource throws when a key cannot be resolved.
            if (App.GB.pregressoArrivaDa)
            {
                //Unico stile per tutti i pulsanti
                btnPartenza.Style = (Style)FindResource("menuButtonPregresso");
                btnNotificaprevrientro.Style = (Style)FindResource("menuButtonPregresso");
                btnOperazionidipesca.Style = (Style)FindResource("menuButtonPregresso");
                btnPosizione.Style = (Style)FindResource("menuButtonPregresso");
                btnRientro.Style = (Style)FindResource("menuButtonPregresso");
                btnSbarco.Style = (Style)FindResource("menuButtonPregresso");
                btnTrasbordo.Style = (Style)FindResource("menuButtonPregresso");
                btnNotificaTrasf.Style = (Style)FindResource("menuButtonPregresso");
                btnPerditaAttrezzi.Style = (Style)FindResource("menuButtonPregresso");
                btnTrasferimento.Style = (Style)FindResource("menuButtonPregresso");
            }
            else
            {
                //Unico stile per tutti i pulsanti
                btnPartenza.Style = (Style)FindResource("menuButton");
                btnNotificaprevrientro.Style = (Style)FindResource("menuButton");
                btnOperazionidipesca.Style = (Style)FindResource("menuButton");
                btnPosizione.Style = (Style)FindResource("menuButton");
                btnRientro.Style = (Style)FindResource("menuButton");
                btnSbarco.Style = (Style)FindResource("menuButton");
                btnTrasbordo.Style = (Style)FindResource("menuButton");
                btnNotificaTrasf.Style = (Style)FindResource("menuButton");
                btnPerditaAttrezzi.Style = (Style)FindResource("menuButton");
                btnTrasferimento.Style = (Style)FindResource("menuButton");
            }

            // Without GPS the user is offered the diagnostics window; OK, labelled DIAGNOSTICA,
            // opens UserViewDiagnostica modally on the gnss tab before the status timer is set up.
            if (!App.GB.gpsON)
            {
                if (MessageBoxEx.Show("La posizione geografica non è attualmente rilevata.\nCliccare su DIAGNOSTICA per verificare le impostazioni.",
                                  "Localizzazione", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, TextAlignment.Center, "DIAGNOSTICA", "Annulla") == MessageBoxResult.OK)
                {
                    UserViewDiagnostica gps = new UserViewDiagnostica(App.GlobalData.tabDiagnostica.gnss);
                    gps.ShowDialog();
                }
            }

            //-------------------------------------------
            //Per leggere il flag AUX dello stato dal database
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            // A 10 ms first interval runs the full check almost immediately after load;
            // dispatcherTimer_Tick then lengthens it to 5 seconds.
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(10);
            dispatcherTimer.Start();
        }

        //--------------------------------------------------------------------------------------------
        bool is12mt()
        {
            // Reads the first row of the first table returned by DL_MV2JANAG.select(); a blank or
            // whitespace LFT value gives false.
            DL_MV2JANAG an = new DL_MV2JANAG();
            System.Data.DataSet ds = an.select();
            if (String.IsNullOrWhiteSpace(ds.Tables[0].Rows[0]["LFT"].ToString()))
            {
                return false;
            }
            else
            {
                double _lft = Convert.ToDouble(ds.Tables[0].Rows[0]["LFT"].ToString());
                if (_lft >= 12)
                {
                    return true;
                }
                else
                    return false;
            }
        }
    }
}
