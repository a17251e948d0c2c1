/*
 * Runs a serial-port dialog with a SuperNet satellite transponder. COMManager opens the port,
 * MessageManager builds and parses the protocol frames, and a routine runs on each SupernetTimer
 * tick. StartDialog must run first: it creates msgMan and cm and stores the port settings that
 * ReStartDialog reuses after read errors. StartTimer hands this instance to SupernetTimer, and
 * CloseDialog stops the timer and closes the port. The send and read wrappers record failures in
 * lastException and return a status code instead of throwing. TimerRoutine sends a queued message
 * in one blocking sequence, while TimerRoutine2 reads one frame per tick, advances the msgStat
 * state of the message in flussiOut, sends at most one command, and updates flow status through
 * GestoreMessaggi.
 */
using System;
using System.IO.Ports;
using System.Timers;
using System.Threading;

namespace GiornaleBordoWinServ
{
    /// <summary>
    /// Holds one serial connection and one outgoing message at a time; its public properties are
    /// how the rest of the service queues a message and reads the last replies.
    /// </summary>
    public class SuperNetManager
    {
        /// <summary>
        /// Database gateway for the outgoing flows, built once with DllSettings.ConnectionString.
        /// It is opened before each status update and closed in a finally block, so a failed update
        /// still releases the connection.
        /// </summary>
        GestoreMessaggi gestoreMessaggi;
        /// <summary>
        /// Created by StartTimer. Both timer routines set stm.mTimer.Enabled to false while they
        /// work and back to true afterwards, so they rely on StartTimer having run first.
        /// </summary>
        private SupernetTimer stm;
        /// <summary>
        /// Payload for the next send. TimerRoutine treats a non-empty value as a send request,
        /// checks it as Base64 and clears it when done. TimerRoutine2 sends it as it is when
        /// msgStat is prontoPerInvio and does not clear it.
        /// </summary>
        public string MessageToSend { get; set; }

        /// <summary>
        /// Last error caught by any method here. The int-returning methods set it before returning
        /// non-zero, and the timer routines read its Message after such a return. It is not reset
        /// on success, so it can hold an older error.
        /// </summary>
        private Exception lastException;
        /// <summary>
        /// Serial wrapper. It is null until StartDialog succeeds and is set back to null when
        /// StartDialog, ReStartDialog or CloseDialog fail. Calls on a null cm throw
        /// NullReferenceException, which each wrapper's catch turns into an error return.
        /// </summary>
        private COMManager cm;
        /// <summary>
        /// Frame builder and parser bound to the tablet id. Every send and read wrapper tests it
        /// for null first and fails with a message if neither StartDialog nor ReStartDialog has
        /// created it.
        /// </summary>
        private MessageManager msgMan;

        /// <summary>
        /// StartDialog copies the port settings here so ReStartDialog can rebuild the connection
        /// with the same parameters. Until StartDialog runs, these fields hold the constructor
        /// defaults.
        /// </summary>
        private string mPortName;
        private System.IO.Ports.StopBits mstopBit;
        private int mbaudRate ;
        private int mdataBits;
        private System.IO.Ports.Handshake mhandShake;
        private System.IO.Ports.Parity mparity;
        private int mreadTimeout ;
        private int mwriteTimeout;
        private int mTxDelay;
        /// <summary>
        /// Tablet id passed to MessageManager and sent in every sync request; GestisciVecchioRA
        /// also uses it as the IR key of a flow.
        /// </summary>
        private string midTablet;

        /// <summary>
        /// Flusso che si sta inviando
        /// </summary>
        public FlussiOut flussiOut { get; set; }

        /// <summary>
        /// Tick counters for TimerRoutine2. Both grow on each tick that gets past the read and the
        /// MustStop check, and each is reset only when its own command is sent. cicliER paces ER
        /// while waiting for the RA, and cicliEC paces EC while idle.
        /// </summary>
        private int cicliER;
        private int cicliEC;


        /// <summary>
        /// indica se è in atto o meno una trasmissione sul canale
        /// </summary>
        public bool Intrasmit { get; set; }

        /// <summary>
        /// Indica se la comunicazione si trova nel ciclo di errore o meno
        /// </summary>
        public bool PreviousError { get; set; }
        /// <summary>
        /// Set by StartTimer before the SupernetTimer is started with this instance; the
        /// constructor sets it to 3000.
        /// </summary>
        public int TimerIntervall { get; set; }
        /// <summary>
        /// Istante dell'ultima sincronizzazione riuscita con il trasponder;
        /// viene utilizzato per indicare una comunicazione perduta
        /// </summary>
        public DateTime LastSyncTime { get; set; }

        /// <summary>
        /// Counts frames TimerRoutine2 failed to parse. A good frame does not reset it, so the
        /// third failure since the last reset triggers ReStartDialog and clears the count.
        /// </summary>
        int msgnonrec;
        /// <summary>
        /// Set when TimerRoutine2 parses a BT message from the centre; the command step of the same
        /// tick gives it top priority and sends the EA for lastBT.
        /// </summary>
        bool ricevutoBT;

        /// <summary>
        /// Position query flag. TimerRoutine2 clears it, together with lastBP, only when it
        /// actually sends the EP request, which happens only while msgStat is noMessage and no
        /// higher-priority command is due.
        /// </summary>
        public bool positionRequested { get; set; }
        /// <summary>
        /// Last sync response. Its ReturnCode drives both timer routines, and in TimerRoutine2 an
        /// S00 code refreshes LastSyncTime.
        /// </summary>
        public ResponseToSyncMessage LastES { get; set; }
        /// <summary>
        /// lastBP, lastLA, lastRA and lastBT hold the last frame of each type parsed by
        /// TimerRoutine2 and are replaced on each arrival. lastRA and lastBT are read again in the
        /// command step of the same tick to build the EA.
        /// </summary>
        public ResponseToPosDataMessage lastBP { get; set; }
        public LocalAcknowledge lastLA { get; set; }
        public RemoteAcknowledge lastRA { get; set; }
        public MessageFromCenter lastBT { get; set; }


        /// <summary>
        /// Data di spedizione messaggio; utilizzata per controlli di timeout su i messaggi
        /// </summary>
        private DateTime DateTimeMessaggioInviato { get; set; }



        /// <summary>
        /// Variabile di stato della comunicazione; indica che tipo di messaggi ci si aspetta
        /// </summary>
        public messageStatus msgStat { get; set; }



