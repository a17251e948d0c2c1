/*
 * Persists the settings held in App.GB to a subkey under HKEY_LOCAL_MACHINE, reads them back, and
 * keeps Windows Task Scheduler logon tasks in step with the autostart and GNSS settings.
 * LoadRegistry fills App.GB from the registry with fallback defaults. SaveRegistry writes the
 * settings as strings and then calls SetAutoStart, which creates or deletes two tasks through
 * TaskCreator. Booleans are stored as True/False and enums by member name, so loading parses them
 * back with TryParse. Registry failures are logged and returned as false; the Task Scheduler
 * helpers throw and rely on SetAutoStart to catch.
 */
using gdbLib;
using System;
using System.Data;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using elneTo.dataLayer;
using elneTo.core;
using static elneTo.App.GlobalData;

namespace elneTo.businessLayer
{
    public class LocalData
    {
        /// <summary>
        /// Relative to HKEY_LOCAL_MACHINE; the same string, trailing backslash included, is passed
        /// to OpenSubKey, CreateSubKey and RegistryManagement.
        /// </summary>
        private const string keyPath = @"SOFTWARE\GiornaleDiBordo\";

        /// <summary>
        /// Returns true only when the subkey exists and every value was read. False means either
        /// the key is missing (only the CSV folder then gets a default) or an exception was logged.
        /// </summary>
        public static bool LoadRegistry()
        {
            try
            {
                Log.LogWrite("Carica il Registry", Log.logType.debug, "", "");


                // Apri la chiave di registro locale
                RegistryKey key =
                     RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                            Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);

                // Imposta la chiave di registro alla sottochiave specifica
                RegistryKey subKey = key.OpenSubKey(keyPath);

                // se non esiste la chiave del registro di Windows, imposta la cartella CSV di default
                if (subKey == null)
                {
                    Log.LogWrite("Chiave Registry non esistente", Log.logType.debug, "", "");

                    // Fallback chain for the CSV folder: keep the current value, else use the
                    // user's Documents folder, else pathSettings. If reading pathSettings throws
                    // UnauthorizedAccessException, the executable's base directory is used.
                    if (string.IsNullOrEmpty(App.GB.CSVUserFolder))
                    {
                        App.GB.CSVUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    }

                    if (string.IsNullOrEmpty(App.GB.CSVUserFolder) || !Directory.Exists(App.GB.CSVUserFolder))
                    {
                        try
                        {
                            App.GB.CSVUserFolder = App.GB.pathSettings;
                        }
                        catch (UnauthorizedAccessException)
                        {
                            App.GB.CSVUserFolder = AppDomain.CurrentDomain.BaseDirectory;
                        }
                    }

                    // Returns false even though the CSV folder was set, so a missing key can be
                    // told apart from a successful load.
                    return false;
                }
                else
                {
                    // Leggi i suoi valori se esiste
                    App.GB.chiaveHd = RegistryManagement.GetRegistryValue(keyPath, "Hk", "");
                    // Each default applies only when the value is absent. A stored value that does
                    // not parse as a bool makes TryParse set the flag to false, not to the
                    // default.
                    string readerValue = RegistryManagement.GetRegistryValue(keyPath, "Reader", "True");
                    Boolean.TryParse(readerValue, out App.GB.usaLettorePDFEmbedded);
                    App.GB.ambiente = RegistryManagement.GetRegistryValue(keyPath, "Environment", "Esercizio");
                    readerValue = RegistryManagement.GetRegistryValue(keyPath, "Init", "");
                    // Init has an empty default, so a missing value always yields false.
                    Boolean.TryParse(readerValue, out App.GB.init);
                    readerValue = RegistryManagement.GetRegistryValue(keyPath, "Autostart", "True");
                    Boolean.TryParse(readerValue, out App.GB.autostart);
                    readerValue = RegistryManagement.GetRegistryValue(keyPath, "SoundStart", "True");
                    Boolean.TryParse(readerValue, out App.GB.suonoStart);
                    // SaveRegistry writes the enum's name, so the value round-trips by name;
                    // unknown or renamed text falls back to GNSSConnector.
                    string sourceString = RegistryManagement.GetRegistryValue(keyPath, "GNSSsource", gnssTypeSource.GNSSConnector.ToString());

                    // Conversione
                    if (Enum.TryParse<gnssTypeSource>(sourceString, out gnssTypeSource result))
                        App.GB.gnssSource = result;
                    else
                        App.GB.gnssSource = gnssTypeSource.GNSSConnector;

                    // Same name-based round trip for the map source, with OpenStreetMap as the
                    // fallback.
                    sourceString = RegistryManagement.GetRegistryValue(keyPath, "MapSource", mapTypeSource.OpenStreetMap.ToString());

                    // Conversione
                    if (Enum.TryParse<mapTypeSource>(sourceString, out mapTypeSource result2))
                        App.GB.mapSource = result2;
                    else
                        App.GB.mapSource = mapTypeSource.OpenStreetMap;

                    App.GB.cf = RegistryManagement.GetRegistryValue(keyPath, "CF", "");

                    // Read afresh here, so a blank stored CSVFolder discards any folder set
                    // earlier and runs the same fallback chain as the missing-key branch.
                    App.GB.CSVUserFolder = RegistryManagement.GetRegistryValue(keyPath, "CSVFolder", "");
                    if (string.IsNullOrEmpty(App.GB.CSVUserFolder))
                    {
                        App.GB.CSVUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    }

                    if (string.IsNullOrEmpty(App.GB.CSVUserFolder) || !Directory.Exists(App.GB.CSVUserFolder))
                    {
                        try
                        {
                            App.GB.CSVUserFolder = App.GB.pathSettings;
                        }
                        catch (UnauthorizedAccessException)
                        {
                            App.GB.CSVUserFolder = AppDomain.CurrentDomain.BaseDirectory;
                        }
                    }
                    Log.LogWrite("Path CSV: " + App.GB.CSVUserFolder, Log.logType.debug, "", "");

                }

                Log.LogWrite("Completato", Log.logType.debug, "", "");
                return true;

            }
            catch (Exception ex)
            {
                // Values read before the failure stay in App.GB, so the settings may be partly
                // loaded when false is returned.
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
            }
            return false;
        }

