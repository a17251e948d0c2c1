/*
 * Lists the days of the chosen period on which declarations were sent, each with its count, and
 * passes the picked day on to the declaration list. When the list loads, it walks every day from
 * App.GB.dataConsultazione1 to dataConsultazione2 and queries DL_CONSULTAZIONE once per day. Only
 * days with at least one row are kept. A selection enables the consult button, which stores that
 * day in App.GB.dataConsultazione and navigates on.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.Resources;
using elneTo.Views;

namespace elneTo.components
{
    /// <summary>
    /// Giorni del periodo scelto (App.GB.dataConsultazione1..2) in cui sono state inviate
    /// dichiarazioni. Il giorno scelto va in App.GB.dataConsultazione, che LISTACONSULTAZIONE legge.
    /// </summary>
    public partial class UserControlListaConsultazioneGiorni : UserControl
    {
        private DL_CONSULTAZIONE consultazione = new DL_CONSULTAZIONE();
        /// <summary>
        /// Italian culture keeps the dd/MM/yyyy parsing and the weekday names in the labels
        /// consistent.
        /// </summary>
        private CultureInfo it = new CultureInfo("it-IT");

        public UserControlListaConsultazioneGiorni()
        {
            InitializeComponent();
            App.GB.BackViewState = App.GB.ViewState;
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            Webpart.SetupPagina(true, false, false, false, false, false, "", "Consultazione dichiarazioni", "", "");
            // The header text shows the two stored bound strings exactly as saved by the period
            // screen.
            textBlockPeriodo.Text = "Dichiarazioni inviate dal giorno " + App.GB.dataConsultazione1 + " al giorno " + App.GB.dataConsultazione2;
        }

        public void MessageHandler(string message)
        {
            if (message == "Continua") return;
            else if (message == "Indietro") Indietro();
            else if (message == "Aux") return;
            else if (message == "Unload")
            {
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        private void listBox1_Loaded(object sender, RoutedEventArgs e)
        {
            DataSet ds = new DataSet();
            DataTable giorni = new DataTable();
            giorni.Columns.Add("DATA");
            giorni.Columns.Add("ETICHETTA");
            ds.Tables.Add(giorni);

            try
            {
                // Both bounds must match dd/MM/yyyy exactly. An exception from parsing or from a
                // query is shown in a message box, and days already added stay in the list.
                DateTime inizio = DateTime.ParseExact(App.GB.dataConsultazione1, "dd/MM/yyyy", it);
                DateTime fine = DateTime.ParseExact(App.GB.dataConsultazione2, "dd/MM/yyyy", it);
                // The walk includes both ends, so a three-day range gives three queries. A start
                // later than the end runs no query and yields an empty list.
                for (DateTime giorno = inizio; giorno <= fine; giorno = giorno.AddDays(1))
                {
                    string data = giorno.ToString("dd/MM/yyyy", it);
                    DataSet dich = consultazione.selectListaDich(data);
                    // A result with no table counts as zero declarations.
                    int numero = dich.Tables.Count == 0 ? 0 : dich.Tables[0].Rows.Count;
                    // The label puts the Italian weekday name before the date and the count after
                    // it. DATA keeps the plain dd/MM/yyyy string that the next page needs.
                    if (numero > 0)
                        giorni.Rows.Add(data, giorno.ToString("dddd dd/MM/yyyy", it) + " - dichiarazioni: " + numero);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            // The DataSet is bound even when it is empty or after an error.
            listBox1.DataContext = ds;
        }

        private void listBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The consult button is enabled only while a day is selected.
            consulta.IsEnabled = listBox1.SelectedItem != null;
        }

        private void consulta_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = (DataRowView)listBox1.SelectedItem;
            if (row == null)
            {
                MessageBoxEx.Show("Selezionare un giorno.", "Consultazione", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            App.GB.dataConsultazione = row["DATA"].ToString();
            ViewState.getInstance().getViewState_STATIC(path.LISTACONSULTAZIONE, "GDB", "vs=", App.GB.pagina);
        }

        private void Indietro()
        {
            // Back leads to CONSULTAZIONE, not to the consultations menu.
            ViewState.getInstance().getViewState_STATIC(path.CONSULTAZIONE, "GDB", "vs=", App.GB.pagina);
        }
    }
}
