/*
 * Drives the sending of declarations. invio_Click saves the inspection choice, builds a PDF
 * preview, shows it in the embedded or external reader and asks the user to confirm. For a
 * departure in derogation it also checks a dynamic whitelist before calling Invio, which stores
 * the outgoing message in a database transaction. Invio reports its result through the
 * invioEseguito field, which invio_Click reads right after the call to decide whether to update
 * notification flags and move to the operations view. Commands from the main view arrive through
 * MessageHandler, and aggiornamentoGrafica dims the controls and shows an alert while long steps
 * run.
 */
using System;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using elneTo;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.businessLayer;
using elneTo.Views;
using elneTo.pdf;

namespace elneTo.components
{
    public partial class UserControlInvio : UserControl
    {
        /// <summary>
        /// Shared by Invio for the insert, message, code update and cleanup calls on the outgoing
        /// flow tables.
        /// </summary>
        DL_FLUSSI_OUT flussi = new DL_FLUSSI_OUT();
        elneTo.businessLayer.Api update = new elneTo.businessLayer.Api();
        /// <summary>
        /// Reset to false at the start of each Invio and set to true only after the commit and the
        /// send-code update have both succeeded.
        /// </summary>
        private bool invioEseguito = false;


        public UserControlInvio()
        {
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false, false, false, false, false, "","Invio Dichiarazioni","","");

            // The alert strip stays hidden until aggiornamentoGrafica is called with mode.start.
            alertBorder.Visibility = Visibility.Hidden;
        }

        public void MessageHandler(string message)
        {
            // "Continua" is ignored here because sending starts only from the invio button.
            if (message == "Continua") { }
            else if (message == "Indietro") { Indietro(); }
            else if (message == "Aux") { return; }
            else if (message == "Unload")
            {
                // On unload the handler is detached from the parent page's message source, if
                // there is one, so this control stops receiving commands.
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
            }
        }


        /// <summary>
        /// Opens the PDF in the embedded viewer as a modal dialog. On any exception it turns off
        /// the embedded reader for the session. It then falls back to the default Windows
        /// application for .pdf, or opens the diagnostics documents window when no default
        /// application is found.
        /// </summary>
        private void VisualizzaPDFInterno(string pdfFile)
        {
            try
            {
                Log.LogWrite("file:" + pdfFile, Log.logType.debug, "", "");
                elneTo.browser.UserWindowPdf w = new elneTo.browser.UserWindowPdf("file:" + pdfFile, false);
                w.ShowDialog(); 
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nella visualizzazione del file con il lettore interno.\n\nErr. :  " + ex.Message.ToString(), "Invio", MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center, "", "", "");

                string AppDefault = Utility.GetDefaultApp(".pdf");

                // Cleared before the fallback, so later sends in invio_Click go straight to
                // VisualizzaPDFEsterno.
                App.GB.usaLettorePDFEmbedded = false;
                if (!string.IsNullOrEmpty(AppDefault))
                {
                    MessageBoxEx.Show("Il lettore interno è stato disattivato, si proverà ad aprire il documento con il lettore PDF di default di Windows " + AppDefault, "Lettura documento", MessageBoxButton.OK, MessageBoxImage.Asterisk, TextAlignment.Center, "", "", "");
                    VisualizzaPDFEsterno(pdfFile);
                }
                else
                {
                    MessageBoxEx.Show("Il lettore interno è stato disattivato, impossibile trovare un lettore PDF di default di Windows.\nInstallare il lettore esterno dalla sezione 'Documenti' nelle impostazioni di Diagnostica di Giornale di Bordo.", "Lettura documento", MessageBoxButton.OK, MessageBoxImage.Asterisk, TextAlignment.Center, "", "", "");
                    UserViewDiagnostica ResultsWindow = new UserViewDiagnostica(App.GlobalData.tabDiagnostica.documenti);
                    ResultsWindow.ShowDialog();
                }
            }
        }


        /// <summary>
        /// Launches the PDF by file name and blocks until the started process exits, so the
        /// confirmation question in invio_Click comes only after the reader is closed. Errors are
        /// shown, and the diagnostics documents window is opened.
        /// </summary>
        private void VisualizzaPDFEsterno(string pdfFile)
        {
            try
            {

                var process = new Process();
                process.StartInfo.FileName = pdfFile;
                process.Start();
                process.WaitForExit();
             }
             catch (Exception ex)
             {
                 MessageBoxEx.Show("Errore nella visualizzazione del file con il lettore esterno.\n\nErr. :  " + ex.Message.ToString(), "Invio", MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center, "", "", "");

                 UserViewDiagnostica ResultsWindow = new UserViewDiagnostica(App.GlobalData.tabDiagnostica.documenti);
                 ResultsWindow.ShowDialog();
             }
        }


