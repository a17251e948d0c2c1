/*
 * Shows a read-only view of one saved notification, chosen by App.GB.codiceNotificaPreventiva, and
 * lets the user leave it. The constructor subscribes MessageHandler to the main view's NewMessage
 * event, sets the page header and writes shared App.GB values for the other-species screen, while
 * "Unload" detaches the handler again. On load, UserControl_Loaded fills date, time, port and
 * reason labels from the first notification row, and when FLAG_TONNOROSSO is "1" it swaps panels
 * and fills the detail labels from the first species row. listBox1_Loaded runs the same species
 * query separately and binds every row to the list.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using log4net;
using elneTo.core;
using elneTo.businessLayer;
using elneTo.dataLayer;
using elneTo.Resources;
using System.Windows.Controls.Primitives;
using System.Globalization;

namespace elneTo.components
{
    /// <summary>
    /// Interaction logic for UserControlConsNotifica.xaml
    /// </summary>
    public partial class UserControlConsNotifica : UserControl
    {
        /// <summary>
        /// Set only by UserControl_Loaded; stays false unless FLAG_TONNOROSSO is exactly the string
        /// "1".
        /// </summary>
        bool tonnoRosso = false;
        public UserControlConsNotifica()
        {
            InitializeComponent();

            (App.GB.pagina as Views.MainView).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            
            Webpart.SetupPagina(true, false, false, false, false, false,
                "", "Dichiarazione di Notifica Preventiva di Rientro", "", "");

            // Copies the current shared view state into BackViewState while this control is being
            // built.
            App.GB.BackViewState = App.GB.ViewState;			

            // Both shared values are written in the constructor, so they are already set when
            // buttonAltraSpecie_Click can run; the code stored is the notification's own code.
            App.GB.tabellaConsultazioneAltraSpecie = "MV2JPSPE";
            App.GB.codiceAltraSpecie = App.GB.codiceNotificaPreventiva;
        }


         #region "Gestione MessageHandler"
        /// <summary>
        /// Only "Indietro" and "Unload" cause any action; "Continua", "Aux" and any other text
        /// return without effect.
        /// </summary>
        public void MessageHandler(String message)
        {
            if (message == "Continua")
            {
                return;
            }
            if (message == "Indietro")
            {
                Indietro();
                return;
            }
            if (message == "Aux")
            {
                return;
            }
            if (message == "Unload")
            {
                // A fresh delegate can remove the subscription because delegates compare equal by
                // target and method. The subscription was made on App.GB.pagina, so it only comes
                // off when paginaPadre refers to that same view. A null paginaPadre leaves the
                // handler attached.
                if (App.GB.paginaPadre != null)
                    (App.GB.paginaPadre as Views.MainView).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                return;
            }

        }
        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            // An empty code skips every query, so the labels keep whatever the XAML gives them.
            if (!App.GB.codiceNotificaPreventiva.Equals(""))
            { 
                DL_MV2J_PNO MV2J_PNO = new DL_MV2J_PNO();
                DataSet dsMV2J_PNO = MV2J_PNO.selectConditionProgr(App.GB.codiceNotificaPreventiva);

                if (dsMV2J_PNO.Tables.Count != 0)
                { 
                    if (dsMV2J_PNO.Tables[0].Rows.Count != 0)
                    {
                        //Data
                        DateTime da_ti = Convert.ToDateTime(dsMV2J_PNO.Tables[0].Rows[0]["DA_TI"].ToString(), new CultureInfo("it-IT"));
                        // DA_TI is parsed with the it-IT culture, so its text is read day first.
                        // The date label then uses the current culture's short format, while the
                        // time below is always 24-hour: a quarter past two in the afternoon shows
                        // as 14:15.
                        lbData.Content = da_ti.Date.ToShortDateString();
                        //Ora
                        lbOra.Content = da_ti.ToString("HH:mm", new CultureInfo("it-IT"));

                        //Porto
                        string codicePorto = dsMV2J_PNO.Tables[0].Rows[0]["PO"].ToString();
                        string descrizionePorto = Utility.GetPorto(codicePorto);
                        lbPorto.Content = descrizionePorto;

                        //Motivo Rientro
                        string codiceMotivoScalo = dsMV2J_PNO.Tables[0].Rows[0]["PC"].ToString();
                        lbScalo.Content = Utility.GetMotivoRientroScalo(codiceMotivoScalo);

                        // The raw flag text is stored in shared App.GB state, apart from the bool
                        // computed from it below.
                        App.GB.consultazioneTonnoRosso = dsMV2J_PNO.Tables[0].Rows[0]["FLAG_TONNOROSSO"].ToString();

                        tonnoRosso = dsMV2J_PNO.Tables[0].Rows[0]["FLAG_TONNOROSSO"].ToString().Equals("1");
                        if (tonnoRosso)
                        {
                            // The second assignment wins, so this panel ends up collapsed and
                            // takes no layout space.
                            stackNoTonnoRosso.Visibility = Visibility.Hidden;
                            stackNoTonnoRosso.Visibility = Visibility.Collapsed;
                            stackTonnoRosso.Visibility = Visibility.Visible;

                            // Only the first species row feeds these labels. listBox1 shows all
                            // rows from its own separate call to the same query.
                            DL_MV2JPSPE MV2JPSPE = new DL_MV2JPSPE();
                            DataSet dsMV2JPSPE = MV2JPSPE.selectSpecieNotifica(App.GB.codiceNotificaPreventiva);

                            if (dsMV2JPSPE.Tables.Count != 0)
                            {
                                if (dsMV2JPSPE.Tables[0].Rows.Count != 0)
                                {
                                    // WT and NQ are passed as strings through
                                    // ConverteDaObjectToStringaDecimal. The other columns are
                                    // shown as stored.
                                    wt.Content = Utility.ConverteDaObjectToStringaDecimal(dsMV2JPSPE.Tables[0].Rows[0]["WT"].ToString());
                                    nf.Content = dsMV2JPSPE.Tables[0].Rows[0]["NF"].ToString();
                                    nq.Content = Utility.ConverteDaObjectToStringaDecimal(dsMV2JPSPE.Tables[0].Rows[0]["NQ"].ToString());
                                    nb.Content = dsMV2JPSPE.Tables[0].Rows[0]["NB"].ToString();
                                    sizS6.Content = dsMV2JPSPE.Tables[0].Rows[0]["S6"].ToString();
                                    sizS8.Content = dsMV2JPSPE.Tables[0].Rows[0]["S8"].ToString();
                                    
                                }
                            }
                        }
                    }
                }
            }
        }

        //Metodo che riempie la listbox delle specie catturate
        private void listBox1_Loaded(object sender, RoutedEventArgs e)
        {
                        //Data tabella
                    DataSet dsMV2JPSPE = new DataSet();

                    DL_MV2JPSPE MV2JPSPE = new DL_MV2JPSPE(); 

                    // Unlike UserControl_Loaded, this query runs even when the code is empty.
                    dsMV2JPSPE = MV2JPSPE.selectSpecieNotifica(App.GB.codiceNotificaPreventiva);

                    if (dsMV2JPSPE.Tables.Count != 0)
                    {
                        for (int i = 0; i < dsMV2JPSPE.Tables[0].Rows.Count; i++)
                        {
                            // Each row's WT cell is overwritten with its converted value before
                            // binding, so the list shows the converted text. NQ is left as
                            // returned.
                            dsMV2JPSPE.Tables[0].Rows[i]["WT"] = Utility.ConverteDaObjectToStringaDecimal(dsMV2JPSPE.Tables[0].Rows[i]["WT"]);
                        }
                        
                        // The whole DataSet becomes the DataContext, so the XAML binding decides
                        // which table is shown.
                        listBox1.DataContext = dsMV2JPSPE;
                    }
        }
        
        #region"Metodi"
        private void Indietro()
        {
            // Returns to the consultation list through the ViewState singleton, passing
            // App.GB.pagina.
            ViewState.getInstance().getViewState_STATIC(path.LISTACONSULTAZIONE, "GDB", "vs=", App.GB.pagina);
        }

        #endregion

        private void buttonAltraSpecie_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same arguments as Indietro and changes only the target path.
            ViewState.getInstance().getViewState_STATIC(path.CONSLISTAALTRASPECIE, "GDB", "vs=", App.GB.pagina);  
        }

    }
}
