/*
 * Shows two lists for the current catch, both queried with App.GB.ir and codicePescata, and lets
 * the user open an info screen for an item selected in the second list. The constructor subscribes
 * to the main view's messages, sets the title and reveals the info button only when
 * isPescataConOggettoGil is true for the catch. Each list fills itself in its own Loaded handler.
 * The info button stores the selected row's first column in App.GB.contGer, which the info screen
 * reads, and Back goes to the catch-consultation path.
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
    /// Interaction logic for UserControlConsListaGerGes.xaml
    /// </summary>
    public partial class UserControlConsListaGerGes : UserControl
    {
        public UserControlConsListaGerGes()
        {
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false, false, false, false, false, "", "Dichiarazione di Operazione di Pesca", "", "");
            DL_MV2J_FAR dl = new DL_MV2J_FAR();
            // The info button is shown only for catches that this check reports as true, and it is
            // evaluated once, at construction.
            if (dl.isPescataConOggettoGil(App.GB.codicePescata)) {
                buttonInfoGil.Visibility = Visibility.Visible;
            }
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
            ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.CONSPESCATA, "GDB", "vs=", App.GB.pagina);
        }

        private void listaGES_Loaded(object sender, RoutedEventArgs e) {
            DL_MV2JFGEA_GES result2 = new DL_MV2JFGEA_GES();
            DataSet data2 = result2.select(App.GB.ir, App.GB.codicePescata);
            // The list is bound only when the query returned a table; otherwise it keeps its
            // previous DataContext.
            if (data2.Tables.Count != 0)
                listaGES.DataContext = data2;
        }

        private void listaGER_Loaded(object sender, RoutedEventArgs e) {
            DL_MV2JFGEA_GER result2 = new DL_MV2JFGEA_GER();
            DataSet data2 = result2.select(App.GB.ir, App.GB.codicePescata);
            if (data2.Tables.Count != 0)
                listaGER.DataContext = data2;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
        }

        private void infoGil_Click(object sender, RoutedEventArgs e) {
            System.Data.DataRowView result = (System.Data.DataRowView)listaGER.SelectedItem;
            // Only the second list's selection is considered; a selection in the first list does
            // not satisfy this check.
            if (result == null) {
                MessageBoxEx.Show("Selezionare un recupero!", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            else {
                // result[0] is the row's first column, which the info screen passes to
                // selectInfoGil as its key.
                App.GB.contGer = result[0].ToString();
                ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.CONSINFOGIL, "GDB", "vs=", App.GB.pagina);
            }
        }
    }
}
