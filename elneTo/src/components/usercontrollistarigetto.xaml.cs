/*
 * Shows the rejection declarations not yet sent for the current App.GB.tonnoRosso value and lets
 * the user add, edit or delete them. Add and edit set shared App.GB flags and navigate to the
 * RIGETTO view through core.ViewState. Edit and delete identify a declaration by the first column
 * of the selected row, and delete reloads the list afterwards. Back goes to the tuna declarations
 * page when tonnoRosso is "1" and otherwise to the standard one.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using elneTo.businessLayer;
using elneTo.dataLayer;
using elneTo.Resources;
using elneTo.Views;

namespace elneTo.components
{
    /// <summary>
    /// Interaction logic for UserControlListaRigetto.xaml
    /// </summary>
    public partial class UserControlListaRigetto : UserControl
    {

        DL_MV2J_FAR far = new DL_MV2J_FAR();
        /// <summary>
        /// Used by loadListaRigetto to query the pending declarations.
        /// </summary>
        DL_MV2J_DIS dis = new DL_MV2J_DIS();
        public UserControlListaRigetto()
        {
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler; //la passo come delegate
            core.Webpart.SetupPagina(true, false, false, false, false, false, "", "Dichiarazione di Operazione di Rigetto", "", "");
            // Cleared on entry so no catch progressive from a previous page carries over into this
            // list.
            App.GB.progressivoPescata = "";
        }

        public void MessageHandler(string message)
        {
            switch (message)
            {
                case "Continua":
                    break;
                case "Indietro":
                    Indietro();
                    break;
                case "Aux":
                    break;
                case "Unload":
                    if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
                    break;
            }
        }

        private void buttonAggiungiRigetto_Click(object sender, RoutedEventArgs e)
        {
            // Navigates only while a trip is in progress; otherwise the click does nothing in this
            // handler.
            if (Utility.isViaggioInCorso(App.GB.tonnoRosso))
            {
                App.GB.primoRigetto = true;
                core.ViewState.getInstance().getViewState_STATIC(path.RIGETTO, "GDB","vs=", App.GB.pagina);
            }
        }

        private void buttonAggiornaPescata_Click(object sender, RoutedEventArgs e)
        {
            // These flags are set before the selection check, so they remain set even when no row
            // is selected.
            App.GB.isModificaPescata = true;
            DataRowView rowselected = (DataRowView)listBoxOperazioniRigetto.SelectedItem;
            App.GB.caricaAggiornaRigetto = true;
            if (rowselected == null)
                MessageBoxEx.Show("Selezionare un rigetto.",
                                            "Dichiarazione di Operazione di Rigetto"
                                           , MessageBoxButton.YesNo, MessageBoxImage.Question, TextAlignment.Center, "", "", "");
            else
            {
                // Column 0 of the selected row is the progressive that identifies the declaration
                // being edited.
                App.GB.progressivoRigettoMultiplo = rowselected[0].ToString();

                // Navigation happens only if the declaration is still modifiable; otherwise the
                // user stays on the list.
                if (Utility.dichiarazioneModificabile(App.GB.tonnoRosso, App.GB.tabellaRigetto))
                    core.ViewState.getInstance().getViewState_STATIC(path.RIGETTO, "GDB", "vs=", App.GB.pagina);
            }
        }

        private void buttonEliminaRigetto_Click(object sender, RoutedEventArgs e)
        {
            DataRowView rowselected = (DataRowView)listBoxOperazioniRigetto.SelectedItem;
            if (rowselected == null)
                MessageBoxEx.Show("Selezionare un rigetto.",
                                            "Dichiarazione di Operazione di Rigetto"
                                           , MessageBoxButton.YesNo, MessageBoxImage.Question, TextAlignment.Center, "", "", "");
            else
            {
                MessageBoxResult result = MessageBoxEx.Show("Vuoi eliminare il rigetto selezionato?", "Conferma", MessageBoxButton.YesNo,
                                                                       MessageBoxImage.Question, TextAlignment.Center, "", "", "");
                if (result == MessageBoxResult.Yes)
                {
                    // Uses the same column 0 progressive as the edit path as the key for the
                    // delete.
                    string PRO = rowselected[0].ToString();

                    DL_MV2J_DIS dis = new DL_MV2J_DIS();
                    dis.delete(PRO);
                    this.loadListaRigetto();
                }
            }

            // Re-evaluated after every click, so both buttons become disabled once the list is
            // empty.
            if (listBoxOperazioniRigetto.Items.Count > 0)
            {
                buttonAggiornaPescata.IsEnabled = true;
                buttonEliminaRigetto.IsEnabled = true;
            }
            else
            {
                buttonAggiornaPescata.IsEnabled = false;
                buttonEliminaRigetto.IsEnabled = false;
            }
        }

        private void Indietro()
        {
            //Torna alla pagina delle dichiarazioni

            if (App.GB.tonnoRosso.Equals("1"))
            {
                core.ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
            }
            else
            {
                core.ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONI, "GDB", "vs=", App.GB.pagina);
            }
        }

        private void listBoxOperazioniRigetto_Loaded(object sender, RoutedEventArgs e)
        {
            this.loadListaRigetto();
        }

        private void loadListaRigetto()
        {
            DataSet data = new DataSet();
            data = dis.selectrRigettoNonInviata(App.GB.tonnoRosso);
            // The DataContext is replaced only when the query returns at least one table;
            // otherwise the previous binding stays in place.
            if (data.Tables.Count != 0)
                listBoxOperazioniRigetto.DataContext = data;
        }

        private void listBoxOperazioniRigetto_GotFocus(object sender, RoutedEventArgs e)
        {
            // The focus handlers only ever enable the buttons; disabling happens only after a
            // delete empties the list.
            if (listBoxOperazioniRigetto.Items.Count > 0)
            {
                buttonAggiornaPescata.IsEnabled = true;
                buttonEliminaRigetto.IsEnabled = true;
            }
        }

        private void listBoxOperazioniRigetto_LostFocus(object sender, RoutedEventArgs e)
        {
            if (listBoxOperazioniRigetto.Items.Count > 0)
            {
                buttonAggiornaPescata.IsEnabled = true;
                buttonEliminaRigetto.IsEnabled = true;
            }
        }
    }
}
