/*
 * Drives the landing-declaration screen with two lists: species available on board, built from the
 * legal-size and undersize availability queries, and species already presented for the current
 * landing. Picking an on-board species copies its row into App.GB globals and opens the
 * presentation view. Deleting a presented species removes its batch, presentation, label and
 * species records in that order, then reloads both lists. The constructor subscribes
 * MessageHandler to the main view's navigation messages: Continua confirms, Indietro goes back,
 * and Unload detaches the handler. This code enables the Continua command only when the landing
 * list has rows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Windows.Markup;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.Resources;
using elneTo.Views;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;


namespace elneTo.components
{
    /// <summary>
    /// Lista delle specie da sbarcare 
    /// </summary>
    public partial class UserControlListaSpecieSbarco
    {
        /// <summary>
        /// data layer Specie
        /// </summary>
        private DL_MV2JLSPE lspe = new DL_MV2JLSPE();
        /// <summary>
        /// progressivo dello sbarco
        /// </summary>
        private int progr = Convert.ToInt32(App.GB.codiceSbarco);
        /// <summary>
        /// dataset delle Specie
        /// </summary>
        private DataSet dsSpe = new DataSet();
        /// <summary>
        /// costruttore
        /// </summary>
        public UserControlListaSpecieSbarco()
        {
            InitializeComponent();
            // The current view becomes both the back and the origin view, and the presentation
            // view is set as destination; the handler subscribed next stays attached until an
            // "Unload" message removes it.
            App.GB.BackViewState = App.GB.ViewState;
            App.GB.ViewStateProvenienza = App.GB.ViewState;
            App.GB.ViewStateDestinazione = path.PRESENTAZIONEPESCESBARCO;
            ((MainView) App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false,false,true,false,false, "", "Dichiarazione di Sbarco","","");                
        }

        /// <summary>
        /// gestore comandi di navigazione
        /// </summary>
        /// <param name="message">comando</param>
        public void MessageHandler(string message)
        {
            // "Aux" and any unrecognised message fall through with no effect.
            switch (message)
            {
                case "Continua":
                    Conferma();
                    break;
                case "Indietro":
                    Indietro();
                    break;
                case "Aux":
                    break;
                case "Unload":
                    // Nothing is detached when paginaPadre is null, so the handler then stays
                    // subscribed.
                    if (App.GB.paginaPadre != null)
                        ((MainView) App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                    break;
            }
        }

        /// <summary>
        /// conferma le specie da sbarcare
        /// </summary>
        private void Conferma()
        {
            // The landing list must hold at least one item to move on; otherwise only a warning is
            // shown and the view does not change.
            App.GB.trasferimento = false;
            if (listaSpecieSbarco.HasItems)
            {
                Utility.resetVariabiliGlobaliSbarco();
                // tonnoRosso is compared as a string: exactly "1" opens the bluefin tuna
                // declarations, and any other value, including empty, opens the standard
                // declarations.
                if (App.GB.tonnoRosso.Equals("1"))
                {
                    ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONITONNOROSSO,"GDB","vs=",App.GB.pagina);
                }
                else
                {
                    ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONI,"GDB","vs=",App.GB.pagina);
                }
            }
            else
                MessageBoxEx.Show(
                    "E' necessario selezionare almeno una specie da sbarcare.",
                    "Dichiarazione di Sbarco",
                    MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation,
                    System.Windows.TextAlignment.Center,"","","");

        }


        private void Indietro()
        {
            ViewState.getInstance().getViewState_STATIC(path.SBARCO,"GDB","vs=",App.GB.pagina);
        }

        private void buttonSbarca_Click(object sender, RoutedEventArgs e)
        {
            // Rows come from the table built by listaSpecie, so the column names read below are
            // the ones defined there; SelectedItem is null when nothing is selected.
            DataRowView r = (DataRowView) listaSpecieBordo.SelectedItem;
            if (r == null)
                MessageBoxEx.Show("Selezionare una Specie.", "Dichiarazione di Sbarco", MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "","","");
            else
            {
                App.GB.codiceSpec = r["SN"].ToString();
                // Joins NAME and SN with a space, e.g. NAME "ABC" and SN "7" give "ABC 7";
                // ricavaFlagImballaggio looks up this combined string.
                App.GB.nomeSpec = r["NAME"] + " " + App.GB.codiceSpec;
                //quantità presunta 
                App.GB.quantitaSpecie = Utility.ConverteDaObjectToStringaDecimal(r["WT"].ToString());
                
                App.GB.numeroSpecieSbarco = r["NF"].ToString();
                App.GB.codiceAttrezzo = r["GE"].ToString();
                // True only when FLAG_SOTTOTAGLIA is "1", which listaSpecie sets for rows from the
                // undersize table.
                App.GB.sottoTaglia = r["FLAG_SOTTOTAGLIA"].ToString().Equals("1");
                App.GB.flagImballaggioSpecie = ricavaFlagImballaggio(App.GB.nomeSpec);
                // The FAO zone and GSA area are taken from the selected row rather than left free.
                App.GB.faoGsaLibere = false;
                App.GB.zonaFAOTrasbordo = r["ZONA_FAO"].ToString();
                App.GB.zonaGSATrasbordo = r["AREA_GSA"].ToString();
                ViewState.getInstance().getViewState_STATIC(path.PRESENTAZIONEPESCESBARCO, "GDB", "vs=", App.GB.pagina);
            }

        }
	  /// <summary>
	  /// Returns FLAG_IMBALLAGGIO from the first row of the first table, or an empty string when
	  /// the query returns no tables or no rows; any extra rows are ignored.
	  /// </summary>
	  private string ricavaFlagImballaggio(string nomeSpecie)
        {
            DL_MV2JSPEC l = new DL_MV2JSPEC();
            DataSet ds;
            string ritorno="";
            ds = l.selectFlagImballaggio(nomeSpecie);
            if (ds.Tables.Count!=0)
            {
            if (ds.Tables[0].Rows.Count > 0)
                ritorno = ds.Tables[0].Rows[0]["FLAG_IMBALLAGGIO"].ToString();
            }
            return ritorno;
        }

        /// <summary>
        /// Each list fills itself when its own Loaded event fires, independently of the other.
        /// </summary>
        private void listaSpecieBordo_Loaded(object sender, RoutedEventArgs e)
        {
            caricaListaBordo();
        }

        private void listaSpecieSbarco_Loaded(object sender, RoutedEventArgs e)
        {
            caricaListaSbarco();
        }

        private void buttonElimina_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataRowView r = (DataRowView) listaSpecieSbarco.SelectedItem;
                if (r == null)
                    MessageBoxEx.Show("Selezionare una Specie.", "Dichiarazione di Sbarco", MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "","","");
                else
                {
                    MessageBoxResult res =
                        MessageBoxEx.Show(
                            "Vuoi eliminare la Specie selezionata?",
                            "Dichiarazione di Sbarco",
                            MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.TextAlignment.Center, "","","");
                    if (System.Windows.MessageBoxResult.Yes == res)
                    {
                        // Disabled while the deletion runs; it is re-enabled after the try block
                        // only if the landing list still has items.
                        buttonElimina.IsEnabled = false;
                        // COD_SPECIE and PROGR_SN, together with the progr field, identify the
                        // records removed below.
                        string codiceSpecie = r["COD_SPECIE"].ToString();
                        string ap = Utility.ConverteDaObjectToStringaDecimal(r["WT_PRO"]);
                        string pr = r["PR"].ToString();
                        string ft = r["FF"].ToString();
                        string ci = r["PS"].ToString();
                        string ty = r["TY"].ToString();
                        string sn = r["PROGR_SN"].ToString();
                        DL_MV2J_ETI MV2J_ETI = new DL_MV2J_ETI();
                        // The deletes run in a fixed sequence: batch, presentation, labels, then
                        // the species record. If one throws, the later ones are skipped and the
                        // catch shows the message, while the earlier deletions remain done.
                        MV2J_ETI.cancellaPartita(sn);
                        DL_MV2JLSPE_PRO SPE_PRO = new DL_MV2JLSPE_PRO();
                        SPE_PRO.cancellaPresentazioneSbarco (progr,codiceSpecie,sn);
                        DL_MV2J_ETI ETI = new DL_MV2J_ETI();
                        ETI.cancellaEtichette(sn);
                        DL_MV2JLSPE SPE = new DL_MV2JLSPE();
			            SPE.cancellaSpecieSbarco(progr, codiceSpecie, sn);
                        // Both lists are reloaded so the removed row disappears from the landing
                        // list and the on-board availability is recomputed.
                        caricaListaSbarco();
                        caricaListaBordo();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Dichiarazione di Sbarco", MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "","","");
            }
            // Runs after both success and failure; with an empty list the delete button stays
            // disabled and Continua keeps the state set by caricaListaSbarco.
            if (listaSpecieSbarco.Items.Count > 0)
            {
                buttonElimina.IsEnabled = true;
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            }
        }

        /// <summary>
        /// Continua is disabled first and re-enabled only when the first returned table has rows,
        /// so an empty landing or an exception leaves it off.
        /// </summary>
        private void caricaListaSbarco()
        {
            try
            {
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;

                int pgr = Convert.ToInt32(App.GB.codiceSbarco);
                DL_MV2JLSPE_PRO SPE_PRO = new DL_MV2JLSPE_PRO();
                dsSpe = Utility.listaSpeciePresentazione(SPE_PRO.select(pgr), "MV2JLSPE");
                if (dsSpe.Tables.Count != 0)
                {
                    listaSpecieSbarco.DataContext = dsSpe;
                    listaSpecieSbarco.Items.Refresh();
                    if (dsSpe.Tables[0].Rows.Count > 0)
                    {
                        ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
                    }

                }

            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Dichiarazione di Sbarco", MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "","","");
            }
        }
        /// <summary>
        /// The legal-size availability result is passed into the undersize query, and the combined
        /// dataset is flattened by listaSpecie. The DataContext is replaced only when a table comes
        /// back, so an empty result leaves the previous contents bound.
        /// </summary>
        private void caricaListaBordo()
        {
            string dataSbarco = App.GB.dataSbarco;
            DataSet ds = listaSpecie(Utility.specieDisponibiliTutteSottoTaglia(dataSbarco, App.GB.tonnoRosso,
                Utility.specieDisponibiliTutteNonSottotaglia(dataSbarco, App.GB.tonnoRosso, ""),""));
            if (ds.Tables.Count != 0)
                listaSpecieBordo.DataContext = ds;
        }

        private void aggiungi_Click(object sender, RoutedEventArgs e)
        {
            // Opens the species-selection view for adding a species not taken from the on-board
            // list.
            ViewState.getInstance().getViewState_STATIC(path.SPECIEMIN50,"GDB","vs=",App.GB.pagina);
        }
        /// <summary>
        /// Flattens every table of the input into one nine-column table. Rows from the table named
        /// SPECIEDISPONIBILISOTTOTAGLIA get the undersize label and FLAG_SOTTOTAGLIA "1"; rows from
        /// any other table get "0".
        /// </summary>
        private DataSet listaSpecie(DataSet ds)
        {
            DataSet ritorno = new DataSet();

            DataTable dtb = new DataTable();
            dtb.Columns.Add("SN");
            dtb.Columns.Add("WT");
            dtb.Columns.Add("NF");
            dtb.Columns.Add("NAME");
            dtb.Columns.Add("ETICHETTA");
            dtb.Columns.Add("GE");
            dtb.Columns.Add("FLAG_SOTTOTAGLIA");
            dtb.Columns.Add("ZONA_FAO");
            dtb.Columns.Add("AREA_GSA");
            try
            {
                String str = "";
                // With no input tables nothing is added, and the returned dataset has no tables,
                // which caricaListaBordo then skips.
                if (ds.Tables.Count != 0)
                {
                    for (int i=0;i<ds.Tables.Count;i++)
                    {
                        string nomeTabella = ds.Tables[i].TableName;
                        foreach (DataRow r in ds.Tables[i].Rows)
                        {
                            string spadj = r["NAME"].ToString();
                            string psadj = Utility.ConverteDaObjectToStringaInteger(r["TOTALE"].ToString());
                            string nfadj = Utility.ConverteDaObjectToStringaInteger(r["TOTALENF"].ToString());
                            // Negative totals are clamped to "0", and an empty or zero value is
                            // left out of ETICHETTA. Example: NAME "ABC", TOTALE 12, TOTALENF -3
                            // from the undersize table gives "ABC (BMS - Sottotaglia) kg: 12 - "
                            // followed by the gear description.
                            if (!psadj.Equals("") && Utility.ConverteToInteger(r["TOTALE"].ToString()) < 0)
                                psadj = "0";
                            if (!nfadj.Equals("") && Utility.ConverteToInteger(r["TOTALENF"].ToString()) < 0)
                                nfadj = "0";
                            str += spadj;
                           str += nomeTabella.Equals("SPECIEDISPONIBILISOTTOTAGLIA")?" (BMS - Sottotaglia)":"(LSC - Taglia legale)";
                            if (!nfadj.Equals("")&&!nfadj.Equals("0"))
                                str = str + " Numero di Esemplari: " + nfadj;
                            if (!psadj.Equals("")&&!psadj.Equals("0"))
                                str = str + " kg: " + psadj;
                            str = str + " - " + new DL_UTILITY().getDescrizioneAttrezzo(r["GE"].ToString());
                            dtb.Rows.Add(new object[] { r["SN"].ToString(), psadj, nfadj, r["NAME"].ToString(), str ,r["GE"].ToString(), ( nomeTabella.Equals("SPECIEDISPONIBILISOTTOTAGLIA")?"1":"0"),r["ZONA_FAO"].ToString(),r["AREA_GSA"].ToString()});
                            // The label text is cleared so each row starts its own ETICHETTA.
                            str = "";
                        }
                    }
                    ritorno.Tables.Add(dtb);
                }

                return ritorno;
            }
            catch (Exception ex)
            {
                // The table is added only as the last step of the try, so after an exception the
                // returned dataset holds no tables.
                MessageBoxEx.Show(ex.Message, "Dichiarazione di Sbarco", MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "","","");
                return ritorno;
            }
        }

        /// <summary>
        /// The focus handlers only ever enable their buttons when the list has items; they never
        /// disable them.
        /// </summary>
        private void listaSpecieBordo_GotFocus(object sender, RoutedEventArgs e)
        {
            if (listaSpecieBordo.Items.Count > 0)
                buttonSbarca.IsEnabled = true;
        }

        private void listaSpecieBordo_LostFocus(object sender, RoutedEventArgs e)
        {
            if (listaSpecieBordo.Items.Count > 0)
                buttonSbarca.IsEnabled = true;
        }

        private void listaSpecieSbarco_LostFocus(object sender, RoutedEventArgs e)
        {
            if (listaSpecieSbarco.Items.Count > 0)
            {
                buttonElimina.IsEnabled = true;
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            }

        }

        private void listaSpecieSbarco_GotFocus(object sender, RoutedEventArgs e)
        {
            if (listaSpecieSbarco.Items.Count > 0)
            {
                buttonElimina.IsEnabled = true;
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            }
        }
    }
}
