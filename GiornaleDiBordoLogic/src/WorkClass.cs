/*
 * Runs the service logic on a background worker thread, so Start returns at once. The worker loads
 * the settings, opens the SuperNet and Thrane serial dialogs and starts the polling timer, then
 * loops. Each signal on GlobalVariables.mrEvt runs InviaFlussi, which hands unsent FLUSSI_OUT rows
 * to the idle antenna named by their TIPO_TRASPORTO. Stop and the worker share MustStop and mrEvt;
 * the worker's finally block closes both dialogs and clears the flags however the loop ends.
 */
using System;
using System.IO.Ports;
using System.Reflection;
using System.Threading;

namespace GiornaleBordoWinServ
{
    /// <summary>
    /// Logica del servizio, caricata da InstallationManager. Start torna subito: il thread di
    /// lavoro legge le impostazioni, apre i dialoghi con le antenne SuperNet e Thrane e, a ogni
    /// segnale del timer di polling (mrEvt), passa i flussi non trasmessi all'antenna indicata
    /// dal loro TIPO_TRASPORTO.
    /// </summary>
    public class WorkClass : WorkInterface
    {
        private Thread worker;
        private GestoreMessaggi gestoreMessaggi;
        private SuperNetManager superNetManager;
        private ThraneManager thraneManager;

        public string Release
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// InStart covers the span from Start until setup ends or fails. Started is true only while
        /// the polling loop can run. The worker's finally block clears all three.
        /// </summary>
        public bool InStop { get; set; }
        public bool InStart { get; set; }
        public bool Started { get; set; }

        public void Start()
        {
            InStart = true;
            // Cleared before the thread starts; otherwise a flag left by an earlier Stop would end
            // the new loop at once.
            GlobalVariables.MustStop = false;
            worker = new Thread(Lavora);
            worker.IsBackground = true;
            worker.Start();
        }

        public void Stop()
        {
            InStop = true;
            // MustStop is set before the event, so the worker it wakes sees the flag and leaves
            // the loop instead of calling InviaFlussi.
            GlobalVariables.MustStop = true;
            GestPrincTimer.Stop();
            if (GlobalVariables.mrEvt != null)
            {
                GlobalVariables.mrEvt.Set();
            }
            if (worker != null)
            {
                // Waits at most 30 seconds for the worker's finally block to close the dialogs;
                // after that Stop returns anyway.
                worker.Join(30000);
            }
        }

        public void Suspend()
        {
        }

        public void Resume()
        {
        }

        public void ShutDown()
        {
            Stop();
        }

        public void Execute()
        {
        }

        private void Lavora()
        {
            try
            {
                DllSettings.LoadDllSettings();
                LocalData.LoadRegistry();
                gestoreMessaggi = new GestoreMessaggi(DllSettings.ConnectionString);
                string idTablet = gestoreMessaggi.GetCodiceTablet();
                // An empty port name in the settings falls back to the value GestoreMessaggi
                // reads.
                if (string.IsNullOrEmpty(DllSettings.SuperNetCOMName))
                {
                    DllSettings.SuperNetCOMName = gestoreMessaggi.GetPortaComTablet();
                }
                if (string.IsNullOrEmpty(DllSettings.ThraneCOMName))
                {
                    DllSettings.ThraneCOMName = gestoreMessaggi.GetPortaComThrane();
                }

                superNetManager = new SuperNetManager();
                // A failed open is only logged: the timer is still started and the logic runs on,
                // so Thrane flows can still be sent.
                if (superNetManager.StartDialog(DllSettings.SuperNetCOMName, Parse<StopBits>(DllSettings.SuperNetCOMStopBits), DllSettings.SuperNetCOMBaudRate,
                                                DllSettings.SuperNetCOMByteSize, Parse<Handshake>(DllSettings.SuperNetCOMHandshake), Parse<Parity>(DllSettings.SuperNetCOMParity),
                                                DllSettings.SuperNetCOMReadTimeout, DllSettings.SuperNetCOMWriteTimeout, DllSettings.SuperNetCOMDelay, idTablet) != 0)
                {
                    GlobalRoutines.WriteEventErrorMessage("SuperNet: errore in apertura della porta " + DllSettings.SuperNetCOMName + " " + superNetManager.lastExecptionMessage());
                }
                // A positive SuperNetTimeWait overrides the manager's own TimerIntervall; zero or
                // a negative value keeps the default.
                superNetManager.StartTimer(DllSettings.SuperNetTimeWait > 0 ? DllSettings.SuperNetTimeWait : superNetManager.TimerIntervall);
                // La posizione del terminale è chiesta una volta all'avvio della logica.
                superNetManager.positionRequested = true;

                try
                {
                    // The LES to SAC table must be in place before ThraneManager is created.
                    GlobalForDllLogic.ThraneSacLesTable = gestoreMessaggi.GetSaclesTable();
                    thraneManager = new ThraneManager();
                    if (thraneManager.StartDialog(DllSettings.ThraneCOMName, Parse<StopBits>(DllSettings.ThraneCOMStopBits), DllSettings.ThraneCOMBaudRate,
                                                  DllSettings.ThraneCOMByteSize, Parse<Handshake>(DllSettings.ThraneCOMHandshake), Parse<Parity>(DllSettings.ThraneCOMParity),
                                                  DllSettings.ThraneCOMReadTimeout, DllSettings.ThraneCOMWriteTimeout, DllSettings.ThraneCOMDelay, idTablet) != 0)
                    {
                        GlobalRoutines.WriteEventErrorMessage("Antenna Thrane: errore in apertura della porta " + DllSettings.ThraneCOMName + " " + thraneManager.lastExecptionMessage());
                    }
                    thraneManager.StartTimer(DllSettings.ThraneTimeWait > 0 ? DllSettings.ThraneTimeWait : thraneManager.TimerIntervall);
                }
                catch (Exception ex)
                {
                    // Any exception while starting Thrane leaves thraneManager null. InviaFlussi
                    // checks for this and skips Thrane flows, while SuperNet keeps working.
                    thraneManager = null;
                    GlobalRoutines.WriteEventErrorMessage("Antenna Thrane non avviata: " + ex.Message);
                }

                // Created before the polling timer starts, because the loop below waits on it.
                GlobalVariables.mrEvt = new ManualResetEventSlim(false);
                GestPrincTimer.Start();
                GestPrincTimer.EnableTimer();
                Started = true;
                InStart = false;
                GlobalRoutines.WriteEventInfoMessage("Logica avviata, release " + Release);

                while (!GlobalVariables.MustStop)
                {
                    // mrEvt is a manual-reset event, so it must be reset after each wake-up, or
                    // Wait would return at once on every pass. A signal that arrives during
                    // InviaFlussi stays set and causes one more round.
                    GlobalVariables.mrEvt.Wait();
                    GlobalVariables.mrEvt.Reset();
                    // Stop also sets the event, so the flag is checked again before any work.
                    if (GlobalVariables.MustStop) break;
                    InviaFlussi();
                }
            }
            catch (Exception ex)
            {
                GlobalVariables.LastException = ex;
                GlobalRoutines.WriteEventErrorMessage("Errore nella logica del servizio: " + ex.Message);
            }
            finally
            {
                // Runs after a normal stop and after a setup or loop exception: it stops the
                // timer, closes both serial dialogs and clears the state flags.
                GestPrincTimer.Stop();
                if (superNetManager != null) superNetManager.CloseDialog();
                if (thraneManager != null) thraneManager.CloseDialog();
                Started = false;
                InStart = false;
                InStop = false;
                GlobalRoutines.WriteEventInfoMessage("Logica fermata, release " + Release);
            }
        }

