/*
 * Lets the user pick a species and a date range, then exports the fishing operations that caught
 * that species, with their positions, to an Excel file. The constructor fills the species list
 * from the latest species records and adds a bluefin tuna entry when the second query returns
 * rows. Picking an entry stores its code and name in App.GB and reloads the view state saved at
 * construction, so the chosen name is shown again. The export button validates the dates and
 * allows at most ten days. It then queries with App.GB.tonnoRosso and App.GB.codiceSpecie and
 * writes the rows through CreateExcelDocument.
 */
#pragma warning disable CS0105
using System;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.excel;
#pragma warning restore CS0105

namespace elneTo.components
{
    /// <summary>
    /// Interaction logic for UserControlConsultazioneEsportaSpeciePosizione.xaml
    /// </summary>
    public partial class UserControlConsultazioneEsportaSpeciePosizione : UserControl
    {
        DL_MV2JFSPE fspe = new DL_MV2JFSPE();
        DataSet ds;
        DataSet ds3;
        DataSet dsFinale = new DataSet();

        public UserControlConsultazioneEsportaSpeciePosizione()
        {
            InitializeComponent();

            // Saves the view that was active when this control was built;
            // listBox1_SelectionChanged reloads that saved view state after a species is chosen.
            // The handler attached here through App.GB.pagina is removed on "Unload".
            App.GB.BackViewState = App.GB.ViewState;
            ((Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);

            elneTo.core.Webpart.SetupPagina(true, false, false, false, false, false, "", "Dichiarazione di Specie", "", "");
            // Both dates start at the current GPS local day, in Italian dd/MM/yyyy form.
            datePicker1.Text = App.GB.gpsLocalTime.ToString("dd/MM/yyyy", new CultureInfo("it-IT"));
            datePicker2.Text = App.GB.gpsLocalTime.ToString("dd/MM/yyyy", new CultureInfo("it-IT"));
            tbNomeSpecie.Text = App.GB.nomeSpecie;

            // An empty flag is set to "0" before it is passed to the two species queries.
            if (App.GB.tonnoRosso.Equals("")) App.GB.tonnoRosso = "0";

            ds = businessLayer.Utility.selectUltimeSpecie("MV2JFSPE", App.GB.tonnoRosso, false);
            ds3 = businessLayer.Utility.selectUltimeSpecie("MV2JFJCI_SPE", App.GB.tonnoRosso, false);

            string tonnoRosso;
            tonnoRosso = "BFT";
            string etichettaTonnoRosso;
            etichettaTonnoRosso = "Tonno Rosso - " + tonnoRosso;

            // The extra tuna row is added only when the MV2JFJCI_SPE query returns rows. Its first
            // three columns are filled by position with 0, "BFT" and the label "Tonno Rosso -
            // BFT".
            if (ds3.Tables.Count != 0 && ds3.Tables[0].Rows.Count != 0)
            {
                DataRow dtr = ds.Tables[0].NewRow();
                dtr[0] = 0;
                dtr[1] = tonnoRosso;
                dtr[2] = etichettaTonnoRosso;
                ds.Tables[0].Rows.Add(dtr);
            }

            // With no table or no rows, the list gets no DataContext and shows nothing.
            if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                listBox1.DataContext = ds;

            App.GB.consultazioneTonnoRosso = "0";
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

                // A new delegate instance can remove the handler because delegates compare equal
                // when target and method match. Nothing is removed when paginaPadre is null.
                case "Unload":
                    if (App.GB.paginaPadre != null)
                        ((Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                    break;
                default:
                    break;
            }
        }

        private void buttonStampa_Click(object sender, RoutedEventArgs e)
        {
            string messaggio = "";

            // validaDate returns an empty string when both dates pass; otherwise it returns the
            // message to show.
            messaggio = validaDate();

            if (messaggio == "")
            {
                DateTime data1, data2;
                data1 = datePicker1.SelectedDate.Value;
                data2 = datePicker2.SelectedDate.Value;

                int intervallo;
                // The day after the end date is passed. Only results from 1 to 10 are accepted;
                // any other result shows the ten-day message and stops.
                intervallo = Utility_di_validazione.calcolaGiorniIntervallo(data1, data2.AddDays(1));

                if (intervallo > 0 && intervallo <= 10)
                {
                    DataSet dsFinale = new DataSet();

                    // The query gets the start date and the day after the end date as dd/MM/yyyy
                    // strings, plus the tuna flag and the selected species code from App.GB.
                    dsFinale = businessLayer.Utility.speciePescateGeoLocalizzate(datePicker1.SelectedDate.Value.ToString("dd/MM/yyyy", new CultureInfo("it-IT")),
                        datePicker2.SelectedDate.Value.AddDays(1).ToString("dd/MM/yyyy", new CultureInfo("it-IT")), App.GB.tonnoRosso, App.GB.codiceSpecie);

                    if (dsFinale.Tables.Count != 0 && dsFinale.Tables[0].Rows.Count != 0)
                    {
                        System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
                        sfd.Filter = "xls files (97-2003) (*.xls)|*.xls" +
                            "|xlsx files (2007) (*.xlsx)|*.xlsx";

                        // FilterIndex is 1-based, so 2 preselects the .xlsx filter. The suggested
                        // name joins the two dates, with slashes turned into dashes, and then
                        // appends the species name with no separator.
                        sfd.FilterIndex = 2;
                        sfd.FileName = "PosizioneSpeciePescate_" +
                            datePicker1.SelectedDate.Value.ToString("dd/MM/yyyy", new CultureInfo("it-IT")).Replace('/', '-') +
                       "_" +
                       datePicker2.SelectedDate.Value.ToString("dd/MM/yyyy", new CultureInfo("it-IT")).Replace('/', '-') +
                            App.GB.nomeSpecie;

                        if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            // CreateExcelDocument reports success as a bool and the user sees one
                            // of two message boxes. Cancelling the dialog shows nothing.
                            if (CreateExcelFile.CreateExcelDocument(dsFinale, sfd.FileName))
                                MessageBoxEx.Show("Salvataggio riuscito con successo", "Esportazione", MessageBoxButton.OK, MessageBoxImage.Asterisk, TextAlignment.Center, "", "", "");
                            else
                                MessageBoxEx.Show("Salvataggio fallito", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                        }
                    }
                    else
                        MessageBoxEx.Show("Non è presente nessuna Operazione di Pesca con Specie pescate per il periodo selezionato!", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                }
                else
                {
                    MessageBoxEx.Show("Selezionare un periodo non superiore a 10 giorni", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    return;
                }
            }
            else
            {
                MessageBoxEx.Show(messaggio, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                return;
            }
        }

        public void Indietro()
        {
            // Clears the species chosen on this screen before returning to the consultations view.
            businessLayer.Utility.resettaVaribiliUltimaSpecie();

            elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.CONSULTAZIONI, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Checks run in order and the first failure is returned. Both dates must be selected, and
        /// each must be in a valid format. Neither may be ahead of system time, where any non-empty
        /// result from isMaggiore1hDataOdierna counts as a rejection. Finally the result of
        /// isIntervalloDate is returned as is.
        /// </summary>
        private string validaDate()
        {
            string messaggio = "";
            string data1 = "", data2 = "";

            if (datePicker1.SelectedDate.HasValue && datePicker2.SelectedDate.HasValue)
            {
                data1 = datePicker1.SelectedDate.Value.ToString("dd/MM/yyyy", new CultureInfo("it-IT"));
                data2 = datePicker2.SelectedDate.Value.ToString("dd/MM/yyyy", new CultureInfo("it-IT"));

                if (!Utility_di_validazione.DataValidaFormato(data1))
                {
                    return "Inserire una Data Inizio valida";
                }
                else if (!Utility_di_validazione.DataValidaFormato(data2))
                {
                    return "Inserire una Data Fine valida";
                }
                else if (!Utility_di_validazione.isMaggiore1hDataOdierna(data1).Equals(""))
                    return "Inserire una Data Inizio minore di quella di sistema: " + App.GB.gpsLocalTime.ToString("dd/MM/yyyy HH:mm");
                else if (!Utility_di_validazione.isMaggiore1hDataOdierna(data2).Equals(""))
                    return "Inserire una Data Fine minore di quella di sistema: " + App.GB.gpsLocalTime.ToString("dd/MM/yyyy HH:mm");

                messaggio = Utility_di_validazione.isIntervalloDate(data1, data2);
            }
            else
            {
                messaggio = "Assicurarsi di aver selezionato sia la Data di Inizio che la Data di Fine Periodo";
            }

            return messaggio;
        }

        /// <summary>
        /// Stores the row's SN as the species code and NAME as the species name, then reloads the
        /// view state saved in the constructor.
        /// </summary>
        private void listBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRowView rowSelected = listBox1.SelectedItem as DataRowView;

            if (rowSelected != null)
            {
                App.GB.codiceSpecie = rowSelected["SN"].ToString();
                App.GB.nomeSpecie = rowSelected["NAME"].ToString();

                tbNomeSpecie.Text = App.GB.nomeSpecie;

                elneTo.core.ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
            }
        }

        /// <summary>
        /// Focusing the name box clears the choice both on screen and in App.GB, so a later export
        /// passes an empty species code until a row is picked again.
        /// </summary>
        private void tbNomeSpecie_GotFocus(object sender, RoutedEventArgs e)
        {
            tbNomeSpecie.Text = "";
            App.GB.codiceSpecie = "";
            App.GB.nomeSpecie = "";
        }
    }
}