        private async void invio_Click(object sender, RoutedEventArgs e)
        {

            try
            {
              
                DL_MV2J_FAR farIsp = new DL_MV2J_FAR();

                // The inspection choice is saved before the preview is built, so it stays stored
                // even if the user later cancels.
                if (ispezione.IsChecked.Value)
                    farIsp.updateIspezione(true);
                else
                    farIsp.updateIspezione(false);


                UtilityPdf uPdf = new UtilityPdf(App.GB.ir, App.GB.cf, null);
                string pdfFile = null;

                // An empty returned message means there is nothing to send; otherwise pdfFile
                // holds the preview path.
                var messaggio = uPdf.generatePreview(out pdfFile);

                if (messaggio.Equals(""))
                {
                    MessageBoxEx.Show("Non sono presenti dichiarazioni da inviare, o tutte le dichiarazioni sono già state inviate.", "Invio", MessageBoxButton.OK, MessageBoxImage.Asterisk, TextAlignment.Center, "", "", "");
                }
                else
                {
                    MessageBoxResult result;

                    if (ispezione.IsChecked == true)
                    {
                        result = MessageBoxEx.Show("E stata selezionata la notifica di ’Ispezione’ in corso, continuare?", "Conferma", MessageBoxButton.YesNo, MessageBoxImage.Question, TextAlignment.Center, "", "", "");
                        if (result == MessageBoxResult.No) return;
                    }

                    // The UI is dimmed, and the user is told to close the reader before the flow
                    // continues.
                    aggiornamentoGrafica(mode.start, "Per continuare chiudere il lettore dei documenti...");

                    if (App.GB.usaLettorePDFEmbedded)
                    {
                        VisualizzaPDFInterno(pdfFile);
                    }
                    else
                    {
                        VisualizzaPDFEsterno(pdfFile);
                    }

                    aggiornamentoGrafica(mode.stop, "");

                    // Nothing is sent unless the user answers Yes after seeing the PDF.
                    result = MessageBoxEx.Show("A seguito della verifica del documento PDF, si conferma la correttezza dei dati da inviare?", "Conferma", MessageBoxButton.YesNo, MessageBoxImage.Question, TextAlignment.Center, "", "", "");
                    if (result == MessageBoxResult.Yes)
                    {
                        
                        // For a derogation departure the whitelist check must pass first; on error
                        // its message is shown and the send is abandoned with the flag left set,
                        // so the next attempt checks again.
                        if (App.GB.partenzaInDeroga)
                        {
                            aggiornamentoGrafica(mode.start, "Notifica partenza in deroga, attendere...");

                            var updateResult = await Api.VerificaPresenzaInWhiteListDinamico();

                            if (updateResult.Error)
                            {
                                aggiornamentoGrafica(mode.start, updateResult.ResultString);

                                MessageBoxEx.Show(updateResult.ResultString, "Notifica partenza", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");

                                aggiornamentoGrafica(mode.stop, "");

                                return;
                            }                            

                            aggiornamentoGrafica(mode.stop, "");

                            // Cleared only after a successful check, so a later send in the same
                            // session skips the whitelist call.
                            App.GB.partenzaInDeroga = false;
                        }

                        // Invio catches and reports its own errors; the notification flags
                        // below are updated only when queuing succeeded.
                        Invio();
                        // Invio does not throw, so this flag is the only signal that the message
                        // was queued.
                        if (!invioEseguito) return;

                        var pno = new DL_MV2J_PNO();
                        pno.updateFlagInvioNotifica();

                        var t = new DL_MV2J_PNT();
                        t.updateFlagInvioNotifica();

                        // After a successful send, the view goes to the operations page.
                        ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);

                    }
                }
              
            }
            catch (Exception ex)
            {
                // Catches failures anywhere in the flow above, including the PDF preview and the
                // whitelist call, and shows them to the user.
                MessageBoxEx.Show("Errore nell'invio.\n\nErr. :  " + ex.Message.ToString(), "Invio", MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center, "", "", "");
            }
        }


