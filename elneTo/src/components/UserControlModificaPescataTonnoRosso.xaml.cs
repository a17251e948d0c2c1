/*
 * Lets the user edit one saved fishing catch record, its date, time, position, area codes and gear
 * data, then save it and move to the next page. On load, impostaPescata reads the catch row and
 * its position row by the key in App.GB.progressivoPescata and fills the form. It also sets the
 * gear fields Flag_num_operazioni, Flag_durata, GE and flagGesGer, which validation and saving
 * read later, so loading must come before confirming. Messages from the host page drive the rest:
 * "Continua" runs validation, area lookup, both updates and navigation, and "Indietro" asks before
 * leaving. Key filters keep the time and coordinate boxes in range and clear the area codes so
 * they are worked out again from the new position.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Properties;
using elneTo.Resources;
using elneTo.Views;
using elneTo.businessLayer;

namespace elneTo.components
{
    /// <summary>
    /// Interaction logic for UserControlModificaPescataTonnoRosso.xaml
    /// </summary>
    public partial class UserControlModificaPescataTonnoRosso : UserControl
    {
        /// <summary>
        /// Loads the position row of the catch (LT, LG and the three area codes) by key, and later
        /// writes the edited position and areas back.
        /// </summary>
        DL_MV2JFJCI jci = new DL_MV2JFJCI();
        /// <summary>
        /// Reads the catch row for editing and writes the update in Conferma; after saving it is
        /// also asked whether the catch uses GES_GER gear, to pick the next page.
        /// </summary>
        DL_MV2J_FAR far;
        DL_MV2JFCVT cvt;

        /// <summary>
        /// Set from the gear row's GES_GER column: any value other than "0" makes it true, which
        /// hides infoPanel and so skips the gear field checks; it is also passed to updatePescata.
        /// </summary>
        bool flagGesGer = false;

        /// <summary>
        /// Gear code read from the gear row on load; it is copied to App.GB.codiceAttrezzo, used to
        /// look up the gear flags and passed to updatePescata.
        /// </summary>
        string GE = "";

        /// <summary>
        /// Filled from the stored position on load, cleared and worked out again by calculateAree,
        /// then passed to both updates in Conferma.
        /// </summary>
        public string areaGSA;
        public string areaGFCM;
        public string zonaFao;
        /// <summary>
        /// "S" makes the matching field mandatory; any other value, or null when no gear detail row
        /// was found, leaves it optional but still range-checked when filled.
        /// </summary>
        public string Flag_num_operazioni;
        public string Flag_durata;

        /// <summary>
        /// Starts as "0" and becomes "1" in Conferma when the edited coordinates differ from
        /// App.GB.latitudineGradiMinSec or App.GB.longitudineGradiMinSec; both updates receive it.
        /// </summary>
        string flagPosizione = "0";

        /// <summary>
        /// Gear detail rows returned by selectAtt2All for the current gear code; only the first
        /// row's two flag columns are read.
        /// </summary>
        DataSet ds;

        /// <summary>
        /// Base caption for message boxes; the constructor appends "Tonno Rosso" when
        /// App.GB.tonnoRosso is "1".
        /// </summary>
        string titolo = "Dichiarazione di Operazione Pesca ";

        DL_MV2JATT2 att = new DL_MV2JATT2();

        /// <summary>
        /// Subscribes MessageHandler to the host page's NewMessage event, so the page's bar buttons
        /// reach this control. Sets up the page header, enables or locks the date and position
        /// fields, and creates the data objects used on load.
        /// </summary>
        public UserControlModificaPescataTonnoRosso()
        {
            this.InitializeComponent();

            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);

            // Done before SetupPagina so the header shows the full title.
            if (App.GB.tonnoRosso.Equals("1")) titolo += "Tonno Rosso";

            // The two SetupPagina calls differ only in their first argument, chosen by correction
            // mode.
            if (App.GB.correzione)
               Webpart.SetupPagina(false, false, false, true, false, false, "", titolo, "CONFERMA", "");
            else
            Webpart.SetupPagina(true, false, false, true, false, false, "", titolo, "CONFERMA", "");

            far = new DL_MV2J_FAR();
            cvt = new DL_MV2JFCVT();

            // Runs in the constructor, before Loaded fills the boxes, so the lock state is in
            // place when the values appear.
            AbilitaControlliWhiteList();

        }

        /// <summary>
        /// Date, time, coordinate boxes and both hemisphere combos can be edited only when
        /// abilitazioneInWhiteList is "S" or pregressoViaggioAbilitato is true; otherwise they keep
        /// the loaded values. Area code boxes and gear fields are not affected.
        /// </summary>
        private void AbilitaControlliWhiteList()
        {
            if (App.GB.abilitazioneInWhiteList == "S" || App.GB.pregressoViaggioAbilitato)
            {

                this.tbOra.IsEnabled = true;
                this.tbMinuti.IsEnabled = true;
                this.dataPescata.IsEnabled = true;

                this.tbGradiLat.IsEnabled = true;
                this.tbGradiLong.IsEnabled = true;
                this.tbMinutiLong.IsEnabled = true;
                this.tbMinutiLat.IsEnabled = true;
                this.tbSecondiLat.IsEnabled = true;
                this.tbSecondiLong.IsEnabled = true;
                this.cbLat.IsEnabled = true;
                this.cbLong.IsEnabled = true;

            }
            else
            {
                this.tbOra.IsEnabled = false;
                this.tbMinuti.IsEnabled = false;
                this.dataPescata.IsEnabled = false;
                this.tbGradiLat.IsEnabled = false;
                this.tbGradiLong.IsEnabled = false;
                this.tbMinutiLat.IsEnabled = false;
                this.tbMinutiLong.IsEnabled = false;
                this.tbSecondiLat.IsEnabled = false;
                this.tbSecondiLong.IsEnabled = false;
                this.cbLat.IsEnabled = false;
                this.cbLong.IsEnabled = false;

            }
        }

        /// <summary>
        /// Each message string is tested by its own if, and any string matches at most one branch;
        /// strings that match none are ignored.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
                Conferma();
            }
            if (message == "Indietro")
            {
                Indietro();
            }
            if (message == "Aux")
            {
                return;
            }
            // Detaches this handler from the parent page's control when a parent page is set.
            if (message == "Unload")
            {
                if (App.GB.paginaPadre != null)
                    ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
            }
        }

        /// <summary>
        /// Fills the form first, because AbilitaConferma reads the filled boxes and gear flags to
        /// decide whether the confirm button is enabled.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            impostaPescata();
            AbilitaConferma();
        }

        /// <summary>
        /// Checks run in this order: coordinates, then date presence, both of which stop at the
        /// first error. Gear fields come next and gather errors in controllo, so several messages
        /// can appear. Then the date format check, and last the time-window checks against now and
        /// the voyage dates. Returns true only if every step passes.
        /// </summary>
        private bool verificaDatiInseriti()
        {

            bool controllo = true;

            string validaCoord = elneTo.dataLayer.businessLayer.Utility_di_validazione.checkCorrettezzaCoordinateNew(tbGradiLat, tbMinutiLat, tbSecondiLat, cbLat, tbGradiLong, tbMinutiLong, tbSecondiLong, cbLong);

            if (!Utility_di_validazione.isEmpty(validaCoord))
            {
                MessageBoxEx.Show(validaCoord, titolo, MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                return false;
            }

            if (Utility_di_validazione.isEmpty(dataPescata.Text))
            {
                MessageBoxEx.Show("Attenzione la data è un campo obbligatorio", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                return false;
            }

            // Gear fields are checked only while infoPanel is visible, so GES_GER gear, which
            // hides it, skips all of them.
            if (this.infoPanel.Visibility == Visibility.Visible)
            {
                // Mandatory case: an empty box fails at once. A filled box must be numeric, at
                // most four characters, a positive integer and at least 1. The else-if chain means
                // int.Parse is reached only after ValoreInteroPositivo passed. For example "12345"
                // fails the length test, while "0" passes the earlier tests it can pass and fails
                // the final test because 0 < 1.
                if (Flag_num_operazioni == "S")
                {
                    if (!Utility_di_validazione.isEmpty(this.numOperazioni.Text))
                    {
                        if (!Utility_di_validazione.ValoreNumerico(this.numOperazioni.Text))
                        {
                            MessageBoxEx.Show("Attenzione: il campo numero operazioni è un campo numerico", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                            controllo = false;
                        }
                        else
                        {
                            if (!Utility_di_validazione.LunghezzaTestoMax(this.numOperazioni.Text, 4))
                            {
                                MessageBoxEx.Show("Attenzione: il campo numero operazioni può avere al massimo quattro cifre. ", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                                controllo = false;
                            }
                            else if (!Utility_di_validazione.ValoreInteroPositivo(this.numOperazioni.Text))
                            {
                                MessageBoxEx.Show("Attenzione: il campo numero operazioni deve essere un numero intero positivo. ", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                                controllo = false;
                            }

                            //Check del valore NumeroOperazioni
                            else if (int.Parse(numOperazioni.Text) < 1)
                            {
                                MessageBoxEx.Show("Attenzione: il campo Numero Operazioni deve essere maggiore di 0.",
                                    "Verifica dati di Pescata", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                                controllo = false;
                            }

                        }
                    }
                    else
                    {
                        MessageBoxEx.Show("Per l'attrezzo di pescata scelto il campo numero operazioni è un campo obbligatorio", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                        controllo = false;
                    }

                }
                else
                {
                    // Optional case: only a filled box is checked, with one combined message. The
                    // || short-circuits, so int.Parse runs only after the length and
                    // positive-integer tests pass.
                    if (!Utility_di_validazione.isEmpty(this.numOperazioni.Text))
                    {
                        //Check del valore NumeroOperazioni
                        if (!Utility_di_validazione.LunghezzaTestoMax(numOperazioni.Text, 4) || !Utility_di_validazione.ValoreInteroPositivo(numOperazioni.Text) || int.Parse(numOperazioni.Text) < 1)
                        {
                            MessageBoxEx.Show("Attenzione: il campo Numero Operazioni deve essere maggiore di 0.",
                                "Verifica dati di Pescata", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                            controllo = false;
                        }
                    }
                }

                // Same rules as the operations count, applied to the fishing time in hours.
                if (Flag_durata == "S")
                {
                    if (!Utility_di_validazione.isEmpty(this.durata.Text))
                    {
                        if (!Utility_di_validazione.ValoreNumerico(this.durata.Text))
                        {
                            MessageBoxEx.Show("Attenzione: il campo Tempo pesca è un campo numerico", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "","");
                            controllo = false;
                        }
                        else
                        {
                            if (!Utility_di_validazione.LunghezzaTestoMax(this.durata.Text, 4))
                            {
                                MessageBoxEx.Show("Attenzione: il campo Tempo pesca può avere al massimo quattro cifre. ", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                                controllo = false;
                            }
                            else if (!Utility_di_validazione.ValoreInteroPositivo(this.durata.Text))
                            {
                                MessageBoxEx.Show("Attenzione: il campo Tempo pesca deve essere un numero intero positivo. ", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                                controllo = false;
                            }


                            //Check del valore Durata
                            else if (int.Parse(durata.Text) < 1)
                            {
                                MessageBoxEx.Show("Attenzione: il campo Tempo pesca deve essere maggiore di 0.",
                                    "Verifica dati di Pescata", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                                controllo = false;
                            }
                        }

                    }
                    else
                    {
                        MessageBoxEx.Show("Per l'attrezzo di pescata scelto il campo durata è un campo obbligatorio","Errore",MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "","");
                        controllo = false;
                    }
                }
                else
                {
                    // Optional fishing time: checked only when filled, with the same short-circuit
                    // order as the optional operations count.
                    if (!Utility_di_validazione.isEmpty(this.durata.Text))
                    {
                        //Check del valore Durata
                        if (!Utility_di_validazione.LunghezzaTestoMax(durata.Text, 4) || !Utility_di_validazione.ValoreInteroPositivo(durata.Text) || int.Parse(durata.Text) < 1)
                        {
                            MessageBoxEx.Show("Attenzione: il campo Tempo Pesca deve essere maggiore di 0.",
                                "Verifica dati di Pescata", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                            controllo = false;
                        }
                    }
                }
            }

            // Builds "dd/MM/yyyy H:M" from the picker date, formatted for it-IT, and the time
            // boxes as typed. Hour "7" and minute "5" give a string ending in " 7:5", which
            // DataValida then checks.
            string dataO = this.dataPescata.SelectedDate.Value.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT")) + " " + this.tbOra.Text + ":" + this.tbMinuti.Text;
            
            // The date format check runs only if the gear checks passed, but the time-window
            // checks below run either way.
            if (controllo)
            {
                if (!Utility_di_validazione.DataValida(dataO))
                {
                    MessageBoxEx.Show("Ora o data non valida. Inserire l'ora nel formato 'hh:mm' e la data nel formato 'gg/mm/yyyy'.", titolo, MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                    return false;
                }
            }

            // isMaggiore1hDataOdierna returns an empty string when the time is acceptable and a
            // message otherwise; it is called again to show that message.
            if (!Utility_di_validazione.isMaggiore1hDataOdierna(dataO).Equals(""))
            {
                MessageBoxEx.Show(Utility_di_validazione.isMaggiore1hDataOdierna(dataO), 
                    "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                return false;
            }
            
            else if (!businessLayer.Utility.isDataMaggiore(App.GB.tonnoRosso, dataPescata.Text + " " + tbOra.Text + ":" + tbMinuti.Text, App.GB.tabellaPartenza, ""))
            {
                MessageBoxEx.Show("Inserire una data successiva alla partenza: " + businessLayer.Utility.selectDataMax(App.GB.tonnoRosso, App.GB.tabellaPartenza, "").ToString(), titolo, MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                return false;
            }
            else if (!businessLayer.Utility.isDataNelViaggio(App.GB.tonnoRosso, dataPescata.Text + " " + tbOra.Text + ":" + tbMinuti.Text))
            {
                MessageBoxEx.Show("Inserire una data successiva alla partenza: " + businessLayer.Utility.selectDataMax(App.GB.tonnoRosso, App.GB.tabellaPartenza, "").ToString() + " e antecedente al rientro: " + businessLayer.Utility.selectDataMax(App.GB.tonnoRosso, App.GB.tabellaRientro, "").ToString(), titolo, MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                return false;
            }

            return controllo;
        }


        /// <summary>
        /// Fills the form from the catch row and, when a catch row exists, from the position row
        /// and the gear rows. It sets the gear flags that drive the mandatory styles, validation
        /// and the confirm button. If the catch query returns no row, nothing is filled and the
        /// flags stay null.
        /// </summary>
        private void impostaPescata()
        {

            DataSet result = far.selectPescataToUpdate(App.GB.progressivoPescata);
            DataSet resultJci = jci.select(App.GB.progressivoPescata);

            if (result.Tables.Count != 0)
            {
                if (result.Tables[0].Rows.Count != 0)
                {
                    DateTime daTi = (DateTime)result.Tables[0].Rows[0]["DA_TI"];
                    // LR holds the last-catch mark; only "1" ticks the box.
                    string flag_ult_pescata = result.Tables[0].Rows[0]["LR"].ToString();



                    // LT and LG are fixed-width strings, split into degrees, minutes, seconds and
                    // hemisphere by caricaLatitudineLongitudine below.
                    string latitudine = resultJci.Tables[0].Rows[0]["LT"].ToString();
                    string longitudine = resultJci.Tables[0].Rows[0]["LG"].ToString();

                    this.areaGFCM = resultJci.Tables[0].Rows[0]["AREA_GFCM"].ToString();
                    this.areaGSA = resultJci.Tables[0].Rows[0]["AREA_GSA"].ToString();
                    this.zonaFao = resultJci.Tables[0].Rows[0]["ZONA_FAO"].ToString();

                    textBoxCodiceGFCM.Text = this.areaGFCM;
                    textBoxCodideGSA.Text = this.areaGSA;
                    textBoxZonaFao.Text = this.zonaFao;

                    // Copies the stored FAO zone and GSA to App.GB.
                    App.GB.zonaFAOSpeciePescata = zonaFao;
                    App.GB.areaGSASpeciePescata = areaGSA;

                    // Latitude is 2+2+2+1 characters and longitude 3+2+2+1. For example the
                    // latitude digits "453012" split into "45", "30", "12", and the seventh
                    // character gives the hemisphere. Setting Text in code does not raise
                    // PreviewTextInput, so the area boxes filled just above are not cleared by
                    // ResetCampi.
                    caricaLatitudineLongitudine(latitudine.Substring(0, 2), latitudine.Substring(2, 2), latitudine.Substring(4, 2), latitudine.Substring(6, 1),
                        longitudine.Substring(0, 3), longitudine.Substring(3, 2), longitudine.Substring(5, 2), longitudine.Substring(7, 1));

                    // The CVT combo is disabled and hidden while editing.
                    cbxCvt.IsEnabled = false;

                    dataPescata.SelectedDate = daTi;
                    // Hour and minute are written as two digits, so a stored 07:05 shows "07" and
                    // "05".
                    tbOra.Text = daTi.ToString("HH");
                    tbMinuti.Text = daTi.ToString("mm");

                    cbxCvt.Visibility = Visibility.Collapsed;
                    
                    if (flag_ult_pescata.Equals("1"))
                    {
                        cbxLastPescata.IsChecked = true;
                    }

                    DL_MV2JFGEA far2 = new DL_MV2JFGEA();
                    DataSet result2 = far2.infoAttrezzoPescata(App.GB.progressivoPescata);

                    if (result2.Tables.Count != 0)
                    {
                        if (result2.Tables[0].Rows.Count != 0)
                        {
                            // FO and DU fill the operations count and fishing time; DENOM is shown
                            // as the gear name.
                            this.numOperazioni.Text = result2.Tables[0].Rows[0]["FO"].ToString();
                            this.durata.Text = result2.Tables[0].Rows[0]["DU"].ToString();

                            this.descAttrezzo.Content = result2.Tables[0].Rows[0]["DENOM"].ToString();

                            GE = result2.Tables[0].Rows[0]["GE"].ToString();

                            App.GB.codiceAttrezzo = GE;

                            // Any GES_GER value other than "0" counts as true.
                            flagGesGer = result2.Tables[0].Rows[0]["GES_GER"].ToString().Equals("0") ? false : true;
                            
                            if (flagGesGer)
                            {
                                this.infoPanel.Visibility = Visibility.Hidden;
                            }

                            // Gear detail lookup by code gives the two mandatory flags. When no
                            // row comes back, a message is shown and the flags keep their previous
                            // values.
                            ds = att.selectAtt2All(GE);

                            if (ds.Tables.Count != 0)
                            {
                                if (ds.Tables[0].Rows.Count != 0)
                                {
                                    Flag_num_operazioni = ds.Tables[0].Rows[0]["FLAG_NUM_OPERAZIONI_JFO"].ToString();
                                    Flag_durata = ds.Tables[0].Rows[0]["FLAG_DURATA_DU"].ToString();
                                }
                                else
                                {
                                    MessageBoxEx.Show("Errore sulla ricerca dei dettagli dell'attrezzo", "Attrezzi",
                                                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                                }
                            }

                            // A mandatory field gets the TextBoxStyleMandatory resource and an
                            // asterisk in its label; an optional one has its style reset to the
                            // default.
                            if (Flag_num_operazioni == "S")
                            {
                                this.numOperazioni.Style = (Style)this.FindResource("TextBoxStyleMandatory");
                                this.labelNumOp.Content = "Num Operazioni * ";
                            }
                            else
                            {
                                this.numOperazioni.Style = (Style)null;
                                this.labelNumOp.Content = "Num Operazioni";
                            }


                            if (Flag_durata == "S")
                            {
                                this.durata.Style = (Style)this.FindResource("TextBoxStyleMandatory");
                                this.labelDurata.Content = "Tempo pesca (ore) * ";
                            }
                            else
                            {
                                this.durata.Style = (Style)null;
                                this.labelDurata.Content = "Tempo pesca (ore)";
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the split coordinate parts into the boxes; the hemisphere combos are selected by
        /// their text.
        /// </summary>
        private void caricaLatitudineLongitudine(string gLat, string mLat, string sLat, string pLat, string gLong, string mLong, string sLong, string pLong)
        {
            tbGradiLat.Text = gLat;
            tbMinutiLat.Text = mLat;
            tbSecondiLat.Text = sLat;
            cbLat.Text = pLat;

            tbGradiLong.Text = gLong;
            tbMinutiLong.Text = mLong;
            tbSecondiLong.Text = sLong;
            cbLong.Text = pLong;

        }

        /// <summary>
        /// Resolves the FAO zone, then GFCM, then GSA. An empty box is filled by a lookup from the
        /// coordinate string (degrees, minutes, seconds and hemisphere joined, the same layout as
        /// LT and LG), with null turned into "". A filled box is checked by the verifica helpers
        /// and then used as is. If a code is still empty after the lookup, the box is enabled for
        /// manual entry and the method returns false. GSA is handled only when inMediterraneo
        /// accepts the zone. Returns true only when every code that applies is set.
        /// </summary>
        private bool calculateAree()
        {
            try
            {
                // The wait cursor is reset to the arrow in the finally block on every exit path,
                // including the early returns.
                Mouse.OverrideCursor = Cursors.Wait;

                // Invalid coordinates stop everything before any lookup, since each lookup uses
                // the coordinate strings.
                string validaCoord = elneTo.dataLayer.businessLayer.Utility_di_validazione.checkCorrettezzaCoordinateNew(tbGradiLat, tbMinutiLat, tbSecondiLat, cbLat, tbGradiLong, tbMinutiLong, tbSecondiLong, cbLong);

                // Clearing first means a failed step leaves later codes empty, and outside the
                // Mediterranean areaGSA stays "" when it is passed to the updates.
                this.areaGSA = "";
                this.areaGFCM = "";
                this.zonaFao = "";

                if (!Utility_di_validazione.isEmpty(validaCoord))
                {
                    MessageBoxEx.Show(validaCoord, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    return false;
                }


                if (textBoxZonaFao.Text.Equals(""))
                {

                    zonaFao = new DL_PUNTI().getFAOFromCoordinates(tbGradiLat.Text + tbMinutiLat.Text + tbSecondiLat.Text + cbLat.Text, tbGradiLong.Text + tbMinutiLong.Text + tbSecondiLong.Text + cbLong.Text);

                    if (this.zonaFao == null) this.zonaFao = "";
                    textBoxZonaFao.Text = zonaFao;

                }
                else
                {
                    // A code typed by hand that fails verification is cleared and focused, and the
                    // method returns false without trying a lookup.
                    if (!verificaZonaFAO(textBoxZonaFao.Text))
                    {
                        Mouse.OverrideCursor = Cursors.Arrow;

                        MessageBoxEx.Show("Inserire una Zona FAO valida.", "Errore Zona FAO", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                        textBoxZonaFao.Text = "";
                        textBoxZonaFao.Focus();

                        return false;

                    }
                    zonaFao = textBoxZonaFao.Text;
                }

                // Only reached empty when the lookup found no FAO zone; the user must then type
                // one, which is verified on the next try.
                if (textBoxZonaFao.Text.Equals(""))
                {

                    Mouse.OverrideCursor = Cursors.Arrow;

                    MessageBoxEx.Show("Impossibile rilevare automaticamente la Zona FAO inserirla manualmente.", "Errore rilevazione Zona FAO", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                    textBoxZonaFao.Text = "";
                    textBoxZonaFao.Focus();
                    textBoxZonaFao.IsEnabled = true;

                    return false;

                }

                if (textBoxCodiceGFCM.Text.Equals(""))
                {
                    areaGFCM = new DL_PUNTI().getGFCMFromCoordinates(tbGradiLat.Text + tbMinutiLat.Text + tbSecondiLat.Text + cbLat.Text, tbGradiLong.Text + tbMinutiLong.Text + tbSecondiLong.Text + cbLong.Text);

                    if (this.areaGFCM == null) this.areaGFCM = "";
                    textBoxCodiceGFCM.Text = areaGFCM;


                }
                else
                {
                    if (!verificaGFCM(textBoxCodiceGFCM.Text))
                    {
                        Mouse.OverrideCursor = Cursors.Arrow;
                        MessageBoxEx.Show("Inserire un Rettangolo Statistico valido.", "Errore Rettangolo Statistico", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                        textBoxCodiceGFCM.Text = "";
                        textBoxCodiceGFCM.Focus();

                        return false;

                    }
                    this.areaGFCM = textBoxCodiceGFCM.Text;
                }

                if (textBoxCodiceGFCM.Text.Equals(""))
                {

                    Mouse.OverrideCursor = Cursors.Arrow;

                    MessageBoxEx.Show("Impossibile rilevare automaticamente il Rettangolo Statistico, inserirlo manualmente.", "Errore rilevazione Rettangolo Statistico", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                    textBoxCodiceGFCM.Text = "";
                    textBoxCodiceGFCM.Focus();
                    textBoxCodiceGFCM.IsEnabled = true;

                    return false;

                }

                // The GSA step depends on the resolved FAO zone, so it must come after the FAO
                // step.
                if (new DL_PUNTI().inMediterraneo(zonaFao))
                {


                    if (textBoxCodideGSA.Text.Equals(""))
                    {
                        areaGSA = new DL_PUNTI().getGSAFromCoordinates(tbGradiLat.Text + tbMinutiLat.Text + tbSecondiLat.Text + cbLat.Text, tbGradiLong.Text + tbMinutiLong.Text + tbSecondiLong.Text + cbLong.Text);


                        if (this.areaGSA == null)
                        {
                            this.areaGSA = "";
                        }

                        textBoxCodideGSA.Text = areaGSA;

                    }

                    else
                    {

                        if (!verificaGSA(textBoxCodideGSA.Text))
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;

                            MessageBoxEx.Show("Inserire una GSA valida.", "Errore zona GSA", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                            textBoxCodideGSA.Text = "";
                            textBoxCodideGSA.Focus();
                            return false;

                        }
                        this.areaGSA = textBoxCodideGSA.Text;
                    }

                    if (textBoxCodideGSA.Text.Equals(""))
                    {
                        textBoxCodideGSA.IsEnabled = true;
                        textBoxCodideGSA.Focus();

                        Mouse.OverrideCursor = Cursors.Arrow;

                        MessageBoxEx.Show("Impossibile rilevare automaticamente la Zona GSA, inserirla manualmente.", "Errore rilevazione zona GSA", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                        return false;


                    }

                }

            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }

            return true;


        }

        /// <summary>
        /// Each verifica helper creates a new DL_MV2J_GSA and returns its verdict on the typed
        /// code.
        /// </summary>
        private bool verificaGSA(string GSA)
        {
            DL_MV2J_GSA far = new DL_MV2J_GSA();
            return far.VerificaGSA(GSA);
        }

        private bool verificaGFCM(string GFCM)
        {
            DL_MV2J_GSA far = new DL_MV2J_GSA();
            return far.VerificaGFCM(GFCM);
        }

        private bool verificaZonaFAO(string zonaFAO)
        {
            DL_MV2J_GSA far = new DL_MV2J_GSA();
            return far.VerificaZonaFAO(zonaFAO);
        }


        /// <summary>
        /// Button handler for manual area lookup; the result is ignored because calculateAree shows
        /// its own messages.
        /// </summary>
        private void calcolaAree_Click(object sender, EventArgs e)
        {
            calculateAree();

        }

        /// <summary>
        /// Answering No keeps the user on the form with edits intact. Otherwise it clears
        /// App.GB.codicePescata and returns to the operations page in correction mode, or to the
        /// catch list.
        /// </summary>
        private void Indietro()
        {
            MessageBoxResult result = MessageBoxEx.Show("Tutte le eventuali modifiche apportate saranno perse, continuare?",
                "Annulla modifiche", MessageBoxButton.YesNo, MessageBoxImage.Question, TextAlignment.Center, "", "", "");

            if (result == MessageBoxResult.No)
            {
                return;
            }

            App.GB.codicePescata = "";

            if (App.GB.correzione)
                ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
            else
            ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATETONNOROSSO, "GDB", "vs=", App.GB.pagina);
            
        }




        /// <summary>
        /// Runs validation, then area resolution, and writes only if both pass. Empty gear fields
        /// are saved as "0". The catch row is updated before the position row, with the same area
        /// codes and position flag. It then refreshes App.GB.contCVT and contCVO and moves on. When
        /// pescaTonnoRossoConPalangaro is true, it goes to the GES_GER catch list or the CVT edit
        /// page. Otherwise it reads the CVT row by App.GB.ir and the key and goes to the CVT or CVO
        /// page.
        /// </summary>
        private void Conferma()
        {

            if (verificaDatiInseriti())
            {
                if (!controlliAree())
                    return;

                string latitudine = tbGradiLat.Text + tbMinutiLat.Text + tbSecondiLat.Text + cbLat.Text;
                string longitudine = tbGradiLong.Text + tbMinutiLong.Text + tbSecondiLong.Text + cbLong.Text;

                string data = this.dataPescata.SelectedDate.Value.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT")) + " " + this.tbOra.Text + ":" + this.tbMinuti.Text;
                // Parsing with it-IT reads the day first, matching the dd/MM/yyyy string built
                // just above.
                DateTime dataO = Convert.ToDateTime(data, new System.Globalization.CultureInfo("it-IT"));
                
                // The "0" is written back into the boxes, so the form shows it after saving.
                if (Utility_di_validazione.isEmpty(numOperazioni.Text))
                numOperazioni.Text = "0";
                if (Utility_di_validazione.isEmpty(durata.Text))
                durata.Text = "0";

                // Compared as joined strings, so any change to a single part, such as one minute
                // of latitude, sets the flag.
                if (!latitudine.Equals(App.GB.latitudineGradiMinSec) || !longitudine.Equals(App.GB.longitudineGradiMinSec))
                {
                    flagPosizione = "1";
                }

                far.updatePescata(dataO,cbxLastPescata.IsChecked.Value ,false,GE,durata.Text,numOperazioni.Text, flagGesGer, App.GB.cf, flagPosizione, areaGSA, areaGFCM, zonaFao);

                jci.update(App.GB.progressivoPescata, latitudine, longitudine, flagPosizione, areaGSA, areaGFCM, zonaFao);

                MessageBoxEx.Show("La Pescata è stata aggiornata.", "Nuova pescata", MessageBoxButton.OK, MessageBoxImage.Asterisk, TextAlignment.Center, "", "", "");

                // Counts are taken after both updates so they reflect the saved catch.
                App.GB.contCVT = new DL_MV2JFCVT_SPE().getContCvt(App.GB.progressivoPescata);
                App.GB.contCVO = new DL_MV2JFCVO_SPE().getContCvo(App.GB.progressivoPescata);

                if (new DL_MV2JDGEA().pescaTonnoRossoConPalangaro(App.GB.progressivoPescata))
                {

                    if (far.isPescataConAttrezzoGesGer(App.GB.progressivoPescata))
                    {
                        ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATEGESGERTONNOROSSO, "GDB", "vs=", App.GB.pagina);
                    }
                    else
                    {
                        ViewState.getInstance().getViewState_STATIC(path.MODIFICATONNOROSSOCVT, "GDB", "vs=", App.GB.pagina);
                    }
                }
                else
                {
                    DL_MV2JFCVT aux_cvt = new DL_MV2JFCVT();
                    DataSet ds = aux_cvt.selectByProgr(App.GB.ir, App.GB.progressivoPescata);
                    // When no CVT row is found, no navigation happens and the form stays open.
                    if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                    {
                        string ir_cvt = ds.Tables[0].Rows[0]["IR_CVT"].ToString();
                        
                        // Case is ignored: an IR_CVT equal to App.GB.ir leads to the CVT page, and
                        // any other value leads to the CVO page.
                        if (string.Equals(ir_cvt, App.GB.ir, StringComparison.OrdinalIgnoreCase))
                        {
                            ViewState.getInstance().getViewState_STATIC(path.MODIFICATONNOROSSOCVT, "GDB", "vs=", App.GB.pagina);
                        }
                        else
                        {
                            ViewState.getInstance().getViewState_STATIC(path.MODIFICATONNOROSSOCVO, "GDB", "vs=", App.GB.pagina);
                        }
                    }

                }
                
            }
        }

        /// <summary>
        /// Returns the result of calculateAree; Conferma stops when it is false.
        /// </summary>
        private bool controlliAree()
        {
            if (!calculateAree()) return false;
            return true;
        }


        //Validazione dati inseriti dall'utente.

        private void tbOra_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Runs before the key is checked, so even a rejected key clears the area boxes, and
            // the next lookup starts from the coordinates.
            ResetCampi();

            bool isNotNumeric = false;
            // Any non-digit rejects the key. For digits, the typed text is added to the end of the
            // current text and the result must fall in 0–23: "2" then "3" gives 23 and is
            // accepted, while "2" then "5" gives 25 and is rejected.
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (!isNotNumeric)
            {
                if (Convert.ToInt32(tbOra.Text + e.Text) > -1 && Convert.ToInt32(tbOra.Text + e.Text) < 24)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        private void tbMinuti_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();

            bool isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (!isNotNumeric)
            {
                // Accepts minutes 0–59: "5" then "9" gives 59 and is kept, while "6" then "0"
                // gives 60 and is rejected.
                if (Convert.ToInt32(tbMinuti.Text + e.Text) > -1 && Convert.ToInt32(tbMinuti.Text + e.Text) < 60)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        private void tbGradiLat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();

            bool isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (!isNotNumeric)
            {
                // Latitude degrees are limited to 0–90; "9" then "1" gives 91 and is rejected.
                if (Convert.ToInt32(tbGradiLat.Text + e.Text) > -1 && Convert.ToInt32(tbGradiLat.Text + e.Text) < 91)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        private void tbMinutiLat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();

            bool isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (!isNotNumeric)
            {
                if (Convert.ToInt32(tbMinutiLat.Text + e.Text) > -1 && Convert.ToInt32(tbMinutiLat.Text + e.Text) < 60)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        private void tbSecondiLat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();

            bool isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (!isNotNumeric)
            {
                // The bound is < 61, so seconds up to 60 are accepted here; the final range is
                // left to checkCorrettezzaCoordinateNew.
                if (Convert.ToInt32(tbSecondiLat.Text + e.Text) > -1 && Convert.ToInt32(tbSecondiLat.Text + e.Text) < 61)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        private void tbGradiLong_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();

            bool isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (!isNotNumeric)
            {
                // Longitude degrees are limited to 0–180; "18" then "1" gives 181 and is rejected.
                if (Convert.ToInt32(tbGradiLong.Text + e.Text) > -1 && Convert.ToInt32(tbGradiLong.Text + e.Text) < 181)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        private void tbMinutiLong_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();

            bool isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (!isNotNumeric)
            {
                if (Convert.ToInt32(tbMinutiLong.Text + e.Text) > -1 && Convert.ToInt32(tbMinutiLong.Text + e.Text) < 60)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        private void tbSecondiLong_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();

            bool isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (!isNotNumeric)
            {
                // Same 0–60 limit as the latitude seconds.
                if (Convert.ToInt32(tbSecondiLong.Text + e.Text) > -1 && Convert.ToInt32(tbSecondiLong.Text + e.Text) < 61)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Only blocks non-digit keys. There is no range limit and no area reset; length and value
        /// are checked by verificaDatiInseriti.
        /// </summary>
        private void durata_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);

        }


        private void numOperazioni_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }


        /// <summary>
        /// Disables the host page's confirm button, then re-enables it only if no early return
        /// fires. Every time and coordinate box and the date must be non-empty. The gear fields
        /// count only while infoPanel is visible and their flag is "S".
        /// </summary>
        private void AbilitaConferma()
        {
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;

            if (this.tbGradiLat.Text.Length == 0)
                return;

            if (this.tbGradiLong.Text.Length == 0)
                return;

            if (this.tbMinuti.Text.Length == 0)
                return;

            if (this.tbMinutiLat.Text.Length == 0)
                return;

            if (this.tbMinutiLong.Text.Length == 0)
                return;

            if (this.tbOra.Text.Length == 0)
                return;

            if (this.tbSecondiLat.Text.Length == 0)
                return;

            if (this.tbSecondiLong.Text.Length == 0)
                return;
            
            if (this.infoPanel.Visibility == Visibility.Visible)
            {
                if (Flag_num_operazioni == "S" && this.numOperazioni.Text.Length == 0)
                    return;

                if (Flag_durata == "S" && this.durata.Text.Length == 0)
                    return;

            }

            // The date is checked through the picker's text, so a cleared picker also disables
            // confirm.
            if (this.dataPescata.Text.Length == 0)
                return;
            
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
        }


        /// <summary>
        /// Shared change handler that keeps the confirm button in step with the boxes.
        /// </summary>
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        /// <summary>
        /// A date picked from the calendar updates the button state as well.
        /// </summary>
        private void dataPescata_CalendarClosed(object sender, RoutedEventArgs e)
        {
            AbilitaConferma();
        }

        /// <summary>
        /// Emptied area boxes make calculateAree look the codes up again from the coordinates,
        /// instead of verifying the old ones.
        /// </summary>
        private void ResetCampi()
        {
            textBoxCodiceGFCM.Text = "";
            textBoxCodideGSA.Text = "";
            textBoxZonaFao.Text = "";
        }


    }
}
