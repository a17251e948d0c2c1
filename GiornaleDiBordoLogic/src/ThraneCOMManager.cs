using System;
using System.IO;
using System.Text;
using System.Threading;

namespace GiornaleBordoWinServ
{
    /// <summary>
    /// Porta seriale dell'antenna Thrane, a righe di testo: Init, Write e Close come la porta del
    /// SuperNet; Read rende il numero di byte letti (0 se non è arrivato niente entro il
    /// ReadTimeout, negativo in caso di errore).
    /// </summary>
    public class ThraneCOMManager : COMManager
    {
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
    }
}
