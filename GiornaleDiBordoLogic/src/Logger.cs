using System;

namespace GiornaleBordoWinServ
{
    /// <summary>
    /// Traccia del dialogo con l'antenna Thrane, separata dal log del servizio: logger log4net
    /// "GiornaleBordoWinServ.Logger", a livello debug.
    /// </summary>
    public static class Logger
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Logger));

        public static void Log(string msg)
        {
            log.Debug(msg);
        }
    }
}
