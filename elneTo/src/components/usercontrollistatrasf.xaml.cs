/*
 * Lists the tuna transfer declarations and lets the user add or delete one.
 * loadListaNotificheTrasferimenti binds the DataSet from rlc.select to the list and enables the
 * main view's Continua button only when the first table has rows. It runs when the list loads and
 * again after each delete. A delete goes through the four data-layer objects held as fields, and
 * Indietro returns to the DICHIARAZIONITONNOROSSO view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using elneTo.Views;
using elneTo.core;
using elneTo.Resources;
using elneTo.dataLayer.businessLayer;
using elneTo.dataLayer;
using elneTo.businessLayer;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlListaTrasf.xaml
    /// </summary>
    public partial class UserControlListaTrasf : UserControl
    {
        /// <summary>
        /// One data-layer object for each transfer table (RLC, RBTI, RBTI_CVT, RBTI_SPE), reused
        /// for every select and delete on this view.
        /// </summary>
        DL_MV2J_RLC rlc = new DL_MV2J_RLC();
        DL_MV2JRBTI rbt = new DL_MV2JRBTI();
        DL_MV2JRBTI_CVT cvt = new DL_MV2JRBTI_CVT();
        DL_MV2JRBTI_SPE spe = new DL_MV2JRBTI_SPE();

        public UserControlListaTrasf()
        {
            InitializeComponent();

            // Clears the global progressivoPescata whenever this list is opened.
            App.GB.progressivoPescata = "";

            MainView m = ((MainView)App.GB.pagina);
            m.AssegnaControllo().NewMessage += new Action<String>(MessageHandler);

            Webpart.SetupPagina(true, false, false, false, false, false, "", "Dichiarazione Trasferimento Tonno Rosso", "INVIA", "");
        }

        //funzione necessaria per gestire i parametri
        public void MessageHandler(String message)
        {
            // Continua is accepted but does nothing on this view; only Indietro navigates.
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
                //Cancella l'handler precedente per evitare loop.
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
            }
        }

        private void buttonAggiungiTrasferimento_Click(object sender, RoutedEventArgs e)
        {
            // A new transfer can be added only when haveSpecieABordo reports species for the
            // current GPS time; otherwise a message explains why.
            if (Utility.haveSpecieABordo(App.GB.gpsLocalTime))
                ViewState.getInstance().getViewState_STATIC(path.TRASFERIMENTOTONNO, "GDB", "vs=", App.GB.pagina);
            else
                MessageBoxEx.Show("Impossibile inserire un nuovo Trasferimento non avendo specie da trasferire.", "Dichiarazione Trasferimento Tonno Rosso", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                       TextAlignment.Center, "", "", "");
        }

        private void buttonEliminaTrasferimento_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItem is a DataRowView because the list is bound to a DataSet, and the cast
            // yields null when nothing is selected.
            var riga = (DataRowView)listBoxTrasferimenti.SelectedItem;

            if (riga == null)
                MessageBoxEx.Show("Selezionare una notifica di trasferimento.", "Dichiarazione Trasferimento Tonno Rosso", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                         TextAlignment.Center, "", "", "");

            else
            {
                MessageBoxResult r = MessageBoxEx.Show("Vuoi eliminare il trasferimento selezionato?", "Conferma", MessageBoxButton.YesNo, MessageBoxImage.Question,
                         TextAlignment.Center, "", "", "");
                if (r == MessageBoxResult.Yes)
                {
                    String IR = riga[0].ToString();
                    // The second column of the selected row holds the transfer progressive that
                    // keys every delete below.
                    String progrTrasf = riga[1].ToString();
                    //CANCELLO IN CASCATA IN TUTTE E 4 LE TABELLE DEL TRASFERIMENTO

                    //RBTI_CVT
                    cvt.delete(App.GB.ir, progrTrasf);
                    //RBTI_SPE
                    spe.delete(App.GB.ir, progrTrasf);
                    //RBTI
                    rbt.delete(App.GB.ir, progrTrasf);
                    //RLC
                    rlc.deleteByProgr(progrTrasf);

                    // Reloading rebinds the list and re-evaluates Continua, which turns off once
                    // the last transfer is gone.
                    loadListaNotificheTrasferimenti();
                }
            }
            // Delete is disabled after every attempt, including a cancelled one, and is re-enabled
            // only when the list regains focus while it has items.
            buttonEliminaTrasferimento.IsEnabled = false;
        }

        private void Indietro()
        {
            ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
        }

        private void listBoxTrasferimenti_Loaded(object sender, RoutedEventArgs e)
        {
            loadListaNotificheTrasferimenti();
        }

        private void loadListaNotificheTrasferimenti()
        {
            DataSet dsData = new DataSet();

            //load trasferimenti

            dsData = rlc.select(App.GB.tonnoRosso);

            // Both a DataSet with no tables and a first table with no rows leave Continua
            // disabled.
            if (dsData.Tables.Count != 0)
            {
                listBoxTrasferimenti.DataContext = dsData;

                if (dsData.Tables[0].Rows.Count != 0)
                {
                    //enable button continua
                    ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
                }
                else
                {
                    //transazione corrente vuota, disabilito continua
                    ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
                }
            }
            else
            {
                //transazione corrente vuota, disabilito continua
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            }
        }

        private void listBoxTrasferimenti_GotFocus(object sender, RoutedEventArgs e)
        {
            if (listBoxTrasferimenti.Items.Count > 0)
            {
                buttonEliminaTrasferimento.IsEnabled = true;
            }
        }
    }
}
