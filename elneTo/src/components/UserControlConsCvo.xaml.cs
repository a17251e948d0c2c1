/*
 * Shows one read-only record, filling labels from two data-layer queries keyed by values held in
 * the shared App.GB state. The constructor records the current view as the back target, subscribes
 * MessageHandler to the main view's control messages and sets the page title. The Loaded event
 * then copies the first row of each query into the labels. An "Indietro" message navigates to the
 * catch-consultation path, and "Unload" detaches the handler from the parent page's control when a
 * parent page is set.
 */
using elneTo.core;
using elneTo.dataLayer;
using elneTo.Views;
using System;
using System.Windows;
using System.Windows.Controls;

namespace elneTo.components
{
    /// <summary>
    /// Interaction logic for UserControlConsCvo.xaml
    /// </summary>
    public partial class UserControlConsCvo : UserControl
    {
        public UserControlConsCvo()
        {
            InitializeComponent();
            // Stores the view active at creation in BackViewState, which other screens, such as
            // the species list, use as their back target.
            App.GB.BackViewState = App.GB.ViewState;
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false, false, false, false, false, "", "Dichiarazione di Pesca Tonno Rosso", "", "");
        }

        /// <summary>
        /// Matches on the exact message text; "Continua", "Aux" and any other string leave the
        /// screen unchanged.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua") {
                
            }
            else if (message == "Indietro")
                Indietro();
            else if (message == "Aux")
            {
                return;
            }
            else if (message == "Unload")
            {

                // Delegate removal matches by target and method, so a freshly built delegate still
                // detaches this instance's handler.
                if(App.GB.paginaPadre!=null)
                    ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            popolaCampi();
        }

        /// <summary>
        /// Each query fills labels only when it returns at least one table holding at least one
        /// row; otherwise the labels keep their XAML content, and only the first row is ever read.
        /// </summary>
        private void popolaCampi() {
            DL_MV2JFCVO result = new DL_MV2JFCVO();
            // The header record is looked up by contCVO alone, while the detail query below also
            // needs codicePescata.
            System.Data.DataSet data = result.selectByContCVO(App.GB.contCVO);
            if (data.Tables.Count != 0) {
                if (data.Tables[0].Rows.Count != 0) {
                    IdUETb.Content = data.Tables[0].Rows[0]["IR_CVO"].ToString();
                    IdRadioTb.Content = data.Tables[0].Rows[0]["RC"].ToString();
                    naTb.Content = data.Tables[0].Rows[0]["NA"].ToString();
                    icaatTb.Content = data.Tables[0].Rows[0]["IN"].ToString();
                }
            }

            DL_MV2JFCVO_SPE result1 = new DL_MV2JFCVO_SPE();
            System.Data.DataSet data1=result1.select(App.GB.codicePescata, App.GB.contCVO);
            if (data1.Tables.Count != 0) {
                if (data1.Tables[0].Rows.Count != 0) {
                    // WT and NQ pass through the decimal-string conversion; the other detail
                    // columns are shown as their plain ToString text.
                    wt.Content = businessLayer.Utility.ConverteDaObjectToStringaDecimal(data1.Tables[0].Rows[0]["WT"].ToString());
                    nf.Content = data1.Tables[0].Rows[0]["NF"].ToString();
                    nq.Content = businessLayer.Utility.ConverteDaObjectToStringaDecimal(data1.Tables[0].Rows[0]["NQ"].ToString());
                    nb.Content = data1.Tables[0].Rows[0]["NB"].ToString();
                    sizS6.Content = data1.Tables[0].Rows[0]["S6"].ToString();
                    sizS8.Content = data1.Tables[0].Rows[0]["S8"].ToString();
                }
            }
        }

        private void Indietro() {
            ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.CONSPESCATA, "GDB", "vs=", App.GB.pagina);
        }
    }
}
