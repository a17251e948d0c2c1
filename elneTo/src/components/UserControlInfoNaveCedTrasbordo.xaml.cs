/*
 * Edits the identity of the other vessel in a transshipment declaration (EU ID, radio ID, IMO
 * number and flag state) and saves the whole declaration. On load it fills the flag combo from the
 * country table, restores values held in App.GB and validates silently. Each text change validates
 * again, so the main view's Continua button stays enabled only while every check passes.
 * "Continua" runs Conferma, which validates with message boxes, copies the fields into App.GB and
 * calls manageTrasbordo with them and the transshipment data already in App.GB. When a progressive
 * comes back, it moves on to the NAVERICEVENTE view, while "Indietro" marks the transshipment as
 * modified and returns to the TRASBORDO view.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using log4net;
using System.Data;
using elneTo.core;
using elneTo.dataLayer;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlInfoNaveCedTrasbordo.xaml
    /// </summary>
    public partial class UserControlInfoNaveCedTrasbordo : UserControl
    {
        public UserControlInfoNaveCedTrasbordo()
        {
            InitializeComponent();       
            // Keeps the current view state as the back state before this page subscribes and sets
            // itself up.
            App.GB.BackViewState = App.GB.ViewState;
            ((elneTo.Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            core.Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Trasbordo", "", "");
        }
        /// <summary>
        /// Dispatches main-view commands; "Aux" is accepted and does nothing, and unknown messages
        /// are ignored.
        /// </summary>
        public void MessageHandler(String message)
        {
            if (message.Equals("Continua"))
            {
                Conferma();
            }
            else if (message.Equals("Indietro"))
            {
                Indietro();
            }
            else if (message.Equals("Aux"))
            {
            }
            else if (message.Equals("Unload"))
            {
                // The handler is detached through paginaPadre, and it stays attached if that is
                // null.
                if (App.GB.paginaPadre != null)
                    ((elneTo.Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        /// <summary>
        /// Continua starts disabled and is re-enabled only by the validaCampi call at the end, once
        /// the restored values pass.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ((Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            DL_MV2J_PAES datalayer = new DL_MV2J_PAES();
            DataSet ds = datalayer.select();
            // With no table returned, the combo stays unbound and SelectedItem is null, so
            // validation cannot pass: it fails at the flag-state check if not earlier.
            if (ds.Tables.Count != 0)
            {
                cbStatoBandiera.ItemsSource = ds.Tables[0].DefaultView;
                // The combo shows the NOME column and binds values to SIGLA, so SelectedValue is a
                // country code; "ITA" is the default until a saved code replaces it below.
                cbStatoBandiera.DisplayMemberPath = ds.Tables[0].Columns["NOME"].ToString();
                cbStatoBandiera.SelectedValuePath = ds.Tables[0].Columns["SIGLA"].ToString();
                cbStatoBandiera.SelectedValue = "ITA";
            }
            // Restores the values held in App.GB, which Conferma writes when the user confirms.
            IdUE.Text = App.GB.IdUECedTrasbordo;
            IdRadio.Text = App.GB.IdRadioCedTrasbordo;
            tbImo.Text = App.GB.IdIMOCedTrasbordo;
            // A saved country code overrides the "ITA" default, and an empty one keeps it.
            if (!dataLayer.businessLayer.Utility_di_validazione.isEmpty(App.GB.codicePaeseCedTrasbordo))
            {
                cbStatoBandiera.SelectedValue = App.GB.codicePaeseCedTrasbordo;
            }
            DataRowView data = (DataRowView)cbStatoBandiera.SelectedItem;
            validaCampi(data, true);
        }

        /// <summary>
        /// Flags the transshipment as modified and returns to the TRASBORDO view; nothing typed on
        /// this page is copied into App.GB.
        /// </summary>
        private void Indietro()
        {
            App.GB.isTrasbordoModificato = true;
            elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.TRASBORDO, "GDB", "vs=", App.GB.pagina);
        }

        private void Conferma()
        {
            // The flag is cleared before validation, so it is false even when validation or saving
            // fails.
            App.GB.isTrasbordoModificato = false;
            DataRowView data = (DataRowView)cbStatoBandiera.SelectedItem;
			try {
				// Validation with message boxes; passing it also guarantees data is not null
				// before the column reads below.
				if (validaCampi(data, false)) {
					// App.GB is updated before the save, so the new values stay there and reappear
					// on reload even if manageTrasbordo throws or returns empty.
					App.GB.IdUECedTrasbordo = IdUE.Text;
					App.GB.IdRadioCedTrasbordo = IdRadio.Text;
					App.GB.IdIMOCedTrasbordo = tbImo.Text;
					// Reads the country name and code by column position 1 and 2, NOME and SIGLA
					// in the order of the country query.
					App.GB.nomePaeseCedTrasbordo = data [1].ToString ();
					App.GB.codicePaeseCedTrasbordo = data [2].ToString ();
					DL_MV2JTRA datalayer = new DL_MV2JTRA();
					// Date and time are joined with one space, and the IMO goes last, taken from
					// tbImo as typed; the returned progressive decides whether the save counts as
					// done.
					String _progr=datalayer.manageTrasbordo(App.GB.ir,App.GB.cf, App.GB.dataTrasbordo+" "+App.GB.oraTrasbordo, App.GB.codicePortoTrasbordo,App.GB.IdUECedTrasbordo,App.GB.IdRadioCedTrasbordo,App.GB.cbTipoNaveTrasbordo,App.GB.codicePaeseCedTrasbordo,App.GB.luogoTrasbordo,App.GB.flagPosizioneTrasbordo,App.GB.latitudineTrasbordo, App.GB.longitudineTrasbordo,App.GB.tonnoRosso, tbImo.Text);
					// An empty progressive leaves the page as it is, with no message and no
					// navigation.
					if (!dataLayer.businessLayer.Utility_di_validazione.isEmpty (_progr)) {
						App.GB.progressivoTrasbordo = _progr;
						// The modification and position flags are reset only after a successful
						// save.
						App.GB.isTrasbordoModificato = false;
						App.GB.isPortoTrasbordoModificato = false;
						App.GB.flagPosizioneGPSTrasbordo = false;
						App.GB.flagPosizioneTrasbordo = false;
						// When tonnoRosso is "1" the species code becomes "BFT"; otherwise the
						// existing value is kept.
						if (App.GB.tonnoRosso.Equals ("1")) {
							App.GB.codiceSpecieTrasbordo = "BFT";
						}
						elneTo.core.ViewState.getInstance ().getViewState_STATIC (elneTo.Resources.path.NAVERICEVENTE, "GDB", "vs=", App.GB.pagina);
					}
				}
			} catch(Exception ex) {
				// Any exception from the column reads, the save or the navigation ends here and
				// shows only its message; App.GB keeps whatever was copied before the failure.
				MessageBoxEx.Show(ex.Message,"Errore",MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
			}
        }

        /// <summary>
        /// Returns false at the first failure, in this order: EU ID format, EU ID different from
        /// App.GB.ir, radio ID format, forbidden characters in either ID, radio ID presence and
        /// minimum length, IMO number, then the flag-state row. Every failure writes its text to
        /// lblErrore even when muto is true, so silent runs still show the reason. Only the success
        /// path clears lblErrore and enables Continua.
        /// </summary>
        private Boolean validaCampi(DataRowView data, Boolean muto)
        {
            ((Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            if (!dataLayer.businessLayer.Utility_di_validazione.isIRValido(IdUE.Text.Trim()))
            {
                if (!muto) MessageBoxEx.Show("Inserire un ID UE valido, nel seguente formato: primi 3 caratteri alfabetici e i restanti nove numerici (Es: ITA000000000).", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                lblErrore.Content = "Inserire un ID UE valido, nel seguente formato: primi 3 caratteri alfabetici e i restanti nove numerici (Es: ITA000000000) ";
                return false;
            }
            else if (IdUE.Text.Trim().ToLower() == App.GB.ir.ToLower())
            {
                // The comparison above trims the typed text and ignores case, so with App.GB.ir
                // "ITA000000001" the input "ita000000001 " is rejected here.
                if (!muto) MessageBoxEx.Show("Non è possibile inserire il proprio ID UE.", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                lblErrore.Content = "Non è possibile inserire il proprio ID UE";
                return false;
            }
            else if (!dataLayer.businessLayer.Utility_di_validazione.isRadioValido(IdRadio.Text.Trim()))
            {
                if (!muto) MessageBoxEx.Show("Inserire un ID Radio valido, nel seguente formato: primi 4 caratteri alfabetici, il 5° (se presente) alfabetico o numerico (Es: ABCD1) ", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                lblErrore.Content = "Inserire un ID Radio valido, nel seguente formato: primi 4 caratteri alfabetici, il 5° (se presente) alfabetico o numerico (Es: ABCD1) ";
                return false;
            }
            else if (!elneTo.businessLayer.Utility.caratteriValidi(IdRadio.Text.Trim()) || !elneTo.businessLayer.Utility.caratteriValidi(IdUE.Text.Trim()))
            {
                if (!muto) MessageBoxEx.Show("Non inserire caratteri non validi ';' '<' '>'", "Dichiarazione di Trasborso", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                lblErrore.Content = "Non inserire caratteri non validi ';' '<' '>'";
                return false;
            }

            // These checks use the untrimmed IdRadio.Text, unlike the format checks above.
            if (!dataLayer.businessLayer.Utility_di_validazione.isEmpty(IdRadio.Text))
            {
                if (!dataLayer.businessLayer.Utility_di_validazione.LunghezzaTestoMin(IdRadio.Text, 4))
                {
                    if (!muto) MessageBoxEx.Show("ID Radio deve avere minimo 4 caratteri.", "Dichiarazione di Trasborso", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    lblErrore.Content = "ID Radio deve avere minimo 4 caratteri.";
                    return false;
                }
            }
            else
            {
                if (!muto) MessageBoxEx.Show("L'ID Radio della barca è un campo obbligatorio.", "Dichiarazione di Trasborso", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                lblErrore.Content = "L'ID Radio della barca è un campo obbligatorio.";
                return false;
            }

            if (!string.IsNullOrWhiteSpace(tbImo.Text))
            {
                try
                {
                    // The IMO is parsed and printed again, so leading zeros are dropped: "1234567"
                    // passes, "0123456" becomes "123456" and fails, and "0000000" becomes "0" and
                    // fails.
                    if (!(int.Parse(tbImo.Text).ToString().Length == 7))
                    {
                        if (!muto) MessageBoxEx.Show("Il codice IMO deve essere composto da 7 cifre.", "Dichiarazione di Trasborso", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                        lblErrore.Content = "Il codice IMO deve essere composto da 7 cifre.";
                        return false;
                    }
                }
                catch (Exception)
                {
                    // A parse failure, such as non-digits or a value beyond the int range, gets
                    // the same 7-digit message.
                    if (!muto) MessageBoxEx.Show("Il codice IMO deve essere composto da 7 cifre.", "Dichiarazione di Trasborso", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    lblErrore.Content = "Il codice IMO deve essere composto da 7 cifre.";
                    return false;
                }
            }
            else
            {
                // An empty or whitespace-only IMO is rejected, so the field is mandatory.
                if (!muto) MessageBoxEx.Show("Il codice IMO deve essere composto da 7 cifre.", "Dichiarazione di Trasborso", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                lblErrore.Content = "Il codice IMO deve essere composto da 7 cifre.";
                return false;
            }

            // data is the combo's selected row, and it is null when nothing is selected or the
            // list was never bound.
            if (data == null)
            {
                if (!muto) MessageBoxEx.Show("Selezionare uno stato bandiera.", "Dichiarazione di Trasborso", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                lblErrore.Content = "Selezionare uno stato bandiera.";
                return false;
            }
            else
            {
                ((Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
                lblErrore.Content = "";
                return true;
            }
        }

        /// <summary>
        /// Each text handler passes the current flag-state row and validates silently, refreshing
        /// Continua and lblErrore on every change.
        /// </summary>
        private void IdUE_TextChanged(object sender, TextChangedEventArgs e)
        {
            DataRowView data = (DataRowView)cbStatoBandiera.SelectedItem;
            validaCampi(data, true);
        }

        private void IdRadio_TextChanged(object sender, TextChangedEventArgs e)
        {
            DataRowView data = (DataRowView)cbStatoBandiera.SelectedItem;
            validaCampi(data, true);
        }

        private void tbImo_TextChanged(object sender, TextChangedEventArgs e)
        {
            DataRowView data = (DataRowView)cbStatoBandiera.SelectedItem;
            validaCampi(data, true);
        }

        private void tbImo_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // This class filters only the IMO box this way: a typed "A" is cancelled and a digit
            // is kept.
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }

    }
}
