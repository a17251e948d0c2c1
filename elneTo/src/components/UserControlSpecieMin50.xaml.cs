/*
 * Lets the user declare one species for a landing or a transhipment by picking a species, a
 * fishing gear and a whole-number weight in kilograms, and stores the result in App.GB fields for
 * the next view. Loaded chooses landing or transhipment mode from App.GB.codiceSbarco, fills the
 * recent-species list and locks the name box once a species is already known. Every edit and
 * selection reruns controlloDatiOk silently, so the main view's Continua button stays enabled only
 * while the data is valid. Continua, Indietro and the species search all navigate through
 * ViewState.getViewState_STATIC, which hands App.GB.pagina to the chosen view.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


using elneTo.core;
using elneTo.dataLayer.businessLayer;
using elneTo.businessLayer;
using System.Dynamic;
using System.Text.RegularExpressions;
using elneTo.dataLayer;

using elneTo.Resources;
using System.Windows.Threading;
using CefSharp;
using CefSharp.Wpf;
using Newtonsoft.Json;
using System.IO.Compression;
using elneTo.Views;
using System.Windows.Automation.Peers;

using System.Data;
using System.Windows.Automation.Provider;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlSpecieMin50.xaml
    /// </summary>
    public partial class UserControlSpecieMin50 : UserControl
    {
        /// <summary>
        /// Recent species rows for the current landing or transhipment, bound to listBox1 in
        /// UserControl_Loaded.
        /// </summary>
        private System.Data.DataSet ds;
        /// <summary>
        /// Becomes true in UserControl_Loaded when a landing code is present, and nothing shown
        /// here sets it back to false; it turns on the 55 kg limit and the min55kg notice.
        /// </summary>
        private Boolean motivoSbarco = false;
        public UserControlSpecieMin50()
        {
            InitializeComponent();
            // The current view state is saved so that picking a recent species in listBox1 can
            // navigate back to it.
            App.GB.BackViewState = App.GB.ViewState;
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);

            Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Specie", "", "");
            // Red marks a required field that is still empty; the focus, text and selection
            // handlers switch it to Navy once it has a value.
            tbPeso.BorderBrush = (Brush)Brushes.Red;
            tbNomeSpecie.BorderBrush = (Brush)Brushes.Red;
            cbListaAttrezzi.BorderBrush = (Brush)Brushes.Red;
        }
        #region gestione navigazione
        /// <summary>
        /// Handles commands from the main view. "Aux" is ignored, and "Unload" removes this handler
        /// from the parent page's controller, while the constructor added it to App.GB.pagina's
        /// controller.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua") { Conferma(); }
            else if (message == "Indietro") { Indietro(); }
            else if (message == "Aux") { return; }
            else if (message == "Unload") { if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler); }
        }
        #endregion
        #region Events
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The FAO/GSA area list is cleared each time the control loads, before the species and
            // weight are restored from App.GB.
            App.GB.zonaFAOAreaGSASbarcoTrasbordo.Clear();
            tbNomeSpecie.Text = App.GB.nomeSpecie;
            if (cbxSottoTaglia.SelectedIndex == -1) cbxSottoTaglia.SelectedIndex = 0;
            tbPeso.Text = App.GB.pesoSpecie;
            String tabella = "";
            String progressivo = "";
            // A non-empty landing code selects the landing table and enables landing mode;
            // otherwise the transhipment table is keyed by the transhipment progressive.
            if (!App.GB.codiceSbarco.Equals(""))
            {
                tabella = "MV2JLSPE";
                progressivo = App.GB.codiceSbarco;
                motivoSbarco = true;
            }
            else
            {
                tabella = "MV2JTSPE";
                progressivo = App.GB.progressivoTrasbordo;
            }
            ds = Utility.selectUltimeSpecie(tabella, progressivo, true);
            if (ds.Tables.Count != 0)
                listBox1.DataContext = ds;

            if (tbPeso.Text.Length > 0 && tbNomeSpecie.IsEnabled) tbNomeSpecie.Focus();
            // A species name that is already set cannot be searched or edited again until
            // cmdAnnullaSpecie clears it, so focus moves to the weight box.
            if (tbNomeSpecie.Text.Length > 0)
            {
                cmdCercaSpecie.IsEnabled = false;
                cmdCercaFAO.IsEnabled = false;
                tbNomeSpecie.IsEnabled = false;
                tbPeso.Focus();
            }
            else
            {
                tbNomeSpecie.IsEnabled = true;
                tbNomeSpecie.Focus();
            }
            if (motivoSbarco)
            {
                min55kg.Visibility = Visibility.Visible;
            }
            controlloDatiOk(false);
        }

        /// <summary>
        /// Validates in a fixed order: species code, gear code, weight as a positive integer,
        /// weight at most 10 characters, then 55 kg or less only in landing mode. The first failure
        /// returns false, and shows a message only when noMute is true. Continua is disabled on
        /// entry and enabled again only when every check passes.
        /// </summary>
        private bool controlloDatiOk(Boolean noMute)
        {
            ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            if (App.GB.codiceSpecie.Equals(""))
            {
                if (noMute) MessageBoxEx.Show("Attenzione ricercare una Specie.", "Inserimento Specie", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }
            else if (App.GB.codiceAttrezzo.Equals(""))
            {
                if (noMute) MessageBoxEx.Show("Attenzione ricercare un Attrezzo.", "Inserimento Specie", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }
            else if (!elneTo.dataLayer.businessLayer.Utility_di_validazione.ValoreInteroPositivoMaggioreDiZero(tbPeso.Text.Trim()))
            {
                if (noMute) MessageBoxEx.Show("Inserire un numero intero positivo per il Peso.", "Inserimento Specie", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }
            else if (!elneTo.dataLayer.businessLayer.Utility_di_validazione.LunghezzaTestoMax(tbPeso.Text, 10))
            {
                if (noMute) MessageBoxEx.Show("Inserire un valore numerico intero per il Peso che non superi i 10 caratteri.", "Inserimento Specie", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }

            if (motivoSbarco)
            {
                // The limit is inclusive: "55" passes, while "56" fails on a landing.
                if (Convert.ToInt32(tbPeso.Text.Trim()) > 55)
                {
                    if (noMute) MessageBoxEx.Show("Impossibile inserire una quantità superiore a kg. 55 .", "Inserimento Specie", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    return false;
                }
            }


            ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            return true;
        }

        private void cmdCercaSpecie_Click(object sender, RoutedEventArgs e)
        {

            App.GB.specieRicercaFAO = false;
            cerca();
        }
        /// <summary>
        /// Shared by both search buttons, which differ only in the specieRicercaFAO flag they store
        /// first. The weight is saved before the species search view opens so that it can be shown
        /// again on return.
        /// </summary>
        private void cerca()
        {
            App.GB.pesoSpecie = tbPeso.Text;
            if (!elneTo.dataLayer.businessLayer.Utility_di_validazione.LunghezzaTestoMin(tbNomeSpecie.Text, 2)) MessageBoxEx.Show("Inserire almeno due caratteri per la ricerca della specie", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            else
            {
                // When tonnoRosso is "1", the name is rejected if it is "BFT" in any case or
                // contains "TONNO ROSSO", for example "tonno rosso atlantico".
                if (App.GB.tonnoRosso.Equals("1") && (tbNomeSpecie.Text.ToUpper().Equals("BFT") || tbNomeSpecie.Text.ToUpper().Contains("TONNO ROSSO")))
                {
                    MessageBoxEx.Show("BFT (Tonno rosso) = Specie non consentita in aggiunta allo sbarco", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                }
                else
                {
                    App.GB.specieRicerca = tbNomeSpecie.Text;
                    App.GB.paginaPrecedente = "Dichiarazione di Specie";
                    elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.SPECIE, "GDB", "vs=", App.GB.pagina);
                }
            }
        }

        private void cmdCercaFAO_Click(object sender, RoutedEventArgs e)
        {

            App.GB.specieRicercaFAO = true;
            cerca();
        }
        private void Conferma()
        {
            Boolean sottoTaglia = false;
            // Only this exact item text, including its en dash, counts as undersized; any other
            // item gives false.
            if (cbxSottoTaglia.Text.Equals("BMS–Sottotaglia"))
            {
                sottoTaglia = true;
            }
            else
            {
                sottoTaglia = false;
            }
            // Validation runs with messages shown, and nothing is stored or navigated unless it
            // passes.
            if (controlloDatiOk(true))
            {
                // The same name, code and quantity are written both to the landing fields and to
                // the transhipment fields.
                App.GB.nomeSpec = tbNomeSpecie.Text;
                App.GB.nomeSpecieTrasbordo = tbNomeSpecie.Text;
                App.GB.codiceSpec = App.GB.codiceSpecie;
                App.GB.codiceSpecieTrasbordo = App.GB.codiceSpecie;
                App.GB.quantitaSpecie = tbPeso.Text.Trim();
                App.GB.quantitaTrasbordo = tbPeso.Text.Trim();
                App.GB.sottoTaglia = sottoTaglia;
                App.GB.flagImballaggioSpecie = ricavaFlagImballaggio(App.GB.nomeSpec);
                // faoGsaLibere is set to true before navigating to the destination view.
                App.GB.faoGsaLibere = true;
                elneTo.core.ViewState.getInstance().getViewState_STATIC(App.GB.ViewStateDestinazione, "GDB", "vs=", App.GB.pagina);
            }
        }

        /// <summary>
        /// Returns FLAG_IMBALLAGGIO from the first matching row, or "" when the query gives no
        /// table or no rows.
        /// </summary>
        private string ricavaFlagImballaggio(String nomeSpecie)
        {
            DL_MV2JSPEC dl = new DL_MV2JSPEC();
            DataSet ds;
            String flagimb = "";
            ds = dl.selectFlagImballaggio(nomeSpecie);
            if (ds.Tables.Count != 0)
            {
                if( ds.Tables[0].Rows.Count>0 ) flagimb = ds.Tables[0].Rows[0]["FLAG_IMBALLAGGIO"].ToString();
            }

            return flagimb;
        }

        private void Indietro()
        {
            // The last-species variables are reset and aggiornaSpecie is cleared before returning
            // to the page the user came from.
            elneTo.businessLayer.Utility.resettaVaribiliUltimaSpecie();
            App.GB.aggiornaSpecie = false;
            elneTo.core.ViewState.getInstance().getViewState_STATIC(App.GB.ViewStateProvenienza, "GDB", "vs=", App.GB.pagina);
        }
        private void listBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Picking a recent species copies its SN and NAME into App.GB and reloads the view
            // state saved in the constructor.
            DataRowView dr1 = (DataRowView)listBox1.SelectedItem;
            if (dr1 != null)
            {
                App.GB.codiceSpecie = dr1["SN"].ToString();
                App.GB.nomeSpecie = dr1["NAME"].ToString();
                tbNomeSpecie.Text = App.GB.nomeSpecie;
                elneTo.core.ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
            }

        }
        private void listaAttrezzi_Loaded(object sender, RoutedEventArgs e)
        {
            CaricaAttrezzi();
        }

        private void CaricaAttrezzi()
        {
            // Resetting the selection raises SelectionChanged with no item, which
            // cbListaAttrezzi_SelectionChanged ignores.
            cbListaAttrezzi.SelectedIndex = -1;
            System.Data.DataSet ds;

            ////se sbarco si possono selezionare gli attrezzi della partenza della pescata o tutti gli attrezzi
            if (!App.GB.codiceSbarco.Equals(""))
            {
                // When the checkbox is ticked, every gear except hold gear is listed; otherwise
                // only the gear from the fishing departure.
                if (TuttiGliAttrezzi.IsChecked.Value) ds = Utility.listaAttrezziNoStivaSbarco();
                else ds = Utility.listaAttrezziPartenzaPescata();

                if (ds.Tables.Count != 0)
                {
                    cbListaAttrezzi.DataContext = ds;
                }
            }
            else
            {
                // In transhipment mode, the gear chosen earlier is selected both before and after
                // the list is rebound, so it survives the new DataContext.
                if (!App.GB.codiceAttrezzo.Equals("")) cbListaAttrezzi.SelectedValue = App.GB.codiceAttrezzo;
                if (TuttiGliAttrezzi.IsChecked.Value) ds = Utility.listaAttrezziNoStivaSbarco();
                else ds = Utility.listaAttrezziPartenzaPescata();

                if (ds.Tables.Count != 0)
                {
                    cbListaAttrezzi.DataContext = ds;
                }
                if (!App.GB.codiceAttrezzo.Equals("")) cbListaAttrezzi.SelectedValue = App.GB.codiceAttrezzo;
            }

        }


        private void cbListaAttrezzi_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

           DataRowView drTemp = (DataRowView)cbListaAttrezzi.SelectedItem;
            if(drTemp == null) return;
            // The two lists name their code column differently: CODE2 for the full list and GE for
            // the departure list.
            if (TuttiGliAttrezzi.IsChecked.Value)
            {
                App.GB.codiceAttrezzo = drTemp["CODE2"].ToString();
            }
            else
            {
                App.GB.codiceAttrezzo = drTemp["GE"].ToString();
            }
            cbListaAttrezzi.BorderBrush = (Brush)Brushes.Navy;
            controlloDatiOk(false);
        }



        private void tbNomeSpecie_LostFocus(object sender, RoutedEventArgs e)
        {
            if (tbNomeSpecie.Text.Length < 2)
            {
                tbNomeSpecie.BorderBrush = (Brush)Brushes.Red;
                cmdCercaSpecie.IsEnabled = false;
                cmdCercaFAO.IsEnabled = false;
            }
            else
            {
                // While a species is being updated, a valid name still does not re-enable the
                // search buttons on losing focus, unlike in TextChanged.
                if (!App.GB.aggiornaSpecie)
                {
                    tbNomeSpecie.BorderBrush = (Brush)Brushes.Navy;
                    cmdCercaSpecie.IsEnabled = true;
                    cmdCercaFAO.IsEnabled = true;
                }

            }
            controlloDatiOk(false);

        }


        private void tbNomeSpecie_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbNomeSpecie.Text.Length < 2)
            {
                tbNomeSpecie.BorderBrush = (Brush)Brushes.Red;
                cmdCercaSpecie.IsEnabled = false;
                cmdCercaFAO.IsEnabled = false;
            }
            else
            {
                tbNomeSpecie.BorderBrush = (Brush)Brushes.Navy;
                cmdCercaSpecie.IsEnabled = true;
                cmdCercaFAO.IsEnabled = true;
            }
            controlloDatiOk(false);
        }
        private void tbPeso_LostFocus(object sender, RoutedEventArgs e)
        {
            if (tbPeso.Text.Length == 0) tbPeso.BorderBrush = (Brush)Brushes.Red;
            else tbPeso.BorderBrush = (Brush)Brushes.Navy;
            controlloDatiOk(false);


        }
        private void tbPeso_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbPeso.Text.Length == 0) tbPeso.BorderBrush = (Brush)Brushes.Red;
            else tbPeso.BorderBrush = (Brush)Brushes.Navy;
            controlloDatiOk(false);
        }
        /// <summary>
        /// Clears the chosen species so the name box can be edited and searched again.
        /// </summary>
        private void cmdAnnullaSpecie_Click(object sender, RoutedEventArgs e)
        {
            App.GB.nomeSpecie = "";
            App.GB.codiceSpecie = "";
            tbNomeSpecie.Text = "";
            tbNomeSpecie.IsReadOnly = false;
            tbNomeSpecie.IsEnabled = true;
        }
        #endregion

        private void tbPeso_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

            // Any typed text that contains a non-digit is rejected, so keyboard input into the
            // weight box can only add digits.
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }
        /// <summary>
        /// Ticking or unticking the checkbox reloads the gear list from the other source.
        /// </summary>
        private void TuttiGliAttrezzi_Click(object sender, RoutedEventArgs e)
        {
            CaricaAttrezzi();
        }
    }
}
