/*
 * Finds an earlier installation of the application and removes it before the new one continues.
 * VerificaInstallazione runs the steps in a fixed order: running process, uninstall registry
 * entry, Windows service, installation folder, then shortcuts. Each step except the process check
 * and the shortcuts first probes without changing anything, such as CercaRegistry(false) or
 * CleanFile(false), and acts only after ConfermaUtente. The shared utenteAvvertito flag means that
 * after the first prompt the later steps go ahead without asking again. The mouse OverrideCursor
 * is set to Wait during slow work and back to Arrow before every dialog.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32;
using static System.Windows.Input.Mouse;

namespace elneTo.core;

internal class Uninstall
{
    /// <summary>
    /// Checks for and removes the Windows service identified by serviceName and servicePath.
    /// </summary>
    private readonly Service service = new Service();

    /// <summary>
    /// Picks which warning text ConfermaUtente shows: a running process, an installed service, or
    /// an installation on disk.
    /// </summary>
    public enum uninstall
    {
        running,
        servizio,
        installazione
    }

    /// <summary>
    /// Matched against the DisplayName and Publisher of uninstall registry entries, and joined as
    /// "publisher_app.exe.manifest" to find the install folder.
    /// </summary>
    private string clickOnceAppName = "Giornale di Bordo";
    private string clickOncePublisher = "Evdavel";

    /// <summary>
    /// Compared, ignoring case, with each running process's executable name without extension and
    /// its file CompanyName.
    /// </summary>
    private string AppName = "elneTo";
    private string Publisher = "Microsoft";

    private string serviceName = "GestGioBordo";
    /// <summary>
    /// The embedded quotes are part of the value passed to IsServiceInstalled.
    /// </summary>
    private string servicePath = "\"c:\\GDB\\winservice\\GiornaleBordoWinServ.exe\"";
    /// <summary>
    /// Fallback folder, checked and deleted only when no folder holding the manifest is found.
    /// </summary>
    private string folder = "C:\\GDB\\";
    /// <summary>
    /// Set by the first ConfermaUtente call, even when the user answers No, and never reset
    /// afterwards.
    /// </summary>
    private bool utenteAvvertito = false;

    public bool VerificaInstallazione()
    {
        // With the setting off, nothing is checked and the caller is told to proceed.
        if (!App.GB.uninstallVecchiaVersione) return true;

        // IsClickOnceAppRunning returns true both when no matching process exists and when one was
        // killed. It returns false only when the user refuses to close it, which ends here with
        // false.
        if (IsClickOnceAppRunning())
        {
            // The first pass only reports whether an entry exists. The second pass runs its
            // uninstall command, so the user is asked before anything is removed.
            if (CercaRegistry(false, out _))
            {
                Log.LogWrite("Trovato", Log.logType.info, "", "");
                if (!utenteAvvertito)
                {
                    if (!ConfermaUtente(uninstall.installazione))
                    {
                        Log.LogWrite("Annulla", Log.logType.info, "", "");
                        return false;
                    }
                }

                // Stops at the first failing uninstall command. That failure aborts the whole
                // cleanup, so the service and files are left in place.
                CercaRegistry(true, out var uninstallError);
                if (uninstallError) return false;
            }


            OverrideCursor = System.Windows.Input.Cursors.Wait;
            // The service is removed without checking for success, and the later steps run anyway.
            if (service.IsServiceInstalled(serviceName, servicePath))
            {
                Log.LogWrite("Trovato", Log.logType.info, "", "");
                if (!utenteAvvertito)
                {
                    if (!ConfermaUtente(uninstall.servizio))
                    {
                        Log.LogWrite("Annulla", Log.logType.info, "", "");
                        return false;
                    }
                }

                // Rimuove il servizio
                service.RemoveService(serviceName);
            }

            OverrideCursor = System.Windows.Input.Cursors.Wait;
            // Returns true if either the manifest folder or the fallback folder exists, so the
            // prompt below appears for either one.
            if (CleanFile(false))
            {
                if (!utenteAvvertito)
                {
                    if (!ConfermaUtente(uninstall.installazione))
                    {
                        Log.LogWrite("Annulla", Log.logType.info, "", "");
                        return false;
                    }
                }

                // Elimina i file
                CleanFile(true);
            }

            // Elimina i collegamenti
            EliminaCollegamento();

            // The shortcut cleanup has already run unconditionally, and its errors are only
            // logged, so they never change this result.
            OverrideCursor = System.Windows.Input.Cursors.Arrow;
            return true;
        }

        // Reached only when the user refused to close the running process.
        OverrideCursor = System.Windows.Input.Cursors.Arrow;
        return false;
    }

    /// <summary>
    /// The cursor is reset first so the dialog is not shown under a Wait cursor. Setting the flag
    /// before the answer means a No also counts as warned. Returns true for Yes and false for No.
    /// </summary>
    private bool ConfermaUtente(uninstall modo)
    {
        OverrideCursor = System.Windows.Input.Cursors.Arrow;
        utenteAvvertito = true;
        if (modo == uninstall.running)
        {
            if (MessageBoxEx.Show("Una precedente versione di Giornale di Bordo è in esecuzione.\n" +
                                  "Per proseguire con questa installazione è necessario chiudere e " +
                                  "rimuovere la precedente versione. Tutti i flussi non ancora inviati andranno perduti.\n Proseguire?", "Installazione precedente",
                    System.Windows.MessageBoxButton.YesNo,
                    System.Windows.MessageBoxImage.Question, System.Windows.TextAlignment.Center) ==
                System.Windows.MessageBoxResult.No)
            {
                Log.LogWrite("L'utente ha scelto annulla.", Log.logType.info, "", "");
                return false;
            }
        }
        else if (modo == uninstall.installazione)
        {
            if (MessageBoxEx.Show("Una precedente versione di Giornale di Bordo è presente su questo sistema.\n" +
                                  "Per proseguire con questa installazione è necessario rimuovere la " +
                                  "precedente versione. Tutti i flussi non ancora inviati andranno perduti.\n Proseguire?", "Installazione precedente",
                    System.Windows.MessageBoxButton.YesNo,
                    System.Windows.MessageBoxImage.Question, System.Windows.TextAlignment.Center) ==
                System.Windows.MessageBoxResult.No)
            {
                Log.LogWrite("L'utente ha scelto annulla.", Log.logType.info, "", "");
                return false;
            }
        }
        else if (modo == uninstall.servizio)
        {
            if (MessageBoxEx.Show("Una precedente versione del Servizio di Giornale di Bordo è presente su questo sistema.\n" +
                                  "Per proseguire con questa installazione è necessario rimuovere la " +
                                  "precedente versione. Tutti i flussi non ancora inviati andranno perduti.\n Proseguire?", "Installazione precedente",
                    System.Windows.MessageBoxButton.YesNo,
                    System.Windows.MessageBoxImage.Question, System.Windows.TextAlignment.Center) ==
                System.Windows.MessageBoxResult.No)
            {
                Log.LogWrite("L'utente ha scelto annulla.", Log.logType.info, "", "");
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Scans the per-user uninstall entries under HKCU. With unistall false it only returns whether
    /// any entry matches. With true it runs the UninstallString of each match in turn. On the first
    /// failure it sets uninstallError and returns at once. A missing Uninstall key gives false.
    /// uninstallError stays false unless a command failed.
    /// </summary>
    private bool CercaRegistry(bool unistall, out bool uninstallError)
    {
        uninstallError = false;

        bool trovato = false;
        Log.LogWrite("Verifica presenza applicazione precedente nel registry...", Log.logType.info, "", "");
        // Percorso della chiave di registro
        string registryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        // Apri la chiave di registro degli Add/Remove Programs
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registryKey))
        {
            if (key != null)
            {
                // Ottieni tutte le sottochiavi (ogni sotto chiave rappresenta un programma installato)
                string[] subKeyNames = key.GetSubKeyNames();

                // Cicla attraverso ogni sottochiave
                foreach (string subKeyName in subKeyNames)
                {
                    // Apri la sottochiave
                    using (RegistryKey subKey = key.OpenSubKey(subKeyName))
                    {
                        // Ottieni il nome del programma
                        string displayName = subKey.GetValue("DisplayName") as string;

                        // Ottieni l'editore del programma
                        string publisher = subKey.GetValue("Publisher") as string;

                        // Ottieni il comando unistall del programma
                        string uninstallCommand = subKey.GetValue("UninstallString") as string;

                        // Se il nome del programma e l'editore non sono vuoti, verifica se è l'applicazione cercata
                        if (!string.IsNullOrEmpty(displayName) && !string.IsNullOrEmpty(publisher))
                        {
                            // Contains is a case-sensitive substring test, so a DisplayName of
                            // "Giornale di Bordo 2" matches but "giornale di bordo" does not. The
                            // publisher must equal clickOncePublisher, ignoring case.
                            if (displayName.Contains(clickOnceAppName) && publisher.Equals(clickOncePublisher, StringComparison.OrdinalIgnoreCase))
                            {
                                trovato = true;
                                Log.LogWrite("Trovata: " + uninstallCommand, Log.logType.info, "", "");
                                if (unistall)
                                {
                                    // unistallClickOnce itself calls CercaRegistry(false) to
                                    // confirm the entry is gone. That nested scan reads the
                                    // registry again while this loop still holds its keys open.
                                    if (!unistallClickOnce(uninstallCommand))
                                    {
                                        uninstallError = true;
                                        return trovato;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return trovato;
        }
    }

    /// <summary>
    /// Looks for the folder holding the manifest first and falls back to the fixed folder only when
    /// none is found. At most one of the two is deleted per call. The result is true whenever a
    /// folder was found, even if deleting it failed, because DeleteDirectory reports errors only in
    /// a dialog.
    /// </summary>
    private bool CleanFile(bool clean)
    {
        Log.LogWrite("Cerca cartella clickonce", Log.logType.info, "", "");
        string applicationPath = FindClickOnceInstallationPath(clickOnceAppName, clickOncePublisher);

        if (!string.IsNullOrEmpty(applicationPath))
        {
            Log.LogWrite("Percorso dell'applicazione ClickOnce trovato: " + applicationPath, Log.logType.info, "", "");
            if (clean)
            {
                Log.LogWrite("Elimino: " + applicationPath + ".", Log.logType.info, "", "");
                DeleteDirectory(applicationPath);
            }

            return true;
        }
        else
        {
            Log.LogWrite("Percorso dell'applicazione ClickOnce non trovato.", Log.logType.info, "", "");
            if (Directory.Exists(folder))
            {
                Log.LogWrite("Percorso dell'applicazione trovato: " + folder + ".", Log.logType.info, "", "");
                if (clean)
                {
                    Log.LogWrite("Elimino: " + folder.ToString() + ".", Log.logType.info, "", "");
                    DeleteDirectory(folder);
                }

                return true;
            }
            else
            {
                Log.LogWrite("Percorso dell'applicazione non trovato.", Log.logType.info, "", "");
                return false;
            }
        }
    }

    /// <summary>
    /// Returns the first folder at any depth under %LocalAppData%\Apps\2.0 that holds the manifest.
    /// Returns null when the root or the manifest is missing. Example: publisher "Evdavel" and app
    /// "Giornale di Bordo" give "Evdavel_Giornale di Bordo.exe.manifest".
    /// </summary>
    private string FindClickOnceInstallationPath(string appName, string publisher)
    {
        // Ottieni il percorso della cartella % LocalAppData % e aggiungi il percorso standard dell'installazione del ClickOnce
        string localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        string applicationDataPath = Path.Combine(localAppDataPath, "Apps", "2.0");

        if (!Directory.Exists(applicationDataPath))
        {
            // No Apps\2.0 folder under LocalAppData means nothing was installed this way for the
            // current user.
            return null;
        }

        // Cerca ricorsivamente le sottocartelle della cartella dell'installazione ClickOnce
        string[] allSubDirectories = Directory.GetDirectories(applicationDataPath, "*", SearchOption.AllDirectories);

        // The whole tree is listed before the loop, and "first" follows the order GetDirectories
        // returns.
        foreach (var appDirectory in allSubDirectories)
        {
            // Verifica se il file .manifest è presente nella cartella
            string manifestPath = Path.Combine(appDirectory, $"{publisher}_{appName}.exe.manifest");

            if (File.Exists(manifestPath))
            {
                // L'applicazione è stata trovata
                return appDirectory;
            }
        }

        return null;
    }

    /// <summary>
    /// Deletes the folder recursively. Any exception is shown in a warning box and not rethrown, so
    /// callers cannot tell whether the deletion succeeded. The cursor ends as Arrow on both paths.
    /// </summary>
    private static void DeleteDirectory(string directoryPath)
    {
        try
        {
            OverrideCursor = System.Windows.Input.Cursors.Wait;
            Log.LogWrite("Elimina cartella: " + directoryPath, Log.logType.info, "", "");
            // Verifica se la directory esiste
            if (Directory.Exists(directoryPath))
            {
                // Cancella la directory
                Directory.Delete(directoryPath, true); // true per eliminare anche eventuali sotto cartelle e file

                Log.LogWrite("La directory è stata eliminata con successo.", Log.logType.info, "", "");
            }
            else
            {
                Log.LogWrite("La directory non esiste.", Log.logType.info, "", "");
            }
        }
        catch (Exception ex)
        {
            OverrideCursor = System.Windows.Input.Cursors.Arrow;
            MessageBoxEx.Show(ex.Message, "Eliminazione cartella", System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center);
        }
        OverrideCursor = System.Windows.Input.Cursors.Arrow;
    }

    /// <summary>
    /// Removes the desktop .appref-ms shortcuts under both spellings, the Evdavel folder in roaming
    /// AppData, and the registry value named after the user. Errors are only logged, and the first
    /// failure skips the remaining steps.
    /// </summary>
    private void EliminaCollegamento()
    {
        // The user name is the name of the registry value removed under the StartPage key.
        string userName = Environment.UserName;
        string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        string applicationshortcutPath1 = Path.Combine(desktopPath, "Giornale Di Bordo.appref-ms");
        string applicationshortcutPath2 = Path.Combine(desktopPath, "GiornaleDiBordo.appref-ms");
        // This folder under roaming AppData is deleted recursively.
        string startMenuPathold = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Evdavel");
        // This desktop path is never deleted. It only forms the last part of the registry key path
        // below.
        string startMenuPath = Path.Combine(desktopPath, "Evdavel");
        string startMenuAppPath = $@"Software\Microsoft\Windows\CurrentVersion\Explorer\StartPage\NewShortcuts\{startMenuPath}";

        try
        {
            // Elimina il file ClickOnce originale
            if (File.Exists(applicationshortcutPath1))
            {
                File.Delete(applicationshortcutPath1);
                Log.LogWrite("Collegamento vecchia applicazione eliminato con successo.", Log.logType.info, "", "");
            }
            else
            {
                Log.LogWrite("Il collegamento vecchia applicazione non esiste.", Log.logType.info, "", "");
            }

            // Elimina il file ClickOnce originale
            if (File.Exists(applicationshortcutPath2))
            {
                File.Delete(applicationshortcutPath2);
                Log.LogWrite("Collegamento vecchia applicazione eliminato con successo.", Log.logType.info, "", "");
            }
            else
            {
                Log.LogWrite("Il collegamento vecchia applicazione non esiste.", Log.logType.info, "", "");
            }

            // Elimina la cartella del menu Start
            if (Directory.Exists(startMenuPathold))
            {
                Directory.Delete(startMenuPathold, true);
                Log.LogWrite("Collegamento Start menu vecchia applicazione eliminato con successo.", Log.logType.info, "", "");
            }
            else
            {
                Log.LogWrite("Il collegamento Start menu vecchia applicazione non esiste.", Log.logType.info, "", "");
            }

            Log.LogWrite("Verifico collegamento vecchia su registry.", Log.logType.info, "", "");
            // Accesso al registro di sistema per cancellare la chiave del menu Start
            using (RegistryKey startMenuKey = Registry.CurrentUser.OpenSubKey(startMenuAppPath, true))
            {
                if (startMenuKey != null)
                {
                    // With throwOnMissingValue false, a missing value is not an error and the
                    // success message is still logged.
                    startMenuKey.DeleteValue(userName, false);
                    Log.LogWrite("Voce di registro eliminata con successo.", Log.logType.info, "", "");
                }
                else
                {
                    Log.LogWrite("La chiave di registro non esiste.", Log.logType.info, "", "");
                }
            }
        }
        catch (Exception ex)
        {
            Log.LogWrite("Si è verificato un errore durante l'eliminazione del collegamento della vecchia applicazione : " + ex.Message, Log.logType.error, "", "");
        }
    }

    /// <summary>
    /// Runs the uninstall command through cmd and waits with no timeout. Success needs exit code 0
    /// and the registry entry to be gone when scanned again. For example, exit code 0 with the
    /// entry still listed shows "Disinstallazione fallita" with code 0 and returns false. An
    /// exception, for example when the process cannot start, shows a warning and returns false.
    /// </summary>
    private bool unistallClickOnce(string uninstallCommand)
    {
        Log.LogWrite("Disinstalla applicazione precedente", Log.logType.info, "", "");
        try
        {
            OverrideCursor = System.Windows.Input.Cursors.Wait;
            // Disinstalla l'applicazione ClickOnce
            Log.LogWrite("Disinstalla applicazione precedente", Log.logType.info, "", "");

            // Creazione del processo
            Process proc = new Process();

            // Configurazione del processo
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "cmd.exe";
            // The command text follows /C unchanged, so cmd interprets any quoting inside
            // UninstallString.
            startInfo.Arguments = "/C " + uninstallCommand;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;

            // Associare le informazioni al processo
            proc.StartInfo = startInfo;

            // Avvio del processo
            proc.Start();

            proc.WaitForExit();
            OverrideCursor = System.Windows.Input.Cursors.Arrow;

            // ExitCode is read after WaitForExit, when the process has ended and the code is
            // available.
            int exitCode = proc.ExitCode;
            if (exitCode == 0 && !CercaRegistry(false, out _))
            {
                MessageBoxEx.Show("Disinstallazione completata con successo.", "Disinstallazione versione obsoleta", System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Information, System.Windows.TextAlignment.Center);
                return true;
            }
            else
            {
                MessageBoxEx.Show($"Disinstallazione fallita. Codice di uscita: {exitCode}", "Disinstallazione versione obsoleta", System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center);
                return false;
            }
        }
        catch (Exception e)
        {
            OverrideCursor = System.Windows.Input.Cursors.Arrow;
            // Gestisci eventuali eccezioni
            MessageBoxEx.Show(e.Message, "Creazione cartelle di default", System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Warning, System.Windows.TextAlignment.Center);
            return false;
        }
    }

    /// <summary>
    /// Checks every process on the machine. The first one whose executable name and CompanyName
    /// both match triggers the prompt and is then killed. Kill does not wait for the process to
    /// exit.
    /// </summary>
    private bool IsClickOnceAppRunning()
    {
        Process[] processes = Process.GetProcesses();

        foreach (Process process in processes)
        {
            try
            {
                // Verifica se il processo corrente è l'applicazione ClickOnce cercata
                string appName = string.Empty;
                try
                {
                    // MainModule throws for processes this one cannot inspect, so those are
                    // skipped.
                    appName = Path.GetFileNameWithoutExtension(process.MainModule.FileName);
                }
                catch (Exception)
                {
                    continue;
                }

                // A null CompanyName throws here. The outer catch logs it and the scan moves on to
                // the next process.
                if (appName.Equals(AppName, StringComparison.OrdinalIgnoreCase) && process.MainModule.FileVersionInfo.CompanyName.Equals(Publisher, StringComparison.OrdinalIgnoreCase))
                {
                    if (!ConfermaUtente(uninstall.running))
                    {
                        return false;
                    }

                    Log.LogWrite("L'applicazione ClickOnce è in esecuzione. Forzo la chiusura.", Log.logType.info, "", "");
                    process.Kill();
                    // esce dal ciclo
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.LogWrite("Errore IsClickOnceAppRunning: " + e.Message, Log.logType.error, "", "");
            }
        }

        // No matching process counts as success, so the caller carries on with the cleanup.
        return true;
    }
}