        /// <summary>
        /// Stores FingerPrint.Value() in chiaveHd so it is persisted as Hk together with the other
        /// settings, then returns SaveRegistry's result.
        /// </summary>
        public static bool salvaDefault()
        {
            // salva l'impronta della macchina
            App.GB.chiaveHd = FingerPrint.Value();
            Log.LogWrite("Salva Registry...", Log.logType.debug, "", "");

            // Salva le impostazioni
            if (!SaveRegistry())
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Writes the App.GB settings to the subkey, creating the subkey when it is absent, then
        /// refreshes the scheduled tasks. Writing under HKEY_LOCAL_MACHINE needs write access;
        /// otherwise the exception is logged and false is returned.
        /// </summary>
        public static bool SaveRegistry()
        {
            try
            {
                Log.LogWrite("Prova ad aprire il Registry", Log.logType.debug, "", "");
                // Apri la chiave di registro locale
                RegistryKey key =
                     RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                            Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);

                // Imposta la chiave di registro alla sottochiave specifica
                RegistryKey subKey = key.OpenSubKey(keyPath, true);

                // se non esiste la chiave del registro di Windows, crearla
                if (subKey == null)
                {
                    Log.LogWrite("Chiave Registry non esistente, la crea", Log.logType.debug, "", "");
                    // The handle returned by CreateSubKey is not kept, so the key is reopened with
                    // write access in the next step.
                    key.CreateSubKey(keyPath);
                    subKey = key.OpenSubKey(keyPath, true);
                }

                if (subKey != null)
                {
                    Log.LogWrite("Scrive il valore", Log.logType.debug, "", "");
                    // Scrivi il valore
                    subKey.SetValue("Hk", App.GB.chiaveHd, RegistryValueKind.String);
                    subKey.SetValue("Environment", App.GB.ambiente, RegistryValueKind.String);
                    // With RegistryValueKind.String, bools and enums are stored in their text form
                    // (True/False and the member name), which is what LoadRegistry parses back.
                    subKey.SetValue("Reader", App.GB.usaLettorePDFEmbedded, RegistryValueKind.String);
                    subKey.SetValue("Init", App.GB.init, RegistryValueKind.String);
                    subKey.SetValue("Autostart", App.GB.autostart, RegistryValueKind.String);

                    subKey.SetValue("SoundStart", App.GB.suonoStart, RegistryValueKind.String);
                    subKey.SetValue("GNSSsource", App.GB.gnssSource, RegistryValueKind.String);
                    subKey.SetValue("MapSource", App.GB.mapSource, RegistryValueKind.String);
                    // GNSSAutoStart is derived rather than held in App.GB: it is True exactly when
                    // the source is GNSSConnector, the same condition SetAutoStart uses for the
                    // GNSS task.
                    subKey.SetValue("GNSSAutoStart", App.GB.gnssSource == gnssTypeSource.GNSSConnector, RegistryValueKind.String);
                    subKey.SetValue("CF", App.GB.cf, RegistryValueKind.String);
                    subKey.SetValue("CSVFolder", App.GB.CSVUserFolder, RegistryValueKind.String);
                    subKey.Close();
                }
                else
                {
                    Log.LogWrite("Chiave Registry non esistente, impossibile crearla", Log.logType.debug, "", "");
                }
                // Runs even when the subkey could not be opened, so the scheduled tasks follow the
                // in-memory settings whether or not they were saved.
                SetAutoStart();

                return true;
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
            }
            return false;
        }

