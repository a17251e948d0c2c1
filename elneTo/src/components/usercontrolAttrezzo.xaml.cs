/*
 * Shows the result of a gear search and hands the chosen gear back through App.GB. On Loaded the
 * list is filled from one of two queries on the search term in App.GB, chosen by flagAttrezzi; an
 * empty result shows a message and returns at once. Confirming with button2 copies code and name
 * from the first two columns of the selected row into App.GB, sets cercaAttrezzi and reopens the
 * view state in App.GB.BackViewState; Indietro returns there without changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using elneTo.businessLayer;
using elneTo.Views;
using System.Data;
using elneTo.core;
using elneTo;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlAttrezzo.xaml
    /// </summary>
    public partial class UserControlAttrezzo : UserControl
    {
        DataSet ds;
        DL_MV2JATT2 att = new DL_MV2JATT2();
        DL_MV2JDGEA dgea = new DL_MV2JDGEA();

        public UserControlAttrezzo()
        {
            InitializeComponent();
            (App.GB.pagina as MainView).txtTitolo.Text += App.GB.paginaPrecedente;
            (App.GB.pagina as MainView).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false, false, false, false, true, "", App.GB.paginaPrecedente, "", "");
        }
        public void MessageHandler(string message)
        {
            switch (message)
            {
                // Continua does nothing here; the selection is confirmed with button2 instead.
                case "Continua":
                    break;
                case "Indietro":
                    Indietro();
                    break;
                case "Aux":
                    break;
                case "Unload":
                    if (App.GB.paginaPadre != null)
                        (App.GB.paginaPadre as MainView).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                    break;
            }
        }
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            System.Data.DataRowView r = (System.Data.DataRowView)listBox1.SelectedItem;
            if (r == null)
                MessageBoxEx.Show("Selezionare un attrezzo.", "Inserimento Attrezzi", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            else
            {
                App.GB.codiceAttrezzo = r[0].ToString();
                App.GB.nomeAttrezzo = r[1].ToString();
                // Tells the returning page that a gear search result is waiting in App.GB.
                App.GB.cercaAttrezzi = true;
                ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
            }
        }

        public void Indietro()
        {
            ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
        }

        private void listBox1_Loaded(object sender, RoutedEventArgs e)
        {      
            // ATTREZZO_SOLO_CODICE selects the code-only query; any other flag value uses the
            // species-based query.
            if (App.GB.flagAttrezzi.Equals(App.GB.ATTREZZO_SOLO_CODICE))
            {
                ds = att.selectAttrezzo(App.GB.attrezzoRicerca);
            }
            else
            {         
                ds = att.selectAttrezzoSpecie(App.GB.attrezzoRicerca);
            }
            // With no table the list stays unbound and no message is shown.
            if (ds.Tables.Count != 0)
            {
                if (ds.Tables[0].Rows.Count != 0)
                    listBox1.DataContext = ds;
                else
                {
                    MessageBoxEx.Show("Nessun attrezzo trovato, riprovare la ricerca.", "Inserimento Attrezzi", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
                }
            }
        }
    }
}
