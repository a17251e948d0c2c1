/*
 * Shows the gear attached to the current fishing operation (App.GB.codicePescata) and routes to
 * adding, updating or the species list. listBox1_Loaded binds the result of
 * fgea.selectAttrezziPesca. MessageHandler receives string commands from the main view: Continua
 * goes to the species list and Indietro goes back to the fishing view. button2 opens the departure
 * gear picker only while the operation has no gear yet. cmdAggiorna copies the selected row into
 * App.GB fields and opens the gear view in update mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Data;


using elneTo.components;
using elneTo.businessLayer;
using elneTo.dataLayer;
using elneTo.Views;
using elneTo.core;
using elneTo.Resources;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlListaAttrezziPesca.xaml
    /// </summary>
    public partial class UserControlListaAttrezziPesca
    {
        /// <summary>
        /// Replaced on each query by both button2_Click and listBox1_Loaded.
        /// </summary>
        private DataSet ds;
        private DL_MV2JFGEA fgea=new DL_MV2JFGEA();

        public UserControlListaAttrezziPesca()
        {

            this.InitializeComponent();
            
            ((elneTo.Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(this.MessageHandler);
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Operazione di Pesca","", "");
        }
        /// <summary>
        /// Same string dispatch as the other gear lists; unknown messages fall through and are
        /// ignored.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
                this.Conferma();
            }
            else if (message == "Indietro")
            {
                this.Indietro();
            }
            else if (message == "Aux")
            {
                return;
            }
            else if (message == "Unload")
            {
                if (App.GB.paginaPadre != null)
                    ((elneTo.Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(this.MessageHandler);
            }
        }
        private void Conferma()
        {
            ViewState.getInstance().getViewState_STATIC(path.LISTASPECIEPESCA, "GDB", "vs=", App.GB.pagina);
        }
        private void Indietro()
        {
            ViewState.getInstance().getViewState_STATIC(path.PESCA, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Allows one gear item per operation: with 0 rows in the first table it navigates to the
        /// picker; with 1 or more it shows the warning; with no tables it does nothing.
        /// </summary>
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            
            ds = fgea.selectAttrezziPesca(App.GB.codicePescata);
            if (ds.Tables.Count != 0)
            {
                if (ds.Tables[0].Rows.Count < 1)
                    ViewState.getInstance().getViewState_STATIC(path.LISTAATTREZZIPESCAPARTENZA, "GDB", "vs=", App.GB.pagina);
                else
                     MessageBoxEx.Show("Attenzione è possibile utilizzare un solo attrezzo a pescata.", "Dichiarazione di Operazione di Pesca", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.TextAlignment.Center, "", "", "");


            }
        }

        private void listBox1_Loaded(object sender, RoutedEventArgs e)
        {
            ds = fgea.selectAttrezziPesca(App.GB.codicePescata);
            if (ds.Tables.Count != 0)
                listBox1.DataContext = ds;
        }

        private void cmdAggiorna_Click(object sender, RoutedEventArgs e)
        {
            // A null selection only shows the prompt and leaves all App.GB fields untouched.
            DataRowView dr = (DataRowView)listBox1.SelectedItem;
            if (dr == null)
            {
                MessageBoxEx.Show("Selezionare un attrezzo.", "Dichiarazione di Operazione di Pesca", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.TextAlignment.Center, "", "", "");

            }
            else
            {
                // Columns are read by position (0 to 4), so the values depend on the column order
                // returned by selectAttrezziPesca.
                App.GB.progrAttrezzo = dr[0].ToString();
                App.GB.codiceAttrezzo = dr[1].ToString();
                App.GB.nomeAttrezzo = dr[4].ToString();
                App.GB.nOperazioni = dr[2].ToString();
                App.GB.durataPesca= dr[3].ToString();
                // Update mode with both search flags cleared, unlike the departure-gear pages,
                // which set cercaAttrezzoPartenza.
                App.GB.aggiornaAttrezzi = true;
                App.GB.cercaAttrezzoPartenza = false;
                App.GB.cercaAttrezzoSpeciePartenza = false;

                ViewState.getInstance().getViewState_STATIC(path.ATTREZZOPESCA, "GDB", "vs=", App.GB.pagina);
            }
        }

        /// <summary>
        /// Both focus handlers only enable cmdAggiorna when there are rows and never disable it.
        /// </summary>
        private void listBox1_GotFocus(object sender, RoutedEventArgs e)
        {
            if (listBox1.Items.Count > 0)
                cmdAggiorna.IsEnabled = true;
        }

        private void listBox1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (listBox1.Items.Count > 0)
                cmdAggiorna.IsEnabled = true;
          
        }


    }
}