        /// <summary>
        /// Returns true with the stored coordinates only when the subkey exists and ForcePosition
        /// is exactly "True" (a case-sensitive match; also the default when the value is absent).
        /// Otherwise both outs stay empty and the result is false.
        /// </summary>
        public static bool LoadPosition(out string longitude, out string latitude)
        {
            // The outs are assigned up front so every return path, including the catch, leaves
            // them defined as empty strings.
            longitude = "";
            latitude = "";

            try
            {
                // Apri la chiave di registro locale
                RegistryKey key =
                     RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                            Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);

                // Imposta la chiave di registro alla sottochiave specifica
                RegistryKey subKey = key.OpenSubKey(keyPath);

                // se non esiste la chiave del registro di Windows, esce
                if (subKey == null)
                {
                    return false;
                }

                // Leggi il valore se esiste
                string forcePosition = RegistryManagement.GetRegistryValue(keyPath, "ForcePosition", "True");
                if (forcePosition == "True")
                {
                    // Coordinates come back as raw strings, empty when absent; no numeric check
                    // happens here.
                    longitude = RegistryManagement.GetRegistryValue(keyPath, "Longitude", "");
                    latitude = RegistryManagement.GetRegistryValue(keyPath, "Latitude", "");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
            }

            return false;
        }

        // abilita autostart per l'applicazione e per il GNSS connector
        public static void SetAutoStart()
        {
            // Creazione del task di avvio di gdb
            string taskName = "Giornale di Bordo";
            // pathSettings is concatenated directly, so it must end with a path separator for the
            // executable path to be valid.
            string appPath = App.GB.pathSettings + "elneTo.exe";
            try
            {
                // Either creates or removes the task, so the scheduler matches the autostart flag.
                // Each task has its own try, so a failure on the first one does not skip the
                // second.
                if (App.GB.autostart)
                {
                    TaskCreator.CreateTask(taskName, appPath);
                    Log.LogWrite("Task autorun GDB creato con successo", Log.logType.debug, "", "");
                }
                else
                {
                    TaskCreator.DeleteTask(taskName);
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown by TaskCreator end up here and are shown to the user rather
                // than logged.
                MessageBoxEx.Show(ex.Message, "Creazione task per autorun GDB", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Creazione del task di avvio di gnss
            taskName = "Giornale di Bordo - GNSS Connector";
            // The GNSS helper follows the same pattern: its path is pathGNSS plus the GNSS file
            // name, and its task is kept only while GNSSConnector is the chosen source.
            appPath = App.GB.pathGNSS + App.GB.GNSS;

            try
            {
                if (App.GB.gnssSource == gnssTypeSource.GNSSConnector)
                {
                    TaskCreator.CreateTask(taskName, appPath);
                    Log.LogWrite("Task autorun GNSS creato con successo", Log.logType.debug, "", "");
                }
                else
                {
                    TaskCreator.DeleteTask(taskName);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Creazione task per autorun GNSS", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
    }

    // -------------------- UTILS---------------------

    public class RegistryManagement
    {

        // finds the registry
        public static RegistryKey GetRegistryKey(string keyPath, RegistryKeyPermissionCheck permision)
        {
            // Picks the view that matches OS bitness so a 32-bit process still reaches the 64-bit
            // hive. An empty keyPath returns the root itself; a missing subkey gives null.
            RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                            Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);

            return String.IsNullOrEmpty(keyPath) ? root : root.OpenSubKey(keyPath, permision);
        }

        // gets the registry value
        public static string GetRegistryValue(string keyPath, string keyName, string defaultVal)
        {
            // Returns the stored value as text, or defaultVal when the name is absent. When the
            // key itself is missing it returns null, not defaultVal.
            RegistryKey registryKey = GetRegistryKey(keyPath, RegistryKeyPermissionCheck.ReadSubTree);

            if (registryKey != null)
                return registryKey.GetValue(keyName, defaultVal).ToString();

            return null;
        }

        // sets the registry value
        public static void SetRegistryValue(string keyPath, string keyName, string defaultVal)
        {
            // Writes nothing when the key does not exist, because this method never creates it;
            // the string is stored as a string value.
            RegistryKey registryKey = GetRegistryKey(keyPath, RegistryKeyPermissionCheck.ReadWriteSubTree);

            if (registryKey != null)
                registryKey.SetValue(keyName, defaultVal);

        }
        /// <summary>
        /// Ensures keyPath exists under HKEY_LOCAL_MACHINE and, when key is non-empty, writes
        /// keyValue as a string. An empty key only creates the subkey, and the result is still
        /// true.
        /// </summary>
        public static bool CreateRegistrykey(string keyPath, string key, string keyValue)
        {
            try
            {
                Log.LogWrite("Try open Registry subkey", Log.logType.debug, "", "");
                // Apri la chiave di registro locale
                RegistryKey registry =
                     RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                            Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);

                // Imposta la chiave di registro alla sottochiave specifica
                RegistryKey subKey = registry.OpenSubKey(keyPath, true);

                // se non esiste la chiave del registro di Windows, crearla
                if (subKey == null)
                {
                    Log.LogWrite("Registry key not exists, creating", Log.logType.debug, "", "");
                    registry.CreateSubKey(keyPath);
                    subKey = registry.OpenSubKey(keyPath, true);
                }

                if (key != "")
                    if (subKey != null)
                    {
                        subKey.SetValue(key, keyValue, RegistryValueKind.String);
                    }
                return true;
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
            }
            return false;
        }

        /// <summary>
        /// Takes a full path with its hive prefix: HKEY_LOCAL_MACHINE\SOFTWARE\X is stripped to
        /// SOFTWARE\X and that subtree is deleted. Returns false when the subkey is missing, and
        /// true when it is deleted or when neither prefix appears.
        /// </summary>
        public static bool DeleteRegistrykey(string keyPath)
        {
            try
            {
                string subKeyPath;
                Log.LogWrite("Try open Registry subkey " + keyPath, Log.logType.debug, "", "");
                if (keyPath.Contains(@"HKEY_LOCAL_MACHINE\"))
                {
                    // Assumes the prefix sits at the start of keyPath: the prefix length is
                    // skipped and the remainder kept.
                    subKeyPath = keyPath.Substring(@"HKEY_LOCAL_MACHINE\".Length, keyPath.Length - @"HKEY_LOCAL_MACHINE\".Length);

                    // Apri la chiave di registro locale
                    RegistryKey registry =
                         RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                            Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);

                    // Imposta la chiave di registro alla sottochiave specifica
                    RegistryKey subKey = registry.OpenSubKey(subKeyPath, true);
                    if (subKey == null)
                    {
                        Log.LogWrite("Registry key not exists... " + subKeyPath, Log.logType.debug, "", "");

                        return false;
                    }

                    Log.LogWrite("Registry key exists, delete " + subKeyPath, Log.logType.debug, "", "");
                    // DeleteSubKeyTree removes the key together with all its children, and is
                    // called on the root rather than on the opened subKey.
                    registry.DeleteSubKeyTree(subKeyPath);
                }

                // Handled like the HKEY_LOCAL_MACHINE case, but against HKEY_CURRENT_USER.
                if (keyPath.Contains(@"HKEY_CURRENT_USER\"))
                {
                    subKeyPath = keyPath.Substring(@"HKEY_CURRENT_USER\".Length, keyPath.Length - @"HKEY_CURRENT_USER\".Length);

                    RegistryKey registry =
                         RegistryKey.OpenBaseKey(RegistryHive.CurrentUser,
                            Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);

                    // Imposta la chiave di registro alla sottochiave specifica
                    RegistryKey subKey = registry.OpenSubKey(subKeyPath, true);
                    if (subKey == null)
                    {
                        Log.LogWrite("Registry key not exists... " + subKeyPath, Log.logType.debug, "", "");
                        return false;
                    }

                    Log.LogWrite("Registry key exists, delete " + subKeyPath, Log.logType.debug, "", "");
                    registry.DeleteSubKeyTree(subKeyPath);
                }


                return true;
            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message, Log.logType.error, "", "");
            }
            return false;
        }
    }

    // Task Scheduler
    internal class TaskCreator
    {
        /// <summary>
        /// Creates or updates a task in the root folder. An existing definition is reused, and its
        /// triggers and actions are cleared so re-running does not pile up duplicates. A single
        /// logon trigger with a 30-second delay and a single exec action are then registered under
        /// taskName.
        /// </summary>
        public static void CreateTask(string taskName, string appPath)
        {
            using (TaskService ts = new TaskService())
            {
                // Apriamo il task se esiste, altrimenti ne creiamo uno nuovo
                TaskDefinition td = ts.GetTask(taskName)?.Definition ?? ts.NewTask();

                // Configurazioni del task
                td.RegistrationInfo.Description = "Auto run per Giornale di Bordo";
                // The highest run level starts the program elevated without a UAC prompt, and
                // InteractiveToken runs it in the logged-on user's session.
                td.Principal.RunLevel = TaskRunLevel.Highest; // Esegui come amministratore
                td.Principal.LogonType = TaskLogonType.InteractiveToken;

                td.Settings.DisallowStartIfOnBatteries = false; // Permette l'esecuzione su batteria
                td.Settings.StopIfGoingOnBatteries = false; // Non fermare se passa su batteria
                td.Settings.AllowHardTerminate = true; // Consente di killare il processo
                td.Settings.StartWhenAvailable = true; // Avvia se perde una schedulazione
                td.Settings.RunOnlyIfNetworkAvailable = false; // Esegui anche senza rete

                // Trigger: avvio dopo 30s dal logon
                td.Triggers.Clear();
                LogonTrigger lt = new LogonTrigger { Delay = TimeSpan.FromSeconds(30) };
                td.Triggers.Add(lt);

                // Azione: avvio del programma specificato
                td.Actions.Clear();
                // appPath is passed as the executable only, with no arguments or working
                // directory.
                td.Actions.Add(new ExecAction(appPath));

                // Salva il task
                ts.RootFolder.RegisterTaskDefinition(taskName, td);

                Log.LogWrite("Task registrato con successo", Log.logType.debug, "", "");
            }
        }

        /// <summary>
        /// Deletes the task only if it exists, so calling this when autostart is already off just
        /// logs that nothing was found.
        /// </summary>
        public static void DeleteTask(string taskName)
        {
            using (TaskService ts = new TaskService())
            {
                // Verifica se il task esiste prima di cancellarlo
                Task existingTask = ts.GetTask(taskName);
                if (existingTask != null)
                {
                    // The second argument makes DeleteTask throw when the task is missing; the
                    // existence check above avoids that.
                    ts.RootFolder.DeleteTask(taskName, true);
                    Log.LogWrite("Task eliminato con successo", Log.logType.debug, "", "");
                }
                else
                {
                    Log.LogWrite("Task non trovato...", Log.logType.debug, "", "");
                }
            }
        }
    }
}
