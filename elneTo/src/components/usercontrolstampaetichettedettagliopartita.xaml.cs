/*
 * A WPF print view lists the labels of the current landing code and presentation grouped by
 * quantity. "Print all" loads the full label list and prints it through UtilityPdf, deletes the
 * .png files after success, and returns to the print list view. "Detail" copies fields of the
 * selected group into App.GB and opens the detail view for it. Main-view commands arrive through
 * NewMessage, and only "Indietro" and "Unload" act.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.pdf;


namespace elneTo.components
{
    public partial class UserControlStampaEtichetteDettaglioPartita : System.Windows.Controls.UserControl
    {
        private List<DataRowView> listSel = new List<DataRowView>();
        /// <summary>
        /// Replaced on each "print all". If that load throws, the message is shown and printing
        /// goes on with the previous content, which starts out as an empty DataSet.
        /// </summary>
        private DataSet dsStampa = new DataSet();
        /// <summary>
        /// Quantity-grouped list bound to listBox1 on load.
        /// </summary>
        private DataSet dsPartiteEtichette = new DataSet();

        public UserControlStampaEtichetteDettaglioPartita()
        {
            InitializeComponent();
            ((elneTo.Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            elneTo.core.Webpart.SetupPagina(true, false, false, false, false, false, "", "Stampa Etichette", "", "");
            // Stores the current view state as the back state for this view.
            App.GB.BackViewState = App.GB.ViewState;
        }

        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
                return;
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
                if (App.GB.paginaPadre != null) ((elneTo.Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                return;
            }


        }
        private void Indietro()
        {
            // Returns to the print list view.
            ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.STAMPAETICHETTE, "GDB", "vs=", App.GB.pagina);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loads with an empty filter, unlike the reprint view's "R".
                dsPartiteEtichette = new DL_MV2J_ETI().selectListaEtichettePerQTA(Convert.ToInt32(App.GB.codiceSbarco), App.GB.progr_presentazione, "");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }

        }

        private void stampaTutte_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loads the ungrouped label list for the same landing code and presentation.
                dsStampa = new DL_MV2J_ETI().selectListaEtichette(Convert.ToInt32(App.GB.codiceSbarco), App.GB.progr_presentazione, "");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            UtilityPdf ut = new UtilityPdf(dsStampa);
            string result = ut.creaEtichetta();
            // Only this exact success text from creaEtichetta counts as success. Afterwards the
            // .png files in the label folder are deleted.
            if (result.Equals("Pdf generato correttamente"))
            {
                string[] tempFiles = Directory.GetFiles(App.GB.pathEtichette);
                foreach (string tempFile in tempFiles)
                {
                    if (tempFile.EndsWith(".png"))
                        File.Delete(tempFile);
                }
            }
            else if (!result.Equals("Pdf generato correttamente"))
            {
                MessageBoxEx.Show("Errore nella stampa. Verificare stampante.", "Stampa Etichette", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            // Navigates back after printing whether or not it succeeded.
            ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.STAMPAETICHETTE, "GDB", "vs=", App.GB.pagina);
        }

        private void dettaglioStampa_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItem is null when nothing is selected, which the check below handles.
            DataRowView myRow = (DataRowView)listBox1.SelectedItem;
            if(myRow == null)
            {
                MessageBoxEx.Show("Selezionare un'etichetta!", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            else
            {
                // Overwrites the shared presentation number with the row's PROGR_SN. Later loads
                // here and in the detail view use the new value.
                App.GB.progr_presentazione = myRow["PROGR_SN"].ToString();
                App.GB.qtaEtichettaMultipla = myRow["QTA"].ToString();
                App.GB.numeroEtichette = myRow["NUM"].ToString();
                // Summary line, for example "DESCR - 90 kg etichettati in contenitori da 30 kg"
                // when SUBTOT is 90 and QTA is 30.
                App.GB.sottoPartita = myRow["DESCR_SN_ITA"].ToString() + " - " + myRow["SUBTOT"].ToString() + " kg etichettati in contenitori da " + myRow["QTA"].ToString() + " kg";
                ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.STAMPAETICHETTEDETTAGLIO, "GDB", "vs=", App.GB.pagina);
            }
        }

        private void listBox1_Loaded(object sender, RoutedEventArgs e)
        {
            // Binds only when the first table has at least one row.
            if (dsPartiteEtichette.Tables.Count != 0 && dsPartiteEtichette.Tables[0].Rows.Count != 0)
            {
                listBox1.DataContext = dsPartiteEtichette;
            }
        }

        private void listBox1_GotFocus(object sender, RoutedEventArgs e)
        {
            // The two buttons are enabled the first time the list gets focus with items. This code
            // never disables them again.
            if (listBox1.HasItems)
            {
                button4.IsEnabled = true;
                button2.IsEnabled = true;
            }
        }
    }
}
