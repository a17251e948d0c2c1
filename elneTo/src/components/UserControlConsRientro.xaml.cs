/*
 * Shows a return-to-port declaration in read-only form. The constructor records the current view
 * state as the back target, subscribes MessageHandler to the main page's messages and sets the
 * page title. UserControl_Loaded fills the date, time, port and reason labels from the record
 * selected by App.GB.codiceRientro, and "Indietro" navigates to the consultation list.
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
    //*** Classe : UserControlConsRientro                                       ***
    //*** Frame  : UserControlConsRientro.xaml                                  ***
    //*****************************************************************************
    /// <summary>
    /// Interaction logic for UserControlConsRientro.xaml
    /// </summary>
    public partial class UserControlConsRientro : UserControl
    {
        public UserControlConsRientro()
        {
            InitializeComponent();
            // App.GB.ViewState is copied to BackViewState here, yet this control's own Indietro
            // goes to a fixed path instead of using it.
            App.GB.BackViewState = App.GB.ViewState;
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            core.Webpart.SetupPagina(true, false, false, false,
                    false, false,
                    "", "Dichiarazione di Rientro", "", "");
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
            // An empty codiceRientro skips the query entirely, so this method sets none of the
            // labels.
            if (!App.GB.codiceRientro.Equals(""))
            {
                DL_MV2J_RTP dL_MV2J_RTP = new DL_MV2J_RTP();
                DataSet dsRientro = dL_MV2J_RTP.selectConditionProgr(App.GB.codiceRientro);
                if (dsRientro.Tables.Count != 0)
                {
                    if (dsRientro.Tables[0].Rows.Count != 0)
                    {
                        // DA_TI is parsed with Italian culture, day before month. The date label
                        // then uses the current culture's short date, while the time is formatted
                        // with Italian culture as 24-hour HH:mm.
                        DateTime dataOra = Convert.ToDateTime(dsRientro.Tables[0].Rows[0]["DA_TI"].ToString(), new System.Globalization.CultureInfo("it-IT"));
                        lbData.Content = dataOra.ToShortDateString();
                        lbOra.Content = dataOra.ToString("HH:mm", new System.Globalization.CultureInfo("it-IT"));
                        string codicePorto = dsRientro.Tables[0].Rows[0]["PO"].ToString();
                        string descrizionePorto = Utility.GetPorto(codicePorto);
                        lbPorto.Content = descrizionePorto;
                        // The reason code is read by column position 2 rather than by name, so it
                        // depends on the column order returned by selectConditionProgr.
                        string tipoMotivoScalo = dsRientro.Tables[0].Rows[0][2].ToString();
                        lbMotivo.Content = Utility.GetMotivoRientroScalo(tipoMotivoScalo);
                    }
                }
            }
        }

        private void Indietro()
        {
            ViewState viewstate = core.ViewState.getInstance();
            viewstate.getViewState_STATIC(path.LISTACONSULTAZIONE, "GDB", "vs=", App.GB.pagina);
        }
    }
}
