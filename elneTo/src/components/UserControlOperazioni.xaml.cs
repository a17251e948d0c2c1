/*
 * Drives the main operations menu. Each button's availability is recomputed from trip, landing,
 * update and GPS state held in App.GB and the data layer, and a click either navigates through the
 * ViewState singleton or shows why the button is blocked. UserControl_Loaded arranges the grid,
 * warns about a missing GPS and starts a timer. Its first tick, after 10 ms, runs the full checks,
 * including the update and message notice. Later ticks, every 5 seconds, refresh only the status
 * light and the buttons. A gated button's Tag is the gate: null means enabled, and a string is the
 * reason that alertStart shows for two seconds.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using elneTo.core;
using elneTo.dataLayer;
using elneTo.Views;
using elneTo.businessLayer;
using elneTo.Resources;
using System.Globalization;
using System.Windows.Media;

namespace elneTo.components
{
    public partial class UserControlOperazioni : UserControl
    {
        /// <summary>
        /// Used only by VisualizzaAggiornamenti, which calls VerificaAggiornamenti once, on the
        /// first timer tick.
        /// </summary>
        Api update = new Api();           
        /// <summary>
        /// Departure data access used by isSbarcoTrasbordoDaFarsi; the constructor and the click
        /// handlers create their own local instances instead.
        /// </summary>
        DL_MV2J_DEP dep = new DL_MV2J_DEP();
        DL_MV2J_RTP rtp = new DL_MV2J_RTP();
        /// <summary>
        /// False until the first timer tick has run the one-time checks; dispatcherTimer_Tick reads
        /// it so VisualizzaAggiornamenti and its dialogs run once per control instance.
        /// </summary>
        private bool controlliEffettuati = false;
        /// <summary>
        /// Refresh timer. UserControl_Loaded starts it at 10 ms, its first tick switches it to 5 s,
        /// aggiornamentoGrafica in start mode stops it, stop mode restarts it, and Unloaded stops
        /// it.
        /// </summary>
        private DispatcherTimer dispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Hides the alert banner two seconds after alertStart shows it.
        /// </summary>
        private DispatcherTimer dispatcherAlert = new DispatcherTimer();
        private string progrSbarco;

        /// <summary>
        /// Modes for aggiornamentoGrafica: start dims the menu behind a banner, stop restores it,
        /// and text only changes the banner text.
        /// </summary>
        private enum mode
        {
            start, stop, text
        }
        /// <summary>
        /// Status-light colours chosen by gestisciSemaforo and turned into a background image by
        /// assegnaImmagineSemaforo.
        /// </summary>
        private enum color
        {
            red, orange, green
        }


        /// <summary>
        /// Subscribes to the current page controller's messages, sets up the page buttons, hides
        /// the alert banner and stores the current view as the back target. It then reads the
        /// departure with the highest progressive and copies its unique code, departure date and
        /// past-mode flag into App.GB. When the progressive is empty, those three globals keep
        /// whatever values they already had.
        /// </summary>
        public UserControlOperazioni()
        {           
            InitializeComponent();

            DL_MV2J_LAN lan = new DL_MV2J_LAN();

            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            Webpart.SetupPagina(false, true, true, true, false, true, "", "Menu Principale", "INVIO","");

            alertBorder.Visibility = Visibility.Hidden;
            // Makes the back action return to this menu.
            App.GB.BackViewState = App.GB.ViewState;

            progrSbarco = lan.selectMaxProgr();

            DL_MV2J_DEP dep = new DL_MV2J_DEP();
            string progr = dep.selectProgrMax();
            if (progr != "")
                App.GB.codiceUnivocoPartenza = dep.selectCodiceUnivocoPartenzaInViaggio(progr);
            // Data della partenza del viaggio in corso (testo it-IT), confrontata in VerificaPulsanti con la fine del periodo pregresso.
            if (progr != "") App.GB.dataPartenzaPerPregresso = dep.SelectDataPartenza(progr);
            // Il viaggio in corso prosegue nel modo (pregresso o no) in cui è stato registrato.
            if (progr != "") App.GB.pregressoViaggioAbilitato = Utility.isViaggioInCorso() && dep.SelectModoPregresso(progr);
        }

        /// <summary>
        /// Handles commands from the page controller. Continua sends through Invio, while Indietro
        /// and Aux do nothing here. Unload detaches this handler from the parent page so a
        /// discarded control stops receiving messages. Removing a freshly built delegate works
        /// because delegate equality compares target and method.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
                Invio();
            else if (message == "Indietro")
            {}
            else if (message == "Aux")
            {}
            else if (message == "Unload")
            {
                if (App.GB.paginaPadre != null)
                    ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new System.Action<string>(MessageHandler);
            }
        }

        private void Invio()
        {
            // Navigates to the send view through the shared ViewState singleton, like every other
            // navigation in this control.
            ViewState.getInstance().getViewState_STATIC(path.INVIO, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// The first tick stops the timer before the slow work so it cannot fire again meanwhile,
        /// and switches to a 5-second interval. It then runs the light, the notice and the button
        /// checks, marks them done and restarts the timer. Later ticks repeat only the light and
        /// the buttons.
        /// </summary>
        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (!controlliEffettuati)
            {
                dispatcherTimer.Stop();
                dispatcherTimer.Interval = new TimeSpan(0, 0, 5);

                gestisciSemaforo();

                VisualizzaAggiornamenti();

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
        /// Stopping here makes each banner last a single interval of two seconds.
        /// </summary>
        void dispatcherAlert_Tick(object sender, EventArgs e)
        {
            alertBorder.Visibility = Visibility.Hidden;
            dispatcherAlert.Stop();
        }

        /// <summary>
        /// Recomputes every gated button. Each trip button runs a chain of blocking checks; the
        /// first that matches writes its reason into the Tag. Only when none matches does the inner
        /// logic clear Tags and raise opacity to 1. The pair without red tuna (btnCompilo and
        /// btnCompilo_pregresso) and the red-tuna pair use mirror-image chains. Each pair is
        /// blocked by the other type's open trip or unsent declarations. Labels and corrections are
        /// decided afterwards, then the message and update icons.
        /// </summary>
        private void VerificaPulsanti()
        {
            // The wait cursor covers the database queries below and is reset to the arrow at the
            // end of the method.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            // Start from "everything blocked" for the trip, labelling and correction buttons. Each
            // branch below then only unblocks. A trip button that no branch reaches keeps the
            // generic Tag set here, at opacity 0.3.
            btnCompilo.Tag = "Funzione non disponibile.";
            btnCompilo_pregresso.Tag = "Funzione non disponibile.";
            btnCompilo_tonno.Tag = "Funzione non disponibile.";
            btnCompilo_tonno_pregresso.Tag = "Funzione non disponibile.";
            // Labels and corrections start dimmed too, and their Tags are overwritten in every
            // branch further down.
            btnCorrezioni.Opacity = 0.3;
            btnCompilo.Opacity = 0.3;
            btnCompilo_pregresso.Opacity = 0.3;
            btnCompilo_tonno.Opacity = 0.3;
            btnCompilo_tonno_pregresso.Opacity = 0.3;
            btnEtichette.Opacity = 0.3;

            // These four buttons are not gated here, so they always end fully opaque.
            btnMessaggi.Opacity = 1;
            btnTermina.Opacity = 1;
            btnConsulto.Opacity = 1;
            btnAggiornamenti.Opacity = 1;


            // *** VERIFICHE RELATIVE AI VIAGGI CHE NON SONO DISPONIBILI ***

            // Verifico se c'è un viaggio in corso con tonno e blocco il viaggio dell'entra in porto e il viaggio senza tonno
            if (Utility.isViaggioInCorso("1"))
            {
                // The else-if order decides which reason the user sees when several apply. An open
                // red-tuna trip outranks unsent red-tuna declarations, then pending mandatory
                // updates, then a red-tuna landing or transhipment still due, then a missing GPS.
                btnCompilo.Tag = "Terminare prima la compilazione del Tonno Rosso.";
                btnCompilo_pregresso.Tag = "Terminare prima la compilazione del Tonno Rosso.";
            }
            else if (Utility.existDichiarazioniNonInviate("1"))  // Verifico se ci sono dichiarazioni non inviate con tonno e blocco il viaggio dell'entra in porto e il viaggio senza tonno
            {
                btnCompilo.Tag = "Inviare prima le Dichiarazioni del Tonno Rosso.";
                btnCompilo_pregresso.Tag = "Inviare prima le Dichiarazioni del Tonno Rosso.";
            }
            else if (App.GB.deveAggiornareMandatory) // Verifico se ci sono aggiornamenti da fare e blocco il viaggio senza tonno                 
            {
                btnCompilo.Tag = "Completare prima tutti gli aggiornamenti pendenti.";
                btnCompilo_pregresso.Tag = "Completare prima tutti gli aggiornamenti pendenti.";
            }
            // Verifico se non e' stato effettuato lo sbarco per quel tipo (Tonno Rosso) di peschereccio e blocco il viaggio dell'entra in porto e il viaggio senza tonno
            // in quanto non e' possibile lasciare il porto
            else if (isSbarcoTrasbordoDaFarsi("1"))
            {
                btnCompilo.Tag = "Completare lo Sbarco/Trasbordo del viaggio Tonno Rosso.";
                btnCompilo_pregresso.Tag = "Completare lo Sbarco/Trasbordo del viaggio Tonno Rosso.";
            }
            else if (!App.GB.gpsON) // Verifico se è connesso un ricevitore GPS e blocco il viaggio dell'entra in porto e il viaggio senza tonno
            {
                btnCompilo.Tag = "Collegare un ricevitore GPS";
                btnCompilo_pregresso.Tag = "Collegare un ricevitore GPS";
            }
            else
            {
                // Verifico se ho un viaggio in corso senza tonno e blocco il viaggio senza tonno
                // perchè e' possibile fare una sola dichiarazione per tipo di peschereccio
                // (o dell'entra in porto o del pregresso)
                if (Utility.isViaggioInCorso("0"))
                {
                    // With a trip of this type already open, normally only the mode it was
                    // registered in may continue it; pregressoViaggioAbilitato was loaded in the
                    // constructor.
                    if (App.GB.pregressoViaggioAbilitato)
                    {
                        btnCompilo.Tag = "Completare il viaggio in modo pregresso";

                        btnCompilo_pregresso.Tag = null;
                        btnCompilo_pregresso.Opacity = 1;
                    }
                    else
                    {
                        // For a trip not registered in past mode, the past-mode button can also
                        // open when past mode is enabled and the trip did not depart after the
                        // period end. Example: a departure one day after pregressoDataFine makes
                        // dataPartenza > dataFineValidita, so only btnCompilo opens; an earlier
                        // departure opens both.
                        if (App.GB.pregressoAbilitato == "S")
                        {
                            // Both strings are parsed with the it-IT culture; text that is not a
                            // date in that form makes DateTime.Parse throw.
                            DateTime dataFineValidita = DateTime.Parse(App.GB.pregressoDataFine, CultureInfo.CreateSpecificCulture("it-IT"));
                            DateTime dataPartenza = DateTime.Parse(App.GB.dataPartenzaPerPregresso, CultureInfo.CreateSpecificCulture("it-IT"));

                            if(dataPartenza > dataFineValidita)
                            {
                                btnCompilo_pregresso.Tag = "Completare il viaggio in modo non pregresso";

                                btnCompilo.Tag = null;
                                btnCompilo.Opacity = 1;
                            }
                            else
                            {
                                btnCompilo_pregresso.Tag = null;
                                btnCompilo_pregresso.Opacity = 1;

                                btnCompilo.Tag = null;
                                btnCompilo.Opacity = 1;
                            }
                        }
                        else
                        {
                            btnCompilo.Tag = null;
                            btnCompilo.Opacity = 1;
                        }
                    }
                }
                else // Non ho un viaggio in corso sul peschereccio senza tonno posso chiudere la procedura
                {
                    // Sbarco in corso non posso chiudere le procedure per viaggio senza tonno, in quanto non posso lasciare il porto prima di aver finito e di aver inviato lo sbarco
                    if (isSbarcoTrasbordoDaFarsi("0"))
                    {
                        // No trip open, but the previous trip's landing or transhipment is still
                        // due. Only the mode matching pregressoViaggioAbilitato opens, so that
                        // trip is completed in the same mode.
                        if (App.GB.pregressoViaggioAbilitato)
                        {
                            btnCompilo_pregresso.Tag = null;
                            btnCompilo_pregresso.Opacity = 1;
                        }
                        else
                        {
                            btnCompilo.Tag = null;
                            btnCompilo.Opacity = 1;
                        }
                    }
                    else
                    {
                        // La procedura viene chiusa in base al fatto di avere oppure no il pregresso abilitato o dato che non ho una dichiarazione non inviata senza tonno
                        if (App.GB.pregressoViaggioAbilitato == true)
                        {
                            // Nothing due: the mode matching pregressoViaggioAbilitato always
                            // opens, and the other mode opens only when no declarations without
                            // red tuna remain unsent.
                            if (!Utility.existDichiarazioniNonInviate("0"))
                            {
                                btnCompilo.Tag = null;
                                btnCompilo.Opacity = 1;
                            }

                            btnCompilo_pregresso.Tag = null;
                            btnCompilo_pregresso.Opacity = 1;
                        }
                        else
                        {
                            if (!Utility.existDichiarazioniNonInviate("0"))
                            {
                                btnCompilo_pregresso.Tag = null;
                                btnCompilo_pregresso.Opacity = 1;
                            }

                            btnCompilo.Tag = null;
                            btnCompilo.Opacity = 1;
                        }
                    }                    
                }
            }

            // Mirror of the chain above for the red-tuna buttons, with "0" and "1" swapped. It
            // also requires abilitazioneTonnoRosso to be "S".
            if (Utility.isViaggioInCorso("0"))
            {
                btnCompilo_tonno.Tag = "Terminare prima la compilazione del viaggio NON Tonno Rosso.";
                btnCompilo_tonno_pregresso.Tag = "Terminare prima la compilazione del viaggio NON Tonno Rosso.";
            }
            // Verifico se ci sono dichirazioni non inviate senza tonno e blocco il viaggio del Tonno Rosso
            else if (Utility.existDichiarazioniNonInviate("0"))
            {
                btnCompilo_tonno.Tag = "Inviare prima le Dichiarazioni del viaggio NON Tonno Rosso.";
                btnCompilo_tonno_pregresso.Tag = "Inviare prima le Dichiarazioni del viaggio NON Tonno Rosso.";
            }
            else if (App.GB.deveAggiornareMandatory) // Verifico se ci sono aggiornamenti da fare e blocco il viaggio del Tonno Rosso                 
            {
                btnCompilo_tonno.Tag = "Completare prima tutti gli aggiornamenti pendenti.";
                btnCompilo_tonno_pregresso.Tag = "Completare prima tutti gli aggiornamenti pendenti.";
            }
            else if (App.GB.abilitazioneTonnoRosso != "S") // Verifico se la peschereccio e' abilitato alla Tonno Rosso e blocco il viaggio del Tonno Rosso e il viaggio del Tonno Rosso con pregresso
            {
                btnCompilo_tonno.Tag = "Non si è abilitati alla pesca del Tonno Rosso.";
                btnCompilo_tonno_pregresso.Tag = "Non si è abilitati alla pesca del Tonno Rosso.";
            }
            else if (isSbarcoTrasbordoDaFarsi("0")) // Verifico se non e' stato effettuato lo sbarco per il viaggio NON Tonno Rosso
            {
                btnCompilo_tonno.Tag = "Completare lo Sbarco/Trasbordo del viaggio NON Tonno Rosso.";
                btnCompilo_tonno_pregresso.Tag = "Completare lo Sbarco/Trasbordo del viaggio NON Tonno Rosso.";
            }
            else if (!App.GB.gpsON) // Verifico se e' attivo il gps
            {
                btnCompilo_tonno.Tag = "Collegare un ricevitore GPS";
                btnCompilo_tonno_pregresso.Tag = "Collegare un ricevitore GPS";
            }
            else // Attivo il viaggio del tonno rosso
            {
                // La procedura viene chiusa in base al fatto di avere oppure no il pregressoViaggio abilitato
                if (Utility.isViaggioInCorso("1"))
                {
                    if (App.GB.pregressoViaggioAbilitato)
                    {
                        btnCompilo_tonno.Tag = "Completare il viaggio in modo pregresso";
                        btnCompilo_tonno_pregresso.Tag = null;
                        btnCompilo_tonno_pregresso.Opacity = 1;
                    }
                    else
                    {
                        if (App.GB.pregressoAbilitato == "S")
                        {
                            // Same date rule as for btnCompilo: a departure after the period end
                            // leaves only the non-past red-tuna button open.
                            DateTime dataFineValidita = DateTime.Parse(App.GB.pregressoDataFine, CultureInfo.CreateSpecificCulture("it-IT"));
                            DateTime dataPartenza = DateTime.Parse(App.GB.dataPartenzaPerPregresso, CultureInfo.CreateSpecificCulture("it-IT"));

                            if (dataPartenza > dataFineValidita)
                            {
                                btnCompilo_tonno_pregresso.Tag = "Completare il viaggio in modo non pregresso";

                                btnCompilo_tonno.Tag = null;
                                btnCompilo_tonno.Opacity = 1;
                            }
                            else
                            {
                                btnCompilo_tonno_pregresso.Tag = null;
                                btnCompilo_tonno_pregresso.Opacity = 1;

                                btnCompilo_tonno.Tag = null;
                                btnCompilo_tonno.Opacity = 1;
                            }
                        }
                        else
                        {
                            btnCompilo_tonno.Tag = null;
                            btnCompilo_tonno.Opacity = 1;
                        }
                    }
                }
                else // Non ho un viaggio in corso sul peschereccio tonno, posso chiudere la procedura
                {
                    // Sbarco in corso non posso chiudere le procedure per viaggio tonno, in quanto non posso lasciare il cantiere
                    if (isSbarcoTrasbordoDaFarsi("1"))
                    {
                        if (App.GB.pregressoViaggioAbilitato)
                        {
                            btnCompilo_tonno_pregresso.Tag = null;
                            btnCompilo_tonno_pregresso.Opacity = 1;
                        }
                        else
                        {
                            btnCompilo_tonno.Tag = null;
                            btnCompilo_tonno.Opacity = 1;
                        }
                    }
                    else
                    {
                        // La procedura viene chiusa in base al fatto di avere oppure no il pregressoViaggio abilitato o no ci sono
                        // dichiarazioni non inviate
                        if (App.GB.pregressoViaggioAbilitato == true)
                        {
                            if (!Utility.existDichiarazioniNonInviate("1"))
                            {
                                btnCompilo_tonno.Tag = null;
                                btnCompilo_tonno.Opacity = 1;
                            }

                            btnCompilo_tonno_pregresso.Tag = null;
                            btnCompilo_tonno_pregresso.Opacity = 1;               
                        }
                        else
                        {
                            if (!Utility.existDichiarazioniNonInviate("1"))
                            {
                                btnCompilo_tonno_pregresso.Tag = null;
                                btnCompilo_tonno_pregresso.Opacity = 1;
                            }

                            btnCompilo_tonno.Tag = null;
                            btnCompilo_tonno.Opacity = 1;
                        }
                    }                                   
                }
            }

            // Verifico se il pulsante delle Etichettature puo' essere avviato e lo aggiusto opportunatamente
            if (Utility.isViaggioInCorso())
            {
                // Se si e' in viaggio non ci possono essere etichette !!! 
                btnEtichette.Tag = "Non è possibile stampare le etichette perché si è in viaggio.";
            }
            else
            {
                // Outside a trip, labels need at least something inserted in a landing
                // declaration; otherwise the Tag explains that one is missing.
                if (!Utility.IsQualcosaInSbarcoInserito())
                {
                    // Se non si e' fatto un SBARCO TRASBORDO (NON VISUALIZZATA A CARICO), NON ci posso andare
                    btnEtichette.Tag = "Non è possibile accedere alla funzione in quanto non è stata inserita una 'Dichiarazione di Sbarco'.";
                }
                else
                {
                    btnEtichette.Tag = null;
                    btnEtichette.Opacity = 1;
                }
            }

            // Verifica l'abilitazione alla correzioni
            string ultimaDaTi = Utility.getUltimaDaTi(App.GB.tabellaPartenza).ToString("dd/MM/yyyy HH:mm:ss", new CultureInfo("it-IT"));
            // The latest date in App.GB.tabellaPartenza is passed as dd/MM/yyyy HH:mm:ss it-IT
            // text to select sent declarations. Corrections open only during a trip and only when
            // the first returned table has at least one row.
            DataSet ds = new dataLayer.DL_CONSULTAZIONE().selectListaDichichiarazioniInviate(ultimaDaTi);

            if (!Utility.isViaggioInCorso())
                btnCorrezioni.Tag = "Non si possono correggere Dichiarazioni una volta rientrati in porto.";
            else if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                btnCorrezioni.Tag = "Non ci sono Dichiarazioni da correggere";
            else
            {
                btnCorrezioni.Tag = null;
                btnCorrezioni.Opacity = 1;
            }

            // The icons are only ever switched to their red versions here; this method never sets
            // them back.
            BitmapImage bitMapImage = new BitmapImage();

            // Se ci sono messagi non letti, cambia icona 
            if (App.GB.messaggiNonLetti > 0)
            {
                bitMapImage = new BitmapImage();
                bitMapImage.BeginInit();
                // The pack URI loads the image from the application's own resources.
                bitMapImage.UriSource = new Uri("pack://application:,,,/images/pulsanti/operazioni/pulsante_messaggi_red.png", UriKind.RelativeOrAbsolute);
                bitMapImage.EndInit();
                btnMessaggi.Background = new ImageBrush(bitMapImage);
            }
            // Se ci sono aggiornamenti cambia icona 
            if (App.GB.deveAggiornare || App.GB.deveAggiornareMandatory)
            {
                bitMapImage = new BitmapImage();
                bitMapImage.BeginInit();
                bitMapImage.UriSource = new Uri("pack://application:,,,/images/pulsanti/operazioni/pulsante_aggiornamenti_red.png", UriKind.RelativeOrAbsolute);
                bitMapImage.EndInit();
                btnAggiornamenti.Background = new ImageBrush(bitMapImage);
            }

            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Verifica se è stato effettuato uno sbarco/trasbordo di un viaggio precendente
        /// </summary>
        /// <param name="_tonnoRosso"></param>
        /// <returns></returns>
        private bool isSbarcoTrasbordoDaFarsi(String _tonnoRosso)
        {
            // Verifico se non e' partito, indica che ho fatto uno sbarco, 
            // nota : non posso chiudere la procedura dell'entra in porto e del pregresso 
            // in quanto viaggio ha dati in sbarco : indica che ho lo sbarco dentro al file, senza aver inviato la dichiarazione di sbarco
            if (!Utility.isViaggioInCorso(_tonnoRosso))
            {
                // Returns true only when a trip of this type is not in progress, has departed
                // according to dep.isPartito, and still owes its landing or transhipment. That
                // means a sent return reason of LAN with no sent landing, or TRA with no sent
                // transhipment. An empty reason or any other code returns false. Example: reason
                // TRA with IsTrasbordoInseritoInviato false gives true, which blocks the other
                // trip type's buttons.
                if (dep.isPartito(_tonnoRosso))
                {
                    String motivoRitorno = Utility.RitornaMotivoRientroInviato(_tonnoRosso);

                    if (motivoRitorno == "")
                    {
                        return false; // Non ci fa effettuato nessun Motivo di rientro
                    }
                    else if (motivoRitorno == "LAN")
                    {
                        if (Utility.IsSbarcoInseritoInviato(_tonnoRosso))
                            return false;
                        else
                            return true;
                    }
                    else if (motivoRitorno == "TRA")
                    {
                        if (Utility.IsTrasbordoInseritoInviato(_tonnoRosso))
                            return false;
                        else 
                            return true;
                    }
                }
            }
            return false;    // In tutti gli altri casi non ho sbarchi nuovi da fare
        }

        /// <summary>
        /// Enables and animates the Continua arrow only when declarations for App.GB.cf are unsent,
        /// then checks for updates. A true result from VerificaAggiornamenti is reported as an
        /// error with errore's message. The notice dialog appears only when updates or unread
        /// messages exist and stampaMsgAvvio is true. That flag is cleared before the dialog, so
        /// the notice is not repeated while it stays false.
        /// </summary>
        private void VisualizzaAggiornamenti()
        {
            String msgAggiornamento = "";
            Exception errore = null;
                
            // Avvia l'animazione sulla Freccia "CONTINUA" solo se c'è qualcosa da inviare per quel cf
            if (Utility.dichiarazioniNonInviateStessoCF(App.GB.cf))
            {
                ((MainView)App.GB.pagina).AnimazioneFreccia();
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            }
            else
            {
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            }

            if (update.VerificaAggiornamenti(out msgAggiornamento, out errore))
                MessageBoxEx.Show("Errore nella verifica degli aggiornamenti.\n\nErr. :  " + errore.Message.ToString(),
                                  "Verifica aggiornamenti", MessageBoxButton.OK, MessageBoxImage.Warning, System.Windows.TextAlignment.Center, "", "", "");
       
            // Se ci sono aggiornamenti o messaggi visualizzo l'affissione
            if ((App.GB.deveAggiornare || App.GB.deveAggiornareMandatory ||App.GB.messaggiNonLetti > 0) && App.GB.stampaMsgAvvio)
            {
                App.GB.stampaMsgAvvio = false;

                // Verifico prima se ci sono aggiornamenti che devo obbligatoriamente effettuare
                if (App.GB.deveAggiornareMandatory)
                {
                    // Mandatory updates take priority. The messages notice is used only when no
                    // ordinary update is pending; otherwise the ordinary-updates notice is shown.
                    // In each dialog, a Cancel result goes to the view named by the second button,
                    // and OK just closes.
                    var action = MessageBoxEx.Show(msgAggiornamento, "Notifica aggiornamenti", MessageBoxButton.OKCancel, MessageBoxImage.Warning, 
                                                   TextAlignment.Left, "OK","AGGIORNAMENTI","");
                    if (action == MessageBoxResult.Cancel)
                    {
                        ViewState.getInstance().getViewState_STATIC(path.AGGIORNAMENTI, "GDB", "vs=", App.GB.pagina);
                    }

                }
                else if (!App.GB.deveAggiornare && App.GB.messaggiNonLetti > 0)
                {
                    var action = MessageBoxEx.Show(msgAggiornamento, "Notifica aggiornamenti", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk,
                                                   TextAlignment.Left, "OK", "MESSAGGI", "");

                        if (action == MessageBoxResult.Cancel)
                        {
                            ViewState.getInstance().getViewState_STATIC(path.MESSAGGI, "GDB", "vs=", App.GB.pagina);
                        }
                }
                else
                {
                    var action = MessageBoxEx.Show(msgAggiornamento, "Notifica aggiornamenti", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk,
                                                   TextAlignment.Left, "OK", "AGGIORNAMENTI", "");

                    if (action == MessageBoxResult.Cancel)
                    {
                        ViewState.getInstance().getViewState_STATIC(path.AGGIORNAMENTI, "GDB", "vs=", App.GB.pagina);
                    }

                
                }
            }
        }

        /// <summary>
        /// Maps Utility.semaforo to a text and colour. 1 is green (departure declaration sent), 2
        /// is orange (reminder to insert and send it), and 3 is red (not yet transmitted, leaving
        /// port not allowed). Any other value leaves the previous text and background unchanged.
        /// </summary>
        private void gestisciSemaforo()
        {
            int valoreSemaforo = Utility.semaforo();

            if (valoreSemaforo == 1)    // Verde
            {
                txtMessaggi.Text = "  La dichiarazione di Partenza risulta correttamente inviata e trasmessa";                
                assegnaImmagineSemaforo(color.green);
            }
            if (valoreSemaforo == 2)    // Arancione
            {
                txtMessaggi.Text = " Si ricorda che, prima di lasciare il porto, e' necessario inserire la 'Dichiarazione di Partenza' ed effettuarne l’invio.";                
                assegnaImmagineSemaforo(color.orange);
            }
            if (valoreSemaforo == 3)    // Rosso
            {
                txtMessaggi.Text = " Non è possibile lasciare il porto! La 'Dichiarazione di Partenza' non risulta ancora trasmessa al SIAN.";                
                assegnaImmagineSemaforo(color.red);
            }
        }
        /// <summary>
        /// UriSource is set between BeginInit and EndInit so the image loads with it; all three
        /// enum values set a source before EndInit.
        /// </summary>
        private void assegnaImmagineSemaforo(color _color)
        {
            BitmapImage bitMapImage = new BitmapImage();
            bitMapImage.BeginInit();
            switch (_color)
            {
                case color.red:
                    bitMapImage.UriSource = new Uri("pack://application:,,,/images/background/messaggio_red.png", UriKind.RelativeOrAbsolute);
                    break;
                case color.orange:
                    bitMapImage.UriSource = new Uri("pack://application:,,,/images/background/messaggio_orange.png", UriKind.RelativeOrAbsolute);
                    break;
                case color.green:
                    bitMapImage.UriSource = new Uri("pack://application:,,,/images/background/messaggio_green.png", UriKind.RelativeOrAbsolute);
                    break;
            }            
            bitMapImage.EndInit();

            txtMessaggi.Background = new ImageBrush(bitMapImage);                          
        }       

        /// <summary>
        /// The Tag written by VerificaPulsanti gates the click: a reason shows the alert, and null
        /// starts a trip without red tuna in normal mode. tonnoRosso and pregressoArrivaDa are set
        /// globally for the declarations view. The departure code is then refreshed from the latest
        /// departure, as in the constructor.
        /// </summary>
        private void btnCompilo_Click(object sender, RoutedEventArgs e)
        {          
            if(btnCompilo.Tag != null)
            {
                alertStart(btnCompilo.Tag.ToString());
            }
            else
            {
                App.GB.tonnoRosso = "0";
                App.GB.pregressoArrivaDa = false;

                DL_MV2J_DEP dep = new DL_MV2J_DEP();
                string progr = dep.selectProgrMax();
                if (progr != "")
                    App.GB.codiceUnivocoPartenza = dep.selectCodiceUnivocoPartenzaInViaggio(progr);

                ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONI, "GDB", "vs=", App.GB.pagina);
            }
        }

        /// <summary>
        /// Same as btnCompilo_Click, except pregressoArrivaDa is set to true so the declarations
        /// view works in past mode.
        /// </summary>
        private void btnCompilo_pregresso_Click(object sender, RoutedEventArgs e)
        {
            if (btnCompilo_pregresso.Tag != null)
            {
                alertStart(btnCompilo_pregresso.Tag.ToString());
            }
            else
            {
                App.GB.tonnoRosso = "0";
                App.GB.pregressoArrivaDa = true;

                DL_MV2J_DEP dep = new DL_MV2J_DEP();
                string progr = dep.selectProgrMax();
                if (progr != "")
                    App.GB.codiceUnivocoPartenza = dep.selectCodiceUnivocoPartenzaInViaggio(progr);

                ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONI, "GDB", "vs=", App.GB.pagina);
            }
        }

        private void btnConsulto_Click(object sender, RoutedEventArgs e)
        {            
            ViewState.getInstance().getViewState_STATIC(path.CONSULTAZIONI, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Red-tuna counterpart: tonnoRosso becomes "1" and navigation goes to the red-tuna
        /// declarations view.
        /// </summary>
        private void btnCompilo_tonno_Click(object sender, RoutedEventArgs e)
        {
            if (btnCompilo_tonno.Tag != null)
            {
                alertStart(btnCompilo_tonno.Tag.ToString());
            }
            else
            {
                App.GB.tonnoRosso = "1";
                App.GB.pregressoArrivaDa = false;

                DL_MV2J_DEP dep = new DL_MV2J_DEP();
                string progr = dep.selectProgrMax();
                if (progr != "")
                    App.GB.codiceUnivocoPartenza = dep.selectCodiceUnivocoPartenzaInViaggio(progr);

                ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
            }
        }

        /// <summary>
        /// Red-tuna trip in past mode: tonnoRosso "1" with pregressoArrivaDa true.
        /// </summary>
        private void btnCompilo_tonno_pregresso_Click(object sender, RoutedEventArgs e)
        {
            if (btnCompilo_tonno_pregresso.Tag != null)
            {
                alertStart(btnCompilo_tonno_pregresso.Tag.ToString());
            }
            else
            {
                App.GB.tonnoRosso = "1";
                App.GB.pregressoArrivaDa = true;

                DL_MV2J_DEP dep = new DL_MV2J_DEP();
                string progr = dep.selectProgrMax();
                if (progr != "")
                    App.GB.codiceUnivocoPartenza = dep.selectCodiceUnivocoPartenzaInViaggio(progr);

                ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
            }
        }

        /// <summary>
        /// The two branches differ only in the confirmation text; during a trip it reminds the user
        /// that closures are notified. After a Yes, the menu is dimmed behind a closing banner and
        /// the closure is logged. The shared mutex is then taken, worker threads are ended, the
        /// exit mode is set to immediate and shutdown is requested. The finally block releases the
        /// mutex even if one of these steps throws.
        /// </summary>
        private void btnTermina_Click(object sender, RoutedEventArgs e)
        {
            if (Utility.isViaggioInCorso() == true)
            {
                if (MessageBoxEx.Show("Si ricorda che l’applicazione deve essere sempre attiva durante tutte le operazioni successive alla partenza. Tutte le eventuali chiusure e riavvii sono sempre notificati.\n\n Si desidera terminare l'applicazione?",
                                      "Uscita dall'applicazione con VIAGGIO IN CORSO", MessageBoxButton.YesNo, MessageBoxImage.Question, TextAlignment.Center, "", "", "") == MessageBoxResult.Yes)
                {
                    try
                    {
                        // Dims and repaints before the blocking shutdown steps so the banner stays
                        // visible while they run.
                        aggiornamentoGrafica(mode.start, "Chiusura in corso, attendere...");
                        Log.LogEvent(Utility.logType.CHIUSURA);
                        App.GlobalData.mutex.WaitOne();
                        Utility.TerminateThreads();                        
                        App.GlobalData.mutex.WaitOne();
                        App.GB.modoDiUscita = App.GlobalData.modiDiUscita.esciSubito;
                        Application.Current.Shutdown();
                    }
                    finally
                    {
                        App.GlobalData.mutex.ReleaseMutex();
                    }
                }                     
            }
            else
            {
                if (MessageBoxEx.Show("Sicuro di volere TERMINARE ed uscire dall'applicazione?", "Uscita dall'applicazione", 
                                      MessageBoxButton.YesNo, MessageBoxImage.Question, TextAlignment.Center, "", "", "") == MessageBoxResult.Yes)
                {
                    try
                    {
                        aggiornamentoGrafica(mode.start, "Chiusura in corso, attendere...");
                        Log.LogEvent(Utility.logType.CHIUSURA);
                        App.GlobalData.mutex.WaitOne();
                        Utility.TerminateThreads();
                        App.GlobalData.mutex.WaitOne();
                        App.GB.modoDiUscita = App.GlobalData.modiDiUscita.esciSubito;
                        Application.Current.Shutdown();
                    }
                    finally
                    {
                        App.GlobalData.mutex.ReleaseMutex();
                    }                                      
                }
            }
        }

        /// <summary>
        /// The correction list opens only when VerificaPulsanti found a trip in progress with sent
        /// declarations.
        /// </summary>
        private void btnCorrezioni_Click(object sender, RoutedEventArgs e)
        {                      
            if(btnCorrezioni.Tag != null)
            {
                alertStart(btnCorrezioni.Tag.ToString());
            }
            else
                 ViewState.getInstance().getViewState_STATIC(path.LISTADICHIARAZIONICOR, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Until a label setup has been stored, the user is sent to the label configuration view
        /// first, and afterwards straight to labelling.
        /// </summary>
        private void btnEtichette_Click(object sender, RoutedEventArgs e)
        {
            if(btnEtichette.Tag != null)
            {
                alertStart(btnEtichette.Tag.ToString());
            }
            else
            {
                DL_MV2J_CONFIG configDB = new DL_MV2J_CONFIG();

                if (!configDB.isSetupEtichettaEffettuato())
                    ViewState.getInstance().getViewState_STATIC(path.CONFIGURAZIONEETICHETTE, "GDB", "vs=", App.GB.pagina);
                else
                     ViewState.getInstance().getViewState_STATIC(path.ETICHETTATURA, "GDB", "vs=", App.GB.pagina);
            }
        }

        private void btnAggiornamenti_Click(object sender, RoutedEventArgs e)
        {
            ViewState.getInstance().getViewState_STATIC(path.AGGIORNAMENTI, "GDB", "vs=", App.GB.pagina);
        }

        private void btnMessaggi_Click(object sender, RoutedEventArgs e)
        {
            ViewState.getInstance().getViewState_STATIC(path.MESSAGGI, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Shows the banner with msg and starts the 2-second alert timer whose tick hides it again.
        /// </summary>
        private void alertStart(string msg)
        {
            alertBorder.Visibility = Visibility.Visible;
            alert.Text = msg;
                
            dispatcherAlert.Tick += new System.EventHandler(dispatcherAlert_Tick);
            dispatcherAlert.Interval = new TimeSpan(0, 0, 2);
            dispatcherAlert.Start();
        }
        
        /// <summary>
        /// Without past mode, its two buttons are collapsed and the rest are packed into two rows
        /// of four columns. With past mode, five columns are used and both past-mode buttons get a
        /// tooltip with the period start and end. A missing GPS then offers the GNSS diagnostics as
        /// a modal dialog. Last, the refresh timer starts with a 10 ms interval so the checks run
        /// just after the control appears.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {           
            if (App.GB.pregressoAbilitato != "S")
            {
                // Nascondo il pulsanti del pregresso
                stackCompiloPregresso.Visibility = Visibility.Collapsed;
                stackCompiloTonno.SetValue(Grid.RowProperty, 0);
                stackCompiloTonno.SetValue(Grid.ColumnProperty, 1);
                stackCompiloTonnoPregresso.Visibility = Visibility.Collapsed;
                stackEtichetto.SetValue(Grid.RowProperty, 0);
                stackEtichetto.SetValue(Grid.ColumnProperty, 2);
                stackAggiornamenti.SetValue(Grid.RowProperty, 0);
                stackAggiornamenti.SetValue(Grid.ColumnProperty, 3);
                stackConsulto.SetValue(Grid.RowProperty, 1);
                stackConsulto.SetValue(Grid.ColumnProperty, 0);
                stackCorrezioni.SetValue(Grid.RowProperty, 1);
                stackCorrezioni.SetValue(Grid.ColumnProperty, 1);
                stackMessaggi.SetValue(Grid.RowProperty, 1);
                stackMessaggi.SetValue(Grid.ColumnProperty, 2);
                stackTermina.SetValue(Grid.RowProperty, 1);
                stackTermina.SetValue(Grid.ColumnProperty, 3);              
            }
            else
            {
                stackCompiloPregresso.Visibility = Visibility.Visible;
                stackCompiloTonno.SetValue(Grid.RowProperty, 0);
                stackCompiloTonno.SetValue(Grid.ColumnProperty, 2);
                stackCompiloTonnoPregresso.Visibility = Visibility.Visible;
                stackEtichetto.SetValue(Grid.RowProperty, 0);
                stackEtichetto.SetValue(Grid.ColumnProperty, 4);
                stackAggiornamenti.SetValue(Grid.RowProperty, 1);
                stackAggiornamenti.SetValue(Grid.ColumnProperty, 0);
                stackConsulto.SetValue(Grid.RowProperty, 1);
                stackConsulto.SetValue(Grid.ColumnProperty, 1);
                stackCorrezioni.SetValue(Grid.RowProperty, 1);
                stackCorrezioni.SetValue(Grid.ColumnProperty, 2);
                stackMessaggi.SetValue(Grid.RowProperty, 1);
                stackMessaggi.SetValue(Grid.ColumnProperty, 3);
                stackTermina.SetValue(Grid.RowProperty, 1);
                stackTermina.SetValue(Grid.ColumnProperty, 4);                 

                btnCompilo_pregresso.ToolTip = App.GB.pregressoDataInizio + " - " + App.GB.pregressoDataFine;
                btnCompilo_tonno_pregresso.ToolTip = App.GB.pregressoDataInizio + " - " + App.GB.pregressoDataFine;
            }
            
            if (!App.GB.gpsON)
            {
                if(MessageBoxEx.Show("La posizione geografica non è attualmente rilevata.\nCliccare su DIAGNOSTICA per verificare le impostazioni.",
                                     "Localizzazione", MessageBoxButton.OKCancel, MessageBoxImage.Warning,TextAlignment.Center,"DIAGNOSTICA","Annulla","") == MessageBoxResult.OK)
                {                    
                    UserViewDiagnostica uDiagnostica = new UserViewDiagnostica(App.GlobalData.tabDiagnostica.gnss);
                    uDiagnostica.ShowDialog();                    
                }
            }
                   
            // Subscribed here and removed in UserControl_Unloaded, so every load is paired with
            // one unload.
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(10);
            dispatcherTimer.Start();            
        }

        /// <summary>
        /// Dispatcher.Invoke runs the UI changes on the UI thread, whichever thread calls. Stop
        /// mode restarts the refresh timer and reruns VerificaPulsanti, because start mode had
        /// dimmed every button and stopped the timer.
        /// </summary>
        private void aggiornamentoGrafica(mode modo, string testo)
        {
            if (modo == mode.start)
            {
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    alertBorder.Visibility = Visibility.Visible;

                    btnCompilo.Opacity = 0.3;
                    btnCompilo_tonno.Opacity = 0.3;
                    btnEtichette.Opacity = 0.3;
                    btnAggiornamenti.Opacity = 0.3;
                    btnConsulto.Opacity = 0.3;
                    btnCorrezioni.Opacity = 0.3;
                    btnMessaggi.Opacity = 0.3;
                    btnTermina.Opacity = 0.3;

                    alert.Text = testo;

                    dispatcherTimer.Stop();

                }));
            }
            else if (modo == mode.stop)
            {
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    alertBorder.Visibility = Visibility.Hidden;
                    alert.Text = testo;

                }));

                dispatcherTimer.Start();

                VerificaPulsanti();
            }
            else if (modo == mode.text)
            {
                alert.Text = testo;
            }

            // Invoking an empty delegate at Background priority blocks until the dispatcher has
            // processed higher-priority work, rendering included, so the banner is drawn before
            // the caller continues.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                            new Action(delegate { }));
        }

        /// <summary>
        /// Stops both timers and removes their handlers so a control that has left the visual tree
        /// no longer runs checks or hides the banner.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            dispatcherTimer.Stop();
            dispatcherAlert.Stop();

            dispatcherTimer.Tick -= new EventHandler(dispatcherTimer_Tick);
            dispatcherAlert.Tick -= new EventHandler(dispatcherAlert_Tick);
        }
    }
}
