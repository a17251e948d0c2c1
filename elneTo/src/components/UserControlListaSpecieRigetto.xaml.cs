/*
 * Lists the species of the current discard declaration in listaSpecieRigetto and lets the user add
 * or delete them. caricaListaRigetto fills the list from the MV2JSSPE data layer and uses the
 * update query when App.GB.caricaAggiornaRigetto is set. The first load is skipped while
 * App.GB.primoRigetto is true. Continua and Indietro arrive through MessageHandler, and
 * App.GB.correzione decides whether they lead to the operations page or to the discard pages. The
 * main page's Continua button is enabled or disabled here according to whether the list has items.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using elneTo.dataLayer;

namespace elneTo.components {
    /// <summary>
    /// Interaction logic for UserControlListaSpecieRigetto.xaml
    /// </summary>
    public partial class UserControlListaSpecieRigetto : UserControl {

        public UserControlListaSpecieRigetto() {
            InitializeComponent();

            // Impostazioni necessarie per il tasto Indietro
            App.GB.BackViewState = App.GB.ViewState;

            ((Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            // In correction mode the page is set up with its first flag false; otherwise the setup
            // is the same.
            if (App.GB.correzione)
                core.Webpart.SetupPagina(false, false, false, true, false, false, "", "Dichiarazione di Rigetto", "", "");
            else
                core.Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Rigetto", "", "");
        }

        #region A2AIPostMessage
        /// <summary>
        /// Metodo che gestisce l'A2APostMessage
        /// </summary>
        /// <param name="message">Indica se premuto Continua o Indietro</param>
        public void MessageHandler(string message) {
            if(message == "Continua") {
                Conferma();
            } else if(message == "Indietro") {
                Indietro();
            } else if (message == "Aux") {
                return;
            } else if (message == "Unload") {
                // Detaches from the page held in paginaPadre, and only when one is set.
                if (App.GB.paginaPadre != null) {
                    ((elneTo.Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
                }
            }
        }
        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            // Shown each time the Loaded event fires for this control.
            MessageBoxEx.Show("La 'Dichiarazione di Rigetto' è stata correttamente inserita.", "Rigetto", MessageBoxButton.OK, MessageBoxImage.Information, TextAlignment.Center);
        }

        private void buttonRigetta_Click(object sender, RoutedEventArgs e) {
        }

        private void buttonElimina_Click(object sender, RoutedEventArgs e) {
            DataRowView drv = (DataRowView)listaSpecieRigetto.SelectedItem;

            if (drv == null) {
                MessageBoxEx.Show("Selezionare una specie.", "Dichiarazione di Rigetto", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            } else {
                // Column 0 goes into spe and column 3 into prog, which deleteSpecieTrasbordo takes
                // in the order prog, spe.
                string spe = drv[0].ToString();
                string prog = drv[3].ToString();

                DL_MV2JSSPE ssp = new DL_MV2JSSPE();
                ssp.deleteSpecieTrasbordo(prog, spe);

                // Reloads from the data layer so the list shows the remaining stored species.
                caricaListaRigetto();
            }

            // Runs even when nothing was selected; an empty list disables Elimina and the main
            // page's Continua, while a list with items only re-enables Continua.
            if (listaSpecieRigetto.Items.Count > 0) {
                ((Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;    
            } else {
                buttonElimina.IsEnabled = false;
                ((Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            }
        }

        private void Indietro() {
            // With items listed, the discard globals are reset before leaving, to OPERAZIONI in
            // correction mode or back to RIGETTO otherwise.
            if (listaSpecieRigetto.HasItems) {
                elneTo.businessLayer.Utility.resetVariabiliGlobaliRigetto();
                if (App.GB.correzione)
                    elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
                else
                    elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.RIGETTO, "GDB", "vs=", App.GB.pagina);
            } else {
                // In correction mode an empty list only shows a warning and the page stays open.
                if (App.GB.correzione)
                    MessageBoxEx.Show("E' necessario selezionare almeno una specia da rigettare.", "Dichiarazione di Rigetto", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                else {
                    // Outside correction mode the declaration is flagged for cancellation, and the
                    // progressive of the discard not yet sent is stored as a string for the
                    // RIGETTO page.
                    App.GB.cancellaRigetto = true;
                    DL_MV2J_DIS dis = new DL_MV2J_DIS();
                    int pro = dis.selectProgrRigettoNonInviatoListaRigetti();
                    App.GB.progressivoRigettoMultiplo = pro.ToString();

                    elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.RIGETTO, "GDB", "vs=", App.GB.pagina);
                }
            }
        }

        private void Conferma() {
            // Leaving requires at least one species; the target is OPERAZIONI in correction mode
            // and LISTARIGETTO otherwise.
            if (listaSpecieRigetto.HasItems) {
                elneTo.businessLayer.Utility.resetVariabiliGlobaliRigetto();
                if (App.GB.correzione)
                    elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
                else
                    elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.LISTARIGETTO, "GDB", "vs=", App.GB.pagina);
            } else {
                MessageBoxEx.Show("E' necessario selezionare almeno una specia da rigettare.", "Dichiarazione di Rigetto", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            // These run on both branches, even after the warning, so a later reload of the list
            // uses getListaRigetti instead of the update query.
            App.GB.progressivoRigettoMultiplo = "";
            App.GB.caricaAggiornaRigetto = false;
        }

        private void listaSpecieRigetto_Loaded(object sender, RoutedEventArgs e) {
            // While primoRigetto is true the load is skipped once and the flag is cleared, so the
            // next Loaded event fills the list.
            if (!App.GB.primoRigetto) 
                caricaListaRigetto();
            else 
                App.GB.primoRigetto = false;
        }

        /// <summary>
        /// Metodo che carica la lista delle specie di rigetto.
        /// </summary>
        private void caricaListaRigetto() {
            try {
                DL_MV2JSSPE sspe = new DL_MV2JSSPE();
                DataSet listaSpecie; 
                if (App.GB.caricaAggiornaRigetto) {
                    listaSpecie = sspe.getListaRigettiAggiorna();
                } else {
                    listaSpecie = sspe.getListaRigetti();
                }
                // A DataSet with no tables is turned into an exception so it reaches the same
                // warning box as errors thrown by the data layer.
                if (listaSpecie.Tables.Count != 0) {
                    listaSpecieRigetto.DataContext = listaSpecie;
                } else {
                    throw new Exception("Errore durante il recupero delle specie del rigetto.");
                }
            } catch (Exception ex) {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
        }

        private void aggiungi_Click(object sender, RoutedEventArgs e) {
            // Flags the quantity page to add a new species rather than work on an existing one.
            App.GB.aggiungiSpecie = true;
            elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.QNTARIGETTO, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Focus changes only enable Elimina and Continua when items exist; disabling is done only
        /// in buttonElimina_Click.
        /// </summary>
        private void listaSpecieRigetto_GotFocus(object sender, RoutedEventArgs e) {
            if (listaSpecieRigetto.Items.Count > 0) {
                buttonElimina.IsEnabled = true;
                ((Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
                
            }
        }

        private void listaSpecieRigetto_LostFocus(object sender, RoutedEventArgs e) {
            if (listaSpecieRigetto.Items.Count > 0) {
                buttonElimina.IsEnabled = true;
                ((Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            }
        }
    }
}
