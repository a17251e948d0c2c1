/*
 * Shows the species recorded for the current pre-return notification, minus the BFT rows, and
 * sends the user back to the notification's bluefin tuna screen. The constructor attaches
 * MessageHandler to the main page's message event and sets the page header. When listBox1 loads,
 * the species rows for App.GB.codiceNotificaPreventiva are read through DL_MV2JPSPE and copied
 * into a new two-column table (SN, ETICHETTA). That table becomes the list's DataContext.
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
    /// Le specie diverse dal tonno rosso della Notifica Preventiva di Rientro
    /// App.GB.codiceNotificaPreventiva (MV2JPSPE, riempita al salvataggio della notifica). Si
    /// torna alla scheda del tonno rosso della notifica.
    /// </summary>
    public partial class UserControlAltraSpecieNotifica : UserControl
    {
        private DL_MV2JPSPE pspe = new DL_MV2JPSPE();

        public UserControlAltraSpecieNotifica()
        {
            InitializeComponent();
            // BackViewState resta quello della notifica, che la scheda del tonno rosso usa per
            // il suo "Indietro".
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Tonno Rosso Notifica Preventiva di Rientro", "", "");
        }

        public void MessageHandler(string message)
        {
            // Continua and Indietro lead to the same place, so this page has no forward step of
            // its own; Aux is ignored.
            if (message == "Continua" || message == "Indietro") TornaAlTonnoRosso();
            else if (message == "Aux") return;
            else if (message == "Unload")
            {
                // On Unload the handler is detached from the parent page's message source, and
                // only when a parent page is set.
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        private void listBox1_Loaded(object sender, RoutedEventArgs e)
        {
            DataSet ds = pspe.selectSpecieNotifica(App.GB.codiceNotificaPreventiva);
            // With no table in the result, the handler stops without assigning the list a
            // DataContext.
            if (ds.Tables.Count == 0) return;

            DataSet lista = new DataSet();
            DataTable dt = new DataTable();
            dt.Columns.Add("SN");
            dt.Columns.Add("ETICHETTA");
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                // BFT rows are left out, since those species belong on the bluefin screen this
                // page returns to.
                if (row["SN"].ToString().Equals("BFT")) continue;
                string etichetta = row["NAME"].ToString();
                string nf = row["NF"].ToString();
                string wt = Utility.ConverteDaObjectToStringaDecimal(row["WT"]);
                // Count and weight are appended only when not empty and not the text "0". For
                // example NAME "X", NF "4" and a weight that converts to "0" give "X Numero di
                // esemplari: 4".
                if (!nf.Equals("") && !nf.Equals("0")) etichetta += " Numero di esemplari: " + nf;
                if (!wt.Equals("") && !wt.Equals("0")) etichetta += " kg: " + wt;
                dt.Rows.Add(row["SN"].ToString(), etichetta);
            }
            lista.Tables.Add(dt);
            listBox1.DataContext = lista;
        }

        private void TornaAlTonnoRosso()
        {
            // Navigation goes through the shared ViewState singleton, passing the current page.
            ViewState.getInstance().getViewState_STATIC(path.TONNOROSSONOTIFICARIENTRO, "GDB", "vs=", App.GB.pagina);
        }
    }
}
