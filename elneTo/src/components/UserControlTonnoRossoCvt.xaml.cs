/*
 * Records the bluefin tuna catch figures for the current CVT entry of a fishing operation and then
 * moves to the next screen. The constructor subscribes MessageHandler to the main view's
 * controller, which forwards toolbar commands as strings: "Continua" saves and "Indietro" goes
 * back. Conferma copies the text of the species sub-control's boxes into the string fields and
 * lets that sub-control validate them. It then writes one row through DL_MV2JFCVT_SPE, keyed by
 * App.GB.ir, progressivoPescata and contCVT, and chooses the next screen from the gear checks on
 * the catch.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.Views;
using elneTo.Resources;
using elneTo.dataLayer.businessLayer;


namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlTonnoRossoCvt.xaml
    /// </summary>
    public partial class UserControlTonnoRossoCvt: UserControl
    {
        /// <summary>
        /// Raw text snapshots of the sub-control's boxes, taken on each Conferma; they stay strings
        /// until they are converted inside the insert call.
        /// </summary>
        private String quantitativoTotale = "";
        private String numeroTotali = "";
        private String quantitativoNelleReti = "";
        private String numeroNelleReti = "";
        private String numeroS6 = "";
        private String numeroS8 = "";

        /// <summary>
        /// The _tl pair is read from the wt_tl and nf_tl boxes, and its count is converted with
        /// Utility.ConverteToInteger instead of Convert.ToInt32.
        /// </summary>
        private String quantitativoTotale_tl = "";
        private String numeroTotali_tl = "";
        public UserControlTonnoRossoCvt()
        {
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Tonno Rosso - Pescata", "", "");


        }

        /// <summary>
        /// Any message other than the four listed is ignored, and "Aux" is accepted but does
        /// nothing. On "Unload" the handler is removed from the parent page's controller when one
        /// is set. A newly built delegate can remove it because delegates compare equal by target
        /// and method.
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
        }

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
            DL_MV2J_FAR pescate = new DL_MV2J_FAR();

            // The argument false is passed on to the sub-control's validation. When that
            // validation fails the method returns with nothing saved and no navigation.
            if (userControlSpecieTonnoRosso.controlloDatiOk(false))
            {
                try
                {
                    DL_MV2JFCVT_SPE pescate_cov_spe = new DL_MV2JFCVT_SPE();
                    // Convert.ToInt32 throws on a count that is beyond Int32 range. The catch below
                    // shows the message and the user stays on this screen with nothing navigated.
                    pescate_cov_spe.insert(App.GB.ir,
                                           App.GB.progressivoPescata,
                                           App.GB.contCVT,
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

                    // This runs only after the insert succeeds. A catch for which
                    // isPescataConAttrezzoGesGer is true and isPescataConAttrezzoGesGerCompilata
                    // is false goes to the GesGer tuna list; every other catch returns to the
                    // CVT/CVO list.
                    if (pescate.isPescataConAttrezzoGesGer(App.GB.progressivoPescata) && !pescate.isPescataConAttrezzoGesGerCompilata(App.GB.progressivoPescata))
                    {
                        ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATEGESGERTONNOROSSO, "GDB", "vs=", App.GB.pagina);
                    }
                    else
                    {
                        ViewState.getInstance().getViewState_STATIC(path.LISTACVTCVO, "GDB", "vs=", App.GB.pagina);
                    }
                }
                catch (Exception x)
                {
                    // Exceptions from the conversions, the insert or the gear checks all land
                    // here, so the user sees the message and stays on this screen.
                    MessageBoxEx.Show(x.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                }

            }

        }

        private void Indietro()
        {
            // Back always leads to the CVT info edit screen and does not save the values typed
            // here.
            ViewState.getInstance().getViewState_STATIC(path.MODIFICAINFOCVT, "GDB", "vs=", App.GB.pagina);
        }








    }
}
