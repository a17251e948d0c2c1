using System;
using System.IO;
using System.IO.Compression;

namespace GiornaleBordoWinServ
{
    /// <summary>
    /// Compressione del messaggio da spedire via satellite: i byte del messaggio compressi con
    /// GZip e resi come testo Base64.
    /// </summary>
    public static class ComprDeCompr
    {
        public static string Compress(byte[] messaggio)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress))
                {
                    gz.Write(messaggio, 0, messaggio.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }
    }
}
