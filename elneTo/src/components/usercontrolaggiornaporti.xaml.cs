/*
 * Lists the ports held in the local database and downloads updated port data for one country code.
 * On Loaded the control shows a busy state and starts a 100 ms DispatcherTimer. The timer ticks
 * once and fills cmbPorti from DL_MV2J_PAES rows. Each entry gets a red download icon when
 * DL_MV2J_DB_VERSIONI reports a pending update for it. The update button sends the first two
 * characters of the selected display text to Api.aggiornaDBporti, shows the worker's progress
 * messages in the alert, and then reloads the list. AggiornamentoGrafica switches the busy state,
 * and the dimmed opacity it sets is also what the button and back handlers test to ignore input
 * while busy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using elneTo.businessLayer;
using elneTo.dataLayer;
using elneTo.Resources;

namespace elneTo.components
{
    /// <summary>
    /// Interaction logic for UserControlAggiornaPorti.xaml
    /// </summary>
    public partial class UserControlAggiornaPorti : UserControl
    {
        /// <summary>
        /// Delays CaricaListaPorti by 100 ms after Loaded; the tick handler stops it at once, so it
        /// fires a single time per start.
        /// </summary>
        private readonly DispatcherTimer dispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Never started with RunWorkerAsync here; a new instance is created on each update click
        /// and passed to Api only so that progress reports reach Worker_ProgressChanged.
        /// </summary>
        private BackgroundWorker worker;

        private readonly List<ListaPorti> listaPorti = new List<ListaPorti>();
        private readonly DL_MV2JLSPE_PRO lspe_pro = new DL_MV2JLSPE_PRO();
        private readonly DL_MV2J_ETI eti = new DL_MV2J_ETI();
        private readonly DL_MV2J_LAN lan = new DL_MV2J_LAN();

        private readonly DataSet dsLSpe_Pro = new DataSet();
        private readonly DataSet dsEti = new DataSet();
        private string progrSbarco;

        public UserControlAggiornaPorti()
        {
            InitializeComponent();

            // Stays hidden until AggiornamentoGrafica enters the start mode.
            alertBorder.Visibility = Visibility.Hidden;

            ((Views.MainView) App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler; //la passo come delegate

            core.Webpart.SetupPagina(true, false, false, false, false, false, "", "Aggiorna Porti", "", "");

            App.GB.BackViewState = App.GB.ViewState;
            App.GB.primoCaricamentoPagina = true;

            progrSbarco = lan.selectMaxProgr();
        }

        public void MessageHandler(string message)
        {
            switch (message)
            {
                case "Continua":
                    break;
                case "Indietro":
                    Indietro();
                    break;
                case "Aux":
                    break;
                case "Unload":
                    // On Unload the handler is removed from the parent page's event, so later
                    // navigation messages no longer reach this instance.
                    if (App.GB.paginaPadre != null) ((Views.MainView) App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
                    break;
            }
        }

        private void Indietro()
        {
            // An opacity other than exactly 1 means AggiornamentoGrafica is in its start (busy)
            // mode, so back navigation is ignored while loading or updating.
            var enabled = ((Views.MainView) App.GB.pagina).cmdIndietro.Opacity == 1;
            if (!enabled) return;
            core.ViewState.getInstance()
                .getViewState_STATIC(path.AGGIORNAMENTI, "GDB", "vs=", App.GB.pagina);
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the tick a one-shot; without it the list would be rebuilt every
            // 100 ms.
            dispatcherTimer.Stop();
            CaricaListaPorti();
        }

        private void CaricaListaPorti()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                // Cleared so that the reload after a successful update does not append duplicates
                // to the previous entries.
                listaPorti.Clear();
                var paes = new DL_MV2J_PAES();
                var versionePorti = new DL_MV2J_DB_VERSIONI();
                var data = paes.select();
                foreach (DataRow dataRow in data.Tables[0].Rows)
                {
                    BitmapImage image = new BitmapImage(new Uri("pack://application:,,,/images/componenti/checkBlu.png"));
                    // The version table is keyed by "PORTI_" plus the row code, for example
                    // "PORTI_IT"; only the exact string "True" switches to the download icon.
                    if (versionePorti.selectAggiornamento("PORTI_" + dataRow["code"]) == "True")
                    {
                        image = new BitmapImage(new Uri("pack://application:,,,/images/componenti/downloadRed.png"));
                    }

                    // The display text starts with a space and joins code and name, for example
                    // code IT and name Italy give " IT-Italy". This is the form the default
                    // selection below matches and that the click handler trims.
                    listaPorti.Add(new ListaPorti
                    {
                        sigla = dataRow["sigla"].ToString(),
                        code = dataRow["code"].ToString(),
                        nome = dataRow["nome"].ToString(),
                        zone_fao = "",
                        nome_visualizzato = " " + dataRow["code"] + "-" + dataRow["nome"],
                        image = image
                    });
                }
                cmbPorti.ItemsSource = listaPorti;
                cmbPorti.Items.Refresh();
                // With this path SelectedValue is the display string, which btnAggiorna_Click
                // reads and parses.
                cmbPorti.SelectedValuePath = "nome_visualizzato";
                // Selects an entry only if one has exactly this display text; otherwise nothing is
                // selected.
                cmbPorti.SelectedValue = " IT-Italy";
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel caricamento dei messaggi, riprovare successivamente. /n/n Errore:" + ex.Message,
                    "Caricamento Messaggi",
                    MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }

            // Runs after both success and failure, so the controls disabled in UserControl_Loaded
            // are always re-enabled.
            AggiornamentoGrafica(mode.stop, "");
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState is expected to be a non-null message; a null one would throw here.
            AggiornamentoGrafica(mode.text, e.UserState.ToString());
        }

        private async void btnAggiorna_Click(object sender, RoutedEventArgs e)
        {
            // Ignores clicks while the start mode has dimmed the button.
            if (btnAggiorna.Opacity == 0.5) return;
            try
            {
                string selezione = (string)cmbPorti.SelectedValue;
                // Trimming removes the leading space that every display text carries.
                selezione = selezione?.Trim();

                if (selezione == null || selezione.Equals(""))
                {
                    MessageBoxEx.Show("Selezionare un porto",
                            "Aggiorna porti"
                            , MessageBoxButton.OK, MessageBoxImage.Asterisk, TextAlignment.Center, "", "", "");
                    return;
                }

                // The country code is the first two characters, for example "IT-Italy" gives "IT".
                // A shorter selection throws, and the catch below reports it.
                string codicePaese = selezione.Substring(0, 2);

                AggiornamentoGrafica(mode.start, "Aggiorna Porti, attendere...");

                worker = new BackgroundWorker { WorkerReportsProgress = true };

                worker.ProgressChanged += Worker_ProgressChanged;

                var response = await new Api().aggiornaDBporti(worker, codicePaese);
                // The early return still passes through finally, so the UI is restored on an API
                // error as well.
                if (response.Error)
                {
                    MessageBoxEx.Show(response.ResultString,
                            "Aggiornamento Porti"
                            , MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                    return;
                }

                App.GB.aggiornaDBporti = false; //per evitare di riscaricare il db se non ci sono aggiornamenti
                AggiornamentoGrafica(mode.text, "Completato");
                // Reloading refreshes the icons after the download. CaricaListaPorti ends in stop
                // mode, and finally repeats it harmlessly.
                CaricaListaPorti();

                MessageBoxEx.Show("Operazione effettuata con successo.", "Aggiorna porti", MessageBoxButton.OK,
                     MessageBoxImage.Asterisk, TextAlignment.Center, "", "", "");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore durante l'aggiornamento dei Porti, riprovare successivamente.\n\n(" + ex.Message + ")",
                    "Aggiornamento Porti", MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center, "", "", "");
            }
            finally
            {
                AggiornamentoGrafica(mode.stop, "");
            }
        }

        /// <summary>
        /// start dims and disables the controls and shows the alert, stop restores them and hides
        /// it, and text only replaces the alert message. Text mode writes the TextBlock directly,
        /// so it must be called on the UI thread.
        /// </summary>
        private void AggiornamentoGrafica(mode modo, string testo)
        {
            if (modo == mode.start)
            {
                Dispatcher.Invoke(() =>
                {
                    ((Views.MainView)App.GB.pagina).cmdIndietro.Opacity = 0.5;

                    alertBorder.Visibility = Visibility.Visible;

                    // Components
                    btnAggiorna.Opacity = .5;
                    cmbPorti.Opacity = 0.5;

                    // Disable Components
                    cmbPorti.IsEnabled = false;

                    alert.Text = testo;
                });
            }
            else if (modo == mode.stop)
            {
                Dispatcher.Invoke(() =>
                {
                    ((Views.MainView)App.GB.pagina).cmdIndietro.Opacity = 1;

                    alertBorder.Visibility = Visibility.Hidden;

                    // Components
                    btnAggiorna.Opacity = 1;
                    cmbPorti.Opacity = 1;

                    cmbPorti.IsEnabled = true;

                    alert.Text = testo;
                });
            }
            else if (modo == mode.text)
                alert.Text = testo;

            // Invoking an empty action at Background priority lets the dispatcher process pending
            // higher-priority work, such as rendering, first. This way the changes above become
            // visible even while the UI thread stays busy in synchronous loading.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The busy state is set before the timer starts, so it is already showing when the
            // port list loads.
            AggiornamentoGrafica(mode.start, "Carica lista Porti, attendere...");
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(100);
            dispatcherTimer.Start();
        }

        private class ListaPorti
        {
            public string nome_visualizzato { get; set; }
            public string sigla { get; set; }
            public string code { get; set; }
            public string nome { get; set; }
            public string zone_fao { get; set; }
            public string daAggiornare { get; set; }
            public BitmapImage image { get; set; }
        }

        private enum mode
        {
            start,
            stop,
            text
        }
    }
}
