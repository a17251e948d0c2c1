/*
 * Shows a read-only view of one saved departure, chosen by App.GB.codicePartenza. The constructor
 * copies the current view state to BackViewState, attaches MessageHandler to the main view's
 * NewMessage event and sets the header; "Unload" detaches the handler and "Indietro" returns to
 * the consultation list. UserControl_Loaded fills date, time and port from the departure row. It
 * then uses FLAG_TONNOROSSO either to fill the detail labels from the first species row or to
 * collapse that panel, and it resizes the lists in both cases. listBox1_Loaded and listBox2_Loaded
 * each run their own query and bind the results.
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
    /// Interaction logic for UserControlConsPartenza.xaml
    /// </summary>
    public partial class UserControlConsPartenza : UserControl
    {
        /// <summary>
        /// Set only by UserControl_Loaded; false unless FLAG_TONNOROSSO is exactly "1".
        /// </summary>
        bool tonnoRosso = false;
        public UserControlConsPartenza()
        {
            InitializeComponent();

            // BackViewState is copied before the handler is attached and before the header is set.
            App.GB.BackViewState = App.GB.ViewState;

            (App.GB.pagina as Views.MainView).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            
            Webpart.SetupPagina(true, false, false, false, false, false,
                "", "Dichiarazione di Partenza", "", "");
        }


         #region "Gestione MessageHandler"
        /// <summary>
        /// Only "Indietro" and "Unload" cause any action; all other texts return at once.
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
                // The handler comes off only if paginaPadre is non-null and is the view it was
                // added to through pagina, since removal compares target and method.
                if (App.GB.paginaPadre != null)
                (App.GB.paginaPadre as Views.MainView).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                return;
            }

        }
        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty departure code skips all queries in this handler. The list handlers below
            // still run theirs.
            if (!App.GB.codicePartenza.Equals(""))
            { 
                DL_MV2J_DEP MV2J_DEP = new DL_MV2J_DEP();
                DataSet dsMV2J_DEP = MV2J_DEP.selectConditionProgr(App.GB.codicePartenza);

                if (dsMV2J_DEP.Tables.Count != 0)
                { 
                    if (dsMV2J_DEP.Tables[0].Rows.Count != 0)
                    {
                        //Data
                        DateTime da_ti = Convert.ToDateTime(dsMV2J_DEP.Tables[0].Rows[0]["DA_TI"].ToString(), new CultureInfo("it-IT"));
                        // DA_TI is parsed day first under it-IT. The date is shown in the current
                        // culture's short form and the time in 24-hour HH:mm.
                        lbData.Content = da_ti.Date.ToShortDateString();
                        //Ora
		        		lbOra.Content = da_ti.ToString("HH:mm", new CultureInfo("it-IT"));

                        //Porto
                        string codicePorto = dsMV2J_DEP.Tables[0].Rows[0]["PO"].ToString();
                        string descrizionePorto = Utility.GetPorto(codicePorto);
                        lbPorto.Content = descrizionePorto; 

                        // Any flag text other than "1", including an empty one, takes the else
                        // branch.
                        tonnoRosso = dsMV2J_DEP.Tables[0].Rows[0]["FLAG_TONNOROSSO"].ToString().Equals("1");
                        if (tonnoRosso)
                        {
                            // In this branch only listBox2 is set to 233, and listBox1 keeps its
                            // XAML height.
                            listBox2.Height = 233;

                            DL_MV2JDSPE MV2JDSPE = new DL_MV2JDSPE();
                            // This is the same query listBox1_Loaded runs, but only its first row
                            // is used here.
                            DataSet dsMV2JDSPE = MV2JDSPE.selectSpeciePartenza(App.GB.codicePartenza);

                            if (dsMV2JDSPE.Tables.Count != 0)
                            {
                                // NQ goes through the decimal converter, and GE is replaced by the
                                // description that DL_UTILITY.getDescrizioneAttrezzo returns. The
                                // rest are shown as stored.
                                if (dsMV2JDSPE.Tables[0].Rows.Count != 0)
                                {
                                    //NF
                                    nf.Content = dsMV2JDSPE.Tables[0].Rows[0]["NF"].ToString();
                                    //NQ
                                    nq.Content = Utility.ConverteDaObjectToStringaDecimal(dsMV2JDSPE.Tables[0].Rows[0]["NQ"].ToString());
                                    //NB
                                    nb.Content = dsMV2JDSPE.Tables[0].Rows[0]["NB"].ToString();
                                    //SizeS6
                                    sizS6.Content = dsMV2JDSPE.Tables[0].Rows[0]["S6"].ToString();
                                    //SizeS8
                                    sizS8.Content = dsMV2JDSPE.Tables[0].Rows[0]["S8"].ToString();
                                    //GE
                                    ge.Content = new DL_UTILITY().getDescrizioneAttrezzo(dsMV2JDSPE.Tables[0].Rows[0]["GE"].ToString());
                                }
                            }
                        }
                        else
                        {
                            // Collapsing removes the panel from layout, and both lists get the
                            // same fixed height of 233.
                            stackTonnoRosso.Visibility = Visibility.Collapsed;
                            listBox1.Height = 233;
                            listBox2.Height = 233;
                        }
                    }
                }
            }
        }

        //Metodo che riempie la listbox delle specie catturate
        private void listBox1_Loaded(object sender, RoutedEventArgs e)
        {
            //Data tabella
            DataSet dsMV2JDSPE = new DataSet();

            DL_MV2JDSPE MV2JDSPE = new DL_MV2JDSPE();

            // Rows are bound as returned, with no column reformatted. The query also runs when the
            // code is empty.
            dsMV2JDSPE = MV2JDSPE.selectSpeciePartenza(App.GB.codicePartenza);

            if (dsMV2JDSPE.Tables.Count != 0)
                listBox1.DataContext = dsMV2JDSPE;
        }
        
        #region"Metodi"
        private void Indietro()
        {
            // Navigates back to the consultation list through the ViewState singleton, passing
            // App.GB.pagina.
            ViewState.getInstance().getViewState_STATIC(path.LISTACONSULTAZIONE, "GDB", "vs=", App.GB.pagina);
        }
        #endregion

        private void listBox2_Loaded(object sender, RoutedEventArgs e)
        {
            //Data tabella
            DataSet ds = new DataSet();

            DL_MV2JDGEA MV2JDGEA = new DL_MV2JDGEA();

            // The selectAttrezziPartenza result is bound whole when it has any table. An empty
            // table still replaces the DataContext.
            ds = MV2JDGEA.selectAttrezziPartenza(App.GB.codicePartenza);

            if (ds.Tables.Count != 0)
                listBox2.DataContext = ds;
        }

    }
}
