/*
 * Reads optional appSettings at construction and writes them into GlobalVariables. A missing or
 * empty key leaves the current value in place, and a bad value is logged as an error rather than
 * thrown.
 */
using System;

namespace GiornaleBordoWinServ
{
    /// <summary>
    /// Gestione file di configurazione
    /// </summary>
    public class ServiceSettings
    {
        public ServiceSettings()
        {
            // Lettura parametri
            string AppPath = System.Configuration.ConfigurationManager.AppSettings["ApplicationPath"];
            if (!string.IsNullOrEmpty(AppPath))
            {
                try
                {
                    GlobalVariables.LogDbPath= AppPath.Trim ();
                    // Only one trailing separator is removed: " C:\Data\ " becomes "C:\Data", but
                    // "C:\Data\\" becomes "C:\Data\".
                    if ( GlobalVariables.LogDbPath.EndsWith ("\\") || GlobalVariables.LogDbPath.EndsWith("/"))
                    {
                        GlobalVariables.LogDbPath= GlobalVariables.LogDbPath.Substring ( 0 ,  GlobalVariables.LogDbPath.Length -1);
                    }
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: ApplicationPath valore errato [" + AppPath + "] " + ex.Message);
                }
            }

            string TipoLog = System.Configuration.ConfigurationManager.AppSettings["TipoLog"];
            if (!string.IsNullOrEmpty(TipoLog))
            {
                try
                {
                    // A non-numeric value such as "abc" throws FormatException, so TipoLog keeps
                    // its previous value, 0 by default.
                    GlobalVariables.TipoLog = Convert.ToInt32(TipoLog);
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: TipoLog valore errato [" + TipoLog + "] " + ex.Message);
                }
            }
        }
    }
}
