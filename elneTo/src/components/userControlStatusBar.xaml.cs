using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using elneTo.browser;

namespace elneTo.components
{
    /// <summary>
    /// Barra di stato della pagina principale: stato del GPS e posizione, messaggi non letti,
    /// batteria e ora, aggiornati ogni secondo da App.GB. Un clic sulla posizione apre la mappa.
    /// È creata insieme ad App.GB (app.xaml.cs), quindi il costruttore non legge App.GB.
    /// </summary>
    public partial class userControlStatusBar : UserControl
    {
        private DispatcherTimer dispatcherTimer = new DispatcherTimer();
        private LocationWindow locationWindow = null;

        public userControlStatusBar()
        {
            InitializeComponent();

            dispatcherTimer.Interval = TimeSpan.FromSeconds(1);
            dispatcherTimer.Tick += dispatcherTimer_Tick;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Aggiorna();
            dispatcherTimer.Start();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            dispatcherTimer.Stop();
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            Aggiorna();
        }

        private void Aggiorna()
        {
            if (App.GB == null)
                return;

            // GPS
            if (App.GB.gpsON && !string.IsNullOrEmpty(App.GB.gpsLocation))
            {
                txtGps.Text = "GPS: " + App.GB.gpsLocation;
                txtGps.Foreground = Brushes.DarkGreen;
            }
            else if (App.GB.gpsON)
            {
                txtGps.Text = "GPS: in attesa della posizione";
                txtGps.Foreground = Brushes.DarkOrange;
            }
            else
            {
                txtGps.Text = "GPS: non disponibile";
                txtGps.Foreground = Brushes.Red;
            }

            // Messaggi
            if (App.GB.messaggiNonLetti > 0)
            {
                txtMessaggi.Text = "Messaggi non letti: " + App.GB.messaggiNonLetti;
                txtMessaggi.Foreground = Brushes.Red;
            }
            else
            {
                txtMessaggi.Text = "Nessun messaggio";
                txtMessaggi.Foreground = Brushes.Black;
            }

            // Batteria
            LeggiBatteria();
            txtBatteria.Text = "Batteria: " + App.GB.livelloBatteria;
            txtBatteria.Foreground = App.GB.livelloBatteriaPerc > 0 && App.GB.livelloBatteriaPerc < 20 ? Brushes.Red : Brushes.Black;

            // Ora: quella del GPS se c'è, altrimenti quella del sistema
            if (!string.IsNullOrEmpty(App.GB.gpsLocalTimeCompleta))
                txtOra.Text = App.GB.gpsLocalTimeCompleta;
            else
                txtOra.Text = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", new System.Globalization.CultureInfo("it-IT"));
        }

        /// <summary>
        /// Livello della batteria in App.GB.livelloBatteriaPerc (0-100) e App.GB.livelloBatteria
        /// (testo); "n.d." senza batteria.
        /// </summary>
        private void LeggiBatteria()
        {
            try
            {
                System.Windows.Forms.PowerStatus stato = System.Windows.Forms.SystemInformation.PowerStatus;
                if (stato.BatteryChargeStatus.HasFlag(System.Windows.Forms.BatteryChargeStatus.NoSystemBattery) ||
                    stato.BatteryChargeStatus.HasFlag(System.Windows.Forms.BatteryChargeStatus.Unknown))
                {
                    App.GB.livelloBatteriaPerc = 0;
                    App.GB.livelloBatteria = "n.d.";
                }
                else
                {
                    App.GB.livelloBatteriaPerc = stato.BatteryLifePercent * 100;
                    App.GB.livelloBatteria = Math.Round(App.GB.livelloBatteriaPerc).ToString() + "%";
                    if (stato.PowerLineStatus == System.Windows.Forms.PowerLineStatus.Online)
                        App.GB.livelloBatteria += " (in carica)";
                }
            }
            catch (Exception)
            {
                App.GB.livelloBatteria = "n.d.";
            }
        }

        private void txtGps_MouseDown(object sender, MouseButtonEventArgs e)
        {
            OpenLocation();
        }

        /// <summary>
        /// Apre la mappa della posizione attuale; se è già aperta la porta in primo piano.
        /// </summary>
        public void OpenLocation()
        {
            if (locationWindow != null)
            {
                locationWindow.Activate();
                return;
            }

            locationWindow = new LocationWindow(this);
            locationWindow.Show();
        }

        /// <summary>
        /// Chiamato da LocationWindow alla chiusura.
        /// </summary>
        public void LocationWindowClosed()
        {
            locationWindow = null;
        }
    }
}
