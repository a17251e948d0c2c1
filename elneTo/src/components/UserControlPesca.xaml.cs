/*
 * Shows the stored header of a fishing operation, found by App.GB.progressivoPescata, and hands
 * that number on to the gear list. Nothing is edited or saved here.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.Resources;
using elneTo.Views;

namespace elneTo.components
{
    /// <summary>
    /// Testata dell'Operazione di Pesca App.GB.progressivoPescata, già registrata: mostra data e
    /// posizione e passa agli attrezzi usati (LISTAATTREZZIPESCA, che legge App.GB.codicePescata).
    /// </summary>
    public partial class UserControlPesca : UserControl
    {
        public UserControlPesca()
        {
            InitializeComponent();
            App.GB.BackViewState = App.GB.ViewState;
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            // Unlike the other header pages, these setup flags do not depend on correction mode.
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Operazione di Pesca", "ATTREZZI", "");
        }

        public void MessageHandler(string message)
        {
            // Continua moves on and Indietro goes back; Aux and unknown messages do nothing, and
            // Unload detaches this handler from the parent page's controller.
            if (message == "Continua") Conferma();
            else if (message == "Indietro") Indietro();
            else if (message == "Aux") return;
            else if (message == "Unload")
            {
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DataSet ds = Utility.dettaglioDichiarazione(App.GB.progressivoPescata, App.GB.tabellaPesca);
            // If no row is found, the labels keep their designer content; each value is shown as
            // its plain database text.
            if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
            {
                DataRow row = ds.Tables[0].Rows[0];
                lblData.Content = row["DA_TI"].ToString();
                lblLatitudine.Content = row["LT"].ToString();
                lblLongitudine.Content = row["LG"].ToString();
                lblZonaFao.Content = row["ZONA_FAO"].ToString();
            }
        }

        private void Conferma()
        {
            // The gear list reads codicePescata, so it must be set before navigating.
            App.GB.codicePescata = App.GB.progressivoPescata;
            ViewState.getInstance().getViewState_STATIC(path.LISTAATTREZZIPESCA, "GDB", "vs=", App.GB.pagina);
        }

        private void Indietro()
        {
            // Goes back to the operations list when correcting, otherwise to the fishing list of
            // the Tonno Rosso or ordinary flow.
            if (App.GB.correzione)
                ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
            else if (App.GB.tonnoRosso.Equals("1"))
                ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATETONNOROSSO, "GDB", "vs=", App.GB.pagina);
            else
                ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATE, "GDB", "vs=", App.GB.pagina);
        }
    }
}
