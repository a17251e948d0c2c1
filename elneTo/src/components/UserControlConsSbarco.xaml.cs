/*
 * Shows one landing declaration, picked by App.GB.codiceSbarco. On load it reads the landing's
 * date, time and port and fills a list with that landing's species. The constructor saves the
 * current view state, sets the other-species table and code, and subscribes MessageHandler to the
 * main view's messages. MessageHandler goes back to the consultation list on "Indietro" and
 * detaches itself on "Unload". Picking a species copies its row fields into App.GB, and only then
 * switches to the species presentation view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using elneTo.core;
using elneTo.Resources;
using elneTo.Views;
using System.Windows.Automation;
using elneTo.dataLayer.businessLayer;
using System.Windows.Media.Animation;
using elneTo.dataLayer;
using System.Data;
using elneTo.businessLayer;

namespace elneTo.components
{
    public partial class UserControlConsSbarco : UserControl
    {

        public UserControlConsSbarco()
        {
            InitializeComponent();
            // Copies the view state into BackViewState before this control changes anything else.
            App.GB.BackViewState = App.GB.ViewState;
            
            // Points other-species lookups at table MV2JLSPE, keyed by this landing's code, so
            // buttonAltraSpecie_Click only has to switch view.
            App.GB.tabellaConsultazioneAltraSpecie = "MV2JLSPE";
            App.GB.codiceAltraSpecie = App.GB.codiceSbarco;
            
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false, false, false, false, false, "", "Dichiarazione di Sbarco", "", "");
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
                // Detaching uses a new delegate for the same method and instance, which removes
                // the earlier subscription because such delegates compare equal; the handler is
                // detached from paginaPadre and only when that is not null.
                case "Unload":
                    if (App.GB.paginaPadre != null)
                        ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                    break;

            }
        }


        private void listBox1_Loaded(object sender, RoutedEventArgs e)
        {
            // The landing code is held as text; Convert.ToInt32 throws FormatException for an
            // empty or non-numeric code.
            int codiceSbarco = Convert.ToInt32(App.GB.codiceSbarco);

            DL_MV2JLSPE_PRO dl = new DL_MV2JLSPE_PRO();
            DataSet ds = Utility.listaSpeciePresentazione(dl.select(codiceSbarco), "MV2JLSPE");
            // Binds only when the result has at least one table, otherwise the list keeps its
            // current DataContext.
            if (ds.Tables.Count != 0)
                listBox1.DataContext = ds;
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DL_MV2J_LAN dl = new DL_MV2J_LAN();
            DataSet dt = new DataSet();
            // Mi scarico le info relative allo sbarco in questione
            dt = dl.selectSbarcoPITA(App.GB.codiceSbarco);
            // Looks the landing up with selectSbarcoPITA first and, when that finds no rows,
            // repeats the lookup with selectSbarcoPTUT; both results are read through the table
            // named by App.GB.tabellaSbarco.
            if (dt.Tables[App.GB.tabellaSbarco].Rows.Count == 0)
            {
                dt = null;
                dt = dl.selectSbarcoPTUT(App.GB.codiceSbarco);
            }

            // Se ho ottenuto un risultato...
            if (dt.Tables[App.GB.tabellaSbarco].Rows.Count != 0)
            {
                // Only the first row is used; DA_TI must hold a DateTime, because DBNull makes the
                // cast throw.
                DateTime data = (DateTime)dt.Tables[App.GB.tabellaSbarco].Rows[0]["DA_TI"];
                lbOra.Content = data.ToString("HH:mm");
                lbData.Content = data.ToShortDateString();
                lbPorto.Content = dt.Tables[App.GB.tabellaSbarco].Rows[0]["NOME"].ToString();
            }
        }


        private void buttonPresentazione_Click(object sender, RoutedEventArgs e)
        {
            // Casting a null SelectedItem yields null without throwing, so the null check can come
            // after the cast.
            DataRowView row = (DataRowView)listBox1.SelectedItem;

            if (listBox1.SelectedItem == null)
            {
                MessageBoxEx.Show("Selezionare una specie!", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
            else
            {
                App.GB.ez = row["EZ"].ToString();
                App.GB.codiceSpec = row["COD_SPECIE"].ToString();
                App.GB.quantitaSpecie = row["WT_PRO"].ToString();
                App.GB.nomeSpec = row["NAME"].ToString();
                App.GB.codicePresentazione = row["PR"].ToString();
                App.GB.codiceFreschezza = row["FF"].ToString();
                App.GB.codiceConservazione = row["PS"].ToString();
                App.GB.codiceImballaggio = row["TY"].ToString();
                // Joins code and description with " - ", so code A and description B give "A - B".
                App.GB.zonaFAO = row["CODICE_FAO"].ToString() + " - " + row["DESC_FAO"].ToString();
                // Only the exact text "1" sets scarto; any other value, empty included, gives
                // false.
                App.GB.scarto = row["SCARTO"].ToString().Equals("1");
                // Looked up by species name, not by species code.
                App.GB.flagImballaggioSpecie = ricavaFlagImballaggio(App.GB.nomeSpec);

                ViewState.getInstance().getViewState_STATIC(path.CONSPRESENTAZIONESPECIE, "GDB", "vs=", App.GB.pagina);
            }
            return;
        }

        /// <summary>
        /// Returns FLAG_IMBALLAGGIO from the first row found for the species name, or an empty
        /// string when the query returns no table or no rows.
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
            // Clears the landing code and resets consultazioneTonnoRosso to "0" before returning
            // to the consultation list.
            App.GB.codiceSbarco = "";
            App.GB.consultazioneTonnoRosso = "0";
            ViewState.getInstance().getViewState_STATIC(path.LISTACONSULTAZIONE, "GDB", "vs=", App.GB.pagina);
        }

        private void buttonAltraSpecie_Click(object sender, RoutedEventArgs e)
        {
            ViewState.getInstance().getViewState_STATIC(path.CONSLISTAALTRASPECIE, "GDB", "vs=", App.GB.pagina);
        }

        private void listBox1_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Enables the button on any press while the list has items; nothing here disables it
            // again.
            if (listBox1.Items.Count > 0)
            {
                buttonPresentazione.IsEnabled = true;
            }
        }

    }
}
