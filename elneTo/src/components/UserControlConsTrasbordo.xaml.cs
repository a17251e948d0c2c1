/*
 * Shows one transshipment declaration, picked by App.GB.ir and App.GB.codiceTrasbordo. On load it
 * takes the first matching row and shows its date and time. It shows either coordinates or a port,
 * plus the identity and flag state of the other vessel, and fills a species list. The position and
 * port labels start hidden in the constructor, and caricaLatLongPorto reveals one of the two sets.
 * MessageHandler returns to the consultation list on "Indietro" and detaches itself on "Unload".
 * Picking a species copies its fields into App.GB and opens the presentation view only when at
 * least one presentation code is filled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using elneTo.core;
using elneTo.Resources;
using elneTo.Views;
using System.Data;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using System.Globalization;
using elneTo.businessLayer;

namespace elneTo.components
{
    public partial class UserControlConsTrasbordo : UserControl
    {
        /// <summary>
        /// Set to true on load only when the row's FLAG_TONNOROSSO is exactly "1".
        /// </summary>
        private bool tonnoRosso = false;

        public UserControlConsTrasbordo()
        {
            InitializeComponent();

            // Both the coordinate labels and the port labels stay hidden until the loaded row
            // shows whether the transshipment happened in a port.
            labelLat.Visibility = Visibility.Hidden;
            labelLong.Visibility = Visibility.Hidden;
            lbLatitudine.Visibility = Visibility.Hidden;
            lbLongitudine.Visibility = Visibility.Hidden;
            labelPorto.Visibility = Visibility.Hidden;
            lbPorto.Visibility = Visibility.Hidden;

            App.GB.BackViewState = App.GB.ViewState;
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false, false, false, false, false, "", "Dichiarazione di Trasbordo", "", "");
        }

        public void MessageHandler(string message)
        {
            switch (message)
            {
                case "Continua":
                    break;
                case "Indietro":
                    Indietro();
                    break;
                case "Aux":
                    break;
                case "Unload":
                    if (App.GB.paginaPadre != null)
                        ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                    break;

            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DL_MV2JTRA dl = new DL_MV2JTRA();
            DataSet dSet;

            // Filters by both the user's ir and the transshipment code.
            dSet = dl.selectTrasbordo(App.GB.ir, App.GB.codiceTrasbordo);

            // The table count is checked first, so Tables[0] is never read on an empty result.
            if (dSet.Tables.Count != 0 && dSet.Tables[0].Rows.Count != 0)
            {
                // DA_TI is turned into text and parsed back with Italian rules, day before month;
                // the time is formatted as 24-hour "HH:mm", e.g. 14:30, while the date uses the
                // current culture's short format.
                DateTime dataOra = Convert.ToDateTime(dSet.Tables[0].Rows[0]["DA_TI"].ToString(), new CultureInfo("it-IT"));
                lbData.Content = dataOra.ToShortDateString();
                lbOra.Content = dataOra.ToString("HH:mm", new CultureInfo("it-IT"));
                tonnoRosso = dSet.Tables[0].Rows[0]["FLAG_TONNOROSSO"].ToString().Equals("1");

                // Both helpers read only row 0 of the same dataset.
                caricaLatLongPorto(dSet);

                caricaInformazioniNave(dSet);
            }
        }

        private void caricaLatLongPorto(DataSet ds)
        {
            string porto = ds.Tables[0].Rows[0]["PO"].ToString();
            // An empty PO shows the raw LT and LG values; any other code is turned into a port
            // name by Utility.GetPorto.
            if ("".Equals(porto))
            {
                labelLat.Visibility = Visibility.Visible;
                labelLong.Visibility = Visibility.Visible;
                lbLatitudine.Visibility = Visibility.Visible;
                lbLongitudine.Visibility = Visibility.Visible;
                lbLatitudine.Content = ds.Tables[0].Rows[0]["LT"].ToString();
                lbLongitudine.Content = ds.Tables[0].Rows[0]["LG"].ToString();
            }
            else
            {
                labelPorto.Visibility = Visibility.Visible;
                lbPorto.Visibility = Visibility.Visible;
                lbPorto.Content = Utility.GetPorto(porto);
            }

        }

        private void caricaInformazioniNave(DataSet ds)
        {
            string cod_nave = "";
            string irt = ds.Tables[0].Rows[0]["IRT"].ToString();

            // When ir equals IRT, ignoring case, the user's role shows as Ricevente and the panel
            // shows the other vessel from RF, TF and FC under the cedente heading. Otherwise the
            // role shows as Cedente and the panel shows IRT, TT and TC under the ricevente
            // heading.
            if (App.GB.ir.Equals(irt, StringComparison.OrdinalIgnoreCase))
            {
                lbTipoNave.Content = "Ricevente";

                lbUE.Content = ds.Tables[0].Rows[0]["RF"].ToString();

                string radio_nave = ds.Tables[0].Rows[0]["TF"].ToString();
                // An empty radio code hides the IDRadio element instead of showing a blank value.
                if (!Utility_di_validazione.isEmpty(radio_nave))
                    lbRadio.Content = radio_nave;
                else
                    IDRadio.Visibility = Visibility.Hidden;

                cod_nave = ds.Tables[0].Rows[0]["FC"].ToString();


                labelNave.Content = "Informazioni della nave cedente";
            }
            else
            {
                //CARICA CEDENTE
                lbTipoNave.Content = "Cedente";

                lbUE.Content = irt;

                string radio_nave = ds.Tables[0].Rows[0]["TT"].ToString();
                if (!Utility_di_validazione.isEmpty(radio_nave))
                    lbRadio.Content = radio_nave;
                else
                    IDRadio.Visibility = Visibility.Hidden;

                cod_nave = ds.Tables[0].Rows[0]["TC"].ToString();

                labelNave.Content = "Informazioni della nave ricevente";
            }
            DL_MV2J_PAES dl = new DL_MV2J_PAES();
            // The flag state name comes from FC or TC, whichever the branch above chose.
            lbStatoBandiera.Content = dl.selectNomeBySigla(cod_nave);
        }

        private void listBoxSpecie_Loaded(object sender, RoutedEventArgs e)
        {
            DL_MV2JTSPE_PRO dl = new DL_MV2JTSPE_PRO();
            // Species rows are keyed by the transshipment code alone and labelled with table name
            // MV2JTSPE.
            DataSet ds = Utility.listaSpeciePresentazione(dl.select(App.GB.codiceTrasbordo), "MV2JTSPE");
            if (ds.Tables.Count != 0)
                listBoxSpecie.DataContext = ds;
        }

        private void buttonPresentazione_Click(object sender, RoutedEventArgs e)
        {
            // A null SelectedItem casts to null without throwing, so the check below still runs.
            DataRowView row = (DataRowView)listBoxSpecie.SelectedItem;

            if (listBoxSpecie.SelectedItem == null)
            {
                MessageBoxEx.Show("Selezionare una specie!", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            else
            {
                App.GB.codiceSpec = row["COD_SPECIE"].ToString();
                // Unlike the other fields, the quantity is passed through
                // Utility.ConverteDaObjectToStringaDecimal before it is stored.
                App.GB.quantitaSpecie = Utility.ConverteDaObjectToStringaDecimal(row["WT_PRO"].ToString());
                App.GB.nomeSpec = row["NAME"].ToString();
                App.GB.codicePresentazione = row["PR"].ToString();
                App.GB.codiceFreschezza = row["FF"].ToString();
                App.GB.codiceConservazione = row["PS"].ToString();
                App.GB.codiceImballaggio = row["TY"].ToString();
                App.GB.flagImballaggioSpecie = ricavaFlagImballaggio(App.GB.nomeSpec);

                // All four codes PR, FF, PS and TY must be empty to show the warning; one filled
                // code is enough to navigate. App.GB has already been updated in both cases.
                if (Utility_di_validazione.isEmpty(row["PR"].ToString()) &&
                    Utility_di_validazione.isEmpty(row["FF"].ToString()) &&
                    Utility_di_validazione.isEmpty(row["PS"].ToString()) &&
                    Utility_di_validazione.isEmpty(row["TY"].ToString()))
                {
                    MessageBoxEx.Show("La presentazione di questa specie non è stata inserita durante la dichiarazione di trasbordo.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                }
                else
                {
                    ViewState.getInstance().getViewState_STATIC(path.CONSPRESENTAZIONESPECIE, "GDB", "vs=", App.GB.pagina);
                }
            }
            return;
        }

        /// <summary>
        /// Same lookup as for landings: the first row's FLAG_IMBALLAGGIO, or an empty string when
        /// no table or no row comes back.
        /// </summary>
        private string ricavaFlagImballaggio(string nomeSpecie)
        {
            DL_MV2JSPEC specie = new DL_MV2JSPEC();
            DataSet dSet;
            string flag = "";
            dSet = specie.selectFlagImballaggio(nomeSpecie);
            if (dSet.Tables.Count != 0)
            {
                if (dSet.Tables[0].Rows.Count > 0)
                    flag = dSet.Tables[0].Rows[0]["FLAG_IMBALLAGGIO"].ToString();
            }
            return flag;

        }


        private void Indietro()
        {
            // Only the transshipment code is cleared before returning to the consultation list.
            App.GB.codiceTrasbordo = "";
            ViewState.getInstance().getViewState_STATIC(path.LISTACONSULTAZIONE, "GDB", "vs=", App.GB.pagina);
            
        }

        private void listBoxSpecie_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Enables the button on any press while the list has items; nothing here disables it
            // again.
            if (listBoxSpecie.Items.Count > 0)
            {
                buttonPresentazione.IsEnabled = true;
            }
        }
    }
}
