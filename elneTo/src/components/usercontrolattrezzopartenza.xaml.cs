/*
 * Backs the window where the user adds one piece of equipment to a departure declaration, or edits
 * one already listed. On load, controlliLoad decides from the selected App.GB.codiceAttrezzo which
 * fields appear and which are required, then a silent controlloDati run sets the Continua button's
 * state. Every edit, the Trap Line checkbox and combo changes run controlloDati(true) again, so
 * the button is only enabled while every rule passes. The host page's "Continua" and "Indietro"
 * messages reach MessageHandler. Continua validates again with message boxes, then updates or
 * inserts through dgea and returns to the departure equipment list. All state between pages passes
 * through App.GB.
 */
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using elneTo.Views;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace elneTo.components
{
    using businessLayer = elneTo.dataLayer.businessLayer;
    public partial class UserControlAttrezzoPartenza : UserControl
    {
        /// <summary>
        /// Data access object for the departure equipment rows: it answers which fields the
        /// selected equipment code has and saves the row.
        /// </summary>
        private DL_MV2JFGEA fgea = new DL_MV2JFGEA();
        private DL_MV2JDGEA dgea = new DL_MV2JDGEA();
        /// <summary>
        /// Source of the mesh shape list loaded into cbTipoMaglia by PopolaCombo.
        /// </summary>
        private DL_MV2JATT2 att2 = new DL_MV2JATT2();
        private DataSet ds = new DataSet();

        /// <summary>
        /// The combo is loaded here in the constructor, before UserControl_Loaded runs.
        /// controlliLoad can then set cbTipoMaglia.SelectedValue from App.GB.tipoMaglia and find a
        /// matching item.
        /// </summary>
        public UserControlAttrezzoPartenza()
        {
            InitializeComponent();

            // Stores the current view state as the back state before this page replaces it, so the
            // host can return to where the user came from.
            App.GB.BackViewState = App.GB.ViewState;

            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;

            // Sets up the host page's buttons and title through Webpart, with "CONFERMA" as the
            // label of the forward command that later arrives here as the "Continua" message.
            Webpart.SetupPagina(
                true,
                false,
                false,
                true,
                false,
                false,
                 "", "Dichiarazione di Partenza: Attrezzi",
                "CONFERMA", ""
                );

            // The combo starts with a red border. The first controlloDati pass resets it to Navy
            // and paints it red again only if a shape is required and none is selected.
            cbTipoMaglia.BorderBrush= Brushes.Red;
            PopolaCombo();

        }

        /// <summary>
        /// Receives commands from the host MainView by string. Unknown strings and "Aux" do
        /// nothing.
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

            }
            else if (message == "Unload")
            {
                // The handler is removed from paginaPadre's control, not from the App.GB.pagina
                // control it was added to in the constructor. Nothing is removed when paginaPadre
                // is null.
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;

            }
        }


        /// <summary>
        /// Collects the field values and turns blanks into "0" for the save call. It validates with
        /// messages shown, then either updates the row being edited or inserts a new one, and
        /// navigates back to the list.
        /// </summary>
        private void Conferma()
        {

            string dimMaglie = txtDimMaglie.Text;
            string usoRete = txtLunghReti.Text;
            // Empty string when no shape is selected. It is passed to update/insert as is and is
            // not defaulted to "0".
            string tipoMaglie = recuperaCodice(cbTipoMaglia);
            string lunghAmi = txtLunghAmi.Text;
            string largAmi = txtLarghAmi.Text;

            // The "0" defaults apply only to these local copies. controlloDati reads the text
            // boxes directly, so optional blank fields still pass validation.
            if (string.IsNullOrEmpty(dimMaglie)) dimMaglie = "0";
            if (string.IsNullOrEmpty(usoRete)) usoRete = "0";
            if (string.IsNullOrEmpty(lunghAmi)) lunghAmi = "0";
            if (string.IsNullOrEmpty(largAmi)) largAmi = "0";

                // "S" or "N" flag sent to the data layer for the Trap Line checkbox.
                string usoTrapLine = "N";
            if (TrapLine.IsChecked == true)
            {
                usoTrapLine = "S";
            }
            else
            {
                // With Trap Line off, both arm fields are written as "0" so the saved row carries
                // zeros. Each assignment also fires its TextChanged handler and a silent
                // validation.
                txtLunghBraccio.Text = "0";
                txtNumTrapLine.Text = "0";
            }

            // Called with mute = false, so the first failing rule shows a message box. Nothing is
            // saved on failure, and the page stays open.
            if (controlloDati(false))
            {
                // Edit mode, set by the list page through App.GB. The flag is cleared after the
                // update so the next opening of this page starts in insert mode.
                if (App.GB.aggiornaAttrezzi == true)
                {
                    // Update is keyed by App.GB.progrAttrezzo and the equipment code. Unlike
                    // insert, it is not preceded by a duplicate check.
                    dgea.update(App.GB.progrAttrezzo, App.GB.codiceAttrezzo, dimMaglie, txtNumAmi.Text, usoRete, usoTrapLine, txtLunghBraccio.Text, txtNumTrapLine.Text, tipoMaglie, largAmi, lunghAmi);
                    App.GB.aggiornaAttrezzi = false;
                }
                else
                {
                    // Duplicate check on code, departure, mesh size, count, net length and shape.
                    // On a match only a warning is shown. Execution then falls through to the
                    // lines below, which clear the selection and return to the list.
                    if (dgea.attrezzoPresente(App.GB.codiceAttrezzo, App.GB.codicePartenza, dimMaglie, txtNumAmi.Text, usoRete, tipoMaglie))
                        MessageBoxEx.Show("Attenzione attrezzo già presente.", "Inserimento Attrezzi", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    else
                        dgea.insert(App.GB.ir, App.GB.codicePartenza, App.GB.codiceAttrezzo, dimMaglie, null, null, txtNumAmi.Text, usoRete, null, usoTrapLine, txtLunghBraccio.Text, txtNumTrapLine.Text, tipoMaglie, largAmi, lunghAmi);
                }

                // Clears the selected equipment so the next visit to this page starts with no
                // code. controlloDati then fails at its first check until a search is made.
                App.GB.nomeAttrezzo = "";
                App.GB.codiceAttrezzo = "";
                ViewState.getInstance().getViewState_STATIC(path.LISTAATTREZZIPARTENZA, "GDB", "vs=", App.GB.pagina);
            }

        }

        /// <summary>
        /// Leaves without saving. Clearing the edit flag and the code keeps the next visit from
        /// reopening in edit mode with stale data.
        /// </summary>
        private void Indietro()
        {
            App.GB.aggiornaAttrezzi = false;
            App.GB.codiceAttrezzo = "";
            ViewState.getInstance().getViewState_STATIC(path.LISTAATTREZZIPARTENZA, "GDB", "vs=", App.GB.pagina);
        }


        /// <summary>
        /// Fills the mesh shape combo and leaves it with no selection. An empty DataSet throws, and
        /// because this runs in the constructor, the page cannot be built.
        /// </summary>
        private void PopolaCombo()
        {
            DataSet dsForme = att2.selectShape();

            if (dsForme.Tables.Count != 0)
            {
                popolaComboBox(cbTipoMaglia, dsForme);
                cbTipoMaglia.SelectedIndex = -1;
            }
            else
            {
                throw new Exception("Errore durante il recupero delle informazioni sulle forme delle maglie");
            }
        }

        /// <summary>
        /// Binds the combo to the first table's default view, showing the DENOM column and using
        /// CODE as the selected value. The code reads the column names through the DataColumn
        /// objects, so a missing column gives a null reference here.
        /// </summary>
        private void popolaComboBox(ComboBox cb, DataSet ds)
        {
            cb.ItemsSource = ds.Tables[0].DefaultView;
            cb.DisplayMemberPath = ds.Tables[0].Columns["DENOM"].ToString();
            cb.SelectedValuePath = ds.Tables[0].Columns["CODE"].ToString();

        }
        /// <summary>
        /// Returns the CODE of the selected row, or "" when nothing is selected. controlloDati
        /// treats "" as a missing shape.
        /// </summary>
        private string recuperaCodice(ComboBox cb)
        {
            string controlloCombo ="";

            if (((DataRowView)cb.SelectedItem) != null)
            {
                controlloCombo = (((DataRowView)cb.SelectedItem))["CODE"].ToString();

            }
            return controlloCombo;
        }


        /// <summary>
        /// Starts an equipment search. The text needs at least two characters. The App.GB flags
        /// tell the ATTREZZO page that the search came from a departure (not a species search) and
        /// which text to look for, then the view switches to that page.
        /// </summary>
        private void cmdCerca_Click(object sender, RoutedEventArgs e)
        {
            if (!businessLayer.Utility_di_validazione.LunghezzaTestoMin(textBox4.Text, 2))
                MessageBoxEx.Show("Inserire almeno due caratteri per la ricerca dell'attrezzo.", "Inserimento Attrezzi", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            else
            {
                App.GB.paginaPrecedente = "Partenza";
                App.GB.flagAttrezzi = "Attrezzo";
                App.GB.attrezzoRicerca = textBox4.Text;
                App.GB.cercaAttrezzoPartenza = true;
                App.GB.cercaAttrezzoSpeciePartenza = false;
                ViewState.getInstance().getViewState_STATIC(path.ATTREZZO, "GDB", "vs=", App.GB.pagina);
            }
        }

        /// <summary>
        /// Checks the form in a fixed order and stops at the first failure, so only one field is
        /// flagged red at a time. mute = true skips the message box but still writes lblErrore, so
        /// typing shows errors inline. The Continua button is disabled first and enabled again only
        /// at the very end, so any early return leaves it disabled. Each section resets its field's
        /// border to Navy before testing, so a corrected field loses its red border.
        /// </summary>
        private bool controlloDati(bool mute)
        {

            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;

            // No equipment chosen yet. Every later rule depends on the code, so validation stops
            // here and the user is pointed to the search box.
            if (App.GB.codiceAttrezzo.Equals(""))
            {
                if (!mute) MessageBoxEx.Show("Cercare un Attrezzo.", "Inserimento Attrezzi", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                lblErrore.Content = "Cercare un Attrezzo.";
                textBox4.Focus();

                return false;
            }
          
            //maglie
            txtDimMaglie.BorderBrush = Brushes.Navy;
            // Required mesh size must pass the greater-than-zero integer check, be at most 12
            // characters, be non-blank and stay within App.GB.dimMaxMaglie. Blank text fails: the
            // non-blank term is false, so the whole first group compares equal to false.
            if (dgea.haveDimMaglieObbligatorio(App.GB.codiceAttrezzo) == true)
            {
                if ((businessLayer.Utility_di_validazione.ValoreInteroPositivoMaggioreDiZero(txtDimMaglie.Text) == true && businessLayer.Utility_di_validazione.LunghezzaTestoMax(txtDimMaglie.Text, 12) == true && !txtDimMaglie.Text.Trim().Equals("")) == false ||
                    businessLayer.Utility_di_validazione.ValoreNumericoMax(txtDimMaglie.Text, App.GB.dimMaxMaglie) == false)
                {
                    if (!mute) MessageBoxEx.Show("La dimensione delle Maglie è obbligatoria e deve essere un valore numerico con un valore massimo di " + App.GB.dimMaxMaglie.ToString(), "Inserimento Attrezzi", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    lblErrore.Content = "La dimensione delle Maglie è obbligatoria e deve essere un valore numerico con un valore massimo di " + App.GB.dimMaxMaglie.ToString();
                    txtDimMaglie.BorderBrush = Brushes.Red;
                    return false;
                }
            }
            // Optional mesh size is checked only when something is typed. The same rules apply,
            // except the integer check used is ValoreInteroPositivo rather than the
            // greater-than-zero variant.
            if (dgea.haveDimMaglieFacoltativo(App.GB.codiceAttrezzo) == true)
            {
                if (!txtDimMaglie.Text.Trim().Equals(""))
                {
                    if ((businessLayer.Utility_di_validazione.ValoreInteroPositivo(txtDimMaglie.Text) == true && businessLayer.Utility_di_validazione.LunghezzaTestoMax(txtDimMaglie.Text, 12) == true) == false ||
                        businessLayer.Utility_di_validazione.ValoreNumericoMax(txtDimMaglie.Text, App.GB.dimMaxMaglie) == false)
                    {
                        if (!mute) MessageBoxEx.Show("La dimensione delle Maglie deve essere un valore numerico e con un valore massimo di " + App.GB.dimMaxMaglie.ToString(), "Inserimento Attrezzi", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                        lblErrore.Content = "La dimensione delle Maglie deve essere un valore numerico e con un valore massimo di " + App.GB.dimMaxMaglie.ToString();
                        txtDimMaglie.BorderBrush = Brushes.Red;

                        return false;
                    }
                }
            }

            //ami
            txtNumAmi.BorderBrush = Brushes.Navy;
            // Required count of hooks, pots or rods. A failing value check is tolerated while Trap
            // Line is ticked, but the 12-character limit always applies. Example: Trap Line ticked
            // and a blank box gives (false && false) || length check, so it passes when the length
            // check does.
            if (dgea.haveNumAmiObbligatorio(App.GB.codiceAttrezzo) == true)
            {
                if ((businessLayer.Utility_di_validazione.ValoreInteroPositivoMaggioreDiZero(txtNumAmi.Text) == false && TrapLine.IsChecked == false) || businessLayer.Utility_di_validazione.LunghezzaTestoMax(txtNumAmi.Text, 12) == false)
                {
                    if (!mute) MessageBoxEx.Show("Il numero Ami/Nasse/Aste è obbligatorio e deve essere un valore numerico positivo.", "Inserimento Attrezzi", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    lblErrore.Content = "Il numero Ami/Nasse/Aste è obbligatorio e deve essere un valore numerico positivo.";
                    txtNumAmi.BorderBrush = Brushes.Red;
                    return false;
                }
            }
            // An optional count is validated only when non-blank.
            if (dgea.haveNumAmiFacoltativo(App.GB.codiceAttrezzo) == true)
            {
                if (!txtNumAmi.Text.Trim().Equals(""))
                {
                    if ((businessLayer.Utility_di_validazione.ValoreInteroPositivo(txtNumAmi.Text) == true && businessLayer.Utility_di_validazione.LunghezzaTestoMax(txtNumAmi.Text, 12) == true) == false)
                    {
                        if (!mute) MessageBoxEx.Show("Il numero Ami/Nasse/Aste deve essere un valore numerico positivo", "Inserimento Attrezzi", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                        lblErrore.Content = "Il numero  Ami/Nasse/Aste deve essere un valore numerico positivo";
                        txtNumAmi.BorderBrush = Brushes.Red;

                        return false;
                    }
                }
            }

            //tipoMaglie
            string tipoMaglie = recuperaCodice(cbTipoMaglia);
            cbTipoMaglia.BorderBrush = Brushes.Navy;

            // The shape rule is driven by the category list that dgea returns for the code. It is
            // required when the list contains dgea.categoriaObbligatorio. optionalCategory is
            // computed but adds no check for the shape.
            List<string> categories = dgea.GetTipoMaglie(App.GB.codiceAttrezzo);

            bool mandatoryCategory = categories.Contains(dgea.categoriaObbligatorio);
            bool optionalCategory = categories.Contains(dgea.categoriaFacoltativo);


            if (mandatoryCategory == true )
            {
                // A required shape fails only when nothing is selected. This branch sets the red
                // border but leaves lblErrore as it was.
                if (tipoMaglie.Equals(""))
                {
                    if (!mute) MessageBoxEx.Show("Attenzione selezionare la forma della maglia.", "Inserimento Attrezzi", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    cbTipoMaglia.BorderBrush = Brushes.Red;
                    return false;
                }
            }
            
            //lunghezzaAmi
            categories = dgea.GetDimensioneAmi(App.GB.codiceAttrezzo);

            mandatoryCategory = categories.Contains(dgea.categoriaObbligatorio);
            optionalCategory = categories.Contains(dgea.categoriaFacoltativo);
            txtLunghAmi.BorderBrush = Brushes.Navy;
            if (mandatoryCategory == true )
            {
                // Unlike the count, a blank length fails even with Trap Line ticked, because the
                // trimmed-empty test is joined with OR. Example: "" with Trap Line ticked gives
                // false || length check || true, so it fails.
                if ((businessLayer.Utility_di_validazione.ValoreInteroPositivoMaggioreDiZero(txtLunghAmi.Text) == false && TrapLine.IsChecked == false) || businessLayer.Utility_di_validazione.LunghezzaTestoMax(txtLunghAmi.Text, 12) == false || txtLunghAmi.Text.Trim().Equals(""))
                {
                    if (!mute) MessageBoxEx.Show("La lunghezza degli Ami è obbligatoria.", "Inserimento Attrezzi", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    lblErrore.Content = "La lunghezza degli Ami è obbligatoria.";
                    txtLunghAmi.BorderBrush = Brushes.Red;
                    return false;
                }
            }
            else if(optionalCategory == true && mandatoryCategory == false)
            {
                // The optional branch runs only when the list has the optional category but not
                // the required one. A blank box passes.
                if (!txtLunghAmi.Text.Trim().Equals(""))
                {
                    if (
                        (businessLayer.Utility_di_validazione.ValoreInteroPositivo(txtLunghAmi.Text) == true && businessLayer.Utility_di_validazione.LunghezzaTestoMax(txtLunghAmi.Text, 12) == true ) == false 
                        )
                    {
                        if (!mute) MessageBoxEx.Show("La lunghezza degli Ami deve essere un valore numerico positivo e con un valore massimo di " + App.GB.dimMaxMaglie.ToString(), "Inserimento Attrezzi", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                        lblErrore.Content = "La lunghezza degli Ami deve essere un valore numerico positivo e con un valore massimo di " + App.GB.dimMaxMaglie.ToString();
                        txtLunghAmi.BorderBrush = Brushes.Red;
                        return false;
                    }
                }
            }

            //larghezzaAmi
            txtLarghAmi.BorderBrush = Brushes.Navy;
            // Same required/optional logic as the length, applied to the width field with the
            // categories from GetDimensioneAmi.
            if (mandatoryCategory == true)
            {
                if ((businessLayer.Utility_di_validazione.ValoreInteroPositivoMaggioreDiZero(txtLarghAmi.Text) == false && TrapLine.IsChecked == false) || businessLayer.Utility_di_validazione.LunghezzaTestoMax(txtLarghAmi.Text, 12) == false
                    || txtLarghAmi.Text.Trim().Equals(""))
                {
                    if (!mute) MessageBoxEx.Show("La larghezza degli Ami è obbligatoria.", "Inserimento Attrezzi", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    lblErrore.Content = "La larghezza degli Ami è obbligatoria.";
                    txtLarghAmi.BorderBrush = Brushes.Red;
                    return false;
                }
            }
            else if (optionalCategory == true && mandatoryCategory == false)
            {
                if (!txtLarghAmi.Text.Trim().Equals(""))
                {
                    if (
                        (businessLayer.Utility_di_validazione.ValoreInteroPositivo(txtLarghAmi.Text) == true && businessLayer.Utility_di_validazione.LunghezzaTestoMax(txtLarghAmi.Text, 12) == true) == false 
                        )
                    {
                        if (!mute) MessageBoxEx.Show("La larghezza degli Ami deve essere un valore numerico positivo.", "Inserimento Attrezzi", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                        lblErrore.Content = "La larghezza degli Ami deve essere un valore numerico positivo.";
                        txtLarghAmi.BorderBrush = Brushes.Red;
                        return false;
                    }
                }
            }
            
            //reti
            txtLunghReti.BorderBrush = Brushes.Navy;
            // Net length becomes required when the code requires it or when Trap Line is ticked.
            // In that case it must be a non-blank value above zero within 12 characters.
            if (dgea.haveLungRetiObbligatorio(App.GB.codiceAttrezzo) == true || TrapLine.IsChecked == true)
            {
                if ((businessLayer.Utility_di_validazione.ValoreInteroPositivoMaggioreDiZero(txtLunghReti.Text) == true && businessLayer.Utility_di_validazione.LunghezzaTestoMax(txtLunghReti.Text, 12) == true)==false || txtLunghReti.Text.Trim().Equals("") )
                {
                    if (!mute) MessageBoxEx.Show("La lunghezza delle Reti è obbligatoria.", "Inserimento Attrezzi", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    lblErrore.Content = "La lunghezza delle Reti è obbligatoria.";
                    txtLunghReti.BorderBrush = Brushes.Red;
                    return false;
                }
            }
            // The optional check runs on its own, so when both the required and optional answers
            // are true, the value goes through both checks.
            if (dgea.haveLungRetiFacoltativo(App.GB.codiceAttrezzo) == true)
            {

                if (!txtLunghReti.Text.Trim().Equals(""))
                {
                    if (
                        (businessLayer.Utility_di_validazione.ValoreInteroPositivo(txtLunghReti.Text) == true && businessLayer.Utility_di_validazione.LunghezzaTestoMax(txtLunghReti.Text, 12) == true)==false 
                        
                        )
                    {
                        if (!mute) MessageBoxEx.Show("La lunghezza delle Reti, se compilato, deve essere un valore numerico positivo.", "Inserimento Attrezzi", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                        lblErrore.Content = "La lunghezza delle Reti, se compilato, deve essere un valore numerico positivo.";
                        txtLunghReti.BorderBrush = Brushes.Red;
                        return false;
                    }
                }
            }

            //lunghezzaBraccio
            txtLunghBraccio.BorderBrush = Brushes.Navy;
            // Arm length and the number of trap lines are checked only while Trap Line is ticked.
            // Both must be non-blank integers above zero within 12 characters.
            if (TrapLine.IsChecked == true)
            {
                if ((businessLayer.Utility_di_validazione.ValoreInteroPositivoMaggioreDiZero(txtLunghBraccio.Text) == true && businessLayer.Utility_di_validazione.LunghezzaTestoMax(txtLunghBraccio.Text, 12) == true) == false 
                    || txtLunghBraccio.Text.Trim().Equals(""))
                {
                    if (!mute) MessageBoxEx.Show("La lunghezza del braccio è obbligatoria e deve essere un valore numerico positivo.", "Inserimento Attrezzi", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    lblErrore.Content = "La lunghezza del braccio è obbligatoria e deve essere un valore numerico positivo.";
                    txtLunghBraccio.BorderBrush = Brushes.Red;
                    return false;
                }

            }

            //numBraccioTrapLine
            txtNumTrapLine.BorderBrush = Brushes.Navy;
            if (TrapLine.IsChecked == true)
            {
                if ((businessLayer.Utility_di_validazione.ValoreInteroPositivoMaggioreDiZero(txtNumTrapLine.Text) == true && businessLayer.Utility_di_validazione.LunghezzaTestoMax(txtNumTrapLine.Text, 12) == true) == false || txtNumTrapLine.Text.Trim().Equals(""))
                {
                    if (!mute) MessageBoxEx.Show("Il numero di Trap Line è obbligatorio e deve essere un valore numerico positivo.", "Inserimento Attrezzi", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    lblErrore.Content = "Il numero di Trap Line è obbligatorio e deve essere un valore numerico positivo.";
                    txtNumTrapLine.BorderBrush = Brushes.Red;
                    return false; 
                }

            }

            // Reached only when every section passed: the inline error is cleared and Continua is
            // enabled.
            lblErrore.Content = "";
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
    
            return true;
        }

        /// <summary>
        /// Sets up the form for the current equipment code. It fills the fields in edit mode, then
        /// for each group shows or collapses its panel. Required groups get Tag "O" and a " *"
        /// added to the label; optional ones get Tag "F". Each call adds another " *" to labels of
        /// required groups.
        /// </summary>
        private void controlliLoad()
        {

            spTrapline.Visibility = Visibility.Collapsed;
            
            // A search has just returned: the chosen name is shown read-only, and the one-shot
            // flag is cleared so a later load does not repeat this.
            if (App.GB.cercaAttrezzi)
            {
                textBox4.Text = App.GB.nomeAttrezzo;
                textBox4.IsEnabled = false;
                App.GB.cercaAttrezzi = false;
                cmdCerca.IsEnabled = false;
            }

            // Edit mode copies the stored row from App.GB into the fields and locks the equipment
            // name, the search button and cmdAnnulla, so the code cannot change while editing.
            if (App.GB.aggiornaAttrezzi == true)
            {
                cmdAnnulla.IsEnabled = false;
                textBox4.Text = App.GB.nomeAttrezzo;
                textBox4.IsEnabled = false;
                textBox4.IsReadOnly = true;
                txtDimMaglie.Text = App.GB.dimMaglie;
                txtNumAmi.Text = App.GB.qtaReti;
                txtLunghReti.Text = App.GB.lungReti;
                txtLunghBraccio.Text = App.GB.lungBraccioTrapLine;
                txtNumTrapLine.Text = App.GB.numTrapLine;
                txtLarghAmi.Text = App.GB.largAmi;
                txtLunghAmi.Text = App.GB.lungAmi;

                // Selects by CODE through SelectedValuePath. This works only because PopolaCombo
                // already bound the combo in the constructor.
                if (!string.IsNullOrEmpty(App.GB.tipoMaglia))               
                    cbTipoMaglia.SelectedValue = App.GB.tipoMaglia;
               
                if (App.GB.usoTrapLine == "S")
                {
                    TrapLine.IsChecked = true;
                    spTrapline.Visibility = Visibility.Visible;

                }
                else
                {
                    TrapLine.IsChecked = false;
                    spTrapline.Visibility = Visibility.Collapsed;
                }

                cmdCerca.IsEnabled = false;
            }



            // Each haveX / haveXObbligatorio pair decides the group's layout: absent means
            // collapsed; present and required means "O" plus asterisk; otherwise "F".
            if (!dgea.haveLungReti(App.GB.codiceAttrezzo))
            {
                sp3.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (dgea.haveLungRetiObbligatorio(App.GB.codiceAttrezzo))
                {
                    txtLunghReti.Tag = "O";
                    label6.Content += " *";
                }
                else
                {
                    txtLunghReti.Tag = "F";
                }
                sp3.Visibility = Visibility.Visible;

            }


            if (!dgea.haveNumAmi(App.GB.codiceAttrezzo))
            {
                spNumeroAmi.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (dgea.haveNumAmiObbligatorio(App.GB.codiceAttrezzo))
                {
                    txtNumAmi.Tag = "O";
                    label5.Content += " *";
                }
                else
                {
                    txtNumAmi.Tag = "F";
                }
                spNumeroAmi.Visibility = Visibility.Visible;
            }
            if (!dgea.haveDimMaglie(App.GB.codiceAttrezzo))
            {
                spDimMaglie.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (dgea.haveDimMaglieObbligatorio(App.GB.codiceAttrezzo))
                {
                    txtDimMaglie.Tag = "O";
                    lblDimMaglie.Content += " *";
                }
                else
                {
                    txtDimMaglie.Tag = "F";
                }
                spDimMaglie.Visibility = Visibility.Visible;
            }

            // The shape panel is shown when any returned category is in dgea.arrayCategorieMaglie.
            // An empty list therefore collapses it.
            List<string> categories = dgea.GetTipoMaglie(App.GB.codiceAttrezzo);

            bool categoryFound = categories.Any(c => dgea.arrayCategorieMaglie.Contains(c));
            bool mandatoryCategory = categories.Contains(dgea.categoriaObbligatorio);
            bool optionalCategory = categories.Contains(dgea.categoriaFacoltativo);

            if (!categoryFound)
            {
                spTipoMaglie.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (mandatoryCategory)
                {
                    cbTipoMaglia.Tag = "O";
                    lblTipoMaglia.Content += " *";
                }
                else
                {
                    cbTipoMaglia.Tag = "F";
                }
                spTipoMaglie.Visibility = Visibility.Visible;
            }
            // Hook length and width share one category list, so they are always shown, hidden and
            // marked required together.
            categories = dgea.GetDimensioneAmi(App.GB.codiceAttrezzo);

            categoryFound = categories.Any(c => dgea.arrayCategorieMaglie.Contains(c));
            mandatoryCategory = categories.Contains(dgea.categoriaObbligatorio);
            optionalCategory = categories.Contains(dgea.categoriaFacoltativo);

            if (!categoryFound)
            {
                spLunghezzaAmi.Visibility = Visibility.Collapsed;
                spLarghezzaAmi.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (mandatoryCategory)
                {
                    txtLunghAmi.Tag = "O";
                    lblLunghezzaAmi.Content += " *";
                    txtLarghAmi.Tag = "O";
                    lblLarghezzaAmi.Content += " *";
                }
                else
                {
                    txtLunghAmi.Tag = "F";
                    txtLarghAmi.Tag = "F";
                }
                spLunghezzaAmi.Visibility = Visibility.Visible;
                spLarghezzaAmi.Visibility = Visibility.Visible;
            }



            // The trap line detail panel is collapsed again here, even after edit mode showed it.
            // UserControl_Loaded calls checkTrapLine afterwards to restore it.
            spTrapline.Visibility = Visibility.Collapsed;
              // The Trap Line option (sp4) is offered only for code "LLD" and only when
              // App.GB.abilitazioneTrapLine is "S".
              if (App.GB.codiceAttrezzo=="LLD" && App.GB.abilitazioneTrapLine== "S")
            {
                sp4.Visibility = Visibility.Visible;
            }
            else
            {
                sp4.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The order matters. Layout and field values come first, because setting text fires the
        /// TextChanged handlers. A silent validation then sets Continua's state, and checkTrapLine
        /// last fixes the panels that controlliLoad collapsed.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            controlliLoad();
            controlloDati(true);
            checkTrapLine();
        }

        /// <summary>
        /// The last assignment overrides the length test above. The net effect is that the search
        /// button follows textBox4.IsEnabled.
        /// </summary>
        private void textBox4_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (textBox4.Text.Length > 1)
            {
                cmdCerca.IsEnabled = true;
            }
            else
            {
                cmdCerca.IsEnabled = false;
            }


            cmdCerca.IsEnabled = textBox4.IsEnabled;
        }

        /// <summary>
        /// Drops the chosen equipment and edit mode. It re-runs the layout and silent validation,
        /// which now stops at the missing code and keeps Continua disabled.
        /// </summary>
        private void cmdAnnulla_Click(object sender, RoutedEventArgs e)
        {
            textBox4.Text = "";
            textBox4.IsEnabled = true;

            App.GB.aggiornaAttrezzi = false;
            App.GB.codiceAttrezzo = "";

            controlliLoad();
            controlloDati(true);
        }

        /// <summary>
        /// Like the other TextChanged handlers below, this re-validates silently so Continua and
        /// the inline error follow each keystroke.
        /// </summary>
        private void txtDimMaglie_TextChanged(object sender, TextChangedEventArgs e)
        {
            controlloDati(true);
        }

        private void txtNumAmi_TextChanged(object sender, TextChangedEventArgs e)
        {
            controlloDati(true);
        }

        private void txtLunghReti_TextChanged(object sender, TextChangedEventArgs e)
        {
            controlloDati(true);
        }

        /// <summary>
        /// Blocks typed input containing any non-digit. Example: "7" gives no match and is
        /// accepted; "7." matches and Handled = true discards it. Hence the fields accept only
        /// integers.
        /// </summary>
        private void PreviewInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Brings the net length and trap line panels in line with the checkbox. Ticked: both
        /// shown, with the net length label marked required, matching the rule in controlloDati.
        /// Unticked: net length follows the code's own rules, and the trap line fields are cleared
        /// when the code has no net length.
        /// </summary>
        private void checkTrapLine()
        {
            if (TrapLine.IsChecked == true)
            {
                sp3.Visibility = Visibility.Visible;
                spTrapline.Visibility = Visibility.Visible;
                label6.Content ="Lunghezza Totale (m) *";

            }
            else
            {

                if (!dgea.haveLungReti(App.GB.codiceAttrezzo))
                {
                    sp3.Visibility = Visibility.Collapsed;
                    txtLunghReti.Text = "";
                    txtLunghBraccio.Text = "";
                    txtNumTrapLine.Text = "";
                }
                else
                {
                    if (dgea.haveLungRetiObbligatorio(App.GB.codiceAttrezzo))
                    {
                        txtLunghReti.Tag = "O";
                        label6.Content += " *";
                    }
                    else
                    {
                        txtLunghReti.Tag = "F";
                    }
                    sp3.Visibility = Visibility.Visible;
                    txtLunghReti.Focus();

                }
                spTrapline.Visibility = Visibility.Collapsed;
                // The label is reset to the text without an asterisk at the end of the unticked
                // branch, replacing whatever the preceding branch appended.
                label6.Content = "Lunghezza Totale (m) ";

            }
        }

        /// <summary>
        /// Layout is updated first so the required-field rules that controlloDati then applies
        /// match the new checkbox state.
        /// </summary>
        private void TrapLine_Click(object sender, RoutedEventArgs e)
        {
            checkTrapLine();
            controlloDati(true);            
        }

        private void txtLunghBraccio_TextChanged(object sender, TextChangedEventArgs e)
        {
            controlloDati(true);
        }

        private void txtNumTrapLine_TextChanged(object sender, TextChangedEventArgs e)
        {
            controlloDati(true);
        }

        private void txtLunghAmi_TextChanged(object sender, TextChangedEventArgs e)
        {
            controlloDati(true);
        }

        private void txtLarghAmi_TextChanged(object sender, TextChangedEventArgs e)
        {
            controlloDati(true);
        }

        /// <summary>
        /// Re-checks on selection so a required shape enables Continua as soon as one is picked.
        /// </summary>
        private void cbTipoMaglia_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            controlloDati(true);
        }

        /// <summary>
        /// Runs the silent check again when the dropdown closes, which also covers closing it
        /// without changing the selection.
        /// </summary>
        private void DropDownClosed(object sender, EventArgs e)
        {
            controlloDati(true);
        }
    }
}