        /// <summary>
        /// Sets defaults only and opens no port, so StartDialog must be called before any send,
        /// read or timer routine.
        /// </summary>
        public SuperNetManager()
        {
            lastException = null;
            cm = null;
            msgMan = null;
            this.TimerIntervall = 3000;
            mPortName = "";
            mstopBit = StopBits.None;
            mbaudRate = 9200;
            mdataBits = 8;
            mhandShake = System.IO.Ports.Handshake.None;
            mparity = Parity.None;
            mreadTimeout = 500;
            mwriteTimeout = 500;
            mTxDelay = 1;
            midTablet = "";
            // LastES starts non-null, so the timer routines can read and clear its ReturnCode
            // before any sync response has arrived.
            this.LastES = new ResponseToSyncMessage();
            Intrasmit = false;
            MessageToSend = "";
            flussiOut = null;
            gestoreMessaggi = new GestoreMessaggi(DllSettings.ConnectionString);
            // Starting one hour in the past makes the link count as unsynchronised from the start
            // whenever DllSettings.SuperNetSyncTimeout is below one hour, so TimerRoutine2 can
            // send a sync request on its first command step.
            LastSyncTime = DateTime.Now.Subtract(new TimeSpan(1,0,0));
            positionRequested = false;
            lastBP = null;
            lastLA = null;
            // MinValue marks that no message is in flight; TimerRoutine2 checks its timeouts
            // against this value only while msgStat is inviato or ricevutoLA.
            DateTimeMessaggioInviato = DateTime.MinValue;
            msgStat = messageStatus.noMessage;

        }

