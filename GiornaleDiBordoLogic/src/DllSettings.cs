/*
 * Loads the library's settings from GiornaleDiBordoLogic.dll.config, found in the folder named by
 * GlobalVariables.LogDbPath, into static members that the rest of the program reads.
 * LoadDllSettings opens the file as a mapped configuration, logs the address of the
 * "GiornaleDiBordoLocalEP" client endpoint if the file declares it, and then reads the appSettings
 * keys one at a time through GetAppSetting. Each key is optional. A missing or empty key leaves
 * its member unchanged, and a value that cannot be parsed or validated is logged as an error and
 * skipped, so one bad key never stops the keys after it. Both connection strings are built from
 * the database names read earlier, so LoadDllSettings must run before any code uses these members.
 */
using System;
using System.Configuration;
using System.ServiceModel.Configuration;
using GiornaleDiBordoLogic;

namespace GiornaleBordoWinServ
{
    //settings delle librerie
    public class DllSettings
    {
        /// <summary>
        /// Read from the "RitardoAvvio" key. No default is assigned, so it stays 0 until a valid
        /// integer is configured.
        /// </summary>
        public static int RitardoAvvio { get; private set; }

        /// <summary>
        /// WsUser and WsPassword have no default and stay null until a non-empty value is read.
        /// Only the setting text is trimmed.
        /// </summary>
        public static string WsUser { get; private set; }
        public static string WsPassword { get; private set; }
        /// <summary>
        /// Reset to 200 at the start of every LoadDllSettings call, then replaced only by a valid
        /// "NumeroMassimoTentativi" integer.
        /// </summary>
        public static int MaxTentativi { get; private set; }
        /// <summary>
        /// Held in milliseconds but configured in seconds. It never drops below 5000 after a load,
        /// because smaller values are raised to 5 seconds.
        /// </summary>
        public static int IntervallPolling { get; private set; }
        /// <summary>
        /// Built only from DbName, after "DatabaseName" has been read. ConnectionStringDbAppoggio
        /// is built the same way from DbNameAppoggio.
        /// </summary>
        public static string ConnectionString { get; private set; }
        public static string ConnectionStringDbAppoggio { get; private set; }
        public static string DbName { get; private set; }
        public static string DbNameAppoggio { get; private set; }
        /// <summary>
        /// Unlike its neighbours, this setter is public, so code outside the class can replace the
        /// port name after LoadDllSettings has set it.
        /// </summary>
        public static string SuperNetCOMName { get; set; }
        /// <summary>
        /// Stop bits, handshake and parity are kept as text names rather than parsed values. Stop
        /// bits and handshake are checked against a fixed comma-separated list before they are
        /// stored; parity is stored as written.
        /// </summary>
        public static string SuperNetCOMStopBits { get; private set; }
        public static int SuperNetCOMBaudRate { get; private set; }
        public static int SuperNetCOMByteSize { get; private set; }
        public static string SuperNetCOMHandshake { get; private set; }
        public static string SuperNetCOMParity { get; private set; }
        public static int SuperNetCOMReadTimeout { get; private set; }
        public static int SuperNetCOMWriteTimeout { get; private set; }
        public static int SuperNetCOMDelay { get; private set; }
        /// <summary>
        /// Read with Convert.ToInt64, so it accepts values beyond the int range that the other
        /// timeouts are limited to.
        /// </summary>
        public static long RemoteAcknowledgeTimeout { get; private set; }
  
