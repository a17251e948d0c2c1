/*
 * Provides the update screen: on load it checks for updates, then sets each update button's icon
 * to a red variant when the App.GB flags say that data set or the application needs updating. Each
 * click handler first uses the visibility of alertBorder as a busy guard, then dims the screen
 * through AggiornamentoGrafica(start) and awaits one or more Api calls in sequence. Those calls
 * get a fresh BackgroundWorker whose progress messages are routed back into the overlay text.
 * Every update path ends by restoring the screen and calling VisualizzaAggiornamenti again, so the
 * icons are rebuilt from the flags. Navigation and back handling go through the shared MainView
 * held in App.GB.pagina and the messages it raises.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.Resources;

namespace elneTo.components
{
    public partial class UserControlAggiornamenti : UserControl
    {
        /// <summary>
        /// Drives AggiornamentoGrafica: start dims the buttons and shows the overlay with a
        /// message, stop restores them and hides the overlay, and text only replaces the overlay
        /// message.
        /// </summary>
        enum mode { start, stop, text };
        /// <summary>
        /// Hides the alert overlay and stops the timer after one tick, so each alertStart shows its
        /// message for a single two-second interval.
        /// </summary>
        private void dispatcherAlert_Tick(object sender, EventArgs e)
        {
            alertBorder.Visibility = Visibility.Hidden;

            dispatcherAlert.Stop();
        }

        /// <summary>
        /// Shared Api instance used only by the update check in VisualizzaAggiornamenti; the click
        /// handlers each create their own local instance.
        /// </summary>
        Api update = new Api();
        /// <summary>
        /// Replaced on every update click; it is passed into the Api calls to carry progress
        /// reports, which Worker_ProgressChanged turns into overlay text.
        /// </summary>
        BackgroundWorker worker;

        /// <summary>
        /// One-shot timer behind alertStart: started with a two-second interval and stopped again
        /// by its own tick.
        /// </summary>
        DispatcherTimer dispatcherAlert = new DispatcherTimer();

        DL_MV2J_DB_VERSIONI versioni = new DL_MV2J_DB_VERSIONI();

        public UserControlAggiornamenti()
        {
            InitializeComponent();

            // Stores the current view state as the back state before this view sets up its own
            // page.
            App.GB.BackViewState = App.GB.ViewState;

            //reattivazione evento
            Views.MainView contenitore = ((Views.MainView)App.GB.pagina);
            var mainView = contenitore.AssegnaControllo();
            // Subscribes to the main view's button messages; the matching removal happens when
            // MessageHandler receives "Unload".
            mainView.NewMessage += new Action<string>(MessageHandler);

            Webpart.SetupPagina(true, false, false, false, false, false, "", "Aggiornamenti", "", "");

            //Alert
            alertBorder.Visibility = Visibility.Hidden;

            // Runs the update check synchronously during construction, so the button icons and the
            // tuna-campaign state are set before the control is first shown.
            VisualizzaAggiornamenti();
        }

        /// <summary>
        /// Only "Indietro" and "Unload" do anything here; "Continua" and "Aux" are accepted and
        /// ignored.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
                //utilizzo in altre pagine
            }
            else if (message == "Indietro")
            {
                Indietro();
            }
            else if (message == "Aux")
            {
                //utilizzo in altre pagine
            }
            else if (message == "Unload")
            {
                // Removing a newly built delegate works because delegate equality compares target
                // and method, so it removes the handler added in the constructor. The lookup goes
                // through paginaPadre, and it is skipped when that is null.
                if (App.GB.paginaPadre != null) ((Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
            }
        }

        private void Indietro()
        {
            // Back navigation only happens when the back command is fully opaque.
            // AggiornamentoGrafica(start) sets it to 0.5, so "Indietro" is ignored while an update
            // is running.
            if (((Views.MainView)App.GB.pagina).cmdIndietro.Opacity == 1) ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
        }

        #region (.) UserControl
        //Visualizza Aggiornamenti
        private void VisualizzaAggiornamenti()
        {
            // Shows the overlay during the check; because the overlay is visible, update clicks
            // arriving meanwhile return early.
            AggiornamentoGrafica(mode.start, "Verifica possibili aggiornamenti, attendere...");

            string ris_versioni = "";
            Exception e;

            // A true result from VerificaAggiornamenti is treated as failure and reports the
            // message of the returned exception; the screen still continues to rebuild its icons.
            if (update.VerificaAggiornamenti(out ris_versioni, out e)) MessageBoxEx.Show("Errore nella verifica degli aggiornamenti.\nErr. :  " + e.Message.ToString(), "Verifica aggiornamenti", MessageBoxButton.OK, MessageBoxImage.Exclamation);

            AggiornamentoGrafica(mode.stop, "");

            //Immagini header
            btnAttrezzi.Background = new System.Windows.Media.ImageBrush(Attrezzi());
            // Each icon is rebuilt from the App.GB flags on every call, so after an update the red
            // variants reflect whatever those flags hold at that moment.
            btnZoneGeografiche.Background = new System.Windows.Media.ImageBrush(ZoneGeografiche());
            btnPorti.Background = new System.Windows.Media.ImageBrush(Porti());
            btnSpecie.Background = new System.Windows.Media.ImageBrush(Specie());
            btnPesovivo.Background = new System.Windows.Media.ImageBrush(PesoVivo());
            btnIniziocampagna.Background = new System.Windows.Media.ImageBrush(InizioCampagna());
            btnApplicazione.Background = new System.Windows.Media.ImageBrush(Applicazione());

            // Only the exact value "N" disables the campaign button: it is dimmed to 0.3 and given
            // a Tag text that the click handler shows instead of updating; any other value
            // restores full opacity.
            if (App.GB.abilitazioneTonnoRosso == "N")
            {
                btnIniziocampagna.Opacity = 0.3;
                btnIniziocampagna.Tag = "L'aggiornamento dell'inizio campagna è disponibile solo per chi dispone della licenza di pesca per il Tonno Rosso";
            }
            else btnIniziocampagna.Opacity = 1;
        }

        //Bottoni Attrezzi
        private static BitmapImage Attrezzi()
        {
            // Each icon helper creates a new BitmapImage and sets UriSource inside
            // BeginInit/EndInit, since WPF only allows BitmapImage initialization properties to be
            // set within that pair. The pack URI loads the png from the application's resources.
            BitmapImage logo = new BitmapImage();

            if (App.GB.aggiornaDBattrezzi)
            {
                logo.BeginInit();
                logo.UriSource = new Uri("pack://application:,,,/images/pulsanti/operazioni/pulsante_aggiorna_attrezzi_red.png", UriKind.RelativeOrAbsolute);
                logo.EndInit();
            }
            else
            {
                logo.BeginInit();
                logo.UriSource = new Uri("pack://application:,,,/images/pulsanti/operazioni/pulsante_aggiorna_attrezzi.png", UriKind.RelativeOrAbsolute);
                logo.EndInit();
            }
            return logo;
        }

        //Bottone Porti
        private static BitmapImage Porti()
        {
            BitmapImage logo = new BitmapImage();

            if (App.GB.aggiornaDBporti)
            {
                logo.BeginInit();
                logo.UriSource = new Uri("pack://application:,,,/images/pulsanti/operazioni/pulsante_aggiorna_porti_red.png", UriKind.RelativeOrAbsolute);
                logo.EndInit();
            }
            else
            {
                logo.BeginInit();
                logo.UriSource = new Uri("pack://application:,,,/images/pulsanti/operazioni/pulsante_aggiorna_porti.png", UriKind.RelativeOrAbsolute);
                logo.EndInit();
            }
            return logo;
        }

        //Bottone ZoneGeografiche
        private static BitmapImage ZoneGeografiche()
        {
            BitmapImage logo = new BitmapImage();

            // Either pending flag is enough for the red icon; for example, aggiornaDBpaesi false
            // and aggiornaDBareegeo true still gives the red zones icon.
            if (App.GB.aggiornaDBpaesi || App.GB.aggiornaDBareegeo)
            {
                logo.BeginInit();
                logo.UriSource = new Uri("pack://application:,,,/images/pulsanti/operazioni/pulsante_aggiorna_zonegeografiche_red.png", UriKind.RelativeOrAbsolute);
                logo.EndInit();
            }
            else
            {
                logo.BeginInit();
                logo.UriSource = new Uri("pack://application:,,,/images/pulsanti/operazioni/pulsante_aggiorna_zonegeografiche.png", UriKind.RelativeOrAbsolute);
                logo.EndInit();
            }
            return logo;
        }

        //Bottone Specie
        private static BitmapImage Specie()
        {
            BitmapImage logo = new BitmapImage();

            // Red when either the species flag or the sensitive-species flag is set, matching the
            // two steps that the species update runs.
            if (App.GB.aggiornaDBspecie || App.GB.aggiornaDBspecieSens)
            {
                logo.BeginInit();
                logo.UriSource = new Uri("pack://application:,,,/images/pulsanti/operazioni/pulsante_aggiorna_specie_red.png", UriKind.RelativeOrAbsolute);
                logo.EndInit();
            }
            else
            {
                logo.BeginInit();
                logo.UriSource = new Uri("pack://application:,,,/images/pulsanti/operazioni/pulsante_aggiorna_specie.png", UriKind.RelativeOrAbsolute);
                logo.EndInit();
            }
            return logo;
        }

        //Bottone PesoVivo
        private static BitmapImage PesoVivo()
        {
            BitmapImage logo = new BitmapImage();

            if (App.GB.aggiornaDBfattore)
            {
                logo.BeginInit();
                logo.UriSource = new Uri("pack://application:,,,/images/pulsanti/operazioni/pulsante_aggiorna_pesovivo_red.png", UriKind.RelativeOrAbsolute);
                logo.EndInit();
            }
            else
            {
                logo.BeginInit();
                logo.UriSource = new Uri("pack://application:,,,/images/pulsanti/operazioni/pulsante_aggiorna_pesovivo.png", UriKind.RelativeOrAbsolute);
                logo.EndInit();
            }
            return logo;
        }

        //Bottone InizioCamopagna
        private static BitmapImage InizioCampagna()
        {
            BitmapImage logo = new BitmapImage();

            // Red only when an update is pending and the licence value is "S"; for example,
            // aggiornaDBinizioCampagna true with "N" gives the plain icon.
            if ((App.GB.aggiornaDBinizioCampagna) && (App.GB.abilitazioneTonnoRosso == "S"))
            {
                logo.BeginInit();
                logo.UriSource = new Uri("pack://application:,,,/images/pulsanti/operazioni/pulsante_aggiorna_iniziocampagna_red.png", UriKind.RelativeOrAbsolute);
                logo.EndInit();
            }
            else
            {
                logo.BeginInit();
                logo.UriSource = new Uri("pack://application:,,,/images/pulsanti/operazioni/pulsante_aggiorna_iniziocampagna.png", UriKind.RelativeOrAbsolute);
                logo.EndInit();
            }
            return logo;
        }

        //Bottone Applicazione
        private static BitmapImage Applicazione()
        {
            BitmapImage logo = new BitmapImage();

            // Any value other than exactly "S" shows the red application icon.
            if (App.GB.versioneAggiornata != "S")
            {
                logo.BeginInit();
                logo.UriSource = new Uri("pack://application:,,,/images/pulsanti/operazioni/pulsante_aggiorna_applicazione_red.png", UriKind.RelativeOrAbsolute);
                logo.EndInit();
            }
            else
            {
                logo.BeginInit();
                logo.UriSource = new Uri("pack://application:,,,/images/pulsanti/operazioni/pulsante_aggiorna_applicazione.png", UriKind.RelativeOrAbsolute);
                logo.EndInit();
            }
            return logo;
        }
        #endregion                                        

        #region (.) Buttoni Aggiorna
        /// <summary>
        /// Runs seven Api steps strictly in order, and each runs only when the previous result has
        /// no Error. The first failing step shows its ResultString under a step-specific title and
        /// sets err, and the later steps are skipped. For example, if AggiornaGSA fails, only the
        /// "Aggiornamento zone FAO/GSA" box appears. The success message is shown only when all
        /// seven steps pass.
        /// </summary>
        private async void btnAggiornaZoneGeografiche_Click(object sender, RoutedEventArgs e)
        {
            // The overlay is visible both while an update runs and while a short alert shows, so
            // clicks in either state are ignored.
            if (alertBorder.Visibility == Visibility.Visible) return;

            //Creazione backgroundworker
            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;

            //Aggancio evento progressChanged
            // Commentato "+= Worker_ProgressChanged" la generazione del file eseguibile non funziona
            worker.ProgressChanged += new ProgressChangedEventHandler(Worker_ProgressChanged);

            bool err = false;

            AggiornamentoGrafica(mode.start, "Aggiornamento Zone Geografiche, attendere...");

            // A local Api instance, separate from the field, serves this whole chain.
            Api update = new Api();

            var updateResult = await update.DownloadUpdatePaesiGlobale(worker);
            if (!updateResult.Error)
            {
                updateResult = await update.AggiornaFAO(worker);
                if (!updateResult.Error)
                {
                    updateResult = await update.aggiornaZoneFaoPaesi(worker);
                    if (!updateResult.Error)
                    {
                        updateResult = await update.MV_API_AGGIORNA_GSA(worker);
                        if (!updateResult.Error)
                        {
                            updateResult = await update.AggiornaGSA(worker);
                            if (!updateResult.Error)
                            {
                                updateResult = await update.aggiornaZone(worker);
                                if (!updateResult.Error)
                                {
                                    updateResult = await update.aggiornaZoneGsa(worker);
                                    if (updateResult.Error)
                                    {
                                        MessageBoxEx.Show(updateResult.ResultString, "Aggiornamento Zone di Sforzo/GSA", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                        err = true;
                                    }
                                }
                                else
                                {
                                    MessageBoxEx.Show(updateResult.ResultString, "Aggiornamento Zone di Sforzo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                    err = true;
                                }
                            }
                            else
                            {
                                MessageBoxEx.Show(updateResult.ResultString, "Aggiornamento zone FAO/GSA", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                err = true;
                            }
                        }
                        else
                        {
                            MessageBoxEx.Show(updateResult.ResultString, "Aggiornamento GSA", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            err = true;
                        }
                    }
                    else
                    {
                        MessageBoxEx.Show(updateResult.ResultString, "Aggiornamento Zone FAO/Paesi", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        err = true;
                    }
                }
                else
                {
                    MessageBoxEx.Show(updateResult.ResultString, "Aggiornamento Zone FAO", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    err = true;
                }
            }
            else
            {
                MessageBoxEx.Show(updateResult.ResultString, "Aggiornamento Paesi", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                err = true;
            }

            // After the message, the screen is restored and the icons are recomputed whether the
            // chain succeeded or not.
            if (!err) MessageBoxEx.Show("Operazione effettuata con successo.", "Aggiorna zone geografiche", MessageBoxButton.OK, MessageBoxImage.Information);

            AggiornamentoGrafica(mode.stop, "");

            VisualizzaAggiornamenti();
        }
        private void btnAggiornaPorti_Click(object sender, RoutedEventArgs e)
        {
            if (alertBorder.Visibility == Visibility.Visible) return;

            // Ports are not updated inline here; this handler navigates to a separate update view.
            ViewState.getInstance().getViewState_STATIC(path.AGGIORNAPORTI, "GDB", "vs=", App.GB.pagina);
        }
        private async void btnAggiornaIniziocampagna_Click(object sender, RoutedEventArgs e)
        {
            if (alertBorder.Visibility == Visibility.Visible) return;

            // A non-null Tag is set by VisualizzaAggiornamenti for users without the tuna licence;
            // in that case a two-second alert shows the Tag text and no update runs.
            if (btnIniziocampagna.Tag != null)
            {
                this.alertStart(btnIniziocampagna.Tag.ToString());
                return;
            }

            //Creazione backgroundworker
            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;

            //Aggancio evento progressChanged
            worker.ProgressChanged += new ProgressChangedEventHandler(Worker_ProgressChanged);

            AggiornamentoGrafica(mode.start, "Aggiornamento Inizio campagna del Tonno Rosso, attendere...");

            Api update = new Api();

            // The three steps run in order, and each runs only if the previous one had no Error.
            // WebinfoRimorchiatori is called statically on Api.
            var updateResult = await Api.WebinfoRimorchiatori(worker);
            if (!updateResult.Error)
            {
                updateResult = await update.updateAziendeTonnoRosso(worker);
                if (!updateResult.Error)
                {
                    updateResult = await update.DownloadUpdateJfoTonnoRosso(worker);
                    if (!updateResult.Error)
                    {
                        // On full success the screen is restored before the completion message,
                        // and the early return skips the failure tail below.
                        AggiornamentoGrafica(mode.stop, "");

                        MessageBoxEx.Show("Aggiornamento dell'Inizio Campagna del Tonno Rosso completato.", "Inizio Campagna del Tonno Rosso ", MessageBoxButton.OK, MessageBoxImage.Information);

                        VisualizzaAggiornamenti();
                        return;
                    }
                    else
                    {
                        MessageBoxEx.Show(updateResult.ResultString, "Aggiornamento JFO Tonno Rosso", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
                else
                {
                    MessageBoxEx.Show(updateResult.ResultString, "Aggiornamento Aziende Tonno Rosso", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            else
            {
                MessageBoxEx.Show(updateResult.ResultString, "Aggiornamento Rimorchiatori", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            // Failure tail: it is reached after one step has shown its own error. The icons are
            // refreshed, then a general retry message follows, and the final stop restores the
            // screen.
            VisualizzaAggiornamenti();

            MessageBoxEx.Show("Impossibile completare l'aggiornamento dell'Inizio Campagna del Tonno Rosso, riprovare successivamente.", "Inizio Campagna del Tonno Rosso ", MessageBoxButton.OK, MessageBoxImage.Exclamation);

            AggiornamentoGrafica(mode.stop, "");
        }
        private async void btnAggiornaAttrezzi_Click(object sender, RoutedEventArgs e)
        {
            if (alertBorder.Visibility == Visibility.Visible) return;

            worker = new BackgroundWorker();

            worker.WorkerReportsProgress = true;

            // Commentato "+= Worker_ProgressChanged" la generazione del file eseguibile non funziona
            worker.ProgressChanged += new ProgressChangedEventHandler(Worker_ProgressChanged);

            AggiornamentoGrafica(mode.start, "Aggiorna Attrezzi, attendere...");

            Api update = new Api();

            // updateAttrezzi is a static Api call; the local instance above is not used by this
            // handler.
            var updateResult = await Api.updateAttrezzi(worker);

            if (updateResult.Error)
            {
                MessageBoxEx.Show(updateResult.ResultString, "Aggiornamento Attrezzi", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            AggiornamentoGrafica(mode.stop, "");

            VisualizzaAggiornamenti();
        }
        private async void btnAggiornaSpecie_Click(object sender, RoutedEventArgs e)
        {
            if (alertBorder.Visibility == Visibility.Visible) return;

            worker = new BackgroundWorker();

            worker.WorkerReportsProgress = true;

            // Commentato "+= Worker_ProgressChanged" la generazione del file eseguibile non funziona
            worker.ProgressChanged += new ProgressChangedEventHandler(Worker_ProgressChanged);

            AggiornamentoGrafica(mode.start, "Aggiorna Specie, attendere...");

            Api update = new Api();

            var updateResult = await update.WebinfoSpecie(worker);

            if (updateResult.Error)
            {
                MessageBoxEx.Show(updateResult.ResultString, "Aggiornamento Specie", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            // The sensitive-species step runs even when the first step failed, so both error boxes
            // can appear in one click.
            updateResult = await update.aggiornaDBspecieSensibili(worker);

            if (updateResult.Error)
            {
                MessageBoxEx.Show(updateResult.ResultString, "Aggiornamento Specie Sensibili", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            AggiornamentoGrafica(mode.stop, "");

            VisualizzaAggiornamenti();
        }
        private async void btnAggiornaPesoVivo_Click(object sender, RoutedEventArgs e)
        {
            if (alertBorder.Visibility == Visibility.Visible) return;

            //Creazione backgroundworker
            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            //Aggancio evento progressChanged
            worker.ProgressChanged += new ProgressChangedEventHandler(Worker_ProgressChanged);

            AggiornamentoGrafica(mode.start, "Aggiorna Peso Vivo, attendere...");

            Api update = new Api();

            // A single step: on Error its ResultString is shown, and then the screen is restored
            // and the icons rebuilt as on success.
            var updateResult = await update.aggiornaDBfattorePesoVivo(worker);
            if (updateResult.Error)
            {
                MessageBoxEx.Show(updateResult.ResultString, "Aggiornamento Peso Vivo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            AggiornamentoGrafica(mode.stop, "");

            VisualizzaAggiornamenti();
        }
        /// <summary>
        /// This handler has no busy guard. It hands downloadLink to Process.Start, which opens it
        /// with the system's default handler for that kind of target.
        /// </summary>
        private void btnApplicazione_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(App.GB.downloadLink);
        }
        #endregion

        /// <summary>
        /// Returns to the operations view directly, without the opacity check that Indietro
        /// applies.
        /// </summary>
        private void btnRitorna_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Every progress report must carry a non-null UserState, because it is converted to text
        /// for the overlay.
        /// </summary>
        void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            AggiornamentoGrafica(mode.text, e.UserState.ToString());
        }

        /// <summary>
        /// Reuses the busy overlay to show a message; because the overlay is visible, the update
        /// buttons ignore clicks until the timer hides it two seconds later.
        /// </summary>
        private void alertStart(string msg)
        {
            alertBorder.Visibility = Visibility.Visible;
            alert.Text = msg;
            dispatcherAlert.Tick += new EventHandler(dispatcherAlert_Tick);
            dispatcherAlert.Interval = new TimeSpan(0, 0, 2);
            dispatcherAlert.Start();
        }
        /// <summary>
        /// Start and stop marshal their changes onto this control's dispatcher with Invoke, so they
        /// can be called from code that is not on the UI thread. Every mode ends with a synchronous
        /// Background-priority flush so the change is drawn before any long work that follows.
        /// </summary>
        private void AggiornamentoGrafica(mode modo, string testo)
        {
            if (modo == mode.start)
            {
                //Applicazione opacità con finestra protetta
                this.Dispatcher.Invoke((Action)(() =>
                {
                    ((Views.MainView)App.GB.pagina).cmdIndietro.Opacity = 0.5;

                    // Making the overlay visible is what activates the busy guard checked at the
                    // top of each click handler.
                    alertBorder.Visibility = Visibility.Visible;

                    // All seven buttons are dimmed to the same 0.5 during work.
                    btnIniziocampagna.Opacity = 0.5;
                    btnPorti.Opacity = 0.5;
                    btnSpecie.Opacity = 0.5;
                    btnPesovivo.Opacity = 0.5;
                    btnAttrezzi.Opacity = 0.5;
                    btnZoneGeografiche.Opacity = 0.5;
                    btnApplicazione.Opacity = 0.5;

                    alert.Text = testo;
                }));

                //refresh
                App.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
            }
            else if (modo == mode.stop)
            {
                //Applicazione opacità a finestra completa
                this.Dispatcher.Invoke((Action)(() =>
                {
                    ((Views.MainView)App.GB.pagina).cmdIndietro.Opacity = 1;

                    // Hiding the overlay releases the click guard. Stop sets every button back to
                    // full opacity, and VisualizzaAggiornamenti dims the campaign button again
                    // afterwards when needed.
                    alertBorder.Visibility = Visibility.Hidden;

                    btnIniziocampagna.Opacity = 1;
                    btnPorti.Opacity = 1;
                    btnSpecie.Opacity = 1;
                    btnPesovivo.Opacity = 1;
                    btnAttrezzi.Opacity = 1;
                    btnZoneGeografiche.Opacity = 1;
                    btnApplicazione.Opacity = 1;
                }));
            }
            else if (modo == mode.text)
            {
                // Text mode changes only the message and leaves opacity and overlay visibility as
                // they are.
                alert.Text = testo;
            }

            //refresh
            App.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }
    }
}
