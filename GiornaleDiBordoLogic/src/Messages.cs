/*
 * Builds and parses framed messages: each frame is a start byte, an ASCII payload whose first two
 * letters give the message type, a separator byte, two hex checksum characters and a stop byte.
 * MessageManager composes outgoing requests through composeMessage and keeps the fixed ones
 * cached. parseMessage validates incoming frames and turns them into a GenericMessage carrying the
 * type and the payload bytes. Both directions use the XOR checksum from ccFromBytes. Parse
 * failures are stored in lastException and signalled by a return code rather than thrown.
 */
using System;
using System.Data;
using System.Text;

namespace GiornaleBordoWinServ 
{
    /// <summary>
    /// Result of parseMessage: the recognised type plus the payload, which still begins with its
    /// two type letters.
    /// </summary>
    internal class GenericMessage
    {
        private messageType m_msgType;
        private byte[] m_messageText;
        public messageType msgType
        {
            get
            {
                return m_msgType;
            }
            set
            {
                m_msgType = value;
            }
        }
        public byte[] messageText
        {
            get
            {
                return m_messageText;
            }
            set
            {
                m_messageText = value;
            }
        }
    }

    internal class MessageManager
    {
        /// <summary>
        /// Set by parseMessage when it fails and read back through lastExecptionMessage; earlier
        /// errors are overwritten.
        /// </summary>
        public Exception lastException;

        /// <summary>
        /// ASCII codes of the letters that parseMessage matches in the two type bytes after the
        /// start byte.
        /// </summary>
        private const byte Achar = 0x41;
        private const byte Echar = 0x45;
        private const byte Bchar = 0x42;
        private const byte Lchar = 0x4C;
        private const byte Schar = 0x53;
        private const byte Pchar = 0x50;
        private const byte Rchar = 0x52;
        private const byte Tchar = 0x54;

        private byte m_startByte = 0x02;
        private byte m_stopByte = 0x03;
        private byte m_ccSeparatorByte = 0x2A;

        private string m_idTablet = "";

        /// <summary>
        /// Lazily built frames for the fixed requests; each getter returns the same array on every
        /// call, so a caller that changes it changes what is sent later.
        /// </summary>
        private byte[] mSinCRequest;
        private byte[] mPosData;
        private byte[] mReqFromBase;
        private byte[] mReqFromBaseBT;


        /// <summary>
        /// Id used to build mSinCRequest, compared on each SyncRequest to decide whether the cached
        /// frame is still valid.
        /// </summary>
        private string cacheId = "";

        public MessageManager(string idTablet)
        {
            m_idTablet = idTablet;
        }

        /// <summary>
        /// Strips only the start and stop bytes, so the separator and checksum characters stay in
        /// the string; buffers of 2 bytes or fewer give "".
        /// </summary>
        public string GetBodyStringFromMessage(byte[] bufferMessage)
        {
            string msg = "";
            if (bufferMessage.Length > 2)
            {
                msg = System.Text.Encoding.UTF8.GetString(bufferMessage, 1, bufferMessage.Length - 2);
            }
            return msg;
        }
        /// <summary>
        /// Takes the same bytes that parseMessage checksums: everything between the start byte and
        /// the separator. A buffer shorter than 5 bytes makes the array size negative and the
        /// allocation throws.
        /// </summary>
        public byte[] GetBodyBytesFromMessage(byte[] bufferMessage)
        {
            byte[] bodyBytes = new byte[bufferMessage.Length - 5];
            for (int i = 1; i < bufferMessage.Length - 4; i++)
            {
                bodyBytes[i - 1] = bufferMessage[i];
            }
            return bodyBytes;
        }

        public string lastExecptionMessage()
        {
            if (lastException != null)
            {
                return lastException.Message;
            }
            else return "";
        }

