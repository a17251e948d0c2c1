/*
 * Shows the declarations sent on the date held in App.GB.dataConsultazione and lets the user open
 * one. On load, listBox1 gets a rebuilt copy of the first table returned by selectListaDich. In
 * that copy, a fishing-operation row whose first gear has a lost-gear record is followed by an
 * added "Perdita Attrezzo" row with the same PROGR. Clicking consulta stores the selected row's
 * first column in the App.GB code field that matches its TABELLA, then loads the matching view
 * into App.GB.pagina. The "Indietro" message from the MainView controller routes back according to
 * the two stored consultation dates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using elneTo.Properties;
using elneTo.core;
using Resources2 = System.Windows.Resources;
using elneTo.Resources;
using elneTo.dataLayer;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlListaConsultazione.xaml
    /// </summary>
    public partial class UserControlListaConsultazione : UserControl
    {
        /// <summary>
        /// Data-layer helper that listBox1_Loaded uses to fetch the declaration list for the chosen
        /// date.
        /// </summary>
        DL_CONSULTAZIONE consultazione = new DL_CONSULTAZIONE();


        /// <summary>
        /// Subscribes MessageHandler to the controller of the current MainView so toolbar messages
        /// reach this control. The matching unsubscribe on "Unload" goes through App.GB.paginaPadre
        /// instead, and is skipped when that field is null.
        /// </summary>
        public UserControlListaConsultazione()
        {
            InitializeComponent();
            (App.GB.pagina as elneTo.Views.MainView).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false, false, false, false, false, "", "Consultazione dichiarazioni inviate", "", "");
            textBlock3.Text = "Data: " + App.GB.dataConsultazione;

        }

        /// <summary>
        /// Dispatches toolbar messages by exact string. "Indietro" navigates back and "Unload"
        /// detaches this handler, while "Continua", "Aux" and any other text have no effect.
        /// Removing with a new delegate works because delegates with the same target and method
        /// compare equal.
        /// </summary>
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

                return;
            }
            else if (message == "Unload")
            {
                if (App.GB.paginaPadre != null)
                    (App.GB.paginaPadre as elneTo.Views.MainView).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
            }
        }

        /// <summary>
        /// Opens the selected declaration. TABELLA picks both the App.GB code field to fill and the
        /// path to load, and item[0] supplies the code. When the list shows the table built by
        /// caricaAttrezziPerduti, column 0 is PROGR.
        /// </summary>
        private void consulta_Click(object sender, RoutedEventArgs e)
        {
            System.Data.DataRowView item = (System.Data.DataRowView)listBox1.SelectedItem;

            if (item != null)
            {
                string tabella = item["TABELLA"].ToString();

                // These are separate ifs, but TABELLA can equal only one literal, so at most one
                // branch runs. A value that matches none of them does nothing and shows no
                // message.
                if (tabella.Equals("Partenza"))
                {
                    App.GB.codicePartenza = item[0].ToString();
                    ViewState.getInstance().getViewState_STATIC(path.CONSPARTENZA, "GDB", "vs=", App.GB.pagina);

                }
                if (tabella.Equals("Operazione di Pesca"))
                {
                    App.GB.codicePescata = item[0].ToString();

                    ViewState.getInstance().getViewState_STATIC(path.CONSPESCATA, "GDB", "vs=", App.GB.pagina);
                }
                if (tabella.Equals("Notifica Preventiva di Rientro"))
                {
                    App.GB.codiceNotificaPreventiva = item[0].ToString();
                    ViewState.getInstance().getViewState_STATIC(path.CONSNOTIFICA, "GDB", "vs=", App.GB.pagina);
                }
                if (tabella.Equals("Sbarco"))
                {
                    App.GB.codiceSbarco = item[0].ToString();
                    ViewState.getInstance().getViewState_STATIC(path.CONSSBARCO, "GDB", "vs=", App.GB.pagina);
                }
                if (tabella.Equals("Rientro"))
                {
                    App.GB.codiceRientro = item[0].ToString();
                    ViewState.getInstance().getViewState_STATIC(path.CONSRIENTRO, "GDB", "vs=", App.GB.pagina);
                }
                if (tabella.Equals("Trasferimento"))
                {
                    App.GB.codiceTrasferimento = item[0].ToString();
                    ViewState.getInstance().getViewState_STATIC(path.CONSTRASFERIMENTO, "GDB", "vs=", App.GB.pagina);
                }
                if (tabella.Equals("Rigetto")) //Rigetto
                {
                    App.GB.codiceRigetto = item[0].ToString();
                    ViewState.getInstance().getViewState_STATIC(path.CONSRIGETTO, "GDB", "vs=", App.GB.pagina);
                }
                if (tabella.Equals("Notifica Preventiva di Trasferimento")) //Notifica parzializzata a trasferimento
                {
                    App.GB.codiceNotificaTrasferimento = item[0].ToString();
                    ViewState.getInstance().getViewState_STATIC(path.CONSNOTIFICATRASFERIMENTO, "GDB", "vs=", App.GB.pagina);
                }
                if (tabella.Equals("Trasbordo")) //Trasbordo
                {
                    App.GB.codiceTrasbordo = item[0].ToString();
                    ViewState.getInstance().getViewState_STATIC(path.CONSTRASBORDO, "GDB", "vs=", App.GB.pagina);
                }
                if (tabella.Equals("Trasferimento Tonno Rosso") ) //Trasferimento Tonno Rosso
                {
                    App.GB.codiceTrasferimentoTonnoRosso = item[0].ToString();
                    ViewState.getInstance().getViewState_STATIC(path.CONSTRASFERIMENTOTONNOROSSO, "GDB", "vs=", App.GB.pagina);
                }

                // An added loss row carries the PROGR of its fishing operation, so
                // codicePescataPerdita receives the same code that codicePescata gets for the row
                // directly above it.
                if (tabella.Equals("Perdita Attrezzo")) //Perdita Attrezzo
                {
                    App.GB.codicePescataPerdita = item[0].ToString();
                    ViewState.getInstance().getViewState_STATIC(path.CONSPERDITAATTREZZI, "GDB", "vs=", App.GB.pagina);
                }
                // Sea-position rows are listed but cannot be opened; only a warning appears and
                // nothing in App.GB changes.
                if (tabella.Equals("Posizione in Mare"))
                {
                    MessageBoxEx.Show("Non visualizzabile", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                }
                if (tabella.Equals("Entrata/Uscita Acque Paesi Terzi"))
                {
                    App.GB.codiceInOut = item[0].ToString();
                    ViewState.getInstance().getViewState_STATIC(path.CONSINOUT, "GDB", "vs=", App.GB.pagina);
                }
            }
            else
            {
                MessageBoxEx.Show("Selezionare una dichiarazione", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
        }

        /// <summary>
        /// Equal values in dataConsultazione1 and dataConsultazione2 return to the CONSULTAZIONE
        /// view; different values return to LISTACONSULTAZIONEGIORNI.
        /// </summary>
        private void Indietro()
        {
            if (App.GB.dataConsultazione1 == App.GB.dataConsultazione2)
            {

                ViewState.getInstance().getViewState_STATIC(path.CONSULTAZIONE, "GDB", "vs=", App.GB.pagina);
            }
            else
            {
                ViewState.getInstance().getViewState_STATIC(path.LISTACONSULTAZIONEGIORNI, "GDB", "vs=", App.GB.pagina);
            }
        }

        /// <summary>
        /// Reloads the list for App.GB.dataConsultazione each time the ListBox raises Loaded. When
        /// the query returns no table, DataContext keeps whatever it held before.
        /// </summary>
        private void listBox1_Loaded(object sender, RoutedEventArgs e)
        {
            System.Data.DataSet ds1 = consultazione.selectListaDich(App.GB.dataConsultazione);
            if (ds1.Tables.Count == 0) return;
            // caricaAttrezziPerduti always returns a set with exactly one table, so the check
            // below passes whenever this line is reached.
            System.Data.DataSet attrNew = caricaAttrezziPerduti(ds1);
            if (attrNew.Tables.Count != 0)
                listBox1.DataContext = attrNew;
        }

        /// <summary>
        /// Copies the first table's rows into a new six-column table and inserts the loss rows. The
        /// columns are added by name only, so every value is stored as a string. Example: input
        /// Partenza 10, Operazione di Pesca 11, Sbarco 12, where the gear query for 11 yields a GE
        /// and selectAttrezzoPerduto(11, GE) returns a row. The output is Partenza 10, Operazione
        /// di Pesca 11, Perdita Attrezzo 11, Sbarco 12, and each row keeps its COD_INVIO and times.
        /// </summary>
        private System.Data.DataSet caricaAttrezziPerduti(System.Data.DataSet ds)
        {
            System.Data.DataSet ds2 = new System.Data.DataSet();

            System.Data.DataTable devicesTable = new System.Data.DataTable();
            devicesTable.Columns.Add("PROGR");
            devicesTable.Columns.Add("COD_INVIO");
            devicesTable.Columns.Add("TABELLA");
            devicesTable.Columns.Add("ORA_RICHIESTA");
            devicesTable.Columns.Add("ORA_INVIO");
            devicesTable.Columns.Add("CONFERMA_INVIO");

            foreach(System.Data.DataRow dr in ds.Tables[0].Rows)
            {
                string PROGR = dr["PROGR"].ToString();
                string COD_INVIO = dr["COD_INVIO"].ToString();
                string ORA_RICHIESTA = dr["ORA_RICHIESTA"].ToString();
                string ORA_INVIO = dr["ORA_INVIO"].ToString();
                string CONFERMA_INVIO = dr["CONFERMA_INVIO"].ToString();
                string TIPO = dr["TABELLA"].ToString();

                if ("Operazione di Pesca".Equals(TIPO))
                {
                    // The fishing row is added before the lookup so that a loss row, if there is
                    // one, lands directly after it and the source order is kept.
                    devicesTable.Rows.Add(PROGR, COD_INVIO, TIPO, ORA_RICHIESTA, ORA_INVIO, CONFERMA_INVIO);

                    DL_MV2JFGEA fgea = new DL_MV2JFGEA();
                    System.Data.DataSet ds4 = fgea.selectAttrezziPesca(PROGR);

                    // Only the first row of the gear query is used, so only that row's GE is
                    // checked for a loss record.
                    if (ds4.Tables[0].Rows.Count > 0)
                    {
                        string GE = ds4.Tables[0].Rows[0]["GE"].ToString();

                        DL_MV2JFGLS fgls = new DL_MV2JFGLS();
                        System.Data.DataSet dsP = fgls.selectAttrezzoPerduto(PROGR, GE);
                        if (dsP.Tables.Count != 0)
                        {
                            if (dsP.Tables[0].Rows.Count != 0)
                                devicesTable.Rows.Add(PROGR, COD_INVIO, "Perdita Attrezzo", ORA_RICHIESTA, ORA_INVIO, CONFERMA_INVIO);
                        }

                    }
                }
                else
                    devicesTable.Rows.Add(PROGR, COD_INVIO, TIPO, ORA_RICHIESTA, ORA_INVIO, CONFERMA_INVIO);
            }

            ds2.Tables.Add(devicesTable);


            return ds2;
        }



        /// <summary>
        /// Enables consulta once any item is selected. Nothing here disables it again, so
        /// consulta_Click still has to handle a null selection.
        /// </summary>
        private void listBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listBox1.SelectedIndex > -1)
            {
                consulta.IsEnabled = true;
            }
        }
    }
}
