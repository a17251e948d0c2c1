/*
 * Edits one stored fishing-operation record, picked by App.GB.progressivoPescata, in a WPF user
 * control. On load, impostaPescata reads the record and its gear details into the date, time,
 * coordinate, area-code and gear fields, and fixes which gear fields are mandatory. As the user
 * types, the preview handlers filter keystrokes, clear the area codes and refresh whether Continua
 * is enabled. A Continua message from the host page runs Conferma: verificaDatiInseriti checks the
 * input, calculateAree derives or checks the FAO, GSA and GFCM codes, and updatePescataNoTr saves.
 * It then opens the next view, chosen by the partner-vessel and GES_GER flags. The FAO, GSA and
 * GFCM boxes also offer prefix suggestions read from the local SqlCe database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using elneTo.Views;

namespace elneTo.components
{
    public partial class UserControlModificaPescata : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Data-layer object created in the constructor and used to load the record, save it and
        /// query its partner and GES_GER flags.
        /// </summary>
        private DL_MV2J_FAR far;
        /// <summary>
        /// Area codes of the record, set first by impostaPescata and then reset and recomputed by
        /// calculateAree; Conferma saves whatever they hold after that call.
        /// </summary>
        public String areaGSA;
        public String areaGFCM;
        public String zonaFao;
        /// <summary>
        /// Looks up, by gear code GE, whether the operation-count and duration fields are
        /// mandatory.
        /// </summary>
        private elneTo.dataLayer.DL_MV2JATT2 att = new dataLayer.DL_MV2JATT2();
        /// <summary>
        /// Saves the current view state as the back target and hooks MessageHandler to the host
        /// page's control, which is how Continua and Indietro reach this control. The page setup
        /// differs between correction mode and normal mode only in its first argument.
        /// </summary>
        public UserControlModificaPescata()
        {
            InitializeComponent();
            App.GB.BackViewState = App.GB.ViewState;
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            if (App.GB.correzione)
                Webpart.SetupPagina(false, false, false, true, false, false, "", "Dichiarazione di Operazione Pesca", "", "");
            else
                Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Operazione Pesca", "", "");
            // The loaded handler calls far.selectPescataToUpdate, so far must exist before the
            // control loads.
            far = new DL_MV2J_FAR();
        }
        /// <summary>
        /// Holds "S" when the field is mandatory. Any other value, including null when no gear row
        /// was found, makes the field optional for both verificaDatiInseriti and AbilitaConferma.
        /// </summary>
        public String Flag_num_operazioni;
        public String Flag_durata;
        /// <summary>
        /// Dispatches the host page's command strings. Unknown strings are ignored, just like
        /// "Aux".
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
                // The handler is detached from the control of paginaPadre, and only when that is
                // set. The constructor attached it to pagina.
                if (App.GB.paginaPadre != null)
                    ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        /// <summary>
        /// The date, time, coordinate and hemisphere inputs become editable only when
        /// abilitazioneInWhiteList is "S" or pregressoViaggioAbilitato is set. The area and gear
        /// fields are left as they are.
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
        /// The order matters: impostaPescata first fills the fields and sets the gear flags, and
        /// the enabling and the Continua state are then computed from those loaded values.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            impostaPescata();
            AbilitaControlliWhiteList();
            AbilitaConferma();
        }

        /// <summary>
        /// Stops at the first failure among the coordinate, date, time and date-sequence checks,
        /// showing a message and returning false. The gear-field checks instead set result to false
        /// and go on, so several messages can appear and the date checks still run. The method is
        /// async because the back-dated trip check is awaited.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> verificaDatiInseriti()
        {
            Boolean result = true;

            // The helper returns an empty string when the eight coordinate inputs are consistent.
            // Otherwise it returns the message to show.
            String controlloCoordinate = Utility_di_validazione.checkCorrettezzaCoordinateNew(tbGradiLat, tbMinutiLat, tbSecondiLat, cbLat, tbGradiLong, tbMinutiLong, tbSecondiLong, cbLong);
            if (!Utility_di_validazione.isEmpty(controlloCoordinate))
            {
                MessageBoxEx.Show(controlloCoordinate, "Errore");
                return false;
            }
            //CONTROLLO DATA NON NULLA
            if (Utility_di_validazione.isEmpty(dataPescata.Text))
            {
                // This check also guards the later SelectedDate.Value access, which needs a
                // selected date.
                MessageBoxEx.Show("Attenzione la data è un campo obbligatorio", "Errore");
                return false;
            }

            //CONTROLLO ORA NON NULLA
            if (Utility_di_validazione.isEmpty(tbOra.Text))
            {
                MessageBoxEx.Show("Attenzione l'ora è un campo obbligatorio", "Errore");
                return false;
            }

            //controlli sui campi JFO e DU
            if (infoPanel.Visibility == Visibility.Visible)
            {
                // The mandatory checks run in order: numeric, at most four characters, positive
                // integer, then at least 1. For example, "0" passes the first three and is
                // rejected only by the last one; "12345" is rejected by the length check.
                if (Flag_num_operazioni == "S")
                {
                    if (!Utility_di_validazione.isEmpty(numOperazioni.Text))
                    {
                        if (!Utility_di_validazione.ValoreNumerico(numOperazioni.Text))
                        {
                            MessageBoxEx.Show("Attenzione: il campo Numero Operazioni è un campo numerico.", "Verifica dati di Pescata");
                            result = false;
                        }
                        else
                        {
                            if (!Utility_di_validazione.LunghezzaTestoMax(numOperazioni.Text, 4))
                            {
                                MessageBoxEx.Show("Attenzione: il campo Numero Operazioni può avere al massimo quattro cifre.", "Verifica dati di Pescata");
                                result = false;
                            }
                            else if (!Utility_di_validazione.ValoreInteroPositivo(numOperazioni.Text))
                            {
                                MessageBoxEx.Show("Attenzione: il campo Numero Operazioni deve essere un numero intero positivo.", "Verifica dati di Pescata");
                                result = false;
                            }
                            // This is reached only when the length and integer checks above passed.
                            else if (int.Parse(numOperazioni.Text) < 1)
                            {
                                MessageBoxEx.Show("Attenzione: il campo Numero Operazioni deve essere maggiore di 0.", "Verifica dati di Pescata");
                                result = false;
                            }
                        }
                    }
                    else
                    {
                        MessageBoxEx.Show("Per l'attrezzo di pescata scelto il campo Numero Operazioni è un campo obbligatorio.", "Verifica dati di Pescata");
                        result = false;
                    }
                }
                else
                {
                    // An empty optional field is accepted. Otherwise the same limits apply as for
                    // a mandatory one, so "0" is rejected here too.
                    if (!Utility_di_validazione.isEmpty(numOperazioni.Text))
                    {
                        // With an optional field, the text must be a positive integer of at most
                        // four digits, so int.Parse gets 0-9999.
                        if (!Utility_di_validazione.LunghezzaTestoMax(numOperazioni.Text, 4) || !Utility_di_validazione.ValoreInteroPositivo(numOperazioni.Text) || int.Parse(numOperazioni.Text) < 1)
                        {
                            MessageBoxEx.Show("Attenzione: il campo Numero Operazioni deve essere maggiore di 0.", "Verifica dati di Pescata");
                            result = false;
                        }
                    }
                }
                // Tempo Pesca gets the same mandatory and optional treatment as Numero Operazioni,
                // with the same four-character and at-least-1 limits.
                if (Flag_durata == "S")
                {
                    if (!Utility_di_validazione.isEmpty(durata.Text))
                    {
                        if (!Utility_di_validazione.ValoreNumerico(durata.Text))
                        {
                            MessageBoxEx.Show("Attenzione: il campo Tempo Pesca è un campo numerico.", "Verifica dati di Pescata");
                            result = false;
                        }
                        else
                        {
                            if (!Utility_di_validazione.LunghezzaTestoMax(durata.Text, 4))
                            {
                                MessageBoxEx.Show("Attenzione: il campo Tempo Pesca può avere al massimo quattro cifre.", "Verifica dati di Pescata");
                                result = false;
                            }
                            else if (!Utility_di_validazione.ValoreInteroPositivo(durata.Text))
                            {
                                MessageBoxEx.Show("Attenzione: il campo Tempo Pesca deve essere un numero intero positivo.", "Verifica dati di Pescata");
                                result = false;
                            }
                            else if (int.Parse(durata.Text) < 1)
                            {
                                MessageBoxEx.Show("Attenzione: il campo Tempo Pesca deve essere maggiore di 0.", "Verifica dati di Pescata");
                                result = false;
                            }
                        }
                    }
                    else
                    {
                        if (Flag_durata == "S")
                        {
                            MessageBoxEx.Show("Per l'attrezzo di pescata scelto il campo Tempo Pesca è un campo obbligatorio.", "Verifica dati di Pescata");
                            result = false;
                        }
                    }
                }
                else
                {
                    // Thanks to short-circuit evaluation, int.Parse runs only after the length and
                    // integer checks have passed.
                    if (!Utility_di_validazione.isEmpty(durata.Text))
                    {
                        if (!Utility_di_validazione.LunghezzaTestoMax(durata.Text, 4) || !Utility_di_validazione.ValoreInteroPositivo(durata.Text) || int.Parse(durata.Text) < 1)
                        {
                            MessageBoxEx.Show("Attenzione: il campo Tempo Pesca deve essere maggiore di 0.", "Verifica dati di Pescata");
                            result = false;
                        }
                    }
                }
            }

            //controlli sulla data
            String datetimeValue = dataPescata.SelectedDate.Value.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT")) + " " + tbOra.Text + ":" + tbMinuti.Text;
            // datetimeValue is the picker's date in dd/MM/yyyy, a space, then the hour and minute
            // boxes joined by a colon, exactly as typed. For example, hour "7" and minute "05"
            // give "... 7:05". DataValida decides whether that string is acceptable.
            if (!Utility_di_validazione.DataValida(datetimeValue))
            {
                //viene visualizzata se c'è un problema con la data in input
                MessageBoxEx.Show("Ora o data non valida. Inserire l'ora nel formato 'hh:mm' e la data nel formato 'gg/mm/yyyy'\n", "Errore");
                return false;
            }

            // The helper returns an empty string when the time is acceptable and the error text
            // otherwise. It is called a second time to get that text for the message.
            if (!Utility_di_validazione.isMaggiore1hDataOdierna(datetimeValue).Equals(""))
            {
                //viene visualizzata se c'è un problema con la data in input
                MessageBoxEx.Show(Utility_di_validazione.isMaggiore1hDataOdierna(datetimeValue), "Errore");
                return false;
            }

			// The trip id limits both comparisons below to the departure and return records of the
			// current trip.
			String id_viaggio = Utility.getIdTrip();
			// The same helper is read in opposite ways. A true result against the departure table
			// rejects the date, and a false result against the return table rejects it. The date
			// must therefore pass both to lie between the two.
			if (Utility.isDataMinore("", datetimeValue, App.GB.tabellaPartenza, id_viaggio))
			{
				MessageBoxEx.Show("Inserire una data successiva alla Partenza già compilata: " + Utility.selectDataMax("", App.GB.tabellaPartenza, id_viaggio).ToString(), "Errore");
				return false;
			}

			if (!Utility.isDataMinore("", datetimeValue, App.GB.tabellaRientro, id_viaggio))
			{
				MessageBoxEx.Show("Inserire una data precedente al Rientro già compilato: " + Utility.selectDataMax("", App.GB.tabellaRientro, id_viaggio).ToString(), "Errore");
				return false;
			}

			// In back-dated trip mode, the awaited check handles its own outcome here and only a
			// false result stops the save. Otherwise, a time more than 24 hours from the system
			// clock asks the user for a Yes/No confirmation, and that question is skipped in
			// correction mode.
			if (App.GB.pregressoViaggioAbilitato)
			{
				if (!await Utility.isDataInPregresso(datetimeValue, "RTP", true))
					return false;
			}
			else
			{
				if (!Utility_di_validazione.isMaggioreMinore24hDataOraOdierna(datetimeValue).Equals("") && !App.GB.correzione)
				{
					//viene visualizzata se c'è un problema con la data in input
					if (MessageBoxEx.Show("La data impostata ha un valore che differisce di più di 24 ore da quella di sistema, continuare?", "Verifica dati di Partenza", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
						return false;
				}
			}

			// Reaching here means every early-return check passed, so result carries only the
			// outcome of the gear-field checks.
			return result;
        }

        /// <summary>
        /// Gear code read from the record. It is used to look up the mandatory flags, copied to
        /// App.GB.codiceAttrezzo and saved back unchanged.
        /// </summary>
        private String GE = "";
        /// <summary>
        /// Fills the form from the record. A record with no gear row is rejected and the user is
        /// sent back to the operations view. Otherwise the first row of selectPescataToUpdate fills
        /// the fields, and the gear-info row fills the count, duration, GES_GER panel and mandatory
        /// flags.
        /// </summary>
        private void impostaPescata()
        {
            DataSet attrezzoUtilizzato = estraiAttrezzoPescata(App.GB.progressivoPescata);
            // An empty gear result means the record cannot be edited here, so the method navigates
            // away and fills nothing.
            if (attrezzoUtilizzato.Tables[0].Rows.Count == 0)
            {
                MessageBoxEx.Show("Impossibile modificare una dichiarazione di Posizione in mare", "Errore");
                ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
                return;
            }
            {
                // Only the first row is read. An empty result leaves the form blank without a
                // message.
                DataSet dati = far.selectPescataToUpdate(App.GB.progressivoPescata);
                if (dati.Tables.Count != 0)
                {
                    if (dati.Tables[0].Rows.Count != 0)
                    {
                        String FLAG_ULTIMA_PESCATA_GDOPLM = dati.Tables[0].Rows[0]["LR"].ToString();
                        DateTime DATA_ORA = (DateTime)dati.Tables[0].Rows[0]["DA_TI"];
                        String FLAG_PARTNER = dati.Tables[0].Rows[0]["FLAG_PARTNER"].ToString();
                        GE = dati.Tables[0].Rows[0]["GE"].ToString();
                        // The description joins the DENOM and GE columns with "-" and appends the
                        // ME column after " Dim maglie(mm): ". It is shown in the label and also
                        // stored in App.GB.
                        String DESCR_ATTREZZO = dati.Tables[0].Rows[0]["DENOM"].ToString() + "-" + dati.Tables[0].Rows[0]["GE"].ToString() + " Dim maglie(mm): " + dati.Tables[0].Rows[0]["ME"].ToString();
                        String LAT_GRMMSS = dati.Tables[0].Rows[0]["LT"].ToString();
                        String LON_GRMMSS = dati.Tables[0].Rows[0]["LG"].ToString();
                        areaGFCM = dati.Tables[0].Rows[0]["AREA_GFCM"].ToString();
                        areaGSA = dati.Tables[0].Rows[0]["AREA_GSA"].ToString();
                        zonaFao = dati.Tables[0].Rows[0]["ZONA_FAO"].ToString();
                        textBoxCodiceGFCM.Text = areaGFCM;
                        textBoxCodideGSA.Text = areaGSA;
                        textBoxZonaFao.Text = zonaFao;
                        // LT is split as 2+2+2+1 characters and LG as 3+2+2+1, so both must be at
                        // least that long. For example, "410530N" gives 41, 05, 30, N, and
                        // "0123015E" gives 012, 30, 15, E. Conferma rebuilds the strings in the
                        // same order.
                        caricaLatitudineLongitudine(LAT_GRMMSS.Substring(0, 2), LAT_GRMMSS.Substring(2, 2), LAT_GRMMSS.Substring(4, 2), LAT_GRMMSS.Substring(6, 1), LON_GRMMSS.Substring(0, 3), LON_GRMMSS.Substring(3, 2), LON_GRMMSS.Substring(5, 2), LON_GRMMSS.Substring(7, 1));
                        App.GB.nomeAttrezzoPescata = DESCR_ATTREZZO;
                        descAttrezzo.Content = DESCR_ATTREZZO;
                        // The partner box is always disabled, so the saved partner flag is the one
                        // loaded here. Either box is checked only when its flag column is exactly
                        // "1".
                        cbxPartner.IsEnabled = false;
                        if (FLAG_PARTNER.Equals("1"))
                            cbxPartner.IsChecked = true;
                        if (FLAG_ULTIMA_PESCATA_GDOPLM.Equals("1"))
                            cbxLastPescata.IsChecked = true;
                        // The hour and minute boxes get two-digit 24-hour values from the stored
                        // DA_TI.
                        dataPescata.SelectedDate = DATA_ORA;
                        tbOra.Text = DATA_ORA.ToString("HH");
                        tbMinuti.Text = DATA_ORA.ToString("mm");
                        DL_MV2JFGEA fgea = new DL_MV2JFGEA();
                        // This repeats the gear query that was already run through
                        // estraiAttrezzoPescata, this time to read the FO, DU and GES_GER columns.
                        DataSet infoAttrezzo = fgea.infoAttrezzoPescata(App.GB.progressivoPescata);
                        if (infoAttrezzo.Tables.Count != 0)
                        {
                            if (infoAttrezzo.Tables[0].Rows.Count != 0)
                            {
                                numOperazioni.Text = infoAttrezzo.Tables[0].Rows[0]["FO"].ToString();
                                durata.Text = infoAttrezzo.Tables[0].Rows[0]["DU"].ToString();
                                // Any GES_GER value other than "0" counts as true, and only then
                                // is the panel with the two gear fields shown. While it is hidden,
                                // neither field is validated or required by AbilitaConferma.
                                flagGesGer = infoAttrezzo.Tables[0].Rows[0]["GES_GER"].ToString().Equals("0") ? false : true;
                                if (flagGesGer)
                                {
                                    infoPanel.Visibility = Visibility.Visible;
                                }
                                //controllo che i campi siano facoltativi; se la valorizzazione == 0, sono facoltativi. Se il valore è == 1, sono obbligatori
                                ds = att.selectAtt2All(GE);
                                // When the lookup returns no table, the flags keep their previous
                                // values and no message is shown; with a table but no rows, the
                                // user is told.
                                if (ds.Tables.Count != 0)
                                {
                                    if (ds.Tables[0].Rows.Count != 0)
                                    {
                                        Flag_num_operazioni = ds.Tables[0].Rows[0]["FLAG_NUM_OPERAZIONI_JFO"].ToString();
                                        Flag_durata = ds.Tables[0].Rows[0]["FLAG_DURATA_DU"].ToString();
                                    }
                                    else
                                    {
                                        MessageBoxEx.Show("Errore sulla ricerca dei dettagli dell'attrezzo", "Attrezzi");
                                    }
                                }
                                // The mandatory style and the trailing asterisk are tied to the
                                // flag values found above, so the screen matches what
                                // verificaDatiInseriti enforces.
                                if (Flag_num_operazioni == "S")
                                {
                                    numOperazioni.Style = (Style)this.FindResource("TextBoxStyleMandatory");
                                    labelNumOp.Content = "Num Operazioni * ";
                                }
                                else
                                {
                                    numOperazioni.Style = null;
                                    labelNumOp.Content = "Num Operazioni";
                                }
                                if (Flag_durata == "S")
                                {
                                    durata.Style = (Style)this.FindResource("TextBoxStyleMandatory");
                                    labelDurata.Content = "Tempo pesca (ore) * ";
                                }
                                else
                                {
                                    durata.Style = null;
                                    labelDurata.Content = "Tempo pesca (ore)";
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the gear lookup. On failure, the original message goes to the log and the caller
        /// gets a new exception with a fixed Italian text; impostaPescata does not catch it.
        /// </summary>
        private DataSet estraiAttrezzoPescata(String progr)
        {
            DataSet catalogoAttrezzi = new DataSet();
            try
            {
                DL_MV2JFGEA sp = new DL_MV2JFGEA();
                catalogoAttrezzi = sp.infoAttrezzoPescata(progr); //estrae l'attrezzo di pesca utilizzato
            }
            catch (Exception e)
            {
                Log.LogWrite(e.Message, Log.logType.error);
                throw new Exception("Errore durante il recupero dell' attrezzo utilizzato durante l'Operazione di Pesca. ");
            }
            return catalogoAttrezzi;
        }

        /// <summary>
        /// Derives or checks the three area codes. An empty box is filled automatically from the
        /// coordinates, and a non-empty box is checked against the code tables. The GSA and GFCM
        /// steps, and the FAO/GSA pairing check, run only when the FAO zone lies in the
        /// Mediterranean. Returns false, after showing a message, at the first code that cannot be
        /// set.
        /// </summary>
        private Boolean calculateAree()
        {
            try
            {
                // The wait cursor is restored by the finally block on every exit, including each
                // early return.
                Mouse.OverrideCursor = Cursors.Wait;
                String controlloCoordinate = Utility_di_validazione.checkCorrettezzaCoordinateNew(tbGradiLat, tbMinutiLat, tbSecondiLat, cbLat, tbGradiLong, tbMinutiLong, tbSecondiLong, cbLong);
                // Clearing the fields first means that, outside the Mediterranean, the method
                // returns true with areaGSA and areaGFCM left empty, and those empty values are
                // what Conferma saves.
                areaGSA = "";
                areaGFCM = "";
                zonaFao = "";
                textBoxZonaFao.Visibility = Visibility.Visible;
                listBoxSuggestionsFAO.Visibility = Visibility.Collapsed;

                textBoxCodideGSA.Visibility = Visibility.Visible;
                listBoxSuggestionsGSA.Visibility = Visibility.Collapsed;

                textBoxCodiceGFCM.Visibility = Visibility.Visible;
                listBoxSuggestionsGFCM.Visibility = Visibility.Collapsed;

                // The coordinates are checked again here because calcolaAree_Click can call this
                // method without going through verificaDatiInseriti.
                if (!Utility_di_validazione.isEmpty(controlloCoordinate))
                {
                    MessageBoxEx.Show(controlloCoordinate, "Errore");
                    return false;
                }

                //primo tentativo di calcolo della zona FAO. Responsabilità di GDOMA
                if (textBoxZonaFao.Text.Equals(""))
                {
                    // The coordinate string is built in the same order as LT/LG in Conferma, for
                    // example "410530N". A null result from the lookup is turned into an empty
                    // string so the check below can see it.
                    zonaFao = new DL_PUNTI().getFAOFromCoordinates(tbGradiLat.Text + tbMinutiLat.Text + tbSecondiLat.Text + cbLat.Text, tbGradiLong.Text + tbMinutiLong.Text + tbSecondiLong.Text + cbLong.Text);
                    if (zonaFao == null)
                        zonaFao = "";
                    textBoxZonaFao.Text = zonaFao;
                }
                else //se non è stato da GDOMA, il campo relativo alla zona FAO sarà gestito manualmente dall'utente
                {
                    if (!verificaZonaFAO(textBoxZonaFao.Text))
                    {
                        Mouse.OverrideCursor = Cursors.Arrow;
                        MessageBoxEx.Show("Inserire una Zona FAO valida.", "Errore Zona FAO");
                        textBoxZonaFao.Text = "";
                        textBoxZonaFao.Focus();
                        return false;
                    }
                    else
                    {
                        zonaFao = textBoxZonaFao.Text;
                    }
                }
                // Still empty after the automatic attempt, so the box is enabled for manual entry.
                // The next run will then validate what the user typed instead of computing it.
                if (textBoxZonaFao.Text.Equals(""))
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    MessageBoxEx.Show("Impossibile rilevare automaticamente la Zona FAO inserirla manualmente.", "Errore rilevazione Zona FAO");
                    textBoxZonaFao.Text = "";
                    textBoxZonaFao.Focus();
                    textBoxZonaFao.IsEnabled = true;
                    return false;
                }

                // The GSA and GFCM steps follow the same pattern as the FAO step: compute when
                // empty, validate when typed, and enable manual entry when still empty.
                if (new DL_PUNTI().inMediterraneo(zonaFao))
                {
                    //primo tentativo di calcolo della zona GSA. Responsabilità di GDOMA
                    if (textBoxCodideGSA.Text.Equals(""))
                    {
                        areaGSA = new DL_PUNTI().getGSAFromCoordinates(tbGradiLat.Text + tbMinutiLat.Text + tbSecondiLat.Text + cbLat.Text, tbGradiLong.Text + tbMinutiLong.Text + tbSecondiLong.Text + cbLong.Text);
                        if (areaGSA == null)
                        {
                            areaGSA = "";
                        }
                        textBoxCodideGSA.Text = areaGSA;
                    }
                    //se non è stato da GDOMA, il campo relativo alla zona GSA sarà gestito manualmente dall'utente
                    else
                    {
                        if (!verificaGSA(textBoxCodideGSA.Text))
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                            MessageBoxEx.Show("Inserire una GSA valida.", "Errore zona GSA");
                            textBoxCodideGSA.Text = "";
                            textBoxCodideGSA.Focus();
                            return false;
                        }
                        else
                        {
                            areaGSA = textBoxCodideGSA.Text;
                        }
                    }
                    //secondo tentativo: il campo relativo alla GSA sarà gestito manualmente dall'utente
                    if (textBoxCodideGSA.Text.Equals(""))
                    {
                        textBoxCodideGSA.IsEnabled = true;
                        textBoxCodideGSA.Focus();
                        Mouse.OverrideCursor = Cursors.Arrow;
                        MessageBoxEx.Show("Impossibile rilevare automaticamente la Zona GSA, inserirla manualmente.", "Errore rilevazione zona GSA");
                        return false;
                    }

                    // The pairing is checked on the text box values. A null DataSet and an empty
                    // first table are rejected the same way, and both boxes are enabled so the
                    // user can correct either one.
                    DL_MV2J_GSA dl = new DL_MV2J_GSA();
                    DataSet ds = dl.selectGsaFao(textBoxZonaFao.Text, textBoxCodideGSA.Text);
                    if (ds == null)
                    {
                        MessageBoxEx.Show("Errore nella combinazione Zona FAO e GSA, inserirla manualmente.", "Errore rilevazione zona FAO/GSA");
                        textBoxZonaFao.IsEnabled = true;
                        textBoxCodideGSA.IsEnabled = true;

                        return false;
                    }
                    else if (ds.Tables[0].Rows.Count == 0)
                    {
                        MessageBoxEx.Show("Errore nella combinazione Zona FAO e GSA, inserirla manualmente.", "Errore rilevazione zona FAO/GSA");
                        textBoxZonaFao.IsEnabled = true;
                        textBoxCodideGSA.IsEnabled = true;

                        return false;
                    }


                    //primo tentativo di calcolo del Rettangolo Statistico. Responsabilità di GDOMA
                    if (textBoxCodiceGFCM.Text.Equals(""))
                    {
                        // A null lookup becomes an empty string, which the check below then
                        // reports as not detected.
                        areaGFCM = new DL_PUNTI().getGFCMFromCoordinates(tbGradiLat.Text + tbMinutiLat.Text + tbSecondiLat.Text + cbLat.Text, tbGradiLong.Text + tbMinutiLong.Text + tbSecondiLong.Text + cbLong.Text);
                        if (areaGFCM == null) areaGFCM = "";
                        textBoxCodiceGFCM.Text = areaGFCM;
                    }
                    //se non è stato da GDOMA, il campo relativo alla GFCM sarà gestito manualmente dall'utente
                    else
                    {
                        if (!verificaGFCM(textBoxCodiceGFCM.Text))
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                            MessageBoxEx.Show("Inserire un Rettangolo Statistico valido.", "Errore Rettangolo Statistico");
                            textBoxCodiceGFCM.Text = "";
                            textBoxCodiceGFCM.Focus();
                            return false;
                        }
                        else
                        {
                            areaGFCM = textBoxCodiceGFCM.Text;
                        }
                    }
                    //secondo tentativo: il campo relativo alla GFCM sarà gestito manualmente dall'utente
                    if (textBoxCodiceGFCM.Text.Equals(""))
                    {
                        Mouse.OverrideCursor = Cursors.Arrow;
                        MessageBoxEx.Show("Impossibile rilevare automaticamente il Rettangolo Statistico, inserirlo manualmente.", "Errore rilevazione Rettangolo Statistico");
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
        /// Each verifica helper creates a fresh DL_MV2J_GSA and returns its answer for the typed
        /// code.
        /// </summary>
        private Boolean verificaGSA(String GSA)
        {
            DL_MV2J_GSA dl = new DL_MV2J_GSA();
            return dl.VerificaGSA(GSA);
        }

        private Boolean verificaGFCM(String GFCM)
        {
            DL_MV2J_GSA dl = new DL_MV2J_GSA();
            return dl.VerificaGFCM(GFCM);
        }

        private Boolean verificaZonaFAO(String zonaFAO)
        {
            DL_MV2J_GSA dl = new DL_MV2J_GSA();
            return dl.VerificaZonaFAO(zonaFAO);
        }

        /// <summary>
        /// The Boolean result is discarded, so the messages and the filled boxes are the only
        /// feedback from this button.
        /// </summary>
        private void calcolaAree_Click(object sender, EventArgs e)
        {
            calculateAree();
        }

        /// <summary>
        /// In correction mode the user goes back to the operations view, otherwise to the list of
        /// fishing operations.
        /// </summary>
        private void Indietro()
        {
            if (App.GB.correzione)
                ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
            else
                ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATE, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Runs only after verificaDatiInseriti and calculateAree both succeed. It rebuilds the
        /// date and coordinate strings, saves through updatePescataNoTr and opens the next view.
        /// Because it is async void and called from MessageHandler, an exception thrown after the
        /// first await is not returned to the caller.
        /// </summary>
        private async void Conferma()
        {
            if (await verificaDatiInseriti())
            {
                //CONTROLLO CALCOLO AREE
                if (!controlliAree())
                    return;

                // Uses the same Italian-culture format as verificaDatiInseriti, so the string
                // parsed below is the one that was already validated.
                String DA_TI = dataPescata.SelectedDate.Value.ToString("dd/MM/yyyy", new CultureInfo("it-IT")) + " " + tbOra.Text + ":" + tbMinuti.Text;
                String LAT_GRMMSS = tbGradiLat.Text + tbMinutiLat.Text + tbSecondiLat.Text + cbLat.Text;
                String LON_GRMMSS = tbGradiLong.Text + tbMinutiLong.Text + tbSecondiLong.Text + cbLong.Text;
                // flagPosizione becomes "1" when either rebuilt coordinate string differs from the
                // one in App.GB. It is never set back to "0" within this instance.
                if (!LAT_GRMMSS.Equals(App.GB.latitudineGradiMinSec) || !LON_GRMMSS.Equals(App.GB.longitudineGradiMinSec))
                {
                    flagPosizione = "1";
                }
                // For example, "dd/MM/yyyy 7:05" is parsed with it-IT rules into a DateTime, which
                // is what the update receives.
                DateTime dataDaTi = System.Convert.ToDateTime(DA_TI, new CultureInfo("it-IT"));

                // The GES_GER flag is read before the save and the partner flag after it. Both are
                // copied into App.GB for the views that follow.
                App.GB.codiceAttrezzo = GE;
                Boolean attrezzoGesGer = far.isPescataConAttrezzoGesGer(App.GB.progressivoPescata);
                App.GB.zonaFAOSpeciePescata = zonaFao;
                App.GB.areaGSASpeciePescata = areaGSA;

                // Empty gear fields are replaced with "0" in the boxes themselves before saving,
                // so the update always receives numeric text.
                if (Utility_di_validazione.isEmpty(numOperazioni.Text))
                    numOperazioni.Text = "0";
                if (Utility_di_validazione.isEmpty(durata.Text))
                    durata.Text = "0";

                far.updatePescataNoTr(dataDaTi, cbxLastPescata.IsChecked.Value, cbxPartner.IsChecked.Value, GE, durata.Text, numOperazioni.Text, flagGesGer, LAT_GRMMSS, LON_GRMMSS, flagPosizione, App.GB.cf, areaGSA, areaGFCM, zonaFao);
                Boolean navePartner = far.isPescataConNavePartner(App.GB.progressivoPescata);
                App.GB.isNavePartner = navePartner;
                App.GB.isAttrezzoGesGer = attrezzoGesGer;
                // A GES_GER gear takes priority: it opens the GES_GER list even when a partner
                // vessel is also set. Only when neither flag is set does the species list open.
                if (!navePartner && !attrezzoGesGer)
                    ViewState.getInstance().getViewState_STATIC(path.LISTASPECIEPESCA, "GDB", "vs=", App.GB.pagina);
                else
                {
                    if (attrezzoGesGer)
                        ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATEGESGER, "GDB", "vs=", App.GB.pagina);
                    else ViewState.getInstance().getViewState_STATIC(path.LISTAPARTNER, "GDB", "vs=", App.GB.pagina);
                }
            }
        }

        /// <summary>
        /// Set from the GES_GER column in impostaPescata and passed to the update as is.
        /// </summary>
        private Boolean flagGesGer = false;
        /// <summary>
        /// "0" unless Conferma finds that the coordinates differ from the ones in App.GB.
        /// </summary>
        private String flagPosizione = "0";

        /// <summary>
        /// A pass-through to calculateAree, returning the same result.
        /// </summary>
        private Boolean controlliAree()
        {
            if (!calculateAree())
                return false;
            return true;
        }

        /// <summary>
        /// Fills the eight coordinate inputs from the substrings that impostaPescata cut out of LT
        /// and LG.
        /// </summary>
        private void caricaLatitudineLongitudine(String gLat, String mLat, String sLat, String pLat, String gLong, String mLong, String sLong, String pLong)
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
        /// Holds the last gear-flag lookup from impostaPescata and is read nowhere else.
        /// </summary>
        private DataSet ds;
        /// <summary>
        /// Accepts a keystroke only if it is all digits and the current text with it appended stays
        /// between 0 and 23. For example, "2" then "3" gives 23 and is accepted, while "2" then "5"
        /// gives 25 and is rejected. ResetCampi runs first, so even a rejected key clears the three
        /// area codes.
        /// </summary>
        private void tbOra_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();
            Boolean controllo = false;
            String regex = "[^0-9]+";
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(regex);
            controllo = reg.IsMatch(e.Text);
            if (!controllo)
            {
                // The candidate is the existing text with the new text appended at the end,
                // whatever the caret position or selection.
                if (System.Convert.ToInt32(tbOra.Text + e.Text) > (-1) && System.Convert.ToInt32(tbOra.Text + e.Text) < 24)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same pattern as tbOra, with minutes limited to 0-59.
        /// </summary>
        private void tbMinuti_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();
            Boolean controllo = false;
            String regex = "[^0-9]+";
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(regex);
            controllo = reg.IsMatch(e.Text);
            if (!controllo)
            {
                if (System.Convert.ToInt32(tbMinuti.Text + e.Text) > (-1) && System.Convert.ToInt32(tbMinuti.Text + e.Text) < 60)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same pattern, with latitude degrees limited to 0-90. Clearing the area codes here makes
        /// calculateAree recompute them from the new position.
        /// </summary>
        private void tbGradiLat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();
            Boolean controllo = false;
            String regex = "[^0-9]+";
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(regex);
            controllo = reg.IsMatch(e.Text);
            if (!controllo)
            {
                if (System.Convert.ToInt32(tbGradiLat.Text + e.Text) > (-1) && System.Convert.ToInt32(tbGradiLat.Text + e.Text) < 91)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same pattern, with latitude minutes limited to 0-59.
        /// </summary>
        private void tbMinutiLat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();
            Boolean controllo = false;
            String regex = "[^0-9]+";
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(regex);
            controllo = reg.IsMatch(e.Text);
            if (!controllo)
            {
                if (System.Convert.ToInt32(tbMinutiLat.Text + e.Text) > (-1) && System.Convert.ToInt32(tbMinutiLat.Text + e.Text) < 60)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same pattern, with latitude seconds limited to 0-60.
        /// </summary>
        private void tbSecondiLat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();
            Boolean controllo = false;
            String regex = "[^0-9]+";
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(regex);
            controllo = reg.IsMatch(e.Text);
            if (!controllo)
            {
                if (System.Convert.ToInt32(tbSecondiLat.Text + e.Text) > (-1) && System.Convert.ToInt32(tbSecondiLat.Text + e.Text) < 61)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same pattern, with longitude degrees limited to 0-180, so up to three digits, which
        /// matches the three-character slice taken from LG.
        /// </summary>
        private void tbGradiLong_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();
            Boolean controllo = false;
            String regex = "[^0-9]+";
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(regex);
            controllo = reg.IsMatch(e.Text);
            if (!controllo)
            {
                if (System.Convert.ToInt32(tbGradiLong.Text + e.Text) > (-1) && System.Convert.ToInt32(tbGradiLong.Text + e.Text) < 181)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same pattern, with longitude minutes limited to 0-59.
        /// </summary>
        private void tbMinutiLong_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();
            Boolean controllo = false;
            String regex = "[^0-9]+";
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(regex);
            controllo = reg.IsMatch(e.Text);
            if (!controllo)
            {
                if (System.Convert.ToInt32(tbMinutiLong.Text + e.Text) > (-1) && System.Convert.ToInt32(tbMinutiLong.Text + e.Text) < 60)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same pattern, with longitude seconds limited to 0-60.
        /// </summary>
        private void tbSecondiLong_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ResetCampi();
            Boolean controllo = false;
            String regex = "[^0-9]+";
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(regex);
            controllo = reg.IsMatch(e.Text);
            if (!controllo)
            {
                if (System.Convert.ToInt32(tbSecondiLong.Text + e.Text) > (-1) && System.Convert.ToInt32(tbSecondiLong.Text + e.Text) < 61)
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        //solo numeri interi per le operazioni
        private void durata_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            //PRENDO SOLO INTERI POSITIVI
            String regex = "[^0-9]+";
            // Only non-digit input is blocked here. The length and the minimum value are enforced
            // later by verificaDatiInseriti.
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(regex);
            e.Handled = reg.IsMatch(e.Text);
        }
        //solo numeri interi per le operazioni
        private void numOperazioni_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            //PRENDO SOLO INTERI POSITIVI
            String regex = "[^0-9]+";
            // As with durata, this only filters characters and does not clear the area codes.
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(regex);
            e.Handled = reg.IsMatch(e.Text);
        }

        //METODI PER ABILITARE E DISABILITARE LA CONFERMA
        private void AbilitaConferma()
        {	
			((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            // The page's Continua button is disabled first and enabled only once every required
            // input has text. The gear fields count as required only when the panel is visible and
            // their flag is "S". Any early return therefore leaves the button disabled.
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
                if (Flag_num_operazioni == "S" && numOperazioni.Text.Length == 0)
                    return;
                if (Flag_durata == "S" && durata.Text.Length == 0)
                    return;
            }
            if (dataPescata.Text.Length == 0)
                return;

            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
        }

        /// <summary>
        /// A shared handler that rechecks the Continua state after any text change.
        /// </summary>
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        /// <summary>
        /// Picking a date from the calendar does not go through a text box, so the Continua state
        /// is rechecked here.
        /// </summary>
        private void dataPescata_CalendarClosed(object sender, RoutedEventArgs e)
        {
            AbilitaConferma();
        }        

        /// <summary>
        /// Emptying the three boxes makes the next calculateAree derive fresh codes from the
        /// coordinates, instead of validating codes that belong to the old position.
        /// </summary>
        private void ResetCampi()
        {
            textBoxCodiceGFCM.Text = "";
            textBoxCodideGSA.Text = "";
            textBoxZonaFao.Text = "";
        }

        /// <summary>
        /// Shows suggestions once at least two characters are typed. When matches exist, the list
        /// replaces the text box and takes focus. When there are none, or the text gets shorter
        /// than two characters, the text box is shown again.
        /// </summary>
        private void textBoxCodiceGFCM_TextChanged(object sender, TextChangedEventArgs e)
        {
            string query = textBoxCodiceGFCM.Text;

            if (query.Length < 2) // Se la stringa è troppo corta, nascondi i suggerimenti
            {
                listBoxSuggestionsGFCM.Visibility = Visibility.Collapsed;
                textBoxCodiceGFCM.Visibility = Visibility.Visible;
                return;
            }

            // Ottieni i suggerimenti dal database
            var suggestions = GetSuggestionsGFCM(query);

            if (suggestions.Any())
            {
                listBoxSuggestionsGFCM.ItemsSource = suggestions; // Popola la ListBox
                listBoxSuggestionsGFCM.Visibility = Visibility.Visible; // Mostra la ListBox
                textBoxCodiceGFCM.Visibility = Visibility.Collapsed;
                listBoxSuggestionsGFCM.Focus();
            }
            else
            {
                listBoxSuggestionsGFCM.Visibility = Visibility.Collapsed; // Nascondi la ListBox se non ci sono suggerimenti
                textBoxCodiceGFCM.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Opens a new SqlCe connection on every call and returns all CELLCODE values that start
        /// with the query. For example, "37" becomes the parameter "37%". The value is passed as a
        /// parameter, so the typed text is not joined into the SQL.
        /// </summary>
        private List<string> GetSuggestionsGFCM(string query)
        {
            using (var connection = new SqlCeConnection(App.GB.connstr))
            {
                connection.Open();
                using (var command = new SqlCeCommand("SELECT CELLCODE FROM MV2J_AREE_STAT WHERE CELLCODE LIKE @query", connection))
                {
                    command.Parameters.AddWithValue("@query", query + "%");
                    using (var reader = command.ExecuteReader())
                    {
                        var suggestions = new List<string>();
                        while (reader.Read())
                        {
                            suggestions.Add(reader.GetString(0));
                        }
                        return suggestions;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the chosen code into the text box and swaps the box back in. That text change
        /// runs the TextChanged handler again with the full code.
        /// </summary>
        private void listBoxSuggestionsGFCM_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listBoxSuggestionsGFCM.SelectedItem != null)
            {
                textBoxCodiceGFCM.Text = listBoxSuggestionsGFCM.SelectedItem.ToString(); // Metti la stringa selezionata nella TextBox
                listBoxSuggestionsGFCM.Visibility = Visibility.Collapsed; // Nascondi la ListBox dopo la selezione
                textBoxCodiceGFCM.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The same suggestion behaviour as the GFCM box, using the FAO code table.
        /// </summary>
        private void textBoxCodiceFAO_TextChanged(object sender, TextChangedEventArgs e)
        {
            string query = textBoxZonaFao.Text;

            if (query.Length < 2) // Se la stringa è troppo corta, nascondi i suggerimenti
            {
                listBoxSuggestionsFAO.Visibility = Visibility.Collapsed;
                textBoxZonaFao.Visibility = Visibility.Visible;
                return;
            }

            // Ottieni i suggerimenti dal database
            var suggestions = GetSuggestionsFAO(query);
            if (suggestions.Any())
            {
                listBoxSuggestionsFAO.ItemsSource = suggestions; // Popola la ListBox
                listBoxSuggestionsFAO.Visibility = Visibility.Visible; // Mostra la ListBox
                textBoxZonaFao.Visibility = Visibility.Collapsed;
                listBoxSuggestionsFAO.Focus();
            }
            else
            {
                listBoxSuggestionsFAO.Visibility = Visibility.Collapsed; // Nascondi la ListBox se non ci sono suggerimenti
                textBoxZonaFao.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The same suggestion behaviour, using the GSA code table.
        /// </summary>
        private void textBoxCodiceGSA_TextChanged(object sender, TextChangedEventArgs e)
        {
            string query = textBoxCodideGSA.Text;

            if (query.Length < 2) // Se la stringa è troppo corta, nascondi i suggerimenti
            {
                listBoxSuggestionsGSA.Visibility = Visibility.Collapsed;
                textBoxCodideGSA.Visibility = Visibility.Visible;
                return;
            }

            // Ottieni i suggerimenti dal database
            var suggestions = GetSuggestionsGSA(query);

            if (suggestions.Any())
            {
                listBoxSuggestionsGSA.ItemsSource = suggestions; // Popola la ListBox
                listBoxSuggestionsGSA.Visibility = Visibility.Visible; // Mostra la ListBox
                textBoxCodideGSA.Visibility = Visibility.Collapsed;
                listBoxSuggestionsGSA.Focus();
            }
            else
            {
                listBoxSuggestionsGSA.Visibility = Visibility.Collapsed; // Nascondi la ListBox se non ci sono suggerimenti
                textBoxCodideGSA.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Copies the chosen FAO code into the box and swaps the box back in, as the GFCM selection
        /// does.
        /// </summary>
        private void listBoxSuggestionsFAO_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listBoxSuggestionsFAO.SelectedItem != null)
            {
                textBoxZonaFao.Text = listBoxSuggestionsFAO.SelectedItem.ToString(); // Metti la stringa selezionata nella TextBox
                listBoxSuggestionsFAO.Visibility = Visibility.Collapsed; // Nascondi la ListBox dopo la selezione
                textBoxZonaFao.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Prefix search on the FAO code table, with the same pattern as GetSuggestionsGFCM.
        /// </summary>
        private List<string> GetSuggestionsFAO(string query)
        {
            using (var connection = new SqlCeConnection(App.GB.connstr))
            {
                connection.Open();
                using (var command = new SqlCeCommand("SELECT CODICE FROM MV2J_FAO WHERE CODICE LIKE @query", connection))
                {
                    command.Parameters.AddWithValue("@query", query + "%");
                    using (var reader = command.ExecuteReader())
                    {
                        var suggestions = new List<string>();
                        while (reader.Read())
                        {
                            suggestions.Add(reader.GetString(0));
                        }
                        return suggestions;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the chosen GSA code into the box and swaps the box back in.
        /// </summary>
        private void listBoxSuggestionsGSA_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listBoxSuggestionsGSA.SelectedItem != null)
            {
                textBoxCodideGSA.Text = listBoxSuggestionsGSA.SelectedItem.ToString(); // Metti la stringa selezionata nella TextBox
                listBoxSuggestionsGSA.Visibility = Visibility.Collapsed; // Nascondi la ListBox dopo la selezione
                textBoxCodideGSA.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Prefix search on the GSA code table, with the same pattern as GetSuggestionsGFCM.
        /// </summary>
        private List<string> GetSuggestionsGSA(string query)
        {
            using (var connection = new SqlCeConnection(App.GB.connstr))
            {
                connection.Open();
                using (var command = new SqlCeCommand("SELECT CODICE FROM MV2J_GSA WHERE CODICE LIKE @query", connection))
                {
                    command.Parameters.AddWithValue("@query", query + "%");
                    using (var reader = command.ExecuteReader())
                    {
                        var suggestions = new List<string>();
                        while (reader.Read())
                        {
                            suggestions.Add(reader.GetString(0));
                        }
                        return suggestions;
                    }
                }
            }
        }

        /// <summary>
        /// Escape hides the GSA suggestion list and shows the text box again. The handled flag
        /// stops the key from going any further.
        /// </summary>
        private void textBoxCodideGSA_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) // Controlla se il tasto premuto è ESCAPE
            {
                listBoxSuggestionsGSA.Visibility = Visibility.Collapsed; // Nascondi la ListBox
                textBoxCodideGSA.Visibility = Visibility.Visible;
                e.Handled = true; // Impedisce ulteriori elaborazioni dell'evento
            }
        }

        /// <summary>
        /// The same Escape handling for the FAO suggestions.
        /// </summary>
        private void textBoxZonaFao_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) // Controlla se il tasto premuto è ESCAPE
            {
                listBoxSuggestionsFAO.Visibility = Visibility.Collapsed; // Nascondi la ListBox
                textBoxZonaFao.Visibility = Visibility.Visible;
                e.Handled = true; // Impedisce ulteriori elaborazioni dell'evento
            }
        }

        /// <summary>
        /// The same Escape handling for the GFCM suggestions.
        /// </summary>
        private void textBoxCodiceGFCM_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) // Controlla se il tasto premuto è ESCAPE
            {
                listBoxSuggestionsGFCM.Visibility = Visibility.Collapsed; // Nascondi la ListBox
                textBoxCodiceGFCM.Visibility = Visibility.Visible;
                e.Handled = true; // Impedisce ulteriori elaborazioni dell'evento
            }
        }
    }
}
