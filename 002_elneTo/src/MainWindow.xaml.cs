using System.ComponentModel;
using System.Windows;
using elneTo.Views;

namespace elneTo
{
    /// <summary>
    /// Finestra principale: ospita la pagina MainView, che contiene l'intestazione, l'area delle
    /// schermate e la barra di stato.
    /// </summary>
    public partial class MainWindow : Window
    {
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
