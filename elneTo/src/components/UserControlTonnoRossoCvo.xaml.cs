/*
 * Records the bluefin tuna catch of one CVO operation. The figures are read from the nested
 * userControlSpecieTonnoRosso and validated by that control's own controlloDatiOk. On the main
 * view's "Continua" message, the values are inserted as species "BFT" with "EST" through
 * DL_MV2JFCVO_SPE, keyed by App.GB.ir, progressivoPescata and contCVO. The next view depends on
 * the catch's gear checks from DL_MV2J_FAR. "Indietro" returns to the CVO info view, and "Unload"
 * detaches the handler that the constructor subscribed.
 */
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using elneTo.Views;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlTonnoRossoCvo.xaml
    /// </summary>
    public partial class UserControlTonnoRossoCvo : UserControl
    {
        /// <summary>
        /// Raw text copied from the nested control at the start of Conferma; it is converted to
        /// numbers only when inserting.
        /// </summary>
        string quantitativoTotale = "";
        string numeroTotali = "";
        string quantitativoNelleReti = "";
        string numeroNelleReti = "";
        string numeroS6 = "";
        string numeroS8 = "";

        /// <summary>
        /// Trap-line weight and count; unlike the other figures, the count is converted with
        /// Utility.ConverteToInteger.
        /// </summary>
        string quantitativoTotale_tl = "";
        string numeroTotali_tl = "";
        public UserControlTonnoRossoCvo()
        {
            InitializeComponent();

            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);

            Webpart.SetupPagina(true, false, false, true, false, false, "", "Tonno Rosso - Pescata", "", "");
        }

        /// <summary>
        /// Routes "Continua" to Conferma and "Indietro" to Indietro, ignores "Aux", and
        /// unsubscribes on "Unload".
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
                Conferma();
                return;
            }
            else if (message == "Indietro")
            {
                Indietro();
                return;
            }
            else if (message == "Aux") { }
            else if (message == "Unload")
            {
                if (App.GB.paginaPadre != null)
                    ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Copies the nested fields first, then saves only if the nested validation passes
        /// silently. Any exception from a number conversion or from the insert is shown in a
        /// message box, and the view does not change.
        /// </summary>
        private void Conferma()
        {
            quantitativoTotale = userControlSpecieTonnoRosso.wt.Text;
            numeroTotali = userControlSpecieTonnoRosso.nf.Text;
            quantitativoNelleReti = userControlSpecieTonnoRosso.nq.Text;
            numeroNelleReti = userControlSpecieTonnoRosso.nb.Text;
            numeroS6 = userControlSpecieTonnoRosso.sizS6.Text;
            numeroS8 = userControlSpecieTonnoRosso.sizS8.Text;

            quantitativoTotale_tl = userControlSpecieTonnoRosso.wt_tl.Text;
            numeroTotali_tl = userControlSpecieTonnoRosso.nf_tl.Text;

            DL_MV2J_FAR dLFar = new DL_MV2J_FAR();
            if (userControlSpecieTonnoRosso.controlloDatiOk(false))
            {
                try
                {
                    DL_MV2JFCVO_SPE far = new DL_MV2JFCVO_SPE();
                    far.insert(
                        App.GB.ir,
                        App.GB.progressivoPescata,
                        App.GB.contCVO,
                        "BFT",
                        Utility.ConverteToDecimal(quantitativoTotale),
                        Convert.ToInt32(numeroTotali),
                        Utility.ConverteToDecimal(quantitativoNelleReti),
                        Convert.ToInt32(numeroNelleReti),
                        "EST",
                        Convert.ToInt32(numeroS6),
                        Convert.ToInt32(numeroS8),
                        Utility.ConverteToDecimal(quantitativoTotale_tl),
                        Utility.ConverteToInteger(numeroTotali_tl)
                        );

                    // A catch whose gear passes isPescataConAttrezzoGesGer but is not yet
                    // completed goes to the GES/GER catch list; every other catch returns to the
                    // CVT/CVO list.
                    if (dLFar.isPescataConAttrezzoGesGer(App.GB.progressivoPescata) && !dLFar.isPescataConAttrezzoGesGerCompilata(App.GB.progressivoPescata))
                    {
                        ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATEGESGERTONNOROSSO, "GDB", "vs=", App.GB.pagina);
                    }
                    else
                    {
                        ViewState.getInstance().getViewState_STATIC(path.LISTACVTCVO, "GDB", "vs=", App.GB.pagina);
                    }

                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

                
            }




        }

        /// <summary>
        /// Returns to the CVO info edit view without saving.
        /// </summary>
        private void Indietro()
        {
            ViewState.getInstance().getViewState_STATIC(path.MODIFICAINFOCVO, "GDB", "vs=", App.GB.pagina);
        }
    }
}
