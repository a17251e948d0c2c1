/*
 * Shows the species recorded for the current fishing haul, identified by
 * App.GB.progressivoPescata, in listBox1 and lets the user add, edit or delete them. listaSpecie
 * reads the rows through the MV2JFSPE data layer and rebuilds them into a table with a display
 * label per species. That table is bound when the list loads and again after each deletion. Add
 * and edit both navigate to the same species page; edit first copies the selected row into App.GB
 * fields and sets aggiornaSpecie. Continua and Indietro arrive as strings through MessageHandler,
 * which the constructor subscribes to the main page's control, and both lead back to the haul
 * summary page.
 */
using elneTo.dataLayer;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace elneTo.components {
    /// <summary>
    /// Interaction logic for UserControlListaSpeciePescaTonnoRosso.xaml
    /// </summary>
    public partial class UserControlListaSpeciePescaTonnoRosso : UserControl {

        /// <summary>
        /// Holds the last species list built by listaSpecie; it is replaced on load and after every
        /// deletion.
        /// </summary>
        DataSet ds;
        /// <summary>
        /// Data layer for the haul's species rows, used here for selectSpeciePesca and delete.
        /// </summary>
        private DL_MV2JFSPE fspe = new DL_MV2JFSPE();
        /// <summary>
        /// Used only for the partner vessel and gear checks in UserControl_Loaded.
        /// </summary>
        private DL_MV2J_FAR far = new DL_MV2J_FAR();
        /// <summary>
        /// Base title, extended in UserControl_Loaded and used as the caption of this control's
        /// message boxes.
        /// </summary>
        private string titolo = "Dichiarazione di Operazione Pesca ";


        /// <summary>
        /// Subscribing here means main page messages reach this control as soon as it is created;
        /// the handler is detached only on an "Unload" message.
        /// </summary>
        public UserControlListaSpeciePescaTonnoRosso() {
            this.InitializeComponent();
            ((Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;

            elneTo.core.Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Operazione Pesca", "", "");
            // Impostazioni necessarie per il tasto Indietro
            App.GB.BackViewState = App.GB.ViewState;
        }

        #region Message handling
        /// <summary>
        /// Metodo che gestisce l'A2APostMessage
        /// </summary>
        /// <param name="message">Indica se premuto Continua o Indietro</param>
        public void MessageHandler(string message) {
            // Messages are matched as exact strings, and any value other than the four listed is
            // ignored.
            if (message == "Continua") {
                Conferma();
            } else if (message == "Indietro") {
                Indietro();
            } else if (message == "Aux") {
                return;
            } else if (message == "Unload") {
                // Detaches from the page held in paginaPadre, and only when one is set, so this
                // control stops reacting to main page buttons once unloaded.
                if (App.GB.paginaPadre != null) {
                    ((Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
                }
            }
        }
        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            Boolean result = far.isPescataConNavePartner(App.GB.progressivoPescata);
            Boolean result2 = far.isPescataConAttrezzoGesGer(App.GB.progressivoPescata);
            // The suffix is added only when the global flag holds the string "1"; any other value
            // keeps the base title.
            if (App.GB.tonnoRosso.Equals("1")) titolo += "Tonno Rosso";

            if (result && result2)
                elneTo.core.Webpart.SetupPagina(true, false, false, true, false, false, "", titolo, "", "");
            else
                elneTo.core.Webpart.SetupPagina(true, false, false, true, false, false, "", titolo, "", "");
        }

        private void listBox1_Loaded(object sender, RoutedEventArgs e) {
            // If the data layer returned no tables, listaSpecie returns a DataSet without tables
            // and the previous DataContext is kept.
            ds = listaSpecie(App.GB.progressivoPescata);
            if (ds.Tables.Count != 0)
                listBox1.DataContext = ds;
        }
        private void Indietro() {
            elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.TONNOROSSORIEPILOGOPESCATA, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Clears the partner vessel, gear and modify flags before leaving, so they are false when
        /// the summary page is reached; Indietro leaves them unchanged.
        /// </summary>
        private void Conferma() {
            App.GB.isNavePartner = false;
            App.GB.isAttrezzoGesGer = false;
            App.GB.isModificaPescata = false;
            elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.TONNOROSSORIEPILOGOPESCATA, "GDB", "vs=", App.GB.pagina);
        }

        private void buttonAggiungi_Click(object sender, RoutedEventArgs e) {
            elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.TONNOROSSOALTRASPECIEPESCA, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Permette di modificare una specie dalla lista guidando l'utente verso
        /// la selezione della specie nel fishdictionary
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonAggiorna_Click(object sender, RoutedEventArgs e) {
            // Each item is a DataRowView because the list is bound to the table built by
            // listaSpecie.
            DataRowView drv = (DataRowView)listBox1.SelectedItem;
            if (drv == null) {
                MessageBoxEx.Show("Selezionare una specie pescata.", titolo, MessageBoxButton.OK, MessageBoxImage.Information, TextAlignment.Center);
                return;
            }
            else {
                //Carica le variabili per l'aggiornamento
                App.GB.codiceSpecie = drv["SN"].ToString();
                App.GB.nomeSpecie = drv["NAME"].ToString();
                App.GB.pesoSpecie = elneTo.businessLayer.Utility.ConverteDaObjectToStringaDecimal(drv["WT"].ToString());
                App.GB.numeroSpecie = drv["NF"].ToString();
                App.GB.pesoSpecieTL = elneTo.businessLayer.Utility.ConverteDaObjectToStringaDecimal(drv["WT_TL"].ToString());
                App.GB.numeroSpecieTL = drv["NF_TL"].ToString();

                // Marks the navigation as an edit; buttonAggiungi_Click opens the same page
                // without setting this flag.
                App.GB.aggiornaSpecie = true;
                elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.TONNOROSSOALTRASPECIEPESCA, "GDB", "vs=", App.GB.pagina);
            }
        }

        private void buttonElimina_Click(object sender, RoutedEventArgs e) {
            DataRowView drv = (DataRowView)listBox1.SelectedItem;
            if (drv == null) MessageBoxEx.Show("Selezionare una specie.", titolo, MessageBoxButton.OK, MessageBoxImage.Information, TextAlignment.Center);
            else {
                MessageBoxResult msgRes = MessageBoxEx.Show("Vuoi eliminare la specie selezionata?", "Conferma", MessageBoxButton.YesNo, MessageBoxImage.Question, TextAlignment.Center);
                if (msgRes == MessageBoxResult.Yes) {
                    // By position in the table built by listaSpecie, index 4 is PROGR and index 0
                    // is SN.
                    fspe.delete(drv[4].ToString(), drv[0].ToString(), "0");
                    // The list is rebuilt from the data layer, so it shows the stored rows as they
                    // are after the deletion.
                    ds = listaSpecie(App.GB.progressivoPescata);
                    if (ds.Tables.Count != 0)
                        listBox1.DataContext = ds;
                }
            }

            // Runs whether or not a deletion happened, so edit and delete are disabled once the
            // list is empty.
            if (listBox1.Items.Count > 0) {
                buttonAggiorna.IsEnabled = true;
                buttonElimina.IsEnabled = true;
            } else {
                buttonAggiorna.IsEnabled = false;
                buttonElimina.IsEnabled = false;
            }
        }

        /// <summary>
        /// Builds one table of string columns SN, WT, NF, NAME, PROGR, ETICHETTA, WT_TL and NF_TL
        /// from the rows for App.GB.progressivoPescata; the column order matters because
        /// buttonElimina_Click reads rows by index.
        /// </summary>
        private DataSet listaSpecie(string progr) {
            DataSet Fish = new DataSet();
            DataTable ds = new DataTable();

            ds.Columns.Add("SN");
            ds.Columns.Add("WT");
            ds.Columns.Add("NF");
            ds.Columns.Add("NAME");
            ds.Columns.Add("PROGR");
            ds.Columns.Add("ETICHETTA");
            ds.Columns.Add("WT_TL");
            ds.Columns.Add("NF_TL");

            DataSet dati = fspe.selectSpeciePesca(App.GB.progressivoPescata);
            string etichetta = "";
            // With no table returned, Fish is given no table, which callers detect through
            // Tables.Count.
            if (dati.Tables.Count != 0) {
                foreach (DataRow dataRow in dati.Tables[0].Rows) {

                    string name = dataRow["NAME"].ToString();
                    string WT = elneTo.businessLayer.Utility.ConverteDaObjectToStringaDecimal(dataRow["WT"]);
                    string NF = dataRow["NF"].ToString();
                    string wtTL = elneTo.businessLayer.Utility.ConverteDaObjectToStringaDecimal(dataRow["WT_TL"]);
                    string nfTL = dataRow["NF_TL"].ToString();

                    // For NAME "Tonno", NF "3" and WT "12" the label is "Tonno Numero di
                    // esemplari: 3 kg: 12"; a count or weight that is empty or "0" is left out, so
                    // NF "0" gives "Tonno kg: 12".
                    etichetta += name;

                    if (!NF.Equals("") && !NF.Equals("0"))
                        etichetta += " Numero di esemplari: " + NF;

                    if (!WT.Equals("") && !WT.Equals("0"))
                        etichetta += " kg: " + WT;

                    ds.Rows.Add(
                        dataRow["SN"].ToString(),
                        elneTo.businessLayer.Utility.ConverteDaObjectToStringaDecimal(dataRow["WT"]),
                        dataRow["NF"].ToString(),
                        dataRow["NAME"].ToString(),
                        dataRow["PROGR"].ToString(),
                        etichetta,
                        elneTo.businessLayer.Utility.ConverteDaObjectToStringaDecimal(dataRow["WT_TL"]),
                        dataRow["NF_TL"].ToString());
                    // Reset so that each row's label holds only its own species.
                    etichetta = "";
                }
                Fish.Tables.Add(ds);
            }
            return Fish;
        }

        /// <summary>
        /// Focus changes only enable the buttons when items exist; disabling is done only in
        /// buttonElimina_Click.
        /// </summary>
        private void listBox1_GotFocus(object sender, RoutedEventArgs e) {
            if (listBox1.Items.Count > 0) {
                buttonAggiorna.IsEnabled = true;
                buttonElimina.IsEnabled = true;
            }
        }

        private void listBox1_LostFocus(object sender, RoutedEventArgs e) {
            if (listBox1.Items.Count > 0) {
                buttonAggiorna.IsEnabled = true;
                buttonElimina.IsEnabled = true;
            }
        }
    }
}
