/*
 * Shows three values for one record chosen on the previous list screen, which passes its key
 * through App.GB.contGer. The constructor subscribes to the main view's control messages and sets
 * the page title, but does not touch BackViewState. On load, the first row returned by
 * selectInfoGil fills the three labels. Going back clears contGer and then navigates to the list
 * path.
 */
using elneTo.core;
using elneTo.dataLayer;
using elneTo.Views;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace elneTo.components
{
    /// <summary>
    /// Interaction logic for UserControlConsInfoGil.xaml
    /// </summary>
    public partial class UserControlConsInfoGil : UserControl
    {
        public UserControlConsInfoGil()
        {
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false, false, false, false, false, "", "Dichiarazione di Operazione di Pesca", "", "");
        }

        /// <summary>
        /// Matches on the exact message text; "Continua", "Aux" and unknown strings do nothing.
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

                // Delegate removal matches by target and method, so the new delegate detaches this
                // instance's handler.
                if(App.GB.paginaPadre!=null)
                    ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
            }
        }

        private void Indietro() {
            // Cleared before leaving; the list screen's info button sets it again from the row the
            // user selects there.
            App.GB.contGer = "";
            ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.CONSLISTAGESGER, "GDB", "vs=", App.GB.pagina);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            DL_MV2JFGEA_GIL result2 = new DL_MV2JFGEA_GIL();
            DataSet data2 = result2.selectInfoGil(App.GB.contGer);
            // With no table or no rows, the three labels keep their XAML content.
            if (data2.Tables.Count != 0) {
                if (data2.Tables[0].Rows.Count != 0) {
                    lbNumInsiemi.Content = data2.Tables[0].Rows[0]["FL"].ToString();
                    lbProfonditàInsiemi.Content = data2.Tables[0].Rows[0]["FD"].ToString();
                    lbTempoImmersione.Content = data2.Tables[0].Rows[0]["ST"].ToString();
                }
            }
        }
    }
}
