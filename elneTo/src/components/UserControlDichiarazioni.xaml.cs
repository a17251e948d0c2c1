/*
 * Drives the declarations menu page: a grid of buttons that each open one logbook declaration
 * page, plus a colored status message about the 'Dichiarazione di Partenza'. A DispatcherTimer
 * started on load runs gestisciSemaforo and VerificaPulsanti 10 ms after loading and then every 5
 * seconds. VerificaPulsanti dims every button and brings back to full opacity only those whose
 * checks pass, storing the blocking reason in the button's Tag. Each click handler flashes that
 * Tag text in the alert strip when it is set and otherwise navigates through ViewState. The
 * Partenza button first awaits a series of server checks, with aggiornamentoGrafica pausing the
 * timer and marking the page busy meanwhile; the page also answers Continua/Indietro messages from
 * the hosting MainView and reads and writes many App.GB fields.
 */
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.Resources;
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using static elneTo.businessLayer.Utility;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Data;
using System.Windows.Media;
using System.Globalization;
using NodaTime;
using elneTo.Views;
using System.Windows.Input;

namespace elneTo.components
{
    public partial class UserControlDichiarazioni : UserControl
    {
        /// <summary>
        /// Selects which of the three message background images assegnaImmagineSemaforo loads;
        /// gestisciSemaforo maps the semaforo codes 1, 2 and 3 to green, orange and red.
        /// </summary>
        private enum color
        {
            red,
            orange,
            green,
        }

        /// <summary>
        /// States passed to aggiornamentoGrafica: start shows the alert text, dims the buttons and
        /// pauses the refresh timer; stop undoes that and reruns the button checks; text only
        /// replaces the alert text.
        /// </summary>
        private enum mode
        {
            start,
            stop,
            text
        }

        /// <summary>
        /// False until the first tick of dispatcherTimer has run; that first tick is the one that
        /// switches the timer from its 10 ms start-up interval to 5 seconds.
        /// </summary>
        bool controlliEffettuati = false;

        /// <summary>
        /// Data objects queried by VerificaPulsanti: dep.isPartito gates Partenza, Sbarco and
        /// Trasbordo, far.isPescataConPosizioneDodici gates Posizione, and
        /// rtp.controlloNoCoppiaSbarcoRientroPerSbarco can block a new Partenza.
        /// </summary>
        private DL_MV2J_DEP dep = new DL_MV2J_DEP();
        private DL_MV2J_FAR far = new DL_MV2J_FAR();
        private DL_MV2J_RTP rtp = new DL_MV2J_RTP();
        /// <summary>
        /// Periodic refresh timer: started in UserControl_Loaded, paused by
        /// aggiornamentoGrafica(start), restarted by aggiornamentoGrafica(stop) and stopped in
        /// UserControl_Unloaded.
        /// </summary>
        DispatcherTimer dispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// One-shot timer used by alertStart to hide alertBorder 2 seconds after a message is
        /// shown.
        /// </summary>
        DispatcherTimer dispatcherAlert = new DispatcherTimer();

        /// <summary>
        /// The first tick stops the timer, changes Interval to 5 seconds, runs both refreshes and
        /// only then restarts it, so the next tick comes 5 seconds after the checks end rather than
        /// another 10 ms later. Later ticks just repeat the two refreshes; DispatcherTimer ticks
        /// run on the UI thread, so the page does not respond while the checks query the data
        /// layer.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (!controlliEffettuati)
            {
                dispatcherTimer.Stop();
                dispatcherTimer.Interval = new TimeSpan(0, 0, 5);
                gestisciSemaforo();
                VerificaPulsanti();
                controlliEffettuati = true;
                dispatcherTimer.Start();
            }
            else
            {
                gestisciSemaforo();
                VerificaPulsanti();
            }
        }

        /// <summary>
        /// Hides the alert and stops the timer at once, so each alertStart call shows its text for
        /// a single 2-second interval.
        /// </summary>
        private void dispatcherAlert_Tick(object sender, EventArgs e)
        {
            alertBorder.Visibility = Visibility.Hidden;
            dispatcherAlert.Stop();
        }

        public UserControlDichiarazioni()
        {
            // InitializeComponent must run first so alertBorder and the buttons exist before they
            // are touched below.
            InitializeComponent();

            // The alert strip starts hidden; alertStart and aggiornamentoGrafica(start) are the
            // only places in this page that show it.
            alertBorder.Visibility = Visibility.Hidden;

            (App.GB.pagina as MainView).AssegnaControllo().NewMessage += MessageHandler;

            // pregressoArrivaDa selects the page title; the other SetupPagina arguments are
            // identical in both branches, and UserControl_Loaded uses the same flag to choose the
            // button style.
            if (!App.GB.pregressoArrivaDa)
                Webpart.SetupPagina(true, true, true, true, false, true, "", "Dichiarazioni", "INVIO", "");
            else
                Webpart.SetupPagina(true, true, true, true, false, true, "", "Dichiarazioni pregresse", "INVIO", "");
            // These App.GB flags are reset every time this page is constructed, before any button
            // can be pressed.
            App.GB.correzione = false;
            App.GB.notificaTrasferimentoInserita = false;
            // Copies the current ViewState into BackViewState before this page changes anything
            // else.
            App.GB.BackViewState = App.GB.ViewState;
            App.GB.primoCaricamentoPagina = true;
            // Called here as well as on every timer tick so the status text and its colored
            // background are already set when the page first appears, before the first tick.
            gestisciSemaforo();
        }
        /// <summary>
        /// Receives commands from the MainView control obtained in the constructor: Continua
        /// navigates to INVIO, Indietro goes back to OPERAZIONI, Aux and any unrecognized string
        /// are ignored, and Unload detaches this handler.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
                Invio();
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
                // Detaching stops the host from calling into this page after it is gone; the
                // handler is removed through App.GB.paginaPadre, and nothing is detached when that
                // is null.
                if (App.GB.paginaPadre != null)
                    (App.GB.paginaPadre as MainView).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        private void Invio()
        {
            // Navigates to the INVIO page. VerificaPulsanti enables cmdContinua only when
            // Utility.dichiarazioniNonInviateStessoCF is true for App.GB.cf.
            ViewState.getInstance().getViewState_STATIC(page: path.INVIO, sessionstate: "GDB", param: "vs=", control: App.GB.pagina);
        }
        private void Indietro()
        {
            // Opacity exactly 1 is the signal that no server check is running:
            // aggiornamentoGrafica(start) sets cmdIndietro to 0.5 and stop sets it back to 1, so
            // pressing back during the Partenza checks does nothing.
            if ((App.GB.pagina as MainView).cmdIndietro.Opacity == 1) ViewState.getInstance().getViewState_STATIC(page: path.OPERAZIONI, sessionstate: "GDB", param: "vs=", control: App.GB.pagina);

        }
        /// <summary>
        /// Maps the code from Utility.semaforo to a message and a background: 1 gives green with
        /// the sent-and-transmitted text, 2 orange with the reminder to send before leaving port, 3
        /// red with the cannot-leave-port text. Any other code leaves the previous text and
        /// background in place.
        /// </summary>
        private void gestisciSemaforo()
        {
            int colore = Utility.semaforo();

            if (colore == 1)
            {
                txtMessaggi.Text = "  La 'Dichiarazione di Partenza' risulta correttamente inviata e trasmessa";
                assegnaImmagineSemaforo(color.green);
            }
            if (colore == 2)
            {
                txtMessaggi.Text = " Si ricorda che, prima di lasciare il porto, e' necessario inserire la 'Dichiarazione di Partenza' ed effettuarne l’invio.";
                assegnaImmagineSemaforo(color.orange);
            }
            if (colore == 3)
            {
                txtMessaggi.Text = " Non è possibile lasciare il porto! La 'Dichiarazione di Partenza' non risulta ancora trasmessa al SIAN.";
                assegnaImmagineSemaforo(color.red);
            }
        }

