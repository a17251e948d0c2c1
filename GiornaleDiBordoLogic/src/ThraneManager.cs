/*
 * Drives a Thrane satellite terminal over a serial port to send one outbound message per cycle and
 * confirm whether it was delivered. A ThranetTimer repeatedly calls TransmitMessage, which acts as
 * a state machine on msgStat. From notransmission it checks the terminal (login and signal). From
 * mustInitiateTransmission it reads the transmit log, picks the satellite's LES and SAC codes,
 * uploads the text and issues the transmit command. From sending or sendingverify it polls the log
 * for a new row and records the outcome through GestoreMessaggi. All serial traffic goes through
 * one ThraneCOMManager, cm, which StartDialog or ReStartDialog must have opened.
 * TentativiEsecuzioneFase counts retries in the current phase.
 */
using System;
using System.IO.Ports;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Timers;

namespace GiornaleBordoWinServ
{
    /// <summary>
    /// Last known terminal state, filled in by the BuildSt_*_Response parsers and read by the
    /// availability check and the transmit state machine; flussiOut holds the outbound record whose
    /// outcome is being tracked.
    /// </summary>
    public class ThraneData
    {
        public string SoftWareVersion;
        public string SerialNumber;

        public string MobileNumber;
        public string PreferredOcean;
        public bool LoggedIn;
        public int SignalStrength;
        /// <summary>
        /// Replaced on every successful ST -T parse; holds the rows of the terminal's transmit log
        /// as last read.
        /// </summary>
        public List<LogRow> LogRows;
        public FlussiOut flussiOut;
    }

    /// <summary>
    /// One parsed row of the ST -T transmit log; dtTime plus NumRef form the key used to tell new
    /// rows from rows already seen.
    /// </summary>
    public  class LogRow
    {
        public string Les;
        public DateTime dtTime;
        public int Bytes;
        public ThraneMessageStatus Status;
        // waiting, sending, pending, notdeliv, acknowk, deliver, cleared, failed, noinfo
        public string NumRef;
    }

    /// <summary>
    /// TransmitMessage runs on the timer thread and shares msgStat, Tdata, cm and the retry counter
    /// with the public methods, so these fields carry the whole transmission state between ticks.
    /// </summary>
    public class ThraneManager
    {
        private GestoreMessaggi gestoreMessaggi;

        public string MessageToSend { get; set; }
        /// <summary>
        /// Created by StartTimer; TransmitMessage disables and re-enables its timer, so StartTimer
        /// must run before the first tick.
        /// </summary>
        private ThranetTimer stm;
        public int TimerIntervall { get; set; }
        private System.Exception lastException;
        /// <summary>
        /// Phase of the transmit state machine; TransmitMessage moves it among notransmission,
        /// sending and sendingverify, and acts on mustInitiateTransmission.
        /// </summary>
        public ServiceTrasmissionStatus msgStat;
        public DateTime LastSyncTime { get; set; }
        public bool positionRequested { get; set; }

        /// <summary>
        /// Satellite number parsed from ST -N, or -1 when it could not be read; used as the key
        /// into ThraneSaTSacTable and ThraneSaTLesTable.
        /// </summary>
        public int ActualSatNum;
        /// <summary>
        /// LES code to SAC code map, built in the constructor into the two satellite-number tables
        /// below.
        /// </summary>
        public Hashtable ThraneSacLesTable;
        public Hashtable ThraneSaTSacTable;
        public Hashtable ThraneSaTLesTable;

        private ThraneCOMManager cm;
        private ThraneMessageManager msgMan;

        public ThraneData Tdata;
        /// <summary>
        /// Set only by VerifyIfIsThraneAvailable, which clears it at the start of each check and
        /// sets it again only when every check passes.
        /// </summary>
        public  bool IsAvailable;
        /// <summary>
        /// Retry counter for the current phase; every phase gives up and returns to notransmission
        /// once it exceeds DllSettings.ThraneMaxTentativiEsecuzioneFase.
        /// </summary>
        public int TentativiEsecuzioneFase;
        // variabili della comunicazione seriale
        private String mPortName;
        /// <summary>
        /// Serial settings stored by StartDialog so that ReStartDialog can reopen the port with the
        /// same values.
        /// </summary>
        private StopBits mstopBit;            //  Setting for stopBits read/write         Tablet
        private int mbaudRate;                //  Setting for BaudRate read/write         Tablet
        private int mdataBits;                //  Setting for DataBits read/write         Tablet
        private Handshake mhandShake;         //  Setting for Handshake read/write        Tablet
        private Parity mparity;               //  Setting for Parity read/write           Tablet

        private int mreadTimeout;             //  Timeout for read                        Tablet
        private int mwriteTimeout;            //  Timeout for write                       Tablet

        private int mTxDelay;                 //  Wait until port is settled down. 
        //  Use this to prevent crashes (cable related)
        //  and to give your device time to respond. 
        //  Optional: set 0

        private string midTablet;             //  Identificativo del tablet da utilizzare.
        //  serve per verificare se dobbiamo effettuare una richiesta di posizione.

        public bool FirstTimeIsAvailable;
        /// <summary>
        /// Row count of the log at the moment the pre-transmission snapshot was taken.
        /// </summary>
        private int LastGoodNumRowsInLog;
        DateTime LastTransmittedMessageTime;
        /// <summary>
        /// Keys ("yyMMddHHmm" of dtTime plus NumRef) of every log row present just before
        /// transmitting; rows whose key is missing here are treated as produced by the new
        /// transmission.
        /// </summary>
        private Hashtable MessageKeys;

