/*
 * Gathers static helpers used across the application. They reshape species query results into
 * display tables, reset and read trip and declaration state held in the global App.GB object, read
 * machine details through WMI, stop worker threads, find the program tied to a file type, and pack
 * log files into a zip. Many methods read or write the shared App.GB fields, so their results
 * depend on what earlier calls stored there. For example, semaforo updates tonnoRosso before using
 * it, and the declaration checks fall back to that field when no value is given. Error handling
 * differs: some methods log and return a default, some show a warning box, and some let exceptions
 * reach the caller.
 */
using DocumentFormat.OpenXml.Office2013.Drawing.ChartStyle;
using elneTo.core;
using elneTo.dataLayer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace elneTo.businessLayer
{
    internal partial class Utility
    {
        /// <summary>
        /// Flag values for the flags argument of AssocQueryString; only None is passed in this
        /// file.
        /// </summary>
        [Flags]
        private enum AssocF
        {
            None = 0,
            Init_NoRemapCLSID = 0x1,
            Init_ByExeName = 0x2,
            Open_ByExeName = 0x4,
            NoUserSettings = 0x8,
            NoTruncate = 0x20,
            Verify = 0x40,
            RemapRunDll = 0x80,
            NoFixUps = 0x100,
            IgnoreBaseClass = 0x200
        }

        /// <summary>
        /// Returns a new DataSet holding one five-column text table built from the first table of
        /// the input. When the input has no tables, the result has no table at all, so callers must
        /// check Tables.Count. Each row keeps SN, NAME and GE and clamps TOTALE at zero, so -3
        /// gives 0 and 7 stays 7. It also adds ATTREZZO, the description looked up from GE, with
        /// one DL_UTILITY lookup per row.
        /// </summary>
        public static DataSet formattaSpecieDisponibili(DataSet listaSpecie)
        {
            DataSet tabellaSpecie = new DataSet();
            System.Data.DataTable specieDisponibili = new System.Data.DataTable();
            specieDisponibili.Columns.Add("SN");
            specieDisponibili.Columns.Add("NAME");
            specieDisponibili.Columns.Add("TOTALE");
            specieDisponibili.Columns.Add("GE");
            specieDisponibili.Columns.Add("ATTREZZO");

            if (listaSpecie.Tables.Count != 0)
            {
                foreach (DataRow item in listaSpecie.Tables[0].Rows)
                {
                    string name = item["NAME"].ToString();
                    string sn = item["SN"].ToString();
                    int totale = Utility.ConverteToInteger(item["TOTALE"]) < 0 ? 0 : Utility.ConverteToInteger(item["TOTALE"]);
                    string ge = item["GE"].ToString();
                    string attrezzo = new DL_UTILITY().getDescrizioneAttrezzo(item["GE"].ToString());

                    specieDisponibili.Rows.Add(sn, name, totale, ge, attrezzo);
                }
                tabellaSpecie.Tables.Add(specieDisponibili);
            }
            return tabellaSpecie;
        }

        /// <summary>
        /// Same reshaping as formattaSpecieDisponibili, plus FLAG_SOTTOTAGLIA copied as text. The
        /// input table must have that column, or the row access throws.
        /// </summary>
        public static DataSet formattaSpecieDisponibiliSottoTaglia(DataSet listaSpecie)
        {
            DataSet tabellaSpecie = new DataSet();
            System.Data.DataTable specieDisponibili = new System.Data.DataTable();
            specieDisponibili.Columns.Add("SN");
            specieDisponibili.Columns.Add("NAME");
            specieDisponibili.Columns.Add("TOTALE");
            specieDisponibili.Columns.Add("GE");
            specieDisponibili.Columns.Add("ATTREZZO");
            specieDisponibili.Columns.Add("FLAG_SOTTOTAGLIA");

            if (listaSpecie.Tables.Count != 0)
            {
                foreach (DataRow item in listaSpecie.Tables[0].Rows)
                {
                    string name = item["NAME"].ToString();
                    string sn = item["SN"].ToString();
                    int totale = Utility.ConverteToInteger(item["TOTALE"]) < 0 ? 0 : Utility.ConverteToInteger(item["TOTALE"]);
                    string ge = item["GE"].ToString();
                    string attrezzo = new DL_UTILITY().getDescrizioneAttrezzo(item["GE"].ToString());
                    string sottoTaglia = item["FLAG_SOTTOTAGLIA"].ToString();

                    specieDisponibili.Rows.Add(sn, name, totale, ge, attrezzo, sottoTaglia);
                }
                tabellaSpecie.Tables.Add(specieDisponibili);
            }
            return tabellaSpecie;
        }

        /// <summary>
        /// Clears the global fields that hold the last species, setting every text field to empty
        /// and sottoTaglia to false.
        /// </summary>
        public static void resettaVaribiliUltimaSpecie()
        {
            App.GB.nomeSpecie = "";
            App.GB.codiceSpecie = "";
            App.GB.codiceAttrezzo = "";
            App.GB.nomeAttrezzo = "";
            App.GB.pesoSpecie = "";
            App.GB.numeroSpecie = "";
            App.GB.pesoSpecieTL = "";
            App.GB.numeroSpecieTL = "";
            App.GB.numeroSpecieTrasbordo = "";
            App.GB.sottoTaglia = false;
            App.GB.flagImballaggioSpecie = "";
            App.GB.statoSpecie = "";
            App.GB.azioneSpecie = "";
            App.GB.numEsemplariSpecieSensibile = "";
            App.GB.lunghezzaSpecieSensibile = "";
            App.GB.targhettaSpecieSensibile = "";
            App.GB.codiceTarghettaSpecieSensibile = "";
            App.GB.idSpecieSensibile = "";
            App.GB.trapLineSpecieSensibile = "";
        }

        /// <summary>
        /// Reads RE from the first row of the last declaration found for the global ir and the
        /// given tonnoRosso. It returns an empty string when there are no tables or no rows. Only
        /// null falls back to App.GB.tonnoRosso; an empty string is passed on as it is.
        /// </summary>
        public static string RitornaMotivoRientro(string tonnoRosso = null)
        {
            if (tonnoRosso == null)
                tonnoRosso = App.GB.tonnoRosso;

            DataSet ds = (dettaglioUltimaDichiarazione(App.GB.ir, tonnoRosso, "[MV2J_RTP]"));
            if (ds.Tables.Count != 0)
            {
                if (ds.Tables[0].Rows.Count != 0)
                {
                    return ds.Tables[0].Rows[0]["RE"].ToString();
                }
            }

            return "";
        }

        /// <summary>
        /// Same as RitornaMotivoRientro, but limited to declarations marked as sent for the trip id
        /// returned by getIdTrip.
        /// </summary>
        public static string RitornaMotivoRientroInviato(string tonnoRosso = null)
        {
            if (tonnoRosso == null)
                tonnoRosso = App.GB.tonnoRosso;
            string dateEvent = getIdTrip();

            DataSet ds = (dettaglioUltimaDichiarazioneInviata(App.GB.ir, tonnoRosso, "[MV2J_RTP]", dateEvent));
            if (ds.Tables.Count != 0)
            {
                if (ds.Tables[0].Rows.Count != 0)
                {
                    return ds.Tables[0].Rows[0]["RE"].ToString();
                }
            }

            return "";
        }

        /// <summary>
        /// True when at least one sent [MV2J_LAN] declaration exists for the current trip id. The
        /// row content is not read.
        /// </summary>
        public static bool IsSbarcoInseritoInviato(string tonnoRosso = null)
        {
            if (tonnoRosso == null)
                tonnoRosso = App.GB.tonnoRosso;
            string dateEvent = getIdTrip();

            DataSet ds = (dettaglioUltimaDichiarazioneInviata(App.GB.ir, tonnoRosso, "[MV2J_LAN]", dateEvent));
            if (ds.Tables.Count != 0)
            {
                if (ds.Tables[0].Rows.Count != 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Takes the highest progressive returned by selectProgrMaxSbarco, loads its species, and
        /// reports whether the formatted list has any rows. The progressive is fetched a second
        /// time for conversion. Convert.ToInt32 throws on non-numeric text, and that or any data
        /// error is logged and gives false.
        /// </summary>
        public static bool IsQualcosaInSbarcoInserito()
        {
            DataSet dati = new DataSet();
            DL_MV2JLSPE dleMV2JLSPE = new DL_MV2JLSPE();
            try
            {
                if (!String.IsNullOrEmpty(dleMV2JLSPE.selectProgrMaxSbarco()))
                {
                    int progr = Convert.ToInt32(dleMV2JLSPE.selectProgrMaxSbarco());
                    DataSet elencoSpecie = new DL_MV2JLSPE_PRO().select(progr);
                    dati = Utility.listaSpeciePresentazione(elencoSpecie, "MV2JLSPE");
                    if (dati.Tables.Count != 0) if (dati.Tables[0].Rows.Count != 0) return true;
                }
            }
            catch (Exception er)
            {
                Log.LogWrite(er.Message, Log.logType.error);
            }
            return false;
        }

        /// <summary>
        /// Same check as IsSbarcoInseritoInviato, applied to the [MV2J_TRA] declarations.
        /// </summary>
        public static bool IsTrasbordoInseritoInviato(string tonnoRosso = null)
        {
            if (tonnoRosso == null)
                tonnoRosso = App.GB.tonnoRosso;
            string dateEvent = getIdTrip();

            DataSet ds = (dettaglioUltimaDichiarazioneInviata(App.GB.ir, tonnoRosso, "[MV2J_TRA]", dateEvent));
            if (ds.Tables.Count != 0)
            {
                if (ds.Tables[0].Rows.Count != 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The version string is set only for network deployments; otherwise the previous value
        /// stays. Major and Minor are each left-padded with zeros to three digits and cut to the
        /// first three, for example 5 becomes 005 and 12 becomes 012.
        /// </summary>
        public static void getVersioneSoftware()
        {
            if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
            {
                // For example, Major 2 and Minor 15 give A_W002015.
                App.GB.versioneSoftware = "A_W" + System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion.Major.ToString().PadLeft(3, '0').Substring(0, 3)  + System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion.Minor.ToString().PadLeft(3, '0').Substring(0, 3);
            }
        }

        /// <summary>
        /// Returns the processorID of the first Win32_Processor instance, or an empty string when
        /// WMI lists none. Exceptions, including one from a null property value, reach the caller.
        /// </summary>
        public static string GetCPUSerialNumber()
        {
            string CPUSerial = string.Empty;
            ManagementClass cls = new ManagementClass("win32_processor");
            ManagementObjectCollection objCol = cls.GetInstances();

            foreach (ManagementObject obj in objCol)
            {
                if (CPUSerial == string.Empty)
                {
                    CPUSerial = obj.Properties["processorID"].Value.ToString();
                    break;
                }
            }

            return CPUSerial;
        }

        /// <summary>
        /// Joins Caption, Version and OSArchitecture with commas. If several instances come back,
        /// the last one wins; none gives null, and any error gives n.d.
        /// </summary>
        public static string OS_Name()
        {
            try
            {
                String osName = null;
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                foreach (ManagementObject mo in searcher.Get())
                {
                    osName = mo["Caption"].ToString();
                    osName += "," + mo["Version"].ToString();
                    osName += "," + mo["OSArchitecture"].ToString();
                }

                return osName;
            }
            catch (Exception)
            {
                return "n.d.";
            }
        }

        /// <summary>
        /// Builds one line of dash-separated parts: processor name and architecture, free space on
        /// the drive holding the application folder, and visible memory. The plain assignment keeps
        /// only the last processor. On any error the partial text is dropped, the message is logged
        /// and an empty string is returned.
        /// </summary>
        public static string Hardware_Specs()
        {
            string output = "";
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_Processor");
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    output = string.Format(" - {0}", queryObj["Name"]);
                    output += string.Format(" - {0}", queryObj["Architecture"]);
                }

                string driveLetter = AppDomain.CurrentDomain.BaseDirectory;
                DriveInfo drive = new DriveInfo(Path.GetPathRoot(driveLetter));
                // Integer division truncates to whole gigabytes, so 5.9 GB free shows as 5GB.
                output += string.Format(" - {0}GB disk", drive.AvailableFreeSpace / (1024 * 1024 * 1024));

                ManagementObjectSearcher searcher2 = new ManagementObjectSearcher("SELECT TotalVisibleMemorySize FROM Win32_OperatingSystem");

                foreach (ManagementObject result in searcher2.Get())
                {
                    // TotalVisibleMemorySize is in kilobytes, so dividing by 1024 gives megabytes;
                    // 8388608 gives 8192MB.
                    output += string.Format(" - {0}MB RAM", Convert.ToInt64(result["TotalVisibleMemorySize"]) / 1024);
                }
            }
            catch (Exception er)
            {
                Log.LogWrite(er.Message, Log.logType.error);
                return "";
            }

            return output;
        }

        /// <summary>
        /// First refreshes App.GB.tonnoRosso from getUltimoProgrDep and verificaTonno; when that
        /// progressive is empty, the previous value is kept. The trip checks then use the refreshed
        /// value, and code 2 means no trip is in progress.
        /// </summary>
        public static int semaforo()
        {
            string progrDepMax = getUltimoProgrDep();
            if (!progrDepMax.Equals(""))
            {
                if (verificaTonno(progrDepMax) == true)
                {
                    App.GB.tonnoRosso = "1";
                }
                else
                {
                    App.GB.tonnoRosso = "0";
                }
            }

            if (isViaggioInCorso(App.GB.tonnoRosso))
            {
                //viaggio in corso inviato = 1
                if (isTrasmesso())
                    return 1;

                //viaggio in corso non inviato = 3
                else
                    return 3;
            }
            else
            {
                return 2;
            }
        }

        /// <summary>
        /// Stops the worker threads listed in App.GB while holding the global mutex for the whole
        /// walk and clear. WaitOne blocks until the mutex is free.
        /// </summary>
        public static void TerminateThreads()
        {
            App.GlobalData.mutex.WaitOne();
            try
            {
                // Set before the joins start; each join only waits for a thread to end on its own.
                App.GB.threadIsRunning = false;

                foreach (System.Threading.Thread t in App.GB.threadList)
                {
                    // Each thread gets up to five seconds, so n threads that all hang can delay
                    // this call by about 5n seconds before they are aborted.
                    if (!t.Join(TimeSpan.FromSeconds(5)))
                    {
                        Log.LogWrite("Errore chiusura Thread " + t.Name, core.Log.logType.info);
                        t.Abort();
                    }
                }

                App.GB.threadList.Clear();
            }
            finally
            {
                // Released in finally so that an exception from Join or Abort does not leave the
                // mutex held.
                App.GlobalData.mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Asks the Windows shell for association string kind 2 of the given extension, using the
        /// same kind in both calls. It returns an empty string when the size query reports zero or
        /// when the second call returns anything other than 0 (S_OK).
        /// </summary>
        public static string GetDefaultApp(string fileExtension)
        {
            uint pcchOut = 0;
            // determina la dimensione in bytes della stringa cercata
            AssocQueryString(AssocF.None, 2, fileExtension, null, null, ref pcchOut);
            // se la dimensione della stringa è 0 il programma che apre il file non è presente
            if (pcchOut == 0) return "";
            // se no crea una string builder con il numero di caratteri 
            System.Text.StringBuilder pszOut = new System.Text.StringBuilder((int)pcchOut);
            // aggiorna la proprietà pcchOut della stringa con il path del program di apertura del file
            if (AssocQueryString(AssocF.None, 2, fileExtension, null, pszOut, ref pcchOut) == 0)
            {
                return pszOut.ToString();
            }
            return "";
        }

        /// <summary>
        /// Lists plug-and-play devices whose DeviceID contains SENSOR. For each device it appends a
        /// separator line plus the name, description, id and status, all in one string with no line
        /// breaks. A WMI error shows a warning, and the text built so far is returned.
        /// </summary>
        public static string ListaSensorDevices()
        {
            string output = "Nessun dispositivo trovato";
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PnPEntity WHERE DeviceID LIKE '%SENSOR%'");
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    output += "-----------------------------------";
                    output += string.Format("Name: {0}", queryObj["Name"]);
                    output += string.Format("(Description: {0}", queryObj["Description"]);
                    output += string.Format("(DeviceID: {0}", queryObj["DeviceID"]);
                    output += string.Format("(Status: {0}", queryObj["Status"]);
                }
            }
            catch (Exception er)
            {
                MessageBoxEx.Show("Errore durante la lettura dei dispositivi: " + er.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return output;
        }

        /// <summary>
        /// Unlike its neighbours, this is an instance method. It returns true on NT platforms whose
        /// reported version is below 10.0, so 6.1 gives true and 10.0 gives false; other platforms
        /// give false.
        /// </summary>
        public bool IsWindows7Or8Or81()
        {
            var win7Plus = new Version(10, 0);
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                var current = Environment.OSVersion.Version;
                return current < win7Plus;
            }
            return false;
        }

        /// <summary>
        /// Copies every file matching *.log*, including names such as app.log.1, into the
        /// destination folder. The folder is created if needed, and copies already there are
        /// overwritten. Errors only show a warning, so the caller carries on even if nothing was
        /// copied.
        /// </summary>
        private static void CopiaFileLog(string percorsoCartellaOrigine, string percorsoCartellaDestinazione)
        {
            try
            {
                if (!Directory.Exists(percorsoCartellaDestinazione))
                {
                    Directory.CreateDirectory(percorsoCartellaDestinazione);
                }

                string[] files = Directory.GetFiles(percorsoCartellaOrigine, "*.log*");

                foreach (string file in files)
                {
                    string destFileName = Path.Combine(percorsoCartellaDestinazione, Path.GetFileName(file));
                    File.Copy(file, destFileName, true);
                }
            }
            catch (Exception er)
            {
                MessageBoxEx.Show("Errore durante la copia dei file LOG: " + er.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        public enum StatusDichiarazione { NonPresente, PresenteNonInviata, PresenteInviata };


        /// <summary>
        /// Turns a month-first invariant string with 24-hour time into day-first form. Input that
        /// does not match the exact pattern, or any exception, returns the input unchanged.
        /// </summary>
        public static string ConvertToItalianDateFormat(string dateString)
        {
            try
            {
                DateTime date;

                if (DateTime.TryParseExact(dateString, "MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date))
                {
                    string formattedDate;
                    // Days over 12 are formatted by hand and the rest through it-IT. Both give
                    // day/month/year followed by the time, so month 3 and day 25 give 25/03, then
                    // the year and the time.
                    if (date.Day > 12)
                    {
                        formattedDate = string.Format("{0:00}/{1:00}/{2} {3:HH:mm:ss}", date.Day, date.Month, date.Year, date);
                        return formattedDate;
                    }

                    string italianFormattedDate = date.ToString("dd/MM/yyyy HH:mm:ss",
                                                                  System.Globalization.CultureInfo.CreateSpecificCulture("it-IT"));
                    return italianFormattedDate;
                }

                return dateString;
            }
            catch (Exception)
            {
                return dateString;
            }
        }

        /// <summary>
        /// Copies the logs from percorsoCartella into the folder percorsoFileZip and zips every
        /// *.log* file found there into the file named by App.GB.nomeZIP. It then deletes those
        /// copies, leaving the source folder as it was. Returns true only when the archive is
        /// written and the copies are deleted.
        /// </summary>
        public static bool ZippaFileLogInCartella(string percorsoCartella, string percorsoFileZip)
        {
            core.Log.LogWrite("Prepara file LOG compresso...", core.Log.logType.info);
            //prepara i file di log in una cartella temporanea
            CopiaFileLog(percorsoCartella, percorsoFileZip);

            try
            {
                string[] percorsoFiles = Directory.GetFiles(percorsoFileZip, "*.log*");
                if (percorsoFiles.Length > 0)
                {
                    // FileMode.Create replaces any earlier zip with the same name.
                    using (FileStream zipToOpen = new FileStream(App.GB.nomeZIP, FileMode.Create))
                    {
                        using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Create))
                        {
                            foreach (string percorsoFile in percorsoFiles)
                            {
                                string nomeFile = Path.GetFileName(percorsoFile);
                                core.Log.LogWrite("Aggiunge " + nomeFile, core.Log.logType.info);
                                ZipArchiveEntry readmeEntry = archive.CreateEntry(nomeFile);
                                // Each file is streamed into an entry under its bare name, and
                                // both streams close before the next file is processed.
                                using (Stream stream = readmeEntry.Open())
                                using (FileStream fileToCompress = new FileStream(percorsoFile, FileMode.Open, FileAccess.Read))
                                    fileToCompress.CopyTo(stream);
                            }
                        }
                    }

                    // Eliminazione dei file .log
                    var logFiles = Directory.GetFiles(percorsoFileZip, "*.log*");
                    // Runs after the archive is disposed, so the entries are fully written before
                    // the copies are removed.
                    foreach (var filePath in logFiles)
                    {
                        File.Delete(filePath);
                        core.Log.LogWrite("Elimina " + filePath, core.Log.logType.info);
                    }

                    return true;
                }
                else
                {
                    // Also reached when the copy step failed and left nothing to zip; the method
                    // then returns false.
                    MessageBoxEx.Show("Nessun file con estensione *.log trovato nella cartella.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

            }
            catch (Exception er)
            {
                // A failure after the archive was written, such as during deletion, still makes
                // the method return false.
                MessageBoxEx.Show("Errore durante la creazione del file zip: " + er.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return false;
        }
    }
}
