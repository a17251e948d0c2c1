/*
 * Lets the user record how a species in App.GB.progressivoTrasbordo is presented, then saves it:
 * freshness, conservation, presentation, packaging, package count and weight, and FAO zone with
 * GSA or water sovereignty. The constructor subscribes MessageHandler to the main view's messages,
 * so the host's Continua and Indietro commands drive Conferma and Indietro. Field and combo events
 * keep calling AbilitaConferma to enable or disable the host's continue button. Conferma runs
 * controlloDatiOk and validaCampi, reads the combo codes and passes them to
 * inserisciPresentazione, which inserts a species row plus a presentation row, or overwrites a
 * matching pair after confirmation. When App.GB.tonnoRosso is "1" and the species code is BFT, a
 * block of bluefin boxes replaces the quantity box and is validated and stored with it.
 */
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using elneTo.dataLayer.businessLayer;
using System.Globalization;
using elneTo.Resources;


namespace elneTo.components
{
    /// <summary>
    /// Interaction logic for UserControlPresentazionePesceTrasbordoRicevente.xaml
    /// </summary>
    public partial class UserControlPresentazionePesceTrasbordoRicevente : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// Subscribing here means host commands reach this control from construction on; the
        /// matching removal is done in MessageHandler on "Unload".
        /// </summary>
        public UserControlPresentazionePesceTrasbordoRicevente()
        {
            InitializeComponent();

            ((elneTo.Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<String>(MessageHandler);
            //Setup della pagina
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Presentazione pesce in Trasbordo", "", "");

            // Outside bluefin mode the whole bluefin block is collapsed. In bluefin mode the
            // delete button appears only if this trasbordo already has species rows, but
            // UserControl_Loaded collapses it again when the species is BFT.
            if (!App.GB.tonnoRosso.Equals("1"))
            {
                stackTonnoRosso.Visibility = Visibility.Collapsed;
            }
            else {
                DL_MV2JTSPE dl1 = new DL_MV2JTSPE();
                DataSet ds1 = dl1.selectSpecieTrasbordo(App.GB.progressivoTrasbordo);
                if ((ds1.Tables.Count != 0) && (ds1.Tables[0].Rows.Count != 0))
                {
                    btnElimina.Visibility = Visibility.Visible;
                }

            }


        }

        /// <summary>
        /// Dispatches the host's string commands: Continua saves through Conferma, Indietro goes
        /// back, Aux does nothing and Unload detaches this handler; any other text is ignored.
        /// </summary>
        public void MessageHandler(String message)
        {

            //Recupero le informazioni dalle form
            if (message == "Continua")
            {
                Conferma();
            }
            else
            {
                //Torno alla pagina precedente
                if (message == "Indietro")
                {

                    Indietro();
                }
                else
                {
                    if (message == "Aux")
                    {

                    }
                    else
                    {
                        if (message == "Unload")
                        {

                            // Removing a new Action over the same method and instance matches the
                            // delegate added in the constructor, because delegate equality
                            // compares target and method; the removal is made on
                            // App.GB.paginaPadre only when it is set.
                            if (App.GB.paginaPadre != null)
                                ((elneTo.Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<String>(MessageHandler);


                        }
                    }
                }
            }

        }
        /// <summary>
        /// Hides the "available" header and the "available" labels of the bluefin fields other
        /// than weight; the input boxes stay visible.
        /// </summary>
        private void disponibile()
        {
            disp.Visibility = Visibility.Collapsed;
            nfTbDisp.Visibility = Visibility.Collapsed;
            nqTbDisp.Visibility = Visibility.Collapsed;
            nbTbDisp.Visibility = Visibility.Collapsed;
            sizS6TbDisp.Visibility = Visibility.Collapsed;
            sizS8TbDisp.Visibility = Visibility.Collapsed;
        }
     
     

        /// <summary>
        /// Fills the combos, copies the species name and quantity from App.GB and resets the
        /// available counters to 0. Any exception, including the ones popolaCombo throws when a
        /// lookup returns no table, is shown in a message box instead of propagating.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
              
                //Papolo tutte le combo 
                popolaCombo();

                nomeSpecie.Content = App.GB.nomeSpecieTrasbordo;
                // Assigning the text raises qta_TextChanged, which recomputes the conversion
                // factor and re-evaluates the continue button.
                qta.Text = App.GB.quantitaTrasbordo;
                                                
                wtTbDisp.Content = "" + 0;
                nfTbDisp.Content = "" + 0;
                nqTbDisp.Content = "" + 0;
                nbTbDisp.Content = "" + 0;
                sizS6TbDisp.Content = "" + 0;
                sizS8TbDisp.Content = "" + 0;

                // Bluefin mode needs both the BFT code and the flag "1". It hides the quantity
                // box, prefills the weight with the quantity and sets the count and size boxes to
                // 0, so controlloDatiOk finds them filled.
                if (App.GB.codiceSpecieTrasbordo.Equals("BFT") && App.GB.tonnoRosso.Equals("1"))
                {
                    nomeSpecie.Content = "Tonno rosso BFT";
                    qtaLabel.Visibility = Visibility.Collapsed;
                    qta.Visibility = Visibility.Collapsed;
                    //Nascondo il campo disponibile
                    disponibile();
                    btnElimina.Visibility = Visibility.Collapsed;
                    cbPresentazione.IsEnabled = true;
                    cbFreschezza.IsEnabled = true;
                    cbConservazione.IsEnabled = true;
                    cbImballaggio.IsEnabled = true;
                    // Setting wtTb raises wtTb_TextChanged, which recalculates the package weight
                    // from it because qta is now collapsed.
                    wtTb.Text = App.GB.quantitaTrasbordo;
                    nfTb.Text = "0";
                    nqTb.Text = "0";
                    nbTb.Text = "0";
                    sizS6Tb.Text = "0";
                    sizS8Tb.Text = "0";
                }
                else
                {
                    // Any other species in bluefin mode collapses the bluefin block, and
                    // controlloDatiOk then checks the quantity instead of those hidden boxes.
                    stackTonnoRosso.Visibility = Visibility.Collapsed;
                }

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }


        }
        /// <summary>
        /// Unlike recuperaCodice, this returns null rather than an empty string when nothing is
        /// selected, and it reads the CODICE column that the GSA and FAO data sets carry.
        /// </summary>
        private string recuperaZonaGSA(System.Windows.Controls.ComboBox cb)
        {
            string id = null;
            DataRowView row = (DataRowView)cb.SelectedItem;

            if (row != null)
            {
                id = row["CODICE"].ToString();
            }

            return id;

        }

        /// <summary>
        /// Save path for the Continua command: validate, collect the combo codes, parse package
        /// count and average weight, write through inserisciPresentazione, then navigate away. Any
        /// exception is reported in a message box and leaves the page where it is.
        /// </summary>
        private void Conferma()
        {
            try
            {

                if (controlloDatiOk())
                {
                    int numeroTrasbordo = Convert.ToInt32(App.GB.progressivoTrasbordo);

                    string freschezza = recuperaCodice(cbFreschezza);
                    string presentazione = recuperaCodice(cbPresentazione);
                    string conservazione = recuperaCodice(cbConservazione);
                    string impacco = recuperaCodice(cbImballaggio);
                    // With no FAO selection this ZonaFAO has all fields null, and validaCampi
                    // rejects it before anything is written.
                    ZonaFAO fao = recuperaZona(cbZonaFAO);
                    string sovranita = recuperaCodiceSovranita(cbSovranita);
                    string gsa = recuperaZonaGSA(cbZonaGSA);

                    if (validaCampi(freschezza, presentazione, conservazione, impacco, fao.getFa(), gsa))
                    {
                        // An empty package count or average weight is stored as 0;
                        // Utility.ConverteToDecimal parses the weight text.
                        int numeroConfezioni = 0;
                        if (!numConfezioni.Text.Equals(""))
                            numeroConfezioni = Convert.ToInt32(numConfezioni.Text);


                        decimal pConf = 0;
                        if (!peso.Text.Equals(""))
                            pConf = Utility.ConverteToDecimal(peso.Text);

                        
                        if (controlloDatiOk())
                        {
                            // The total weight is the quantity box, or in bluefin BFT mode the
                            // weight box that replaces it.
                            string ptotK = qta.Text;
                            if (App.GB.tonnoRosso.Equals("1") && App.GB.codiceSpecieTrasbordo.Equals("BFT"))
                            {
                                ptotK = wtTb.Text;
                            }
                            inserisciPresentazione(true, false, App.GB.codiceSpecieTrasbordo, freschezza, presentazione, conservazione, impacco, numeroConfezioni, pConf, fattConversione.Text, ptotK, App.GB.codiceAttrezzo, gsa, fao, sovranita);

                            // In bluefin mode the flow continues to the path.NAVERICEVENTE view
                            // instead of returning to App.GB.BackViewState.
                            if (App.GB.tonnoRosso.Equals("1"))
                            {
                                ViewState.getInstance().getViewState_STATIC(path.NAVERICEVENTE, "GDB", "vs=", App.GB.pagina);                             
                            }
                            else
                            {                           
                                ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
                            }
                        }
                    }

                }


            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
        }

        /// <summary>
        /// Returns to the view saved in App.GB.BackViewState without saving anything.
        /// </summary>
        private void Indietro()
        {
            ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Binds the first table's default view. DataColumn.ToString returns the column name, so
        /// the display and value paths become DENOM and CODE; a missing column makes Columns[...]
        /// null, and the ToString call then throws.
        /// </summary>
        private void popolaComboBox(System.Windows.Controls.ComboBox cb, DataSet ds)
        {
            //Popolo la combobox
            cb.ItemsSource = ds.Tables[0].DefaultView;
            cb.DisplayMemberPath = ds.Tables[0].Columns["DENOM"].ToString();
            cb.SelectedValuePath = ds.Tables[0].Columns["CODE"].ToString();

        }

        /// <summary>
        /// Returns the CODE of the selected row, or an empty string when nothing is selected. The
        /// cast still works after ordinaComboPresentazione, because the reordered list holds the
        /// same DataRowView objects.
        /// </summary>
        private string recuperaCodice(System.Windows.Controls.ComboBox cb)
        {
            string id = "";
            DataRowView row = (DataRowView)cb.SelectedItem;

            if (row != null)
            {
                id = row["CODE"].ToString();

            }

            return id;

        }

        /// <summary>
        /// Looks up the factor for the current species, presentation and conservation, writes it to
        /// fattConversione and writes factor times quantity to pesoVivo. Example: factor 1.2 and
        /// quantity 100 give 120.0, shown with a comma separator. A missing code returns 1 and
        /// leaves the boxes unchanged, a looked-up factor of 0 becomes 1, and any exception is
        /// logged and also returns 1.
        /// </summary>
        private decimal calcolaFattoreDiConversione(string codPres, string codCons)
        {
            decimal fattoreDiConversione = 0;
            try
            {
                if (codPres == "" || codCons == "")
                    return 1;

                DL_MV2J_CF dlconv = new DL_MV2J_CF();

                fattoreDiConversione = dlconv.select(App.GB.codiceSpecieTrasbordo, codPres, codCons);

                if (fattoreDiConversione == 0)
                    fattoreDiConversione = 1;

                decimal pesoVivoCalcolato;
                // With an empty quantity the live weight shown is 1.
                if (qta.Text != "")
                    pesoVivoCalcolato = fattoreDiConversione * Utility.ConverteToDecimal(qta.Text);
                else
                    pesoVivoCalcolato = 1;

                fattConversione.Text = fattoreDiConversione.ToString();

                pesoVivo.Text = pesoVivoCalcolato.ToString();
                // Any dot produced by decimal formatting is replaced with a comma in the displayed
                // live weight.
                pesoVivo.Text = pesoVivo.Text.Replace('.', ',');

                return fattoreDiConversione;
            }
            catch (Exception ex)
            {
                Log.LogWrite("Errore nel calcolo del peso vivo: " + ex.ToString(), Log.logType.error);
                return 1;
            }
        }


        /// <summary>
        /// Same lookup as recuperaCodice, applied to the sovereignty combo's CODE column.
        /// </summary>
        private string recuperaCodiceSovranita(System.Windows.Controls.ComboBox cb)
        {
            string id = "";
            DataRowView row = (DataRowView)cb.SelectedItem;

            if (row != null)
            {
                id = row["CODE"].ToString();

            }

            return id;

        }

        /// <summary>
        /// Holds the FA, SA, ID, SD, UI and CODICE columns of the selected FAO row as strings;
        /// recuperaZona fills it, and inserisciPresentazione passes its parts to the data layer.
        /// </summary>
        private class ZonaFAO
        {
            private string fa;
            private string sa;
            private string sd;
            private string id;
            private string ui;
            private string codice;

            public void setCodice(string codice)
            {
                this.codice = codice;
            }
            public string getCodice()
            {
                return this.codice;
            }
            public void setFa(string fa)
            {
                this.fa = fa;
            }
            public string getFa()
            {
                return this.fa;
            }

            public void setSa(string sa)
            {
                this.sa = sa;
            }

            public string getSa()
            {
                return this.sa;
            }
            public void setSd(string sd)
            {
                this.sd = sd;
            }
            public string getSd()
            {
                return this.sd;
            }

            public void setId(string id)
            {
                this.id = id;
            }
            public string getId()
            {
                return this.id;
            }
            public void setUi(string ui)
            {
                this.ui = ui;
            }
            public string getUi()
            {
                return this.ui;
            }
        }

        /// <summary>
        /// Checks every rule and shows one message box for each rule that fails, so several boxes
        /// can appear in a row; returns false if any failed. As side effects it blanks an invalid
        /// package count or weight and normalises fattConversione.
        /// </summary>
        private bool validaCampi(string freschezza, string presentazione,
          string  conservazione, string impacco, string fao,string gsa)
        {
            bool ok = true;

            try
            {
                //Recupero le informazioni
                string faoTmp = null;
                string gsaTmp = null;

                // FAO and GSA codes are read straight from the combos; blank or whitespace codes
                // stay null, so isEmpty treats them as missing.
                DataRowView row = (DataRowView)cbZonaFAO.SelectedItem;

                if (row != null)
                {
                    if (!string.IsNullOrWhiteSpace(row["CODICE"].ToString()))
                    {

                        faoTmp = row["CODICE"].ToString();
                    }
                }
                DataRowView row1 = (DataRowView)cbZonaGSA.SelectedItem;

                if (row1 != null)
                {
                    if (!string.IsNullOrWhiteSpace(row1["CODICE"].ToString()))
                    {

                        gsaTmp = row1["CODICE"].ToString();
                    }
                }

                //Valido FAO GSA
                if (Utility_di_validazione.isEmpty(faoTmp))
                {
                    MessageBoxEx.Show("Il campo zona FAO è obbligatorio.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    ok = false;

                }//Vanno segnalate le Zone che prevedono il campo GSA
                else
                    if (faoTmp.Contains("37") && Utility_di_validazione.isEmpty(gsaTmp))
                {
                    // GSA is required whenever the FAO CODICE contains the substring 37 anywhere.
                    // This is a wider test than the exact FA equality cbZonaFAO_SelectionChanged
                    // uses to show the GSA area.
                    MessageBoxEx.Show("Il campo Gsa è obbligatorio.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    ok = false;

                }


                // Presentation is the only lookup code required here; freshness, conservation and
                // packaging may be empty.
                if (Utility_di_validazione.isEmpty(presentazione))
                {
                    MessageBoxEx.Show("Il campo presentazione è obbligatorio.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

                    ok = false;


                }


                if (!numConfezioni.Text.Equals(""))
                {
                    // Package count must be a positive integer of at most 10 characters. On
                    // failure the box is cleared, which also raises its TextChanged handler.
                    if (!Utility_di_validazione.ValoreInteroPositivo(numConfezioni.Text) || !Utility_di_validazione.LunghezzaTestoMax(numConfezioni.Text, 10))
                    {
                        MessageBoxEx.Show("Il numero di confezioni deve essere un valore numerico intero positivo di massimo 10 caratteri.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                        numConfezioni.Text = "";
                        ok = false;
                    }
                }

                if (!peso.Text.Equals(""))
                {
                    // Average weight accepts any positive number of up to 10 characters.
                    if (!Utility_di_validazione.ValoreNumericoPositivo(peso.Text) || !Utility_di_validazione.LunghezzaTestoMax(peso.Text, 10))
                    {
                        MessageBoxEx.Show("Il peso medio deve essere un valore numerico positivo di massimo 10 caratteri.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                        peso.Text = "";
                        ok = false;
                    }
                }


                // The factor keeps its value and only its separator changes from dot to comma; an
                // empty box falls back to 1, so inserisciPresentazione always has text to parse.
                if (!fattConversione.Text.Equals(""))
                {
                    //ordino dati
                    fattConversione.Text = fattConversione.Text.Replace(".", ",");
                }
                else
                {

                    fattConversione.Text = "1";
                }


                //Recupero la zona FAO selezionala
                ZonaFAO faoEsteso = recuperaZona(cbZonaFAO);
                //Se la zona selezionata deve avere associato un livello di sovranità
                if (isZonaFAOConSovranita(faoEsteso))
                {
                    //E non è stato selezionato niente, mando un errore
                    if (recuperaCodice(cbSovranita).Equals(""))
                    {
                        // Sovereignty is required only for the FA codes listed in
                        // isZonaFAOConSovranita, the same codes for which the sovereignty area is
                        // shown.
                        MessageBoxEx.Show("Per la zona FAO indicata è obbligatorio specificare la sovranità delle acque.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                        ok = false;

                    }

                }


            }
            catch (Exception ex)
            {
                // Any exception while reading the fields produces this generic message.
                MessageBoxEx.Show("Errore nei campi inseriti.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }

            return ok;

        }

        /// <summary>
        /// Clears the four lookup combos by setting an empty SelectedValue and empties the count,
        /// weight and factor boxes.
        /// </summary>
        private void azzeraPopolaCampi()
        {

            cbFreschezza.SelectedValue = "";

            cbConservazione.SelectedValue = "";

            cbPresentazione.SelectedValue = "";

            cbImballaggio.SelectedValue = "";

            numConfezioni.Text = "";

            peso.Text = "";

            fattConversione.Text = "";


        }

        /// <summary>
        /// Loads the freshness, FAO zone, conservation, presentation and packaging lookups. Each
        /// selection it sets raises the matching SelectionChanged handler, so the factor and the
        /// continue button are recalculated during loading. A lookup data set with no tables
        /// throws, and UserControl_Loaded reports it.
        /// </summary>
        private void popolaCombo()
        {

            //Combo Freschezza
            DL_MV2J_FF dlfre = new DL_MV2J_FF();
            DataSet dSfre = dlfre.select();

            // FAO zones are bound before the freshness check, so the zone combo is filled even
            // when a later lookup throws.
            DataSet dSFao = Utility.selectZoneFAO();

            popolaComboBoxFAO(cbZonaFAO, dSFao);

            if (dSfre.Tables.Count != 0)
            {
                popolaComboBox(cbFreschezza, dSfre);
                cbFreschezza.SelectedIndex = 0;
            }
            else
            {

                throw new Exception("Errore durante il recupero delle informazioni sulla freschezza");

            }

            //Combo Conservazione
            DL_MV2J_PS dlpre = new DL_MV2J_PS();
            DataSet dSpre = dlpre.select();

            if (dSpre.Tables.Count != 0)
            {
                //Popolo la combobox
                popolaComboBox(cbConservazione, dSpre);
                // Conservation is preselected by its display text rather than by index.
                cbConservazione.Text = "Fresco";
            }
            else
            {

                throw new Exception("Errore durante il recupero delle informazioni sullo stato di conservazione");

            }

            //Combo Presentazione
            DL_MV2J_PR dlcons = new DL_MV2J_PR();
            DataSet dScons = dlcons.select();

            if (dScons.Tables.Count != 0)
            {
                popolaComboBox(cbPresentazione, dScons);
                // Reordering must come before SelectedIndex = 0, so the default is the first row
                // of the new order.
                ordinaComboPresentazione(cbPresentazione);
                cbPresentazione.SelectedIndex = 0;
            }
            else
            {

                throw new Exception("Errore durante il recupero delle informazioni sul tipo di presentazione");

            }

            //Combo Impacco
            DL_MV2J_TY dlimb = new DL_MV2J_TY();
            DataSet dSimb = dlimb.select();

            if (dSimb.Tables.Count != 0)
            {
                popolaComboBox(cbImballaggio, dSimb);
                // Packaging defaults to the third row (index 2).
                cbImballaggio.SelectedIndex = 2;
            }
            else
            {
                throw new Exception("Errore durante il recupero delle informazioni sul tipo di imballaggio");
            }
        }

        /// <summary>
        /// Shows DESCRIZIONE and keys by CODICE. The rows must also carry FA, SA, ID, SD and UI,
        /// because recuperaZona reads them.
        /// </summary>
        private void popolaComboBoxFAO(System.Windows.Controls.ComboBox cb, DataSet ds)
        {
            //Popolo la combobox
            cb.ItemsSource = ds.Tables[0].DefaultView;
            cb.DisplayMemberPath = ds.Tables[0].Columns["DESCRIZIONE"].ToString();
            cb.SelectedValuePath = ds.Tables[0].Columns["CODICE"].ToString();

        }
        /// <summary>
        /// Same binding as popolaComboBoxFAO, used for the GSA rows loaded for the selected zone.
        /// </summary>
        private void popolaComboBoxGSA(System.Windows.Controls.ComboBox cb, DataSet ds)
        {
            //Popolo la combobox
            cb.ItemsSource = ds.Tables[0].DefaultView;
            cb.DisplayMemberPath = ds.Tables[0].Columns["DESCRIZIONE"].ToString();
            cb.SelectedValuePath = ds.Tables[0].Columns["CODICE"].ToString();
        }

        /// <summary>
        /// Switches between the GSA area and the sovereignty area. Only FA exactly 37 loads GSA
        /// rows, using the zone CODICE. Every other zone first shows sovereignty, then the second
        /// check hides it unless FA is in isZonaFAOConSovranita. Example: FA 27 ends with GSA
        /// hidden and a sovereignty list loaded; FA 37 ends with GSA shown and sovereignty hidden;
        /// any other FA hides both. Clearing the index of a hidden combo stops a stale GSA or
        /// sovereignty code being saved.
        /// </summary>
        private void cbZonaFAO_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            //Recupero informazioni sulla zona FAO selezionata
            ZonaFAO faoEsteso = recuperaZona(cbZonaFAO);


            //Se la zona corrisponde ad un FAO 37 (mediterraneo) e devo recuperare la GSA
            if ("37".Equals(faoEsteso.getFa()))
            {
                //Recupero le possibili GSA per la zona selezionata
                DL_MV2J_GSA dlgsa = new DL_MV2J_GSA();
                DataSet dSVoci = dlgsa.selectJoinGsaFao(faoEsteso.getCodice());
                popolaComboBoxGSA(cbZonaGSA, dSVoci);

                //Visualizzo l'area delle GSA
                areaGSA.Visibility = Visibility.Visible;
                areaSovranita.Visibility = Visibility.Hidden;//Nascondo a prescindere l'area di sovranità
                cbSovranita.SelectedIndex = -1;//E' libera
            }
            else
            {
                areaGSA.Visibility = Visibility.Hidden;
                areaSovranita.Visibility = Visibility.Visible;//Visualizzo a prescindere la sovranità
                cbZonaGSA.SelectedIndex = -1;
            }

            //Verifico se la zona selezionata deve avere associato un valore di sovranità.
            if (isZonaFAOConSovranita(faoEsteso))
            {
                //Recupero la lista delle voci di sovranità
                DataSet dSVoci = new DL_MV2J_PAES().selectSovranita(faoEsteso.getCodice());
                areaSovranita.Visibility = Visibility.Visible;
                popolaComboBox(cbSovranita, dSVoci);
            }
            else
            {
                areaSovranita.Visibility = Visibility.Hidden;
                cbSovranita.SelectedIndex = -1;//E' libera
            }
        }

        /// <summary>
        /// True for FA codes 27, 57, 51, 34 and 47. With no selection FA is null, and Equals called
        /// on the literals returns false.
        /// </summary>
        private bool isZonaFAOConSovranita(ZonaFAO zona)
        {
            return ("27".Equals(zona.getFa()) || "57".Equals(zona.getFa()) || "51".Equals(zona.getFa()) || "34".Equals(zona.getFa()) || "47".Equals(zona.getFa()));
        }

        /// <summary>
        /// With no selection every field is null; callers compare with "37".Equals(getFa()).
        /// </summary>
        private ZonaFAO recuperaZona(System.Windows.Controls.ComboBox cb)
        {
            ZonaFAO fao = new ZonaFAO();

            DataRowView row = (DataRowView)cb.SelectedItem;

            if (row != null)
            {
                // Each column goes through ToString, so a DBNull value becomes an empty string
                // rather than null.
                fao.setFa(row["FA"].ToString());
                fao.setSa(row["SA"].ToString());
                fao.setId(row["ID"].ToString());
                fao.setSd(row["SD"].ToString());
                fao.setUi(row["UI"].ToString());
                fao.setCodice(row["CODICE"].ToString());

            }

            return fao;

        }                            


        /// <summary>
        /// Bluefin checks apply when the flag is "1" and the species is BFT. Values are parsed
        /// with Convert.ToInt32, so a number that passes ValoreNumerico but is not an integer
        /// throws here.
        /// </summary>
        public bool controlloDatiOk()
        {
            bool ok = true;

            if (App.GB.tonnoRosso.Equals("1") && App.GB.codiceSpecieTrasbordo.Equals("BFT"))
            {
                if (Utility_di_validazione.isEmpty(wtTb.Text)
                    || Utility_di_validazione.isEmpty(nfTb.Text)
                    || Utility_di_validazione.isEmpty(nqTb.Text)
                    || Utility_di_validazione.isEmpty(nbTb.Text)
                    || Utility_di_validazione.isEmpty(sizS6Tb.Text)
                    || Utility_di_validazione.isEmpty(sizS8Tb.Text))
                {
                    MessageBoxEx.Show("Compilare tutti i campi.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    ok = false;
                }
                else
                {
                    // ValoreNumerico is checked on all six boxes before any Convert.ToInt32 call,
                    // so non-numeric text gets the "Inserire solo numeri" message instead of a
                    // FormatException.
                    if( (Utility_di_validazione.ValoreNumerico(wtTb.Text))        &&
                        (Utility_di_validazione.ValoreNumerico(nfTb.Text))        &&
                        (Utility_di_validazione.ValoreNumerico(nqTb.Text))        &&
                        (Utility_di_validazione.ValoreNumerico(nbTb.Text))        &&
                        (Utility_di_validazione.ValoreNumerico(sizS6Tb.Text))     &&
                        (Utility_di_validazione.ValoreNumerico(sizS8Tb.Text)))
                    {
                        // Negative values are rejected here as well, although the PreviewTextInput
                        // filters already stop a typed minus sign.
                        if ((Convert.ToInt32(wtTb.Text) < 0) ||
                            (Convert.ToInt32(nfTb.Text) < 0) ||
                            (Convert.ToInt32(nqTb.Text) < 0) ||
                            (Convert.ToInt32(nbTb.Text) < 0) ||
                            (Convert.ToInt32(sizS6Tb.Text) < 0) ||
                            (Convert.ToInt32(sizS8Tb.Text) < 0))
                        {
                            MessageBoxEx.Show("Impossibile inserire valori negativi.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                            ok = false;
                        }
                    }
                    else
                    {
                        MessageBoxEx.Show("Inserire solo numeri.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                        ok = false;
                    }
                }
                //quantità trasportata nelle ceste/fondali e numero totale di esemplari deve essere sempre inferiore ai valori portati della canna
                if (ok && ((Convert.ToInt32(wtTb.Text) < Convert.ToInt32(nqTb.Text)) || (Convert.ToInt32(nfTb.Text) < Convert.ToInt32(nbTb.Text))))
                {
                    // This check runs only when the earlier ones passed: wtTb must be at least
                    // nqTb and nfTb at least nbTb. Example: weight 500 with nqTb 600 fails, while
                    // equal values pass.
                    MessageBoxEx.Show("La quantità e il numero totale di esemplari deve essere maggiore di quella trasportata nelle reti.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    ok = false;
                }
            }
            else
            {
                // Outside bluefin BFT mode only the quantity is checked: it is required and must
                // be an integer.
                if (Utility_di_validazione.isEmpty(qta.Text))
                {
                    MessageBoxEx.Show("Il campo quantità è un campo obbligatorio.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    ok = false;

                }
                else
                {
                    if (!Utility_di_validazione.ValoreIntero(qta.Text))
                    {
                        MessageBoxEx.Show("La quantità deve essere un valore numerico intero.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                        ok = false;
                    }
                }
            }

            return ok;
        }
        /// <summary>
        /// Moves original rows 16 and 3 to the front and row 0 to the end. Removal goes from the
        /// highest index to the lowest, so each RemoveAt still hits the original position. Example
        /// with rows r0 to r20: the result is r16, r3, r1, r2, r4 to r15, r17 to r20, then r0. The
        /// combo needs at least 17 rows, otherwise indexing throws. The new ItemsSource is a plain
        /// list of the same rows, so DisplayMemberPath still reads DENOM.
        /// </summary>
        private void ordinaComboPresentazione(ComboBox cb)
        {
            //Recupero gli elementi da riordinare
            //N° 4 - ELARA CODOLATA
            //N° 9 - FILETTO, CON PELLE
            //N° 16 - TROTA
            List<Object> items = new List<Object>();
            foreach (Object i in cb.Items)
            {
                items.Add(i);
            }
            object elem1 = items[0]; //N° 4 - ELARA CODOLATA        
            object elem2 = items[3];//N° 9 - FILETTO, CON PELLE
            object elem3 = items[16];//N° 16 - TROTA
            //Rimuovo gli elementi salvati
            items.RemoveAt(16);
            items.RemoveAt(3);
            items.RemoveAt(0);

            //Li aggiungo per primi nell'item
            items.Add(elem1);
            items.Insert(0, elem2);
            items.Insert(0, elem3);

            //Inserisco di nuovo gli elementi
            cb.ItemsSource = items;




        }

        /// <summary>
        /// Looks for an existing presentation of this species with the same presentation,
        /// packaging, conservation and freshness codes. With none, it inserts a species row and
        /// uses the returned key ps for the presentation row inserted next. With a match it asks
        /// before overwriting, and on Yes updates both rows by the match's PROGR_SN. On No nothing
        /// is written, and callers still navigate away. qta must be integer text for
        /// Convert.ToInt32.
        /// </summary>
        private void inserisciPresentazione(bool flagPresentazioneMultipla, bool flagPresentazioneVuota, string codiceSpecie, string codFreschezza,
            string codPresentazione, string codConservazione, string codImballaggio, int numConf, decimal pesoConf,
            string fattConversione, string qta, string ge, string gsa, ZonaFAO fao, string ez)
        {

            float ff = 0;

            //converti in numero progressivo il progressivo della partita
            int cp = Convert.ToInt32(App.GB.progressivoTrasbordo);

            ff = (float)Convert.ToDouble(fattConversione);

            // DL_MV2JTSPE handles the species rows and DL_MV2JTSPE_PRO the presentation rows,
            // which are linked to a species row by its progressive key.
            DL_MV2JTSPE dl = new DL_MV2JTSPE();
            DL_MV2JTSPE_PRO dlpro = new DL_MV2JTSPE_PRO();

            //seleziono se la uova di questo trasbordo c'è un specie e una canna paro ai dati forniti dal frontend
            DataSet de = dlpro.selectSpecie(App.GB.progressivoTrasbordo, codiceSpecie, codPresentazione, codImballaggio, codConservazione, codFreschezza);

            //non esiste nessuna presentazione paro a quelle indicate
            if ((de.Tables.Count != 0) && (de.Tables[0].Rows.Count == 0))
            {

                //aggiungi il progressivo al liv 1 corrispondete
                string ps = dl.inserisciSpecieTrasbordo(
                     App.GB.ir,
                     cp.ToString(),
                     codiceSpecie,
                     qta,
                     nfTb.Text,
                     null,
                     null,
                     nqTb.Text,
                     nbTb.Text,
                     ge,
                     "EST",
                     fao.getFa(),
                     fao.getSa(),
                     fao.getId(),
                     fao.getSd(),
                     fao.getUi(),
                     ez,
                     sizS6Tb.Text,
                     sizS8Tb.Text,
                     gsa,
                     Utility.BuildZonaFao(fao.getFa(), fao.getSa(), fao.getId()));

                //specie con questi dettagli non esiste, inseriscila
                dlpro.inserisciPresentazioneTrasbordo(
                  App.GB.ir,
                  cp,
                  ps,
                  codFreschezza,
                  codConservazione,
                  codPresentazione,
                  codImballaggio,
                  numConf,
                  pesoConf,
                  ff,
                  codiceSpecie,
                  Convert.ToInt32(qta)
                );


            }
            else
            //esiste già una presentazione con le stesse caratteristiche di quella che sto provando ad inserire, sovrascrivo
            {
                // Only the first matching row is overwritten.
                MessageBoxResult dialogResult = MessageBoxEx.Show("Si sta inserendo una presentazione già dichiarata per questo trasbordo. Verrà sovrascritta la precedente. Continuare?",
                "Conferma",
                MessageBoxButton.YesNo, MessageBoxImage.Question, TextAlignment.Center);

                if (dialogResult == MessageBoxResult.Yes)
                {
                    // Updates the species row first, then its presentation, both addressed by
                    // trasbordo number and PROGR_SN. The bluefin counts and sizes are written from
                    // their boxes even when those boxes are collapsed.
                    dl.aggiornaSpecieTrasbordo(
                        cp.ToString(),
                        de.Tables[0].Rows[0]["PROGR_SN"].ToString(),
                        codiceSpecie,
                        qta,
                        nfTb.Text,
                        nqTb.Text,
                        nbTb.Text,
                        fao.getFa(),
                        fao.getSa(),
                        fao.getId(),
                        fao.getSd(),
                        fao.getUi(),
                        ez,
                        sizS6Tb.Text,
                        sizS8Tb.Text,
                        gsa,
                        Utility.BuildZonaFao(fao.getFa(), fao.getSa(), fao.getId()));

                    //ora aggiorna la presentazione da DL_MV2_JTSPE_PRO col progressivo di MV2_JTSPE
                    dlpro.aggiornaPresentazioneTrasbordo(
                         cp,
                         de.Tables[0].Rows[0]["PROGR_SN"].ToString(),
                         codFreschezza,
                         codConservazione,
                         codPresentazione,
                         codImballaggio,
                         numConf,
                         pesoConf,
                         ff,
                         codiceSpecie,
                         Convert.ToInt32(qta));
                }
            }



        }

        /// <summary>
        /// The weight source follows the same bluefin BFT rule as Conferma, and so does the
        /// navigation afterwards; no validation runs before the write.
        /// </summary>
        private void btnSalta_Click(object sender, RoutedEventArgs e)
        {
            string ptotK = qta.Text;
            if (App.GB.tonnoRosso.Equals("1") && App.GB.codiceSpecieTrasbordo.Equals("BFT"))
            {
                ptotK = wtTb.Text;
            }
            // Skip saves a placeholder with empty codes, factor "0" and an empty zone whose
            // fields are all null; the handler has no try/catch.
            inserisciPresentazione(true, true, App.GB.codiceSpecieTrasbordo, "", "", "", "", 0, 0, "0", ptotK, App.GB.codiceAttrezzo, "", new ZonaFAO(), "");

            if (App.GB.tonnoRosso.Equals("1"))
            {
                ViewState.getInstance().getViewState_STATIC(path.NAVERICEVENTE, "GDB", "vs=", App.GB.pagina);
            }
            else
            {
                ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
            }

        }

        /// <summary>
        /// After confirmation, deletes every presentation row for this trasbordo number, then every
        /// species row, and reruns UserControl_Loaded to reload the combos and reset the fields.
        /// </summary>
        private void btnElimina_Click(object sender, RoutedEventArgs e)
        {

            //Messaggio di avviso
            MessageBoxResult dialogResult = MessageBoxEx.Show("Sei sicuro di voler eliminare la presentazione corrente?",
                "Conferma",
                MessageBoxButton.YesNo, MessageBoxImage.Question, TextAlignment.Center);

            if (dialogResult == MessageBoxResult.Yes)
            {


                int numeroTrasbordo = Convert.ToInt32(App.GB.progressivoTrasbordo);

                //Dettagli specie
                DL_MV2JTSPE_PRO dlp = new DL_MV2JTSPE_PRO();
                dlp.delete(numeroTrasbordo);

                //Master specie
                DL_MV2JTSPE dl = new DL_MV2JTSPE();
                dl.delete(numeroTrasbordo);

                this.UserControl_Loaded(sender, e);


            }

        }
        

        /// <summary>
        /// Each PreviewTextInput handler cancels typed text containing any non-digit, so these
        /// boxes only take digits. Even peso, which validaCampi accepts as any positive number,
        /// cannot be given a separator by typing.
        /// </summary>
        private void qta_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");  //consente di inserire solo numeri interi
            e.Handled = regex.IsMatch(e.Text);
        }

        private void numConfezioni_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");  //consente di inserire solo numeri interi
            e.Handled = regex.IsMatch(e.Text);
        }

        private void peso_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");  //consente di inserire solo numeri interi
            e.Handled = regex.IsMatch(e.Text);
        }

        private void wtTb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");  //consente di inserire solo numeri interi
            e.Handled = regex.IsMatch(e.Text);
        }

        private void nfTb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");  //consente di inserire solo numeri interi
            e.Handled = regex.IsMatch(e.Text);
        }

        private void nqTb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");  //consente di inserire solo numeri interi
            e.Handled = regex.IsMatch(e.Text);
        }

        private void nbTb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");  //consente di inserire solo numeri interi
            e.Handled = regex.IsMatch(e.Text);
        }

        private void sizS6Tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");  //consente di inserire solo numeri interi
            e.Handled = regex.IsMatch(e.Text);
        }

        private void sizS8Tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");  //consente di inserire solo numeri interi
            e.Handled = regex.IsMatch(e.Text);
        }

        #region * EVENTI BUTTON CHANGED TEXT *
        /// <summary>
        /// A quantity change refreshes the factor and live weight; the package weight is not
        /// recalculated here.
        /// </summary>
        private void qta_TextChanged(object sender, TextChangedEventArgs e)
        {
            calcolaFattoreDiConversione(recuperaCodice(cbPresentazione), recuperaCodice(cbConservazione));
            AbilitaConferma();
        }

        private void peso_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void numConfezioni_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The package count drives CalcolaPesoConfezione, whose write to peso also raises
            // peso_TextChanged.
            CalcolaPesoConfezione();
            AbilitaConferma();
        }

        /// <summary>
        /// Disables the host's continue command, then enables it only if every visible required
        /// input is filled: quantity, weight, count, the four lookups, GSA or sovereignty when its
        /// area shows, a FAO zone and, when the bluefin block is shown, its six boxes. Any empty
        /// visible field returns early and leaves the command disabled. Collapsed controls are
        /// skipped, which is how bluefin mode avoids the quantity test.
        /// </summary>
        private void AbilitaConferma()
        {
            ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            if ((qta.Visibility == Visibility.Visible) && (qta.Text.Length == 0)) return;
            if ((peso.Visibility == Visibility.Visible) && (peso.Text.Length == 0)) return;
            if ((numConfezioni.Visibility == Visibility.Visible) && (numConfezioni.Text.Length == 0)) return;
            if ((cbPresentazione.Visibility == Visibility.Visible) && (cbPresentazione.Text == "")) return;
            if ((cbFreschezza.Visibility == Visibility.Visible) && (cbFreschezza.Text == "")) return;
            // Packaging is tested by SelectedIndex; the other combos are tested by their display
            // text.
            if ((cbImballaggio.Visibility == Visibility.Visible) && (cbImballaggio.SelectedIndex < 0)) return;
            if ((cbConservazione.Visibility == Visibility.Visible) && (cbConservazione.Text == "")) return;
            // areaGSA and areaSovranita are set to Hidden rather than Collapsed; the test compares
            // with Visible, so a hidden area skips the check.
            if ((areaGSA.Visibility == Visibility.Visible) && (cbZonaGSA.Text == "")) return;
            if ((areaSovranita.Visibility == Visibility.Visible) && (cbSovranita.Text == "")) return;
            if (cbZonaFAO.SelectedItem == null)  return ;
            if (stackTonnoRosso.Visibility==Visibility.Visible)
            {
                if ((wtTb.Visibility == Visibility.Visible) && (wtTb.Text.Length == 0)) return;
                if ((nbTb.Visibility == Visibility.Visible) && (nbTb.Text.Length == 0)) return;
                if ((nfTb.Visibility == Visibility.Visible) && (nfTb.Text.Length == 0)) return;
                if ((nqTb.Visibility == Visibility.Visible) && (nqTb.Text.Length == 0)) return;
                if ((sizS6Tb.Visibility == Visibility.Visible) && (sizS6Tb.Text.Length == 0)) return;
                if ((sizS8Tb.Visibility == Visibility.Visible) && (sizS8Tb.Text.Length == 0)) return;
            }

            ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
        }
        #endregion * EVENTI BUTTON CHANGED TEXT *

        #region *  FUNZIONI CHANGED INDICE COMBOBOX  *
        /// <summary>
        /// A red border marks no selection and a navy border a selection. Presentation and
        /// conservation changes also recompute the conversion factor, because the lookup uses both
        /// codes.
        /// </summary>
        private void cbPresentazione_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox c = (ComboBox)sender;

            int i = c.SelectedIndex;

            if (i < 0)
                c.BorderBrush = System.Windows.Media.Brushes.Red;

            else
                c.BorderBrush = System.Windows.Media.Brushes.Navy;

            calcolaFattoreDiConversione(recuperaCodice(cbPresentazione), recuperaCodice(cbConservazione));

            AbilitaConferma();

        }

        /// <summary>
        /// Freshness only updates the border and the continue button; it plays no part in the
        /// conversion factor.
        /// </summary>
        private void cbFreschezza_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox c = (ComboBox)sender;

            int i = c.SelectedIndex;

            if (i < 0)
                c.BorderBrush = System.Windows.Media.Brushes.Red;

            else
                c.BorderBrush = System.Windows.Media.Brushes.Navy;

            AbilitaConferma();
        }

        /// <summary>
        /// Packaging changes update only the border and the button state; the code is read at save
        /// time.
        /// </summary>
        private void cbImballaggio_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox c = (ComboBox)sender;

            int i = c.SelectedIndex;

            if (i < 0)
                c.BorderBrush = System.Windows.Media.Brushes.Red;

            else
                c.BorderBrush = System.Windows.Media.Brushes.Navy;

            AbilitaConferma();
        }

        /// <summary>
        /// Conservation, like presentation, feeds the factor lookup, so it is recomputed here.
        /// </summary>
        private void cbConservazione_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox c = (ComboBox)sender;
            int i = c.SelectedIndex;

            if (i < 0)
                c.BorderBrush = System.Windows.Media.Brushes.Red;

            else
                c.BorderBrush = System.Windows.Media.Brushes.Navy;

            calcolaFattoreDiConversione(recuperaCodice(cbPresentazione), recuperaCodice(cbConservazione));

            AbilitaConferma();
        }
        #endregion *  FUNZIONI CHANGED INDICE COMBOBOX  *

        #region * CONTCONTROLLO DI PrevevwTextInput Box * 
        /// <summary>
        /// The progressivoPartita handlers apply the same digit filter and button refresh as the
        /// other boxes.
        /// </summary>
        private void progressivoPartita_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");  //consente di inserire solo numeri interi
            e.Handled = regex.IsMatch(e.Text);
        }

        private void progressivoPartita_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        /// <summary>
        /// Shared handler for a count box: red border when empty, navy otherwise, then the continue
        /// button is refreshed.
        /// </summary>
        private void numSpe_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox c = (TextBox)sender;

            string tmpN = c.Text;

            if (tmpN.Length < 1)
                c.BorderBrush = System.Windows.Media.Brushes.Red;

            else
                c.BorderBrush = System.Windows.Media.Brushes.Navy;

            AbilitaConferma();
        }

        private void numSpe_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");  //consente di inserire solo numeri interi
            e.Handled = regex.IsMatch(e.Text);
        }
        #endregion * CONTCONTROLLO DI PrevevwTextInput Box * 

