/*
 * Runs the same edit flow as the CVO page for one CVT row, keyed by App.GB.contCVT. On load, every
 * saved column, the _tl pair included, goes into the species form and into the kept DaModificare
 * figures. Conferma subtracts those kept figures with sottraiQuantita and then writes the form
 * values with updateQuantita. The shared far instance picks the destination of Conferma and
 * Indietro from the palangaro and GesGer checks on the pescata. The constructor also hides label1
 * for a palangaro pescata.
 */
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.Resources;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace elneTo.components {
    /// <summary>
    /// Interaction logic for UserControlModificaTonnoRossoCvt.xaml
    /// </summary>
    public partial class UserControlModificaTonnoRossoCvt : UserControl {
        /// <summary>
        /// Reused by Conferma and Indietro for the gear checks on App.GB.progressivoPescata.
        /// </summary>
        private DL_MV2J_FAR far = new DL_MV2J_FAR();

        /// <summary>
        /// Form values copied in at the start of each Conferma and written to the CVT row.
        /// </summary>
        private string quantitativoTotale = "";
        private string numeroTotali = "";
        private string quantitativoNelleReti = "";
        private string numeroNelleReti = "";
        private string numeroS6 = "";
        private string numeroS8 = "";

        private string quantitativoTotale_tl = "";
        private string numeroTotali_tl = "";


        /// <summary>
        /// Saved figures from load. Without a saved row they keep "" and are passed as-is to
        /// ConverteToInteger and ConverteToDecimal.
        /// </summary>
        private string quantitativoTotaleDaModificare = "";
        private string numeroTotaliDaModificare = "";
        private string quantitativoNelleRetiDaModificare = "";
        private string numeroNelleRetiDaModificare = "";
        private string numeroS6DaModificare = "";
        private string numeroS8DaModificare = "";

        private string quantitativoTotaleDaModificare_tl = "";
        private string numeroTotaliDaModificare_tl = "";

        public UserControlModificaTonnoRossoCvt() {
            InitializeComponent();
            ((Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Tonno Rosso - Pescata", "CONFERMA", "");
            App.GB.BackViewState = App.GB.ViewState;

            // Checked once at construction; label1 is not shown again if the data change while the
            // page is open.
            DL_MV2JDGEA dL_MV2JDGEA = new DL_MV2JDGEA();
            bool isTonnoRossoPalangaro = dL_MV2JDGEA.pescaTonnoRossoConPalangaro(App.GB.progressivoPescata);
            if (isTonnoRossoPalangaro) label1.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Unknown messages do nothing. Unload removes the handler only when App.GB.paginaPadre is
        /// set.
        /// </summary>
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

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            DL_MV2JFCVT_SPE dl_MV2JFCVT_SPE = new DL_MV2JFCVT_SPE();
            DataSet dt = dl_MV2JFCVT_SPE.select(App.GB.progressivoPescata, App.GB.contCVT);
            // An empty result leaves the form and the kept figures untouched; there are no "0"
            // defaults here.
            if (dt.Tables.Count != 0) {
                if (dt.Tables[0].Rows.Count != 0) {
                    userControlSpecieTonnoRosso.wt.Text = Utility.ConverteDaObjectToStringaDecimal(dt.Tables[0].Rows[0]["WT"]);
                    userControlSpecieTonnoRosso.nf.Text = "" + dt.Tables[0].Rows[0]["NF"];
                    userControlSpecieTonnoRosso.nq.Text = Utility.ConverteDaObjectToStringaDecimal(dt.Tables[0].Rows[0]["NQ"]);
                    userControlSpecieTonnoRosso.nb.Text = "" + dt.Tables[0].Rows[0]["NB"];
                    userControlSpecieTonnoRosso.sizS6.Text = "" + dt.Tables[0].Rows[0]["S6"];
                    userControlSpecieTonnoRosso.sizS8.Text = "" + dt.Tables[0].Rows[0]["S8"];

                    userControlSpecieTonnoRosso.wt_tl.Text = Utility.ConverteDaObjectToStringaDecimal(dt.Tables[0].Rows[0]["WT_TL"]);
                    userControlSpecieTonnoRosso.nf_tl.Text = "" + dt.Tables[0].Rows[0]["NF_TL"];

                    quantitativoTotaleDaModificare = Utility.ConverteDaObjectToStringaDecimal(dt.Tables[0].Rows[0]["WT"]);
                    numeroTotaliDaModificare = "" + dt.Tables[0].Rows[0]["NF"];
                    quantitativoNelleRetiDaModificare = Utility.ConverteDaObjectToStringaDecimal(dt.Tables[0].Rows[0]["NQ"]);
                    numeroNelleRetiDaModificare = "" + dt.Tables[0].Rows[0]["NB"];
                    numeroS6DaModificare = "" + dt.Tables[0].Rows[0]["S6"];
                    numeroS8DaModificare = "" + dt.Tables[0].Rows[0]["S8"];
                    quantitativoTotaleDaModificare_tl = Utility.ConverteDaObjectToStringaDecimal(dt.Tables[0].Rows[0]["WT_TL"]);
                    numeroTotaliDaModificare_tl = "" + dt.Tables[0].Rows[0]["NF_TL"];
                }
            }


            // Both branches enable Continua, so this check does not gate the button; Conferma
            // validates again before writing.
            if (userControlSpecieTonnoRosso.controlloDatiOk(false)) {
                ((Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            } else {
                ((Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            }
        }

        private void Conferma() {
            quantitativoTotale = userControlSpecieTonnoRosso.wt.Text;
            numeroTotali = userControlSpecieTonnoRosso.nf.Text;
            quantitativoNelleReti = userControlSpecieTonnoRosso.nq.Text;
            numeroNelleReti = userControlSpecieTonnoRosso.nb.Text;
            numeroS6 = userControlSpecieTonnoRosso.sizS6.Text;
            numeroS8 = userControlSpecieTonnoRosso.sizS8.Text;

            quantitativoTotale_tl = userControlSpecieTonnoRosso.wt_tl.Text;
            numeroTotali_tl = userControlSpecieTonnoRosso.nf_tl.Text;

            // If validation fails nothing is written and the page stays. Any exception in the try
            // is shown as a warning and leaves the user here.
            if (userControlSpecieTonnoRosso.controlloDatiOk(false)) {
                try {
                    DL_MV2JFCVT_SPE dl_MV2JFCVT_SPE = new DL_MV2JFCVT_SPE();

                    DL_MV2JFJCI_SPE dl = new DL_MV2JFJCI_SPE();

                    // The old counts go through ConverteToInteger here, while the new counts below
                    // use Convert.ToInt32.
                    dl.sottraiQuantita(App.GB.progressivoPescata,
                        Utility.ConverteToDecimal(quantitativoTotaleDaModificare),
                        Utility.ConverteToInteger(numeroTotaliDaModificare),
                        Utility.ConverteToDecimal(quantitativoNelleRetiDaModificare),
                        Utility.ConverteToInteger(numeroNelleRetiDaModificare),
                        Utility.ConverteToInteger(numeroS6DaModificare),
                        Utility.ConverteToInteger(numeroS8DaModificare),
                        Utility.ConverteToDecimal(quantitativoTotaleDaModificare_tl),
                        Utility.ConverteToInteger(numeroTotaliDaModificare_tl)
                        );
                    // The old figures are off the totals now: a second Conferma after an error
                    // below must not take them off again.
                    quantitativoTotaleDaModificare = numeroTotaliDaModificare = quantitativoNelleRetiDaModificare = numeroNelleRetiDaModificare = numeroS6DaModificare = numeroS8DaModificare = "0";
                    quantitativoTotaleDaModificare_tl = numeroTotaliDaModificare_tl = "0";

                    // Convert.ToInt32 throws on text like "" or "12.5" after the subtraction has
                    // already run; the kept figures are "0" by then, so a corrected retry
                    // subtracts nothing twice.
                    dl_MV2JFCVT_SPE.updateQuantita(App.GB.progressivoPescata,
                        App.GB.contCVT,
                        Utility.ConverteToDecimal(quantitativoTotale),
                        Convert.ToInt32(numeroTotali),
                        Utility.ConverteToDecimal(quantitativoNelleReti),
                        Convert.ToInt32(numeroNelleReti),
                        Convert.ToInt32(numeroS6),
                        Convert.ToInt32(numeroS8),
                        Utility.ConverteToDecimal(quantitativoTotale_tl),
                        Utility.ConverteToInteger(numeroTotali_tl)
                        );

                    // After a successful save, a palangaro pescata opens
                    // TONNOROSSORIEPILOGOPESCATA and any other returns to LISTACVTCVO.
                    if (far.isPescataConAttrezzoPalangaro(App.GB.progressivoPescata)) {
                        ViewState.getInstance().getViewState_STATIC(path.TONNOROSSORIEPILOGOPESCATA, "GDB", "vs=", App.GB.pagina);
                    } else {
                        ViewState.getInstance().getViewState_STATIC(path.LISTACVTCVO, "GDB", "vs=", App.GB.pagina);
                    }

                } catch (Exception ex) {
                    MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }


            }

        }

        private void Indietro() {
            DL_MV2JFCVT dL_MV2JFCVT = new DL_MV2JFCVT();
            DataSet dt = dL_MV2JFCVT.selectByProgr(App.GB.ir, App.GB.progressivoPescata);

            // Only a pescata that is both palangaro and GesGer goes to
            // LISTAPESCATEGESGERTONNOROSSO. Either check alone, or neither, leads to
            // MODIFICAPESCATATONNOROSSO.
            if (far.isPescataConAttrezzoPalangaro(App.GB.progressivoPescata) && far.isPescataConAttrezzoGesGer(App.GB.progressivoPescata)) {
                ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATEGESGERTONNOROSSO, "GDB", "vs=", App.GB.pagina);
            } else {
                ViewState.getInstance().getViewState_STATIC(path.MODIFICAPESCATATONNOROSSO, "GDB", "vs=", App.GB.pagina);
            }
        }






    }
}
