/*
 * Manages two vessel lists, CVT and CVO, for the bluefin tuna fishing operation identified by
 * App.GB.ir and App.GB.progressivoPescata. Each list is loaded from the data layer when shown and
 * reloaded after every delete, and each load records whether its list has rows. loadListaCVO first
 * disables the MainView Continua command, and AbilitaConferma enables it again only when both
 * lists have rows. The add and edit buttons pass their target to other views through
 * App.GB.modoModifica, contCVT and contCVO. The controller's "Continua" and "Indietro" messages
 * run Conferma and Indietro.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using elneTo.Resources;
using elneTo.core;
using System.Data;
using elneTo.dataLayer;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlListaCvtCvo.xaml
    /// </summary>
    public partial class UserControlListaCvtCvo : UserControl
    {
        DL_MV2J_FAR far;
        /// <summary>
        /// True when the last loadListaCVT found at least one CVT row. Each load resets it to false
        /// first, so a failed load counts as an empty list.
        /// </summary>
        bool cvt_list_full = false;
        /// <summary>
        /// Same rule for loadListaCVO and the CVO list; AbilitaConferma needs both flags true.
        /// </summary>
        bool cvo_list_full = false;

        /// <summary>
        /// Clears the CVT and CVO keys so no edit target carries over from an earlier visit. Also
        /// copies the current App.GB.ViewState into BackViewState before any navigation from here
        /// changes it.
        /// </summary>
        public UserControlListaCvtCvo()
        {
            InitializeComponent();
            (App.GB.pagina as elneTo.Views.MainView).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Operazione Pesca Tonno Rosso", "", "");
            App.GB.contCVO = "";
            App.GB.contCVT = "";
            App.GB.BackViewState = App.GB.ViewState;

            far = new DL_MV2J_FAR();
        }

        /// <summary>
        /// "Continua" runs Conferma and "Indietro" runs Indietro. "Unload" detaches this handler
        /// through App.GB.paginaPadre when that is set. "Aux" and any other string are ignored.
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
            {

                return;
            }
            else if (message == "Unload")
            {
                if (App.GB.paginaPadre != null)
                    (App.GB.paginaPadre as elneTo.Views.MainView).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
            }
        }

        /// <summary>
        /// Deletes the selected CVT row by its CONT_CVT under the current catch, then reloads both
        /// lists, since loadListaCVO also resets Continua. Whatever the outcome, both CVT action
        /// buttons are disabled until the list next gains or loses focus. AbilitaConferma then
        /// enables Continua only if both lists still have rows.
        /// </summary>
        private void buttonEliminaCVT_Click(object sender, RoutedEventArgs e)
        {
            DataRowView item = (DataRowView)listaCVT.SelectedItem;
            DL_MV2JFCVT fcvt = new DL_MV2JFCVT();
            if (item == null)
            {
                MessageBoxEx.Show("Selezionare un elemento.", 
                    "Dichiarazione di Operazione Pesca Tonno Rosso", 
                    MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center, "", "", "");
            }
            else
            {
                // The guard is computed from App.GB.ir and progressivoPescata only, not from the
                // selected row, so while it returns true no CVT row can be deleted from this
                // screen.
                if ( fcvt.isNaveCatturaTrasferimento( App.GB.ir, App.GB.progressivoPescata)  )
                {
                    MessageBoxEx.Show("Impossibile eliminare le informazioni della barca che compila.",
                    "Dichiarazione di Operazione Pesca Tonno Rosso",
                    MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center, "", "", "");
                }
                else
                {
                    string cont = item["CONT_CVT"].ToString();
                    fcvt.delete(App.GB.progressivoPescata, cont);
                    loadListaCVT();
                    loadListaCVO();
                }
            }
            buttonEliminaCVT.IsEnabled = false;
            buttonAggiornaCVT.IsEnabled = false;

            AbilitaConferma();
        }

        /// <summary>
        /// Only one CVT row is allowed, so adding is refused when esisteCvt reports one for this
        /// vessel and catch. Any exception from the check or from the navigation is shown with a
        /// generic message and goes no further.
        /// </summary>
        private void buttonAggiungiCVT_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DL_MV2JFCVT vCvt = new DL_MV2JFCVT();
                if (vCvt.esisteCvt(App.GB.ir, App.GB.progressivoPescata))
                {
                    MessageBoxEx.Show("Impossibile aggiungere più di una nave destinata al trasferimento del pesce", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                }
                else
                {
                    // modoModifica is set false here because the edit handlers set it true before
                    // opening the same INFOCVT view.
                    App.GB.modoModifica = false;
                    ViewState.getInstance().getViewState_STATIC(path.INFOCVT, "GDB", "vs=", App.GB.pagina);
                }
                }
            catch (Exception)
            {
                    MessageBoxEx.Show("Errore durante il recupero dell'imbracazione che trasferisce il pesce", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            
        }

        /// <summary>
        /// Same flow as the CVT delete, keyed by CONT_CVO and guarded by verificaCVOesistente for
        /// the current vessel and catch; when the guard is true, nothing is deleted.
        /// </summary>
        private void buttonEliminaCVO_Click(object sender, RoutedEventArgs e)
        {
            DataRowView item = (DataRowView)listaCVO.SelectedItem;
            DL_MV2JFCVO fcvo = new DL_MV2JFCVO();
            if (item == null)
            {
                MessageBoxEx.Show("Selezionare un elemento.",
                    "Dichiarazione di Operazione Pesca Tonno Rosso",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk, TextAlignment.Center, "", "", "");
            }
            else
            {
                if ( fcvo.verificaCVOesistente(App.GB.ir, App.GB.progressivoPescata))
                {
                    MessageBoxEx.Show("Impossibile eliminare le informazioni della barca che compila.",
                    "Dichiarazione di Operazione Pesca Tonno Rosso",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk, TextAlignment.Center, "", "", "");
                }
                else
                {
                    string cont = item["CONT_CVO"].ToString();
                    fcvo.delete(App.GB.progressivoPescata, cont);
                    loadListaCVT();
                    loadListaCVO();
                }
            }
            buttonEliminaCVO.IsEnabled = false;
            buttonModificaCVO.IsEnabled = false;

            AbilitaConferma();
        }
        
        /// <summary>
        /// Opens INFOCVO with modoModifica false. Unlike the CVT add, no limit on the number of CVO
        /// rows is checked.
        /// </summary>
        private void buttonAggiungiCVO_Click(object sender, RoutedEventArgs e)
        {
            App.GB.modoModifica = false;
            ViewState.getInstance().getViewState_STATIC(path.INFOCVO, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Each list loads on its own Loaded event, and AbilitaConferma runs after each load.
        /// Continua therefore turns on only once both lists have loaded with rows.
        /// </summary>
        private void listaCVT_Loaded(object sender, RoutedEventArgs e)
        {
            loadListaCVT();
            AbilitaConferma();
        }

        private void listaCVO_Loaded(object sender, RoutedEventArgs e)
        {
            loadListaCVO();
            AbilitaConferma();
        }

        /// <summary>
        /// Only ever enables Continua. Disabling happens at the end of loadListaCVO, so that load
        /// must run before this call for the command to reflect both lists.
        /// </summary>
        private void AbilitaConferma()
        {
            if (cvt_list_full && cvo_list_full)
            {
                (App.GB.pagina as elneTo.Views.MainView).cmdContinua.IsEnabled = true;
            }
        }

        /// <summary>
        /// Rebinds listaCVT to selectByProgr for the current vessel and catch, and sets
        /// cvt_list_full when the first table has rows. A result with no tables shows an error and
        /// leaves the old DataContext in place. An exception shows its message, and the flag also
        /// stays false.
        /// </summary>
        private void loadListaCVT()
        {
            cvt_list_full = false;
            DL_MV2JFCVT fcvt = new DL_MV2JFCVT();

            try
            {
                System.Data.DataSet dS = fcvt.selectByProgr(App.GB.ir, App.GB.progressivoPescata);
                if (dS.Tables.Count != 0)
                {
                    listaCVT.DataContext = dS;
                    if (dS.Tables[0].Rows.Count != 0)
                    {
                        cvt_list_full = true;
                    }
                }
                else
                {
                    MessageBoxEx.Show("Errore durante il recupero della nave che trasporta il pesce.", 
                        "Dichiarazione di Operazione Pesca Tonno Rosso",
                        MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center, "", "", "");
                }
            }
            catch (Exception e)
            {
                MessageBoxEx.Show("Errore durante il recupero della nave che trasporta il pesce. \n\nErr.:" + e.Message, 
                    "Dichiarazione di Operazione Pesca Tonno Rosso",
                    MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center, "", "", "");

            }
        }

        /// <summary>
        /// Works like loadListaCVT for the CVO list. After the try/catch, however, it always
        /// disables Continua, even after an error, and every caller follows it with
        /// AbilitaConferma.
        /// </summary>
        private void loadListaCVO()
        {
            cvo_list_full = false;
            DL_MV2JFCVO fCvo = new DL_MV2JFCVO();
            
            
            try
            {
                System.Data.DataSet dS = fCvo.selectByProgr(App.GB.ir, App.GB.progressivoPescata);
                if (dS.Tables.Count != 0)
                {
                    listaCVO.DataContext = dS;
                    if (dS.Tables[0].Rows.Count != 0)
                    {
                        cvo_list_full = true;
                    }
                }
                else
                {
                    MessageBoxEx.Show("Errore durante il recupero della nave che trasporta il pesce.", 
                        "Dichiarazione di Operazione Pesca Tonno Rosso",
                        MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center, "", "", "");
                }
            }
            catch (Exception e)
            {
                MessageBoxEx.Show("Errore durante il recupero della nave che trasporta il pesce. \n\n(" + e.Message + ")", 
                    "Dichiarazione di Operazione Pesca Tonno Rosso",
                    MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center, "", "", "");
            }
            (App.GB.pagina as elneTo.Views.MainView).cmdContinua.IsEnabled = false;
        }

        /// <summary>
        /// Both branches store the selected CONT_CVT and set modoModifica.
        /// isNaveCatturaTrasferimento only decides the target: MODIFICATONNOROSSOCVT when it
        /// returns true, INFOCVT otherwise.
        /// </summary>
        private void buttonModificaCVT_Click(object sender, RoutedEventArgs e)
        {
            DataRowView item = (DataRowView)listaCVT.SelectedItem;
            DL_MV2JFCVT fcvt = new DL_MV2JFCVT();
            if (item == null)
            {
                MessageBoxEx.Show("Selezionare un elemento.",
                    "Dichiarazione di Operazione Pesca Tonno Rosso",
                    MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center, "", "", "");
            }
            else
            {
                if( fcvt.isNaveCatturaTrasferimento(App.GB.ir, App.GB.progressivoPescata))
                {
                    App.GB.contCVT = item["CONT_CVT"].ToString();
                    App.GB.modoModifica = true;

                    ViewState.getInstance().getViewState_STATIC(path.MODIFICATONNOROSSOCVT, "GDB", "vs=", App.GB.pagina);
                }
                else
                {
                    App.GB.contCVT = item["CONT_CVT"].ToString();
                    App.GB.modoModifica = true;
                    ViewState.getInstance().getViewState_STATIC(path.INFOCVT, "GDB", "vs=", App.GB.pagina);
                }
            }
            
        }

        /// <summary>
        /// Mirrors the CVT edit for the CVO list. When verificaCVOesistente is true it opens
        /// MODIFICATONNOROSSOCVO, otherwise INFOCVO, and both branches set contCVO from the
        /// selected row.
        /// </summary>
        private void buttonModificaCVO_Click(object sender, RoutedEventArgs e)
        {
            DataRowView item = (DataRowView)listaCVO.SelectedItem;
            DL_MV2JFCVO fcvt = new DL_MV2JFCVO();
            if (item == null)
            {
                MessageBoxEx.Show("Selezionare un elemento.",
                    "Dichiarazione di Operazione Pesca Tonno Rosso",
                    MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center, "", "", "");
            }
            else
            {
                if (fcvt.verificaCVOesistente(App.GB.ir, App.GB.progressivoPescata))
                {
                    App.GB.contCVO = item["CONT_CVO"].ToString();
                    App.GB.modoModifica = true;

                    ViewState.getInstance().getViewState_STATIC(path.MODIFICATONNOROSSOCVO, "GDB", "vs=", App.GB.pagina);
                }
                else
                {
                    App.GB.contCVO = item["CONT_CVO"].ToString();
                    App.GB.modoModifica = true;
                    ViewState.getInstance().getViewState_STATIC(path.INFOCVO, "GDB", "vs=", App.GB.pagina);
                }
            }
        }

        /// <summary>
        /// Going back requires at least one item in listaCVT. It re-reads the CVT rows, stores the
        /// first row's CONT_CVT, and picks the edit view by comparing that row's IR_CVT with
        /// App.GB.ir, ignoring case. For example, ir "AB1" and IR_CVT "ab1" count as the same
        /// vessel and open MODIFICATONNOROSSOCVT; any other value opens MODIFICATONNOROSSOCVO.
        /// </summary>
        private void Indietro()
        {
            if (!listaCVT.HasItems)
            {
                MessageBoxEx.Show("E' necessario inserire una barca catturante il Tonno Rosso.",
                    "Dichiarazione di Operazione Pesca Tonno Rosso",
                    MessageBoxButton.OK, MessageBoxImage.Hand, TextAlignment.Center, "", "", "");
            }
            else
            {
                DL_MV2JFCVT fcvt = new DL_MV2JFCVT();
                System.Data.DataSet dS = fcvt.selectByProgr(App.GB.ir, App.GB.progressivoPescata);
                App.GB.contCVT = dS.Tables[0].Rows[0]["CONT_CVT"].ToString();

                if ( dS.Tables.Count != 0 && dS.Tables[0].Rows.Count != 0 )
                {
                    string naveTr = dS.Tables[0].Rows[0]["IR_CVT"].ToString();
                    if (String.Equals(naveTr, App.GB.ir, StringComparison.OrdinalIgnoreCase )) //E' la stessa barca..
                    {
                        ViewState.getInstance().getViewState_STATIC(path.MODIFICATONNOROSSOCVT, "GDB", "vs=", App.GB.pagina);
                        return;
                    }
                    else
                    {
                        ViewState.getInstance().getViewState_STATIC(path.MODIFICATONNOROSSOCVO, "GDB", "vs=", App.GB.pagina);
                        return;
                    }
                }
                else
                    ViewState.getInstance().getViewState_STATIC(path.MODIFICAPESCATATONNOROSSO, "GDB", "vs=", App.GB.pagina);
            }
        }

        /// <summary>
        /// Checks only that listaCVT has items before opening TONNOROSSORIEPILOGOPESCATA. A
        /// non-empty CVO list is required only through whether Continua is enabled.
        /// </summary>
        private void Conferma()
        {
            if (!listaCVT.HasItems)
            {
                MessageBoxEx.Show("E' necessario inserire una nave da cattura che trasferisce il Tonno Rosso.",
                    "Dichiarazione di Operazione Pesca Tonno Rosso", 
                    MessageBoxButton.OK, MessageBoxImage.Hand, TextAlignment.Center, "", "", "");
            }
            else
            {
                ViewState.getInstance().getViewState_STATIC(path.TONNOROSSORIEPILOGOPESCATA, "GDB", "vs=", App.GB.pagina);
            }
        }

        /// <summary>
        /// Enables delete and edit when the list is non-empty, even with nothing selected. The
        /// click handlers then show a message for a null selection.
        /// </summary>
        private void listaCVT_GotFocus(object sender, RoutedEventArgs e)
        {
            if (listaCVT.Items.Count > 0)
            {
                buttonEliminaCVT.IsEnabled = true;
                buttonAggiornaCVT.IsEnabled = true;
            }
        }

        private void listaCVO_GotFocus(object sender, RoutedEventArgs e)
        {
            if (listaCVO.Items.Count > 0)
            {
                buttonEliminaCVO.IsEnabled = true;
                buttonModificaCVO.IsEnabled = true;
            }
        }

        /// <summary>
        /// Does the same as GotFocus, so the buttons stay enabled after focus leaves and are
        /// disabled again only by a delete click.
        /// </summary>
        private void listaCVT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (listaCVT.Items.Count > 0)
            {
                buttonEliminaCVT.IsEnabled = true;
                buttonAggiornaCVT.IsEnabled = true;
            }
        }

        /// <summary>
        /// Same behaviour for the CVO list and its two buttons.
        /// </summary>
        private void listaCVO_LostFocus(object sender, RoutedEventArgs e)
        {
            if (listaCVO.Items.Count > 0)
            {
                buttonEliminaCVO.IsEnabled = true;
                buttonModificaCVO.IsEnabled = true;
            }
        }
    }
}
