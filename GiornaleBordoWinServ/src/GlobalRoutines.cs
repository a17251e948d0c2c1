/*
 * Logging fan-out for the service: each Write method sends the message to log4net through Log,
 * appends it to the capped InfoMessage buffer that GetServiceInfo drains, and writes it to the
 * Windows event log. Any exception is stored in GlobalVariables.LastException instead of being
 * thrown, so a logging failure never reaches the caller, but the steps after the failing one are
 * skipped.
 */
using System;
using System.Diagnostics;

namespace GiornaleBordoWinServ
{
    public class GlobalRoutines
    {
        public static void WriteEventInfoMessage(string msg)
        {
            try
            {
                Log.LogWrite(msg, Log.logType.info);
                // With append and a cap of 8192, the oldest text is kept: once the buffer is full,
                // new messages are cut off and old ones stay.
                GlobalVariables.InfoMessage = AddMax(Environment.NewLine + msg, GlobalVariables.InfoMessage, 8192, true);
                // When the source is flagged as available, the entry goes under "GiornaleDiBordo"
                // with an entry type; otherwise a new EventLog instance writes it with no type
                // given.
                if (GlobalVariables.LogEventSourceOK)
                {
                    EventLog.WriteEntry("GiornaleDiBordo", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine + msg, EventLogEntryType.Information);
                }
                else
                {
                    EventLog el = new EventLog();
                    el.WriteEntry(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine +  msg);
                }
            }
            catch (Exception ex)
            {
                GlobalVariables.LastException = ex;
            }
        }
        public static void WriteEventErrorMessage(string msg)
        {
            try
            {
                Log.LogWrite(msg, Log.logType.error);
                GlobalVariables.InfoMessage = AddMax(Environment.NewLine + msg, GlobalVariables.InfoMessage, 8192, true);
                if (GlobalVariables.LogEventSourceOK)
                {
                    EventLog.WriteEntry("GiornaleDiBordo", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")+Environment.NewLine+msg, EventLogEntryType.Error);
                }
                else
                {
                    EventLog el = new EventLog();
                    el.WriteEntry(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine + msg);
                }
            }
            catch (Exception ex)
            {

                GlobalVariables.LastException = ex;
            }
        }

        public static void WriteEventWarningMessage(string msg)
        {
            try
            {
                Log.LogWrite(msg, Log.logType.warning);
                GlobalVariables.InfoMessage = AddMax(Environment.NewLine + msg, GlobalVariables.InfoMessage, 8192, true);
                if (GlobalVariables.LogEventSourceOK)
                {
                    EventLog.WriteEntry("GiornaleDiBordo", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine + msg, EventLogEntryType.Warning);
                }
                else
                {
                    EventLog el = new EventLog();
                    el.WriteEntry(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine + msg);
                }
            }
            catch (Exception ex)
            {
                GlobalVariables.LastException = ex;
            }
        }
        /// <summary>
        /// Joins two strings and keeps only the first Max characters; append=true puts inStr after
        /// TotStr, and false puts it before. For example, a TotStr of 8190 characters plus
        /// "\r\nabc" makes 8195, which is cut to 8192, so only the newline and "a" survive.
        /// </summary>
        public static string AddMax(string inStr, string TotStr, int Max, bool append)
        {
            string RetVal;
            if (append)
            {
                RetVal = TotStr + inStr;
            }
            else
            {
                RetVal = inStr + TotStr;
            }
            if (RetVal.Length > Max)
            {
                return RetVal.Substring(0, Max);
            }
            else
            {
                return RetVal;
            }
        }

    }
}
