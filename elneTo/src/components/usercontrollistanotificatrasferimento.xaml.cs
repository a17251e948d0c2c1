/*
 * Shows the rows returned by pnt.selectNotificheNonInviate in a list box and lets the user open
 * the add view, delete the selected notification, or go back to the declarations view. The list
 * loads when the list box raises Loaded and reloads after each confirmed delete. Each load also
 * sets the main view's Continue command from whether rows came back. Navigation messages arrive
 * through MessageHandler, which the constructor subscribes on App.GB.pagina and "Unload" removes
 * through App.GB.paginaPadre.
 */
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
    /// Interaction logic for UserControlListaNotificaTrasferimento.xaml
    /// </summary>
    public partial class UserControlListaNotificaTrasferimento : UserControl
    {

        /// <summary>
        /// This instance serves every list load, while each delete builds its own data-layer
        /// objects.
        /// </summary>
        DL_MV2J_PNT pnt = new DL_MV2J_PNT();
        /// <summary>
        /// Continue is enabled here without a check; the first list load, on the list box's Loaded
        /// event, then sets it from the row count.
        /// </summary>
        public UserControlListaNotificaTrasferimento()
        {

            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler; //la passo come delegate
            core.Webpart.SetupPagina(true, false, false, false, false, false, "", "Dichiarazione Notifica Trasferimento Tonno Rosso", "", "");
            App.GB.progressivoPescata = "";
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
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

        private void buttonAggiungiTrasferimento_Click(object sender, RoutedEventArgs e)
        {
            // The add view is opened without passing the current selection.
            core.ViewState.getInstance().getViewState_STATIC(path.NOTIFICATRASFERIMENTO, "GDB","vs=", App.GB.pagina);
        }

        private void buttonEliminaTrasferimento_Click(object sender, RoutedEventArgs e)
        {
            // The cast expects each list item to be a DataRowView; SelectedItem is null when
            // nothing is selected, which the next check handles.
            DataRowView rowselected = (DataRowView)listBoxTrasferimenti.SelectedItem;
            if (rowselected == null)
                MessageBoxEx.Show("Selezionare una notifica di trasferimento!",
                                            "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            else
            {
                MessageBoxResult result = MessageBoxEx.Show("Vuoi eliminare la notifica di trasferimento selezionata?", "Conferma", MessageBoxButton.YesNo,
                                                                       MessageBoxImage.Question, TextAlignment.Center, "", "", "");
                if (result == MessageBoxResult.Yes)
                {
                    // A notification is identified by the pair of column 0 and column 1, the
                    // transfer document number.
                    string PNT = rowselected[0].ToString();
                    string numeroDocumentoTrasferimento = rowselected[1].ToString();
                    // Child rows in DL_MV2JPNT_SPE are deleted before the parent notification in
                    // DL_MV2J_PNT, both by the same key pair.
                    DL_MV2JPNT_SPE del = new DL_MV2JPNT_SPE();
                    del.delete(PNT, numeroDocumentoTrasferimento);
                    DL_MV2J_PNT del2 = new DL_MV2J_PNT();
                    del2.deleteSingle(PNT, numeroDocumentoTrasferimento);

                    // Reloading both drops the deleted row from the list and disables Continue if
                    // no rows remain.
                    this.loadListaNotificheTrasferimenti();
                }
            }
        }

        private void Indietro()
        {
            // Back always returns to the DICHIARAZIONITONNOROSSO view, with no condition on App.GB
            // state.
            core.ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONITONNOROSSO, "GDB","vs=", App.GB.pagina);
        }

        private void listBoxTrasferimenti_Loaded(object sender, RoutedEventArgs e)
        {
            this.loadListaNotificheTrasferimenti();
        }

        private void loadListaNotificheTrasferimenti()
        {
            DataSet data = new DataSet();
            // The empty DataSet created above is replaced at once by the query result.
            data = pnt.selectNotificheNonInviate();
            // When the query returns no tables, DataContext is not reassigned, so the list box
            // keeps its previous rows while Continue is disabled.
            if (data.Tables.Count != 0)
            {
                listBoxTrasferimenti.DataContext = data;
                // The main view's Continue command is enabled only when unsent notifications
                // exist; with no table or no rows it is disabled.
                if (data.Tables[0].Rows.Count != 0)
                {
                    ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
                }
                else
                {
                    ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
                }
                            
            }
            else
            {
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            }
        }

        /// <summary>
        /// Focus changes only ever enable the buttons when rows exist; they never disable them.
        /// </summary>
        private void listBoxTrasferimenti_GotFocus(object sender, RoutedEventArgs e)
        {
            if (listBoxTrasferimenti.Items.Count > 0)
            {
                buttonAggiungiTrasferimento.IsEnabled = true;
                buttonEliminaTrasferimento.IsEnabled = true;
            }
        }

        /// <summary>
        /// Losing focus applies the same rule as gaining it, so with an empty list the buttons keep
        /// whatever state they had.
        /// </summary>
        private void listBoxTrasferimenti_LostFocus(object sender, RoutedEventArgs e)
        {
            if (listBoxTrasferimenti.Items.Count > 0)
            {
                buttonAggiungiTrasferimento.IsEnabled = true;
                buttonEliminaTrasferimento.IsEnabled = true;
            }
        }
    }
}