        /// <summary>
        /// Changing startByte, stopByte or ccSeparatorByte after a cached request was built does
        /// not rebuild it; only the idTablet setter clears a cache.
        /// </summary>
        public byte startByte
        {
            get
            {
                return m_startByte;
            }
            set
            {
                m_startByte = value;
            }
        }
        public byte stopByte
        {
            get
            {
                return m_stopByte;
            }
            set
            {
                m_stopByte = value;
            }
        }
        public byte ccSeparatorByte
        {
            get
            {
                return m_ccSeparatorByte;
            }
            set
            {
                m_ccSeparatorByte = value;
            }
        }
        public string idTablet
        {
            get
            {
                return m_idTablet;
            }
            set
            {
                m_idTablet = value;
                // The cached sync request is dropped, so it is rebuilt with the new value.
                mSinCRequest = null;
            }
        }

        /// <summary>
        /// XORs all bytes and writes the result as two uppercase hex ASCII characters, padding
        /// single digits with "0". For "EP", 0x45 ^ 0x50 = 0x15, which gives "15"; a result of 0x0A
        /// gives "0A".
        /// </summary>
        private byte[] ccFromBytes(byte[] bytes)
        {
            byte CC = 0;
            string longCC;
            for (int i = 0; i < bytes.Length; i++)
            {
                CC = (byte) (CC ^ bytes[i]);
            }
            longCC = String.Format("{0:X}", CC);
            if (longCC.Length == 1)
            {
                longCC = "0" + longCC;
            }
            return System.Text.Encoding.UTF8.GetBytes(longCC);
        }

        /// <summary>
        /// Returns 0 and a filled gmessage, or -1 with gmessage set to null. Checks run in this
        /// order: length, start byte, stop byte, checksum, then type. The byte before the checksum
        /// is not compared with the separator.
        /// </summary>
        public int parseMessage(byte[] message, ref GenericMessage gmessage)
        {
            try
            {
                gmessage = new GenericMessage();
                int messageLength = message.Length;
                if (messageLength < 5)
                {   // lunghezza minima di un messaggio startByte + CCnumr1CCnumr2 + stopByte
                    throw new Exception("Messaggio lungo meno d 5 byte");
                }

                if (message[0] != this.m_startByte) // il primo byte deve essere il delimitatore di inizio messaggio
                {
                    throw new Exception("Startbyte non trovato");
                }

                if (message[messageLength - 1] != this.m_stopByte) // l'ultimo  byte deve essere il delimitatore di fine messaggio
                {
                    throw new Exception("Stopbyte non trovato");
                }

                // The payload spans index 1 up to the separator, that is, the last 4 bytes
                // (separator, two checksum characters, stop byte) are excluded.
                byte[] receivedMsgHeaderAndBody = new byte[messageLength - 5];
                for (int i = 1; i < messageLength - 4; i++)
                {
                    receivedMsgHeaderAndBody[i - 1] = message[i];
                }

                byte[] calculatedCC = ccFromBytes(receivedMsgHeaderAndBody);
                if (calculatedCC[0] != message[messageLength - 3] || calculatedCC[1] != message[messageLength - 2])
                {
                    throw new Exception("CheckSum nel messaggio letto non corretto");
                }

                // The two payload letters select the type; any pair not listed is rejected as
                // unrecognised.
                if (message[1] == Echar && message[2] == Schar)
                {
                    gmessage.msgType = messageType.richiestaDiSincronizzazione;
                }
                else if (message[1] == Bchar && message[2] == Schar)
                {
                    gmessage.msgType = messageType.BSrispostaAllaRichiestaDiSincronizzazione;
                }
                else if (message[1] == Echar && message[2] == Pchar)
                {
                    gmessage.msgType = messageType.richiestaDatiDiPosizione;
                }
                else if (message[1] == Bchar && message[2] == Pchar)
                {
                    gmessage.msgType = messageType.BPdatiDiPosizione;
                }
                else if (message[1] == Echar && message[2] == Tchar)
                {
                    gmessage.msgType = messageType.messaggioPerCentroPesca;
                }
                else if (message[1] == Lchar && message[2] == Achar)
                {   //LA
                    gmessage.msgType = messageType.LAlocalAcknowledge;
                }
                else if (message[1] == Rchar && message[2] == Achar)
                {   //RA
                    gmessage.msgType = messageType.RAremoteAcknowledge;
                }
                else if (message[1] == Echar && message[2] == Rchar)
                {   //ER
                    gmessage.msgType = messageType.richMsgDaCentroPescaORemoteAckFromLes;
                }
                else if (message[1] == Bchar && message[2] == Tchar)
                {   //BT
                    gmessage.msgType = messageType.BTmessaggioDalCentroPesca;
                }
                else if (message[1] == Echar && message[2] == Achar)
                {   //EA
                    gmessage.msgType = messageType.logbookAcknowledge;
                }
                else
                {
                    throw new Exception("Messaggio non riconosciuto");
                }

                gmessage.messageText = new byte[receivedMsgHeaderAndBody.Length];
                receivedMsgHeaderAndBody.CopyTo(gmessage.messageText,0);


            }
            catch (Exception ex)
            {
                gmessage = null;
                this.lastException = ex;
                return -1;
            }
            return 0;
        }
        
