/*
 * Shows a bluefin tuna catch summary in read-only form by filling the labels of the embedded
 * userControlRiepilogoSpecieTonnoRosso from the record selected by App.GB.codicePescata. The
 * constructor records the current view state as the back target, subscribes MessageHandler to the
 * main page's messages and sets the title. "Indietro" returns to the CONSPESCATA view, and
 * btnAltreSpecie_Click moves to the CONSLISTAALTRASPECIE view. Loading also sets
 * App.GB.consultazioneTonnoRosso to "1".
 */
using System;
using System.Windows;
using System.Windows.Controls;

using elneTo.Resources;
using elneTo.Views;
using elneTo.core;
using elneTo.businessLayer;
using elneTo.dataLayer;
using System.Data;

namespace elneTo.components
{
    /// <summary>
    /// Interaction logic for UserControlConsRiepilogoPescataTonnoRosso.xaml
    /// </summary>
    public partial class UserControlConsRiepilogoPescataTonnoRosso : UserControl
    {
        public UserControlConsRiepilogoPescataTonnoRosso()
        {
            InitializeComponent();
            App.GB.BackViewState = App.GB.ViewState;
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            core.Webpart.SetupPagina(true, false, false, false,
                    false, false,
                    "", "Pescata Tonno Rosso", "", "");
        }

        /// <summary>
        /// Dispatches main-page messages: "Indietro" navigates back, "Unload" detaches from
        /// paginaPadre when it is not null, and every other message does nothing.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
            }
            else
            if (message == "Indietro")
            {
                Indietro();
            }
            else
            if (message == "Aux")
            {
                return;
            }
            else
            if (message == "Unload")
            {
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                return;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DataSet dsPescataTR = new DL_MV2JFJCI_SPE().select(App.GB.codicePescata);
            // This flag is set before the result is checked, so it is "1" even when no row is
            // found.
            App.GB.consultazioneTonnoRosso = "1";
            if (dsPescataTR.Tables.Count != 0)
            {
                if (dsPescataTR.Tables[0].Rows.Count != 0)
                {
                    // WT, NQ and WT_TL go through ConverteDaObjectToStringaDecimal, while NF, NB,
                    // S6, S8 and NF_TL are shown as the raw column text. Only the first row is
                    // read.
                    userControlRiepilogoSpecieTonnoRosso.wt.Content = Utility.ConverteDaObjectToStringaDecimal(dsPescataTR.Tables[0].Rows[0]["WT"].ToString());
                    userControlRiepilogoSpecieTonnoRosso.nf.Content = dsPescataTR.Tables[0].Rows[0]["NF"].ToString();
                    userControlRiepilogoSpecieTonnoRosso.nq.Content = Utility.ConverteDaObjectToStringaDecimal(dsPescataTR.Tables[0].Rows[0]["NQ"].ToString());
                    userControlRiepilogoSpecieTonnoRosso.nb.Content = dsPescataTR.Tables[0].Rows[0]["NB"].ToString();
                    userControlRiepilogoSpecieTonnoRosso.sizS6.Content = dsPescataTR.Tables[0].Rows[0]["S6"].ToString();
                    userControlRiepilogoSpecieTonnoRosso.sizS8.Content = dsPescataTR.Tables[0].Rows[0]["S8"].ToString();
                    userControlRiepilogoSpecieTonnoRosso.wt_TL.Content = Utility.ConverteDaObjectToStringaDecimal(dsPescataTR.Tables[0].Rows[0]["WT_TL"].ToString());
                    userControlRiepilogoSpecieTonnoRosso.nf_TL.Content = dsPescataTR.Tables[0].Rows[0]["NF_TL"].ToString();
                }
                // This visibility switch sits outside the row check, so it runs whenever a table
                // is returned, even one with zero rows. The four _TL elements are visible only
                // when attrezzoConTrapline is "S" and codiceAttrezzo is exactly "LLD"; "S" with
                // any other gear code collapses them.
                if (App.GB.attrezzoConTrapline == "S" && App.GB.codiceAttrezzo == "LLD")
                {
                    userControlRiepilogoSpecieTonnoRosso.labelQuantEsemplari_TL.Visibility = Visibility.Visible;
                    userControlRiepilogoSpecieTonnoRosso.labelNumEsemplari_TL.Visibility = Visibility.Visible;
                    userControlRiepilogoSpecieTonnoRosso.wt_TL.Visibility = Visibility.Visible;
                    userControlRiepilogoSpecieTonnoRosso.nf_TL.Visibility = Visibility.Visible;
                }
                else
                {
                    userControlRiepilogoSpecieTonnoRosso.labelQuantEsemplari_TL.Visibility = Visibility.Collapsed;
                    userControlRiepilogoSpecieTonnoRosso.labelNumEsemplari_TL.Visibility = Visibility.Collapsed;
                    userControlRiepilogoSpecieTonnoRosso.wt_TL.Visibility = Visibility.Collapsed;
                    userControlRiepilogoSpecieTonnoRosso.nf_TL.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void Indietro()
        {
            ViewState viewstate = core.ViewState.getInstance();
            viewstate.getViewState_STATIC(path.CONSPESCATA, "GDB", "vs=", App.GB.pagina);
        }

        private void btnAltreSpecie_Click(object sender, RoutedEventArgs e)
        {
            // Navigates without clearing any App.GB codes, so codicePescata stays set for the next
            // view.
            ViewState viewstate = core.ViewState.getInstance();
            viewstate.getViewState_STATIC(path.CONSLISTAALTRASPECIE, "GDB", "vs=", App.GB.pagina);
        }
    }
}
