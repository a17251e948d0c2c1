/*
 * Shows one stored transfer declaration as read-only labels; the declaration is picked by
 * App.GB.codiceTrasferimento. The constructor hooks MessageHandler to the main view's NewMessage
 * event and sets the page header. On Loaded, three separate queries fill the time and position
 * labels, the counterpart labels and the quantity labels. Each set is filled only when its query
 * returns at least one row. The back message returns to the consultation list, and the Unload
 * message detaches the handler.
 */
#region

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using elneTo.Views;

#endregion

namespace elneTo.components
{
    /// <summary>
    ///     Interaction logic for UserControlConsTrasferimentoTonnoRosso.xaml
    /// </summary>
    public partial class UserControlConsTrasferimentoTonnoRosso : UserControl
    {
        public UserControlConsTrasferimentoTonnoRosso()
        {
            InitializeComponent();
            ((MainView) App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            Webpart.SetupPagina(true, false, false, false, false, false, "", "Dichiarazione di Trasferimento Tonno Rosso", "", "");
        }

        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
            }
            else if (message == "Indietro")
            {
                Indietro();
            }
            else if (message == "Aux")
            {
            }
            else if (message == "Unload")
            {
                // Unload removes the handler so later messages no longer reach this control;
                // nothing is removed when paginaPadre is null.
                if (App.GB.paginaPadre != null)
                    ((MainView) App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var DL_MV2J_RLC = new DL_MV2J_RLC();
            var ds = DL_MV2J_RLC.selectNave(App.GB.ir, App.GB.codiceTrasferimento, 1);
            String dataOraTrasferimento;
            // Each of the three lookups reads only the first row of its first table, and leaves
            // its labels at their XAML defaults when nothing comes back.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                dataOraTrasferimento = ds.Tables[0].Rows[0]["DA_TI"].ToString();
                // DA_TI is parsed as Italian day-first text, so 05/03 reads as day 5 of month 3;
                // the date is then shown in the current culture's short format and the time as
                // 24-hour HH:mm.
                DateTime dateTime = Convert.ToDateTime(dataOraTrasferimento, new CultureInfo("it-IT"));
                lbData.Content = dateTime.ToShortDateString();
                lbOra.Content = dateTime.ToString("HH:mm", new CultureInfo("it-IT"));
                lbLatitudine.Content = ds.Tables[0].Rows[0]["LT"].ToString();
                lbLongitudine.Content = ds.Tables[0].Rows[0]["LG"].ToString();
                lbTrasferimento.Content = ds.Tables[0].Rows[0]["DENOM"].ToString();
            }

            var DL_MV2JRBTI = new DL_MV2JRBTI();
            ds = DL_MV2JRBTI.select(App.GB.ir, App.GB.codiceTrasferimento);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                lbNome.Content = ds.Tables[0].Rows[0]["NA2"].ToString();
                lbIcaat.Content = ds.Tables[0].Rows[0]["IN2"].ToString();
                lbNomeAzienda.Content = ds.Tables[0].Rows[0]["FN"].ToString();
                lbIcaatAzienda.Content = ds.Tables[0].Rows[0]["FI"].ToString();
            }

            DL_MV2JRBTI_SPE dl_tonnoRosso;
            dl_tonnoRosso = new DL_MV2JRBTI_SPE();
            // Unlike the two lookups above, this one is keyed by the transfer code alone, without
            // App.GB.ir.
            ds = dl_tonnoRosso.select(App.GB.codiceTrasferimento);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                // WT and NQ go through the shared decimal formatter, while the count and size
                // columns are shown as their raw text.
                wt.Content = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[0]["WT"]);
                nf.Content = ds.Tables[0].Rows[0]["NF"].ToString();
                nq.Content = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[0]["NQ"]);
                nb.Content = ds.Tables[0].Rows[0]["NB"].ToString();
                sizS6.Content = ds.Tables[0].Rows[0]["S6"].ToString();
                sizS8.Content = ds.Tables[0].Rows[0]["S8"].ToString();
            }
        }

        private void Indietro()
        {
            // Back goes to the consultation list view, not to the date search form.
            ViewState.getInstance().getViewState_STATIC(path.LISTACONSULTAZIONE, "GDB", "vs=", App.GB.pagina);
        }
    }
}
