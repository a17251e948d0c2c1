/*
 * Lets the user build the list of species and quantities for the transfer keyed by
 * App.GB.codiceTrasferimento. The species and gear combos are filled on load. The add button
 * validates through controlloDatiOk and then either inserts a new row or adds to the stored
 * weight, and afterwards reloads the list and the species combo. Delete removes the selected row
 * after confirmation. "Continua" and "Indietro" arrive from MainView through MessageHandler, and
 * both Conferma and Indietro refuse to leave while the list is empty.
 */
using System;
using System.CodeDom.Compiler;
using System.Data;
using System.Diagnostics.CodeAnalysis;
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

namespace elneTo.components
{
    /// <summary>
    ///     Logica di interazione per UserControlNaveRiceventeTrasferimento.xaml
    /// </summary>
    public partial class UserControlNaveRiceventeTrasferimento : UserControl
    {
        /// <summary>
        /// One data-layer instance is shared by list loading, adding and deleting, and every call
        /// is keyed by App.GB.codiceTrasferimento.
        /// </summary>
        private readonly DL_MV2JRSPE rspe = new DL_MV2JRSPE();

        public UserControlNaveRiceventeTrasferimento()
        {
            // The handler stays subscribed until an "Unload" message arrives.
            InitializeComponent();

            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;

            // The two SetupPagina calls differ only in the first flag: false in correction mode,
            // true otherwise.
            if (App.GB.correzione) Webpart.SetupPagina(false, true, true, true, false, false, "", "Dichiarazione di Trasferimento", "", "");
            else
            Webpart.SetupPagina(true, true, true, true, false, false, "", "Dichiarazione di Trasferimento", "", "");
        }

