/*
 * Lists the gear declared for the current departure (App.GB.codicePartenza) and lets the user add,
 * update or delete entries before moving on to species. On load, the gear rows come from
 * dgea.selectAttrezzi, are passed through Utility.listaAttrezzi, and are bound as the list's
 * DataContext. The main view's Continua and Indietro buttons reach this control as strings through
 * MessageHandler, which the constructor subscribes. Adding and updating hand off to the
 * ATTREZZOPARTENZA view after setting shared App.GB fields. Deleting reloads the list from the
 * database. Gear that fgea.attrezzoUtilizzato reports as used in a catch can be neither updated
 * nor deleted.
 */
using System;
using System.Data;
using elneTo.businessLayer;
using elneTo.dataLayer;
using elneTo.core;
using System.Collections;
using elneTo.Resources;
using System.Windows;
using System.Windows.Controls;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlListaAttrezziPartenza.xaml
    /// </summary>
    public partial class UserControlListaAttrezziPartenza
    {
        private Hashtable caratteristicheAttrezzo = new Hashtable();
        /// <summary>
        /// Data-layer object shared by lstAttrezzi_Loaded and cmdElimina_Click, so listing and
        /// deleting go through the same instance.
        /// </summary>
        private DL_MV2JDGEA dgea = new DL_MV2JDGEA();
        /// <summary>
        /// Receives the reloaded gear set after a delete; lstAttrezzi_Loaded uses its own local
        /// DataSet instead.
        /// </summary>
        private DataSet ds = new DataSet();
        
        /// <summary>
        /// Wires this control to the main view's command messages and sets the page header; the
        /// subscription must exist before the user can press Continua or Indietro.
        /// </summary>
        public UserControlListaAttrezziPartenza()
        {
            this.InitializeComponent();
            //da fare per gestione stato "Indietro"
            App.GB.BackViewState = App.GB.ViewState;
            ((elneTo.Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(this.MessageHandler);
            // A tonnoRosso value of exactly "1" selects the bluefin-tuna title; any other value
            // gets the generic departure title, and the remaining SetupPagina arguments are
            // identical.
            if (App.GB.tonnoRosso.Equals ("1"))
                Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Partenza Tonno Rosso", "SPECIE", "");
            else
                Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Partenza", "SPECIE", "");
        }
        /// <summary>
        /// Dispatches commands sent as plain strings by the main view; a string other than the four
        /// handled here is ignored.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
                this.Conferma();
            }
            else if (message == "Indietro")
            {
                this.Indietro();
            }
            else if (message == "Aux")
            {
                return;
            }
            else if (message == "Unload")
            {
                // Removing a freshly created delegate works because delegates with the same target
                // and method compare equal; nothing is removed when paginaPadre is null.
                if (App.GB.paginaPadre != null)
                    ((elneTo.Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(this.MessageHandler);
            }
        }
        /// <summary>
        /// Requires at least one gear row; with an empty list the user is warned and the view does
        /// not change.
        /// </summary>
        private void Conferma()
        {
            if (lstAttrezzi.Items.Count == 0)
            {
                string message = "Inserire almeno un attrezzo";
                MessageBoxEx.Show(message, "Inserimento Attrezzi", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center, "", "","");
            }
            else
            {
                try
                {
                    // The trapline flag is stored before the confirmation and navigation, so it is
                    // already set when the species list opens.
                    App.GB.attrezzoConTrapline = Utility.isTrapLineLLD();
                    string message = "La 'Dichiarazione di Partenza' è stata correttamente inserita.";
                     
                    MessageBoxEx.Show(message, "Partenza", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information, System.Windows.TextAlignment.Center, "", "", "");
                    ViewState.getInstance().getViewState_STATIC(path.LISTASPECIEPARTENZA, "GDB", "vs=", App.GB.pagina);
                }
                catch (Exception e)
                {
                    // An exception from any step in the try block is shown as a message instead of
                    // propagating, so the control stays open.
                    MessageBoxEx.Show(e.Message, "Inserimento Attrezzi", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
                }
            }
        }
        /// <summary>
        /// Returns to the departure view, showing the success message only when at least one gear
        /// row exists.
        /// </summary>
        private void Indietro()
        {
            if (lstAttrezzi.Items.Count > 0)
            {
                string message = "La 'Dichiarazione di Partenza' è stata correttamente inserita.";
                
                MessageBoxEx.Show(message, "Partenza", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information, System.Windows.TextAlignment.Center, "", "", "");
            }
            // Clears the update-mode flag that cmdAggiorna_Click sets, so it does not carry over
            // after leaving this list.
            App.GB.aggiornaAttrezzi = false;
            ViewState.getInstance().getViewState_STATIC(path.PARTENZA, "GDB", "vs=", App.GB.pagina);
        }
        //Abilita il bottone di continua se sono stati inseriti degli attrezzi
        private void AbilitaContinua()
        {
            // Refresh re-reads the items view before the count check, so after a delete the
            // Continua button matches the reloaded list (0 rows disables it).
            lstAttrezzi.Items.Refresh();
            if (lstAttrezzi.Items.Count > 0)
            {
                ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            }
            else
            {
                ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            }
        } 
        //Aggiungi un attrezzo alla lista degli attrezzi
        private void cmdAggiungi_Click(object sender, RoutedEventArgs e)
        {
            // Add mode: the departure search flag is on and the species search flag is off, while
            // aggiornaAttrezzi keeps its current value.
            App.GB.cercaAttrezzoPartenza = true;
            App.GB.cercaAttrezzoSpeciePartenza = false;
            ViewState.getInstance().getViewState_STATIC(path.ATTREZZOPARTENZA, "GDB", "vs=", App.GB.pagina);
        }
        //Aggiorna le caratteristiche dell'attrezzo
        private void cmdAggiorna_Click(object sender, RoutedEventArgs e)
        {
            // A direct cast is used, so a null selection passes through to the check below, but a
            // selected item that is not a DataRowView would throw.
            DataRowView dr = (DataRowView)lstAttrezzi.SelectedItem;
            if (dr == null)
            {
                string message = "Selezionare un Attrezzo.";
                MessageBoxEx.Show(message, "Inserimento Attrezzi", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center, "", "", "");
            }
            else
            {
                //Se l'attrezzo è stato utilizzato in una pescata non può essere modificato
                DL_MV2JFGEA fgea = new DL_MV2JFGEA();
                // The GE, ME, QG and TL column values identify the gear for the usage check; if it
                // returns true, editing is refused.
                if (fgea.attrezzoUtilizzato(dr["GE"].ToString(),dr["ME"].ToString(),dr["QG"].ToString(),dr["TL"].ToString()))
                {
                    string message = "L'attrezzo è utilizzato in una pescata del viaggio in corso, non è possibile modificarlo.";
                    MessageBoxEx.Show(message, "Inserimento Attrezzi", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center, "", "", "");
                }
                else
                {
                    // Copies the selected row into App.GB fields before navigating; ToString turns
                    // a DBNull column into an empty string.
                    App.GB.progrAttrezzo = dr["PROGR_GEA"].ToString();
                    App.GB.nomeAttrezzo = dr["DENOM"].ToString();
                    App.GB.codiceAttrezzo = dr["GE"].ToString();
                    App.GB.dimMaglie = dr["ME"].ToString();
                    App.GB.qtaReti = dr["QG"].ToString();
                    App.GB.lungReti = dr["TL"].ToString();
                    //trapline
                    App.GB.lungBraccioTrapLine = dr["lun_braccio_trap_line"].ToString();
                    App.GB.numTrapLine = dr["num_trap_line"].ToString();
                    App.GB.usoTrapLine = dr["trap_line"].ToString();
                    App.GB.largAmi = dr["largh_ami"].ToString();
                    App.GB.lungAmi = dr["lungh_ami"].ToString();
                    App.GB.tipoMaglia = dr["tipo_maglia"].ToString();

                    // Update mode plus the same departure search flags as cmdAggiungi_Click.
                    App.GB.aggiornaAttrezzi = true;
                    App.GB.cercaAttrezzoPartenza = true;
                    App.GB.cercaAttrezzoSpeciePartenza = false;
                   

                    ViewState.getInstance().getViewState_STATIC(path.ATTREZZOPARTENZA, "GDB", "vs=", App.GB.pagina);
                }
            }
        }
        //Elimina un attrezzo dalla lista degli attrezzi
        private void cmdElimina_Click(object sender, RoutedEventArgs e)
        {
            // Same cast and null handling as in cmdAggiorna_Click.
            DataRowView dr = (DataRowView)lstAttrezzi.SelectedItem;
            if (dr == null)
            {
                string message = "Selezionare un Attrezzo.";
                MessageBoxEx.Show(message, "Inserimento Attrezzi", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center, "", "", "");
            }
            else
            {
                //Se l'attrezzo è stato utilizzato in una pescata non può essere eliminato
                DL_MV2JFGEA fgea = new DL_MV2JFGEA();
                // The same four-column usage check as for updates blocks deleting gear already
                // used in a catch.
                if (fgea.attrezzoUtilizzato(dr["GE"].ToString(),dr["ME"].ToString(),dr["QG"].ToString(), dr["TL"].ToString()))
                {
                    string message = "L'attrezzo è utilizzato in una pescata del viaggio in corso, non è possibile modificarlo.";
                    MessageBoxEx.Show(message, "Inserimento Attrezzi", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center, "", "", "");
                }
                else
                {
                    string message = "Vuoi eliminare l'attrezzo selezionato?";

                    // Only a Yes answer deletes; No closes the dialog and leaves the list
                    // unchanged.
                    var messageBox = MessageBoxEx.Show(message, "Inserimento Attrezzi", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.TextAlignment.Center, "", "", "");
                    {
                        if (messageBox == MessageBoxResult.Yes)
                        {
                            // Deletes by PROGR_GEA and then re-queries the database rather than
                            // removing the row locally, so the list shows the stored state.
                            dgea.delete(dr["PROGR_GEA"].ToString());

                            ds = Utility.listaAttrezzi(dgea.selectAttrezzi(App.GB.codicePartenza));
                            // The list is rebound only when at least one table comes back;
                            // otherwise the previous DataContext stays in place.
                            if (ds.Tables.Count != 0)
                                lstAttrezzi.DataContext = ds;

                            // The selection is gone after the rebind, so both buttons are disabled
                            // until the focus or selection handlers enable them again.
                            cmdAggiorna.IsEnabled = false;
                            cmdElimina.IsEnabled = false;



                        }
                    }
                   
                }
            }
            // Runs on every path, including a missing selection, a refusal or a No answer, so
            // Continua always reflects the current row count.
            this.AbilitaContinua();
        }
        private void lstAttrezzi_Loaded(object sender, RoutedEventArgs e)
        {
            DataSet ds;
            // Loads the departure's gear each time the list is loaded, using the same query as the
            // delete path.
            ds = Utility.listaAttrezzi(dgea.selectAttrezzi(App.GB.codicePartenza));
            if (ds.Tables.Count != 0)
            {
                lstAttrezzi.DataContext = ds;
                ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;

            }
            // A list that already has items also enables Continua.
            if (lstAttrezzi.HasItems == true)
            {
                ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;

            }



        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
   
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
      
        }

        /// <summary>
        /// Focus only enables the buttons; nothing here disables them when the list is empty.
        /// </summary>
        private void lstAttrezzi_GotFocus(object sender, RoutedEventArgs e)
        {
            if (lstAttrezzi.HasItems == true)
            {
                cmdElimina.IsEnabled = true;
                cmdAggiorna.IsEnabled = true;
                ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;

            }

        }

        private void lstAttrezzi_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The buttons are enabled even when the selection is cleared, which is why both click
        /// handlers check for a null selection.
        /// </summary>
        private void lstAttrezzi_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstAttrezzi.HasItems == true)
            {
                cmdElimina.IsEnabled = true;
                cmdAggiorna.IsEnabled = true;
            }

        }


    }
}
