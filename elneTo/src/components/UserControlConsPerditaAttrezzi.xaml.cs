/*
 * Shows a read-only declaration of lost fishing gear for the operation whose code is in
 * App.GB.codicePescataPerdita. On load it queries the fishing operation and the gear-loss record
 * for that code. It fills the labels with their dates and times, the gear name, the position and
 * the loss reason. The constructor subscribes MessageHandler to the main view's message event:
 * "Indietro" returns to the consultation list and "Unload" removes the subscription.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.Resources;
using elneTo.Views;

namespace elneTo.components
{
    /// <summary>
    /// Interaction logic for UserControlConsPerditaAttrezzi.xaml
    /// </summary>
    public partial class UserControlConsPerditaAttrezzi : UserControl
    {
        /// <summary>
        /// Kept as a field and queried once per Loaded event for the loss record.
        /// </summary>
        private DL_MV2JFGLS fgls = new DL_MV2JFGLS();

        public UserControlConsPerditaAttrezzi()
        {
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false, false, false, false, false, "", "Dichiarazione di Perdita Attrezzi");
        }

        /// <summary>
        /// Only "Indietro" and "Unload" have an effect. The handler is removed through paginaPadre,
        /// so when that is null the subscription stays attached.
        /// </summary>
        public void MessageHandler(string message)
        {
            switch (message)
            {
                case "Continua":
                    break;
                case "Indietro":
                    Indietro();
                    break;
                case "Aux":
                    return;
                case "Unload":
                    if (App.GB.paginaPadre != null)
                        ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                    break;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DL_MV2J_FAR far = new DL_MV2J_FAR();
            DataSet ds = far.select(App.GB.codicePescataPerdita);
            // An empty result can have no table or a table with no rows; in either case lbOpPesca
            // keeps its XAML content.
            if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
            {
                // Parsing with it-IT reads the text day-first, so 05/03 is the fifth day of the
                // third month. The date part is then printed in the current culture and the time
                // as 24-hour HH:mm.
                DateTime dataCompleta = Convert.ToDateTime(ds.Tables[0].Rows[0]["DA_TI"].ToString(),new CultureInfo("it-IT"));
                lbOpPesca.Content = dataCompleta.ToShortDateString() + "      " + dataCompleta.ToString("HH:mm", new CultureInfo("it-IT"));
            }
            
            DataSet dsFGLS = fgls.select(App.GB.codicePescataPerdita);
            if (dsFGLS.Tables.Count != 0)
            {
                // Only the first row of the loss record is shown; any further rows are ignored.
                if(dsFGLS.Tables[0].Rows.Count != 0)
                {
                    DateTime dataCompletafgls = Convert.ToDateTime(dsFGLS.Tables[0].Rows[0]["DA_TI"].ToString(), new CultureInfo("it-IT"));
                    lbData.Content = dataCompletafgls.ToShortDateString();
                    lbOra.Content = dataCompletafgls.ToString("HH:mm", new CultureInfo("it-IT"));
                    lbNomeAttrezzo.Content = dsFGLS.Tables[0].Rows[0]["NOME"].ToString();
                    lbLat.Content = dsFGLS.Tables[0].Rows[0]["LT"].ToString();
                    lbLong.Content = dsFGLS.Tables[0].Rows[0]["LG"].ToString();
                    // The stored MG code is turned into display text by Utility.GetMotivoPerdita.
                    lbMotivoPerdita.Content = Utility.GetMotivoPerdita(dsFGLS.Tables[0].Rows[0]["MG"].ToString());
                }
            }
        }

        private void Indietro()
        {
           ViewState.getInstance().getViewState_STATIC(path.LISTACONSULTAZIONE, "GDB", "vs=", App.GB.pagina);
        }
    }
}
