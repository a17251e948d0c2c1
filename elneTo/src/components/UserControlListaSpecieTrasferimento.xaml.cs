/*
 * Shows two lists for the current transfer: species available on board, and species already
 * transferred, whose rows are read and deleted through DL_MV2JRSPE by App.GB.codiceTrasferimento.
 * Picking an on-board species copies its code, name, quantity and gear into App.GB and opens the
 * species transfer page, where that state is read. The main view's control sends the navigation
 * commands "Continua" and "Indietro" as strings to MessageHandler, which the constructor
 * subscribes and "Unload" detaches. Confirming requires at least one transferred species and then
 * routes by the correction flag and then the bluefin tuna flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.Resources;
using elneTo.Views;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;

namespace elneTo.components
{
    /// <summary>
    /// Lista delle specie da trasferire
    /// </summary>
    public partial class UserControlListaSpecieTrasferimento
    {
        /// <summary>
        /// Data access for transferred species rows; select fills the transferred list and delete
        /// removes one row, both keyed by the current transfer code.
        /// </summary>
        private DL_MV2JRSPE rspe = new DL_MV2JRSPE();
        /// <summary>
        /// costruttore
        /// </summary>        
        public UserControlListaSpecieTrasferimento()
        {
            // The handler is subscribed after the visual tree is built, so commands from the main
            // view can reach the lists and buttons.
            InitializeComponent();
            ((MainView) App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            // Both branches configure the page identically.
            if (App.GB.correzione)
                Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Trasferimento","","");
            else
                Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Trasferimento", "", "");

        }

        /// <summary>
        /// gestore comandi di navigazione
        /// </summary>
        /// <param name="message">comando</param>
        public void MessageHandler(string message)
        {
            // Strings not listed here fall through and do nothing, and "Aux" is an explicit no-op.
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
                    // Detaching happens only when a parent page is set; removal matches the
                    // earlier subscription because delegates with the same target and method
                    // compare equal.
                    if (App.GB.paginaPadre != null)
                        ((MainView) App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                    break;
            }
        }

        /// <summary>
        /// Requires at least one transferred species. In correction mode returns to operations,
        /// otherwise routes on the bluefin tuna flag.
        /// </summary>
        private void Conferma()
        {
                // HasItems reflects whatever DataSet caricaListaTrasferimento last bound, so an
                // empty transferred table blocks leaving.
                if (!listaSpecieTrasferita.HasItems)
                {
                    MessageBoxEx.Show("E' necessario trasferire almeno una specie.",
                        "Dichiarazione di Trasferimento",
                        MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
                }
                else if (App.GB.correzione)
                {
                    ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
                }
                else if (App.GB.tonnoRosso.Equals("1"))
                {
                    // Only the exact string "1" selects the bluefin tuna declarations; any other
                    // value goes to the general declarations page.
                    ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
                }
                else
                {
                    ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONI, "GDB", "vs=", App.GB.pagina);
                }
        }

        /// <summary>
        /// Unlike buttonIndietro, this goes back without checking whether any species was
        /// transferred.
        /// </summary>
        private void Indietro()
        {
            ViewState.getInstance().getViewState_STATIC(path.NAVETRASFERIMENTO, "GDB", "vs=", App.GB.pagina);
        }
        private void buttonTrasferimento_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItem is null when nothing is selected, and the cast passes null through,
            // which triggers the warning below.
            DataRowView r = (DataRowView) listaSpecieBordo.SelectedItem;
            if (r == null)
                MessageBoxEx.Show("Selezionare una specie.", "Dichiarazione di Trasferimento",
                    MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            else
            {
                // Columns are read by position: 0 is the code, 1 the displayed name, 2 the
                // quantity. GE is read by name.
                App.GB.codiceSpecieTrasferimento = r[0].ToString();
                App.GB.nomeSpecieTrasferimento = r[1].ToString();
                App.GB.quantitaTrasferimento = r[2].ToString();
                App.GB.codiceAttrezzo = r["GE"].ToString();
                // Selection state is placed in App.GB, where the transfer page reads it.
                ViewState.getInstance().getViewState_STATIC(path.SPECIETRASFERIMENTO, "GDB", "vs=", App.GB.pagina);
            }
        }

        /// <summary>
        /// Loads the species already transferred for App.GB.codiceTrasferimento into the lower
        /// list.
        /// </summary>
        private void caricaListaTrasferimento()
        {
            // The transferred list is keyed by the current codiceTrasferimento.
            DataSet ds = rspe.select(App.GB.codiceTrasferimento);
            // When the DataSet has no tables the previous DataContext is kept, so the list keeps
            // showing its last data.
            if (ds.Tables.Count != 0)
                listaSpecieTrasferita.DataContext = ds;
        }
        private void caricaListaBordo()
        {
            // The on-board species depend on the transfer date and on the bluefin tuna flag, so
            // both must be set in App.GB before this page loads.
            DataSet ds = Utility.specieDisponibili(App.GB.datetimeTrasferimento, App.GB.tonnoRosso);
            if (ds.Tables.Count != 0)
                listaSpecieBordo.DataContext = ds;
        }

        /// <summary>
        /// Each Loaded event reloads from the data source, so returning from the transfer page
        /// shows current quantities.
        /// </summary>
        private void listaSpecieBordo_Loaded(object sender, RoutedEventArgs e)
        {
            caricaListaBordo();
        }

        /// <summary>
        /// Refreshes the transferred list whenever it is loaded, picking up rows added on the
        /// species transfer page.
        /// </summary>
        private void listaSpecieTrasferita_Loaded(object sender, RoutedEventArgs e)
        {
            caricaListaTrasferimento();
        }

        private void buttonElimina_Click(object sender, RoutedEventArgs e)
        {
            DataRowView r = (DataRowView) listaSpecieTrasferita.SelectedItem;
            if (r == null)
                MessageBoxEx.Show("Selezionare una specie.", "Dichiarazione di Trasferimento",
                    MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            else
            {
                // A second dialog asks for confirmation; any answer other than Yes leaves the data
                // unchanged.
                MessageBoxResult res =
                    MessageBoxEx.Show(
                        "Vuoi eliminare la specie selezionata?",
                        "Conferma", MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.TextAlignment.Center, "", "", "");
                if (System.Windows.MessageBoxResult.Yes == res)
                {
                    // Deletes by transfer code and the species code in column 0. Both lists are
                    // then reloaded so the on-board list reflects the change.
                    rspe.delete(App.GB.codiceTrasferimento, r[0].ToString());
                    caricaListaTrasferimento();
                    caricaListaBordo();
                }
            }
        }

        /// <summary>
        /// Goes back to the vessel transfer page only when at least one species has been
        /// transferred; otherwise it shows the same warning as Conferma.
        /// </summary>
        private void buttonIndietro()
        {
            if (listaSpecieTrasferita.HasItems)
            {
                ViewState.getInstance().getViewState_STATIC(path.NAVETRASFERIMENTO, "GDB", "vs=", App.GB.pagina);
            }
            else
            {
                MessageBoxEx.Show("E' necessario trasferire almeno una specie.",
                    "Dichiarazione di Trasferimento",
                    MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// In correction mode this returns to operations instead of the declarations pages. In
        /// every mode at least one transferred species is required.
        /// </summary>
        private void buttonConferma_Click(object sender, RoutedEventArgs e)
        {
            // Same checks and routing as Conferma, so a change to one of them must be made in
            // both.
            if (listaSpecieTrasferita.HasItems)
            {
                if(App.GB.correzione)
                    ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
                else if (App.GB.tonnoRosso.Equals("1"))
                    ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
                else
                {
                    ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONI, "GDB", "vs=", App.GB.pagina);
                }
            }
            else
            {
                MessageBoxEx.Show("E' necessario trasferire almeno una specie.",
                    "Dichiarazione di Trasferimento",
                    MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
        }

        private void listaSpecieBordo_GotFocus(object sender, RoutedEventArgs e)
        {
            // Enabled on focus only when the list has items; no handler ever disables it.
            if (listaSpecieBordo.Items.Count > 0)
            {
                buttonTrasferimento.IsEnabled = true;
            }
        }

        /// <summary>
        /// As with the on-board list, the delete button is enabled on focus and stays enabled;
        /// buttonElimina_Click handles a missing selection with a warning.
        /// </summary>
        private void listaSpecieTrasferita_GotFocus(object sender, RoutedEventArgs e)
        {
            if (listaSpecieTrasferita.Items.Count > 0)
            {
                buttonElimina.IsEnabled = true;
            }
        }
    }
}
