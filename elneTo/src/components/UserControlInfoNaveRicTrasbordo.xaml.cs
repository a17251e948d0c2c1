/*
 * Drives a WPF form for the vessel fields of a transshipment declaration: EU ID, radio ID, IMO
 * code and flag state. The constructor subscribes to the main view's messages, so its "Continua"
 * and "Indietro" commands run Conferma and Indietro. On load, the flag combo is filled from the
 * country query and earlier entries are restored from App.GB. Every text change reruns validaCampi
 * silently, which enables the main view's continue button only when all checks pass. Conferma
 * validates again with message boxes, copies the fields to App.GB, saves through manageTrasbordo,
 * and on a non-empty result navigates on.
 */
#pragma warning disable 1591

namespace elneTo.components {
    using elneTo.dataLayer;
    using elneTo.dataLayer.businessLayer;
    using System;
    using System.CodeDom.Compiler;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Data;
    using System.Text.RegularExpressions;
    using System.Windows.Threading;
    using elneTo.core;
    using elneTo.businessLayer;
    using elneTo.Resources;
    using elneTo.Views;

    /// <summary>
    /// UserControlInfoNaveRicTrasbordo
    /// </summary>
    public partial class UserControlInfoNaveRicTrasbordo : System.Windows.Controls.UserControl {
        
        public UserControlInfoNaveRicTrasbordo() {

            InitializeComponent();

            // Stores the current view state as the back state before this page sets itself up; the
            // message subscription that follows is removed only through the "Unload" message.
            App.GB.BackViewState = App.GB.ViewState;
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            elneTo.core.Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Trasbordo", "", "");
        }

        /// <summary>
        /// Dispatches the main view's command strings: "Aux" and any unknown string do nothing, and
        /// "Unload" detaches the handler from paginaPadre's control, and only when paginaPadre is
        /// not null.
        /// </summary>
        public void MessageHandler(string message) {
            switch (message) {
                case "Continua":
                    Conferma();
                    break;
                case "Indietro":
                    Indietro();
                    break;
                case "Aux":
                    break;
                case "Unload":
                    if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
                    break;
            }
        }

        /// <summary>
        /// Binds the flag combo to the country table, showing NOME and keeping SIGLA as the value;
        /// "ITA" is preselected and is then replaced by any country code stored in App.GB. If the
        /// query returns no tables, the combo stays empty and validaCampi then fails on the flag
        /// state check.
        /// </summary>
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            DL_MV2J_PAES paesi = new DL_MV2J_PAES();
            DataSet dsPaesi = paesi.select();
            if (dsPaesi.Tables.Count != 0) {
                this.cbStatoBandiera.ItemsSource = dsPaesi.Tables[0].DefaultView;
                cbStatoBandiera.DisplayMemberPath = dsPaesi.Tables[0].Columns["NOME"].ToString();
                cbStatoBandiera.SelectedValuePath = dsPaesi.Tables[0].Columns["SIGLA"].ToString();
                cbStatoBandiera.SelectedValue = "ITA";
            }

            // Setting these Text properties raises the TextChanged handlers, so restored values
            // are validated at once and the continue button reflects them.
            IdUE.Text = App.GB.IdUERicTrasbordo;
            IdRadio.Text = App.GB.IdRadioRicTrasbordo;
            tbImo.Text = App.GB.IdIMORicTrasbordo;
            if (!Utility_di_validazione.isEmpty(App.GB.codicePaeseRicTrasbordo)) {
                cbStatoBandiera.SelectedValue = App.GB.codicePaeseRicTrasbordo;
            }
 
        }