        /// <summary>
        /// Reads the terminal's transmit log into Tdata.LogRows and returns true only when the ST
        /// -T reply was read and parsed. Before sending ST -T it sends Enter and then reads up to
        /// two more times, so that stale output does not mix into the reply; if data is still
        /// arriving on the second drain read it gives up.
        /// </summary>
        public bool GetStatusLog()
        {
            try
            {
                SendEnter_command_and_clear_buffer();
                string[] vs = null;
                // The first read only empties the buffer; any count other than -1 is accepted.
                int esito = ReadRoWs(ref vs);
                if (esito == -1)
                {
                    GlobalRoutines.WriteEventErrorMessage("Antenna Thrane:Errore in lettura preventiva in fase di GetStatusLog " + lastException.Message);
                    return false;
                }
                // A second read should find nothing; a positive count means the terminal is still
                // emitting output.
                esito = ReadRoWs(ref vs);
                if (esito > 0)
                {
                    // sono stati letti dati inaspettati
                    GlobalRoutines.WriteEventWarningMessage("Antenna Thrane:Sono stati letti dati inaspettati in fase di GetStatusLog " + vs[0]);
                    esito = ReadRoWs(ref vs);
                    if (esito == -1)
                    {
                        GlobalRoutines.WriteEventErrorMessage("Antenna Thrane:Errore in lettura in fase di GetStatusLog " + lastException.Message);
                        return false;
                    }
                    if (esito > 0)
                    {
                        // Output kept coming after two drain reads, so the ST -T reply could not
                        // be isolated.
                        return false;
                    }
                }
                if (SendST_T_command() < 0)
                {
                    GlobalRoutines.WriteEventErrorMessage("Antenna Thrane:Errore in scrittura del comando ST -T in fase di GetStatusLog " + lastException.Message);
                    return false;
                }
                // Waits before reading so the terminal has time to print the whole log.
                Thread.Sleep(DllSettings.ThraneInfraCommandWaitTime);
                // The reply is lowercased and its space runs collapsed, because BuildSt_T_Response
                // splits on single spaces and reads columns by position.
                esito = ReadRoWsToLowerAndCompacted(ref vs);
                if (esito >= 0)
                {
                    return BuildSt_T_Response(vs);
                }
            }
            catch (Exception ex)
            {
                lastException = ex;
                GlobalRoutines.WriteEventErrorMessage("Antenna Thrane:Errore in GetStatus " + lastException.Message);
                return false;
            }
            return false;
        }
        
