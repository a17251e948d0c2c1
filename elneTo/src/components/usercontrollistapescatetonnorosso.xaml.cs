/*
 * Bluefin-tuna version of the list of unsent fishing operations: it always queries with the flag
 * "1". button2 opens a new operation, button1 opens the selected one for editing and button4
 * deletes it. The selected operation is passed on through App.GB.progressivoPescata. The control
 * hooks into the main view's NewMessage event in the same way as the other list screens, and
 * unhooks on "Unload". The edit and delete buttons are enabled when the list gains or loses focus
 * while it has items.
 */
using elneTo.core;
using elneTo.dataLayer;
using elneTo.Resources;
using elneTo.Views;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace elneTo.components
{
    /// <summary>
    /// Interaction logic for UserControlListaPescateTonnoRosso.xaml
    /// </summary>
    public partial class UserControlListaPescateTonnoRosso : UserControl
    {
        /// <summary>
        /// Data-layer object used to load the list; the delete handler uses a separate instance.
        /// </summary>
        DL_MV2J_FAR far = new DL_MV2J_FAR();
        public UserControlListaPescateTonnoRosso()
        {
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false, false, false, false, true, "", "Dichiarazione di Operazioni di Pesca per Tonno Rosso", "", "");
        }

        /// <summary>
        /// Only "Indietro" and "Unload" have an effect; "Continua", "Aux" and unknown messages do
        /// nothing.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
            }
            else if (message == "Indietro")
                Indietro();
            else if (message == "Aux")
            {
                return;
            }
            else if (message == "Unload")
            {
                // disable the command handler.
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
            }
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            // Cleared so the new-operation screen starts without a progressive.
            App.GB.progressivoPescata = "";
            ViewState.getInstance().getViewState_STATIC(path.NUOVAPESCATATONNOROSSO, "GDB", "vs=", App.GB.pagina);
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            DataRowView item = (DataRowView)listBox1.SelectedItem;
            if (item == null)
                MessageBoxEx.Show("Selezionare una pescata.", "Dichiarazione di Operazione Pesca Tonno Rosso", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            else
            {
                // Column 0 of the selected row holds the progressive that the edit screen reads
                // from App.GB.
                App.GB.progressivoPescata = item[0].ToString();
                ViewState.getInstance().getViewState_STATIC(path.MODIFICAPESCATATONNOROSSO, "GDB", "vs=", App.GB.pagina);
            }
        }

        private void button4_Click(object sender, RoutedEventArgs e)
        {
            DataRowView item = (DataRowView)listBox1.SelectedItem;
            if (item == null)
                MessageBoxEx.Show("Selezionare una pescata.", "Dichiarazione di Operazione Pesca Tonno Rosso", MessageBoxButton.YesNo, MessageBoxImage.Question, TextAlignment.Center, "", "", "");
            else
            {
                MessageBoxResult result = MessageBoxEx.Show("Vuoi eliminare l'Operazione di Pesca selezionata?", "Conferma", MessageBoxButton.YesNo, MessageBoxImage.Question, TextAlignment.Center, "", "", "");
                // The delete goes ahead only on Yes; any other answer skips to disabling the
                // buttons.
                if (result == MessageBoxResult.Yes)
                {
                    string progr = item[0].ToString();
                    DL_MV2J_FAR f = new DL_MV2J_FAR();
                    DL_MV2JFGLS fgls = new DL_MV2JFGLS();
                    // If lost-gear rows exist for this progressive, the delete is refused. A
                    // missing table or an empty first table does not block it.
                    DataSet ds = fgls.select(progr);
                    if (ds.Tables.Count != 0)
                        if (ds.Tables[0].Rows.Count != 0)
                        {
                            MessageBoxEx.Show("Per la pescata inserita è stata inserita la dichiarazione di perdita attrezzo. Impossibile eliminarla.", "Dichiarazione di Operazione Pesca Tonno Rosso", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                            // Calling the Loaded handler directly reloads the list.
                            listBox1_Loaded(sender, e);
                            return;
                        }
                    f.delete(progr);
                    listBox1_Loaded(sender, e);
                }
            }
            // Reached after a completed delete, after No, and when nothing was selected, so both
            // buttons end up disabled in all these cases. The early return when lost gear is found
            // skips this step.
            button1.IsEnabled = false;
            button4.IsEnabled = false;
        }
        private void Indietro()
        {
            ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
        }

        private void listBox1_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag is fixed at "1", so only bluefin-tuna operations are listed, whatever
            // App.GB.tonnoRosso holds.
            DataSet ds = far.selectPescataNonInviata("1");
            if (ds.Tables.Count != 0)
            {
                listBox1.DataContext = ds;
            }
            else
            {
                // Shown only when the query returns no tables; an empty table still binds and
                // shows an empty list.
                MessageBoxEx.Show("Errore durante il recupero delle operazioni di pesca.", "Dichiarazione di Operazione Pesca Tonno Rosso", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }         
        }

        /// <summary>
        /// Enables the buttons on leaving the list too, so they may be enabled while no row is
        /// selected.
        /// </summary>
        private void listBox1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (listBox1.Items.Count > 0)
            {
                button1.IsEnabled = true;
                button4.IsEnabled = true;
            }
        }

        private void listBox1_GotFocus(object sender, RoutedEventArgs e)
        {
            if (listBox1.Items.Count > 0)
            {
                button1.IsEnabled = true;
                button4.IsEnabled = true;
            }
        }
    }
}
