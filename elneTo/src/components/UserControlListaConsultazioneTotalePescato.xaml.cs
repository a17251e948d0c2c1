/*
 * Shows the species available in the hold, with their totals, for the consultation period held in
 * App.GB. When the list box loads, specieDisponibiliStiva is queried with the two consultation
 * dates and the tuna flag. listaSpecie then rewrites each row into a display table whose ETICHETTA
 * column combines name, specimen count and weight. "Indietro" from the main view returns to the
 * total-catch consultation screen.
 */
#pragma warning disable CS0105
using elneTo.businessLayer;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
#pragma warning restore CS0105

namespace elneTo.components
{
    /// <summary>
    /// Interaction logic for UserControlListaConsultazioneTotalePescato.xaml
    /// </summary>
    public partial class UserControlListaConsultazioneTotalePescato : UserControl
    {
        public UserControlListaConsultazioneTotalePescato()
        {
            InitializeComponent();

            App.GB.BackViewState = App.GB.ViewState;
            ((Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);

            elneTo.core.Webpart.SetupPagina(true, false, false, false, false, false, "", "Consultazione del totale pescato", "", "");

            // Appends the period to the label's existing text, using the date strings exactly as
            // stored in App.GB.
            label5.Content = label5.Content + " dal giorno " + App.GB.dataConsultazione1 + " al giorno " + App.GB.dataConsultazione2;
        }

        public void MessageHandler(string message)
        {
            switch (message)
            {
                case "Continua":
                    break;

                case "Indietro":

                    Indietro();

                    break;

                case "Aux":
                    break;

                case "Unload":
                    if (App.GB.paginaPadre != null)
                        ((Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                    break;
                default:
                    break;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void listBox1_Loaded(object sender, RoutedEventArgs e)
        {
            DataSet ds = listaSpecie(Utility.specieDisponibiliStiva(App.GB.dataConsultazione1, App.GB.dataConsultazione2, App.GB.tonnoRosso));

            // listaSpecie returns no tables only when the query returned none; in that case the
            // list stays unbound.
            if (ds.Tables.Count != 0)
                listBox1.DataContext = ds;
        }

        private void Indietro()
        {
            elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.CONSULTAZIONETOTALEPESCATO, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Builds a table with SN, WT, NF, NAME and ETICHETTA. WT holds TOTALE and NF holds
        /// TOTALENF; NF is read only when App.GB.tonnoRosso is "1" and stays empty otherwise.
        /// </summary>
        private DataSet listaSpecie(DataSet ds)
        {
            DataSet dsReturn = new DataSet();
            DataTable dsTable = new DataTable();

            dsTable.Columns.Add("SN");
            dsTable.Columns.Add("WT");
            dsTable.Columns.Add("NF");
            dsTable.Columns.Add("NAME");
            dsTable.Columns.Add("ETICHETTA");

            string etichetta = "";

            if (ds.Tables.Count != 0)
            {
                foreach (DataRow dtRow in ds.Tables[0].Rows)
                {
                    string nome = dtRow["NAME"].ToString(), totale, totalenf = "";

                    totale = dtRow["TOTALE"].ToString();

                    if (App.GB.tonnoRosso.Equals("1"))
                    {
                        totalenf = dtRow["TOTALENF"].ToString();

                    }

                    // Negative totals are shown as "0", and an empty total is left empty.
                    if (!totale.Equals("") && Utility.ConverteToInteger(dtRow["TOTALE"].ToString()) < 0)
                        totale = "0";

                    if (App.GB.tonnoRosso.Equals("1"))
                    {
                        if (!totalenf.Equals("") && Utility.ConverteToInteger(dtRow["TOTALENF"].ToString()) < 0)
                            totalenf = "0";
                    }

                    // The label starts with the name and adds each part only when it is neither
                    // empty nor "0". With the flag at "1", TOTALENF "3" and TOTALE "120", it reads
                    // "name Numero di Esemplari: 3 kg: 120". With the flag at "0" and TOTALE "-5",
                    // it is just the name.
                    etichetta += nome;

                    if (App.GB.tonnoRosso.Equals("1"))
                    {
                        if (!totalenf.Equals("") && !totalenf.Equals("0"))
                            etichetta += " Numero di Esemplari: " + totalenf;
                    }
                    if (!totale.Equals("") && !totale.Equals("0"))
                        etichetta += " kg: " + totale;

                    dsTable.Rows.Add(dtRow["SN"].ToString(), totale, totalenf, dtRow["NAME"].ToString(),
                        etichetta);

                    // Reset so the next row's label does not carry this row's text.
                    etichetta = "";
                }

                dsReturn.Tables.Add(dsTable);
            }
            return dsReturn;
        }
    }
}
