/*
 * Menu page for the consultations. Each of the three buttons navigates, through the shared
 * ViewState singleton and the current page, to the declarations, total-catch or
 * species-with-position export screen, and Indietro goes back to operations. MessageHandler is
 * attached to the main page's message event in the constructor. It ignores Continua and Aux and
 * detaches from the parent page on Unload.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using elneTo.core;
using elneTo.Resources;
using elneTo.Views;

namespace elneTo.components
{
    /// <summary>
    /// Menù delle consultazioni: dichiarazioni inviate, totale pescato, esportazione delle specie
    /// con le posizioni di pesca.
    /// </summary>
    public partial class UserControlConsultazioni : UserControl
    {
        public UserControlConsultazioni()
        {
            InitializeComponent();
            // Saves the current view state as the back target before this menu takes over.
            App.GB.BackViewState = App.GB.ViewState;
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            Webpart.SetupPagina(true, false, false, false, false, false, "", "Consultazione", "", "");
        }

        public void MessageHandler(string message)
        {
            // The menu has no forward action, so Continua does nothing.
            if (message == "Continua") return;
            else if (message == "Indietro") Indietro();
            else if (message == "Aux") return;
            else if (message == "Unload")
            {
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        private void btnDichiarazioni_Click(object sender, RoutedEventArgs e)
        {
            ViewState.getInstance().getViewState_STATIC(path.CONSULTAZIONE, "GDB", "vs=", App.GB.pagina);
        }

        private void btnTotalePescato_Click(object sender, RoutedEventArgs e)
        {
            ViewState.getInstance().getViewState_STATIC(path.CONSULTAZIONETOTALEPESCATO, "GDB", "vs=", App.GB.pagina);
        }

        private void btnEsporta_Click(object sender, RoutedEventArgs e)
        {
            ViewState.getInstance().getViewState_STATIC(path.CONSULTAZIONEESPORTASPECIEPOSIZIONE, "GDB", "vs=", App.GB.pagina);
        }

        private void Indietro()
        {
            ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
        }
    }
}