        /// <summary>
        /// Stores the settings, creates the MessageManager and opens the port. Returns 0 on
        /// success, or 1 on any failure with the cause kept in lastException.
        /// </summary>
        public int StartDialog(string PortName,
                              StopBits stopBit,
                              int baudRate,
                              int dataBits,
                              Handshake handShake,
                              Parity parity,
                              int readTimeout,
                              int writeTimeout,
                              int TxDelay,
                              string idTablet)
        {
            mPortName = PortName;
            mstopBit = stopBit;
            mbaudRate = baudRate;
            mdataBits = dataBits;
            mhandShake = handShake;
            mparity = parity;
            mreadTimeout = readTimeout;
            mwriteTimeout = writeTimeout;
            mTxDelay = TxDelay;
            midTablet = idTablet;

            try
            {
                // msgMan is created before the port, so if the port fails to open, msgMan stays
                // set while cm is null.
                msgMan = new MessageManager(idTablet);

                cm = new COMManager();
                // Init reports failure with a non-zero result rather than by throwing; the throw
                // moves its message into the common catch.
                if (cm.Init(PortName, stopBit, baudRate, dataBits, handShake, parity, readTimeout, writeTimeout,TxDelay) != 0)
                { throw new Exception(cm.lastExecptionMessage()); }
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
        /// Rebuilds both the MessageManager and the port from the stored settings, closing the old
        /// port first. The timer routines call it after read errors and repeated parse failures. It
        /// returns 0 or 1 like StartDialog.
        /// </summary>
        public int ReStartDialog()
        {
            try
            {
                msgMan = new MessageManager(midTablet);
                if (cm != null)
                {
                    // The result of Close is ignored, so a failing close does not prevent the
                    // reopen.
                    cm.Close();
                }
                cm = new COMManager();
                if (cm.Init(this.mPortName, this.mstopBit, this.mbaudRate, this.mdataBits, this.mhandShake, this.mparity, this.mreadTimeout, this.mwriteTimeout,this.mTxDelay) != 0)
                { throw new Exception(cm.lastExecptionMessage()); }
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
        /// Records the interval and starts a new SupernetTimer bound to this instance; returns 1
        /// with lastException set if that throws.
        /// </summary>
        public int StartTimer(int Intervall)
        {
            try
            {
                this.TimerIntervall = Intervall;
                stm = new SupernetTimer();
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
        /// Stops the timer, waits, then closes the port. If any step throws or Close reports an
        /// error, it returns 1, stores the cause and sets cm to null.
        /// </summary>
        public int CloseDialog()
        {
            try
            {
                stm.Stop();
                // The three-second pause between stopping the timer and closing the port gives a
                // tick already in progress time to finish its serial calls.
                Thread.Sleep(3000);
                if (cm.Close() != 0)
                { throw new Exception(cm.lastExecptionMessage()); }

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
        /// Returns the message of the last recorded error, or an empty string if none was recorded.
        /// </summary>
        public string lastExecptionMessage()
        {
            if (lastException != null)
                return lastException.Message;
            else
                return "";
        }

        

        /// <summary>
        /// Builds the sync request (ES) for the given id and writes it, returning 0 on success or 1
        /// on failure. The reply is not read here; callers fetch it later with ReadMessage.
        /// </summary>
        public int SendSyncRequest(string id)
        {
            try
            {
                if (msgMan == null)
                    throw new Exception("MessageManager non inizializzato");

                byte[] bMessage = msgMan.SyncRequest(id);
                if (cm.Write(bMessage) != 0)
                { throw new Exception(cm.lastExecptionMessage()); }
            }
            catch (Exception ex)
            {
                lastException = ex;
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Writes the position data request (EP); a later TimerRoutine2 read picks up the BP reply
        /// and stores it in lastBP.
        /// </summary>
        public int SendPosDataRequest()
        {
            try
            {
                if (msgMan == null)
                    throw new Exception("MessageManager non inizializzato");

                byte[] bMessage = msgMan.PosDataReq();
                if (cm.Write(bMessage) != 0)
                { throw new Exception(cm.lastExecptionMessage()); }
            }
            catch (Exception ex)
            {
                lastException = ex;
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Writes the E_logbook Acknowledge (EA) for numRif; TimerRoutine2 uses it to acknowledge
        /// BT and RA frames.
        /// </summary>
        public int SendEA(string numRif)
        {
            try
            {
                if (msgMan == null)
                    throw new Exception("MessageManager non inizializzato");

                byte[] bMessage = msgMan.ElogBookAck(numRif);
                if (cm.Write(bMessage) != 0)
                { throw new Exception(cm.lastExecptionMessage()); }
            }
            catch (Exception ex)
            {
                lastException = ex;
                return 1;
            }

            return 0;
        }


        /// <summary>
        /// Writes the message frame for the centre with numRif as its reference number. Unlike the
        /// other send wrappers it returns -1 on failure, which callers testing for a non-zero
        /// result still catch.
        /// </summary>
        public int MessageToBase(string numRif, string message)
        {
            try
            {
                if (msgMan == null)
                    throw new Exception("MessageManager non inizializzato");

                byte[] bMessage = msgMan.MessageToBase(numRif, message);
                if (cm.Write(bMessage) != 0)
                { throw new Exception(cm.lastExecptionMessage()); }
            }
            catch (Exception ex)
            {
                lastException = ex;
                return -1;
            }

            return 0;
        }


        /// <summary>
        /// Builds the same EA frame as SendEA through msgMan.ElogBookAck and writes it, returning 0
        /// or 1.
        /// </summary>
        public int ElogBookAck(string numRif)
        {
            try
            {
                if (msgMan == null)
                    throw new Exception("MessageManager non inizializzato");

                byte[] bMessage = msgMan.ElogBookAck(numRif);
                if (cm.Write(bMessage) != 0)
                { throw new Exception(cm.lastExecptionMessage()); }
            }
            catch (Exception ex)
            {
                lastException = ex;
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Writes the ER command. TimerRoutine sends it on each idle tick and in its RA wait loop;
        /// TimerRoutine2 sends it while msgStat is ricevutoLA.
        /// </summary>
        public int SendER()
        {
            try
            {
                if (msgMan == null)
                    throw new Exception("MessageManager non inizializzato");

                byte[] bMessage = msgMan.SendER();
                if (cm.Write(bMessage) != 0)
                { throw new Exception(cm.lastExecptionMessage()); }
            }
            catch (Exception ex)
            {
                lastException = ex;
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Writes the EC command; TimerRoutine2 sends it only while no message is in flight, at
        /// most once every eleven ticks.
        /// </summary>
        public int SendEC()
        {
            try
            {
                if (msgMan == null)
                    throw new Exception("MessageManager non inizializzato");

                byte[] bMessage = msgMan.SendEC();
                if (cm.Write(bMessage) != 0)
                { throw new Exception(cm.lastExecptionMessage()); }
            }
            catch (Exception ex)
            {
                lastException = ex;
                return 1;
            }

            return 0;
        }


        /// <summary>
        /// Returns the body text from MessageManager. Failures come back in band as a string
        /// starting with ERROR: rather than as a code, so callers must test for that prefix.
        /// </summary>
        public string GetBodyStringFromMessage(byte[] bufferMessage)
        {
            try
            {
                if (msgMan == null)
                    throw new Exception("MessageManager non inizializzato");
                else
                    return msgMan.GetBodyStringFromMessage(bufferMessage);
            }
            catch (Exception ex)
            {
                lastException = ex;
                return "ERROR:" + ex.Message;
            }
        }



        /// <summary>
        /// Reads into readBuffer through cm.Read, passing msgMan.stopByte. Returns -1 only when
        /// Read gives a negative result or something throws. A result of 0 can still leave
        /// readBuffer null or empty when nothing arrived, and every caller checks for that
        /// separately.
        /// </summary>
        public int ReadMessage(ref byte[] readBuffer)
        {
            try
            {
                if (msgMan == null)
                    throw new Exception("MessageManager non inizializzato");


                if ( cm.Read(ref readBuffer, msgMan.stopByte) < 0)
                {
                    throw new Exception(cm.lastExecptionMessage());
                }
            }
            catch (Exception ex)
            {
                lastException = ex;
                return -1;
            }
            return 0;
        }



        

        /// <summary>
        /// Marks as transmitted the flow identified by the tablet id and the RA reference number;
        /// it is used for an RA that does not match flussiOut. A non-numeric nrif makes
        /// Convert.ToInt32 throw, which is only logged, and the connection is closed in every case.
        /// </summary>
        private void GestisciVecchioRA(string nrif)
        {
            try
            {
                gestoreMessaggi.OpenConnection();
                gestoreMessaggi.SetTrasmesso(midTablet, Convert.ToInt32(nrif), DateTime.Now, TipoTrasporto.SATELLITARE_SUPERNET);
            }
            catch(Exception ex)
            {
                GlobalRoutines.WriteEventErrorMessage("Errore in aggiornamento vecchio RA nrif:" + nrif + " messaggio:" + ex.Message);
            }
            finally
            {
                gestoreMessaggi.CloseConnection();
            }
            
        }



        private void GestisciBT(MessageFromCenter BTMessage)
        {

        }


        /// <summary>
        /// Routine responsabile della comunicazione con il trasponder
        /// Routine vecchia, per inviare messaggi a scaletta
        /// </summary>
        public void TimerRoutine(object source, ElapsedEventArgs e)
        {
            // An overlapping tick returns here without touching the timer, so the sequence already
            // running stays in charge of re-enabling it.
            if (Intrasmit) return; //se c'è già una trasmissione in atto termina subito
            // The timer stays disabled for the whole run, so a long blocking sequence does not
            // start another tick; the MustStop returns below leave it disabled.
            stm.mTimer.Enabled = false;
            //la porzione di programma che segue utilizza i metodi di invio messaggi 
            //one-shot, pertanto ogni invio è gestito come se il tablet fosse sempre in idle
            int fase = 0;
            byte[] readBuffer = null;
            GenericMessage gm = null;
            // A non-empty MessageToSend selects the blocking send sequence; otherwise the tick
            // only polls with a sync request and an ER.
            if (MessageToSend.Length > 0)
            {
                // Intrasmit stays true until the finally block, which also clears MessageToSend
                // whether the send worked or not.
                Intrasmit = true;

                try
                {
                    
                    // fase records how far the send got; the catch uses it to decide whether the
                    // flow is marked not transmitted.
                    fase = 1;
                    int ris = SendSyncRequest(this.midTablet);
                    // The routine waits DllSettings.InfraCommandWaitTime after commands before
                    // reading, giving the transponder time to answer.
                    Thread.Sleep(DllSettings.InfraCommandWaitTime);
                    if (ris != 0)
                    {
                        throw new Exception(lastException.Message + " " + lastException.StackTrace);
                    }

                    
                    fase = 2;
                    readBuffer = null;
                    // A successful read with an empty buffer gets one more try after the same
                    // wait; if that is empty too, the 'no answer' exception below is thrown.
                    ris = ReadMessage(ref readBuffer);
                    if (ris == 0)
                    {
                        if ( (readBuffer == null ) || readBuffer.Length == 0)
                        {
                            Thread.Sleep(DllSettings.InfraCommandWaitTime);
                            readBuffer = null;
                            ris = ReadMessage(ref readBuffer);
                        }
                    }
                    if (ris < 0)
                    {
                        throw new Exception(lastException.Message + " " + lastException.StackTrace);
                    }

                    if ((readBuffer != null) && readBuffer.Length != 0)
                    {
                        gm = null;
                        ris = msgMan.parseMessage(readBuffer, ref gm);
                        if (ris != 0)
                        {
                            throw new Exception(lastException.Message + " " + lastException.StackTrace);
                        }
                        // Only a sync response with return code S00 lets the send go ahead; any
                        // other frame type or code aborts before the message is written.
                        if (gm.msgType == messageType.BSrispostaAllaRichiestaDiSincronizzazione)
                        {
                            this.LastES.FromResponse(msgMan.GetBodyBytesFromMessage(readBuffer));
                            if (LastES.ReturnCode != "S00")
                            {
                                throw new Exception("ReturCode del messaggio di sincronizzazione: " + LastES.ReturnCode);
                            }
                        }
                        else
                        {
                            throw new Exception("Risposta inaspettata su SyncRequest");
                        }
                    }
                    else
                    {
                        throw new Exception("Nessuna risposta alla sincronizzazione");
                    }

                    fase = 3;
                    // The decoded bytes are not used. The call only makes a payload that is not
                    // valid Base64 throw FormatException, which ends the run at phase 3 and marks
                    // the flow not transmitted.
                    byte[] b64Test = Convert.FromBase64String(MessageToSend);

                    // The reference number is ID_INVIO zero-padded to six characters, so 42
                    // becomes 000042; the LA check below compares against the same form.
                    ris = MessageToBase(flussiOut.ID_INVIO.ToString().PadLeft(6, '0'), MessageToSend);

                    if (ris != 0)
                    {
                        throw new Exception(this.lastException.Message + " " + this.lastException.StackTrace);
                    }
                    fase = 4;
                    //infra
                    Thread.Sleep(DllSettings.LocalAckWaitTime);
                    //adesso dovrebbe esserci già il LocalAcknowledge di LES
                    readBuffer = null;
                    // After LocalAckWaitTime, up to two reads look for the local acknowledgement,
                    // and two empty reads throw 'Impossibile leggere il lack'.
                    ris = ReadMessage(ref readBuffer);
                    if (ris == 0)
                    {
                        if ((readBuffer == null) || readBuffer.Length == 0)
                        {
                            Thread.Sleep(DllSettings.InfraCommandWaitTime);
                            readBuffer = null;
                            ris = ReadMessage(ref readBuffer);
                            if (ris == 0)
                            {
                                if ((readBuffer == null) || readBuffer.Length == 0)
                                {
                                    throw new Exception("Impossibile leggere il lack");
                                }
                            }
                            
                        }
                    }
                    if (ris < 0)
                    {
                        throw new Exception(this.lastException.Message + " " + this.lastException.StackTrace);
                    }

                    
                    gm = null;
                    ris = msgMan.parseMessage(readBuffer, ref gm);
                    if (ris != 0)
                    {
                        throw new Exception(this.lastException.Message + " " + this.lastException.StackTrace);
                    }
                    // The frame must be of type LAlocalAcknowledge and carry the same six-digit
                    // reference; otherwise the flow is marked not transmitted.
                    if (gm.msgType == messageType.LAlocalAcknowledge)
                    {
                        LocalAcknowledge LAMessage = new LocalAcknowledge();
                        LAMessage.FromResponse(msgMan.GetBodyBytesFromMessage(readBuffer));
                        if (LAMessage.NumRif != flussiOut.ID_INVIO.ToString().PadLeft(6, '0'))
                            throw new Exception("Errore nel lack; numero di riferimento diverso da quello del messaggio inviato");
                    }
                    else
                    {
                        throw new Exception("Risposta inaspettata su invio a centro pesca; ci si aspettava un lack");
                    }

                    //fine del normale trattamento di un messaggio

                    //aspetta per un tempo determinato il remote acknowledge
                    //in questo intervallo di tempo spedisci continuamente un Sync request. Quando ricevi il remote
                    //manda un A_CK, altrimenti ogni minuto o giù di lì rimanda un altro ER
                    fase = 5;
                    // Phase 6 starts the RA wait; from here on a failure no longer marks the flow
                    // not transmitted.
                    fase = 6;
                    // Attesa counts milliseconds against DllSettings.RemoteAcknowledgeTimeout, but
                    // only the empty-read and S01 branches add to it, each adding
                    // InfraCommandWaitTime. With a 60000 ms timeout and a 2000 ms wait, the loop
                    // allows 30 such rounds.
                    long Attesa = 0;
                    // If the timeout passes without an RA, the loop ends without an exception and
                    // the flow status is left unchanged.
                    while (Attesa < DllSettings.RemoteAcknowledgeTimeout)
                    {
                        // Each round starts with an ER, waits, then reads whatever has arrived.
                        ris = SendER();
                        if (ris != 0)
                            throw new Exception("Errore in invio ER");
                        //infra 
                        Thread.Sleep(DllSettings.InfraCommandWaitTime);
                        readBuffer = null;
                        ris = ReadMessage(ref readBuffer);
                        if (ris < 0)
                        {
                            // A failed read restarts the port and is treated like an empty read,
                            // so the loop continues; the result of ReStartDialog is not checked.
                            ReStartDialog();
                            readBuffer = null;
                        }

                        if ((readBuffer == null) || readBuffer.Length == 0)
                        {
                            // When nothing was read, a sync request is sent instead, and its reply
                            // is left for the next round's read.
                            ris = SendSyncRequest( midTablet );
                            if (ris != 0)
                            {
                                throw new Exception(lastException.Message + " " + lastException.StackTrace);
                            }
                            //infra
                            Thread.Sleep(DllSettings.InfraCommandWaitTime);
                            Attesa += DllSettings.InfraCommandWaitTime;
                        }
                        if ((readBuffer != null) && readBuffer.Length != 0)
                        {
                            gm = null;
                            ris = msgMan.parseMessage(readBuffer, ref gm);
                            if (ris != 0)
                            {
                                throw new Exception(lastException.Message + " " + lastException.StackTrace);
                            }

                            // An RA ends the wait and marks the flow transmitted using flussiOut,
                            // without comparing the RA reference; exceptions from the update are
                            // caught without logging.
                            if (gm.msgType == messageType.RAremoteAcknowledge)
                            {
                                RemoteAcknowledge raMessage = new RemoteAcknowledge();
                                raMessage.FromResponse(msgMan.GetBodyBytesFromMessage(readBuffer));
                                try
                                {
                                    gestoreMessaggi.OpenConnection();
                                    gestoreMessaggi.SetTrasmesso(this.flussiOut.IR, this.flussiOut.ID_INVIO, this.flussiOut.DATA_INVIO, this.flussiOut.TIPO_TRASPORTO);
                                }
                                catch (Exception)
                                {
                                }
                                finally
                                {
                                    gestoreMessaggi.CloseConnection();
                                }
                                break; //fine del normale trattamento di un messaggio uscita il LA e RA
                            }
                            else
                            {
                                //controlla il SYNC per vedere se occorrono azioni e se il tutto è andato a buon fine
                                if (gm.msgType == messageType.BSrispostaAllaRichiestaDiSincronizzazione)
                                {
                                    this.LastES.FromResponse(msgMan.GetBodyBytesFromMessage(readBuffer));
                                    // S01 continues the wait with another sync request. S00 while
                                    // the RA is still pending, or any other code, aborts through
                                    // the catch and leaves the flow status as it was.
                                    if (LastES.ReturnCode == "S01")
                                    {
                                        ris = SendSyncRequest(midTablet);
                                        if (ris != 0)
                                        {
                                            throw new Exception(lastException.Message + " " + lastException.StackTrace);
                                        }
                                        //infra
                                        Thread.Sleep(DllSettings.InfraCommandWaitTime);
                                        Attesa += DllSettings.InfraCommandWaitTime;
                                    }
                                    else if (LastES.ReturnCode == "S00")
                                    {
                                        throw new Exception("Remote LA non ricevuto; risposta alla sincronizzazione: " + LastES.ReturnCode);
                                    }
                                    else
                                    {
                                        throw new Exception("Errore non specificato in attesa RemoteAcknowledge: " + LastES.ReturnCode);
                                    }

                                }
                                else if (gm.msgType == messageType.BTmessaggioDalCentroPesca)
                                {
                                    // A message from the centre is only logged here; it is neither
                                    // acknowledged nor stored, and it does not advance Attesa.
                                    MessageFromCenter BTMessage = new MessageFromCenter();
                                    BTMessage.FromResponse(msgMan.GetBodyBytesFromMessage(readBuffer));

                                    GlobalRoutines.WriteEventWarningMessage("Ricevuto messaggio da terra: numero di riferimento: " + BTMessage.NumRif);
                                }
                            }
                        }
                    } //fine loop per attesa remote ack
                    // One more read after the loop; its result and buffer are not used.
                    readBuffer = null;
                    ris = ReadMessage(ref readBuffer);

                }
                catch (Exception ex)
                {
                    // Failures before the RA wait, phase 6, mark the report as not transmitted.
                    // Failures while waiting for the RA leave its status unchanged.
                    if (fase < 6)
                    {
                        try
                        {
                            gestoreMessaggi.OpenConnection();
                            gestoreMessaggi.SetNonTrasmesso(this.flussiOut.IR, this.flussiOut.ID_INVIO, this.flussiOut.DATA_INVIO, this.flussiOut.TIPO_TRASPORTO);
                        }
                        catch (Exception exFlusso)
                        {
                            GlobalRoutines.WriteEventErrorMessage("Errore in aggiornamento flusso non trasmesso: " + exFlusso.Message);
                        }
                        finally
                        {
                            gestoreMessaggi.CloseConnection();
                        }
                    }
                    GlobalRoutines.WriteEventErrorMessage(ex.Message);
                    
                }
                finally
                {
                    Intrasmit = false;
                    // Because MessageToSend is cleared, a failed send is not repeated on the next
                    // tick; the next tick only polls unless MessageToSend is set again.
                    this.MessageToSend = "";
                }

            }
            else
            {
                // Idle poll: a sync request and a read, then an ER and another read, with each
                // reply handled the same way. Non-S00 codes, BT frames and RA frames are only
                // logged.
                try
                {
                    int ris = SendSyncRequest(midTablet);
                    if (ris != 0)
                    {
                        throw new Exception(lastException.Message + " " + lastException.StackTrace);
                    }

                    readBuffer = null;
                    // This read follows the sync request without the InfraCommandWaitTime pause
                    // used elsewhere.
                    ris = ReadMessage(ref readBuffer);
                    // On a stop request the routine returns with the timer still disabled, so no
                    // further ticks run.
                    if (GlobalVariables.MustStop)
                    {
                        stm.mTimer.Enabled = false;
                        return;
                    }

                    if (ris < 0)
                    {
                        // A failed read restarts the port and aborts the tick; the catch logs the
                        // error, and the timer is re-enabled at the end.
                        ReStartDialog();
                        throw new Exception(lastException.Message + " " + lastException.StackTrace);
                    }

                    if ((readBuffer != null) && readBuffer.Length != 0)
                    {
                        gm = null;
                        ris = msgMan.parseMessage(readBuffer, ref gm);
                        if (ris != 0)
                        {
                            throw new Exception(lastException.Message + " " + lastException.StackTrace);
                        }
                        if (gm.msgType == messageType.BSrispostaAllaRichiestaDiSincronizzazione)
                        {
                            this.LastES.FromResponse(msgMan.GetBodyBytesFromMessage(readBuffer));
                            if (LastES.ReturnCode != "S00")
                            {
                                GlobalRoutines.WriteEventWarningMessage("ReturCode del messaggio di sincronizzazione: " + LastES.ReturnCode);
                            }
                        }
                        else if (gm.msgType == messageType.BTmessaggioDalCentroPesca)
                        {
                            MessageFromCenter BTMessage = new MessageFromCenter();
                            BTMessage.FromResponse(msgMan.GetBodyBytesFromMessage(readBuffer));

                            GlobalRoutines.WriteEventWarningMessage("Ricevuto messaggio da terra: numero di riferimento: " + BTMessage.NumRif);
                        }
                        else if (gm.msgType == messageType.RAremoteAcknowledge)
                        {
                            RemoteAcknowledge raMessage = new RemoteAcknowledge();
                            raMessage.FromResponse(msgMan.GetBodyBytesFromMessage(readBuffer));
                            GlobalRoutines.WriteEventWarningMessage("Ricevuto remoteacknowledge dal LES:  " + raMessage.NumRif );

                        }
                        else
                        {
                            // Any other frame type aborts the tick before the ER is sent.
                            throw new Exception("Risposta inaspettata su SyncRequest");
                        }
                    }

                    // The ER goes out on every idle tick that gets this far, whether or not a sync
                    // reply was read.
                    ris = SendER();
                    if (ris != 0)
                        throw new Exception("Errore in invio ER");

                    //infra 
                    Thread.Sleep(DllSettings.InfraCommandWaitTime);
                    readBuffer = null;
                    ris = ReadMessage(ref readBuffer);
                    if (GlobalVariables.MustStop)
                    {
                        stm.mTimer.Enabled = false;
                        return;
                    }
                    if (ris < 0)
                    {
                        ReStartDialog();
                        throw new Exception(lastException.Message + " " + lastException.StackTrace);
                    }

                    if ((readBuffer != null) && readBuffer.Length != 0)
                    {
                        gm = null;
                        ris = msgMan.parseMessage(readBuffer, ref gm);
                        if (ris != 0)
                        {
                            throw new Exception(lastException.Message + " " + lastException.StackTrace);
                        }
                        if (gm.msgType == messageType.BSrispostaAllaRichiestaDiSincronizzazione)
                        {
                            this.LastES.FromResponse(msgMan.GetBodyBytesFromMessage(readBuffer));
                            if (LastES.ReturnCode != "S00")
                            {
                                GlobalRoutines.WriteEventWarningMessage("ReturCode del messaggio di sincronizzazione: " + LastES.ReturnCode);
                            }
                        }
                        else if (gm.msgType == messageType.BTmessaggioDalCentroPesca)
                        {
                            MessageFromCenter BTMessage = new MessageFromCenter();
                            BTMessage.FromResponse(msgMan.GetBodyBytesFromMessage(readBuffer));

                            GlobalRoutines.WriteEventWarningMessage("Ricevuto messaggio da terra: numero di riferimento: " + BTMessage.NumRif);
                        }
                        else if (gm.msgType == messageType.RAremoteAcknowledge)
                        {
                            RemoteAcknowledge raMessage = new RemoteAcknowledge();
                            raMessage.FromResponse(msgMan.GetBodyBytesFromMessage(readBuffer));
                            GlobalRoutines.WriteEventWarningMessage("Ricevuto remoteacknowledge (fuoriciclo) dal LES:  " + raMessage.NumRif);

                        }
                        else
                        {
                            throw new Exception("Risposta inaspettata su SyncRequest");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // After any failed poll, LastES no longer holds the previous return code.
                    LastES.ReturnCode = "";
                    GlobalRoutines.WriteEventErrorMessage(ex.Message);
                }
            }

            // Reached after both branches unless a MustStop return left early; it re-arms the
            // timer for the next tick.
            stm.mTimer.Enabled = true;

        }

        /// <summary>
        /// Routine responsabile della comunicazione con il trasponder
        /// Routine nuova, per inviare messaggi lasciando il tempo all'iridium di mandare le risposte
        /// </summary>
        public void TimerRoutine2(object source, ElapsedEventArgs e)
        {
            // Each tick calls ReadMessage once, updates msgStat and the last* properties from the
            // frame, then sends at most one command chosen by priority. No step waits for a reply,
            // because replies are picked up on later ticks. The finally block re-enables the timer
            // on every exit, including the early returns.
            stm.mTimer.Enabled = false;
            string fase = "0";
            int ret;
            GenericMessage gm = null;
            byte[] readBuffer = null;
            

            try
            {

                // The read comes first, so the reply to the command sent on the previous tick is
                // handled before anything new is sent.
                ret = this.ReadMessage(ref readBuffer);
                fase = "1";
                // A negative read result, or a port that is missing or closed, starts the error
                // path; cm is tested for null before its _serialPort is used.
                if ((ret < 0) || (cm == null) || (cm._serialPort == null) || ((cm._serialPort != null) && (!cm._serialPort.IsOpen) ))
                {

                    fase = "2";
                    // PreviousError limits logging to the first failing tick of an error streak.
                    // Later ticks keep restarting without logging until a non-empty frame clears
                    // the flag.
                    if ((lastException != null) && (!this.PreviousError))
                        GlobalRoutines.WriteEventErrorMessage("SuperNet: Errore in lettura " + lastException.Message);

                    if (ReStartDialog() != 0)
                        if (!this.PreviousError)
                            GlobalRoutines.WriteEventErrorMessage("SuperNet: Errore in RestartDialog" + lastException.Message);
            
                    PreviousError = true;
                    return;

                }

                // An empty buffer skips frame handling but still reaches the command step below.
                if ((readBuffer != null) && readBuffer.Length != 0)
                {
                    //comportamento da avere nel caso di ripristino degli errori. coincide in parte con quello
                    //che segue se non ci sono stati errori...
                    PreviousError = false;


                    fase = "3";
                    gm = null;
                    if( msgMan.parseMessage(readBuffer, ref gm) != 0)
                    {
                        GlobalRoutines.WriteEventErrorMessage(this.msgMan.lastException.Message + " " + this.msgMan.lastException.StackTrace);
                        msgnonrec++;
                        // The first and second failures only log. The third since the last reset
                        // restarts the port and sets the count back to 0.
                        if (msgnonrec > 2)
                        {
                            msgnonrec = 0;
                            if (ReStartDialog() != 0)
                                GlobalRoutines.WriteEventErrorMessage("Errore in RestartDialog" + lastException.Message);
             
                        }
                        // A frame that cannot be parsed ends the tick without sending any command.
                        return;
                    }

                    fase = "4";
                   // A sync response is also when the LA and RA timeouts are checked, both
                   // measured from DateTimeMessaggioInviato; ticks without a sync response never
                   // time a message out.
                   if (gm.msgType == messageType.BSrispostaAllaRichiestaDiSincronizzazione)
                    {
                        fase = "5";
                        if (this.msgStat == messageStatus.inviato)
                        {
                            // With a LocalAckWaitTime of 30000, a sync reply read 31000 ms after
                            // the send while msgStat is still inviato counts as an LA timeout.
                            if ( DateTime.Now.Subtract(this.DateTimeMessaggioInviato).TotalMilliseconds > DllSettings.LocalAckWaitTime)
                            {
                                // si è verificato un timeout di LA, aggiorna i flussi e continua con la lettura
                                this.msgStat = messageStatus.noMessage;
                                try
                                {
                                    // Il messaggio non è arrivato alla LES: il tentativo è contato e il flusso torna da inviare.
                                    gestoreMessaggi.OpenConnection();
                                    // The timeout is stored as the global last error; the new
                                    // attempt count is not compared with MaxTentativi here, unlike
                                    // in the RA timeout below.
                                    GlobalVariables.LastException = new Exception("Timeout LA per messaggio: " + flussiOut.ID_INVIO.ToString());
                                    gestoreMessaggi.IncrementaTentativi(flussiOut.IR, flussiOut.ID_INVIO);
                                    gestoreMessaggi.SetNonTrasmesso(flussiOut.IR, flussiOut.ID_INVIO, flussiOut.DATA_INVIO, flussiOut.TIPO_TRASPORTO);
                                }
                                catch (Exception ex)
                                {
                                    GlobalRoutines.WriteEventErrorMessage("Errore in aggiornamento flusso dopo il timeout di LA: " + ex.Message);
                                }
                                finally
                                {
                                    gestoreMessaggi.CloseConnection();
                                }
                                // Clearing flussiOut and the send time ends tracking of this
                                // message; msgStat is already noMessage, so the RA check below is
                                // skipped.
                                this.flussiOut = null;
                                this.DateTimeMessaggioInviato = DateTime.MinValue;
                                GlobalRoutines.WriteEventWarningMessage("Si è verificato un timeout di LA");
                            }
                        }

                        // The RA timeout also counts from the send time, not from the LA arrival.
                        // When it fires, the attempt count is incremented but the flow is not
                        // marked not transmitted here.
                        if (this.msgStat == messageStatus.ricevutoLA)
                        {
                            fase = "6";
                            if ( DateTime.Now.Subtract(this.DateTimeMessaggioInviato).TotalMilliseconds > DllSettings.RemoteAcknowledgeTimeout)
                            {
                                //si è verificato un timeout di RA
                                this.msgStat = messageStatus.noMessage;
                                try
                                {
                                    gestoreMessaggi.OpenConnection();
                                    GlobalVariables.LastException = new Exception("Timeout RA per messaggio: " + flussiOut.ID_INVIO.ToString());
                                    int tentativi = gestoreMessaggi.IncrementaTentativi(flussiOut.IR, flussiOut.ID_INVIO);
                                    // A note is appended to GlobalVariables.InfoMessage through
                                    // AddMax, with 8192 as its limit argument, only once the
                                    // attempt count exceeds DllSettings.MaxTentativi.
                                    if (tentativi > DllSettings.MaxTentativi)
                                    {
                                        //raggiunto un numero di tentativi superiore 
                                        GlobalVariables.InfoMessage = GlobalRoutines.AddMax(Environment.NewLine + "Raggiunti " + tentativi.ToString() + " numero di tentativi per il messaggio id:" + flussiOut.ID_INVIO.ToString() + Environment.NewLine +
                                                                                            "ultimo errore per questo id:", GlobalVariables.InfoMessage, 8192, true);
                                        GlobalVariables.InfoMessage = GlobalRoutines.AddMax(Environment.NewLine +" Spedizione via SUPERNET, RA non ricevuto" + Environment.NewLine, GlobalVariables.InfoMessage, 8192, true);
                                    }
                                }
                                catch 
                                {
                                    // If the database update fails, the note is added without the
                                    // attempts line.
                                    GlobalVariables.InfoMessage = GlobalRoutines.AddMax(Environment.NewLine + " Spedizione via SUPERNET, RA non ricevuto" + Environment.NewLine, GlobalVariables.InfoMessage, 8192, true);
                                }
                                finally
                                {
                                    gestoreMessaggi.CloseConnection();
                                }
                                flussiOut = null;
                                DateTimeMessaggioInviato = DateTime.MinValue;
                            }
                        }
                        fase = "7";
                        // The sync body is parsed after the timeout checks; only an S00 code
                        // refreshes LastSyncTime, which the command step uses to decide when to
                        // resync.
                        LastES.FromResponse(msgMan.GetBodyBytesFromMessage(readBuffer));
                        fase = "8";
                        if (LastES.ReturnCode == "S00")
                            LastSyncTime = DateTime.Now;

                    }
                    else if (gm.msgType == messageType.BPdatiDiPosizione) 
                    {
                        fase = "9";
                        lastBP = new ResponseToPosDataMessage();
                        lastBP.FromResponse(msgMan.GetBodyBytesFromMessage(readBuffer));
                        GlobalRoutines.WriteEventInfoMessage("Ricevuti dati di posizione: long" + lastBP.longitudine + " lat" + lastBP.latitudine);
                    }
                    else if (gm.msgType == messageType.LAlocalAcknowledge)
                    {
                        fase = "10";
                        // The LA is stored and moves msgStat to ricevutoLA even when its reference
                        // does not match flussiOut or no message is in flight; a mismatch is only
                        // logged.
                        lastLA = new LocalAcknowledge();
                        lastLA.FromResponse(msgMan.GetBodyBytesFromMessage(readBuffer));
                        GlobalRoutines.WriteEventInfoMessage("Ricevuto LA, num rif:" + lastLA.NumRif);
                        if (flussiOut == null || flussiOut.ID_INVIO.ToString().PadLeft(6, '0') != lastLA.NumRif)
                        {
                            GlobalRoutines.WriteEventWarningMessage("Ricevuto LA con numero di riferimento diverso da quello del messaggio");
                        }
                        msgStat = messageStatus.ricevutoLA;
                    }
                    else if (gm.msgType == messageType.RAremoteAcknowledge)
                    {
                        fase = "11";
                        lastRA = new RemoteAcknowledge();
                        lastRA.FromResponse(msgMan.GetBodyBytesFromMessage(readBuffer));
                        GlobalRoutines.WriteEventInfoMessage("Ricevuto RA, num rif:" + lastRA.NumRif);
                        // Any RA sets msgStat to ricevutoRA; the command step then sends its EA
                        // and uses the reference to decide whether tracking ends.
                        msgStat = messageStatus.ricevutoRA;
                        // A matching RA marks the current flow transmitted, while a non-matching
                        // one goes to GestisciVecchioRA, which marks the flow with that reference
                        // under the tablet id.
                        if (flussiOut != null && flussiOut.ID_INVIO.ToString().PadLeft(6, '0') == lastRA.NumRif)
                        {
                            fase = "12";
                            try
                            {
                                gestoreMessaggi.OpenConnection();
                                gestoreMessaggi.SetTrasmesso(flussiOut.IR, flussiOut.ID_INVIO, flussiOut.DATA_INVIO, flussiOut.TIPO_TRASPORTO);
                                }
                            catch (Exception ex)
                            {
                                GlobalRoutines.WriteEventErrorMessage("Errore in aggiornamento flusso:" + flussiOut.ID_INVIO.ToString() + " messaggio:" + ex.Message);
                            }
                            finally
                            {
                                gestoreMessaggi.CloseConnection();
                            }
                        }
                        else
                        {
                            //ho inviato un cambiamento di maschera
                            //se non è presente il lack devo rimetterlo in trasmissione
                            //metto in ordine i nri di messaggio
                            GestisciVecchioRA(lastRA.NumRif); 
                        }

                    }

                    else if (gm.msgType == messageType.BTmessaggioDalCentroPesca)
                    {
                        fase = "13";
                        lastBT = new MessageFromCenter();
                        lastBT.FromResponse(msgMan.GetBodyBytesFromMessage(readBuffer));
                        GlobalRoutines.WriteEventInfoMessage("Ricevuto BT, num rif:" + lastBT.NumRifLes);
                        // The flag defers the EA for this BT to the command step, where it has top
                        // priority.
                        this.ricevutoBT = true;
                        GestisciBT(this.lastBT);
                    }
                }

                // A stop request returns before any command is sent; the finally block still
                // re-enables the timer.
                if (GlobalVariables.MustStop) return; //appena possibile ce ne andiamo a casa; ci ripensa il SCM ad attivare il servizio


                    // Both counters grow on every tick that reaches this point, whichever command
                    // is chosen.
                    this.cicliER++;
                    this.cicliEC++;
                    // Only the first matching branch runs, so each tick sends at most one command,
                    // in this order: EA for a BT, EC, ER, EA for an RA, sync request, position
                    // request, then the queued message.
                    if( this.ricevutoBT ) //priorità
                    {
                        fase = "14";
                        this.ricevutoBT = false;
                        if (SendEA(lastBT.NumRifLes) != 0)
                        {
                            GlobalRoutines.WriteEventErrorMessage("Problemi nell'invio del E_logbook Acknowledge (EA) per BT nrif: " + lastBT.NumRifLes + " exception: " + lastException.Message + " " + lastException.StackTrace);
                        }
                    }
                    else if(this.msgStat == messageStatus.noMessage && this.cicliEC > 10)
                    {
                        // EC is sent once cicliEC exceeds 10 while idle: after a reset, ticks 1 to
                        // 10 skip it and the 11th sends it, unless a higher branch takes that
                        // tick.
                        fase = "15";
                        this.cicliEC=0;
                        if (SendEC() != 0)
                        {
                            GlobalRoutines.WriteEventErrorMessage("Problemi nell'invio del comando EC al supernet: " + lastException.Message + " " + lastException.StackTrace);
                        }
                    }
                    else if (msgStat == messageStatus.ricevutoLA && cicliER > 1)
                    {
                        // While waiting for the RA, ER is sent whenever cicliER exceeds 1, so at
                        // most every second tick; the counter also grows on ticks spent in other
                        // branches.
                        fase = "16";
                        cicliER=0;

                        if (SendER() != 0)
                        {
                            GlobalRoutines.WriteEventErrorMessage("Problemi nell'invio del comando ER al supernet: " + lastException.Message + " " + lastException.StackTrace);
                        }
                    }
                    else if (this.msgStat == messageStatus.ricevutoRA)
                    {
                        fase = "17";
                        // The RA is acknowledged with its NumImmarsat value rather than NumRif. If
                        // the EA write fails, msgStat stays ricevutoRA and the EA is retried on a
                        // later tick.
                        if (SendEA(lastRA.NumImmarsat ) != 0)
                        {
                            GlobalRoutines.WriteEventErrorMessage("Problemi nell'invio del E_logbook Acknowledge (EA) nrif: " + lastRA.NumImmarsat + " exception: " + lastException.Message + " " + lastException.StackTrace);
                        }
                        else
                        {
                            fase = "18";
                            // If the RA matched the current report, or no report is in flight,
                            // tracking ends. If not, the state goes back to ricevutoLA so the tick
                            // keeps waiting for this report's own RA.
                            if (flussiOut == null || lastRA.NumRif == flussiOut.ID_INVIO.ToString().PadLeft(6, '0'))
                            {
                                msgStat = messageStatus.noMessage;
                                this.flussiOut = null;
                            }
                            else
                            {
                                msgStat = messageStatus.ricevutoLA;
                            }
                            GlobalRoutines.WriteEventInfoMessage("Inviato EA, nrif:" + lastRA.NumImmarsat);
                        }
                    }
                    else if (DateTime.Now.Subtract(this.LastSyncTime).TotalMilliseconds > DllSettings.SuperNetSyncTimeout)
                    {
                        fase = "19";
                        // Reached only when no higher branch applies. A sync request is sent
                        // whenever LastSyncTime is older than DllSettings.SuperNetSyncTimeout, and
                        // LastSyncTime moves only when an S00 reply is read.
                        if (SendSyncRequest(midTablet) != 0)
                        {
                            GlobalRoutines.WriteEventErrorMessage("Problemi nell'invio del comando di sincronizzazione al supernet (ES): " + lastException.Message + " " + lastException.StackTrace);
                        }
                    }
                    
                    else if (this.positionRequested && this.msgStat == messageStatus.noMessage)
                    {
                        // The request is consumed even if the write fails, and lastBP stays null
                        // until a new BP reply is parsed.
                        fase = "20";
                        this.positionRequested = false;
                        this.lastBP = null;
                        int ret2 = SendPosDataRequest();
                        GlobalRoutines.WriteEventInfoMessage("Inviata richiesta di dati di posizione");
                        if (ret2 != 0)
                        {
                            GlobalRoutines.WriteEventErrorMessage("Problemi nell'invio del comando di richiesta dati di posizione al supernet (EP): "
                                                                  + lastException.Message + " " + lastException.StackTrace);
                        }
                    }
                    else if (this.msgStat == messageStatus.prontoPerInvio)
                    {
                        // prontoPerInvio is never assigned in this class, so a caller must set
                        // flussiOut, MessageToSend and this state before a message goes out.
                        // msgStat becomes inviato and the send time is recorded even when the
                        // write fails, so a failed write can later end in the LA timeout path.
                        fase = "21";
                        int ret2 = this.MessageToBase(flussiOut.ID_INVIO.ToString().PadLeft(6, '0'), MessageToSend);
                        this.DateTimeMessaggioInviato = DateTime.Now;
                        this.msgStat = messageStatus.inviato;
                        GlobalRoutines.WriteEventInfoMessage("Inviato messaggio al centro pesca, id invio:" + flussiOut.ID_INVIO.ToString().PadLeft(6, '0'));
                        if (ret2 != 0)
                        {
                            GlobalRoutines.WriteEventErrorMessage("Problemi nell'invio del comando ET al supernet: " 
                                                                  + lastException.Message + " " + lastException.StackTrace);
                        }

                    }

    }
            catch (Exception ex)
            {
                // fase records the last phase reached, so the log shows where the tick failed.
                GlobalRoutines.WriteEventErrorMessage("Errore in timer routine supernet, fase: " + fase + 
                                                       " errore:" + ex.Message +
                                                       " stacktrace:" + ex.StackTrace);
            }
            finally
            {
                // Runs on every exit from the try, unlike TimerRoutine, where a MustStop return
                // leaves the timer disabled.
                stm.mTimer.Enabled = true;
            }
        }





    }
}
