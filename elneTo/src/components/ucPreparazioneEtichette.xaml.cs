/*
 * Lists, for the current landing, the species presentations still to be labelled and the label
 * batches already created. The user can open a species for label preparation or delete a batch.
 * The landing number is read from App.GB.codiceSbarco once, when the control is created, and
 * drives both list queries. Choosing a species copies its keys into App.GB globals and navigates
 * to the label detail view. Deleting a batch asks for confirmation, worded differently when its
 * labels were already printed, then reloads both lists, while the main view's "Indietro" message
 * returns to the labelling view.
 */
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlPreparazioneEtichette.xaml
    /// </summary>
    public partial class UserControlPreparazioneEtichette : UserControl
    {
        private DL_MV2JLSPE_PRO lspe_pro = new DL_MV2JLSPE_PRO();
        private DL_MV2J_LAN lan = new DL_MV2J_LAN();
        private DL_MV2J_ETI eti = new DL_MV2J_ETI();
        /// <summary>
        /// Parsed once by the field initializer, before the constructor body runs, so "007" becomes
        /// 7. A non-numeric landing code throws here.
        /// </summary>
        int progr = Convert.ToInt32(App.GB.codiceSbarco);
        DataSet dsLSpe_Pro = new DataSet();
        DataSet dsEti = new DataSet();

        public UserControlPreparazioneEtichette()
        {
            InitializeComponent();
            ((elneTo.Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false, false, false, false, false, "", "Preparazione etichette", "", "");
            App.GB.BackViewState = App.GB.ViewState;

            App.GB.ViewStateProvenienza = App.GB.ViewState;

            // Reset so the undersize flag is false unless prepara_Click sets it from a selected
            // row.
            App.GB.sottoTaglia = false;

        }

        public void MessageHandler(string message)
        {
            switch (message)
            {
                // This page sets no continue label, and the message is ignored.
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

        private void prepara_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItem is a DataRowView of the bound presentations table, and null means
            // nothing is selected.
            DataRowView selezionato = (DataRowView)listaSpeciePresentate.SelectedItem;
            if (selezionato == null)
            {
                MessageBoxEx.Show("Selezionare una specie da etichettare.", "Preparazione etichette", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            else
            {
                App.GB.progr_presentazione = selezionato["PROGR_SN"].ToString();
                // Writes back the parsed landing number, so a code such as "007" is stored as "7".
                App.GB.codiceSbarco = progr.ToString();
                App.GB.codiceSpecie = selezionato["COD_SPECIE"].ToString();
                App.GB.codiceAttrezzo = selezionato["GE"].ToString();
                App.GB.partita = selezionato["PARTITA"].ToString();
                // The cell is compared as an object with the string "1". A "1" string gives true,
                // while "0", DBNull or a numeric 1 give false.
                App.GB.sottoTaglia = ((selezionato["FLAG_SOTTOTAGLIA"].Equals("1")) ? true : false);
                // All the globals above are set before this navigation call.
                elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.DETTAGLIOETICHETTE, "GDB", "vs=", App.GB.pagina);
            }
        }

        private void listaSpeciePresentate_Loaded(object sender, RoutedEventArgs e)
        {
            caricaListaPresentazioniSbarco();
        }

        private void listaSpecieEtichettate_Loaded(object sender, RoutedEventArgs e)
        {
            caricaListaEtichettate();
        }

        private void buttonElimina_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Etichetta selezionata
                DataRowView etichettaSelezionata = (DataRowView)listaSpecieEtichettate.SelectedItem;
                if (etichettaSelezionata == null)
                {
                    MessageBoxEx.Show("Selezionare una partita di etichette.", "Preparazione etichette", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                }
                else
                {
                    // ID univoco in t_ETI
                    string id = etichettaSelezionata["PROGR_SN"].ToString();
                    // Both branches below replace None with the user's answer, and only OK leads
                    // to deletion.
                    MessageBoxResult YesOrNo = MessageBoxResult.None;

                    // Etichette stampate
                    if (eti.isStampata(id))
                    {
                        YesOrNo = MessageBoxEx.Show("Le etichette risultano già stampate. Sei sicuro di volerle cancellare?", "Conferma",
                                                    MessageBoxButton.OKCancel, MessageBoxImage.Question, TextAlignment.Center);

                    }

                    // Etichette non ancora stampate
                    else
                    {
                        YesOrNo = MessageBoxEx.Show("Sei sicuro di volerle cancellare le etichette selezionate?", "Conferma",
                                                     MessageBoxButton.OKCancel, MessageBoxImage.Question, TextAlignment.Center);
                    }

                    // Cancellazione etichette
                    if (YesOrNo == MessageBoxResult.OK)
                    {
                        // Both lists are reloaded so they reflect the deletion.
                        eti.cancellaEtichette(id);
                        caricaListaPresentazioniSbarco();
                        caricaListaEtichettate();
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from the printed check or the delete is shown as a message. The
                // lists are then not reloaded.
                MessageBoxEx.Show(ex.Message, "Preparazione etichette", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
        }

        private void caricaListaPresentazioniSbarco()
        {
            try
            {
                // Raw rows for the landing come from selectSenzaScarti and are filtered by
                // listaSpecieDaEtichettare before binding.
                dsLSpe_Pro = elneTo.businessLayer.Utility.listaSpecieDaEtichettare(lspe_pro.selectSenzaScarti(progr));
                // When the result has no tables, the list keeps its previous DataContext.
                if (dsLSpe_Pro.Tables.Count != 0)
                    listaSpeciePresentate.DataContext = dsLSpe_Pro;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Preparazione etichette", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
        }

        private void caricaListaEtichettate()
        {
            try
            {
                // Same pattern with the rows found in the label table for this landing, shaped by
                // listaSpecieEtichettate.
                dsEti = elneTo.businessLayer.Utility.listaSpecieEtichettate(lspe_pro.selectInEti(progr));
                if (dsEti.Tables.Count != 0)
                    listaSpecieEtichettate.DataContext = dsEti;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Preparazione etichette", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
        }
    }
}
