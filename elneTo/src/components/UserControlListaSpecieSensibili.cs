/*
 * Lists the sensitive species recorded for the current catch (App.GB.progressivoPescata) and lets
 * the user add, edit or delete them. Add and edit write the chosen row's values into App.GB fields
 * and then open the SPECIESENSIBILI view. Delete runs here and rebinds the list. The main view's
 * commands arrive through MessageHandler. "Continua" runs Conferma, which clears the catch flags
 * and picks the next view from correzione and tonnoRosso. "Indietro" picks the previous view from
 * the isNavePartner and isAttrezzoGesGer flags.
 */
namespace elneTo.components
{
    using elneTo.businessLayer;
    using elneTo.core;
    using elneTo.dataLayer;
    using elneTo.Resources;
    using System;
    using System.Data;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for UserControlListaSpecieSensibili.xaml
    /// </summary>
    public partial class UserControlListaSpecieSensibili : UserControl
    {

        /// <summary>
        /// Holds the data set currently bound to listBox1. It is replaced on load and after each
        /// delete.
        /// </summary>
        private DataSet ds;
        /// <summary>
        /// Reads the sensitive-species list and deletes entries from it.
        /// </summary>
        DL_MV2JFSPE fspe = new DL_MV2JFSPE();
        /// <summary>
        /// Answers the partner-vessel and gear questions about the current catch in
        /// UserControl_Loaded.
        /// </summary>
        DL_MV2J_FAR far = new DL_MV2J_FAR();

