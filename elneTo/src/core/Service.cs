using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using Microsoft.Win32;

namespace elneTo.core
{
    /// <summary>
    /// Windows-service handling for Uninstall: finds the service of an older installation and
    /// removes it.
    /// </summary>
    internal class Service
    {
        /// <summary>
        /// True when a service of that name is registered and its executable (ImagePath, quotes
        /// ignored) is exePath, so a service of the same name from another folder is left alone.
        /// </summary>
        public bool IsServiceInstalled(string name, string exePath)
        {
            try
            {
                if (!ServiceController.GetServices().Any(s => s.ServiceName.Equals(name, StringComparison.OrdinalIgnoreCase)))
                    return false;

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + name))
                {
                    string imagePath = key?.GetValue("ImagePath") as string;
                    return imagePath != null
                        && imagePath.Trim().Trim('"').Equals(exePath.Trim().Trim('"'), StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite("Verifica servizio " + name + ": " + ex.Message, Log.logType.error, "", "");
                return false;
            }
        }

        /// <summary>
        /// Stops the service if it runs, then deletes it with the service control command
        /// (sc delete).
        /// </summary>
        public void RemoveService(string name)
        {
            try
            {
                using (ServiceController sc = new ServiceController(name))
                {
                    if (sc.Status != ServiceControllerStatus.Stopped && sc.Status != ServiceControllerStatus.StopPending)
                        sc.Stop();
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite("Arresto servizio " + name + ": " + ex.Message, Log.logType.warning, "", "");
            }

            try
            {
                ProcessStartInfo psi = new ProcessStartInfo("sc.exe", "delete \"" + name + "\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true
                };
                using (Process p = Process.Start(psi))
                {
                    string output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    Log.LogWrite("sc delete " + name + " (" + p.ExitCode + "): " + output.Trim(), p.ExitCode == 0 ? Log.logType.info : Log.logType.error, "", "");
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite("Rimozione servizio " + name + ": " + ex.Message, Log.logType.error, "", "");
            }
        }
    }
}
