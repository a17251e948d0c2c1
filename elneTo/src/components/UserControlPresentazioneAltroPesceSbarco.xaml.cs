/*
 * Lets the user describe how one landed species is presented (freshness, presentation,
 * conservation, packaging, FAO zone, GSA area, sovereignty and lot) and saves it. Loading reads
 * quantities and codes from App.GB, fills the bluefin tuna availability fields for BFT, builds the
 * FAO and lookup combos, sets the lot code and restores the last presentation. Field and combo
 * handlers keep the conversion factor, the average package weight and the Continue button in step.
 * The host's Continua message runs controlloDatiOk, then validaCampi, then inserisciPresentazione,
 * while Indietro leaves without saving. The shared zona object and
 * App.GB.zonaFAOAreaGSASbarcoTrasbordo carry state between these steps.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using elneTo.Views;
using System.Data;
using System.Windows.Media;
using System.Linq;
using System.Globalization;

namespace elneTo.components
{
    public partial class UserControlPresentazioneAltroPesceSbarco
    {
        /// <summary>
        /// Set to true by settaPartita when the lot is the first one; it turns on the progressive
        /// check in controlloDatiOk.
        /// </summary>
        bool partitaDaInserire = false;
        /// <summary>
        /// Registration value plus "/" plus the arrival date, built by settaPartita. The save step
        /// reads the valorePartita label rather than this field.
        /// </summary>
        string partita = "";
        /// <summary>
        /// Yearly progressive read in settaPartita. It is the suffix of the lot code for later
        /// lots, and the lowest value accepted for a new progressive on the first lot.
        /// </summary>
        int progressivoAnnuale = 0;

        /// <summary>
        /// Subscribes MessageHandler to the NewMessage event of the control returned by
        /// AssegnaControllo on App.GB.pagina; the cast throws InvalidCastException if that page is
        /// not a MainView. The Unload message later removes the handler through App.GB.paginaPadre,
        /// not App.GB.pagina.
        /// </summary>
        public UserControlPresentazioneAltroPesceSbarco()
        {
            // InitializeComponent must come first, because the visibility changes below touch
            // named XAML controls that exist only after it.
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Presentazione pesce in Sbarco", "", "");

            // The tuna panel is shown only for BFT.
            if (!App.GB.codiceSpec.Equals("BFT")){
                this.stackTonnoRosso.Visibility = Visibility.Collapsed;
            }

            // Both conditions are needed: the count label and box appear only for BFT with the
            // weighing flag "1", and in every other case they keep the visibility set in XAML.
            if (App.GB.tonnoRosso.Equals("1") && App.GB.codiceSpec.Equals("BFT")){
                this.numSpeLabel.Visibility = Visibility.Visible;
                this.numSpe.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Single zone object for the whole control. recuperaZona overwrites its fields from the
        /// selected FAO row and nonUmano_Click sets its discard flag; the local variables named
        /// zona in Conferma, validaCampi and cbZonaFAO_SelectionChanged all point to this same
        /// object.
        /// </summary>
        ZonaFAO zona = new ZonaFAO();

        /// <summary>
        /// Holds the FA, SA, SD, ID, UI and CODICE values of the selected FAO row plus the discard
        /// flag, each through a get/set pair. Until recuperaZona fills it, every value except
        /// scarto is null.
        /// </summary>
        class ZonaFAO
        {
            private string fa;
            private string sa;
            private string sd;
            private string id;
            private string ui;
            private string codice;
            /// <summary>
            /// Starts as "" so getScarto gives "" rather than null until nonUmano is checked; the
            /// insert passes it on as it stands.
            /// </summary>
            private string scarto = "";
            public void setScarto(string scarto) { this.scarto = scarto; }
            public string getScarto() {
                return scarto;
            }
            public void setCodice(string codice) { this.codice = codice; }
            public string getCodice() {
                return codice;
            }
            public void setFa(string fa) { this.fa = fa; }
            public string getFa() {
                return fa;
            }
            public void setSa(string sa) { this.sa = sa; }
            public string getSa() {
                return sa;
            }
            public void setSd(string sd) { this.sd = sd; }
            public string getSd() {
                return sd;
            }
            public void setId(string id) { this.id = id; }
            public string getId() {
                return id;
            }
            public void setUi(string ui) { this.ui = ui; }
            public string getUi() {
                return ui;
            }

        }

        /// <summary>
        /// Dispatches on the exact message text from the host page: Continua saves, Indietro goes
        /// back, Aux is ignored and Unload detaches. Any other text falls through all branches and
        /// does nothing.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
                Conferma();
            else if (message == "Indietro")
                Indietro();
            else if (message == "Aux")
                return;
            else if (message == "Unload")
            {
                // With no parent page the handler stays attached; when there is one, the handler
                // is removed from the control returned by its AssegnaControllo.
                if (App.GB.paginaPadre != null)
                    ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        /// <summary>
        /// The lot code is the registration value, then "/", then the arrival date as dd.MM.yyyy.
        /// For the first lot the progressive number can be edited and is appended when saving;
        /// otherwise the yearly progressive is appended straight away.
        /// </summary>
        private void settaPartita()
        {
            // getDA_TI returns a date for the landing code and the MV2J_LAN argument; it is
            // formatted with dots, so with R as App.GB.ir and D as that date the lot starts as
            // R/D.
            string giornoArrivo = businessLayer.Utility.getDA_TI(App.GB.codiceSbarco, "MV2J_LAN").ToString("dd.MM.yyyy");
            // Two separate DL_MV2J_ETI instances are used, one for the progressive and one for the
            // first-lot check. Example: with progressive 7 a later lot shows R/D/7, while a first
            // lot shows R/D and puts 7 in the editable box.
            progressivoAnnuale = new DL_MV2J_ETI().selectProgrAnnuale();
            partita = App.GB.ir + "/" + giornoArrivo;
            // On the first lot the progressive box and nuovoProgressivo become visible, the box
            // prefilled with the yearly value; the user may raise it, and controlloDatiOk rejects
            // anything lower.
            if (new DL_MV2J_ETI().isPrimaPartita()) {
                partitaDaInserire = true;
                progressivoPartita.Visibility = Visibility.Visible;
                nuovoProgressivo.Visibility = Visibility.Visible;
                progressivoPartita.Text = progressivoAnnuale.ToString();
                valorePartita.Content = partita;
            } else { 
                // For later lots the progressive is fixed here and the editable box keeps its XAML
                // visibility, so inserisciPresentazione saves the label text unchanged.
                valorePartita.Content = partita + "/" + progressivoAnnuale.ToString();
            }
        }

        /// <summary>
        /// Runs the setup in a fixed order inside one try block, so the first failing step, such as
        /// a lookup with no tables, stops every later step and only its message is shown. Assigning
        /// qta.Text and numSpe.Text fires their TextChanged handlers when the text changes; the
        /// combos are still empty then, so calcolaFattoreDiConversione gets empty codes and returns
        /// 1 without touching the factor box.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shows the species name and code side by side, both read from App.GB.
                nomeSpecie.Content = App.GB.nomeSpec + " " + App.GB.codiceSpec;
                qta.Text = App.GB.quantitaSpecie;
                numSpe.Text = App.GB.numeroSpecieSbarco;
                // The four lookup combos are enabled here; their selections are set later by
                // popolaCombo, popolaUltimaPresentazione and the packaging line near the end.
                cbPresentazione.IsEnabled = true;
                cbFreschezza.IsEnabled = true;
                cbConservazione.IsEnabled = true;
                cbImballaggio.IsEnabled = true;
                // Each availability label starts at "0", which is what stays shown when no
                // availability row matches or the species is not bluefin tuna with the flag set.
                wtTbDisp.Content = "0";
                nfTbDisp.Content = "0";
                nqTbDisp.Content = "0";
                nbTbDisp.Content = "0";
                sizS6TbDisp.Content = "0";
                sizS8TbDisp.Content = "0";
                // For BFT with the flag set the quantity box is hidden; from here on the weight
                // comes from wtTb in CalcolaPesoConfezione and Conferma.
                if (App.GB.codiceSpec.Equals("BFT") && App.GB.tonnoRosso.Equals("1")){
                    qtaLabel.Visibility = Visibility.Collapsed;
                    qta.Visibility = Visibility.Collapsed;

                    // Availability is read for the landing date and flag only, so the loop below
                    // picks this species' row itself by comparing values.
                    DataSet specieTonnoRosso = businessLayer.Utility.specieDisponibili(App.GB.dataSbarco, App.GB.tonnoRosso);
                    if ((specieTonnoRosso.Tables.Count != 0) && (specieTonnoRosso.Tables[0].Rows.Count != 0)){
                        // Si ricavano i dati solo della specie che si sta trattando
                        for (int i = 0; i < specieTonnoRosso.Tables[0].Rows.Count; i++){
                            // Only the availability row that matches this species exactly (total,
                            // count, gear, FAO zone and GSA area) fills the bluefin tuna fields.
                            // If no row matches, they keep the 0 defaults set above.
                            if ((App.GB.quantitaSpecie == businessLayer.Utility.ConverteDaObjectToStringaDecimal(specieTonnoRosso.Tables[0].Rows[i]["TOTALE"])) &&
                                (App.GB.numeroSpecieSbarco == specieTonnoRosso.Tables[0].Rows[i]["TOTALENF"].ToString()) &&
                                (App.GB.codiceAttrezzo == specieTonnoRosso.Tables[0].Rows[i]["GE"].ToString()) &&
                                (App.GB.zonaFAOTrasbordo == specieTonnoRosso.Tables[0].Rows[i]["ZONA_FAO"].ToString()) &&
                                (App.GB.zonaGSATrasbordo == specieTonnoRosso.Tables[0].Rows[i]["AREA_GSA"].ToString())){
                                    // The loop has no break, so when several rows match, the
                                    // values of the last one are kept.
                                    wtTbDisp.Content = (Utility_di_validazione.getInteroPositivoFloat(businessLayer.Utility.ConverteDaObjectToStringaDecimal(specieTonnoRosso.Tables[0].Rows[i]["TOTALE"])));
                                    nfTbDisp.Content = (Utility_di_validazione.getInteroPositivo(specieTonnoRosso.Tables[0].Rows[i]["TOTALENF"].ToString()));
                                    nqTbDisp.Content = (Utility_di_validazione.getInteroPositivoFloat(businessLayer.Utility.ConverteDaObjectToStringaDecimal(specieTonnoRosso.Tables[0].Rows[i]["TOTALENQ"])));
                                    nbTbDisp.Content = (Utility_di_validazione.getInteroPositivo(specieTonnoRosso.Tables[0].Rows[i]["TOTALENB"].ToString()));
                                    sizS6TbDisp.Content = (Utility_di_validazione.getInteroPositivo(specieTonnoRosso.Tables[0].Rows[i]["TOTALES6"].ToString()));
                                    sizS8TbDisp.Content = (Utility_di_validazione.getInteroPositivo(specieTonnoRosso.Tables[0].Rows[i]["TOTALES8"].ToString()));
                                    // The available totals are copied into the editable boxes so
                                    // that a lot never weighed still saves with these values.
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
                }else{
                    // Any other species or flag collapses the tuna panel again, which makes
                    // AbilitaConferma skip the tuna boxes.
                    stackTonnoRosso.Visibility = Visibility.Collapsed;
                }

                // Restricted FAO/GSA path: caricaFAOGSA must run first because the loop below
                // reads the list it rebuilds.
                if (!App.GB.faoGsaLibere) {
                    caricaFAOGSA(App.GB.codiceSpec);
                    DataSet ds = new DataSet();
                    int newSelectedIndex = -1;
                    // Each row of the list is [FAO zone, GSA area, "default" or ""]. The FAO index
                    // that matches the transshipment zone is kept so the combo opens on it; -1
                    // leaves it unselected.
                    for (int i=0; i< App.GB.zonaFAOAreaGSASbarcoTrasbordo.Count; i++) {
                        // Column 0 of each list row is the FAO zone, as written by listaSpecie;
                        // selectRangeZoneFAO is called once per list row.
                        DataSet ds2 = businessLayer.Utility.selectRangeZoneFAO(App.GB.zonaFAOAreaGSASbarcoTrasbordo[i][0]);
                        // Merging with preserveChanges true and MissingSchemaAction.Add builds a
                        // single table from the ranges of all allowed FAO zones, so combo order
                        // follows list order.
                        ds.Merge(ds2, true, MissingSchemaAction.Add);
                        // Example: if the transshipment zone is in list row 2, the combo opens on
                        // its third entry.
                        if (App.GB.zonaFAOAreaGSASbarcoTrasbordo[i][0] == App.GB.zonaFAOTrasbordo)
                            newSelectedIndex = i;
                    }
                    // popolaComboBoxFAO binds the merged table; setting SelectedIndex to a row
                    // then raises cbZonaFAO_SelectionChanged at once, which fills cbZonaGSA for
                    // zone 37, so the GSA count check below sees those items. If the list was
                    // empty, ds has no table and popolaComboBoxFAO throws, which the catch of this
                    // method reports.
                    popolaComboBoxFAO(cbZonaFAO, ds);
                    cbZonaFAO.SelectedIndex = newSelectedIndex;

                    // A single GSA option is preselected; when there are several, the user has to
                    // choose.
                    if (cbZonaGSA.Items.Count > 1)
                        cbZonaGSA.SelectedIndex = -1;
                    else if (cbZonaGSA.Items.Count == 1)
                        cbZonaGSA.SelectedIndex = 0;
                } else {
                    // Free path: every FAO zone from selectZoneFAO is offered, nothing is
                    // preselected and the shared list is not rebuilt, so the selection handler
                    // uses selectJoinGsaFao instead of the list.
                    DataSet ds = businessLayer.Utility.selectZoneFAO();
                    popolaComboBoxFAO(cbZonaFAO, ds);
                }

                // popolaCombo must run before popolaUltimaPresentazione, since restoring a
                // SelectedValue works only once the combo holds items.
                popolaCombo();
                settaPartita();
                popolaUltimaPresentazione();
                // Copies the count from nfTb into the package count; the change fires
                // numConfezioni_TextChanged, which computes the average weight into peso. For
                // bluefin tuna this is the matched available count.
                this.numConfezioni.Text = nfTb.Text;
                // Packaging is set to the first entry after the last presentation has been
                // restored, so packaging is never restored from it.
                cbImballaggio.SelectedIndex = 0;
                // Evaluates Continue once for the state reached after loading.
                AbilitaConferma();
            }
            catch (Exception ex)
            {
                // A failure here leaves the page open with whatever steps had completed.
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
        }

        /// <summary>
        /// Queries every FAO/GSA combination available for the landing date, flag and species, and
        /// hands the result to listaSpecie, which replaces the shared list.
        /// </summary>
        private void caricaFAOGSA(string specie)
        {
            string dataSbarco = App.GB.dataSbarco;
            listaSpecie(businessLayer.Utility.faoGsaDisponibiliTutte(dataSbarco, App.GB.tonnoRosso, specie));
        }

        /// <summary>
        /// Rebuilds the shared list zonaFAOAreaGSASbarcoTrasbordo, one row per available
        /// combination. Row order matches the order of the query result, and other code indexes
        /// rows by that order.
        /// </summary>
        private void listaSpecie(DataSet ds)
        {
            DataSet ds2 = new DataSet();
            DataTable dt = new DataTable();
            dt.Columns.Add("AREA_GSA");
            dt.Columns.Add("ZONA_FAO");
            dt.Columns.Add("GE");
            // Cleared before refilling so rows from an earlier species are not kept; row indexes
            // restart at 0.
            App.GB.zonaFAOAreaGSASbarcoTrasbordo.Clear();
            // riga advances once per result row, and the three AggiungiElemento calls write column
            // 0 (FAO zone), 1 (GSA area) and 2 (default marker). Example: rows (Z1, A1, matching
            // gear) and (Z2, A2, other gear) give [[Z1, A1, default], [Z2, A2, ""]].
            int riga = 0;
            // With no tables in the result the list stays empty, so Loaded's loop merges nothing.
            if (ds.Tables.Count != 0){
                foreach (DataRow dr in ds.Tables[0].Rows){
                    var zonaFAO = dr["ZONA_FAO"].ToString();
                    var areaGSA = dr["AREA_GSA"].ToString();
                    AggiungiElemento(riga, zonaFAO);
                    AggiungiElemento(riga, areaGSA);
                    AggiungiElemento(riga, VerificaDefault(dr));
                    riga++;
                }
                ds2.Tables.Add(dt);
            }
        }

        /// <summary>
        /// Marks the combination whose gear matches the current landing gear.
        /// </summary>
        private static string VerificaDefault(DataRow dr)
        {
            // Exact string comparison; ToString on a DBNull value gives "", so a missing gear
            // matches only an empty codiceAttrezzo.
            if (App.GB.codiceAttrezzo == dr["GE"].ToString())
                return "default";
            return "";
        }

        /// <summary>
        /// Pads the shared list with empty rows until the index exists, then appends the value to
        /// that row; the order of calls fixes the column positions.
        /// </summary>
        private static void AggiungiElemento(int riga, string valore)
        {
            // Since listaSpecie passes riga values that grow by one, this loop adds at most one
            // new row per call.
            while (App.GB.zonaFAOAreaGSASbarcoTrasbordo.Count <= riga)
            {
                App.GB.zonaFAOAreaGSASbarcoTrasbordo.Add(new List<string>());
            }

            // Values are appended to the row, so a row holds as many entries as calls made for it;
            // listaSpecie makes three per row.
            App.GB.zonaFAOAreaGSASbarcoTrasbordo[riga].Add(valore);
        }

        /// <summary>
        /// Saves only after both passes succeed: controlloDatiOk checks quantities, tuna values and
        /// the lot progressive, then validaCampi checks the codes and zone. On success it clears
        /// the species count, resets the last-species values and hands control to the list view; a
        /// duplicate keeps the user on this page.
        /// </summary>
        private void Conferma()
        {
            try
            {
                if (controlloDatiOk())
                {
                    int idSbarco = Convert.ToInt32(App.GB.codiceSbarco);
                    // With discard checked, each of these returns "", and validaCampi then skips
                    // its code checks.
                    string codFreschezza = recuperaCodice(cbFreschezza);
                    string codPresentazione = recuperaCodice(cbPresentazione);
                    string codConservazione = recuperaCodice(cbConservazione);
                    string codImballaggio= recuperaCodice(cbImballaggio);
                    // Refreshes the shared zona from the current FAO selection; the same object,
                    // with its discard flag, goes on to the insert.
                    ZonaFAO zona = recuperaZona(cbZonaFAO);
                    string codSovranita = recuperaCodice(cbSovranita);
                    // gsa is null when no GSA is selected and discard is not checked.
                    string gsa = recuperaZonaGSA(cbZonaGSA);
                    string quantitaSpecie = qta.Text;
                    string numeroSpecie = numSpe.Text;

                    // validaCampi also rewrites fattConversione.Text, turning "." into "," or
                    // empty into "1"; inserisciPresentazione reads the text after that rewrite, so
                    // these calls must stay in this order.
                    if (validaCampi(codFreschezza, codPresentazione, codConservazione, codImballaggio, zona.getFa(), gsa, quantitaSpecie)){
                        // An empty count stays 0. Only digits can be typed, but a value beyond the
                        // int range makes Convert.ToInt32 throw, and the outer catch shows the
                        // message.
                        int numConf = 0;
                        if (!this.numConfezioni.Text.Equals(""))
                            numConf = Convert.ToInt32(this.numConfezioni.Text);

                        // An empty weight stays 0; otherwise ConverteToDecimal parses the text.
                        decimal pesoConf = 0;
                        if (!this.peso.Text.Equals(""))
                            pesoConf = businessLayer.Utility.ConverteToDecimal(this.peso.Text);

                        // The count is read again here; for bluefin tuna with the flag set, both
                        // quantity and count are then replaced by wtTb and nfTb.
                        numeroSpecie = numSpe.Text;

                        // Nel caso di Tonno Rosso le quantità vengono preselvate in automatico in caso di pesate non eseguite e salvate in DB
                        if (App.GB.tonnoRosso.Equals("1") && App.GB.codiceSpec.Equals("BFT")){
                            quantitaSpecie = wtTb.Text;
                            numeroSpecie = nfTb.Text;
                        }

                        // The first two arguments are fixed at multiple presentation true and
                        // empty presentation false.
                        if (inserisciPresentazione(true, false, App.GB.codiceSpec, codFreschezza, codPresentazione, codConservazione, codImballaggio,
                             numConf, pesoConf, this.fattConversione.Text, quantitaSpecie, numeroSpecie, zona, codSovranita, gsa))
                        {
                            // Cleared only after a successful insert, so a failed save keeps the
                            // count for another attempt.
                            App.GB.numeroSpecieSbarco = "";
                            businessLayer.Utility.resettaVaribiliUltimaSpecie();
                            // Same call as Indietro, with path LISTAALTRASPECIESBARCO.
                            elneTo.core.ViewState.getInstance().getViewState_STATIC(path.LISTAALTRASPECIESBARCO, "GDB", "vs=", App.GB.pagina);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception during the checks or the insert is shown, and the page stays open.
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
        }

        /// <summary>
        /// Leaves without saving. Unlike Conferma it clears only numeroSpecieSbarco and does not
        /// call resettaVaribiliUltimaSpecie.
        /// </summary>
        private void Indietro()
        {
            App.GB.numeroSpecieSbarco = "";
            elneTo.core.ViewState.getInstance().getViewState_STATIC(path.LISTAALTRASPECIESBARCO, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Binds the first table's DefaultView, showing DENOM and using CODE as the value; ToString
        /// of a DataColumn gives its name. A missing column returns null from Columns and ToString
        /// then throws, and a DataSet without tables throws on Tables[0].
        /// </summary>
        private void popolaComboBox(ComboBox cb, DataSet ds)
        {
            cb.ItemsSource = ds.Tables[0].DefaultView;
            cb.DisplayMemberPath = ds.Tables[0].Columns["DENOM"].ToString();
            cb.SelectedValuePath = ds.Tables[0].Columns["CODE"].ToString();
        }

        /// <summary>
        /// Same binding with DESCRIZIONE and CODICE. recuperaZona later reads FA, SA, ID, SD, UI
        /// and CODICE from the bound rows, so the FAO query must return those columns too.
        /// </summary>
        private void popolaComboBoxFAO(ComboBox cb, DataSet ds)
        {
            cb.ItemsSource = ds.Tables[0].DefaultView;
            cb.DisplayMemberPath = ds.Tables[0].Columns["DESCRIZIONE"].ToString();
            cb.SelectedValuePath = ds.Tables[0].Columns["CODICE"].ToString();
        }

        /// <summary>
        /// Same binding as popolaComboBoxFAO; recuperaZonaGSA reads the CODICE column of these
        /// rows.
        /// </summary>
        private void popolaComboBoxGSA(ComboBox cb, DataSet ds)
        {
            cb.ItemsSource = ds.Tables[0].DefaultView;
            cb.DisplayMemberPath = ds.Tables[0].Columns["DESCRIZIONE"].ToString();
            cb.SelectedValuePath = ds.Tables[0].Columns["CODICE"].ToString();
        }

        /// <summary>
        /// Returns the CODE of the selected row, or "" with nothing selected. With Scarto/Non umano
        /// checked it always returns "", which empties every presentation code.
        /// </summary>
        private string recuperaCodice(ComboBox cb)
        {
            // The cast expects DataRowView items, which holds for bound combos and for
            // cbPresentazione after ordinaComboPresentazione re-adds its rows.
            string code = "";
            DataRowView row = (DataRowView)cb.SelectedItem;
            if (row != null)
            {
                code = row["CODE"].ToString();
            }
            // IsChecked.Value assumes the check box is never in the indeterminate state, where
            // Value would throw.
            if (!this.nonUmano.IsChecked.Value)
                return code;
            else
                return "";
        }

        /// <summary>
        /// Sets the factor and the live weight as quantity × factor. A missing code, or a factor of
        /// 0 from the lookup, counts as 1. Example: factor 1.2 and quantity 50 give live weight 60.
        /// With no quantity the live weight is 1. On error the failure is logged and 1 is returned.
        /// </summary>
        decimal calcolaFattoreDiConversione(string codPres, string codCons)
        {

            // An early return for a missing code leaves fattConversione and pesoVivo showing their
            // previous values.
            try
            {
                decimal PesoVivo = 0, fattore;
                if (codPres == "" || codCons == "")
                    return fattore = 1;
                DL_MV2J_CF fc = new DL_MV2J_CF();
                // The factor is looked up by species, presentation and conservation.
                fattore = fc.select(App.GB.codiceSpec, codPres, codCons);
                if (fattore == 0)
                    fattore = 1;
                if (qta.Text != "")
                    PesoVivo = (fattore * businessLayer.Utility.ConverteToDecimal(qta.Text));
                else
                    PesoVivo = 1;

                // fattore.ToString follows the current culture; validaCampi later turns any dot
                // into a comma before saving.
                fattConversione.Text = fattore.ToString();

                pesoVivo.Text = PesoVivo.ToString();
                // The live weight is shown with a comma as the decimal separator.
                pesoVivo.Text = pesoVivo.Text.Replace(".", ",");
                return fattore;
            }
            catch (Exception e)
            {
                // Logged as an error; the boxes keep what they held before the failure.
                Log.LogWrite("Errore nel calcolo del peso vivo: " + e.ToString(), Log.logType.error, "", "");
            }

            return 1;
        }

        /// <summary>
        /// Updates and returns the shared field zona, so the discard flag set by nonUmano_Click
        /// goes with it. With no selection the previous values stay in place.
        /// </summary>
        private ZonaFAO recuperaZona(ComboBox cb)
        {
            // Each column read must exist in the selected row, or the DataRowView indexer throws;
            // every caller wraps this call in a try.
            DataRowView row = (DataRowView)cb.SelectedItem;
            if (row != null)
            {
                zona.setFa(row["FA"].ToString());
                zona.setSa(row["SA"].ToString());
                zona.setId(row["ID"].ToString());
                zona.setSd(row["SD"].ToString());
                zona.setUi(row["UI"].ToString());
                zona.setCodice(row["CODICE"].ToString());
            }

            return zona;
        }

        /// <summary>
        /// The mandatory presentation, zone, GSA and sovereignty checks run only for human
        /// consumption. The conversion factor is normalized in every case: a dot becomes a comma,
        /// and empty becomes 1.
        /// </summary>
        private bool validaCampi(string freschezza, string presentazione, string conservazione, string imballaggio, string fa, string gsa, string quantitaSpecie)
        {
            // Each failed check shows its own message and sets esito to false; none returns early,
            // so one confirmation can show several messages.
            bool esito = true;

            try
            {
                bool flpres = true;
                // With discard checked, every check in this block is skipped and only the factor
                // normalization below runs.
                if (!this.nonUmano.IsChecked.Value)
                {
                    if (Utility_di_validazione.isEmpty(presentazione))
                    {
                        esito = false;
                        flpres = false;
                    }
                    if (Utility_di_validazione.isEmpty(freschezza))
                    {
                        esito = false;
                        flpres = false;
                    }
                    if (Utility_di_validazione.isEmpty(imballaggio))
                    {
                        esito = false;
                        flpres = false;
                    }
                    if (Utility_di_validazione.isEmpty(conservazione))
                    {
                        esito = false;
                        flpres = false;
                    }
                    if (Utility_di_validazione.isEmpty(this.peso.Text))
                    {
                        esito = false;
                        flpres = false;
                    }
                    if (Utility_di_validazione.isEmpty(this.numConfezioni.Text))
                    {
                        esito = false;
                        flpres = false;
                    }

                    // The six required fields share one message, shown once however many are
                    // empty.
                    if (!flpres)
                    {
                        MessageBoxEx.Show("I campi Presentazione, Categoria freschezza, Tipo imballaggio, Stato conservazione, Peso medio a confezione, N. confezioni sono obbligatori.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                    }

                    // fa comes from the shared zona, so with nothing selected it still holds the
                    // last zone read.
                    if (Utility_di_validazione.isEmpty(fa))
                    {
                        MessageBoxEx.Show("Il campo zona FAO è obbligatorio.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                        esito = false;
                    }
                    else
                    {
                        // GSA is required only for FAO zone 37.
                        if (fa == "37" && Utility_di_validazione.isEmpty(gsa))
                        {
                            MessageBoxEx.Show("Il campo Gsa è obbligatorio.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                            esito = false;
                        }
                    }

                    // Format checks run after the emptiness checks. Invalid text is cleared; for
                    // numConfezioni that fires numConfezioni_TextChanged, which sets peso to "0"
                    // through CalcolaPesoConfezione.
                    if (!this.numConfezioni.Text.Equals(""))
                    {
                        if (!Utility_di_validazione.ValoreInteroPositivo(numConfezioni.Text) || !Utility_di_validazione.LunghezzaTestoMax(numConfezioni.Text, 10))
                        {
                            MessageBoxEx.Show("Il numero di confezioni deve essere un valore numerico intero positivo di massimo 10 caratteri.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                            numConfezioni.Text = "";
                            esito = false;
                        }
                    }
                    if (!peso.Text.Equals(""))
                    {
                        if (!Utility_di_validazione.ValoreFloatPositivo(peso.Text) || !Utility_di_validazione.LunghezzaTestoMax(peso.Text, 10))
                        {
                            MessageBoxEx.Show("Il peso medio deve essere un valore numerico positivo di massimo 10 caratteri.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                            // Clearing peso fires peso_TextChanged, so Continue is disabled until
                            // a weight is entered again.
                            this.peso.Text = "";
                            esito = false;
                        }
                    }

                    // recuperaZona reads the selection again and returns the shared object, so
                    // this local shadows the field but refers to the same instance.
                    ZonaFAO zona = recuperaZona(cbZonaFAO);

                    // Example: zone 27 needs a sovereignty code, zone 37 does not.
                    if (isZonaFAOConSovranita(zona))
                    {
                        // Uses recuperaCodice, so the sovereignty rows must carry a CODE column,
                        // as bound by popolaComboBox.
                        string sovranita = recuperaCodice(cbSovranita);

                        if (sovranita.Equals(""))
                        {
                            MessageBoxEx.Show("Per la zona FAO indicata è obbligatorio specificare la sovranità delle acque.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                            esito = false;
                        }
                    }

                }

                
                if (!fattConversione.Text.Equals(""))
                {
                    fattConversione.Text = fattConversione.Text.Replace(".", ",");
                }
                else
                {
                    fattConversione.Text = "1";
                }
                 
            }
            catch (Exception)
            {
                MessageBoxEx.Show("Errore nei campi inseriti.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }

            return esito;
        }

        /// <summary>  Contolla se il peso vivo inserito è un valore valido  </summary>
        public bool controlloDatiOk()
        {
            // For BFT all six tuna boxes must be filled, numeric and non-negative, and the totals
            // must not be below the net values: wtTb 100 with nqTb 120 fails, 120 with 120 passes.
            bool esito = true;

            try
            {
                if (App.GB.codiceSpec.Equals("BFT")){
                    if ((Utility_di_validazione.isEmpty(wtTb.Text)) || (Utility_di_validazione.isEmpty(nfTb.Text)) || (Utility_di_validazione.isEmpty(nqTb.Text)) || (Utility_di_validazione.isEmpty(nbTb.Text)) || (Utility_di_validazione.isEmpty(sizS6Tb.Text)) || (Utility_di_validazione.isEmpty(sizS8Tb.Text))){
                        MessageBoxEx.Show("Compilare tutti i campi.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                        esito = false;
                    }else{
                        if (Utility_di_validazione.ValoreNumerico(wtTb.Text) && Utility_di_validazione.ValoreNumerico(nfTb.Text)
                            && Utility_di_validazione.ValoreNumerico(nqTb.Text) && Utility_di_validazione.ValoreNumerico(nbTb.Text)
                            && Utility_di_validazione.ValoreNumerico(sizS6Tb.Text) && Utility_di_validazione.ValoreNumerico(sizS8Tb.Text)){
                            // Weights are read as decimals and counts as integers; a count text
                            // Convert.ToInt32 cannot parse throws, which ends in the catch and
                            // returns false.
                            if ((businessLayer.Utility.ConverteToDecimal(wtTb.Text) < 0) || (Convert.ToInt32(nfTb.Text) < 0) || (businessLayer.Utility.ConverteToDecimal(nqTb.Text) < 0) || (Convert.ToInt32(nbTb.Text) < 0) || (Convert.ToInt32(sizS6Tb.Text) < 0)  || (Convert.ToInt32(sizS8Tb.Text) < 0)){
                                MessageBoxEx.Show("Impossibile inserire valori negativi.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                                esito = false;
                            }
                        } else {
                            MessageBoxEx.Show("Inserire solo numeri.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                            esito = false;
                        }
                    }

                    // This comparison runs even after the checks above have failed; it throws on
                    // non-numeric text, which the catch turns into false.
                    if (businessLayer.Utility.ConverteToDecimal(wtTb.Text) < businessLayer.Utility.ConverteToDecimal(nqTb.Text) || Convert.ToInt32(nfTb.Text) < Convert.ToInt32(nbTb.Text)){
                        MessageBoxEx.Show("La quantità e il numero totale di esemplari deve essere maggiore di quella trasportata nelle reti.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                        esito = false;
                    }

                }else{
                    // When the weighing flag is set for a species other than BFT, either quantity
                    // or count is enough, but whatever is filled in must be a positive integer.
                    if (App.GB.tonnoRosso.Equals("1")){
                        if (Utility_di_validazione.isEmpty(qta.Text) && Utility_di_validazione.isEmpty(numSpe.Text)){
                            MessageBoxEx.Show("Compilare il campo quantità o numero di esemplari.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                            esito = false;
                        }
                        if (!Utility_di_validazione.isEmpty(qta.Text) && !(Utility_di_validazione.ValoreInteroPositivoMaggioreDiZero(qta.Text))){
                            MessageBoxEx.Show("La quantità deve essere un numero intero positivo.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                            esito = false;
                        }
                        if (!Utility_di_validazione.isEmpty(numSpe.Text) && !(Utility_di_validazione.ValoreInteroPositivoMaggioreDiZero(numSpe.Text))){
                            MessageBoxEx.Show("Il numero di esemplari deve essere un numero intero positivo.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                            esito = false;
                        }
                    } else {
                        // Without the flag the quantity is required and must pass
                        // ValoreInteroPositivoMaggioreDiZero; the count is not checked.
                        if (Utility_di_validazione.isEmpty(qta.Text)){
                            MessageBoxEx.Show("Il campo quantità è un campo obbligatorio.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                            esito = false;
                        }else{
                            if (!(Utility_di_validazione.ValoreInteroPositivoMaggioreDiZero(qta.Text))){
                                MessageBoxEx.Show("La quantità deve essere un numero intero positivo.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                                esito = false;
                            }
                        }
                    }
                }

                // A new lot progressive may not be lower than the current yearly progressive.
                if (partitaDaInserire && ((Utility_di_validazione.isEmpty(this.progressivoPartita.Text) || !Utility_di_validazione.ValoreInteroPositivo(this.progressivoPartita.Text) || Convert.ToInt32(this.progressivoPartita.Text) < progressivoAnnuale))) {
                    // Example: with progressivoAnnuale 7, entering 5 is rejected while 7 or 8
                    // pass; the check applies only when settaPartita set partitaDaInserire.
                    MessageBoxEx.Show("Il nuovo progressivo deve essere un valore numerico intero positivo maggiore o uguale di " + progressivoAnnuale.ToString(), "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                    esito = false;
                }

                return esito;

            }

            catch (Exception)
            {
                // Any exception returns false with no message of its own; messages already shown
                // before it are the only feedback.
                return false;
            }

        }

        /// <summary>  Contolla se il peso vivo inserito è un valore valido  </summary>
        public bool controlloDatiCheckOk()
        {
            // Checks only the quantity box: it must be filled and pass
            // ValoreInteroPositivoMaggioreDiZero, with one message per failure.
            bool esito = true;

            if (Utility_di_validazione.isEmpty(qta.Text))
            {
                MessageBoxEx.Show("Il campo quantità è un campo obbligatorio.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                esito = false;
            }
            else
            {
                if (!Utility_di_validazione.ValoreInteroPositivoMaggioreDiZero(qta.Text))
                {
                    MessageBoxEx.Show("La quantità deve essere un valore numerico intero positivo.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                    esito = false;
                }
            }

            return esito;

        }




        /// <summary>
        /// Loads four lookups in a fixed order; a result without tables throws, which stops Loaded
        /// at that step. Freshness gets its first entry, conservation the entry shown as Fresco,
        /// presentation its first entry after reordering, and packaging no selection here.
        /// </summary>
        private void popolaCombo()
        {
            dataLayer.DL_MV2J_FF trovaFreschezza = new dataLayer.DL_MV2J_FF();
            DataSet combofreschezza = trovaFreschezza.select();
            if (combofreschezza.Tables.Count != 0)
            {

                popolaComboBox(cbFreschezza, combofreschezza);
                // Selecting raises cbFreschezza_SelectionChanged, which only repaints the border
                // and re-evaluates Continue.
                cbFreschezza.SelectedIndex = 0;

            }
            else
            {
                throw new Exception("Errore durante il recupero delle informazioni sulla freschezza");
            }

            dataLayer.DL_MV2J_PS trovaStatoConservazione = new dataLayer.DL_MV2J_PS();
            DataSet comboPS = trovaStatoConservazione.select();
            if (comboPS.Tables.Count != 0)
            {
                popolaComboBox(this.cbConservazione, comboPS);
                // Selects by display text; this only works if an entry named Fresco exists.
                cbConservazione.Text = "Fresco";

            }
            else
            {
                throw new Exception("Errore durante il recupero delle informazioni sullo stato di conservazione");
            }
            dataLayer.DL_MV2J_PR trovaPresentazioneSbarco = new DL_MV2J_PR();
            DataSet presbarco = trovaPresentazioneSbarco.select();
            if (presbarco.Tables.Count != 0)
            {
                popolaComboBox(this.cbPresentazione, presbarco);
                ordinaComboPresentazione(this.cbPresentazione);
                // This selection fires cbPresentazione_SelectionChanged; with conservation already
                // set, both codes exist for the first time and calcolaFattoreDiConversione fills
                // the factor and live weight. If no Fresco entry was found, the conservation code
                // is still empty and those boxes stay unchanged.
                cbPresentazione.SelectedIndex = 0;
            }
            else
            {
                throw new Exception("Errore durante il recupero delle informazioni sul tipo di presentazione");
            }

            dataLayer.DL_MV2J_TY trovaImballaggio = new DL_MV2J_TY();
            DataSet comboTY = trovaImballaggio.select();
            if (comboTY.Tables.Count != 0)
            {
                popolaComboBox(this.cbImballaggio, comboTY);
            }
            else
            {
                throw new Exception("Errore durante il recupero delle informazioni sul tipo di imballaggio");
            }
        }


        /// <summary>
        /// Inside this method the parameters fattConversione and qta hide the text boxes of the
        /// same name, so they hold the texts Conferma passed in. It asks DL_MV2JLSPE_PRO for an
        /// existing progressive, inserts the species row and its presentation only when none is
        /// found, and otherwise shows a message and returns false.
        /// </summary>
        private bool inserisciPresentazione(bool flagPresentazioneMultipla, bool flagPresentazioneVuota, string codiceSpecie, string codFreschezza, string codPresentazione, string codConservazione, string codImballaggio,
            int numConf, decimal pesoConf, string fattConversione, string qta, string numeroSpecie, ZonaFAO zona, string ez, string codiceGSA)
        {

            float fc = 0f;
            int idSbarco = Convert.ToInt32(App.GB.codiceSbarco);
            fc = (float)Convert.ToDouble(fattConversione);
            DL_MV2JLSPE specie_sbarcata = new DL_MV2JLSPE();       //istanza classe DL_MV2JLSPE
            DL_MV2JLSPE_PRO specieSbarcata = new DL_MV2JLSPE_PRO();     //istanza classe DL_MV2JLSPE_PRO

            // sottoTaglia is sent as "1" or "0", and ez carries the sovereignty code passed by
            // Conferma.
            string progrSpeSbarcata = specieSbarcata.progrPresentazione(idSbarco.ToString(), 
                                                                        codiceSpecie,
                                                                        codPresentazione, 
                                                                        codImballaggio,
                                                                        codConservazione, 
                                                                        codFreschezza, 
                                                                        zona.getFa(), 
                                                                        zona.getSa(),
                                                                        zona.getId(), 
                                                                        zona.getSd(),
                                                                        zona.getUi(),
                                                                        App.GB.codiceAttrezzo,
                                                                        (App.GB.sottoTaglia ? "1" : "0"),
                                                                        ez);

        // An empty progressive means no entry exists yet with this species, presentation,
        // packaging, zone, gear, undersize flag and sovereignty; only then are the species and its
        // presentation inserted.
        if (progrSpeSbarcata.Equals(""))
            {
                // The returned progressive replaces the empty one and becomes the key passed to
                // inserisciPresentazioneSbarco. The tuna boxes nqTb, nbTb, sizS6Tb and sizS8Tb are
                // sent as they are for every species.
                progrSpeSbarcata = specie_sbarcata.inserisciSpecieSbarco(App.GB.ir, idSbarco.ToString(), 
                                                                         codiceSpecie, qta, numeroSpecie, 
                                                                         null, null, 
                                                                         this.nqTb.Text, this.nbTb.Text, 
                                                                         App.GB.codiceAttrezzo, "WGH", 
                                                                         this.sizS6Tb.Text, 
                                                                         this.sizS8Tb.Text,
                                                                         zona.getFa(), 
                                                                         zona.getSa(), 
                                                                         zona.getSd(), 
                                                                         zona.getUi(), 
                                                                         zona.getId(), ez, 
                                                                         (App.GB.sottoTaglia ? "1" : "0"),
                                                                         codiceGSA);

                // An empty quantity text is saved as 0.
                decimal qta_decimale = 0;
                if (!qta.Equals(""))
                {
                    qta_decimale = businessLayer.Utility.ConverteToDecimal(qta);
                }

                // On the first lot the label holds only the registration and date, so the edited
                // progressive is appended here. The first-lot check is queried again, not taken
                // from partitaDaInserire.
                string presentazione = valorePartita.Content.ToString();
                DL_MV2J_ETI partitaCheck = new DL_MV2J_ETI();
                if (partitaCheck.isPrimaPartita()) {
                    presentazione = presentazione + "/" + progressivoPartita.Text;
                }

                // The discard flag comes from the shared zona, so it matches the nonUmano state at
                // its last click.
                specieSbarcata.inserisciPresentazioneSbarco(App.GB.ir, idSbarco, progrSpeSbarcata, codFreschezza,
                    codConservazione, codPresentazione, codImballaggio, numConf, pesoConf, fc, codiceSpecie, qta_decimale, presentazione, "", zona.getScarto());
            }
            else
            {
                // Nothing is inserted; Conferma sees false and stays on this page.
                MessageBoxEx.Show("Specie, taglia, attrezzo, presentazione e Zona FAO già sbarcati.", "Impossibile sbarcare", MessageBoxButton.OK, MessageBoxImage.Asterisk, TextAlignment.Center);
                return false;
            }
            return true;
        }




        /// <summary>
        /// Restores freshness, presentation and conservation from the first row of the last
        /// presentation for this species; packaging is not restored. Each assignment can raise the
        /// combo's SelectionChanged, and a value with no matching item leaves the combo without a
        /// selection, which its handler marks red.
        /// </summary>
        private void popolaUltimaPresentazione()
        {
            DL_MV2JLSPE_PRO specieSbarcata = new DL_MV2JLSPE_PRO();
            DataSet ds = specieSbarcata.selectUltimaPresentazione(App.GB.codiceSpec);

            if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
            {
                // A DBNull value is not null, so the check always passes, and ToString gives "",
                // which clears the selection.
                if (ds.Tables[0].Rows[0]["FF"] != null)
                    cbFreschezza.SelectedValue = ds.Tables[0].Rows[0]["FF"].ToString();
                if (ds.Tables[0].Rows[0]["PR"] != null)
                    cbPresentazione.SelectedValue = ds.Tables[0].Rows[0]["PR"].ToString();
                if (ds.Tables[0].Rows[0]["PS"] != null)
                    cbConservazione.SelectedValue = ds.Tables[0].Rows[0]["PS"].ToString();
            }
        }

        /// <summary>
        /// Unlike recuperaCodice, this returns null when nothing is selected and the catch is not
        /// discarded.
        /// </summary>
        private string recuperaZonaGSA(ComboBox cb)
        {
            string code = null;
            DataRowView row = (DataRowView)cb.SelectedItem;
            if (row != null)
            {
                // Reads the CODICE column, as bound by popolaComboBoxGSA.
                code = row["CODICE"].ToString();

            }
            if (!this.nonUmano.IsChecked.Value)
                return code;
            else
                return "";
        }

        private void ordinaComboPresentazione(ComboBox cb)
        {
            // The items are copied out first, because they are put back by hand below.
            List<object> PresentazioneBordo = new List<object>();
            foreach (var item in cb.Items)
            {
                PresentazioneBordo.Add(item);
            }
            // Rigid reordering by position: the bound list must hold at least 17 items or this
            // throws; the items at index 16 and 3 are moved to the top and the first item goes to
            // the end.
            object itemDaMettereLaSu = PresentazioneBordo[0];
            object itemDaMettereLaSubito = PresentazioneBordo[3];
            object itemDaMettereIn = PresentazioneBordo[16];
            // Example: items 0 to 17 end up as 16, 3, 1, 2, 4 through 15, 17, 0.
            PresentazioneBordo.Remove(itemDaMettereLaSu);
            PresentazioneBordo.Remove(itemDaMettereLaSubito);
            PresentazioneBordo.Remove(itemDaMettereIn);
            PresentazioneBordo.Add(itemDaMettereLaSu);
            PresentazioneBordo.Insert(0, itemDaMettereLaSubito);
            PresentazioneBordo.Insert(0, itemDaMettereIn);
            // ItemsSource must be cleared before Items.Add, because WPF forbids adding to Items
            // while a source is bound; after this the combo holds plain DataRowView items.
            cb.ItemsSource = null;
            foreach (var item in PresentazioneBordo)
            {
                cb.Items.Add(item);
            }
        }
        
        /// <summary>
        /// With no FAO selection the shared zona keeps its previous values; if no zone was ever
        /// selected, getFa is null, Equals throws and the catch shows the error.
        /// </summary>
        private void cbZonaFAO_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Captured before any work, for use as the row index in the restricted GSA lookup.
            int selectedIndex = cbZonaFAO.SelectedIndex;
            try
            {
                ZonaFAO zona = recuperaZona(cbZonaFAO);
                string fa = zona.getFa();
                // Zone 37 needs a GSA area. When FAO/GSA choice is restricted, the areas are
                // limited to those paired with this zone; otherwise every GSA joined to the zone
                // is offered.
                if (zona.getFa().Equals("37"))
                {
                    DL_MV2J_GSA gsa = new DL_MV2J_GSA();
                    if (!App.GB.faoGsaLibere) {
                        // The selected index of cbZonaFAO is used as a row index into
                        // zonaFAOAreaGSASbarcoTrasbordo; this holds only while the combo rows are
                        // in the same order as that list. Column 1 of the row is the GSA area, as
                        // added by listaSpecie.
                        DataSet ds = gsa.selectGsaFao(zona.getCodice(), App.GB.zonaFAOAreaGSASbarcoTrasbordo[selectedIndex][1]);
                        popolaComboBoxGSA(cbZonaGSA, ds);
                    } else {
                        DataSet ds = gsa.selectJoinGsaFao(zona.getCodice());
                        popolaComboBoxGSA(cbZonaGSA, ds);
                    }


                    // Zone 37 shows the GSA panel, hides sovereignty and clears its selection;
                    // that clearing raises cbSovranita_SelectionChanged when something was
                    // selected.
                    areaGSA.Visibility = Visibility.Visible;
                    areaSovranita.Visibility = Visibility.Hidden;
                    cbSovranita.SelectedIndex = -1;
                }

                // This runs after the zone 37 branch and sets the panel visibility again. Since 37
                // is not a sovereignty zone, the else branch shows the GSA panel again.
                if (isZonaFAOConSovranita(zona))
                {
                    // Sovereignty options are loaded by the zone's CODICE and shown in place of
                    // the GSA panel.
                    dataLayer.DL_MV2J_PAES paes = new DL_MV2J_PAES();
                    DataSet ds = paes.selectSovranita(zona.getCodice());
                    areaSovranita.Visibility = Visibility.Visible;
                    areaGSA.Visibility = Visibility.Hidden;
                    popolaComboBox(cbSovranita, ds);
                }
                else
                {
                    // Outside zone 37 the GSA selection is cleared, so recuperaZonaGSA, which
                    // reads the selection whatever the panel's visibility, returns no area from an
                    // earlier zone.
                    areaGSA.Visibility = fa.Equals("37") ? Visibility.Visible : Visibility.Hidden;
                    if (!fa.Equals("37"))
                        cbZonaGSA.SelectedIndex = -1;
                    areaSovranita.Visibility = Visibility.Hidden;
                    cbSovranita.SelectedIndex = -1;
                }
                // The panels changed, so Continue is re-evaluated against the fields now visible.
                AbilitaConferma();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
        }

        /// <summary>
        /// Returns true only for the five listed areas. Example: "27" gives true, "37" gives false.
        /// </summary>
        private bool isZonaFAOConSovranita(ZonaFAO zona)
        {
            try
            {
                // FAO areas for which the sovereignty of the waters is required. A null area from
                // a zone never filled in makes Equals throw, and the catch returns false.
                bool conSovranita = zona.getFa().Equals("27") || 
                                    zona.getFa().Equals("57") || 
                                    zona.getFa().Equals("51") || 
                                    zona.getFa().Equals("34") || 
                                    zona.getFa().Equals("47");
                return conSovranita;
            }
            catch
            {
                return false;
            }
        }

        private void qta_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only digits can be typed; the regex rejects any input containing another character.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+"); //regex that matches disallowed text   
            e.Handled = regex.IsMatch(e.Text);
        }

        private void numConfezioni_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+"); //regex that matches disallowed text   
            e.Handled = regex.IsMatch(e.Text);
        }

        private void peso_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // peso accepts digits only, so a typed average weight is whole, like the truncated
            // value CalcolaPesoConfezione writes.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+"); //regex that matches disallowed text   
            e.Handled = regex.IsMatch(e.Text);
        }

        private void nfTb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+"); //regex that matches disallowed text   
            e.Handled = regex.IsMatch(e.Text);
        }

        private void nbTb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+"); //regex that matches disallowed text   
            e.Handled = regex.IsMatch(e.Text);
        }

        private void sizS6Tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+"); //regex that matches disallowed text   
            e.Handled = regex.IsMatch(e.Text);
        }

        private void sizS8Tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+"); //regex that matches disallowed text   
            e.Handled = regex.IsMatch(e.Text);
        }
        
        /// <summary>
        /// A quantity change refreshes the factor and live weight, then the average package weight,
        /// then Continue; any weight typed into peso is overwritten.
        /// </summary>
        private void qta_TextChanged(object sender, TextChangedEventArgs e)
        {
            calcolaFattoreDiConversione(recuperaCodice(cbPresentazione), recuperaCodice(cbConservazione));
            CalcolaPesoConfezione();
            AbilitaConferma();
        }

        /// <summary>
        /// Editing the weight recomputes nothing else; a later change to qta, numConfezioni or wtTb
        /// overwrites it.
        /// </summary>
        private void peso_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        /// <summary>
        /// Only the average weight depends on the package count; the factor does not.
        /// </summary>
        private void numConfezioni_TextChanged(object sender, TextChangedEventArgs e)
        {
            CalcolaPesoConfezione();
            AbilitaConferma();
        }

        /// <summary>
        /// Continue is disabled first and re-enabled only when every visible required field has a
        /// value. With Scarto checked, only the quantity and tuna fields are checked.
        /// </summary>
        private void AbilitaConferma()
        {
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            // The quantity is required even with discard checked, but only while its box is
            // visible; for bluefin tuna with the flag set it is hidden and skipped.
            if (this.qta.Visibility == Visibility.Visible && this.qta.Text.Length == 0)
                return;
            if (!this.nonUmano.IsChecked.Value)
            {
                if (this.peso.Visibility == Visibility.Visible && this.peso.Text.Length == 0)
                    return;
                if (this.numConfezioni.Visibility == Visibility.Visible && this.numConfezioni.Text.Length == 0)
                    return;
                // Combos are tested by their shown text, except packaging, which is tested by
                // SelectedIndex.
                if (this.cbPresentazione.Visibility == Visibility.Visible && this.cbPresentazione.Text == "")
                    return;
                if (this.cbFreschezza.Visibility == Visibility.Visible && this.cbFreschezza.Text == "")
                    return;
                if (this.cbImballaggio.Visibility == Visibility.Visible && this.cbImballaggio.SelectedIndex < 0)
                    return;
                if (this.cbConservazione.Visibility == Visibility.Visible && this.cbConservazione.Text == "")
                    return;
                // GSA and sovereignty are required only when their panels are visible, as set by
                // cbZonaFAO_SelectionChanged.
                if (this.areaGSA.Visibility == Visibility.Visible && this.cbZonaGSA.Text == "")
                    return;
                if (this.areaSovranita.Visibility == Visibility.Visible && this.cbSovranita.Text == "")
                    return;
                // The FAO selection is required regardless of visibility.
                if (this.cbZonaFAO.SelectedItem == null)
                    return;
            }

            // The tuna boxes count only while the tuna panel is visible; Loaded collapses it in
            // every other case.
            if (stackTonnoRosso.Visibility == Visibility.Visible){
                if (this.wtTb.Visibility == Visibility.Visible && this.wtTb.Text.Length == 0)
                    return;
                if (this.nbTb.Visibility == Visibility.Visible && this.nbTb.Text.Length == 0)
                    return;
                if (this.nfTb.Visibility == Visibility.Visible && this.nfTb.Text.Length == 0)
                    return;
                if (this.nqTb.Visibility == Visibility.Visible && this.nqTb.Text.Length == 0)
                    return;
                if (this.sizS6Tb.Visibility == Visibility.Visible && this.sizS6Tb.Text.Length == 0)
                    return;
                if (this.sizS8Tb.Visibility == Visibility.Visible && this.sizS8Tb.Text.Length == 0)
                    return;
            }

            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
        }

        /// <summary>
        /// A red border marks no selection, navy a selection. Presentation and conservation also
        /// recompute the factor, because both codes are keys of the DL_MV2J_CF lookup.
        /// </summary>
        private void cbPresentazione_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            int c = cb.SelectedIndex;

            if (c < 0)
                cb.BorderBrush = Brushes.Red;
            else
                cb.BorderBrush = Brushes.Navy;

            calcolaFattoreDiConversione(recuperaCodice(cbPresentazione), recuperaCodice(cbConservazione));
            AbilitaConferma();
        }

        /// <summary>
        /// Freshness does not affect the factor, so only the border and Continue are updated.
        /// </summary>
        private void cbFreschezza_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            int c = cb.SelectedIndex;

            if (c < 0)
                cb.BorderBrush = Brushes.Red;
            else
                cb.BorderBrush = Brushes.Navy;

            AbilitaConferma();
        }

        private void cbImballaggio_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            int c = cb.SelectedIndex;

            if (c < 0)
                cb.BorderBrush = Brushes.Red;
            else
                cb.BorderBrush = Brushes.Navy;

            AbilitaConferma();
        }

        private void cbConservazione_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            int c = cb.SelectedIndex;

            if (c < 0)
                cb.BorderBrush = Brushes.Red;
            else
                cb.BorderBrush = Brushes.Navy;

            calcolaFattoreDiConversione(recuperaCodice(cbPresentazione), recuperaCodice(cbConservazione));
            AbilitaConferma();
        }

        /// <summary>
        /// The progressive box takes digits only; controlloDatiOk still checks its lower bound.
        /// </summary>
        private void progressivoPartita_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+"); //regex that matches disallowed text   
            e.Handled = regex.IsMatch(e.Text);
        }

        private void progressivoPartita_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void numSpe_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            string text = tb.Text;
            AbilitaConferma();
        }
        private void numSpe_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+"); //regex that matches disallowed text   
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Besides the border, a GSA choice can unlock Continue while the GSA panel is visible.
        /// </summary>
        private void cbZonaGSA_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            int c = cb.SelectedIndex;

            if (c < 0)
                cb.BorderBrush = Brushes.Red;
            else
                cb.BorderBrush = Brushes.Navy;

            AbilitaConferma();
        }

        private void cbSovranita_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            int c = cb.SelectedIndex;

            if (c < 0)
                cb.BorderBrush = Brushes.Red;
            else
                cb.BorderBrush = Brushes.Navy;

            AbilitaConferma();
        }

        /// <summary>
        /// wtTb feeds CalcolaPesoConfezione when the quantity box is hidden, so a weight change
        /// recomputes the average.
        /// </summary>
        private void wtTb_TextChanged(object sender, TextChangedEventArgs e)
        {
            CalcolaPesoConfezione();
            AbilitaConferma();
        }
        /// <summary>
        /// The tuna counts and sizes feed no calculation here; their handlers only re-evaluate
        /// Continue, on text change and again on losing focus.
        /// </summary>
        private void nfTb_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }
        private void nqTb_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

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

        private void CalcolaPesoConfezione()
        {
            try
            {
                decimal qt = 0;
                decimal nc = 0;
                // numConfezioni is parsed with the current culture while the quantity below uses
                // it-IT; since numConfezioni only accepts digits, the culture makes no difference
                // here.
                decimal.TryParse(this.numConfezioni.Text, out nc);

                // When the quantity box is hidden (bluefin tuna with the weighing flag set), the
                // weight typed in wtTb is used instead.
                if (qta.Visibility == Visibility.Visible)
                    decimal.TryParse(qta.Text, NumberStyles.Any, new System.Globalization.CultureInfo("it-IT"), out qt);
                else 
                    decimal.TryParse(wtTb.Text, NumberStyles.Any, new System.Globalization.CultureInfo("it-IT"), out qt);

                // Zero or unparsable packages leave nc at 0, so a division by zero is never
                // attempted and the average weight shows 0.
                if (nc == 0)
                {
                    peso.Text = "0";
                }
                else
                {
                    // The per-package weight is truncated to an integer. Example: quantity 25 over
                    // 4 packages gives 6.25, shown as 6.
                    int pcnc = (int)(qt / nc);
                    peso.Text = pcnc.ToString();
                }
            }
            catch (Exception ex)
            {
                // A quotient beyond the int range makes the cast throw; the failure is logged at
                // debug level and peso keeps its previous text.
                Log.LogWrite(ex.Message, Log.logType.debug, "", "");

            }
        }

        /// <summary>
        /// Closing the drop-down re-evaluates Continue even when the selection did not change.
        /// </summary>
        private void cbZonaGSA_DropDownClosed(object sender, EventArgs e)
        {
            AbilitaConferma();
        }

        private void cbSovranita_DropDownClosed(object sender, EventArgs e)
        {
            AbilitaConferma();
        }

        /// <summary>
        /// The discard flag is stored on the shared zone object, so it reaches the insert through
        /// recuperaZona.
        /// </summary>
        private void nonUmano_Click(object sender, RoutedEventArgs e)
        {
            // Discard hides the presentation panel; recuperaCodice and recuperaZonaGSA then return
            // "", validaCampi skips its checks and AbilitaConferma checks only the quantity and
            // tuna boxes.
            if (this.nonUmano.IsChecked.Value)
            {
                this.PresentazionePanel.Visibility = Visibility.Collapsed;
                zona.setScarto("1");
            }
            else
            {
                this.PresentazionePanel.Visibility = Visibility.Visible;
                zona.setScarto("");

            }
            AbilitaConferma();
        }

        /// <summary>
        /// Only the first character is checked, so pasted text that starts with a digit passes; the
        /// comma is allowed as the decimal separator.
        /// </summary>
        private void wtTb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!Char.IsDigit(e.Text, 0) && e.Text != ",")
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same rule as wtTb; text that still is not a number, such as two commas typed one at a
        /// time, is left to the checks in controlloDatiOk.
        /// </summary>
        private void nqTb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!Char.IsDigit(e.Text, 0) && e.Text != ",")
            {
                e.Handled = true;
            }
        }
    }
}
