/*
 * Shows the notification species page. Continua and Indietro both navigate to the notification
 * species list, and button1 opens the species search view. Like the species form, it subscribes to
 * the main view's commands when built and unsubscribes on "Unload".
 */
using System;
using System.Windows;
using System.Windows.Controls;
using elneTo.core;
using elneTo.dataLayer.businessLayer;
using elneTo.Views;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using elneTo.dataLayer;


using elneTo.Resources;
using elneTo.businessLayer;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlSpecieNotifica.xaml
    /// </summary>
    public partial class UserControlSpecieNotifica : UserControl
    {
        public UserControlSpecieNotifica()
        {
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);

            Webpart.SetupPagina(true, true, false, true, false, false, "", "Dichiarazione di Notifica", "AGGIUNGI SPECIE", "");
            // The current view state is saved in BackViewState, the same field the species form
            // uses for its return navigation.
            App.GB.BackViewState = App.GB.ViewState;
        }

        #region gestione navigazione
        public void MessageHandler(string message)
        {
            if (message == "Continua") { Conferma(); }
            else if (message == "Indietro") { Indietro(); }
            else if (message == "Aux") { return; }
            else if (message == "Unload") { if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler); }
        }
        #endregion

        #region Events
        private void Indietro()
        {
            elneTo.core.ViewState.getInstance().getViewState_STATIC(path.LISTASPECIENOTIFICA, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Confirming changes nothing here and goes to the same list as Indietro.
        /// </summary>
        private void Conferma()
        {
            elneTo.core.ViewState.getInstance().getViewState_STATIC(path.LISTASPECIENOTIFICA, "GDB", "vs=", App.GB.pagina);
        }
        #endregion

        /// <summary>
        /// Opens the species search view directly, without any of the name checks that the species
        /// form applies.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.SPECIE, "GDB", "vs=", App.GB.pagina);

        }


    }
}
