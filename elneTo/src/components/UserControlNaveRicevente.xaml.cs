/*
 * Drives the NaveRicevente step of a transshipment declaration. The user picks a species, a gear
 * and a whole-number quantity, and the choice is copied into App.GB before the
 * PRESENTAZIONEPESCETRASBORDONAVERICEVENTE view is requested. A list bound to the rows already
 * stored for the transshipment key progr shows what has been recorded, and rows can be deleted
 * from it. validaSpecie runs silently on each input change, so the presentation button is enabled
 * only while the form is complete. In tonnoRosso mode the species picker is hidden and the species
 * is fixed. Main-view commands arrive as strings through MessageHandler.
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
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlNaveRicevente.xaml
    /// </summary>
    public partial class UserControlNaveRicevente : UserControl
    {
        /// <summary>
        /// Transshipment key; -1 means unset, and caricaListaTrasbordo then shows an error instead
        /// of loading.
        /// </summary>
        private int progr = -1;
        public UserControlNaveRicevente()
        {
            // Uses the same key resolution as the NaveCedente control: an empty global key is
            // filled from DL_MV2JTRA for the current tonnoRosso mode and stored back, so both
            // steps work on one transshipment.
            if (App.GB.progressivoTrasbordo.Equals(""))
            {
                DL_MV2JTRA jtra = new DL_MV2JTRA();
                string progressivo = jtra.selectCodiTrasbordoNonInviato(App.GB.tonnoRosso);
                App.GB.progressivoTrasbordo = progressivo;
                progr = Convert.ToInt32(progressivo);
            }
            else
            {
                progr = Convert.ToInt32(App.GB.progressivoTrasbordo);
            }
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);

            Webpart.SetupPagina(Indietro: true,
                Armatore: true, Info: true, Continua: true, Aux: false, GPS: false, Bottom: "",
                Titolo: "Dichiarazione di Trasbordo", TestoContinua: "", TestoAux: ""
                );
            // Only the back target is recorded here; the origin and destination globals are left
            // unchanged.
            App.GB.BackViewState = App.GB.ViewState;
        }

        /// <summary>
        /// Messages are tested one by one: Continua confirms, Indietro requests the
        /// INFONAVECEDTRASBORDO view, Aux is ignored, and Unload detaches the handler from
        /// paginaPadre's controller when that page is set.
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
            // The presentation button starts disabled, and the final silent validation decides
            // whether to enable it. That validation runs even if loading the pickers failed.
            buttonPresPesce.IsEnabled = false;
            try
            {
                // In tonnoRosso mode the species picker is hidden and never bound; validaSpecie
                // skips its species check in that mode.
                if (App.GB.tonnoRosso.Equals("1"))
                {
                    cbSpecie.Visibility = Visibility.Hidden;
                    tonnoRosso.Visibility = Visibility.Visible;
                }
                else
                {
                    DL_MV2JSPEC specie = new DL_MV2JSPEC();
                    DataSet speciePesca = specie.select();
                    cbSpecie.ItemsSource = speciePesca.Tables[0].DefaultView;
                    cbSpecie.DisplayMemberPath = speciePesca.Tables[0].Columns["NAME"].ToString();
                    cbSpecie.SelectedValuePath = speciePesca.Tables[0].Columns["CODE"].ToString();
                }
                // Gear entries display DENOM and yield CODE2, which buttonPresPesce later reads
                // from the selected row.
                DataSet listaAttrezzi = new DL_UTILITY().selectListaAttrezzi();
                cbAttrezzo.ItemsSource = listaAttrezzi.Tables[0].DefaultView;
                cbAttrezzo.DisplayMemberPath = listaAttrezzi.Tables[0].Columns["DENOM"].ToString();
                cbAttrezzo.SelectedValuePath = listaAttrezzi.Tables[0].Columns["CODE2"].ToString();
                // Both pickers start with a red border, which the SelectionChanged handlers turn
                // navy once something is chosen.
                cbSpecie.BorderBrush = System.Windows.Media.Brushes.Red;
                cbAttrezzo.BorderBrush = System.Windows.Media.Brushes.Red;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            validaSpecie(true);
        }

        private void listaSpecieTrasbordate_Loaded(object sender, RoutedEventArgs e)
        {
            caricaListaTrasbordo();
        }

        /// <summary>
        /// The species row is read before validation, and validation here shows its messages. The
        /// species then comes from fixed values in tonnoRosso mode or from the selected species
        /// row, and the quantity is the raw text of qta.
        /// </summary>
        private void buttonPresPesce_Click(object sender, RoutedEventArgs e)
        {
            DataRowView dr = (DataRowView)cbSpecie.SelectedItem;
            try
            {
                if (validaSpecie(false))
                {
                    if (App.GB.tonnoRosso.Equals("1"))
                    {
                        App.GB.codiceSpecieTrasbordo = "BFT";
                        App.GB.nomeSpecieTrasbordo = "Tonno Rosso";
                        App.GB.quantitaTrasbordo = qta.Text;
                    }
                    else
                    {
                        // These values are read by position rather than through the CODE and NAME
                        // columns bound to the picker, so they depend on the column order of the
                        // DL_MV2JSPEC result.
                        App.GB.codiceSpecieTrasbordo = dr[0].ToString();
                        App.GB.nomeSpecieTrasbordo = dr[1].ToString();
                        App.GB.quantitaTrasbordo = qta.Text;
                    }
                    DataRowView dr1 = (DataRowView)cbAttrezzo.SelectedItem;
                    App.GB.codiceAttrezzo = dr1["CODE2"].ToString();
                    ViewState.getInstance().getViewState_STATIC(path.PRESENTAZIONEPESCETRASBORDONAVERICEVENTE, "GDB", "vs=", App.GB.pagina);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Dichiarazione di Trasbordo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            // Continua follows whether the stored list has rows, whether or not the presentation
            // view was requested.
            if(listaSpecieTrasbordate.HasItems)
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            else
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
        }

        /// <summary>
        /// Same rule as the NaveCedente step: at least one stored row is needed, the transshipment
        /// globals are cleared, and pregressoViaggioAbilitato is set when pregressoArrivaDa is. A
        /// tonnoRosso of "1" selects DICHIARAZIONITONNOROSSO over DICHIARAZIONI.
        /// </summary>
        private void Conferma()
        {
            if (listaSpecieTrasbordate.HasItems)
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
            ViewState.getInstance().getViewState_STATIC(path.INFONAVECEDTRASBORDO, "GDB", "vs=", App.GB.pagina);

        }

        /// <summary>
        /// Deletion removes the row keyed by progr, COD_SPECIE and PROGR_SN from the presentation
        /// store, then from the species store. Only the stored list is reloaded, because this step
        /// has no on-board list.
        /// </summary>
        private void buttonElimina_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataRowView dr;
                dr = (DataRowView)listaSpecieTrasbordate.SelectedItem;
                if (dr == null)
                {
                    MessageBoxEx.Show("Selezionare una specie.", "Dichiarazione di Trasbordo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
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
                    }
                }
                // The button is disabled after every attempt, including a declined one, until the
                // list regains focus. Continua follows whether any rows remain.
                buttonElimina.IsEnabled = false;
                if (listaSpecieTrasbordate.HasItems)
                    ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
                else
                    ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Dichiarazione di Trasbordo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Binds the DL_MV2JTSPE_PRO rows for progr directly, without the reshaping the NaveCedente
        /// step applies. Continua is enabled whenever a table comes back, even an empty one.
        /// </summary>
        private void caricaListaTrasbordo()
        {
            try
            {
                if (!(progr == -1))
                {
                    DL_MV2JTSPE_PRO mv2jtspe = new DL_MV2JTSPE_PRO();
                    DataSet ds = mv2jtspe.select(progr.ToString());
                    if (ds.Tables.Count != 0)
                    {
                        listaSpecieTrasbordate.DataContext = ds;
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
        /// Checks species (skipped in tonnoRosso mode), then gear, then quantity, stopping at the
        /// first failure; muto set to true suppresses the message. The presentation button is
        /// disabled first, so it ends enabled only when every check passes.
        /// </summary>
        private bool validaSpecie(bool muto)
        {
            buttonPresPesce.IsEnabled = false;
            DataRowView dr = (DataRowView)cbSpecie.SelectedItem;
            if (!App.GB.tonnoRosso.Equals("1") && dr == null)
            {
                if(!muto)
                    MessageBoxEx.Show("Selezionare una specie da trasbordare.", "Dichiarazione di Trasbordo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            DataRowView dr1 = (DataRowView)cbAttrezzo.SelectedItem;
            if(dr1 == null)
            {
                if (!muto)
                    MessageBoxEx.Show("Selezionare un attrezzo relativo alla specie da trasbordare.", "Dichiarazione di Trasbordo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            // The quantity text must pass Utility_di_validazione.ValoreNumericoPositivo, and the
            // input filter already limits typed characters to digits.
            if (!Utility_di_validazione.ValoreNumericoPositivo(qta.Text))
            {
                if (!muto)
                    MessageBoxEx.Show("Il campo 'Quantità' deve essere numerico positivo.", "Dichiarazione di Trasbordo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            buttonPresPesce.IsEnabled = true;
            return true;
        }

        /// <summary>
        /// Focus on a non-empty stored list enables deletion and Continua; nothing is disabled
        /// here.
        /// </summary>
        private void listaSpecieTrasbordate_GotFocus(object sender, RoutedEventArgs e)
        {
            if (listaSpecieTrasbordate.Items.Count > 0)
            {
                buttonElimina.IsEnabled = true;
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            }
        }

        /// <summary>
        /// Rejects any typed text that contains a non-digit. For example, typing 5 is accepted, but
        /// a comma, a dot or a minus sign is discarded, so only whole non-negative numbers can be
        /// typed.
        /// </summary>
        private void qta_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Each edit, like each closed drop-down below, re-runs the silent validation so the
        /// presentation button tracks the form state.
        /// </summary>
        private void qta_TextChanged(object sender, TextChangedEventArgs e)
        {
            validaSpecie(true);
        }

        private void cbSpecie_DropDownClosed(object sender, EventArgs e)
        {
            validaSpecie(true);
        }

        private void cbAttrezzo_DropDownClosed(object sender, EventArgs e)
        {
            validaSpecie(true);
        }

        /// <summary>
        /// Red marks an empty picker (SelectedIndex -1) and navy a chosen one; the gear picker
        /// below follows the same rule.
        /// </summary>
        private void cbSpecie_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            int i = cb.SelectedIndex;

            if (i < 0)
                cb.BorderBrush = System.Windows.Media.Brushes.Red;
            else
                cb.BorderBrush = System.Windows.Media.Brushes.Navy;
        }

        private void cbAttrezzo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            int i = cb.SelectedIndex;

            if (i < 0)
                cb.BorderBrush = System.Windows.Media.Brushes.Red;
            else
                cb.BorderBrush = System.Windows.Media.Brushes.Navy;

        }
    }
}
