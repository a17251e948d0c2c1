/*
 * Hot-swaps a plug-in assembly at run time: a FileSystemWatcher on GlobalVariables.LogDbPath
 * reacts to attribute changes of GiornaleDiBordoLogic.dll, and the handler reads the file's bytes,
 * loads them as an assembly and creates its GiornaleBordoWinServ.WorkClass as a WorkInterface. The
 * old active instance is stopped before the new one is started, and only a started release is
 * promoted to GlobalVariables.dllBinary. If instantiation fails, RestoreDll writes those last good
 * bytes back over the file. StartListener must run before RestoreDll, which dereferences the
 * watcher. Helpers save a release's bytes or number and scan file names for the highest release
 * number.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace GiornaleBordoWinServ
{
    /// <summary>
    /// Gestione del servizio windows
    /// </summary>
    public class InstallationManager
    {
        // Dichiarazioni
        private static FileSystemWatcher FileListener=null ;
        /// <summary>
        /// Re-entrancy flag checked and set by OnChanged and also set by RestoreDll; events
        /// arriving while it is true are dropped.
        /// </summary>
        private static bool InElab;

        /// <summary>
        /// Avvio il gestore dei file
        /// </summary>
        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        public static void StartListener()
        {
            // Creo l'istanza del watcher
            FileListener = new FileSystemWatcher();
            // The watcher only sees files directly in this folder whose name matches the Filter
            // below.
            FileListener.Path = GlobalVariables.LogDbPath;
            // Impostare l'attributo modificato in Data, Size o FileName significherebbe
            // a scrivere più volte il file. Quando aggiorni il file Windows aggiorna l'attributo dell'ultimo accesso.
            FileListener.NotifyFilter = NotifyFilters.Attributes ;

            // Exact name, so e.FullPath in OnChanged is always this one file.
            FileListener.Filter = "GiornaleDiBordoLogic.dll";
            // Aggiungere l'Event Handler
            FileListener.Changed += OnChanged;
            // Abilitare gli eventi
            FileListener.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Returns 0 when the candidate has the same Release as the active one or when the swap
        /// completed, and -1 when loading failed or a stop or start timed out.
        /// </summary>
        private static int StartDll(string DllPathAndName)
        {

            // recovery is true, so a failed instantiation writes the last good bytes back to disk.
            GlobalVariables.WorkCandidateInstance = LoadAndInstanziateDllLogic(DllPathAndName,
                                                                               true);
            if (GlobalVariables.WorkCandidateInstance == null)
            {
                return -1;
            }

            if (GlobalVariables.WorkActiveInstance != null)
            {
                // Only the Release values are compared; on a match nothing is stopped or started,
                // and dllBinaryCandidate is not promoted.
                if (GlobalVariables.WorkCandidateInstance.Release ==
                    GlobalVariables.WorkActiveInstance.Release)
                {
                    // il file è presumibilmente lo stesso, esco
                    return 0;
                }
            }
           

            GlobalVariables.InfoMessage = GlobalRoutines.AddMax(Environment.NewLine + "Istanziata nuova dll release: " + GlobalVariables.WorkCandidateInstance.Release, GlobalVariables.InfoMessage, 8192, true);

            int TimeOut = 0;
            if (GlobalVariables.WorkActiveInstance != null)
            {
                // Stop
                GlobalVariables.WorkActiveInstance.Stop();
                // Polls every 500 ms; after 70 sleeps TimeOut is 35000, not above the limit, so
                // the 71st sleep (35500) gives up. The old instance then stays in
                // WorkActiveInstance and the new one is never started.
                while (GlobalVariables.WorkActiveInstance.Started)
                {
                    System.Threading.Thread.Sleep(500);
                    TimeOut += 500;
                    if (TimeOut > 35000)
                    {
                        // troppo lungo aspettare
                        GlobalRoutines.WriteEventWarningMessage("**** La DLL attualmente attiva non si è stoppata *****");
                        if (GlobalVariables.LastException != null)
                        {
                            GlobalRoutines.WriteEventWarningMessage("errore: " + GlobalVariables.LastException.Message);
                        }
                        return -1;
                    }
                }
                GlobalRoutines.WriteEventWarningMessage("Stoppata vecchia istanza release: " + GlobalVariables.WorkActiveInstance.Release);
            }

            // Started only after the old instance reported it is no longer Started.
            GlobalVariables.WorkCandidateInstance.Start();
            TimeOut = 0;
            while (!GlobalVariables.WorkCandidateInstance.Started)
            {
                System.Threading.Thread.Sleep(500);
                TimeOut += 500;
                if (TimeOut > 35000)
                {
                     // troppo lungo aspettare
                    GlobalRoutines.WriteEventWarningMessage("**** La nuova DLL non riesce ad effettuare lo start *****");
                    return -1;
                }
            }

            // Solo una release avviata diventa l'ultima buona da ripristinare
            GlobalVariables.dllBinary = GlobalVariables.dllBinaryCandidate;
            // Cleared once promoted, so later code sees null until the next load fills it.
            GlobalVariables.dllBinaryCandidate = null;
            // L'istanza che abbiamo appena avviato diventa quella attiva
            GlobalVariables.WorkActiveInstance = GlobalVariables.WorkCandidateInstance;
            // eliminiamo la candidata che ormai non ci serve più
            GlobalVariables.WorkCandidateInstance = null;

            return 0;
        }
        /// <summary>
        /// Eventhandler file changed
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private static void OnChanged(object source, FileSystemEventArgs e)
        {
            // Gestione evento
            if (InElab)
            {
                // Changes raised during a reload, including the two sleeps below, are ignored
                // rather than queued.
                return;
            }
            InElab = true;
            try
            {
                // Reading begins 5 s after the event, not immediately.
                System.Threading.Thread.Sleep(5000);

                // The return code is not used here; StartDll and the loader log their own
                // failures.
                StartDll(e.FullPath);
                // Keeps InElab true for 10 s more, so further Changed events caused by the same
                // write are dropped.
                System.Threading.Thread.Sleep(10000);
            }
            catch (Exception ex)
            {
                // Exceptions escaping StartDll, for example from Stop or Start on an instance, are
                // logged here instead of leaving the watcher callback.
                GlobalRoutines.WriteEventErrorMessage("Errore nel caricamento della nuova dll: " + ex.Message + Environment.NewLine + " StackTrace: " + ex.StackTrace);
            }
            finally
            {
                InElab = false;
            }
        }

        /// <summary>
        /// Stop advice
        /// </summary>
        public static void Stop()
        {
            // Only detaches the handler; the watcher is neither disabled nor disposed, and a null
            // watcher (StartListener never run) is skipped.
            if (FileListener != null)
            {
                FileListener.Changed -= OnChanged;
            }
        }
        /// <summary>
        /// Caricamento dinamico dell'istanza ella dll
        /// </summary>
        /// <param name="AssemblyFullName"></param>
        /// <returns></returns>
        public static WorkInterface LoadAndInstanziateDllLogic(string AssemblyFullName, bool recovery)
        {
            // Declared outside the loop so the finally can close a stream left open when a read
            // throws.
            FileStream fs = null;
            try
            {
                bool elabOK = false;                
                // Reset first so that a load where every attempt fails leaves null.
                GlobalVariables.dllBinaryCandidate = null;
                int TimeOut = 10000;
                int Delay = 500;
                int progrOut = 0;
                string LastException = "";
                // Each failed open or read sleeps 500 ms; after 20 failures progrOut is 10000, not
                // above 10000, so the 21st failure (10500) ends the loop with no bytes.
                while (!elabOK)
                {
                    try
                    {
                        fs = new FileStream(AssemblyFullName, FileMode.Open);
                        BinaryReader br = new BinaryReader(fs);

                        // Convert.ToInt32 throws OverflowException for a file longer than
                        // int.MaxValue, which is caught and retried like any read error.
                        GlobalVariables.dllBinaryCandidate = br.ReadBytes(
                                               Convert.ToInt32(fs.Length));
                        br.Close();
                        fs.Close();
                        elabOK = true;
                    }
                    catch (Exception ex)
                    {
                        LastException = ex.Message;
                        GlobalVariables.dllBinaryCandidate = null;
                        System.Threading.Thread.Sleep(Delay);
                        progrOut = progrOut + Delay;                        
                    }
                    if (progrOut > TimeOut) {                         
                        elabOK = true;
                    }
                }                
                    
                // Null means every attempt failed; the last error message is rethrown below and
                // turned into a logged null return by the outer catch.
                if (GlobalVariables.dllBinaryCandidate != null)
                {
                    WorkInterface w = null;
                    try
                    {
                        // The assembly is loaded from the bytes in memory, not from the path. If
                        // the type name is absent, GetType returns null and CreateInstance throws,
                        // which lands in the catch below.
                        w = (WorkInterface)Activator.CreateInstance(
                        System.Reflection.Assembly.Load(
                        GlobalVariables.dllBinaryCandidate).
                        GetType("GiornaleBordoWinServ.WorkClass"));
                    }
                    catch (Exception ex)
                    {
                        w = null;
                        GlobalVariables.dllBinaryCandidate = null;
                        GlobalRoutines.WriteEventWarningMessage("Errore nel tentativo di istanziazione della classe che " +
                                                                  "implementa WorkInterface: " + ex.Message + Environment.NewLine + (recovery ? "**** verrà fatto un tentativo di ripristino della release precedente ****" : ""));
                        // Restore happens only when requested and a release has already been
                        // started once.
                        if (recovery && GlobalVariables.dllBinary != null)
                        {
                            // proviamo a ripristinare la release precedente
                            RestoreDll(AssemblyFullName);
                        }

                    }
                    // Null after a failed instantiation, whether or not a restore was attempted.
                    return w;
                }
                else
                {
                    throw new Exception(LastException); 
                }
            }
            catch (Exception ex)
            {
                GlobalRoutines.WriteEventErrorMessage("Attenzione: è stato impossibile leggere la nuova dll " + Environment.NewLine + " messaggio: " + ex.Message + Environment.NewLine + " StackTrace: " + ex.StackTrace);
                // Every failure path of this method ends in null rather than an exception.
                return null;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }
        /// <summary>
        /// Tenta un ripristino della release 
        /// </summary>
        /// <param name="AssemblyFullName"></param>
        private static void RestoreDll(string AssemblyFullName)
        {
            // Both the flag and the disabled watcher stop the file write below from triggering
            // another reload.
            InElab = true;
            // disabilitiamo questmomento il file wathcer per evitare scatti dell'evento
            FileListener.EnableRaisingEvents = false;
            System.Threading.Thread.Sleep(1000);
            
            FileStream fs = null;
            try
            {
                // FileMode.Create truncates an existing file, so the restored bytes replace the
                // whole content.
                fs = new FileStream(AssemblyFullName, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(fs);

                bw.Write(GlobalVariables.dllBinary);
                bw.Close();
                fs.Close();
                GlobalRoutines.WriteEventInfoMessage(Environment.NewLine + " **** Tentativo di restore effettuato ****");
            }
            catch (Exception ex)
            {
                if (fs!=null)
                {
                    fs.Close();
                }
                
                GlobalRoutines.WriteEventWarningMessage(Environment.NewLine + " **** Tentativo di restore non effettuato **** Err:" + ex.Message);
            }
            finally
            {
                // Events are re-enabled and the flag cleared even when the write failed.
                FileListener.EnableRaisingEvents = true;
                InElab = false;
            }
        }
        
        /// <summary>
        /// Overwrites GiornaleDiBordoLastGoodRelease.bin with data; errors are not caught and reach
        /// the caller once the stream is closed.
        /// </summary>
        public static void WriteRelease(byte[] data)
                {
           
            FileStream fs = null;   
            try
            {
                // garantisce la sovrascrittura
                fs = System.IO.File.Open(GlobalVariables.LogDbPath + "\\GiornaleDiBordoLastGoodRelease.bin", FileMode.Create, FileAccess.Write);
                fs.Position = 0;
                fs.Write(data, 0, data.Length);                
                fs.Flush();

            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Stores the number as UTF-8 decimal text, e.g. 123 becomes the three bytes "123", in the
        /// file that GetLastRelease reads.
        /// </summary>
        public static void WriteRelease(int release)
        {
            FileStream fs = null;
            try {
                fs = System.IO.File.Open(GlobalVariables.LogDbPath + "\\LasrGoodRelease.txt", FileMode.Create, FileAccess.Write);
                fs.Position = 0;
                byte[] data = System.Text.Encoding.UTF8.GetBytes(release.ToString());
                fs.Write(data, 0, data.Length);
                fs.Flush();
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }
        
        /// <summary>
        /// Takes the six characters before the last four of each matching path, e.g.
        /// GiornaleDiBordo000123.dll gives "000123" and thus 123, and keeps the largest.
        /// </summary>
        public static int GetMaxRelease()
        {
            try
            {
                var fileReleaseSaved = Directory.EnumerateFiles(GlobalVariables.LogDbPath, "GiornaleDiBordo*.dll");

                int MaxRelease = -1;
                int PartRelease = 0;
                for (int i = 0; i < fileReleaseSaved.Count(); i++)
                {
                    string file = fileReleaseSaved.ElementAt(i);
                    PartRelease = Convert.ToInt32(file.Substring(file.Length - 10, 6));
                    if (PartRelease > MaxRelease)
                    {
                        MaxRelease = PartRelease;
                    }
                }

                // Stays -1 when no file matches the pattern.
                return MaxRelease;
            }
            catch (Exception ex)
            {
                GlobalRoutines.WriteEventWarningMessage("Errore nella lettura di GetMaxRelease: " + ex.Message);
                // Any parse or I/O error makes the whole scan return -1, not a partial maximum.
                return -1;
            }
        }

        /// <summary>
        /// Returns the raw text without parsing; a missing file throws to the caller.
        /// </summary>
        public static string GetLastRelease()
        {
            using (StreamReader sr = File.OpenText(GlobalVariables.LogDbPath + "\\LasrGoodRelease.txt"))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
