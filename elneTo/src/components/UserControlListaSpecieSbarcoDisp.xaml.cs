/*
 * Lists the species returned by lspe.select(). The selected species is sent on to the
 * species-landing view unless speciePresente reports it is already in the current landing. The
 * first three columns of the row (code, name, weight) are copied into App.GB before navigating.
 * The constructor subscribes MessageHandler: Indietro returns to the landing list, Continua does
 * nothing, and Unload detaches the handler.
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
    /// Lista delle specie da sbarcare 
    /// </summary>
    public partial class UserControlListaSpecieSbarcoDisp
    {
        /// <summary>
        /// data layer Specie
        /// </summary>
        private DL_MV2JLSPE lspe = new DL_MV2JLSPE();
        /// <summary>
        /// dataset delle Specie
        /// </summary>
        private DataSet ds = new DataSet();
        /// <summary>
        /// costruttore
        /// </summary>
        public UserControlListaSpecieSbarcoDisp()
        {
            InitializeComponent();
            ((MainView) App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false, false, false, false, false, "", "Dichiarazione di Sbarco","","");                
        }

        /// <summary>
        /// gestore comandi di navigazione
        /// </summary>
        /// <param name="message">comando</param>
        public void MessageHandler(string message)
        {
            switch (message)
            {
                case "Continua":
                    // Moving forward on this view happens only through button1.
                    break;
                case "Indietro":
                    Indietro();
                    break;
                case "Aux":
                    break;
                case "Unload":
                    if (App.GB.paginaPadre != null)
                        ((MainView) App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                    break;
            }
        }

        private void Indietro()
        {
            ViewState.getInstance().getViewState_STATIC(path.LISTASPECIESBARCO,"GDB","vs=",App.GB.pagina);
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            DataRowView r = (DataRowView) listBox1.SelectedItem;
            if (r == null)
                MessageBoxEx.Show("Selezionare una specie.", "Dichiarazione di Sbarco",
                    MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "","","");
            else
            {
                // Columns are read by position, so the order of the columns returned by select()
                // decides which value is treated as code, name and weight.
                if (!lspe.speciePresente(r[0].ToString(), App.GB.codiceSbarco))
                {
                    App.GB.codiceSpecie = r[0].ToString();
                    App.GB.nomeSpecie = r[1].ToString();
                    App.GB.pesoSpecie = r[2].ToString();
                    ViewState.getInstance().getViewState_STATIC(path.SPECIESBARCO,"GDB","vs=",App.GB.pagina);
                }
                else
                    MessageBoxEx.Show("Attenzione specie già inserita nella lista.", "Dichiarazione di Sbarco",
                        MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.TextAlignment.Center, "", "", "");
            }
        }
        private void listBox1_Loaded(object sender, RoutedEventArgs e)
        {
            ds = lspe.select();            
            // The list is bound only when the first table has rows, so an empty result leaves it
            // without a DataContext.
            if (ds.Tables[0].Rows.Count != 0)
                listBox1.DataContext = ds;
        }

        private void listBox1_GotFocus(object sender, RoutedEventArgs e)
        {
            // Enabled on focus when the list has items; nothing in this control disables it again.
            if (listBox1.Items.Count > 0)
            {
                button1.IsEnabled = true;
            }
                
        }        
    }
}
