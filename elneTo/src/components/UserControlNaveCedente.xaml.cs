/*
 * Drives the NaveCedente step of a transshipment declaration by pairing a list of species
 * available on board with a list of species already stored for the transshipment identified by
 * progr. Picking an on-board species copies its code, name, weight, count, gear and FAO/GSA zones
 * into App.GB and opens the PRESENTAZIONEPESCETRASBORDO view. Deleting a stored species removes it
 * from two stores and reloads both lists. Navigation commands arrive as strings from the main
 * view's controller through MessageHandler. Both Loaded handlers fill their lists after the
 * constructor has fixed progr, and Continua proceeds only while the transshipment list has items.
 */
using elneTo.core;
using elneTo.businessLayer;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using elneTo.Views;
using log4net;
using System;
using System.Data;
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlNaveCedente.xaml
    /// </summary>
    public partial class UserControlNaveCedente : UserControl
    {

        /// <summary>
        /// Key of the transshipment being edited; -1 means unset, and caricaListaTrasbordo refuses
        /// to load while it stays -1.
        /// </summary>
        private int progr = -1;
        /// <summary>
        /// Holds the last reshaped transshipment species set; each call to caricaListaTrasbordo
        /// replaces it.
        /// </summary>
        DataSet dsSpe = new DataSet();
        public UserControlNaveCedente()
        {
            // An empty global key means no transshipment is open yet, so the pending key is read
            // from DL_MV2JTRA for the current tonnoRosso mode and written back to App.GB. Later
            // views and the NaveRicevente control then reuse the same key instead of querying
            // again.
            if (App.GB.progressivoTrasbordo.Equals(""))
            {
                DL_MV2JTRA jtra = new DL_MV2JTRA();
                string progressivo = jtra.selectCodiTrasbordoNonInviato(App.GB.tonnoRosso);
                App.GB.progressivoTrasbordo = progressivo;
                progr = Convert.ToInt32(progressivo);
            } else
            {
                progr = Convert.ToInt32(App.GB.progressivoTrasbordo);
            }
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);

            Webpart.SetupPagina(Indietro: true,
                Armatore: true, Info: true, Continua: true, Aux: false, GPS: false, Bottom: "",
                Titolo: "Dichiarazione di Trasbordo", TestoContinua: "", TestoAux: ""
                );
            // The current view becomes both the back target and the origin, and the destination is
            // preset to the view that buttonTrasborda opens.
            App.GB.BackViewState = App.GB.ViewState;
            App.GB.ViewStateProvenienza = App.GB.ViewState;
            App.GB.ViewStateDestinazione = path.PRESENTAZIONEPESCETRASBORDO;
        }
        /// <summary>
        /// Each message is tested on its own: Continua runs the confirmation check, Indietro
        /// requests the INFONAVERICTRASBORDO view, Aux is ignored, and Unload detaches this handler
        /// from paginaPadre's controller only when that page is set.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
                Conferma();

            }
            if (message == "Indietro")
            {
                Indietro();
            }
            if (message == "Aux")
                return;
            if (message == "Unload")
            {
                if (App.GB.paginaPadre != null)
                    ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Copies the selected on-board row into App.GB before requesting the presentation view. WT
        /// here is the weight that listaSpecie has already clamped to zero, not the raw TOTALE.
        /// </summary>
        private void buttonTrasborda_Click(object sender, RoutedEventArgs e)
        {
            DataRowView dr;
            dr = (DataRowView)listaSpecieBordo.SelectedItem;
            if (dr == null)
            {
                MessageBoxEx.Show("Selezionare una specie.", "Dichiarazione di Trasbordo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                App.GB.codiceSpecieTrasbordo = dr["SN"].ToString();
                // The display name has the species code appended, e.g. NAME Alpha and SN ABC give
                // "Alpha ABC".
                App.GB.nomeSpecieTrasbordo = dr["NAME"].ToString() + " "+App.GB.codiceSpecieTrasbordo;
                App.GB.quantitaTrasbordo = Utility.ConverteDaObjectToStringaDecimal(dr["WT"].ToString());
                App.GB.numeroSpecieTrasbordo = dr["NF"].ToString();
                App.GB.codiceAttrezzo = dr["GE"].ToString();
                App.GB.faoGsaLibere = false;
                App.GB.indiceRecordLista = listaSpecieBordo.SelectedIndex;
                App.GB.zonaFAOTrasbordo = dr["ZONA_FAO"].ToString();
                App.GB.zonaGSATrasbordo = dr["AREA_GSA"].ToString();
                ViewState.getInstance().getViewState_STATIC(path.PRESENTAZIONEPESCETRASBORDO, "GDB", "vs=", App.GB.pagina);
            }

            // This runs whether or not a species was picked, so the button stays enabled as long
            // as the on-board list has rows.
            if (listaSpecieBordo.Items.Count > 0)
                buttonTrasborda.IsEnabled = true;
            else
                buttonTrasborda.IsEnabled = false;
        }

        /// <summary>
        /// After confirmation, the row keyed by progr, COD_SPECIE and PROGR_SN is removed from the
        /// presentation store first and from the species store second. Both lists are then reloaded
        /// so each reflects the stores after the deletion.
        /// </summary>
        private void buttonElimina_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataRowView dr;
                dr = (DataRowView)listaSpecieTrasbordo.SelectedItem;
                if (dr == null)
                {
                    MessageBoxEx.Show("Selezionare una specie", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    MessageBoxResult rs = MessageBoxEx.Show("Vuoi eliminare la specie selezionata?", "Conferma", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (rs == MessageBoxResult.Yes)
                    {
                        string cod_specie = dr["COD_SPECIE"].ToString();
                        string wt_pro = Utility.ConverteDaObjectToStringaDecimal(dr["WT_PRO"]);
                        string pr = dr["PR"].ToString();
                        string ff = dr["FF"].ToString();
                        string ps = dr["PS"].ToString();
                        string ty = dr["TY"].ToString();
                        string progrSN = dr["PROGR_SN"].ToString();
                        DL_MV2JTSPE_PRO mv2jtspe = new DL_MV2JTSPE_PRO();
                        mv2jtspe.cancellaPresentazioneTrasbordo(progr, cod_specie, progrSN);
                        DL_MV2JTSPE mv2tspe = new DL_MV2JTSPE();
                        mv2tspe.cancellaSpecieTrasbordo(progr, cod_specie, progrSN);
                        caricaListaTrasbordo();
                        caricaListaBordo();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in the stores or in reloading is shown as a message, and the button
                // state below is still refreshed.
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            // Elimina and Continua follow whether any transshipment rows remain, so deleting the
            // last row blocks confirmation.
            if (listaSpecieTrasbordo.Items.Count > 0)
            {
                buttonElimina.IsEnabled = true;
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            }
            else
            {
                buttonElimina.IsEnabled = false;
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            }
                
        }

        /// <summary>
        /// Confirmation needs at least one transshipment row. It clears the transshipment globals
        /// and sets pregressoViaggioAbilitato when pregressoArrivaDa is set. It then requests
        /// DICHIARAZIONITONNOROSSO when tonnoRosso is "1", and DICHIARAZIONI otherwise.
        /// </summary>
        private void Conferma()
        {
            if (listaSpecieTrasbordo.HasItems)
            {
                Utility.resetVariabiliGlobaliTrasbordo();
                if (App.GB.pregressoArrivaDa)
                    App.GB.pregressoViaggioAbilitato = true;
                if (App.GB.tonnoRosso.Equals("1"))
                {
                    ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);

                }
                else
                {
                    ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONI, "GDB", "vs=", App.GB.pagina);

                }

            }
            else
            {
                MessageBoxEx.Show("E' necessario selezionare almeno una specia da trasbordare.", "Dichiarazione di Trasbordo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        private void Indietro()
        {
            ViewState.getInstance().getViewState_STATIC(path.INFONAVERICTRASBORDO, "GDB", "vs=", App.GB.pagina);

        }

        private void listaSpecieBordo_Loaded(object sender, RoutedEventArgs e)
        {
            caricaListaBordo();
        }

        private void listaSpecieTrasbordo_Loaded(object sender, RoutedEventArgs e)
        {
            caricaListaTrasbordo();
        }

        /// <summary>
        /// Loads the DL_MV2JTSPE_PRO rows for progr and reshapes them with
        /// Utility.listaSpeciePresentazione before binding. Continua is enabled whenever a table
        /// comes back, even one without rows; Conferma checks HasItems separately.
        /// </summary>
        private void caricaListaTrasbordo()
        {
            try
            {
                if (!(progr == -1))
                {
                    DataSet dsTrasbordo = new DL_MV2JTSPE_PRO().select(progr.ToString());
                    dsSpe = Utility.listaSpeciePresentazione(dsTrasbordo, "MV2JTSPE");
                    if (dsSpe.Tables.Count != 0)
                    {
                        listaSpecieTrasbordo.DataContext = dsSpe;
                        ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
                    }
                    else
                    {
                        throw new Exception("Errore durante il recupero delle specie del trasbordo");
                    }
                }
                else
                {
                    throw new Exception("Progressivo non valido");
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);              
            }
        }

        /// <summary>
        /// Available species are requested for a moment built as data, a space and ora, then
        /// reshaped by listaSpecie. An empty DataSet leaves the previous binding in place.
        /// </summary>
        private void caricaListaBordo()
        {
            try
            {
                string data = App.GB.dataTrasbordo;
                string ora = App.GB.oraTrasbordo;
                string data2 = data + " " + ora;
                DataSet ds = listaSpecie(Utility.specieDisponibiliTutte(data2, App.GB.tonnoRosso));
                if (ds.Tables.Count != 0)
                {
                    listaSpecieBordo.DataContext = ds;
                } 
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

        }

        private void aggiungi_Click(object sender, RoutedEventArgs e)
        {
            //inserimento pesca di una specie che normalmente non verrebbe attivata perché inferiore a 50 kg

            ViewState.getInstance().getViewState_STATIC(path.SPECIEMIN50, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Builds one table of strings for the on-board list, with one row per source row and
        /// ETICHETTA as the display label. When the source has no tables, the returned DataSet is
        /// empty, and caricaListaBordo then binds nothing.
        /// </summary>
        private DataSet listaSpecie(DataSet ds)
        {
            DataSet dsSpecie = new DataSet();
            DataTable dt = new DataTable();
            dt.Columns.Add("SN");
            dt.Columns.Add("WT");
            dt.Columns.Add("NF");
            dt.Columns.Add("NAME");
            dt.Columns.Add("ETICHETTA");
            dt.Columns.Add("GE");
            dt.Columns.Add("ZONA_FAO");
            dt.Columns.Add("AREA_GSA");
            dt.Columns.Add("TOTALE");
            String etichetta = "";
            if (ds.Tables.Count != 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    string nome = dr["NAME"].ToString();
                    string quantita = Utility.ConverteDaObjectToStringaDecimal(dr["TOTALE"]);
                    string nfTotale = dr["TOTALENF"].ToString();
                    // Negative totals and counts become "0". WT and NF receive these clamped
                    // values, while the TOTALE column keeps the raw value.
                    if (!quantita.Equals("") && Utility.ConverteToDecimal(dr["TOTALE"].ToString()) < 0)
                        quantita = "0";
                    if (!nfTotale.Equals("") && Convert.ToInt32(dr["TOTALENF"].ToString()) < 0)
                        nfTotale = "0";
                    // Label example: NAME Alpha, TOTALENF 5 and TOTALE -3 give quantita "0", so
                    // the label is "Alpha Numero di esemplari: 5" followed by a dash and the gear
                    // description. Empty and zero parts are left out.
                    etichetta = etichetta + nome;

                    if (!nfTotale.Equals("") && !nfTotale.Equals("0"))
                        etichetta = etichetta + " Numero di esemplari: " + nfTotale;

                    if (!quantita.Equals("") && !quantita.Equals("0"))
                        etichetta = etichetta + " kg: " + quantita;

                    etichetta = etichetta + " - " + new DL_UTILITY().getDescrizioneAttrezzo((dr["GE"].ToString()));

                    dt.Rows.Add(new string[] { dr["SN"].ToString(), quantita, nfTotale, dr["NAME"].ToString(), etichetta, dr["GE"].ToString(),
                        dr["ZONA_FAO"].ToString(), dr["AREA_GSA"].ToString(), dr["TOTALE"].ToString()});
                    // The label is reset so the next row's label does not start with this row's
                    // text.
                    etichetta = "";
                }
                //add to dataset
                dsSpecie.Tables.Add(dt);
            }
            return dsSpecie;
        }
        /// <summary>
        /// Focus on a non-empty list enables the matching button; nothing here disables it when the
        /// list is empty.
        /// </summary>
        private void listaSpecieTrasbordo_GotFocus(object sender, RoutedEventArgs e)
        {
            if (listaSpecieTrasbordo.Items.Count > 0)
                buttonElimina.IsEnabled = true;
        }

        private void listaSpecieBordo_GotFocus(object sender, RoutedEventArgs e)
        {
            if (listaSpecieBordo.Items.Count > 0)
                buttonTrasborda.IsEnabled = true;
        }
    }
}