        /// <summary>
        /// Passa ogni flusso non trasmesso all'antenna del suo TIPO_TRASPORTO, se è libera.
        /// </summary>
        private void InviaFlussi()
        {
            try
            {
                // One connection per polling round, closed in finally even when reading or
                // updating a row fails.
                gestoreMessaggi.OpenConnection();
                foreach (FlussiOut flusso in gestoreMessaggi.GetFlussiNonTrasmessi())
                {
                    if (flusso.TIPO_TRASPORTO == TipoTrasporto.SATELLITARE_SUPERNET)
                    {
                        // Each antenna takes one flow at a time, because once a flow is assigned
                        // the status is no longer idle. With three SuperNet rows in one round, the
                        // first is taken and the other two wait for a later round.
                        if (superNetManager.msgStat != messageStatus.noMessage || superNetManager.flussiOut != null) continue;
                        flusso.DATA_INVIO = DateTime.Now;
                        // The row is marked pending in the database before the manager sees it.
                        gestoreMessaggi.SetSupernetPending(flusso.IR, flusso.ID_INVIO, flusso.DATA_INVIO, flusso.TIPO_TRASPORTO);
                        superNetManager.MessageToSend = flusso.MESSAGGIO;
                        superNetManager.flussiOut = flusso;
                        // The status is set last, after MessageToSend and flussiOut are in place.
                        superNetManager.msgStat = messageStatus.prontoPerInvio;
                    }
                    else if (flusso.TIPO_TRASPORTO == TipoTrasporto.SATELLITARE_THRANE)
                    {
                        // Skipped when Thrane failed to start, is already transmitting or is not
                        // available.
                        if (thraneManager == null || thraneManager.msgStat != ServiceTrasmissionStatus.notransmission || !thraneManager.IsAvailable) continue;
                        flusso.DATA_INVIO = DateTime.Now;
                        thraneManager.Tdata.flussiOut = flusso;
                        thraneManager.MessageToSend = flusso.MESSAGGIO;
                        thraneManager.msgStat = ServiceTrasmissionStatus.mustInitiateTransmission;
                    }
                    else continue;
                    GlobalVariables.InfoUltimaTrasmissione = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " id invio: " + flusso.ID_INVIO + " IR: " + flusso.IR + " via " + flusso.TIPO_TRASPORTO;
                }
            }
            catch (Exception ex)
            {
                GlobalVariables.LastException = ex;
                GlobalRoutines.WriteEventErrorMessage("Errore nella lettura dei flussi da inviare: " + ex.Message);
            }
            finally
            {
                gestoreMessaggi.CloseConnection();
            }
        }

        /// <summary>
        /// Case-insensitive enum parse of a setting. If the text does not match, the result is
        /// default(T), the member with value 0, and no error is raised.
        /// </summary>
        private static T Parse<T>(string valore) where T : struct
        {
            T ret;
            Enum.TryParse(valore, true, out ret);
            return ret;
        }
    }
}
