/*
 * Lists the partner vessels recorded for the current fishing operation (App.GB.progressivoPescata)
 * and lets the user add, edit or delete them before moving on. The constructor subscribes
 * MessageHandler to the main view's controller, so the main view's Continue and Back commands
 * arrive as strings, and "Unload" detaches it again. caricaListaNaviPartner reloads the data and
 * sets the buttons so that Continue is enabled only while partners exist and Add only while none
 * do. Shared state lives in App.GB: progressivoNavePartner is cleared on load and filled just
 * before opening the edit screen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using elneTo.core;
using System.Data;
using elneTo.dataLayer;
using elneTo.businessLayer;
using elneTo.Views; 

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlListaPartner.xaml
    /// </summary>
    public partial class UserControlListaPartner : UserControl
    {
        public UserControlListaPartner()
        {
            InitializeComponent();

            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += this.MessageHandler;

            Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Operazione di Pesca", "", "");
        }
        /// <summary>
        /// "Continua" runs Conferma, "Indietro" runs Indietro, "Aux" is ignored and "Unload"
        /// detaches the handler; any other string does nothing.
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
                if(App.GB.paginaPadre != null)
                    ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= this.MessageHandler;
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Clears the partner key that buttonModificaNavePartner_Click sets, so no earlier
            // selection remains when this list is shown again.
            App.GB.progressivoNavePartner = "";

            //Serve per tornare indietro
            App.GB.BackViewState = App.GB.ViewState;

        }

        private void buttonAggiungiNavePartner_Click(object sender, RoutedEventArgs e)
        {
            // Opening the add screen sets no key, so progressivoNavePartner stays empty as
            // UserControl_Loaded left it.
            core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.INFOPARTNER, "GDB", "vs=", App.GB.pagina);
        }

        private void buttonEliminaNavePartner_Click(object sender, RoutedEventArgs e)
        {
            // The items are DataRowView objects because the list is bound to the DataSet from
            // caricaListaNaviPartner; SelectedItem is null when nothing is selected.
            DataRowView selezionato = (DataRowView)listaNaviPartner.SelectedItem;

            if (selezionato == null)
                MessageBoxEx.Show("Selezionare una nave partner!", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            else
            {
                //Chiedo conferma
                MessageBoxResult confirm = MessageBoxEx.Show("Vuoi eliminare la nave partner selezionata?", "Conferma Eliminazione", MessageBoxButton.YesNo, MessageBoxImage.Question);
                //Elimino
                if(confirm == MessageBoxResult.Yes)
                {
                    DL_MV2JFPFP dl_mv2jfpfp = new DL_MV2JFPFP();
                    // The delete key is read by position, column index 7, so it depends on the
                    // column order returned by selectListaNaviPartner.
                    string progressivo = selezionato[7].ToString();
                    dl_mv2jfpfp.delete(progressivo);
                    // Reloads so the list and the Add/Continue states reflect the deletion.
                    caricaListaNaviPartner();
                }
            }

            // Runs after every outcome, including no selection or a declined confirmation; Edit
            // and Delete are then disabled until the list gets focus again.
            if (listaNaviPartner.HasItems)
            { 
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
                buttonAggiungiNavePartner.IsEnabled = false;
            }
            else
            {
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
                buttonAggiungiNavePartner.IsEnabled = true;
            }

            buttonEliminaNavePartner.IsEnabled = false;
            buttonModificaNavePartner.IsEnabled = false;

        }

        private void Conferma()
        {
            
            // Moving on to LISTASPECIEPESCA requires at least one partner; otherwise only the
            // warning is shown.
            if (listaNaviPartner.HasItems)
            {
                core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.LISTASPECIEPESCA, "GDB", "vs=", App.GB.pagina);
            }
            else
                MessageBoxEx.Show("E' necessario inserire almeno una nave partner.",
                "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Warning);
            
        }

           

        private void listBox1_Loaded(object sender, RoutedEventArgs e)
        {
            caricaListaNaviPartner();
        }

        /// <summary>
        /// A DataSet with no tables is turned into an exception, and that or any data-layer
        /// exception ends in the catch's message box instead of propagating. With zero rows
        /// Continue is disabled and Add enabled; with one or more rows the reverse, so Add is
        /// disabled once a partner exists.
        /// </summary>
        private void caricaListaNaviPartner()
        {
            try
            {

                DL_MV2JFPFP dl_mv2jfpfp = new DL_MV2JFPFP();
                DataSet navi = dl_mv2jfpfp.selectListaNaviPartner(App.GB.progressivoPescata);

                if (navi.Tables.Count != 0)
                {
                    listaNaviPartner.DataContext = navi;

                    if (navi.Tables[0].Rows.Count > 0)
                    {
                        ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
                        buttonAggiungiNavePartner.IsEnabled = false;

                    }
                    else
                    {
                        ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
                        buttonAggiungiNavePartner.IsEnabled = true;
                    }
                   

                }

                else
                {
                    throw new Exception("Errore durante il recupero delle navi Partner.");
                }

            }
            catch (Exception ex)
            {
             
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void buttonModificaNavePartner_Click(object sender, RoutedEventArgs e)
        {
            DataRowView navePartner = (DataRowView)listaNaviPartner.SelectedItem;

            if (navePartner == null)
                MessageBoxEx.Show("Selezionare una nave partner.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            else
            {
                DL_MV2JFPFP dl_mv2JFPFP = new DL_MV2JFPFP();
                // Stores the CONT_PFP value of the selected row in shared state before navigating
                // to MODIFICANAVEPARTNER.
                App.GB.progressivoNavePartner = navePartner["CONT_PFP"].ToString();

                core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.MODIFICANAVEPARTNER, "GDB", "vs=", App.GB.pagina);
            }

        }

        private void Indietro()
        {
            // Going back also requires at least one partner; the destination is LISTAPESCATEGESGER
            // when App.GB.isAttrezzoGesGer is true, MODIFICAPESCATA otherwise.
            if (listaNaviPartner.HasItems)
            {
                if(App.GB.isAttrezzoGesGer)
                    core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.LISTAPESCATEGESGER, "GDB", "vs=", App.GB.pagina);
                else
                    core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.MODIFICAPESCATA, "GDB", "vs=", App.GB.pagina);

            }
            else
                MessageBoxEx.Show("E' necessario inserire almeno una nave partner.",
                "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Warning);
            


        }

        /// <summary>
        /// Gaining and losing focus do the same thing: with items, Edit and Delete are re-enabled
        /// and Add disabled; with none, only Add is enabled, leaving Edit and Delete as they were.
        /// </summary>
        private void listaNaviPartner_LostFocus(object sender, RoutedEventArgs e)
        {
            if (listaNaviPartner.Items.Count > 0)
            {
                buttonEliminaNavePartner.IsEnabled = true;
                buttonModificaNavePartner.IsEnabled = true;
                buttonAggiungiNavePartner.IsEnabled = false;
            }
            else
            {
                buttonAggiungiNavePartner.IsEnabled = true;
            }
        }

        private void listaNaviPartner_GotFocus(object sender, RoutedEventArgs e)
        {
            if (listaNaviPartner.Items.Count > 0)
            {
                buttonEliminaNavePartner.IsEnabled = true;
                buttonModificaNavePartner.IsEnabled = true;
                buttonAggiungiNavePartner.IsEnabled = false;
            }
            else
            {
                buttonAggiungiNavePartner.IsEnabled = true;
            }
        }
    }
}
