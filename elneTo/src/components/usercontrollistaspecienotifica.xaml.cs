/*
 * Builds the species list for the pre-landing notification, using App.GB.dataSbarco and
 * App.GB.tonnoRosso. Undersize and legal-size species are merged into one table with display
 * labels, and that table is bound to listBox1. "Continua" moves on to the sending screen and
 * "Indietro" goes back to the notification screen. The constructor stores the current view state
 * as the back target.
 */
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.Resources;
using elneTo.Views;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace elneTo.components
{
    /// <summary>
    /// Interaction logic for UserControlListaSpecieNotifica.xaml
    /// </summary>
    public partial class UserControlListaSpecieNotifica : UserControl
    {
        public UserControlListaSpecieNotifica()
        {
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Notifica Preventiva di Rientro", "", "");
            // Saves the current view state as the back target before this screen navigates
            // anywhere.
            App.GB.BackViewState = App.GB.ViewState;
        }

        /// <summary>
        /// "Continua" goes forward to INVIO, "Indietro" goes back, "Unload" detaches the handler,
        /// and "Aux" or unknown messages do nothing.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
                Conferma();
            }
            else if (message == "Indietro")
                Indietro();
            else if (message == "Aux")
            {
                return;
            }
            else if (message == "Unload")
            {
                // disable the command handler.
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
            }
        }
        private void Conferma()
        {
            ViewState.getInstance().getViewState_STATIC(path.INVIO, "GDB", "vs=", App.GB.pagina);
        }

        private void Indietro()
        {
            ViewState.getInstance().getViewState_STATIC(path.NOTIFICAPREVENTIVA, "GDB", "vs=", App.GB.pagina);
        }

        private void listBox1_Loaded(object sender, RoutedEventArgs e)
        {
            string dataSBarco = App.GB.dataSbarco;            
            // The legal-size result is computed first and passed as an argument to the undersize
            // call, and the DataSet it returns is then flattened by listaSpecie.
            DataSet dsSpecieDisponibili = Utility.specieDisponibiliTutteSottoTaglia(dataSBarco,App.GB.tonnoRosso, Utility.specieDisponibiliTutteNonSottotaglia (dataSBarco, App.GB.tonnoRosso, ""), "");
            DataSet ds = listaSpecie(dsSpecieDisponibili);
            // The list is bound only when the first table has rows; otherwise DataContext keeps
            // its previous value.
            if (ds.Tables.Count != 0)
                if (ds.Tables[0].Rows.Count != 0)
                {
                    listBox1.DataContext = ds;
                }
        }

        /// <summary>
        /// Flattens every table of the input into one table of string values, one row per source
        /// row, with the table name kept in NOME_TABELLA. When the input has no tables, the result
        /// is a DataSet with no tables.
        /// </summary>
        private DataSet listaSpecie(DataSet ds)
        {
            DataSet dsListaSpecieRientro = new DataSet();
            DataTable dtListaSpecie = new DataTable();
            dtListaSpecie.Columns.Add("SN");
            dtListaSpecie.Columns.Add("WT");
            dtListaSpecie.Columns.Add("NF");
            dtListaSpecie.Columns.Add("NAME");
            dtListaSpecie.Columns.Add("ETICHETTA");
            dtListaSpecie.Columns.Add("GE");
            dtListaSpecie.Columns.Add("FLAG_SOTTOTAGLIA");
            dtListaSpecie.Columns.Add("NOME_TABELLA");

            string etichetta = "";
            if (ds.Tables.Count != 0)
            {
                for (int i = 0; i < ds.Tables.Count; i++)
                {
                    // The table name decides the kind: "SPECIEDISPONIBILISOTTOTAGLIA" gives the
                    // undersize suffix and FLAG_SOTTOTAGLIA "1"; any other name gives the
                    // legal-size suffix and "0".
                    string nomeTabella = ds.Tables[i].TableName;
                    foreach (DataRow dr in ds.Tables[i].Rows)
                    {
                        string nomeSpecie = dr["NAME"].ToString();
                        string kg = Utility.ConverteDaObjectToStringaInteger(dr["TOTALE"].ToString());
                        string numeroEsemplari = Utility.ConverteDaObjectToStringaInteger(dr["TOTALENF"].ToString());

                        etichetta += nomeSpecie;
                        etichetta += nomeTabella.Equals("SPECIEDISPONIBILISOTTOTAGLIA") ? " (BMS - Sottotaglia)" : "(LSC - Taglia legale)";
                        // Counts and weights that are empty or "0" are left out of the label. For
                        // example, with converted values "12" for TOTALENF and "0" for TOTALE in a
                        // legal-size table, the label is the name, "(LSC - Taglia legale) Numero
                        // di esemplari: 12", then " - " and the gear description.
                        if (!numeroEsemplari.Equals("") && !numeroEsemplari.Equals("0"))
                            etichetta += " Numero di esemplari: " + numeroEsemplari;
                        if (!kg.Equals("") && !kg.Equals("0"))
                            etichetta += " kg: " + kg;
                        // The gear description is looked up separately for each row, from the
                        // row's GE code.
                        etichetta += " - " + new DL_UTILITY().getDescrizioneAttrezzo(dr["GE"].ToString());
                        dtListaSpecie.Rows.Add(new object[]{dr["SN"].ToString(), kg, numeroEsemplari, dr["NAME"].ToString(), etichetta,
                                                             dr["GE"].ToString(), nomeTabella.Equals("SPECIEDISPONIBILISOTTOTAGLIA") ? "1" : "0", nomeTabella});
                        // Reset so the next row's label does not carry over this row's text.
                        etichetta = "";
                    }
                }
                dsListaSpecieRientro.Tables.Add(dtListaSpecie);
            }
            return dsListaSpecieRientro;
        }
    }
}
