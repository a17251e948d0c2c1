using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace GiornaleBordoWinServ
{
    /// <summary>
    /// Porta seriale del SuperNet (e base di quella dell'antenna Thrane). I metodi rendono 0 se
    /// riusciti e un valore diverso da 0 in caso di errore (Write: negativo), la cui causa è letta
    /// con lastExecptionMessage.
    /// </summary>
    public class COMManager
    {
        public SerialPort _serialPort;
        protected Exception lastException;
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

        /// <summary>
        /// Legge un frame fino al byte di stop compreso. Senza dati in attesa rende 0 con il buffer
        /// vuoto; un frame interrotto oltre il ReadTimeout è un errore (-1).
        /// </summary>
        public int Read(ref byte[] buffer, byte stopByte)
        {
            try
            {
                List<byte> frame = new List<byte>();
                if (_serialPort.BytesToRead > 0)
                {
                    int b;
                    do
                    {
                        b = _serialPort.ReadByte();
                        if (b < 0) break;
                        frame.Add((byte)b);
                    } while (b != stopByte);
                }
                buffer = frame.ToArray();
            }
            catch (Exception ex)
            {
                lastException = ex;
                return -1;
            }
            return 0;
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
            if (lastException != null)
                return lastException.Message;
            else
                return "";
        }
    }
}
