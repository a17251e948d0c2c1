/*
 * A WPF reprint view loads the labels of the current landing code and presentation with filter "R"
 * and binds them to listBox1. Reprinting the selection loads each selected label by ID, merges the
 * results into one DataSet and passes it to UtilityPdf. Reprinting all passes the whole loaded
 * list instead. After a successful PDF the .png files in the label folder are deleted; any other
 * result shows a printer error. Main-view commands arrive through NewMessage, and only "Indietro"
 * and "Unload" act.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using elneTo.Resources;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.pdf;

namespace elneTo.components
{
    public partial class UserControlRistampaEtichetteDettaglio : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Labels listed for reprint, filled on load and bound to the list box.
        /// </summary>
        private DataSet dsPartiteEtichette = new DataSet();
        /// <summary>
        /// Data for the selected labels, rebuilt on each selection print.
        /// </summary>
        private DataSet dsStampa = new DataSet();
        /// <summary>
        /// Snapshot of the list box selection taken at click time.
        /// </summary>
        private List<DataRowView> listSel = new List<DataRowView>();
        
        public UserControlRistampaEtichetteDettaglio()
        {
            InitializeComponent();
            ((elneTo.Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            elneTo.core.Webpart.SetupPagina(true, true, false, false, false, false, "", "Ristampa Etichette", "", "");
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
            // Returns to the reprint list view.
            ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.RISTAMPAETICHETTE, "GDB", "vs=", App.GB.pagina);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Convert.ToInt32 throws on a non-numeric landing code. The message is shown and
                // the list stays the empty DataSet from the field initializer.
                dsPartiteEtichette = new DL_MV2J_ETI().selectListaEtichette(Convert.ToInt32(App.GB.codiceSbarco), App.GB.progr_presentazione, "R");
            }
            catch(Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }

        private void stampa_Click(object sender, RoutedEventArgs e)
        {
            // Casting assumes every list item is a DataRowView from the bound DataSet.
            listSel = listBox1.SelectedItems.Cast<DataRowView>().ToList();
            if (listSel.Count > 0)
            {
                //Gestione stampa partita dati
                try
                {
                    for (int i = 0; i < listSel.Count; i++)
                    {
                        DataRowView r = listSel[i];
                        DataSet d = new DL_MV2J_ETI().select(Convert.ToInt32(r["ID"]));
                        // The first label's DataSet becomes dsStampa. Each later one is merged
                        // into its first table, so the table structure comes from the first
                        // selected label.
                        if (i == 0)
                            dsStampa = d;
                        else
                            dsStampa.Tables[0].Merge(d.Tables[0]);
                    }
                }
                catch (Exception ex)
                {
                    MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    return;
                }
                // Builds the PDF from whatever dsStampa holds. It is reached only when every
                // load above succeeded.
                UtilityPdf ut = new UtilityPdf(dsStampa);
                string result = ut.creaEtichetta();
                // Only this exact success text from creaEtichetta counts as success.
                if (result.Equals("Pdf generato correttamente"))
                {
                    // Removes the .png files left in the label folder and keeps all other files.
                    string[] tempFiles = Directory.GetFiles(App.GB.pathEtichette);
                    foreach (string tempFile in tempFiles)
                    {
                        if (tempFile.EndsWith(".png"))
                            File.Delete(tempFile);
                    }
                }
                else if (!result.Equals("Pdf generato correttamente"))
                {
                    MessageBoxEx.Show("Errore nella stampa. Verificare stampante.", "Ristampa Etichette", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                }
            }
            else
            {
                MessageBoxEx.Show("Selezionare un'etichetta da ristampare.", "Ristampa Etichette", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }
        private void stampaTutte_Click(object sender, RoutedEventArgs e)
        {
            // Prints the list exactly as loaded. If loading failed, this is the empty DataSet.
            UtilityPdf ut = new UtilityPdf(dsPartiteEtichette);
            string result = ut.creaEtichetta();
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
                MessageBoxEx.Show("Errore nella stampa. Verificare stampante.", "Ristampa Etichette", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }

        private void listBox1_Loaded(object sender, RoutedEventArgs e)
        {
            // Binds only when the first table has at least one row, so an empty result leaves
            // DataContext unset.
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
