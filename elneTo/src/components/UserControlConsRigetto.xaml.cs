/*
 * Shows a "Rigetto in mare" declaration in read-only form. UserControl_Loaded fills the date, time
 * and position labels from the record found by App.GB.ir and App.GB.codiceRigetto.
 * listBoxRigetto_Loaded binds the list of species for the same codiceRigetto. The constructor
 * subscribes MessageHandler to the main page's messages and sets the title, and "Indietro" returns
 * to the consultation list.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using elneTo.Resources;
using elneTo.Views;
using elneTo.core;
using elneTo.businessLayer;
using elneTo.dataLayer;
using System.Data;

namespace elneTo.components
{
    //*****************************************************************************
    //*** Classe : UserControlConsRigetto                                       ***
    //*** Frame  : UserControlConsRigetto.xaml                                  ***
    //*****************************************************************************
    /// <summary>
    /// Interaction logic for UserControlConsRigetto.xaml
    /// </summary>
    public partial class UserControlConsRigetto : UserControl
    {
        /// <summary>
        /// Unlike the return and tuna consultation controls, this constructor does not copy
        /// ViewState into BackViewState.
        /// </summary>
        public UserControlConsRigetto()
        {
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            core.Webpart.SetupPagina(true, false, false, false,
                    false, false,
                    "", "Dichiarazione di Rigetto in mare", "", "");
        }

        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
            }
            else
            if (message == "Indietro")
            {
                Indietro();
            }
            else
            if (message == "Aux")
            {
                return;
            }
            else
            if (message == "Unload")
            {
                // The handler is removed from paginaPadre's message event, and only when
                // paginaPadre is not null.
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                return;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DataSet dsRigetto = new DL_MV2J_DIS().selectRigetto(App.GB.ir, App.GB.codiceRigetto);
            if (dsRigetto.Tables.Count != 0)
            {
                if (dsRigetto.Tables[0].Rows.Count != 0)
                {
                    // DA_TI is parsed as Italian date text; LT and LG are shown as raw column text
                    // without formatting.
                    DateTime dataOra = Convert.ToDateTime(dsRigetto.Tables[0].Rows[0]["DA_TI"].ToString(), new System.Globalization.CultureInfo("it-IT"));
                    lbData.Content = dataOra.ToShortDateString();
                    lbOra.Content = dataOra.ToString("HH:mm", new System.Globalization.CultureInfo("it-IT"));
                    lbLatitudine.Content = dsRigetto.Tables[0].Rows[0]["LT"].ToString();
                    lbLongitudine.Content = dsRigetto.Tables[0].Rows[0]["LG"].ToString();
                }
            }
        }

        private void listBoxRigetto_Loaded(object sender, RoutedEventArgs e)
        {
            DataSet dsCalaRigetto = new DL_MV2JSSPE().selectListaSpecieRigetto(App.GB.codiceRigetto);
            if (dsCalaRigetto.Tables.Count != 0)
            {
                // WT is rewritten in place in each row with its decimal-formatted text before
                // binding, so the list shows the formatted value. With zero rows the loop is
                // skipped and the empty table is still bound.
                for (int i = 0; i < dsCalaRigetto.Tables[0].Rows.Count; i++)
                {
                    dsCalaRigetto.Tables[0].Rows[i]["WT"] = Utility.ConverteDaObjectToStringaDecimal(dsCalaRigetto.Tables[0].Rows[i]["WT"]);
                }
                // The whole DataSet becomes the DataContext; when no table comes back, DataContext
                // is left unset.
                listBoxRigetto.DataContext = dsCalaRigetto;
            }
        }
        private void Indietro()
        {
            ViewState viewstate = core.ViewState.getInstance();
            viewstate.getViewState_STATIC(path.LISTACONSULTAZIONE, "GDB", "vs=", App.GB.pagina);
        }
    }
}
