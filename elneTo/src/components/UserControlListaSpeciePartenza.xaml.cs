/*
 * Shows the species on board at departure for App.GB.codicePartenza and routes every change
 * through App.GB. Adding clears the species globals and opens a species screen. Updating copies
 * the selected row into those globals and sets aggiornaSpecie. Deleting removes the row through
 * DL_MV2JDSPE and reloads. When App.GB.tonnoRosso is "1", the title gets a suffix, a separate
 * bluefin add button is shown, and updating a BFT row opens the bluefin screen. Continua clears
 * the update flag and the departure globals and then goes to operations when correcting, or else
 * to the matching declarations menu; Indietro returns to the gear list.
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
    /// Specie già a bordo alla partenza (MV2JDSPE della partenza App.GB.codicePartenza). Da qui si
    /// aggiunge o aggiorna una specie (SPECIEPARTENZA; il tonno rosso con TONNOROSSOPARTENZA), o
    /// la si elimina; "Continua" chiude la Dichiarazione di Partenza.
    /// </summary>
    public partial class UserControlListaSpeciePartenza : UserControl
    {
        private DL_MV2JDSPE dspe = new DL_MV2JDSPE();
        private string titolo = "Dichiarazione di Partenza";

        public UserControlListaSpeciePartenza()
        {
            InitializeComponent();
            App.GB.BackViewState = App.GB.ViewState;
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;

            // tonnoRosso is compared as the string "1". Any other value keeps the plain title and
            // leaves the bluefin button's visibility as set in the markup.
            if (App.GB.tonnoRosso.Equals("1"))
            {
                titolo += " Tonno Rosso";
                buttonAggiungiTonno.Visibility = Visibility.Visible;
            }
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
            DataSet ds = dspe.selectListaSpeciePartenza(App.GB.codicePartenza);
            // With no table in the result, the handler stops: the list keeps its previous source
            // and the buttons are not reset.
            if (ds.Tables.Count == 0) return;

            // ETICHETTA is added to the queried table itself and filled row by row for display.
            ds.Tables[0].Columns.Add("ETICHETTA");
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                // For example NAME "X", DESC_SOTTOTAGLIA " Y ", NF "2", a weight converting to
                // "0", DESC_GE "G" and ZONA_FAO "Z" give "X (Y) Numero di esemplari: 2 - G - Z".
                string etichetta = row["NAME"].ToString() + " (" + row["DESC_SOTTOTAGLIA"].ToString().Trim() + ")";
                string nf = row["NF"].ToString();
                string wt = Utility.ConverteDaObjectToStringaDecimal(row["WT"]);
                if (!nf.Equals("") && !nf.Equals("0")) etichetta += " Numero di esemplari: " + nf;
                if (!wt.Equals("") && !wt.Equals("0")) etichetta += " kg: " + wt;
                etichetta += " - " + row["DESC_GE"].ToString() + " - " + row["ZONA_FAO"].ToString();
                row["ETICHETTA"] = etichetta;
            }
            listBox1.DataContext = ds;

            // After each load, both buttons stay disabled until the list gets focus.
            buttonAggiorna.IsEnabled = false;
            buttonElimina.IsEnabled = false;
        }

        private void buttonAggiungi_Click(object sender, RoutedEventArgs e)
        {
            // Clears the shared species fields, with aggiornaSpecie false, so SPECIEPARTENZA opens
            // without a preselected row.
            App.GB.aggiornaSpecie = false;
            App.GB.codiceSpecie = "";
            App.GB.nomeSpecie = "";
            App.GB.codiceAttrezzo = "";
            App.GB.nomeAttrezzo = "";
            App.GB.pesoSpecie = "";
            App.GB.quantitaSpecie = "";
            App.GB.zonaFAOSpeciePartenza = "";
            App.GB.zonaGSASpeciePartenza = "";
            App.GB.IdTripSpeciePartenza = "";
            ViewState.getInstance().getViewState_STATIC(path.SPECIEPARTENZA, "GDB", "vs=", App.GB.pagina);
        }

        private void buttonAggiungiTonno_Click(object sender, RoutedEventArgs e)
        {
            // Clears fewer fields than the generic add: codiceSpecie, pesoSpecie, quantitaSpecie
            // and nomeAttrezzo keep their previous values.
            App.GB.aggiornaSpecie = false;
            App.GB.nomeSpecie = "";
            App.GB.codiceAttrezzo = "";
            App.GB.zonaFAOSpeciePartenza = "";
            App.GB.zonaGSASpeciePartenza = "";
            App.GB.IdTripSpeciePartenza = "";
            ViewState.getInstance().getViewState_STATIC(path.TONNOROSSOPARTENZA, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Carica in App.GB la riga scelta: le schermate della specie la aprono in aggiornamento.
        /// </summary>
        private void buttonAggiorna_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = (DataRowView)listBox1.SelectedItem;
            if (row == null)
            {
                MessageBoxEx.Show("Selezionare una specie.", titolo, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Every column named here is read directly through the row indexer, so the query
            // result has to supply them all. WT and NQ go through the decimal-string helper.
            App.GB.codiceSpecie = row["SN"].ToString();
            App.GB.nomeSpecie = row["NAME"].ToString();
            App.GB.pesoSpecie = Utility.ConverteDaObjectToStringaDecimal(row["WT"]);
            App.GB.quantitaSpecie = row["NF"].ToString();
            App.GB.nqPartenza = Utility.ConverteDaObjectToStringaDecimal(row["NQ"]);
            App.GB.nbPartenza = row["NB"].ToString();
            App.GB.s6Partenza = row["S6"].ToString();
            App.GB.s8Partenza = row["S8"].ToString();
            App.GB.codiceAttrezzo = row["GE"].ToString();
            App.GB.nomeAttrezzo = row["DESC_GE"].ToString();
            // The under-size flag becomes true only for the text "1".
            App.GB.sottoTaglia = row["FLAG_SOTTOTAGLIA"].ToString().Equals("1");
            App.GB.zonaFAOSpeciePartenza = row["ZONA_FAO"].ToString();
            App.GB.zonaGSASpeciePartenza = row["AREA_GSA"].ToString();
            App.GB.IdTripSpeciePartenza = row["ID_TRIP"].ToString();
            App.GB.aggiornaSpecie = true;

            // Only a BFT row in bluefin mode goes to the bluefin screen. A BFT row outside that
            // mode opens the generic species screen.
            if (App.GB.tonnoRosso.Equals("1") && App.GB.codiceSpecie.Equals("BFT"))
                ViewState.getInstance().getViewState_STATIC(path.TONNOROSSOPARTENZA, "GDB", "vs=", App.GB.pagina);
            else
                ViewState.getInstance().getViewState_STATIC(path.SPECIEPARTENZA, "GDB", "vs=", App.GB.pagina);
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
                // The row to delete is identified by departure, SN, under-size flag, gear and FAO
                // zone together. The list is reloaded only after a Yes.
                dspe.deleteSelect(App.GB.codicePartenza, row["SN"].ToString(), row["FLAG_SOTTOTAGLIA"].ToString(), row["GE"].ToString(), row["ZONA_FAO"].ToString());
                caricaLista();
            }
        }

        private void listBox1_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus enables update and delete whenever the list has items, even before a row is
            // selected. The click handlers then reject a missing selection.
            if (listBox1.Items.Count > 0)
            {
                buttonAggiorna.IsEnabled = true;
                buttonElimina.IsEnabled = true;
            }
        }

        private void Conferma()
        {
            App.GB.aggiornaSpecie = false;
            // The departure globals are reset before leaving, whichever destination follows.
            Utility.resetVariabiliGlobaliPartenza();
            // Correction mode returns to operations. Otherwise the destination depends on
            // tonnoRosso.
            if (App.GB.correzione)
                ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
            else if (App.GB.tonnoRosso.Equals("1"))
                ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
            else
                ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONI, "GDB", "vs=", App.GB.pagina);
        }

        private void Indietro()
        {
            // Only the update flag is cleared on Back, so the departure globals remain for the
            // gear list.
            App.GB.aggiornaSpecie = false;
            ViewState.getInstance().getViewState_STATIC(path.LISTAATTREZZIPARTENZA, "GDB", "vs=", App.GB.pagina);
        }
    }
}
