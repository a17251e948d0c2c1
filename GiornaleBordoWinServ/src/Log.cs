/*
 * Wraps one static log4net logger so that each message is written as a single line, prefixed with
 * the calling class and method, at the level chosen by logType.
 */
using System.Diagnostics;
using log4net.Config;
using log4net.Layout;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;

namespace GiornaleBordoWinServ
{
    class Log
    {
        public enum logType
        {
            debug,
            info,
            error,
            fatal,
            warning
        }

        public enum logTypeEvent
        {
            GPS_ON = 3,
            GPS_OFF = 2,
            ACCENSIONE = 1,
            SPEGNIMENTO = 0
        }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Log));

        public static void LogWrite(string msg, logType type, string _mth = "", string _cls = "")
        {
            //https://coderwall.com/p/-h6xvw/get-the-name-of-the-current-method-from-a-static-method

            if (string.IsNullOrEmpty(_mth)) {
                // Frame 1 is the caller of LogWrite, so the prefix names it; a _cls passed with an
                // empty _mth is overwritten here.
                StackFrame frame = new StackTrace().GetFrame(1);
                var currentMethod = frame.GetMethod();
                _cls = currentMethod.ReflectedType.Name;
                // MethodInfo.ToString gives the signature, e.g. "Void OnStart(System.String[])".
                _mth = currentMethod.ToString();
            }

            // Each level goes to the matching log4net call; e.g. warning from OnStart goes to Warn
            // as "GestGioBordoClass | Void OnStart(System.String[]) - msg".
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

    }
}