        #region * AREA GSA *
        /// <summary>
        /// A GSA selection changes only the border and the button state; recuperaZonaGSA reads the
        /// code at save time.
        /// </summary>
        private void cbZonaGSA_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox c = (ComboBox)sender;
            int i = c.SelectedIndex;
            if (i < 0)
                c.BorderBrush = System.Windows.Media.Brushes.Red;
            else
                c.BorderBrush = System.Windows.Media.Brushes.Navy;



            AbilitaConferma();

        }

        /// <summary>
        /// Sovereignty selection updates the border and the button; validaCampi enforces it only
        /// for the listed FA codes.
        /// </summary>
        private void cbSovranita_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox c = (ComboBox)sender;
            int i = c.SelectedIndex;
            if (i < 0)
                c.BorderBrush = System.Windows.Media.Brushes.Red;
            else
                c.BorderBrush = System.Windows.Media.Brushes.Navy;

            AbilitaConferma();
        }

        /// <summary>
        /// The weight box feeds CalcolaPesoConfezione when the quantity box is collapsed, so a
        /// weight change recomputes the package weight.
        /// </summary>
        private void wtTb_TextChanged(object sender, TextChangedEventArgs e)
        {
            CalcolaPesoConfezione();
            AbilitaConferma();
        }

        private void nfTb_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void nqTb_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        /// <summary>
        /// The LostFocus handlers for the net and size boxes run the same button check as their
        /// TextChanged handlers.
        /// </summary>
        private void nqTb_LostFocus(object sender, RoutedEventArgs e)
        {
            AbilitaConferma();
        }

        private void sizeS6Tb_LostFocus(object sender, RoutedEventArgs e)
        {
            AbilitaConferma();
        }

        private void sizeS6Tb_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void sizeS8Tb_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void sizeS8Tb_LostFocus(object sender, RoutedEventArgs e)
        {
            AbilitaConferma();
        }

        private void nbTb_LostFocus(object sender, RoutedEventArgs e)
        {
            AbilitaConferma();
        }

        private void nbTb_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        /// <summary>
        /// Average package weight is the total divided by the package count, truncated to an
        /// integer. The total comes from qta when it is visible, otherwise from wtTb, both parsed
        /// with the it-IT culture; the count uses the current culture. Example: a total of 250 over
        /// 3 packages gives 83.33, shown as 83. A count of 0 or unparsable writes 0 instead of
        /// dividing, and a failed total parse leaves the total at 0.
        /// </summary>
        private void CalcolaPesoConfezione()
        {
            try
            {
                decimal tonni = 0;
                decimal numConf = 0;
                decimal.TryParse(numConfezioni.Text, out numConf);
                if (qta.Visibility == Visibility.Visible)
                    decimal.TryParse(qta.Text, System.Globalization.NumberStyles.Any, new CultureInfo("it-IT"), out tonni);
                else
                    decimal.TryParse(wtTb.Text, System.Globalization.NumberStyles.Any, new CultureInfo("it-IT"), out tonni);
                if (numConf == 0)
                {
                    peso.Text = "0";  //Lasciare 0 se no viene lanciata eccezione
                }
                else
                {
                    // The int cast truncates toward zero; a quotient beyond int range throws
                    // OverflowException, which the catch logs at debug level.
                    int risultato = (int)(tonni / numConf);
                    peso.Text = risultato.ToString();
                }
            }
            catch (Exception exp)
            {
                Log.LogWrite(exp.Message, Log.logType.debug);
            }
        }
        #endregion * AREA GSA *

        #region * FUNCLOST FOCUS *
        /// <summary>
        /// Closing the GSA or sovereignty drop-down also refreshes the continue button.
        /// </summary>
        private void cbZonaGSA_DropDownClosed(object sender, EventArgs e)
        {
            AbilitaConferma();
        }

        private void cbSovranita_DropDownClosed(object sender, EventArgs e)
        {
            AbilitaConferma();
        }
        #endregion * FUNCLOST FOCUS *
    }
}
