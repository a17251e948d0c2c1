/*
 * Process-wide static state shared by the service, the logging routines, the settings loader and
 * the WCF endpoint.
 */
using GiornaleBordoWinServ;
using System;
using System.Threading;

namespace GiornaleBordoWinServ
{
    public class GlobalVariables
    {
        public static bool MustStop;
        // Variabili globali di servizio
        public static Exception LastException = null;
        public static string InfoUltimaTrasmissione = "";
        /// <summary>
        /// GlobalRoutines appends to this up to 8192 characters and GetServiceInfo resets it to "";
        /// it must stay non-null because its Length is read.
        /// </summary>
        public static string InfoMessage = "";
        /// <summary>
        /// This default is replaced by the ApplicationPath setting in ServiceSettings.
        /// </summary>
        public static string LogDbPath = @"C:\GiornaleBordoService";
        public static ServiceSettings ServiceSettings = null;
        public static ManualResetEventSlim mrEvt = null;
        public static string Fase = "";
        public static bool LogEventSourceOK=false ;
        public static WorkInterface WorkActiveInstance = null;
        public static WorkInterface WorkCandidateInstance = null; 
        public static byte[] dllBinary = null;
        public static byte[] dllBinaryCandidate = null;
        public static string soapAddress = "";
        public static string ambiente = "";        
        public static int TipoLog=0;
    }
}
