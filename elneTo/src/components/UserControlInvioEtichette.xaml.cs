/*
 * A WPF view sends the prepared labels when the main view issues "Continua". It first checks that
 * there are labels to send. Then, in one SQL Server CE transaction on the flows database, it
 * inserts an outgoing flow record and its XML message and commits, and afterwards it marks the
 * labels as sent. On any exception it rolls back if still open and deletes the flow by its id. In
 * every case it closes the connection and returns to the operations view.
 */
using elneTo.core;
using elneTo.dataLayer;
using elneTo.Resources;
using System;
using System.Windows;
using System.Windows.Controls;

namespace elneTo.components
{
    public partial class UserControlInvioEtichette : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Data access for the outgoing flow, used for the insert, the message, the sent flag and
        /// the cleanup.
        /// </summary>
        private DL_FLUSSI_OUT flussi = new DL_FLUSSI_OUT();

        public UserControlInvioEtichette()
        {
            InitializeComponent();
            ((elneTo.Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            // The Continue button is enabled here because sending starts from the main view's
            // "Continua" command.
            elneTo.core.Webpart.SetupPagina(true, false, false, true, false, false, "", "Invio Etichette", "INVIO", "");
            ((elneTo.Views.MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
        }

        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
                this.Invio();
            }
            else if (message == "Indietro")
            {
                this.Indietro();
            }
            else if (message == "Aux")
            {
                return;
            }
            else if (message == "Unload")
            {
                if (App.GB.paginaPadre != null) ((elneTo.Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                return;
            }
        }

        private void Indietro()
        {
            ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
        }

        private void Invio()
        {
            string idInvio = "";
            // The connection opens before the check, so the early return below still runs the
            // finally block, which closes it and navigates away.
            System.Data.SqlServerCe.SqlCeConnection cnFlussi = new System.Data.SqlServerCe.SqlCeConnection(App.GB.connstrFlussi);
            cnFlussi.Open();
            System.Data.SqlServerCe.SqlCeTransaction tran = null;
            try
            {
                DL_MV2J_ETI etichette = new DL_MV2J_ETI();

                if (!etichette.etichetteDaInviare())
                {
                    MessageBoxEx.Show("Non sono presenti etichette da inviare, o tutte le etichette sono già state inviate", "Invio etichette", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
                    return;
                }
                // The transaction starts only after labels are known to exist.
                tran = cnFlussi.BeginTransaction();
                System.Data.SqlServerCe.SqlCeCommand cmdFlussi = cnFlussi.CreateCommand();
                cmdFlussi.Transaction = tran;


                // The flow type is "1" when ir equals the demo value and "0" otherwise.
                String tipoa = "0";
                if (App.GB.ir.Equals(App.GB.irDemo))
                    tipoa = "1";
                // The returned id links the flow record, its XML message and the later sent flag.
                idInvio = flussi.insert(App.GB.gpsLocalTimeCompleta, tipoa, "2", App.GB.gpsLocalTimeCompleta, App.GB.ir, tran, cnFlussi);
                string messaggio = elneTo.businessLayer.Flussi.CreaXmlMessaggioEtichetta(idInvio);
                flussi.inserisciMessaggio(idInvio, messaggio, tran, cnFlussi);
                tran.Commit(System.Data.SqlServerCe.CommitMode.Immediate);
                // Clearing tran after the commit means a failure in the flag update skips the
                // rollback. The catch block still deletes the flow by idInvio.
                tran = null;
                flussi.aggiornaFlagInvioEtichette(idInvio);
            }
            catch (Exception ex)
            {
                if (tran != null) tran.Rollback();
                // idInvio is still "" if the failure came before the insert returned.
                flussi.deleteByIdInvio(idInvio);
                MessageBoxEx.Show("Errore nella procedura di invio del messaggio, riprovare più tardi.\n Errore:" + ex.ToString(), "Invio etichette", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center, "", "", "");
            }
            finally
            {
                cnFlussi.Close();
                ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
            }
        }
    }
}
