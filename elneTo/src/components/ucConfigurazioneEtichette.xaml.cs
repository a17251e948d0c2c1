/*
 * Edits the single label configuration record: supplier name, supplier address, QR code flag and
 * horizontal or vertical alignment. On load it reads the first row from DL_MV2J_CONFIG and fills
 * the form. It keeps that row's ID so that saving later updates the row, or inserts a new one when
 * none existed. The hosting main view sends its button commands as strings to MessageHandler,
 * which saves on "Continua" and navigates back on "Indietro". Controlli checks the two text fields
 * and enables or disables the main view's continue button, and the text and combo box handlers
 * re-run it silently on every change.
 */
using elneTo.core;
using elneTo.dataLayer;
using elneTo.Resources;
using Microsoft.Win32.TaskScheduler;
using System;
using System.Data;
using System.Deployment.Application;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlConfigurazioneEtichette.xaml
    /// </summary>
    public partial class UserControlConfigurazioneEtichette : UserControl
    {
        private DataSet dsConfig;
        private DL_MV2JZONAPESCA DlZona = new DL_MV2JZONAPESCA();
        /// <summary>
        /// Holds the QR flag as "S" or "N". It is read from the configuration row on load and
        /// rewritten from the check box on save.
        /// </summary>
        private string qr = "";
        private string allineamento = "";
        /// <summary>
        /// ID of the loaded configuration row, or empty when none exists; an empty value makes
        /// Continua insert instead of update.
        /// </summary>
        private string id = "";
        /// <summary>
        /// Two-row lookup with DENOM shown and CODE stored, built in UserControl_Loaded and bound
        /// by cbAllineamento_Loaded.
        /// </summary>
        private DataTable tableAllineamento;

        public UserControlConfigurazioneEtichette()
        {
            InitializeComponent();

            App.GB.BackViewState = App.GB.ViewState;

            ((elneTo.Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);

            Webpart.SetupPagina(true, false, false, true, false, false, "", "Configurazione Etichette", "SALVA", "");
        }

        public void MessageHandler(string message)
        {
            switch (message)
            {
                case "Continua":
                    Continua();
                    break;

                case "Indietro":
                    Indietro();
                    break;

                case "Aux":
                    break;

                // Detaches from the parent page's control when the view unloads; with no parent
                // page the handler stays attached.
                case "Unload":
                    if (App.GB.paginaPadre != null)
                        ((elneTo.Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                    break;

                default:
                    break;
            }
        }

        private void Indietro()
        {
            // Once a label setup has been saved, going back returns to the labelling view; before
            // that it returns to the operations view.
            if (new DL_MV2J_CONFIG().isSetupEtichettaEffettuato())
                elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.ETICHETTATURA, "GDB", "vs=", App.GB.pagina);
            else
                elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
        }
        
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            tableAllineamento = new DataTable();
            tableAllineamento.Columns.Add("DENOM");
            tableAllineamento.Columns.Add("CODE");
            tableAllineamento.Rows.Add("Orizzontale", "O");
            tableAllineamento.Rows.Add("Verticale", "V");

            dsConfig = new DL_MV2J_CONFIG().select();
            // Only the first row is used. With no table or no rows, id stays empty and the fields
            // stay blank.
            if (dsConfig.Tables.Count != 0 && dsConfig.Tables[0].Rows.Count != 0)
            {
                id = dsConfig.Tables[0].Rows[0]["ID"].ToString();
                qr = dsConfig.Tables[0].Rows[0]["FLAG_QR_CODE"].ToString();
                allineamento = dsConfig.Tables[0].Rows[0]["ALLINEAMENTO"].ToString();

                tbNomeFornitore.Text = dsConfig.Tables[0].Rows[0]["NOME_FORNITORE"].ToString();
                tbIndirizzoFornitore.Text = dsConfig.Tables[0].Rows[0]["INDIRIZZO_FORNITORE"].ToString();

                // Any value other than "S", including an empty one, leaves the box unchecked.
                cbxQRCode.IsChecked = qr.Equals("S") ? true : false;
            }
        }

        private void cbAllineamento_Loaded(object sender, RoutedEventArgs e)
        {
            DataSet dsAllineamento = new DataSet();      // Popolata nel form
            // A DataTable can belong to only one DataSet, so this needs the table freshly built in
            // UserControl_Loaded; it throws if tableAllineamento is still null.
            dsAllineamento.Tables.Add(tableAllineamento);

            cbAllineamento.ItemsSource = dsAllineamento.Tables[0].DefaultView;
            cbAllineamento.DisplayMemberPath = dsAllineamento.Tables[0].Columns["DENOM"].ToString();
            cbAllineamento.SelectedValuePath = dsAllineamento.Tables[0].Columns["CODE"].ToString();
            // An empty stored alignment falls back to "O" (Orizzontale), while a stored "V"
            // selects Verticale.
            cbAllineamento.SelectedValue = allineamento.Equals("") ? "O" : allineamento;
        }

        private void Continua()
        {
            // Shows a message for the first empty required field and sets the continue button's
            // enabled state.
            Controlli(false);

            qr = cbxQRCode.IsChecked.Value ? "S" : "N";

            // No row was loaded, so a new configuration is inserted. The update path passes the
            // same values plus the kept id.
            if (id.Equals(""))
                new DL_MV2J_CONFIG().insert(qr, tbNomeFornitore.Text, tbIndirizzoFornitore.Text, "", cbAllineamento.SelectedValue.ToString(), "");
            else
                new DL_MV2J_CONFIG().update(id, qr, tbNomeFornitore.Text, tbIndirizzoFornitore.Text, "", cbAllineamento.SelectedValue.ToString(), "");

            // After saving, the labelling view is shown.
            elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.ETICHETTATURA, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Returns true only when both fields are non-empty; mute suppresses the message boxes for
        /// the silent checks made while typing.
        /// </summary>
        private bool Controlli(bool mute)
        {
            ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = false;

            // The button was disabled just above and is re-enabled only on the success path, so
            // any failed check leaves it disabled. The name is checked before the address, so only
            // the first missing field is reported.
            if (dataLayer.businessLayer.Utility_di_validazione.isEmpty(tbNomeFornitore.Text))
            {
                if (!mute) MessageBoxEx.Show("Il campo denominazione è un campo obbligatorio.", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }
            else if (dataLayer.businessLayer.Utility_di_validazione.isEmpty(tbIndirizzoFornitore.Text))
            {
                if (!mute) MessageBoxEx.Show("Il campo indirizzo è un campo obbligatorio.", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }
            else
            {
                ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
                return true;
            }
        }

        private void tbIndirizzoFornitore_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Re-validates silently on every keystroke so the continue button follows the field
            // contents.
            Controlli(true);
        }

        private void tbNomeFornitore_TextChanged(object sender, TextChangedEventArgs e)
        {
            Controlli(true);
        }
        
        private void cbAllineamento_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            int selectedItem = comboBox.SelectedIndex;
            // SelectedIndex is -1 when nothing is selected, shown by a red border, and any
            // selection restores the navy border. Controlli then re-evaluates the button from the
            // two text fields only.
            if (selectedItem < 0)
                comboBox.BorderBrush = Brushes.Red;
            else
                comboBox.BorderBrush = Brushes.Navy;
            Controlli(true);
        }
    }
}
