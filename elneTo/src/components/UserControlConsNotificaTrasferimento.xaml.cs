/*
 * Shows a read-only view of one saved transfer notification, chosen by
 * App.GB.codiceNotificaTrasferimento. The constructor attaches MessageHandler to the main view's
 * NewMessage event and sets the header; "Unload" detaches it and "Indietro" returns to the
 * consultation list. UserControl_Loaded runs three queries in turn and reuses one DataSet
 * variable: the notification, then the vessel record, then the species record. Each query fills
 * its labels from its first row, and only when that row exists.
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
    /// Interaction logic for UserControlConsNotificaTrasferimento.xaml
    /// </summary>
    public partial class UserControlConsNotificaTrasferimento : UserControl
    {
        public UserControlConsNotificaTrasferimento()
        {
            InitializeComponent();

            (App.GB.pagina as Views.MainView).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            
            Webpart.SetupPagina(true, false, false, false, false, false,
                "", "Dichiarazione Notifica Trasferimento Tonno Rosso", "", "");
        }


         #region "Gestione MessageHandler"
        /// <summary>
        /// Only "Indietro" and "Unload" act; every other message text, including "Continua" and
        /// "Aux", returns without effect.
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
                // Removal works with a new delegate because delegates compare by target and
                // method, but it targets paginaPadre while the subscription used pagina. A null
                // paginaPadre leaves the handler attached.
                if (App.GB.paginaPadre != null)
                (App.GB.paginaPadre as Views.MainView).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                return;
            }

        }
        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // No check for an empty code comes before these queries.
            DL_MV2J_PNT MV2J = new DL_MV2J_PNT();

            // The notification lookup is keyed by App.GB.ir as well as the transfer code.
            DataSet ds = MV2J.selectNotifica(App.GB.ir, App.GB.codiceNotificaTrasferimento);

            if (ds.Tables.Count != 0)
            {
                if (ds.Tables[0].Rows.Count != 0)
                {
                    //Data
                    DateTime da_ti = Convert.ToDateTime(ds.Tables[0].Rows[0]["DA_TI"].ToString(), new CultureInfo("it-IT"));
                    // DA_TI is read day first under it-IT. The date label uses the current
                    // culture's short format and the time uses 24-hour HH:mm.
                    lbData.Content = da_ti.Date.ToShortDateString();
                    //Ora
                    lbOra.Content = da_ti.ToString("HH:mm", new CultureInfo("it-IT"));

                    //Latitudine
                    lbLatitudine.Content = ds.Tables[0].Rows[0]["LT"].ToString();
                    //Longitudine
                    lbLongitudine.Content = ds.Tables[0].Rows[0]["LG"].ToString();

                    //Numero gabbie
                    lbNumeroGabbie.Content = ds.Tables[0].Rows[0]["CT"].ToString();
                }
            }

            //Motonave
            DL_MV2JANAG MV2JANAG = new DL_MV2JANAG();
            // The vessel query takes no key, and only its first row is displayed.
            ds = MV2JANAG.select();

            if (ds.Tables.Count != 0)
            {
                if (ds.Tables[0].Rows.Count != 0)
                {
                    //Nome motonave
                    labelNome.Content = ds.Tables[0].Rows[0]["NA"].ToString();
                    //IR
                    labelIR.Content = ds.Tables[0].Rows[0]["IR"].ToString();
                    //Nominativo radio
                    labelRadio.Content = ds.Tables[0].Rows[0]["RC"].ToString();
                    //ICAAT
                    labelICAAT.Content = ds.Tables[0].Rows[0]["IN"].ToString();
                } 
            }

            
            //Tabella MV2JPNT_SPE

            DL_MV2JPNT_SPE MV2JPNT_SPE = new DL_MV2JPNT_SPE();

            // The species lookup is keyed by the transfer code alone, and only the first row is
            // read. Here WT and NQ go to the converter as objects rather than strings.
            ds = MV2JPNT_SPE.select(App.GB.codiceNotificaTrasferimento);

            if (ds.Tables.Count != 0)
            {
                if (ds.Tables[0].Rows.Count != 0)
                {
                    //WT
                    wt.Content = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[0]["WT"]);
                    //NF
                    nf.Content = ds.Tables[0].Rows[0]["NF"].ToString();
                    //NQ
                    nq.Content = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[0]["NQ"]);
                    //NB
                    nb.Content = ds.Tables[0].Rows[0]["NB"].ToString();
                    //SizeS6
                    sizS6.Content = ds.Tables[0].Rows[0]["S6"].ToString();
                    //SizeS8
                    sizS8.Content = ds.Tables[0].Rows[0]["S8"].ToString();
                }
            }



        }

        #region"Metodi"
        private void Indietro()
        {
            // Goes back to the consultation list through the ViewState singleton, with
            // App.GB.pagina.
            ViewState.getInstance().getViewState_STATIC(path.LISTACONSULTAZIONE, "GDB", "vs=", App.GB.pagina);
        }

        #endregion


    }
}