        /// <summary>
        /// Timer callback that advances the transmission one step per tick according to msgStat.
        /// The timer is disabled on entry and re-enabled in finally, so a slow serial exchange
        /// cannot overlap the next tick, and every early return still restarts polling.
        /// </summary>
        public void TransmitMessage(Object source, ElapsedEventArgs e)
        {
            stm.mTimer.Enabled = false;
            try
            {
                if (msgStat == ServiceTrasmissionStatus.notransmission)
                {
                    // With nothing to send, each tick only refreshes IsAvailable; some other
                    // component sets msgStat to mustInitiateTransmission.
                    TentativiEsecuzioneFase = 0;
                    VerifyIfIsThraneAvailable();
                    return;
                }
                if (msgStat == ServiceTrasmissionStatus.mustInitiateTransmission)
                {
                    // The counter rises once per tick in this phase, so with a maximum of 3 ticks
                    // 1 to 3 may retry and tick 4 (counter 4) gives up on any failure.
                    TentativiEsecuzioneFase++;
                    if (!GetStatusLog())
                    {
                        if (TentativiEsecuzioneFase > DllSettings.ThraneMaxTentativiEsecuzioneFase)
                        {
                            TentativiEsecuzioneFase = 0;
                            msgStat = ServiceTrasmissionStatus.notransmission;
                            return;
                        }
                        // A failed log read reopens the serial port and clears the prompt before
                        // the next tick tries again.
                        ReStartDialog();
                        SendEnter_command_and_clear_buffer();
                        Thread.Sleep(DllSettings.ThraneInfraCommandWaitTime/2);
                        return;
                    }

                    if (GlobalVariables.MustStop) return;
                    // Snapshot of the log before transmitting: the newest row time and a key for
                    // every row, so the sending phase can tell which rows are new.
                    Hashtable hk = new Hashtable();
                    DateTime lastDate = DateTime.MinValue;
                    foreach (LogRow lr in Tdata.LogRows)
                    {
                        if (lr.dtTime > lastDate) lastDate = lr.dtTime;
                        // The key has minute resolution, so two rows with the same minute and
                        // NumRef share one entry and the later one overwrites the earlier.
                        hk[lr.dtTime.ToString("yyMMddHHmm") + lr.NumRef] = lr;
                        // A row still in progress (or acknowledged when confirmation is requested)
                        // means an earlier transmission is not finished; the tick leaves without
                        // sending and still counts as a try.
                        if ((lr.Status == ThraneMessageStatus.sending) || (lr.Status == ThraneMessageStatus.waiting) ||
                            (lr.Status == ThraneMessageStatus.pending) || ((lr.Status == ThraneMessageStatus.acknowl) && (DllSettings.ThraneConfirmRequest))
                            || (lr.Status == ThraneMessageStatus.conreq))
                        {
                            if (TentativiEsecuzioneFase > DllSettings.ThraneMaxTentativiEsecuzioneFase)
                            {
                                TentativiEsecuzioneFase = 0;
                                msgStat = ServiceTrasmissionStatus.notransmission;
                                return;
                            }
                            // abbiamo richiesto la spedizione di un messaggio lo abbiamo spedito ma ancora non abbiamo avuto conferma
                            // di spedizione, e non abbiamo ultimato il messaggio precedente
                            GlobalRoutines.WriteEventWarningMessage("E' stata richiesta la spedizione di un messaggio ma ancora si è in attesa" + Environment.NewLine + 
                                                                    "del termine di un messaggio precedente; num. ref:" + lr.NumRef);
                            // io aspetto che finisca l'elaborazione precedente e non faccio niente,
                            return;
                        }
                    }
                    // Recorded only when no row is in progress, just before the send steps begin.
                    LastGoodNumRowsInLog = Tdata.LogRows.Count;
                    LastTransmittedMessageTime = lastDate;
                    MessageKeys = hk;

                    // A negative result means the satellite number could not be read; the port is
                    // reopened before the next try.
                    if (GetSatellite() < 0)
                    {
                        //aggiorno log e notifico errore in trasmissione
                        if (TentativiEsecuzioneFase > DllSettings.ThraneMaxTentativiEsecuzioneFase)
                        {
                            TentativiEsecuzioneFase = 0;
                            
                            msgStat = ServiceTrasmissionStatus.notransmission;
                            return;
                        }
                        ReStartDialog();
                        GlobalRoutines.WriteEventErrorMessage("Impossibile rilevare il satellite" );
                        return;
                    }
                        
                    // SAC and LES come from the constructor-built tables keyed by ActualSatNum; an
                    // empty string means that satellite has no entry.
                    string sac = GetSacFromSat();
                    if (string.IsNullOrEmpty(sac))
                    {
                        if (TentativiEsecuzioneFase > DllSettings.ThraneMaxTentativiEsecuzioneFase)
                        {
                            
                            TentativiEsecuzioneFase = 0;
                            msgStat = ServiceTrasmissionStatus.notransmission;
                            return;
                        }
                        GlobalRoutines.WriteEventErrorMessage("Errore in rilevazione codice SAC");
                        return;    
                    }
                    string les = GetLesFromSat();
                    if (string.IsNullOrEmpty(les))
                    {
                        if (TentativiEsecuzioneFase > DllSettings.ThraneMaxTentativiEsecuzioneFase)
                        {
                            TentativiEsecuzioneFase = 0;
                            msgStat = ServiceTrasmissionStatus.notransmission;
                            return;
                        }
                        GlobalRoutines.WriteEventErrorMessage("Errore in rilevazione codice LES");
                        return;
                    }
                    if (GlobalVariables.MustStop) return;
                    Thread.Sleep(DllSettings.ThraneInfraCommandWaitTime); 
                    // Sends DE before the upload; a failed write reopens the port and retries on
                    // the next tick.
                    if (SendDE_command() < 0)
                    {
                        if (TentativiEsecuzioneFase > DllSettings.ThraneMaxTentativiEsecuzioneFase)
                        {
                            TentativiEsecuzioneFase = 0;
                            msgStat = ServiceTrasmissionStatus.notransmission;
                            return;
                        }
                        ReStartDialog();
                        GlobalRoutines.WriteEventErrorMessage("Errore in invio Delete File");
                        return;
                    }
                    Thread.Sleep(DllSettings.ThraneInfraCommandWaitTime);
                    if (GlobalVariables.MustStop) return;

                    // Uploads MessageToSend to the terminal as GDBMSG.TXT, which the TX command
                    // below then transmits.
                    if (SendTR_command(MessageToSend) < 0)
                    {
                        if (TentativiEsecuzioneFase > DllSettings.ThraneMaxTentativiEsecuzioneFase)
                        {
                            TentativiEsecuzioneFase = 0;
                            msgStat = ServiceTrasmissionStatus.notransmission;
                            return;
                        }
                        ReStartDialog();
                        GlobalRoutines.WriteEventErrorMessage("Errore in invio comando TR");
                        return;        
                    }
                    // The upload succeeded, so the counter restarts at zero for the sending phase.
                    TentativiEsecuzioneFase = 0;
                    Thread.Sleep(DllSettings.ThraneInfraCommandWaitTime);
                    if (GlobalVariables.MustStop) return;
                    // Both outcomes move on to polling the log: sending when the TX write
                    // succeeded, sendingverify when it failed, and both states are handled the
                    // same way on later ticks.
                    if (SendTX_command(les, sac, DllSettings.ThraneConfirmRequest) > -1)
                    {
                        msgStat = ServiceTrasmissionStatus.sending;
                        GlobalRoutines.WriteEventInfoMessage("Inviato messaggio via antenna Thrane, id invio:" + Tdata.flussiOut.ID_INVIO.ToString().PadLeft(6,'0'));
                        
                    }
                    else
                    {
                        msgStat = ServiceTrasmissionStatus.sendingverify;
                        GlobalRoutines.WriteEventInfoMessage(" Errore nel comando transmit via antenna Thrane, id invio:" + Tdata.flussiOut.ID_INVIO.ToString().PadLeft(6, '0'));
                    }
                    Thread.Sleep(DllSettings.ThraneInfraCommandWaitTime);
                    return;
                }
                // Polls the log after TX until a row not in MessageKeys reaches a final status, or
                // the retry limit ends the phase.
                if ((msgStat == ServiceTrasmissionStatus.sending) || (msgStat ==ServiceTrasmissionStatus.sendingverify))
                {
                    
                    // Here the counter is checked before it is incremented, unlike in the initiate
                    // phase.
                    if (!GetStatusLog())
                    {
                        if (TentativiEsecuzioneFase > DllSettings.ThraneMaxTentativiEsecuzioneFase)
                        {
                            TentativiEsecuzioneFase = 0;
                            msgStat = ServiceTrasmissionStatus.notransmission;
                            return;
                        }
                        TentativiEsecuzioneFase++;
                        SendEnter_command_and_clear_buffer();
                        Thread.Sleep(DllSettings.ThraneInfraCommandWaitTime);
                        return;
                    }
                    // An empty log carries no outcome yet and counts as one try.
                    if (Tdata.LogRows.Count == 0)
                    {
                        if (TentativiEsecuzioneFase > DllSettings.ThraneMaxTentativiEsecuzioneFase)
                        {
                            TentativiEsecuzioneFase = 0;
                            msgStat = ServiceTrasmissionStatus.notransmission;
                            return;
                        }
                        TentativiEsecuzioneFase++;
                        Thread.Sleep(DllSettings.ThraneInfraCommandWaitTime);
                        return;
                    }
                    Thread.Sleep(DllSettings.ThraneInfraCommandWaitTime);
                    if (GlobalVariables.MustStop) return;
                    bool newStuffInLogWindow = false;
                    // Only rows absent from the pre-transmission snapshot are examined, and the
                    // first new row with a final status decides the result.
                    foreach (LogRow lr in Tdata.LogRows)
                    {
                        string testKey = lr.dtTime.ToString("yyMMddHHmm") + lr.NumRef;
                        if (!MessageKeys.ContainsKey(testKey) )
                        {
                            newStuffInLogWindow = true;
                            // Failure statuses: the attempt count is incremented in the database,
                            // the outbound record is dropped from Tdata, and the machine returns
                            // to idle.
                            if (
                                (lr.Status == ThraneMessageStatus.cleared) ||
                                (lr.Status == ThraneMessageStatus.reject) ||
                                (lr.Status == ThraneMessageStatus.notdelv) ||
                                (lr.Status == ThraneMessageStatus.failed) ||
                                (lr.Status == ThraneMessageStatus.noinfo) 
                                )
                            {
                                //aggiorno log e notifico errore in trasmissione
                                GlobalRoutines.WriteEventErrorMessage("Il messaggio " + lr.NumRef + " non è stato spedito");
                                try
                                {
                                    gestoreMessaggi.OpenConnection();
                                    GlobalVariables.LastException = new Exception("Il messaggio (numero riferimento Thrane" + lr.NumRef + ") non è stato spedito ID_INVIO: " + Tdata.flussiOut.ID_INVIO.ToString());
                                    int numTentativi=gestoreMessaggi.IncrementaTentativi(Tdata.flussiOut.IR, Tdata.flussiOut.ID_INVIO);
                                    // Past DllSettings.MaxTentativi, a note naming the message and
                                    // its last status is appended to GlobalVariables.InfoMessage
                                    // through AddMax with an 8192 limit.
                                    if (numTentativi > DllSettings.MaxTentativi)
                                    {
                                        GlobalVariables.InfoMessage = GlobalRoutines.AddMax(Environment.NewLine + "Raggiunti " + numTentativi.ToString() + " numero di tentativi per il messaggio id:" + Tdata.flussiOut.ID_INVIO.ToString() +
                                            Environment.NewLine + "ultimo errore per questo id:", GlobalVariables.InfoMessage, 8192, true);
                                        GlobalVariables.InfoMessage = GlobalRoutines.AddMax(Environment.NewLine + " Spedizione via Antenna Thrane:" + lr.Status.ToString() + Environment.NewLine, GlobalVariables.InfoMessage, 8192, true);
                                    }
                                }
                                catch (Exception exx)
                                {
                                    lastException = exx;
                                    GlobalVariables.InfoMessage = GlobalRoutines.AddMax(Environment.NewLine + " Spedizione via Antenna Thrane errore:" + exx.Message + Environment.NewLine, GlobalVariables.InfoMessage, 8192, true);
                                }
                                finally
                                {
                                    gestoreMessaggi.CloseConnection();
                                }
                                // Cleared only on the failure path; the success path below leaves
                                // flussiOut set.
                                Tdata.flussiOut = null;
                                TentativiEsecuzioneFase = 0;
                                msgStat = ServiceTrasmissionStatus.notransmission;
                                return;
                            }
                            // Success is deliver, or acknowl when no confirmation was requested;
                            // the record is then marked transmitted with its IR, ID_INVIO,
                            // DATA_INVIO and TIPO_TRASPORTO.
                            if ((lr.Status == ThraneMessageStatus.deliver) || ((lr.Status == ThraneMessageStatus.acknowl) && (!DllSettings.ThraneConfirmRequest)))
                            {
                                try
                                {
                                    gestoreMessaggi.OpenConnection();
                                    gestoreMessaggi.SetTrasmesso(Tdata.flussiOut.IR, Tdata.flussiOut.ID_INVIO, Tdata.flussiOut.DATA_INVIO, Tdata.flussiOut.TIPO_TRASPORTO);
                                }
                                catch (Exception ex)
                                {
                                    GlobalRoutines.WriteEventErrorMessage("Errore in aggiornamento flusso:" + Tdata.flussiOut.ID_INVIO.ToString() + " messaggio:" + ex.Message);
                                }
                                finally
                                {
                                    gestoreMessaggi.CloseConnection();
                                }
                                TentativiEsecuzioneFase = 0;
                                msgStat = ServiceTrasmissionStatus.notransmission;
                                return;
                            }
                        }
                    }
                    // A new row still in progress sets newStuffInLogWindow and adds no try, so the
                    // phase keeps polling until a final status appears; only ticks with no new
                    // rows count toward the limit.
                    if (!newStuffInLogWindow)
                    {
                        if (TentativiEsecuzioneFase > DllSettings.ThraneMaxTentativiEsecuzioneFase)
                        {
                            TentativiEsecuzioneFase = 0;
                            msgStat = ServiceTrasmissionStatus.notransmission;
                            return;
                        }
                        TentativiEsecuzioneFase++;
                        Thread.Sleep(DllSettings.ThraneInfraCommandWaitTime);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalVariables.LastException = ex;
                GlobalRoutines.WriteEventErrorMessage("Errore in Transmitmessage nto flusso:" + ex.Message);
            }
            finally
            {
                // Runs on every exit path, including the early returns above and caught
                // exceptions.
                stm.mTimer.Enabled = true;
            }
        }
        
        /// <summary>
        /// Returns the SAC code for ActualSatNum, or an empty string when the satellite is unknown
        /// or the lookup throws; callers treat empty as failure.
        /// </summary>
        private string GetSacFromSat()
        {
            try
            {
                if (!ThraneSaTSacTable.ContainsKey(ActualSatNum)) return "";
                return (string)ThraneSaTSacTable[ActualSatNum];
            }
            catch(Exception ex)
            {
                GlobalVariables.LastException = ex;
                return "";
            }
        }

        /// <summary>
        /// Same lookup as GetSacFromSat but returns the LES code, which is the original table key.
        /// </summary>
        private string GetLesFromSat()
        {
            try
            {
                if (!ThraneSaTLesTable.ContainsKey(ActualSatNum)) return "";
                return (string)ThraneSaTLesTable[ActualSatNum];
            }
            catch (Exception ex)
            {
                GlobalVariables.LastException = ex;
                return "";
            }
        }


        /// <summary>
        /// Sets IsAvailable to true only when, in order, the port is open, ST -C reports logged in,
        /// and ST -S reports a signal of at least DllSettings.ThraneMinimumSignalStrength. Any
        /// exception reopens the port so the next tick starts from a fresh connection.
        /// </summary>
        public void VerifyIfIsThraneAvailable()
        {

                 IsAvailable = false;
                 try
                 {
                     // devo verificare lo stato del dispositivo Thrane
                     Logger.Log("inizio VerifyIfIsThraneAvailable");
                     if (cm == null)
                     {
                         // A port that failed to open earlier is retried here; if it fails again
                         // the check ends with IsAvailable false.
                         if (ReStartDialog() != 0) return;
                     }
                     Logger.Log("SendEnter_command_and_clear_buffer prima");
                     SendEnter_command_and_clear_buffer();
                     Logger.Log("SendEnter_command_and_clear_buffer dopo");
                     if (GlobalVariables.MustStop) return;
                     string[] vs = null;
                     Logger.Log("SendST_C_command prima");
                     if (SendST_C_command() < 0)
                     {
                         GlobalRoutines.WriteEventErrorMessage("Antenna Thrane:Errore in scrittura del comando ST -C in fase di analisi della disponibilità del dispositivo " + lastException.Message);
                         return;
                     }
                     Logger.Log("SendST_C_command dopo");
                     if (GlobalVariables.MustStop) return;
                     // A failed read leaves the previous Tdata values, but IsAvailable is already
                     // false.
                     if (ReadRoWsToLowerAndCompacted(ref vs) < 0) return;
                     BuildSt_C_Response(vs);
                     if (!Tdata.LoggedIn) return;
                     Logger.Log("SendST_S_command prima");
                     if (SendST_S_command() < 0)
                     {
                         GlobalRoutines.WriteEventErrorMessage("Antenna Thrane:Errore in scrittura del comando ST -S in fase di analisi della disponibilità del dispositivo " + lastException.Message);
                         return;
                     }
                     Logger.Log("SendST_S_command dopo");
                     if (GlobalVariables.MustStop) return;
                     Thread.Sleep(DllSettings.ThraneInfraCommandWaitTime); 
                     if (ReadRoWsToLowerAndCompacted(ref vs) < 0) return;
                     BuildSt_S_Response(vs);
                     // BuildSt_S_Response sets -1 when no signal line is found, so a missing reply
                     // fails this test.
                     if (Tdata.SignalStrength < DllSettings.ThraneMinimumSignalStrength) return;
                    
                     Logger.Log("ThraneAvailable");
                     IsAvailable = true;
                     GlobalRoutines.WriteEventInfoMessage("************* ANTENNA THRANE DISPONIBILE ***********************" );
                     // Sent only on the first successful check after construction, then followed
                     // by Enter to clear the reply.
                     if (FirstTimeIsAvailable)
                     {
                         FirstTimeIsAvailable = false;
                         SendSET_FD_1_command();
                         Logger.Log("inviato se fd 1");
                         SendEnter_command_and_clear_buffer();
                     }
                 }
                 catch (Exception)
                 {
                     // errore di comunicazione quindi resetto la comunicazione al primo ciclo
                     // possibile.
                     IsAvailable = false;
                     ReStartDialog();
                 }
        }

        /// <summary>
        /// Returns ActualSatNum parsed from the ST -N reply, or -1 on any read or write failure or
        /// when no satellite number was found. It empties pending output the same way GetStatusLog
        /// does, with up to two reads, before sending the command.
        /// </summary>
        public int GetSatellite()
        {
            string[] vs = null;
            //pulisco il buffer
            int esito = ReadRoWs(ref vs);

            if (esito == -1)
            {
                GlobalRoutines.WriteEventErrorMessage("Antenna Thrane:Errore in lettura in fase di GetSatellite " + lastException.Message);
                return -1;
            }
            if (esito > 0)
            {
                // sono stati letti dati inaspettati
                GlobalRoutines.WriteEventWarningMessage("Antenna Thrane:Sono stati letti dati inaspettati in fase di GetSatellite " + vs[0]);
                // cerco di ripulire
                esito = ReadRoWs(ref vs); // ne faccio 2 di ricerche
                if (esito == -1)
                {
                    GlobalRoutines.WriteEventErrorMessage("Antenna Thrane:Errore in lettura in fase di GetSatellite " + lastException.Message);
                    return -1;
                }
                if (esito > 0)
                {
                    // non ci sono comunque riuscito
                    return -1;
                }
                // altrimenti prosegui
            }
            if (SendST_N_command() < 0)
            {
                GlobalRoutines.WriteEventErrorMessage("Antenna Thrane:Errore in scrittura del comando ST -N in fase di GetSatellite " + lastException.Message);    
                return -1;
            }
            if (GlobalVariables.MustStop) return -1;
            // The reply is read before the pause and the Enter, so the Enter only clears the
            // output that follows and is not part of what gets parsed.
            esito = ReadRoWsToLowerAndCompacted(ref vs);
            Thread.Sleep(DllSettings.ThraneInfraCommandWaitTime/ 2);
            SendEnter_command_and_clear_buffer();
            if (esito >= 0)
            {
                BuildSt_N_Response(vs);
                return ActualSatNum;
            }
            return -1;
        }


        /// <summary>
        /// Opens a new connection with the settings stored by StartDialog (or the constructor
        /// defaults if StartDialog never ran), closing any existing one first. Returns 0 on
        /// success; on failure it returns 1 and leaves cm null, which makes
        /// VerifyIfIsThraneAvailable retry on the next idle tick.
        /// </summary>
        public int ReStartDialog()
        {
            try
            {
                msgMan = new ThraneMessageManager();

                if (cm != null) cm.Close();

                cm = new ThraneCOMManager();
                if (cm.Init(mPortName, mstopBit, mbaudRate, mdataBits, mhandShake, mparity, mreadTimeout, mwriteTimeout, mTxDelay) != 0)
                {
                    throw new Exception(cm.lastExecptionMessage());
                }
            }
            catch (Exception ex)
            {
                cm = null;
                lastException = ex;
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Stores the interval before creating the timer because ThranetTimer.Start reads
        /// TimerIntervall when it builds the timer; returns 0 on success and 1 on an exception.
        /// </summary>
        public int StartTimer(int Intervall)
        {
            try
            {
                TimerIntervall = Intervall;
                stm = new ThranetTimer();
                stm.Start(this);
            }
            catch (Exception ex)
            {
                lastException = ex;
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Stores the serial settings for later reconnects and opens the port; returns 0 on
        /// success, or 1 with cm left null.
        /// </summary>
        public int StartDialog(String PortName, StopBits stopBit,int baudRate, int dataBits,Handshake handShake,Parity parity, int readTimeout,int writeTimeout,int TxDelay, string idTablet)
        {
            Logger.Log("StartDialog");
            mPortName = PortName;
            mstopBit = stopBit;
            mbaudRate = baudRate;
            mdataBits = dataBits;
            mhandShake = handShake;
            mparity = parity;
            mreadTimeout = readTimeout;
            mwriteTimeout = writeTimeout;
            mTxDelay =TxDelay;
            midTablet =idTablet;
            try
            {
                msgMan = new ThraneMessageManager(); ;
                cm = new ThraneCOMManager();
                if (cm.Init(PortName, stopBit, baudRate, dataBits, handShake, parity, readTimeout, writeTimeout, TxDelay) != 0)
                {
                    throw new Exception(cm.lastExecptionMessage());
                }
            }
            catch (Exception ex)
            {
                Logger.Log("cm settato a null");
                cm = null; 
                lastException = ex;
                return 1;
            }
            return 0;    
        }

        /// <summary>
        /// Stops the timer, pauses 3 seconds, then closes the port; returns 1 if any step throws,
        /// for example when the timer was never started, and then leaves cm null without closing
        /// it.
        /// </summary>
        public int CloseDialog()
        {
            try
            {
                stm.Stop();
                Thread.Sleep(3000);
                if (cm.Close() != 0) throw new Exception(cm.lastExecptionMessage());
            }
            catch (Exception ex)
            {
                cm = null;
                lastException = ex;
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Message of the last exception recorded by this class, or an empty string when there is
        /// none.
        /// </summary>
        public string lastExecptionMessage()
        {
            if (lastException != null) return lastException.Message;
            return "";
        }

        /// <summary>
        /// Sets the idle state and the default serial settings, and builds the satellite-number
        /// lookups from the shared LES-to-SAC table.
        /// </summary>
        public ThraneManager()
        {
            FirstTimeIsAvailable =true;
            TentativiEsecuzioneFase=0;
            IsAvailable = false;
            LastGoodNumRowsInLog = -1;
            LastTransmittedMessageTime = DateTime.MinValue;
            ThraneSacLesTable=GlobalForDllLogic.ThraneSacLesTable;
            ThraneSaTSacTable = new Hashtable();
            ThraneSaTLesTable = new Hashtable();
            foreach (string v in ThraneSacLesTable.Keys)
            {
                // The first character of each LES key is parsed as the satellite number, for
                // example key "112" with value "X" gives SAC table [1]="X" and LES table
                // [1]="112". Keys that share a first digit overwrite each other in whatever order
                // the Hashtable returns them, and a key whose first character is not a digit
                // throws here.
                ThraneSaTSacTable[Convert.ToInt32(v.Substring(0, 1))] = ThraneSacLesTable[v];
                ThraneSaTLesTable[Convert.ToInt32(v.Substring(0, 1))] = v;

            }
            Tdata = new ThraneData();
            Tdata.LogRows = new List<LogRow>();
            Tdata.flussiOut = null;
            msgStat = ServiceTrasmissionStatus.notransmission;
            lastException =null;
            cm=null;
            // Timer interval in milliseconds; StartTimer replaces it.
            TimerIntervall = 3000;
            mPortName = "";
            mstopBit = StopBits.None;            //  Setting for stopBits read/write         Tablet
            mbaudRate = 4800;                //  Setting for BaudRate read/write         Tablet
            mdataBits = 8;                //  Setting for DataBits read/write         Tablet
            mhandShake = Handshake.RequestToSend;         //  Setting for Handshake read/write        Tablet
            mparity = Parity.None;               //  Setting for Parity read/write           Tablet

            mreadTimeout = 500;             //  Timeout for read                        Tablet
            mwriteTimeout = 500;            //  Timeout for write                       Tablet

            mTxDelay = 1;                 //  Wait until port is settled down. 
            //  Use this to prevent crashes (cable related)
            //  and to give your device time to respond. 
            //  Optional: set 0

            midTablet = "";             //  Identificativo del tablet da utilizzare.
            //  serve per verificare se dobbiamo effettuare una richiesta di posizione.
            MessageToSend = "";
            gestoreMessaggi = new GestoreMessaggi(DllSettings.ConnectionString);
			positionRequested=false;
        }

        private DateTime DateTimeMessaggioInviato { get; set; }	

        /// <summary>
        /// The Send*_command methods write a fixed command from ThraneMessageManager and return
        /// cm.Write's result, which callers treat as failed when negative; cm must already be open.
        /// </summary>
        public int SendST_C_command()
        {

           return cm.Write(msgMan.st_c_command);
        }
        public int SendSET_FD_1_command()
        {

            return cm.Write(msgMan.se_fd_1_command);
        }
        public int SendST_S_command()
        {
 
            return cm.Write(msgMan.st_s_command);
        }

        public int SendST_N_command()
        {

            return cm.Write(msgMan.st_n_command);
        }

        public int SendST_T_command()
        {

            return cm.Write(msgMan.st_t_command);
        }

        public int SendDE_command()
        {
            return cm.Write(msgMan.de_command);
        }

        /// <summary>
        /// Writes a header announcing the length of the message plus one, then the message itself,
        /// stopping if the header write fails. For example, a 20-character message gives "tr
        /// GDBMSG.TXT -b 21".
        /// </summary>
        public int SendTR_command(string messaggio)
        {
            int esito = cm.Write(Encoding.UTF8.GetBytes("tr GDBMSG.TXT -b " + (messaggio.Length + 1).ToString() + "\r\n"));
            if (esito < 0) return esito;
            return cm.Write(messaggio);
        }

        /// <summary>
        /// For les "L", sac "S" and confirm true the line is "tx GDBMSG.TXT -c L -s 0 -t 6 -l 0 -e
        /// S -n -v"; with confirm false the " -v" is left out.
        /// </summary>
        public int SendTX_command(string Les, string Sac, bool confirm)
        {
            string confAct =" -v";
            if (!confirm) confAct = "";
            return cm.Write(Encoding.UTF8.GetBytes("tx GDBMSG.TXT -c " + Les + " -s 0 -t 6 -l 0 -e " + Sac + " -n" + confAct + "\r\n"));
        }

    /// <summary>
    /// Sends Enter, waits, then reads and discards all pending output, so callers use it to resync
    /// with the terminal. A last line other than ":" is only logged and is not reported to the
    /// caller.
    /// </summary>
    public void SendEnter_command_and_clear_buffer()
        {
            cm.Write(msgMan.enter_command);
            Thread.Sleep(DllSettings.ThraneInfraCommandWaitTime);
            string[] vs = null;
            ReadRoWs(ref vs);
            if ((vs == null) || (vs.Length == 0) || (vs[vs.Length - 1].Trim() != ":"))
            {
                GlobalRoutines.WriteEventErrorMessage("enter command failed");
            }
        }

        /// <summary>
        /// Rebuilds Tdata.LogRows from a lowercased, space-compacted ST -T reply and returns true
        /// when the "tx log" header was found. Rows start after that header; lines starting with
        /// "les" or "---" are skipped, and a line containing "entries" ends parsing. If parsing
        /// throws, the previous rows are restored; if the header is missing, LogRows stays as the
        /// new empty list and the method returns false.
        /// </summary>
        public bool BuildSt_T_Response(string[] vs)
        {
            List<LogRow> logRowsPrecedenti = Tdata.LogRows; // salvo comunque i dati precedenti
            try
            {
                Tdata.LogRows = new List<LogRow>();
                bool startReadingLogs = false;
                string loggato = "";
                for (int i = 0; i < vs.Length; i++)
                {
                    loggato+=vs[i] + Environment.NewLine; 
                    if (vs[i].IndexOf("tx log") > -1)
                    {
                        // risposta comando ST -T
                        startReadingLogs = true;
                    }
                    else
                    {
                        if (startReadingLogs)
                        {
                            // A line shorter than three characters throws here and sends the parse
                            // to the catch block.
                            string ss = vs[i].Substring(0, 3); // prendo i primi tre caratteri
                            if ((ss != "les") && (ss != "---"))
                            {
                                if (vs[i].IndexOf("entries") > -1)
                                {
                                    break;
                                }
                                else
                                {
                                    // dato di cui voglio il parse
                                    LogRow elem = new LogRow();
                                    // Fixed single-space columns: 0 LES, 4 and 5 date and time, 6
                                    // bytes, 9 status, 10 reference; a shorter row throws and
                                    // fails the whole parse.
                                    string[] vsRow = vs[i].Split(' ');
                                    elem.Les = vsRow[0];
                                    elem.Bytes = Convert.ToInt32(vsRow[6]);
                                    string sstatus = vsRow[9].ToLower();
                                    // A status word not listed leaves Status at the enum's default
                                    // value.
                                    if (sstatus == "waiting") elem.Status = ThraneMessageStatus.waiting;
                                    else if (sstatus == "sending") elem.Status = ThraneMessageStatus.sending;
                                    else if (sstatus == "pending") elem.Status = ThraneMessageStatus.pending;
                                    else if (sstatus == "notdelv") elem.Status = ThraneMessageStatus.notdelv;
                                    else if (sstatus == "acknowl") elem.Status = ThraneMessageStatus.acknowl;
                                    else if (sstatus == "conreq") elem.Status = ThraneMessageStatus.conreq;
                                    else if (sstatus == "deliver") elem.Status = ThraneMessageStatus.deliver;
                                    else if (sstatus == "reject") elem.Status = ThraneMessageStatus.reject;
                                    else if (sstatus == "cleared") elem.Status = ThraneMessageStatus.cleared;
                                    else if (sstatus == "failed") elem.Status = ThraneMessageStatus.failed;
                                    else if (sstatus == "noinfo") elem.Status = ThraneMessageStatus.noinfo;
                                    elem.NumRef = vsRow[10];
                                    // Date and time are joined with a space and must match
                                    // DllSettings.StatusReportDataFormat exactly, or the whole
                                    // parse fails.
                                    elem.dtTime = DateTime.ParseExact(vsRow[4] + " " + vsRow[5], DllSettings.StatusReportDataFormat, null);
                                    Tdata.LogRows.Add(elem);
                                }
                            }

                        }
                    }
                }
                GlobalRoutines.WriteEventInfoMessage("***** STATUS LOG THRANE *****" + Environment.NewLine + loggato + Environment.NewLine);
                if (!startReadingLogs)
                {
                    GlobalRoutines.WriteEventErrorMessage("I dati da analizzare non sono quelli della risposta al comando ST -T");
                    return false; 
                }
            }
            catch (Exception ex)
            {
            Tdata.LogRows=logRowsPrecedenti;
            lastException = ex;
            GlobalRoutines.WriteEventErrorMessage("Antenna Thrane:Errore in parse della risposta al comando ST -T " + lastException.Message);
            return false;
            }
            return true;

        }

        /// <summary>
        /// Resets login, version, serial and mobile number, then fills them from the ST -C reply by
        /// word position; a line with too few words leaves that field at its reset value.
        /// </summary>
        public void BuildSt_C_Response(string[] vs)
        {
            Tdata.LoggedIn = false;
            Tdata.SoftWareVersion = "";
            Tdata.SerialNumber = "";
            Tdata.MobileNumber = "";
            foreach (string s in vs)
            {
                string[] vis = s.Split(' ');
                if (vis[0].IndexOf("software") >= 0)
                {
                    try
                    {
                        Tdata.SoftWareVersion = vis[2];
                    }
                    catch { }
                }
                else if (vis[0].IndexOf("synchronization") >= 0)
                {
                    try
                    {
                        Tdata.SerialNumber = vis[6];
                    }
                    catch { }
                }
                else if (vis[0].IndexOf("logged") >= 0)
                {
                    try
                    {
                        // Logged in only when the fourth word contains "yes"; a line that is too
                        // short also counts as not logged in.
                        if (vis[3].IndexOf("yes") >= 0) Tdata.LoggedIn = true;
                    }
                    catch
                    {
                        Tdata.LoggedIn = false;
                    }
                    try
                    {
                        Tdata.MobileNumber = vis[7];
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Reads the signal level as the single digit after the first character of the fourth word
        /// on the "signal" line, so a token "(4)" gives 4. Without a matching line, or when that
        /// character is not a digit, the level stays -1.
        /// </summary>
        public void BuildSt_S_Response(string[] vs)
        {
            Tdata.SignalStrength = -1;
            foreach (string s in vs)
            {
                string[] vis = s.Split(' ');
                if (vis[0].IndexOf("signal") >= 0)
                {
                    try
                    {
                        Tdata.SignalStrength = Convert.ToInt32(vis[3].Substring(1, 1));
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Finds the line whose first word contains "choose" and whose third word contains "les",
        /// then reads the satellite number from the first character of the next line, so a next
        /// line of " 3 ..." gives 3. With no such line, or no digit there, ActualSatNum is -1.
        /// </summary>
        public void BuildSt_N_Response(string[] vs)
        {
            // cerco il codice LES 
            ActualSatNum = -1;
            string actstr = "";
            for (int i = 0; i < vs.Length; i++)
            {
                string[] vis = vs[i].Split(' ');
                if (vis.Length > 2)
                {
                    if ((vis[0].IndexOf("choose") >= 0) && (vis[2].IndexOf("les") >= 0))
                    {
                        if (vs.Length > i + 1)
                        {
                            actstr = vs[i + 1];
                            break;
                        }
                    }
                }
            }
            try
            {
                ActualSatNum = Convert.ToInt32(actstr.Trim().Substring(0, 1));
            }
            catch
            {
                ActualSatNum = -1;
            }
        }

        
        /// <summary>
        /// Returns -1 with vs null when the port read fails; otherwise it returns cm.Read's result,
        /// where a positive value means data was received, with the bytes split into lines by
        /// GetRows.
        /// </summary>
        public int ReadRoWs(ref string[] vs)
        {
           vs = null;
           byte[] b = null;
           int esito = cm.Read(ref b);
           if (esito < 0) return -1;
           vs = GlobalRoutineForDlllogic.GetRows(b);
           return esito;
        }

        /// <summary>
        /// Trims and lowercases each line, then repeats the double-space replacement until none is
        /// left, so "LES  12   a" becomes "les 12 a". Lines are changed only when the read returned
        /// a positive count.
        /// </summary>
        public int ReadRoWsToLowerAndCompacted(ref string[] vs)
        {
            int esito = ReadRoWs(ref vs);
            if (esito > 0)
            {
                for (int i = 0; i < vs.Length; i++)
                {
                    string actStr = vs[i].Trim();
                    actStr = actStr.ToLower();
                    for (; actStr.IndexOf("  ") > -1; actStr = actStr.Replace("  ", " ")) ;
                    vs[i] = actStr;
                }
            }
            return esito;
        }

        /// <summary>
        /// Same normalisation on an existing array without reading, except that lines are not
        /// trimmed.
        /// </summary>
        public void RoWsToLowerAndCompacted(ref string[] vs)
        {
            for (int i = 0; i < vs.Length; i++)
            {
                string actStr = vs[i];
                actStr = actStr.ToLower();
                for (; actStr.IndexOf("  ") > -1; actStr = actStr.Replace("  ", " ")) ;
                vs[i] = actStr;
            }

        }

        private enum ThraneMessageType
        {
            richiestaDiSincronizzazione,
            rispostaAllaRichiestaDiSincronizzazione,
            richiestaDatiDiPosizione,
            localAcknowledge,
            RAremoteAcknowledge,
            richMsgDaCentroPescaORemoteAckFromLes,
            BTmessaggioDalCentroPesca,
            logbookAcknowledge
        }

    }

    /// <summary>
    /// Wraps a System.Timers.Timer whose Elapsed event calls TransmitMessage on a thread-pool
    /// thread every TimerIntervall milliseconds until Stop disposes it.
    /// </summary>
    public class ThranetTimer
        {
            public System.Timers.Timer mTimer;
            public bool InElab;

            public void Start(ThraneManager thraneManager)
            {
                try
                {
                    mTimer = new System.Timers.Timer();
                    mTimer.AutoReset = true;
                    // AutoReset stays true, so repeated ticks depend on TransmitMessage
                    // re-enabling the timer in its finally block after disabling it on entry.
                    mTimer.Elapsed += new ElapsedEventHandler(thraneManager.TransmitMessage);
                    mTimer.Interval = thraneManager.TimerIntervall;
                    mTimer.Enabled = true;
                }
                catch (Exception)
                {
                    mTimer.Enabled = false;
                }
                    
            }

            /// <summary>
            /// Stops and disposes the timer; a tick already running may still finish after this
            /// returns.
            /// </summary>
            public void Stop()
            {
                try
                {
                    mTimer.Stop();
                    mTimer.Dispose();
                }
               catch (Exception)
                {
                    mTimer.Enabled = false;
                }
            }
        }
    
    }
