/*
 * Static helpers that read, write, create and delete registry keys, opening the base key in the
 * 64-bit view on a 64-bit OS and in the 32-bit view otherwise. GetRegistryValue and
 * SetRegistryValue go through GetRegistryKey, which works only under HKEY_LOCAL_MACHINE.
 * CreateRegistrykey and DeleteRegistrykey open the base keys themselves, and DeleteRegistrykey can
 * also use HKEY_CURRENT_USER. Both log through GlobalRoutines.WriteEventInfoMessage and report
 * failure as false instead of throwing.
 */
using System;
using System.Linq;
using Microsoft.Win32;

namespace GiornaleBordoWinServ
{
    public class RegistryManagement
    {

        public static RegistryKey GetRegistryKey(string keyPath, RegistryKeyPermissionCheck permision)
        {
            RegistryKey keyLocalMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
            // A null or empty path returns the base key itself; a missing subkey returns null.
            return string.IsNullOrEmpty(keyPath) ? keyLocalMachine : keyLocalMachine.OpenSubKey(keyPath, permision);
        }

        public static string GetRegistryValue(string keyPath, string keyName, string defaultVal)
        {
            RegistryKey rkPath = GetRegistryKey(keyPath, RegistryKeyPermissionCheck.ReadSubTree);
            // Gives null when the key is missing and the default when only the value is missing;
            // otherwise it gives the stored value's ToString text.
            return rkPath == null ? null : rkPath.GetValue(keyName, defaultVal).ToString();
        }

        public static void SetRegistryValue(string keyPath, string keyName, string defaultVal)
        {
            RegistryKey rkPath = GetRegistryKey(keyPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            // Does nothing when the key cannot be opened, so a missing key is not created here.
            rkPath?.SetValue(keyName, defaultVal);
        }

        public static bool CreateRegistrykey(string keyPath, string key, string keyValue)
        {
            try
            {
                GlobalRoutines.WriteEventInfoMessage("Prova ad aprire la subkey");

                RegistryKey keyLocalMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);

                RegistryKey rkPath = keyLocalMachine.OpenSubKey(keyPath, true);

                if (rkPath == null)
                {
                    GlobalRoutines.WriteEventInfoMessage("Chiave di registro no presente, la crea...");

                    // The key is created and then reopened with write access, so rkPath can be
                    // used for the value write below.
                    keyLocalMachine.CreateSubKey(keyPath);

                    rkPath = keyLocalMachine.OpenSubKey(keyPath, true);
                }

                // An empty value name skips the write, yet the method still returns true once the
                // key exists.
                if (key != "" && rkPath != null)
                {
                    rkPath.SetValue(key, keyValue, Microsoft.Win32.RegistryValueKind.String);
                }

                return true;
            }
            catch (Exception e)
            {
                
                GlobalRoutines.WriteEventInfoMessage(e.Message);
            }
            return false;
        }

        public static bool DeleteRegistrykey(string keyPath)
        {
            try
            {
               

                GlobalRoutines.WriteEventInfoMessage("Prova ad aprire la subkey");
                string keyPathFix;

                // The hive name must begin the path, since its length is cut from the front, e.g.
                // HKEY_LOCAL_MACHINE\SOFTWARE\X becomes SOFTWARE\X.
                if (keyPath.Contains(@"HKEY_LOCAL_MACHINE\"))
                {

                    keyPathFix = keyPath.Substring("HKEY_LOCAL_MACHINE\\".Length, keyPath.Length - "HKEY_LOCAL_MACHINE\\".Length);

                    RegistryKey keyLocalMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);

             
                    bool isExist = false;

                    // A missing key returns false; an existing one is deleted together with all
                    // its subkeys.
                    if (keyLocalMachine.OpenSubKey(keyPathFix, true) != null)
                    {
                        isExist = true;

                    }
                    else
                    {
                        GlobalRoutines.WriteEventInfoMessage("Chiave del registro non esistente... " + keyPathFix);

                        return false;

                    }

                    if (isExist)
                    {
                        GlobalRoutines.WriteEventInfoMessage("Chiave del registr esistente, la elimina " + keyPathFix);

                        keyLocalMachine.DeleteSubKeyTree(keyPathFix);
                    }
                }
                // The current-user branch follows the same steps. A path naming neither hive
                // deletes nothing and still returns true.
                if (keyPath.Contains(@"HKEY_CURRENT_USER\"))
                {
                    keyPathFix = keyPath.Substring("HKEY_CURRENT_USER\\".Length, keyPath.Length - "HKEY_CURRENT_USER\\".Length);

                    RegistryKey keyCurrentUser = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);

                    bool isExist = false;

                    if (keyCurrentUser.OpenSubKey(keyPathFix, true) != null)
                    {
                        isExist = true;

                    }
                    else
                    {
                        GlobalRoutines.WriteEventInfoMessage("Chiave del registro non esistente... " + keyPathFix);
                        GlobalRoutines.WriteEventInfoMessage("Completato");
                        return false;
                    }

                    if (isExist)
                    {
                        GlobalRoutines.WriteEventInfoMessage("Chiave del registr esistente, la elimina " + keyPathFix);
                        GlobalRoutines.WriteEventInfoMessage("Completato");
                        keyCurrentUser.DeleteSubKeyTree(keyPathFix);
                    }
                }


                return true;
            }
            catch (Exception e)
            {
                // Any exception is logged, and the method returns false.
                GlobalRoutines.WriteEventInfoMessage(e.Message);
            }
            return false;
        }

      

    }
}
