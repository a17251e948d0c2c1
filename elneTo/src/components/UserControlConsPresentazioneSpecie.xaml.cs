/*
 * Shows the detail of one species line of a landing or transhipment declaration in read-only form.
 * The constructor subscribes MessageHandler to the main page's message event and sets the page
 * title from whichever declaration code is set in App.GB. UserControl_Loaded then queries the
 * species row with the same App.GB codes and fills the labels. An "Indietro" message clears the
 * species selection in App.GB and navigates back to App.GB.BackViewState, while "Unload" detaches
 * the handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using elneTo.Views;
using elneTo.Resources;
using elneTo.core;
using elneTo.businessLayer;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using System.Data;

namespace elneTo.components
{
    //*****************************************************************************
    //*** Classe : UserControlConsPresentazioneSpecie                              ***
    //*** Frame  : UserControlConsPresentazioneSpecie.xaml                    ***
    //*****************************************************************************
    /// <summary>
    /// Interaction logic for UserControlConsPresentazioneSpecie.xaml
    /// </summary>
    public partial class UserControlConsPresentazioneSpecie : UserControl
    {
        public UserControlConsPresentazioneSpecie()
        {
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);

            // The two checks are independent: if codiceSbarco and codiceTrasbordo are both set,
            // SetupPagina runs twice and the transhipment title call comes second.
            if (!Utility_di_validazione.isEmpty(App.GB.codiceSbarco))
            {
                core.Webpart.SetupPagina(true, false, false, false,
                        false, false,
                        "", "Dichiarazione di Sbarco", "", "");
            }
            if (!Utility_di_validazione.isEmpty(App.GB.codiceTrasbordo))
            {
                core.Webpart.SetupPagina(true, false, false, false,
                        false, false,
                        "", "Dichiarazione di Trasbordo", "", "");
            }
        }

        /// <summary>
        /// Dispatches commands from the main page's message event; "Continua" and "Aux" do nothing
        /// here, and any other text is ignored.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
            }
            else
            if (message == "Indietro")
            {
                Indietro();
            }
            else
            if (message == "Aux")
            {
                return;
            }
            else
            if (message == "Unload")
            {
                // Removing a freshly created delegate works because delegates compare equal by
                // target and method. The removal goes through paginaPadre, not pagina, and is
                // skipped when paginaPadre is null.
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                return;                
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts as an empty DataSet so that, when neither declaration code is set,
            // Tables.Count is 0 and the labels are left untouched.
            DataSet dsSpecie = new DataSet();
            lbNomeSpecie.Content = App.GB.nomeSpec;

            if (!Utility_di_validazione.isEmpty(App.GB.codiceSbarco))
            {
                DL_MV2JLSPE_PRO dLMV2JLSPE_PRO = new DL_MV2JLSPE_PRO();
                dsSpecie = dLMV2JLSPE_PRO.selectSpecie(App.GB.codiceSbarco, App.GB.codiceSpec, App.GB.codicePresentazione, App.GB.codiceImballaggio, App.GB.codiceConservazione, App.GB.codiceFreschezza);
            }

            // If both codes are set, this second query overwrites the landing result.
            if (!Utility_di_validazione.isEmpty(App.GB.codiceTrasbordo))
            {
                DL_MV2JTSPE_PRO dLMV2JTSPE_PRO = new DL_MV2JTSPE_PRO();
                dsSpecie = dLMV2JTSPE_PRO.selectSpecie(App.GB.codiceTrasbordo, App.GB.codiceSpec, App.GB.codicePresentazione, App.GB.codiceImballaggio, App.GB.codiceConservazione, App.GB.codiceFreschezza);
            }

            // The query above runs in both branches, but its data is only shown when scarto is
            // false; otherwise the scarto panel is shown in its place.
            if (App.GB.scarto == false)
            {
                nonScarto.Visibility = Visibility.Visible;
                scarto.Visibility = Visibility.Collapsed;

                if (dsSpecie.Tables.Count != 0)
                {
                    // Only the first row is read; any further rows are ignored.
                    if (dsSpecie.Tables[0].Rows.Count != 0)
                    {
                        lbFreschezza.Content = dsSpecie.Tables[0].Rows[0]["FRESCHEZZA"].ToString();
                        lbConservazione.Content = dsSpecie.Tables[0].Rows[0]["CONSERVAZIONE"].ToString();
                        lbImballaggio.Content = dsSpecie.Tables[0].Rows[0]["IMBALLAGGIO"].ToString();
                        lbPresentazione.Content = dsSpecie.Tables[0].Rows[0]["PRESENTAZIONE"].ToString();
                        lbFattConversione.Content = dsSpecie.Tables[0].Rows[0]["CF"].ToString();
                        lbNumConfezioni.Content = dsSpecie.Tables[0].Rows[0]["NN"].ToString();
                        lbPeso.Content = dsSpecie.Tables[0].Rows[0]["AW"].ToString();

                        // Without a FAO zone the FAO area is set to Hidden, so it keeps its layout
                        // space, unlike the Collapsed panels above.
                        if (!App.GB.zonaFAO.Equals(""))
                        {
                            lbZonaFAO.Content = App.GB.zonaFAO;
                            // Joins the ez code with the name looked up for it, giving text of the
                            // form "ez - name".
                            lbSovranita.Content = App.GB.ez + " - " + new DL_MV2J_PAES().selectNomeBySigla(App.GB.ez);
                        }
                        else
                        {
                            FAO.Visibility = Visibility.Hidden;
                        }
                    }
                }
            }
            else
            {
                scarto.Visibility = Visibility.Visible;
                nonScarto.Visibility = Visibility.Collapsed;
            }
        }

        private void Indietro()
        {
            //pulisce i campi
            App.GB.codicePresentazione = "";
            App.GB.codiceFreschezza = "";
            App.GB.codiceConservazione = "";
            App.GB.codiceImballaggio = "";
            App.GB.codiceSpec = "";
            App.GB.quantitaSpecie = "";
            App.GB.nomeSpec = "";
            App.GB.zonaFAO = "";
            // codiceSbarco and codiceTrasbordo are not cleared here, so they are still set when
            // the BackViewState page is restored.
            ViewState viewstate = core.ViewState.getInstance();
            viewstate.getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
        }
    }
}
