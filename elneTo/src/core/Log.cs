using System;
using System.Diagnostics;
using System.IO;
using System.Data.SqlServerCe;
using System.Runtime.CompilerServices;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using elneTo.businessLayer;
using elneTo.dataLayer;

namespace elneTo.core
{
    /// <summary>
    /// Application log over log4net. Entries go to GiornaleDiBordo.log in the folder
    /// App.GB.pathLOG; the appender is set up on the first entry written after that folder is
    /// known, and entries written before then are dropped.
    /// </summary>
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

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Log));
        private static readonly object lockConfigurazione = new object();
        private static bool configurato = false;

        public static void LogWrite(string msg, logType type, string _mth = "", string _cls = "")
        {
            if (!configurato) Configura();

            if (string.IsNullOrEmpty(_mth))
            {
                // Frame 1 is the method that called LogWrite, so the caller's class and signature
                // are captured rather than LogWrite's own.
                StackFrame frame = new StackTrace().GetFrame(1);
                var currentMethod = frame.GetMethod();
                _cls = currentMethod.ReflectedType?.Name;
                _mth = currentMethod.ToString();
            }

            // Every entry has the layout "class | method - message".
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

        /// <summary>
        /// Records an application event in MV2J_LOG_ACCENSIONI (sent with the next message in its
        /// &lt;N&gt; section) together with the current trip, GPS position and battery level, and
        /// writes it to the log.
        /// </summary>
        public static void LogEvent(Utility.logType evento)
        {
            LogWrite("Evento " + evento, logType.info, "LogEvent", "Log");
            try
            {
                // stato is 1 while a trip is in progress; the GPS time is kept only with a fix.
                string gpsTimestamp = App.GB.gpsON ? App.GB.gpsTime : null;
                new DL_MV2J_LOG_ACCENSIONI().InserisciLog(nuovoProgrEvento(), (int)evento, Utility.isViaggioInCorso() ? 1 : 0, gpsTimestamp,
                    App.GB.latitudineGradiMinSec, App.GB.longitudineGradiMinSec, (int)App.GB.livelloBatteriaPerc, Utility.getIdTrip(), null);
            }
            catch (Exception ex)
            {
                LogWrite("Evento " + evento + " non registrato: " + ex.Message, logType.error, "LogEvent", "Log");
            }
        }

        /// <summary>
        /// Next progressive of MV2J_LOG_ACCENSIONI, 1 for the first event.
        /// </summary>
        private static string nuovoProgrEvento()
        {
            using (SqlCeConnection conn = new SqlCeConnection(App.GB.connstr))
            using (SqlCeCommand cmd = new SqlCeCommand("SELECT MAX(progr) FROM MV2J_LOG_ACCENSIONI", conn))
            {
                conn.Open();
                object max = cmd.ExecuteScalar();
                return (max == null || max == DBNull.Value ? 1 : Convert.ToInt32(max) + 1).ToString();
            }
        }

        /// <summary>
        /// Sets up a RollingFileAppender on the log folder. It is retried on later entries while
        /// the folder is not yet known.
        /// </summary>
        private static void Configura()
        {
            lock (lockConfigurazione)
            {
                if (configurato) return;
                try
                {
                    string cartella = CartellaLog();
                    if (string.IsNullOrEmpty(cartella)) return;
                    Directory.CreateDirectory(cartella);

                    PatternLayout layout = new PatternLayout("%date [%thread] %-5level %message%newline");
                    layout.ActivateOptions();
                    RollingFileAppender appender = new RollingFileAppender
                    {
                        File = Path.Combine(cartella, "GiornaleDiBordo.log"),
                        AppendToFile = true,
                        RollingStyle = RollingFileAppender.RollingMode.Size,
                        MaximumFileSize = "5MB",
                        MaxSizeRollBackups = 10,
                        StaticLogFileName = true,
                        LockingModel = new FileAppender.MinimalLock(),
                        Layout = layout
                    };
                    appender.ActivateOptions();
                    BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(Log).Assembly), appender);
                    configurato = true;
                }
                catch (Exception)
                {
                    // Without a usable folder (or where App cannot be loaded) nothing is written.
                    configurato = true;
                }
            }
        }

        /// <summary>
        /// The only place that reads App.GB, so Log can be loaded where the WPF App is not.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string CartellaLog()
        {
            return App.GB?.pathLOG;
        }
    }
}
