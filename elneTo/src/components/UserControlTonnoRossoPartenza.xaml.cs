/*
 * Drives the departure declaration screen for one species. On load it fills the gear and FAO zone
 * combo boxes and, when App.GB holds a species name, restores the stored values. The main view's
 * continue button stays enabled only while controlloDatiOk passes. Picking a FAO zone whose FA is
 * "37" loads and shows the GSA list; any other zone collapses it. Main-view messages reach
 * MessageHandler, which is subscribed in the constructor and detached on "Unload". On confirm, a
 * filled species is updated or inserted through businessLayer.Utility; with no species filled, it
 * checks whether the logbook was transmitted and offers the send view.
 */
using System;
using System.Linq;
using elneTo.businessLayer;
using System.Data;
using elneTo.core;
using System.Windows;
using elneTo.Resources;
using System.Windows.Controls;
using System.Media;
using System.Windows.Input;
using System.Text.RegularExpressions;
using elneTo.dataLayer;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlTonnoRossoPartenza.xaml
    /// </summary>
    public partial class UserControlTonnoRossoPartenza : UserControl
    {
        /// <summary>
        /// Copies of the species control's text boxes, taken in Conferma just before they are
        /// passed to the insert or update call.
        /// </summary>
        string quantitativoTotale = "";
        string numeroTotali = "";
        string quantitativoNelleReti = "";
        string numeroNelleReti = "";
        string numeroS6 = "";
        string numeroS8 = "";
        /// <summary>
        /// Set from App.GB.aggiornaSpecie on load; true makes Conferma update the departure species
        /// instead of inserting a new one.
        /// </summary>
        Boolean specieInserita = false;
        DL_MV2JDSPE specie = new DL_MV2JDSPE();
        DL_MV2JDSPE dspe = new DL_MV2JDSPE();

        /// <summary>
        /// The subscription made here lasts until MessageHandler receives "Unload", so every
        /// instance that is constructed stays attached until then.
        /// </summary>
        public UserControlTonnoRossoPartenza()
        {
            InitializeComponent();
           
            ((elneTo.Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Partenza", "CONFERMA", "");
        }

        /// <summary>
        /// Routes main-view messages: "Continua" confirms, "Indietro" goes back, "Aux" and any
        /// unknown message do nothing, and "Unload" detaches this handler.
        /// </summary>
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
                return;
            else if (message == "Unload")
            {
                // Removal with a new delegate works because C# delegates compare equal when they
                // wrap the same method on the same instance; it detaches from paginaPadre, not
                // pagina.
                if (App.GB.paginaPadre != null)
                    ((elneTo.Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
            }
        }

        /// <summary>
        /// Fills the lists before restoring values, because the restore step selects items that
        /// must already be in the combo boxes.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DataSet ds = new DL_UTILITY().selectListaAttrezzi();
            cbAttrezzo.ItemsSource = ds.Tables[0].DefaultView;
            // The gear combo shows DENOM and uses CODE2 as its value; the restore loop and
            // Conferma read the same CODE2 column.
            cbAttrezzo.DisplayMemberPath = ds.Tables[0].Columns["DENOM"].ToString();
            cbAttrezzo.SelectedValuePath = ds.Tables[0].Columns["CODE2"].ToString();

            DataSet dsZoneFAO = businessLayer.Utility.selectZoneFAO();
            popolaComboBoxFAO(cbZonaFAO, dsZoneFAO);

            ((elneTo.Views.MainView)App.GB.pagina).txtTitolo.Text = "Dichiarazione di Partenza ";
            if (App.GB.tonnoRosso.Equals("1"))
                ((elneTo.Views.MainView)App.GB.pagina).txtTitolo.Text += "Tonno Rosso";

            specieInserita = App.GB.aggiornaSpecie;
                    // Stored values are restored only when App.GB.nomeSpecie is non-empty;
                    // otherwise every field keeps its XAML default.
                    if (!string.IsNullOrEmpty(App.GB.nomeSpecie))
                    {
                        userControlSpecieTonnoRosso.wt.Text = App.GB.pesoSpecie;
                        userControlSpecieTonnoRosso.nf.Text = App.GB.quantitaSpecie;
                        userControlSpecieTonnoRosso.nq.Text = App.GB.nqPartenza;
                        userControlSpecieTonnoRosso.nb.Text = App.GB.nbPartenza;
                        userControlSpecieTonnoRosso.sizS6.Text = App.GB.s6Partenza;
                        userControlSpecieTonnoRosso.sizS8.Text = App.GB.s8Partenza;

                        // Setting the FAO value raises cbZonaFAO_SelectionChanged, which loads the
                        // GSA list, so the GSA value set next has rows to match.
                        if (!String.IsNullOrEmpty(App.GB.zonaFAOSpeciePartenza))
                            cbZonaFAO.SelectedValue = App.GB.zonaFAOSpeciePartenza;

                        if (!String.IsNullOrEmpty(App.GB.zonaGSASpeciePartenza))
                            cbZonaGSA.SelectedValue = App.GB.zonaGSASpeciePartenza;

                        idTrip.Text = App.GB.IdTripSpeciePartenza;

                        // With no stored trip ID, a prefix is built from getIdTrip: only its first
                        // three dash-separated parts are kept, plus a trailing dash, e.g.
                        // "AAA-BBB-CCC12345-11111-22222" becomes "AAA-BBB-CCC12345-".
                        if (string.IsNullOrEmpty(idTrip.Text))
                        {
                            if (!String.IsNullOrEmpty(businessLayer.Utility.getIdTrip()))
                            {

                                idTrip.Text = businessLayer.Utility.getIdTrip();

                                string[] words = idTrip.Text.Split('-');
                                idTrip.Text = string.Join("-", words.Take(3)) + "-";
                            }
                        }

                        // Selects the gear row whose CODE2 equals App.GB.codiceAttrezzo; with no
                        // match the combo stays unselected and controlloAttrezzo will stop the
                        // confirm.
                        foreach (DataRowView el in cbAttrezzo.ItemsSource)
                        {
                            if (el["CODE2"].ToString() == App.GB.codiceAttrezzo.ToString())
                            {
                                cbAttrezzo.SelectedItem = el;
                                break;
                            }
                        }
                    }
            // Silent check so the continue button matches the restored values as soon as the page
            // appears.
            controlloDatiOk(false);
        }

        /// <summary>
        /// Zones are read before validation; with no selection recuperaZona returns empty strings
        /// and recuperaZonaGSA returns null.
        /// </summary>
        void Conferma()
        {
            ZonaFAO zone = recuperaZona(cbZonaFAO);
            string zona = recuperaZonaGSA(cbZonaGSA);

            // With noMute true, a failing check shows its own warning, and nothing is saved.
            if (!controlloDatiOk(true))
            {
            }
            else
            {
                quantitativoTotale = userControlSpecieTonnoRosso.wt.Text;
                numeroTotali = userControlSpecieTonnoRosso.nf.Text;
                quantitativoNelleReti = userControlSpecieTonnoRosso.nq.Text;
                numeroNelleReti = userControlSpecieTonnoRosso.nb.Text;
                numeroS6 = userControlSpecieTonnoRosso.sizS6.Text;
                numeroS8 = userControlSpecieTonnoRosso.sizS8.Text;

                // The save path runs only when the species control holds data; an empty control
                // leads to the transmission check instead.
                if (!userControlSpecieTonnoRosso.isEmpty())
                {
                    //// incominciare ad inserire la specie solo se sono state compilate quelle su WT e Nf
                    if (userControlSpecieTonnoRosso.controlloDatiOk(false) && controlloAttrezzo())
                    {
                        // validaCampi shows its own warning, so returning here leaves the user on
                        // the page with nothing saved.
                        if (!validaCampi(zone.getFa(), zona))
                        {
                            return;
                        }

                        // SelectedItem is non-null here because controlloAttrezzo has just passed.
                        DataRowView row = (DataRowView)cbAttrezzo.SelectedItem;
                        if (specieInserita)
                        {                            
                            businessLayer.Utility.updateSpeciePartenza(App.GB.codicePartenza, "BFT", quantitativoTotale, numeroTotali, quantitativoNelleReti, numeroNelleReti, numeroS6, numeroS8, row["CODE2"].ToString(), false, zone.getCodice(), zona, idTrip.Text);
                        }
                        else
                        {
                            businessLayer.Utility.insertSpeciePartenza(App.GB.ir, App.GB.codicePartenza, "BFT", quantitativoTotale,
                                numeroTotali, null, null, quantitativoNelleReti, numeroNelleReti, row["CODE2"].ToString(), "EST",
                                numeroS6, numeroS8, false, zone.getCodice(), zona, idTrip.Text);
                        }
                        // After either save, the view moves to the departure species list.
                        ViewState.getInstance().getViewState_STATIC(path.LISTASPECIEPARTENZA, "GDB", "vs=", App.GB.pagina);
                    
                    }
                } else {
                    // With no species entered, the user can continue only after transmission; OK
                    // opens the send view, and Cancel or an already transmitted logbook does
                    // nothing.
                    if (!businessLayer.Utility.isTrasmesso())
                    {
                        MessageBoxResult result = MessageBoxEx.Show("Impossibile continuare se non si è inviato e trasmesso il Giornale di Bordo con la 'Dichiarazione di Partenza'.", "Invio Dichiarazione", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, TextAlignment.Center, "INVIA");
                        if (result == MessageBoxResult.OK)
                        {
                            ViewState.getInstance().getViewState_STATIC(path.INVIO, "GDB", "vs=", App.GB.pagina);
                        } else
                        {
                        }
                    } else
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Returns to whatever view App.GB.BackViewState names.
        /// </summary>
        void Indietro()
        {
            ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Shows a warning and returns false when no gear is selected; otherwise it returns true.
        /// </summary>
        bool controlloAttrezzo()
        {
            DataRowView attrezzo = (DataRowView)cbAttrezzo.SelectedItem;
            if (attrezzo == null)
            {
                MessageBoxEx.Show("Selezionare un attrezzo con il quale è stato pescato il Tonno Rosso", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Disables the continue button first and re-enables it only in the last branch, so any
        /// failing check leaves it off. Checks run in order: species data, FAO zone, GSA when its
        /// area is visible, then the trip ID. With noMute false the warnings are suppressed, and
        /// since the ID test is joined with noMute, the ID format is enforced only when noMute is
        /// true.
        /// </summary>
        bool controlloDatiOk(Boolean noMute)
        {
            ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = false;

            // An empty species control fails without any message, even when noMute is true.
            if (userControlSpecieTonnoRosso.isEmpty())
                return false;
            else if (cbZonaFAO.SelectedItem == null)
            {
                if (noMute)
                    MessageBoxEx.Show("Selezionare la zona FAO.", "Inserimento Specie", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                return false;
            }
            else if (areaGSA.Visibility == System.Windows.Visibility.Visible && cbZonaGSA.SelectedItem == null)
            {
                if (noMute)
                    MessageBoxEx.Show("Selezionare la GSA.", "Inserimento Specie", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                return false;
            }
            else if (!ValidateTextBox(idTrip.Text) & noMute)
            {
                MessageBoxEx.Show("Formato ID Viaggio non conforme. Utilizzare: AAA-BBB-CCC12345-12345-12345\"", "Inserimento Specie", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                return false;
            }
            else
            {
                ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
                return true;
            }
        }

        /// <summary>
        /// Reads CODICE from the selected FAO and GSA rows. FAO is required, and GSA is required
        /// when the FAO code contains "37". An exception is shown in a message box and leaves
        /// result at its value when it was thrown.
        /// </summary>
        bool validaCampi(string fao, string gsa)
        {
            bool result = true;

            try
            {
                string codiceFao = null;
                string codiceGsa = null;

                DataRowView rowFAO = (DataRowView)cbZonaFAO.SelectedItem;
                if (rowFAO != null && !string.IsNullOrWhiteSpace(rowFAO["CODICE"].ToString()))
                {
                    codiceFao = rowFAO["CODICE"].ToString();
                }

                DataRowView rowGSA = (DataRowView)cbZonaGSA.SelectedItem;
                if (rowGSA != null && !string.IsNullOrWhiteSpace(rowGSA["CODICE"].ToString()))
                {
                    codiceGsa = rowGSA["CODICE"].ToString();
                }

                if (dataLayer.businessLayer.Utility_di_validazione.isEmpty(codiceFao))
                {

                    MessageBoxEx.Show("Il campo zona FAO è obbligatorio.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);

                    result = false;
                }
                else
                {
                    // Contains matches "37" anywhere in the code string, not only an exact "37".
                    if (codiceFao.Contains("37"))
                    { 
                        if (dataLayer.businessLayer.Utility_di_validazione.isEmpty(codiceGsa))
                        {

                            MessageBoxEx.Show("Il campo GSA è obbligatorio.", "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);

                            result = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nei campi inseriti.\nErrore:" + ex.Message, "Trasbordo", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }

            return result;
        }

        bool ValidateTextBox(string input)
        {
            // Requires three groups of three capital letters, the third followed by 5 to 9 digits,
            // then two groups of exactly five digits, e.g. "ABC-DEF-GHI12345-00001-00002"; lower
            // case or extra characters fail.
            string pattern = "^[A-Z]{3}-[A-Z]{3}-[A-Z]{3}\\d{5,9}-\\d{5}-\\d{5}$";
            return Regex.IsMatch(input, pattern);
        }

        /// <summary>
        /// Returns the selected row's CODICE, or null when nothing is selected.
        /// </summary>
        string recuperaZonaGSA(ComboBox cb)
        {
            string gsa = null;
            DataRowView drv = (DataRowView)cb.SelectedItem;
            if (drv != null)
            {
                gsa = drv["CODICE"].ToString();
            }
            return gsa;
        }

        /// <summary>
        /// Returns the selected row's CODE, or an empty string when nothing is selected.
        /// </summary>
        string recuperaCodice(ComboBox cb)
        {
            string codice = "";
            DataRowView drv = (DataRowView)cb.SelectedItem;
            if (drv != null)
            {
                codice = drv["CODE"].ToString();
            }
            return codice;
        }

        private void popolaComboBox(ComboBox cb, DataSet ds)
        {
            cb.ItemsSource = ds.Tables[0].DefaultView;
            cb.DisplayMemberPath = ds.Tables[0].Columns["DENOM"].ToString();
            cb.SelectedValuePath = ds.Tables[0].Columns["CODE"].ToString();
        }

        /// <summary>
        /// FAO and GSA rows show DESCRIZIONE and use CODICE as their value, unlike the DENOM and
        /// CODE pair used in popolaComboBox.
        /// </summary>
        private void popolaComboBoxFAO(ComboBox cb, DataSet ds)
        {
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
        /// Only FA equal to "37" loads the GSA rows linked to the zone's CODICE and shows the area;
        /// any other FA, including no selection, hides it.
        /// </summary>
        private void cbZonaFAO_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ZonaFAO zone = recuperaZona(cbZonaFAO);
            if (zone.getFa().Equals("37"))
            {
                DL_MV2J_GSA dl = new DL_MV2J_GSA();
                DataSet ds = dl.selectJoinGsaFao(zone.getCodice());
                popolaComboBoxGSA(cbZonaGSA, ds);
                areaGSA.Visibility = Visibility.Visible;
            }
            else
            {
                areaGSA.Visibility = Visibility.Collapsed;
            }
            // Re-checks after the visibility change, because the GSA requirement depends on it.
            controlloDatiOk(false);

        }

        /// <summary>
        /// Copies the selected row's FA, SA, ID, SD, UI and CODICE columns; with no selection every
        /// value is an empty string, so callers can compare without null checks.
        /// </summary>
        ZonaFAO recuperaZona(ComboBox cb)
        {
            ZonaFAO zone = new ZonaFAO();
            DataRowView drv = (DataRowView)cb.SelectedItem;
            if (drv != null)
            {
                zone.setFa(drv["FA"].ToString());
                zone.setSa(drv["SA"].ToString());
                zone.setId(drv["ID"].ToString());
                zone.setSd(drv["SD"].ToString());
                zone.setUi(drv["UI"].ToString());
                zone.setCodice(drv["CODICE"].ToString());
            } else
            {
                zone.setFa("");
                zone.setSa("");
                zone.setId("");
                zone.setSd("");
                zone.setUi("");
                zone.setCodice("");
            }
            return zone;
        }

        private void cbZonaGSA_DropDownClosed(object sender, EventArgs e)
        {
            controlloDatiOk(false);
        }

        /// <summary>
        /// A red border marks an empty GSA selection (SelectedIndex -1), and navy marks a chosen
        /// one.
        /// </summary>
        private void cbZonaGSA_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cmb = (ComboBox)sender;
            int pos = cmb.SelectedIndex;
            if (pos < 0)
                cmb.BorderBrush = System.Windows.Media.Brushes.Red;
            else
                cmb.BorderBrush = System.Windows.Media.Brushes.Navy;

            controlloDatiOk(false);
        }

        private void idTrip_LostFocus(object sender, RoutedEventArgs e)
        {
            controlloDatiOk(false);
        }

        private void idTrip_TextChanged(object sender, TextChangedEventArgs e)
        {
            controlloDatiOk(false);
        }

        /// <summary>
        /// PreviewTextInput fires before the typed text reaches the box, so this check sees the old
        /// text; TextChanged repeats it with the new value.
        /// </summary>
        private void idTrip_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            controlloDatiOk(false);
        }

        /// <summary>
        /// Holds the six columns of a FAO zone row; this control reads only fa and codice.
        /// </summary>
        private class ZonaFAO
        {
            string fa;

            string sa;

            string sd;

            string id;

            string ui;

            string codice;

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
    }
}
