/*
 * WCF service implementation that reports the service's status: GetServiceInfo reads shared fields
 * from GlobalVariables, copies them into an InfoServicesData and then clears the ones it reported.
 * Each stored exception, message buffer or transmission text therefore reaches only the first
 * client call made after it was recorded.
 */
using System;

namespace GiornaleBordoWinServ
{
    public class GioBoWCF : IGioBoWCF 
    {
        /// <summary>
        /// Execute a command and return the result
        /// </summary>
        /// <param name="CommandString">Command string to execute</param>
        /// <returns>Command execution result</returns>
        public string ExecuteCommand(string CommandString)
        {
            // Returns the input twice with a space between, so "abc" gives "abc abc".
            return CommandString+" "+ CommandString;
        }

        /// <summary>
        /// Return info data to WCF client
        /// </summary>
        /// <returns>Info data</returns>
        public InfoServicesData GetServiceInfo()
        {
            InfoServicesData RetValue = new InfoServicesData();

            // Reporting data: service release and last exception happens (if any) 
            if (GlobalVariables.WorkActiveInstance != null)
            {
                RetValue.Release = GlobalVariables.WorkActiveInstance.Release;
            }

            if (GlobalVariables.LastException != null)
            {
                // The timestamp is the time of this call, not the time the exception was stored.
                RetValue.LastExceptionMessage = DateTime.Now.ToString ( "yyyy-MM-dd HH:mm:ss") + Environment.NewLine+ GlobalVariables.LastException.Message;
                RetValue.LastExceptionStackTrace = GlobalVariables.LastException.StackTrace;
                // The stack trace can be null; otherwise it is cut to its first 8192 characters.
                if (RetValue.LastExceptionStackTrace != null && RetValue.LastExceptionStackTrace.Length > 8192)
                {
                    RetValue.LastExceptionStackTrace = RetValue.LastExceptionStackTrace.Substring(0, 8192);
                }
                GlobalVariables.LastException = null;
            }
            if (GlobalVariables.InfoMessage.Length > 0)
            {
                // The 19-character timestamp and the newline are added before the 8192 cap, so on
                // Windows a full 8192-character buffer loses its last 21 characters.
                RetValue.InfoMessage = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine + GlobalVariables.InfoMessage;
                if (RetValue.InfoMessage.Length > 8192)
                {                    
                    RetValue.InfoMessage = RetValue.InfoMessage.Substring(0, 8192);
                }
                GlobalVariables.InfoMessage = "";
            }
            if ( GlobalVariables.InfoUltimaTrasmissione.Length > 0)
            {
                // Unlike InfoMessage, this text gets no timestamp.
                RetValue.DatiUltimaTrasmissione = GlobalVariables.InfoUltimaTrasmissione;
                if (RetValue.DatiUltimaTrasmissione.Length > 8192)
                {                    
                    RetValue.DatiUltimaTrasmissione = RetValue.DatiUltimaTrasmissione.Substring(0, 8192);
                }
                GlobalVariables.InfoUltimaTrasmissione = "";
            }
            return RetValue;
        }
    }
}