        #region IridiumThrane
        /// <summary>
        /// These Thrane members are plain public static fields, so any code can write them.
        /// ThraneCOMName is reset to empty on each load and ThraneInfraCommandWaitTime starts at
        /// 2500. The others start at their type defaults (0, false or null) and change only when
        /// the configuration supplies a value that passes parsing.
        /// </summary>
        public static string ThraneCOMName;
        public static string ThraneCOMStopBits;
        public static int ThraneCOMBaudRate;
        public static int ThraneCOMByteSize;
        public static string ThraneCOMHandshake;
        public static string ThraneCOMParity;
        public static int ThraneCOMReadTimeout;
        public static int ThraneCOMWriteTimeout;
        public static int ThraneCOMDelay;
        public static long ThraneRemoteAcknowledgeTimeout;
        public static int ThraneTimeWait;
        public static int ThraneMinimumSignalStrength;
        public static string StatusReportDataFormat;
        /// <summary>
        /// Keeps 2500 whenever "ThraneInfraCommandWaitTime" is missing or invalid, whereas
        /// InfraCommandWaitTime has no initializer and stays 0 in the same case.
        /// </summary>
        public static int ThraneInfraCommandWaitTime = 2500;
        public static bool ThraneConfirmRequest;
        public static int ThraneMaxTentativiEsecuzioneFase;
        public static string ThraneMails;
        #endregion

        /// <summary>
        /// InfraCommandWaitTime, LocalAckWaitTime, SuperNetTimeWait and SuperNetSyncTimeout have no
        /// defaults. Each remains 0 until its key holds a valid integer.
        /// </summary>
        public static int InfraCommandWaitTime { get; private set; }
        public static int LocalAckWaitTime { get; private set; }
        public static int SuperNetTimeWait { get; private set; }
        public static int SuperNetSyncTimeout { get; private set; }

        //Intervallo generazione ER sx (inmilli)
        public static int ERinterval
        {
            get;
            private set;
        }
        /// <summary>
        /// Stays null when the "DBGiornaleDiBordo" key is absent, since no default is assigned.
        /// </summary>
        public static string DBGiornaleDiBordo 
        {
            get;
            private set;
        }

        /// <summary>
        /// Can be called more than once. Only MaxTentativi, IntervallPolling, DbName and the two
        /// COM port names are reset each time; every other member keeps its earlier value when its
        /// key is missing or invalid on a later call. Failures while opening the configuration are
        /// not caught here and reach the caller, while failures on single keys are logged and
        /// swallowed.
        /// </summary>
        public static void LoadDllSettings()
        {
            // Written before the configuration is touched, so the event log shows that loading
            // began even if opening the file throws.
            GlobalRoutines.WriteEventInfoMessage("LoadDllSettings: caricamento config");
            //carico la configurazione standard
            AppConfig.Change(GlobalVariables.LogDbPath + @"\GiornaleDiBordoLogic.dll.config");

            //per leggere le sezioni che non fanno parte della configurazione standard
            System.Configuration.Configuration appConfig = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = GlobalVariables.LogDbPath + @"\GiornaleDiBordoLogic.dll.config" }, ConfigurationUserLevel.None);

            //endPoint Servizio NetTcp
            ClientSection appCSection = appConfig.GetSection("system.serviceModel/client") as ClientSection;
            // The "as" cast gives null both when the system.serviceModel/client section is absent
            // and when it is not a ClientSection. Either case is only logged, and the appSettings
            // keys are still read.
            if (appCSection != null)
            {
                // Stops at the first endpoint whose name matches exactly. Its address is only
                // written to the event log and is not stored in any member.
                foreach (ChannelEndpointElement endpoint in appCSection.Endpoints)
                {
                    if (endpoint.Name == "GiornaleDiBordoLocalEP")
                    {
                        String address = endpoint.Address.ToString();
                        GlobalRoutines.WriteEventInfoMessage("Endpoint address: " + address);
                        break;
                    }
                }
            }
            else
            {
                GlobalRoutines.WriteEventInfoMessage("ClientSection non trovato");
            }

            // Reused for every key, so each block reads it right after its own GetAppSetting call
            // and before the next key overwrites it.
            string appSetting;
            //valori di default per le opzioni che non sono state specificate
            MaxTentativi = 200;
            // Defaults are set before any key is read, so a missing or rejected key falls back to
            // 200 attempts, 5000 ms and the fixed database path rather than to a value from an
            // earlier load.
            IntervallPolling = 5 * 1000;
            DbName = @"c:\GiornaleDiBordoService\GioBordoDb.sdf";

