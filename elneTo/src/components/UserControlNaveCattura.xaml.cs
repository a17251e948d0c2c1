/*
 * Has the user tick exactly one of cbCattura and cbTrasferimento for the vessel shown in the
 * labels. Continua is enabled only while one box is ticked. On Continua, Conferma inserts the
 * label values through DL_MV2JFCVO when cbCattura is ticked, or through DL_MV2JFCVT otherwise,
 * then opens SPECIETONNOROSSO.
 */
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.Resources;
using System;
using System.Windows;
using System.Windows.Controls;

namespace elneTo.components {
    /// <summary>
    /// Interaction logic for UserControlNaveCattura.xaml
    /// </summary>
    public partial class UserControlNaveCattura : UserControl {
        public UserControlNaveCattura() {
            InitializeComponent();
            ((Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, true, true, true, false, false, "", "Dichiarazione di Operazione Pesca", "", "");
        }

        public void MessageHandler(string message) {
            switch (message) {
                case "Continua":
                    Conferma();
                    return;
                case "Indietro":
                    Indietro();
                    return;
                case "Aux":
                    return;
                case "Unload":
                    if (App.GB.paginaPadre != null) ((Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                    return;
            }
        }

        private void Indietro() {
            ViewState.getInstance().getViewState_STATIC(path.MODIFICAPESCATA, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// If neither box is ticked, only the warning shows. IsChecked is bool?, so a null state is
        /// neither false nor true: with cbCattura null and cbTrasferimento false, the warning is
        /// skipped and the DL_MV2JFCVT insert runs.
        /// </summary>
        private void Conferma() {
            if (cbCattura.IsChecked == false && cbTrasferimento.IsChecked == false)
                MessageBoxEx.Show("Selezionare il tipo di imbarcazione.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Warning);
            else {
                if (cbCattura.IsChecked == true) {
                    DL_MV2JFCVO dl_MV2JFCVO = new DL_MV2JFCVO();
                    dl_MV2JFCVO.insert(App.GB.ir, this.labelRC.Content.ToString(), this.labelNA.Content.ToString(), this.labelICAAT.Content.ToString(), App.GB.progressivoPescata, this.labelIR.Content.ToString());
                } else {
                    DL_MV2JFCVT dl_mV2JFCVT = new DL_MV2JFCVT();
                    dl_mV2JFCVT.insert(App.GB.ir, this.labelRC.Content.ToString(), this.labelNA.Content.ToString(), this.labelICAAT.Content.ToString(), App.GB.progressivoPescata, this.labelIR.Content.ToString());
                }
                ViewState.getInstance().getViewState_STATIC(path.SPECIETONNOROSSO, "GDB", "vs=", App.GB.pagina);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// The sender's name decides which box is cleared. Ticking cbCattura clears
        /// cbTrasferimento, and ticking any other box clears cbCattura. Because the sender has just
        /// been ticked, the branch that enables Continua is the one that normally runs.
        /// </summary>
        private void checkBox_Checked(object sender, RoutedEventArgs e) {
            CheckBox _sendr = (CheckBox)sender;
            if ("cbCattura".Equals(_sendr.Name)) cbTrasferimento.IsChecked = false;
            else cbCattura.IsChecked = false;

            if (cbCattura.IsChecked == false && cbTrasferimento.IsChecked == false)
                ((Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            else
                ((Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
        }

        /// <summary>
        /// Turns Continua off once clearing cbCattura leaves both boxes unticked.
        /// </summary>
        private void cbCattura_Unchecked(object sender, RoutedEventArgs e) {
            if (cbCattura.IsChecked == false && cbTrasferimento.IsChecked == false)
                ((Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            else
                ((Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
        }
    }
}
