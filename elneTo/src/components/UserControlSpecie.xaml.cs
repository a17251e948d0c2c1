/*
 * Lists the species that match the global search criteria and stores the chosen one in App.GB
 * before returning to the saved back view. The host page's button messages reach MessageHandler.
 * The list is filled when it loads, and Continua reads the selected row by column position.
 */
namespace elneTo.components
{
    using System;
    using System.Data;
    using System.Windows;
    using System.Windows.Controls;
    using core;
    using dataLayer;
    using Views;
    
    
    /// <summary>
    /// Interaction logic for UserControlSpecie.xaml
    /// </summary>
    public partial class UserControlSpecie : UserControl
    {
        private DL_MV2JSPEC spec = new DL_MV2JSPEC();
        private DataSet ds;
        
        public UserControlSpecie()
        {
            this.InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler; 
            // A tonnoRosso value of "1" picks the bluefin tuna heading; any other value uses the
            // plain one.
            if (App.GB.tonnoRosso.Equals("1"))
                Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Partenza Tonno Rosso", "ASSOCIA SPECIE", "");
            else
                Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Partenza", "ASSOCIA SPECIE", "");
            ((MainView)App.GB.pagina).txtTitolo.Text = App.GB.paginaPrecedente;
        }
        public void MessageHandler(string message)
        {
            switch (message)
            {
                case "Continua": { Continua(); break; }
                case "Indietro": { Indietro(); break; }
                case "Aux": { break; }
                case "Unload": if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;  break;
            }
        }

        /// <summary>
        /// Columns are read by position: 0 is the code, 1 the name, 2 a flag where any value but S
        /// asks for confirmation, and 3 the packaging flag.
        /// </summary>
        private void Continua()
        {
            DataRowView o = (DataRowView)listBox1.SelectedItem;
            if (o == null)
                MessageBoxEx.Show("Selezionare una specie.", "Inserimento Specie", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            else
            {
                if(o[2].ToString() != "S")
                {
                    if (MessageBoxEx.Show("Si è sicuri di volere selezionare la specie:\n"+ o[1].ToString() + "?", "Selezione Specie non comune", MessageBoxButton.YesNo, MessageBoxImage.Question, TextAlignment.Center) == MessageBoxResult.No) return;
                }
                // The chosen species reaches the next screen through App.GB; answering No above
                // leaves these values unchanged.
                App.GB.codiceSpecie = o[0].ToString();
                App.GB.nomeSpecie = o[1].ToString();
                App.GB.flagImballaggioSpecie = o[3].ToString();
                ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
            }
        }

        private void Indietro()
        {
            ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
        }

        private void listBox1_Loaded(object sender, RoutedEventArgs e)
        {
            // The query uses the search text, the tuna flag and the FAO search value set by the
            // previous screen.
            ds = spec.selectSpecie(App.GB.specieRicerca, App.GB.tonnoRosso, App.GB.specieRicercaFAO);
            if (ds.Tables.Count != 0)
                listBox1.DataContext = ds;
            // An empty result shows a message and goes straight back to the previous view.
            if (ds.Tables["MV2JSPEC"].Rows.Count == 0)
            {
                MessageBoxEx.Show("Nessuna specie trovata riprovare la ricerca.", "Inserimento Specie", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
            }
        }

        private void listBox1_GotFocus(object sender, RoutedEventArgs e)
        {
            // Only ever enables Continua, so it stays on once the list has had focus while holding
            // items.
            if (listBox1.HasItems) ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
        }
    }
}
