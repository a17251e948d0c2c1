/*
 * Records how a landed species is presented (freshness, presentation, conservation, packaging,
 * weight per package, package count), together with its FAO zone, GSA area, water sovereignty and
 * an optional partner registry number, and then saves it. On Loaded the control reads the landing
 * context from App.GB and fills the lookup combos from the data layer. It also builds the FAO zone
 * list and the batch number, and preselects the last presentation used for the species. Every
 * TextChanged, SelectionChanged, DropDownClosed and click handler ends in AbilitaConferma, which
 * toggles the host page's Continue button. Continuing runs controlloDatiOk, then validaCampi, then
 * inserisciPresentazione, which refuses a presentation already landed with the same key. The
 * shared zona field and the App.GB.zonaFAOAreaGSASbarcoTrasbordo list carry state between the zone
 * combo, validation and saving.
 */
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using elneTo.Views;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlPresentazionePesceSbarco.xaml
    /// </summary>
    public partial class UserControlPresentazionePesceSbarco : UserControl
    {
        /// <summary>
        /// Holds the parts of the FAO zone row selected in cbZonaFAO plus the scarto flag. One
        /// instance lives in the zona field, and recuperaZona overwrites its values instead of
        /// creating a new object, so every caller sees the same data. Only scarto starts
        /// initialised, to "". The other fields stay null until a zone row has been read.
        /// </summary>
        private class ZonaFAO
        {
            private string fa;
            private string sa;
            private string sd;
            private string id;
            private string ui;
            private string codice;
            public void setScarto(string scarto)
            {
                this.scarto = scarto;
            }
            public string getScarto()
            {
                return scarto;
            }
            /// <summary>
            /// Set to "1" by nonUmano_Click when the catch is marked as not for human use and back
            /// to "" when unchecked. inserisciPresentazione hands it to the presentation insert.
            /// </summary>
            private string scarto = "";

            public void setCodice(string codice)
            {
                this.codice = codice;
            }
            public string getCodice()
            {
                return codice;
            }

            public void setFa(string fa)
            {
                this.fa = fa;
            }

            public string getFa()
            {
                return fa;
            }

            public void setSa(string sa)
            {
                this.sa = sa;
            }

            public string getSa()
            {
                return sa;
            }

            public void setSd(string sd)
            {
                this.sd = sd;
            }

            public string getSd()
            {
                return sd;
            }

            public void setId(string id)
            {
                this.id = id;
            }

            public string getId()
            {
                return id;
            }

            public void setUi(string ui)
            {
                this.ui = ui;
            }

            public string getUi()
            {
                return ui;
            }

        }

        /// <summary>
        /// True when DL_MV2J_ETI reports the first batch. In that case the user types the
        /// progressive into progressivoPartita, and controlloDatiOk requires it to be at least
        /// progressivoAnnuale.
        /// </summary>
        private bool partitaDaInserire = false;
        /// <summary>
        /// Batch prefix built by settaPartita as ir + "/" + landing date in dd.MM.yyyy form. The
        /// progressive is appended either to the displayed label or at save time.
        /// </summary>
        private string partita = "";
        /// <summary>
        /// Annual progressive read in settaPartita. It is shown as the suggested value and is the
        /// lower bound for a progressive typed by the user.
        /// </summary>
        private int progressivoAnnuale = 0;
        /// <summary>
        /// Set in the constructor when codiceSpec is "BFT". Conferma then parses the weight per
        /// package as a whole number (long) instead of a decimal.
        /// </summary>
        private bool specieTonnoRosso = false;
        /// <summary>
        /// Shared instance filled by recuperaZona. It keeps its last values when the combo has no
        /// selection, and it carries the scarto flag from nonUmano_Click to the insert.
        /// </summary>
        ZonaFAO zona = new ZonaFAO();


        /// <summary>
        /// Receives commands from the host page's message event. "Continua" saves, "Indietro"
        /// leaves, and "Aux" is ignored. "Unload" removes this handler from the control returned by
        /// App.GB.paginaPadre's AssegnaControllo. Any other message does nothing.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua") Conferma();
            else if (message == "Indietro") Indietro();
            else if (message == "Aux") { return; }
            else if (message == "Unload")
            { if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler; }
        }

        public UserControlPresentazionePesceSbarco()
        {
            InitializeComponent();
            // Stores the current view state as the back state, then subscribes to the message
            // event of the control obtained through App.GB.pagina. That subscription is removed
            // only by an "Unload" message.
            App.GB.BackViewState = App.GB.ViewState;
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            // Configures the host page: Back and Continue are shown, the other toolbar buttons are
            // hidden, and the page title is set.
            Webpart.SetupPagina(Indietro: true, Armatore: false, Info: false, Continua: true, Aux: false, GPS: false, Bottom: "", Titolo: "Presentazione pesce in Sbarco", TestoContinua: "", TestoAux: "");

            // Outside the tonnoRosso "1" mode the bluefin panel is collapsed. Together with the
            // next block, this makes the specimen count numSpe visible for species "BFT" or "SWO"
            // whatever the mode.
            if (!App.GB.tonnoRosso.Equals("1"))
            {
                stackTonnoRosso.Visibility = Visibility.Collapsed;
                if (App.GB.codiceSpec.Equals("BFT") || App.GB.codiceSpec.Equals("SWO"))
                {
                    numSpeLabel.Visibility = Visibility.Visible;
                    numSpe.Visibility = Visibility.Visible;
                }
            }
            if (App.GB.tonnoRosso.Equals("1") && (App.GB.codiceSpec.Equals("BFT") || App.GB.codiceSpec.Equals("SWO")))
            {
                numSpeLabel.Visibility = Visibility.Visible;
                numSpe.Visibility = Visibility.Visible;
            }
            // Depends only on the species code and not on the tonnoRosso mode, so "BFT" outside
            // that mode also parses its weight as a whole number.
            if (App.GB.codiceSpec.Equals("BFT")) specieTonnoRosso = true;

            // Required combos start with a red border. Their SelectionChanged handlers switch it
            // to Navy once an item is chosen and back to red when the selection is cleared.
            cbPresentazione.BorderBrush = System.Windows.Media.Brushes.Red;
            cbFreschezza.BorderBrush = System.Windows.Media.Brushes.Red;
            cbImballaggio.BorderBrush = System.Windows.Media.Brushes.Red;
            cbConservazione.BorderBrush = System.Windows.Media.Brushes.Red;
            cbZonaFAO.BorderBrush = System.Windows.Media.Brushes.Red;
            cbZonaGSA.BorderBrush = System.Windows.Media.Brushes.Red;
            cbSovranita.BorderBrush = System.Windows.Media.Brushes.Red;
        }

        /// <summary>
        /// Prepara i campi e i controls per la visualizzazione 
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Copies the species name, quantity, specimen count and partner from App.GB so the
                // form starts from the current landing context.
                nomeSpecie.Content = App.GB.nomeSpec;
                qta.Text = App.GB.quantitaSpecie;
                numSpe.Text = App.GB.numeroSpecieSbarco;
                IR_partner.Text = App.GB.IR_partner;

                cbPresentazione.IsEnabled = true;
                cbFreschezza.IsEnabled = true;
                cbConservazione.IsEnabled = true;
                cbImballaggio.IsEnabled = true;

                // TONNO ROSSO, SONO SETTATI DEI VALORI DI DEFAULT
                wtTbDisp.Content = "0";
                nfTbDisp.Content = "0";
                nqTbDisp.Content = "0";
                nbTbDisp.Content = "0";
                sizS6TbDisp.Content = "0";
                sizS8TbDisp.Content = "0";

                // In bluefin mode for "BFT", the plain quantity box is hidden. The six bluefin
                // fields are prefilled from the available-species row that matches the current
                // quantity, specimen count, gear, FAO zone and GSA area. If several rows match,
                // the last one wins. If none matches, the "Disp" labels stay "0" and the text
                // boxes keep whatever they held.
                if (App.GB.codiceSpec.Equals("BFT") && App.GB.tonnoRosso.Equals("1"))
                {
                    qtaLabel.Visibility = Visibility.Collapsed;
                    qta.Visibility = Visibility.Collapsed;
                    DataSet ds = Utility.specieDisponibili(App.GB.dataSbarco, App.GB.tonnoRosso);
                    if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                    {
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {

                            if (App.GB.quantitaSpecie == Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["TOTALE"])
                                && App.GB.numeroSpecieSbarco == ds.Tables[0].Rows[i]["TOTALENF"].ToString()
                                && App.GB.codiceAttrezzo == ds.Tables[0].Rows[i]["GE"].ToString() && App.GB.zonaFAOTrasbordo == ds.Tables[0].Rows[i]["ZONA_FAO"].ToString() && App.GB.zonaGSATrasbordo == ds.Tables[0].Rows[i]["AREA_GSA"].ToString())
                            {
                                // Each available amount is normalised by Utility_di_validazione
                                // before display, and the editable boxes start equal to those
                                // amounts.
                                wtTbDisp.Content = Utility_di_validazione.getInteroPositivoFloat(Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["TOTALE"]));
                                nfTbDisp.Content = Utility_di_validazione.getInteroPositivo(ds.Tables[0].Rows[i]["TOTALENF"].ToString());
                                nqTbDisp.Content = Utility_di_validazione.getInteroPositivoFloat(Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["TOTALENQ"]));
                                nbTbDisp.Content = Utility_di_validazione.getInteroPositivo(ds.Tables[0].Rows[i]["TOTALENB"].ToString());
                                sizS6TbDisp.Content = Utility_di_validazione.getInteroPositivo(ds.Tables[0].Rows[i]["TOTALES6"].ToString());
                                sizS8TbDisp.Content = Utility_di_validazione.getInteroPositivo(ds.Tables[0].Rows[i]["TOTALES8"].ToString());

                                wtTb.Text = wtTbDisp.Content.ToString();
                                wtTb.Text = wtTbDisp.Content.ToString();
                                nfTb.Text = nfTbDisp.Content.ToString();
                                nqTb.Text = nqTbDisp.Content.ToString();
                                nbTb.Text = nbTbDisp.Content.ToString();
                                sizS6Tb.Text = sizS6TbDisp.Content.ToString();
                                sizS8Tb.Text = sizS8TbDisp.Content.ToString();
                            }
                        }

                    }
                }
                else
                {
                    // Any other species or mode collapses the bluefin panel, so AbilitaConferma
                    // never checks its fields.
                    stackTonnoRosso.Visibility = Visibility.Collapsed;
                }

                // When FAO/GSA are not free, the zone combo is restricted to the zones found in
                // the available catch. caricaFAOGSA rebuilds App.GB.zonaFAOAreaGSASbarcoTrasbordo,
                // and the zone dataset is merged from the range of each entry's FAO code.
                if (!App.GB.faoGsaLibere)
                {
                    caricaFAOGSA(App.GB.codiceSpec);
                    DataSet ds5 = new DataSet();
                    int j = -1;
                    if (App.GB.zonaFAOAreaGSASbarcoTrasbordo.Count > 0)
                    {
                        for (int i = 0; i < App.GB.zonaFAOAreaGSASbarcoTrasbordo.Count; i++)
                        {
                            DataSet znf = Utility.selectRangeZoneFAO(App.GB.zonaFAOAreaGSASbarcoTrasbordo[i][0]);
                            ds5.Merge(znf, true, MissingSchemaAction.Add);
                            // j ends on the last entry whose FAO code equals the transshipment
                            // zone, or stays -1 if none does. Assigning it to the combo fires
                            // cbZonaFAO_SelectionChanged, which fills the GSA combo from entry j.
                            if (App.GB.zonaFAOAreaGSASbarcoTrasbordo[i][0] == App.GB.zonaFAOTrasbordo) j = i;
                        }
                        popolaComboBoxFAO(cbZonaFAO, ds5);
                        cbZonaFAO.SelectedIndex = j;
                        // Runs after the GSA combo has been refilled. A single GSA candidate is
                        // preselected, while several candidates leave the choice to the user.
                        if (cbZonaGSA.Items.Count > 1) cbZonaGSA.SelectedIndex = -1;
                        else if (cbZonaGSA.Items.Count == 1) cbZonaGSA.SelectedIndex = 0;
                    }
                    else
                    {
                        // With no available entries, the full FAO zone list is shown with no
                        // preselection.
                        ds5 = Utility.selectZoneFAO();
                        popolaComboBoxFAO(cbZonaFAO, ds5);
                    }
                }
                else
                {
                    // In free FAO/GSA mode the full zone list is always shown and nothing is
                    // preselected.
                    DataSet ds5 = Utility.selectZoneFAO();
                    popolaComboBoxFAO(cbZonaFAO, ds5);
                }

                // The order matters. popolaCombo sets the default selections, settaPartita builds
                // the batch, and popolaUltimaPresentazione then overrides the defaults with the
                // species' last presentation. Only after that does AbilitaConferma evaluate the
                // filled form.
                popolaCombo();
                settaPartita();

                popolaUltimaPresentazione();

                AbilitaConferma();

                // Species flagged "N" for packaging get the first packaging option. When qta is
                // hidden (bluefin mode), the package count copies the specimen count, and
                // CalcolaPesoConfezione derives the weight per package from wtTb.
                if (App.GB.flagImballaggioSpecie == "N")
                {
                    cbImballaggio.SelectedIndex = 0;
                    if (qta.Visibility != Visibility.Visible)
                    {
                        numConfezioni.Text = numSpe.Text;
                        CalcolaPesoConfezione();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure above, including the exceptions popolaCombo throws for empty
                // lookups, stops the rest of loading and is shown in a message box.
                MessageBoxEx.Show(ex.Message, "Sbarco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Builds the batch number. Example: ir "ABC000000001" gives the prefix
        /// "ABC000000001/dd.MM.yyyy". On a first batch the label shows only the prefix and the user
        /// edits the progressive. Otherwise the label shows the prefix plus "/" and
        /// progressivoAnnuale, for example ".../7".
        /// </summary>
        private void settaPartita()
        {
            // The landing date comes from Utility.getDA_TI for the current landing code and is
            // written with dots so it can sit inside the slash-separated batch string.
            string dataSbarco = Utility.getDA_TI(App.GB.codiceSbarco, "MV2J_LAN").ToString("dd.MM.yyyy");
            progressivoAnnuale = new DL_MV2J_ETI().selectProgrAnnuale();
            partita = App.GB.ir + "/" + dataSbarco;
            string codAtt = App.GB.codiceAttrezzo;
            // The partner field and its label are shown only for gear codes SPR, PTB and PTM.
            // These are also the gears for which validaCampi and AbilitaConferma require a
            // partner.
            if (codAtt.Equals("SPR") || codAtt.Equals("PTB") || codAtt.Equals("PTM"))
            {
                IR_partner.Visibility = System.Windows.Visibility.Visible;
                partnerLbl.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                IR_partner.Visibility = System.Windows.Visibility.Hidden;
                partnerLbl.Visibility = System.Windows.Visibility.Hidden;
            }
            // isPrimaPartita is asked again in inserisciPresentazione. There it decides whether
            // the typed progressive is appended to the label text.
            if (new DL_MV2J_ETI().isPrimaPartita())
            {
                partitaDaInserire = true;
                progressivoPartita.Visibility = System.Windows.Visibility.Visible;
                nuovoProgressivo.Visibility = System.Windows.Visibility.Visible;
                progressivoPartita.Text = progressivoAnnuale.ToString();
                valorePartita.Content = partita;
            }
            else
            {
                valorePartita.Content = partita + "/" + progressivoAnnuale.ToString();
            }
        }


        //Funzione per convalida dati
        private void Conferma()
        {
            // Runs the save pipeline in order: quantity and batch checks, the partner self-check,
            // field validation, then the insert. A false result at any stage leaves the page open,
            // and any exception is reported in a message box.
            try
            {
                if (controlloDatiOk())
                {
                    if (!string.IsNullOrEmpty(IR_partner.Text))
                    {
                        // The partner is trimmed and compared case-insensitively with the vessel's
                        // own ir, so the vessel cannot name itself as partner.
                        if (IR_partner.Text.Trim().ToLower() == App.GB.ir.ToLower())
                        {
                            MessageBoxEx.Show("Non è possibile inserire il proprio Numero UE nel campo Partner.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                            return;
                        }
                    }
                    int progSbarco = Convert.ToInt32(App.GB.codiceSbarco);
                    // An empty string means "nothing selected". recuperaZona returns the shared
                    // zona instance, and recuperaZonaGSA returns null when no GSA is chosen.
                    string idFreschezza = recuperaCodice(cbFreschezza);
                    string idPresentazione = recuperaCodice(cbPresentazione);
                    string idConservazione = recuperaCodice(cbConservazione);
                    string idImballaggio = recuperaCodice(cbImballaggio);
                    ZonaFAO codZona = recuperaZona(cbZonaFAO);
                    string sovranita = recuperaCodice(cbSovranita);
                    string codiceGSA = recuperaZonaGSA(cbZonaGSA);
                    String ir_partner = IR_partner.Text;
                    string quantita = qta.Text;

                    if (validaCampi(ir_partner, idFreschezza, idPresentazione, idConservazione, idImballaggio, codZona.getFa(), codiceGSA, quantita))
                    {
                        // validaCampi has already checked the package count as a positive integer
                        // of at most ten characters. An empty count means 0.
                        int numeroConfezioni = 0;
                        if (!numConfezioni.Text.Equals("")) numeroConfezioni = Convert.ToInt32(numConfezioni.Text);
                        decimal pesoConfezione = 0;

                        // For "BFT" the weight per package is parsed as a whole number, otherwise
                        // as a decimal in the current culture. Text that does not parse becomes 0
                        // instead of failing.
                        if (!peso.Text.Equals(""))
                        {
                            if (specieTonnoRosso == false)
                            {
                                decimal pc = 0;
                                if (decimal.TryParse(peso.Text, out pc)) pesoConfezione = pc; else pesoConfezione = 0;
                            }
                            else
                            {
                                long pc = 0;
                                if (long.TryParse(peso.Text, out pc)) pesoConfezione = pc; else pesoConfezione = 0;
                            }
                        }
                        string codiceSpecie = App.GB.codiceSpec;

                        string numSpecie = numSpe.Text;
                        // In bluefin mode the saved weight and specimen count come from wtTb and
                        // nfTb instead of qta and numSpe.
                        if (App.GB.tonnoRosso.Equals("1") && App.GB.codiceSpec.Equals("BFT"))
                        {
                            quantita = wtTb.Text;
                            numSpecie = nfTb.Text;
                        }
                        if (inserisciPresentazione(true, false, codiceSpecie, idFreschezza, idPresentazione,
                            idConservazione, idImballaggio, numeroConfezioni, pesoConfezione, fattConversione.Text,
                            quantita, numSpecie, codZona, sovranita, codiceGSA, ir_partner)
                            )
                        {
                            // Runs only after a successful insert. It clears the specimen count
                            // and the last-species globals, then navigates back to the
                            // landed-species list. A false insert result keeps the user on this
                            // page.
                            App.GB.numeroSpecieSbarco = "";
                            Utility.resettaVaribiliUltimaSpecie();
                            //RIMANDA INDIETRO ALLA PAGINA LISTA SPECIE
                            ViewState.getInstance().getViewState_STATIC(path.LISTASPECIESBARCO, "GDB", "vs=", App.GB.pagina);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Sbarco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }

        private void Indietro()
        {
            // Going back clears the gear, the specimen count and the undersize flag in App.GB.
            // Bluefin mode returns to the landing page, and any other mode returns to the
            // landed-species list.
            App.GB.codiceAttrezzo = "";
            App.GB.numeroSpecieSbarco = "";
            App.GB.sottoTaglia = false;

            if (App.GB.tonnoRosso.Equals("1")) ViewState.getInstance().getViewState_STATIC(path.SBARCO, "GDB", "vs=", App.GB.pagina);
            else ViewState.getInstance().getViewState_STATIC(path.LISTASPECIESBARCO, "GDB", "vs=", App.GB.pagina);
        }
        ///*************** Combobox Presentazione pesce ***************/
        //Method to arrange comboboxes ComboBox
        private void ordinaComboPresentazione(ComboBox cb)
        {
            // Moves three presentation items: the 17th (index 16) becomes first, the 4th (index 3)
            // second, and the 1st goes last. Example with items I0..I20, the result is I16, I3,
            // I1, I2, I4…I15, I17…I20, I0. The lookup must return at least 17 rows, otherwise
            // collection[16] throws.
            List<Object> collection = new List<Object>();
            Object itemA, itemB, itemC;

            //Aggiunta in una lista dei singoli elementi della combobox per l'ordinamento
            foreach (Object item in cb.Items)
            {
                collection.Add(item);
            }

            itemA = collection[0];
            itemB = collection[3];
            itemC = collection[16];

            collection.Remove(itemA);
            collection.Remove(itemB);
            collection.Remove(itemC);

            collection.Add(itemA);
            collection.Insert(0, itemB);
            collection.Insert(0, itemC);

            // ItemsSource is cleared before Items.Add because WPF does not allow editing Items
            // while an ItemsSource is bound. The re-added objects are still DataRowView rows, so
            // DisplayMemberPath and recuperaCodice keep working.
            cb.ItemsSource = null;

            //Riordinata la lista, inseriti nuovamente i valori nella combobox
            foreach (Object item in collection)
            {
                cb.Items.Add(item);
            }
        }

        //Method to load comboboxes ComboBox
        private void popolaComboBox(ComboBox cb, DataSet ds)
        {
            // Binds the first table's rows. Columns[name].ToString() yields the column name, so
            // the combo displays DENOM and uses CODE as its value, which popolaUltimaPresentazione
            // relies on.
            cb.ItemsSource = ds.Tables[0].DefaultView;
            cb.DisplayMemberPath = ds.Tables[0].Columns["DENOM"].ToString();
            cb.SelectedValuePath = ds.Tables[0].Columns["CODE"].ToString();
        }

        //Method to load comboboxes ComboBox
        private void popolaComboBoxNoDefault(ComboBox cb, DataSet ds)
        {
            // Binds the rows of the second table but takes the column names from the first, so the
            // dataset needs at least two tables that both have DENOM and CODE.
            cb.ItemsSource = ds.Tables[1].DefaultView;
            cb.DisplayMemberPath = ds.Tables[0].Columns["DENOM"].ToString();
            cb.SelectedValuePath = ds.Tables[0].Columns["CODE"].ToString();
        }

        //Method to set presentazione pesce comboboxes ComboBox
        private string recuperaCodice(ComboBox cb)
        {
            // Returns the CODE of the selected row, or "" when nothing is selected. Items must be
            // DataRowView, otherwise the cast throws.
            string code = "";
            DataRowView drv = (DataRowView)cb.SelectedItem;

            if (drv != null)
            {
                code = drv["CODE"].ToString();
            }

            return code;
        }

        /// <summary>
        /// Calcola il fattore di conversione per la specie corrente in base a Presentazione e Conservazione
        /// </summary>
        /// <param name="codPres">Codice della Presentazione</param>
        /// <param name="codCons">Codice della Conservazione</param>
        /// <returns>decimal con il Fattore di conversione calcolato</returns>
        private decimal calcolaFattoreDiConversione(string codPres, string codCons)
        {
            decimal fatt;

            try
            {
                fatt = 0; //lo settiamo a zero inizialmente

                // Until both codes are known, nothing is looked up and fattConversione and
                // pesoVivo keep their previous text.
                if (codPres == "" || codCons == "")
                {
                    return 1;
                }

                DL_MV2J_CF dl = new DL_MV2J_CF();
                decimal mcf = dl.select(App.GB.codiceSpec, codPres, codCons);

                if (mcf == 0) // se non lo trova torna 0 sostituiamo con 1
                    mcf = 1;

                // Live weight is factor × quantity. Example: factor 1.25 and qta "40" give 50.00,
                // shown in pesoVivo as "50,00" after the dot-to-comma replacement. An empty
                // quantity gives a live weight of 1.
                if (qta.Text != "")
                    fatt = mcf * Utility.ConverteToDecimal(qta.Text); //moltiplicato per la quantità delle specie individuate
                else
                    fatt = 1;

                // fattConversione receives the raw factor, not the product. validaCampi normalises
                // it, and inserisciPresentazione converts it for the insert.
                this.fattConversione.Text = mcf.ToString();
                this.pesoVivo.Text = fatt.ToString();

                pesoVivo.Text = pesoVivo.Text.Replace('.', ',');

                return mcf;
            }
            catch (Exception ex)
            {
                // Errors are only logged. The method then returns 1, and the text boxes keep
                // whatever was written before the failure.
                Log.LogWrite("Errore nel calcolo del peso vivo: " + ex.ToString(), Log.logType.error, "", "");
            }

            return 1;
        }

        /*************** Campi testo ***************/
        //Funzione per controlli compilazione pagina di sbarco flash
        private bool validaCampi(string IR_partner, string freschezza, string presentazione, string conservazione, string imballaggio, string fa, string gsa, string quantitaSpecie)
        {
            try
            {
                // The partner is optional in general. When present, it must be exactly 12
                // characters long (maximum and minimum both 12) and pass isIRValido after
                // trimming.
                if (!Utility_di_validazione.isEmpty(IR_partner))
                {
                    if (!Utility_di_validazione.LunghezzaTestoMax(IR_partner, 12) || !Utility_di_validazione.LunghezzaTestoMin(IR_partner, 12))
                    {
                        MessageBoxEx.Show("Il numero di registro UE Partner deve essere composto da 12 caratteri.", "Sbarco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                        return false;
                    }

                    if (!Utility_di_validazione.isIRValido(IR_partner.Trim()))
                    {
                        MessageBoxEx.Show("Inserire un numero di registro UE Partner valido, nel seguente formato: primi 3 caratteri alfabetici e i restanti nove numerici (Es: ITA000000000) .", "Sbarco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                        return false;
                    }
                }
                string codAtt = App.GB.codiceAttrezzo;
                // For gears SPR, PTB and PTM an empty partner is rejected whatever the other
                // fields hold.
                if ((codAtt.Equals("SPR") || codAtt.Equals("PTB") || codAtt.Equals("PTM")) && Utility_di_validazione.isEmpty(IR_partner))
                {
                    MessageBoxEx.Show("Il numero di registro della barca è un campo obbligatorio per l'attrezzo selezionato.", "Sbarco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    return false;
                }

                bool campoOK = true;
                // With nonUmano checked the presentation panel is hidden, and every check down to
                // the sovereignty test is skipped, the FAO zone requirement included.
                if (!nonUmano.IsChecked.Value)
                {
                    // A missing presentation, freshness, packaging, conservation, weight or
                    // package count only clears campoOK. The FAO, GSA and numeric-format checks
                    // below can fail first with their own message, and the combined message comes
                    // after them.
                    if (Utility_di_validazione.isEmpty(presentazione))
                    {
                        campoOK = false;
                    }

                    if (Utility_di_validazione.isEmpty(freschezza))
                    {
                        campoOK = false;
                    }

                    if (Utility_di_validazione.isEmpty(imballaggio))
                    {
                        campoOK = false;
                    }

                    if (Utility_di_validazione.isEmpty(conservazione))
                    {
                        campoOK = false;
                    }
                    if (Utility_di_validazione.isEmpty(peso.Text))
                    {
                        campoOK = false;
                    }
                    if (Utility_di_validazione.isEmpty(numConfezioni.Text))
                    {
                        campoOK = false;
                    }
                    if (Utility_di_validazione.isEmpty(fa))
                    {
                        MessageBoxEx.Show("Il campo zona FAO è obbligatorio.", "Sbarco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                        return false;
                    }
                    // GSA is required only for FAO code "37", the code for which
                    // cbZonaFAO_SelectionChanged fills the GSA combo.
                    if (fa == "37" && Utility_di_validazione.isEmpty(gsa))
                    {
                        MessageBoxEx.Show("Il campo Gsa è obbligatorio.", "Sbarco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                        return false;
                    }

                    //controllo numerico campo Numero di confezioni
                    if (!numConfezioni.Text.Equals(""))
                    {
                        if (!Utility_di_validazione.ValoreInteroPositivo(numConfezioni.Text) || !Utility_di_validazione.LunghezzaTestoMax(numConfezioni.Text, 10))
                        {
                            MessageBoxEx.Show("Il numero di confezioni deve essere un valore numerico intero positivo di massimo 10 caratteri.", "Sbarco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                            // The offending box is cleared so the user must re-enter it. Clearing
                            // it also fires its TextChanged handler, which re-runs
                            // AbilitaConferma.
                            numConfezioni.Text = "";
                            return false;
                        }
                    }

                    //controllo numerico campo Peso a confezione
                    if (!peso.Text.Equals(""))
                    {
                        if (!Utility_di_validazione.ValoreNumericoPositivo(peso.Text) || !Utility_di_validazione.LunghezzaTestoMax(peso.Text, 10))
                        {
                            MessageBoxEx.Show("Il peso medio deve essere un valore numerico positivo di massimo 10 caratteri.", "Sbarco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                            peso.Text = "";
                            return false;
                        }
                    }

                    if (campoOK == false)
                    {
                        MessageBoxEx.Show("I campi 'Presentazione', 'Categoria freschezza', 'Tipo imballaggio', 'Stato conservazione', 'Peso medio a confezione', 'N. confezioni' sono obbligatori.", "Sbarco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                        return false;
                    }

                    // Reads the shared zona again. The sovereignty combo becomes mandatory for the
                    // zones accepted by isZonaFAOConSovranita.
                    ZonaFAO zona = recuperaZona(cbZonaFAO);
                    if (isZonaFAOConSovranita(zona))
                    {
                        if (recuperaCodice(cbSovranita).Equals(""))
                        {
                            MessageBoxEx.Show("Per la zona FAO indicata è obbligatorio specificare la sovranità delle acque.", "Sbarco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                            return false;
                        }
                    }
                }

                // Normalises the conversion factor to a comma decimal separator, or to "1" when
                // empty, before inserisciPresentazione converts it to a number.
                if (!fattConversione.Text.Equals(""))
                {
                    fattConversione.Text = fattConversione.Text.Replace(".", ",");
                }
                else
                {
                    fattConversione.Text = "1";
                }
            }
            catch (Exception ex)
            {
                // Any exception during validation counts as a failed validation.
                MessageBoxEx.Show("Errore nei campi inseriti.\n\n" + ex.Message.ToString(), "Sbarco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Funzione per convalida dati in input inseriti 
        /// </summary>
        /// <returns>flag di controllo</returns>
        public bool controlloDatiOk()
        {
            /* quantità */
            if (App.GB.tonnoRosso.Equals("1") && App.GB.codiceSpec.Equals("BFT"))
            {//Numero totale di esemplari
                // In bluefin mode all six fields are required and must be numeric and
                // non-negative. Because of Convert.ToInt32, each value must also fit in an int.
                if (Utility_di_validazione.isEmpty(wtTb.Text) || Utility_di_validazione.isEmpty(nfTb.Text) || Utility_di_validazione.isEmpty(nqTb.Text) || Utility_di_validazione.isEmpty(nbTb.Text) || Utility_di_validazione.isEmpty(sizS6Tb.Text) || Utility_di_validazione.isEmpty(sizS8Tb.Text))
                {
                    MessageBoxEx.Show("Compilare tutti i campi.", "Sbarco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    return false;
                }
                if (Utility_di_validazione.ValoreNumerico(wtTb.Text) && Utility_di_validazione.ValoreNumerico(nfTb.Text) && Utility_di_validazione.ValoreNumerico(nqTb.Text) && Utility_di_validazione.ValoreNumerico(nbTb.Text) && Utility_di_validazione.ValoreNumerico(sizS6Tb.Text) && Utility_di_validazione.ValoreNumerico(sizS8Tb.Text))
                {
                    if (Convert.ToInt32(wtTb.Text) < 0 || Convert.ToInt32(nfTb.Text) < 0 || Convert.ToInt32(nqTb.Text) < 0 || Convert.ToInt32(nbTb.Text) < 0 || Convert.ToInt32(sizS6Tb.Text) < 0 || Convert.ToInt32(sizS8Tb.Text) < 0)
                    {
                        MessageBoxEx.Show("Impossibile inserire valori negativi.", "Sbarco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                        return false;
                    }
                }
                else
                {
                    MessageBoxEx.Show("Inserire solo numeri.", "Sbarco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    return false;
                }
                // Totals must cover the net portion: weight wtTb must be at least nqTb, and count
                // nfTb at least nbTb. Example: wtTb 100 with nqTb 120 is rejected, while 120 with
                // 100 passes.
                if (Convert.ToInt32(wtTb.Text) < Convert.ToInt32(nqTb.Text) || Convert.ToInt32(nfTb.Text) < Convert.ToInt32(nbTb.Text))
                {
                    MessageBoxEx.Show("La quantità e il numero totale di esemplari deve essere maggiore di quella trasportata nelle reti.", "Sbarco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    return false;
                }
            }
            else
            {
                // Outside bluefin mode the quantity must be a whole number greater than zero.
                if (Utility_di_validazione.isEmpty(qta.Text))
                {
                    MessageBoxEx.Show("Il campo 'Quantità' è un campo obbligatorio.", "Sbarco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    return false;
                }
                else if (!Utility_di_validazione.ValoreInteroPositivoMaggioreDiZero(qta.Text))
                {
                    MessageBoxEx.Show("La 'Quantità' deve essere un numero intero positivo.", "Sbarco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    return false;
                }
            }

            // On a first batch the typed progressive must be filled, pass ValoreInteroPositivo and
            // be no lower than progressivoAnnuale. Example: with progressivoAnnuale 5, "4" is
            // rejected and focus returns to the box, while "5" or "6" pass.
            if (partitaDaInserire && (Utility_di_validazione.isEmpty(progressivoPartita.Text) || !Utility_di_validazione.ValoreInteroPositivo(progressivoPartita.Text) || Convert.ToInt32(progressivoPartita.Text) < progressivoAnnuale))
            {
                MessageBoxEx.Show("Il nuovo progressivo deve essere un valore numerico intero positivo maggiore o uguale di " + progressivoAnnuale.ToString(), "Sbarco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                progressivoPartita.Focus();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Funzione per convalida quantità specie inserito 
        /// Viene utilizzata nella pagina lista specie per effettuare il controllo del check
        /// </summary>
        /// <returns>flag di controllo</returns>
        public bool controlloDatiCheckOk()
        {
            // Checks the quantity only. Each failure shows its own message, and the result is
            // false without touching other fields.
            bool flagOk = true;

            if (Utility_di_validazione.isEmpty(qta.Text))
            {
                MessageBoxEx.Show("Il campo quantità è un campo obbligatorio.", "Sbarco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                flagOk = false;
            }
            else
            {
                if (!Utility_di_validazione.ValoreInteroPositivoMaggioreDiZero(qta.Text))
                {
                    MessageBoxEx.Show("La quantità deve essere un numero intero positivo.", "Sbarco", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    flagOk = false;
                }
            }
            return flagOk;
        }

        //Method to populate combos
        private void popolaCombo()
        {
            // Each lookup must return at least one table, otherwise an exception is thrown and
            // UserControl_Loaded shows it. Defaults are the first freshness item, the conservation
            // chosen by display text, the first presentation after reordering (originally index
            // 16), and the third packaging item.
            DL_MV2J_FF dlFreschezza = new DL_MV2J_FF();
            DataSet dsFreschezza = dlFreschezza.select();

            if (dsFreschezza.Tables.Count != 0)
            {
                popolaComboBox(this.cbFreschezza, dsFreschezza);
                cbFreschezza.SelectedIndex = 0;
            }
            else
            {
                throw new Exception("Errore durante il recupero delle informazioni sulla freschezza");
            }

            DL_MV2J_PS dlConservazione = new DL_MV2J_PS();
            DataSet dsConservazione = dlConservazione.select();

            if (dsConservazione.Tables.Count != 0)
            {
                this.popolaComboBox(this.cbConservazione, dsConservazione);
                cbConservazione.Text = "Fresco"; //SETTA IL VALORE DI DEFAULT
            }
            else
            {
                throw new Exception("Errore durante il recupero delle informazioni sullo stato di conservazione");
            }

            DL_MV2J_PR dlPresentazione = new DL_MV2J_PR();
            DataSet dsPresentazione = dlPresentazione.select();

            if (dsPresentazione.Tables.Count != 0)
            {
                this.popolaComboBox(this.cbPresentazione, dsPresentazione);
                this.ordinaComboPresentazione(this.cbPresentazione);
                cbPresentazione.SelectedIndex = 0; //SETTA IL VALORE DI DEFAULT
            }
            else
                throw new Exception("Errore durante il recupero delle informazioni sul tipo di presentazione");

            DL_MV2J_TY dlImballaggio = new DL_MV2J_TY();
            DataSet dsImballaggio = dlImballaggio.select();

            if (dsImballaggio.Tables.Count != 0)
            {
                this.popolaComboBox(cbImballaggio, dsImballaggio);
                cbImballaggio.SelectedIndex = 2;

            }
            else
                throw new Exception("Errore durante il recupero delle informazioni sul tipo di imballaggio");
        }

        /// <summary>
        /// Method to insert Presentazione pesce table DL_DL_MV2JLSPE
        /// </summary>
        /// <param name="flagPresentazioneMultipla"></param>
        /// <param name="flagPresentazioneVuota"></param>
        /// <param name="codiceSpecie"></param>
        /// <param name="presentazione">Codice della Presentazione</param>
        /// <param name="conservazione">Codice della Conservazione</param>
        /// <returns></returns>
        bool inserisciPresentazione(bool flagPresentazioneMultipla, bool flagPresentazioneVuota, string codiceSpecie, string codFreschezza, string codPresentazione, string codConservazione, string codImballaggio, int numConf, decimal pesoConf, string fattConversione, string qta, string numeroSpecie, ZonaFAO zona, string ez, string codiceGSA, string IR_partner)
        {
            // Inserts the species row and its presentation row, or shows a message and returns
            // false when the same presentation key already exists for this landing.
            float fc = 0;
            int progSbarco = Convert.ToInt32(App.GB.codiceSbarco);

            fc = (float)Convert.ToDouble(fattConversione);

            DL_MV2JLSPE dl = new DL_MV2JLSPE();
            // progrPresentazione looks up an existing presentation with the same landing, species,
            // presentation, packaging, conservation, freshness, zone parts, gear, undersize flag
            // and sovereignty. A non-empty result means it was already landed.
            DL_MV2JLSPE_PRO dlPro = new DL_MV2JLSPE_PRO();

            //ControlloPresentazino
            string numeroPresentazione = dlPro.progrPresentazione(progSbarco.ToString(), codiceSpecie, codPresentazione, codImballaggio, codConservazione, codFreschezza, zona.getFa(), zona.getSa(), zona.getId(), zona.getSd(), zona.getUi(), App.GB.codiceAttrezzo, App.GB.sottoTaglia ? "1" : "0", ez);

            // The batch is rebuilt from the label. On a first batch the label lacks the
            // progressive, so the typed progressive is appended here.
            string numeroPartita = valorePartita.Content.ToString();
            if (new DL_MV2J_ETI().isPrimaPartita())
            {
                numeroPartita = numeroPartita + "/" + progressivoPartita.Text;
            }
            // The partner is inserted at index 12, which is right after the ir prefix when ir is
            // 12 characters long. Example: "ABC000000001/dd.MM.yyyy/7" with partner "DEF000000002"
            // becomes "ABC000000001-DEF000000002/dd.MM.yyyy/7".
            if (!IR_partner.Equals("")) numeroPartita = numeroPartita.Insert(12, "-" + IR_partner);

            // The species row is inserted first, and its returned number links the presentation
            // row. qta must be an integer string here because of Convert.ToInt32. The nqTb, nbTb
            // and size boxes are passed as they stand, and the scarto flag from the shared zona
            // goes into the presentation row.
            if (numeroPresentazione.Equals(""))
            {
                numeroPresentazione = dl.inserisciSpecieSbarco(App.GB.ir, progSbarco.ToString(), codiceSpecie, qta, numeroSpecie, null, null, nqTb.Text, nbTb.Text, App.GB.codiceAttrezzo, "WGH", sizS6Tb.Text, sizS8Tb.Text, zona.getFa(), zona.getSa(), zona.getSd(), zona.getUi(), zona.getId(), ez, App.GB.sottoTaglia ? "1" : "0", codiceGSA);
                dlPro.inserisciPresentazioneSbarco(App.GB.ir, progSbarco, numeroPresentazione, codFreschezza, codConservazione, codPresentazione, codImballaggio, numConf, pesoConf, fc, codiceSpecie, Convert.ToInt32(qta), numeroPartita, IR_partner, zona.getScarto());
            }
            else
            {
                // On a duplicate nothing is written, and false keeps the user on the page.
                MessageBoxEx.Show("Specie, taglia, attrezzo, presentazione e Zona FAO già sbarcati.", "Impossibile sbarcare", MessageBoxButton.OK, MessageBoxImage.Asterisk, TextAlignment.Center, "", "", "");
                return false;
            }

            return true;
        }

        private void popolaUltimaPresentazione()
        {
            // Preselects freshness, presentation, conservation and packaging from the species'
            // last saved presentation, using only the first row. Values are matched against each
            // combo's CODE value path.
            DataSet dsSpecie = new DL_MV2JLSPE_PRO().selectUltimaPresentazione(App.GB.codiceSpec);

            if (dsSpecie.Tables.Count != 0 && dsSpecie.Tables[0].Rows.Count != 0)
            {
                if (dsSpecie.Tables[0].Rows[0]["FF"] != null)
                    cbFreschezza.SelectedValue = dsSpecie.Tables[0].Rows[0]["FF"].ToString();
                if (dsSpecie.Tables[0].Rows[0]["PR"] != null)
                    cbPresentazione.SelectedValue = dsSpecie.Tables[0].Rows[0]["PR"].ToString();
                if (dsSpecie.Tables[0].Rows[0]["PS"] != null)
                    cbConservazione.SelectedValue = dsSpecie.Tables[0].Rows[0]["PS"].ToString();
                if (dsSpecie.Tables[0].Rows[0]["TY"] != null)
                    cbImballaggio.SelectedValue = dsSpecie.Tables[0].Rows[0]["TY"].ToString();
            }
        }

        private ZonaFAO recuperaZona(ComboBox cb)
        {
            // Copies FA, SA, ID, SD, UI and CODICE from the selected row into the shared zona.
            // With no selection, the previous values (or nulls before any selection) are returned
            // unchanged. Scarto is never touched here.
            DataRowView drv = (DataRowView)cb.SelectedItem;

            if (drv != null)
            {
                zona.setFa(drv["FA"].ToString());
                zona.setSa(drv["SA"].ToString());
                zona.setId(drv["ID"].ToString());
                zona.setSd(drv["SD"].ToString());
                zona.setUi(drv["UI"].ToString());
                zona.setCodice(drv["CODICE"].ToString());
            }

            return zona;
        }

        private string recuperaZonaGSA(ComboBox cb)
        {
            // Returns the selected area's CODICE, or null when none is selected. validaCampi tests
            // that value through isEmpty.
            string code = null;
            DataRowView drv = (DataRowView)cb.SelectedItem;

            if (drv != null)
            {
                code = drv["CODICE"].ToString();
            }

            return code;
        }

        private void popolaComboBoxFAO(ComboBox cb, DataSet ds)
        {
            // Zone rows display DESCRIZIONE and use CODICE as the value. recuperaZona reads the
            // other columns straight from the selected row.
            cb.ItemsSource = ds.Tables[0].DefaultView;
            cb.DisplayMemberPath = ds.Tables[0].Columns["DESCRIZIONE"].ToString();
            cb.SelectedValuePath = ds.Tables[0].Columns["CODICE"].ToString();
        }

        private void popolaComboBoxGSA(ComboBox cb, DataSet ds)
        {
            cb.ItemsSource = ds.Tables[0].DefaultView;
            cb.DisplayMemberPath = ds.Tables[0].Columns["DESCRIZIONE"].ToString();
            cb.SelectedValuePath = ds.Tables[0].Columns["CODICE"].ToString();
        }

        /// <summary>
        /// j indexes zonaFAOAreaGSASbarcoTrasbordo. This relies on the combo order matching that
        /// list, which holds when both were built from the same entries in Loaded. Zone 37 loads
        /// its GSA areas, pair zones load sovereignty, and any other zone shows neither.
        /// </summary>
        private void cbZonaFAO_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int j = cbZonaFAO.SelectedIndex;
            ZonaFAO zona = recuperaZona(cbZonaFAO);
            string codZonaFAO = zona.getFa();
            // For zone "37" the GSA combo is refilled. It is limited to entry j's GSA when the
            // restricted list is active and j is in range, and otherwise lists every GSA joined to
            // the zone. Sovereignty is hidden and cleared.
            if (zona.getFa().Equals("37"))
            {
                DL_MV2J_GSA dl = new DL_MV2J_GSA();
                if (!App.GB.faoGsaLibere && j >= 0 && j < App.GB.zonaFAOAreaGSASbarcoTrasbordo.Count)
                {
                    DataSet ds = dl.selectGsaFao(zona.getCodice(), App.GB.zonaFAOAreaGSASbarcoTrasbordo[j][1]);
                    popolaComboBoxGSA(cbZonaGSA, ds);
                }
                else
                {
                    DataSet ds1 = dl.selectJoinGsaFao(zona.getCodice());
                    popolaComboBoxGSA(cbZonaGSA, ds1);
                }
                areaGSA.Visibility = Visibility.Visible;
                areaSovranita.Visibility = Visibility.Hidden;
                cbSovranita.SelectedIndex = -1;
            }

            // Zone "37" is not in the sovereignty list, so it also takes the else branch. That
            // branch keeps the GSA area visible with its selection intact and leaves sovereignty
            // hidden.
            if (isZonaFAOConSovranita(zona))
            {
                DataSet ds = new DL_MV2J_PAES().selectSovranita(zona.getCodice());
                areaSovranita.Visibility = Visibility.Visible;
                areaGSA.Visibility = Visibility.Hidden;
                popolaComboBox(cbSovranita, ds);
            }
            else
            {
                areaGSA.Visibility = codZonaFAO.Equals("37") ? Visibility.Visible : Visibility.Hidden;
                if (!codZonaFAO.Equals("37"))
                    cbZonaGSA.SelectedIndex = -1;
                areaSovranita.Visibility = Visibility.Hidden;
                cbSovranita.SelectedIndex = -1;
            }
            // A red border marks the zone as still missing, and navy marks a chosen one.
            if (cbZonaFAO.SelectedIndex < 0) cbZonaFAO.BorderBrush = System.Windows.Media.Brushes.Red;
            else cbZonaFAO.BorderBrush = System.Windows.Media.Brushes.Navy;
            AbilitaConferma();
        }

        //e' prevista da tutte le richieste dei serventi una combo di selezione delle sovranita delle acque solo per le zone FAO: 27, 57, 51, 34, 47
        private bool isZonaFAOConSovranita(ZonaFAO zona)
        {
            // The catch covers a zona whose fa is still null because no zone row has been read
            // yet. Such a zona counts as having no sovereignty.
            try
            {
                return zona.getFa().Equals("27") || zona.getFa().Equals("57") || zona.getFa().Equals("51") || zona.getFa().Equals("34") || zona.getFa().Equals("47");
            }
            catch
            {
                return false;
            }
        }

        /*<summary>
        *Imposta il testo inserito nel campo impostato che accetta solo numeri
        *</summary>
        */
        #region allow input of numbers only
        //permette solo numeri
        private void qta_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any run of non-digits, so setting Handled drops that input and
            // only 0–9 reach the box. Decimal separators and signs cannot be typed into quantity,
            // package count or weight.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        private void numConfezioni_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        private void peso_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        #endregion

        #region Tonno Rosso
        //permette solo numeri
        private void wtTb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Applies the same digit-only filter to the six bluefin fields, which controlloDatiOk
            // later converts with Convert.ToInt32.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        private void nfTb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        private void nqTb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        private void nbTb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        private void sizS6Tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        private void sizS8Tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        #endregion


        private void qta_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A new quantity recomputes the conversion factor and live weight, then the weight per
            // package, before Continue is re-evaluated.
            calcolaFattoreDiConversione(recuperaCodice(cbPresentazione), recuperaCodice(cbConservazione));
            CalcolaPesoConfezione();
            AbilitaConferma();
        }
        private void peso_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Parses the weight as a float and writes it back with no decimals. Setting Text here
            // raises TextChanged again, and the chain ends once the formatted text equals the
            // current text.
            if (!String.IsNullOrWhiteSpace(((TextBox)sender).Text))
            {
                float res;
                if (float.TryParse(((TextBox)sender).Text, out res))
                {
                    ((TextBox)sender).Text = res.ToString("0");
                }
            }
            AbilitaConferma();
        }
        private void numConfezioni_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A new package count changes the derived weight per package, which
            // CalcolaPesoConfezione writes into peso.
            CalcolaPesoConfezione();
            AbilitaConferma();
        }

        private void AbilitaConferma()
        {
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            // Continue is disabled first and re-enabled only if no check returns early. Each check
            // applies only to visible fields. Example: in bluefin mode qta is collapsed, so an
            // empty qta is ignored, while an empty wtTb keeps Continue disabled.
            if (qta.Visibility == Visibility.Visible && qta.Text.Length == 0) return;
            if (numSpe.Visibility == Visibility.Visible && numSpe.Text.Length == 0) return;
            // With nonUmano checked, the presentation fields, weight, package count, zone, GSA and
            // sovereignty do not block Continue.
            if (!nonUmano.IsChecked.Value)
            {
                if (peso.Visibility == Visibility.Visible && peso.Text.Length == 0) return;
                if (numConfezioni.Visibility == Visibility.Visible && numConfezioni.Text.Length == 0) return;
                if (cbPresentazione.Visibility == Visibility.Visible && cbPresentazione.Text == "") return;
                if (cbFreschezza.Visibility == Visibility.Visible && cbFreschezza.Text == "") return;
                // Packaging is tested by selected index, while the other combos are tested by
                // their displayed text.
                if (cbImballaggio.Visibility == Visibility.Visible && cbImballaggio.SelectedIndex < 0) return;
                if (cbConservazione.Visibility == Visibility.Visible && cbConservazione.Text == "") return;
                if (cbZonaFAO.Visibility == Visibility.Visible && cbZonaFAO.SelectedItem == null) return;
                if (areaGSA.Visibility == Visibility.Visible && cbZonaGSA.Text == "") return;
                if (areaSovranita.Visibility == Visibility.Visible && cbSovranita.Text == "") return;
                if (cbZonaFAO.SelectedItem == null) return;
            }
            if (stackTonnoRosso.Visibility == Visibility.Visible)
            {
                if (wtTb.Visibility == Visibility.Visible && wtTb.Text.Length == 0) return;
                if (nbTb.Visibility == Visibility.Visible && nbTb.Text.Length == 0) return;
                if (nfTb.Visibility == Visibility.Visible && nfTb.Text.Length == 0) return;
                if (nqTb.Visibility == Visibility.Visible && nqTb.Text.Length == 0) return;
                if (sizS6Tb.Visibility == Visibility.Visible && sizS6Tb.Text.Length == 0) return;
                if (sizS8Tb.Visibility == Visibility.Visible && sizS8Tb.Text.Length == 0) return;
            }
            string codAtt = App.GB.codiceAttrezzo;
            // For SPR, PTB and PTM an empty partner leaves Continue disabled. Every other case
            // that reaches this point enables it.
            if ((codAtt.Equals("SPR") || codAtt.Equals("PTB") || codAtt.Equals("PTM")) && String.IsNullOrEmpty(IR_partner.Text))
            {
            }
            else ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
        }

        private void cbFreschezza_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marks the combo red while nothing is selected and navy otherwise, then re-evaluates
            // Continue. The other combo handlers below follow the same pattern.
            ComboBox tbxCur = (ComboBox)sender;
            int i = tbxCur.SelectedIndex;
            if (i < 0) tbxCur.BorderBrush = System.Windows.Media.Brushes.Red;
            else tbxCur.BorderBrush = System.Windows.Media.Brushes.Navy;
            AbilitaConferma();
        }

        private void cbImballaggio_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox tbxCur = (ComboBox)sender;
            int i = tbxCur.SelectedIndex;
            if (i < 0) tbxCur.BorderBrush = System.Windows.Media.Brushes.Red;
            else tbxCur.BorderBrush = System.Windows.Media.Brushes.Navy;
            AbilitaConferma();
        }

        private void cbPresentazione_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox tbxCur = (ComboBox)sender;
            int i = tbxCur.SelectedIndex;
            if (i < 0) tbxCur.BorderBrush = System.Windows.Media.Brushes.Red;
            else tbxCur.BorderBrush = System.Windows.Media.Brushes.Navy;
            // Presentation and conservation together select the conversion factor, so a change to
            // either recomputes the factor and the live weight.
            calcolaFattoreDiConversione(recuperaCodice(cbPresentazione), recuperaCodice(cbConservazione));
            AbilitaConferma();
        }

        private void cbConservazione_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox tbxCur = (ComboBox)sender;
            int i = tbxCur.SelectedIndex;
            if (i < 0) tbxCur.BorderBrush = System.Windows.Media.Brushes.Red;
            else tbxCur.BorderBrush = System.Windows.Media.Brushes.Navy;
            calcolaFattoreDiConversione(recuperaCodice(cbPresentazione), recuperaCodice(cbConservazione));
            AbilitaConferma();
        }
        private void progressivoPartita_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Digit-only filter for the batch progressive, which controlloDatiOk compares with
            // progressivoAnnuale.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void progressivoPartita_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void numSpe_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void numSpe_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Digit-only filter for the specimen count.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        //AreaGSA
        private void cbZonaGSA_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox tbxCur = (ComboBox)sender;
            int i = tbxCur.SelectedIndex;
            if (i < 0) tbxCur.BorderBrush = System.Windows.Media.Brushes.Red;
            else tbxCur.BorderBrush = System.Windows.Media.Brushes.Navy;
            AbilitaConferma();
        }

        private void cbSovranita_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox tbxCur = (ComboBox)sender;
            int i = tbxCur.SelectedIndex;
            if (i < 0) tbxCur.BorderBrush = System.Windows.Media.Brushes.Red;
            else tbxCur.BorderBrush = System.Windows.Media.Brushes.Navy;
            AbilitaConferma();
        }
        /// <summary>
        /// Shared handler that only re-evaluates Continue after a text edit.
        /// </summary>
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }
        private void DropDownClosed(object sender, EventArgs e)
        {
            AbilitaConferma();
        }
        private void CalcolaPesoConfezione()
        {
            try
            {
                // Weight per package is total weight divided by package count, truncated to an
                // integer. The total comes from qta, or from wtTb in bluefin mode, parsed with the
                // it-IT culture. The count uses the current culture. Example: "250" and 3 packages
                // give 83.33…, written as "83".
                decimal intPeso = 0;
                decimal intNumeroConfezioni = 0;
                decimal.TryParse(numConfezioni.Text, out intNumeroConfezioni);
                if (qta.Visibility == Visibility.Visible) decimal.TryParse(qta.Text, System.Globalization.NumberStyles.Any, new System.Globalization.CultureInfo("it-IT"), out intPeso);
                else decimal.TryParse(wtTb.Text, System.Globalization.NumberStyles.Any, new System.Globalization.CultureInfo("it-IT"), out intPeso);
                // A zero or unparsable package count writes "0" instead of dividing. Writing peso
                // raises peso_TextChanged.
                if (intNumeroConfezioni == 0)
                {
                    peso.Text = "0";
                }
                else
                {
                    int pesoCalc = (int)(intPeso / intNumeroConfezioni);
                    peso.Text = pesoCalc.ToString();
                }
            }
            catch (Exception ex)
            {
                // Failures, such as an int overflow in the cast, are logged at debug level, and
                // peso keeps its previous text.
                Log.LogWrite(ex.Message, Log.logType.debug, "", "");
            }

        }

        private void cbZonaGSA_DropDownClosed(object sender, EventArgs e)
        {
            AbilitaConferma();
        }

        private void cbSovranita_DropDownClosed(object sender, EventArgs e)
        {
            AbilitaConferma();
        }

        private void wtTb_TextChanged(object sender, TextChangedEventArgs e)
        {
            // In bluefin mode wtTb replaces qta as the total for the weight per package, so its
            // edits recompute it.
            CalcolaPesoConfezione();
            AbilitaConferma();
        }

        private void IR_partner_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The partner is required for some gears, so each edit re-evaluates Continue.
            AbilitaConferma();
        }
        private void caricaFAOGSA(string specie)
        {
            // Fetches the available non-undersize FAO/GSA rows for the landing date and species
            // and passes them into the undersize query. Only that second result becomes the shared
            // zone list.
            string data = App.GB.dataSbarco;
            DataSet ds = Utility.faoGsaDisponibiliTutteNonSottotaglia(data, App.GB.tonnoRosso, specie);
            DataSet ds1 = Utility.faoGsaDisponibiliTutteSottoTaglia(data, App.GB.tonnoRosso, ds, specie);
            listaSpecie(ds1);
        }

        private void listaSpecie(DataSet ds)
        {
            DataSet lista = new DataSet();
            DataTable lista2 = new DataTable();
            lista2.Columns.Add("AREA_GSA");
            lista2.Columns.Add("ZONA_FAO");
            lista2.Columns.Add("GE");

            // The shared list is rebuilt from scratch. Each row of every table becomes entry i,
            // holding the FAO zone at [0], the GSA at [1] and "default" or "" at [2].
            // UserControl_Loaded reads [0], and cbZonaFAO_SelectionChanged reads [1].
            App.GB.zonaFAOAreaGSASbarcoTrasbordo.Clear();
            int i = 0;
            if (ds.Tables.Count != 0)
            {
                for (int j = 0; j < ds.Tables.Count; j++)
                {
                    foreach (DataRow dtrow in ds.Tables[j].Rows)
                    {
                        string zonaFAO = dtrow["ZONA_FAO"].ToString();
                        string gsa = dtrow["AREA_GSA"].ToString();
                        AggiungiElemento(i, zonaFAO);
                        AggiungiElemento(i, gsa);
                        AggiungiElemento(i, VerificaDefault(dtrow));
                        i++;
                    }
                }
                lista.Tables.Add(lista2);
            }
        }
        private static void AggiungiElemento(int riga, string valore)
        {
            // Grows the outer list with empty entries until index riga exists, then appends the
            // value. Example: with an empty list the first call for riga 0 adds one entry, and the
            // next two calls for riga 0 only append.
            while (!(App.GB.zonaFAOAreaGSASbarcoTrasbordo.Count > riga))
            {
                App.GB.zonaFAOAreaGSASbarcoTrasbordo.Add(new List<string>());
            }
            App.GB.zonaFAOAreaGSASbarcoTrasbordo[riga].Add(valore);
        }

        private static string VerificaDefault(DataRow dr)
        {
            // "default" marks rows whose gear GE equals the current gear code.
            if (App.GB.codiceAttrezzo == dr["GE"].ToString()) return "default";
            else return "";
        }

        private void nonUmano_Click(object sender, RoutedEventArgs e)
        {
            // Checking hides the presentation panel and marks the shared zona with scarto "1", and
            // validaCampi and AbilitaConferma then skip the presentation checks. Unchecking
            // restores the panel and clears the flag.
            if (nonUmano.IsChecked.Value)
            {
                PresentazionePanel.Visibility = Visibility.Collapsed;
                zona.setScarto("1");
            }
            else
            {
                PresentazionePanel.Visibility = Visibility.Visible;
                zona.setScarto("");
            }
            AbilitaConferma();
        }
    }
}
