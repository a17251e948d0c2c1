/*
 * Lists species rows, choosing the data source by App.GB.tabellaConsultazioneAltraSpecie. For
 * "MV2JLSPE" the presentation button is shown, rows come from DL_MV2JLSPE_PRO keyed by
 * codiceSbarco, and Back goes to the landing path. For any other value, a shared utility query
 * fills the list and Back returns to BackViewState. Pressing the button with a row selected copies
 * that row's codes into App.GB and opens the presentation screen, unless all four presentation
 * codes are empty. A second list is bound to selectSpecieSens for codiceAltraSpecie.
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
    /// Interaction logic for UserControlConsListaAltraSpecie.xaml
    /// </summary>
    public partial class UserControlConsListaAltraSpecie : UserControl
    {
        public UserControlConsListaAltraSpecie()
        {
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false, false, false, false, false, "", "Altre specie", "", "");
            // Only the MV2JLSPE source exposes the presentation button; the check runs once, at
            // construction.
            if (App.GB.tabellaConsultazioneAltraSpecie.Equals("MV2JLSPE")){
                buttonPresentazione.Visibility = Visibility.Visible;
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
            // The back target depends on the same source test as the button, so the two stay
            // consistent for one screen.
            if (App.GB.tabellaConsultazioneAltraSpecie.Equals("MV2JLSPE")) {
                ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.CONSSBARCO, "GDB", "vs=", App.GB.pagina);
            }
            else {
                ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
            }
        }

        private void lbSpecie_Loaded(object sender, RoutedEventArgs e) {
            DataSet data3 = new DataSet();
            if (App.GB.tabellaConsultazioneAltraSpecie.Equals("MV2JLSPE")) {
                // When consultazioneTonnoRosso is "1", selectSpecieSenzaTonnoRosso is used; any
                // other value uses the plain select.
                if (App.GB.consultazioneTonnoRosso.Equals("1")) {
                    DL_MV2JLSPE_PRO result2 = new DL_MV2JLSPE_PRO();
                    // Convert.ToInt32 throws on non-numeric text and yields 0 for a null string,
                    // so codiceSbarco must hold an integer.
                    data3 = result2.selectSpecieSenzaTonnoRosso(Convert.ToInt32(App.GB.codiceSbarco));
                }
                else {
                    DL_MV2JLSPE_PRO result3 = new DL_MV2JLSPE_PRO();
                    data3 = result3.select(Convert.ToInt32(App.GB.codiceSbarco));
                }
            }
            else {
                data3 = businessLayer.Utility.selectAltraSpecie(App.GB.codiceAltraSpecie, App.GB.tabellaConsultazioneAltraSpecie, App.GB.consultazioneTonnoRosso);
            }
            // Each row's WT_PRO is overwritten with its decimal-string form before binding, so
            // both the list and the value copied on button click show the converted text.
            if (data3.Tables.Count != 0) {
                for (int i = 0; i < data3.Tables[0].Rows.Count; i++) {
                    data3.Tables[0].Rows[i]["WT_PRO"] = businessLayer.Utility.ConverteDaObjectToStringaDecimal(data3.Tables[0].Rows[i]["WT_PRO"]);
                }
                // The list is bound only when a table exists; otherwise it keeps its previous
                // DataContext.
                lbSpecie.DataContext = data3;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {  
        }

        private void buttonPresentazione_Click(object sender, RoutedEventArgs e) {
            // This is set before the selection is checked, so BackViewState changes even when a
            // warning is shown instead of navigating.
            App.GB.BackViewState = App.GB.ViewState;
            System.Data.DataRowView result = (System.Data.DataRowView)lbSpecie.SelectedItem;
            // A null SelectedItem means no row is chosen, and the user is asked to select one.
            if (result != null) {
                App.GB.codiceSpec = result["COD_SPECIE"].ToString();
                App.GB.quantitaSpecie = result["WT_PRO"].ToString();
                App.GB.nomeSpec = result["NAME"].ToString();
                App.GB.codicePresentazione = result["PR"].ToString();
                App.GB.codiceFreschezza = result["FF"].ToString();
                App.GB.codiceConservazione = result["PS"].ToString();
                App.GB.codiceImballaggio = result["TY"].ToString();
                // Navigation happens when at least one of PR, FF, PS or TY is non-empty; when all
                // four are empty, a warning is shown and the screen stays.
                if (dataLayer.businessLayer.Utility_di_validazione.isEmpty(result["PR"].ToString()) && dataLayer.businessLayer.Utility_di_validazione.isEmpty(result["FF"].ToString()) && dataLayer.businessLayer.Utility_di_validazione.isEmpty(result["PS"].ToString()) && dataLayer.businessLayer.Utility_di_validazione.isEmpty(result["TY"].ToString())) {
                    MessageBoxEx.Show("La presentazione di questa specie non è stata inserita durante la dichiarazione di sbarco.", "Altre specie", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                }
                else {
                    ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.CONSPRESENTAZIONESPECIE, "GDB", "vs=", App.GB.pagina);
                }
            }
            else {
                MessageBoxEx.Show("Selezionare una specie.", "Altre specie", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }

        private void lbSpecieSens_Loaded(object sender, RoutedEventArgs e) {
            DataSet data4 = new DataSet();
            // The query's result replaces the empty DataSet created above, and the list is bound
            // only when it has a table.
            data4 = businessLayer.Utility.selectSpecieSens(App.GB.codiceAltraSpecie);
            if (data4.Tables.Count != 0) {
                lbSpecieSens.DataContext = data4;
            }
        }
    }
}