        public UserControlListaSpecieSensibili()
        {
            InitializeComponent();
            App.GB.BackViewState = App.GB.ViewState;
            ((Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            // In correction mode the back button is hidden. In both modes Continua is shown and
            // then explicitly enabled.
            if (App.GB.correzione)
                Webpart.SetupPagina(false, false, false, true, false, false,"", "Dichiarazione di Operazione di Pesca");
            else
                Webpart.SetupPagina(true, false, false, true, false, false,"", "Dichiarazione di Operazione di Pesca");

            ((Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
        }

        /// <summary>
        /// "Continua" confirms and moves forward, "Indietro" goes back, and "Unload" detaches this
        /// handler. "Aux" is ignored.
        /// </summary>
        public void MessageHandler(string message)
        {
            switch (message)
            {
                case "Continua":
                    Conferma();
                    break;
                case "Indietro":
                    Indietro();
                    break;
                case "Aux":  
                    break;
                case "Unload":
                    // L'handler viene "distrutto" perchè così vede l'Evento della cmd solo l'ultimo handler del frame, altrimenti continua ad ascoltare sulla Istance di myPageInstance
                    if (App.GB.paginaPadre != null)
                        ((Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
                    break;
                default:
                    break;
            }
            return;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Both checks use the same catch number. Together they decide the back button's look
            // and whether Add is allowed.
            bool isPescataConNavePartner = far.isPescataConNavePartner(App.GB.progressivoPescata);
            bool isPescataConAttrezzoGesGer = far.isPescataConAttrezzoGesGer(App.GB.progressivoPescata);
            // sottoTaglia is reset to false every time this screen loads.
            App.GB.sottoTaglia = false;
            // The back button stays at full opacity only when the catch has both a partner vessel
            // and GesGer gear. Otherwise AbilitaIndietro dims it to half opacity. SetupPagina in
            // the constructor had already reset it to full opacity.
            if (isPescataConAttrezzoGesGer & isPescataConNavePartner)
                Webpart.AbilitaIndietro(true);
            else
                Webpart.AbilitaIndietro(false);

            // An exception from estraiRecupero is not caught here and leaves this handler.
            DataSet ds = estraiRecupero(App.GB.ir, App.GB.progressivoPescata);
            // With GesGer gear, Add is enabled only if table 0 of the recovery query has at least
            // one row. Without that gear, Add is always enabled.
            if (isPescataConAttrezzoGesGer)
            {
                if (ds.Tables[0].Rows.Count > 0)
                    buttonAggiungi.IsEnabled = true;
                else
                    buttonAggiungi.IsEnabled = false;
            }
            else
            {
                buttonAggiungi.IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns the DL_MV2JFGEA_GER.select result for the given catch.
        /// </summary>
        private DataSet estraiRecupero(string ir, string progr)
        {
            DataSet dsRecupero = new DataSet();
            try
            {
                DL_MV2JFGEA_GER fgeaGer = new DL_MV2JFGEA_GER();
                dsRecupero = fgeaGer.select(ir, progr);

            }
            catch (Exception ex)
            {
                // Wraps any failure in a new Exception that carries only the original message
                // text. The original exception is not attached as the inner exception.
                throw new Exception("Errore durante il recupero del recupero dell'attrezzo.  Errore:" + ex.Message);
            }
            return dsRecupero;

        }

        /// <summary>
        /// Binds the whole data set as the list's DataContext. Any load error is shown to the user
        /// with the full exception text, and the list keeps its previous binding.
        /// </summary>
        private void listBox1_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //FSPE sensibili (view)
                ds = fspe.selectSpecieSensibili(App.GB.progressivoPescata);
                if (ds.Tables.Count != 0)
                {
                    listBox1.DataContext = ds;
                }
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(string.Format("Errore di caricamento dei dati delle Specie sensibili pescate.\n{0}", err), "Specie sensibili", MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center);
            }
        }

        /// <summary>
        /// The checks are made in order: partner vessel first, then GesGer gear, and otherwise the
        /// catch-edit view. For example, when both flags are true, the partner list wins.
        /// </summary>
        private void Indietro()
        {
            if (App.GB.isNavePartner)
            {
                ViewState.getInstance().getViewState_STATIC(path.LISTAPARTNER, "GDB", "vs=", App.GB.pagina);
            }
            else
            {
                if (App.GB.isAttrezzoGesGer)
                {
                    ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATEGESGER, "GDB", "vs=", App.GB.pagina);
                }
                else
                {
                    ViewState.getInstance().getViewState_STATIC(path.MODIFICAPESCATA, "GDB", "vs=", App.GB.pagina);
                }

            }

        }

        private void Conferma()
        {
            // The three flags and the last-species variables are cleared before navigating, so the
            // next catch does not inherit them.
            App.GB.isNavePartner = false;
            App.GB.isAttrezzoGesGer = false;
            App.GB.isModificaPescata = false;
            Utility.resettaVaribiliUltimaSpecie();
            if (App.GB.correzione)
            {
                ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
            }
            else
            {
                // tonnoRosso is compared as text: only "0" opens the ordinary catch list. Any
                // other string, including empty, opens the bluefin tuna list.
                if (App.GB.tonnoRosso == "0")
                {
                    ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATE, "GDB", "vs=", App.GB.pagina);
                }
                else
                {
                    ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATETONNOROSSO, "GDB", "vs=", App.GB.pagina);
                }
            }
        }

        private void buttonAggiungi_Click(object sender, RoutedEventArgs e)
        {
            // Clears the species fields so that the SPECIESENSIBILI view starts with an empty
            // entry.
            App.GB.nomeSpecie = "";
            App.GB.codiceSpecie = "";
            App.GB.codiceSpecie = "";
            App.GB.statoSpecie = "";
            App.GB.azioneSpecie = "";
            App.GB.pesoSpecie = "";
            App.GB.numEsemplariSpecieSensibile = "";
            App.GB.lunghezzaSpecieSensibile = "";
            App.GB.targhettaSpecieSensibile = "";
            App.GB.codiceTarghettaSpecieSensibile = "";
            App.GB.idSpecieSensibile = "";
            App.GB.trapLineSpecieSensibile = "";

            ViewState.getInstance().getViewState_STATIC(path.SPECIESENSIBILI, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Copies the selected row into App.GB by column position, then opens the same edit view
        /// with aggiornaSpecie set.
        /// </summary>
        private void buttonAggiorna_Click(object sender, RoutedEventArgs e)
        {
            DataRowView castrati = (DataRowView)listBox1.SelectedItem;

            if (castrati == null)
            {
                MessageBoxEx.Show("Selezionare una Specie Sensibile.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Information, TextAlignment.Center);
            }
            else
            {
                // The positions must match the column order of the view returned by
                // selectSpecieSensibili: 0 id, 2 code, 3 weight, 4 count, 5 length, 6 state, 8 and
                // 9 tag, 13 trap line, 14 action.
                App.GB.idSpecieSensibile = castrati[0].ToString();
                App.GB.codiceSpecie = castrati[2].ToString();
                App.GB.statoSpecie = castrati[6].ToString();
                App.GB.pesoSpecie = castrati[3].ToString();
                App.GB.numEsemplariSpecieSensibile = castrati[4].ToString();
                App.GB.lunghezzaSpecieSensibile = castrati[5].ToString();
                App.GB.targhettaSpecieSensibile = castrati[8].ToString();
                App.GB.codiceTarghettaSpecieSensibile = castrati[9].ToString();
                App.GB.trapLineSpecieSensibile = castrati[13].ToString();
                App.GB.azioneSpecie = castrati[14].ToString();
                App.GB.aggiornaSpecie = true;

                ViewState.getInstance().getViewState_STATIC(path.SPECIESENSIBILI, "GDB", "vs=", App.GB.pagina);
            }
        }

        /// <summary>
        /// Deletes the selected row only after a Yes answer, then reloads the list for the current
        /// catch.
        /// </summary>
        private void buttonElimina_Click(object sender, RoutedEventArgs e)
        {
            DataRowView castrati = (DataRowView)listBox1.SelectedItem;

            if (castrati == null)
                MessageBoxEx.Show("Selezionare una Specie Sensibile.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Information, TextAlignment.Center);
            else
            {
                MessageBoxResult result = MessageBoxEx.Show("Vuoi eliminare la Specie Sensibile selezionata?", "Dichiarazione di Operazione di Pesca", MessageBoxButton.YesNo, MessageBoxImage.Question, TextAlignment.Center);
                if (result == MessageBoxResult.Yes)
                {
                    // The delete is keyed by the row's first two columns.
                    fspe.deleteSensibile(castrati[0].ToString(), castrati[1].ToString());
                    ds = fspe.selectSpecieSensibili(App.GB.progressivoPescata);
                    if (ds.Tables.Count != 0)
                        listBox1.DataContext = ds;
                }
            }
            // This runs after every click, including No or no selection. Both edit buttons follow
            // the list's item count, so an empty list disables them.
            if (listBox1.Items.Count > 0)
            {
                buttonAggiorna.IsEnabled = true;
                buttonElimina.IsEnabled = true;
            }
            else
            {
                buttonAggiorna.IsEnabled = false;
                buttonElimina.IsEnabled = false;
            }
        }

        /// <summary>
        /// Focus changes can only enable the edit buttons; they never disable them.
        /// </summary>
        private void listBox1_GotFocus(object sender, RoutedEventArgs e)
        {
            if (listBox1.Items.Count > 0)
            {
                buttonAggiorna.IsEnabled = true;
                buttonElimina.IsEnabled = true;
            }
        }

        private void listBox1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (listBox1.Items.Count > 0)
            {
                buttonAggiorna.IsEnabled = true;
                buttonElimina.IsEnabled = true;
            }
        }
    }

}
