/*
 * Collects the data for a new fishing-operation entry (date and time, degrees/minutes/seconds
 * position, gear and optional operation count and duration) and, when the main page sends
 * "Continua", saves it and opens the next page. The main page's messages drive the flow: Conferma
 * runs verificaDatiInseriti, then calculateAree to resolve the FAO zone and, inside the
 * Mediterranean, the GSA and GFCM codes, then inserts the record through the far data-layer
 * object. Shared state lives in App.GB: prefilled GPS time and position come from it, and the new
 * progressive, gear code and zones are written back for the following pages. Gear selection
 * decides which optional fields appear and which are mandatory, and the zone text boxes offer
 * prefix suggestions read from the local SQL CE database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using elneTo.Views;
using System.Windows.Input;
using System.Data.SqlServerCe;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlNuovaPescata.xaml
    /// </summary>
    public partial class UserControlNuovaPescata : UserControl
    {
        /// <summary>
        /// Data-layer object shared by Conferma: it inserts the record and then answers whether the
        /// new record uses GesGer gear or a partner vessel.
        /// </summary>
        private DL_MV2J_FAR far;
    
        /// <summary>
        /// Zone codes filled by calculateAree, which first resets all three to "" so a failed run
        /// never leaves codes from an earlier run; Conferma passes them to the insert and copies
        /// zonaFao and areaGSA into App.GB.
        /// </summary>
        public string areaGSA;
        public string areaGFCM;
        public string zonaFao;

        /// <summary>
        /// "S" makes the field mandatory; both flags are read from the gear details row in
        /// cbListaAttrezzi_SelectionChanged and checked in AbilitaConferma and
        /// verificaDatiInseriti, and they keep their previous values when the details lookup
        /// returns no row.
        /// </summary>
        public string Flag_num_operazioni;
        public string Flag_durata;
        /// <summary>
        /// Last gear details result loaded by cbListaAttrezzi_SelectionChanged.
        /// </summary>
        private DataSet ds;
        /// <summary>
        /// Position flag passed to the insert: stays "0" while the typed coordinates match App.GB's
        /// position strings and is set to "1" in Conferma when they differ.
        /// </summary>
        private String flagPosizione = "0";
        /// <summary>
        /// Gear details lookup used on every gear selection change.
        /// </summary>
        private DL_MV2JATT2 att=new DL_MV2JATT2();
        /// <summary>
        /// Saves the current view state as the back state, subscribes to the main page's toolbar
        /// messages and sets up the header with the Indietro, Continua and GPS buttons before the
        /// data-layer objects are created.
        /// </summary>
        public UserControlNuovaPescata()
        {
            InitializeComponent();

            App.GB.BackViewState = App.GB.ViewState;
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            Webpart.SetupPagina(Indietro: true, Armatore: false, Info: false, Continua: true, Aux: false, GPS: true, Bottom: "", Titolo: "Dichiarazione di Operazione di Pesca", TestoContinua: "", TestoAux: "");

            far = new DL_MV2J_FAR();
            DL_MV2J_DEP dep = new DL_MV2J_DEP();
            dep.isPartito(App.GB.tonnoRosso);
        }

        /// <summary>
        /// Dispatches toolbar messages: "Continua" saves, "Indietro" leaves without saving, "Aux"
        /// is ignored and "Unload" unsubscribes from the parent page's controller when one is set,
        /// so this control stops receiving messages.
        /// </summary>
        public void MessageHandler(String message)
        {
            if (message == "Continua")
            {
                Conferma();
            }
            else if (message == "Indietro")
            {
                Indietro();
            }
            else if (message == "Aux")
            {
                return;
            }
            else if (message == "Unload")
            {
                if (App.GB.paginaPadre != null)
                    ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        /// <summary>
        /// Time, date and coordinate inputs are editable only when the whitelist flag is "S" or
        /// past-trip entry is enabled; otherwise they stay locked to the values prefilled in
        /// UserControl_Loaded.
        /// </summary>
        private void AbilitaControlliWhiteList() 
        {
            if (App.GB.abilitazioneInWhiteList == "S" || App.GB.pregressoViaggioAbilitato) 
            {
                tbOra.IsEnabled = true;
                tbMinuti.IsEnabled = true;
                tbGradiLat.IsEnabled = true;
                tbGradiLong.IsEnabled = true;
                tbMinutiLat.IsEnabled = true;
                tbMinutiLong.IsEnabled = true;
                tbSecondiLat.IsEnabled = true;
                tbSecondiLong.IsEnabled = true;
                cbLat.IsEnabled = true;
                cbLong.IsEnabled = true;
                dataPescata.IsEnabled = true;
            }
            else
            {
                tbOra.IsEnabled = false;
                tbMinuti.IsEnabled = false;
                tbGradiLat.IsEnabled = false;
                tbGradiLong.IsEnabled = false;
                tbMinutiLat.IsEnabled = false;
                tbMinutiLong.IsEnabled = false;
                tbSecondiLat.IsEnabled = false;
                tbSecondiLong.IsEnabled = false;
                cbLat.IsEnabled = false;
                cbLong.IsEnabled = false;
                dataPescata.IsEnabled = false;
            }
        }

        /// <summary>
        /// Shows the GMT offset, applies the edit permissions, prefills the fields and then sets
        /// the Continua button state once for the initial values.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            lblGMT.Content = App.GB.GMT_DEP;
            AbilitaControlliWhiteList();
            // In past-trip mode the time and date are left empty for manual entry; otherwise they
            // come from the GPS globals.
            if (!App.GB.pregressoViaggioAbilitato) 
            {
                tbOra.Text = App.GB.gpsLocalTimeOra;
                tbMinuti.Text = App.GB.gpsLocalTimeMinuti;
                dataPescata.SelectedDate = App.GB.gpsLocalData;
            }
        
            // All eight position parts plus both combined strings must be non-empty to prefill the
            // position; if any is "", only the hemisphere defaults N and E are set and the numeric
            // boxes stay empty.
            if (!App.GB.latitudineGradiMinSec.Equals("") && !App.GB.longitudineGradiMinSec.Equals("") &&
                !App.GB.gradiLat.Equals("") && !App.GB.minutiLat.Equals("") && !App.GB.secondiLat.Equals("") &&
                !App.GB.gradiLong.Equals("") && !App.GB.minutiLong.Equals("") && !App.GB.secondiLong.Equals(""))
                caricaLatitudineLongitudine(App.GB.gradiLat, App.GB.minutiLat, App.GB.secondiLat, App.GB.orientLat, App.GB.gradiLong, App.GB.minutiLong, App.GB.secondiLong, App.GB.orientLong);
            else
            {
                cbLat.Text = "N";
                cbLong.Text = "E";
            }
            // The partner box is never user-editable; cbListaAttrezzi_SelectionChanged only sets
            // whether it is checked.
            cbxPartner.IsEnabled = false; //default false
            
            AbilitaConferma();
        }

 

        /// <summary>
        /// Checks in a fixed order: coordinates, date/time format, after departure, before return,
        /// past-trip or 24-hour window, then gear fields. The first checks show one message and
        /// return false at once; the gear checks only set result to false, so several messages can
        /// appear in a row before false is returned.
        /// </summary>
        private async System.Threading.Tasks.Task<Boolean> verificaDatiInseriti()
        {
            Boolean result = true;
            DataRowView data = (DataRowView)cbListaAttrezzi.SelectedItem;

            // Builds "dd/MM/yyyy H:mm" text for the date comparisons; the hour and minutes are
            // used exactly as typed, so hour "7" and minutes "05" give a trailing " 7:05".
            string datetimeValue = dataPescata.SelectedDate.Value.ToString("dd/MM/yyyy", new CultureInfo("it-IT")) + " " + tbOra.Text + ":" + tbMinuti.Text;
            String msg = Utility_di_validazione.checkCorrettezzaDataOra(dataPescata.Text, tbOra.Text + ":" + tbMinuti.Text);
            string controlloCoordinate = Utility_di_validazione.checkCorrettezzaCoordinateNew(tbGradiLat, tbMinutiLat, tbSecondiLat, cbLat, tbGradiLong, tbMinutiLong, tbSecondiLong, cbLong);
            if (!Utility_di_validazione.isEmpty(controlloCoordinate))
            {
                MessageBoxEx.Show(controlloCoordinate, "Verifica dati di Pescata", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;

            }
            if(!Utility_di_validazione.isEmpty(msg))
            {
                MessageBoxEx.Show(msg, "Verifica dati di Pescata", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }

            String id_viaggio = Utility.getIdTrip();
            // The same helper serves both bounds: for the departure table a true result rejects
            // the date, and for the return table a false result rejects it, so the entry must lie
            // after the departure and before the return.
            if (Utility.isDataMinore("", datetimeValue, App.GB.tabellaPartenza,id_viaggio))
            {
                MessageBoxEx.Show("Inserire una data successiva alla Partenza già compilata: " + Utility.selectDataMax("", App.GB.tabellaPartenza, id_viaggio).ToString(), "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }

            if (!Utility.isDataMinore("", datetimeValue, App.GB.tabellaRientro, id_viaggio))
            {
                MessageBoxEx.Show("Inserire una data precedente al Rientro già compilato: " + Utility.selectDataMax("", App.GB.tabellaRientro, id_viaggio).ToString(), "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }

            // Past-trip entries are validated by isDataInPregresso, which shows its own outcome;
            // otherwise a time more than 24 hours from the system clock only asks for
            // confirmation, and the question is skipped entirely while App.GB.correzione is true.
            if (App.GB.pregressoViaggioAbilitato)
            {
                if (await Utility.isDataInPregresso(datetimeValue, "RTP", true) == false) return false;
             
            }
            else
            {
                if (Utility_di_validazione.isMaggioreMinore24hDataOraOdierna(datetimeValue).Equals("") == false && App.GB.correzione == false)
                {
                    if (MessageBoxEx.Show("La data impostata ha un valore che differisce di più di 24 ore da quella di sistema, continuare?", "Verifica dati di Partenza", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, TextAlignment.Center) == MessageBoxResult.No)
                        return false;
                }
            }

            // A missing gear is reported but does not return early, so the remaining checks are
            // skipped only because they need the selected row.
            if (data == null)
            {
                MessageBoxEx.Show("Selezionare uno attrezzo con cui pescare.", "Verifica dati di Pescata", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                result = false;
            }
                        
            else
            {
                string codAtt = data["GE"].ToString();

                // These three gear codes require a partner; cbListaAttrezzi_SelectionChanged
                // checks the box for exactly these codes, so this normally passes.
                if (codAtt.Equals("SPR") || codAtt.Equals("PTB") || codAtt.Equals("PTM"))
                {
                    if (cbxPartner.IsChecked == false)
                    {
                        MessageBoxEx.Show("Attenzione: il campo Partner è obbligatorio per l'attrezzo selezionato.", "Verifica dati di Pescata", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                        result = false;
                    }
                }

                // The operation count and duration exist only when the gear's GES_GER value is
                // "0", which is what makes infoPanel visible; for other gear both fields are
                // ignored here.
                if (infoPanel.Visibility == Visibility.Visible)
                {
                    // Mandatory count: must be numeric, within the four-character limit, accepted
                    // by ValoreInteroPositivo and at least 1, and only the first failing rule is
                    // reported.
                    if (Flag_num_operazioni == "S")
                    {
                        if (!Utility_di_validazione.isEmpty(numOperazioni.Text))
                        {
                            if (!Utility_di_validazione.ValoreNumerico(numOperazioni.Text))
                            {
                                MessageBoxEx.Show("Attenzione: il campo Numero Operazioni è un campo numerico.", "Verifica dati di Pescata", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                                result = false;
                            }
                            else
                            {
                                if (!Utility_di_validazione.LunghezzaTestoMax(numOperazioni.Text, 4))
                                {
                                    MessageBoxEx.Show("Attenzione: il campo Numero Operazioni può avere al massimo quattro cifre.", "Verifica dati di Pescata", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                                    result = false;
                                }
                                else if (!Utility_di_validazione.ValoreInteroPositivo(numOperazioni.Text))
                                {
                                    MessageBoxEx.Show("Attenzione: il campo Numero Operazioni deve essere un numero intero positivo.", "Verifica dati di Pescata", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                                    result = false;
                                }
                                else if (int.Parse(numOperazioni.Text) < 1)
                                {
                                    MessageBoxEx.Show("Attenzione: il campo Numero Operazioni deve essere maggiore di 0.", "Verifica dati di Pescata", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                                    result = false;
                                }
                            }
                        }
                        else
                        {
                            MessageBoxEx.Show("Per l'attrezzo di pescata scelto il campo Numero Operazioni è un campo obbligatorio.", "Verifica dati di Pescata", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                            result = false;
                        }
                    }
                    else
                    {
                        // Optional count: blank is accepted (Conferma later stores "0"), but a
                        // typed value must parse as an int and be at least 1, so a typed "0" is
                        // rejected.
                        if (!Utility_di_validazione.isEmpty(numOperazioni.Text))
                        {
                            int numOp;
                            if (!int.TryParse(numOperazioni.Text, out numOp) || numOp < 1)
                            {
                                MessageBoxEx.Show("Attenzione: il campo Numero Operazioni deve essere maggiore di 0.", "Verifica dati di Pescata", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                                result = false;
                            }
                        }
                    }
                    
                    // Duration follows the same rules as the operation count, driven by
                    // Flag_durata instead.
                    if (Flag_durata == "S")
                    {
                        if (!Utility_di_validazione.isEmpty(durata.Text))
                        {
                            if (!Utility_di_validazione.ValoreNumerico(durata.Text))
                            {
                                MessageBoxEx.Show("Attenzione: il campo Tempo Pesca è un campo numerico.", "Verifica dati di Pescata", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                                result = false;
                            }
                            else
                            {
                                if (!Utility_di_validazione.LunghezzaTestoMax(durata.Text, 4))
                                {
                                    MessageBoxEx.Show("Attenzione: il campo Tempo Pesca può avere al massimo quattro cifre.", "Verifica dati di Pescata", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                                    result = false;
                                }
                                else if (!Utility_di_validazione.ValoreInteroPositivo(durata.Text))
                                {
                                    MessageBoxEx.Show("Attenzione: il campo Tempo Pesca deve essere un numero intero positivo.", "Verifica dati di Pescata", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                                    result = false;
                                }
                                else if (int.Parse(durata.Text) < 1)
                                {
                                    MessageBoxEx.Show("Attenzione: il campo Tempo Pesca deve essere maggiore di 0.", "Verifica dati di Pescata", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                                    result = false;
                                }
                            }
                        }
                        else
                        {
                            if (Flag_durata == "S")
                            {
                                MessageBoxEx.Show("Per l'attrezzo di pescata scelto il campo Tempo Pesca è un campo obbligatorio.", "Verifica dati di Pescata", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                                result = false;
                            }
                        }
                    }
                    else
                    {
                        // Optional duration: blank passes, and typed "0" or an unparsable value
                        // fails.
                        if (!Utility_di_validazione.isEmpty(durata.Text))
                        {
                            int dur;
                            if (!int.TryParse(durata.Text, out dur) || dur < 1)
                            {
                                MessageBoxEx.Show("Attenzione: il campo Tempo Pesca deve essere maggiore di 0.", "Verifica dati di Pescata", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                                result = false;
                            }
                        }
                    }
                }
             }
       
            
                   return result;
        }

        /// <summary>
        /// Binds the gear list from the first returned table, showing DESCRIZIONE and using
        /// PROGR_GEA as value; with several gears nothing is preselected so the user must choose,
        /// and a single gear is selected automatically.
        /// </summary>
        private void listaAttrezzi_Loaded(object sender, RoutedEventArgs e)
        {

            var listaAtt = Utility.listaAttrezziPartenzaPescata();

            if (listaAtt.Tables.Count != 0)
            {
                cbListaAttrezzi.ItemsSource = listaAtt.Tables[0].DefaultView;
                cbListaAttrezzi.DisplayMemberPath = listaAtt.Tables[0].Columns["DESCRIZIONE"].ToString();
                cbListaAttrezzi.SelectedValuePath = listaAtt.Tables[0].Columns["PROGR_GEA"].ToString();
                if (cbListaAttrezzi.Items.Count > 1)
                    cbListaAttrezzi.SelectedIndex = -1;
                else if (cbListaAttrezzi.Items.Count == 1)
                    cbListaAttrezzi.SelectedIndex = 0;

                // Attached after the index is set, so the automatic selection of a single gear
                // does not run the handler and infoPanel, partner box and flags keep their initial
                // state until the selection changes.
                cbListaAttrezzi.SelectionChanged += cbListaAttrezzi_SelectionChanged;
            }
        }

        /// <summary>
        /// Lets the user resolve the zones before saving; the success result is not used here.
        /// </summary>
        private void calcolaAree_Click(object sender, EventArgs e)
        {
            calculateAree();
        }

        /// <summary>
        /// Returns to the list of entries without saving anything.
        /// </summary>
        private void Indietro()
        {
            ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATE, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Saves only after verificaDatiInseriti and calculateAree both succeed; it runs as async
        /// void from the message handler, so nothing waits for it.
        /// </summary>
        private async void Conferma()
        {
            if (await verificaDatiInseriti())
            {
                if (!controlliAree()) return;
                // With GPS on, the effort zone is refreshed under a wait cursor before the record
                // is built.
                if (App.GB.gpsON)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    var GSA = new DL_MV2J_GSA();
                    GSA.AggiornaZonaDiSforzo(false, false);
                    Mouse.OverrideCursor = Cursors.Arrow;
                }

                // Concatenates degrees, minutes, seconds and hemisphere, for example "43", "12",
                // "30", "N" into "431230N", the same form calculateAree passes to the zone
                // lookups.
                string latitudineGradiMinSec = tbGradiLat.Text + tbMinutiLat.Text + tbSecondiLat.Text + cbLat.Text;
                string longitudineGradiMinSec = tbGradiLong.Text + tbMinutiLong.Text + tbSecondiLong.Text + cbLong.Text;

                // Any difference from App.GB's position strings in either coordinate marks the
                // position with flag "1".
                if (!latitudineGradiMinSec.Equals(App.GB.latitudineGradiMinSec) || !longitudineGradiMinSec.Equals(App.GB.longitudineGradiMinSec))
                {
                    flagPosizione = "1";
                }

                string da_ti = dataPescata.SelectedDate.Value.ToString("dd/MM/yyyy", new CultureInfo("it-IT")) + " " + tbOra.Text + ":" + tbMinuti.Text;

                // Parsed with the it-IT culture so the dd/MM order built above is read correctly.
                DateTime daTi = System.Convert.ToDateTime(da_ti, new CultureInfo("it-IT"));

                // Not null here because verificaDatiInseriti rejects a missing gear.
                DataRowView data = (DataRowView)cbListaAttrezzi.SelectedItem;

                // These globals carry the gear and zones to the following pages.
                App.GB.codiceAttrezzo= data["GE"].ToString();
                App.GB.attrezzoConTrapline = data["TRAP_LINE"].ToString();
                var progr_gea = data["PROGR_GEA"].ToString();
                App.GB.zonaFAOSpeciePescata = zonaFao;
                App.GB.areaGSASpeciePescata = areaGSA;
                App.GB.nomeAttrezzoPescata = data["DENOM"].ToString();

                // Blank optional fields are stored as "0"; the text boxes themselves are changed,
                // so the user sees the zero.
                if (Utility_di_validazione.isEmpty(numOperazioni.Text))
                    numOperazioni.Text = "0";

                if (Utility_di_validazione.isEmpty(durata.Text))
                    durata.Text = "0";

                    // The insert returns the new entry's progressive, which the following queries
                    // and the partner copy rely on.
                    App.GB.progressivoPescata = far.insertNuovaPescataNoTr(App.GB.ir, daTi, "", cbxLastPescata.IsChecked.Value, "", App.GB.cf, false, cbxPartner.IsChecked.Value, progr_gea, durata.Text, numOperazioni.Text, latitudineGradiMinSec, longitudineGradiMinSec, flagPosizione, areaGSA, areaGFCM, zonaFao, false, "NO");

                bool attrezzoGesGer = far.isPescataConAttrezzoGesGer(App.GB.progressivoPescata);
                bool navePartner = far.isPescataConNavePartner(App.GB.progressivoPescata);

                App.GB.isNavePartner = navePartner;
                App.GB.isAttrezzoGesGer = attrezzoGesGer;
                
                // Neither GesGer gear nor partner: go to the species list; GesGer gear takes
                // precedence over a partner and opens its own list.
                if (!navePartner && !attrezzoGesGer)
                    ViewState.getInstance().getViewState_STATIC(path.LISTASPECIEPESCA, "GDB", "vs=", App.GB.pagina);
                else
                {
                    if (attrezzoGesGer)
                        ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATEGESGER, "GDB", "vs=", App.GB.pagina);
                    else
                    {
                        // A partner record is copied from the most recent one before the partner
                        // list opens, so that list starts prefilled.
                        caricaUltimoPartner();
                        ViewState.getInstance().getViewState_STATIC(path.LISTAPARTNER, "GDB", "vs=", App.GB.pagina);
                    }
                }
                
            }
        }

        /// <summary>
        /// Thin wrapper that passes on calculateAree's result.
        /// </summary>
        private bool controlliAree() {
            if (!calculateAree())
                return false;
            else
                return true;
        }

        /// <summary>
        /// Fills the position boxes from the supplied parts, except in past-trip mode where they
        /// stay empty for manual entry.
        /// </summary>
        private void caricaLatitudineLongitudine(String gLat, String mLat, String sLat, String pLat, String gLong, String mLong, String sLong, String pLong)
        {
            if (App.GB.pregressoViaggioAbilitato) return;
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
        /// Reads the highest MV2JFPFP progressive; if it is "0" nothing is copied, otherwise the
        /// latest partner vessel's identifiers and contact fields are inserted again, linked to
        /// App.GB.progressivoPescata.
        /// </summary>
        private void caricaUltimoPartner()
        {
            string progrPesca = Utility.maxProgr("", "MV2JFPFP", "").ToString();
            if (!progrPesca.Equals("0"))
            {

                DL_MV2JFPFP db = new DL_MV2JFPFP();
                
                DataSet dsNavePartner = db.selectUltimaNavePartner(progrPesca);
                if (dsNavePartner.Tables.Count != 0)
                {
                    string ir_partner = dsNavePartner.Tables[0].Rows[0]["IR_PARTNER"].ToString();
                    string RC = dsNavePartner.Tables[0].Rows[0]["RC"].ToString();
                    string XR = dsNavePartner.Tables[0].Rows[0]["XR"].ToString();
                    string FS = dsNavePartner.Tables[0].Rows[0]["FS"].ToString();
                    string MA = dsNavePartner.Tables[0].Rows[0]["MA"].ToString();
                    string NA = dsNavePartner.Tables[0].Rows[0]["NA"].ToString();

                    string nome = dsNavePartner.Tables[0].Rows[0]["NOME_COM"].ToString();
                    string cognome = dsNavePartner.Tables[0].Rows[0]["COGNOME_COM"].ToString();
                    string indirizzo = dsNavePartner.Tables[0].Rows[0]["INDIRIZZO_COM"].ToString();
                    string comune = dsNavePartner.Tables[0].Rows[0]["COMUNE_COM"].ToString();
                    string cap = dsNavePartner.Tables[0].Rows[0]["CAP_COM"].ToString();
                    string stato = dsNavePartner.Tables[0].Rows[0]["STATO_COM"].ToString();
                    string nrCom = dsNavePartner.Tables[0].Rows[0]["NUMERO_COM"].ToString();

                    db = new DL_MV2JFPFP();
                    db.insertNavePartner(App.GB.ir, ir_partner, App.GB.progressivoPescata, RC, XR, FS, NA, MA, nome, cognome, indirizzo, cap, comune, stato, nrCom);
                }
            }
        }

        /// <summary>
        /// Resolves the FAO zone and, only inside the Mediterranean, the GSA and GFCM codes: an
        /// empty box is filled from the coordinates, a typed code is validated against the
        /// database. Returns false with a message on the first failure; outside the Mediterranean
        /// GSA and GFCM stay "". The finally block restores the cursor on every exit.
        /// </summary>
        private bool calculateAree()
        {
            try
            {

            Mouse.OverrideCursor = Cursors.Wait;

            // The same coordinate check as verificaDatiInseriti, repeated because this method also
            // runs from the button without the full validation.
            var controlloCoordinate = Utility_di_validazione.checkCorrettezzaCoordinateNew(tbGradiLat, tbMinutiLat, tbSecondiLat, cbLat, tbGradiLong, tbMinutiLong, tbSecondiLong, cbLong);
            
            areaGSA = "";
            areaGFCM = "";
            zonaFao = "";

            if (!Utility_di_validazione.isEmpty(controlloCoordinate))
            {
                MessageBoxEx.Show(controlloCoordinate, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;               
            }
            
            // An empty box triggers an automatic lookup from the coordinates, with a null result
            // turned into ""; the list is collapsed and the box shown so the plain text box is
            // what the user sees.
            if (textBoxZonaFao.Text.Equals(""))
            {
                zonaFao = new DL_PUNTI().getFAOFromCoordinates(tbGradiLat.Text + tbMinutiLat.Text + tbSecondiLat.Text + cbLat.Text, tbGradiLong.Text + tbMinutiLong.Text + tbSecondiLong.Text + cbLong.Text);
                if (zonaFao is null)
                    zonaFao = "";
                textBoxZonaFao.Text = zonaFao;
                textBoxZonaFao.Visibility = Visibility.Visible;
                listBoxSuggestionsFAO.Visibility = Visibility.Collapsed;
            }
            else
            {
                // A typed FAO code must exist; an invalid one is cleared and focused for re-entry.
                if (!verificaZonaFAO(textBoxZonaFao.Text))
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    MessageBoxEx.Show("Inserire una Zona FAO valida.", "Errore Zona FAO", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    textBoxZonaFao.Text = "";
                    textBoxZonaFao.Focus();
                    return false;
                }
                zonaFao = textBoxZonaFao.Text;
            }

            // Reached when the automatic lookup found nothing; the box is enabled so the user can
            // type the code.
            if (textBoxZonaFao.Text.Equals(""))
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                MessageBoxEx.Show("Impossibile rilevare automaticamente la Zona FAO inserirla manualmente.", "Errore rilevazione Zona FAO", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                textBoxZonaFao.Text = "";
                textBoxZonaFao.Focus();
                textBoxZonaFao.IsEnabled = true;
                return false;
            }
            DL_PUNTI puntiDB = new DL_PUNTI();
            // Only Mediterranean FAO zones need a GSA and a GFCM code.
            if (puntiDB.inMediterraneo(zonaFao))
            {
                if (textBoxCodideGSA.Text.Equals(""))
                {
                    areaGSA = new DL_PUNTI().getGSAFromCoordinates(tbGradiLat.Text + tbMinutiLat.Text + tbSecondiLat.Text + cbLat.Text, tbGradiLong.Text + tbMinutiLong.Text + tbSecondiLong.Text + cbLong.Text);
                    if (areaGSA is null)
                        areaGSA = "";
                    textBoxCodideGSA.Text = areaGSA;
                    textBoxCodideGSA.Visibility = Visibility.Visible;
                    listBoxSuggestionsGSA.Visibility = Visibility.Collapsed;
                }
                else
                {
                    if (!verificaGSA(textBoxCodideGSA.Text))
                    {
                        Mouse.OverrideCursor = Cursors.Arrow;
                        MessageBoxEx.Show("Inserire una GSA valida.", "Errore zona GSA", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                        textBoxCodideGSA.Text = "";
                        textBoxCodideGSA.Focus();
                        return false;
                    }
                    areaGSA = textBoxCodideGSA.Text;

                }

                if (textBoxCodideGSA.Text.Equals(""))
                {
                    textBoxCodideGSA.IsEnabled = true;
                    textBoxCodideGSA.Focus();
                    Mouse.OverrideCursor = Cursors.Arrow;
                    MessageBoxEx.Show("Impossibile rilevare automaticamente la Zona GSA, inserirla manualmente.", "Errore rilevazione zona GSA", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    return false;
                }

                // The FAO/GSA pair must appear together in the lookup; a null result or zero rows
                // both enable the two boxes for correction.
                DL_MV2J_GSA db = new DL_MV2J_GSA();
                DataSet GsaFao = db.selectGsaFao(textBoxZonaFao.Text, textBoxCodideGSA.Text);

                if (GsaFao==null)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    MessageBoxEx.Show("Errore nella combinazione Zona FAO e GSA, aggiornarle manualmente.", "Errore rilevazione zona FAO/GSA", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    textBoxZonaFao.IsEnabled = true;
                    textBoxCodideGSA.IsEnabled = true;
                    return false;
                }
                if (GsaFao.Tables[0].Rows.Count == 0)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    MessageBoxEx.Show("Errore nella combinazione Zona FAO e GSA, aggiornarle manualmente.", "Errore rilevazione zona FAO/GSA", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    textBoxZonaFao.IsEnabled = true;
                    textBoxCodideGSA.IsEnabled = true;
                    return false;
                }
                // The GFCM code, called Rettangolo Statistico in the messages, is resolved like
                // the FAO zone and GSA.
                if (textBoxCodiceGFCM.Text.Equals(""))
                {
                    areaGFCM = new DL_PUNTI().getGFCMFromCoordinates(tbGradiLat.Text + tbMinutiLat.Text + tbSecondiLat.Text + cbLat.Text, tbGradiLong.Text + tbMinutiLong.Text + tbSecondiLong.Text + cbLong.Text);
                    if (areaGFCM is null)
                        areaGFCM = "";
                    textBoxCodiceGFCM.Text = areaGFCM;
                    textBoxCodiceGFCM.Visibility = Visibility.Visible;
                    listBoxSuggestionsGFCM.Visibility = Visibility.Collapsed;
                }
                else
                {
                    if (!verificaGFCM(textBoxCodiceGFCM.Text))
                    {
                        Mouse.OverrideCursor = Cursors.Arrow;
                        MessageBoxEx.Show("Inserire un Rettangolo Statistico valido.", "Errore Rettangolo Statistico", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                        textBoxCodiceGFCM.Text = "";
                        textBoxCodiceGFCM.Focus();
                        return false;
                    }
                    areaGFCM = textBoxCodiceGFCM.Text;
                }

                if (textBoxCodiceGFCM.Text.Equals(""))
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    MessageBoxEx.Show("Impossibile rilevare automaticamente il Rettangolo Statistico, inserirlo manualmente.", "Errore rilevazione Rettangolo Statistico", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    textBoxCodiceGFCM.Text = "";
                    textBoxCodiceGFCM.Focus();
                    textBoxCodiceGFCM.IsEnabled = true;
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
        /// Each of the three checks creates its own data-layer object and returns its answer
        /// unchanged.
        /// </summary>
        private bool verificaGSA(String GSA)
        {
            DL_MV2J_GSA db = new DL_MV2J_GSA();
            return db.VerificaGSA(GSA);
        }

        private bool verificaGFCM(String GFCM)
        {
            DL_MV2J_GSA db = new DL_MV2J_GSA();
            return db.VerificaGFCM(GFCM);
        }

        private bool verificaZonaFAO(String zonaFAO)
        {
            DL_MV2J_GSA db = new DL_MV2J_GSA();
            return db.VerificaZonaFAO(zonaFAO);
        }

        #region verifiche_valori_sintattici_textbox

        /// <summary>
        /// Allows only digits and only while the text plus the typed character stays from 0 to 23,
        /// e.g. "2" then "3" gives 23 and is kept, "2" then "4" gives 24 and is rejected. Zone
        /// boxes are cleared first, on every keystroke, accepted or not.
        /// </summary>
        private void tbOra_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();
            Boolean isNotNumeric = false;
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

        /// <summary>
        /// Same digit filter for minutes, range 0 to 59: "5" then "9" is kept, "6" then "0" is
        /// rejected.
        /// </summary>
        private void tbMinuti_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();
            Boolean isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (!isNotNumeric)
            {
                if (Convert.ToInt32(tbMinuti.Text + e.Text) > -1 && Convert.ToInt32(tbMinuti.Text + e.Text) < 60)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Latitude degrees 0 to 90; typing clears the zones so they are resolved again for the new
        /// position.
        /// </summary>
        private void tbGradiLat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();
            Boolean isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (!isNotNumeric)
            {
                if (Convert.ToInt32(tbGradiLat.Text + e.Text) > -1 && Convert.ToInt32(tbGradiLat.Text + e.Text) < 91)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Latitude minutes 0 to 59.
        /// </summary>
        private void tbMinutiLat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();
            Boolean isNotNumeric = false;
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

        /// <summary>
        /// Latitude seconds accept 0 to 60, one more than the minutes boxes allow.
        /// </summary>
        private void tbSecondiLat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();
            Boolean isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (!isNotNumeric)
            {
                if (Convert.ToInt32(tbSecondiLat.Text + e.Text) > -1 && Convert.ToInt32(tbSecondiLat.Text + e.Text) < 61)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Longitude degrees 0 to 180, e.g. "18" then "0" is kept, "18" then "1" is rejected.
        /// </summary>
        private void tbGradiLong_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();
            Boolean isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (!isNotNumeric)
            {
                if (Convert.ToInt32(tbGradiLong.Text + e.Text) > -1 && Convert.ToInt32(tbGradiLong.Text + e.Text) < 181)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Longitude minutes 0 to 59.
        /// </summary>
        private void tbMinutiLong_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();
            Boolean isNotNumeric = false;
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

        /// <summary>
        /// Longitude seconds accept 0 to 60, like the latitude seconds.
        /// </summary>
        private void tbSecondiLong_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();
            Boolean isNotNumeric = false;
            Regex regex = new Regex("[^0-9]+");
            isNotNumeric = regex.IsMatch(e.Text);
            if (!isNotNumeric)
            {
                if (Convert.ToInt32(tbSecondiLong.Text + e.Text) > -1 && Convert.ToInt32(tbSecondiLong.Text + e.Text) < 61)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Digits only with no range and no zone reset; length and value are checked in
        /// verificaDatiInseriti.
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
        #endregion

        /// <summary>
        /// Disables Continua first and enables it only when all eight time and position boxes, the
        /// date and, for visible infoPanel, each field flagged "S" are non-empty; the gear choice
        /// itself is checked only at save time.
        /// </summary>
        private void AbilitaConferma()
        {
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;

            if (tbGradiLat.Text.Length == 0)
                return;
            if (tbGradiLong.Text.Length == 0)
                return;
            if (tbMinuti.Text.Length == 0)
                return;
            if (tbMinutiLat.Text.Length == 0)
                return;
            if (tbMinutiLong.Text.Length == 0)
                return;
            if (tbOra.Text.Length == 0)
                return;
            if (tbSecondiLat.Text.Length == 0)
                return;
            if (tbSecondiLong.Text.Length == 0)
                return;
            if (infoPanel.Visibility == Visibility.Visible)
            {
                if ( Flag_num_operazioni == "S" && numOperazioni.Text.Length == 0)
                    return;
                if (Flag_durata == "S" && durata.Text.Length == 0)
                    return;
            }
            if (dataPescata.Text.Length == 0)
                return;

            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
        }

        /// <summary>
        /// Shared text-changed handler that re-evaluates the Continua button.
        /// </summary>
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        /// <summary>
        /// Reacts to a new gear: shows infoPanel when GES_GER is "0", sets the partner box for SPR,
        /// PTB and PTM, loads the mandatory flags from the gear details, styles the two fields and
        /// re-evaluates Continua.
        /// </summary>
        private void cbListaAttrezzi_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            DataRowView data = (DataRowView)cbListaAttrezzi.SelectedItem;
                string codAtt = data["GE"].ToString();
            string codAtt2=data["CODE1"].ToString();
                if (data["GES_GER"].ToString().Equals("0"))
            {
                infoPanel.Visibility = Visibility.Visible;
            }            
                else 
                {                
                    infoPanel.Visibility = Visibility.Collapsed;
                }

            if (codAtt.Equals("SPR") || codAtt.Equals("PTB") || codAtt.Equals("PTM")) //se l'attrezzo è corretto seleziono partner di default = true
            {
                cbxPartner.IsChecked = true;
                cbxPartner.IsEnabled = false;
            }
            else
            {
                cbxPartner.IsChecked = false; //default false
                cbxPartner.IsEnabled = false; //default non editabile
            }
            // Gear details by code; the first row supplies both flags, and an empty table only
            // shows an error message.
            ds = att.selectAtt2All(codAtt);
            
            if (ds.Tables.Count != 0)
            {
                if (ds.Tables[0].Rows.Count != 0)
                {
                    Flag_num_operazioni = ds.Tables[0].Rows[0]["FLAG_NUM_OPERAZIONI_JFO"].ToString();
                    Flag_durata = ds.Tables[0].Rows[0]["FLAG_DURATA_DU"].ToString();
                }
                else
                {
                    MessageBoxEx.Show("Errore sulla ricerca dei dettagli dell'attrezzo", "Attrezzi", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                }
            }         
            
            
            // Mandatory fields get the mandatory style and a trailing asterisk; removing the style
            // returns the box to its default look.
            if (Flag_num_operazioni == "S")
            {
                numOperazioni.Style = (Style)FindResource("TextBoxStyleMandatory");
                labelNumOp.Content = "Num Operazioni * ";
            }
            else
            {
                numOperazioni.Style = null;
                labelNumOp.Content = "Num Operazioni";
            }

            if (Flag_durata == "S")
            {
                durata.Style = (Style)FindResource("TextBoxStyleMandatory");
                labelDurata.Content = "Tempo pesca (ore) * ";
            }
            else
            {
                durata.Style = null;
                labelDurata.Content = "Tempo pesca (ore)";
            }

            AbilitaConferma();
        }

        /// <summary>
        /// The date text changes when the calendar closes, so Continua is re-evaluated there.
        /// </summary>
        private void dataPescata_CalendarClosed(object sender, RoutedEventArgs e)
        {
            AbilitaConferma();
        }

        /// <summary>
        /// Clearing the three boxes makes calculateAree look the zones up again from the current
        /// coordinates instead of validating old codes.
        /// </summary>
        private void ResetCampi()
        {
            textBoxCodiceGFCM.Text = "";
            textBoxCodideGSA.Text = "";
            textBoxZonaFao.Text = "";
        }

        /// <summary>
        /// From two characters on, the typed text becomes a prefix query, e.g. "ab" searches "ab%";
        /// with matches the list replaces the text box and takes focus, otherwise the text box
        /// stays shown.
        /// </summary>
        private void textBoxCodiceGFCM_TextChanged(object sender, TextChangedEventArgs e)
        {
            string query = textBoxCodiceGFCM.Text;
            if (query.Length >= 2)
            {
                List<string> suggestionsGFCM = GetSuggestionsGFCM(query);
                if (suggestionsGFCM.Any())
                {
                    listBoxSuggestionsGFCM.ItemsSource = suggestionsGFCM;
                    listBoxSuggestionsGFCM.Visibility = Visibility.Visible;
                    textBoxCodiceGFCM.Visibility = Visibility.Collapsed;
                    listBoxSuggestionsGFCM.Focus();
                }
                else
                {
                    listBoxSuggestionsGFCM.Visibility = Visibility.Collapsed; // Nasconde la ListBox se non ci sono suggerimenti
                    textBoxCodiceGFCM.Visibility = Visibility.Visible;
                }
            }
            else
            {
                listBoxSuggestionsGFCM.Visibility = Visibility.Collapsed;
                textBoxCodiceGFCM.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Opens a connection on App.GB.connstr per call and returns every CELLCODE starting with
        /// the query, passed as a parameter with "%" appended.
        /// </summary>
        private List<string> GetSuggestionsGFCM(string query)
        {
            using (SqlCeConnection connection = new SqlCeConnection(App.GB.connstr))
            {
                connection.Open();
                using (SqlCeCommand command = new SqlCeCommand("SELECT CELLCODE FROM MV2J_AREE_STAT WHERE CELLCODE LIKE @query", connection))
                {
                    command.Parameters.AddWithValue("@query", query + "%");
                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        List<string> suggestionsGFCM = new List<string>();
                        while (reader.Read())
                        {
                            suggestionsGFCM.Add(reader.GetString(0));
                        }
                        return suggestionsGFCM;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the chosen code into the text box and swaps the list back for the text box.
        /// </summary>
        private void listBoxSuggestionsGFCM_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listBoxSuggestionsGFCM.SelectedItem != null)
            {
                textBoxCodiceGFCM.Text = listBoxSuggestionsGFCM.SelectedItem.ToString();
                listBoxSuggestionsGFCM.Visibility = Visibility.Collapsed;
                textBoxCodiceGFCM.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Same suggestion logic as for GFCM, on the FAO box.
        /// </summary>
        private void textBoxCodiceFAO_TextChanged(object sender, TextChangedEventArgs e)
        {
            string query = textBoxZonaFao.Text;
            if (query.Length >= 2)
            {
                List<string> suggestionsFAO = GetSuggestionsFAO(query);
                if (suggestionsFAO.Any())
                {
                    listBoxSuggestionsFAO.ItemsSource = suggestionsFAO;
                    listBoxSuggestionsFAO.Visibility = Visibility.Visible;
                    textBoxZonaFao.Visibility = Visibility.Collapsed;
                    listBoxSuggestionsFAO.Focus();
                }
                else
                {
                    listBoxSuggestionsFAO.Visibility = Visibility.Collapsed; // Nasconde la ListBox se non ci sono suggerimenti
                    textBoxZonaFao.Visibility = Visibility.Visible;
                }
            }
            else
            {
                listBoxSuggestionsFAO.Visibility = Visibility.Collapsed;
                textBoxZonaFao.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Same suggestion logic as for GFCM, on the GSA box.
        /// </summary>
        private void textBoxCodiceGSA_TextChanged(object sender, TextChangedEventArgs e)
        {
            string query = textBoxCodideGSA.Text;
            if (query.Length >= 2)
            {
                List<string> suggestionsGSA = GetSuggestionsGSA(query);
                if (suggestionsGSA.Any())
                {
                    listBoxSuggestionsGSA.ItemsSource = suggestionsGSA;
                    listBoxSuggestionsGSA.Visibility = Visibility.Visible;
                    textBoxCodideGSA.Visibility = Visibility.Collapsed;
                    listBoxSuggestionsGSA.Focus();
                }
                else
                {
                    listBoxSuggestionsGSA.Visibility = Visibility.Collapsed; // Nasconde la ListBox se non ci sono suggerimenti
                    textBoxCodideGSA.Visibility = Visibility.Visible;
                }
            }
            else
            {
                listBoxSuggestionsGSA.Visibility = Visibility.Collapsed;
                textBoxCodideGSA.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Copies the chosen FAO code back and shows the text box again.
        /// </summary>
        private void listBoxSuggestionsFAO_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listBoxSuggestionsFAO.SelectedItem != null)
            {
                textBoxZonaFao.Text = listBoxSuggestionsFAO.SelectedItem.ToString();
                listBoxSuggestionsFAO.Visibility = Visibility.Collapsed;
                textBoxZonaFao.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns every FAO code starting with the query, using the same parameterised prefix
        /// search.
        /// </summary>
        private List<string> GetSuggestionsFAO(string query)
        {
            using (SqlCeConnection connection = new SqlCeConnection(App.GB.connstr))
            {
                connection.Open();
                using (SqlCeCommand command = new SqlCeCommand("SELECT CODICE FROM MV2J_FAO WHERE CODICE LIKE @query", connection))
                {
                    command.Parameters.AddWithValue("@query", query + "%");
                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        List<string> suggestionsFAO = new List<string>();
                        while (reader.Read())
                        {
                            suggestionsFAO.Add(reader.GetString(0));
                        }
                        return suggestionsFAO;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the chosen GSA code back and shows the text box again.
        /// </summary>
        private void listBoxSuggestionsGSA_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listBoxSuggestionsGSA.SelectedItem != null)
            {
                textBoxCodideGSA.Text = listBoxSuggestionsGSA.SelectedItem.ToString();
                listBoxSuggestionsGSA.Visibility = Visibility.Collapsed;
                textBoxCodideGSA.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Returns every GSA code starting with the query, using the same parameterised prefix
        /// search.
        /// </summary>
        private List<string> GetSuggestionsGSA(string query)
        {
            using (SqlCeConnection connection = new SqlCeConnection(App.GB.connstr))
            {
                connection.Open();
                using (SqlCeCommand command = new SqlCeCommand("SELECT CODICE FROM MV2J_GSA WHERE CODICE LIKE @query", connection))
                {
                    command.Parameters.AddWithValue("@query", query + "%");
                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        List<string> suggestionsGSA = new List<string>();
                        while (reader.Read())
                        {
                            suggestionsGSA.Add(reader.GetString(0));
                        }
                        return suggestionsGSA;
                    }
                }
            }
        }

        /// <summary>
        /// Escape closes the GSA suggestions without choosing one and marks the key handled.
        /// </summary>
        private void textBoxCodideGSA_PreviewKeyDown(object sender, KeyEventArgs e) 
        {
            if (e.Key == Key.Escape)
            {
                listBoxSuggestionsGSA.Visibility = Visibility.Collapsed;
                textBoxCodideGSA.Visibility = Visibility.Visible;
                e.Handled = true;
            }
        }
        /// <summary>
        /// Escape closes the FAO suggestions without choosing one.
        /// </summary>
        private void textBoxZonaFao_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                listBoxSuggestionsFAO.Visibility = Visibility.Collapsed;
                textBoxZonaFao.Visibility = Visibility.Visible;
                e.Handled = true;
            }
        }
        /// <summary>
        /// Escape closes the GFCM suggestions without choosing one.
        /// </summary>
        private void textBoxCodiceGFCM_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                listBoxSuggestionsGFCM.Visibility = Visibility.Collapsed;
                textBoxCodiceGFCM.Visibility = Visibility.Visible;
                e.Handled = true;
            }
        }
    }
}
