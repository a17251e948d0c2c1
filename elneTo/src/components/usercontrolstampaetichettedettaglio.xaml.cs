/*
 * Prints a chosen number of labels for the current landing and sub-lot. The constructor loads an
 * initial label selection into dsEtichetta through selectMinId. numEtichetteTotale captures
 * App.GB.numeroEtichette as the upper bound. Conferma validates the count with controlloNum and
 * extends the selection by merging further selections, each keyed on the previous row's ID. It
 * then passes the DataSet to UtilityPdf, clears the global quantities and returns to the lot
 * detail view.
 */
using elneTo.Views;
using elneTo.businessLayer;
using elneTo.Resources;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using elneTo.core;
using System.Data;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.pdf;
using System.IO;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlStampaEtichetteDettaglio.xaml
    /// </summary>
    public partial class UserControlStampaEtichetteDettaglio : UserControl
    {
        DataSet dsStampa = new DataSet();
        DataSet dsEtichetta;
        /// <summary>
        /// Read once when the control is created. Conferma later clears App.GB.numeroEtichette, but
        /// this copy keeps the bound that controlloNum uses.
        /// </summary>
        String numEtichetteTotale = App.GB.numeroEtichette;

        public UserControlStampaEtichetteDettaglio()
        {
            InitializeComponent();

            MainView m = ((MainView)App.GB.pagina);
            m.AssegnaControllo().NewMessage += new Action<String>(MessageHandler);

            Webpart.SetupPagina(true, true, false, true, false, false, "", "Stampa Etichette", "", "");            
            App.GB.BackViewState = App.GB.ViewState;
            // Empty strings go in the last two selectMinId arguments here; Conferma puts a row ID
            // in the first of them to step further.
            dsEtichetta = new DL_MV2J_ETI().select(new DL_MV2J_ETI().selectMinId(App.GB.codiceSbarco, App.GB.progr_presentazione, App.GB.qtaEtichettaMultipla, "", ""));
        }

        //funzione necessaria per gestire i bottoni
        public void MessageHandler(String message)
        {
            if (message == "Continua")
            {
                Conferma();
            }

            else if (message == "Indietro")
            {
                Indietro();
            }

            else if (message == "Aux")
            {
                return;
            }

            else if (message == "Unload")
            {
                //Cancella l'handler precedente per evitare loop.
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
            }
        }

        private void Conferma()
        {
            if (controlloNum())
            {
                String txtMsg = num_eti.Text.Equals("1") ? "etichetta" : "etichette";

                try
                {
                    // This is a reference copy, so the merges below also grow dsEtichetta itself.
                    dsStampa = dsEtichetta;
                    //no multipli
                    if (Convert.ToInt32(num_eti.Text) > 1)
                    {
                        // Runs n-1 times for n labels and reads row i's ID on each pass, so each
                        // merge must have added the row read on the next pass. For example, n = 3
                        // uses row 0's ID and then row 1's ID. A missing row throws and ends in
                        // the catch below.
                        for (int i = 0; i < Convert.ToInt32(num_eti.Text) - 1; i++)
                        {
                            dsStampa.Tables[0].Merge(new DL_MV2J_ETI().select(new DL_MV2J_ETI().selectMinId(App.GB.codiceSbarco, App.GB.progr_presentazione, App.GB.qtaEtichettaMultipla, dsStampa.Tables[0].Rows[i]["ID"].ToString(), "")).Tables[0]);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On a lookup error the message is shown and no PDF is created.
                    MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                     TextAlignment.Center, "", "", "");
                    return;
                }

                //Pdf
                UtilityPdf u = new UtilityPdf(dsStampa);
                // Success is recognised only by this exact result string; any other text counts as
                // a print failure.
                String esito = u.creaEtichetta();

                if (esito.Equals("Pdf generato correttamente"))
                {
                    //elimino le eventuali immagini salvato
                    String[] pngs = Directory.GetFiles(App.GB.pathEtichette);
                    // After a successful PDF, only the files ending in .png are deleted from
                    // pathEtichette.
                    foreach (String s in pngs)
                    {
                        if (s.EndsWith(".png"))
                            File.Delete(s);
                    }

                }
                else if (!esito.Equals("Pdf generato correttamente"))
                {
                    MessageBoxEx.Show("Errore nella stampa. Verificare stampante.", "Stampa Etichette", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                     TextAlignment.Center, "", "", "");
                }

                // Runs after both outcomes: the quantities are cleared and the view returns to the
                // lot detail.
                App.GB.qtaEtichettaMultipla = "";
                App.GB.numeroEtichette = "";
                ViewState.getInstance().getViewState_STATIC(path.STAMPAETICHETTEDETTAGLIOPARTITA, "GDB", "vs=", App.GB.pagina);
            }
        }


        private void Indietro()
        {
            // Going back clears the multiple-label flag but leaves the quantity globals as they
            // are.
            App.GB.etichettaMultipla = false;
            ViewState.getInstance().getViewState_STATIC(path.STAMPAETICHETTEDETTAGLIOPARTITA, "GDB", "vs=", App.GB.pagina);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            textSpecie.Content = App.GB.sottoPartita;
            qta.Content = App.GB.qtaEtichettaMultipla;
            // Pre-fills the count with the maximum, which also enables Continua through
            // TextChanged.
            num_eti.Text = numEtichetteTotale;
        }

        private bool controlloNum()
        {
            bool controllo = true;

            if (Utility_di_validazione.isEmpty(num_eti.Text))
            {
                MessageBoxEx.Show("Il campo numero etichette è un campo obbligatorio.", "Stampa Etichette", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                   TextAlignment.Center, "", "", "");
                controllo = false;
            }
            else
            {
                // With a maximum of 5, "7" is rejected by the comparison below and "5" is
                // accepted, because equal counts pass.
                if (!Utility_di_validazione.ValoreInteroPositivoMaggioreDiZero(num_eti.Text))
                {
                    MessageBoxEx.Show("Il numero etichette deve essere un valore numerico intero positivo.", "Stampa Etichette", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                       TextAlignment.Center, "", "", "");
                    controllo = false;
                }

                else if (Convert.ToInt32(num_eti.Text) > Convert.ToInt32(numEtichetteTotale))
                {
                    MessageBoxEx.Show("Il numero etichette deve essere inferiore o uguale a " + numEtichetteTotale + ".", "Stampa Etichette", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                       TextAlignment.Center, "", "", "");
                    controllo = false;
                }
            }

            return controllo;

        }

        private void num_eti_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("[^0-9]+");
            // Setting Handled to true cancels typed text whenever it contains a non-digit, so only
            // digits reach num_eti from the keyboard.
            e.Handled = r.IsMatch(e.Text);
        }

        private void num_eti_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Continua depends only on whether the box is empty here; range checks are left to
            // controlloNum on confirm.
            if (num_eti.Text.Length == 0)
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
            else
                ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
        }
    }

}
