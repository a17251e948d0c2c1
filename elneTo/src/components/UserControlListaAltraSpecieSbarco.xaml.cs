/*
 * Manages the species list for a landing declaration. listaSpecieBordo shows species available on
 * board for App.GB.dataSbarco, built by listaSpecie, and listaSpecieSbarco shows species already
 * presented for the landing code App.GB.codiceSbarco. Picking an on-board species copies its row
 * into App.GB globals and opens the presentation view. Deleting removes the presentation and
 * species rows, then reloads both lists. "Continua" requires at least one presented species,
 * resets the landing globals and moves to the tuna declarations view.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using elneTo.Views;
using elneTo.businessLayer;
using elneTo.dataLayer;
using elneTo.core;

namespace elneTo.components
{
    public partial class UserControlListaAltraSpecieSbarco : UserControl
    {
        DL_MV2JLSPE lspe = new DL_MV2JLSPE();
        /// <summary>
        /// Read once when the control is created and used by the delete handler; caricaListaSbarco
        /// converts App.GB.codiceSbarco again on every load.
        /// </summary>
        int progr = Convert.ToInt32(App.GB.codiceSbarco);
        /// <summary>
        /// Holds the dataset currently bound to listaSpecieSbarco, replaced on each reload.
        /// </summary>
        private DataSet dsSpe = new DataSet();

        public UserControlListaAltraSpecieSbarco()
        {
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);

            if (App.GB.tonnoRosso.Equals("1")) Webpart.SetupPagina(true, false, false, true, false, false, "","Dichiarazione di Sbarco","","");
            else Webpart.SetupPagina(true, false, false, true, false, false, "" ,"Dichiarazione di Sbarco Tonno Rosso","","");

            // Records this view so that screens which go back to BackViewState, such as the send
            // screen's Indietro, return here.
            App.GB.BackViewState = App.GB.ViewState;
        }

        public void MessageHandler(string message)
        {
            if (message == "Continua") { Conferma(); }
            else if (message == "Indietro") { Indietro(); }
            else if (message == "Aux") { return; }
            else if (message == "Unload")
            {
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        private void Conferma()
        {
            // The transfer flag is cleared whether or not the declaration can continue.
            App.GB.trasferimento = false; //for safety
           
            // At least one species must already be presented for landing before the declaration
            // proceeds.
            if (listaSpecieSbarco.HasItems)
            {
                Utility.resetVariabiliGlobaliSbarco();  //reset delle var globali di Sbarco

                ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
            }
            else MessageBoxEx.Show("E' necessario selezionare almeno una specie da sbarcare.", "Dichiarazione di Sbarco",MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
        }

        private void Indietro()
        {
            ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.SBARCO, "GDB", "vs=", App.GB.pagina); 
        }

        /// <summary>
        /// The selected on-board row supplies the globals that the presentation view reads, using
        /// the columns that listaSpecie builds.
        /// </summary>
        private void buttonSbarca_Click(object sender, RoutedEventArgs e) // vai alla dichiarazione
        {
            DataRowView row = ((DataRowView)listaSpecieBordo.SelectedItem);

            if (row == null)
            {
                MessageBoxEx.Show("Selezionare una specie.", "Dichiarazione di Sbarco",MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                return;
            }

            App.GB.codiceSpec = row["SN"].ToString();
            App.GB.nomeSpec = row["NAME"].ToString();
            // WT here is the on-board total after listaSpecie has clamped negative values to "0".
            App.GB.quantitaSpecie = Utility.ConverteDaObjectToStringaDecimal(row["WT"].ToString());
            App.GB.numeroSpecieSbarco = row["NF"].ToString();
            App.GB.codiceAttrezzo = row["GE"].ToString();
            // The packaging flag is looked up by species name and becomes "" when no match is
            // found.
            App.GB.flagImballaggioSpecie = ricavaFlagImballaggio(App.GB.nomeSpec);
            App.GB.faoGsaLibere = false;

            // Zone and area are passed on through the transshipment globals.
            App.GB.zonaFAOTrasbordo = row["ZONA_FAO"].ToString();
            App.GB.zonaGSATrasbordo = row["AREA_GSA"].ToString();

            ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.PRESENTAZIONEALTROPESCESBARCO, "GDB", "vs=", App.GB.pagina); 
        }


        /// <summary>
        /// Returns FLAG_IMBALLAGGIO from the first row matching the name, or "" when the query
        /// returns no table or no rows.
        /// </summary>
        private string ricavaFlagImballaggio(string nomeSpecie)
        {
            DL_MV2JSPEC  spec= new DL_MV2JSPEC();
            DataSet ds = new DataSet();
            string flag="";

            ds=spec.selectFlagImballaggio(nomeSpecie);

            if(ds.Tables.Count!=0)
            {
                if(ds.Tables[0].Rows.Count>0)
                    flag=ds.Tables[0].Rows[0]["FLAG_IMBALLAGGIO"].ToString();    
            }
            return flag;
        }

        private void listaSpecieBordo_Loaded(object sender, RoutedEventArgs e)
        {
            caricaListaBordo();
        }

        private void listaSpecieSbarco_Loaded(object sender, RoutedEventArgs e)
        {
            caricaListaSbarco();
        }


        /// <summary>
        /// Asks for confirmation, then deletes the presentation row before the species row, both
        /// keyed by progr, species code and PROGR_SN, and reloads both lists from storage.
        /// </summary>
        private void buttonElimina_Click(object sender, RoutedEventArgs e) // conferma eliminazione
        {
            try
            {
                DataRowView row = ((DataRowView)listaSpecieSbarco.SelectedItem);

                if (row == null)
                {
                    MessageBoxEx.Show("Selezionare una specie.", "Dichiarazione di Sbarco",MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                    return;
                }

                MessageBoxResult result = MessageBoxEx.Show("Vuoi eliminare la specie selezionata?", "Conferma", MessageBoxButton.YesNo, MessageBoxImage.Question, TextAlignment.Center, "", "", "");

                if (result == MessageBoxResult.Yes)
                {
                    string codSpecie = row["COD_SPECIE"].ToString();
                    string nomeSpecie = Utility.ConverteDaObjectToStringaDecimal(row["WT_PRO"]);
                    string prov_sbarco = row["PR"].ToString();
                    string prov_nazione = row["FF"].ToString();
                    string porto = row["PS"].ToString();
                    string porto_peschereccio = row["TY"].ToString();
                    string progrSn = row["PROGR_SN"].ToString();

                    DL_MV2JLSPE_PRO p = new DL_MV2JLSPE_PRO();
                    p.cancellaPresentazioneSbarco(progr, codSpecie, progrSn);

                    DL_MV2JLSPE l = new DL_MV2JLSPE();
                    l.cancellaSpecieSbarco(progr, codSpecie, progrSn);

                    caricaListaSbarco();
                    caricaListaBordo();
                }
                // Disabled after the action, including when the user answers No; focusing the
                // landing list enables it again.
                elimina.IsEnabled = false;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Errors are shown in a message box rather than thrown out of the Loaded handler.
        /// </summary>
        private void caricaListaSbarco()
        {
            try
            {
                int progr = Convert.ToInt32(App.GB.codiceSbarco);
                DL_MV2JLSPE_PRO lspe = new DL_MV2JLSPE_PRO();

                dsSpe = Utility.listaSpeciePresentazione(lspe.select(progr), "MV2JLSPE");


                // With no tables returned, the previous DataContext stays bound.
                if (dsSpe.Tables.Count != 0) listaSpecieSbarco.DataContext = dsSpe;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Unlike caricaListaSbarco, this has no try/catch, so exceptions reach the Loaded or
        /// delete handler that called it.
        /// </summary>
        private void caricaListaBordo()
        {
            string dtCa = App.GB.dataSbarco;
            DataSet dsSpe_temp = Utility.specieDisponibiliTutte(dtCa, App.GB.tonnoRosso);

            // This local dsSpe shadows the field, so the landing list's dataset is not touched.
            DataSet dsSpe = listaSpecie(dsSpe_temp);

            if (dsSpe.Tables.Count != 0) listaSpecieBordo.DataContext = dsSpe;
        }

        private void aggiungi_Click(object sender, RoutedEventArgs e)
        {
            ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.ALTRASPECIEMIN50, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Builds a display table with one row per input row. Negative TOTALE or TOTALENF values
        /// become "0", and the label appends count and weight only when they are non-empty and not
        /// "0". For example, NAME "X" with TOTALENF "-2" gets nf "0", so the label is "X kg: …"
        /// followed by " - " and the gear description. An input with no tables returns a dataset
        /// with no tables.
        /// </summary>
        private DataSet listaSpecie(DataSet ds)
        {
            DataSet ritorno = new DataSet();
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("SN");
            dataTable.Columns.Add("WT");
            dataTable.Columns.Add("NF");
            dataTable.Columns.Add("NAME");
            dataTable.Columns.Add("ETICHETTA");
            dataTable.Columns.Add("GE");
            dataTable.Columns.Add("ZONA_FAO");
            dataTable.Columns.Add("AREA_GSA");
            // TOTALE keeps the raw, unclamped total alongside the clamped WT.
            dataTable.Columns.Add("TOTALE");
            string etichetta = "";

            int count = 0;

            if (ds.Tables.Count != 0)
            {
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    string nomeSpecie = row["NAME"].ToString();
                    string wt = Utility.ConverteDaObjectToStringaDecimal(row["TOTALE"]);
                    string nf = row["TOTALENF"].ToString();
                    if (!wt.Equals("") && Utility.ConverteToDecimal(row["TOTALE"].ToString()) < 0)
                    {
                        wt = "0";
                    }
                    if (!nf.Equals("") && Convert.ToInt32(row["TOTALENF"].ToString()) < 0) nf = "0";
                    etichetta = etichetta + nomeSpecie;
                    if (!nf.Equals("") && !nf.Equals("0")) etichetta = etichetta + " Numero di esemplari: " + nf;
                    if (!wt.Equals("") && !wt.Equals("0")) etichetta = etichetta + " kg: " + wt;

                    etichetta = etichetta + " - " + new DL_UTILITY().getDescrizioneAttrezzo(row["GE"].ToString());

                    dataTable.Rows.Add(new object[]
							{
								row["SN"].ToString(),
								wt,
                                nf,
							    row["NAME"].ToString(),
								etichetta,
                                row["GE"].ToString(),
                                row["ZONA_FAO"].ToString(),
                                row["AREA_GSA"].ToString(),
                                row["TOTALE"].ToString()
                               
							});
                    // Reset so each row's label starts from its own species name.
                    etichetta = "";
                    count++;
                }
                ritorno.Tables.Add(dataTable);
            }
            return ritorno;
        }

        private void listaSpecieSbarco_GotFocus(object sender, RoutedEventArgs e)
        {
            // The delete button is enabled only once the list has focus and holds items.
            if (listaSpecieSbarco.HasItems) elimina.IsEnabled = true;
        }

        private void listaSpecieBordo_GotFocus(object sender, RoutedEventArgs e)
        {
            // The landing button is enabled the same way for the on-board list.
            if (listaSpecieBordo.HasItems) sbarca.IsEnabled = true;
        }


    }
}
