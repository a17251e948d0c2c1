/*
 * Lists the fishing operations not yet sent, filtered by the App.GB.tonnoRosso flag, and lets the
 * user add, edit or delete one. The constructor subscribes MessageHandler to the main view's
 * NewMessage event, and an "Unload" message removes it through App.GB.paginaPadre. Other screens
 * are opened through ViewState.getViewState_STATIC with a path constant. The chosen operation is
 * handed on in App.GB.progressivoPescata, which the constructor clears and the edit handler fills
 * from the selected row. The edit and delete buttons are enabled when the list gets focus while it
 * has items, and are disabled again after a delete.
 */
using elneTo.businessLayer;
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
    /// Interaction logic for UserControlListaPescate_NEW.xaml
    /// </summary>
    public partial class UserControlListaPescate_NEW : UserControl
    {
        /// <summary>
        /// Shared data-layer object, used for the last-operation check and to load the list; the
        /// delete handler creates its own instance.
        /// </summary>
        DL_MV2J_FAR far = new DL_MV2J_FAR();
        public UserControlListaPescate_NEW()
        {
            InitializeComponent();
            // Cleared so that no progressive from an earlier selection carries into this screen.
            App.GB.progressivoPescata = "";
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false, false, false, false, false, "", "Dichiarazione di Operazione di Pesca", "", "");
        }

        /// <summary>
        /// "Continua" and "Aux" do nothing here, "Indietro" navigates back and "Unload" detaches
        /// the handler; any other string falls through all branches and is ignored.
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

        private void buttonAggiungiPescata_Click(object sender, RoutedEventArgs e)
        {
            // A new operation is refused when verificaUltimaPescata returns true, meaning the last
            // operation has already been entered.
            if(!far.verificaUltimaPescata())
            {
                DataSet dsAttrezziPartenzaPescata = Utility.listaAttrezziPartenzaPescata();
                // Only the table count is checked, not the row count: a result with no tables is
                // read as all gear having been lost.
                if (dsAttrezziPartenzaPescata.Tables.Count == 0)
                {
                    MessageBoxEx.Show("Impossibile inserire una nuova pescata. Tutti gli attrezzi disponibili sono stati persi.", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                }
                else
                    ViewState.getInstance().getViewState_STATIC(path.NUOVAPESCATA, "GDB", "vs=", App.GB.pagina);
            }
            else            
                MessageBoxEx.Show("Impossibile inserire una nuova pescata. Ultima pescata già inserita. ", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
        }

        private void buttonAggiornaPescata_Click(object sender, RoutedEventArgs e)
        {
            // The edit flag is set before the selection is checked, so it stays true even when
            // nothing is selected or the edit is refused.
            App.GB.isModificaPescata = true;
            DataRowView item = (DataRowView)listBoxOperazioniPesca.SelectedItem;
            if (item == null)
                MessageBoxEx.Show("Selezionare una Pescata.", "Inserimento Pescata", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            else
            {
                // Column 0 of the bound row is used as the operation's progressive and is shared
                // with the next screen through App.GB.
                App.GB.progressivoPescata = item[0].ToString();
                DL_MV2JFGLS fgls = new DL_MV2JFGLS();
                // An operation that already has a lost-gear declaration cannot be edited.
                bool perditaAttrezzo = fgls.verificaPerditaAttrezzo(App.GB.progressivoPescata);
                if (perditaAttrezzo)
                    MessageBoxEx.Show("Impossibile modificare un'operazione di Pesca per cui è già stata compilata la Dichiarazione di Perdita Attrezzo.", "Inserimento Pescata", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                else
                {
                    DataSet dsAttrezzoPescata = estraiAttrezzoPescata(App.GB.progressivoPescata);
                    // With no gear rows, the operation is treated as a position-at-sea declaration
                    // and is not editable; Tables[0] must exist here.
                    if (dsAttrezzoPescata.Tables[0].Rows.Count == 0)
                        MessageBoxEx.Show("Impossibile modificare una dichiarazione di Posizione in mare.", "Inserimento Pescata", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    else 
                        ViewState.getInstance().getViewState_STATIC(path.MODIFICAPESCATA, "GDB", "vs=", App.GB.pagina);
                }
            }
        }

        /// <summary>
        /// Wraps the gear query. On any error it logs the original message and throws a new
        /// exception with a fixed text instead of the original one. The local far hides the field
        /// of the same name.
        /// </summary>
        private DataSet estraiAttrezzoPescata(string progr)
        {
            DataSet ds = new DataSet();
            try
            {
                DL_MV2JFGEA far = new DL_MV2JFGEA();
                ds = far.infoAttrezzoPescata(progr);

            }
            catch (System.Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
                throw(new Exception("Errore durante il recupero dell' attrezzo utilizzato durante l'Operazione di Pesca. ")); 
            }
                return ds;
        }

        private void buttonEliminaPescata_Click(object sender, RoutedEventArgs e)
        {
            DataRowView item = (DataRowView)listBoxOperazioniPesca.SelectedItem;
            if (item == null)
                MessageBoxEx.Show("Selezionare una pescata!", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            else
            {
                // Nothing is deleted unless the user answers Yes.
                MessageBoxResult result = MessageBoxEx.Show("Vuoi eliminare l'Operazione di Pesca selezionata?", "Conferma", MessageBoxButton.YesNo, MessageBoxImage.Question, TextAlignment.Center, "", "", "");
                if (result == MessageBoxResult.Yes)
                {
                    string progr = item[0].ToString();
                    DL_MV2J_FAR f = new DL_MV2J_FAR();
                    DL_MV2JFGLS fgls = new DL_MV2JFGLS();
                    DataSet ds = fgls.select(progr);
                    // Deletion is blocked only when lost-gear rows exist for this progressive. A
                    // result with no tables, or an empty first table, lets the delete go ahead.
                    if (ds.Tables.Count != 0)
                        if (ds.Tables[0].Rows.Count != 0)
                        {
                            MessageBoxEx.Show("Per la pescata inserita è stata inserita la dichiarazione di perdita attrezzo. Impossibile eliminarla.", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                            // The list is reloaded even though nothing was deleted.
                            loadListaPescate();
                            return;
                        }
                    f.delete(progr);
                    loadListaPescate();
                    // After the delete no row is selected, so both buttons stay disabled until the
                    // list gets focus again.
                    buttonAggiornaPescata.IsEnabled = false;
                    buttonEliminaPescata.IsEnabled = false;
                }
            }
    }

        private void Indietro()
        {
            string attrezzo = App.GB.codiceAttrezzo;
            // When the tonnoRosso flag is "1", back leads to the bluefin-tuna declarations; any
            // other value leads to the general declarations.
            if (App.GB.tonnoRosso.Equals("1"))
            {
                ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
            }
            else
            {
                    ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONI, "GDB", "vs=", App.GB.pagina);
            }
        }

        private void listBoxOperazioniPesca_Loaded(object sender, RoutedEventArgs e)
        {
            loadListaPescate();
        }

        private void loadListaPescate()
        {
            DataSet ds = new DataSet();          
            // If the query returns no tables, DataContext keeps its previous value.
            ds = far.selectPescataNonInviata(App.GB.tonnoRosso);            
            if (ds.Tables.Count != 0)
                listBoxOperazioniPesca.DataContext = ds;
        }

        private void listBoxOperazioniPesca_GotFocus(object sender, RoutedEventArgs e)
        {
            // Only the item count is checked, not the selection, which is why the edit and delete
            // handlers test for a null SelectedItem.
            if(listBoxOperazioniPesca.Items.Count > 0)
            {
                buttonAggiornaPescata.IsEnabled = true;
                buttonEliminaPescata.IsEnabled = true;
            }
        }
    }
}
