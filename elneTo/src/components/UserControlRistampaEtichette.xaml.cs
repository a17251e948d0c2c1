/*
 * A WPF control that lists label batches for reprinting and opens the detail of the chosen one.
 * The constructor subscribes to the main view's message event, sets up the page header and records
 * the current view state as the back state. On load it fetches the batches for the current
 * App.GB.codiceSbarco with the "R" argument, and the list box binds to that DataSet if it has
 * rows. The detail button passes the selected batch's PROGR_SN through App.GB and navigates to the
 * detail view, while the "Indietro" message returns to the labelling view.
 */
#pragma warning disable 1591

namespace elneTo.components
{
    using elneTo.core;
    using elneTo.dataLayer;
    using elneTo.Resources;
    using elneTo.Views;
    using System;
    using System.Data;
    using System.Windows.Controls;
    using System.Windows.Markup;
    

public partial class UserControlRistampaEtichette : System.Windows.Controls.UserControl
{

    /// <summary>
    /// Starts as an empty DataSet with no tables and is replaced on load; the binding check in
    /// listBox1_Loaded copes with both.
    /// </summary>
    DataSet dsPartiteEtichette = new DataSet();

    public UserControlRistampaEtichette()
        {

            InitializeComponent();

            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);

            Webpart.SetupPagina(true, true, false, false, false, false, "", "Ristampa Etichette", "", "");
            App.GB.BackViewState = App.GB.ViewState;
            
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
            // Removal goes through paginaPadre and only when it is non-null; a new delegate for
            // the same method and instance matches the registered one.
            case "Unload":
                if (App.GB.paginaPadre != null)
                    ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                break;
        }
    }


    private void Indietro()
    {
        ViewState.getInstance().getViewState_STATIC(path.ETICHETTATURA, "GDB", "vs=", App.GB.pagina);

    }

    private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        // Convert.ToInt32 throws if codiceSbarco is not numeric.
        dsPartiteEtichette = new DL_MV2J_ETI().selectListaEtichettePerPartita(Convert.ToInt32(App.GB.codiceSbarco), "R");
    }

    private void dettaglio_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        DataRowView drv = (DataRowView)listBox1.SelectedItem;
        // With nothing selected, a warning is shown and the page does not change.
        if (drv == null)
        {
            MessageBoxEx.Show("Selezionare una partita di etichette.", "Ristampa Etichette", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center,"","", "");
            return;
        }
        else
        {
            App.GB.progr_presentazione = drv["PROGR_SN"].ToString();
               
            ViewState.getInstance().getViewState_STATIC(path.RISTAMPAETICHETTEDETTAGLIO, "GDB", "vs=", App.GB.pagina);
        };

    }


    private void listBox1_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        // If there are no tables or the first table is empty, DataContext stays unset and the list
        // shows nothing.
        if (dsPartiteEtichette.Tables.Count != 0 && dsPartiteEtichette.Tables[0].Rows.Count != 0 )
        {
            this.listBox1.DataContext = this.dsPartiteEtichette;
        }

    }

    private void listBox1_GotFocus(object sender, System.Windows.RoutedEventArgs e)
    {

        // The detail button is enabled here and never disabled again in this control.
        if (listBox1.HasItems)
            button4.IsEnabled = true;

    }
}

}
#pragma warning restore 1591
