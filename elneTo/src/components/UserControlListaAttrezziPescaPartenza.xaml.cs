/*
 * Lists the gear declared at departure so one can be chosen for the current fishing operation.
 * listBox1_Loaded binds fgea.selectAttrezziPescaPartenza, and the focus handlers enable cmdScegli
 * once rows exist. cmdScegli rejects gear already attached to App.GB.codicePescata. Otherwise it
 * copies the row into App.GB fields and opens the gear view. Indietro returns to the operation's
 * gear list, and Continua has no effect here.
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
    /// Logica di interazione per UserControlListaAttrezziPescaPartenza.xaml
    /// </summary>
    public partial class UserControlListaAttrezziPescaPartenza
    {
       
        /// <summary>
        /// Data-layer object used both for the picker query and for the duplicate check.
        /// </summary>
        private DL_MV2JFGEA fgea=new DL_MV2JFGEA();

        public UserControlListaAttrezziPescaPartenza()
        {

            this.InitializeComponent();
            
            ((elneTo.Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(this.MessageHandler);
            Webpart.SetupPagina(true, false, false, false, false, false, "", "Dichiarazione di Operazione di Pesca","", "");
        }
        /// <summary>
        /// The Continua branch is empty, so that message is accepted but does nothing.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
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
        private void Indietro()
        {
            ViewState.getInstance().getViewState_STATIC(path.LISTAATTREZZIPESCA, "GDB", "vs=", App.GB.pagina);
        }

        private void cmdScegli_Click(object sender, RoutedEventArgs e)
        {
            // Same direct cast as the other lists; a null selection shows the error and stops.
            DataRowView dr = (DataRowView)listBox1.SelectedItem;
            if (dr == null)
            {
                MessageBoxEx.Show("Selezionare un attrezzo!", "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center, "", "", "");
            }
            else
            {
                // The gear code in column 1 plus the current operation code decide whether the
                // gear is already attached; if it is, only the warning is shown.
                if (!fgea.attrezzoPresente(dr[1].ToString(), App.GB.codicePescata))
                {
                    // progrAttrezzo receives the fishing operation code, not a value from the row,
                    // while the other fields are read by column position 1 to 4.
                    App.GB.progrAttrezzo = App.GB.codicePescata;
                    App.GB.codiceAttrezzo = dr[1].ToString();
                    App.GB.nomeAttrezzo = dr[4].ToString();
                    App.GB.nOperazioni= dr[2].ToString();
                    App.GB.durataPesca= dr[3].ToString();

                    // Sets the departure search flag and leaves aggiornaAttrezzi unchanged, so the
                    // gear view opens with whatever update flag is already set.
                    App.GB.cercaAttrezzoPartenza = true;
                    App.GB.cercaAttrezzoSpeciePartenza = false;
                    ViewState.getInstance().getViewState_STATIC(path.ATTREZZOPESCA, "GDB", "vs=", App.GB.pagina);
                }
                else
                    MessageBoxEx.Show("Attenzione attrezzo già inserito nella lista", "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center, "", "", "");


            }
        }

        private void listBox1_Loaded(object sender, RoutedEventArgs e)
        {

            // Binds only when the first table has at least one row, so an empty result leaves the
            // DataContext unset.
            DataSet ds=fgea.selectAttrezziPescaPartenza();
            if (ds.Tables.Count != 0)
            {
                if(ds.Tables[0].Rows.Count!=0)
                listBox1.DataContext = ds;
            }
        }



        /// <summary>
        /// Both focus handlers enable cmdScegli only when items exist and never disable it.
        /// </summary>
        private void listBox1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (listBox1.Items.Count > 0)
                cmdScegli.IsEnabled = true;
        }

        private void listBox1_GotFocus(object sender, RoutedEventArgs e)
        {
            if (listBox1.Items.Count > 0)
                cmdScegli.IsEnabled = true;
        }


    }
}
