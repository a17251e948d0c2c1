/*
 * Asks for the quantity of one species to move in a transfer declaration, prefilled with the
 * species name and quantity held in App.GB. The control subscribes to the main view's controller
 * messages when it is built: "Continua" validates and saves, "Indietro" returns to the species
 * list, and "Unload" detaches the handler. Saving either inserts a new row through DL_MV2JRSPE or
 * adds the entered amount to the amount already stored. On success it navigates back to the list
 * view.
 */
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using elneTo.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UsercontrolSpecieTrasferimento.xaml
    /// </summary>
    public partial class UserControlSpecieTrasferimento : UserControl
    {
        public UserControlSpecieTrasferimento()
        {
            InitializeComponent();

            ((elneTo.Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Trasferimento", "AGGIUNGI SPECIE", "");


            lNomeSpecie.Content = App.GB.nomeSpecieTrasferimento;
            tbPeso.Text = App.GB.quantitaTrasferimento;
        }

        public void MessageHandler(string message)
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
                // Detaches through App.GB.paginaPadre, and only when it is set.
                if (App.GB.paginaPadre != null) ((elneTo.Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        private void Indietro()
        {
            ViewState.getInstance().getViewState_STATIC(path.LISTASPECIETRASFERIMENTO, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Proceeds only after controlloDatiOk. The entered amount must be at least 1 and no more
        /// than App.GB.quantitaTrasferimento, which is the value prefilled in tbPeso by the
        /// constructor. For example, with 40 available, entering 50 shows the warning and saves
        /// nothing.
        /// </summary>
        private void Conferma()
        {
            if (controlloDatiOk())
            {
                decimal nuovaQuantita = Utility.ConverteToDecimal(tbPeso.Text);
                decimal quantitaPresenteADestra = Utility.ConverteToDecimal(App.GB.quantitaTrasferimento);
                DL_MV2JRSPE dl = new DL_MV2JRSPE();
                
                if (nuovaQuantita >= 1)
                {
                    if (nuovaQuantita <= quantitaPresenteADestra)
                    {
                        // The stored amount for this transfer and species decides between insert
                        // and update.
                        int i = dl.selectPeso(App.GB.codiceTrasferimento, App.GB.codiceSpecieTrasferimento);

                        string lat = "";
                        string lon = "";
                        // Coordinates are saved only when every degree, minute and second part is
                        // filled in. Otherwise empty strings are written. The orientation parts
                        // are appended without being checked.
                        if (!App.GB.latitudineGradiMinSec.Equals("") && !App.GB.longitudineGradiMinSec.Equals("")
                            && !App.GB.gradiLat.Equals("") && !App.GB.minutiLat.Equals("") && !App.GB.secondiLat.Equals("")
                            && !App.GB.gradiLong.Equals("") && !App.GB.minutiLong.Equals("") && !App.GB.secondiLong.Equals("")
                            )
                        {
                            // Parts are concatenated with no separators; degrees 41, minutes 53,
                            // seconds 24 and orientation N give "415324N".
                            lat = App.GB.gradiLat + App.GB.minutiLat + App.GB.secondiLat + App.GB.orientLat;
                            lon = App.GB.gradiLong + App.GB.minutiLong + App.GB.secondiLong + App.GB.orientLong;
                        }

                        if (i == 0)
                            dl.insert(App.GB.ir, App.GB.codiceTrasferimento, App.GB.codiceSpecieTrasferimento, tbPeso.Text, null, null, null, null, null, App.GB.codiceAttrezzo, null, null, null, lat, lon);
                        else
                        {
                            // Adds to the existing amount instead of replacing it: stored 30 plus
                            // entered 20 is saved as "50".
                            int j = Convert.ToInt32(tbPeso.Text) + i;
                            dl.update(App.GB.codiceTrasferimento, App.GB.codiceSpecieTrasferimento, j.ToString());
                        }
                        ViewState.getInstance().getViewState_STATIC(path.LISTASPECIETRASFERIMENTO, "GDB", "vs=", App.GB.pagina);
                    }
                    else 
                        MessageBoxEx.Show("Attenzione non è possibile trasferire una quantità di pesce superiore a quello presente a bordo.", "Dichiarazione di Trasferimento", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                }
                else 
                    MessageBoxEx.Show("La quantità inserita deve essere maggiore di 0.", "Dichiarazione di Trasferimento", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Requires a positive integer of at most 10 characters after trimming, with a dialog for
        /// each failure. The integer check runs first, so a long non-numeric entry gets the integer
        /// message.
        /// </summary>
        private bool controlloDatiOk()
        {
            if (!Utility_di_validazione.ValoreInteroPositivoMaggioreDiZero(tbPeso.Text.Trim()))
            {
                MessageBoxEx.Show("Inserire un numero intero positivo per il peso.", "Dichiarazione di Trasferimento", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }

            else if (!Utility_di_validazione.LunghezzaTestoMax(tbPeso.Text.Trim(), 10))
            {
                MessageBoxEx.Show("Inserire un valore numerico intero per il peso che non superi i 10 caratteri.", "Dichiarazione di Trasferimento", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return false;
            }

            else return true;
        }

        private void tbPeso_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only checks for non-empty text; whether the value is valid is decided in Conferma
            // when Continua is pressed.
            if (tbPeso.Text.Length > 0)
                ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            else
                ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
        }

        private void tbPeso_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex;

            // Blocks any typed text containing a non-digit, so tbPeso accepts only whole numbers.
            regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
