using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace elneTo.core
{
    /// <summary>
    /// The GNSS connector program (App.GB.pathGNSS + App.GB.GNSS) that feeds the position when the
    /// GNSS source is GNSSConnector: checks that it runs, starts it, brings its window to the front.
    /// </summary>
    public class Start
    {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        private const int SW_RESTORE = 9;

        private string NomeProcesso
        {
            get { return Path.GetFileNameWithoutExtension(App.GB.GNSS); }
        }

        private Process ProcessoGNSS()
        {
            Process[] processi = Process.GetProcessesByName(NomeProcesso);
            return processi.Length > 0 ? processi[0] : null;
        }

        /// <summary>
        /// True when the connector runs; when it does not, it is started from App.GB.pathGNSS.
        /// False when it cannot be found or started.
        /// </summary>
        public bool VerificaGNSS()
        {
            try
            {
                if (ProcessoGNSS() != null)
                    return true;

                string exe = App.GB.pathGNSS + App.GB.GNSS;
                if (!File.Exists(exe))
                {
                    Log.LogWrite("GNSS Connector non trovato: " + exe, Log.logType.warning, "", "");
                    return false;
                }

                ProcessStartInfo psi = new ProcessStartInfo(exe);
                psi.WorkingDirectory = App.GB.pathGNSS;
                Process p = Process.Start(psi);
                return p != null && !p.HasExited;
            }
            catch (Exception ex)
            {
                Log.LogWrite("Verifica GNSS Connector: " + ex.Message, Log.logType.error, "", "");
                return false;
            }
        }

        /// <summary>
        /// Brings the connector's window to the front, starting the connector if it does not run.
        /// </summary>
        public void PrimopianoGNSS()
        {
            try
            {
                Process p = ProcessoGNSS();
                if (p == null)
                {
                    VerificaGNSS();
                    return;
                }

                IntPtr handle = p.MainWindowHandle;
                if (handle != IntPtr.Zero)
                {
                    ShowWindow(handle, SW_RESTORE);
                    SetForegroundWindow(handle);
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite("Primo piano GNSS Connector: " + ex.Message, Log.logType.error, "", "");
            }
        }
    }
}
