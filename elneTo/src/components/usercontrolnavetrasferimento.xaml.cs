/*
 * Edits the other vessel of a transfer: when App.GB.tipoNaveTrasferimento is "Cedente" it edits
 * the receiving vessel through DL_MV2JRREC, otherwise the giving vessel through DL_MV2JRDON. On
 * load it reads any stored row into the fields, and sets naveInserita and statoBandiera, which
 * later decide insert versus update and which flag to preselect. Each text change runs
 * controlloDatiOk in silent mode to enable Continua. Conferma runs the full validation, saves,
 * then navigates onward. Indietro goes back only when the opposite section is recorded.
 */
using System;
using System.CodeDom.Compiler;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using elneTo.Views;

namespace elneTo.components
{
    /// <summary>
    ///     Logica di interazione per UserControlNaveTrasferimento.xaml
    /// </summary>
    public partial class UserControlNaveTrasferimento : UserControl
    {
        /// <summary>
        /// Set when caricaInformazioniNave finds a stored row, which makes
        /// inserimentoAggiornamentoDati update instead of insert.
        /// </summary>
        private bool naveInserita;
        /// <summary>
        /// Flag code read from the stored row; when it is empty, cbStatoBandiera_Loaded selects
        /// "ITA" instead.
        /// </summary>
        private string statoBandiera = "";

        public UserControlNaveTrasferimento()
        {
            InitializeComponent();
        }

        private void Indietro()
        {
            var d = new DL_MV2J_RLC();

            // "Cedente" requires the receiving section to be complete, any other value the giving
            // one. Both branches lead to TRASFERIMENTO; otherwise a message is shown and the page
            // stays.
            if ("Cedente".Equals(App.GB.tipoNaveTrasferimento))
            {
                if (d.isRiceventeCompilato(App.GB.codiceTrasferimento))
                {
                    ViewState.getInstance().getViewState_STATIC(path.TRASFERIMENTO, "GDB", "vs=", App.GB.pagina);
                }
                else
                {
                    MessageBoxEx.Show("E' obbligatorio compilare la sezione relativa alla nave ricevente.", "Dichiarazione di Trasferimento", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                        TextAlignment.Center, "", "", "");
                }
            }
            else
            {
                if (d.isCedenteCompilato(App.GB.codiceTrasferimento))
                {
                    ViewState.getInstance().getViewState_STATIC(path.TRASFERIMENTO, "GDB", "vs=", App.GB.pagina);
                }
                else
                {
                    MessageBoxEx.Show("E' obbligatorio compilare la sezione relativa alla nave cedente.", "Dichiarazione di Trasferimento", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                        TextAlignment.Center, "", "", "");
                }
            }
        }

