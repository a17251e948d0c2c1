/*
 * Shows a read-only summary of the Tonno Rosso catch for App.GB.progressivoPescata. On load it
 * copies the first row from DL_MV2JFJCI_SPE into the summary control's labels. The TL fields are
 * shown only when attrezzoConTrapline is "S" and the gear is "LLD". Main-view messages reach
 * MessageHandler, subscribed in the constructor and detached on "Unload". Continue opens the
 * sensitive species list and the extra-species button opens the Tonno Rosso species list. Back
 * picks one of two views depending on isPescataConAttrezzoPalangaro.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.Resources;
using elneTo.dataLayer;
using System.Data;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlTonnoRossoRiepilogoPescata.xaml
    /// </summary>
    public partial class UserControlTonnoRossoRiepilogoPescata : UserControl
    {
        public UserControlTonnoRossoRiepilogoPescata()
        {
            InitializeComponent();

            ((elneTo.Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            // Correction mode changes only SetupPagina's first flag. The continue button is then
            // enabled unconditionally, since this page has nothing to validate.
            if (App.GB.correzione)
                Webpart.SetupPagina(false, false, false, true, false, false, "", "Tonno Rosso - Riepilogo Pescata", "", "");
            else
                Webpart.SetupPagina(true, false, false, true, false, false, "", "Tonno Rosso - Riepilogo Pescata", "", "");
            ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
        }

        /// <summary>
        /// Routes "Continua" to Conferma and "Indietro" to Indietro, ignores "Aux" and unknown
        /// messages, and detaches from paginaPadre on "Unload".
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
                Conferma();
            }
            else if (message == "Indietro")
            {
                Indietro();
            }
            else if (message == "Aux")
                return;
            else if (message == "Unload")
            {
                if (App.GB.paginaPadre != null)
                    ((elneTo.Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DL_MV2JFJCI_SPE fjci = new DL_MV2JFJCI_SPE();
            DataSet ds = fjci.select(App.GB.progressivoPescata);

            // With no table or no rows, the labels keep their XAML defaults.
            if (ds.Tables.Count != 0)
            {
                if (ds.Tables[0].Rows.Count != 0)
                {
                    // WT, NQ and WT_TL go through ConverteDaObjectToStringaDecimal, while the
                    // count columns use plain ToString.
                    userControlRiepilogoSpecieTonnoRosso.wt.Content = businessLayer.Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[0]["WT"]);
                    userControlRiepilogoSpecieTonnoRosso.nf.Content = ds.Tables[0].Rows[0]["NF"].ToString();
                    userControlRiepilogoSpecieTonnoRosso.nq.Content = businessLayer.Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[0]["NQ"]);
                    userControlRiepilogoSpecieTonnoRosso.nb.Content = ds.Tables[0].Rows[0]["NB"].ToString();
                    userControlRiepilogoSpecieTonnoRosso.sizS6.Content = ds.Tables[0].Rows[0]["S6"].ToString();
                    userControlRiepilogoSpecieTonnoRosso.sizS8.Content = ds.Tables[0].Rows[0]["S8"].ToString();
                    userControlRiepilogoSpecieTonnoRosso.wt_TL.Content = businessLayer.Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[0]["WT_TL"]);
                    userControlRiepilogoSpecieTonnoRosso.nf_TL.Content = ds.Tables[0].Rows[0]["NF_TL"].ToString();
                }
            }

            // Hidden keeps the TL fields' layout space, while Collapsed would remove it.
            if (App.GB.attrezzoConTrapline == "S" && App.GB.codiceAttrezzo == "LLD")
            {
                userControlRiepilogoSpecieTonnoRosso.labelQuantEsemplari_TL.Visibility = Visibility.Visible;
                userControlRiepilogoSpecieTonnoRosso.labelNumEsemplari_TL.Visibility = Visibility.Visible;

                userControlRiepilogoSpecieTonnoRosso.wt_TL.Visibility = Visibility.Visible;
                userControlRiepilogoSpecieTonnoRosso.nf_TL.Visibility = Visibility.Visible;
            }
            else
            {
                userControlRiepilogoSpecieTonnoRosso.labelQuantEsemplari_TL.Visibility = Visibility.Hidden;
                userControlRiepilogoSpecieTonnoRosso.labelNumEsemplari_TL.Visibility = Visibility.Hidden;

                userControlRiepilogoSpecieTonnoRosso.wt_TL.Visibility = Visibility.Hidden;
                userControlRiepilogoSpecieTonnoRosso.nf_TL.Visibility = Visibility.Hidden;
            }
        }

        void Conferma()
        {
            ViewState.getInstance().getViewState_STATIC(path.LISTASPECIESENSIBILI, "GDB", "vs=", App.GB.pagina);
        }

        void Indietro()
        {
            DL_MV2J_FAR far = new DL_MV2J_FAR();

            // The pescata's gear decides the back target: a true result returns to the CVT edit
            // view, otherwise to the CVT/CVO list.
            if (far.isPescataConAttrezzoPalangaro(App.GB.progressivoPescata))
            {
                ViewState.getInstance().getViewState_STATIC(path.MODIFICATONNOROSSOCVT, "GDB", "vs=", App.GB.pagina);
            }
            else
            {
                ViewState.getInstance().getViewState_STATIC(path.LISTACVTCVO, "GDB", "vs=", App.GB.pagina);
            }
        }

        private void btnAltraSpecie_Click(object sender, RoutedEventArgs e)
        {
            ViewState.getInstance().getViewState_STATIC(path.LISTASPECIEPESCATONNOROSSO, "GDB", "vs=", App.GB.pagina);
        }
    }
}
