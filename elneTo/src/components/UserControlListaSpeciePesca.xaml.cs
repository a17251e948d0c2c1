/*
 * Lists the species caught in the fishing operation App.GB.progressivoPescata and hands add,
 * update and delete on to SPECIEPESCA and DL_MV2JFSPE. Data moves through App.GB: add clears the
 * species fields, and update copies the selected row into them and sets aggiornaSpecie. Delete
 * removes the row and reloads. Columns the query may not return (WT_TL, NF_TL, FLAG_SOTTOTAGLIA)
 * are read through valore, which yields "" for a missing column. Continua moves on to the
 * sensitive species, and Indietro picks its target from App.GB.isNavePartner and isAttrezzoGesGer.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.Resources;
using elneTo.Views;

namespace elneTo.components
{
    /// <summary>
    /// Specie pescate nell'Operazione di Pesca App.GB.progressivoPescata (MV2JFSPE). Da qui si
    /// aggiunge, aggiorna (SPECIEPESCA) o elimina una specie; "Continua" passa alle specie
    /// sensibili (LISTASPECIESENSIBILI), che chiudono l'operazione.
    /// </summary>
    public partial class UserControlListaSpeciePesca : UserControl
    {
        private DL_MV2JFSPE fspe = new DL_MV2JFSPE();
        private string titolo = "Dichiarazione di Operazione di Pesca";

        public UserControlListaSpeciePesca()
        {
            InitializeComponent();
            App.GB.BackViewState = App.GB.ViewState;
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            Webpart.SetupPagina(true, false, false, true, false, false, "", titolo, "", "");
        }

        public void MessageHandler(string message)
        {
            if (message == "Continua") Conferma();
            else if (message == "Indietro") Indietro();
            else if (message == "Aux") return;
            else if (message == "Unload")
            {
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        private void listBox1_Loaded(object sender, RoutedEventArgs e)
        {
            caricaLista();
        }

        private void caricaLista()
        {
            // Starting from an empty DataSet means a failed query, once reported in a message box,
            // falls through to the no-table return below.
            DataSet ds = new DataSet();
            try
            {
                ds = fspe.selectSpeciePesca(App.GB.progressivoPescata);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            if (ds.Tables.Count == 0) return;

            DataTable dt = ds.Tables[0];
            // The label column is added only when missing, so a result that already has ETICHETTA
            // is reused.
            if (!dt.Columns.Contains("ETICHETTA")) dt.Columns.Add("ETICHETTA");
            foreach (DataRow row in dt.Rows)
            {
                string etichetta = row["NAME"].ToString();
                // The size suffix appears only when the result carries FLAG_SOTTOTAGLIA. "1" maps
                // to BMS, and any other value to LSC.
                if (dt.Columns.Contains("FLAG_SOTTOTAGLIA"))
                    etichetta += row["FLAG_SOTTOTAGLIA"].ToString().Equals("1") ? " (BMS - Sottotaglia)" : " (LSC - Taglia legale)";
                string nf = row["NF"].ToString();
                string wt = Utility.ConverteDaObjectToStringaDecimal(row["WT"]);
                // For example NAME "X", flag "1", NF "5" and a weight converting to "0" give "X
                // (BMS - Sottotaglia) Numero di esemplari: 5".
                if (!nf.Equals("") && !nf.Equals("0")) etichetta += " Numero di esemplari: " + nf;
                if (!wt.Equals("") && !wt.Equals("0")) etichetta += " kg: " + wt;
                row["ETICHETTA"] = etichetta;
            }
            listBox1.DataContext = ds;

            buttonAggiorna.IsEnabled = false;
            buttonElimina.IsEnabled = false;
        }

        /// <summary>
        /// Reads a column of the row, and returns "" when the table has no such column instead of
        /// letting the indexer fail.
        /// </summary>
        private static string valore(DataRowView row, string colonna)
        {
            return row.Row.Table.Columns.Contains(colonna) ? row[colonna].ToString() : "";
        }

        private void buttonAggiungi_Click(object sender, RoutedEventArgs e)
        {
            // Resets the shared fields, including the TL pair and the size flag, so SPECIEPESCA
            // opens without a preselected row and with aggiornaSpecie false.
            App.GB.aggiornaSpecie = false;
            App.GB.codiceSpecie = "";
            App.GB.nomeSpecie = "";
            App.GB.pesoSpecie = "";
            App.GB.numeroSpecie = "";
            App.GB.pesoSpecieTL = "";
            App.GB.numeroSpecieTL = "";
            App.GB.sottoTaglia = false;
            ViewState.getInstance().getViewState_STATIC(path.SPECIEPESCA, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Carica in App.GB la riga scelta: SPECIEPESCA la apre in aggiornamento.
        /// </summary>
        private void buttonAggiorna_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = (DataRowView)listBox1.SelectedItem;
            if (row == null)
            {
                MessageBoxEx.Show("Selezionare una specie pescata.", titolo, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            App.GB.codiceSpecie = row["SN"].ToString();
            App.GB.nomeSpecie = row["NAME"].ToString();
            App.GB.pesoSpecie = Utility.ConverteDaObjectToStringaDecimal(row["WT"]);
            App.GB.numeroSpecie = row["NF"].ToString();
            // When the TL columns are absent, the weight is the helper's conversion of "" and the
            // count is "".
            App.GB.pesoSpecieTL = Utility.ConverteDaObjectToStringaDecimal(valore(row, "WT_TL"));
            App.GB.numeroSpecieTL = valore(row, "NF_TL");
            // Without the flag column, the row is treated as not under-size.
            App.GB.sottoTaglia = valore(row, "FLAG_SOTTOTAGLIA").Equals("1");
            App.GB.aggiornaSpecie = true;
            ViewState.getInstance().getViewState_STATIC(path.SPECIEPESCA, "GDB", "vs=", App.GB.pagina);
        }

        private void buttonElimina_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = (DataRowView)listBox1.SelectedItem;
            if (row == null)
            {
                MessageBoxEx.Show("Selezionare una specie.", titolo, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (MessageBoxEx.Show("Vuoi eliminare la specie selezionata?", "Conferma", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // The flag is normalised to "1" or "0", so a missing column or any value but "1"
                // deletes with "0". The key is operation, SN and this flag.
                string sottoTaglia = valore(row, "FLAG_SOTTOTAGLIA").Equals("1") ? "1" : "0";
                fspe.delete(App.GB.progressivoPescata, row["SN"].ToString(), sottoTaglia);
                caricaLista();
            }
        }

        private void listBox1_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus enables both buttons whenever the list has items. The click handlers still
            // check for a selection.
            if (listBox1.Items.Count > 0)
            {
                buttonAggiorna.IsEnabled = true;
                buttonElimina.IsEnabled = true;
            }
        }

        private void Conferma()
        {
            // Only the update flag is cleared, so the operation's globals stay for the
            // sensitive-species step.
            App.GB.aggiornaSpecie = false;
            ViewState.getInstance().getViewState_STATIC(path.LISTASPECIESENSIBILI, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Torna alla schermata da cui si arriva: navi partner, calate/recuperi, o l'operazione.
        /// </summary>
        private void Indietro()
        {
            App.GB.aggiornaSpecie = false;
            // The partner-vessel flag takes precedence over the gear flag. With neither set, Back
            // goes to MODIFICAPESCATA.
            if (App.GB.isNavePartner)
                ViewState.getInstance().getViewState_STATIC(path.LISTAPARTNER, "GDB", "vs=", App.GB.pagina);
            else if (App.GB.isAttrezzoGesGer)
                ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATEGESGER, "GDB", "vs=", App.GB.pagina);
            else
                ViewState.getInstance().getViewState_STATIC(path.MODIFICAPESCATA, "GDB", "vs=", App.GB.pagina);
        }
    }
}