        /// <summary>
        /// Dispatches on an exact string match; "Aux" and unrecognised messages do nothing.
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
            {
                return;
            }
            else if (message == "Unload")
            {
                // Unsubscribes from the controller of paginaPadre, and only when paginaPadre is
                // set.
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        /// <summary>
        /// Fills both combos: species show NAME and select by CODE, gear shows DENOM and selects by
        /// CODE2. The species combo is filled only when the query returns a table, while the gear
        /// combo reads table 0 without a check.
        /// </summary>
        private void cbSpecie_Loaded(object sender, RoutedEventArgs e)
        {
            var dlCodSpec = new DL_MV2JSPEC();
            var dsCodSpec = dlCodSpec.select();
            if (dsCodSpec.Tables.Count != 0)
            {
                cbSpecie.ItemsSource = dsCodSpec.Tables[0].DefaultView;
                cbSpecie.DisplayMemberPath = dsCodSpec.Tables[0].Columns["NAME"].ToString();
                cbSpecie.SelectedValuePath = dsCodSpec.Tables[0].Columns["CODE"].ToString();
            }

            var dsAttrezzi = new DL_UTILITY().selectListaAttrezzi();
            cbAttrezzo.ItemsSource = dsAttrezzi.Tables[0].DefaultView;
            cbAttrezzo.DisplayMemberPath = dsAttrezzi.Tables[0].Columns["DENOM"].ToString();
            cbAttrezzo.SelectedValuePath = dsAttrezzi.Tables[0].Columns["CODE2"].ToString();
        }

        private void listaSpecieTrasferite_Loaded(object sender, RoutedEventArgs e)
        {
            caricaListaTrasferimento();
        }

        /// <summary>
        /// Binds the whole DataSet as the list's DataContext. Continua is only ever enabled here,
        /// never disabled, so Conferma and Indietro still check HasItems themselves.
        /// </summary>
        private void caricaListaTrasferimento()
        {
            //DL_MV2JRSPE.select() Viene utilizzato per caricare la lista delle specie da trasferire. 
            var ds = rspe.select(App.GB.codiceTrasferimento);
            if (ds.Tables.Count != 0)
                listaSpecieTrasferite.DataContext = ds;

            if (listaSpecieTrasferite.HasItems)
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
        }

        private void buttonTrasferimento_Click(object sender, RoutedEventArgs e)
        {
            if (controlloDatiOk())
            {
                var rowView = (DataRowView)cbAttrezzo.SelectedItem;

                var latitudineGradiMinSec = "";
                var longitudineGradiMinSec = "";

                // Positions are built only when all eight global parts are non-empty; otherwise
                // both go to the insert as empty strings. The orientation parts are not checked.
                if (!App.GB.latitudineGradiMinSec.Equals("") &&
                    !App.GB.longitudineGradiMinSec.Equals("") &&
                    !App.GB.gradiLat.Equals("") &&
                    !App.GB.minutiLat.Equals("") &&
                    !App.GB.secondiLat.Equals("") &&
                    !App.GB.gradiLong.Equals("") &&
                    !App.GB.minutiLong.Equals("") &&
                    !App.GB.secondiLong.Equals(""))
                {
                    // The parts are joined with no separator, e.g. "45" + "30" + "10" + "N" gives
                    // "453010N".
                    latitudineGradiMinSec = App.GB.gradiLat + App.GB.minutiLat + App.GB.secondiLat + App.GB.orientLat;
                    longitudineGradiMinSec = App.GB.gradiLong + App.GB.minutiLong + App.GB.secondiLong + App.GB.orientLong;
                }

                //DL_MV2JRSPE.selectPeso(String uuid, String _codSpecie) Viene utilizzata per caricare il peso relativo ad una specie.
                var quantita = rspe.selectPeso(App.GB.codiceTrasferimento, cbSpecie.SelectedValue.ToString());
                // A stored weight of 0 counts as "species not yet in this transfer": a new row
                // gets the typed quantity, the gear's CODE2 and the positions, and the other
                // arguments are null.
                if (quantita == 0)
                {
                    rspe.insert(App.GB.ir, App.GB.codiceTrasferimento, cbSpecie.SelectedValue.ToString(), qta.Text, null, null, null, null, null, rowView["CODE2"].ToString(), null, null, null, latitudineGradiMinSec,
                        longitudineGradiMinSec);
                }
                else
                {
                    // Adds the typed quantity to the stored weight, e.g. 20 stored and "15" typed
                    // are saved as "35"; Convert.ToInt32 throws on text beyond the Int32 range.
                    var nVal = Convert.ToInt32(qta.Text) + quantita;
                    //DL_MV2JRSPE.update(String uuid, String _codSpecie, String _newQuantita) Viene utilizzata per aggiornare il peso relativo ad una specie.
                    rspe.update(App.GB.codiceTrasferimento, cbSpecie.SelectedValue.ToString(), nVal.ToString());
                }

                caricaListaTrasferimento();
                // Rebuilds the species combo from a fresh query after each add, and the quantity
                // box is then cleared for the next entry.
                caricaComboBox();
                qta.Text = "";
            }
        }

        /// <summary>
        /// Returns the TOTALE of the row whose SN equals the code, among the species available for
        /// the transfer time and the bluefin flag. When several rows match, the last one wins; with
        /// no table, no rows or no match it returns 0.
        /// </summary>
        private int restituisceQuantitaABordo(String codiceSpecie)
        {
            var quantita = 0;
            var ds = Utility.specieDisponibili(App.GB.datetimeTrasferimento, App.GB.tonnoRosso);
            if (ds.Tables.Count != 0)
            {
                if (ds.Tables[0].Rows.Count != 0)
                {
                    foreach (DataRow drow in ds.Tables[0].Rows)
                        if (drow["SN"].Equals(codiceSpecie))
                            quantita = Utility.ConverteToInteger(drow["TOTALE"]);
                }
            }
            return quantita;
        }

        /// <summary>
        /// Checks run in order: species text, species selection and quantity present, then a
        /// positive numeric quantity, then a chosen gear. The first failure shows its message and
        /// returns false, so only one message appears.
        /// </summary>
        private Boolean controlloDatiOk()
        {
            // A species that was typed in but never selected is treated as a missing value.
            if ("".Equals(cbSpecie.Text) || cbSpecie.SelectedValue == null || "".Equals(qta.Text))
            {
                MessageBoxEx.Show("Inserire i valori mancanti.", "Dichiarazione di Trasferimento", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }
            if (!Utility_di_validazione.ValoreNumericoPositivo(qta.Text))
            {
                MessageBoxEx.Show("Il campo 'Quantità' deve essere numerico.", "Dichiarazione di Trasferimento", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }

            var rowView = (DataRowView)cbAttrezzo.SelectedItem;

            if (rowView == null)
            {
                MessageBoxEx.Show("Selezionare un attrezzo relativo alla specie da trasferire.", "Dichiarazione di Trasferimento", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                    TextAlignment.Center, "", "", "");
                return false;
            }

            return true;
        }

        private void buttonElimina_Click(object sender, RoutedEventArgs e)
        {
            // The row is identified by its first column (rowView[0]) within the current transfer.
            var rowView = (DataRowView)listaSpecieTrasferite.SelectedItem;

            if (rowView == null)
                MessageBoxEx.Show("Selezionare una specie.", "Dichiarazione di Trasferimento", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            else
            {
                var mbDeleteConfirmationResult = MessageBoxEx.Show("Vuoi eliminare la specie selezionata?", "Conferma", MessageBoxButton.YesNo, MessageBoxImage.Question, TextAlignment.Center, "", "", "");
                if (mbDeleteConfirmationResult == MessageBoxResult.Yes)
                {
                    rspe.delete(App.GB.codiceTrasferimento, rowView[0].ToString());
                    caricaListaTrasferimento();
                }
            }
            // Delete is disabled after every click, whatever the outcome; focusing the list
            // enables it again.
            buttonElimina.IsEnabled = false;
        }

        /// <summary>
        /// Returns to the vessel page only when at least one species is listed.
        /// </summary>
        private void Indietro()
        {
            if (listaSpecieTrasferite.HasItems)
            {
                ViewState.getInstance().getViewState_STATIC(path.NAVETRASFERIMENTO, "GDB", "vs=", App.GB.pagina);
            }
            else
            {
                MessageBoxEx.Show("E' necessario trasferire almeno una specie.", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }

        private void Conferma()
        {
            if (listaSpecieTrasferite.HasItems)
            {
                // Target page: OPERAZIONI in correction mode, otherwise DICHIARAZIONITONNOROSSO
                // when tonnoRosso is "1", otherwise DICHIARAZIONI.
                if (App.GB.correzione) ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
                else
                if (App.GB.tonnoRosso.Equals("1"))
                {
                    ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
                }
                else
                {
                    ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONI, "GDB", "vs=", App.GB.pagina);
                }
            }
            else
            {
                MessageBoxEx.Show("E' necessario trasferire almeno una specie.", "Dichiarazione di Trasferimento", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Repeats the species fill of cbSpecie_Loaded without touching the gear combo.
        /// </summary>
        private void caricaComboBox()
        {
            var dlCodSpec = new DL_MV2JSPEC();
            var dsCodSpec = dlCodSpec.select();
            if (dsCodSpec.Tables.Count != 0)
            {
                cbSpecie.ItemsSource = dsCodSpec.Tables[0].DefaultView;
                cbSpecie.DisplayMemberPath = dsCodSpec.Tables[0].Columns["NAME"].ToString();
                cbSpecie.SelectedValuePath = dsCodSpec.Tables[0].Columns["CODE"].ToString();
            }
        }

        private void listaSpecieTrasferite_GotFocus(object sender, RoutedEventArgs e)
        {
            // Delete is enabled only when the list has rows.
            if (listaSpecieTrasferite.Items.Count > 0)
            {
                buttonElimina.IsEnabled = true;
            }
        }

        private void listaSpecieTrasferite_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marks the input handled, and so drops it, when the typed text contains any
            // non-digit: "12" passes, while "1a" or "-" is rejected.
            var re = new Regex("[^0-9]+");
            e.Handled = re.IsMatch(e.Text);
        }

        private void qta_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Same digit-only rule for the quantity box, which keeps typed quantities in the form
            // that Convert.ToInt32 reads when adding.
            var re = new Regex("[^0-9]+");
            e.Handled = re.IsMatch(e.Text);
        }
    }
}
