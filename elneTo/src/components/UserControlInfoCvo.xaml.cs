/*
 * A WPF form for entering or editing one participating-vessel record, keyed by App.GB.contCVO,
 * that belongs to the catch identified by App.GB.progressivoPescata. The vessel is identified
 * either by typing it into IdUETb (manual mode) or by choosing it from a list loaded from
 * DL_MV2J_JFO_TONNO_ROSSO, which fills the radio ID, name and ICCAT fields and locks them. Every
 * field change re-runs validaCampi silently, and that call enables or disables the host page's
 * Continua button. The host page drives the form through string messages: "Continua" runs
 * Conferma, which saves through DL_MV2JFCVO once the vessel passes two duplicate checks, and
 * "Indietro" asks before navigating back.
 */
using elneTo.businessLayer;
using elneTo.core;                                 
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using elneTo.Views;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace elneTo.components
{
    public partial class UserControlInfoCvo : UserControl
    {
        /// <summary>
        /// Saves the current view state as the back state and subscribes MessageHandler to the host
        /// MainView's NewMessage event. That subscription is the only way Conferma and Indietro get
        /// called.
        /// </summary>
        public UserControlInfoCvo()
        {
            InitializeComponent();
            App.GB.BackViewState = App.GB.ViewState;
            
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<String>(MessageHandler);
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Pesca Tonno Rosso", "", "");

        }

        #region Messaggi e Eventi - AssegnaControllo()
        /// <summary>
        /// Any message other than the four handled strings is ignored. "Aux" is accepted but does
        /// nothing. "Unload" detaches the handler only when App.GB.paginaPadre is set.
        /// </summary>
        public void MessageHandler(String message)
        {
            if (message == "Continua")
            {
                // codice delegato a contesto 
                Conferma();
            }
            else if (message == "Indietro")
            {
                Indietro();
            }
            else if (message == "Aux")
            {
                //codice delegato a contesto 
            }
            else if (message == "Unload")
            {
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<String>(MessageHandler);

            }


        }
        #endregion
        #region Funzionalità
        /// <summary>
        /// In edit mode the form is forced into manual mode. VerificaModo clears the three detail
        /// fields, so popolaCampi has to run after it, or the loaded values would be wiped. In
        /// insert mode a silent validation sets the initial state of the Continua button.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (App.GB.modoModifica)
            {
                this.CheckBoxManuale.IsChecked = true;
                VerificaModo();
                popolaCampi();
            }
            else
            {
                validaCampi(true);
            }
            

        }

        /// <summary>
        /// Reads only the first row returned for App.GB.contCVO. If there is no table or no row,
        /// the text boxes keep whatever they held, which after VerificaModo means empty.
        /// </summary>
        private void popolaCampi()
        {

            DL_MV2JFCVO DB = new DL_MV2JFCVO();
            DataSet res = DB.selectByContCVO(App.GB.contCVO);

            if (res.Tables.Count != 0)
            {
                if (res.Tables[0].Rows.Count != 0)
                {
                    IdUETb.Text = res.Tables[0].Rows[0]["IR_CVO"].ToString();
                    IdRadioTb.Text = res.Tables[0].Rows[0]["RC"].ToString();
                    naTb.Text = res.Tables[0].Rows[0]["NA"].ToString();
                    icaatTb.Text = res.Tables[0].Rows[0]["IN"].ToString();
                }
            }

        }
        /// <summary>
        /// Both branches return to the LISTACVTCVO view on Yes and differ only in wording.
        /// Answering No leaves the form as it is.
        /// </summary>
        private void Indietro()
        {
            // Domanda di Conferma ANNULLA
            MessageBoxResult conferma;
            if (App.GB.modoModifica)
            {
                conferma = MessageBoxEx.Show("Tutte le eventuali modifiche apportate saranno perse, continuare?", "Annulla modifiche", MessageBoxButton.YesNo,
                                              MessageBoxImage.Question, TextAlignment.Center, "", "", "");

                if (conferma.Equals(MessageBoxResult.Yes))
                {
                    ViewState.getInstance().getViewState_STATIC(path.LISTACVTCVO, "GDB", "vs=", App.GB.pagina);
                }
            }
            else
            {
                conferma = MessageBoxEx.Show("Annullare l'inserimento?", "Annulla", MessageBoxButton.YesNo,
                                              MessageBoxImage.Question, TextAlignment.Center, "", "", "");

                if (conferma.Equals(MessageBoxResult.Yes))
                {
                    ViewState.getInstance().getViewState_STATIC(path.LISTACVTCVO, "GDB", "vs=", App.GB.pagina);
                }
            }
        }

        /// <summary>
        /// Validation here is not silent, so the user sees a message box for the first failing
        /// rule. Only then does the form check for duplicates and save. Any exception from
        /// validation, the checks or the save is caught and shown in full with ex.ToString().
        /// </summary>
        private void Conferma()
        {
            String newCont = "";

            try
            {

                // Se validati controlli allora salva
                if (validaCampi(false))
                {
                    // In list mode the hidden IdUETb is filled with the chosen list text. Every
                    // later check and the save read IdUETb.Text, so this copy has to come first.
                    if (IdUETb.Visibility != Visibility.Visible) IdUETb.Text = cbListaJFO.Text;


                    if (App.GB.modoModifica)
                    {
                        DL_MV2JFCVO cvo = new DL_MV2JFCVO();

                        // Unlike the insert path, this check also receives App.GB.contCVO. It
                        // fails with the same 'Catturante' message as the transfer check below.
                        if (!cvo.verificaCVOesistenteModifica(IdUETb.Text, App.GB.progressivoPescata, App.GB.contCVO))
                        {
                            DL_MV2JFCVT transito = new DL_MV2JFCVT();

                            if (!transito.isNaveCatturaTrasferimento(this.IdUETb.Text, App.GB.progressivoPescata))
                            {
                                // The name and the EU ID are stored in upper case, while the radio
                                // ID and ICCAT are stored as typed. The row updated is the one
                                // identified by App.GB.contCVO.
                                cvo.update(this.IdRadioTb.Text, this.naTb.Text.ToUpperInvariant(), this.icaatTb.Text, this.IdUETb.Text.ToUpperInvariant(), App.GB.contCVO);
                                MessageBoxEx.Show("La barca 'Partecipante' JFO è stata aggiornata.", "Modifica nave JFO", MessageBoxButton.OK, MessageBoxImage.Information, TextAlignment.Center, "", "", "");
                                ViewState.getInstance().getViewState_STATIC(path.MODIFICATONNOROSSOCVO, "GDB", "vs=", App.GB.pagina);
                            }
                            else
                            {
                                MessageBoxEx.Show("La nave con l'identificativo " + this.IdUETb.Text + " è già stata indicata come nave 'Catturante'.", "Dichiarazione di Pesca Tonno Rosso", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                            }




                        }
                        else
                        {
                            MessageBoxEx.Show("La nave con l'identificativo " + this.IdUETb.Text + " è già stata indicata come nave 'Catturante'.", "Dichiarazione di Pesca Tonno Rosso", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                        }
                    }
                    else
                    {
                        DL_MV2JFCVO cvo = new DL_MV2JFCVO();

                        if (!cvo.verificaCVOesistente(this.IdUETb.Text, App.GB.progressivoPescata))
                        {

                            DL_MV2JFCVT transito = new DL_MV2JFCVT();

                            if (!transito.isNaveCatturaTrasferimento(this.IdUETb.Text, App.GB.progressivoPescata))
                            {
                                // insert returns the key of the new row. It is written to
                                // App.GB.contCVO before navigating, so the next view works on the
                                // record just created.
                                newCont = cvo.insert(App.GB.ir, this.IdRadioTb.Text, this.naTb.Text.ToUpperInvariant(), this.icaatTb.Text, App.GB.progressivoPescata, this.IdUETb.Text.ToUpperInvariant());

                                MessageBoxEx.Show("La barca 'Partecipante' JFO è stata aggiornata.", "Modifica nave JFO", MessageBoxButton.OK, MessageBoxImage.Information, TextAlignment.Center, "", "", "");
                                // in questo caso va riaggiornato il contCvo2JF
                                App.GB.contCVO = newCont;
                                ViewState.getInstance().getViewState_STATIC(path.MODIFICATONNOROSSOCVO, "GDB", "vs=", App.GB.pagina);
                            }
                            else
                            {
                                MessageBoxEx.Show("La nave con l'identificativo " + this.IdUETb.Text + " è già stata indicata come nave 'Catturante'.", "Dichiarazione di Pesca Tonno Rosso", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                            }
                        }
                        else
                        {
                            // Only the insert path reports a duplicate participant with its own
                            // message. The edit path reuses the 'Catturante' text.
                            MessageBoxEx.Show("E' stata già inserita una barca partecipante con l'identificativo " + this.IdUETb.Text + ".", "Dichiarazione di Pesca Tonno Rosso", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore durante l'inserimento della barca partecipante. Impossibile proseguire.\n\nErr.:" + ex.ToString(), "Dichiarazione di Pesca Tonno Rosso", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Continua is disabled first, so every early return leaves it disabled, and only the final
        /// success path re-enables it. When muto is true, message boxes are suppressed but
        /// lblErrore still shows the failing rule.
        /// </summary>
        private bool validaCampi(Boolean muto)
        {
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            lblErrore.Content = "";

            // In list mode the only rule is a non-empty selection, flagged by a red border with no
            // label text. The manual-mode rules below are skipped.
            if (cbListaJFO.Visibility == Visibility.Visible)
            {
                if (cbListaJFO.Text == "")
                {
                    cbListaJFO.BorderBrush = Brushes.Red;
                    return false;
                }
                else
                {
                    cbListaJFO.BorderBrush = Brushes.Navy;
                }
            }
            else
            {
                // Manual-mode rules are checked in order, and the first one that fails is
                // reported: ID format, forbidden characters in all four fields, radio ID present,
                // ICCAT present. The name is checked for characters but not required.
                if (!Utility_di_validazione.isIRValido(this.IdUETb.Text.Trim()))
                {
                    if (!muto) MessageBoxEx.Show("Inserire un ID UE valido, nel seguente formato: primi 3 caratteri alfabetici e i restanti nove numerici (Es: ITA000000000) ", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                    lblErrore.Content = "Inserire un ID UE valido, nel seguente formato: primi 3 caratteri alfabetici e i restanti nove numerici (Es: ITA000000000) ";
                    return false;
                }
                else if (!Utility.caratteriValidi(this.IdUETb.Text.Trim()) || !Utility.caratteriValidi(this.naTb.Text.Trim()) || !Utility.caratteriValidi(this.IdRadioTb.Text.Trim()) || !Utility.caratteriValidi(this.icaatTb.Text.Trim()))
                {
                    if (!muto) MessageBoxEx.Show("Non inserire caratteri non validi ';' '<' '>' ", "Dichiarazione di Pesca Tonno Rosso", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                    lblErrore.Content = "Non inserire caratteri non validi ';' '<' '>' ";
                    return false;
                }
                else if (Utility_di_validazione.isEmpty(this.IdRadioTb.Text))
                {
                    if (!muto) MessageBoxEx.Show("L'ID Radio della barca è un campo obbligatorio.", "Dichiarazione di Pesca Tonno Rosso", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                    lblErrore.Content = "L'ID Radio della barca è un campo obbligatorio.";
                    return false;
                }
                else if (Utility_di_validazione.isEmpty(this.icaatTb.Text))
                {
                    if (!muto) MessageBoxEx.Show("Il campo ICCAT è obbligatorio.", "Dichiarazione di Pesca Tonno Rosso", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                    lblErrore.Content = "Il campo ICCAT è obbligatorio.";
                    return false;
                }
            }

            

            // Tutto OK
            ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            lblErrore.Content = "";
            return true;

        }


        #endregion

        private void IdUETb_TextChanged(object sender, TextChangedEventArgs e)
        {
            validaCampi(true);
        }

        private void IdRadioTb_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            String text = tb.Text;

            // This red border is only a visual hint. validaCampi checks just that the radio ID is
            // not empty, so a three-character value such as "AB1" shows red yet still validates.
            if (text.Length < 4)
                tb.BorderBrush = Brushes.Red;
            else
                tb.BorderBrush = Brushes.Navy;

            validaCampi(true);
        }

        private void naTb_TextChanged(object sender, TextChangedEventArgs e)
        {
            validaCampi(true);
        }

        private void icaatTb_TextChanged(object sender, TextChangedEventArgs e)
        {
            validaCampi(true);
        }

        /// <summary>
        /// Binds the combo to the first table's DefaultView and displays the num_UE column, since
        /// Columns[...].ToString() yields the column name. SelectedIndex -1 leaves nothing chosen.
        /// With no table the combo stays unbound.
        /// </summary>
        private void listaJFO_Loaded(object sender, RoutedEventArgs e)
        {
            DL_MV2J_JFO_TONNO_ROSSO DB = new DL_MV2J_JFO_TONNO_ROSSO();
            DataSet res = DB.select();

            if (res.Tables.Count != 0)
            {
                cbListaJFO.ItemsSource = res.Tables[0].DefaultView;

                cbListaJFO.DisplayMemberPath = res.Tables[0].Columns["num_UE"].ToString();
                cbListaJFO.SelectedIndex = -1;
            }

        }
        /// <summary>
        /// Copies id_radio, nome and iccat from the selected row into the locked fields, or clears
        /// them when the combo text is empty. It then revalidates so the Continua button follows
        /// the selection.
        /// </summary>
        private void RicaricaJFO()
        {
            if (cbListaJFO.Text != "")
            {
                // Relies on a non-empty combo text meaning SelectedItem holds a DataRowView from
                // the bound table.
                DataRowView elm = (DataRowView)cbListaJFO.SelectedItem;
                IdRadioTb.Text = elm["id_radio"].ToString();
                naTb.Text = elm["nome"].ToString();
                icaatTb.Text = elm["iccat"].ToString();

            }
            else
            {
                IdRadioTb.Text = "";
                naTb.Text = "";
                icaatTb.Text = "";
            }

            validaCampi(true);
        }
        /// <summary>
        /// Manual mode shows IdUETb and unlocks the detail fields. List mode shows the combo, locks
        /// the fields because they are filled from the list, and clears the selection.
        /// </summary>
        private void VerificaModo()
        {
            if (CheckBoxManuale.IsChecked.GetValueOrDefault())
            {
                IdUETb.Visibility = Visibility.Visible;
                cbListaJFO.Visibility = Visibility.Hidden;

                IdRadioTb.IsEnabled = true;
                naTb.IsEnabled = true;
                icaatTb.IsEnabled = true;


            }
            else
            {
                IdUETb.Visibility = Visibility.Hidden;
                cbListaJFO.Visibility = Visibility.Visible;

                IdRadioTb.IsEnabled = false;
                naTb.IsEnabled = false;
                icaatTb.IsEnabled = false;
                cbListaJFO.SelectedIndex = -1;



            }
            // Both modes clear the three detail fields, so values never carry over when the mode
            // is switched. IdUETb itself is not cleared.
            IdRadioTb.Text = "";
            naTb.Text = "";
            icaatTb.Text = "";
        }

        /// <summary>
        /// Revalidation follows the mode switch because the fields were just cleared, and the rules
        /// differ between modes.
        /// </summary>
        private void CheckBoxManuale_Click(object sender, RoutedEventArgs e)
        {
            VerificaModo();
            validaCampi(true);

        }

        /// <summary>
        /// List choices are applied when the dropdown closes, not on every selection change.
        /// </summary>
        private void cbListaJFO_DropDownClosed(object sender, EventArgs e)
        {
            RicaricaJFO();
        }
    }
}
