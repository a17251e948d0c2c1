/*
 * Lets the user record a position at sea and queues it through far.insertNuovaPescataNoTr. On load
 * the control fills the time, date and coordinates from values kept in App.GB, enables editing
 * only for whitelisted users or in pregresso mode, then evaluates the confirm button. Every field
 * change calls AbilitaConferma again, which enables the main view's Continua button only when all
 * fields are filled. A "Continua" message runs Conferma, which validates through
 * verificaDatiInseriti, rebuilds the coordinate strings, sets flagPosizione when they differ from
 * the stored ones, and reads the gear of the latest departure. It then derives the FAO, GSA and
 * GFCM areas and inserts the record, treating an empty returned progressive as failure.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using elneTo.core;
using System.Globalization;
using elneTo.Views;
using elneTo.Resources;
using elneTo.businessLayer;
using elneTo.dataLayer;
using System.Threading.Tasks;
using elneTo.dataLayer.businessLayer;
using System.Data;

namespace elneTo.components
{
    public partial class UserControlPosizioneDodici : UserControl
    {
        /// <summary>
        /// Created in the constructor and used only by Conferma for the insert.
        /// </summary>
        private DL_MV2J_FAR far;
        /// <summary>
        /// Becomes "1" when the typed coordinates differ from the stored ones. Nothing sets it back
        /// to "0", so a retry after a failed insert keeps "1".
        /// </summary>
        private string flagPosizione = "0";
        public string zonaFao;

        public UserControlPosizioneDodici()
        {
            InitializeComponent();
            
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<String>(MessageHandler);

            Webpart.SetupPagina(true, false, false, true, false, true, "", "Dichiarazione di posizione in mare", "CONFERMA", "");
            far = new DL_MV2J_FAR();

            DL_MV2J_DEP dep = new DL_MV2J_DEP();
            dep.isPartito(App.GB.tonnoRosso);
        }

        public void MessageHandler(string message)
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
                
            }
            else if (message == "Unload")
            {
                if (App.GB.paginaPadre != null)
                    ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<String>(MessageHandler);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            lblGMT.Content = App.GB.GMT_DEP;

            // In pregresso mode time and date are not prefilled from the GPS values and are left
            // for the user to enter.
            if (!App.GB.pregressoViaggioAbilitato)
            {
                tbOra.Text = App.GB.gpsLocalTimeOra;
                tbMinuti.Text = App.GB.gpsLocalTimeMinuti;
                dataPescata.SelectedDate = App.GB.gpsLocalData;
            }

            // All eight coordinate parts and both combined strings must be non-empty to prefill;
            // the orientations are not tested. In any other case the hemispheres default to N and
            // E.
            if (!App.GB.latitudineGradiMinSec.Equals("") && !App.GB.longitudineGradiMinSec.Equals("") && !App.GB.gradiLat.Equals("") && !App.GB.minutiLat.Equals("") && !App.GB.secondiLat.Equals("") && !App.GB.gradiLong.Equals("") && !App.GB.minutiLong.Equals("") && !App.GB.secondiLong.Equals(""))
            {                
                caricaLatitudineLongitudine(App.GB.gradiLat, App.GB.minutiLat, App.GB.secondiLat, App.GB.orientLat,
                                            App.GB.gradiLong, App.GB.minutiLong, App.GB.secondiLong, App.GB.orientLong);
            }
            else
            {
                cbLat.Text = "N";
                cbLong.Text = "E";
            }

            // Runs after the fields are filled, so a fully prefilled position enables confirm
            // straight away.
            AbilitaControlliWhiteList();
            AbilitaConferma();
        }

        private void AbilitaControlliWhiteList()
        {
            // Fields are editable only when abilitazioneInWhiteList is exactly "S" or pregresso
            // mode is on; otherwise the prefilled values stay read-only.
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

        private void Indietro()
        {
            // Returns to whatever view the previous page stored in BackViewState.
            ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
        }

        private async void Conferma()
        {
            // Every exit path of this method sets the cursor back to Arrow, including the
            // validation failure and the catch.
            Mouse.OverrideCursor = Cursors.Wait;

            // Awaited because validation can show dialogs and, in pregresso mode, runs an async
            // date check.
            if (await verificaDatiInseriti())
            {
                // Parts are joined with no separators: degrees "41", minutes "53", seconds "24"
                // and "N" give "415324N". The comparison below only matches stored values built
                // the same way.
                string latitudineGradiMinSec = tbGradiLat.Text + tbMinutiLat.Text + tbSecondiLat.Text + cbLat.Text;
                string longitudineGradiMinSec = tbGradiLong.Text + tbMinutiLong.Text + tbSecondiLong.Text + cbLong.Text;
                if (!latitudineGradiMinSec.Equals(App.GB.latitudineGradiMinSec) || !longitudineGradiMinSec.Equals(App.GB.longitudineGradiMinSec))
                {
                    flagPosizione = "1";
                }

                // Joins the chosen date with the hour and minute text; text that it-IT parsing
                // rejects throws inside the try and ends as a failed insert.
                string da_ti = dataPescata.SelectedDate.Value.ToString("dd/MM/yyyy", new CultureInfo("it-IT")) + " " + tbOra.Text + ":" + tbMinuti.Text;            
                DateTime daTi;
                string GE;
                try
                {
                    daTi = Convert.ToDateTime(da_ti, new CultureInfo("it-IT"));
                    // maxProgr picks the latest departure for the current tonnoRosso value, and
                    // its gears are read from that departure.
                    DataSet dsDgea = new DL_MV2JDGEA().selectAttrezzi(Utility.maxProgr(App.GB.tonnoRosso, App.GB.tabellaPartenza, "" ).ToString());
                    // Takes the gear of the first row for the latest departure; an empty result is
                    // reported as a failed insert.
                    GE = dsDgea.Tables[0].Rows[0]["PROGR_GEA"].ToString();
                }
                catch (Exception)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    MessageBoxEx.Show("Inserimento della 'Posizione in mare' fallita!", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                    return;
                }

                // The three area lookups get the same joined strings that were built for latitude
                // and longitude above.
                string zonaFAO = new DL_PUNTI().getFAOFromCoordinates(tbGradiLat.Text + tbMinutiLat.Text + tbSecondiLat.Text + cbLat.Text, tbGradiLong.Text + tbMinutiLong.Text + tbSecondiLong.Text + cbLong.Text);
                string areaGSA = new DL_PUNTI().getGSAFromCoordinates(tbGradiLat.Text + tbMinutiLat.Text + tbSecondiLat.Text + cbLat.Text, tbGradiLong.Text + tbMinutiLong.Text + tbSecondiLong.Text + cbLong.Text);
                string areaGFCM = new DL_PUNTI().getGFCMFromCoordinates(tbGradiLat.Text + tbMinutiLat.Text + tbSecondiLat.Text + cbLat.Text, tbGradiLong.Text + tbMinutiLong.Text + tbSecondiLong.Text + cbLong.Text); 
                
                // tonnoRosso is passed as true only when it equals "1". The returned progressive
                // is kept in App.GB and doubles as the success signal.
                App.GB.progressivoPescata = far.insertNuovaPescataNoTr(App.GB.ir, daTi, 
                                                                       "", false, "", App.GB.cf, (App.GB.tonnoRosso.Equals("1") ? true: false),
                                                                       false, GE, "", "", latitudineGradiMinSec, longitudineGradiMinSec, flagPosizione, areaGSA, areaGFCM, zonaFAO, true, "SI");


                Mouse.OverrideCursor = Cursors.Arrow;
                // An empty progressive means the insert failed; the control then stays open so the
                // user can try again.
                if (!App.GB.progressivoPescata.Equals(""))
                {
                    MessageBoxEx.Show("Dichiarazione della 'Posizione in mare' inserita nella coda d'invio", "Posizione in mare", MessageBoxButton.OK, MessageBoxImage.Information, TextAlignment.Center);
                    ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
                }
                else
                {
                    MessageBoxEx.Show("Inserimento della 'Posizione in mare' fallita!", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                }
            }
            else
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Disables Continua first and re-enables it only after every check passes, so any early
        /// return leaves it disabled. Callers in this control ignore the returned bool.
        /// </summary>
        private bool AbilitaConferma()
        {
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;

            if (tbGradiLat.Text =="")
                return false;

            if (tbGradiLong.Text == "")
                return false;

            if (tbMinuti.Text == "")
                return false;

            if (tbMinutiLat.Text == "")
                return false;

            if (tbMinutiLong.Text == "")
                return false;

            if (tbOra.Text == "")
                return false;

            if (tbSecondiLat.Text == "")
                return false;

            if (tbSecondiLong.Text == "")
                return false;

            // The hemisphere combos count only when an item is selected, not merely when they hold
            // text.
            if (cbLat.SelectedIndex == -1)
                return false;

            if (cbLong.SelectedIndex == -1)
                return false;

            // Tests the DatePicker's text, not SelectedDate.
            if (dataPescata.Text.Length == 0)
                return false;

            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            return true;
        }

        private async Task<bool> verificaDatiInseriti()
        {
            string datetimeValue = dataPescata.SelectedDate.Value.ToString("dd/MM/yyyy", new CultureInfo("it-IT")) + " " + tbOra.Text + ":" + tbMinuti.Text;

            // Returns an error text, and an empty result means the coordinates passed.
            string controlloCoordinate = dataLayer.businessLayer.Utility_di_validazione.verificaCoordinateAree(tbGradiLat,
                                                                                                               tbMinutiLat,
                                                                                                               tbSecondiLat,
                                                                                                               cbLat,
                                                                                                               tbGradiLong,
                                                                                                               tbMinutiLong,
                                                                                                               tbSecondiLong,
                                                                                                               cbLong);
            if (!Utility_di_validazione.isEmpty(controlloCoordinate))
            {
                MessageBoxEx.Show(controlloCoordinate, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                return false;
            }

            string id_viaggio = Utility.getIdTrip();
            // A time before the trip's departure is rejected, and the message shows the
            // departure's latest date.
            if (Utility.isDataMinore("", datetimeValue, App.GB.tabellaPartenza, id_viaggio))
            {
                MessageBoxEx.Show("Inserire una data successiva alla Partenza già compilata: " + Utility.selectDataMax("", App.GB.tabellaPartenza, id_viaggio).ToString(), "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                return false;
            }

            // The time must be earlier than the return date; a time equal to or after it is
            // rejected.
            if (!Utility.isDataMinore("", datetimeValue, App.GB.tabellaRientro, id_viaggio))
            {
                MessageBoxEx.Show("Inserire una data precedente al Rientro già compilato: " + Utility.selectDataMax("", App.GB.tabellaRientro, id_viaggio).ToString(), "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                return false;
            }

            // Pregresso mode delegates the check with the "RTP" code. Otherwise a gap of more than
            // 24 hours from the system time asks for confirmation, and that prompt is skipped when
            // App.GB.correzione is set.
            if (App.GB.pregressoViaggioAbilitato)
            {
                if (!await Utility.isDataInPregresso(datetimeValue, "RTP", true))
                    return false;
            }
            else
            {
                if (!Utility_di_validazione.isMaggioreMinore24hDataOraOdierna(datetimeValue).Equals("") && !App.GB.correzione)
                {
                    if (MessageBoxEx.Show("La data impostata ha un valore che differisce di più di 24 ore da quella di sistema, continuare?", "Verifica dati di Partenza", MessageBoxButton.YesNo, MessageBoxImage.Warning, TextAlignment.Center) == MessageBoxResult.No)
                        return false;
                }
            }

            return true;
        }

        private void caricaLatitudineLongitudine(string gLat, string mLat, string sLat, string pLat,
                                                 string gLong, string mLong, string sLong, string pLong)
        {
            // In pregresso mode stored coordinates are never loaded. Because Loaded then also
            // skips its N/E defaults, the combos keep their initial state.
            if (App.GB.pregressoViaggioAbilitato)
                return;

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
        /// Each text or selection handler below re-evaluates the confirm button, so its state
        /// follows every edit.
        /// </summary>
        private void tbGradiLat_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void tbMinutiLat_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void tbSecondiLat_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void tbGradiLong_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void tbSecondiLong_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void tbOra_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void tbMinuti_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        /// <summary>
        /// A hemisphere change is picked up only when the dropdown closes.
        /// </summary>
        private void cbLat_DropDownClosed(object sender, EventArgs e)
        {
            AbilitaConferma();
        }

        private void cbLong_DropDownClosed(object sender, EventArgs e)
        {
            AbilitaConferma();
        }

        private void tbMinutiLong_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        /// <summary>
        /// A date change is picked up only when the calendar popup closes.
        /// </summary>
        private void dataPescata_CalendarClosed(object sender, RoutedEventArgs e)
        {
            AbilitaConferma();
        }
    }
}
