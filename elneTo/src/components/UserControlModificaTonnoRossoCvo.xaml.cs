/*
 * Lets the user correct the bluefin tuna catch figures saved on one CVO row of the current
 * pescata. On load, the row picked by App.GB.progressivoPescata and App.GB.contCVO fills the
 * shared species form and is also kept in the DaModificare fields. On Continua, Conferma passes
 * those kept figures to sottraiQuantita and then stores the form values on the row with
 * updateQuantita, so the load has to run before Conferma. Commands from the main view arrive as
 * strings through MessageHandler, which the constructor subscribes.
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
    public partial class UserControlModificaTonnoRossoCvo : UserControl {
        /// <summary>
        /// Filled from the form at the start of each Conferma; these are the values updateQuantita
        /// writes to the CVO row.
        /// </summary>
        private string quantitativoTotale = "";
        private string numeroTotali = "";
        private string quantitativoNelleReti = "";
        private string numeroNelleReti = "";
        private string numeroS6 = "";
        private string numeroS8 = "";

        /// <summary>
        /// Read from wt_tl and nf_tl, which the load step here does not fill.
        /// </summary>
        private string quantitativoTotale_tl = "";
        private string numeroTotali_tl = "";

        /// <summary>
        /// Saved figures captured on load and handed to sottraiQuantita before the new ones are
        /// written: a saved WT of 120 edited to 150 subtracts 120, then writes 150.
        /// </summary>
        private string quantitativoTotaleDaModificare = "";
        private string numeroTotaliDaModificare = "";
        private string quantitativoNelleRetiDaModificare = "";
        private string numeroNelleRetiDaModificare = "";
        private string numeroS6DaModificare = "";
        private string numeroS8DaModificare = "";
        private string quantitativoTotaleDaModificare_tl = "";
        private string numeroTotaliDaModificare_tl = "";

        public UserControlModificaTonnoRossoCvo() {
            InitializeComponent();
            // BackViewState takes the current ViewState before the page is subscribed and set up.
            App.GB.BackViewState = App.GB.ViewState;
            ((Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Tonno Rosso - Pescata", "", "");
        }

        /// <summary>
        /// Unknown messages fall through and do nothing. Unload detaches only when
        /// App.GB.paginaPadre is set, and a fresh delegate removes the handler because delegates
        /// with the same target and method compare equal.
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
            DL_MV2JFCVO_SPE dl_MV2JFCVO_SPE = new DL_MV2JFCVO_SPE();
            DataSet dt = dl_MV2JFCVO_SPE.select(App.GB.progressivoPescata, App.GB.contCVO);
            // An empty table turns the kept figures into "0", so the later subtraction takes off
            // nothing; the _tl pair is left as it was. With no table at all they stay "", and
            // Convert.ToInt32 on "" in Conferma throws into its catch.
            if (dt.Tables.Count != 0) {
                if (dt.Tables[0].Rows.Count != 0) {

                    // Count columns are joined to "", so a DBNull value becomes an empty string.
                    userControlSpecieTonnoRosso.wt.Text = Utility.ConverteDaObjectToStringaDecimal(dt.Tables[0].Rows[0]["WT"]);

                    userControlSpecieTonnoRosso.nf.Text = "" + dt.Tables[0].Rows[0]["NF"];

                    userControlSpecieTonnoRosso.nq.Text = Utility.ConverteDaObjectToStringaDecimal( dt.Tables[0].Rows[0]["NQ"]);

                    userControlSpecieTonnoRosso.nb.Text = "" + dt.Tables[0].Rows[0]["NB"];
                    userControlSpecieTonnoRosso.sizS6.Text = "" + dt.Tables[0].Rows[0]["S6"];
                    userControlSpecieTonnoRosso.sizS8.Text = "" + dt.Tables[0].Rows[0]["S8"];

                    quantitativoTotaleDaModificare = Utility.ConverteDaObjectToStringaDecimal(dt.Tables[0].Rows[0]["WT"]);
                    numeroTotaliDaModificare = "" + dt.Tables[0].Rows[0]["NF"];
                    quantitativoNelleRetiDaModificare = Utility.ConverteDaObjectToStringaDecimal(dt.Tables[0].Rows[0]["NQ"]);
                    numeroNelleRetiDaModificare = "" + dt.Tables[0].Rows[0]["NB"];
                    numeroS6DaModificare = "" + dt.Tables[0].Rows[0]["S6"];
                    numeroS8DaModificare = "" + dt.Tables[0].Rows[0]["S8"];
                    quantitativoTotaleDaModificare_tl = Utility.ConverteDaObjectToStringaDecimal(dt.Tables[0].Rows[0]["WT_TL"]);
                    numeroTotaliDaModificare_tl = "" + dt.Tables[0].Rows[0]["NF_TL"];

                } else {
                    quantitativoTotaleDaModificare = "0";
                    numeroTotaliDaModificare = "0";
                    quantitativoNelleRetiDaModificare = "0";
                    numeroNelleRetiDaModificare = "0";
                    numeroS6DaModificare = "0";
                    numeroS8DaModificare = "0";
                }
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



            // If validation fails nothing is written and the page stays. Any exception inside the
            // try is shown and also keeps the user here.
            if (userControlSpecieTonnoRosso.controlloDatiOk(false)) {
                try {
                    DL_MV2JFCVO_SPE dl_MV2JFCVO_SPE = new DL_MV2JFCVO_SPE();
                    DL_MV2JFJCI_SPE dl = new DL_MV2JFJCI_SPE();


                    // Arguments are converted before the call, so a bad old count throws before
                    // anything is subtracted.
                    dl.sottraiQuantita(App.GB.progressivoPescata,
                        Utility.ConverteToDecimal(quantitativoTotaleDaModificare),
                        Convert.ToInt32(numeroTotaliDaModificare),
                        Utility.ConverteToDecimal(quantitativoNelleRetiDaModificare),
                        Convert.ToInt32(numeroNelleRetiDaModificare),
                        Convert.ToInt32(numeroS6DaModificare),
                        Convert.ToInt32(numeroS8DaModificare),
                        Utility.ConverteToDecimal(quantitativoTotaleDaModificare_tl),
                        Utility.ConverteToInteger(numeroTotaliDaModificare_tl)
                        );
                    // The old figures are off the totals now: a second Conferma after an error
                    // below must not take them off again.
                    quantitativoTotaleDaModificare = numeroTotaliDaModificare = quantitativoNelleRetiDaModificare = numeroNelleRetiDaModificare = numeroS6DaModificare = numeroS8DaModificare = "0";
                    quantitativoTotaleDaModificare_tl = numeroTotaliDaModificare_tl = "0";

                    // A new count such as "12.5" makes Convert.ToInt32 throw after the subtraction
                    // ran; the corrected retry then subtracts zeros.
                    dl_MV2JFCVO_SPE.updateQuantita(App.GB.progressivoPescata,
                        App.GB.contCVO,
                        Utility.ConverteToDecimal(quantitativoTotale),
                        Convert.ToInt32(numeroTotali),
                        Utility.ConverteToDecimal(quantitativoNelleReti),
                        Convert.ToInt32(numeroNelleReti),
                        Convert.ToInt32(numeroS6),
                        Convert.ToInt32(numeroS8),
                        Utility.ConverteToDecimal(quantitativoTotale_tl),
                        Utility.ConverteToInteger(numeroTotali_tl)
                        );

                    ViewState.getInstance().getViewState_STATIC(path.LISTACVTCVO, "GDB", "vs=", App.GB.pagina);
                } catch (Exception ex) {
                    MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }


            }

        }

        /// <summary>
        /// Looks up the CVO row by App.GB.contCVO. If its IR_CVO matches App.GB.ir ignoring case,
        /// it goes back to LISTACVTCVO; otherwise it sets modoModifica before opening INFOCVO. If
        /// no row comes back, nothing happens.
        /// </summary>
        private void Indietro() {
            DL_MV2JFCVO dl_mv2JFCVO = new DL_MV2JFCVO();
            DataSet dataSet = dl_mv2JFCVO.selectByContCVO(App.GB.contCVO);
            if (dataSet.Tables.Count != 0 && dataSet.Tables[0].Rows.Count != 0) {
                string ir = dataSet.Tables[0].Rows[0]["IR_CVO"].ToString();
                if (String.Equals(ir, App.GB.ir, StringComparison.OrdinalIgnoreCase)) {
                    ViewState.getInstance().getViewState_STATIC(path.LISTACVTCVO, "GDB", "vs=", App.GB.pagina);
                } else {
                    App.GB.modoModifica = true;
                    ViewState.getInstance().getViewState_STATIC(path.INFOCVO, "GDB", "vs=", App.GB.pagina);
                }
            }
        }


    }
}
