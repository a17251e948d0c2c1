using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace GiornaleBordoWinServ
{
    /// <summary>
    /// Porta seriale dell'antenna Thrane, a righe di testo. Init e Close rendono 0 se riusciti,
    /// Write rende un valore negativo in caso di errore, Read il numero di byte letti (0 se non
    /// è arrivato niente entro il ReadTimeout, negativo in caso di errore).
    /// </summary>
    public class ThraneCOMManager
    {
        public SerialPort _serialPort;
        private Exception lastException;
        private int mTxDelay;

        public int Init(string PortName, StopBits stopBit, int baudRate, int dataBits, Handshake handShake, Parity parity, int readTimeout, int writeTimeout, int TxDelay)
        {
            try
            {
                mTxDelay = TxDelay;
                _serialPort = new SerialPort(PortName, baudRate, parity, dataBits, stopBit);
                _serialPort.Handshake = handShake;
                _serialPort.ReadTimeout = readTimeout;
                _serialPort.WriteTimeout = writeTimeout;
                _serialPort.Open();
                Thread.Sleep(mTxDelay);
            }
            catch (Exception ex)
            {
                lastException = ex;
                return 1;
            }
            return 0;
        }

        public int Write(byte[] buffer)
        {
            try
            {
                Thread.Sleep(mTxDelay);
                _serialPort.Write(buffer, 0, buffer.Length);
            }
            catch (Exception ex)
            {
                lastException = ex;
                return -1;
            }
            return 0;
        }

        public int Write(string testo)
        {
            return Write(Encoding.UTF8.GetBytes(testo));
        }

        /// <summary>
        /// Attende i primi byte fino al ReadTimeout, poi legge finché la risposta continua ad
        /// arrivare.
        /// </summary>
        public int Read(ref byte[] buffer)
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                int attesa = 0;
                int limite = _serialPort.ReadTimeout;
                while (attesa < limite)
                {
                    int n = _serialPort.BytesToRead;
                    if (n > 0)
                    {
                        byte[] parte = new byte[n];
                        n = _serialPort.Read(parte, 0, n);
                        ms.Write(parte, 0, n);
                        attesa = 0;
                        limite = 100;
                    }
                    else
                    {
                        Thread.Sleep(20);
                        attesa += 20;
                    }
                }
                buffer = ms.ToArray();
                return buffer.Length;
            }
            catch (Exception ex)
            {
                lastException = ex;
                return -1;
            }
        }

        public int Close()
        {
            try
            {
                if (_serialPort != null && _serialPort.IsOpen)
                {
                    _serialPort.Close();
                }
            }
            catch (Exception ex)
            {
                lastException = ex;
                return 1;
            }
            return 0;
        }

        public string lastExecptionMessage()
        {
            if (lastException != null) return lastException.Message;
            return "";
        }
    }
}