            //leggo le impostazioni facoltative del file di configurazione della dll
            //numero massimo tentativi
            appSetting = GetAppSetting(appConfig, "NumeroMassimoTentativi");
            // Every block below follows this pattern. A null result (key absent) or an empty value
            // skips the block, and any exception from parsing or validation is caught and logged
            // together with the raw value.
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    // Convert.ToInt32 throws FormatException for text such as "abc" and
                    // OverflowException for numbers outside the int range. Both land in the catch
                    // below, and MaxTentativi keeps 200.
                    MaxTentativi = Convert.ToInt32(appSetting.Trim());
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: NumeroMassimoTentativi valore errato [" + appSetting + "] " + ex.Message);
                }
            }
            //intervallo di polling
            appSetting = GetAppSetting(appConfig, "IntervalloPolling");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    // Seconds are turned into milliseconds before the minimum is checked. For
                    // example, "10" gives 10000 and is kept, while "3" gives 3000, is raised to
                    // 5000 and a warning is logged.
                    IntervallPolling = Convert.ToInt32(appSetting.Trim()) * 1000;
                    if (IntervallPolling < 5 * 1000)
                    {
                        IntervallPolling = 5 * 1000;
                        GlobalRoutines.WriteEventWarningMessage("AppSettings: IntervalloPolling valore troppo piccolo [" + appSetting + "] aumentato a 5 secondi!");
                    }
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: IntervalloPolling valore errato [" + appSetting + "] " + ex.Message);
                }
            }
            //nome file del database SQLCE
            appSetting = GetAppSetting(appConfig, "DatabaseName");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    // The trimmed value replaces the default path and feeds ConnectionString
                    // below.
                    DbName = appSetting.Trim();
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: DatabaseName valore errato [" + appSetting + "] " + ex.Message);
                }
            }
            //WsUser
            appSetting = GetAppSetting(appConfig, "WsUser");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    WsUser = appSetting.Trim();
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: WsUser valore errato [" + appSetting + "] " + ex.Message);
                }
            }
            //WsPassword
            appSetting = GetAppSetting(appConfig, "WsPassword");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    WsPassword = appSetting.Trim();
                }
                catch (Exception ex)
                {
                    // Unlike the other error messages, this one does not include the configured
                    // text, so the password value is not written to the event log.
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: WsPassword valore errato " + ex.Message);
                }
            }
            //connection string
            ConnectionString = @"Data Source=" + DbName + ";Persist Security Info=True;";

            // No default database name is set for this key, so DbNameAppoggio keeps whatever it
            // held before when the key is missing.
            appSetting = GetAppSetting(appConfig, "DatabaseAppoggio");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    DbNameAppoggio = appSetting.Trim();
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: DatabaseAppoggio valore errato [" + appSetting + "] " + ex.Message);
                }
            }
            //connection string
            ConnectionStringDbAppoggio = @"Data Source=" + DbNameAppoggio + ";Persist Security Info=True;";

            //NomeCom porta COM
             SuperNetCOMName = "";
            // SuperNetCOMName was just cleared to an empty string, so a missing key on a reload
            // leaves the port name empty instead of keeping the previous port.
            appSetting = GetAppSetting(appConfig, "SuperNetCOMName");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    SuperNetCOMName = appSetting.Trim();
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: SuperNetCOMName valore errato [" + appSetting + "] " + ex.Message);
                }
            }
            // Cleared for the same reason as SuperNetCOMName, before its own key is read.
            ThraneCOMName = "";
            appSetting = GetAppSetting(appConfig, "ThraneCOMName");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    ThraneCOMName = appSetting.Trim();
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: ThraneCOMName valore errato [" + appSetting + "] " + ex.Message);
                }
            }
            
            //SuperNetCOMStopBits
            appSetting = GetAppSetting(appConfig, "SuperNetCOMStopBits");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    // LastIndexOf searches the whole comma-separated text, using the current
                    // culture and matching case. For example, "TWO" is found at index 22 and
                    // accepted, while "two" is not found, so the exception is thrown. The search
                    // uses the value before Trim, so surrounding spaces make it fail.
                    if ("NONE,ONE,ONEPOINTFIVE,TWO".LastIndexOf(appSetting) == -1)
                        throw new Exception("valori ammessi:NONE,ONE,ONEPOINTFIVE,TWO");

                    SuperNetCOMStopBits = appSetting.Trim();
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: SuperNetCOMStopBits valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //ThraneCOMStopBits
            appSetting = GetAppSetting(appConfig, "ThraneCOMStopBits");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    // Same list and the same case-sensitive substring check as for
                    // SuperNetCOMStopBits, applied to the Thrane port.
                    if ("NONE,ONE,ONEPOINTFIVE,TWO".LastIndexOf(appSetting) == -1)
                        throw new Exception("valori ammessi:NONE,ONE,ONEPOINTFIVE,TWO");

                    ThraneCOMStopBits = appSetting.Trim();
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: ThraneCOMStopBits valore errato [" + appSetting + "] " + ex.Message);
                }
            }
            //SuperNetCOMBaudRate
            appSetting = GetAppSetting(appConfig, "SuperNetCOMBaudRate");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    SuperNetCOMBaudRate = Convert.ToInt32(appSetting.Trim());
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: SuperNetCOMBaudRate valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //ThraneCOMBaudRate
            appSetting = GetAppSetting(appConfig, "ThraneCOMBaudRate");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    ThraneCOMBaudRate = Convert.ToInt32(appSetting.Trim());
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: ThraneCOMBaudRate valore errato [" + appSetting + "] " + ex.Message);
                }
            }
            //SuperNetCOMByteSize
            appSetting = GetAppSetting(appConfig, "SuperNetCOMByteSize");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    // Checked as a substring of "7,8" before conversion. For example, "8" is found
                    // at index 2 and then converted to 8, while "9" returns -1 and the value is
                    // rejected.
                    if ("7,8".LastIndexOf(appSetting) == -1)
                        throw new Exception("valori ammessi:7,8");

                    SuperNetCOMByteSize = Convert.ToInt32(appSetting.Trim());
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: SuperNetCOMByteSize valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //ThraneCOMByteSize
            appSetting = GetAppSetting(appConfig, "ThraneCOMByteSize");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    if ("7,8".LastIndexOf(appSetting) == -1)
                        throw new Exception("valori ammessi:7,8");

                    ThraneCOMByteSize = Convert.ToInt32(appSetting.Trim());
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: ThraneCOMByteSize valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //SuperNetCOMHandshake
            appSetting = GetAppSetting(appConfig, "SuperNetCOMHandshake");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    // Same substring check against the handshake names. For example, "XONXOFF" is
                    // found within the text and stored trimmed, while "RTS" is not found and is
                    // rejected.
                    if ("NONE,REQUESTTOSEND,REQUESTTOSENDXONXOFF,XONXOFF".LastIndexOf(appSetting) == -1)
                        throw new Exception("valori ammessi:NONE,REQUESTTOSEND,REQUESTTOSENDXONXOFF,XONXOFF");

                    SuperNetCOMHandshake = appSetting.Trim();
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: SuperNetCOMHandshake valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //ThraneCOMHandshake
            appSetting = GetAppSetting(appConfig, "ThraneCOMHandshake");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    // The Thrane handshake uses the same list and keeps its previous value (null
                    // on the first load) when the check fails.
                    if ("NONE,REQUESTTOSEND,REQUESTTOSENDXONXOFF,XONXOFF".LastIndexOf(appSetting) == -1)
                        throw new Exception("valori ammessi:NONE,REQUESTTOSEND,REQUESTTOSENDXONXOFF,XONXOFF");

                    ThraneCOMHandshake = appSetting.Trim();
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: ThraneCOMHandshake valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //SuperNetCOMParity
            appSetting = GetAppSetting(appConfig, "SuperNetCOMParity");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    // Parity is stored as written, after trimming, with no list check, so any
                    // non-empty text is accepted here.
                    SuperNetCOMParity = appSetting.Trim();
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: SuperNetCOMParity valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //ThraneCOMParity
            appSetting = GetAppSetting(appConfig, "ThraneCOMParity");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    ThraneCOMParity = appSetting.Trim();
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: ThraneCOMParity valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //SuperNetCOMReadTimeout in millisecondi
            appSetting = GetAppSetting(appConfig, "SuperNetCOMReadTimeout");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    // Read and write timeouts for both ports are parsed the same way and stay 0
                    // when their keys are missing or invalid.
                    SuperNetCOMReadTimeout = Convert.ToInt32(appSetting.Trim());
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: SuperNetCOMReadTimeout valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //ThraneCOMReadTimeout in millisecondi
            appSetting = GetAppSetting(appConfig, "ThraneCOMReadTimeout");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    ThraneCOMReadTimeout = Convert.ToInt32(appSetting.Trim());
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: ThraneCOMReadTimeout valore errato [" + appSetting + "] " + ex.Message);
                }
            }
            //SuperNetCOMWriteTimeout in millisecondi
            appSetting = GetAppSetting(appConfig, "SuperNetCOMWriteTimeout");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    SuperNetCOMWriteTimeout = Convert.ToInt32(appSetting.Trim());
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: SuperNetCOMWriteTimeout valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //ThraneCOMWriteTimeout in millisecondi
            appSetting = GetAppSetting(appConfig, "ThraneCOMWriteTimeout");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    ThraneCOMWriteTimeout = Convert.ToInt32(appSetting.Trim());
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: ThraneCOMWriteTimeout valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //aggiunto il 19/12/2016
            //SuperNetCOMDelay
            appSetting = GetAppSetting(appConfig, "SuperNetCOMDelay");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    // Parsed like the timeouts. Its value stays 0 unless configured.
                    SuperNetCOMDelay = Convert.ToInt32(appSetting.Trim());
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: SuperNetCOMDelay valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //ThraneCOMDelay
            appSetting = GetAppSetting(appConfig, "ThraneCOMDelay");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    ThraneCOMDelay = Convert.ToInt32(appSetting.Trim());
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: ThraneCOMDelay valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //SuperNetRemoteAcknowledgeTimeout
            appSetting = GetAppSetting(appConfig, "RemoteAcknowledgeTimeout");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    // The key name has no SuperNet prefix, but the value fills
                    // RemoteAcknowledgeTimeout, which sits beside the SuperNet members. The Thrane
                    // counterpart has its own key below.
                    RemoteAcknowledgeTimeout = Convert.ToInt64(appSetting.Trim());
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: RemoteAcknowledgeTimeout valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //ThraneRemoteAcknowledgeTimeout
            appSetting = GetAppSetting(appConfig, "ThraneRemoteAcknowledgeTimeout");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    ThraneRemoteAcknowledgeTimeout = Convert.ToInt64(appSetting.Trim());
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: ThraneRemoteAcknowledgeTimeout valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //InfraCentaur e InfraThrane
            appSetting = GetAppSetting(appConfig, "InfraCommandWaitTime");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    // This key fills InfraCommandWaitTime only. ThraneInfraCommandWaitTime has a
                    // separate key and keeps its 2500 default when that key is missing.
                    InfraCommandWaitTime = Convert.ToInt32(appSetting.Trim());
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: InfraCommandWaitTime valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //ThraneInfraCommandWaitTime
            appSetting = GetAppSetting(appConfig, "ThraneInfraCommandWaitTime");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    ThraneInfraCommandWaitTime = Convert.ToInt32(appSetting.Trim());
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: ThraneInfraCommandWaitTime valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //LocalAckWaitTime
            appSetting = GetAppSetting(appConfig, "LocalAckWaitTime");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    // Parsed as an int and left at 0 when absent, like the other wait times.
                    LocalAckWaitTime = Convert.ToInt32(appSetting.Trim());
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: LocalAckWaitTime valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //SuperNetTimeWait
            appSetting = GetAppSetting(appConfig, "SuperNetTimeWait");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    SuperNetTimeWait = Convert.ToInt32(appSetting.Trim());
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: SuperNetTimeWait valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //ThraneTimeWait
            appSetting = GetAppSetting(appConfig, "ThraneTimeWait");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    ThraneTimeWait = Convert.ToInt32(appSetting.Trim());
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: ThraneTimeWait valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //SuperNetSyncTimeout
            appSetting = GetAppSetting(appConfig, "SuperNetSyncTimeout");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    SuperNetSyncTimeout = Convert.ToInt32(appSetting.Trim());
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: SuperNetSyncTimeout valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //ThraneConfirmRequest
            appSetting = GetAppSetting(appConfig, "ThraneConfirmRequest");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    // Convert.ToBoolean accepts "true" or "false" in any letter case; text such as
                    // "1" or "yes" throws FormatException, and the field then keeps its earlier
                    // value.
                    ThraneConfirmRequest = Convert.ToBoolean(appSetting.Trim());
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: ThraneConfirmRequest valore errato [" + appSetting + "] " + ex.Message);
                }
            }


            //ThraneMaxTentativiEsecuzioneFase          
            appSetting = GetAppSetting(appConfig, "ThraneMaxTentativiEsecuzioneFase");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    // After conversion the value must lie between 0 and 999 inclusive. A number
                    // outside that range raises an exception whose message names the allowed
                    // range, and that exception is caught and logged below.
                    ThraneMaxTentativiEsecuzioneFase = Convert.ToInt32(appSetting.Trim());
                    if (ThraneMaxTentativiEsecuzioneFase < 0 || ThraneMaxTentativiEsecuzioneFase > 999)
                        throw new Exception("Valori possibili 0 - 999");
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: ThraneMaxTentativiEsecuzioneFase valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //MAILS
            appSetting = GetAppSetting(appConfig, "ThraneMails");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    // Stored as one trimmed string; no splitting into separate addresses happens
                    // here.
                    ThraneMails = appSetting.Trim();
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: ThraneMails valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //ThraneMinimumSignalStrength
            appSetting = GetAppSetting(appConfig, "ThraneMinimumSignalStrength");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    // Parsed as a plain int with no range check, and left at 0 when absent.
                    ThraneMinimumSignalStrength = Convert.ToInt32(appSetting.Trim());
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: ThraneMinimumSignalStrength valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //StatusReportDataFormat
            appSetting = GetAppSetting(appConfig, "StatusReportDataFormat");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    // Kept as text and not checked here, so any non-empty value is accepted.
                    StatusReportDataFormat = appSetting.Trim();
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: StatusReportDataFormat valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //RitardoAvvio applicazione
            appSetting = GetAppSetting(appConfig, "RitardoAvvio");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    // Parsed as an int and left at 0 when missing or invalid.
                    RitardoAvvio = Convert.ToInt32(appSetting.Trim());
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: RitardoAvvio valore errato [" + appSetting + "] " + ex.Message);
                }
            }
            
            //milli - Intervallo generazione ER sx
            appSetting = GetAppSetting(appConfig, "ERinterval");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    // Parsed as an int and left at 0 when missing or invalid, since ERinterval has
                    // no default.
                    ERinterval = Convert.ToInt32(appSetting.Trim());
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: ERinterval valore errato [" + appSetting + "] " + ex.Message);
                }
            }

            //Database Rotta
            appSetting = GetAppSetting(appConfig, "DBGiornaleDiBordo");
            if (!string.IsNullOrEmpty(appSetting))
            {
                try
                {
                    // Trimmed and stored without checking that the path exists.
                    DBGiornaleDiBordo = appSetting.Trim();
                }
                catch (Exception ex)
                {
                    GlobalRoutines.WriteEventErrorMessage("AppSettings: DBGiornaleDiBordo valore errato [" + appSetting + "] " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Looks up a key in the appSettings of the configuration opened by LoadDllSettings. It
        /// returns null when the key is absent, which callers treat the same as an empty value.
        /// </summary>
        private static string GetAppSetting(System.Configuration.Configuration appConfig, string key)
        {
            // The Settings indexer returns null for a missing key instead of throwing, so the null
            // check below is what keeps the caller free of exceptions for optional keys.
            KeyValueConfigurationElement element = appConfig.AppSettings.Settings[key];
            return element == null ? null : element.Value;
        }
    }
}