        private void Conferma()
        {
            // An empty error string means valid. On failure the string is computed again only to
            // build the message.
            if (Utility_di_validazione.isEmpty(controlloDatiOk(false)))
            {
                inserimentoAggiornamentoDati();

                // "Cedente" moves on to the species list; any other value goes to the
                // receiving-vessel page.
                if ("Cedente".Equals(App.GB.tipoNaveTrasferimento))
                    ViewState.getInstance().getViewState_STATIC(path.LISTASPECIETRASFERIMENTO, "GDB", "vs=", App.GB.pagina);

                else ViewState.getInstance().getViewState_STATIC(path.NAVERICEVENTETRASFERIMENTO, "GDB", "vs=", App.GB.pagina);

            }
            else MessageBoxEx.Show(controlloDatiOk(false),
                "Dichiarazione di Trasferimento", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The title names the opposite vessel: for "Cedente" it is the receiving one.
            if ("Cedente".Equals(App.GB.tipoNaveTrasferimento))
                tbTitolo.Content = "Informazione nave ricevente del trasferimento";
            else tbTitolo.Content = "Informazione nave cedente del trasferimento";

            //Carico i campi se si era già inseriti...
            caricaInformazioniNave();
        }

        private void cbStatoBandiera_Loaded(object sender, RoutedEventArgs e)
        {
            var dlCodPAESI = new DL_MV2J_PAES();
            var dsCodPAESI = dlCodPAESI.select();

            // Reads table 0 without checking that the country query returned one.
            cbStatoBandiera.ItemsSource = dsCodPAESI.Tables[0].DefaultView;
            cbStatoBandiera.DisplayMemberPath = dsCodPAESI.Tables[0].Columns["NOME"].ToString();
            cbStatoBandiera.SelectedValuePath = dsCodPAESI.Tables[0].Columns["SIGLA"].ToString();

            if (Utility_di_validazione.isEmpty(statoBandiera)) cbStatoBandiera.SelectedValue = "ITA";
            else cbStatoBandiera.SelectedValue = statoBandiera;
        }

        /// <summary>
        /// Appends one message per failed rule and returns the concatenation; "" means valid. With
        /// mute true, as the text handlers pass it, the UE length check, the UE format check and
        /// the registration maximum are skipped. The required-field, radio-ID and character checks
        /// run in both modes.
        /// </summary>
        private String controlloDatiOk(Boolean mute)
        {
            var testoErrore = "";

            if (Utility_di_validazione.isEmpty(tbCognomeComandante.Text.Trim())) testoErrore += "Il cognome del comandante è un campo obbligatorio.\n";
            if (Utility_di_validazione.isEmpty(tbNomeComandante.Text.Trim())) testoErrore += "Il nome del comandante è un campo obbligatorio.\n";
            if (Utility_di_validazione.isEmpty(tbNomeNave.Text.Trim())) testoErrore += "Il nome della nave è un campo obbligatorio.\n";
            if (Utility_di_validazione.isEmpty(tbNumeroMatricola.Text.Trim())) testoErrore += "Il numero di immatricolazione è un campo obbligatorio.\n";
            if (Utility_di_validazione.isEmpty(tbUE.Text.Trim())) testoErrore += "ID UE è un campo obbligatorio.\n";

            // The radio ID is tested untrimmed: empty gives the required message, and under 4
            // characters gives the minimum message.
            if (!Utility_di_validazione.isEmpty(tbIdentificativoRadio.Text))
            {
                if (!Utility_di_validazione.LunghezzaTestoMin(tbIdentificativoRadio.Text, 4))
                {
                    testoErrore += "ID Radio deve avere minimo 4 caratteri";
                }
            }
            else
            {
                testoErrore += "L'ID Radio della barca è un campo obbligatorio";
            }

            if (!Utility_di_validazione.LunghezzaTestoOK(tbUE.Text, 12) && !mute) testoErrore += "L'identificativo UE deve essere di 12 caratteri.\n";
            // Expected format per the message: three letters then nine digits, e.g. ITA000000000.
            if (!Utility_di_validazione.isIRValido(tbUE.Text.Trim()) && !mute)
            {
                testoErrore += "Inserire un identificativo UE valido, nel seguente formato: primi 3 caratteri alfabetici e i restanti nove numerici (Es: ITA000000000).\n";
            }
            if (!Utility_di_validazione.LunghezzaTestoMax(tbNumeroMatricola.Text, 10) && !mute) testoErrore += "Il numero di immatricolazione non può superare i 10 caratteri.\n";

            // Any field failing Utility.caratteriValidi adds a single shared message.
            if (!(Utility.caratteriValidi(tbNumeroMatricola.Text.Trim()) && Utility.caratteriValidi(tbUE.Text.Trim()) && Utility.caratteriValidi(tbIdentificativoRadio.Text.Trim()) &&
                Utility.caratteriValidi(tbNumeroMatricola.Text.Trim()) && Utility.caratteriValidi(tbNomeNave.Text.Trim()) && Utility.caratteriValidi(tbNomeComandante.Text.Trim()) &&
                Utility.caratteriValidi(tbCognomeComandante.Text.Trim())))
            {
                testoErrore += "Non inserire caratteri non validi ';' '<' '>' ";
            }

            return testoErrore;
        }

        private void caricaInformazioniNave()
        {
            // This empty DataSet is replaced in both branches.
            var ds = new DataSet();

            if ("Cedente".Equals(App.GB.tipoNaveTrasferimento))
            {
                var dl = new DL_MV2JRREC();
                ds = dl.select(App.GB.codiceTrasferimento);
            }
            else
            {
                var x = new DL_MV2JRDON();
                ds = x.select(App.GB.codiceTrasferimento);
            }

            // Only the first row is used. It maps NA to ship name, RC to radio ID, IRP to UE ID,
            // XR to registration number, MA to master and FS to flag.
            if (ds.Tables.Count != 0)
            {
                if (ds.Tables[0].Rows.Count != 0)
                {
                    naveInserita = true;
                    tbNomeNave.Text = ds.Tables[0].Rows[0]["NA"].ToString();

                    tbIdentificativoRadio.Text = ds.Tables[0].Rows[0]["RC"].ToString();
                    tbUE.Text = ds.Tables[0].Rows[0]["IRP"].ToString();
                    tbNumeroMatricola.Text = ds.Tables[0].Rows[0]["XR"].ToString();

                    // The master is stored as "name surname". The first word is the name and the
                    // rest is the surname, which is empty when there is no space.
                    var name = ds.Tables[0].Rows[0]["MA"].ToString().Split(new[] { ' ' }, 2);
                    tbNomeComandante.Text = name[0].ToString();
                    tbCognomeComandante.Text = name.Length > 1 ? name[1].ToString() : "";
                    statoBandiera = ds.Tables[0].Rows[0]["FS"].ToString();
                }
            }
        }

        private void inserimentoAggiornamentoDati()
        {
            // Both tables take the same argument shapes. Ship name and UE ID are upper-cased
            // invariantly, and the master is saved as name + " " + surname, which
            // caricaInformazioniNave splits back at the first space, so "A B" + "C" reloads as
            // name "A" and surname "B C". The insert takes App.GB.ir and the transfer code, while
            // the update is keyed by the transfer code.
            if ("Cedente".Equals(App.GB.tipoNaveTrasferimento))
            {
                var dl = new DL_MV2JRREC();
                if (!naveInserita)
                    dl.insert(App.GB.ir, App.GB.codiceTrasferimento, tbIdentificativoRadio.Text, tbNumeroMatricola.Text, tbNomeNave.Text.ToUpperInvariant(),
                        cbStatoBandiera.SelectedValue.ToString(), tbNomeComandante.Text + " " + tbCognomeComandante.Text, tbUE.Text.ToUpperInvariant());
                else
                    dl.update(tbUE.Text.ToUpperInvariant(), tbIdentificativoRadio.Text, tbNumeroMatricola.Text, tbNomeNave.Text.ToUpperInvariant(), cbStatoBandiera.SelectedValue.ToString(),
                        tbNomeComandante.Text + " " + tbCognomeComandante.Text, App.GB.codiceTrasferimento);
            }
            else
            {
                var x = new DL_MV2JRDON();
                if (!naveInserita)
                    x.insert(App.GB.ir, App.GB.codiceTrasferimento, tbIdentificativoRadio.Text, tbNumeroMatricola.Text, tbNomeNave.Text.ToUpperInvariant(),
                        cbStatoBandiera.SelectedValue.ToString(), tbNomeComandante.Text + " " + tbCognomeComandante.Text, tbUE.Text.ToUpperInvariant());
                else
                    x.update(tbUE.Text.ToUpperInvariant(), tbIdentificativoRadio.Text, tbNumeroMatricola.Text, tbNomeNave.Text.ToUpperInvariant(), cbStatoBandiera.SelectedValue.ToString(),
                        tbNomeComandante.Text + " " + tbCognomeComandante.Text, App.GB.codiceTrasferimento);
            }
        }

        #region CAMPI

        private void tbNomeNave_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Silent validation means Continua can be enabled while Conferma still reports UE or
            // registration length or format errors.
            if (controlloDatiOk(true) == "") ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            else ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
        }

        /// <summary>
        /// Colours the border and, like the other fields, refreshes Continua.
        /// </summary>
        private void tbIdentificativoRadio_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tbi = (TextBox)sender;
            var s = tbi.Text;
            // Border turns red under 4 characters and navy otherwise, independently of the
            // validation that follows.
            if (s.Length < 4) tbi.BorderBrush = Brushes.Red;
            else tbi.BorderBrush = Brushes.Navy;
            if (controlloDatiOk(true) == "") ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            else ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
        }

        private void tbUE_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (controlloDatiOk(true) == "") ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            else ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
        }

        private void tbNumeroMatricola_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (controlloDatiOk(true) == "") ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            else ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
        }

        private void tbNomeComandante_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (controlloDatiOk(true) == "") ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            else ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
        }

        private void tbCognomeComandante_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (controlloDatiOk(true) == "") ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            else ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
        }
        #endregion
    }
}
