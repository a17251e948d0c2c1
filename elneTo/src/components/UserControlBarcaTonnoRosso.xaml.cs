/*
 * Records the tug and the company for a bluefin tuna transfer, with each side chosen either from a
 * combobox list or typed by hand depending on a checkbox. On load it looks up the transfer's PROGR
 * and any saved record; if one exists it switches both sides to manual entry, prefills the fields
 * and sets barcaInserita so that Conferma updates rather than inserts. Conferma reads the
 * transfer's latitude and longitude, compares them with the transshipment coordinates in App.GB to
 * set flagPosizione, validates, writes through bti (plus a cvt row on first insert) and requests
 * the next view. AbilitaConferma runs after every edit, mode switch or list choice and enables the
 * main page's Continua button only when the required fields are filled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using elneTo.dataLayer;
using elneTo.core;


namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlBarcaTonnoRosso.xaml
    /// </summary>
    public partial class UserControlBarcaTonnoRosso : UserControl
    {
        /// <summary>
        /// Set true only in UserControl_Loaded when a saved row is found; Conferma uses it to
        /// choose between update and insert.
        /// </summary>
        bool barcaInserita = false;
        readonly DL_MV2JRBTI bti = new DL_MV2JRBTI();
        readonly DL_MV2J_RLC rlc = new DL_MV2J_RLC();
        /// <summary>
        /// Starts at "0" and is set to "1" by Conferma when the stored position differs from the
        /// transshipment one; nothing in this control sets it back to "0".
        /// </summary>
        string flagPosizione = "0";

        public UserControlBarcaTonnoRosso()
        {
            App.GB.BackViewState = App.GB.ViewState;
            InitializeComponent();
            // Selection changes are handled as well as dropdown closing, so a keyboard choice with
            // the list closed also refills the dependent fields.
            cbListaNave.SelectionChanged += cbListaNave_SelectionChanged;
            cbListaAzienda.SelectionChanged += cbListaAzienda_SelectionChanged;

            var pag = (elneTo.Views.MainView)App.GB.pagina;
            // Routes the main page's button messages to MessageHandler; Unload removes the same
            // handler from the parent page.
            pag.AssegnaControllo().NewMessage += new Action<string>(MessageHandler);

            elneTo.core.Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Trasferimento Tonno Rosso", "", "");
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
                return;
            }
            else if (message == "Unload")
            {
                // Removal with a new delegate works because delegates compare equal when target
                // and method match.
                if (App.GB.paginaPadre != null) ((elneTo.Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
            }
        }


        private void Indietro()
        {
            ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.TRASFERIMENTOTONNO,
                                                        "GDB",
                                                        "vs=",
                                                        App.GB.pagina);
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            DL_MV2J_RLC trasferimento = new DL_MV2J_RLC();
            // If a matching transfer row exists, its PROGR replaces
            // App.GB.codiceTrasferimentoTonnoRosso; otherwise the value already in App.GB is used
            // for the lookup below.
            DataSet ds = trasferimento.selectTonnoRosso(App.GB.tonnoRosso, App.GB.ir, App.GB.codiceTrasferimentoTonnoRossoTrasferimento);
            if (ds.Tables.Count != 0)
            {
                if (ds.Tables[0].Rows.Count != 0) App.GB.codiceTrasferimentoTonnoRosso = ds.Tables[0].Rows[0]["PROGR"].ToString();

            }
            ds = bti.select(App.GB.ir, App.GB.codiceTrasferimentoTonnoRosso);
            if (ds.Tables.Count != 0)
            {
                if (ds.Tables[0].Rows.Count != 0)
                {
                    // Setting IsChecked from code does not raise the Click handlers, so the mode
                    // switches are called directly; they clear the text boxes, so the fills below
                    // must come after them.
                    CheckBoxManualeNave.IsChecked = true;
                    CheckBoxManualeAzienda.IsChecked = true;

                    VerificaModoNave();
                    VerificaModoAzienda();
                    tbNomeRimorchiatore.Text = ds.Tables[0].Rows[0]["NA2"].ToString();
                    tbMatricolaRimorchiatore.Text = ds.Tables[0].Rows[0]["MT_RIMO"].ToString();
                    tbICAATRimorchiatore.Text = ds.Tables[0].Rows[0]["IN2"].ToString();
                    tbNomeAzienda.Text = ds.Tables[0].Rows[0]["FN"].ToString();
                    tbICAATAzienda.Text = ds.Tables[0].Rows[0]["FI"].ToString();
                    barcaInserita = true;
                }
            }
        }

        private void Conferma()
        {
            DataSet ds = rlc.selectTrasferimento(App.GB.codiceTrasferimentoTonnoRosso);
            // Expects selectTrasferimento to return at least one row for the current transfer
            // code.
            string lat = ds.Tables[0].Rows[0]["LT"].ToString();
            string longi = ds.Tables[0].Rows[0]["LG"].ToString();
            string nomeRimorchiatore = "";
            string numeroAzienda = "";

            // A visible combobox means list mode and its Text is used; otherwise the manual text
            // box holds the value.
            if (cbListaNave.Visibility == Visibility.Visible) nomeRimorchiatore = cbListaNave.Text; else nomeRimorchiatore = tbNomeRimorchiatore.Text;
            if (cbListaAzienda.Visibility == Visibility.Visible) numeroAzienda = cbListaAzienda.Text; else numeroAzienda = tbNomeAzienda.Text;


            // Compared as strings, so the same number written differently counts as moved: stored
            // "45.1" against "45.10" sets the flag to "1".
            if (!lat.Equals(App.GB.latitudineTrasbordo) || !longi.Equals(App.GB.longitudineTrasbordo))//cambia se c'e' stato il rispetto dell'SFR
            {
                flagPosizione = "1";

            }
            // Passing false lets the missing-values message be shown to the user.
            if (controlloDatiOk(false))
            {

                if (barcaInserita == false)
                {
                    DL_MV2JANAG prog = new DL_MV2JANAG();
                    // The first row of this select supplies the RC, NA, IN and IR values written
                    // with both new rows.
                    DataSet dsa = prog.select();
                    string rc = dsa.Tables[0].Rows[0]["RC"].ToString();
                    string nam = dsa.Tables[0].Rows[0]["NA"].ToString();
                    string ina = dsa.Tables[0].Rows[0]["IN"].ToString();
                    string ir = dsa.Tables[0].Rows[0]["IR"].ToString();

                    bti.insert(App.GB.ir, App.GB.codiceTrasferimentoTonnoRosso, rc, nam, ina,
                    lat, longi, nomeRimorchiatore, tbICAATRimorchiatore.Text,
                    numeroAzienda, tbICAATAzienda.Text, flagPosizione, tbMatricolaRimorchiatore.Text);

                    DL_MV2JRBTI_CVT cvt = new DL_MV2JRBTI_CVT();
                    // Written only on first insert, with the same transfer keys as the bti row;
                    // the update path writes nothing here.
                    cvt.insert(App.GB.ir, App.GB.codiceTrasferimentoTonnoRosso, rc, nam, ina, null, ir);

                }
                else bti.update(App.GB.ir, App.GB.codiceTrasferimentoTonnoRosso, nomeRimorchiatore, tbICAATRimorchiatore.Text, numeroAzienda, tbICAATAzienda.Text,
                                                                            lat, longi, flagPosizione, tbMatricolaRimorchiatore.Text);
                // Requested after either insert or update, and only when validation passed.
                ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.TONNOROSSOTRASFERIMENTO,
                                                            "GDB",
                                                            "vs=",
                                                            App.GB.pagina);
            }
        }

        /// <summary>
        /// Company name and both ICCAT codes are required after trimming. verificaPulsante true
        /// suppresses only the missing-values message; the invalid-characters message is always
        /// shown. On success it also enables the Continua button.
        /// </summary>
        private bool controlloDatiOk(bool verificaPulsante)
        {
            string nomeRimorchiatore;
            string numeroAzienda;

            if (cbListaNave.Visibility == Visibility.Visible) nomeRimorchiatore = cbListaNave.Text; else nomeRimorchiatore = tbNomeRimorchiatore.Text;
            if (cbListaAzienda.Visibility == Visibility.Visible) numeroAzienda = cbListaAzienda.Text; else numeroAzienda = tbNomeAzienda.Text;

            if ("".Equals(numeroAzienda.Trim()) || "".Equals(tbICAATAzienda.Text.Trim()) || "".Equals(tbICAATRimorchiatore.Text.Trim()))
            {
                if (!verificaPulsante) MessageBoxEx.Show("Inserire i valori mancanti.", "Verifica dati", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                return false;

            }

            if (!elneTo.businessLayer.Utility.caratteriValidi(numeroAzienda.Trim()) || !elneTo.businessLayer.Utility.caratteriValidi(tbICAATAzienda.Text.Trim())
                                                                               || !elneTo.businessLayer.Utility.caratteriValidi(nomeRimorchiatore.Trim()) || !elneTo.businessLayer.Utility.caratteriValidi(tbICAATRimorchiatore.Text.Trim()))
            {
                MessageBoxEx.Show("Non inserire caratteri non validi ';' '<' '>'", "Verifica dati", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                return false;
            }
            else
            {
                ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
                return true;
            }
        }

        private void tbNomeRimorchiatore_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void tbICAATRimorchiatore_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void tbNomeAzienda_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void tbICAATAzienda_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void CheckBoxManualeNave_Click(object sender, RoutedEventArgs e)
        {
            VerificaModoNave();
            AbilitaConferma();
        }

        private void tbMatricolaRimorchiatore_TextChanged(object sender, TextChangedEventArgs e)
        {
            AbilitaConferma();
        }

        private void CheckBoxManualeAzienda_Click(object sender, RoutedEventArgs e)
        {
            VerificaModoAzienda();
            AbilitaConferma();
        }

        /// <summary>
        /// Checked means manual entry: the name text box is shown, the combobox is hidden and the
        /// registration and ICCAT boxes become editable. Unchecked means list mode, where those
        /// boxes are disabled because RicaricaNave fills them from the chosen row, and the
        /// selection is cleared.
        /// </summary>
        private void VerificaModoNave()
        {
            if (CheckBoxManualeNave.IsChecked.GetValueOrDefault())
            {
                tbNomeRimorchiatore.Visibility = Visibility.Visible;
                cbListaNave.Visibility = Visibility.Hidden;
                tbMatricolaRimorchiatore.IsEnabled = true;
                tbICAATRimorchiatore.IsEnabled = true;
            }
            else
            {
                tbNomeRimorchiatore.Visibility = Visibility.Hidden;
                cbListaNave.Visibility = Visibility.Visible;
                tbMatricolaRimorchiatore.IsEnabled = false;
                tbICAATRimorchiatore.IsEnabled = false;
                cbListaNave.SelectedIndex = -1;
            }

            // Runs in both modes, so switching discards whatever was typed or loaded for the tug.
            tbNomeRimorchiatore.Text = "";
            tbMatricolaRimorchiatore.Text = "";
            tbICAATRimorchiatore.Text = "";
        }

        /// <summary>
        /// Same switch for the company side, which has only a name and an ICCAT code.
        /// </summary>
        private void VerificaModoAzienda()
        {
            if (CheckBoxManualeAzienda.IsChecked.GetValueOrDefault())
            {
                tbNomeAzienda.Visibility = Visibility.Visible;
                cbListaAzienda.Visibility = Visibility.Hidden;
                tbICAATAzienda.IsEnabled = true;
            }
            else
            {
                tbNomeAzienda.Visibility = Visibility.Hidden;
                cbListaAzienda.Visibility = Visibility.Visible;
                tbICAATAzienda.IsEnabled = false;
                cbListaAzienda.SelectedIndex = -1;
            }

            tbNomeAzienda.Text = "";
            tbICAATAzienda.Text = "";
        }

        /// <summary>
        /// Disables Continua first and re-enables it only when every check passes. Both ICCAT codes
        /// and the registration number must be non-empty before the combobox borders are even
        /// looked at, so those borders update only once the three codes are filled. Example: list
        /// mode with no tug chosen gives a red combobox border and false. The return value is not
        /// used by the callers here.
        /// </summary>
        private bool AbilitaConferma()
        {
            ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = false;

            if (tbICAATRimorchiatore.Text == "") return false;
            if (tbICAATAzienda.Text == "") return false;
            if (tbMatricolaRimorchiatore.Text == "") return false;

            if (cbListaNave.Visibility == Visibility.Visible)
            {
                if (cbListaNave.Text == "")
                {
                    cbListaNave.BorderBrush = System.Windows.Media.Brushes.Red;
                    return false;
                }
                else
                {
                    cbListaNave.BorderBrush = System.Windows.Media.Brushes.Navy;

                }
            }



            if (cbListaAzienda.Visibility == Visibility.Visible)
            {
                if (cbListaAzienda.Text == "")
                {
                    cbListaAzienda.BorderBrush = System.Windows.Media.Brushes.Red;
                    return false;
                }
                else
                {
                    cbListaAzienda.BorderBrush = System.Windows.Media.Brushes.Navy;
                }
            }
            else
            {
                // In manual company mode the typed company name is required instead of a list
                // choice.
                if (tbNomeAzienda.Text == "") return false;
            }


            ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;

            return true;
        }

        private void RicaricaNave()
        {
            if (cbListaNave.Text != "")
            {
                DataRowView dr;
                // Items come from a DataTable's DefaultView, so each selected item is a
                // DataRowView and its matricola and iccat columns fill the read-only boxes.
                dr = (DataRowView)cbListaNave.SelectedItem;


                tbMatricolaRimorchiatore.Text = dr["matricola"].ToString();
                tbICAATRimorchiatore.Text = dr["iccat"].ToString();
            }
            else
            {
                // An empty list text clears the derived fields so stale codes from an earlier
                // choice are not kept.
                tbMatricolaRimorchiatore.Text = "";
                tbICAATRimorchiatore.Text = "";
            }

            AbilitaConferma();
        }

        private void RicaricaAzienda()
        {
            if (cbListaAzienda.Text != "")
            {
                DataRowView dr;
                dr = (DataRowView)cbListaAzienda.SelectedItem;

                tbICAATAzienda.Text = dr["iccat"].ToString();

            }
            else
            {
                // Also clears the hidden manual name box, not just the ICCAT code.
                tbNomeAzienda.Text = "";
                tbICAATAzienda.Text = "";

            }

            AbilitaConferma();
        }

        private void cbListaNave_Loaded(object sender, RoutedEventArgs e)
        {
            // Queries the tug list each time the combobox is loaded and shows the nome column;
            // SelectedIndex -1 leaves nothing chosen.
            elneTo.dataLayer.DL_MV2J_JFO_TONNO_ROSSO jfo = new elneTo.dataLayer.DL_MV2J_JFO_TONNO_ROSSO();
            DataSet dss = jfo.selectRimorchiatori();

            if (dss.Tables.Count != 0)
            {
                cbListaNave.ItemsSource = dss.Tables[0].DefaultView;
                cbListaNave.DisplayMemberPath = dss.Tables[0].Columns["nome"].ToString();
                cbListaNave.SelectedIndex = -1;

            }
        }

        private void cbListaAzienda_Loaded(object sender, RoutedEventArgs e)
        {
            // Same loading for the company list, also showing the nome column with nothing chosen.
            elneTo.dataLayer.DL_MV2J_JFO_TONNO_ROSSO jfo = new elneTo.dataLayer.DL_MV2J_JFO_TONNO_ROSSO();
            DataSet dss = jfo.selectAziende();

            if (dss.Tables.Count != 0)
            {
                cbListaAzienda.ItemsSource = dss.Tables[0].DefaultView;
                cbListaAzienda.DisplayMemberPath = dss.Tables[0].Columns["nome"].ToString();
                cbListaAzienda.SelectedIndex = -1;

            }
        }

        /// <summary>
        /// Fields update when the dropdown closes and also on every selection change, so a choice
        /// made with the keyboard and the dropdown closed updates them too.
        /// </summary>
        private void cbListaNave_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // deferred so the list text reflects the new selection
            Dispatcher.BeginInvoke(new Action(RicaricaNave));
        }

        /// <summary>
        /// A mouse choice refills the fields here and again through the deferred selection handler;
        /// both runs set the same values.
        /// </summary>
        private void cbListaNave_DropDownClosed(object sender, EventArgs e)
        {
            // the combobox dropdown list is closed
            RicaricaNave();
        }

        private void cbListaAzienda_DropDownClosed(object sender, EventArgs e)
        {
            // the combobox dropdown list is closed
            RicaricaAzienda();
        }

        private void cbListaAzienda_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // deferred so the list text reflects the new selection
            Dispatcher.BeginInvoke(new Action(RicaricaAzienda));
        }
    }
}
