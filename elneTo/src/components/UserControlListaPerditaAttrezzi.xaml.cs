/*
 * Shows two lists, gear on board and gear declared lost, and lets the user declare a loss, update
 * one or delete one. Declaring or updating copies the selected row's fields into App.GB and
 * navigates to PERDITAATTREZZO; the update path also sets the partial-gear flag and
 * attrezzoPerditaInserito. Deleting removes the loss record, calls updateFlagPerdita on two
 * data-layer classes and reloads both lists. Main view commands arrive through MessageHandler,
 * subscribed in the constructor, and Back picks its destination from App.GB.correzione and
 * App.GB.tonnoRosso.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using elneTo.core;
using elneTo.dataLayer;
using System.Data;
using elneTo.businessLayer;
using elneTo.Views; 

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlListaPerditaAttrezzi.xaml
    /// </summary>
    public partial class UserControlListaPerditaAttrezzi : UserControl
    {
        /// <summary>
        /// Created once per control and shared by the two load methods and the delete handler.
        /// </summary>
        private DL_MV2JFGEA fgea = new DL_MV2JFGEA();
        private DL_MV2JFGLS fgls = new DL_MV2JFGLS();

        public UserControlListaPerditaAttrezzi()
        {
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += this.MessageHandler;
            if (App.GB.correzione)
                Webpart.SetupPagina(true, false, false, false, false, false, "", "Dichiarazione di Perdita Attrezzi", "", "");
            else
                Webpart.SetupPagina(true, false, false, false, false, false, "", "Dichiarazione di Perdita Attrezzi", "", "");
        }
        /// <summary>
        /// Only "Indietro" and "Unload" act; "Continua", "Aux" and any other string leave the
        /// screen as it is.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
              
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
        /// <summary>
        /// Binds only when the DataSet has at least one table; otherwise the previous DataContext
        /// stays in place.
        /// </summary>
        private void caricaListaBordo()
        {
            DataSet attrezziABordo = Utility.listaAttrezziABordo(fgea.listaAttrezziABordo());
            if (attrezziABordo.Tables.Count != 0)
                listaAttrezziBordo.DataContext = attrezziABordo;
        }
        /// <summary>
        /// Same rule as caricaListaBordo: with no tables the loss list keeps its previous
        /// DataContext.
        /// </summary>
        private void caricaListaPerdita()
        {
            DataSet attrezziPersi = Utility.listaAttrezziPerduti(fgls.selectAttrezziPerduti());
            if (attrezziPersi.Tables.Count != 0)
                listaAttrezziPersi.DataContext = attrezziPersi;
        }

        private void listaAttrezziPersi_Loaded(object sender, RoutedEventArgs e)
        {
            caricaListaPerdita();
        }

        private void listaAttrezziBordo_Loaded(object sender, RoutedEventArgs e)
        {
            caricaListaBordo();
        }
        private void buttonPerdita_Click(object sender, RoutedEventArgs e)
        {
            DataRowView attrezzoABordo = (DataRowView)listaAttrezziBordo.SelectedItem;
            if (attrezzoABordo == null)
                MessageBoxEx.Show("Selezionare un attrezzo.",
                "Dichiarazione di Perdita Attrezzi", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            else
            {
                // PROGR, PROGR_GEA and GE of the selected row are stored as the operation, gear
                // progressive and gear code for the loss screen.
                App.GB.codicePescataPerdita = attrezzoABordo["PROGR"].ToString();
                App.GB.progrAttrezzoPerdita = attrezzoABordo["PROGR_GEA"].ToString();
                App.GB.codiceAttrezzoPerdita = attrezzoABordo["GE"].ToString();
                // DENOM and VALORI are joined with no separator, so "Rete" and "12" give "Rete12".
                App.GB.nomeAttrezzoPerdita = attrezzoABordo["DENOM"].ToString() + attrezzoABordo["VALORI"].ToString();
                // The array order is ME, TL, QG; buttonElimina_Click passes the same three columns
                // in the same order.
                App.GB.caratteristicheAttrezzoPerduto = new string[] { attrezzoABordo["ME"].ToString(), attrezzoABordo["TL"].ToString(), attrezzoABordo["QG"].ToString() };
                // Unlike buttonAggiorna_Click, this path leaves App.GB.attrezzoParz and
                // App.GB.attrezzoPerditaInserito unchanged.
                core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.PERDITAATTREZZO, "GDB", "vs=", App.GB.pagina);
            }
            
        }

        private void buttonAggiorna_Click(object sender, RoutedEventArgs e)
        {
            DataRowView attrezzoPerso = (DataRowView)listaAttrezziPersi.SelectedItem;
            if (attrezzoPerso == null)
                MessageBoxEx.Show("Selezionare un attrezzo.",
                "Dichiarazione di Perdita Attrezzi", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            else
            {
                App.GB.codicePescataPerdita = attrezzoPerso["PROGR"].ToString();
                App.GB.progrAttrezzoPerdita = attrezzoPerso["PROGR_GEA"].ToString();
                App.GB.codiceAttrezzoPerdita = attrezzoPerso["GE"].ToString();
                App.GB.nomeAttrezzoPerdita = attrezzoPerso["DENOM"].ToString() + attrezzoPerso["VALORI"].ToString();
                App.GB.caratteristicheAttrezzoPerduto = new string[] { attrezzoPerso["ME"].ToString(), attrezzoPerso["TL"].ToString(), attrezzoPerso["QG"].ToString() };
                // These two assignments are the only values that set this path apart from
                // buttonPerdita_Click before the same PERDITAATTREZZO screen opens.
                App.GB.attrezzoParz = attrezzoPerso["FLAG_ATTREZZOPARZ"].ToString();
                App.GB.attrezzoPerditaInserito = true;
                core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.PERDITAATTREZZO, "GDB", "vs=", App.GB.pagina);
            }
        }

        private void buttonElimina_Click(object sender, RoutedEventArgs e)
        {
            DataRowView attrezzoPerso = (DataRowView)listaAttrezziPersi.SelectedItem;
            if (attrezzoPerso == null)
                MessageBoxEx.Show("Selezionare un attrezzo.",
                "Dichiarazione di Perdita Attrezzi", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            else
            {
                MessageBoxResult hasConfirm = MessageBoxEx.Show("Vuoi eliminare l'attrezzo selezionato?", "Conferma", MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (hasConfirm == MessageBoxResult.Yes)
                {
                    // The gear code is read before the delete because both updateFlagPerdita calls
                    // need it.
                    string codiceAttrezzo = attrezzoPerso["GE"].ToString();
                    // The loss record is removed by App.GB.ir and the row's PROGR_GEA.
                    fgls.delete(App.GB.ir, attrezzoPerso["PROGR_GEA"].ToString());
                    DL_MV2JDGEA dl_mv2jdgea = new DL_MV2JDGEA();
                    // Both updateFlagPerdita calls pass null together with GE, cf, ir and
                    // ME/TL/QG; the DL_MV2JFGEA call also takes PROGR to pick the operation.
                    dl_mv2jdgea.updateFlagPerdita(codiceAttrezzo, App.GB.cf, App.GB.ir, null, attrezzoPerso["ME"].ToString(), attrezzoPerso["TL"].ToString(), attrezzoPerso["QG"].ToString());
                    DL_MV2JFGEA dl_mv2jfgea = new DL_MV2JFGEA();
                    dl_mv2jfgea.updateFlagPerdita(codiceAttrezzo, App.GB.cf, App.GB.ir, null, attrezzoPerso["ME"].ToString(), attrezzoPerso["TL"].ToString(), attrezzoPerso["QG"].ToString(), attrezzoPerso["PROGR"].ToString());
                    // Both lists are reloaded because the delete and the flag updates touch the
                    // data behind each.
                    caricaListaBordo();
                    caricaListaPerdita();
                }

            }

            // Runs after every outcome, including a declined confirmation: Delete and Update stay
            // enabled only while the loss list has rows.
            if (listaAttrezziPersi.Items.Count > 0)
            {
                buttonElimina.IsEnabled = true;
                buttonAggiorna.IsEnabled = true;
            }
            else
            {
                buttonElimina.IsEnabled = false;
                buttonAggiorna.IsEnabled = false;
            }

        }
        private void Indietro()
        {

            // correzione leads to OPERAZIONI; otherwise tonnoRosso equal to "1" leads to
            // DICHIARAZIONITONNOROSSO, and anything else to DICHIARAZIONI.
            if (App.GB.correzione)//Restituisco la normale vista 
                core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
            else if (App.GB.tonnoRosso.Equals("1")) {
                core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
            }
            else
            {
                //Torno ai pulsanti impostati
                core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.DICHIARAZIONI, "GDB", "vs=", App.GB.pagina);
            }
        }

        /// <summary>
        /// The focus handlers only enable buttons and never disable them; with an empty list they
        /// change nothing.
        /// </summary>
        private void listaAttrezziBordo_GotFocus(object sender, RoutedEventArgs e)
        {
            if (listaAttrezziBordo.Items.Count > 0)
            {
                buttonPerdita.IsEnabled = true;
            }
        }

        private void listaAttrezziPersi_GotFocus(object sender, RoutedEventArgs e)
        {
            if(listaAttrezziPersi.Items.Count > 0)
            {
                buttonElimina.IsEnabled = true;
                buttonAggiorna.IsEnabled = true;
            }
        }

        private void listaAttrezziBordo_LostFocus(object sender, RoutedEventArgs e)
        {
            if (listaAttrezziBordo.Items.Count > 0)
            {
                buttonPerdita.IsEnabled = true;
            }
        }

        /// <summary>
        /// This is the only place in this control that enables the main view's Continue button.
        /// </summary>
        private void listaAttrezziPersi_LostFocus(object sender, RoutedEventArgs e)
        {
            if (listaAttrezziPersi.Items.Count > 0)
            {
                buttonElimina.IsEnabled = true;
                buttonAggiorna.IsEnabled = true;
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            }
        }
    }
}
