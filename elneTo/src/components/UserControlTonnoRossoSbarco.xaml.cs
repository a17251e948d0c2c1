/*
 * Shows the bluefin tuna species form for a landing. On load it fills the embedded species control
 * from the stored row for App.GB.codiceSbarco. On the main view's "Continua" message it validates
 * the entries, then updates or inserts the BFT species row, clears the landing globals and moves
 * to the tuna declarations view. The constructor subscribes MessageHandler to the main view's
 * controller, and "Unload" detaches it.
 */
using System;
using System.Data;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.Resources;
using elneTo.Views;
using log4net;
using System.Windows;
using System.Windows.Controls;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlTonnoRossoSbarco.xaml
    /// </summary>
    public partial class UserControlTonnoRossoSbarco : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// Copies of the six species text boxes, taken by Conferma just before saving; they stay
        /// empty until then.
        /// </summary>
        string quantitativoTotale = "";
        string numeroTotali = "";
        string quantitativoNelleReti = "";
        string numeroNelleReti = "";
        string numeroS6 = "";
        string  numeroS8 = "";

        /// <summary>
        /// Data access object used by UserControl_Loaded to read the saved species row for the
        /// landing.
        /// </summary>
        DL_MV2JLSPE specie = new DL_MV2JLSPE();

        public UserControlTonnoRossoSbarco()

        {
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            // Imposta Pagina
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Tonno Rosso | Sbarco", "", "");

        }

        /// <summary>
        /// Dispatches the main view's messages: "Aux" is accepted and ignored, and an unknown
        /// message has no effect.
        /// </summary>
        public void MessageHandler(String message)
        {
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
                    // Detaches from App.GB.paginaPadre's controller, when that is set, so this
                    // control stops receiving messages after it is unloaded.
                    if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
                    break;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The form is prefilled only when the query returns a table with at least one row, and
            // only the first row is used. WT and NQ go through the decimal formatter, while NF,
            // NB, S6 and S8 show the raw column text, so a DBNull shows as empty.
            System.Data.DataSet dset = specie.selectSpecieSbarco(App.GB.codiceSbarco);

            if (dset.Tables.Count != 0)
            {
                if (dset.Tables[0].Rows.Count != 0)
                {
                    userControlSpecieTonnoRosso.wt.Text = Utility.ConverteDaObjectToStringaDecimal(dset.Tables[0].Rows[0]["WT"]);
                    userControlSpecieTonnoRosso.nf.Text = dset.Tables[0].Rows[0]["NF"].ToString();
                    userControlSpecieTonnoRosso.nq.Text = Utility.ConverteDaObjectToStringaDecimal(dset.Tables[0].Rows[0]["NQ"]);
                    userControlSpecieTonnoRosso.nb.Text = dset.Tables[0].Rows[0]["NB"].ToString();
                    userControlSpecieTonnoRosso.sizS6.Text = dset.Tables[0].Rows[0]["S6"].ToString();
                    userControlSpecieTonnoRosso.sizS8.Text = dset.Tables[0].Rows[0]["S8"].ToString();
                }
            }

        }

        private void Conferma()
        {
            // The species control is hidden while saving and made visible again on each failure
            // path below.
            userControlSpecieTonnoRosso.Visibility = Visibility.Hidden;
            userControlSpecieTonnoRosso.Visibility = Visibility.Collapsed;

            quantitativoTotale = userControlSpecieTonnoRosso.wt.Text;
            numeroTotali = userControlSpecieTonnoRosso.nf.Text;
            quantitativoNelleReti = userControlSpecieTonnoRosso.nq.Text;
            numeroNelleReti = userControlSpecieTonnoRosso.nb.Text;
            numeroS6 = userControlSpecieTonnoRosso.sizS6.Text;
            numeroS8 = userControlSpecieTonnoRosso.sizS8.Text;

            // The species control's controlloDatiOk(false) decides whether anything is saved; when
            // it fails, the form is simply shown again.
            if (userControlSpecieTonnoRosso.controlloDatiOk(false))
            {
                try
                {
                    // App.GB.sbarcoInserito chooses between updating the existing species row and
                    // inserting a new one for the same landing code.
                    if (App.GB.sbarcoInserito)
                    {
                        Utility.updateSpecie(App.GB.codiceSbarco, "BFT", quantitativoTotale, numeroTotali, quantitativoNelleReti, numeroNelleReti, numeroS6, numeroS8, "", "[MV2JLSPE]");
                    }
                    else
                    {
                        Utility.insertSpecie((App.GB.ir), App.GB.codiceSbarco, "BFT", quantitativoTotale, numeroTotali, null, null, quantitativoNelleReti, numeroNelleReti, null, "EST", numeroS6, numeroS8, "[MV2JLSPE]");
                    }

                    // The landing globals are reset before navigating, so the next view starts
                    // without this landing's state; both steps run only after the write succeeded.
                    Utility.resetVariabiliGlobaliSbarco();
                    elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);

                }
                catch (Exception ex)
                {
                    // Any exception from the write or the navigation restores the form with the
                    // entered values and shows the exception message.
                    userControlSpecieTonnoRosso.Visibility = Visibility.Visible;
                    MessageBoxEx.Show("Errore nel Tonno Rosso in sbarco \n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                }
            }
            else
            {
                userControlSpecieTonnoRosso.Visibility = Visibility.Visible;
            }
        }


        private void Indietro()
        {
            // Returns to the view held in App.GB.BackViewState without saving anything.
            elneTo.core.ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
        }
    }

}
