/*
 * Edits the stored record of a partner vessel and its commander. On load it reads the record
 * chosen by App.GB.progressivoNavePartner into the form and binds both country combo boxes to the
 * country table. Every text or selection change reruns validaCampi silently; it writes the first
 * problem to lblErrore and enables the main view's Continua button only when all checks pass. The
 * hosting MainView drives the page through messages handled by MessageHandler: "Continua"
 * validates again with message boxes, saves through DL_MV2JFPFP and then opens the partner list.
 * The commander's country reaches cbStato through the shared App.GB.statoComandantePartner field.
 */
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Views;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;
using elneTo.Resources;
using elneTo.businessLayer;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlModificaInfoPartner.xaml
    /// </summary>
    public partial class UserControlModificaInfoPartner : UserControl
    {
        //Constructor
        public UserControlModificaInfoPartner()
        {
            // The form must be built before anything else, because the page setup and the handlers
            // below touch its named controls.
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            // Configures the host page's buttons through the boolean flags and sets the page title
            // shown for this step.
            elneTo.core.Webpart.SetupPagina(true, false, false, true, false, false, "", "Informazioni Partner");
        }

        /// <summary>
        /// Dispatches on the exact, case-sensitive message text. "Aux" and any unknown text do
        /// nothing.
        /// </summary>
        public void MessageHandler(String message)
        {
            // The "Continua" and "Indietro" messages map to save-and-continue and to going back
            // without saving.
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
                // Detaches from the controller of App.GB.paginaPadre when that page is set. If it
                // is null, no detach happens here.
                if (App.GB.paginaPadre != null)
                    ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        /// <summary>
        /// Fills the form from storage once the control is in the visual tree.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Assigning the text boxes inside this call raises their TextChanged handlers, so
            // validation runs during loading as well.
            caricaDatiNavePartner();
        }

        private void Indietro()
        {
            // Returns to the view recorded in App.GB.BackViewState. The edits on screen are not
            // saved.
            ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Saves the form only after the flag check and a full validation that shows message boxes.
        /// On success it opens the partner list; on failure it stays on this page.
        /// </summary>
        private void Conferma()
        {
            
            // Joins surname (textBox2) and name (textBox1) with one space, so "ROSSI" and "MARIO"
            // give "ROSSI MARIO". The name and surname are also passed separately below.
            String turno = textBox2.Text + " " + textBox1.Text;

            // The flag row is read from the combo's selected item, not from SelectedValue, because
            // validaCampi takes the whole row.
            DataRowView FS = (DataRowView)FS_partner.SelectedItem;

            // Returns early with a warning when no flag is selected, so the indexer on the next
            // line never runs on null.
            if (FS == null)
            {
                MessageBoxEx.Show("Selezionare uno stato bandiera.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                return;
            }

            // Reads the third column of the selected flag row, SIGLA, as the code to save.
            String idFS = FS[2].ToString();

            // Passing false shows a message box for the first failing field, since this runs on an
            // explicit user confirmation.
            if (validaCampi(FS,false) == true)
            {
                DL_MV2JFPFP navePartner = new DL_MV2JFPFP();

                try
                {

                    // Reads the commander's country code from cbStato's SIGLA value path. This
                    // runs inside the try, so any exception here is shown in the same error box
                    // and the page does not navigate.
                    String sta = cbStato.SelectedValue.ToString();


                    // The registry number and vessel name are saved upper-cased with the invariant
                    // culture. The other fields are saved as typed, and some of them were already
                    // upper-cased while typing. The row to update is the one identified by
                    // App.GB.progressivoNavePartner.
                    navePartner.updateNavePartner(App.GB.ir, IR_partner.Text.ToUpperInvariant(), RC_partner.Text,
                        XR_partner.Text, idFS, NA_partner.Text.ToUpperInvariant(), turno, App.GB.progressivoNavePartner,
                        textBox1.Text, textBox2.Text, textBox3.Text, textBox5.Text, textBox4.Text, sta, txtNumero.Text);
 
                    // Navigation happens only after the update returns without throwing.
                    ViewState.getInstance().getViewState_STATIC(path.LISTAPARTNER, "GDB", "vs=", App.GB.pagina);

                }
                catch (Exception ex)
                {
                    // Any failure from the update or from reading the combo leaves the user on
                    // this page with the exception message appended.
                    MessageBoxEx.Show("Si è verificato un errore durante l'aggiornamento della nave partner. Impossibile proseguire. Err: " + ex.Message, "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                }
            }

        }

        /// <summary>
        /// Binds the commander's country combo to the country table, showing NOME and storing
        /// SIGLA. It then selects the row whose SIGLA equals App.GB.statoComandantePartner.
        /// </summary>
        private void cbStato_Loaded(object sender, RoutedEventArgs e)
        {

            // The value comes from the shared field that caricaDatiNavePartner fills from
            // STATO_COM. If the field does not yet hold a matching code, the fallback below
            // applies.
            string colore = App.GB.statoComandantePartner;

            // Each call queries the country table again. Nothing is shared with the flag combo's
            // copy.
            DL_MV2J_PAES paes = new DL_MV2J_PAES();
            DataSet ds = paes.select();

            cbStato.ItemsSource = ds.Tables[0].DefaultView;
            cbStato.DisplayMemberPath = ds.Tables[0].Columns["NOME"].ToString();
            cbStato.SelectedValuePath = ds.Tables[0].Columns["SIGLA"].ToString();

            // The loop goes through every row without breaking, so if codes repeat, the last
            // matching row is the one selected.
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                if (ds.Tables[0].Rows[i]["SIGLA"].ToString().Equals(colore))
                    cbStato.SelectedIndex = i;
            }

            // With no matching code, the selection falls back to the "ITA" value.
            if (cbStato.SelectedIndex == -1)
                cbStato.SelectedValue = "ITA";

        }

        /// <summary>
        /// Checks the fields in a fixed order and stops at the first failure. The label therefore
        /// shows one problem at a time, and an earlier field's error hides any later one. When muto
        /// is true no message box appears, but lblErrore is still updated.
        /// </summary>
        private bool validaCampi(DataRowView data, Boolean muto)
        {
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;

            // A missing flag fails before any text field is checked. This is what the label shows
            // while the flag combo is still unbound during loading.
            if (data == null)
            {
                if (!muto)
                    MessageBoxEx.Show("Selezionare lo stato di bandiera della nave Partner.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                lblErrore.Content = "Selezionare lo stato di bandiera della nave Partner.";
                return false;
            }


            /*==================================== INIZIO VERIFICA DEI CAMPI DELL'INTERFACCIA =========================================*/

            //Verifiche campo IR
            if (!Utility_di_validazione.isEmpty(IR_partner.Text))
            {
                // Requiring both maximum 12 and minimum 12 means exactly 12 characters. The format
                // check after it runs on the trimmed text.
                if (!Utility_di_validazione.LunghezzaTestoMax(IR_partner.Text, 12) || !Utility_di_validazione.LunghezzaTestoMin(IR_partner.Text, 12))
                {
                    if (!muto)
                        MessageBoxEx.Show("Il numero di registro deve essere composto da 12 caratteri.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center);
                    lblErrore.Content = "Il numero di registro UE deve essere composto da 12 caratteri.";
                    return false;
                }
                else
                    if (!Utility_di_validazione.isIRValido(IR_partner.Text.Trim()))
                {
                    if (!muto)
                        MessageBoxEx.Show("Inserire un numero di registro UE valido, nel seguente formato: primi 3 caratteri alfabetici e i restanti nove numerici (Es: ITA000000000)", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                    lblErrore.Content = "Inserire un numero di registro UE valido: primi 3 caratteri alfabetici e i restanti nove numerici (Es: ITA000000000)";
                    return false;
                }
            }
            else
            {
                if (!muto)
                    MessageBoxEx.Show("Il numero di registro UE della barca è un campo obbligatorio.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                lblErrore.Content = "Il numero di registro UE della barca è un campo obbligatorio.";
                return false;
            }

            //Verifiche campo RC
            if (!Utility_di_validazione.isEmpty(RC_partner.Text))
            {
                // The radio call sign must be present and have at least 4 characters. There is no
                // upper limit here.
                if (!Utility_di_validazione.LunghezzaTestoMin(RC_partner.Text, 4))
                {
                    if (!muto)
                        MessageBoxEx.Show("IRCS Radio deve avere minimo 4 caratteri.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center);
                    lblErrore.Content = "IRCS Radio deve avere minimo 4 caratteri.";
                    return false;
                }
            }
            else
            {
                if (!muto)
                    MessageBoxEx.Show("L'IRCS Radio della barca è un campo obbligatorio.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                lblErrore.Content = "L'IRCS Radio della barca è un campo obbligatorio.";
                return false;
            }

            //Verifiche campo XR
            if (Utility_di_validazione.isEmpty(XR_partner.Text))
            {
                if (!muto)
                    MessageBoxEx.Show("Digitare il numero di immatricolazione della nave Partner.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                lblErrore.Content = "Digitare il numero di immatricolazione della nave Partner.";
                return false;
            }
            else
            {
                // The registration number is required and may have at most 14 characters.
                if (!Utility_di_validazione.LunghezzaTestoMax(XR_partner.Text, 14))
                {
                    if (!muto)
                        MessageBoxEx.Show("Il numero di immatricolazione non può essere composto da più di 14 caratteri.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center);
                    lblErrore.Content = "Il numero di immatricolazione non può essere composto da più di 14 caratteri.";
                    return false;
                }
            }

            //Verifiche campo NA
            if (!Utility_di_validazione.isEmpty(NA_partner.Text))
            {
                // The vessel name is optional; if present, it may have at most 35 characters.
                if (!Utility_di_validazione.LunghezzaTestoMax(NA_partner.Text, 35))
                {
                    if (!muto)
                        MessageBoxEx.Show("Il nome della nave Partner non può essere composto da più di 35 caratteri.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center);
                    lblErrore.Content = "Il nome della nave Partner non può essere composto da più di 35 caratteri.";
                    return false;
                }
            }


            /*============================== INIZIO NUOVI CONTROLLI =========================================*/


            if (!Utility.caratteriValidi(textBox5.Text.Trim()) ||
                !Utility.caratteriValidi(NA_partner.Text.Trim()) ||
                !Utility.caratteriValidi(XR_partner.Text.Trim()) ||
                !Utility.caratteriValidi(RC_partner.Text.Trim()) ||
                !Utility.caratteriValidi(textBox1.Text.Trim()) ||
                !Utility.caratteriValidi(textBox2.Text.Trim()) ||
                !Utility.caratteriValidi(textBox3.Text.Trim()) ||
                !Utility.caratteriValidi(textBox4.Text.Trim()) ||
                !Utility.caratteriValidi(IR_partner.Text.Trim()))
            {
                if (!muto)
                    MessageBoxEx.Show("Non inserire caratteri non validi ';' '<' '>'", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                lblErrore.Content = "Non inserire caratteri non validi ';' '<' '>'";
                return false;
            }


            /*============================== FINE NUOVI CONTROLLI =========================================*/



            //Verifica campi comandante
            if (!Utility_di_validazione.isEmpty(textBox1.Text))
            {
                // The commander's name (textBox1) and surname (textBox2) are both required, with
                // at most 40 characters each.
                if (!Utility_di_validazione.LunghezzaTestoMax(textBox1.Text, 40))
                {
                    if (!muto)
                        MessageBoxEx.Show("Il nome del Comandante non può essere composto da più di 40 caratteri.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center);
                    lblErrore.Content = "Il nome del Comandante non può essere composto da più di 40 caratteri.";
                    return false;
                }
            }
            else
            {
                if (!muto)
                    MessageBoxEx.Show("Il nome del Comandante è un campo obbligatorio.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                lblErrore.Content = "Il nome del Comandante è un campo obbligatorio.";
                return false;
            }
            if (!Utility_di_validazione.isEmpty(textBox2.Text))
            {
                if (!Utility_di_validazione.LunghezzaTestoMax(textBox2.Text, 40))
                {
                    if (!muto)
                        MessageBoxEx.Show("Il cognome del Comandante non può essere composto da più di 40 caratteri.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center);
                    lblErrore.Content = "Il cognome del Comandante non può essere composto da più di 40 caratteri.";
                    return false;
                }
            }
            else
            {
                if (!muto)
                    MessageBoxEx.Show("Il cognome del Comandante è un campo obbligatorio.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                lblErrore.Content = "Il cognome del Comandante è un campo obbligatorio.";
                return false;
            }

            // The commander's town (textBox4) is required, with at most 70 characters.
            if (!Utility_di_validazione.isEmpty(textBox4.Text))
            {
                if (!Utility_di_validazione.LunghezzaTestoMax(textBox4.Text, 70))
                {
                    if (!muto)
                        MessageBoxEx.Show("Il comune del Comandante non può essere composto da più di 70 caratteri.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center);
                    lblErrore.Content = "Il comune del Comandante non può essere composto da più di 70 caratteri.";
                    return false;
                }
            }
            else
            {
                if (!muto)
                    MessageBoxEx.Show("Il comune del Comandante è un campo obbligatorio.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                lblErrore.Content = "Il comune del Comandante è un campo obbligatorio.";
                return false;
            }

            if (!Utility_di_validazione.isEmpty(textBox5.Text))
            {
                // The postal code needs exactly 5 characters first. After that,
                // Utility_di_validazione.Cap checks its trimmed content.
                if (!Utility_di_validazione.LunghezzaTestoOK(textBox5.Text, 5))
                {
                    if (!muto)
                        MessageBoxEx.Show("Il CAP deve essere di 5 caratteri.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center);
                    lblErrore.Content = "Il CAP deve essere di 5 caratteri.";
                    return false;
                }
                if (!Utility_di_validazione.Cap(textBox5.Text.Trim()))
                {
                    if (!muto)
                        MessageBoxEx.Show("Carattere non valido nel CAP.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center);
                    lblErrore.Content = "Carattere non valido nel CAP.";
                    return false;
                }
            }
            else
            {
                if (!muto)
                    MessageBoxEx.Show("Il CAP del Comandante è un campo obbligatorio.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                lblErrore.Content = "Il CAP del Comandante è un campo obbligatorio.";
                return false;
            }

            if (!Utility_di_validazione.isEmpty(textBox3.Text))
            {
                // The commander's address (textBox3) is required, with at most 100 characters. It
                // is the last check, so the button is enabled only when every earlier check has
                // passed too.
                if (!Utility_di_validazione.LunghezzaTestoMax(textBox3.Text, 100))
                {
                    if (!muto)
                        MessageBoxEx.Show("L'indirizzo del Comandante non può essere composto da più di 100 caratteri.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center);
                    lblErrore.Content = "L'indirizzo del Comandante non può essere composto da più di 100 caratteri.";
                    return false;
                }
            }
            else
            {
                if (!muto)
                    MessageBoxEx.Show("L'indirizzo del Comandante è un campo obbligatorio.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                lblErrore.Content = "L'indirizzo del Comandante è un campo obbligatorio.";
                return false;
            }
            /*==================================== FINE VERIFICA DEI CAMPI DELL'INTERFACCIA =========================================*/

            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            // Clearing the label on success removes the message left by a previous failed run.
            lblErrore.Content = "";

            return true;
        }


        /*
         * caricamento della tabella dei paesi che poi funge anche da ItemSource della Combobox contenente gli stati
         * per cabiare la lingua mostrata nella combobox bisogna cambiare la colonna definita nella 'DisplayMemberPath'
         */
        private void caricaStatiBandiera(String codeStato)
        {
            // Binds the vessel flag combo to the country table, showing NOME and storing SIGLA. It
            // then selects the value returned by selectSigla for the stored FS code.
            DL_MV2J_PAES stati = new DL_MV2J_PAES();
            DataSet dsStati = stati.select();

            // With no table returned, the combo stays unbound and the flag check in validaCampi
            // keeps failing.
            if (dsStati.Tables.Count != 0)
            {
                this.FS_partner.ItemsSource = dsStati.Tables[0].DefaultView;
                this.FS_partner.DisplayMemberPath = dsStati.Tables[0].Columns["NOME"].ToString();
                this.FS_partner.SelectedValuePath = dsStati.Tables[0].Columns["SIGLA"].ToString();

                // Setting SelectedValue raises FS_partner_SelectionChanged, which updates the
                // border and revalidates now that a flag row exists.
                this.FS_partner.SelectedValue = stati.selectSigla(codeStato);
            }
        }

        /// <summary>
        /// Loads the partner record and copies its columns into the form. Any exception, including
        /// one thrown here for an empty DataSet, is shown in a warning box and the form keeps
        /// whatever it already held.
        /// </summary>
        private void caricaDatiNavePartner()
        {
            try
            {
                DL_MV2JFPFP infoPartner = new DL_MV2JFPFP();
                DataSet ds = infoPartner.selectInfoNavePartner(App.GB.progressivoNavePartner);

                if (ds.Tables.Count != 0)
                {
                    // Rows[0] is read before this comparison, so a table with no rows raises an
                    // exception that the catch below reports.
                    if (ds.Tables[0].Rows[0] != null)
                    {
                        this.IR_partner.Text = ds.Tables[0].Rows[0]["IR_PARTNER"].ToString();
                        this.RC_partner.Text = ds.Tables[0].Rows[0]["RC"].ToString();
                        this.XR_partner.Text = ds.Tables[0].Rows[0]["XR"].ToString();
                        this.NA_partner.Text = ds.Tables[0].Rows[0]["NA"].ToString();
                        textBox1.Text = ds.Tables[0].Rows[0]["NOME_COM"].ToString();
                        textBox2.Text = ds.Tables[0].Rows[0]["COGNOME_COM"].ToString();
                        textBox3.Text = ds.Tables[0].Rows[0]["INDIRIZZO_COM"].ToString();
                        textBox4.Text = ds.Tables[0].Rows[0]["COMUNE_COM"].ToString();
                        textBox5.Text = ds.Tables[0].Rows[0]["CAP_COM"].ToString();
                        txtNumero.Text = ds.Tables[0].Rows[0]["NUMERO_COM"].ToString();
                        // Stores the commander's country in the shared field, where cbStato_Loaded
                        // reads it to choose its selection.
                        App.GB.statoComandantePartner = ds.Tables[0].Rows[0]["STATO_COM"].ToString();
                        // The flag combo is loaded last. Until then, every validation triggered by
                        // the assignments above fails at the flag check.
                        caricaStatiBandiera(ds.Tables[0].Rows[0]["FS"].ToString());
                    }
                }
                else
                {
                    throw new Exception("Errore durante il recupero delle infromazioni sulla nave partner");
                }
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
        }

        /// <summary>
        /// Revalidates silently using the current flag row, so the Continua button and lblErrore
        /// track every edit.
        /// </summary>
        private void IR_partner_TextChanged(object sender, TextChangedEventArgs e)
        {
            DataRowView FS = (DataRowView)FS_partner.SelectedItem;
            this.validaCampi(FS,true);
        }

        private void RC_partner_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txt = (TextBox)sender;
            String testo = txt.Text;

            // The red or navy border reflects only the 4-character minimum, whatever validaCampi
            // decides about other fields.
            if (testo.Length < 4)
                txt.BorderBrush = Brushes.Red;
            else
                txt.BorderBrush = Brushes.Navy;

            DataRowView FS = (DataRowView)FS_partner.SelectedItem;
            this.validaCampi(FS,true);
        }

        private void XR_partner_TextChanged(object sender, TextChangedEventArgs e)
        {
            DataRowView FS = (DataRowView)FS_partner.SelectedItem;
            this.validaCampi(FS,true);
        }

        private void NA_partner_TextChanged(object sender, TextChangedEventArgs e)
        {
            DataRowView FS = (DataRowView)FS_partner.SelectedItem;
            this.validaCampi(FS, true);
        }

        /// <summary>
        /// Upper-cases the commander's name while typing. Assigning Text raises this handler again,
        /// but the second run changes nothing, so the recursion stops after one extra call.
        /// </summary>
        private void textBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txtBx = (TextBox)sender;
            txtBx.Text = txtBx.Text.ToUpper();
            // Moves the caret to the end, because replacing Text would otherwise leave it at a
            // different position.
            txtBx.CaretIndex = txtBx.Text.Length;
            DataRowView FS = (DataRowView)FS_partner.SelectedItem;
            this.validaCampi(FS,true);
        }

        /// <summary>
        /// Same upper-casing and caret handling as for the name, applied to the surname.
        /// </summary>
        private void textBox2_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txtBx = (TextBox)sender;
            txtBx.Text = txtBx.Text.ToUpper();
            txtBx.CaretIndex = txtBx.Text.Length;
            DataRowView FS = (DataRowView)FS_partner.SelectedItem;
            this.validaCampi(FS,true);
        }

        private void textBox5_TextChanged(object sender, TextChangedEventArgs e)
        {
            DataRowView FS = (DataRowView)FS_partner.SelectedItem;
            this.validaCampi(FS,true);
        }

        private void textBox4_TextChanged(object sender, TextChangedEventArgs e)
        {
            DataRowView FS = (DataRowView)FS_partner.SelectedItem;
            this.validaCampi(FS, true);
        }

        private void textBox3_TextChanged(object sender, TextChangedEventArgs e)
        {
            DataRowView FS = (DataRowView)FS_partner.SelectedItem;
            this.validaCampi(FS, true);
        }

        /// <summary>
        /// A red border shows while no flag is selected (index -1). Validation is rerun in any
        /// case.
        /// </summary>
        private void FS_partner_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            int index = cb.SelectedIndex;

            if (index < 0)
                cb.BorderBrush = Brushes.Red;
            else
                cb.BorderBrush = Brushes.Navy;

            DataRowView FS = (DataRowView)FS_partner.SelectedItem;
            this.validaCampi(FS,true);
        }

        /// <summary>
        /// Recolours cbStato by its own selection, but revalidates with the flag combo's row, since
        /// validaCampi does not check cbStato.
        /// </summary>
        private void cbStato_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            int index = cb.SelectedIndex;

            if (index < 0)
                cb.BorderBrush = Brushes.Red;
            else
                cb.BorderBrush = Brushes.Navy;

            DataRowView FS = (DataRowView)FS_partner.SelectedItem;
            this.validaCampi(FS,true);
        }

        /// <summary>
        /// Sets Handled for any typed text equal to ";", "&lt;" or "&gt;", so the character never
        /// reaches the box. Other input passes through unchanged.
        /// </summary>
        private void StringValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            if (e.Text == ";" || e.Text == "<" || e.Text == ">")
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The pattern matches any run of non-digit characters, so "7" is let through while "a" or
        /// "-" is marked handled and discarded. A new Regex object is built on every keystroke.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Upper-cases the number field and moves the caret to the end the same way as the name
        /// fields, then revalidates.
        /// </summary>
        private void txtNumero_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txtBx = (TextBox)sender;
            txtBx.Text = txtBx.Text.ToUpper();
            txtBx.CaretIndex = txtBx.Text.Length;
            DataRowView FS = (DataRowView)FS_partner.SelectedItem;
            this.validaCampi(FS, true);
        }
    }
}
