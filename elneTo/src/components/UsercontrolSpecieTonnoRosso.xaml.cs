/*
 * Shows a species catch form with weight and count fields (wt, nf, nq, nb, sizS6, sizS8), plus an
 * extra pair (wt_tl, nf_tl) shown only for one gear setup read from App.GB. Keystroke filters
 * limit what each box accepts. Every key release re-runs the muted validation, so the main view's
 * Continua button is enabled only while all cross-field rules hold. The parent can call
 * controlloDatiOk with dialogs, and isEmpty to find out whether the user entered anything at all.
 */
using elneTo.businessLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Views;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlSpecieTonnoRosso.xaml
    /// </summary>
    public partial class UserControlSpecieTonnoRosso : UserControl
    {
        public UserControlSpecieTonnoRosso()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The same two App.GB conditions are tested again in controlloDatiOk, so the extra
            // fields are both visible and required only when attrezzoConTrapline is "S" and
            // codiceAttrezzo is "LLD".
            if (App.GB.attrezzoConTrapline == "S" && App.GB.codiceAttrezzo == "LLD")
            {
                labelQuantEsemplari_tl.Visibility = Visibility.Visible;
                labelNumEsemplari_tl.Visibility = Visibility.Visible;
                nf_tl.Visibility = Visibility.Visible;
                wt_tl.Visibility = Visibility.Visible;
                lb_wt_tl.Visibility = Visibility.Visible;
            }
            else {
                labelQuantEsemplari_tl.Visibility = Visibility.Collapsed;
                labelNumEsemplari_tl.Visibility = Visibility.Collapsed;
                nf_tl.Visibility = Visibility.Collapsed;
                wt_tl.Visibility = Visibility.Collapsed;
                lb_wt_tl.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Validates the form and toggles the main view's Continua button: it is disabled first and
        /// re-enabled only after every check passes, so any early return or exception leaves it
        /// off. With mute set, no dialog appears but lblErrore is still updated. Checks run in
        /// order: required fields, the extra fields against the totals, the totals against nq/nb,
        /// then the count when a weight is given.
        /// </summary>
        public bool controlloDatiOk(bool mute)
        {
            try
            {
                ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = false;

                if (Utility_di_validazione.isEmpty(wt.Text) || Utility_di_validazione.isEmpty(nf.Text) || Utility_di_validazione.isEmpty(nq.Text)
                    || Utility_di_validazione.isEmpty(nb.Text) || Utility_di_validazione.isEmpty(sizS6.Text) || Utility_di_validazione.isEmpty(sizS8.Text))
                {

                    if (!mute) MessageBoxEx.Show("Compilare tutti i campi.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    lblErrore.Content = "Il numero deve essere valorizzato.";
                    return false;
                }

                if (App.GB.attrezzoConTrapline == "S" && App.GB.codiceAttrezzo == "LLD")
                {
                    if (Utility_di_validazione.isEmpty(wt_tl.Text) || Utility_di_validazione.isEmpty(nf_tl.Text))
                    {
                        if (!mute) MessageBoxEx.Show("Compilare tutti i campi.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                        lblErrore.Content = "Il numero deve essere valorizzato.";
                        return false;
                    }

                    // Totals must cover the extra catch. For example, wt 100 with wt_tl 120 fails;
                    // wt 120 with wt_tl 100 and nf 5 with nf_tl 5 passes, because equal values are
                    // accepted.
                    if (Convert.ToDouble(wt.Text) < Convert.ToDouble(wt_tl.Text) || Convert.ToDouble(nf.Text) < Convert.ToInt32(nf_tl.Text))
                    {
                        if (!mute) MessageBoxEx.Show("La quantità e il numero totale di esemplari deve essere maggiore di quella cattuyrata con il Trap Line.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                        lblErrore.Content = "La quantità e il numero totale di esemplari deve essere maggiore di quella catturata con il Trap Line.";
                        return false;
                    }
                }

                // The same rule applies to nq and nb: weight 50 with nq 60 is rejected. Convert
                // uses the current culture, so the decimal separator depends on the machine
                // settings.
                if (Convert.ToDouble(wt.Text) < Convert.ToDouble(nq.Text) || Convert.ToDouble(nf.Text) < Convert.ToInt32(nb.Text))
                {
                    if (!mute) MessageBoxEx.Show("La quantità e il numero totale di esemplari deve essere maggiore di quella trasportata nelle reti.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    lblErrore.Content = "La quantità e il numero totale di esemplari deve essere maggiore di quella trasportata nelle reti.";
                    return false;
                }

                // A positive weight needs a positive count. A weight of 0 with a count of 0 passes
                // this check.
                if (Convert.ToDouble(wt.Text) > 0 && Convert.ToDouble(nf.Text) <= 0)
                {
                    if (!mute) MessageBoxEx.Show("Il numero di esemplari deve essere valorizzato.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    lblErrore.Content = "Il numero di esemplari deve essere valorizzato.";
                    return false;
                }

                ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
                lblErrore.Content = "";
                return true;

            }
            catch (Exception)
            {
                // Any conversion failure, such as text ",", counts as invalid; the message label
                // keeps its previous text.
                return false;
            }
        }

        /// <summary>
        /// Reports the form as untouched when all six main fields are blank or exactly "0". The
        /// extra wt_tl and nf_tl fields are not considered.
        /// </summary>
        public bool isEmpty() {
            if (isEmpty(wt.Text) && isEmpty(nf.Text) && isEmpty(nq.Text) && isEmpty(nb.Text) && isEmpty(sizS6.Text) && isEmpty(sizS8.Text))
            { return true; }
            else
                return false;
        }

        private bool isEmpty(string valore) {
            // Only the literal "0" counts as empty here, so "00" or "0,0" count as entered values.
            return Utility_di_validazione.isEmpty(valore) || valore.Equals("0");          
        }

        private void wt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = Utility.VerificaDecimali(sender, e, false);
        }

        private void nf_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed text containing a non-digit, so nf (and nb, sizS6, sizS8 below)
            // accept only whole numbers with no sign or separator.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void nq_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = Utility.VerificaDecimali(sender, e, false);
        }

        private void nb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void sizS6_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void sizS8_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void Oggetti_KeyUp(object sender, KeyEventArgs e)
        {
            // Muted, so typing never opens dialogs but still updates lblErrore and the Continua
            // button on each key release.
            controlloDatiOk(true);
        }
    
        private void Oggetti_LostFocus(object sender, RoutedEventArgs e)
        {
            Utility.VerificaDecimaliVirgola(sender);
        }
    }
}