        /// <summary>
        /// Validates with visible messages and saves. A failed check, or an empty result from the
        /// save, leaves the user on this page. Any exception from validation or saving is shown in
        /// a message box.
        /// </summary>
        private void Conferma() {
            App.GB.isTrasbordoModificato = false;
            // SelectedItem is null when no country is chosen; validaCampi rejects that case before
            // any column of dataRow is read.
            DataRowView dataRow = (DataRowView)cbStatoBandiera.SelectedItem;
            try {
                if (validaCampi(dataRow,tbImo.Text, false)) {

                    App.GB.IdUERicTrasbordo = IdUE.Text;
                    App.GB.IdRadioRicTrasbordo = IdRadio.Text;
                    App.GB.IdIMORicTrasbordo = tbImo.Text;
                    // Column positions 1 and 2 are the country's NOME and SIGLA, in the order of
                    // the country query.
                    App.GB.nomePaeseRicTrasbordo = dataRow[1].ToString();
                    App.GB.codicePaeseRicTrasbordo = dataRow[2].ToString();

                    DL_MV2JTRA dlTrasbordo = new DL_MV2JTRA();
                    // Date and time are joined with a single space into one string. The remaining
                    // arguments are read from App.GB, including the three identifiers stored just
                    // above.
                    string res = dlTrasbordo.manageTrasbordo(App.GB.ir, App.GB.cf, App.GB.dataTrasbordo + " " + App.GB.oraTrasbordo, 
                        App.GB.codicePortoTrasbordo, App.GB.IdUERicTrasbordo, App.GB.IdRadioRicTrasbordo, App.GB.cbTipoNaveTrasbordo, 
                        App.GB.codicePaeseRicTrasbordo, App.GB.luogoTrasbordo, App.GB.flagPosizioneTrasbordo, App.GB.latitudineTrasbordo, 
                        App.GB.longitudineTrasbordo, App.GB.tonnoRosso, App.GB.IdIMORicTrasbordo);

                    // A non-empty result is kept as the transshipment progressive and the modified
                    // and position flags are cleared; an empty result changes no state beyond the
                    // fields copied above.
                    if (!Utility_di_validazione.isEmpty(res)) {
                        App.GB.progressivoTrasbordo = res;

                        App.GB.isTrasbordoModificato = false;
                        App.GB.isPortoTrasbordoModificato = false;
                        App.GB.flagPosizioneGPSTrasbordo = false;
                        App.GB.flagPosizioneTrasbordo = false;

                        // Only the exact string "1" in tonnoRosso sets the species code; otherwise
                        // the existing code is left untouched.
                        if (App.GB.tonnoRosso.Equals("1")) {
                            App.GB.codiceSpecieTrasbordo = "BFT";
                        }

                       // Navigation to the NAVECEDENTE page happens only after a successful save.
                       elneTo.core.ViewState.getInstance().getViewState_STATIC(path.NAVECEDENTE, "GDB", "vs=", App.GB.pagina);
                    }
                }

            } catch (Exception ex) {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Returns to the TRASBORDO page without saving and marks the transshipment as modified;
        /// values typed here are not copied to App.GB.
        /// </summary>
        private void Indietro() {
            App.GB.isTrasbordoModificato = true;
            elneTo.core.ViewState.getInstance().getViewState_STATIC(path.TRASBORDO, "GDB", "vs=", App.GB.pagina);
        }


        /// <summary>
        /// Runs checks in a fixed order and stops at the first failure, which leaves the continue
        /// button disabled and puts the message in lblErrore. When muto is true the message box is
        /// skipped but the label is still set. The order is: ID UE format, not the own ir, radio
        /// format, forbidden characters, radio length, IMO, then flag state.
        /// </summary>
        private bool validaCampi(DataRowView data, string codiceImo, bool muto) {
            
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            if (!Utility_di_validazione.isIRValido(IdUE.Text.Trim()) ) {
              if (!muto) MessageBoxEx.Show("Inserire un ID UE valido, nel seguente formato: primi 3 caratteri alfabetici e i restanti nove numerici (Es: ITA000000000).",
                    "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                lblErrore.Content = "Inserire un ID UE valido, nel seguente formato: primi 3 caratteri alfabetici e i restanti nove numerici (Es: ITA000000000) ";
                return false;
            }
            else if (IdUE.Text.Trim().ToLower() == App.GB.ir.ToLower()) {
              if (!muto) MessageBoxEx.Show("Non è possibile inserire il proprio ID UE.",
                    "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                lblErrore.Content = "Non è possibile inserire il proprio ID UE";
                return false;
            } else if (!Utility_di_validazione.isRadioValido(IdRadio.Text.Trim())) {
              if (!muto) MessageBoxEx.Show("Inserire un ID Radio valido, nel seguente formato: primi 4 caratteri alfabetici, il 5° (se presente) alfabetico o numerico (Es: ABCD1) ",
                    "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                lblErrore.Content = "Inserire un ID Radio valido, nel seguente formato: primi 4 caratteri alfabetici, il 5° (se presente) alfabetico o numerico (Es: ABCD1) ";
                return false;
            } else if (!Utility.caratteriValidi(IdRadio.Text.Trim()) || !Utility.caratteriValidi(IdUE.Text.Trim()) ) {
              if (!muto) MessageBoxEx.Show("Non inserire caratteri non validi ';' '<' '>'",
                    "Dichiarazione di Trasborso", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                lblErrore.Content = "Non inserire caratteri non validi ';' '<' '>'";
                return false;
            }


            // This length check uses the untrimmed text, while the earlier checks trim it.
            if (!Utility_di_validazione.isEmpty(IdRadio.Text)) {
                if (!Utility_di_validazione.LunghezzaTestoMin(IdRadio.Text, 4)) {
                    if (!muto) MessageBoxEx.Show("ID Radio deve avere minimo 4 caratteri.", "Dichiarazione di Trasborso", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    lblErrore.Content = "ID Radio deve avere minimo 4 caratteri.";
                    return false;
                }
            } else {
                if (!muto) MessageBoxEx.Show("L'ID Radio della barca è un campo obbligatorio.", "Dichiarazione di Trasborso", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                lblErrore.Content = "L'ID Radio della barca è un campo obbligatorio.";
                return false;
            }

            // The IMO code is required and must parse as an int whose decimal form has 7 digits:
            // "1234567" passes, "0123456" parses to 123456 and fails with 6 digits, and
            // non-numeric or out-of-range text throws and is caught with the same message.
            if (!String.IsNullOrWhiteSpace(codiceImo)) {
                try {
                    if (int.Parse(codiceImo).ToString().Length != 7) {
                        if (!muto) MessageBoxEx.Show("Il codice IMO deve essere composto da 7 cifre.", "Dichiarazione di Trasborso", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                        lblErrore.Content = "Il codice IMO deve essere composto da 7 cifre.";
                        return false;
                    }
                } catch (Exception) {
                    if (!muto) MessageBoxEx.Show("Il codice IMO deve essere composto da 7 cifre.", "Dichiarazione di Trasborso", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    lblErrore.Content = "Il codice IMO deve essere composto da 7 cifre.";
                    return false;
                }
            } else {
                if (!muto) MessageBoxEx.Show("Il codice IMO deve essere composto da 7 cifre.", "Dichiarazione di Trasborso", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                lblErrore.Content = "Il codice IMO deve essere composto da 7 cifre.";
                return false;
            }
            // The flag state is checked last, so a missing country is reported only once every
            // text field is valid.
            if (data == null) {
                if (!muto) MessageBoxEx.Show("Selezionare uno stato bandiera.", "Dichiarazione di Trasborso", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                lblErrore.Content = "Selezionare uno stato bandiera.";
                return false;
            } 
            
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            // The label is cleared only here, once every check has passed.
            lblErrore.Content = "";
            return true;
        }

        /// <summary>
        /// Revalidates silently on each keystroke so the continue button and lblErrore follow the
        /// input as it is typed.
        /// </summary>
        private void IdUE_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            DataRowView dataRow = (DataRowView)cbStatoBandiera.SelectedItem;
            validaCampi(dataRow, tbImo.Text, true);
        }

        /// <summary>
        /// The border turns red under 4 characters, counting spaces, and navy otherwise; this is
        /// independent of the validation result.
        /// </summary>
        private void IdRadio_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            TextBox txt = (TextBox)sender;
            string testo = txt.Text;
            if (testo.Length < 4)
                txt.BorderBrush = Brushes.Red;
            else
                txt.BorderBrush = Brushes.Navy;

            DataRowView dataRow = (DataRowView)cbStatoBandiera.SelectedItem;
            validaCampi(dataRow, tbImo.Text, true);
        }

        private void tbImo_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            DataRowView dataRow = (DataRowView)cbStatoBandiera.SelectedItem;
            validaCampi(dataRow, tbImo.Text, true);
        }

        /// <summary>
        /// Marks the input as handled whenever the typed text contains any non-digit, so that text
        /// is not inserted into the IMO box.
        /// </summary>
        private void tbImo_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e) {
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }


    }
}
