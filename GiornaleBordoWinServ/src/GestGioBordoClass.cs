using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

namespace GiornaleBordoWinServ
{
    public class GestGioBordoClass : ServiceBase
    {
        WorkInterface workClass = null;
        private IContainer components = null;

        public GestGioBordoClass()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {


            Log.LogWrite("===============================", Log.logType.info);
            Log.LogWrite("Avvio applicazione WIN service, ver. " + Assembly.GetExecutingAssembly().GetName().Version.ToString(), Log.logType.info);
            Log.LogWrite("===============================", Log.logType.info);

            //proviamo a vedere se l'event source esiste (che si chiama GiornaleDiBordo)
            try
            {

                if (!EventLog.SourceExists("GiornaleDiBordo"))
                {
                    EventLog.CreateEventSource("GiornaleDiBordo", "Applicazione");
                    
                }
                // This is set only when the source already existed or was created without an
                // exception.
                GlobalVariables.LogEventSourceOK = true;
         

            }
            catch (Exception lEx)
            {
                try
                {
                    EventLog _evLog = new EventLog();
                    _evLog.WriteEntry("Impossibile creare l'origine GiornaleDiBordo" + lEx.Message);
                }
                catch
                {
                    Log.LogWrite("Impossibile creare l'origine GiornaleDiBordo" + lEx.Message, Log.logType.info);
                }

            }

            string strErrorMsg = "";
            // strErrorMsg is set before each step so the catch reports the step that threw. Steps
            // after the throwing one do not run.
            try
            {
                // Prelevo i dati relativi ai path
                strErrorMsg = "Errore in fase di recupero dei dati di configurazione";
                GlobalVariables.ServiceSettings = new ServiceSettings();

                //lancio dell'ascolto del file degli aggiornamenti
                strErrorMsg = "Errore in fase di lancio del listener sui file degli aggiornamenti";
                InstallationManager.StartListener();



                //apro il listener del file di risposta per il MobileFW
                strErrorMsg = "Errore in fase di lancio del server di ascolto";
                GioBoWCFManager.Start();

            //carichiamo la dll, istanziamo l'oggetto e facciamo partire la lgica
            strErrorMsg = "Errore in fase di caricamento della dll ed istanziazione dell'oggetto di logica";
                // The logic library is loaded from the LogDbPath folder, so settings must be
                // loaded first.
                workClass = InstallationManager.LoadAndInstanziateDllLogic(GlobalVariables.LogDbPath + @"\GiornaleDiBordoLogic.dll", false);

                // A non-null instance promotes the candidate binary to the active one. Otherwise
                // no binary is recorded as active.
                if (workClass != null)
                {
                    GlobalVariables.dllBinary = GlobalVariables.dllBinaryCandidate;
                    GlobalVariables.dllBinaryCandidate = null;
                }
                else
                {
                    GlobalVariables.dllBinary = null;
                }

                strErrorMsg = "Errore in fase di lancio della logica del servizio";
                workClass.Start();
            // The running instance is published only after Start returns without throwing.
            GlobalVariables.WorkActiveInstance = workClass;

            }
            catch(Exception lEx)
            {
                GlobalRoutines.WriteEventErrorMessage(strErrorMsg + Environment.NewLine + "messaggio: " + lEx.Message + Environment.NewLine + "StackTrace: " + lEx.StackTrace);
            }

        }

        protected override void OnStop()
        {
            // The server is stopped before the logic.
            GioBoWCFManager.Stop();
            // After a hot reload the running logic is the active instance, not the one loaded at start.
            workClass = GlobalVariables.WorkActiveInstance ?? workClass;

            // Richiedo lo stop della logica del servizio
            if (workClass != null)
                workClass.Stop();

            // L'OnStop torna al Service Control Manager che dice alla macchina che il servizio si è fermato.

        }

        //aggiunta per vedere di capire le cose quando arriva il shutdown
        protected override void OnShutdown()
        {
            //chiusura e rilascio del WCF
            GioBoWCFManager.Stop();
            workClass = GlobalVariables.WorkActiveInstance ?? workClass;

            // Richiedo lo stop della logica del servizio
            if (workClass != null)
            {
                // This message is best effort, so a logging failure cannot prevent the logic from
                // being stopped.
                try
                {
                    GlobalRoutines.WriteEventInfoMessage("Shutdown ricevuto");
                }
                catch { }
                workClass.Stop();
            }

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }



        private void InitializeComponent()
        {
            this.AutoLog = false;
            this.CanShutdown = true;
            this.ServiceName = "GestGioBordo";
        }
    }
}
