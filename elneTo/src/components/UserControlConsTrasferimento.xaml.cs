/*
 * Shows a read-only transfer record for the key in App.GB.codiceTrasferimento. On load it reads
 * the transfer row for date, time and position. If FLAG_TONNOROSSO is "1" it sends the page to a
 * separate view; otherwise it fills in the other vessel's details. The species list box loads its
 * own data when it is loaded. Navigation arrives as strings through the main view's NewMessage
 * event, which the constructor subscribes to and "Unload" unsubscribes from.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using elneTo.core;
using elneTo.Resources;
using elneTo.dataLayer;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlConsTrasferimento.xaml
    /// </summary>
    public partial class UserControlConsTrasferimento : UserControl
    {
        /// <summary>
        /// Set only in UserControl_Loaded. It stays false when the transfer query returns no table
        /// or no row, so those cases take the normal vessel path.
        /// </summary>
        bool tonnoRosso = false;
        public UserControlConsTrasferimento()
        {
            InitializeComponent();
            ((elneTo.Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);

            core.Webpart.SetupPagina(true, false, false, false, false, false, "", "Dichiarazione di Trasferimento", "", "");
            
        }

        public void MessageHandler(string message)
        {
            // "Continua" and "Aux" are accepted but do nothing. Unrecognised messages are ignored
            // as well.
            switch (message)
            {
                case "Continua":
                    break;
                case "Indietro":
                    Indietro();
                    break;
                case "Aux":
                    break;
                case "Unload":
                    // A new delegate built from the same method and instance compares equal to the
                    // one added in the constructor, so it can remove that subscription. Nothing is
                    // removed when paginaPadre is null.
                    if (App.GB.paginaPadre != null) ((elneTo.Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                    break;
            }
        }



        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DL_MV2J_RLC qry_mv2j_rlc = new DL_MV2J_RLC();
            // If no row comes back, rec stays empty and the else branch below runs the DL_MV2JRREC
            // query.
            DataSet dsRiceventenLC = qry_mv2j_rlc.selectTrasferimento(App.GB.codiceTrasferimento);
            string rec = "";
            if (dsRiceventenLC.Tables.Count != 0)
                if (dsRiceventenLC.Tables[0].Rows.Count != 0)
                {
                    // indico il tipo di nave
                    rec = dsRiceventenLC.Tables[0].Rows[0]["REC"].ToString();
                    // DA_TI is parsed with the it-IT culture, so the day is read before the month.
                    // The date is shown in the current culture's short format, and the time with
                    // the 24-hour HH:mm pattern.
                    DateTime da = System.Convert.ToDateTime(dsRiceventenLC.Tables[0].Rows[0]["DA_TI"].ToString(), new CultureInfo("it-IT"));
                    lbData.Content = da.ToShortDateString();
                    lbOra.Content = da.ToString("HH:mm", new CultureInfo("it-IT"));
                    lbLatitudine.Content = dsRiceventenLC.Tables[0].Rows[0]["LT"].ToString();
                    lbLongitudine.Content = dsRiceventenLC.Tables[0].Rows[0]["LG"].ToString();
                    // le cessioni da tonno rosso si separano dalle altre
                    tonnoRosso = dsRiceventenLC.Tables[0].Rows[0]["FLAG_TONNOROSSO"].ToString().Equals("1") ? true : false;
                }
            // On redirect the vessel fields are never filled, because the other view replaces this
            // one.
            if (tonnoRosso)
            {
                // rimando a visualizzazione tonno rosso
                core.ViewState.getInstance().getViewState_STATIC(path.CONSTRASFERIMENTOTONNOROSSO, "GDB", "vs=", App.GB.pagina);

            }

            else
            {

                //selezionatabella delle navi
                if (!"".Equals(rec))
                {
                    // A non-empty REC marks this record's vessel as the receiver, so the
                    // counterpart's data comes from the DL_MV2JRDON query and is labelled as the
                    // ceding vessel.
                    DL_MV2JRDON qry_rdon = new DL_MV2JRDON();
                    dsRiceventenLC = qry_rdon.select(App.GB.codiceTrasferimento);
                    lbTipoNave.Content = "Ricevente";
                    labelNave.Content = "Informazioni della nave cedente";
                    labelCom.Content = "Comandante della nave cedente";
                }
                else
                {
                    // An empty REC gives the opposite roles: this vessel is shown as ceding and
                    // the details are read as the receiving vessel.
                    DL_MV2JRREC qry_jrrec = new DL_MV2JRREC();
                    dsRiceventenLC = qry_jrrec.select(App.GB.codiceTrasferimento);
                    lbTipoNave.Content = "Cedente";
                    labelNave.Content = "Informazioni della nave ricevente";
                    labelCom.Content = "Comandante della nave ricevente";
                }

                // compilazione informazioni di nave
                if (dsRiceventenLC.Tables.Count != 0)
                {
                    // All fields come from the first row only; any further rows are ignored.
                    if (dsRiceventenLC.Tables[0].Rows.Count != 0)
                    {
                        lbNome.Content = dsRiceventenLC.Tables[0].Rows[0]["NA"].ToString();
                        lbNumImmatricolazione.Content = dsRiceventenLC.Tables[0].Rows[0]["XR"].ToString();
                        lbStatoBandiera.Content = dsRiceventenLC.Tables[0].Rows[0]["NOME"].ToString();
                        string radio = dsRiceventenLC.Tables[0].Rows[0]["RC"].ToString();
                        // An empty radio code hides the whole IDRadio element instead of showing a
                        // blank value.
                        if (!"".Equals(radio))
                            lbRadio.Content = radio;
                        else
                            IDRadio.Visibility = Visibility.Collapsed;
                        lbUE.Content = dsRiceventenLC.Tables[0].Rows[0]["IRP"].ToString();
                        // The captain's full name is split at the first space: the first word is
                        // shown as the first name and the rest as the surname. A one-word name
                        // leaves the surname empty.
                        string[] nomecognome = dsRiceventenLC.Tables[0].Rows[0]["MA"].ToString().Split(new[] { ' ' }, 2);
                        lbNomeComandante.Content = nomecognome[0].ToString();
                        lbCognomeCom.Content = nomecognome.Length > 1 ? nomecognome[1].ToString() : "";
                    }
                }
            }
        }

        private void listBoxSpecie_Loaded(object sender, RoutedEventArgs e)
        {
            DL_MV2JRSPE qry_specie = new DL_MV2JRSPE();
            DataSet ds = qry_specie.select(App.GB.codiceTrasferimento);
            // The data context is assigned only when the query returns at least one table.
            // Otherwise the list keeps whatever context it already had.
            if(ds.Tables.Count!=0)
                listBoxSpecie.DataContext = ds;
        }

        private void Indietro()
        {
            // This uses the same ViewState navigation as the redirect in UserControl_Loaded, here
            // leading to the consultation list.
            ViewState.getInstance().getViewState_STATIC(path.LISTACONSULTAZIONE, "GDB", "vs=", App.GB.pagina);
        }
    }
}
