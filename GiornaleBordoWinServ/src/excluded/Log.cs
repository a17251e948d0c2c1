/*
 * Thin wrapper over a log4net logger: LogWrite puts the calling class and method in front of each
 * message and routes it to the log4net level that matches logType.
 */
using log4net;
using System.Reflection;
using System.Diagnostics;

namespace GiornaleBordoWinServ
{
    internal class Log
    {
        //Start logs -> Inizio logger
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public enum logType { debug, info, error, fatal, warning }

        /// <summary>
        ///Log "Input messages
        ///_mth = caller method, _cls = Class
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="type"></param>
        /// <param name="_mth"></param>
        /// <param name="_cls"></param>
        public static void LogWrite(string msg, logType type, string _mth = "",
                                    string _cls = "")
        {
            if (string.IsNullOrEmpty(_mth))
            {
                // Frame 1 is the direct caller of LogWrite; called from
                // GlobalRoutines.WriteEventInfoMessage, the line reads "GlobalRoutines | Void
                // WriteEventInfoMessage(System.String) - msg". Any _cls passed in is overwritten
                // here.
                System.Diagnostics.StackTrace stackTrace = new StackTrace();
                System.Reflection.MethodBase methodBase = stackTrace.GetFrame(1).GetMethod();
                _cls = methodBase.ReflectedType.Name.ToString();
                _mth = methodBase.ToString();
            }
            // Whether an entry is actually written depends on log4net's configured level for this
            // logger.
            switch (type)
            {
                case logType.info:
                    log.Info(_cls + " | " + _mth + " - " + msg);
                    break;
                case logType.error:
                    log.Error(_cls + " | " + _mth + " - " + msg);
                    break;
                case logType.fatal:
                    log.Fatal(_cls + " | " + _mth + " - " + msg);
                    break;
                case logType.warning:
                    log.Warn(_cls + " | " + _mth + " - " + msg);
                    break;
                case logType.debug:
                    log.Debug(_cls + " | " + _mth + " - " + msg);
                    break;
                default:
                    break;
            }
        }

        //End logs -> Fine logger
        public enum logTypeEvent
        {
            ACCENSIONE = 1,
            SPEGNIMENTO = 0,
            GPS_ON = 3,
            GPS_OFF = 2
        }
    }
}
