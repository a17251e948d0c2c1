/*
 * Shows and saves one presentation record for a species being transshipped. It reads the chosen
 * species, quantity, gear and zone from the shared App.GB globals, fills the lookup combos, and on
 * confirm validates the input and writes the record through the data-layer classes before
 * navigating away. Control arrives through the main page's NewMessage event and through WPF input,
 * selection and text-change handlers, most of which end in AbilitaConferma, which enables or
 * disables the page's Continue button. Ordinary catch is entered as kilograms in qta, while
 * bluefin tuna ("BFT" with App.GB.tonnoRosso equal to "1") is entered as six counts checked
 * against availability read at load time. FAO and GSA choices are either free or limited to the
 * pairs stored in App.GB.zonaFAOAreaGSASbarcoTrasbordo, and that list's row order must match the
 * FAO combo's row order.
 */
namespace elneTo.components {
    #region using directives

    using dataLayer;
    using dataLayer.businessLayer;

    using elneTo.core;
    using elneTo.Resources;
    using elneTo.Views;

    using System;
    using System.Data;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using businessLayer;

    #endregion

    /// <summary>
    /// Logica di interazione per UserControlPresentazionePesceTrasbordo.xaml
    /// </summary>
    public partial class UserControlPresentazionePesceTrasbordo: UserControl {
        
        /// <summary>
        /// Subscribes to the main page's command messages and decides which quantity fields are
        /// visible. Outside tuna mode the tuna table is hidden, and BFT and SWO also get a specimen
        /// count. In tuna mode every species except BFT gets the count. BFT in tuna mode keeps the
        /// count hidden here, because its numbers come from the tuna table.
        /// </summary>
        public UserControlPresentazionePesceTrasbordo() {
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;

            Webpart.SetupPagina(true, false, false, true, false, false, "", "Presentazione pesce in Trasbordo", "CONFERMA", "");

            //modifiche per tonno rosso
            if (!App.GB.tonnoRosso.Equals("1")) {
                stackTonnoRosso.Visibility = Visibility.Collapsed;

                // When bluefin-tuna mode is off, bluefin and swordfish ask for a specimen count.
                if (App.GB.codiceSpecieTrasbordo.Equals("BFT") || App.GB.codiceSpecieTrasbordo.Equals("SWO")) {
                    numSpeLabel.Visibility = Visibility.Visible;
                    numSpe.Visibility = Visibility.Visible;
                }
            }

            // Example: with tonnoRosso "1" and species "SWO", numSpe is shown. With tonnoRosso "1"
            // and "BFT", neither block runs, and UserControl_Loaded later hides qta.
            if (App.GB.tonnoRosso.Equals("1") && !App.GB.codiceSpecieTrasbordo.Equals("BFT")) {
                numSpeLabel.Visibility = Visibility.Visible;
                numSpe.Visibility = Visibility.Visible;
            }
            //fine modifiche per tonno rosso
        }