        /// <summary>
        /// Builds a BitmapImage from a pack URI to an image compiled into the application and
        /// paints it as the txtMessaggi background. UriSource has to be set between BeginInit and
        /// EndInit; each of the three enum values sets one.
        /// </summary>
        private void assegnaImmagineSemaforo(color _color)
        {
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            switch (_color)
            {
                case color.red:
                    bitmapImage.UriSource = new Uri("pack://application:,,,/images/background/messaggio_red.png", UriKind.RelativeOrAbsolute);
                    break;
                case color.orange:
                    bitmapImage.UriSource = new Uri("pack://application:,,,/images/background/messaggio_orange.png", UriKind.RelativeOrAbsolute);
                    break;
                case color.green:
                    bitmapImage.UriSource = new Uri("pack://application:,,,/images/background/messaggio_green.png", UriKind.RelativeOrAbsolute);
                    break;
            }
            bitmapImage.EndInit();
            // A new ImageBrush replaces the previous background on every call, once per timer
            // tick.
            txtMessaggi.Background = new ImageBrush(bitmapImage);
        }

        /// <summary>
        /// Partenza flow: a blocked button only flashes its reason; otherwise the handler resets
        /// tonnoRosso and partenzaInDeroga, runs the server formal checks with up to three
        /// attempts, then, if internet is available and the checks did not fail three times,
        /// refreshes the whitelist, the sampling interval and the messages, and finally navigates
        /// to PARTENZA. The awaits resume on the UI thread, so each aggiornamentoGrafica call can
        /// update the controls directly.
        /// </summary>
        async private void btnPartenza_Click(object sender, RoutedEventArgs e)
        {
            if (btnPartenza.Tag != null)
            {
                alertStart(btnPartenza.Tag.ToString());
                return;
            }

            // Reset before the checks: tonnoRosso is read by every VerificaPulsanti section, and
            // partenzaInDeroga is set again below only when the server rejects the checks and exit
            // is not inhibited.
            App.GB.tonnoRosso = "0";
            App.GB.partenzaInDeroga = false;

            // contatoreErrori counts only results with Error set; a valid answer, positive or
            // negative, ends the loop through operazioneCompletata instead.
            int contatoreErrori = 0;
            bool operazioneCompletata = false;

            // Start mode pauses dispatcherTimer so VerificaPulsanti does not restyle the buttons
            // while CheckBK is awaited.
            aggiornamentoGrafica(mode.start, "Verifica controlli formali di partenza da Server, attendere...");

            Api update = new Api();
            core.Request.RequestResult updateResult;
            // Trace: error, error, answer gives contatoreErrori 2 and operazioneCompletata true,
            // so the later steps run; three errors end the loop with contatoreErrori 3, skip those
            // steps, yet the page still navigates to PARTENZA unless internet is unavailable.
            do
            {
                // Disabled during each await so a second click cannot start a parallel run of this
                // handler.
                btnPartenza.IsEnabled = false;
                updateResult = await Api.CheckBK();
                // Stop mode restores the opacities, reruns VerificaPulsanti and restarts the timer
                // before any message box appears.
                aggiornamentoGrafica(mode.stop, "");
                Mouse.OverrideCursor = Cursors.Arrow;

                if (updateResult.Error)
                {
                    contatoreErrori++;
                    // The dialog shows the attempt number out of 3 with a RIPROVA button; start
                    // mode is entered again for the next attempt, including after the third error,
                    // when the loop then ends.
                    MessageBoxEx.Show(string.Format("{0}\nTentativo {1} di 3", updateResult.ResultString, contatoreErrori), "Controlli formali di partenza", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "RIPROVA", "");
                    aggiornamentoGrafica(mode.start, "Verifica controlli formali di partenza da Server, attendere...");
                }
                else
                {
                    // No error but not Ok is a negative server answer: the reason is shown, then
                    // either the departure is stopped when App.GB.uscitaInibita is set or it goes
                    // on with partenzaInDeroga true.
                    if (!updateResult.Ok)
                    {
                        MessageBoxEx.Show(updateResult.ResultString, "Controlli formali di partenza", MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Left);
                        if (App.GB.uscitaInibita)
                        {
                            // Returning here leaves the page in the idle state restored by the
                            // stop call above, with the timer running.
                            btnPartenza.IsEnabled = true;
                            return;
                        }
                        App.GB.partenzaInDeroga = true;
                    }
                    operazioneCompletata = true;
                }
            }
            while (contatoreErrori < 3 && !operazioneCompletata);

            // Re-enabled once the loop has ended, whichever way it ended.
            btnPartenza.IsEnabled = true;
            // Without internet the start mode entered after a third error is undone and the
            // handler ends without navigating; after a successful answer the extra stop call only
            // resets opacities, reruns the checks and restarts the timer.
            if (!App.GB.internetDisponibile)
            {
                aggiornamentoGrafica(mode.stop, "");
                btnPartenza.IsEnabled = true;
                return;
            }

            // Runs only when fewer than three errors occurred, that is when CheckBK gave an
            // answer. An error in any step is reported but stops neither the later steps nor the
            // final navigation.
            if (contatoreErrori < 3)
            {
                aggiornamentoGrafica(mode.start, "Verifica presenza in WhiteList, attendere...");
                updateResult = await update.getListaWhiteList();
                if (updateResult.Error)
                {
                    // The error text stays in the alert strip until the next start call replaces
                    // it.
                    aggiornamentoGrafica(mode.start, updateResult.ResultString);
                    MessageBoxEx.Show(updateResult.ResultString, "Verifica presenza in WhiteList", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                }

                aggiornamentoGrafica(mode.start, "Aggiorna int. campionamento Zona di Sforzo, attendere...");
                updateResult = await update.MV_API_AGGIORNA_INT_CAMP_SFORZO();
                if (updateResult.Error)
                {
                    aggiornamentoGrafica(mode.start, updateResult.ResultString);
                    MessageBoxEx.Show(updateResult.ResultString, "Aggiorna int. campionamento Zona di Sforzo", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                }

                aggiornamentoGrafica(mode.start, "Verifica presenza nuovi messaggi, attendere...");
                // VerificaMessaggi is awaited like the other steps and only its Error flag is
                // examined.
                ShortMessageService sms = new ShortMessageService();
                core.Request.RequestResult smsResult = await sms.VerificaMessaggi();
                if (smsResult.Error)
                {
                    MessageBoxEx.Show(smsResult.ResultString, "Controllo Messaggi", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                }
            }

            btnPartenza.IsEnabled = true;

            // No stop call precedes this, so the page is left in start mode with its timer stopped
            // when it navigates; partenzaInDeroga is true here when the formal checks were
            // rejected without exit being inhibited.
            ViewState.getInstance().getViewState_STATIC(page: path.PARTENZA, sessionstate: "GDB", param: "vs=", control: App.GB.pagina);
        }

        /// <summary>
        /// A blocked button flashes its Tag; otherwise two confirmation prompts can still stop the
        /// navigation to LISTAPESCATE.
        /// </summary>
        private void btnOperazionidipesca_Click(object sender, RoutedEventArgs e)
        {
            if (btnOperazionidipesca.Tag != null)
            {
                alertStart(btnOperazionidipesca.Tag.ToString());
            }
            else
            {
                // CompareTo greater than 0 means GPS local time minus 3 days is later than the
                // value Utility.selectDataMax returns for tabellaPartenza. Example: with GPS time
                // on day 10 the threshold is day 7, so a latest value on day 5 triggers the
                // warning and one on day 8 does not.
                if (App.GB.gpsLocalTime.AddDays(-3).CompareTo(Utility.selectDataMax(App.GB.tonnoRosso, App.GB.tabellaPartenza, "")) > 0)
                {
                    if (MessageBoxEx.Show("ATTENZIONE: si sta inserendo una bordata di pesca appartenente ad un viaggio iniziato più di 3 giorni fa. Vuoi proseguire nell’inserimento?", "Pescata", MessageBoxButton.YesNo, MessageBoxImage.Warning, TextAlignment.Center) == MessageBoxResult.No)
                        return;
                }
                // The second prompt appears when CheckNotificaPreventivaRientro is true for
                // App.GB.codiceUnivocoPartenza; answering No to either prompt returns without
                // navigating.
                if (Utility.CheckNotificaPreventivaRientro(App.GB.codiceUnivocoPartenza))
                {
                    if (MessageBoxEx.Show("ATTENZIONE: è già stata inviata una 'Notifica di Rientro', continuare?", "Pescata", MessageBoxButton.YesNo, MessageBoxImage.Warning, TextAlignment.Center) == MessageBoxResult.No)
                        return;
                }
                ViewState.getInstance().getViewState_STATIC(page: path.LISTAPESCATE, sessionstate: "GDB", param: "vs=", control: App.GB.pagina);
            }
        }

        /// <summary>
        /// VerificaPulsanti only dims these buttons and never disables them, so clicks still arrive
        /// here; a non-null Tag means blocked and its reason is flashed instead of navigating to
        /// NOTIFICAPREVENTIVA.
        /// </summary>
        private void btnNotificaprevrientro_Click(object sender, RoutedEventArgs e)
        {
            if (btnNotificaprevrientro.Tag != null)
            {
                alertStart(btnNotificaprevrientro.Tag.ToString());
            }
            else
                ViewState.getInstance().getViewState_STATIC(page: path.NOTIFICAPREVENTIVA, sessionstate: "GDB", param: "vs=", control: App.GB.pagina);

        }

        /// <summary>
        /// Besides the Tag gate, RIENTRO is opened only when DL_MV2J_GSA.IsInOutCompleto is true;
        /// otherwise a message asks to complete the entries and exits from third-country waters.
        /// </summary>
        private void btnRientro_Click(object sender, RoutedEventArgs e)
        {
            if (btnRientro.Tag != null)
            {
                alertStart(btnRientro.Tag.ToString());
            }
            else
            {
                DL_MV2J_GSA gsa = new DL_MV2J_GSA();
                if (!gsa.IsInOutCompleto())
                {
                    MessageBoxEx.Show("Impossibile rientrare.\nCompletare le fasi di compilazione delle Entrate/Uscite dalle acque di paesi terzi.", "Rientro", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                }
                else
                    ViewState.getInstance().getViewState_STATIC(page: path.RIENTRO, sessionstate: "GDB", param: "vs=", control: App.GB.pagina);

            }
        }

        /// <summary>
        /// Opens SBARCO only when VerificaPulsanti left no reason in Tag.
        /// </summary>
        private void btnSbarco_Click(object sender, RoutedEventArgs e)
        {
            if (btnSbarco.Tag != null)
            {
                alertStart(btnSbarco.Tag.ToString());
            }
            else
                ViewState.getInstance().getViewState_STATIC(page: path.SBARCO, sessionstate: "GDB", param: "vs=", control: App.GB.pagina);
        }

        /// <summary>
        /// Opens LISTATRASBORDI only when VerificaPulsanti left no reason in Tag.
        /// </summary>
        private void btnTrasbordo_Click(object sender, RoutedEventArgs e)
        {
            if (btnTrasbordo.Tag != null)
            {
                alertStart(btnTrasbordo.Tag.ToString());
            }
            else
                ViewState.getInstance().getViewState_STATIC(page: path.LISTATRASBORDI, sessionstate: "GDB", param: "vs=", control: App.GB.pagina);
        }

        /// <summary>
        /// Opens LISTARIGETTO only when VerificaPulsanti left no reason in btnRigettoMare.Tag.
        /// </summary>
        private void btnRigettomare_Click(object sender, RoutedEventArgs e)
        {
            if (btnRigettoMare.Tag != null)
            {
                alertStart(btnRigettoMare.Tag.ToString());
            }
            else
                ViewState.getInstance().getViewState_STATIC(page: path.LISTARIGETTO, sessionstate: "GDB", param: "vs=", control: App.GB.pagina);

        }

        /// <summary>
        /// Opens LISTAPERDITAATTREZZI only when VerificaPulsanti left no reason in Tag.
        /// </summary>
        private void btnPerditaattrezzi_Click(object sender, RoutedEventArgs e)
        {
            if (btnPerditaattrezzi.Tag != null)
            {
                alertStart(btnPerditaattrezzi.Tag.ToString());
            }
            else
                ViewState.getInstance().getViewState_STATIC(page: path.LISTAPERDITAATTREZZI, sessionstate: "GDB", param: "vs=", control: App.GB.pagina);

        }

        /// <summary>
        /// Opens POSIZIONEDODICI only when VerificaPulsanti left no reason in Tag.
        /// </summary>
        private void btnPosizione_Click(object sender, RoutedEventArgs e)
        {
            if (btnPosizione.Tag != null)
            {
                alertStart(btnPosizione.Tag.ToString());
            }
            else
                ViewState.getInstance().getViewState_STATIC(page: path.POSIZIONEDODICI, sessionstate: "GDB", param: "vs=", control: App.GB.pagina);

        }

        /// <summary>
        /// Opens INGRESSOUSCITA only when VerificaPulsanti left no reason in Tag.
        /// </summary>
        private void btnEntrataUscita_Click(object sender, RoutedEventArgs e)
        {
            if (btnEntrataUscita.Tag != null)
            {
                alertStart(btnEntrataUscita.Tag.ToString());
            }
            else
                ViewState.getInstance().getViewState_STATIC(page: path.INGRESSOUSCITA, sessionstate: "GDB", param: "vs=", control: App.GB.pagina);
        }

        /// <summary>
        /// Runs on every load: applies the style matching pregressoArrivaDa, offers the diagnostics
        /// dialog when no GPS position is available, then starts the refresh timer.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (App.GB.pregressoArrivaDa)
            {
                // Nine buttons are restyled; btnEntrataUscita keeps its own style, and
                // VerificaPulsanti may change its background instead.
                btnPartenza.Style = (Style)FindResource("menuButtonPregresso");
                btnNotificaprevrientro.Style = (Style)FindResource("menuButtonPregresso");
                btnOperazionidipesca.Style = (Style)FindResource("menuButtonPregresso");
                btnPerditaattrezzi.Style = (Style)FindResource("menuButtonPregresso");
                btnPosizione.Style = (Style)FindResource("menuButtonPregresso");
                btnRientro.Style = (Style)FindResource("menuButtonPregresso");
                btnRigettoMare.Style = (Style)FindResource("menuButtonPregresso");
                btnSbarco.Style = (Style)FindResource("menuButtonPregresso");
                btnTrasbordo.Style = (Style)FindResource("menuButtonPregresso");
            }
            else
            {
                btnPartenza.Style = (Style)FindResource("menuButton");
                btnNotificaprevrientro.Style = (Style)FindResource("menuButton");
                btnOperazionidipesca.Style = (Style)FindResource("menuButton");
                btnPerditaattrezzi.Style = (Style)FindResource("menuButton");
                btnPosizione.Style = (Style)FindResource("menuButton");
                btnRientro.Style = (Style)FindResource("menuButton");
                btnRigettoMare.Style = (Style)FindResource("menuButton");
                btnSbarco.Style = (Style)FindResource("menuButton");
                btnTrasbordo.Style = (Style)FindResource("menuButton");
            }

            // ShowDialog blocks until the diagnostics window closes, so the timer below starts
            // only after that.
            if (!App.GB.gpsON)
            {
                if (MessageBoxEx.Show("La posizione geografica non è attualmente rilevata.\nCliccare su DIAGNOSTICA per verificare le impostazioni.", "Localizzazione", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, TextAlignment.Center, "DIAGNOSTICA", "Annulla") == MessageBoxResult.OK)
                {
                    UserViewDiagnostica d = new UserViewDiagnostica(App.GlobalData.tabDiagnostica.gnss);
                    d.ShowDialog();
                }
            }

            // The 10 ms first interval makes the first check run as soon as the dispatcher is free
            // after loading; that first tick then switches the interval to 5 seconds.
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(10);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// Shows msg in the alert strip and starts dispatcherAlert with a 2-second interval;
        /// dispatcherAlert_Tick hides the strip again.
        /// </summary>
        private void alertStart(string msg)
        {
            alertBorder.Visibility = Visibility.Visible;
            alert.Text = msg;
            dispatcherAlert.Tick += dispatcherAlert_Tick;
            dispatcherAlert.Interval = new TimeSpan(0, 0, 2);
            dispatcherAlert.Start();
        }

        /// <summary>
        /// Stopping both timers keeps their ticks from touching the page after it is unloaded; the
        /// NewMessage handler is detached separately when the Unload message arrives.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            dispatcherTimer.Stop();
            dispatcherAlert.Stop();
        }

        /// <summary>
        /// Recomputes which of the ten buttons may be used. Each button is first dimmed to 0.3; its
        /// section then works out current, writes the blocking reason into Tag, and only when
        /// allowed clears Tag and sets opacity 1. The click handlers treat a non-null Tag as
        /// blocked, so the Tag, not the opacity, is what gates navigation. Every section ends up
        /// requiring App.GB.gpsON, either in its final condition or by forcing current to false.
        /// </summary>
        private void VerificaPulsanti()
        {
            bool current;

            // Wait cursor while the queries run; it is set back to Arrow after the catch block, so
            // a caught exception does not leave it in place.
            Mouse.OverrideCursor = Cursors.Wait;

            btnPartenza.Opacity = 0.3;
            btnOperazionidipesca.Opacity = 0.3;
            btnNotificaprevrientro.Opacity = 0.3;
            btnRientro.Opacity = 0.3;
            btnSbarco.Opacity = 0.3;
            btnTrasbordo.Opacity = 0.3;
            btnRigettoMare.Opacity = 0.3;
            btnPerditaattrezzi.Opacity = 0.3;
            btnPosizione.Opacity = 0.3;
            btnEntrataUscita.Opacity = 0.3;

            string motivo;
            Utility.StatusDichiarazione dichStat;
            // Trip id passed to StatusUltimaDichiarazioneInviata so the notification and return
            // statuses are looked up for this trip.
            string idTrip = Utility.getIdTrip();
            try
            {
                // Partenza starts allowed and each failed check turns it off; a later check may
                // overwrite an earlier Tag, so only the last reason written is shown.
                current = true;

                //PARTENZA
                if (!App.GB.gpsON)
                {
                    btnPartenza.Tag = "Collegare un ricevitore GPS";
                    current = false;
                }

                // When dep.isPartito is false none of the nested checks runs, so with GPS present
                // a new Partenza is allowed.
                if (dep.isPartito(App.GB.tonnoRosso))
                {
                    // During a trip: if ultimaDichiarazioneInviata is false for tabellaPartenza, a
                    // new Partenza is allowed once Utility.isTrasmesso is true; if it is true, the
                    // button is blocked until the trip ends.
                    if (Utility.isViaggioInCorso(App.GB.tonnoRosso))
                    {
                        if (!Utility.ultimaDichiarazioneInviata(App.GB.tonnoRosso, App.GB.tabellaPartenza))
                        {
                            if (!Utility.isTrasmesso())
                            {
                                btnPartenza.Tag = "Impossibile compilare una nuova partenza se non si è inviato e trasmesso il Giornale di Bordo con la 'Dichiarazione di Partenza'.";
                                current = false;
                            }
                        }
                        else
                        {
                            btnPartenza.Tag = "Impossibile compilare una nuova 'Partenza', se non si è concluso il viaggio ed inviato il Giornale di Bordo.";
                            current = false;
                        }
                    }
                    else
                    {
                        // After the trip each of these checks can block, and the tabellaSbarco
                        // message overwrites the rtp message when both apply; the motivo check
                        // runs only when the checks on tabellaSbarco and tabellaRientro both
                        // return true.
                        if (rtp.controlloNoCoppiaSbarcoRientroPerSbarco(App.GB.tonnoRosso))
                        {
                            btnPartenza.Tag = "Impossibile compilare una nuova partenza, in caso di Rientro in porto per sbarco è necessario compilare una 'Dichiarazione di Sbarco'.";
                            current = false;
                        }

                        if (!Utility.ultimaDichiarazioneInviata(App.GB.tonnoRosso, App.GB.tabellaSbarco))
                        {
                            btnPartenza.Tag = "Impossibile compilare una nuova 'Partenza', se non si è prima rientrati e non si è inviato l'ultimo Giornale di Bordo.";
                            current = false;
                        }
                        else if (!Utility.ultimaDichiarazioneInviata(App.GB.tonnoRosso, App.GB.tabellaRientro))
                        {
                            btnPartenza.Tag = "Impossibile compilare una nuova 'Partenza', se non si è prima rientrati e non si è inviato l'ultimo Giornale di Bordo.";
                            current = false;
                        }
                        else
                        {
                            // A sent return whose motivo is "TRA" additionally needs
                            // Utility.IsTrasbordoInseritoInviato to be true before another
                            // Partenza is allowed.
                            motivo = Utility.RitornaMotivoRientroInviato(App.GB.tonnoRosso);

                            //controlla stato trasbordi per non abilitare partenza
                            if (motivo == "TRA")
                            {
                                //se c'e' almeno un inserito inviato ok altrimenti non abilito
                                if (!Utility.IsTrasbordoInseritoInviato(App.GB.tonnoRosso))
                                {
                                    btnPartenza.Tag = "Impossibile compilare una nuova 'Partenza', se non si è concluso almeno un Trasbordo";
                                    current = false;
                                }

                            }
                        }
                    }
                }

                // No gpsON test here, because a missing GPS already forced current to false above.
                if (current)
                {
                    btnPartenza.Tag = null;
                    btnPartenza.Opacity = 1;
                }

                //PESCATE
                current = false;
                // From here each section starts with current false and sets it true only on its
                // success path, and its final condition also requires gpsON; the GPS message is
                // written first and can be replaced by a later reason.
                if (!App.GB.gpsON)
                {
                    btnOperazionidipesca.Tag = "Collegare un ricevitore GPS";
                }

                // Pescata needs a trip in progress and Utility.isTrasmesso true.
                if (!Utility.isViaggioInCorso(App.GB.tonnoRosso))
                {
                    btnOperazionidipesca.Tag = "Impossibile compilare la 'Dichiarazione di Pescata' se non si è inserita prima una nuova Partenza.";
                }
                else
                {
                    if (!Utility.isTrasmesso())
                        btnOperazionidipesca.Tag = "Impossibile compilare la 'Dichiarazione di Pescata' se non si è inviato e trasmesso il Giornale di Bordo con la 'Dichiarazione di Partenza'";
                    else
                        current = true;
                }
                if (current && App.GB.gpsON)
                {
                    btnOperazionidipesca.Tag = null;
                    btnOperazionidipesca.Opacity = 1;
                }

                //NOTIFICA PREVENTIVA DI RIENTRO
                current = false;
                if (!App.GB.gpsON)
                {
                    btnNotificaprevrientro.Tag = "Collegare un ricevitore GPS";
                }
                // Notifica needs a trip in progress, isTrasmesso true and a status other than
                // PresenteInviata for tabellaNotificaRientro on this trip, so the button is
                // blocked once a notification for this trip has been sent.
                if (Utility.isViaggioInCorso(App.GB.tonnoRosso))
                {
                    if (!Utility.isTrasmesso())
                    {
                        btnNotificaprevrientro.Tag = "Impossibile compilare una nuova 'Dichiarazione di Notifica Preventiva di Rientro' se non si è inviato e trasmesso il Giornale di Bordo con la 'Dichiarazione di Partenza'";
                    }
                    else
                    {
                        dichStat = Utility.StatusUltimaDichiarazioneInviata(App.GB.tonnoRosso, App.GB.tabellaNotificaRientro, idTrip);
                        if (dichStat == Utility.StatusDichiarazione.PresenteInviata)
                        {
                            btnNotificaprevrientro.Tag = "Impossibile compilare una nuova 'Dichiarazione di Notifica Preventiva di Rientro' per questo viaggio, in quanto è già stata inviata";
                        }
                        else
                        {
                            current = true;
                        }
                    }
                }
                else
                {
                    btnNotificaprevrientro.Tag = "Impossibile compilare la 'Dichiarazione di Notifica Preventiva di Rientro' se non si è inserita prima una Partenza.";
                }

                if (current && App.GB.gpsON)
                {
                    btnNotificaprevrientro.Tag = null;
                    btnNotificaprevrientro.Opacity = 1;
                }

                //RIENTRO
                current = false;
                if (!App.GB.gpsON)
                {
                    btnRientro.Tag = "Collegare un ricevitore GPS";
                    current = false;
                }
                // During a trip, Rientro needs the notification status for this trip to be neither
                // PresenteNonInviata nor NonPresente, and the return status not to be
                // PresenteInviata. Outside a trip it is allowed while ultimaDichiarazioneInviata
                // is false for tabellaRientro.
                if (Utility.isViaggioInCorso(App.GB.tonnoRosso))
                {
                    if (!Utility.isTrasmesso())
                    {
                        btnRientro.Tag = "Impossibile compilare una nuova 'Dichiarazione di Rientro' se non si è inviato e trasmesso il Giornale di Bordo con la 'Dichiarazione di Partenza'";
                    }
                    else
                    {
                        dichStat = Utility.StatusUltimaDichiarazioneInviata(App.GB.tonnoRosso, App.GB.tabellaNotificaRientro, idTrip);
                        if ((dichStat == Utility.StatusDichiarazione.PresenteNonInviata) || (dichStat == Utility.StatusDichiarazione.NonPresente))
                        {
                            btnRientro.Tag = "Impossibile compilare una nuova 'Dichiarazione di Rientro' finchè non si compila e si invia una 'Notifica Preventiva'";
                        }
                        else
                        {
                            dichStat = Utility.StatusUltimaDichiarazioneInviata(App.GB.tonnoRosso, App.GB.tabellaRientro, idTrip);
                            if (dichStat == Utility.StatusDichiarazione.PresenteInviata)
                                btnRientro.Tag = "Impossibile compilare una nuova 'Dichiarazione di Rientro' per questo viaggio, in quanto è già stata inviata";
                            else
                                current = true;
                        }
                    }
                }
                else
                {
                    if (!Utility.ultimaDichiarazioneInviata(App.GB.tonnoRosso, App.GB.tabellaRientro))
                        current = true;
                    else
                        btnRientro.Tag = "Impossibile compilare una nuova 'Dichiarazione di Rientro' per questo viaggio, in quanto è già stata inviata";
                }

                if (current && App.GB.gpsON)
                {
                    btnRientro.Tag = null;
                    btnRientro.Opacity = 1;
                }

                //SBARCO
                current = false;
                if (!App.GB.gpsON)
                {
                    btnSbarco.Tag = "Collegare un ricevitore GPS";
                }
                // Sbarco needs a departure, no trip in progress and a sent return whose motivo is
                // "LAN", and is blocked once IsSbarcoInseritoInviato is true; the else branch
                // below only chooses which reason to show.
                if (!Utility.isViaggioInCorso(App.GB.tonnoRosso) && (dep.isPartito(App.GB.tonnoRosso)))
                {
                    motivo = Utility.RitornaMotivoRientroInviato(App.GB.tonnoRosso);
                    if (motivo == "LAN")
                    {
                        if (Utility.IsSbarcoInseritoInviato(App.GB.tonnoRosso))
                            btnSbarco.Tag = "La 'Dichiarazione di Sbarco' è già stata inviata.";
                        else
                            current = true;
                    }
                    else
                    {
                        btnSbarco.Tag = "Impossibile compilare la 'Dichiarazione di Sbarco' se non si è inserito prima un rientro per Sbarco.";
                    }
                }
                else
                {
                    // Reached when a trip is in progress or no departure exists; the inner else
                    // pairs with the isTrasmesso test, the outer else with isPartito.
                    if (dep.isPartito(App.GB.tonnoRosso))
                        if (!Utility.isTrasmesso())
                            btnSbarco.Tag = "Impossibile compilare la 'Dichiarazione di Sbarco' se non si è inviato e trasmesso il Giornale di Bordo con la 'Dichiarazione di Partenza'";
                        else
                            btnSbarco.Tag = "Impossibile compilare la 'Dichiarazione di Sbarco', se non si è concluso il viaggio ed inviato il giornale di bordo";
                    else
                        btnSbarco.Tag = "Impossibile compilare la 'Dichiarazione di Sbarco' se non si è inserita prima una Partenza.";
                }
                if (current && App.GB.gpsON)
                {
                    btnSbarco.Tag = null;
                    btnSbarco.Opacity = 1;
                }

                //TRASBORDO
                current = false;
                if (!App.GB.gpsON)
                {
                    btnTrasbordo.Tag = "Collegare un ricevitore GPS";
                }
                // Trasbordo needs a departure, no trip in progress and a return with motivo "LAN"
                // or "TRA". When pregressoViaggioAbilitato is false that is enough; when it is
                // true, it is allowed only if pregressoArrivaDa is set and tonnoRosso is not "1".
                if (dep.isPartito(App.GB.tonnoRosso))
                {
                    if (!Utility.isViaggioInCorso(App.GB.tonnoRosso))
                    {


                        motivo = Utility.RitornaMotivoRientroInviato(App.GB.tonnoRosso);
                        if (motivo == "LAN" || motivo == "TRA")
                        {
                            if (!App.GB.pregressoViaggioAbilitato)
                            {
                                current = true;
                            }
                            else
                            {
                                if (App.GB.pregressoArrivaDa && App.GB.tonnoRosso != "1")
                                {
                                    current = true;
                                }
                                else if (!App.GB.pregressoViaggioAbilitato && !App.GB.pregressoArrivaDa)
                                {
                                    current = false;
                                }
                                else
                                {
                                    btnTrasbordo.Tag = "Impossibile compilare la 'Dichiarazione di Trasbordo' per questo viaggio.";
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
                        // During a trip the button stays blocked either way; only the reason shown
                        // differs.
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

                if (current && App.GB.gpsON)
                {
                    btnTrasbordo.Tag = null;
                    btnTrasbordo.Opacity = 1;
                }

                //RIGETTO MARE
                current = false;
                if (!App.GB.gpsON)
                {
                    btnRigettoMare.Tag = "Collegare un ricevitore GPS";
                }

                // Rigetto in mare needs a trip in progress and isTrasmesso true.
                if (Utility.isViaggioInCorso(App.GB.tonnoRosso))
                {
                    if (!Utility.isTrasmesso())
                        btnRigettoMare.Tag = "Impossibile compilare la 'Dichiarazione di Rigetto in Mare' se non si è inviato e trasmesso il Giornale di Bordo con la 'Dichiarazione di Partenza'";
                    else
                        current = true;
                }
                else
                {
                    btnRigettoMare.Tag = "Impossibile compilare la 'Dichiarazione di Rigetto in Mare' se non si è inserita prima una Partenza.";
                }

                if (current && App.GB.gpsON)
                {
                    btnRigettoMare.Tag = null;
                    btnRigettoMare.Opacity = 1;
                }

                //PERDITA ATTREZZI
                current = false;
                if (!App.GB.gpsON)
                {
                    btnPerditaattrezzi.Tag = "Collegare un ricevitore GPS";
                }
                // Perdita attrezzi also needs Utility.AbilitaPerditaAttrezzi to be true, which its
                // message ties to a fishing operation in progress.
                if (Utility.isViaggioInCorso(App.GB.tonnoRosso))
                {
                    if (!Utility.isTrasmesso())
                    {
                        btnPerditaattrezzi.Tag = "Impossibile compilare la 'Dichiarazione di Perdita degli Attrezzi' se non si è inviato e trasmesso il Giornale di Bordo con la 'Dichiarazione di Partenza'";
                    }
                    else
                    {
                        if (Utility.AbilitaPerditaAttrezzi())
                        {
                            current = true;
                        }
                        else
                        {
                            current = false;
                            btnPerditaattrezzi.Tag = "Impossibile compilare la 'Dichiarazione di Perdita degli Attrezzi' se non c'è alcuna 'Operazione di Pesca' in corso.";
                        }
                    }
                }
                else
                {
                    btnPerditaattrezzi.Tag = "Impossibile compilare la 'Dichiarazione di Perdita degli Attrezzi' se non si è inserita prima una Partenza.";
                }

                if (current && App.GB.gpsON)
                {
                    btnPerditaattrezzi.Tag = null;
                    btnPerditaattrezzi.Opacity = 1;
                }
                // Reset here rather than at the top of the Posizione section; the effect is the
                // same.
                current = false;

                //POSIZIONE IN MARE
                if (!App.GB.gpsON)
                {
                    btnPosizione.Tag = "Collegare un ricevitore GPS";
                }

                // Posizione needs a trip, isTrasmesso true and far.isPescataConPosizioneDodici
                // false; the blocking reason embeds the GPS local date formatted dd/MM/yyyy with
                // the it-IT culture.
                if (!Utility.isViaggioInCorso(App.GB.tonnoRosso))
                {
                    btnPosizione.Tag = "Impossibile compilare la 'Dichiarazione di 'Posizione in mare' se non si è inserita prima una partenza.";
                }
                else
                {
                    if (!Utility.isTrasmesso())
                    {
                        btnPosizione.Tag = "Impossibile compilare la 'Dichiarazione di 'Posizione in mare' se non si è inviato e trasmesso il Giornale di Bordo con la 'Dichiarazione di Partenza'";
                    }
                    else
                    {
                        if (!far.isPescataConPosizioneDodici())
                            current = true;
                        else
                            btnPosizione.Tag = "Posizione in mare già inserita per il giorno " + App.GB.gpsLocalTime.ToString("dd/MM/yyyy", new CultureInfo("it-IT")) + ", è possibile eliminarla in Operazioni di Pesca.";
                    }
                }

                if (current && App.GB.gpsON)
                {
                    btnPosizione.Tag = null;
                    btnPosizione.Opacity = 1;
                }

                //ENTRATA USCITA 
                current = true;
                // Entrata/Uscita starts true, like Partenza, and any failing check turns it off:
                // GPS, trip in progress, isTrasmesso, and App.GB.abilitazioneEntrataUscita equal
                // to "S". The abilitation check runs last, so its message replaces any earlier
                // reason.
                if (!App.GB.gpsON)
                {
                    btnEntrataUscita.Tag = "Collegare un ricevitore GPS";
                    current = false;
                }
                if (!Utility.isViaggioInCorso(App.GB.tonnoRosso))
                {
                    btnEntrataUscita.Tag = "Impossibile compilare la 'Dichiarazione di Entrata/Uscita' se non si è inserita prima una partenza.";
                    current = false;
                }
                else
                {
                    if (!Utility.isTrasmesso())
                    {
                        btnEntrataUscita.Tag = "Impossibile compilare la 'Dichiarazione di Entrata/Uscita' se non si è inviato e trasmesso il Giornale di Bordo con la 'Dichiarazione di Partenza'";
                        current = false;
                    }
                }

                if (App.GB.abilitazioneEntrataUscita != "S")
                {
                    btnEntrataUscita.Tag = "Non si dispone dell'abilitazione.";
                    current = false;
                }

                // No gpsON test here, because a missing GPS already forced current to false above.
                if (current)
                {
                    btnEntrataUscita.Tag = null;
                    btnEntrataUscita.Opacity = 1;
                }

                // Independently of the Tag, the button background switches to the red image while
                // DL_MV2J_GSA.IsInOutCompleto is false, the same condition btnRientro_Click checks
                // before opening RIENTRO.
                BitmapImage bitmapImage = new BitmapImage();
                DL_MV2J_GSA gsa = new DL_MV2J_GSA();
                if (!gsa.IsInOutCompleto())
                {
                    bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.UriSource = new Uri("pack://application:,,,/images/pulsanti/dichiarazioni/pulsante_entrata_uscita_red.png", UriKind.RelativeOrAbsolute);
                    bitmapImage.EndInit();
                    btnEntrataUscita.Background = new ImageBrush(bitmapImage);
                }

                //Animazione Freccia Invio
                if (Utility.dichiarazioniNonInviateStessoCF(App.GB.cf))
                {
                    (App.GB.pagina as MainView).AnimazioneFreccia();
                    (App.GB.pagina as MainView).cmdContinua.IsEnabled = true;
                }
                else
                {
                    (App.GB.pagina as MainView).cmdContinua.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                // An exception stops the remaining sections: buttons not yet evaluated keep the
                // 0.3 opacity set above and whatever Tag they already had, and cmdContinua keeps
                // its previous state.
                MessageBox.Show("Errore durante il refresh dei pulsanti: " + ex.Message);
            }
            // Reached both after success and after a caught exception.
            Mouse.OverrideCursor = Cursors.Arrow;
        }
        /// <summary>
        /// Switches the page between busy and idle while btnPartenza_Click awaits server calls.
        /// Start dims nine menu buttons and cmdIndietro to 0.5, which Indietro reads as busy, shows
        /// testo and stops the refresh timer so VerificaPulsanti cannot restore opacities
        /// mid-operation; stop sets them back to 1, hides the alert and restarts the timer.
        /// </summary>
        private void aggiornamentoGrafica(mode modo, string testo)
        {
            if (modo == mode.start)
            {
                (App.GB.pagina as MainView).cmdIndietro.Opacity = 0.5;
                alertBorder.Visibility = Visibility.Visible;
                alert.Text = testo;

                btnPartenza.Opacity = 0.5;
                btnOperazionidipesca.Opacity = 0.5;
                btnPosizione.Opacity = 0.5;
                btnNotificaprevrientro.Opacity = 0.5;
                btnRientro.Opacity = 0.5;
                btnSbarco.Opacity = 0.5;
                btnTrasbordo.Opacity = 0.5;
                btnRigettoMare.Opacity = 0.5;
                btnPerditaattrezzi.Opacity = 0.5;

                dispatcherTimer.Stop();
            }
            else if (modo == mode.stop)
            {
                (App.GB.pagina as MainView).cmdIndietro.Opacity = 1;
                alertBorder.Visibility = Visibility.Hidden;
                alert.Text = testo;

                btnPartenza.Opacity = 1;
                btnOperazionidipesca.Opacity = 1;
                btnPosizione.Opacity = 1;
                btnNotificaprevrientro.Opacity = 1;
                btnRientro.Opacity = 1;
                btnSbarco.Opacity = 1;
                btnTrasbordo.Opacity = 1;
                btnRigettoMare.Opacity = 1;
                btnPerditaattrezzi.Opacity = 1;

                // Needed because the lines above just set every button to 1, blocked ones
                // included; this dims the blocked ones again and rewrites their Tags.
                VerificaPulsanti();
                dispatcherTimer.Start();
            }
            else if (modo == mode.text)
            {
                alert.Text = testo;
            }
            // Invoking an empty delegate at Background priority makes the dispatcher first process
            // pending work of higher priority, layout and rendering included, so the new text and
            // opacities are drawn before the caller awaits or shows a dialog.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }

        // motivo: Controllo 12 miglia
        private bool is12mt()
        {
            //controllo12mt
            DL_MV2JANAG anag = new DL_MV2JANAG();
            DataSet ds = anag.select();
            if (string.IsNullOrWhiteSpace(ds.Tables[0].Rows[0]["LFT"].ToString()))
            {
                //Nessun LFT impostato
                return false;
            }
            else
            {
                double lft = Convert.ToDouble(ds.Tables[0].Rows[0]["LFT"].ToString());
                // 12.0 itself returns true because the comparison is >=.
                if (lft >= 12.0)
                {
                    //Navigazione LFT superiori alle 12Miglia
                    return true;
                }
                else
                    return false;
            }
        }
    }
}
