using System.ComponentModel;
using System.Device.Location;
using System.Windows;
using elneTo.core;
using elneTo.Views;

namespace elneTo
{
    /// <summary>
    /// Finestra principale: ospita la pagina MainView, che contiene l'intestazione, l'area delle
    /// schermate e la barra di stato.
    /// </summary>
    public partial class MainWindow : Window
    {
        private GeoCoordinateWatcher windowsLocation = new GeoCoordinateWatcher();

        public MainWindow()
        {
            InitializeComponent();

            // Tutte le schermate raggiungono la pagina attraverso App.GB.pagina (per i comandi
            // dell'intestazione) e App.GB.paginaPadre (per staccarsi dai comandi all'"Unload"):
            // entrambe devono essere impostate prima che venga caricata la prima schermata.
            MainView mainView = new MainView();
            App.GB.pagina = mainView;
            App.GB.paginaPadre = mainView;

            frameMain.Navigate(mainView);

            // Windows Location resta attiva anche con il GNSS Connector, così la Diagnostica sa
            // subito se è negata quando la si sceglie; la posizione vale solo con WindowsLocation.
            windowsLocation.StatusChanged += WindowsLocation_StatusChanged;
            windowsLocation.PositionChanged += WindowsLocation_PositionChanged;
            windowsLocation.Start();
        }

        private void WindowsLocation_StatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
        {
            App.GB.windowsLocationReady = e.Status == GeoPositionStatus.Ready;
            App.GB.windowsLocationDeny = e.Status == GeoPositionStatus.Disabled || windowsLocation.Permission == GeoPositionPermission.Denied;
            if (App.GB.gnssSource == App.GlobalData.gnssTypeSource.WindowsLocation)
                App.GB.gpsON = App.GB.windowsLocationReady;
        }

        private void WindowsLocation_PositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            if (App.GB.gnssSource != App.GlobalData.gnssTypeSource.WindowsLocation || e.Position.Location.IsUnknown)
                return;
            App.GB.gpsON = App.GB.windowsLocationReady;
            GPS.ConversioneWinLocLatLongDataOra(e.Position.Location.Latitude, e.Position.Location.Longitude, e.Position.Timestamp);
        }

        /// <summary>
        /// La chiusura segue App.GB.modoDiUscita: esciSubito chiude, esciMaChiedi chiede conferma,
        /// nonPuoiUscire impedisce la chiusura (si esce dal menu principale).
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            switch (App.GB.modoDiUscita)
            {
                case App.GlobalData.modiDiUscita.esciSubito:
                    break;

                case App.GlobalData.modiDiUscita.esciMaChiedi:
                    if (MessageBoxEx.Show("Sicuro di volere uscire dall'applicazione?", "Uscita dall'applicazione",
                                          MessageBoxButton.YesNo, MessageBoxImage.Question, TextAlignment.Center, "", "", "") != MessageBoxResult.Yes)
                    {
                        e.Cancel = true;
                    }
                    break;

                default:
                    e.Cancel = true;
                    break;
            }
        }
    }
}