        /// <summary>
        /// A non-empty id overrides idTablet for this call. The frame "ES/" + id is rebuilt only
        /// when nothing is cached or the id differs from the cached one. If both ids are empty, the
        /// call throws.
        /// </summary>
        public byte[] SyncRequest(string id)
        {
            string temp = m_idTablet;
            if (id.Length > 0)
            {
                temp = id;
            }
            if (mSinCRequest == null || cacheId != temp)
            {
                cacheId = temp;
                if (temp.Length == 0)
                {
                    throw new Exception("MessageManager: id del tablet non specificato");
                }
                mSinCRequest = composeMessage("ES/" + temp);
            }

            return mSinCRequest;
        }

        /// <summary>
        /// Always returns the same 7-byte frame: start byte, "EP", separator, "15", stop byte.
        /// </summary>
        public byte[] PosDataReq()
        {
            if (mPosData == null)
            {
                mPosData = composeMessage("EP");
            }
            return mPosData;

        }

        /// <summary>
        /// Not cached, because numRif and the text change per call; the payload is "ET" + numRif +
        /// "/" + message.
        /// </summary>
        public byte[] MessageToBase(string numRif, string message)
        {
            return composeMessage("ET" + numRif + "/" + message);
        }

        public byte[] SendER()
        {
            if (mReqFromBase == null)
            {
                mReqFromBase = composeMessage("ER");
            }

            return mReqFromBase;
        }

        public byte[] SendEC()
        {
            if (mReqFromBaseBT == null)
            {
                mReqFromBaseBT = composeMessage("EC");
            }
            return mReqFromBaseBT;
        }
        
        public byte[] ElogBookAck(string numRif)
        {
            return composeMessage("EA" + numRif);
        }

        //composeMessage aggiunge terminatori e caratteri di controllo
        private byte[] composeMessage(string message)
        {
            // Layout is start byte, payload, separator, two checksum characters, stop byte. The
            // checksum covers only the payload bytes, not the separator. Lengths use UTF-8 byte
            // counts, so multi-byte characters are sized correctly.
            byte[] bMessage = System.Text.Encoding.UTF8.GetBytes(message);
            int messageLength = bMessage.Length;

            int totLength = messageLength + 5; //numero di caratteri aggiuntivi da trasmettere: STx + ETx + * + CC1 + CC2
            byte[] retMessage = new byte[totLength];

            retMessage[0] = m_startByte;
            System.Array.Copy(bMessage, 0, retMessage, 1, messageLength);
            retMessage[1 + messageLength] = m_ccSeparatorByte;
            System.Array.Copy(ccFromBytes(bMessage), 0, retMessage, 2 + messageLength, 2);
            retMessage[totLength - 1] = m_stopByte;

            return retMessage;
        }
    }
}
