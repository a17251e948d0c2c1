/*
 * Lists the declarations already sent for the trip and lets the user open one for correction. On
 * load, the sent declarations are read and aggiungiAttrezziPerduti inserts an extra "Perdita
 * Attrezzo" row after each fishing operation that has lost gear recorded. Selecting a row enables
 * the main view's Continua button. Continua dispatches on the row's TABELLA text, marks the record
 * through updateCOR, recomputes App.GB.tonnoRosso from that record and opens the matching edit
 * view. The state shared through App.GB is the code of the record being corrected, the tuna flag
 * and the correzione flag.
 */
#pragma warning disable CS0105
using elneTo.dataLayer;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
#pragma warning restore CS0105

namespace elneTo.components
{
    /// <summary>
    /// Interaction logic for UserControlListaDichiarazioniCOR.xaml
    /// </summary>
    public partial class UserControlListaDichiarazioniCOR : UserControl
    {
        /// <summary>
        /// Data access used only to read the sent declarations in listBox1_Loaded.
        /// </summary>
        DL_CONSULTAZIONE consultazione = new DL_CONSULTAZIONE();

        public UserControlListaDichiarazioniCOR()
        {
            InitializeComponent();

            ((Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);

            elneTo.core.Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazioni inviate", "CORREGGI", "");
        }

        public void MessageHandler(string message)
        {
            switch (message)
            {
                // "Continua" starts the correction of the selected row, and "Indietro" returns to
                // the operations view.
                case "Continua":

                    Continua();

                    break;

                case "Indietro":

                    Indietro();

                    break;

                case "Aux":
                    break;

                case "Unload":
                    if (App.GB.paginaPadre != null)
                        ((Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Column 0 of the selected row holds the record code, which is PROGR in the table built by
        /// aggiungiAttrezziPerduti.
        /// </summary>
        private void Continua()
        {
            DataRowView rowSelected = listBox1.SelectedItem as DataRowView;

            if (rowSelected != null)
            {
                string tabella;
                tabella = rowSelected["TABELLA"].ToString();

                // Sea positions are refused before the confirmation prompt. Answering No also
                // leaves with nothing changed.
                if (tabella.Equals("Posizione in Mare"))
                {
                    MessageBoxEx.Show("La Posizione in Mare non è modificabile", "Correzione", MessageBoxButton.OK, MessageBoxImage.Information, TextAlignment.Center, "", "", "");
                    return;
                }

                if (MessageBoxEx.Show("Si intende procedere con la correzione della dichiarazione selezionata?\nOccorrerà effettuare un nuovo Invio.", "Correzione", MessageBoxButton.YesNo, MessageBoxImage.Question, TextAlignment.Center, "", "", "") == MessageBoxResult.No)
                    return;

                // Each branch follows the same order: store the code in its App.GB field, call
                // updateCOR on the matching table, derive the tuna flag from that record, then
                // navigate. The TABELLA values differ, so at most one branch runs.
                if (tabella.Equals("Partenza"))
                {
                    App.GB.codicePartenza = rowSelected[0].ToString();

                    businessLayer.Utility.updateCOR(App.GB.codicePartenza, App.GB.tabellaPartenza);

                    App.GB.tonnoRosso = businessLayer.Utility.isTonnoRosso(App.GB.codicePartenza, App.GB.tabellaPartenza) ? "1" : "0";

                    elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.PARTENZA, "GDB", "vs=", App.GB.pagina);
                }
                // Fishing operations also copy the code into progressivoPescata, and the tuna flag
                // read back from the record chooses between the tuna and ordinary edit views.
                if (tabella.Equals("Operazione di Pesca"))
                {
                    App.GB.codicePescata = rowSelected[0].ToString();
                    App.GB.progressivoPescata = App.GB.codicePescata;

                    businessLayer.Utility.updateCOR(App.GB.codicePescata, App.GB.tabellaPesca);

                    App.GB.tonnoRosso = businessLayer.Utility.isTonnoRosso(App.GB.codicePescata, App.GB.tabellaPesca) ? "1" : "0";

                    if (App.GB.tonnoRosso.Equals("1"))
                        elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.MODIFICAPESCATATONNOROSSO, "GDB", "vs=", App.GB.pagina);
                    else
                        elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.MODIFICAPESCATA, "GDB", "vs=", App.GB.pagina);
                }
                if (tabella.Equals("Notifica Preventiva di Rientro"))
                {
                    App.GB.codiceNotificaPreventiva = rowSelected[0].ToString();

                    businessLayer.Utility.updateCOR(App.GB.codiceNotificaPreventiva, App.GB.tabellaNotificaRientro);

                    App.GB.tonnoRosso = businessLayer.Utility.isTonnoRosso(App.GB.codiceNotificaPreventiva, App.GB.tabellaNotificaRientro) ? "1" : "0";

                    elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.NOTIFICAPREVENTIVA, "GDB", "vs=", App.GB.pagina);
                }
                if (tabella.Equals("Sbarco"))
                {
                    App.GB.codiceSbarco = rowSelected[0].ToString();

                    businessLayer.Utility.updateCOR(App.GB.codiceSbarco, App.GB.tabellaSbarco);

                    App.GB.tonnoRosso = businessLayer.Utility.isTonnoRosso(App.GB.codiceSbarco, App.GB.tabellaSbarco) ? "1" : "0";

                    elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.SBARCO, "GDB", "vs=", App.GB.pagina);
                }
                if (tabella.Equals("Rientro"))
                {
                    App.GB.codiceRientro = rowSelected[0].ToString();

                    businessLayer.Utility.updateCOR(App.GB.codiceRientro, App.GB.tabellaRientro);

                    App.GB.tonnoRosso = businessLayer.Utility.isTonnoRosso(App.GB.codiceRientro, App.GB.tabellaRientro) ? "1" : "0";

                    elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.RIENTRO, "GDB", "vs=", App.GB.pagina);
                }
                // As with fishing operations, the tuna flag read back from the record selects
                // which transfer view opens.
                if (tabella.Equals("Trasferimento"))
                {
                    App.GB.codiceTrasferimento = rowSelected[0].ToString();

                    businessLayer.Utility.updateCOR(App.GB.codiceTrasferimento, App.GB.tabellaTrasferimento);

                    App.GB.tonnoRosso = businessLayer.Utility.isTonnoRosso(App.GB.codiceTrasferimento, App.GB.tabellaTrasferimento) ? "1" : "0";

                    if (App.GB.tonnoRosso.Equals("1"))
                        elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.TRASFERIMENTOTONNO, "GDB", "vs=", App.GB.pagina);
                    else
                        elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.TRASFERIMENTO, "GDB", "vs=", App.GB.pagina);
                }
                if (tabella.Equals("Rigetto"))
                {
                    App.GB.codiceRigetto = rowSelected[0].ToString();

                    businessLayer.Utility.updateCOR(App.GB.codiceRigetto, App.GB.tabellaRigetto);

                    App.GB.tonnoRosso = businessLayer.Utility.isTonnoRosso(App.GB.codiceRigetto, App.GB.tabellaRigetto) ? "1" : "0";

                    elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.LISTASPECIERIGETTO, "GDB", "vs=", App.GB.pagina);
                }
                if (tabella.Equals("Notifica Preventiva di Trasferimento"))
                {
                    App.GB.codiceNotificaTrasferimento = rowSelected[0].ToString();

                    businessLayer.Utility.updateCOR(App.GB.codiceNotificaTrasferimento, App.GB.tabellaNotificaTraferimento);

                    App.GB.tonnoRosso = businessLayer.Utility.isTonnoRosso(App.GB.codiceNotificaTrasferimento, App.GB.tabellaNotificaTraferimento) ? "1" : "0";

                    elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.NOTIFICATRASFERIMENTO, "GDB", "vs=", App.GB.pagina);
                }
                if (tabella.Equals("Trasbordo"))
                {
                    App.GB.codiceTrasbordo = rowSelected[0].ToString();

                    businessLayer.Utility.updateCOR(App.GB.codiceTrasbordo, App.GB.tabellaTrasbordo);

                    App.GB.tonnoRosso = businessLayer.Utility.isTonnoRosso(App.GB.codiceTrasbordo, App.GB.tabellaTrasbordo) ? "1" : "0";

                    elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.TRASBORDO, "GDB", "vs=", App.GB.pagina);
                }

                // Uses the ordinary transfer table with its own code field, and always opens the
                // tuna transfer view.
                if (tabella.Equals("Trasferimento Tonno Rosso"))
                {
                    App.GB.codiceTrasferimentoTonnoRosso = rowSelected[0].ToString();

                    businessLayer.Utility.updateCOR(App.GB.codiceTrasferimentoTonnoRosso, App.GB.tabellaTrasferimento);

                    App.GB.tonnoRosso = businessLayer.Utility.isTonnoRosso(App.GB.codiceTrasferimentoTonnoRosso, App.GB.tabellaTrasferimento) ? "1" : "0";

                    elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.TRASFERIMENTOTONNO, "GDB", "vs=", App.GB.pagina);
                }
                // These rows come from aggiungiAttrezziPerduti and carry the same PROGR as their
                // fishing operation. So the fishing table is marked, and the lost-gear list opens.
                if (tabella.Equals("Perdita Attrezzo"))
                {
                    App.GB.codicePescataPerdita = rowSelected[0].ToString();

                    businessLayer.Utility.updateCOR(App.GB.codicePescataPerdita, App.GB.tabellaPesca);

                    App.GB.tonnoRosso = businessLayer.Utility.isTonnoRosso(App.GB.codicePescataPerdita, App.GB.tabellaPesca) ? "1" : "0";

                    elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.LISTAPERDITAATTREZZI, "GDB", "vs=", App.GB.pagina);
                }

                // Set whenever the user confirms, even if TABELLA matched none of the cases above.
                App.GB.correzione = true;
            }
            else
                MessageBoxEx.Show("Selezionare una dichiarazione", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
        }

        /// <summary>
        /// Returns to the operations view without changing any App.GB code.
        /// </summary>
        private void Indietro()
        {
            elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
        }

        private void listBox1_Loaded(object sender, RoutedEventArgs e)
        {
            // The expanded copy built by aggiungiAttrezziPerduti, not the raw result, is bound to
            // the list.
            DataSet ds = consultazione.selectListaDichichiarazioniInviateTrip();

            DataSet ds2 = aggiungiAttrezziPerduti(ds);

            if (ds2.Tables.Count != 0)
                listBox1.DataContext = ds2;
        }

        /// <summary>
        /// Copies PROGR, COD_INVIO, TABELLA and DA_TI from the first table, keeping the input
        /// order. A fishing operation with gear info gets its own row. When selectAttrezzoPerduto
        /// also finds rows for its first gear code GE, a second row follows with the same values
        /// and TABELLA set to "Perdita Attrezzo". For example, an operation with PROGR 7 and lost
        /// gear yields 7/"Operazione di Pesca" then 7/"Perdita Attrezzo".
        /// </summary>
        private DataSet aggiungiAttrezziPerduti(DataSet ds)
        {
            DataSet dsReturn = new DataSet();
            DataTable dsTable = new DataTable();

            dsTable.Columns.Add("PROGR");
            dsTable.Columns.Add("COD_INVIO");
            dsTable.Columns.Add("TABELLA");
            dsTable.Columns.Add("DA_TI");

            foreach (DataRow dtRow in ds.Tables[0].Rows)
            {
                string progr = dtRow["PROGR"].ToString(), cod_invio = dtRow["COD_INVIO"].ToString(), tabella = dtRow["TABELLA"].ToString(), da_ti;

                da_ti = dtRow["DA_TI"].ToString();

                if ("Operazione di Pesca".Equals(tabella))
                {
                    // If the query fails, estraiAttrezzoPescata returns an empty DataSet with no
                    // tables, and the operation is listed without its lost gear.
                    DataSet pesca = estraiAttrezzoPescata(progr);

                    if (pesca.Tables.Count != 0 && pesca.Tables[0].Rows.Count != 0)
                    {
                        dsTable.Rows.Add(progr, cod_invio, tabella, da_ti);

                        DL_MV2JFGEA attrezzi = new DL_MV2JFGEA();

                        DataSet att = attrezzi.selectAttrezziPesca(progr);

                        // Only the GE of the first gear row is checked for loss.
                        string ge = att.Tables[0].Rows[0]["GE"].ToString();

                        DL_MV2JFGLS fgls = new DL_MV2JFGLS();

                        DataSet attrezzoPerduto = fgls.selectAttrezzoPerduto(progr, ge);

                        if (attrezzoPerduto.Tables.Count != 0)
                        {
                            if (attrezzoPerduto.Tables[0].Rows.Count != 0)
                                dsTable.Rows.Add(progr, cod_invio, "Perdita Attrezzo", da_ti);
                        }
                    }
                    else
                    {
                        // Without gear info the operation is still listed, just without a
                        // lost-gear row.
                        dsTable.Rows.Add(progr, cod_invio, tabella, da_ti);
                    }

                }
                else
                    dsTable.Rows.Add(progr, cod_invio, tabella, da_ti);
            }

            dsReturn.Tables.Add(dsTable);

            return dsReturn;
        }

        private DataSet estraiAttrezzoPescata(string progr)
        {

            DataSet ds = new DataSet();

            try
            {
                DL_MV2JFGEA dlFGEA = new DL_MV2JFGEA();
                ds = dlFGEA.infoAttrezzoPescata(progr);
            }
            catch (Exception)
            {
                // Shown once for each fishing operation whose lookup throws, since this method
                // runs per such row.
                MessageBoxEx.Show("Errore durante il recupero dell' attrezzo utilizzato durante l'Operazione di Pesca.", "Dichiarazioni inviate",
                           MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            return ds;
        }

        /// <summary>
        /// Enables Continua once a row is selected; nothing in this method disables it again.
        /// </summary>
        private void listBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listBox1.SelectedIndex > -1)
            {
                ((Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
            }
        }
    }
}
