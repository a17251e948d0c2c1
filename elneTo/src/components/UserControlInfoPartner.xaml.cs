/*
 * Collects a partner vessel's data for the current pescata and stores it through DL_MV2JFPFP. The
 * constructor subscribes MessageHandler to the main view's message source, so the shared page
 * buttons arrive here as "Continua", "Indietro" or "Unload" strings. Each TextChanged and
 * SelectionChanged handler here reruns validaCampi silently. validaCampi keeps the main view's
 * cmdContinua disabled and lblErrore filled until every check passes. Conferma runs the same
 * validation with message boxes, then checks for a duplicate before inserting. Both country combos
 * are filled from DL_MV2J_PAES, showing NOME and carrying SIGLA as their value.
 */
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlInfoPartner.xaml
    /// </summary>
    public partial class UserControlInfoPartner : UserControl
    {
        /// <summary>
        /// The handler is attached to whatever AssegnaControllo returns on App.GB.pagina at the
        /// time this control is built. The "Unload" message later detaches it from the page held in
        /// App.GB.paginaPadre instead.
        /// </summary>
        public UserControlInfoPartner()
        {
            InitializeComponent();

            // REGISTRO LA FUNZIONE
            ((Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;

            //DEFINISCO ATTIVIAZIONE BOTTONI
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Operazione di Pesca", "", "");
        }

        /// <summary>
        /// Dispatch uses exact, case-sensitive string matches, and any other message falls through
        /// and does nothing. "Unload" removes the subscription only when App.GB.paginaPadre is not
        /// null; when it is null the handler stays attached.
        /// </summary>
        public void MessageHandler(string message)
        {
            //CONTROLLO DI SE DEVO ESEGUIRE IL METODO
            if (message == "Continua")
            {
                // Runs full validation with message boxes and, if it passes, the duplicate check,
                // the insert and the move to the partner list.
                Conferma();
            }
            else if (message == "Indietro")
            {
                // Leaves the page without saving anything entered here.
                Indietro();
            }
            else if (message == "Aux")
            {
                // "Aux" is accepted and ignored, which has the same outcome as an unknown message.
                return;
            }
            else if (message == "Unload")
            {
                // DISATTIVO LE FUNZIONI DA ListaBarca
                if (App.GB.paginaPadre != null) ((Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }



        //*************************** EVENTI SUI CONTROLLI *************************************

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the flag combo each time the control is loaded. Preselecting "ITA" there can
            // raise FS_partner_SelectionChanged, which already runs a silent validation.
            caricaStatiBandiera();
        }


        //*************************** METODO PRIVATO *************************************

        private void Indietro()
        {
            // Navigates to the view stored in App.GB.BackViewState, with the same "GDB" and "vs="
            // arguments that Conferma uses for the forward move.
            ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Gathers the values, validates them loudly, and refuses a partner number already recorded
        /// for the current pescata. Otherwise it inserts the partner and opens the partner list.
        /// </summary>
        private void Conferma()
        {
            // SelectedItem is read before validation; with no flag chosen data is null and
            // validaCampi shows its message.
            DataRowView data = (DataRowView)FS_partner.SelectedItem;

            // The fallback only avoids reading a column from a null row, because a null row fails
            // validation before sigla is ever used.
            string sigla = data != null ? data["SIGLA"].ToString() : "";
            // Passed as typed, without trimming, to both the duplicate check and the insert.
            // validaCampi, by contrast, trims the number before checking its format and comparing
            // it with the vessel's own number.
            string numeroUE = IR_partner.Text;
            string idPescata = App.GB.progressivoPescata;
            // Joined as textBox2, a space, then textBox1: with textBox2 "AAA" and textBox1 "BBB"
            // the value is "AAA BBB". Both fields are also passed to the insert separately.
            string nomecomandante = textBox2.Text + " " + textBox1.Text;

            // With false, validaCampi shows a message box for the first failing check and stops
            // there, leaving cmdContinua disabled.
            if (validaCampi(data, false))
            {
                // The same data-layer object both looks up an existing partner for the pescata and
                // inserts the new one.
                DL_MV2JFPFP dlFP = new DL_MV2JFPFP();

                //CONTROLLO SE ESISTE GIA NAVE PARTNER
                if (!dlFP.selectControlloNavePartner(idPescata, numeroUE))
                {
                    // The try covers the cbStato read, the insert and the navigation. A failure in
                    // any of them shows the error box and the page stays where it is.
                    try
                    {
                        // validaCampi never checks cbStato. With nothing selected, SelectedValue
                        // is null and ToString throws, which lands in the catch before any insert
                        // happens.
                        string num = cbStato.SelectedValue.ToString();

                        // Arguments go in this order: App.GB.ir, IR_partner, progressivoPescata,
                        // RC_partner, XR_partner, flag SIGLA, NA_partner, joined name, textBox1,
                        // textBox2, textBox3, textBox5, textBox4, cbStato value, txtNumero.
                        // textBox5 comes before textBox4 here, the reverse of the order in which
                        // validaCampi checks them.
                        dlFP.insertNavePartner(App.GB.ir, IR_partner.Text, App.GB.progressivoPescata, RC_partner.Text, XR_partner.Text, sigla, NA_partner.Text, nomecomandante, textBox1.Text, textBox2.Text,
                                                                   textBox3.Text, textBox5.Text, textBox4.Text, num, txtNumero.Text);

                        // Reached only when insertNavePartner returned without throwing.
                        ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.LISTAPARTNER, "GDB", "vs=", App.GB.pagina);
                    }
                    catch (Exception ex)
                    {
                        // ex.ToString() puts the exception type, message and stack trace into the
                        // box.
                        MessageBoxEx.Show("Si è verificato un errore durante l'inserimento della nave partner. Impossibile proseguire." + "\n" + "\n" + "Err.:" + ex.ToString(), "Dichiarazione di Operazione di Pesca",
                                        MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    }
                }
                else
                {
                    // Reached when selectControlloNavePartner reports this numeroUE for this
                    // idPescata; nothing is written.
                    MessageBoxEx.Show("Per la pescata corrente è già stata inserita questa nave partner.", "Dichiarazione di Operazione di Pesca",
                                        MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                }
            }
        }

        /// <summary>
        /// Fills the second country combo from its own query of the same table. Its SIGLA value
        /// reaches insertNavePartner as num.
        /// </summary>
        private void cbStato_Loaded(object sender, RoutedEventArgs e)
        {
            // Compared below against each row's SIGLA; a matching row becomes the selection.
            string controllaStato = "";

            //💾 RECUPERO LA SIGLA DELLA BANDIERA
            DL_MV2J_PAES dlPaes = new DL_MV2J_PAES();
            // This is a fresh query, separate from the one in caricaStatiBandiera.
            DataSet ds = dlPaes.select();

            //CARICO LA COBO
            cbStato.ItemsSource = ds.Tables[0].DefaultView;               // ITEMSOURCE
            // DisplayMemberPath and SelectedValuePath receive the column names, so the combo shows
            // NOME and SelectedValue yields SIGLA.
            cbStato.DisplayMemberPath = ds.Tables[0].Columns["NOME"].ToString();
            cbStato.SelectedValuePath = ds.Tables[0].Columns["SIGLA"].ToString();


            //imposto a mano i valori della combo sulla base del click fatto dall'utente
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // If several rows share the SIGLA, the last match wins, because the loop keeps
                // overwriting SelectedIndex.
                if (ds.Tables[0].Rows[i]["SIGLA"].ToString().Equals(controllaStato))
                    cbStato.SelectedIndex = i;
            }

            // When no row matched, SelectedIndex is still -1 and "ITA" is chosen by value. If no
            // row has SIGLA "ITA", the combo stays unselected.
            if (cbStato.SelectedIndex == -1)
                cbStato.SelectedValue = "ITA";
        }

        //**** METODO VALIDAZIONE CAMPI ****
        private bool validaCampi(DataRowView data, bool muto)
        {
            //disabilito ifreccia next
            ((Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            // cmdContinua was just disabled, and only the success path at the end enables it
            // again, so every early return leaves it off. Checks stop at the first failure, so
            // lblErrore shows one error at a time. The order is: flag, register number, radio, XR,
            // NA, forbidden characters, name, surname, comune, CAP, address.
            if (data == null)
            {
                // Called with muto true from the change handlers, so no box appears while typing;
                // lblErrore is updated either way.
                if (!muto)
                    MessageBoxEx.Show("Selezionare lo stato di bandiera della nave Partner.", "Dichiarazione di Operazione di Pesca",
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                // lblErrore is shown even when the box is suppressed, so it is the only feedback
                // while editing.
                lblErrore.Content = "Selezionare lo stato di bandiera della nave Partner.";

                return false;
            }
            else
            {
                // The register number must be filled, exactly 12 characters long, well formed, and
                // different from the vessel's own number.
                if (!Utility_di_validazione.isEmpty(IR_partner.Text)) //il campo non è VUOTO
                {
                    // Checking maximum and minimum at 12 together requires exactly 12 characters:
                    // 11 fails the minimum, 13 fails the maximum. The length is taken before
                    // trimming, so surrounding spaces count.
                    if (!Utility_di_validazione.LunghezzaTestoMax(IR_partner.Text, 12) || !Utility_di_validazione.LunghezzaTestoMin(IR_partner.Text, 12)) //se testo è più corto o più lungo di 12 -> errore
                    {
                        if (!muto)
                            MessageBoxEx.Show("Il numero di registro deve essere composto da 12 caratteri.", "Dichiarazione di Operazione di Pesca",
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                        lblErrore.Content = "Il numero di registro UE deve essere composto da 12 caratteri.";

                        return false;
                    }

                    // The format check receives trimmed text. Its message describes 3 letters
                    // followed by 9 digits.
                    if (!Utility_di_validazione.isIRValido(IR_partner.Text.Trim()))
                    {
                        if (!muto)
                            MessageBoxEx.Show("Inserire un numero di registro UE valido, nel seguente formato: primi 3 caratteri alfabetici e i restanti nove numerici (Es: ITA000000000)", "Dichiarazione di Operazione di Pesca",
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                        lblErrore.Content = "Inserire un numero di registro UE valido: primi 3 caratteri alfabetici e i restanti nove numerici (Es: ITA000000000)";

                        return false;
                    }

                    //La nave partner non può essere lei stessa
                    if (IR_partner.Text.Trim().ToLower() == App.GB.ir.ToLower())
                    {
                        // Both sides are lowercased and the input is also trimmed, so
                        // "itA000000001" matches an App.GB.ir of "ITA000000001".
                        if (!muto)
                            MessageBoxEx.Show("Non è possibile inserire il proprio Numero UE.", "Dichiarazione di Operazione di Pesca",
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                        lblErrore.Content = "Non è possibile inserire il proprio Numero UE.";

                        return false;
                    }
                }
                else
                {
                    // An empty register number stops validation here, before any radio check.
                    if (!muto)
                        MessageBoxEx.Show("Il numero di registro UE della barca è un campo obbligatorio.", "Dichiarazione di Operazione di Pesca",
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                    lblErrore.Content = "Il numero di registro UE della barca è un campo obbligatorio.";

                    return false;
                }

                //Controllo RC
                if (!Utility_di_validazione.isRadioValido(RC_partner.Text.Trim()))
                {
                    // When isRadioValido fails, the user sees the 4-character message. When it
                    // passes, the branch below still checks that the untrimmed text is not empty
                    // and has at least 4 characters.
                    if (!muto)
                        MessageBoxEx.Show("Inserire un ID Radio (minimo 4 caratteri) ", "Errore",
                            MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                    lblErrore.Content = "Inserire un ID Radio (minimo 4 caratteri)";

                    return false;
                }
                else
                {
                    if (!Utility_di_validazione.isEmpty(RC_partner.Text))
                    {
                        // With a minimum of 4, "AB1" fails and "AB12" passes.
                        if (!Utility_di_validazione.LunghezzaTestoMin(RC_partner.Text, 4))
                        {
                            if (!muto)
                                MessageBoxEx.Show("IRCS Radio deve avere minimo 4 caratteri.", "Dichiarazione di Operazione di Pesca",
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                            lblErrore.Content = "IRCS Radio deve avere minimo 4 caratteri.";

                            return false;
                        }
                    }
                    else
                    {
                        if (!muto)
                            MessageBoxEx.Show("L'IRCS Radio della barca è un campo obbligatorio.", "Dichiarazione di Operazione di Pesca",
                                MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                        lblErrore.Content = "L'IRCS Radio della barca è un campo obbligatorio.";

                        return false;
                    }

                    //Controllo XR
                    if (Utility_di_validazione.isEmpty(XR_partner.Text))
                    {
                        // XR is required and may be at most 14 characters.
                        if (!muto)
                            MessageBoxEx.Show("Digitare il numero di immatricolazione della nave Partner.", "Dichiarazione di Operazione di Pesca",
                                            MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                        lblErrore.Content = "Digitare il numero di immatricolazione della nave Partner.";

                        return false;
                    }
                    else
                    {
                        // LunghezzaTestoMax with 14 lets "12345678901234" through and rejects any
                        // 15th character.
                        if (!Utility_di_validazione.LunghezzaTestoMax(XR_partner.Text, 14)) //GOL INPUT DA COMANDO PER NAVI ITALIANE
                        {
                            if (!muto)
                                MessageBoxEx.Show("Il numero di immatricolazione non può essere composto da più di 14 caratteri.", "Dichiarazione di Operazione di Pesca",
                                        MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                            lblErrore.Content = "Il numero di immatricolazione non può essere composto da più di 14 caratteri.";

                            return false;
                        }

                        //Controllo NA
                        if (!Utility_di_validazione.isEmpty(NA_partner.Text))
                        {
                            // NA is optional; it is only length-checked when filled, up to 35
                            // characters.
                            if (!Utility_di_validazione.LunghezzaTestoMax(NA_partner.Text, 35))
                            {
                                if (!muto)
                                    MessageBoxEx.Show("Il nome della nave Partner non può essere composto da più di 35 caratteri.", "Dichiarazione di Operazione di Pesca",
                                        MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                                lblErrore.Content = "Il nome della nave Partner non può essere composto da più di 35 caratteri.";

                                return false;
                            }
                        }

                        // Runs after the individual IR, RC, XR and NA checks but before the
                        // commander fields. It applies caratteriValidi to the trimmed text of nine
                        // fields; txtNumero is not among them.
                        if (
                            !elneTo.businessLayer.Utility.caratteriValidi(textBox5.Text.Trim()) ||
                            !elneTo.businessLayer.Utility.caratteriValidi(NA_partner.Text.Trim()) ||
                            !elneTo.businessLayer.Utility.caratteriValidi(XR_partner.Text.Trim()) ||
                            !elneTo.businessLayer.Utility.caratteriValidi(RC_partner.Text.Trim()) ||
                            !elneTo.businessLayer.Utility.caratteriValidi(textBox1.Text.Trim()) ||
                            !elneTo.businessLayer.Utility.caratteriValidi(textBox2.Text.Trim()) ||
                            !elneTo.businessLayer.Utility.caratteriValidi(textBox3.Text.Trim()) ||
                            !elneTo.businessLayer.Utility.caratteriValidi(textBox4.Text.Trim()) ||
                            !elneTo.businessLayer.Utility.caratteriValidi(IR_partner.Text.Trim())
                            )
                        {
                            if (!muto)
                                MessageBoxEx.Show("Non inserire caratteri non validi ';' '<' '>'", "Dichiarazione di Operazione di Pesca",
                                            MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                            lblErrore.Content = "Non inserire caratteri non validi ';' '<' '>'";

                            return false;
                        }

                        //CONTROLLO TESTBOX "Nome"
                        if (!Utility_di_validazione.isEmpty(textBox1.Text)) //il campo NON è VUOTO
                        {
                            // The name may be at most 40 characters, so 41 fails.
                            if (!Utility_di_validazione.LunghezzaTestoMax(textBox1.Text, 40)) //se testo NON rientra in 40 caratteri -> errore
                            {
                                if (!muto)
                                    MessageBoxEx.Show("Il nome del Comandante non può essere composto da più di 40 caratteri.", "Dichiarazione di Operazione di Pesca",
                                            MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                                lblErrore.Content = "Il nome del Comandante non può essere composto da più di 40 caratteri.";

                                return false;
                            }
                        }
                        else // è vuoto
                        {
                            if (!muto)
                                MessageBoxEx.Show("Il nome del Comandante è un campo obbligatorio.", "Dichiarazione di Operazione di Pesca",
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                            lblErrore.Content = "Il nome del Comandante è un campo obbligatorio.";

                            return false;
                        }

                        //CONTROLLO TESTBOX "Cognome"
                        if (!Utility_di_validazione.isEmpty(textBox2.Text)) //il campo NON è VUOTO
                        {
                            // The surname has the same 40-character limit as the name.
                            if (!Utility_di_validazione.LunghezzaTestoMax(textBox2.Text, 40)) //se testo NON rientra in 40 caratteri -> errore
                            {
                                if (!muto)
                                    MessageBoxEx.Show("Il cognome del Comandante non può essere composto da più di 40 caratteri.", "Dichiarazione di Operazione di Pesca",
                                            MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                                lblErrore.Content = "Il cognome del Comandante non può essere composto da più di 40 caratteri.";

                                return false;
                            }
                        }
                        else
                        {
                            if (!muto)
                                MessageBoxEx.Show("Il cognome del Comandante è un campo obbligatorio.", "Dichiarazione di Operazione di Pesca",
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                            lblErrore.Content = "Il cognome del Comandante è un campo obbligatorio.";

                            return false;
                        }

                        //CONTROLLO TESTBOX "Comune"
                        if (!Utility_di_validazione.isEmpty(textBox4.Text)) //il campo NON è VUOTO
                        {
                            // The comune may be at most 70 characters.
                            if (!Utility_di_validazione.LunghezzaTestoMax(textBox4.Text, 70)) //se testo NON rientra in 70 caratteri -> errore
                            {
                                if (!muto)
                                    MessageBoxEx.Show("Il comune del Comandante non può essere composto da più di 70 caratteri.", "Dichiarazione di Operazione di Pesca",
                                            MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                                lblErrore.Content = "Il comune del Comandante non può essere composto da più di 70 caratteri.";

                                return false;
                            }
                        }
                        else
                        {
                            if (!muto)
                                MessageBoxEx.Show("Il comune del Comandante è un campo obbligatorio.", "Dichiarazione di Operazione di Pesca",
                                MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                            lblErrore.Content = "Il comune del Comandante è un campo obbligatorio.";

                            return false;
                        }

                        //CONTROLLO TESTBOX "CAP"
                        if (!Utility_di_validazione.isEmpty(textBox5.Text)) //il campo NON è VUOTO
                        {
                            // LunghezzaTestoOK with 5 matches the message's exact 5-character rule
                            // on untrimmed text. Cap then checks the characters of the trimmed
                            // text.
                            if (!Utility_di_validazione.LunghezzaTestoOK(textBox5.Text, 5)) //se testo è sbagliato in lunghezza -> errore
                            {
                                if (!muto)
                                    MessageBoxEx.Show("Il CAP deve essere di 5 caratteri.", "Dichiarazione di Operazione di Pesca",
                                            MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                                lblErrore.Content = "Il CAP deve essere di 5 caratteri.";

                                return false;
                            }

                            //se il campo non è VUOTO
                            if (!Utility_di_validazione.Cap(textBox5.Text.Trim()))
                            {
                                // Reached only when the length is already right, so this message
                                // is about the characters themselves.
                                if (!muto)
                                    MessageBoxEx.Show("Carattere non valido nel CAP.", "Dichiarazione di Operazione di Pesca",
                                            MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                                lblErrore.Content = "Carattere non valido nel CAP.";

                                return false;
                            }
                        }
                        else
                        {
                            if (!muto)
                                MessageBoxEx.Show("Il CAP del Comandante è un campo obbligatorio.", "Dichiarazione di Operazione di Pesca",
                                MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                            lblErrore.Content = "Il CAP del Comandante è un campo obbligatorio.";

                            return false;
                        }

                        //CONTROLLO TESTBOX "Via"
                        if (!Utility_di_validazione.isEmpty(textBox3.Text)) //il campo NON è VUOTO
                        {
                            // The address may be at most 100 characters.
                            if (!Utility_di_validazione.LunghezzaTestoMax(textBox3.Text, 100)) //se testo NON rientra in 100 caratteri -> errore
                            {
                                if (!muto)
                                    MessageBoxEx.Show("L'indirizzo del Comandante non può essere composto da più di 100 caratteri.", "Dichiarazione di Operazione di Pesca",
                                            MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                                lblErrore.Content = "L'indirizzo del Comandante non può essere composto da più di 100 caratteri.";

                                return false;
                            }
                        }
                        else
                        {
                            if (!muto)
                                MessageBoxEx.Show("L'indirizzo del Comandante è un campo obbligatorio.", "Dichiarazione di Operazione di Pesca",
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");

                            lblErrore.Content = "L'indirizzo del Comandante è un campo obbligatorio.";

                            return false;
                        }

                        //abilito tasto next
                        ((Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;

                        //svuoto errore
                        lblErrore.Content = "";

                        // Reached only after every check passed; the button was enabled and the
                        // label cleared just before this.
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Fills FS_partner, the combo whose selected DataRowView drives validaCampi and whose
        /// SIGLA goes to the insert.
        /// </summary>
        private void caricaStatiBandiera() //💾💾
        {
            DL_MV2J_PAES dlPaes = new DL_MV2J_PAES();
            DataSet ds = dlPaes.select();

            //💎 ❎ GESTIONE ERRORI ELIMINATA IN QUANTO CASI IMPROBABILI
            if (ds.Tables.Count != 0)
            {
                // Only the first table is used. With no tables the combo stays empty, no flag can
                // be chosen, and validation always stops at the flag check.
                FS_partner.ItemsSource = ds.Tables[0].DefaultView;
                FS_partner.DisplayMemberPath = ds.Tables[0].Columns["NOME"].ToString();
                FS_partner.SelectedValuePath = ds.Tables[0].Columns["SIGLA"].ToString();
                // Preselects by SIGLA value. It has to come after ItemsSource and
                // SelectedValuePath are set, because the value is matched against those items
                // through that path.
                FS_partner.SelectedValue = "ITA";
            }
        }

        //**** GESTIONE VALIDAZIONE CAMPI ****
        private void IR_partner_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each change handler passes FS_partner's current row and true, so validation runs
            // silently and updates the button and label as the user types.
            DataRowView data = (DataRowView)FS_partner.SelectedItem;

            validaCampi(data, true);
        }

        private void RC_partner_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The cast assumes this handler is only attached to a TextBox.
            TextBox textBox = (TextBox)sender;

            string txt = textBox.Text;

            // Colours the border from the raw length: "ABC" is red, "ABCD" is navy. This only
            // affects appearance; validaCampi decides validity.
            if (txt.Length < 4)
                textBox.BorderBrush = Brushes.Red;
            else
                textBox.BorderBrush = Brushes.Navy;

            DataRowView data = (DataRowView)FS_partner.SelectedItem;

            validaCampi(data, true);
        }

        private void XR_partner_TextChanged(object sender, TextChangedEventArgs e)
        {
            DataRowView data = (DataRowView)FS_partner.SelectedItem;

            validaCampi(data, true);
        }

        private void NA_partner_TextChanged(object sender, TextChangedEventArgs e)
        {
            DataRowView data = (DataRowView)FS_partner.SelectedItem;

            validaCampi(data, true);
        }

        private void textBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The cast assumes this handler is only attached to a TextBox.
            TextBox textBox = (TextBox)sender;

            //Conversione in MAIUSCOLO
            textBox.Text = textBox.Text.ToUpper();

            // Assigning Text moves the caret, so it is placed at the end to keep new characters
            // appended. An edit made in the middle also ends with the caret at the end.
            textBox.CaretIndex = textBox.Text.Length;

            DataRowView data = (DataRowView)FS_partner.SelectedItem;

            validaCampi(data, true);
        }

        private void textBox2_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;

            //Conversione in MAIUSCOLO
            textBox.Text = textBox.Text.ToUpper();

            // Same uppercase-and-caret handling as textBox1.
            textBox.CaretIndex = textBox.Text.Length;

            DataRowView data = (DataRowView)FS_partner.SelectedItem;

            validaCampi(data, true);
        }

        private void textBox5_TextChanged(object sender, TextChangedEventArgs e)
        {
            DataRowView data = (DataRowView)FS_partner.SelectedItem;

            validaCampi(data, true);
        }

        private void textBox4_TextChanged(object sender, TextChangedEventArgs e)
        {
            DataRowView data = (DataRowView)FS_partner.SelectedItem;

            validaCampi(data, true);
        }

        private void textBox3_TextChanged(object sender, TextChangedEventArgs e)
        {
            DataRowView data = (DataRowView)FS_partner.SelectedItem;

            validaCampi(data, true);
        }

        private void FS_partner_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;

            int index = comboBox.SelectedIndex;

            // SelectedIndex -1 means no flag row is chosen, which validaCampi also rejects.
            if (index < 0)
                comboBox.BorderBrush = Brushes.Red;
            else
                comboBox.BorderBrush = Brushes.Navy;

            DataRowView data = (DataRowView)FS_partner.SelectedItem;

            validaCampi(data, true);
        }

        private void cbStato_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;

            int index = comboBox.SelectedIndex;

            // A red border here is the only sign of an empty cbStato, since validaCampi does not
            // check it.
            if (index < 0)
                comboBox.BorderBrush = Brushes.Red;
            else
                comboBox.BorderBrush = Brushes.Navy;

            // Passes FS_partner's row, not cbStato's, so cbStato's own selection only changes its
            // border.
            DataRowView data = (DataRowView)FS_partner.SelectedItem;

            validaCampi(data, true);
        }

        private void StringValidationTextBox(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Blocks the same three characters whose presence caratteriValidi reports in
            // validaCampi. Setting Handled keeps the typed text out of the box.
            if (e.Text == ";" || e.Text == "<" || e.Text == ">")
            {
                e.Handled = true;
            }
        }

        private void NumberValidationTextBox(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // The pattern matches one or more non-digits anywhere in the input: "7" passes, while
            // "7a" or "-" is rejected through Handled.
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }

        private void txtNumero_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;

            //Conversione in MAIUSCOLO
            textBox.Text = textBox.Text.ToUpper();

            // Same uppercase-and-caret handling as textBox1, for a field that validaCampi never
            // checks.
            textBox.CaretIndex = textBox.Text.Length;

            DataRowView data = (DataRowView)FS_partner.SelectedItem;

            // Revalidates the other fields only; txtNumero's own content plays no part in the
            // result.
            validaCampi(data, true);
        }
    }
}
