/*
 * A WPF user control that splits the unlabelled part of a presented fish batch into label entries,
 * then saves them and can also print them as a PDF. The constructor reads the batch, the supplier
 * configuration, the gear name and the catch period, and works out the remaining weight and
 * specimen count. The add and delete handlers keep wtEtichettabile in step with the rows of
 * dsListaDettagli. controlloDati checks the totals before Salva_Click or SalvaEStampa_Click pass
 * everything to DL_MV2J_ETI.inserisciEtichette. App.GB carries the list, the remainder and the
 * combo choices to the multiple-label screen and back; etichettaMultipla marks that return trip.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.pdf;
using elneTo.Resources;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlDettaglioEtichette.xaml
    /// </summary>
    public partial class UserControlDettaglioEtichette : UserControl 
    {
        /// <summary>
        /// Label rows edited on screen, bound to listBox1. Its first table is either built here or
        /// taken from App.GB.dsLista on return from the multiple-label screen.
        /// </summary>
        DataSet dsListaDettagli = new DataSet();
        DataSet dsDettaglioZonaPesca = new DataSet();
        /// <summary>
        /// Only ever read, and only when it is non-empty, before being copied to App.GB.zonaPesca.
        /// </summary>
        String zonaPesca = "";
        DataTable table = new DataTable();
        /// <summary>
        /// Fixed lookup tables for the two combo boxes. Each pairs a display text (DENOM) with the
        /// code (CODE) that is saved.
        /// </summary>
        DataTable tableConservazione;
        DataTable tableMetodoProd;
        String conservazione = "";
        String metodoProd = "";
        /// <summary>
        /// Weight of the batch not yet labelled in earlier sessions. It is the upper bound checked
        /// by controlloDati.
        /// </summary>
        Decimal wtProParziale;
        /// <summary>
        /// Running remainder for this session. Adding a label subtracts its weight and deleting one
        /// adds it back.
        /// </summary>
        Decimal wtEtichettabile;
        /// <summary>
        /// Specimens still to label. It stays 0 when the batch has no NF value.
        /// </summary>
        int numParziale=0;
        String nomeFornitore = "";
        String indirizzoFornitore = "";
        String denominazioneAttrezzo = "";
        String numEsemplari = "";
        /// <summary>
        /// Computed once when the control is created and formatted as dd/MM/yyyy in it-IT, the same
        /// format used for the other dates passed to the save call.
        /// </summary>
        String dataSbarco = Utility.getDA_TI(App.GB.codiceSbarco, "MV2J_LAN").ToString("dd/MM/yyyy", new CultureInfo("it-IT"));
        String partita = "";
        DataSet dsPartita;
        DataSet dsConfig;
        String progr_Annuale;
        DataSet dsStampa = new DataSet();
        /// <summary>
        /// Passed as "0" to inserisciEtichette on every save from this control.
        /// </summary>
        String numStampe;
        DateTime[] periodoCattura;

        public UserControlDettaglioEtichette()
        {
            InitializeComponent();
            // Records the current view as the back target before this control's own setup runs.
            App.GB.BackViewState = App.GB.ViewState;

            ((Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<String>(MessageHandler);
            Webpart.SetupPagina(true, false, false, false, false, false, "", "Dettaglio etichette - Partita" + App.GB.partita, "", "");

            // On return from the multiple-label screen, the rows prepared so far are reused rather
            // than starting a new empty table.
            if (App.GB.etichettaMultipla)
                dsListaDettagli = App.GB.dsLista;
            else
            {
                // ID holds the display text shown in the list, QTA the weight, N_ESE the specimen
                // count and N_ETI the number of labels.
                table.Columns.Add("ID");
                table.Columns.Add("QTA");
                table.Columns.Add("N_ESE");
                table.Columns.Add("N_ETI");
                table.Columns.Add("CAP_CONT");
            
                dsListaDettagli.Tables.Add(table);
            }


            tableConservazione = new DataTable();
            tableConservazione.Columns.Add("DENOM");
            tableConservazione.Columns.Add("CODE");
            tableConservazione.Rows.Add(new object[] { "Prodotto fresco", "F" });
            tableConservazione.Rows.Add(new object[] { "Prodotto congelato", "C" });
            tableConservazione.Rows.Add(new object[] { "Prodotto scongelato", "D" });

            tableMetodoProd = new DataTable();
            tableMetodoProd.Columns.Add("DENOM");
            tableMetodoProd.Columns.Add("CODE");
            tableMetodoProd.Rows.Add(new object[] { "Pescato", "P" });
            tableMetodoProd.Rows.Add(new object[] { "Allevato", "A" });
            tableMetodoProd.Rows.Add(new object[] { "Pescato in acque dolci", "L" });

            partita = App.GB.partita;
            
            progr_Annuale = new DL_MV2J_ETI().selectProgrAnnuale(App.GB.partita);

            dsPartita = new DL_MV2J_FAO().selectSpeciePerEtichetta(App.GB.progr_presentazione);
            dsConfig = new DL_MV2J_CONFIG().select();
            denominazioneAttrezzo = new DL_UTILITY().getDescrizioneAttrezzo(App.GB.codiceAttrezzo);
            
            // Supplier name and address come from the first configuration row. They stay empty
            // when the configuration has no rows.
            if (dsConfig.Tables.Count != 0 && dsConfig.Tables[0].Rows.Count != 0)
            {
                nomeFornitore = dsConfig.Tables[0].Rows[0]["NOME_FORNITORE"].ToString() != null ? dsConfig.Tables[0].Rows[0]["NOME_FORNITORE"].ToString() : "";
                indirizzoFornitore = dsConfig.Tables[0].Rows[0]["INDIRIZZO_FORNITORE"].ToString() != null ? dsConfig.Tables[0].Rows[0]["INDIRIZZO_FORNITORE"].ToString() : "";

            }
            periodoCattura = Utility.periodoCattura(App.GB.codiceSbarco);
            
            numStampe = "0";

            // Subtracts the weight already labelled for this presentation from the batch weight.
            // For example, WT_PRO 120 with 45 kg already labelled gives 75.
            wtProParziale=Utility.ConverteToDecimal(dsPartita.Tables[0].Rows[0]["WT_PRO"]) - (decimal) new DL_MV2J_ETI().selectQTAEtichettato(App.GB.progr_presentazione);
            numEsemplari = dsPartita.Tables[0].Rows[0]["NF"].ToString();

            // With NF "10" and 4 specimens already labelled, numParziale becomes 6. An empty NF
            // skips this and leaves 0.
            if (!numEsemplari.Equals(""))
               numParziale =Convert.ToInt32(numEsemplari)- new DL_MV2J_ETI().selectNUMEtichettato(App.GB.progr_presentazione);
            // On return from the multiple-label screen, the remainder and specimen count saved in
            // App.GB replace the values just computed from the database.
            if (App.GB.etichettaMultipla)
            {
                qta.Text = App.GB.qtaEtichettabile;
                wtEtichettabile = Utility.ConverteToDecimal(App.GB.qtaEtichettabile);
                numParziale = Convert.ToInt32(App.GB.numEsemplari);
            }
            else
            {
                qta.Text = wtProParziale+"";
                wtEtichettabile = wtProParziale;
            }

            // The specimen count input and its label are made visible only for species code BFT.
            if (App.GB.codiceSpecie.Equals("BFT"))
            {
                num_Esemplari.Visibility = Visibility.Visible;
                label8.Visibility = Visibility.Visible;
            }
        }
       
        public void MessageHandler(String message)
        {
            // "Continua" and "Aux" are accepted but do nothing here.
            if (message == "Continua")
            {
            }
            else if (message == "Indietro")
            {
                Indietro();
            }
            else if (message.Equals("Aux"))
            {
                    
            }
            else if (message.Equals("Unload"))
            {
                // Unsubscribes through the parent page when one is set, so the handler is removed
                // when the view unloads.
                if (App.GB.paginaPadre != null)
                    ((Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<String>(MessageHandler);
            }
        }

        private void SalvaEStampa_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is written or printed unless the totals and specimen input pass validation.
            if (controlloDati())
            {

                // The stored codes and descriptions come from the selected combo rows. The Loaded
                // handlers give each combo a default selection.
                DataRow rowConservazione = ((DataRowView)cbConservazione.SelectedItem).Row;
                DataRow rowMetodoProd = ((DataRowView)cbMetodoProd.SelectedItem).Row;
                
                // The expiry date is sent as dd/MM/yyyy only when the picker has text, otherwise
                // as an empty string. The under-size flag is sent as "1" or "0".
                new DL_MV2J_ETI().inserisciEtichette(App.GB.ir, App.GB.codiceSbarco, App.GB.codiceSpecie, App.GB.progr_presentazione, numStampe, dsListaDettagli, dsPartita.Tables[0].Rows[0]["CODICE"].ToString(), "", progr_Annuale,App.GB.nomeNave, dsPartita.Tables[0].Rows[0]["NAME"].ToString(), dsPartita.Tables[0].Rows[0]["NAMESCIENT"].ToString(), textInizio.Content.ToString(), textFine.Content.ToString(), dataSbarco, nomeFornitore, indirizzoFornitore, rowConservazione["CODE"].ToString(), "", "", rowMetodoProd["CODE"].ToString(), "", App.GB.targa, rowConservazione["DENOM"].ToString(), rowMetodoProd["DENOM"].ToString(), "S", denominazioneAttrezzo, !datePickerScadenza.Text.Equals("") ? datePickerScadenza.SelectedDate.Value.ToString("dd/MM/yyyy", new CultureInfo("it-IT")) : "", partita, App.GB.sottoTaglia.Equals(true) ? "1" : "0");
                UtilityPdf stampaPdf;
                
                try
                {
                    // Reads back the label list for this landing and presentation so the PDF is
                    // built from what was saved. If the read fails, the error is shown and
                    // dsStampa keeps its previous contents.
                    dsStampa = new DL_MV2J_ETI().selectListaEtichette(Convert.ToInt32(App.GB.codiceSbarco), App.GB.progr_presentazione, "");
                }
                catch(Exception ex)
                {
                    MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                }

                
                stampaPdf = new UtilityPdf(dsStampa);

                String risultato = stampaPdf.creaEtichetta();
                
                // cancellazione logo
                if (risultato.Equals("Pdf generato correttamente"))
                {
                    // After a successful PDF, every .png file in the labels folder is deleted.
                    // Other file types are kept.
                    String[] immagini = Directory.GetFiles(App.GB.pathEtichette);
                    foreach (String immagine in immagini)
                    {
                        if (immagine.EndsWith(".png"))
                            File.Delete(immagine);
                    }
                }
                else if (!risultato.Equals("Pdf generato correttamente"))
                {
                    MessageBoxEx.Show("Errore nella stampa. Verificare stampante.", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                }

                // Clearing the flag stops the next open of this control from treating
                // App.GB.dsLista as carried-over rows.
                App.GB.etichettaMultipla = false;
                ViewState.getInstance().getViewState_STATIC(path.PREPARAZIONEETICHETTE, "GDB", "vs=", App.GB.pagina);
            }
           
        }

        #region Caricamento
        /// <summary>
        /// Leaves without saving. It clears the multiple-label flag and returns to the label
        /// preparation view.
        /// </summary>
        private void Indietro()
        {
            App.GB.etichettaMultipla = false;
            ViewState.getInstance().getViewState_STATIC(path.PREPARAZIONEETICHETTE, "GDB", "vs=", App.GB.pagina);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //specie
            String sottoTaglia = App.GB.sottoTaglia.Equals(true) ? "BMS - Sottotaglia" : "LSC - Taglia legale";
            if (dsPartita.Tables.Count != 0)
            {
                String parte = "";
                // Uses the singular "esemplare" for a count of 1 or less, so 6 gives "- 6
                // esemplari" and 1 gives "- 1 esemplare".
                if (!numEsemplari.Equals(""))
                    parte = (numParziale > 1) ? "- " + numParziale + " esemplari" : "- " + numParziale + " esemplare";
                // Species names longer than 20 characters are cut to their first 20, and the batch
                // weight shown is wtProParziale.
                textSpeciePeso.Content = (dsPartita.Tables[0].Rows[0]["NAME"].ToString().Length > 20 ? dsPartita.Tables[0].Rows[0]["NAME"].ToString().Substring(0, 20) : dsPartita.Tables[0].Rows[0]["NAME"].ToString()) + " - " + wtProParziale + " kg " + parte + " " + sottoTaglia;
                String codFao = new DL_MV2J_FAO().descrizioneFaoSuperiore(dsPartita.Tables[0].Rows[0]["CODICE"].ToString());
                // The parent FAO area description is cut to 30 characters and followed by the
                // batch's own FAO description.
                textFao.Content = (codFao.Length > 30 ? codFao.Substring(0, 30) : codFao) + " - " + dsPartita.Tables[0].Rows[0]["DESC_FAO"].ToString();
                // These labels are later read back as the catch start and end dates in the save
                // call.
                textInizio.Content = periodoCattura[0].ToString("dd/MM/yyyy", new CultureInfo("it-IT"));
                textFine.Content = periodoCattura[1].ToString("dd/MM/yyyy", new CultureInfo("it-IT"));
              
            }
            textAttrezzo.Content = denominazioneAttrezzo;
        }

        private void listBox1_Loaded(object sender, RoutedEventArgs e)
        {
            caricaLista();
        }

        private void caricaLista()
        {
            // Resetting the DataContext rebinds the list after rows are added or removed.
            listBox1.DataContext = dsListaDettagli;
        }
        #endregion

        #region EVENTI
        private void aggiungiEtichetta_Click(object sender, RoutedEventArgs e)
        {
            // Validation messages come from controlloQta. The list is refreshed whether or not
            // validation passes.
            if (controlloQta())
            {
                // Example: with 75 kg remaining and 30 entered, restoQta is 45 and a 30 kg row is
                // added. Entering 80 gives -5, so the row is rejected and the field is reset to
                // 75.
                Decimal restoQta = wtEtichettabile - Utility.ConverteToDecimal(qta.Text);
                if (restoQta >= 0)
                {
                    String esemplari = num_Esemplari.Text;
                    // A blank or "0" specimen count produces a weight-only description. The raw
                    // text is still stored in N_ESE.
                    if (!esemplari.Equals("") && !esemplari.Equals("0"))
                    {
                        String parte = (Convert.ToInt32(esemplari) > 1) ? "esemplari" : "esemplare";
                        // N_ETI is set to 1 and CAP_CONT is left unset for rows added here.
                        dsListaDettagli.Tables[0].Rows.Add(new object[] { "etichetta da " + qta.Text + " kg e " + esemplari + " " + parte, qta.Text, esemplari, 1 });
                    }
                    else
                    {
                        dsListaDettagli.Tables[0].Rows.Add(new object[] { "etichetta da " + qta.Text + " kg", qta.Text, esemplari, 1 }); 
                    }

                    wtEtichettabile = restoQta;
                    // Pre-fills the weight box with what remains, or clears it once everything is
                    // assigned.
                    qta.Text = (restoQta != 0) ? restoQta + "" : "";

                    num_Esemplari.Text = "";
                   
                    // Re-enables the two buttons once at least one label exists.
                    button3.IsEnabled = true;
                    button2.IsEnabled = true;
                }
                else
                {
                    qta.Text = wtEtichettabile + "";
                    MessageBoxEx.Show("Il Peso in etichetta non deve superare la quantità da etichettare, ossia " + wtEtichettabile + " kg", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                }
            }
            caricaLista();
        }
        
        /// <summary>
        /// Checks each field in turn, so one call can show more than one message. It returns false
        /// if any check fails.
        /// </summary>
        private bool controlloQta()
        {
            bool ris = true;
            if (Utility_di_validazione.isEmpty(qta.Text))
            {
                MessageBoxEx.Show("Il 'Peso' è un campo obbligatorio", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                ris = false;
            }
            else  if (!Utility_di_validazione.ValoreFloatPositivo(qta.Text))
            {
                MessageBoxEx.Show("Il 'Peso' deve essere un valore numerico intero positivo", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                ris = false;
            }

            // The specimen count is optional. It is validated only when something has been typed.
            if (!num_Esemplari.Text.Equals(""))
            {
                if (!Utility_di_validazione.ValoreInteroPositivo(num_Esemplari.Text))
                {
                    ris = false;
                    MessageBoxEx.Show("Il 'Numero esemplari', se inserito, deve essere un valore numerico intero positivo.", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                }
            }
            return ris;
        }

        private void eliminaEtichetta_Click(object sender, RoutedEventArgs e)
        {
            // The list index is used directly as the row index of the bound table, which keeps the
            // same order.
            int riga = listBox1.SelectedIndex;

            if (riga == -1)
            {
                MessageBoxEx.Show("Selezionare un'etichetta da cancellare!", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            else
            {
                // Gives the removed label's weight back to the remainder before removing the row,
                // because the row is no longer readable once removed.
                wtEtichettabile+=Utility.ConverteToDecimal(dsListaDettagli.Tables[0].Rows[riga]["QTA"].ToString());
                qta.Text = wtEtichettabile+"";
                  
                dsListaDettagli.Tables[0].Rows.RemoveAt(riga);
            }
            caricaLista();
        }

        /// <summary>
        /// Same save as SalvaEStampa_Click but without producing the PDF.
        /// </summary>
        private void Salva_Click(object sender, RoutedEventArgs e)
        {
            if (controlloDati())
            {

                DataRow rowConservazione = ((DataRowView)cbConservazione.SelectedItem).Row;
                DataRow rowMetodoProd = ((DataRowView)cbMetodoProd.SelectedItem).Row;

                new DL_MV2J_ETI().inserisciEtichette(App.GB.ir, App.GB.codiceSbarco, App.GB.codiceSpecie,App.GB.progr_presentazione,numStampe, dsListaDettagli, dsPartita.Tables[0].Rows[0]["CODICE"].ToString(),"",progr_Annuale, App.GB.nomeNave, dsPartita.Tables[0].Rows[0]["NAME"].ToString(), dsPartita.Tables[0].Rows[0]["NAMESCIENT"].ToString(), textInizio.Content.ToString(), textFine.Content.ToString(), dataSbarco, nomeFornitore, indirizzoFornitore, rowConservazione["CODE"].ToString(), "", "", rowMetodoProd["CODE"].ToString(), "", App.GB.targa, rowConservazione["DENOM"].ToString(), rowMetodoProd["DENOM"].ToString(), "S", denominazioneAttrezzo, !datePickerScadenza.Text.Equals("") ? datePickerScadenza.SelectedDate.Value.ToString("dd/MM/yyyy", new CultureInfo("it-IT")) : "", partita, App.GB.sottoTaglia.Equals(true) ? "1" : "0");
               
                App.GB.etichettaMultipla = false;
                ViewState.getInstance().getViewState_STATIC(path.PREPARAZIONEETICHETTE, "GDB", "vs=", App.GB.pagina);
            }
        }
        /// <summary>
        /// Wraps the lookup table in a DataSet so its DefaultView can feed the combo. Codes are
        /// bound as values and descriptions as display text.
        /// </summary>
        private void cbConservazione_Loaded(object sender, RoutedEventArgs e)
        {
            DataSet dsCons = new DataSet();
            dsCons.Tables.Add(tableConservazione);
            cbConservazione.ItemsSource = dsCons.Tables[0].DefaultView;
            cbConservazione.DisplayMemberPath = dsCons.Tables[0].Columns["DENOM"].ToString();
            cbConservazione.SelectedValuePath = dsCons.Tables[0].Columns["CODE"].ToString();
            if (App.GB.etichettaMultipla)
                conservazione = App.GB.conservazione;

            // Defaults to fresh product ("F"), or restores the code chosen before opening the
            // multiple-label screen.
            cbConservazione.SelectedValue = conservazione.Equals("") ? "F" : conservazione;
        }

        private void cbMetodoProd_Loaded(object sender, RoutedEventArgs e)
        {
            DataSet dsMetProd = new DataSet();
            dsMetProd.Tables.Add(tableMetodoProd);
            cbMetodoProd.ItemsSource = dsMetProd.Tables[0].DefaultView;
            cbMetodoProd.DisplayMemberPath = dsMetProd.Tables[0].Columns["DENOM"].ToString();
            cbMetodoProd.SelectedValuePath = dsMetProd.Tables[0].Columns["CODE"].ToString();

            if (App.GB.etichettaMultipla)
                metodoProd = App.GB.metodoProduzione;

            // Defaults to caught ("P") unless a production method was carried back from the
            // multiple-label screen.
            cbMetodoProd.SelectedValue = metodoProd.Equals("") ? "P" : metodoProd;
        }

        #region CONTROLLI
        /// <summary>
        /// Sums the label weights as integers and compares them with wtProParziale. An empty list
        /// shows a message but leaves the result true.
        /// </summary>
        private bool controlloQtaTotale()
        {
            bool ris = true;
            int totQta = 0;
            if (dsListaDettagli.Tables[0].Rows.Count != 0)
            {
                foreach (DataRow row in dsListaDettagli.Tables[0].Rows)
                {
                    totQta += Convert.ToInt32(row["QTA"].ToString());
                }
            }
            else
            {
                MessageBoxEx.Show("Nessuna etichetta preparata!", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }

            if (totQta > wtProParziale)
            {
                MessageBoxEx.Show("Il totale quantità delle etichette non deve superare la quantità della partita presentata da etichettare, ossia " + wtProParziale+" kg", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                ris = false;
            }
            return ris;
        }

        /// <summary>
        /// Final check before saving. Label weights and specimen counts are summed and compared
        /// with the batch remainders computed in the constructor.
        /// </summary>
        private bool controlloDati()
        {
            bool ris = true;
            Decimal totQta;
            totQta= new Decimal();
            int totEsemplari = 0;
            if (dsListaDettagli.Tables[0].Rows.Count != 0)
            {
                foreach (DataRow row in dsListaDettagli.Tables[0].Rows)
                {
                    totQta += Utility.ConverteToDecimal(row["QTA"].ToString());
                    // A blank specimen count counts as 0. For example, rows with "2" and "" add up
                    // to 2, which is then compared with numParziale.
                    totEsemplari += Convert.ToInt32(row["N_ESE"].ToString().Equals("") ? "0": row["N_ESE"].ToString());
                }

                // Compares with wtProParziale rather than the running remainder. With 75 kg
                // available, labels of 30 and 40 (70) pass and 30 and 50 (80) fail.
                if (totQta > wtProParziale)
                {
                    MessageBoxEx.Show("Il totale quantità delle singole etichette non deve superare la quantità della partita presentata da etichettare, ossia " + wtProParziale + " kg", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    ris = false;
                }

                if (totEsemplari > numParziale)
                {
                    MessageBoxEx.Show("Il numero totale di tonni nelle etichette non deve superare il totale della partita da etichettare: " + numParziale + " esemplari", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    ris = false;
                }
               
            }
            else
            {
                // An empty list blocks saving.
                ris = false;
                MessageBoxEx.Show("Non risultano etichette preparate da salvare (utilizzare il pulsante AGGIUNGI ETICHETTA oppure ETICHETTE MULTIPLE).", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }

            // Also validates whatever is still typed in the specimen box, even though that value
            // is not part of the saved rows.
            if (!num_Esemplari.Text.Equals(""))
            {
                if (!Utility_di_validazione.ValoreInteroPositivo(num_Esemplari.Text))
                {
                    ris = false;
                    MessageBoxEx.Show("Il numero esemplari, se inserito, deve essere un valore numerico intero positivo.", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                }
            }

            return ris;
        }

        private void controlloTextBox()
        {
            if (!num_Esemplari.Text.Equals(""))
            {
                if (!Utility_di_validazione.ValoreInteroPositivo(num_Esemplari.Text))
                {
                    MessageBoxEx.Show("Il numero esemplari, se inserito, deve essere un valore numerico intero positivo.", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                }
            }
        }
        #endregion

        private void aggiungiEtichetteMultipla_Click(object sender, RoutedEventArgs e)
        {
            // Stores the current choices in App.GB so they can be restored when this control is
            // rebuilt after the multiple-label screen.
            DataRow rowConservazione = ((DataRowView)cbConservazione.SelectedItem).Row;
            DataRow rowMetodoProd = ((DataRowView)cbMetodoProd.SelectedItem).Row;
            
            if(rowConservazione!=null)
                App.GB.conservazione = rowConservazione["CODE"].ToString();

            if(rowMetodoProd!=null)
                App.GB.metodoProduzione = rowMetodoProd["CODE"].ToString();

            if (zonaPesca != null && !zonaPesca.Equals(""))
                App.GB.zonaPesca = zonaPesca;

            // The rows prepared so far go with the user and come back through App.GB.dsLista.
            App.GB.dsLista = dsListaDettagli;
            App.GB.specieEtiMultipla = textSpeciePeso.Content.ToString();

            // Opens the multiple-label screen only while some weight is left and the fields pass
            // controlloQta. The remainder and specimen count are handed over as strings.
            if (wtEtichettabile > 0 && controlloQta())
            {
                App.GB.qtaEtichettabile = wtEtichettabile+"";
                App.GB.numEsemplari = numParziale+"";
                App.GB.etichettaMultipla = true;
                ViewState.getInstance().getViewState_STATIC(path.ETICHETTEMULTIPLE, "GDB", "vs=", App.GB.pagina);
            }
            else
            {
                // A zero remainder gets its own message. Any other failure reports the maximum
                // allowed weight.
                if (wtEtichettabile == 0)
                    MessageBoxEx.Show("Inserire una quantità intera positiva.", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                else
                    MessageBoxEx.Show("Inserire una quantità inferiore od uguale a " + wtEtichettabile + " kg.", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }

        private void datePickerScadenza_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Dates before today are rejected and the picker is cleared. The message shows
            // App.GB.gpsLocalTime as the reference date.
            if (!datePickerScadenza.Text.Equals("") && datePickerScadenza.SelectedDate.Value < DateTime.Today)
            {
                MessageBoxEx.Show("Inserire una data maggiore o uguale a quella di sistema: " + App.GB.gpsLocalTime.ToString("dd/MM/yyyy", new CultureInfo("it-IT"))+".", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                datePickerScadenza.Text = null;
            }
        }

        private void qta_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Accepts digits with at most one comma and digits after it, so "12,5" and "12," pass
            // while "12.5" and "1,2,3" are blocked.
            Regex regex = new Regex(@"^[0-9]*(?:,[0-9]*)?$");
            TextBox textBox = sender as TextBox;
            // Checks the text as it would look with the typed characters inserted at the caret.
            // Marking the event handled stops the input.
            string text = textBox.Text.Insert(textBox.SelectionStart, e.Text);
            if (!regex.IsMatch(text))
            {
                e.Handled = true;
            }
        }

        private void datePickerScadenza_CalendarOpened(object sender, RoutedEventArgs e)
        {
            // Clears the current value whenever the calendar opens, so the date has to be picked
            // again.
            datePickerScadenza.Text = null;
        }
        #endregion
    }
 }
