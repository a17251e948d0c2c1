/*
 * Shows, read-only, the bluefin tuna totals of the current preventive return notification, then
 * opens the send screen. On load it sums the tuna rows returned for
 * App.GB.codiceNotificaPreventiva into the six boxes of the species sub-control. The constructor
 * locks those boxes, so the totals cannot be edited. Toolbar commands arrive as strings through
 * MessageHandler, which is subscribed to the main view's controller at construction. Confirming
 * validates the shown figures again, resets the global notification variables and opens
 * path.INVIO.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.Views;
using elneTo.dataLayer.businessLayer;
using System.Data;
using elneTo.Resources;
using static elneTo.dataLayer.DL_MV2JRBTI_SPE;
using static elneTo.dataLayer.DL_MV2JPNT_SPE;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlTonnoRossoNotificaRientro.xaml
    /// </summary>
    public partial class UserControlTonnoRossoNotificaRientro: UserControl
    {
        private String quantitativoTotale = "";
        private String numeroTotali = "";
        private String quantitativoNelleReti = "";
        private String numeroNelleReti = "";
        private String numeroS6 = "";
        private String numeroS8 = "";
        /// <summary>
        /// Data-access object used by UserControl_Loaded to fetch the notification's tuna species
        /// rows.
        /// </summary>
        DL_MV2JPSPE specie = new DL_MV2JPSPE();
      


        public UserControlTonnoRossoNotificaRientro()
        {
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Tonno Rosso Notifica Preventiva di Rientro", "", "");
            // The values come from summed totals, so all six boxes are locked and their contents
            // are only set in code.
            userControlSpecieTonnoRosso.wt.IsReadOnly = true;
            userControlSpecieTonnoRosso.nf.IsReadOnly = true;
            userControlSpecieTonnoRosso.nq.IsReadOnly = true;
            userControlSpecieTonnoRosso.nb.IsReadOnly = true;
            userControlSpecieTonnoRosso.sizS6.IsReadOnly = true;
            userControlSpecieTonnoRosso.sizS8.IsReadOnly = true;
            

        }

        /// <summary>
        /// Messages other than the four listed are ignored, and "Aux" does nothing. On "Unload" the
        /// handler is detached from the parent page's controller when there is one.
        /// </summary>
        public void MessageHandler(String message)
        {
            if (message == "Continua")
                Conferma();
            else if (message == "Indietro")
                Indietro();
            else if (message == "Aux")
            {
            }
            else if (message == "Unload")
            {
                if (App.GB.paginaPadre != null)
                    ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -=
                        new Action<string>(MessageHandler);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // When the query returns no table or no rows, the boxes keep whatever the XAML gives
            // them.
            DataSet ds = specie.selectSpecieNotificaSoloTonno(App.GB.codiceNotificaPreventiva);
            if (ds.Tables.Count != 0)
            {
                if (ds.Tables[0].Rows.Count != 0)
                {

                    // Weights are summed as decimal and head counts as int. For example, rows with
                    // WT 12.5 and 7 and NF 3 and 2 give a weight of 19.5 and a count of 5.
                    decimal totaleWT = 0;
                    decimal totaleNQ = 0;
                    int totaleNF = 0;
                    int totaleNB = 0;
                    int totaleS6 = 0;
                    int totaleS8 = 0;
                    foreach (DataRow valore in ds.Tables[0].Rows)
                    {
                        totaleWT = totaleWT + Utility.ConverteToDecimal(valore["WT"]);
                        totaleNQ = totaleNQ + Utility.ConverteToDecimal(valore["NQ"]);
                        totaleNF = totaleNF + Utility.ConverteToInteger(valore["NF"]);
                        totaleNB = totaleNB + Utility.ConverteToInteger(valore["NB"]);
                        totaleS6 = totaleS6 + Utility.ConverteToInteger(valore["S6"]);
                        totaleS8 = totaleS8 + Utility.ConverteToInteger(valore["S8"]);
                    }
                    // decimal.ToString keeps the scale of the sum and uses the current culture's
                    // separator, so 12.50 plus 7 is shown as 19.50.
                    userControlSpecieTonnoRosso.wt.Text = totaleWT.ToString();
                    userControlSpecieTonnoRosso.nq.Text = totaleNQ.ToString();
                    userControlSpecieTonnoRosso.nb.Text = totaleNB.ToString();
                    userControlSpecieTonnoRosso.nf.Text = totaleNF.ToString();
                    userControlSpecieTonnoRosso.sizS6.Text = totaleS6.ToString();
                    userControlSpecieTonnoRosso.sizS8.Text = totaleS8.ToString();
                }

            }

            

        }

        private void Conferma()
        {
            quantitativoTotale = userControlSpecieTonnoRosso.wt.Text;
            numeroTotali = userControlSpecieTonnoRosso.nf.Text;
            quantitativoNelleReti = userControlSpecieTonnoRosso.nq.Text;
            numeroNelleReti = userControlSpecieTonnoRosso.nb.Text;
            numeroS6 = userControlSpecieTonnoRosso.sizS6.Text;
            numeroS8 = userControlSpecieTonnoRosso.sizS8.Text;
            // The fields are read from the locked boxes first; the sub-control's check, called
            // with false, still runs on the shown totals.
            if (userControlSpecieTonnoRosso.controlloDatiOk(false))
            {
                try
                {
                    // The global notification variables are reset before the send screen is
                    // opened. An exception from either call is shown with the prefixed message,
                    // and the user stays here.
                    Utility.resetVariabiliGlobaliNotificaPreventiva();
                    ViewState.getInstance().getViewState_STATIC(path.INVIO, "GDB", "vs=", App.GB.pagina);
                }
                catch  (Exception e)
                {
                    MessageBoxEx.Show("Errore nel Tonno Rosso in notifica \n" + e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                }
            }
        }






        private void Indietro()
        {
            // Back goes to whatever screen is stored in App.GB.BackViewState.
            ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
        }
        private void btnAltreSpecie_Click(object sender, RoutedEventArgs e)
        {
            // Opens the screen for the notification's other species.
            ViewState.getInstance().getViewState_STATIC(path.ALTRASPECIENOTIFICA, "GDB", "vs=", App.GB.pagina);
        }
        
    }
}