        /// <summary>
        /// Dispatches the host page's commands: "Continua" runs the confirm path and "Indietro" the
        /// back path. "Unload" detaches this handler from the controller of App.GB.paginaPadre when
        /// one is set. "Aux" and any other message are ignored.
        /// </summary>
        public void MessageHandler(String message) {
            switch (message) {
                case "Continua":
                    Conferma();
                    break;
                case "Indietro":
                    Indietro();
                    break;
                case "Aux":
                    break;
                case "Unload":
                    // Without this removal the handler would stay attached, and later "Continua"
                    // messages would reach this control as well.
                    if (App.GB.paginaPadre!=null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
                    break;
                default:
                    // NOP
                    break;
            }
        }

        /// <summary>
        /// Fills the form once the control is loaded. The tuna-specific fields are set up first,
        /// then the FAO/GSA combos, then the lookup combos. Any exception stops the remaining steps
        /// and is only shown as a warning.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            try {
                // Starting values come from the globals set by the previous page. The availability
                // labels are reset to "0", so if no availability row matches below,
                // checkCorretezzaDisponibilita rejects any tuna quantity above zero.
                nomeSpecie.Content = App.GB.nomeSpecieTrasbordo;
                qta.Text = App.GB.quantitaTrasbordo;
                numSpe.Text = App.GB.numeroSpecieTrasbordo;

                //modifica per tonno rosso
                wtTbDisp.Content = "0";
                nfTbDisp.Content = "0";
                nqTbDisp.Content = "0";
                nbTbDisp.Content = "0";
                sizS6TbDisp.Content = "0";
                sizS8TbDisp.Content = "0";

                //se la specie è tonno rosso
                if (App.GB.codiceSpecieTrasbordo.Equals("BFT") && App.GB.tonnoRosso.Equals("1")) {
                    //il nome della specie è la descrizione
                    nomeSpecie.Content = "Tonno rosso " + App.GB.codiceSpecieTrasbordo;

                    //non devi inserire la quantità in kg
                    qtaLabel.Visibility = Visibility.Collapsed;
                    // With qta hidden, AbilitaConferma no longer requires it, and
                    // CalcolaPesoConfezione reads the weight from wtTb instead.
                    qta.Visibility = Visibility.Collapsed;


                    //i campi sono editabili
                    cbPresentazione.IsEnabled = true;
                    cbFreschezza.IsEnabled = true;
                    cbConservazione.IsEnabled = true;
                    cbImballaggio.IsEnabled = true;

                    // The editable tuna boxes start at zero and are overwritten only when a
                    // matching availability row is found.
                    wtTb.Text = "0";
                    nfTb.Text = "0";
                    nqTb.Text = "0";
                    nbTb.Text = "0";
                    sizS6Tb.Text = "0";
                    sizS8Tb.Text = "0";

                    //recupero tutte le quantità disponibili del tonno 

                    DataSet disponibilita = Utility.specieDisponibili(App.GB.dataTrasbordo, App.GB.tonnoRosso);

                    // An empty result leaves every tuna value at "0".
                    if (disponibilita.Tables.Count != 0 && disponibilita.Tables[0].Rows.Count != 0) {
                        for (int i = 0; i < disponibilita.Tables[0].Rows.Count; i++) {
                            // A row matches only when its total weight, total count, gear, FAO
                            // zone and GSA area all equal the values of the species picked
                            // earlier. If several rows match, the last one wins, because each
                            // match overwrites the labels.
                            if (App.GB.quantitaTrasbordo == Utility.ConverteDaObjectToStringaDecimal(disponibilita.Tables[0].Rows[i]["TOTALE"]) &&
                                    App.GB.numeroSpecieTrasbordo == disponibilita.Tables[0].Rows[i]["TOTALENF"].ToString() &&
                                        App.GB.codiceAttrezzo == disponibilita.Tables[0].Rows[i]["GE"].ToString() &&
                                                App.GB.zonaFAOTrasbordo == disponibilita.Tables[0].Rows[i]["ZONA_FAO"].ToString() &&
                                                        App.GB.zonaGSATrasbordo == disponibilita.Tables[0].Rows[i]["AREA_GSA"].ToString()) {

                                // TOTALE and TOTALENQ pass through the decimal conversion before
                                // validation, while the count columns are read as text.
                                wtTbDisp.Content = Utility_di_validazione.getInteroPositivoFloat(Utility.ConverteDaObjectToStringaDecimal(disponibilita.Tables[0].Rows[i]["TOTALE"]));
                                nfTbDisp.Content =  Utility_di_validazione.getInteroPositivo(disponibilita.Tables[0].Rows[i]["TOTALENF"].ToString());
                                nqTbDisp.Content =  Utility_di_validazione.getInteroPositivoFloat(Utility.ConverteDaObjectToStringaDecimal(disponibilita.Tables[0].Rows[i]["TOTALENQ"]));
                                nbTbDisp.Content =  Utility_di_validazione.getInteroPositivo(disponibilita.Tables[0].Rows[i]["TOTALENB"].ToString());
                                sizS6TbDisp.Content =  Utility_di_validazione.getInteroPositivo(disponibilita.Tables[0].Rows[i]["TOTALES6"].ToString());
                                sizS8TbDisp.Content =  Utility_di_validazione.getInteroPositivo(disponibilita.Tables[0].Rows[i]["TOTALES8"].ToString());

                                // The editable boxes start at the full available amounts, so
                                // confirming without edits transships everything available.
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
                } else {
                    //se non è tonno rosso nascondo la componente della tabella per i punti di blu
                    stackTonnoRosso.Visibility = Visibility.Collapsed;
                }
               

                //prendo la zona fao
                if (!App.GB.faoGsaLibere) {
                    // In restricted mode this first rebuilds App.GB.zonaFAOAreaGSASbarcoTrasbordo.
                    // Each entry holds [FAO, GSA, "default" or ""] and is read by index below and
                    // in cbZonaFAO_SelectionChanged.
                    caricaFAOGSA(App.GB.codiceSpecieTrasbordo);

                    //se il pescato ha una sola fao gsa, le devo mettere in join in modo che ci sia un risultato sulla combo
                    DataSet ds = new DataSet();
                    int defaultSelectionIndex = -1;
                    // Each entry's FAO range rows are merged into a single DataSet. The combo's
                    // row i is therefore expected to belong to list entry i, which
                    // cbZonaFAO_SelectionChanged relies on when it indexes the list by
                    // SelectedIndex.
                    for (int i = 0; i < App.GB.zonaFAOAreaGSASbarcoTrasbordo.Count; i++) {
                        DataSet ds1 = Utility.selectRangeZoneFAO(App.GB.zonaFAOAreaGSASbarcoTrasbordo[i][0]);
                        ds.Merge(ds1, true, MissingSchemaAction.Add);

                        // The preselected zone is the last entry whose FAO equals the
                        // transshipment's FAO, or -1 when none does.
                        if (App.GB.zonaFAOAreaGSASbarcoTrasbordo[i][0] == App.GB.zonaFAOTrasbordo) defaultSelectionIndex = i;
                    }

                    popolaComboBoxFAO(cbZonaFAO, ds);
                    // Setting the index fires cbZonaFAO_SelectionChanged, which may fill
                    // cbZonaGSA. That is why the GSA item count is checked only after this line.
                    cbZonaFAO.SelectedIndex = defaultSelectionIndex;

                    // Several GSA choices force the user to pick one; exactly one is selected
                    // automatically; none leaves the combo as it is.
                    if (cbZonaGSA.Items.Count > 1) cbZonaGSA.SelectedIndex = -1;
                    else if (cbZonaGSA.Items.Count == 1) cbZonaGSA.SelectedIndex = 0;
                } else {
                    // In free mode every FAO zone is offered and nothing is preselected.
                    DataSet ds = Utility.selectZoneFAO();
                    popolaComboBoxFAO(cbZonaFAO, ds);
                }

                // Throws when any lookup returns no table, which ends loading through the catch
                // below.
                popolaCombo();

                // In tuna BFT mode this copies the NB count, its available value or 0, as the
                // number of packages.
                numConfezioni.Text = nbTb.Text;

                // This final selection replaces the index 2 that popolaCombo set on the packaging
                // combo.
                cbImballaggio.SelectedIndex = 0;
            }catch(Exception exce) {
                MessageBoxEx.Show(exce.Message, "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Reads the GSA code from the CODICE column. Unlike recuperaCodice, it returns null rather
        /// than an empty string when nothing is selected.
        /// </summary>
        private string recuperaZonaGSA(ComboBox cb) {
            string codice = null;
            DataRowView dtrwSelectedItem = (DataRowView)cb.SelectedItem;
            if (dtrwSelectedItem != null) {
                codice = dtrwSelectedItem["CODICE"].ToString();
            }
            return codice;
        }

        /// <summary>
        /// Confirm path. It validates the quantities and availability, reads every combo, validates
        /// the remaining fields, then inserts the presentation. After a successful insert it clears
        /// the species globals and navigates to path.NAVECEDENTE. Any exception, including a
        /// conversion failure, is shown as a warning and the page stays open.
        /// </summary>
        private void Conferma() {
            try {
                // The && ensures availability is checked only after controlloDatiOk has confirmed
                // numeric input, because checkCorretezzaDisponibilita converts the tuna fields
                // with Convert.ToInt32, which throws on bad text.
                if (controlloDatiOk() && checkCorretezzaDisponibilita()) {
                    int nProgr = Convert.ToInt32(App.GB.progressivoTrasbordo);
                    string codFresch = recuperaCodice(cbFreschezza);
                    string codPres = recuperaCodice(cbPresentazione);
                    string codCons = recuperaCodice(cbConservazione);
                    string codImb = recuperaCodice(cbImballaggio);
                    ZonaFAO fao = recuperaZona(cbZonaFAO);
                    string sov = recuperaCodiceSovranita(cbSovranita);

                    string zonaGSA = recuperaZonaGSA(cbZonaGSA);


                    

                    // Each failed rule in validaCampi shows its own message, so the user may see
                    // several warnings before nothing is saved.
                    if (validaCampi(codFresch, codPres, codCons, codImb, fao.getFa(), zonaGSA)) {
                        int numConf = 0;
                        // validaCampi allows up to 10 digits, so a value above int's range makes
                        // Convert.ToInt32 throw here, and the catch below reports it.
                        if (!numConfezioni.Text.Equals("")) numConf = Convert.ToInt32(numConfezioni.Text);
                        decimal pesoConf = 0;
                        // peso is normally already an integer, because peso_TextChanged rounds it.
                        // Text that still does not parse as long is stored as 0.
                        if (!peso.Text.Equals("")) {
                            long peso_long = 0;
                            bool success = long.TryParse(peso.Text, out peso_long);
                            if (success)
                                pesoConf = peso_long;
                            else
                                pesoConf = 0;
                        }



                        string qta = this.qta.Text;

                        string numeroSpecie = this.numSpe.Text;
                        //se il pescato è tonno rosso e so BFT allora le quantità le imposto da tonnoRosso textBox
                        if (App.GB.tonnoRosso.Equals("1") && App.GB.codiceSpecieTrasbordo.Equals("BFT")) {
                            qta = wtTb.Text;
                            numeroSpecie = nfTb.Text;
                        }
                         

                        // The record is written only when no presentation with the same key
                        // exists. Otherwise inserisciPresentazione shows a message, and the
                        // globals and current page are kept.
                        if (inserisciPresentazione(true,
                            false,
                            App.GB.codiceSpecieTrasbordo,
                            codFresch,
                            codPres, codCons, codImb, numConf, pesoConf, fattConversione.Text, qta, numeroSpecie, zonaGSA, fao, sov)) {
                            App.GB.numeroSpecieTrasbordo = "";
                            App.GB.nomeSpecie = "";
                            App.GB.codiceSpecie = "";
                            App.GB.codiceAttrezzo = "";
                            App.GB.nomeAttrezzo = "";
                            App.GB.pesoSpecie = "";

                            // Clearing the globals first means the next page starts without the
                            // species just handled.
                            var viewState = ViewState.getInstance();
                            viewState.getViewState_STATIC(path.NAVECEDENTE, "GDB", "vs=", App.GB.pagina);
                        }
                    }
                }
            }catch(Exception exce) {
                MessageBoxEx.Show(exce.Message, "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Back path. It clears the same species globals as a successful confirm, without saving,
        /// and returns to App.GB.BackViewState.
        /// </summary>
        private void Indietro() {
            App.GB.numeroSpecieTrasbordo = "";
            App.GB.nomeSpecie = "";
            App.GB.codiceSpecie = "";
            App.GB.codiceAttrezzo = "";
            App.GB.nomeAttrezzo = "";
            App.GB.pesoSpecie = "";
            var viewState = ViewState.getInstance();
            viewState.getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Binds a lookup combo to the first table, showing DENOM and using CODE as the value.
        /// recuperaCodice and recuperaCodiceSovranita read the CODE column back from the selected
        /// row.
        /// </summary>
        private void popolaComboBox(ComboBox cb, DataSet ds) {
            cb.ItemsSource = ds.Tables[0].DefaultView;
            cb.DisplayMemberPath = ds.Tables[0].Columns["DENOM"].ToString();
            cb.SelectedValuePath = ds.Tables[0].Columns["CODE"].ToString();
        }

        /// <summary>
        /// Returns the CODE of the selected row, or "" when nothing is selected. Callers treat ""
        /// as a missing choice.
        /// </summary>
        private string recuperaCodice(ComboBox cb) {
            string codice = "";
            DataRowView dtrwSelectedItem = (DataRowView)cb.SelectedItem;
            if (dtrwSelectedItem != null) {
                codice = dtrwSelectedItem["CODE"].ToString();
            }
            return codice;
        }

        /// <summary>
        /// Looks up the conversion factor for the species, presentation and conservation. It writes
        /// the factor into fattConversione and the live weight (factor times qta) into pesoVivo.
        /// Example: factor 1.5 with qta "200" gives 300.0, shown with a comma. When qta is empty
        /// the live weight is 1.
        /// </summary>
        private decimal calcolaFattoreDiConversione(string codPres, string codCons) {
            decimal fatt;
            try {
                fatt = 0;
                // With either code missing, the method returns 1 and leaves both displayed fields
                // unchanged.
                if (codPres == "" || codCons == "") {
                    return 1.00M;
                }
                DL_MV2J_CF clsCF = new DL_MV2J_CF();
                decimal cons = clsCF.select(App.GB.codiceSpecieTrasbordo, codPres, codCons);
                // A factor of 0 from the lookup is treated as 1, so the live weight never becomes
                // zero because of a missing factor.
                if (cons == 0)
                    cons = 1;
                //calcolo automaticamente il peso vivo, esattamente come quando si fa l'imbarco pesca
                if (qta.Text != "") fatt = cons*Utility.ConverteToDecimal(qta.Text);
                else fatt = 1;

                // The factor shown here is what Conferma later passes to inserisciPresentazione,
                // after validaCampi converts any dot to a comma.
                this.fattConversione.Text = cons.ToString();
                this.pesoVivo.Text = fatt.ToString();
                this.pesoVivo.Text = this.pesoVivo.Text.Replace('.', ',');

                return cons;
            }
            catch (Exception exception) {
                // On failure the error is only logged, the fields keep whatever was already
                // written, and 1 is returned.
                Log.LogWrite("Errore nel calcolo del peso vivo: " + exception, Log.logType.error, "", "");
            }
            return 1;

        }

        /// <summary>
        /// The sovereignty combo is bound through popolaComboBox, so its code is also in the CODE
        /// column.
        /// </summary>
        private string recuperaCodiceSovranita(ComboBox cb) {
            string codice = "";
            DataRowView dtrwSelectedItem = (DataRowView)cb.SelectedItem;
            if (dtrwSelectedItem != null) {
                codice = dtrwSelectedItem["CODE"].ToString();
            }
            return codice;
        }

        /// <summary>
        /// Checks the non-quantity fields and returns false if any rule fails. Every failing rule
        /// shows its own warning instead of stopping at the first. FAO and GSA are read straight
        /// from the combos' CODICE column. fattConversione is also normalised here as a side
        /// effect.
        /// </summary>
        private bool validaCampi(string freschezza,
                                 string presentazione,
                                 string conservazione,
                                 string imballaggio,
                                 string fao,
                                 string gsa) {
            bool esito = true;
            try {
                string zonaFao = null;
                string zonaGsa = null;

                // A row whose CODICE is blank counts as no selection, the same as an empty combo.
                DataRowView dtrwSelectedItemFAO = (DataRowView)cbZonaFAO.SelectedItem;
                if (dtrwSelectedItemFAO != null && !string.IsNullOrWhiteSpace(dtrwSelectedItemFAO["CODICE"].ToString())) {
                    zonaFao = dtrwSelectedItemFAO["CODICE"].ToString();
                }

                DataRowView dtrwSelectedItemGSA = (DataRowView)cbZonaGSA.SelectedItem;
                if (dtrwSelectedItemGSA != null && !string.IsNullOrWhiteSpace(dtrwSelectedItemGSA["CODICE"].ToString())) {
                    zonaGsa = dtrwSelectedItemGSA["CODICE"].ToString();
                }


                if (Utility_di_validazione.isEmpty(zonaFao)) {
                    MessageBoxEx.Show("Il campo zona FAO è obbligatorio.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Warning);
                    esito = false;
                } else {
                    // GSA is required only when the FAO code contains "37" anywhere. This is a
                    // substring test, unlike the exact FA comparison in
                    // cbZonaFAO_SelectionChanged.
                    if (zonaFao.Contains("37") && Utility_di_validazione.isEmpty(zonaGsa)) {
                        MessageBoxEx.Show("Il campo Gsa è obbligatorio.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Warning);
                        esito = false;
                    }
                }

                if (Utility_di_validazione.isEmpty(presentazione)) {
                    MessageBoxEx.Show("Il campo presentazione è obbligatorio.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Warning);
                    esito = false;
                }
                // Package count and average weight are optional. When filled they must be
                // positive, numeric and at most 10 characters long, and an invalid value is
                // cleared so the user re-enters it.
                if (!numConfezioni.Text.Equals("")) {
                    if (!Utility_di_validazione.ValoreInteroPositivo(numConfezioni.Text) || !Utility_di_validazione.LunghezzaTestoMax(numConfezioni.Text, 10)) {
                        MessageBoxEx.Show("Il numero di confezioni deve essere un valore numerico intero positivo di massimo 10 caratteri.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Warning);
                        numConfezioni.Text = "";
                        esito = false;
                    }
                }
                if (!peso.Text.Equals("")) {
                    if (!Utility_di_validazione.ValoreNumericoPositivo(peso.Text) || !Utility_di_validazione.LunghezzaTestoMax(peso.Text, 10)) {
                        MessageBoxEx.Show("Il peso medio deve essere un valore numerico positivo di massimo 10 caratteri.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Warning);
                        peso.Text = "";
                        esito = false;
                    }
                }


                if (!fattConversione.Text.Equals("")) {
                    fattConversione.Text = fattConversione.Text.Replace(".", ",");
                } else {
                    fattConversione.Text = "1";
                }

                

                ZonaFAO zona = recuperaZona(cbZonaFAO);
                // Zones listed by isZonaFAOConSovranita also need a water-sovereignty code.
                if (isZonaFAOConSovranita(zona)) {
                    if (recuperaCodice(cbSovranita).Equals("")) {
                        MessageBoxEx.Show("Per la zona FAO indicata è obbligatorio specificare la sovranità delle acque.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Warning);
                        esito = false;
                    }
                }
            }
            catch(Exception exp) {
                // After an exception a generic warning is shown, and the method returns whatever
                // esito held at that point.
                MessageBoxEx.Show("Errore nei campi inseriti.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return esito;
        }

        /// <summary>
        /// Fills freshness, conservation, presentation and packaging from their lookup classes in
        /// that order and sets a default for each. A lookup that returns no tables throws, and the
        /// combos after it are left unfilled.
        /// </summary>
        private void popolaCombo() {
            DL_MV2J_FF clsFF = new DL_MV2J_FF();
            DataSet ds = clsFF.select();
            if (ds.Tables.Count != 0) {
                popolaComboBox(cbFreschezza, ds);
                cbFreschezza.SelectedIndex = 0;
            }
            else {
                throw new Exception("Errore durante il recupero delle informazioni sulla freschezza");
            }

            DL_MV2J_PS clsPS = new DL_MV2J_PS();
            ds = clsPS.select();
            if (ds.Tables.Count != 0) {
                popolaComboBox(cbConservazione, ds);
                // Setting Text selects the item whose displayed DENOM is "Fresco", if there is
                // one.
                cbConservazione.Text = "Fresco";
            }
            else {
                throw new Exception("Errore durante il recupero delle informazioni sullo stato di conservazione");
            }

            DL_MV2J_PR clsPR = new DL_MV2J_PR();
            ds = clsPR.select();
            if (ds.Tables.Count != 0) {
                popolaComboBox(cbPresentazione, ds);
                // The presentation items are reordered before the first one is selected, so index
                // 0 is the item moved to the front.
                ordinaComboPresentazione(cbPresentazione);
                cbPresentazione.SelectedIndex = 0;
            }
            else {
                throw new Exception("Errore durante il recupero delle informazioni sul tipo di presentazione");
            }

            DL_MV2J_TY clsTY = new DL_MV2J_TY();
            ds = clsTY.select();
            if (ds.Tables.Count != 0) {
                popolaComboBox(cbImballaggio, ds);
                // Packaging defaults to the third item, but UserControl_Loaded later resets it to
                // index 0.
                cbImballaggio.SelectedIndex = 2;
            }
            else {
                throw new Exception("Errore durante il recupero delle informazioni sul tipo di imballaggio");
            }
        }

        /// <summary>
        /// FAO rows are displayed by DESCRIZIONE and valued by CODICE. recuperaZona additionally
        /// needs the FA, SA, ID, SD and UI columns in the same rows.
        /// </summary>
        private void popolaComboBoxFAO(ComboBox cb, DataSet ds) {
            cb.ItemsSource = ds.Tables[0].DefaultView;
            cb.DisplayMemberPath = ds.Tables[0].Columns["DESCRIZIONE"].ToString();
            cb.SelectedValuePath = ds.Tables[0].Columns["CODICE"].ToString();
        }

        /// <summary>
        /// Same binding as the FAO combo; recuperaZonaGSA reads the CODICE column.
        /// </summary>
        private void popolaComboBoxGSA(ComboBox cb, DataSet ds) {
            cb.ItemsSource = ds.Tables[0].DefaultView;
            cb.DisplayMemberPath = ds.Tables[0].Columns["DESCRIZIONE"].ToString();
            cb.SelectedValuePath = ds.Tables[0].Columns["CODICE"].ToString();
        }

        /// <summary>
        /// Rebuilds the GSA and sovereignty choices for the chosen FAO zone. FA "37" loads GSA
        /// areas, either the one stored for this entry or all areas joined to the zone. Sovereignty
        /// zones load their sovereignty list. Any other zone hides both areas and clears their
        /// selections.
        /// </summary>
        private void cbZonaFAO_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            int index = cbZonaFAO.SelectedIndex;
            try {
                ZonaFAO zona = recuperaZona(cbZonaFAO);
                string fao = zona.getFa();
                if (zona.getFa().Equals("37")) {
                    DL_MV2J_GSA gsaDao = new DL_MV2J_GSA();
                    if (!App.GB.faoGsaLibere) {
                        // In restricted mode the GSA comes from entry [index][1] of the shared
                        // list. A missing entry throws and is shown by the catch below.
                        DataSet ds = gsaDao.selectGsaFao(zona.getCodice(), App.GB.zonaFAOAreaGSASbarcoTrasbordo[index][1]);
                        popolaComboBoxGSA(cbZonaGSA, ds);
                    }
                    else {
                        DataSet ds = gsaDao.selectJoinGsaFao(zona.getCodice());
                        popolaComboBoxGSA(cbZonaGSA, ds);
                    }

                    areaGSA.Visibility = Visibility.Visible;
                    areaSovranita.Visibility = Visibility.Hidden;
                    cbSovranita.SelectedIndex = -1;
                }
                // This check runs after the 37 branch; its else shows the GSA area only for 37.
                if (isZonaFAOConSovranita(zona)) {
                    // "37" is not one of the sovereignty codes, so for 37 this branch never undoes
                    // the GSA setup above.
                    DL_MV2J_PAES sovDao = new DL_MV2J_PAES();
                    DataSet ds = sovDao.selectSovranita(zona.getCodice());
                    areaSovranita.Visibility = Visibility.Visible;
                    areaGSA.Visibility = Visibility.Hidden;
                    popolaComboBox(cbSovranita, ds);
                }
                else {
                    // With no FAO selected, recuperaZona returns an empty FA, so this branch hides
                    // both areas.
                    areaGSA.Visibility = fao.Equals("37") ? Visibility.Visible : Visibility.Hidden;
                    if (!fao.Equals("37"))
                        cbZonaGSA.SelectedIndex = -1;
                    areaSovranita.Visibility = Visibility.Hidden;
                    cbSovranita.SelectedIndex = -1;
                }

            }catch(Exception exce) {
                MessageBoxEx.Show(exce.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Sovereignty is required for FA codes 27, 57, 51, 34 and 47, as an exact match on the FA
        /// column.
        /// </summary>
        private bool isZonaFAOConSovranita(ZonaFAO zona) {
            return (zona.getFa().Equals("27") || 
                    zona.getFa().Equals("57") ||
                    zona.getFa().Equals("51") ||
                    zona.getFa().Equals("34") ||
                    zona.getFa().Equals("47"));
        }

        /// <summary>
        /// Copies the selected FAO row's columns into a ZonaFAO. When nothing is selected every
        /// part is "", so callers can call getFa() and compare without a null check.
        /// </summary>
        private ZonaFAO recuperaZona(ComboBox cb) {
            ZonaFAO m_zonaFAO = new ZonaFAO();
            DataRowView dtrwSelectedItem = (DataRowView)cb.SelectedItem;
            if (dtrwSelectedItem != null) {
                m_zonaFAO.setFa(dtrwSelectedItem["FA"].ToString());
                m_zonaFAO.setSa(dtrwSelectedItem["SA"].ToString());
                m_zonaFAO.setId(dtrwSelectedItem["ID"].ToString());
                m_zonaFAO.setSd(dtrwSelectedItem["SD"].ToString());
                m_zonaFAO.setUi(dtrwSelectedItem["UI"].ToString());
                m_zonaFAO.setCodice(dtrwSelectedItem["CODICE"].ToString());

            }
            else {
                m_zonaFAO.setFa("");
                m_zonaFAO.setSa("");
                m_zonaFAO.setId("");
                m_zonaFAO.setSd("");
                m_zonaFAO.setUi("");
                m_zonaFAO.setCodice("");
            }
            return m_zonaFAO;
        }


        /// <summary>
        /// Validates quantities. Tuna BFT requires all six fields to be filled, numeric and
        /// non-negative, with weight at least NQ and NF at least NB. Other catch requires qta to be
        /// an integer greater than zero. Each failure shows its own warning.
        /// </summary>
        private bool controlloDatiOk() {

            bool esito = true;
            //quantità tonno rosso
            if (App.GB.tonnoRosso.Equals("1") && App.GB.codiceSpecieTrasbordo.Equals("BFT")) {
                //se i dati non ci sn restituisco false
                if (Utility_di_validazione.isEmpty(wtTb.Text) ||
                        Utility_di_validazione.isEmpty(nfTb.Text) ||
                            Utility_di_validazione.isEmpty(nqTb.Text) ||
                                    Utility_di_validazione.isEmpty(nbTb.Text) ||
                                            Utility_di_validazione.isEmpty(sizS6Tb.Text) || 
                                                    Utility_di_validazione.isEmpty(sizS8Tb.Text)
                    ) {
                        MessageBoxEx.Show("Compilare tutti i campi.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Warning);
                        esito = false;
                    
                }else {

                    if (Utility_di_validazione.ValoreNumerico(wtTb.Text) &&
                    Utility_di_validazione.ValoreNumerico(nfTb.Text) &&
                    Utility_di_validazione.ValoreNumerico(nqTb.Text) &&
                    Utility_di_validazione.ValoreNumerico(nbTb.Text) &&
                    Utility_di_validazione.ValoreNumerico(sizS6Tb.Text) &&
                    Utility_di_validazione.ValoreNumerico(sizS8Tb.Text)
                ) {

                        // Values that pass ValoreNumerico but contain a decimal part would make
                        // Convert.ToInt32 throw. That exception is left to the caller's catch.
                        if (Utility.ConverteToDecimal(wtTb.Text) < 0 ||
                                    Convert.ToInt32(nfTb.Text) < 0 ||
                                            Utility.ConverteToDecimal(nqTb.Text) < 0 ||
                                                    Convert.ToInt32(nbTb.Text) < 0 ||
                                                            Convert.ToInt32(sizS6Tb.Text) < 0 ||
                                                                    Convert.ToInt32(sizS8Tb.Text) < 0) {

                            MessageBoxEx.Show("Impossibile inserire valori negativi.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Warning);
                            esito = false;
                        }
                    }
                    else {
                        MessageBoxEx.Show("Inserire solo numeri.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Warning);
                        esito = false;
                    }       
                }
                
                // Example: wt 500 with nq 600, or nf 10 with nb 12, is rejected. The check runs
                // only when the earlier checks passed, so the conversions see valid numbers.
                if(esito && (Utility.ConverteToDecimal(wtTb.Text) < Utility.ConverteToDecimal(nqTb.Text) ||
                        Convert.ToInt32(nfTb.Text) < Convert.ToInt32(nbTb.Text))) {

                    MessageBoxEx.Show("La quantità e il numero totale di esemplari deve essere maggiore di quella trasportata nelle reti.",
                        "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Warning);
                    esito = false;
                }


            }else {
                //quantità normali
                if (Utility_di_validazione.isEmpty(qta.Text)) {
                    MessageBoxEx.Show("Il campo quantità in kg è un campo obbligatorio.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Warning);
                    esito = false;
                }else {
                    // For ordinary catch the weight must be a whole number above zero, so "0" is
                    // rejected.
                    if (!Utility_di_validazione.ValoreInteroPositivoMaggioreDiZero(qta.Text)) {
                        MessageBoxEx.Show("La quantità in kg deve essere un numero intero positivo.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Warning);
                        esito = false;
                    }
                }
            }

            return esito;
        }

        /// <summary>
        /// Reorders the presentation combo. The items at positions 16 and 3 move to the front, in
        /// that order, and the item at position 0 moves to the end. Example: [A, B, C, D, ..., Q,
        /// ...] becomes [Q, D, B, C, ..., A].
        /// </summary>
        private void ordinaComboPresentazione(ComboBox cb) {
            System.Collections.Generic.List<object> presentazioni = new System.Collections.Generic.List<object>();
            foreach (object item in cb.Items) {
                presentazioni.Add(item);
            }
            // The combo needs at least 17 items; with fewer, the list indexer throws and
            // UserControl_Loaded's catch reports it.
            object WHOLE = presentazioni[0];
            object GELO = presentazioni[3];
            object VISCERATO = presentazioni[16];
            presentazioni.Remove(WHOLE);
            presentazioni.Remove(GELO);
            presentazioni.Remove(VISCERATO);

            // The three items are taken by position before any removal, so removing them does not
            // shift which items are picked.
            presentazioni.Add(WHOLE);
            presentazioni.Insert(0, GELO);
            presentazioni.Insert(0, VISCERATO);

            // ItemsSource must be cleared before Items.Add can be used. The added items are still
            // the DataRowView rows, so recuperaCodice keeps working on them.
            cb.ItemsSource = null;
            foreach (object item in presentazioni) {
                cb.Items.Add(item);
            }
        }

        /// <summary>
        /// Rejects quantities above what is available. Tuna BFT compares each field with the label
        /// filled at load time, and ordinary catch compares qta with App.GB.quantitaTrasbordo.
        /// Example: 150 kg entered against 120 kg on board is rejected.
        /// </summary>
        private bool checkCorretezzaDisponibilita() {
            bool esito = true;

            //per il tonno rosso verifico la disponibilità negli appositi campi
            if (App.GB.tonnoRosso.Equals("1") && App.GB.codiceSpecieTrasbordo.Equals("BFT")) {

                // For bluefin in tuna mode every entered quantity is compared with what is available. Integer
                // fields with decimals make Convert.ToInt32 throw.
                if (Utility.ConverteToDecimal(wtTbDisp.Content) < Utility.ConverteToDecimal(wtTb.Text) ||
                Convert.ToInt32(nfTbDisp.Content) < Convert.ToInt32(nfTb.Text) ||
                Convert.ToInt32(nbTbDisp.Content) < Convert.ToInt32(nbTb.Text) ||
                Utility.ConverteToDecimal(nqTbDisp.Content) < Utility.ConverteToDecimal(nqTb.Text) ||
                Convert.ToInt32(sizS6TbDisp.Content) < Convert.ToInt32(sizS6Tb.Text) ||
                Convert.ToInt32(sizS8TbDisp.Content) < Convert.ToInt32(sizS8Tb.Text)
                ) {

                    MessageBoxEx.Show("Impossibile inserire valori maggiori di quelli disponibili.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Warning);
                    esito = false;
                }

            }else {
                // For ordinary catch the entered kilograms may not exceed the quantity on board.
                if(Utility.ConverteToDecimal(qta.Text) > Utility.ConverteToDecimal(App.GB.quantitaTrasbordo)) {
                    MessageBoxEx.Show("Le quantità inserite per il trasbordo superano la quantità totale a bordo.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Warning);
                    esito = false;

                }

            }
            return esito;
        }

        /// <summary>
        /// Inserts one presentation unless one with the same transshipment number, species,
        /// presentation, packaging, conservation, freshness, FAO parts and gear already exists. It
        /// returns true after writing both the species row and the presentation row, and false
        /// after the duplicate message. The two flag parameters do not affect what is written.
        /// </summary>
        private bool inserisciPresentazione(
        bool flagPresentazioneMultipla,
        bool flagPresentazioneVuota,
        string codiceSpecie,
        string codFreschezza,
        string codPresentazione,
        string codConservazione,
        string codImballaggio,
        int numConf,
        decimal pesoConf,
        string fattConversione,
        string qta,
        string numeroSpecie,
        string gsa,
        ZonaFAO fao,
        string ez) {

            float fattConv = 0;
            int progressivo = Convert.ToInt32(App.GB.progressivoTrasbordo);

            fattConv = (float)Convert.ToDouble(fattConversione);
            DL_MV2JTSPE sTrasbordo = new DL_MV2JTSPE();
            DL_MV2JTSPE_PRO clsProgressivo = new DL_MV2JTSPE_PRO();
            //dichiaro la variabile che di volta in volta prende il progressivo di ogni presentazione
            string progrPresentazione = clsProgressivo.progrPresentazione(progressivo.ToString(),
                    codiceSpecie, codPresentazione, codImballaggio,
                    codConservazione, codFreschezza, fao.getFa(),
                    fao.getSa(), fao.getId(), fao.getSd(), fao.getUi(),
                    App.GB.codiceAttrezzo);
            // An empty progressive means no matching presentation exists yet, so a new one can be
            // created.
            if (progrPresentazione.Equals("")) {

                // The species insert takes some values from parameters and others straight from
                // the form: numSpe, nqTb, nbTb and both size fields. Its returned progressive
                // links the presentation row written next.
                progrPresentazione = sTrasbordo.inserisciSpecieTrasbordo(
                    App.GB.ir,
                    progressivo.ToString(),
                    codiceSpecie,
                    qta,
                    numeroSpecie,
                    numSpe.Text,
                    null,
                    nqTb.Text,
                    nbTb.Text,
                    App.GB.codiceAttrezzo, "EST",
                    fao.getFa(),
                    fao.getSa(),
                    fao.getId(),
                    fao.getSd(),
                    fao.getUi(), ez, sizS6Tb.Text, sizS8Tb.Text, gsa, Utility.BuildZonaFao(
                        fao.getFa(),
                        fao.getSa(),
                        fao.getId()));
                // An empty quantity is stored as 0 kg.
                decimal qtaKG = 0;
                if (!qta.Equals("")) {
                    qtaKG = Utility.ConverteToDecimal(qta);
                }

                clsProgressivo.inserisciPresentazioneTrasbordo(App.GB.ir, progressivo, progrPresentazione, codFreschezza, codConservazione, codPresentazione, codImballaggio, numConf, pesoConf, fattConv, codiceSpecie, qtaKG);
                return true;
            }
            else {
                // A duplicate leaves everything unsaved and the page open.
                MessageBoxEx.Show("Specie, taglia, attrezzo, presentazione e Zona FAO già trasbordati.", "Impossibile trasbordare", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
        }

        /// <summary>
        /// Saves a presentation with empty freshness, presentation, conservation, packaging, GSA
        /// and sovereignty, and a factor of "0", then resets the last-species globals and navigates
        /// to path.NAVECEDENTE. It runs only controlloDatiOk, not checkCorretezzaDisponibilita or
        /// validaCampi.
        /// </summary>
        private void Salta() {
            if(controlloDatiOk()) {
                string qtaKG = qta.Text;
                string numSpe = this.numSpe.Text;

                if (App.GB.tonnoRosso.Equals("1") && App.GB.codiceSpecieTrasbordo.Equals("BFT")) {
                    qtaKG = this.wtTb.Text;
                    numSpe = nfTb.Text;
                }

                ZonaFAO fao = recuperaZona(cbZonaFAO);
                inserisciPresentazione(
                            true,
                            true,
                            App.GB.codiceSpecieTrasbordo,
                            "",
                            "",
                            "",
                            "", 0, 0, "0",qtaKG , numSpe, "",fao,"");



                Utility.resettaVaribiliUltimaSpecie();

                var viewState = ViewState.getInstance();
                viewState.getViewState_STATIC(path.NAVECEDENTE, "GDB", "vs=", App.GB.pagina);

            }
        }

        /// <summary>
        /// Holds the parts of the selected FAO row as strings. recuperaZona fills it, and the parts
        /// are passed separately to the data layer.
        /// </summary>
        private class ZonaFAO {

            private string fa;
            private string sa;
            private string sd;
            private string id;
            private string ui;
            private string codice;

            public void setCodice(string codice) {
                this.codice = codice;
            }

            public string getCodice() {
                return codice;
            }

            public void setFa(string fa) {
                this.fa = fa;
            }

            public string getFa() {
                return fa;
            }

            public void setSa(string sa) {
                this.sa = sa;
            }

            public string getSa() {
                return sa;
            }

            public void setSd(string sd) {
                this.sd = sd;
            }

            public string getSd() {
                return sd;
            }

            public void setId(string id) {
                this.id = id;
            }

            public string getId() {
                return id;
            }

            public void setUi(string ui) {
                this.ui = ui;
            }

            public string getUi() {
                return ui;
            }
        }

        /// <summary>
        /// Rejects any typed chunk that contains a non-digit, so only whole numbers can be typed
        /// into the integer fields.
        /// </summary>
        private void qta_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void numConfezioni_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Accepts a chunk when its first character is a digit or when it is exactly a comma, so
        /// decimal tuna weights can be typed with a comma separator.
        /// </summary>
        private void wtTb_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            if (!char.IsDigit(e.Text, 0) && e.Text != ",") {
                e.Handled = true;
            }
        }

        private void nqTb_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            if (!char.IsDigit(e.Text, 0) && e.Text != ",") {
                e.Handled = true;
            }
        }

        private void nfTb_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void nbTb_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void sizS6Tb_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void sizS8Tb_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// The factor is recalculated first because it rewrites pesoVivo from qta. Package weight
        /// follows, and the button state last, once all fields are up to date.
        /// </summary>
        private void qta_TextChanged(object sender, TextChangedEventArgs e) {
            calcolaFattoreDiConversione(recuperaCodice(cbPresentazione), recuperaCodice(cbConservazione));
            CalcolaPesoConfezione();
            AbilitaConferma();
        }


        /// <summary>
        /// Parses with the current culture, so whether a comma or a dot counts as the decimal
        /// separator depends on the machine settings.
        /// </summary>
        private bool IsDecimalInput(string text) {
            float result;
            return float.TryParse(text, out result);
        }

        /// <summary>
        /// The average weight also accepts a dot, but peso_TextChanged rounds the value to a whole
        /// number.
        /// </summary>
        private void peso_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            if (!char.IsDigit(e.Text, 0) && e.Text != "," && e.Text != ".") {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Rounds any parseable text to a whole number. Under a culture with comma decimals, "12,6"
        /// becomes "13". Unparseable text is left as typed.
        /// </summary>
        private void peso_TextChanged(object sender, TextChangedEventArgs e) {
            if (!string.IsNullOrWhiteSpace(((TextBox)sender).Text)) {
                float output;
                if (float.TryParse(((TextBox)sender).Text, out output)) {
                    ((TextBox)sender).Text = output.ToString("0");
                }
            }
            AbilitaConferma();
        }

        private void numConfezioni_TextChanged(object sender, TextChangedEventArgs e) {
            CalcolaPesoConfezione();
            AbilitaConferma();
        }

        /// <summary>
        /// Disables Continue, then re-enables it only if every required field that is currently
        /// visible has a value. Hidden fields never block it, so which fields are required depends
        /// on the visibility set by the constructor, Loaded and cbZonaFAO_SelectionChanged.
        /// </summary>
        private void AbilitaConferma() {
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            if (qta.Visibility == Visibility.Visible && qta.Text.Length == 0) return; //qta obbligatoria pescato normale
            if (peso.Visibility == Visibility.Visible && peso.Text.Length == 0) return; //peso art obbligatorio
            if (numConfezioni.Visibility == Visibility.Visible && numConfezioni.Text.Length == 0) return; // numconf obbligo
            if (cbPresentazione.Visibility == Visibility.Visible && cbPresentazione.Text == "") return; //pres obbligo
            if (cbFreschezza.Visibility == Visibility.Visible && cbFreschezza.Text == "") return; //fresc obbligo
            // Packaging is tested by SelectedIndex, while the other combos are tested by their
            // Text.
            if (cbImballaggio.Visibility == Visibility.Visible && cbImballaggio.SelectedIndex < 0) return; //imball obbligo
            if (cbConservazione.Visibility == Visibility.Visible && cbConservazione.Text == "") return; //conserv obbligo
            if (areaGSA.Visibility == Visibility.Visible && cbZonaGSA.Text == "") return;        //gsa obbligo
            if (areaSovranita.Visibility == Visibility.Visible && cbSovranita.Text == "") return; //sovranità obbligo
            if (numSpe.Visibility == Visibility.Visible && numSpe.Text.Length == 0) return;      //numero specie obbligatorio
            // A FAO zone is always required, whatever its visibility.
            if (cbZonaFAO.SelectedItem == null) return;                                          //fao obbligo
            // The tuna fields are required only while their table is shown, which Loaded limits to
            // BFT in tuna mode.
            if (stackTonnoRosso.Visibility == Visibility.Visible) {                              //visibile solo per BFT
                if (wtTb.Visibility == Visibility.Visible && wtTb.Text.Length == 0) return; //peso vivo possibile solo da tonno rosso
                if (nbTb.Visibility == Visibility.Visible && nbTb.Text.Length == 0) return; //numNB obbligo tonno rosso
                if (nfTb.Visibility == Visibility.Visible && nfTb.Text.Length == 0) return; //numNF obbligo tonno rosso
                if (nqTb.Visibility == Visibility.Visible && nqTb.Text.Length == 0) return; //numNQ obbligo tonno rosso
                if (sizS6Tb.Visibility == Visibility.Visible && sizS6Tb.Text.Length == 0) return; //numS6 obbligo tonno rosso
                if (sizS8Tb.Visibility == Visibility.Visible && sizS8Tb.Text.Length == 0) return; //numS8 obbligo tonno rosso
            }
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
        }

        /// <summary>
        /// A red border marks a missing choice. Presentation also feeds the conversion factor, so
        /// the factor is recalculated on every change.
        /// </summary>
        private void cbPresentazione_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            ComboBox combobox = (ComboBox)sender;
            int index = combobox.SelectedIndex;
            if (index < 0) combobox.BorderBrush = Brushes.Red; else combobox.BorderBrush = Brushes.Navy;
            calcolaFattoreDiConversione(recuperaCodice(cbPresentazione), recuperaCodice(cbConservazione));
            AbilitaConferma();
        }

        private void cbFreschezza_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            ComboBox combobox = (ComboBox)sender;
            int index = combobox.SelectedIndex;
            if (index < 0) combobox.BorderBrush = Brushes.Red; else combobox.BorderBrush = Brushes.Navy;
            AbilitaConferma();
        }

        private void cbImballaggio_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            ComboBox combobox = (ComboBox)sender;
            int index = combobox.SelectedIndex;
            if (index < 0) combobox.BorderBrush = Brushes.Red; else combobox.BorderBrush = Brushes.Navy;
            AbilitaConferma();
        }

        /// <summary>
        /// Conservation is the other key of the conversion factor, so it triggers the same
        /// recalculation.
        /// </summary>
        private void cbConservazione_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            ComboBox combobox = (ComboBox)sender;
            int index = combobox.SelectedIndex;
            if (index < 0) combobox.BorderBrush = Brushes.Red; else combobox.BorderBrush = Brushes.Navy;
            calcolaFattoreDiConversione(recuperaCodice(cbPresentazione), recuperaCodice(cbConservazione));
            AbilitaConferma();
        }

        private void numSpe_TextChanged(object sender, TextChangedEventArgs e) {
            AbilitaConferma();
        }

        private void numSpe_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void cbZonaGSA_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            ComboBox combobox = (ComboBox)sender;
            int index = combobox.SelectedIndex;
            if (index < 0) combobox.BorderBrush = Brushes.Red; else combobox.BorderBrush = Brushes.Navy;
            AbilitaConferma();
        }

        private void cbSovranita_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            ComboBox combobox = (ComboBox)sender;
            int index = combobox.SelectedIndex;
            if (index < 0) combobox.BorderBrush = Brushes.Red; else combobox.BorderBrush = Brushes.Navy;
            AbilitaConferma();
        }

        //modifica per tonno rosso
        private void wtTb_TextChanged(object sender, TextChangedEventArgs e) {
            CalcolaPesoConfezione();
            AbilitaConferma();
        }

        /// <summary>
        /// The count fields affect only the button state. Their availability limits are checked
        /// later, in checkCorretezzaDisponibilita.
        /// </summary>
        private void nfTb_TextChanged(object sender, TextChangedEventArgs e) {
            AbilitaConferma();
        }

        private void nqTb_TextChanged(object sender, TextChangedEventArgs e) {
            AbilitaConferma();
        }

        /// <summary>
        /// Re-evaluating on focus loss as well keeps the button state current after edits that end
        /// without a text change.
        /// </summary>
        private void nqTb_LostFocus(object sender, RoutedEventArgs e) {
            AbilitaConferma();
        }

        private void sizeS6Tb_LostFocus(object sender, RoutedEventArgs e) {
            AbilitaConferma();
        }

        private void sizeS6Tb_TextChanged(object sender, TextChangedEventArgs e) {
            AbilitaConferma();
        }

        private void sizeS8Tb_TextChanged(object sender, TextChangedEventArgs e) {
            AbilitaConferma();
        }

        private void sizeS8Tb_LostFocus(object sender, RoutedEventArgs e) {
            AbilitaConferma();
        }

        private void nbTb_LostFocus(object sender, RoutedEventArgs e) {
            AbilitaConferma();
        }

        private void nbTb_TextChanged(object sender, TextChangedEventArgs e) {
            AbilitaConferma();
        }

        /// <summary>
        /// Divides the total weight by the number of packages and truncates the result to a whole
        /// number in peso. Example: qta 100 with 3 packages gives 33. With no packages, or a
        /// package count that does not parse, peso is "0". The weight comes from qta when it is
        /// visible, otherwise from wtTb, and is parsed as Italian text.
        /// </summary>
        private void CalcolaPesoConfezione() {
            try {
                decimal qtaKG = 0;
                decimal numconf = 0;
                // The package count is parsed with the current culture; a failed parse leaves 0.
                decimal.TryParse(numConfezioni.Text, out numconf);
                if (qta.Visibility == Visibility.Visible) decimal.TryParse(qta.Text, System.Globalization.NumberStyles.Any, new System.Globalization.CultureInfo("it-IT"), out qtaKG); else decimal.TryParse(wtTb.Text, System.Globalization.NumberStyles.Any, new System.Globalization.CultureInfo("it-IT"), out qtaKG);
                if (numconf == 0) {
                    peso.Text = "0";
                }
                else {
                    // A quotient beyond int's range throws on the cast and is only logged, leaving
                    // peso unchanged.
                    int qtaKGg = (int)(qtaKG / numconf);
                    peso.Text = qtaKGg.ToString();
                }
            }
            catch (Exception exception) {
                Log.LogWrite(exception.Message, Log.logType.debug, "", "");
            }
        }

        /// <summary>
        /// Closing a dropdown refreshes the button even when the same item was picked again.
        /// </summary>
        private void cbZonaGSA_DropDownClosed(object sender, EventArgs e) {
            AbilitaConferma();
        }

        private void cbSovranita_DropDownClosed(object sender, EventArgs e) {
            AbilitaConferma();
        }

        /// <summary>
        /// Loads the FAO/GSA pairs available for the species on the landing date App.GB.dataSbarco,
        /// then stores them in the shared list through listaSpecie.
        /// </summary>
        private void caricaFAOGSA(string specie) {
            String data = App.GB.dataSbarco;

            listaSpecie(Utility.faoGsaDisponibiliTutte(data, App.GB.tonnoRosso, specie));
        }

        //funzione che preleva la zona fao e gsa nuova v. 4.6.2.9
        private void listaSpecie(DataSet ds) {
            // Rebuilds App.GB.zonaFAOAreaGSASbarcoTrasbordo with one entry per result row:
            // [ZONA_FAO, AREA_GSA, "default" or ""]. The list is cleared first, so an empty result
            // leaves it empty.
            DataSet popolaGrid = new DataSet();
            DataTable dt = new DataTable();
            dt.Columns.Add("AREA_GSA");
            dt.Columns.Add("ZONA_FAO");
            dt.Columns.Add("GE");


            // Clearing first stops entries from an earlier load from shifting the indexes that
            // Loaded and cbZonaFAO_SelectionChanged use.
            App.GB.zonaFAOAreaGSASbarcoTrasbordo.Clear();
            int i = 0;
            if (ds.Tables.Count != 0) {

                foreach (DataRow row in ds.Tables[0].Rows) {
                    string zonaFAO = row["ZONA_FAO"].ToString();
                    string areaGSA = row["AREA_GSA"].ToString();

                    // The three calls per row fill positions 0, 1 and 2 of entry i, in that order.
                    AggiungiElemento(i, zonaFAO);
                    AggiungiElemento(i, areaGSA);
                    AggiungiElemento(i, VerificaDefault(row));
                    i++;
                }
                popolaGrid.Tables.Add(dt);
            }
        }


        /// <summary>
        /// Adds empty entries until index riga exists, then appends the value. Example: on an empty
        /// list, riga 0 adds one entry and puts the value at [0][0].
        /// </summary>
        private static void AggiungiElemento(int riga, string valore) {
            while (!(App.GB.zonaFAOAreaGSASbarcoTrasbordo.Count > riga)) {
                App.GB.zonaFAOAreaGSASbarcoTrasbordo.Add(new System.Collections.Generic.List<string>());
            }

            App.GB.zonaFAOAreaGSASbarcoTrasbordo[riga].Add(valore);
        }

        /// <summary>
        /// Marks a row "default" when its gear code equals App.GB.codiceAttrezzo, and otherwise
        /// returns "".
        /// </summary>
        private static string VerificaDefault(DataRow dr)
        {
            if (App.GB.codiceAttrezzo == dr["GE"].ToString()) return "default"; else return "";
        }
    }
}