        /// <summary>
        /// Inserts a flow header row inside a transaction to get id_invio, builds the XML message
        /// for that id and inserts it. It then commits and assigns the send code. An empty XML
        /// rolls back and deletes the row by id. Any exception rolls back a still-open transaction,
        /// deletes by id and warns the user. The connection is closed in every case.
        /// </summary>
        private void Invio()
        {
            string id_invio = "";
            invioEseguito = false;
            SqlCeConnection conn = new SqlCeConnection(App.GB.connstrFlussi);
            conn.Open();
            SqlCeTransaction trans = null;
            try
            {
                trans = conn.BeginTransaction();
                SqlCeCommand com = conn.CreateCommand();
                com.Transaction = trans;
                string richiestaPuliziaDaEmailAssistenza = "0";
                // When the current value of App.GB.ir equals the demo value, the cleanup-request
                // field is written as "1" instead of "0", and the forced send is logged.
                if (App.GB.ir.Equals(App.GB.irDemo))
                {
                    richiestaPuliziaDaEmailAssistenza = "1";
                    Log.LogWrite("Conferma INVIO in forzamento per Demo DG Pesca.", Log.logType.info, "", "");
                }

                id_invio = flussi.insert(App.GB.gpsLocalTimeCompleta, richiestaPuliziaDaEmailAssistenza, "1", App.GB.gpsLocalTimeCompleta, App.GB.ir, trans, conn);
                string xmlMessaggio = Flussi.CreaXmlMessaggio(id_invio);
                if (String.IsNullOrEmpty(xmlMessaggio))
                {
                    // The delete runs after the rollback and outside the transaction, so rows that
                    // were already visible for this id are removed too.
                    trans.Rollback();
                    flussi.deleteByIdInvio(id_invio);
                    MessageBoxEx.Show("Errore nella procedura di invio del messaggio, riprovare successivamente.", "Invio", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
                    return;
                }
                flussi.inserisciMessaggio(id_invio, xmlMessaggio, trans, conn);
                trans.Commit(CommitMode.Immediate);
                // Set to null so the catch below does not try to roll back a transaction that has
                // already been committed.
                trans = null;
                // Called after commit; if assigning the code fails, the catch deletes the stored
                // message.
                flussi.aggiornaCodInvio(id_invio);
                invioEseguito = true;
            }
            catch (Exception ex)
            {
                if (trans != null) trans.Rollback();
                // If insert itself failed, id_invio is still "" and the delete is called with that
                // value.
                flussi.deleteByIdInvio(id_invio);

                MessageBoxEx.Show("Errore nella procedura di invio del messaggio, riprovare più tardi. Errore: " + ex.Message, "Invio", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            finally
            {
                // Also runs on the early return after an empty XML, so the connection is released
                // on every path.
                conn.Close();
            }
        }




        /// <summary>
        /// Picks the back destination in priority order: correction mode goes to operations. A
        /// return notification clears its flag and goes to the bluefin tuna declarations when
        /// tonnoRosso is "1", otherwise to the general declarations. A transfer notification goes
        /// to the tuna declarations, and anything else goes to BackViewState.
        /// </summary>
        private void Indietro()
        {
            if (App.GB.correzione) ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
            else if (App.GB.isDichiarazioneNotificaRientro)
            {
                App.GB.isDichiarazioneNotificaRientro = false;
                if (App.GB.tonnoRosso.Equals("1")) ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
                else ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.DICHIARAZIONI, "GDB", "vs=", App.GB.pagina);
            }
            else if (App.GB.isDichiarazioneNotificaTrasferimento) ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
            else ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina); 
        }

        private void configura_Click(object sender, RoutedEventArgs e)
        {
            ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.SETUPPORTE,"GDB", "vs=", App.GB.pagina); 
        }

        /// <summary>
        /// start sets the back button, configura and invio to half opacity and shows the alert
        /// text. stop restores full opacity and hides the alert. text only replaces the alert text.
        /// </summary>
        private void aggiornamentoGrafica(mode modo, string testo)
        {
            if (modo == mode.start)
            {
                ((MainView)App.GB.pagina).cmdIndietro.Opacity = 0.5;
                alertBorder.Visibility = Visibility.Visible;
                configura.Opacity = .5;
                invio.Opacity = .5;
                alert.Text = testo;
            }
            else if (modo == mode.stop)
            {
                ((MainView)App.GB.pagina).cmdIndietro.Opacity = 1;
                alertBorder.Visibility = Visibility.Hidden;
                configura.Opacity = 1;
                invio.Opacity = 1;
                alert.Text = testo;
            }
            else if (modo == mode.text)
            {
                alert.Text = testo; 
            }
            // An empty delegate invoked at Background priority lets pending layout and render work
            // run first, so the change is drawn before the blocking step that follows, such as
            // ShowDialog or WaitForExit.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }


        /// <summary>
        /// Selects which part of aggiornamentoGrafica runs.
        /// </summary>
        private enum mode
        {
            start,
            stop,
            text
        };

    }


}
