/*
 * Checks that the program's registry key exists under HKEY_LOCAL_MACHINE and loads the Environment
 * value into GlobalVariables.ambiente, logging each step.
 */
using Microsoft.Win32;
using System;
using System.Security.Permissions;

namespace GiornaleBordoWinServ
{
    public class LocalData
    {
        private const string keyPath = @"SOFTWARE\GiornaleDiBordo\";

        public static bool LoadRegistry()
        {
            try
            {
                GlobalRoutines.WriteEventInfoMessage("Carica il Registry");

                // Uses the 64-bit view on a 64-bit OS, so the same key is read whatever the
                // bitness of the process.
                RegistryKey keyLocalMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);

                RegistryKey rkPath = keyLocalMachine.OpenSubKey(keyPath, false);

                if (rkPath == null)
                {
                    GlobalRoutines.WriteEventInfoMessage("Chiave non esistente");
                    return false;
                }
                // RegistryManagement reopens the key; a missing value yields Esercizio, and false
                // is returned only when the result is empty.
                GlobalVariables.ambiente = RegistryManagement.GetRegistryValue(keyPath, "Environment", "Esercizio");
                GlobalRoutines.WriteEventInfoMessage("Ambiente: " + GlobalVariables.ambiente);

                if (string.IsNullOrEmpty(GlobalVariables.ambiente))
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                
                // Errors are only logged and then fall through to false.
                GlobalRoutines.WriteEventInfoMessage(e.Message);
            }

            return false;
        }


    }
}
