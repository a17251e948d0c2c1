/*
 * Bluefin tuna transshipment page. The constructor subscribes to the main view's messages. On
 * "Continua" it reads the six species fields, validates them through the embedded species control
 * and, when they are valid, moves to the tuna declarations view. "Indietro" goes back to
 * App.GB.BackViewState.
 */
using System;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.Resources;
using elneTo.Views;
using log4net;
using System.Windows;
using System.Windows.Controls;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlTonnoRossoTrasbordo.xaml
    /// </summary>
    public partial class UserControlTonnoRossoTrasbordo : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// Copies of the species text boxes, refreshed each time Conferma runs.
        /// </summary>
        string quantitativoTotale = "";
        string numeroTotali = "";
        string quantitativoNelleReti = "";
        string numeroNelleReti = "";
        string numeroS6 = "";
        string numeroS8 = "";

        DL_MV2JTSPE specie = new DL_MV2JTSPE();

        public UserControlTonnoRossoTrasbordo()

        {
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            // Imposta Pagina
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Tonno Rosso | Trasbordo", "", "");

        }

        /// <summary>
        /// Routes the main view's messages; "Aux" and unknown messages do nothing.
        /// </summary>
        public void MessageHandler(String message)
        {
            switch (message)
            {
                case "Continua":
                    Conferma();
                    break;
                case "Indietro":
                    Indietro();
                    break;
                case "Aux":
                    break;
                case "Unload":
                    // On unload, detaches from App.GB.paginaPadre's controller when that page is
                    // set.
                    if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
                    break;
            }
        }

        /// <summary>
        /// This control puts no values into the species fields when it loads.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Conferma()
        {
            quantitativoTotale = userControlSpecieTonnoRosso.wt.Text;
            numeroTotali = userControlSpecieTonnoRosso.nf.Text;
            quantitativoNelleReti = userControlSpecieTonnoRosso.nq.Text;
            numeroNelleReti = userControlSpecieTonnoRosso.nb.Text;
            numeroS6 = userControlSpecieTonnoRosso.sizS6.Text;
            numeroS8 = userControlSpecieTonnoRosso.sizS8.Text;

            // Navigation happens only when the species control accepts the data; an exception
            // thrown while switching view is caught and discarded.
            if (userControlSpecieTonnoRosso.controlloDatiOk(false))
            {
                try
                {
                    elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
                }
                catch (Exception)
                {
                }
            }
        }


        private void Indietro()
        {
            elneTo.core.ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
        }
    }

}
