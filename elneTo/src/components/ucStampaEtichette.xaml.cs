/*
 * Shows the label batches of the current landing and either prints every label at once or opens
 * one batch's detail view. On load it queries the batches per lot, and listBox1 binds to them only
 * if at least one row came back. Printing fetches the labels for the landing and passes them to
 * UtilityPdf. When the PDF is reported as generated it deletes the .png files in the labels
 * folder, and it then returns to the labelling view. The main view's "Indietro" message also
 * returns there.
 */
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.pdf;
using elneTo.Resources;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlStampaEtichette.xaml
    /// </summary>
    public partial class UserControlStampaEtichette : UserControl
    {
        private DataSet dsStampa = new DataSet();
        private DataSet dsPartiteEtichette = new DataSet();
        List<DataRowView> listSel = new List<DataRowView>();
        DL_MV2JLSPE_PRO lspe_pro = new DL_MV2JLSPE_PRO();

        public UserControlStampaEtichette()
        {
            InitializeComponent();
            ((elneTo.Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false, false, false, false, false, "", "Stampa Etichette", "", "");
        
        App.GB.BackViewState = App.GB.ViewState;
        }

        public void MessageHandler(string message)
        {
            switch (message)
            {
                case "Continua":
                    break;

                case "Indietro":
                    Indietro();
                    break;

                case "Aux":
                    break;

                case "Unload":
                    // Detaches from the parent page's control on unload; with no parent page the
                    // handler stays attached.
                    if (App.GB.paginaPadre != null)
                        ((elneTo.Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                    break;

                default:
                    break;
            }
        }

        private void Indietro()
        {
            elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.ETICHETTATURA, "GDB", "vs=", App.GB.pagina);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // If this throws, the message is shown and dsPartiteEtichette keeps the empty
                // DataSet from its initializer, so listBox1 is not bound.
                dsPartiteEtichette = new DL_MV2J_ETI().selectListaEtichettePerPartita(Convert.ToInt32(App.GB.codiceSbarco), "");
            }

            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }

        }

        private void stampaTutte_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                dsStampa = new DL_MV2J_ETI().selectListaEtichette(Convert.ToInt32(App.GB.codiceSbarco), "", "");
            }

            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }


            UtilityPdf pdf = new UtilityPdf(dsStampa);
            // creaEtichetta returns a message string, and success is recognised only by an exact
            // match with the text below.
            string check = pdf.creaEtichetta();

            if (check.Equals("Pdf generato correttamente"))
            {
                // Only files directly inside pathEtichette are listed. The case-sensitive EndsWith
                // leaves names such as "a.PNG" in place.
                string[] files = Directory.GetFiles(App.GB.pathEtichette);
                foreach (string s in files)
                    if (s.EndsWith(".png")) File.Delete(s);
            }

            else if (!check.Equals("Pdf generato correttamente"))
            {
                // Any other returned text is reported as a printer error.
                MessageBoxEx.Show("Errore nella stampa. Verificare stampante.", "Stampa Etichette", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }

            // The view returns to labelling whether or not the PDF was generated.
            elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.ETICHETTATURA, "GDB", "vs=", App.GB.pagina);
        }

        private void dettaglio_Click(object sender, RoutedEventArgs e)
        {
            DataRowView etichettaSelezionata = (DataRowView)listBox1.SelectedItem;
            if (etichettaSelezionata == null)
            {
                MessageBoxEx.Show("Selezionare una partita di etichette.", "Stampa Etichette", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            else
            {
                // The chosen batch's PROGR_SN is stored before navigating to its detail view.
                App.GB.progr_presentazione = etichettaSelezionata["PROGR_SN"].ToString();

                elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.STAMPAETICHETTEDETTAGLIOPARTITA, "GDB", "vs=", App.GB.pagina);
            }
        }

        private void listBox1_Loaded(object sender, RoutedEventArgs e)
        {
            // Binds only when the load returned at least one row; otherwise the list keeps its
            // current DataContext.
            if (dsPartiteEtichette.Tables.Count != 0 && dsPartiteEtichette.Tables[0].Rows.Count != 0)
            {
                listBox1.DataContext = dsPartiteEtichette;
            }
        }

        private void listBox1_GotFocus(object sender, RoutedEventArgs e)
        {
            // Both buttons are enabled once the list has items and receives focus, and this
            // handler never disables them.
            if (listBox1.HasItems)
            {
                button4.IsEnabled = true;
                button3.IsEnabled = true;
            }
        }
    }
}
